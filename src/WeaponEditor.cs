/*
 * A static editor that renders an item's weapon offscreen, through a hidden camera into a render
 * texture, and lets callers add, recolor, undo and commit small adornment cubes on it. Load sets
 * the item and parses its saved adornment into the committed list, and edits go into the pending
 * list. Each mutator calls Changed, which bumps rev so the next Draw, Pick or SetGhosts rebuilds
 * the model through EnsureBuilt. Draw eases the camera toward targets set by Orbit, Zoom, Pan and
 * View, then renders at most once per frame. Pick casts a ray through the drawn image back into
 * the model to find a grid cell, and Commit merges pending into committed and returns the
 * serialized string.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex {
public static class WeaponEditor {
    /// <summary>
    /// Pooled preview cubes parented under sock; Rebuild clears the list when it destroys sock, and
    /// SetGhosts grows it on demand and hides surplus entries.
    /// </summary>
    private static readonly List<Transform> ghosts = new List<Transform>();
    /// <summary>
    /// Current camera angles in degrees and zoom factor; Tick eases them toward the private
    /// t-prefixed targets on each rendered frame.
    /// </summary>
    public static float yaw = 35f, pitch = 18f, zoom = 1f;
    /// <summary>
    /// radius is the extent magnitude of the built model's bounds, at least 0.3, and scales both
    /// camera distance and the pan limit.
    /// </summary>
    private static float tYaw = 35f, tPitch = 18f, tZoom = 1f, radius = 1f;
    public static float lastInput = -99f;
    private static Transform root, sock;
    private static Camera cam;
    private static RenderTexture rt;
    /// <summary>
    /// Holds the item uid, adorn string and rev of the model currently built; bumping rev or
    /// nulling this forces a rebuild.
    /// </summary>
    private static string builtKey;
    private static int rev;
    private static Vector3 center;
    private static Vector2 pan, tPan;
    public static Item item;
    /// <summary>
    /// Uncommitted cubes; undo and redo only ever snapshot and restore this list.
    /// </summary>
    public static readonly List<SmithBook.Vox> pending = new List<SmithBook.Vox>();
    private static List<SmithBook.Vox> committed = new List<SmithBook.Vox>();
    public static List<SmithBook.Vox> Committed { get { return committed; } }
    /// <summary>
    /// Each entry is a full copy of pending, not a diff.
    /// </summary>
    private static readonly List<List<SmithBook.Vox>> undo = new List<List<SmithBook.Vox>>();
    private static readonly List<List<SmithBook.Vox>> redo = new List<List<SmithBook.Vox>>();
    private const int MaxUndo = 80;
    public static bool CanUndo { get { return undo.Count > 0; } }
    public static bool CanRedo { get { return redo.Count > 0; } }
    /// <summary>
    /// Evaluates to 2: the grid cell is 0.03 units and ghost cubes are 0.06 wide, so brush offsets,
    /// reach margins and adjacency all move two cells at a time.
    /// </summary>
    public static int Step { get { return Mathf.Max(1, Mathf.RoundToInt(2.0f)); } }
    /// <summary>
    /// Grid-cell bounding box of the visible base weapon in sock-local space, meaningful only while
    /// hasBase is true.
    /// </summary>
    private static Vector3Int baseMin, baseMax;
    private static bool hasBase;
    private static int renderedFrame = -1;
    /// <summary>
    /// kind 0 is the base model, 1 a pending cube and 2 a committed cube, with index and at set for
    /// 1 and 2; place is the cell one step outward along normal.
    /// </summary>
    public struct Hit { public SmithBook.Vox place; public Vector3Int normal; public int kind; public int index; public SmithBook.Vox at; }
    /// <summary>
    /// Creates the offscreen rig once: a root far from the scene origin, a camera drawing into a
    /// 768x768 texture, and two point lights parented to the camera so lighting follows the orbit.
    /// </summary>
    private static void Ensure() {
        if (root != null) return;
        GameObject ro = new GameObject("WeaponEditor"); root = ro.transform;
        Object.DontDestroyOnLoad(ro);
        root.position = new Vector3(-7000f, -800f, -7000f);
        GameObject cgo = new GameObject("WeaponEditorCam"); cgo.transform.SetParent(root, false);
        cam = cgo.AddComponent<Camera>();
        // Disabled so it renders only when Draw calls Render explicitly.
        cam.enabled = false;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = new Color(0.07f, 0.08f, 0.11f, 1f);
        cam.fieldOfView = 32f; cam.nearClipPlane = 0.05f; cam.farClipPlane = 30f;
        rt = new RenderTexture(768, 768, 16); rt.name = "WeaponEditorRT"; rt.antiAliasing = 2;
        cam.targetTexture = rt;
        GameObject klo = new GameObject("Key"); klo.transform.SetParent(cgo.transform, false);
        klo.transform.localPosition = new Vector3(-1.2f, 1.4f, 0f);
        Light key = klo.AddComponent<Light>(); key.type = LightType.Point;
        key.range = 12f; key.intensity = 2.2f; key.color = new Color(1f, 0.93f, 0.85f);
        GameObject flo = new GameObject("Fill"); flo.transform.SetParent(cgo.transform, false);
        flo.transform.localPosition = new Vector3(1.5f, -0.4f, 0.3f);
        Light fill = flo.AddComponent<Light>(); fill.type = LightType.Point;
        fill.range = 10f; fill.intensity = 1.0f; fill.color = new Color(0.70f, 0.82f, 1f);
    }
    /// <summary>
    /// Resets edits and history and forces a rebuild even for the same item; yaw and pitch are
    /// kept, only zoom and pan targets reset.
    /// </summary>
    public static void Load(Item it) {
        item = it;
        pending.Clear(); undo.Clear(); redo.Clear();
        committed = SmithBook.ParseAdorn(it != null ? it.adorn : null);
        builtKey = null; rev++;
        tZoom = 1f; tPan = Vector2.zero;
    }
    public static int Total { get { return committed.Count + pending.Count; } }
    /// <summary>
    /// Destroys the previous sock and builds the weapon either from its design string or from the
    /// registry; a build exception is logged and leaves whatever was built. Behaviours, particles
    /// and lights are then switched off so the preview stays static.
    /// </summary>
    private static void Rebuild() {
        Ensure();
        if (sock != null) { sock.SetParent(null, false); Object.Destroy(sock.gameObject); }
        sock = VoxelFactory.Pivot(root, Vector3.zero, "Sock");
        ghosts.Clear();
        hasBase = false;
        if (item == null) return;
        try {
            if (!string.IsNullOrEmpty(item.design)) ForgedWeapon.Build(sock, item.weaponType, item.design);
            else {
                Weapon w = WeaponRegistry.Create(item.weaponType);
                ItemStyle.Prepare(w, item);
                w.BuildModel(sock, false);
                ItemStyle.StyleWeapon(sock, item, false);
            }
        } catch (System.Exception e) { Debug.LogWarning("[Draziland] editor da arma: " + e.Message); }
        foreach (var mb in sock.GetComponentsInChildren<MonoBehaviour>(true)) mb.enabled = false;
        foreach (var p in sock.GetComponentsInChildren<ParticleSystem>(true)) p.gameObject.SetActive(false);
        foreach (var l in sock.GetComponentsInChildren<Light>(true)) l.enabled = false;
        // Base bounds come only from enabled, active renderers and are taken before any adornment
        // cube exists, so baseMin and baseMax exclude adornments.
        var baseR = sock.GetComponentsInChildren<Renderer>(true);
        if (baseR.Length > 0) {
            Vector3 cmin = Vector3.one * float.MaxValue, cmax = Vector3.one * float.MinValue;
            foreach (var r in baseR) {
                if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                Bounds b = r.bounds;
                for (int k = 0; k < 8; k++) {
                    // Bits of k pick min or max per axis; k = 5 (binary 101) gives max x, min y,
                    // max z, so the eight values cover every corner.
                    Vector3 c = new Vector3((k & 1) == 0 ? b.min.x : b.max.x, (k & 2) == 0 ? b.min.y : b.max.y, (k & 4) == 0 ? b.min.z : b.max.z);
                    Vector3 lc = sock.InverseTransformPoint(c); cmin = Vector3.Min(cmin, lc); cmax = Vector3.Max(cmax, lc);
                }
                hasBase = true;
            }
            if (hasBase) {
                float cs = 0.03f;
                // Floor and ceil widen outward; cmin.x -0.10 gives floor(-3.33) = -4 and cmax.x
                // 0.10 gives ceil(3.33) = 4.
                baseMin = new Vector3Int(Mathf.FloorToInt(cmin.x / cs), Mathf.FloorToInt(cmin.y / cs), Mathf.FloorToInt(cmin.z / cs));
                baseMax = new Vector3Int(Mathf.CeilToInt(cmax.x / cs), Mathf.CeilToInt(cmax.y / cs), Mathf.CeilToInt(cmax.z / cs));
            }
        }
        Transform adorn = VoxelFactory.Pivot(sock, Vector3.zero, "AdornRoot");
        for (int i = 0; i < committed.Count; i++) SmithBook.AdornCube(adorn, committed[i], "AdornC" + i);
        // Camera framing includes committed cubes but runs before pending cubes are added, so new
        // pending cubes do not refit the camera.
        var box = sock.GetComponentsInChildren<Renderer>(true);
        if (box.Length > 0) {
            Bounds b = box[0].bounds; foreach (var r in box) b.Encapsulate(r.bounds);
            center = b.center; radius = Mathf.Max(0.3f, b.extents.magnitude);
        }
        for (int i = 0; i < pending.Count; i++) SmithBook.AdornCube(adorn, pending[i], "AdornP" + i);
        // Colliders let Pick's raycast hit every mesh, cubes included; SyncTransforms makes the
        // new objects visible to physics at once.
        foreach (var r in sock.GetComponentsInChildren<MeshRenderer>(true))
            if (r.GetComponent<Collider>() == null) r.gameObject.AddComponent<BoxCollider>();
        Physics.SyncTransforms();
    }
    private static void EnsureBuilt() {
        string k = item == null ? "" : (item.uid + "_" + item.adorn + "_" + rev);
        if (k != builtKey || sock == null) { Rebuild(); builtKey = k; }
    }
    /// <summary>
    /// Marks the model stale and counts as user input.
    /// </summary>
    private static void Changed() { rev++; builtKey = null; lastInput = Time.unscaledTime; }
    /// <summary>
    /// Higher zoom brings the camera closer: radius 1 gives 2.7 at zoom 1 and 1.35 at zoom 2.
    /// </summary>
    private static float Dist(float z) { return radius * 2.7f / Mathf.Clamp(z, 0.4f, 5f); }
    private static void PlaceCam() {
        Quaternion rot = Quaternion.Euler(pitch, yaw, 0);
        // The camera sits behind the orbit centre along its own forward axis, shifted by pan along
        // its own right and up axes.
        cam.transform.position = center + rot * new Vector3(pan.x, pan.y, 0) - rot * Vector3.forward * Dist(zoom);
        cam.transform.rotation = rot;
    }
    private static void Tick() {
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        // Frame-rate-independent easing; at dt 1/60, k = 1 - e^-0.233 ≈ 0.21, and the 0.1 cap
        // limits one hitch to about 75% of the gap.
        float k = 1f - Mathf.Exp(-dt * 14f);
        yaw = Mathf.Lerp(yaw, tYaw, k); pitch = Mathf.Lerp(pitch, tPitch, k);
        zoom = Mathf.Lerp(zoom, tZoom, 1f - Mathf.Exp(-dt * 10f));
        pan = Vector2.Lerp(pan, tPan, k);
    }
    /// <summary>
    /// Pitch is clamped to ±82 so the camera never reaches straight up or down.
    /// </summary>
    public static void Orbit(Vector2 d) { tYaw += d.x * 0.45f; tPitch = Mathf.Clamp(tPitch + d.y * 0.35f, -82f, 82f); lastInput = Time.unscaledTime; }
    /// <summary>
    /// Positive steps shrink tZoom by 1.12 per step, which Dist turns into a farther camera.
    /// </summary>
    public static void Zoom(float steps) { tZoom = Mathf.Clamp(tZoom * Mathf.Pow(1.12f, -steps), 0.55f, 4f); lastInput = Time.unscaledTime; }
    public static void Pan(Vector2 d, Rect r) {
        if (cam == null) return;
        // World units per screen pixel at the orbit distance: Dist 2.7 and fov 32 give halfH = 2.7
        // * tan 16° ≈ 0.77, so a 500-pixel rect gives about 0.0031 per pixel.
        float halfH = Dist(zoom) * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float wpp = 2f * halfH / Mathf.Max(1f, r.height);
        tPan += new Vector2(-d.x * wpp, d.y * wpp);
        tPan = Vector2.ClampMagnitude(tPan, radius * 1.1f);
        lastInput = Time.unscaledTime;
    }
    /// <summary>
    /// Presets as (yaw, pitch): 0 is (35, 18), 1 is (0, 0), 2 is (90, 0), 3 is (0, 80); other
    /// values give (35, 0). DeltaAngle turns yaw the short way without unwinding accumulated spins.
    /// </summary>
    public static void View(int v) {
        float ty = v == 3 ? 0f : (v == 2 ? 90f : (v == 1 ? 0f : 35f));
        float tp = v == 3 ? 80f : (v == 0 ? 18f : 0f);
        tYaw = yaw + Mathf.DeltaAngle(yaw, ty); tPitch = tp; tZoom = 1f; tPan = Vector2.zero;
        lastInput = Time.unscaledTime;
    }
    /// <summary>
    /// Unlike the other camera inputs, this does not update lastInput.
    /// </summary>
    public static void Spin(float degPerSec) { tYaw += Time.unscaledDeltaTime * degPerSec; }
    public static void Draw(Rect r) {
        Ensure();
        EnsureBuilt();
        // IMGUI calls Draw for several event types, so rendering happens only on the first Repaint
        // of a frame; fog is disabled for the render and restored even if Render throws.
        if (Event.current.type == EventType.Repaint && renderedFrame != Time.frameCount) {
            renderedFrame = Time.frameCount;
            Tick();
            PlaceCam();
            bool fog = RenderSettings.fog; RenderSettings.fog = false;
            try { cam.Render(); } catch { } RenderSettings.fog = fog;
        }
        GUI.DrawTexture(r, rt, ScaleMode.ScaleToFit, false);
    }
    /// <summary>
    /// Recomputes the letterboxed image rect that ScaleToFit produced in Draw to turn the mouse
    /// into viewport coordinates, flipping y because GUI y grows downward. The nearest hit under
    /// sock within 40 units is used.
    /// </summary>
    public static bool Pick(Rect r, Vector2 mouse, out Hit h) {
        h = default(Hit); h.index = -1;
        if (!r.Contains(mouse)) return false;
        Ensure();
        EnsureBuilt();
        if (cam == null || sock == null) return false;
        PlaceCam();
        Physics.SyncTransforms();
        float asp = (float)rt.width / rt.height;
        float iw = Mathf.Min(r.width, r.height * asp), ih = iw / asp;
        float ix = r.x + (r.width - iw) * 0.5f, iy = r.y + (r.height - ih) * 0.5f;
        float vx = (mouse.x - ix) / iw, vy = 1f - (mouse.y - iy) / ih;
        RaycastHit[] hits = Physics.RaycastAll(cam.ViewportPointToRay(new Vector3(vx, vy, 0)), 40f);
        float best = float.MaxValue; RaycastHit ray = default(RaycastHit); bool hitSock = false;
        foreach (var rh in hits)
            if (rh.transform.IsChildOf(sock) && rh.distance < best) { best = rh.distance; ray = rh; hitSock = true; }
        if (!hitSock) return false;
        Vector3 ln = sock.InverseTransformDirection(ray.normal);
        // The normal snaps to its dominant local axis; ties prefer x, then y.
        Vector3 a = new Vector3(Mathf.Abs(ln.x), Mathf.Abs(ln.y), Mathf.Abs(ln.z));
        h.normal = a.x >= a.y && a.x >= a.z ? new Vector3Int((int)Mathf.Sign(ln.x), 0, 0)
            : (a.y >= a.z ? new Vector3Int(0, (int)Mathf.Sign(ln.y), 0) : new Vector3Int(0, 0, (int)Mathf.Sign(ln.z)));
        // Stepping one 0.03 cell outward before rounding puts place just outside the hit surface.
        Vector3 lp = sock.InverseTransformPoint(ray.point) + (Vector3)h.normal * 0.03f;
        h.place = new SmithBook.Vox { x = Mathf.RoundToInt(lp.x / 0.03f), y = Mathf.RoundToInt(lp.y / 0.03f), z = Mathf.RoundToInt(lp.z / 0.03f) };
        string nm = ray.transform.name;
        int idx;
        // Cube names from Rebuild encode list and index; the range checks keep a stale name from
        // indexing past the current lists.
        if (nm.StartsWith("AdornP") && int.TryParse(nm.Substring(6), out idx) && idx >= 0 && idx < pending.Count) {
            h.kind = 1; h.index = idx; h.at = pending[idx];
        } else if (nm.StartsWith("AdornC") && int.TryParse(nm.Substring(6), out idx) && idx >= 0 && idx < committed.Count) {
            h.kind = 2; h.index = idx; h.at = committed[idx];
        }
        // Returns true for any hit under sock; kind 0 means the base model.
        return true;
    }
    private static readonly List<Vector3Int> tmpCells = new List<Vector3Int>();
    /// <summary>
    /// Brush 1 is a plus, 2 a 3x3 square, 3 a column of three along the normal, and anything else a
    /// single cell. Mirror is a bitmask (1 x, 2 y, 4 z), and each nonzero subset k of it reflects
    /// the brush cells through the base box centre, p' = baseMin + baseMax - p. With baseMin.x -4
    /// and baseMax.x 4, x = 6 maps to -6. Duplicates are dropped and every output takes c's
    /// material.
    /// </summary>
    public static void Shape(SmithBook.Vox c, Vector3Int normal, int brush, int mirror, List<SmithBook.Vox> outCells) {
        outCells.Clear();
        tmpCells.Clear();
        int s = Step;
        Vector3Int u, v;
        // u and v span the plane perpendicular to the hit normal.
        if (normal.x != 0) { u = new Vector3Int(0, 1, 0); v = new Vector3Int(0, 0, 1); }
        else if (normal.y != 0) { u = new Vector3Int(1, 0, 0); v = new Vector3Int(0, 0, 1); }
        else { u = new Vector3Int(1, 0, 0); v = new Vector3Int(0, 1, 0); }
        Vector3Int o = new Vector3Int(c.x, c.y, c.z);
        switch (brush) {
            case 1:
                tmpCells.Add(o); tmpCells.Add(o + u * s); tmpCells.Add(o - u * s);
                tmpCells.Add(o + v * s); tmpCells.Add(o - v * s);
                break;
            case 2:
                for (int iu = -1; iu <= 1; iu++) for (int iv = -1; iv <= 1; iv++) tmpCells.Add(o + u * (iu * s) + v * (iv * s));
                break;
            case 3:
                for (int d = 0; d < 3; d++) tmpCells.Add(o + normal * (d * s));
                break;
            default:
                tmpCells.Add(o);
                break;
        }
        Vector3Int sum = baseMin + baseMax;
        int baseCount = tmpCells.Count;
        if (hasBase && mirror != 0)
            for (int k = 1; k < 8; k++)
                if ((k & ~mirror) != 0) continue;
                else for (int i = 0; i < baseCount; i++) {
                    Vector3Int p = tmpCells[i];
                    if ((k & 1) != 0) p.x = sum.x - p.x;
                    if ((k & 2) != 0) p.y = sum.y - p.y;
                    if ((k & 4) != 0) p.z = sum.z - p.z;
                    tmpCells.Add(p);
                }
        foreach (var p in tmpCells) {
            bool dup = false;
            foreach (var e in outCells) if (e.x == p.x && e.y == p.y && e.z == p.z) { dup = true; break; }
            if (dup) continue;
            outCells.Add(new SmithBook.Vox { x = p.x, y = p.y, z = p.z, m = c.m });
        }
    }
    /// <summary>
    /// Allows reach * Step cells beyond the base box, so reach 3 gives 6; everything is in reach
    /// without a base.
    /// </summary>
    public static bool InReach(SmithBook.Vox v, int reach) {
        if (!hasBase) return true;
        int margin = reach * Step;
        return v.x >= baseMin.x - margin && v.x <= baseMax.x + margin
            && v.y >= baseMin.y - margin && v.y <= baseMax.y + margin
            && v.z >= baseMin.z - margin && v.z <= baseMax.z + margin;
    }
    /// <summary>
    /// Breadth-first flood over pending cubes of the same material lying within Step cells on every
    /// axis, diagonals included; outIdx doubles as the queue. An out-of-range start yields an empty
    /// list.
    /// </summary>
    public static void Connected(int start, List<int> outIdx) {
        outIdx.Clear();
        if (start < 0 || start >= pending.Count) return;
        int m = pending[start].m; int s = Step;
        bool[] seen = new bool[pending.Count];
        seen[start] = true; outIdx.Add(start);
        for (int qi = 0; qi < outIdx.Count; qi++) {
            int cur = outIdx[qi];
            SmithBook.Vox a = pending[cur];
            for (int i = 0; i < pending.Count; i++) {
                if (seen[i] || pending[i].m != m) continue;
                SmithBook.Vox b = pending[i];
                if (Mathf.Abs(b.x - a.x) <= s && Mathf.Abs(b.y - a.y) <= s && Mathf.Abs(b.z - a.z) <= s) {
                    seen[i] = true; outIdx.Add(i);
                }
            }
        }
    }
    public static int PendingAt(SmithBook.Vox v) {
        for (int i = 0; i < pending.Count; i++)
            if (pending[i].x == v.x && pending[i].y == v.y && pending[i].z == v.z) return i;
        return -1;
    }
    /// <summary>
    /// State 0 is a lightened preview at scale 1.05, 1 is blocked (red, 0.8) and 2 is mirror
    /// (1.18); any other state gets the mirror material at 1.05. The pool lives under sock, so a
    /// rebuild discards it.
    /// </summary>
    public static void SetGhosts(List<SmithBook.Vox> cells, List<int> state, Color c) {
        int n = cells != null ? cells.Count : 0;
        Ensure();
        EnsureBuilt();
        if (sock == null) return;
        while (ghosts.Count < n) {
            GameObject g = VoxelFactory.Cube(sock, Vector3.zero, Vector3.one * 0.06f * 1.05f, Color.white, true, false, false, "Ghost");
            ghosts.Add(g.transform);
        }
        Material matPreview = VoxelFactory.Unlit(Color.Lerp(c, Color.white, 0.5f));
        Material matBlock = VoxelFactory.Unlit(new Color(1f, 0.32f, 0.28f));
        Material matMirror = VoxelFactory.Unlit(new Color(1f, 0.5f, 0.45f));
        for (int i = 0; i < ghosts.Count; i++) {
            var t = ghosts[i];
            if (t == null) continue;
            if (i >= n) { if (t.gameObject.activeSelf) t.gameObject.SetActive(false); continue; }
            int st = state != null && i < state.Count ? state[i] : 0;
            t.gameObject.SetActive(true);
            t.localPosition = new Vector3(cells[i].x, cells[i].y, cells[i].z) * 0.03f;
            float sc = st == 2 ? 1.18f : (st == 1 ? 0.8f : 1.05f);
            t.localScale = Vector3.one * 0.06f * sc;
            var mr = t.GetComponent<MeshRenderer>();
            if (mr != null) mr.sharedMaterial = st == 1 ? matBlock : (st == 0 ? matPreview : matMirror);
        }
    }
    public static bool Occupied(SmithBook.Vox v) {
        foreach (var e in committed) if (e.x == v.x && e.y == v.y && e.z == v.z) return true;
        foreach (var e in pending) if (e.x == v.x && e.y == v.y && e.z == v.z) return true;
        return false;
    }
    /// <summary>
    /// Records pending before a change; history holds at most 80 entries, dropping the oldest, and
    /// any new snapshot clears redo.
    /// </summary>
    public static void Snapshot() {
        undo.Add(new List<SmithBook.Vox>(pending));
        if (undo.Count > MaxUndo) undo.RemoveAt(0);
        redo.Clear();
    }
    /// <summary>
    /// Swaps the current pending into redo and restores the latest undo copy.
    /// </summary>
    public static bool Undo() {
        if (undo.Count == 0) return false;
        redo.Add(new List<SmithBook.Vox>(pending));
        pending.Clear(); pending.AddRange(undo[undo.Count - 1]);
        undo.RemoveAt(undo.Count - 1);
        Changed();
        return true;
    }
    public static bool Redo() {
        if (redo.Count == 0) return false;
        undo.Add(new List<SmithBook.Vox>(pending));
        pending.Clear(); pending.AddRange(redo[redo.Count - 1]);
        redo.RemoveAt(redo.Count - 1);
        Changed();
        return true;
    }
    /// <summary>
    /// Add, RemovePending and SetMat record no undo state; unlike ClearNew, they depend on the
    /// caller calling Snapshot first.
    /// </summary>
    public static void Add(SmithBook.Vox v) { pending.Add(v); Changed(); }
    public static void RemovePending(int i) {
        if (i >= 0 && i < pending.Count) { pending.RemoveAt(i); Changed(); }
    }
    public static void SetMat(int i, int m) {
        if (i >= 0 && i < pending.Count) { SmithBook.Vox v = pending[i]; v.m = m; pending[i] = v; Changed(); }
    }
    public static void ClearNew() {
        if (pending.Count == 0) return;
        Snapshot();
        pending.Clear();
        Changed();
    }
    /// <summary>
    /// Discards pending and all history, so this clear cannot be undone.
    /// </summary>
    public static void ClearPending() {
        pending.Clear(); undo.Clear(); redo.Clear();
        Changed();
    }
    /// <summary>
    /// History is cleared, so committed cubes cannot be undone; the returned string is the
    /// serialized committed list, which this method does not store on the item.
    /// </summary>
    public static string Commit() {
        committed.AddRange(pending);
        pending.Clear(); undo.Clear(); redo.Clear();
        Changed();
        return SmithBook.SerializeAdorn(committed);
    }
}
}
