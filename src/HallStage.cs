/*
 * Draws each hall warrior card as a small 3D scene into its own RenderTexture, using a rig of one
 * shared camera and three point lights placed far from the game world. Callers record each card's
 * wanted look, weapon, team, tint and ready state through Get every frame, and call Tick once per
 * frame. Tick builds the rig lazily, releases slots left unrequested, rebuilds at most one model
 * per call and renders wanted slots at a rate that depends on PerfTier.Level. RenderTextures are
 * sized by quality tier and recycled through a small pool. When nothing has been requested for
 * over two seconds, Clear tears everything down.
 */
using UnityEngine;

namespace SelvaNex
{
    // Palco 3D do Salão: cada cartão de guerreiro vira uma pequena cena em 3D
    // renderizada para RENDER TEXTURE e mostrada como RawImage.
    //
    // O chamador entrega o pedido de cada slot todo quadro em que o cartão está
    // na tela (Get) e chama Tick uma vez por quadro; um slot sem pedido por mais
    // de 3 quadros é liberado, e sem nenhum pedido por 2s o rig inteiro é destruído.
    //
    // Fundo transparente (alfa 0): o que está fora do modelo fica transparente.
    public sealed class HallStage
    {
        /// <summary>
        /// Slot indices run 0..8, so LocalSlot is index 8, the last one. Each slot gets its own
        /// seat on the rig at index * Spacing along X, so slot 8 sits 240 units from the rig
        /// origin.
        /// </summary>
        public const int MaxSlots = 9;
        public const int LocalSlot = MaxSlots - 1;

        public const float FeetV = 0.12f;
        const float TopV = 0.92f;

        const float Fov = 28f;             // estreito: sem distorção no cartão
        const float Spacing = 30f;         // distância entre os slots no rig
        /// <summary>
        /// Lengths in seconds of the weapon flourish, the wave and the ready celebration. Pose
        /// measures each one against unscaled time.
        /// </summary>
        const float FlourishDur = 0.8f;
        const float WaveDur = 1.5f;
        const float CelebDur = 1.15f;
        // Piscina de RenderTextures: guarda até duas do tamanho atual.
        const int PoolKeep = 2;

        // Fora do mundo de jogo, longe de qualquer mapa.
        static readonly Vector3 Origin = new Vector3(-6600f, -800f, -5200f);

        /// <summary>
        /// Fields prefixed with w hold the configuration Get last asked for. Their unprefixed twins
        /// hold what is actually built. Tick compares the two sets to decide whether Build must run
        /// again.
        /// </summary>
        sealed class Slot
        {
            public CharacterLook look;          // null: nenhum modelo montado
            /// <summary>
            /// A negative value means unarmed, because Build only arms the model when the weapon is
            /// &gt;= 0.
            /// </summary>
            public int wWeapon = -1;
            public bool wGolden;
            public int wTeam = -1;
            public Color tint = Color.white;
            public bool ready;
            public bool readyKnown;             // primeira observação do estado de prontidão
            public bool active;

            public bool built;                  // modelo montado para esta config
            public bool hasWeapon;
            public bool rendered;               // a RenderTexture já recebeu um quadro
            public object lookRef;              // look (referência) que gerou o modelo; troca de aparência
            /// <summary>
            /// -2 never equals a requested value, where -1 means none, so a freshly reset slot
            /// always counts as needing a rebuild.
            /// </summary>
            public int weapon = -2;             // config do modelo montado
            public bool golden;
            public int team = -2;
            public Transform root;              // posição no rig
            public Transform turn;              // pivô de virar o modelo para a câmera
            public Transform hair;              // balanço do cabelo
            public Transform skirt;             // balanço da saia
            public Quaternion hairBase;
            public Quaternion skirtBase;
            public CharacterModel model;
            public RenderTexture rt;
            public Color rim = Color.white;     // luz de contorno pela cor do time
            public float size = 1f;             // escala pela altura do modelo
            public float lookY = 1f;            // altura do foco da câmera
            public float camDist = 5f;
            public float seed;                  // fase das respirações: cartões não se movem iguais
            public float nextEmote;             // próxima floreada aleatória
            public int emoteKind;               // 0 arma / 1 aceno
            public float emoteStart = -99f;     // floreada esporádica
            public float celebStart = -99f;     // celebração ao virar para Pronto
            /// <summary>
            /// Starts far in the past, so a slot counts as unwanted until Get stamps the current
            /// frame.
            /// </summary>
            public int wantFrame = -100;        // último quadro em que Get foi chamado para o slot
        }

        /// <summary>
        /// Slots are created lazily by Get and are never removed. Release only empties their
        /// contents.
        /// </summary>
        readonly Slot[] slots = new Slot[MaxSlots];
        readonly System.Collections.Generic.List<RenderTexture> pool = new System.Collections.Generic.List<RenderTexture>();

