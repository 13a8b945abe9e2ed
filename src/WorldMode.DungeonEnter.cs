/*
 * Runs a dungeon instance: entering it, moving between floors, respawning inside it and leaving
 * it. EnterDungeon asks for a difficulty when none is given, then fixes the instance owner and
 * origin, clears overworld monsters and calls GoToDepth(0). GoToDepth builds each floor, moves the
 * player and camera there and, when the local player owns an online party's run, relays descents
 * to the other members. DungeonRespawn rebuilds a dead player on the current floor for a gold
 * penalty. LeaveDungeon clears every mode flag and instance object, then chooses a return path
 * based on which special mode was active.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void EnterDungeon(int idx, int diff = -1)
        {
            if (inDungeon || player == null) return;
            // Escolha Normal/Heroico ANTES de qualquer pergunta de grupo.
            if (diff < 0)
            {
                var z0 = gen.dungeonZones[idx];
                // The callback re-enters with the chosen difficulty; the inDungeon check drops it
                // if the player already entered some other way while the dialog was open.
                AskInstDiff(idx, DungeonName(z0), DungeonLevel(z0), false, d => { if (!inDungeon) EnterDungeon(idx, d); });
                return;
            }
            // From here on instDiff 1 means heroic, which selects HeroDungeonY and the heroic
            // origin.
            instDiff = ResolveInstDiff(idx, diff);
            StopEmote(); StandUp(false);
            dungeonIndex = idx; dungeonZone = gen.dungeonZones[idx];
            var net = WorldNet.I; bool online = WorldNet.Online && net != null;
            // Offline the owner is 0. Online it is the party leader when in a party with a nonzero
            // leader, otherwise the local id, and the origin below is computed from that owner.
            dungeonOwner = online ? (InParty && partyLeader != 0 ? partyLeader : net.MyId) : 0;
            dOrigin = DungeonOriginOf(dungeonOwner, idx, instDiff == 1);
            ClearMobPuppets();
            // The exit point sits NarrOut up and 4.5 units back on z from the entrance;
            // LeaveDungeon passes it through SafeSpot.
            dungeonExitReturn = gen.dungeonEntrances[idx] + new Vector3(0, NarrOut, -4.5f);
            DespawnAllMonsters();
            inDungeon = true;
            GoToDepth(0);
            string w = !online || !InParty ? "masmorra · nível " + DungeonLevel(dungeonZone) + " · desça até o guardião"
                : (DungeonOwnerIsMe ? "masmorra do grupo · você conduz" : "masmorra do grupo · o líder conduz");
            w = (InstHeroic ? "HEROICO  •  " : "NORMAL  •  ") + w;
            Fx.Banner(DungeonName(dungeonZone).ToUpperInvariant(), w, VoxelFactory.Hex("b46bff"), 3f);
        }
        /// <summary>
        /// True only for a plain dungeon run: inDungeon also stays set during the opening,
        /// corruption, home and arena PvP modes.
        /// </summary>
        bool InDungeonRun => inDungeon && !inOpening && !inCorruption && !inHome && !inArenaPvp;

        /// <summary>Vai pro andar indicado e gera a sala; se online, o dono avisa o grupo.</summary>

        void GoToDepth(int depth)
        {
            // Dono do grupo muda de andar -> avisa o grupo inteiro pra todos irem juntos
            if (depth > 0 && dungeonDepth < depth && WorldNet.Online && WorldNet.I != null && DungeonOwnerIsMe && InParty)
                foreach (uint id in PartyOthers())
                    WorldNet.I.SendRelay(id, Pack((byte)73, w => { w.Write((byte)0); w.Write(dungeonIndex); w.Write((byte)depth); }));
            // The relay above runs only for a descent, where the new depth is greater than the
            // current one, and only if this player owns the run and is in a party.
            ClearMobPuppets();
            if (player != null && dungeonRoot != null) WarpOut(player.transform.position, VoxelFactory.Hex("ff5a7a"));

            // dungeonDepth changes only after the relay check, because that check compares against
            // the old depth.
            dungeonDepth = depth;
            // For example, depth 2 on normal puts the floor at DungeonY - 180.
            dungeonFloorY = (instDiff == 1 ? HeroDungeonY : DungeonY) - depth * 90f; // cada andar desce 90u
            GenerateDungeon(dungeonIndex, depth);
            // MinY follows each floor down to 10 units below it, and Half is raised to at least
            // 9000; LeaveDungeon restores both.
            GameBounds.MinY = dungeonFloorY - 10f; GameBounds.Half = Mathf.Max(GameBounds.Half, 9000f);
            player.Teleport(dungeonStart);
            WarpIn(dungeonStart, VoxelFactory.Hex(depth > 0 ? "ff5a7a" : "b46bff"));
            player.facing = Vector3.forward;
            CameraRig.I?.SnapTo(dungeonStart + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.black, 0.8f);
            // Pitch drops 0.05 per floor, so depth 4 plays at 0.8.
            Sfx.Play(Snd.Portal, 0.9f, 1f - depth * 0.05f, 0.03f);
            // Sets an out-of-range zone value before the music refresh.
            curZone = (Zone)255; RefreshMusic();
            if (depth > 0)
                Fx.Banner("AS PROFUNDEZAS", "o guardião espera no fundo da caverna", VoxelFactory.Hex("ff5a7a"), GainLife);
        }

        void DungeonRespawn()
        {
            dead = false; canBeRevived = false;
            // The old player is taken out of fighters before it is destroyed, so that list holds
            // no destroyed fighter.
            if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
            onBoat = false; sittingSeat = null; emote = -1; consuming = false;
            // perde 10% do ouro
            int lost = Save.gold / 10; Save.gold -= lost;
            // The last activated shrine takes priority over the start of the current floor.
            Vector3 spot = hasDungeonCheckpoint ? dungeonCheckpoint : dungeonStart;
            SpawnPlayer(spot);                              // renasce no andar atual
            curZone = (Zone)255; if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = Mathf.Min(CameraRig.I.followDist, 30f); CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
            elixir = 4; elixirT = 0;
            // Raid kind 1 uses cyan, other raids use purple, open zones use their zone colour and
            // ordinary dungeons use light blue.
            Color col = inRaid ? (raidKind == 1 ? VoxelFactory.Hex("8ae8ff") : VoxelFactory.Hex("b46bff")) : (inOpen ? WorldGen.OpenColor(dungeonZone) : VoxelFactory.Hex("63e6ff"));
            WarpIn(spot, col);
            string where = hasDungeonCheckpoint ? "no último santuário ativado" : (inRaid ? "no começo da raid" : "no começo da masmorra");
            Fx.Banner(inRaid ? "DE VOLTA À RAID" : "DE VOLTA À MASMORRA",
                      where + (lost > 0 ? "  •  você perdeu " + lost + " Ygras" : ""), col, RuneTrigger);
            WorldSave.Save();
        }

        // Limpa o estado da instância da masmorra.
        void ClearDungeonInstance()
        {
            hasDungeonCheckpoint = false;
            ClearRaidInstance();
            foreach (var m in dungeonMonsters) if (m != null) { fighters.Remove(m); Destroy(m.gameObject); }
            dungeonMonsters.Clear();
            foreach (var it in dungeonInteract) interactables.Remove(it);
            dungeonInteract.Clear();
            if (dungeonRoot != null) Destroy(dungeonRoot.gameObject);
            dungeonRoot = null;
            // The if guards only the Destroy call; dungeonMap is nulled in every case.
            if (dungeonMap != null) Destroy(dungeonMap); dungeonMap = null;
            // evita "boss" apontar pra lixo
            if (dungeonBoss != null && boss == dungeonBoss) boss = null;
            dungeonBoss = null;
            if (Background.I != null) Background.I.underFog = new Color();
        }

        void LeaveDungeon(bool teleportOut)
        {
            if (!inDungeon) return;
            // The results of the Clear calls are kept before the flags are reset, and they pick
            // the exit branch below.
            bool oModoPendenteAoTar = ClearOpening();
            bool oCorromperPendenteAoTar = ClearCorruption();
            bool oModoDeQuerAoTar = ClearHome();
            bool oModoDeSobrevivenciaAoTar = ClearSurvival();
            ClearArenaPvp();
            inDungeon = false; inRaid = false; inOpen = false; openIdx = -1;
            // Restores the overworld half-extent that GoToDepth widened.
            GameBounds.Half = WorldGen.Half - 6f;
            ClearDungeonInstance();
            ClearMobPuppets();
            dungeonOwner = 0; dOrigin = Vector3.zero;
            GameBounds.MinY = -6f;
            // Branch priority is corruption, then home, then survival, and otherwise the normal
            // exit, which is skipped when an opening was pending.
            if (oCorromperPendenteAoTar)
            {
                // saiu da corrupção — volta pro ponto de onde entrou
                inSky = corruptFromSky;
                SetSkyVisible(inSky);
                if (teleportOut && player != null)
                { player.Teleport(corruptReturn); CameraRig.I?.SnapTo(corruptReturn + Vector3.up, CameraRig.I.followDist); WarpIn(corruptReturn, CorruptPurple); }
            }
            else if (oModoDeQuerAoTar)
            {
                // Without a teleport, only the sky state is reset.
                if (teleportOut && player != null) LeaveHomeTo(); else { inSky = false; SetSkyVisible(false); }
            }
            else if (oModoDeSobrevivenciaAoTar)
            {
                // saiu do modo sobrevivência — equipamento volta ao normal
                if (teleportOut && player != null) SvLeaveTo();
                else { inSky = false; SetSkyVisible(false); if (player != null) { ApplyStats(heal: true); RefreshEquipment(); } }
            }
            else if (teleportOut && player != null && !oModoPendenteAoTar)
            {
                Vector3 dest = SafeSpot(dungeonExitReturn);
                player.Teleport(dest);
                CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
                Fx.Flash(Color.white, 0.5f);
            }
            curZone = (Zone)255; RefreshMusic();
            // The difficulty is reset last, after the music refresh that still runs while it is
            // set.
            ResetInstDiff();
        }

        // índice da célula no mapa da masmorra
        int GI(int x, int z) => z * GridN + x;

        // centro da célula (x, z) no mundo, relativo à origem da masmorra
        Vector3 CellWorld(int x, int z) => dOrigin + new Vector3((x - GridN / 2) * 2f + 1f, 0f, (z - 10) * 2f + 1f);

        // célula da masmorra que contém a posição p
        Vector2Int WorldCell(Vector3 p) => new Vector2Int(Mathf.FloorToInt((p.x - dOrigin.x) / 2f) + GridN / 2, Mathf.FloorToInt((p.z - dOrigin.z) / 2f) + 10);
    }
}
