/*
 * Builds small ambient creatures (a dragonfly, a firefly, a fairy and a circling eagle) from voxel
 * cubes hung under named pivots, and registers each in the shared critters list with a style
 * number. TickButterfly uses that style each frame to choose one of three flight and wing
 * animations, and the wing pivots passed as parts are what it rotates. UpdateAirParticles runs a
 * countdown in airFxT and spawns zone-specific motes around the player. The rest drives the
 * character panel's look column: each armour slot stores a look string in Save.appear,
 * AppearOptions lists the legal values into the shared appearOpts list, AppearLabel names them,
 * SetAppear stores a choice, and ResetCharacterVisual drops stale values before rebuilding and
 * saving.
 */
using System.Collections.Generic;
using UnityEngine;
using static Gui;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Dragonfly: darting critter
        private void SpawnDragonfly(Vector3 at)
        {
            // The pivot is raised one unit above the spawn point, while target stays at ground
            // level, because the flight code adds its own vertical offset to target.
            var go = CritterPivot(at + Vector3.up * 1f, "Dragonfly");
            string[] pal = { "3fe0c0", "63b0ff", "b46bff", "8affc0" };
            // One colour is picked at random per dragonfly and is shared by the body and, darkened
            // by 30%, the head block.
            var c = VoxelFactory.Hex(pal[Random.Range(0, pal.Length)]);
            var body = VoxelFactory.Pivot(go, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.06f, 0.06f, 0.5f), c, true, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0f, 0.26f), new Vector3(0.1f, 0.09f, 0.1f), Color.Lerp(c, Color.black, 0.3f), false, false, false, "v");
            // wings as two mirrored halves around the shoulders (animated below)
            var wl = VoxelFactory.Pivot(body, new Vector3(0f, 0.03f, 0.12f), "WL");
            VoxelFactory.Cube(wl, new Vector3(-0.2f, 0f, 0.05f), new Vector3(0.38f, 0.01f, 0.08f), new Color(0.85f, 0.95f, 1f), true, false, false, "v");
            VoxelFactory.Cube(wl, new Vector3(-0.18f, 0f, -0.07f), new Vector3(0.34f, 0.01f, 0.07f), new Color(0.85f, 0.95f, 1f), true, false, false, "v");
            // Both wing pivots sit at the same shoulder point, so rotating WL by +angle and WR by
            // -angle about Z makes the halves beat symmetrically.
            var wr = VoxelFactory.Pivot(body, new Vector3(0f, 0.03f, 0.12f), "WR");
            VoxelFactory.Cube(wr, new Vector3(0.2f, 0f, 0.05f), new Vector3(0.38f, 0.01f, 0.08f), new Color(0.85f, 0.95f, 1f), true, false, false, "v");
            VoxelFactory.Cube(wr, new Vector3(0.18f, 0f, -0.07f), new Vector3(0.34f, 0.01f, 0.07f), new Color(0.85f, 0.95f, 1f), true, false, false, "v");
            // style 2: dragonfly snap-flight (dash + twitch)
            critters.Add(new Critter { kind = CritterKind.Butterfly, t = go, body = body, parts = new[] { wl, wr }, target = at, phase = Random.value * 10f, style = 2 });
        }

        // Firefly: glowing drifter
        private void SpawnFirefly(Vector3 at)
        {
            // The firefly's wing pivots are empty, so the parts array stays the same shape as
            // other small flyers even though nothing visible hangs there.
            var go = CritterPivot(at + Vector3.up * 0.8f, "Firefly");
            var body = VoxelFactory.Pivot(go, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.09f, 0.09f, 0.09f), VoxelFactory.Hex("e8ff7a"), true, false, false, "v");
            var wl = VoxelFactory.Pivot(body, Vector3.zero, "WL");
            var wr = VoxelFactory.Pivot(body, Vector3.zero, "WR");
            // With style 3, TickButterfly takes the slow-drift branch and only moves and scales
            // the body, so the empty wings are never animated.
            critters.Add(new Critter { kind = CritterKind.Butterfly, t = go, body = body, parts = new[] { wl, wr }, target = at, phase = Random.value * 10f, style = 3 });
        }

        // Eagle: circles high over a nearby spot
        private void SpawnEagle(Vector3 pp, Zone z)
        {
            Vector3 center;
            // If AmbientSpot finds no place between 20 and 50 units from the player, the method
            // returns before anything is added, so no flock or critter is created.
            if (!AmbientSpot(pp, 20f, 50f, out center)) return;
            // The flock centre is lifted 34 units above the ground spot, and the separate height
            // is drawn from 30 to 42, with a random horizontal heading.
            var f = new Flock { center = center + Vector3.up * 34f, dir = Quaternion.Euler(0f, Random.value * 360f, 0f) * Vector3.forward, height = Random.Range(30f, 42f) };
            flocks.Add(f);
            // The critter refers to its flock by list index, so the index taken straight after Add
            // depends on entries in flocks keeping their positions.
            int fi = flocks.Count - 1;
            // Only the Ice zone gets the pale plumage, and every other zone uses the dark one.
            var fur = z == Zone.Ice ? VoxelFactory.Hex("e8e8f0") : VoxelFactory.Hex("5a3a24");
            var go = CritterPivot(f.center, "Eagle");
            var body = VoxelFactory.Pivot(go, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.5f, 0.4f, 1.1f), fur, false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.12f, 0.62f), new Vector3(0.34f, 0.32f, 0.34f), VoxelFactory.Hex("f4f0e8"), false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.08f, 0.85f), new Vector3(0.12f, 0.1f, 0.18f), VoxelFactory.Hex("ffb020"), false, false, false, "v");
            VoxelFactory.Cube(body, new Vector3(0f, 0.02f, -0.72f), new Vector3(0.5f, 0.06f, 0.4f), VoxelFactory.Hex("f4f0e8"), false, false, false, "v");
            // The wing pivots sit at the body's shoulders, and each wing's cubes are offset
            // outward (for example -0.9 on X for the left), so rotating the pivot hinges the wing
            // at its root.
            var wl = VoxelFactory.Pivot(body, new Vector3(-0.25f, 0.1f, 0.05f), "WingL");
            VoxelFactory.Cube(wl, new Vector3(-0.9f, 0f, 0f), new Vector3(1.8f, 0.06f, 0.6f), Color.Lerp(fur, Color.black, 0.1f), false, false, false, "v");
            VoxelFactory.Cube(wl, new Vector3(-1.75f, 0f, -0.1f), new Vector3(0.4f, 0.05f, 0.45f), Color.Lerp(fur, Color.black, 0.3f), false, false, false, "v");
            var wr = VoxelFactory.Pivot(body, new Vector3(0.25f, 0.1f, 0.05f), "WingR");
            VoxelFactory.Cube(wr, new Vector3(0.9f, 0f, 0f), new Vector3(1.8f, 0.06f, 0.6f), Color.Lerp(fur, Color.black, 0.1f), false, false, false, "v");
            VoxelFactory.Cube(wr, new Vector3(1.75f, 0f, -0.1f), new Vector3(0.4f, 0.05f, 0.45f), Color.Lerp(fur, Color.black, 0.3f), false, false, false, "v");
            critters.Add(new Critter { kind = CritterKind.Bird, t = go, body = body, parts = new[] { wl, wr }, flock = fi, phase = Random.value * 10f, style = 1 });
        }

        // Zone-dependent ambient motes drifting around the player
        private void UpdateAirParticles(Vector3 pp)
        {
            // No motes are spawned in the sky, in dungeons, while diving, or before the terrain
            // generator exists, and the timer is also frozen in those states.
            if (inSky || inDungeon || diving || gen == null) return;
            airFxT -= Time.deltaTime;
            if (airFxT > 0f) return;
            var z = curZone;
            // The night factor falls back to 0 (day) when there is no Background instance, so
            // meadow wisps still appear.
            float night = Background.I != null ? Background.I.Night : 0f;
            // spawn interval per zone; 0 = none
            float rate = z == Zone.Jungle ? 0.10f : z == Zone.Swamp ? 0.08f : z == Zone.Forest ? 0.07f : (z == Zone.Meadow || z == default(Zone)) ? 0.25f : 0f;
            // Zones with no ambient motes check again after one second instead of every frame.
            if (rate <= 0f) { airFxT = 1f; return; }
            float gs = GfxPrefs.ParticleScale;
            // A particle scale of zero or less turns the effect off, and the zone is checked again
            // after one second.
            if (gs <= 0f) { airFxT = 1f; return; }
            // ambient decorations are local-only
            airFxT = rate / gs;
            // The spawn point is a random spot in a 16-unit disc around the player, with the
            // height set per zone from the ground height sampled here.
            Vector2 r = Random.insideUnitCircle * 16f;
            var pos = new Vector3(pp.x + r.x, 0f, pp.z + r.y);
            float gy = gen.Ground(pos.x, pos.z);
            // The counter is raised around the spawns and lowered in finally, so it is restored
            // even on the early night return below or on an exception.
            Fx.prescaled++;
            try
            {
                using (NetSync.Local())
                {
                    if (z == Zone.Forest)
                    {
                        string[] autum = {"3f8044","6a9a3a","c8a040","d0703a"};
                        var cc = VoxelFactory.Hex(autum[Random.Range(0, autum.Length)]);
                        // Forest leaves start 6 to 14 units above the ground and fall at 0.6 to
                        // 1.1 units per second with sideways drift, fading to a darker shade.
                        pos.y = gy + Random.Range(6f, 14f);
                        Fx.Mote(pos, new Vector3(Random.Range(-0.8f, 0.8f), -Random.Range(0.6f, 1.1f), Random.Range(-0.8f, 0.8f)), cc, Color.Lerp(cc, Color.black, 0.3f), Random.Range(0.1f, 0.16f), Random.Range(7f, 10f), 0f);
                        // Half of the forest spawns add a second faint mote within 8 units of the
                        // player itself, rather than of the random spot.
                        if (Random.value < 0.5f) Fx.Mote(pp + new Vector3(Random.Range(-8f, 8f), Random.Range(0.5f, 3f), Random.Range(-8f, 8f)), new Vector3(Random.Range(-0.2f, 0.2f), 0.1f, Random.Range(-0.2f, 0.2f)), new Color(1, 1, 0.8f, 0.8f), new Color(0.9f, 1, 0.6f, 0f), 0.04f, 4f, 0f);
                    }
                    else if (z == Zone.Swamp)
                    {
                        string[] pants = {"8af0ff","c8ff8a","ff9cf0","b46bff"};
                        var cc = VoxelFactory.Hex(pants[Random.Range(0, pants.Length)]);
                        // Mathf.Max keeps swamp motes from starting below height 1 plus their
                        // random lift, even where the ground is lower, and these motes rise
                        // instead of fall.
                        pos.y = Mathf.Max(gy, 1f) + Random.Range(0.2f, 1.5f);
                        Fx.Mote(pos, new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(0.25f, 0.6f), Random.Range(-0.2f, 0.2f)), cc, new Color(cc.r, cc.g, cc.b, 0f), Random.Range(0.05f, 0.09f), Random.Range(4f, 7f), 0f);
                    }
                    else if (z == Zone.Jungle)
                    {
                        pos.y = gy + Random.Range(1f, 6f);
                        var c = Random.value < 0.5f ? VoxelFactory.Hex("fff0a0") : VoxelFactory.Hex("c8ff8a");
                        Fx.Mote(pos, new Vector3(Random.Range(-0.4f, 0.4f), -0.15f, Random.Range(-0.4f, 0.4f)), c, new Color(c.r, c.g, c.b, 0f), 0.05f, 6f, 0f);
                    }
                    else
                    {
                        // This return still runs the finally block, and because airFxT was already
                        // reset the next attempt waits a full interval.
                        if (night > 0.5f) return; // meadow wisps only by day
                        pos.y = gy + Random.Range(0.8f, 3f);
                        // Every wisp shares one drift direction scaled by 0.6 to 1.2, so the
                        // meadow motes move together.
                        Fx.Mote(pos, new Vector3(1.2f, 0.15f, 0.5f) * Random.Range(0.6f, 1.2f), Color.white, new Color(1, 1, 1, 0f), 0.05f, 6f, 0f);
                    }
                }
            }
            finally { Fx.prescaled--; }
        }

        // Fairy: glowing body with a star, two wings
        private void SpawnFairy(Vector3 at)
        {
            // The fairy floats 2.2 units above its spawn point and hovers around a target 1.2
            // units up, which the tick lifts a further 0.7 to 1.7.
            var go = CritterPivot(at + Vector3.up * 2.2f, "Fairy");
            string[] pal = { "8af0ff", "ff9cf0", "c8ff8a", "ffe08a" };
            var c = VoxelFactory.Hex(pal[Random.Range(0, pal.Length)]);
            var body = VoxelFactory.Pivot(go, Vector3.zero, "Body");
            VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.12f, 0.16f, 0.12f), Color.white, true, false, false, "v");
            // The star cube is built at 0.24 and then scaled to 0.22 on its transform, so its
            // final size is the product of the two.
            var star = VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.24f, 0.24f, 0.24f), Color.Lerp(c, Color.white, 0.2f), true, false, false, "v");
            star.transform.localScale = new Vector3(0.22f, 0.22f, 0.22f);
            var wl = VoxelFactory.Pivot(body, Vector3.zero, "WL");
            VoxelFactory.Cube(wl, new Vector3(-0.14f, 0.04f, 0f), new Vector3(0.24f, 0.02f, 0.16f), c, true, false, false, "v");
            var wr = VoxelFactory.Pivot(body, Vector3.zero, "WR");
            VoxelFactory.Cube(wr, new Vector3(0.14f, 0.04f, 0f), new Vector3(0.24f, 0.02f, 0.16f), c, true, false, false, "v");
            // style 0: hovers around its spot, shedding sparkles
            critters.Add(new Critter { kind = CritterKind.Butterfly, t = go, body = body, parts = new[] { wl, wr }, target = at + Vector3.up * 1.2f, phase = Random.value * 10f, speed = 1f });
        }

        // Animation for the small flyers: firefly (style 3), dragonfly (style 2), fairy (style 0)
        private void TickButterfly(Critter c, float t, float dt)
        {
            // Styles 3 and 2 each return early, so any other style value falls through to the
            // fairy-style hover at the end.
            if (c.style == 3) // firefly: slow drift
            {
                // Each critter's phase shifts the slow sine and cosine paths, so fireflies spawned
                // together wander out of step inside a roughly 3-unit radius.
                var hover = c.target + new Vector3(Mathf.Sin(t * 0.3f + c.phase) * 3f, 0.6f + Mathf.Sin(t * 0.7f + c.phase) * 0.8f, Mathf.Cos(t * 0.25f + c.phase * 1.7f) * 3f);
                // Lerping by dt*1.2 moves about 2% of the remaining distance per frame at 60 fps,
                // which gives a lagging drift rather than exact path following.
                c.t.position = Vector3.Lerp(c.t.position, hover, dt * 1.2f);
                // pulsing glow
                float e = Mathf.Max(0.15f, Mathf.Sin(t * 1.6f + c.phase * 3f));
                c.body.localScale = Vector3.one * e;
                return;
            }
            if (c.style == 2) // dragonfly: focused snap-flight, no meandering pathing
            {
                c.timer -= dt;
                // When the timer runs out, a new offset up to 3 units sideways and 0.4 to 1.8 up
                // is picked, with the next pick after 0.6 to 2 seconds. This gives the
                // hold-then-dash rhythm.
                if (c.timer <= 0f) { c.timer = Random.Range(0.6f, 2f); c.offset = new Vector3(Random.Range(-3f, 3f), Random.Range(0.4f, 1.8f), Random.Range(-3f, 3f)); }
                var spot = c.target + c.offset;
                var face = spot - c.t.position;
                c.t.position = Vector3.Lerp(c.t.position, spot, dt * 4f); // snap dash
                // The heading ignores height, and the tiny forward term keeps LookRotation away
                // from a zero vector when the offset is almost straight up or down.
                if (face.sqrMagnitude > 0.01f) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(new Vector3(face.x, 0f, face.z) + Vector3.forward * 0.001f), dt * 8f);
                // At t*60 the wings twitch about 9.5 times a second through ±25 degrees, and the
                // left and right parts get opposite signs.
                float ft = Mathf.Sin(t * 60f + c.phase) * 25f; // flutter twitch; no trail or burst
                c.parts[0].localRotation = Quaternion.Euler(0f, 0f, ft);
                c.parts[1].localRotation = Quaternion.Euler(0f, 0f, -ft);
                return;
            }
            // A spawn chance of dt*6 per frame averages about six sparkles a second regardless of
            // frame rate, for as long as dt*6 stays below 1.
            if (c.speed > 0f && Random.value < dt * 6f)
            {
                using (NetSync.Local()) Fx.Mote(c.t.position, Vector3.down * 0.3f, Color.white, new Color(0.6f, 0.95f, 1f), 0.05f, 0.7f, 0f);
            }
            var spot2 = c.target + new Vector3(Mathf.Sin(t * 0.7f + c.phase) * 2.5f, 1.2f + Mathf.Sin(t * 1.9f + c.phase) * 0.5f, Mathf.Cos(t * 0.5f + c.phase * 1.3f) * 2.5f);
            var face2 = spot2 - c.t.position;
            // Fairies chase their spot at dt*2 and turn at dt*5, which is gentler than the
            // dragonfly's dt*4 and dt*8.
            c.t.position = Vector3.Lerp(c.t.position, spot2, dt * 2f);
            if (face2.sqrMagnitude > 0.001f) c.t.rotation = Quaternion.Slerp(c.t.rotation, Quaternion.LookRotation(new Vector3(face2.x, 0f, face2.z) + Vector3.forward * 0.001f), dt * 5f);
            // The ±60-degree flap at t*22 is about 3.5 beats per second.
            float flap = Mathf.Sin(t * 22f + c.phase) * 60f;
            c.parts[0].localRotation = Quaternion.Euler(0f, 0f, flap);
            c.parts[1].localRotation = Quaternion.Euler(0f, 0f, -flap);
        }

        // ---- Character visual ----

        // Look per slot: empty = equipped gear, "-" = no armour, set id = set piece,
        // "w:<id>" = wardrobe visual.

        // Options in the slot column: worn, none, owned sets, then the current wardrobe visual.
        private void AppearOptions(int slot, List<string> into)
        {
            // The list is cleared first because callers pass the shared appearOpts buffer, which
            // holds the previous slot's options.
            into.Clear();
            into.Add("");
            into.Add("-");
            // For example, two sets owned for this slot and a valid current wardrobe look give "",
            // "-", setA, setB, "w:x", which is five options.
            foreach (var d in StyleSets.All) if (StyleSets.Owned(Save, d.id, slot))
            {
                into.Add(d.id);
            }
            // The current value is read defensively, so a missing array, a short array or a null
            // entry all count as "".
            string cur = Save.appear != null && slot < Save.appear.Length ? Save.appear[slot] ?? "" : "";
            // A wardrobe look is offered only when it is already this slot's stored value and
            // still found, so the arrows can keep it but never cycle to other wardrobe items.
            if (cur.StartsWith("w:") && Wardrobe.Find(Save, cur.Substring(2)) != null)
            {
                into.Add(cur);
            }
        }

        /// <summary>
        /// Turns a look string into its display name, a subtitle and a colour. A "w:" value whose
        /// item no longer exists falls through to the set and equipped-gear cases.
        /// </summary>
        private string AppearLabel(string a, int slot, out string sub, out Color col)
        {
            if (a == "-")
            {
                sub = "sem armadura nesta peça";
                col = GlassSub; return "Só a roupa";
            }
            if (a.StartsWith("w:"))
            {
                var wi = Wardrobe.GetItem(Save, a.Substring(2));
                if (wi != null) { sub = "visual da coleção  ·  " + RarityInfo.Name(wi.rarity); col = wi.RarityColor; return wi.name; }
            }
            var sd = StyleSets.Find(a);
            if (sd != null) { sub = "conjunto " + sd.name; col = sd.color; return sd.pieces[slot]; }
            // The final case shows the item equipped in this slot, whose subtitle depends on the
            // showEquip flag, and it falls back to a hint colour when nothing is equipped.
            var w = Save.FindItem(Save.equip[slot]);
            sub = Save.showEquip ? "armadura equipada" : "armadura escondida (mostrar desligado)";
            col = w != null ? w.RarityColor : GlassHint;
            return w == null ? "Nada equipado" : w.name;
        }

        // Drops looks that are no longer available, takes off leftover wings and rebuilds the character.
        private void ResetCharacterVisual()
        {
            // The array is padded to the four armour slots before indexing, and any entries past
            // index 3 are blanked.
            if (Save == null) return;
            if (Save.appear == null || Save.appear.Length < 4) Save.appear = new[] { "", "", "", "" };
            for (int i = 0; i < Save.appear.Length; i++)
            {
                string a = Save.appear[i] ?? "";
                if (i >= 4) { Save.appear[i] = ""; continue; } // extra slots are cleared
                // Each slot's value is checked against a freshly built option list, so a set no
                // longer owned or a wardrobe item that has gone is reset to "" (equipped gear).
                AppearOptions(i, appearOpts);
                if (!appearOpts.Contains(a)) Save.appear[i] = "";
            }
            // With wings off, a back item whose name starts with "Asas" is swapped back to
            // wingsPrevBack, and wingsId is cleared even when no such item was worn.
            if (!wingsOn && Save.look != null)
            {
                int bg = EpicGear.Worn(Save.look, EpicSlot.Back);
                if (bg >= 0 && bg < EpicGear.All.Length && EpicGear.All[bg].name != null
                    && EpicGear.All[bg].name.StartsWith("Asas", System.StringComparison.Ordinal))
                {
                    EpicGear.Wear(Save.look, wingsPrevBack, EpicSlot.Back);
                }
                wingsId = -1;
            }
            if (bmFirstPerson && !BmOn) bmFirstPerson = false;
            // The rebuild runs only after the look data has been cleaned, so the character is
            // built from the corrected values and then saved.
            SafeRebuildCharacter(true);
            WorldSave.Save();
            Toast("Visual", "roupa, armaduras e visuais refeitos", Accent);
        }

        /// <summary>
        /// Callers shown here pass slots 0 to 3 from the armour rows, and the array is padded first
        /// so those indices exist.
        /// </summary>
        private void SetAppear(int slot, string a)
        {
            if (Save.appear == null || Save.appear.Length < 4) Save.appear = new[] { "", "", "", "" };
            Save.appear[slot] = a ?? "";
            // Equipment is refreshed before saving, so the new look is applied and stored in the
            // same call.
            RefreshEquipment();
            WorldSave.Save();
            Sfx.Play(Snd.Click, 0.4f, 1.25f);
        }

        // Character panel, middle column: four armour-look rows, a weapon row,
        // the show-armour toggle and the set list. Returns an item to preview.
        private Item DrawVisualColumn(Rect colL, Vector2 mouse)
        {
            Item hover = null;
            // While a wardrobe slot is being picked, the picker replaces the whole column below a
            // 30-pixel header.
            if (wardPick >= 0)
            {
                return DrawWardrobePicker(new Rect(colL.x, colL.y + 30f, colL.width, colL.height - 30f), mouse);
            }

            // Rows are stacked 108 pixels apart starting 34 down, so slot 2 starts at colL.y +
            // 250. Slot 4 is the weapon row, drawn by its own method.
            for (int slot = 0; slot < 5; slot++)
            {
                if (slot == 4) { hover = DrawWeaponVisualRow(new Rect(colL.x, colL.y + 34f + slot * 108f, colL.width, 100f), mouse) ?? hover; continue; }
                AppearOptions(slot, appearOpts);
                string a = Save.appear != null && slot < Save.appear.Length ? Save.appear[slot] ?? "" : "";
                int cur = appearOpts.IndexOf(a);
                // A stored value not in the option list is shown as option 0 (equipped gear)
                // without being written back.
                if (cur < 0) { cur = 0; a = ""; }
                var row = new Rect(colL.x, colL.y + 34f + slot * 108f, colL.width, 100f);
                bool inRow = row.Contains(mouse);
                GlassRow(row, inRow, a != "", 16f);

                var w = Save.ShownGear(slot);
                var icon = new Rect(row.x + 12f, row.y + 10f, 80f, 80f);
                // Gear from a season-pass set gets a pulsing frame in that set's colour, and each
                // slot's pulse is offset by its index.
                if (w != null && StyleSets.IsPass(w))
                {
                    var setc = StyleSets.Find(StyleSets.SetOf(w)).color;
                    float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 2f + slot);
                    RoundRect(new Rect(icon.x - 5f, icon.y - 5f, icon.width + 10f, icon.height + 10f), new Color(setc.r, setc.g, setc.b, 0.14f + 0.1f * pulse), 18f);
                    RoundFrame(new Rect(icon.x - 3f, icon.y - 3f, icon.width + 6f, icon.height + 6f), new Color(setc.r, setc.g, setc.b, 0.85f), 2f, 16f);
                }
                ItemIcons.Slot(icon, w, false, false);
                Text(new Rect(icon.xMax + 16f, row.y + 8f, 200f, 20f), StyleSets.SlotNames[slot], 14, GlassHint, TextAnchor.UpperLeft);
                string name = AppearLabel(a, slot, out string sub, out Color c);
                TextFit(new Rect(icon.xMax + 16f, row.y + 26f, row.width - icon.width - 44f, 26f), name, 18, c, TextAnchor.UpperLeft, 1);
                TextFit(new Rect(icon.xMax + 16f, row.y + 50f, row.width - icon.width - 44f, 18f), sub, 12, GlassSub, TextAnchor.UpperLeft);

                var prev = new Rect(icon.xMax + 16f, row.yMax - 32f, 40f, 26f);
                var next = new Rect(prev.xMax + 8f, prev.y, 40f, 28f);
                Gui.RoundRect(prev, new Color(1, 1, 1, prev.Contains(mouse) ? 0.2f : 0.08f), 10f);
                Gui.RoundRect(next, new Color(1, 1, 1, next.Contains(mouse) ? 0.2f : 0.08f), 10f);
                Text(prev, "‹", 20, Color.white, TextAnchor.MiddleCenter);
                Text(next, "›", 20, Color.white, TextAnchor.MiddleCenter);
                var cnt = new Rect(next.xMax + 8f, prev.y, 60f, 26f);
                Text(cnt, (cur + 1) + " / " + appearOpts.Count, 12, GlassHint, TextAnchor.MiddleLeft);
                // wardrobe button accent
                var wb = new Rect(row.xMax - 118f, prev.y, 106f, 26f);
                RoundRect(wb, new Color(CharSec.r, CharSec.g, CharSec.b, wb.Contains(mouse) ? 0.38f : 0.2f), 10f);
                TextFit(wb, "Coleção (" + WardCount(slot) + ")", 12, Color.white, TextAnchor.MiddleCenter, 1);
                // Each handled click returns at once, so the rest of the column is not drawn on
                // that pass.
                if (GUI.Button(wb, GUIContent.none, GUIStyle.none))
                {
                    SyncWardrobe(); wardPick = slot; wardScroll = Vector2.zero;
                    Sfx.Play(Snd.Click, 0.4f, 1.2f); return null;
                }
                if (GUI.Button(prev, GUIContent.none, GUIStyle.none))
                {
                    // Adding Count before subtracting keeps the index non-negative. For example,
                    // cur 0 with five options wraps to 4.
                    SetAppear(slot, appearOpts[(cur + appearOpts.Count - 1) % appearOpts.Count]);
                    return null;
                }
                if (GUI.Button(next, GUIContent.none, GUIStyle.none))
                {
                    SetAppear(slot, appearOpts[(cur + 1) % appearOpts.Count]);
                    return null;
                }
                // Only pass gear or a wardrobe look is offered as a preview on hover, and a later
                // row's hover replaces an earlier one.
                if (inRow && w != null && (StyleSets.IsPass(w) || a.StartsWith("w:"))) hover = w;
            }

            // Show worn: separate action
            float vy = colL.y + TrSpeed + 540f + 2f;
            var tg = new Rect(colL.x, vy, colL.width, 40f);
            if (Gui.Button(tg, Save.showEquip ? "Armadura equipada: VISÍVEL" : "Armadura equipada: ESCONDIDA", PanelLight, 15, !Save.showEquip))
            {
                // Flipping visibility goes through the full reset, which cleans the looks,
                // rebuilds the character and saves.
                Save.showEquip = !Save.showEquip;
                ResetCharacterVisual();
            }

            // Sets roster
            var sets = new Rect(colL.x, tg.yMax + 10f, colL.width, colL.yMax - tg.yMax - 10f);
            RoundRect(sets, new Color(0f, 0f, 0f, 0.22f), 14f);
            float sy = sets.y + 10f;
            Text(new Rect(sets.x + 14f, sy, sets.width - 28f, 20f), "CONJUNTOS DE APARÊNCIA", 13, CharSec, TextAnchor.UpperLeft, 1);
            sy += 24f;
            foreach (var def in StyleSets.All)
            {
                int cc = StyleSets.OwnedCount(Save, def.id);
                TextFit(new Rect(sets.x + 14f, sy, sets.width - 90f, 20f), def.name + (def.premium ? "  ·  loja do jogador" : ""), 14, cc > 0 ? def.color : GlassHint, TextAnchor.UpperLeft);
                Text(new Rect(sets.xMax - 74f, sy, 60f, 20f), cc + " / 4", 14, cc >= 4 ? new Color(0.5f, 1f, 0.6f) : GlassSub, TextAnchor.UpperRight);
                sy += 22f;
                // The roster stops once the next line would come within 22 pixels of the box
                // bottom, and the footer line is drawn only if room remains.
                if (sy > sets.yMax - 22f) break;
            }
            if (sy < sets.yMax - 22f)
                TextFit(new Rect(sets.x + 14f, sy + 2f, sets.width - 28f, 20f), "Peças novas no Passe de Temporada (F1)", 12, GlassHint, TextAnchor.UpperLeft);

            return hover;
        }

        private int WardCount(int slot)
        {
            if (Save.wardrobe == null) return 0;
            int n = 0;
            foreach (var w in Save.wardrobe)
                if (slot == 4 ? (w.type == 0 && w.wt == Save.weapon) : Wardrobe.SlotOf(w.type) == slot) n++;
            return n;
        }
    }
}