        /// <summary>
        /// Shared by every slot. The single camera and the lights are moved to each seat just
        /// before that slot renders.
        /// </summary>
        Transform rig;
        Camera cam;
        Light key, fill, rimL;

        /// <summary>
        /// Size and antialias of the current RenderTextures, set by CheckTier. They start at zero,
        /// so the first CheckTier always applies a tier.
        /// </summary>
        int rtW, rtH, rtAA;
        /// <summary>
        /// Unscaled time after which the next throttled render round may run.
        /// </summary>
        float nextStep;
        /// <summary>
        /// Moment the stage became entirely unrequested. -1 means no idle countdown is running.
        /// </summary>
        float idleSince = -1f;

        // Textura com a cena 3D do cartão `slot`. Registra o pedido do quadro e
        // o estado do cartão; a RenderTexture surge no Tick seguinte, até lá
        // devolve null.
        public Texture Get(int slot, CharacterLook look, int weapon, bool golden, int team, Color tint, bool ready)
        {
            // An out-of-range slot records nothing and returns null.
            if (slot < 0 || slot >= MaxSlots) return null;
            // The seed offsets the animation phase of each card. For example, slot 2 gets 3.46
            // plus a random 0..5.
            var s = slots[slot] ?? (slots[slot] = new Slot { seed = slot * 1.73f + Random.value * 5f });
            s.wantFrame = Time.frameCount;
            s.look = look;
            s.wWeapon = weapon;
            // Golden only counts for a real weapon, so toggling it on an unarmed card does not
            // force a rebuild.
            s.wGolden = golden && weapon >= 0;
            s.wTeam = team;
            s.tint = tint;
            // A celebration starts only on a false-to-true change of ready, seen after an earlier
            // observation and with a model already built. After Release, readyKnown is false, so a
            // card that reappears while already ready does not celebrate.
            if (s.readyKnown && ready && !s.ready && s.model != null) s.celebStart = Time.unscaledTime;
            s.ready = ready;
            s.readyKnown = true;
            // Stays null until Render has completed at least once into this slot's texture.
            return s.rendered && s.rt != null ? s.rt : null;
        }

        // Textura já renderizada do slot, sem registrar pedido.
        public Texture Peek(int slot)
        {
            if (slot < 0 || slot >= MaxSlots) return null;
            Slot s = slots[slot];
            // Does not update wantFrame, so peeking alone does not keep a slot alive.
            return s != null && s.rendered && s.rt != null ? s.rt : null;
        }

        // Segundos desde a última celebração do cartão (999 = slot vazio).
        public float SinceCelebrate(int slot)
        {
            // After Release, celebStart is -99, so an idle slot returns the current time plus 99.
            if (slot < 0 || slot >= MaxSlots || slots[slot] == null) return 999f;
            return Time.unscaledTime - slots[slot].celebStart;
        }

