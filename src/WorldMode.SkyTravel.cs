/*
 * Builds and runs the sky city that sits on top of the world tree. BuildSkyPeople fills it at
 * setup time with NPCs, work stations, walking and seated citizens, training dummies and the PvP
 * arena portal, and BuildSkyMinimap renders its map once. GoSky moves the player between the sky
 * and the ground, toggling the shared inSky flag and the skyRoot hierarchy. UpdateSky reads that
 * flag every frame: it enforces the barrier, fades canopies, spawns ambient particles and tracks
 * which tavern the player is in. Comets are pooled and reused; SpawnComet only arms them, and
 * UpdateComets moves them and switches them off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // Himmelstor: a cidade sobre a árvore do mundo — NPCs, minimapa, viagem, barreira e efeitos do céu.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Populates the sky city in a fixed order. Quest and guild content come first, then named
        /// NPCs, stations, tavern staff, citizens, seats, dummies and finally the arena portal.
        /// Every interactive element is appended to the shared interactables list.
        /// </summary>
        void BuildSkyPeople(TavernInfo tw, TavernInfo ts)
        {
            BuildMainQuestSky();
            BuildGuildHall();

            MakeNpc("Estilista Aurora", "Boutique e guarda-roupa", new Vector3(42f, 170f, -20.6f), new CharacterLook {
                gender = 1, hairStyle = 11, eyeStyle = 3, outfitStyle = 8,
                hairO = C(""), skinO = C("ffe0c7"), eyeO = C(""), outfitO = C("f8f4ec"), accentO = C(""), accessory = 8 }, OpenBoutique);
            // The mirror is a separate interactable beside the stylist, so the wardrobe opens
            // without talking to the NPC.
            interactables.Add(new Interactable { pos = new Vector3(39f, 170f, -25.5f), radius = 2.2f,
                prompt = "Olhar no espelho (mudar o visual)", use = OpenWardrobe });

            MakeNpc("Guia Nívea", "Dicas do reino", new Vector3(7f, 170f, -13f), new CharacterLook {
                gender = 1, eyeStyle = 2, outfitStyle = 8, hairStyle = 1,
                hairO = C("f2d16b"), skinO = C("ffe0c7"), eyeO = C(""), outfitO = C("f8f4ec"), accentO = C("d9b75a"), accessory = 4 }, OpenGuideDialog);

            MakeNpc("Ferreira Hana", "Mestra Ferreira", new Vector3(67.8f, 170f, -15.4f), new CharacterLook {
                gender = 1, eyeStyle = 1, outfitStyle = 4, hairStyle = 2,
                hairO = C("d9433f"), skinO = C("dca27a"), eyeO = C(""), outfitO = C(""), accentO = C(""), accessory = 1 }, OpenSmithDialog);

            MakeNpc("Alquimista Lira", "Runas e alquimia", new Vector3(84f, 170f, 13.4f), new CharacterLook {
                gender = 1, eyeStyle = 4, outfitStyle = 3, hairStyle = 7,
                hairO = C(""), skinO = C("ffe0c7"), eyeO = C(""), outfitO = C(""), accentO = C(""), accessory = 4 }, OpenAlchemyDialog);

            // Bigornas do ferreiro e mesas rúnicas
            foreach (Vector3 anvil in AnvilPositions)
            {
                // Each closure captures its own copy of the position, which it uses both as the
                // station spot and to compute the standing offset.
                Vector3 at = anvil;
                interactables.Add(new Interactable { pos = at, radius = 1.9f, prompt = "Bigorna: forjar armas e armaduras",
                    use = () => StartStation(0, at, at + new Vector3(0f, 0f, 1.35f)) });
            }
            foreach (Vector3 table in RuneTablePositions)
            {
                Vector3 at = table;
                // Station type 1 puts the standing point 1.45 units behind the table on z, while
                // anvils, type 0, use 1.35 units in front.
                interactables.Add(new Interactable { pos = at, radius = 2.3f, prompt = "Mesa rúnica: gravar runas",
                    use = () => StartStation(1, at, at + new Vector3(0f, 0f, -1.45f)) });
            }

            MakeNpc("Mercador Pip", "Poções", new Vector3(55f, 170f, 10.4f), new CharacterLook {
                hairStyle = 4,
                hairO = C(""), skinO = C(""), eyeO = C(""), outfitO = C(""), accentO = C("f0c040"), accessory = 4 }, OpenShopDialog);
            BuildHatShopNpc();
            MakeNpc("Sábio Oru", "Habilidades", new Vector3(-24.5f, 170f, -40f), new CharacterLook {
                outfitStyle = 3, eyeStyle = 5, hairStyle = 1,
                hairO = C(""), skinO = C("ffe0c7"), eyeO = C(""), outfitO = C(""), accentO = C("63e6ff"), accessory = 6 }, OpenSageDialog);

            // Taverneiros e bardos
            for (int i = 0; i < tavernSpots.Count; i++)
            {
                // Index i pairs tavernSpots[i], taverns[i] and tavernYaw[i], so the three lists
                // must line up and taverns must hold at least as many entries as tavernSpots. The
                // spot's key places the keeper and its value places the bard.
                KeyValuePair<Vector3, Vector3> spot = tavernSpots[i];
                TavernInfo info = taverns[i];
                bool first = i == 0;
                // Only index 0 gets the first name and look; every later tavern reuses the second
                // set, while gender takes the raw index.
                Npc keeper = MakeNpc(first ? "Bram, o Taverneiro" : "Senna, a Taverneira", "Comida e bebida", spot.Key, new CharacterLook {
                    gender = i, outfitStyle = first ? 4 : 5, hairStyle = first ? 4 : 2,
                    hairO = C(first ? "8b5a35" : "f2d16b"), skinO = C(first ? "dca27a" : "ffe0c7"), eyeO = C(""),
                    outfitO = C(first ? "6b4a2f" : "3d6fb5"), accentO = C("f8f4ec"), accessory = 0 }, () => OpenTavernDialog(info));
                // The keeper is turned to the tavern's yaw and locked there, so it keeps facing
                // the counter instead of turning.
                keeper.model.root.rotation = Quaternion.Euler(0f, tavernYaw[i], 0f);
                keeper.fixedFacing = true;
                // Changes the radius of whatever interactable was appended last. This relies on
                // nothing being added between the keeper's creation and this line, and gives the
                // keeper a wider 4.2 reach across the counter.
                interactables[interactables.Count - 1].radius = 4.2f;

                Npc bard = MakeNpc(first ? "Bardo Fennel" : "Bardo Liora", "Música", spot.Value, new CharacterLook {
                    gender = i, eyeStyle = 9, outfitStyle = 2, hairStyle = first ? 12 : 6,
                    hairO = C(first ? "ff9a3c" : "c8d8f0"), skinO = C(""), eyeO = C(""), outfitO = C(""), accentO = C("d9b75a"), accessory = 2 }, () => OpenBardDialog(info));
                bard.bard = true;
                // Attaches an extra cube to the bard's left hand, placed relative to that hand.
                VoxelFactory.Cube(bard.model.handL, new Vector3(0.15f, -0.2f, 0.25f), new Vector3(0.35f, 0.5f, 0.12f), C("a87a50"), false, false, true, "v");
            }

            // Cidadãos que passeiam pela malha de navegação
            for (int n = 0; n < 18; n++)
            {
                // Each of the 18 walkers starts on a random nav node and gets the shared node and
                // edge lists. cur is set to the start index so that pathing begins from the node
                // it stands on.
                int node = srng.Next(navNodes.Count);
                Citizen walker = SpawnCitizen(navNodes[node], 0f, false, false, CitizenLines);
                walker.nodes = navNodes;
                walker.edges = navEdges;
                walker.cur = node;
            }

            // Cidadãos sentados (mais cheio nas tavernas e nas arquibancadas)
            int seated = 0;
            foreach (Seat seat in seats)
            {
                // A seat counts as inside a tavern when its x/z point falls in any tavern area.
                // The last match wins, but only the boolean is used.
                bool inTavern = false;
                foreach (TavernInfo t in taverns)
                    if (t.area.Contains(new Vector2(seat.pos.x, seat.pos.z))) inTavern = true;
                // Seats above height 172 are never filled with citizens, although they still get a
                // player interactable below.
                if (seat.pos.y > 172f) continue;
                // Fill chance is 0.4 in taverns, 0.3 for seats whose label contains "arquibancada"
                // and 0.18 elsewhere. The cap check runs after the roll: once seated reaches 27,
                // every later seat is skipped, so at most 27 citizens sit.
                double chance = inTavern ? 0.4 : seat.label.Contains("arquibancada") ? 0.3 : 0.18;
                if (srng.NextDouble() > chance || seated > 26) continue;
                seat.taken = true;
                // Tavern patrons get the patron lines, and 70% of them take the extra flag passed
                // as the fourth argument. sitHeight is copied from the seat so the citizen sits at
                // the right level.
                SpawnCitizen(seat.pos, seat.yaw, true, inTavern && srng.NextDouble() < 0.7, inTavern ? PatronLines : CitizenLines).sitHeight = seat.height;
                seated++;
            }
            foreach (Seat seat in seats)
            {
                Seat s = seat;
                // Every seat gets an interactable. It is offered only while the seat is free, a
                // player exists and is not already sitting, and the player is within 2.2 units
                // vertically, so seats on other floors stay hidden.
                interactables.Add(new Interactable { pos = s.pos, radius = 1.4f, prompt = s.label,
                    use = () => SitDown(s),
                    available = () => !s.taken && player != null && !player.sitting
                        && Mathf.Abs(player.transform.position.y - s.pos.y) < 2.2f });
            }

            // Bonecos de treino
            MonsterDef dummyDef = MonsterDefs.Get(MonsterDefs.DummyId);
            foreach (Vector3 p in new[] {
                new Vector3(-48f, 170f, 46f), new Vector3(-44f, 170f, 54f),
                new Vector3(-40f, 170f, 46f), new Vector3(-48f, 170f, 54f) })
            {
                // Dummies are parented to skyRoot, so they are hidden together with the city. They
                // are placed 0.1 above the given point.
                GameObject go = new GameObject("Boneco");
                go.transform.SetParent(skyRoot, true);
                go.transform.position = p + Vector3.up * 0.1f;
                Fighter dummy = go.AddComponent<Fighter>();
                // InitMonster runs first; maxHp is then overridden to 5000 and hp refilled.
                // Reversing these steps would let the monster definition's values stand.
                dummy.InitMonster(dummyDef, 1, new DummyBrain());
                dummy.maxHp = 5000f;
                dummy.hp = dummy.maxHp;
                dummy.facing = Vector3.right;
                // Registering the dummies in fighters lets them be targeted like other fighters.
                fighters.Add(dummy);
            }

            BuildArenaPortal(new Vector3(-14f, 170f, 43f));
        }

        void BuildArenaPortal(Vector3 pp)
        {
            // The effect pivot sits 2.75 above the base and is stretched 12% vertically.
            Transform pivot = VoxelFactory.Pivot(skyRoot, pp + new Vector3(0f, 2.75f, 0f), "ArenaPortal");
            pivot.localScale = new Vector3(1f, 1.12f, 1f);
            pivot.gameObject.AddComponent<RaidPortalFx>().Build(Gui.Electric, 0.6f, VoxelFactory.Hex("b46bff"), false);
            SB(pp.x, 0f, pp.z, 5f, 0.25f, 2f, C("d9b75a"), false, false);
            // portalPos keeps the base point of the arena portal.
            portalPos = pp;
            interactables.Add(new Interactable { pos = pp, radius = 3.5f,
                prompt = "Arena PvP (filas ranqueadas 1x1, 2x2 e 4x4)", use = OpenArenaPvpMenu });
            BuildArenaPvpPortalDeco(pp);
        }

        // Minimapa pré-renderizado uma vez (768x768, 1 pixel por unidade, centro na origem)
        void BuildSkyMinimap()
        {
            // Pixel (mx, mz) maps to world (mx - 384, mz - 384), one unit per pixel. A 768 texture
            // therefore covers x and z from -384 to 383.
            const int size = 768, half = 384;
            skyMinimap = new Texture2D(size, size, TextureFormat.RGBA32, false) {
                filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            Color32[] px = new Color32[size * size];

            // Paints every box whose vertical range overlaps 170.2–179, the city level, as a
            // filled rectangle. The cells run from floor(min) to ceil(max) exclusive: a box from x
            // -2.3 to 1.2 fills x -3..1, which is pixels 381..385. Cells outside the texture are
            // dropped.
            void Paint(List<WorldGen.Box> list)
            {
                foreach (WorldGen.Box box in list)
                {
                    if (box.min.y > 179f || box.max.y < 170.2f) continue;
                    for (int z = Mathf.FloorToInt(box.min.z); z < Mathf.CeilToInt(box.max.z); z++)
                        for (int x = Mathf.FloorToInt(box.min.x); x < Mathf.CeilToInt(box.max.x); x++)
                        {
                            int mx = x + half, mz = z + half;
                            if (mx >= 0 && mz >= 0 && mx < size && mz < size)
                                px[mz * size + mx] = (Color)box.col * 0.85f;
                        }
                }
            }

            // The background is drawn first: pixel centres inside a disc of squared radius 139129
            // (radius 373) get the floor colour, and the rest get the fixed sky colour.
            Color32 sky = new Color32(150, 180, 230, 255);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float wx = x - half + 0.5f, wz = y - half + 0.5f;
                    px[y * size + x] = wx * wx + wz * wz < 139129f ? (Color32)SkyFloorColor(wx, wz) : sky;
                }
            // Decoration is painted after the base boxes, so where the two overlap the decoration
            // colour wins.
            Paint(skyBoxes);
            Paint(skyDeco);
            skyMinimap.SetPixels32(px);
            // Apply uploads the pixel array; without it the texture keeps its blank contents.
            skyMinimap.Apply();
        }

        public void GoSky(bool up)
        {
            GoSky(up, false);
        }

        /// <summary>
        /// Order matters here. The player stands up and the warp-out effect plays at the old spot
        /// before inSky changes and the city is shown or hidden. The warp-in effect plays only
        /// after the teleport.
        /// </summary>
        public void GoSky(bool up, bool atPortal)
        {
            dialog = null;
            if (player == null) return;
            StandUp(false);
            WarpOut(player.transform.position, Gui.Electric);
            inSky = up;
            SetSkyVisible(up);
            // Going up lands at SkySpawn, or just above SkyDescend when atPortal is set. Going
            // down lands on the ground height at (0.5, -6).
            Vector3 dest = up
                ? (atPortal ? SkyDescend + new Vector3(0.5f, 0.55f, 0.5f) : SkySpawn)
                : new Vector3(0.5f, gen.Ground(0.5f, -6f), -6f);
            player.Teleport(dest + Vector3.up * 0.2f);
            player.facing = up ? Vector3.forward : Vector3.back;
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            WarpIn(dest, Gui.Electric);
            Sfx.Play(Snd.Portal, 1f, 1f, 0.03f);
            // Only the trip up clears the ground monsters.
            if (up) DespawnAllMonsters();
            // curZone is cleared first, so UpdateZone re-evaluates the zone from nothing at the
            // new position.
            curZone = Zone.None;
            UpdateZone(dest);
            Fx.Banner(up ? "HIMMELSTOR" : "DRAZYG",
                up ? "a cidade sobre a árvore do mundo  -  zona segura" : "a grande árvore  -  zona segura",
                Gui.Accent, 2.6f);
            visTimer = 0f;
        }

        void DespawnAllMonsters()
        {
            // For every spawn spot, destroys its live monsters and removes them from fighters;
            // null entries are skipped. The spot is then marked inactive with respawnAt set to
            // now.
            foreach (SpawnSpot spot in gen.spawns)
            {
                foreach (Fighter f in spot.alive)
                {
                    if (f == null) continue;
                    fighters.Remove(f);
                    Destroy(f.gameObject);
                }
                spot.alive.Clear();
                spot.active = false;
                spot.respawnAt = Time.time;
            }
            boss = null;
        }

        // Copas entre a câmera e o herói passam a projetar só sombra
        void UpdateCanopyFade(Vector3 pp)
        {
            // Casts a ray from the camera to a point 1.2 units above the hero. A canopy switches
            // to shadows-only when its bounds, grown by 0.3 on each side, are hit before the ray
            // reaches the hero. Canopies behind the hero stay fully drawn.
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 eye = cam.transform.position;
            Vector3 toHero = pp + Vector3.up * 1.2f - eye;
            float dist = toHero.magnitude;
            if (dist < 0.01f) return;
            Ray ray = new Ray(eye, toHero / dist);
            foreach (MeshRenderer canopy in canopies)
            {
                if (canopy == null) continue;
                Bounds b = canopy.bounds;
                b.Expand(0.6f);
                ShadowCastingMode mode = b.IntersectRay(ray, out float hit) && hit < dist
                    ? ShadowCastingMode.ShadowsOnly : ShadowCastingMode.On;
                // The mode is written only when it changes, so unchanged renderers are left
                // untouched each frame.
                if (canopy.shadowCastingMode != mode) canopy.shadowCastingMode = mode;
            }
        }

        void SkyBarrier(Vector3 pp)
        {
            if (player == null) return;
            Vector2 flat = new Vector2(pp.x, pp.z);
            float dist = flat.magnitude;
            // barrierFx counts down every frame and throttles the hit effect to one burst per 0.4
            // seconds while the player keeps pushing.
            barrierFx -= Time.deltaTime;
            // Past 370.4 units from the centre on x/z, the player is pulled straight back to 370.3
            // along the same direction, never below height 170. For example, (400, y, 0) becomes
            // (370.3, y, 0).
            if (dist > 370.4f)
            {
                Vector2 back = flat / dist * 370.3f;
                float y = Mathf.Max(pp.y, 170f);
                player.StopDash();
                player.Teleport(new Vector3(back.x, y, back.y));
                if (barrierFx <= 0f)
                {
                    barrierFx = 0.4f;
                    using (NetSync.Local())
                    {
                        // The effect is placed on the direction of the player, but at distance
                        // SkyRadius and height 171.2.
                        Vector3 hit = new Vector3(flat.x / dist * SkyRadius, 171.2f, flat.y / dist * SkyRadius);
                        Fx.Burst(hit, C(""), 14, 3f, 0.12f, 0.5f, -1f, 0.6f, null);
                        Fx.Ring(hit, 0.3f, C("8fe8ff"), 16, 3f, 0.4f, 0.12f, 0.35f);
                    }
                }
            }
            // Falling below 158 counts as dropping off the city and returns the player to
            // SkySpawn.
            if (pp.y < 158f)
            {
                player.StopDash();
                player.Teleport(SkySpawn + Vector3.up * 0.3f);
            }
        }

        void UpdateSky(Vector3 pp)
        {
            // The sky state is abandoned when the generator is missing, the realm is not 0 or the
            // city root is gone. The player is moved to RealmSpawn in realm 1 and otherwise to a
            // safe spot under the current x/z. With no generator, the player is not moved.
            if (inSky && (gen == null || gen.realm != 0 || skyRoot == null))
            {
                inSky = false;
                SetSkyVisible(false);
                if (player != null && gen != null)
                {
                    player.StopDash();
                    Vector3 dest = gen.realm == 1 ? RealmSpawn() : SafeSpot(new Vector3(pp.x, 0f, pp.z));
                    player.Teleport(dest);
                    CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
                }
                return;
            }
            if (!inSky)
            {
                // Outside the sky, any open tavern is left, except elfTavern.
                if (curTavern != null && curTavern != elfTavern) LeaveTavern();
                return;
            }

            SkyBarrier(pp);
            UpdateCanopyFade(pp);
            UpdateCathedralFx(pp);
            UpdateTowerFx(pp);
            UpdateMemorialFx(pp);
            UpdateSkyDecor();

            // Poeira dourada e flocos no ar
            celestialT -= Time.deltaTime;
            // Every 0.07 seconds, one golden mote appears within 24 units of the player at 0.4–7
            // height. An 18% chance adds a falling flake from 9 units up.
            if (celestialT <= 0f)
            {
                celestialT = 0.07f;
                using (NetSync.Local())
                {
                    Vector2 o = Random.insideUnitCircle * 24f;
                    Fx.Mote(pp + new Vector3(o.x, Random.Range(0.4f, 7f), o.y),
                        new Vector3(Random.Range(-0.25f, 0.25f), Random.Range(0.1f, 0.4f), Random.Range(-0.25f, 0.25f)),
                        C(""), new Color(1f, 0.9f, 0.6f, 0f), 0.06f, 3.2f, -0.03f);
                    if (Random.value < 0.18f)
                    {
                        Vector2 s = Random.insideUnitCircle * 18f;
                        Fx.Mote(pp + new Vector3(s.x, 9f, s.y),
                            new Vector3(Random.Range(-0.4f, 0.4f), -0.6f, Random.Range(-0.4f, 0.4f)),
                            Color.white, new Color(0.9f, 0.95f, 1f, 0f), 0.11f, 6f, 0.02f);
                    }
                }
            }

            UpdateDescentFx(pp);

            // Faíscas do cristal da fonte
            fountainTimer -= Time.deltaTime;
            // Crystal sparks are checked every 0.05 seconds, only within 70 units (4900 squared)
            // of fountainTop, and appear 30% of the time.
            if (fountainTimer <= 0f && (pp - fountainTop).sqrMagnitude < 4900f)
            {
                fountainTimer = 0.05f;
                using (NetSync.Local())
                {
                    if (skyCrystal != null && Random.value < 0.3f)
                        Fx.Mote(skyCrystal.position + Random.insideUnitSphere * 3f, Vector3.up * 0.6f,
                            C(""), C("63e6ff"), 0.12f, 1.6f, -0.3f);
                }
            }

            // Entrada e saída de tavernas
            TavernInfo here = null;
            // If areas overlap, the last tavern in the list containing the player wins.
            foreach (TavernInfo t in taverns)
                if (t.area.Contains(new Vector2(pp.x, pp.z))) here = t;
            // On a change the old place is left first, which restores its roof, and the new one
            // then hides its roof. Music and banner are used only for places flagged as taverns.
            if (here != curTavern)
            {
                if (curTavern != null) LeaveTavern();
                if (here != null)
                {
                    curTavern = here;
                    if (here.roof != null) here.roof.SetActive(false);
                    if (here.tavern)
                    {
                        Sfx.PlayMusic(Music.Tavern);
                        Fx.Banner(here.name.ToUpperInvariant(), "sente-se, peça algo no balcão e aproveite a música", Gui.Accent, 2.2f);
                    }
                }
            }
            UpdateTavernFloors(pp);
            // While inside, a fire mote rises from firePos on about a quarter of frames, so the
            // rate depends on the frame rate.
            if (curTavern != null && Random.value < 0.25f)
            {
                using (NetSync.Local())
                    Fx.Mote(curTavern.firePos + new Vector3(Random.Range(-0.3f, 0.3f), 0f, Random.Range(-0.6f, 0.6f)),
                        Vector3.up * 1.4f, C(""), C(""), 0.12f, 0.9f, -0.5f);
            }
        }

        void SetSkyVisible(bool on)
        {
            if (skyRoot != null && skyRoot.gameObject.activeSelf != on)
                skyRoot.gameObject.SetActive(on);
        }

        void LeaveTavern()
        {
            if (curTavern == null) return;
            if (curTavern.roof != null) curTavern.roof.SetActive(true);
            // The flag is read before curTavern is cleared, and RefreshMusic runs only afterwards,
            // so the music is picked with the player already outside.
            bool wasTavern = curTavern.tavern;
            curTavern = null;
            if (wasTavern) RefreshMusic();
        }

        // Cometas no céu noturno
        void UpdateComets()
        {
            Camera cam = Camera.main;
            Background bg = Background.I;
            if (cam == null || bg == null) return;
            float dt = Time.deltaTime;
            Vector3 eye = cam.transform.position;
            // New comets are scheduled only at night above 0.6 and outside dungeons and diving.
            // The spawn interval is 10–32 seconds. Comets already flying keep moving regardless.
            if (bg.Night > 0.6f && !inDungeon && !diving)
            {
                cometTimer -= dt;
                if (cometTimer <= 0f)
                {
                    cometTimer = Random.Range(10f, 32f);
                    SpawnComet();
                }
            }
            foreach (Comet cm in comets)
            {
                if (cm.root == null || !cm.root.gameObject.activeSelf) continue;
                // t runs from 0 to 1 over dur seconds; at 1 the comet is deactivated and becomes
                // free for reuse.
                cm.t += dt / cm.dur;
                if (cm.t >= 1f)
                {
                    cm.root.gameObject.SetActive(false);
                    continue;
                }
                // The head moves along the sky sphere 360 units around the camera, so it follows
                // the camera instead of sitting at a fixed world point.
                Vector3 dir = Vector3.Slerp(cm.a, cm.b, cm.t);
                Vector3 headPos = eye + dir * 360f;
                // hist keeps one direction per frame, newest first.
                for (int j = cm.hist.Length - 1; j > 0; j--) cm.hist[j] = cm.hist[j - 1];
                cm.hist[0] = dir;
                // alpha follows sin(πt): 0 at both ends, 1 at t = 0.5.
                float alpha = Mathf.Sin(cm.t * Mathf.PI);
                cm.head.transform.position = headPos;
                cm.head.transform.rotation = Quaternion.LookRotation(headPos - eye);
                cm.head.color = new Color(cm.c.r, cm.c.g, cm.c.b, alpha);
                for (int k = 0; k < cm.tail.Length; k++)
                {
                    // Tail sprite k samples history entry (k+1)*2, capped at the last entry, which
                    // gives 2, 4, … 28 for 14 sprites. Its fade goes from 1 for k = 0 (scale 6,
                    // alpha 0.7·alpha) down to 1/14 for k = 13 (scale ≈1.36).
                    Vector3 p = eye + cm.hist[Mathf.Min(cm.hist.Length - 1, (k + 1) * 2)] * 360f;
                    SpriteRenderer sr = cm.tail[k];
                    sr.transform.position = p;
                    sr.transform.rotation = Quaternion.LookRotation(p - eye);
                    float fade = 1f - (float)k / cm.tail.Length;
                    sr.transform.localScale = Vector3.one * (5f * fade + 1f);
                    sr.color = new Color(cm.c.r, cm.c.g, cm.c.b, alpha * fade * 0.7f);
                }
            }
        }

        void SpawnComet()
        {
            Material mat = PoolMat();
            if (mat == null) return;
            Comet cm = null;

            // Builds one halo sprite under cm.root. It captures cm, so it may only be called after
            // cm.root is assigned.
            SpriteRenderer Mk(string label, float scale)
            {
                GameObject go = new GameObject(label);
                go.transform.SetParent(cm.root, false);
                go.transform.localScale = Vector3.one * scale;
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = HaloSprite();
                sr.sharedMaterial = mat;
                return sr;
            }

            // Inactive comets are reused before new ones are built, which keeps the pool only as
            // large as the most comets active at once.
            foreach (Comet c in comets)
            {
                if (c.root != null && !c.root.gameObject.activeSelf)
                {
                    cm = c;
                    break;
                }
            }
            if (cm == null)
            {
                // New comets go under root rather than skyRoot, so they are not hidden along with
                // the city.
                cm = new Comet { tail = new SpriteRenderer[14], hist = new Vector3[30] };
                cm.root = new GameObject("Cometa").transform;
                cm.root.SetParent(root, false);
                cm.head = Mk("Cabeca", 7f);
                for (int i = 0; i < cm.tail.Length; i++) cm.tail[i] = Mk("Cauda", 4f);
                comets.Add(cm);
            }

            // The start lies 28–70 degrees above the horizon. The end turns 25–55 degrees left or
            // right and drops 10–25 degrees. The pitch is negated because a positive Euler x
            // rotation tilts forward downward.
            float yawFrom = Random.Range(0f, 360f);
            float pitchFrom = Random.Range(28f, 70f);
            float yawTo = yawFrom + Random.Range(25f, 55f) * (Random.value < 0.5f ? 1f : -1f);
            float pitchTo = pitchFrom - Random.Range(10f, 25f);
            cm.a = Quaternion.Euler(-pitchFrom, yawFrom, 0f) * Vector3.forward;
            cm.b = Quaternion.Euler(-pitchTo, yawTo, 0f) * Vector3.forward;
            // The history is filled with the start direction, so a reused comet's tail begins
            // collapsed on the head instead of on its old path.
            for (int j = 0; j < cm.hist.Length; j++) cm.hist[j] = cm.a;
            cm.t = 0f;
            cm.dur = Random.Range(2.2f, 4f);
            string[] tints = { "e0f4ff", "bff6ff", "ffe6b0", "d8c0ff", "c0ffe0" };
            cm.c = C(tints[Random.Range(0, tints.Length)]);
            cm.root.gameObject.SetActive(true);
        }
    }
}
