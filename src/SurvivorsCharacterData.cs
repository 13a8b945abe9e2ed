/*
 * Holds survivors-mode data: achievement definitions with PlayerPrefs completion flags, and hero
 * definitions whose gender and accessory choice swaps name, origin and look. It also holds run
 * economy state with chest pricing and a chest record. Three MonoBehaviours run each frame: one
 * forwards delta time to SurvivorsMode.I.CorruptTick, and one turns far map renderers off in
 * camera-distance batches. The third animates the altar's crystal, orbit, glyph colors, lamp and
 * particles from AltarState and viewer distance. SurvivorsCharacter builds its look and base
 * gender lazily; SetChoice drops the cached look so Look rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // =====================================================================
    // Sobreviventes: só o que precisa ser lido pelo mundo (conquistas,
    // modificadores de stat) e os tipos de dado.
    // =====================================================================
    public static class SurvAch
    {
        /// <summary>
        /// An acc of 0 or more makes the reward that accessory index; otherwise the reward is the
        /// title. max defaults to 1 and is not read by the methods here.
        /// </summary>
        public class Def
        {
            public string id, name, desc, title;
            public int acc = -1;
            public int max = 1;
        }

        /// <summary>
        /// Each flag is stored under this prefix plus the id, with value 1 once earned.
        /// </summary>
        const string Pref = "Obsanix.Surv.Ach.";

        public static readonly Def[] All =
        {
            new Def { id = "floresta", name = "Primeiros Passos",
                desc = "Vença a Floresta Ancestral", title = "Sobrevivente" },
            new Def { id = "desertao", name = "Areias Vencidas",
                desc = "Vença o Desertão", title = "Senhor das Dunas" },
            new Def { id = "gelo", name = "Frio Implacável",
                desc = "Vença as Fendas Glaciais", title = "Coração de Gelo" },
            new Def { id = "insano1", name = "Insanidade",
                desc = "Vença qualquer mapa no Insano", acc = 37 },
            new Def { id = "insano3", name = "Lenda Viva",
                desc = "Vença os 3 mapas no Insano", title = "Lenda Sobrevivente", max = 3 },
            new Def { id = "abates1k", name = "Ceifador",
                desc = "Derrote 1.000 monstros (somando as partidas)", title = "Ceifador de Hordas", max = 1000 },
            new Def { id = "abates10k", name = "Ceifador Supremo",
                desc = "Derrote 10.000 monstros (somando as partidas)", acc = 38, max = 10000 },
            new Def { id = "baus50", name = "Caçador de Tesouros",
                desc = "Abra 50 baús (somando as partidas)", title = "Caçador de Tesouros", max = 50 },
            new Def { id = "sinos10", name = "Sineiro",
                desc = "Toque 10 santuários do sino", acc = 36, max = 10 },
            new Def { id = "sinolendario", name = "Badalada Lendária",
                desc = "Toque um santuário lendário", title = "Arauto do Sino" },
            new Def { id = "alem5", name = "Além do Fim",
                desc = "Chegue ao tier 5 do Além do Fim", acc = 39, max = 5 },
            new Def { id = "herois", name = "Elenco Completo",
                desc = "Libere todos os personagens", title = "Mestre dos Heróis" },
        };

        /// <summary>
        /// A missing key reads as 0, so any value but 1 counts as not earned.
        /// </summary>
        public static bool Has(string id) { return PlayerPrefs.GetInt(Pref + id, 0) == 1; }
        /// <summary>
        /// Saves right after each set, so an earned flag persists without another save call.
        /// </summary>
        public static void Set(string id) { PlayerPrefs.SetInt(Pref + id, 1); PlayerPrefs.Save(); }
        public static int Done()
        {
            int n = 0;
            foreach (var a in All) if (Has(a.id)) n++;
            return n;
        }
        /// <summary>
        /// Returns the first definition whose acc matches, or null. Because acc defaults to -1,
        /// passing -1 returns the first entry that has no accessory.
        /// </summary>
        public static Def ForAccessory(int acc)
        {
            foreach (var a in All) if (a.acc == acc) return a;
            return null;
        }
        public static string RewardText(Def d)
        {
            // acc indexes CharacterLook.AccessoryNames, so it must stay within that array.
            if (d.acc >= 0) return "Acessório: " + CharacterLook.AccessoryNames[d.acc];
            return "Título: " + d.title;
        }
    }

    public class SurvivorsCharacter
    {
        public string id, name, origin, desc;
        public string passiveName, passiveDesc;
        public string unlockText;
        public int weapon;
        public int unlock;
        public Color color;
        public float crit, critBonus, atk, steal, regen, pickup;
        /// <summary>
        /// Builds the hero's native look. When make is null, a default CharacterLook stands in
        /// everywhere it is used.
        /// </summary>
        public System.Func<CharacterLook> make;
        CharacterLook look;

        // Personalização de gênero/acessório: gender/accessory guardam a
        // escolha do jogador (gender: 0 masc / 1 fem, -1 = o nativo do herói;
        // accessory: índice em CharacterLook.AccessoryNames, -1 = o do herói).
        public float hp = 1f, dmg = 1f, speed = 1f, taken = 1f;
        public float cdr = 1f, area = 1f;
        public int altHair = -1;
        public int gender = -1, accessory = -1;
        public string nameAlt, originAlt;
        /// <summary>
        /// A negative value means BaseGender has not been computed yet.
        /// </summary>
        int baseGender = -1;
        /// <summary>
        /// Captured on the first SetChoice, so later choices can always restore the original name
        /// and origin.
        /// </summary>
        string baseName, baseOrigin;
        /// <summary>
        /// Built on first access and reused until SetChoice clears it.
        /// </summary>
        public CharacterLook Look { get { if (look == null) look = NewLook(); return look; } }
        public int BaseGender
        {
            get { if (baseGender < 0) baseGender = (make != null ? make() : new CharacterLook()).gender; return baseGender; }
        }
        /// <summary>
        /// A gender of -1 falls back to the hero's native gender.
        /// </summary>
        public int Gender { get { return gender >= 0 ? gender : BaseGender; } }
        /// <summary>
        /// With no override, this builds a fresh look on every call to read its accessory; the
        /// result is not cached.
        /// </summary>
        public int Accessory { get { return accessory >= 0 ? accessory : (make != null ? make() : new CharacterLook()).accessory; } }

        /// <summary>Aplica a escolha do jogador. O apelido/origem seguem o
        /// gênero escolhido.</summary>
        public void SetChoice(int g, int acc)
        {
            // Runs once, before name and origin are first overwritten, so switching back returns
            // the originals.
            if (baseName == null) { baseName = name; baseOrigin = origin; }
            // Any negative g means native (-1); others clamp to 0–1, so 5 becomes 1.
            gender = g < 0 ? -1 : Mathf.Clamp(g, 0, 1);
            accessory = acc;
            // Alternate texts apply only when the effective gender differs from the native one and
            // the alt text is non-empty.
            bool alt = Gender != BaseGender;
            name = alt && !string.IsNullOrEmpty(nameAlt) ? nameAlt : baseName;
            origin = alt && !string.IsNullOrEmpty(originAlt) ? originAlt : baseOrigin;
            look = null;
        }

        /// <summary>Visual em estado limpo, com a escolha de
        /// gênero/acessório aplicada por cima.</summary>
        public CharacterLook NewLook() { return NewLookFor(gender, accessory); }

        /// <summary>Igual a NewLook mas com uma escolha qualquer, sem mexer na
        /// escolha do personagem.</summary>
        public CharacterLook NewLookFor(int g, int acc)
        {
            var l = make != null ? make() : new CharacterLook();
            // Changes apply only when g is set and differs from the native gender. For example, a
            // native 0 with g = 1 gets gender 1, altHair if set, and beard 0; going to 0 clears
            // makeup instead.
            if (g >= 0 && g != l.gender)
            {
                l.gender = g;
                if (altHair >= 0) l.hairStyle = altHair;
                if (g == 1) l.beard = 0; else l.makeup = 0;
            }
            if (acc >= 0) l.accessory = acc;
            return l;
        }
    }

    // Estado puro de uma run.
    public class SurvivorsRunState
    {
        public int crystals;          // moeda da sessão
        public int crystalsTotal;     // contador para a HUD
        public int chestsOpened;
        int nextChestId;
        public int mats;              // materiais da run
        public int matsTotal;
        public readonly List<SurvivorsChest> chests = new List<SurvivorsChest>();

        /// <summary>
        /// nextChestId is reset too, so chest ids restart at 1 on the next run.
        /// </summary>
        public void Reset()
        {
            crystals = 0;
            crystalsTotal = 0;
            chestsOpened = 0;
            chests.Clear();
            nextChestId = 0;
            mats = 0;
            matsTotal = 0;
        }

        /// <summary>
        /// Pre-increment, so the first id after Reset is 1.
        /// </summary>
        public int NewChestId() { return ++nextChestId; }

        // Custo em cristais do próximo baú: 10, 17, 27, 39... cresce suave.
        public int NextChestCost
        {
            // Depends only on chestsOpened (n): 10 + 6n + 1.2n², rounded. With n = 3 that is 38.8,
            // giving 39; with n = 4 it is 53.2, giving 53.
            get { return Mathf.RoundToInt(10f + 6f * chestsOpened + 1.2f * chestsOpened * chestsOpened); }
        }
    }

    public class SurvivorsChest
    {
        public int id;
        public Vector3 pos;
        public bool opened;
        public Transform t;      // raiz
        public Transform lid;    // tampa
        public Transform beam;   // coluna de luz
        public Transform gem;    // pedra flutuante
        public float openT = -1f; // animação de abrir (<0: não animando)
    }

    // Atualiza todos os totens a cada frame (estado global).
    public class SurvivorsCorruptDirector : MonoBehaviour
    {
        void Update()
        {
            // Does nothing while no SurvivorsMode instance exists.
            var m = SurvivorsMode.I;
            if (m != null) m.CorruptTick(Time.deltaTime);
        }
    }

    // Desliga mesh longe da câmera: tudo que existe no mapa custa na GPU
    // mesmo fora da tela. Round-robin com margem (histerese).
    public class SurvivorsMapCull : MonoBehaviour
    {
        /// <summary>
        /// These four lists are parallel and share one index per renderer.
        /// </summary>
        readonly List<Renderer> rs = new List<Renderer>();
        /// <summary>
        /// Bounds are captured once at Add, so a renderer that moves later is still tested at its
        /// old place.
        /// </summary>
        readonly List<Bounds> bs = new List<Bounds>();
        readonly List<float> range = new List<float>();
        readonly List<bool> on = new List<bool>();
        int cursor;

        public void Add(Renderer r, float dist)
        {
            // Null renderers are ignored.
            if (r == null) return;
            rs.Add(r);
            bs.Add(r.bounds);
            range.Add(dist);
            on.Add(true);
        }

        // sombra off: estruturas do mapa não projetam
        public void AddAll(GameObject go, float dist, bool shadows)
        {
            if (go == null) return;
            foreach (var mr in go.GetComponentsInChildren<MeshRenderer>())
            {
                // The default GetComponentsInChildren overload returns active objects only, so
                // inactive children are neither registered nor changed.
                if (!shadows) mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                Add(mr, dist);
            }
        }

        void Update()
        {
            int count = rs.Count;
            Vector3 cam;
            // With no renderers or no camera position, the whole frame is skipped.
            if (count == 0 || !PerfLod.CamPos(out cam)) return;
            // Checks at most 32 renderers per frame, resuming at cursor and wrapping. With 320
            // renderers, each one is checked every 10 frames.
            int per = Mathf.Min(count, 32);
            for (int i = 0; i < per; i++)
            {
                if (cursor >= count) cursor = 0;
                int k = cursor++;
                var r = rs[k];
                // Destroyed renderers are skipped but stay in the lists.
                if (r == null) continue;
                // Hysteresis: a shown renderer stays on until 8 past its range. With range 40 it
                // hides beyond 48 and shows again within 40.
                float near = range[k] + (on[k] ? 8f : 0f);
                // SqrDistance is measured to the bounds, not the center, and is 0 when the camera
                // is inside them.
                bool v = bs[k].SqrDistance(cam) < near * near;
                if (v != on[k])
                {
                    on[k] = v;
                    // forceRenderingOff is written only when visibility changes.
                    r.forceRenderingOff = !v;
                }
            }
        }
    }
    // Efeitos vivos do altar: cristal colossal giratório e orbitantes que
    // brilham/rodam/piscam com o estado do altar. Cor em vertex color.
    public class SurvivorsAltarFx : MonoBehaviour
    {
        Transform crystal, orbit;
        Mesh[] glyphs;
        ShrineBeam beam;
        Light lamp;
        Color col, fire;
        Vector3[] braziers;
        int phase;
        /// <summary>
        /// Reused for every glyph so recoloring allocates no new list.
        /// </summary>
        readonly List<Color> tmp = new List<Color>(4);
        float glow = 0.4f;
        float flash;
        float moteT, fireT, boltT;
        float lastK = -1f;
        /// <summary>
        /// Starts at 0, so an altar already at state 1 on its first frame still gets the activation
        /// flash.
        /// </summary>
        int lastState;

        public void Setup(Transform crystal, Transform orbit, Mesh[] glyphs,
            ShrineBeam beam, Light lamp, Color col, Color fire, Vector3[] braziers, int phase)
        {
            this.crystal = crystal;
            this.orbit = orbit;
            this.glyphs = glyphs;
            this.beam = beam;
            this.lamp = lamp;
            this.col = col;
            this.fire = fire;
            this.braziers = braziers;
            this.phase = phase;
            // Sets the initial glyph color and lastK before the first Update.
            SetGlyphs(0.4f);
        }

        void SetGlyphs(float k)
        {
            if (glyphs == null) return;
            // Intensity rides in alpha on the fixed color. SetColors needs one color per vertex,
            // so each glyph mesh must have four vertices.
            var c = new Color(col.r, col.g, col.b, Mathf.Clamp01(k));
            foreach (var g in glyphs)
            {
                if (g == null) continue;
                tmp.Clear();
                for (int i = 0; i < 4; i++) tmp.Add(c);
                g.SetColors(tmp);
            }
            lastK = k;
        }

        void Update()
        {
            var m = SurvivorsMode.I;
            // Without the mode or the crystal, nothing animates and no state is tracked.
            if (m == null || crystal == null) return;
            float dt = Time.deltaTime;
            float t = Time.time;
            Vector3 p = transform.position;
            int state = m.AltarState;

            // transição pra Ativo: clarão + raio
            if (state == 1 && lastState == 0)
            {
                // Fires only on a change from 0 to 1; a change from 2 to 1 gives no flash.
                flash = 1f;
                if (beam != null) beam.SetOn(true, true);
                Fx.Burst(crystal.position, col, 30, 9f, 0.16f, 0.9f, 4f, 1f);
                Fx.Ring(p + Vector3.up * 1.6f, 1f, col, 40, 12f, 0.15f, 0.3f, 0.45f);
            }
            lastState = state;
            // Decays 0.45 per second, so a full flash fades in about 2.2 s.
            flash = Mathf.Max(0f, flash - dt * 0.45f);

            // brilho: perto do observador brilha mais; selado fraco; ativo forte
            float dist = Combat.Flat(m.AltarViewer - p).magnitude;
            // Flat viewer distance of 4 or less gives 1 and 20 or more gives 0; 12 gives 0.5.
            float near = Mathf.Clamp01(1f - (dist - 4f) / 16f);
            float target = state == 2 ? 0.2f : state == 1 ? 0.95f : 0.35f + 0.55f * near;
            // glow eases toward its target at 1.5 per second instead of jumping when the state
            // changes.
            glow = Mathf.MoveTowards(glow, target, dt * 1.5f);
            // pulse swings between 0.6 and 1.0, and it beats faster when the viewer is nearer and
            // at higher state values.
            float pulse = 0.8f + 0.2f * Mathf.Sin(t * (2f + near * 3f + state * 3f));
            float k = Mathf.Clamp01(glow * pulse + flash);
            // Vertex colors are rewritten only after k moves more than 0.015, so the meshes are
            // not recolored every frame.
            if (Mathf.Abs(k - lastK) > 0.015f) SetGlyphs(k);

            // giro do cristal: lento (selado) → forte (ativo)
            float spin = state == 2 ? 15f : state == 1 ? 120f : 40f + near * 50f;
            crystal.localRotation = Quaternion.Euler(0f, t * spin, 0f);
            // Bobs at 4.2 ± 0.2 and lifts up to 0.6 more during a flash.
            crystal.localPosition = new Vector3(0f,
                4.2f + Mathf.Sin(t * 1.6f) * 0.2f + flash * 0.6f, 0f);

            if (orbit != null)
            {
                // Phase 1 tumbles on two axes; other phases yaw opposite the crystal, faster as
                // spin rises.
                orbit.localRotation = phase == 1
                    ? Quaternion.Euler(0f, t * 12f, 0f) * Quaternion.Euler(0f, 0f, t * -30f)
                    : Quaternion.Euler(0f, -t * (25f + spin * 0.3f), 0f);
                // Follows the crystal's bobbing height.
                orbit.localPosition = crystal.localPosition;
                float s = 1f + flash * 0.5f + near * 0.08f;
                orbit.localScale = new Vector3(s, s, s);
            }

            if (lamp != null)
            {
                bool want = PerfTier.Level <= 0 &&
                    DistanceCull.Near(p, DistanceCull.RealLight, lamp.enabled, 6f);
                if (lamp.enabled != want) lamp.enabled = want;
                // Intensity runs from 0.8 up to 2.6 as k goes from 0 to 1.
                if (want) lamp.intensity = 0.8f + 1.8f * k;
            }

            // partículas: só perto da câmera
            Vector3 camPos;
            // This return skips only particle spawning beyond 70 units or without a camera; all
            // motion above has already run.
            if (!PerfLod.CamPos(out camPos) || (camPos - p).sqrMagnitude > 70f * 70f) return;
            // The spawn interval grows with PerfTier level (0.09, 0.16, 0.3 s). State 1 halves the
            // mote interval, and brazier embers always use 1.4 times the step.
            float step = PerfTier.Level >= 2 ? 0.3f : PerfTier.Level == 1 ? 0.16f : 0.09f;
            moteT -= dt;
            if (moteT <= 0f)
            {
                moteT = step * (state == 1 ? 0.5f : 1f);
                var r = Random.insideUnitCircle * (state == 1 ? 9f : 5.5f);
                Fx.Mote(p + new Vector3(r.x, 1.6f, r.y),
                    new Vector3(0f, Random.Range(1.2f, 2.4f), 0f),
                    Color.Lerp(col, Color.white, 0.5f), col, 0.12f, 2.4f, 0f);
            }
            fireT -= dt;
            if (fireT <= 0f && braziers != null && braziers.Length > 0)
            {
                fireT = step * 1.4f;
                // Each ember comes from a brazier picked at random.
                var b = braziers[Random.Range(0, braziers.Length)];
                Fx.Mote(b + new Vector3(Random.Range(-0.2f, 0.2f), 0.3f, Random.Range(-0.2f, 0.2f)),
                    new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(1.5f, 2.6f), Random.Range(-0.3f, 0.3f)),
                    Color.Lerp(fire, Color.white, 0.4f), fire, 0.1f, 1.1f, 0f);
            }
            if (phase == 2)
            {
                boltT -= dt;
                if (boltT <= 0f)
                {
                    // Lightning is used only in phase 2, every 1.6–4 s, which shortens to 0.64–1.6
                    // s at state 1.
                    boltT = Random.Range(1.6f, 4f) * (state == 1 ? 0.4f : 1f);
                    Vector3 top = crystal.position;
                    Fx.Lightning(top + Random.onUnitSphere * 2.2f, top, col, 0.06f, 6);
                }
            }
        }
    }
}
