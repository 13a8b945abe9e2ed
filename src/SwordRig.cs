using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Espada de voo (equipamento, até 3 níveis): 5 modelos base,
    /// 8 cores, brilho da lâmina (I/II/III) e aura da arma (I/II/III). O
    /// portador senta na lâmina; com boost a postura inclina e as faíscas
    /// aumentam. Aura: cada nível libera um tipo a mais de faísca; III
    /// acrescenta duas asas de luz na guarda e um anel periódico na lâmina.</summary>
    [DefaultExecutionOrder(-50)]
    public class SwordRig : MonoBehaviour
    {
        public Fighter owner;                 // null = prévia do catálogo
        public bool preview;
        public bool boost;                    // boost segurado
        public bool netTilt;                  // inclinação vem pela rede (remoto)
        public int model, color, glowLv, auraLv;
        public float lean;                    // −1..1 (curva)
        public float speed;                   // m/s — para fluxo/postura (remotos: estimado)

        readonly List<Transform> edgeL = new List<Transform>(), edgeR = new List<Transform>();
        readonly List<SpriteRenderer> glowSprites = new List<SpriteRenderer>();
        public static Material AddMat;
        public static Sprite Halo;
        Transform swordT;
        SpriteRenderer auraWingL, auraWingR;
        float t, fxAcc, ringT;
        public const float Seat = 1.12f;
        Vector3 lastPos, lastFacing;
        float lastY;

        public static readonly string[] ModelNames =
        {
            "Lâmina Celeste", "Presa do Dragão", "Asa de Fênix", "Cristal Eterno", "Lua Crescente"
        };
        public static readonly string[] ModelDescs =
        {
            "Lâmina larga e reta com guarda em asas. A clássica espada dos céus.",
            "Lâmina serrilhada com dentes e espinhos ao longo das bordas.",
            "Penas de luz saem das laterais como asas abertas.",
            "Feita de cristais flutuando, separados por energia pura.",
            "Lâmina enorme em meia-lua com um anel de luz perto da guarda."
        };
        public static readonly string[] ColorNames = { "Azul Celeste", "Escarlate", "Jade", "Solar", "Violeta", "Prata Lunar", "Rosa Sakura", "Ônix" };
        static readonly string[,] ColorHex =
        {
            { "d8ecff", "3ab8ff", "8fe0ff" }, { "ffd8d4", "ff3a3a", "ff8a5a" },
            { "d4ffe8", "2fe08a", "9affc8" }, { "fff4cc", "ffb020", "ffe680" },
            { "e4d4ff", "b46bff", "d8b0ff" }, { "f4f6fa", "c8d8ff", "ffffff" },
            { "ffe4f0", "ff6ab0", "ffc0e0" }, { "3a3448", "8a4aff", "c080ff" }
        };
        /// <summary>
        /// The colour index is clamped to 0..7, so any out-of-range value shows as the first or
        /// last colour instead of throwing.
        /// </summary>
        public static Color Blade(int c) => VoxelFactory.Hex(ColorHex[Mathf.Clamp(c, 0, 7), 0]);
        public static Color Edge(int c)  => VoxelFactory.Hex(ColorHex[Mathf.Clamp(c, 0, 7), 1]);
        public static Color Aura(int c)  => VoxelFactory.Hex(ColorHex[Mathf.Clamp(c, 0, 7), 2]);
        /// <summary>
        /// Indexed by level 0..3; level 0 is free.
        /// </summary>
        public static readonly int[] LevelPrice = { 0, 6000, 18000, 45000 };

        public static SwordRig Attach(Fighter owner, int model, int color, int glowLv, int auraLv)
        {
            // The rig hangs under the owner's model root, so an owner without a model gets no rig
            // and callers must handle null.
            if (owner == null || owner.model == null) return null;
            var go = new GameObject("SwordRig");
            go.transform.SetParent(owner.model.root, false);
            var rig = go.AddComponent<SwordRig>();
            rig.owner = owner;
            rig.model = model;
            rig.color = color;
            rig.glowLv = glowLv;
            rig.auraLv = auraLv;
            // Build must run before the renderers are recollected below, or the blade parts would
            // be missing from the owner's list.
            rig.Build();
            // Seeding the last position stops the first Update from measuring the whole distance
            // from the origin as speed.
            rig.lastPos = owner.transform.position;
            owner.mounted = true;
            owner.surfing = true;            // usa a maquinaria de fluxo do surf
            owner.mountSeat = Seat;
            // recoleta os renderizadores para incluir as peças da lâmina
            owner.model.CollectRenderers();
            return rig;
        }
        /// <summary>Espada estática, só para catálogo e lojinha (sem dono).</summary>
        public static SwordRig Preview(Transform parent, int model, int color, int glowLv, int auraLv)
        {
            var go = new GameObject("SwordPreview");
            go.transform.SetParent(parent, false);
            var rig = go.AddComponent<SwordRig>();
            rig.preview = true;
            rig.model = model;
            rig.color = color;
            rig.glowLv = glowLv;
            rig.auraLv = auraLv;
            rig.Build();
            return rig;
        }
        /// <summary>
        /// Undoes every flag Attach set on the owner; flyTilt is reset only for remote owners,
        /// whose tilt this rig was writing.
        /// </summary>
        public void Remove()
        {
            if (owner != null)
            {
                owner.mounted = false;
                owner.surfing = false;
                owner.mountSeat = 0f;
                if (!owner.isLocal) owner.flyTilt = Quaternion.identity;
                if (owner.model != null && owner.model.hips != null)
                    owner.model.hips.localRotation = Quaternion.identity;
            }
            Destroy(gameObject);
        }

        static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false) =>
            VoxelFactory.Cube(p, pos, size, c, glow, false, !glow, "v");

        // ------------------------------------------------------------- Modelo
        void Build()
        {
            Color blade = Blade(color), edge = Edge(color), aura = Aura(color);
            // Colour 7 is the dark one, so its fittings use a dark tone instead of gold.
            Color gold = color == 7 ? VoxelFactory.Hex("1a1420") : VoxelFactory.Hex("d9b75a");
            Color bladeDark = Color.Lerp(blade, Color.black, 0.3f);

            // Pivô da espada, logo abaixo do assento
            swordT = VoxelFactory.Pivot(transform, new Vector3(0f, 1.04f, 0f), "Espada");
            // Edge thickness grows 0.035 per glow level: 0.07 at level 0, 0.175 at level III.
            float thick = 0.07f + glowLv * 0.035f;   // bordas mais visíveis com o brilho
            const int N = 9;
            float z0 = -2.2f, z1 = 3f;
            for (int i = 0; i < N; i++)
            {
                float f = i / (float)(N - 1);
                float z = Mathf.Lerp(z0, z1, f);
                // Each segment is one step long plus 0.04 so neighbours overlap and leave no gaps:
                // (3 − (−2.2)) / 8 + 0.04 = 0.69.
                float seg = (z1 - z0) / (N - 1) + 0.04f;
                // Model 4 starts wide at 1.5 near the guard and bulges mid-blade by up to 0.4 for
                // the crescent; other models taper linearly from 1.05 to 0.35.
                float halfW = model == 4 ? Mathf.Lerp(1.5f, 0.5f, f * f) + Mathf.Sin(f * Mathf.PI) * 0.4f
                                         : Mathf.Lerp(1.05f, 0.35f, f);
                // The crystal model still adds its glowing chips to the edge lists so sparks come
                // from it too.
                if (model == 3)
                {
                    // Cristal partido: lascas com luz vazando entre elas
                    Transform part = B(swordT, new Vector3(0, 0, z), new Vector3(halfW * 0.85f, 0.16f, seg * 0.75f), blade).transform;
                    part.localRotation = Quaternion.Euler(0, 0, 0);
                    B(swordT, new Vector3(0, 0, z), new Vector3(halfW * 0.35f, 0.2f, seg * 0.9f), edge, glow: true);
                    var cL = B(swordT, new Vector3(-halfW * 0.45f, 0f, z), new Vector3(thick, 0.12f, seg * 0.6f), edge, glow: true).transform;
                    var cR = B(swordT, new Vector3(halfW * 0.45f, 0f, z), new Vector3(thick, 0.12f, seg * 0.6f), edge, glow: true).transform;
                    edgeL.Add(cL); edgeR.Add(cR);
                    continue;
                }
                B(swordT, new Vector3(0, 0, z), new Vector3(halfW, 0.14f, seg), blade);                       // lâmina
                B(swordT, new Vector3(0, 0.075f, z), new Vector3(halfW * 0.22f, 0.02f, seg), bladeDark);      // linha de fuller
                if (glowLv >= 2)
                    B(swordT, new Vector3(0f, 0.09f, z), new Vector3(halfW * 0.08f, 0.02f, seg), edge, glow: true); // veia da aura
                var borderL = B(swordT, new Vector3(-halfW / 2f - thick / 2f, 0, z), new Vector3(thick, 0.1f, seg), edge, glow: true).transform;
                var borderR = B(swordT, new Vector3(halfW / 2f + thick / 2f, 0, z), new Vector3(thick, 0.1f, seg), edge, glow: true).transform;
                edgeL.Add(borderL); edgeR.Add(borderR);
                // Teeth sit on even segments only and never on the last, which meets the tip.
                if (model == 1 && i % 2 == 0 && i < N - 1)   // dentes da Presa do Dragão
                {
                    foreach (float side in new[] { -1f, 1f })
                        B(swordT, new Vector3(side * (halfW / 2f + 0.18f), 0f, z + 0.1f), new Vector3(0.3f, 0.1f, 0.22f), blade)
                            .transform.localRotation = Quaternion.Euler(0, side * -35f, 0);
                    B(swordT, new Vector3(0f, 0.12f, z), new Vector3(0.14f, 0.12f, 0.3f), bladeDark);   // fileira talhada
                }
                if (model == 2 && i < 6)   // penas nas laterais
                {
                    foreach (float side in new[] { -1f, 1f })
                    {
                        Transform feather = VoxelFactory.Pivot(swordT, new Vector3(side * halfW / 2f, 0, z), "Pena");
                        feather.localRotation = Quaternion.Euler(0, side * -40f, 0);
                        B(feather, new Vector3(side * 0.45f, 0f, -0.1f), new Vector3(0.9f - i * 0.08f, 0.05f, 0.22f), aura, glow: true);
                        B(feather, new Vector3(side * 0.4f, 0f, 0.05f), new Vector3(0.75f - i * 0.08f, 0.04f, 0.12f), blade); // farpa clara
                    }
                }
            }
            // ponta da lâmina
            B(swordT, new Vector3(0, 0, z1 + 0.45f), new Vector3(0.25f, 0.12f, 0.5f), blade);
            B(swordT, new Vector3(0, 0, z1 + 0.8f), new Vector3(0.1f, 0.1f, 0.3f), edge, glow: true);
            if (model == 4)   // anel de luz perto da guarda, rente à lâmina
                for (int k = 0; k < 14; k++)
                {
                    float a = k / 14f * Mathf.PI * 2f;
                    B(swordT, new Vector3(Mathf.Cos(a) * 0.4f, 0.09f, -1.2f + Mathf.Sin(a) * 0.4f),
                        new Vector3(0.14f, 0.04f, 0.14f), edge, glow: true);
                }

            // Guarda/cruzeta em camadas (asas) + joia central + punho envolto
            float gz = z0 - 0.25f;
            B(swordT, new Vector3(0, 0, gz), new Vector3(2.4f, 0.24f, 0.3f), gold);
            foreach (float side in new[] { -1f, 1f })
                for (int k = 0; k < 4; k++)
                    B(swordT, new Vector3(side * (1.2f + k * 0.28f), 0.05f + k * 0.08f, gz - k * 0.18f),
                        new Vector3(0.32f, 0.18f, 0.24f), k == 3 ? edge : gold, glow: k == 3);
            B(swordT, new Vector3(0, 0.02f, gz), new Vector3(0.36f, 0.32f, 0.36f), aura, glow: true);
            // Punho: couro com anéis dourados
            B(swordT, new Vector3(0, 0, gz - 1f), new Vector3(0.26f, 0.22f, 1.2f), VoxelFactory.Hex("3a2418"));
            for (int k = 0; k < 4; k++)
                B(swordT, new Vector3(0f, 0, gz - 0.6f - k * 0.28f), new Vector3(0.3f, 0.26f, 0.06f), gold);
            B(swordT, new Vector3(0, 0, gz - 1.75f), new Vector3(0.4f, 0.36f, 0.34f), gold);
            B(swordT, new Vector3(0, 0, gz - 1.95f), new Vector3(0.2f, 0.2f, 0.12f), aura, glow: true);

            // Sprites de brilho: halo embaixo da lâmina (corre por todo o
            // comprimento), faísca na ponta e joia na guarda (só com o brilho).
            if (AddMat != null && Halo != null)
            {
                glowSprites.Add(NewSprite("BrilhoBaixo", new Vector3(0f, -0.15f, 0.4f),
                    Quaternion.Euler(90f, 0f, 0f),
                    new Vector3(3.2f + glowLv * 1.2f, 7f + glowLv * 1.5f, 1f)));
                if (glowLv >= 1)
                    glowSprites.Add(NewSprite("BrilhoPonta", new Vector3(0, 0, z1 + 0.4f),
                        Quaternion.identity, Vector3.one * (1.2f + glowLv * 0.5f)));
                if (glowLv >= 2)
                    glowSprites.Add(NewSprite("BrilhoJoia", new Vector3(0f, 0.1f, gz),
                        Quaternion.identity, Vector3.one * (1.4f + glowLv * 0.4f)));
                if (auraLv >= 3)
                {
                    auraWingL = NewSprite("AsaAuraE", new Vector3(-1.8f, 0.6f, gz - 0.35f),
                        Quaternion.Euler(80f, 0f, 25f), new Vector3(3.6f, 1.6f, 1f));
                    auraWingR = NewSprite("AsaAuraD", new Vector3(1.8f, 0.6f, gz - 0.35f),
                        Quaternion.Euler(80f, 0f, -25f), new Vector3(3.6f, 1.6f, 1f));
                }
            }
        }
        SpriteRenderer NewSprite(string n, Vector3 lp, Quaternion lr, Vector3 sc)
        {
            var go = new GameObject(n);
            go.transform.SetParent(swordT, false);
            go.transform.localPosition = lp;
            go.transform.localRotation = lr;
            go.transform.localScale = sc;
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = Halo;
            sr.sharedMaterial = AddMat;
            var ac = Aura(color);
            // Start alpha only; Update overwrites the colour every frame.
            sr.color = new Color(ac.r, ac.g, ac.b, 0.3f);
            return sr;
        }

        // ------------------------------------------------------------ Update
        void Update()
        {
            float dt = Time.deltaTime;
            // A paused frame (dt 0) would divide by zero in the speed estimate, so nothing
            // updates.
            if (dt <= 0f || swordT == null) return;
            // A rig that lost its owner removes itself; previews have no owner by design and are
            // kept.
            if (!preview && owner == null) { Destroy(gameObject); return; }
            t += dt;

            float spd = speed;
            if (!preview)
            {
                // velocidade horizontal medida pelo deslocamento do dono; nos
                // remotos também estima curva e inclinação.
                Vector3 spos = owner.transform.position;
                spd = Combat.Flat(spos - lastPos).magnitude / dt;
                // A jump over 80 m/s is taken as a teleport or respawn, not motion, so speed reads
                // zero for that frame instead of spiking sparks and posture.
                if (spd > 80f) spd = 0f;
                lastPos = spos;
                if (!owner.isLocal)
                {
                    // Frame-rate independent smoothing: the factor 1 − e^(−4·dt) closes about 55%
                    // of the gap in 0.2 s whatever the frame time.
                    speed = Mathf.Lerp(speed, spd, 1f - Mathf.Exp(-dt * 4f));
                    float vy = (spos.y - lastY) / dt;
                    // The first frame has no stored facing, so turn rate is zero rather than an
                    // angle measured from a zero vector.
                    float turn = lastFacing.sqrMagnitude > 0.01f ? Vector3.SignedAngle(lastFacing, owner.facing, Vector3.up) / dt : 0f;
                    lastFacing = owner.facing;
                    // Turning at 200 degrees per second gives full lean of 1; the sign is flipped
                    // so the rig banks into the curve.
                    lean = Mathf.Lerp(lean, Mathf.Clamp(-turn / 200f, -1f, 1f), 1f - Mathf.Exp(-dt * 5f));
                    // When the network supplies the tilt it is left alone; otherwise pitch follows
                    // vertical speed, 7.5 m/s climb reaching the −15 degree limit.
                    if (!netTilt) owner.flyTilt = Quaternion.Euler(Mathf.Clamp(-vy * 2f, -15f, 15f), 0f, lean * 30f);
                    lastY = spos.y;
                }
            }
            // Speed 18 m/s or more counts as full speed for tip drop and spark rate; zero gives
            // half the spark rate.
            float k = Mathf.Clamp01(spd / 18f);

            // Balanço lento da espada; a ponta abaixa um pouco com a velocidade.
            swordT.localPosition = new Vector3(0f, 1.04f + Mathf.Sin(t * 2.2f) * 0.06f, 0f);
            swordT.localRotation = Quaternion.Euler(Mathf.Sin(t * 1.7f) * 1.5f - k * 2f, 0f, Mathf.Sin(t * 1.3f) * 2f);
            // Same sine as the sword height so the rider bobs in step with the blade.
            if (owner != null) owner.mountBob = Mathf.Sin(t * 2.2f) * 0.06f;

            // Sprites de brilho pulsam suave; o boost os reforça.
            var ac = Aura(color);
            float pulse = 0.75f + 0.25f * Mathf.Sin(t * (3f + glowLv));
            for (int i = 0; i < glowSprites.Count; i++)
                if (glowSprites[i] != null)
                    glowSprites[i].color = new Color(ac.r, ac.g, ac.b,
                        (0.16f + glowLv * 0.08f + (boost ? 0.15f : 0f)) * pulse);
            if (auraWingL != null)   // asas da aura na guarda
            {
                float flap = Mathf.Sin(t * (boost ? 7f : 3f)) * 12f;
                auraWingL.transform.localRotation = Quaternion.Euler(80f, 0f, 25f + flap);
                auraWingR.transform.localRotation = Quaternion.Euler(80f, 0f, -25f - flap);
                auraWingL.color = auraWingR.color = new Color(ac.r, ac.g, ac.b, (0.28f + (boost ? 0.2f : 0f)) * pulse);
            }

            // Everything below needs Fx; returning here also stops fxAcc from piling up into a
            // burst once Fx appears.
            if (Fx.I == null) return;   // sem Fx → sem faísca, e fxAcc não acumula
            // Faíscas escalam com velocidade, boost, brilho e aura; cada nível
            // da aura libera mais um tipo de faísca.
            float rate = (6f + auraLv * 12f + glowLv * 4f) * (boost ? 3f : 1f) * (0.5f + k);
            // Fractional sparks carry over between frames: at 15 per second and 60 fps one spark
            // fires about every fourth frame.
            fxAcc += rate * dt;
            Vector3 fwd = swordT.forward, up = swordT.up, right = swordT.right;
            Color rgb = Edge(color);
            // Particles are created under local scope so they are not sent over the network.
            using (NetSync.Local())   // partículas só locais
            {
            while (fxAcc >= 1f)
            {
                fxAcc -= 1f;
                var from = Random.value < 0.5f ? edgeL : edgeR;
                // Both edge lists are filled in the same loop, so an empty list means nothing was
                // built; breaking keeps fxAcc from draining forever.
                if (from.Count == 0) break;
                var tr = from[Random.Range(0, from.Count)];
                // A destroyed edge piece costs one spark of the budget and is skipped.
                if (tr == null) continue;
                Vector3 wp = tr.position;
                // Random.Range with ints excludes the upper bound, so auraLv 0 only ever yields
                // kind 0 and each aura level adds one more kind.
                int kind = Random.Range(0, auraLv + 1);   // 0..auraLv
                if (kind == 0)        // fio de faísca que sobe da lâmina
                    Fx.Mote(wp, up * Random.Range(0.3f, 1f) + Random.insideUnitSphere * 0.4f,
                        Color.white, new Color(rgb.r, rgb.g, rgb.b, 0f), 0.05f + glowLv * 0.015f, 0.6f, -0.3f);
                else if (kind == 1)   // rajada curta para trás
                    Fx.Mote(wp, -fwd * (2f + spd * 0.5f) + up * 0.8f, new Color(ac.r, ac.g, ac.b, 0.8f),
                        new Color(rgb.r, rgb.g, rgb.b, 0f), 0.14f, 0.7f, -0.6f);
                else if (kind == 2)   // cauda comprida da aura atrás da espada
                    Fx.Mote(wp + right * (from == edgeL ? -0.2f : 0.2f), -fwd * (4f + spd * 0.8f),
                        new Color(rgb.r, rgb.g, rgb.b, 0.9f), new Color(ac.r, ac.g, ac.b, 0f), 0.09f, 0.9f, 0f);
                else                  // sopro da aura que flutua para cima (III)
                    Fx.Mote(wp, up * 2.2f + Random.insideUnitSphere * 1.2f,
                        Color.Lerp(ac, Color.white, 0.5f), new Color(rgb.r, rgb.g, rgb.b, 0f), 0.2f, 1.1f, -0.8f);
            }
            // Aura III: anel na lâmina a cada 0,5 s no boost (2 s sem boost).
            if (auraLv >= 3)
            {
                ringT -= dt;
                if (ringT <= 0f)
                {
                    // Resetting from the current boost state means a change in boost takes effect
                    // only after the pending interval runs out.
                    ringT = boost ? 0.5f : 2f;
                    Fx.Ring(swordT.position, 0.5f, rgb, 30, 7f, 0.12f, 0.2f, 0.5f);
                }
            }
            }
        }

        // Pose: o portador sentado na espada
        void LateUpdate()
        {
            // Pose is applied in LateUpdate so it overrides the animation written earlier in the
            // frame.
            if (preview || owner == null || owner.model == null) return;
            var m = owner.model;
            // inclina para frente com a velocidade e o boost, e de lado na curva
            float lean = Mathf.Clamp01(speed / 20f) * 6f + (boost ? 8f : 0f);
            float bank = Mathf.Clamp(this.lean, -1f, 1f) * 10f;
            m.hips.localRotation = Quaternion.Euler(lean, 18f, -bank);
            // no boost o quadril desce e as pernas sobem
            if (boost) m.hips.localPosition = new Vector3(m.hips.localPosition.x, m.hips.localPosition.y - 0.05f, m.hips.localPosition.z);
            float legs = boost ? 10f : 0f;
            m.legL.localRotation = Quaternion.Euler(-legs, 0f, -2f);
            m.legR.localRotation = Quaternion.Euler(-legs, 0f, 2f);
            float sway = Mathf.Sin(Time.time * 1.6f) * 2f;
            float boak = boost ? 18f : 0f;
            m.armL.localRotation = Quaternion.Euler(4f + sway + boak, 0f, -7f);
            m.armR.localRotation = Quaternion.Euler(4f - sway + boak, 0f, 7f);
            m.torso.localRotation = Quaternion.Euler(boost ? 6f : 0f, 0f, 0f);
        }
    }

    /// <summary>Alarme em volta de um centro: motes vermelhos ou da cor dada
    /// subindo num anel ao redor.</summary>
    public class TerrAlarmFx : MonoBehaviour
    {
        Vector3 c;
        Color col;
        float timer;
        public void Setup(Vector3 center, Color cc) { c = center; col = cc; }
        void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            if (GfxPrefs.Particles <= 0) return;   // partículas desligadas
            // The timer is reset only after the particle check, so alarms retry every frame while
            // particles are off.
            timer = 0.10f;   // um mote a cada 0,1 s
            Camera cm = Camera.main;
            // Skips motes more than 140 m from the main camera; squared distances avoid a square
            // root.
            if (cm != null && (cm.transform.position - c).sqrMagnitude > 140f * 140f) return;   // longe demais da câmera
            // Teto por quadro entre todos os alarmes: no máximo 4 motes por quadro.
            if (frame != Time.frameCount) { frame = Time.frameCount; count = 0; }
            if (++count > 4) return;
            // Motes appear in a ring 6 to 9.5 m from the centre, half a metre up.
            float a = Random.value * Mathf.PI * 2f, r = Random.Range(6f, 9.5f);
            Vector3 p = c + new Vector3(Mathf.Cos(a) * r, 0.5f, Mathf.Sin(a) * r);
            Color mc = Random.value < 0.5f ? new Color(1f, 0.35f, 0.3f) : Color.Lerp(col, Color.white, 0.3f);
            Fx.Mote(p, Vector3.up * Random.Range(3f, 6f), mc, new Color(mc.r, mc.g, mc.b, 0f), 0.2f, 1.4f, 0f);
        }
        static int frame = -1, count;
    }

    /// <summary>Dados de um efeito dinâmico. t = tipo; p = posição; a/b/c/n =
    /// parâmetros específicos do tipo; col = cor.</summary>
    public sealed class ImpDyn
    {
        public const int Emblem = 0, Fire = 1, Crystal = 2, Ring = 3, Lighthouse = 4;
        public int t;
        public Vector3 p;
        public float a, b, c;
        public int n;
        public Color col;
    }
}
