/*
 * Draws the "how to play" panel for a mini-game with immediate-mode Gui calls and reports a click
 * on the ready button. Info carries the text, accent colour, control rows and tips, and Chip
 * describes one player in the strip at the bottom. The static MgHint factories build the usual
 * control rows. Draw lays the content out from top to bottom with a running y. It wraps hint rows
 * into lines, drops tips that would reach the bottom band, centres the chips, and returns true
 * only in the frame the button is clicked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// O guia "Como jogar" de um mini-jogo: as dicas de controle mais comuns e o painel que o
    /// MgGuidePanel mostra (título, regra, objetivo, controles, dicas, quem já está pronto).
    /// </summary>
    public static class MgGuide
    {
        public class Info
        {
            public string title = "", how = "", goal = "", format = "", prize = "";
            public Color accent = Gui.Accent;
            public MgHint[] hints = new MgHint[0];
            public MgTip[] tips = new MgTip[0];
        }

        /// <summary>Um jogador na faixa de baixo do guia.</summary>
        public class Chip
        {
            public string name = "?";
            public Color color = Color.white;
            public bool bot, me, ready;
            public int team;
        }

        public static MgHint Move => new MgHint("andar", IK.Move, "WASD");
        public static MgHint Aim => new MgHint("mirar", IK.Aim, "mouse");
        public static MgHint Attack(string what) => new MgHint(what, IK.Attack, "LMB");
        public static MgHint Skill(string what) => new MgHint(what, IK.Skill, "RMB", "Q");
        public static MgHint Jump(string what) => new MgHint(what, IK.Jump, "Espaço");
        public static MgHint Dash(string what) => new MgHint(what, IK.Dash, "Shift");
        public static MgHint Use(string what) => new MgHint(what, IK.Punch, "E");

        /// <summary>
        /// Desenha o guia. left: segundos até começar sozinho; t: tempo aberto; me: o local já está
        /// pronto; ok: pode marcar pronto agora. Devolve true no clique em "PRONTO".
        /// </summary>
        public static bool Draw(Info info, List<Chip> chips, float left, float t, bool me, bool ok, bool teamsMode)
        {
            // A null info draws nothing and counts as no click.
            if (info == null) return false;
            float w = Gui.W, h = Gui.H;
            // a ramps from 0 to 1 over the first 0.25 s that the guide is open, fading in the dark
            // backdrop.
            float a = Mathf.Clamp01(t / 0.25f);
            Gui.Rect(new Rect(0, 0, w, h), new Color(0.01f, 0.02f, 0.05f, 0.55f * a));
            // The panel is a fixed 1040×660 rectangle centred on Gui's virtual screen size, and
            // every later position is an offset inside it.
            Rect p = new Rect(w / 2f - 520f, h / 2f - 330f, 1040f, 660f);
            Gui.GlassPanel(p);
            Color ac = info.accent;
            if (!string.IsNullOrEmpty(info.format))
                Gui.Text(new Rect(p.x, p.y + 14f, p.width, 24f), info.format, 15, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(p.x + 30f, p.y + 38f, p.width - 60f, 56f), info.title.ToUpperInvariant(), 44, ac, TextAnchor.MiddleCenter, 3);
            Gui.Rect(new Rect(p.x + p.width / 2f - 120f, p.y + 98f, 240f, 3f), ac);
            float y = p.y + 112f;
            // Para returns the height it used, so the goal line and the controls start below
            // however many lines the rule text wrapped to.
            y += Gui.Para(new Rect(p.x + 40f, y, p.width - 80f, 90f), info.how, 17, Color.white) + 8f;
            if (!string.IsNullOrEmpty(info.goal))
            {
                Gui.TextFit(new Rect(p.x + 40f, y, p.width - 80f, 30f), "OBJETIVO: " + info.goal, 19, Gui.Accent, TextAnchor.MiddleLeft, 2);
                y += 36f;
            }
            // controles: o botão do controle e as teclas
            float cx = p.x + 40f, cy = y + 4f;
            foreach (var hnt in info.hints)
            {
                if (hnt == null) continue;
                // A row wraps once cx passes 300 units short of the right edge: drawing returns to
                // the left margin, 40 units lower.
                if (cx > p.xMax - 300f) { cx = p.x + 40f; cy += 40f; }
                Gui.RoundRect(new Rect(cx, cy, 30f, 30f), new Color(ac.r * 0.4f, ac.g * 0.4f, ac.b * 0.4f, 0.9f), 15f);
                Gui.Text(new Rect(cx, cy, 30f, 30f), IK.PadName(hnt.kind), 12, Color.white, TextAnchor.MiddleCenter, 1);
                float kx = cx + 36f;
                // alt stays -1 unless Or set a second pad button, and only then is a second circle
                // drawn.
                if (hnt.alt >= 0)
                {
                    Gui.RoundRect(new Rect(kx, cy, 30f, 30f), new Color(ac.r * 0.4f, ac.g * 0.4f, ac.b * 0.4f, 0.9f), 15f);
                    Gui.Text(new Rect(kx, cy, 30f, 30f), IK.PadName(hnt.alt), 12, Color.white, TextAnchor.MiddleCenter, 1);
                    kx += 36f;
                }
                foreach (var k in hnt.keys)
                {
                    // Key caps are the text width plus 14 padding, with a minimum of 30.
                    float kw = Mathf.Max(30f, Gui.TextWidth(k, 13) + 14f);
                    Gui.KeyCap(new Rect(kx, cy, kw, 30f), k);
                    kx += kw + 4f;
                }
                Gui.Text(new Rect(kx + 4f, cy, 180f, 30f), hnt.label, 15, Gui.GlassSub, TextAnchor.MiddleLeft, 1);
                // The next hint starts after the label, whose width is capped at 180, plus 44 of
                // gaps. A 100-wide label moves cx to kx + 144.
                cx = kx + 20f + Mathf.Min(180f, Gui.TextWidth(hnt.label, 15)) + 24f;
            }
            // Tips start 46 below the last row of hints, however many rows wrapped.
            y = cy + 46f;
            foreach (var tip in info.tips)
            {
                // The loop stops at the first null tip, or once y comes within 200 of the bottom.
                // The rest are dropped so the prize, chips and button band below are never
                // overdrawn.
                if (tip == null || y > p.yMax - 200f) break;
                Gui.Text(new Rect(p.x + 40f, y, 24f, 24f), "•", 18, ac, TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(p.x + 68f, y, p.width - 110f, 24f), tip.text, 15, Color.white, TextAnchor.MiddleLeft, 0);
                y += 28f;
            }
            if (!string.IsNullOrEmpty(info.prize))
                Gui.TextFit(new Rect(p.x + 40f, p.yMax - 176f, p.width - 80f, 24f), info.prize, 15, Gui.Accent, TextAnchor.MiddleCenter, 1);
            // quem já está pronto
            int n = chips != null ? chips.Count : 0;
            // Each chip gets an equal share of the inner width minus an 8 gap, capped at 170. With
            // 4 chips, 960/4 − 8 = 232 is capped to 170; with 8 chips each is 112.
            float chw = n > 0 ? Mathf.Min(170f, (p.width - 80f) / n - 8f) : 0f;
            // The row width is n*(chw+8), and chx starts the row so that it is centred in the
            // panel.
            float chx = p.x + (p.width - n * (chw + 8f)) / 2f;
            for (int i = 0; i < n; i++)
            {
                var c = chips[i];
                Rect r = new Rect(chx + i * (chw + 8f), p.yMax - 140f, chw, 44f);
                Color col = c.color;
                Gui.RoundRect(r, new Color(col.r * 0.25f, col.g * 0.25f, col.b * 0.25f, c.ready ? 0.95f : 0.6f), 10f);
                Gui.RoundFrame(r, c.me ? Color.white : new Color(col.r, col.g, col.b, 0.7f), c.me ? 2f : 1f, 10f);
                // Loc.Suspend is raised only around drawing the player's name and lowered straight
                // after.
                Loc.Suspend = true;
                Gui.TextFit(new Rect(r.x + 8f, r.y + 2f, r.width - 16f, 22f), c.name, 14, col, TextAnchor.MiddleCenter, 1);
                Loc.Suspend = false;
                // A player marked ready shows PRONTO even for a bot; otherwise bots show "bot" and
                // humans "lendo...".
                string tag = c.ready ? "PRONTO" : c.bot ? "bot" : "lendo...";
                // Team numbers are shown from 1 while team indices start at 0.
                if (teamsMode) tag = "time " + (c.team + 1) + "  •  " + tag;
                Gui.Text(new Rect(r.x, r.y + 22f, r.width, 20f), tag, 11, c.ready ? new Color(0.5f, 1f, 0.6f) : Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            }
            // pronto + tempo
            Gui.Text(new Rect(p.x, p.yMax - 86f, p.width, 20f), "começa em " + Mathf.CeilToInt(Mathf.Max(0f, left)) + " s", 13, Gui.GlassHint, TextAnchor.MiddleCenter, 0);
            bool clicked = false;
            Rect b = new Rect(p.x + p.width / 2f - 150f, p.yMax - 62f, 300f, 50f);
            // If the local player is already ready, a status line replaces the button and clicked
            // stays false. If neither me nor ok holds, no button is drawn at all.
            if (me) Gui.Text(b, "PRONTO! esperando os outros...", 18, new Color(0.5f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
            else if (ok) clicked = Gui.Button(b, "PRONTO  (Espaço)", ac, 20);
            return clicked;
        }
    }
}
