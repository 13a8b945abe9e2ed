/*
 * Handles the social side of the world: packets from the server, packets that other players send
 * through the server, and chat slash commands. It keeps party, friend and guild state in step with
 * the save. OnServerSocial sends whole ranges of subtype codes to other handlers and handles
 * who-lists and guild info, invites, chat and errors itself. OnPartySocial handles messages
 * between players, where the party leader holds the member list and pushes it to everyone with
 * BroadcastPartyState. Guild state lives in myGuild and is mirrored into Save. When offline it is
 * rebuilt from Save, and creating a guild online defers the gold charge until the server's
 * GuildInfo arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // ----------------------------------------------------------------------
        //  social.cs - grupos (ate 5), amizades, sussurros, chat de guilda,
        //  emblemas/cores, guilda interna (cargos, convites, membros) e o
        //  NPC social (guardia de guildas).
        // ----------------------------------------------------------------------

        // ---- grupos e amizades (pacotes relayed + sociais) -----------------

        public void OnServerSocial(byte sub, BinaryReader r)
        {
            // extensoes da guilda
            if (sub >= (byte)WPk.GxBarracks && sub <= (byte)WPk.GoCampfire) { OnGuildExtSocial(sub, r); return; }

            // loja
            if (sub >= (byte)WPk.MgtBuy && sub <= (byte)WPk.MgtFeeReply) { OnShopSocial(sub, r); return; }

            // estado da guerra entre guildas
            if (sub == 40) { OnWarState(r); return; }

            // comunicado global do GM
            if (sub == (byte)WPk.GmAnnounce) { OnGmAnnounce(r); return; }
            // chaves do GM
            if (sub == (byte)WPk.GmKeys) { OnGmKeys(r); return; }
            // GM online: resposta do /online
            if (sub == (byte)WPk.GmOnlineAsk) { OnGmOnline(r); return; }
            // ranking: heroi corrompido do mes e de todos os tempos
            if (sub == (byte)WPk.CorruptMonth || sub == (byte)WPk.CorruptAll) { OnCorruptRankSocial(sub, r); return; }

            // arena
            if (sub >= (byte)WPk.ArenaElim && sub <= (byte)WPk.ArenaSnap)
                { OnArenaSocial(sub, r); return; }

            // comunidade
            if (sub >= (byte)WPk.CommDuel && sub <= (byte)WPk.CommDiceRec)
                { OnCommunitySocial(sub, r); return; }

            // estalagem e lore
            if (sub >= (byte)WPk.InnStatus && sub <= (byte)WPk.LoreEntered)
                { SvOnSocial(sub, r); return; }

            // estruturas de guilda e passe de raide
            if (sub >= (byte)WPk.BuildState && sub <= (byte)WPk.RaidPassAsk)
                { OnBuildSocial(sub, r); return; }

            // territorios
            if (sub >= (byte)WPk.TerStart && sub <= (byte)WPk.TerGrace)
                { OnTerritorySocial(sub, r); return; }

            // estoque compartilhado
            if (sub == (byte)WPk.AvStoreGet || sub == (byte)WPk.AvStoreSet) { OnStoreSocial(sub, r); return; }

            // Subtypes that matched none of the ranges above land here; an unmatched code is
            // ignored and the rest of its payload is left unread.
            switch (sub)
            {
                case (byte)WPk.WhoList:
                {
                    // Both lookups are rebuilt from scratch on each list, so a player missing from
                    // the new list disappears; keys are lowercased names, so lookups must
                    // lowercase too.
                    onlineWho.Clear();
                    onlineStatus.Clear();
                    int n = r.ReadInt32();
                    // Keeps names in packet order so the i-th status string in the optional tail
                    // maps to the i-th name read; with a duplicate name both positions hit the
                    // same key and the later status wins.
                    var seen = new System.Collections.Generic.List<string>();
                    for (int i = 0; i < n; i++)
                    {
                        // The leading uint of each entry is read only to keep the stream aligned
                        // with the name and level that follow.
                        r.ReadUInt32();
                        string nm = r.ReadString();
                        int lvl = r.ReadByte();
                        onlineWho[nm.ToLowerInvariant()] = lvl;
                        seen.Add(nm.ToLowerInvariant());
                    }
                    // status opcional de cada jogador, se vier no pacote
                    for (int i = 0; i < n && r.BaseStream.Position < r.BaseStream.Length; i++)
                    {
                        // The status loop also stops at the end of the stream, so packets with no
                        // statuses or with fewer than n are accepted; an empty string adds nothing
                        // for that player.
                        string msg = r.ReadString();
                        if (!string.IsNullOrEmpty(msg)) onlineStatus[seen[i]] = msg;
                    }
                    break;
                }
                case (byte)WPk.NotOnline:
                {
                    string who = r.ReadString();
                    // famQuiet works as a one-shot mute: if the lowercased name is in it, Remove
                    // consumes the entry and the notice is skipped, so a second NotOnline for the
                    // same name is shown.
                    if (famQuiet.Remove(who.ToLowerInvariant())) break;
                    AddChat("Sistema", who + " não está online.", Gui.Electric);
                    break;
                }
                case (byte)WPk.GuildInfo:
                {
                    // Fields are read in a fixed order that must match the sender; ReadGuildExt
                    // consumes the extension block and so must stay after the member list.
                    var g = new GuildInfo();
                    g.name = r.ReadString();
                    g.tag = r.ReadString();
                    g.colA = r.ReadInt32();
                    g.colB = r.ReadInt32();
                    g.emblem = r.ReadByte();
                    g.leader = r.ReadString();
                    int mn = r.ReadInt32();
                    for (int i = 0; i < mn; i++)
                    {
                        var m = new GuildMember();
                        m.name = r.ReadString();
                        m.role = r.ReadByte();
                        m.online = r.ReadBoolean();
                        // Roles collapse to two values: 2 or above becomes 3 and anything lower
                        // becomes 0, so a received role 1 is stored as 0 and MyGuildRole only ever
                        // sees 0 or 3 online.
                        m.role = m.role >= 2 ? 3 : 0;
                        g.members.Add(m);
                    }
                    ReadGuildExt(g, r);
                    // A missing guild or a changed name counts as a new join; oldLevel is then -1,
                    // which keeps the level-up effect below from firing.
                    bool firstLoad = myGuild == null || myGuild.name != g.name;
                    int oldLevel = firstLoad ? -1 : myGuild.ext.level;
                    myGuild = g;
                    // Online creation pays its 1000 gold here, on the first GuildInfo after
                    // CreateGuild set the flag; clearing the flag stops later updates from
                    // charging again.
                    if (firstLoad && guildCreateGoldPending) { guildCreateGoldPending = false; Save.gold -= 1000; }
                    // The effect plays only for a real increase on a guild already loaded with a
                    // positive level, e.g. 3 to 4 plays it, while a first load (-1) does not.
                    if (oldLevel > 0 && g.ext.level > oldLevel) GuildLevelUpFx(g.ext.level);
                    // Mirroring happens after myGuild is replaced, so the save gets the new name,
                    // colors and emblem data.
                    MirrorGuildToSave();
                    // entrou em guilda: avisa uma vez
                    if (firstLoad)
                        Toast("[" + g.tag + "] " + g.name, "você faz parte desta guilda  •  O: painel social", RGB(g.colA));
                    break;
                }
                // GuildKicked has no payload; the message uses the old name before myGuild is
                // cleared, and only the name and tag in Save are blanked.
                case (byte)WPk.GuildKicked:
                    if (myGuild != null)
                        AddChat("Guilda", "Você não está mais na guilda " + myGuild.name + ".", GuildCol);
                    myGuild = null;
                    Save.guildName = "";
                    Save.guildTag = "";
                    WorldSave.Save();
                    break;
                case (byte)WPk.GuildInvite:
                {
                    string gname = r.ReadString();
                    string gtag = r.ReadString();
                    string from = r.ReadString();
                    int colA = r.ReadInt32();
                    // The second color and the emblem byte are read only to advance the stream;
                    // the dialog uses just the first color.
                    r.ReadInt32();
                    r.ReadByte();
                    var d = new Dialog();
                    d.title = "Convite de guilda";
                    d.color = RGB(colA);
                    d.text = from + " convidou você para a guilda <b>[" + gtag + "] " + gname + "</b>.";
                    // Accepting sends back the guild name captured from the packet; refusing only
                    // closes the dialog and sends nothing.
                    d.Add("Entrar na guilda", delegate
                    {
                        dialog = null;
                        WorldNet.I.SendSocial((byte)WPk.GuildRespond, delegate (BinaryWriter w) { w.Write(gname); });
                    });
                    d.Add("Recusar", Close);
                    dialog = d;
                    Sfx.Play(Snd.Gong, 0.5f, 1.3f);
                    break;
                }
                case (byte)WPk.GuildMsg:
                {
                    string who = r.ReadString();
                    string msg = r.ReadString();
                    // The label joins the channel and the sender with "] [" so they read as two
                    // bracketed tags.
                    AddChat("Guilda] [" + who, msg, GuildCol);
                    break;
                }
                case (byte)WPk.GuildError:
                    // Clearing the pending flag on any error means a refused creation never
                    // charges, and a later GuildInfo won't take 1000 gold for it.
                    guildCreateGoldPending = false;
                    guildMsg = r.ReadString();
                    // The message stays for 5 seconds of unscaled time, so it counts down even
                    // when the game's time scale changes.
                    guildMsgUntil = Time.unscaledTime + 5f;
                    AddChat("Guilda", guildMsg, new Color(1f, 0.6f, 0.5f));
                    break;
                case (byte)WPk.KaraokeTop:
                    OnKaraokeTop(r);
                    break;
            }
        }

        /// <summary>
        /// Writes the current guild's identity into the save and persists it; it does nothing
        /// without a guild, so leaving must blank Save itself, as GuildKicked and LeaveGuild do.
        /// </summary>
        void MirrorGuildToSave()
        {
            if (myGuild == null) return;
            Save.guildName = myGuild.name;
            Save.guildTag = myGuild.tag;
            Save.guildColA = myGuild.colA;
            Save.guildColB = myGuild.colB;
            Save.guildEmblem = myGuild.emblem;
            // Null emblem data is stored as an empty string.
            Save.guildEmblemData = myGuild.emblemData ?? "";
            WorldSave.Save();
        }

        /// <summary>Offline, a guilda fundada na Guardiã aparece como minha
        /// (e no seu /guilda) até entrar no mundo online.</summary>
        void LoadOfflineGuild()
        {
            // Online it returns without touching myGuild, which GuildInfo fills; offline with no
            // saved guild name it clears myGuild.
            if (WorldNet.Online || string.IsNullOrEmpty(Save.guildName))
            {
                if (!WorldNet.Online) myGuild = null;
                return;
            }
            myGuild = new GuildInfo { name = Save.guildName, tag = Save.guildTag,
                colA = Save.guildColA, colB = Save.guildColB,
                emblem = Save.guildEmblem, leader = Save.charName };
            // The offline guild has the player as its only member, with role 3, and as its leader.
            myGuild.members.Add(new GuildMember { name = Save.charName, role = 3, online = true });
            // A missing extension state is created and Fix is called on it before myGuild takes
            // it.
            if (Save.guildExt == null) Save.guildExt = new GuildExtState();
            Save.guildExt.Fix();
            myGuild.ext = Save.guildExt;
            // Emblem data that fails GuildEmblem.Valid is swapped for an empty string before
            // hashing, so the version is derived from what is actually kept.
            myGuild.emblemData = GuildEmblem.Valid(Save.guildEmblemData) ? Save.guildEmblemData : "";
            myGuild.emblemVer = GuildProgress.Hash(myGuild.emblemData);
            RememberGuildEmblem(myGuild.name, myGuild.emblemVer, myGuild.emblemData);
        }

        // pacotes entre jogadores (re-encapsulados pelo servidor)
        void OnPartySocial(uint from, byte kind, BinaryReader r)
        {
            // pacotes da familia
            if (kind >= (byte)WPk.FamStart && kind <= (byte)WPk.FamEnd)
                { OnFamilySocial(from, kind, r); return; }

            // The sender's name is resolved once and used by every case below, including the
            // captured delegates.
            string name = RemoteName(from);
            switch (kind)
            {
                case (byte)WPk.FriendReq:
                    // A request from someone already in the list is answered with FriendYes at
                    // once, with no dialog, so the sender adds this player too.
                    if (Save.friends.Contains(name))
                    {
                        WorldNet.I.SendRelay(from, Pack((byte)WPk.FriendYes));
                        break;
                    }
                    var d = new Dialog();
                    d.title = "Pedido de amizade";
                    d.color = PartyCol;
                    d.text = name + " quer ser seu amigo.";
                    // Accepting adds the friend locally first and then confirms, so the requester
                    // adds this player on receiving FriendYes.
                    d.Add("Aceitar", delegate
                    {
                        dialog = null;
                        AddFriend(name);
                        WorldNet.I.SendRelay(from, Pack((byte)WPk.FriendYes));
                    });
                    d.Add("Recusar", Close);
                    dialog = d;
                    Sfx.Play(Snd.Coin, 0.5f, 1.4f);
                    break;
                case (byte)WPk.FriendYes:
                    AddFriend(name);
                    AddChat("Amigos", name + " agora é seu amigo!", PartyCol);
                    break;
                case (byte)WPk.Whisper:
                    // Remembered so that /r can answer the latest whisper.
                    lastWhisperFrom = name;
                    AddChat("De " + name, r.ReadString(), WhisperCol);
                    Sfx.Play(Snd.Whisper, 0.75f);
                    break;
                case (byte)WPk.PartyInvite:
                    // While already in a party the invite is answered with PartyReply true, which
                    // the inviter shows as "already in another group"; refusing sends false.
                    if (InParty)
                    {
                        WorldNet.I.SendRelay(from, Pack((byte)WPk.PartyReply, delegate (BinaryWriter w) { w.Write(true); }));
                        break;
                    }
                    var p = new Dialog();
                    p.title = "Convite de grupo";
                    p.color = PartyCol;
                    p.text = name + " convidou você para o grupo. No grupo vocês dividem XP, veem a vida um do outro e os buffs de grupo se somam.";
                    // Joining sends PartyJoin to the inviter, who then admits this player and
                    // rebroadcasts the member list.
                    p.Add("Entrar no grupo", delegate
                    {
                        dialog = null;
                        WorldNet.I.SendRelay(from, Pack((byte)WPk.PartyJoin));
                    });
                    p.Add("Recusar", delegate
                    {
                        dialog = null;
                        WorldNet.I.SendRelay(from, Pack((byte)WPk.PartyReply, delegate (BinaryWriter w) { w.Write(false); }));
                    });
                    dialog = p;
                    Sfx.Play(Snd.Gong, 0.5f, 1.4f);
                    break;
                case (byte)WPk.PartyJoin:
                {
                    // Runs on the inviter: if it has no party yet, it forms one with only itself
                    // as leader before adding the joiner.
                    uint me = WorldNet.I.MyId;
                    if (!InParty)
                    {
                        partyIds.Add(me);
                        partyNames[me] = Save.charName;
                        partyLeader = me;
                    }
                    // Only the leader admits players; a non-leader member receiving PartyJoin
                    // ignores it.
                    if (partyLeader != me) break;
                    // The cap of 5 counts the leader, and it is checked before the membership test
                    // below.
                    if (partyIds.Count >= 5)
                    {
                        AddChat("Grupo", "O grupo está cheio (5).", PartyCol);
                        break;
                    }
                    // A repeated join doesn't add the id twice, but it still announces and
                    // rebroadcasts.
                    if (!partyIds.Contains(from)) { partyIds.Add(from); partyNames[from] = name; }
                    AddChat("Grupo", name + " entrou no grupo.", PartyCol);
                    // The rebroadcast makes each member replace its own list with the leader's.
                    BroadcastPartyState();
                    break;
                }
                case (byte)WPk.PartyReply:
                    AddChat("Grupo", name + (r.ReadBoolean() ? " já está em outro grupo." : " recusou o convite."), PartyCol);
                    break;
                case (byte)WPk.PartyState:
                {
                    // Layout matches BroadcastPartyState: leader id, member count as a byte, then
                    // id and name pairs.
                    uint leader = r.ReadUInt32();
                    int n = r.ReadByte();
                    var ids = new System.Collections.Generic.List<uint>();
                    var nms = new System.Collections.Generic.Dictionary<uint, string>();
                    for (int i = 0; i < n; i++)
                    {
                        uint mid = r.ReadUInt32();
                        string mnm = r.ReadString();
                        ids.Add(mid);
                        nms[mid] = mnm;
                    }
                    // Being absent from the list means this player was removed; it is acted on
                    // only when the packet's leader is the current leader, so a state from some
                    // other leader doesn't clear the party.
                    if (!ids.Contains(WorldNet.I.MyId))
                    {
                        // fui expulso (ou o grupo acabou)
                        if (partyLeader == leader) { ClearParty(); AddChat("Grupo", "Você saiu do grupo.", PartyCol); }
                        break;
                    }
                    // Taken before the lists are replaced so the join message shows only when
                    // arriving from no party.
                    bool entrei = !InParty;
                    // The local list is replaced wholesale by the leader's, with no merging.
                    partyIds.Clear();
                    partyNames.Clear();
                    partyIds.AddRange(ids);
                    foreach (var kv in nms) partyNames[kv.Key] = kv.Value;
                    partyLeader = leader;
                    if (entrei) AddChat("Grupo", "Você entrou no grupo de " + NameIn(leader) + ".", PartyCol);
                    break;
                }
                case (byte)WPk.PartyLeave:
                    // Only the leader handles leaves, and only from current members.
                    if (partyLeader != WorldNet.I.MyId || !partyIds.Contains(from)) break;
                    partyIds.Remove(from);
                    partyNames.Remove(from);
                    AddChat("Grupo", name + " saiu do grupo.", PartyCol);
                    // A party left with one member is dissolved instead of kept.
                    if (partyIds.Count <= 1) { ClearParty(); break; }
                    BroadcastPartyState();
                    break;
                case (byte)WPk.PartyDisband:
                    // A disband is ignored unless it comes from the current leader.
                    if (from == partyLeader)
                    {
                        ClearParty();
                        AddChat("Grupo", "O grupo foi desfeito.", PartyCol);
                    }
                    break;
                case (byte)WPk.PartyXp:
                {
                    int xp = r.ReadInt32();
                    // XP is dropped when it comes from a non-member, is not positive, or arrives
                    // while dead; the amount gained is capped at 5000 per packet.
                    if (!partyIds.Contains(from) || xp <= 0 || dead) break;
                    GainXp(Mathf.Min(xp, 5000));
                    if (player != null)
                        Fx.Text("+" + xp.ToString() + " XP (grupo)", player.transform.position + Vector3.up * 3f, PartyCol, 0.85f, 1.2f);
                    break;
                }
                case (byte)WPk.PartyChat:
                    AddChat("Grupo] [" + name, r.ReadString(), PartyCol);
                    break;
                case (byte)WPk.PartySupport:
                {
                    // Stat is signed: -2 resets skill cooldowns, other negatives heal, and 0 or
                    // above picks a buff stat.
                    int stat = r.ReadInt16();
                    float amount = r.ReadSingle();
                    float dur = r.ReadSingle();
                    if (player == null || !player.IsAlive) break;
                    if (stat == -2)
                    {
                        // recarga vinda do grupo: zera as recargas do jogador
                        player.ResetSkillCooldowns();
                        Fx.Text("Recargas zeradas!",
                            player.transform.position + Vector3.up * 2.6f,
                            new Color(1f, 0.9f, 0.5f), 0.9f, 1.2f);
                        break;
                    }
                    // Heals are clamped between -1 and max HP and buffs between -1 and 1, e.g. a
                    // heal of 9999 with maxHp 300 becomes 300 and a buff of 2.5 becomes 1.
                    amount = Mathf.Clamp(amount, -1f, stat < 0 ? player.maxHp : 1f);
                    // Duration is held to 0-30 seconds, and the stat index is clamped to 0..10
                    // below, so 14 becomes 10.
                    dur = Mathf.Clamp(dur, 0f, 30f);
                    if (stat < 0) player.Heal(amount, true);
                    else player.Buff((Fighter.BuffStat)Mathf.Clamp(stat, 0, 10), amount, dur,
                        "Apoio de " + name, PartyCol);
                    break;
                }
            }
        }

        void AddFriend(string name)
        {
            // Empty names and the literal "jogador" are never added, and duplicates are skipped;
            // each real add saves at once.
            if (string.IsNullOrEmpty(name) || name == "jogador") return;
            if (Save.friends.Contains(name)) return;
            Save.friends.Add(name);
            WorldSave.Save();
        }

        void BroadcastPartyState()
        {
            // The payload is built once and reused for every recipient; the count is written as a
            // byte and joins stop at 5.
            byte[] payload = Pack((byte)WPk.PartyState, delegate (BinaryWriter w)
            {
                w.Write(partyLeader);
                w.Write((byte)partyIds.Count);
                foreach (uint mid in partyIds)
                {
                    w.Write(mid);
                    w.Write(NameIn(mid));
                }
            });
            // The sender skips itself, since its own list is already current.
            foreach (uint mid in partyIds)
                if (mid != WorldNet.I.MyId) WorldNet.I.SendRelay(mid, payload);
        }

        // ---- acoes de grupo/amigos/sussurro/guilda -------------------------

        void InviteToParty(uint id, string name)
        {
            // Offline it returns silently; a non-leader member is told only the leader can invite,
            // and current members are skipped.
            if (!WorldNet.Online) return;
            if (InParty && partyLeader != WorldNet.I.MyId)
            {
                AddChat("Grupo", "Só o líder do grupo pode convidar.", PartyCol);
                return;
            }
            if (partyIds.Contains(id)) return;
            WorldNet.I.SendRelay(id, Pack((byte)WPk.PartyInvite));
            AddChat("Grupo", "Convite enviado para " + name + ".", PartyCol);
        }

        /// <summary>
        /// Unlike InviteToParty it addresses the target by name, reports when offline, and doesn't
        /// check membership first.
        /// </summary>
        void InviteToPartyByName(string name)
        {
            if (!WorldNet.Online) { AddChat("Grupo", "Grupos precisam do servidor online.", PartyCol); return; }
            if (InParty && partyLeader != WorldNet.I.MyId)
            {
                AddChat("Grupo", "Só o líder do grupo pode convidar.", PartyCol);
                return;
            }
            WorldNet.I.SendToName(name, Pack((byte)WPk.PartyInvite));
            AddChat("Grupo", "Convite enviado para " + name + ".", PartyCol);
        }

        void LeaveParty()
        {
            if (!InParty) return;
            // Falls back to 0 when the network object is missing.
            uint me = WorldNet.I != null ? WorldNet.I.MyId : 0;
            // A leader leaving disbands the party for everyone; a member leaving tells only the
            // leader, who removes it and rebroadcasts.
            if (partyLeader == me)
            {
                foreach (uint mid in partyIds)
                    if (mid != me) WorldNet.I.SendRelay(mid, Pack((byte)WPk.PartyDisband));
            }
            else
                WorldNet.I.SendRelay(partyLeader, Pack((byte)WPk.PartyLeave));
            // Local state is cleared right away, without waiting for any reply.
            ClearParty();
            AddChat("Grupo", "Você saiu do grupo.", PartyCol);
        }

        /// <summary>XP ganho com companheiro de grupo por perto (até 60 m)
        /// vai pra ele também (40%).</summary>
        void SharePartyXp(int xp, Vector3 pos)
        {
            if (!InParty || !WorldNet.Online || xp <= 0) return;
            // 40% rounded, never below 1, e.g. 7 XP gives 2.8, rounded to 3, and 1 XP gives 0.4,
            // rounded to 0 and raised to 1.
            int share = Mathf.Max(1, Mathf.RoundToInt(xp * 0.4f));
            foreach (uint mid in partyIds)
            {
                if (mid == WorldNet.I.MyId) continue;
                Fighter fm = RemoteFighter(mid);
                // Members with no fighter found, or farther than 60 from pos (the XP source, not
                // the player), get nothing.
                if (fm == null || (fm.transform.position - pos).magnitude > 60f) continue;
                WorldNet.I.SendRelay(mid, Pack((byte)WPk.PartyXp, delegate (BinaryWriter w) { w.Write(share); }));
            }
        }

        bool IsPartyMember(uint id)
        {
            return InParty && partyIds.Contains(id);
        }

        /// <summary>
        /// Returns true when the line was taken as a command; false lets the caller handle it
        /// otherwise.
        /// </summary>
        bool SocialCommand(string raw)
        {
            string t = raw.Trim();
            string low = t.ToLowerInvariant();

            // Arg slices t as it is at call time, so after t is rewritten below it reads the
            // rewritten line.
            string Arg(int skip) { return t.Length > skip ? t.Substring(skip).Trim() : ""; }

            if (low.StartsWith("/w ") || low.StartsWith("/s "))
            {
                string rest = Arg(3);
                int sp = rest.IndexOf(' ');
                // Needs a name and a message separated by a space; "/w Nome" alone gets the usage
                // hint.
                if (sp <= 0) { AddChat("Sistema", "Use: /w Nome mensagem", Gui.Electric); return true; }
                string who = rest.Substring(0, sp);
                string msg = rest.Substring(sp + 1).Trim();
                // The online check comes after parsing, so bad syntax gets the usage hint first
                // even offline.
                if (!WorldNet.Online) { AddChat("Sistema", "Sussurros precisam do servidor online.", Gui.Electric); return true; }
                WorldNet.I.SendToName(who, Pack((byte)WPk.Whisper, delegate (BinaryWriter w) { w.Write(msg); }));
                AddChat("Para " + who, msg, WhisperCol);
                return true;
            }
            if (low.StartsWith("/party ") || low.StartsWith("/grupo "))
            {
                // Aliases are rewritten to the /p and /g forms and fall through to those handlers
                // below; "/guilda" with text is guild chat, while a bare "/guilda" opens the
                // social panel.
                t = "/p " + Arg(low.IndexOf(' ') + 1);
                low = t.ToLowerInvariant();
            }
            else if (low.StartsWith("/guild ") || low.StartsWith("/guilda "))
            {
                t = "/g " + Arg(low.IndexOf(' ') + 1);
                low = t.ToLowerInvariant();
            }
            if (low.StartsWith("/r "))
            {
                // /r rebuilds a /w line for the last whisperer and re-enters this method once.
                if (string.IsNullOrEmpty(lastWhisperFrom)) { AddChat("Sistema", "Ninguém sussurrou para você ainda.", Gui.Electric); return true; }
                t = "/w " + lastWhisperFrom + " " + Arg(3);
                return SocialCommand(t);
            }
            if (low.StartsWith("/family ") || low.StartsWith("/familia ") ||
                low.StartsWith("/família ") || low.StartsWith("/fam ") ||
                low.StartsWith("/f "))
            {
                FamilyChat(Arg(low.IndexOf(' ') + 1));
                return true;
            }
            // Bare channel commands print a hint that echoes the command typed.
            if (low == "/p" || low == "/party" || low == "/grupo" ||
                low == "/g" || low == "/guild" || low == "/f" || low == "/family" ||
                low == "/familia" || low == "/família" || low == "/fam")
            {
                AddChat("Sistema", "Escreva a mensagem depois do comando. Ex.: " + low + " oi!", Gui.Electric);
                return true;
            }
            if (low == "/help" || low == "/ajuda" || low == "/comandos" || low == "/?")
            {
                ShowHelp();
                return true;
            }
            // These handlers are tried in order and the first to claim the line wins, so they run
            // before the /p and /g handling.
            if (BuildCommand(low, t)) return true;
            if (TerritoryCommand(low, t)) return true;
            // inventario compartilhado da guilda
            if (low == "/guildainv" || low == "/inventarioguilda") { OpenSharedStore(0); return true; }
            if (JobCommand(low)) return true;
            if (low == "/gm" || low.StartsWith("/gm "))
            {
                SendGmAnnounce(Arg(3));
                return true;
            }
            if (low == "/chaves" || low.StartsWith("/chaves "))
            {
                RequestGmKeys(Arg(7));
                return true;
            }
            // /online works only for a GM or in the editor; otherwise the line falls through.
            if ((low == "/online") && (WorldNet.IsGM || Application.isEditor))
            {
                RequestGmOnline(true);
                return true;
            }

            // Party chat is sent directly to every other member and echoed locally.
            if (low.StartsWith("/p "))
            {
                if (!InParty)
                {
                    AddChat("Grupo", "Você não está num grupo.", PartyCol);
                    return true;
                }
                string text = Arg(3);
                foreach (uint mid in partyIds)
                    if (mid != WorldNet.I.MyId)
                        WorldNet.I.SendRelay(mid, Pack((byte)WPk.PartyChat, delegate (BinaryWriter w) { w.Write(text); }));
                AddChat("Grupo] [" + Save.charName, text, PartyCol);
                return true;
            }
            if (low.StartsWith("/g "))
            {
                if (myGuild == null) { AddChat("Guilda", "Você não está numa guilda.", GuildCol); return true; }
                string text = Arg(3);
                // Guild chat is echoed locally even offline, but sent only when online.
                if (WorldNet.Online)
                    WorldNet.I.SendSocial((byte)WPk.GuildChat, delegate (BinaryWriter w) { w.Write(text); });
                AddChat("Guilda] [" + Save.charName, text, GuildCol);
                return true;
            }
            if (low.StartsWith("/convidar "))
            {
                InviteToPartyByName(Arg(10));
                return true;
            }
            if (low.StartsWith("/amigo "))
            {
                SendFriendRequest(Arg(7));
                return true;
            }
            if (low == "/sairgrupo")
            {
                LeaveParty();
                return true;
            }
            if (low == "/social" || low == "/guilda")
            {
                showSocial = true;
                RequestWho();
                return true;
            }
            if (CommunityCommand(t, low))
                return true;
            return false;
        }

        void SendFriendRequest(string name)
        {
            name = (name ?? "").Trim();
            // Names shorter than 2 characters are ignored without a message.
            if (name.Length < 2) return;
            if (!WorldNet.Online)
            {
                AddChat("Amigos", "Amizades precisam do servidor online.", PartyCol);
                return;
            }
            WorldNet.I.SendToName(name, Pack((byte)WPk.FriendReq));
            AddChat("Amigos", "Pedido de amizade enviado para " + name + ".", PartyCol);
        }

        void AddSocialOptions(Dialog d, uint id, string name, WorldNet.Remote rm)
        {
            // The party invite is offered when the target isn't already a member and this player
            // is either solo or the leader.
            if (!IsPartyMember(id) && (!InParty || partyLeader == WorldNet.I.MyId))
                d.Add("Convidar para o grupo", delegate
                {
                    dialog = null;
                    InviteToParty(id, name);
                });
            // The friend request here is sent by relay id, not by name.
            if (!Save.friends.Contains(name))
            {
                d.Add("Adicionar amigo", delegate
                {
                    dialog = null;
                    WorldNet.I.SendRelay(id, Pack((byte)WPk.FriendReq));
                    AddChat("Amigos", "Pedido enviado para " + name + ".", PartyCol);
                });
            }
            // The guild invite is offered when this player has a guild, the target has no known
            // guild (or no remote data), and GuildCan(1) passes.
            if (myGuild != null && (rm == null || string.IsNullOrEmpty(rm.guildName)) && GuildCan(1))
            {
                d.Add("Convidar para a guilda", delegate
                {
                    dialog = null;
                    WorldNet.I.SendSocial((byte)WPk.GuildInvite, delegate (BinaryWriter w) { w.Write(name); });
                    AddChat("Guilda", "Convite enviado para " + name + ".", GuildCol);
                });
            }
        }

        // ---- social: guilda interna ---------------------------------------

        int MyGuildRole()
        {
            // Returns -1 without a guild and 0 when the player's name is not among the members.
            if (myGuild == null) return -1;
            foreach (GuildMember m in myGuild.members)
                if (m.name == Save.charName) return m.role;
            return 0;
        }

        // ---- NPC social: Guardiã das Guildas ------------------------------

        void BuildGuildHall()
        {
            // Salão das guildas: a Guardiã e um arco de postes com estandartes.
            Vector3 hall = new Vector3(-17f, 170f, -37f);
            // Talking to this NPC opens OpenGuildHall.
            MakeNpc("Valéria, Guardiã das Guildas", "Fundar e cuidar de guildas", hall,
                new CharacterLook
                {
                    gender = 1, outfitStyle = 7, eyeStyle = 2, hairStyle = 45,
                    hairO = VoxelFactory.Hex("2a2440"), skinO = VoxelFactory.Hex("f0c8a8"),
                    eyeO = VoxelFactory.Hex("63e6ff"), outfitO = VoxelFactory.Hex("2d3561"),
                    accentO = VoxelFactory.Hex("ffd34d"), accessory = 15
                },
                delegate { OpenGuildHall(); });
            Color[] ring = {
                GuildPalette[0], GuildPalette[2], GuildPalette[5], GuildPalette[7], GuildPalette[3]
            };
            // Five posts stand on an arc of radius 3.6 around the hall at 200, 232, 264, 296 and
            // 328 degrees; i=0 gives about (-20.38, -38.23), and post i uses ring[i] as its banner
            // color.
            for (int i = 0; i < 5; i++)
            {
                float ang = (200f + i * 32f) * Mathf.Deg2Rad;
                float rx = hall.x + Mathf.Cos(ang) * 3.6f;
                float rz = hall.z + Mathf.Sin(ang) * 3.6f;
                SB(rx, 0f, rz, 0.18f, 3.6f, 0.18f, VoxelFactory.Hex("c9a227"), false, false);
                SB(rx + 0.35f, 2.2f, rz, 0.6f, 1.3f, 0.06f, ring[i], false, false);
                SB(rx, 3.6f, rz, 0.3f, 0.3f, 0.3f, VoxelFactory.Hex("ffd34d"), false, true);
            }
            // The last call is centered on the hall position, 3.2 by 3.2 wide and 0.12 high.
            SB(hall.x, 0f, hall.z, 3.2f, 0.12f, 3.2f, VoxelFactory.Hex("2d3561"), false, false);
        }

        void OpenGuildHall()
        {
            var d = new Dialog();
            d.title = "Valéria, Guardiã das Guildas";
            d.color = Gui.Accent;
            // Only the text differs with guild state; both button labels run the same action,
            // opening social tab 2 and requesting the who-list.
            d.text = myGuild != null
                ? "Saudações, membro da <b>[" + myGuild.tag + "] " + myGuild.name +
                  "</b>! Aqui você cuida da sua guilda: membros, convites e cargos."
                : "Toda lenda começa com um grupo de amigos. Por " + 1000 + " Ygras eu registro a sua guilda: " +
                  "nome, sigla, duas cores e um emblema que aparecem em cima de todos os membros.";
            d.Add(myGuild != null ? "Abrir a guilda" : "Fundar uma guilda", delegate
            {
                dialog = null;
                showSocial = true;
                socialTab = 2;
                RequestWho();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Set when creation is sent online; GuildInfo consumes it to charge the gold, and
        /// GuildError clears it.
        /// </summary>
        bool guildCreateGoldPending;

        void CreateGuild()
        {
            string name = (gName ?? "").Trim();
            string tag = (gTag ?? "").Trim().ToUpperInvariant();
            // Lengths are checked after trimming, and the tag is uppercased first; each failure
            // shows a message for 4 seconds.
            if (name.Length < 3 || name.Length > 20)
            {
                guildMsg = "O nome precisa ter de 3 a 20 letras.";
                guildMsgUntil = Time.unscaledTime + 4f;
                return;
            }
            if (tag.Length < 2 || tag.Length > 4)
            {
                guildMsg = "A sigla precisa ter de 2 a 4 letras.";
                guildMsgUntil = Time.unscaledTime + 4f;
                return;
            }
            // Gold is checked on both paths, but online the deduction waits for the server's
            // GuildInfo.
            if (Save.gold < 1000)
            {
                guildMsg = "Faltam " + (1000 - Save.gold).ToString() + " Ygras.";
                guildMsgUntil = Time.unscaledTime + 4f;
                return;
            }
            // gColA and gColB are indices into GuildPalette; the colors are sent and stored as
            // packed ints.
            int ca = ToRGB(GuildPalette[gColA]);
            int cb = ToRGB(GuildPalette[gColB]);
            if (WorldNet.Online)
            {
                // O servidor confirma (ou recusa) e devolve a guilda no GuildInfo.
                guildCreateGoldPending = true;
                // Null emblem data is sent as an empty string.
                string emb = gEmblemData ?? "";
                WorldNet.I.SendSocial((byte)WPk.GuildCreate, delegate (BinaryWriter w)
                {
                    w.Write(name); w.Write(tag); w.Write(ca); w.Write(cb); w.Write((byte)gEmblem);
                    w.Write(emb);
                });
            }
            else
            {
                // Offline: cria local
                Save.gold -= 1000;
                // Save is filled before LoadOfflineGuild, which rebuilds myGuild from these very
                // fields.
                Save.guildName = name;
                Save.guildTag = tag;
                Save.guildColA = ca;
                Save.guildColB = cb;
                Save.guildEmblem = gEmblem;
                Save.guildEmblemData = gEmblemData ?? "";
                Save.guildExt = new GuildExtState();
                LoadOfflineGuild();
                Toast("[" + tag + "] " + name, "guilda fundada!", GuildPalette[gColA]);
            }
            // The save and the effects run on both paths, online before the server has confirmed.
            WorldSave.Save();
            Sfx.Play(Snd.Victory, 0.7f, 1.1f);
            if (player != null) Fx.Pillar(player.transform.position, GuildPalette[gColA], 10f, 1.2f, 0.8f);
        }

        void LeaveGuild()
        {
            if (myGuild == null) return;
            // Online it only sends the leave request and keeps the local guild as it is.
            if (WorldNet.Online) { WorldNet.I.SendSocial((byte)WPk.GuildLeave); return; }
            // Offline it clears the name, tag and emblem data and resets the extension state; the
            // colors and emblem number stay in the save.
            myGuild = null;
            Save.guildName = "";
            Save.guildTag = "";
            Save.guildEmblemData = "";
            Save.guildExt = new GuildExtState();
            WorldSave.Save();
        }

        // ---- quadrinhos de hp/mp em cima dos jogadores do grupo -------------

        void DrawPartyFrames(float y)
        {
            // Party frames are drawn by DrawPartyFramesNew, with the same y passed through.
            DrawPartyFramesNew(y);
        }
    }
}
