// Stand-in for UnityEngine.ParticleSystem (Unity can't be had here): the system and its modules keep the settings
// they are given (modules are views onto the system, as in the engine); Play/Stop/Pause keep a plain state;
// no particle is simulated or drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Modules are structs that hold only the owning system, so a setting written through any
    /// module copy lands in the system's own fields and is seen by every later copy. Play, Pause
    /// and Stop only flip two flags on this system, or on it and every child system including
    /// inactive ones. The state read back through isPlaying, isEmitting and isPaused comes from
    /// those two flags alone; Clear and Emit leave everything unchanged.
    /// </summary>
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Donut = 17 }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard }
    public enum ParticleSystemRenderSpace { View }
    public enum ParticleSystemScalingMode { Hierarchy, Local }
    public enum ParticleSystemCullingMode { Pause }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoConstants }
    public enum ParticleSystemShapeMultiModeValue { BurstSpread }
    public enum ParticleSystemAnimationType { WholeSheet }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            /// <summary>
            /// constantMin, curveMultiplier and curve are internal here, while Unity exposes them
            /// publicly, so outside code can set these values only through the constructors.
            /// </summary>
            internal float constantMin { get; set; }
            public float constantMax { get; set; }
            internal float curveMultiplier { get; set; }
            internal AnimationCurve curve { get; set; }

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant; constantMax = constant;
            }
            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max;
            }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve;
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            /// <summary>
            /// color is its own field here, while in Unity it reads and writes colorMax. Setting
            /// color after building a TwoColors value therefore leaves colorMax as it was, and the
            /// same holds for gradient and gradientMax.
            /// </summary>
            public Color color { get; set; }
            internal Color colorMin { get; set; }
            internal Color colorMax { get; set; }
            internal Gradient gradient { get; set; }
            internal Gradient gradientMin { get; set; }
            internal Gradient gradientMax { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; color = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; gradient = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            internal float time { get; set; }
            internal short minCount { get; set; }
            internal short maxCount { get; set; }
            internal int cycleCount { get; set; }
            internal float repeatInterval { get; set; }
            public float probability { get; set; }
            public Burst(float time, short count) : this(time, count, count, 1, 0.01f) { }
            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval)
            {
                this.time = time; this.minCount = minCount; this.maxCount = maxCount;
                this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; probability = 1f;
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        // Os módulos são vistas para estes campos do próprio sistema, como no motor.
        internal float vDuration = 5f;
        internal MinMaxCurve vGravityModifier = 0f;
        internal bool vLoop = true, vPlayOnAwake = true, vUseUnscaledTime, vStartSize3D;
        internal int vMaxParticles = 1000;
        internal MinMaxCurve vStartLifetime = 5f, vStartSpeed = 5f, vStartSize = 1f, vStartSizeX = 1f, vStartSizeY = 1f, vStartSizeZ = 1f, vStartRotation = 0f;
        internal MinMaxGradient vStartColor = new Color(1f, 1f, 1f, 1f);
        internal ParticleSystemSimulationSpace vSimulationSpace;
        internal ParticleSystemScalingMode vScalingMode = ParticleSystemScalingMode.Local;
        internal ParticleSystemCullingMode vCullingMode;

        internal bool vEmissionOn = true;
        internal MinMaxCurve vRateOverTime = 10f, vRateOverDistance = 0f;
        internal Burst[] vBursts = new Burst[0];

        internal bool vShapeOn = true;
        internal ParticleSystemShapeType vShapeType = ParticleSystemShapeType.Cone;
        internal float vRadius = 1f, vRadiusThickness = 1f, vAngle = 25f, vRandomDirectionAmount;
        internal Vector3 vShapeScale = Vector3.one, vShapeRotation, vShapePosition;
        internal ParticleSystemShapeMultiModeValue vArcMode;
        internal float vArcSpread;

        internal bool vColorOn; internal MinMaxGradient vColorOverLifetime = new Color(1f, 1f, 1f, 1f);
        internal bool vSizeOn; internal MinMaxCurve vSizeOverLifetime = 1f;
        internal bool vVelOn; internal ParticleSystemSimulationSpace vVelSpace;
        internal MinMaxCurve vVelX = 0f, vVelY = 0f, vVelZ = 0f, vOrbX = 0f, vOrbY = 0f, vOrbZ = 0f, vRadial = 0f;
        internal bool vNoiseOn; internal MinMaxCurve vNoiseStrength = 1f, vScrollSpeed = 0f; internal float vFrequency = 0.5f;
        internal bool vRotOn; internal MinMaxCurve vRotZ = 0f;
        internal bool vCollisionOn;
        internal bool vSheetOn; internal int vTilesX = 1, vTilesY = 1, vCycles = 1;
        internal ParticleSystemAnimationType vAnimation; internal MinMaxCurve vFrameOverTime = 0f, vStartFrame = 0f;

        bool playing, paused;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);
        public CollisionModule collision => new CollisionModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public bool isPlaying => playing && !paused;
        public bool isEmitting => playing && !paused;
        public bool isPaused => paused;

        // Filhos seguem o pai quando withChildren é verdadeiro. Sem partículas vivas, parar encerra o sistema na hora.
        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren) { a(this); return; }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) a(ps);
        }

        public void Play(bool withChildren = true) => Each(withChildren, ps => { ps.playing = true; ps.paused = false; });
        public void Pause(bool withChildren = true) => Each(withChildren, ps => { if (ps.playing) ps.paused = true; });
        /// <summary>
        /// stopBehavior is ignored here. In Unity, StopEmittingAndClear also removes live
        /// particles, while StopEmitting lets them finish. Here both only clear the playing and
        /// paused flags.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            Each(withChildren, ps => { ps.playing = false; ps.paused = false; });
        /// <summary>
        /// Empty in this stub; in Unity, Clear removes all live particles from the system and, by
        /// default, from its children.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Both Emit overloads do nothing here, while Unity spawns count particles at once. No
        /// particle count or state changes, and the EmitParams values are discarded.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }

        public struct MainModule
        {
            readonly ParticleSystem d;
            internal MainModule(ParticleSystem d) { this.d = d; }
            public float duration { get => d.vDuration; set => d.vDuration = value; }
            public bool loop { get => d.vLoop; set => d.vLoop = value; }
            public bool playOnAwake { get => d.vPlayOnAwake; set => d.vPlayOnAwake = value; }
            public int maxParticles { get => d.vMaxParticles; set => d.vMaxParticles = value; }
            public MinMaxCurve startLifetime { get => d.vStartLifetime; set => d.vStartLifetime = value; }
            public MinMaxCurve startSpeed { get => d.vStartSpeed; set => d.vStartSpeed = value; }
            public MinMaxCurve startSize { get => d.vStartSize; set => d.vStartSize = value; }
            public bool startSize3D { get => d.vStartSize3D; set => d.vStartSize3D = value; }
            public MinMaxCurve startSizeX { get => d.vStartSizeX; set => d.vStartSizeX = value; }
            public MinMaxCurve startSizeY { get => d.vStartSizeY; set => d.vStartSizeY = value; }
            public MinMaxCurve startSizeZ { get => d.vStartSizeZ; set => d.vStartSizeZ = value; }
            public MinMaxCurve startRotation { get => d.vStartRotation; set => d.vStartRotation = value; }
            public MinMaxGradient startColor { get => d.vStartColor; set => d.vStartColor = value; }
            public MinMaxCurve gravityModifier { get => d.vGravityModifier; set => d.vGravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => d.vSimulationSpace; set => d.vSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => d.vScalingMode; set => d.vScalingMode = value; }
            public ParticleSystemCullingMode cullingMode { get => d.vCullingMode; set => d.vCullingMode = value; }
            public bool useUnscaledTime { get => d.vUseUnscaledTime; set => d.vUseUnscaledTime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem d;
            internal EmissionModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vEmissionOn; set => d.vEmissionOn = value; }
            public MinMaxCurve rateOverTime { get => d.vRateOverTime; set => d.vRateOverTime = value; }
            public float rateOverTimeMultiplier
            {
                get => d.vRateOverTime.mode == ParticleSystemCurveMode.Curve ? d.vRateOverTime.curveMultiplier : d.vRateOverTime.constant;
                set { var c = d.vRateOverTime; if (c.mode == ParticleSystemCurveMode.Curve) c.curveMultiplier = value; else c.constant = value; d.vRateOverTime = c; }
            }
            public MinMaxCurve rateOverDistance { get => d.vRateOverDistance; set => d.vRateOverDistance = value; }
            public void SetBursts(Burst[] bursts) => d.vBursts = (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            readonly ParticleSystem d;
            internal ShapeModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vShapeOn; set => d.vShapeOn = value; }
            public ParticleSystemShapeType shapeType { get => d.vShapeType; set => d.vShapeType = value; }
            public float radius { get => d.vRadius; set => d.vRadius = value; }
            public float radiusThickness { get => d.vRadiusThickness; set => d.vRadiusThickness = value; }
            public float angle { get => d.vAngle; set => d.vAngle = value; }
            public float randomDirectionAmount { get => d.vRandomDirectionAmount; set => d.vRandomDirectionAmount = value; }
            public Vector3 scale { get => d.vShapeScale; set => d.vShapeScale = value; }
            public Vector3 rotation { get => d.vShapeRotation; set => d.vShapeRotation = value; }
            public Vector3 position { get => d.vShapePosition; set => d.vShapePosition = value; }
            public ParticleSystemShapeMultiModeValue arcMode { get => d.vArcMode; set => d.vArcMode = value; }
            public float arcSpread { get => d.vArcSpread; set => d.vArcSpread = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem d;
            internal ColorOverLifetimeModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vColorOn; set => d.vColorOn = value; }
            public MinMaxGradient color { get => d.vColorOverLifetime; set => d.vColorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem d;
            internal SizeOverLifetimeModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vSizeOn; set => d.vSizeOn = value; }
            public MinMaxCurve size { get => d.vSizeOverLifetime; set => d.vSizeOverLifetime = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem d;
            internal VelocityOverLifetimeModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vVelOn; set => d.vVelOn = value; }
            public ParticleSystemSimulationSpace space { get => d.vVelSpace; set => d.vVelSpace = value; }
            public MinMaxCurve x { get => d.vVelX; set => d.vVelX = value; }
            public MinMaxCurve y { get => d.vVelY; set => d.vVelY = value; }
            public MinMaxCurve z { get => d.vVelZ; set => d.vVelZ = value; }
            public MinMaxCurve orbitalX { get => d.vOrbX; set => d.vOrbX = value; }
            public MinMaxCurve orbitalY { get => d.vOrbY; set => d.vOrbY = value; }
            public MinMaxCurve orbitalZ { get => d.vOrbZ; set => d.vOrbZ = value; }
            public MinMaxCurve radial { get => d.vRadial; set => d.vRadial = value; }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem d;
            internal NoiseModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vNoiseOn; set => d.vNoiseOn = value; }
            public MinMaxCurve strength { get => d.vNoiseStrength; set => d.vNoiseStrength = value; }
            public float frequency { get => d.vFrequency; set => d.vFrequency = value; }
            public MinMaxCurve scrollSpeed { get => d.vScrollSpeed; set => d.vScrollSpeed = value; }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem d;
            internal RotationOverLifetimeModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vRotOn; set => d.vRotOn = value; }
            public MinMaxCurve z { get => d.vRotZ; set => d.vRotZ = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem d;
            internal CollisionModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vCollisionOn; set => d.vCollisionOn = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem d;
            internal TextureSheetAnimationModule(ParticleSystem d) { this.d = d; }
            public bool enabled { get => d.vSheetOn; set => d.vSheetOn = value; }
            public int numTilesX { get => d.vTilesX; set => d.vTilesX = value; }
            public int numTilesY { get => d.vTilesY; set => d.vTilesY = value; }
            public ParticleSystemAnimationType animation { get => d.vAnimation; set => d.vAnimation = value; }
            public MinMaxCurve frameOverTime { get => d.vFrameOverTime; set => d.vFrameOverTime = value; }
            public MinMaxCurve startFrame { get => d.vStartFrame; set => d.vStartFrame = value; }
            public int cycleCount { get => d.vCycles; set => d.vCycles = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float sortingFudge { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
    }
}