        public void Tick()
        {
            // Slots stay wanted for 3 frames after their last Get. Get at frame 100 keeps a slot
            // alive through frame 103, and it becomes stale at 104.
            int f = Time.frameCount;
            float now = Time.unscaledTime;

            bool anyWant = false;
            for (int i = 0; i < MaxSlots; i++)
                if (slots[i] != null && f - slots[i].wantFrame <= 3) { anyWant = true; break; }

            // With no request at all, every slot is released at once. The first idle call only
            // stamps idleSince, and a later call more than 2 s after that runs Clear.
            if (!anyWant)
            {
                for (int i = 0; i < MaxSlots; i++)
                {
                    Slot s = slots[i];
                    if (s != null && (s.active || s.root != null || s.rt != null)) Release(s);
                }
                if (rig != null || pool.Count > 0)
                {
                    if (idleSince < 0f) idleSince = now;
                    else if (now - idleSince > 2f) Clear();
                }
                return;
            }
            // Any request cancels the idle countdown.
            idleSince = -1f;

            // A destroyed rig, camera or light compares equal to null in Unity, so losing any one
            // of them rebuilds the whole rig. This also invalidates every slot model.
            if (rig == null || cam == null || key == null || fill == null || rimL == null)
                BuildRig();
            // Runs before any texture is taken, so new RenderTextures match the current tier.
            CheckTier();

            int tier = PerfTier.Level;
            // Render interval: tier >= 2 renders every 2 s, tier 1 every 0.05 s (20 per second),
            // and tier 0 at 30 per second. Slots whose texture has not been rendered yet render
            // anyway.
            float period = tier >= 2 ? 2f : tier == 1 ? 0.05f : 1f / 30f;
            bool step = now >= nextStep;
            if (step) nextStep = now + period;

            // The built flag caps Build at one slot per Tick to spread the construction cost. A
            // second slot needing a rebuild keeps its old model and renders it until a later Tick.
            bool built = false, fogSaved = false, fogChanged = false;
            try
            {
                for (int i = 0; i < MaxSlots; i++)
                {
                    Slot s = slots[i];
                    if (s == null) continue;
                    if (f - s.wantFrame > 3)
                    {
                        if (s.active || s.root != null || s.rt != null) Release(s);
                        continue;
                    }
                    s.active = true;

                    // A model whose root or pivot was destroyed from outside also counts as
                    // needing a rebuild, alongside any change of look reference, weapon, golden
                    // flag or team.
                    bool needsRebuild = !s.built || (s.model != null && (s.model.root == null || s.turn == null))
                        || !ReferenceEquals(s.lookRef, s.look) || s.weapon != s.wWeapon
                        || s.golden != s.wGolden || s.team != s.wTeam;
                    if (needsRebuild && !built)
                    {
                        built = true;
                        Build(s, i, now);
                    }
                    // A slot with no look, or whose build failed, has no model. It is skipped
                    // without taking a texture.
                    if (s.model == null || s.turn == null) continue;

                    // A texture is taken only once a model exists, and it is marked unrendered so
                    // it renders in this Tick regardless of step.
                    if (s.rt == null) { s.rt = TakeRT(); s.rendered = false; }

                    if (step || !s.rendered)
                    {
                        // Fog is saved and switched off only once per Tick, right before the first
                        // render.
                        if (!fogChanged)
                        {
                            // Névoa da cena desligada durante o render; restaurada no finally.
                            fogSaved = RenderSettings.fog;
                            RenderSettings.fog = false;
                            fogChanged = true;
                        }
                        Render(s, now);
                    }
                }
            }
            finally
            {
                // Runs even if a render throws, so the scene's fog setting is always restored.
                if (fogChanged) RenderSettings.fog = fogSaved;
                // Detaches the last slot texture from the shared camera.
                if (cam != null) cam.targetTexture = null;
            }
        }

        // Destrói tudo: slots, rig e piscina de RenderTextures.
        public void Clear()
        {
            // Resetting wantFrame means a slot is not treated as wanted again until Get is called
            // for it.
            for (int i = 0; i < MaxSlots; i++)
                if (slots[i] != null) { Release(slots[i]); slots[i].wantFrame = -100; }
            // Destroy is deferred until the end of the frame. The references are nulled right away
            // so the next Tick sees the rig as missing and rebuilds it.
            if (rig != null) Object.Destroy(rig.gameObject);
            rig = null; cam = null; key = null; fill = null; rimL = null;
            for (int i = 0; i < pool.Count; i++) DestroyRT(pool[i]);
            pool.Clear();
            idleSince = -1f;
        }

        void BuildRig()
        {
            // Destroying the old rig takes every seat and model with it. Each slot therefore drops
            // its transforms and sets built to false, so Tick calls Build again. Slot
            // RenderTextures are kept.
            if (rig != null) Object.Destroy(rig.gameObject);
            for (int i = 0; i < MaxSlots; i++)
            {
                Slot s = slots[i];
                if (s != null) { s.root = null; s.turn = null; s.model = null; s.built = false; s.lookRef = null; s.rendered = false; }
            }
            // Seat i ends up at Origin + (30 * i, 0, 0).
            rig = new GameObject("HallStage").transform;
            rig.position = Origin;

            var go = new GameObject("HallStageCam");
            go.transform.SetParent(rig, false);
            cam = go.AddComponent<Camera>();
            // Disabled so Unity does not render it on its own each frame. Render drives it
            // explicitly.
            cam.enabled = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // A solid colour with alpha 0 gives the card a transparent background.
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.fieldOfView = Fov;
            cam.nearClipPlane = 0.1f;
            // Both clip planes are overwritten for each slot in Render.
            cam.farClipPlane = 20f;
            cam.allowHDR = false;
            cam.useOcclusionCulling = false;
            cam.depthTextureMode = DepthTextureMode.None;
            cam.renderingPath = RenderingPath.Forward;

            key = NewLight("HallStageKey", new Color(1f, 0.95f, 0.88f), 2.3f);   // luz principal, quente
            // Forces the key light to be evaluated per pixel, never per vertex.
            key.renderMode = LightRenderMode.ForcePixel;                         // sempre luz por pixel
            fill = NewLight("HallStageFill", new Color(0.72f, 0.82f, 1f), 1f);   // enche as sombras sem preto
            rimL = NewLight("HallStageRim", Color.white, 1.8f);                  // contorno; cor = a do time
        }

