/*
 * Replaces groups of sibling cube renderers on a character with shared baked meshes. Merge checks
 * the model's flags and the root's behaviours, marks the bones and anchors to keep, then Walk
 * descends the hierarchy while MergeChildren sorts each parent's leaf cubes into groups by layer
 * and shadow settings. BuildGroup hashes a group's poses and materials to find or build a cached
 * mesh, adds a child holding it with a MergedPart, and disables the source renderers while
 * recording them in the model's mergedAway set. Cache entries track their MergedPart users, and
 * Release and the periodic Sweep destroy a mesh once none remain. Every pass shares the static
 * scratch lists, so calls must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    /// <summary>
    /// Bakes the leaf cube renderers of a character into shared slab meshes, one
    /// per parent transform and render-state group, so a character draws as a few
    /// slabs instead of thousands of cubes. Bones and sockets are kept, so every
    /// effect still drives a real transform; the merged cubes are only disabled.
    /// </summary>
    public static class CharMerge
    {
        /// <summary>
        /// Public switch that can be set directly; On combines it with the command line and batch
        /// mode.
        /// </summary>
        public static bool Enabled = true;
        /// <summary>
        /// The command line is read lazily on first access; a "-nomerge" argument clears Enabled,
        /// and batch mode always yields false even when Enabled is true.
        /// </summary>
        public static bool On
        {
            get
            {
                if (!argsRead)
                {
                    argsRead = true;
                    // argsRead is already true here, so if reading the arguments throws, Enabled
                    // keeps its value and the read is not tried again.
                    try
                    {
                        foreach (string a in System.Environment.GetCommandLineArgs())
                            if (a == "-nomerge")
                                Enabled = false;
                    }
                    catch { }
                }
                return Enabled && !Application.isBatchMode;
            }
        }
        private static bool argsRead;

        // While above zero, Merge does nothing; callers raise it around wholesale
        // rebuilds.
        public static int suspend;

        // A group with fewer cubes than this is left as separate cubes.
        private const int MinGroup = 2;
        /// <summary>
        /// Name of every slab object; SkipSubtree checks it so a later Walk never descends into or
        /// re-merges a slab.
        /// </summary>
        private const string MergedName = "Merged";

        // Merged-shader clones keyed by the source material's entity id.
        private static readonly Dictionary<int, Material> variants = new Dictionary<int, Material>();

        /// <summary>
        /// Cached result of the shader lookup; shaderTried makes the lookup happen once even when
        /// it finds nothing.
        /// </summary>
        private static Shader mergedShader;
        private static bool shaderTried;

        /// <summary>The shader the character materials are cloned onto; null when it
        /// is missing or unsupported.</summary>
        private static Shader MergedShader
        {
            get
            {
                if (!shaderTried)
                {
                    shaderTried = true;
                    // Looks in Resources first and falls back to Shader.Find by name.
                    Shader s = Resources.Load<Shader>("RennemexCharVoxelMerged");
                    if (s == null)
                        s = Shader.Find("Rennemex/CharVoxelMerged");
                    // An unsupported shader is stored as null, so character-shader cubes stay
                    // unmerged on that platform.
                    mergedShader = s != null && s.isSupported ? s : null;
                }
                return mergedShader;
            }
        }

        /// <summary>
        /// The material a merged slab draws, or null when the cube must stay unmerged.
        /// Lit and unlit base materials are used as they are; character materials are
        /// cloned onto the merged shader with their own properties and queue. Anything
        /// from the alpha-test queue on stays unmerged.
        /// </summary>
        private static Material UseMaterial(Material m)
        {
            if (m == null) return null;
            Shader s = m.shader;
            if (s == null) return null;
            // Alpha-tested and later queues (transparent, overlay) keep their own renderers.
            if (m.renderQueue >= (int)UnityEngine.Rendering.RenderQueue.AlphaTest) return null;

            // Base lit and unlit materials need no clone, so all slabs using them share the very
            // same material.
            if (s == VoxelFactory.LitShader || s == VoxelFactory.UnlitBase.shader)
                return m;

            if (s != VoxelFactory.CharShader) return null;
            Shader dst = MergedShader;
            if (dst == null) return null;

            // One clone per source material, reused by every character that uses it.
            int key = ((Object)m).GetEntityId().GetHashCode();
            // A destroyed clone compares equal to null under Unity's equality, so it falls through
            // and is rebuilt under the same key.
            if (variants.TryGetValue(key, out Material v) && v != null) return v;

            v = new Material(dst) { name = m.name + " (junto)" };
            v.CopyPropertiesFromMaterial(m);
            // The queue is copied after the properties so the slab sorts at the same point as the
            // cubes it replaces.
            v.renderQueue = m.renderQueue;
            variants[key] = v;
            return v;
        }

        // One slab mesh per distinct group layout, keyed by a hash of every cube's
        // local pose and materials, and shared by all parts that use it.
        private static readonly Dictionary<ulong, Entry> cache = new Dictionary<ulong, Entry>();
        /// <summary>
        /// Unscaled time before which Sweep returns at once.
        /// </summary>
        private static float nextSweep;

        // All buffers below persist and are cleared on each build, so a build does
        // not allocate them again.

        private static readonly HashSet<Transform> keep = new HashSet<Transform>();
        /// <summary>
        /// Candidates for the parent currently handled by MergeChildren; each holds the index of
        /// its group in groups.
        /// </summary>
        private static readonly List<Cand> cands = new List<Cand>(64);
        private static readonly List<GroupKey> groups = new List<GroupKey>(4);
        private static readonly List<Component> comps = new List<Component>(4);
        private static readonly List<Material> tmpMats = new List<Material>(2);
        private static readonly List<MonoBehaviour> behs = new List<MonoBehaviour>(4);
        private static readonly List<Material> groupMats = new List<Material>(8);
        /// <summary>
        /// Indices into cands of the group being built; BuildGroup and BuildEntry both read it.
        /// </summary>
        private static readonly List<int> groupIdx = new List<int>(64);

        /// <summary>
        /// Copy of the shared cube mesh's data made once by EnsureCube and reused by every
        /// BuildEntry.
        /// </summary>
        private static Vector3[] cubeV, cubeN;
        private static Vector2[] cubeUv;
        private static int[] cubeT;

        /// <summary>Distinct slab meshes alive.</summary>
        public static int LiveMeshes => cache.Count;

        /// <summary>Cube renderers replaced by slabs so far.</summary>
        public static int CubesMerged { get; private set; }

        // Every few seconds, drops slab meshes that no part uses any more.
        private static void Sweep()
        {
            // Unscaled time keeps sweeps running while the game's time scale is zero.
            float now = Time.unscaledTime;
            if (now < nextSweep) return;
            nextSweep = now + 8f;

            List<ulong> dead = null;
            foreach (KeyValuePair<ulong, Entry> kv in cache)
            {
                Entry e = kv.Value;
                // Destroyed parts compare equal to null, so parts gone without a Release are
                // pruned here too.
                e.users.RemoveAll(u => u == null);
                if (e.users.Count == 0)
                {
                    if (dead == null) dead = new List<ulong>();
                    dead.Add(kv.Key);
                }
            }
            if (dead == null) return;

            // Keys are collected first because the dictionary cannot be changed while it is being
            // enumerated.
            foreach (ulong k in dead)
            {
                if (cache.TryGetValue(k, out Entry e) && e.mesh != null)
                    Object.Destroy(e.mesh);
                cache.Remove(k);
            }
        }

        /// <summary>
        /// Called from MergedPart.OnDestroy and from Unmerge; p.entry is cleared first, so a second
        /// call for the same part returns at the top.
        /// </summary>
        internal static void Release(MergedPart p)
        {
            if (p == null || p.entry == null) return;
            Entry e = p.entry;
            p.entry = null;
            e.users.Remove(p);
            for (int i = e.users.Count - 1; i >= 0; i--)
                if (e.users[i] == null)
                    e.users.RemoveAt(i);
            if (e.users.Count > 0) return;

            // The slot is removed only if it still holds this entry; a newer entry that BuildGroup
            // stored under the same key stays cached.
            if (cache.TryGetValue(e.key, out Entry cached) && cached == e)
                cache.Remove(e.key);
            if (e.mesh != null)
                Object.Destroy(e.mesh);
        }

        /// <summary>
        /// Needs a readable cube mesh; on failure cubeV stays null, so the next Merge tries again.
        /// </summary>
        private static bool EnsureCube()
        {
            if (cubeV != null) return true;
            Mesh cube = VoxelFactory.CubeMesh;
            if (cube == null || !cube.isReadable) return false;

            cubeV = cube.vertices;
            cubeN = cube.normals;
            cubeUv = cube.uv;
            cubeT = cube.triangles;
            // Normals must match the vertices one to one, because BuildEntry indexes both with the
            // same vertex number.
            if (cubeV == null || cubeV.Length == 0 || cubeN.Length != cubeV.Length || cubeT.Length == 0)
            {
                cubeV = null;
                return false;
            }
            // A cube without matching UVs gets zero UVs so channel 0 still has one entry per
            // vertex.
            if (cubeUv == null || cubeUv.Length != cubeV.Length)
                cubeUv = new Vector2[cubeV.Length];
            return true;
        }

        /// <summary>
        /// Returns true if at least one slab was built. mergeDone is set only after the suspend
        /// check, so a suspended call can run later, but a call that then fails on On or EnsureCube
        /// is not retried.
        /// </summary>
        public static bool Merge(CharacterModel m)
        {
            if (m == null || m.root == null || m.mergeDone || m.noMerge) return false;
            if (suspend > 0) return false;
            m.mergeDone = true;
            if (!On || !EnsureCube()) return false;
            // A root carrying any behaviour outside the allowed list marks the model noMerge for
            // good.
            if (!SafeRoot(m.root))
            {
                m.noMerge = true;
                return false;
            }

            Sweep();
            keep.Clear();
            AddKeep(m);
            bool merged = false;
            // A thrown exception is logged and Merge returns false; slabs built before it stay in
            // place.
            try
            {
                merged = Walk(m, m.root, true);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("[Quarovia] juntar blocos do personagem falhou (fica bloco por bloco): " + ex.Message);
            }
            finally
            {
                // The buffers are cleared so they hold no transforms or renderers between calls.
                keep.Clear();
                cands.Clear();
            }
            return merged;
        }

        // Bones, sockets and outfit anchors are never merged away.
        private static void AddKeep(CharacterModel m)
        {
            // Null slots are skipped, so a model lacking wings, tail or outfit anchors still
            // works.
            void K(Transform t)
            {
                if (t != null) keep.Add(t);
            }
            K(m.root);
            K(m.hips);
            K(m.torso);
            K(m.head);
            K(m.armL);
            K(m.armR);
            K(m.legL);
            K(m.legR);
            K(m.handL);
            K(m.handR);
            K(m.weaponSocket);
            K(m.weaponSocketL);
            K(m.scarf);
            K(m.equipRoot);
            K(m.wingL);
            K(m.wingR);
            K(m.tail);
            K(m.outfitTorso);
            K(m.outfitBack);
            K(m.outfitLow);
            K(m.outfitHips);
            K(m.outfitArmL);
            K(m.outfitArmR);
            K(m.outfitLegL);
            K(m.outfitLegR);
            K(m.accessoryHead);
            K(m.hairUnderHelm);
            K(m.hairSway);
        }

        /// <summary>
        /// A null entry counts as allowed; any behaviour type not listed blocks the merge.
        /// </summary>
        private static bool SafeBehaviour(MonoBehaviour b)
        {
            return b == null || b is Spinner || b is CapeSway || b is EmberFx || b is BodyPhysics
                || b is CharLod || b is FlagWave || b is WarpPop || b is FxCull;
        }

        /// <summary>
        /// Only the root's own components are checked; children are judged later by SkipSubtree.
        /// </summary>
        private static bool SafeRoot(Transform root)
        {
            behs.Clear();
            root.GetComponents<MonoBehaviour>(behs);
            foreach (MonoBehaviour b in behs)
            {
                if (!SafeBehaviour(b))
                {
                    behs.Clear();
                    return false;
                }
            }
            behs.Clear();
            return true;
        }

        /// <summary>
        /// Returning true skips the whole subtree: sockets, the equipment root, existing slabs, the
        /// listed names, or any node with a behaviour outside the allowed list.
        /// </summary>
        private static bool SkipSubtree(CharacterModel m, Transform t)
        {
            if (t == m.weaponSocket || t == m.weaponSocketL || t == m.equipRoot) return true;
            if (t.GetComponent<MergedPart>() != null) return true;

            string n = t.name;
            if (n == "Eq" || n == "EliteRing" || n == "EliteCrown" || n == "Socket" || n == "WeaponSocket"
                || n == "WeaponSocketL" || n == "GlitchBits" || n == MergedName)
                return true;

            behs.Clear();
            t.GetComponents<MonoBehaviour>(behs);
            bool skip = false;
            foreach (MonoBehaviour b in behs)
            {
                if (!SafeBehaviour(b))
                {
                    skip = true;
                    break;
                }
            }
            behs.Clear();
            return skip;
        }

        /// <summary>
        /// The root is never skipped. Leaves are merged by their parent's MergeChildren, so
        /// recursion only enters children that have children; new slab children have none and are
        /// not walked.
        /// </summary>
        private static bool Walk(CharacterModel m, Transform t, bool isRoot)
        {
            if (!isRoot && SkipSubtree(m, t)) return false;
            bool merged = MergeChildren(m, t);
            for (int n = t.childCount, i = 0; i < n; i++)
            {
                Transform c = t.GetChild(i);
                if (c.childCount > 0)
                    merged |= Walk(m, c, false);
            }
            return merged;
        }

        // A leaf cube named "v" with only a transform, filter and renderer, one
        // mergeable material and a non-degenerate scale.
        private static bool Candidate(Transform c, out Cand cand)
        {
            cand = default(Cand);
            if (c.childCount != 0 || !c.gameObject.activeSelf || keep.Contains(c)) return false;

            comps.Clear();
            c.GetComponents<Component>(comps);
            int count = comps.Count;
            comps.Clear();
            if (count != 3) return false;

            MeshFilter mf = c.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh != VoxelFactory.CubeMesh) return false;
            MeshRenderer r = c.GetComponent<MeshRenderer>();
            if (r == null || !r.enabled || r.forceRenderingOff) return false;
            if (c.name != "v") return false;

            tmpMats.Clear();
            r.GetSharedMaterials(tmpMats);
            if (tmpMats.Count != 1)
            {
                tmpMats.Clear();
                return false;
            }
            Material src = tmpMats[0];
            tmpMats.Clear();
            Material mat = UseMaterial(src);
            if (mat == null) return false;

            Vector3 s = c.localScale;
            // Near-zero scales are rejected because BuildEntry divides normals by each scale
            // component.
            if (Mathf.Abs(s.x) < 1e-5f || Mathf.Abs(s.y) < 1e-5f || Mathf.Abs(s.z) < 1e-5f) return false;

            cand = new Cand { t = c, r = r, mat = mat, src = src };
            return true;
        }

        /// <summary>
        /// Cubes are grouped by layer and shadow settings through a linear scan. For five cubes,
        /// three casting shadows and two not, both groups reach MinGroup and two slabs are built; a
        /// lone cube with unique settings stays as it is.
        /// </summary>
        private static bool MergeChildren(CharacterModel m, Transform parent)
        {
            cands.Clear();
            groups.Clear();
            int count = parent.childCount;
            for (int i = 0; i < count; i++)
            {
                if (!Candidate(parent.GetChild(i), out Cand c)) continue;

                GroupKey gk = new GroupKey
                {
                    layer = c.t.gameObject.layer,
                    shadows = c.r.shadowCastingMode,
                    receive = c.r.receiveShadows
                };
                int g = -1;
                for (int k = 0; k < groups.Count; k++)
                {
                    if (groups[k].layer == gk.layer && groups[k].shadows == gk.shadows && groups[k].receive == gk.receive)
                    {
                        g = k;
                        break;
                    }
                }
                if (g < 0)
                {
                    g = groups.Count;
                    groups.Add(gk);
                }
                c.group = g;
                cands.Add(c);
            }

            bool merged = false;
            for (int g = 0; g < groups.Count; g++)
            {
                groupIdx.Clear();
                for (int j = 0; j < cands.Count; j++)
                    if (cands[j].group == g)
                        groupIdx.Add(j);
                if (groupIdx.Count >= MinGroup && BuildGroup(m, parent, groups[g]))
                    merged = true;
            }
            cands.Clear();
            groupIdx.Clear();
            return merged;
        }

        // FNV-1a style mixing.
        private static ulong Hash(ulong h, int v)
        {
            // The int is reinterpreted as uint, so negative values keep their bits, and the
            // multiplier is the 64-bit FNV prime.
            h ^= (uint)v;
            h *= 1099511628211UL;
            return h;
        }

        private static ulong Hash(ulong h, float v)
        {
            // Floats are quantized to steps of 1/8192 before hashing; 0.5 becomes 4096, so poses
            // that round to the same step hash alike.
            return Hash(h, Mathf.RoundToInt(v * 8192f));
        }

        /// <summary>
        /// groupMats keeps materials in order of first appearance, and that index is each
        /// material's submesh. The key seeds with the FNV offset basis and covers the cube count
        /// plus every cube's pose, slab material and source material in child order, so identical
        /// parts on different characters share one mesh.
        /// </summary>
        private static bool BuildGroup(CharacterModel m, Transform parent, GroupKey gk)
        {
            groupMats.Clear();
            foreach (int i in groupIdx)
                if (!groupMats.Contains(cands[i].mat))
                    groupMats.Add(cands[i].mat);

            ulong key = 14695981039346656037UL;
            key = Hash(key, groupIdx.Count);
            foreach (int i in groupIdx)
            {
                Cand c = cands[i];
                Transform t = c.t;
                Vector3 p = t.localPosition;
                Quaternion q = t.localRotation;
                Vector3 s = t.localScale;
                key = Hash(key, p.x);
                key = Hash(key, p.y);
                key = Hash(key, p.z);
                key = Hash(key, q.x);
                key = Hash(key, q.y);
                key = Hash(key, q.z);
                key = Hash(key, q.w);
                key = Hash(key, s.x);
                key = Hash(key, s.y);
                key = Hash(key, s.z);
                key = Hash(key, ((Object)c.mat).GetEntityId().GetHashCode());
                key = Hash(key, ((Object)c.src).GetEntityId().GetHashCode());
            }

            int cubeVerts = cubeV.Length;
            int nVerts = groupIdx.Count * cubeVerts;
            // A cached entry is rebuilt if its mesh was destroyed or its vertex count does not
            // match this group.
            if (!cache.TryGetValue(key, out Entry entry) || entry.mesh == null || entry.verts != nVerts)
            {
                entry = BuildEntry(key, nVerts);
                if (entry == null) return false;
                cache[key] = entry;
            }

            // The slab sits under the same parent with an identity local pose, so the baked
            // parent-local vertices land where the cubes were.
            GameObject go = new GameObject(MergedName);
            go.layer = gk.layer;
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = entry.mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            // Material order here matches the submesh order BuildEntry produced, since both come
            // from groupMats.
            mr.sharedMaterials = groupMats.ToArray();
            mr.shadowCastingMode = gk.shadows;
            mr.receiveShadows = gk.receive;

            Renderer[] sources = new Renderer[groupIdx.Count];
            for (int i = 0; i < groupIdx.Count; i++)
                sources[i] = cands[groupIdx[i]].r;

            MergedPart part = go.AddComponent<MergedPart>();
            part.Init(entry, sources);
            entry.users.Add(part);

            // Created on first use; Filter reads this set to drop the hidden cubes from renderer
            // lists.
            if (m.mergedAway == null)
                m.mergedAway = new HashSet<Renderer>();
            foreach (Renderer r in sources)
            {
                // Sources are only disabled, which lets Unmerge bring them back.
                r.enabled = false;
                m.mergedAway.Add(r);
            }
            CubesMerged += sources.Length;
            return true;
        }

        // Builds the slab mesh: one submesh per material, with each cube's local
        // vertex, rotation and scale in UV channels 1 to 3.
        private static Entry BuildEntry(ulong key, int nVerts)
        {
            int cubeVerts = cubeV.Length;
            int cubeTris = cubeT.Length;
            List<Vector3> verts = new List<Vector3>(nVerts);
            List<Vector3> normals = new List<Vector3>(nVerts);
            List<Vector2> uv0 = new List<Vector2>(nVerts);
            List<Vector3> localVerts = new List<Vector3>(nVerts);
            List<Vector4> rotations = new List<Vector4>(nVerts);
            List<Vector3> scales = new List<Vector3>(nVerts);
            List<int>[] subs = new List<int>[groupMats.Count];
            for (int i = 0; i < subs.Length; i++)
                subs[i] = new List<int>(cubeTris * 4);

            MergedBox[] boxes = new MergedBox[groupIdx.Count];
            for (int i = 0; i < groupIdx.Count; i++)
            {
                Cand c = cands[groupIdx[i]];
                Transform t = c.t;
                Vector3 pos = t.localPosition;
                Quaternion rot = t.localRotation;
                Vector3 scale = t.localScale;
                Matrix4x4 trs = Matrix4x4.TRS(pos, rot, scale);
                // A negative scale product mirrors the cube, so the triangle winding is reversed
                // to keep faces outward; scale (-1, 1, 1) gives product -1.
                bool flip = scale.x * scale.y * scale.z < 0f;
                int baseIndex = verts.Count;
                Vector4 rotV = new Vector4(rot.x, rot.y, rot.z, rot.w);

                for (int v = 0; v < cubeVerts; v++)
                {
                    verts.Add(trs.MultiplyPoint3x4(cubeV[v]));
                    Vector3 n = cubeN[v];
                    // Inverse-transpose of rotation times scale: dividing by the scale then
                    // rotating. With scale (2, 1, 1), normal (1, 0, 0) becomes (0.5, 0, 0) and
                    // normalizes back to (1, 0, 0).
                    normals.Add((rot * new Vector3(n.x / scale.x, n.y / scale.y, n.z / scale.z)).normalized);
                    uv0.Add(cubeUv[v]);
                    localVerts.Add(cubeV[v]);
                    rotations.Add(rotV);
                    scales.Add(scale);
                }

                List<int> tris = subs[groupMats.IndexOf(c.mat)];
                for (int k = 0; k < cubeTris; k += 3)
                {
                    int a = baseIndex + cubeT[k];
                    int b = baseIndex + cubeT[k + 1];
                    int d = baseIndex + cubeT[k + 2];
                    if (flip)
                    {
                        tris.Add(a);
                        tris.Add(d);
                        tris.Add(b);
                    }
                    else
                    {
                        tris.Add(a);
                        tris.Add(b);
                        tris.Add(d);
                    }
                }

                // Colour comes from the original material, falling back to white; Pieces reports
                // it per box.
                Color color = c.src.HasProperty("_Color") ? c.src.color : Color.white;
                boxes[i] = new MergedBox { pos = pos, rot = rot, scale = scale, color = color };
            }

            Mesh mesh = new Mesh { name = "CharMerged" };
            // Above 65000 vertices the mesh switches to 32-bit indices, since 16-bit indices stop
            // at 65535.
            if (verts.Count > 65000)
                mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uv0);
            mesh.SetUVs(1, localVerts);
            mesh.SetUVs(2, rotations);
            mesh.SetUVs(3, scales);
            mesh.subMeshCount = subs.Length;
            // Bounds are skipped per submesh and computed once afterwards.
            for (int i = 0; i < subs.Length; i++)
                mesh.SetTriangles(subs[i], i, false);
            mesh.RecalculateBounds();
            // Passing true frees the CPU copy, so scripts can no longer read this mesh's data.
            mesh.UploadMeshData(true);
            return new Entry { mesh = mesh, boxes = boxes, verts = verts.Count, key = key };
        }

        /// <summary>Restores the original cubes of a character and keeps it from
        /// being merged again.</summary>
        public static void Unmerge(CharacterModel m)
        {
            if (m == null) return;
            m.noMerge = true;
            m.mergeDone = true;
            if (m.root == null) return;

            bool removed = false;
            foreach (MergedPart part in m.root.GetComponentsInChildren<MergedPart>(true))
            {
                if (part == null) continue;
                if (part.sources != null)
                    foreach (Renderer r in part.sources)
                        if (r != null)
                            r.enabled = true;
                Release(part);
                part.gameObject.SetActive(false);
                Object.Destroy(part.gameObject);
                removed = true;
            }
            m.mergedAway?.Clear();
            // The model's renderer lists are rebuilt only when a slab was actually removed.
            if (removed)
                m.CollectRenderers();
        }

        /// <summary>The renderers of all that were not merged away.</summary>
        public static Renderer[] Filter(Renderer[] all, HashSet<Renderer> away)
        {
            // Returns the same array when nothing is filtered out, and otherwise a new array sized
            // by a first counting pass.
            if (all == null || away == null || away.Count == 0) return all;

            int count = 0;
            for (int i = 0; i < all.Length; i++)
                if (!away.Contains(all[i]))
                    count++;
            if (count == all.Length) return all;

            Renderer[] result = new Renderer[count];
            int n = 0;
            for (int i = 0; i < all.Length; i++)
                if (!away.Contains(all[i]))
                    result[n++] = all[i];
            return result;
        }

        /// <summary>Every visible cube of a character in world space, whether it is
        /// still its own renderer or baked into a slab.</summary>
        public static void Pieces(CharacterModel m, List<Piece> outList)
        {
            outList.Clear();
            if (m == null || m.renderers == null) return;

            Mesh cube = VoxelFactory.CubeMesh;
            foreach (Renderer r in m.renderers)
            {
                // Merged-away cubes are disabled, so they are skipped here and each cube is
                // reported once, through its slab.
                if (r == null || !r.enabled || !(r is MeshRenderer) || !r.gameObject.activeInHierarchy) continue;

                Transform t = r.transform;
                MergedPart part = r.GetComponent<MergedPart>();
                if (part != null)
                {
                    MergedBox[] boxes = part.Boxes;
                    if (boxes == null) continue;
                    Quaternion rot = t.rotation;
                    Vector3 scale = t.lossyScale;
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        MergedBox b = boxes[i];
                        outList.Add(new Piece
                        {
                            pos = t.TransformPoint(b.pos),
                            rot = rot * b.rot,
                            scale = Vector3.Scale(scale, b.scale),
                            color = b.color
                        });
                    }
                }
                else
                {
                    MeshFilter mf = r.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh != cube) continue;
                    Material mat = r.sharedMaterial;
                    // Unmerged cubes take _BaseColor first, then _Color, then white.
                    Color color = mat == null ? Color.white
                        : mat.HasProperty("_BaseColor") ? mat.GetColor("_BaseColor")
                        : mat.HasProperty("_Color") ? mat.color
                        : Color.white;
                    outList.Add(new Piece { pos = t.position, rot = t.rotation, scale = t.lossyScale, color = color });
                }
            }
        }

        /// <summary>
        /// One cached slab mesh with the boxes shared by all its parts; verts checks a cache hit
        /// and key lets Release find its slot.
        /// </summary>
        internal sealed class Entry
        {
            public Mesh mesh;
            public MergedBox[] boxes;
            public int verts;
            public ulong key;
            public readonly List<MergedPart> users = new List<MergedPart>(2);
        }

        /// <summary>
        /// mat is the material the slab draws, src the cube's original; group indexes into groups.
        /// </summary>
        private struct Cand
        {
            public Transform t;
            public MeshRenderer r;
            public Material mat;
            public Material src;
            public int group;
        }

        /// <summary>
        /// Render state that every cube of one slab must share.
        /// </summary>
        private struct GroupKey
        {
            public int layer;
            public ShadowCastingMode shadows;
            public bool receive;
        }

        /// <summary>
        /// One cube's world pose and colour as reported by Pieces.
        /// </summary>
        public struct Piece
        {
            public Vector3 pos;
            public Vector3 scale;
            public Quaternion rot;
            public Color color;
        }
    }
}
