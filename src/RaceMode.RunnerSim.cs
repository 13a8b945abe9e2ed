/*
 * Runs the race mode's room flow and the per-runner movement simulation. RoomsUpdate drives host
 * migration and the quick queue on timers, calling MigrateFind or QuickStep, which end in NetJoin
 * or NetCreateRoom. SpawnRunner builds a runner's body, model and bubble, ice and wing extras at
 * its grid spot. ReadInput turns keys and gamepad into an RIn that Sim consumes. Sim counts down
 * the runner's timers, turns input into horizontal and vertical velocity, moves the
 * CharacterController and re-seats it on the ground through Probe. It then checks pads, hazards,
 * checkpoints and falls before picking an animation code and flag byte.
 */
using System;
using System.Linq;
using UnityEngine;
using Unity.Collections;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class RaceMode : MonoBehaviour, IHallMode
    {
        // ============================================================
        // salas: migração de anfitrião e fila rápida
        // ============================================================

        async void MigrateFind()
        {
            try
            {
                // Uses the same tag and count as QuickStep; state can change during the await,
                // hence the checks that follow.
                var rooms = await RoomService.Query(RoomTag, 7);
                // Drops the reply if migration was cancelled or a connection came up meanwhile, so
                // a late result cannot start a second join.
                if (!migrating || NetOn) return;
                foreach (var room in rooms)
                {
                    var info = ParseRoom(room);
                    // A room counts only if both its slot and owner match the recorded migration;
                    // unmatched results end the call, and RoomsUpdate calls again 3 s later.
                    if (info != null && info.slot == migrateSlot && info.owner == migrateHost)
                    {
                        // Joins with the migration password and the room's own title.
                        NetJoin(info.id, "", migratePass, info.title);
                        return;
                    }
                }
            }
            catch (Exception e) { Debug.LogWarning("[Corrida] procurar a sala nova: " + e.Message); }
        }

        void StartQuick()
        {
            // Ignored while a network operation is pending or already connected, so repeated
            // requests do not stack searches.
            if (netBusy || NetOn) return;
            quickMode = true; quickDenied = false;
            // Clearing the tried set lets a new queue run revisit rooms skipped by the previous
            // one.
            quickTried.Clear();
            st = St.Joining;
            roomTitle = "Fila rápida";
            netStatus = "Procurando uma sala...";
            // Zero leaves the timed retry in RoomsUpdate disarmed until a positive time is set.
            quickNextT = 0f;
            QuickStep();
        }

        async void QuickStep()
        {
            try
            {
                if (!RoomService.Ready) netStatus = "Conectando aos serviços...";
                var rooms = await RoomService.Query(RoomTag, 7);
                // Also checks running, so quitting or cancelling during the await leaves nothing
                // to do.
                if (!quickMode || NetOn || !running) return;
                var slots = new SlotInfo[SlotCount];
                // After Fill, a null entry is treated as a free slot, numbered i + 1 below.
                Fill(slots, rooms);
                // a sala esperando com mais gente, ainda não tentada
                SlotInfo best = null;
                foreach (var s in slots)
                {
                    // Skips rooms that are racing, locked, full or already tried in this run, so
                    // repeated failed joins walk through different rooms.
                    if (s == null || s.racing || s.locked || s.players >= s.max || quickTried.Contains(s.id)) continue;
                    // Strictly greater keeps the earliest slot on ties: with slots 2 and 5 both
                    // holding 3 players, slot 2 is chosen.
                    if (best == null || s.players > best.players) best = s;
                }
                if (best != null)
                {
                    // Recorded before joining so that if the join fails, the next QuickStep picks
                    // another candidate.
                    quickTried.Add(best.id);
                    netStatus = "Entrando na Sala " + best.slot + "...";
                    NetJoin(best.id, "", "", best.title);
                    return;
                }
                // nenhuma: abre a primeira vaga livre
                int free = -1;
                // Slots are 1-based: a free entry at index 0 becomes Sala 1.
                for (int i = 0; i < SlotCount; i++) if (slots[i] == null) { free = i + 1; break; }
                if (free < 0)
                {
                    quickMode = false;
                    st = St.Online;
                    netStatus = "Todas as 30 salas estão ocupadas. Tente de novo daqui a pouco.";
                    return;
                }
                netStatus = "Nenhuma sala esperando: abrindo a Sala " + free + "...";
                // Opens the first free slot under the queue title, with no password and 8 as the
                // player count.
                NetCreateRoom(free, "Fila rápida", "", 8, -1, true, true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Corrida] fila rápida: " + e.Message);
                // Any failure ends the queue and returns to the room list state instead of
                // retrying.
                quickMode = false;
                st = St.Online;
                netStatus = "Não foi possível procurar salas.";
            }
        }

        void CancelJoining()
        {
            // Both flags are cleared before leaving so RoomsUpdate and pending awaits stop acting
            // on the old search.
            quickMode = false; migrating = false;
            NetLeaveToRooms("");
        }

        void RoomsUpdate()
        {
            float now = Time.unscaledTime;
            // Migration advances only while disconnected and idle; a join or create in flight
            // holds it.
            if (migrating && !NetOn && !netBusy)
            {
                if (now > migrateUntil)
                {
                    migrating = false;
                    st = St.Online;
                    netStatus = "Não deu para trocar de anfitrião. Escolha uma sala.";
                    // roomsT is pushed far into the past, so any timer measured from it reads as
                    // long expired.
                    roomsT = -999f;
                }
                else if (now >= migrateNextT)
                {
                    // o novo anfitrião reabre a sala; os outros procuram por ela a cada 3 s
                    if (migrateMe)
                    {
                        // The new host creates exactly once; MaxValue blocks further tries until
                        // migration ends.
                        migrateNextT = float.MaxValue;
                        NetCreateRoom(migrateSlot, migrateTitle, migratePass, migrateMax, migrateTrack, migrateBots, migrateQuick);
                    }
                    else
                    {
                        // The next search is scheduled before starting this one, since MigrateFind
                        // is async and returns at its first await.
                        migrateNextT = now + 3f;
                        MigrateFind();
                    }
                }
            }
            // A positive quickNextT marks an armed retry; it is reset to zero before QuickStep so
            // the retry does not fire again next frame.
            if (quickMode && !NetOn && !netBusy && quickNextT > 0f && now >= quickNextT)
            {
                quickNextT = 0f;
                QuickStep();
            }
            // o anfitrião confere a sala no saguão a cada 20 s
            if (NetHost && st == St.Lobby && slotCheckAt > 0f && now >= slotCheckAt)
            {
                // Rescheduled before the check so it runs at most once per 20 s, not every frame.
                slotCheckAt = now + 20f;
                CheckSlotCollision();
            }
        }

        // ============================================================
        // personagens
        // ============================================================

        static int CharCount { get { return SurvivorsMode.ClassicChars.Length; } }
        /// <summary>
        /// Out-of-range indexes clamp to the first or last classic character.
        /// </summary>
        static SurvivorsCharacter CharDef(int i) { return SurvivorsMode.ClassicChars[Mathf.Clamp(i, 0, SurvivorsMode.ClassicChars.Length - 1)]; }
        static Color CharColor(int i) { return CharDef(i).color; }
        /// <summary>
        /// The index is clamped to 0..255 so it only touches the low byte added to the base.
        /// </summary>
        static uint PortraitId(int i) { return 0xC6B00000u + (uint)Mathf.Clamp(i, 0, 255); }
        /// <summary>Retrato do lugar do jogador.</summary>
        static Texture2D RunnerPortrait(Runner o) { return o == null || o.look == null ? null : HeadPortraits.Get(0xC6B10000u + (uint)Mathf.Clamp(o.seat, 0, 255), o.look); }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }
        /// <summary>
        /// Yaw is in degrees about Y: 0 faces +Z and 90 faces +X.
        /// </summary>
        static Vector3 Fwd(float yaw) { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }

        Runner SpawnRunner(int seat, string name, int ch, bool mine, bool bot, bool puppet,
            CharacterLook lookOverride = null, bool listed = true)
        {
            // An empty name becomes "?" and the character index is clamped to the available
            // characters.
            var r = new Runner
            {
                seat = seat, name = string.IsNullOrEmpty(name) ? "?" : name, ch = Mathf.Clamp(ch, 0, CharCount - 1),
                isMe = mine, bot = bot, puppet = puppet,
            };
            // com visual próprio, a cor vem do lugar
            r.color = lookOverride != null ? SeatColors[seat % SeatColors.Length] : CharColor(r.ch);
            GridSpot(seat, out var p, out float y);
            r.go = new GameObject("Corredor " + seat); r.go.transform.SetParent(root, false);
            r.go.transform.position = p; r.yaw = y;
            // Puppets get no CharacterController, so Sim returns at once for them.
            if (!puppet)
            {
                var cc = r.go.AddComponent<CharacterController>();
                cc.radius = GoodLate; cc.height = 1.7f; cc.skinWidth = 0.04f;
                // Half the height plus the skin width puts the capsule bottom just above the
                // origin: 0.85 + 0.04 = 0.89.
                cc.center = new Vector3(0f, 1.7f * 0.5f + 0.04f, 0f);
                // minMoveDistance 0 makes even tiny Move calls take effect, which the small
                // settling moves in Sim rely on.
                cc.slopeLimit = 55f; cc.stepOffset = 0.45f; cc.minMoveDistance = 0f;
                r.cc = cc;
                // os corpos não colidem entre si
                foreach (var o in runners) if (o.cc != null) Physics.IgnoreCollision(cc, o.cc, true);
            }
            r.vis = VoxelFactory.Pivot(r.go.transform, Vector3.zero, "Vis");
            r.vis.rotation = Quaternion.Euler(0f, y, 0f);
            var look = lookOverride ?? CharDef(r.ch).NewLook();
            r.look = look;
            r.m = VoxelFactory.BuildCharacter(r.vis, look, r.color);
            // Characters with a race scale above 1 are enlarged to 1.12; the 1.01 margin keeps a
            // scale of exactly 1 unchanged despite float noise.
            if (VoxelFactory.RaceScale(look) > 1.01f && r.m.root != null) r.m.root.localScale = Vector3.one * 1.12f;
            BuildRunnerExtras(r);
            r.boost = 1f;
            // Unlisted runners are not added to runners, so runners spawned later do not switch
            // off collision with them.
            if (listed) runners.Add(r);
            return r;
        }

        void GridSpot(int seat, out Vector3 pos, out float yaw)
        {
            // Four seats per row: seat 5 is row 1, column 1.
            int row = seat / 4, col = seat % 4;
            yaw = startYaw;
            var f = Fwd(startYaw);
            var rgt = Quaternion.Euler(0f, startYaw, 0f) * Vector3.right;
            // Columns sit 2.6 apart, centred by the -1.5 offset, at -3.9, -1.3, 1.3 and 3.9 to the
            // right of the start; rows start BoxRespawn behind it and step back 3.2 each. Seat 5
            // sits 1.3 to the left and BoxRespawn + 3.2 back, lifted 0.05.
            pos = startPos + rgt * ((col - 1.5f) * 2.6f) - f * (BoxRespawn + row * 3.2f) + Vector3.up * 0.05f;
        }

        // ============================================================
        // bolha, gelo e asas
        // ============================================================

        static Material AddMat()
        {
            // Cached in a static, so one material is shared by every bubble and ice blob.
            if (addMat != null) return addMat;
            // shader aditivo; sem ele, um unlit
            var sh = Resources.Load<Shader>("RennemexAdditive");
            // Falls back to an unlit colored material when the shader resource is missing.
            addMat = sh != null ? new Material(sh) : new Material(VoxelFactory.Unlit(new Color(0.4f, 0.8f, 1f)));
            return addMat;
        }

        /// <summary>Malha da bolha: uma caixa e, dentro dela, uma menor girada 45°.</summary>
        static Mesh BlobMesh()
        {
            if (blobMesh != null) return blobMesh;
            var mb = new WorldGen.MB();
            var glow = new Color(0.35f, 0.75f, 1f, 1f);
            WorldGen.BoxFaces(mb, new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), glow * 0.55f, false, true);
            // n marks where the inner box's vertices begin, so only those are rotated below.
            int n = mb.v.Count;
            WorldGen.BoxFaces(mb, new Vector3(-0.42f, -0.42f, -0.42f), new Vector3(0.42f, 0.42f, 0.42f), glow * 0.35f, false, true);
            var tiltc = Quaternion.Euler(45f, 45f, 0f);
            // Normals get the same rotation so shading matches the tilted faces.
            for (int i = n; i < mb.v.Count; i++) { mb.v[i] = tiltc * mb.v[i]; mb.n[i] = tiltc * mb.n[i]; }
            blobMesh = new Mesh { name = "RaceBlob" };
            blobMesh.SetVertices(mb.v); blobMesh.SetNormals(mb.n); blobMesh.SetColors(mb.c); blobMesh.SetTriangles(mb.lit, 0);
            blobMesh.RecalculateBounds();
            return blobMesh;
        }

        static Transform Blob(Transform parent, Vector3 lp, Vector3 scale, string name)
        {
            var go = new GameObject(name); go.transform.SetParent(parent, false);
            go.transform.localPosition = lp; go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = BlobMesh();
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = AddMat();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
            // Created inactive; nothing here enables it.
            go.SetActive(false);
            return go.transform;
        }

        void BuildRunnerExtras(Runner r)
        {
            // Wings attach to the torso when the built model has one, otherwise to the visual
            // pivot.
            var parent = r.m != null && r.m.torso != null ? r.m.torso : r.vis;
            r.wings = VoxelFactory.Pivot(parent, new Vector3(0f, 0.42f, -0.2f), "Asas");
            var wc = new Color(1f, 0.97f, 0.88f);
            // sd is -1 for the left wing and +1 for the right, mirroring every x offset.
            foreach (float sd in new[] { -1f, 1f })
            {
                var wg = VoxelFactory.Pivot(r.wings, new Vector3(sd * 0.12f, 0f, 0f), sd < 0f ? "AsaL" : "AsaR");
                VoxelFactory.Cube(wg, new Vector3(sd * 0.45f, 0.05f, 0f), new Vector3(0.8f, 0.14f, 0.06f), wc, true, false, false, "v");
                VoxelFactory.Cube(wg, new Vector3(sd * 0.4f, -0.12f, 0f), new Vector3(0.62f, 0.14f, 0.05f), wc * 0.92f, true, false, false, "v");
                VoxelFactory.Cube(wg, new Vector3(sd * 0.32f, -0.28f, 0f), new Vector3(0.42f, 0.12f, 0.05f), wc * 0.85f, true, false, false, "v");
            }
            r.wings.gameObject.SetActive(false);
            // The bubble is slightly larger than the ice block, and both are centred near
            // mid-body.
            r.bubble = Blob(r.vis, new Vector3(0f, 0.95f, 0f), new Vector3(1.6f, 2.2f, 1.6f), "Bolha");
            r.ice = Blob(r.vis, new Vector3(0f, 0.9f, 0f), new Vector3(1.25f, 2.05f, 1.25f), "Gelo");
        }

        void Teleport(Runner r, Vector3 p, float yaw)
        {
            if (r.go == null) return;
            // o CharacterController ligado desfaz a troca de posição: desliga durante o salto
            if (r.cc != null) r.cc.enabled = false;
            r.go.transform.position = p;
            if (r.cc != null) r.cc.enabled = true;
            // Clearing grounded and gCol makes the next Sim probe the ground again instead of
            // carrying a stale platform or surface.
            r.yaw = yaw; r.grounded = false; r.gCol = null;
        }

        // ============================================================
        // input
        // ============================================================

        RIn ReadInput(Runner r)
        {
            var o = new RIn();
            var pd = InputUtil.Pad(0);
            bool jump = InputUtil.KeyHeld(AVKey.Space) || pd.jump;
            // Edge detection updates jumpPrev before the control check, so holding jump through a
            // pause does not fire a jump when control returns.
            bool jumpPressed = jump && !jumpPrev;
            jumpPrev = jump;
            if (!CanControl || paused) return o;
            Vector2 k = InputUtil.WASD();
            // Whichever of keys and stick pushes harder wins, compared by squared length.
            if (pd.connected && pd.move.sqrMagnitude > k.sqrMagnitude) k = pd.move;
            Vector3 fwd = cam != null ? Flat(cam.transform.forward) : Fwd(r.yaw);
            // A camera looking straight down gives a near-zero flat forward; the runner's yaw is
            // used then.
            if (fwd.sqrMagnitude < 1e-4f) fwd = Fwd(r.yaw);
            fwd.Normalize();
            // Right is forward turned 90° clockwise seen from above: forward (0,0,1) gives right
            // (1,0,0).
            Vector3 rgt = new Vector3(fwd.z, 0f, -fwd.x);
            Vector3 dir = rgt * k.x + fwd * k.y;
            // Diagonal keys give length √2; normalizing keeps the same top speed as straight
            // input, while partial stick values stay analog.
            if (dir.sqrMagnitude > 1f) dir.Normalize();
            o.move = dir;
            o.jump = jumpPressed;
            o.jumpHeld = jump;
            o.dash = InputUtil.KeyDown(AVKey.Shift) || pd.dodge;
            o.use = InputUtil.KeyDown(AVKey.E) || InputUtil.MouseDown(0) || pd.skill1 || pd.ult;
            o.swap = InputUtil.KeyDown(AVKey.Q) || pd.skill2;
            return o;
        }

        // ============================================================
        // sondas de solo
        // ============================================================

        /// <summary>Solo: a esfera parte de meio metro acima dos pés e devolve o acerto mais
        /// próximo, ignorando triggers e corpos de corredores.</summary>
        static bool Probe(Vector3 feet, float dist, out RaycastHit best)
        {
            // Results fill the shared static probeHits buffer, so hits beyond its length are
            // dropped.
            int n = Physics.SphereCastNonAlloc(feet + Vector3.up * 0.5f, ProbeR, Vector3.down,
                                               probeHits, dist + ProbeLift, ~0, QueryTriggerInteraction.Ignore);
            best = default; float bd = float.MaxValue; bool found = false;
            for (int i = 0; i < n; i++)
            {
                var h = probeHits[i];
                // Runner capsules are skipped so runners never stand on each other.
                if (h.collider == null || h.collider is CharacterController) continue;
                // distance 0 = esfera começando dentro de algo: não conta como chão
                if (h.distance <= 0f) continue;
                if (h.distance < bd) { bd = h.distance; best = h; found = true; }
            }
            return found;
        }
        // raio do mundo (sem trigger e sem corpo de corredor)
        static bool RayWorld(Vector3 o, Vector3 dir, float dist, out RaycastHit hit)
        {
            return Physics.Raycast(o, dir, out hit, dist, ~0, QueryTriggerInteraction.Ignore)
                   && !(hit.collider is CharacterController);
        }
        /// <summary>
        /// Counts a timer down to zero without going negative; values already at or below zero are
        /// left alone.
        /// </summary>
        static void Dec(ref float v, float dt) { if (v > 0f) v = Mathf.Max(0f, v - dt); }

        void Sim(Runner r, RIn inp, float dt, float t)
        {
            // Puppets and runners without a body are not simulated.
            if (r.go == null || r.cc == null) return;
            var tf = r.go.transform;
            // antes da largada: fica parado, assentado no chão
            if (t < 0f) { r.hv = Vector3.zero; r.vy = 0f; r.cc.Move(Vector3.down * 0.08f); r.grounded = true; r.animSpeed = 0f; r.anim = 0; UpdateFlags(r); return; }
            // A runner waiting to respawn is held still; when the wait runs out, 1.2 s of
            // invulnerability start.
            if (r.respawnT > 0f)
            {
                r.respawnT -= dt; r.hv = Vector3.zero; r.vy = 0f; r.animSpeed = 0f; r.anim = 0;
                if (r.respawnT <= 0f) r.invulnT = 1.2f;
                UpdateFlags(r);
                return;
            }
            Dec(ref r.boostT, dt); Dec(ref r.speedT, dt); Dec(ref r.shieldT, dt); Dec(ref r.slowT, dt);
            Dec(ref r.freezeT, dt); Dec(ref r.slipT, dt); Dec(ref r.stunT, dt); Dec(ref r.wingsT, dt);
            Dec(ref r.magnetT, dt); Dec(ref r.invulnT, dt); Dec(ref r.padCd, dt); Dec(ref r.flipT, dt); Dec(ref r.landT, dt);
            // A queued dash extends the boost timer but never shortens it.
            if (r.pendingDash > 0f)
            {
                r.boostT = Mathf.Max(r.boostT, r.pendingDash);
                r.pendingDash = 0f;
                if (r == me) Fx.SpeedLines(0.8f, Gui.Accent);
            }
            // Charge regenerates until the runner finishes and caps at 3, so at most three dashes
            // of cost 1 can be stored.
            if (!r.finished) r.boost = Mathf.Min(3f, r.boost + dt * BoostRegen);
            if (r.magnetT <= 0f) r.magnetTarget = null;

            // ---- plataforma móvel ----
            if (r.grounded && r.gCol != null && platByCol.TryGetValue(r.gCol, out var pl))
            {
                // Carry gives where the platform moved the feet this tick; the offset goes through
                // Move so walls still block it, and the platform's yaw change turns the runner
                // with it.
                var p0 = tf.position; var c = pl.Carry(p0);
                var off = c - p0;
                if (off.sqrMagnitude > 1e-8f) r.cc.Move(off);
                r.yaw += pl.dYaw;
            }

            bool frozen = r.freezeT > 0f, stunned = r.stunT > 0f, slipping = r.slipT > 0f;
            // só quem não está congelado, tonto, escorregando nem chegou controla o corpo
            bool alive = !frozen && !stunned && !slipping && !r.finished;

            var surf = default(Surf);
            // Surfaces are looked up by the collider stood on; off the ground or on an unknown
            // collider, the default Surf with kind 0 is used.
            if (r.grounded && r.gCol != null) surfs.TryGetValue(r.gCol, out surf);
            bool ice = surf.kind == 1;
            // Ice counts as a slide on slopes steeper than about 14°, where normal.y drops below
            // 0.97.
            bool slide = surf.kind == 2 || (ice && r.gNormal.y < 0.97f);

            // A dash needs a full charge and a boost nearly over (under 0.15 s left), so dashes
            // chain only at the tail of the previous one.
            if (alive && inp.dash && r.boost >= 1f && r.boostT < 0.15f) StartDash(r);
            // The swap happens only when the second slot holds an item; -1 marks an empty slot.
            if (inp.swap && r.item1 >= 0) { int tmp = r.item0; r.item0 = r.item1; r.item1 = tmp; }
            if (inp.use && !frozen && r.item0 >= 0 && r.rollT <= 0f) UseItem(r);

            // velocidade alvo
            float targetS = RunSpeed;
            // Priority: boost or speed item, then magnet, then wings; slow halves whatever was
            // chosen, and finishing overrides everything with a walk.
            if (r.boostT > 0f || r.speedT > 0f) targetS = FastSpeed;
            else if (r.magnetT > 0f) targetS = 15.5f;
            else if (r.wingsT > 0f) targetS = 13.5f;
            if (r.slowT > 0f) targetS *= 0.5f;
            if (r.finished) targetS = 3.5f;

            var target = Vector3.zero;
            if (alive || r.finished)
            {
                Vector3 want = inp.move; want.y = 0f;
                float k = Mathf.Min(1f, want.magnitude);
                // During boost the runner always runs at full speed, along the stick if pushed
                // past 0.2 and straight ahead otherwise.
                if (r.boostT > 0f && !r.finished) { want = k > 0.2f ? want / Mathf.Max(1e-3f, want.magnitude) : Fwd(r.yaw); k = 1f; }
                if (r.magnetT > 0f && r.magnetTarget != null && r.magnetTarget.go != null)
                {
                    var toT = Flat(r.magnetTarget.Pos - r.Pos);
                    if (toT.sqrMagnitude > 1f)
                    {
                        // Steers 65% of the way toward the magnet target, and only while it is
                        // more than 1 unit away on the flat.
                        want = Vector3.Slerp(k > 0.2f ? want / Mathf.Max(1e-3f, want.magnitude) : Fwd(r.yaw), toT.normalized, 0.65f);
                        k = 1f;
                    }
                }
                if (k > 0.01f) target = want.normalized * (targetS * k);
            }

            // Normal ground changes velocity by 7.5 in a tenth of a second (75 × 0.1), ice by only
            // 0.9.
            float accel = r.grounded ? (ice ? 9f : slide ? 26f : 75f) : (r.wingsT > 0f ? 34f : 30f);
            float natural = r.grounded ? (ice ? 2.5f : slide ? 3f : 48f) : 5f;
            // Frozen runners cannot accelerate and coast to a stop; on normal ground the coasting
            // rate is OrbSpeed.
            if (frozen) { accel = 0f; natural = r.grounded ? (ice ? 2f : OrbSpeed) : 2f; }

            float curSpeed = r.hv.magnitude;
            if (target.sqrMagnitude > 1e-4f)
            {
                // sai do boost devagar em vez de cortar na hora
                if (curSpeed > targetS && Vector3.Dot(r.hv, target) > 0f)
                {
                    float decel = r.grounded ? (slide ? 1.5f : 9f) : 2f;
                    // When already faster than the target in the same direction, the target length
                    // becomes curSpeed - decel·dt. At 20 with a target of 10 on normal ground,
                    // speed drops 9 per second instead of snapping to 10.
                    target = target.normalized * Mathf.Max(target.magnitude, curSpeed - decel * dt);
                }
                r.hv = Vector3.MoveTowards(r.hv, target, accel * dt);
            }
            else r.hv = Vector3.MoveTowards(r.hv, Vector3.zero, natural * dt);

            // Slipping spins fast and brakes at 6 per second even with input; a stun spins slower;
            // otherwise spin resets.
            if (slipping) { r.spin += dt * 900f; r.hv = Vector3.MoveTowards(r.hv, Vector3.zero, 6f * dt); }
            else if (stunned) r.spin += dt * 540f;
            else r.spin = 0f;

            // rampa: a gravidade puxa ladeira abaixo, mais forte no deslize e no gelo
            if (r.grounded && r.gNormal.y < 0.985f && r.gNormal.y > 0.5f)
            {
                var along = Vector3.ProjectOnPlane(Vector3.down, r.gNormal);
                float k = slide ? 1f : ice ? 0.8f : 0.25f;
                // Only slopes between normal.y 0.5 and 0.985 (about 10° to 60°) pull, at 36 per
                // second scaled by 1 for slides, 0.8 for ice and 0.25 otherwise; 484 is 22
                // squared.
                r.hv += Flat(along) * (36f * k * dt);
                // cap do deslize
                if (slide && r.hv.sqrMagnitude > 484f) r.hv = r.hv.normalized * 22f;
            }

            // ---- salto e gravidade ----
            r.jumpedNow = false;
            // Standing refreshes 0.12 s of coyote time and one air jump; time in the air counts
            // up.
            if (r.grounded) { r.coyote = 0.12f; r.airJumps = 1; r.airT = 0f; }
            else { r.coyote -= dt; r.airT += dt; }
            // A press is buffered for 0.14 s, so pressing just before landing still jumps.
            if (inp.jump) r.jumpBuf = 0.14f; else r.jumpBuf -= dt;
            if (alive && r.jumpBuf > 0f)
            {
                // A ground or coyote jump comes first; a double jump needs a fresh press this
                // tick; with wings, each press gives at least 7.5 upward.
                if (r.grounded || r.coyote > 0f) { r.vy = 12.5f; Jumped(r, false); }
                else if (inp.jump && r.airJumps > 0) { r.airJumps--; r.vy = 11f; Jumped(r, true); }
                else if (inp.jump && r.wingsT > 0f) { r.vy = Mathf.Max(r.vy, 7.5f); Jumped(r, false); }
            }
            // Gravity applies only in the air or on the jump tick; on the ground vy is held at -4
            // so each Move presses into the floor and keeps Below reported.
            if (!r.grounded || r.jumpedNow)
            {
                float g = 36f;
                // Falling uses 1.35× gravity, and releasing jump while rising doubles it so short
                // taps give short jumps; wings cut falling gravity to 0.18× and cap descent at
                // 2.6, and 38 caps any fall.
                if (r.vy < 0f) g *= 1.35f; else if (!inp.jumpHeld && !r.jumpedNow) g *= 2f;
                if (r.wingsT > 0f && r.vy < 0f) g *= 0.18f;
                r.vy -= g * dt;
                if (r.wingsT > 0f) r.vy = Mathf.Max(r.vy, -2.6f);
                r.vy = Mathf.Max(r.vy, -38f);
            }
            else r.vy = -4f;

            // no chão inclinado, o corpo acompanha a rampa
            var move = r.hv;
            // Projecting onto the ground plane and restoring the length keeps the same speed along
            // a ramp instead of pushing into or off it.
            if (r.grounded && !r.jumpedNow && r.gNormal.y < 0.999f && move.sqrMagnitude > 1e-4f)
                move = Vector3.ProjectOnPlane(move, r.gNormal).normalized * move.magnitude;
            var disp = move * dt + Vector3.up * (r.vy * dt);
            // esteira: soma a velocidade da superfície
            bool ridingWind = r.grounded && surf.kind == 3;
            if (ridingWind) disp += surf.vel * dt;
            var before = tf.position;
            // One Move per tick; the returned flags drive the head, wall and ground handling
            // below.
            var flags = r.cc.Move(disp);
            var after = tf.position;
            bool wasGround = r.grounded;
            // ---- bateu a cabeça: corta a subida ----
            if ((flags & CollisionFlags.Above) != 0 && r.vy > 0f) r.vy = 0f;
            if ((flags & CollisionFlags.Sides) != 0)
            {
                // parede: fica só a velocidade que de fato andou, sem a da esteira
                var blocked = Flat(after - before) / Mathf.Max(0.0001f, dt);
                // The conveyor's velocity is removed so the wall-clipped speed does not keep the
                // belt's push as the runner's own.
                if (ridingWind) blocked -= Flat(surf.vel);
                // Clamped to the previous speed so the measured movement can never add speed.
                r.hv = Vector3.ClampMagnitude(blocked, r.hv.magnitude);
                // no ar, contra uma beirada: ajuda a subir
                if ((flags & CollisionFlags.Below) == 0 && r.vy < 6f && target.sqrMagnitude > 1f) LedgeAssist(r, target.normalized);
            }
            r.grounded = false;
            // The ground check also runs when the runner was grounded and is not rising, so
            // stepping down small drops or slopes keeps contact instead of spending a tick in the
            // air.
            if ((flags & CollisionFlags.Below) != 0 || (wasGround && !r.jumpedNow && r.vy <= 0f))
            {
                // a sonda pega a normal do chão e, se sobrou folga, assenta o corpo
                if (Probe(tf.position, (flags & CollisionFlags.Below) != 0 ? 0.25f : 0.6f, out var hit) && hit.normal.y > 0.55f)
                {
                    // seat is the gap under the feet once the probe lift is removed; above 2 cm
                    // without contact, the body is moved down onto the ground.
                    float seat = hit.distance - ProbeLift;
                    if ((flags & CollisionFlags.Below) == 0 && seat > 0.02f) r.cc.Move(Vector3.down * (seat + 0.01f));
                    r.grounded = true; r.gNormal = hit.normal; r.gCol = hit.collider;
                }
                else if ((flags & CollisionFlags.Below) != 0) // chão que a sonda não achou
                { r.grounded = true; r.gNormal = Vector3.up; r.gCol = null; }
            }
            // Airborne runners drop their ground collider, so platforms and surfaces stop acting
            // on them.
            if (!r.grounded) { r.gCol = null; r.gNormal = Vector3.up; }

            // Passes this tick's vy before Landed resets it; falls faster than 15 trigger the
            // landing effects.
            if (r.grounded && !wasGround) Landed(r, fallV: r.vy);

            // virada suave: segue a velocidade
            var horiz = r.hv;
            if (horiz.sqrMagnitude > 0.5f && !slipping && !frozen && !stunned)
            {
                float want2 = Mathf.Atan2(horiz.x, horiz.z) * Mathf.Rad2Deg;
                // Exponential smoothing covers 1 - e^(-18·dt) of the remaining angle each tick,
                // about 26% at 60 fps, so the turn rate barely depends on frame rate.
                r.yaw = Mathf.LerpAngle(r.yaw, want2, 1f - Mathf.Exp(-dt * 18f));
            }

            // ---- colisões ----
            Vector3 fp = tf.position;
            PadCheck(r, fp);
            // Hazards are skipped during invulnerability and while stunned, so a hit cannot stack
            // on a stun.
            if (r.invulnT <= 0f && r.stunT <= 0f) HazardCheck(r, fp, t);
            TileTouch(fp, t);
            UpdateProgress(r);
            // ---- checkpoints ----
            if (!r.finished)
            {
                // Several checkpoints can pass in one tick, each within 0.5 of its distance, but
                // only while the feet are within 6 units of centerY.
                while (r.cp + 1 < cpCount
                       && r.progress >= cpDist[r.cp + 1] - 0.5f
                       && Mathf.Abs(fp.y - r.centerY) < 6f)
                {
                    // Passing a checkpoint clears stuckCount.
                    r.cp++; r.stuckCount = 0;
                    if (r == me) { Toast("CHECKPOINT " + r.cp + "/" + (cpCount - 1), new Color(0.6f, 1f, 0.75f), 1.1f); Sfx.Play(Snd.Coin, 0.5f, 1.4f, 0f); }
                }
                // Finishing needs both the finish distance and the last checkpoint, so progress
                // alone cannot finish.
                if (r.progress >= finishDist && r.cp >= cpCount - 1)
                    LocalFinished(r, t);
            }
            // Dropping 8 below centerY, or 12 below minY, respawns the runner.
            if (fp.y < r.centerY - 8f) Respawn(r, true);
            else if (fp.y < minY - 12f) Respawn(r, true);

            // animação
            r.animSpeed = r.hv.magnitude;
            // Priority: frozen, stunned, slipping, then airborne states (wings, flip, rising,
            // falling), then the ground states for finished, sliding, running and standing.
            r.anim = frozen ? (byte)7 : stunned ? (byte)5 : slipping ? (byte)11
                   : (!r.grounded ? (byte)(r.wingsT > 0f ? 6 : (r.flipT > 0f ? 10 : r.vy > 0f ? (byte)2 : (byte)3))
                   : (r.finished && r.animSpeed < 2.5f ? (byte)9
                   : slide && r.animSpeed > 6f ? (byte)4 : r.animSpeed > 0.8f ? (byte)(r.boostT > 0f || r.speedT > 0f ? 8 : 1) : (byte)0));
            UpdateFlags(r);
            // Only runners with an ai run the stuck check.
            if (r.ai != null) BotStuck(r, dt);
        }

        void UpdateFlags(Runner r)
        {
            // One bit per state, so all eight fit in a byte: a shielded runner with wings has
            // 0x03.
            byte f = 0;
            if (r.shieldT > 0f) f |= 0x01;
            if (r.wingsT > 0f) f |= 0x02;
            if (r.freezeT > 0f) f |= 0x04;
            if (r.slowT > 0f) f |= 0x08;
            if (r.boostT > 0f || r.speedT > 0f) f |= 0x10;
            if (r.finished) f |= 0x20;
            if (r.respawnT > 0f || r.invulnT > 0f) f |= 0x40;
            if (r.magnetT > 0f) f |= 0x80;
            r.flags = f;
        }

        // ============================================================
        // efeitos
        // ============================================================

        void StartDash(Runner r)
        {
            // Costs one charge and sets a 1 s boost; Sim checks for a full charge before calling.
            r.boost -= 1f; r.boostT = 1f;
            if (r == me) { Fx.SpeedLines(1f, new Color(1f, 0.9f, 0.5f)); Sfx.Play(Snd.Sprint, 0.6f, 1.05f, 0.06f); }
            if (Near(r.Pos, 40f)) Fx.Burst(r.Pos + Vector3.up * 0.3f, new Color(1f, 0.9f, 0.55f), 10, 5f, 0.14f, GoodLate, 6f, 0.6f);
        }

        void Jumped(Runner r, bool dbl)
        {
            // Clearing grounded, gCol and coyote at once blocks a second ground jump this tick,
            // and jumpedNow makes gravity apply on the jump tick.
            r.jumpBuf = 0f; r.coyote = 0f; r.grounded = false; r.jumpedNow = true; r.gCol = null;
            // Only double jumps set flipT, which selects the airborne flip animation in Sim.
            if (dbl) r.flipT = 0.42f;
            if (r == me) Sfx.Play(dbl ? Snd.BagCatch : Snd.Dart, dbl ? 0.35f : 0.22f, dbl ? 1.5f : 1.8f, 0.06f);
            if (dbl && Near(r.Pos, 30f)) Fx.Ring(r.Pos, 0.3f, new Color(1f, 1f, 1f, 0.8f), 16, 5f, 0.1f, 0.18f, 0.3f);
        }

        void Landed(Runner r, float fallV)
        {
            // Resets vertical speed to the same -4 press-down that Sim holds on the ground.
            r.vy = -4f;
            if (fallV < -15f)
            {
                r.landT = 0.18f;
                if (r == me) Sfx.Play(Snd.Land, 0.35f, 1.2f, 0.06f);
                if (Near(r.Pos, 30f)) Fx.Burst(r.Pos + Vector3.up * 0.1f, new Color(0.85f, 0.8f, 0.7f), 8, 4f, 0.13f, 0.35f, 8f, 0.6f);
            }
        }
    }
}
