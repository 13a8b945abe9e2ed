using UnityEngine;

namespace SelvaNex
{
    /// <summary>As criaturas da abertura, a entrada na sequência e a origem da instância de cada jogador.</summary>
    public partial class WorldMode
    {
        /// <summary>Broto Corrompido: pequeno, com investida.</summary>
        static MonsterDef opDefBroto;

        /// <summary>Cria da Corrupção, a partir do Corrompido.</summary>
        static MonsterDef opDefCria;

        /// <summary>Fera da Corrupção: grande, sem dano e parada, que não é empurrada.</summary>
        static MonsterDef opDefBeast;

        // =========================================================================================
        //  ENTRADA
        // =========================================================================================

        /// <summary>Entrada da sequência de abertura: marca a versão no save e entra no passo salvo, só no reino
        /// inicial e com o jogador presente.</summary>
        void BeginOpening()
        {
            // The version is written before the realm and player checks, so it is set even when
            // the opening is not entered.
            Save.openVer = 1;
            if (gen == null || gen.realm != 0 || player == null)
                return;
            // The saved step is clamped to 0..7 here, and EnterOpening lifts 0 to 1.
            EnterOpening(Mathf.Clamp(Save.openStep, 0, 7));
        }

        /// <summary>
        /// Resets every opening flag and counter, rebuilds this player's instance, and starts the
        /// given step. The stored step only moves past 1 once the start has been chosen.
        /// </summary>
        void EnterOpening(int step)
        {
            StopEmote();
            StandUp(false);
            dialog = null;
            DespawnAllMonsters();
            ClearMobPuppets();
            WorldNet net = WorldNet.I;
            // Offline, or with no net instance, the owner is 0, so a solo player always gets cell
            // 0's origin.
            dungeonOwner = (uint)(WorldNet.Online && net != null ? (int)net.MyId : 0);
            inDungeon = true;
            inOpening = true;
            inSky = false;
            SetSkyVisible(false);
            dungeonIndex = -1;
            dungeonDepth = 0;
            dungeonFloorY = OpenY;
            // The origin must be set before ClearDungeonInstance and BuildOpeningGeo, which place
            // everything relative to it.
            oO = OpenOriginOf(dungeonOwner);
            dOrigin = oO;
            ClearDungeonInstance();

            dungeonRoot = new GameObject("Abertura").transform;
            dungeonRoot.SetParent(root, false);
            OpEnsureDefs();
            BuildOpeningGeo();
            GameBounds.MinY = -1712f;
            GameBounds.Half = Mathf.Max(GameBounds.Half, 9000f);

            // Ambush flags and the per-run counters start clear on every entry. Re-entering a step
            // replays it from its start rather than resuming mid-fight.
            System.Array.Clear(opAmbush, 0, opAmbush.Length);
            opIntroPending = opBeastDone = opTorenTalked = opTrainDone = opUltTip = opPotionTip =
                opBossHalf = opJumpTip = opCrossing = false;
            // This reads the saved step, not the clamped argument, so purification follows save
            // progress whichever step is entered.
            opPurified = Save.openStep >= 7;
            opHits = opKills = opTrainSpawned = opWave = 0;
            opBoss = null;
            opBeast = null;
            opCart = null;
            opMoodSet = false;
            curZone = (Zone)255;
            // A step of 0 becomes 1. Steps 2 and up fall back to 1 while no start has been chosen.
            step = Mathf.Clamp(step, 1, 7);
            if (step >= 2 && !Save.chosenStart)
                step = 1;
            switch (step)
            {
                // Steps 1–4 share the camp setup, step 5 is the escape, and 6–7 go to the plaza.
                case 1: case 2: case 3: case 4: SetupCamp(step); break;
                case 5: SetupFuga(); break;
                default: SetupPlaza(step); break;
            }
            // Music refreshes last, after the step's setup has set the mood flags.
            RefreshMusic();
        }

        /// <summary>Cada jogador tem a sua área de abertura numa grade de 7×7 células de 900 unidades.</summary>
        static Vector3 OpenOriginOf(uint id) =>
            new Vector3((int)(id % 7u - 3u) * 900f, 0f, (int)(id / 7u % 7u - 3u) * 900f);

        /// <summary>Põe o jogador num ponto local da abertura, marca ali o início e encosta a câmera.</summary>
        void OpPlace(Vector3 local)
        {
            if (player == null)
                return;
            // The 0.2 lift keeps the teleport target just above the floor surface.
            Vector3 at = OP(local) + Vector3.up * 0.2f;
            dungeonStart = at;
            player.Teleport(at);
            CameraRig.I?.SnapTo(at + Vector3.up, CameraRig.I.followDist);
        }

        // =========================================================================================
        //  AS TRÊS CRIATURAS
        // =========================================================================================

        static void OpEnsureDefs()
        {
            // All three defs are created together, so one null check covers them. This runs once
            // per session because the fields are static.
            if (opDefCria != null) return;
            MonsterDef crim = OpBaseDef("Corrompido");
            MonsterDef arv = OpBaseDef("Arvoredo");
            MonsterDef less = OpBaseDef("Corrompido Voraz");
            opDefCria = OpTint(crim, "Cria da Corrupção", 52f, 6f, 4.1f, RiftClose);
            opDefBroto = OpTint(arv, "Broto Corrompido", TrSpeed, 4.5f, 3.1f, 0.62f);
            opDefBroto.special = MSpecial.Charge;
            opDefBroto.specialCd = 6f;
            // The huge hp, zero damage and zero speed make the beast a harmless fixed target. A
            // knockResist of 1 keeps hits from moving it.
            opDefBeast = OpTint(less, "Fera da Corrupção", 99999f, 0f, 0f, 2.5f);
            opDefBeast.knockResist = 1f;
        }

        /// <summary>Cópia do monstro-base com nome, atributos e tamanho próprios e cores puxadas para a
        /// corrupção; nunca chefe, gigante ou elite.</summary>
        static MonsterDef OpTint(MonsterDef src, string name, float hp, float dmg, float speed, float scale)
        {
            // Every field below is written on the returned copy, so the base def's values are left
            // as they were.
            MonsterDef d = src.CloneDef();
            d.name = name;
            d.hp = hp;
            d.dmg = dmg;
            d.speed = speed;
            d.scale = scale;
            d.color = Color.Lerp(src.color, CorruptDeep, AltarStepRise);
            d.fx = Color.Lerp(src.fx, CorruptPurple, 0.65f);
            d.aggro = AltarTopR;
            d.leash = 200f;
            // These flags are cleared so no base def can pass boss, giant or elite behaviour to an
            // opening creature.
            d.boss = d.giant = d.elite = false;
            return d;
        }

        /// <summary>
        /// Looks a def up by exact name. If nothing matches, it falls back to the first def, so the
        /// opening still spawns something rather than failing.
        /// </summary>
        static MonsterDef OpBaseDef(string name)
        {
            foreach (MonsterDef m in MonsterDefs.All)
                if (m != null && m.name == name)
                    return m;
            return MonsterDefs.All[0];
        }
    }
}
