/*
 * Builds and animates the visual effects of a fighter's supreme poses on top of its
 * CharacterModel. For() puts one component on the model root and returns it on later calls.
 * Callers then drive it with Set(kind, param), which tears down what the previous kind built and
 * builds what the new kind needs, while Update advances the shared clock t every frame and
 * animates whatever currently exists. Kinds 1 to 4 change or ride on the model itself; kinds 5 to
 * 15 go through SetExtra, UpdateExtra and ClearExtra, which record their roots, meshes and
 * camera-facing quads in shared lists so one ClearExtra can remove whichever extra is active.
 * Materials and the sphere mesh are static, built on first use and shared by every instance, and
 * OnDestroy hands back the swapped materials and the original scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // Efeitos visuais das poses supremas de um lutador. O componente é criado sob demanda por For()
    // na raiz do modelo. Os kinds 1..4 mexem no próprio modelo (colosso, lâminas, anéis, lâmina de luz);
    // os kinds 5..15 montam efeitos extras em raízes próprias (SetExtra/UpdateExtra/ClearExtra).
    public class SupremeLook : MonoBehaviour
    {
        /// <summary>
        /// Assigned only inside For(); a SupremeLook added any other way keeps the model reference
        /// null, and Update destroys it on its first frame.
        /// </summary>
        CharacterModel m; Fighter f;

        /// <summary>
        /// kind and param keep the last values given to Set, which returns at once when both match,
        /// so repeating the same call does nothing.
        /// </summary>
        byte kind;
        /// <summary>
        /// A per-kind sub-state: the blade count for kind 2, the length step for kind 4, and a
        /// phase or trigger for several extras.
        /// </summary>
        byte param;
        /// <summary>
        /// Runs from 0 to 1 while kind is 1 and back to 0 afterwards; Update turns it into the
        /// model's scale, so the shrink continues after the kind has changed.
        /// </summary>
        float scaleK;
        /// <summary>
        /// Summed from Time.deltaTime in Update; every sine, spin and pulse in this class reads it,
        /// so all effects on one fighter share the same phase.
        /// </summary>
        float t;
        /// <summary>
        /// Multiplier applied to the captured base scale when scaleK is 1, so the colossus stands
        /// three times its normal size.
        /// </summary>
        public const float ColossusScale = 3f;

        // ---------------- Colosso Primordial ----------------
        Vector3 baseScale = Vector3.one;
        /// <summary>
        /// Set the first frame scaling starts so baseScale is read once from the unscaled root;
        /// without it every later frame would take the already enlarged scale as the base and the
        /// model would keep growing.
        /// </summary>
        bool    baseTaken;

        /// <summary>
        /// rocked and rockedOld are parallel lists: entry i of rockedOld is the sharedMaterials
        /// array that renderer i had before it turned to stone.
        /// </summary>
        readonly List<Renderer> rocked = new List<Renderer>();
        readonly List<Material[]> rockedOld = new List<Material[]>();
        /// <summary>
        /// Shared by every instance; RockMats rebuilds the array when its first material has been
        /// destroyed.
        /// </summary>
        static Material[] rockMats;
        /// <summary>
        /// Stone pivots attached to limbs while the colossus is active, capped at 26 by
        /// UpdateColossus.
        /// </summary>
        readonly List<Transform> rocks = new List<Transform>();
        /// <summary>
        /// Countdown to the next attached stone; one spawns each time it reaches zero.
        /// </summary>
        float rockSpawnT;

        // ---------------- Lâminas Celestiais ----------------
        static readonly Color Primal = new Color(1f, .62f, .22f);
        /// <summary>
        /// Blade hilt colour, also used for the guard cube.
        /// </summary>
        static readonly Color Gold = new Color(1f, .9f, .55f);
        /// <summary>
        /// Parent of the orbiting blades under the model root; it exists only while kind 2 is
        /// active.
        /// </summary>
        Transform bladeRoot;
        /// <summary>
        /// Parent of the element rings for kind 3; Set destroys it for any other kind.
        /// </summary>
        Transform elemRoot;
        readonly List<Transform> blades  = new List<Transform>();
        /// <summary>
        /// Animated by Update on every frame, whatever the kind; BeginColossus fills it with seven
        /// stones and EndColossus empties it.
        /// </summary>
        readonly List<Transform> orbit   = new List<Transform>();
        /// <summary>
        /// Its length fixes the number of element rings and their yaw spacing: seven rings, 360/7 ≈
        /// 51.4 degrees apart.
        /// </summary>
        static readonly Color[] ElemCols = {
            new Color(1f,.50f,.20f), new Color(.55f,.90f,1f), new Color(.60f,.85f,1f),
            new Color(.55f,1f,.45f), new Color(1f,.92f,.55f), new Color(.62f,.35f,1f), new Color(.60f,1f,.9f)
        };

        // ---------------- Lâmina de luz ----------------
        Transform projRoot;            // "LaminaDeLuz"
        /// <summary>
        /// Holds the two body ribbons of the light blade; unlike projGlow it is not rescaled per
        /// frame.
        /// </summary>
        Transform projShell;
        /// <summary>
        /// Holds the wide outer ribbons; UpdateProjBlade widens and narrows it by up to 12 percent.
        /// </summary>
        Transform projGlow;
        /// <summary>
        /// Current length factor of the light blade, written to projRoot's Z scale; 1 means the
        /// full 4.6 units.
        /// </summary>
        float projK;
        /// <summary>
        /// Every mesh made by Ribbon is added here and destroyed by DissolveProjBlade; BuildCannons
        /// moves its own ribbons out so the light blade cannot destroy them.
        /// </summary>
        readonly List<Mesh> projMeshes = new List<Mesh>();
        /// <summary>
        /// The two outer glow meshes whose vertex colours UpdateProjBlade rewrites every frame.
        /// </summary>
        readonly List<Mesh> projOuter = new List<Mesh>();
        /// <summary>
        /// Each quad made by Glow is listed here so FaceBills can turn it toward the camera;
        /// destroyed entries are pruned as they are found.
        /// </summary>
        readonly List<Transform> bills = new List<Transform>();

        // Meshes criadas pelos efeitos extras, destruídas em ClearExtra.
        readonly List<Mesh> ownMeshes = new List<Mesh>();

        // Raízes dos efeitos extras soltas no mundo, fora da hierarquia do lutador.
        readonly List<Transform> xRoots = new List<Transform>();

        // Raízes dos efeitos extras presas a ossos do lutador.
        readonly List<Transform> bodyRoots = new List<Transform>();

        /// <summary>
        /// ProjBlue and ProjCore are two of the three colours cycled by the bursts in
        /// DissolveProjBlade.
        /// </summary>
        static readonly Color ProjBlue = new Color(.30f, .72f, 1f);
        static readonly Color ProjCore = new Color(.88f, .98f, 1f);

        // Efeito extra ativo: 0 = nenhum, 5..15 = um por kind.
        byte xKind;

        // ---------------- Despertar Elemental ----------------
        static readonly Color AwThunder = new Color(.55f, .9f, 1f);
        /// <summary>
        /// AwFire, AwIce and AwWind are the three element colours used by the ring, rune, sphere
        /// and explosion once the phase reaches 3.
        /// </summary>
        static readonly Color AwFire = new Color(1f, .45f, .15f);
        static readonly Color AwHot = new Color(1f, .83f, .48f);
        static readonly Color AwIce = new Color(.8f, .95f, 1f);
        static readonly Color AwWind = new Color(.72f, 1f, .88f);
        /// <summary>
        /// Ring cubes sit on this radius; the eight white posts sit slightly outside it at 11.9.
        /// </summary>
        public const float AwakeR = 11f;        // raio do círculo de trovões no chão
        /// <summary>
        /// Read by AwakeWant to place the effect this far ahead of the fighter on the ground plane.
        /// </summary>
        public const float AwakeDist = 12.5f;   // à frente do herói
        public const float AwakeHeight = 4.2f;
        /// <summary>
        /// Exponential follow rate: each frame the effect covers 1 − e^(−dt·6) of the remaining
        /// gap, about 9.5 percent at 60 frames per second.
        /// </summary>
        public const float AwakeFollow = 6f;
        /// <summary>
        /// Seconds from the throw in phase 4 until the sphere lands and explodes.
        /// </summary>
        public const float AwakeThrow = 1f;     // duração da queda da esfera até a explosão
        /// <summary>
        /// Fraction of AwakeThrow spent rising: with a throw of 1 second, 0.42 s going up and 0.58
        /// s falling.
        /// </summary>
        const float AwakeRise = .42f;   // a esfera sobe antes de cair
        const float AwakeSkyH = 18f;    // altura de onde ela cai
        Transform awRing;       // borda do círculo de trovões
        Transform awRune;       // runa no chão
        /// <summary>
        /// The tornado layers built when phase 2 starts and destroyed when the phase moves on.
        /// </summary>
        Transform awFunnel;
        Transform awSphere;     // a esfera dos elementos
        Vector3   awPos;        // posição do efeito
        /// <summary>
        /// Sphere position captured when phase 4 starts; the rise interpolates from here toward the
        /// sky point.
        /// </summary>
        Vector3   awThrowFrom;
        float     awGroundT;    // intervalo para recolocar os cubos no chão
        float     awPhaseT;     // tempo desde a última troca de fase
        float     awSphereK;    // crescimento da esfera
        /// <summary>
        /// Ring cubes including the eight white posts; AwakeParam recolours all of them and
        /// SnapToGround keeps them on the terrain.
        /// </summary>
        readonly List<Transform> awRingCubes = new List<Transform>();
        readonly List<Transform> awRuneCubes = new List<Transform>();
        readonly List<Transform> awOrbits    = new List<Transform>();
        readonly List<Transform> awGlows     = new List<Transform>();
        /// <summary>
        /// Starts at 255, a value no phase uses, so the first AwakeParam call recolours even for
        /// phase 0; BuildAwake sets it back to 255 for the same reason.
        /// </summary>
        byte awPhaseNow = 255;
        Transform awBoom;       // a explosão da esfera: uma onda que se expande e some
        /// <summary>
        /// Seconds since the explosion was built; UpdateBoom derives its size and fade from it.
        /// </summary>
        float     awBoomT;
        /// <summary>
        /// Parallel to awBoomCols: mesh i is faded from colour i by scaling that colour's alpha.
        /// </summary>
        readonly List<Mesh>  awBoomMeshes = new List<Mesh>();
        readonly List<Color> awBoomCols   = new List<Color>();

        // ---------------- Martelo de Trovão ----------------
        public const float TitanFront = 4.5f;   // onde o martelo cai
        /// <summary>
        /// TitanSkyH is the hover height above the target, and TitanFall the time the drop from
        /// there to 1.2 units takes.
        /// </summary>
        public const float TitanSkyH = 16f;     // a que altura ele começa
        public const float TitanFall = .32f;    // duração da queda
        /// <summary>
        /// The hammer's world root, created in phase 1 and destroyed with the other roots by
        /// ClearExtra.
        /// </summary>
        Transform ttHammer;
        /// <summary>
        /// Glow on the hand or weapon socket; it exists from BuildTitan onward, before the hammer
        /// appears.
        /// </summary>
        Transform ttHeadGlow;
        /// <summary>
        /// Ground point TitanFront ahead of the fighter, captured once when the hammer is made, so
        /// the hammer does not follow the fighter afterwards.
        /// </summary>
        Vector3   ttTarget;
        /// <summary>
        /// Seconds since phase 2 started; the fall and the sinking afterwards are both read from
        /// it.
        /// </summary>
        float     ttFallT;
        float     ttGrow;     // o martelo nasce (escala 0→1) antes de cair
        /// <summary>
        /// Last phase seen by TitanParam; BuildTitan resets it to 0 so a rebuilt effect reacts to
        /// phase 1 again.
        /// </summary>
        byte      ttPhaseNow;

        /// <summary>
        /// TitanC is the bright electric tone; TitanDeep the darker core of the head and handle.
        /// </summary>
        static readonly Color TitanC = new Color(.55f, .85f, 1f);
        static readonly Color TitanDeep = new Color(.25f, .45f, .85f);

        // ---------------- Asas ----------------
        static readonly Color WingC = new Color(.55f, 1f, .6f);
        /// <summary>
        /// WingGold colours the spine bar of the default wings.
        /// </summary>
        static readonly Color WingGold = new Color(1f, .95f, .6f);
        /// <summary>
        /// Colour of the motes dropped by the wings; BuildWings sets it to the main colour and
        /// BuildSanctuary overrides it afterwards.
        /// </summary>
        Color wingMote = WingC;
        /// <summary>
        /// Scale the wing pivots ease toward in UpdateWings; BuildWings sets it per caller (1.25
        /// for kind 7, 1.45 for the sanctuary).
        /// </summary>
        float wingScale = 1.25f;
        /// <summary>
        /// Two pivots, left first and right second; UpdateWings derives the side from the index, so
        /// this order must stay.
        /// </summary>
        readonly List<Transform> wings = new List<Transform>();

        // ---------------- Olho da Morte ----------------
        Transform deRing;
        /// <summary>
        /// Red glow on the head, pulsed and shedding motes in UpdateDeadEye.
        /// </summary>
        Transform deEye;
        /// <summary>
        /// One glow per weapon socket present, pulsed with a per-index phase offset.
        /// </summary>
        readonly List<Transform> deGuns = new List<Transform>();
        /// <summary>
        /// DeadRed marks the eye and the four aiming ticks; DeadGold the gun glows and the ring
        /// marks.
        /// </summary>
        static readonly Color DeadRed = new Color(1f, .18f, .12f);
        static readonly Color DeadGold = new Color(1f, .82f, .35f);

        // ---------------- Flecha Divina ----------------
        readonly List<Transform> cannons = new List<Transform>();   // uma por arma do socket
        /// <summary>
        /// Parallel to cannons: the rotating "wind" child built under each arrow.
        /// </summary>
        readonly List<Transform> cnWinds = new List<Transform>();   // uma por arma
        byte cnPhase;               // 0 carregando · 1 disparando
        /// <summary>
        /// Accumulated Z angle in degrees for the wind children: 420 per second while charging and
        /// 900 while firing.
        /// </summary>
        float cnSpin;
        /// <summary>
        /// CannonC is the pale shell colour and CannonDeep the outer glow and wind tint.
        /// </summary>
        static readonly Color CannonC = new Color(1f, .92f, .62f);
        static readonly Color CannonDeep = new Color(.55f, 1f, .88f);

        // ---------------- Dragão Espiritual ----------------
        public const float DragonDash = 34f;      // distância do avanço
        /// <summary>
        /// Seconds the dash takes to cover DragonDash; after that the head keeps moving at 8 units
        /// per second.
        /// </summary>
        public const float DragonDashTime = .85f; // duração do avanço
        /// <summary>
        /// Size multiplier reached during the dash, also used to space the segments along the path.
        /// </summary>
        const float DragonDashScale = 4.4f;
        /// <summary>
        /// Segment count; index 0 is the head, and the body tapers from index 1 to the last.
        /// </summary>
        const int DragonSegs = 26;
        /// <summary>
        /// DragonC is the body, DragonCore the pale underside, horns and whiskers, DragonFin the
        /// fins and mouth.
        /// </summary>
        static readonly Color DragonC = new Color(1f, .68f, .22f);
        static readonly Color DragonCore = new Color(1f, .95f, .7f);
        static readonly Color DragonFin = new Color(1f, .42f, .12f);
        /// <summary>
        /// World root holding every segment; segments are placed in world space each frame.
        /// </summary>
        Transform drRoot;
        readonly List<Transform> drSegs = new List<Transform>();
        /// <summary>
        /// Start point and flat direction of the dash, both captured once in DragonParam.
        /// </summary>
        Vector3 drStart, drDir;
        /// <summary>
        /// Seconds since the dash began; the path distance, scale ramp and fade are all derived
        /// from it.
        /// </summary>
        float drDashT;
        /// <summary>
        /// Becomes true on the first param 1 and only BuildDragon sets it back to false, so later
        /// params do not return the dragon to its spiral.
        /// </summary>
        bool drDashing;

        // ---------------- Asas do Arcanjo ----------------
        static readonly Color HolyC = new Color(1f, .9f, .55f);
        /// <summary>
        /// HolyWhite fills alternate feathers and the falling motes; HolyC the spines, tips, halo
        /// and glows.
        /// </summary>
        static readonly Color HolyWhite = new Color(1f, .98f, .9f);
        readonly List<Transform> agWings = new List<Transform>();   // três pares, escalonadas
        /// <summary>
        /// Rotating ring above the head, made only when the model has a head.
        /// </summary>
        Transform agHalo;
        /// <summary>
        /// Body root of the soft light around the fighter.
        /// </summary>
        Transform agAura;

        // ---------------- Santuário ----------------
        static readonly Color SanctC = new Color(.55f, 1f, .7f);
        /// <summary>
        /// SanctC tints the glows and ground motes; SanctGold the wing spines and most halo cubes.
        /// </summary>
        static readonly Color SanctGold = new Color(1f, .93f, .6f);
        /// <summary>
        /// Halo ring spun by UpdateSanctuary, made only when the model has a head.
        /// </summary>
        Transform scHalo;

        // ---------------- Show Lendário ----------------
        static readonly Color[] StageCols = {
            new Color(1f, .55f, .85f), new Color(.6f, .75f, 1f), new Color(1f, .85f, .35f), new Color(.55f, 1f, .7f)
        };
        /// <summary>
        /// World root of the equaliser, moved to the fighter's feet every frame.
        /// </summary>
        Transform stRoot;
        /// <summary>
        /// The 20 bar pivots; UpdateStage sets each one's Y scale.
        /// </summary>
        readonly List<Transform> stBars = new List<Transform>();

        // ---------------- Furacão de Lâminas ----------------
        static readonly Color StormC = new Color(.4f, .95f, 1f);
        /// <summary>
        /// StormC tints the glows, chakram teeth and trails; StormW the tornado cubes and motes.
        /// </summary>
        static readonly Color StormW = new Color(.78f, 1f, .95f);
        public const float ChakramReach = 12f;  // alcance dos chakrams
        public const float ChakramOut = .45f;   // tempo para chegar lá
        public const float ChakramBack = .5f;   // tempo para voltar
        /// <summary>
        /// World root that copies the fighter's position every frame but keeps identity rotation.
        /// </summary>
        Transform bsRoot;
        Transform bsFunnel;     // o tornado: camadas de cubos que sobem e giram
        /// <summary>
        /// Six chakram rings, each with its own glow and trail.
        /// </summary>
        readonly List<Transform> bsRings = new List<Transform>();
        /// <summary>
        /// Turns true on the first param 1 and stays true until ClearExtra; from then on the
        /// tornado shrinks and the chakrams fly out.
        /// </summary>
        bool bsScatter;
        float bsT;              // tempo desde o lançamento dos chakrams
        /// <summary>
        /// Facing yaw in degrees at launch; each chakram flies along this yaw plus 60 degrees per
        /// index.
        /// </summary>
        float bsYaw;
        /// <summary>
        /// Launch point 1.2 above the fighter, captured once; the outward flight starts here.
        /// </summary>
        Vector3 bsFrom;

        // ---------------- Dragoon ----------------
        readonly List<SpectralWing> dgWings = new List<SpectralWing>();
        /// <summary>
        /// Tail pivots, each the child of the one before, so rotating one bends every segment after
        /// it.
        /// </summary>
        readonly List<Transform> dgTail = new List<Transform>();
        /// <summary>
        /// Roots of the horns, arm scales, wings, tail and aura, scaled together by UpdateDragoon.
        /// </summary>
        readonly List<Transform> dgParts = new List<Transform>();
        /// <summary>
        /// Current amount of the dragoon look, 0 to 1, eased toward dgWant.
        /// </summary>
        float dgK;
        /// <summary>
        /// Target amount: 1 to show the parts, 0 to retract them.
        /// </summary>
        float dgWant = 1f;

        /// <summary>
        /// Returns null when the fighter, its model or the model root is missing; otherwise the
        /// component already on the root, or a new one wired to this fighter. An existing component
        /// keeps the fighter and model it was created with.
        /// </summary>
        public static SupremeLook For(Fighter f)
        {
            if (f == null || f.model == null || f.model.root == null) return null;
            SupremeLook l = f.model.root.GetComponent<SupremeLook>();
            if (l == null)
            {
                l = f.model.root.gameObject.AddComponent<SupremeLook>();
                l.m = f.model;
                l.f = f;
            }
            return l;
        }

        /// <summary>
        /// Switches the look, running each teardown only on the transition that needs it; moving
        /// between kinds 2 and 3 skips ClearBlades and instead relies on the kind 3 branch clearing
        /// blades and the else branch clearing rings.
        /// </summary>
        public void Set(byte k, byte p)
        {
            // Nothing changed; returning here keeps repeated calls from rebuilding objects or
            // replaying exit effects.
            if (k == kind && p == param) return;
            byte was = kind;
            kind = k;
            param = p;

            // Colossus teardown before setup, so a change from 1 to 1 never reaches here and a
            // change away from 1 restores materials before any other kind builds.
            if (was == 1 && k != 1) EndColossus();
            if (k == 1 && was != 1) BeginColossus();

            // Saiu das lâminas/anéis.
            if ((was == 2 || was == 3) && k != 2 && k != 3) ClearBlades();

            // p is the blade count; a new p with kind 2 still active adds or removes blades at the
            // end of the list without rebuilding the rest.
            if (k == 2) SyncBlades(p);

            // Kind 3 removes any kind 2 blades before building the rings; every other kind removes
            // the rings here, which covers the move from 3 to 2.
            if (k == 3) { ClearBladeObjects(); BuildElements(); }
            else if (elemRoot != null) { Destroy(elemRoot.gameObject); elemRoot = null; }

            // The light blade is built once; later param changes only retarget its length in
            // UpdateProjBlade.
            if (k == 4 && projRoot == null) BuildProjBlade();
            if (k != 4 && projRoot != null) DissolveProjBlade();

            // Runs for every kind, including 1 to 4, where it clears whatever extra was active.
            SetExtra(was, k, p);
        }

        /// <summary>
        /// Material of the ribbons, built once by BladeMat and shared by every instance.
        /// </summary>
        static Material bladeMat;

        /// <summary>
        /// Flattens dir to the ground plane, falls back to world forward when it is nearly zero,
        /// and returns the point AwakeDist ahead at pos's own height. Example: pos (0,2,0) and dir
        /// (3,5,4) flatten to (0.6,0,0.8), giving (7.5, 2, 10).
        /// </summary>
        public static Vector3 AwakeWant(Vector3 pos, Vector3 dir)
        {
            dir.y = 0f;
            if (dir.sqrMagnitude < .001f) dir = Vector3.forward;
            Vector3 p = pos + dir.normalized * AwakeDist;
            p.y = pos.y;
            return p;
        }

        // ========================================================================
        //   Lâmina de luz
        // ========================================================================
        Transform projTip;
        /// <summary>
        /// projTip and projMid carry the two trails, so the trails follow the blade as the hand
        /// swings.
        /// </summary>
        Transform projMid;
        /// <summary>
        /// Radial glow material shared by every Glow quad and every Trail, built once by GlowMat.
        /// </summary>
        static Material glowMat;
        /// <summary>
        /// Sphere mesh taken from a temporary primitive on the first Ball call and reused
        /// afterwards.
        /// </summary>
        static Mesh ballMesh;

        /// <summary>
        /// Builds once and caches a blade-shaped alpha texture on an additive-style material: full
        /// opacity along the centre line, fading toward the edges, tapering to a point over the
        /// last fifth of the length and fading in over the first 8 percent.
        /// </summary>
        static Material BladeMat()
        {
            if (bladeMat) return bladeMat;
            var tex = new Texture2D(32, 64, TextureFormat.RGBA32, true);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Trilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            // Y runs along the blade length (64 texels) and X across its width (32 texels).
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // v spans −1 to 1 across the width, u spans 0 to 1 along the length, both
                    // sampled at texel centres.
                    float v = (x + .5f) / 32f * 2f - 1f;   // [-1,1]
                    float u = (y + .5f) / 64f;
                    // Half-width stays 1 up to u = 0.8, then shrinks linearly to 0 at the tip; at
                    // u = 0.9 it is 0.5, so texels with |v| above 0.5 are transparent.
                    float half = u < .8f ? 1f : Mathf.Max(0f, (1f - u) / .2f);
                    // Alpha falls off from the centre line with power 1.3 and is multiplied by
                    // u/0.08 near the base: at u = 0.04 the whole row is at half strength.
                    float a = half <= .001f ? 0f : Mathf.Pow(Mathf.Clamp01(1f - Mathf.Abs(v) / half), 1.3f) * Mathf.Clamp01(u / .08f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }
            // Passing true recomputes the mip chain, which this texture was created with.
            tex.Apply(true);
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            // Falls back to the built-in Sprites/Default shader when the resource is missing or
            // the platform cannot run it.
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes, so
            // the static cache outlives scene changes.
            bladeMat = new Material(sh) { mainTexture = tex, renderQueue = 3107, hideFlags = HideFlags.HideAndDontSave };
            return bladeMat;
        }

        /// <summary>
        /// Makes a flat quad of length len along +Z and width across X (xPlane) or Y, coloured
        /// baseC at the base and tipC at the tip, and parents it under parent. Two calls with both
        /// planes form a cross that reads as a blade from any angle around its axis. The mesh is
        /// added to projMeshes; callers that own it elsewhere must take it back out, as
        /// BuildCannons does.
        /// </summary>
        Mesh Ribbon(Transform parent, float len, float width, Color baseC, Color tipC, bool xPlane)
        {
            var go = new GameObject("Fita");
            go.transform.SetParent(parent, false);
            var me = new Mesh { name = "LaminaDeLuz" };
            float h = width * .5f;
            me.vertices = xPlane
                ? new[] { new Vector3(-h, 0, 0), new Vector3(h, 0, 0), new Vector3(h, 0, len), new Vector3(-h, 0, len) }
                : new[] { new Vector3(0, -h, 0), new Vector3(0, h, 0), new Vector3(0, h, len), new Vector3(0, -h, len) };
            me.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            // Both windings of the two triangles are listed, so the quad renders from both sides
            // without a two-sided shader.
            me.triangles = new[] { 0, 2, 1, 0, 3, 2, 0, 1, 2, 0, 2, 3 };
            me.colors = new[] { baseC, baseC, tipC, tipC };
            me.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = me;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = BladeMat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            projMeshes.Add(me);
            return me;
        }

        // Sobre a mão do herói; cresce da base para a ponta (a malha não é recriada — escala).
        void BuildProjBlade()
        {
            // Uses the weapon socket when present, otherwise the right hand; with neither,
            // projRoot stays null and the blade is tried again only on a later Set call with kind
            // 4 and a different param.
            var socket = m.weaponSocket != null ? m.weaponSocket : m.handR;
            if (socket == null) return;
            projRoot = new GameObject("LaminaDeLuz").transform;
            projRoot.SetParent(socket, false);
            // Offsets the blade just past the grip so its base starts beyond the hand.
            projRoot.localPosition = new Vector3(0f, 0.005f, 1.05f);
            projRoot.localScale = new Vector3(1f, 1f, 0.01f);   // nasce sem comprimento

            // Must equal ProjLen, which UpdateProjBlade and DissolveProjBlade use to place sparks
            // and bursts along the blade.
            const float len = 4.6f;
            projGlow = new GameObject("Brilho").transform;
            projGlow.SetParent(projRoot, false);
            projShell = new GameObject("Corpo").transform;
            projShell.SetParent(projRoot, false);
            // Cleared before refilling so the list holds only this blade's two outer meshes.
            projOuter.Clear();
            // Each pass builds one plane of the cross: an outer glow kept in projOuter, a body
            // ribbon and a thin bright core.
            foreach (bool xPlane in new[] { true, false })
            {
                // Brilho largo em volta do gume.
                projOuter.Add(Ribbon(projGlow, len + 0.3f, 0.95f, new Color(.55f, .35f, 1f, .50f), new Color(.35f, .9f, 1f, .55f), xPlane));
                // Body and core ribbons are not listed in projOuter, so their colours stay as
                // built.
                Ribbon(projShell, len, 0.40f, new Color(.30f, .65f, 1f, .8f), new Color(.75f, .97f, 1f, .9f), xPlane);
                Ribbon(projShell, len - 0.1f, 0.11f, new Color(.90f, .95f, 1f, 1f), Color.white, xPlane);
            }

            // Rastros na ponta e no meio.
            projTip = new GameObject("Ponta").transform;
            projTip.SetParent(projRoot, false);
            // The tip marker sits at the full ribbon length and the middle marker at 55 percent of
            // it.
            projTip.localPosition = new Vector3(0, 0, len);
            projMid = new GameObject("Meio").transform;
            projMid.SetParent(projRoot, false);
            projMid.localPosition = new Vector3(0, 0, len * .55f);
            // The tip trail is wider and longer-lived than the middle one (0.55 wide for 0.24 s
            // against 0.40 for 0.18 s).
            Trail(projTip, new Color(.8f, .97f, 1f), new Color(.55f, .4f, 1f), .55f, .24f);
            Trail(projMid, new Color(.4f, .85f, 1f), new Color(.35f, .3f, .9f), .40f, .18f);

            // Starts at zero length so UpdateProjBlade grows the blade out from the hand.
            projK = 0f;
        }

        /// <summary>
        /// Blade length in local units before projK scaling; kept equal to the length used in
        /// BuildProjBlade.
        /// </summary>
        const float ProjLen = 4.6f;

        // A lâmina cresce até o tamanho do param, pulsa e solta fagulhas.
        void UpdateProjBlade(float dt)
        {
            // Grows the blade toward the length chosen by param, pulses its thickness, shifts the
            // outer glow colours and scatters sparks along it.
            if (projRoot == null) return;

            // Param 1 gives 1.2, param 2 gives 1.65, and 0 or any other value gives 1.
            float tgt = param == 2 ? 1.65f : param == 1 ? 1.2f : 1f;
            // Faster below full length: 0 to 1 takes about 0.31 s at 3.2 per second, and 1 to 1.65
            // another 0.3 s at 2.2 per second; a lower param shrinks it at the same rates.
            projK = Mathf.MoveTowards(projK, tgt, dt * (projK < 1f ? 3.2f : 2.2f));
            // Two sines at 7 and 19 radians per second give a thickness jitter of at most ±7.5
            // percent.
            float pulse = 1f + Mathf.Sin(t * 7f) * .05f + Mathf.Sin(t * 19f) * .025f;
            // Z carries the length; the 0.01 floor keeps the scale from collapsing to zero, which
            // would also make the spark position below divide by zero.
            projRoot.localScale = new Vector3(pulse, pulse, Mathf.Max(0.01f, projK));

            if (projGlow != null)
                projGlow.localScale = new Vector3(1f + Mathf.Sin(t * 4.5f) * .12f, 1f + Mathf.Sin(t * 4.5f) * .12f, 1f);

            // O brilho externo alterna entre duas cores.
            float sw = Mathf.Sin(t * 2.2f) * .5f + .5f;
            // sw swings 0 to 1, and the tip uses 1 − sw, so base and tip move in opposite colour
            // directions.
            Color baseTop = Color.Lerp(new Color(.55f, .35f, 1f, .5f), new Color(.3f, .6f, 1f, .5f), sw);
            Color tipTop = Color.Lerp(new Color(.35f, .95f, 1f, .6f), new Color(.85f, .6f, 1f, .55f), 1f - sw);
            // Assigning a new colour array each frame is what makes the outer glow shift; the body
            // ribbons keep their built colours.
            foreach (var me in projOuter)
                if (me != null) me.colors = new[] { baseTop, baseTop, tipTop, tipTop };

            // Fagulhas ao longo da lâmina.
            if (UnityEngine.Random.value < dt * 22f)
            {
                // Chance per frame scales with dt, giving about 22 sparks per second; at 60 frames
                // per second each frame has a 0.37 chance.
                float at = UnityEngine.Random.Range(0.2f, ProjLen * projK);
                // Divides by projK because projRoot is stretched on Z: with projK 1.2, a
                // world-length position at 5.52 maps to local 4.6, the tip.
                var p = projRoot.TransformPoint(new Vector3(0f, 0f, at / Mathf.Max(.01f, projK)));
                float pick = UnityEngine.Random.value;
                Color spark = pick < .4f ? new Color(.45f, .9f, 1f) : pick < .7f ? new Color(.7f, .55f, 1f) : Color.white;
                using (NetSync.Local())
                    Fx.Mote(p, UnityEngine.Random.insideUnitSphere * .7f + Vector3.up * .8f,
                        Color.white, spark, UnityEngine.Random.Range(.05f, .1f), .5f, 0f);
            }
        }

        // A lâmina se desfaz em faíscas.
        void DissolveProjBlade()
        {
            // Spreads bursts over eight evenly spaced points from base to tip, then destroys the
            // blade hierarchy and its meshes; nulling every reference afterwards stops Update from
            // driving it and lets a later kind 4 rebuild from scratch.
            if (projRoot == null) return;
            using (NetSync.Local())
            {
                // s from 0 to 7 places points at ProjLen·s/7, so s = 0 is the base and s = 7 the
                // tip; the colour cycles by s mod 3.
                for (int s = 0; s < 8; s++)
                    Fx.Burst(projRoot.TransformPoint(new Vector3(0, 0, ProjLen * s / 7f)),
                        s % 3 == 0 ? new Color(.7f, .55f, 1f) : s % 3 == 1 ? ProjBlue : ProjCore,
                        5, 2.5f, .09f, .6f, -1f, .6f);
            }
            Destroy(projRoot.gameObject);
            // Meshes made with new Mesh are not freed by destroying their GameObject, so each is
            // destroyed here.
            for (int i = 0; i < projMeshes.Count; i++) if (projMeshes[i] != null) Destroy(projMeshes[i]);
            projMeshes.Clear();
            projOuter.Clear();
            projRoot = projShell = projGlow = projTip = projMid = null;
        }

        /// <summary>
        /// Drives everything per frame: removes itself once the model is gone, eases the colossus
        /// scale, calls the per-kind updates, then places the orbiting stones.
        /// </summary>
        void Update()
        {
            // OnDestroy runs after this and clears the extras, so no effect outlives the model.
            if (m == null || m.root == null) { Destroy(this); return; }
            float dt = Time.deltaTime;
            t += dt;

            // Colosso: o modelo cresce até ColossusScale e volta suavemente.
            float tgt = kind == 1 ? 1f : 0f;
            // Runs while kind is 1 or while scaleK is still above zero, so the model eases back
            // down after the colossus ends.
            if (scaleK > 0f || tgt > 0f)
            {
                // Captures the unscaled size once, on the first frame of growth.
                if (!baseTaken) { baseScale = m.root.localScale; baseTaken = true; }
                // Grows at 0.9 per second (about 1.1 s to full size) and shrinks at 1.6 per second
                // (about 0.63 s back).
                scaleK = Mathf.MoveTowards(scaleK, tgt, dt * (tgt > 0f ? .9f : 1.6f));
                // Smoothstep of scaleK: at scaleK 0.5, e is 0.5 and the model is twice its base
                // size; at 0.25, e is about 0.16.
                float e = scaleK * scaleK * (3f - 2f * scaleK);
                m.root.localScale = baseScale * Mathf.Lerp(1f, ColossusScale, e);
                // Writes the exact base scale on the last frame and allows a new capture next
                // time, so no rounding from the interpolation remains.
                if (scaleK <= 0f && tgt <= 0f) { m.root.localScale = baseScale; baseTaken = false; }
            }

            // Each update runs only while its objects exist, so an update never runs on a
            // destroyed effect.
            if (kind == 1) UpdateColossus(dt);
            if (bladeRoot != null) UpdateBlades();
            if (elemRoot != null) UpdateElements();
            if (projRoot != null) UpdateProjBlade(dt);
            UpdateExtra(dt);

            // Reverse loop so destroyed entries can be removed in place; each stone gets its own
            // speed and phase from its index.
            for (int i = orbit.Count - 1; i >= 0; i--)
            {
                var r = orbit[i];
                if (r == null) { orbit.RemoveAt(i); continue; }
                // Speed cycles through 0.9, 1.15 and 1.4 radians per second by i mod 3, and i·1.3
                // staggers the start angles.
                float a = t * (0.9f + (i % 3) * 0.25f) + i * 1.3f;
                // Radius 0.9 around the root, height 0.7 plus a 0.25 bob plus a 0.2 step by i mod
                // 4, so the seven stones spread over four heights.
                r.localPosition = new Vector3(Mathf.Cos(a) * 0.9f, 0.7f + Mathf.Sin(t * 1.4f + i) * 0.25f + (i % 4) * 0.2f, Mathf.Sin(a) * 0.9f);
                r.localRotation = Quaternion.Euler(t * 60f + i * 30f, t * 90f, 0f);
            }
        }

        // ========================================================================
        //   Colosso Primordial
        // ========================================================================
        static Material[] RockMats()
        {
            // The Unity bool check on the first material is false once it has been destroyed,
            // which forces a rebuild of all four.
            if (rockMats != null && rockMats[0]) return rockMats;
            rockMats = new[]
            {
                VoxelFactory.Lit(new Color(.42f, .38f, .34f)),
                VoxelFactory.Lit(new Color(.50f, .46f, .40f)),
                VoxelFactory.Lit(new Color(.34f, .31f, .29f)),
                VoxelFactory.Lit(new Color(.58f, .53f, .46f)),
            };
            return rockMats;
        }

        /// <summary>
        /// Turns eligible body renderers to stone by swapping their shared material arrays, saving
        /// the originals for EndColossus, then adds seven orbiting stones.
        /// </summary>
        void BeginColossus()
        {
            // Zero makes UpdateColossus attach the first limb stone on its next call.
            rockSpawnT = 0f;
            var mats = RockMats();
            rocked.Clear();
            rockedOld.Clear();
            // Counts converted renderers so the rock shade rotates from one renderer to the next.
            int n = 0;

            // O corpo vira pedra; armas, olhos, malhas texturizadas e cores muito claras ficam de fora.
            foreach (var r in m.root.GetComponentsInChildren<Renderer>())
            {
                // Skipped when already destroyed.
                if (r == null) continue;
                // Particle, trail and line renderers are effects rather than body parts and keep
                // their look.
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                // Anything under either weapon socket keeps its material.
                if (m.weaponSocket != null && r.transform.IsChildOf(m.weaponSocket)) continue;
                if (m.weaponSocketL != null && r.transform.IsChildOf(m.weaponSocketL)) continue;
                // Lower-cased once so the name test matches any capitalisation.
                var nm = r.name.ToLowerInvariant();
                if (nm.Contains("eye") || nm.Contains("olho") || nm.Contains("pupil")) continue;
                var mf = r.GetComponent<MeshFilter>();
                var mat = r.sharedMaterial;
                // só malha de caixa (VoxelFactory) sem textura vira pedra
                if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount < 8) continue;
                // A material with a texture assigned to _MainTex stays as it is.
                if (mat != null && mat.HasProperty("_MainTex") && mat.mainTexture != null) continue;
                // Very bright, light colours stay: pure white (1,1,1) has a maximum of 1 and a
                // weighted sum of 1, so it is skipped, while a saturated red (1,0,0) has a
                // weighted sum of only 0.3 and turns to stone.
                if (mat != null && mat.HasProperty("_Color"))
                {
                    var col = mat.color;
                    if (Mathf.Max(col.r, Mathf.Max(col.g, col.b)) > .85f &&
                        (col.r * .3f + col.g * .59f + col.b * .11f) > .55f) continue;
                }

                // Index i of rockedOld lines up with index i of rocked, the pairing EndColossus
                // and OnDestroy rely on.
                var old = r.sharedMaterials;
                rocked.Add(r);
                rockedOld.Add(old);
                var mats2 = new Material[old.Length];
                // Each slot takes mats[(n + j) mod 4], so neighbouring renderers and sub-meshes
                // get different shades; with n = 5 and two slots, they get mats[1] and mats[2].
                for (int j = 0; j < old.Length; j++) mats2[j] = mats[(n + j) % mats.Length];
                r.sharedMaterials = mats2;
                n++;
            }

            // pedras em órbita
            for (int i = 0; i < 7; i++)
            {
                // Every third stone (0, 3, 6) takes the Primal colour and differs from the grey
                // ones in the first boolean passed to VoxelFactory.Cube; each is added to orbit.
                GameObject r = VoxelFactory.Cube(m.root, Vector3.zero,
                    Vector3.one * UnityEngine.Random.Range(0.12f, 0.22f), i % 3 == 0 ? Primal : new Color(0.48f, 0.44f, 0.4f),
                    i % 3 == 0, false, false, "PedraOrbita");
                orbit.Add(r.transform);
            }
        }

        /// <summary>
        /// Attaches one stone every 0.06 s until 26 exist, so the body is fully covered after about
        /// 1.56 s.
        /// </summary>
        void UpdateColossus(float dt)
        {
            rockSpawnT -= dt;
            // Past the cap, the timer keeps counting down but nothing more is spawned.
            if (rockSpawnT > 0f || rocks.Count >= 26) return;
            rockSpawnT = 0.06f;

            // The torso appears three times in eight, so it gets roughly three stones for every
            // one on a limb.
            var anchors = new[] { m.torso, m.torso, m.torso, m.armL, m.armR, m.legL, m.legR, m.hips };
            // The stone count picks the anchor, so the body parts are filled in a repeating order
            // rather than at random.
            Transform a = anchors[rocks.Count % anchors.Length];
            // A missing body part falls back to the model root.
            if (a == null) a = m.root;

            var pivot = new GameObject("PedraPrimordial").transform;
            pivot.SetParent(a, false);
            // Random offset 0.22 units from the anchor in any direction.
            Vector3 dir = UnityEngine.Random.onUnitSphere * .22f;
            pivot.localPosition = dir;
            pivot.localRotation = UnityEngine.Random.rotation;

            float sc = UnityEngine.Random.Range(0.14f, 0.26f);
            VoxelFactory.Cube(pivot, Vector3.zero, Vector3.one * sc,
                UnityEngine.Random.value < .5f ? new Color(0.44f, 0.4f, 0.36f) : new Color(0.36f, 0.33f, 0.3f),
                false, false, false, "Rocha");
            // A thin Primal-coloured vein lies on the stone's +Z face, offset by half its size.
            VoxelFactory.Cube(pivot, new Vector3(0, 0, sc * 0.5f), new Vector3(sc * 0.7f, sc * 0.12f, 0.02f),
                Primal, true, false, false, "Veio");
            // nasce em escala zero e cresce (PopIn)
            pivot.localScale = Vector3.zero;
            pivot.gameObject.AddComponent<PopIn>();
            rocks.Add(pivot);
        }

        /// <summary>
        /// Detaches every limb stone and orbit stone, keeping its world position, and gives each a
        /// RockFall with a random launch velocity, then hands back the original materials; both
        /// lists are emptied so a later BeginColossus starts fresh.
        /// </summary>
        void EndColossus()
        {
            // as pedras presas e as em órbita caem
            foreach (var r in rocks)
            {
                // Stones already destroyed are skipped.
                if (r == null) continue;
                // true keeps the world position, so the stones start falling from where they were
                // on the body.
                r.SetParent(null, true);
                var rf = r.gameObject.AddComponent<RockFall>();
                rf.vel = new Vector3(UnityEngine.Random.Range(-3f, 3f),
                                     UnityEngine.Random.Range(1f, 4f),
                                     UnityEngine.Random.Range(-3f, 3f));
            }
            rocks.Clear();
            // Orbit stones get a wider, higher launch (±4 sideways, 2 to 5 up) than the limb
            // stones (±3, 1 to 4).
            foreach (var r in orbit)
            {
                if (r == null) continue;
                r.SetParent(null, true);
                var rf = r.gameObject.AddComponent<RockFall>();
                rf.vel = new Vector3(UnityEngine.Random.Range(-4f, 4f),
                                     UnityEngine.Random.Range(2f, 5f),
                                     UnityEngine.Random.Range(-4f, 4f));
            }
            orbit.Clear();

            // material original
            for (int i = 0; i < rocked.Count; i++)
                if (rocked[i] != null) rocked[i].sharedMaterials = rockedOld[i];
            // Cleared so OnDestroy does not restore the same materials again later.
            rocked.Clear();
            rockedOld.Clear();
        }

        // ========================================================================
        //   Lâminas Celestiais
        // ========================================================================
        void SyncBlades(int n)
        {
            // Creates the blade parent on first use and then adds or removes blades from the end
            // until exactly n remain; n = 0 leaves an empty parent.
            if (bladeRoot == null) { bladeRoot = new GameObject("LaminasCelestiais").transform; bladeRoot.SetParent(m.root, false); }

            // Each blade is a pivot with four cubes: blade, gold inlay, guard and grip.
            while (blades.Count < n)
            {
                var pivot = new GameObject("Lamina").transform;
                pivot.SetParent(bladeRoot, false);
                VoxelFactory.Cube(pivot, new Vector3(0,0.32f,0), new Vector3(.07f, .6f, .02f), new Color(1,.97f,.85f), true, false, false, "v");
                VoxelFactory.Cube(pivot, new Vector3(0,0.32f,0), new Vector3(.11f, .52f, .012f), Gold, true, false, false, "v");
                VoxelFactory.Cube(pivot, new Vector3(0,0.00f,0), new Vector3(.22f, .04f, .05f), Gold, true, false, false, "v");
                VoxelFactory.Cube(pivot, new Vector3(0,-0.1f,0), new Vector3(.04f, .16f, .04f), new Color(.9f,.75f,.4f), true, false, false, "v");
                pivot.localScale = Vector3.zero;                    // nasce em escala zero (PopIn)
                pivot.gameObject.AddComponent<PopIn>();
                blades.Add(pivot);
            }
            // Removal from the end leaves the surviving blades in their slots, though their
            // angular spacing changes with the new count.
            while (blades.Count > n)
            {
                var r = blades[blades.Count - 1];
                blades.RemoveAt(blades.Count - 1);
                if (r != null) Destroy(r.gameObject);
            }
        }

        /// <summary>
        /// Spaces n blades evenly around a circle of radius 1.05 that spins at 1.6 radians per
        /// second; with four blades they sit 90 degrees apart.
        /// </summary>
        void UpdateBlades()
        {
            int n = blades.Count;
            for (int i = 0; i < n; i++)
            {
                var r = blades[i]; if (r == null) continue;
                // Max(1, n) keeps the spacing finite when the list is empty.
                float a = t * 1.6f + i * Mathf.PI * 2f / Mathf.Max(1, n);
                // Height is 1.15 with a 0.15 bob at twice the angle, so opposite blades rise and
                // dip together.
                r.localPosition = new Vector3(Mathf.Cos(a) * 1.05f, 1.15f + Mathf.Sin(a * 2f + t) * 0.15f, Mathf.Sin(a) * 1.05f);
                // The yaw turns each blade to follow its orbit, with an 18-degree roll.
                r.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 18f);
            }
        }

        /// <summary>
        /// Destroys every blade and their parent and forgets them, leaving the element rings alone.
        /// </summary>
        void ClearBladeObjects()
        {
            foreach (var r in blades) if (r != null) Destroy(r.gameObject);
            blades.Clear();
            if (bladeRoot != null) Destroy(bladeRoot.gameObject);
            bladeRoot = null;
        }

        /// <summary>
        /// Full cleanup for leaving kinds 2 and 3: blades plus element rings.
        /// </summary>
        void ClearBlades() { ClearBladeObjects(); if (elemRoot != null) Destroy(elemRoot.gameObject); elemRoot = null; }

        /// <summary>
        /// Builds seven tilted rings of six small cubes at radius 0.95 under one parent; returns
        /// early when they already exist.
        /// </summary>
        void BuildElements()
        {
            if (elemRoot != null) return;
            elemRoot = new GameObject("AneisDosElementos").transform;
            elemRoot.SetParent(m.root, false);
            for (int a = 0; a < ElemCols.Length; a++)
            {
                var ring = new GameObject("Anel" + a).transform;
                ring.SetParent(elemRoot, false);
                // Tilt grows by 9 degrees per ring from 60, and yaw spreads the rings 360/7
                // degrees apart.
                ring.localRotation = Quaternion.Euler(60f + a * 9f, a * (360f / ElemCols.Length), 0f);
                for (int k = 0; k < 6; k++)
                {
                    float an = k / 6f * Mathf.PI * 2f;
                    VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(an), 0, Mathf.Sin(an)) * 0.95f, Vector3.one * 0.07f, ElemCols[a], true, false, false, "v");
                }
            }
        }

        /// <summary>
        /// Re-sets the parent height and spins each ring about its own tilted axis; the tilt and
        /// yaw offsets repeat BuildElements' values so only the spin term changes.
        /// </summary>
        void UpdateElements()
        {
            elemRoot.localPosition = new Vector3(0f, 1.1f, 0f);
            for (int a = 0; a < elemRoot.childCount; a++)
            {
                // Spin rate grows with the index: ring 0 turns at 40 degrees per second and ring 6
                // at 88.
                elemRoot.GetChild(a).localRotation = Quaternion.Euler(60f + a * 9f, a * (360f / ElemCols.Length) + t * (40f + a * 8f), 0f);
            }
        }

        // ========================================================================
        //   Ao destruir: remove os extras, devolve os materiais e a escala.
        // ========================================================================
        void OnDestroy()
        {
            // Clears the extras, hands back the stone-swapped materials and restores the captured
            // scale when scaling was in progress.
            ClearExtra();
            for (int i = 0; i < rocked.Count; i++)
                if (rocked[i] != null) rocked[i].sharedMaterials = rockedOld[i];
            // baseTaken is true only while the model may be scaled, so a model that never grew
            // keeps its own scale.
            if (m != null && m.root != null && baseTaken) m.root.localScale = baseScale;
        }

        // ========================================================================
        //   Disco de luz aditiva
        // ========================================================================
        static Material GlowMat()
        {
            // Builds once and caches a round additive glow texture whose alpha falls from 1 at the
            // centre to 0 at radius 1: at r = 0.5 alpha is 0.5^1.6 ≈ 0.33, and the corners are
            // fully clear.
            if (glowMat) return glowMat;
            var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float dx = (x + .5f) / 32f * 2f - 1f;
                    float dy = (y + .5f) / 32f * 2f - 1f;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - r), 1.6f)));
                }
            tex.Apply();
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
            glowMat = new Material(sh) { mainTexture = tex, renderQueue = 3106, hideFlags = HideFlags.HideAndDontSave };
            return glowMat;
        }

        /// <summary>
        /// Makes a unit quad in the XY plane coloured by vertex colour, sized by size on X and Y,
        /// with the shared glow material. Its mesh goes into ownMeshes and its transform into
        /// bills, so ClearExtra destroys the mesh and FaceBills keeps it facing the camera.
        /// </summary>
        Transform Glow(Transform parent, Vector3 localPos, Color c, float size)
        {
            var go = new GameObject("Brilho");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = new Vector3(size, size, 1f);
            var me = new Mesh { name = "SupGlow" };
            me.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) };
            me.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            me.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            me.colors = new[] { c, c, c, c };
            ownMeshes.Add(me);
            go.AddComponent<MeshFilter>().sharedMesh = me;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = GlowMat();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            bills.Add(go.transform);
            return go.transform;
        }

        /// <summary>
        /// Uses the built-in sphere primitive's mesh; the temporary object is destroyed and only
        /// its mesh is kept in ballMesh.
        /// </summary>
        static Transform Ball(Transform parent, Vector3 localPos, Color c, float radius)
        {
            if (ballMesh == null)
            {
                var tmp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                ballMesh = tmp.GetComponent<MeshFilter>().sharedMesh;
                Destroy(tmp);
            }
            var go = new GameObject("Esfera");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            // The primitive's diameter is 1, so the scale is twice the radius.
            go.transform.localScale = Vector3.one * radius * 2f;
            go.AddComponent<MeshFilter>().sharedMesh = ballMesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = VoxelFactory.Unlit(c);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go.transform;
        }

        /// <summary>
        /// Shorthand for VoxelFactory.Cube with the flag values every effect cube in this class
        /// uses; returns the transform for chaining rotations.
        /// </summary>
        static Transform Cube(Transform parent, Vector3 localPos, Vector3 scale, Color c)
        {
            var go = VoxelFactory.Cube(parent, localPos, scale, c, true, false, false, "v");
            return go.transform;
        }

        // Rastro colorido que se afina e some.
        static TrailRenderer Trail(Transform on, Color a, Color b, float width, float time)
        {
            // Adds a trail to the given object with the shared glow material; width tapers
            // linearly from width to 0 along the trail, and colour runs from a to b while alpha
            // goes from 1 to 0 over time seconds.
            var tr = on.gameObject.AddComponent<TrailRenderer>();
            tr.sharedMaterial = GlowMat();
            tr.time = time;
            tr.widthMultiplier = width;
            tr.widthCurve = AnimationCurve.Linear(0, 1, 1, 0);
            var grad = new Gradient();
            grad.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                         new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            tr.colorGradient = grad;
            tr.minVertexDistance = .15f;
            tr.shadowCastingMode = ShadowCastingMode.Off;
            tr.receiveShadows = false;
            return tr;
        }

        // Raiz solta no mundo, fora da hierarquia do lutador.
        Transform WorldRoot(string name)
        {
            // Not parented, so it neither moves nor scales with the fighter; listing it in xRoots
            // lets ClearExtra destroy it.
            var r = new GameObject(name).transform;
            xRoots.Add(r);
            return r;
        }

        // Raiz presa a um osso do lutador (ou à raiz do modelo, se o osso não existir).
        Transform BodyRoot(Transform on, string name)
        {
            // A missing bone falls back to the model root, so callers can pass optional bones
            // directly; the root is listed for ClearExtra.
            if (on == null) on = m.root;
            var r = new GameObject(name).transform;
            r.SetParent(on, false);
            bodyRoots.Add(r);
            return r;
        }

        // Altura do chão em (x, z), ou a própria altura se não houver terreno.
        static float GroundAt(Vector3 p)
        {
            // GameBounds.GroundAt is a nullable delegate; without it the point's own height is
            // returned, which leaves effects at the fighter's height.
            return GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : p.y;
        }

        // Direção horizontal para a qual o lutador está olhando.
        Vector3 FlatFacing()
        {
            // Uses the fighter's facing flattened to the ground plane; if that is nearly zero,
            // falls back to the root's forward projected flat, and to world forward when there is
            // no root.
            var d = f != null ? f.facing : Vector3.forward;
            d.y = 0f;
            if (d.sqrMagnitude <= .001f) return m.root != null ? Vector3.ProjectOnPlane(m.root.forward, Vector3.up).normalized : Vector3.forward;
            return d.normalized;
        }

        // Os brilhos sempre de frente para a câmera.
        void FaceBills()
        {
            // LookRotation toward (position − camera) points each quad's +Z away from the camera,
            // so its face is seen head-on; inactive quads are skipped and destroyed ones pruned.
            var cam = Camera.main;
            if (cam == null) return;
            Vector3 eye = cam.transform.position;
            for (int i = bills.Count - 1; i >= 0; i--)
            {
                var b = bills[i];
                if (b == null) { bills.RemoveAt(i); continue; }
                if (b.gameObject.activeInHierarchy) b.rotation = Quaternion.LookRotation(b.position - eye);
            }
        }

        // ========================================================================
        //   Efeitos extras por kind (5..15)
        // ========================================================================
        void SetExtra(byte was, byte k, byte p)
        {
            // On a change of kind, clears the old extra and builds the new one; kinds below 5 map
            // to 0, meaning no extra. The param handler then runs on every call, so a new param
            // with the same kind reaches it without a rebuild; kinds 7, 8, 11, 12 and 13 have no
            // handler.
            if (k != xKind)
            {
                // Runs before xKind is reassigned, so ExitFx still sees the outgoing kind and its
                // objects.
                ClearExtra();
                xKind = k >= 5 ? k : (byte)0;
                switch (xKind)
                {
                    case 5: BuildAwake(); break;
                    case 6: BuildTitan(); break;
                    case 7: BuildWings(); break;
                    case 8: BuildDeadEye(); break;
                    case 9: BuildCannons(); break;
                    case 10: BuildDragon(); break;
                    case 11: BuildArchangel(); break;
                    case 12: BuildSanctuary(); break;
                    case 13: BuildStage(); break;
                    case 14: BuildBladeStorm(); break;
                    case 15: BuildDragoon(); break;
                }
            }
            // Runs right after a build too, so the initial param is applied to the fresh objects.
            switch (xKind)
            {
                case 5: AwakeParam(p); break;
                case 6: TitanParam(p); break;
                case 9: CannonParam(p); break;
                case 10: DragonParam(p); break;
                case 14: BladeStormParam(p); break;
                case 15: DragoonParam(p); break;
            }
        }

        /// <summary>
        /// Dispatches to the active extra's update and then faces the glow quads to the camera;
        /// with no extra it returns before FaceBills.
        /// </summary>
        void UpdateExtra(float dt)
        {
            switch (xKind)
            {
                case 0: return;
                case 5: UpdateAwake(dt); break;
                case 6: UpdateTitan(dt); break;
                case 7: UpdateWings(dt); break;
                case 8: UpdateDeadEye(dt); break;
                case 9: UpdateCannons(dt); break;
                case 10: UpdateDragon(dt); break;
                case 11: UpdateArchangel(dt); break;
                // The sanctuary builds its wings with BuildWings, so it reuses UpdateWings before
                // its own halo and motes.
                case 12: UpdateWings(dt); UpdateSanctuary(dt); break;
                case 13: UpdateStage(dt); break;
                case 14: UpdateBladeStorm(dt); break;
                case 15: UpdateDragoon(dt); break;
            }
            FaceBills();
        }

        /// <summary>
        /// Plays the exit bursts while the references are still valid, destroys every world and
        /// body root (which takes their children along), destroys owned meshes and resets every
        /// extra reference. Phase fields such as awPhaseNow, ttPhaseNow and drDashing are reset by
        /// the Build methods instead.
        /// </summary>
        void ClearExtra()
        {
            if (xKind != 0)
                using (NetSync.Local())
                    ExitFx();
            // Destroying a root destroys its children, so only roots are listed.
            foreach (var r in xRoots) if (r != null) Destroy(r.gameObject);
            foreach (var r in bodyRoots) if (r != null) Destroy(r.gameObject);
            // Meshes from Glow and the cannon ribbons are destroyed here, since destroying their
            // objects would leave them allocated.
            foreach (var me in ownMeshes) if (me != null) Destroy(me);
            xRoots.Clear();
            bodyRoots.Clear();
            ownMeshes.Clear();
            // Entries in bills point at objects just destroyed; clearing avoids pruning them one
            // by one.
            bills.Clear();
            xKind = 0;
            awRing = awRune = awFunnel = awSphere = null;
            awRingCubes.Clear();
            awRuneCubes.Clear();
            awOrbits.Clear();
            awGlows.Clear();
            awBoom = null;
            awBoomMeshes.Clear();
            awBoomCols.Clear();
            ttHammer = null;
            ttHeadGlow = null;
            wings.Clear();
            cannons.Clear();
            cnWinds.Clear();
            drRoot = null;
            drSegs.Clear();
            agWings.Clear();
            agHalo = null;
            agAura = null;
            deRing = null;
            deEye = null;
            deGuns.Clear();
            scHalo = null;
            stRoot = null;
            stBars.Clear();
            bsRoot = null;
            bsFunnel = null;
            bsRings.Clear();
            bsScatter = false;
            // Called last; ClearDragoon only forgets the dragoon lists and resets its amounts,
            // since its objects went with bodyRoots above.
            ClearDragoon();
        }

        // Faíscas de saída de alguns efeitos.
        void ExitFx()
        {
            // Plays exit bursts for kinds 6, 7, 10, 11 and 12; the other extras leave no burst.
            if (m == null || m.root == null) return;
            // Centre of the bursts: 1.2 units above the model root.
            Vector3 c = m.root.position + Vector3.up * 1.2f;
            switch (xKind)
            {
                case 7:
                case 11:
                case 12:
                    // One burst for the three wing styles, coloured by kind: green wings,
                    // sanctuary green, or holy gold.
                    Fx.Burst(c + Vector3.up * .3f, xKind == 7 ? WingC : xKind == 12 ? SanctC : HolyC, 16, 4f, .12f, .8f, -1f, 1f, Color.white);
                    break;
                case 10:
                    // Every third segment bursts, nine bursts for 26 segments (indices 0, 3, …,
                    // 24).
                    if (drRoot != null)
                        for (int i = 0; i < drSegs.Count; i += 3)
                            if (drSegs[i] != null) Fx.Burst(drSegs[i].position, DragonC, 3, 2f, .1f, .6f, -1f, .6f);
                    break;
                case 6:
                    // Only when the hammer exists, that is after phase 1.
                    if (ttHammer != null) Fx.Burst(ttHammer.position, TitanC, 24, 7f, .2f, .8f, 2f, 1f, Color.white);
                    break;
            }
        }

        // ---------------- Despertar Elemental ----------------
        void BuildAwake()
        {
            // Places the effect on the ground AwakeDist ahead of the fighter and builds the
            // thunder ring with eight posts, the inner rune circle and a hexagram; this root is
            // the first entry in xRoots, which BuildFunnel and UpdateAwake rely on.
            var root = WorldRoot("DespertarElemental");
            awPos = AwakeWant(f.transform.position, FlatFacing());
            awPos.y = GroundAt(awPos);
            root.position = awPos;

            // borda: círculo de cubos com marcos brilhantes
            awRing = new GameObject("Borda").transform;
            // Ring and rune are separate children so they can spin in opposite directions.
            awRing.SetParent(root, false);
            // 64 cubes, each 1 unit long, on a circumference of about 69.1, so the ring reads as
            // nearly continuous with small gaps.
            for (int k = 0; k < 64; k++)
            {
                float a = k / 64f * Mathf.PI * 2f;
                var cu = Cube(awRing, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * AwakeR, new Vector3(.16f, .07f, 1f), AwThunder);
                // Yaw −a turns each cube's long Z axis along the tangent of the circle at its
                // angle.
                cu.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                awRingCubes.Add(cu);
                // Every eighth cube adds a white post slightly outside the ring with a glow, eight
                // posts in all.
                if (k % 8 == 0)
                {
                    var post = Cube(awRing, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 11.9f, new Vector3(.55f, .07f, .55f), Color.white);
                    post.localRotation = Quaternion.Euler(0f, 45f - a * Mathf.Rad2Deg, 0f);
                    awRingCubes.Add(post);
                    awGlows.Add(Glow(awRing, post.localPosition + Vector3.up * .4f, new Color(AwThunder.r, AwThunder.g, AwThunder.b, .7f), 2.6f));
                }
            }

            // runa: círculo interno e dois triângulos (hexagrama)
            awRune = new GameObject("Runa").transform;
            awRune.SetParent(root, false);
            // Radius of the inner circle and of the hexagram's corners.
            const float runeR = 6.82f;
            // 40 cubes, each 0.9 long, on a circle of circumference about 42.9.
            for (int k = 0; k < 40; k++)
            {
                float a = k / 40f * Mathf.PI * 2f;
                var cu = Cube(awRune, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * runeR, new Vector3(.12f, .06f, .9f), AwThunder);
                cu.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                awRuneCubes.Add(cu);
            }
            // Two triangles offset by 60 degrees form the six-pointed star; the extra 90 degrees
            // puts one corner on local +Z.
            for (int tri = 0; tri < 2; tri++)
            {
                for (int e = 0; e < 3; e++)
                {
                    // a0 and a1 are the ends of edge e, 120 degrees apart on the rune circle.
                    float a0 = (tri * 60f + e * 120f + 90f) * Mathf.Deg2Rad;
                    float a1 = (tri * 60f + (e + 1) * 120f + 90f) * Mathf.Deg2Rad;
                    var p0 = new Vector3(Mathf.Cos(a0), 0f, Mathf.Sin(a0)) * runeR;
                    var p1 = new Vector3(Mathf.Cos(a1), 0f, Mathf.Sin(a1)) * runeR;
                    // Each edge is split into 12 cubes placed at their centres (s + 0.5)/12 along
                    // it; an edge is runeR·√3 ≈ 11.81 long, so each cube is about 0.98 long and
                    // they tile end to end.
                    for (int s = 0; s < 12; s++)
                    {
                        var cu = Cube(awRune, Vector3.Lerp(p0, p1, (s + .5f) / 12f), new Vector3(.1f, .05f, (p1 - p0).magnitude / 12f),
                            tri == 0 ? Color.white : AwThunder);
                        cu.localRotation = Quaternion.LookRotation(p1 - p0);
                        awRuneCubes.Add(cu);
                    }
                }
            }
            // One large glow lifted slightly above the rune centre.
            awGlows.Add(Glow(awRune, Vector3.up * .5f, new Color(AwThunder.r, AwThunder.g, AwThunder.b, .55f), 7f));
            // Zero makes the first UpdateAwake snap the cubes to the terrain straight away.
            awGroundT = 0f;
            // Forces the first AwakeParam to apply colours, as explained on the field.
            awPhaseNow = 255;
        }

        /// <summary>
        /// Applies a new phase once: recolours ring and rune, adds or removes the tornado, creates
        /// the sphere and starts its throw. Phases 0 and 1 share the thunder colours, 2 is wind, 3
        /// and above cycle through the elements.
        /// </summary>
        void AwakeParam(byte p)
        {
            if (p == awPhaseNow) return;
            awPhaseNow = p;
            // Every phase-timed animation in UpdateAwake restarts from this reset.
            awPhaseT = 0f;
            for (int i = 0; i < awRingCubes.Count; i++)
            {
                var cr = awRingCubes[i] != null ? awRingCubes[i].GetComponent<Renderer>() : null;
                if (cr == null) continue;
                // Phase 2: every third cube white, the rest wind; phase 3 or more: cycles fire,
                // ice, wind; otherwise every fourth white, the rest thunder. The posts are in this
                // list too, so they follow the same pattern.
                Color c = p == 2
                    ? (i % 3 == 0 ? Color.white : AwWind)
                    : (p >= 3 ? (i % 3 == 0 ? AwFire : i % 3 == 1 ? AwIce : AwWind)
                              : (i % 4 == 0 ? Color.white : AwThunder));
                // Writing sharedMaterial means the cube's previous material is replaced on this
                // renderer, not edited in place.
                cr.sharedMaterial = VoxelFactory.Unlit(c);
            }
            for (int i = 0; i < awRuneCubes.Count; i++)
            {
                var cr = awRuneCubes[i] != null ? awRuneCubes[i].GetComponent<Renderer>() : null;
                if (cr == null) continue;
                // The rune alternates hot and ice from phase 3 on, so it differs from the
                // three-colour ring.
                Color c = p == 2 ? AwWind : (p >= 3 ? (i % 2 == 0 ? AwHot : AwIce) : AwThunder);
                cr.sharedMaterial = VoxelFactory.Unlit(c);
            }

            // fase 2: furacão; fase 3: esfera; fase 4: a esfera é lançada
            if (p == 2 && awFunnel == null) BuildFunnel();
            // Leaving phase 2 bursts at six heights up the tornado (1 to 12 units) before
            // destroying it.
            if (p != 2 && awFunnel != null)
            {
                using (NetSync.Local())
                for (int i = 0; i < 6; i++)
                    Fx.Burst(awFunnel.position + Vector3.up * (1f + i * 2.2f), AwWind, 6, 6f, .14f, .6f, 0f, 1f, Color.white);
                Destroy(awFunnel.gameObject);
                awFunnel = null;
            }
            // Created only once, even if phase 3 is sent again.
            if (p == 3 && awSphere == null) BuildSphere();
            // If phase 4 arrives without a sphere, because phase 3 never came, nothing is thrown.
            if (p == 4 && awSphere != null)
            {
                // The throw starts from the sphere's current position rather than a fixed point.
                awThrowFrom = awSphere.position;
                // Added at the throw so the trail draws only the flight.
                Trail(awSphere, AwHot, AwIce, 1.6f, .45f);
            }
        }

        void BuildFunnel()
        {
            // The first entry in xRoots is the root made by BuildAwake, since ClearExtra emptied
            // the list just before that build.
            var wr = xRoots[0];
            awFunnel = new GameObject("Furacao").transform;
            awFunnel.SetParent(wr, false);
            // Starts at 5 percent scale; UpdateAwake grows it to full over 0.6 s.
            awFunnel.localScale = Vector3.one * .05f;
            // camadas de cubos, cada uma com o seu raio
            for (int L = 0; L < 8; L++)
            {
                // Eight layers from 0.4 to 15.1 units high, widening from radius 1.2 to 8.55 and
                // gaining two cubes per layer, from 12 to 26.
                var layer = new GameObject("Camada" + L).transform;
                layer.SetParent(awFunnel, false);
                layer.localPosition = new Vector3(0, .4f + L * 2.1f, 0);
                float r = 1.2f + L * 1.05f;
                int n = 12 + L * 2;
                for (int k = 0; k < n; k++)
                {
                    float a = (float)k / n * Mathf.PI * 2f;
                    // The sin(3a) term gives each layer three gentle waves in height around the
                    // circle.
                    var cu = Cube(layer, new Vector3(Mathf.Cos(a), Mathf.Sin(a * 3f) * .25f, Mathf.Sin(a)) * r,
                        new Vector3(.18f, .14f, .5f + r * .18f),
                        k % 4 == 0 ? Color.white : k % 4 == 2 ? AwThunder : AwWind);
                    cu.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 18f);
                }
                // Glows on even layers only, four in all, each sized to 1.6 times its layer
                // radius.
                if (L % 2 == 0) Glow(layer, Vector3.zero, new Color(AwWind.r, AwWind.g, AwWind.b, .45f), r * 1.6f);
            }
        }

        void BuildSphere()
        {
            // The sphere gets its own world root, separate from the ground effect, so it can
            // follow the fighter while the ring stays ahead; it starts 4.4 units above the fighter
            // at 5 percent scale.
            var root = WorldRoot("EsferaDosElementos");
            awSphere = root;
            root.position = f.transform.position + Vector3.up * 4.4f;
            root.localScale = Vector3.one * .05f;
            awSphereK = 0f;
            // núcleo claro com brilhos de cada elemento
            Ball(root, Vector3.zero, new Color(1f, .97f, .88f), .5f);
            // Four stacked glows in fire, ice, wind and white; UpdateAwake moves the first three
            // off-centre and keeps the white one still.
            awGlows.Add(Glow(root, Vector3.zero, new Color(AwFire.r, AwFire.g, AwFire.b, .95f), 3.6f));
            awGlows.Add(Glow(root, Vector3.zero, new Color(AwIce.r * .6f, AwIce.g * .8f, AwIce.b, .85f), 3f));
            awGlows.Add(Glow(root, Vector3.zero, new Color(AwWind.r * .5f, AwWind.g, AwWind.b * .8f, .75f), 2.4f));
            awGlows.Add(Glow(root, Vector3.zero, new Color(1f, 1f, 1f, .9f), 1.6f));
            // três anéis de esferas nas cores dos elementos
            var cols = new[] { AwFire, AwIce, AwWind };
            // Three rings of 18 small balls with radii 1.15, 1.27 and 1.39, one element colour
            // each; every third ball is smaller and white.
            for (int L = 0; L < 3; L++)
            {
                var ring = new GameObject("Anel" + L).transform;
                ring.SetParent(root, false);
                for (int k = 0; k < 18; k++)
                {
                    float a = (float)k / 18f * Mathf.PI * 2f;
                    Ball(ring, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (1.15f + L * .12f), k % 3 == 0 ? Color.white : cols[L], k % 3 == 0 ? .08f : .11f);
                }
                awOrbits.Add(ring);
            }
        }

        void UpdateAwake(float dt)
        {
            // Drives the active phase: follows the fighter, keeps cubes on the ground, then runs
            // phase 1 lightning, phase 2 tornado, phase 3 sphere growth or phase 4 throw. Stops
            // when the ground root is gone.
            if (xRoots.Count == 0 || xRoots[0] == null) return;
            awPhaseT += dt;
            // Runs before everything else so the explosion keeps animating after the sphere has
            // been hidden.
            UpdateBoom(dt);
            var root = xRoots[0];

            // O efeito segue, com atraso, o ponto à frente do herói.
            Vector3 want = AwakeWant(f.transform.position, FlatFacing());
            // Exponential follow toward the point ahead, which stays smooth at any frame rate.
            awPos = Vector3.Lerp(awPos, want, 1f - Mathf.Exp(-dt * AwakeFollow));
            // Height comes from the terrain under the new position, not from the interpolation.
            awPos.y = GroundAt(awPos);
            root.position = awPos;
            // Ring turns at 12 degrees per second and the rune at 22 the other way.
            awRing.localRotation = Quaternion.Euler(0f, t * 12f, 0f);
            awRune.localRotation = Quaternion.Euler(0f, -t * 22f, 0f);

            // recoloca os cubos no chão de tempos em tempos
            awGroundT -= dt;
            // Snapping every 0.12 s rather than every frame limits ground queries to a few hundred
            // a second while the rotation carries cubes over uneven terrain.
            if (awGroundT <= 0f)
            {
                awGroundT = .12f;
                SnapToGround(awRingCubes);
                SnapToGround(awRuneCubes);
            }

            // Pulses the ring's radius by ±6 percent while leaving its height alone.
            float pulse = 1f + Mathf.Sin(t * 5f) * .06f;
            awRing.localScale = new Vector3(pulse, 1f, pulse);

            // Phase is read once so the branches below see a single value for the whole frame.
            var ph = awPhaseNow;
            using (NetSync.Local())
            {
                if (ph == 1)
                {
                    // About 16 bolts per second between two ground points inside 95 percent of the
                    // radius.
                    if (UnityEngine.Random.value < dt * 16f)
                    {
                        var a = UnityEngine.Random.insideUnitCircle * AwakeR * .95f;
                        Vector3 from = awPos + new Vector3(a.x, 0, a.y), to = from;
                        from.y = GroundAt(from) + .15f;
                        // The far end lands up to 2.5 units away on each axis, and both ends sit
                        // 0.15 above the terrain.
                        to += new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 0, UnityEngine.Random.Range(-2.5f, 2.5f));
                        to.y = GroundAt(to) + .15f;
                        Fx.Lightning(from, to, UnityEngine.Random.value < .4f ? Color.white : AwThunder, .06f, 5, .12f);
                    }
                    // About 10 rising motes per second from random points in the circle.
                    if (UnityEngine.Random.value < dt * 10f)
                    {
                        var a = UnityEngine.Random.insideUnitCircle * AwakeR;
                        var p = awPos + new Vector3(a.x, 0, a.y); p.y = GroundAt(p) + .1f;
                        Fx.Mote(p, Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f), Color.white, AwThunder, .08f, .5f, 0f);
                    }
                }
                else if (ph == 2 && awFunnel != null)
                {
                    // Smoothstep over 0.6 s from 5 percent to full size.
                    float u = Mathf.Clamp01(awPhaseT / .6f);
                    awFunnel.localScale = Vector3.one * Mathf.Lerp(.05f, 1f, u * u * (3f - 2f * u));
                    for (int L = 0; L < awFunnel.childCount; L++)
                    {
                        var layer = awFunnel.GetChild(L);
                        // Higher layers drift further off-centre (0.22 per layer) and spin slower,
                        // from 260 degrees per second at the bottom to 148 at the top.
                        float drift = L * .22f;
                        layer.localPosition = new Vector3(Mathf.Sin(t * 1.7f + L * .6f) * drift, .4f + L * 2.1f, Mathf.Cos(t * 1.3f + L * .5f) * drift);
                        layer.localRotation = Quaternion.Euler(0f, t * (260f - L * 16f) + L * 20f, 0f);
                    }
                    // About 26 motes per second between radius 2 and AwakeR, flung along the
                    // circle's tangent, slightly inward and upward.
                    if (UnityEngine.Random.value < dt * 26f)
                    {
                        float an = UnityEngine.Random.value * Mathf.PI * 2f, rad = UnityEngine.Random.Range(2f, AwakeR);
                        var p = awPos + new Vector3(Mathf.Cos(an) * rad, UnityEngine.Random.Range(.3f, 2f), Mathf.Sin(an) * rad);
                        var v = new Vector3(-Mathf.Sin(an), 0, Mathf.Cos(an));
                        Fx.Mote(p, v * 9f - new Vector3(Mathf.Cos(an), 0, Mathf.Sin(an)) * 3f + Vector3.up * 5f,
                            UnityEngine.Random.value < .5f ? Color.white : AwWind, new Color(.6f, .7f, .6f), UnityEngine.Random.Range(.08f, .16f), .8f, 0f);
                    }
                }

                if (awSphere != null)
                {
                    if (ph == 3)
                    {
                        // Grows over 1.4 s, then stays at full size with a small beat.
                        awSphereK = Mathf.MoveTowards(awSphereK, 1f, dt / 1.4f);
                        float sm = awSphereK * awSphereK * (3f - 2f * awSphereK);
                        float beat = 1f + Mathf.Sin(t * 7f) * .05f + Mathf.Sin(t * 17f) * .02f;
                        // Chases a point 4.6 units above the fighter at rate 10, much tighter than
                        // the ground ring.
                        awSphere.position = Vector3.Lerp(awSphere.position, f.transform.position + Vector3.up * 4.6f, 1f - Mathf.Exp(-dt * 10f));
                        awSphere.localScale = Vector3.one * Mathf.Lerp(.05f, 1.35f, sm) * beat;
                        // About 34 motes per second start 3.2 units out and fly inward, so the
                        // sphere seems to draw in the elements.
                        if (UnityEngine.Random.value < dt * 34f)
                        {
                            var v = UnityEngine.Random.onUnitSphere;
                            float pk = UnityEngine.Random.value;
                            Fx.Mote(awSphere.position + v * 3.2f, -v * 6f, Color.white,
                                pk < .34f ? AwFire : pk < .67f ? AwIce : AwWind, .12f, .45f, 0f);
                        }
                    }
                    else if (ph == 4 && awSphere.gameObject.activeSelf)
                    {
                        // activeSelf stays false after the explosion, which keeps this branch from
                        // building the explosion again.
                        float k = Mathf.Clamp01(awPhaseT / AwakeThrow);
                        var sky = awPos + Vector3.up * AwakeSkyH;
                        Vector3 p;
                        // The first 42 percent of the throw rises with an ease-out toward a point
                        // 18 units above the ring centre while the sphere grows from 1.35 to 2.6.
                        if (k < AwakeRise)
                        {
                            // a esfera sobe até o alto
                            float a = k / AwakeRise;
                            // a = 1 − (1 − a)², fast at first and slowing at the top.
                            a = 1f - (1f - a) * (1f - a);
                            p = Vector3.Lerp(awThrowFrom, sky, a);
                            awSphere.localScale = Vector3.one * Mathf.Lerp(1.35f, 2.6f, a);
                        }
                        else
                        {
                            // The fall is cubic: at k = 0.71, a = 0.5 and a³ = 0.125, so the
                            // sphere has fallen only 12.5 percent of the way; most of the drop
                            // happens at the very end.
                            float a = (k - AwakeRise) / (1f - AwakeRise);
                            p = Vector3.Lerp(sky, awPos + Vector3.up * .8f, a * a * a);
                            awSphere.localScale = Vector3.one * Mathf.Lerp(2.6f, 3.1f, a);
                            if (UnityEngine.Random.value < dt * 40f)
                                Fx.Mote(p + UnityEngine.Random.insideUnitSphere * 2f, Vector3.up * 8f, Color.white, UnityEngine.Random.value < .5f ? AwFire : AwIce, .2f, .35f, 0f);
                        }
                        // Position is set directly during the throw, replacing phase 3's follow.
                        awSphere.position = p;

                        // ao tocar o chão a esfera some e explode
                        if (k >= 1f)
                        {
                            // Hidden rather than destroyed; the root stays in xRoots until
                            // ClearExtra removes it.
                            awSphere.gameObject.SetActive(false);
                            BuildBoom(awPos);
                        }
                    }

                    // os três anéis giram em eixos diferentes
                    for (int L = 0; L < awOrbits.Count; L++)
                    {
                        // The three rings turn on different axes at 160, 190 and 240 degrees per
                        // second, so the sphere never looks flat.
                        var o = awOrbits[L]; if (o == null) continue;
                        // The first ring tilts 70 degrees on X; the second combines two rotations;
                        // the third's tilt swings ±15 degrees around 25.
                        o.localRotation = L == 0 ? Quaternion.Euler(70f, t * 160f, 0f)
                                        : L == 1 ? Quaternion.Euler(0f, t * -190f, 70f) * Quaternion.Euler(0f, t * 60f, 0f)
                                        :          Quaternion.Euler(25f + Mathf.Sin(t * 2f) * 15f, 60f, 0f) * Quaternion.Euler(0f, t * 240f, 0f);
                    }

                    // os três primeiros brilhos da esfera oscilam em volta do centro; o último fica parado
                    int n = 0;
                    // awGlows also holds the ring and rune glows; the parent check keeps only the
                    // four on the sphere.
                    for (int i = 0; i < awGlows.Count; i++)
                    {
                        var g = awGlows[i]; if (g == null || g.parent != awSphere) continue;
                        float an = t * (1.6f + n * .7f) + n * 2.1f;
                        // The first three sphere glows wander within 0.22 units at different
                        // speeds; the fourth, the white core, stays at the centre.
                        g.localPosition = n < 3 ? new Vector3(Mathf.Cos(an), Mathf.Sin(an * 1.3f), Mathf.Sin(an)) * .22f : Vector3.zero;
                        n++;
                    }
                }
            }
        }

        // ---------- a explosão ----------
        void BuildBoom(Vector3 at)
        {
            // Built once per effect: returns early when it already exists, so a repeated landing
            // cannot stack explosions.
            if (awBoom != null) return;
            awBoom = WorldRoot("ExplosaoDosElementos");
            // Lifted 1.2 units above the ground point and started at 20 percent scale.
            awBoom.position = at + Vector3.up * 1.2f;
            awBoom.localScale = Vector3.one * .2f;
            awBoomT = 0f;
            awBoomMeshes.Clear();
            awBoomCols.Clear();

            // Laranja por fora, azul-celeste e verde por dentro, núcleo claro.
            var cols = new[] { new Color(1f, .55f, .2f, .95f), new Color(.75f, .95f, 1f, .85f), new Color(.6f, 1f, .85f, .7f), new Color(1f, 1f, .95f, 1f) };
            // Glow sizes before the root's scale; the green ring at 1.25 is the widest and the
            // white core at 0.45 the smallest.
            var rad = new[] { 1f, .8f, 1.25f, .45f };
            for (int i = 0; i < 4; i++)
            {
                var g = Glow(awBoom, Vector3.zero, cols[i], rad[i]);
                // Keeps each glow's mesh and base colour so UpdateBoom can fade them.
                awBoomMeshes.Add(g.GetComponent<MeshFilter>().sharedMesh);
                awBoomCols.Add(cols[i]);
            }
            using (NetSync.Local())
            {
                Fx.Burst(at + Vector3.up, Color.white, 40, 22f, .2f, .7f, 2f, 1f, AwHot);
                for (int i = 0; i < 24; i++)
                {
                    // Forces every direction upward: y becomes |y|·0.6 + 0.2, somewhere between
                    // 0.2 and 0.8, so no mote heads into the ground.
                    var dir = UnityEngine.Random.onUnitSphere; dir.y = Mathf.Abs(dir.y) * .6f + .2f;
                    Fx.Mote(at + Vector3.up, dir * UnityEngine.Random.Range(12f, 24f), Color.white,
                        i % 3 == 0 ? AwFire : i % 3 == 1 ? AwIce : AwWind, UnityEngine.Random.Range(.2f, .4f), .9f, 6f);
                }
            }
        }

        /// <summary>
        /// Expands the explosion from 0.2 to 26.4 scale over 0.4 s with a cubic ease-out, fades the
        /// glows from 0.25 s to 1 s, then hides it. At 0.4 s it is full size and still at 80
        /// percent alpha.
        /// </summary>
        void UpdateBoom(float dt)
        {
            if (awBoom == null) return;
            awBoomT += dt;
            float k = Mathf.Clamp01(awBoomT / .4f);
            // k = 1 − (1 − k)³: most of the growth happens in the first tenth of a second.
            k = 1f - (1f - k) * (1f - k) * (1f - k);
            awBoom.localScale = Vector3.one * Mathf.Lerp(.2f, 26.4f, k);
            float fade = 1f - Mathf.Clamp01((awBoomT - .25f) / .75f);
            for (int i = 0; i < awBoomMeshes.Count; i++)
            {
                var me = awBoomMeshes[i]; if (me == null) continue;
                // Alpha is scaled from the stored colour each frame, so the fade never compounds.
                var c = awBoomCols[i]; c.a *= fade;
                me.colors = new[] { c, c, c, c };
            }
            // Hidden at zero alpha; the root stays until ClearExtra destroys it.
            if (fade <= 0f) awBoom.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets each cube's local height so it sits 0.08 above the terrain under it. The ring and
        /// rune sit at the root's height, awPos.y, so with the ground at 3.5 under a cube and
        /// awPos.y at 3, the local height becomes 0.58.
        /// </summary>
        void SnapToGround(List<Transform> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var r = list[i]; if (r == null) continue;
                var p = r.localPosition;
                // The world point at local height 0 gives the terrain query the cube's current
                // rotated X and Z.
                var w = r.parent.TransformPoint(new Vector3(p.x, 0f, p.z));
                p.y = GroundAt(w) - awPos.y + .08f;
                r.localPosition = p;
            }
        }

        // ---------------- Martelo de Trovão ----------------
        void BuildTitan()
        {
            // brilho elétrico na mão
            var anchor = m.weaponSocket != null ? m.weaponSocket : m.handR;
            // Only the hand glow is made here; the hammer waits for phase 1. Without a weapon
            // socket or right hand there is no glow and UpdateTitan skips it.
            if (anchor != null)
            {
                var bodyA = BodyRoot(anchor, "RaiosDoMartelo");
                ttHeadGlow = Glow(bodyA, new Vector3(0f, 0f, 1f), new Color(TitanC.r, TitanC.g, TitanC.b, .75f), 1.5f);
            }
            ttPhaseNow = 0;
        }

        // Fase 1: o martelo aparece no alto, à frente do herói; fase 2: cai.
        void TitanParam(byte p)
        {
            // Acts only on a change of phase: phase 1 creates the hammer once, high above a ground
            // point ahead of the fighter, and phase 2 restarts the fall timer. Jumping straight
            // from 0 to 2 makes no hammer.
            if (p == ttPhaseNow) return;
            ttPhaseNow = p;
            if (p == 1 && ttHammer == null)
            {
                var fwd = FlatFacing();
                // The target is taken from the facing at this moment and kept for the whole fall.
                ttTarget = f.transform.position + fwd * TitanFront;
                ttTarget.y = GroundAt(ttTarget);
                var wr = WorldRoot("MarteloGiganteDeTrovao");
                wr.position = ttTarget + Vector3.up * TitanSkyH;
                // Pitched 35 degrees back, so the head tilts and the handle leans behind it.
                wr.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(-35f, 0f, 0f);
                // Starts tiny; UpdateTitan grows it over 0.35 s.
                wr.localScale = Vector3.one * .05f;
                ttHammer = wr;
                ttGrow = 0f;
                // cabeça
                Cube(wr, Vector3.zero, new Vector3(4.4f, 2.7f, 2.7f), TitanDeep);
                // The head is three overlapping boxes of slightly different sizes and colours,
                // giving the edges a layered look.
                Cube(wr, Vector3.zero, new Vector3(4.0f, 3.0f, 2.3f), TitanC);
                Cube(wr, Vector3.zero, new Vector3(4.7f, .5f, 2.95f), Color.white);
                // Each side face gets a white plate, a smaller blue inset and a glow.
                foreach (float s in new float[] { -1f, 1f })
                {
                    Cube(wr, new Vector3(s * 2.3f, 0, 0), new Vector3(.30f, 2.3f, 2.3f), Color.white);
                    Cube(wr, new Vector3(s * 2.45f, 0, 0), new Vector3(.12f, 1.2f, 1.2f), TitanC);
                    Glow(wr, new Vector3(s * 2.6f, 0, 0), new Color(TitanC.r, TitanC.g, TitanC.b, .8f), 4f);
                }
                // cabo
                Cube(wr, new Vector3(0f, 5.2f, 0f), new Vector3(.7f, 7.6f, .7f), TitanDeep);
                // The handle runs 7.7 units up the hammer's Y axis, banded by four rings from 2.2
                // to 7.9 and capped at 9.2.
                Cube(wr, new Vector3(0f, 5.2f, 0f), new Vector3(.30f, 7.7f, .30f), Color.white);
                for (int k = 0; k < 4; k++)
                    Cube(wr, new Vector3(0f, 2.2f + k * 1.9f, 0f), new Vector3(.85f, .25f, .85f), TitanC);
                Cube(wr, new Vector3(0f, 9.2f, 0f), new Vector3(1.1f, .8f, 1.1f), TitanC);
                Glow(wr, Vector3.zero, new Color(TitanC.r, TitanC.g, TitanC.b, .7f), 9f);
                Glow(wr, new Vector3(0f, 5f, 0f), new Color(TitanC.r * .7f, TitanC.g * .8f, TitanC.b, .5f), 5f);
            }
            // Restarting the timer lets a second phase 2 replay the fall from the top.
            if (p == 2) ttFallT = 0f;
        }

        void UpdateTitan(float dt)
        {
            // Pulses the hand glow and sparks bolts around it, then grows the hammer, makes it
            // hover in phase 1 or drop and sink in phase 2, and surrounds it with bolts.
            using (NetSync.Local())
            {
                // brilho e raios na mão
                if (ttHeadGlow != null)
                {
                    // Pulses ±15 percent at 14 radians per second, with about 14 bolts per second
                    // around the hand.
                    float h = 1.5f * (1f + Mathf.Sin(t * 14f) * .15f);
                    ttHeadGlow.localScale = new Vector3(h, h, 1f);
                    if (UnityEngine.Random.value < dt * 14f)
                    {
                        var c = ttHeadGlow.position;
                        Fx.Lightning(c + UnityEngine.Random.insideUnitSphere * .5f, c + UnityEngine.Random.insideUnitSphere * .9f,
                            UnityEngine.Random.value < .4f ? Color.white : TitanC, .04f, 4, .1f);
                    }
                }
                // Returns before the hammer code until phase 1 has created it; the hand glow above
                // keeps running meanwhile.
                if (ttHammer == null) return;

                // o martelo nasce: cresce do zero até o tamanho
                ttGrow = Mathf.MoveTowards(ttGrow, 1f, dt / .35f);
                // Smoothstep over 0.35 s, with a floor of 0.05 so the scale never reaches zero.
                float gm = ttGrow * ttGrow * (3f - 2f * ttGrow);
                ttHammer.localScale = Vector3.one * Mathf.Max(.05f, gm);
                var fwd = FlatFacing();
                // Rotation uses the current facing each frame, so the hammer turns with the
                // fighter even though its position stays on the target.
                if (ttPhaseNow == 1)
                {
                    // paira no alto
                    ttHammer.position = ttTarget + Vector3.up * (TitanSkyH + Mathf.Sin(t * 3f) * .3f);
                    // Bobs ±0.3 units and rocks ±3 degrees while hovering.
                    ttHammer.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(-35f + Mathf.Sin(t * 2f) * 3f, 0f, 0f);
                }
                else if (ttPhaseNow == 2)
                {
                    // A quadratic drop from 16 to 1.2 units over 0.32 s: at 0.16 s, k = 0.5, k² =
                    // 0.25 and the head is at 12.3.
                    ttFallT += dt;
                    float k = Mathf.Clamp01(ttFallT / TitanFall);
                    float sunk = Mathf.Lerp(TitanSkyH, 1.2f, k * k);
                    // After landing it sinks 1.2 units per second and stops at −1.2, two seconds
                    // later.
                    if (ttFallT > TitanFall) sunk = Mathf.Max(-1.2f, 1.2f - (ttFallT - TitanFall) * 1.2f);
                    ttHammer.position = ttTarget + Vector3.up * sunk;
                    // Pitch straightens from −35 to 0 during the drop, so the head lands face
                    // down.
                    ttHammer.rotation = Quaternion.LookRotation(fwd) * Quaternion.Euler(Mathf.Lerp(-35f, 0f, k), 0f, 0f);
                }

                // raios em volta do martelo
                if (UnityEngine.Random.value < dt * 18f)
                {
                    // About 18 bolts per second from points within 2.5 units of the hammer.
                    var p = ttHammer.position + UnityEngine.Random.insideUnitSphere * 2.5f;
                    Fx.Lightning(p, p + UnityEngine.Random.insideUnitSphere * 3f,
                        UnityEngine.Random.value < .4f ? Color.white : TitanC, .1f, 6, .14f);
                }
            }
        }

        // ---------------- Asas ----------------
        void BuildWings() { BuildWings(WingC, new Color(.75f, 1f, .8f), WingGold, 1.25f); }

        /// <summary>
        /// Builds two wing pivots behind the torso, each with a spine bar, seven feathers that
        /// shorten and step outward, a white line on each feather and glows on even feathers. The
        /// one-line overload supplies the green wings for kind 7; BuildSanctuary calls this with
        /// white wings.
        /// </summary>
        void BuildWings(Color main, Color alt, Color spine, float scale)
        {
            // Stored for UpdateWings; BuildSanctuary overwrites wingMote right after this call.
            wingMote = main;
            wingScale = scale;
            var parent = m.torso != null ? m.torso : m.root;
            var root = BodyRoot(parent, "AsasMagicas");
            // The back offset depends on the model's female flag: 0.20 or 0.22 units behind the
            // torso.
            float pale = m.female ? -.20f : -.22f;        // logo atrás das costas
            foreach (float side in new[] { -1f, 1f })
            {
                // Left pivot first, then right, the order UpdateWings relies on.
                var pivot = VoxelFactory.Pivot(root, new Vector3(side * .12f, .45f, pale - .04f), "asa");
                // The rest pose set here matches UpdateWings' pose at bat = 0.
                pivot.localRotation = Quaternion.Euler(0f, side * -18f, side * -12f);
                // Haste
                Cube(pivot, new Vector3(side * .75f, .42f, -.04f), new Vector3(1.50f, .08f, .06f), spine);
                // penas, cada uma um pouco mais curta
                for (int L = 0; L < 7; L++)
                {
                    // Feather L is 1.05 − 0.09·L long, so the outermost (L = 6) is 0.51; each one
                    // also steps 0.21 outward and 0.05 up.
                    float len = 1.05f - L * .09f;
                    Cube(pivot, new Vector3(side * (.20f + L * .21f), .38f - len * .5f + L * .05f, -.05f),
                        new Vector3(.18f, len, .04f), L % 2 == 0 ? main : alt);
                    // A thin white line just inside each feather, slightly in front of it.
                    Cube(pivot, new Vector3(side * (.20f + L * .21f) - side * .07f, .38f - len * .5f + L * .05f, -.06f),
                        new Vector3(.03f, len * .98f, .045f), Color.white);
                    // Glows on feathers 0, 2, 4 and 6, near their tips.
                    if (L % 2 == 0)
                        Glow(pivot, new Vector3(side * (.20f + L * .21f), .38f - len * .5f + L * .05f - len * .3f, -.15f),
                            new Color(main.r, main.g, main.b, .55f), .9f);
                }
                Glow(pivot, new Vector3(side * .7f, .2f, -.1f), new Color(main.r, main.g, main.b, .4f), 2.4f);
                // Starts at 5 percent; UpdateWings grows it to wingScale at 3 per second, which
                // takes 0.4 s to reach 1.25.
                pivot.localScale = Vector3.one * .05f;
                wings.Add(pivot);
            }
        }

        /// <summary>
        /// Grows each wing toward wingScale, flaps both with one sine at 5.5 radians per second
        /// (about 0.9 beats per second), mirrored by side, and drops motes.
        /// </summary>
        void UpdateWings(float dt)
        {
            for (int i = 0; i < wings.Count; i++)
            {
                var w = wings[i]; if (w == null) continue;
                // Index 0 is the left wing, matching the order of BuildWings.
                float side = i == 0 ? -1f : 1f;
                float sc = Mathf.MoveTowards(w.localScale.x, wingScale, dt * 3f);
                w.localScale = Vector3.one * sc;
                // batida suave
                float bat = Mathf.Sin(t * 5.5f);
                // With bat from −1 to 1 the yaw term side·(−18 + 26·bat) swings between −44 and 8
                // degrees, and the roll swings in step.
                w.localRotation = Quaternion.Euler(bat * 8f, side * (-18f + bat * 26f), side * (-12f - bat * 10f));
                // partículas que caem das asas
                if (UnityEngine.Random.value < dt * 7f)
                    using (NetSync.Local())
                        Fx.Mote(w.TransformPoint(new Vector3(side * UnityEngine.Random.Range(.3f, 1.4f), UnityEngine.Random.Range(-.4f, .4f), 0f)),
                            Vector3.down * .8f + UnityEngine.Random.insideUnitSphere * .4f, Color.white, wingMote, .07f, .9f, 0f);
            }
        }

        // ---------------- Olho da Morte ----------------
        void BuildDeadEye()
        {
            // Builds a red eye glow with a small cube on the head, a gold glow on each weapon
            // socket present, and a ground target of 28 gold marks at radius 1.3 with four red
            // ticks at 1.55.
            deGuns.Clear();
            // olho vermelho aceso na cabeça
            if (m.head != null)
            {
                // Made only when the model has a head; UpdateDeadEye checks for a missing eye.
                var bodyD = BodyRoot(m.head, "OlhoDaMorte");
                deEye = Glow(bodyD, new Vector3(.12f, .33f, .30f), new Color(DeadRed.r, DeadRed.g, DeadRed.b, .95f), .42f);
                Cube(bodyD, new Vector3(.12f, .33f, .285f), new Vector3(.09f, .05f, .02f), DeadRed);
            }
            // Each socket present gets its own body root and glow; a fighter with one weapon gets
            // one.
            foreach (var anchor in new[] { m.weaponSocket, m.weaponSocketL })
            {
                if (anchor == null) continue;
                var bodyD = BodyRoot(anchor, "CanoAceso");
                deGuns.Add(Glow(bodyD, new Vector3(0f, .05f, .4f), new Color(DeadGold.r, DeadGold.g, DeadGold.b, .8f), .7f));
            }
            // mira no chão
            var rootD = WorldRoot("MiraDaMorte");
            // The target is a world root, so it stays flat on the ground instead of tilting with
            // the fighter.
            deRing = rootD;
            for (int k = 0; k < 28; k++)
            {
                float a = (float)k / 28f * Mathf.PI * 2f;
                Cube(rootD, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.3f, new Vector3(.07f, .04f, .24f), DeadGold)
                    .localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
            for (int k = 0; k < 4; k++)
            {
                float a = k * Mathf.PI * .5f;
                Cube(rootD, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.55f, new Vector3(.42f, .05f, .08f), DeadRed)
                    .localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
        }

        void UpdateDeadEye(float dt)
        {
            if (deRing != null)
            {
                // a mira segue o herói no chão
                var p = f.transform.position;
                // The target sits on the terrain under the fighter, unless that is more than 3
                // units away in height, where it drops to the fighter's height.
                p.y = GroundAt(p);
                if (Mathf.Abs(p.y - f.transform.position.y) > 3f) p.y = f.transform.position.y;
                deRing.position = p + Vector3.up * .06f;
                // Spins at 70 degrees per second.
                deRing.rotation = Quaternion.Euler(0f, t * 70f, 0f);
            }
            if (deEye != null)
            {
                // The eye pulses ±20 percent at 9 radians per second and trails about 20 motes per
                // second behind the facing.
                float pulse = .42f * (1f + Mathf.Sin(t * 9f) * .2f);
                deEye.localScale = new Vector3(pulse, pulse, 1f);
                if (UnityEngine.Random.value < dt * 20f)
                    using (NetSync.Local())
                        Fx.Mote(deEye.position, -FlatFacing() * 1.6f + Vector3.up * .2f, DeadRed,
                            new Color(.4f, 0f, 0f), .05f, .35f, 0f);
            }
            for (int i = 0; i < deGuns.Count; i++)
            {
                var g = deGuns[i]; if (g == null) continue;
                // Each gun is offset 1.7 radians from the previous one so the two sockets do not
                // pulse together.
                float pulse = .7f * (1f + Mathf.Sin(t * 12f + i * 1.7f) * .2f);
                g.localScale = new Vector3(pulse, pulse, 1f);
            }
        }

        // ---------------- Flecha Divina ----------------
        void BuildCannons()
        {
            // Builds an arrow on each weapon socket: two crossed ribbon pairs, glows at the tip
            // and middle, and a wind child with three trailed points that UpdateCannons spins.
            // Sockets that are missing are skipped.
            foreach (var anchor in new[] { m.weaponSocket, m.weaponSocketL })
            {
                if (anchor == null) continue;
                var bodyA = BodyRoot(anchor, "FlechaDivina");
                // Shifts the arrow slightly up and forward so it starts in front of the grip.
                bodyA.localPosition = new Vector3(0f, .06f, .15f);
                foreach (bool xPlane in new[] { true, false })
                {
                    var glow = Ribbon(bodyA, 1.35f, .34f, new Color(CannonDeep.r, CannonDeep.g, CannonDeep.b, .35f), new Color(1f, 1f, 1f, .6f), xPlane);
                    var shell = Ribbon(bodyA, 1.30f, .12f, new Color(CannonC.r, CannonC.g, CannonC.b, .85f), Color.white, xPlane);
                    // Ribbon put the meshes in projMeshes; moving them to ownMeshes gives them to
                    // ClearExtra and keeps DissolveProjBlade from destroying them.
                    foreach (var me in new[] { glow, shell }) { projMeshes.Remove(me); ownMeshes.Add(me); }
                }
                // The tip glow sits at 1.30, the end of the shell ribbon.
                Glow(bodyA, new Vector3(0f, 0f, 1.30f), new Color(1f, .97f, .85f, .95f), .5f);
                Glow(bodyA, new Vector3(0f, 0f, .6f), new Color(CannonDeep.r, CannonDeep.g, CannonDeep.b, .4f), 1.3f);
                var wind = new GameObject("Vento").transform;
                wind.SetParent(bodyA, false);
                for (int i = 0; i < 3; i++)
                {
                    var w = new GameObject("Corrente" + i).transform;
                    w.SetParent(wind, false);
                    float an = i / 3f * Mathf.PI * 2f;
                    // Three points 120 degrees apart at radius 0.32, starting 0.2, 0.5 and 0.8
                    // along the arrow.
                    w.localPosition = new Vector3(Mathf.Cos(an) * .32f, Mathf.Sin(an) * .32f, .2f + i * .3f);
                    Trail(w, Color.white, CannonDeep, .09f, .28f);
                }
                cnWinds.Add(wind);
                // Starts at 10 percent; UpdateCannons grows it at 4 per second.
                bodyA.localScale = Vector3.one * .1f;
                cannons.Add(bodyA);
            }
            // Starts in the charging state until CannonParam says otherwise.
            cnPhase = 0;
        }

        /// <summary>
        /// Any value other than 1 counts as charging.
        /// </summary>
        void CannonParam(byte p) { cnPhase = p; }

        // A flecha cresce ao disparar; as correntes de vento giram em volta dela.
        void UpdateCannons(float dt)
        {
            // Eases each arrow toward scale 1 while charging or 1.7 while firing, with a ±5
            // percent pulse, draws motes into the tip, spins the wind and slides its points along
            // the arrow.
            float tgt = cnPhase == 1 ? 1.7f : 1f;
            cnSpin += dt * (cnPhase == 1 ? 900f : 420f);
            foreach (var c in cannons)
            {
                if (c == null) continue;
                float sc = Mathf.MoveTowards(c.localScale.x, tgt * (1f + Mathf.Sin(t * 9f) * .05f), dt * 4f);
                c.localScale = Vector3.one * sc;
                // Motes come about 9 times per second while charging and 40 while firing, and
                // start further out when firing.
                if (UnityEngine.Random.value < dt * (cnPhase == 1 ? 40f : 9f))
                    using (NetSync.Local())
                    {
                        // 1.3 in the arrow's own space, where the tip glow sits.
                        var hp = c.TransformPoint(new Vector3(0f, 0f, .15f + 1.15f));
                        var v = UnityEngine.Random.onUnitSphere * (cnPhase == 1 ? 1.4f : .6f);
                        // Velocity −v·4 points each mote back toward the tip.
                        Fx.Mote(hp + v, -v * 4f, Color.white, UnityEngine.Random.value < .5f ? CannonC : CannonDeep, .06f, .25f, 0f);
                    }
            }
            foreach (var w in cnWinds)
            {
                if (w == null) continue;
                w.localRotation = Quaternion.Euler(0f, 0f, cnSpin);
                for (int i = 0; i < w.childCount; i++)
                {
                    var ch = w.GetChild(i);
                    // Each point slides from 0.1 to 1.3 along the arrow and wraps, a third of a
                    // cycle apart; with the spin the trails draw a corkscrew. Example: point 1 at
                    // t = 0 sits at 0.5.
                    var lp = ch.localPosition; lp.z = .1f + Mathf.Repeat(t * 1.6f + i / 3f, 1f) * 1.2f;
                    ch.localPosition = lp;
                }
            }
        }

        // ---------------- Dragão Espiritual ----------------
        void BuildDragon()
        {
            // Builds DragonSegs segments under one world root: a detailed head at index 0, then
            // body segments tapering toward the tail with fins on every third and glows on every
            // fourth. All start tiny and UpdateDragon grows them.
            drRoot = WorldRoot("DragaoEspiritual");
            drSegs.Clear();
            for (int i = 0; i < DragonSegs; i++)
            {

                var seg = new GameObject("Seg" + i).transform;
                seg.SetParent(drRoot, false);

                // Index 0 is the head, with snout, mouth, horns, eyes, whiskers and a glow.
                if (i == 0)
                    // ---------------- cabeça ----------------
                {
                    Cube(seg, Vector3.zero, new Vector3(.5f, .38f, .6f), DragonC);
                    Cube(seg, new Vector3(0, -.05f, .42f), new Vector3(.38f, .24f, .36f), DragonC);     // focinho
                    Cube(seg, new Vector3(0, -.15f, .42f), new Vector3(.34f, .07f, .34f), DragonFin);    // boca
                    foreach (float s in new float[] { -1f, 1f })
                    {
                        Cube(seg, new Vector3(s * .16f, .28f, -.22f), new Vector3(.07f, .07f, .50f), DragonCore)
                            .localRotation = Quaternion.Euler(-30f, s * 15f, 0f);                    // chifre
                        Cube(seg, new Vector3(s * .2f, .08f, .22f), new Vector3(.08f, .07f, .06f), Color.white);               // olho
                        Cube(seg, new Vector3(s * .30f, -.08f, .50f), new Vector3(.03f, .03f, .55f), DragonCore)
                            .localRotation = Quaternion.Euler(10f, s * 40f, 0f);                     // bigode
                    }
                    Glow(seg, Vector3.zero, new Color(DragonC.r, DragonC.g, DragonC.b, .7f), 1.6f);
                }
                else
                {
                    // ---------------- corpo: afina até a cauda, barbatana a cada 3, brilho a cada 4 ----------------
                    float u = i / (DragonSegs - 1f);
                    // Size falls from about 0.35 at segment 1 to 0.10 at the last; each segment is
                    // 1.5 times longer than it is wide.
                    float sz = Mathf.Lerp(.36f, .10f, u);
                    Cube(seg, Vector3.zero, new Vector3(sz, sz, sz * 1.5f),
                        i % 2 == 0 ? DragonC : new Color(1f, .78f, .35f));
                    Cube(seg, new Vector3(0, -sz * .35f, 0), new Vector3(sz * .8f, sz * .3f, sz * 1.3f), DragonCore); // base clara
                    // Fins on segments 1, 4, …, 25 (nine) and glows on 2, 6, …, 22 (six), each
                    // glow four times the segment size.
                    if (i % 3 == 1) Cube(seg, new Vector3(0, sz * .6f, 0), new Vector3(.04f, sz * .7f, sz * .9f), DragonFin);   // barbatana
                    if (i % 4 == 2) Glow(seg, Vector3.zero, new Color(DragonC.r, DragonC.g, DragonC.b, .4f), sz * 4f);
                }
                // Starts at 5 percent; UpdateDragon grows each segment at 2.5 per second.
                seg.localScale = Vector3.one * .05f;
                drSegs.Add(seg);
            }
            drDashing = false;
        }

        // Em espiral em volta do herói; com param 1 avança à frente dele.
        void DragonParam(byte p)
        {
            // Starts the dash once: captures the flat facing and a start point 2.2 units above the
            // fighter; other params and repeated 1s are ignored.
            if (p == 1 && !drDashing)
            {
                drDashing = true;
                drDashT = 0f;
                drDir = FlatFacing();
                drStart = f.transform.position + Vector3.up * 2.2f;
            }
        }

        void UpdateDragon(float dt)
        {
            // Coils the segments around the fighter until the dash starts, then sends them along a
            // weaving path ahead, each segment trailing the one before.
            if (drRoot == null) return;
            var p = f.transform.position;
            if (!drDashing)
            {
                for (int i = 0; i < drSegs.Count; i++)
                {
                    float u = i / (DragonSegs - 1f);
                    // The body wraps 3.4π radians, about 1.7 turns, from head to tail, and the
                    // coil turns at 2.1 radians per second.
                    float ph = -t * 2.1f + u * Mathf.PI * 3.4f;             // espiral em volta do herói
                    float rr = .95f - u * .18f + Mathf.Sin(t * 3f + u * 7f) * .05f;
                    // The head sits 2.5 units up and the tail 0.25, with the radius shrinking from
                    // 0.95 to 0.77 plus a small wobble.
                    var tg = p + new Vector3(Mathf.Cos(ph) * rr, 2.5f - u * 2.25f + Mathf.Sin(t * 4f + u * 9f) * .08f, Mathf.Sin(ph) * rr);
                    var s = drSegs[i];
                    s.position = tg;
                    // Faces each segment along the spiral's tangent with a slight upward tilt.
                    s.rotation = Quaternion.LookRotation(new Vector3(Mathf.Sin(ph), .18f, -Mathf.Cos(ph)));
                    s.localScale = Vector3.one * Mathf.MoveTowards(s.localScale.x, 1f, dt * 2.5f);
                }
                if (UnityEngine.Random.value < dt * 10f)
                    using (NetSync.Local())
                        Fx.Mote(drSegs[UnityEngine.Random.Range(0, drSegs.Count)].position,
                            UnityEngine.Random.insideUnitSphere * .5f + Vector3.up * .6f, DragonCore, DragonC, .07f, .6f);
            }
            else
            {
                drDashT += dt;
                // k is the path distance reached by the head: 34 units over 0.85 s, then 8 more
                // per second; at 0.425 s, k = 17.
                float k = DragonDash * Mathf.Clamp01(drDashT / DragonDashTime) + Mathf.Max(0f, drDashT - DragonDashTime) * 8f;
                var side = Vector3.Cross(Vector3.up, drDir);
                for (int i = 0; i < drSegs.Count; i++)
                {
                    // Each segment lags 0.75·4.4·0.5 = 1.65 units behind the one before, so the
                    // last segment (index 25) lags 41.25 units.
                    float u = i * .75f * DragonDashScale * .5f;                     // atraso de cada segmento
                    // A segment whose lag exceeds k stays at the start of the path.
                    float dk = Mathf.Max(0f, k - u);
                    // The path weaves ±1.4 units sideways and ±0.8 up as distance grows, with a
                    // per-segment phase shift.
                    var tg = drStart + drDir * dk + side * Mathf.Sin(dk * .35f + i * .3f) * 1.4f + Vector3.up * Mathf.Sin(dk * .3f) * .8f;
                    var s = drSegs[i];
                    var prev = s.position;
                    s.position = tg;
                    var dv = tg - prev;
                    // Turns a segment only when it moved more than 0.02 units, so still segments
                    // keep their last heading.
                    if (dv.sqrMagnitude > .0004f) s.rotation = Quaternion.LookRotation(dv);
                    // Scale rises to 4.4 over the first 0.25 s and fades to zero between 1.05 s
                    // and 1.45 s.
                    s.localScale = Vector3.one * Mathf.Lerp(1f, DragonDashScale, Mathf.Clamp01(drDashT / .25f))
                                 * (1f - Mathf.Clamp01((drDashT - DragonDashTime - .2f) / .4f));
                }
                // Three motes per frame from the first 12 segments while the dash lasts, blown
                // backward.
                if (drDashT < DragonDashTime)
                    using (NetSync.Local())
                        for (int j = 0; j < 3; j++)
                            Fx.Mote(drSegs[UnityEngine.Random.Range(0, Mathf.Min(drSegs.Count, 12))].position + UnityEngine.Random.insideUnitSphere * 1.4f,
                                -drDir * 8f + UnityEngine.Random.insideUnitSphere * 3f, DragonCore, DragonFin, UnityEngine.Random.Range(.18f, .35f), .5f);
            }
        }

        // ---------------- Asas do Arcanjo ----------------
        // Três pares de asas brancas escalonadas, auréola dourada e luz em volta do corpo.
        void BuildArchangel()
        {
            // Builds three pairs of white wings behind the torso, largest on top and smallest at
            // the bottom, plus a halo above the head when the model has one and a glow on the
            // root. Wings are added pair by pair, left then right, so index i has pair i/2 and
            // side i mod 2, as UpdateArchangel expects.
            var root = BodyRoot(m.torso != null ? m.torso : m.root, "AsasDoArcanjo");
            // Same back offset rule as BuildWings.
            float pale = m.female ? -.20f : -.22f;
            for (int k = 0; k < 3; k++)
            foreach (float side in new[] { -1f, 1f })
            {
                // Pairs step down 0.22 and back 0.02 per level.
                var sun = VoxelFactory.Pivot(root, new Vector3(side * .10f, .55f - k * .22f, pale - .04f - k * .02f), "asa");
                // Scale 1.4 for the top pair, 1.1 for the middle and 0.8 for the bottom; the top
                // pair tilts up 25 degrees and the bottom down 25.
                float sc = k == 0 ? 1.4f : k == 2 ? .8f : 1.1f;
                float ang = k == 0 ? 25f : k == 2 ? -25f : 0f;
                for (int L = 0; L < 7; L++)
                {
                    // Feather length shortens 9 percent per step and follows the pair's scale.
                    float pen = (1f - L * .09f) * sc;
                    Cube(sun, new Vector3(side * (.2f + L * .2f) * sc, .3f - pen * .5f + L * .05f, -.05f),
                        new Vector3(.17f * sc, pen, .04f), L % 2 == 0 ? HolyWhite : new Color(1f, .95f, .78f));
                    // The outermost feather gets a gold tip.
                    if (L == 6) Cube(sun, new Vector3(side * (.2f + L * .2f) * sc, .3f - pen * .5f + L * .05f + pen * .3f, -.05f),
                        new Vector3(.18f * sc, pen * .4f, .045f), HolyC);
                    // Glows on feathers 0, 3 and 6.
                    if (L % 3 == 0) Glow(sun, new Vector3(side * (.2f + L * .2f) * sc, .3f - pen * .5f + L * .05f - pen * .3f, -.15f),
                        new Color(HolyC.r, HolyC.g, HolyC.b, .5f), .9f * sc);
                }
                Cube(sun, new Vector3(side * .7f * sc, .32f, -.04f), new Vector3(1.4f * sc, .07f, .06f), HolyC);
                sun.localRotation = Quaternion.Euler(0f, side * -20f, side * -ang);
                // Starts at 5 percent; UpdateArchangel grows it to 1.2.
                sun.localScale = Vector3.one * .05f;
                agWings.Add(sun);
            }
            if (m.head != null)
            {
                // Twenty cubes at radius 0.36, 0.9 units above the head, plus a glow.
                var hb = BodyRoot(m.head, "Aureola");
                agHalo = new GameObject("Anel").transform;
                agHalo.SetParent(hb, false);
                agHalo.localPosition = new Vector3(0, .9f, -.05f);
                for (int k = 0; k < 20; k++)
                {
                    float a = (float)k / 20f * Mathf.PI * 2f;
                    Cube(agHalo, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * .36f, new Vector3(.06f, .05f, .13f), HolyC)
                        .localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                }
                Glow(agHalo, Vector3.zero, new Color(HolyC.r, HolyC.g, HolyC.b, .6f), 1.2f);
            }
            agAura = BodyRoot(m.root, "LuzDoArcanjo");
            Glow(agAura, new Vector3(0, 1.2f, 0), new Color(HolyC.r, HolyC.g, HolyC.b, .35f), 3.6f);
        }

        void UpdateArchangel(float dt)
        {
            // Grows the wings to 1.2 at 2.5 per second, flaps them with each pair lagging 0.5
            // radians behind the one above so the beat ripples down, spins the halo at 40 degrees
            // per second and drops motes from a random wing.
            for (int i = 0; i < agWings.Count; i++)
            {
                var w = agWings[i]; if (w == null) continue;
                // Even indices are the left wings and odd the right, matching the build order.
                float side = i % 2 == 0 ? -1f : 1f;
                int k = i / 2;
                // Repeats the tilt of BuildArchangel, so the flap swings around each pair's own
                // rest angle.
                float ang = k == 0 ? 25f : k == 2 ? -25f : 0f;
                float sc = Mathf.MoveTowards(w.localScale.x, 1.2f, dt * 2.5f);
                w.localScale = Vector3.one * sc;
                float bat = Mathf.Sin(t * 2.6f - k * .5f);
                w.localRotation = Quaternion.Euler(bat * 5f, side * (-20f + bat * 18f), side * (-ang - bat * 8f));
            }
            if (agHalo != null) agHalo.localRotation = Quaternion.Euler(0f, t * 40f, 0f);
            // The count check keeps the random index valid.
            if (UnityEngine.Random.value < dt * 9f && agWings.Count > 0)
                using (NetSync.Local())
                {
                    var w = agWings[UnityEngine.Random.Range(0, agWings.Count)];
                    if (w != null) Fx.Mote(w.TransformPoint(new Vector3(UnityEngine.Random.Range(-1.4f, 1.4f), UnityEngine.Random.Range(-.6f, .2f), 0f)),
                        Vector3.down * .6f + UnityEngine.Random.insideUnitSphere * .3f, HolyWhite, HolyC, .08f, 1f, 0f);
                }
        }

        // ---------------- Santuário ----------------
        void BuildSanctuary()
        {
            // Reuses the wing builder with white wings at 1.45 scale, then switches the falling
            // motes to the sanctuary green; adds an 18-cube halo (every third white) when the
            // model has a head and a wide glow on the root.
            BuildWings(Color.white, new Color(.85f, 1f, .9f), SanctGold, 1.45f);
            wingMote = SanctC;
            if (m.head != null)
            {
                var hb = BodyRoot(m.head, "AureolaDoSantuario");
                scHalo = new GameObject("Anel").transform;
                scHalo.SetParent(hb, false);
                scHalo.localPosition = new Vector3(0, .9f, -.05f);
                for (int k = 0; k < 18; k++)
                {
                    float a = (float)k / 18f * Mathf.PI * 2f;
                    Cube(scHalo, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * .34f, new Vector3(.06f, .05f, .13f),
                        k % 3 == 0 ? Color.white : SanctGold).localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                }
                Glow(scHalo, Vector3.zero, new Color(SanctC.r, SanctC.g, SanctC.b, .55f), 1.2f);
            }
            var bodyAu = BodyRoot(m.root, "LuzDoSantuario");
            Glow(bodyAu, new Vector3(0, 1.2f, 0), new Color(SanctC.r, SanctC.g, SanctC.b, .30f), 3.8f);
        }

        void UpdateSanctuary(float dt)
        {
            // Halo turns at 45 degrees per second.
            if (scHalo != null) scHalo.localRotation = Quaternion.Euler(0f, t * 45f, 0f);
            // About 14 motes per second rise from random points 1 to 6 units around the fighter.
            if (UnityEngine.Random.value < dt * 14f)
                using (NetSync.Local())
                {
                    var a = UnityEngine.Random.value * Mathf.PI * 2f;
                    float rad = UnityEngine.Random.Range(1f, 6f);
                    var p = f.transform.position + new Vector3(Mathf.Cos(a) * rad, .1f, Mathf.Sin(a) * rad);
                    p.y = GroundAt(p) + .1f;
                    // Keeps the mote at the fighter's height when the terrain query is more than 3
                    // units off.
                    if (Mathf.Abs(p.y - f.transform.position.y) > 3f) p.y = f.transform.position.y;
                    Fx.Mote(p, Vector3.up * UnityEngine.Random.Range(1.2f, 2.4f), Color.white,
                        UnityEngine.Random.value < .5f ? SanctC : SanctGold, .08f, 1.1f, 0f);
                }
        }

        // ---------------- Show Lendário ----------------
        // Equalizador em círculo em volta do herói e brilho no instrumento.
        void BuildStage()
        {
            // Builds a ring of 20 bars at radius 1.7 around a world root, coloured in a repeating
            // cycle of four, with four glows at quarter turns and a glow on the instrument hand.
            stRoot = WorldRoot("ShowLendario");
            stBars.Clear();
            for (int k = 0; k < 20; k++)
            {
                float a = (float)k / 20f * Mathf.PI * 2f;
                var bar = new GameObject("Barra" + k).transform;
                bar.SetParent(stRoot, false);
                bar.localPosition = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 1.7f;
                bar.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
                var c = StageCols[k % StageCols.Length];
                // The bar cube is centred at 0.5 with height 1, so scaling the pivot's Y grows it
                // up from the ground; the white cap rides on top.
                Cube(bar, new Vector3(0, .5f, 0), new Vector3(.16f, 1f, .10f), c);
                Cube(bar, new Vector3(0, 1.02f, 0), new Vector3(.18f, .06f, .12f), Color.white);
                stBars.Add(bar);
            }
            for (int k = 0; k < 4; k++)
                Glow(stRoot, new Vector3(Mathf.Cos(k * 1.57f), .4f, Mathf.Sin(k * 1.57f)) * 1.7f,
                    new Color(StageCols[k].r, StageCols[k].g, StageCols[k].b, .5f), 1.6f);
            // Weapon socket first, then the right hand; with neither there is no instrument glow.
            var anchor = m.weaponSocket != null ? m.weaponSocket : m.handR;
            if (anchor != null)
            {
                var h = BodyRoot(anchor, "ViolaoAceso");
                Glow(h, new Vector3(0f, 0f, .30f), new Color(1f, .55f, .85f, .7f), 1.3f);
            }
        }

        void UpdateStage(float dt)
        {
            // Moves the ring to the fighter, spins it at 25 degrees per second, sets each bar's
            // height from its own sine and releases rising notes.
            if (stRoot == null) return;
            var p = f.transform.position;
            // Snaps to the terrain only when it is within 3 units of the fighter's height.
            float g0 = GroundAt(p); if (Mathf.Abs(g0 - p.y) < 3f) p.y = g0;
            stRoot.position = p + Vector3.up * .04f;
            stRoot.rotation = Quaternion.Euler(0f, t * 25f, 0f);
            // cada barra pulsa no seu próprio ritmo
            for (int k = 0; k < stBars.Count; k++)
            {
                // Speed runs from 5 to 10.2 radians per second by k mod 5, and the peak height by
                // k mod 3 is 1.15, 1.5 or 1.85, never below 0.25.
                var b = stBars[k]; if (b == null) continue;
                float pulse = .25f + Mathf.Abs(Mathf.Sin(t * (5f + (k % 5) * 1.3f) + k * .9f)) * (.9f + (k % 3) * .35f);
                b.localScale = new Vector3(1f, pulse, 1f);
            }
            // About eight notes per second, 2.2 units above the fighter.
            if (UnityEngine.Random.value < dt * 8f)
                using (NetSync.Local())
                {
                    // notas coloridas subindo acima do herói
                    var c = StageCols[UnityEngine.Random.Range(0, StageCols.Length)];
                    Fx.Mote(p + Vector3.up * 2.2f + UnityEngine.Random.insideUnitSphere * .8f,
                        Vector3.up * 1.4f + UnityEngine.Random.insideUnitSphere * .5f, Color.white, c, .1f, .9f, 0f);
                }
        }

        // ---------------- Furacão de Lâminas ----------------
        // Tornado de cubos em volta do herói e seis chakrams que orbitam; com param 1 o tornado
        // some e os chakrams voam para fora e voltam.
        void BuildBladeStorm()
        {
            // Builds a tornado of seven cube layers and six toothed chakrams under a world root
            // placed at the fighter; the tornado starts tiny and the chakrams begin in orbit.
            bsRoot = WorldRoot("FuracaoDeLaminas");
            bsRoot.position = f.transform.position;
            bsFunnel = new GameObject("Tornado").transform;
            bsFunnel.SetParent(bsRoot, false);
            // o tornado nasce pequeno e cresce
            bsFunnel.localScale = Vector3.one * .05f;
            // Layers rise 0.72 units each, widen from radius 0.75 to 3.27 and gain two cubes per
            // layer, from 10 to 22.
            for (int L = 0; L < 7; L++)
            {
                var layer = new GameObject("Camada" + L).transform;
                layer.SetParent(bsFunnel, false);
                layer.localPosition = new Vector3(0, .15f + L * .72f, 0);
                float r = .75f + L * .42f;
                int n = 10 + L * 2;
                for (int k = 0; k < n; k++)
                {
                    float a = (float)k / n * Mathf.PI * 2f;
                    Cube(layer, new Vector3(Mathf.Cos(a), Mathf.Sin(a * 3f) * .15f, Mathf.Sin(a)) * r,
                        new Vector3(.10f, .08f, .30f + r * .2f),
                        k % 3 == 0 ? Color.white : StormW).localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 20f);
                }
                // Glows on the four even layers.
                if (L % 2 == 0) Glow(layer, Vector3.zero, new Color(StormC.r, StormC.g, StormC.b, .35f), r * 1.8f);
            }
            // seis chakrams
            for (int i = 0; i < 6; i++)
            {
                // Each chakram has ten alternating teeth at radius 0.34 in its own XY plane, a
                // glow and a trail.
                var ring = new GameObject("Chakram" + i).transform;
                ring.SetParent(bsRoot, false);
                for (int k = 0; k < 10; k++)
                {
                    float an = k * 36f * Mathf.Deg2Rad;
                    Cube(ring, new Vector3(Mathf.Cos(an), Mathf.Sin(an), 0f) * .34f, new Vector3(.15f, .15f, .05f),
                        k % 2 == 1 ? StormC : new Color(.88f, .93f, 1f)).localRotation = Quaternion.Euler(0f, 0f, k * 36f);
                }
                Glow(ring, Vector3.zero, new Color(StormC.r, StormC.g, StormC.b, .6f), 1.1f);
                Trail(ring, StormC, StormW, .35f, .25f);
                bsRings.Add(ring);
            }
            // Starts in orbit mode.
            bsScatter = false;
        }

        void BladeStormParam(byte p)
        {
            // Launches once: records the time origin, the start point and the facing yaw; other
            // params and repeated 1s are ignored.
            if (p == 1 && !bsScatter)
            {
                bsScatter = true;
                bsT = 0f;
                bsFrom = f.transform.position + Vector3.up * 1.2f;
                bsYaw = Quaternion.LookRotation(FlatFacing()).eulerAngles.y;
            }
        }

        void UpdateBladeStorm(float dt)
        {
            // Follows the fighter, grows or shrinks the tornado, spins its layers and scatters
            // wind motes; moves the chakrams in orbit or along their out-and-back flight.
            if (bsRoot == null) return;
            bsRoot.position = f.transform.position;            // segue o herói
            // Identity rotation keeps the tornado upright; chakram rotations are set in world
            // space below.
            bsRoot.rotation = Quaternion.identity;
            if (bsFunnel != null)
            {
                float tgt = bsScatter ? 0f : 1f;
                // Grows at 2.2 per second before launch and shrinks at 3 per second after it, with
                // a 0.01 floor on the scale.
                float sc = Mathf.MoveTowards(bsFunnel.localScale.x, tgt, dt * (bsScatter ? 3f : 2.2f));
                bsFunnel.localScale = Vector3.one * Mathf.Max(.01f, sc);
                for (int L = 0; L < bsFunnel.childCount; L++)
                {
                    var layer = bsFunnel.GetChild(L);
                    float drift = L * .06f;
                    layer.localPosition = new Vector3(Mathf.Sin(t * 2.3f + L * .7f) * drift, .15f + L * .72f,
                        Mathf.Cos(t * 1.9f + L * .5f) * drift);
                    // Lower layers spin fastest: 520 degrees per second at the bottom down to 340
                    // at the top.
                    layer.localRotation = Quaternion.Euler(0f, t * (520f - L * 30f) + L * 25f, 0f);
                }
                // About 20 tangential motes per second, only before launch.
                if (!bsScatter && UnityEngine.Random.value < dt * 20f)
                    using (NetSync.Local())
                    {
                        var an = UnityEngine.Random.value * Mathf.PI * 2f;
                        float rad = UnityEngine.Random.Range(1.5f, 4f);
                        Fx.Mote(bsRoot.position + new Vector3(Mathf.Cos(an) * rad, UnityEngine.Random.Range(.2f, 1.5f), Mathf.Sin(an) * rad),
                            new Vector3(-Mathf.Sin(an), 0f, Mathf.Cos(an)) * 8f + Vector3.up * 3f, Color.white, StormW, UnityEngine.Random.Range(.06f, .12f), .6f, 0f);
                    }
            }
            for (int i = 0; i < bsRings.Count; i++)
            {
                var ring = bsRings[i]; if (ring == null) continue;
                // The chakrams orbit at radius 2.5, 60 degrees apart, at heights 0.8, 1.55 and 2.3
                // by i mod 3, each spinning 900 degrees per second on its own axis.
                Vector3 tgt;
                if (!bsScatter)
                {
                    // orbitam em volta do herói em alturas diferentes
                    float an = t * 4.2f + i * Mathf.PI / 3f;
                    tgt = bsRoot.position + new Vector3(Mathf.Cos(an) * 2.5f, .8f + (i % 3) * .75f + Mathf.Sin(t * 3f + i) * .25f, Mathf.Sin(an) * 2.5f);
                    ring.rotation = Quaternion.LookRotation(new Vector3(-Mathf.Sin(an), 0f, Mathf.Cos(an))) * Quaternion.Euler(0f, 90f, t * 900f);
                }
                else
                {
                    // voam em leque para fora e voltam ao herói
                    bsT += i == 0 ? dt : 0f;
                    // The timer advances once per frame, on chakram 0, before the others read it.
                    var an = Quaternion.Euler(0f, bsYaw + i * 60f, 0f) * Vector3.forward;
                    // Six directions 60 degrees apart, starting at the launch facing, together a
                    // full circle, each reaching ChakramReach units from the launch point.
                    var path = bsFrom + an * ChakramReach;
                    // The return target follows the fighter, so the chakrams come back to where
                    // the fighter is now.
                    var home = bsRoot.position + Vector3.up * 1.2f;
                    Vector3 p;
                    if (bsT < ChakramOut)
                    {
                        float a = bsT / ChakramOut;
                        // Ease-out outward over 0.45 s: at 0.225 s, a = 0.5 and the chakram is 75
                        // percent of the way, 9 units out.
                        p = Vector3.Lerp(bsFrom, path, 1f - (1f - a) * (1f - a));
                    }
                    else
                    {
                        float a = Mathf.Clamp01((bsT - ChakramOut) / ChakramBack);
                        // Ease-in back over 0.5 s; at the end the chakram is hidden, about 0.95 s
                        // after launch.
                        p = Vector3.Lerp(path, home, a * a);
                        if (a >= 1f) ring.gameObject.SetActive(false);
                    }
                    ring.rotation = Quaternion.LookRotation(an) * Quaternion.Euler(90f, 0f, t * 1400f);
                    tgt = p;
                }
                ring.position = tgt;
            }
        }

        // ---------------- Dragoon ----------------
        // Chifres, escamas nos braços, asas espectrais, cauda e aura azul; com param 1 tudo se recolhe.
        void BuildDragoon()
        {
            // Builds horns and crest, arm scales, two spectral wings, a seven-segment tail and an
            // aura on the available bones, with colours from DragonLook. Every root is collected
            // in dgParts and started at 5 percent so UpdateDragoon can grow them together; the
            // wing root and tail root are always added.
            dgWings.Clear();
            dgTail.Clear();
            dgParts.Clear();
            // Matches the 5 percent starting scale, so the first UpdateDragoon grows from there
            // rather than jumping.
            dgK = .05f;
            dgWant = 1f;
            Color blue = new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, .6f);
            Color deep = new Color(DragonLook.Deep.r, DragonLook.Deep.g, DragonLook.Deep.b, .55f);
            Color core = new Color(DragonLook.Core.r, DragonLook.Core.g, DragonLook.Core.b, .7f);
            Color red = new Color(DragonLook.Red.r, DragonLook.Red.g, DragonLook.Red.b, .85f);

            // chifres e crista
            if (m.head != null)
            {
                // Two pairs of horns and three crest cubes, made only when the model has a head.
                var horns = BodyRoot(m.head, "ChifresDoDragao");
                foreach (float s in new[] { -1f, 1f })
                {
                    DragonLook.GCube(horns, new Vector3(s * .17f, .52f, -.1f), new Vector3(.07f, .07f, .38f), blue)
                        .localRotation = Quaternion.Euler(-38f, s * 14f, 0f);
                    DragonLook.GCube(horns, new Vector3(s * .25f, .42f, -.04f), new Vector3(.05f, .05f, .24f), red)
                        .localRotation = Quaternion.Euler(-18f, s * 38f, 0f);
                }
                for (int k = 0; k < 3; k++)
                    DragonLook.GCube(horns, new Vector3(0f, .55f - k * .02f, .06f - k * .13f), new Vector3(.03f, .09f - k * .015f, .08f), red);
                Glow(horns, new Vector3(0f, .45f, .2f), new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, .45f), .6f);
                dgParts.Add(horns);
            }

            // escamas nos braços
            float armW = m.female ? .16f : .21f;
            // Scale width follows the female flag: 0.16 or 0.21 across.
            foreach (var arm in new[] { m.armL, m.armR })
            {
                if (arm == null) continue;
                // Side is +1 for the right arm and −1 for the left, mirroring the spike.
                float side = arm == m.armR ? 1f : -1f;
                var scales = BodyRoot(arm, "EscamasDoDragao");
                // Four bands step down the upper arm and narrow slightly, alternating blue and
                // deep.
                for (int k = 0; k < 4; k++)
                    DragonLook.GCube(scales, new Vector3(0f, -.02f - k * .12f, -.005f),
                        new Vector3(armW + .11f - k * .025f, .05f, armW + .13f - k * .02f), k % 2 == 0 ? blue : deep);
                DragonLook.GCube(scales, new Vector3(side * .07f, .07f, -.04f), new Vector3(.06f, .2f, .06f), red)
                    .localRotation = Quaternion.Euler(-15f, 0f, side * -28f);
                // A pale band at 0.5 below the shoulder.
                DragonLook.GCube(scales, new Vector3(0f, -.5f, .01f), new Vector3(armW + .08f, .06f, armW + .1f), core);
                dgParts.Add(scales);
            }

            // asas espectrais
            var back = BodyRoot(m.torso != null ? m.torso : m.root, "AsasDoDragao");
            // Same back offset rule as BuildWings.
            float pale = m.female ? -.20f : -.22f;
            foreach (float side in new[] { -1f, 1f })
            {
                // Both wings are pitched 64 degrees back and splayed 26 degrees outward by side.
                var rot = Quaternion.Euler(-64f, 0f, 0f) * Quaternion.Euler(0f, side * -26f, 0f);
                var wing = SpectralWing.Build(back, new Vector3(side * .13f, .42f, pale - .04f), rot, side, 1.9f, 1f, 4);
                wing.scaleMul = 1.15f;
                dgWings.Add(wing);
            }
            Glow(back, new Vector3(0f, .45f, pale - .1f), new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, .3f), 2.4f);
            dgParts.Add(back);

            // cauda em segmentos encadeados
            var tail = BodyRoot(m.hips != null ? m.hips : m.root, "CaudaDoDragao");
            // Each tail segment is parented to the one before, so the chain bends from the hips.
            Transform prev = tail;
            Vector3 at = new Vector3(0f, .05f, -.2f);
            // Width narrows from 0.2 at the base to 0.06 at the tip; every odd segment adds a red
            // spine.
            for (int k = 0; k < 7; k++)
            {
                var seg = VoxelFactory.Pivot(prev, at, "cauda" + k);
                float w = Mathf.Lerp(.2f, .06f, k / 6f);
                DragonLook.GCube(seg, new Vector3(0f, 0f, -.11f), new Vector3(w, w * .85f, .24f), k % 2 == 0 ? blue : deep);
                if (k % 2 == 1)
                    DragonLook.GCube(seg, new Vector3(0f, w * .55f, -.11f), new Vector3(.025f, w * .5f, .1f), red);
                // The last segment carries the red tip fin, two faint side fins and a red glow.
                if (k == 6)
                {
                    DragonLook.GCube(seg, new Vector3(0f, 0f, -.3f), new Vector3(.02f, .16f, .16f), red)
                        .localRotation = Quaternion.Euler(45f, 0f, 0f);
                    for (int s = -1; s <= 1; s += 2)
                        DragonLook.GCube(seg, new Vector3(0f, s * .06f, -.2f), new Vector3(.015f, .1f, .3f),
                            new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, .35f)).localRotation = Quaternion.Euler(s * 24f, 0f, 0f);
                    Glow(seg, new Vector3(0f, 0f, -.3f), new Color(DragonLook.Red.r, DragonLook.Red.g, DragonLook.Red.b, .5f), .45f);
                }
                else if (k % 2 == 0)
                    DragonLook.GCube(seg, new Vector3(0f, -w * .35f, -.11f), new Vector3(w * .7f, w * .2f, .2f), core);
                dgTail.Add(seg);
                prev = seg;
                // After the first segment the offset no longer drops, so the tail runs straight
                // back 0.22 per segment.
                at = new Vector3(0f, 0f, -.22f);
            }
            dgParts.Add(tail);

            if (m.torso != null)
            {
                var aura = BodyRoot(m.torso, "AuraDoDragao");
                Glow(aura, new Vector3(0f, .4f, 0f), new Color(DragonLook.Blue.r, DragonLook.Blue.g, DragonLook.Blue.b, .25f), 2.4f);
                dgParts.Add(aura);
            }

            // All roots start at 5 percent; the tail segments and wing parts are scaled with their
            // roots.
            foreach (var part in dgParts)
                if (part != null) part.localScale = Vector3.one * .05f;
        }

        /// <summary>
        /// Param 1 retracts the look; any other value shows it.
        /// </summary>
        void DragoonParam(byte p) { dgWant = p == 1 ? 0f : 1f; }

        /// <summary>
        /// Eases dgK toward dgWant, scales every root by a smoothstep of it, drives the wings,
        /// sways the tail, sheds motes and bursts once when a retraction passes the midpoint.
        /// </summary>
        void UpdateDragoon(float dt)
        {
            float was = dgK;
            // Grows at 2.5 per second (0.05 to 1 in about 0.38 s) and retracts at 3.5 (1 to 0 in
            // about 0.29 s).
            dgK = Mathf.MoveTowards(dgK, dgWant, dt * (dgWant > dgK ? 2.5f : 3.5f));
            // The 0.001 floor keeps the scale from reaching zero.
            float sc = Mathf.Max(.001f, Mathf.SmoothStep(0f, 1f, dgK));
            foreach (var part in dgParts)
                if (part != null) part.localScale = Vector3.one * sc;
            for (int i = 0; i < dgWings.Count; i++)
            {
                var w = dgWings[i]; if (w == null) continue;
                // Both calls take dgK, so the wings follow the same amount as the other parts.
                w.Drive(dt, dgK, 4.6f, 22f + Mathf.Sin(t * .8f) * 6f);
                w.Shed(dt, 7f * dgK, 1f);
            }
            for (int i = 0; i < dgTail.Count; i++)
            {
                var s = dgTail[i]; if (s == null) continue;
                // The first segment tilts 22 degrees and the rest 6 more each; the side sway grows
                // toward the tip (8 + 2·i degrees) and each segment lags 0.55 radians, so a wave
                // runs down the tail.
                s.localRotation = Quaternion.Euler((i == 0 ? 22f : 6f) + Mathf.Sin(t * 2.4f + i * .6f) * 4f,
                    Mathf.Sin(t * 2f - i * .55f) * (8f + i * 2f), 0f);
            }
            if (m == null || m.root == null) return;
            using (NetSync.Local())
            {
                // About nine motes per second from a random part while the look is above 30
                // percent.
                if (dgK > .3f && UnityEngine.Random.value < dt * 9f)
                {
                    var part = dgParts[UnityEngine.Random.Range(0, dgParts.Count)];
                    if (part != null)
                    {
                        bool hot = UnityEngine.Random.value < .3f;
                        Fx.Mote(part.position + UnityEngine.Random.insideUnitSphere * .25f, Vector3.up * UnityEngine.Random.Range(.8f, 1.6f),
                            DragonLook.Core, hot ? DragonLook.Red : DragonLook.Blue, UnityEngine.Random.Range(.05f, .1f), .5f, -.5f);
                    }
                }
                // ao recolher, as peças se desfazem em faíscas
                if (was > .6f && dgK <= .6f && dgWant < .5f)
                {
                    // Fires only on the frame dgK crosses 0.6 downward during a retraction, so it
                    // happens once per retraction.
                    foreach (var part in dgParts)
                        if (part != null) Fx.Burst(part.position, DragonLook.Blue, 6, 3f, .08f, .5f, -1f, 1f, DragonLook.Core);
                    foreach (var w in dgWings)
                        if (w != null) w.Burst(3);
                }
            }
        }

        /// <summary>
        /// Forgets the dragoon parts and resets the amounts; the objects are destroyed with the
        /// body roots in ClearExtra.
        /// </summary>
        void ClearDragoon()
        {
            dgWings.Clear();
            dgTail.Clear();
            dgParts.Clear();
            dgK = 0f;
            dgWant = 1f;
        }
    }
}
