/*
 * Builds and runs dungeon interiors for WorldMode: terrain helpers, loot chests, monster spawns,
 * portals, the camera ceiling, boss phases and completion. UpdateDungeon is the per-update entry.
 * It hides the upper layer by camera height, runs the raid or boss logic, and calls
 * DungeonComplete once the local dungeonBoss dies. DungeonComplete tells party members, then
 * places the giant chest, an optional heroic chest and a return portal. Shared state includes the
 * dFloor/dCeil grid, the dungeonRoot parent, the interactables and dungeonInteract lists, and rng.
 * Only the dungeon owner spawns monsters; OnDungeonCall lets followers descend or finish along
 * with the owner.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Picks one of three shade bands for a cell from smooth 2D noise, so that neighbouring
        /// cells tend to share a band.
        /// </summary>
        private int ShadeAt(int x, int z, float seed)
        {
            // The 0.18 step per cell keeps the noise slowly varying across the grid, and the seed
            // shifts both axes by the same amount.
            float n = Mathf.PerlinNoise(x * 0.18f + seed, z * 0.18f + seed);
            // Noise below 0.42 gives 0, below 0.62 gives 1, anything higher gives 2; for example n
            // = 0.5 yields 1.
            return n < 0.42f ? 0 : (n < 0.62f ? 1 : 2);
        }

        // Altura da rocha em volta do piso: acima do teto mais alto das células vizinhas.
        private float RockHeight(int x, int z, float seed)
        {
            // First pass: look for any floor cell in the 7x7 window around (x, z), skipping cells
            // outside the grid. The loop conditions stop the search as soon as one is found.
            bool nearFloor = false;
            for (int dz = -3; dz <= 3 && !nearFloor; dz++)
                for (int dx = -3; dx <= 3 && !nearFloor; dx++)
                {
                    int cx = x + dx, cz = z + dz;
                    if (cx >= 0 && cz >= 0 && cx < GridN && cz < GridN && dFloor[GI(cx, cz)]) nearFloor = true;
                }
            // Cells with no floor within 3 cells get a flat height of 6, whatever the ceilings
            // are.
            if (!nearFloor) return 6f;
            // Starting from TunCeil means the result is never below TunCeil + 3.
            float h = TunCeil;
            for (int dz = -3; dz <= 3; dz++)
                for (int dx = -3; dx <= 3; dx++)
                {
                    int cx = x + dx, cz = z + dz;
                    if (cx >= 0 && cz >= 0 && cx < GridN && cz < GridN)
                    {
                        int k = GI(cx, cz);
                        // Only floor cells raise the height. If dCeil is null, h stays at TunCeil.
                        if (dFloor[k] && dCeil != null) h = Mathf.Max(h, dCeil[k]);
                    }
                }
            // Example: TunCeil 5 and neighbouring floor ceilings of 4 and 7 give max 7, so the
            // rock rises to 10.
            return h + 3f;
        }

        /// <summary>
        /// Builds a three-cube chest under dungeonRoot and registers a one-use interactable that
        /// drops loot and gold when used.
        /// </summary>
        private void MakeSmallChest(Vector3 pos, int lvl)
        {
            var chest = VoxelFactory.Pivot(dungeonRoot, pos, "SmallChest");
            VoxelFactory.Cube(chest, new Vector3(0, 0.35f, 0), new Vector3(1.1f, 0.7f, 0.8f), VoxelFactory.Hex("8a5a32"), false, false, true);
            VoxelFactory.Cube(chest, new Vector3(0, 0.75f, 0), new Vector3(1.2f, 0.2f, 0.9f), VoxelFactory.Hex("c8a050"), false, false, true);
            VoxelFactory.Cube(chest, new Vector3(0, 0.45f, 0.41f), new Vector3(0.18f, 0.2f, 0.04f), VoxelFactory.Hex("fff1a8"), true);
            // Both lambdas capture this local flag. Once use sets it, available returns false and
            // the chest can't be opened again.
            bool open = false;
            var c = new Interactable { pos = pos, radius = 2.2f, prompt = "Abrir o baú",
                available = () => !open,
                use = () => {
                    open = true;
                    bool h = InstHeroic;
                    // Heroic instances raise the roll level by 4 and double the drops from 1 to 2.
                    int from = lvl + (h ? 4 : 0);
                    int drops = h ? 2 : 1;
                    for (int n = 0; n < drops; n++)
                    {
                        Rarity rr = h ? HeroRarity(from, false, true) : ItemGen.RollRarity(rng, from, false, true, false);
                        // Each drop has a 60% chance of being equipment; otherwise it is a rune,
                        // and both are rolled at the same level and rarity.
                        if (rng.NextDouble() < 0.6) DropItem(ItemGen.Equipment(rng, from, rr, null), pos);
                        else DropItem(ItemGen.Rune(rng, from, rr), pos);
                    }
                    // Example: lvl 5 in a normal run gives 20 + 20 = 40 gold; heroic uses from =
                    // 9, giving (20 + 36) * 2.5 = 140.
                    int gold = Mathf.RoundToInt((20 + from * 4) * (h ? 2.5f : 1f));
                    Save.gold += gold;
                    Fx.Text("+" + gold + " Ygras", pos + Vector3.up * 2f, Gui.Accent, 0.9f, 1.5f);
                    Sfx.Play(Snd.Coin, 0.8f, 1.1f, 0.06f);
                    // Only the visual is hidden. The interactable stays in both lists, but
                    // available now reports false.
                    chest.gameObject.SetActive(false);
                } };
            interactables.Add(c);
            dungeonInteract.Add(c);
        }

        // Monstro mais forte do conjunto.
        private static MonsterDef Strongest(List<MonsterDef> defs)
        {
            // Starts from the first entry, so the list must not be empty. Because the comparison
            // is a strict >, ties keep the earlier definition.
            MonsterDef b = defs[0];
            foreach (var d in defs) if (d.hp > b.hp) b = d;
            return b;
        }

        // Temas do interior das masmorras.
        private static void Palette(Zone z, out Color floor, out Color floor2, out Color wall, out Color wall2, out Color accent)
        {
            // Any zone without its own case falls to the default purple-stone theme.
            switch (z)
            {
                case Zone.Desert:  floor = VoxelFactory.Hex("8a5a3a"); floor2 = VoxelFactory.Hex("7a4e32"); wall = VoxelFactory.Hex("b5723b"); wall2 = VoxelFactory.Hex("9a5a32"); accent = VoxelFactory.Hex("ffd28a"); break;
                case Zone.Swamp:   floor = VoxelFactory.Hex("3a4a32"); floor2 = VoxelFactory.Hex("34422c"); wall = VoxelFactory.Hex("4a3b2e"); wall2 = VoxelFactory.Hex("3a2e24"); accent = VoxelFactory.Hex("3fe0c0"); break;
                case Zone.Ice:     floor = VoxelFactory.Hex("8fa7c4"); floor2 = VoxelFactory.Hex("8098b8"); wall = VoxelFactory.Hex("c8dcf0"); wall2 = VoxelFactory.Hex("a8c0dc"); accent = VoxelFactory.Hex("9fe8ff"); break;
                case Zone.Volcano: floor = VoxelFactory.Hex("3a2a2a"); floor2 = VoxelFactory.Hex("2e2222"); wall = VoxelFactory.Hex("2a2228"); wall2 = VoxelFactory.Hex("4a3030"); accent = VoxelFactory.Hex("ff7a2a"); break;
                case Zone.Crystal: floor = VoxelFactory.Hex("b8a8d8"); floor2 = VoxelFactory.Hex("a898c8"); wall = VoxelFactory.Hex("e8e0f4"); wall2 = VoxelFactory.Hex("c8b8e0"); accent = VoxelFactory.Hex("ffb8e8"); break;
                case Zone.Meadow:  floor = VoxelFactory.Hex("5a4a3a"); floor2 = VoxelFactory.Hex("4e4032"); wall = VoxelFactory.Hex("7a6a58"); wall2 = VoxelFactory.Hex("5f7a3e"); accent = VoxelFactory.Hex("ffd36a"); break;
                case Zone.Jungle:  floor = VoxelFactory.Hex("4a5a42"); floor2 = VoxelFactory.Hex("3e4e38"); wall = VoxelFactory.Hex("6e7a5a"); wall2 = VoxelFactory.Hex("3f7a3a"); accent = VoxelFactory.Hex("5affc8"); break;
                case Zone.Forest:  floor = VoxelFactory.Hex("4a3a2e"); floor2 = VoxelFactory.Hex("403226"); wall = VoxelFactory.Hex("5a4632"); wall2 = VoxelFactory.Hex("3a7a42"); accent = VoxelFactory.Hex("8aff6a"); break;
                default:           floor = VoxelFactory.Hex("3f3a52"); floor2 = VoxelFactory.Hex("37334a"); wall = VoxelFactory.Hex("5a5670"); wall2 = VoxelFactory.Hex("4a4660"); accent = VoxelFactory.Hex("b46bff"); break;
            }
        }

        /// <summary>
        /// Creates a dungeon monster and returns it, or returns null when this client doesn't own
        /// the dungeon, so callers must handle null.
        /// </summary>
        private Fighter SpawnDungeonMonster(MonsterDef def, int level, Vector3 pos, bool isBoss)
        {
            if (!DungeonOwnerIsMe) return null;
            // HeroLvAdd is added before InitMonster, so every stat derived from the level includes
            // it.
            level += HeroLvAdd;
            // The given height is discarded; monsters are placed just above the dungeon floor,
            // with bosses lifted a little more.
            pos.y = dungeonFloorY + (isBoss ? 0.6f : 0.15f);
            var go = new GameObject(def.name);
            go.transform.SetParent(dungeonRoot, true);
            go.transform.position = pos;
            var f = go.AddComponent<Fighter>();
            f.InitMonster(def, level, new MonsterBrain(def, pos));
            // Boss whose def is a dungeonBoss: x2.4; any other def used as boss: x12; regular
            // non-elite: x1.4; elite: unchanged.
            f.maxHp *= isBoss ? (def.dungeonBoss ? 2.4f : 12f) : (def.dungeonElite ? 1.0f : 1.4f);
            // HP is reset after scaling so the monster starts at full health under the new
            // maximum.
            f.hp = f.maxHp;
            f.damageMult *= isBoss ? 1.3f : (def.dungeonElite ? 1.0f : 1.15f);
            if (isBoss)
            {
                f.isBoss = true; f.displayName = "Guardião " + def.name;
                // The boss field is where UpdateDungeonBoss looks on clients without a local
                // dungeonBoss, filtering for remote dungeon-boss mobs.
                boss = f;
                // Oversized guardians scale their collision radius together with the model, so
                // hits and movement match the 1.6x size.
                if (!def.dungeonBoss) { go.transform.localScale = Vector3.one * 1.6f; f.bodyRadius *= 1.6f; }
                f.knockResist = 1f;
            }
            // Random initial facing on the ground plane so spawned groups don't all look the same
            // way.
            var ang = (float)rng.NextDouble() * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            fighters.Add(f); dungeonMonsters.Add(f);
            RegisterOwnedMob(f);
            // Instance difficulty is applied only outside corruption and open modes; the boss flag
            // is passed for both boss arguments.
            if (!inCorruption && !inOpen) ApplyInstDiff(f, isBoss, isBoss);
            return f;
        }

        /// <summary>
        /// Creates a flat glowing disc portal plus an interactable with the given prompt, action
        /// and optional availability check.
        /// </summary>
        private void MakeDungeonPortal(Vector3 pos, Color c, string prompt, System.Action use, System.Func<bool> available = null)
        {
            var tp = VoxelFactory.Pivot(dungeonRoot, pos, "Portal");
            var disc = VoxelFactory.Pivot(tp, new Vector3(0, 0.08f, 0), "Disc");
            // Rotated 90 degrees about X so the disc lies flat on the floor.
            disc.localRotation = Quaternion.Euler(90, 0, 0);
            disc.gameObject.AddComponent<RaidPortalFx>().Build(c, 0.42f, Color.Lerp(c, Color.white, 0.45f), true);
            var it = new Interactable { pos = pos, radius = 2.6f, prompt = prompt, use = use, available = available };
            interactables.Add(it); dungeonInteract.Add(it);
        }

        // Teto da câmera dentro da masmorra. Infinito = sem clamp.
        private float DungeonCamCeil()
        {
            // Without ceiling data or a player there is nothing to clamp against.
            if (dCeil == null || player == null) return float.PositiveInfinity;
            var pw = WorldCell(player.transform.position);
            float pc = TunCeil;                            // planejadas: grutas agrestes altas
            // The player's cell uses its own ceiling only if it lies inside the grid and is floor;
            // otherwise the TunCeil default stays.
            if (pw.x >= 0 && pw.y >= 0 && pw.x < GridN && pw.y < GridN && dFloor[GI(pw.x, pw.y)])
                pc = dCeil[GI(pw.x, pw.y)];
            // Câmera dando volta numa curva: a mais baixa entre ela e o herói, pra não
            // chocar com uma rocha de passagem.
            Vector3 cam = CameraRig.I ? CameraRig.I.transform.position : player.transform.position;
            var cw = WorldCell(cam);
            float cc = cw.x >= 0 && cw.y >= 0 && cw.x < GridN && cw.y < GridN && dFloor[GI(cw.x, cw.y)]
                ? dCeil[GI(cw.x, cw.y)] : TunCeil;
            // Example: player ceiling 5 and camera ceiling 3 give min 3 minus 1.2 = 1.8, which is
            // raised to the minimum of 2.6, so the cap is floor + 2.6.
            return dungeonFloorY + Mathf.Max(2.6f, Mathf.Min(pc, cc) - 1.2f);
        }

        /// <summary>
        /// Per-update entry for dungeon and raid interiors; it always runs the instance extras
        /// first, even outside a dungeon.
        /// </summary>
        private void UpdateDungeon()
        {
            UpdateInstExtras();
            if (inDungeon || inRaid)
            {
                if (dungeonUpper != null)
                {
                    var cam = Camera.main;
                    float floorY = inRaid ? CurRaidY : dungeonFloorY;
                    // The upper layer is cut away once the camera is more than 10.5 units above
                    // the active floor, except when both cutOn and summonCut are set.
                    bool cut = cam != null && cam.transform.position.y > floorY + 10f + 0.5f
                               && !(cutOn && summonCut);   // cortes: o teto corta em zoom baixo
                    // SetActive is called only when the layer's state must change, so the same
                    // state isn't set again on every update.
                    if (dungeonUpper.activeSelf == cut) dungeonUpper.SetActive(!cut);
                }
            }
            if (inRaid) { UpdateRaid(); }
            else if (inDungeon && dungeonDepth > 0)
            {
                UpdateDungeonBoss();
                // Depth 0 has no boss logic. DungeonComplete repeats its own guards, so reaching
                // this line twice still completes only once.
                if (!dungeonCleared && dungeonBoss != null && !dungeonBoss.IsAlive) DungeonComplete();
            }
        }

        private void DungeonComplete()
        {
            // These guards make completion run at most once per dungeon and never at depth 0, in
            // raids or in corruption.
            if (dungeonCleared || !inDungeon || inRaid || inCorruption || dungeonRoot == null || dungeonDepth == 0) return;
            dungeonCleared = true;
            Save.dungeonClears++;
            ChronOnDungeon(dungeonZone);
            // Seguidores do grupo ainda na masmorra: a vitória os traz também.
            if (WorldNet.Online && WorldNet.I != null && DungeonOwnerIsMe && InParty)
                foreach (uint id in PartyOthers())
                {
                    // The index is copied to a local before the lambda captures it. Act byte 1 is
                    // read as completion by OnDungeonCall on each follower.
                    int idx = dungeonIndex;
                    WorldNet.I.SendRelay(id, Pack((byte)MsgType.Dungeon, w => { w.Write((byte)1); w.Write(idx); w.Write((byte)dungeonDepth); }));
                }
            bool hero = InstHeroic;
            Fx.Banner(hero ? "MASMORRA HEROICA CONCLUÍDA!" : "MASMORRA CONCLUÍDA!",
                      hero ? "abra o baú do tesouro e o Baú Heroico" : "abra o baú do tesouro", Gui.Accent, 3f);
            Sfx.Play(Snd.Victory, 0.9f, 1f, 0f);
            // Baú legado: dourado, formoso, animado ao abrir
            Vector3 chestPos = dungeonBossRoom + new Vector3(0, 0, 5);
            // The treasure chest sits 5 units in +z from the boss room centre, at floor height.
            chestPos.y = dungeonFloorY;
            var chest = BuildGiantChest(chestPos);
            Fx.Pillar(chestPos, Gui.Accent, 9f, 2.2f, 1.6f);
            Fx.Ring(chestPos, 0.5f, Gui.Accent, 48, 9f, 0.2f, 0.3f, 0.7f);
            Fx.Shake(0.35f, 0.4f);
            // The prompt point is 1.6 units in front of the chest. dungeonChestOpen makes it
            // single-use, and loot level is DungeonLevel + 2, plus 4 when heroic.
            var ch = new Interactable { pos = chestPos + new Vector3(0, 0, -1.6f), radius = 3.4f,
                prompt = "Abrir o baú do tesouro",
                available = () => !dungeonChestOpen,
                use = () => { dungeonChestOpen = true; StartCoroutine(OpenGiantChest(chest, chestPos, DungeonLevel(dungeonZone) + 2 + (hero ? 4 : 0))); } };
            interactables.Add(ch);
            dungeonInteract.Add(ch);
            // Masmorra heroica: um Baú Heroico ao lado do legado (mais itens, dourado)
            if (hero) MakeHeroChest(dungeonBossRoom + new Vector3(7, 0, 5), DungeonLevel(dungeonZone) + 2 + 4, false);
            // The return portal's callback checks inDungeon again, because StartRift runs it
            // later, when the player may already have left.
            MakeDungeonPortal(dungeonBossRoom + new Vector3(0, 0, -6), VoxelFactory.Hex("ffd37a"), "Voltar à superfície",
                () => StartRift(() => { if (inDungeon) LeaveDungeon(true); }, 1), null);
        }

        // ---------- Masmorra em grupo: descer/voltar junto com o líder ----------

        private void OnDungeonCall(uint from, System.IO.BinaryReader r)
        {
            // Message layout: action byte, dungeon index as Int32, depth as one byte. Actions 2
            // and up go to OnInstCall with the same reader.
            byte act = r.ReadByte(); int idx = r.ReadInt32(); int depth = r.ReadByte();
            if (act >= 2) { OnInstCall(from, act, idx, depth, r); return; }
            // Calls are ignored unless this client is in the same dungeon as the sender and the
            // sender is its owner.
            if (!inDungeon || inRaid || from != dungeonOwner || idx != dungeonIndex || player == null) return;
            // Action 0 only moves followers downward. The rift callback checks the conditions
            // again before calling GoToDepth.
            if (act == 0 && dungeonDepth < depth)            // líder desceu mais fundo
                { AddChat("Grupo", "O líder desceu às profundezas — o grupo vai junto.", PartyCol);
                  StartRift(() => { if (inDungeon && !inRaid && dungeonDepth < depth) GoToDepth(depth); }, 1); }
            else if (act == 1 && dungeonDepth == depth) DungeonComplete();   // chegaram juntos ao fim
        }

        /// <summary>
        /// Runs boss announcements and HP phases. The owner also summons guards and applies enrage
        /// stats; other clients only show effects.
        /// </summary>
        private void UpdateDungeonBoss()
        {
            if (dungeonCleared || dungeonDepth == 0 || player == null) return;
            // Clients without a local dungeonBoss fall back to the replicated boss, but only if it
            // is a remote mob whose def is a dungeon boss.
            Fighter b = dungeonBoss != null ? dungeonBoss
                      : (boss != null && boss.remoteMob && boss.monsterDef != null && boss.monsterDef.dungeonBoss) ? boss : null;
            if (b == null || !b.IsAlive) return;
            bool authority = b == dungeonBoss;            // o dono roda a fase / invoca reforços
            // The announcement fires once, when the player first comes within 24 horizontal units
            // of the boss.
            if (!bossAnnounced
                && Combat.Flat(player.transform.position - b.transform.position).magnitude < 24f)
            {
                bossAnnounced = true;
                Fx.Banner(b.displayName.ToUpperInvariant(), "chefe da masmorra · prepare-se", b.monsterDef.fx, 3f);
                Sfx.Play(Snd.Gong, 0.9f, 0.8f, 0f);
                Fx.Shake(0.4f, 0.5f);
                Fx.Ring(b.transform.position, 1f, b.monsterDef.fx, 56, 12f, 0.2f, 0.35f, 0.8f);
            }
            float f = b.HpFrac;
            // Phases: 0 goes to 1 below 70% HP with 2 guards, 1 goes to 2 below 50% with enrage,
            // and 2 goes to 3 below 35% with 3 guards. A hit from 80% to 30% moves to phase 2 in
            // this update; the last summon waits until the next update.
            if ((bossPhase == 0 && f < 0.7f) || (bossPhase == 2 && f < 0.35f))
            {
                bossPhase++;
                int count = bossPhase == 1 ? 2 : 3;        // invocação maior na fase final
                Vector3 o = b.transform.position;
                // authority is part of the loop condition, so on other clients the loop runs zero
                // times, while the banner and sound below still play.
                for (int k = 0; k < count && authority && dungeonBossDefs != null && dungeonBossDefs.Count > 0; k++)
                {
                    // Guards are spread evenly around the boss at radius 7; the random offset
                    // rotates the whole ring by up to one radian.
                    float a = (float)k / count * Mathf.PI * 2f + UnityEngine.Random.value;
                    Vector3 sp = o + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 7f;
                    // The spawn may return null on a client that doesn't own the dungeon, which
                    // the null check below handles.
                    var ad = SpawnDungeonMonster(dungeonBossDefs[rng.Next(dungeonBossDefs.Count)], dungeonBossLvl, sp, false);
                    // The warp effect uses floor height, separate from the height the spawn method
                    // picks for the monster.
                    sp.y = dungeonFloorY;
                    using (NetSync.Local()) Fx.Warp(sp, b.monsterDef.fx, true);
                    if (ad != null) ad.gameObject.AddComponent<WarpPop>().Restart(0.5f);
                }
                Fx.Banner("REFORÇOS!", b.displayName + " chama sua guarda de elite", b.monsterDef.fx, 2.2f);
                Sfx.Play(Snd.Vortex, 0.8f, 0.9f, 0f);
            }
            if (bossPhase == 1 && f < 0.5f)
            {
                bossPhase = 2;
                if (authority)
                {
                    // Enrage stats change only on the authority, which owns the boss's combat.
                    // Other clients show the visual effects only.
                    b.damageMult *= 1.3f; b.cooldownMult *= 0.8f;
                    b.moveMult *= 1.1f;
                }
                Fx.Banner("FÚRIA!", b.displayName + " fica enfurecido", new Color(1f, 0.3f, 0.25f), 2.2f);
                Fx.Burst(b.transform.position + Vector3.up * 2, new Color(1f, 0.3f, 0.25f), 40, 9f, 0.18f, 0.8f, 14f, 0.6f);
                Fx.Ring(b.transform.position, 1f, new Color(1f, 0.3f, 0.25f), 48, 11f, 0.2f, 0.3f, 0.6f);
                Fx.Shake(0.5f, 0.5f);
                Sfx.Play(Snd.UltBoom, 0.8f, 0.8f, 0f);
            }
        }

        /// <summary>
        /// Builds the giant treasure chest and keeps its moving parts (body, inner, lid, orbit,
        /// light) in a GiantChest for the opening animation.
        /// </summary>
        private GiantChest BuildGiantChest(Vector3 pos)
        {
            var g = new GiantChest();
            System.Func<string, Color> H = VoxelFactory.Hex;
            var wood = H("6a4024"); var woodD = H("5a3520");
            var gold = H("e8b84a"); var goldL = H("ffd977");
            var stone = H("5a5670"); var stoneL = H("6e6a86");
            var crystal = H("b46bff");

            g.root = VoxelFactory.Pivot(dungeonRoot, pos, "GiantChest");

            // Plataforma de pedra em degraus.
            VoxelFactory.Cube(g.root, new Vector3(0, 0.15f, 0), new Vector3(5.2f, 0.3f, 4f), stone);
            VoxelFactory.Cube(g.root, new Vector3(0, 0.42f, 0), new Vector3(4.4f, 0.24f, 3.3f), stoneL);
            VoxelFactory.Cube(g.root, new Vector3(0, 0.31f, -2.02f), new Vector3(5.2f, 0.04f, 0.06f), gold, true);
            // urnas de bronze nos cantos da plataforma
            for (int a = -1; a <= 1; a += 2)
                for (int b = -1; b <= 1; b += 2)
                    VoxelFactory.Cube(g.root, new Vector3(a * 2.45f, 0.36f, b * 1.85f), new Vector3(0.3f, 0.12f, 0.3f), goldL, true);

            // The body pivot sits at 0.54, the top of the upper platform step (0.42 centre plus
            // half of its 0.24 height).
            g.body = VoxelFactory.Pivot(g.root, new Vector3(0, 0.54f, 0), "Body");
            var body = g.body;
            VoxelFactory.Cube(body, new Vector3(0, 0.8f, 0), new Vector3(3.4f, 1.6f, 2.2f), wood, false, false, true);
            // tábuas horizontais do corpo
            for (int i = 0; i < 3; i++)
                VoxelFactory.Cube(body, new Vector3(0, 0.3f + i * 0.5f, -1.11f), new Vector3(3.3f, 0.06f, 0.02f), woodD, false, false, true);
            foreach (float x in new[] { -1.15f, 1.15f })          // réguas-cava das laterais
            {
                VoxelFactory.Cube(body, new Vector3(x, 0.8f, 0), new Vector3(0.22f, 1.64f, 2.26f), gold, false, false, true);
                VoxelFactory.Cube(body, new Vector3(x, 0.55f, -1.14f), new Vector3(0.1f, 0.1f, 0.04f), goldL, true);
                VoxelFactory.Cube(body, new Vector3(x, 1.15f, -1.14f), new Vector3(0.1f, 0.1f, 0.04f), goldL, true);
            }
            // cantoneiras verticais de bronze nos quatro cantos do corpo
            for (int a = -1; a <= 1; a += 2)
                for (int b = -1; b <= 1; b += 2)
                {
                    VoxelFactory.Cube(body, new Vector3(a * 1.68f, 0.8f, b * 1.08f), new Vector3(0.16f, 1.66f, 0.16f), gold, false, false, true);
                    VoxelFactory.Cube(body, new Vector3(a * 1.7f, 0.06f, b * 1.1f), new Vector3(0.3f, 0.12f, 0.3f), goldL);
                }
            // base dourada e faixas douradas horizontais
            VoxelFactory.Cube(body, new Vector3(0, 0.05f, 0), new Vector3(3.5f, 0.1f, 2.3f), gold);
            VoxelFactory.Cube(body, new Vector3(0, 1.58f, 0), new Vector3(3.48f, 0.08f, 2.28f), gold);
            foreach (float x in new[] { -1.78f, 1.78f })
            {
                VoxelFactory.Cube(body, new Vector3(x, 1.05f, -0.3f), new Vector3(0.1f, 0.4f, 0.1f), goldL);
                VoxelFactory.Cube(body, new Vector3(x, 1.05f, 0.3f), new Vector3(0.1f, 0.4f, 0.1f), goldL);
                VoxelFactory.Cube(body, new Vector3(x * 1.02f, 0.85f, 0), new Vector3(0.1f, 0.1f, 0.7f), goldL);
            }
            VoxelFactory.Cube(body, new Vector3(0, 1.2f, -1.16f), new Vector3(0.7f, 0.8f, 0.1f), gold);     // trava frontal
            VoxelFactory.Cube(body, new Vector3(0, 1.28f, -1.22f), new Vector3(0.32f, 0.32f, 0.06f), crystal, true);
            VoxelFactory.Cube(body, new Vector3(0, 0.95f, -1.22f), new Vector3(0.1f, 0.2f, 0.04f), H("1a1020"), true);  // buraco da fechadura

            // Interior: fundo dourado coberto de pedras brilhantes
            g.inner = VoxelFactory.Pivot(body, new Vector3(0, 1.5f, 0), "Inner");
            VoxelFactory.Cube(g.inner, Vector3.zero, new Vector3(3.1f, 0.06f, 1.9f), goldL, true);
            // The fixed seed gives the same gem layout in every chest, independent of the run's
            // rng.
            var rng2 = new System.Random(77);
            for (int i = 0; i < PObsidian; i++)
            {
                // Positions span x in -1.3..1.3 and z in -0.75..0.75, which keeps the gems inside
                // the 3.1 x 1.9 inner floor.
                var lp = new Vector3((float)rng2.NextDouble() * 2.6f - 1.3f, 0.05f + (float)rng2.NextDouble() * 0.12f,
                    (float)rng2.NextDouble() * 1.5f - 0.75f);
                // Colour rule: every 5th gem is cyan; otherwise every 7th is crystal; the rest are
                // light gold. Index 0 is cyan.
                VoxelFactory.Cube(g.inner, lp, new Vector3(0.22f, 0.07f, 0.22f),
                    i % 5 == 0 ? H("8af0ff") : (i % 7 == 0 ? crystal : goldL), true);
            }

            // Tampa = a arca: faixas, baú gravado e cantos dourados (abre para trás)
            g.lid = VoxelFactory.Pivot(body, new Vector3(0, 1.6f, 1.12f), "Lid");
            var lid = g.lid;
            // The lid pivot sits on the rear top edge (z 1.12), and its cubes are offset by -1.12
            // to cover the body, so rotating the pivot swings the lid backward.
            VoxelFactory.Cube(lid, new Vector3(0, 0.22f, -1.12f), new Vector3(3.5f, 0.44f, 2.3f), wood, false, false, true);
            VoxelFactory.Cube(lid, new Vector3(0, 0.56f, -1.12f), new Vector3(3.3f, 0.26f, 1.9f), woodD, false, false, true);
            VoxelFactory.Cube(lid, new Vector3(0, 0.76f, -1.12f), new Vector3(3f, 0.16f, 1.2f), wood, false, false, true);
            foreach (float x in new[] { -1.15f, 1.15f })
                VoxelFactory.Cube(lid, new Vector3(x, 0.4f, -1.12f), new Vector3(0.24f, 0.86f, 2.36f), gold, false, false, true);
            VoxelFactory.Cube(lid, new Vector3(0, 0.03f, -1.12f), new Vector3(3.56f, 0.08f, 2.36f), gold);
            VoxelFactory.Cube(lid, new Vector3(0, 0.88f, -1.12f), new Vector3(0.5f, 0.12f, 0.5f), goldL);
            VoxelFactory.Cube(lid, new Vector3(0, 1.02f, -1.12f), new Vector3(0.26f, 0.2f, 0.26f), crystal, true).transform.localRotation = Quaternion.Euler(0, 45, 0);
            // The handle lies at z -2.3, the front edge of the lid when it is closed.
            VoxelFactory.Cube(lid, new Vector3(0, 0.12f, -2.3f), new Vector3(0.5f, 0.3f, 0.08f), gold);   // maçaneta

            // Brasa giratória + luz âmbar sobre o baú
            g.orbit = VoxelFactory.Pivot(g.root, new Vector3(0, 3.4f, 0), "Orbit");
            // Ten cubes on a ring of radius 2.2; sin(2a) gives each cube a small height wave of
            // plus or minus 0.25.
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                var cube = VoxelFactory.Cube(g.orbit,
                    new Vector3(Mathf.Cos(a) * 2.2f, Mathf.Sin(a * 2f) * 0.25f, Mathf.Sin(a) * 2.2f),
                    Vector3.one * (i % 2 == 0 ? 0.14f : 0.09f), i % 3 == 0 ? H("fff1a8") : goldL, true, false, false);
                cube.transform.localRotation = Quaternion.Euler(45, a * Mathf.Rad2Deg, 45);
            }
            // The Spinner turns only the orbit pivot, so the ring revolves around the chest while
            // the rest stays still.
            g.orbit.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 24f, 0);
            var lg = new GameObject("ChestLight"); lg.transform.SetParent(g.root, false);
            lg.transform.localPosition = new Vector3(0, 3f, -1.5f);
            g.light = lg.AddComponent<Light>();
            g.light.type = LightType.Point; g.light.color = H("ffd37a");
            // The light casts no shadows.
            g.light.range = 11f; g.light.intensity = 1.4f; g.light.shadows = LightShadows.None;
            return g;
        }
    }
}
