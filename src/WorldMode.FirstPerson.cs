using UnityEngine;
using UnityEngine.Rendering;  // ShadowCastingMode

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // crop signature of a plot: growth stage + watered state of every crop
        int CropSig(BuildView v)
        {
            long now = v.Now;
            int sig = 0;
            foreach (var kv in v.plot.crops)
                sig = sig * 31 + HomeFarm.Stage(kv.Value, now) * 2 + (BuildPlot.Dry(kv.Value, now) ? 0 : 1);
            return sig;
        }

        void UpdateBuildWorldCore(Vector3 pp)
        {
            float dt = Time.deltaTime;
            UpdateTerritoryViews(pp);
            BmUnstuck(pp);
            // Iterate over a copy so views may be added or removed during the loop.
            foreach (var v in buildViews.ToArray())
            {
                if (!v.ready) continue;
                // the own island rebuilds everything at once while loading; peeks go slowly
                RebuildDirty(v, v.island && !v.peek && loading ? int.MaxValue : v.peek ? 3 : 24);
                v.sendT -= dt;
                // Ops are flushed at most every 0.15 seconds, batching edits instead of sending
                // each one.
                if (v.sendT <= 0f) { v.sendT = .15f; FlushOps(v); }
                if (!WorldNet.Online && v.localDirty)
                {
                    v.saveT -= dt;
                    if (v.saveT <= 0f) SaveLocalPlot(v);
                }
                v.cropCheckT -= dt;
                if (v.cropCheckT <= 0f)
                {
                    v.cropCheckT = 5f;
                    // Crops are compared by signature every 5 seconds, so growth or drying shows
                    // without rebuilding each frame.
                    if (CropSig(v) != v.cropSig) v.cropDirty = true;
                }
                if (v.cropDirty) RebuildCrops(v);
                // roofs hide while the player stands inside the house
                foreach (var r in v.roofs)
                {
                    if (r.roof == null) continue;
                    // The player's offset is rotated into the house's frame, so the inside test is
                    // an axis-aligned box check.
                    Vector3 local = Quaternion.Euler(0f, -r.rot, 0f) * (pp - r.pos);
                    Vector2 half = HouseSize[r.type] * .5f;
                    // Inside means within the house footprint and between 1 below and 9 above the
                    // house origin.
                    bool inside = Mathf.Abs(local.x) < half.x && Mathf.Abs(local.z) < half.y && local.y > -1f && local.y < 9f;
                    // SetActive is called only when the state actually differs.
                    if (r.roof.gameObject.activeSelf == inside) r.roof.gameObject.SetActive(!inside);
                }
            }
            UpdateDeco(pp);
            UpdateFarmPrompt(pp);
            UpdateFarmAnimals(pp);
            UpdateGrove(pp);
            if (inHome) UpdateHomeNeighbors(pp);
        }

        // ---- first person ----
        bool SvFP => inSurvival && svFirstPerson;
        bool AreaFP => !BmOn && bmFirstPerson && fpAreaOk && !inSurvival;
        bool AnyFP => BmFP || SvFP || AreaFP;

        void ToggleSvFirstPerson()
        {
            svFirstPerson = !svFirstPerson;
            fpEyeH = -1;                // remeasure the head height for the new silhouette
            Sfx.Play(Snd.Click, .5f, svFirstPerson ? 1.2f : .95f);
        }

        // The camera has to sit ON the model's eye line. The head's world position is the
        // reference; the raw value is low-passed so action poses' head bobs don't feed back
        // into the view.
        float FpEyeHeight()
        {
            if (player == null) return 1.62f;
            fpEyeT -= Time.unscaledDeltaTime;
            // swimming bobs too — the low-pass must cover it
            bool still = !player.hasPose && !player.Busy && !player.swimming && !player.diving;
            // Remeasure immediately when unset, otherwise only every 1.2 seconds and only while
            // standing still, so animated heads do not shake the view.
            if (fpEyeH < 0 || (fpEyeT <= 0 && still))
            {
                fpEyeT = 1.2f;          // poses retime the head: remeasure now and then
                // Fallback eye height scales with the rig's follow scale, never below half of
                // 1.62.
                float raw = 1.62f * Mathf.Max(.5f, CameraRig.I != null ? CameraRig.I.FollowScaleNow : 1f);
                if (player.model != null && player.model.head != null)
                    raw = Mathf.Clamp(player.model.head.position.y - player.transform.position.y + .12f,
                                      1.4f, GalHoldY);
                // Blend halfway toward each new reading to smooth any remaining jumps; the first
                // reading is taken as is.
                fpEyeH = fpEyeH < 0 ? raw : Mathf.Lerp(fpEyeH, raw, .5f);
            }
            float h = fpEyeH;
            // swimming or diving: the eye sits lower
            if (player.swimming || player.diving) h = Mathf.Min(h, 1.25f);
            return h;
        }

        // what the held-item preview shows: 0 none · 1 build piece · 2 survival item · 3 weapon
        void FpHeld(out int kind, out int id)
        {
            kind = 0; id = 0;
            if (BmFP) { if (bmHeldShown > 0) { kind = 1; id = bmHeldShown; } return; }
            if (AreaFP && player != null)
            {
                if (player.holdingTool && bmHeldShown > 0) { kind = 1; id = bmHeldShown; }
                else if (player.weapon != null && !player.holdingTool) { kind = 3; id = player.weaponId; }
                return;
            }
            if (!SvFP || player == null) return;
            int h = SvHeld;
            if (h == 0) return;
            if (SvItems.IsWeapon(h)) { kind = 3; id = player.weaponId; }
            else { kind = 2; id = h; }
        }

        // The hand camera's mask contains only the viewmodel layer, so it can never double up.
        void FpHideVm()
        {
            if (fpHandCam != null && fpHandCam.enabled) fpHandCam.enabled = false;
            if (fpVm != null && fpVm.gameObject.activeSelf) fpVm.gameObject.SetActive(false);
        }

        void FpViewModel()
        {
            var rig = CameraRig.I;
            if (!AnyFP || Cinematic || rig == null || !rig.firstPerson || cam == null
                || player == null || !player.IsAlive || menuOpen || BigPanel || showMap
                || (inSurvival && svLoading))
            { FpHideVm(); return; }

            FpHandWatch.shownFrame = Time.frameCount;
            if (fpHandCam == null)
            {
                var go = new GameObject("CameraDaMaoMundo");
                fpHandCam = go.AddComponent<Camera>();
                go.AddComponent<FpHandWatch>();
                // Depth-only clear keeps the world image underneath and lets the hand never clip
                // into nearby walls.
                fpHandCam.clearFlags = CameraClearFlags.Depth;
                fpHandCam.cullingMask = 1 << 25;
                fpHandCam.nearClipPlane = .02f;
                fpHandCam.farClipPlane = 8f;
                fpHandCam.useOcclusionCulling = false;
                fpVm = null;
            }
            // Reparent only when the parent differs, so the hand camera stays locked to the main
            // camera's pose without resetting its transform every frame.
            if (fpHandCam.transform.parent != cam.transform)
            { fpHandCam.transform.SetParent(cam.transform, false);
              fpHandCam.transform.localPosition = Vector3.zero;
              fpHandCam.transform.localRotation = Quaternion.identity; }
            fpHandCam.allowHDR = cam.allowHDR;
            // One above the main camera's depth so the hand renders after the world, and with
            // depth-only clearing it lands on top of it.
            fpHandCam.depth = cam.depth + 1f;
            fpHandCam.fieldOfView = 70f;
            if (!fpHandCam.enabled) fpHandCam.enabled = true;
            // The main camera must drop the viewmodel layer; otherwise the hand would be drawn
            // twice, once in the world view and once by the hand camera.
            if ((cam.cullingMask & (1 << 25)) != 0)
                cam.cullingMask &= ~(1 << 25);

            FpHeld(out int kind, out int id);
            // The viewmodel is rebuilt only when the held kind or id changes; rebuilding resets
            // the swap so the hand dips and returns.
            if (fpVm == null || kind != fpVmKind || id != fpVmId)
            {
                bool fresh = fpVm == null;
                FpBuildVm(kind, id);
                fpVmKind = kind; fpVmId = id; fpVmSwap = 0;
                // A freshly built viewmodel starts from the current position, so the first frame
                // reads no ground displacement and no bob spike.
                if (fresh) fpVmLastPos = player.transform.position;   // no step through the build
            }
            // Reactivating after being hidden restarts the swap dip and resets the last position,
            // so time spent hidden does not count as one huge step.
            if (!fpVm.gameObject.activeSelf) { fpVm.gameObject.SetActive(true); fpVmSwap = 0f;
                fpVmLastPos = player.transform.position; }
            FpAnimateVm(kind);
            FpShadeVm(Time.deltaTime);
        }

        void FpBuildVm(int kind, int id)
        {
            // The old viewmodel is destroyed and the cached renderer and colour lists are cleared,
            // so shading never touches renderers of a previous build.
            if (fpVm != null) Destroy(fpVm.gameObject);
            // A negative shade forces the next shading pass to snap straight to the target instead
            // of easing from a stale value.
            fpVmR.Clear(); fpVmC.Clear(); fpVmShade = -1f;
            fpVm = VoxelFactory.Pivot(fpHandCam.transform, FpShoulder, "MaoPrimeiraPessoa");

            // skin + sleeve from the look (fallback colours, never black)
            var lk = player.look;
            Color skin = player.model != null && player.model.hasSkinColor ? player.model.skinColor
                       : (lk != null ? lk.Skin : new Color(.95f, .78f, .62f));
            Color outfit = lk != null ? lk.Outfit : new Color(.32f, .42f, .62f);

            Vector3 d = FpGrip - FpShoulder;
            fpVmArm = VoxelFactory.Pivot(fpVm, d, "Braco");
            fpVmArm.localRotation = Quaternion.LookRotation(d.normalized, Vector3.up);
            // forearm out of the sleeve + hand (from the shoulder to the grip)
            VoxelFactory.Cube(fpVmArm, new Vector3(0f, 0f, -.66f), new Vector3(NarrOut, NarrOut, .72f), outfit);                   // sleeve + forearm
            VoxelFactory.Cube(fpVmArm, new Vector3(0f, 0f, -.31f), new Vector3(.32f, .32f, .07f), Color.Lerp(outfit, Color.black, NarrOut)); // the end, darkened
            VoxelFactory.Cube(fpVmArm, new Vector3(0f, 0f, -.17f), new Vector3(.24f, .24f, .24f), skin);                       // palm
            VoxelFactory.Cube(fpVmArm, new Vector3(0f, -.01f, 0f), new Vector3(.27f, .25f, .18f), Color.Lerp(skin, Color.black, .07f)); // thicker slab over the palm
            VoxelFactory.Cube(fpVmArm, new Vector3(TrSitBack, .06f, .05f), new Vector3(.08f, .1f, .14f), Color.Lerp(skin, Color.black, .12f)); // thumb

            fpVmItem = VoxelFactory.Pivot(fpVm, d, "Item");
            fpVmItem.localRotation = Quaternion.Euler(-30f, -28f, 165f);
            fpVmItem.localScale = Vector3.one * (kind == 3 ? .55f : .8f);
            if (kind == 1) BmHeldModel(fpVmItem, id);
            else if (kind == 2) SvItemModel(fpVmItem, id);
            else if (kind == 3)
            {   // the weapon: same factory as the world arm
                // A weapon that fails to build only logs a warning, leaving a bare hand rather
                // than breaking the frame.
                try { WeaponRegistry.Create(id).BuildModel(fpVmItem, false); }
                catch (System.Exception e) { UnityEngine.Debug.LogWarning("[Draziland] mão da primeira pessoa: " + e.Message); }
            }

            // colliders/lights on a purely visual body bring only cost
            foreach (var col in fpVm.GetComponentsInChildren<Collider>(true)) Destroy(col);
            foreach (var lt in fpVm.GetComponentsInChildren<Light>(true)) Destroy(lt);
            // Layer 25 is the only layer the hand camera draws, so every child must carry it.
            FpSetLayer(fpVm, 25);
            foreach (var r in fpVm.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
                var m = r.sharedMaterial;
                if (m == null) continue;
                // Only renderers whose material exposes a colour property are kept, paired by
                // index with their original colour for later dimming.
                if (m.HasProperty(FpColorId) || m.HasProperty(FpBaseColorId))
                {
                    fpVmR.Add(r);
                    // The base colour is recorded once at build time; dimming always multiplies
                    // from this stored value, never from the already dimmed one.
                    fpVmC.Add(m.HasProperty(FpColorId) ? m.GetColor(FpColorId) : m.GetColor(FpBaseColorId));
                }
            }
        }

        static void FpSetLayer(Transform t, int layer)
        {
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) FpSetLayer(t.GetChild(i), layer);
        }

        // The viewmodel's motions:
        //   idle     breathing and a step bob scaled by ground speed, plus sway against the look
        //   swing    mining / building: the held stroke
        //   attack   a weapon click: a forehand, alternating sides
        //   punch    placing a block
        //   jab      the outward jab
        //   swap     the hand dips away and returns when the held item changes
        void FpAnimateVm(int kind)
        {
            float dt = Time.deltaTime;
            bool free = KeyboardBrain.CursorFree || Cursor.lockState != CursorLockMode.Locked;

            // ---- which stroke is being thrown: building or survival mining ----
            float swingCycle = -1f, tSwing = NarrOut;
            if (BmFP && InputUtil.MouseHeld(0) && bmSwingT > 0f)           // building mines, too
            { swingCycle = bmSwingT; tSwing = .32f; }
            else if (SvFP && kind != 3 && svMiningNow && svHasTarget && InputUtil.MouseHeld(0) && !free)
            { swingCycle = svSwingT; tSwing = NarrOut; }
            float atkFwd = 0f;
            if (swingCycle >= 0f)
            {
                // p runs 0 to 1 over one swing period, repeating while the button is held.
                float p = Mathf.Repeat(swingCycle, tSwing) / tSwing;
                // sweeps in, dips through the aim, holds through the second half
                atkFwd = p < .6f ? Mathf.Lerp(30f, GalHoldZ0, Mathf.SmoothStep(0, 1, p / .6f))   // eased all the way in: no pop at the arc's start/end
                                 : Mathf.Lerp(GalHoldZ0, 30f, Mathf.Pow((p - .6f) / .4f, 2));    // dips, HOLDS (quadratic out), hops back
                fpVmSwing = atkFwd;
            }
            else fpVmSwing = Mathf.Lerp(fpVmSwing, 0f, 1f - Mathf.Exp(-dt * TunnelCeil));

            // ---- one-shot triggers ----
            if (!free && InputUtil.MouseDown(1)) fpVmPunch = 1f;          // place: the slam
            // a weapon click throws a forehand, alternating sides
            if (kind == 3 && !free && InputUtil.MouseDown(0)
                && Time.unscaledTime > KeyboardBrain.MouseBlockUntil)
            { fpVmAtk = 1f; fpVmAtkSide = -fpVmAtkSide; }

            fpVmPunch = Mathf.MoveTowards(fpVmPunch, 0f, dt * 5f);
            fpVmAtk = Mathf.MoveTowards(fpVmAtk, 0f, dt * 3.2f);
            fpVmJab = Mathf.MoveTowards(fpVmJab, 0f, dt * GalHAx1);
            // The jab drops from 1 to 0: above RollTime it fires out, below it eases back.
            float jT = fpVmJab > 0f ? (fpVmJab > RollTime ? Mathf.SmoothStep(0f, 1f, (1f - fpVmJab) / NarrOut)   // jab fires (first half)
                                                           : Mathf.SmoothStep(0f, 1f, fpVmJab / RollTime)) : 0f; // jab returns (second half)
            fpVmSwap = Mathf.Min(1f, fpVmSwap + dt * 5f);

            // Punch and attack are half sine arcs, zero at both ends, so motions start and end at
            // rest.
            float f = Mathf.Sin(fpVmPunch * Mathf.PI), a = fpVmAtk > 0f ? Mathf.Sin((1f - fpVmAtk) * Mathf.PI) : 0f;
            float drop = 1f - Mathf.SmoothStep(0f, 1f, fpVmSwap);          // 1 down (swap) → 0 visible
            // motion: step bob + sway + idle breath (scaled by ground speed)
            Vector3 vel = Combat.Flat(player.transform.position - fpVmLastPos);  // real ground displacement this frame
            fpVmLastPos = player.transform.position;
            // Speed comes from real displacement per frame and is capped, so teleports cannot make
            // the bob spin.
            float dtP = dt > 0 ? vel.magnitude / dt : 0f, spd = Mathf.Min(dtP, TunnelCeil);
            fpVmBob += dt * (1.6f + spd * 1.5f);
            Vector3 motion = new Vector3(
                Mathf.Sin(fpVmBob) * .035f,
                -Mathf.Abs(Mathf.Cos(fpVmBob)) * .030f,
                0) * (Mathf.Clamp01(spd / 5f) * (player.cc != null && player.cc.isGrounded ? 1f : NarrOut))
                 + new Vector3(0, Mathf.Sin(Time.time * KPersp) * .006f, 0);

            // hand sway ← mouse delta
            Vector2 md = free ? Vector2.zero : InputUtil.MouseDelta();
            // The sway eases toward a clamped opposite of the mouse delta, capped at 0.08 either
            // way.
            fpVmSway = Vector2.Lerp(fpVmSway, new Vector2(
                Mathf.Clamp(-md.x * .0018f, -.08f, .08f),
                Mathf.Clamp(-md.y * .0018f, -.08f, .08f)), 1f - Mathf.Exp(-dt * 10f));

            // ---- compose ----
            Vector3 pos = FpShoulder + motion + new Vector3(fpVmSway.x - jT * .42f, fpVmSway.y - drop * .6f + jT * .2f,
                            f * .14f + a * .1f + jT * .55f);
            Vector3 rot = new Vector3(
                fpVmSwing + f * TunnelCeil + a * LairRSafe + drop * 25f - jT * 12f,
                -a * 30f * fpVmAtkSide - f * 6f - jT * FarCell,
                a * AltarTopR * fpVmAtkSide + jT * 10f);

            fpVm.localPosition = pos;
            fpVm.localRotation = Quaternion.Euler(rot);
        }

        // survival attack: the jab, or a forehand on alternating sides
        void FpSvAttack(bool jab)
        {
            if (jab) fpVmJab = 1f;
            else { fpVmAtk = 1f; fpVmAtkSide = -fpVmAtkSide; }
        }

        // The hand is drawn by its own camera, so it's dimmed by hand: darker at night and
        // under the surface.
        void FpShadeVm(float dt)
        {
            float target = 1f;
            if (Background.I != null) target = Mathf.Lerp(1f, .55f, Background.I.Night);  // dimmer at night
            if (inSurvival && svUnder) target = Mathf.Min(target, .5f);                   // dimmer below the surface
            // Exponential easing with rate 4 is frame-rate independent; at 60 fps about 6.4% of
            // the gap closes each frame.
            float now = fpVmShade < 0 ? target : Mathf.Lerp(fpVmShade, target, 1f - Mathf.Exp(-dt * 4f));
            // Within 0.01 of the target the shade snaps to it, so property blocks are rewritten
            // only while the shade is still moving.
            if (Mathf.Abs(target - fpVmShade) < .01f) { if (fpVmShade == target) return; now = target; }
            fpVmShade = now;
            if (fpVmMpb == null) fpVmMpb = new MaterialPropertyBlock();
            for (int i = 0; i < fpVmR.Count; i++)
            {
                var r = fpVmR[i];
                if (r == null) continue;
                // Only RGB is scaled; alpha keeps its original value.
                Color c = fpVmC[i], dim = new Color(c.r * now, c.g * now, c.b * now, c.a);
                r.GetPropertyBlock(fpVmMpb);
                // Both colour properties are set so the dim applies whichever one the material
                // uses.
                fpVmMpb.SetColor(FpColorId, dim); fpVmMpb.SetColor(FpBaseColorId, dim);
                r.SetPropertyBlock(fpVmMpb);
            }
        }

        // first person in the build area
        void ToggleAreaFirstPerson()
        {
            bmFirstPerson = !bmFirstPerson;
            fpEyeH = -1f;
            // clamp the pitch instead of snapping, so switching in and out of first person doesn't
            // lose the aim
            if (bmFirstPerson) actionPitch = Mathf.Clamp(actionPitch, -25f, CorruptDonutOuter);
            Sfx.Play(Snd.Click, .5f, bmFirstPerson ? 1.2f : .95f);
            // The hint toast is shown once per session, only outside build mode.
            if (bmFirstPerson && !BmOn && !fpAreaHint)
            { fpAreaHint = true;
              Toast("Primeira pessoa", "V: voltar para a câmera de antes  •  G: construir", BmCol); }
        }
        bool FpAreaToggleKey()
        {
            if (inSurvival || Cinematic || dead || player == null || !player.IsAlive
                || onBoat || player.mounted || !InBuildArea) return false;
            ToggleAreaFirstPerson();
            return true;
        }

        void FpAreaCrosshair()
        {
            // With the cursor unlocked a menu owns the mouse, so no crosshair is drawn.
            if (Cursor.lockState != CursorLockMode.Locked) return;   // menus have the mouse
            float cx = Gui.W / 2f, cy = Gui.H / 2f;
            Color shade = new Color(0f, 0f, 0f, .4f), main = new Color(1f, 1f, 1f, .75f);
            Gui.Rect(new Rect(cx - 8, cy - 2, 16, 4), shade);
            Gui.Rect(new Rect(cx - 2, cy - 8, 4, 16), shade);
            Gui.Rect(new Rect(cx - 7, cy - 1, 14, 2), main);
            Gui.Rect(new Rect(cx - 1, cy - 7, 2, 14), main);
        }

        // The survival crosshair: white when a block is in reach, translucent otherwise.
        void SvDrawCrosshair()
        {
            float cx = Gui.W / 2f, cy = Gui.H / 2f;
            Color main = svHasTarget ? new Color(1f, 1f, 1f, .9f) : new Color(1f, 1f, 1f, .5f);
            Color shade = new Color(0f, 0f, 0f, NarrIn);
            Gui.Rect(new Rect(cx - 10, cy - 2, 20, 4), shade);
            Gui.Rect(new Rect(cx - 2, cy - 10, 4, 20), shade);
            Gui.Rect(new Rect(cx - 9, cy - 1, 18, 2), main);
            Gui.Rect(new Rect(cx - 1, cy - 9, 2, 18), main);
        }

        /// <summary>
        /// Pen kinds start at 120; the name lookup clamps the index to 0 through 7.
        /// </summary>
        static int PenIdx(int kind) => kind - 120;   // 0‥7
        static string PenName(int kind) => HomeAnimals.PenNames[Mathf.Clamp(PenIdx(kind), 0, 7)];
    }
}
