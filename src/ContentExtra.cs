/*
 * Gathers several independent game pieces that share no state. A static catalogue flattens six
 * groups of four buff definitions into one table on first read, with lookups by index and by
 * group. A shrine glyph builds a lit and an unlit voxel ring plus a light beam, and switches
 * between them when discovered. A brain wrapper holds back an inner brain until a delay passes.
 * Several per-frame animators bob, spin, pulse, follow a target or face the camera. A mesh builder
 * buckets quads into 32 m ground cells and emits one renderer per cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Catálogo das 24 runas de combate (6 grupos de 4), com gerador a partir do molde de cada grupo.</summary>
    public static class BuffSkills
    {
        /// <summary>
        /// Must equal the number of groups times four, because All reads Groups[i / 4][i % 4]; with
        /// six groups, index 13 maps to group 3, slot 1.
        /// </summary>
        public const int Count = 24;
        /// <summary>
        /// Flat cache that stays null until All is first read, and is reused afterwards.
        /// </summary>
        static BuffSkillDef[] all;
        /// <summary>
        /// Shorthand used only by the Groups table; its arguments fill name, desc, cd, dur and
        /// party in that order.
        /// </summary>
        static BuffSkillDef B(string n, string d, float cd, float dur, bool party)
        { return new BuffSkillDef { name = n, desc = d, cd = cd, dur = dur, party = party }; }
        /// <summary>
        /// Out-of-range groups are clamped instead of throwing, so -1 gives the first color and 9
        /// gives the last.
        /// </summary>
        public static Color GroupColor(int g) { return groupColors[Mathf.Clamp(g, 0, groupColors.Length - 1)]; }
        public static BuffSkillDef[] All
        {
            get
            {
                // Fills the 24 slots group by group, so a definition's flat index is group * 4 +
                // slot.
                if (all == null) { all = new BuffSkillDef[Count]; for (int i = 0; i < Count; i++) all[i] = Groups[i / 4][i % 4]; }
                return all;
            }
        }
        /// <summary>
        /// Clamping hides bad indices: Get(30) returns entry 23 and Get(-2) returns entry 0, rather
        /// than failing.
        /// </summary>
        public static BuffSkillDef Get(int i) { return All[Mathf.Clamp(i, 0, Count - 1)]; }
        /// <summary>
        /// Each inner array is one group in slot order, and the outer order must match GroupNames
        /// and groupColors, which are read by the same group number.
        /// </summary>
        static readonly BuffSkillDef[][] Groups = new[]
        {
            new[]{ B("Grito de Guerra","Você e a party em volta (12 m) causam +20% de dano.",30,10,true),
                   B("Sede de Sangue","Recupera 12% do dano causado como vida.",25,10,false),
                   B("Pele de Ferro","Você recebe -35% de dano e a party em volta -15%.",30,8,true),
                   B("Fúria Berserker","+35% de dano e recargas 30% mais rápidas, mas recebe +15% de dano.",45,8,false) },
            new[]{ B("Mira Rápida","Recargas 40% mais rápidas.",30,10,false),
                   B("Passos do Vento","Você e a party em volta ficam 25% mais rápidos.",25,10,true),
                   B("Flechas Vampíricas","Recupera 10% do dano causado como vida.",30,10,false),
                   B("Olho de Falcão","+30% de dano.",40,10,false) },
            new[]{ B("Adrenalina","Recargas 35% mais rápidas e +20% de velocidade.",30,8,false),
                   B("Lâminas Envenenadas","+20% de dano e 6% de roubo de vida.",30,10,false),
                   B("Sombra","Fica intocável por 1,2 s e +40% de velocidade.",25,4,false),
                   B("Contrato de Sangue","Paga 15% da vida atual: +45% de dano.",40,8,false) },
            new[]{ B("Maré de Mana","Recargas 45% mais rápidas.",35,10,false),
                   B("Escudo Arcano","Recebe -40% de dano.",30,8,false),
                   B("Sobrecarga","+40% de dano, mas recebe +15% de dano.",40,8,false),
                   B("Foco Elemental","Você e a party em volta causam +15% de dano.",35,12,true) },
            new[]{ B("Bênção","Party em volta: +15% de dano e -15% de dano recebido.",35,12,true),
                   B("Aura de Proteção","Party em volta recebe -30% de dano.",35,8,true),
                   B("Renovar","Cura 20% da vida da party em volta.",25,0,true),
                   B("Julgamento","+30% de dano e 8% de roubo de vida.",40,10,false) },
            new[]{ B("Hino de Coragem","Party em volta causa +20% de dano.",35,12,true),
                   B("Balada Veloz","Party em volta: +25% de velocidade e recargas 20% mais rápidas.",35,12,true),
                   B("Canção de Cura","Cura 8% da vida da party por segundo durante 3 s.",30,3,true),
                   B("Ária da Discórdia","Inimigos em volta (8 m): -25% de dano e +20% de dano recebido.",35,8,false) } };
        /// <summary>
        /// Indexed by group number, in the same order as Groups.
        /// </summary>
        public static readonly string[] GroupNames = new[] { "Gritos de Guerra", "Instintos do Caçador", "Artes Sombrias", "Feitiçaria", "Bênçãos", "Canções" };
        /// <summary>
        /// One color per group, in Groups order, read through GroupColor.
        /// </summary>
        static readonly Color[] groupColors = new[] { VoxelFactory.Hex("ff5a4f"), VoxelFactory.Hex("8ae06a"), VoxelFactory.Hex("b46bff"), VoxelFactory.Hex("63e6ff"), VoxelFactory.Hex("ffe28a"), VoxelFactory.Hex("ff7ad0") };
    }

    /// <summary>Glifo vivo ao redor da fonte-santuário: anel de runas + cordões pontilhados e feixe de luz, acesos quando descoberta.</summary>
    public class FountainShrineGlow : MonoBehaviour
    {
        /// <summary>
        /// ring is the rotating parent of both ring meshes, and SetOn keeps only one of ringLit and
        /// ringDim active at a time.
        /// </summary>
        Transform ring; GameObject ringLit, ringDim; ShrineBeam beam;
        bool on;
        public static FountainShrineGlow Create(Transform parent, Vector3 center, float rimR, float rimY, float beamY,
                                                Color col, Color dim, bool discovered, Material lit, Material glow)
        {
            var go = new GameObject("FonteSantuario"); go.transform.SetParent(parent, false); go.transform.position = center;
            // The world position is set before Build because Build places the beam from
            // transform.position. The initial SetOn passes burst false, so the starting state is
            // shown without the beam's burst.
            var g = go.AddComponent<FountainShrineGlow>(); g.Build(rimR, rimY, beamY, col, dim, lit, glow); g.SetOn(discovered, false); return g;
        }
        /// <summary>
        /// Six 3 by 3 glyphs in which each 'X' becomes one voxel and each '.' stays empty.
        /// </summary>
        static readonly string[][] Runes = new[] // 3x3 (X = voxel aceso)
        {
            new[]{"X.X",".X.","X.X"},new[]{"XXX","..X","X.."},new[]{".X.","XXX",".X."},
            new[]{"X..","XX.","X.X"},new[]{"XX.","X..","XXX"},new[]{".XX","X.X","XX."}
        };
        void Build(float rimR, float rimY, float beamY, Color col, Color dim, Material lit, Material glow)
        {
            ring = new GameObject("AnelDeRunas").transform; ring.SetParent(transform, false);
            ring.localPosition = new Vector3(0, rimY, 0);
            var cells = new List<Vector3>();
            // Places 36 glyphs around the rim, 10 degrees apart.
            int N = 36;
            for (int i = 0; i < N; i++)
            {
                float ang = i / (float)N * Mathf.PI * 2;
                var dir = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                // dir turned 90 degrees in the horizontal plane, giving the sideways axis along
                // which glyph columns are laid.
                var tan = new Vector3(-dir.z, 0, dir.x);
                // Because 5 is one less than the six patterns, consecutive glyphs step backwards
                // through them: i = 0, 1, 2 pick patterns 1, 0, 5, and so on.
                var g = Runes[(i * 5 + 1) % Runes.Length];
                // Rows are offset radially and columns tangentially, 0.13 apart and centred on the
                // rim, so row 0 sits 0.13 inside rimR.
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        if (g[r][c] == 'X') cells.Add(dir * (rimR + (r - 1) * 0.13f) + tan * ((c - 1) * 0.13f));
            }
            // cordões concêntricos (pontilhados) por dentro e por fora do anel
            foreach (float rr in new[] { rimR - 0.42f, rimR + 0.42f })
            {
                // The dot count comes from circumference divided by a 0.2 spacing; for rimR = 2
                // the inner cord has radius 1.58 and gets round(49.6) = 50 dots. If rimR is below
                // 0.42, rr is negative and that cord gets no dots.
                int n = Mathf.RoundToInt(rr * Mathf.PI * 2 / 0.2f);
                for (int i = 0; i < n; i++) { float a = i / (float)n * Mathf.PI * 2; cells.Add(new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr)); }
            }
            // Both rings use the same cell list, so the lit and dim meshes line up exactly and
            // differ only in color and glow flag.
            ringLit = MakeRing("Aceso", cells, col, true, lit, glow);
            ringDim = MakeRing("Apagado", cells, dim, false, lit, glow);
            beam = ShrineBeam.Create(transform, transform.position + Vector3.up * beamY, true, 55f, col, 0.45f);
        }
        /// <summary>
        /// Each cell becomes a flat 0.13 by 0.13 box 0.03 tall, and the color's alpha is forced to
        /// 1.
        /// </summary>
        GameObject MakeRing(string name, List<Vector3> cells, Color c, bool isGlow, Material lit, Material glow)
        {
            c.a = 1f;
            var boxes = new List<WorldGen.Box>(cells.Count);
            foreach (var p in cells)
                boxes.Add(new WorldGen.Box { min = p + new Vector3(-0.065f, 0f, -0.065f), max = p + new Vector3(0.065f, 0.03f, 0.065f), col = c, glow = isGlow });
            var go = WorldGen.BuildBoxMesh(ring, name, boxes, lit, glow, false, false);
            var mr = go.GetComponent<MeshRenderer>();
            if (mr != null) { mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false; }
            return go;
        }
        /// <summary>
        /// The beam object is only deactivated when turned off, while beam.SetOn (with the burst
        /// flag) is called only when turning on.
        /// </summary>
        public void SetOn(bool discovered, bool burst)
        {
            on = discovered;
            if (ringLit != null) ringLit.SetActive(on);
            if (ringDim != null) ringDim.SetActive(!on);
            if (beam != null) { beam.gameObject.SetActive(on); if (on) beam.SetOn(true, burst); }
        }
        void Update()
        {
            // The angle is taken from Time.time, 4 degrees per second, so a ring turned off keeps
            // its last angle and jumps to the current one when turned back on.
            if (on && ring != null) ring.localRotation = Quaternion.Euler(0, Time.time * 4f, 0);
        }
    }

    /// <summary>Espera um tempo antes de pensar.</summary>
    public class DelayedBrain : IFighterBrain
    {
        readonly IFighterBrain inner; readonly float start;
        /// <summary>
        /// The delay counts from construction, not from the first Tick.
        /// </summary>
        public DelayedBrain(IFighterBrain inner, float delay) { this.inner = inner; start = Time.time + delay; }
        /// <summary>
        /// During the delay the inner brain is never ticked, and the caller receives
        /// default(FighterCommand).
        /// </summary>
        public FighterCommand Tick(Fighter self) { return Time.time < start ? default(FighterCommand) : inner.Tick(self); }
    }
    /// <summary>
    /// Spins about Y at 40 degrees per second, bobs 0.35 around its starting local height, and
    /// pulses its scale.
    /// </summary>
    public class CpHeartSpin : MonoBehaviour
    {
        float t, baseY;
        /// <summary>
        /// A random phase keeps several instances from moving in step.
        /// </summary>
        void Start() { baseY = transform.localPosition.y; t = Random.value * 10f; }
        void Update()
        {
            t += Time.deltaTime;
            transform.localRotation = Quaternion.Euler(0f, t * 40f, 0f);
            var lp = transform.localPosition; lp.y = baseY + Mathf.Sin(t * 1.6f) * 0.35f; transform.localPosition = lp;
            // The fourth power of a sine clipped at zero gives a short bump only in the positive
            // half-cycle, so scale peaks at 1.06 and rests at 1 the rest of the time.
            float pulse = 1f + 0.06f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(t * 3.2f)), 4f);
            transform.localScale = Vector3.one * pulse;
        }
    }
    /// <summary>Cristal da Corrupção: flutua, o corpo gira devagar, as lascas orbitam, a luz pulsa e os halos encaram a câmera.</summary>
    public class CorruptCrystalFx : MonoBehaviour
    {
        public Transform body;          // o cristal (todos os blocos)
        public Transform orbit;         // conjunto de lascas soltas que orbitam ao redor
        public Transform[] halos;       // faixas de glifo, sempre voltadas para a câmera
        public Light glowLight;
        Vector3 basePos; float t;
        /// <summary>
        /// basePos is the world position at Start; each frame the float is rebuilt from it.
        /// </summary>
        void Start() { basePos = transform.position; t = Random.value * 10f; }
        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            // Vertical float of ±0.45 around basePos.
            transform.position = basePos + Vector3.up * (Mathf.Sin(t * 0.7f) * 0.45f);  // flutua
            if (body != null)
                body.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.3f) * 4f, t * 14f, Mathf.Cos(t * 0.25f) * 3f); // “gira e abaixa/levanta” um pouco
            if (orbit != null) orbit.localRotation = Quaternion.Euler(0f, -t * 22f, 0f);
            // Intensity swings between 1.5 and 2.5.
            if (glowLight != null) glowLight.intensity = 2f + 0.5f * Mathf.Sin(t * 1.7f);
            var cam = Camera.main;
            // LookRotation of the camera-to-halo vector points each halo's forward axis away from
            // the camera.
            if (cam != null && halos != null) for (int i = 0; i < halos.Length; i++)
                if (halos[i] != null) halos[i].rotation = Quaternion.LookRotation(halos[i].position - cam.transform.position);
        }
    }
    /// <summary>Lascas do Cristal da Corrupção que flutuam colante em cima do boss, girando ao redor da cabeça dele.</summary>
    public class CorruptBossShards : MonoBehaviour
    {
        public Transform follow;
        public float height = 4f;      // fica na parte de cima da cabeça
        Fighter f; float t;
        /// <summary>Lascas flutuam “colantes” em cima do boss. Some junto quando ele morre ou deixa de existir.</summary>
        void LateUpdate()
        {
            // If the followed transform is destroyed, the shards destroy themselves.
            if (follow == null) { Destroy(gameObject); return; }
            // The Fighter is looked up once and cached; if follow has none, only the follow ==
            // null check can end the shards.
            if (f == null) f = follow.GetComponent<Fighter>();
            if (f != null && !f.IsAlive) { Destroy(gameObject); return; }     // morreu de qualquer jeito
            t += Time.deltaTime;
            // Works in world space, so the shards follow the target's position but not its
            // rotation, hovering at height ±0.3.
            transform.position = follow.position + Vector3.up * (height + Mathf.Sin(t * 1.3f) * 0.3f);
            transform.rotation = Quaternion.Euler(Mathf.Sin(t * 0.7f) * 8f, t * 50f, 0f);
        }
    }
    /// <summary>Gira e balança um pedaço do cristal.</summary>
    public class CorruptSpin : MonoBehaviour
    {
        /// <summary>
        /// Spin rate in degrees per second.
        /// </summary>
        public float speed = 40f;
        Vector3 basePos; float t;
        void Start() { basePos = transform.localPosition; t = Random.value * 10f; }
        void Update()
        {
            t += Time.deltaTime;
            // Local bob of ±0.25 around the starting local position.
            transform.localPosition = basePos + Vector3.up * Mathf.Sin(t * 1.6f) * 0.25f;
            transform.localRotation = Quaternion.Euler(0f, t * speed, 0f);
        }
    }
    public class VoidSkyFollow : MonoBehaviour
    {
        /// <summary>
        /// Running in LateUpdate copies the camera position after this frame's Update movement, so
        /// the object stays centred on the camera; rotation is left alone.
        /// </summary>
        void LateUpdate() { var c = Camera.main; if (c != null) transform.position = c.transform.position; }
    }

    /// <summary>Monta a malha das rachaduras do Cristal da Corrupção: acumula quads, separados em partes de 32 m,
    /// e constrói um objeto-mesh por parte, filhos de um objeto raiz.</summary>
    sealed class CorruptCrackMesh
    {
        /// <summary>
        /// Vertex, color and index lists for one cell, with indices local to that part's own vertex
        /// list.
        /// </summary>
        sealed class Part
        {
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Color32> c = new List<Color32>();
            public readonly List<int> t = new List<int>();
        }
        readonly Dictionary<long, Part> parts = new Dictionary<long, Part>();
        Part At(Vector3 p)
        {
            // The x cell goes in the high 32 bits and the z cell in the low 32; the uint cast
            // stops a negative z from sign-extending over the x bits. For p = (40, 0, -5), x cell
            // 1 and z cell -1 give key 0x1FFFFFFFF.
            long key = ((long)Mathf.FloorToInt(p.x / 32f) << 32) ^ (uint)Mathf.FloorToInt(p.z / 32f);
            Part part;
            if (!parts.TryGetValue(key, out part)) parts[key] = part = new Part();
            return part;
        }
        public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color col)
        {
            // The part is chosen by the midpoint of the a–c diagonal, so a quad straddling a cell
            // boundary goes wholly into one part.
            var p = At((a + c) * 0.5f);
            int i = p.v.Count; p.v.Add(a); p.v.Add(b); p.v.Add(c); p.v.Add(d);
            var cc = (Color32)col; p.c.Add(cc); p.c.Add(cc); p.c.Add(cc); p.c.Add(cc);
            // frente + verso (sem depender da orientação do mesh)
            p.t.Add(i); p.t.Add(i + 1); p.t.Add(i + 2); p.t.Add(i); p.t.Add(i + 2); p.t.Add(i + 3);
            // The same quad is added again with reversed winding, so it shows from both sides;
            // each quad uses 4 vertices and 12 indices.
            p.t.Add(i); p.t.Add(i + 2); p.t.Add(i + 1); p.t.Add(i); p.t.Add(i + 3); p.t.Add(i + 2);
        }
        /// <summary>
        /// Horizontal rectangle at height y spanning x0..x1 and z0..z1.
        /// </summary>
        public void Floor(float x0, float z0, float x1, float z1, float y, Color col)
        { Quad(new Vector3(x0, y, z0), new Vector3(x0, y, z1), new Vector3(x1, y, z1), new Vector3(x1, y, z0), col); }
        /// <summary>Faixa vertical y0..y1 sobre a reta horizontal que passa por 'at' na direção 'along' (meia-largura hw), um pouco
        /// afastada na 'n' da parede — cobre tanto as paredes do norte/sul (along = x) quanto as de leste/oeste (along = z).</summary>
        public void Wall(Vector3 at, Vector3 n, Vector3 along, float hw, float y0, float y1, Color col)
        {
            // The y of at is ignored, and the strip is pushed 0.03 along n so it sits just in
            // front of the wall plane rather than on it.
            var c0 = new Vector3(at.x, 0, at.z) + n * 0.03f;
            var a0 = c0 - along * hw;
            var b0 = c0 + along * hw;
            Quad(new Vector3(a0.x, y0, a0.z), new Vector3(a0.x, y1, a0.z), new Vector3(b0.x, y1, b0.z), new Vector3(b0.x, y0, b0.z), col);
        }
        /// <summary>
        /// Does nothing when no quads were added or the material or parent is missing. parts is not
        /// cleared, so a second call builds everything again.
        /// </summary>
        public void Build(Transform parent, string name, Material mat)
        {
            if (parts.Count == 0 || mat == null || parent == null) return;
            var root = new GameObject(name);
            root.transform.SetParent(parent, false);
            int k = 0;
            foreach (var kv in parts)
            {
                var p = kv.Value; if (p.v.Count == 0) continue;
                // Children are numbered in dictionary enumeration order.
                var go = new GameObject(name + "_" + (k++));
                go.transform.SetParent(root.transform, false);
                var m = new Mesh { name = go.name };
                // Above 65000 vertices the mesh switches to 32-bit indices, since 16-bit indices
                // cannot address past 65535.
                if (p.v.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                m.SetVertices(p.v); m.SetColors(p.c); m.SetTriangles(p.t, 0); m.RecalculateBounds();
                go.AddComponent<MeshFilter>().sharedMesh = m;
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;                              // sem sombras nem sondas de luz/reflexo
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }
        }
    }
}
