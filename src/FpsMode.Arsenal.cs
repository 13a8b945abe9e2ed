/*
 * Builds and drives the first-person weapon view and the Dragon Bastion map. EnsureHandCam creates
 * a hand camera that draws only HandLayer on top of the world. BuildViewmodel assembles the gun,
 * both arms, the muzzle flash, the muzzle light and the throw arm under that camera's pivot. The
 * Vm* trigger methods only set timers and recoil values, which pose code such as GreatswordPose
 * advances each frame; a timer of -1 means idle. OnMyWeaponChanged and ClearViewmodel invalidate
 * or destroy what was built. Static builders make the bolt, rocket and grenade meshes, and
 * BuildBastion lays out the map's geometry, spawns, pickups and weapon pads.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // Fronte Arcano: a arma em mãos (câmera da mão, montagem e gatilhos das animações),
    // as malhas dos projéteis e o quinto mapa, o Bastião do Dragão.
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>Jogo 2 (Corrida Armada): a escada de armas do Arsenal.</summary>
        const int Arsenal = 2;
        /// <summary>Degrau corpo a corpo da escada: a adaga.</summary>
        const int W_Melee = W_Adaga;

        sealed partial class MessageRegistrar
        {
            internal CustomMessagingManager cmm;
            internal FpsMode owner;
        }

        /// <summary>
        /// Walks the whole hierarchy recursively. Newly created objects start on the default layer,
        /// so without this the hand camera, whose culling mask holds only HandLayer, would not draw
        /// them.
        /// </summary>
        static void SetLayerDeep(Transform t, int layer)
        {
            if (t == null) return;
            t.gameObject.layer = layer;
            for (int i = 0; i < t.childCount; i++) SetLayerDeep(t.GetChild(i), layer);
        }

        // ===================================================================== câmera da mão

        void EnsureHandCam()
        {
            // The hand camera copies its HDR setting and draw order from cam, so nothing is
            // created until cam exists.
            if (cam == null) return;
            if (handCam == null)
            {
                var go = new GameObject("CameraDaMao");
                if (root != null) go.transform.SetParent(root, false);
                handCam = go.AddComponent<Camera>();
                // só limpa a profundidade: a arma fica por cima do mundo e nunca entra na parede
                handCam.clearFlags = CameraClearFlags.Depth;
                // Culls everything except HandLayer, so this camera draws only the viewmodel.
                handCam.cullingMask = 1 << HandLayer;
                // A 2 cm near plane and a 6 m far plane are enough for an object held at arm's
                // length.
                handCam.nearClipPlane = 0.02f;
                handCam.farClipPlane = 6f;
                handCam.useOcclusionCulling = false;
                handCam.fieldOfView = 66f;
                // Created disabled, so it renders nothing until something enables it.
                handCam.enabled = false;
            }
            // These two are refreshed on every call, not only at creation, so changes to the main
            // camera are picked up. Depth one above cam makes the hand camera render after the
            // world.
            handCam.allowHDR = cam.allowHDR;
            handCam.depth = cam.depth + 1;
            // The viewmodel hierarchy hangs under the hand camera and moves with it. vmPivot is
            // the attach point that BuildViewmodel fills.
            if (vmRoot == null)
            {
                vmRoot = new GameObject("ArmaEmMaos").transform;
                vmRoot.SetParent(handCam.transform, false);
                vmPivot = VoxelFactory.Pivot(vmRoot, Vector3.zero, "Pivo");
                // -1 means no weapon has been built under the pivot yet.
                vmBuiltFor = -1;
                vmRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Destroying the hand camera also destroys vmRoot and everything under it, including the
        /// muzzle light, because they are its children. Nulling the fields afterwards lets
        /// EnsureHandCam recreate them on its next call.
        /// </summary>
        void ClearViewmodel()
        {
            ClearVmFx();
            if (handCam != null) Destroy(handCam.gameObject);
            handCam = null;
            vmRoot = vmPivot = vmGun = vmArmR = vmArmL = vmThrowArm = vmFlash = null;
            vmLight = null;
            vp = null;
            vmBuiltFor = -1;
            // -1 puts every animation timer back to idle.
            vmPumpT = vmDrawT = vmMeleeT = vmThrowT = -1f;
            vmReloadPrev = -1f;
        }

        /// <summary>Troca de arma (ou nova vida): a mão é remontada no próximo quadro e as animações param.</summary>
        void OnMyWeaponChanged(bool spawned)
        {
            // Setting vmBuiltFor to -1 invalidates the built model. Clearing the pump, draw and
            // melee timers stops animations that belonged to the previous weapon.
            vmBuiltFor = -1;
            vmPumpT = vmDrawT = vmMeleeT = -1f;
            vmReloadPrev = -1f;
            vmShellAnim = 0f;
            vmBlockK = 0f;
            // A plain weapon swap keeps a throw in progress and the recoil values. Only a new life
            // clears those as well.
            if (spawned) { vmThrowT = -1f; vmRecoil = vmRecoilV = vmKickBack = vmKickBackV = 0f; }
        }

        /// <summary>
        /// Builds the viewmodel for weapon id wid. The previous gun and throw arm are destroyed
        /// first, together with their children. The muzzle light is recreated whenever its parent
        /// is not the new muzzle.
        /// </summary>
        void BuildViewmodel(int wid)
        {
            // Needs EnsureHandCam to have created the pivot beforehand.
            if (vmPivot == null) return;
            if (vmGun != null) Destroy(vmGun.gameObject);
            if (vmThrowArm != null) Destroy(vmThrowArm.gameObject);
            WDef w = W(wid);
            Color skin = H("e0b393"), glove = H("2e2a30");
            // The sleeve is the soldier's color blended 45% toward a dark grey. With no local
            // soldier, a fixed grey is used.
            Color sleeve = me != null ? Color.Lerp(SoldierColor(me), H("2a2c36"), 0.45f) : H("3a4050");

            vmGun = VoxelFactory.Pivot(vmPivot, Vector3.zero, "Arma");
            // The gun root is scaled by VmScale, and the arms and flash built under it inherit
            // that scale.
            vmGun.localScale = Vector3.one * VmScale;
            // vp holds the named pieces of the weapon mesh (magazine, slide, extra, grips, muzzle)
            // that the animations move.
            vp = BuildWeaponMesh(vmGun, wid, true, null);
            // Rest positions of the moving pieces are stored so animations can offset them and put
            // them back. A missing piece gives zero.
            vmMagHome = vp.mag != null ? vp.mag.localPosition : Vector3.zero;
            vmSlideHome = vp.slide != null ? vp.slide.localPosition : Vector3.zero;
            vmExtraHome = vp.extra != null ? vp.extra.localPosition : Vector3.zero;

            // braço direito na empunhadura; o esquerdo segura o apoio da arma
            var r = new WorldGen.MB();
            FBoxR(r, new Vector3(0.04f, -0.16f, -0.16f), new Vector3(0.075f, 0.075f, 0.34f), Quaternion.Euler(-28f, 0f, 0f), sleeve);
            FBox(r, new Vector3(0f, -0.045f, -0.01f), new Vector3(0.06f, 0.07f, 0.08f), glove);
            vmArmR = MakePart(vmGun, "BracoDir", Vector3.zero, r, false);
            var l = new WorldGen.MB();
            // The left hand goes on the mesh's left grip point, or 0.3 forward and 0.02 up when
            // the mesh defines none.
            Vector3 gl = vp.gripL != null ? vp.gripL.localPosition : new Vector3(0f, 0.02f, 0.3f);
            FBox(l, gl + new Vector3(0f, -0.03f, 0f), new Vector3(0.06f, 0.05f, 0.08f), glove);
            FBoxR(l, gl + new Vector3(-0.09f, -0.12f, -0.14f), new Vector3(0.07f, 0.07f, 0.3f), Quaternion.Euler(-30f, 30f, 0f), sleeve);
            FBox(l, gl + new Vector3(-0.02f, -0.06f, -0.05f), new Vector3(0.05f, 0.04f, 0.03f), skin);
            vmArmL = MakePart(vmGun, "BracoEsq", gl, l, false);
            // The left arm's rest position and rotation are kept so that animations can return it
            // to rest.
            vmArmLHome = vmArmL.localPosition;
            vmArmLRotHome = vmArmL.localRotation;

            // clarão na boca do cano e luz curta
            Transform muz = vp.muzzle != null ? vp.muzzle : vmGun;
            var f = new WorldGen.MB();
            // The flash is a glowing square plus a bar turned 45 degrees. Both use the weapon's
            // glow color, the square lightened halfway toward white.
            FBox(f, Vector3.zero, new Vector3(0.09f, 0.09f, 0.02f), Color.Lerp(w.glow, Color.white, 0.5f), true);
            FBoxR(f, Vector3.zero, new Vector3(0.14f, 0.03f, 0.02f), Quaternion.Euler(0f, 0f, 45f), w.glow, true);
            vmFlash = MakePart(muz, "Clarao", Vector3.zero, f, false);
            // Starts hidden with its timer at zero. VmFire sets the timer to 0.05 s and picks a
            // new size and spin for each shot.
            vmFlash.gameObject.SetActive(false);
            vmFlashT = 0f;
            // A new point light with a 4 m range is made only when none exists or the current one
            // is not parented to this muzzle.
            if (vmLight == null || vmLight.transform.parent != muz)
            {
                var lg = new GameObject("LuzDoCano");
                lg.transform.SetParent(muz, false);
                vmLight = lg.AddComponent<Light>();
                vmLight.type = LightType.Point;
                vmLight.range = 4f;
                vmLight.enabled = false;
            }
            // The color is refreshed on every build, so a reused light still matches the new
            // weapon.
            vmLight.color = w.glow;

            // braço do arremesso, com o orbe da granada escolhida
            vmThrowArm = VoxelFactory.Pivot(vmRoot, new Vector3(-0.16f, -0.35f, 0.2f), "BracoArremesso");
            var ta = new WorldGen.MB();
            FBoxR(ta, new Vector3(0f, -0.1f, -0.12f), new Vector3(0.075f, 0.075f, 0.3f), Quaternion.Euler(-20f, 0f, 0f), sleeve);
            FBox(ta, Vector3.zero, new Vector3(0.065f, 0.06f, 0.07f), glove);
            MakePart(vmThrowArm, "Braco", Vector3.zero, ta, false);
            // The child is named Orbe so that VmThrow can find it and swap the grenade mesh.
            var orb = VoxelFactory.Pivot(vmThrowArm, new Vector3(0f, 0.05f, 0.04f), "Orbe");
            BuildGrenadeMesh(orb, me != null ? me.grenSel : 0, true);
            vmThrowArm.gameObject.SetActive(false);

            // The layer is set last, after every part exists, so the hand camera draws all of
            // them.
            SetLayerDeep(vmRoot, HandLayer);
            // Storing wid marks the viewmodel as built for this weapon.
            vmBuiltFor = wid;
            vmPumpT = vmDrawT = -1f;
        }

        // ===================================================================== gatilhos

        void VmFire(WDef w)
        {
            // adsK is the aiming blend from 0 to 1. At full aim the upward recoil is cut by 40%,
            // so a kick of 1 adds 1 when firing from the hip and 0.6 when fully aimed.
            float ads = me != null ? me.adsK : 0f;
            vmRecoil += w.kick * (1f - ads * 0.4f);
            // The backward kick is half the weapon's kick, whatever the aim.
            vmKickBack += w.kick * 0.5f;
            // Yaw and roll jitter are random within ±6·recoilYaw and ±4·recoilPitch, added on top
            // of any leftover kick.
            vmKickYaw += Random.Range(-1f, 1f) * w.recoilYaw * 6f;
            vmKickRoll += Random.Range(-1f, 1f) * w.recoilPitch * 4f;
            if (vmFlash != null)
            {
                vmFlashT = 0.05f;
                // Each shot gives the flash a random size of 0.8 to 1.3 (1.5 times more for
                // shotguns) and a random spin, so consecutive flashes look different.
                vmFlash.localScale = Vector3.one * Random.Range(0.8f, 1.3f) * (w.kind == WKind.Shotgun ? 1.5f : 1f);
                vmFlash.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
            }
            // Chain weapons get a dimmer light pulse, 1.5 instead of 3.
            if (vmLight != null) { vmLight.enabled = true; vmLight.intensity = w.kind == WKind.Chain ? 1.5f : 3f; }
            // besta e arco puxam o ferrolho/corda depois de cada tiro; a escopeta de cartucho bombeia
            if (w.kind == WKind.Bolt || w.kind == WKind.Sniper) vmDrawT = 0f;
            else if (w.shellLoad) vmPumpT = 0f;
            VmFireFx(w);
        }

        /// <summary>
        /// Starting a reload clears the previous reload progress, stops any pump or draw in
        /// progress, and starts the shell animation at 1.
        /// </summary>
        void VmReload()
        {
            vmReloadPrev = -1f;
            vmPumpT = vmDrawT = -1f;
            vmShellAnim = 1f;
        }

        /// <summary>
        /// Starts the shell-insert animation at 1 without touching the other timers.
        /// </summary>
        void VmShell() { vmShellAnim = 1f; }

        void VmPump() { vmPumpT = 0f; }

        /// <summary>
        /// The throw timer starts even when the orb mesh cannot be swapped.
        /// </summary>
        void VmThrow()
        {
            vmThrowT = 0f;
            if (vmThrowArm == null || me == null) return;
            Transform orb = vmThrowArm.Find("Orbe");
            if (orb == null) return;
            // Children are destroyed from the last index back. Destroy is deferred to the end of
            // the frame, so the old pieces stay next to the new ones until then.
            for (int i = orb.childCount - 1; i >= 0; i--) Destroy(orb.GetChild(i).gameObject);
            BuildGrenadeMesh(orb, me.grenSel, true);
            // The new grenade pieces are created on the default layer, so the layer has to be set
            // again.
            SetLayerDeep(orb, HandLayer);
        }

        /// <summary>
        /// Starts a regular or quick melee swing and clears the lunge flag, so a lunge left over
        /// from before never plays.
        /// </summary>
        void VmMelee(bool quick)
        {
            vmMeleeT = 0f;
            vmMeleeQuick = quick;
            vmLunge = false;
        }

        /// <summary>
        /// Starts a greatsword attack. lunge selects the thrust; otherwise GreatswordPose plays the
        /// diagonal slash.
        /// </summary>
        void VmGreat(bool lunge)
        {
            vmMeleeT = 0f;
            vmMeleeQuick = false;
            vmLunge = lunge;
        }

        /// <summary>Espadão: guarda alta em repouso, bloqueio com a mira, golpe em diagonal ou estocada.</summary>
        void GreatswordPose(WDef w, ref Vector3 pos, ref Quaternion rot, float dt)
        {
            // Needs me to be set. The block weight moves at 8 per second toward 1 while aiming
            // with no swing in progress, so a full block takes 0.125 s to raise or lower.
            vmBlockK = Mathf.MoveTowards(vmBlockK, me.ads && vmMeleeT < 0f ? 1f : 0f, dt * 8f);
            // repouso: lâmina de pé, apoiada no ombro
            rot *= Quaternion.Euler(-55f, -8f, 24f);
            pos += new Vector3(0.02f, -0.02f, -0.04f);
            // bloqueio: lâmina deitada na frente do rosto
            pos += new Vector3(-0.12f, 0.1f, 0.04f) * vmBlockK;
            rot *= Quaternion.Euler(20f * vmBlockK, 0f, 70f * vmBlockK);
            // With no swing running (-1), the pose ends here at rest or in the block.
            if (vmMeleeT < 0f) return;
            vmMeleeT += dt;
            // A lunge lasts 0.7 s. A slash lasts the weapon's interval, but never less than 0.3 s.
            float dur = vmLunge ? 0.7f : Mathf.Max(0.3f, w.interval);
            float mt = Mathf.Clamp01(vmMeleeT / dur);
            // The swing rises over the first 30% of its time and returns over the last 70%. For
            // example, with dur 0.5 and vmMeleeT 0.15, mt is 0.3 and k reaches its peak of 1; at
            // vmMeleeT 0.325, mt is 0.65 and k is 1 - Ease(0.5).
            float k = mt < 0.3f ? Ease(mt / 0.3f) : 1f - Ease((mt - 0.3f) / 0.7f);
            if (vmLunge)
            {
                pos += new Vector3(-0.06f, 0.02f, 0.26f) * k;
                rot *= Quaternion.Euler(-35f * k, 0f, -20f * k);
            }
            else
            {
                // diagonal de cima para baixo, da direita para a esquerda
                pos += new Vector3(-0.22f * k, 0.06f - 0.14f * k, 0.08f * k);
                rot *= Quaternion.Euler(70f * k, -55f * k, -40f * k);
            }
            // Once the swing is complete, the timer returns to -1, which also lets the block rise
            // again.
            if (vmMeleeT >= dur) vmMeleeT = -1f;
        }

        // ===================================================================== projéteis

        static void BuildBoltMesh(Transform t)
        {
            // The bolt points along +z: a shaft, a turned tip at the front, a glowing band just
            // behind the tip, and three fletchings 120 degrees apart at the tail.
            var mb = new WorldGen.MB();
            Color wood = H("6b4428"), tip = H("cfd8e8"), glow = H("7af0ff");
            FBox(mb, new Vector3(0f, 0f, -0.05f), new Vector3(0.035f, 0.035f, 0.6f), wood);
            FBoxR(mb, new Vector3(0f, 0f, 0.27f), new Vector3(0.06f, 0.06f, 0.06f), Quaternion.Euler(45f, 0f, 45f), tip);
            FBox(mb, new Vector3(0f, 0f, 0.22f), new Vector3(0.045f, 0.045f, 0.05f), glow, true);
            for (int s = 0; s < 3; s++)
                FBoxR(mb, new Vector3(0f, 0f, -0.3f), new Vector3(0.005f, 0.09f, 0.12f), Quaternion.Euler(0f, 0f, s * 120f), H("e8e0d0"));
            MakePart(t, "Virote", Vector3.zero, mb, false);
        }

        static void BuildRocketMesh(Transform t)
        {
            var mb = new WorldGen.MB();
            Color metal = H("4a4e5a"), brass = H("d9b45a"), glow = H("ffb070");
            // The rocket is a metal octagonal body with a brass band and a glowing turned tip at
            // the front, a glowing exhaust plate at the back, and four fins.
            Octo(mb, Vector3.zero, 0.14f, 0.5f, metal);
            Octo(mb, new Vector3(0f, 0f, 0.28f), 0.1f, 0.1f, brass);
            FBoxR(mb, new Vector3(0f, 0f, 0.35f), new Vector3(0.08f, 0.08f, 0.08f), Quaternion.Euler(45f, 0f, 45f), glow, true);
            FBox(mb, new Vector3(0f, 0f, -0.27f), new Vector3(0.1f, 0.1f, 0.04f), Color.Lerp(glow, Color.white, 0.4f), true);
            // Four fins 90 degrees apart, offset by 45 so they form an X.
            for (int s = 0; s < 4; s++)
                FBoxR(mb, new Vector3(0f, 0f, -0.2f), new Vector3(0.01f, 0.26f, 0.12f), Quaternion.Euler(0f, 0f, s * 90f + 45f), brass);
            MakePart(t, "Foguete", Vector3.zero, mb, false);
        }

        /// <summary>Granada arcana (fogo, gelo, corrupção): núcleo brilhante numa gaiola de metal. fp = na mão, menor.</summary>
        static void BuildGrenadeMesh(Transform t, int g, bool fp)
        {
            // The index is clamped, so an out-of-range selection shows the nearest grenade type.
            g = Mathf.Clamp(g, 0, GrenadeCount - 1);
            Color col = GrenadeColors[g];
            // Types 1 and 2 each get their own cage color, and every other type uses the third.
            Color metal = g == 1 ? H("aeb8c8") : g == 2 ? H("3a2c46") : H("5a3a2a");
            // The in-hand version is built at 55% size.
            float s = fp ? 0.55f : 1f;
            var mb = new WorldGen.MB();
            FBoxR(mb, Vector3.zero, Vector3.one * 0.11f * s, Quaternion.Euler(45f, 0f, 45f), col, true);
            FBox(mb, Vector3.zero, Vector3.one * 0.06f * s, Color.Lerp(col, Color.white, 0.6f), true);
            RingZ(mb, Vector3.zero, 0.1f * s, 0.015f * s, 0f, metal);
            FBoxR(mb, Vector3.zero, new Vector3(0.02f, 0.22f, 0.02f) * s, Quaternion.Euler(0f, 0f, 45f), metal);
            FBoxR(mb, Vector3.zero, new Vector3(0.02f, 0.22f, 0.02f) * s, Quaternion.Euler(0f, 0f, -45f), metal);
            FBox(mb, new Vector3(0f, 0.11f, 0f) * s, new Vector3(0.05f, 0.04f, 0.05f) * s, metal);
            MakePart(t, "Granada", Vector3.zero, mb, !fp);
        }

        // ===================================================================== Bastião do Dragão

        /// <summary>
        /// Fortaleza de pedra escura sobre o vale: pátio com a estátua do dragão no meio, um portão
        /// de cada time, muralhas com passarela (escadas nos cantos) e braseiros. Escala 1:1.
        /// </summary>
        void BuildBastion()
        {
            // The map theme (fog and tint colors, tod 0.74, fog from 45 to 180) is set before any
            // geometry is built.
            theme = new MapTheme { fog = H("3a2a2a"), tint = H("ff9a5a"), tod = 0.74f, fogStart = 45f, fogEnd = 180f };
            killY = -8f;
            // Bounds span 80 on x and z, from 3 below the courtyard floor to 12 above it.
            Bounds(V(-40f, -3f, -40f), V(40f, 12f, 40f));

            Color stone = H("5a5450"), stoneD = H("3e3a38"), stoneL = H("7a726a");
            Color wood = H("5a3e2a"), iron = H("2e2c30"), ember = H("ff7a2a"), gold = H("e0b850");

            // vale e pátio
            VB(V(0f, -3.2f, 0f), V(200f, 0.4f, 200f), H("2a2422"), false);
            SBox(V(-36f, -2f, -36f), V(36f, 0f, 36f), stone);
            // 17 × 17 floor tiles, 4 apart, covering -32..32. Tiles alternate between two stones
            // by the parity of x + z, each passed through Jit at 0.05.
            for (int x = -8; x < 9; x++)
                for (int z = -8; z < 9; z++)
                    VB(V(x * 4f, 0.01f, z * 4f), V(3.9f, 0.02f, 3.9f), Jit(((x + z) & 1) == 0 ? stone : stoneL, 0.05f), false);

            // muralhas com passarela e ameias
            const float R = 34f, wallH = 6f;
            // Each side is the +z wall turned by side·90 degrees. c is the wall's center, 34 out
            // from the middle, and along runs parallel to the wall. Sides 0 and 2 face ±z and
            // carry the gates.
            for (int side = 0; side < 4; side++)
            {
                Quaternion q = Quaternion.Euler(0f, side * 90f, 0f);
                Vector3 c = q * V(0f, 0f, R);
                Vector3 along = q * Vector3.right;
                bool gateSide = side == 0 || side == 2;
                // Each wall is built as two halves, k = -1 and k = +1, on either side of its
                // center.
                for (int k = -1; k <= 1; k += 2)
                {
                    // nos lados dos times a muralha se abre no portão (vão de 8 m)
                    float from = gateSide ? 4f : 0f;
                    // On a gate side, from is 4, so a half spans 4..34 along the wall, with its
                    // center at ±19 and a length of 32 (30 plus 2 to close the corner). On a plain
                    // side, from is 0, which gives a center of ±17 and a length of 36, so the two
                    // halves meet in the middle.
                    Vector3 mid = c + along * (k * (from + R) * 0.5f);
                    float len = R - from + 2f;
                    // Even sides run along x and odd sides along z, so the box dimensions swap.
                    Vector3 size = side % 2 == 0 ? V(len, wallH, 2f) : V(2f, wallH, len);
                    SB(mid + Vector3.up * (wallH * 0.5f), size, stoneD, false);
                    // Merlons every 2 from just past the gap out to the corner. Each sits 0.7
                    // outward from the wall's center line and 0.4 above its top.
                    for (float a = from + 1f; a < R; a += 2f)
                        VB(c + along * (k * a) + Vector3.up * (wallH + 0.4f) + q * V(0f, 0f, 0.7f), side % 2 == 0 ? V(1f, 0.8f, 0.5f) : V(0.5f, 0.8f, 1f), stoneL, false);
                }
                // passarela por dentro da muralha
                Vector3 walk = c - q * V(0f, 0f, 2f) + Vector3.up * (wallH - 0.25f);
                // Two wooden walkway planks sit 2 inside the wall and 0.25 below its top. Each is
                // R - 4 = 30 long and centered 19 to either side of the wall's center.
                SB(walk + along * -(R * 0.5f + 2f), side % 2 == 0 ? V(R - 4f, 0.5f, 2f) : V(2f, 0.5f, R - 4f), wood, false);
                SB(walk + along * (R * 0.5f + 2f), side % 2 == 0 ? V(R - 4f, 0.5f, 2f) : V(2f, 0.5f, R - 4f), wood, false);
                if (gateSide)
                {
                    // portão: arco de pedra, grade erguida e bandeira do time
                    int team = side == 0 ? 1 : 0;
                    // Arch block above the 8 m opening: 10 wide and 2 high, sitting on the wall
                    // top.
                    SB(c + Vector3.up * (wallH + 1f), side % 2 == 0 ? V(10f, 2f, 2.4f) : V(2.4f, 2f, 10f), stoneD, false);
                    // The raised grille hangs just below the wall top and spans the 8 m opening.
                    VB(c + Vector3.up * (wallH - 0.6f), side % 2 == 0 ? V(8f, 1.2f, 0.3f) : V(0.3f, 1.2f, 8f), iron, false);
                    // The team banner sits above the arch on the inner face, pushed 1.3 inward.
                    // Side 0, at +z, belongs to team 1; side 2, at -z, belongs to team 0.
                    VB(c + Vector3.up * (wallH + 2.6f) - q * V(0f, 0f, 1.3f), side % 2 == 0 ? V(3f, 2f, 0.1f) : V(0.1f, 2f, 3f), TeamColors[team], false);
                }
            }

            // escadas nos quatro cantos até a passarela
            for (int sx = -1; sx <= 1; sx += 2)
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    // One staircase per quadrant, at x ±26 and z ±14, heading toward ±z. It has 12
                    // steps, each rising wallH / 12 = 0.5, so the stairs end at the 6 m walkway.
                    Stairs(V(26f * sx, 0f, 14f * sz), new Vector3(0f, 0f, sz), 12, wallH / 12f, 0.8f, 2.2f, stoneL);
                    // Corner tower 5 square at ±31, 2 taller than the wall, topped by a glowing
                    // ember block and a lantern. The lantern's flag is true only on the two
                    // corners where sx + sz is 0.
                    SB(V(31f * sx, wallH * 0.5f, 31f * sz), V(5f, wallH + 2f, 5f), stoneD, false);
                    VB(V(31f * sx, wallH + 1.6f, 31f * sz), V(2f, 1.2f, 2f), ember, true);
                    Lantern(V(31f * sx, wallH + 2.6f, 31f * sz), ember, (sx + sz) == 0, 12f);
                }

            // estátua do dragão no centro: pedestal, corpo, asas e olhos em brasa
            SB(V(0f, 0.75f, 0f), V(7f, 1.5f, 7f), stoneL, false);
            VB(V(0f, 1.52f, 0f), V(7.4f, 0.1f, 7.4f), gold, false);
            SB(V(0f, 3f, 0f), V(2.4f, 3f, 4.2f), stoneD, false);
            SBR(V(0f, 5f, 2.2f), V(1.4f, 2.4f, 1.4f), Quaternion.Euler(-25f, 0f, 0f), stoneD, false);
            VB(V(0f, 6.4f, 3f), V(1.2f, 1f, 2f), stoneD, false);
            for (int s = -1; s <= 1; s += 2)
            {
                VBR(V(s * 2.6f, 5.2f, -0.4f), V(4f, 0.3f, 3f), Quaternion.Euler(0f, 0f, s * 28f), stone, false);
                VB(V(s * 0.35f, 6.6f, 3.9f), V(0.2f, 0.2f, 0.1f), ember, true);
            }
            VB(V(0f, 1.7f, -3.2f), V(0.6f, 0.4f, 3f), stoneD, false);
            // domPos and domR mark a circle of radius 3.4 on the pedestal's gold cap, at height
            // 1.52.
            domPos = V(0f, 1.52f, 0f);
            domR = 3.4f;

            // cobertura no pátio: barricadas, caixotes, carroças e braseiros
            for (int side = -1; side <= 1; side += 2)
            {
                SB(V(-9f, 0.7f, 11f * side), V(6f, 1.4f, 1f), stoneD, false);
                SB(V(9f, 0.7f, 11f * side), V(6f, 1.4f, 1f), stoneD, false);
                SB(V(0f, 0.6f, 19f * side), V(4f, 1.2f, 1f), wood, false);
                SB(V(17f * side, 0.9f, 0f), V(1.2f, 1.8f, 8f), stoneD, false);
                Crate(V(14f * side, 0f, -16f * side), 1.4f, wood, 15f);
                Crate(V(15.4f * side, 0f, -15f * side), 1.2f, wood, -20f);
                Crate(V(-20f * side, 0f, 6f * side), 1.3f, wood, 40f);
                Barrel(V(-21f * side, 0f, 8f * side), H("6a4426"));
                Barrel(V(21f * side, 0f, -22f * side), H("6a4426"));
                Column(V(-6f, 0f, 6f * side), 5f, 1.2f, stoneL, gold);
                Column(V(6f, 0f, 6f * side), 5f, 1.2f, stoneL, gold);
                SB(V(-22f * side, 0.5f, -20f * side), V(1.4f, 1f, 1.4f), iron, false);
                VB(V(-22f * side, 1.2f, -20f * side), V(1f, 0.4f, 1f), ember, true);
            }

            // spawns: cada time atrás do seu portão; livres nos cantos e nas passarelas
            for (int side = -1; side <= 1; side += 2)
            {
                int team = side > 0 ? 1 : 0;
                float yaw = side > 0 ? 180f : 0f;
                for (int k = -2; k <= 2; k++) AddSpawn(V(k * 3f, 0f, 29f * side), yaw, team);
                AddSpawn(V(-12f, 0f, 27f * side), yaw, team);
                AddSpawn(V(12f, 0f, 27f * side), yaw, team);
            }
            // Free spawns use team -1: four corners facing the center, two on the east and west
            // walkways at wall height, and two on the z axis on either side of the statue.
            AddSpawn(V(-26f, 0f, -26f), 45f, -1);
            AddSpawn(V(26f, 0f, 26f), 225f, -1);
            AddSpawn(V(26f, 0f, -26f), 315f, -1);
            AddSpawn(V(-26f, 0f, 26f), 135f, -1);
            AddSpawn(V(-32f, wallH + 0.05f, 0f), 90f, -1);
            AddSpawn(V(32f, wallH + 0.05f, 0f), 270f, -1);
            AddSpawn(V(0f, 0f, -14f), 0f, -1);
            AddSpawn(V(0f, 0f, 14f), 180f, -1);

            // coletáveis e armas
            for (int side = -1; side <= 1; side += 2)
            {
                AddPickup(V(22f * side, 0.02f, 22f * side), 0);
                AddPickup(V(-32f * side, wallH, 10f * side), 1);
                AddPickup(V(14f * side, 0.02f, 0f), 2);
                AddPickup(V(0f, 0.02f, 22f * side), 2);
                AddWeaponPad(V(-22f * side, 0.02f, 0f), W_Estilhaco);
                AddWeaponPad(V(32f * side, wallH, -10f * side), 4);
            }
            // On the pedestal top, at 1.55, one pickup and one weapon pad sit on either side of
            // the statue along z. Two more pads stand at x ±9.
            AddPickup(V(0f, 1.55f, -2.6f), 3);
            AddWeaponPad(V(0f, 1.55f, 2.6f), 8);
            AddWeaponPad(V(-9f, 0.02f, 0f), 9);
            AddWeaponPad(V(9f, 0.02f, 0f), 7);
        }
    }
}
