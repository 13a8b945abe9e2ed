using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cosmetic paint for worn equipment — coloured voxel bits over the limbs. A piece's colour is its rarity colour (gear at a glance). Purely local; never networked.</summary>
    public static partial class EquipVisuals
    {
        private const string Tag = "Eq";
        private const string HairTag = "EqHair";
        static Item applyLegs;
        static Transform studGroup;                     // the plate's group — studs/bolts anchor to its local axes
        static Texture2D auraTex;
        static Material auraMat;

        public const int ArcHead0 = 25;
        public const int ArcChest0 = 21;
        public const int ArcLegs0 = 16;
        public const int ArcBack0 = 19;
        private const int ArcHeadN = 3;
        private const int ArcChestN = 3;
        private const int ArcLegsN = 2;
        private const int ArcBackN = 2;
        public const int ArcaneChance = 30;

        public const int BossHead0 = 31;
        public const int BossChest0 = 27;
        public const int BossLegs0 = 21;
        public const int BossBack0 = 24;
        static MythicSets.Pal[] bossPals;

        private const int HF_Open = 0;
        private const int HF_Great = 1;
        private const int HF_Horned = 2;
        private const int HF_Circlet = 3;
        private const int HF_Crown = 4;
        private const int HF_Hood = 5;
        private const int HF_Angel = 6;

        private const int CF_Leather = 0;
        private const int CF_Plate = 1;
        private const int CF_Scale = 2;
        private const int CF_Battle = 3;

        private const int LF_Leather = 0;
        private const int LF_Plate = 1;
        private const int LF_Scale = 2;

        public const int LeaHead0 = 28;
        public const int LeaChest0 = 24;
        public const int LeaLegs0 = 18;
        public const int LeaBack0 = 21;
        private const int LeaN = 3;
        public const int LeatherSetChance = 25;

        public const int MythicHead = 23;
        public const int MythicChest = 19;
        public const int MythicLegs = 14;
        public const int MythicBack = 17;

        /// <summary>Rarity metal colour for the armour plate.</summary>
        public static Color Metal(Rarity r)
        {
            switch (r)
            {
                case Rarity.Rare: return VoxelFactory.Hex("6a8acc");       // cool steel
                case Rarity.Epic: return VoxelFactory.Hex("7a4ab8");       // rich purple steel
                case Rarity.Legendary: return VoxelFactory.Hex("e8b84a");  // BRIGHT GOLD — reads as metal at a glance
                case Rarity.Celestial: return VoxelFactory.Hex("f8f4ec");  // PEARLESCENT SILVER
                case Rarity.Mythic: return VoxelFactory.Hex("8a0a22");     // DARK RED STEEL
                default: return VoxelFactory.Hex("a8b0bc");                // plain steel
            }
        }

        // Trim accent colour per rarity.
        static Color Trim(Rarity r)
        {
            switch (r)
            {
                case Rarity.Rare: return VoxelFactory.Hex("c8d8f0");
                case Rarity.Epic: return VoxelFactory.Hex("e0b8ff");
                case Rarity.Legendary: return VoxelFactory.Hex("fff1a8");
                case Rarity.Celestial: return VoxelFactory.Hex("8af0ff");
                case Rarity.Mythic: return VoxelFactory.Hex("ff4f9a");
                default: return VoxelFactory.Hex("6a6460");
            }
        }

        public static void Clear(CharacterModel m)
        {
            Transform[] bones = { m.head, m.torso, m.hips, m.legL, m.legR, m.armL, m.armR };
            foreach (var b in bones)
            {
                if (b == null) continue;
                for (int i = b.childCount - 1; i >= 0; i--)
                {
                    var t = b.GetChild(i);
                    if (t.name == Tag || t.name == HairTag) { t.gameObject.SetActive(false); Object.Destroy(t.gameObject); }
                }
            }
        }
        static Transform Group(Transform bone) { return VoxelFactory.Pivot(bone, Vector3.zero, Tag); }

        /// <summary>All equipment groups currently worn across the bones.</summary>
        static HashSet<Transform> EqGroups(CharacterModel m)
        {
            var set = new HashSet<Transform>();
            Transform[] bones = { m.head, m.torso, m.hips, m.legL, m.legR, m.armL, m.armR };
            foreach (var b in bones)
            {
                if (b == null) continue;
                for (int i = 0; i < b.childCount; i++)
                {
                    var t = b.GetChild(i);
                    if (t.name == Tag) set.Add(t);
                }
            }
            return set;
        }
        /// <summary>The equipment groups added since <paramref name="before"/>, the one with the most parts first.</summary>
        static List<Transform> NewGroups(CharacterModel m, HashSet<Transform> before)
        {
            var result = new List<Transform>();
            foreach (var t in EqGroups(m)) if (!before.Contains(t)) result.Add(t);
            // the MAIN piece — the one with the most parts — leads
            result.Sort(delegate (Transform a, Transform b)
                { return b.GetComponentsInChildren<MeshRenderer>(true).Length.CompareTo(a.GetComponentsInChildren<MeshRenderer>(true).Length); });
            return result;
        }

        /// <summary>Draws a cap of hair cubes across the top of the head, clear of the helm's metal, cut back over the face.
        /// Piece-local on the head. If the top of the head is not mostly covered, the natural hair shows instead.</summary>
        static void HelmHair(CharacterModel m, Item head)
        {
            // Needs the head bone and the hair-under-helm object; without either, the natural hair
            // state is left exactly as it was.
            if (m == null || m.head == null || m.hairUnderHelm == null) return;
            // Only a hood that hides the hair goes on; every other helm keeps the natural hair.
            if (!HeadIsHood(head) || HeadKeepsHair(head)) { VoxelFactory.SetHelmHair(m, true); return; }
            // Does the hair under the helm have enough cubes to draw from?
            int btC = 0;
            foreach (var b in m.hairUnderHelm.GetComponentsInChildren<MeshFilter>(true)) if (b.sharedMesh == VoxelFactory.CubeMesh) btC++;
            // Fewer than three cube parts in the hidden hair counts as no real hair to rebuild a
            // cap from, so the natural hair is left as it is.
            if (btC < 3) return;
            // the head's main block = the biggest cube part of the head model
            Transform hb = null; float hv = 0;
            for (int i = 0; i < m.head.childCount; i++)
            {
                var t = m.head.GetChild(i);
                var f = t.GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh != VoxelFactory.CubeMesh) continue;
                // Volume is the product of the local scale axes, with Abs so a mirrored (negative)
                // scale still competes on size.
                var sc = t.localScale; float v = Mathf.Abs(sc.x * sc.y * sc.z);
                if (v > hv) { hv = v; hb = t; }
            }
            if (hb == null) return;
            // hs is the half-extent, so top is the upper face and x0..x1, z0..z1 span the block; a
            // block at y 0.3 with scale 0.4 gives top 0.5.
            Vector3 c = hb.localPosition, hs = hb.localScale * 0.5f;
            float top = c.y + hs.y, x0 = c.x - hs.x, x1 = c.x + hs.x, z0 = c.z - hs.z, z1 = c.z + hs.z;
            // armour parts on the head → cover volumes (local boxes), ~2cm expanded
            var boxes = new List<Bounds>();
            bool Covered(Vector3 lp) { foreach (var b in boxes) if (b.Contains(lp)) return true; return false; }
            foreach (var eq in EqGroups(m))
            {
                if (eq.parent != m.head || !eq.gameObject.activeSelf) continue; // only armour that sits ON the head
                // each part's own box, not the whole group's
                foreach (var f in eq.GetComponentsInChildren<MeshFilter>(true))
                {
                    if (f.sharedMesh == null) continue;
                    var mb = f.sharedMesh.bounds;
                    var lb = new Bounds(Vector3.zero, Vector3.zero);
                    // The three low bits of i2 pick min or max on x, y and z, walking all eight
                    // corners of the mesh box into head space.
                    for (int i2 = 0; i2 < 8; i2++)
                    {
                        Vector3 corner = new Vector3((i2 & 1) == 0 ? mb.min.x : mb.max.x, (i2 & 2) == 0 ? mb.min.y : mb.max.y, (i2 & 4) == 0 ? mb.min.z : mb.max.z);
                        Vector3 lp = m.head.InverseTransformPoint(f.transform.TransformPoint(corner));
                        if (i2 == 0) lb = new Bounds(lp, Vector3.zero); else lb.Encapsulate(lp);
                    }
                    // A 2cm margin keeps hair cubes from sitting flush against, and flickering
                    // through, the armour surface.
                    lb.Expand(0.02f);
                    boxes.Add(lb);
                }
            }
            // No armour geometry sits on the head, so nothing can hide the hair and the natural
            // hair stays.
            if (boxes.Count == 0) { VoxelFactory.SetHelmHair(m, true); return; }
            // natural hair unless at least 55% of the top of the head is covered by armour
            int tot = 0, cov = 0;
            for (int i = 0; i < 5; i++) for (int j = 0; j < 5; j++)
            {
                // A 5x5 grid from 15% to 85% across the top, 3cm above it; with 25 samples, 14
                // must be covered to pass 55%.
                Vector3 lp = new Vector3(Mathf.Lerp(x0, x1, 0.15f + i * 0.175f), top + 0.03f, Mathf.Lerp(z0, z1, 0.15f + j * 0.175f));
                tot++; if (Covered(lp)) cov++;
            }
            // Mostly bare tops keep the natural hair rather than a cap that would look cut apart.
            if (cov < tot * 0.55f) { VoxelFactory.SetHelmHair(m, true); return; }
            VoxelFactory.SetHelmHair(m, false);
            Color hc = m.hasHairColor ? m.hairColor : new Color(0.25f, 0.18f, 0.12f);
            var gH = VoxelFactory.Pivot(m.head, Vector3.zero, HairTag);
            // cap: top slab + side bands over the temples, back rows over the nape, front fringe under the brow
            float mid = c.y + hs.y * 0.15f, lo = c.y - hs.y * 0.7f, fringe = top - hs.y * 0.45f;
            // Rows step down 9cm from just under the top until 70% of the half-height below the
            // block centre.
            for (float py = top - 0.045f; py > lo; py -= 0.09f)
            {
                // side bands — below the temples only towards the back, clear of the face
                for (float pz = z0 + 0.045f; pz < z1; pz += 0.09f)
                {
                    // Below mid, only the rear 60% of the side depth gets hair, which keeps the
                    // face clear.
                    if (py < mid && pz > c.z - hs.z * 0.2f) continue;
                    foreach (float s in new[] { -1f, 1f })
                    {
                        Vector3 lp = new Vector3(s > 0 ? (x1 + 0.0225f) : (x0 - 0.0225f), py, pz);
                        // Both the cube centre and a point 3cm further out must be clear, so hair
                        // never pokes through armour that sits just beside it.
                        if (!Covered(lp) && !Covered(lp + new Vector3(s * 0.03f, 0, 0)))
                            VoxelFactory.Cube(gH, lp, new Vector3(0.045f, 0.09f, 0.09f), hc, false, false, true, "v");
                    }
                }
                // back rows
                for (float px = x0 + 0.045f; px < x1; px += 0.09f)
                {
                    Vector3 bak = new Vector3(px, py, z0 - 0.0225f);
                    if (!Covered(bak) && !Covered(bak - new Vector3(0, 0, 0.03f)))
                        VoxelFactory.Cube(gH, bak, new Vector3(0.09f, 0.09f, 0.045f), hc, false, false, true, "v");
                    // Fringe rows run only in the top 45% of the half-height, high on the brow.
                    if (py >= fringe) // the FRINGE: rows high on the brow under the helm rim
                    {
                        Vector3 fro = new Vector3(px, py, z1 + 0.0225f);
                        if (!Covered(fro) && !Covered(fro + new Vector3(0, 0, 0.03f)))
                            VoxelFactory.Cube(gH, fro, new Vector3(0.09f, 0.09f, 0.036f), hc, false, false, true, "v");
                    }
                }
            }
            // top slab
            for (float px = x0 + 0.045f; px < x1; px += 0.09f)
                for (float pz = z0 + 0.045f; pz < z1; pz += 0.09f)
                {
                    Vector3 lp = new Vector3(px, top + 0.0225f, pz);
                    if (!Covered(lp) && !Covered(lp + new Vector3(0, 0.03f, 0)))
                        VoxelFactory.Cube(gH, lp, new Vector3(0.09f, 0.045f, 0.09f), hc, false, false, true, "v");
                }
        }
        /// <summary>Paints the worn visuals from the worn gear. show=false clears (knocked down). Local only.
        /// All newly built groups then share one rune flow anchored on the torso.</summary>
        public static void Apply(CharacterModel m, Item head, Item chest, Item legs, Item back, bool show)
        {
            if (m == null || m.head == null) return;
            // Old groups are cleared first, so calling this again never stacks duplicate armour.
            Clear(m);
            // This static is overwritten on every call; builders see only the legs of the latest
            // Apply.
            applyLegs = legs; // read by the piece builders
            // Cover is set up front from what is worn, then corrected below if a piece fails to
            // build.
            VoxelFactory.SetArmorCover(m, show && chest != null, show && legs != null, show && back != null, show && head != null, show && head != null && HeadIsHood(head) && !HeadKeepsHair(head));
            List<Transform> mainEq = null;
            if (show)
            {
                var before = EqGroups(m);
                // tells the piece builders they run inside an armour equip
                MythicSets.ArmorFlow = true;
                // Resetting before the first piece gives every piece the same accent start, so the
                // result does not depend on which pieces are worn.
                MythicKit.ResetStagger();   // each piece's accents step from the same start, so a mixed set never drifts too
                bool hok = true, cok = true, lok = true, bok = true;
                // Each piece builds INDEPENDENTLY: a piece that throws is dropped with its parts, the rest still show.
                try
                {
                    hok = SafePiece(m, head, Head, "cabeça");
                    // Hair runs only after a helm built cleanly; its own failure is caught so it
                    // never drops the helm.
                    if (head != null && hok) { try { HelmHair(m, head); } catch (System.Exception e) { Debug.LogWarning("[Quarovia] cabelo do elmo: " + e.Message); } }
                    // Snapshots around chest and legs pick out just those pieces' groups for the
                    // under-suit colour.
                    var grSh = EqGroups(m);
                    cok = SafePiece(m, chest, Chest, "peito");
                    var chestGroups = NewGroups(m, grSh);
                    grSh = EqGroups(m);
                    lok = SafePiece(m, legs, Legs, "pernas");
                    var legsGroups = NewGroups(m, grSh);
                    try
                    {
                        if (chest != null && cok) UnderSuitChest(m, MainColorOf(chestGroups, VoxelFactory.Hex("2a2830")));
                        // Legs with no groups of their own take the chest's colour instead.
                        if (legs != null && lok) UnderSuitLegs(m, MainColorOf(legsGroups.Count > 0 ? legsGroups : chestGroups, VoxelFactory.Hex("2a2830")));
                    }
                    catch (System.Exception ein) { Debug.LogWarning("[Quarovia] forro da armadura: " + ein.Message); }
                    // The back is built last, after the under-suit.
                    bok = SafePiece(m, back, Back, "costas");
                }
                finally { MythicSets.ArmorFlow = false; }
                // a failed piece no longer covers its section
                if (!(hok && cok && lok && bok))
                    VoxelFactory.SetArmorCover(m, cok && chest != null, lok && legs != null, bok && back != null, hok && head != null, hok && head != null && HeadIsHood(head) && !HeadKeepsHair(head));
                // whole-set auras from the full worn loadout
                try { MythicAuraFor(m, head, chest, legs, back); BossAuraFor(m, head, chest, legs, back); GradeAuraFor(m, head, chest, legs, back); }
                catch (System.Exception g) { Debug.LogWarning("[Quarovia] aura do conjunto: " + g.Message); }
                // Everything new since the first snapshot, auras included, the largest group
                // first.
                mainEq = NewGroups(m, before);
            }
            // ONE rune flow carries the whole worn set's groups.
            VoxelFactory.FixZFight(m);
            // The largest group anchors the flow 0.45 up and 0.15 forward on the torso; root scale
            // defaults to 1 with no root.
            if (mainEq != null && mainEq.Count > 0 && m.torso != null)
                RuneFlow.Attach(mainEq[0], mainEq, m.torso.TransformPoint(new Vector3(0f, 0.45f, 0.15f)), m.root != null ? Mathf.Abs(m.root.lossyScale.x) : 1f);
            // Runs last, after every group is added or removed.
            m.CollectRenderers();
        }

        /// <summary>Builds one worn piece: on a throw the warning is logged, the piece's new groups are removed and false is returned, so the other pieces still show.</summary>
        static bool SafePiece(CharacterModel m, Item it, System.Action<CharacterModel, Item> build, string what)
        {
            // A missing piece counts as success, so the cover flags stay as they were.
            if (it == null) return true;
            var before = EqGroups(m);
            try { ApplyPiece(m, it, build); return true; }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[Quarovia] armadura (" + what + ") " + it.name + ": " + ex.Message);
                // Objects are deactivated before Destroy because Destroy takes effect only at the
                // end of the frame; otherwise a half-built piece would still render until then.
                foreach (var g in NewGroups(m, before)) if (g != null) { g.gameObject.SetActive(false); Object.Destroy(g.gameObject); }
                return false;
            }
        }

        /// <summary>Number of active equipment groups currently worn.</summary>
        public static int ArmorGroupCount(CharacterModel m)
        {
            if (m == null) return 0;
            int n = 0;
            // Groups that are only deactivated, like the failed or cleared ones still waiting to
            // be destroyed, are not counted.
            foreach (var t in EqGroups(m)) if (t != null && t.gameObject.activeSelf) n++;
            return n;
        }

        /// <summary>Builds one piece. Mythic, boss and graded pieces style themselves; any other piece gets its rarity style, presence and shine.</summary>
        static void ApplyPiece(CharacterModel m, Item it, System.Action<CharacterModel, Item> build)
        {
            if (it == null) return;
            // Mythic, boss and graded pieces place and colour every accent themselves.
            if (MythicVisual(it) || BossVisual(it) || Graded(it)) { build(m, it); return; }
            var before = EqGroups(m);
            build(m, it);
            var groups = NewGroups(m, before);
            ItemStyle.StyleArmor(groups, it);
            ArmorPresence(groups, it);
            foreach (var g in groups) GearShine.Apply(g, it.rarity);
        }

        // ---- ARMOUR PRESENCE ---------------------------------------------------------------

        static void ArmorPresence(List<Transform> groups, Item it)
        {
            if (groups == null || it == null) return;
            // The rarity's numeric value is its tier, and it is clamped to the colour table so an
            // out-of-range value never indexes past it.
            int tier = (byte)it.rarity;
            var rc = RarityInfo.Colors[Mathf.Clamp(tier, 0, RarityInfo.Colors.Length - 1)];

            Transform b0 = groups.Count > 0 ? groups[0] : null;
            if (b0 == null) return;

            // Only tier 3 and up gets an aura, placed on the main (largest) group.
            if (tier >= 3)
            {
                // an aura of the rarity colour around the main piece
                var rs = b0.GetComponentsInChildren<MeshRenderer>(true);
                if (rs.Length > 0)
                {
                    // World bounds are seeded from the first renderer, because encapsulating into
                    // default bounds would drag in the origin.
                    Bounds ab = rs[0].bounds;
                    foreach (var x in rs) ab.Encapsulate(x.bounds);
                    AddAura(b0, ab, rc, tier);
                }
            }
        }

        /// <summary>The group's cube bounds in its own space, and the colour of its biggest non-glowing cube.</summary>
        static bool LocalBox(Transform g, out Bounds lb, out Color main)
        {
            lb = default(Bounds);
            main = Color.gray;
            bool any = false;
            float best = -1f;
            foreach (var f in g.GetComponentsInChildren<MeshFilter>(true))
            {
                if (f.sharedMesh != VoxelFactory.CubeMesh) continue;
                var t = f.transform;
                for (int i = 0; i < 8; i++)
                {
                    // Unit-cube corners at ±0.5, mapped through each cube's transform into group
                    // space.
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 lp = g.InverseTransformPoint(t.TransformPoint(corner));
                    if (!any) { lb = new Bounds(lp, Vector3.zero); any = true; } else lb.Encapsulate(lp);
                }
                var r = f.GetComponent<MeshRenderer>();
                // Unlit glow cubes still widen the box but never set the main colour.
                if (r == null || r.sharedMaterial == null || r.sharedMaterial.shader == VoxelFactory.UnlitBase.shader) continue;
                var sc = t.localScale; float v = sc.x * sc.y * sc.z;
                if (v > best) { best = v; main = r.sharedMaterial.color; }
            }
            return any;
        }

        static GameObject Bk(Transform g, Vector3 pos, Vector3 size, Color c) { return VoxelFactory.Cube(g, pos, size, c, false, false, true, "v"); }

        /// <summary>Adds bulk to a piece by the bone it sits on: a chest plate on the torso, cuffs at the wrists, knee plates on the legs.</summary>
        static void ArmorBulk(Transform g, int tier, Color trim)
        {
            Bounds lb; Color main;
            if (g.parent == null || !LocalBox(g, out lb, out main)) return;
            string bone = g.parent.name;
            Color dark = Color.Lerp(main, Color.black, 0.22f);
            Color light = Color.Lerp(main, Color.white, 0.14f);
            if (bone == "Torso")
            {
                // Plates under 0.3 wide or 0.25 tall are too small for a chest plate.
                if (lb.size.x < 0.3f || lb.size.y < 0.25f) return;
                float front = lb.max.z;
                float y = lb.min.y + lb.size.y * 0.66f;
                Bk(g, new Vector3(0f, y, front + 0.015f), new Vector3(lb.size.x * 0.7f, lb.size.y * 0.3f, 0.035f), light);
                return;
            }
            if (bone == "ArmL" || bone == "ArmR")
            {
                // A cuff goes on only when the piece reaches below -0.32 on the arm.
                if (lb.min.y < -0.32f)
                {
                    Bk(g, new Vector3(0f, -0.43f, lb.center.z), new Vector3(lb.size.x + 0.04f, 0.07f, lb.size.z + 0.04f), dark);
                    return;
                }
            }
            else if (bone == "LegL" || bone == "LegR")
            {
                if (lb.min.y < -0.3f)
                    Bk(g, new Vector3(0f, -0.36f, lb.max.z + 0.02f), new Vector3(lb.size.x * 0.7f, 0.11f, 0.05f), light);
            }
        }

        /// <summary>The cube's scale relative to the group's.</summary>
        static Vector3 Rel(Transform cube, Transform g)
        {
            Vector3 cs = cube.lossyScale, gs = g.lossyScale;
            // The divisors are floored at 0.0001 so a zero-scale group never divides by zero.
            return new Vector3(cs.x / Mathf.Max(0.0001f, gs.x), cs.y / Mathf.Max(0.0001f, gs.y), cs.z / Mathf.Max(0.0001f, gs.z));
        }

        /// <summary>A stud on a plate cube, sized in metres of the plate's group.</summary>
        static GameObject Stud(Transform cube, Vector3 pos, Vector3 meters, Color c, bool glow = false)
        {
            Vector3 rel = Rel(cube, studGroup);
            // The stud size is divided by the cube's relative scale, so a 0.07m stud stays 0.07m
            // whatever the plate's stretch.
            return VoxelFactory.Cube(cube, pos, new Vector3(meters.x / Mathf.Max(0.001f, rel.x), meters.y / Mathf.Max(0.001f, rel.y), meters.z / Mathf.Max(0.001f, rel.z)), c, glow, false, false, "v");
        }

        /// <summary>Plate details: from rare up, the main plate gets a trim boss with a glowing gem.</summary>
        static void PlateDetail(Transform cube, Transform g, int tier, Color trim, Color rivet, Color rc, bool main)
        {
            studGroup = g;
            Vector3 rel = Rel(cube, g);
            // The face sits 1cm beyond the cube's +z face, measured in group metres.
            float face = 0.5f + 0.01f / Mathf.Max(0.001f, rel.z);
            if (tier >= 2 && main)
            {
                Stud(cube, new Vector3(0f, 0.18f, face), new Vector3(0.07f, 0.07f, 0.016f), trim, false);
                // The gem sits a further 1cm out so it shows in front of the trim boss.
                Stud(cube, new Vector3(0f, 0.18f, face + 0.01f / rel.z), new Vector3(0.045f, 0.045f, 0.016f), Color.Lerp(rc, Color.white, 0.25f), true);
            }
        }

        /// <summary>A soft particle aura drifting up around the bounds in the rarity colour; the shared material is built once.</summary>
        public static void AddAura(Transform g, Bounds b, Color rc, int tier)
        {
            // The texture and material are made once and shared by every aura; HideAndDontSave
            // keeps them alive across scene loads.
            if (auraMat == null)
            {
                var tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
                auraTex = tex;
                for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
                {
                    // cx and cy run from -1 to 1 across the texture; alpha falls from centre to
                    // edge, raised to the 1.8 power for a soft dot.
                    float cx = (x + 0.5f) / 16f - 1f, cy = (y + 0.5f) / 16f - 1f;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - Mathf.Sqrt(cx * cx + cy * cy)), 1.8f)));
                }
                tex.Apply();
                Shader sh = Resources.Load<Shader>("RennemexAdditive");
                // If the custom additive shader is missing or unsupported, the built-in sprite
                // shader is used instead.
                if (sh == null || !sh.isSupported) sh = Shader.Find("Sprites/Default");
                auraMat = new Material(sh) { mainTexture = tex, renderQueue = 3010, hideFlags = HideFlags.HideAndDontSave };
            }
            var ps = new GameObject("AuraArmadura").AddComponent<ParticleSystem>();
            ps.transform.SetParent(g, false);
            ps.transform.position = b.center;
            // The system is stopped and cleared right after it is created, while its modules are
            // set, then played at the end.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            // Tier 4 and up caps at the MythicLegs count; lower tiers cap at 8.
            main.maxParticles = tier >= 4 ? MythicLegs : 8;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.4f, 2.4f);
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.06f);
            Color hot = Color.Lerp(rc, Color.white, 0.45f);
            main.startColor = new ParticleSystem.MinMaxGradient(rc, hot);
            // World simulation lets particles trail behind as the fighter moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.cullingMode = ParticleSystemCullingMode.Pause;
            var em = ps.emission;
            em.rateOverTime = tier >= 4 ? 5f : 3f;
            var sl = ps.shape;
            sl.enabled = true; sl.shapeType = ParticleSystemShapeType.Box;
            // Each axis of the emit box is at least 0.2 so that thin pieces still spread their
            // particles.
            sl.scale = new Vector3(Mathf.Max(0.2f, b.size.x), Mathf.Max(0.2f, b.size.y), Mathf.Max(0.2f, b.size.z));
            var vel = ps.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            vel.x = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            vel.z = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            vel.y = new ParticleSystem.MinMaxCurve(0.12f, 0.3f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient gr = new Gradient();
            gr.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.45f, 0.3f), new GradientAlphaKey(0f, 1f) });
            col.color = new ParticleSystem.MinMaxGradient(gr);
            var pr = ps.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = auraMat;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            pr.receiveShadows = false;
            ps.Play();
        }

        static GameObject C(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false) { return VoxelFactory.Cube(p, pos, size, c, glow, false, true, "v"); }
    }
}
