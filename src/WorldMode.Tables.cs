/*
 * Gathers fields and tables for many world systems, plus the few methods that act on them. On the
 * raid side, UpdateRaidShrines lights a shrine near the player and stores the dungeon checkpoint,
 * and ActivateRaidRooms wakes each room the player nears, spawning packs, minibosses or the final
 * boss through SpawnRaidMonster. NecroPhaseShift strengthens a boss on a phase change, and
 * FindSummoned looks up the nearest live monster of a given id. For the chronicles, ChWantIdx
 * picks which chronicle wants a given NPC, and ChStepDone pays a step's reward, moves Save.chStep
 * forward, sets Save.chState and saves. These methods share player, Save, fighters and the raid
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado e tabelas de várias telas e sistemas do mundo: barco e câmera, raide, survival,
    // mineração e forja, palco da escolha de classe, missões, trem e viajantes, guia da árvore,
    // decoração, minimapa e o mais.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- medidas e contas repetidas ----
        const int LegendLevel = 45;                 // nível da Lenda (e sub social das chaves de GM)
        const float ColRegionMax = 3600f;           // 60 m ao quadrado (e segundos por hora)

        // ---- barco ----
        uint rideOwner;                             // de quem é o navio em que estou de carona
        Transform boatWheel, boatSail;
        Transform[] extraSails;
        float shipPitchS, shipRollS, boatAccelPitch, boatHeel;
        float lastBoatSpeed, lastBowH, slamCd, wakeTimer, landTimer, farMsgT, swimFx;
        bool helmPosed, wasSwimming;
        int galLadderSide;                          // -1/1: lado da escada do galeão, 0 nenhum
        const int SailboatPrice = 8000;
        // assento 0 = o leme; veleiro até 2 a bordo, caravela até 6
        static readonly Vector3[] SailSeats = { new Vector3(0f, 1.32f, -1f), new Vector3(0f, 1.32f, 2.6f) };
        /// <summary>
        /// There are six seats, matching the caravel's limit of six. Seat 0, the helm, sits higher
        /// and further aft (y 3.3, z -6.6); the next four form pairs mirrored across x at ±2.2, and
        /// the last sits on the centre line forward at z 7.
        /// </summary>
        static readonly Vector3[] CarSeats =
        {
            new Vector3(0f, 3.3f, -6.6f),
            new Vector3(2.2f, 2.1f, 3f), new Vector3(-2.2f, 2.1f, 3f),
            new Vector3(2.2f, 2.1f, -2f), new Vector3(-2.2f, 2.1f, -2f),
            new Vector3(0f, 2.1f, 7f),
        };

        // altura da crista da onda sob o ponto (o mesmo mar em que o navio boia)
        float WaveTop(Vector3 p) => WaveSeaLevel + SeaH(p.x, p.z, Time.time);

        // ---- câmera ----
        float boatCamOffset, camLow, isoPitchOfs, lookYaw0, lookPitch0;
        bool freeLook, wasAction, bmFPWas, cursorFree;
        bool duelSongOn;
        float duelInviteUntil;
        bool bossEngaged;

        // ---- planador ----
        const int GliderPrice = 4000;
        float glideOpenT;

        // ---- raide ----
        Fighter raidBoss;
        float raidCheckTimer;
        List<WorldGen.Box> rdLow, rdUp, rdStoneLow, rdStoneUp;
        Material rdStoneMat, rdGlowMat;

        // santuário de retorno: passar perto acende e guarda o ponto de volta
        void UpdateRaidShrines()
        {
            // The method does nothing without a player or with an empty shrine list.
            if (player == null || raidShrines.Count == 0) return;
            Vector3 pp = player.transform.position;
            for (int i = 0; i < raidShrines.Count; i++)
            {
                // The shrine already lit is skipped, so standing beside it does not replay the
                // burst, sound and toast on every call; only a different shrine can take over.
                if (i == raidShrineLit) continue;
                Vector3 s = raidShrines[i];
                // The trigger zone is a flat distance of at most 3.4 (compared squared against
                // 11.56) and a height gap of at most 3. Shrine at (0,0,0): a player at (2,1,2)
                // gives 8 and lights it, while (3,0,2) gives 13 and does not.
                if (Combat.Flat(s - pp).sqrMagnitude > 3.4f * 3.4f || Mathf.Abs(pp.y - s.y) > 3f) continue;
                // The loop does not stop here, so if two shrines are in range during one call, the
                // later index is the one left lit and stored as the checkpoint.
                raidShrineLit = i;
                hasDungeonCheckpoint = true;
                Vector3 back = s + new Vector3(0f, 0.3f, -2.4f);
                // The checkpoint goes 0.3 up and 2.4 toward -z from the shrine when RdFl accepts
                // that point; otherwise it goes to the mirrored point 2.4 toward +z.
                dungeonCheckpoint = RdFl(back) ? back : s + new Vector3(0f, 0.3f, 2.4f);
                for (int k = 0; k < raidShrineFx.Count; k++)
                    if (raidShrineFx[k] != null) raidShrineFx[k].localScale = Vector3.one * (k == i ? 1.4f : 1f);
                Color c = IceRaid ? IceGlowC : VoxelFactory.Hex("7affc8");
                using (NetSync.Local()) Fx.Burst(s + Vector3.up * 1.7f, c, 24, 5f, 0.1f, 0.7f, -1f, 0.6f);
                Sfx.Play(Snd.Rune, 0.7f, 1.1f);
                Toast("Santuário de retorno", "se cair, você volta aqui", c);
            }
        }

        // o dono da raide acorda as salas em que o grupo entra: pack, subchefe ou o chefe final
        void ActivateRaidRooms()
        {
            // The method does nothing without a player or a dungeon root.
            if (player == null || dungeonRoot == null) return;
            Vector3 pp = player.transform.position;
            foreach (RaidRoom rm in raidRooms)
            {
                // Rooms become active only here and are never reset in this method, so each room
                // wakes once; entrance rooms are never woken.
                if (rm.active || rm.entrance) continue;
                // Waking uses a box test on each axis: the player must be within rm.hw × 2 + 6 on
                // x and rm.hh × 2 + 6 on z of the centre. With hw 5, any |dx| up to 16 passes.
                if (Mathf.Abs(pp.x - rm.center.x) > rm.hw * 2f + 6f || Mathf.Abs(pp.z - rm.center.z) > rm.hh * 2f + 6f) continue;
                rm.active = true;
                int lvl = CurRaidLevel;
                if (rm.boss)
                {
                    // The final boss depends on IceRaid. It spawns three levels above the raid
                    // level, offset by rm.hh along +z from the centre, and only a non-null result
                    // becomes raidBoss and boss and sets raidBossSpawned.
                    int id = IceRaid ? MonsterDefs.FrostKingId : MonsterDefs.NecroId;
                    raidBoss = SpawnRaidMonster(id, lvl + 3, rm.center + new Vector3(0f, 0.2f, rm.hh));
                    if (raidBoss != null) { boss = raidBoss; raidBossSpawned = true; }
                    continue;
                }
                if (rm.miniboss)
                {
                    int[] minis = IceRaid
                        ? new[] { MonsterDefs.FrostanBossId, MonsterDefs.IcenusBossId, MonsterDefs.IceWolfBossId }
                        : new[] { MonsterDefs.BoneWardenId, MonsterDefs.AbominationBossId, MonsterDefs.WailQueenId };
                    // The wing selects one of three minibosses. Clamping keeps any other wing
                    // value on the first or last entry, and the miniboss spawns two levels above
                    // the raid level.
                    SpawnRaidMonster(minis[Mathf.Clamp(rm.wing, 0, 2)], lvl + 2, rm.center);
                    continue;
                }
                int[] pool = IceRaid
                    ? new[] { MonsterDefs.FrostanId, MonsterDefs.IcenusId, MonsterDefs.IceWolfId, MonsterDefs.YetiTombId, MonsterDefs.WispTombId, MonsterDefs.SpiderTombId }
                    : new[] { MonsterDefs.CryptGuardId, MonsterDefs.CryptArcherId, MonsterDefs.GhoulId, MonsterDefs.RotterId, MonsterDefs.AbominationId, MonsterDefs.WraithId };
                // Pack size is 3 in branch rooms and 4 elsewhere, plus rng.Next(3), plus 2 when
                // rHero is set.
                int n = (rm.branch ? 3 : 4) + rng.Next(3) + (rHero ? 2 : 0);
                for (int k = 0; k < n; k++)
                {
                    // Each monster takes an even slot of the circle, shifted by up to
                    // rng.NextDouble() × 0.5 of a slot. With n 4 and no shift, the angles are 0,
                    // 90, 180 and 270 degrees.
                    float a = (k + (float)rng.NextDouble() * 0.5f) / n * Mathf.PI * 2f;
                    // Radii hw on x and hh on z place the pack on an ellipse that fits the room's
                    // shape.
                    Vector3 p = rm.center + new Vector3(Mathf.Cos(a) * rm.hw, 0.2f, Mathf.Sin(a) * rm.hh);
                    // A point that RdFl rejects falls back to the room centre, so several monsters
                    // can share that spot.
                    if (!RdFl(p)) p = rm.center + Vector3.up * 0.2f;
                    SpawnRaidMonster(pool[rng.Next(pool.Length)], lvl, p);
                }
            }
        }

        // Morthak troca de fase: onda roxa, mais fúria e sombras em volta (o dono chama as sombras)
        void NecroPhaseShift(Fighter b, int phase)
        {
            // The method does nothing for a null boss.
            if (b == null) return;
            Vector3 p = b.transform.position;
            Color c = VoxelFactory.Hex("b46bff");
            Fx.Shockwave(p, 9f, c, 1.2f);
            Fx.Burst(p + Vector3.up * 1.5f, c, 40, 10f, 0.16f, 1f, 6f, 1f);
            Fx.Shake(0.8f, 0.6f);
            Sfx.Play(Snd.DarkMagic, 1f, 0.6f);
            // damageMult compounds by 1.15 on every call (two shifts give 1.3225), while moveMult
            // is set outright from the phase: phase 3 gives 1.2.
            b.damageMult *= 1.15f;
            b.moveMult = 1f + 0.1f * (phase - 1);
            // The shockwave, burst, shake, sound and stat changes happen for every caller; only
            // the raid owner goes on to place shades.
            if (!RaidOwnerIsMe) return;
            // The shade count equals the phase below 4 and is 6 from phase 4 on. A phase of 0 or
            // less gives no points, so RaidSpawnShades is not called.
            int n = phase >= 4 ? 6 : phase;
            var pts = new List<Vector3>();
            for (int i = 0; i < n; i++)
            {
                float a = i * Mathf.PI * 2f / n;
                // Shades are spaced evenly on a ring of radius 7 around the boss. Points that RdFl
                // rejects are dropped, so fewer shades than n can appear.
                Vector3 q = p + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 7f;
                if (RdFl(q)) pts.Add(q);
            }
            if (pts.Count > 0) RaidSpawnShades(b, pts);
        }

        // o monstro invocado de `id` mais perto de c (a cena da invocação o procura até ele nascer)
        Fighter FindSummoned(int id, Vector3 c)
        {
            // Starting bd at 144 limits the search to a flat distance of 12; with nothing closer,
            // the result is null.
            Fighter best = null; float bd = 12f * 12f;
            foreach (Fighter f in fighters)
            {
                // Null, dead and non-monster fighters are skipped, along with fighters of another
                // id.
                if (f == null || !f.IsAlive || f.monsterDef == null || f.monsterDef.id != id) continue;
                float d = Combat.Flat(f.transform.position - c).sqrMagnitude;
                // The strict less-than keeps the first of two fighters at the same distance.
                if (d < bd) { bd = d; best = f; }
            }
            return best;
        }

        // ---- Corrupções Ancestrais ----
        float fkTick;
        Fighter colAnnounced;

        // ---- survival ----
        bool svDiving, svWasSwim, svCamWet, svAirLowMsg;
        float svDiveEnterT, svAirHurtT, svBubbleT, svSpellCd, svTrackT;
        Vector2 svBagScroll, svChestScroll;
        /// <summary>
        /// SvAttrNames and SvAttrDesc are parallel, five entries each, and one index names an
        /// attribute and its effect.
        /// </summary>
        static readonly string[] SvAttrNames = { "Força", "Agilidade", "Vitalidade", "Sabedoria", "Defesa" };
        static readonly string[] SvAttrDesc =
        {
            "+4% de dano e +1% de coleta por ponto",
            "crítico, velocidade de ataque, passo e esquiva",
            "+5% de vida máxima por ponto",
            "mana, regeneração, recarga e poder das magias",
            "-2,5% de dano recebido e firmeza contra empurrões",
        };
        /// <summary>
        /// SvSpellNames and SvSpellCost are parallel: Bola de Fogo costs 20 and Geada 35. The same
        /// four names, in the same order, are nodes 18 to 21 of SvNodes.
        /// </summary>
        static readonly string[] SvSpellNames = { "Bola de Fogo", "Raio em Cadeia", "Toque Curativo", "Geada" };
        static readonly float[] SvSpellCost = { 20f, 25f, 30f, 35f };
        /// <summary>
        /// The trees follow the order of SvNodes: tree t owns SvNodes[t × 8] to SvNodes[t × 8 + 7].
        /// Sorte, at index 10, is in tree 10 / 8 = 1 (Explorador), position 2. SvTreeCols uses the
        /// same order.
        /// </summary>
        static readonly string[] SvTreeNames = { "Guerreiro", "Explorador", "Arcanista", "Artesão" };
        static readonly Color[] SvTreeCols = { new Color(1f, 0.48f, 0.4f), new Color(0.5f, 0.9f, 0.5f), new Color(0.7f, 0.55f, 1f), new Color(1f, 0.78f, 0.35f) };
        /// <summary>
        /// max is how many levels the node takes; single-level nodes (max 1) such as Fúria and the
        /// spells are on or off.
        /// </summary>
        sealed class SvSkillNode { public string name, desc; public int max; }
        static SvSkillNode SN(string name, int max, string desc) => new SvSkillNode { name = name, max = max, desc = desc };
        // 4 árvores × 8 nós, de cima para baixo (cada nó pede o de cima)
        static readonly SvSkillNode[] SvNodes =
        {
            SN("Golpe Forte", 5, "+6% de dano por nível"), SN("Couro Duro", 5, "+5% de vida máxima por nível"),
            SN("Olho de Falcão", 3, "+3% de crítico por nível"), SN("Fúria", 1, "libera o ultimate no survival"),
            SN("Sede de Sangue", 3, "+2% de roubo de vida por nível"), SN("Lâminas", 5, "+8% de dano com espadas, machados e lanças"),
            SN("Passo Firme", 3, "+3% de velocidade por nível"), SN("Guarda Alta", 5, "-4% de dano recebido por nível"),
            SN("Faro de Minério", 1, "minérios próximos brilham de tempos em tempos"), SN("Instinto", 3, "+3% de crítico por nível"),
            SN("Sorte", 5, "+20% de chance por nível de um item a mais nos saques"), SN("Trilheiro", 3, "+4% de velocidade por nível"),
            SN("Caçador", 5, "+15% de carne e couro dos animais por nível"), SN("Arco e Flecha", 5, "+8% de dano com arcos e bestas"),
            SN("Estômago Forte", 5, "-10% de fome por nível"), SN("Pele de Urso", 5, "+15% de resistência ao frio por nível"),
            SN("Reserva Arcana", 5, "+10 de mana máxima por nível"), SN("Fluxo de Mana", 5, "+20% de regeneração de mana por nível"),
            SN("Bola de Fogo", 1, "magia: bola de fogo no que estiver à frente (T)"), SN("Raio em Cadeia", 1, "magia: raio que salta entre até 4 inimigos (T)"),
            SN("Toque Curativo", 1, "magia: cura parte da vida (T)"), SN("Geada", 1, "magia: dano e atordoamento em volta (T)"),
            SN("Versátil", 5, "+3% de dano com as outras armas por nível"), SN("Cajado Rúnico", 5, "+10% de poder das habilidades com cajados"),
            SN("Mineiro", 5, "+12% de velocidade com a picareta por nível"), SN("Lenhador", 5, "+15% de velocidade com o machado por nível"),
            SN("Mão Generosa", 5, "+6% de chance de coleta dobrada por nível"), SN("Paciência", 5, "+20% de duração dos efeitos por nível"),
            SN("Cozinheiro", 3, "+15% de velocidade no fogão por nível"), SN("Tempero", 3, "+15% de bônus da comida por nível"),
            SN("Braço Longo", 3, "+0,5 m de alcance por nível"), SN("Escavador", 5, "+12% de velocidade com a pá por nível"),
        };

        // há água do mar (ou de rio/lago) na superfície em (x, z)? gelo não conta
        bool SvWaterAt(float x, float z)
        {
            // World x and z become block indices relative to svOrigin by flooring. An offset of
            // 3.7 gives block 3 and -0.2 gives -1, so points just west or south of the origin land
            // in the negative cells.
            int bx = Mathf.FloorToInt(x - svOrigin.x), bz = Mathf.FloorToInt(z - svOrigin.z);
            // Only the single block at height SvWorldGen.Sea is read, and anything there other
            // than SvB.Water, such as ice, gives false.
            return SvGet(bx, SvWorldGen.Sea, bz) == SvB.Water;
        }

        // cor da faísca de cada minério (Faro de Minério)
        static Color SvOreSpeck(byte b)
        {
            // Any block that is not one of the six ores listed falls to the grey default.
            switch (b)
            {
                case SvB.OreCopper: return new Color(0.95f, 0.58f, 0.3f);
                case SvB.OreIron: return new Color(0.88f, 0.84f, 0.8f);
                case SvB.OreSilver: return new Color(0.86f, 0.92f, 1f);
                case SvB.OreGold: return new Color(1f, 0.86f, 0.3f);
                case SvB.OreCrystal: return new Color(0.5f, 0.95f, 1f);
                case SvB.OreCorrupt: return new Color(0.8f, 0.4f, 1f);
                default: return new Color(0.55f, 0.55f, 0.6f);
            }
        }

        // ---- mineração (veios e árvores) ----
        float mineT, mineTotal;
        Color mineCol;
        uint mobCounter;
        float Lb(float a, float b) => veinB.Range(a, b);   // sorteio no referencial do veio em montagem

        // ---- estações: forja e mesa rúnica ----
        bool craftCam;
        Item craftReveal, smithResult;
        string craftRevealTitle;
        float craftRevealT, idleTapT;
        Vector3 stationPos;
        int tutPage;
        readonly SqDef cjResQ = new SqDef();            // consulta reaproveitada de "onde coletar"
        /// <summary>
        /// The tutorial pages carry Unity rich-text &lt;b&gt; tags, so they show bold only where
        /// rich text is on.
        /// </summary>
        static readonly string[] SmithTut =
        {
            "A <b>bigorna</b> forja armas e armaduras. Escolha a peça à esquerda e o nível à direita.",
            "Cada receita pede <b>materiais</b>: minério, madeira e o que os monstros deixam. O que falta aparece em vermelho.",
            "Bata no metal para forjar. A sua <b>maestria de ferreiro</b> sobe a cada peça e libera receitas melhores.",
            "Peças forjadas saem com a sua marca de ferreiro. Boa forja!",
        };
        static readonly string[] RuneTut =
        {
            "A <b>mesa rúnica</b> grava runas nas armas e armaduras. Escolha a peça e a runa.",
            "Cada runa dá um efeito. Runas iguais na mesma peça não somam: misture!",
            "As runas que sobram viram <b>Pó de Runa</b> na fundição, para gravar as melhores.",
        };

        // ---- palco da escolha de classe ----
        Transform stageRoot, stageRing, stageDummy;
        Vector3 stageHome, stageCenter;
        Vector2 stageDragLast;
        const bool StarterDemoSkills = true;        // o herói do palco mostra Q, E e R
        static readonly string[] RoleNames = { "Dano", "Tanque", "À distância", "Magia", "Suporte" };
        /// <summary>
        /// RoleNames and RoleIcons are parallel, five entries each. StarterRole values index both,
        /// so a starter with role 4 shows Suporte with the heart icon.
        /// </summary>
        static readonly string[] RoleIcons = { "swords", "shield", "eye", "rune", "heart" };
        // papel de cada classe inicial (índice da arma)
        static readonly int[] StarterRole = { 0, 1, 3, 2, 2, 3, 0, 0, 1, 2, 3, 0, 4, 1, 4, 4, 4, 3, 3, 0 };

        // ---- guarda-roupa, loja de visual, épicos e santuários ----
        int wardrobePage;
        float wardrobeYaw;
        bool wardrobeLocked, wardrobeDrag;
        Vector3 wardrobeFacing;
        List<CosmeticEntry> shopRaceList;
        Vector2 epicScroll;
        static readonly Color ShrineCastCol = new Color(0.55f, 0.92f, 1f);
        float shrineCastFx, shrineCastHurt;

        // ---- Cristal Memento ----
        static readonly Color MementoCol = new Color(0.7f, 0.92f, 1f);
        float mementoHp, mementoFx;

        // ---- crônicas (missões principais depois da principal) ----
        const int ChActive = 1;                     // etapa em curso
        const int ChReady = 2;                      // objetivo feito: falar com quem pediu
        const int ChDone = 3;
        /// <summary>
        /// Each multiple of 30 from 0 to 330 appears once among the 12 angles. The order starts at
        /// 270 and then alternates outward on both sides (240 and 300, 210 and 330, and so on)
        /// until 90.
        /// </summary>
        static readonly float[] CityStandAngles = { 270f, 240f, 300f, 210f, 330f, 180f, 0f, 150f, 30f, 120f, 60f, 90f };

        // crônica que quer falar com este NPC agora (-1 se nenhuma)
        int ChWantIdx(string npcName)
        {
            // Returns -1 with no save, no chId list or an empty NPC name.
            if (Save == null || Save.chId == null || string.IsNullOrEmpty(npcName)) return -1;
            for (int i = 0; i < Save.chId.Count; i++)
            {
                // Skips chronicles with no state entry (chState shorter than chId), finished ones,
                // and any for which ChOff is true.
                if (i >= Save.chState.Count || Save.chState[i] == ChDone || ChOff(i)) continue;
                ChStep s = ChCur(i, out _);
                // The NPC must match the current step's npc exactly, as a case-sensitive string
                // comparison, and End steps never ask for anyone.
                if (s == null || s.kind == ChKind.End || s.npc != npcName) continue;
                // A Talk step wants the NPC as soon as Save.level reaches s.lv; any other kind
                // waits for ChReady. Talk step at lv 12 with level 11: skipped. The first match in
                // list order wins.
                if (s.kind == ChKind.Talk ? Save.level >= s.lv : Save.chState[i] == ChReady) return i;
            }
            return -1;
        }

        // fecha a etapa atual da crônica i: recompensa e a próxima etapa (forceAdvance: sem NPC para avisar)
        void ChStepDone(int i, bool forceAdvance)
        {
            // l is the chronicle's line, and only its title is used in the banners below.
            ChStep s = ChCur(i, out ChLine l);
            // Does nothing for a missing step, an End step or a finished chronicle.
            if (s == null || s.kind == ChKind.End || Save.chState[i] == ChDone) return;
            // Without forceAdvance, Talk steps close right away, but other kinds need ChReady
            // first.
            if (!forceAdvance && s.kind != ChKind.Talk && Save.chState[i] != ChReady) return;
            // The reward is paid before the step advances, so it belongs to the step being closed;
            // the floating text needs a player, but the gold is added even without one.
            if (s.gold > 0)
            {
                Save.gold += s.gold;
                if (player != null) Fx.Text("+" + s.gold + " Ygras", player.transform.position + Vector3.up * 2.2f, MainGold, 1f, 1.3f);
            }
            if (s.xp > 0) GainXp(s.xp);
            // The next step starts with no progress carried over.
            Save.chStep[i]++;
            Save.chProg[i] = 0;
            ChStep nx = ChCur(i, out _);
            // The chronicle is finished when no step follows or the next is End; otherwise it goes
            // back to ChActive for the new step.
            if (nx == null || nx.kind == ChKind.End)
            {
                Save.chState[i] = ChDone;
                Fx.Banner("MISSÃO PRINCIPAL CONCLUÍDA", l.title, MainGold, 3f);
                Sfx.Play(Snd.Victory, 0.8f, 1.1f);
            }
            else
            {
                Save.chState[i] = ChActive;
                Fx.Banner("MISSÃO PRINCIPAL", l.title + "  •  " + nx.title, MainGold, 2.6f);
                Sfx.Play(Snd.Gong, 0.6f, 1.25f);
            }
            guideFrame = -1;
            // The save is written once gold, xp, step, progress and state have all changed.
            WorldSave.Save();
        }

        // ---- trem e viajantes da estrada ----
        double trainCycle;                          // duração de uma volta completa da linha (s)
        static readonly string[] TrainLines =
        {
            "Que vista! Dá para ver a Árvore Mãe daqui.", "Próxima parada, espero que tenha pão quente.",
            "Viajo nesta linha toda semana.", "Segure firme nas curvas da serra!", "O bardo do vagão toca muito bem.",
        };
        int travSerial;
        static readonly string[] TravNamesM = { "Abel", "Bruno", "Ciro", "Dante", "Egon", "Félix", "Gil", "Hugo", "Ítalo", "Joel", "Leo", "Milo" };
        static readonly string[] TravNamesF = { "Ada", "Bela", "Cora", "Dalva", "Eva", "Fani", "Gaia", "Hilda", "Inês", "Joana", "Luna", "Mila" };
        // 0 mascate de armas, 1 peregrino, 2 menestrel, 3 lenhador, 4 mensageiro, 5 caçador
        static readonly string[] TravRoleM = { "Mascate de Armas", "Peregrino", "Menestrel", "Lenhador", "Mensageiro", "Caçador" };
        /// <summary>
        /// TravRoleM and TravRoleF are parallel and differ only in gendered forms. Each role index
        /// also selects the matching row of TravLines, with two lines per role.
        /// </summary>
        static readonly string[] TravRoleF = { "Mascate de Armas", "Peregrina", "Menestrel", "Lenhadora", "Mensageira", "Caçadora" };
        static readonly string[][] TravLines =
        {
            new[] { "Psiu! Armas boas, preço de estrada.", "Compre agora: amanhã já estou em outra cidade." },
            new[] { "Que a Árvore Mãe guie seus passos.", "Cada estrada é uma prece." },
            new[] { "Quer ouvir uma canção da Fratura?", "Uma moeda e eu toco a noite inteira!" },
            new[] { "Madeira boa está cada vez mais longe.", "Cuidado com os lobos na mata." },
            new[] { "Não posso parar, tenho cartas para entregar!", "Notícias correm mais rápido que eu." },
            new[] { "Rastros frescos por aqui. Fique atento.", "A caça anda boa nos prados." },
        };
        static readonly Color WShopC = new Color(0.86f, 0.7f, 0.42f);

        // ---- guia da árvore de talentos ----
        Vector2 treeTargetPan, treeDragLast;
        bool treeDrag, treeDragMoved;
        const float TreeGuideTextW = 438f;          // largura do texto no cartão do guia
        const string TreePointsRule = "1 ponto por nível  •  cada nó pede um vizinho aceso";
        /// <summary>
        /// There are six guide pages, and each one is a complete card of text.
        /// </summary>
        static readonly string[] TreeGuideTexts =
        {
            "A constelação reúne as passivas de todas as classes. Arraste para mover e role para aproximar.",
            "Cada nível dá um ponto de talento. Os pontos que sobram aparecem no alto da tela.",
            "Clique num nó aceso pela borda para aprender. Um nó só abre se um vizinho já estiver aceso.",
            "Confirme as escolhas para valerem. Resetar devolve todos os pontos.",
            "As habilidades da arma ficam em Q, E e R. A árvore melhora o que elas fazem.",
            "Troque de arma para ver as outras classes. No nível 30 de maestria abre a Ascensão.",
        };

        // ---- listas de tela ----
        Vector2 cartScrollR, shopViewScroll;

        // ---- decoração da ilha e dos lotes ----
        static Material decoGlassMat;
        Interactable decoUseIt, decoSeatIt;
        bool decoUseOk;
        BuildView decoUseView;
        int decoUseX, decoUseYh, decoUseZ;
        float decoLightScan, decoScanT;

        // ---- minimapa ----
        VoxelMapView vmCorner;
        CubeMap cubeMini;
        Rect cubeMiniRect;
    }
}
