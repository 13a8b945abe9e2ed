/*
 * Puts the player into a survival voxel world and keeps that world in step: either a local world
 * saved to a per-slot file on this device, or a server world opened and edited through social
 * messages. RequestSurvival asks for a world. The server's reply, handled in SvOnSocial, or
 * SvOpenLocal offline, ends in EnterSurvival, which resets the dungeon state, picks a hashed
 * origin, loads the per-world backpack and teleports the player. While inside, UpdateSurvival runs
 * each frame for loading, falls, the edge and periodic saves, and SvSendOp queues block edits for
 * SvFlushOps to batch. ClearSurvival flushes and stores everything before the world state is
 * wiped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Pede um mundo. mode: 0 = o meu, 1 = o de alguém pelo nome, 2 = semente nova.</summary>
        void RequestSurvival(byte mode, string name = null)
        {
            // Nothing happens without a live player and SurvivalAllowed, so every request below
            // assumes a player exists.
            if (player == null || !player.IsAlive || !SurvivalAllowed) return;
            if (inDungeon && !inSurvival)
            {
                Toast("Mundo Survival", "saia daqui antes de entrar num mundo survival", new Color(1f, 0.6f, 0.4f));
                return;
            }
            // Offline or with no WorldNet instance, only the device's own world is possible: mode
            // 2 starts a fresh seed, mode 0 reopens the saved one, and mode 1 is refused.
            if (!WorldNet.Online || WorldNet.I == null)
            {
                // sem servidor: só o meu mundo, guardado neste aparelho
                if (mode == 1)
                {
                    Toast("Mundo Survival", "entrar no mundo de outra pessoa precisa do servidor online", new Color(1f, 0.6f, 0.4f));
                    return;
                }
                SvOpenLocal(mode == 2);
                return;
            }
            // Only requests for my own world (open or new seed) send permissions first; joining
            // someone else's by name does not.
            if (mode == 0 || mode == 2) SvSendPerms();
            svPendingAt = Time.time;
            // The hint is a random value in 1..int.MaxValue-1, sent with every request whatever
            // the mode.
            int seedHint = new System.Random().Next(1, int.MaxValue);
            // A null name is sent as an empty string, so the writer never gets null.
            string nm = name ?? "";
            WorldNet.I.SendSocial(143, w =>
            {
                w.Write(mode);
                w.Write(nm);
                w.Write(seedHint);
            });
            Toast("Mundo Survival", mode == 1 ? "pedindo para entrar no mundo de " + nm + "..."
                : mode == 2 ? "plantando uma semente nova..." : "abrindo o seu mundo...", SvCol);
        }

        /// <summary>
        /// One file per save slot, so each character slot keeps its own local world.
        /// </summary>
        static string SvLocalPath { get { return Path.Combine(Application.persistentDataPath, "survival_local_" + WorldSave.Slot + ".svw"); } }

        /// <summary>
        /// Reads the local world file (seed, generation, edit count, then that many position/byte
        /// pairs) and enters it; a fresh request or a missing, zero-seed or unreadable file gets a
        /// new random seed and an empty diff.
        /// </summary>
        void SvOpenLocal(bool fresh)
        {
            int seed = 0, gen = 0;
            var diff = new Dictionary<int, byte>();
            try
            {
                // Reopening loads the whole diff; asking for a fresh world with a file present
                // only reads the old generation so the new one is numbered one higher.
                if (!fresh && File.Exists(SvLocalPath))
                {
                    using (var r = new BinaryReader(new MemoryStream(File.ReadAllBytes(SvLocalPath))))
                    {
                        seed = r.ReadInt32(); gen = r.ReadInt32();
                        int n = r.ReadInt32();
                        for (int i = 0; i < n; i++) { int p = r.ReadInt32(); diff[p] = r.ReadByte(); }
                    }
                }
                else if (File.Exists(SvLocalPath))
                {
                    // um mundo novo aqui é outra geração
                    using (var r = new BinaryReader(new MemoryStream(File.ReadAllBytes(SvLocalPath)))) { r.ReadInt32(); gen = r.ReadInt32() + 1; }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Survival] mundo local ilegível: " + ex.Message);
                // Any read failure drops the diff and forces a new seed; gen keeps whatever was
                // read before the failure.
                diff.Clear(); seed = 0;
            }
            // Seed 0 means "no world yet": it covers a fresh request, a missing file and the
            // failure path above.
            if (seed == 0)
            {
                seed = new System.Random().Next(1, int.MaxValue);
                diff.Clear();
            }
            // Flags 3 sets bit 1, so the local world always counts as mine (svMine).
            EnterSurvival("sv:local", Save.charName, seed, gen, 3, diff);
            // Marking dirty and saving at once writes the new seed and generation to disk straight
            // away, so a crash before the 15-second save keeps the same world.
            svLocalDirty = true;
            SvSaveLocal();
        }

        /// <summary>
        /// Writes the same layout SvOpenLocal reads; it does nothing for server worlds or when
        /// nothing changed since the last write.
        /// </summary>
        void SvSaveLocal()
        {
            if (svKey != "sv:local" || !svLocalDirty) return;
            // The flag is cleared before the write, so a failed write is only logged and not
            // retried until something marks it dirty again.
            svLocalDirty = false;
            try
            {
                using (var ms = new MemoryStream())
                using (var w = new BinaryWriter(ms))
                {
                    w.Write(svSeed); w.Write(svWorldGen);
                    w.Write(svDiff.Count);
                    foreach (var kv in svDiff) { w.Write(kv.Key); w.Write(kv.Value); }
                    w.Flush();
                    File.WriteAllBytes(SvLocalPath, ms.ToArray());
                }
            }
            catch (Exception ex) { Debug.LogWarning("[Survival] não deu para gravar o mundo local: " + ex.Message); }
        }

        /// <summary>
        /// Handles the survival sub-messages from the server; each case reads its full payload
        /// before deciding whether it applies, so the reader's position stays consistent.
        /// </summary>
        void SvOnSocial(byte sub, BinaryReader r)
        {
            switch (sub)
            {
                // mundo aberto: semente, geração, flags, diferenças e os nomes de quem entrou
                case 144:
                {
                    string key = r.ReadString(), owner = r.ReadString();
                    int seed = r.ReadInt32(), gen = r.ReadInt32();
                    byte flags = r.ReadByte();
                    int n = r.ReadInt32();
                    // cada diferença ocupa 5 bytes: a capacidade não passa do que a mensagem traz
                    long left = r.BaseStream.CanSeek ? (r.BaseStream.Length - r.BaseStream.Position) / 5 : 0;
                    // Example: n = 1,000,000 with 50 bytes left gives a capacity of 10; a negative
                    // n gives 0, and a non-seekable stream gives 0.
                    var diff = new Dictionary<int, byte>((int)Math.Min(Math.Max(0, n), left));
                    for (int i = 0; i < n; i++) { int p = r.ReadInt32(); diff[p] = r.ReadByte(); }
                    // The names of the players who joined follow the diff; they are read only to
                    // consume them.
                    int m = r.ReadInt32();
                    for (int i = 0; i < m; i++) r.ReadString();

                    // Bit 4 and bit 8 of flags are kept even when the message only refreshes the
                    // current world.
                    svOpenFlag = (flags & 4) != 0; svGuildFlag = (flags & 8) != 0;
                    // já estou nele: a semente e a geração confirmam, o resto é só atualizar
                    if (inSurvival && svKey == key && svSeed == seed && svWorldGen == gen)
                    {
                        // Same key, seed and generation means the same world, so only the block
                        // values are applied, with no teleport or reset.
                        foreach (var kv in diff) SvSetLocal(SvWorldGen.PX(kv.Key), SvWorldGen.PY(kv.Key), SvWorldGen.PZ(kv.Key), kv.Value);
                        break;
                    }
                    // pedido antigo que eu já desisti: ignoro, não atropelo o mundo atual
                    if (Time.time - svPendingAt > GalHoldZ1 && !inSurvival) break;
                    // Clearing the pending stamp makes a second, late 144 for the same request
                    // count as stale.
                    svPendingAt = -99f;
                    // Leaving first stores and flushes the current world before EnterSurvival
                    // replaces its state.
                    if (inSurvival) LeaveDungeon(false);
                    EnterSurvival(key, owner, seed, gen, flags, diff);
                    break;
                }
                // outro jogador mexeu num bloco: atualiza aqui e some como poeira
                case 146:
                {
                    string key = r.ReadString();
                    r.ReadUInt32(); // id do construtor
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        int p = r.ReadInt32(); byte v = r.ReadByte();
                        if (!inSurvival || key != svKey) continue;
                        int x = SvWorldGen.PX(p), y = SvWorldGen.PY(p), z = SvWorldGen.PZ(p);
                        byte old = SvGet(x, y, z);
                        SvSetLocal(x, y, z, v);
                        // Dust is shown only when a known, non-air block (255 means no data for
                        // the position in this file's checks) became air, and only within 40 units
                        // of the player (1600 is 40 squared).
                        if (old != 255 && old != 0 && v == 0 && player != null)
                        {
                            Vector3 c = SvWorldOf(x, y, z);
                            if ((c - player.transform.position).sqrMagnitude < 1600f)
                                using (NetSync.Local())
                                    Fx.Burst(c + Vector3.one * 0.5f, SvB.D[old].side, 8, 3f, 0.10f, NarrIn, 9f, 0.6f);
                        }
                    }
                    // Cleared once after the batch, since any of these edits may have changed what
                    // it holds.
                    svNatCache.Clear();
                    break;
                }
                case 147:
                {
                    string reason = r.ReadString();
                    // A refusal also ends the pending request, so a later 144 is treated as stale.
                    svPendingAt = -99f;
                    if (!string.IsNullOrEmpty(reason)) Toast("Mundo Survival", reason, new Color(1f, 0.6f, 0.4f));
                    // o mundo foi-se embora (regerado) e eu estou dentro dele: saio daqui
                    if (inSurvival && !svMine && reason.Contains("mundo novo")) LeaveDungeon(true);
                    break;
                }
                // quem conduz os monstros deste mundo, e os dele
                case 149:
                {
                    string key = r.ReadString();
                    uint cond = r.ReadUInt32();
                    int n = r.ReadInt32();
                    var roster = new List<uint>();
                    for (int i = 0; i < n; i++) roster.Add(r.ReadUInt32());
                    // The roster is read before this check so the stream is fully consumed even
                    // when the message is for another world.
                    if (!inSurvival || key != svKey) break;
                    bool wasMe = SvConductsHere;
                    // The conductor id is also written to dungeonOwner, so both fields name the
                    // same player.
                    svConductor = cond; dungeonOwner = cond;
                    svRoster.Clear(); svRoster.AddRange(roster);
                    // The notice shows only on the change from not conducting to conducting, not
                    // on every repeat of this message.
                    if (!wasMe && SvConductsHere && player != null)
                        Fx.Text("você conduz os monstros deste mundo", player.transform.position + Vector3.up * GainLife, SvCol, RollTime, 1.6f);
                    break;
                }
                // um amigo me chama para o mundo survival dele
                case 150:
                {
                    string from = r.ReadString();
                    AddChat("Mundo Survival", from + " convidou você para o Mundo Survival dele. Fale com Ilvana, a Semeadora de Mundos (ao lado do portal da Ilha do Lar) e escolha \"Entrar no mundo de um amigo\".", SvCol);
                    Toast("Convite: Mundo Survival", from + " chamou você para o mundo dele", SvCol);
                    break;
                }
                // These two sub-messages are accepted and ignored here.
                case 145:
                case 148: break;
            }
        }

        /// <summary>Eu conduzo os monstros deste mundo? Sozinho ou num aberto, só o dono.</summary>
        bool SvConductsHere { get { return !WorldNet.Online || WorldNet.I == null || svConductor == 0 || svConductor == WorldNet.I.MyId; } }

        // ---------- entrar / sair ----------
        static uint SvHash(string s)
        {
            // 32-bit FNV-1a over UTF-16 chars rather than bytes; a null key hashes like an empty
            // one and returns the offset basis unchanged.
            uint h = 2166136261; // FNV-1a
            string t = s ?? "";
            for (int i = 0; i < t.Length; i++) { h = (h ^ t[i]) * 16777619; }
            return h;
        }

        /// <summary>Um ponto só seu no espaço, afastado dos outros mundos.</summary>
        static Vector3 SvOriginOf(string key)
        {
            uint h = SvHash(key);
            // Each axis maps to -2..2, giving 25 possible origins 6200 units apart; example: h = 7
            // gives r1 = 7 % 5 - 2 = 0 and r2 = (7 / 5) % 5 - 2 = -1, so the origin is (0, SurvY,
            // -6200).
            int r1 = (int)(h % 5u) - 2, r2 = (int)((h / 5u) % 5u) - 2;
            return new Vector3(r1 * 6200f, SurvY, r2 * 6200f);
        }

        /// <summary>
        /// Needs svKey and svWorldGen set before SvLoadInv, and the diff and generator in place
        /// before the spawn point and the saved position are checked, which fixes the order below.
        /// </summary>
        void EnterSurvival(string key, string owner, int seed, int worldGen, byte flags, Dictionary<int, byte> diff)
        {
            if (player == null) return;
            if (inDungeon && !inSurvival) return; // masmorra de outro tipo: não troco o que não posso guardar
            StopEmote(); StandUp(false);
            dialog = null;
            // onde eu estava de verdade (a volta serve para a primeira entrada, não para ir de um mundo ao outro)
            if (!inSurvival && player.transform.position.y > -3000f) { svRetPos = player.transform.position; svRetSky = inSky; }
            // The teardown before the flags change leaves no monsters, puppets or views from the
            // previous place inside the new world.
            DespawnAllMonsters();
            ClearMobPuppets();
            CloseAllViews();
            inDungeon = true; inSurvival = true; inSky = false;
            SetSkyVisible(false);
            dungeonIndex = -1; dungeonDepth = 0; dungeonFloorY = -3360f;
            dungeonZone = Zone.Meadow; dungeonOwner = 0; svConductor = 0; svRoster.Clear();
            ClearDungeonInstance();
            dungeonRoot = new GameObject("Mundo Survival").transform;
            dungeonRoot.SetParent(root, false);
            svRoot = dungeonRoot;
            svKey = key; svOwnerName = owner ?? ""; svSeed = seed; svWorldGen = worldGen;
            svMine = (flags & 1) != 0;
            svOrigin = SvOriginOf(key);
            dOrigin = svOrigin; // cantos e portas do lado na mesma base do mapa
            // The area byte lies in 16..245 and is the value SameSurvival compares against other
            // players' state.
            svArea = (byte)(16u + SvHash(key) % 230u);
            GameBounds.MinY = -3430f; // o palco fica lá embaixo
            GameBounds.Half = Mathf.Max(GameBounds.Half, 20000f);
            svGen = new SvWorldGen(seed);
            svDiff.Clear(); svDiffIdx.Clear(); svWetCache.Clear();
            SvClearChunks();
            // SvDiffPut is used rather than filling svDiff directly, so any index kept beside the
            // diff is filled too.
            if (diff != null) foreach (var kv in diff) SvDiffPut(kv.Key, kv.Value);
            svOutPos.Clear(); svOutVal.Clear(); svOutFl.Clear();
            SvLoadInv();
            Vector3Int sp = svGen.SpawnPoint();
            svSpawn = SvWorldOf(sp.x, sp.y, sp.z) + new Vector3(0.5f, 0.2f, 0.5f);
            // A saved position from the backpack wins over the spawn point.
            Vector3 at = svInv.hasPos ? new Vector3(svInv.px, svInv.py, svInv.pz) : svSpawn;
            // um mundo novo de semente nova: corrijo se o lugar guardado ficou fora dele
            if (svInv.hasPos && (Mathf.Abs(svInv.px - svOrigin.x) > 1586f || Mathf.Abs(svInv.pz - svOrigin.z) > 1586f
                || svInv.py < -3405f)) at = svSpawn;
            // svLoading holds the player in UpdateSurvival until the blocks under them are ready.
            dungeonStart = svSpawn;
            svLoading = true; svLoadT = 0f;
            player.Teleport(at);
            player.vy = 0;
            player.facing = Vector3.forward;
            CameraRig.I?.SnapTo(at + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.white, RollTime);
            Sfx.Play(Snd.Portal, 0.9f, 1.05f);
            WarpIn(at, SvCol);
            curZone = (Zone)255;
            RefreshMusic();
            svPrevWeapon = player.weaponId;
            RefreshEquipment();
            svHeldShown = int.MinValue + 1;
            SvEquipHeld(true);
            ApplyStats(true);
            // Restored after ApplyStats so the cap uses the current maxHp; a stored hp of 0 or
            // less keeps the default.
            if (svInv.hp > 0f) player.hp = Mathf.Min(player.maxHp, svInv.hp);
            string who = string.IsNullOrEmpty(svOwnerName) ? Save.charName : svOwnerName;
            Fx.Banner(svMine ? "SEU MUNDO SURVIVAL" : "MUNDO DE " + who.ToUpperInvariant(),
                "colete, crie e sobreviva  •  I: mochila e criar  •  K: árvores  •  1-9: barra", SvCol, RippleSpeed);
            if (!Save.surv.introSeen)
            {
                Save.surv.introSeen = true;
                AddChat("Mundo Survival", "Comece socando troncos (segure o botão esquerdo numa árvore com a mão vazia), faça tábuas e uma Bancada no Criar (I). Cuidado com a fome, o frio, as tempestades e a noite!", SvCol);
            }
            // The world is saved at the end so the return position and backpack changes are on
            // disk.
            SvStartKit();
            SvBuildExitPortal();
            WorldSave.Save();
        }

        /// <summary>Portal de volta ao lado do spawn.</summary>
        void SvBuildExitPortal()
        {
            // Placed 4 blocks east and 3 north of the spawn, one block above that column's height,
            // so it stands on the ground.
            Vector3Int sp = svGen.SpawnPoint();
            int px = sp.x + 4, pz = sp.z + 3;
            int py = svGen.Column(px, pz).h + 1;
            Vector3 at = SvWorldOf(px, py, pz) + new Vector3(0.5f, 0f, 0.5f);
            Transform t = VoxelFactory.Pivot(dungeonRoot, at, "Portal de Volta");
            Color stone = VoxelFactory.Hex("b8b0a0"), gold = VoxelFactory.Hex("5f9a4a");
            // Ten cubes in a ring of radius 1.9, alternating the two colours.
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                VoxelFactory.Cube(t, new Vector3(Mathf.Cos(a) * 1.9f, 0.12f, Mathf.Sin(a) * 1.9f),
                    new Vector3(0.8f, 0.24f, 0.8f), (i % 2 == 0) ? stone : gold);
            }
            // Two pillars of four cubes at x = -1.5 and +1.5.
            foreach (int side in new int[]{ -1, 1 })
                for (int i = 0; i < 4; i++)
                    VoxelFactory.Cube(t, new Vector3(side * 1.5f, NarrIn + i * 0.8f, 0f), new Vector3(0.6f, 0.8f, 0.6f),
                        (i % 2 == 0) ? stone : VoxelFactory.Hex("9a9488"));
            VoxelFactory.Cube(t, new Vector3(0f, RippleSpeed, 0f), new Vector3(RippleSpeed, 0.4f, RollTime), stone);
            VoxelFactory.Cube(t, new Vector3(0f, 3.95f, 0f), new Vector3(0.5f, 0.4f, 0.5f), VoxelFactory.Hex("ffe08a"), true, false);
            var fx = VoxelFactory.Pivot(t, new Vector3(0f, 1.90f, 0f), "Fx");
            fx.gameObject.AddComponent<RaidPortalFx>().Build(VoxelFactory.Hex("6aff8a"), GlBallR, VoxelFactory.Hex("ffe08a"), false);
            // The interactable is only usable while inSurvival; adding it to dungeonInteract as
            // well ties it to this dungeon instance.
            var it = new Interactable { pos = at + Vector3.up, radius = 3.0f,
                prompt = "Portal das Sementes: voltar para Drazyg",
                available = () => inSurvival, use = () => SvAskLeave() };
            interactables.Add(it); dungeonInteract.Add(it);
        }

        /// <summary>
        /// Leaving goes through a confirm dialog, then a rift effect, and only then through
        /// LeaveDungeon.
        /// </summary>
        void SvAskLeave()
        {
            dialog = new Dialog { title = "Sair do Mundo Survival?", color = SvCol,
                text = "Sua mochila deste mundo fica guardada aqui, e o que você construiu continua no mundo. Seu equipamento do jogo volta ao sair." }
                .Add("Sair agora", () => { dialog = null; svPanel = 0; StartRift(() => { if (inSurvival) LeaveDungeon(true); }, 1); })
                .Add("Ficar", () => dialog = null);
        }

        /// <summary>Guarda mochila + estado do mundo; saída/troca de mundo chamam isto (o que foi construído fica).</summary>
        bool ClearSurvival()
        {
            // Returns false when not in a world, so callers can tell whether anything was stored.
            if (!inSurvival) return false;
            // o que estava pendente vai para o servidor antes de eu sair (antes de zerar o mundo)
            SvFlushDrops();
            // Passing true sends the queued block edits at once, before svKey and the world state
            // are cleared below.
            SvFlushOps(true);
            SvStoreInv();
            // The local world is forced dirty so its file is always rewritten on exit.
            if (svKey == "sv:local") { svLocalDirty = true; SvSaveLocal(); }
            else if (WorldNet.Online && WorldNet.I != null)
            {
                string k = svKey;
                // Server worlds only send a leave notice with the key; the edits already went out
                // in the flush above.
                WorldNet.I.SendSocial(145, w => w.Write(k));
            }
            SvClearWater(); SvClearLife(); SvClearPlay(); SvClearFar(); SvClearChunks();
            inSurvival = false; svGen = null; svRoot = null; svDiff.Clear(); svDiffIdx.Clear(); svWetCache.Clear();
            svUnder = false; svCutY = float.PositiveInfinity; svLoading = false;
            svPanel = 0; svFirstPerson = false; KeyboardBrain.Unarmed = false;
            if (Background.I != null) { Background.I.underFog = default; Background.I.homeSky = -1; }
            if (player != null)
            {
                player.holdingTool = false;
                // The main-game weapon from the save is restored, limited to ids 0..41.
                int want = Mathf.Clamp(Save.weapon, 0, 41);
                if (player.weaponId != want) player.SwitchWeapon(want);
                player.ult = 0f;
            }
            svPrevWeapon = -1;
            curZone = (Zone)255;
            WorldSave.Save();
            return true;
        }

        /// <summary>
        /// Restores the sky state, then moves to a safe spot near the recorded return point.
        /// </summary>
        void SvLeaveTo()
        {
            inSky = svRetSky; SetSkyVisible(inSky);
            Vector3 pos = SafeSpot(svRetPos);
            player.Teleport(pos);
            CameraRig.I?.SnapTo(pos + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.white, 0.5f);
            WarpIn(pos, SvCol);
            Sfx.Play(Snd.Portal, 0.8f);
            ApplyStats(true);
            RefreshEquipment();
        }

        // ---------- inventário do mundo atual (mochila própria, com geração) ----------
        void SvLoadInv()
        {
            SurvivalSave s = Save.surv;
            svInv = null;
            foreach (var w in s.worlds) if (w.key == svKey) { svInv = w; break; }
            // mundo novo de semente nova: a mochila velha dele não combina com o chão de hoje
            if (svInv != null && svInv.gen != svWorldGen) { s.worlds.Remove(svInv); svInv = null; }
            if (svInv == null)
            {
                svInv = new SvWorldInv { key = svKey, gen = svWorldGen };
                // limita a guardar poucos mundos (o mais antigo cai fora)
                s.worlds.Add(svInv);
                // At most 6 worlds are kept, and the one with the smallest lastSeen is removed;
                // the new entry's lastSeen is only stamped after this loop, so if it is the oldest
                // the loop stops instead of removing it.
                while (s.worlds.Count > 6)
                {
                    int old = 0;
                    for (int i = 1; i < s.worlds.Count; i++) if (s.worlds[i].lastSeen < s.worlds[old].lastSeen) old = i;
                    if (s.worlds[old] == svInv) break;
                    s.worlds.RemoveAt(old);
                }
            }
            // Older or partial saves are patched so the code below can index the bar and lists
            // without null checks.
            if (svInv.bar == null || svInv.bar.Length < 9) svInv.bar = new int[9];
            if (svInv.items == null) svInv.items = new List<int>();
            if (svInv.chest == null) svInv.chest = new List<int>();
            if (svInv.wear == null) svInv.wear = new List<int>();
            svInv.lastSeen = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            svBag.Clear();
            // Items are stored as flat key/count pairs; example: [5, 3, 7, 0] gives the bag {5:
            // 3}, since zero counts are skipped and an odd trailing value is ignored.
            for (int i = 0; i + 1 < svInv.items.Count; i += 2) if (svInv.items[i + 1] > 0) svBag[svInv.items[i]] = svInv.items[i + 1];
            svWear.Clear();
            for (int i = 0; i + 1 < svInv.wear.Count; i += 2) svWear[svInv.wear[i]] = svInv.wear[i + 1];
            // A stored hunger of 0 or less counts as unset and becomes 100, warmth becomes 50, and
            // a negative mana stays -1.
            svHunger = svInv.hunger > 0 ? svInv.hunger : 100f;
            svWarmth = svInv.warmth > 0 ? svInv.warmth : 50f;
            svMana = svInv.mana >= 0 ? svInv.mana : -1f;
        }

        /// <summary>
        /// The reverse of SvLoadInv: packs the live bag and wear back into flat pairs in the save
        /// entry.
        /// </summary>
        void SvStoreInv()
        {
            if (svInv == null) return;
            svInv.items.Clear();
            foreach (var kv in svBag) if (kv.Value > 0) { svInv.items.Add(kv.Key); svInv.items.Add(kv.Value); }
            svInv.wear.Clear();
            foreach (var kv in svWear) { svInv.wear.Add(kv.Key); svInv.wear.Add(kv.Value); }
            // Position and hp are not stored while loading or dead, so a spot before landing or a
            // dead state never becomes the place to return to.
            if (player != null && player.IsAlive && !svLoading)
            {
                Vector3 a = player.transform.position;
                svInv.hasPos = true; svInv.px = a.x; svInv.py = a.y; svInv.pz = a.z;
                svInv.hp = player.hp;
            }
            svInv.hunger = svHunger; svInv.warmth = svWarmth; svInv.mana = svMana;
            svInv.lastSeen = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Barra de partida de um mundo novo.</summary>
        void SvStartKit()
        {
            // Does anything only when the bag is empty.
            if (svBag.Count > 0) return;
            bool empty = true;
            for (int i = 0; i < svInv.bar.Length; i++) if (svInv.bar[i] != 0) empty = false;
            if (empty) svInv.bar[0] = 0;
        }

        // ---------- construção: envio em lote (segura o pico de pedra e bata, sem martelar o servidor) ----------
        void SvSendOp(int x, int y, int z, byte v, bool regrow = false)
        {
            // mundo local: só marca que mudou (vai junto na próxima gravação)
            if (svKey == "sv:local") { svLocalDirty = true; return; }
            if (!WorldNet.Online || WorldNet.I == null) return;
            // The three lists grow together and always have the same length; index i in each
            // describes one edit.
            svOutPos.Add(SvWorldGen.Pack(x, y, z)); svOutVal.Add(v); svOutFl.Add((byte)(regrow ? 1 : 0));
            // 500 queued edits force an immediate send whatever the timer says.
            if (svOutPos.Count >= 500) SvFlushOps(true);
        }

        /// <summary>
        /// Sends the queued edits in one 146 message at most once per AltarStepRise seconds unless
        /// now is true; the timer only runs while something is queued.
        /// </summary>
        void SvFlushOps(bool now)
        {
            if (svOutPos.Count == 0) return;
            svOutT -= Time.unscaledDeltaTime;
            if (!now && svOutT > 0f) return;
            svOutT = AltarStepRise;
            // Edits queued while the server is down are discarded rather than kept.
            if (!WorldNet.Online || WorldNet.I == null || svKey == "sv:local") { svOutPos.Clear(); svOutVal.Clear(); svOutFl.Clear(); return; }
            // The writer reads copies, not the lists cleared on the next line; each edit takes an
            // int position and two bytes on the wire.
            int[] pos = svOutPos.ToArray(); byte[] val = svOutVal.ToArray(); byte[] fl = svOutFl.ToArray();
            svOutPos.Clear(); svOutVal.Clear(); svOutFl.Clear();
            string key = svKey;
            WorldNet.I.SendSocial(146, w =>
            {
                w.Write(key);
                w.Write(pos.Length);
                for (int i = 0; i < pos.Length; i++) { w.Write(pos[i]); w.Write(val[i]); w.Write(fl[i]); }
            });
        }

        // ---------- ver os amigos dentro do mundo survival ----------
        byte SvNetArea { get { return svArea; } }
        /// <summary>
        /// A remote player is shown only when the area byte in its state matches this world and its
        /// position, read from floats at bytes 2, 6 and 10, lies within 1636 units of the origin
        /// and between -3440 and -3200 in height.
        /// </summary>
        bool SameSurvival(WorldNet.Remote rm)
        {
            if (rm.state.Length < 14 || rm.state[1] != svArea || player == null) return false; // outro mundo, some daqui
            float rx = BitConverter.ToSingle(rm.state, 2), ry = BitConverter.ToSingle(rm.state, 6), rz = BitConverter.ToSingle(rm.state, 10);
            return Mathf.Abs(rx - svOrigin.x) < 1636f && Mathf.Abs(rz - svOrigin.z) < 1636f
                && ry > -3440f && ry < -3200f; // perto do chão do mundo
        }
        /// <summary>
        /// Slightly tighter than the range used for remote players: 1596 units from the origin and
        /// height between -3420 and -3240.
        /// </summary>
        bool SvMobInWorld(Vector3 pos)
        {
            return Mathf.Abs(pos.x - svOrigin.x) < 1596f && Mathf.Abs(pos.z - svOrigin.z) < 1596f && pos.y > -3420f && pos.y < -3240f;
        }

        /// <summary>Vigia de cada quadro: carga do mundo, queda no vazio, borda do mundo e gravação periódica.</summary>
        void UpdateSurvival(Vector3 pp)
        {
            // Checks the entrance every AscMax frames, even when not in a world.
            if (Time.frameCount % AscMax == 0) SyncSurvivalEntrance();
            if (!inSurvival || player == null) return;
            SvStream(pp);
            SvUpdateFar(pp);
            if (svLoading)
            {
                svLoadT += Time.deltaTime;
                Vector3Int bk = SvBlockOf(pp);
                // Once blocks are ready, the player is stepped upward to the first spot where the
                // block and the one above are both free; example: feet at y 40 with 40 and 41
                // solid and 42 and 43 clear lands at y 42, placed 0.1 above the block.
                if (SvReadyAt(pp))
                {
                    // pousa no chão de verdade (nada de cair dois pisos e bater)
                    int y = bk.y; int guard = 0;
                    while (guard++ < 120 && y < 126 && (SvSolidAt(bk.x, y, bk.z) || SvSolidAt(bk.x, y + 1, bk.z))) y++;
                    if (y != bk.y) { Vector3 w = SvWorldOf(bk.x, y, bk.z) + new Vector3(0.5f, 0.1f, 0.5f); player.Teleport(w); }
                    svLoading = false;
                }
                else
                {
                    // While blocks are missing the player is pinned in place with no fall speed
                    // and brief invulnerability, and after 25 seconds they are sent to the spawn
                    // anyway.
                    player.Teleport(pp); player.vy = 0; player.invuln = Mathf.Max(player.invuln, 0.5f);
                    if (svLoadT > 25f) { svLoading = false; player.Teleport(svSpawn + Vector3.up * 2f); }
                }
            }
            else
            {
                // caiu do mundo: volta ao ponto de partida, sem dano
                if (pp.y < -3415f) { player.Teleport(svSpawn + Vector3.up * 2f); player.vy = 0; svFallMinVy = 0f; Fx.Text("você caiu do mundo", svSpawn + Vector3.up * 3f, SvCol, 0.8f, 1.6f); }
                // fim do mundo: mundo finito, segura o jogador na borda
                float lim = 1530f;
                Vector3 off = pp - svOrigin;
                if (Mathf.Abs(off.x) > lim || Mathf.Abs(off.z) > lim)
                {
                    off.x = Mathf.Clamp(off.x, -lim, lim); off.z = Mathf.Clamp(off.z, -lim, lim);
                    player.Teleport(svOrigin + off); player.knockVel = Vector3.zero;
                    if (Time.time - svEdgeMsgT > 6f) { svEdgeMsgT = Time.time; Fx.Text("o fim do mundo: só mar daqui em diante", pp + Vector3.up * 2.4f, new Color(RollTime, 0.92f, 1f), 0.75f, 1.6f); }
                }
            }
            SvUpdatePlay(pp);
            SvUpdateLife(pp);
            // Water is updated only after loading ends.
            if (!svLoading) SvUpdateWater(pp);
            SvFlushOps(false);
            // Every 15 seconds the backpack is stored in the save and the local file is rewritten
            // if dirty.
            svSaveT -= Time.deltaTime;
            if (svSaveT <= 0f) { svSaveT = 15f; SvStoreInv(); SvSaveLocal(); }
        }

        /// <summary>
        /// Does nothing without a player.
        /// </summary>
        void SvSwim(Vector3 pp) { if (player == null) return; SvSwimTick(pp); }
        // ---------- pontes com o mundo principal (Background, toca, hud) ----------
        Music SvMusic()
        {
            return Music.Survival;
        }

        /// <summary>
        /// Gives the camera's floor height at (x, z): underground it is just below the player's
        /// block; otherwise it scans down from 8 blocks above the player (capped at 127) for the
        /// first solid non-leaf block, or water block 8, and returns -9999 when nothing is known.
        /// </summary>
        float SvCamGround(float x, float z)
        {
            if (player == null || svGen == null) return -9999f;
            Vector3Int pb = SvBlockOf(player.transform.position);
            if (svUnder) return svOrigin.y + pb.y - 1f;
            int lx = Mathf.FloorToInt(x - svOrigin.x), lz = Mathf.FloorToInt(z - svOrigin.z);
            for (int y = Mathf.Min(127, pb.y + 8); y >= 0; y--)
            {
                byte b = SvGet(lx, y, lz);
                // A 255 means that column has no data yet, so no floor is reported rather than a
                // wrong one.
                if (b == 255) return -9999f;
                if (SvB.Solid(b) && !SvB.D[b].leaves) return svOrigin.y + y + 1.4f;
                if (b == 8) return SvSeaY + AltarStepRise;
            }
            return -9999f;
        }

        float SvCamCeil()
        {
            // Only underground and in an action or third-person camera; otherwise there is no
            // ceiling.
            if (!svUnder || player == null || (!CameraPrefs.ActionCam && !ThirdPerson)) return float.PositiveInfinity;
            Vector3Int pb = SvBlockOf(player.transform.position);
            for (int y = pb.y + 2; y < Mathf.Min(128, pb.y + 20); y++)
            {
                // Missing data (255) counts as air, so an unloaded block never makes a ceiling.
                byte b = (SvGet(pb.x, y, pb.z) == 255) ? (byte)0 : SvGet(pb.x, y, pb.z);
                if (SvB.Opaque(b)) return svOrigin.y + y - 0.6f;
            }
            return float.PositiveInfinity;
        }

        /// <summary>
        /// Walks from focus toward the camera in 0.5 steps starting at 0.6, and on the first opaque
        /// block pulls the camera to 0.75 before it but never nearer than 0.8; example: a hit at t
        /// = 3.1 puts it at 2.35.
        /// </summary>
        Vector3 SvCamCollide(Vector3 focus, Vector3 pos)
        {
            // Underground, and for arms shorter than 0.5, the position is returned as is.
            if (svUnder) return pos;
            Vector3 d = pos - focus; float len = d.magnitude;
            if (len < 0.5f) return pos;
            Vector3 fw = d / len;
            for (float t = 0.6f; t <= len; t += 0.5f)
            {
                Vector3 p = focus + fw * t;
                Vector3Int b = SvBlockOf(p);
                byte v = SvGet(b.x, b.y, b.z);
                if (v != 255 && SvB.Opaque(v)) return focus + fw * Mathf.Max(0.8f, t - 0.75f);
            }
            return pos;
        }
    }
}
