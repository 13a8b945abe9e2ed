/*
 * Runs the client side of arena PvP inside the world mode: joining and leaving the matchmaking
 * queue, reading the server's arena messages, and moving the player into and out of a generated
 * arena, plus one collection-visual row of the character panel. Requests go out through SendSocial
 * with sub-codes 80, 81, 82, 84 and 86, and replies come back through OnArenaSocial, which updates
 * the queue fields and passes match state on to OnArenaMatchState. arenaQ tracks the queue: 0
 * means free, 1 means queued as reported by status 82, 2 means an invite is open and 3 means a
 * match is starting or running. EnterArenaPvp saves a return point, ends every other activity,
 * builds the map, gates and ring, and respawns the player. LeaveArenaPvp and ClearArenaPvp undo
 * that and share the arenaLeaving flag so that only one leave notice is sent.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // linha da arma no painel de visual: ícone, nome, visual da coleção e atalho para a coleção.
        // devolve o item do visual quando o mouse está sobre a linha
        Item DrawWeaponVisualRow(Rect row, Vector2 mouse)
        {
            bool hover = row.Contains(mouse);
            // A skin exists only when a collection visual is set for the current weapon. The icon
            // and name show the skin, or the equipped weapon when there is no skin.
            Item skin = WeaponSkinItem(Save.weapon);
            Item shown = skin ?? EquippedWeaponItem(Save.weapon);
            // The row gets its highlighted style only while a collection visual is active.
            Gui.GlassRow(row, hover, skin != null, 16f);
            Rect icon = new Rect(row.x + 12f, row.y + 10f, 80f, 80f);
            ItemIcons.Slot(icon, shown, false, false);
            Gui.Text(new Rect(icon.xMax + 16f, row.y + 8f, 260f, 20f), "Arma  ·  " + WeaponRegistry.NameOf(Save.weapon), 14, Gui.GlassHint, TextAnchor.UpperLeft, 0);
            Gui.TextFit(new Rect(icon.xMax + 16f, row.y + 26f, row.width - icon.width - 44f, 26f), shown != null ? shown.name : "Nada equipado", 18, shown != null ? shown.RarityColor : Gui.GlassHint, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(icon.xMax + 16f, row.y + 50f, row.width - icon.width - 44f, 18f), skin != null ? "visual da coleção (os atributos são da arma equipada)" : "arma equipada", 12, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            Rect useBtn = new Rect(icon.xMax + 16f, row.yMax - 32f, 120f, 26f);
            // The "use equipped" button appears only when a skin is set. Clicking it clears the
            // skin with an empty id and returns null, so no tooltip is drawn on the click frame.
            if (skin != null)
            {
                Gui.RoundRect(useBtn, new Color(1f, 1f, 1f, useBtn.Contains(mouse) ? 0.2f : 0.08f), 10f);
                Gui.TextFit(useBtn, "Usar a equipada", 12, Color.white, TextAnchor.MiddleCenter, 0);
                if (GUI.Button(useBtn, GUIContent.none, GUIStyle.none))
                {
                    SetWeaponSkin(Save.weapon, "");
                    return null;
                }
            }
            // Takes its y from useBtn even when that button is not drawn, so the collection button
            // keeps the same place either way.
            Rect collBtn = new Rect(row.xMax - 118f, useBtn.y, 106f, 26f);
            Gui.RoundRect(collBtn, new Color(CharSec.r, CharSec.g, CharSec.b, collBtn.Contains(mouse) ? 0.38f : 0.2f), 10f);
            // The same index 4 goes to WardCount here and to wardPick below, so the button opens
            // the category whose count it shows.
            Gui.TextFit(collBtn, "Coleção (" + WardCount(4) + ")", 12, Color.white, TextAnchor.MiddleCenter, 1);
            if (GUI.Button(collBtn, GUIContent.none, GUIStyle.none))
            {
                // Resyncs the wardrobe before switching the picker to that category and resetting
                // its scroll.
                SyncWardrobe();
                wardPick = 4;
                wardScroll = Vector2.zero;
                Sfx.Play(Snd.Click, 0.4f, 1.2f, 0f);
                return null;
            }
            // Returns only a hovered collection skin, so the caller never gets the plain equipped
            // weapon for a tooltip.
            return hover && skin != null ? skin : null;
        }

        // ---------------------------------------------------------------- Arena PvP

        // -------------------------------------------------------- arena helpers

        void ClearArenaMap()
        {
            // Gates and ring are built under arenaRoot, so destroying the root removes them too.
            // The references are cleared afterwards so nothing points at destroyed objects.
            if (arenaRoot != null) Destroy(arenaRoot.gameObject);
            arenaRoot = null;
            arenaGates[0] = arenaGates[1] = null;
            arenaRing = null;
            arenaRingSegs.Clear();
            // -1 differs by more than 0.05 from any real radius, so the next SetArenaRing call
            // with the ring on always repositions the segments.
            arenaRingShown = -1f;
        }

        void BuildArenaMap(int map, int mode, UnityEngine.Vector3 o)
        {
            // Clears any previous arena first, so a rebuild never leaves the old map, gates or
            // ring behind.
            ClearArenaMap();
            // When gen is null, null materials are passed on to the map, gate and ring builders.
            Material lit = gen != null ? gen.LitMat : null;
            Material glow = gen != null ? gen.GlowMat : null;
            ArenaMapBuild built = ArenaMaps.Build(map, mode, o, root, lit, glow, "ArenaPvp");
            arenaRoot = built.root;
            BuildArenaGates(o, built.radius, mode, built.gate);
            BuildArenaRingFx(o, built.gate);
            // Resets the background's underFog setting to its default once the map is built.
            if (Background.I != null) Background.I.underFog = default;
        }

        // um portão brilhante em cada lado do time, atravessando a arena
        void BuildArenaGates(UnityEngine.Vector3 o, float R, int mode, Color col)
        {
            // The gates stand at ±GateZ from the centre on z. Each spans the chord of a circle of
            // radius R at that distance.
            float gz = ArenaPvp.GateZ(mode);
            // The chord half-length is sqrt(R² − gz²), floored at 1 inside the root so it never
            // goes negative, plus 0.5 of overhang. For example, R=10 and gz=6 give sqrt(64)+0.5 =
            // 8.5, and gz ≥ R gives 1.5.
            float half = Mathf.Sqrt(Mathf.Max(1f, R * R - gz * gz)) + 0.5f;
            for (int side = 0; side < 2; side++)
            {
                var boxes = new List<WorldGen.Box>();
                // Side 0 (blue tint) sits at −gz and side 1 (red tint) at +gz.
                float z = o.z + (side == 0 ? -gz : gz);
                Color tint = side == 0 ? Color.Lerp(col, ArenaBlue, 0.5f) : Color.Lerp(col, ArenaRed, 0.5f);
                // Posts 0.14 wide stand every 1.1 units across the chord. Their heights vary
                // between 2.35 and 2.85 along a sine wave.
                for (float x = -half; x <= half; x += 1.1f)
                {
                    float h = 2.6f + 0.25f * Mathf.Sin(x * 1.3f);
                    boxes.Add(new WorldGen.Box { min = new Vector3(o.x + x - 0.07f, o.y, z - 0.07f), max = new Vector3(o.x + x + 0.07f, o.y + h, z + 0.07f), col = tint, glow = true });
                }
                // A thin floor strip and a top bar 2.75–2.85 high close each gate. The bar reaches
                // the tallest post height.
                boxes.Add(new WorldGen.Box { min = new Vector3(o.x - half, o.y + 0.02f, z - 0.25f), max = new Vector3(o.x + half, o.y + 0.09f, z + 0.25f), col = tint, glow = true });
                boxes.Add(new WorldGen.Box { min = new Vector3(o.x - half, o.y + 2.75f, z - 0.05f), max = new Vector3(o.x + half, o.y + 2.85f, z + 0.05f), col = tint, glow = true });
                // Each side becomes a single mesh object, so SetArenaGates can toggle a whole gate
                // at once.
                arenaGates[side] = WorldGen.BuildBoxMesh(arenaRoot, side == 0 ? "PortaoA" : "PortaoB", boxes, gen != null ? gen.LitMat : null, gen != null ? gen.GlowMat : null, false, false);
            }
        }

        void SetArenaGates(bool on)
        {
            // Skips any side that is missing or already in the requested state, so the opening
            // burst plays only on a real on-to-off change.
            for (int side = 0; side < 2; side++)
            {
                if (arenaGates[side] == null || arenaGates[side].activeSelf == on) continue;
                arenaGates[side].SetActive(on);
                if (!on && arenaCore != null)
                {
                    // The burst position needs arenaCore.mode, so it is skipped when there is no
                    // core.
                    float gz = ArenaPvp.GateZ(arenaCore.mode);
                    Fx.Burst(arenaOrigin + new Vector3(0f, 1.3f, side == 0 ? -gz : gz), side == 0 ? ArenaBlue : ArenaRed, 24, 7f, 0.14f, 0.7f, 14f, 0.6f, null);
                }
            }
        }

        void BuildArenaRingFx(UnityEngine.Vector3 o, Color col)
        {
            arenaRing = VoxelFactory.Pivot(arenaRoot, o, "AnelArena");
            arenaRingSegs.Clear();
            Color tint = Color.Lerp(col, ArenaRed, 0.6f);
            // Creates 48 segments at the origin and keeps the ring hidden. SetArenaRing places
            // them when it is first turned on.
            for (int i = 0; i < 48; i++)
            {
                Transform seg = VoxelFactory.Cube(arenaRing, Vector3.zero, new Vector3(0.18f, 2.2f, 0.18f), tint, true, false, false, "Anel").transform;
                arenaRingSegs.Add(seg);
            }
            arenaRing.gameObject.SetActive(false);
            arenaRingShown = -1f;
        }

        void SetArenaRing(bool on, float radius)
        {
            if (arenaRing == null) return;
            if (arenaRing.gameObject.activeSelf != on) arenaRing.gameObject.SetActive(on);
            // Turning the ring off only hides it. Positions are recomputed only when the radius
            // moves by at least 0.05, which saves touching 48 transforms every call.
            if (!on || Mathf.Abs(radius - arenaRingShown) < 0.05f) return;
            arenaRingShown = radius;
            int n = arenaRingSegs.Count;
            for (int i = 0; i < n; i++)
            {
                // Spacing is even: with 48 segments each step is 7.5°. For example, with radius
                // 12, segment 12 (90°) goes to (0, 1.1, 12).
                float ang = (float)i / n * Mathf.PI * 2f;
                Transform seg = arenaRingSegs[i];
                if (seg != null) seg.localPosition = new Vector3(Mathf.Cos(ang) * radius, 1.1f, Mathf.Sin(ang) * radius);
            }
        }

        void UpdateArenaAmbient(float dt, UnityEngine.Vector3 pp)
        {
            // Motes are skipped outside a match and when particles are scaled to zero.
            if (arenaCore == null || GfxPrefs.ParticleScale <= 0f) return;
            arenaAmbT -= dt;
            if (arenaAmbT > 0f) return;
            // The countdown restarts at the map's interval, so one mote spawns per interval. It is
            // placed at the camera's follow target, or at pp when there is none.
            arenaAmbT = ArenaMaps.AmbientInterval;
            UnityEngine.Vector3 at = CameraRig.I != null && CameraRig.I.follow != null ? CameraRig.I.follow.position : pp;
            ArenaMaps.AmbientMote(arenaCore.map, at);
        }

        /// <summary>
        /// Falls back to id 1 when offline or when the network id is still 0.
        /// </summary>
        uint ArenaMe => (WorldNet.I != null && WorldNet.I.MyId != 0) ? WorldNet.I.MyId : 1u;
        ArenaCore.P ArenaMeP => arenaCore?.Find(ArenaMe);
        /// <summary>
        /// Team 0 when the local player is not in the current core or there is no core.
        /// </summary>
        int ArenaMyTeam => ArenaMeP?.team ?? 0;

        /// <summary>
        /// Map 0 gives Meadow, 1 gives Forest, and any other value gives Desert.
        /// </summary>
        static Zone ArenaZone(int map) => map == 1 ? Zone.Forest : (map == 0 ? Zone.Meadow : Zone.Desert);

        UnityEngine.Vector3 ArenaSpawnWorld(int team, int idx)
        {
            // Uses mode 0 without a core and lifts the point 0.2 above the spawn offset.
            return arenaOrigin + ArenaPvp.SpawnOffset(arenaCore == null ? 0 : arenaCore.mode, team, idx) + Vector3.up * 0.2f;
        }

        // pede o resumo de temporada/rating/histórico ao servidor (82). Só com a rede online.
        void RequestArenaStatus()
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            // Records when the last status request went out.
            arenaStatusAt = Time.unscaledTime;
            WorldNet.I.SendSocial((byte)82, null);
        }

        // entra na fila de matchmaking. Operação rápida: a pessoa é colocada na fila na hora
        // (o convite chega quando fecha). Aceita grupo: só o líder da party enfileira e
        // arrasta os outros membros (mod 80).
        void ArenaJoinQueue(int mode, bool withParty)
        {
            // Checks run in order (online, level 20, realm 0, not already in a queue state). The
            // first one that fails stops the call.
            var net = WorldNet.I;
            if (!WorldNet.Online || net == null)
            {
                // single-player: partida de outra pessoa nunca chega sem servidor.
                Toast("Sem servidor", "a Arena PvP ranqueada precisa do servidor online", ArenaGold);
                return;
            }
            if (Save.level < 20)
            {
                Toast("Nível " + 20 + " necessário",
                    "a Arena PvP abre no nível " + 20, ArenaRed);
                Sfx.Play(Snd.Beep, 0.6f, 0.7f, 0.06f);
                return;
            }
            if (gen == null || gen.realm != 0)
            {
                Toast("Arena PvP", "a fila só abre em Draziland", ArenaGold);
                return;
            }
            // Any non-zero queue state returns silently. arenaQ itself is not set here; it changes
            // when a status 82 reply reports the queue.
            if (arenaQ != 0) return;
            var others = new List<uint>();
            if (withParty)
            {
                if (!InParty || partyLeader != net.MyId)
                {
                    Toast("Arena PvP", "só o líder do grupo coloca o grupo na fila", ArenaGold);
                    return;
                }
                others = PartyOthers();
                // The leader counts as one member, so a leader with two others needs a team size
                // of at least 3.
                if (1 + others.Count > ArenaPvp.TeamSize(mode))
                {
                    Toast("Grupo grande demais", "o grupo não cabe no " + ArenaPvp.ModeNames[mode], ArenaRed);
                    return;
                }
            }
            // The payload is the mode byte, the member count byte, then each member's uint id. A
            // solo queue sends count 0.
            var ids = others;
            net.SendSocial((byte)80, (System.IO.BinaryWriter w) =>
            {
                w.Write((byte)mode);
                w.Write((byte)ids.Count);
                foreach (uint id in ids) w.Write(id);
            });
            Sfx.Play(Snd.Gong, 0.5f, 1.3f, 0f);
        }

        void ArenaLeaveQueue()
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            WorldNet.I.SendSocial((byte)81, null);
        }

        // aceitar/recusar o convite de partida encontrada
        void ArenaAnswerFound(bool yes)
        {
            // Only works while an invite is on screen.
            if (!arenaFoundOn) return;
            // The entry check applies only to accepting. Declining is always sent.
            if (yes && !ArenaCanEnter(out string blocker))
            {
                // não dá para entrar agora: não avisa o servidor como aceite
                Toast("Não dá para entrar agora", blocker, ArenaRed);
                return;
            }
            int pid = arenaFoundId;
            // Sends the invite's match id with the answer.
            WorldNet.I?.SendSocial((byte)84, (System.IO.BinaryWriter w) => { w.Write(pid); w.Write(yes); });
            if (yes) { arenaFoundMine = true; /* espera os outros dentro da janela */ Sfx.Play(Snd.Click, 0.7f, 1.2f, 0f); }
            else
            {
                // Declining hides the invite locally. Accepting keeps it open, with arenaFoundMine
                // marking the local accept.
                arenaFoundOn = false;
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
            }
        }

        // dá para entrar na partida agora? Precisa do personagem de pé num mundo carregado
        // (não no barco, não caído).
        bool ArenaCanEnter(out string why)
        {
            why = "";
            // Checks run in order, and only the first blocker's reason is returned.
            if (player == null || !running || loading) { why = "o mundo ainda está carregando"; return false; }
            if (dead || !player.IsAlive) { why = "você está caído"; return false; }
            if (onBoat) { why = "desembarque do barco primeiro"; return false; }
            return true;
        }

        // ------------------------------------------------------- social 80..89

        void OnArenaSocial(byte sub, System.IO.BinaryReader r)
        {
            // Sub-codes not listed in the switch are read past without effect.
            switch (sub)
            {
                case 82: // resumo de temporada / rating / fila / ultima partida
                {
                    // Fields are read in the exact order the server writes them. Any change on
                    // either side has to match.
                    byte q = r.ReadByte(), qmode = r.ReadByte();
                    float qAt = r.ReadSingle(), qEst = r.ReadSingle();
                    int qParty = r.ReadByte();
                    string qLeader = r.ReadString();
                    float penalty = r.ReadSingle();
                    // Seven fields for each of the three modes.
                    for (int m = 0; m < 3; m++)
                    {
                        arenaRating[m] = r.ReadInt32();
                        arenaWins[m] = r.ReadInt32();
                        arenaLosses[m] = r.ReadInt32();
                        arenaDraws[m] = r.ReadInt32();
                        // The tier is clamped so it is always a valid TierNames index.
                        arenaTiers[m] = Mathf.Clamp(r.ReadByte(), 0, ArenaPvp.TierNames.Length - 1);
                        arenaPos[m] = r.ReadInt32();
                        arenaBest[m] = r.ReadInt32();
                    }
                    arenaSeason = r.ReadInt32();
                    string last = r.ReadString();
                    // Saved before arenaQ is overwritten, so the "in queue" banner shows only on
                    // the change into queued.
                    bool wasQueued = arenaQ == 1;
                    arenaQ = q;
                    arenaQMode = (byte)Mathf.Min(qmode, 2);
                    if (q == 1)
                    {
                        // The server sends seconds already spent in the queue, turned here into a
                        // local start time. For example, qAt=30 at unscaled time 100 gives 70.
                        arenaQAt = Time.unscaledTime - qAt;
                        arenaQEst = qEst;
                        arenaQParty = qParty;
                        arenaQLeader = qLeader ?? "";
                    }
                    // The penalty is remaining seconds, stored as a local end time. Zero or a
                    // negative value clears it.
                    arenaPenaltyEnd = penalty > 0 ? Time.unscaledTime + penalty : 0f;
                    arenaStatusGot = true;
                    if (q == 1 && !wasQueued)
                        Fx.Banner("NA FILA " + ArenaPvp.ModeNames[(int)arenaQMode], qParty > 1 ? "com o grupo  •  " + qParty + " jogadores" : "procurando adversários do seu nível", ArenaGold, 2f);
                    // A non-empty last-match summary goes to both chat and a toast.
                    if (!string.IsNullOrEmpty(last))
                    {
                        AddChat("Arena PvP", last, ArenaGold);
                        Toast("Arena PvP", last, ArenaGold);
                    }
                    break;
                }
                case 83: // partida encontrada (convite) ou espelho de aceites/fim do convite
                {
                    int pmatch = r.ReadInt32();
                    byte pmode = r.ReadByte(), pmap = r.ReadByte();
                    float pend = r.ReadSingle();
                    int total = r.ReadByte(), yes = r.ReadByte();
                    bool mine = r.ReadBoolean();
                    // For any outcome other than 0, the match id, counts and timing read above are
                    // not stored.
                    byte outcome = r.ReadByte(); // 0 = convite novo, 1 = partida começando, outro = convite encerrado
                    if (outcome == 0)
                    {
                        // An invite counts as fresh when none is showing or the match id changed.
                        // Repeated updates for the same invite refresh the counts without
                        // replaying the sounds.
                        bool fresh = !arenaFoundOn || arenaFoundId != pmatch;
                        arenaFoundId = pmatch;
                        arenaFoundMode = (byte)Mathf.Min(pmode, 2);
                        arenaFoundMap = (byte)Mathf.Min(pmap, 2);
                        arenaFoundEnd = Time.unscaledTime + pend;
                        arenaFoundTotal = total; arenaFoundYes = yes; arenaFoundMine = mine;
                        arenaFoundOn = true;
                        // Every new or refreshed invite sets arenaQ to 2.
                        arenaQ = 2;
                        if (fresh)
                        {
                            Sfx.Play(Snd.Gong, 0.9f, 1.1f, 0f);
                            Sfx.Play(Snd.UltCharge, 0.6f, 1.2f, 0f);
                        }
                    }
                    else if (arenaFoundId == pmatch || !arenaFoundOn)
                    {
                        arenaFoundOn = false;
                        if (outcome == 1)
                        {
                            arenaQ = 3;
                            Fx.Banner("TODOS ACEITARAM", "abrindo a arena...", ArenaGold, 1.6f);
                        }
                    }
                    break;
                }
                case 85: // estado da partida
                    // The match payload is parsed by ArenaCore.Read. OnArenaMatchState ignores a
                    // null result.
                    OnArenaMatchState(ArenaCore.Read(r));
                    break;
                case 87: // resultado da partida (rating + MVP)
                {
                    // Object initializer assignments run in source order, so the reads follow the
                    // server's field order.
                    var res = new ArenaResultView
                    {
                        matchId = r.ReadInt32(), mode = r.ReadByte(), map = r.ReadByte(),
                        outcome = r.ReadByte(), oldR = r.ReadInt32(), newR = r.ReadInt32(),
                        tier = r.ReadByte(), pos = r.ReadInt32(), mine = r.ReadByte(), theirs = r.ReadByte(),
                        mvp = r.ReadString(), wins = r.ReadInt32(), losses = r.ReadInt32()
                    };
                    // Mode and tier are clamped before being used as array indexes below.
                    res.mode = Mathf.Clamp(res.mode, 0, 2);
                    res.tier = Mathf.Clamp(res.tier, 0, ArenaPvp.TierNames.Length - 1);
                    arenaResult = res;
                    arenaRating[res.mode] = res.newR;
                    arenaTiers[res.mode] = res.tier;
                    arenaPos[res.mode] = res.pos;
                    arenaWins[res.mode] = res.wins;
                    arenaLosses[res.mode] = res.losses;
                    // The delta is shown with a sign. For example, 1500→1520 shows "(+20)" and
                    // 1500→1480 shows "(-20)".
                    int delta = res.newR - res.oldR;
                    AddChat("Arena PvP", ArenaPvp.ModeNames[res.mode] + "  •  " + ArenaOutcomeName(res.outcome) + "  •  rating " + res.oldR + " → " + res.newR + " (" + (delta >= 0 ? "+" : "") + delta + ")",
                        res.outcome == 1 ? ArenaGold : new Color(1f, 0.65f, 0.6f));
                    arenaHistGot = false; // próxima abertura da janela repuxa a lista
                    break;
                }
                case 88: // top 20 da arena
                    OnArenaTop(r);
                    break;
                case 89: // últimas partidas da pessoa (mod 89)
                    OnArenaHist(r);
                    break;
                // 84 / 86 são ignorados aqui
            }
        }

        static string ArenaOutcomeName(int o)
        {
            if (o == 1) return "Vitória";
            if (o == 2) return "Empate";
            if (o == 0) return "Derrota";
            // Any value other than 0, 1 or 2 is shown as an abandon.
            return "Abandono"; // 3
        }

        // estado da partida vindo do servidor: entra nela ou atualiza a que está aberta
        void OnArenaMatchState(ArenaCore c)
        {
            if (c == null) return;
            var me = c.Find(ArenaMe);
            // States that do not list the local player are ignored.
            if (me == null) return;
            // During local practice, a real match state ends the practice unless the player
            // already left that match, it is in phase 4, or it was left earlier.
            if (arenaPractice && inArenaPvp)
            {
                // saí dessa partida (ou ela acabou): não reentro nela
                if (me.left || c.phase == 4 || arenaLeftMatch == c.id) return;
                // treino local: a partida de verdade tem prioridade
                LeaveArenaPvp(false);
            }
            if (!inArenaPvp)
            {
                if (me.left || c.phase == 4 || arenaLeftMatch == c.id) return;
                arenaFoundOn = false;
                arenaQ = 3;
                // If the player cannot enter, the leave notice (86) is sent and the id recorded,
                // so later states for this match are refused by the checks above.
                if (!ArenaCanEnter(out string blocker))
                {
                    AddChat("Arena PvP", "Não deu para entrar na partida: " + blocker + ".", ArenaRed);
                    arenaLeftMatch = c.id;
                    WorldNet.I?.SendSocial((byte)86, (System.IO.BinaryWriter w) => w.Write((byte)1));
                    return;
                }
                arenaLastState = Time.unscaledTime;
                EnterArenaPvp(c, false, false);
            }
            else
            {
                // While inside, only states for the current match id are accepted.
                if (arenaCore == null || arenaCore.id != c.id) return;
                arenaLastState = Time.unscaledTime;
                // Diffs against the previous state before replacing it, so new kills can be
                // detected.
                ArenaFeedDiff(arenaCore, c);
                arenaCore = c;
            }
        }

        // diff contra o estado anterior: casa cada abate novo com um jogador do outro
        // time que caiu neste tick.
        void ArenaFeedDiff(ArenaCore old, ArenaCore now)
        {
            // Only compares states from the same round in phase 2 or 3.
            if (old == null || now.round != old.round) return;
            if (now.phase != 2 && now.phase != 3) return;
            var kills = new List<ArenaCore.P>();
            // Adds one entry for each kill gained. For example, a player going from 1 to 3 kills
            // is added twice.
            foreach (var p in now.players)
            {
                var o = old.Find(p.id);
                if (o != null && p.kills > o.kills)
                    for (int k = o.kills; k < p.kills; k++) kills.Add(p);
            }
            // Each player who went from alive to dead without leaving is matched to the first
            // remaining kill by someone on the other team. That entry is removed so one kill is
            // never credited twice.
            foreach (var p in now.players)
            {
                var o = old.Find(p.id);
                if (o == null || !o.alive || p.alive || p.left) continue;
                ArenaCore.P killer = null;
                foreach (var k in kills)
                    if (k.team != p.team) { killer = k; break; }
                if (killer != null) kills.Remove(killer);
                // && binds tighter than ||, so the line is marked as mine when the local player is
                // either the killer or the victim. A missing killer shows as an empty name.
                ArenaAddKill(killer?.name, p.name, killer != null && killer.id == ArenaMe || p.id == ArenaMe);
            }
        }

        void ArenaAddKill(string killer, string victim, bool mine)
        {
            // Keeps only the five newest entries and drops the oldest first.
            arenaKills.Add(new ArenaKill { killer = killer ?? "", victim = victim ?? "", mine = mine, at = Time.unscaledTime });
            while (arenaKills.Count > 5) arenaKills.RemoveAt(0);
        }

        // --------------------------------------------------------- entrar/sair

        void EnterArenaPvp(ArenaCore c, bool practice, bool solo)
        {
            // Ignored when already inside, with no player body, or when the core does not list the
            // local player.
            if (inArenaPvp || player == null || c == null) return;
            var me0 = c.Find(ArenaMe);
            if (me0 == null) return;
            // Closes dialogs and panels and ends trade, duel, emote, seat, train, dive, wings,
            // sword, ride and mount before the warp.
            dialog = null;
            showArenaPvp = false;
            arenaFoundOn = false;
            showCorrupt = false;
            if (showTrade) CloseTrade(true);
            if (duelWith != 0) LoseDuel();
            StopEmote();
            StandUp(false);
            if (onTrain) TrainStand();
            if (diving) ExitDive(false);
            if (wingsOn) DismissWings(false);
            if (mySword != null) DismissSword(false);
            if (Riding) LeaveRide(false);
            if (player.mounted) Dismount();
            // Must be computed before LeaveDungeon changes inDungeon, so a player leaving a
            // dungeon or boat returns near the portal instead.
            bool overworld = !inDungeon && !onBoat;
            if (inDungeon) LeaveDungeon(false);
            if (overworld)
            {
                // From the overworld, the return point is the current spot. Otherwise it is a
                // fixed offset from portalPos, in the sky.
                arenaReturn = player.transform.position + Vector3.up * 0.2f;
                arenaReturnSky = inSky;
            }
            else
            {
                arenaReturn = portalPos + new Vector3(0f, 0.3f, -4.5f);
                arenaReturnSky = true;
            }
            // Plays the warp-out effect at the old spot and removes monsters and mob puppets
            // before the arena is built.
            WarpOut(player.transform.position, ArenaGold);
            DespawnAllMonsters();
            ClearMobPuppets();
            arenaCore = c;
            arenaPractice = practice;
            arenaSolo = solo;
            arenaLeaving = false;
            // Resets the per-match trackers to sentinel values: phase 255, round -1, countdown -1.
            arenaSeenPhase = 255; arenaSeenRound = -1; arenaCountdown = -1;
            arenaEndAt = -1f; arenaSpectate = 0; arenaKills.Clear();
            arenaResult = null;
            arenaEnteredAt = Time.unscaledTime;
            // The arena reuses the dungeon flag as well as setting its own.
            inDungeon = true; inArenaPvp = true;
            // Halves PvP healing while in the arena. ClearArenaPvp sets it back to 1.
            Fighter.PvpHealScale = 0.5f;
            inSky = false; SetSkyVisible(false);
            // Resets the dungeon fields and sets the floor at −1600. GameBounds.MinY below sits 14
            // units under it.
            dungeonIndex = -1; dungeonDepth = 0; dungeonOwner = 0; dungeonFloorY = -1600f;
            dungeonZone = ArenaZone(c.map);
            dCeil = null;
            arenaOrigin = ArenaPvp.OriginOf(c.slot);
            arenaR = ArenaPvp.RadiusOf(c.mode);
            BuildArenaMap(c.map, c.mode, arenaOrigin);
            GameBounds.MinY = -1614f;
            UnityEngine.Vector3 spawn0 = ArenaSpawnWorld(me0.team, me0.idx);
            dungeonStart = spawn0;
            // Team 0 faces +z and team 1 faces −z.
            ArenaRespawnMe(spawn0, me0.team == 0 ? Vector3.forward : Vector3.back);
            SetArenaGates(true);
            curZone = (Zone)255;
            RefreshMusic();
            Fx.Flash(Color.white, 0.6f);
            Sfx.Play(Snd.Portal, 0.9f, 1f, 0f);
            Sfx.Play(Snd.Cheer, 0.6f, 1f, 0.06f);
            // The subtitle is chosen with solo first, then practice, then ranked.
            string sub = solo ? "treino livre  •  sem rodadas e sem rating"
                : practice ? ArenaPvp.ModeNames[c.mode] + " contra robôs  •  treino sem rating"
                : ArenaPvp.ModeNames[c.mode] + "  •  melhor de 3 rodadas";
            Fx.Banner(ArenaPvp.MapNames[c.map].ToUpperInvariant(), sub, ArenaPvp.MapColor(c.map), 3.2f);
            if (!practice)
                AddChat("Arena PvP", "Partida " + ArenaPvp.ModeNames[c.mode] + " em " + ArenaPvp.MapNames[c.map] + ". Poções desligadas; vida e recargas voltam a cada rodada. Sair = derrota.", ArenaGold);
        }

        // zera o personagem e coloca na posição dada (início da partida ou nova rodada)
        void ArenaRespawnMe(UnityEngine.Vector3 pos, UnityEngine.Vector3 face)
        {
            // Clears the dead state before the body is replaced.
            dead = false;
            canBeRevived = false;
            // o corpo anterior sai da lista de combatentes e é destruído
            if (player != null) { fighters.Remove(player); Destroy(player.gameObject); }
            SpawnPlayer(pos);
            player.facing = face;
            ResetKeyCooldowns();
            // Points the camera at the new body and snaps it there immediately.
            if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
            WarpIn(pos, ArenaGold);
        }

        void LeaveArenaPvp(bool notify)
        {
            if (!inArenaPvp) return;
            // The leave notice goes out only for a real match while online.
            if (notify && !arenaPractice && WorldNet.Online && WorldNet.I != null)
                WorldNet.I.SendSocial((byte)86, (System.IO.BinaryWriter w) => w.Write((byte)1));
            // Recording the id makes OnArenaMatchState refuse later states for this match.
            if (arenaCore != null && !arenaPractice) arenaLeftMatch = arenaCore.id;
            arenaLeaving = true; // o ClearArenaPvp segura o aviso de saída (já foi dado)
            LeaveDungeon(false);
            // The flag is raised only for the duration of LeaveDungeon.
            arenaLeaving = false;
            inSky = arenaReturnSky;
            SetSkyVisible(inSky);
            // no céu, um ponto de volta longe demais do centro cai no spawn do céu
            UnityEngine.Vector3 retN = arenaReturn;
            // In the sky, a return point more than 370 from the centre on x/z is replaced by the
            // sky spawn. For example, (300, 250) has a length of about 390.5 and is replaced.
            if (inSky)
            {
                Vector2 sky = new Vector2(retN.x, retN.z);
                if (sky.magnitude > 370f) retN = SkySpawn + Vector3.up * 0.3f;
            }
            // Always faces +z on return.
            ArenaRespawnMe(retN, Vector3.forward);
            curZone = (Zone)255;
            UpdateZone(retN);
            RefreshMusic();
            visTimer = 0f;
            if (arenaQ == 3) arenaQ = 0; // a partida acabou: a fila fica livre de novo
            // Asks for fresh status so ratings and queue state update after the match.
            if (WorldNet.Online) RequestArenaStatus();
            Fx.Banner(inSky ? "HIMMELSTOR" : "DE VOLTA AO MUNDO", "Arena PvP  •  F no portal abre o menu", ArenaGold, 2.2f);
        }

        bool ClearArenaPvp()
        {
            // Returns false when not in the arena, so callers can tell whether anything was
            // cleared.
            if (!inArenaPvp) return false;
            // Sends the leave notice itself unless LeaveArenaPvp is running (arenaLeaving), in
            // practice, without a core, or offline.
            if (!arenaLeaving && !arenaPractice && arenaCore != null && WorldNet.Online && WorldNet.I != null)
            {
                WorldNet.I.SendSocial((byte)86, (System.IO.BinaryWriter w) => w.Write((byte)1));
                arenaLeftMatch = arenaCore.id;
            }
            inArenaPvp = false;
            Fighter.PvpHealScale = 1f;
            // Arena bots are removed from fighters and destroyed, and the dictionary is then
            // emptied.
            foreach (var kv in arenaBots) if (kv.Value != null) { fighters.Remove(kv.Value); Destroy(kv.Value.gameObject); }
            arenaBots.Clear();
            ClearArenaMap();
            arenaCore = null;
            arenaPractice = arenaSolo = false;
            arenaSpectate = 0;
            arenaKills.Clear();
            // Points the camera back at the player's body if both exist.
            if (CameraRig.I != null && player != null) CameraRig.I.follow = player.transform;
            if (Background.I != null) Background.I.underFog = default;
            return true;
        }
    }
}
