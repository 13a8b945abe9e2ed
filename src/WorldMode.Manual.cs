/*
 * Runs the World Mode glider, the GM tools, the game guide and the party and presence helpers,
 * each driven from per-frame update or draw calls on the shared WorldMode state. The glider goes
 * from the shop row or a shop dialog through GiveGlider into the save, the backpack slot toggles
 * it on or off, and UpdateGlider opens, steers and closes it in flight. GM commands send numbered
 * social messages through WorldNet, and the OnGm handlers read the server's replies in a fixed
 * field order into chat, the clipboard and announcement fields. The social update polls who is
 * online, syncs our status line and prunes party members who are gone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// World Mode — glider, GM tools, guide, social/party helpers.
namespace SelvaNex
{
    public partial class WorldMode
    {
        // O planador fica na mochila como equipamento de viagem e, vestido, deixa o
        // herói planar ao pular do alto. Ao abrir no ar ele desce devagar.
        private void UpdateGlider(float dt)
        {
            if (player == null) return;
            UpdateGliderHint();
            if (player.gliding)
            {
                // glideOpenT counts seconds since the glider opened, and the close rules below
                // depend on it.
                glideOpenT += dt;
                // Toca o chão, fica bloqueado, ou U/Espaço de novo: fecha.
                bool shut = (player.Grounded && glideOpenT > 0.15f);
                bool blocked = shut || GliderBlocked || player.Busy;
                // U or Space is ignored until glideOpenT passes AltarStepRise, so a quick second
                // press doesn't close the glider right after opening it.
                if (!blocked && glideOpenT > AltarStepRise && !InputLocked && !chatOpen && dialog == null)
                {
                    if (InputUtil.KeyDown(AVKey.U) || InputUtil.KeyDown(AVKey.Space)) blocked = true;
                }
                if (blocked)
                {
                    // The closing wind sound plays only when the glider is closed by a block or a
                    // key press, not when it lands.
                    CloseGlider(!shut);
                    return;
                }
                // The pose is set again on every frame while gliding, and CloseGlider clears it
                // with ClearPose.
                player.Pose(new Vector3(-168f, AltarTopR, 0f), new Vector3(-168f, -18f, 0f), new Vector3(TunnelCeil, 0f, 0f), TunnelCeil);
                // The chance per frame is dt * 0.4, which is about 0.4 wind gusts per second
                // whatever the frame rate.
                if (UnityEngine.Random.value < dt * 0.4f)
                    Sfx.Play(Snd.Wind, AltarStepRise, UnityEngine.Random.Range(0.9f, 1.15f), 0.06f);
                return;
            }
            // To open, the glider must be owned and equipped, nothing may block it, and the hero
            // must be in the air.
            if (!Save.glider || Save.gliderOff) return;
            if (GliderBlocked || InputLocked || chatOpen || dialog != null) return;
            if (player.Grounded) return;                       // pule primeiro, abre no ar
            if (!InputUtil.KeyDown(AVKey.U)) return;          // U abre o planador
            OpenGlider();
        }

        private void OpenGlider()
        {
            // Sets the flag that UpdateGlider checks, and resets the timer that its landing and
            // key rules read.
            player.gliding = true;
            glideOpenT = 0f;
            GliderVis.Ensure(player);
            Sfx.Play(Snd.WingOpen, 0.6f, 1.25f, 0f);
            Sfx.Play(Snd.Wind, 0.4f, NormDmg, 0f);
            // The burst is placed RuneTrigger units above the player. The NetSync.Local scope is
            // disposed as soon as Fx.Burst returns.
            Vector3 at = player.transform.position + Vector3.up * RuneTrigger;
            using (NetSync.Scope _ls = NetSync.Local()) Fx.Burst(at, new Color(0.95f, 0.92f, 0.8f), 10, 3f, 0.08f, 0.5f, 1f, 0.6f);
        }

        private void CloseGlider(bool fx)
        {
            // Can be called from the backpack slot, so it guards against a missing player.
            if (player == null) return;
            player.gliding = false;
            // Removes the pose that UpdateGlider sets each frame. Without it the hero would keep
            // the gliding pose after landing.
            player.ClearPose();
            if (fx) Sfx.Play(Snd.Wind, 0.35f, 1.3f, 0f);
        }

        /// <summary>Dá o planador: salva, toca o som, mostra a faixa e o guia e avisa no chat.</summary>
        private void GiveGlider(string how)
        {
            // Does nothing if the glider is already owned, so calling it again gives no second
            // banner or save. Both purchase paths check ownership before they take gold.
            if (Save.glider) return;
            Save.glider = true;
            Save.gliderOff = false;   // veio de presente: já entra equipado
            // Saved before the sound, banner and chat run, so the new ownership is written even if
            // those calls fail.
            WorldSave.Save();
            Sfx.Play(Snd.Victory, 0.6f, 1.2f, 0f);
            Fx.Banner("PLANADOR", "no ar, aperte U para abrir e planar  •  U de novo fecha", GliderTeal, GalHoldY);
            GliderGuide();
            AddChat("Planador", how + " Pule de um lugar alto e, no ar, aperte U para abrir o planador. WASD vira; U de novo fecha.", GliderTeal);
        }

        // O planador no grid das ferramentas da mochila. Clicar nele alterna equipado/guardado.
        private void DrawGliderSlot(Rect sr)
        {
            // on means owned and not stored. A stored glider counts as has but not on, and
            // UpdateGlider won't open it.
            bool has = Save.glider, on = has && !Save.gliderOff;
            Event e = Event.current;
            // The hover area covers the icon and the label column of width TravSpawnMin to its
            // right, so clicking the text also toggles the glider.
            bool hover = sr.Contains(e.mousePosition) || new Rect(sr.xMax, sr.y, TravSpawnMin, sr.height).Contains(e.mousePosition);
            Gui.RoundRect(sr, new Color(0.08f, 0.09f, 0.13f, 0.92f), 7f);
            Gui.RoundFrame(sr, on ? new Color(GliderTeal.r, GliderTeal.g, GliderTeal.b, hover ? 1f : 0.8f)
                : new Color(1f, 1f, 1f, has ? (hover ? 0.5f : NarrOut) : 0.15f), on ? 1.6f : 1.2f, 7f);
            // Icon brightness: 1 when equipped, NarrIn when stored, 0.18 when not owned yet.
            GliderIcon.Draw(new Rect(sr.x + 3f, sr.y + 3f, sr.width - 6f, sr.height - 6f), has ? (on ? 1f : NarrIn) : 0.18f);
            Gui.TextFit(new Rect(sr.xMax + 6f, sr.y - 1f, TravSpawnMin, AltarTopR), "Planador", PHay, has ? Color.white : Gui.GlassHint, TextAnchor.UpperLeft, 1);
            string sub = !has ? ("Armeiros, nv " + 10) : (hover ? (on ? "clique: guardar" : "clique: equipar") : (on ? "equipado" : "guardado"));
            Gui.TextFit(new Rect(sr.xMax + 6f, sr.y + 15f, TravSpawnMin, FarCell), sub, PTile, on ? GliderTeal : Gui.GlassHint, TextAnchor.UpperLeft, 0);
            if (has && hover && e.type == EventType.MouseDown && e.button == 0)
            {
                // Consumes the click so other IMGUI controls under the cursor don't handle the
                // same mouse-down.
                e.Use();
                Save.gliderOff = !Save.gliderOff;
                // Storing the glider in mid-flight closes it at once, because UpdateGlider would
                // not close it on its own for being unequipped.
                if (Save.gliderOff && player != null && player.gliding) CloseGlider(true);
                Sfx.Play(Save.gliderOff ? Snd.Unequip : Snd.Equip, 0.5f, Save.gliderOff ? 0.9f : 1.3f, 0f);
                WorldSave.Save();
            }
        }

        // One glider row for the Armeiros shop page.
        private void DrawGliderShopRow(Rect row, Color col)
        {
            Event e = Event.current;
            bool hover = row.Contains(e.mousePosition);
            Gui.RoundRect(row, new Color(GliderTeal.r, GliderTeal.g, GliderTeal.b, hover ? 0.14f : 0.07f), 10f);
            Gui.RoundFrame(row, new Color(GliderTeal.r, GliderTeal.g, GliderTeal.b, NarrIn), 1.2f, 10f);
            Rect ic = new Rect(row.x + 8f, row.y + 4f, row.height - 8f, row.height - 8f);
            Gui.RoundRect(ic, new Color(0.08f, 0.09f, 0.13f, 0.92f), 8f);
            GliderIcon.Draw(new Rect(ic.x + 5f, ic.y + 5f, ic.width - 10f, ic.height - 10f), 1f);
            float tx = row.x + row.height + 12f;
            Gui.TextFit(new Rect(tx, row.y + 6f, row.width - 520f, 28f), "Planador de lona", PEmber, GliderTeal, TextAnchor.UpperLeft, 0);
            Gui.TextFit(new Rect(tx, row.y + GlHalf, row.width - 520f, 22f), "Equipamento de viagem  •  no ar, U abre e você desce planando  •  a partir do nível " + 10, PHay, new Color(1f, 1f, 1f, 0.55f), TextAnchor.UpperLeft, 0);
            // Shown reasons, first match wins: already owned, level below 10, gold below
            // GliderPrice, else null, which enables buying. Example: level 12 with gold under
            // GliderPrice gives "Ygras insuficientes".
            string reason = Save.glider ? "você já tem" : (Save.level < 10 ? "nível " + 10 : (Save.gold < GliderPrice ? "Ygras insuficientes" : null));
            Gui.Gold(new Rect(row.xMax - 400f, row.y + 10f, 200f, 28f), GliderPrice, PEmber, TextAnchor.UpperRight);
            if (reason != null) Gui.TextFit(new Rect(row.xMax - 400f, row.y + LairRSafe, 200f, GalHoldZ1), reason, 12, Save.glider ? GliderTeal : new Color(1f, 0.55f, 0.5f, RiftClose), TextAnchor.UpperRight, 0);
            // Drawn every frame, but it only acts when reason is null. Otherwise it is tinted with
            // Gui.PanelLight as a disabled button.
            if (Gui.Button(new Rect(row.xMax - TreeGuideArtS, row.y + 10f, 170f, CorruptCrossL), Save.glider ? "Comprado" : "Comprar", reason == null ? Color.Lerp(col, Color.black, NarrIn) : Gui.PanelLight, PCrystal, false))
            {
                if (reason == null)
                {
                    // Gold is taken before GiveGlider runs, so its WorldSave.Save call happens
                    // after the deduction.
                    Save.gold -= GliderPrice;
                    Sfx.Play(Snd.Coin, 0.8f, 1f, 0f);
                    GiveGlider("Você comprou o planador. Ele fica no inventário, ao lado das ferramentas (clique para equipar ou guardar).");
                }
            }
        }

        // Oferta do planador num diálogo de loja: abre a ficha com preço, nível e compra.
        private void AddGliderOffer(Dialog d, Action back)
        {
            // Owners get no menu entry at all. The level and gold checks run later, when the entry
            // is clicked.
            if (Save.glider) return;
            d.Add("Planador de lona (" + GliderPrice.ToString("N0") + " Ygras)", () =>
            {
                Dialog offer = new Dialog { title = "Planador de lona", color = GliderTeal };
                offer.text = "Uma asa-delta de lona e madeira de carvalho, leve o bastante para carregar nas costas.\n\nNo ar, aperte U para abrir e descer devagar, indo longe. É o jeito de voar antes de ter as asas.\n\nPreço: "
                    + GliderPrice.ToString("N0") + " Ygras  •  a partir do nível " + 10 + ".";
                // Only one action option is added: a back option when the level is too low,
                // another when gold is short, otherwise the purchase. "Voltar" is always added
                // last.
                if (Save.level < 10)
                    offer.Add("Volte no nível " + 10, () => back());
                else if (Save.gold < GliderPrice)
                    offer.Add("Ygras insuficientes", () => back());
                else
                    offer.Add("Comprar", () =>
                    {
                        Save.gold -= GliderPrice;
                        // Clears the open dialog before GiveGlider shows its banner and chat, so
                        // the purchase ends with no menu left on screen.
                        dialog = null;
                        Sfx.Play(Snd.Coin, 0.8f, 1f, 0f);
                        GiveGlider("Você comprou o planador.");
                    }).F();
                offer.Add("Voltar", () => back());
                // Swaps the shop dialog for the offer sheet. Each back option calls the caller's
                // back action to return.
                dialog = offer;
            });
        }

        // ---- GM tools: announcements, access keys, online list, guild levels ----
        private void SendGmAnnounce(string text)
        {
            // A null argument becomes empty, and spaces are trimmed before the empty-text check.
            text = (text ?? "").Trim();
            if (!WorldNet.IsGM) { AddChat("Sistema", "Só contas de GM podem usar /gm.", Gui.Electric); return; }
            if (text.Length == 0) { AddChat("Sistema", "Use: /gm mensagem para todos", Gui.Electric); return; }
            // Announcements are cut to 160 characters before they are sent or shown.
            if (text.Length > 160) text = text.Substring(0, 160);
            if (WorldNet.Online && WorldNet.I != null)
            {
                string msg = text;
                // Online, the text goes to the server as social message 44 and is not shown here.
                // It appears when OnGmAnnounce handles the server's broadcast.
                WorldNet.I.SendSocial(44, w => w.Write(msg));
                return;
            }
            // Offline the announcement is shown only locally, under the character name or "GM".
            ShowGmAnnounce(Save.charName ?? "GM", text, WorldNet.IsAdmin);
        }

        private void RequestGmKeys(string arg)
        {
            if (!WorldNet.IsGM || !WorldNet.Online)
            {
                AddChat("Sistema", "Só contas de GM online podem gerar chaves.", Gui.Electric);
                return;
            }
            int n = 1;
            // An empty argument keeps n = 1. A non-number prints the usage hint and sends nothing.
            if (!string.IsNullOrEmpty(arg) && !int.TryParse(arg.Trim(), out n))
            {
                AddChat("Sistema", "Use: /chaves 10", Gui.Electric);
                return;
            }
            // Example: "/chaves 80" asks for 50 keys, and "/chaves 0" asks for 1.
            n = Mathf.Clamp(n, 1, 50);
            WorldNet.I.SendSocial(LegendLevel, w => w.Write(n));
        }

        private void RequestGmOnline(bool toChat)
        {
            // Outside GM accounts this only works in the Unity editor, and then it does nothing
            // quietly.
            if (!WorldNet.IsGM && !Application.isEditor) return;
            if (!WorldNet.Online || WorldNet.I == null)
            {
                // -1 marks the online count as unknown while disconnected.
                gmOnline = -1;
                if (toChat) AddChat("Sistema", "Precisa estar conectado ao servidor para ver quem está online.", Gui.Electric);
                return;
            }
            gmOnlineAsked = Time.unscaledTime;
            // ORed in, so a later silent poll doesn't cancel a chat request that is still waiting.
            // OnGmOnline clears the flag after printing.
            gmOnlineToChat |= toChat;
            WorldNet.I.SendSocial(61);
        }

        /// <summary>
        /// Reads the reply in this order: online count, limit, entry count, then for each entry its
        /// name, account, realm and GM flag.
        /// </summary>
        private void OnGmOnline(BinaryReader r)
        {
            gmOnline = r.ReadInt32();
            gmOnlineMax = r.ReadInt32();
            int count = r.ReadInt32();
            gmOnlineList.Clear();
            for (int i = 0; i < count; i++)
            {
                string charName = r.ReadString();
                string account = r.ReadString();
                int realm = r.ReadInt32();
                bool gm = r.ReadBoolean();
                // Uses the account when the character name is empty, and a negative realm shows as
                // "entrando". Example: "Ana [GM]  (" + RealmName(2) + ")".
                gmOnlineList.Add((string.IsNullOrEmpty(charName) ? account : charName) + (gm ? " [GM]" : "") + "  (" + (realm < 0 ? "entrando" : RealmName(realm)) + ")");
            }
            gmOnlineAt = Time.unscaledTime;
            if (!gmOnlineToChat) return;
            gmOnlineToChat = false;
            AddChat("Sistema", gmOnline + " jogador(es) online agora  •  limite " + gmOnlineMax, GmGold);
            StringBuilder sb = new StringBuilder();
            // At most IceRaidLevel names go into one chat line, and the rest are summed up as "… e
            // mais N".
            for (int i = 0; i < gmOnlineList.Count && i < IceRaidLevel; i++)
            {
                if (sb.Length > 0) sb.Append(",  ");
                sb.Append(gmOnlineList[i]);
            }
            if (gmOnlineList.Count > IceRaidLevel) sb.Append("  … e mais " + (gmOnlineList.Count - IceRaidLevel));
            if (sb.Length > 0) AddChat("Online", sb.ToString(), GmGold);
        }

        private void DebugGuildLevels(int levels)
        {
            if (myGuild == null) { Toast("Guilda", "você não está em uma guilda", Color.magenta); return; }
            // Online, the server is asked for the levels as social message 62. The local guild is
            // not changed here.
            if (WorldNet.Online && WorldNet.I != null)
            {
                int n = levels;
                WorldNet.I.SendSocial(62, w => w.Write(n));
                Toast("Guilda", "+" + levels + " nível(is) pedido(s) ao servidor", Color.magenta);
                return;
            }
            int before = myGuild.ext.level;
            // Offline, each step adds exactly the xp still needed for the next level. Example:
            // level 3 with xp 40 and XpToNext(3) = 100 adds 60. It stops after levels steps or at
            // level 50.
            for (int i = 0; i < levels && myGuild.ext.level < 50; i++)
                myGuild.ext.AddXp(GuildProgress.XpToNext(myGuild.ext.level) - myGuild.ext.xp);
            // The level-up effect plays once, with the final level, however many levels were
            // gained.
            if (myGuild.ext.level > before) GuildLevelUpFx(myGuild.ext.level);
            Toast("Guilda", "nível " + myGuild.ext.level, Color.magenta);
        }

        private void OnGmKeys(BinaryReader r)
        {
            int count = r.ReadInt32();
            // A negative count is a different reply: it unlocks founder access. The string that
            // follows is read only to consume it.
            if (count < 0)
            {
                r.ReadString();
                WorldNet.AccessKind = "founder";
                AddChat("Sistema", "Acesso de Fundador liberado na sua conta. Obrigado!", GmGold);
                return;
            }
            StringBuilder keys = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                string key = r.ReadString();
                keys.AppendLine(key);
                AddChat("Chave", key, GmGold);
            }
            // After the keys comes the server's total of unused keys, and it is read only after
            // all count key strings.
            int unused = r.ReadInt32();
            // All keys are copied to the clipboard one per line, with the trailing newline
            // trimmed.
            GUIUtility.systemCopyBuffer = keys.ToString().TrimEnd();
            AddChat("Sistema", count + " chave(s) gerada(s) e copiadas para a área de transferência  •  " + unused + " chave(s) sem uso no total", GmGold);
        }

        private void OnGmAnnounce(BinaryReader r)
        {
            string name = r.ReadString();
            string text = r.ReadString();
            // The admin flag is read only if bytes remain, so a payload without it is shown as a
            // plain GM announcement.
            bool adm = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
            ShowGmAnnounce(name, text, adm);
        }

        private void ShowGmAnnounce(string name, string text, bool adm = false)
        {
            gmAnnName = name;
            gmAnnText = text;
            // DrawGmAnnounce measures its 9-second display from this time.
            gmAnnAt = Time.unscaledTime;
            gmAnnAdm = adm;
            // The "GM] [" prefix joined to the name forms the bracketed chat label.
            AddChat("GM] [" + name, text, GmGold);
            // Marks the last entry in chat, the one just added, as an admin message.
            if (adm) chat[chat.Count - 1].adm = true;
            Sfx.Play(Snd.Gong, 0.55f, 1.25f, 0f);
        }

        private void DrawGmAnnounce()
        {
            float age = Time.unscaledTime - gmAnnAt;
            if (age > 9f || string.IsNullOrEmpty(gmAnnText)) return;
            // Fades in over 0.35 s and out over the last 0.8 s. Example: at age 0.175 alpha is 0.5
            // and drop is -12, so the box slides down 12 px as it fades in.
            float alpha = Mathf.Clamp01(age / 0.35f) * Mathf.Clamp01((9f - age) / 0.8f);
            float drop = (1f - Mathf.Clamp01(age / 0.35f)) * -24f;
            bool suspended = Loc.Suspend;
            // Loc.Suspend is on while the box is drawn and is set back to its earlier value at the
            // end, so the setting doesn't leak into other UI.
            Loc.Suspend = true;
            // The box is as wide as the text plus 60 px, held between LumberRegrow and 1100.
            float w = Mathf.Clamp(Titles.Width(gmAnnText, 20) + 60f, LumberRegrow, 1100f);
            float top = (gen != null && gen.realm == 1 ? OpMantoZ : 120f) + drop;
            Rect box = new Rect(Gui.W / 2f - w / 2f, top, w, 86f);
            Color gold = new Color(GmGold.r, GmGold.g, GmGold.b, alpha);
            // pulse swings NarrOut either side of RollTime, four radians per second, and beats the
            // glow and tag frames.
            float pulse = RollTime + NarrOut * Mathf.Sin(Time.unscaledTime * 4f);
            Gui.RoundRect(new Rect(box.x - 4f, box.y - 4f, box.width + 8f, box.height + 8f), new Color(1f, 0.8f, 0.2f, 0.18f * alpha * pulse), AltarTopR);
            Gui.RoundRect(new Rect(box.x, box.y + 4f, box.width, box.height), new Color(0f, 0f, 0f, 0.35f * alpha), FarCell);
            Gui.RoundRect(box, new Color(0.09f, 0.07f, 0.03f, 0.9f * alpha), FarCell);
            Gui.RoundFrame(box, gold, 2f, FarCell);
            Gui.RoundFrame(new Rect(box.x + 4f, box.y + 4f, box.width - 8f, box.height - 8f), new Color(1f, 0.9f, 0.5f, AltarStepRise * alpha), 1f, 13f);
            float nameW = Titles.Width(gmAnnName ?? "", PCrystal);
            // Centers the tag row: the optional 62 px ADM slot, the GM tag, an 8 px gap and the
            // name width, halved from the box center.
            float x = box.center.x - ((gmAnnAdm ? 62f : 0f) + CorruptCrossL + 8f + nameW) / 2f;
            if (gmAnnAdm)
            {
                Rect admTag = new Rect(x, box.y + 10f, 56f, SvmFogCell);
                Color purple = new Color(AdmPurple.r, AdmPurple.g, AdmPurple.b, alpha);
                Gui.RoundRect(admTag, new Color(0.08f, 0.03f, 0.12f, 0.95f * alpha), 6f);
                Gui.RoundFrame(admTag, new Color(purple.r, purple.g, purple.b, alpha * pulse), 1.5f, 6f);
                Gui.Text(admTag, "ADM", 15, purple, TextAnchor.MiddleCenter, 2);
                x += 62f;
            }
            Rect gmTag = new Rect(x, box.y + 10f, CorruptCrossL, SvmFogCell);
            Gui.RoundRect(gmTag, new Color(0.15f, 0.11f, 0.02f, 0.95f * alpha), 6f);
            Gui.RoundFrame(gmTag, new Color(gold.r, gold.g, gold.b, alpha * pulse), 1.5f, 6f);
            Gui.Text(gmTag, "GM", 15, gold, TextAnchor.MiddleCenter, 2);
            Gui.Text(new Rect(gmTag.xMax + 8f, box.y + 8f, nameW + GalHoldZ1, 28f), gmAnnName ?? "", PCrystal, new Color(1f, 0.96f, RiftClose, alpha), TextAnchor.MiddleLeft, 2);
            Titles.VoxelText(new Rect(box.x + GalHoldZ1, box.y + CorruptDonutOuter, box.width - CorruptDonutOuter, LairRSafe), gmAnnText, 20, GmGold, alpha, 1, TextAnchor.MiddleCenter, false);
            Loc.Suspend = suspended;
        }

        // ---- game guide ----
        private void OpenGuide()
        {
            // Closing the menu and resetting the scroll makes the guide open at the top of the
            // current topic.
            showGuide = true;
            menuOpen = false;
            guideScroll = Vector2.zero;
        }

        private void DrawGuide()
        {
            Rect panel = new Rect(Gui.W / 2f - 620f, Gui.H / 2f - 400f, 1240f, 800f);
            Gui.GlassPanel(panel, GalHoldZ1);
            Gui.RoundRect(new Rect(panel.x + GalHoldZ1, panel.y, panel.width - CorruptDonutOuter, 4f), Gui.Accent, 2f);
            Gui.Text(new Rect(panel.x + 30f, panel.y + AltarTopR, ReviveWait, CorruptDonutOuter), "GUIA DO JOGO", ExploreCell, Gui.Accent, TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(panel.x + 30f, panel.y + CathGarden, 700f, SvmFogCell), "Tudo o que dá para fazer em Draziland", 15, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 1);
            if (Gui.GlassClose(new Rect(panel.xMax - CathGarden, panel.y + FarCell, CorruptDonutOuter, CorruptDonutOuter))) { showGuide = false; return; }
            // Topics list (left)
            Rect listPanel = new Rect(panel.x + GalHoldZ1, panel.y + RnSpacing, 340f, panel.height - 116f);
            // The list's content height is Guide.Length rows of ItemSwing each, so every topic can
            // be scrolled into view.
            guideListScroll = GUI.BeginScrollView(listPanel, guideListScroll, new Rect(0f, 0f, listPanel.width - AltarTopR, Guide.Length * ItemSwing));
            for (int i = 0; i < Guide.Length; i++)
            {
                Rect row = new Rect(0f, i * ItemSwing, listPanel.width - 22f, CorruptDonutOuter);
                bool sel = guideTopic == i; bool hov = row.Contains(Event.current.mousePosition);
                Gui.RoundRect(row, new Color(1f, 1f, 1f, sel ? 0.18f : hov ? 0.09f : 0.04f), 10f);
                if (sel) Gui.RoundFrame(row, Gui.Accent, 2f, 10f);
                MapIcons.Glyph(new Rect(row.x + 10f, row.y + 10f, GalHoldZ1, GalHoldZ1), Guide[i].icon, sel ? Gui.Accent : new Color(1f, 1f, 1f, 0.75f));
                Gui.TextFit(new Rect(row.x + CorruptDonutOuter, row.y, row.width - 46f, row.height), Guide[i].title, 16, sel ? Color.white : new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleLeft, 1);
                // Clicking a new topic resets the body scroll. Clicking the selected one does
                // nothing and plays no sound.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none) && guideTopic != i) { guideTopic = i; guideScroll = Vector2.zero; Sfx.Play(Snd.Click, 0.35f, 1.2f, 0f); }
            }
            GUI.EndScrollView();
            // Topic body (right)
            GuideTopic topic = Guide[Mathf.Clamp(guideTopic, 0, Guide.Length - 1)];
            Rect body = new Rect(listPanel.xMax + GalHoldZ1, panel.y + RnSpacing, panel.xMax - listPanel.xMax - CorruptCrossL, panel.height - 116f);
            Gui.GlassInset(body, FarCell);
            Rect viewR = new Rect(body.x + SvmFogCell, body.y + GalHoldZ1, body.width - CorruptDonutOuter, body.height - GlHalf);
            // The content height comes from guideHeight, measured on the previous draw. On the
            // first frame of a topic it falls back to the view height.
            guideScroll = GUI.BeginScrollView(viewR, guideScroll, new Rect(0f, 0f, viewR.width - AltarTopR, Mathf.Max(viewR.height, guideHeight)));
            float y = 0f; float tw = viewR.width - SvmFogCell;
            MapIcons.Glyph(new Rect(0f, y + 4f, TrSpeed, TrSpeed), topic.icon, Gui.Accent);
            Gui.Text(new Rect(48f, y, tw - 48f, 42f), topic.title, 28, Color.white, TextAnchor.MiddleLeft, 2);
            y += 56f;
            foreach (string line in topic.text)
            {
                Gui.RoundRect(new Rect(0f, y + 9f, 6f, 6f), Gui.Accent, 3f);
                float h = Gui.Para(new Rect(AltarTopR, y, tw - AltarTopR, 2000f), line, PEmber, new Color(1f, 1f, 1f, 0.9f));
                // Each bullet takes at least 28 px, plus FarCell of spacing.
                y += Mathf.Max(28f, h) + FarCell;
            }
            // Only the topic with exactly this title offers the prologue button.
            if (topic.title == "A história de Draziland" && Gui.Button(new Rect(AltarTopR, y, FallFxR, 46f), "Ver o prólogo", Gui.PanelLight, PEmber, false))
            { showGuide = false; OpenPrologue(); }
            y += 56f;
            guideHeight = y + 10f;
            GUI.EndScrollView();
        }

        // =============================================================
        // Social life: party, presence status, emblems and support relays.
        // =============================================================

        private bool InParty { get { return partyIds.Count > 0; } }

        /// <summary>Party ids that aren't us.</summary>
        public List<uint> PartyOthers()
        {
            // Returns an empty list when there is no network instance, because our own id can't be
            // known then.
            List<uint> o = new List<uint>();
            if (WorldNet.I == null) return o;
            foreach (uint id in partyIds)
                if (id != WorldNet.I.MyId) o.Add(id);
            return o;
        }

        // ---- presence status ----
        private void SyncStatus()
        {
            if (!WorldNet.Online || Save == null) return;
            // Checks at most once every 1.5 s of unscaled time.
            statusSyncT -= Time.unscaledDeltaTime;
            if (statusSyncT > 0f) return;
            statusSyncT = 1.5f;
            string st = Save.status ?? "";
            // Sends again when the text changes or when our network id changes, so a new id gets
            // the current status too.
            if (st == sentStatus && sentStatusId == WorldNet.I.MyId) return;
            sentStatus = st;
            sentStatusId = WorldNet.I.MyId;
            WorldNet.I.SendSocial(ItemBunting, w => w.Write(st));
        }

        // Anyone's status line: our own is live, everyone else's comes from the server.
        private string StatusOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            if (Save != null && name == Save.charName) return Save.status ?? "";
            // Server statuses are keyed by lowercase name, while our own name is compared exactly
            // against Save.charName.
            string s; return onlineStatus.TryGetValue(name.ToLowerInvariant(), out s) ? s : "";
        }

        /// <summary>
        /// Unpacks 0xRRGGBB into a Color. Example: 0xFF8000 gives (1, 0.502, 0).
        /// </summary>
        public static Color RGB(int c) { return new Color(((c >> 16) & 255) / 255f, ((c >> 8) & 255) / 255f, (c & 255) / 255f); }
        private static int ToRGB(Color c)
        { return Mathf.RoundToInt(c.r * 255f) << 16 | Mathf.RoundToInt(c.g * 255f) << 8 | Mathf.RoundToInt(c.b * 255f); }

        public static void DrawEmblem(Rect r, int emblem, Color a, Color b)
        {
            Gui.Rect(r, b);
            // Out-of-range emblem ids are clamped to the first or last key instead of failing.
            Texture2D img = SkillIcons.Get(EmblemKeys[Mathf.Clamp(emblem, 0, EmblemKeys.Length - 1)], a);
            if (img != null) GUI.DrawTexture(new Rect(r.x + r.width * 0.08f, r.y + r.height * 0.08f, r.width * 0.84f, r.height * 0.84f), img, ScaleMode.ScaleToFit, true);
            // The frame is 1/22 of the width, at least 1 px. Example: a 44 px emblem gets a 2 px
            // frame.
            Gui.Frame(r, a, Mathf.Max(1f, r.width / 22f));
        }

        private void UpdateSocialLife()
        {
            UpdateGuildLevel();
            // Hooked only while empty, so a handler that is already set is not replaced.
            if (Weapon.RemoteSupport == null) Weapon.RemoteSupport = SendSupport;
            // O, o painel principal de vida social
            if (InputUtil.KeyDown(AVKey.O) && !chatOpen && dialog == null && !menuOpen && !typingSocial && !CartTyping && !TalkTyping)
            {
                showSocial = !showSocial;
                // Opening the social panel closes the other panels and asks for a fresh who list
                // at once.
                if (showSocial) { showInv = showTree = showMap = showCompanions = showChar = showCart = showShopView = false; RequestWho(); }
            }
            // Ins, sentar no chão.
            if (InputUtil.KeyDown(AVKey.Insert) && !InputLocked) ToggleSitGround();
            if (!WorldNet.Online) return;
            whoTimer -= Time.unscaledDeltaTime;
            // The who list is polled every 4 s while the panel is open and every GalHoldZ1 seconds
            // otherwise.
            if (whoTimer <= 0f) { whoTimer = showSocial ? 4f : GalHoldZ1; RequestWho(); }
            SyncStatus();
            // drop departed party ids
            if (InParty)
                for (int i = partyIds.Count - 1; i >= 0; i--)
                    if (partyIds[i] != WorldNet.I.MyId && !WorldNet.I.remotes.ContainsKey(partyIds[i]))
                    {
                        AddChat("Grupo", NameIn(partyIds[i]) + " saiu do jogo.", PartyCol);
                        bool was = partyIds[i] == partyLeader;
                        partyNames.Remove(partyIds[i]); partyIds.RemoveAt(i);
                        // When the leader leaves, the first remaining member becomes leader.
                        if (was && partyIds.Count > 0) partyLeader = partyIds[0];
                        // A party left with one member or none is dissolved, and the loop stops
                        // because the lists were cleared.
                        if (partyIds.Count <= 1) { ClearParty(); break; }
                    }
        }

        /// <summary>
        /// A nonzero keyboardControl means an IMGUI field has focus, so the O key isn't read as a
        /// toggle while typing.
        /// </summary>
        private bool typingSocial { get { return showSocial && GUIUtility.keyboardControl != 0; } }

        private void RequestWho() { if (WorldNet.Online) WorldNet.I.SendSocial(1); }

        private string NameIn(uint id) { string n; return partyNames.TryGetValue(id, out n) ? n : RemoteName(id); }

        /// <summary>
        /// Leader 0 means no leader, alongside the empty id and name lists.
        /// </summary>
        private void ClearParty() { partyIds.Clear(); partyNames.Clear(); partyLeader = 0; }

        /// <summary>Relays a support effect to the client that owns the target fighter.</summary>
        private void SendSupport(Fighter f, int stat, float value, float secs)
        {
            // netId 0 means there is no remote owner to relay to, so nothing is sent.
            if (!WorldNet.Online || f == null || f.netId == 0) return;
            // Payload under code ItemScarecrow: stat as a short, then value and secs as floats,
            // sent only to the client that owns f.netId.
            WorldNet.I.SendRelay(f.netId, Pack(ItemScarecrow, w => { w.Write((short)stat); w.Write(value); w.Write(secs); }));
        }
    }
}
