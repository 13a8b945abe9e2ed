/*
 * Drives the sea while diving: decorative creatures around the player, hostile seabed monsters,
 * the dive HUD, and the world's dungeon gates. Decorative creatures live in `under`. Once per
 * second of accumulated time, UpdateUnderLife culls distant ones and tops each kind back up
 * through SpawnUnderSchool and SpawnUnder, and on every call it moves each creature by its kind.
 * Monsters live in `abyss` and also in `fighters`; ManageAbyss culls them and spawns packs on a
 * 2.5 s timer, and SteerAbyss sets their vertical input. The Clear methods destroy the objects and
 * empty the lists, and the dungeon part places instance origins and builds a portal and prompt per
 * generated entrance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        // Vida do fundo do mar enquanto se mergulha: cardumes, tartarugas, arraias,
        // águas-vivas e cavalos-marinhos; os peixinhos desviam de você.
        void UpdateUnderLife(Vector3 pp, float t) {
            // Every spawner parents to diveRoot, so without it nothing can be created or moved.
            if (diveRoot == null) return; // sem faixa de mergulho nesta cena
            float dt = Time.deltaTime;
            // Only the cull and spawn pass waits for the timer; the motion loop below runs on
            // every call.
            underScan -= dt;
            if (underScan <= 0f) {
                underScan = 1f;
                // Walks backwards so RemoveAt doesn't skip the next entry. Entries whose transform
                // is already gone are dropped too. Distance is taken from the orbit centre, not
                // from the creature's current position.
                for (int i = under.Count - 1; i >= 0; i--) // varre quem se afastou
                    if (under[i].t == null || Combat.Flat(under[i].center - pp).magnitude > 60f) {
                        if (under[i].t != null) Object.Destroy(under[i].t.gameObject);
                        under.RemoveAt(i);
                    }
                // Everything that is not kind 0 to 3 is counted in tur, the counter checked before
                // spawning kind 4.
                int n = 0, gia = 0, ray = 0, tur = 0, jel = 0;
                foreach (var u in under) {
                    if (u.kind == 0) n++; else if (u.kind == 1) gia++; else if (u.kind == 2) ray++;
                    else if (u.kind == 3) jel++; else tur++;
                }
                // Schools add fish six at a time, so this gives the school count; integer division
                // rounds down, e.g. 13 remaining fish count as 2 schools.
                n /= 6; // cada cardume tem 6 peixes
                // Up to four random spots per pass, each a random angle and a radius from
                // TunnelCeil to 42 around the player. Each spot gets at most one school or
                // creature.
                for (int tries = 0; tries < 4; tries++) {
                    float ang = Random.value * Mathf.PI * 2f, rd = Random.Range(TunnelCeil, 42f);
                    Vector3 c = new Vector3(pp.x + Mathf.Cos(ang) * rd, 0f, pp.z + Mathf.Sin(ang) * rd);
                    float bed = SeabedY(c.x, c.z);
                    // The surface is at y = 1, so 1 - bed is the water depth; e.g. bed -3 gives 4,
                    // which is skipped.
                    if (1f - bed < 5f) continue; // raso demais
                    // No reino principal, fora do oceano: mais cardumes e só tartarugas.
                    bool rj = gen.realm == 0 && gen.ZoneAt(c.x, c.z) != Zone.Ocean;
                    // Schools come first, with a cap of 8 in realm 0 land zones and 6 elsewhere.
                    // The cap is checked against the total school count, while rj is judged per
                    // spot.
                    if (n < (rj ? 8 : 6)) { SpawnUnderSchool(c, bed); n++; continue; }
                    // Those spots only ever get kind 1, at 40% and up to 3, and never fall through
                    // to the chain below.
                    if (rj) {
                        if (gia < 3 && Random.value < 0.4f) { SpawnUnder(c, bed, 1); gia++; }
                        continue;
                    }
                    // An ordered chain: a failed roll or a full cap passes to the next kind, and
                    // the first success ends this spot.
                    if (jel < 7 && Random.value < 0.5f) { SpawnUnder(c, bed, 3); jel++; continue; }
                    if (gia < 2 && Random.value < NarrOut) { SpawnUnder(c, bed, 1); gia++; continue; }
                    if (ray < 2 && Random.value < AltarStepRise) { SpawnUnder(c, bed, 2); ray++; continue; }
                    if (tur < 3 && Random.value < NarrOut) { SpawnUnder(c, bed, 4); tur++; }
                }
            }
            // Schools, turtles and rays orbit `center` at `radius`. Jellyfish and kind 4 keep the
            // default zero radius and speed and take their own branches.
            foreach (var u in under) {
                if (u.t == null) continue;
                Vector3 away = Combat.Flat(u.t.position - pp);
                // Only small fish react: within 4.5 units they gain 9 units/s of push away from
                // the player.
                if (u.kind == 0 && away.magnitude < 4.5f) u.flee += away.normalized * 9f * dt; // desvia de você
                // The push decays by 1.5 units/s and is capped at 6. A fish held near the player
                // therefore gains about 7.5 units/s net and hits the cap in about 0.8 s.
                u.flee = Vector3.MoveTowards(u.flee, Vector3.zero, dt * 1.5f);
                if (u.flee.magnitude > 6f) u.flee = u.flee.normalized * 6f;
                u.phase += u.speed * dt;
                // tan is the derivative of radial, turned by the sign of speed so it points along
                // the motion. E.g. at phase 0, radial is (1,0,0) and tan is (0,0,1) for positive
                // speed.
                Vector3 tan = new Vector3(-Mathf.Sin(u.phase), 0f, Mathf.Cos(u.phase)) * Mathf.Sign(u.speed);
                Vector3 radial = new Vector3(Mathf.Cos(u.phase), 0f, Mathf.Sin(u.phase));
                Vector3 tp = u.center + radial * u.radius + u.flee;
                // Drifts on a 1.5 unit loop around centre with 1.2 vertical bob. The scale keeps x
                // = z = pu and y = 2 - pu. With pu between 0.85 and 1.15, the body squashes as it
                // widens.
                if (u.kind == 3) { // água-viva: sobe e desce lenta, pulsando
                    tp = u.center + new Vector3(Mathf.Sin(t * 0.2f + u.bob) * 1.5f, 0f, Mathf.Cos(t * 0.17f + u.bob) * 1.5f);
                    tp.y = u.y + Mathf.Sin(t * 0.6f + u.bob) * 1.2f;
                    u.t.position = tp;
                    float pu = 1f + Mathf.Sin(t * 2.4f + u.bob) * 0.15f;
                    u.t.localScale = new Vector3(pu, 2f - pu, pu);
                    continue;
                }
                // Sways 0.6 on x and bobs vertically. Yaw stays fixed by bob, and pitch rocks
                // within ±8 degrees.
                if (u.kind == 4) { // cavalo-marinho perto do fundo: balança devagar
                    tp = u.center + new Vector3(Mathf.Sin(t * NarrOut + u.bob) * 0.6f, 0f, 0f);
                    tp.y = u.y + Mathf.Sin(t * NormDmg + u.bob) * AltarStepRise;
                    u.t.position = tp;
                    u.t.rotation = Quaternion.Euler(Mathf.Sin(t * 1.4f + u.bob) * 8f, u.bob * CorruptDonutOuter, 0f);
                    continue;
                }
                // Rays bob 0.8 and the others 0.4 around their fixed height.
                tp.y = u.y + Mathf.Sin(t * 0.8f + u.bob) * (u.kind == 2 ? 0.8f : 0.4f);
                u.t.position = tp;
                // A little of the flee push bends the heading. When heading is near zero, tan is
                // used so LookRotation never receives a zero vector.
                Vector3 heading = tan + u.flee * 0.2f;
                // On top of the heading, a yaw wiggle is added: 12 degrees at 12 rad/s for fish
                // and 4 degrees at 2 rad/s otherwise. Only rays also roll up to 10 degrees.
                u.t.rotation = Quaternion.LookRotation(heading.sqrMagnitude > 0.01f ? heading : tan)
                    * Quaternion.Euler(0f, Mathf.Sin(t * (u.kind == 0 ? 12f : 2f) + u.bob) * (u.kind == 0 ? 12f : 4f),
                        u.kind == 2 ? Mathf.Sin(t * 1.6f + u.bob) * 10f : 0f); // arraia bate as asas
            }
        }
        // Cardume: vários peixinhos em anéis de raios próprios, defasados em fase.
        void SpawnUnderSchool(Vector3 p, float bed) {
            string[] hs = { "ffb23a", "5ad0ff", "ff6a8a", "c8f0ff", "7aff9a", "ffd84a", "b46bff" };
            // One colour per school, so all six fish match.
            Color body = VoxelFactory.Hex(hs[Random.Range(0, hs.Length)]);
            Color fin = Color.Lerp(body, Color.white, 0.5f);
            int count = 6;
            // All six fish share the speed, so the school circles together. The random sign picks
            // clockwise or counter-clockwise.
            float rad0 = Random.Range(2f, 5f), speed = Random.Range(0.35f, RollTime) * (Random.value < 0.5f ? 1f : -1f);
            // Spawns need at least 5 units of depth, so bed is at most -4 and the range starts at
            // -2 or lower, under the -1 bound.
            float y = Random.Range(bed + 2f, -1f);
            // Each fish gets its own pivot at p. Radius grows by NarrOut per fish, phase is
            // staggered 0.5 rad, and y is stacked in three layers (0, 0.4, 0.8), e.g. fish 4 sits
            // 0.4 up.
            for (int i = 0; i < count; i++) {
                var pv = VoxelFactory.Pivot(diveRoot, p, "Peixe");
                VoxelFactory.Cube(pv, Vector3.zero, new Vector3(0.16f, 0.22f, 0.42f), body, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0.02f), new Vector3(0.17f, 0.06f, 0.1f), fin, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, -0.28f), new Vector3(0.04f, 0.2f, 0.14f), fin, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0.07f, 0.04f, 0.15f), new Vector3(0.03f, 0.05f, 0.05f), Color.black, false, false, false, "v");
                under.Add(new UnderFish { t = pv, center = p, radius = rad0 + i * NarrOut, speed = speed,
                    phase = i * 0.5f, y = y + (i % 3) * 0.4f, bob = i, kind = 0 });
            }
        }
        // Criaturas avulsas: 1 tartaruga, 2 arraia, 3 água-viva, 4 cavalo-marinho.
        void SpawnUnder(Vector3 p, float bed, int kind) {
            // Any kind other than 1, 2 or 3 is built as the last branch.
            Transform pv = VoxelFactory.Pivot(diveRoot, p,
                kind == 1 ? "Tartaruga" : kind == 2 ? "Arraia" : kind == 3 ? "AguaViva" : "CavaloMarinho");
            float y;
            if (kind == 1) { // tartaruga: nada em círculo largo e lento
                Color shell = VoxelFactory.Hex("5a7a3a"), belly = VoxelFactory.Hex("8ab07a");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, 0f), new Vector3(1.2f, NarrIn, 1.4f), shell, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0.2f, 0f), new Vector3(0.9f, 0.2f, 1f), VoxelFactory.Hex("7a9a4a"), false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, RiftClose), new Vector3(0.4f, 0.32f, NarrIn), belly, false, false, false, "v");
                foreach (float sx in new float[] { -1, 1 }) {
                    VoxelFactory.Cube(pv, new Vector3(sx * 0.8f, -0.05f, 0.4f), new Vector3(RollTime, 0.08f, NarrOut), belly, false, false, false, "v");
                    VoxelFactory.Cube(pv, new Vector3(sx * 0.55f, -0.05f, -0.6f), new Vector3(0.4f, 0.08f, AltarStepRise), belly, false, false, false, "v");
                }
                // When bed is above -5, bed + 3 exceeds -2. Unity's float Random.Range still
                // returns a value between the two bounds.
                y = Random.Range(bed + 3f, -2f);
                // Wide, slow, always positive orbit, so turtles never circle the other way. Phase
                // starts at 0, so the first update puts them on the +x side of p.
                under.Add(new UnderFish { t = pv, center = p, radius = Random.Range(8f, TunnelCeil), speed = Random.Range(0.08f, 0.14f),
                    y = y, bob = Random.value * 9f, kind = 1 });
            } else if (kind == 2) { // arraia: plana e bate as asas
                Color wing = VoxelFactory.Hex("3a4a6a"), glow = VoxelFactory.Hex("e8eef8");
                VoxelFactory.Cube(pv, Vector3.zero, new Vector3(1f, 0.22f, 1.4f), wing, false, false, false, "v");
                foreach (float sx in new float[] { -1, 1 }) {
                    VoxelFactory.Cube(pv, new Vector3(sx * 1f, 0f, TrSitBack), new Vector3(1.2f, 0.12f, 1f), wing, false, false, false, "v");
                    VoxelFactory.Cube(pv, new Vector3(sx * StageH, 0f, HomeSeaLevel), new Vector3(0.6f, 0.08f, 0.5f), wing, false, false, false, "v");
                }
                VoxelFactory.Cube(pv, new Vector3(0f, TrSitBack, 0f), new Vector3(0.9f, 0.04f, 1.2f), glow, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0f, -1.6f), new Vector3(0.08f, 0.08f, StageH), wing, false, false, false, "v");
                y = Random.Range(bed + 2f, -3f);
                // Like turtles, but a larger orbit (10 to FarCell) and slower (0.06 to 0.11
                // rad/s).
                under.Add(new UnderFish { t = pv, center = p, radius = Random.Range(10f, FarCell), speed = Random.Range(0.06f, 0.11f),
                    y = y, bob = Random.value * 9f, kind = 2 });
            } else if (kind == 3) { // água-viva luminosa: sobe e desce devagar, tentáculos balançando
                string[] hs = { "ff9cd8", "b46bff", "63e6ff", "ffb0a0" };
                Color glow = VoxelFactory.Hex(hs[Random.Range(0, hs.Length)]);
                VoxelFactory.Cube(pv, Vector3.zero, new Vector3(RollTime, 0.4f, RollTime), glow, true, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0.18f, 0f), new Vector3(0.5f, 0.15f, 0.5f), Color.Lerp(glow, Color.white, 0.4f), true, false, false, "v");
                // Five tentacles 72 degrees apart on a 0.22 ring. Odd ones hang 0.2 lower and are
                // 0.4 longer.
                for (int t = 0; t < 5; t++) { // tentáculos
                    float a = t / 5f * Mathf.PI * 2f;
                    VoxelFactory.Cube(pv, new Vector3(Mathf.Cos(a) * 0.22f, -0.55f - (t % 2) * 0.2f, Mathf.Sin(a) * 0.22f),
                        new Vector3(0.05f, 0.8f + (t % 2) * 0.4f, 0.05f), Color.Lerp(glow, Color.white, AltarStepRise), true, false, false, "v");
                }
                y = Random.Range(bed + 2.5f, -1f);
                // No radius or speed: the update animates it purely from time and bob around
                // centre and y.
                under.Add(new UnderFish { t = pv, center = p, y = y, bob = Random.value * 9f, kind = 3 });
            } else { // cavalo-marinho
                Color body = VoxelFactory.Hex(Random.value < 0.5f ? "ffb23a" : "ff7ab0");
                VoxelFactory.Cube(pv, new Vector3(0f, NarrOut, 0.05f), new Vector3(0.18f, NarrOut, 0.2f), body, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0.5f, 0.15f), new Vector3(0.14f, 0.12f, 0.24f), body, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, 0.05f, 0f), new Vector3(0.14f, NarrOut, 0.16f), body, false, false, false, "v");
                VoxelFactory.Cube(pv, new Vector3(0f, -0.15f, 0.06f), new Vector3(0.1f, 0.12f, 0.12f), body, false, false, false, "v");
                // Kept 0.8 to 2 units above the bed, near the bottom.
                y = bed + Random.Range(0.8f, 2f);
                under.Add(new UnderFish { t = pv, center = p, y = y, bob = Random.value * 9f, kind = 4 });
            }
            // Puts the pivot at its chosen height at once. Orbiting kinds then jump to their orbit
            // point on the next update.
            pv.position = new Vector3(p.x, y, p.z);
        }
        void ClearUnderLife() {
            // Destroys every remaining creature and empties the list, so the next scan starts from
            // zero counts.
            foreach (var u in under) if (u.t != null) Object.Destroy(u.t.gameObject);
            under.Clear();
        }

        // ---------------- MERGULHO ----------------
        // Animais do fundo: vêm do bioma da zona (ou do oceano), em bandos, com nível
        // pela profundidade ou pela progressão do mundo.
        void ManageAbyss(Vector3 pp) {
            // Walks backwards for safe RemoveAt. Dead or destroyed entries leave only `abyss`;
            // living ones beyond EgAnimR are also removed from `fighters` and destroyed.
            for (int i = abyss.Count - 1; i >= 0; i--) { // limpa mortos e os que se afastaram
                var f = abyss[i];
                if (f == null || !f.IsAlive) { abyss.RemoveAt(i); continue; }
                if ((f.transform.position - pp).magnitude > EgAnimR) {
                    fighters.Remove(f); Object.Destroy(f.gameObject); abyss.RemoveAt(i);
                }
            }
            diveSpawnT -= Time.deltaTime;
            // The timer resets to 2.5 s even when no spot is accepted, so at most one pack can
            // start per 2.5 s.
            if (diveSpawnT > 0f || MonsterDefs.Abyss.Count == 0) return;
            diveSpawnT = 2.5f; // ritmo: a cada 2,5 s um encontro, até 5
            int cap = 5;
            // The cap is checked before choosing a spot. The pack loop below may still reach 6.
            if (abyss.Count >= cap) return;
            for (int attempt = 0; attempt < 3; attempt++) {
                float ang = Random.value * Mathf.PI * 2f, d = Random.Range(SvmFogCell, 42f);
                Vector3 c = new Vector3(pp.x + Mathf.Cos(ang) * d, 0f, pp.z + Mathf.Sin(ang) * d);
                // Cells with no entry in `beds` count as land.
                if (!beds.ContainsKey(BedKey(c.x, c.z))) continue; // lá: é terra
                float bed = SeabedY(c.x, c.z);
                float mBelow = 1f - bed; // metros sob a superfície
                // Monsters need at least 9 units of water, e.g. bed -7 gives 8 and is skipped.
                if (mBelow < 9f) continue; // raso demais
                Zone zn = gen.ZoneAt(c.x, c.z);
                // A fonte são os animais do bioma; sem eles, oceano como fallback
                var cand = new List<MonsterDef>();
                foreach (var d6 in MonsterDefs.Abyss) if (d6.zone == zn) cand.Add(d6);
                // Biome monsters are used only outside the ocean zone and only if the zone has
                // any. Otherwise the pool is rebuilt from ocean monsters.
                bool fromBiome = zn != Zone.Ocean && cand.Count > 0;
                if (!fromBiome) { // sem animal de bioma → só oceano
                    cand.Clear();
                    foreach (var d6 in MonsterDefs.Abyss) if (d6.zone == Zone.Ocean) cand.Add(d6);
                }
                // An empty pool ends the whole call, not just this attempt.
                if (cand.Count == 0) return;
                // Elite: raridade que sobe com a profundidade
                bool wantElite = Random.value < 0.05f + Mathf.Clamp01((mBelow - AltarTopR) / 10f) * 0.05f;
                MonsterDef def = null;
                // Takes the first elite in list order. If none, or the roll failed, a random
                // non-elite is picked; if every candidate is elite, any of them.
                if (wantElite) foreach (var d6 in cand) if (d6.elite) { def = d6; break; }
                if (def == null) {
                    var norm = new List<MonsterDef>();
                    foreach (var d6 in cand) if (!d6.elite) norm.Add(d6);
                    if (norm.Count == 0) norm.AddRange(cand);
                    def = norm[Random.Range(0, norm.Count)];
                }
                // Integer Random.Range excludes its max, hence +1 to allow packMax.
                int cnt = Random.Range(def.packMin, def.packMax + 1);
                // The player's level ±1, plus 1 past GalHoldZ1 depth, and never below 1.
                int lv = Mathf.Max(1, Save.level + Random.Range(-1, 2) + (mBelow > GalHoldZ1 ? 1 : 0));
                if (fromBiome && gen.realm == 0) {
                    // Nv escalado com a progressão do mundo
                    float wp = Mathf.Clamp01(Mathf.InverseLerp(300f, 12500f, WorldGen.Progress(c.x, c.z)));
                    lv = Mathf.Max(1, Mathf.RoundToInt(1f + Mathf.Pow(wp, 1.15f) * 29f)
                        + Random.Range(0, 3) + (def.elite ? 2 : 0));
                }
                // Members are scattered on x and z around c and placed NarrOut above the bed at
                // their own spot. The method returns after the first accepted spot.
                for (int i = 0; i < cnt && abyss.Count < cap + 1; i++) { // bando na mesma fenda
                    Vector3 sp = c + new Vector3(Random.Range(GalHAz0, 2.5f), 0f, Random.Range(GalHAz0, 2.5f));
                    sp.y = SeabedY(sp.x, sp.z) + NarrOut;
                    var f = SpawnAbyss(def, lv, sp);
                    abyss.Add(f);
                }
                return;
            }
        }
        // Animal do mergulho: nasce no fundo com um brilho de bolhas.
        Fighter SpawnAbyss(MonsterDef def, int level, Vector3 pos) {
            var go = new GameObject(def.name);
            // World position is kept under root. The brain is anchored at the spawn point.
            go.transform.SetParent(root, true);
            go.transform.position = pos;
            var f = go.AddComponent<Fighter>();
            f.InitMonster(def, level, new MonsterBrain(def, pos));
            f.diving = true; // fundo do mar: afundam/sobem como o jogador
            float ang = Random.value * Mathf.PI * 2f; // nasce olhando pra uma direção qualquer
            f.facing = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            // Registered in `fighters` here; the caller adds it to `abyss`, and both lists must be
            // cleaned together.
            fighters.Add(f);
            using (NetSync.Local())
                for (int i = 0; i < 8; i++)
                    Fx.Mote(pos + Vector3.up + Random.insideUnitSphere * 0.6f, Vector3.up * Random.Range(1f, 2f),
                        new Color(0.9f, 1f, 1f, 0.8f), new Color(RollTime, 0.95f, 1f, 0f), 0.08f, 1.5f, -1f);
            return f;
        }
        // Fundo do mar: o animal nada na altura do alvo sem descer do leito;
        // o caranguejo fica no fundo.
        void SteerAbyss() {
            foreach (var f in abyss) {
                if (f == null || !f.IsAlive) continue;
                // Monsters with the crab model stay on the bed. Others hover 0.2 above it, or
                // follow their target's height.
                bool bobo = f.monsterDef != null && f.monsterDef.model == MModel.Crab;
                float target;
                Vector3 p = f.transform.position;
                float bed = SeabedY(p.x, p.z);
                if (!bobo && f.brain is MonsterBrain mb && mb.target != null)
                    target = Mathf.Clamp(mb.target.transform.position.y, bed + 0.2f, -0.5f);
                else target = bobo ? bed : bed + 0.2f; // caranguejo no fundo; o resto logo acima
                // Proportional input, 0.6 per unit of error, clamped to ±1. E.g. 1 unit below
                // target gives 0.6, and about 1.7 units or more gives full.
                f.diveInput = Mathf.Clamp((target - p.y) * 0.6f, -1f, 1f);
                // Abaixo do leito: volta pra cima do fundo
                if (p.y < bed - 0.5f) {
                    f.cc.enabled = false;
                    f.transform.position = new Vector3(p.x, bed + 0.1f, p.z);
                    f.cc.enabled = true;
                }
            }
        }
        void ClearAbyss() {
            // Removes each from `fighters` too, so no destroyed monster stays registered there.
            foreach (var f in abyss) if (f != null) { fighters.Remove(f); Object.Destroy(f.gameObject); }
            abyss.Clear();
        }
        // Névoa azul conforme desce, profundidade e barra de ar.
        void DrawDiveOverlay() {
            if (player == null) return;
            // Outside a dive: only the dive hint and, while air refills, the air bar.
            if (!diving) {
                // Nadando em água funda, fora do barco: aviso de que X mergulha.
                if (player.swimming && gen != null && gen.IsDeep(player.transform.position.x, player.transform.position.z) && !onBoat && !InputLocked) {
                    bool foeNear = nearest != null && nearest == seaSummonIt;
                    // The hint sits higher when something is nearest, and highest when that is the
                    // sea summon.
                    float yAnchor = foeNear ? Gui.H - 378f : nearest != null ? Gui.H - 280f : Gui.H - 250f;
                    var r = new Rect(Gui.W / 2f - EgShowR, yAnchor, 300, TrSpeed);
                    Gui.RoundRect(r, new Color(0.04f, 0.1f, 0.16f, RollTime), 10f);
                    Gui.Text(r, "X: mergulhar", PCrystal, VoxelFactory.Hex("8af0ff"), TextAnchor.MiddleCenter, 1);
                }
                // Air under 0.999 keeps the bar visible after surfacing until it refills.
                if (air < 0.999f) DrawAirBar();
                return;
            }
            // Depth below the y = 1 surface. Fog reaches its deep colour at 28 m.
            float depth = Mathf.Max(0f, 1f - player.transform.position.y);
            float t = Mathf.Clamp01(depth / 28f);
            float night = Background.I != null ? Background.I.Night : 0f;
            // De noite a névoa puxa pro azul-escuro.
            Color fog = Color.Lerp(new Color(NarrOut, 0.75f, RiftClose, 0.1f), new Color(0.05f, AltarStepRise, NarrIn, 0.22f), t);
            // At full night the fog moves 60% of the way toward the dark tint.
            fog = Color.Lerp(fog, new Color(0.02f, 0.06f, 0.15f, 0.28f), night * 0.6f);
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), fog);
            // Vinheta: bandas claras no topo, que somem com a profundidade e a noite,
            // e bandas escuras embaixo e nas laterais, que crescem com a profundidade.
            for (int i = 0; i < 6; i++) {
                float g = i / 6f;
                Gui.Rect(new Rect(0, i * 22f, Gui.W, 22f), new Color(0.8f, 1f, 1f, (0.07f - g * 0.012f) * (1f - t) * (1f - night * RollTime)));
                float a = (0.05f + t * 0.07f) * (1f - g);
                Gui.Rect(new Rect(0, Gui.H - (i + 1) * 26f, Gui.W, 26f), new Color(0f, 0.05f, 0.12f, a));
                Gui.Rect(new Rect(i * 30f, 0, 30f, Gui.H), new Color(0f, 0.05f, 0.12f, a * 0.8f));
                Gui.Rect(new Rect(Gui.W - (i + 1) * 30f, 0, 30f, Gui.H), new Color(0f, 0.05f, 0.12f, a * 0.8f));
            }
            DrawAirBar();
            Gui.Text(new Rect(Gui.W / 2f - 230, Gui.H - 214, EgAnimR, 22),
                Mathf.RoundToInt(depth) + " m", 15, new Color(0.8f, 1f, 1f, RiftClose), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(Gui.W / 2f - EgShowR, Gui.H - 214, 300, 22),
                "Espaço sobe · X desce", 14, new Color(0.8f, 1f, 1f, 0.75f), TextAnchor.MiddleCenter, 1);
        }
        void DrawAirBar() {
            // air is drawn as a 0 to 1 fill.
            var r = new Rect(Gui.W / 2f - EgShowR, Gui.H - 186, 300, TunnelCeil);
            bool low = air < AltarStepRise;
            // Below AltarStepRise the bar turns red and its alpha pulses between 0.2 and 1.
            float pulse = low ? 0.6f + 0.4f * Mathf.Sin(Time.time * 8f) : 1f; // pouco ar: pisca em vermelho
            Gui.RoundRect(new Rect(r.x - 4, r.y - 4, r.width + 8, r.height + 8), new Color(0.02f, 0.06f, 0.1f, 0.75f), 9f);
            Gui.Bar(r, air, low ? new Color(1f, 0.4f, 0.35f, pulse) : VoxelFactory.Hex("63e6ff"));
            // Bolhas acima da barra: uma por oitavo de ar
            int bubblesShown = Mathf.CeilToInt(air * 8f);
            for (int i = 0; i < 8; i++) {
                var br = new Rect(r.x + 8 + i * GlHalf, r.y - 22, TunnelCeil, TunnelCeil);
                Gui.RoundRect(br, i < bubblesShown
                    ? new Color(0.75f, 0.97f, 1f, 0.9f * pulse) : new Color(1, 1, 1, 0.12f), 7f);
                if (i < bubblesShown)
                    Gui.RoundRect(new Rect(br.x + 3, br.y + 3, 4, 4), new Color(1, 1, 1, 0.9f), 2f);
            }
        }

        // ---------------- MASMORRAS (D8) ----------------
        bool DungeonOwnerIsMe => !WorldNet.Online || WorldNet.I == null || dungeonOwner == WorldNet.I.MyId;
        /// <summary>
        /// Inside a raid, the raid owner decides the instance; otherwise the dungeon owner.
        /// </summary>
        uint InstOwner => inRaid ? raidOwner : dungeonOwner;

        /// <summary>
        /// Spreads instances on a 9 by 9 grid, cells -4 to 4 times step. Subtracting 4u wraps in
        /// uint and the int cast turns it negative in the default unchecked context. E.g. owner 1,
        /// idx 0 gives seed 7, x = 3 × 800 = 2400, z = -4 × 800 = -3200. Owner 0 always maps to the
        /// origin.
        /// </summary>
        static Vector3 DungeonOriginOf(uint owner, int idx, bool hero = false) {
            if (owner == 0) return Vector3.zero;
            uint seed = owner * 7u + (uint)(Mathf.Max(0, idx) * PHay);
            float step = hero ? 1400f : 800f; // instâncias de herói ficam mais espaçadas
            return new Vector3((int)(seed % 9u - 4u) * step, 0f, (int)(seed / 9u % 9u - 4u) * step);
        }

        // Portões: raids, entradas abertas e as masmorras do mundo.
        void BuildDungeonEntrances() {
            // Raid and open entrances are built before the world dungeons. dungeonEntrances and
            // dungeonZones are read in step by index.
            BuildRaidEntranceUse();
            BuildIceRaidEntranceUse();
            BuildOpenEntrances();
            // Masmorras: uma por entrada gerada, com portal, coroa e prompt de entrada.
            for (int i = 0; i < gen.dungeonEntrances.Count; i++) {
                // A per-iteration copy, so each closure keeps its own entrance index instead of
                // the loop's shared variable.
                int idx = i;
                Vector3 ep = gen.dungeonEntrances[i];
                Zone dz = gen.dungeonZones[i];
                BuildDungeonPortalFx(ep, WorldGen.DungeonGlow(dz));
                BuildEntranceCrown(ep, dz, false, WorldGen.DungeonGlow(dz));
                // use asks for difficulty and then starts the rift. Its callback checks inDungeon
                // again, so a dungeon entered meanwhile is not entered twice.
                interactables.Add(new Interactable { pos = ep + new Vector3(0f, 0.9f, 0.4f), radius = GalHoldY,
                    prompt = "Entrar: " + DungeonName(dz) + " (masmorra Nv " + DungeonLevel(dz) + ")",
                    available = () => !inDungeon, use = () => AskInstDiff(idx, DungeonName(dz), DungeonLevel(dz), false, (d) => StartRift(() => { if (!inDungeon) EnterDungeon(idx, d); }, 1))});
            }
        }
        /// <summary>
        /// Zones without an entry get the generic name.
        /// </summary>
        static string DungeonName(Zone z) => z switch {
            Zone.Forest => "Raízes Sombrias", Zone.Desert => "Tumba Rubra", Zone.Swamp => "Caverna Fúngica",
            Zone.Ice => "Abismo Congelado", Zone.Ruins => "Cripta do Trovão",
            Zone.Volcano => "Forja de Magma", Zone.Crystal => "Geodo Prismático", _ => "Masmorra Antiga" };
        /// <summary>
        /// Zones.Max plus 2, never below 3; e.g. 0 gives 3 and 5 gives 7.
        /// </summary>
        int DungeonLevel(Zone z) => Mathf.Max(3, Zones.Max(z) + 2);
        // Fenda da masmorra: halos aditivos na cor da masmorra sobre o arco da entrada,
        // o redemoinho do portal e brilhos noturnos em volta.
        void BuildDungeonPortalFx(Vector3 p, Color c) {
            // Same 0.9 lift as the entrance prompt, so the portal lines up with it.
            float baseY = p.y + 0.9f; // como o prompt da porta
            var pfx = new GameObject("DungeonPortalFx").transform;
            pfx.SetParent(root, false);
            pfx.position = new Vector3(p.x, baseY + 2.55f, p.z + 1.88f);
            // Halos are built only when PoolMat() returns a material; each renderer then reads the
            // poolMat field. Two layers differ in size and alpha.
            if (PoolMat() != null) foreach (var layer in new[] {
                (s: 5.2f, a: NarrIn), (s: GainLife, a: RollTime) }) {
                var g = new GameObject("PortalGlow");
                g.transform.SetParent(pfx, false);
                var sr = g.AddComponent<SpriteRenderer>();
                sr.sprite = HaloSprite();
                sr.sharedMaterial = poolMat; // aditivo: o céu atravessa o halo
                sr.color = new Color(c.r, c.g, c.b, layer.a);
                g.transform.localScale = Vector3.one * layer.s;
            }
            // The swirl is built whether or not the halos were.
            pfx.gameObject.AddComponent<RaidPortalFx>().Build(c, 0.48f, Color.Lerp(c, Color.white, 0.5f));
            AddNightGlow(new Vector3(p.x, baseY + 2.4f, p.z + 0.6f), c, 9f, NormDmg, true, 0f, 7f, new Vector3(p.x, p.y, p.z - 1.2f), 0.06f, 0f, 0.6f);
            foreach (float sx in new[] { -3f, 3f }) // brilhos dos lados
                AddNightGlow(new Vector3(p.x + sx, p.y + 2.8f, p.z - 1.4f), c, 6f, RollTime, true, StageH, 4.5f, null, 0.35f, 0.8f, 0.5f);
        }
    }
}
