/*
 * Handles the end of colosseum fights and the client side of server-hosted communities.
 * OnColosseumDeath picks the outcome, pays bets or duel rewards and arms coloEndTimer, and
 * EndColosseum then removes the gladiators and resets the match fields. Community requests go out
 * through WorldNet.I.SendSocial under numeric sub-codes: 100 list, 101 create, 102/103 join and
 * leave, 104 open, 105 topics, 106 posts and 112 chat. OnCommunitySocial parses replies under the
 * same codes, plus 113 for failures. Replies update shared fields such as commCur, commView,
 * commList and commChatLog, and they are dropped when their ids or tab no longer match that state.
 * DrawCommunityTab reads the same state to choose a view and re-requests the open page every 30
 * seconds.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem; using UnityEngine.InputSystem.UI; using System.Linq; using System.Reflection; using System; using System.Collections; using System.Globalization; using System.Text; using System.Text.RegularExpressions; using System.Security.Cryptography;
namespace SelvaNex
{
public partial class WorldMode : MonoBehaviour
{
    /// <summary>
    /// Returns false when no match runs (coloMode 0) or the victim is not a gladiator, so the death
    /// is left to other handling; otherwise it returns true. Mode 1 is a team fight with an
    /// optional bet. Mode 2 is a duel, where a victim of group 1 means the player won.
    /// </summary>
    bool OnColosseumDeath(Fighter victim, Fighter killer)
    {
        if (coloMode == 0) return false;
        // Losing a duel applies no penalty here. It only sets duelLost, which later stops
        // EndColosseum from healing and moving the player.
        if (coloMode == 2 && victim == player)
        { duelLost = true; Fx.Banner("DERROTA NO DUELO", "sem penalidade: treine e volte mais forte!", new Color(1f, 0.5f, 0.4f), 3f); Sfx.Play(Snd.Cheer, 0.6f, 0.8f, .06f); coloEndTimer = 3.5f; return true; }
        if (!gladiators.Contains(victim)) return false;
        // The body is removed after 1.6 s even when the score is already settled, so late deaths
        // still get cleaned up.
        StartCoroutine(RemoveLater(victim, 1.6f));
        // A non-negative coloEndTimer means the result was already announced; -1 is the idle value
        // set by EndColosseum.
        if (coloEndTimer >= 0f) return true; // placar já decidido
        if (coloMode == 1)
        { // último de pé: vitória em grupo
            // The first other living gladiator found is declared the winner. If none is alive, the
            // death ends with no banner or payout.
            Fighter winner = gladiators.Find(g => g != null && g != victim && g.IsAlive);
            if (winner == null) return true;
            Fx.Banner(winner.team == 2 ? "VITÓRIA DO RUBRO" : "VITÓRIA DO AZUL", winner.displayName, winner.teamColor, 3f);
            Sfx.Play(Snd.Cheer, 1f, 1f, .06f); Sfx.Play(Snd.Victory, .6f, 1.0f, 0f);
            // betTeam stays -1 when no bet was placed. A winning bet pays twice betAmount, so a 50
            // Ygras stake adds 100 to Save.gold; the save is written whether the bet won or lost.
            if (betTeam >= 0)
            {
                if (winner.team == betTeam)
                { int pay = betAmount * 2; Save.gold += pay; AddChat("Coliseu", "Você ganhou a aposta: +" + pay + " Ygras!", Gui.Accent); Fx.Text("+" + pay + " Ygras", player.transform.position + Vector3.up * 2.4f, Gui.Accent, NormDmg, 1.6f); Sfx.Play(Snd.Coin, .8f, 1f, .06f); }
                else AddChat("Coliseu", "Que pena, você perdeu a aposta.", new Color(1f, 0.6f, 0.5f));
                WorldSave.Save();
            }
            coloEndTimer = 3f;
        }
        else if (coloMode == 2 && victim.group == 1)
        { // duelo: o jogador venceu
            // duelDifficulty indexes these three-entry tables, so it must be 0, 1 or 2.
            int[] wins = { AscMax, CorruptActiveCap, InnMealPrice }; int[] xps = { CommTitleMaxC, CommDescMaxC, 450 };
            int diff = duelDifficulty;
            // Rewards grow with level: gold by 8% and XP by 15% per level. At level 10 on
            // difficulty 2, XP is round(450 × 2.5) = 1125.
            int gold = Mathf.RoundToInt(wins[diff] * (1 + Save.level * 0.08f));
            int xp = Mathf.RoundToInt(xps[diff] * (1 + Save.level * 0.15f));
            Save.gold += gold;
            Fx.Banner("VITÓRIA NO DUELO!", "+" + gold + " Ygras  •  +" + xp + " XP", Gui.Accent, 3f);
            Sfx.Play(Snd.Cheer, 1f, 1.05f, .06f); Sfx.Play(Snd.Victory, .8f, 1.0f, 0f);
            AddChat("Coliseu", player.displayName + " venceu o duelo no Coliseu!", Gui.Accent);
            GainXp(xp); WorldSave.Save();
            coloEndTimer = 2.5f;
        }
        return true;
    }

    /// <summary>
    /// Tears down a match: each gladiator is destroyed and removed from fighters, then the
    /// colosseum fields return to their idle values (mode 0, timer -1, no bet).
    /// </summary>
    void EndColosseum()
    {
        foreach (var f in gladiators)
            if (f != null) { fighters.Remove(f); Destroy(f.gameObject); }
        gladiators.Clear();
        if (coloMode == 2 && player != null)
        {
            player.group = 0;
            // Only a duel winner is healed to full and placed 3 units along -z from ColoGate. The
            // camera is snapped there so it does not sweep across the map.
            if (!duelLost) { player.hp = player.maxHp; player.Teleport(ColoGate + new Vector3(0, .1f, -3f)); CameraRig.I?.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
        }
        coloMode = 0; coloEndTimer = -1f; betTeam = -1; betAmount = 0;
    }
    /// <summary>
    /// The key includes the character name, so each character on the device keeps its own channel.
    /// With no save loaded, the suffix is empty.
    /// </summary>
    string CommActiveKey => "commActive_" + (Save != null ? Save.charName : "");
    // Canal de comunidade escolhido neste aparelho (0 = chat normal). Guardado por
    // personagem: da mesma conta, no celular dá para usar uma comunidade e no PC outra.
    int CommActive
    {
        get
        {
            string k = CommActiveKey;
            // PlayerPrefs is read only when the key changes, meaning on first use or after
            // switching character. A read failure falls back to 0, the normal chat.
            if (commActiveFor != k) { commActiveFor = k; try { commActiveId = PlayerPrefs.GetInt(k, 0); } catch { commActiveId = 0; } }
            return commActiveId;
        }
        // The setter updates the cache and writes PlayerPrefs immediately, swallowing storage
        // errors.
        set { string k = CommActiveKey; commActiveFor = k; commActiveId = value; try { PlayerPrefs.SetInt(k, value); PlayerPrefs.Save(); } catch { } }
    }

    // Comandos de chat da comunidade: "/c mensagem" manda no chat dela, "/comunidade" abre a janela.
    bool CommunityCommand(string t, string lower)
    {
        // t is the raw input and lower is its lowercase form. Matching uses lower, but the message
        // is cut from t so its letter case survives, which requires both strings to have the same
        // length. Returns true whenever the input was a community command, even if nothing was
        // sent.
        if (lower == "/comunidade" || lower == "/comunidades") { OpenCommunityTab(); return true; }
        if (lower == "/c") { AddChat("Sistema", "Escreva a mensagem depois do comando. Ex.: /c oi!", Gui.Electric); return true; }
        if (!lower.StartsWith("/c ")) return false;
        string msg = t.Substring(3).Trim();
        if (msg.Length == 0) return true;
        if (!WorldNet.Online) { AddChat("Sistema", "Comunidades precisam do servidor online.", Gui.Electric); return true; }
        int id = CommActive;
        if (id == 0) { AddChat("Sistema", "Nenhuma comunidade no chat principal. Abra uma em O > Comunidades e clique em \"Mostrar no chat principal\".", Gui.Electric); return true; }
        // Messages longer than CommChatMaxC are truncated, not rejected.
        if (msg.Length > CommChatMaxC) msg = msg.Substring(0, CommChatMaxC);
        // Sub-code 112 carries the community id and then the text; incoming chat with the same
        // code is handled in OnCommunitySocial.
        WorldNet.I.SendSocial(112, w => { w.Write(id); w.Write(msg); });
        return true;
    }

    /// <summary>
    /// Switches the social window to tab 6, closes the inventory, tree and map panels, and asks for
    /// the online list.
    /// </summary>
    void OpenCommunityTab() { showSocial = true; showInv = showTree = showMap = false; socialTab = 6; RequestWho(); }

    void RequestCommList()
    {
        if (!WorldNet.Online) return;
        // commSearchSent keeps the exact search text this request used, and commListAskedAt keeps
        // its time. The page is clamped to fit the ushort written to the stream.
        commListAskedAt = Time.unscaledTime; commSearchSent = commSearch ?? "";
        string q = commSearchSent.Trim(); int page = commListPage; bool mine = commListMine;
        WorldNet.I.SendSocial(100, w => { w.Write(q); w.Write((ushort)Mathf.Clamp(page, 0, 65000)); w.Write(mine); });
    }
    /// <summary>
    /// commOpening marks this id as requested by the user, so the 104 reply switches to the
    /// community home. Topics page 0 is requested at once instead of waiting for that reply.
    /// </summary>
    void OpenCommunity(int id) { if (!WorldNet.Online) return; commOpening = id; commTopicPage = 0; WorldNet.I.SendSocial(104, w => w.Write(id)); RequestCommTopics(id, 0); }
    void RequestCommTopics(int id, int page)
    {
        if (!WorldNet.Online) return;
        // Pushing commRefreshAt 30 s ahead restarts the periodic refresh in DrawCommunityTab, so
        // any request also delays the next automatic one.
        commRefreshAt = Time.unscaledTime + 30f;
        WorldNet.I.SendSocial(105, w => { w.Write(id); w.Write((ushort)Mathf.Clamp(page, 0, 65000)); });
    }
    void RequestCommPosts(int cid, int tid, int page)
    {
        if (!WorldNet.Online) return;
        // commOpeningTopic lets the 106 reply enter the topic view even when another view is
        // showing; without it that reply would be dropped.
        commOpeningTopic = true; commRefreshAt = Time.unscaledTime + 30f;
        WorldNet.I.SendSocial(106, w => { w.Write(cid); w.Write(tid); w.Write((ushort)Mathf.Clamp(page, 0, 65535)); });
    }
    void CommJoin(int id, bool join)
    {
        if (!WorldNet.Online) return;
        // Sends an id-only payload: code 102 joins and 103 leaves.
        WorldNet.I.SendSocial((byte)(join ? 102 : 103), w => w.Write(id));
    }
    void CreateCommunity()
    {
        // Both fields are trimmed first, so a name made only of spaces counts as empty. The length
        // rule is checked before the online check.
        string n = (commNewName ?? "").Trim(), d = (commNewDesc ?? "").Trim();
        if (n.Length < 3 || n.Length > 24) { CommNote("O nome precisa ter de 3 a 24 letras."); return; }
        if (!WorldNet.Online) { CommNote("Comunidades precisam do servidor online."); return; }
        // The color index is clamped into GuildPalette and sent as a packed RGB int. The emblem
        // goes as a single byte, so values above 255 wrap.
        int col = ToRGB(GuildPalette[Mathf.Clamp(commNewColor, 0, GuildPalette.Length - 1)]); int em = commNewEmblem;
        // commCreating makes the next 104 reply count as the new community: it opens it, clears
        // the form and shows the created toast.
        commCreating = true;
        WorldNet.I.SendSocial(101, w => { w.Write(n); w.Write(d); w.Write(col); w.Write((byte)em); });
        GUIUtility.keyboardControl = 0;
    }
    /// <summary>
    /// The note stays visible at the bottom of the tab for 5 s.
    /// </summary>
    void CommNote(string text) { commMsg = text; commMsgUntil = Time.unscaledTime + 5f; }

    // Conversa ao vivo de cada comunidade de que você participa (até recarregar o jogo)
    List<KeyValuePair<string, string>> CommLog(int id)
    {
        // Creates an empty log on first use so callers can always append.
        if (!commChatLog.TryGetValue(id, out var l)) commChatLog[id] = l = new List<KeyValuePair<string, string>>();
        return l;
    }

    void OnCommunitySocial(byte sub, BinaryReader r)
    {
        // Each case reads its fields in a fixed order that must match the sender's layout. A reply
        // is fully parsed before it is checked against the current state.
        switch (sub)
        {
            case 100: // lista de comunidades
            {
                bool mine = r.ReadBoolean(); int page = r.ReadUInt16(), pages = r.ReadUInt16(), total = r.ReadInt32(), n = r.ReadByte();
                var list = new List<CommEntry>();
                for (int i = 0; i < n; i++) list.Add(new CommEntry { id = r.ReadInt32(), name = r.ReadString(), desc = r.ReadString(), color = r.ReadInt32(), emblem = r.ReadByte(), owner = r.ReadString(), members = r.ReadInt32(), topics = r.ReadInt32(), member = r.ReadBoolean() });
                // The list is parsed even when it is outdated, and a reply for the other tab (all
                // versus mine) is then dropped. pages is raised to at least 1 so the pager never
                // shows page 1 of 0.
                if (mine != commListMine) break; // resposta velha (trocou a aba)
                commList.Clear(); commList.AddRange(list); commListPage = page; commListPages = Mathf.Max(1, pages); commListTotal = total; commListLoaded = true;
                break;
            }
            case 104: // comunidade aberta
            {
                var c = new CommCurrent { id = r.ReadInt32(), name = r.ReadString(), desc = r.ReadString(), color = r.ReadInt32(), emblem = r.ReadByte(), owner = r.ReadString(), isOwner = r.ReadBoolean(), isMember = r.ReadBoolean(), members = r.ReadInt32(), online = r.ReadInt32(), topics = r.ReadInt32(), created = r.ReadInt64() };
                int chats = r.ReadByte(); var log = new List<KeyValuePair<string, string>>();
                for (int i = 0; i < chats; i++) { string who = r.ReadString(), msg = r.ReadString(); log.Add(new KeyValuePair<string, string>(who, msg)); }
                // The chat snapshot in the reply replaces any live log kept for this community.
                commChatLog[c.id] = log;
                // wasMember is true if the open community or any list entry already showed
                // membership, so the join toast fires only on a real change.
                bool wasMember = commCur != null && commCur.id == c.id && commCur.isMember;
                foreach (var e in commList) if (e.id == c.id) { wasMember |= e.member; e.member = c.isMember; e.members = c.members; e.topics = c.topics; e.owner = c.owner; }
                // The toast is for joins not caused by this client's own open or create request.
                // The first joined community also becomes the main-chat channel if none is set.
                if (!wasMember && c.isMember && !commCreating && commOpening != c.id)
                {
                    Toast(c.name, "você entrou na comunidade  •  /c fala no chat dela", RGB(c.color));
                    if (CommActive == 0) CommActive = c.id;
                }
                bool opened = commOpening == c.id || commCreating;
                // A reply for a community that was neither requested nor on screen changes only
                // list entries. A reply for the community on screen refreshes commCur without
                // changing the view.
                if (!opened && (commCur == null || commCur.id != c.id)) break;
                bool changed = commCur == null || commCur.id != c.id;
                commCur = c; if (!opened) break;
                if (commCreating) { commNewName = ""; commNewDesc = ""; Toast(c.name, "comunidade criada!", RGB(c.color)); Sfx.Play(Snd.Victory, .6f, 1.2f, 0f); }
                commOpening = 0; commCreating = false;
                commView = 1; commPicker = false;
                // The topic list, scroll and chat-seen marker reset only when moving to a
                // different community, so refreshing the same one keeps the scroll position.
                if (changed) { commTopics.Clear(); commTopicScroll = Vector2.zero; commChatSeen = -1; }
                if (c.isMember && CommActive == 0) CommActive = c.id; // primeira entrada vira o canal automático
                break;
            }
            case 103: // saiu da comunidade
            {
                int id = r.ReadInt32();
                foreach (var e in commList) if (e.id == id) e.member = false;
                if (CommActive == id) CommActive = 0;
                if (commCur != null && commCur.id == id)
                {
                    commCur.isMember = false;
                    // members still holds the count from before leaving, so 1 or less means the
                    // last member left. The view then falls back to browsing and reloads the list.
                    if (commCur.members <= 1) { commCur = null; commView = 0; commListLoaded = false; RequestCommList(); break; }
                }
                // The 'mine' list is reloaded because the community just left no longer belongs in
                // it.
                if (commListMine) RequestCommList();
                break;
            }
            case 105: // tópicos
            {
                int cid = r.ReadInt32(), page = r.ReadUInt16(), pages = r.ReadUInt16(), total = r.ReadInt32(), n = r.ReadByte();
                var list = new List<CommTopicRow>();
                for (int i = 0; i < n; i++) list.Add(new CommTopicRow { id = r.ReadInt32(), title = r.ReadString(), author = r.ReadString(), created = r.ReadInt64(), last = r.ReadInt64(), replies = r.ReadInt32(), pinned = r.ReadBoolean(), lastBy = r.ReadString() });
                // Topics for a community no longer on screen are dropped.
                if (commCur == null || commCur.id != cid) break; // resposta velha
                commTopics.Clear(); commTopics.AddRange(list); commTopicPage = page; commTopicPages = Mathf.Max(1, pages); commCur.topics = total;
                break;
            }
            case 106: // posts do tópico
            {
                int cid = r.ReadInt32(), tid = r.ReadInt32();
                string title = r.ReadString(), author = r.ReadString();
                bool pinned = r.ReadBoolean(), canDel = r.ReadBoolean();
                int page = r.ReadUInt16(), pages = r.ReadUInt16(), total = r.ReadInt32(), n = r.ReadByte();
                var list = new List<CommPostRow>();
                for (int i = 0; i < n; i++) list.Add(new CommPostRow { id = r.ReadInt32(), author = r.ReadString(), when = r.ReadInt64(), text = r.ReadString(), canDel = r.ReadBoolean() });
                // Posts are accepted only for the community on screen, and only if a topic open is
                // pending or that same topic is already showing.
                if (commCur == null || commCur.id != cid || (!commOpeningTopic && (commView != 2 || commTopicId != tid))) break;
                // pageChange is true when entering a new topic or landing on another page, for
                // example moving from page 0 to page 1 in the same topic.
                bool pageChange = !(commView == 2 && commTopicId == tid) || page != commPostPage;
                commOpeningTopic = false;
                commView = 2; commTopicId = tid; commTopicTitle = title; commTopicAuthor = author; commTopicPinned = pinned; commTopicCanDel = canDel;
                commPosts.Clear(); commPosts.AddRange(list); commPostPage = page; commPostPages = Mathf.Max(1, pages); commPostTotal = total;
                // commScrollEnd asks to jump to the latest posts, and the huge y pushes the scroll
                // view to its bottom. Otherwise the scroll resets only on a page change, so the 30
                // s refresh does not move the reader.
                if (commScrollEnd) { commScrollEnd = false; commPostScroll.y = 999999f; }
                else if (pageChange) commPostScroll = Vector2.zero;
                break;
            }
            case 112: // chat da comunidade
            {
                int id = r.ReadInt32(); string name = r.ReadString(), who = r.ReadString(), msg = r.ReadString();
                var log = CommLog(id);
                // Each community keeps at most ItemCampfire live lines, dropping the oldest first.
                log.Add(new KeyValuePair<string, string>(who, msg)); if (log.Count > ItemCampfire) log.RemoveAt(0);
                // Only the active channel is echoed into the main chat, with the community name
                // and author joined into one sender label.
                if (id == CommActive) AddChat(name + "] [" + who, msg, CommCol); // canal principal da comunidade
                break;
            }
            case 101:
            case 102:
                // Codes 101 and 102 need no handling here.
                break;
            case 113: // falha
            {
                string why = r.ReadString();
                // Clearing the pending flags stops the UI from waiting for a reply that will not
                // come. The reason is repeated in the main chat only when the community tab is not
                // on screen.
                CommNote(why); commCreating = false; commOpening = 0; commOpeningTopic = false;
                if (!showSocial || socialTab != 6) AddChat("Sistema", why, new Color(1f, 0.6f, 0.5f));
                Sfx.Play(Snd.Beep, .5f, 0.8f, 0f);
                break;
            }
        }
    }

    // ------------------------------------------------------------ comunidades: Gui cliente

    // Texto que não passa pela tradução:
    static void UText(Rect r, string text, int size, Color c, TextAnchor anchor = TextAnchor.UpperLeft, int outline = 0)
    { bool s = Loc.Suspend; Loc.Suspend = true; Gui.TextFit(r, text ?? "", size, c, anchor, outline); Loc.Suspend = s; }
    /// <summary>
    /// Translates key, then fills {0}, {1}… by plain text replacement, with null arguments becoming
    /// empty. Untranslated, LocF("Página {0} / {1}", 3, 5) gives "Página 3 / 5".
    /// </summary>
    static string LocF(string key, params object[] args)
    { string s = Loc.T(key) ?? key; for (int i = 0; i < args.Length; i++) s = s.Replace("{" + i + "}", args[i] != null ? args[i].ToString() : ""); return s; }
    /// <summary>
    /// ticks are UTC DateTime ticks shown in local time: HH:mm for today, dd/MM HH:mm for this
    /// year, else dd/MM/yy. Zero, negative or out-of-range values give an empty string.
    /// </summary>
    static string CommDate(long ticks)
    {
        if (ticks <= 0) return "";
        try
        {
            var dt = new DateTime(ticks, DateTimeKind.Utc).ToLocalTime();
            var now = DateTime.Now;
            if (dt.Date == now.Date) return dt.ToString("HH:mm");
            if (dt.Year == now.Year) return dt.ToString("dd/MM HH:mm");
            return dt.ToString("dd/MM/yy");
        }
        catch { return ""; }
    }
    static Color CommBack(Color c) => Color.Lerp(c, new Color(0.04f, 0.05f, 0.08f), 0.78f); // cor da comunidade diluída no fundo
    // Posts são texto puro (o chat aceita RichText): escapa qualquer < > de quem escreveu
    // para não virar gracinha de formatação, e expande "[[i:RARIDADE:Nome]]" na cor do item.
    static string PostRich(string text)
    {
        // Escaping happens before tokens expand, so the only rich-text tags in the result are the
        // color and bold tags added below.
        string t = (text ?? "").Replace("<", "‹").Replace(">", "›");
        // A text with no token skips the builder entirely.
        if (t.IndexOf("[[i:", StringComparison.Ordinal) < 0) return t;
        var b = new StringBuilder(t.Length + 16);
        int pos = 0;
        while (pos < t.Length)
        {
            int s = t.IndexOf("[[i:", pos, StringComparison.Ordinal);
            if (s < 0) { b.Append(t, pos, t.Length - pos); break; }
            int e = t.IndexOf("]]", s + 4, StringComparison.Ordinal);
            // A token needs a rarity digit at offset 4, a colon at offset 5 and a closing ]] at
            // most 40 characters from its start. The checks are ordered so t[s+5] is read only
            // after ]] was found at or past s+6. Otherwise the literal "[[i:" is copied and
            // scanning resumes after it.
            if (e < 0 || e - s > 40 || s + 6 > e || t[s + 5] != ':' || !char.IsDigit(t[s + 4]))
            { b.Append(t, pos, s + 4 - pos); pos = s + 4; continue; }
            b.Append(t, pos, s - pos);
            // Only one digit is read, then clamped to the rarity table. "[[i:3:Espada]]" becomes a
            // bold "[Espada]" in the color of rarity 3.
            int rar = Mathf.Clamp(t[s + 4] - '0', 0, RarityInfo.Colors.Length - 1);
            string nm = t.Substring(s + 6, e - s - 6);
            b.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(RarityInfo.Colors[rar])).Append("><b>[").Append(nm).Append("]</b></color>");
            pos = e + 2;
        }
        return b.ToString();
    }
    static string ItemToken(Item it)
    {
        // Brackets and angle marks are stripped so the name cannot close a token or open a tag.
        // The name is capped at 36 characters, and the rarity is clamped to one digit to match the
        // single digit PostRich reads.
        string nm = (it.name ?? "item").Replace("[", "").Replace("]", "").Replace("<", "").Replace(">", "");
        if (nm.Length > 36) nm = nm.Substring(0, 36);
        return "[[i:" + Mathf.Clamp((int)it.rarity, 0, 9) + ":" + nm + "]]";
    }
    GUIStyle CommPostStyle()
    {
        // The style is built on first use inside OnGUI, where GUI.skin is available, and then
        // cached in commPostStyle.
        if (commPostStyle == null)
        {
            commPostStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = 16, font = Gui.UiFont, alignment = TextAnchor.UpperLeft, padding = new RectOffset(0, 0, 0, 0) };
            commPostStyle.normal.textColor = commPostStyle.hover.textColor = commPostStyle.active.textColor = new Color(1f, 1f, 1f, 0.92f);
        }
        return commPostStyle;
    }
    string CommArea(Rect r, string value, int maxLen, string ctrl)
    {
        // The style and its three background textures are created once and reused on later calls.
        if (commAreaStyle == null)
        {
            commAreaStyle = new GUIStyle(GUI.skin.textArea) { fontSize = 16, wordWrap = true, padding = new RectOffset(12, 12, 10, 10), font = Gui.UiFont };
            commAreaStyle.normal.background = Gui.Tex(new Color(1, 1, 1, .12f));
            commAreaStyle.hover.background = Gui.Tex(new Color(1, 1, 1, .18f));
            commAreaStyle.focused.background = Gui.Tex(new Color(1, 1, 1, .24f));
            commAreaStyle.normal.textColor = commAreaStyle.hover.textColor = commAreaStyle.focused.textColor = Color.white;
            commAreaStyle.border = new RectOffset(0, 0, 0, 0); commAreaStyle.clipping = TextClipping.Clip;
        }
        // Drawing order matters: glass background, then the text area, then the frame on top. The
        // maxLen given to TextArea caps typing.
        Gui.Rect(r, Gui.GlassDark);
        GUI.SetNextControlName(ctrl);
        string v = GUI.TextArea(r, value ?? "", maxLen, commAreaStyle);
        bool focus = GUI.GetNameOfFocusedControl() == ctrl;
        Gui.Frame(r, new Color(1, 1, 1, focus ? .9f : .4f), focus ? 2f : 1.5f); // contorno na vidraça, não sobre o fundo
        // The placeholder shows only while the field is empty and unfocused, so it vanishes as
        // soon as the field takes focus.
        if (string.IsNullOrEmpty(v) && !focus)
            Gui.Text(new Rect(r.x + 14, r.y + 10, r.width - 28, 26), "Escreva aqui...", 15, Gui.GlassHint, TextAnchor.UpperLeft, 0);
        return v;
    }
    /// <summary>
    /// Returns the possibly edited text, so callers must assign the result.
    /// </summary>
    string CommExtras(Rect row, string text, int maxLen)
    {
        float x = row.x;
        foreach (var em in CommEmotes)
        {
            float w = em.Length > 1 ? 46f : GlHalf;
            // An emote is added only if the text, a separator and the emote fit within maxLen. A
            // space is inserted unless the text is empty or already ends with one. Clearing
            // keyboard focus lets the text area redraw with the new text.
            if (Gui.Button(new Rect(x, row.y, w, row.height), em, Gui.PanelLight, 15)) { if ((text ?? "").Length + em.Length + 1 <= maxLen) { text = text + ((text ?? "").Length > 0 && !text.EndsWith(" ") ? " " : "") + em; GUIUtility.keyboardControl = 0; } }
            x += w + 6;
        }
        // The same button toggles the item picker and resets its scroll.
        if (Gui.Button(new Rect(x + 8, row.y, DomeUp, row.height), commPicker ? "Fechar itens" : "Mostrar item", commPicker ? Gui.Accent : Gui.PanelLight, 14))
        { commPicker = !commPicker; commPickScroll = Vector2.zero; }
        return text;
    }
    string CommItemPicker(Rect area, string text, int maxLen)
    {
        Gui.GlassInset(area, 14);
        Gui.Text(new Rect(area.x + 14, area.y + 8, area.width - 28, 22), "Escolha um item para mostrar no post", 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
        var items = new List<Item>();
        if (Save != null)
        {
            // Equipped pieces come first, then weapons, then inventory. Contains skips an item
            // already listed, and inventory stops adding once 60 items are gathered.
            if (Save.equip != null) foreach (int id in Save.equip) { var it = Save.FindItem(id); if (it != null && !items.Contains(it)) items.Add(it); }
            if (Save.weaponEquip != null) foreach (int id in Save.weaponEquip) { var it = Save.FindItem(id); if (it != null && !items.Contains(it)) items.Add(it); }
            if (Save.items != null) foreach (var it in Save.items)
                { if (items.Count >= 60) break; if (it != null && !items.Contains(it)) items.Add(it); }
        }
        Rect sr = new Rect(area.x + 8, area.y + GlHalf, area.width - 16, area.height - 44);
        float rowH = GlHalf;
        // Items sit in two columns, so 5 items need ceil(5/2) = 3 rows; the content is at least as
        // tall as the viewport.
        Rect content = new Rect(0, 0, sr.width - GalHoldZ1, Mathf.Max(sr.height, Mathf.CeilToInt(items.Count / 2f) * rowH));
        commPickScroll = GUI.BeginScrollView(sr, commPickScroll, content);
        Event e = Event.current; bool s0 = Loc.Suspend;
        for (int i = 0; i < items.Count; i++)
        {
            Item it = items[i];
            Rect r = new Rect((i % 2) * (content.width / 2f), (i / 2) * rowH, content.width / 2f - 8f, rowH - 4f);
            bool hover = r.Contains(e.mousePosition);
            Gui.GlassRow(r, hover, false, 12f);
            Loc.Suspend = true; Gui.TextFit(new Rect(r.x + 10, r.y, r.width - EgAnimR, r.height), it.name ?? "", 14, it.RarityColor, TextAnchor.MiddleLeft, 0); Loc.Suspend = s0;
            Gui.Text(new Rect(r.xMax - ExploreRadius, r.y, 62, r.height), "Nv " + it.level, 13, Gui.GlassSub, TextAnchor.MiddleRight, 0);
            // Selection fires on a left MouseDown, and e.Use consumes the event so other controls
            // under the cursor ignore it.
            if (hover && e.type == EventType.MouseDown && e.button == 0)
            {
                string tok = ItemToken(it);
                // The token is appended only if it fits within maxLen, with a space unless the
                // text is empty or ends in a space or newline.
                if ((text ?? "").Length + tok.Length + 1 <= maxLen) text = text + ((text ?? "").Length > 0 && !text.EndsWith(" ") && !text.EndsWith("\n") ? " " : "") + tok;
                commPicker = false; GUIUtility.keyboardControl = 0; e.Use(); Sfx.Play(Snd.Click, .5f, 1.2f, 0f);
            }
        }
        Loc.Suspend = s0;
        if (items.Count == 0) Gui.Text(new Rect(0, 10, content.width, 26), "Você não tem itens.", 15, Gui.GlassHint, TextAnchor.UpperCenter, 0);
        GUI.EndScrollView();
        return text;
    }
    /// <summary>
    /// Returns -1, 0 or +1 for the caller to add to the zero-based page. The previous and next
    /// buttons are hidden on the first and last page, and the label shows the page one-based.
    /// </summary>
    static int CommPager(Rect r, int page, int pages)
    {
        int d = 0;
        if (page > 0 && Gui.Button(new Rect(r.x, r.y, DomeUp, r.height), "‹ Anterior", Gui.PanelLight, 14)) d = -1;
        UText(new Rect(r.x + 140, r.y, r.width - 280, r.height), LocF("Página {0} / {1}", page + 1, Mathf.Max(1, pages)), 14, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
        if (page < pages - 1 && Gui.Button(new Rect(r.xMax - DomeUp, r.y, DomeUp, r.height), "Próxima ›", Gui.PanelLight, 14)) d = 1;
        return d;
    }

    // Aba de O: explorar / usar comunidades
    void DrawCommunityTab(Rect b)
    {
        if (!WorldNet.Online) { Gui.Para(new Rect(b.x, b.y, b.width - GalHoldZ1, EgAnimR), "As comunidades ficam no servidor: entre online para criar, procurar, postar e conversar.", 16, new Color(1, 1, 1, .82f)); return; }
        // The refresh check runs only on Repaint, so it fires once per frame rather than once per
        // GUI event. For views with no page to reload, it just postpones the timer.
        if (Event.current.type == EventType.Repaint && Time.unscaledTime > commRefreshAt && commCur != null)
        {
            // Atualiza a página aberta a cada 30 s
            if (commView == 1) RequestCommTopics(commCur.id, commTopicPage);
            else if (commView == 2) RequestCommPosts(commCur.id, commTopicId, commPostPage);
            else commRefreshAt = Time.unscaledTime + 30f;
        }
        // Views 1 to 3 (home, topic, new topic) need commCur; without one the tab falls back to
        // view 0, browsing.
        if (commView != 0 && commCur == null) commView = 0;
        // 30 px are kept at the bottom for the CommNote message.
        Rect v = new Rect(b.x, b.y, b.width, b.height - 30);
        if (commView == 1) DrawCommunityHome(v);
        else if (commView == 2) DrawCommunityTopic(v);
        else if (commView == 3) DrawCommunityNewTopic(v);
        else DrawCommunityBrowse(v);
        if (Time.unscaledTime < commMsgUntil)
            Gui.TextFit(new Rect(b.x, b.yMax - 26, b.width, 22), commMsg, 15, new Color(1f, 0.68f, 0.55f), TextAnchor.UpperLeft, 1);
    }
}
}
