/*
 * Draws ore-vein and lumber-tree icons on the full map and the HUD minimap, moves the player
 * between realm 0 and realm 1, and runs realm 1's faction layer. Travel happens in two steps:
 * RequestRealm, the mist edge or the mist interactable only store pendingRealm, and DoRealmTravel
 * later reads it, saves, tears the world down and starts the Load coroutine. In realm 1,
 * BuildFactionLife fills soldierSlots, UpdateFactions spawns and despawns one soldier per slot
 * based on distance to the player, and OnSoldierDeath pays honor, gold and XP when the player made
 * the kill. Save carries realm, faction, honor and boat pose across these reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Runs for every IMGUI event but paints icons only on Repaint, while hover tips are
        /// appended on each call when zoomed in far enough. Ores and trees go through the same
        /// steps: spatial query around the view centre, index bounds check, filter by material,
        /// view and exploration checks, projection to screen, then a cap of 160 drawn icons.
        /// </summary>
        private void DrawMapVeins(Rect r, float x0, float z0, float vw, float vh)
        {
            // No resources are drawn at all while mapMpp is above 12; smaller mapMpp gives larger
            // icons (next line).
            if (gen == null || exploreBits == null || mapMpp > 12f) return;
            bool oreOn = MapFilter.On(MapFilter.F.Ores), treeOn = MapFilter.On(MapFilter.F.Trees);
            if (!oreOn && !treeOn) return;

            bool paint = Event.current.type == EventType.Repaint;
            // Icon size steps with zoom: mapMpp 1 gives 26 px, 3 gives 20, 6 gives 15 and 10 gives
            // 12.
            float sz = mapMpp < 1.5f ? 26f : mapMpp < 4f ? 20f : mapMpp < 8f ? 15f : 12f;
            bool tips = mapMpp < 6f;
            Vector3 cen = new Vector3(x0 + vw / 2f, 0, z0 + vh / 2f);
            // 0.75 of the larger view side reaches past the corners of a square view: a 400×400
            // view gives reach 300, while its corners lie about 283 from the centre.
            float reach = Mathf.Max(vw, vh) * 0.75f;

            // 1) Afloramentos de minério do mapa procedural
            {
                int drawn = 0;
                // The candidate list is reused between calls and holds indices into gen.veins, so
                // each index is bounds-checked before use.
                gen.VeinsNear(cen, reach, veinMapTmp);
                foreach (int vi in veinMapTmp)
                {
                    // The cap counts icons actually drawn, not candidates looked at, so rejected
                    // candidates do not use it up.
                    if (drawn >= 160) break;
                    if (vi < 0 || vi >= gen.veins.Count) continue;
                    Vein v = gen.veins[vi];
                    if (!MapFilter.Ore(v.mat)) continue;
                    if (!InMapView(v.pos, x0, z0, vw, vh) || !Explored(v.pos)) continue;
                    // A depleted vein is still drawn, dimmed through the !ready flag, and its tip
                    // gives the regrowth text instead of the mining prompt.
                    bool ready = VeinReady(vi);
                    Vector2 s2 = MapToScreen(r, x0, z0, vw, vh, v.pos);
                    // The world-space view test is followed by a screen-space test, so icons whose
                    // centre would fall outside the map rect are dropped.
                    if (!r.Contains(s2)) continue;

                    drawn++;
                    if (paint)
                        ResIcons.DrawHi(s2, ResIcons.Ore(v.mat), sz, !ready, Materials.Colors[v.mat]);
                    if (tips)
                        mapTips.Add(new MapTip { pos = s2, rad = sz/2f+3f, title = Materials.Names[v.mat],
                                                 sub = (ready ? "Veio de minério  \u00b7  aperte F perto para minerar" : "Veio esgotado  \u00b7  volta a crescer em alguns minutos"),
                                                 col = Materials.Colors[v.mat] });
                }
            }

            // 2) Árvores de lenha de gameplay (árvores do bioma não aparecem no mapa)
            if (mapMpp > 8f || !treeOn) return;
            {
                // Trees need mapMpp of 8 or less, a tighter limit than ores have, and they get
                // their own count toward the 160 cap.
                int drawn = 0;
                gen.LumberNear(cen, reach, lumberMapTmp);
                foreach (int ti in lumberMapTmp)
                {
                    if (drawn >= 160) break;
                    if (ti < 0 || ti >= gen.lumberTrees.Count) continue;
                    LumberTree tr = gen.lumberTrees[ti];
                    if (!MapFilter.Wood(tr.mat)) continue;
                    if (!InMapView(tr.pos, x0, z0, vw, vh) || !Explored(tr.pos)) continue;
                    bool ready = TreeReady(ti);
                    Vector2 s2 = MapToScreen(r, x0, z0, vw, vh, tr.pos);
                    if (!r.Contains(s2)) continue;

                    // Tree icons are drawn 5% larger than ore icons, but the tip hit radius still
                    // uses the unscaled size.
                    float sz2 = sz * 1.05f;
                    drawn++;
                    if (paint)
                        ResIcons.DrawHi(s2, ResIcons.Wood(tr.mat), sz2, !ready, ResIcons.LeafCol(tr.mat));
                    if (tips)
                        mapTips.Add(new MapTip { pos = s2, rad = sz/2f+3f, title = Materials.Names[tr.mat],
                                                 sub = (ready ? "Árvore de lenha  \u00b7  aperte F perto para cortar" : "Árvore cortada  \u00b7  volta a crescer em alguns minutos"),
                                                 col = Materials.Colors[tr.mat] });
                }
            }
        }

        // Ícones de recurso NO minimapa retangular do HUD (tamanho fixo, não muda com zoom)
        private void DrawMiniResources(Rect r, float x0, float z0, Vector3 pp, float radius, float size)
        {
            // Only paints, and only on Repaint; no tips are added here and the icon size is fixed
            // by the caller rather than by zoom.
            if (gen == null || exploreBits == null ||Event.current.type != EventType.Repaint) return;
            // Afloramentos de minério do mapa
            int drawn = 0; float r2 = radius * radius;
            // The query may return points outside the circle, so each one is tested against the
            // squared radius; radius 80 gives r2 = 6400.
            gen.VeinsNear(pp, radius, veinMapTmp);
            foreach (int vi in veinMapTmp)
            {
                // Each kind is capped at 34 icons so the small minimap stays readable.
                if (drawn >= 34) break;
                if (vi < 0 || vi >= gen.veins.Count) continue;
                Vein v = gen.veins[vi];
                if (!MapFilter.Ore(v.mat)) continue;
                float dx = v.pos.x - pp.x, dz = v.pos.z - pp.z;
                if (dx * dx + dz * dz > r2) continue;
                if (!Explored(v.pos)) continue;
                // MiniAt maps the world position to a minimap point and rejects anything that does
                // not land inside the minimap.
                if (!MiniAt(r, x0, z0, v.pos, out Vector2 at)) continue;
                drawn++;
                bool ready = VeinReady(vi);
                ResIcons.DrawHi(at, ResIcons.Ore(v.mat), size * 1.3f, !ready, Materials.Colors[v.mat]);
            }
            // Árvores de lenha de gameplay
            drawn = 0;
            // The counter is reset, so trees get their own 34 icons regardless of how many ores
            // were drawn.
            gen.LumberNear(pp, radius, lumberMapTmp);
            foreach (int ti in lumberMapTmp)
            {
                if (drawn >= 34) break;
                if (ti < 0 || ti >= gen.lumberTrees.Count) continue;
                LumberTree tr = gen.lumberTrees[ti];
                if (!MapFilter.Wood(tr.mat)) continue;
                float dx = tr.pos.x - pp.x, dz = tr.pos.z - pp.z;
                if (dx * dx + dz * dz > r2) continue;
                if (!Explored(tr.pos)) continue;
                if (!MiniAt(r, x0, z0, tr.pos, out Vector2 at)) continue;
                drawn++;
                ResIcons.DrawHi(at, ResIcons.Wood(tr.mat), size * 1.3f, !TreeReady(ti), ResIcons.LeafCol(tr.mat));
            }
        }

        /// <summary>
        /// Picks the highest index whose threshold the honor reaches, falling back to index 0. With
        /// thresholds {0, 100, 300}, honor 150 gives index 1.
        /// </summary>
        public static string RankOf(int honor) { int r = 0; for (int i = 0; i < RankHonor.Length; i++) if (honor >= RankHonor[i]) r = i; return RankNames[r]; }
        /// <summary>
        /// Team is 20 plus the 1-based faction, only in realm 1; faction 1 gives team 21, the same
        /// number SpawnSoldier gives soldiers of faction index 0, so allies share a team.
        /// </summary>
        private int PlayerTeam => gen != null && gen.realm == 1 && Save.faction > 0 ? 20 + Save.faction : 0;

        // === Viagem entre reinos ===
        private void RequestRealm(int realm, bool bySea)
        {
            // Does nothing when that realm is already saved as current and is also the loaded
            // world.
            if (realm == Save.realm && gen != null && gen.realm == realm) return;
            if (inDungeon) LeaveDungeon(false);
            // The target is clamped to 0 or 1; -1 means no request, and DoRealmTravel resets it to
            // that value.
            pendingRealm = Mathf.Clamp(realm, 0, 1);
            pendingBySea = bySea;
        }

        /// <summary>
        /// Order matters: the boat pose is saved while the boat still exists, the realm is written
        /// into Save before saving, and coroutines are stopped so nothing keeps running against the
        /// old world while it is destroyed.
        /// </summary>
        private void DoRealmTravel()
        {
            int target = pendingRealm; pendingRealm = -1;
            // PlaceBoatAtEntry reads Save.boatX after the reload to choose where the boat arrives.
            if (boat != null) { Save.boatX = boat.position.x; Save.boatZ = boat.position.z; Save.boatYaw = boatYaw; }
            // Arriving by sea needs both a sea request and ownership of the current ship type.
            Save.realm = target; arriveBySea = pendingBySea && OwnsShip(CurShipType);
            StopAllCoroutines();
            // A failing normal teardown falls back to ForceTeardown; saving is attempted either
            // way and Load is always started.
            try { Teardown(); } catch (Exception e) { Debug.LogWarning("Viagem entre reinos (desmontar): " + e); ForceTeardown(); }
            try { WorldSave.Save(); } catch (Exception e) { Debug.LogWarning("Viagem entre reinos (salvar): " + e.Message); }
            StartCoroutine(Load());
        }

        // Desmontagem forçada quando a normal falha: destrói lutadores e a raiz e zera o estado do mundo.
        private void ForceTeardown()
        {
            // Each destroy step has its own try so one failure cannot stop the rest, and every
            // world reference and flag is reset, including pendingRealm.
            try { foreach (var f in fighters) if (f != null) Destroy(f.gameObject); } catch { }
            fighters.Clear(); interactables.Clear(); npcs.Clear(); citizens.Clear();
            try { if (root != null) Destroy(root.gameObject); } catch { }
            try { gen?.Dispose(); } catch { }
            gen = null; player = null; boss = null; boat = null;
            onBoat = inSky = false; dialog = null; running = false; loading = false; pendingRealm = -1;
        }

        /// <summary>
        /// The boat enters realm 1 at the south edge and realm 0 at the north edge, with x derived
        /// from the saved boat x. Realm 1: boatX 2000 units east of KrakenHome.x gives x = 500,
        /// clamped to ±1500. Realm 0: boatX 2000 gives an offset of 1000, clamped to 600 from
        /// KrakenHome.x.
        /// </summary>
        private void PlaceBoatAtEntry()
        {
            if (boat == null) return;
            bool drazygSide = gen.realm == 1;
            float x, z;
            if (drazygSide)
            {
                // chega pela ponta sul
                z = -(WorldGen.Half - 90f);
                x = Mathf.Clamp((Save.boatX - KrakenHome.x) * 0.25f, -1500f, 1500f);
            }
            else
            {
                // chega pela ponta norte
                z = WorldGen.Half - LumberRegrow;
                x = KrakenHome.x + Mathf.Clamp(Save.boatX * 0.5f, -600f, 600f);
            }
            // Se a escolha caiu num trecho raso (quebra-mar), desliza até água funda
            for (int k = 0; k < 40 && !gen.IsDeep(x, z); k++) x += (k % 2 == 0 ? 1f : -1f) * 12f * (k + 1);
            boatYaw = drazygSide ? 0f : TreeGuideArtS;
            // The zigzag before this line moves x by +12, -24, +36 and so on, trying x+12, x-12,
            // x+24, x-24… up to 240 either side over 40 steps; if no deep water is found, the last
            // tried x is kept.
            boat.position = new Vector3(x, 1f - shipSink, z);
            boat.rotation = Quaternion.Euler(0, boatYaw, 0);
            boat.gameObject.SetActive(true);
            boatSpeed = 0; Save.boatX = x; Save.boatZ = z; Save.boatYaw = boatYaw;
            // The 12 s cooldown and the true mistWarned stop CheckRealmEdge from warning or
            // sending the player back right after arrival.
            lastLandPos = boat.position; realmAskCd = Time.time + 12f;
            mistWarned = true; // chegou por aqui: não pergunta na hora
        }

        /// <summary>
        /// Realm 0 only watches northward progress along z; realm 1 uses the larger of |x| and |z|,
        /// so every side of its square counts. Realm 0 warns 900 units from the edge and crosses at
        /// 150; realm 1 warns FallFxR units from the edge and crosses at 70.
        /// </summary>
        private void CheckRealmEdge(Vector3 p)
        {
            // No check while a dialog is open, during the cooldown or while a request is already
            // pending.
            if (dialog != null || Time.time < realmAskCd || pendingRealm >= 0) return;
            float half = WorldGen.Half;
            bool atDrazygSide = gen.realm == 0;
            float edge = Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z));
            float approach = atDrazygSide ? p.z - (half - 900f) : edge - (half - FallFxR);
            // The warning re-arms only after the player goes back 200 units past the warning line,
            // so hovering at the line does not repeat the banner.
            if (approach < 0f) { if (approach < -200f) mistWarned = false; return; }
            // 1) aviso antecipado das brumas
            if (!mistWarned)
            {
                mistWarned = true;
                Fx.Banner(
                    atDrazygSide ? "AS BRUMAS DO NORTE" : "AS BRUMAS",
                    atDrazygSide ? "além da névoa ficam as Terras de Valhar (PvP aberto)  •  dê meia-volta para ficar em Draziland"
                                 : "além da névoa ficam os mares de Draziland  •  dê meia-volta para ficar em Valhar",
                    atDrazygSide ? new Color(1f, 0.55f, 0.5f) : Gui.Electric, 4f);
                if (atDrazygSide) AddChat("Sistema", "Seguindo para o norte você atravessa para as Terras de Valhar: PvP aberto fora das capitais." + (Save.level < 12 ? " Recomendado: nível 12 ou mais." : ""), new Color(1f, 0.55f, 0.5f));
                Sfx.Play(Snd.Gong, 0.6f, 0.7f, 0f);
            }
            // 2) cruzamento
            bool cross = atDrazygSide ? p.z > half - 150f : edge > half - 70f;
            if (!cross) return;
            // The 8 s cooldown covers the frames before DoRealmTravel picks up the request.
            realmAskCd = Time.time + 8f;
            Fx.Flash(Color.white, 0.5f);
            Sfx.Play(Snd.Wind, 0.9f, 0.6f, 0f);
            RequestRealm(atDrazygSide ? 1 : 0, true);
        }

        /// <summary>
        /// Adds a boat-usable interactable at the mist edge that sends the same realm request as
        /// sailing across the edge.
        /// </summary>
        private void BuildMistTeleport()
        {
            if (gen == null) return;
            bool drazy = gen.realm == 0;
            Vector3 spot = drazy
                ? new Vector3(KrakenHome.x, 1f, WorldGen.Half - FallFxR)
                : new Vector3(0f, 1f, -(WorldGen.Half - 150f));
            interactables.Add(new Interactable { pos = spot, radius = 60f, boatUse = true,
                prompt = drazy ? "Atravessar as Brumas: Terras de Valhar" : "Atravessar as Brumas: mares de Drazyg",
                use = () =>
                {
                    // Ignores repeated use while a request is already waiting.
                    if (pendingRealm >= 0) return;
                    Fx.Flash(Color.white, 0.5f);
                    Sfx.Play(Snd.Portal, 1f, 0.9f, 0.03f);
                    RequestRealm(drazy ? 1 : 0, true);
                } });
        }

        /// <summary>
        /// Returns a speed multiplier: 0.72 past MistStartZ in realm 0, 0.8 within 300 units of any
        /// edge in realm 1, otherwise 1.
        /// </summary>
        private float MistSlow(Vector3 p)
        {
            if (gen == null) return 1f;
            if (gen.realm == 0) return p.z > MistStartZ ? 0.72f : 1f;
            float edge = Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z));
            return edge > WorldGen.Half - 300f ? 0.8f : 1f;
        }

        public static float MistStartZ => 15500f;
        /// <summary>
        /// Outside realm 1, or with no world, the spawn is SkySpawn. In realm 1 a faction member
        /// spawns beside their capital, and a player without a faction spawns at the first dock's
        /// land point.
        /// </summary>
        private Vector3 RealmSpawn()
        {
            if (gen == null || gen.realm != 1) return SkySpawn + Vector3.up * 0.2f; // Ilha Celestial: nascer no chão
            Vector2 sp;
            if (Save.faction > 0)
            {
                Vector2 c = WorldGen.Capitals[Save.faction - 1];
                // Subtracting the normalized capital position moves the spawn 13 units toward the
                // world origin.
                sp = c - c.normalized * 13f; // cidade é santuário: nasce à escolta dos guardas
            }
            else sp = new Vector2(gen.docks[0].land.x, gen.docks[0].land.z); // primeira vez: na clareira costeira
            return new Vector3(sp.x, gen.Ground(sp.x, sp.y) + 0.2f, sp.y);
        }

        // === Vida das facções de Valhar ===
        private void BuildFactionLife()
        {
            // For each capital this adds a herald, five fixed guard slots and two patrol slots;
            // soldiers are only created later by UpdateFactions.
            soldierSlots.Clear();
            string[] titles = {"Arauto Severo", "Arauta Brasa", "Arauto Noctis"};
            for (int fi = 0; fi < WorldGen.Capitals.Length; fi++)
            {
                // The loop variable is copied so each herald's closure keeps its own faction index
                // instead of the final value of fi.
                int f = fi;
                Vector2 c = WorldGen.Capitals[fi]; Color col = WorldGen.FactionColors[fi];
                Vector2 inward = -c.normalized, side = new Vector2(-inward.y, inward.x);
                // The herald stands 10 units inward toward the origin and 4 units to the side.
                Vector2 herald = c + inward * 10f + side * 4f;
                MakeNpc(titles[fi], WorldGen.FactionNames[fi], new Vector3(herald.x, gen.Ground(herald.x, herald.y), herald.y),
                    new CharacterLook { gender = fi == 1 ? 1 : 0, hairStyle = 3 + fi, hairO = C("2b2233"), skinO = C("dca27a"), eyeO = col, outfitO = col*0.8f, accentO = C("d9b75a"), accessory = 1 },
                    () => OpenHerald(f));
                float bearing = WorldGen.CapitalBaseDeg(fi);
                for (int a = 0; a < 4; a++)
                {
                    // Four directions 90° apart start at the capital's base bearing, and guard
                    // posts sit 64 units out along each, shifted 3.2 units sideways.
                    float ang = (bearing + a * 90) * Mathf.Deg2Rad; Vector2 dirOut = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                    // Only the first direction gets posts on both sides; the other three keep only
                    // the left one, giving five guard slots.
                    for (int side2 = -1; side2 <= 1; side2 += 2) { if (a != 0 && side2 > 0) continue;
                        Vector2 pp = c + dirOut * 64f + new Vector2(-dirOut.y, dirOut.x) * 3.2f * side2;
                        soldierSlots.Add(new SoldierSlot { faction = fi, guard = true, route = new[] { V3(pp) } });
                    }
                }
                // Patrol 0 runs from the inward gate 66 units out, via the midpoint, to a road
                // point on the capital's own bearing, on to a point 832.5 units (185 × 4.5) out
                // along the bisector of this and the next capital's directions, then back. Patrol
                // 1 only walks gate, 35% and 70% of the way to the road. The lanes put the two
                // patrols 2 units to either side.
                Vector2 southGate = c + inward * 66f, ownRoad = c.normalized * TreeGuideArtS * 4.5f, nextCap = WorldGen.Capitals[(fi + 1) % 3];
                Vector2 nextRoad = nextCap.normalized * TreeGuideArtS * 4.5f;
                for (int patrol = 0; patrol < 2; patrol++)
                {
                    Vector2 lane = new Vector2(-inward.y, inward.x) * (patrol == 0 ? -2f : 2f);
                    soldierSlots.Add(new SoldierSlot { faction = fi, guard = false, route = patrol == 0 ? new[] { V3(southGate + lane), V3(Vector2.Lerp(southGate,ownRoad,0.5f) + lane), V3(ownRoad + lane), V3((ownRoad+nextRoad).normalized*185f*4.5f), V3(ownRoad + lane) } : new[] { V3(southGate + lane), V3(Vector2.Lerp(southGate,ownRoad,0.35f) + lane), V3(Vector2.Lerp(southGate,ownRoad,0.7f) + lane) } });
                }
            }
            // Recrutadora no porto de Valhar
            Dock yg = gen.docks[0]; Vector3 outDir = Combat.Flat(-yg.land).normalized; Vector3 recr = yg.land + outDir * 5f - Vector3.Cross(Vector3.up, outDir) * 3f;
            // The recruiter stands 5 units from the first dock's land point toward the origin and
            // 3 units sideways.
            MakeNpc("Recrutadora Ylva", "Facções de Valhar", new Vector3(recr.x, gen.Ground(recr.x, recr.z), recr.z),
                new CharacterLook { gender = 1, hairStyle = 8, hairO = C("e8edf5"), skinO = C(""), eyeO = C(""), outfitO = C(""), accentO = C("d9b75a"), accessory = 1 },
                () => OpenFactionChoice(true));
        }
        /// <summary>
        /// Route points are lifted 0.15 above the terrain height at that point.
        /// </summary>
        private Vector3 V3(Vector2 p) => new Vector3(p.x, gen.Ground(p.x, p.y) + 0.15f, p.y);
        /// <summary>
        /// Also cancels any pending realm request.
        /// </summary>
        private void ClearFactions() { soldierSlots.Clear(); pendingRealm = -1; }

        /// <summary>
        /// Team sync runs in every realm so a faction change or realm switch updates PlayerTeam at
        /// once; slot upkeep runs only in realm 1 outside dungeons, twice per second.
        /// </summary>
        private void UpdateFactions(Vector3 pp)
        {
            // Mantém o time do jogador alinhado à sua facção.
            if (player != null && player.team != PlayerTeam && gen != null) player.team = PlayerTeam;
            if (gen == null || gen.realm != 1 || inDungeon) return;
            factionTimer -= Time.deltaTime; if (factionTimer > 0f) return; factionTimer = 0.5f;
            foreach (var slot in soldierSlots)
            {
                // A dead soldier frees its slot, which can respawn after 45 s for a guard or 70 s
                // for a patrol.
                if (slot.f != null && !slot.f.IsAlive) { slot.f = null; slot.respawnAt = Time.time + (slot.guard ? 45f : 70f); }
                // A live soldier is measured from its body; an empty slot is measured from its
                // route start.
                float dnow = slot.f != null ? Combat.Flat(slot.f.transform.position - pp).magnitude : Combat.Flat(slot.route[0] - pp).magnitude;
                // A soldier is despawned beyond 150 units unless someone hurt it in the last 6 s;
                // an empty slot respawns only between 14 and 110 units. The gap between 110 and
                // 150 stops a soldier from despawning right after it spawns, and the 14-unit
                // minimum stops one from appearing on top of the player.
                if (slot.f != null)
                {
                    bool inFight = slot.f.lastAttacker != null && Time.time - slot.f.lastHurtTime < 6f;
                    if (dnow > 150f && !inFight) { fighters.Remove(slot.f); Destroy(slot.f.gameObject); slot.f = null; }
                }
                else if (Time.time >= slot.respawnAt && dnow < 110f && dnow > 14f) slot.f = SpawnSoldier(slot);
            }
        }

        /// <summary>
        /// Uses a per-soldier Random seeded from rng for looks, weapon, level and name. Patrol
        /// levels are 35–43 and guard levels 37–45, always within the clamp of 1–45.
        /// </summary>
        private Fighter SpawnSoldier(SoldierSlot s)
        {
            Vector3 start = s.route[0]; start.y = gen.Ground(start.x, start.z) + 0.15f;
            GameObject go = new GameObject("Soldado"); go.transform.SetParent(root, true); go.transform.position = start;
            Fighter f = go.AddComponent<Fighter>();
            var r = new System.Random(rng.Next());
            CharacterLook look = RandomElfLook(r);
            Color fc = WorldGen.FactionColors[s.faction];
            look.outfitO = fc * 0.75f; look.accentO = fc; // traje e capa na cor da facção
            int cw = WeaponRegistry.RandomClassic(r);
            int level = s.guard ? 2 : 1;
            int lv = Mathf.Clamp(35 + r.Next(0, 9) + (s.guard ? 2 : 0), 1, 45);
            string sname = SoldierNames[r.Next(SoldierNames.Length)] + " " + (s.faction == 0 ? "do Sol" : s.faction == 1 ? "Rubro" : "da Lua");
            // The team is 21 plus the 0-based faction, matching PlayerTeam of players who joined
            // that faction.
            f.Init(sname, 21 + s.faction, fc, look, cw, new PatrolBrain(new BotBrain(level), s.route, s.guard ? 13f : 16f, s.guard ? 20f : 34f), s.guard, false);
            float power = 1f + 0.07f * (lv - 1);
            // At lv 40, power = 1 + 0.07 × 39 = 3.73, so a guard gets weapon MaxHp × 0.55 × 3.73 ×
            // 1.4 ≈ 2.87 × MaxHp and a damage multiplier of 3.54; a patrol gets 2.05 × MaxHp and
            // 2.98.
            f.level = lv; f.maxHp = f.weapon.MaxHp * 0.55f * power * (s.guard ? 1.4f : 1f); f.hp = f.maxHp; f.damageMult = power * (s.guard ? 0.95f : 0.8f);
            // Faces toward the world origin, or forward when spawned exactly at the origin.
            Vector3 back = Combat.Flat(-start).normalized;
            f.facing = back.sqrMagnitude > 0.01f ? back : Vector3.forward;
            fighters.Add(f); return f;
        }

        private bool IsSoldier(Fighter f)
        {
            foreach (var s in soldierSlots) if (s.f == f) return true;
            return false;
        }

        /// <summary>
        /// Returns true when the victim was a slot soldier, and the body is then removed after 1.6
        /// s. Rewards are paid only when the player made the kill. At victim level 40: 28 honor,
        /// 92–101 gold, AscMax + 240 XP and half that as weapon XP.
        /// </summary>
        private bool OnSoldierDeath(Fighter victim, Fighter killer)
        {
            if (!IsSoldier(victim)) return false;
            StartCoroutine(RemoveLater(victim, 1.6f));
            if (killer != player || player == null) return true; // IA-IA: só some
            Vector3 at = victim.transform.position;
            int honorPrize = 8 + victim.level / 2, gold = 12 + victim.level * 2 + rng.Next(10); // soldado raso não é herói pleno
            int ascGain = AscMax + victim.level * 6;
            Save.honor += honorPrize; Save.pvpKills++; Save.gold += gold;
            AddWarScore(1);
            Fx.Text("+" + honorPrize + " honra", at + Vector3.up * GalHoldY, WorldGen.FactionColors[Mathf.Clamp(Save.faction - 1, 0, 2)], 1.1f, 1.5f);
            Fx.Text("+" + gold + " Ygras", at + Vector3.up * GainLife, Gui.Accent, 0.9f, 1.3f);
            GainXp(ascGain);
            GainWeaponXp(ascGain / 2);
            // 12% chance of an equipment drop at the victim's level.
            if (rng.NextDouble() < 0.12)
            {
                Rarity r = ItemGen.RollRarity(rng, victim.level, false, true, false);
                DropItem(ItemGen.Equipment(rng, victim.level, r), at);
            }
            // Ranks from before and after the honor gain are compared to detect a promotion.
            string oldRank = RankOf(Save.honor - honorPrize), rank = RankOf(Save.honor);
            if (oldRank != rank)
            {
                Fx.Banner("NOVA PATENTE: " + rank.ToUpperInvariant(), WorldGen.FactionNames[Mathf.Clamp(Save.faction - 1, 0, 2)], Gui.Accent, 3f);
                Sfx.Play(Snd.Victory, 0.7f, 1.1f, 0f);
            }
            WorldSave.Save(); return true;
        }

        // === Facções ===
        private void OpenFactionChoice(bool atRecruiter)
        {
            // A member can switch to either other faction for 500 gold, which also zeroes honor;
            // short of gold only beeps and leaves the dialog open. A player without a faction
            // picks freely.
            Dialog d = new Dialog { title = atRecruiter ? "Recrutadora Ylva  -  Facções de Valhar" : "Escolha sua facção", color = new Color(1f, 0.55f, 0.45f) };
            if (Save.faction > 0)
            {
                d.text = $"Você já luta pela {WorldGen.FactionNames[Save.faction - 1]} ({RankOf(Save.honor)}, {Save.honor} de honra).\nTrocar de facção custa 500 Ygras e zera sua honra.";
                // The index is copied so each button's closure keeps its own faction.
                for (int i = 0; i < 3; i++) if (i != Save.faction - 1) { int fi = i; d.Add($"Trocar para {WorldGen.FactionNames[i]} (500)", () => { if (Save.gold < 500) { Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f); return; } Save.gold -= 500; Save.honor = 0; JoinFaction(fi); }); }
                d.Add("Fechar", Close);
            }
            else
            {
                d.text = "Três facções disputam as Terras de Valhar. Fora das capitais, soldados e jogadores das outras facções vão te atacar.\nAbates rendem honra, patentes e recompensas no arauto da sua capital.\nOrdem do Sol: paladinos dourados do norte  •  Legião Rubra: guerreiros do sudoeste  •  Clã da Lua: caçadores do sudeste.";
                d.Add(WorldGen.FactionNames[0], () => JoinFaction(0)); d.Add(WorldGen.FactionNames[1], () => JoinFaction(1)); d.Add(WorldGen.FactionNames[2], () => JoinFaction(2));
                d.Add("Decidir depois", Close);
            }
            dialog = d;
        }

        private void JoinFaction(int f)
        {
            // f is 0-based while Save.faction is 1-based, with 0 meaning no faction; the player's
            // team is updated right away.
            dialog = null; Save.faction = f + 1; if (player != null) player.team = PlayerTeam;
            Color c = WorldGen.FactionColors[f];
            Fx.Banner("BEM-VINDO À " + WorldGen.FactionNames[f].ToUpperInvariant(), "sua capital é seu ponto de renascimento em Valhar", c, 3.2f);
            Sfx.Play(Snd.Gong, 0.8f, 1f, 0f);
            if (player != null) Fx.Pillar(player.transform.position, c, 12f, 1.4f, 0.9f);
            AddChat("Sistema", $"Você entrou para a {WorldGen.FactionNames[f]}. Siga as estradas até a sua capital.", c);
            WorldSave.Save();
        }

        private void OpenHerald(int f)
        {
            Color c = WorldGen.FactionColors[f];
            Dialog d = new Dialog { title = WorldGen.FactionNames[f], color = c };
            // Non-members get only a greeting, plus a join button if they have no faction; members
            // get the honor shop.
            if (Save.faction != f + 1)
            {
                d.text = Save.faction == 0 ? "Viajante sem bandeira! Junte-se à " + WorldGen.FactionNames[f] + " e esta capital será seu lar."
                                           : "Um inimigo da " + WorldGen.FactionNames[Save.faction - 1] + " ousa falar comigo? Os guardas estão de olho em você.";
                if (Save.faction == 0) d.Add("Juntar-se à " + WorldGen.FactionNames[f], () => JoinFaction(f));
                d.Add("Fechar", Close); dialog = d; return;
            }
            d.text = $"Patente: {RankOf(Save.honor)}   •   Honra: {Save.honor}   •   Abates: {Save.pvpKills}\nTroque honra por equipamento forjado nas nossas armarias.";
            // Gear level follows the player level, at least 1: at level 10 it gives rare 10, epic
            // 12 and legendary 14.
            int L = Mathf.Max(1, Save.level);
            d.Add("Equipamento raro (150 honra)", () => BuyHonor(150, L, Rarity.Rare));
            d.Add("Equipamento épico (400 honra)", () => BuyHonor(400, L + 2, Rarity.Epic));
            d.Add("Equipamento lendário (1000 honra)", () => BuyHonor(1000, L + 4, Rarity.Legendary));
            // Resting restores full HP for free and closes the dialog.
            d.Add("Descansar (cura)", () => { if (player != null) player.hp = player.maxHp; Sfx.Play(Snd.Blink, 0.7f, 1.2f, 0.06f); Close(); });
            d.Add("Fechar", Close); dialog = d;
        }

        private void BuyHonor(int cost, int level, Rarity rar)
        {
            // On too little honor nothing is taken and the dialog stays open.
            if (Save.honor < cost) { Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f); Fx.Text("Honra insuficiente", player.transform.position + Vector3.up * GainLife, Color.white, 0.9f, 1.2f); return; }
            Save.honor -= cost;
            GiveItem(ItemGen.Equipment(rng, level, rar), player.transform.position, false);
            Sfx.Play(Snd.Coin, 0.8f, 1f, 0.06f); WorldSave.Save(); dialog = null;
        }

        private void DrawRealmTag()
        {
            if (gen == null || gen.realm != 1 || player == null || inDungeon) return;
            Vector3 p = player.transform.position; int ci; float cd;
            ci = gen.NearestCapital(p.x, p.z, out cd);
            string zone; Color zc;
            // The area within 46 units of a capital is the safe zone only for that capital's
            // members; with no faction, Save.faction - 1 is -1, so every capital counts as enemy.
            if (cd < 46f && ci == Save.faction - 1) { zone = "ZONA SEGURA  •  " + WorldGen.FactionNames[ci]; zc = new Color(0.55f, 1f, 0.6f); }
            else if (cd < 46f) { zone = "CAPITAL INIMIGA  •  " + WorldGen.FactionNames[ci]; zc = new Color(1f, 0.55f, NarrOut); }
            else if (curZone == Zone.Ocean) { zone = "MAR DE VALHAR"; zc = new Color(0.7f, 0.9f, 1f); }
            else { zone = "ZONA PVP"; zc = new Color(1f, 0.35f, 0.32f); }
            // A 380-wide box is centred at the top of the screen, with a faction and rank line
            // under it.
            Rect r = new Rect(Gui.W / 2f - 190f, 14f, 380f, 30f);
            Gui.Box(r, new Color(0, 0, 0, 0.55f), Color.clear); Gui.Text(new Rect(r.x + 8, r.y + 2, r.width - 16, 26), zone, 17, zc, TextAnchor.MiddleCenter, 2);
            string fx = Save.faction > 0 ? WorldGen.FactionNames[Save.faction - 1] + "  •  " + RankOf(Save.honor) + "  •  " + Save.honor + " honra" : "sem facção (fale com Ylva no porto)";
            Gui.Text(new Rect(r.x - 60f, r.yMax + 2, r.width + 120, 22), fx, 15, Save.faction > 0 ? WorldGen.FactionColors[Save.faction - 1] : Color.white, TextAnchor.UpperCenter, 2);
        }

        private void ReserveCathedral()
        {
            // Passes a 62-unit radius around CathedralPos to Reserve.
            Reserve(CathedralPos.x, CathedralPos.z, 62f);
        }
    }
}
