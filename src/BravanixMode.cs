/*
 * Handles block aiming, mining, placing and the third-person action camera for a voxel game mode,
 * in a partial class whose fields also cover first-person view, the map, networking, water and
 * diving. Each frame UpdateBlocks reads the hotbar selection and refreshes the held model. It then
 * casts a ray from AimRay, moved forward to start near the player, and either advances a mining
 * timer that ends in BreakBlock or calls PlaceBlock on the neighbouring cell. The mining timer,
 * the swing timer and the highlight objects are shared across these steps, and HideHighlight and
 * EndSwing reset them. UpdateActionCam decides cursor lock and orbit, while BeginCamera and
 * EndCamera install and remove the CollideCam callback.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Bravanix — mundo de voxel: mineração e colocação de blocos, ferramentas que se
    /// desgastam e câmera de ação.
    ///   Controles: 1-9 ou roda = item · botão esquerdo = minerar · botão direito = colocar ·
    ///   Alt = cursor livre · V = primeira pessoa.
    /// </summary>
    public partial class BravanixMode : MonoBehaviour
    {
        /// <summary>
        /// Maximum distance, in world units, from a point 1.2 above the player's feet to the centre
        /// of the aimed block; a hit farther than this is not targeted, even though the ray itself
        /// runs 30 units.
        /// </summary>
        const float Reach = 6.5f;
        Transform highlight;
        Transform crack;
        Material crackMat;
        /// <summary>
        /// Cell of the aimed block; targetN is the face normal from the same raycast, so target +
        /// targetN is the neighbouring cell that placement uses.
        /// </summary>
        Vector3Int target;
        Vector3Int targetN;
        bool hasTarget;
        /// <summary>
        /// Seconds of mining spent on mineAt; zeroed when the aim moves to another cell, when the
        /// button is released, or when the block breaks.
        /// </summary>
        float mineT;
        /// <summary>
        /// Drives the mining gesture cycle in Swing; EndSwing sets it back to zero.
        /// </summary>
        float swingT;
        Vector3Int mineAt;
        Transform heldModel;
        Fighter heldOn;
        /// <summary>
        /// Toggled by Alt in UpdateActionCam; while set, mouse buttons neither mine nor place, and
        /// AimRay follows the cursor.
        /// </summary>
        bool cursorFree;
        /// <summary>
        /// Recomputed every UpdateActionCam call; it is true only while cursor lock applies, and
        /// both AimRay and DrawCrosshair read it.
        /// </summary>
        bool lockedCam;
        /// <summary>
        /// While positive, EndSwing and UpdateHeldModel leave the player's pose alone, so the short
        /// placing gesture is not cleared at once.
        /// </summary>
        float grabT;
        float pickSndT;

        // ===================== primeira pessoa =====================
        const int HandLayer = 28;
        bool fpMode;
        float fpYaw, fpPitch;
        Camera handCam;
        Transform vmRoot, vmArm, vmSocket, vmArmL, vmSocketL, vmNock;
        float vmBob, vmAtkT;
        Vector3 vmLastPos;
        Fighter fpHiddenOn;
        Vector3 fpEye;
        float fpHideT;
        Vm vmKind;
        bool vmSwinging, vmBasicWas;
        int vmSwingN;
        float vmCast;
        float vmLastYaw, vmLastPitch;
        Vector2 vmSway;
        MaterialPropertyBlock vmMpb;

        // ===================== lista de mundos / receitas =====================
        List<WorldInfo> worldList;
        Vector2 listScroll;
        Vector2 recipeScroll;

        // ===================== mobs / fauna =====================
        int spawnRound;
        uint mobCounter;
        float faunaT;

        // ===================== mapa =====================
        const int MapLayer = 27;
        const int MapN = 64;
        const float MapYU = 0.75f;
        Camera mapCam;
        Transform mapRoot, mapPlayer;
        Mesh mapMesh;
        Material mapMat;
        MaterialPropertyBlock mapMpb;
        RenderTexture mapRT;
        int mapCZ, mapBaseY;
        float mapBuildT, mapCenterY;
        int[] mapH;

        public static BravanixMode I;
        static bool running;
        public Action onExit;
        public Action onCustomize;

        St st;
        bool paused;
        bool showInv;
        Camera cam;
        Transform root;
        VoxelWorld world;
        Fighter player;
        int seed;
        int weaponId;
        Vector3 spawn;
        float saveT;
        float spawnT;
        float deadT;
        float loadT;
        int hotSel;

        // trailer harness
        Vector3 pendingStart;
        const int TrailerMagic = 861292882;
        const int TrailerSize = 24;

        // ===================== rede (multiplayer) =====================
        const int NetProto = 1;
        const string RoomTag = "ARV1";
        const float NetShareDist = 60f;
        const int PartSize = 32000;
        const int MaxNetMsg = 64000;

        const string MHello = "ariv.hello";
        const string MWelcome = "ariv.welcome";
        const string MPart = "ariv.part";
        const string MDeny = "ariv.deny";
        const string MRoster = "ariv.roster";
        const string MApp = "ariv.app";
        const string MState = "ariv.state";
        const string MStates = "ariv.states";
        const string MEdit = "ariv.edit";
        const string MFx = "ariv.fx";
        const string MMobs = "ariv.mobs";
        const string MMobGone = "ariv.mobgone";
        const string MMobHit = "ariv.mobhit";
        const string MMobAtk = "ariv.mobatk";
        const string MTime = "ariv.time";
        const string MBye = "ariv.bye";

        NetRole netRole;
        ISession session;
        NetworkManager nm;
        bool netHandlers;
        bool helloSent;
        bool netBusy;
        bool netLeaving;
        ulong myNetId;
        float helloT, netStateT, netFxT, netMobT, netTimeT, netAppT;
        string netDropMsg;

        bool netApplying;
        // mundo recebido do host (convidado)
        int gSeed, gParts, gGot;
        byte[] gBuf;
        bool[] gHave;
        Vector3 gSpawn;
        float gTod;

        Vector3 netLastPos;

        // ===================== menu / progresso multi-mundo =====================
        bool roomsBusy, delOpen;
        WorldInfo delInfo;
        int hostPick = -1;          // -1 = mundo novo aleatório
        Vector2 roomsScroll, hostWorldScroll;
        RoomInfo passAsk;
        WorldSave prog;
        bool showTree;

        // ===================== mar animado =====================
        const float WaterTop = 40.88f;
        const int WN = 72;
        const float WC = 1.5f;
        const float WFade = 16f;
        GameObject waveObj, farSea;
        Mesh waveMesh;
        Vector3[] waveVerts;
        Color32[] waveCols;
        byte[] waveWet, waveShore;
        bool[] waveBeach;
        float[] waveDepth;
        float[] rippleH;
        float waveRefreshT;
        Material waveMat, farMat;

        // ===================== mergulho =====================
        bool diving;
        float airHurtT;
        float diveEnterT;
        float diveBubbleT;
        float swimFxT;
        const float AirSeconds = 22f;

        // ===================== bloco mirado =====================
        void EnsureHighlight()
        {
            // Built lazily and only once: twelve thin bars along the edges of a cube at ±0.51 make
            // a wireframe slightly larger than the block, plus a solid cube used as the darkening
            // crack overlay.
            if (highlight != null) return;
            highlight = new GameObject("BlocoMirado").transform;
            var c = new Color(1f, 1f, 1f, 1f);
            for (int a = 0; a < 3; a++)
                for (int i = 0; i < 4; i++)
                {
                    // Bit 0 of i picks the sign of the first offset and bit 1 the sign of the
                    // second, so i = 0..3 gives the four parallel edges for each axis; for
                    // example, i = 3 gives (0.51, 0.51).
                    float s = (i & 1) == 0 ? -0.51f : 0.51f, t = (i & 2) == 0 ? -0.51f : 0.51f;
                    Vector3 p, sc;
                    // a picks the axis the bar runs along: it is long (1.02) on that axis and thin
                    // (0.035) on the other two.
                    if (a == 0) { p = new Vector3(0, s, t); sc = new Vector3(1.02f, 0.035f, 0.035f); }
                    else if (a == 1) { p = new Vector3(s, 0, t); sc = new Vector3(0.035f, 1.02f, 0.035f); }
                    else { p = new Vector3(s, t, 0); sc = new Vector3(0.035f, 0.035f, 1.02f); }
                    VoxelFactory.Cube(highlight, p, sc, c, true, false, false, "v");
                }
            // superficie de quebra (cresce conforme mina)
            var face = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The overlay's collider is removed so the overlay adds no physics collider around the
            // aimed block.
            UnityEngine.Object.Destroy(face.GetComponent<Collider>());
            face.transform.SetParent(highlight, false);
            // Being slightly larger than the block keeps the overlay in front of the block's faces
            // instead of fighting them in depth.
            face.transform.localScale = Vector3.one * 1.006f;
            // This material belongs to this instance; UpdateBlocks changes its colour alpha to
            // show mining progress.
            var m = new Material(Shader.Find("Sprites/Default"));
            face.GetComponent<MeshRenderer>().sharedMaterial = m;
            face.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            crack = face.transform;
            crackMat = m;
        }

        void HideHighlight()
        {
            if (highlight != null) highlight.gameObject.SetActive(false);
            // Clearing the target and progress here means mining starts again from zero after any
            // interruption.
            hasTarget = false;
            mineT = 0f;
        }

        // ===================== mineração / colocação =====================

        byte HeldItem { get { return hotbar[hotSel]; } }
        // ferramenta na mao (0 se o item nao for ferramenta ou se acabou)
        byte HeldTool { get { return ArivItems.IsTool(hotbar[hotSel]) && Count(hotbar[hotSel]) > 0 ? hotbar[hotSel] : (byte)0; }
        }

        // o jogador está empunhando um item de arma que pode ser usado?
        bool HoldingWeapon
        {
            get
            {
                return ArivItems.IsWeapon(hotbar[hotSel]) && Count(hotbar[hotSel]) > 0;
            }
        }

        /// <summary>
        /// True while a usable weapon is in hand or the fighter is busy; in either case
        /// UpdateBlocks drops all block interaction.
        /// </summary>
        bool Armed { get { return player != null && (HoldingWeapon || player.Busy); } }

        // a arma do item na mao direita já subiu no model do player?
        bool WeaponReady
        {
            get
            {
                // True only once the player's current weapon id matches the weapon mapped from the
                // held item, which happens after EquipHeldWeapon has switched it.
                return player != null && HoldingWeapon
                    && player.weaponId == ArivItems.WeaponOf(hotbar[hotSel]);
            }
        }

        // tempo pra quebrar um bloco macio com a mao, e quanto cada ferramenta acelera
        float MineTime(byte b)
        {
            // Base time is hardness × 0.85. A tool of the matching kind divides it by the tool's
            // speed. Without a fitting tool, a block needing kind 0 takes 2.2 times longer. The
            // result never drops below 0.08. Example: hardness 2 gives 1.7 s, 0.425 s with a
            // speed-4 fitting tool, and 3.74 s for a kind-0 block without one.
            float f = VoxelBlocks.Hardness[b] * 0.85f;
            int need = ArivItems.NeedKind(b);
            byte tool = HeldTool;
            if (tool != 0 && ArivItems.ToolKind(tool) == need) f /= ArivItems.Speed(tool);
            else if (need == 0) f *= 2.2f;          // pedra na mao = paciencia
            return Mathf.Max(0.08f, f);
        }

        void UpdateBlocks(float dt)
        {
            // Digit keys pick a slot directly; the keys come from HotKey.
            for (int i = 0; i < 9; i++)
                if (InputUtil.KeyDown(HotKey(i))) hotSel = i;
            // Ctrl with the scroll wheel is reserved for camera zoom in UpdateActionCam, so hotbar
            // scrolling is skipped while Ctrl is held.
            if (!InputUtil.KeyHeld(AVKey.Ctrl))
            {
                float sc = InputUtil.Scroll();
                // Adding 8 modulo 9 steps back one slot with wrap-around: slot 0 becomes 8, and
                // scrolling down from 8 gives 0.
                if (sc > 0.01f) hotSel = (hotSel + 8) % 9;
                else if (sc < -0.01f) hotSel = (hotSel + 1) % 9;
            }
            UpdateHeldModel();
            // Armed or without a camera, the highlight and any swing are cleared and no block
            // logic runs this frame.
            if (Armed || cam == null) { HideHighlight(); EndSwing(); return; }

            EnsureHighlight();
            Ray r = AimRay();
            // o raio começa perto do personagem, para não acertar blocos entre a câmera e ele
            Vector3 feet = player.transform.position + Vector3.up * 1.2f;
            // Projects the vector from the ray origin to the player's chest onto the ray, minus
            // 1.2, so the ray starts just short of the player. Example: a camera 5 units behind
            // along the ray gives along = 3.8. Max keeps the origin from moving backwards.
            float along = Mathf.Max(0f, Vector3.Dot(feet - r.origin, r.direction) - 1.2f);
            r.origin += r.direction * along;
            // The raycast may hit up to 30 units away, but the hit counts only if the block centre
            // lies within Reach of the player's chest point.
            hasTarget = world.Raycast(r, 30f, out target, out targetN)
                        && ((Vector3)target + new Vector3(0.5f, 0.5f, 0.5f) - feet).magnitude
                               <= Reach;
            highlight.gameObject.SetActive(hasTarget);
            if (!hasTarget) { mineT = 0f; EndSwing(); return; }
            highlight.position = (Vector3)target + new Vector3(0.5f, 0.5f, 0.5f);

            if (InputUtil.MouseHeld(0) && !cursorFree)     // minerar
            {
                // Aiming at a different cell restarts progress, so partial mining never carries
                // over between blocks.
                if (target != mineAt) { mineAt = target; mineT = 0f; }
                byte b = world.Get(target.x, target.y, target.z);
                float hard = VoxelBlocks.Hardness[b];
                // Hardness of 100 or more is treated as unbreakable: the timer, crack and swing
                // never start.
                if (hard < 100f)
                {
                    mineT += dt;
                    float time = MineTime(b);
                    float f = Mathf.Clamp01(mineT / time);
                    // Crack alpha rises from 0.15 to 0.65 as progress f goes from 0 to 1, and the
                    // scale jitter at 40 rad/s grows up to ±0.02 with f.
                    crackMat.color = new Color(0, 0, 0, 0.15f + 0.5f * f);
                    crack.localScale = Vector3.one * (1.006f + 0.02f * Mathf.Sin(Time.time * 40f) * f);
                    Swing(dt, b, hard);
                    if (mineT >= time) BreakBlock(target, b);
                }
            }
            else { mineT = 0f; crackMat.color = new Color(0, 0, 0, 0); EndSwing(); }

            // Placement targets the neighbouring cell across the hit face, and it is checked
            // whether or not the left button is mining.
            if (InputUtil.MouseDown(1) && !cursorFree) PlaceBlock(target + targetN);
        }

        /// <summary>
        /// Slots 0..7 map to keys 1..8; any other index, including 8, falls to key 9.
        /// </summary>
        static AVKey HotKey(int i)
        {
            switch (i)
            {
                case 0: return AVKey.Alpha1; case 1: return AVKey.Alpha2; case 2: return AVKey.Alpha3;
                case 3: return AVKey.Alpha4; case 4: return AVKey.Alpha5; case 5: return AVKey.Alpha6;
                case 6: return AVKey.Alpha7; case 7: return AVKey.Alpha8;
                default: return AVKey.Alpha9;
            }
        }

        // o jogador gesticula na hora que você mina/corta
        void Swing(float dt, byte b, float hard)
        {
            if (player == null) return;
            // A cycle lasts 0.30 s with a tool and 0.36 s without; p is the phase from 0 to 1,
            // with a raised pose for the first 45 % and the strike pose after. Posing is skipped
            // while the fighter is busy.
            float period = HeldTool != 0 ? 0.30f : 0.36f;
            swingT += dt;
            float p = Mathf.Repeat(swingT, period) / period;
            if (!player.Busy)
            {
                if (p < 0.45f)
                    player.Pose(new Vector3(-150f, 8f, 0f), new Vector3(-40f, 10f, -10f), new Vector3(-10f, 0f, 0f), 26f);
                else
                    player.Pose(new Vector3(-50f, 0f, 0f), new Vector3(-35f, 12f, -8f), new Vector3(24f, 0f, 0f), 48f);
            }
            // The player turns toward the target column, flattened to the horizontal by
            // Combat.Flat.
            player.facing = Combat.Flat((Vector3)target + new Vector3(0.5f, 0, 0.5f) - player.transform.position).normalized;
            // True on the frame the phase wraps, and on the first frame. Example: period 0.3, dt
            // 0.016, swingT 0.305 gives 0.005 < dt, so the chips and sound fire once per cycle.
            if (Mathf.Repeat(swingT, period) < dt) // acabou de movimentar o braco
            {
                Fx.Burst((Vector3)target + new Vector3(0.5f, 0.6f, 0.5f) + (Vector3)targetN * 0.5f,
                    VoxelBlocks.ItemColor(b), 4, 2.5f, 0.07f, 0.35f, 8f, 0.6f);
                // Hit plays for kind-0 blocks or hardness above 1.2, Strike for kind 1, and Slide
                // otherwise.
                Sfx.Play(ArivItems.NeedKind(b) == 0 || hard > 1.2f ? Snd.Hit
                    : ArivItems.NeedKind(b) == 1 ? Snd.Strike : Snd.Slide, 0.35f,
                    0.9f + UnityEngine.Random.value * 0.3f, 0.06f);
            }
        }

        void EndSwing()
        {
            // The pose is cleared only if a swing ran, the fighter is not busy and no placing
            // gesture is still holding.
            if (swingT > 0f && player != null && player.hasPose && !player.Busy && grabT <= 0f)
                player.ClearPose();
            swingT = 0f;
        }

        // quebra o bloco e larga o item (num tronco, o que está em cima cai junto)
        void BreakBlock(Vector3Int p, byte b)
        {
            // If the world refuses the edit, nothing else happens: no effects, drop or tool wear.
            if (!world.Set(p.x, p.y, p.z, 0)) return;
            mineT = 0f;
            var fx = VoxelBlocks.ItemColor(b);
            Fx.Burst((Vector3)p + new Vector3(0.5f, 0.5f, 0.5f), fx, 14, 4.5f, 0.11f, 0.6f, 10f, 0.6f);
            Sfx.Play(Snd.Shatter, 0.45f, 1.1f + UnityEngine.Random.value * 0.2f, 0.06f);

            byte tool = HeldTool;
            int need = ArivItems.NeedKind(b);
            bool toolFit = tool != 0 && ArivItems.ToolKind(tool) == need;
            int ntier = ArivItems.NeedTier(b);
            // Since && binds tighter than ||, this is enough when the block has no tier
            // requirement (negative) or a fitting tool meets the tier. The block breaks either
            // way; only the drop depends on it.
            bool enough = ntier < 0 || toolFit && ArivItems.ToolTier(tool) >= ntier;
            if (!enough && player != null)
                Fx.Text(ntier >= 2 ? "precisa de picareta de ferro" : "precisa de picareta de pedra",
                    player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.6f, 0.45f), 0.75f, 1.4f);

            byte drop = VoxelBlocks.Drop[b];
            if (VoxelBlocks.IsLeaves(b))                       // de vez em quando uma folha esconde grão
            {
                // Two separate rolls: 8 % gives item 10; otherwise 12 % gives item 200, about 11 %
                // overall (0.92 × 0.12).
                if (rng.NextDouble() < 0.08) drop = 10;
                else if (rng.NextDouble() < 0.12) drop = 200;
            }
            if (enough && drop != 0) SpawnDrop(p + new Vector3(0.5f, 0.5f, 0.5f), drop, 1);
            // Wear is charged whenever the tool kind fits, even if its tier was too low for a
            // drop.
            if (toolFit) WearTool(tool);

            // tronco: corta o que tem em cima
            if (b == 9 || b == 21 || b == 25 || b == 26)
            {
                int climbed = 0;
                // Climbs at most 19 cells and stops at the first cell with a different id; the
                // result of Set is not checked here.
                for (int k = p.y + 1; k < p.y + 20; k++)
                {
                    if (world.Get(p.x, k, p.z) != b) break;
                    world.Set(p.x, k, p.z, 0);
                    climbed++;
                    Fx.Burst(new Vector3(p.x + 0.5f, k + 0.5f, p.z + 0.5f), fx, 5, 3f, 0.1f, 0.5f, 10f, 0.6f);
                }
                if (climbed > 0)                                       // vários tocos caem juntos,
                {                                                        // em pilhas de até 3
                    // Stacks of up to 3 are spawned one above another. Example: 7 climbed cells
                    // give stacks of 3, 3 and 1 at heights 1.5, 4.5 and 7.5 above p.y.
                    for (int started = 0; started < climbed; started += 3)
                        SpawnDrop(new Vector3(p.x + 0.5f, p.y + 1.5f + started, p.z + 0.5f), b,
                            Mathf.Min(3, climbed - started));
                    Sfx.Play(Snd.Creak, 0.5f, 0.9f, 0.06f);
                }
            }
        }

        /// <summary>
        /// Uses are counted per tool id in toolUses, not per copy. A missing entry starts at
        /// MaxUses, and reaching zero takes one item and resets the counter for the next copy.
        /// Example: MaxUses 60 stores 59 after the first use.
        /// </summary>
        void WearTool(byte tool)
        {
            int left;
            if (!toolUses.TryGetValue(tool, out left)) left = ArivItems.MaxUses(tool);
            left--;
            if (left <= 0)
            {
                Take(tool, 1);
                left = ArivItems.MaxUses(tool);
                Sfx.Play(Snd.Shatter, 0.7f, 0.7f, 0.06f);
                if (player != null)
                    Fx.Text(ArivItems.Name(tool) + " quebrou!", player.transform.position + Vector3.up * 2.4f,
                        new Color(1f, 0.55f, 0.4f), 0.85f, 1.4f);
            }
            toolUses[tool] = left;
        }

        /// <summary>
        /// Fraction of uses left for the current copy; 1 for anything that is not a tool, or for a
        /// tool never used.
        /// </summary>
        float ToolLeft(byte tool)
        {
            if (!ArivItems.IsTool(tool)) return 1f;
            int left;
            return toolUses.TryGetValue(tool, out left)
                ? (float)left / ArivItems.MaxUses(tool) : 1f;
        }

        void PlaceBlock(Vector3Int p)
        {
            byte b = hotbar[hotSel];
            // Non-block items are silently ignored rather than placed.
            if (ArivItems.IsItem(b)) return;
            if (b == 0 || Count(b) <= 0)
            {
                Fx.Text("Nada para colocar", player.transform.position + Vector3.up * 2.4f,
                    Color.white, 0.7f, 0.9f); return;
            }
            byte cur = world.Get(p.x, p.y, p.z);
            // Only cells holding id 0 or id 8 can be filled; any other block blocks placement.
            if (cur != 0 && cur != 8) return;
            Vector3 f = player.transform.position;
            // Rejects a cell overlapping the player's box, which is 0.76 wide and 1.8 tall from
            // the feet.
            if (p.x + 1 > f.x - 0.38f && p.x < f.x + 0.38f && p.z + 1 > f.z - 0.38f && p.z < f.z + 0.38f
                && p.y + 1 > f.y && p.y < f.y + 1.8f) return;                   // não enterra o próprio corpo
            if (!world.Set(p.x, p.y, p.z, b)) return;
            // Inventory is taken only after the world accepts the block, so a failed Set costs
            // nothing.
            Take(b, 1);
            Sfx.Play(Snd.Click, 0.5f, 0.8f + UnityEngine.Random.value * 0.2f, 0f);
            Fx.Burst((Vector3)p + new Vector3(0.5f, 0.5f, 0.5f), VoxelBlocks.ItemColor(b), 5, 2f, 0.08f, 0.35f, 6f, 0.6f);
            if (!player.Busy)                                              // gesto de colocar
            {
                player.Pose(new Vector3(-80f, 0, 0), new Vector3(-30f, 10f, -10f), new Vector3(8f, 0, 0), 40f);
                // Holds the place pose for at least 0.18 s against EndSwing and UpdateHeldModel
                // clearing it.
                grabT = Mathf.Max(grabT, 0.18f);
            }
        }

        // ferramenta/bloco da barra aparece na mao direita; com arma, o socket da arma fica visivel
        void UpdateHeldModel()
        {
            // want is -1 for a weapon, 0 for an empty hand, or else the item id. The model is
            // rebuilt only when want or the player object changes, and setting heldShown to -999
            // forces a rebuild.
            if (player == null || player.model == null) return;
            EquipHeldWeapon();
            bool weapon = Armed;
            int want = weapon ? -1 : 0;
            if (!weapon)
            {
                byte item = HeldItem;
                if (item != 0 && Count(item) > 0) want = item;
            }
            player.holdingTool = !weapon;            // a pose das maos segura o item
            if (want == heldShown && heldOn == player) return;
            // Switching away from a weapon clears the combat pose unless the fighter is busy or a
            // placing gesture is running.
            if (!weapon && heldShown == -1 && player.hasPose && !player.Busy && grabT <= 0f)
                player.ClearPose();
            heldShown = want;
            heldOn = player;
            if (heldModel != null) UnityEngine.Object.Destroy(heldModel.gameObject);
            heldModel = null;
            var socket = player.model.weaponSocket;
            // The weapon sockets are shown only while armed; otherwise the built item model stands
            // in at the same place.
            if (socket != null) socket.gameObject.SetActive(weapon);
            if (player.model.weaponSocketL != null) player.model.weaponSocketL.gameObject.SetActive(weapon);
            if (want <= 0 || socket == null) return;
            heldModel = new GameObject("NaMao").transform;
            // The new model copies the socket's local transform under the socket's parent, so the
            // item sits exactly where the weapon would.
            heldModel.SetParent(socket.parent, false);
            heldModel.localPosition = socket.localPosition;
            heldModel.localRotation = socket.localRotation;
            heldModel.localScale = socket.localScale;
            ArivItems.BuildModel(heldModel, (byte)want);
            if (fpMode)   // em primeira pessoa o item na mao so projeta sombra
                foreach (var r in heldModel.GetComponentsInChildren<Renderer>(true))
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        }

        // troca o model pra arma do item na mao, recupera os cooldowns e solta um efeito —
        // sem interromper um golpe em andamento
        void EquipHeldWeapon()
        {
            // Skips while the fighter is busy so a running attack is not cut off, and does nothing
            // when the weapon already matches.
            if (!HoldingWeapon || player.Busy) return;
            int w = ArivItems.WeaponOf(HeldItem);
            if (player.weaponId == w) return;

            weaponId = w;
            player.SwitchWeapon(w);
            FixProgress();
            ApplyStats(false);
            player.RestoreCooldowns();
            heldShown = -999;                      // força reequip da mao direita com o model novo
            if (fpMode) ShowBody(player, false, false);
            var col = WeaponRegistry.Sample(w).FxColor;
            var at = player.transform.position;
            if (!fpMode) Fx.Burst(at + Vector3.up, col, 14, 4f, 0.1f, 0.45f, 3f, 0.6f);
            Fx.Ring(at + Vector3.up * 0.05f, 0.3f, col, 16, 5f, 0.18f, 0.1f, 0.3f);
        }

        // ===================== câmera de ação =====================
        void BeginCamera()
        {
            var rig = CameraRig.I;
            // The collision callback is set before the null check, so it is installed even when no
            // rig exists yet.
            CameraRig.Collide = CollideCam;   // câmera nao atravessa bloco
            if (rig == null) return;
            rig.followSharp = true;
            rig.followHeight = 2.05f;
            rig.followSide = 0f;
            rig.followPitch = actionPitch;
            rig.followDist = actionDist;
            rig.fovBoost = 5f;
        }

        void EndCamera()
        {
            // Undoes BeginCamera and the input flags set by UpdateActionCam, and gives back a
            // visible, unlocked cursor.
            CameraRig.Collide = null;
            KeyboardBrain.ActionCam = false;
            KeyboardBrain.CursorFree = false;
            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            var rig = CameraRig.I;
            if (rig != null)
            {
                rig.followSharp = false;
                rig.followSide = 0f;
                rig.fovBoost = 0f;
                rig.followHeight = 1f;
            }
        }

        bool UiOpen { get { return paused || showInv || showTree; } }

        void UpdateActionCam()
        {
            var rig = CameraRig.I;
            if (rig == null || player == null) return;
            if (!UiOpen && InputUtil.KeyDown(AVKey.Alt))
            {
                cursorFree = !cursorFree;
                Fx.Text(cursorFree ? "Cursor livre  •  Alt para voltar" : "Câmera de ação",
                    player.transform.position + Vector3.up * 2.6f,
                    new Color(0.75f, 0.9f, 1f), 0.8f, 1f);
            }
            // Locking needs the play state, no open UI, no free cursor and a focused application;
            // the cursor is visible exactly when not locked.
            lockedCam = st == St.Play && !UiOpen && !cursorFree && Application.isFocused;
            var lk = lockedCam ? CursorLockMode.Locked : CursorLockMode.None;
            if (Cursor.lockState != lk) Cursor.lockState = lk;
            Cursor.visible = !lockedCam;

            KeyboardBrain.ActionCam = lockedCam;
            KeyboardBrain.CursorFree = cursorFree && !UiOpen;
            KeyboardBrain.FreeLook = false;
            if (!UiOpen && st == St.Play && InputUtil.KeyDown(AVKey.V)) ToggleFirstPerson();
            // First person runs its own look; the orbit, zoom and rig settings below are skipped.
            if (fpMode) { FirstPersonLook(); return; }

            if (lockedCam)
            {
                var md = InputUtil.MouseDelta();
                // mirando, o mouse nao orbita a câmera
                if (KeyboardBrain.Aiming) md = Vector2.zero;
                // Locked sensitivity is 0.110 yaw and 0.085 pitch per unit of mouse delta, against
                // 0.20 and 0.15 in free-cursor orbit; pitch is always clamped to -35..72 degrees.
                rig.followYaw += md.x * 0.110f;
                actionPitch = Mathf.Clamp(actionPitch - md.y * 0.085f, -35f, 72f);
            }
            else if (cursorFree && (InputUtil.MouseHeld(2) || InputUtil.MouseHeld(1)))
            {
                // com o cursor livre, o botão do meio/direito segurado volta a orbitar
                if (!UiOpen)
                {
                    var md = InputUtil.MouseDelta();
                    rig.followYaw += md.x * 0.20f;
                    actionPitch = Mathf.Clamp(actionPitch - md.y * 0.15f, -35f, 72f);
                }
            }
            if (!UiOpen && InputUtil.KeyHeld(AVKey.Ctrl))
            {
                float sc = InputUtil.Scroll();
                if (Mathf.Abs(sc) > 0.01f)
                    actionDist = Mathf.Clamp(actionDist - sc * 1.4f, 2.5f, WFade);
            }

            rig.followSharp = true;
            // The follow point drops from 2.05 to 1.4 while the player is diving.
            rig.followHeight = player.diving ? 1.4f : 2.05f;
            rig.followSide = 0f;
            rig.followPitch = actionPitch;
            rig.followDist = actionDist;
            rig.fovBoost = 5f;
        }

        Ray AimRay()   // centro da tela com a câmera travada; senão, a posição do cursor
        {
            if (cam == null) cam = Camera.main;
            // With a locked or non-free cursor the ray goes through the screen centre; only with a
            // free cursor does it follow the mouse.
            var sc = (lockedCam || !cursorFree)
                ? new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) : InputUtil.MousePos();
            return cam.ScreenPointToRay(sc);
        }

        // segura a camera afastada 0,4 m de qualquer bloco entre o foco e onde ela quer ficar
        Vector3 CollideCam(Vector3 focus, Vector3 pos)
        {
            // When the free distance CamFree reports is less than dist + 0.4, the camera is pulled
            // to free − 0.4, but no closer than 0.3. Example: dist 6 and free 3 put it 2.6 from
            // the focus.
            if (world == null) return pos;
            var away = pos - focus;
            float dist = away.magnitude;
            if (dist < 0.01f) return pos;
            var dir = away / dist;
            float free = CamFree(focus, dir, dist);
            if (free < dist + 0.4f)
                return focus + dir * Mathf.Max(0.3f, free - 0.4f);
            return pos;
        }

        // O ponto onde o raio da mira encontra um bloco sólido, ou o alcance máximo se nada o barrar.
        public Vector3 AimPoint(Fighter self)
        {
            var r = AimRay();
            // o raio só conta a partir do personagem
            var feet = self.transform.position + Vector3.up * 1.2f;
            // Unlike UpdateBlocks, the ray starts only 0.5 short of the chest point and reaches up
            // to 60 units.
            float along = Mathf.Max(0f, Vector3.Dot(feet - r.origin, r.direction) - 0.5f);
            float dist = world != null ? world.RayDist(r.origin + r.direction * along, r.direction, 60f) : 60f;
            return r.origin + r.direction * (along + dist);
        }

        void DrawCrosshair()
        {
            if (!lockedCam) return;
            float cx = Gui.W / 2f, cy = Gui.H / 2f;
            // Warm yellow when unarmed with a target, dim white when unarmed without one, and
            // brighter white when armed.
            var on = !Armed ? (hasTarget ? new Color(1f, 0.9f, 0.55f, 0.95f) : new Color(1f, 1f, 1f, 0.55f))
                            : new Color(1f, 1f, 1f, 0.85f);
            var sh = new Color(0f, 0f, 0f, 0.45f);
            // Each bar is drawn over a dark rectangle one pixel larger on every side, giving an
            // outline.
            void Bar(Rect r)
            { Gui.Rect(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f), sh); Gui.Rect(r, on); }
            float gap = 5f, len = 9f, th = 2f;
            // Four bars of length 9 and thickness 2 sit 5 pixels from the centre, around a 3-pixel
            // rounded dot.
            Bar(new Rect(cx - gap - len, cy - th / 2f, len, th));
            Bar(new Rect(cx + gap, cy - th / 2f, len, th));
            Bar(new Rect(cx - th / 2f, cy - gap - len, th, len));
            Bar(new Rect(cx - th / 2f, cy + gap, th, len));
            Gui.RoundRect(new Rect(cx - 1.5f, cy - 1.5f, 3f, 3f), on, 1.5f);
        }
    }
}
