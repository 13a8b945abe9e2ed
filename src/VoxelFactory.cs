/*
 * Builds voxel characters and props from one shared unit-cube mesh, with materials cached per
 * colour key so equal-coloured cubes share one material. Cube and Pivot are the building blocks.
 * BuildCharacter stacks pivots for hips, torso, limbs and head and hangs coloured cubes on them.
 * It records child counts before each stage so later cubes can be fenced into Outfit, hair and
 * Accessory sub-pivots. Lit and Unlit clone base materials that EnsureBase loads or creates on
 * demand, and ApplyPixelTexture moves lit cube voxels onto an optional smoothed shader. FixZFight
 * runs after the body is shaped and nudges coincident cube faces part by part, using a static box
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    // Builds every prop / character out of unit cubes.
    public static partial class VoxelFactory
    {
        static Material litBase;       // lets scene lighting react to voxels
        static Material unlitBase;     // names / UI / toys that should glow on their own
        static Mesh cubeMesh;          // shared unit cube, made once then reused
        static Shader charShader;      // smoothed-voxel character shader (Rennemex/CharVoxel), optional
        /// <summary>
        /// Set on the first EnsureCharShader call so the lookup runs once; a failed lookup leaves
        /// charShader null from then on, and CharLit then returns null.
        /// </summary>
        static bool charShaderTried;
        /// <summary>
        /// Uniform factor multiplied into the head pivot's scale in BuildCharacter.
        /// </summary>
        public const float HeadScale = 0.9f;

        // One shared 1x1x1 cube mesh for every voxel.
        public static Mesh CubeMesh
        {
            get
            {
                // Also rebuilds when a mesh object exists but holds no vertices, not only when it
                // is null or destroyed.
                if (cubeMesh == null || cubeMesh.vertexCount == 0) EnsureCubeMesh();
                return cubeMesh;
            }
        }

        // (Re)creates the shared cube mesh if it is missing. Returns true if it had
        // to build a fresh one.
        public static bool EnsureCubeMesh()
        {
            if (cubeMesh != null && cubeMesh.vertexCount > 0) return false;
            cubeMesh = BuildCubeMesh();
            return true;
        }

        // 6 faces x 4 corners with per-face normals so light still shades each voxel;
        // the box spans [-0.5, 0.5] on every axis.
        static Mesh BuildCubeMesh()
        {
            // 24 vertices rather than 8 because each face needs its own normal; 36 indices give
            // two triangles per face.
            List<Vector3> vs = new List<Vector3>(24);
            List<Vector3> ns = new List<Vector3>(24);
            List<Vector2> uv = new List<Vector2>(24);
            List<int> ts = new List<int>(36);
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 d in dirs)
            {
                // For the top and bottom faces Vector3.up would be parallel to d and the cross
                // product zero, so forward serves as the face's up; for d = up this gives right =
                // (1,0,0), putting the corners at y 0.5 with x and z at ±0.5.
                Vector3 up = Mathf.Abs(d.y) > 0.5f ? Vector3.forward : Vector3.up;
                Vector3 right = Vector3.Cross(d, up);
                Vector3 c = d * 0.5f;
                // f is this face's first corner index; the triangles f,f+1,f+2 and f,f+2,f+3 split
                // the quad along one diagonal.
                int f = vs.Count;
                vs.Add(c - right * 0.5f - up * 0.5f);
                vs.Add(c - right * 0.5f + up * 0.5f);
                vs.Add(c + right * 0.5f + up * 0.5f);
                vs.Add(c + right * 0.5f - up * 0.5f);
                for (int i = 0; i < 4; i++) ns.Add(d);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                ts.Add(f); ts.Add(f + 1); ts.Add(f + 2);
                ts.Add(f); ts.Add(f + 2); ts.Add(f + 3);
            }
            // HideAndDontSave keeps the mesh out of the hierarchy and out of saved scenes.
            Mesh m = new Mesh { name = "VoxelCube", hideFlags = HideFlags.HideAndDontSave };
            m.SetVertices(vs); m.SetNormals(ns); m.SetUVs(0, uv); m.SetTriangles(ts, 0);
            // Tangents are derived from the UVs and normals, so those must be set first.
            m.RecalculateBounds(); m.RecalculateTangents();
            return m;
        }

        static void EnsureBase()
        {
            // Loads only when a base is missing; in that case the matte settings below are applied
            // again.
            if (litBase != null && unlitBase != null) return;
            litBase = Resources.Load<Material>("AV_Lit");
            unlitBase = Resources.Load<Material>("AV_Unlit");
            // Any active render pipeline asset is treated as URP here and picks URP shader names;
            // otherwise the built-in Standard and Unlit/Color shaders are tried.
            bool urp = GraphicsSettings.currentRenderPipeline != null;

            if (litBase == null)
            {
                Shader s = FindShader(urp
                    ? new[] { "Universal Render Pipeline/Lit", "Universal Render Pipeline/Simple Lit" }
                    : new[] { "Standard" });
                litBase = new Material(s);
            }
            if (unlitBase == null)
            {
                Shader s = FindShader(urp
                    ? new[] { "Universal Render Pipeline/Unlit" }
                    : new[] { "Unlit/Color" });
                unlitBase = new Material(s);
            }

            // Dulled to a soft matte so surfaces keep their shading.
            SetIfHas(litBase, "_Smoothness", 0.12f);
            // _Smoothness is the URP property and _Glossiness the Standard one; SetIfHas skips
            // whichever the shader lacks, so one set of calls covers both pipelines.
            SetIfHas(litBase, "_Glossiness", 0.12f);
            SetIfHas(litBase, "_Metallic", 0f);
        }

        static void SetIfHas(Material m, string prop, float v)
        { if (m.HasProperty(prop)) m.SetFloat(prop, v); }

        static Shader FindShader(string[] names)
        {
            foreach (string n in names)
            {
                Shader s = Shader.Find(n);
                if (s != null) return s;
            }
            // When no listed name resolves, the engine's error shader is used so the material
            // still gets a shader and shows up visibly.
            return Shader.Find("Hidden/InternalErrorShader");
        }

        /// <summary>
        /// Packs the colour's four bytes into one int, for example opaque red (255,0,0,255) becomes
        /// 0xFF0000FF; colours that round to the same bytes share a key and therefore a material.
        /// </summary>
        static int Key(Color c)
        {
            Color32 c32 = c;
            return (c32.r << 24) | (c32.g << 16) | (c32.b << 8) | c32.a;
        }

        public static Material Lit(Color c)
        {
            EnsureBase();
            int k = Key(c);
            // m == null also catches a cached material that Unity has destroyed, which is then
            // rebuilt under the same key.
            if (!litCache.TryGetValue(k, out Material m) || m == null)
            {
                // Copying the base carries over its shader and matte settings before tinting;
                // every Cube of this colour then shares the instance.
                m = new Material(litBase) { color = c };
                litCache[k] = m;
            }
            return m;
        }

        public static Material Unlit(Color c)
        {
            EnsureBase();
            int k = Key(c);
            if (!unlitCache.TryGetValue(k, out Material m) || m == null)
            {
                // Same scheme as Lit but in a separate cache, so one colour can have both a lit
                // and an unlit material.
                m = new Material(unlitBase) { color = c };
                unlitCache[k] = m;
            }
            return m;
        }

        public static Material UnlitBase
        { get { EnsureBase(); return unlitBase; } }

        public static Shader LitShader
        { get { EnsureBase(); return litBase.shader; } }

        static void EnsureCharShader()
        {
            if (charShaderTried) return;
            charShaderTried = true;
            Shader s = Resources.Load<Shader>("RennemexCharVoxel");
            if (s == null) s = Shader.Find("Rennemex/CharVoxel");
            // isSupported rejects a shader that loaded but cannot run on the current hardware, and
            // that case counts as no shader.
            charShader = (s != null && s.isSupported) ? s : null;
        }

        public static Shader CharShader
        { get { EnsureCharShader(); return charShader; } }

        // The character cube shader: smoothed voxel surface, with hair sheen,
        // flatter skin and marble options.
        public static Material CharLit(Color c, bool hair, bool skinTone = false, bool marble = false)
        {
            EnsureCharShader();
            if (charShader == null) return null;
            // The colour key is cast to uint so it does not sign-extend, then shifted left 3 to
            // free bits for the three flags; for opaque red with hair only this is (0xFF0000FF <<
            // 3) | 1.
            long k = ((long)(uint)Key(c) << 3) | (hair ? 1 : 0) | (skinTone ? 2 : 0) | (marble ? 4 : 0);
            if (!charCache.TryGetValue(k, out Material m) || m == null)
            {
                m = new Material(charShader) { color = c };
                // Flags apply in order, so later ones overwrite earlier values: skinTone resets
                // hair's _Noise of 0.05 to 0, and marble then sets _Noise 0.02 and _Edge 0.08.
                if (hair) { m.SetFloat("_Sheen", 1f); m.SetFloat("_Noise", 0.05f); }
                if (skinTone)
                {
                    // Skin reads flatter than gear: no noise, a softer edge and a faint top light.
                    m.SetFloat("_Noise", 0f); m.SetFloat("_Edge", 0.05f); m.SetFloat("_TopLight", 0.06f);
                }
                if (marble) { m.SetFloat("_Marble", 1f); m.SetFloat("_Noise", 0.02f); m.SetFloat("_Edge", 0.08f); }
                charCache[k] = m;
            }
            return m;
        }

        // Swaps plain lit cube voxels onto the smoothed voxel shader, keeping
        // their colour.
        public static void ApplyPixelTexture(CharacterModel cm)
        {
            if (cm == null || cm.renderers == null) return;
            EnsureBase();
            foreach (Renderer r in cm.renderers)
            {
                if (r == null) continue;
                MeshFilter mf = r.GetComponent<MeshFilter>();
                // Only voxels on the shared cube mesh are candidates; renderers with other meshes
                // keep their material.
                if (mf == null || mf.sharedMesh != CubeMesh) continue;
                Material cur = r.sharedMaterial;
                // Voxels not on the lit base shader, such as unlit emblems or ones already
                // converted, are skipped, so a second pass finds nothing left to change.
                if (cur == null || cur.shader != litBase.shader) continue;
                Color c = cur.color;
                // Hair and skin are recognised by exact colour key alone; skin is tested only when
                // the voxel is not hair, and marble is passed only for skin voxels.
                bool hair = cm.hasHairColor && Key(c) == Key(cm.hairColor);
                bool skinTone = !hair && cm.hasSkinColor && Key(c) == Key(cm.skinColor);
                Material cm2 = CharLit(c, hair, skinTone, skinTone && cm.marble);
                // With no character shader CharLit returns null and the voxel keeps its lit
                // material.
                if (cm2 != null) r.sharedMaterial = cm2;
            }
        }

        // Adds a resizable cube voxel under parent and returns it.
        public static GameObject Cube(Transform parent, Vector3 localPos, Vector3 scale,
                                      Color color, bool unlit = false, bool collider = false,
                                      bool shadows = true, string name = "v",
                                      bool emissive = false, bool glow = false, bool emit = false, bool emitIt = false,
                                      bool collide = false, bool col = false, bool solid = false,
                                      bool cast = true, bool shadow = true, bool noShadows = false,
                                      string tag = null, string fx = null,
                                      bool grip = false, bool indexed = false, string planeClass = null)
        {
            // Os outros nomes que os chamadores usam para brilho, colisor, sombra e nome.
            unlit |= emissive || glow || emit || emitIt; collider |= collide || col || solid;
            // Aliases fold into the main flags first; the name becomes the first non-null of tag,
            // fx and planeClass, else name.
            shadows &= cast && shadow && !noShadows; name = tag ?? fx ?? planeClass ?? name;
            GameObject go = new GameObject(name);
            // worldPositionStays false makes localPos and scale relative to the parent, not the
            // world.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;

            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = CubeMesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            // Material shared per colour.
            mr.sharedMaterial = unlit ? Unlit(color) : Lit(color);
            // Unlit voxels neither cast nor receive shadows whatever the shadow flags say.
            mr.shadowCastingMode = shadows && !unlit ? ShadowCastingMode.On : ShadowCastingMode.Off;
            mr.receiveShadows = !unlit;

            if (collider) go.AddComponent<BoxCollider>();
            return go;
        }

        public static Transform Pivot(Transform parent, Vector3 localPos, string name)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = localPos;
            return t;
        }

        public static Color Hex(string hex)
        {
            // A missing leading '#' is added so both "2a2433" and "#2a2433" go to the parser in
            // the form it expects.
            ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out Color c);
            return c;
        }

        // Build the rig from a CharacterLook spec. teamColor goes on the emblem.
        public static CharacterModel BuildCharacter(Transform root, CharacterLook look, Color teamColor)
        {
            CharacterModel m = new CharacterModel();
            bool female = look.Female;
            m.female = female;
            Color skin = look.Skin, o = look.Outfit, a = look.Accent;
            // Trousers are the outfit darkened 45%, so outfit (0.4, 0.6, 0.8) gives shade (0.22,
            // 0.33, 0.44).
            Color shade = Color.Lerp(o, Color.black, 0.45f);
            Color boot = Hex("2a2433");
            bool underwear = look.underwear;
            // Underwear paints every outfit colour as skin so the same boxes read as a bare body.
            if (underwear) { o = skin; a = skin; shade = skin; boot = skin; }

            m.root = Pivot(root, Vector3.zero, "Model");
            m.hips  = Pivot(m.root, new Vector3(0, 0.8f, 0), "Hips");

            // hip is the sideways offset of each leg pivot and shirt the leg's width; female
            // figures are narrower.
            float hip   = female ? 0.135f : 0.17f;
            float shirt = female ? 0.22f  : 0.26f;

            m.legL = Pivot(m.hips, new Vector3(-hip, 0, 0), "LegL");
            m.legR = Pivot(m.hips, new Vector3(hip, 0, 0), "LegR");
            foreach (Transform leg in new[] { m.legL, m.legR })
            {
                // The trouser box centred 0.3 below the hip spans y -0.6 to 0, and the boot (0.22
                // tall at -0.68) spans -0.79 to -0.57, overlapping the trouser bottom by 0.03.
                Cube(leg, new Vector3(0, -0.3f, 0), new Vector3(shirt, 0.6f, shirt + 0.02f), shade);
                Cube(leg, new Vector3(0, -0.68f, 0.035f), new Vector3(shirt + 0.06f, 0.22f, shirt + 0.11f), boot);
                if (!underwear)
                {
                    Cube(leg, new Vector3(0, -0.745f, shirt / 2 + 0.115f), new Vector3(shirt + 0.04f, 0.1f, 0.06f), Color.Lerp(boot, Color.white, 0.1f));
                    Cube(leg, new Vector3(0, -0.785f, 0.045f), new Vector3(shirt + 0.08f, 0.04f, shirt + 0.17f), Hex("16121c"));
                }
            }

            m.torso = Pivot(m.hips, new Vector3(0, 0.02f, 0), "Torso");
            if (female)
            {
                Cube(m.torso, new Vector3(0, 0.4f, 0), new Vector3(0.52f, 0.36f, 0.34f), o, false, false, true, "v");
                Cube(m.torso, new Vector3(0, 0.15f, 0), new Vector3(0.44f, 0.2f, 0.3f), o);
                Cube(m.torso, new Vector3(0, 0.03f, 0), new Vector3(0.54f, 0.1f, 0.36f), a);
                if (!underwear)
                    Cube(m.torso, new Vector3(0, 0.42f, 0.165f), new Vector3(0.12f, 0.28f, 0.02f), Color.Lerp(o, Color.white, 0.25f));
            }
            else
            {
                Cube(m.torso, new Vector3(0, 0.3f, 0), new Vector3(0.64f, 0.58f, 0.37f), o, false, false, true, "v");
                Cube(m.torso, new Vector3(0, 0.52f, 0), new Vector3(0.7f, 0.14f, 0.39f), Color.Lerp(o, Color.black, 0.08f));
                Cube(m.torso, new Vector3(0, 0.03f, 0), new Vector3(0.66f, 0.09f, 0.39f), a);
                if (!underwear)
                    Cube(m.torso, new Vector3(0, 0.36f, 0.19f), new Vector3(0.14f, 0.38f, 0.02f), Color.Lerp(o, Color.white, 0.25f));
            }

            // Created unlit, so it casts no shadow and ApplyPixelTexture leaves it on its plain
            // team colour.
            GameObject emblem = Cube(m.torso, new Vector3(female ? 0.15f : 0.17f, 0.47f, female ? 0.175f : 0.195f),
                                     new Vector3(0.09f, 0.09f, 0.02f), teamColor, true);
            emblem.name = "TeamEmblem";
            if (underwear) emblem.SetActive(false);   // no team sigil on a bare chest

            float shoulder = female ? 0.35f : 0.43f;
            m.armL = Pivot(m.torso, new Vector3(-shoulder, 0.54f, 0), "ArmL");
            m.armR = Pivot(m.torso, new Vector3(shoulder, 0.54f, 0), "ArmR");
            float w = female ? 0.16f : 0.21f;
            foreach (Transform arm in new[] { m.armL, m.armR })
            {
                if (!underwear)
                {
                    Cube(arm, new Vector3(0, -0.06f, 0), new Vector3(w + 0.06f, female ? 0.18f : 0.22f, w + 0.09f), a);
                }
                else
                {
                    Cube(arm, new Vector3(0, -0.1f, 0), new Vector3(w + 0.01f, 0.12f, w + 0.03f), skin);
                }
                Cube(arm, new Vector3(0, -0.3f, 0), new Vector3(w, 0.42f, w + 0.02f), o);
                // Hand: a skin-coloured paw with a darker band and a thumb on the inner side.
                float gw = w + 0.06f;
                // The right arm sits at +x, so side -1 puts its thumb toward -x, the body's side;
                // the left arm mirrors this.
                float side = arm == m.armR ? -1f : 1f;
                Cube(arm, new Vector3(0, -0.6f, 0.012f), new Vector3(gw, 0.2f, gw), skin);
                Cube(arm, new Vector3(0, -0.575f, gw / 2 + 0.022f), new Vector3(gw + 0.004f, 0.075f, 0.035f), Color.Lerp(skin, Color.black, 0.1f));
                Cube(arm, new Vector3(side * (gw / 2 + 0.018f), -0.6f, 0.06f), new Vector3(0.045f, 0.1f, 0.075f), skin);
            }
            // Hand pivots sit at the same y as the hand cubes, so the weapon sockets added later
            // land in the palm.
            m.handR = Pivot(m.armR, new Vector3(0, -0.6f, 0.02f), "HandR");
            m.handL = Pivot(m.armL, new Vector3(0, -0.6f, 0.02f), "HandL");

            m.head = Pivot(m.torso, new Vector3(0, 0.6f, 0), "Head");
            // HeadShape sets per-axis proportions and HeadScale shrinks the whole head uniformly.
            m.head.localScale = HeadShape * HeadScale;

            // Scalp, face/cheeks and jaw: a connected round head.
            Cube(m.head, new Vector3(0, 0.27f,  0),     new Vector3(0.5f,  0.4f,  0.48f), skin); // scalp
            Cube(m.head, new Vector3(0, 0.27f,  0),     new Vector3(0.42f, 0.5f,  0.48f), skin); // face/cheeks
            Cube(m.head, new Vector3(0, 0.27f, -0.01f), new Vector3(0.46f, 0.46f, 0.5f), skin);  // mid jaw

            // Skin slab under the head.
            Cube(m.head, new Vector3(0, 0.1f, 0.01f), new Vector3(0.36f, 0.08f, 0.44f), skin);

            // Chin in skin colour.
            Cube(m.head, new Vector3(0, -0.02f, 0), new Vector3(0.16f, 0.1f, 0.14f), skin);

            // Eyes, runes and cracks hang under this pivot, whose FaceKeep scale is applied to
            // them as a group.
            Transform face = Pivot(m.head, Vector3.zero, "Face");
            face.localScale = FaceKeep;

            BuildEyes(face, look, female);

            // Marble race: rune stripes and the primary face details.
            bool marble = look.race == 2;
            // race 2 is the marble race and race 1, further down, gets elf ears.
            if (marble)
            {
                BuildRunes(face, look);
                BuildPrimFace(m.head, look);
            }
            BuildBeard(m.head, look);

            // Child counts taken before the outfit is built; GroupNew below moves only the
            // children added after these indices.
            int torsoFrom = m.torso.childCount, hipsFrom = m.hips.childCount;
            int armLFrom = m.armL.childCount, armRFrom = m.armR.childCount;
            int legLFrom = m.legL.childCount, legRFrom = m.legR.childCount;

            if (underwear) BuildUnderwear(m, female);
            else
            {
                BuildOutfit(m, look, female);
                AddArmorDetail(m, look, female);
            }
            // Fence in the outfit cubes, so the cosmetic call can clone just them.
            GroupOutfitTorso(m, torsoFrom, female);
            // Each limb's new outfit cubes go under their own Outfit pivot on that bone.
            m.outfitHips = GroupNew(m.hips, hipsFrom, "Outfit");
            m.outfitArmL = GroupNew(m.armL, armLFrom, "Outfit");
            m.outfitArmR = GroupNew(m.armR, armRFrom, "Outfit");

            m.outfitLegL = GroupNew(m.legL, legLFrom, "Outfit");
            m.outfitLegR = GroupNew(m.legR, legRFrom, "Outfit");

            // Hair is fenced the same way: everything added to the head from this index on came
            // from BuildHair.
            int hairFrom = m.head.childCount;
            // Static state set from the look right before BuildHair is called.
            hairRune = look.Rune;
            BuildHair(m.head, look.hairStyle, look.Hair, female, look.Skin);
            // Recorded so ApplyPixelTexture can later pick hair and skin voxels by colour.
            m.hasHairColor = true; m.hairColor = look.Hair;
            m.hasSkinColor = true; m.skinColor = skin;
            m.marble = marble;
            m.hairSway = GroupHairSway(m.head, hairFrom, look.Hair);
            // Works on the head children from hairFrom on together with the sway group just made,
            // so it must follow GroupHairSway.
            m.hairUnderHelm = GroupHairUnderHelm(m.head, hairFrom, m.hairSway);
            int accFrom = m.head.childCount;
            BuildAccessory(m, look.accessory, look.Accent, look.Hair);
            m.accessoryHead = GroupNew(m.head, accFrom, "Accessory");
            if (look.race == 1) BuildElfEars(m.head, skin);
            if (marble) BuildCracks(m, face, look, female, underwear);
            // Costume over everything, outfit and accessory alike.
            if (look.costume > 0) BagCostume.Apply(m, look);
            // The right socket gets a WeaponStow component; the left one is a bare anchor.
            m.weaponSocket = Pivot(m.handR, Vector3.zero, "WeaponSocket");
            m.weaponSocket.gameObject.AddComponent<WeaponStow>();
            m.weaponSocketL = Pivot(m.handL, Vector3.zero, "WeaponSocketL");   // off-hand anchor (no stow)
            m.equipRoot = Pivot(m.root, Vector3.zero, "Equip");
            // FixZFight runs after ApplyBodyShape, so it measures boxes as they stand after that
            // call, and CollectRenderers then gathers every renderer that exists at that point.
            ApplyBodyShape(m, look);
            FixZFight(m);
            m.CollectRenderers();
            m.root.gameObject.AddComponent<BodyPhysics>().Init(m);
            EpicGear.Apply(m, look);
            return m;
        }

        static void BuildElfEars(Transform head, Color skin)
        {
            // Inner ear is skin pulled 22% toward a pink red; tips are skin lightened 8%.
            Color shade = Color.Lerp(skin, Hex("c86a6a"), 0.22f), tip = Color.Lerp(skin, Color.white, 0.08f);
            foreach (float side in new[] { -1f, 1f })
            {
                Transform ear = Pivot(head, new Vector3(side * 0.255f, 0.29f, -0.03f),
                    side < 0 ? "ElfEarL" : "ElfEarR");
                // side flips both yaw and roll, so the two ears mirror each other and tilt
                // outward.
                ear.localRotation = Quaternion.Euler(0, side * 14f, side * 24f);
                Cube(ear, new Vector3(side * 0.07f, 0, 0), new Vector3(0.15f, 0.17f, 0.06f), skin);
                Cube(ear, new Vector3(side * 0.07f, -0.075f, 0.005f), new Vector3(0.08f, 0.05f, 0.055f), skin);
                Cube(ear, new Vector3(side * 0.17f, 0.012f, 0), new Vector3(0.11f, 0.12f, 0.05f), skin);
                Cube(ear, new Vector3(side * 0.25f, 0.025f, 0), new Vector3(0.08f, 0.07f, 0.045f), tip);
                Cube(ear, new Vector3(side * 0.31f, 0.035f, 0), new Vector3(0.06f, 0.035f, 0.04f), tip);
                // The last two thin detail cubes are built with shadows off.
                Cube(ear, new Vector3(side * 0.12f, 0, 0.03f), new Vector3(0.13f, 0.08f, 0.012f), shade, false, false, false);
                Cube(ear, new Vector3(side * 0.12f, 0.06f, 0), new Vector3(0.18f, 0.03f, 0.065f), tip, false, false, false);
            }
        }

        // Removes flush-face z-fighting inside every body part. Boxes of the same
        // material that share a face are shrunk a little; boxes of different
        // materials are grown so the smaller one pokes just past the shared face.
        public static void FixZFight(CharacterModel m)
        {
            if (m == null) return;
            // Arms and head hang under the torso, which hangs under the hips; passing the full
            // list lets each pass skip nested parts so every box is handled by the part that owns
            // it.
            Transform[] parts = { m.torso, m.hips, m.head, m.armL, m.armR, m.legL, m.legR };
            foreach (Transform part in parts)
                if (part != null) FixPart(part, parts);
        }

        // Gathers the active cube voxels under node that belong to part (not to
        // another listed part) and are aligned with it, as part-local boxes.
        static void CollectZ(Transform node, Transform part, Transform[] parts)
        {
            for (int i = 0; i < node.childCount; i++)
            {
                Transform child = node.GetChild(i);
                // Inactive children are skipped along with their whole subtree.
                if (!child.gameObject.activeSelf) continue;
                bool otherPart = false;
                foreach (Transform p in parts)
                {
                    // A child that is a different listed part is skipped with its subtree; that
                    // part gets its own pass.
                    if (p == child && p != part) { otherPart = true; break; }
                }
                if (otherPart) continue;

                MeshRenderer mr = child.GetComponent<MeshRenderer>();
                MeshFilter mf = child.GetComponent<MeshFilter>();
                // Boxes turned more than half a degree from the part are not collected, but their
                // children are still searched.
                if (mr != null && mf != null && mf.sharedMesh == CubeMesh
                    && Quaternion.Angle(part.rotation, child.rotation) < 0.5f)
                {
                    Vector3 ps = part.lossyScale, cs = child.lossyScale;
                    // Half extents in part-local units: a part with lossy scale 0.9 and a child
                    // with lossy scale (0.45, 0.09, 0.18) gives half (0.25, 0.05, 0.1).
                    Vector3 half = new Vector3(Mathf.Abs(cs.x / ps.x), Mathf.Abs(cs.y / ps.y), Mathf.Abs(cs.z / ps.z)) * 0.5f;
                    // A disabled renderer marks the box as fixed: it still counts for overlaps but
                    // is never the one moved.
                    zboxes.Add(new ZBox
                    {
                        t = child,
                        c = part.InverseTransformPoint(child.position),
                        h = half,
                        mat = mr.sharedMaterial,
                        fixedBox = !mr.enabled
                    });
                    // Paper-thin voxels cast no shadow.
                    if (Mathf.Min(half.x, Mathf.Min(half.y, half.z)) < 0.0125f)
                        mr.shadowCastingMode = ShadowCastingMode.Off;
                }
                // Recurses so cubes nested under sub-pivots such as Outfit groups are collected in
                // the same part space.
                CollectZ(child, part, parts);
            }
        }

        // Overlap of two boxes along one axis.
        static float Overlap(ZBox a, ZBox b, int axis)
        {
            // Negative when the boxes are apart: a at c 0 h 0.25 and b at c 0.3 h 0.1 give 0.25 -
            // 0.2 = 0.05.
            return Mathf.Min(a.c[axis] + a.h[axis], b.c[axis] + b.h[axis])
                 - Mathf.Max(a.c[axis] - a.h[axis], b.c[axis] - b.h[axis]);
        }

        static void FixPart(Transform part, Transform[] parts)
        {
            // zboxes is shared static scratch space, cleared before and after each part so passes
            // do not mix.
            zboxes.Clear();
            CollectZ(part, part, parts);
            int count = zboxes.Count;
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    ZBox a = zboxes[i], b = zboxes[j];
                    // Two fixed boxes cannot move, so the pair is skipped.
                    if (a.fixedBox && b.fixedBox) continue;
                    if (a.mat == b.mat)
                    {
                        ShrinkSameFace(part, i, j);
                        continue;
                    }
                    for (int ax = 0; ax < 3; ax++)
                    {
                        int u = (ax + 1) % 3, v = (ax + 2) % 3;
                        // A face only matters when the boxes overlap by more than 0.002 on both
                        // other axes, so merely touching edges are ignored.
                        if (Overlap(a, b, u) < 0.002f || Overlap(a, b, v) < 0.002f) continue;
                        for (int s = -1; s <= 1; s += 2)
                        {
                            float faceA = a.c[ax] + s * a.h[ax];
                            float faceB = b.c[ax] + s * b.h[ax];
                            // Faces on the same side s within 0.0025 of each other count as
                            // coplanar and would flicker.
                            if (Mathf.Abs(faceA - faceB) > 0.0025f) continue;

                            // The smaller footprint moves, unless the other one is fixed.
                            bool moveB = b.h[u] * b.h[v] <= a.h[u] * a.h[v];
                            // Among movable boxes the one with the smaller cross-section moves; a
                            // fixed box forces the other to move.
                            if (a.fixedBox) moveB = true;
                            else if (b.fixedBox) moveB = false;
                            ZBox z = moveB ? b : a;

                            // Target is the outer of the two faces plus 0.004: for s = +1 with
                            // faces 0.250 and 0.251 it is 0.255, so moving b grows it by 0.004.
                            float target = Mathf.Max(faceA * s, faceB * s) * s + s * 0.004f;
                            float face = z.c[ax] + s * z.h[ax];
                            float grow = (target - face) * s;
                            // A box already past the target needs no growth.
                            if (grow <= 0f) continue;

                            Transform t = z.t;
                            Vector3 axis = Vector3.zero;
                            axis[ax] = 1f;
                            float partScale = part.lossyScale[ax];
                            // partScale turns part units into world units and toLocal turns world
                            // into the box's local scale; the 1e-05 floor avoids dividing by zero.
                            float toLocal = Mathf.Abs(t.localScale[ax] / Mathf.Max(1e-05f, t.lossyScale[ax]));
                            Vector3 ls = t.localScale;
                            ls[ax] += grow * partScale * toLocal;
                            t.localScale = ls;
                            // Shifting by half the growth toward s keeps the opposite face where
                            // it was.
                            t.position += part.TransformVector(axis * (s * grow * 0.5f));
                            z.h[ax] += grow * 0.5f;
                            z.c[ax] += s * grow * 0.5f;
                            // The updated box is written back to the list and to a or b, so later
                            // axes and sides see the new extents.
                            if (moveB) { zboxes[j] = z; b = z; }
                            else { zboxes[i] = z; a = z; }
                        }
                    }
                }
            }
            zboxes.Clear();
        }

        // Same-material boxes sharing a face: pull the smaller one's face back a little.
        static void ShrinkSameFace(Transform part, int i, int j)
        {
            ZBox a = zboxes[i], b = zboxes[j];
            for (int ax = 0; ax < 3; ax++)
            {
                int u = (ax + 1) % 3, v = (ax + 2) % 3;
                if (Overlap(a, b, u) < 0.002f || Overlap(a, b, v) < 0.002f) continue;
                for (int s = -1; s <= 1; s += 2)
                {
                    float faceA = a.c[ax] + s * a.h[ax];
                    float faceB = b.c[ax] + s * b.h[ax];
                    if (Mathf.Abs(faceA - faceB) > 0.0025f) continue;

                    bool moveB = b.h[u] * b.h[v] <= a.h[u] * a.h[v];
                    if (a.fixedBox) moveB = true;
                    else if (b.fixedBox) moveB = false;
                    ZBox z = moveB ? b : a;
                    // Boxes under 0.016 thick on this axis are left as they are.
                    if (z.h[ax] * 2f < 0.016f) continue;   // too thin to shrink

                    Transform t = z.t;
                    Vector3 axis = Vector3.zero;
                    axis[ax] = 1f;
                    float partScale = part.lossyScale[ax];
                    float toLocal = Mathf.Abs(t.localScale[ax] / Mathf.Max(1e-05f, t.lossyScale[ax]));
                    Vector3 ls = t.localScale;
                    // Shrinks by 0.004 part units and pulls the centre in by 0.002: with half 0.1
                    // on side +1 the shared face moves in from c+0.1 to c+0.096 while c-0.1 stays.
                    ls[ax] -= 0.004f * partScale * toLocal;
                    t.localScale = ls;
                    t.position -= part.TransformVector(axis * (s * 0.004f * 0.5f));
                    z.h[ax] -= 0.002f;
                    z.c[ax] -= s * 0.004f * 0.5f;
                    if (moveB) { zboxes[j] = z; b = z; }
                    else { zboxes[i] = z; a = z; }
                }
            }
        }

        // Moves the bone's children from index `from` on under a new sub-pivot.
        static Transform GroupNew(Transform bone, int from, string name)
        {
            // Children are listed first because reparenting changes the indices; the new pivot is
            // created afterwards so it is not in the list, and a fresh pivot at zero with unit
            // scale leaves moved children where they were.
            var parts = new List<Transform>();
            for (int i = from; i < bone.childCount; i++) parts.Add(bone.GetChild(i));
            Transform sub = Pivot(bone, Vector3.zero, name);
            foreach (Transform p in parts) p.SetParent(sub, false);
            return sub;
        }
    }
}