        /// <summary>
        /// Every light is a shadowless point light parented to the rig. Render overwrites its
        /// position and range for each slot.
        /// </summary>
        Light NewLight(string name, Color c, float intensity)
        {
            var go = new GameObject(name);
            go.transform.SetParent(rig, false);
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.intensity = intensity;
            l.range = 7f;
            l.shadows = LightShadows.None;
            return l;
        }

        // Resolução e antialias da cena do cartão por faixa de qualidade.
        // Trocar de nível descarta as RenderTextures dos slots e da piscina.
        void CheckTier()
        {
            int t = PerfTier.Level;
            // Tier 0 uses 256x384 with 2x antialias, tier 1 uses 224x336 and tier 2 and above use
            // 192x288, both with no extra antialias. All three sizes keep a 2:3 aspect.
            int w = t >= 2 ? 192 : t == 1 ? 224 : 256;
            int h = t >= 2 ? 288 : t == 1 ? 336 : 384;
            int a = t >= 2 ? 1 : t == 1 ? 1 : 2;
            // Returns early when the tier is unchanged. Otherwise every existing texture is
            // discarded because its size no longer matches.
            if (w == rtW && h == rtH && a == rtAA) return;
            rtW = w; rtH = h; rtAA = a;
            for (int i = 0; i < MaxSlots; i++)
            {
                Slot s = slots[i];
                // The slot keeps its model. Tick takes a fresh texture of the new size and
                // re-renders it.
                if (s != null && s.rt != null) { DestroyRT(s.rt); s.rt = null; s.rendered = false; }
            }
            for (int i = 0; i < pool.Count; i++) DestroyRT(pool[i]);
            pool.Clear();
        }

        RenderTexture TakeRT()
        {
            // Pops from the end, destroying destroyed or wrongly sized entries until one matches
            // or the pool runs empty.
            while (pool.Count > 0)
            {
                RenderTexture r = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                if (r != null && r.width == rtW && r.height == rtH && r.antiAliasing == rtAA) return r;
                DestroyRT(r);
            }
            // Includes a 16-bit depth buffer so the model's faces sort correctly.
            var nr = new RenderTexture(rtW, rtH, 16) { name = "HallStageRT", antiAliasing = rtAA };
            nr.filterMode = FilterMode.Bilinear;
            nr.wrapMode = TextureWrapMode.Clamp;
            return nr;
        }

        void GiveRT(RenderTexture r)
        {
            if (r == null) return;
            // Keeps at most PoolKeep textures of the current size. Extras and mismatched textures
            // are destroyed.
            if (pool.Count < PoolKeep && r.width == rtW && r.height == rtH && r.antiAliasing == rtAA) pool.Add(r);
            else DestroyRT(r);
        }

        static void DestroyRT(RenderTexture r)
        {
            if (r == null) return;
            // Frees the GPU memory right away, before the deferred Destroy.
            r.Release();
            Object.Destroy(r);
        }

        // RenderTexture devolve para a piscina: cartão parado não paga pintura.
        void Release(Slot s)
        {
            if (s.root != null)
            {
                // Deactivating first hides the seat immediately, since Destroy only takes effect
                // at the end of the frame.
                s.root.gameObject.SetActive(false);
                Object.Destroy(s.root.gameObject);
            }
            // Built state goes back to the -2 sentinels, so the next request rebuilds the slot
            // from scratch. Clearing readyKnown stops a reappearing card from celebrating.
            s.root = null; s.turn = null; s.model = null; s.hair = null; s.skirt = null;
            GiveRT(s.rt); s.rt = null;
            s.active = false; s.built = false; s.rendered = false; s.hasWeapon = false; s.lookRef = null;
            s.weapon = -2; s.team = -2; s.golden = false;
            s.readyKnown = false; s.celebStart = -99f; s.emoteStart = -99f;
        }

