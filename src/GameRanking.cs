/*
 * Keeps two leaderboards: a best survival score and a running arena total. Each result is written
 * to PlayerPrefs first and then pushed to an online provider that is created on first use. A
 * survival run goes into a local top-10 list and, unless the stored personal best beats it, into a
 * pending slot that TrySendPending submits and clears. An arena match updates a saved running
 * total, which SendArena merges with the cloud entry before submitting. Fetch fills a per-board
 * cache of top rows and the player's own row, and submissions mark that cache stale. DrawBoard and
 * DrawWindow paint from the cache during OnGUI, using local lists when no online rows are present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
namespace SelvaNex
{
    /// <summary>Ranking global (leaderboards do UGS) por quadro + fallback local quando offline.
    ///   jaltevel_survivors = melhor pontuação (só envia se bater o recorde pessoal)
    ///   jaltevel_arena     = um ÚNICO total acumulado por jogador (vitórias*30 + derrotas*5 + kills*3), reenviado a cada partida.</summary>
    public static class GameRanking
    {
        /// <summary>
        /// Board ids are passed to the provider as the leaderboard id and appended to PlayerPrefs
        /// keys. FillFromMeta, DrawBoard and DrawWindow treat any board other than Arena as
        /// survival.
        /// </summary>
        public const string Survivors = "jaltevel_survivors";
        public const string Arena = "jaltevel_arena";

        /// <summary>
        /// Rows fetched for a board are reused for this many seconds of realtimeSinceStartup before
        /// Fetch or DrawBoard asks the provider again.
        /// </summary>
        private const float CacheSeconds = 30f;
        /// <summary>
        /// Upper bound passed to the provider's Top call on each fetch.
        /// </summary>
        private const int TopLimit = 100;

        /// <summary>
        /// Per-board fetch cache, created on demand by Get. Entries are reset by Invalidate but
        /// never removed.
        /// </summary>
        private static readonly Dictionary<string, Board> boards = new Dictionary<string, Board>();
        /// <summary>
        /// Vertical scroll offset in pixels per board. It survives between GUI calls and is clamped
        /// on every draw.
        /// </summary>
        private static readonly Dictionary<string, float> scroll = new Dictionary<string, float>();
        private static IRankProvider provider;
        /// <summary>
        /// Lets the provider be constructed only once, on the first read of P.
        /// </summary>
        private static bool providerMade;
        /// <summary>
        /// Shared by all boards, so while any pending send is in flight a TrySendPending call for
        /// any board returns at once and leaves its entry queued.
        /// </summary>
        private static bool sending;            // evita envios em paralelo

        private static readonly Color Gold = new Color(1f, 0.82f, 0.35f);
        private static readonly Color Silver = new Color(0.82f, 0.86f, 0.92f);
        private static readonly Color Bronze = new Color(0.86f, 0.55f, 0.32f);
        /// <summary>
        /// Highlight colour for the player's own rows and for the footer line.
        /// </summary>
        private static readonly Color MeCol = new Color(0.45f, 0.85f, 1f);

        private static IRankProvider P
        {
            get
            {
                // The first access builds the UGS provider; later reads return the same instance.
                if (!providerMade)
                {
                    providerMade = true;
                    provider = new UgsRankProvider();
                }
                return provider;
            }
        }
        /// <summary>
        /// Reading this property also creates the provider if nothing has read P yet.
        /// </summary>
        public static bool OnlineAvailable => P != null;

        // ---------------- nome / identidade ----------------
        public static string MyName
        {
            get
            {
                // A missing profile or empty name falls back to "Jogador" before cleaning.
                string n = Profile.Current != null ? Profile.Current.playerName : "";
                return CleanName(string.IsNullOrEmpty(n) ? "Jogador" : n);
            }
        }
        /// <summary>O nome do ranking não leva o #sufixo e tem no máximo 24 caracteres.</summary>
        public static string CleanName(string n)
        {
            if (string.IsNullOrEmpty(n)) return "Jogador";
            // Example: "Ana#1234" has '#' at index 3 and Length-6 is 2, so the suffix is cut to
            // "Ana". A '#' at index 0, or more than six characters before the end, is kept.
            int i = n.LastIndexOf('#');
            if (i > 0 && i >= n.Length - 6) n = n.Substring(0, i);
            n = n.Trim();
            // Truncation happens after trimming, so the limit of 24 counts only visible
            // characters.
            return n.Length > 24 ? n.Substring(0, 24) : n;
        }

        /// <summary>
        /// Local-clock date stored in the metadata of each submitted result.
        /// </summary>
        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        // =============================================================
        // Envio de resultados
        // =============================================================

        [Serializable] public class SurvMeta { public string name; public float sec; public string ch; public string st; public int kills; public bool endless; public string date; }
        /// <summary>
        /// Serialized with JsonUtility both as the arena board metadata and as the locally saved
        /// running total under a single PlayerPrefs key.
        /// </summary>
        [Serializable] public class ArenaMeta { public string name; public int wins; public int losses; public int kills; public int points; public float bestWinSec; public float lastSec; public string date; }

        /// <summary>Envia o resultado individual de uma partida de Sobrevivência (melhor run do jogador).</summary>
        public static void SubmitSurvivors(int score, float seconds, string character, string stageText, int kills, bool endless)
        {
            // Non-positive scores are ignored entirely: nothing is saved locally and nothing is
            // queued.
            if (score <= 0) return;
            SurvMeta meta = new SurvMeta { name = MyName, sec = seconds, ch = character ?? "", st = stageText ?? "", kills = kills, endless = endless, date = Today };
            // Added to the local list before the best check, so the local top-10 keeps every run,
            // even ones not sent online.
            AddLocal(Survivors, score, JsonUtility.ToJson(meta), false);
            LocalEntry best = BestLocal(Survivors);
            // Because this run is already in the list, the best is at least this score. Example:
            // best 500 and run 300 gives 500 > 300.01, so the method returns with nothing queued
            // and no cache invalidation. A run equal to the best continues.
            if (best != null && best.score > score + 0.01) return; // pessoal maior prevalece na nuvem
            // Queued before sending, so if the send fails or is skipped because another is in
            // flight, the entry stays for a later TrySendPending, which FetchAsync also calls.
            SetPending(Survivors, score, JsonUtility.ToJson(meta));
            TrySendPending(Survivors);
            Invalidate(Survivors);
        }

        /// <summary>Atualiza o total acumulado de Arena: soma +30 por vitória, +5 por derrota e +3 por kill.</summary>
        /// <param name="pointsDelta">Pontos da partida; se &lt;0, calcula pelo resultado.</param>
        public static void SubmitArena(bool won, int kills, float seconds, int pointsDelta)
        {
            // Example: a win with 4 kills gives 30 + 12 = 42. A loss with -2 kills gives 5 + 0 =
            // 5. Any delta of zero or more is used unchanged.
            if (pointsDelta < 0) pointsDelta = (won ? 30 : 5) + 3 * Mathf.Max(0, kills);
            ArenaMeta m = LocalArena();
            m.name = MyName;
            m.points += pointsDelta;
            if (won) m.wins++; else m.losses++;
            m.kills += Mathf.Max(0, kills);
            m.lastSec = seconds;
            // The best win time is the shortest winning duration above one second. A bestWinSec of
            // zero means no win has been recorded yet.
            if (won && seconds > 1f && (m.bestWinSec <= 0f || seconds < m.bestWinSec)) m.bestWinSec = seconds;
            m.date = Today;
            SaveLocalArena(m);
            // With replace: true the local arena list always holds exactly one entry, the current
            // total.
            AddLocal(Arena, m.points, JsonUtility.ToJson(m), replace: true);
            // SendArena is async void, so this call returns before any network work finishes, and
            // Invalidate runs straight away.
            SendArena(pointsDelta, won, kills, seconds);
            Invalidate(Arena);
        }

        private static async void SendArena(int delta, bool won, int kills, float seconds)
        {
            // Every network step below is wrapped so that a failure only marks the board as
            // pending.
            IRankProvider p = P; if (p == null) return;
            try
            {
                await Ensure();
                // Sempre a partir do total MAIS RECENTE da nuvem (outro jogo pode ter somado pontos).
                ArenaMeta local = LocalArena();
                string cloud = await p.MyMeta(Arena);
                if (!string.IsNullOrEmpty(cloud))
                {
                    ArenaMeta c = JsonUtility.FromJson<ArenaMeta>(cloud);
                    // local.points - delta is the local total before this match. Example: local
                    // went from 100 to 142 (delta 42) and the cloud holds 180 > 100, so the cloud
                    // total becomes 222 and replaces the local one. If the cloud holds 100 or
                    // less, 142 is submitted as is.
                    if (c != null && c.points > local.points - delta)
                    {
                        c.points += delta; if (won) c.wins++; else c.losses++;
                        c.kills += Mathf.Max(0, kills); c.lastSec = seconds;
                        if (won && seconds > 1f && (c.bestWinSec <= 0f || seconds < c.bestWinSec)) c.bestWinSec = seconds;
                        c.name = MyName; c.date = Today;
                        local = c;
                        // Saving the merged totals makes the next SubmitArena add on top of them.
                        SaveLocalArena(local);
                    }
                }
                await p.Submit(Arena, local.points, JsonUtility.ToJson(local));
                // A successful submit clears the arena pending marker.
                PlayerPrefs.DeleteKey(PendKey(Arena));
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Ranking] Arena: envio adiado (" + e.Message + ")");
                // The marker value is only a flag. TrySendPending for Arena ignores it and
                // resubmits whatever LocalArena holds at that time.
                PlayerPrefs.SetString(PendKey(Arena), "1");
            }
        }

        // ---------------- fila de pendentes (offline → envia quando voltar) ----------------
        private static string PendKey(string board) => "Jaltevel.Rank.Pend." + board;
        private static void SetPending(string board, double score, string meta)
        {
            // Stored as "score|meta" with invariant culture. TrySendPending splits at the first
            // '|', and the score text contains none, so a '|' inside the JSON survives.
            PlayerPrefs.SetString(PendKey(board), score.ToString(CultureInfo.InvariantCulture) + "|" + meta);
            PlayerPrefs.Save();
        }
        private static async void TrySendPending(string board)
        {
            // Returns without touching the queue when there is no provider or another send is
            // running.
            IRankProvider p = P; if (p == null || sending) return;
            string pend = PlayerPrefs.GetString(PendKey(board), "");
            if (string.IsNullOrEmpty(pend)) return;
            sending = true;
            try
            {
                await Ensure();
                // Arena sends the current stored totals rather than anything parsed from the
                // pending value.
                if (board == Arena)
                {
                    ArenaMeta m = LocalArena();
                    await p.Submit(Arena, m.points, JsonUtility.ToJson(m));
                }
                else
                {
                    // If there is no '|' or the score fails to parse, nothing is submitted, but
                    // the key is still deleted below and the entry is dropped.
                    int bar = pend.IndexOf('|');
                    double sc;
                    if (bar > 0 && double.TryParse(pend.Substring(0, bar), NumberStyles.Float, CultureInfo.InvariantCulture, out sc))
                        await p.Submit(board, sc, pend.Substring(bar + 1));
                }
                PlayerPrefs.DeleteKey(PendKey(board));
                PlayerPrefs.Save();
                // Invalidation makes the next DrawBoard reload and show the newly sent score.
                Invalidate(board);
            }
            catch (Exception e) { Debug.LogWarning("[Ranking] " + board + ": envio adiado (" + e.Message + ")"); }
            finally { sending = false; }
        }

        /// <summary>
        /// Every network path awaits RoomService.EnsureServices through this helper before calling
        /// the provider.
        /// </summary>
        private static System.Threading.Tasks.Task Ensure() { return RoomService.EnsureServices(); }

        // ---------------- cache/armazenamento local ----------------
        [Serializable] private class LocalEntry { public double score; public string meta; public long t; }
        [Serializable] private class LocalList { public List<LocalEntry> list = new List<LocalEntry>(); }
        private static string LocalKey(string board) => "Jaltevel.Rank.Local." + board;
        /// <summary>
        /// Missing or unparsable JSON yields an empty list, so callers never receive null.
        /// </summary>
        private static LocalList ReadLocal(string board)
        {
            try
            {
                string json = PlayerPrefs.GetString(LocalKey(board), "");
                var l = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<LocalList>(json);
                return l ?? new LocalList();
            }
            catch { return new LocalList(); }
        }
        /// <summary>
        /// The list is sorted by score descending and capped at 10. An eleventh entry is dropped
        /// even if it is the new one, and a new entry ranks after an equal existing score only by
        /// sort order.
        /// </summary>
        private static void AddLocal(string board, double score, string meta, bool replace = false)
        {
            LocalList l = ReadLocal(board);
            if (replace) l.list.Clear();
            l.list.Add(new LocalEntry { score = score, meta = meta, t = DateTime.UtcNow.Ticks });
            l.list.Sort((a, b) => b.score.CompareTo(a.score));
            if (l.list.Count > 10) l.list.RemoveRange(10, l.list.Count - 10);
            PlayerPrefs.SetString(LocalKey(board), JsonUtility.ToJson(l));
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Returns the highest local score, because AddLocal keeps the list sorted, or null when
        /// the list is empty.
        /// </summary>
        private static LocalEntry BestLocal(string board)
        {
            LocalList l = ReadLocal(board);
            return l.list.Count > 0 ? l.list[0] : null;
        }
        /// <summary>
        /// Default ArenaMeta, with all counts zero, when nothing is saved or the JSON cannot be
        /// read.
        /// </summary>
        private static ArenaMeta LocalArena()
        {
            try { string j = PlayerPrefs.GetString("Jaltevel.Rank.ArenaTotals", ""); var m = string.IsNullOrEmpty(j) ? null : JsonUtility.FromJson<ArenaMeta>(j); return m ?? new ArenaMeta(); }
            catch { return new ArenaMeta(); }
        }
        private static void SaveLocalArena(ArenaMeta m) { PlayerPrefs.SetString("Jaltevel.Rank.ArenaTotals", JsonUtility.ToJson(m)); PlayerPrefs.Save(); }

        /// <summary>
        /// Every local row is marked as the player's own and named MyName, unless its metadata
        /// carries a name. Rank stays 0, so DrawRow numbers it by position.
        /// </summary>
        private static List<RankRow> LocalRows(string board)
        {
            var rows = new List<RankRow>();
            foreach (var e in ReadLocal(board).list)
            {
                var r = new RankRow { score = e.score, me = true, name = MyName };
                FillFromMeta(board, r, e.meta);
                rows.Add(r);
            }
            return rows;
        }

        /// <summary>Preenche personagem/tempo/vitórias a partir do metadata do score.</summary>
        public static void FillFromMeta(string board, RankRow r, string meta)
        {
            // Rows without metadata keep whatever name and score they already have.
            if (string.IsNullOrEmpty(meta)) return;
            try
            {
                if (board == Arena)
                {
                    ArenaMeta a = JsonUtility.FromJson<ArenaMeta>(meta);
                    if (a == null) return;
                    if (!string.IsNullOrEmpty(a.name)) r.name = CleanName(a.name);
                    // Shows the best win time when one exists, otherwise the last match duration.
                    r.seconds = a.bestWinSec > 0 ? a.bestWinSec : a.lastSec;
                    r.extra = a.wins + "V / " + a.losses + "D";
                }
                else
                {
                    SurvMeta s = JsonUtility.FromJson<SurvMeta>(meta);
                    if (s == null) return;
                    if (!string.IsNullOrEmpty(s.name)) r.name = CleanName(s.name);
                    r.seconds = s.sec;
                    // Example: ch "X", st "Y", endless true gives "X · Y · ∞". An empty stage
                    // omits its separator.
                    r.extra = s.ch + (string.IsNullOrEmpty(s.st) ? "" : " · " + s.st) + (s.endless ? " · ∞" : "");
                }
            }
            catch { /* meta antigo/corrompido: ignora */ }
        }

        // ---------------- busca (assíncrona, com cache) ----------------
        private class Board { public List<RankRow> rows; public RankRow mine; public bool loading; public bool failed; public float at = -999f; }
        private static Board Get(string board) { if (!boards.TryGetValue(board, out Board b)) boards[board] = b = new Board(); return b; }
        /// <summary>
        /// Only the timestamp is reset, so DrawBoard keeps showing the old rows until the reload
        /// completes.
        /// </summary>
        private static void Invalidate(string board) { Get(board).at = -999f; }

        /// <summary>
        /// With no provider, local rows come back synchronously. While a fetch is running the
        /// callback is dropped, not queued. Cached rows younger than CacheSeconds are returned
        /// immediately.
        /// </summary>
        public static void Fetch(string board, Action<List<RankRow>, RankRow> cb = null)
        {
            Board b = Get(board);
            if (P == null) { cb?.Invoke(LocalRows(board), null); return; }
            if (b.loading) return;
            if (b.rows != null && Time.realtimeSinceStartup - b.at < CacheSeconds) { cb?.Invoke(b.rows, b.mine); return; }
            FetchAsync(board, b, cb);
        }
        private static async void FetchAsync(string board, Board b, Action<List<RankRow>, RankRow> cb)
        {
            b.loading = true;
            try
            {
                await Ensure();
                TrySendPending(board); // garante que o meu resultado está na nuvem antes de ler
                IRankProvider p = P;
                List<RankRow> top = await p.Top(board, TopLimit);
                RankRow mine = null;
                // Failing to read the player's own row does not fail the whole fetch; the top list
                // is still kept.
                try { mine = await p.Mine(board); } catch { mine = null; }
                if (mine != null)
                {
                    mine.me = true;
                    // Matching on playerId marks the player's own line inside the top list so
                    // DrawRow highlights it.
                    foreach (var t in top) if (t.playerId == mine.playerId) t.me = true;
                }
                // On an exception this assignment is skipped, so rows from an earlier successful
                // fetch are kept.
                b.rows = top; b.mine = mine; b.failed = false;
            }
            catch (Exception e) { Debug.LogWarning("[Ranking] " + board + ": " + e.Message); b.failed = true; }
            finally { b.loading = false; b.at = Time.realtimeSinceStartup; }
            // The callback runs once the fetch ends. If it failed with no earlier rows, it
            // receives the local list.
            cb?.Invoke(b.rows ?? LocalRows(board), b.mine);
        }

        // =============================================================
        // Janela / desenho (reaproveita Gui do jogo)
        // =============================================================
        public static string WindowBoard;

        /// <summary>Duração legível: "mm:ss" ou "hh:mm:ss".</summary>
        public static string Duration(float s)
        {
            // Example: 3725 s gives "1:02:05" and 125 s gives "2:05". Zero or negative durations
            // show a dash.
            if (s <= 0f) return "—";
            int t = Mathf.RoundToInt(s);
            return t >= 3600 ? (t / 3600) + ":" + ((t / 60) % 60).ToString("00") + ":" + (t % 60).ToString("00")
                             : (t / 60) + ":" + (t % 60).ToString("00");
        }
        /// <summary>
        /// Rounds and groups thousands with dots. Example: 1234567.6 gives "1.234.568".
        /// </summary>
        private static string ScoreText(double s) => ((long)Math.Round(s)).ToString("#,0", CultureInfo.InvariantCulture).Replace(',', '.');

        /// <summary>Desenha o quadro no retângulo (já dentro do vidro) — cabeçalho + lista rolável.</summary>
        public static void DrawBoard(Rect r, string board)
        {
            Board b = Get(board);
            bool online = P != null;
            // Called on every GUI pass. It starts a fetch when rows are missing or older than
            // CacheSeconds and none is already loading.
            if (online && !b.loading && (b.rows == null || Time.realtimeSinceStartup - b.at > CacheSeconds)) Fetch(board);
            List<RankRow> rows = (online && b.rows != null) ? b.rows : LocalRows(board);
            bool arena = board == Arena;

            // colunas
            float x = r.x, w = r.width;
            // Example: width 800 gives cExtra = clamp(208,110,240) = 208 and cName =
            // 800-56-120-86-208-16 = 314. The 16 px is the gap before the extra column used in the
            // header and in DrawRow.
            float cRank = 56f, cScore = 120f, cTime = 86f, cExtra = Mathf.Clamp(w * 0.26f, 110f, 240f);
            float cName = w - cRank - cScore - cTime - cExtra - 16f;
            // cabeçalho
            Rect head = new Rect(x, r.y, w, 26f);
            Gui.RoundRect(head, new Color(1f, 1f, 1f, 0.06f), 6f);
            Color hc = new Color(1f, 1f, 1f, 0.6f);
            Gui.Text(new Rect(x, head.y, cRank, 26f), "#", 13, hc, TextAnchor.MiddleCenter);
            Gui.Text(new Rect(x + cRank, head.y, cName, 26f), "JOGADOR", 13, hc, TextAnchor.MiddleLeft);
            Gui.Text(new Rect(x + cRank + cName, head.y, cScore, 26f), "PONTOS", 13, hc, TextAnchor.MiddleRight);
            Gui.Text(new Rect(x + cRank + cName + cScore, head.y, cTime, 26f), arena ? "MELHOR" : "TEMPO", 13, hc, TextAnchor.MiddleRight);
            Gui.Text(new Rect(x + cRank + cName + cScore + cTime + 16f, head.y, cExtra, 26f), arena ? "V / D" : "PERSONAGEM", 13, hc, TextAnchor.MiddleLeft);
            float listY = head.yMax + 6f;
            // estado / aviso
            string note = null;
            // Only one note is shown: offline first, then loading, then failure. The last two
            // appear only while no online rows exist.
            if (!online) note = "Ranking online indisponível — mostrando os seus recordes neste PC";
            else if (b.loading && b.rows == null) note = "Carregando o ranking...";
            else if (b.failed && b.rows == null) note = "Sem conexão com o ranking — mostrando os seus recordes neste PC";
            if (note != null)
            {
                Gui.Text(new Rect(x, listY, w, 22f), note, 13, new Color(1f, 0.85f, 0.55f, 0.9f), TextAnchor.MiddleCenter);
                listY += 26f;
            }
            float footH = 30f;
            // The list area ends footH above the bottom, leaving room for the footer line.
            Rect area = new Rect(x, listY, w, r.yMax - listY - footH);
            if (rows.Count == 0)
            {
                Gui.Text(area, b.loading ? "..." : "Ninguém no ranking ainda. Seja o primeiro!", 16, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleCenter);
            }
            else
            {
                float rowH = 38f, total = rows.Count * rowH;
                // Example: 20 rows take 760 px. In a 400 px area the scroll is clamped to 0–360.
                float maxScroll = Mathf.Max(0f, total - area.height);
                float sy; scroll.TryGetValue(board, out sy);
                Event e = Event.current;
                // Each wheel unit scrolls 22 px, and only when the mouse is over the list. The
                // event is marked used.
                if (e.type == EventType.ScrollWheel && area.Contains(e.mousePosition)) { sy += e.delta.y * 22f; e.Use(); }
                sy = Mathf.Clamp(sy, 0f, maxScroll);
                scroll[board] = sy;
                GUI.BeginGroup(area);
                for (int i = 0; i < rows.Count; i++)
                {
                    // Row positions are relative to the group started at the list area. Rows lying
                    // wholly above or below it are skipped.
                    float ry = i * rowH - sy;
                    if (ry + rowH < 0f || ry > area.height) continue;
                    DrawRow(new Rect(0f, ry, w, rowH - 4f), rows[i], i, online, cRank, cName, cScore, cTime, cExtra);
                }
                GUI.EndGroup();
            }
            // rodapé: a minha posição
            Rect foot = new Rect(x, r.yMax - footH + 4f, w, footH - 4f);
            string me;
            // Footer priority: online own rank, then "not ranked" once online rows exist,
            // otherwise the local best or a prompt to play.
            if (online && b.mine != null) me = "Sua posição: #" + b.mine.rank + "   ·   " + ScoreText(b.mine.score) + " pontos";
            else if (online && b.rows != null) me = "Você ainda não está no ranking";
            else { LocalEntry be = BestLocal(board); me = be != null ? "Seu recorde: " + ScoreText(be.score) + " pontos" : "Jogue uma partida para entrar no ranking"; }
            Gui.Text(foot, me, 15, MeCol, TextAnchor.MiddleCenter, 1);
        }

        private static void DrawRow(Rect rr, RankRow row, int i, bool online, float cRank, float cName, float cScore, float cTime, float cExtra)
        {
            // Provider rows carry a 1-based rank. Local rows have 0, so their list index plus one
            // is shown.
            int rank = row.rank > 0 ? row.rank : i + 1;
            // Only ranks 1–3 get a medal colour. Color.clear has zero alpha, which the checks
            // below use to mean no medal.
            Color medal = rank == 1 ? Gold : rank == 2 ? Silver : rank == 3 ? Bronze : Color.clear;
            Color bg = row.me ? new Color(MeCol.r, MeCol.g, MeCol.b, 0.16f) : new Color(1f, 1f, 1f, (i % 2 == 0) ? 0.045f : 0.02f);
            Gui.RoundRect(rr, bg, 7f);
            if (row.me) Gui.RoundFrame(rr, new Color(MeCol.r, MeCol.g, MeCol.b, 0.6f), 1.5f, 7f);
            // medalha / posição
            Rect rankR = new Rect(rr.x, rr.y, cRank, rr.height);
            if (medal.a > 0f)
            {
                Rect m = new Rect(rankR.center.x - 14, rankR.center.y - 14, 28, 28);
                Gui.SoftGlow(m, new Color(medal.r, medal.g, medal.b, 0.35f), 6f);
                Gui.RoundRect(m, medal, 14f);
                Gui.RoundFrame(m, new Color(1, 1, 1, 0.55f), 1.5f, 14f);
                Gui.Text(m, rank.ToString(), 15, new Color(0.18f, 0.12f, 0.05f), TextAnchor.MiddleCenter);
            }
            else Gui.Text(rankR, online || row.rank > 0 ? "#" + rank : (i + 1) + "º", 15, new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, 1);
            // avatar (cor derivada do nome) + nome
            float nx = rr.x + cRank;
            Rect av = new Rect(nx, rr.center.y - 13, 26, 26);
            Color ac = AvatarColor(row.name);
            Gui.RoundRect(av, ac, 13f);
            Gui.RoundFrame(av, new Color(1, 1, 1, 0.5f), 1f, 13f);
            // The first character of the name, upper-cased, or "?" for an empty name.
            string letter = string.IsNullOrEmpty(row.name) ? "?" : row.name.Substring(0, 1).ToUpperInvariant();
            Gui.Text(av, letter, 14, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(nx + 34f, rr.y, cName - 38f, rr.height), row.name, 16, row.me ? MeCol : Color.white, TextAnchor.MiddleLeft, 1);
            // pontos / tempo / extra
            float sx = rr.x + cRank + cName;
            Gui.Text(new Rect(sx, rr.y, cScore, rr.height), ScoreText(row.score), 17, medal.a > 0f ? medal : new Color(1f, 0.95f, 0.8f), TextAnchor.MiddleRight, 1);
            Gui.Text(new Rect(sx + cScore, rr.y, cTime, rr.height), Duration(row.seconds), 15, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleRight, 1);
            Gui.TextFit(new Rect(sx + cScore + cTime + 16f, rr.y, cExtra - 4f, rr.height), row.extra, 14, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleLeft, 0);
        }

        /// <summary>
        /// Hashes the name as h = h*31 + ch in int arithmetic starting from 7, so the same name
        /// always gets the same hue. Example: an empty name keeps h = 7, giving hue 7/997 ≈ 0.007.
        /// </summary>
        private static Color AvatarColor(string name)
        {
            int h = 7;
            if (!string.IsNullOrEmpty(name)) { foreach (char ch in name) h = h * 31 + ch; }
            // Masking the sign bit keeps the value non-negative, and Repeat wraps the division
            // into a hue between 0 and 1.
            return Color.HSVToRGB(Mathf.Repeat((h & 0x7fffffff) / 997f, 1f), 0.55f, 0.75f);
        }

        /// <summary>Abre o quadro de uma janela transparente e rolável.</summary>
        public static void Open(string board) { WindowBoard = board; Invalidate(board); }

        /// <summary>Desenha a janela de ranking (chamado do OnGUI quando WindowBoard != null). Devolve true se ainda aberta.</summary>
        public static bool DrawWindow()
        {
            if (WindowBoard == null) return false;
            float W = Gui.W, H = Gui.H;
            Gui.Rect(new Rect(0, 0, W, H), new Color(0f, 0f, 0f, 0.6f));
            Event e = Event.current;
            // Escape closes the window and consumes the key so other handlers do not see it.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { e.Use(); WindowBoard = null; return false; }
            // The window is capped at 920×660 and keeps at least 20 px of margin on each side of
            // the screen.
            float w = Mathf.Min(920f, W - 40f), h = Mathf.Min(660f, H - 40f);
            Rect win = new Rect(W / 2f - w / 2f, H / 2f - h / 2f, w, h);
            Gui.GlassPanel(win, 22f);
            Gui.OrnateTitle(win.center.x, win.y + 40f, WindowBoard == Arena ? "RANKING · MODO ARENA" : "RANKING · SHARDBASH", 26, 240f, 1f);
            // The board is inset 28 px at the sides and starts below the title. Its height leaves
            // 160 px for the title and the close button.
            DrawBoard(new Rect(win.x + 28f, win.y + 78f, win.width - 56f, win.height - 160f), WindowBoard);
            if (Gui.MenuButton(new Rect(win.center.x - 110f, win.yMax - 70f, 220f, 52f), "FECHAR", null, 0, 18))
                WindowBoard = null;
            return WindowBoard != null;
        }
    }
}
