/*
 * Builds and runs a bard's guitar weapon: a voxel guitar model, basic attacks, three own skills,
 * an ultimate, a timed show, two kit-skill overrides, and held songs that pulse effects on allies
 * in range. A held song begins in ClassPerform, which runs Perform; Perform then calls
 * StartPerformance, which starts PerformLoop on the owner. That loop refreshes perfBeat every
 * frame, and Performing reads that heartbeat, so a song whose loop stops lapses within 0.6 s.
 * perfRun is a generation counter: StartPerformance and EndPerformance both bump it, and any loop
 * holding an older value exits. Sounds are Sfx plucks pitched by Semi, and basic attacks and the
 * show step a shared riff position, songPos, through Song and Chords. The nested GuitarHold swings
 * the model between back and front, staying in front until playUntil, which each StrumPose call
 * pushes forward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SelvaNex.ItemStyle;

namespace SelvaNex
{
    // A bard: "Acorde Poderoso" (knockback arc), "Solo Inspirador" (damage + haste) and "Balada Calmante" (heal).
    // A held song keeps the guitar out front and pulses its effect on nearby allies: heal, speed, cooldowns/skill damage or damage/defence.
    public class Guitar : Weapon
    {
        /// <summary>
        /// Radius in metres of every held-song pulse and its ring, of the ally checks in Skill2,
        /// Ballad and the show buffs, and of the finale's damage area.
        /// </summary>
        const float PerfRadius = 10f;
        // recharge of a bard song; a trait setup hastens it up to 70%
        const float PerfCd = 30f;
        /// <summary>
        /// Each song pulse gives buffs lasting 1.5 s, and pulses come every 1 s, so an ally who
        /// stays in range keeps the buff without gaps. The same 1.5 value is reused below as a note
        /// lifetime, a height, a distance and a pitch.
        /// </summary>
        const float PerfBuffTime = 1.5f;
        // the tuning root of the looping riff
        const float SongRoot = .75f;
        /// <summary>
        /// Radius of the show's ordinary sound waves (the combo finisher uses 7 m). Basic passes it
        /// as the damage of its single-note attacks.
        /// </summary>
        const float ShowWave = 5.5f;
        const float ShowAllies = 10f;

        // ---- held song ----
        int perfSlot;
        /// <summary>
        /// Generation number for the held song; each PerformLoop keeps the value it started with
        /// and stops once this differs.
        /// </summary>
        int perfRun;
        /// <summary>
        /// perfStart times progress and duration; perfBeat is the last frame PerformLoop ran, which
        /// Performing checks.
        /// </summary>
        float perfStart, perfBeat;
        /// <summary>
        /// Power passed to ClassPerform; PerfMult scales each pulse's heal and buffs by it.
        /// </summary>
        float perfPow = 1f;
        bool perfMusic;         // the song's music track is playing for this performance
        /// <summary>
        /// -1 means no song; otherwise an index 0..3 into the per-song arrays below.
        /// </summary>
        int perfSong = -1;
        // how long this performance lasts: the sung track's real length, capped
        float perfDur = 12f;
        /// <summary>
        /// Allies found in range on the previous pulse, used by SongPulse to spot newcomers.
        /// </summary>
        readonly HashSet<Fighter> perfInside = new HashSet<Fighter>();

        /// <summary>
        /// Next index into Song for PlayRiffNote; when it reaches 32 it wraps to 0 and a cadence
        /// plays.
        /// </summary>
        int songPos;
        /// <summary>
        /// Random starting offset into soloScale, picked anew on each Skill2 cast.
        /// </summary>
        int soloShift;
        /// <summary>
        /// Counts show sound waves so each wave takes the next colour and note figure; Supreme
        /// resets it to 0.
        /// </summary>
        int showNote;

        /// <summary>
        /// Names of the three own skills, in the index order that OwnSkill and OwnDesc use.
        /// </summary>
        static readonly string[] pool = { "Acorde Poderoso", "Solo Inspirador", "Balada Calmante" };
        /// <summary>
        /// Cooldowns in seconds, one per pool entry and in the same order.
        /// </summary>
        static readonly float[] poolCd = { 5f, 12f, 10f };
        /// <summary>
        /// songNames, songDescs, songClips, songNote, melodies, melodyStep and melodyBase are all
        /// indexed by song 0..3, so a new song needs an entry in each.
        /// </summary>
        static readonly string[] songNames =
            { "The Bards Toast", "Windsweep Lullaby", "La Virtud", "La Espada de Acero" };
        static readonly string[] songDescs =
        {
            "Música (anda devagar): você e os aliados a até 10 m curam 3% da vida por segundo. Aperte de novo ou C para parar.",
            "Música (anda devagar): você e os aliados a até 10 m ganham +30% de velocidade. Aperte de novo ou C para parar.",
            "Música (anda devagar): você e os aliados a até 10 m ganham -25% de recarga e +25% de dano das habilidades. Aperte de novo ou C para parar.",
            "Música (anda devagar): você e os aliados a até 10 m causam +15% de dano e recebem -15% de dano. Aperte de novo ou C para parar.",
        };
        // the music clip each song plays while it lasts
        static readonly string[] songClips = { "bards_toast", "windsweep_lullaby", "LaVirtud", "LaEspadaDeAcero" };
        // the note color each song shows (index into ArcanaCardFx.NoteColors)
        static readonly int[] songNote = { 1, 2, 3, 0 };
        static readonly float[] basicPitch = { 1f, 1.26f, 1.5f };

        // the tune the strings play: semitone intervals off SongRoot
        static readonly int[] Song = { 7, 4, 0, 4, 2, 7, 11, 7, 9, 12, 16, 12, 5, 9, 12, 9,
                                       12, 16, 14, 12, 11, 14, 7, 11, 9, 12, 5, 9, 7, 11, 14, 12 };
        /// <summary>
        /// Offsets in semitones from the strum base. VirtuosoRun reads chord[0] through chord[3],
        /// so each chord needs at least four entries.
        /// </summary>
        static readonly int[][] Chords = { new[] { 0, 4, 7, 12 }, new[] { -5, -1, 2, 7 },
                                           new[] { -3, 0, 4, 9 }, new[] { -7, -3, 0, 5 } };   // G, D, Em, C
        /// <summary>
        /// The chord index for each 4-note bar of Song: 8 bars × 4 notes = 32, which is Song's
        /// length.
        /// </summary>
        static readonly int[] SongBars = { 0, 1, 2, 3, 0, 1, 3, 1 };
        /// <summary>
        /// NoteColors index for the mini notes, chosen by chord index: chord 1 shows colour 2,
        /// chord 3 shows colour 1.
        /// </summary>
        static readonly int[] chordColor = { 0, 2, 3, 1 };
        // the solo's scale in Skill2 (pentatonic)
        static readonly int[] soloScale = { 0, 2, 4, 7, 9, 12 };
        // the Ballad's falling phrase
        static readonly int[] balladNotes = { 7, 5, 2, 0 };

        // ---- Show Lendário: the ultimate's melody ----
        static readonly int[] showMelody = { 0, 4, 7, 12, 7, 4, 9, 12, 16, 19 };

        // ---- held-song melodies, played when no music track is available ----
        // 99 = rest
        static readonly int[][] melodies =
        {
            new[] { 0, 4, 7, 12, 11, 7, 4, 7, 5, 9, 12, 9, 7, 4, 2, 0 },          // The Bards Toast
            new[] { 0, 0, 7, 99, 5, 4, 2, 99, 0, 0, 7, 9, 7, 5, 4, 2 },           // Windsweep Lullaby
            new[] { 0, 3, 7, 10, 12, 10, 7, 3, -2, 2, 5, 9, 8, 7, 3, 2 },         // La Virtud
            new[] { 0, 7, 12, 7, 9, 7, 5, 4, 0, 7, 12, 14, 16, 14, 12, 7 },       // La Espada de Acero
        };
        /// <summary>
        /// Seconds between melody steps per song; they play only when no music track started.
        /// </summary>
        static readonly float[] melodyStep = { 0.26f, 0.2f, 0.25f, 0.22f };
        // per-song base pitch
        static readonly float[] melodyBase = { 1f, 1.06f, 0.95f, 0.9f };
        // the Show Lendário palette
        static readonly Color[] ShowCols =
        {
            new Color(1f, 0.55f, 0.85f), new Color(0.6f, 0.75f, 1f), new Color(1f, 0.85f, 0.35f),
            new Color(0.55f, 1f, 0.7f),
        };

        // the first song's apple colors
        static readonly Color appleRed = new Color(0.9f, 0.12f, 0.15f);
        static readonly Color appleGold = new Color(1f, 0.8f, 0.25f);
        static readonly Color leafGreen = new Color(0.35f, 0.85f, 0.3f);

        public override string Name => "Violão";
        public override string Description =>
            "Notas musicais que ferem e solos que inspiram o grupo. Acordes que empurram e um show que faz o chão tremer.";
        public override Color FxColor => new Color(1f, 0.55f, 0.85f);
        public override string[] AbilityNames => new[] { "Notas Afiadas", "Acorde Poderoso", "Solo Inspirador", "Show Lendário" };
        public override float[] CooldownMax => new[] { 5f, 12f };
        /// <summary>
        /// Own skills use indexes 0..2; OwnName and OwnCd clamp any other index to the nearest end,
        /// so -1 reads entry 0 and 5 reads entry 2.
        /// </summary>
        protected override int OwnCount => 3;
        protected override string OwnName(int i) => pool[Mathf.Clamp(i, 0, 2)];
        protected override string OwnDesc(int i)
        {
            // Only 1 and 2 have their own text; 0 and every out-of-range index get the cone-wave
            // description.
            switch (i)
            {
                case 1: return "Aliados em volta ganham +20% de dano e recargas mais rápidas por 8 s.";
                case 2: return "Uma melodia suave cura 15% dos aliados e deixa os inimigos lentos.";
                default: return "Uma onda sonora em cone que empurra longe.";
            }
        }
        protected override float OwnCd(int i) => poolCd[Mathf.Clamp(i, 0, 2)];

        protected override IEnumerator OwnSkill(int i)
        {
            // Index 1 runs Skill2, index 2 runs Ballad, and every other index runs Skill1,
            // matching the order of pool.
            switch (i)
            {
                case 1: return Skill2();
                case 2: return Ballad();
                default: return Skill1();
            }
        }
        public override float MoveSpeed => 6.9f;
        public override float MaxHp => 215f;
        protected override int BonusCount => 0;
        public override float PreferredRange => 5f;

        /// <summary>
        /// Clamps the song, then looks up its note colour: song 3 → songNote[3] = 0 →
        /// NoteColors[0].
        /// </summary>
        static Color SongColor(int song) => ArcanaCardFx.NoteColors[songNote[Mathf.Clamp(song, 0, 3)]];

        // focused while a song is being played
        public override bool Focused => Performing;

        /// <summary>
        /// True only while a song is live and Performers.ShowTime(owner, 1, 12f) holds; PerfMult
        /// then adds 10% to each pulse.
        /// </summary>
        public override bool ShowTimeActive => Performing && Performers.ShowTime(owner, 1, 12f);
        /// <summary>
        /// Example: pow 1.2 during show time gives 1.2 × 1.1 = 1.32, so the heal pulse becomes 3% ×
        /// 1.32 ≈ 3.96% of max HP.
        /// </summary>
        float PerfMult => perfPow * (ShowTimeActive ? 1.1f : 1f);

        public override bool ClassPerform(int i, float pow)
        {
            // Returns true whenever it toggles a song off or refuses a second one; only a new
            // start returns RunOwn's result.
            int song = Mathf.Clamp(i, 0, 3);
            // a song that stopped beating is retired first, so a new one can start
            if (perfSong >= 0 && !Performing) EndPerformance(false);
            if (Performing)
            {
                // the same song toggles it off; a different one keeps playing (one song)
                if (song == perfSong) { EndPerformance(true); return true; }
                Fx.Text("Já está tocando: " + songNames[perfSong], Pos + Vector3.up * 2.6f, Color.white, SongRoot, 1f);
                return true;
            }
            // Stored before the start so each later pulse reads it through PerfMult.
            perfPow = pow;
            // Perform plays the opening and then calls StartPerformance, so the song state exists
            // only once the opening has begun.
            return RunOwn(Perform(song));
        }

        // C lowers it
        public override void StopPerform()
        {
            // Does nothing when no song is set, because EndPerformance also returns at once in
            // that case.
            if (perfSong >= 0) EndPerformance(true);
        }

        // semitones above a note's base pitch
        static float Semi(float basePitch, int semi) => basePitch * Mathf.Pow(2f, semi / 12f);
        // actively singing this song (the loop beats it every frame)
        bool Performing => perfSong >= 0 && Time.time - perfBeat < 0.6f;
        /// <summary>
        /// Performing is true only while perfSong is set and perfBeat is less than 0.6 s old. This
        /// returns -1 otherwise, and the Max guard avoids a zero divisor: 6 s into a 12 s song
        /// gives 0.5.
        /// </summary>
        public override float PerformProgress =>
            Performing ? Mathf.Clamp01((Time.time - perfStart) / Mathf.Max(0.1f, perfDur)) : -1f;
        public override string PerformName => Performing ? songNames[perfSong] : null;
        public override float PerformRemaining => Performing ? Mathf.Max(0f, perfDur - (Time.time - perfStart)) : 0f;

        public override void BuildModel(Transform socket, bool golden)
        {
            // The golden flag is kept on the weapon, and the grade is read once and then decides
            // the palette and every optional part below.
            this.golden = golden;
            int grade = ModelGrade;
            Transform root = VoxelFactory.Pivot(socket, Vector3.zero, "Guitar");
            // The whole model is built under one pivot scaled 1.4×, so all positions below are in
            // unscaled units.
            root.localScale = Vector3.one * 1.4f;
            // The hold is added and placed through Find before the cubes exist; it moves the
            // pivot, not the individual cubes.
            hold = root.gameObject.AddComponent<GuitarHold>();
            root.gameObject.AddComponent<ItemStyle.OwnLook>();
            hold.Find(socket);

            // Adds one cube to the root, with lit marking glowing parts; parts that need rotation
            // call VoxelFactory.Cube directly to reach its transform.
            void V(Vector3 c, Vector3 sz, Color col, bool lit = false) { VoxelFactory.Cube(root, c, sz, col, lit, false, true, "v"); }

            Color accent = FxColor;
            Color top, body, trim, guard, metal;
            Color neck = VoxelFactory.Hex("6a4228");
            Color board = VoxelFactory.Hex("1e1410");
            // Golden maps to case -1, so its palette wins over any grade; grades 4 and up take the
            // default palette.
            switch (golden ? -1 : grade)
            {
                case -1:
                    top = VoxelFactory.Hex("ffd35a"); body = VoxelFactory.Hex("b8862a"); trim = VoxelFactory.Hex("fff1a8");
                    guard = VoxelFactory.Hex("7a5a20"); metal = VoxelFactory.Hex("fff1a8");
                    break;
                case 0:
                    top = VoxelFactory.Hex("e0a050"); body = VoxelFactory.Hex("6a3014"); trim = VoxelFactory.Hex("f3e6c8");
                    guard = VoxelFactory.Hex("1a1414"); metal = VoxelFactory.Hex("d8dce4");
                    break;
                case 1:
                    top = VoxelFactory.Hex("2f5fb8"); body = VoxelFactory.Hex("142a5a"); trim = VoxelFactory.Hex("f3e6c8");
                    guard = VoxelFactory.Hex("f4f0e6"); metal = VoxelFactory.Hex("e8ecf4");
                    break;
                case 2:
                    top = Color.Lerp(accent, Color.white, .08f); body = Color.Lerp(accent, Color.black, .55f); trim = VoxelFactory.Hex("f8f4ec");
                    guard = VoxelFactory.Hex("141218"); metal = VoxelFactory.Hex("e8ecf4");
                    break;
                case 3:
                    top = VoxelFactory.Hex("1a1420"); body = VoxelFactory.Hex("0c0a10"); trim = VoxelFactory.Hex("f0cc6a");
                    guard = VoxelFactory.Hex("2a1e2e"); metal = VoxelFactory.Hex("f0cc6a");
                    break;
                default:
                    top = VoxelFactory.Hex("f4f0fa"); body = VoxelFactory.Hex("c8c0dc"); trim = VoxelFactory.Hex("f0cc6a");
                    guard = VoxelFactory.Hex("e0dcf0"); metal = VoxelFactory.Hex("fff1b0");
                    break;
            }
            // Grade 1 and up, or golden, gets binding trim, neck edge trim, a longer headstock and
            // an end pin.
            bool fancy = grade >= 1 || golden;
            // Grade 3 and up lengthens the upper horns by 25%.
            float horn = grade >= 3 ? 1.25f : 1f;

            // body
            V(new Vector3(0f, 0f, -.13f), new Vector3(.44f, .085f, .26f), body);
            V(new Vector3(0f, 0f, -.28f), new Vector3(.32f, .085f, .06f), body);
            V(new Vector3(0f, 0f, .03f), new Vector3(.3f, .085f, .1f), body);
            V(new Vector3(-.13f, 0f, .13f + .03f * horn), new Vector3(.13f, .085f, .16f * horn), body);
            V(new Vector3(.13f, 0f, .11f), new Vector3(.12f, .085f, .12f * horn), body);
            // top face
            float face = .0465f;
            V(new Vector3(0f, face, -.13f), new Vector3(.4f, .008f, .22f), top);
            V(new Vector3(0f, face, -.27f), new Vector3(.27f, .008f, .05f), top);
            V(new Vector3(0f, face, .03f), new Vector3(.27f, .008f, .1f), top);
            V(new Vector3(-.13f, face, .13f + .03f * horn), new Vector3(.1f, .008f, .14f * horn), top);
            V(new Vector3(.13f, face, .11f), new Vector3(.09f, .008f, .1f * horn), top);
            // Only plain grade 0 gets this lighter inner panel.
            if (grade == 0 && !golden)
                V(new Vector3(0f, face + .003f, -.1f), new Vector3(.28f, .004f, .16f), VoxelFactory.Hex("f0c070"));
            if (fancy)
            {
                V(new Vector3(0f, face, -.245f), new Vector3(.41f, .01f, .012f), trim);
                V(new Vector3(-.205f, face, -.13f), new Vector3(.012f, .01f, .24f), trim);
                V(new Vector3(.205f, face, -.13f), new Vector3(.012f, .01f, .24f), trim);
            }
            // Grade 2 gets two thin stripes at x = ±.03 along the body.
            if (grade == 2 && !golden)
                foreach (float x in new[] { -.03f, .03f })
                    V(new Vector3(x, face + .003f, -.06f), new Vector3(.022f, .004f, .42f), VoxelFactory.Hex("f8f4ec"));
            // Grade 3 and up gets five flames, gold from grade 4 on and otherwise orange; lengths
            // alternate .06 and .11 by i % 2.
            if (grade >= 3 && !golden)
            {
                Color flame = grade >= 4 ? VoxelFactory.Hex("f0cc6a") : VoxelFactory.Hex("ff8a2a");
                Color flameCore = VoxelFactory.Hex("ffd34d");
                for (int i = 0; i < 5; i++)
                {
                    float x = -.16f + i * .08f;
                    float len = .06f + i % 2 * .05f;
                    V(new Vector3(x, face + .003f, -.22f + len * .5f), new Vector3(.05f, .004f, len), flame);
                    V(new Vector3(x, face + .005f, -.23f + len * .3f), new Vector3(.026f, .004f, len * .5f), flameCore);
                }
            }
            // The guard sits off centre on the +x side of the top.
            V(new Vector3(.09f, face + .004f, -.02f), new Vector3(.12f, .004f, .2f), guard);
            // pickups
            for (int p = 0; p < 2; p++)
            {
                // Two pickups at z = -.1 and .01, each with six pole dots that glow for grade 2
                // and up or golden.
                float z = -.1f + p * .11f;
                V(new Vector3(0f, face + .012f, z), new Vector3(.11f, .016f, .04f), grade >= 3 && !golden ? metal : VoxelFactory.Hex("141214"));
                for (int s = 0; s < 6; s++)
                    V(new Vector3(-.04f + s * .016f, face + .022f, z), new Vector3(.008f, .004f, .008f),
                      grade >= 2 || golden ? accent : metal, grade >= 2 || golden);
            }
            // bridge, knobs, switch
            V(new Vector3(0f, face + .012f, -.19f), new Vector3(.13f, .018f, .035f), metal);
            // Grade 1 and up gets a third knob, shifted to x = .10; i % 2 staggers them, so knobs
            // 0 and 2 sit at z = -.2 and knob 1 at z = -.14.
            int knobs = grade >= 1 ? 3 : 2;
            for (int i = 0; i < knobs; i++)
                V(new Vector3(.15f - (i == 2 ? .05f : 0f), face + .012f, -.2f + i % 2 * .06f), new Vector3(.028f, .02f, .028f),
                  grade >= 3 ? metal : VoxelFactory.Hex("2a2a30"));
            V(new Vector3(-.13f, face + .014f, .15f), new Vector3(.012f, .024f, .012f), metal);
            // neck + fretboard
            V(new Vector3(0f, 0f, .52f), new Vector3(.066f, .05f, .56f), neck);
            V(new Vector3(0f, .03f, .52f), new Vector3(.072f, .012f, .56f), board);
            if (fancy)
                foreach (float x in new[] { -.037f, .037f })
                    V(new Vector3(x, .03f, .52f), new Vector3(.004f, .013f, .56f), trim);
            // Eleven frets from z = .78 down to .28 in steps of .05.
            for (int i = 0; i < 11; i++)
            {
                float z = .78f - i * .05f;
                V(new Vector3(0f, .037f, z), new Vector3(.072f, .004f, .005f), metal);
                // inlays on every second fret
                if (i < 2 || i % 2 != 0) continue;
                // The continue above leaves inlays at i = 2, 4, 6, 8 and 10, five in all, each
                // placed half a fret above its fret wire.
                bool lit = grade >= 2 || golden;
                Color dot = lit ? accent : grade >= 1 ? VoxelFactory.Hex("f4f0f8") : VoxelFactory.Hex("e6dccc");
                // Grade 3 and up draws each inlay as a larger square turned 45° into a diamond.
                if (grade >= 3)
                    VoxelFactory.Cube(root, new Vector3(0f, .038f, z + .025f), new Vector3(.022f, .003f, .022f), dot, lit, false, true, "v")
                        .transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                else
                    V(new Vector3(0f, .038f, z + .025f), new Vector3(.014f, .003f, .014f), dot, lit);
            }
            V(new Vector3(0f, .04f, .8f), new Vector3(.074f, .012f, .012f), trim);
            // head
            Transform head = VoxelFactory.Pivot(root, new Vector3(0f, .01f, .81f), "Head");
            head.localRotation = Quaternion.Euler(10f, 0f, 0f);
            // Only non-golden grade 4 and up gets a glowing pale head.
            bool glowHead = grade >= 4 && !golden;
            Color headCol = glowHead ? VoxelFactory.Hex("dff6ff") : fancy ? top : VoxelFactory.Hex("2a1a10");
            VoxelFactory.Cube(head, new Vector3(0f, 0f, .07f), new Vector3(.1f, .03f, .14f), headCol, glowHead, false, true, "v");
            if (fancy)
            {
                VoxelFactory.Cube(head, new Vector3(.02f, 0f, .165f), new Vector3(.07f, .03f, .06f), headCol, glowHead, false, true, "v");
                VoxelFactory.Cube(head, new Vector3(.04f, 0f, .215f), new Vector3(.035f, .03f, .05f), headCol, glowHead, false, true, "v");
            }
            // Six tuners in a row along the head's -x side, .03 apart.
            for (int i = 0; i < 6; i++)
                VoxelFactory.Cube(head, new Vector3(-.062f, 0f, .02f + i * .03f), new Vector3(.03f, .016f, .016f), metal, false, false, true, "v");
            if (grade >= 3 || golden)
                VoxelFactory.Cube(head, new Vector3(0f, .019f, .09f), new Vector3(.028f, .006f, .028f), accent, true, false, true, "v");
            // strings
            bool litStrings = grade >= 3 || golden;
            // Six strings spread from x = -.027 to +.027; each is 1 long and centred at z = .3, so
            // it spans z -.2 to .8. Unlit strings split into three gold-toned and three
            // steel-toned.
            for (int i = 0; i < 6; i++)
                V(new Vector3(-.027f + i * .0108f, .05f, .3f), new Vector3(.0035f, .0035f, 1f),
                  litStrings ? Color.Lerp(accent, Color.white, .35f) : i < 3 ? VoxelFactory.Hex("e2c27a") : VoxelFactory.Hex("d8dce4"), litStrings);
            // glowing rim and wings on the top grade
            if (grade >= 4 && !golden)
            {
                Color rim = Color.Lerp(accent, Color.white, .25f);
                V(new Vector3(0f, -.002f, -.262f), new Vector3(.45f, .012f, .008f), rim, true);
                V(new Vector3(-.224f, -.002f, -.13f), new Vector3(.008f, .012f, .27f), rim, true);
                V(new Vector3(.224f, -.002f, -.13f), new Vector3(.008f, .012f, .27f), rim, true);
                // Three segments per side step outward and back, each shorter than the last,
                // turned 25°, 37° and 49°, with the outermost in the rim colour.
                foreach (float side in new[] { -1f, 1f })
                    for (int i = 0; i < 3; i++)
                        VoxelFactory.Cube(root, new Vector3(side * (.25f + i * .045f), 0f, -.16f + i * .035f), new Vector3(.05f, .012f, .1f - i * .02f),
                                          i == 2 ? rim : VoxelFactory.Hex("dff6ff"), true, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(0f, side * (25f + i * 12f), 0f);
            }
            if (fancy)
                V(new Vector3(0f, 0f, -.31f), new Vector3(.03f, .03f, .022f), metal);
        }

        IEnumerator NotesOrbit(Fighter tgt, KitSkill k)
        {
            // Follows one target with a ring of note cards and zaps it, then hops to nearby
            // enemies, and ends with an area burst. The loop stops when the target dies, after 2.4
            // s on one target without a hop, or once 9 s have built up.
            int count = Mathf.Max(3, k.count);
            // Each zap deals 55% of kit damage: dmg 20 gives 11 per zap, and the closing burst
            // gives 20 × 2.2 = 44.
            float hitDmg = k.dmg * .55f;
            float onTarget = 0f, total = 0f, ringT = 0f;
            // Marks a ring as new; OrbitId gets !fresh, so after each hop the ring is drawn as a
            // new one.
            bool fresh = true;
            var lastHit = new Dictionary<Fighter, float>();
            Vector3 at = tgt.transform.position;

            void Zap(Fighter f)
            {
                Combat.Radial(owner, f.transform.position, .30f + f.bodyRadius, H(hitDmg, .15f), 3f);
                Fx.Burst(f.transform.position + Vector3.up * 1.3f, ArcanaCardFx.NoteColors[1], 10, 5f, .12f, .45f, 2f, .6f);
                Sfx.Play(Snd.Pluck, .6f, Semi(.8f, Random.Range(0, 5) * 2));
            }

            Zap(tgt);
            lastHit[tgt] = Time.time;
            while (total < 9f)
            {
                if (tgt == null || !tgt.IsAlive) break;
                at = tgt.transform.position;
                ringT -= Time.deltaTime;
                if (ringT <= 0f)
                {
                    ringT = .4f;
                    for (int i = 0; i < count; i++)
                        Fx.ArcanaCard(at, ArcanaCardFx.OrbitId(ArcanaCardFx.NoteId(i % 6, i % 4), 1.1f + tgt.bodyRadius, i * 360f / count, 1.25f, !fresh), .56f);
                    fresh = false;
                }
                // hop to the next enemy close to the orbit that was not hit a moment ago
                Fighter next = null;
                foreach (var f in Combat.Enemies(owner))
                {
                    if (f == null || f == tgt || !f.IsAlive) continue;
                    // An enemy zapped in the last 1.5 s is skipped, so the note cannot bounce
                    // straight back to the previous target.
                    if (lastHit.TryGetValue(f, out float hitAt) && Time.time - hitAt < PerfBuffTime) continue;
                    Vector3 d = f.transform.position - at; d.y = 0f;
                    // Horizontal reach from the current target: with both body radii at .5 it is
                    // 1.6 + .5 + .5 = 2.6 m.
                    float reach = 1.6f + f.bodyRadius + tgt.bodyRadius;
                    if (d.sqrMagnitude < reach * reach) { next = f; break; }
                }
                if (next != null)
                {
                    Vector3 a = at + Vector3.up * 1.3f, b = next.transform.position + Vector3.up * 1.3f;
                    Fx.Lightning(a, b, ArcanaCardFx.NoteColors[3], .06f, 5, .18f);
                    for (int i = 0; i < 3; i++)
                        Fx.ArcanaCard(Vector3.Lerp(a, b, (i + 1) / 4f), ArcanaCardFx.MiniNoteId(i * 2, i), .6f);
                    lastHit[next] = Time.time;
                    tgt = next;
                    Zap(tgt);
                    // A hop resets the per-target timer and redraws the ring on the next frame.
                    onTarget = 0f;
                    fresh = true;
                    ringT = 0f;
                    // Hop frames add nothing to total, so a long chain can run past 9 s of real
                    // time.
                    yield return null;
                    continue;
                }
                onTarget += Time.deltaTime;
                total += Time.deltaTime;
                if (onTarget >= 2.4f) break;
                yield return null;
            }
            // closing burst on the last target
            Vector3 c = tgt != null && tgt.IsAlive ? tgt.transform.position : at;
            Color col = ArcanaCardFx.NoteColors[4];
            for (int i = 0; i < count; i++)
            {
                float ang = i * Mathf.PI * 2f / count;
                Fx.Burst(c + new Vector3(Mathf.Cos(ang), 1.3f, Mathf.Sin(ang)) * 1.2f, ArcanaCardFx.NoteColors[i % 6], 8, 4f, .12f, .4f, 1f, .6f);
            }
            Fx.Impact(c + Vector3.up, Vector3.up, col, 1.2f, 2);
            Fx.Shockwave(c, 3f, col, .8f);
            Fx.Ring(c, .3f, Color.white, 36, 12f, .2f, .22f, .32f);
            for (int i = 0; i < 4; i++)
                Fx.ArcanaCard(c + new Vector3(Random.Range(-1f, 1f), PerfBuffTime + i * .3f, Random.Range(-1f, 1f)),
                              ArcanaCardFx.NoteId(Random.Range(0, 6), i), 1f);
            Combat.Radial(owner, c, 3f, H(k.dmg * 2.2f, .45f, 4f, true), 12f);
            StrumChord(new[] { 0, 4, 7, 12, 16 }, .9f, .025f, SongRoot);
            Sfx.Play(Snd.Explosion, .6f, 1.3f, .06f);
            Fx.Shake(.2f, .1f);
        }

        protected override IEnumerator Ultimate()
        {
            // The owner stands still for all ten beats, which span about 1.6 s.
            owner.actionMove = 0f;
            var allies = Allies(12f);
            // Allies are buffed at the start with +30% damage for 10 s, and the allies list is
            // taken first so the same group gets the notes.
            BuffAllies(12f, Fighter.BuffStat.Damage, .3f, 10f, FxColor);
            NotesOn(allies, 4);
            for (int i = 0; i < 10; i++)
            {
                StrumPose(i % 2 == 0 ? 1.25f : -.2f, i % 2 == 0 ? 7f : -7f, 100f, -10f + i % 2 * 20f);
                Fx.Ring(Pos, .5f, i % 2 == 0 ? FxColor : Color.white, 48, 14f, .2f, .3f, .45f);
                for (int j = 0; j < 4; j++)
                    Note(Quaternion.Euler(0f, i * 36f + j * 90f, 0f) * Vector3.forward, 4f, 16f);
                Combat.Radial(owner, Pos, 6f, H(5f, .2f), 6f);
                // One showMelody note per beat; the ten beats use all ten entries in order.
                Sfx.Play(Snd.Pluck, 1f, Semi(.7f, showMelody[i]));
                if (i % 2 == 0)
                {
                    Sfx.Play(Snd.Pluck, .5f, .35f);
                    Sfx.Play(Snd.Land, .35f, .8f, .06f);
                }
                // Notes appear on beats 0, 3, 6 and 9: colour 4 on the even beats 0 and 6, colour
                // 0 on 3 and 9.
                if (i % 3 == 0) BardNotes(i % 2 == 0 ? 4 : 0, 1);
                Fx.Shake(.25f, .1f);
                yield return W(.16f);
            }
            // The closing hit reaches 7 m, one metre past the 6 m beats.
            Combat.Radial(owner, Pos, 7f, H(16f, .6f, 6f, true), 18f);
            Fx.Flash(FxColor, .4f);
            Sfx.Play(Snd.Gong, .45f, 2.2f);
            Sfx.Play(Snd.Cheer, 1f, 1f);
            BardNotes(0, 3);
            yield return W(.3f);
        }

        // ---- held songs ----
        float PerfCooldown(int poolIdx)
        {
            // Per-slot reduction is clamped to 0..0.7, and an index outside poolCdr gives none.
            // Example: multipliers 1 and poolCdr 0.4 give 30 × 0.6 = 18 s; the floor at neutral
            // multipliers is 9 s, and a null owner counts as multipliers of 1.
            float cdr = poolIdx >= 0 && poolIdx < poolCdr.Length ? Mathf.Clamp(poolCdr[poolIdx], 0f, .7f) : 0f;
            return PerfCd * (owner != null ? owner.cooldownMult * owner.CdrOut : 1f) * (1f - cdr);
        }

        IEnumerator Perform(int song)
        {
            // Runs as the own action. It strums the opening, shows the song badge, and then hands
            // off to StartPerformance, whose loop runs on the owner and outlives this short
            // coroutine.
            Color c = SongColor(song);
            // The bard keeps walking at 35% speed; PerformLoop reapplies this each frame while no
            // other action runs.
            owner.actionMove = .35f;
            StrumPose(1.2f, 5f, 70f, -5f);
            OpeningChord(song);
            BardNotes(songNote[song], 3);
            Fx.Ring(Pos, .4f, c, 40, 28f, .12f, .14f, .34f);
            Fx.Badge("skill:" + songNames[song], Pos + Vector3.up * 3f, c, 1, false, 1.4f);
            StartPerformance(song, -1);
            yield return W(.15f);
        }

        void OpeningChord(int song)
        {
            // Song 0 is a major triad on pitch 1, song 1 a root, fifth and octave on 1.06, song 3
            // a five-string strum on .94, and song 2 falls to the default: a minor triad (0, 3, 7)
            // on .95 with gong and rune.
            switch (song)
            {
                case 0:
                    Sfx.Play(Snd.Pluck, .6f, Semi(1f, 0));
                    Sfx.Play(Snd.Pluck, .5f, Semi(1f, 4));
                    Sfx.Play(Snd.Pluck, .5f, Semi(1f, 7));
                    Sfx.Play(Snd.Rune, .45f, 1.4f);
                    break;
                case 1:
                    Sfx.Play(Snd.Pluck, .7f, Semi(1.06f, 0));
                    Sfx.Play(Snd.Pluck, .6f, Semi(1.06f, 7));
                    Sfx.Play(Snd.Pluck, .5f, Semi(1.06f, 12));
                    Sfx.Play(Snd.Wind, .5f, 1.3f, .06f);
                    Sfx.Play(Snd.Land, .4f, .8f, .06f);
                    break;
                case 3:
                    StrumChord(new[] { -12, 0, 7, 12, 16 }, .8f, .02f, .94f);
                    Sfx.Play(Snd.Gong, .35f, 1.3f);
                    Sfx.Play(Snd.Land, .4f, .7f, .06f);
                    break;
                default:
                    Sfx.Play(Snd.Pluck, .6f, Semi(.95f, 0));
                    Sfx.Play(Snd.Pluck, .5f, Semi(.95f, 3));
                    Sfx.Play(Snd.Pluck, .5f, Semi(.95f, 7));
                    Sfx.Play(Snd.Gong, .3f, 1.9f);
                    Sfx.Play(Snd.Rune, .4f, .9f);
                    break;
            }
        }

        void StartPerformance(int song, int slot)
        {
            // Everything is set before the loop starts. perfBeat = now makes Performing true at
            // once, before the loop's first frame.
            perfSong = song;
            // slot is -1 when called from Perform.
            perfSlot = slot;
            perfStart = Time.time;
            perfBeat = Time.time;
            perfInside.Clear();
            float len = BardSong.Length(songClips[song]);
            // Clip length clamped to 8..300 s: a 95 s clip lasts 95 s, a 5 s clip lasts 8 s, and
            // no clip (length 0 or less) lasts 12 s.
            perfDur = len > 0f ? Mathf.Clamp(len, 8f, 300f) : 12f;
            // Music counts as playing only if a clip exists and BardSong.Play reports success;
            // otherwise PerformLoop plays the fallback melody.
            perfMusic = len > 0f && BardSong.Play(owner, songClips[song], true, .6f);
            // The generation is bumped before the new loop captures it, so any older loop sees a
            // mismatch and quits.
            int run = ++perfRun;
            Performers.Set(owner, 1, true);
            // Paired with the false notification in EndPerformance.
            BardSong.Shared?.Invoke(owner, "@bard", true);
            owner.StartCoroutine(PerformLoop(run, song));
        }

        void EndPerformance(bool setCd)
        {
            // Returns at once when no song is set, so a second call does nothing.
            if (perfSong < 0) return;
            int song = perfSong;
            // Clearing perfSong and bumping perfRun first makes the running PerformLoop's
            // condition fail on its next frame.
            perfSong = -1;
            perfRun++;
            perfInside.Clear();
            if (perfMusic && owner != null) BardSong.Stop(owner, true, .5f);
            perfMusic = false;
            // With the owner gone, only the song state and music are cleared.
            if (owner == null) return;
            Performers.Set(owner, 1, false);
            BardSong.Shared?.Invoke(owner, "@bard", false);
            // If the owner now holds another weapon, its pose and movement belong to that weapon
            // and are left alone.
            if (owner.weapon != (Weapon)this) return;
            // Movement and pose are reset only when no action is running, so an attack in progress
            // keeps its own.
            if (!Busy)
            {
                owner.actionMove = 1f;
                owner.ClearPose();
            }
            if (owner.IsAlive)
            {
                Color c = SongColor(song);
                Fx.Ring(Pos, .4f, c, 30, 9f, .12f, .12f, .35f);
                // A falling octave, fifth and root marks the end.
                Sfx.Play(Snd.Pluck, .5f, Semi(1f, 12));
                Sfx.Play(Snd.Pluck, .45f, Semi(1f, 7));
                Sfx.Play(Snd.Pluck, .4f, Semi(1f, 0));
            }
        }

        // one step of a song's melody with its accompaniment
        static void MelodyStep(int song, int step)
        {
            // The step wraps over the 16-note melody; 99 skips the melody note, but the
            // accompaniment below still plays.
            int[] mel = melodies[song];
            int note = mel[step % mel.Length];
            if (note != 99) Sfx.Play(Snd.Pluck, song == 1 ? .45f : .4f, Semi(melodyBase[song], note));
            switch (song)
            {
                case 0:
                    // Song 0 adds a bass every 4 steps an octave down, a fourth up when the note
                    // is 5 or more: step 4 has note 11, so its bass is Semi(.5, 5).
                    if (step % 4 == 0) Sfx.Play(Snd.Pluck, .28f, Semi(melodyBase[song] * .5f, note >= 5 ? 5 : 0));
                    if (step % 16 == 8) Sfx.Play(Snd.Rune, .22f, 1.6f);
                    break;
                case 1:
                    // Song 1 keeps a beat on even steps, a click on steps 2, 6, 10 and so on, and
                    // wind every 8 steps.
                    if (step % 2 == 0) Sfx.Play(Snd.Land, .22f, .85f, .02f);
                    if (step % 4 == 2) Sfx.Play(Snd.Click, .18f, 1.4f, .03f);
                    if (step % 8 == 0) Sfx.Play(Snd.Wind, .22f, 1.4f, .06f);
                    break;
                case 3:
                    if (step % 2 == 0) Sfx.Play(Snd.Land, .26f, .75f, .02f);
                    if (step % 4 == 0) Sfx.Play(Snd.Pluck, .3f, Semi(melodyBase[song] * .5f, 0));
                    if (step % 8 == 4) Sfx.Play(Snd.Gong, .16f, 1.4f);
                    break;
                default:
                    // Song 2's bass alternates between root and -2 every four steps: step 0 plays
                    // 0, step 4 plays -2, step 8 plays 0.
                    if (step % 4 == 0) Sfx.Play(Snd.Pluck, .26f, Semi(melodyBase[song] * .5f, step % 8 == 0 ? 0 : -2));
                    if (step % 8 == 0) Sfx.Play(Snd.Gong, .2f, 2.2f);
                    if (step % 16 == 12) Sfx.Play(Snd.Rune, .22f, .9f);
                    break;
            }
        }

        // runs the held song: pose, pulses, melody and effects until it ends or is interrupted
        IEnumerator PerformLoop(int run, int song)
        {
            // Exits quietly when the generation or song changes or the owner is gone. Death, a
            // weapon switch, a stun over 0.5 s or the end of the duration call EndPerformance
            // first. Timers: pulse first at 0.3 s then every 1 s, ring at once then every 1 s,
            // notes every 2 s, effects every 0.1 s.
            Color c = SongColor(song);
            float pulseT = .3f, ringT = 0f, noteT = 2f, melT = .2f, fxT = 0f;
            int step = 0, pulse = 0, fxTick = 0;
            // Read once, so a song that started without music uses the melody for its whole
            // length.
            bool music = perfMusic;
            while (run == perfRun && perfSong == song)
            {
                if (owner == null) yield break;
                if (!owner.IsAlive || owner.weapon != (Weapon)this || owner.stunTimer > .5f)
                {
                    EndPerformance(true);
                    yield break;
                }
                float now = Time.time;
                if (now - perfStart >= perfDur)
                {
                    EndPerformance(true);
                    yield break;
                }
                // The heartbeat that Performing reads; it is written only after the end checks
                // above pass.
                perfBeat = now;
                float dt = Time.deltaTime;
                float t = now - perfStart;
                if (!Busy)
                {
                    owner.actionMove = .35f;
                    // Strum tempo in beats per second: song 0 2.6, song 1 3.4, song 3 3.2, song 2
                    // 3.0.
                    float tempo = song == 1 ? 3.4f : song == 0 ? 2.6f : song == 3 ? 3.2f : 3f;
                    float beat = t * tempo;
                    // A triangle wave per beat: beat 2.25 gives |0.25 × 2 - 1| = 0.5. Every fourth
                    // beat is raised 15%, and StrumPose clamps at 1.3, so the peak of 1.15 passes
                    // through.
                    float swing = Mathf.Abs(Mathf.Repeat(beat, 1f) * 2f - 1f);
                    float accent = Mathf.FloorToInt(beat) % 4 == 0 ? 1.15f : 1f;
                    float sway = Mathf.Abs(Mathf.Sin(t * tempo * Mathf.PI * .5f));
                    StrumPose(swing * accent, Mathf.Sin(t * 2.2f) * 5f, 140f, -4f + sway * 6f);
                }
                ringT -= dt;
                if (ringT <= 0f)
                {
                    ringT = 1f;
                    Fx.Ring(Pos, PerfRadius, c, 80, 0f, .08f, .08f, .75f);
                }
                pulseT -= dt;
                if (pulseT <= 0f)
                {
                    pulseT = 1f;
                    SongPulse(song, c, pulse++);
                }
                noteT -= dt;
                if (noteT <= 0f)
                {
                    noteT = 2f;
                    NoteAbove(owner, songNote[song], Random.Range(0, 4), 1.6f);
                }
                if (!music)
                {
                    melT -= dt;
                    if (melT <= 0f)
                    {
                        // Adding the step rather than resetting keeps the average melody tempo
                        // even when frames vary.
                        melT += melodyStep[song];
                        MelodyStep(song, step++);
                    }
                }
                fxT -= dt;
                if (fxT <= 0f)
                {
                    fxT = .1f;
                    // The tick is incremented before use, so the first is 1; songs that skip odd
                    // ticks first draw at tick 2, 0.2 s in.
                    PerformFx(song, c, t, ++fxTick);
                }
                yield return null;
            }
        }

        // the four apples circling the bard in the first song
        Vector3 ApplePos(int i, float t) =>
            Pos + new Vector3(Mathf.Cos(t * 1.6f + i * Mathf.PI * .5f) * 1.7f, 1.25f + Mathf.Sin(t * 3f + i) * .15f,
                              Mathf.Sin(t * 1.6f + i * Mathf.PI * .5f) * 1.7f);

        /// <summary>
        /// Called every 0.1 s. Song 0 draws the four apples each tick with leaves on even ticks;
        /// the other songs draw on even ticks only, every 0.2 s.
        /// </summary>
        void PerformFx(int song, Color c, float t, int tick)
        {
            switch (song)
            {
                case 0:
                    for (int i = 0; i < 4; i++)
                    {
                        // Apples sit 90° apart on a 1.7 m circle turning 1.6 rad/s at about 1.25 m
                        // height. For i = 1 and t = 0 the offset is (0, ≈1.376, 1.7).
                        Vector3 p = ApplePos(i, t);
                        Fx.Mote(p, Vector3.zero, appleRed, appleGold, .17f, .2f, 0f);
                        if (tick % 2 == 0)
                            Fx.Mote(p + Vector3.up * .13f, Vector3.zero, leafGreen, leafGreen, .06f, .2f, 0f);
                    }
                    break;
                case 1:
                    if (tick % 2 != 0) break;
                    for (int i = 0; i < 2; i++)
                    {
                        float a = Random.value * Mathf.PI * 2f;
                        Vector3 radial = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                        Vector3 side = new Vector3(-radial.z, 0f, radial.x);
                        Fx.Mote(Pos + radial * Random.Range(.8f, 2f) + Vector3.up * Random.Range(.3f, 1.6f),
                                side * 4.5f + Vector3.up * .4f, Color.white, c, .07f, .5f, 0f);
                    }
                    break;
                case 3:
                    if (tick % 2 != 0) break;
                    for (int i = 0; i < 4; i++)
                    {
                        // Four motes a quarter turn apart on a 1.5 m circle that turns .8 rad/s
                        // and rise at 2.4.
                        float a = i * 1.5708f + t * .8f;
                        Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * PerfBuffTime, .2f, Mathf.Sin(a) * PerfBuffTime),
                                Vector3.up * 2.4f, Color.white, c, .07f, .5f, 0f);
                    }
                    break;
                default:
                    if (tick % 2 != 0) break;
                    for (int i = 0; i < 3; i++)
                    {
                        // Three motes 120° apart climb from .2 m to 2.0 m, then wrap back down.
                        float a = t * 2f + i * 2.094f;
                        float h = .2f + Mathf.Repeat(t * .8f + i * .33f, 1f) * 1.8f;
                        Fx.Mote(Pos + new Vector3(Mathf.Cos(a) * 1.3f, h, Mathf.Sin(a) * 1.3f),
                                Vector3.up * .3f, Color.white, c, .08f, .4f, 0f);
                    }
                    break;
            }
        }

        // one pulse of the held song on every ally in range
        void SongPulse(int song, Color c, int pulse)
        {
            // Gathers the allies in range once; the same list applies the effect and then becomes
            // perfInside for the next pulse.
            var allies = Allies(PerfRadius);
            Weapon.AreaRing(Pos, PerfRadius, c);
            string label = songNames[song];
            if (song == 0)
            {
                // Bursts from one apple per pulse in turn, pulse % 4, at the same orbit time
                // PerformFx uses.
                Fx.Burst(ApplePos(pulse % 4, Time.time - perfStart), appleRed, 8, 3f, .09f, .4f, 4f, .6f, appleGold);
                Sfx.Play(Snd.Munch, .18f, 1.6f, .06f);
            }
            else if (song == 2) Fx.Ring(Pos, 1.2f, c, 18, 0f, .05f, .07f, .6f);
            else if (song == 3) Fx.Ring(Pos, .6f, c, 24, 5f, .06f, .1f, .4f);
            // During show time a star badge shows every third pulse: 0, 3, 6 and so on.
            if (ShowTimeActive && pulse % 3 == 0)
                Fx.Badge("icon:star", Pos + Vector3.up * 3.2f, new Color(1f, .85f, .3f), 1, false, 1.1f);
            foreach (var f in allies)
            {
                Vector3 at = f.transform.position;
                switch (song)
                {
                    case 0:
                        // Example: max HP 215 with PerfMult 1 and HealMul 1 heals 6.45 per pulse;
                        // remote players get it through RemoteSupport with stat -1 and zero
                        // duration.
                        float heal = f.maxHp * .03f * PerfMult * HealMul;
                        if (f.remotePlayer) Weapon.RemoteSupport?.Invoke(f, -1, heal, 0f);
                        else f.Heal(heal, true);
                        Fx.Burst(at + Vector3.up * 1.3f, appleRed, 5, 2.4f, .08f, .4f, 3f, .8f, appleGold);
                        break;
                    case 1:
                        // +30% move speed scaled by PerfMult, sent through Give so remote players
                        // are covered.
                        Give(f, Fighter.BuffStat.Move, .3f * PerfMult, label, c);
                        for (int i = 0; i < 2; i++)
                        {
                            Vector2 r = Random.insideUnitCircle * .6f;
                            Fx.Mote(at + new Vector3(r.x, .35f, r.y),
                                    new Vector3(Random.Range(-1f, 1f), .3f, Random.Range(-1f, 1f)) * 3f, Color.white, c, .06f, .4f, 0f);
                        }
                        break;
                    case 3:
                        // Song 3 grants both stats at 15% each; song 2, the default, grants
                        // cooldown reduction and skill damage at 25% each.
                        Give(f, Fighter.BuffStat.Damage, .15f * PerfMult, label, c);
                        Give(f, Fighter.BuffStat.Defense, .15f * PerfMult, label, c);
                        break;
                    default:
                        Give(f, Fighter.BuffStat.Cdr, .25f * PerfMult, label, c);
                        Give(f, Fighter.BuffStat.Skill, .25f * PerfMult, label, c);
                        break;
                }
                Weapon.FeetFx(f, c);
                // a note over allies that just walked in, and every third pulse
                if (f != owner && (!perfInside.Contains(f) || pulse % 3 == 2))
                    NoteAbove(f, songNote[song], Random.Range(0, 4), PerfBuffTime);
            }
            // The set is rebuilt only after the loop, so the check above compares against the
            // previous pulse.
            perfInside.Clear();
            foreach (var a in allies) perfInside.Add(a);
        }

        void Give(Fighter f, Fighter.BuffStat s, float v, string name, Color c)
        {
            // Remote players get the stat as an int with the 1.5 s duration; local fighters get a
            // named, coloured buff labelled with the song.
            if (f.remotePlayer)
            {
                Weapon.RemoteSupport?.Invoke(f, (int)s, v, PerfBuffTime);
                return;
            }
            f.Buff(s, v, PerfBuffTime, name, c);
        }

        public override string SupremeName => "Show Lendário";
        public override string SupremeDesc =>
            "Por 12 s você faz o show da sua vida: cada nota vira uma onda de som que acerta todos em volta, e os aliados perto ficam mais rápidos (+30% de movimento e +20% de velocidade de ataque). Quando o tempo acaba, você toca um acorde gigante que explode em área, com fogos de artifício no céu.";
        public override float SupremeCdMax => 90f;
        public override float SupremeDuration => 12f;
        /// <summary>
        /// Reports 13 while the show is active and 0 otherwise.
        /// </summary>
        public override byte SupremeVis => (byte)(SupremeActive ? 13 : 0);
        protected override IEnumerator Supreme()
        {
            // Startup: super armour, at least 0.8 s of invulnerability and no movement during a
            // 0.25 s charge. BeginSupremeState is given 16 s, longer than ShowLife's 12 s timer,
            // so the finale starts while the state is still active; GiantChord then ends it.
            owner.superArmor = true;
            owner.invuln = Mathf.Max(owner.invuln, .8f);
            owner.actionMove = 0f;
            showNote = 0;
            StrumPose(-.3f, -6f, 45f, -10f);
            Sfx.Play(Snd.UltCharge, .8f, 1.3f);
            yield return W(.25f);
            BeginSupremeState(SupremeDuration + 4f);
            StrumPose(1.3f, 8f, 110f, 10f);
            // Advances the shared riff like a basic attack, here with the full chord.
            PlayRiffNote(1f, true);
            Sfx.Play(Snd.Gong, .7f, 1.4f);
            for (int i = 0; i < ShowCols.Length; i++)
            {
                float a = i * Mathf.PI * 2f / ShowCols.Length;
                // Four pillars 90° apart on a 2.4 m circle, one per ShowCols colour.
                Fx.Pillar(Pos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 2.4f, ShowCols[i], 16f, .6f, .9f);
            }
            Fx.Ring(Pos, .4f, FxColor, 56, 14f, .15f, .3f, .6f);
            Fx.Shockwave(Pos, 5f, FxColor, 1f);
            BardNotes(0, 4);
            Fx.Banner("SHOW LENDÁRIO", "CADA NOTA É UMA ONDA DE SOM  •  12 s", FxColor, 1.8f);
            owner.ShowEffect("Show Lendário", "cada nota vira uma onda de som em área  •  aliados mais rápidos  •  no fim: o acorde gigante", FxColor, SupremeDuration);
            // ShowLife runs beside the action, so the startup finishes while the show carries on.
            RunSide(ShowLife());
            // end of startup
            yield return W(.25f); owner.superArmor = false;
        }
        // buffs allies every 2 s while the show lasts, then plays the finale
        IEnumerator ShowLife()
        {
            // Every 2 s it buffs allies in range with +30% move and +20% attack speed for 2.4 s,
            // so each buff overlaps the next. The loop ends on death, the weapon no longer being
            // held, the 12 s timer, or SupremeActive turning false.
            float end = Time.time + SupremeDuration, cheer = 0f;
            while (owner != null && owner.IsAlive && Held && Time.time < end && SupremeActive)
            {
                cheer -= Time.deltaTime;
                if (cheer <= 0f)
                {
                    cheer = 2f;
                    BuffAllies(PerfRadius, Fighter.BuffStat.Move, .30f, 2.4f, FxColor);
                    BuffAllies(PerfRadius, Fighter.BuffStat.AtkSpd, .20f, 2.4f, FxColor);
                }
                yield return null;
            }
            // Death or a lost weapon ends the state without the finale; the timer or SupremeActive
            // ending both lead to the finale.
            if (owner == null || !owner.IsAlive || !Held) { EndSupremeState(); yield break; }
            // let a running attack finish (at most half a second), then take over cleanly
            var held = owner.weapon; float wait = 0f;
            // The owner's current weapon gets up to 0.5 s to finish its action; after that another
            // weapon that is still busy is stopped, and then this one is stopped too.
            while (held != null && held.Busy && wait < 0.5f) { wait += Time.deltaTime; yield return null; }
            if (held != null && held != (Weapon)this && held.Busy) held.ForceStop();
            if (Busy) ForceStop();
            RunSupremeAction(GiantChord());
            while (SupremeActive && Busy) yield return null;
            // GiantChord normally ends the state itself; this catches the case where it was cut
            // short while still active.
            if (SupremeActive) EndSupremeState();
        }

        // during the show each basic attack also sends a sound wave
        protected override void OnBasicStart(int step)
        {
            // Acts only during the show; step 2, the third hit, is the combo finisher.
            if (!SupremeActive || owner == null) return;
            RunSide(SoundWave(step == 2, showNote++));
        }
        // a wave around the owner in its own color: 7 m on the combo's last hit, damage by SupPower
        IEnumerator SoundWave(bool fin, int n)
        {
            // After 0.07 s: a normal wave does 7 × SupPower within 5.5 m; the finisher does 12 ×
            // SupPower within 7 m and passes 2.5 with true flags to Combat.Hit and 9 instead of 5
            // to Radial.
            yield return W(.07f);
            if (owner == null || !owner.IsAlive) yield break;
            float pw = SupPower;
            // Colour cycles through the four ShowCols: n = 5 gives ShowCols[1].
            Color c = ShowCols[n % ShowCols.Length];
            float range = fin ? 7f : ShowWave;
            Vector3 o = Pos;
            Fx.Shockwave(o, range, c, fin ? 1.3f : .90f);
            Fx.Ring(o, .4f, c, 44, range * 2.6f, .9f, .22f, .4f);
            Fx.Ring(o, .4f, Color.white, 30, range * 2.2f, 1.4f, .14f, .35f);
            if (fin) Fx.Ring(o, .6f, c, 40, range * 1.8f, 2f, .20f, .45f);
            Fx.GlowAt(o + Vector3.up * PerfBuffTime, c, 10f, fin ? 2.6f : 1.8f, .25f);
            NoteAbove(owner, n % 4, n % 4, 1.2f);
            Sfx.Play(Snd.Pluck, fin ? .8f : .55f, fin ? SongRoot : .9f + (n % 4) * .1f, .06f);
            Combat.Radial(owner, o, range, Combat.Hit((fin ? 12f : 7f) * pw, .2f, c, fin ? 2.5f : 0f, fin, fin), fin ? 9f : 5f);
        }
        // the finale: a big strum, all the waves, bolts into the sky, fireworks
        IEnumerator GiantChord()
        {
            // Super armour and at least 2 s of invulnerability cover the 0.4 s wind-up and the
            // blast, and the owner stands still throughout.
            if (owner == null) yield break;
            owner.superArmor = true; owner.invuln = Mathf.Max(owner.invuln, 2.0f);
            owner.actionMove = 0f;
            float pw = SupPower;
            StrumPose(-.3f, -8f, 45f, -12f);
            Sfx.Play(Snd.UltCharge, 1f, 1.1f);
            Fx.SpeedLines(1f, FxColor);
            yield return W(.4f);
            StrumPose(1.3f, 10f, 120f, 12f);
            // Ground height under the bard, so waves and bolts start on the floor.
            Vector3 g = Pos; g.y = Weapon.SupGround(g);
            PlayRiffNote(1f, true);
            Sfx.Play(Snd.Gong, 1f, .8f);
            Sfx.Play(Snd.UltBoom, 1f, 1.1f);
            Sfx.Play(Snd.Explosion, .8f, 1.2f);
            Fx.Shake(1.2f, .5f);
            Fx.Flash(FxColor, .4f);
            for (int i = 0; i < ShowCols.Length; i++)
                Fx.Shockwave(g, PerfRadius * (0.6f + i * 0.25f), ShowCols[i], 1.2f + i * 0.4f);
            Fx.Ring(g, .5f, Color.white, 80, 26f, .6f, .4f, .8f);
            Fx.Burst(g + Vector3.up * PerfBuffTime, FxColor, 40, 12f, .16f, .9f, 2f, 1f, Color.white);
            Fx.GlowAt(g + Vector3.up * 2f, FxColor, 24f, 4.5f, .9f);
            BardNotes(2, 5);
            // The main hit is 44 × SupPower across the full 10 m radius.
            Combat.Radial(owner, g, PerfRadius, Combat.Hit(44f * pw, .6f, FxColor, 6f, true, true), 18f);
            for (int i = 0; i < 9; i++)
            {
                // Nine bolts 0.09 s apart rise 11–17 m from random ground points within 8 m; each
                // firework pops .3 + i × .04 s later on its own side coroutine.
                Vector2 r = Random.insideUnitCircle * PerfRadius * .8f;
                Vector3 at = g + new Vector3(r.x, 0f, r.y); at.y = Weapon.SupGround(at);
                Vector3 top = at + Vector3.up * Random.Range(11f, 17f);
                Color c = ShowCols[i % ShowCols.Length];
                Fx.Lightning(at, top, c, .12f, 0, .35f);
                Sfx.Play(Snd.Whistle, .35f, Random.Range(.9f, 1.3f), .06f);
                RunSide(FireworkPop(top, c, .3f + i * .04f));
                yield return W(.09f);
            }
            yield return W(.6f);
            // The state ends here, before the final pose, so ShowLife's own end call finds it
            // already cleared.
            EndSupremeState();
            owner.superArmor = false;
            StrumPose(0f, 0f, 40f, 0f);
            yield return W(.25f);
        }
        IEnumerator FireworkPop(Vector3 at, Color c, float delay)
        {
            yield return W(delay);
            Fx.Burst(at, c, 36, 11f, .16f, 1.3f, 5f, .2f, Color.white);
            Fx.Burst(at, Color.white, 12, 6f, .1f, .8f, 3f, .2f, c);
            Fx.Ring(at, .3f, c, 30, 9f, 0f, .14f, .6f);
            Fx.GlowAt(at, c, 18f, 3.2f, .5f);
            Sfx.Play(Snd.Explosion, .45f, Random.Range(1.4f, 1.8f), .06f);
        }

        protected override IEnumerator KitOverride(KitSkill k)
        {
            // Only these two kit names are overridden; a null skill or any other name returns
            // null.
            if (k == null) return null;
            switch (k.name)
            {
                case "Riff Explosivo":
                    return GiantRiff(k);
                case "Notas Saltitantes":
                    return BouncyNotes(k);
            }
            return null;
        }

        // first living fighter other than the owner whose body the point overlaps
        Fighter TouchAt(Vector3 p, float r)
        {
            // Scans Combat.All, so allies count as well as enemies; the test is horizontal only,
            // body radius plus r.
            foreach (var f in Combat.All)
            {
                if (f == null || f == owner || !f.IsAlive) continue;
                Vector3 d = f.transform.position - p; d.y = 0f;
                float rr = r + f.bodyRadius;
                if (d.sqrMagnitude < rr * rr) return f;
            }
            return null;
        }

        // a fan of big flying notes, each bursting on the first body it touches
        IEnumerator GiantRiff(KitSkill k)
        {
            // Fires at least three big notes, 0.11 s apart, each flying on its own owner
            // coroutine, so they outlive this one.
            Vector3 dir = LockAimAssist(14f, 40f);
            owner.actionMove = 0.25f;
            int n = Mathf.Max(3, k.count);
            StrumPose(-.3f, -6f, 45f, -10f);
            Fx.Magic(0, CastFront(dir), dir, 1.1f, .5f + n * .12f, FxColor);
            Sfx.Play(Snd.UltCharge, .45f, PerfBuffTime, .06f);
            yield return W(.14f);
            for (int i = 0; i < n; i++)
            {
                // Angles alternate from the edges inward over ±26°: for n = 5, i = 0..4 gives -26,
                // +26, -13, +13 and 0.
                float off = n == 1 ? 0f : Mathf.Lerp(-26f, 26f, (i % 2 == 0 ? i / 2 : n - 1 - i / 2) / (float)(n - 1));
                Vector3 d = Quaternion.Euler(0f, off, 0f) * dir;
                StrumPose(i % 2 == 0 ? 1.3f : -.2f, i % 2 == 0 ? 8f : -8f, 120f, i % 2 == 0 ? 10f : -6f);
                int color = i % ArcanaCardFx.NoteColors.Length;
                Color nc = ArcanaCardFx.NoteColors[color];
                Vector3 from = Pos + Vector3.up * 1.6f + d * 1.2f;
                Fx.ArcanaCard(from, ArcanaCardFx.FlyId(ArcanaCardFx.NoteId(color, i % 4), d, 20f, 3.4f), .85f);
                // one melody tone per note
                Fx.Ring(Pos, .5f, nc, 28, 10f, .2f, .22f, .3f);
                // Pitch walks showMelody in order, wrapping after ten notes.
                Sfx.Play(Snd.Pluck, 1f, Semi(.6f, showMelody[i % showMelody.Length]));
                Sfx.Play(Snd.Wind, .4f, 1.4f, .06f);
                MiniNotes(1, color);
                owner.StartCoroutine(GiantNoteFly(from, d, 20f, 17f, nc, k));
                Fx.Shake(.12f, .08f);
                yield return W(.11f);
            }
            // closing chord
            StrumChord(new[] { -12, -5, 0, 4, 7 }, 1f, .020f, .9f);
            StrumPose(1.3f, 8f, 110f, 10f);
            yield return W(.2f);
        }
        // flies until it touches a fighter or runs out of range, then bursts in an area
        IEnumerator GiantNoteFly(Vector3 from, Vector3 d, float speed, float range, Color c, KitSkill k)
        {
            // Moves speed × deltaTime per frame, up to range metres. Contact is ignored over the
            // first 1.4 m, then the note bursts on the first body TouchAt finds, or at full range.
            float trav = 0f; Vector3 p = from, boom = p;
            while (trav < range)
            {
                float st = speed * Time.deltaTime; p += d * st; trav += st;
                using (NetSync.Scope n = NetSync.Local())
                {
                    if (Random.value < .6f)
                        Fx.Mote(p + Vector3.up * .4f + Random.insideUnitSphere * .5f, -d * 2f + Vector3.up, Color.white, c, .12f, .45f, 0f);
                }
                boom = p;
                if (trav > 1.4f && TouchAt(p, 1.1f) != null) break;   // first enemy (or ally) touched
                yield return null;
            }
            // The burst is placed at the bard's height, not the note's flight height.
            Vector3 a = boom; a.y = Pos.y;
            // Burst radius is at least 2.5 m, and damage is the kit's dmg.
            float size = Mathf.Max(2.5f, k.size);
            Fx.Impact(a + Vector3.up * .8f, Vector3.up, c, 1.3f, 2);
            Fx.Shockwave(a, size, c, .9f);
            Fx.Ring(a, .4f, Color.white, 40, size * 4.5f, .20f, .26f, .35f);
            Fx.Burst(a + Vector3.up * .8f, c, 18, 8f, .14f, .6f, 3f, .6f);
            for (int j = 0; j < 3; j++)  // a few notes over the burst
                Fx.ArcanaCard(a + new Vector3(Random.Range(-1.2f, 1.2f), 1.2f + j * .35f, Random.Range(-1.2f, 1.2f)),
                              ArcanaCardFx.NoteId(Random.Range(0, 6), Random.Range(0, 4)), .9f);
            Combat.Radial(owner, a, size, H(k.dmg, .35f, 3f, true), 14f);
            Sfx.Play(Snd.Explosion, .7f, 1.2f, .06f);
            Sfx.Play(Snd.Pluck, .6f, Semi(.5f, Random.Range(0, 3) * 4), 0f);
            Fx.Shake(.18f, .1f);
        }

        // a note flies to the best enemy ahead, then orbits and hops between enemies
        IEnumerator BouncyNotes(KitSkill k)
        {
            // Picks the enemy with the lowest dist + 0.06 per degree off aim, within 1.3 × size;
            // beyond 1.5 m it must also be within 50° of aim. Example: 4 m at 20° scores 5.2 and
            // beats 3 m at 40°, which scores 5.4.
            Vector3 dir = LockAimAssist(k.size + 2f, 45f);
            owner.actionMove = .4f;
            StrumPose(-.2f, -4f, 60f, 0f);
            Fighter tgt = null;
            float best = float.MaxValue;
            foreach (var f in Combat.Enemies(owner))
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 to = Combat.Flat(f.transform.position - Pos);
                float dist = to.magnitude;
                if (dist > k.size * 1.3f) continue;
                float ang = Vector3.Angle(to, dir);
                if (dist > PerfBuffTime && ang > 50f) continue;
                float score = dist + ang * .06f;
                if (score < best) { best = score; tgt = f; }
            }
            yield return W(.08f);
            StrumPose(1.2f, 6f, 110f, 0f);
            for (int j = 0; j < 3; j++)
                Sfx.Play(Snd.Pluck, .7f - j * .15f, Semi(.8f, j * 4));
            Vector3 from = Pos + Vector3.up * 1.2f + dir * .8f;
            // With no target, a single note flies ahead for show and the skill ends with no
            // damage.
            if (tgt == null)
            {
                Fx.ArcanaCard(from, ArcanaCardFx.FlyId(ArcanaCardFx.NoteId(1, 0), dir, 18f, 1.6f), .6f);
                MiniNotes(2, 1);
                yield return W(.15f);
                yield break;
            }
            Vector3 toTgt = Combat.Flat(tgt.transform.position + Vector3.up * 1.2f - from);
            // The card flies at 26 m/s, and its life is the travel time, at least .08 s; the orbit
            // starts after that, capped at 0.3 s.
            float fly = Mathf.Max(.08f, toTgt.magnitude / 26f);
            Fx.ArcanaCard(from, ArcanaCardFx.FlyId(ArcanaCardFx.NoteId(1, 1), toTgt.normalized, 26f, 1.6f), fly);
            yield return W(Mathf.Min(fly, .3f));
            // NotesOrbit runs on the owner, so it goes on after this action finishes.
            owner.StartCoroutine(NotesOrbit(tgt, k));
            yield return W(.1f);
        }

        // poses the strumming arms and keeps the guitar out front for a moment
        void StrumPose(float down, float torsoZ = 0f, float speed = 55f, float lean = 0f)
        {
            // down runs from -0.3 (arm raised) to 1.3 (full stroke): down = 1 gives a first angle
            // of (-34, -15, 5).
            down = Mathf.Clamp(down, -.3f, 1.3f);
            // Each call keeps the guitar out front for 1.2 s more.
            if (hold != null) hold.playUntil = Time.time + GuitarHoldTail;
            // Steps through 0, .5 and 1, changing about every .77 s, to vary the arm slightly.
            float bob = Mathf.FloorToInt(Time.time * 1.3f) % 3 * .5f;
            owner.Pose(new Vector3(-47f + down * 13f, -15f, -4f + down * 9f),
                new Vector3(-78f + bob * 3f, 8f - bob * 4f, 0f), new Vector3(lean, 8f, torsoZ), speed);
        }

        // the strummed chord for each 4-note bar of the riff
        int[] BarChord(int pos) => Chords[SongBars[(pos / 4) % SongBars.Length]];

        // loose music notes drifting off the guitar
        void MiniNotes(int count, int color)
        {
            // Spawns at the guitar model, or at chest height when there is no model.
            Vector3 at = hold != null ? hold.transform.position : Pos + Vector3.up * 1.1f;
            for (int i = 0; i < count; i++)
                Fx.ArcanaCard(at + new Vector3(Random.Range(-.2f, .2f), .25f + i * .12f, Random.Range(-.2f, .2f)),
                              ArcanaCardFx.MiniNoteId(color, Random.Range(0, 4)), .9f + Random.Range(0f, .3f));
        }

        // one note of the looping song: the next position of the melody on its
        // chord; a chord beat adds a fuller strum and a fingerpicked run
        void PlayRiffNote(float vol, bool chord = false)
        {
            // Called by Basic, Supreme and GiantChord. It plays the melody note on its bar's
            // chord, adds a bass an octave down on even positions, and strums more fully on chord
            // beats.
            lastNoteAt = Time.time;
            int pos = songPos;
            // The bar is pos / 4: pos 21 is bar 5, SongBars[5] = 1, so it uses Chords[1].
            riffChord = BarChord(pos);
            int color = chordColor[SongBars[(pos / 4) % SongBars.Length]];
            // pos 0: Song[0] = 7 over the G chord, pitch Semi(.75, 7) ≈ 1.124.
            Sfx.Play(Snd.Pluck, vol * .62f, Semi(SongRoot, Song[pos]));
            // alternate eighths add the bass note an octave below
            if (pos % 2 == 0) Sfx.Play(Snd.Pluck, vol * .3f, Semi(SongRoot * .5f, riffChord[0]));
            // Chord beats strum louder and tighter (.32 volume, 40 ms apart) than plain steps
            // (.18, 55 ms).
            StrumChord(riffChord, vol * (chord ? .32f : .18f), chord ? .040f : .055f, SongRoot * .5f);
            if (chord && owner != null) owner.StartCoroutine(VirtuosoRun(riffChord, vol * .4f));
            MiniNotes(chord ? 2 : 1, color);
            songPos++;
            // end of the tune: the cadence strum before the loop restarts
            if (songPos >= Song.Length)
            {
                // Wraps after the 32nd note, so the cadence plays once per pass of the tune.
                songPos = 0;
                if (owner != null) owner.StartCoroutine(SongFinale());
            }
        }

        // virtuoso run: a fast fingerpicking flourish after a hard strum
        IEnumerator VirtuosoRun(int[] chord, float vol)
        {
            // After 0.12 s, seven notes 45 ms apart, each 8% quieter, the last at 52%. For G [0,
            // 4, 7, 12] it plays 0, 4, 7, 12, 19, 12, 4.
            yield return new WaitForSeconds(0.12f);
            int[] run = { chord[0], chord[1], chord[2], chord[3], chord[2] + 12, chord[3], chord[1] };
            for (int i = 0; i < run.Length; i++)
            {
                Sfx.Play(Snd.Pluck, vol * (1f - i * .08f), Semi(SongRoot, run[i]));
                yield return new WaitForSeconds(0.045f);
            }
        }

        // the cadence: an upward arpeggio when the tune wraps around
        IEnumerator SongFinale()
        {
            // Plays 0.18 s after the wrap, a five-note rising strum with five mini notes.
            yield return new WaitForSeconds(0.18f);
            StrumChord(new[] { 0, 4, 7, 12, 16 }, .55f, .05f, SongRoot);
            MiniNotes(5, 0);
        }

        // a chord as a glissando: each string sung a touch after the last
        void StrumChord(int[] chord, float vol, float gap, float basePitch = 1f)
        {
            // Nothing sounds without an owner, because the strum runs on the owner's coroutines.
            lastNoteAt = Time.time;
            if (owner != null) owner.StartCoroutine(StrumCo(chord, vol, gap, basePitch));
        }
        IEnumerator StrumCo(int[] chord, float vol, float gap, float basePitch)
        {
            // A bass an octave below the first string, then each string 10% quieter than the last,
            // gap seconds apart; five strings run from volume 1 to .6.
            Sfx.Play(Snd.Pluck, vol * 0.55f, Semi(basePitch * 0.5f, chord[0]));   // low bass string
            for (int i = 0; i < chord.Length; i++)
            {
                Sfx.Play(Snd.Pluck, vol * (1f - i * .1f), Semi(basePitch, chord[i]));
                yield return new WaitForSeconds(gap);
            }
        }

        // The basic guitar passes strum / strum / chord.
        protected override IEnumerator Basic(int step)
        {
            // Steps 0 and 1 fire one note (5.5 damage, speed 20); step 2 fans three notes at -12°,
            // 0° and +12° (5 damage each, default speed 18) and adds a second strum.
            Vector3 dir = LockAim();
            owner.actionMove = .6f;
            StrumPose(0f, 0f, 60f, 0f);
            yield return W(.07f);
            if (step == 2) for (int i = -1; i <= 1; i++)
                Note(Quaternion.Euler(0, i * 12f, 0) * dir, 5f);   // the chord fans into three
            else Note(dir, ShowWave, 20f);
            // Every basic swing advances the shared riff; only step 2 plays the full chord with
            // the run.
            PlayRiffNote(.8f, step == 2);
            StrumPose(1f, step == 1 ? -4f : 4f, 80f, 0f);
            if (step == 2)
            {
                yield return W(.1f);
                StrumPose(0f, 0f, 80f, 0f);
                yield return W(.08f);
                StrumPose(1.1f, 6f, 80f, 0f);
                yield return W(.1f);
            }
            else yield return W(.18f);
        }

        void Note(Vector3 dir, float dmg, float speed = 18f)
        {
            // The projectile starts 0.7 m ahead at 1.2 m height; NextStyle is set right before
            // each Spawn call.
            Vector3 at = Pos + Vector3.up * 1.2f + dir * .7f;
            Projectile.NextStyle = ProjStyle.Note;
            Projectile.Spawn(owner, at, dir * speed, .35f, H(dmg, .15f), 4f, FxColor, .22f, .8f);
            Fx.Mote(at + Vector3.up * .3f, Vector3.up * PerfBuffTime + dir, Color.white, FxColor, .12f, .6f, 0f);
        }

        // a note card floating over a fighter's head
        void NoteAbove(Fighter f, int color, int figure, float life = 1.5f)
        {
            if (f == null) return;
            // Placed 2.55–2.95 m above the feet with small side jitter; a null fighter is ignored
            // above.
            Vector3 off = new Vector3(Random.Range(-.45f, .45f), 2.55f + Random.Range(0f, .4f), Random.Range(-.2f, .2f));
            Fx.ArcanaCard(f.transform.position + off, ArcanaCardFx.NoteId(color, figure), life);
        }

        // Acorde Poderoso: a forward arc that knocks back and briefly stuns.
        protected override IEnumerator Skill1()
        {
            // The bard stands still through a 0.18 s wind-up, then shows three arcs of 2, 3.6 and
            // 5.2 m before one 6 m arc hit of 11 damage.
            Vector3 dir = LockAim();
            owner.actionMove = 0f;
            StrumPose(-.3f, -6f, 45f, -10f);
            Sfx.Play(Snd.Pluck, .5f, PerfBuffTime, 0f);   // the wind-up note
            yield return W(.18f);
            StrumPose(1.3f, 8f, 110f, 10f);
            // three widening arcs
            for (int i = 0; i < 3; i++)
            {
                Fx.SlashArc(Pos, dir, 2f + i * 1.6f, 90f, i % 2 == 0 ? FxColor : Color.white, 1.1f, false, .16f, 0f);
                yield return W(.03f);
            }
            Combat.Arc(owner, Pos, dir, 6f, 45f, H(11f, .4f, 2f, true), 20f, null, .5f);
            StrumChord(new[] { -12, -5, 0, 4, 7 }, 1f, .018f, .9f);   // the full major-chord burst
            Sfx.Play(Snd.Gong, .25f, 1.6f);
            Sfx.Play(Snd.Wind, .7f, 1f, .06f);
            BardNotes(0, 2);
            Fx.Shake(.3f, .12f);
            yield return W(.25f);
        }

        // Solo Inspirador: a pentatonic run, then damage and haste for nearby allies.
        protected override IEnumerator Skill2()
        {
            // Six notes 0.08 s apart starting at a random scale step, the last raised an octave:
            // shift 3 plays 7, 9, 12, 0, 2, 16. Odd notes add a second note five semitones lower.
            owner.actionMove = .5f;
            soloShift = Random.Range(0, soloScale.Length);
            for (int i = 0; i < 6; i++)
            {
                StrumPose(i % 2 == 0 ? 1f : 0f, i % 2 == 0 ? 3f : -3f, 90f, 0f);
                int n = soloScale[(i + soloShift) % soloScale.Length] + (i == 5 ? 12 : 0);
                Sfx.Play(Snd.Pluck, .7f, Semi(1f, n));
                if (i % 2 == 1) Sfx.Play(Snd.Pluck, .35f, Semi(1f, n - 5)); // strum double
                Fx.Mote(Pos + Vector3.up * 1.6f + Random.insideUnitSphere * .6f, Vector3.up * 2f, Color.white, FxColor, .15f, .8f, 0f);
                yield return W(.08f);
            }
            // The list is taken before the buffs so the same allies get the notes afterwards.
            var allies = Allies(PerfRadius);
            BuffAllies(PerfRadius, Fighter.BuffStat.Damage, .2f, 8f, FxColor);    // +20% damage
            BuffAllies(PerfRadius, Fighter.BuffStat.Haste, .3f, 8f, FxColor);     // +30% recharge rate
            Sfx.Play(Snd.Pluck, .7f, 2f);   // the high solo note
            Sfx.Play(Snd.Rune, .6f, PerfBuffTime);
            BardNotes(4, 3);
            NotesOn(allies, 4);
            Fx.Badge("icon:guitar", Pos + Vector3.up * 2.6f, FxColor, 1, false, 1.2f);
        }

        // Balada Calmante: a slow phrase, then heals allies and slows enemies.
        IEnumerator Ballad()
        {
            // Four falling notes 0.12 s apart, with rings of .4, 1.4, 2.4 and 3.4 m; then a 15%
            // heal within 10 m and a 40% slow on enemies within 8 m for 4 s.
            owner.actionMove = .3f;
            for (int i = 0; i < 4; i++)
            {
                StrumPose(i % 2 == 0 ? .8f : .1f, 0f, 30f, 0f);
                // a falling phrase with a low drone on every other note
                Sfx.Play(Snd.Pluck, .5f, Semi(.9f, balladNotes[i]));
                if (i % 2 == 0) Sfx.Play(Snd.Pluck, .3f, .45f);
                Fx.Ring(Pos, .4f + i, FxColor, 24, 4f, .12f, .12f, .5f);
                yield return W(.12f);
            }
            var allies = Allies(PerfRadius);
            HealAllies(PerfRadius, .15f, FxColor);
            DebuffEnemies(Pos, 8f, Fighter.BuffStat.Move, -.4f, 4f);
            Sfx.Play(Snd.Rune, .5f, 1.3f);
            BardNotes(1, 2);
            NotesOn(allies, 1);
        }
        // a row of music notes over the bard's head
        void BardNotes(int color, int count)
        {
            // Spread evenly over x -0.7..0.7, with a single note centred: count 3 puts them at
            // -0.7, 0 and 0.7. Odd-indexed notes sit .3 higher, and figures run on from a random
            // start.
            int fig = Random.Range(0, 4);
            for (int i = 0; i < count; i++)
            {
                float sp = count == 1 ? 0f : Mathf.Lerp(-.7f, .7f, i / (float)(count - 1));
                Vector3 at = new Vector3(sp + Random.Range(-.15f, .15f), 2.7f + Random.Range(0f, .35f) + (i % 2) * .3f, Random.Range(-.2f, .2f));
                Fx.ArcanaCard(Pos + at, ArcanaCardFx.NoteId(color, (fig + i) % 4), PerfBuffTime + Random.Range(0f, .4f));
            }
        }
        void NotesOn(List<Fighter> list, int color)
        {
            // The bard itself gets no note from this.
            foreach (var a in list) if (a != owner) NoteAbove(a, color, Random.Range(0, 4), PerfBuffTime);
        }
        GuitarHold hold;                 // the guitar following the torso (see Find)
        int[] riffChord = Chords[0];     // the chord the sung riff notes belong to right now
        float lastNoteAt = -9f;     // last time any note sounded
        const float GuitarHoldTail = 1.2f;  // how long a strum keeps raising the guitar
        // Carries the guitar on the torso: on the back when idle, swung
        // to the front while playing.
        [DefaultExecutionOrder(70)]
        public class GuitarHold : MonoBehaviour
        {
            // front pose: across the belly, neck up toward the shoulder
            static readonly Vector3 Offset = new Vector3(.373f, -.037f, .215f);
            static readonly Quaternion Rot =
                Quaternion.LookRotation(new Vector3(-.8f, .5f, .33f), Vector3.forward);
            // back pose
            static readonly Vector3 BackOffset = new Vector3(.140f, .020f, -.290f);
            static readonly Quaternion BackRot =
                Quaternion.LookRotation(new Vector3(-.42f, .9f, 0f), Vector3.back);
            /// <summary>
            /// The nearest ancestor named "Torso"; while it stays null the guitar keeps its fixed
            /// pose and Place does nothing.
            /// </summary>
            Transform torso;
            /// <summary>
            /// 0 is the back pose and 1 the front pose; Place moves it between them each frame.
            /// </summary>
            float front;
            public float playUntil = -99f;   // owner keeps it in front until then
            public void Find(Transform from)
            {
                // Walks up the parent chain from the socket and stops at the first "Torso".
                for (Transform t = from; t != null; t = t.parent)
                    if (t.name == "Torso") { torso = t; break; }
                if (torso == null)
                {
                    // models without a torso: a fixed pose under the socket
                    transform.localPosition = new Vector3(0f, .10f, .15f);
                    transform.localRotation = Quaternion.Euler(-70f, 0f, 35f);
                }
                // Snaps straight to the current pose so the guitar does not swing in when it is
                // created.
                Place(true);
            }
            void LateUpdate()
            {
                // Runs in LateUpdate with execution order 70, after default-order scripts, so it
                // places the guitar after the torso has moved that frame.
                Place(false);
            }
            void Place(bool snap)
            {
                // Without a torso nothing moves.
                if (torso == null) return;
                // 1 = out front while playing, 0 = on the back;
                // swings forward fast and back slowly
                float target = Time.time < playUntil ? 1f : 0f;
                // Rises at 7 per second (about .14 s to the front) and falls at 2.5 per second (.4
                // s to the back); snap jumps to the target.
                front = snap ? target : Mathf.MoveTowards(front, target,
                    Time.deltaTime * (target > front ? 7f : 2.5f));
                float t = Mathf.SmoothStep(0f, 1f, front);
                // At the midpoint t = .5 the guitar is lifted .25 up and .25 to the side, so its
                // path bows around the body.
                float arc = Mathf.Sin(t * Mathf.PI) * .25f;   // glides up, never through the side
                Vector3 p = torso.TransformPoint(Vector3.Lerp(BackOffset, Offset, t)
                    + Vector3.up * arc + Vector3.right * arc);
                transform.position = p;
                transform.rotation = torso.rotation * Quaternion.Slerp(BackRot, Rot, t);
            }
        }
    }
}