        // Monta o personagem do cartão, com a arma na mão e o pedestal.
        void Build(Slot s, int index, float now)
        {
            bool armou = s.model != null;
            int antes = s.weapon;
            // The seat is created once per slot. On a rebuild, its old children (the Turn pivot
            // and the pedestal cubes) are removed instead.
            if (s.root == null) s.root = VoxelFactory.Pivot(rig, new Vector3(index * Spacing, 0f, 0f), "HallSeat");
            else
            {
                for (int i = s.root.childCount - 1; i >= 0; i--)
                {
                    Transform ch = s.root.GetChild(i);
                    ch.gameObject.SetActive(false);
                    // Detaching before the deferred Destroy keeps the old children out of the
                    // later searches over the seat, such as the renderer pass in Pedestal.
                    ch.SetParent(null, false);
                    Object.Destroy(ch.gameObject);
                }
            }
            s.model = null; s.turn = null; s.hair = null; s.skirt = null;
            s.rendered = false; s.hasWeapon = false;
            // The requested configuration is recorded before building. A build that fails is
            // therefore not retried every Tick, only after the request changes.
            s.built = true;
            s.lookRef = s.look;
            s.weapon = s.wWeapon;
            s.golden = s.wGolden;
            s.team = s.wTeam;
            // The rim light colour is the tint moved 30% toward white.
            s.rim = Color.Lerp(s.tint, Color.white, 0.3f);

            // The seat stays empty with model null, and Tick skips it.
            if (s.look == null) return;           // sem aparência: nada a montar

            Transform turn = VoxelFactory.Pivot(s.root, Vector3.zero, "Turn");
            try
            {
                // An incomplete model throws. The catch below removes the pivot and leaves the
                // slot without a model.
                var m = VoxelFactory.BuildCharacter(turn, s.look, s.tint);
                if (m == null || m.root == null || m.hips == null || m.torso == null || m.head == null
                    || m.armL == null || m.armR == null || m.legL == null || m.legR == null)
                    throw new System.Exception("modelo incompleto");

                // Extremos do modelo em Y, relativos ao chão do slot.
                float floor = s.root.position.y;
                // Fallback height range of 0..2.1 when no renderer gives bounds.
                float minY = 0f, maxY = 2.1f;
                Renderer[] rs = m.renderers;
                bool any = false;
                Bounds b = new Bounds();
                if (rs != null)
                    for (int i = 0; i < rs.Length; i++)
                    {
                        if (rs[i] == null) continue;
                        // The first valid renderer seeds the bounds. A default Bounds sits at the
                        // world origin and would stretch the box all the way there.
                        if (!any) { b = rs[i].bounds; any = true; }
                        else b.Encapsulate(rs[i].bounds);
                    }
                if (any)
                {
                    // Bounds are stored relative to the seat's world height, so minY is where the
                    // feet stand on the seat.
                    minY = b.min.y - floor;
                    maxY = b.max.y - floor;
                }

                // Without a weaponSocket, a requested weapon is ignored and the model takes the
                // unarmed pose.
                bool armed = s.weapon >= 0 && m.weaponSocket != null;
                if (armed)
                {
                    Weapon w = WeaponRegistry.Create(s.weapon);
                    // HallLook.BuildWeapon is tried first. When it returns false, the weapon
                    // builds its own model and, if the model has a left socket, its off-hand
                    // piece.
                    if (!HallLook.BuildWeapon(s.look, w, s.weapon, m.weaponSocket, m.weaponSocketL, s.golden))
                    {
                        w.BuildModel(m.weaponSocket, s.golden);
                        if (m.weaponSocketL != null) w.BuildOffhand(m.weaponSocketL, s.golden);
                    }
                    // Refreshes the model's renderer list so the weapon is included.
                    m.CollectRenderers();    // incorpora a arma
                }

                // Runs after the weapon is attached, so weapon components are stripped too.
                Strip(turn, m);

                s.hair = Child(m.head, "HairSway");
                s.skirt = Child(m.hips, "Skirt");
                // Base rotations are captured here so Pose can add its sway on top of them instead
                // of replacing them.
                if (s.hair != null) s.hairBase = s.hair.localRotation;
                if (s.skirt != null) s.skirtBase = s.skirt.localRotation;
                s.model = m;
                s.turn = turn;
                s.hasWeapon = armed;

                // Height has a floor of 0.6 and is measured against 2.1. A 2.1-tall model gives
                // size 1.
                float height = Mathf.Max(0.6f, maxY - minY);
                s.size = height / 2.1f;
                // Example with a height of 2.1: slotH is 2.1 * 1.06 / 0.8 = 2.78, lookY is minY +
                // 1.06, and camDist is 1.39 / tan(14°), about 5.58.
                float slotH = height * 1.06f / FlourishDur;             // altura do quadro, com folga
                s.lookY = minY + 0.38f * slotH;
                s.camDist = slotH * 0.5f / Mathf.Tan(Fov * Mathf.Deg2Rad * 0.5f);

                // The pedestal is placed at the model's lowest point and scaled by its size.
                Pedestal(s.root, minY, s.size, s.tint);

                // Troca de arma: uma floreada com a arma nova.
                if (armou && armed && antes != s.weapon)
                {
                    // The flourish only plays when an existing model is rebuilt, armed, with a
                    // different weapon. A first build, or a change of look or team with the same
                    // weapon, does not trigger it.
                    s.emoteStart = now;
                    s.emoteKind = 0;
                }
                else s.emoteStart = -99f;
                // The first random emote comes 3 to 8 s after a build.
                s.nextEmote = now + Random.Range(3f, 8f);

                // Posing once right away means the model is never seen in its rest pose.
                Pose(s, now);
            }
            catch (System.Exception e)
            {
                // The slot keeps its recorded configuration, so no rebuild is attempted until the
                // request changes.
                Debug.LogWarning("[Salão] personagem 3D do cartão: " + e.Message);
                turn.gameObject.SetActive(false);
                turn.SetParent(null, false);
                Object.Destroy(turn.gameObject);
                s.model = null; s.turn = null; s.hair = null; s.skirt = null; s.hasWeapon = false;
            }
        }

