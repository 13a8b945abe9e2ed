/*
 * Drives the first-person weapon viewmodel and the mode's menu screens. AnimateWeaponVm runs each
 * frame: it turns the weapon's basic-attack flag into a timed swing phase and blends in a cast
 * pose while the player is busy. It adds mouse sway, breathing, bob and swap offsets, then places
 * both arms and orients their sockets according to the viewmodel kind. CollectVmLit snapshots the
 * lit renderers under the viewmodel root with their base colors and clears the applied-tint cache,
 * so the next UpdateVmLight re-tints them from sun shadow, underwater state and color-grade
 * saturation. CamFree measures how far a camera can back away from a point, and OnGUI picks the
 * menu, loading or in-game drawing by state.
 */
using System;
using UnityEngine;
namespace SelvaNex
{
    public partial class BravanixMode : MonoBehaviour
    {
        /// <summary>
        /// Swing progress a runs from 0 to 1 over one swing and stays at 1 while idle. Each case
        /// below adds its swing and cast offsets to a base arm pose, and the shared motion is added
        /// last.
        /// </summary>
        void AnimateWeaponVm(float dt, Vector3 bob, float swap)
        {
            Weapon w = player.weapon;
            bool basic = w != null && w.BasicActive;
            bool busy = player.Busy;
            bool ulting = w != null && w.Ulting;
            float t = Time.time;
            // The attack-speed floor of 0.5 caps a swing at twice its base time. A base of 0.4 s
            // at speed 2 gives 0.2 s, and at speed 0.25 it is clamped to 0.8 s.
            float swingDur = VmSwingTime(vmKind) / Mathf.Max(0.5f, player.AtkSpeedOut);
            // A swing starts when the basic attack first turns on, or while it stays on after the
            // last swing ended, so holding the attack chains swings back to back. vmSwingN counts
            // swings and selects the combo and alternating hand below.
            if (basic && (!vmBasicWas || !vmSwinging)) { vmSwinging = true; vmAtkT = 0f; vmSwingN++; }
            vmBasicWas = basic;
            float a = 1f;
            if (vmSwinging)
            {
                vmAtkT += dt;
                a = Mathf.Clamp01(vmAtkT / swingDur);
                // On the frame the timer passes swingDur, a is exactly 1, so that frame already
                // shows the rest pose.
                if (vmAtkT >= swingDur) vmSwinging = false;
            }
            bool swinging = a < 1f;
            // A busy player who is not basic-attacking takes the cast pose, and an ult overshoots
            // it to 1.25. Moving at 6 units per second, the pose goes from 0 to 1 in about 0.17 s.
            float targetCast = busy && !basic ? (ulting ? 1.25f : 1f) : 0f;
            vmCast = Mathf.MoveTowards(vmCast, targetCast, dt * 6f);
            float casting = vmCast;
            // Skipping zero-length frames avoids dividing by zero and keeps the last smoothed
            // sway.
            if (dt > 1e-5f)
            {
                // Gives turn rate in degrees per second. DeltaAngle handles wrap-around, so yaw
                // from 359 to 1 reads as +2, not -358.
                Vector2 rawSway = new Vector2(Mathf.DeltaAngle(vmLastYaw, fpYaw), fpPitch - vmLastPitch) / dt;
                // Exponential smoothing whose strength depends on dt, so the sway settles at the
                // same speed at any frame rate.
                vmSway = Vector2.Lerp(vmSway, rawSway, 1f - Mathf.Exp(-dt * 10f));
            }
            vmLastYaw = fpYaw; vmLastPitch = fpPitch;
            // A yaw rate of 100 degrees per second shifts the arms by -0.018. The 0.035 clamp is
            // reached at about 194 degrees per second.
            Vector3 sway = new Vector3(
                Mathf.Clamp(-vmSway.x * 0.00018f, -0.035f, 0.035f),
                Mathf.Clamp(vmSway.y * 0.00018f, -0.03f, 0.03f), 0f);
            Vector3 breath = new Vector3(Mathf.Sin(t * 1.4f) * 0.003f, Mathf.Sin(t * 2.8f) * 0.004f, 0f);
            // Both arms get this offset after the per-kind pose. Swap lowers the arms by 0.4 per
            // unit of swap, and rootRot tilts them 30 degrees per unit.
            Vector3 shared = bob * 1.2f + breath + sway + new Vector3(0f, -swap * 0.4f, 0f);
            Quaternion rootRot = Quaternion.Euler(swap * 30f, 0f, 0f);
            Quaternion castWobble = Quaternion.Euler(0f, 0f, Mathf.Sin(t * 30f) * 2.5f * casting);
            Vector3 boardR;
            Vector3 localPosL = Vector3.zero;
            Quaternion localRotR = Quaternion.identity, localRotL = Quaternion.identity;
            // socketL stays identity for kinds that never set it.
            Quaternion socketR, socketL = Quaternion.identity;
            switch (vmKind)
            {
                case Vm.Blade:
                case Vm.Heavy:
                case Vm.Mace:
                case Vm.Generic:
                {
                    bool heavy = vmKind == Vm.Heavy;
                    boardR = heavy
                        ? new Vector3(0.26f, -0.33f, 0.5f)
                        : (vmKind == Vm.Generic ? new Vector3(0.3f, -0.33f, 0.5f) : new Vector3(0.3f, -0.31f, 0.52f));
                    localPosL = new Vector3(-0.3f, -0.35f, 0.52f);
                    if (swinging)
                    {
                        // Three-phase curve for h: the wind-up from a=0 to 0.22 goes 0 to -1, the
                        // strike from 0.22 to 0.5 goes -1 to 1, and the recovery from 0.5 to 1
                        // eases back to 0. Negative h is wind-up and positive h is follow-through.
                        float h = a < 0.22f ? -Ease(a / 0.22f) : (a < 0.5f ? Mathf.Lerp(-1f, 1f, Ease((a - 0.22f) / 0.28f)) : Mathf.Lerp(1f, 0f, Ease((a - 0.5f) / 0.5f)));
                        float weight = heavy ? 1.15f : 1f;
                        // Swings 0 and 1 of each group of three are horizontal cuts in opposite
                        // directions (sgn), and every third swing is a vertical chop.
                        int combo = vmSwingN % 3;
                        if (combo == 2)
                        {
                            // golpe vertical no fim do combo
                            boardR += new Vector3(-0.06f * Mathf.Abs(h), h < 0f ? -h * 0.14f : -h * 0.16f, Mathf.Max(0f, h) * 0.1f) * weight;
                            // The vertical chop tilts back 40 degrees per unit in the wind-up and
                            // forward 80 degrees per unit in the strike, for a larger arc on the
                            // way down.
                            localRotR = Quaternion.Euler((h < 0f ? h * 40f : h * 80f) * weight, 0f, 0f);
                        }
                        else
                        {
                            float sgn = combo == 0 ? 1f : -1f;
                            boardR += new Vector3(-h * 0.2f * sgn, h < 0f ? -h * 0.07f : -h * 0.05f, Mathf.Max(0f, h) * 0.08f) * weight;
                            localRotR = Quaternion.Euler((Mathf.Max(0f, h) * 30f - Mathf.Max(0f, -h) * 15f) * weight, -h * NetShareDist * sgn * weight, -h * 35f * sgn);
                        }
                        localPosL += new Vector3(0f, -0.03f * Mathf.Abs(h), -0.02f * Mathf.Abs(h));
                    }
                    // All cast terms scale by casting, so at 0 they leave the swing pose
                    // untouched.
                    boardR += new Vector3(-0.07f, 0.07f, 0.05f) * casting;
                    // castWobble is the outermost rotation and the swing rotation the innermost,
                    // so the cast tilt turns the whole swinging hand.
                    localRotR = castWobble * Quaternion.Euler(-18f * casting, -22f * casting, -12f * casting) * localRotR;
                    localPosL += new Vector3(0.02f, 0.03f, 0.03f) * casting;
                    // Heavy, Mace and Blade use fixed blade frames. Generic aims its socket along
                    // the shoulder-to-hand vector.
                    socketR = heavy
                        ? BladeFrame(new Vector3(-0.45f, MapYU, 0.45f), new Vector3(0.9f, 0.3f, -0.2f))
                        : vmKind == Vm.Mace
                            ? BladeFrame(new Vector3(-0.28f, 0.85f, 0.42f), Vector3.right)
                            : (vmKind == Vm.Generic ? AimFrame(boardR - VmShoulderR, 0f) : BladeFrame(new Vector3(-0.3f, 0.8f, 0.5f), new Vector3(0.95f, 0.1f, -0.3f)));
                    // Of these kinds only Mace orients the left socket. The others keep identity.
                    if (vmKind == Vm.Mace) socketL = AimFrame(localPosL - VmShoulderL, 0f);
                    break;
                }
                case Vm.Staff:
                case Vm.Caster:
                {
                    bool staff = vmKind == Vm.Staff;
                    boardR = staff ? new Vector3(0.32f, -0.37f, 0.56f) : new Vector3(0.29f, -0.3f, 0.5f);
                    if (swinging) // tranco do cajado/lançamento
                    {
                        // Single sine hump: 0 at the start and end of the thrust, 1 at a=0.5.
                        float k = Mathf.Sin(a * Mathf.PI);
                        boardR += new Vector3(-0.07f, 0.05f, 0.13f) * k;
                        localRotR = Quaternion.Euler(AirSeconds * k, -8f * k, 0f);
                    }
                    boardR += new Vector3(-0.09f, 0.08f, 0.1f) * casting;
                    localRotR = castWobble * Quaternion.Euler(WFade * casting, -10f * casting, 0f) * localRotR;
                    socketR = staff ? BladeFrame(new Vector3(-0.1f, 1f, 0.15f), Vector3.right) : AimFrame(boardR - VmShoulderR, 0f);
                    break;
                }
                case Vm.Dual:
                case Vm.Fist:
                {
                    boardR = new Vector3(0.26f, -0.3f, 0.48f);
                    localPosL = new Vector3(-0.26f, -0.3f, 0.48f);
                    if (swinging) // cruzados alternados
                    {
                        // Fast punch over the first 28% of the swing, then a slower retract over
                        // the remaining 72%.
                        float k = a < 0.28f ? Ease(a / 0.28f) : 1f - Ease((a - 0.28f) / 0.72f);
                        // Even swings punch with the right hand and odd swings with the left. The
                        // idle hand is pulled slightly back.
                        bool right = vmSwingN % 2 == 0;
                        Vector3 push = new Vector3(right ? -0.07f : 0.07f, 0.04f, 0.24f) * k;
                        Quaternion twist = Quaternion.Euler(14f * k, (right ? -8f : 8f) * k, 0f);
                        Vector3 pull = new Vector3(0f, -0.02f, -0.03f) * k;
                        if (right) { boardR += push; localRotR = twist; localPosL += pull; }
                        else { localPosL += push; localRotL = twist; boardR += pull; }
                    }
                    boardR += new Vector3(-0.05f, 0.05f, 0.06f) * casting;
                    localPosL += new Vector3(0.05f, 0.05f, 0.06f) * casting;
                    localRotR = castWobble * Quaternion.Euler(-10f * casting, -16f * casting, 0f) * localRotR;
                    localRotL = castWobble * Quaternion.Euler(-10f * casting, WFade * casting, 0f) * localRotL;
                    if (vmKind == Vm.Dual)
                    {
                        socketR = BladeFrame(new Vector3(-0.18f, 0.6f, 0.78f), Vector3.right);
                        socketL = BladeFrame(new Vector3(0.18f, 0.6f, 0.78f), Vector3.right);
                    }
                    else
                    {
                        // Fist sockets point along each shoulder-to-hand vector, so they follow
                        // the punch offsets.
                        socketR = AimFrame(boardR - VmShoulderR, 0f);
                        socketL = AimFrame(localPosL - VmShoulderL, 0f);
                    }
                    break;
                }
                case Vm.Guns:
                {
                    // tiro alterna entre as mãos
                    boardR = new Vector3(0.2f, -0.23f, 0.5f);
                    localPosL = new Vector3(-0.2f, -0.23f, 0.5f);
                    if (swinging)
                    {
                        // Recoil ramps up linearly over the first 6% of the shot, then decays. At
                        // a=0.5, k is about exp(-3.96), roughly 0.02.
                        float k = a < 0.06f ? a / 0.06f : Mathf.Exp(-(a - 0.06f) * 9f);
                        Vector3 recoil = new Vector3(0f, 0.025f, -0.09f) * k;
                        Quaternion pitch = Quaternion.Euler(-24f * k, 0f, 0f);
                        // Even shots fire from the right gun and odd shots from the left.
                        if (vmSwingN % 2 == 0) { boardR += recoil; localRotR = pitch; }
                        else { localPosL += recoil; localRotL = pitch; }
                    }
                    boardR += new Vector3(0f, 0.04f, 0.05f) * casting;
                    localPosL += new Vector3(0f, 0.04f, 0.05f) * casting;
                    localRotR = Quaternion.Euler(-6f * casting, 0f, 0f) * localRotR;
                    localRotL = Quaternion.Euler(-6f * casting, 0f, 0f) * localRotL;
                    // Each gun aims at a point 10 units ahead on the view axis relative to its
                    // hand, so both muzzles converge on the center.
                    socketR = AimFrame(new Vector3(-boardR.x, -boardR.y, 10f - boardR.z), 0f);
                    socketL = AimFrame(new Vector3(-localPosL.x, -localPosL.y, 10f - localPosL.z), 0f);
                    break;
                }
                default:
                {
                    // arco: a mão direita puxa a corda durante o ataque
                    localPosL = new Vector3(-0.13f, -0.13f, 0.6f);
                    float charge = 0f, relax = 0f;
                    if (swinging)
                    {
                        // The draw eases in until a=0.6, then drops linearly to 0 by a=0.68 as the
                        // shot releases. At a=0.64, charge is 0.5.
                        charge = a < 0.6f ? Ease(a / 0.55f) : Mathf.Clamp01(1f - (a - 0.6f) / 0.08f);
                        // Relax is 1 at release and falls to about 0.02 by the end of the swing.
                        relax = a >= 0.6f ? Mathf.Exp(-(a - 0.6f) * 10f) : 0f; // relaxa depois do tiro
                    }
                    // Casting also holds the string drawn. The Min stops an ult cast of 1.25 from
                    // over-drawing.
                    charge = Mathf.Max(charge, Mathf.Min(1f, casting));
                    localPosL += new Vector3(0f, 0.02f, -0.03f) * relax + new Vector3(0.02f, 0.03f, 0.02f) * casting;
                    localRotL = Quaternion.Euler(-8f * relax, 0f, 0f);
                    // Direction from the bow hand toward a point 10 units ahead.
                    Vector3 dir = new Vector3(-localPosL.x, -localPosL.y, 10f - localPosL.z).normalized;
                    socketL = AimFrame(dir, 8f);
                    // The right hand rests just behind the bow hand and is pulled back along the
                    // aim line, up to 0.26 at full charge.
                    boardR = localPosL + new Vector3(0.05f, -0.02f, -0.06f) - dir * charge * 0.26f;
                    socketR = Quaternion.identity;
                    if (vmNock != null)
                    {
                        // The arrow shows while the string is drawn past 5%. SetActive is only
                        // called when the state changes.
                        bool nocked = charge > 0.05f;
                        if (vmNock.gameObject.activeSelf != nocked) vmNock.gameObject.SetActive(nocked);
                    }
                    break;
                }
            }
            boardR += shared;
            localPosL += shared;
            // Rotations compose as root tilt, then swing or cast rotation, then the per-kind
            // socket frame.
            Quaternion rightSocket = rootRot * localRotR * socketR;
            Quaternion leftSocket = rootRot * localRotL * socketL;
            if (vmKind == Vm.Heavy)
            {
                // Heavy overrides the left-hand pose and puts it 0.15 behind the right hand along
                // the weapon's forward axis, for a two-handed grip.
                localPosL = boardR - rightSocket * Vector3.forward * 0.15f;
            }
            PlaceVmArm(vmArm, boardR, VmShoulderR);
            // Socket rotations are local to the viewmodel root, so the root's world rotation is
            // applied first.
            vmSocket.rotation = vmRoot.rotation * rightSocket;
            if (vmArmL != null)
            {
                PlaceVmArm(vmArmL, localPosL, VmShoulderL);
                if (vmSocketL != null) vmSocketL.rotation = vmRoot.rotation * leftSocket;
            }
        }
        /// <summary>
        /// vmLitR and vmLitC are parallel lists. Index i holds a renderer and the color its shared
        /// material had at collection time, which stays the base for all later tinting.
        /// </summary>
        void CollectVmLit()
        {
            vmLitR.Clear();
            vmLitC.Clear();
            Material unlit = VoxelFactory.UnlitBase;
            Shader us = unlit != null ? unlit.shader : null;
            MeshRenderer[] rs = vmRoot.GetComponentsInChildren<MeshRenderer>(true);
            for (int i = 0; i < rs.Length; i++)
            {
                Material mt = rs[i].sharedMaterial;
                // Skips materials using the unlit shader and materials without the color property,
                // since only lit viewmodel parts are tinted.
                if (mt == null || mt.shader == us || !mt.HasProperty(VmColorId)) continue;
                vmLitR.Add(rs[i]);
                vmLitC.Add(mt.color);
            }
            // Impossible sentinel values make the next change check in UpdateVmLight fail, forcing
            // a fresh tint onto the newly collected renderers.
            vmTintApplied = new Color(-1f, 0f, 0f, 0f);
            vmSatApplied = -1f;
        }
        void UpdateVmLight(float dt)
        {
            if (vmLitR.Count == 0 || cam == null) return;
            float tgt = 1f;
            Light sun = RenderSettings.sun;
            if (sun != null && sun.isActiveAndEnabled && world != null)
            {
                Vector3 toSun = -sun.transform.forward;
                // The sun must be above the horizon. A ray of up to 48 units toward it that hits
                // something counts as shadow, and the shade becomes 1 - 0.6 * shadowStrength, so a
                // strength of 1 gives 0.4.
                if (toSun.y > 0.03f && world.RayDist(cam.transform.position, toSun, 48f) < 47.5f)
                    tgt = 1f - 0.6f * sun.shadowStrength;
            }
            // Smoothed toward the target so entering shade fades over a few tenths of a second
            // instead of popping.
            vmShade = Mathf.Lerp(vmShade, tgt, 1f - Mathf.Exp(-dt * 6f));
            Color tint = new Color(vmShade, vmShade, vmShade, 1f);
            Background bg = Background.I;
            // Blends toward a blue tint by the underwater amount, full at 1.
            if (bg != null && bg.underwater > 0.01f) tint *= Color.Lerp(Color.white, new Color(0.55f, 0.78f, 0.95f, 1f), Mathf.Clamp01(bg.underwater));
            // Saturation gain ranges from 1 (no grading) to 1.22 at full grade strength.
            float sat = ColorGrade.On ? 1f + 0.22f * Mathf.Clamp01(ColorGrade.Strength) : 1f;
            // Changes under 0.01 in every channel and in saturation are ignored, so property
            // blocks are only rewritten when the look actually changes.
            if (Mathf.Abs(tint.r - vmTintApplied.r) < 0.01f && Mathf.Abs(tint.g - vmTintApplied.g) < 0.01f
                && Mathf.Abs(tint.b - vmTintApplied.b) < 0.01f && Mathf.Abs(sat - vmSatApplied) < 0.01f) return;
            vmTintApplied = tint;
            vmSatApplied = sat;
            if (vmMpb == null) vmMpb = new MaterialPropertyBlock();
            for (int i = 0; i < vmLitR.Count; i++)
            {
                Renderer r = vmLitR[i];
                if (r == null) continue;
                Color c = vmLitC[i];
                float lum = c.grayscale;
                // Unclamped lerp from gray past the original color. A sat of 1.22 pushes each
                // channel 22% further from the pixel's luminance.
                c = Color.LerpUnclamped(new Color(lum, lum, lum, c.a), c, sat); // ganho de croma cinza-cêntrico
                // Tint is applied after saturation, and each channel is clamped back into 0..1.
                c = new Color(Mathf.Clamp01(c.r * tint.r), Mathf.Clamp01(c.g * tint.g), Mathf.Clamp01(c.b * tint.b), c.a);
                vmMpb.SetColor(VmColorId, c);
                // Both color ids get the same value, so materials reading either one receive the
                // tint.
                vmMpb.SetColor(VmBaseColorId, c);
                r.SetPropertyBlock(vmMpb);
            }
        }
        /// <summary>
        /// Returns the nearest hit among five parallel rays: the center ray plus four offset 0.32
        /// sideways and up or down around dir. The result is at most len + 0.4, so a clear path
        /// returns that cap.
        /// </summary>
        float CamFree(Vector3 focus, Vector3 dir, float len)
        {
            Vector3 rx = Vector3.Cross(Vector3.up, dir);
            // When dir is vertical its cross with up is near zero, so a fixed side axis is used
            // instead.
            if (rx.sqrMagnitude < 0.001f) rx = Vector3.right;
            rx.Normalize();
            Vector3 ry = Vector3.Cross(dir, rx).normalized;
            float max = len + 0.4f;
            float Probe(Vector3 s)
            {
                byte b = world.Get(Mathf.FloorToInt(s.x), Mathf.FloorToInt(s.y), Mathf.FloorToInt(s.z));
                // An offset ray that starts inside a solid, non-leaf block reports the cap, so it
                // is ignored instead of forcing distance 0. Leaves count as open.
                if (VoxelBlocks.IsSolid(b) && !VoxelBlocks.IsLeaves(b)) return max;
                return world.RayDist(s, dir, max);
            }
            return Mathf.Min(Mathf.Min(Mathf.Min(Mathf.Min(world.RayDist(focus, dir, max),
                Probe(focus + rx * 0.32f)), Probe(focus - rx * 0.32f)),
                Probe(focus + ry * 0.32f)), Probe(focus - ry * 0.32f));
        }
        void OnGUI()
        {
            // Menu, loading, online and joining states draw only their own screen and return
            // before any in-game UI.
            if (!running) return;
            Gui.Begin();
            if (cam == null) cam = Camera.main;
            switch (st)
            {
                case St.Menu: DrawMenu(); return;
                case St.Loading: DrawLoading(); return;
                case St.Online: DrawOnlineMenu(); return;
                case St.Joining: DrawJoining(); return;
            }
            if (cam != null) Hud.DrawPopups(cam);
            // The tree screen replaces the HUD. Pause can still overlay it.
            if (showTree) { DrawTreeUi(); if (paused) DrawPause(); return; }
            DrawHud();
            DrawOnlineHud();
            if (showInv) DrawInventoryPanel();
            if (paused) DrawPause();
            if (st == St.Dead)
            {
                // Countdown rounds up and never shows below 0.
                Gui.Text(new Rect(0, Gui.H * 0.4f, Gui.W, NetShareDist), "Você caiu... voltando em " + Mathf.CeilToInt(Mathf.Max(0f, deadT)), 30, new Color(1f, 0.5f, 0.5f), TextAnchor.MiddleCenter, 2);
            }
        }
        void DrawMenu()
        {
            // The world list is cached and rebuilt on the next frame after anything sets it to
            // null.
            if (worldList == null) worldList = ListWorlds();
            // Menu controls are disabled while the delete dialog is open or a network action runs.
            // Every exit path restores GUI.enabled.
            GUI.enabled = !delOpen && !netBusy;
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.6f));
            Gui.OrnateTitle(Gui.W * 0.5f, 92f, "Bravanix", MapN, 260f, 1f);
            Gui.Text(new Rect(0, 140, Gui.W, 28), "SURVIVAL  ·  mundo infinito de blocos com o combate do Draziland  ·  teste", 17, new Color(1f, 0.92f, MapYU, MapYU), TextAnchor.MiddleCenter);
            Rect listR = new Rect(Gui.W * 0.5f - 620f, 200f, 560, 560);
            Gui.GlassPanel(listR, AirSeconds);
            Gui.Text(new Rect(listR.x + 24f, listR.y + 18, 400f, 30f), "MEUS MUNDOS", 22, Color.white, TextAnchor.MiddleLeft);
            Rect viewR = new Rect(listR.x + WFade, listR.y + NetShareDist, listR.width - 32f, listR.height - 80f);
            // Each row takes 76 pixels, and the scroll content is never shorter than the view.
            listScroll = GUI.BeginScrollView(viewR, listScroll, new Rect(0, 0, viewR.width - 18f, Mathf.Max(viewR.height, worldList.Count * 76f)));
            for (int i = 0; i < worldList.Count; i++)
            {
                WorldInfo info = worldList[i];
                Rect rr = new Rect(0f, i * 76f, viewR.width - AirSeconds, 68f);
                // Inside the scroll view the mouse position is in content coordinates, matching
                // rr.
                bool over = rr.Contains(Event.current.mousePosition);
                Gui.RoundRect(rr, new Color(1, 1, 1, over ? 0.14f : 0.06f), 12f);
                Gui.TextFit(new Rect(rr.x + 18f, rr.y + 8f, rr.width - 236f, 28), info.name, 20, Color.white, TextAnchor.MiddleLeft);
                Gui.TextFit(new Rect(rr.x + 18f, rr.y + 36f, rr.width - 236f, AirSeconds), "semente " + info.seed +
                    "  ·  " + VoxelGen.StyleName(info.seed, info.version) + "  ·  " + info.when.ToString("dd/MM HH:mm"), 14, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                Rect xr = new Rect(rr.xMax - 206f, rr.y + 12f, 48f, 44f);
                bool overX = xr.Contains(Event.current.mousePosition) && GUI.enabled;
                Gui.RoundRect(xr, overX ? new Color(0.85f, 0.25f, 0.22f, 0.55f) : new Color(1, 1, 1, 0.08f), 10f);
                TrashIcon(new Rect(xr.x + 12f, xr.y + 10f, 24f, 24f), overX ? Color.white : new Color(1f, 0.7f, 0.66f, 0.9f));
                // Invisible button over the trash icon captures the click.
                if (GUI.Button(xr, GUIContent.none, GUIStyle.none)) AskDelete(info);
                if (Gui.MenuButton(new Rect(rr.xMax - 150f, rr.y + 12f, 136f, 44f), "JOGAR", null, 4, 18))
                {
                    weaponId = pickWeapon;
                    // Loads an existing world and returns at once, skipping the rest of this
                    // frame's menu.
                    StartWorld(info.name, info.seed, true);
                    return;
                }
            }
            if (worldList.Count == 0) Gui.Text(new Rect(0, 20f, viewR.width - AirSeconds, 26f), "Nenhum mundo ainda. Crie o primeiro ao lado!", 16, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            GUI.EndScrollView();
            Rect newR = new Rect(Gui.W * 0.5f + NetShareDist, 200f, 560f, 560f);
            Gui.GlassPanel(newR, AirSeconds);
            Gui.Text(new Rect(newR.x + 24f, newR.y + 18, 400f, 30f), "NOVO MUNDO", 22, Color.white, TextAnchor.MiddleLeft);
            Gui.Text(new Rect(newR.x + 24f, newR.y + 64f, 200f, 24f), "Nome", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            newName = Gui.Field(new Rect(newR.x + 24f, newR.y + 90f, newR.width - 48f, 46f), newName, HandLayer, false, "arivName");
            Gui.Text(new Rect(newR.x + 24f, newR.y + 146f, 300f, 24f), "Semente (cada número é um mundo diferente)", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            newSeed = Gui.Field(new Rect(newR.x + 24f, newR.y + 172f, newR.width - 160f, 46f), newSeed, 12, false, "arivSeed");
            // Random.Next excludes its upper bound, so the seed is a six-digit number from 100000
            // to 999998.
            if (Gui.Button(new Rect(newR.xMax - 128f, newR.y + 172f, 104f, 46f), "Sortear", Gui.PanelLight, 16)) newSeed = rng.Next(100000, 999999).ToString();
            int prevSeed;
            // Non-numeric seeds are hashed the same way as at creation, so the previewed world
            // type matches the world that gets created.
            if (!int.TryParse(newSeed, out prevSeed)) prevSeed = newSeed.GetHashCode();
            Gui.TextFit(new Rect(newR.x + 24f, newR.y + 220f, newR.width - 48f, 14f), "Tipo de mundo: " + VoxelGen.StyleName(prevSeed, 2),
                12, new Color(0.6f, 1f, 0.8f, 0.85f), TextAnchor.MiddleRight, 0);
            Gui.Text(new Rect(newR.x + 24f, newR.y + 232f, 300f, 24f), "Arma inicial", 15, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            int[] picks = ArivItems.StarterWeapons;
            // An invalid stored pick falls back to the first starter weapon.
            if (Array.IndexOf(picks, pickWeapon) < 0) pickWeapon = picks[0];
            int hover = -1;
            for (int i = 0; i < picks.Length; i++)
            {
                int id = picks[i];
                Rect r = new Rect(newR.x + 24f + i * 102f, newR.y + 262f, 92f, 92f);
                bool sel = id == pickWeapon;
                Gui.RoundRect(r, sel ? new Color(1f, 0.85f, 0.5f, 0.25f) : new Color(1, 1, 1, r.Contains(Event.current.mousePosition) ? 0.12f : 0.06f), 12f);
                if (sel) Gui.RoundFrame(r, new Color(1f, 0.85f, 0.5f, 0.9f), 2f, 12f);
                Texture2D ic = ItemIcons.WeaponTypeIcon(id);
                if (ic != null) GUI.DrawTexture(new Rect(r.x + 14f, r.y + 8f, 64f, 64f), ic, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(r.x + 2f, r.yMax - AirSeconds, r.width - 4f, 18f), WeaponRegistry.Names[id], 12, sel ? Color.white : new Color(1, 1, 1, MapYU), TextAnchor.MiddleCenter);
                if (r.Contains(Event.current.mousePosition)) hover = id;
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) pickWeapon = id;
            }
            // The caption shows the hovered weapon, or the selected one when nothing is hovered.
            int shown = hover >= 0 ? hover : pickWeapon;
            Gui.Text(new Rect(newR.x, newR.y + 366f, newR.width, AirSeconds), WeaponRegistry.Names[shown] + "  ·  " + WeaponRegistry.ClassName(shown), 15, Color.white, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(newR.x, newR.y + 392f, newR.width, 20f), "as outras armas você cria no inventário (I)", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            if (Gui.MenuButton(new Rect(newR.x + 24f, newR.yMax - 90f, newR.width - 48f, 64f), "CRIAR E JOGAR", null, 4, 22))
            {
                int seed;
                if (!int.TryParse(newSeed, out seed)) seed = newSeed.GetHashCode();
                string nm = string.IsNullOrWhiteSpace(newName) ? "Meu Mundo" : newName.Trim();
                string baseNm = nm;
                // Name clashes get a numbered suffix. If "Meu Mundo" and "Meu Mundo 2" exist, the
                // new world is "Meu Mundo 3".
                int n2 = 2; while (worldList.Exists(w => w.name == nm)) nm = baseNm + " " + n2++;
                weaponId = pickWeapon;
                StartWorld(nm, seed, false);
                // Saved immediately, and the list is cleared so it reloads with the new world.
                SaveWorld();
                worldList = null;
                return;
            }
            // personagem + jogar online
            Rect charR = new Rect(Gui.W * 0.5f - 620f, 780f, 560f, 64f);
            Gui.GlassPanel(charR, AirSeconds);
            Gui.Text(new Rect(charR.x + 24f, charR.y + 8f, 300f, 24f), "PERSONAGEM", 15, Gui.GlassSub, TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(charR.x + 24f, charR.y + 30f, 300f, 26f), HasCharacter ? LoadName() : "ainda não criado", 18, Color.white, TextAnchor.MiddleLeft);
            if (Gui.MenuButton(new Rect(charR.xMax - 230f, charR.y + 10f, 210f, 44f), HasCharacter ? "CUSTOMIZAR" : "CRIAR PERSONAGEM", null, 2, 16)) { OpenCustomize(); return; }
            if (Gui.MenuButton(new Rect(Gui.W * 0.5f + NetShareDist, 780f, 560f, 64f), "JOGAR ONLINE", null, 2, 20)) { OpenOnline(); return; }
            Gui.Text(new Rect(0, Gui.H - 130, Gui.W, 24), "WASD anda  •  mouse gira a câmera  •  1 arma: clique ataca, Q E R habilidades  •  2-9 ferramentas e blocos  •  I inventário  •  K árvore  •  V primeira pessoa  •  Alt solta o cursor  •  Esc pausa", 15, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter);
            // GUI.enabled is restored before leaving so later GUI is not drawn disabled.
            if (Gui.Button(new Rect(Gui.W * 0.5f - 140f, Gui.H - 96, 280f, 56f), "VOLTAR", Gui.PanelLight, 22)) { worldList = null; GUI.enabled = true; Exit(); return; }
            GUI.enabled = true;
            if (!string.IsNullOrEmpty(netStatus)) Gui.TextFit(new Rect(Gui.W * 0.5f - 620f, 852f, 1240f, 24f), netStatus, 15, new Color(1f, MapYU, 0.55f), TextAnchor.MiddleCenter);
            // Drawn last, after GUI.enabled is restored, so the dialog sits on top and stays
            // clickable.
            DrawDeleteModal();
        }
        void DrawLoading()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.02f, 0.03f, 0.05f, 0.85f));
            Gui.OrnateTitle(Gui.W * 0.5f, Gui.H * 0.42f, worldName, 44, 200f, 1f);
            // Unscaled time keeps the dots moving even when the time scale is 0.
            float t = Time.unscaledTime;
            for (int i = 0; i < 3; i++)
            {
                // Each dot lags the previous by 0.8 radians, giving a travelling pulse with alpha
                // between 0.35 and 1.
                float a = 0.35f + 0.65f * Mathf.Max(0f, Mathf.Sin(t * 5f - i * 0.8f));
                Gui.RoundRect(new Rect(Gui.W * 0.5f - 30f + i * 22f, Gui.H * 0.5f, 12f, 12f), new Color(0.6f, 1f, 0.8f, a), 6f);
            }
            Gui.Text(new Rect(0, Gui.H * 0.5f + 30f, Gui.W, 26), "gerando o mundo...", 17, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter);
        }

    }
}
