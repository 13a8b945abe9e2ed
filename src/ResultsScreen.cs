/*
 * Draws an animated end-of-match screen as an overlay: a dimming veil, a title band, a ranked
 * player panel on the left and a level/summary/rewards column on the right. The caller fills the
 * public fields and lists (Clear, then AddStat, AddReward and AddItem), then calls Draw once per
 * GUI pass. Every fade and slide comes from the seconds since shownAt, so the reveal runs as one
 * timeline: veil and title, then the panels, rows and stats, and last the rewards and level-up
 * badge. Draw returns a button strip that Btn splits into equal slots. hoverLabel is cleared at
 * the start of each Draw, set while rewards are drawn, and read at the end of the same pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Tela rica de resultado de partida, compartilhada por todos os modos (PvP, PvE e raid). Desenha por cima do mundo com uma IMGUI própria — a mesma família visual do Menu. Não tem estado de rede: quem usa decide quando mostrar e posiciona os botões com o retângulo devolvido por Draw().
    public class ResultsScreen
    {
        /// <summary>
        /// One line of the player ranking. Rows are shown by descending sort, not in list order.
        /// vals are matched to cols by index, and values past cols.Length are not drawn. me adds a
        /// gold frame and a stronger stripe, gone multiplies name, portrait and values by 0.45
        /// alpha, mvp puts a crown after the name, and color tints the stripe, portrait frame and
        /// sub line.
        /// </summary>
        public class Row
        {
            public string name;
            public string sub;
            public Texture portrait;
            public string[] vals;
            public float sort;
            public bool me;
            public bool gone;
            public bool mvp;
            public Color color = Color.white;
        }

        /// <summary>
        /// One line of the match summary. icon is optional, value is drawn with translation
        /// suspended, and color tints both icon and value.
        /// </summary>
        public class Stat
        {
            public string icon;
            public string label;
            public string value;
            public Color color = Color.white;
        }

        /// <summary>
        /// One reward cell. When item is set, ItemIcons.Slot draws it and tex and icon are ignored.
        /// Otherwise tex is drawn if present, else the icon glyph. label is shown only as the hover
        /// tooltip.
        /// </summary>
        public class Reward
        {
            public Item item;
            public Texture tex;
            public string icon;
            public string count;
            public string label;
            public Color color = Color.white;
        }

        // resultado principal: Victory / Defeat / Draw
        public int outcome = 1;
        public string title;       // título explícito (ex.: "NÍVEL COMPLETO" no PvE); se nulo, deriva do resultado
        public string mode;        // sub-rótulo do título (modo da partida)
        public string sub;         // linha de detalhe abaixo do título

        public string rowsTitle = "JOGADORES";
        public string[] cols = new string[0];
        public readonly List<Row> rows = new List<Row>();

        public readonly List<Stat> stats = new List<Stat>();
        public string totalLabel;   // ex.: ESTE PERSONAGEM
        public string totalValue;   // ex.: "+5.400"

        public readonly List<Reward> rewards = new List<Reward>();
        public string rewardsNote;  // observação sob os prêmios
        public string rewardsEmpty; // quando não há prêmio: explica o porquê (baixa posição, sem combate…)

        // bloco de nível (progressão do personagem — PvE/raid)
        public bool showLevel;
        /// <summary>
        /// levelFrom is the level before the match. A gap between it and level drives the level-up
        /// badge and the number of times the XP bar wraps.
        /// </summary>
        public int level = 1, levelFrom = 1;
        public int xpGain;
        /// <summary>
        /// xpFracFrom is where the fill starts and xpFrac is where it ends within the final level.
        /// Both are fractions of a single bar.
        /// </summary>
        public float xpFrac, xpFracFrom; // progresso da barra de XP (0..1) antes/depois
        public string levelName;
        public string xpText;

        /// <summary>
        /// A negative value means not shown yet. The first Draw stamps it with the current unscaled
        /// time, and every animation is timed from that moment.
        /// </summary>
        public float shownAt = -1f;
        /// <summary>
        /// Set during DrawSummary when the pointer is over a labelled reward, then used by Draw to
        /// paint the tooltip after both panels so it is on top.
        /// </summary>
        string hoverLabel;
        Color hoverColor;

        public static readonly Color WinC  = new Color(1.00f, 0.84f, 0.36f);
        public static readonly Color LoseC = new Color(1.00f, 0.44f, 0.42f);
        public static readonly Color DrawC = new Color(0.82f, 0.90f, 1.00f);
        /// <summary>
        /// Badge colours for ranks 1 to 3. Rank 4 and below use a fixed grey.
        /// </summary>
        static readonly Color[] Medal = { new Color(1.0f,0.80f,0.30f), new Color(0.80f,0.86f,0.95f), new Color(0.88f,0.58f,0.36f) };

        /// <summary>
        /// shownAt, mode, cols, outcome and the level numbers are not reset here. The entrance
        /// animation replays only if shownAt is set below zero again.
        /// </summary>
        public void Clear() { rows.Clear(); stats.Clear(); rewards.Clear(); title = null; sub = null; totalLabel = totalValue = rewardsNote = rewardsEmpty = null; showLevel = false; }
        public void AddStat(string icon, string label, string value, Color? c = null) { stats.Add(new Stat { icon = icon, label = label, value = value, color = c ?? Color.white }); }
        public void AddReward(string icon, Color c, string count, string label) { rewards.Add(new Reward { icon = icon, color = c, count = count, label = label }); }
        public void AddReward(Texture tex, Color c, string count, string label) { rewards.Add(new Reward { tex = tex, color = c, count = count, label = label }); }
        /// <summary>
        /// A null item is skipped without adding a cell. The label is the item name and the tint
        /// comes from its rarity, which gives the hover tooltip its colour.
        /// </summary>
        public void AddItem(Item it) { if (it != null) rewards.Add(new Reward { item = it, label = it.name, color = RarityInfo.Color(it.rarity) }); }

        /// <summary>
        /// Reused scratch list so the sort in DrawPlayers does not allocate a new list every frame.
        /// It also leaves the caller's rows order untouched.
        /// </summary>
        readonly List<Row> sorted = new List<Row>();
        /// <summary>
        /// outcome 1 maps to the victory colour, 2 to the draw colour, and any other value to the
        /// defeat colour.
        /// </summary>
        Color Tone => outcome == 1 ? WinC : (outcome == 2 ? DrawC : LoseC);

        // ease-out petit: rápido no começo, assenta no fim
        static float Ease(float k) { k = Mathf.Clamp01(k); return 1f - (1f - k) * (1f - k) * (1f - k); }

        // traço que se apaga para os lados a partir do centro
        static void FadeLine(float cx, float y, float half, Color c, float th = 1.5f)
        {
            // Draws 14 segments on each side of cx, each half/14 wide. Alpha steps from c.a at the
            // centre down to c.a/14 at the ends. The extra half pixel on each width overlaps
            // neighbouring segments so no gaps show between them.
            const int S = 14;
            for (int i = 0; i < S; i++)
            {
                float a = c.a * (1f - i / (float)S), w = half / S;
                Gui.Rect(new Rect(cx + i * w, y, w + 0.5f, th), new Color(c.r, c.g, c.b, a));
                Gui.Rect(new Rect(cx - (i + 1) * w, y, w + 0.5f, th), new Color(c.r, c.g, c.b, a));
            }
        }
        // losango (diamante) desenhado em degraus — ornamento barato em Gui.Rect
        static void Diamond(Vector2 c, float s, Color col)
        {
            // Stacks four centred rects that trade width for height: s wide by s/4 high up to s/4
            // wide by s high. Alphas are 0.3, 0.5, 0.7 and 0.9 of col.a. Where they overlap, the
            // centre is brighter, which gives the stepped diamond shape.
            const int N = 4;
            for (int i = 0; i < N; i++)
            {
                float w = s * (N - i) / N, h = s * (i + 1) / N;
                Gui.Rect(new Rect(c.x - w / 2f, c.y - h / 2f, w, h), new Color(col.r, col.g, col.b, col.a * (0.3f + 0.2f * i)));
            }
        }

        // Desenha a tela inteira e devolve o retângulo dos botões para o chamador posicionar os dele (ver Btn).
        public Rect Draw()
        {
            // Unscaled time keeps the timeline running even when Time.timeScale is zero. Ease
            // clamps its input, so before a step's start time its value is 0. Example: at t =
            // 0.175 the veil is Ease(0.5) = 1 - 0.5³ = 0.875.
            if (shownAt < 0) shownAt = Time.unscaledTime;
            float t = Time.unscaledTime - shownAt;
            float W = Gui.W, H = Gui.H;
            Color tone = Tone;
            // Cleared before the panels draw, so a tooltip from the previous frame disappears as
            // soon as the pointer leaves the reward.
            hoverLabel = null;

            // véu de cinema (entra rápido), com carbono por baixo
            float veil = Ease(t / 0.35f);
            Gui.Rect(new Rect(0, 0, W, H), new Color(0f, 0f, 0.02f, 0.22f * veil));
            Gui.VGrad(new Rect(0, 0, W, H * 0.4f), new Color(0f, 0f, 0.03f, 0.78f * veil), new Color(0, 0, 0f, 0f));
            Gui.VGrad(new Rect(0, H * 0.6f, W, H * 0.4f), new Color(0, 0, 0f, 0f), new Color(0f, 0f, 0.03f, 0.82f * veil));

            DrawTitle(t, tone);

            // ---- corpo: de um lado os jogadores; de outro resumo + recompensas
            float top = H * 0.29f;
            // The body stops 126 px above the bottom. The button strip returned below starts at H
            // - 108, so the two never overlap.
            float bottom = H - 126f;
            float lw = Mathf.Min(660f, W * 0.41f);
            float rw = Mathf.Min(480f, W * 0.31f);
            DrawPlayers(new Rect(34, top, lw, bottom - top), t);
            // The left panel is capped at 660 px or 41% of the width, and the right one at 480 px
            // or 31%. Both sit 34 px from their screen edges, and the gap between them stays
            // empty.
            DrawSummary(new Rect(W - 34 - rw, top, rw, bottom - top), t, tone);

            // tooltip do ícone de recompensa sob o ponteiro (fora do véu)
            if (hoverLabel != null)
            {
                Vector2 m = Event.current.mousePosition;
                float w = Gui.TextWidth(Loc.T(hoverLabel), 15) + 24f;
                // Placed 16 px right of the pointer and 38 px above it. The x is clamped so the
                // box stays 8 px inside the right edge.
                Rect tr = new Rect(Mathf.Min(m.x + 16f, W - w - 8f), m.y - 38f, w, 30f);
                Gui.RoundRect(tr, new Color(0.05f, 0.06f, 0.10f, 0.95f), 8f);
                Gui.RoundFrame(tr, new Color(hoverColor.r, hoverColor.g, hoverColor.b, 0.8f), 1.5f, 8f);
                Gui.Text(tr, hoverLabel, 15, hoverColor);
            }

            float bw = 420f; // botões centralizados na faixa de baixo; quem chamou usa o Rect devolvido
            // An 840 px strip centred horizontally, 64 px high. Example: with W = 1920 it spans x
            // = 540 to 1380.
            return new Rect(W / 2f - bw, H - 108f, bw * 2f, 64f);
        }

        // Posicionamento dos botões devolvidos por Draw(): n botões lado a lado na faixa inferior
        public static Rect Btn(Rect area, int i, int n, float w = 250f, float gap = 16f)
        {
            // Total width of n slots plus the gaps between them, centred on the area. Example with
            // the default sizes and n = 2: total = 516, so slot 0 starts at centre - 258 and slot
            // 1 at centre + 8. Each slot is inset 4 px top and bottom.
            float total = n * w + (n - 1) * gap;
            return new Rect(area.center.x - total / 2f + i * (w + gap), area.y + 4f, w, area.height - 8f);
        }

        /// <summary>
        /// Draws the title band centred at 13.5% of the screen height. It fades in over 0.4 s, and
        /// the glow pulses through breathe. The two light lines grow outward from 0.1 s to 0.7 s,
        /// and the diamonds ride the ends of the upper line. An explicit title overrides the
        /// outcome word. The font shrinks from 90 to 74 as pop goes from 1.22 to 1.
        /// </summary>
        void DrawTitle(float t, Color tc)
        {
            float W = Gui.W, H = Gui.H;
            float cx = W / 2f;
            float ty = H * 0.135f;

            float intro = Ease(t / 0.4f);
            float breathe = 0.5f + 0.5f * Mathf.Sin(t * 1.6f);

            // clarão aveludado atrás do título (camadas com queda macia, não anel estourado)
            Gui.RadialGlow(new Rect(cx - 560, ty - 120, 1120, 240), new Color(tc.r, tc.g, tc.b, (0.20f + 0.06f * breathe) * intro));
            // placa levemente mais escura para o texto contrastar; some nas bordas
            Gui.Rect(new Rect(0, ty - 66, W, 132), new Color(0f, 0f, 0.02f, 0.38f * intro));
            // traços do embutimento (linhas de luz que se apagam, como o rótulo do menu)
            float half = 560f * Ease((t - 0.1f) / 0.6f);
            FadeLine(cx, ty - 66f, half, new Color(tc.r, tc.g, tc.b, 0.85f * intro), 2f);
            FadeLine(cx, ty + 64f, half * 0.8f, new Color(tc.r, tc.g, tc.b, 0.5f * intro), 1.5f);

            // rótulo-sub do modo
            if (!string.IsNullOrEmpty(mode))
                Gui.Text(new Rect(0, ty - 60, W, 22), mode, 15, new Color(Mathf.Lerp(tc.r, 1f, 0.5f), Mathf.Lerp(tc.g, 1f, 0.5f), Mathf.Lerp(tc.b, 1f, 0.5f), 0.9f * intro), TextAnchor.MiddleCenter);

            // o resultado: surge maior e assenta no tamanho final
            string word = !string.IsNullOrEmpty(title) ? title : (outcome == 1 ? "VITÓRIA" : (outcome == 2 ? "EMPATE" : "DERROTA"));
            // At t = 0, pop is 1.22 and fs = round(74 × 1.22) = 90. After 0.38 s the size settles
            // at 74.
            float pop = 1f + 0.22f * (1f - Ease(t / 0.38f));
            int fs = Mathf.RoundToInt(74f * pop);
            Titles.VoxelText(new Rect(0, ty - 48, W, 92), Loc.T(word).ToUpperInvariant(), fs, tc, intro, 4, TextAnchor.MiddleCenter, false);
            // pingentes nas pontas do traço superior
            Diamond(new Vector2(cx - half, ty - 65f), 9f, new Color(tc.r, tc.g, tc.b, 0.8f * intro));
            // Both diamonds use half, so they sit at the tips of the upper line while it grows.
            Diamond(new Vector2(cx + half, ty - 65f), 9f, new Color(tc.r, tc.g, tc.b, 0.8f * intro));

            // detalhe abaixo
            if (!string.IsNullOrEmpty(sub))
                Gui.TextFit(new Rect(cx - 520, ty + 70, 1040, 26), sub, 18, new Color(1f, 1f, 1f, 0.88f * intro), TextAnchor.MiddleCenter);

            // selo de subida de nível (PvE), voando do topo
            if (showLevel && level > levelFrom)
            {
                // The badge appears only on a level gain and starts at 0.9 s. Below k = 0.01 it is
                // skipped entirely. It slides 12 px down into place as k reaches 1.
                float k = Ease((t - 0.9f) / 0.4f);
                if (k > 0.01f)
                {
                    Rect r = new Rect(cx - 170, ty - 112 - (1f - k) * 12f, 340, 40);
                    Gui.SoftGlow(r, new Color(0.50f, 1f, 0.60f, 0.25f * k), 10f);
                    Gui.RoundRect(r, new Color(0.05f, 0.12f, 0.08f, 0.9f * k), 20f);
                    Gui.RoundFrame(r, new Color(0.55f, 1f, 0.65f, 0.85f * k), 1.5f, 20f);
                    Gui.Glyph(new Rect(r.x + 14, r.y + 10, 20, 20), "crown", new Color(0.60f, 1f, 0.70f, k));
                    Gui.Text(new Rect(r.x + 40, r.y, r.width - 52, r.height), "SUBIU DE NÍVEL!  •  nível " + level, 17, new Color(0.85f, 1f, 0.88f, k), TextAnchor.MiddleCenter);
                }
            }
        }

        /// <summary>
        /// Sorts a copy of rows by descending sort and sizes the rows to fit the panel height. It
        /// then draws each row with its rank badge, portrait or initial, name, optional crown and
        /// sub line, and right-aligned value columns. Rows enter one by one, 0.08 s apart. Nothing
        /// is drawn, not even the panel, when rows is empty.
        /// </summary>
        void DrawPlayers(Rect p, float t)
        {
            if (rows.Count == 0) return;
            sorted.Clear(); sorted.AddRange(rows);
            sorted.Sort((x, y) => y.sort.CompareTo(x.sort));

            // More than two columns use narrower 84 px columns, leaving more room for the name.
            float colW = cols.Length > 2 ? 84f : 104f;
            float header = 40f, rowGap = 6f;
            // Splits the height left after the 40 px header and 20 px margin, clamped to 40..66.
            // Example: p.height = 500 with 5 rows gives 88 - 6 = 82, which clamps to 66. With 12
            // rows the height is clamped to 40, and panelH can then exceed p.height.
            float rowH = Mathf.Clamp((p.height - header - 20f) / Mathf.Max(1, sorted.Count) - rowGap, 40f, 66f);
            float panelH = header + sorted.Count * (rowH + rowGap) + 14f;
            Rect r = new Rect(p.x, p.y, p.width, panelH);

            float pe = Ease((t - 0.2f) / 0.4f);
            // The panel slides in from 50 px to the left, starting at 0.2 s.
            float slideX = (1f - pe) * -50f;
            r.x += slideX;
            // sombra
            Gui.RoundRect(new Rect(r.x + 3, r.y + 7, r.width, r.height), new Color(0, 0, 0, 0.30f * pe), 10f);
            Gui.VGrad(r, new Color(0.13f, 0.16f, 0.23f, 0.9f * pe), new Color(0.06f, 0.08f, 0.12f, 0.9f * pe), 10f);
            Gui.RoundFrame(r, new Color(0.55f, 0.62f, 0.75f, 0.35f * pe), 1f, 10f);

            // título da coluna
            Gui.Glyph(new Rect(r.x + 16, r.y + 12, 18, 18), "party", new Color(1f, 0.85f, 0.55f, pe));
            Gui.Text(new Rect(r.x + 42, r.y + 4, 240, 32), rowsTitle, 15, new Color(1f, 0.88f, 0.62f, pe), TextAnchor.MiddleLeft);
            // cabeçalhos das colunas, alinhados à direita
            for (int c = 0; c < cols.Length; c++)
                Gui.Text(new Rect(r.xMax - 14 - (cols.Length - c) * colW, r.y + 4, colW, 32), cols[c], 13, new Color(1f, 1f, 1f, 0.60f * pe), TextAnchor.MiddleRight, 0);
            Gui.Rect(new Rect(r.x + 12, r.y + header - 3, r.width - 24, 1), new Color(1f, 1f, 1f, 0.12f * pe));

            float y = r.y + header + 4f;
            for (int i = 0; i < sorted.Count; i++)
            {
                Row s = sorted[i];
                float k = Ease((t - 0.3f - i * 0.08f) / 0.35f);
                // Rows not yet visible still advance y, so later rows keep their final positions.
                if (k <= 0.01f) { y += rowH + rowGap; continue; }
                Rect row = new Rect(r.x + 10f - (1f - k) * 40f, y, r.width - 20f, rowH);
                Color sc = s.color;
                // Departed players are dimmed through this factor. It applies to the side bar,
                // portrait, name, sub line and values, but not to the background stripe.
                float dim = s.gone ? 0.45f : 1f;

                Gui.RoundRect(row, new Color(0.03f, 0.04f, 0.07f, 0.7f * k), 8f);
                // faixa elemental (16-bit: blocos que sumimem, sem faixa contínua barata)
                for (int b = 0; b < 8; b++)
                    Gui.Rect(new Rect(row.x + b * row.width * 0.06f, row.y + 1f, row.width * 0.06f + 0.5f, row.height - 2f),
                             new Color(sc.r, sc.g, sc.b, (s.me ? 0.24f : 0.14f) * (1f - b / 8f) * k));
                Gui.Rect(new Rect(row.x, row.y + 4, 3, row.height - 8), new Color(sc.r, sc.g, sc.b, 0.9f * k * dim));
                if (s.me) Gui.RoundFrame(row, new Color(1f, 0.85f, 0.45f, 0.75f * k), 1.5f, 8f);

                // medalha de posição
                float disc = Mathf.Min(30f, rowH - 14f);
                Rect mr = new Rect(row.x + 12, row.center.y - disc / 2f, disc, disc);
                // i is the position after sorting, so the badge number and colour follow rank, not
                // list order.
                Color mc = i < 3 ? Medal[i] : new Color(0.45f, 0.5f, 0.6f);
                Gui.RoundRect(mr, new Color(mc.r, mc.g, mc.b, 0.95f * k), disc / 2f);
                Gui.RoundFrame(mr, new Color(1f, 1f, 1f, 0.45f * k), 1f, disc / 2f);
                Gui.Text(mr, (i + 1).ToString(), Mathf.RoundToInt(disc * 0.55f), new Color(0.10f, 0.08f, 0.05f, k), TextAnchor.MiddleCenter, 0);

                // retrato
                float av = rowH - 10f;
                Rect ar = new Rect(mr.xMax + 10f, row.center.y - av / 2f, av, av);
                Gui.RoundRect(ar, new Color(sc.r * 0.25f, sc.g * 0.25f, sc.b * 0.30f, 0.95f * k), 8f);
                if (s.portrait != null)
                {
                    Color prev = GUI.color; GUI.color = new Color(1, 1, 1, k * dim);
                    GUI.DrawTexture(ar, s.portrait, ScaleMode.ScaleToFit, true);
                    GUI.color = prev;
                }
                else Gui.Text(ar, string.IsNullOrEmpty(s.name) ? "?" : s.name.Substring(0, 1).ToUpperInvariant(), Mathf.RoundToInt(av * 0.48f), new Color(1, 1, 1, k * dim), TextAnchor.MiddleCenter);
                Gui.RoundFrame(ar, new Color(sc.r, sc.g, sc.b, 0.8f * k), 1.5f, 8f);

                // nome + insígnia de MVP à direita do nome
                float tx = ar.xMax + 12f, tw = row.xMax - 12f - cols.Length * colW - tx;
                // The previous Suspend value is saved and restored, so this stays correct if the
                // caller already had translation suspended.
                bool t16 = Loc.Suspend; Loc.Suspend = true; // nome do jogador: não se traduz
                // The name box is only as wide as the text plus 4 px, up to tw minus 30 px kept
                // for the crown. The crown glyph is placed just after it.
                float nameW = Mathf.Min(tw - (s.mvp ? 30f : 0f), Gui.TextWidth(s.name ?? "", 18) + 4f);
                Gui.TextFit(new Rect(tx, row.y + rowH * 0.08f, nameW, rowH * 0.5f), s.name ?? "?", 18, new Color(1, 1, 1, k * dim), TextAnchor.MiddleLeft);
                Loc.Suspend = t16;
                if (s.mvp) Gui.Glyph(new Rect(tx + nameW + 6f, row.y + rowH * 0.08f + rowH * 0.25f - 9, 18, 18), "crown", new Color(1f, 0.82f, 0.30f, k));
                if (!string.IsNullOrEmpty(s.sub))
                    Gui.TextFit(new Rect(tx, row.y + rowH * 0.50f, tw, rowH * 0.42f), s.sub, 13, new Color(Mathf.Lerp(sc.r, 1f, 0.35f), Mathf.Lerp(sc.g, 1f, 0.35f), Mathf.Lerp(sc.b, 1f, 0.35f), 0.9f * k * dim), TextAnchor.MiddleLeft);

                // colunas de valor, cada uma alinhada à sua borda direita
                if (s.vals != null)
                    for (int c = 0; c < cols.Length && c < s.vals.Length; c++)
                        Gui.Text(new Rect(row.xMax - 4f - (cols.Length - c) * colW, row.y, colW, row.height), s.vals[c], c == 0 ? 19 : 17, new Color(1, 1, 1, (c == 0 ? 1f : 0.85f) * k * dim), TextAnchor.MiddleRight);

                y += rowH + rowGap;
            }
        }

        /// <summary>
        /// Stacks the optional level block, the summary panel and the rewards panel down the right
        /// column. Each panel's height comes from its contents, and y advances past it plus 12 px.
        /// The column slides in from 50 px to the right, starting at 0.25 s. Stats, the total and
        /// reward cells each have their own delayed fade.
        /// </summary>
        void DrawSummary(Rect p, float t, Color tc)
        {
            float pe = Ease((t - 0.25f) / 0.4f);
            float slideX = (1f - pe) * 50f;
            float x = p.x + slideX;
            float w = p.width;
            float y = p.y;

            // ---- nível (PvE)
            if (showLevel)
            {
                Rect lvl = new Rect(x, y, w, 88f);
                Panel(lvl, pe);
                // selo octogonal do número
                Vector2 c = new Vector2(lvl.x + 48f, lvl.center.y);
                Matrix4x4 mtx = GUI.matrix;
                // The pivot is multiplied by Gui.Scale to put it in the same space as the GUI
                // matrix. The matrix is restored before the number, so only the frame is turned
                // 45°.
                GUIUtility.RotateAroundPivot(45f, c * Gui.Scale);
                Rect seal = new Rect(c.x - 23, c.y - 23, 46, 46);
                Gui.RoundRect(seal, new Color(0.08f, 0.10f, 0.16f, 0.95f * pe), 6f);
                Gui.RoundFrame(seal, new Color(1f, 0.85f, 0.45f, 0.9f * pe), 2f, 6f);
                GUI.matrix = mtx;
                Gui.Text(new Rect(c.x - 30, c.y - 16, 60, 32), level.ToString(), 22, new Color(1f, 0.92f, 0.70f, pe), TextAnchor.MiddleCenter, 2);

                Gui.Text(new Rect(lvl.x + 90, lvl.y + 8, w - 100, 22), "NÍVEL DO PERSONAGEM", 12, new Color(1, 1, 1, 0.6f * pe), TextAnchor.MiddleLeft, 0);
                bool t16 = Loc.Suspend; Loc.Suspend = true; // nome do personagem: não se traduz
                Gui.TextFit(new Rect(lvl.x + 90, lvl.y + 26, w - 190, 24), levelName ?? "", 17, new Color(1, 1, 1, pe), TextAnchor.MiddleLeft);
                Loc.Suspend = t16;
                if (xpGain > 0) Gui.Text(new Rect(lvl.xMax - 110, lvl.y + 26, 98, 24), "+" + xpGain.ToString("N0") + " XP", 16, new Color(0.6f, 1f, 0.7f, pe), TextAnchor.MiddleRight);

                Rect bar = new Rect(lvl.x + 90, lvl.y + 56, w - 104, 12);
                float fillK = Ease((t - 0.6f) / 1.4f);
                int gain = level - levelFrom;
                // The animation runs from xpFracFrom to the gained levels plus xpFrac. Example:
                // levelFrom 3, level 4, xpFracFrom 0.8, xpFrac 0.25 gives 0.8 → 1.25. Once v
                // passes 1 the bar wraps and refills from 0 to 0.25.
                float from = xpFracFrom, to = gain + xpFrac;
                float v = Mathf.Lerp(from, to, fillK);
                // With no level gain, the fill is capped at a full bar instead of wrapping.
                float shown = gain > 0 && v >= 1f ? Mathf.Repeat(v, 1f) : Mathf.Min(v, 1f);
                // After 2 s the final fraction is forced exactly, with no leftover from Repeat or
                // Lerp rounding.
                if (fillK >= 1f) shown = xpFrac;
                Gui.RoundRect(bar, new Color(0, 0, 0, 0.55f * pe), 6f);
                if (shown > 0.005f)
                    Gui.VGrad(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * shown), bar.height), new Color(0.70f, 1f, 0.75f, pe), new Color(0.25f, 0.70f, 0.40f, pe), 6f);
                Gui.RoundFrame(bar, new Color(1, 1, 1, 0.20f * pe), 1f, 6f);
                if (!string.IsNullOrEmpty(xpText)) Gui.Text(new Rect(bar.x, bar.yMax, bar.width, 16), xpText, 11, new Color(1, 1, 1, 0.55f * pe), TextAnchor.MiddleRight, 0);

                y += lvl.height + 12f;
            }

            // ---- resumo da partida
            float rowH = 34f;
            // Made up of a 40 px header, 38 px per stat, 46 px for the total line if present, and
            // 8 px padding. Example: three stats and a total give 40 + 114 + 46 + 8 = 208.
            float sumH = 40f + stats.Count * (rowH + 4f) + (totalValue != null ? 46f : 0f) + 8f;
            Rect sum = new Rect(x, y, w, sumH);
            Panel(sum, pe);
            Gui.Glyph(new Rect(sum.x + 16, sum.y + 12, 18, 18), "book", new Color(1f, 0.85f, 0.55f, pe));
            Gui.Text(new Rect(sum.x + 42, sum.y + 4, w - 60, 32), "RESUMO DA PARTIDA", 15, new Color(1f, 0.88f, 0.62f, pe), TextAnchor.MiddleLeft);
            float sy = sum.y + 40f;
            for (int i = 0; i < stats.Count; i++)
            {
                Stat s = stats[i];
                float k = Ease((t - 0.4f - i * 0.06f) / 0.3f);
                Rect rr = new Rect(sum.x + 10f, sy, w - 20f, rowH);
                for (int b = 0; b < 8; b++)
                    Gui.Rect(new Rect(rr.x + b * rr.width / 8f, rr.y, rr.width / 8f + 0.5f, rr.height), new Color(tc.r * 0.35f, tc.g * 0.35f, tc.b * 0.4f, (i % 2 == 0 ? 0.42f : 0.30f) * (1f - b / 10f) * k));
                if (!string.IsNullOrEmpty(s.icon)) Gui.Glyph(new Rect(rr.x + 10, rr.y + 8, 18, 18), s.icon, new Color(s.color.r, s.color.g, s.color.b, k));
                Gui.TextFit(new Rect(rr.x + 36, rr.y, rr.width * 0.6f, rr.height), s.label, 15, new Color(1, 1, 1, 0.85f * k), TextAnchor.MiddleLeft);
                bool t17 = Loc.Suspend; Loc.Suspend = true; // valor já formatado em PT-BR
                Gui.TextFit(new Rect(rr.x + rr.width * 0.5f, rr.y, rr.width * 0.5f - 10, rr.height), s.value, 17, new Color(s.color.r, s.color.g, s.color.b, k), TextAnchor.MiddleRight);
                Loc.Suspend = t17;
                sy += rowH + 4f;
            }
            if (totalValue != null)
            {
                float k = Ease((t - 0.7f) / 0.35f);
                Gui.Rect(new Rect(sum.x + 14, sy + 4, w - 28, 1), new Color(1, 1, 1, 0.15f * k));
                // Placed left of both the label and the value. Its x is found by subtracting their
                // measured widths, and the label width uses the translated text that will be
                // drawn.
                Diamond(new Vector2(sum.xMax - 24f - Gui.TextWidth(totalValue, 24) - Gui.TextWidth(Loc.T(totalLabel ?? ""), 17) - 26f, sy + 26), 12f, new Color(1f, 0.85f, 0.40f, k));
                float vw = Gui.TextWidth(totalValue, 24) + 6f;
                bool t17 = Loc.Suspend; Loc.Suspend = true; // valor já formatado em PT-BR
                Gui.Text(new Rect(sum.xMax - 16 - vw, sy + 8, vw, 36), totalValue, 24, new Color(1f, 0.85f, 0.40f, k), TextAnchor.MiddleRight, 2);
                Loc.Suspend = t17;
                // The label box ends where the value starts, so a long label is right-aligned
                // against the value without overlapping it.
                Gui.Text(new Rect(sum.x + 14, sy + 8, w - 36 - vw, 36), totalLabel ?? "", 17, new Color(1, 1, 1, 0.9f * k), TextAnchor.MiddleRight);
            }
            y = sum.yMax + 12f;

            // ---- recompensas
            const float cell = 66f; // 58px de ícone + respiro
            // Cells are 66 px with 58 px icons. The 8 px added back is the trailing gap the last
            // cell does not need. Example: w = 480 gives floor(464 / 66) = 7 per row.
            int perRow = Mathf.Max(1, Mathf.FloorToInt((w - 24f + 8f) / cell));
            // At least one row is always reserved, so an empty list still leaves room for the
            // rewardsEmpty message. Example: 9 rewards at 7 per row gives 2 rows.
            int rowsN = Mathf.Max(1, Mathf.CeilToInt(rewards.Count / (float)perRow));
            float note = string.IsNullOrEmpty(rewardsNote) ? 0f : 40f;
            Rect rew = new Rect(x, y, w, 42f + rowsN * cell + note + 6f);
            Panel(rew, pe);
            Gui.Glyph(new Rect(rew.x + 16, rew.y + 12, 18, 18), "chest", new Color(1f, 0.85f, 0.55f, pe));
            Gui.Text(new Rect(rew.x + 42, rew.y + 4, w - 60, 32), "RECOMPENSAS", 15, new Color(1f, 0.88f, 0.62f, pe), TextAnchor.MiddleLeft);
            if (rewards.Count == 0)
                Gui.TextFit(new Rect(rew.x + 16, rew.y + 42, w - 32, 58), rewardsEmpty ?? "Sem recompensa desta vez", 15, new Color(1, 1, 1, 0.55f * pe), TextAnchor.MiddleCenter);

            Vector2 mouse = Event.current.mousePosition;
            for (int i = 0; i < rewards.Count; i++)
            {
                Reward rw = rewards[i];
                float k = Ease((t - 0.8f - i * 0.07f) / 0.3f);
                if (k <= 0.01f) continue;
                // The cell grows from 70% to 100% of 58 px, about 40.6 to 58, while staying
                // centred in its grid slot.
                float bounce = 58f * (0.7f + 0.3f * k);
                Rect cc = new Rect(rew.x + 12 + (i % perRow) * cell, rew.y + 42 + (i / perRow) * cell, 58, 58);
                Rect r = new Rect(cc.center.x - bounce / 2f, cc.center.y - bounce / 2f, bounce, bounce);
                if (rw.item != null) ItemIcons.Slot(r, rw.item);
                else
                {
                    Color c = rw.color;
                    Gui.VGrad(r, new Color(c.r * 0.18f, c.g * 0.18f, c.b * 0.22f, 0.95f * k), new Color(c.r * 0.45f, c.g * 0.45f, c.b * 0.50f, 0.95f * k), 6f);
                    Gui.RadialGlow(new Rect(r.x + 4, r.y + 4, r.width - 8, r.height - 8), new Color(c.r, c.g, c.b, 0.25f * k));
                    Gui.RoundFrame(r, new Color(c.r, c.g, c.b, 0.85f * k), 1.5f, 6f);
                    Rect ip = new Rect(r.x + r.width * 0.16f, r.y + r.height * 0.16f, r.width * 0.68f, r.height * 0.68f);
                    if (rw.tex != null)
                    { Color prev = GUI.color; GUI.color = new Color(1, 1, 1, k); GUI.DrawTexture(ip, rw.tex, ScaleMode.ScaleToFit, true); GUI.color = prev; }
                    else if (!string.IsNullOrEmpty(rw.icon))
                        Gui.Glyph(new Rect(r.center.x - r.width * 0.28f, r.center.y - r.width * 0.28f, r.width * 0.56f, r.width * 0.56f), rw.icon, new Color(Mathf.Lerp(c.r, 1f, 0.3f), Mathf.Lerp(c.g, 1f, 0.3f), Mathf.Lerp(c.b, 1f, 0.3f), k));
                }
                if (!string.IsNullOrEmpty(rw.count))
                {
                    bool t14 = Loc.Suspend; Loc.Suspend = true; // contagem já formatada em PT-BR
                    Gui.Text(new Rect(r.x, r.yMax - 22f, r.width - 4, 20), rw.count, 14, new Color(1, 1, 1, k), TextAnchor.MiddleRight, 2);
                    Loc.Suspend = t14;
                }
                // Hit-testing uses the animated rect. If rects overlapped, the last reward in the
                // list would win.
                if (r.Contains(mouse) && !string.IsNullOrEmpty(rw.label)) { hoverLabel = rw.label; hoverColor = Color.Lerp(rw.color, Color.white, 0.3f); }
            }
            if (note > 0f)
                Gui.Para(new Rect(rew.x + 16, rew.yMax - note - 4, w - 32, note), rewardsNote, 12, new Color(1, 1, 1, 0.5f * pe));
        }

        /// <summary>
        /// The shadow, gradient and frame match the players panel, so all panels look the same. a
        /// fades all three together.
        /// </summary>
        static void Panel(Rect r, float a)
        {
            Gui.RoundRect(new Rect(r.x + 3, r.y + 7, r.width, r.height), new Color(0, 0, 0, 0.30f * a), 10f);
            Gui.VGrad(r, new Color(0.13f, 0.16f, 0.23f, 0.9f * a), new Color(0.06f, 0.08f, 0.12f, 0.9f * a), 10f);
            Gui.RoundFrame(r, new Color(0.55f, 0.62f, 0.75f, 0.35f * a), 1f, 10f);
        }

        // valor compacto para colunas (1.234 / 12,3 mil / 4,5 mi)
        public static string Short(float v)
        {
            // Values of a million or more become millions with one decimal, and from 10,000 they
            // become thousands, both using the current culture's separators. Example: 2,500,000
            // gives "2.5 mi" and 12,345 gives "12.3 mil". Anything below 10,000, including
            // negatives, is rounded and grouped, for example 9,999 with a group separator.
            if (v >= 1000000f) return (v / 1000000f).ToString("0.0") + " mi";
            if (v >= 10000f) return (v / 1000f).ToString("0.0") + " mil";
            return Mathf.RoundToInt(v).ToString("N0");
        }
    }
}
