/*
 * Simulates the survival mode's wandering animals and keeps a top-down map with a fog of
 * exploration. SvSpawnAnimal builds a model and adds an SvAnimal to svAnimals. SvUpdateAnimals
 * moves those animals each frame, applies the player's delayed hit, and hands kills to
 * SvAnimalDied for drops and XP. SvMapTick runs the map side: it collects background map builds
 * through SvmPumpTex and SvmPumpDetail, and it marks fog cells around the player in a 128×128 bit
 * array that is saved as base64 on svInv.fog. SvmRebuildFogTex turns that bit array into the
 * overlay texture. SvmBuild is the pure, multithreaded pixel generator behind both map textures.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // --- Animais ---
        private void SvSpawnAnimal(int kind, Vector3 pos, bool snow)
        {
            // With no svRoot nothing is created and nothing is added to svAnimals.
            if (svRoot == null) return;
            var go = new GameObject("Bicho_" + SvAnimalNames[kind]);
            go.transform.SetParent(svRoot, false);
            go.transform.position = pos; go.transform.rotation = Quaternion.Euler(0, Random.value * 360f, 0);
            var body = VoxelFactory.Pivot(go.transform, Vector3.zero, "Body");
            // The timer, phase and eggT values are random so that animals spawned together don't
            // wander, bob or lay eggs in step.
            var a = new SvAnimal { kind = kind, t = go.transform, body = body, target = pos,
                timer = Random.Range(1f, 4f), phase = Random.value * 10f, eggT = Random.Range(60f, 140f) };
            // Kinds 0 and 1 reuse the Critter model and its animation, so these animals have a.cr
            // set and no legs or head of their own. The other kinds build their own cube models
            // below.
            if (kind <= 1)
            {
                var c = new Critter { kind = kind == 0 ? CritterKind.Deer : CritterKind.Rabbit, t = go.transform, body = body,
                    target = pos, phase = a.phase, speed = kind == 0 ? 2.2f : 3.2f };
                // Tipo 0 é o cervo e tipo 1 o coelho (SvAnimalNames): o modelo e o CritterKind combinam.
                if (kind == 1) WildlifeModels.Rabbit(c, snow); else WildlifeModels.Deer(c, Random.value < 0.15f);
                // The walk speed is copied from the Critter, so wandering and the model animation
                // use the same value.
                a.cr = c; a.hp = kind == 0 ? 60f : 18f; a.speed = c.speed;
            }
            else if (kind == 2)
            {
                // Kind 2 is a four-legged cube model with 35 hp. Its head and legs are pivots, so
                // SvUpdateAnimals can rotate them.
                var b = VoxelFactory.Hex("f2efe8"); var fa = VoxelFactory.Hex("e2ded4"); var dark = VoxelFactory.Hex("3a3030");
                VoxelFactory.Cube(body, new Vector3(0f, 0.75f, 0), new Vector3(0.8f, 0.62f, 1.1f), b);
                VoxelFactory.Cube(body, new Vector3(0f, 1.08f, 0.05f), new Vector3(0.66f, 0.2f, 0.9f), fa);
                foreach (float tx in new float[] { -0.36f, 0.36f })
                    VoxelFactory.Cube(body, new Vector3(tx, 0.78f, 0.1f), new Vector3(0.14f, 0.5f, 0.8f), fa);
                var hd = VoxelFactory.Pivot(body, new Vector3(0f, 0.95f, 0.62f), "Head");
                VoxelFactory.Cube(hd, new Vector3(0, 0, 0.12f), new Vector3(0.36f, 0.36f, 0.36f), dark);
                VoxelFactory.Cube(hd, new Vector3(0, 0.2f, 0.08f), new Vector3(0.44f, 0.16f, 0.32f), b);
                foreach (float ex in new float[] { -0.1f, 0.1f })
                    VoxelFactory.Cube(hd, new Vector3(ex, 0.05f, 0.31f), new Vector3(0.06f, 0.06f, 0.02f), Color.white, true);
                foreach (float bx in new float[] { -0.24f, 0.24f })
                    VoxelFactory.Cube(hd, new Vector3(bx, 0.08f, 0.05f), new Vector3(0.14f, 0.08f, 0.18f), dark);
                a.head = hd;
                a.legs = new Transform[4]; int k = 0;
                // Leg order is front-left, front-right, back-left, back-right. The gait formula in
                // SvUpdateAnimals depends on this order.
                foreach (var (px, pz) in new[] { (-0.25f, 0.35f), (0.25f, 0.35f), (-0.25f, -0.35f), (0.25f, -0.35f) })
                {
                    var l = VoxelFactory.Pivot(body, new Vector3(px, 0.48f, pz), "Leg");
                    VoxelFactory.Cube(l, new Vector3(0, -0.22f, 0), new Vector3(0.14f, 0.46f, 0.14f), dark);
                    a.legs[k++] = l;
                }
                a.hp = 35f; a.speed = 1.6f;
            }
            else
            {
                // Every kind above 2 falls through to this two-legged model with 12 hp. Only kind
                // 3 also gets the egg timer in SvUpdateAnimals.
                var y = VoxelFactory.Hex("f6f2ea"); var yl = VoxelFactory.Hex("f2b43a"); var dk = VoxelFactory.Hex("e03a2a");
                VoxelFactory.Cube(body, new Vector3(0f, 0.36f, 0), new Vector3(0.34f, 0.3f, 0.44f), y);
                VoxelFactory.Cube(body, new Vector3(0f, 0.44f, -0.25f), new Vector3(0.22f, 0.26f, 0.12f), y);
                foreach (float tx in new float[] { -0.19f, 0.19f })
                    VoxelFactory.Cube(body, new Vector3(tx, 0.38f, -0.02f), new Vector3(0.05f, 0.2f, 0.3f), VoxelFactory.Hex("e8e2d6"));
                var hd = VoxelFactory.Pivot(body, new Vector3(0f, 0.56f, 0.2f), "Head");
                VoxelFactory.Cube(hd, new Vector3(0, 0.06f, 0.02f), new Vector3(0.2f, 0.22f, 0.2f), y);
                VoxelFactory.Cube(hd, new Vector3(0, 0.2f, 0.02f), new Vector3(0.06f, 0.08f, 0.14f), dk);
                VoxelFactory.Cube(hd, new Vector3(0, 0.04f, 0.15f), new Vector3(0.08f, 0.06f, 0.08f), yl);
                VoxelFactory.Cube(hd, new Vector3(0, -0.04f, 0.13f), new Vector3(0.05f, 0.07f, 0.03f), dk);   // boca
                foreach (float ex in new float[] { -0.07f, 0.07f })
                    VoxelFactory.Cube(hd, new Vector3(ex, 0.09f, 0.12f), new Vector3(0.03f, 0.03f, 0.02f), Color.black, true);
                a.head = hd;
                a.legs = new Transform[2];
                for (int k = 0; k < 2; k++)
                {
                    var l = VoxelFactory.Pivot(body, new Vector3(k == 0 ? -0.08f : 0.08f, 0.22f, 0), "Leg");
                    VoxelFactory.Cube(l, new Vector3(0, -0.1f, 0), new Vector3(0.04f, 0.2f, 0.04f), yl);
                    VoxelFactory.Cube(l, new Vector3(0, -0.2f, 0.04f), new Vector3(0.1f, 0.02f, 0.12f), yl); // pe
                    a.legs[k] = l;
                }
                a.hp = 12f; a.speed = 1.8f;
            }
            svAnimals.Add(a);
        }

        /// <summary>
        /// Runs once per frame with the player's position pp. The loop walks backwards because
        /// killed or destroyed animals are removed with RemoveAt while iterating.
        /// </summary>
        private void SvUpdateAnimals(Vector3 pp, float dt)
        {
            float now = Time.time;
            bool busy = player != null && player.Busy;
            // The hit is scheduled only on the rising edge of player.Busy (false to true). Holding
            // Busy does not repeat the hit.
            if (busy && !svWasBusy) svHitAt = now + 0.14f; // o golpe acerta com pequeno atraso depois de começar
            svWasBusy = busy;
            // hitNow is true for exactly one call, because svHitAt is reset to -1 right away.
            bool hitNow = svHitAt > 0f && now >= svHitAt;
            if (hitNow) svHitAt = -1f;
            int w = SvHeld, wk = SvItems.WeaponKind(w);
            // Weapon kinds 2 and 4 count as ranged. They reach 18 m but need a narrow cone (dot >
            // 0.85, about ±32°). Melee reaches 4.2 m for kind 1 and 3.2 m for the others, in a
            // wide cone (dot > 0.3, about ±72°).
            bool ranged = SvItems.IsWeapon(w) && (wk == 2 || wk == 4);
            // dano só no instante do hit, dentro do alcance da arma, ângulo na frente do jogador
            for (int i = svAnimals.Count - 1; i >= 0; i--)
            {
                var a = svAnimals[i];
                // An animal whose GameObject was destroyed elsewhere is dropped from the list
                // here.
                if (a.t == null) { svAnimals.RemoveAt(i); continue; }
                // to is the flat vector from the player to the animal. It drives both the hit test
                // and the flee direction.
                Vector3 ap = a.t.position, to = Combat.Flat(ap - pp); float dist = to.magnitude;
                if (hitNow && player != null && SvItems.IsWeapon(w))
                {
                    float range = ranged ? 18f : (wk == 1 ? 4.2f : 3.2f);
                    // When the animal stands on the player (dist ≤ 0.01), dot is 1, so it always
                    // counts as in front.
                    float dot = dist > 0.01f ? Vector3.Dot(to / dist, Combat.Flat(player.facing).normalized) : 1f;
                    if (dist < range && dot > (ranged ? 0.85f : 0.3f) && Mathf.Abs(ap.y - pp.y) < 3f)
                    {
                        // Example: DmgOut 1 and SvNode(PHay) = 2 give 22 × 1.16 = 25.52, shown as
                        // "26".
                        float dmg = 22f * player.DmgOut * (1f + SvNode(PHay) * 0.08f);
                        // A hit forces 6 s of fleeing, which is longer than the 3 s that proximity
                        // alone triggers.
                        a.hp -= dmg; a.flee = 6f;
                        using (NetSync.Scope _f = NetSync.Local()) Fx.Burst(ap + Vector3.up * 0.6f, new Color(0.9f, 0.3f, 0.3f), 8, 3f, 0.08f, 0.4f, 9f, 0.6f);
                        Fx.Text(Mathf.RoundToInt(dmg).ToString(), ap + Vector3.up * 1.4f, Color.white, 0.6f, 0.7f);
                        Sfx.Play(Snd.Hit, 0.5f, 1.2f, 0.06f);
                        if (a.hp <= 0f) { SvAnimalDied(a); Destroy(a.t.gameObject); svAnimals.RemoveAt(i); continue; }
                    }
                }
                // The proximity flee starts only when no flee is already running. It does not
                // extend an active flee.
                if (dist < (a.kind == 2 ? 3.5f : 7f) && a.flee <= 0f && player != null && player.IsAlive) a.flee = 3f; // byte foge menos
                // fleeing is read before the timer is decremented, so an animal still counts as
                // fleeing on the frame its timer runs out.
                bool fleeing = a.flee > 0f;
                if (a.flee > 0f) a.flee -= dt;
                a.timer -= dt;
                // While fleeing, the target is reset every frame to 6 m straight away from the
                // player.
                if (fleeing) a.target = ap + (dist > 0.01f ? to / dist : Vector3.forward) * 6f;
                else if (a.timer <= 0f)
                {
                    a.timer = Random.Range(2f, 6f);
                    // When the wander timer expires, 40% of the time the animal stays put.
                    // Otherwise it picks a point within ±6 m on each axis.
                    a.target = Random.value < 0.4f ? ap : ap + new Vector3(Random.Range(-6f, 6f), 0, Random.Range(-6f, 6f));
                }
                // Targets closer than 0.3 m count as reached. This stops jitter around the
                // destination.
                Vector3 d = Combat.Flat(a.target - ap); bool walking = d.magnitude > 0.3f;
                if (walking)
                {
                    float sp = a.speed * (fleeing ? 2.4f : 1f);
                    // The step is clamped to the remaining distance, so a fast animal never
                    // overshoots its target.
                    var step = d.normalized * Mathf.Min(d.magnitude, sp * dt);
                    var np = ap + step;
                    // Segue a ilha da superficie (eles vivem na superficie, nao caem pra outras grutas).
                    var nb = SvBlockOf(np + Vector3.up * 0.5f);
                    // The new height is taken from the floor found below the destination block, so
                    // animals follow the terrain surface.
                    int floor = SvFloorBelow(nb.x, nb.y + 1, nb.z, 4);
                    // If no floor is found, or the block above the floor has id 8, the move is
                    // refused. The animal then holds position and re-plans after 0.5 s.
                    if (floor >= 0 && SvGet(nb.x, floor + 1, nb.z) != 8)
                    { np.y = svOrigin.y + floor + 1f; a.t.position = Vector3.Lerp(ap, np, 1f);
                      a.t.rotation = Quaternion.Slerp(a.t.rotation, Quaternion.LookRotation(d.normalized), dt * 6f); }
                    else { a.target = ap; a.timer = 0.5f; }
                }
                if (a.kind == 3)
                { a.eggT -= dt; if (a.eggT <= 0f) { a.eggT = Random.Range(90f, 160f); if (dist < 20f) SvPopItem(170, ap); } }
                if (a.cr != null) WildlifeModels.Animate(a.cr, walking, fleeing, now, dt);
                else if (a.legs != null)
                {
                    float amp = walking ? Mathf.Sin(now * (fleeing ? 14f : 8f) + a.phase) * 28f : 0f;
                    // (k%2==0)==(k<2) is true for legs 0 and 3 and false for 1 and 2. So the
                    // diagonal pairs swing together on four legs, and on two legs the legs
                    // alternate.
                    for (int k = 0; k < a.legs.Length; k++) a.legs[k].localRotation = Quaternion.Euler(k % 2 == 0 == (k < 2) ? amp : -amp, 0, 0);
                    // While idle, the head dips about 15° and bobs slowly. While walking, it nods
                    // faster and shallower.
                    if (a.head != null) a.head.localRotation = Quaternion.Euler(walking ? Mathf.Sin(now * 10f + a.phase) * 8f : 15f + Mathf.Sin(now * 1.5f + a.phase) * 18f, 0, 0);
                    a.body.localPosition = new Vector3(0f, walking ? Mathf.Abs(Mathf.Sin(now * 9f + a.phase)) * 0.05f : 0f, 0f);
                }
            }
        }

        /// <summary>
        /// Spawns a single item just above p, with a burst in the item's colour.
        /// </summary>
        private void SvPopItem(int id, Vector3 p)
        {
            SvSpawnDrop(p + Vector3.up * 0.3f, id, 1, false);
            using (NetSync.Scope _f = NetSync.Local()) Fx.Burst(p + Vector3.up * 0.3f, SvItems.ItemColor(id), 6, 2f, 0.08f, 0.4f, 6f, 0.6f);
        }

        /// <summary>
        /// Spawns the death effect and the loot, and grants XP. The caller destroys the GameObject
        /// afterwards, so a.t must still be valid here.
        /// </summary>
        private void SvAnimalDied(SvAnimal a)
        {
            var ppos = a.t.position;
            using (NetSync.Scope _f = NetSync.Local()) Fx.Burst(ppos + Vector3.up * 0.5f, a.kind == 2 ? Color.white : new Color(0.65f, 0.45f, 0.3f), 18, 4f, 0.12f, 0.6f, 9f, 0.6f);
            Sfx.Play(Snd.Poof, 0.6f, 1.1f, 0.06f);
            // The luck chance is SvNode(10) × 0.2: node level 3 gives 60%, and level 5 or more
            // always adds the bonus item.
            int luck = svRng.NextDouble() < SvNode(10) * 0.2f ? 1 : 0;
            // Every drop lands at the same point half a metre above the body.
            void Give(int id, int n) => SvSpawnDrop(ppos + Vector3.up * 0.5f, id, n, false);
            switch (a.kind)
            {
                case 0: Give(160, 2 + luck); Give(141, 1 + luck); if (svRng.NextDouble() < 0.4) Give(142, 1); break;
                case 1: Give(160, 1 + luck); if (svRng.NextDouble() < 0.5) Give(141, 1); break;
                case 2: Give(160, 1 + luck); Give(68, 1 + svRng.Next(2) + luck); break;
                default: Give(160, 1 + luck); Give(144, 1 + svRng.Next(2)); if (svRng.NextDouble() < 0.3) Give(170, 1); break;
            }
            // Kind 0 grants 12 XP; every other kind grants 5.
            SvGainXp(a.kind == 0 ? 12 : 5, "Caça");
        }

        // --- mapa, olhando de cima ---
        // Meia largura do mapa (metros-mundo): o mapa cobre 3072 m de lado, centrado na origem.
        private static float SvmR => 1536f;
        /// <summary>
        /// Same square as SvmR: from -1536 to +1536 on both axes.
        /// </summary>
        private static Rect SvmWorldRect => new Rect(-1536f, -1536f, 3072f, 3072f);

        /// <summary>
        /// Clears the waypoint and fog ownership when survival isn't running, so the next world
        /// reloads its own fog. The background texture pumps still run while the map is hidden.
        /// </summary>
        private void SvMapTick(Vector3 pp)
        {
            if (!inSurvival || svGen == null) { svmHasWp = false; svmOpenSeen = false; svmFogOwner = null; return; }
            SvmPumpTex();
            SvmPumpDetail();
            if (!showMap) { svmOpenSeen = false; svmDragging = false; }
            if (svLoading || player == null || svInv == null) return;
            // svmFogOwner tracks which inventory the fog array was loaded from. When svInv
            // changes, the fog is reloaded.
            if (svmFogOwner != svInv) SvmLoadFog();
            svmTickT -= Time.unscaledDeltaTime;
            if (svmTickT > 0f) return;
            // Fog is updated at most every 0.3 s of unscaled time, so it keeps working while the
            // game is paused or slowed.
            svmTickT = 0.3f;
            Vector3Int pb = SvBlockOf(pp);
            // The position is shifted by the half-width so that the map's low corner becomes cell
            // (0,0).
            int cx = Mathf.FloorToInt((pb.x + SvmR) / SvmFogCell), cz = Mathf.FloorToInt((pb.z + SvmR) / SvmFogCell);
            // Nothing more happens while the player stays in the same fog cell.
            if (cx == svmFogLast.x && cz == svmFogLast.y) return;
            svmFogLast = new Vector2Int(cx, cz);
            bool added = false;
            // The disc test dx²+dz² ≤ 26 includes offsets like (5,1) but excludes (5,2) and (4,4).
            // This gives a rounded patch of cells around the player.
            for (int dz = -5; dz <= 5; dz++)
                for (int dx = -5; dx <= 5; dx++)
                    if (dx * dx + dz * dz <= 26) added |= SvmFogSet(cx + dx, cz + dz); // raio ~5 células ≈ 120 m
            if (added)
            {
                svmFogTexDirty = true;
                // The whole bit array is re-encoded and stored on the inventory only when a new
                // cell was actually revealed.
                svInv.fog = System.Convert.ToBase64String(svmFog);
            }
        }

        /// <summary>
        /// Marks a cell as explored and returns true only if it was newly set. Out-of-range cells
        /// are ignored.
        /// </summary>
        private bool SvmFogSet(int x, int z)
        {
            if (x < 0 || z < 0 || x >= 128 || z >= 128) return false;
            // Each cell is one bit. Example: (10,1) gives i = 138, so byte 17 with mask 1<<2 = 4.
            int i = z * 128 + x;
            byte b = (byte)(1 << (i & 7));
            if ((svmFog[i >> 3] & b) != 0) return false;
            svmFog[i >> 3] |= b;
            svmFogCount++;
            return true;
        }

        /// <summary>
        /// Returns false for cells outside the grid and when no fog has been loaded yet.
        /// </summary>
        private bool SvmFogAt(int x, int z)
        {
            if (svmFog == null || x < 0 || z < 0 || x >= 128 || z >= 128) return false;
            int i = z * 128 + x;
            return (svmFog[i >> 3] & (1 << (i & 7))) != 0;
        }

        /// <summary>
        /// svmShowAll makes every point count as explored. Otherwise the map point b is converted
        /// to a fog cell the same way SvMapTick does.
        /// </summary>
        private bool SvmExplored(Vector2 b) =>
            svmShowAll || SvmFogAt(Mathf.FloorToInt((b.x + SvmR) / SvmFogCell), Mathf.FloorToInt((b.y + SvmR) / SvmFogCell));

        // A névoa: de qual mundo é, e carrega o que foi salvo (base64) no mundo.
        private void SvmLoadFog()
        {
            svmFogOwner = svInv;
            // The array holds 2048 bytes, which is 16384 bits, one per cell of the 128×128 grid.
            svmFog = new byte[2048];
            svmFogCount = 0;
            // The impossible last cell makes the next SvMapTick reveal the area around the player
            // even if the player hasn't moved.
            svmFogLast = new Vector2Int(int.MinValue, int.MinValue);
            if (!string.IsNullOrEmpty(svInv.fog))
            {
                try
                {
                    byte[] b = System.Convert.FromBase64String(svInv.fog);
                    // Saved data of the wrong length, or data that fails to decode (caught below),
                    // is ignored and the fog starts empty.
                    if (b.Length == svmFog.Length) System.Array.Copy(b, svmFog, b.Length);
                }
                catch (System.FormatException) { }
            }
            for (int i = 0; i < svmFog.Length; i++)
                for (int b = svmFog[i]; b != 0; b &= b - 1) svmFogCount++;
            svmFogTexDirty = true;
        }

        // A névoa como imagem: preto onde ninguém foi (com um ruído escondido pra não ser
        // um bloco reto), e aberto onde se anda. A imagem é de uma célula de névoa por
        // pixel; o filtro bilinear do Unity é que faz a borda parecer um traço, e não um
        // serrote.
        private void SvmRebuildFogTex()
        {
            if (svmFogTex == null)
            {
                svmFogTex = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Clamp,
                    hideFlags = HideFlags.HideAndDontSave,
                };
            }
            // Pixel index z*128+x matches the fog bit index, so each pixel is one fog cell.
            Color32[] px = new Color32[16384];
            for (int z = 0; z < 128; z++)
                for (int x = 0; x < 128; x++)
                {
                    if (SvmFogAt(x, z))
                        px[z * 128 + x] = new Color32(14, 16, 26, 0);
                    else
                    {
                        float n = WorldNoise.Perlin(x * 0.21f + 7.3f, z * 0.21f - 3.1f);
                        // Example: noise n = 0 gives alpha 215 and colour (14,16,28). Noise shifts
                        // both the darkness and the opacity, so the unexplored area isn't a flat
                        // block.
                        byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt(215 + n * 35f), 0, 255);
                        byte v = (byte)(16 + Mathf.RoundToInt(n * 14f));
                        px[z * 128 + x] = new Color32((byte)(v - 2), v, (byte)(v + 12), alpha);
                    }
                }
            svmFogTex.SetPixels32(px);
            svmFogTex.Apply();
            svmFogTexDirty = false;
        }

        // O mapa inteiro: 3072 m de lado, 768 pixels (4 m cada pixel). Em Task.Run.
        private void SvmPumpTex()
        {
            // Polls the background build without blocking. A faulted build is logged and the seed
            // stays unchanged, so the next call starts another build.
            if (svmTask != null && svmTask.IsCompleted)
            {
                if (svmTask.IsFaulted) Debug.LogException(svmTask.Exception);
                else
                {
                    SvmOut o = svmTask.Result;
                    // A result built for another world seed is discarded. svmTexSeed then still
                    // differs from the current seed, so a new build for the current seed starts.
                    if (o != null && svGen != null && o.seed == svGen.seed)
                    {
                        // The 768×768 texture is created once and reused. Later builds overwrite
                        // its pixels.
                        if (svmTex == null)
                        {
                            svmTex = new Texture2D(768, 768, TextureFormat.RGBA32, false)
                            {
                                filterMode = FilterMode.Bilinear,
                                wrapMode = TextureWrapMode.Clamp,
                                hideFlags = HideFlags.HideAndDontSave,
                            };
                        }
                        svmTex.SetPixels32(o.px);
                        svmTex.Apply();
                        svmTexSeed = o.seed;
                        // The corrupt-area centres are replaced together with the texture, so the
                        // two always describe the same seed.
                        svmCorruptAt = o.corrupt ?? System.Array.Empty<Vector2>();
                    }
                }
                svmTask = null;
            }
            // Only one whole-map build runs at a time, and only while the shown texture's seed
            // differs from the current world's.
            if (svmTask != null || svGen == null || svmTexSeed == svGen.seed) return;
            // The generator is captured in a local so the task keeps using the same instance even
            // if svGen changes later.
            SvWorldGen g = svGen;
            // 768 pixels × 4 m cover the full 3072 m starting at -1536.
            svmTask = Task.Run(() => SvmBuild(g, -1536f, -1536f, 4f, 768, 768, true));
        }

        // O detalhe do mapa: a janela ampliada em volta de onde se está, montada em Task.Run.
        private void SvmPumpDetail()
        {
            // Only consumes a finished svmDetTask. It does not start one.
            if (svmDetTask == null || !svmDetTask.IsCompleted) return;
            if (svmDetTask.IsFaulted) { Debug.LogException(svmDetTask.Exception); svmDetTask = null; return; }
            SvmOut o = svmDetTask.Result;
            svmDetTask = null;
            if (o == null || svGen == null || o.seed != svGen.seed) return;
            // Two detail textures are kept: the new one and the one it replaces, each with its own
            // rect. Only the texture before that is destroyed.
            if (svmDetPrev != null) Destroy(svmDetPrev);
            svmDetPrev = svmDet;
            svmDetPrevRect = svmDetRect;
            svmDet = new Texture2D(o.w, o.h, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave,
            };
            svmDet.SetPixels32(o.px);
            svmDet.Apply();
            // The rect is in world metres: its origin plus pixel count × step. Example: 200 pixels
            // at 1 m give 200 m.
            svmDetRect = new Rect(o.x0, o.z0, o.w * o.step, o.h * o.step);
            svmDetStep = o.step;
            svmDetSeed = o.seed;
            // The time the new detail was set up is recorded in unscaled time, like the other map
            // timers.
            svmDetShownAt = Time.unscaledTime;
        }

        // Monta o mapa: janela x0,z0 até x0+W*step, H pixels de 'step' m cada.
        private static SvmOut SvmBuild(SvWorldGen g, float x0, float z0, float step, int W, int H, bool findCorrupt)
        {
            // Heights are sampled on a grid padded by one sample on every side. This gives edge
            // pixels their west/east/north/south neighbours for shading and outlines.
            int GW = W + 2, GH = H + 2;
            float[] hh = new float[GW * GH];
            byte[] bio = new byte[GW * GH];
            bool[] isl = new bool[GW * GH];
            // Rows are filled in parallel and each row writes only its own slots, so g.Column is
            // called from several threads at once.
            Parallel.For(0, GH, j =>
            {
                // Padded index j samples at (j − 0.5) × step. So padded index j+1 lands on the
                // centre of pixel j, which the second pass uses.
                int z = Mathf.FloorToInt(z0 + (j - 0.5f) * step);
                for (int i = 0; i < GW; i++)
                {
                    int x = Mathf.FloorToInt(x0 + (i - 0.5f) * step);
                    var c = g.Column(x, z);
                    int k = j * GW + i;
                    hh[k] = c.h; bio[k] = c.biome; isl[k] = c.islTop > 0;
                }
            });
            Color32[] px = new Color32[W * H];
            Parallel.For(0, H, j =>
            {
                int z = Mathf.FloorToInt(z0 + (j + 0.5f) * step);
                for (int i = 0; i < W; i++)
                {
                    int x = Mathf.FloorToInt(x0 + (i + 0.5f) * step);
                    // k maps pixel (i,j) into the padded grid. k±1 are west/east, and k±GW are the
                    // rows before and after.
                    int k = (j + 1) * GW + i + 1;
                    float h = hh[k]; byte bio0 = bio[k];
                    float hW = hh[k - 1], hE = hh[k + 1], hN = hh[k - GW], hS = hh[k + GW];
                    float rnd = g.Hash(x, 7, z, 911); // ruído por coluna, só pro mapa
                    Color col;
                    if (h < 40f || bio0 == 0 || bio0 == 12 || bio0 == 13) // água (e os biomas 12/13)
                    {
                        // Water darkens with depth below 40 over 20 m. Example: h = 30 gives deep
                        // = 10 and a half-way blend.
                        float deep = Mathf.Max(0f, 40f - h);
                        col = Color.Lerp(bio0 == 12 || bio0 == 13 ? new Color(0.36f, 0.7f, 0.9f) : new Color(0.3f, 0.62f, 0.86f),
                            new Color(0.06f, 0.18f, 0.4f), Mathf.Clamp01(deep / 20f));
                        // A water pixel that has any land neighbour at height 40 or above is
                        // lightened as a shoreline.
                        if (hW >= 40f || hE >= 40f || hN >= 40f || hS >= 40f)
                            col = Color.Lerp(col, new Color(0.78f, 0.92f, 0.96f), 0.35f); // beira de praia
                        col *= 0.97f + rnd * 0.05f;
                        if (bio0 == PTile) col = Color.Lerp(col, new Color(0.3f, 0.1f, 0.4f), 0.5f);
                    }
                    else
                    {
                        col = SvWorldGen.BiomeColor(bio0);
                        if (bio0 == 9)
                            col = Color.Lerp(new Color(0.42f, 0.55f, 0.36f), new Color(0.6f, 0.58f, 0.55f), Mathf.Clamp01((h - 58f) / 22f));
                        else if (bio0 == 10)
                            col = Color.Lerp(new Color(0.66f, 0.66f, 0.68f), new Color(0.96f, 0.97f, 1f), Mathf.Clamp01((h - 80f) / 10f));
                        else if (bio0 == 6) // faixas por altura
                        {
                            // Bands alternate every 4 m of height in a cycle of three: plain,
                            // light, dark.
                            int jj = (int)h / 4 % 3;
                            col = jj == 1 ? Color.Lerp(col, new Color(0.9f, 0.72f, 0.5f), 0.45f)
                                : jj == 0 ? col : Color.Lerp(col, new Color(0.55f, 0.25f, 0.15f), 0.35f);
                        }
                        else if (bio0 == 11)
                            col = rnd < 0.1f ? new Color(0.9f, 0.5f, 1f) : Color.Lerp(new Color(0.42f, 0.16f, 0.6f), new Color(0.6f, 0.26f, 0.82f), rnd);
                        else if (bio0 == 3 || bio0 == 4 || bio0 == 8)
                        { if (rnd < 0.38f) col *= bio0 == 4 ? 0.86f : 0.74f; }
                        else if (bio0 == 2)
                        { if (rnd < 0.035f) col = Color.Lerp(col, rnd < 0.017f ? new Color(1f, 0.9f, 0.3f) : new Color(1f, 0.6f, 0.8f), 0.5f); }
                        else if (bio0 == 7)
                        { if (rnd < 0.22f) col = Color.Lerp(col, new Color(0.25f, 0.4f, 0.35f), 0.5f); }
                        // Snow fades in from 90 to 97 m of height.
                        if (h > 90f && bio0 != PTile) col = Color.Lerp(col, new Color(0.95f, 0.97f, 1f), Mathf.Clamp01((h - 90f) / 7f)); // neve no topo
                        col *= 0.9f + Mathf.Clamp01((h - 40f) / 60f) * 0.16f;             // relevo: vale escuro, cume claro
                        // Example: hE = 52, hW = 48, hS = hN, step 4 gives slope 0.5 and a
                        // brightness of ×1.275. Slopes facing that way brighten, the opposite ones
                        // darken.
                        float slope = (hE - hW) / (2 * step) - (hS - hN) / (2 * step);
                        col *= Mathf.Clamp(1f + slope * 0.55f, 0.6f, 1.35f);              // luz lateral
                        int band = Mathf.FloorToInt(h / 8f); // degrau de 8 em 8
                        // A contour line is drawn where the east or south neighbour is in another
                        // 8 m band. Example: h = 47, hE = 49 (bands 5 and 6) gives ×0.88. Land at
                        // 43 m or below gets no lines.
                        if (h > 43f && (Mathf.FloorToInt(hE / 8f) != band || Mathf.FloorToInt(hS / 8f) != band))
                            col *= 0.88f;                                                 // linha dos degraus abaixo
                        col *= 0.96f + rnd * 0.07f;
                    }
                    if (isl[k])                                                           // ilhas flutuantes
                    {
                        col = Color.Lerp(col, new Color(0.8f, 0.96f, 0.72f), 0.3f);
                        // Island pixels with any non-island neighbour get a dark rim.
                        if (!isl[k - 1] || !isl[k + 1] || !isl[k - GW] || !isl[k + GW])
                            col = Color.Lerp(col, new Color(0.14f, 0.16f, 0.26f), 0.55f); // escarpa
                    }
                    else if (isl[k - 1 + GW])
                        col *= 0.8f;                                                      // sombra da ilha
                    // Alpha is forced to 1 after all the colour multiplications, which also scaled
                    // it.
                    col.a = 1f;
                    px[j * W + i] = col;
                }
            });
            var o = new SvmOut { px = px, w = W, h = H, x0 = x0, z0 = z0, step = step, seed = g.seed };
            // Corrupt-area centres are found from the padded biome grid, passed with its padded
            // size. Only the whole-map build asks for this.
            if (findCorrupt) o.corrupt = SvmCorruptCenters(bio, GW, GH, x0, z0, step);
            return o;
        }
    }
}
