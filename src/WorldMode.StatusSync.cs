/*
 * Builds the town's talk menus (guide, notice board, taverns, bard), where tavern purchases spend
 * Save.gold, add timed buffs and save the world. It also synchronizes player state over WorldNet
 * in both directions: UpdateStatusSync and OnStatusBroadcast write and read the same status
 * layout, and UpdateFxSync and OnFxBroadcast/ReplayWorldFx carry recorded effect events.
 * WriteItem/ReadItem share an item layout, and ServeLegacyInspect uses it for inspect replies.
 * DrawPartyFramesRich reads the remoteStatus entries and remote Fighter buffs that
 * OnStatusBroadcast fills in. TrackDialogNpc works out which NPC the current `dialog` belongs to.
 */
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Opens the guide's root menu; each topic button builds a fresh Dialog and assigns it to
        /// `dialog`, replacing the root instead of stacking on it, so closing a sub-answer ends the
        /// conversation.
        /// </summary>
        void OpenGuideDialog()
        {
            Dialog d = new Dialog { title = "Guia Nívea", color = Gui.Accent };
            d.text = "Bem-vindo a Himmelstor! Aqui é zona segura: ninguém pode te atacar.\n" +
                "Enter: chat  •  F5 a F8 e L: emotes  •  1 a 4: habilidades da arma  •  F: falar, sentar e interagir  •  I: inventário";
            d.Add("O que tem na cidade?", () => {
                Dialog d2 = new Dialog { title = "Guia Nívea", color = Gui.Accent };
                d2.text = "Norte: o Coliseu de mármore (lutas e duelos) e o portal da Arena PvP.\n" +
                    "Oeste: Taverna do Dragão Dourado.  Sudeste: Taverna da Folha de Prata.\n" +
                    "Leste: o mercado, a forja da Hana e a alquimia da Lira.  Sudoeste: a torre do Sábio Oru.\n" +
                    "Sul: o círculo mágico que desce para Drazyg.";
                d2.Add("Valeu!", Close);
                dialog = d2;
            });
            d.Add("Como fico mais forte?", () => {
                Dialog d2 = new Dialog { title = "Guia Nívea", color = Gui.Accent };
                d2.text = "Monstros deixam materiais. Leve à Ferreira Hana para forjar sua arma (+10% de dano por nível de forja) e à Alquimista Lira para fazer poções e elixires. Comida e bebida da taverna também dão bônus!";
                d2.Add("Entendi", Close);
                dialog = d2;
            });
            d.Add("E o mar?", () => {
                Dialog d2 = new Dialog { title = "Guia Nívea", color = Gui.Accent };
                d2.text = "Lá embaixo, no leste do continente, fica o Porto do Sol. A Capitã Mara vende três navios: o veleiro (barato e rápido), a caravela e o galeão (caros, com canhões no Q e no E).\n" +
                    "No mar aberto, longe das vilas, o F2 chama o seu navio por um portal. Explore as ilhas (Selva, Vulcânica, Cristal e a Enseada Pirata) e cuidado com o Kraken e o Navio Fantasma! Com o PvP ligado, os navios também podem ser atacados por outros jogadores.";
                d2.Add("Partiu!", Close);
                dialog = d2;
            });
            d.Add("Jogar com amigos?", () => {
                Dialog d2 = new Dialog { title = "Guia Nívea", color = Gui.Accent };
                d2.text = "Todo mundo joga junto no mesmo reino, online! Chegue perto de alguém e aperte F para convidar para o grupo, trocar itens, ver o equipamento ou desafiar para um duelo. No grupo a XP é dividida e vocês veem a vida um do outro.\n" +
                    "Chat: Enter (/w Nome sussurra, /p fala com o grupo, /g com a guilda). A voz é por proximidade: configure em Opções (no modo aperte para falar, segure T).\n" +
                    "Guildas conquistam territórios, os amigos sobem no seu navio como tripulação e a Arena PvP fica no portal do coliseu. Quer lutar fora da arena? Ligue o modo PK no inventário.";
                d2.Add("Show", Close);
                dialog = d2;
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Static notice board: one read-only page whose only action is closing it.
        /// </summary>
        void OpenNoticeBoard()
        {
            Dialog d = new Dialog { title = "Quadro de avisos", color = VoxelFactory.Hex("f0d090") };
            d.text = "• PROCURA-SE: bravos para enfrentar os Esqueletos Piratas da Enseada. Recompensa: moedas piratas!\n" +
                "• Coliseu: exibições todo dia. Apostas com o Mestre Varo.\n" +
                "• Vende-se: veleiro novinho. Falar com a Capitã Mara, Porto do Sol.\n" +
                "• A Hana paga bem por Escamas de Dragão. Cuidado com Raijorn!";
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Lists the tavern menu twice from TavernMenu.Items: once as text lines with description
        /// and price, then as one buy button per item, followed by the round-for-everyone and close
        /// buttons.
        /// </summary>
        void OpenTavernDialog(TavernInfo t)
        {
            Dialog d = new Dialog { title = t.name, color = Gui.Accent };
            var menu = new System.Text.StringBuilder();
            // The gold shown is read once when the dialog is built, so it does not refresh after a
            // purchase made from another dialog.
            menu.Append("Sente-se onde quiser! O que vai ser? (você tem ").Append(Save.gold).Append(" Ygras)\n");
            foreach (TavernItem it in TavernMenu.Items)
                menu.Append("• ").Append(it.name).Append(" - ").Append(it.desc).Append("  (").Append(it.price).Append(" Ygras)\n");
            d.text = menu.ToString();
            foreach (TavernItem it in TavernMenu.Items)
            {
                TavernItem item = it;
                // Each button's callback captures its own item plus the tavern, so BuyMenu
                // receives the entry that was clicked.
                d.Add(it.name + " (" + it.price + ")", () => BuyMenu(item, t));
            }
            d.Add("Rodada para todos (30)", () =>
            {
                // Rodada geral: os cidadãos desta taverna erguem o copo
                // e você ganha 5 minutos de Alegria da Taverna (+10% de XP)
                if (Save.gold < 30) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
                // Gold is taken only after the 30-coin check passes; on too little gold the beep
                // plays and the dialog stays open.
                Save.gold -= 30;
                Sfx.Play(Snd.Coin, 0.7f, 1f, 0.06f);
                Sfx.Play(Snd.Cheer, 0.8f, 1f, 0.06f);
                foreach (Citizen c in citizens)
                {
                    if (c == null) continue;
                    // Only citizens standing inside the tavern's area react; the test projects
                    // their position onto the ground plane (x, z) because t.area is a 2D rect.
                    if (!t.area.Contains(new Vector2(c.transform.position.x, c.transform.position.z))) continue;
                    // Each citizen picks one of two lines at random with 50/50 odds, and the
                    // bubble lasts 4 seconds from now.
                    c.bubble = UnityEngine.Random.value < 0.5f ? "Saúde!" : "Valeu, " + player.displayName + "!";
                    c.bubbleUntil = Time.time + 4f;
                }
                AddChat("Taverna", player.displayName + " pagou uma rodada para todos!", Gui.Accent);
                // 300 seconds is the five minutes named above, at 0.10 strength for the XP buff.
                AddBuff(BuffKind.Xp, 300f, "Alegria da Taverna", 0.10f);
                // Saving right after the gold change and the buff keeps both on disk together
                // before the dialog closes.
                WorldSave.Save();
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Buys one tavern item. It refuses with a beep when gold is short, and returns silently
        /// while a consume routine is already running, so no gold is spent twice during the
        /// animation.
        /// </summary>
        void BuyMenu(TavernItem it, TavernInfo t)
        {
            if (Save.gold < it.price)
            {
                Sfx.Play(Snd.Beep, 0.6f, 0.6f);
                return;
            }
            if (consuming) return;
            Save.gold -= it.price;
            Sfx.Play(Snd.Coin, 0.7f, 1f, 0.06f);
            float amt;
            // Strength per buff kind: damage 0.10, XP 0.15, speed 0.10, regen 0.025; other kinds
            // take DefaultBuff's value. Example: an XP drink with duration 600 adds a 600-second
            // buff of 0.15 named after the item.
            switch (it.buff)
            {
                case BuffKind.Damage: amt = 0.10f; break;
                case BuffKind.Xp: amt = 0.15f; break;
                case BuffKind.Speed: amt = 0.10f; break;
                case BuffKind.Regen: amt = 0.025f; break;
                default: amt = DefaultBuff(it.buff); break;
            }
            AddBuff(it.buff, it.duration, it.name, amt);
            // The consume animation starts after the buff is already applied and the gold spent;
            // the `consuming` flag checked above keeps a second purchase out until it finishes.
            StartCoroutine(ConsumeRoutine(it));
            WorldSave.Save();
            Close();
        }

        /// <summary>
        /// The song option only plays two plucks and a cheer and costs nothing; the tip costs 5
        /// gold and grants a 240-second speed buff of 0.08.
        /// </summary>
        void OpenBardDialog(TavernInfo t)
        {
            Dialog d = new Dialog { title = "Bardo", color = VoxelFactory.Hex("5cff9a") };
            d.text = "♪ Canções de Draziland, de dragões e de mares sem fim! ♪\nUma gorjeta inspira qualquer aventureiro.";
            d.Add("Pedir uma canção", () =>
            {
                // The second pluck at pitch 1.26 sounds together with the first to form a small
                // chord.
                Sfx.Play(Snd.Pluck, 0.7f, 1f, 0.06f); Sfx.Play(Snd.Pluck, 0.5f, 1.26f, 0.06f); Sfx.Play(Snd.Cheer, 0.4f, 1.1f, 0.06f);
                Close();
            });
            d.Add("Dar gorjeta (5 Ygras)", () =>
            {
                if (Save.gold < 5) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); return; }
                Save.gold -= 5; Sfx.Play(Snd.Coin, 0.7f, 1.1f, 0.06f);
                AddBuff(BuffKind.Speed, 240f, "Inspiração do Bardo", 0.08f);
                WorldSave.Save();
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Awards a monster's material drop straight to the save. Drop indices outside the
        /// Materials list are ignored.
        /// </summary>
        void DropMaterial(MonsterDef d, Vector3 pos)
        {
            if (d.drop < 0 || d.drop >= Materials.Count) return;
            // Bosses always give 5 units; other monsters give 1 unit with 45% odds and nothing
            // otherwise, and nothing further happens on a miss.
            int n = d.boss ? 5 : (rng.NextDouble() < 0.45 ? 1 : 0);
            if (n == 0) return;
            // The count goes through GuildMat before it is added, so the stored amount can differ
            // from the rolled 1 or 5.
            n = GuildMat(n);
            Save.mats[d.drop] += n;
            GainPop(d.drop, n);
        }

        // ---------------- PARTY + STATUS ----------------
        void UpdateStatusSync()
        {
            // Runs every frame, but sends only when the timer runs out and only while online with
            // a spawned player.
            if (!WorldNet.Online || player == null) return;
            statusTimer -= Time.unscaledDeltaTime;
            if (statusTimer > 0) return;
            // devagar quando nada está em andamento (sem buffs, sem grupo, sem PvP)
            bool busy = player.activeBuffs.Count > 0 || InParty || Save.pvpOn;
            // Example: with one active buff the status goes out every second; idle, alone and with
            // PvP off, every 3 seconds.
            statusTimer = busy ? 1f : 3f;
            // The snapshot keeps at most 8 buffs and skips those with 0.2 seconds or less left, so
            // expiring ones are not announced; the count fits in the single byte written below.
            var snap = new List<Fighter.ActiveBuff>();
            foreach (var b in player.activeBuffs)
                if (b.Left > 0.2f && snap.Count < 8) snap.Add(b);
            // Power is computed outside the writer lambda, while buffs are copied into the
            // snapshot list so the packet reflects this moment.
            int power = Save.PowerLevel();
            WorldNet.I.SendBroadcast(Pack(61, w =>
            {
                // Field order here must match OnStatusBroadcast exactly: hp, maxHp, power, buff
                // count, then per buff name, desc, RGB bytes, time left, total, debuff flag, and
                // finally the PvP flag.
                w.Write(player.hp);
                w.Write(player.maxHp);
                w.Write(power);
                w.Write((byte)snap.Count);
                foreach (var b in snap)
                {
                    // Null names and descriptions go out as empty strings, because
                    // BinaryWriter.Write(string) throws on null.
                    w.Write(b.name ?? "");
                    w.Write(b.desc ?? "");
                    // Colour channels are truncated to bytes and alpha is not sent; the receiver
                    // rebuilds an opaque colour.
                    w.Write((byte)(b.color.r * 255));
                    w.Write((byte)(b.color.g * 255));
                    w.Write((byte)(b.color.b * 255));
                    w.Write(b.Left);
                    w.Write(b.total);
                    w.Write(b.debuff);
                }
                w.Write(Save.pvpOn);   // estado de PvP do jogador
            }));
        }

        /// <summary>
        /// Mirrors UpdateStatusSync's layout. The status record is created on first contact and
        /// stamped with Time.time, which the party frames use to judge freshness.
        /// </summary>
        void OnStatusBroadcast(uint from, BinaryReader r)
        {
            RemoteStatus st;
            if (!remoteStatus.TryGetValue(from, out st)) remoteStatus[from] = st = new RemoteStatus();
            st.hp = r.ReadSingle();
            st.maxHp = r.ReadSingle();
            st.power = r.ReadInt32();
            st.time = Time.time;
            // The buffs are always read out of the stream, even when no Fighter exists for the
            // sender, so the PvP flag after them is still reached.
            int n = r.ReadByte();
            Fighter f = RemoteFighter(from);
            // reconstrói a lista (os tempos restantes descem por conta própria)
            var fresh = new List<Fighter.ActiveBuff>();
            for (int i = 0; i < n; i++)
            {
                string nm = r.ReadString();
                string desc = r.ReadString();
                Color col = new Color(r.ReadByte() / 255f, r.ReadByte() / 255f, r.ReadByte() / 255f);
                float left = r.ReadSingle();
                float total = r.ReadSingle();
                bool deb = r.ReadBoolean();
                // Time left becomes an absolute `until` in local time, so a buff reported with 12
                // s left expires 12 s after receipt without further packets.
                fresh.Add(new Fighter.ActiveBuff { name = nm, desc = desc, color = col, until = Time.time + left, total = total, debuff = deb });
            }
            // PvP do remetente (pacotes sem esse campo contam como desligado)
            remotePvp[from] = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
            // With no nearby Fighter for the sender, only the status record and PvP state are kept
            // and the buff list is discarded.
            if (f == null) return;
            foreach (var b in fresh)
            {
                bool had = false;
                // Buffs are matched by name only, so a refreshed buff with the same name does not
                // replay the effect.
                foreach (var o in f.activeBuffs) if (o.name == b.name) { had = true; break; }
                // buff novo e perto do jogador: mostra o efeito
                if (!had && !b.debuff && (f.transform.position - (player != null ? player.transform.position : f.transform.position)).sqrMagnitude < 1600f)
                {
                    Fx.Ring(f.transform.position, 0.4f, b.color, 24, 4f, 0.1f, 0.18f, 0.6f);
                    Fx.Burst(f.transform.position + Vector3.up * 1.2f, b.color, 10, 2.5f, 0.09f, 0.6f, -2f, 0.6f);
                }
            }
            // The remote Fighter's list is replaced wholesale, so buffs missing from the latest
            // packet vanish at once.
            f.activeBuffs.Clear();
            f.activeBuffs.AddRange(fresh);
        }

        /// <summary>
        /// Item layout shared with ReadItem: type byte, weapon type, rarity byte, level, name, then
        /// six stat floats; changing the order on one side misreads every later field.
        /// </summary>
        static void WriteItem(BinaryWriter w, Item it, bool legacy = false)
        {
            w.Write((byte)it.type);
            w.Write(it.weaponType);
            // versões antigas não conhecem raridades acima de 4: manda a mais alta que elas conhecem
            w.Write((byte)(legacy ? Mathf.Min((int)(byte)it.rarity, 4) : (byte)it.rarity));
            w.Write(it.level);
            w.Write(it.name ?? "");
            w.Write(it.atk);
            w.Write(it.def);
            w.Write(it.hp);
            w.Write(it.crit);
            w.Write(it.speed);
            w.Write(it.cdr);
        }

        static Item ReadItem(BinaryReader r)
        {
            return new Item
            {
                type = (ItemType)r.ReadByte(),
                weaponType = r.ReadInt32(),
                // limita a raridade à mais alta conhecida (5)
                rarity = (Rarity)Mathf.Min(r.ReadByte(), 5),
                level = r.ReadInt32(),
                name = r.ReadString(),
                atk = r.ReadSingle(),
                def = r.ReadSingle(),
                hp = r.ReadSingle(),
                crit = r.ReadSingle(),
                speed = r.ReadSingle(),
                cdr = r.ReadSingle()
            };
        }

        /// <summary>Versão antiga do pacote 71, com as raridades limitadas.</summary>
        void ServeLegacyInspect(uint from)
        {
            // Replies to an inspect request with rarities capped for legacy readers;
            // InspectServeOk decides whether this requester is answered at all.
            if (!InspectServeOk(from)) return;
            var eq = new List<Item>();
            // Equipped armour and weapons are gathered by id; ids that no longer resolve to an
            // item are skipped.
            if (Save.equip != null)
                foreach (int id in Save.equip) { Item it = Save.FindItem(id); if (it != null) eq.Add(it); }
            if (Save.weaponEquip != null)
                foreach (int id in Save.weaponEquip) { Item it = Save.FindItem(id); if (it != null) eq.Add(it); }
            var bag = new List<Item>();
            foreach (Item it in Save.items)
            {
                // The bag list leaves out anything already equipped and stops at 60 items, which
                // keeps its count within the byte written below.
                if (it == null || eq.Contains(it)) continue;
                bag.Add(it);
                if (bag.Count >= 60) break;
            }
            // A negative best-weapon index means none: the reply then carries 0 as its level and
            // an empty name.
            int bw = Save.BestWeaponType();
            Item bwItem = bw >= 0 ? Save.FindItem(Save.weaponEquip[bw]) : null;
            WorldNet.I.SendRelay(from, Pack(71, w =>
            {
                w.Write(Save.charName ?? "");
                w.Write(Save.level);
                w.Write(Save.PowerLevel());
                w.Write(bw);
                w.Write(bw >= 0 ? Save.WeaponLevel(bw) : 0);
                w.Write(bwItem != null ? (bwItem.name ?? "") : "");
                // Counts are written as single bytes ahead of each list; WriteItem is called with
                // legacy on, so every rarity is at most 4.
                w.Write((byte)eq.Count);
                foreach (Item it in eq) WriteItem(w, it, true);
                w.Write((byte)bag.Count);
                foreach (Item it in bag) WriteItem(w, it, true);
            }));
        }

        // lista de grupo detalhada, com o status que cada membro mandou
        void DrawPartyFramesRich(float y)
        {
            // Draws one 70-pixel card per other party member, stacked 76 pixels apart, starting
            // below a header that marks the local player as leader when applicable.
            if (!InParty || WorldNet.I == null) return;
            float x = 28f;
            Gui.Text(new Rect(x, y, 300f, 22), "GRUPO" + (partyLeader == WorldNet.I.MyId ? "  (líder)" : ""),
                14, PartyCol, TextAnchor.UpperLeft, FontStyle.Bold);
            y += 24f;
            foreach (uint id in partyIds)
            {
                // The local player has no card of their own.
                if (id == WorldNet.I.MyId) continue;
                Fighter f = RemoteFighter(id);
                WorldNet.Remote rt;
                WorldNet.I.remotes.TryGetValue(id, out rt);
                RemoteStatus st;
                remoteStatus.TryGetValue(id, out st);
                Rect box = new Rect(x, y, 270f, 70f);
                Gui.RoundRect(box, new Color(0.03f, 0.04f, 0.08f, 0.62f), 10f);
                Gui.RoundFrame(box, new Color(PartyCol.r, PartyCol.g, PartyCol.b, 0.35f), 1f, 10f);
                // The weapon index is clamped into the names table, so a bad value from a remote
                // picks a valid entry instead of throwing.
                string wname = rt != null ? WeaponRegistry.Names[Mathf.Clamp(rt.weapon, 0, 41)] : "";
                Gui.Text(new Rect(box.x + 10f, box.y + 4f, box.width - 20f, 20f),
                    (id == partyLeader ? "★ " : "") + NameIn(id), 15, Color.white,
                    TextAnchor.UpperLeft, FontStyle.Bold);
                if (rt != null)
                    Gui.Text(new Rect(box.x + 10f, box.y + 4f, box.width - 20f, 20f), "Nv " + rt.level, 13,
                        new Color(1, 1, 1, 0.65f), TextAnchor.UpperRight, FontStyle.Normal);
                Gui.Text(new Rect(box.x + 10f, box.y + 22f, box.width - 20f, 16f),
                    wname + (st != null && st.power > 0 ? "  •  Poder " + st.power.ToString("N0") : ""),
                    12, new Color(0.7f, 0.85f, 1f, 0.8f), TextAnchor.UpperLeft, FontStyle.Normal);
                Rect bar = new Rect(box.x + 10f, box.y + 40f, box.width - 20f, 12f);
                // HP and buff icons need a live remote Fighter; without one the card shows "longe"
                // under the name and weapon line.
                if (f != null)
                {
                    float frac = f.HpFrac;
                    // The bar turns red below 30% health and is green otherwise.
                    Gui.Bar(bar, frac, frac < 0.3f ? new Color(1f, 0.4f, 0.35f) : new Color(0.42f, 0.95f, 0.6f), new Color(1, 1, 1, 0.12f));
                    // The numeric HP is shown only when a status arrived within the last 6
                    // seconds; it combines the Fighter's live fraction with the reported max, e.g.
                    // 0.5 of 240 shows "120 / 240".
                    if (st != null && st.maxHp > 0f && Time.time - st.time < 6f)
                        Gui.Text(bar, Mathf.CeilToInt(st.maxHp * frac) + " / " + Mathf.CeilToInt(st.maxHp),
                            11, Color.white, TextAnchor.MiddleCenter, FontStyle.Bold);
                    // até 8 ícones de buff
                    int bi = 0;
                    foreach (var b in f.activeBuffs)
                    {
                        // Expired buffs and anything past the eighth icon are skipped; icons sit
                        // 18 pixels apart, and debuffs get a fixed purple tint instead of their
                        // own colour.
                        if (bi >= 8 || b.Left <= 0f) continue;
                        Rect ic = new Rect(box.x + 10f + bi * 18f, box.y + 54f, 15f, 15f);
                        Color cc = b.debuff ? new Color(0.78f, 0.42f, 1f) : b.color;
                        GUI.DrawTexture(ic, SkillIcons.Get(b.name, cc), ScaleMode.ScaleToFit, true);
                        bi++;
                    }
                }
                else Gui.Text(new Rect(box.x + 10f, box.y + 40f, box.width - 20f, 16f), "longe", 12,
                    new Color(1, 1, 1, 0.5f), TextAnchor.UpperLeft, FontStyle.Bold);
                y += 76f;
            }
        }

        /// <summary>Envia em broadcast os eventos de efeito gravados pelo NetSync
        /// enquanto o modo mundo está online e rodando.</summary>
        void UpdateFxSync()
        {
            // WorldOn is updated every frame, before the timer, so NetSync knows right away
            // whether world events are being collected.
            NetSync.WorldOn = WorldNet.Online && player != null && running;
            // When world sync is off, pending events are cleared only if NetSync is not online
            // elsewhere; otherwise they are left in the queue.
            if (!NetSync.WorldOn) { if (!NetSync.Online) NetSync.ClearEvents(); return; }
            fxSendTimer -= Time.unscaledDeltaTime;
            if (fxSendTimer > 0) return;
            fxSendTimer = 0.066f;    // cerca de 15 envios por segundo
            // TakeEvents drains the queue, so a batch over 48000 bytes is dropped for good rather
            // than retried.
            byte[] ev = NetSync.TakeEvents();
            if (ev == null || ev.Length == 0) return;
            if (ev.Length > 48000) return;   // grande demais para um pacote
            // The payload is prefixed with its length, which OnFxBroadcast checks before reading.
            WorldNet.I.SendBroadcast(Pack(62, w => { w.Write(ev.Length); w.Write(ev); }));
        }

        /// <summary>Recebe os efeitos de outro jogador e reproduz os que estão perto.</summary>
        void OnFxBroadcast(uint from, BinaryReader r)
        {
            // Rejects a negative length or one larger than the bytes left, so a short or corrupt
            // packet never over-reads.
            int n = r.ReadInt32();
            if (n < 0 || n > r.BaseStream.Length - r.BaseStream.Position) return;
            byte[] data = r.ReadBytes(n);
            Fighter f = RemoteFighter(from);
            if (f == null || player == null) return;
            float dist = (f.transform.position - player.transform.position).magnitude;
            // Past 70 units nothing is replayed.
            if (dist > 70f) return;   // longe demais: ignora
            // Errors while parsing the replay are logged and swallowed, so one bad packet does not
            // break message handling; effects already played before the error stay.
            try { ReplayWorldFx(from, data, dist); }
            catch (System.Exception ex) { Debug.LogWarning("[Draziland] efeito remoto inválido: " + ex.Message); }
        }

        /// <summary>Reproduz localmente os eventos de efeito de outro jogador,
        /// com os sons atenuados pela distância.</summary>
        internal static void ReplayWorldFx(uint from, byte[] data, float dist)
        {
            // Gives each sender's projectile ids their own range so they cannot collide with local
            // ids or other players' ids. Example: sender 3, id 7 maps to 300007; a later Despawn
            // for id 7 from the same sender hits the same key.
            int Map(int id) { return (int)(from % 20000) * 100000 + (id % 100000); }
            // Sound volume falls linearly to zero at 45 units: at 9 units the factor is 0.8, and
            // with the extra 0.8 below a volume of 1 plays at 0.64.
            float att = Mathf.Clamp01(1f - dist / 45f);
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms))
            while (ms.Position < ms.Length)
            {
                // Every case must consume exactly the bytes its event wrote, even events that are
                // ignored here, or the next opcode is read from the wrong offset.
                var op = (EvOp)r.ReadByte();
                switch (op)
                {
                    // Hit-stop, slow motion, shake, flash, speed lines, banners and floating text
                    // are read and thrown away, so another player's screen effects never touch
                    // local time, camera or HUD.
                    case EvOp.HitStop: r.ReadSingle(); r.ReadSingle(); break;
                    case EvOp.SlowMo: r.ReadSingle(); break;
                    case EvOp.Shake: r.ReadSingle(); r.ReadSingle(); break;
                    case EvOp.Flash: r.Col(); r.ReadSingle(); break;
                    case EvOp.SpeedLines: r.ReadSingle(); r.Col(); break;
                    case EvOp.Banner: r.ReadString(); r.ReadString(); r.Col(); r.ReadSingle(); break;
                    case EvOp.Text: r.ReadString(); r.V3(); r.Col(); r.ReadSingle(); r.ReadSingle(); break;
                    case EvOp.Burst:
                        {
                            Vector3 p = r.V3(); Color c = r.Col(); int n = r.ReadInt32();
                            float sp = r.ReadSingle(), sz = r.ReadSingle(), lf = r.ReadSingle(),
                                  gr = r.ReadSingle(), dr = r.ReadSingle();
                            // A flag byte says whether a second colour follows.
                            Color? c2 = r.ReadBoolean() ? r.Col() : (Color?)null;
                            Fx.Burst(p, c, n, sp, sz, lf, gr, dr, c2);
                            break;
                        }
                    case EvOp.Sparks:
                        Fx.Sparks(r.V3(), r.V3(), r.Col(), r.ReadInt32(),
                                  r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        break;
                    case EvOp.SlashArc:
                        Fx.SlashArc(r.V3(), r.V3(), r.ReadSingle(), r.ReadSingle(), r.Col(),
                                    r.ReadSingle(), r.ReadBoolean(), r.ReadSingle(), r.ReadSingle());
                        break;
                    case EvOp.Ring:
                        Fx.Ring(r.V3(), r.ReadSingle(), r.Col(), r.ReadInt32(), r.ReadSingle(),
                                r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        break;
                    case EvOp.Pillar: Fx.Pillar(r.V3(), r.Col(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
                    case EvOp.Lightning: Fx.Lightning(r.V3(), r.V3(), r.Col(), r.ReadSingle(), r.ReadInt32(), r.ReadSingle()); break;
                    case EvOp.Afterimage: r.ReadInt32(); r.Col(); r.ReadSingle(); break;
                    case EvOp.Shatter: r.ReadInt32(); r.V3(); break;
                    case EvOp.Mote: Fx.Mote(r.V3(), r.V3(), r.Col(), r.Col(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); break;
                    case EvOp.Sound:
                        {
                            var nm = (Snd)r.ReadByte();
                            float v = r.ReadSingle(), pit = r.ReadSingle(), jit = r.ReadSingle();
                            // Sounds below 0.05 attenuation are skipped, i.e. beyond about 42.75
                            // units.
                            if (att > 0.05f) Sfx.Play(nm, v * att * 0.8f, pit, jit);
                            break;
                        }
                    case EvOp.Focus: r.ReadInt32(); r.ReadSingle(); r.ReadSingle(); break;   // câmera minha, nunca dela
                    case EvOp.Ripple: r.V3(); r.ReadSingle(); r.ReadSingle(); break;
                    case EvOp.SpawnProj:
                        {
                            int id = r.ReadInt32();
                            Vector3 p0 = r.V3(), v0 = r.V3();
                            Color c = r.Col();
                            float sz = r.ReadSingle(), life = r.ReadSingle();
                            // Projectiles are visual only here, under the sender-mapped id so a
                            // later Despawn can find them.
                            Projectile.SpawnVisual(Map(id), p0, v0, c, sz, life);
                            break;
                        }
                    // The null owner and the trailing true create the rune and black hole as
                    // replay copies rather than as the local player's.
                    case EvOp.SpawnRune: RuneMine.Create(null, r.V3(), r.Col(), true); break;
                    // BagProj reads its own fields from the reader, so its layout is defined
                    // there.
                    case EvOp.BagProj: BagProj.ReadReplay(r); break;
                    case EvOp.SpawnHole: BlackHole.Create(null, r.V3(), r.Col(), true); break;
                    case EvOp.Despawn: Projectile.Despawn(Map(r.ReadInt32())); break;
                    case EvOp.Card: { Vector3 at = r.V3(); int ci = r.ReadInt32(); float sc = r.ReadSingle(); Fx.ArcanaCard(at, ci, sc); break; }
                    case EvOp.Ground:
                        { Vector3 c = r.V3(); float rad = r.ReadSingle(); Color col = r.Col(); float life = r.ReadSingle(); int sh = r.ReadByte();
                          Fx.Ground(c, rad, col, life, sh); break; }
                    case EvOp.Angel:
                        { Vector3 c = r.V3(); float rad = r.ReadSingle(), life = r.ReadSingle();
                          Fx.Angel(c, rad, life); break; }
                    case EvOp.Warp:
                        { Vector3 c = r.V3(); Color col = r.Col(); bool grab = r.ReadBoolean();
                          Fx.Warp(c, col, grab); break; }
                    case EvOp.Impact:
                        { Vector3 hit = r.V3(), axis = r.V3(); Color col = r.Col(); float big = r.ReadSingle();
                          int mode = r.ReadByte(); Fx.Impact(hit, axis, col, big, mode); break; }
                    case EvOp.Spell:
                        { byte kind = r.ReadByte(); Vector3 c = r.V3();
                          float rad = r.ReadSingle(), dur = r.ReadSingle(); Color col = r.Col();
                          Fx.Spell(kind, c, rad, dur, col); break; }
                    case EvOp.Shot:
                        { byte kind = r.ReadByte(); Vector3 o = r.V3(), to = r.V3();
                          float big = r.ReadSingle(); Color col = r.Col();
                          float hold = r.ReadSingle(), temp = r.ReadSingle();
                          Fx.Shot(kind, o, to, big, col, hold, temp); break; }
                    case EvOp.Magic:
                        { byte kind = r.ReadByte(); Vector3 o = r.V3(), d = r.V3();
                          float pow = r.ReadSingle(), dur = r.ReadSingle(); Color col = r.Col();
                          Fx.Magic(kind, o, d, pow, dur, col); break; }
                    default: return;   // evento desconhecido: o resto do pacote fica desalinhado
                }
            }
        }

        /// <summary>Descobre com qual NPC o diálogo aberto está acontecendo: pelo título,
        /// se bater com um NPC ativo perto, senão o NPC mais próximo.</summary>
        void TrackDialogNpc()
        {
            // Called repeatedly; the lookup reruns only when a different Dialog object appears,
            // compared by reference, and clearing the dialog resets the tracking.
            if (dialog == null) { dialogSeen = null; dialogNpc = null; return; }
            if (!object.ReferenceEquals(dialog, dialogSeen))
            {
                dialogSeen = dialog;
                dialogAt = Time.unscaledTime;
                dialogNpc = null;
                // With no player, this dialog is still marked seen with no NPC, so it is not
                // retried until another dialog opens.
                if (player == null) return;
                // o título é o nome: quando ele bate com um NPC ativo e perto, a fala é dele
                if (!string.IsNullOrEmpty(dialog.title))
                {
                    foreach (Npc n in npcs)
                    {
                        if (n == null || n.npcName != dialog.title) continue;
                        // A name match counts only for an active NPC within 16 units, so a
                        // same-named NPC elsewhere is not picked.
                        if (n.gameObject.activeInHierarchy && (n.transform.position - player.transform.position).magnitude < 16f)
                        {
                            dialogNpc = n;
                            break;
                        }
                    }
                }
                // nenhum nome batendo: vale o NPC mais próximo
                if (dialogNpc == null)
                {
                    // Fallback: the nearest NPC strictly under 7 units; if none is that close,
                    // dialogNpc stays null.
                    float best = 7f;
                    foreach (var n in npcs)
                    {
                        if (n == null) continue;
                        float d = Vector3.Distance(n.transform.position, player.transform.position);
                        if (d < best) { best = d; dialogNpc = n; }
                    }
                }
            }
        }
    }
}
