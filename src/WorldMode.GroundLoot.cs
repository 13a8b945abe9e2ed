/*
 * Manages item drops lying on the ground. It picks a free landing spot and builds a floating
 * miniature with a rarity beam. Each frame it animates the pop-out arc and idle bob, and it moves
 * a drop into the bag once the player is close. Local and mirrored remote drops share the
 * groundLoot list, which is walked backwards wherever entries are removed. Local drops send an off
 * packet when collected or expired, and remote drops from party or guild members are spawned
 * locally and labelled with the owner's name. The same partial also draws the paged prologue and
 * lore-book overlay and holds a few lumber helpers.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// First tries one random point at a random angle and a radius between 0.6 and StageH,
        /// grounded by LootGround. If that point is blocked, it searches six rings of ten points
        /// each, starting from the same angle. If all 61 tries are blocked, it lands near the
        /// player instead. With no player, it returns the first point even though it is blocked.
        /// </summary>
        private Vector3 FreeLootSpot(Vector3 pos)
        {
            float ang = Random.value * Mathf.PI * 2f;
            float rad = Random.Range(0.6f, StageH);
            Vector3 p = LootGround(pos, pos.x + Mathf.Cos(ang) * rad, pos.z + Mathf.Sin(ang) * rad);
            if (!LootBlocked(p)) return p;
            for (int ring = 1; ring <= 6; ring++)
            {
                // The ring radius grows linearly: ring 1 gives 0.8 + RollTime and ring 6 gives 0.8
                // + 6·RollTime.
                float r2 = 0.8f + ring * RollTime;
                for (int k = 0; k < 10; k++)
                {
                    // Steps of 0.2π (36°) for k = 0..9 cover 0° to 324°, so each ring samples a
                    // full circle.
                    float a2 = ang + k * Mathf.PI * 0.2f;
                    Vector3 q = LootGround(pos,
                        pos.x + Mathf.Cos(a2) * r2,
                        pos.z + Mathf.Sin(a2) * r2);
                    if (!LootBlocked(q)) return q;
                }
            }
            if (player != null)
            {
                Vector3 pp = player.transform.position;
                Vector3 q = LootGround(pp, pp.x + Random.Range(-0.8f, 0.8f), pp.z + Random.Range(-0.8f, 0.8f));
                // Keeps the fallback no more than 0.2 below the player's feet, even when
                // LootGround returned a lower height.
                q.y = Mathf.Max(q.y, pp.y - 0.2f);
                return q;
            }
            return p;
        }

        /// <summary>
        /// The root is placed at the final spot p while the gem pivot and beam are built, then
        /// moved to `from`. UpdateGroundLoot lerps it from `from` to `pos` as popT rises. The
        /// returned record is not added to groundLoot here; the caller adds it, as OnLootBroadcast
        /// does.
        /// </summary>
        private GroundLoot SpawnLoot(Item it, Vector3 p, Vector3 from)
        {
            Color col = RarityInfo.Colors[(int)it.rarity];
            var g = new GameObject("Loot").transform;
            g.position = p;
            Transform gem = VoxelFactory.Pivot(g, new Vector3(0f, NarrIn, 0f), "Gem");
            BuildLootModel(gem, it);
            Transform beam = LootBeam.Build(g, (byte)it.rarity, col, NarrIn);
            g.position = from;

            var gl = new GroundLoot { item = it, root = g, gem = gem, beam = beam, pos = p, born = Time.time, from = from };
            return gl;
        }

        private static void BuildLootModel(Transform gem, Item it)
        {
            Color col = RarityInfo.Colors[(int)it.rarity];
            if (it.type == ItemType.Weapon)
            {
                Transform wpv = VoxelFactory.Pivot(gem, Vector3.zero, "W");
                // Clamping weaponType to 0..41 maps any out-of-range type to the nearest end of
                // the registry.
                Weapon model = WeaponRegistry.Create(Mathf.Clamp(it.weaponType, 0, 41));
                // If preparing or building the weapon model throws, the warning is logged and a
                // plain tinted cube stands in, so the drop still has a visual.
                try
                {
                    ItemStyle.Prepare(model, it);
                    model.BuildModel(wpv);
                    ItemStyle.StyleWeapon(wpv, it, false);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Miniatura da arma falhou: " + e.Message);
                    VoxelFactory.Cube(wpv, new Vector3(0f, 0f, NarrOut), new Vector3(0.1f, 0.1f, 0.62f),
                        Color.Lerp(col, Color.white, 0.4f), false, false, false, "v");
                }
                wpv.localScale = Vector3.one * RollTime;
                wpv.localRotation = Quaternion.Euler(-62f, 0f, AltarTopR);
                Bounds wb = LocalBounds(wpv, gem);
                // Subtracting (centre − (0, 0.15, 0)) moves the visual centre to (0, 0.15, 0) in
                // gem space. For example, a centre of (0.1, 0.3, 0) shifts the pivot by (−0.1,
                // −0.15, 0).
                wpv.localPosition -= wb.center - new Vector3(0f, 0.15f, 0f);
                return;
            }
            if (it.type == ItemType.Rune)
            {
                BuildRuneStone(gem, it);
                return;
            }
            Transform m = VoxelFactory.Pivot(gem, Vector3.zero, "Mannequin");
            // Only the slot matching the item type is non-null, so EquipVisuals dresses the
            // mannequin in just that one piece.
            Item head = it.type == ItemType.Head ? it : null;
            Item chest = it.type == ItemType.Chest ? it : null;
            Item legs = it.type == ItemType.Legs ? it : null;
            Item back = it.type == ItemType.Back ? it : null;
            EquipVisuals.Apply(VoxelFactory.BuildCharacter(m, new CharacterLook(), Color.white),
                head, chest, legs, back, true);
            bool any = false;
            // A renderer stays visible only if it, or an ancestor below m, is named "Eq". All
            // other mannequin parts are disabled, and the kept ones stop casting shadows.
            foreach (Renderer r in m.GetComponentsInChildren<Renderer>(true))
            {
                bool keep = false;
                for (Transform p = r.transform; p != null && p != m; p = p.parent)
                    if (p.name == "Eq") { keep = true; break; }
                if (!keep) { r.enabled = false; continue; }
                any = true;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // When no equipment renderer survived, the mannequin stays hidden and a tinted cube is
            // added instead.
            if (!any)
            {
                VoxelFactory.Cube(gem, Vector3.zero, new Vector3(GlBallR, NarrOut, NarrOut),
                    Color.Lerp(col, Color.white, AltarStepRise), false, false, false, "v");
                return;
            }
            // Back items use scale 0.5 and a yaw of TreeGuideArtS; every other armour type uses
            // 0.62 with no rotation.
            float s = it.type == ItemType.Back ? 0.5f : 0.62f;
            m.localScale = Vector3.one * s;
            if (it.type == ItemType.Back) m.localRotation = Quaternion.Euler(0f, TreeGuideArtS, 0f);
            // Passing onlyEnabled keeps the hidden body parts from widening the bounds used for
            // centring.
            Bounds b = LocalBounds(m, gem, true);
            m.localPosition -= b.center - new Vector3(0f, 0.1f, 0f);
        }

        /// <summary>
        /// Builds a stone slab from fixed grey cubes with two rarity-coloured side strips. The
        /// element's glyph from RuneStrokes is drawn on both faces, and a cube tilted 45° on two
        /// axes floats above in the element colour.
        /// </summary>
        private static void BuildRuneStone(Transform gem, Item it)
        {
            Color ec = Elements.Color(it.element);
            Color rc = RarityInfo.Colors[(int)it.rarity];
            Color stone = VoxelFactory.Hex("3a3f52");
            Color hi = VoxelFactory.Hex("566078");
            Color lo = VoxelFactory.Hex("262a38");
            Transform s = VoxelFactory.Pivot(gem, new Vector3(0f, -0.05f, 0f), "PedraRunica");
            VoxelFactory.Cube(s, Vector3.zero, new Vector3(0.24f, 0.4f, 0.1f), stone, false, false, false, "v");
            VoxelFactory.Cube(s, Vector3.zero, new Vector3(NarrOut, 0.32f, 0.1f), stone, false, false, false, "v");
            VoxelFactory.Cube(s, new Vector3(0f, 0.19f, 0f), new Vector3(0.22f, 0.03f, 0.11f), hi, false, false, false, "v");
            VoxelFactory.Cube(s, new Vector3(0f, -0.185f, 0f), new Vector3(0.26f, 0.03f, 0.112f), lo, false, false, false, "v");
            VoxelFactory.Cube(s, new Vector3(-0.14f, 0f, 0f), new Vector3(0.012f, 0.28f, 0.116f), rc, true, false, false, "v");
            VoxelFactory.Cube(s, new Vector3(0.14f, 0f, 0f), new Vector3(0.012f, 0.28f, 0.116f), rc, true, false, false, "v");
            // The element index is clamped into RuneStrokes. Each stroke is four floats (x1, y1,
            // x2, y2), and a trailing group shorter than four is skipped by the j + 3 check.
            float[] st = RuneStrokes[Mathf.Clamp((int)it.element, 0, RuneStrokes.Length - 1)];
            Color glow = Color.Lerp(ec, Color.white, AltarStepRise);
            // side −1 and 1 place the strokes at z = ∓0.054, so the glyph shows on the front and
            // the back.
            for (int side = -1; side <= 1; side += 2)
                for (int j = 0; j + 3 < st.Length; j += 4)
                {
                    Vector2 from = new Vector2(st[j], st[j + 1]);
                    Vector2 to = new Vector2(st[j + 2], st[j + 3]);
                    Vector2 mid = (from + to) * 0.5f;
                    Vector2 d = to - from;
                    // Each stroke is a thin bar centred on its midpoint, with length |d| + 0.022
                    // and rotated about z by atan2(d). For example, (0,0)→(0.1,0.1) gives a length
                    // of about 0.163 at 45°.
                    Transform seg = VoxelFactory.Cube(s, new Vector3(mid.x, mid.y, side * 0.054f),
                        new Vector3(d.magnitude + 0.022f, 0.022f, 0.01f), glow, true, false, false, "v").transform;
                    seg.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
                }
            Transform core = VoxelFactory.Cube(gem, new Vector3(0f, NarrOut, 0f), new Vector3(0.09f, 0.09f, 0.09f),
                Color.Lerp(ec, Color.white, 0.35f), true, false, false, "v").transform;
            core.localRotation = Quaternion.Euler(45f, 0f, 45f);
            s.localRotation = Quaternion.Euler(-8f, 0f, 6f);
        }

        /// <summary>
        /// Transforms the eight corners of a ±0.5 cube in each MeshRenderer's local space into
        /// space's coordinates and encloses them. The result follows each renderer's transform, not
        /// its mesh data. `first` marks whether the box has been seeded yet, and with no renderers
        /// the default zero Bounds is returned.
        /// </summary>
        private static Bounds LocalBounds(Transform t, Transform space, bool onlyEnabled = false)
        {
            Bounds b = new Bounds();
            bool first = false;
            foreach (MeshRenderer r in t.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (onlyEnabled && !r.enabled) continue;
                Transform mt = r.transform;
                for (int c = 0; c < 8; c++)
                {
                    // The bits of c choose the sign on each axis: c = 5 (binary 101) gives (0.5,
                    // −0.5, 0.5).
                    Vector3 lc = new Vector3((c & 1) == 0 ? -0.5f : 0.5f,
                        (c & 2) == 0 ? -0.5f : 0.5f,
                        (c & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = space.InverseTransformPoint(mt.TransformPoint(lc));
                    if (!first) { b = new Bounds(p, Vector3.zero); first = true; }
                    else b.Encapsulate(p);
                }
            }
            return b;
        }

        /// <summary>
        /// Runs every frame. It iterates from the end because pickups, expiry and destroyed roots
        /// remove entries mid-loop.
        /// </summary>
        private void UpdateGroundLoot()
        {
            if (groundLoot.Count == 0) return;
            float now = Time.time;
            Vector3 pp = player != null ? player.transform.position : Vector3.zero;
            for (int i = groundLoot.Count - 1; i >= 0; i--)
            {
                GroundLoot gl = groundLoot[i];
                // A root already destroyed elsewhere just drops its entry.
                if (gl.root == null) { groundLoot.RemoveAt(i); continue; }
                if (gl.popT < 1f)
                {
                    // popT advances at RuneTrigger per second. The sine term adds a hop that peaks
                    // 1.4 units up at popT 0.5 and returns to zero on landing.
                    gl.popT = Mathf.Min(1f, gl.popT + Time.deltaTime * RuneTrigger);
                    Vector3 np = Vector3.Lerp(gl.from, gl.pos, gl.popT);
                    np.y += Mathf.Sin(gl.popT * Mathf.PI) * 1.4f;
                    gl.root.position = np;
                }
                // The gem spins 45° per second. The bob phase is offset by the index i so
                // neighbouring drops don't move in step.
                gl.gem.localRotation = Quaternion.Euler(0f, now * 45f, 0f);
                gl.gem.localPosition = new Vector3(0f, NarrIn + Mathf.Sin(now * RuneTrigger + i) * 0.07f, 0f);
                // Epic and higher drops that have landed emit a mote with per-frame chance
                // deltaTime × rate, which is about `rate` motes per second. Mythic uses FarCell,
                // Celestial uses 10 and the others use 6, all inside a NetSync.Local scope.
                if (gl.item.rarity >= Rarity.Epic && gl.popT >= 1f && Random.value < Time.deltaTime *
                    (gl.item.rarity == Rarity.Mythic ? FarCell : gl.item.rarity == Rarity.Celestial ? 10f : 6f))
                    using (NetSync.Scope _fx = NetSync.Local())
                    {
                        Color c = gl.item.rarity == Rarity.Mythic
                            ? RarityInfo.MythicPulse(i * 0.17f)
                            : RarityInfo.Colors[(int)gl.item.rarity];
                        Fx.Mote(gl.pos + new Vector3(Random.Range(HomeSeaLevel, NarrOut), 0.2f, Random.Range(HomeSeaLevel, NarrOut)),
                            Vector3.up * Random.Range(2f, 3.5f), Color.white, c, 0.08f, 1.4f);
                    }
                if (gl.beam != null)
                {
                    // The beam copies the gem's bob height and pulses its scale by ±8%.
                    gl.beam.localPosition = gl.gem.localPosition;
                    float pulse = 1f + Mathf.Sin(now * 2.5f + i) * 0.08f;
                    gl.beam.localScale = Vector3.one * pulse;
                }
                // Remote drops are only displayed and never collected here. They vanish after 300
                // s, or as soon as ShareLootWith stops holding for their owner.
                if (gl.remote)
                {
                    if (now - gl.born > 300f || !ShareLootWith(gl.owner))
                    { Destroy(gl.root.gameObject); groundLoot.RemoveAt(i); }
                    continue;
                }
                // A local drop expires after 300 s and sends an off packet so peers remove their
                // copy.
                if (now - gl.born > 300f)
                {
                    SendLoot(gl, false);
                    Destroy(gl.root.gameObject);
                    groundLoot.RemoveAt(i);
                    continue;
                }
                // Pickup needs a living player and a drop that has finished its pop arc.
                if (player == null || !player.IsAlive || gl.popT < 1f) continue;
                float d = Combat.Flat(gl.pos - pp).magnitude;
                // Within KPersp horizontally, the drop is collected. Within RippleSpeed, it is
                // collected only if its own spot is blocked. stuck caches that LootBlocked result
                // once, with a negative value meaning not yet checked.
                bool magnet = d < KPersp;
                if (!magnet && d < RippleSpeed && Mathf.Abs(gl.pos.y - pp.y) < 3f)
                {
                    if (gl.stuck < 0) gl.stuck = LootBlocked(gl.pos) ? 1 : 0;
                    magnet = gl.stuck == 1;
                }
                // A height gap of 3 or more blocks pickup in both cases.
                if (!magnet || Mathf.Abs(gl.pos.y - pp.y) >= 3f) continue;
                // With a full bag the drop stays on the ground. The message is throttled through
                // lootFullMsg to at most once every 3 s.
                if (Save.BagCount >= Save.bagSize)
                {
                    if (now - lootFullMsg > 3f)
                    {
                        lootFullMsg = now;
                        Fx.Text("Mochila cheia!", pp + Vector3.up * GainLife, new Color(1f, 0.6f, 0.5f), 0.9f, 1.2f);
                    }
                    continue;
                }
                // The entry is removed, destroyed and announced as off before GiveItem, which
                // receives the drop's position.
                groundLoot.RemoveAt(i);
                Destroy(gl.root.gameObject);
                SendLoot(gl, false);
                GiveItem(gl.item, gl.pos);
            }
        }

        /// <summary>
        /// Destroys every root, local and remote, and empties the list without sending any off
        /// packets.
        /// </summary>
        private void ClearGroundLoot()
        {
            foreach (GroundLoot gl in groundLoot)
                if (gl.root != null) Destroy(gl.root.gameObject);
            groundLoot.Clear();
        }

        /// <summary>
        /// Encodes the current area as 1 for sky, 2 for dungeon and 0 otherwise, with sky taking
        /// precedence if both flags are set. Receivers ignore drops whose context differs from
        /// their own.
        /// </summary>
        private byte LootCtx => (byte)(inSky ? 1 : inDungeon ? 2 : 0);

        /// <summary>
        /// Requires the id to be present in WorldNet.I.remotes. A party member then qualifies, as
        /// does a remote whose guild name equals ours. An empty local guild name never matches.
        /// </summary>
        private bool ShareLootWith(uint id)
        {
            if (WorldNet.I == null || !WorldNet.I.remotes.TryGetValue(id, out WorldNet.Remote r)) return false;
            if (IsPartyMember(id)) return true;
            return !string.IsNullOrEmpty(Save.guildName)
                && r.guildName == Save.guildName;
        }

        /// <summary>
        /// Sends only for local drops with a non-zero id while online. An off packet is the bool
        /// plus the id. An on packet adds the context, position, WriteItem data and five extra item
        /// fields, in exactly the order OnLootBroadcast reads them. Failures are logged rather than
        /// thrown.
        /// </summary>
        private void SendLoot(GroundLoot g, bool on)
        {
            if (g == null || g.remote || g.id == 0 || !WorldNet.Online || WorldNet.I == null) return;
            try
            {
                WorldNet.I.SendBroadcast(Pack(64, (System.IO.BinaryWriter w) =>
                {
                    w.Write(on);
                    w.Write(g.id);
                    if (!on) return;
                    w.Write(LootCtx);
                    w.Write(g.pos.x); w.Write(g.pos.y); w.Write(g.pos.z);
                    WriteItem(w, g.item, false);
                    w.Write(g.item.look);
                    w.Write(g.item.uid);
                    w.Write(g.item.visual);
                    w.Write((byte)g.item.element);
                    w.Write(g.item.aspd);
                }));
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Loot compartilhado falhou: " + e.Message);
            }
        }

        /// <summary>
        /// An off packet removes remote copies matching both the sender and the id. An on packet
        /// reads the whole record first, then discards it if the context differs, there is no
        /// player, the sender isn't shared with, it is more than 120 units away, or the remote-drop
        /// count has reached ItemCampfire.
        /// </summary>
        private void OnLootBroadcast(uint from, System.IO.BinaryReader r)
        {
            bool on = r.ReadBoolean();
            uint id = r.ReadUInt32();
            if (!on)
            {
                for (int i = groundLoot.Count - 1; i >= 0; i--)
                {
                    GroundLoot g = groundLoot[i];
                    if (!g.remote || g.owner != from || g.id != id) continue;
                    if (g.root != null) Destroy(g.root.gameObject);
                    groundLoot.RemoveAt(i);
                }
                return;
            }
            byte ctx = r.ReadByte();
            Vector3 p = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Item it = ReadItem(r);
            it.look = r.ReadInt32();
            it.uid = r.ReadInt32();
            it.visual = r.ReadInt32();
            it.element = (Element)r.ReadByte();
            it.aspd = r.ReadSingle();
            if (it == null || ctx != LootCtx || player == null || !ShareLootWith(from)) return;
            // Compares squared distance against 120² = 14400 to avoid a square root.
            if ((p - player.transform.position).sqrMagnitude > 120f * 120f) return;
            int mine = 0;
            // Counts every mirrored remote drop across all senders, not per sender.
            foreach (GroundLoot g in groundLoot) if (g.remote) mine++;
            if (mine >= ItemCampfire) return;
            // A remote copy pops from 1.2 units above its landing point, because the sender's own
            // pop origin is not transmitted.
            GroundLoot created = SpawnLoot(it, p, p + Vector3.up * 1.2f);
            created.remote = true;
            created.owner = from;
            created.id = id;
            // The owner's name is cached here for the labels in DrawLootOwners.
            created.ownerName = RemoteName(from);
            groundLoot.Add(created);
        }

        /// <summary>
        /// Upper-case rarity names are filled into rarityUpper lazily on first use. Out-of-range
        /// values are computed on every call and never cached.
        /// </summary>
        private static string RarityUpper(Rarity r)
        {
            int i = (int)r;
            if (i < 0 || i >= rarityUpper.Length) return RarityInfo.Name(r).ToUpperInvariant();
            return rarityUpper[i] ?? (rarityUpper[i] = RarityInfo.Name(r).ToUpperInvariant());
        }

        /// <summary>
        /// IMGUI drawing that only acts on Repaint events. The first pass labels landed local
        /// non-Common drops within 30 units with their rarity. The second pass tags landed remote
        /// drops within 28 units with the owner's name.
        /// </summary>
        private void DrawLootOwners()
        {
            if (player == null || cam == null || groundLoot.Count == 0) return;
            if (Event.current.type != EventType.Repaint) return;
            Vector3 pp = player.transform.position;
            foreach (GroundLoot gl in groundLoot)
            {
                if (gl.remote || gl.root == null || gl.popT < 1f) continue;
                if (gl.item == null || gl.item.rarity == Rarity.Common) continue;
                float d = (gl.pos - pp).magnitude;
                if (d > 30f) continue;
                int tn = (int)gl.item.rarity;
                // Label height and font grow with the rarity index. For example, tn = 3 draws the
                // label 1.95 units up with font size 21.
                Vector3 w = cam.WorldToScreenPoint(gl.pos + Vector3.up * (1.35f + tn * 0.2f));
                // A negative z means the point is behind the camera.
                if (w.z < 0f) continue;
                // Screen y starts at the bottom while GUI y starts at the top, so it is flipped
                // and then divided by Gui.Scale.
                float x = w.x / Gui.Scale, y = (Screen.height - w.y) / Gui.Scale;
                // Labels fade over the last 6 units: d = 27 gives alpha 0.5, and any d ≤ 24 gives
                // 1.
                float alpha = Mathf.Clamp01((30f - d) / 6f);
                Color rc = RarityInfo.Color(gl.item.rarity);
                string label = RarityUpper(gl.item.rarity);
                int fs = 12 + tn * 3;
                // The width is estimated at 0.62·fs per character plus 26. A 4-character label at
                // fs 21 gives 4·21·0.62 + 26 ≈ 78.1.
                float wlab = label.Length * fs * 0.62f + 26f;
                Rect box = new Rect(x - wlab / 2f, y - fs - TunnelCeil, wlab, fs + 10f);
                // Rarity index 3 and above makes the frame pulse; lower ranks keep a steady frame.
                float pulse = tn >= 3 ? 0.75f + AltarStepRise * Mathf.Sin(Time.time * 4f) : 1f;
                Gui.RoundRect(box, new Color(0.04f, 0.03f, 0.07f, 0.72f * alpha), 8f);
                Gui.RoundFrame(box, new Color(rc.r, rc.g, rc.b, 0.9f * alpha * pulse), 1f + tn * 0.5f, 8f);
                Gui.Text(box, label, fs, new Color(rc.r, rc.g, rc.b, alpha), TextAnchor.MiddleCenter, 2);
            }
            foreach (GroundLoot gl in groundLoot)
            {
                if (!gl.remote || gl.root == null || gl.popT < 1f) continue;
                float d = (gl.pos - pp).magnitude;
                if (d > 28f) continue;
                Vector3 w = cam.WorldToScreenPoint(gl.pos + Vector3.up * 1.35f);
                if (w.z < 0f) continue;
                float x = w.x / Gui.Scale, y = (Screen.height - w.y) / Gui.Scale;
                float alpha = Mathf.Clamp01((28f - d) / 6f);
                string who = string.IsNullOrEmpty(gl.ownerName) ? "?" : gl.ownerName;
                // The frame and name colour show whether the owner is a party member (PartyCol) or
                // only shares the guild (GuildCol).
                Color oc = IsPartyMember(gl.owner) ? PartyCol : GuildCol;
                Color rc = RarityInfo.Colors[Mathf.Clamp((int)gl.item.rarity, 0, RarityInfo.Colors.Length - 1)];
                // The tag width follows the name length, clamped between 86 and CorruptNeed.
                float wd = Mathf.Clamp(who.Length * 8.4f + TrSpeed, 86f, CorruptNeed);
                Rect box = new Rect(x - wd / 2f, y - CorruptDonutOuter, wd, GlHalf);
                Gui.RoundRect(box, new Color(0.05f, 0.04f, 0.08f, 0.78f * alpha), 9f);
                Gui.RoundFrame(box, new Color(oc.r, oc.g, oc.b, 0.55f * alpha), 1.2f, 9f);
                Gui.RoundRect(new Rect(box.x + 8f, box.y + TunnelCeil, 8f, 8f), new Color(rc.r, rc.g, rc.b, alpha), 4f);
                Gui.Text(new Rect(box.x + 12f, box.y + 2f, wd - FarCell, TunnelCeil), "LOOT DE", 10, new Color(0.82f, 0.82f, 0.9f, RiftClose * alpha), TextAnchor.MiddleCenter, 0);
                Gui.Text(new Rect(box.x + 12f, box.y + TunnelCeil, wd - FarCell, GalHoldZ1), who, 15, new Color(oc.r, oc.g, oc.b, alpha), TextAnchor.MiddleCenter, 1);
                Gui.RoundRect(new Rect(x - 3f, box.yMax - 1f, 6f, 5f), new Color(oc.r, oc.g, oc.b, 0.55f * alpha), 1f);
            }
        }

        /// <summary>
        /// A null loreBook means the prologue is showing, and the other methods use that to choose
        /// their behaviour.
        /// </summary>
        private LorePage[] LoreBook => loreBook ?? Prologue;

        /// <summary>
        /// Opens at page 0 with no page callback, so closing it goes through the loreSeen path.
        /// </summary>
        private void OpenPrologue()
        {
            loreBook = null;
            loreHeader = "PRÓLOGO";
            loreOnPage = null;
            showPrologue = true;
            prologuePage = 0;
            prologuePageT = Time.unscaledTime;
            Sfx.Play(Snd.Gong, NarrIn, 0.8f, 0f);
        }

        /// <summary>
        /// The starting page is clamped, and onPage is invoked right away with it, as it is on
        /// every later page change.
        /// </summary>
        private void OpenLoreBook(LorePage[] pages, string header, int page, System.Action<int> onPage)
        {
            loreBook = pages;
            loreHeader = header;
            loreOnPage = onPage;
            showPrologue = true;
            prologuePage = Mathf.Clamp(page, 0, pages.Length - 1);
            prologuePageT = Time.unscaledTime;
            loreOnPage?.Invoke(prologuePage);
            Sfx.Play(Snd.Gong, 0.4f, RiftClose, 0f);
        }

        /// <summary>
        /// Restarting prologuePageT replays the title and body fade-in for the new page.
        /// </summary>
        private void LoreGo(int page)
        {
            prologuePage = Mathf.Clamp(page, 0, LoreBook.Length - 1);
            prologuePageT = Time.unscaledTime;
            loreOnPage?.Invoke(prologuePage);
            Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
        }

        /// <summary>
        /// Only the real prologue marks loreSeen and saves, and it does so only the first time.
        /// Closing a lore book just clears its state.
        /// </summary>
        private void ClosePrologue()
        {
            showPrologue = false;
            bool book = loreBook != null;
            loreBook = null;
            loreOnPage = null;
            if (book) return;
            if (!Save.loreSeen)
            {
                Save.loreSeen = true;
                WorldSave.Save();
            }
        }

        /// <summary>
        /// Draws a full-screen overlay. The header and title fade in over 0.8 s after each page
        /// change, and the body starts after an AltarStepRise delay and fades over 0.9 s.
        /// </summary>
        private void DrawPrologue()
        {
            var book = LoreBook;
            LorePage pg = book[Mathf.Clamp(prologuePage, 0, book.Length - 1)];
            float t = Time.unscaledTime;
            float fade = Mathf.Clamp01((t - prologuePageT) / 0.8f);
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.01f, 0.01f, 0.03f, 0.94f));
            Gui.RadialGlow(new Rect(Gui.W / 2f - 900f, Gui.H / 2f - 520f, RacialCooldown, 1040f),
                new Color(pg.tint.r, pg.tint.g, pg.tint.b, 0.16f + 0.05f * Mathf.Sin(t * 0.8f)));
            // ItemSwing specks drift upward. creep cycles 0→1 at a per-speck speed, and x is
            // spread by the golden-ratio fraction 0.618…. Alpha follows sin(creep·π), so each
            // speck is brightest mid-climb.
            for (int s = 0; s < ItemSwing; s++)
            {
                float creep = Mathf.Repeat(t * (0.03f + s % 7 * 0.006f) + s * 0.137f, 1f);
                float sx = Gui.W * Mathf.Repeat(s * 0.6180339f, 1f) + Mathf.Sin(t * RollTime + s) * 30f;
                float sy = Gui.H * (1.05f - creep * NormDmg);
                float alpha = Mathf.Sin(creep * Mathf.PI) * 0.55f;
                float sz = 2f + s % 3;
                Gui.Rect(new Rect(sx, sy, sz, sz),
                    new Color(Mathf.Lerp(pg.tint.r, 1f, NarrOut), Mathf.Lerp(pg.tint.g, 1f, NarrOut), Mathf.Lerp(pg.tint.b, 1f, NarrOut), alpha));
            }
            Gui.Text(new Rect(0f, Gui.H * 0.2f - 46f, Gui.W, 26f),
                loreHeader + "  ·  " + (prologuePage + 1) + " / " + book.Length,
                15, new Color(1f, 0.92f, 0.75f, 0.6f * fade), TextAnchor.MiddleCenter, 1);
            Gui.OrnateTitle(Gui.W / 2f, Gui.H * 0.2f + 6f, pg.title,
                ItemSwing, CorruptNeed, fade);
            Rect textBox = new Rect(Gui.W / 2f - 520f, Gui.H * 0.2f + EgAnimR, 1040f, LumberRegrow);
            float bodyAlpha = Mathf.Clamp01((t - prologuePageT - AltarStepRise) / 0.9f);
            Gui.Para(textBox, pg.text, 24, new Color(0.95f, 0.93f, 0.9f, bodyAlpha));
            // While the skip confirmation is up, no buttons or keys are handled here.
            if (showSkipAsk) return;
            bool last = prologuePage >= book.Length - 1;
            bool book0 = loreBook != null;
            Rect next = new Rect(Gui.W / 2f - 170f, Gui.H * 0.78f, 340f, 60f);
            // On the last page a book shows "FECHAR" and the prologue shows "COMEÇAR A JORNADA";
            // otherwise the label is "CONTINUAR".
            if (Gui.MenuButton(next, last ? (book0 ? "FECHAR" : "COMEÇAR A JORNADA") : "CONTINUAR", null, 4, PObsidian))
            {
                if (last) ClosePrologue();
                else LoreGo(prologuePage + 1);
            }
            // Books get a previous button and a close button. The prologue gets a skip button,
            // which goes through ClosePrologue and so also marks loreSeen.
            if (book0)
            {
                if (prologuePage > 0 && Gui.Button(new Rect(next.x - 200f, next.y + 10f, 170f, CorruptDonutOuter),
                    "◀  Anterior", Gui.PanelLight, 16)) LoreGo(prologuePage - 1);
                if (!last && Gui.Button(new Rect(Gui.W / 2f - EgAnimR, next.yMax + FarCell, HeroRaidDrop, CorruptDonutOuter),
                    "Fechar", Gui.PanelLight, 16)) ClosePrologue();
            }
            else if (!last && Gui.Button(new Rect(Gui.W / 2f - EgAnimR, next.yMax + FarCell, HeroRaidDrop, CorruptDonutOuter),
                "Pular", Gui.PanelLight, 16)) ClosePrologue();
            // The skip-opening button appears only while inOpening and before Save.openDone is
            // set.
            if (!Save.openDone && inOpening && Gui.Button(new Rect(Gui.W - 250f, 30f, SideBuildR, CorruptCrossL),
                "Pular abertura", Gui.PanelLight, 16)) AskSkipOpening();
            // Draws one dot per page, tinted for the current page. In books a dot is clickable,
            // with its hit area padded 6 px on each side.
            for (int i = 0; i < book.Length; i++)
            {
                Color c = i == prologuePage ? pg.tint : new Color(1f, 1f, 1f, AltarStepRise);
                Rect rd = new Rect(Gui.W / 2f - book.Length * PTile + i * PObsidian, next.y - 30f, 10f, 10f);
                Gui.RoundRect(rd, c, 5f);
                if (book0 && i != prologuePage && Event.current.type == EventType.MouseDown &&
                    new Rect(rd.x - 6f, rd.y - 6f, 22f, 22f).Contains(Event.current.mousePosition))
                {
                    LoreGo(i);
                    Event.current.Use();
                }
            }
            Event e = Event.current;
            // Return or Space advances, or closes on the last page. Left arrow or A goes back, but
            // only in books and only past page 0.
            if (e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.Space))
            {
                if (last) ClosePrologue(); else LoreGo(prologuePage + 1);
                e.Use();
            }
            else if (book0 && e.type == EventType.KeyDown && (e.keyCode == KeyCode.LeftArrow || e.keyCode == KeyCode.A))
            {
                if (prologuePage > 0) { LoreGo(prologuePage - 1); e.Use(); }
            }
        }

        /// <summary>
        /// IceRaidLevel + AscMax × level, with the level floored at 1, so lv 0 and lv 1 need the
        /// same XP.
        /// </summary>
        public static int LumberXpNeed(int lv) => IceRaidLevel + AscMax * Mathf.Max(1, lv);

        /// <summary>
        /// Material 27 requires level 20, material 25 requires level 15, and every other material
        /// requires level 1.
        /// </summary>
        public static int WoodReqLevel(int mat)
        {
            switch (mat)
            {
                case 27: return 20;
                case 25: return 15;
                default: return 1;
            }
        }

        /// <summary>
        /// Destroys the trees and stumps and unregisters the interactables for every index in
        /// builtLumber. Each index is bounds-checked against the current arrays. The arrays are
        /// then reallocated to gen.lumberTrees.Count, or 0 when gen is null, with every slot empty.
        /// </summary>
        private void BuildLumber()
        {
            foreach (int idx in builtLumber)
            {
                if (idx < lumberObjs.Length && lumberObjs[idx] != null) Destroy(lumberObjs[idx]);
                if (idx < lumberStumps.Length && lumberStumps[idx] != null) Destroy(lumberStumps[idx]);
                if (idx < lumberInter.Length && lumberInter[idx] != null) interactables.Remove(lumberInter[idx]);
            }
            builtLumber.Clear();
            lumberFalling.Clear();
            int n = gen != null ? gen.lumberTrees.Count : 0;
            lumberObjs = new GameObject[n];
            lumberStumps = new GameObject[n];
            lumberInter = new Interactable[n];
        }
    }
}
