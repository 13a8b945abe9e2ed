/*
 * Runs four strands of the open world from per-frame updates: taking an erected empire project
 * back into the project inventory, the click-to-place flow for erecting or moving one inside the
 * player's own territory together with its HUD, the ambience sound beds, and the wildlife that
 * spawns and despawns around the player. UpdateImpPlacement writes the placement state (bpOk,
 * bpWhy, bmRot), and DrawImpPlacementHud only reads it, so the HUD shows what the last update
 * decided. UpdateAmbientLife drives the wildlife: once a second ManageAmbient culls far critters
 * and calls the Spawn methods, which find dry ground through AmbientSpot and add to the shared
 * critters list. Every frame the flocks drift and each critter is ticked by kind. Birds refer to
 * their flock by index into flocks, so flock entries are reused, never removed, until ClearAmbient
 * empties both lists.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The open world mode. This part: recalling and placing empire projects, the ambience
    /// sound beds, and the ambient wildlife around the player.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        // --- Placed buildings: recalling an erected project back to the project inventory ---
        void ImpRecall(BuildView v, int objId)
        {
            // A null view gives a null object, so the next check covers both a missing view and an
            // unknown id; only kinds EmpireBp accepts can be recalled.
            var f = v != null ? v.plot.FindObj(objId) : null;
            if (f == null || !EmpireBp.IsKind(f.kind)) return;
            // Permission is checked before anything changes, and the reason from ImpCanManage goes
            // straight into the toast.
            if (!ImpCanManage(out var why)) { Toast("Projetos do Império", why, Gui.Accent); return; }
            int k = f.kind;
            // The puff point is the object's unpacked local position 2 m up, offset by the view
            // origin, taken before the object is removed.
            Vector3 wp = v.origin + new Vector3(BuildCore.OX(f.pos), BuildCore.OY(f.pos) + 2f, BuildCore.OZ(f.pos));
            // If DoOp rejects the op, the recall ends here with the inventory untouched.
            if (!DoOp(v, new BuildOp(5, objId, 0, 0))) return;
            FlushOps(v);
            // Only non-GM players get the project back; TryGetValue leaves have at 0 for a missing
            // key, so a first recall stores 1. Offline, the inventory is saved locally at once.
            if (!WorldNet.IsGM) { impInv.TryGetValue(k, out int have); impInv[k] = have + 1; if (!WorldNet.Online) ImpSaveLocal(); }
            impScanT = 0f;
            Sfx.Play(Snd.Poof, 0.8f);
            // The burst runs inside a NetSync.Local scope; every effect in this file is wrapped
            // the same way.
            using (NetSync.Scope puff = NetSync.Local()) Fx.Burst(wp, Gui.Accent, 40, 9f, 0.3f, 1f, 4f, 0.6f);
            Toast("Projeto recolhido", EmpireBp.Name(k) + " voltou para o inventário de projetos", Gui.Accent);
        }
        // --- Placement: left-click to erect, right-click to cancel ---
        // Every frame: the ground under the mouse (or a point ahead of the player), as a point
        // local to the Núcleo; Q/E turn 90° (bmRot, like the build mode's carry).
        void UpdateImpPlacement()
        {
            if (!bpPlacing) return;
            // Death, a dungeon, a dialog, a big panel or the map cancels placement silently.
            if (player == null || dead || !player.IsAlive || inDungeon || dialog != null || BigPanel || showMap)
            { bpPlacing = false; return; }
            // Right click or Escape cancels with a beep; no project is spent, since only a
            // successful place takes one.
            if (InputUtil.MouseDown(1) || InputUtil.KeyDown(AVKey.Escape)) { bpPlacing = false; Sfx.Play(Snd.Beep, 0.4f, 0.8f); return; }
            var def = EmpireBp.Get(bpKind);
            int terr = ImpMyTerritory();
            // A negative territory means the player has none; v stays null and the reason checks
            // below report it.
            BuildView v = terr >= 0 ? ViewByKey("ter:" + terr) : null;
            BuildObj moving = v != null && bpMoveId != 0 ? v.plot.FindObj(bpMoveId) : null;
            if (bpLastRot < 0) bmRot = moving != null ? (moving.rot / 2) & 3 : 0;
            // Adding 3 and masking with 3 steps back a quarter turn without going negative: 0
            // becomes 3, 3 becomes 2.
            if (InputUtil.KeyDown(AVKey.Q)) bmRot = (bmRot + 3) & 3;
            if (InputUtil.KeyDown(AVKey.E)) bmRot = (bmRot + 1) & 3;
            // Stored rotations are twice the quarter-turn index, the same scale unpacked with /2
            // above.
            int rot = bmRot * 2;
            var pos = player.transform.position;
            // With no ground under the mouse, the footprint goes ahead of the player by its larger
            // half-extent plus 3 m, clear of the player.
            if (!MouseGround(out var hit)) hit = pos + player.facing * (Mathf.Max(def.hw, def.hd) + 3f);
            Vector3 o = v != null ? v.origin : Vector3.zero;
            // Local coordinates snap to a 0.5 m grid: 3.26 m doubles to 6.52, rounds to 7 and
            // halves to 3.5.
            float lx = Mathf.Round((hit.x - o.x) * 2f) / 2f, lz = Mathf.Round((hit.z - o.z) * 2f) / 2f;
            bpLastRot = rot;
            // Reasons are tried in order: no ready view, then a hit outside the player's
            // territory, then CheckLocal; its null becomes an empty string, and empty means the
            // spot is valid.
            if (v == null || !v.ready) bpWhy = "vá até o território da guilda";
            else if (WorldTerritories.TerritoryAt(hit.x, hit.z) != terr) bpWhy = "fora do território";
            else bpWhy = EmpireBp.CheckLocal(v.plot.objs, bpKind, lx, lz, rot, bpMoveId) ?? "";
            bpOk = bpWhy == "";
            // Everything below runs only on the left-click frame.
            if (!InputUtil.MouseDown(0)) return;
            if (!bpOk) { Sfx.Play(Snd.Beep, 0.5f, 0.7f); Toast("Aqui não", bpWhy, new Color(1f, 0.55f, 0.5f)); return; }
            // Height comes from the terrain at the snapped point, made relative to the origin like
            // lx and lz.
            float ly = gen.Ground(o.x + lx, o.z + lz) - o.y;
            int id = bpMoveId;
            // A new object gets a random positive id, rerolled until unused in the plot; 0 is
            // never drawn, and bpMoveId uses 0 for a fresh erection.
            if (id == 0) do { id = Random.Range(1, int.MaxValue); } while (v.plot.FindObj(id) != null);
            int pk = BuildCore.PackObj(lx, ly, lz);
            // A move sends op 15 with the packed position and rotation; an erection sends op 4
            // with the kind in the low 16 bits and the rotation above: kind 7 with rot 2 gives 7 |
            // 131072 = 131079.
            if (!DoOp(v, bpMoveId != 0 ? new BuildOp(15, id, pk, rot) : new BuildOp(4, id, pk, bpKind | rot << 16))) return;
            FlushOps(v);
            bpPlacing = false;
            // Only a fresh erection by a non-GM player spends one project; moving costs nothing.
            if (bpMoveId == 0 && !WorldNet.IsGM) { impInv[bpKind] = ImpHave(bpKind) - 1; if (!WorldNet.Online) ImpSaveLocal(); }
            impScanT = 0f;
            Sfx.Play(Snd.Build, 0.8f, 0.9f);
            using (NetSync.Scope puff = NetSync.Local()) Fx.Burst(o + new Vector3(lx, ly + 2f, lz), Gui.Accent, 40, 9f, 0.3f, 1f, 4f, 0.6f);
            Toast(bpMoveId != 0 ? "Projeto mudado de lugar" : "Projeto erguido", def.name + " no território", Gui.Accent);
        }
        void DrawImpPlacementHud()
        {
            if (!bpPlacing) return;
            var def = EmpireBp.Get(bpKind); if (def == null) return;
            // A 620 by 80 panel centred horizontally, its top 236 px above the bottom of the GUI
            // area.
            var box = new Rect((Gui.W - 620f) / 2f, Gui.H - 236f, 620f, 80f);
            // Green when the last update found the spot valid, red otherwise; the frame and status
            // line share this tint.
            Color tint = bpOk ? new Color(0.45f, 1f, 0.6f) : new Color(1f, 0.45f, 0.4f);
            Gui.RoundRect(box, new Color(0.04f, 0.06f, 0.12f, 0.9f), 16f);
            Gui.RoundFrame(box, tint, 1.8f, 16f);
            Gui.TextFit(new Rect(box.x + 16f, box.y + 6f, box.width - 32f, 24f),
                (bpMoveId != 0 ? "Mudando de lugar: " : "Erguer: ") + def.name,
                PEmber, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(box.x + 16f, box.y + 30f, box.width - 32f, 22f),
                bpOk ? "Clique para erguer aqui" : "Não dá: " + bpWhy,
                15, tint, TextAnchor.MiddleCenter, 1);
            // The footprint shows in whole metres from the half-extents: hw 2.5 and hd 1.5 read 5
            // x 3.
            Gui.TextFit(new Rect(box.x + 16f, box.y + 54f, box.width - 32f, 18f),
                "Q/E: girar 90°  •  " + Mathf.RoundToInt(def.hw * 2f) + " x " + Mathf.RoundToInt(def.hd * 2f)
                + " m  •  botão direito ou Esc cancela",
                12, Gui.GlassHint, TextAnchor.MiddleCenter);
        }

        // --- Ambience beds: forest, water and winter ---
        // Each bed's volume is re-evaluated twice a second from the zone, the time of day, the
        // rain and the nearest water. Diving, a dungeon, a tavern, the sky or the silent intro
        // clear the beds.
        void UpdateAmbienceBeds(Vector3 pp)
        {
            bedT -= Time.deltaTime;
            // While introSilent is set the half-second throttle is bypassed, so the beds are
            // forced to zero every frame.
            if (bedT > 0f && !introSilent) return;
            bedT = 0.5f;
            bool active = gen != null && !inSky && !inDungeon && !diving && curTavern == null && !introSilent;
            float forest = 0f, water = 0f, winter = 0f;
            if (active)
            {
                switch (curZone)
                {
                    case Zone.Forest:
                    case Zone.Jungle:
                        forest = 1f; break;
                    case Zone.Hub:
                    case Zone.Swamp:
                    case Zone.Ruins:
                        forest = 0.6f; break;
                    case Zone.Desert:
                    case Zone.Ice:
                        forest = 0.15f; break;
                    default:
                        forest = 0.35f; break;
                }
                float night = Background.I != null ? Background.I.Night : 0f;
                // Night scales the forest bed down to 40%: a forest at night 0.5 gives 1 × 0.7 =
                // 0.7, and rain then halves it to 0.35.
                forest *= Mathf.Lerp(1f, 0.4f, night);
                if (Background.I != null && Background.I.IsRaining) forest *= 0.5f;
                // On a boat the forest bed is silenced whatever the zone.
                if (onBoat) forest = 0f;

                // Distance to the nearest water, sampled on rings every 6 m out to 40 m.
                float near = 99f;
                // Rings at 4, 10, 16 … 40 m; finding water sets near to that ring's radius, so the
                // loop condition fails on the next ring and the first wet ring ends the search.
                for (int r = 4; r <= 40 && near > r; r += 6)
                {
                    for (int s = 0; s < 10; s++)
                    {
                        // Ten samples 36° apart; the r × 0.3 term rotates each ring so samples on
                        // successive rings don't line up.
                        float ang = s * Mathf.PI * 0.2f + r * 0.3f;
                        float x = pp.x + Mathf.Cos(ang) * r;
                        float z = pp.z + Mathf.Sin(ang) * r;
                        // Water counts only outside realm 0 or where ContinentL at that point
                        // exceeds 0.06.
                        if (gen.IsWater(x, z) && (gen.realm != 0 || WorldGen.ContinentL(x, z) > 0.06f))
                        {
                            near = Mathf.Min(near, r);
                            break;
                        }
                    }
                }
                // Standing in counted water forces the distance to 0.
                if (gen.IsWater(pp.x, pp.z) && (gen.realm != 0 || WorldGen.ContinentL(pp.x, pp.z) > 0.06f))
                    near = 0f;
                // Loudness falls with distance and is squared: water at 10 m gives 1 − 10/42 ≈
                // 0.76, squared ≈ 0.58; with no water near stays 99 and the clamp gives 0.
                water = Mathf.Clamp01(1f - near / 42f);
                water *= water;

                // In an ice zone winter is full, except where IsAlpineHere holds, where it ramps
                // with height from 48 to 105 m.
                if (curZone == Zone.Ice)
                    winter = IsAlpineHere(pp) ? Mathf.InverseLerp(48f, 105f, pp.y) : 1f;
                // In realm 0 above 60 m where AlpsMask exceeds 0.5, winter also ramps from 60 to
                // 115 m, keeping the larger value.
                if (gen.realm == 0 && WorldGen.AlpsMask(pp.x, pp.z) > 0.5f && pp.y > 60f)
                    winter = Mathf.Max(winter, Mathf.InverseLerp(60f, 115f, pp.y));
                if (Background.I != null && Background.I.IsRaining) winter *= 0.7f;
                // Winter masks the forest: full winter leaves 20% of the forest level.
                forest *= 1f - winter * 0.8f;
            }
            // Stored even when inactive, so these read 0 whenever the beds are cleared.
            bedForest = forest;
            bedWater = water;
            bedWinter = winter;
            Sfx.SetWinter(winter);
            // Water ducks the forest bed by up to 40%: forest 0.6 beside water 0.5 goes out at
            // 0.48.
            Sfx.SetBeds(forest * (1f - water * 0.4f), water);
        }

        /// <summary>
        /// Ground height for ambient life: up in the sky it is the fixed deck height, elsewhere
        /// the terrain.
        /// </summary>
        float AmbientGround(float x, float z)
        {
            // The sky uses a fixed 170; with no generator the ground is 0.
            if (inSky) return 170f;
            return gen != null ? gen.Ground(x, z) : 0f;
        }

        // --- Ambient life (the opening scene around home, and every biome you walk) ---
        void UpdateAmbientLife(Vector3 pp)
        {
            // In a dungeon or with no generator the wildlife is cleared, but only when some
            // critter exists.
            if (inDungeon || gen == null)
            {
                if (critters.Count > 0) ClearAmbient();
                return;
            }
            // The root is made again after ClearAmbient nulls it; every critter pivot is parented
            // under it.
            if (ambientRoot == null) ambientRoot = new GameObject("AmbientLife").transform;
            ambientTimer -= Time.deltaTime;
            // Population is managed once a second; movement runs every frame below.
            if (ambientTimer <= 0f)
            {
                ambientTimer = 1f;
                ManageAmbient(pp);
            }

            float dt = Time.deltaTime;
            float t = Time.time;
            for (int i = 0; i < flocks.Count; i++)
            {
                var fl = flocks[i];
                // The turn rate drifts randomly and is clamped to ±0.5, turning the heading at
                // most 20° per second.
                fl.turn += Random.Range(-0.4f, 0.4f) * dt;
                fl.turn = Mathf.Clamp(fl.turn, -0.5f, 0.5f);
                fl.dir = Quaternion.Euler(0f, fl.turn * 40f * dt, 0f) * fl.dir;
                // A flock that wandered too far steers back toward the player.
                Vector3 back = new Vector3(pp.x - fl.center.x, 0f, pp.z - fl.center.z);
                // Past 45 m the heading blends toward the player, holding flocks inside the 95 m
                // cull radius of ManageAmbient.
                if (back.magnitude > 45f) fl.dir = Vector3.Slerp(fl.dir, back.normalized, dt * 0.6f).normalized;
                // Flocks fly at 7 m/s; the centre's height eases toward ground plus the flock's
                // own height, so flocks rise over hills.
                fl.center += fl.dir * 7f * dt;
                float ground = AmbientGround(fl.center.x, fl.center.z);
                fl.center.y = Mathf.Lerp(fl.center.y, ground + fl.height, dt * 0.5f);
            }

            // Walked backwards so RemoveAt skips nothing; critters whose objects were destroyed,
            // such as TickBird's orphans, drop out here on a later frame.
            for (int i = critters.Count - 1; i >= 0; i--)
            {
                var c = critters[i];
                if (c.t == null) { critters.RemoveAt(i); continue; }
                switch (c.kind)
                {
                    case CritterKind.Bird: TickBird(c, t, dt); break;
                    case CritterKind.Butterfly: TickButterfly(c, t, dt); break;
                    default: TickGround(c, pp, t, dt); break;
                }
            }
        }

        /// <summary>Once a second: drops what the player left behind and tops every kind of
        /// critter up to what the zone and the time of day call for.</summary>
        void ManageAmbient(Vector3 pp)
        {
            // Critters stay only within 95 m flat and 60 m vertically of the player; the rest are
            // destroyed and removed.
            for (int i = critters.Count - 1; i >= 0; i--)
            {
                var c = critters[i];
                if (c.t != null && Combat.Flat(c.t.position - pp).magnitude <= 95f
                    && Mathf.Abs(c.t.position.y - pp.y) <= 60f) continue;
                if (c.t != null) Destroy(c.t.gameObject);
                critters.RemoveAt(i);
            }

            // No zone is treated as the hub.
            Zone z = curZone == Zone.None ? Zone.Hub : curZone;
            // Zones in neither set, such as ruins, get the smallest targets below.
            bool open = z == Zone.Hub || z == Zone.Sky || z == Zone.Meadow;
            bool wild = z == Zone.Forest || z == Zone.Jungle || z == Zone.Swamp || z == Zone.Ice
                || z == Zone.Desert || z == Zone.Crystal;
            float night = Background.I != null ? Background.I.Night : 0f;

            // Spirits are counted apart from their body kind, so spirit rabbits and deer don't
            // fill the ordinary targets; every other non-bird, non-rabbit, non-deer critter counts
            // as small.
            int birds = 0, rabbits = 0, deer = 0, small = 0, spirits = 0;
            foreach (var c in critters)
            {
                if (c.spirit) spirits++;
                else if (c.kind == CritterKind.Bird) birds++;
                else if (c.kind == CritterKind.Rabbit) rabbits++;
                else if (c.kind == CritterKind.Deer) deer++;
                else small++;
            }

            // Birds drop to no target once night passes 0.6; at most 6 are added per second, so
            // reaching 14 from none takes three seconds.
            int birdTarget = night > 0.6f ? 0 : (open || wild ? 14 : 4);
            if (birds < birdTarget && z != Zone.Ocean) SpawnFlock(pp, z, Mathf.Min(6, birdTarget - birds));

            // Birds of style 1 count as eagles and also toward the bird total above; a new one
            // needs daylight, fewer than two, a listed zone and a 30% roll each second.
            int eagles = 0;
            foreach (var c in critters)
                if (c.kind == CritterKind.Bird && c.style == 1) eagles++;
            if (!inSky && night < 0.5f && eagles < 2
                && (z == Zone.Meadow || z == Zone.Forest || z == Zone.Jungle || z == Zone.Swamp || z == Zone.Ocean || z == Zone.Ice)
                && Random.value < 0.3f)
                SpawnEagle(pp, z);

            // In the sky only birds are topped up; ground life and spirits are not spawned.
            if (inSky) return;

            // For example a meadow by day wants 7 rabbits, 3 deer and 8 small fliers, rising to 12
            // small after dusk.
            int rabbitTarget = open ? 7 : z == Zone.Forest ? 3 : 0;
            int deerTarget = z == Zone.Forest || z == Zone.Meadow ? 3 : z == Zone.Hub ? 1 : 0;
            int smallTarget = z == Zone.Jungle ? 12
                : z == Zone.Swamp || z == Zone.Forest ? 14
                : !open ? 0
                : night < 0.5f ? 8 : 12;
            // At most one of each ground kind spawns per second, so populations fill gradually.
            if (rabbits < rabbitTarget) SpawnGround(pp, CritterKind.Rabbit, z);
            if (deer < deerTarget) SpawnGround(pp, CritterKind.Deer, z);
            if (small < smallTarget) SpawnButterfly(pp);

            // Spirits appear only in realm 0 where InElfValley holds, five by day and seven by
            // night.
            int spiritTarget = gen != null && gen.realm == 0 && WorldGen.InElfValley(pp.x, pp.z)
                ? (night > 0.5f ? 7 : 5) : 0;
            if (spirits < spiritTarget) SpawnSpirit(pp);
        }

        /// <summary>Additive soft-glow material. Resources.Load returns the same instance every
        /// time, so caching the Material keeps spirit meshes batched together: one draw for every
        /// hare and every doe, instead of one draw per spirit.</summary>
        static Material SpiritMat(int which)
        {
            // A cached material is reused unless it was destroyed; which 0 is blue, any other
            // value gold.
            if (spiritMats.TryGetValue(which, out var m) && m != null) return m;
            var shader = Resources.Load<Shader>("DrazzygAdditive");
            // Falls back to Sprites/Default when the resource can't be loaded.
            if (shader == null) shader = Shader.Find("Sprites/Default");
            m = new Material(shader)
            {
                mainTexture = Texture2D.whiteTexture,
                renderQueue = 3015,         // transparent, drawn last over the world
                name = "aura" + which,
            };
            // TickGround animates this colour's alpha on the shared instance, so every spirit of
            // one style pulses together.
            m.color = which == 0 ? new Color(0.35f, 0.75f, 1f, 0.75f) : new Color(1f, 0.78f, 0.35f, 0.75f);
            spiritMats[which] = m;
            return m;
        }

        /// <summary>A parent for one critter, at the given point of the terrain.</summary>
        Transform CritterPivot(Vector3 at, string name)
        {
            var g = new GameObject(name);
            // Parented with worldPositionStays false and then placed in world space, so the root's
            // transform doesn't shift the spot.
            g.transform.SetParent(ambientRoot, false);
            g.transform.position = at;
            return g.transform;
        }

        /// <summary>Builds a spirit out of the same voxel meshes as the rest of the wildlife,
        /// brushed with a blue or gold glow.</summary>
        void SpawnSpirit(Vector3 pp)
        {
            // 55% hares, 45% deer.
            CritterKind kind = Random.value < 0.55f ? CritterKind.Rabbit : CritterKind.Deer;
            // Spirits are the SMALL approach: out at 14-40 m, watched for a good stretch
            // before they get close. Not drifting up behind your back.
            if (!AmbientSpot(pp, 14f, 40f, out var at)) return;
            Transform pivot = CritterPivot(at, "Espirito" + kind);
            Transform body = VoxelFactory.Pivot(pivot, Vector3.zero, "Body");
            var c = new Critter
            {
                kind = kind, t = pivot, body = body, target = at,
                timer = Random.Range(1f, 4f), phase = Random.value * 10f,
                speed = kind == CritterKind.Rabbit ? 2.6f : 1.8f,
                spirit = true,
            };
            // The model builders fill in meshes on the critter; the bool picks a variant, false
            // for hare spirits and a 20% roll for deer.
            if (kind == CritterKind.Rabbit) WildlifeModels.Rabbit(c, false);
            else WildlifeModels.Deer(c, Random.value < 0.2f);

            c.style = (Random.value < 0.6f) ? 0 : 1;     // 60% spirit blue, 40% gold
            Material m = SpiritMat(c.style);
            // Every renderer, inactive ones included, takes the shared material, so all spirits of
            // a style use one instance.
            foreach (var r in pivot.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterial = m;                    // additive: no shadow makes sense
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
            pivot.rotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
            critters.Add(c);

            // A ring in the spirit's colour marks the moment of spawning.
            using (NetSync.Scope puff = NetSync.Local())
                Fx.Ring(at + Vector3.up * 0.1f, 0.3f, m.color, 16, 3f, 0.08f, 0.1f, 0.6f);
        }

        /// <summary>A spot near the player that is on dry land. Retries a few rolls before
        /// giving up: one water hit used to mean nothing spawned at all that second.</summary>
        bool AmbientSpot(Vector3 pp, float minD, float maxD, out Vector3 at)
        {
            // Up to eight random rolls in the ring between minD and maxD; if all fail, at is zero
            // and callers skip the spawn.
            for (int tries = 0; tries < 8; tries++)
            {
                float a = Random.value * Mathf.PI * 2f;
                float d = Random.Range(minD, maxD);
                Vector3 c = pp + new Vector3(Mathf.Cos(a) * d, 0f, Mathf.Sin(a) * d);
                // On the ground, points in water or an ocean zone are rejected; in the sky this
                // test is skipped.
                if (!inSky && (gen.IsWater(c.x, c.z) || gen.ZoneAt(c.x, c.z) == Zone.Ocean)) continue;
                if (inSky)
                {
                    // Over the deck the play-sphere ends: a roll that lands in the smoke past
                    // its rim used to pass the water test above, get a made-up height, and spawn
                    // a flock of birds floating in the void.
                    var rim = new Vector2(c.x, c.z).magnitude;
                    // rim is measured from the world origin, not from the player.
                    if (rim > 365f) continue;
                }
                c.y = AmbientGround(c.x, c.z);
                // On the ground, spots more than 10 m above or below the player are refused.
                if (!inSky && Mathf.Abs(c.y - pp.y) > 10f) continue;   // ambient left behind a cliff
                at = c; return true;
            }
            at = Vector3.zero;
            return false;
        }

        /// <summary>A flock of n birds circling 30-60 m away; reuses the slot of a flock whose
        /// birds are all gone.</summary>
        void SpawnFlock(Vector3 pp, Zone z, int n)
        {
            // The centre starts 16 m above the spot; UpdateAmbientLife then eases it to ground
            // plus height, 12-22 m.
            if (!AmbientSpot(pp, 30f, 60f, out var at)) return;
            var flock = new Flock
            {
                center = at + Vector3.up * 16f,
                dir = Quaternion.Euler(0f, Random.value * 360f, 0f) * Vector3.forward,
                height = Random.Range(12f, 22f),
            };
            int slot = -1;
            // Looks for the first flock index no live bird refers to; birds whose object is gone
            // hold no slot, and reusing indices keeps the numbers stored in living birds valid.
            for (int i = 0; i < flocks.Count && slot < 0; i++)
            {
                bool used = false;
                foreach (var c in critters)
                {
                    if (c.flock == i && c.t != null) { used = true; break; }
                }
                if (!used) slot = i;
            }
            if (slot >= 0) flocks[slot] = flock;
            else { flocks.Add(flock); slot = flocks.Count - 1; }

            Color col;
            // Colour by zone; elsewhere white in the sky, or one of two colours at even odds.
            if (z == Zone.Ice) col = VoxelFactory.Hex("f4f6fa");
            else if (z == Zone.Swamp) col = VoxelFactory.Hex("2a2a33");
            else if (z == Zone.Desert) col = VoxelFactory.Hex("9a6a4a");
            else col = inSky ? VoxelFactory.Hex("ffffff")
                : Random.value < 0.5f ? VoxelFactory.Hex("5a6a8a") : VoxelFactory.Hex("8a5a3a");

            for (int i = 0; i < n; i++)
            {
                // Every bird starts at the flock centre and spreads to its random offset under
                // TickBird's steering.
                Transform pivot = CritterPivot(flock.center, "Bird");
                Transform body = VoxelFactory.Pivot(pivot, Vector3.zero, "Body");
                // Body, head, beak and tail cubes; the wings sit on their own pivots at the
                // shoulders, so rotating them about z flaps them from the body.
                VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.22f, 0.2f, 0.5f), col, false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.08f, 0.3f), new Vector3(0.16f, 0.16f, 0.16f), col, false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.06f, 0.42f), new Vector3(0.06f, 0.05f, 0.1f), VoxelFactory.Hex("ffb84a"), false, false, false, "v");
                VoxelFactory.Cube(body, new Vector3(0f, 0.02f, -0.32f), new Vector3(0.2f, 0.04f, 0.18f), Color.Lerp(col, Color.black, 0.2f), false, false, false, "v");
                Transform wingL = VoxelFactory.Pivot(body, new Vector3(-0.1f, 0.05f, 0.02f), "WingL");
                VoxelFactory.Cube(wingL, new Vector3(-0.3f, 0f, 0f), new Vector3(0.6f, 0.04f, 0.3f), Color.Lerp(col, Color.white, 0.15f), false, false, false, "v");
                Transform wingR = VoxelFactory.Pivot(body, new Vector3(0.1f, 0.05f, 0.02f), "WingR");
                VoxelFactory.Cube(wingR, new Vector3(0.3f, 0f, 0f), new Vector3(0.6f, 0.04f, 0.3f), Color.Lerp(col, Color.white, 0.15f), false, false, false, "v");
                // parts holds the left wing then the right wing, the order TickBird relies on.
                critters.Add(new Critter
                {
                    kind = CritterKind.Bird,
                    t = pivot,
                    body = body,
                    parts = new[] { wingL, wingR },
                    flock = slot,
                    phase = Random.value * 10f,
                    offset = new Vector3(Random.Range(-4f, 4f), Random.Range(-1.5f, 1.5f), Random.Range(-4f, 4f)),
                });
            }
        }

        void TickBird(Critter c, float t, float dt)
        {
            // A bird whose flock index is out of range has its object destroyed and leaves the
            // list on a later frame through the null check in UpdateAmbientLife.
            if (c.flock < 0 || c.flock >= flocks.Count)
            {
                Destroy(c.t.gameObject);
                return;
            }
            // The target is the flock centre plus the bird's fixed offset plus a slow sway of 1.5
            // m sideways and 0.6 m vertically, taken as a vector from the bird.
            Vector3 to = flocks[c.flock].center + c.offset
                + new Vector3(Mathf.Sin(t * 0.7f + c.phase) * 1.5f, Mathf.Sin(t * 1.3f + c.phase) * 0.6f, Mathf.Cos(t * 0.6f + c.phase) * 1.5f)
                - c.t.position;
            // Velocity eases toward 1.6 times the remaining offset, so a bird 5 m off aims at 8
            // m/s and settles as it nears its slot.
            c.vel = Vector3.Lerp(c.vel, to * 1.6f, dt * 2f);
            c.t.position += c.vel * dt;
            // The bird only turns above about 0.45 m/s, avoiding LookRotation on a near-zero
            // vector.
            if (c.vel.sqrMagnitude > 0.2f)
                c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(c.vel), dt * 4f);
            // Style 1 (the eagle) glides with an occasional beat; the small birds flap all the time.
            float flap = c.style == 1
                ? Mathf.Sin(t * 5f + c.phase) * 22f * Mathf.Max(0f, Mathf.Sin(t * 0.25f + c.phase) - 0.6f) * 2.5f + 4f
                : Mathf.Sin(t * 14f + c.phase) * 45f * (0.5f + 0.5f * Mathf.Abs(Mathf.Sin(t * 0.4f + c.phase)));
            // For style 1 the beat is zero until the slow sine exceeds 0.6, around a steady 4°
            // lift; at slow sine 1 the swing is 22 × 0.4 × 2.5 = 22°. The wings take opposite
            // angles.
            c.parts[0].localRotation = Quaternion.Euler(0f, 0f, flap);
            c.parts[1].localRotation = Quaternion.Euler(0f, 0f, -flap);
        }

        void SpawnGround(Vector3 pp, CritterKind kind, Zone z)
        {
            // Ground animals spawn 18-45 m out, rabbits walking 3.2 m/s and deer 2.2 m/s, first
            // wandering after 1-4 s.
            if (!AmbientSpot(pp, 18f, 45f, out var at)) return;
            Transform pivot = CritterPivot(at, kind.ToString());
            Transform body = VoxelFactory.Pivot(pivot, Vector3.zero, "Body");
            var c = new Critter
            {
                kind = kind, t = pivot, body = body, target = at,
                timer = Random.Range(1f, 4f), phase = Random.value * 10f,
                speed = kind == CritterKind.Rabbit ? 3.2f : 2.2f,
            };
            // Ice-zone rabbits use the variant passed as true; deer get theirs on a 15% roll.
            if (kind == CritterKind.Rabbit) WildlifeModels.Rabbit(c, z == Zone.Ice);
            else WildlifeModels.Deer(c, Random.value < 0.15f);
            pivot.rotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
            critters.Add(c);
        }

        /// <summary>Wanders, flees from a player who gets close (spirits never flee), and keeps
        /// out of the water. Spirits leave a trail of motes and pulse their glow.</summary>
        void TickGround(Critter c, Vector3 pp, float t, float dt)
        {
            Vector3 pos = c.t.position;
            Vector3 away = Combat.Flat(pos - pp);
            // Flee radius is 9 m for deer and 5 m for others, measured flat.
            bool flee = !c.spirit && away.magnitude < (c.kind == CritterKind.Deer ? 9f : 5f);
            if (c.spirit)
            {
                c.trailT -= dt;
                if (c.trailT <= 0f)
                {
                    // A mote every 0.12 s, about eight a second, from chest height for deer and
                    // low for hares.
                    c.trailT = 0.12f;
                    Color glow = c.style == 0 ? new Color(0.5f, 0.85f, 1f) : new Color(1f, 0.85f, 0.45f);
                    using (NetSync.Scope puff = NetSync.Local())
                        Fx.Mote(pos + Vector3.up * (c.kind == CritterKind.Deer ? 1.2f : 0.35f)
                                + Random.insideUnitSphere * (c.kind == CritterKind.Deer ? 0.7f : 0.25f),
                            Vector3.up * 0.5f, Color.white, glow, 0.07f, 1.1f, 0f);
                }
                Material m = SpiritMat(c.style);
                Color col = m.color;
                // Alpha swings between 0.4 and 0.8 on the shared material, so whichever spirit of
                // that style ticks last in a frame sets it for all.
                col.a = 0.6f + 0.2f * Mathf.Sin(t * 2.2f + c.phase);
                m.color = col;
            }

            c.timer -= dt;
            // Fleeing re-aims 10 m straight away from the player every frame and pins the timer at
            // 2 s, so wandering resumes 2 s after the player leaves the radius.
            if (flee)
            {
                c.target = pos + away.normalized * 10f;
                c.timer = 2f;
            }
            else if (c.timer <= 0f)
            {
                // When the timer runs out: a 40% chance to stand still, else a new point 3-8 m in
                // a random direction, held 2-6 s.
                c.timer = Random.Range(2f, 6f);
                c.target = Random.value < 0.4f
                    ? pos
                    : pos + Quaternion.Euler(0f, Random.value * 360f, 0f) * Vector3.forward * Random.Range(3f, 8f);
            }

            Vector3 to = Combat.Flat(c.target - pos);
            // Fleeing runs at 2.4 times the base speed.
            float speed = c.speed * (flee ? 2.4f : 1f);
            // Within 0.4 m of the target the critter counts as idle.
            bool moving = to.magnitude > 0.4f;
            if (moving)
            {
                // The step is clamped to the remaining distance so it never overshoots.
                Vector3 next = pos + to.normalized * Mathf.Min(speed * dt, to.magnitude);
                // A step into water drops the target instead of moving; in the sky the water test
                // is skipped.
                if (!inSky && gen.IsWater(next.x, next.z))
                {
                    c.target = pos;
                    moving = false;
                }
                else
                {
                    // Height eases toward the ground rather than snapping.
                    next.y = Mathf.Lerp(pos.y, AmbientGround(next.x, next.z), dt * 12f);
                    c.t.position = next;
                    c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(to.normalized), dt * 8f);
                }
            }
            // The animation is told whether the critter moved this frame, so a step blocked by
            // water shows as idle.
            WildlifeModels.Animate(c, moving, flee, t, dt);
        }

        /// <summary>Small flying life near the player: fairies and fireflies in the forest,
        /// fireflies at night, dragonflies in the swamp, butterflies elsewhere.</summary>
        void SpawnButterfly(Vector3 pp)
        {
            // Spawned 6-22 m out; the spot roll comes first, so a failed roll spawns nothing of
            // any type.
            if (!AmbientSpot(pp, 6f, 22f, out var at)) return;
            float night = Background.I != null ? Background.I.Night : 0f;
            // In forest, half the night spawns are fireflies and the rest fairies; by day always
            // fairies.
            if (curZone == Zone.Forest)
            {
                if (night > 0.5f && Random.value < 0.5f) { SpawnFirefly(at); return; }
                SpawnFairy(at);
                return;
            }
            // Outside forest, night gives fireflies in any zone and swamp days give dragonflies;
            // only the remaining cases build a butterfly below.
            if (night > 0.5f) { SpawnFirefly(at); return; }
            if (curZone == Zone.Swamp) { SpawnDragonfly(at); return; }

            Transform pivot = CritterPivot(at + Vector3.up * 1.2f, "Butterfly");
            // About one third get the first colour; the two later colours split the rest evenly.
            Color col = Random.value < 0.33f ? VoxelFactory.Hex("ffd34d")
                : Random.value < 0.5f ? VoxelFactory.Hex("8fd8ff") : VoxelFactory.Hex("ff9cc7");
            Transform body = VoxelFactory.Pivot(pivot, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.04f, 0.04f, 0.16f), Color.black, false, false, false, "v");
            Transform wingL = VoxelFactory.Pivot(body, Vector3.zero, "WL");
            VoxelFactory.Cube(wingL, new Vector3(-0.09f, 0f, 0f), new Vector3(0.16f, 0.02f, 0.18f), col, true, false, false, "v");
            Transform wingR = VoxelFactory.Pivot(body, Vector3.zero, "WR");
            VoxelFactory.Cube(wingR, new Vector3(0.09f, 0f, 0f), new Vector3(0.16f, 0.02f, 0.18f), col, true, false, false, "v");
            // Jungle butterflies are scaled 2.2 times.
            if (curZone == Zone.Jungle) pivot.localScale = Vector3.one * 2.2f;
            // target is the ground spot, 1.2 m below the pivot.
            critters.Add(new Critter
            {
                kind = CritterKind.Butterfly,
                t = pivot,
                body = body,
                parts = new[] { wingL, wingR },
                target = at,
                phase = Random.value * 10f,
            });
        }

        void ClearAmbient()
        {
            // Destroying the root takes every critter pivot with it; both lists are then emptied
            // so no entry or flock index refers to a destroyed object.
            if (ambientRoot != null) Destroy(ambientRoot.gameObject);
            ambientRoot = null;
            critters.Clear();
            flocks.Clear();
        }
    }
}
