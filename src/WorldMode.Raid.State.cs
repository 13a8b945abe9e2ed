/*
 * Holds the state of the raid instance in progress: which raid it is, who leads it, its
 * difficulty, its 2 m cell grid and its palettes. It also builds the instance. The corridor,
 * shrine and throne-hall builders append boxes to lists passed in by the caller, and each
 * placement goes through MarkRaidDecor. The corridor pass skips cells already in rdUsed, so the
 * order of the passes decides which decoration claims a spot. Monsters and the heroic chest are
 * parented under dungeonRoot and registered in the fighter and interactable lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- raide atual ----
        int raidKind;                   // 0 Catacumbas de Morthak · 1 Tumba de Gelo
        uint raidOwner;                 // quem conduz (líder do grupo; 0 offline)
        int instDiff;                   // 0 normal · 1 heroico
        Vector3 raidOrigin;             // centro da grade RN×RN
        Vector3 raidBossHall;           // centro da sala do trono
        RaidAtmos raidAtmos;
        bool raidCleared, raidChestOpen, raidBossSpawned;
        int raidPhaseShown;             // avisos de fase do chefe já mostrados (1 = 60%, 2 = 30%)

        // ---- grade da raide (células de 2 m) ----
        bool rHero;                     // grade heroica (maior)
        bool[] rFloor;                  // piso
        float[] rCeil;                  // teto acima de CurRaidY em cada piso
        byte[] rWing;                   // ala + 1 de cada célula (0 = nenhuma)

        // ---- alturas e alas ----
        const float RaidY = -1300f;     // as duas raides ficam bem abaixo das masmorras e da Corrupção
        const float IceRaidY = -1600f;
        /// <summary>
        /// Both tables list four wings in the same order, one table per raid kind.
        /// </summary>
        static readonly string[] RaidWings = { "Salão das Tochas", "Ala da Praga", "Ala dos Lamentos", "Ala do Necromante" };
        static readonly string[] IceWings = { "Átrio Congelado", "Jardim de Gelo", "Ala da Aurora", "Ala do Rei do Inverno" };

        // ---- decoração macabra das Catacumbas ----
        RdPools rdPools;                // manchas de luz no chão e nas paredes
        List<WorldGen.Box> rdPortal;    // caixas do portal da raide (um objeto só)
        uint rdS;                       // sorteio determinístico (RdR)
        static readonly Color RdBone = VoxelFactory.Hex("d8cba8");
        static readonly Color RdBoneD = VoxelFactory.Hex("a2927a");
        static readonly Color RdIron = VoxelFactory.Hex("4a4650");
        static readonly Color RdIronD = VoxelFactory.Hex("2c2931");
        static readonly Color RdSteel = VoxelFactory.Hex("9aa0aa");
        static readonly Color RdHole = VoxelFactory.Hex("0c0a0e");
        static readonly Color RdChar = VoxelFactory.Hex("1c1816");
        static readonly Color RdBlood = VoxelFactory.Hex("7a1416");
        static readonly Color RdBloodD = VoxelFactory.Hex("4a0a0e");
        const int CommTitleMaxC = 60;   // também o modo de brilho "forte" das runas da raide
        const float ColoArena = 14.5f;

        // ---- Tumba de Gelo ----
        RdPools iceGlow;
        static readonly Color IceGlowC = VoxelFactory.Hex("7fe8ff");
        static readonly Color IceGlowW = VoxelFactory.Hex("dcf8ff");
        static readonly Color IceSculpt = VoxelFactory.Hex("a8d8f0");
        static readonly Color IceSculpt2 = VoxelFactory.Hex("c8ecff");
        static readonly Color IceDeep = VoxelFactory.Hex("3a7aa8");
        static readonly Color IceLilac = VoxelFactory.Hex("c8a8ff");
        static readonly Color IceMint = VoxelFactory.Hex("9affd8");

        // ---- consultas do salão (DecorateRaidHall) ----
        // ponto sobre piso da raide
        bool Acc(Vector3 p, ref float cut) => RdFl(p);

        // altura do teto sobre o piso no ponto
        float GoMul(Vector3 p, ref float cut) => RdCeil(p);

        // caixa do salão: a parte acima do corte não colide
        void AddBox(List<WorldGen.Box> to, Vector3 min, Vector3 max, Color col, bool collide, bool glow, ref float cut)
        {
            // A collidable box is split only when it crosses the cut by more than 0.01 on both
            // sides. For example, with min.y 0, max.y 5 and cut 3, the part from 0 to 3 collides
            // and the part from 3 to 5 does not. The tolerance keeps a box whose face lies on the
            // cut from producing a zero-height sliver.
            if (collide && max.y > cut + 0.01f && min.y < cut - 0.01f)
            {
                to.Add(new WorldGen.Box { min = min, max = new Vector3(max.x, cut, max.z), col = col, collide = true, glow = glow });
                to.Add(new WorldGen.Box { min = new Vector3(min.x, cut, min.z), max = max, col = col, collide = false, glow = glow });
                return;
            }
            // A box that is not split collides only if it was asked to and its bottom is below the
            // cut. A box lying wholly above the cut never collides.
            to.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide && min.y < cut, glow = glow });
        }

        /// <summary>
        /// x and z are grid cells, compared against each room's centre cell and its half extents,
        /// borders included. Every room is checked in turn.
        /// </summary>
        bool InRaidRoom(int x, int z)
        {
            foreach (var rm in raidRooms)
                if (Mathf.Abs(x - rm.c.x) <= rm.hw && Mathf.Abs(z - rm.c.y) <= rm.hh) return true;
            return false;
        }

        // corredores das Catacumbas: ossos no chão, tochas e grades nas paredes
        void DecorateRaidCorridors(System.Random rng, List<WorldGen.Box> deco)
        {
            float Y = CurRaidY;
            Color torch = VoxelFactory.Hex("ffb04a");
            // The outer ring of cells is skipped, so the x±1 and z±1 neighbour lookups below stay
            // inside the grid.
            for (int z = 1; z < RN - 1; z++)
                for (int x = 1; x < RN - 1; x++)
                {
                    // The cell is skipped if it is not floor, lies inside a room, or was already
                    // claimed by earlier decoration.
                    if (!RFl(x, z) || InRaidRoom(x, z) || rdUsed.Contains(RI(x, z))) continue;
                    double roll = rng.NextDouble();
                    // About 6% of corridor cells get anything. The same roll is reused below, so
                    // rolls under 0.025 become torches, but only beside a wall. Every other
                    // decorated cell gets bones.
                    if (roll > 0.06) continue;
                    Vector3 c = RW(x, z);
                    // The wall direction is the first non-floor neighbour in the order +x, -x, +z,
                    // -z. z is looked at only when neither x neighbour is a wall.
                    int wx = !RFl(x + 1, z) ? 1 : !RFl(x - 1, z) ? -1 : 0;
                    int wz = wx == 0 ? (!RFl(x, z + 1) ? 1 : !RFl(x, z - 1) ? -1 : 0) : 0;
                    if ((wx != 0 || wz != 0) && roll < 0.025)
                    {
                        // tocha na parede
                        Vector3 w = c + new Vector3(wx, 0f, wz) * 0.85f;
                        deco.Add(new WorldGen.Box { min = new Vector3(w.x - 0.08f, Y + 1.6f, w.z - 0.08f), max = new Vector3(w.x + 0.08f, Y + 2.3f, w.z + 0.08f), col = RdIronD });
                        deco.Add(new WorldGen.Box { min = new Vector3(w.x - 0.12f, Y + 2.3f, w.z - 0.12f), max = new Vector3(w.x + 0.12f, Y + 2.6f, w.z + 0.12f), col = torch, glow = true });
                    }
                    else
                    {
                        // ossos espalhados
                        for (int k = 0; k < 3; k++)
                        {
                            // Each bone is offset by up to ±0.7 m from the cell centre and laid
                            // along x or z at random.
                            float ox = (float)rng.NextDouble() * 1.4f - 0.7f, oz = (float)rng.NextDouble() * 1.4f - 0.7f;
                            bool along = rng.NextDouble() < 0.5;
                            Vector3 h = along ? new Vector3(0.35f, 0f, 0.06f) : new Vector3(0.06f, 0f, 0.35f);
                            // Only the first of the three bones uses the lighter bone colour.
                            deco.Add(new WorldGen.Box { min = new Vector3(c.x + ox - h.x, Y, c.z + oz - h.z), max = new Vector3(c.x + ox + h.x, Y + 0.08f, c.z + oz + h.z), col = k == 0 ? RdBone : RdBoneD });
                        }
                        if (rng.NextDouble() < 0.3)
                            deco.Add(new WorldGen.Box { min = new Vector3(c.x - 0.16f, Y, c.z - 0.14f), max = new Vector3(c.x + 0.16f, Y + 0.26f, c.z + 0.18f), col = RdBone });
                    }
                    // Registers the spot through MarkRaidDecor. The second argument is 0 here, 1
                    // for shrines and braziers, and 4 for the throne dais.
                    MarkRaidDecor(c, 0);
                }
        }

        // santuários de retorno: um na entrada e um em cada sala de subchefe
        void BuildRaidShrines()
        {
            // The lists are cleared before rebuilding so shrines don't pile up across instances,
            // and -1 leaves no shrine lit.
            raidShrines.Clear(); raidShrineFx.Clear(); raidShrineLit = -1;
            Color glow = IceRaid ? IceGlowC : VoxelFactory.Hex("7affc8");
            foreach (var rm in raidRooms)
            {
                // Only the entrance room and mini-boss rooms get a shrine.
                if (!rm.entrance && !rm.miniboss) continue;
                // hw counts 2 m cells, so hw*2-4 puts the shrine 4 m short of the room's +x wall.
                // For example, hw 5 puts it 6 m from the centre.
                Vector3 p = rm.center + new Vector3(rm.hw * 2f - 4f, 0f, 0f);
                p.y = CurRaidY;
                // If that spot is not floor, the shrine moves to 3 m on +z from the centre, and
                // that spot is not checked.
                if (!RdFl(p)) p = new Vector3(rm.center.x, CurRaidY, rm.center.z + 3f);
                var s = VoxelFactory.Pivot(dungeonRoot, p, "RaidShrine");
                VoxelFactory.Cube(s, new Vector3(0f, 0.2f, 0f), new Vector3(1.6f, 0.4f, 1.6f), VoxelFactory.Hex("2e2934"), false, true);
                VoxelFactory.Cube(s, new Vector3(0f, 0.75f, 0f), new Vector3(0.7f, 0.7f, 0.7f), VoxelFactory.Hex("3a3440"), false, true);
                var fx = VoxelFactory.Pivot(s, new Vector3(0f, 1.7f, 0f), "Cristal");
                VoxelFactory.Cube(fx, Vector3.zero, new Vector3(0.4f, 0.8f, 0.4f), glow, true, false, false, "v", false, true);
                var sp = fx.gameObject.AddComponent<Spinner>(); sp.speed = new Vector3(0f, 40f, 0f); sp.bobAmount = 0.12f; sp.bobSpeed = 1.4f;
                // raidShrines and raidShrineFx are filled together, so index i in each refers to
                // the same shrine.
                raidShrines.Add(p);
                raidShrineFx.Add(fx);
                MarkRaidDecor(p, 1);
            }
        }

        // sala do trono: estrado com degraus no fundo, o trono, colunas e braseiros
        void DecorateThroneHall(RaidRoom room, System.Random r, List<WorldGen.Box> boxes, List<WorldGen.Box> deco)
        {
            float Y = CurRaidY;
            Vector3 c = room.center;
            // back is 6 m in from the room's +z wall. The dais, throne and bone scatter are all
            // measured from it.
            float back = c.z + room.hh * 2f - 6f;
            Color stone = VoxelFactory.Hex("2e2934"), stone2 = VoxelFactory.Hex("3d3645"), gold = VoxelFactory.Hex("c9a24a");
            Color flame = RaidFlameCol(room.wing);
            for (int s = 0; s < 3; s++)
            {
                // Three steps. Each is 1.5 m narrower, starts 1.2 m further back and reaches
                // back+2. Their tops are Y+0.4, Y+0.8 and Y+1.2. For example, step 0 is 7 m
                // half-wide from back-5, and step 2 is 4 m half-wide from back-2.6.
                float hw = 7f - s * 1.5f, z0 = back - 5f + s * 1.2f;
                boxes.Add(new WorldGen.Box { min = new Vector3(c.x - hw, Y, z0), max = new Vector3(c.x + hw, Y + 0.4f * (s + 1), back + 2f), col = s % 2 == 0 ? stone : stone2, collide = true });
            }
            // Y+1.2 is the top of the highest step, so the throne seat rests on it.
            float ty = Y + 1.2f;
            // Only the seat collides. The backrest, gold trim, armrests and bone spikes go into
            // deco.
            boxes.Add(new WorldGen.Box { min = new Vector3(c.x - 1.4f, ty, back - 0.6f), max = new Vector3(c.x + 1.4f, ty + 1f, back + 0.8f), col = stone2, collide = true });
            deco.Add(new WorldGen.Box { min = new Vector3(c.x - 1.4f, ty + 1f, back + 0.4f), max = new Vector3(c.x + 1.4f, ty + 4.5f, back + 0.9f), col = stone });
            deco.Add(new WorldGen.Box { min = new Vector3(c.x - 1.6f, ty + 4.5f, back + 0.3f), max = new Vector3(c.x + 1.6f, ty + 4.8f, back + 1f), col = gold });
            for (int sd = -1; sd <= 1; sd += 2)
            {
                deco.Add(new WorldGen.Box { min = new Vector3(c.x + sd * 1.4f - 0.3f, ty + 1f, back - 0.6f), max = new Vector3(c.x + sd * 1.4f + 0.3f, ty + 2f, back + 0.9f), col = stone2 });
                deco.Add(new WorldGen.Box { min = new Vector3(c.x + sd * 1.6f - 0.15f, ty + 4.8f, back + 0.5f), max = new Vector3(c.x + sd * 1.6f + 0.15f, ty + 5.6f, back + 0.8f), col = RdBone });
            }
            for (int i = 0; i < 3; i++)
            {
                // Three column rows along z, starting 8 m in from the -z wall and spaced by 0.6 of
                // the room depth less 8. For example, hh 10 gives c.z-12, c.z-4.8 and c.z+2.4.
                float pz = c.z - room.hh * 2f + 8f + i * (room.hh * 2f - 8f) * 0.6f;
                for (int sd = -1; sd <= 1; sd += 2)
                {
                    // Columns stand 5 m in from each side wall. Any that land off the floor are
                    // dropped.
                    Vector3 p = new Vector3(c.x + sd * (room.hw * 2f - 5f), Y, pz);
                    if (!RdFl(p)) continue;
                    // A column reaches the ceiling but never rises more than 18 m.
                    float top = Mathf.Min(RdCeil(p), 18f);
                    boxes.Add(new WorldGen.Box { min = new Vector3(p.x - 1f, Y, p.z - 1f), max = new Vector3(p.x + 1f, Y + top, p.z + 1f), col = stone, collide = true });
                    deco.Add(new WorldGen.Box { min = new Vector3(p.x - 0.5f, Y, p.z - 0.5f), max = new Vector3(p.x + 0.5f, Y + 1.1f, p.z + 0.5f), col = RdIronD });
                    // Each brazier flame is shifted 1.6 m from its column toward the middle of the
                    // room.
                    deco.Add(new WorldGen.Box { min = new Vector3(p.x - 0.4f - sd * 1.6f, Y + 1.1f, p.z - 0.4f), max = new Vector3(p.x + 0.4f - sd * 1.6f, Y + 1.5f, p.z + 0.4f), col = flame, glow = true });
                    MarkRaidDecor(p, 1);
                }
            }
            for (int k = 0; k < 8; k++)
            {
                // Eight bones are spread across up to ±1.5·hw m on x and 6 to 12 m in front of
                // back.
                float x = c.x + ((float)r.NextDouble() - 0.5f) * room.hw * 3f, z = back - 6f - (float)r.NextDouble() * 6f;
                deco.Add(new WorldGen.Box { min = new Vector3(x - 0.3f, Y, z - 0.08f), max = new Vector3(x + 0.3f, Y + 0.08f, z + 0.08f), col = RdBone });
            }
            MarkRaidDecor(new Vector3(c.x, Y, back - 2f), 4);
        }

        // monstro da raide: nasce na instância, some com ela e entra na sincronia do dono
        Fighter SpawnRaidMonster(int id, int level, Vector3 p)
        {
            // An unknown id or a missing instance root yields null, so callers must check the
            // result.
            MonsterDef def = MonsterDefs.Get(id);
            if (def == null || dungeonRoot == null) return null;
            var go = new GameObject(def.name);
            go.transform.SetParent(dungeonRoot, true);
            go.transform.position = p;
            Fighter f = go.AddComponent<Fighter>();
            // Heroic instances add 5 levels. The level never drops below 1.
            f.InitMonster(def, Mathf.Max(1, level + (InstHeroic ? 5 : 0)), new MonsterBrain(def, p));
            // Facing uses UnityEngine.Random, not a seeded generator, so it differs between runs.
            float a = Random.value * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            fighters.Add(f);
            dungeonMonsters.Add(f);
            RegisterOwnedMob(f, -1);
            go.AddComponent<WarpPop>().Restart(0.4f);
            return f;
        }

        // Baú Heroico: dourado, três itens de raridade heroica, runas e muito ouro
        void MakeHeroChest(Vector3 pos, int lvl, bool raid)
        {
            var chest = VoxelFactory.Pivot(dungeonRoot, pos, "HeroChest");
            Color gold = VoxelFactory.Hex("ffd24a");
            VoxelFactory.Cube(chest, new Vector3(0, 0.45f, 0), new Vector3(1.5f, 0.9f, 1f), VoxelFactory.Hex("5a2a6a"), false, false, true);
            VoxelFactory.Cube(chest, new Vector3(0, 0.98f, 0), new Vector3(1.6f, 0.26f, 1.1f), gold, false, false, true);
            VoxelFactory.Cube(chest, new Vector3(0, 0.55f, 0.51f), new Vector3(0.24f, 0.28f, 0.05f), VoxelFactory.Hex("fff1a8"), true);
            // open is captured by the closures, so each chest has its own flag. After use,
            // available stays false.
            bool open = false;
            var c = new Interactable { pos = pos, radius = 2.6f, prompt = "Abrir o Baú Heroico",
                available = () => !open,
                use = () =>
                {
                    open = true;
                    // A raid chest drops 3 items and a dungeon chest drops 2.
                    int drops = raid ? 3 : 2;
                    for (int n = 0; n < drops; n++)
                    {
                        Rarity rr = HeroRarity(lvl, n == 0, !raid);
                        // Every drop but the last is equipment. The last is equipment or a rune,
                        // 50/50. A raid chest therefore gives two pieces of equipment and then a
                        // coin flip.
                        if (n < drops - 1 || rng.NextDouble() < 0.5) DropItem(ItemGen.Equipment(rng, lvl, rr, null), pos);
                        else DropItem(ItemGen.Rune(rng, lvl, rr), pos);
                    }
                    // Gold scales with level and source. At level 20 that is (60+200)·3 = 780 in a
                    // raid and 520 otherwise.
                    int g = Mathf.RoundToInt((60 + lvl * 10) * (raid ? 3f : 2f));
                    Save.gold += g;
                    Fx.Text("+" + g + " Ygras", pos + Vector3.up * 2f, Gui.Accent, 0.9f, 1.5f);
                    Fx.Burst(pos + Vector3.up, gold, 24, 6f, 0.12f, 0.8f, -1f, 0.7f);
                    Sfx.Play(Snd.Coin, 0.9f, 1f, 0.06f);
                    // The model is only hidden. The interactable remains but is no longer
                    // available.
                    chest.gameObject.SetActive(false);
                    WorldSave.Save();
                } };
            // Registered in the general interactable list and also in dungeonInteract.
            interactables.Add(c);
            dungeonInteract.Add(c);
        }
    }
}
