/*
 * Holds the working state of a kart race mode, builds the procedural meshes for two motorbike
 * bodies and their add-on effect pieces, and poses the rider's joints each time it is called.
 * MotoViper and MotoStorm add boxes to a body builder and a glow builder, then fill vm.rings and
 * vm.exhaust and return a local point. BuildExtras reads vm.exhaust.Length to size vm.flames, so
 * it expects a body method to have run first. PoseRider starts from a base pose for bike or kart,
 * then blends glide, cheer, flail and throw overlays in that order, so later overlays win where
 * their weights are high.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        private bool prevArena = true, prevStorm = true, restoreWorld = true;
        private float savedFov = -1f, fovNow = 64f;
        private float netEndAt = -1f;
        private float lapEst = 40f; int trackId = -1;

        private readonly List<Driver> drivers = new List<Driver>();
        private readonly Dictionary<ulong, Mate> mates = new Dictionary<ulong, Mate>();
        private readonly List<KPath> branches = new List<KPath>();
        private readonly System.Random rng = new System.Random();
        Kind kind = Kind.Race;
        /// <summary>
        /// Starts with one entry, so indexing slot 0 works before any track list is assigned.
        /// </summary>
        int[] raceTracks = new int[1];
        int laps = 3, botLevel = 1, cc = 1, botTotal = 8;
        bool itemsOn = true;
        readonly List<SeatInfo> lineup = new List<SeatInfo>();
        /// <summary>
        /// Both arrays have eight slots, matching the eight entries of order and the default
        /// botTotal of 8.
        /// </summary>
        readonly int[] gpPoints = new int[8], lastGain = new int[8];
        /// <summary>
        /// float.MaxValue is above any finite time, so endAt stays beyond reach until it is
        /// replaced.
        /// </summary>
        float endAt = float.MaxValue, stormBirdT = 99;
        readonly Driver[] order = new Driver[8];

        int selPaint = -1;
        bool prevRig = true;
        Vector3 camUp = Vector3.up; Quaternion camRot = Quaternion.identity;
        float miniEndAt = -1, bestRtt = 9;
        int menuBots = 7, garageVehBuilt = -1, garagePaintBuilt = -99, countBeep = -1, lastRollShow = -1;

        KTheme[] zoneThemes = new KTheme[5];
        readonly List<TNode> tn = new List<TNode>();
        /// <summary>
        /// NaN compares false against every value, itself included, so any test of tBank has to use
        /// float.IsNaN.
        /// </summary>
        float tHalf = 9, tSh = 3, tBank = float.NaN;
        byte tRails = 3;
        readonly List<Zone> zones = new List<Zone>();
        readonly List<Spot> spotDefs = new List<Spot>();
        readonly List<KDyn> dyns = new List<KDyn>();
        readonly List<Action> dynMakers = new List<Action>();
        /// <summary>
        /// An empty array rather than null, so its Length reads 0 before a path is built.
        /// </summary>
        float[] pathTd = new float[0];
        readonly List<BranchDef> branchDefs = new List<BranchDef>();
        readonly List<KRamp> ramps = new List<KRamp>();
        readonly List<KBoost> boosts = new List<KBoost>();
        readonly List<Proj> projs = new List<Proj>();
        readonly List<KBox> boxes = new List<KBox>(), repairs = new List<KBox>();
        readonly List<KRing> speedRings = new List<KRing>();
        readonly List<Debris> debris = new List<Debris>();
        readonly List<GFrame> ghostRec = new List<GFrame>();
        readonly List<Breath> breaths = new List<Breath>();
        readonly Transform[] lampRed = new Transform[3], lampGreen = new Transform[3];
        float lampPrevT = -99;
        readonly Dictionary<long, WorldGen.MB> chunks = new Dictionary<long, WorldGen.MB>();
        readonly List<Transform> decoSpin = new List<Transform>();
        readonly List<Bob> decoBob = new List<Bob>();

        private Vector3 MotoViper(VModel vm, WorldGen.MB mb, WorldGen.MB g, Color p, Color rune)
        {
            Color dark = new Color(.12f, .08f, .16f);
            Color bone = new Color(.85f, .8f, .9f);
            // The main hull is 2.1 long and centred slightly forward at z .1; the nose box that
            // follows sits ahead of it and is pitched 14°.
            OBox(mb, new Vector3(0f, .62f, .1f), new Vector3(.6f, .32f, 2.1f), Quaternion.identity, p, false, true);
            OBox(mb, new Vector3(0f, .6f, 1.3f), new Vector3(.5f, .26f, .6f), Quaternion.Euler(14f, 0f, 0f), Dk(p, .8f), false, true);
            // s takes -1 then 1, so every piece in this loop is mirrored across x; the 10° yaw is
            // also multiplied by s so the two front pieces angle symmetrically.
            foreach (float s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s * .18f, .48f, 1.68f), new Vector3(.08f, .08f, .4f), Quaternion.Euler(25f, s * 10f, 0f), bone, false, true);
                OBox(mb, new Vector3(s * .36f, .6f, .3f), new Vector3(.12f, .24f, 1.5f), Quaternion.identity, dark, false, true);
                // Rune-coloured pieces go to g instead of mb, with the first flag set to true
                // where body pieces pass false.
                OBox(g, new Vector3(s * .43f, .6f, .3f), new Vector3(.03f, .05f, 1.3f), Quaternion.identity, rune, true, true);
                OBox(mb, new Vector3(s * .3f, .86f, .95f), new Vector3(.3f, .06f, .06f), Quaternion.identity, bone, false, true);
            }
            OBox(g, new Vector3(-.14f, .7f, 1.58f), new Vector3(.1f, .05f, .04f), Quaternion.identity, rune, true, true);
            OBox(g, new Vector3(.14f, .7f, 1.58f), new Vector3(.1f, .05f, .04f), Quaternion.identity, rune, true, true);
            // Six spine pieces step back .32 each, from z .6 to z -1.0, and their height shrinks
            // .02 per step, from .26 to .16. The last three sit .05 higher; for example i = 5
            // gives y .9, z -1.0 and height .16. Colours alternate between bone and a variant.
            for (int i = 0; i < 6; i++)
                OBox(mb, new Vector3(0f, .85f + (i < 3 ? 0f : .05f), .6f - i * .32f), new Vector3(.06f, .26f - i * .02f, .12f), Quaternion.Euler(-40f, 0f, 0f), i % 2 == 0 ? bone : Dk(bone, .8f), false, true);
            OBox(mb, new Vector3(0f, .85f, -.4f), new Vector3(.36f, .1f, .6f), Quaternion.identity, dark, false, true);
            OBox(mb, new Vector3(0f, .72f, -1f), new Vector3(.5f, .38f, .55f), Quaternion.identity, dark, false, true);
            OBox(g, new Vector3(0f, .72f, -1.29f), new Vector3(.36f, .26f, .04f), Quaternion.identity, rune, true, true);
            // The rear ring at z -.95 gets the larger size value (.46 against .4).
            vm.rings = new[] { HoverRing(vm, new Vector3(0f, .42f, 1.1f), .4f, rune, dark), HoverRing(vm, new Vector3(0f, .45f, -.95f), .46f, rune, dark) };
            // A single exhaust point just behind the rear rune plate (z -1.29), so BuildExtras
            // makes exactly one flame for this body.
            vm.exhaust = new[] { new Vector3(0f, .72f, -1.32f) };
            return new Vector3(0f, .95f, -.35f);
        }

        private Vector3 MotoStorm(VModel vm, WorldGen.MB mb, WorldGen.MB g, Color p, Color rune)
        {
            Color dark = new Color(.16f, .16f, .22f);
            Color white = new Color(.95f, .96f, 1f);
            OBox(mb, new Vector3(0f, .75f, .1f), new Vector3(.62f, .42f, 1.9f), Quaternion.identity, p, false, true);
            OBox(mb, new Vector3(0f, .98f, .5f), new Vector3(.5f, .16f, 1.1f), Quaternion.identity, white, false, true);
            OBox(mb, new Vector3(0f, .72f, 1.3f), new Vector3(.5f, .34f, .6f), Quaternion.Euler(10f, 0f, 0f), p, false, true);
            OBox(mb, new Vector3(0f, 1.12f, 1f), new Vector3(.44f, .26f, .1f), Quaternion.Euler(-35f, 0f, 0f), new Color(.6f, .75f, 1f), false, true);
            OBox(g, new Vector3(0f, .75f, 1.62f), new Vector3(.36f, .12f, .06f), Quaternion.identity, rune, true, true);
            foreach (float s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s * .42f, .95f, .1f), new Vector3(.06f, .3f, .5f), Quaternion.Euler(0f, 0f, s * -20f), white, false, true);
                OBox(mb, new Vector3(s * .55f, 1.05f, -.3f), new Vector3(.06f, .24f, .45f), Quaternion.Euler(0f, 0f, s * -40f), white, false, true);
                OBox(g, new Vector3(s * .62f, 1.1f, -.55f), new Vector3(.04f, .2f, .3f), Quaternion.Euler(0f, 0f, s * -40f), rune, true, true);
                OBox(mb, new Vector3(s * .32f, 1f, .95f), new Vector3(.3f, .07f, .07f), Quaternion.identity, dark, false, true);
            }
            OBox(mb, new Vector3(0f, 1f, -.35f), new Vector3(.4f, .12f, .7f), Quaternion.identity, dark, false, true);
            OBox(mb, new Vector3(0f, .85f, -1.05f), new Vector3(.7f, .6f, .6f), Quaternion.identity, dark, false, true);
            // Eight pieces in 45° steps around z, each pushed .22 out from the centre and turned a
            // further 20°; for example i = 2 rotates (0, .22, 0) by 90° to (-.22, 0, 0).
            for (int i = 0; i < 8; i++)
                OBox(mb, new Vector3(0f, .85f, -1.36f) + Quaternion.Euler(0f, 0f, i * 45f) * new Vector3(0f, .22f, 0f), new Vector3(.06f, .18f, .04f), Quaternion.Euler(0f, 0f, i * 45f + 20f), white, false, true);
            // A square plate rolled 45° about z, which shows it as a diamond behind the ring of
            // pieces.
            OBox(g, new Vector3(0f, .85f, -1.38f), new Vector3(.3f, .3f, .03f), Quaternion.Euler(0f, 0f, 45f), rune, true, true);
            vm.rings = new[] { HoverRing(vm, new Vector3(0f, .5f, 1.1f), .46f, rune, dark), HoverRing(vm, new Vector3(0f, .52f, -.95f), .52f, rune, dark) };
            // The exhaust sits at z -1.42, just behind the rear plate at -1.38.
            vm.exhaust = new[] { new Vector3(0f, .85f, -1.42f) };
            return new Vector3(0f, 1.08f, -.3f);
        }

        private void BuildExtras(VModel vm, VDef def)
        {
            // One flame transform per exhaust point, each hung from vm.tilt.
            vm.flames = new Transform[vm.exhaust.Length];
            for (int i = 0; i < vm.exhaust.Length; i++)
            {
                Transform flame = Piv(vm.tilt, vm.exhaust[i], "Chama");
                var fm = new WorldGen.MB();
                Color core = Color.Lerp(def.glow, Color.white, .75f);
                Color tip = Color.Lerp(def.glow, new Color(1f, .35f, .8f), .5f);
                // Four boxes, each .26 further back and .06 smaller: sizes .3, .24, .18 and .12. k
                // = 0 takes the core colour and k = 3 the tip colour. k = 1 and 2 scale the glow
                // by .88 and .76, and that multiply scales alpha as well.
                for (int k = 0; k < 4; k++)
                {
                    float sz = .3f - k * .06f;
                    Color c = k == 0 ? core : k == 3 ? tip : def.glow * (1f - k * .12f);
                    OBox(fm, new Vector3(0f, 0f, -.18f - k * .26f), new Vector3(sz, sz, .3f), Quaternion.Euler(0f, 0f, 45f), c, true, true);
                }
                OBox(fm, new Vector3(0f, 0f, -.3f), new Vector3(.12f, .12f, .5f), Quaternion.identity, Color.white, true, true);
                Mesh(flame, "Fogo", fm, true);
                // A z scale of .01 collapses the flame to a sliver along its length after it is
                // built.
                flame.localScale = new Vector3(1f, 1f, .01f);
                vm.flames[i] = flame;
            }

            vm.wings = Piv(vm.tilt, new Vector3(0f, 1.95f, -.15f), "Asas");
            var mast = new WorldGen.MB();
            var crystal = new WorldGen.MB();
            Color metal = new Color(.32f, .3f, .36f);
            // The mast pieces sit at negative y, so they hang below the wings pivot at height
            // 1.95.
            OBox(mast, new Vector3(0f, -.62f, .1f), new Vector3(.1f, 1.25f, .1f), Quaternion.identity, metal, false, true);
            OBox(mast, new Vector3(0f, -.95f, .55f), new Vector3(1.3f, .08f, .08f), Quaternion.identity, metal, false, true);
            foreach (float s in new[] { -1f, 1f })
                OBox(mast, new Vector3(s * .6f, -.55f, .35f), new Vector3(.07f, .85f, .07f), Quaternion.Euler(-25f, 0f, s * -40f), metal, false, true);
            OBox(mast, new Vector3(0f, .05f, 0f), new Vector3(.14f, .12f, 2.6f), Quaternion.identity, metal, false, true);
            OBox(crystal, new Vector3(0f, .12f, 1.3f), new Vector3(.22f, .22f, .22f), Quaternion.Euler(45f, 45f, 0f), def.glow, true, true);
            Mesh(vm.wings, "Mastro", mast, false);
            Mesh(vm.wings, "Cristal", crystal, true);
            Color sail = new Color(.96f, .94f, .88f);
            Color stripe = Color.Lerp(def.glow, new Color(.2f, .25f, .5f), .35f);
            var cloth = new List<Transform>();
            foreach (float s in new[] { -1f, 1f })
            {
                Transform wing = Piv(vm.wings, new Vector3(0f, .05f, 1.2f), s < 0f ? "AsaE" : "AsaD");
                var wm = new WorldGen.MB();
                var wg = new WorldGen.MB();
                // Six sail strips widen by .62 and step back .42: k = 0 is .55 wide at z -.25, and
                // k = 5 is 3.65 wide at z -2.35. Centring each strip at s * w * .5 keeps its inner
                // edge at x = 0, so it spreads outward on side s only.
                for (int k = 0; k < 6; k++)
                {
                    float w = .55f + k * .62f;
                    float z = -.25f - k * .42f;
                    OBox(wm, new Vector3(s * w * .5f, -k * .03f, z), new Vector3(w, .05f, .44f), Quaternion.identity, k % 2 == 0 ? sail : stripe, false, true);
                }
                // A yaw of -s * 54° sweeps the two spars in mirror image.
                Quaternion spar = Quaternion.Euler(0f, -s * 54f, 0f);
                OBox(wm, new Vector3(s * 1.8f, .03f, -1.3f), new Vector3(.09f, .09f, 4.4f), spar, new Color(.3f, .28f, .34f), false, true);
                OBox(wg, new Vector3(s * 1.8f, .09f, -1.3f), new Vector3(.05f, .04f, 4.2f), spar, def.glow, true, true);
                Mesh(wing, "Vela", wm, false);
                Mesh(wing, "Runa", wg, true);
                Transform strip = Piv(wing, new Vector3(0f, -.16f, -2.75f), "Tira");
                var tm = new WorldGen.MB();
                OBox(tm, new Vector3(s * 1.85f, 0f, -.18f), new Vector3(3.6f, .04f, .36f), Quaternion.identity, stripe, false, true);
                Mesh(strip, "Tira", tm, false);
                cloth.Add(strip);
                // The tip point at x = s * 3.6 is close to the outer edge of the widest strip
                // (3.65).
                Transform wingTip = Piv(wing, new Vector3(s * 3.6f, -.15f, -2.6f), "Ponta");
                // s < 0 is the piece named "AsaE" and fills the L fields; s > 0 fills the R
                // fields.
                if (s < 0f) { vm.wingL = wing; vm.wingTipL = wingTip; }
                else { vm.wingR = wing; vm.wingTipR = wingTip; }
            }
            vm.wingCloth = cloth.ToArray();
            // The wing assembly is built and then hidden; the bubble, ice and dragon pieces below
            // follow the same pattern.
            vm.wings.gameObject.SetActive(false);

            vm.bubble = Piv(vm.root, new Vector3(0f, .9f, 0f), "Escudo");
            var bm = new WorldGen.MB();
            Color blue = new Color(.4f, .75f, 1f);
            // Fourteen panels take directions from pitch i·37° and yaw i·71°, which scatters them
            // around the centre. Each is placed 1.55 out along its direction and turned by
            // LookRotation to face outward.
            for (int i = 0; i < 14; i++)
            {
                Vector3 dir = Quaternion.Euler(i * 37f, i * 71f, 0f) * Vector3.forward;
                OBox(bm, dir * 1.55f, new Vector3(.9f, .9f, .05f), Quaternion.LookRotation(dir), blue * .45f, true, true);
            }
            // A large inner box whose colour is scaled by .12, alpha included, against .45 for the
            // outer panels.
            OBox(bm, Vector3.zero, new Vector3(2.8f, 2.2f, 3.4f), Quaternion.identity, blue * .12f, true, true);
            Mesh(vm.bubble, "Bolha", bm, true);
            vm.bubble.gameObject.SetActive(false);

            vm.ice = Piv(vm.root, new Vector3(0f, 1f, 0f), "Gelo");
            var im = new WorldGen.MB();
            OBox(im, Vector3.zero, new Vector3(2.4f, 2.2f, 3.2f), Quaternion.identity, new Color(.45f, .75f, 1f) * .5f, true, true);
            OBox(im, new Vector3(.5f, .9f, .3f), new Vector3(.8f, 1.2f, .8f), Quaternion.Euler(20f, 30f, 10f), new Color(.7f, .9f, 1f) * .6f, true, true);
            OBox(im, new Vector3(-.6f, .7f, -.8f), new Vector3(.7f, 1f, .7f), Quaternion.Euler(-15f, 10f, -20f), new Color(.7f, .9f, 1f) * .6f, true, true);
            Mesh(vm.ice, "Gelo", im, true);
            vm.ice.gameObject.SetActive(false);

            vm.dragon = Piv(vm.root, new Vector3(0f, 1.2f, 0f), "Dragao");
            var dm = new WorldGen.MB();
            Color fire = new Color(1f, .6f, .2f);
            Color gold = new Color(1f, .85f, .4f);
            OBox(dm, new Vector3(0f, .4f, 2.4f), new Vector3(1.4f, 1.1f, 1.6f), Quaternion.identity, fire * .7f, true, true);
            OBox(dm, new Vector3(0f, .1f, 3.4f), new Vector3(1f, .5f, 1f), Quaternion.identity, fire * .6f, true, true);
            foreach (float s in new[] { -1f, 1f })
            {
                OBox(dm, new Vector3(s * .4f, 1.1f, 2.1f), new Vector3(.2f, .9f, .2f), Quaternion.Euler(-40f, 0f, s * 15f), gold * .8f, true, true);
                OBox(dm, new Vector3(s * .4f, .65f, 3.15f), new Vector3(.22f, .16f, .06f), Quaternion.identity, Color.white, true, true);
                // Per side, four layered pieces step .9 outward, .2 up and .3 back. Their length
                // shrinks .4 each step and their roll grows by 6°, starting from 15°, in mirror
                // image.
                for (int k = 0; k < 4; k++)
                    OBox(dm, new Vector3(s * (1.3f + k * .9f), .6f + k * .2f, .2f - k * .3f), new Vector3(1f, .12f, 2.2f - k * .4f), Quaternion.Euler(0f, 0f, s * (-15f - k * 6f)), (k % 2 == 0 ? fire : gold) * .6f, true, true);
            }
            // Five tail segments run backward .8 apart and shrink in every dimension. Their colour
            // factor drops from .6 to .28.
            for (int k = 0; k < 5; k++)
                OBox(dm, new Vector3(0f, .3f - k * .05f, -1.2f - k * .8f), new Vector3(.8f - k * .12f, .6f - k * .08f, .9f), Quaternion.identity, fire * (.6f - k * .08f), true, true);
            Mesh(vm.dragon, "Espirito", dm, true);
            vm.dragon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fills a RiderPose from the plain arguments. throwK -1 lies outside [0, 1], so the throw
        /// overlay is skipped, and head yaw follows steering at 14° per unit.
        /// </summary>
        private static void PoseRider(VModel vm, float steer, float lean, float t)
        {
            PoseRider(vm, new RiderPose { steer = steer, lean = lean, t = t, throwK = -1f, headYaw = steer * 14f });
        }

        /// <summary>
        /// Smoothstep curve after clamping x to [0, 1]: 0 maps to 0, .5 to .5 and 1 to 1. For
        /// example .25 gives .0625 × 2.5 = .15625.
        /// </summary>
        private static float Ease(float x)
        {
            x = Mathf.Clamp01(x);
            return x * x * (3f - 2f * x);
        }

        /// <summary>
        /// Returns early without a model or hips. Torso, legs and arms are then used unchecked,
        /// while head is checked for null.
        /// </summary>
        private static void PoseRider(VModel vm, RiderPose rp)
        {
            CharacterModel m = vm.m;
            if (m == null || m.hips == null) return;
            float st = rp.steer, t = rp.t;
            Vector3 armL, armR, torso, head;
            // The bike pose leans the torso forward 38°. Each unit of boostK takes 10° off that
            // lean and each unit of brace adds 8°; for example boostK 1 with brace 0 gives 28°.
            if (vm.moto)
            {
                torso = new Vector3(38f - rp.boostK * 10f + rp.brace * 8f, st * 8f, -rp.lean * .3f);
                m.legL.localRotation = Quaternion.Euler(-58f - rp.brace * 10f, 0f, -14f);
                m.legR.localRotation = Quaternion.Euler(-58f - rp.brace * 10f, 0f, 14f);
                armL = new Vector3(-62f + st * 8f, 0f, -16f);
                armR = new Vector3(-62f - st * 8f, 0f, 16f);
                head = new Vector3(-30f + rp.boostK * 8f + rp.headPitch, rp.headYaw * .8f, 0f);
            }
            else
            {
                torso = new Vector3(-6f - rp.boostK * 9f + rp.brace * 12f, st * 7f, -st * 11f);
                m.legL.localRotation = Quaternion.Euler(-84f + rp.brace * 6f, 0f, -6f);
                m.legR.localRotation = Quaternion.Euler(-84f + rp.brace * 6f, 0f, 6f);
                armL = new Vector3(-58f + st * 16f, 0f, -12f - st * 8f);
                armR = new Vector3(-58f - st * 16f, 0f, 12f - st * 8f);
                head = new Vector3(rp.headPitch - rp.boostK * 6f, rp.headYaw, st * 5f);
            }
            // Each overlay is ignored at .01 or below and otherwise lerps toward its target by an
            // eased weight. Because they run in sequence, a full-weight later overlay replaces
            // whatever earlier ones produced.
            if (rp.glide > .01f)
            {
                float e = Ease(rp.glide);
                armL = Vector3.Lerp(armL, new Vector3(-128f + st * 10f, 0f, -18f), e);
                armR = Vector3.Lerp(armR, new Vector3(-128f - st * 10f, 0f, 18f), e);
                head.x -= 10f * e;
            }
            if (rp.cheer > .01f)
            {
                float e = Ease(rp.cheer);
                // The wave swings ±8° at 14 radians per second of t, in opposite directions on the
                // two arms.
                float wave = Mathf.Sin(t * 14f) * 8f;
                armL = Vector3.Lerp(armL, new Vector3(-168f, 0f, -32f + wave), e);
                armR = Vector3.Lerp(armR, new Vector3(-168f, 0f, 32f - wave), e);
                head.x -= 14f * e;
            }
            if (rp.flail > .01f)
            {
                float e = Ease(rp.flail);
                // Different sine frequencies on each axis keep the flailing arms and head from
                // moving in lockstep.
                armL = Vector3.Lerp(armL, new Vector3(-120f + Mathf.Sin(t * 23f) * 45f, 0f, -55f + Mathf.Sin(t * 17f) * 20f), e);
                armR = Vector3.Lerp(armR, new Vector3(-120f + Mathf.Sin(t * 23f + 2f) * 45f, 0f, 55f + Mathf.Sin(t * 19f) * 20f), e);
                head = Vector3.Lerp(head, new Vector3(Mathf.Sin(t * 11f) * 14f, Mathf.Sin(t * 7f) * 35f, Mathf.Sin(t * 9f) * 18f), e);
                torso.z += Mathf.Sin(t * 13f) * 10f * e;
            }
            // Runs only while throwK is within [0, 1]. w = Ease(min(6k, 4(1-k))) ramps in over the
            // first sixth and out over the last quarter. For example k = .1 gives min(.6, 3.6) =
            // .6, so w = .648; k = .9 gives min(5.4, .4) = .4, so w = .352.
            if (rp.throwK >= 0f && rp.throwK <= 1f)
            {
                float k = rp.throwK;
                float w = Ease(Mathf.Min(k * 6f, (1f - k) * 4f));
                Vector3 target;
                if (rp.throwKind == 0)
                {
                    // For kind 0, the arm rises to -165° by k = .4, then swings down toward -45°
                    // by k = .75. Past .75, Ease clamps and holds it there.
                    Vector3 raised = new Vector3(-165f, 0f, 30f);
                    target = k < .4f ? Vector3.Lerp(armR, raised, Ease(k / .4f)) : Vector3.Lerp(raised, new Vector3(-45f, 0f, 10f), Ease((k - .4f) / .35f));
                }
                else if (rp.throwKind == 1)
                    target = Vector3.Lerp(armR, new Vector3(35f, 0f, 35f), Ease(Mathf.Min(1f, k * 2.5f)));
                else
                    target = new Vector3(-172f, 0f, 12f + Mathf.Sin(t * 20f) * 6f);
                // Kind 0 uses its own weight, min(1, 8k) × clamp01(4(1-k)), which is full from k =
                // .125 until k = .75. Other kinds use w.
                armR = Vector3.Lerp(armR, target, rp.throwKind == 0 ? Mathf.Min(1f, k * 8f) * Mathf.Clamp01((1f - k) * 4f) : w);
                // Torso yaw shifts +25° for kind 1 and -12° for kind 0, and both use w even though
                // the kind 0 arm uses its own weight.
                torso.y += (rp.throwKind == 1 ? 25f : rp.throwKind == 0 ? -12f : 0f) * w;
                head.y += (rp.throwKind == 1 ? 60f : 0f) * w;
            }
            // Clamped after every overlay, so even the +60° throw turn cannot push head yaw past
            // ±100°.
            head.y = Mathf.Clamp(head.y, -100f, 100f);
            m.torso.localRotation = Quaternion.Euler(torso);
            m.armL.localRotation = Quaternion.Euler(armL);
            m.armR.localRotation = Quaternion.Euler(armR);
            if (m.head != null) m.head.localRotation = Quaternion.Euler(head);
            // The hips bob ±.008 at 18 radians per second of t and drop .05 per unit of brace from
            // the model's hipsY.
            m.hips.localPosition = new Vector3(0f, m.hipsY + Mathf.Sin(t * 18f) * .008f - rp.brace * .05f, 0f);
        }
    }
}
