/*
 * Lights the night trains and moves the wandering road travelers. For trains, BuildTrainNight
 * gives each set five hidden glow objects and three lights. UpdateTrainNightGlow turns the night
 * level into trNightK, rescales the alpha of the glow meshes and shows or hides the glow objects.
 * UpdateTrainLights reads trNightK, so it sees whatever level the glow update last stored. For
 * travelers, UpdateTravelers steps every traveler each frame and drops those StepTraveler rejects,
 * and on a timer it calls TrySpawnTraveler, which picks a road node and hands off to
 * SpawnTraveler. SpawnTraveler builds the NPC, any shop and gear and adds it to travelers, while
 * RemoveTraveler unregisters the interactable, the NPC and an open shop window.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {

        // --- Trens noturnos: brilho de janela acesa em cada vagão, faróis e luz de cabine. ---
        void BuildTrainNight(TrainSet set) {
            // Exactly five cars are handled, so set.cars and set.night must both hold at least
            // five entries; each car's glow mesh comes from TrainNightMesh keyed by
            // TrNightType(c).
            for (int c = 0; c < 5; c++) {
                GameObject glow = new GameObject("BrilhoNoite");
                glow.transform.SetParent(set.cars[c], false);
                glow.AddComponent<MeshFilter>().sharedMesh = TrainNightMesh(TrNightType(c));
                MeshRenderer gr = glow.AddComponent<MeshRenderer>();
                gr.sharedMaterial = TrainNightMat();       // sem sombra, sem luz — é autoluminosa
                gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                gr.receiveShadows = false;
                gr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                gr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                // The object stays hidden until UpdateTrainNightGlow sees trNightK above zero and
                // activates it.
                glow.SetActive(false);                     // luz noturna entra só à noite
                set.night[c] = glow;
            }
            float half = RWallH;
            Color warm = new Color(1f, 0.94f, 0.8f);
            // The headlights sit 0.6 past RWallH along local z: headA on car 0 faces -z and headB
            // on car 4 faces +z. The direction (0, -0.22, ±1) tilts each beam about 12.4 degrees
            // below horizontal.
            set.headA = TrMakeLight(set.cars[0], new Vector3(0, 2.1f, -(half + 0.6f)), LightType.Spot, warm, 95f);
            set.headA.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, -0.22f, -1f));
            set.headA.spotAngle = CathGarden;
            set.headB = TrMakeLight(set.cars[4], new Vector3(0, 2.1f, half + 0.6f), LightType.Spot, warm, 95f);
            set.headB.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, -0.22f, 1f));
            set.headB.spotAngle = CathGarden;
            // luz de cabine, no vagão do meio
            set.inner = TrMakeLight(set.cars[2], new Vector3(0, GainLife, 0), LightType.Point, new Color(1f, 0.84f, 0.58f), 28f);
        }

        // Acende o brilho das janelas dos trens conforme a noite chega — em 64 passos, para
        // a malha de brilho não ser regerada a cada frame que a escuridão muda por fração.
        void UpdateTrainNightGlow(float night) {
            if (trNightMesh == null || trains == null) return;
            // The TrSm value is snapped to steps of 1/64. For example, 0.503 × 64 = 32.19, which
            // rounds to 32 and gives 0.5, so k takes only 65 values and the mesh upload below runs
            // only when the step changes.
            float k = Mathf.Round(TrSm(0.08f, 0.65f, night) * 64f) / 64f;
            // An exact float comparison is enough here because both sides are quantized multiples
            // of 1/64.
            if (k != trNightK) {
                trNightK = k;
                for (int i = 0; i < trNightMesh.Length; i++) {
                    // trNightBase keeps the original colors of each mesh. Scaling from those
                    // instead of from the current colors stops the alpha from shrinking again on
                    // every change, and trNightCol is one list reused for every mesh.
                    Mesh m = trNightMesh[i]; Color[] b = trNightBase[i];
                    if (m == null || b == null) continue;
                    trNightCol.Clear();
                    foreach (Color c in b) { Color v = c; v.a *= k; trNightCol.Add(v); }
                    m.SetColors(trNightCol);
                }
            }
            // Visibility is checked on every call, even when k did not change, so trains added
            // later still pick up the current state. The activeSelf test skips SetActive calls
            // that would change nothing.
            bool on = trNightK > 0f;
            foreach (TrainSet tr in trains)
                for (int c = 0; c < 5; c++)
                    if (tr.night[c] != null && tr.night[c].activeSelf != on) tr.night[c].SetActive(on);
        }

        // Liga/desliga a luz de um trem e, ligando, fixa a intensidade. `enabled` só é escrito
        // quando muda.
        static void SetTrLight(Light l, bool on, float intensity) {
            if (l == null) return;
            if (l.enabled != on) l.enabled = on;
            // Intensity is written only when the light is on, so a light switched off keeps its
            // last intensity until it is lit again.
            if (on) l.intensity = intensity;
        }

        // Estado de um trem: a luz só existe de noite E com gente perto; por trem, só um farol
        // acende (o da frente do sentido em que anda).
        void UpdateTrainLights(TrainSet tr, bool mine, Vector3 pp) {
            float n = Mathf.Max(0f, trNightK);
            // 102400 is 320 squared, so a train lights up within 320 units of pp or when `mine` is
            // set. The 0.02 threshold means the first step (1/64 ≈ 0.0156) leaves it dark, while
            // the second step (0.03125) lights it.
            bool on = n > 0.02f && (mine || (tr.cars[2].position - pp).sqrMagnitude < 102400f);
            bool forward = tr.moveDir > 0f;
            // A positive moveDir lights headB on car 4, and anything else lights headA on car 0.
            // Headlight intensity grows linearly as GainLife × n.
            SetTrLight(tr.headA, on && !forward, GainLife * n);
            SetTrLight(tr.headB, on && forward, GainLife * n);
            SetTrLight(tr.inner, on, 1.5f * n);
        }
        /// <summary>
        /// Switches all three lights off whatever the night level; the 0 intensity is never applied
        /// because SetTrLight writes intensity only when lighting.
        /// </summary>
        void TrainLightsOff(TrainSet tr) {
            SetTrLight(tr.headA, false, 0f);
            SetTrLight(tr.headB, false, 0f);
            SetTrLight(tr.inner, false, 0f);
        }

        // Em que estação o próximo trem encosta (e quanto falta). Varre as pernas do ciclo:
        // estacionado conta a estação seguinte àquela em que pára.
        void TrainNextArrival(double t, out int station, out float eta) {
            // These defaults (station -1, eta 0) are what callers get when there are no legs or
            // the cycle length is not positive.
            station = -1; eta = 0f;
            int n = trainLegs.Count;
            if (n == 0 || trainCycle <= 0d) return;
            // Wraps t into [0, trainCycle) even when t is negative: t = -10 with a cycle of 100
            // gives -10 % 100 = -10, then 90.
            double sync = t % trainCycle; if (sync < 0d) sync += trainCycle;
            for (int lap = 0; lap < n; lap++) {
                TrainLeg leg = trainLegs[lap];
                // Legs must be ordered by t0. Legs already finished are skipped, but the last leg
                // is always taken so the scan returns; its rest is clamped to zero when it is
                // over.
                if (sync >= leg.t0 + leg.dur && lap < n - 1) continue;   // perna já passou
                double rest = leg.t0 + leg.dur - sync; if (rest < 0d) rest = 0d;
                // A non-negative station marks a stop leg. This assumes stops and runs alternate.
                // For example, with legs [stop A 0–20, run 20–80, stop B 80–100] and sync 10, rest
                // is 10 + 60 = 70 and the station is B; with sync 30 the run leg gives rest 50 and
                // also B.
                if (leg.station >= 0) {                       // parado: esta estação encosta no fim dela
                    rest += trainLegs[(lap + 1) % n].dur;     // trecho seguinte …
                    station = trainLegs[(lap + 2) % n].station;   // … até a outra parada
                } else
                    station = trainLegs[(lap + 1) % n].station;   // trecho: a parada que vem no fim dele
                eta = (float)rest; return;
            }
        }

        // Mensagem do letreiro do trem: próxima parada + tempo de chegada.
        string TrainArrivalText(TrainSet tr) {
            // Returns null when arriveStation is out of range, including the -1 that
            // TrainNextArrival produces.
            if (tr.arriveStation < 0 || tr.arriveStation >= trainStations.Count) return null;
            return "→ " + trainStations[tr.arriveStation].name + "  •  chega em " + ClockText(tr.arriveEta);
        }

        // --- Mercadores na estrada: gente caminha pelo traçado da estrada ---

        bool TravAllowed
        { get { return gen != null && gen.realm == 0 && player != null && !inSky && !inDungeon && !inRaid && !loading && !dead; } }

        void UpdateTravelers(Vector3 pp, float dt) {
            if (!TravAllowed) { if (travelers.Count > 0) ClearTravelers(); return; }
            Vector2[] road = WorldGen.MainRoad;
            if (road == null || road.Length < 2) return;
            // Walks backwards so that RemoveAt inside RemoveTraveler does not skip the next
            // element.
            for (int i = travelers.Count - 1; i >= 0; i--) {
                Traveler tr = travelers[i];
                if (tr.npc == null || !StepTraveler(tr, pp, dt, road)) RemoveTraveler(i);
            }
            travTimer -= dt;
            // Each time the timer runs out, it is reset to a random value between 8 and AltarTopR,
            // and a spawn is tried with 55% odds only while fewer than three travelers exist, so
            // there are never more than three.
            if (travTimer <= 0f) {
                travTimer = Random.Range(8f, AltarTopR);
                if (travelers.Count < 3 && Random.value < 0.55f) TrySpawnTraveler(pp, road);
            }
        }

        /// <summary>
        /// Returning false asks the caller to remove the traveler. That happens when the player is
        /// more than 300 horizontal units away or the route runs off either end of the road.
        /// </summary>
        bool StepTraveler(Traveler tr, Vector3 pp, float dt, Vector2[] road) {
            Transform t = tr.npc.transform;
            Vector3 pos = t.position;
            Vector3 df = Combat.Flat(pp - pos);
            float d = df.magnitude;
            if (d > 300f) return false;                            // jogador foi embora: some
            // && binds tighter than ||, so the 8-unit limit applies only to the dialog and shop
            // clause. d < RippleSpeed pauses on its own, and a traveler already standing stays put
            // until the player is at least 5 away.
            bool pausing = (dialog != null || (showWeaponShop && tr.shop != null && wshop == tr.shop))
                           && d < 8f                               // conversando/negociando: espera
                           || d < RippleSpeed
                           || (!tr.moving && d < 5f);              // parado perto do jogador: continua parado
            // A timed pause forces pausing and counts down by dt; while it lasts, the traveler
            // still turns toward a player within 9 units.
            if (tr.pause > 0f) { tr.pause -= dt; pausing = true; }
            if (!pausing) {
                Vector3 g = Combat.Flat(tr.target - pos);
                float gd = g.magnitude;
                if (gd < 0.8f) {                                   // chegou no alvo: próximo nó da estrada
                    tr.idx += tr.dir;
                    if (tr.idx < 0 || tr.idx >= road.Length) return false;
                    // 36100 is 190 squared, so nodes within 190 of the world origin count as the
                    // gate. Heading up from idx 10, the traveler reaches node 11 inside the gate,
                    // flips dir to -1 and sets idx to 9, one node behind where it came from.
                    if (road[tr.idx].sqrMagnitude < 36100f) {      // entrou num portão: volta
                        tr.dir = -tr.dir; tr.idx += tr.dir * 2;
                        if (tr.idx < 0 || tr.idx >= road.Length) return false;
                        tr.pause = Random.Range(4f, 8f);           // olha o comércio da praça
                    }
                    tr.target = TravPoint(road, tr.idx, tr.dir, tr.side);
                    // This 7% chance of a 3–7 second stop is drawn at every node, and on a gate
                    // node it can overwrite the 4–8 second gate pause.
                    if (Random.value < 0.07f) tr.pause = Random.Range(3f, 7f);
                    // Recomputes the heading so that this same frame already walks toward the new
                    // node.
                    g = Combat.Flat(tr.target - pos); gd = g.magnitude;
                }
                if (gd > 0.01f) {
                    // The step is capped at the remaining distance, so the traveler lands on the
                    // target instead of overshooting it.
                    Vector3 step = g / gd * Mathf.Min(gd, tr.speed * dt);
                    pos += step;
                    tr.npc.model.root.rotation = Quaternion.Slerp(tr.npc.model.root.rotation,
                        Quaternion.LookRotation(g), dt * 6f);
                }
                // moving drives the walk or idle branch in TravelerPose, and on the next frame it
                // feeds the "stay standing near the player" check.
                tr.moving = true;
            } else {
                tr.moving = false;
                if (d < 9f && df.sqrMagnitude > 0.01f)         // vira pro jogador ao conversar
                    tr.npc.model.root.rotation = Quaternion.Slerp(tr.npc.model.root.rotation,
                        Quaternion.LookRotation(df), dt * 5f);
            }
            float gy = gen.Ground(pos.x, pos.z);
            // Height follows the ground with exponential easing at rate 10 per second, and gaps
            // over 3 units snap at once. At dt 0.016 each frame closes 1 − e^-0.16 ≈ 14.8% of the
            // gap.
            tr.y = Mathf.Abs(tr.y - gy) > 3f ? gy : Mathf.Lerp(tr.y, gy, 1f - Mathf.Exp(-dt * 10f));
            pos.y = tr.y;
            t.position = pos;
            // Moves the interaction point along with the NPC so the player can still talk to it
            // while it walks.
            if (tr.inter != null) tr.inter.pos = pos;
            return true;
        }

        /// <summary>
        /// The tangent runs from node i − dir to node i, so it follows the walking direction. Its
        /// right-hand normal (t.y, -t.x) scaled by side puts opposite walkers on opposite sides of
        /// the road line. A zero tangent falls back to +x, and y is left at 0 for callers to fill
        /// in.
        /// </summary>
        static Vector3 TravPoint(Vector2[] road, int i, int dir, float side) {
            int a = Mathf.Clamp(i - dir, 0, road.Length - 1), b = Mathf.Clamp(i, 0, road.Length - 1);
            Vector2 t = road[b] - road[a];
            if (t.sqrMagnitude < 0.01f) t = Vector2.right;
            t.Normalize();
            Vector2 r = new Vector2(t.y, -t.x);
            Vector2 p = road[b] + r * side;
            return new Vector3(p.x, 0f, p.y);
        }

        static void TravelerPose(Traveler tr, Npc n, float ph) {
            CharacterModel m = n.model;
            if (m == null) return;
            if (tr.moving) {
                // Stride rate scales with speed: at speed 2 the factor is 1, giving cyc = 7. The
                // factor is clamped between RollTime and 1.2, legs swing ±32 degrees, and arms
                // swing 60% of that in opposition.
                float cyc = 7f * Mathf.Clamp(tr.speed / 2f, RollTime, 1.2f);
                float s = Mathf.Sin(ph * cyc) * 32f;
                m.legL.localRotation = Quaternion.Euler(s, 0f, 0f);
                m.legR.localRotation = Quaternion.Euler(-s, 0f, 0f);
                m.armL.localRotation = Quaternion.Euler(-s * 0.6f, 0f, -8f);
                // Kind 1 keeps its right arm fixed at -30 degrees in both walking and idle poses,
                // matching the staff attached in TravelerGear.
                m.armR.localRotation = tr.kind == 1
                    ? Quaternion.Euler(-30f, 0f, 8f)
                    : Quaternion.Euler(s * 0.6f, 0f, 8f);
                // The absolute sine lifts the hips twice per stride cycle, by at most 0.05.
                m.hips.localPosition = new Vector3(0f, m.hipsY + Mathf.Abs(Mathf.Sin(ph * cyc)) * 0.05f, 0f);
                m.torso.localRotation = Quaternion.Euler(tr.kind == 0 ? 10f : 6f, 0f, 0f);   // carregadora curva o corpo pra frente
            } else {
                float b = Mathf.Sin(ph * 2f);
                // Legs ease 20% of the way back to straight on every call, so the easing speed
                // depends on call rate rather than on time.
                m.legL.localRotation = Quaternion.Slerp(m.legL.localRotation, Quaternion.identity, 0.2f);
                m.legR.localRotation = Quaternion.Slerp(m.legR.localRotation, Quaternion.identity, 0.2f);
                m.armL.localRotation = Quaternion.Euler(-5f + b * 2f, 0f, -8f);
                m.armR.localRotation = tr.kind == 1
                    ? Quaternion.Euler(-30f, 0f, 8f)   // segura o bordão
                    : Quaternion.Euler(-5f - b * 2f, 0f, 8f);
                m.hips.localPosition = new Vector3(0f, m.hipsY + b * 0.012f, 0f);
                m.torso.localRotation = Quaternion.Euler(2f + b, 0f, 0f);
            }
        }

        /// <summary>
        /// Finds the road node nearest the player and gives up if it is more than 200 units away
        /// (40000 = 200 squared).
        /// </summary>
        void TrySpawnTraveler(Vector3 pp, Vector2[] road) {
            Vector2 here = new Vector2(pp.x, pp.z);
            int near = -1; float nearSq = float.MaxValue;
            for (int i = 0; i < road.Length; i++) {
                float d = (road[i] - here).sqrMagnitude;
                if (d < nearSq) { nearSq = d; near = i; }
            }
            if (near < 0 || nearSq > 40000f) return;   // longe da estrada: nada
            // Makes up to six tries at a node 3 to 6 indices from the nearest one. A try is
            // rejected for end nodes, nodes within 230 of the origin (52900), distances outside
            // TravSpawnMin to 230, nodes within 50 of another traveler (2500), or a start point on
            // water.
            for (int att = 0; att < 6; att++) {
                int off = Random.Range(3, 7) * (Random.value < 0.5f ? -1 : 1);
                int k = near + off;
                if (k < 1 || k >= road.Length - 1) continue;
                if (road[k].sqrMagnitude < 52900f) continue;
                float dist = (road[k] - here).magnitude;
                if (dist < TravSpawnMin || dist > 230f) continue;
                bool busy = false;
                foreach (Traveler ot in travelers) {
                    if (ot.npc == null) continue;
                    if ((Combat.Flat(ot.npc.transform.position) - new Vector3(road[k].x, 0f, road[k].y)).sqrMagnitude < 2500f)
                    { busy = true; break; }
                }
                if (busy) continue;
                // With 65% odds the traveler walks back toward the player's node: a node ahead in
                // index (off > 0) gets dir -1.
                int dir = Random.value < 0.65f ? (off > 0 ? -1 : 1) : (off > 0 ? 1 : -1);   // 65% vem na direção do jogador
                if (k + dir < 0 || k + dir >= road.Length) continue;
                float side = Random.Range(NormDmg, 1.9f);
                Vector3 start = TravPoint(road, k, dir, side);
                if (gen.IsWater(start.x, start.z)) continue;
                SpawnTraveler(road, k, dir, side, start);
                return;
            }
        }

        void SpawnTraveler(Vector2[] road, int k, int dir, float side, Vector3 start) {
            travSerial++;
            // One System.Random, seeded from Unity's generator, feeds the kind, look, name, stock
            // and gear, so all of them come from a single stream.
            System.Random rnd = new System.Random(Random.Range(0, int.MaxValue));
            bool hasMerch = false;
            foreach (Traveler ot in travelers) if (ot.kind == 0) hasMerch = true;
            int kind = rnd.Next(6);
            // Only one kind-0 merchant may exist. When none exists, the extra 25% roll lifts the
            // merchant odds to 1/6 + 5/6 × 0.25 = 0.375.
            if (kind == 0 && hasMerch) kind = 1 + rnd.Next(5);   // só um mercador na estrada
            if (!hasMerch && rnd.NextDouble() < 0.25) kind = 0;  // dá preferência ao mercador
            int lr = rnd.Next(10);
            // lr 0–1 (20%) uses ElfNpcLook, lr 2–3 (20%) uses PrimNpcLook, and the remaining 60%
            // uses CharacterLook.RandomAny.
            CharacterLook lk = lr < 2 ? ElfNpcLook(rnd, -1) : lr < 4 ? PrimNpcLook(rnd, -1)
                                                                     : CharacterLook.RandomAny(rnd);
            bool fem = lk.gender == 1;                          // gênero e nome combinam com o corpo
            string nm = (fem ? TravNamesF : TravNamesM)[rnd.Next(TravNamesM.Length)];
            string role = (fem ? TravRoleF : TravRoleM)[kind];

            start.y = gen.Ground(start.x, start.z);
            Traveler tr = new Traveler();
            tr.idx = k + dir; tr.dir = dir; tr.kind = kind; tr.side = side;
            tr.y = start.y;
            // The merchant walks slowest at 1.35 and kind 4 fastest at 2.4; the others get a
            // random speed between 1.6 and 2.1.
            tr.speed = kind == 0 ? 1.35f : kind == 4 ? 2.4f : Random.Range(1.6f, 2.1f);
            tr.dest = TravDestination(road, k, dir);
            tr.target = TravPoint(road, tr.idx, dir, side);
            if (kind == 0) {                      // carregadora vende armas ambulantes (WShop)
                int[] stock = WShopTypesForTraveler(rnd, 6);
                // Save.level is rounded to a multiple of 5: level 23 becomes 4.6, then 5, then 25,
                // clamped to [5, LegendLevel]. The shop then offers 20, 25 and 30, floored at 1
                // and capped at 50.
                int lv = Mathf.Clamp(Mathf.RoundToInt(Save.level / 5f) * 5, 5, LegendLevel);
                tr.shop = new WeaponVendor {
                    name = nm, place = "Estrada principal", color = C("8a7a5c"),
                    traveler = true, markup = 1.25f,
                    seed = SkyLotPrice + (travSerial % 500),   // seed do estoque rotativo
                    levels = new int[] { Mathf.Max(1, lv - 5), lv, Mathf.Min(50, lv + 5) },
                    types = stock,
                    greet = "Psiu! Armas boas, preço de estrada. Compre agora: amanhã já estou em outra cidade."
                };
            }
            // Both lambdas capture this traveler object, so the dialog and the pose read its
            // current state rather than a copy taken at spawn.
            Traveler trRef = tr;
            Npc npc = MakeNpc(nm, role, start, lk, () => OpenTravelerDialog(trRef));
            npc.custom = (n, ph) => TravelerPose(trRef, n, ph);
            npc.model.root.rotation = Quaternion.LookRotation(
                Combat.Flat(tr.target - start).sqrMagnitude > 0.01f ? Combat.Flat(tr.target - start).normalized : Vector3.forward);
            tr.npc = npc;
            if (kind != 0) {                      // quem não tem nada a vender não é quest
                QuestCrystal qc = npc.GetComponentInChildren<QuestCrystal>();
                if (qc != null) Destroy(qc.gameObject);
            }
            // Takes the most recently added interactable as this traveler's interaction point;
            // StepTraveler moves it and RemoveTraveler unregisters it.
            tr.inter = interactables.Count > 0 ? interactables[interactables.Count - 1] : null;
            if (tr.shop != null) tr.shop.anchor = npc.transform;   // loja segue o mercador
            TravelerGear(tr, rnd);
            travelers.Add(tr);
        }

        // Estoque do mercador: no modo Jobs, as armas do ofício; depois, sorteadas do restante
        // (sem as removidas) até completar n.
        int[] WShopTypesForTraveler(System.Random rnd, int n)
        {
            List<int> drops = new List<int>();
            if (JobMode)
                foreach (int t in Jobs.Drops(Save.job)) drops.Add(t);

            List<int> pool = new List<int>();
            // Candidates are indices 0 to 41 in JobMode, or 0 to PStar − 1 otherwise plus
            // NewClassic. Both skip ids already taken as drops and ids that WeaponRegistry marks
            // removed.
            int classicN = JobMode ? 42 : PStar;
            for (int i = 0; i < classicN; i++)
                if (!drops.Contains(i) && !WeaponRegistry.Removed(i)) pool.Add(i);
            if (!JobMode) foreach (int t in WeaponRegistry.NewClassic)
                if (!drops.Contains(t) && !WeaponRegistry.Removed(t)) pool.Add(t);

            while (pool.Count > 0 && drops.Count < n)
            {
                int j = rnd.Next(pool.Count);
                drops.Add(pool[j]); pool.RemoveAt(j);
            }
            return drops.ToArray();
        }

        /// <summary>
        /// own ends up as the last city within 450 units (202500) of the start node. The walk along
        /// dir returns the first other city within 450. A start outside 400 units of the origin
        /// (160000) returns "Árvore-Mãe" when the walk reaches that ring, and anything else falls
        /// back to "a próxima cidade".
        /// </summary>
        string TravDestination(Vector2[] road, int k, int dir) {
            Vector2[] cities = WorldGen.Cities;
            int own = -1;
            for (int c = 0; c < cities.Length; c++)
                if ((road[k] - cities[c]).sqrMagnitude < 202500f) own = c;   // já é da cidade
            bool fromTree = road[k].sqrMagnitude < 160000f;
            for (int j = k; j >= 0 && j < road.Length; j += dir) {
                for (int c = 0; c < cities.Length; c++)
                    if (c != own && (road[j] - cities[c]).sqrMagnitude < 202500f)
                        return WorldGen.CityNames[c];
                if (!fromTree && road[j].sqrMagnitude < 160000f) return "Árvore-Mãe";
            }
            return "a próxima cidade";
        }

        /// <summary>
        /// Attaches voxel props by kind to the torso or right hand. The default branch covers kind
        /// 5 and any other value, and nothing is added when the model or torso is null.
        /// </summary>
        void TravelerGear(Traveler tr, System.Random rnd) {
            CharacterModel m = tr.npc.model;
            if (m == null || m.torso == null) return;
            Color wood = C("7a5236"), cloth = C("7a1422"), parch = C("c8b890");
            switch (tr.kind) {
            case 0:                               // mercadora: carga nas costas
                VoxelFactory.Cube(m.torso, new Vector3(0f, 0.4f, -0.36f), new Vector3(0.62f, 0.72f, GlBallR),
                    wood, false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(0f, 0.82f, -0.36f), new Vector3(RollTime, 0.2f, NarrOut),
                    parch, false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(GlBallR, NarrOut, -0.34f), new Vector3(0.1f, 0.5f, 0.1f),
                    C("8a7532"), false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(HomeSeaLevel, 0.95f, -0.4f), new Vector3(0.08f, 0.5f, 0.08f),
                    cloth, false, false, true, "v");
                break;
            case 1:                               // bordão com a pedra numa das mãos
                if (m.handR != null) {
                    VoxelFactory.Cube(m.handR, new Vector3(0f, 0.1f, 0.12f), new Vector3(0.09f, 2f, 0.09f),
                        wood, false, false, true, "v");
                    VoxelFactory.Cube(m.handR, new Vector3(0f, 1.12f, 0.12f), new Vector3(0.18f, 0.18f, 0.18f),
                        C("55d0d7"), true, false, false, "v");
                }
                break;
            case 2: {                             // espada nas costas
                Transform p = VoxelFactory.Pivot(m.torso, new Vector3(0f, 0.35f, HomeSeaLevel), "EspadaNasCostas");
                p.localRotation = Quaternion.Euler(0f, 0f, 35f);
                VoxelFactory.Cube(p, new Vector3(0f, 0.2f, 0f), new Vector3(0.07f, 0.9f, 0.14f),
                    parch, false, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(0f, -0.28f, 0f), new Vector3(HouseFloorY, 0.06f, 0.1f),
                    C("e2b65a"), false, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(0f, -0.42f, 0f), new Vector3(0.07f, 0.22f, 0.07f),
                    cloth, false, false, true, "v");
                break;
            }
            case 3: {                             // cantor: caixa do alaúde nas costas
                Transform p = VoxelFactory.Pivot(m.torso, new Vector3(0f, NarrOut, HomeSeaLevel), "AlaudeNasCostas");
                p.localRotation = Quaternion.Euler(0f, 0f, -30f);
                VoxelFactory.Cube(p, Vector3.zero, new Vector3(GlBallR, 0.46f, 0.12f),
                    C("a87a50"), false, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(0f, NarrIn, 0f), new Vector3(0.08f, 0.5f, 0.06f),
                    cloth, false, false, true, "v");
                break;
            }
            case 4: {                             // pregoeiro: estandarte enrolado na lateral
                VoxelFactory.Cube(m.torso, new Vector3(NarrOut, 0.05f, 0.05f), new Vector3(0.14f, GlBallR, 0.4f),
                    wood, false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(0.38f, 0.1f, 0.05f), new Vector3(0.02f, 0.12f, 0.2f),
                    Color.white, false, false, true, "v");
                break;
            }
            default: {                            // mensageiro: arco nas costas, bolsa na cintura
                Transform p = VoxelFactory.Pivot(m.torso, new Vector3(0f, 0.35f, -0.28f), "ArcoNasCostas");
                p.localRotation = Quaternion.Euler(0f, 0f, -25f);
                VoxelFactory.Cube(p, Vector3.zero, new Vector3(0.06f, 1f, 0.06f), cloth, false, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(0f, NarrIn, 0.08f), new Vector3(0.06f, 0.16f, 0.12f), cloth, false, false, true, "v");
                VoxelFactory.Cube(p, new Vector3(0f, -0.45f, 0.08f), new Vector3(0.06f, 0.16f, 0.12f), cloth, false, false, true, "v");
                VoxelFactory.Cube(m.torso, new Vector3(-0.22f, 0.4f, HomeSeaLevel), new Vector3(0.16f, 0.5f, 0.16f),
                    wood, false, false, true, "v");   // bolsa na cintura
                break;
            }
            }
        }

        void OpenTravelerDialog(Traveler tr) {
            if (tr == null || tr.npc == null) return;
            // The kind is clamped into the TravLines range, so any kind value picks a valid
            // greeting set.
            string[] greets = TravLines[Mathf.Clamp(tr.kind, 0, TravLines.Length - 1)];
            Dialog d = new Dialog { title = tr.npc.npcName + "  -  " + tr.npc.role,
                color = tr.kind == 0 ? WShopC : C("7a1422") };
            d.text = greets[Random.Range(0, greets.Length)] + "\nEstou indo para " + tr.dest + ".";
            if (tr.shop != null)
                d.Add("Ver as armas", () => { dialog = null; OpenWeaponShop(tr.shop); }).F();
            d.Add("Boa viagem!", () => Close());
            dialog = d;
        }

        /// <summary>
        /// Undoes every registration SpawnTraveler made, and closes the weapon shop window if it
        /// belongs to this traveler.
        /// </summary>
        void RemoveTraveler(int i) {              // chega na cidade, vai embora, ou é retomado
            Traveler tr = travelers[i];
            if (tr.inter != null) interactables.Remove(tr.inter);
            if (tr.npc != null) { npcs.Remove(tr.npc); Destroy(tr.npc.gameObject); }
            if (tr.shop != null && wshop == tr.shop) showWeaponShop = false;
            travelers.RemoveAt(i);
        }

        void ClearTravelers() {
            for (int i = travelers.Count - 1; i >= 0; i--) RemoveTraveler(i);
            // Once the loop has emptied the list, the reset timer makes the next spawn roll wait
            // 10 seconds after travelers are allowed again.
            travelers.Clear();
            travTimer = 10f;
        }

        /// <summary>
        /// Also drops the current vendor and the whole weaponVendors list, so a full teardown
        /// leaves no shop state behind.
        /// </summary>
        void TeardownTravelers() { ClearTravelers(); showWeaponShop = false; wshop = null; weaponVendors.Clear(); }
    }
}
