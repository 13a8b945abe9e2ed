/*
 * Draws the social window with Unity's immediate-mode GUI: a side column of seven tabs, a header
 * for the chosen tab, and a content area that DrawSocialPanel hands to one tab drawer chosen by
 * socialTab. The code reads shared state on every pass: the remote player list in WorldNet.I, the
 * saved friends and family, partyIds and partyLeader, onlineWho, myGuild, and the guild form
 * fields gName, gTag, gColA, gColB, gEmblem and gEmblemData. Buttons act at once. They send social
 * messages through WorldNet.I, edit and save Save, or close the panel and open chat with a
 * ready-made command through OpenChatWith. Every method here uses GUI, GUIUtility or
 * Event.current, so it must run inside an OnGUI pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ==================== SOCIAL ====================

        private void DrawSocialPanel()
        {
            // The panel's left edge is ReviveWait left of the screen's middle (Gui.W / 2). Its
            // width is AuriNearDist and its height is a fixed 880.
            Rect p = new Rect(Gui.W / 2f - ReviveWait, EgAnimR, AuriNearDist, 880f);
            Gui.GlassPanel(p, 22f);
            // The side column takes the panel's left 250 units at full height. ty walks down the
            // column and starts 28 below its top.
            Rect side = new Rect(p.x, p.y, 250f, p.height);
            Gui.GlassSide(side, 22f);
            float ty = side.y + 28f;
            // The guild title line appears only when a guild name is saved. It adds 32 to ty, so
            // every tab below it starts 32 lower.
            if (!string.IsNullOrEmpty(Save.guildName))
            {
                Gui.TextFit(new Rect(side.x + SvmFogCell, ty, side.width - CorruptCrossL, GalHoldZ1), $"[{Save.guildTag}] {Save.guildName}", PHay,
                    new Color(1f, 1f, 1f, RiftClose), TextAnchor.UpperLeft);
                ty += 32f;
            }
            // onlineTotal counts every entry in remotes as it stands. onlineFriends skips null
            // values and matches each remote's name against Save.friends. Both stay 0 when
            // WorldNet.I is null.
            int onlineTotal = WorldNet.I != null ? WorldNet.I.remotes.Count : 0;
            int onlineFriends = 0;
            if (WorldNet.I != null && Save.friends != null)
                foreach (var kv in WorldNet.I.remotes)
                    if (kv.Value != null && Save.friends.Contains(kv.Value.name)) onlineFriends++;
            // tabs, icons, counters and tabExplain are parallel by index, and socialTab values 0
            // to 6 follow this order. Adding or reordering a tab means changing all four arrays
            // and the dispatch at the end of DrawSocialPanel.
            string[] tabs = new[] { "Grupo", "Amigos", "Guilda", "Online", "Família", "Conversa", "Comunidades" };
            string[] icons = new[] { "party", "heart", "guild", "eye", "heart", "chat", "book" };
            // An empty counter shows nothing. For example, a party of 3 shows "3/5", and two saved
            // family entries show "3", which is one more than the list's count.
            string[] counters = new string[]
            {
                InParty ? partyIds.Count + "/5" : "",
                onlineFriends > 0 ? onlineFriends + " on" : "",
                myGuild != null ? myGuild.members.Count.ToString() : "",
                onlineTotal.ToString(),
                Save.family.Count > 0 ? (Save.family.Count + 1).ToString() : "",
                InTalk ? "●" : "",
                ""
            };
            // Tabs are 50 high and spaced 58 apart, so tab 3 sits at ty + 174. Clicking a tab
            // selects it and drops keyboard focus, so no text field keeps receiving keys. Clicking
            // tab 3 (Online) also calls RequestWho, on every click.
            for (int i = 0; i < tabs.Length; i++)
            {
                if (Gui.GlassTab(new Rect(side.x + TunnelCeil, ty + i * 58f, side.width - 28f, 50f), tabs[i], icons[i], counters[i], socialTab == i))
                {
                    socialTab = i;
                    GUIUtility.keyboardControl = 0;
                    if (i == 3) RequestWho();
                }
            }
            // The status editor is pinned 104 above the bottom of the side column. It receives the
            // mouse position of the current event.
            DrawStatusEditor(new Rect(side.x + TunnelCeil, side.yMax - 104f, side.width - 28f, CorruptCrossL), Event.current.mousePosition);
            Gui.TextFit(new Rect(side.x + SvmFogCell, side.yMax - CorruptDonutOuter, side.width - CorruptCrossL, GalHoldZ1), "O fecha  •  /w nome  •  /p grupo",
                12, Gui.GlassHint, TextAnchor.UpperLeft);
            // head is the right-hand region. It starts 30 to the right of the side column and is
            // 60 narrower than the space left beside it.
            Rect head = new Rect(side.xMax + 30f, p.y + SvmFogCell, p.width - side.width - 60f, p.height - 48f);
            string[] tabExplain = new[]
            {
                "Jogue junto: XP dividido, curas e buffs para todos",
                "Quem você adicionou e quem está online",
                "Sua guilda, membros e cargos",
                "Jogadores conectados agora",
                "Casamento e família: constroem juntos nos terrenos",
                "Converse com quem está por perto na cidade",
                "Fóruns e chats abertos a todos: crie, entre, poste e converse"
            };
            // The clamp only protects the header lookup. The dispatch below does not clamp, so any
            // socialTab outside 0, 1, 2, 4, 5 and 6 ends in the final else and draws the Online
            // tab.
            int st0 = Mathf.Clamp(socialTab, 0, tabs.Length - 1);
            Gui.GlassHeader(head, tabs[st0].ToUpperInvariant(), tabExplain[st0]);
            // Closing hides the panel, clears focus and returns at once, so no tab content is
            // drawn on this pass.
            if (Gui.GlassClose(new Rect(p.xMax - 66f, p.y + 26f, GlHalf, GlHalf)))
            {
                showSocial = false; GUIUtility.keyboardControl = 0; return;
            }
            // The offline notice appears only on tabs 0, 1 and 3 (Grupo, Amigos, Online).
            if (!WorldNet.Online && socialTab != 2 && socialTab != 4 && socialTab != 5 && socialTab != 6)
                Gui.TextFit(new Rect(head.x, head.y + 66f, head.width, SvmFogCell),
                    "Jogando sem servidor: grupo e amigos funcionam quando você entra no servidor.", 15,
                    new Color(1f, 0.78f, RollTime), TextAnchor.UpperLeft, 1);
            // The content area starts RnSpacing below the header's top and loses the same amount
            // of height.
            Rect c = new Rect(head.x, head.y + RnSpacing, head.width, head.height - RnSpacing);
            if (socialTab == 0) DrawPartyTab(c);
            else if (socialTab == 1) DrawFriendsTab(c);
            else if (socialTab == 2) DrawGuildTab(c);
            else if (socialTab == 4) DrawFamilyTab(c);
            else if (socialTab == 5) DrawTalkTab(c);
            else if (socialTab == 6) DrawCommunityTab(c);
            else DrawOnlineTab(c);
        }

        /// <summary>
        /// Lists connected remote players by level, highest first, inside a scroll view whose
        /// position is kept in onlineScroll. Each row shows a level badge, a name with friend and
        /// party marks, the weapon name, the guild, a distance when both fighters exist, and
        /// buttons to inspect or whisper.
        /// </summary>
        private void DrawOnlineTab(Rect b)
        {
            // With no network instance, the tab returns before drawing, so only the header shows.
            if (WorldNet.I == null) return;
            // Null remotes are skipped and the rest are sorted by descending level. For example,
            // levels 4, 12, 7 become 12, 7, 4.
            var list = new List<WorldNet.Remote>();
            foreach (var kv in WorldNet.I.remotes) if (kv.Value != null) list.Add(kv.Value);
            list.Sort((x, y) => y.level.CompareTo(x.level));
            float rh = 60f;
            // The content height is at least the view height and grows by 60 per row. With 20
            // players it is max(b.height, 1200).
            Rect content = new Rect(0f, 0f, b.width - GalHoldZ1, Mathf.Max(b.height, list.Count * rh));
            // BeginScrollView must pair with EndScrollView at the end of this method. Row
            // rectangles are in content coordinates, starting at 0, not in panel coordinates.
            onlineScroll = GUI.BeginScrollView(b, onlineScroll, content);
            Event e = Event.current;
            for (int i = 0; i < list.Count; i++)
            {
                var rm = list[i];
                Rect row = new Rect(0f, i * rh, content.width, rh - 8f);
                // Event.current.mousePosition is read inside the scroll view, where GUI
                // coordinates match the content's coordinates, so the hover test lines up with
                // row.
                bool h = row.Contains(e.mousePosition);
                Gui.GlassRow(row, h, false, 12f);
                Rect lv = new Rect(row.x + 12f, row.y + 8f, GlHalf, GlHalf);
                Gui.LevelBadge(lv, rm.level);
                bool isFriend = Save.friends != null && Save.friends.Contains(rm.name);
                // Friends get a heart prefix and a pink tint. Party members, found by id through
                // IsPartyMember, get a diamond suffix.
                Gui.TextFit(new Rect(lv.xMax + TunnelCeil, row.y + 6f, row.width - 360f, SvmFogCell),
                    (isFriend ? "♥ " : "") + rm.name + (IsPartyMember(rm.id) ? "  ◆" : ""), PEmber,
                    isFriend ? new Color(1f, 0.82f, 0.9f) : Color.white, TextAnchor.UpperLeft);
                // The weapon index is clamped to 0 to 41 before indexing. A negative value shows
                // entry 0, and anything above 41 shows entry 41.
                string wn = WeaponRegistry.Names[Mathf.Clamp(rm.weapon, 0, 41)];
                string line = "Nv " + rm.level + "  •  " + wn;
                if (!string.IsNullOrEmpty(rm.guildName)) line += $"  •  [{rm.guildTag}] {rm.guildName}";
                // The distance needs both the remote's fighter and the local player. It is rounded
                // to whole metres, so 12.6 shows "13 m".
                if (rm.f != null && player != null)
                    line += "  •  " + Mathf.RoundToInt((rm.f.transform.position - player.transform.position).magnitude) + " m";
                Gui.TextFit(new Rect(lv.xMax + TunnelCeil, row.y + 28f, row.width - 360f, GalHoldZ1), line, PHay, Gui.GlassSub, TextAnchor.UpperLeft);
                // Whispering closes the panel first, then opens chat already holding "/w name ".
                if (Gui.Button(new Rect(row.xMax - 280f, row.y + 8f, DomeUp, GlHalf), "Inspecionar", Gui.PanelLight, 14))
                    RequestInspect(rm.id);
                if (Gui.Button(new Rect(row.xMax - 140f, row.y + 8f, DomeUp, GlHalf), "Sussurrar", Gui.PanelLight, 14))
                { showSocial = false; OpenChatWith("/w " + rm.name + " "); }
            }
            // The empty message is drawn inside the scroll view, before it is closed.
            if (list.Count == 0)
                Gui.Text(new Rect(0f, GalHoldZ1, content.width, 30f), "Ninguém por perto agora.", 16,
                    Gui.GlassHint, TextAnchor.MiddleCenter);
            GUI.EndScrollView();
        }

        // ---------- Grupo ----------
        private void DrawPartyTab(Rect b)
        {
            float y = b.y;
            // Outside a party the tab shows only a help paragraph and returns.
            if (!InParty)
            {
                Gui.Para(new Rect(b.x, y, b.width - GalHoldZ1, EgAnimR),
                    "Você não está num grupo. Chegue perto de alguém e aperte F para convidar, use a aba Amigos ou digite <b>/convidar Nome</b> no chat. No grupo: XP dividido, vida dos membros na tela, buffs e curas valem para todos e chat com <b>/p</b>.",
                    PCrystal, new Color(1f, 1f, 1f, 0.82f));
                return;
            }
            // The header always shows the count out of a fixed 5.
            Gui.Text(new Rect(b.x, y, b.width, 30f), "MEMBROS (" + partyIds.Count + "/5)", 20, Color.white, TextAnchor.UpperLeft, 1);
            y += CorruptDonutOuter;
            foreach (var id in partyIds)
            {
                Rect row = new Rect(b.x, y, b.width, 50f);
                // The rows read WorldNet.I.MyId with no null check, so this part relies on
                // WorldNet.I being set whenever InParty is true.
                bool me = id == WorldNet.I.MyId;
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), me, 12f);
                // A star marks partyLeader. The player's own row shows Save.charName with
                // "(você)", and other rows resolve names through NameIn.
                Gui.TextFit(new Rect(row.x + TunnelCeil, row.y + 12f, 490f, 28f), (id == partyLeader ? "★ " : "") + (me ? Save.charName + " (você)" : NameIn(id)),
                    20, Color.white, TextAnchor.UpperLeft, 1);
                // The HP bar is drawn only when a fighter is found. The player's own row uses
                // player, and others use RemoteFighter.
                Fighter f = me ? player : RemoteFighter(id);
                if (f != null) Gui.Bar(new Rect(row.x + 520f, row.y + GalHoldZ1, FallFxR, 10f), f.HpFrac, new Color(0.42f, 0.95f, 0.6f),
                    new Color(1f, 1f, 1f, 0.12f));
                if (!me && Gui.Button(new Rect(row.xMax - EgShowR, row.y + 6f, 140f, LairRSafe), "Sussurrar", Gui.PanelLight, 15))
                { showSocial = false; OpenChatWith("/w " + NameIn(id) + " "); }
                y += 56f;
            }
            y += 10f;
            // Both labels call LeaveParty. The leader sees "Desfazer grupo" and everyone else sees
            // "Sair do grupo".
            if (Gui.Button(new Rect(b.x, y, CorruptNeed, 50f), partyLeader == WorldNet.I.MyId ? "Desfazer grupo" : "Sair do grupo",
                new Color(0.35f, 0.12f, 0.12f, 0.95f), PEmber))
                LeaveParty();
        }

        // ---------- Amigos ----------
        private void DrawFriendsTab(Rect b)
        {
            float y = b.y;
            Gui.Text(new Rect(b.x, y + 8f, 200f, 30f), "Adicionar:", PEmber, Color.white, TextAnchor.UpperLeft, 2);
            friendText = Gui.Field(new Rect(b.x + 120f, y, CpFieldR, CorruptCrossL), friendText, 16, false, "FriendName");
            // After sending, the field is cleared and focus dropped, so the next keystroke does
            // not go into the old text.
            if (Gui.Button(new Rect(b.x + 452f, y, 200f, CorruptCrossL), "Enviar pedido", Gui.PanelLight, 16))
            { SendFriendRequest(friendText); friendText = ""; GUIUtility.keyboardControl = 0; }
            y += 60f;
            // With no friends the tab shows a hint and stops, and the list below is never built.
            if (Save.friends.Count == 0)
            {
                Gui.Para(new Rect(b.x, y, b.width - GalHoldZ1, 60f),
                    "Nenhum amigo ainda. Mande um pedido pelo nome do personagem ou chegue perto de alguém e aperte F.",
                    PCrystal, new Color(1f, 1f, 1f, 0.82f));
                return;
            }
            var list = new List<string>(Save.friends);
            // onlineWho is keyed by lowercase name. oc.CompareTo(oa) puts online names first, so
            // [Ana offline, Bruno online] becomes [Bruno, Ana]. List.Sort is unstable, so order
            // within each group is not fixed.
            list.Sort((a, c) => { bool oa = onlineWho.ContainsKey(a.ToLowerInvariant()), oc = onlineWho.ContainsKey(c.ToLowerInvariant()); return oc.CompareTo(oa); });
            foreach (var nm in list)
            {
                // There is no scroll view here. Drawing stops once less than 56 units remain, and
                // later friends are not shown.
                if (y > b.yMax - 56f) return;
                // gm is the value stored in onlineWho. A value of 1 adds "Valhar" to the online
                // label.
                bool on = onlineWho.TryGetValue(nm.ToLowerInvariant(), out int gm);
                Rect row = new Rect(b.x, y, b.width, 50f);
                Gui.GlassRow(row, row.Contains(Event.current.mousePosition), false, 12f);
                Gui.RoundRect(new Rect(row.x + 12f, row.y + MemR, 12f, 12f), on ? new Color(0.5f, 1f, 0.6f) : new Color(0.6f, 0.6f, 0.65f), 6f);
                // The status text is looked up only for online friends. A non-empty status splits
                // the row into a name line and a status line. Otherwise one line shows the name,
                // dimmed to half alpha when the friend is offline.
                string st = on ? StatusOf(nm) : "";
                if (st.Length > 0)
                {
                    Gui.TextFit(new Rect(row.x + TrSpeed, row.y + 4f, 230f, 26f), nm, PStar, Color.white, TextAnchor.UpperLeft, 1);
                    Gui.TextFit(new Rect(row.x + TrSpeed, row.y + 28f, 230f, AltarTopR), st, PHay, StatusCol, TextAnchor.UpperLeft);
                }
                else
                    Gui.TextFit(new Rect(row.x + TrSpeed, row.y + 12f, 230f, 28f), nm, 20,
                        on ? Color.white : new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(row.x + 270f, row.y + TunnelCeil, row.width - 880f, SvmFogCell),
                    on ? (gm == 1 ? "online  •  Valhar" : "online") : "offline",
                    15, on ? new Color(0.75f, 1f, 0.8f) : Gui.GlassHint, TextAnchor.UpperLeft, 1);
                // Salão, Sussurrar and Convidar appear only for online friends. Remover is shown
                // for everyone.
                if (on && Gui.Button(new Rect(row.xMax - ReviveWait, row.y + 6f, 120f, LairRSafe), "Salão",
                    new Color(0.32f, 0.18f, 0.5f, 0.95f), 15))
                { showSocial = false; CallToGameHall(nm); }
                if (on && Gui.Button(new Rect(row.xMax - 470f, row.y + 6f, EgShowR, LairRSafe), "Sussurrar", Gui.PanelLight, 15))
                { showSocial = false; OpenChatWith("/w " + nm + " "); }
                if (on && Gui.Button(new Rect(row.xMax - 310f, row.y + 6f, EgShowR, LairRSafe), "Convidar", Gui.PanelLight, 15))
                    InviteToPartyByName(nm);
                // Removing edits Save.friends while the loop walks the copied list, so iteration
                // is not disturbed. WorldSave.Save then writes the change at once, with no
                // confirmation.
                if (Gui.Button(new Rect(row.xMax - EgShowR, row.y + 6f, 140f, LairRSafe), "Remover",
                    new Color(NarrOut, 0.12f, 0.12f, 0.95f), 15))
                { Save.friends.Remove(nm); WorldSave.Save(); }
                y += 56f;
            }
        }

        // ---------- Guilda ----------
        private void DrawGuildTab(Rect b)
        {
            float y = b.y;
            // unscaledTime keeps the message's timeout independent of Time.timeScale.
            if (Time.unscaledTime < guildMsgUntil)
                Gui.Text(new Rect(b.x, b.yMax - 30f, b.width, 26f), guildMsg, PCrystal, new Color(1f, 0.65f, 0.55f), TextAnchor.UpperLeft, 1);
            // Without a guild, the tab is a founding form that edits gName, gTag, gColA, gColB,
            // gEmblem and gEmblemData, then returns.
            if (myGuild == null)
            {
                // nearCY holds only in the sky and within 9 units of the fixed point (GalCabinZ,
                // 170, -37).
                bool nearCY = inSky && player != null &&
                    (player.transform.position - new Vector3(GalCabinZ, 170f, -37f)).magnitude < 9f;
                Gui.Text(new Rect(b.x, y, b.width, 30f), "FUNDAR UMA GUILDA", 24, Color.white, TextAnchor.UpperLeft, 2);
                Gui.Para(new Rect(b.x, y + 32f, b.width - GalHoldZ1, SvmFogCell), "Custa " + 1000
                    + " Ygras. Fale com a Valéria, Guardiã das Guildas, em Himmelstor (perto da Torre de Oru).", 16, new Color(1f, 1f, 1f, 0.72f));
                y += 72f;
                Gui.Text(new Rect(b.x, y + 8f, HeroRaidDrop, 30f), "Nome", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                gName = Gui.Field(new Rect(b.x + 120f, y, 380f, CorruptCrossL), gName, 20, false, "GuildName");
                Gui.Text(new Rect(b.x + 530f, y + 8f, HeroRaidDrop, 30f), "Sigla", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                // The tag is passed through ToUpperInvariant on every pass, so stored letters are
                // uppercase, and a null gTag is treated as empty.
                gTag = Gui.Field(new Rect(b.x + ReviveWait, y, 140f, CorruptCrossL), (gTag ?? "").ToUpperInvariant(), 4, false, "GuildTag");
                y += 60f;
                Gui.Text(new Rect(b.x, y + 6f, HeroRaidDrop, 30f), "Cor principal", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                // Each swatch is a coloured rect with an invisible GUI.Button over it. A click
                // stores the palette index in gColA, and a white frame marks the current choice.
                for (int i = 0; i < GuildPalette.Length; i++)
                {
                    Rect s = new Rect(b.x + HeroRaidDrop + i * ItemSwing, y, CorruptDonutOuter, CorruptDonutOuter);
                    Gui.Rect(s, GuildPalette[i]);
                    if (gColA == i) Gui.Frame(new Rect(s.x - 3f, s.y - 3f, s.width + 6f, s.height + 6f), Color.white, 2f);
                    if (GUI.Button(s, GUIContent.none, GUIStyle.none)) gColA = i;
                }
                y += 52f;
                Gui.Text(new Rect(b.x, y + 6f, HeroRaidDrop, 30f), "Cor de fundo", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                // Same picker as above, but it stores the background colour index in gColB.
                for (int i = 0; i < GuildPalette.Length; i++)
                {
                    Rect s = new Rect(b.x + HeroRaidDrop + i * ItemSwing, y, CorruptDonutOuter, CorruptDonutOuter);
                    Gui.Rect(s, GuildPalette[i]);
                    if (gColB == i) Gui.Frame(new Rect(s.x - 3f, s.y - 3f, s.width + 6f, s.height + 6f), Color.white, 2f);
                    if (GUI.Button(s, GUIContent.none, GUIStyle.none)) gColB = i;
                }
                y += 56f;
                Gui.Text(new Rect(b.x, y + TunnelCeil, HeroRaidDrop, 30f), "Emblema", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                // Choosing a preset emblem clears gEmblemData, dropping any drawn badge so the
                // preset is used again.
                for (int i = 0; i < EmblemNames.Length; i++)
                {
                    Rect s = new Rect(b.x + HeroRaidDrop + i * 62, y, 54f, 54f);
                    DrawEmblem(s, i, GuildPalette[gColA], GuildPalette[gColB]);
                    if (gEmblem == i) Gui.Frame(new Rect(s.x - 4f, s.y - 4f, s.width + 8f, s.height + 8f), Color.white, 2.5f);
                    if (s.Contains(Event.current.mousePosition))
                        Gui.Text(new Rect(s.x - 30f, s.yMax + 2f, s.width + 60f, AltarTopR), EmblemNames[i], PHay,
                            Color.white, TextAnchor.UpperCenter, 1);
                    if (GUI.Button(s, GUIContent.none, GUIStyle.none)) { gEmblem = i; gEmblemData = ""; }
                }
                y += 90f;
                Rect prev = new Rect(b.x, y, 520f, 140f);
                Gui.GlassInset(prev, TunnelCeil);
                // The preview uses the drawn badge from MyGuildBadge when gEmblemData is
                // non-empty, and the preset emblem index otherwise. gEmblemData must not be null
                // here because .Length is read.
                DrawGuildEmblemUI(new Rect(prev.x + FarCell, prev.y + FarCell, 108f, 108f), gEmblemData.Length > 0 ? MyGuildBadge() : null,
                    gEmblemData.Length > 0, gEmblem, GuildPalette[gColA], GuildPalette[gColB]);
                // "TAG" and "Nome da guilda" stand in for empty fields, so the preview always has
                // text.
                string pt = string.IsNullOrEmpty(gTag) ? "TAG" : gTag.ToUpperInvariant();
                Gui.TextFit(new Rect(prev.x + 140f, prev.y + 26f, prev.width - 155f, CorruptDonutOuter), "[" + pt + "] " + (string.IsNullOrEmpty(gName) ? "Nome da guilda" : gName),
                    FounderTitle, GuildPalette[gColA], TextAnchor.UpperLeft, 2);
                Gui.TextFit(new Rect(prev.x + 140f, prev.y + 76f, prev.width - 155f, 30f), "[" + pt + "] " + Save.charName,
                    PEmber, Color.white, TextAnchor.UpperLeft, 1);
                if (Gui.Button(new Rect(b.x + 560f, y - 6f, CpFieldR, CorruptDonutOuter), gEmblemData.Length > 0 ? "Editar o brasão desenhado" : "Desenhar meu brasão",
                    Gui.PanelLight, 16))
                    OpenEmblemEditor(true);
                // The revert button appears only when a drawn badge exists.
                if (gEmblemData.Length > 0 && Gui.Button(new Rect(b.x + 560f, y + 112f, CpFieldR, TrSpeed),
                    "Voltar ao emblema pronto", Gui.PanelLight, 14))
                    gEmblemData = "";
                Rect fnd = new Rect(b.x + 560f, y + 42f, CpFieldR, 62f);
                // The button is always clickable, but CreateGuild runs only when nearCY. Far from
                // the point, the label tells the player where to go.
                if (Gui.Button(fnd, nearCY ? "FUNDAR (" + 1000 + " Ygras)" : "Vá até a Valéria no céu",
                    nearCY ? Gui.Accent : Gui.PanelLight, PObsidian) && nearCY)
                    CreateGuild();
                return;
            }
            // For members, the header shows the badge, the coloured tag and name, the leader, and
            // a member line built from the online count onc.
            var gc = RGB(myGuild.colA);
            DrawGuildEmblemUI(new Rect(b.x, y, TravSpawnMin, TravSpawnMin), MyGuildBadge(), myGuild.emblemVer != 0, myGuild.emblem, gc, RGB(myGuild.colB));
            Gui.TextFit(new Rect(b.x + DomeUp, y + 6f, b.width - 140f, CorruptCrossL), "[" + myGuild.tag + "] " + myGuild.name, 34, gc, TextAnchor.UpperLeft, 2);
            int onc = 0;
            foreach (var m in myGuild.members) if (m.online) onc++;
            Gui.TextFit(new Rect(b.x + 132f, y + 54f, b.width - 142f, 26f),
                "Mestre da Guilda: " + myGuild.leader + "   •   " + GuildMembersLine(onc) + "   •   chat da guilda: /g mensagem", PCrystal,
                new Color(1f, 1f, 1f, 0.75f), TextAnchor.UpperLeft, 1);
            y += 124f;
            // The progress strip and the sub-tabs each return the y below them, so this order
            // fixes the layout.
            y = DrawGuildProgressStrip(b, y);
            int myr = MyGuildRole();
            y = DrawGuildSubTabs(b, y);
            // The area ends GhX above b.yMax, leaving room for the leave button drawn at the
            // bottom.
            Rect area = new Rect(b.x, y, b.width, b.yMax - GhX - y);
            if (guildSub == 1) // pedidos de ingresso
            {
                DrawGuildRequestsTab(area);
            }
            else if (guildSub == 2) // permissões
            {
                DrawGuildPermsTab(area);
            }
            else
            {
                // The invite row needs GuildCan(1) and a live connection. The name is trimmed,
                // sent with code PHay, and a local chat line is posted without waiting for any
                // reply.
                if (GuildCan(1) && WorldNet.Online)
                {
                    Gui.Text(new Rect(b.x, y + 8f, 200f, 30f), "Convidar:", PEmber, Color.white, TextAnchor.UpperLeft, 2);
                    guildInviteText = Gui.Field(new Rect(b.x + TravSpawnMin, y, CpFieldR, CorruptCrossL), guildInviteText, 16, false, "GuildInvite");
                    if (Gui.Button(new Rect(b.x + 442f, y, 200f, CorruptCrossL), "Enviar convite", Gui.PanelLight, 16))
                    {
                        string nm = guildInviteText.Trim();
                        WorldNet.I.SendSocial(PHay, w => w.Write(nm));
                        AddChat("Guilda", "Convite enviado para " + nm + ".", GuildCol);
                        guildInviteText = "";
                        GUIUtility.keyboardControl = 0;
                    }
                    y += 56f;
                }
                // Members are sorted by higher role first, then online before offline within a
                // role. Roles 0, 3 and 1 sort as 3, 1, 0.
                var members = new List<GuildMember>(myGuild.members);
                members.Sort((a, c) => { if (c.role != a.role) return c.role.CompareTo(a.role); return c.online.CompareTo(a.online); });
                bool canKick = GuildCan(4);
                foreach (var m in members)
                {
                    // Rows stop when fewer than CorruptCrossL units remain in the area, and later
                    // members are not drawn.
                    if (y > area.yMax - CorruptCrossL) break;
                    Rect row = new Rect(b.x, y, b.width, CorruptCrossL);
                    Gui.GlassRow(row, row.Contains(Event.current.mousePosition), m.name == Save.charName, 12f);
                    Gui.RoundRect(new Rect(row.x + 12f, row.y + FarCell, 12f, 12f), m.online ? new Color(0.5f, 1f, 0.6f) : new Color(0.6f, 0.6f, 0.65f), 6f);
                    string mstat = m.online ? StatusOf(m.name) : "";
                    if (mstat.Length > 0)
                    {
                        Gui.TextFit(new Rect(row.x + TrSpeed, row.y + 2f, 360f, SvmFogCell), m.name + (m.name == Save.charName ? " (você)" : ""), PEmber,
                            Color.white, TextAnchor.UpperLeft, 1);
                        Gui.TextFit(new Rect(row.x + TrSpeed, row.y + SvmFogCell, 360f, AltarTopR), mstat, PHay, StatusCol, TextAnchor.UpperLeft);
                    }
                    else
                        Gui.TextFit(new Rect(row.x + TrSpeed, row.y + 9f, 360f, 28f), m.name + (m.name == Save.charName ? " (você)" : ""), PStar,
                            m.online ? Color.white : new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 1);
                    Gui.TextFit(new Rect(row.x + 400f, row.y + 11f, TravHubR, SvmFogCell), GuildProgress.RankName(m.role), 16,
                        m.role >= 2 ? Color.white : (m.role >= 1 ? new Color(1f, 1f, 1f, 0.8f) : Gui.GlassHint), TextAnchor.UpperLeft, 1);
                    // Action buttons need a connection and are never shown on a role 3 row.
                    if (WorldNet.Online && m.role != 3)
                    {
                        // mn copies this member's name so the message lambdas capture it, not the
                        // loop variable.
                        string mn = m.name;
                        // Only a role 3 player sees rank buttons. With extServer, code 54 carries
                        // the name and a target role byte, raised at most to 2 and lowered at
                        // least to 0, so role 1 gives up = 2 and dn = 0. Otherwise one toggle
                        // sends code PCrystal with just the name.
                        if (myr == 3)
                        {
                            if (myGuild.extServer)
                            {
                                int up = Mathf.Min(2, m.role + 1), dn = Mathf.Max(0, m.role - 1);
                                if (m.role < 2 && Gui.Button(new Rect(row.xMax - 390f, row.y + 4f, 115f, GlHalf), "Promover", Gui.PanelLight, 14))
                                    WorldNet.I.SendSocial(54, w => { w.Write(mn); w.Write((byte)up); });
                                if (m.role > 0 && Gui.Button(new Rect(row.xMax - 270f, row.y + 4f, 115f, GlHalf), "Rebaixar", Gui.PanelLight, 14))
                                    WorldNet.I.SendSocial(54, w => { w.Write(mn); w.Write((byte)dn); });
                            }
                            else if (Gui.Button(new Rect(row.xMax - 300f, row.y + 4f, 140f, GlHalf), m.role >= 1 ? "Rebaixar" : "Promover", Gui.PanelLight, 14))
                                WorldNet.I.SendSocial(PCrystal, w => w.Write(mn));
                        }
                        // Kicking needs GuildCan(4) and a target strictly below the player's own
                        // role, so a role 2 member cannot kick another role 2 member.
                        if (canKick && m.role < myr && Gui.Button(new Rect(row.xMax - EgShowR, row.y + 4f, 140f, GlHalf), "Expulsar", new Color(NarrOut, 0.12f, 0.12f, 0.95f), 14))
                            WorldNet.I.SendSocial(16, w => w.Write(mn));
                    }
                    y += 48f;
                }
            }
            if (Gui.Button(new Rect(b.x, b.yMax - ExploreRadius, CorruptNeed, 50f), "Sair da guilda", new Color(0.35f, 0.12f, 0.12f, 0.95f),
                PEmber))
            {
                // The dialog's text depends on role: a role 3 player in a guild with other members
                // gets the succession warning. "Sair" clears dialog before calling LeaveGuild, and
                // "Cancelar" uses Close.
                var d = new Dialog { title = "Sair da guilda?", color = new Color(1f, 0.5f, NarrIn) };
                d.text = myr == 3 && myGuild.members.Count > 1
                    ? "Você é o Mestre da Guilda: o cargo passa para o Comandante (ou o próximo cargo mais alto)."
                    : "Tem certeza?";
                d.Add("Sair",
                    () => { dialog = null; LeaveGuild(); });
                d.Add("Cancelar", Close);
                dialog = d;
            }
        }

        /// <summary>
        /// Opens chat and then sets chatText. Because the assignment comes after OpenChat, the
        /// prefix, such as "/w name ", is what the field holds once chat is open.
        /// </summary>
        private void OpenChatWith(string prefix)
        {
            OpenChat();
            chatText = prefix;
        }
    }
}
