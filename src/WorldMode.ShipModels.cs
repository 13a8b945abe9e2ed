/*
 * Decorates the area around the great tree with rune stones, ambient particles, ponds and
 * fountains, and builds, places and arms the player's ship, with the NPC dialogs that sell, switch
 * and summon ships. BuildBoat is the hub: it discards the old hull, calls one builder that sets
 * the shared hull fields (shipSink, shipHalfLen, BoatMax, helmLocal and the boat, boatWheel and
 * boatSail transforms), and only then places the hull, since the rest height depends on shipSink.
 * Purchases and swaps write Save.shipType first, then rebuild, call the ship to a dock and persist
 * with WorldSave.Save. FireCannons reads the same boat transform and ship flags.
 */
using UnityEngine;

namespace SelvaNex
{
    // Controlador do modo exploração: árvore, navios e o sistema de diálogo com NPCs.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Places a pivot at the tree circle's x/z and at height g, and hangs the rune ring and
        /// both particle systems under it, so moving or destroying that pivot carries them all;
        /// ponds and fountains are parented to root instead.
        /// </summary>
        void BuildMotherTreeFx(float g)
        {
            Vector3 T = WorldGen.TreeCircle;
            Transform fx = VoxelFactory.Pivot(root, new Vector3(T.x, g, T.z), "MotherTreeFx");
            // Runas que giram em volta do tronco
            Transform runes = VoxelFactory.Pivot(fx, Vector3.zero, "RuneStones");
            runes.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 4f, 0f);
            string[] glow = { "8af0ff", "c79bff", "ffd37a" };
            // Twelve stones are spread evenly round the trunk, and i%3 and i%4 vary radius, size
            // and height so neighbours differ. For i=5: angle 5/12·2π (150°), radius
            // 17.5+2·1.6=20.7, height 7+1·3.2=10.2, size s=0.9+2·0.35=1.6.
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                float rr = 17.5f + (i % 3) * 1.6f;
                Transform st = VoxelFactory.Pivot(runes, new Vector3(Mathf.Cos(a) * rr, 7f + (i % 4) * 3.2f, Mathf.Sin(a) * rr), "RuneStone");
                float s = 0.9f + (i % 3) * 0.35f;
                float lift = s * 0.75f;
                // Four cubes per stone: a body alternating between two greys by parity, a smaller
                // cap raised by lift = 0.75·s, and two glowing marks on opposite faces (z =
                // ±0.41·s) coloured from glow at indices i and i+1, so front and back never match.
                VoxelFactory.Cube(st, Vector3.zero, new Vector3(s, s * 1.5f, s * 0.8f), C(i % 2 == 0 ? "8a8478" : "9a9488"), false, false, true, "v");
                VoxelFactory.Cube(st, new Vector3(0f, lift, 0f), new Vector3(s * 0.75f, s * 0.5f, s * 0.6f), C("7d786e"), false, false, true, "v");
                VoxelFactory.Cube(st, new Vector3(0f, -s * 0.2f, -s * 0.41f), new Vector3(s * 0.35f, s * 0.7f, 0.06f), C(glow[i % 3]), true, false, true, "v");
                VoxelFactory.Cube(st, new Vector3(0f, s * 0.2f, s * 0.41f), new Vector3(s * 0.5f, 0.12f, 0.06f), C(glow[(i + 1) % 3]), true, false, true, "v");
                // Each stone has its own Spinner inside the spinning ring pivot, so its motion is
                // added on top of the ring's; even and odd stones get different spin speeds, while
                // bob amount and bob speed cycle with i%3 and i%4.
                Spinner sp = st.gameObject.AddComponent<Spinner>();
                sp.speed = new Vector3(0f, i % 2 == 0 ? TunnelCeil : -10f, 0f);
                sp.bobAmount = 0.5f + (i % 3) * 0.2f;
                sp.bobSpeed = 0.6f + (i % 4) * 0.12f;
            }
            // Ambiente permanente do altar: as centelhas sobem do círculo e as folhas caem da copa
            MakeAmbientPs(fx, "Spirits", new Vector3(0, 2f, 0), 26f, 6f, 90, new Color(0.6f, 0.95f, 1f), new Color(1f, RiftClose, 0.5f), new Vector2(0.15f, 0.4f), new Vector2(NarrOut, 0.9f), AltarStepRise, true);
            MakeAmbientPs(fx, "FallingLeaves", new Vector3(0, CathGarden, 0), 60f, 10f, 150, new Color(0.75f, 1f, 0.55f), new Color(1f, RollTime, RiftClose), new Vector2(AltarStepRise, 0.5f), new Vector2(-1.4f, -0.6f), 0.9f, false);
            // As fontes-sagradas planas do anel
            foreach (var pond in WorldGen.Ponds)
            {
                // Pond positions are 2D, so the vector's y becomes world z; the water sits at a
                // fixed height of 1.06 rather than a sampled ground height.
                WaterFx.Create(root, new Vector3(pond.x, 1.06f, pond.y), "SacredPond").Ambient(5.6f, new Color(RiftClose, 1f, 0.6f), PObsidian);
            }
            // Chafarizes da praça: lago, taça, jatos e bica
            foreach (var h in WorldGen.HubFountains)
            {
                // Ground height is sampled 6 units along +x from the fountain centre, and that
                // single value sets the pool height and, plus 2.47, the bowl.
                float hg = gen.Ground(h.x + 6f, h.y);
                WaterFx zone = WaterFx.Create(root, new Vector3(h.x, hg, h.y), "HubFountain");
                zone.Surface(3.8f, 0.6f, new Color(0.1f, 0.42f, 0.62f, 0.6f), new Color(0.55f, 0.9f, 1f, 0.42f), 0.62f);
                WaterFx bowl = WaterFx.Create(zone.transform, new Vector3(h.x, hg + 2.47f, h.y), "Bowl");
                bowl.Surface(1.2f, 0.24f, new Color(0.18f, 0.55f, 0.8f, 0.6f), new Color(0.6f, 0.92f, 1f, NarrIn), 0f);
                // The jets belong to the lower pool and the spout to the bowl, so each water
                // effect stays tied to its own surface.
                zone.Jets(8, 1.45f, 2.5f, 1.5f, 0.6f, 0.62f, new Color(RollTime, 0.93f, 1f), 0.13f);
                bowl.Spout(1f, 0.9f, 7f, new Color(0.75f, 0.95f, 1f), 0f);
            }
        }

        // Partículas de ambiente (fadas, faíscas, folhas): shader aditivo via Resources ou
        // o Sprites/Default do Unity, textura e material partilhados por todos.
        void MakeAmbientPs(Transform parent, string name, Vector3 pos, float radius, float height, int max,
                           Color startA, Color startB, Vector2 size, Vector2 vy, float noise, bool additiveGlow)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Stop and clear before editing main: Unity rejects setting duration on a playing
            // system, and a freshly added ParticleSystem can already be playing. Play at the end
            // restarts it with the final settings.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true; main.duration = 6f; main.maxParticles = max;
            main.startLifetime = new ParticleSystem.MinMaxCurve(7f, 12f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
            main.startColor = new ParticleSystem.MinMaxGradient(startA, startB);
            // World simulation space leaves already emitted particles where they spawned if the
            // parent moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            // max both caps live particles and sets the rate to max/10 per second. With max 90
            // that is 9/s; at 7–12 s lifetimes that would mean 63–108 alive, so the cap decides
            // the steady count.
            var emission = ps.emission; emission.rateOverTime = max / 10f;
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            // The circle rotated −90° on x lies flat on the ground. A radiusThickness of 0.5 emits
            // only from the outer half of the radius for glow; 1 fills the whole disc.
            shape.radius = radius; shape.radiusThickness = additiveGlow ? 0.5f : 1f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-0.3f, 0.3f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.3f, 0.3f);
            vel.y = new ParticleSystem.MinMaxCurve(vy.x, vy.y);
            // Glowing particles drift slowly round the vertical axis; only the non-glowing ones
            // get the random rotation over lifetime.
            if (additiveGlow) vel.orbitalY = new ParticleSystem.MinMaxCurve(0.05f);
            var noi = ps.noise;
            noi.enabled = true;
            noi.strength = noise;
            noi.frequency = 0.25f;
            noi.scrollSpeed = 0.2f;
            var rot = ps.rotationOverLifetime;
            rot.enabled = !additiveGlow;
            rot.z = new ParticleSystem.MinMaxCurve(-1.5f, 1.5f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            // Alpha rises from 0 to 0.9 over the first 15% of life, eases to 0.8 by 75% and
            // returns to 0 at death, so particles never pop in or out. White colour keys leave
            // startColor unchanged.
            Gradient cg = new Gradient();
            cg.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.9f, 0.15f), new GradientAlphaKey(0.8f, 0.75f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(cg);
            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            // The texture and material are built once, on the first call, and kept in ambMat.
            // Every later ambient system shares that same material, so changing it affects all of
            // them.
            if (ambMat == null)
            {
                // Textura 32x32: disco com halo suave
                Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
                for (int y = 0; y < 32; y++)
                    for (int x = 0; x < 32; x++)
                    {
                        // Sampling at pixel centres (+0.5) keeps the disc symmetric. Alpha is
                        // (1−r)² for a soft halo plus (1−3r) for a bright core, each term clamped
                        // to 0..1, so pixels with r ≥ 1 are fully transparent.
                        float dx = (x + 0.5f) / FarCell - 1f, dy = (y + 0.5f) / FarCell - 1f;
                        float r = Mathf.Sqrt(dx * dx + dy * dy);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f,
                            Mathf.Clamp01(1f - r) * Mathf.Clamp01(1f - r) + Mathf.Clamp01(1f - r * 3f)));
                    }
                tex.Apply();
                // Uses Sprites/Default when the shader from Resources is missing or unsupported on
                // the current hardware. Render queue 3020 draws after the standard transparent
                // queue of 3000.
                Shader sh = Resources.Load<Shader>("DrazzygAdditive");
                ambMat = new Material(sh != null && sh.isSupported ? sh : Shader.Find("Sprites/Default"))
                {
                    mainTexture = tex, renderQueue = 3020, hideFlags = HideFlags.HideAndDontSave
                };
            }
            pr.sharedMaterial = ambMat;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            pr.receiveShadows = false;
            ps.Play();
            // radius + height is handed to FxCull as the effect's extent.
            FxCull.Attach(ps, radius + height);
        }

        // As velas e bandeiras não recebem sombra.
        public static void CalmSailShadows(Transform root)
        {
            // For every renderer, including inactive ones, walks from its own transform up to
            // root, without checking root's name. Shadow receiving is switched off if any name on
            // the way starts with one of the four prefixes; for example, a cube under a "Sail"
            // pivot matches through its parent.
            if (root == null) return;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
            {
                Transform t = r.transform;
                while (t != null && t != root)
                {
                    if (t.name.StartsWith("Sail") || t.name.StartsWith("Vela") || t.name.StartsWith("Flag") || t.name.StartsWith("Bandeira")) { r.receiveShadows = false; break; }
                    t = t.parent;
                }
            }
        }

        // ---------------- veleiro ----------------
        void BuildBoat()
        {
            // Unity destroys objects at the end of the frame, so the old hull lingers briefly
            // while a builder assigns the new boat. extraSails is cleared so no references to the
            // previous ship's sails are kept.
            if (boat != null) Object.Destroy(boat.gameObject);
            extraSails = null;
            // IsGalleon takes precedence over IsCaravel, and any other case builds the sailboat.
            if (IsGalleon) BuildGalleon();
            else if (IsCaravel) BuildCaravel(); else BuildSailboat();
            CalmSailShadows(boat);
            boatYaw = Save.boatYaw;
            // The builder has to run before this line: the rest height 1 − shipSink uses the sink
            // depth it just set.
            Vector3 restBoat = new Vector3(Save.boatX, 1f - shipSink, Save.boatZ);
            // Ships other than type 0 check their whole footprint along the saved heading; the
            // sailboat only needs deep water at its centre point.
            bool restBad = CurShipType != 0
                ? !FootprintClear(restBoat, Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward, CurShipType)
                : !gen.IsDeep(restBoat.x, restBoat.z);
            if (restBad)
            {
                // O navio de save foi parar em ilha ou terra firme — reassenta no primeiro cais
                Dock dk = gen.docks[0];
                restBoat = dk.boat; restBoat.y = 1f - shipSink; boatYaw = dk.yaw;
                if (CurShipType != 0 && FindClearSea(dk.boat, CurShipType, out Vector3 spot, out float spotYaw))
                { restBoat = new Vector3(spot.x, restBoat.y, spot.z); boatYaw = spotYaw; }
            }
            boat.position = restBoat;
            boat.rotation = Quaternion.Euler(0f, boatYaw, 0f);
            // The hull is built and placed even when no ship is owned, but stays hidden until one
            // is.
            boat.gameObject.SetActive(Save.hasBoat || Save.hasCaravel || Save.hasGalleon);
        }

        /// <summary>
        /// Sets the sailboat's size and handling values that other code reads, then stacks cubes
        /// for hull, deck, rails, cabin, wheel, mast and sail. All offsets are local and pre-scale,
        /// because the whole hull is scaled by 1.2 at the end.
        /// </summary>
        void BuildSailboat()
        {
            BoatMax = 46f;
            shipHalfLen = 5.28f; shipHalfW = 2.16f; shipSink = 0.66f; shipTurn = 26f;
            helmLocal = new Vector3(0f, 1.32f, -1f);   // eixo da roda
            boat = new GameObject("Veleiro").transform;
            boat.SetParent(root, false);
            // lk holds the chosen look: [0] hull palette, [1] sail colour, [2] trim, [3] flag, [4]
            // sail pattern, [5] figurehead. Each palette lookup falls back to the hex shown.
            int[] lk = CurLook(0);
            Color woodC = PalC(HullPal, lk[0], "8a5a32"), woodDark = Color.Lerp(woodC, Color.black, 0.22f);
            Color planC = C("c09060");
            Color brassC = PalC(TrimPal, lk[2], "d9b75a"), sailC = PalC(SailPal, lk[1], "f8f4ec");
            Color flagC = PalC(TrimPal, lk[3], "d9433f"), ropeC = C("c8a070");
            VoxelFactory.Cube(boat, new Vector3(0f, 0.3f, 0f), new Vector3(2.2f, 0.6f, 6.4f), woodDark, false, false, true, "v");        // quilha
            VoxelFactory.Cube(boat, new Vector3(0f, 0.85f, 0f), new Vector3(3.2f, 0.6f, 7.6f), woodC, false, false, true, "v");          // painel do fundo
            VoxelFactory.Cube(boat, new Vector3(0f, 0.85f, 4.2f), new Vector3(2f, 0.6f, 1.2f), woodC, false, false, true, "v");          // proa
            VoxelFactory.Cube(boat, new Vector3(0f, 0.95f, 5.0f), new Vector3(1f, 0.5f, 0.8f), woodC, false, false, true, "v");          // prumo da proa
            VoxelFactory.Cube(boat, new Vector3(0f, 0.62f, 0f), new Vector3(3.24f, 0.12f, 7.4f), brassC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.2f, 0f), new Vector3(3.4f, 0.15f, 7.8f), brassC, false, false, true, "v");            // antepara
            VoxelFactory.Cube(boat, new Vector3(0f, 1.28f, 0f), new Vector3(3f, 0.08f, 7.4f), planC, false, true, true, "v");                 // decking
            // Six thin, darker seams at z = −3, −1.8, … 3 mark planks on the deck, and they cast
            // no shadow.
            for (int i = 0; i < 6; i++) VoxelFactory.Cube(boat, new Vector3(0f, 1.33f, -3f + i * 1.2f), new Vector3(2.9f, 0.02f, 0.04f), Color.Lerp(planC, Color.black, 0.2f), false, false, false, "v");
            VoxelFactory.Cube(boat, new Vector3(1.6f, 1.55f, 0f), new Vector3(0.2f, 0.5f, 7.4f), woodDark, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-1.6f, 1.55f, 0f), new Vector3(0.2f, 0.5f, 7.4f), woodDark, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.55f, -3.7f), new Vector3(3.4f, 0.5f, 0.2f), woodDark, false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(1.6f, 1.82f, 0f), new Vector3(0.26f, 0.06f, 7.5f), brassC, false, false, false, "v");           // guarda-correpão
            VoxelFactory.Cube(boat, new Vector3(-1.6f, 1.82f, 0f), new Vector3(0.26f, 0.06f, 7.5f), brassC, false, false, false, "v");
            // Portholes: s is −1 and +1 for the two sides, and p places three per side at z −1.6,
            // 0 and 1.6. They sit at x ±1.61, just outside the 3.2-wide panel, so they are not
            // buried inside it.
            for (int s = -1; s <= 1; s += 2)
                for (int p = 0; p < 3; p++)
                    VoxelFactory.Cube(boat, new Vector3(s * 1.61f, 0.9f, -1.6f + p * 1.6f), new Vector3(0.04f, 0.22f, 0.22f), C("ffe0a0"), true, false, false, "v");   // olhos da vigia
            // Coberta da popa
            VoxelFactory.Cube(boat, new Vector3(0f, StageH, -2.6f), new Vector3(2.4f, 1f, 1.6f), C("f2ece0"), false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 2.35f, -2.6f), new Vector3(2.8f, 0.2f, 2.0f), lk[2] > 0 ? brassC : C(""), false, false, true, "v");
            foreach (float dx in new[] { -0.6f, 0.6f }) VoxelFactory.Cube(boat, new Vector3(dx, 1.85f, -1.79f), new Vector3(0.4f, 0.35f, 0.04f), C(""), true, false, false, "v");
            // Roda do leme
            boatWheel = VoxelFactory.Pivot(boat, new Vector3(0f, RuneTrigger, -1.6f), "Wheel");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.9f, 0.12f, 0.12f), brassC, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.12f, 0.9f, 0.12f), brassC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.75f, -1.6f), new Vector3(0.2f, 0.9f, 0.2f), woodDark, false, false, true, "v");            // coluna da roda
            VoxelFactory.Cube(boat, new Vector3(0f, QdHold, 0.8f), new Vector3(NarrOut, 7.2f, NarrOut), woodDark, false, false, true, "v");     // mastro principal
            VoxelFactory.Cube(boat, new Vector3(0f, 6.6f, 0.8f), new Vector3(4.2f, 0.18f, 0.18f), woodDark, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 2.55f, 0.8f), new Vector3(4.2f, 0.16f, 0.16f), woodDark, false, false, true, "v");
            // The sail hangs from its own pivot stored in boatSail, apart from the fixed mast and
            // yards.
            boatSail = VoxelFactory.Pivot(boat, new Vector3(0f, GalHAx1, 1f), "Sail");
            SailCloth(boatSail, 4f, 3.8f, 0.12f, sailC, lk[4], lk[4] > 0 ? brassC : C("d9b75a"), 4, false);
            // Four rigging lines run from near the mast top at z 0.8 to the bow, the stern and
            // both sides.
            Rope(boat, new Vector3(0f, 8.3f, 0.8f), new Vector3(0f, 1.4f, 4.9f), 0.05f, ropeC);
            Rope(boat, new Vector3(0f, 8.3f, 0.8f), new Vector3(0f, 2.3f, -3.6f), 0.05f, ropeC);
            Rope(boat, new Vector3(0f, 7.6f, 0.8f), new Vector3(1.55f, StageH, 0.8f), 0.04f, ropeC);
            Rope(boat, new Vector3(0f, 7.6f, 0.8f), new Vector3(-1.55f, StageH, 0.8f), 0.04f, ropeC);
            MastFlag(boat, new Vector3(0f, 8.7f, 0.8f), NormDmg, 0.6f, flagC, Color.Lerp(flagC, Color.white, 0.4f));
            VoxelFactory.Cube(boat, new Vector3(0f, 1.9f, GalHAx1), new Vector3(0.35f, 0.4f, 0.35f), C(""), true, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(1f, HeroCount, 2.6f), new Vector3(0.55f, RollTime, 0.55f), C(""), false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(1f, 1.75f, 2.6f), new Vector3(0.6f, 0.06f, 0.6f), C("3a3440"), false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(-1f, 1.4f, 2.8f), new Vector3(0.6f, 0.15f, 0.6f), ropeC, false, false, true, "v");
            ShipTex.Deck(boat, 1.345f, -3.65f, CarQd, z => 1.42f, 0.26f, planC, PTile, null);
            foreach (int side in new[] { -1, 1 })
                ShipTex.Hull(boat, 1.605f, side, 0.56f, 1.14f, -3.78f, 3.78f, 0.15f, woodC, 12 + side, 0.6f);
            // Figura de proa
            Transform fig = VoxelFactory.Pivot(boat, new Vector3(0f, 0.039000034f, -1.3649998f), "FigWrap");
            fig.localScale = Vector3.one * 0.62f;
            Figurehead(fig, lk[5], brassC, woodC);
            // Scaling last multiplies every child offset by 1.2, including the helm, wheel and
            // sail pivots.
            boat.localScale = Vector3.one * 1.2f;
        }
        void BuildGalleon() { BuildGalleonBig(); }

        void FireCannons(int side)
        {
            // Returns at once when the ship has no cannons, there is no player, or cannonCd is
            // still positive. Otherwise it resets the cooldown to 2.2 s on the caravel or 2.5 s on
            // the galleon.
            if (!ShipHasCannons || player == null || cannonCd > 0f) return;
            bool smallGun = IsCaravel;
            cannonCd = smallGun ? 2.2f : 2.5f;
            float shipDmg = smallGun ? 34f : 40f;   // dano ao casco
            // side picks the broadside: +1 fires along boat.right, −1 along its opposite.
            Vector3 broadset = boat.right * side;
            // Fires one shot per entry in the ship's cannon z list. Muzzles sit at x ±3.65, y 2.95
            // on the caravel and at x ±9.1, y 11.05 on the galleon, converted to world points by
            // the hull transform.
            float[] zs = smallGun ? CarCannonZ : GalDeckCannonZ;
            foreach (float z in zs)
            {
                Vector3 at = boat.TransformPoint(smallGun
                    ? new Vector3(side * 3.65f, 2.95f, z)
                    : new Vector3(side * 9.1f, 11.05f, z));
                // Mixes in up to ±0.08 of forward for spread. y is zeroed after normalising, so
                // shots travel level, with speed slightly under 30 when the hull is tilted.
                Vector3 dir = (broadset + boat.forward * Random.Range(-0.08f, 0.08f)).normalized;
                dir.y = 0f;
                // NextStyle is set right before each Spawn, so every cannonball takes the cannon
                // style.
                Projectile.NextStyle = ProjStyle.Cannon;
                Projectile proj = Projectile.Spawn(player, at, dir * 30f, NarrIn, Combat.Hit(18f + Save.level, 0.5f, VoxelFactory.Hex("ffb060"), 3f), 14f, VoxelFactory.Hex("3a3440"), NarrIn, NormDmg);
                // On impact, splash damage hits within radius 3 and NavalHit applies the hull
                // damage chosen above (34 or 40). The larger orange burst and explosion sound play
                // only for hits on water below height 2.8.
                proj.onExplode = (Vector3 p) =>
                {
                    Combat.Radial(player, p, 3f, Combat.Hit(10f + Save.level * 0.5f, 0.4f, VoxelFactory.Hex("ffb060"), 4f), 12f);
                    NavalHit(p, shipDmg);
                    if (gen.IsWater(p.x, p.z) && p.y < 2.8f) { Fx.Burst(p, VoxelFactory.Hex("ff9a40"), 26, 9f, 0.16f, 0.7f, 2f); Sfx.Play(Snd.Explosion, 0.7f, 0.9f); }
                };
                // Smoke and sparks play at every barrel, while the sounds and camera shake below
                // play once per volley.
                Fx.Burst(at, VoxelFactory.Hex("8a8478"), 14, 5f, 0.25f, 0.9f, -1f);
                Fx.Sparks(at, dir, VoxelFactory.Hex("ffd37a"), 8, 12f, 0.4f);
            }
            Sfx.Play(Snd.Explosion, 0.9f, 0.7f);
            Sfx.Play(Snd.Shot, 1f, 0.4f);
            Fx.Shake(0.4f, 0.25f);
        }

        void OpenSentinelDialog()
        {
            // The dialog is filled in completely before being stored in dialog; its first choice
            // sends the player up through GoSky.
            Dialog d = new Dialog { title = "Sentinela Aldric", color = Gui.Electric };
            d.text = "Esta é Drazyg, a Árvore Mãe, a árvore que segura o céu. No coração dela há um círculo mágico: quem pisa nele sobe a Himmelstor, a grande cidade dos aventureiros. A energia vem do Cristal na praça lá de cima.";
            d.Add("Subir agora", () => GoSky(true, true));
            d.Add("Até mais", Close);
            dialog = d;
        }

        /// <summary>
        /// The default captain is the one at the first dock.
        /// </summary>
        void OpenCaptainDialog() { OpenCaptainDialogAt(gen.docks[0], NpcMara); }

        void OpenCaptainDialogAt(Dock dk, string who)
        {
            Dialog d = new Dialog { title = who, color = VoxelFactory.Hex("63b0ff") };
            // With no ship owned, only the sailboat can be bought directly, and the catalog is
            // offered for the rest.
            if (!Save.hasBoat && !Save.hasCaravel && !Save.hasGalleon)
            {
                d.text = "Quer conhecer o mar? Vendo um veleiro firme por " + SailboatPrice.ToString("N0") + " Ygras.\nW/S acelera e freia, A/D vira, F desembarca perto de terra ou de um cais.\nDepois, F2 no mar aberto (longe das vilas) invoca o seu barco por um portal.";
                d.Add("Comprar veleiro (" + SailboatPrice.ToString("N0") + ")", () => BuyShip(0, dk));
                d.Add("Ver a caravela e o galeão", () => ShipCatalog(dk, who));
            }
            else
            {
                int t = CurShipType;
                // The cannon-key hint is appended only when a caravel or galleon is owned.
                d.text = "As ilhas ficam longe da costa: Ilha da Selva (sudeste, Nv 24+), Ilha Vulcânica (nordeste, Nv 26+), Ilha de Cristal (noroeste, Nv 28+) e a Enseada Pirata (sudoeste, Nv 30+). Cada uma tem um cais.\nF2 no mar aberto (longe das vilas) invoca o seu barco por um portal; F2 de novo, fora dele, guarda.\nNavio em uso: " + ShipLower(t) + "." + (Save.hasGalleon || Save.hasCaravel ? "  Na caravela e no galeão, Q e E disparam os canhões." : "");
                d.Add("Chamar " + ShipThe(t) + " aqui", () => { CallBoat(dk); Close(); });
                // Lists options in the order sailboat, caravel, galleon (types 0, 2, 1), skipping
                // the current ship and any unowned ones.
                foreach (int opt in new[] { 0, 2, 1 })
                {
                    int o = opt;
                    // Does nothing while aboard or while the ship portal is busy, and the dialog
                    // then stays open. Otherwise it saves the new type before BuildBoat so the
                    // matching builder runs, then calls the ship to this dock and saves.
                    if (OwnsShip(opt) && opt != t) d.Add("Usar " + ShipThe(opt), () => { if (onBoat || shipPortalBusy) return; Save.shipType = o; BuildBoat(); CallBoat(dk); WorldSave.Save(); Close(); });
                }
                // The sale list is offered only while at least one ship is still unowned.
                if (!Save.hasBoat || !Save.hasCaravel || !Save.hasGalleon) d.Add("Ver os navios à venda", () => ShipCatalog(dk, who));
                if (Save.hasGalleon) d.Add("Personalizar o galeão", () => { Close(); OpenGalCustom(); });
            }
            d.Add("Até mais", Close);
            dialog = d;
        }

        void ShipCatalog(Dock dk, string who)
        {
            Dialog d = new Dialog { title = who + "  •  navios", color = VoxelFactory.Hex("63b0ff") };
            d.text = "VELEIRO (" + SailboatPrice.ToString("N0") + " Ygras): pequeno e rápido, até 2 a bordo.\n"
                + "CARAVELA (" + CaravelPrice.ToString("N0") + " Ygras): navio de aventureiros de porte médio, cabine, gávea, figura de proa e 6 canhões. Até 6 a bordo.\n"
                + "GALEÃO (" + 80000.ToString("N0") + " Ygras): três mastros, casco reforçado e 8 canhões. O mais forte contra o Kraken e o Navio Fantasma. Até 8 a bordo.\n"
                + "Com o PvP ligado, o seu navio pode atacar e ser atacado por outros jogadores.";
            // Adds a buy button only for ships not yet owned; t holds each type for its lambda.
            foreach (int opt in new[] { 0, 2, 1 })
            {
                int t = opt;
                if (!OwnsShip(opt)) d.Add("Comprar " + ShipLower(opt) + " (" + ShipPrice(opt).ToString("N0") + ")", () => BuyShip(t, dk));
            }
            // Back rebuilds the captain dialog for the same dock and speaker.
            d.Add("Voltar", () => OpenCaptainDialogAt(dk, who));
            dialog = d;
        }

        void BuyShip(int type, Dock dk)
        {
            // Type 0 is the sailboat, 2 the caravel and any other value the galleon, both here and
            // in the ownership flags below.
            int price = ShipPrice(type);
            // With too little gold nothing changes: a beep plays and the shortfall floats above
            // the player. For example, a price of 80,000 with 50,000 gold shows 30,000 missing,
            // formatted by N0 with group separators.
            if (Save.gold < price)
            {
                Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f);
                if (player != null) Fx.Text("Faltam " + (price - Save.gold).ToString("N0") + " Ygras", player.transform.position + Vector3.up * 2.6f, Gui.Accent, 0.9f, 1.4f);
                return;
            }
            // This check comes after the gold test, so the shortfall can still appear while aboard
            // or during a portal. No purchase happens then, and the dialog stays open.
            if (onBoat || shipPortalBusy) return;
            Save.gold -= price;
            if (type == 0) Save.hasBoat = true; else if (type == 2) Save.hasCaravel = true; else Save.hasGalleon = true;
            // The new ship also becomes the current one, so BuildBoat builds it and CallBoat
            // brings it to this dock before the save is written.
            Save.shipType = type;
            BuildBoat();
            CallBoat(dk);
            Sfx.Play(Snd.Coin, 0.8f);
            // The caravel gets the feminine ending in the banner, and every type except the
            // sailboat gets the cannon-key hint.
            Fx.Banner(ShipTitle(type) + (type == 2 ? " COMPRADA!" : " COMPRADO!"), "F2 no mar aberto invoca " + ShipThe(type) + (type != 0 ? "  •  Q / E disparam os canhões" : ""), ShipAccent(type), 2.8f);
            WorldSave.Save();
            Close();
        }
    }
}
