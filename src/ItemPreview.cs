/*
 * Renders items and a dressed hero on a hidden stage far from the scene, using its own disabled
 * camera, two point lights and a 384-pixel render texture that Ensure creates once. Icon renders
 * at most one 128-pixel still per frame, during Repaint only, and caches the texture by item key.
 * Draw spins an item on the stage; a new item shows its flat icon for a short delay before it is
 * voxelised, and built models are kept in a 24-entry least-recently-used cache. DrawCharacter
 * builds one model of the hero wearing the given pieces and rebuilds it only when that set
 * changes. All models hang under holder, and `shown` tracks which one is active.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using System;
using System.Collections.Generic;

namespace SelvaNex
{
    public static class ItemPreview
    {
        /// <summary>
        /// holder is the parent of every model and the part that spins; each build sets its
        /// rotation to identity first so Fit measures unrotated world bounds, then puts the old
        /// rotation back.
        /// </summary>
        static Transform root, holder;
        static Camera cam;
        static RenderTexture rt;
        static Light keyLight;
        /// <summary>
        /// builtKey names the Draw model now on stage; DrawCharacter clears it so the next Draw
        /// calls Show again.
        /// </summary>
        static string builtKey;
        /// <summary>
        /// Accumulated yaw in degrees, shared by the item and character views.
        /// </summary>
        static float spin;
        static Transform shown;                       // the model currently on stage
        static Transform charPivot;                   // the doll's showcase piece
        static string charKey;
        /// <summary>
        /// Frame of the last stage render, so the camera renders at most once per frame however
        /// many times the preview is drawn.
        /// </summary>
        static int renderedFrame = -1;

        // MMO-style showcase: each distinct item is VOXELISED ONCE into its own
        // pivot and merely switched on/off after that.
        static Dictionary<string, Transform> built = new Dictionary<string, Transform>();
        /// <summary>
        /// The key waiting for its build and the unscaled time when that wait began.
        /// </summary>
        static string waitKey;
        static float waitSince;

        /// <summary>
        /// Seconds the flat icon stays before the model is built.
        /// </summary>
        const float BuildDelay = 0.10f;               // show the icon first, voxelise shortly after
        /// <summary>
        /// Cap on cached models; builtLru holds their keys with the oldest first.
        /// </summary>
        const int BuiltMax = 24;
        static List<string> builtLru = new List<string>();

        /// <summary>
        /// iconRt is multisampled; iconResolve is a single-sample target that the Blit fills before
        /// the GPU copy.
        /// </summary>
        static RenderTexture iconRt;
        static RenderTexture iconResolve;
        /// <summary>
        /// Counts icons rendered in the current frame and is reset when the frame number changes.
        /// </summary>
        static int iconsThisFrame;
        /// <summary>
        /// Set by BuildWorn so Fit frames only part of the mannequin; BuildPivot and BuildCharacter
        /// clear it before building.
        /// </summary>
        static Renderer[] focus;

        /// <summary>
        /// A null entry from a failed render is skipped by the lookup in Icon, so that item is
        /// tried again later.
        /// </summary>
        static readonly Dictionary<string, Texture2D> iconCache = new Dictionary<string, Texture2D>();
        static int iconFrame = -1;
        /// <summary>
        /// When the count passes 600, every cached texture is destroyed at once rather than one
        /// entry being evicted.
        /// </summary>
        const int IconCacheMax = 600;

        /// <summary>
        /// Builds the stage once; a non-null root means everything below already exists.
        /// </summary>
        static void Ensure()
        {
            if (root != null) return;
            root = new GameObject("ItemPreview").transform;
            UnityEngine.Object.DontDestroyOnLoad(root.gameObject);
            // Far from the playable area so the stage never shows in the main camera and the scene
            // doesn't light it.
            root.position = new Vector3(-6000f, -800f, -6000f);
            holder = VoxelFactory.Pivot(root, Vector3.zero, "Holder");

            var camGo = new GameObject("ItemPreviewCam");
            camGo.transform.SetParent(root, false);
            // The camera sits 3.2 units in front of holder and looks down +z at it; the 10-unit
            // far clip leaves the rest of the world out.
            camGo.transform.localPosition = new Vector3(0f, 0.15f, -3.2f);
            cam = camGo.AddComponent<Camera>();
            // Kept disabled so it renders only when cam.Render() is called.
            cam.enabled = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // Alpha 0 lets GUI.DrawTexture blend the model over whatever the GUI drew behind it.
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.fieldOfView = 34f;
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 10f;
            rt = new RenderTexture(384, 384, 16) { name = "ItemPreviewRT", antiAliasing = 2 };
            cam.targetTexture = rt;

            // Warm key light from the upper left front, balanced by a weaker cool fill from the
            // right.
            var keyGo = new GameObject("ItemPreviewLight");
            keyGo.transform.SetParent(root, false);
            keyGo.transform.localPosition = new Vector3(-1.4f, 1.8f, -2.4f);
            keyLight = keyGo.AddComponent<Light>();
            keyLight.type = LightType.Point;
            keyLight.range = 8f;
            keyLight.intensity = 2.4f;
            keyLight.color = new Color(1f, 0.95f, 0.88f);

            var fillGo = new GameObject("ItemPreviewFill");
            fillGo.transform.SetParent(root, false);
            fillGo.transform.localPosition = new Vector3(1.6f, 0.4f, -1.8f);
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Point;
            fill.range = 7f;
            fill.intensity = 1.1f;
            fill.color = new Color(0.75f, 0.85f, 1f);
        }

        /// <summary>A small cached 3D icon of the item. At most one icon is
        /// rendered per frame, and only during a Repaint.</summary>
        public static Texture2D Icon(Item it)
        {
            if (it == null) return null;
            string key = "IC_" + KeyOf(it);
            if (iconCache.TryGetValue(key, out var tex) && tex != null) return tex;

            // Layout and input events return null, so callers get nothing until a Repaint reaches
            // this item.
            var ev = Event.current;
            if (ev == null || ev.type != EventType.Repaint) return null;
            if (iconFrame != Time.frameCount)
            {
                iconFrame = Time.frameCount;
                iconsThisFrame = 0;
            }
            // Later requests in the same frame return null and aren't cached, so a grid of ten new
            // icons fills in over ten repaints.
            if (iconsThisFrame >= 1) return null;
            iconsThisFrame++;

            try
            {
                Ensure();
                // The stage model is hidden so it doesn't show in the icon, then shown again after
                // the render.
                bool wasShown = shown != null && shown.gameObject.activeSelf;
                if (wasShown) shown.gameObject.SetActive(false);
                Quaternion prevRot = holder.localRotation;
                holder.localRotation = Quaternion.identity;
                // Settled is true only for this build and is reset in the finally even if
                // BuildPivot throws.
                RuneFlow.Settled = true;
                Transform pivot;
                try { pivot = BuildPivot(it, null); }
                finally { RuneFlow.Settled = false; }
                // Fixed icon angle: 8 degrees of pitch, and 38 degrees of yaw for weapons or 25
                // for anything else.
                holder.localRotation = Quaternion.Euler(-8f, it.type == ItemType.Weapon ? 38f : 25f, 0f);

                if (iconRt == null)
                    iconRt = new RenderTexture(128, 128, 16) { name = "ItemIconRT", antiAliasing = 4 };
                // The camera's target is swapped for the icon render and then restored, so the
                // stage texture keeps its image.
                RenderTexture prevTarget = cam.targetTexture;
                cam.targetTexture = iconRt;
                // Fog is turned off just for this render, then its setting is put back.
                bool fog = RenderSettings.fog;
                RenderSettings.fog = false;
                cam.Render();
                RenderSettings.fog = fog;
                cam.targetTexture = prevTarget;

                // The temporary model is deactivated and detached first because Destroy waits
                // until the end of the frame, and until then it would still sit under holder.
                pivot.gameObject.SetActive(false);
                pivot.SetParent(null, false);
                UnityEngine.Object.Destroy(pivot.gameObject);
                holder.localRotation = prevRot;
                if (wasShown && shown != null) shown.gameObject.SetActive(true);

                tex = null;
                // GPU path: Blit resolves the multisampled render into iconResolve, which
                // CopyTexture copies into a new texture of the same graphics format; if this
                // throws, tex stays null.
                if ((SystemInfo.copyTextureSupport & CopyTextureSupport.RTToTexture) != 0)
                {
                    try
                    {
                        if (iconResolve == null)
                            iconResolve = new RenderTexture(128, 128, 0) { name = "ItemIconResolve", antiAliasing = 1 };
                        RenderTexture prevActive = RenderTexture.active;
                        // Blit changes RenderTexture.active, so the previous target is restored.
                        try { Graphics.Blit(iconRt, iconResolve); }
                        finally { RenderTexture.active = prevActive; }
                        var copy = new Texture2D(128, 128, iconResolve.graphicsFormat, TextureCreationFlags.None)
                        { hideFlags = HideFlags.HideAndDontSave };
                        copy.filterMode = FilterMode.Bilinear;
                        copy.wrapMode = TextureWrapMode.Clamp;
                        Graphics.CopyTexture(iconResolve, copy);
                        tex = copy;
                    }
                    catch (Exception)
                    {
                        tex = null;
                    }
                }
                // CPU fallback: ReadPixels reads from the active iconRt and Apply uploads the
                // pixels into an RGBA32 texture.
                if (tex == null)
                {
                    RenderTexture prevActive = RenderTexture.active;
                    RenderTexture.active = iconRt;
                    var read = new Texture2D(128, 128, TextureFormat.RGBA32, false)
                    { hideFlags = HideFlags.HideAndDontSave };
                    read.filterMode = FilterMode.Bilinear;
                    read.wrapMode = TextureWrapMode.Clamp;
                    tex = read;
                    tex.ReadPixels(new Rect(0f, 0f, 128f, 128f), 0, 0);
                    tex.Apply();
                    RenderTexture.active = prevActive;
                }

                if (iconCache.Count > IconCacheMax)
                {
                    foreach (var old in iconCache.Values)
                        if (old != null) UnityEngine.Object.Destroy(old);
                    iconCache.Clear();
                }
                iconCache[key] = tex;
                return tex;
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Draziland] ícone 3D: " + e.Message);
                iconCache[key] = null;
                return null;
            }
        }

        /// <summary>
        /// Concatenates every field that affects the look, joined by underscores with enums cast to
        /// byte; items with equal fields share one key, so they share icons and cached models.
        /// </summary>
        static string KeyOf(Item it) => ((byte)it.type).ToString() + "_" + it.weaponType.ToString() + "_"
            + it.visual.ToString() + "_" + ((byte)it.rarity).ToString() + "_" + it.level.ToString() + "_"
            + it.look.ToString() + "_" + ((byte)it.element).ToString() + "_" + it.runeStat.ToString() + "_"
            + it.set + "_" + it.design + "_" + it.adorn;

        /// <summary>The hero wearing the given pieces, spinning on the stage.</summary>
        public static void DrawCharacter(Rect r, CharacterLook look, Item head, Item chest, Item legs, Item back, Item weapon)
        {
            // An empty slot becomes "-" so it can't collide with a real item's key.
            string K(Item i) => i != null ? KeyOf(i) : "-";
            Ensure();
            // The look adds its GetHashCode, or 0 when null, and the five slots follow in a fixed
            // order separated by bars.
            string key = "CHAR_" + (look != null ? look.GetHashCode().ToString() : "0") + "|" + K(head) + "|"
                + K(chest) + "|" + K(legs) + "|" + K(back) + "|" + K(weapon);
            // The model is rebuilt only when the look or pieces change or it is gone; the old one
            // is destroyed rather than put in the item cache.
            if (key != charKey || charPivot == null)
            {
                if (charPivot != null)
                {
                    charPivot.gameObject.SetActive(false);
                    charPivot.SetParent(null, false);
                    UnityEngine.Object.Destroy(charPivot.gameObject);
                }
                HideShown();
                Quaternion prevRot = holder.localRotation;
                holder.localRotation = Quaternion.identity;
                charPivot = BuildCharacter(look, head, chest, legs, back, weapon);
                holder.localRotation = prevRot;
                charKey = key;
            }
            // When switching from an item view, that model is hidden and the hero is made active.
            if (shown != charPivot)
            {
                HideShown();
                charPivot.gameObject.SetActive(true);
                shown = charPivot;
            }
            builtKey = null;
            // Turns at 30 degrees a second, slower than the 55 used for items.
            Render(r, 30f);
        }

        static void HideShown()
        {
            if (shown != null) shown.gameObject.SetActive(false);
            shown = null;
        }

        static Transform BuildCharacter(CharacterLook look, Item head, Item chest, Item legs, Item back, Item weapon)
        {
            // A fresh pivot under holder, which the caller has set to identity.
            Transform pivot = VoxelFactory.Pivot(holder, Vector3.zero, "p");
            focus = null;
            try
            {
                CharacterLook l = look ?? new CharacterLook();
                // The four epic fields are zeroed for the build and restored in the finally, so
                // the caller's look ends up unchanged even if the build throws.
                int eBack = l.epicBack, eHead = l.epicHead, eBody = l.epicBody, eFeet = l.epicFeet;
                l.epicBack = l.epicHead = l.epicBody = l.epicFeet = 0;
                CharacterModel model;
                try { model = VoxelFactory.BuildCharacter(pivot, l, Gui.Accent); }
                finally
                {
                    l.epicBack = eBack;
                    l.epicHead = eHead;
                    l.epicBody = eBody;
                    l.epicFeet = eFeet;
                }
                EquipVisuals.Apply(model, head, chest, legs, back, true);
                if (weapon != null && model.weaponSocket != null)
                {
                    // A weapon with a design is built by ForgedWeapon; otherwise the registry
                    // weapon is built and styled, with an off-hand for dual-wield types when the
                    // model has a left socket.
                    if (!string.IsNullOrEmpty(weapon.design))
                        ForgedWeapon.Build(model.weaponSocket, weapon.weaponType, weapon.design);
                    else
                    {
                        Weapon w = WeaponRegistry.Create(weapon.weaponType);
                        ItemStyle.Prepare(w, weapon);
                        w.BuildModel(model.weaponSocket, false);
                        ItemStyle.StyleWeapon(model.weaponSocket, weapon, false);
                        if (WeaponRegistry.DualWield(weapon.weaponType) && model.weaponSocketL != null)
                        {
                            w.BuildOffhand(model.weaponSocketL, false);
                            ItemStyle.StyleWeapon(model.weaponSocketL, weapon, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Draziland] vitrine do personagem: " + e.Message);
            }
            // Mythic auras are removed unless they sit under a WeaponStow.
            foreach (var aura in pivot.GetComponentsInChildren<MythicAura>(true))
            {
                if (aura.GetComponentInParent<WeaponStow>() != null) continue;
                GameObject go = aura.gameObject;
                go.SetActive(false);
                go.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(go);
            }
            // Scripts, particles and the model's own lights are switched off, so the hero stays
            // still and only the two stage lights shade it.
            foreach (var m in pivot.GetComponentsInChildren<MonoBehaviour>(true)) m.enabled = false;
            foreach (var p in pivot.GetComponentsInChildren<ParticleSystem>(true)) p.gameObject.SetActive(false);
            foreach (var li in pivot.GetComponentsInChildren<Light>(true)) li.enabled = false;
            Fit(pivot, 1.85f, false, null);
            return pivot;
        }

        static void Render(Rect r, float spinSpeed)
        {
            // Only the first Repaint of a frame renders. Spin uses unscaled time, so it keeps
            // turning while the game is paused: at 55 degrees a second, a 60 fps frame adds about
            // 0.92 degrees.
            if (Event.current.type == EventType.Repaint && renderedFrame != Time.frameCount)
            {
                renderedFrame = Time.frameCount;
                spin += Time.unscaledDeltaTime * spinSpeed;
                holder.localRotation = Quaternion.Euler(0f, spin, 0f);
                bool fog = RenderSettings.fog;
                RenderSettings.fog = false;
                // A failed render is ignored and the texture keeps its previous image.
                try { cam.Render(); } catch { }
                RenderSettings.fog = fog;
            }
            // Drawn on every call, scaled to fit the rect and alpha-blended.
            GUI.DrawTexture(r, rt, ScaleMode.ScaleToFit, true);
        }

        /// <summary>The item spinning on the stage; until its model exists the
        /// flat icon stands in for a moment.</summary>
        public static void Draw(Rect r, Item it, CharacterLook look = null)
        {
            if (it == null) return;
            Ensure();
            // The look's hash is appended, so the same worn item shown on different looks gets
            // separate models.
            string key = KeyOf(it) + (look != null ? "_L" + look.GetHashCode().ToString() : "");
            // The stage changes only when the requested key differs from the one shown or nothing
            // is shown.
            if (key != builtKey || shown == null)
            {
                if (!(built.TryGetValue(key, out var ready) && ready != null))
                {
                    // The timer restarts only when the key changes, so repeated calls for one item
                    // count toward the same delay.
                    if (waitKey != key)
                    {
                        waitKey = key;
                        waitSince = Time.unscaledTime;
                    }
                    // During the delay the flat icon is centred at 62% of the rect's shorter side,
                    // for example 93 pixels in a 200 by 150 rect, and the stage isn't rendered.
                    if (Time.unscaledTime - waitSince < BuildDelay)
                    {
                        Texture2D icon = ItemIcons.Get(it);
                        if (icon != null)
                        {
                            float s = Mathf.Min(r.width, r.height) * 0.62f;
                            GUI.DrawTexture(new Rect(r.center.x - s / 2f, r.center.y - s / 2f, s, s), icon, ScaleMode.ScaleToFit, true);
                        }
                        return;
                    }
                }
                // Reached when the model is cached or the delay is over.
                Show(key, it, look);
            }
            Render(r, 55f);
        }

        static void Show(string key, Item it, CharacterLook look)
        {
            HideShown();
            // A missing model is built with holder at identity and stored under its key.
            if (!built.TryGetValue(key, out var pivot) || pivot == null)
            {
                Quaternion prevRot = holder.localRotation;
                holder.localRotation = Quaternion.identity;
                pivot = BuildPivot(it, look);
                holder.localRotation = prevRot;
                built[key] = pivot;
            }
            // Moves the key to the end as most recent; since it is last, the loop below never
            // evicts the model being shown.
            builtLru.Remove(key);
            builtLru.Add(key);
            // Evicts the oldest keys until at most 24 remain, destroying their models.
            while (builtLru.Count > BuiltMax)
            {
                string oldest = builtLru[0];
                builtLru.RemoveAt(0);
                if (built.TryGetValue(oldest, out var old) && old != null)
                {
                    old.gameObject.SetActive(false);
                    old.SetParent(null, false);
                    UnityEngine.Object.Destroy(old.gameObject);
                }
                built.Remove(oldest);
            }
            pivot.gameObject.SetActive(true);
            shown = pivot;
            builtKey = key;
            // Clears the pending wait so the next new key starts a fresh delay.
            waitKey = null;
        }

        static Transform BuildPivot(Item it, CharacterLook look)
        {
            Transform pivot = VoxelFactory.Pivot(holder, Vector3.zero, "p");
            // Target size for the longest side: weapons 2, runes 1.3, heads 1.15, legs 1.75, other
            // worn pieces 2.3; if a build throws, the default 1.9 is used.
            float size = 1.9f;
            focus = null;
            try
            {
                switch (it.type)
                {
                    case ItemType.Weapon:
                        BuildWeapon(pivot, it);
                        size = 2f;
                        break;
                    case ItemType.Rune:
                        BuildRune(pivot, it);
                        size = 1.3f;
                        break;
                    default:
                        BuildWorn(pivot, it, look);
                        size = it.type == ItemType.Head ? 1.15f : it.type == ItemType.Legs ? 1.75f : 2.3f;
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Draziland] vitrine do item: " + e.Message);
            }
            // Stops scripts, particles and built-in lights so the cached model stays still while
            // switched off and on.
            foreach (var m in pivot.GetComponentsInChildren<MonoBehaviour>(true)) m.enabled = false;
            foreach (var p in pivot.GetComponentsInChildren<ParticleSystem>(true)) p.gameObject.SetActive(false);
            foreach (var li in pivot.GetComponentsInChildren<Light>(true)) li.enabled = false;
            // Only weapons are stood upright; focus is cleared afterwards so the next build
            // doesn't reuse it.
            Fit(pivot, size, it.type == ItemType.Weapon, focus);
            focus = null;
            return pivot;
        }

        static void Fit(Transform pivot, float size, bool upright, Renderer[] only = null)
        {
            // Uses the focus renderers when given and not empty, otherwise every renderer, then
            // keeps only those active in the hierarchy, so hidden legs don't count for a head.
            Renderer[] rs = only != null && only.Length != 0 ? only : pivot.GetComponentsInChildren<Renderer>(true);
            rs = Array.FindAll(rs, x => x != null && x.gameObject.activeInHierarchy);
            // With nothing visible, the pivot keeps its scale and position.
            if (rs.Length == 0) return;
            if (upright)
            {
                // Turns the longest axis vertical: if z is longest, -90 degrees about X; if x is
                // longest, 90 degrees about Z; if y is longest, no turn. Ties go to z first, then
                // x.
                Vector3 ext = Bounds(rs).size;
                if (ext.z >= ext.y && ext.z >= ext.x)
                    pivot.localRotation = Quaternion.Euler(-90f, 0f, 0f) * pivot.localRotation;
                else if (ext.x >= ext.y && ext.x >= ext.z)
                    pivot.localRotation = Quaternion.Euler(0f, 0f, 90f) * pivot.localRotation;
                // A fixed 18-degree lean about Z follows, whichever axis was turned.
                pivot.localRotation = Quaternion.Euler(0f, 0f, 18f) * pivot.localRotation;
            }
            Bounds b = Bounds(rs);
            float biggest = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
            // Scales the largest side of the world bounds to the target; bounds of 0.5 by 2.5 by
            // 0.4 with size 2 give a factor of 0.8.
            if (biggest > 0.001f) pivot.localScale *= size / biggest;
            // Bounds are measured again after scaling, then the pivot is moved so their centre
            // sits on holder, the spin centre.
            b = Bounds(rs);
            pivot.position -= b.center - holder.position;
        }

        static Bounds Bounds(Renderer[] rs)
        {
            // Starts from the first renderer, so the array must not be empty; Fit checks this.
            Bounds b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            return b;
        }

        static void BuildWeapon(Transform pivot, Item it)
        {
            Transform sock = VoxelFactory.Pivot(pivot, Vector3.zero, "Sock");
            // Designed weapons get their forged model and adornment only, with no off-hand.
            if (!string.IsNullOrEmpty(it.design))
            {
                ForgedWeapon.Build(sock, it.weaponType, it.design);
                SmithBook.BuildAdorn(sock, it.adorn);
                return;
            }
            Weapon w = WeaponRegistry.Create(it.weaponType);
            ItemStyle.Prepare(w, it);
            w.BuildModel(sock, false);
            ItemStyle.StyleWeapon(sock, it, false);
            SmithBook.BuildAdorn(sock, it.adorn);
            // Dual-wield types get a second socket 0.35 units to the side; if BuildOffhand adds
            // nothing, the main model is built there again.
            if (WeaponRegistry.DualWield(it.weaponType))
            {
                Transform sockL = VoxelFactory.Pivot(pivot, new Vector3(0.35f, 0f, 0f), "SockL");
                w.BuildOffhand(sockL, false);
                if (sockL.childCount == 0) w.BuildModel(sockL, false);
                ItemStyle.StyleWeapon(sockL, it, false);
            }
        }

        static void BuildWorn(Transform pivot, Item it, CharacterLook look)
        {
            // Worn pieces are shown on a mannequin; the epic fields are zeroed and restored here
            // in the same way as in BuildCharacter.
            CharacterLook l = look ?? new CharacterLook();
            int eBack = l.epicBack, eHead = l.epicHead, eBody = l.epicBody, eFeet = l.epicFeet;
            l.epicBack = l.epicHead = l.epicBody = l.epicFeet = 0;
            CharacterModel model;
            try { model = VoxelFactory.BuildCharacter(pivot, l, Gui.Accent); }
            finally
            {
                l.epicBack = eBack;
                l.epicHead = eHead;
                l.epicBody = eBody;
                l.epicFeet = eFeet;
            }
            EquipVisuals.Apply(model,
                it.type == ItemType.Head ? it : null,
                it.type == ItemType.Chest ? it : null,
                it.type == ItemType.Legs ? it : null,
                it.type == ItemType.Back ? it : null, true);
            // Back pieces turn the model 180 degrees so the piece faces the camera.
            if (it.type == ItemType.Back)
                model.root.localRotation = Quaternion.Euler(0f, 180f, 0f);
            // A helmet hides the legs and frames only the head's renderers.
            if (it.type == ItemType.Head)
            {
                if (model.legL != null) model.legL.gameObject.SetActive(false);
                if (model.legR != null) model.legR.gameObject.SetActive(false);
                if (model.head != null)
                {
                    Renderer[] hr = model.head.GetComponentsInChildren<Renderer>(true);
                    if (hr.Length != 0) focus = hr;
                }
            }
            // Leg pieces frame both legs plus every hips child except the torso and legs; focus is
            // set only when something was found.
            if (it.type == ItemType.Legs)
            {
                var list = new List<Renderer>();
                if (model.legL != null) list.AddRange(model.legL.GetComponentsInChildren<Renderer>(true));
                if (model.legR != null) list.AddRange(model.legR.GetComponentsInChildren<Renderer>(true));
                if (model.hips != null)
                {
                    foreach (Transform child in model.hips)
                        if (child != model.torso && child != model.legL && child != model.legR)
                            list.AddRange(child.GetComponentsInChildren<Renderer>(true));
                }
                if (list.Count > 0) focus = list.ToArray();
            }
        }

        static void BuildRune(Transform pivot, Item it)
        {
            RuneLook.Build(pivot, it);
        }
    }
}
