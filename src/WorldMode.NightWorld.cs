/*
 * Builds a moonless night scene, runs a tree-chopping action that the player can interrupt, and
 * flies the camera to a large tree as an intro; all three are coroutines. The night builder fills
 * two shared box lists, solid terrain and detail props, turns each into chunked meshes under
 * nightRoot, and yields frames between heavy steps. Chopping checks level and axe tier, animates
 * five swings while advancing mineT against mineTotal, then grants materials and XP, records the
 * tree and saves. The intro places the player, starts zone music and plays two camera shots driven
 * by an IntroShot helper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- Noite sem lua: chão, morros, pinheiros, casas ----------------
        IEnumerator BuildNightWorld()
        {
            ClearIntroNight();
            // Reseeding with a fixed value makes every draw taken from nrng repeat from one build
            // to the next.
            nrng = new System.Random(2710);
            nightRoot = new GameObject("NoiteSemLua").transform;
            nightRoot.SetParent(root, false);
            // These lists are fields shared with the helper builders. Each is turned into a mesh
            // and then set to null further down.
            nbSolid = new List<WorldGen.Box>(4096);
            nbDeco = new List<WorldGen.Box>(8192);

            // Ground is a 3-unit grid with 68 steps per axis, from -102 to 99. Cells whose centre
            // lies beyond radius 104 are skipped, so the floor is round.
            for (float x = -102f; x < 102f; x += 3f)
            {
                for (float z = -102f; z < 102f; z += 3f)
                {
                    if (new Vector2(x + 1.5f, z + 1.5f).magnitude > 104f) continue;
                    // The road is a strip of half-width GainLife around x=0 for z between -100 and
                    // 25. The yard is a disc of radius 5 around (0, 23). Both are tested at the
                    // cell centre, so cell x=-1.5 counts as x=0.
                    bool road = Mathf.Abs(x + 1.5f) < GainLife && z > -100f && z < 25f;
                    bool yard = new Vector2(x + 1.5f, z + 1.5f - 23f).magnitude < 5f;
                    Color col = road || yard
                        ? NJ(NC("3e342a"), 0.025f)
                        : NJ(Mathf.PerlinNoise(x * 0.05f, z * 0.05f) > 0.55f ? NC("26332a") : NC(""), 0.02f);
                    // Road tiles stay at height 0, and other tiles get a Perlin height scaled by
                    // AltarStepRise. Every tile reaches down to -1.
                    float top = road ? 0f : Mathf.PerlinNoise(x * 0.08f + 3f, z * 0.08f) * AltarStepRise;
                    NBox(nbSolid, NP(x, -1f, z), NP(x + 3f, top, z + 3f), col, false, false);
                }
            }

            // morros em anel ao redor do mapa
            for (int i = 0; i < IceRaidLevel; i++)
            {
                // Each hill sits at its index plus a random jitter, divided by CorruptDonutOuter,
                // as a fraction of a full turn. This keeps the hills roughly evenly spaced around
                // a ring at distance 84 to RnSpacing.
                float ang = (i + NR(HomeSeaLevel, NarrOut)) / CorruptDonutOuter * Mathf.PI * 2f;
                float dist = NR(84f, RnSpacing);
                float h = NR(5f, 10f) + Mathf.PerlinNoise(i * 0.35f, 1f) * 5f;
                float mx = Mathf.Cos(ang) * dist;
                float mz = Mathf.Sin(ang) * dist;
                // Hills that land near the road's axis on the negative-z side are cut to 35% of
                // their height.
                if (Mathf.Abs(mx) < TunnelCeil && mz < 0f) h *= 0.35f;
                float rad = NR(13f, AltarTopR);
                // A hill is seven layered boxes. Box s is narrower by rad*s/RWallH and its top is
                // h*(s+1)/7, so only the last box reaches the full height h. Colour darkens layer
                // by layer.
                for (int s = 0; s < 7; s++)
                {
                    float w = rad * (1f - s / RWallH);
                    NB(nbSolid, mx, mz, w, w * NR(0.8f, NormDmg), 0f, h * (s + 1) / 7f,
                       NJ(Color.Lerp(NC(""), NC("16201c"), s / 7f), 0.015f), false);
                }
                // Only even-indexed hills get a pine, placed within 3 units of the hill centre.
                if (i % 2 == 0) NightPine(mx + NR(-3f, 3f), mz + NR(-3f, 3f), NR(0.9f, 1.3f));
            }

            for (int i = 0; i < CorruptActiveCap; i++)
            {
                // Scattered pines fall in a ring of radius 32 to 60. Candidates within 8 of x=0
                // are dropped, so CorruptActiveCap is only an upper bound on how many pines are
                // placed.
                float ang = (float)nrng.NextDouble() * Mathf.PI * 2f;
                float dist = NR(32f, 60f);
                float px = Mathf.Cos(ang) * dist;
                float pz = Mathf.Sin(ang) * dist;
                if (Mathf.Abs(px) < 8f) continue;
                NightPine(px, pz, NR(0.8f, 1.5f));
            }

            // When gen is null, both materials are passed on as null.
            Material lit = gen != null ? gen.LitMat : null;
            Material glow = gen != null ? gen.GlowMat : null;
            WorldGen.BuildBoxMeshChunked(nightRoot, "NoiteChao", nbSolid, lit, glow, false, 32f, false);
            // The ground mesh is built before any house, and the yield after it gives one frame
            // back before the house loop.
            nbSolid = null;
            yield return null;

            // casas dos dois lados da estrada, uma por frame
            for (int row = 0; row < NightHouseZ.Length; row++)
            {
                // side takes -1 and +1, putting houses at x=-9.5 and x=9.5, each facing the road
                // through (-side, 0, 0). The right-hand house is shifted 2 units in z. The index
                // row*2+0 or +1 gives each house a distinct number, and the home below uses 99.
                for (int side = -1; side <= 1; side += 2)
                {
                    NightHouseBuild(side * 9.5f, NightHouseZ[row] + (side > 0 ? 2f : 0f), 3.2f, 2.8f, GalHoldY,
                        new Vector3(-side, 0f, 0f), row * 2 + (side > 0 ? 1 : 0), NJ(NC(""), 0.05f));
                    yield return null;
                }
            }
            NightHouseBuild(NightHome.x, NightHome.z, 4f, RippleSpeed, 3.8f, Vector3.back, 99, NC("6a3428"));
            yield return null;

            NightFamilyYard();
            // Yard props are fixed boxes added to the detail list, which is meshed together with
            // the lamps and ruins.
            NB(nbDeco, GalHAx1, -1f, NormDmg, NormDmg, 0f, 0.9f, NC("5c5852"), false);
            NB(nbDeco, GalHAx1, -1f, 0.8f, 0.8f, 0.9f, 0.95f, NC(""), false);
            NB(nbDeco, CarQd, -1f, 0.1f, 0.1f, 0.9f, GainLife, NC("4a3020"), false);
            NB(nbDeco, 5.5f, -1f, 0.1f, 0.1f, 0.9f, GainLife, NC("4a3020"), false);
            NB(nbDeco, GalHAx1, -1f, 1.3f, 0.6f, GainLife, 2.9f, NC("3a2418"), false);
            // postes ao longo da estrada
            for (float z = -28f; z < 22f; z += 8f)
            {
                // Posts stand at z = -28, -20, ..., 20, which is 7 per side and 14 in all. Each
                // post is 2.4 tall with a head box on top, and the head is the only box here
                // flagged true.
                for (int side = -1; side <= 1; side += 2)
                {
                    NB(nbDeco, side * RippleSpeed, z, 0.08f, 0.08f, 0f, 2.4f, NC("2e2218"), false);
                    NB(nbDeco, side * RippleSpeed, z, 0.2f, 0.2f, 2.4f, RuneR, NC(""), true);
                }
            }
            NightRuinDecor();
            // The detail mesh is built only after NightRuinDecor, and nbDeco is dropped once the
            // mesh exists.
            WorldGen.BuildBoxMeshChunked(nightRoot, "NoiteDetalhes", nbDeco, lit, glow, false, 32f, false);
            nbDeco = null;
            NtLight(new Vector3(0f, FarCell, 0f), NC(""), EgAnimR, 0.35f, false);
            // The previous CorruptVfx root is kept in prevVfxRoot before nightRoot replaces it.
            prevVfxRoot = CorruptVfx.Root;
            CorruptVfx.Root = nightRoot;
        }

        // ---------------- Corte de árvore: 5 golpes, pode ser interrompido ----------------
        IEnumerator ChopTree(int i)
        {
            // ChopState carries the owner, the tree index, the starting hp and the start frame.
            // ChopInterrupted receives it by ref on every animation frame.
            ChopState chop = new ChopState();
            chop.owner = this;
            chop.i = i;
            // The chop quits without feedback if the player is missing or busy, another chop or
            // mining is running, gen is absent, or the index is outside lumberTrees.
            if (player == null || player.Busy || chopping || mining || gen == null || chop.i < 0 || chop.i >= gen.lumberTrees.Count)
                yield break;

            LumberTree tree = gen.lumberTrees[chop.i];
            // The lumber level is checked before the axe tier. Either failure shows a floating
            // text and a beep, and chopping is never set.
            int needLevel = WoodReqLevel(tree.mat);
            if (Save.lumberLevel < needLevel)
            {
                Fx.Text("Precisa de lenhador nível " + needLevel, player.transform.position + Vector3.up * 2.4f, new Color(1f, RollTime, 0.6f), 0.8f, 1.6f);
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
                yield break;
            }
            int needAxe = ChopReq(tree.mat);
            if (Save.axe < needAxe)
            {
                Fx.Text("Precisa de " + ToolName(true, needAxe), player.transform.position + Vector3.up * 2.4f, new Color(1f, RollTime, 0.6f), 0.8f, 1.6f);
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
                yield break;
            }

            // Both exit paths below set chopping back to false.
            chopping = true;
            StopEmote();
            if (player.mounted) Dismount();
            // The live tree object's position is preferred, and the stored pos is used when that
            // object is gone.
            Vector3 treePos = lumberObjs[chop.i] != null ? lumberObjs[chop.i].transform.position : tree.pos;
            Vector3 toTree = Combat.Flat(treePos - player.transform.position);
            if (toTree.sqrMagnitude > 0.01f) player.facing = toTree.normalized;
            WoodLook(tree.mat, out Color barkCol, out _, out Color chipCol);
            Color leafCol = LeafColor(tree.mat);
            StatBlock stats = PassiveTree.Compute(Save, Save.weapon);
            // Example: axe 1, level 1 and no chopSpeed bonus give speed 1.2 and a beat of about
            // 0.667s, so five beats make mineTotal about 3.33s. mineT grows through every phase of
            // every swing.
            float speed = (1f + 0.2f * Save.axe) * (1f + 0.02f * (Save.lumberLevel - 1)) * (1f + stats.chopSpeed);
            float beat = 0.8f / speed;
            mineTotal = 5f * beat;
            mineT = 0f;
            mineCol = Materials.Colors[tree.mat];
            chop.hp0 = player.hp;
            chop.startFrame = Time.frameCount;
            chop.cancel = false;
            HoldAxe(true);
            WeaponStow stow = player.model != null && player.model.weaponSocket != null
                ? player.model.weaponSocket.GetComponent<WeaponStow>() : null;
            // The grip is reapplied on each frame of each phase and reset to identity once the
            // swings end.
            Quaternion grip = Quaternion.Euler(90f, -90f, 0f);
            bool interrupted = false;

            // A swing has three timed phases: raise, strike and recover. An interruption in any
            // phase breaks both loops and skips the remaining swings.
            for (int swing = 0; swing < 5 && !interrupted; swing++)
            {
                // levanta o machado
                player.Pose(new Vector3(-84f, 68f, 0f), new Vector3(-80f, 56f, 0f), new Vector3(4f, GlHalf, 0f), TunnelCeil);
                if (stow != null) stow.toolGrip = grip;
                for (float t = 0f; t < beat * NarrIn; t += Time.deltaTime)
                {
                    mineT += Time.deltaTime;
                    if (stow != null) stow.toolGrip = grip;
                    if (ChopInterrupted(ref chop)) { interrupted = true; break; }
                    yield return null;
                }
                if (interrupted) break;

                // desce o golpe
                player.Pose(new Vector3(-82f, -24f, 0f), new Vector3(-80f, -32f, 0f), new Vector3(8f, GalHoldZ0, 0f), 45f);
                if (stow != null) stow.toolGrip = grip;
                for (float t = 0f; t < beat * 0.12f; t += Time.deltaTime)
                {
                    mineT += Time.deltaTime;
                    if (stow != null) stow.toolGrip = grip;
                    if (ChopInterrupted(ref chop)) { interrupted = true; break; }
                    yield return null;
                }
                if (interrupted) break;

                // Chips appear 0.9 above the tree base and 0.42*scale toward the player. If the
                // player stands on the trunk centre, the direction falls back to forward.
                Vector3 away = Combat.Flat(player.transform.position - treePos);
                Vector3 dir = away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward;
                Vector3 hit = treePos + Vector3.up * 0.9f + dir * 0.42f * tree.scale;
                Fx.Burst(hit, chipCol, 6 + swing, 4.5f, 0.1f, 0.55f, 11f, 0.6f, null);
                Fx.Burst(hit, barkCol, 5, 3.5f, 0.12f, 0.5f, 12f, 0.6f, null);
                for (int m = 0; m < 4; m++)
                {
                    Fx.Mote(treePos + Vector3.up * Random.Range(GalHoldY, QdHold) * tree.scale + Random.insideUnitSphere * 1.4f,
                        new Vector3(Random.Range(-0.6f, 0.6f), HomeSeaLevel, Random.Range(-0.6f, 0.6f)),
                        Color.Lerp(leafCol, Color.white, 0.2f), leafCol, Random.Range(0.07f, 0.12f), Random.Range(1f, 1.6f), 1.2f);
                }
                // Materials 27 and 25 add their own extra effect on each hit.
                if (tree.mat == 27)
                    Fx.Sparks(hit, (Vector3.up + dir).normalized, VoxelFactory.Hex("ffb04a"), 8, 7f, 1f, NarrOut);
                if (tree.mat == 25)
                {
                    for (int m = 0; m < 3; m++)
                        Fx.Mote(hit + Random.insideUnitSphere * NarrOut, Vector3.up * Random.Range(0.6f, 1.4f),
                            Color.white, VoxelFactory.Hex("7ad8ff"), 0.08f, 0.9f, HomeSeaLevel);
                }
                Sfx.Play(Snd.Hit, 0.75f, RollTime + swing * 0.04f, 0.06f);
                // The creak plays only on the last two swings (swing 3 and 4), getting louder and
                // higher each time.
                if (swing >= 3) Sfx.Play(Snd.Creak, 0.5f + swing * 0.06f, 0.9f + swing * 0.05f, 0.06f);
                Fx.Shake(0.05f, 0.06f);

                // recolhe
                for (float t = 0f; t < beat * 0.43f; t += Time.deltaTime)
                {
                    mineT += Time.deltaTime;
                    if (stow != null) stow.toolGrip = grip;
                    if (ChopInterrupted(ref chop)) { interrupted = true; break; }
                    yield return null;
                }
            }

            mineTotal = 0f;
            if (stow != null) stow.toolGrip = Quaternion.identity;
            // An interrupted chop grants nothing. The message depends on whether ChopInterrupted
            // set chop.cancel.
            if (interrupted)
            {
                chopping = false;
                HoldAxe(false);
                if (player != null)
                {
                    player.ClearPose();
                    Fx.Text(chop.cancel ? "Corte cancelado" : "Corte interrompido!", player.transform.position + Vector3.up * 2.4f,
                        new Color(1f, RollTime, 0.6f), 0.8f, NormDmg);
                }
                yield break;
            }

            player.ClearPose();
            HoldAxe(false);
            // The integer part of extra adds whole pieces, and the fractional part is the chance
            // of one more. Example: level 4 with woodExtra 0.25 gives extra 0.35, so the yield is
            // 2 to 4, plus 1 with a 35% chance, before GuildMat adjusts it.
            float extra = 0.1f * (Save.lumberLevel - 1) / 3f + stats.woodExtra;
            int gained = 2 + rng.Next(0, 3) + Mathf.FloorToInt(extra) + (rng.NextDouble() < extra - Mathf.Floor(extra) ? 1 : 0);
            gained = GuildMat(gained);
            Save.mats[tree.mat] += gained;
            GainPop(tree.mat, gained);
            if (rng.NextDouble() < 0.04 + 0.002 * Save.lumberLevel + stats.woodRare)
            {
                // The rare drop is 27 with a 40% roll if the level allows it. Otherwise it is 25
                // when that level is met, else 24.
                int rare = Save.lumberLevel >= WoodReqLevel(27) && rng.NextDouble() < 0.4 ? 27
                    : Save.lumberLevel >= WoodReqLevel(25) ? 25 : 24;
                Save.mats[rare]++;
                GainPop(rare, 1);
            }
            // Material 10 drops 12% of the time from FounderTitle or 24 trees, and 5% of the time
            // from any other tree.
            if (rng.NextDouble() < (tree.mat == FounderTitle || tree.mat == 24 ? 0.12 : 0.05))
            {
                Save.mats[10]++;
                GainPop(10, 1);
            }
            Sfx.Play(Snd.Loot, 0.5f, NormDmg, 0f);
            GainLumberXp(10 + 6 * Materials.Tier[tree.mat]);
            SideQuestOnGather(tree.mat, true, treePos);
            // choppedTrees and choppedAt grow together, so their entries pair up by position. The
            // tree is stored by its global index, LumberBase plus i.
            Save.choppedTrees.Add(gen.LumberBase + chop.i);
            Save.choppedAt.Add(Save.playTime);
            // The tree falls away from the player, or along the player's facing when the player is
            // on top of it.
            Vector3 fall = Combat.Flat(treePos - player.transform.position);
            if (fall.sqrMagnitude < 0.01f) fall = player.facing;
            fall.Normalize();
            StartCoroutine(TreeFall(chop.i, fall, true));
            chopping = false;
            ShareTree(chop.i, fall);
            WorldSave.Save();
        }

        // ---------------- Intro: voo até a Árvore Mãe ----------------
        IEnumerator IntroMotherTree()
        {
            IntroShot shot = new IntroShot();
            shot.owner = this;
            if (player == null) yield break;
            // IntroTreeSpot returns the standing spot and, through its out parameter, the facing
            // direction.
            shot.spot = IntroTreeSpot(out shot.face);
            shot.tree = WorldGen.TreeCircle;
            // up × face gives the horizontal side axis that the camera offsets use.
            shot.side = Vector3.Cross(Vector3.up, shot.face);
            shot.p0 = shot.Orbit(CorruptNeed, SvmFogCell);
            shot.p1 = shot.Orbit(EgShowR, GalHoldZ1);
            shot.p2 = shot.spot - shot.face * GlHalf + shot.side * 6f + Vector3.up * 8f;
            shot.p3 = shot.spot - shot.face * RWallH + shot.side * StageH + Vector3.up * 2.8f;
            yield return IntroPrep(shot.p0, shot.tree + Vector3.up * ExploreRadius,
                new Vector3[] { shot.spot, shot.tree, shot.p0, shot.PathAt(AltarStepRise), shot.PathAt(0.5f), shot.PathAt(0.75f) });

            // The player is enabled and placed only after IntroPrep finishes. The model is shown
            // and the weapon hidden.
            player.enabled = true;
            player.Teleport(shot.spot);
            player.facing = shot.face;
            if (player.model != null) player.model.root.gameObject.SetActive(true);
            OpHideWeapon(player, true);
            // The music comes from the zone at the spot, or Music.Sky when gen is null.
            introMusic = gen != null ? ZoneMusic(gen.ZoneAt(shot.spot.x, shot.spot.z), shot.spot) : Music.Sky;
            Sfx.PlayMusic(introMusic);
            yield return CutWait(NarrOut);

            // Both flags are cleared before the flight. Any line whose flag is still false after
            // the flight is narrated once it ends.
            shot.first = false;
            shot.second = false;
            cutDamp = 0.12f;
            yield return CutShot(SvmFogCell, shot.FlyPos, shot.FlyLook, 50f, shot.FlyTick);

            cutDamp = 0f;
            opFade = 0f;
            if (!shot.first) Narrate(IntroLines[2]);
            if (!shot.second) Narrate(IntroLines[3]);
            yield return CutWait(StageH);

            Narrate(null);
            Fx.Banner("DRAZYG", "a Árvore Mãe", OpGold, 3f);
            // The race scale is clamped between 1 and RuneTrigger and stretches the close-up
            // offsets. Example: scale 1.2 puts the camera 3.72 behind the player and 2.34 up,
            // looking at 1.74 height.
            float scale = Save.look != null ? Mathf.Clamp(VoxelFactory.RaceScale(Save.look), 1f, RuneTrigger) : 1f;
            Vector3 pos = player.transform.position;
            shot.from = CameraRig.OvPos;
            shot.look0 = PHead + shot.face * 6f;
            shot.near = pos - shot.face * 3.1f * scale + shot.side * 0.9f * scale + Vector3.up * 1.95f * scale;
            shot.look1 = pos + Vector3.up * 1.45f * scale + shot.face * 6f;
            yield return CutShot(RippleSpeed, shot.CloseUpPos, shot.CloseUpLook, 50f, shot.CloseUpTick);

            // The intro ends on a full black fade.
            opFadeCol = Color.black;
            opFade = 1f;
        }
    }
}