        /// <summary>
        /// Searches direct children only and returns the first name match.
        /// </summary>
        static Transform Child(Transform t, string name)
        {
            if (t == null) return null;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).name == name) return t.GetChild(i);
            return null;
        }

        // Desliga os comportamentos do modelo (menos FaceAnimator e Spinner), as auras
        // MythicAura fora da arma, partículas, luzes e sombras.
        static void Strip(Transform turn, CharacterModel m)
        {
            // The search includes inactive objects. A MythicAura stays only on the Turn pivot, the
            // model root or inside a weapon socket. Any other aura object is deactivated outright.
            foreach (var b in turn.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b == null) continue;
                if (b.GetType().Name == "MythicAura" && b.transform != turn && b.transform != m.root
                    && (m.weaponSocket == null || !b.transform.IsChildOf(m.weaponSocket))
                    && (m.weaponSocketL == null || !b.transform.IsChildOf(m.weaponSocketL)))
                {
                    b.gameObject.SetActive(false);
                    continue;
                }
                // Every other behaviour, whether in the model or in the weapon, is switched off,
                // except FaceAnimator and Spinner.
                b.enabled = (object)b is FaceAnimator || (object)b is Spinner;
            }
            // Particle systems are deactivated and the model's own lights disabled, so the rig's
            // three lights are the only lighting.
            foreach (var ps in turn.GetComponentsInChildren<ParticleSystem>(true)) ps.gameObject.SetActive(false);
            foreach (var l in turn.GetComponentsInChildren<Light>(true)) l.enabled = false;
            foreach (var r in turn.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
        }

        // Pedestal sob o personagem, preso ao root do slot: não gira com o modelo.
        static void Pedestal(Transform root, float floor, float k, Color tint)
        {
            // Three cubes are built. A dark slab has its top flush with the floor (k = 1: centre
            // at -0.06, height 0.12). A thin plate tinted 35% toward the team colour sits just
            // above the floor. A wider glow plate sits below the slab, spanning -0.14 to -0.11.
            Color dark = new Color(0.16f, 0.15f, 0.22f);
            VoxelFactory.Cube(root, new Vector3(0f, floor - 0.06f * k, 0f),
                new Vector3(1.1f, 0.12f, 1.1f) * k, dark, false, false, false, "Pedestal");
            VoxelFactory.Cube(root, new Vector3(0f, floor + 0.002f, 0f),
                new Vector3(0.86f, 0.006f, 0.86f) * k, Color.Lerp(dark, tint, 0.35f), true, false, false, "PedestalTop");
            VoxelFactory.Cube(root, new Vector3(0f, floor - 0.125f * k, 0f),
                new Vector3(1.2f, 0.03f, 1.2f) * k, Color.Lerp(tint, Color.white, 0.15f), true, false, false, "PedestalGlow");
            // The search from the seat also reaches the model under Turn, whose renderers Strip
            // has already made shadowless.
            foreach (var r in root.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
        }

        /// <summary>
        /// Smoothstep 3x^2 - 2x^3 on 0..1. For example, 0.25 maps to 0.156 and 0.5 maps to 0.5.
        /// </summary>
        static float Smooth(float x) { return x * x * (3f - 2f * x); }

        // Pose ociosa, floreadas, celebração e virada lenta do modelo.
        void Pose(Slot s, float now)
        {
            CharacterModel m = s.model;
            if (m == null || s.turn == null) return;

            // The per-slot seed shifts every oscillation, so side-by-side cards never move in
            // step.
            float t = now + s.seed;

            // Breathing with a period of about 2.86 s, plus slower sway and side-to-side waves.
            float ph = Mathf.Sin(t * 2.2f);
            float sway = Mathf.Sin(t * 0.6f);
            float aside = Mathf.Sin(t * 0.83f + 1.3f);

            // Floreada esporádica espaçada (uns 10s).
            if (now >= s.nextEmote)
            {
                // nextEmote advances even when the emote is skipped because a celebration happened
                // within the last 2 s.
                s.nextEmote = now + Random.Range(7f, 13f);
                // An armed card flourishes its weapon 75% of the time and waves otherwise. An
                // unarmed card always waves.
                if (now - s.celebStart > 2f) { s.emoteStart = now; s.emoteKind = s.hasWeapon && Random.value < 0.75f ? 0 : 1; }
            }

            Quaternion armR, armL, legL, legR, head;
            if (s.hasWeapon)
            {
                armR = Quaternion.Euler(-55f + ph * 3f, -25f, 15f);
                armL = Quaternion.Euler(-35f + ph * 2f, 20f, -20f);
                head = Quaternion.Euler(4f + ph * 2f, -10f + sway * 4f, aside * 1.5f);
                legL = Quaternion.Euler(-18f, 0f, -5f);
                legR = Quaternion.Euler(14f, 0f, 5f);
            }
            else
            {
                float sw = Mathf.Sin(t * 0.9f) * 3f;
                armR = Quaternion.Euler(ph * 2f + sw, 0f, 7f + ph * 1.5f);
                armL = Quaternion.Euler(-ph * 2f - sw, 0f, -7f - ph * 1.5f);
                head = Quaternion.Euler(2f + ph * 1.5f, sway * 5f, aside * 2f);
                legL = Quaternion.Euler(0f, 0f, -3f);
                legR = Quaternion.Euler(0f, 0f, 3f);
            }

            // Olhar da cabeça: balanço lento.
            Quaternion headLook = Quaternion.Euler(-4f + Mathf.Sin(t * 0.7f) * 3f, Mathf.Sin(t * 0.5f) * 9f, Mathf.Sin(t * 0.37f) * 2.5f);

            // The yaw drifts 16 degrees either side of 200.
            float turnY = 200f + Mathf.Sin(t * 0.21f) * 16f;
            float lift = 0f;
            float hipsY = m.hipsY + ph * 0.015f;

            // With the -99 sentinel, the elapsed time is far past every duration, so no emote
            // plays.
            float floreio = now - s.emoteStart;
            if (s.emoteKind == 0 && floreio >= 0f && floreio < FlourishDur)
            {
                float u = floreio / FlourishDur;
                // The envelope rises over the first 1/7 and falls over the last 1/4 of the
                // flourish. At u = 0.5 it is 1, and at u = 0.9 it is min(6.3, 0.4) = 0.4.
                float k = Mathf.Clamp01(Mathf.Min(u * 7f, (1f - u) * 4f));
                // The arm swing finishes early, reaching sk = 1 at u ≈ 0.42, while the envelope
                // still holds the arm raised.
                float sk = Smooth(Mathf.Clamp01(u * 2.4f));
                armR = Quaternion.Slerp(armR, Quaternion.Euler(Mathf.Lerp(-160f, -60f, sk), Mathf.Lerp(60f, -70f, sk), 0f), k);
                head = Quaternion.Slerp(head, Quaternion.Euler(10f, Mathf.Lerp(Spacing, -30f, sk), 0f), k);
                // Adds up to 25 degrees of yaw at the midpoint of the flourish.
                turnY += Mathf.Sin(u * Mathf.PI) * 25f;
            }
            else if (s.emoteKind == 1 && floreio >= 0f && floreio < WaveDur)
            {
                float u = floreio / WaveDur;
                float k = Mathf.Clamp01(Mathf.Min(u * 6f, (1f - u) * 5f));
                // The raised arm shakes through sin(13 * elapsed), about a 0.48 s cycle.
                armR = Quaternion.Slerp(armR, Quaternion.Euler(-15f, 0f, 150f + Mathf.Sin(floreio * 13f) * 16f), k);
                headLook = Quaternion.Slerp(headLook, Quaternion.Euler(-6f, 0f, -8f), k);
                turnY = Mathf.Lerp(turnY, 185f, k);
            }

            float cel = now - s.celebStart;
            if (cel >= 0f && cel < CelebDur)
            {
                float u = cel / CelebDur;
                // The celebration blends in very fast (1/10 of its length) and out over the last
                // quarter.
                float k = Mathf.Clamp01(Mathf.Min(u * 10f, (1f - u) * 4f));
                if (u < 0.5f)
                {
                    float w = u / 0.5f;
                    // A parabola in w peaks at w = 0.5. With size 1, the hop reaches 0.3 units at
                    // about 0.29 s.
                    lift = 4f * w * (1f - w) * 0.3f * s.size;
                    armR = Quaternion.Slerp(armR, Quaternion.Euler(-10f, 0f, 155f), k);
                    armL = Quaternion.Slerp(armL, Quaternion.Euler(-10f, 0f, -155f), k);
                    legL = Quaternion.Slerp(legL, Quaternion.Euler(-35f, 0f, -6f), k);
                    legR = Quaternion.Slerp(legR, Quaternion.Euler(25f, 0f, 6f), k);
                    headLook = Quaternion.Slerp(headLook, Quaternion.Euler(-12f, 0f, 0f), k);
                }
                else
                {
                    // In the second half, the hips dip 0.05 at u = 0.5 and recover by u = 0.62.
                    float v = Mathf.Clamp01((u - 0.5f) / 0.12f);
                    hipsY -= (1f - v) * 0.05f;     // volta aos poucos: o Idle retoma sem salto
                    armR = Quaternion.Slerp(armR, Quaternion.Euler(-165f, -10f, 12f), k);
                    armL = Quaternion.Slerp(armL, Quaternion.Euler(-10f, 0f, -35f), k);
                    head = Quaternion.Slerp(head, Quaternion.Euler(-4f, 8f, 0f), k);
                    headLook = Quaternion.Slerp(headLook, Quaternion.Euler(-8f, 0f, 4f), k);
                }
                // The celebration pulls the yaw toward 180, facing the camera.
                turnY = Mathf.Lerp(turnY, 180f, k);
            }

            m.hips.localPosition = new Vector3(sway * 0.012f, hipsY, 0f);
            // The torso takes the rotation computed in head, and the head bone takes headLook.
            m.torso.localRotation = head;
            m.armR.localRotation = armR;
            m.armL.localRotation = armL;
            m.legL.localRotation = legL;
            m.legR.localRotation = legR;
            m.head.localRotation = headLook;

            // Balanço de cabelo e saia sobre a rotação base.
            if (s.hair != null)
                s.hair.localRotation = s.hairBase * Quaternion.Euler(Mathf.Sin(t * 1.7f) * 3f + ph * 1.5f + lift * 25f, 0f, Mathf.Sin(t * 1.1f) * 2.5f);
            // Lift also flares hair and skirt. At a lift of 0.3, the hair tilts an extra 7.5
            // degrees.
            if (s.skirt != null)
                s.skirt.localRotation = s.skirtBase * Quaternion.Euler(Mathf.Sin(t * 1.3f) * 2f + lift * 20f, 0f, Mathf.Sin(t * 0.9f) * 1.5f);
            // Lenço, quando o modelo tem um: avanço e recuo suaves.
            if (m.scarf != null) m.scarf.localRotation = Quaternion.Euler(-20f + Mathf.Sin(t * 5f) * 10f, Mathf.Sin(t * 3f) * 20f, 0f);

            // Virada do modelo (yaw perto de 200) e salto da celebração.
            s.turn.localPosition = new Vector3(0f, lift, 0f);
            // The turn pivot carries both the hop and the yaw, so the pedestal on the seat stays
            // still.
            s.turn.localRotation = Quaternion.Euler(0f, turnY, 0f);
        }

        void Render(Slot s, float now)
        {
            // Posing happens only when a slot renders. Between throttled steps, the model and its
            // texture stay frozen.
            Pose(s, now);

            // The camera aims at lookY above the seat. Raising it by 0.09 * camDist gives a pitch
            // of atan(0.09), about 5 degrees.
            Vector3 b = s.root.position;
            float k = s.size;
            Vector3 look = b + new Vector3(0f, s.lookY, 0f);
            Transform camT = cam.transform;
            camT.position = look + new Vector3(0f, s.camDist * 0.09f, -s.camDist);   // pitch de ~5deg
            camT.LookAt(look);
            // With camDist 5.58 and size 1, near is 1.95 and far is 11.58, enough to bracket the
            // model and its pedestal.
            cam.nearClipPlane = Mathf.Max(0.05f, s.camDist * 0.35f);
            cam.farClipPlane = s.camDist + 4f * k + 2f;

            // Luzes seguem este slot, na escala do modelo.
            key.transform.position = b + new Vector3(-1.6f, 2.4f, -2.2f) * k;
            // Light offsets and ranges scale with the model's size, so small and tall models are
            // lit alike.
            fill.transform.position = b + new Vector3(1.9f, 1f, -1.6f) * k;
            rimL.transform.position = b + new Vector3(0.4f, 2.2f, 1.8f) * k;
            key.range = 8f * k;
            fill.range = 7f * k;
            rimL.range = 6f * k;
            rimL.color = s.rim;

            // The shared camera is retargeted for each render. With a 2:3 texture the aspect is
            // about 0.667.
            cam.targetTexture = s.rt;
            cam.aspect = (float)s.rt.width / s.rt.height;
            try
            {
                cam.Render();   // render explícito: a câmera fica desativada
                // rendered stays false if Render throws, so the next Tick retries regardless of
                // step.
                s.rendered = true;
            }
            catch (System.Exception e)
            {
                // The exception is only logged, so Tick carries on to the remaining slots.
                Debug.LogWarning("[Salão] palco 3D: " + e.Message);
            }
        }
    }
}
