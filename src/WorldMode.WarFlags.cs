/*
 * Draws parts of the world HUD with Unity's immediate-mode GUI: the flying-mount button, the PK
 * opt-in button, the party member frames, the centred unlock cards and the glider fall hint. It
 * also runs the Valhar territory war, placing seven flag camps, rebuilding each one when its owner
 * changes, applying owner and score packets from the server, and sending local captures and kill
 * points back. Hover tooltips are not drawn on the spot; each is stored as a closure in
 * pendingTip. Unlock cards wait in unlockQueue and only the front one is shown. UpdateGliderHint
 * sets gliderHintOn, which DrawUnlockGuide reads and fades in. BuildWarFlags must fill warPos
 * before RefreshWarFlags and BuildWarFlag read it.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Interface do mundo: montaria voadora, PK, grupo, avisos de desbloqueio e guerra de territórios.</summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>Botão da montaria voadora (-), ao lado dos slots do canto.</summary>
        void DrawSwordButton()
        {
            // The button is hidden entirely while the player is on a boat, so no tooltip or click
            // reaches ToggleFlyMount there.
            if (player == null || onBoat) return;                 // no barco: sem botão
            Rect r = new Rect(CoreRightX, CoreCenter.y - 24f, 48, 48);
            // The slot shows as active when the wings are out, when they are folded but ready
            // again, or when a flying sword object exists.
            bool unlocked = Save.swordArt, on = wingsOn || wingsReady || mySword != null;
            // Index into EpicGear.All of the chosen wings, or -1 while the skill is still locked
            // so that the style lookup below is skipped.
            int bought = unlocked ? WingChoice() : -1;
            // Sem asas (nem no banimento): a montaria do - é a Espada Voadora.
            bool swordPick = unlocked && (mySword != null || (!wingsOn && FlyPickSword));
            // Wings whose gear style is 0 get a paler blue edge; any other choice, or no choice,
            // gets the deeper blue.
            Color ec = bought >= 0 && EpicGear.All[bought].style == 0
                ? new Color(0.62f, 0.86f, 1f) : new Color(0.30f, 0.78f, 1f);
            // The sword's own edge colour from the saved sword colour replaces the wing tint
            // whenever the sword is the pick.
            if (swordPick) ec = SwordRig.Edge(Save.swordColor);
            CoreLink(new Vector2(CoreCenter.x + 90f, CoreCenter.y), new Vector2(r.x - 6f, r.center.y), ec);
            RoundSlot(r, on, ec, "-");
            Color dsa = GUI.color;
            // Asa aberta + aro celeste; com a espada, a própria espada voadora.
            float a = 32f;
            // While active the icon bobs up and down by ±2 px at 3 rad/s of unscaled time, so it
            // keeps moving during pause or slow motion.
            float bob = on ? Mathf.Sin(Time.unscaledTime * 3f) * 2f : 0f;
            // The 32 px icon rect is centred in the 48 px slot and lifted 2 px before the bob is
            // added.
            Rect ir = new Rect(r.center.x - a / 2f, r.center.y - a / 2f - 2f + bob, a, a);
            // A locked mount is drawn at 35% alpha; GUI.color is saved in dsa and restored after
            // the icon.
            GUI.color = unlocked ? Color.white : new Color(1, 1, 1, .35f);
            // The flap swings ±0.1 at 6 rad/s. Below, the height is scaled by (1 - 2·flap) and the
            // top is moved down by flap·height, so the wing squashes around its centre. At flap
            // 0.1 it becomes 25.6 px tall, starting 3.2 px lower.
            float flap = on ? Mathf.Sin(Time.unscaledTime * 6f) * 0.1f : 0f;
            if (swordPick)
            {   // mesma arte da Espada Voadora comprada em Valhar (ItemIcons.FlySword).
                GUI.DrawTexture(new Rect(ir.x - 2, ir.y - 2, ir.width + 4, ir.height + 4),
                    ItemIcons.FlySword, ScaleMode.ScaleToFit, true);
            }
            else
            {   // estilo dos pets: pintura no formato da asa ABERTA (assimétrica) + flip para a
                // aberta abrir da esquerda; formato de ASA SOLTA (folga de 1px, sem juntar tudo);
                // e ela bate.
                Texture2D wingSlot = HudIcons.Wing(Color.Lerp(ec, Color.white, 0.25f));
                // Each wing is 58% of the icon width, so the two halves together are wider than
                // the icon.
                float wh = ir.width * 0.58f;
                float yt = ir.height * (1f - flap * 2f);
                float yc = ir.y + ir.height * flap;
                // The texture-coordinate rect (1,0,-1,1) samples u from 1 down to 0, which mirrors
                // the left wing. The right wing below uses the same texture unmirrored.
                GUI.DrawTextureWithTexCoords(new Rect(ir.center.x - wh + 1, yc, wh, yt),
                    wingSlot, new Rect(1, 0, -1, 1), true);
                GUI.DrawTexture(new Rect(ir.center.x - 1, yc, wh, yt), wingSlot,
                     ScaleMode.StretchToFill, true);
            }
            // Restores the colour saved before the locked-alpha tint, so later GUI drawing is not
            // faded.
            GUI.color = dsa;
            bool h = r.Contains(Event.current.mousePosition);
            // The tooltip text is chosen in this order: folded-but-ready wings, then in flight,
            // then sword pick, then wings. When locked, only the unlock hint is shown.
            if (h) pendingTip = () => Tooltip(new Vector2(r.center.x, r.y - 6f), "Montaria Voadora  (-)",
                unlocked ? (wingsReady && !wingsOn ? "Asas recolhidas: Espaço voa de novo. Clique para guardar."
                    : on ? "Clique para pousar."
                    : swordPick ? "Clique para voar na Espada Voadora (mais rápida, sem atacar)."
                    : "Clique para voar com as asas: dá para atacar e usar habilidades no ar.")
                  + "\nShift + - : " + (swordPick ? "Asas" : "Espada Voadora")
                  + "\nVoando: Espaço sobe • Shift desce"
                  + "\nTroque em Companheiros (P) > Montarias Voadoras"
                : "Libera no nível máximo: aprenda na árvore de habilidades (K).", ec);
            // Only a left mouse-down over the slot toggles the mount, and not while input is
            // locked. Use() consumes the event so no other control reacts to the same click.
            if (h && Event.current.type == EventType.MouseDown && Event.current.button == 0
                && !InputLocked) { ToggleFlyMount(); Event.current.Use(); }
        }

        /// <summary>Botão de opt-in do PK, logo abaixo da bússola. 👤 cinza = PvE, 💀 vermelho = PK.
        /// Clique liga/desliga (pedindo confirmação); a permissão é MÚTUA (os dois lados têm de ter).</summary>
        void DrawPkButton()
        {
            // Nothing is drawn before a player exists.
            if (player == null) return;
            // Placed 62 px left of a point 304 px from the right edge of the GUI width, 30 px from
            // the top.
            Rect r = new Rect(Gui.W - 304f - 62f, 30f, 52, 52);
            bool on = Save.pvpOn;
            // The slot is lit in PK red only while the saved PvP flag is on.
            RoundSlot(r, on, PkRed, null);
            PkIcon(new Rect(r.center.x - 10f, r.y + 7f, 20, 20),
                on ? PkRed : new Color(0.55f, 0.6f, 0.7f));
            // Loc.Suspend is forced on only around the short PK/PvE label, and its previous value
            // is restored afterwards, so a caller that already set it is not affected.
            bool locWas = Loc.Suspend;
            Loc.Suspend = true;
            Gui.Text(new Rect(r.x, r.y + 28f, r.width, 16), on ? "PK" : "PvE", 12,
                on ? new Color(1f, 0.6f, 0.55f) : Color.white, TextAnchor.MiddleCenter, 2);
            Loc.Suspend = locWas;
            Event e = Event.current;
            // Tooltip and click are handled only while hovered; the rest of the method is skipped
            // otherwise.
            if (!r.Contains(e.mousePosition)) return;
            string tip = on ? "Clique para desligar. Ninguém poderá te atacar."
                            : "Clique para ligar (pede confirmação). Você poderá lutar com outros jogadores "
                            + "que também ligaram o PK, fora das zonas seguras. Quem está no seu grupo nunca pode te atacar.";
            pendingTip = () => Tooltip(new Vector2(r.center.x, r.y - 6f),
                on ? "PK ligado" : "PvE (PK desligado)", tip, PkRed);
            // A left mouse-down calls TogglePvp and consumes the event.
            if (e.type == EventType.MouseDown && e.button == 0) { TogglePvp(); e.Use(); }
        }

        // ---------------------------------------------------------------- Quadros (grupo)
        void DrawPartyFramesNew(float y)
        {
            // The frames need both party membership and a live network instance, because names,
            // ids and remotes come from WorldNet.I.
            if (!InParty || WorldNet.I == null) return;
            float x = 24f, t = 300f;
            Rect head = new Rect(x, y, t, 26);
            Gui.RoundRect(new Rect(head.x, head.y, 70, 24), HudGlass.Gray(.75f), 6);
            Gui.Text(new Rect(head.x, head.y, 70, 24), "GRUPO", 13, Color.white, TextAnchor.MiddleCenter);
            // The leader sees "líder"; everyone else sees the member count over a fixed cap of 5.
            Gui.Text(new Rect(head.x + 78, head.y, 120, 24),
                partyLeader == WorldNet.I.MyId ? "líder" : partyIds.Count + "/5",
                13, new Color(.5f, 1f, .6f), TextAnchor.MiddleLeft);
            Rect leave = new Rect(head.xMax - 58, head.y, 24, 24);
            Rect conf = new Rect(head.xMax - 28, head.y, 24, 24);
            bool h0 = leave.Contains(Event.current.mousePosition),
                 h1 = conf.Contains(Event.current.mousePosition);
            Texture2D exitIcon = Gui.MenuIcon("exit"), gearIcon = Gui.MenuIcon("gear");
            Color od2 = GUI.color;
            GUI.color = h0 ? new Color(1f, .6f, .55f) : new Color(1, 1, 1, .8f);
            if (exitIcon != null) GUI.DrawTexture(leave, exitIcon);
            GUI.color = h1 ? Gui.Accent : new Color(1, 1, 1, .8f);
            if (gearIcon != null) GUI.DrawTexture(conf, gearIcon);
            GUI.color = od2;
            // Returns right after leaving, so no member frames are drawn this frame from a party
            // list that LeaveParty may have changed.
            if (GUI.Button(leave, GUIContent.none, GUIStyle.none)) { LeaveParty(); return; }
            // The gear button opens the social panel on tab 0 and asks the server who is online.
            if (GUI.Button(conf, GUIContent.none, GUIStyle.none)) { showSocial = true; socialTab = 0; RequestWho(); }
            if (h0) pendingTip = () => Tooltip(new Vector2(leave.center.x, leave.yMax + 4), "Sair do grupo", "", new Color(1f, .6f, .55f), false);
            if (h1) pendingTip = () => Tooltip(new Vector2(conf.center.x, conf.yMax + 4), "Opções do grupo",
                "Abre o painel social (O) na aba Grupo.", Gui.Accent, false);
            // Member frames start 30 px under the header; each one is 64 px tall and advances y by
            // 70, leaving 6 px gaps.
            y += 30;

            foreach (uint pid in partyIds)
            {
                // The local player's id is skipped, so a two-person party draws a single frame.
                if (pid == WorldNet.I.MyId) continue;   // o próprio jogador não aparece no grupo
                // rf is the in-world fighter and is null when the member is not loaded nearby. rm
                // and st come from network tables and may also be null.
                Fighter rf = RemoteFighter(pid);
                WorldNet.I.remotes.TryGetValue(pid, out var rm);
                remoteStatus.TryGetValue(pid, out var st);

                Rect f = new Rect(x, y, t, 64);
                Gui.RoundRect(new Rect(f.x, f.y + 3, f.width, f.height),
                    new Color(0, 0, 0, 0.25f), 10);
                Gui.RoundRect(f, HudGlass.Gray(.62f), 10);
                Gui.RoundFrame(f, new Color(1, 1, 1, 0.12f), 1, 10);
                // Emblema de classe = exatamente o do herói remoto.
                int jc = rm != null ? Mathf.Clamp(rm.weapon, 0, 41) : 0;
                Color classTint = WeaponRegistry.Sample(jc).FxColor;
                Rect fc = new Rect(f.x + 4, f.y + 2, 60, 60);
                DrawClassCrestRemote(fc, rm, jc, CrestOf(pid), classTint);
                if (rm != null)
                    Gui.Text(new Rect(fc.x, fc.yMax - 14, fc.width, 16), rm.level.ToString(), 12,
                        Color.white, TextAnchor.MiddleCenter, 2);
                // With the fixed 300 px frame at x 24, the text column starts at 96 and is 218 px
                // wide.
                float tx = fc.xMax + 8, tw = f.xMax - tx - 10;
                Gui.TextFit(new Rect(tx, f.y + 6, tw, 20), (pid == partyLeader ? "★ " : "") + NameIn(pid),
                    14, Color.Lerp(classTint, Color.white, 0.45f), TextAnchor.UpperLeft, 1);
                // Power is right-aligned on the same row as the name, and only when a status with
                // positive power has arrived.
                if (st != null && st.power > 0)
                    Gui.Text(new Rect(tx, f.y + 6, tw, 20), st.power.ToString("N0"), 12,
                        new Color(1f, .88f, .6f, .85f), TextAnchor.UpperRight, 1);
                // Barras: vida (12px) + ult (6px).
                Rect bar = new Rect(tx, f.y + 30, tw, 12);
                // The ult bar sits 1 px under the 12 px health bar.
                Rect um = new Rect(tx, f.y + 43, tw, 6);
                Gui.RoundRect(bar, new Color(.08f, .04f, .06f, .75f), 3);
                Gui.RoundRect(um, new Color(.03f, .06f, .1f, .75f), 2);
                if (rf != null)
                {
                    float frac = rf.HpFrac;
                    // Below 30% health the bar pulses between two reds at 6 rad/s; otherwise it
                    // stays a steady red.
                    Color hc = frac < .3f
                        ? Color.Lerp(new Color(.85f, .15f, .18f), new Color(1f, .45f, .4f),
                            0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f))
                        : new Color(.86f, .2f, .24f);
                    // Width is at least the bar height, so a member at 0 HP still shows a 12 px
                    // rounded cap. At 50% HP the fill is 109 of 218 px.
                    Gui.RoundRect(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * frac), bar.height), hc, 3);
                    // Highlight strip inset 2 px on each side; Max(0, …) keeps its width from
                    // going negative at low health.
                    Gui.RoundRect(new Rect(bar.x + 2, bar.y + 1, Mathf.Max(0, bar.width * frac - 4), 3),
                        new Color(1, 1, 1, 0.3f), 2);
                    // Vida em número quando o status dele chegou há pouco.
                    if (st != null && st.maxHp > 0 && Time.time - st.time < 6f)
                        Gui.Text(bar, Mathf.CeilToInt(st.maxHp * frac) + " / " + Mathf.CeilToInt(st.maxHp),
                            10, Color.white, TextAnchor.MiddleCenter);
                    // ult is treated as 0..100 and clamped, so values over 100 fill the bar
                    // without spilling past it.
                    Gui.RoundRect(new Rect(um.x, um.y, um.width * Mathf.Clamp01(rf.ult / 100f), um.height),
                        new Color(.35f, .85f, 1f), 2);
                    // buffs ativos do herói remoto (suas próprias habilidades); debuff do
                    // inimigo em roxo. Ícone pintado + contêiner carrega o nome da habilidade.
                    int icon = 0;
                    // Buff icons are 12 px on a 15 px pitch. Ten fit in 150 px, inside the 218 px
                    // text column.
                    foreach (var b in rf.activeBuffs)
                    {
                        // Expired buffs and anything after the tenth icon are skipped with
                        // continue, so the loop still walks the whole list.
                        if (icon >= 10 || b.Left <= 0f) continue;
                        GUI.DrawTexture(new Rect(tx + icon * 15, f.y + 51, 12, 12),
                            SkillIcons.Get(b.name, b.debuff ? new Color(0.78f, 0.42f, 1f) : b.color),
                            ScaleMode.ScaleToFit, true);
                        icon++;
                    }
                }
                else
                {
                    // A member with no loaded fighter gets only the dimmed "longe" label, with no
                    // health, ult or buff drawing.
                    Gui.Text(new Rect(tx, f.y + 48, tw, 14), "longe", 11, new Color(1, 1, 1, 0.5f), TextAnchor.UpperLeft);
                }
                y += 70;
            }
        }

        // Emblema de classe do HERÓI REMOTO, igual às suas 3 identidades
        // (mesmos anéis de orbes/certidões do DrawClassCrest da UI).
        void DrawClassCrestRemote(Rect r, WorldNet.Remote rm, int cur, CrestAnim anim, Color accent)
        {
            // Without an equipped list, a three-slot array is built with the current class first
            // and -1 in the other two slots.
            int[] eq = rm != null && rm.equipped != null ? rm.equipped : new[] { cur, -1, -1 };
            // remoteCrestFor is shared state read while DrawClassCrest runs. It is set only for
            // this call and cleared afterwards, so later local crests are not drawn with this
            // remote's data.
            remoteCrestFor = rm;
            DrawClassCrest(r, eq, cur, anim, accent, -1);
            remoteCrestFor = null;
        }

        // ------------------------------------------------- Aviso central de desbloqueio

        /// <summary>Fila de avisos grandes no centro: cada passo trata um jeito, com a tecla.</summary>
        void ShowUnlockGuide(string title, string sub, Color col, params (string key, string how)[] steps)
            => unlockQueue.Add(new UnlockCard { title = title, sub = sub, col = col, steps = steps });

        // ------------------------------------------------- Tutorial do planador (dica no ar)

        void GliderGuide()
            => ShowUnlockGuide("PLANADOR LIBERADO", "planar por cima de tudo, antes de ter asas", GliderTeal,
                ("PULE", "de um lugar alto (morro, torre, penhasco)"),
                 ("U", "no ar abre o planador (o Espaço é do pulo duplo)"),
                ("WASD", "vira para onde você quiser"),
                ("U", "de novo fecha · no inventário dá para guardar"));

        /// <summary>
        /// Each step pairs a key label with its explanation; the card grows 40 px per step.
        /// </summary>
        void MountGuide()
            => ShowUnlockGuide("MONTARIAS LIBERADAS", "nível 30: cavalo, tartaruga, leopardo e capivara", new Color(0.91f, 0.72f, 0.29f),
                ("P", "abre Pets e Montarias: escolha a sua"),
                ("G", "monta e desmonta"),
                ("ESTÁBULO", "mais montarias com o Mestre Tobias, em Himmelstor"),
                ("ATAQUE", "desmonta sozinho quando você luta"));

        /// <summary>Conferido a cada ganho de nível: avisa a liberação das montarias.</summary>
        void UnlockOnLevel(int oldLevel, int newLevel)
        {
            // Fires only when the level crosses 30, so a jump from 28 to 31 shows the card once
            // and 30 to 31 does not.
            if (oldLevel < 30 && newLevel >= 30) MountGuide();
        }

        /// <summary>Dica do planador: numa queda bem longa (torre, penhasco), com o planador fechado.</summary>
        void UpdateGliderHint()
        {
            // The flag is cleared first, so any early return hides the hint for this frame.
            gliderHintOn = false;
            // Any disqualifier also resets the fall timer: no glider, glider disabled or blocked,
            // already gliding, grounded, or falling slower than 3 units/s (vy above -3).
            if (player == null || gen == null || !Save.glider || Save.gliderOff || player.gliding
                || GliderBlocked || player.Grounded || player.vy > -3f) { gliderFallT = 0; return; }
            Vector3 pp = player.transform.position;
            // The terrain height is the baseline. A raycast of up to 60 units, starting just above
            // the feet, raises it to the top of any collider below, such as a roof.
            float g0 = gen.Ground(pp.x, pp.z);
            if (Physics.Raycast(pp + Vector3.up * 0.2f, Vector3.down, out RaycastHit h, 60f))
                g0 = Mathf.Max(g0, h.point.y);
            // A height over the ground under 9 units resets the timer, so short drops never show
            // the hint.
            if (pp.y - g0 < 9f) { gliderFallT = 0; return; }
            gliderFallT += Time.deltaTime;
            // The hint appears only after 0.25 s of continuous qualifying fall; a single
            // qualifying frame is not enough.
            gliderHintOn = gliderFallT > 0.25f;   // já caiu um pouco
        }

        /// <summary>Balões grandes no centro da tela: o atual anima; o resto espera na fila.</summary>
        void DrawUnlockGuide()
        {
            Event e = Event.current;
            // Dica do planador: texto persistente (sem fila, sem fechar).
            gliderHintA = Mathf.MoveTowards(gliderHintA, gliderHintOn ? 1f : 0f, Time.unscaledDeltaTime * 5f);
            // The glider hint stays hidden while any unlock card is queued, so the two never
            // overlap.
            if (gliderHintA > 0.01f && unlockQueue.Count == 0)
            {
                float ha = gliderHintA;
                Rect hb = new Rect((Gui.W - 300f) / 2f, Gui.H * 0.62f, 300f, 40f);
                Gui.RoundRect(hb, new Color(0.05f, 0.06f, 0.1f, 0.78f * ha), 20);
                Gui.RoundFrame(hb, new Color(GliderTeal.r, GliderTeal.g, GliderTeal.b, 0.9f * ha), 1.6f, 20);
                Rect hk = new Rect(hb.x + 10f, hb.y + 7f, 86f, 26f);
                Gui.RoundRect(hk, new Color(GliderTeal.r, GliderTeal.g, GliderTeal.b, 0.3f * ha), 8);
                Gui.TextFit(hk, "U", 14, new Color(1, 1, 1, ha), TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(hk.xMax + 10f, hb.y, hb.xMax - hk.xMax - 18f, hb.height),
                    "abrir o planador", 16, new Color(1f, 0.95f, 0.85f, ha), TextAnchor.MiddleLeft, 1);
            }
            if (unlockQueue.Count == 0) return;
            UnlockCard c = unlockQueue[0];
            // A negative t0 marks a card not yet shown; it is stamped when the card first reaches
            // the front.
            if (c.t0 < 0) c.t0 = Time.unscaledTime;
            float age = Time.unscaledTime - c.t0;
            // Fades in over 0.35 s and out over the last 0.5 s before 14 s. At age 0.175 the alpha
            // is 0.5, at 13.75 it is 0.5, and between those it is 1.
            float vis = Mathf.Clamp01(age / 0.35f) * Mathf.Clamp01((14f - age) / 0.5f);
            // After 14 s the card is dropped even if never clicked. The next card starts on the
            // following frame.
            if (age > 14f) { unlockQueue.RemoveAt(0); return; }
            Color col = c.col;
            float w = Mathf.Min(600f, Gui.W - 40f);
            // 120 px of chrome plus 40 px per step, so a four-step card is 280 px tall.
            float hh = 120f + c.steps.Length * 40f;
            // The card is centred 40 px above mid-screen and slides up 20 px during its 0.35 s
            // entry.
            Rect r = new Rect((Gui.W - w) / 2f, Gui.H * 0.5f - hh * 0.5f - 40f + (1f - Mathf.Clamp01(age / .35f)) * 20f, w, hh);
            Gui.RoundRect(new Rect(r.x - 4, r.y - 2, r.width + 8, r.height + 8), new Color(0, 0, 0, 0.4f * vis), 22);
            Gui.RoundRect(r, new Color(0.06f, 0.07f, 0.12f, 0.95f * vis), 18);
            Gui.RoundRect(new Rect(r.x + 2, r.y + 2, r.width - 4, 44), new Color(col.r, col.g, col.b, 0.18f * vis), 16);
            Gui.RoundFrame(r, new Color(col.r, col.g, col.b, 0.95f * vis), 2f, 18);
            Gui.TextFit(new Rect(r.x + 20, r.y + 10, r.width - 40, 30), c.title, 24,
                new Color(col.r, col.g, col.b, vis), TextAnchor.MiddleCenter, 2);
            Gui.TextFit(new Rect(r.x + 20, r.y + 46, r.width - 40, 22), c.sub, 15,
                new Color(.82f, .86f, .94f, vis), TextAnchor.MiddleCenter, 1);
            // Steps start 80 px below the top, under the title and subtitle, on a 40 px pitch that
            // matches the height formula.
            float sy = r.y + 80;
            for (int i = 0; i < c.steps.Length; i++)
            {
                var st = c.steps[i];
                Rect krr = new Rect(r.x + 28, sy + 4, 108, 28);
                Gui.RoundRect(krr, new Color(col.r, col.g, col.b, 0.25f * vis), 9);
                Gui.RoundFrame(krr, new Color(col.r, col.g, col.b, 0.8f * vis), 1.2f, 9);
                Gui.TextFit(krr, st.key, 14, new Color(1, 1, 1, vis), TextAnchor.MiddleCenter, 1);
                Gui.TextFit(new Rect(krr.xMax + 14, sy, r.xMax - krr.xMax - 40, 36), st.how,
                    16, new Color(1, 1, 1, 0.92f * vis), TextAnchor.MiddleLeft, 1);
                sy += 40;
            }
            Rect ok = new Rect(r.center.x - 70, r.yMax - 44, 140, 32);
            bool oh = ok.Contains(e.mousePosition);
            Gui.RoundRect(ok, new Color(col.r, col.g, col.b, (oh ? 0.5f : 0.3f) * vis), 16);
            Gui.RoundFrame(ok, new Color(col.r, col.g, col.b, vis), 1.4f, 16);
            Gui.TextFit(ok, "Entendi", 16, new Color(1, 1, 1, vis), TextAnchor.MiddleCenter, 1);
            // Clicks are ignored during the first 0.4 s, so a click already in progress as the
            // card appears cannot dismiss it unseen.
            if (e.type == EventType.MouseDown && e.button == 0 && oh && age > .4f)
            { e.Use(); unlockQueue.RemoveAt(0); Sfx.Play(Snd.Click, 0.6f, 1.1f); }
        }

        // --------------------------------------------------------- Guerra de territórios
        void BuildWarFlags()
        {
            // Realm 1 is the Valhar check used throughout the war code.
            if (gen == null || gen.realm != 1) return;                 // só na Valhar
            // Seven territories; index 6 is the capital, which is larger and worth more.
            for (int i = 0; i < 7; i++)
            {
                Vector2 pp = ValharWar.BasePos(i);
                // Anda em sentido RADIAL para fora (se a base cair n'água) até chegar em
                // terra firme: nada de bandeira plantada no mar.
                Vector2 outward = pp.sqrMagnitude > 1f ? pp.normalized : Vector2.right;
                // While the ground is below 2, the point moves in 12-unit steps for at most 40
                // tries (480 units). Indices 0–5 step toward the origin and the capital steps away
                // from it. A base within 1 unit of the origin uses +x as its direction.
                for (int tries = 0; tries < 40 && gen.Ground(pp.x, pp.y) < 2f; tries++)
                    pp -= outward * 12f * (i == 6 ? -1f : 1f);
                // The flag stands on the terrain height at the final point; a point still under 2
                // after 40 tries is kept as is.
                warPos[i] = new Vector3(pp.x, gen.Ground(pp.x, pp.y), pp.y);
                // Owner -1 means no flag has been built yet, so the refresh below compares against
                // a clean state.
                warFlagOwner[i] = -1; warProg[i] = 0;
            }
            RefreshWarFlags();
        }

        void ClearWar()
        {
            // Only the references and owners are forgotten, so the next RefreshWarFlags rebuilds
            // all seven.
            for (int i = 0; i < 7; i++) { warFlags[i] = null; warFlagOwner[i] = -1; }
            warNear = -1;
        }

        void RefreshWarFlags()
        {
            if (gen == null || gen.realm != 1 || root == null) return;
            for (int i = 0; i < 7; i++)
            {
                int o = ValharWar.Owners[i];
                // A flag is rebuilt only when it is missing or its owner changed. Repeated
                // refreshes with the same owners create nothing.
                if (warFlags[i] != null && warFlagOwner[i] == o) continue;
                // The old camp object is destroyed before the new one is built, so at most one
                // camp per territory exists.
                if (warFlags[i] != null) Destroy(warFlags[i].gameObject);
                warFlags[i] = BuildWarFlag(i, o); warFlagOwner[i] = o;
            }
        }

        /// <summary>Mesmo pretalhe de acampamento das ruínas, na cor do dono.</summary>
        Transform BuildWarFlag(int i, int owner)
        {
            Color fc = ValharWar.OwnerCol(owner);
            bool cap = i == 6;     // capital: maior
            // Every offset and size below is multiplied by s, so the capital camp is 1.5 times
            // larger in every dimension.
            float s = cap ? 1.5f : 1f;
            // The camp is parented to root with worldPositionStays false and then moved to the
            // territory point, so all cubes are placed relative to the flag.
            Transform t = new GameObject("Territorio_" + i).transform;
            t.SetParent(root, false);
            t.position = warPos[i];
            Color earth = C("");
            Color slab = C("5a5866");   // lousa do altar
            Color brass = C("e8c060");
            VoxelFactory.Cube(t, new Vector3(0, 0.3f * s, 0), new Vector3(4.2f, 0.6f, 4.2f) * s, slab, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 0.8f * s, 0), new Vector3(3f, 0.5f, 3f) * s, earth, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 4.6f * s, 0), new Vector3(0.28f, 7.4f, 0.28f) * s, C(""), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0, 8.45f * s, 0), new Vector3(0.6f, 0.6f, 0.6f) * s, brass, false, false, true, "v");
            // The banner hangs 1.25·s to the side of the pole in the owner colour, with a darker
            // band below it at 0.6 brightness.
            VoxelFactory.Cube(t, new Vector3(1.25f * s, 7.2f * s, 0), new Vector3(2.3f, 1.7f, 0.12f) * s, fc, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(1.25f * s, 6.25f * s, 0), new Vector3(2.3f, 0.25f, 0.14f) * s, fc * 0.6f, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(1.25f * s, 8.1f * s, 0), new Vector3(2.4f, 0.12f, 0.16f) * s, brass, false, false, true, "v");
            for (int tc = 0; tc < 4; tc++)     // mastros dos cantos
            {
                // The four corners go (-,-), (+,-), (-,+), (+,+) at ±1.8·s, each with a post and a
                // lighter owner-coloured cap.
                Vector3 o = new Vector3((tc % 2 == 0 ? -1.8f : 1.8f) * s, 1.4f * s, (tc < 2 ? -1.8f : 1.8f) * s);
                VoxelFactory.Cube(t, o, new Vector3(0.22f, 1.2f, 0.22f) * s, slab, false, false, true, "v");
                VoxelFactory.Cube(t, o + Vector3.up * 0.75f * s, new Vector3(0.3f, 0.3f, 0.3f) * s,
                    Color.Lerp(fc, Color.white, 0.3f), true, false, false, "v");
            }
            // Área DELIMITADA (borda) + luz de feixe na cor do dono: de longe já sabe de quem é.
            RuneCircle.Create(t, warPos[i] + Vector3.up * 0.12f, ValharWar.Radius(i),
                new Color(fc.r, fc.g, fc.b, 0.55f), cap ? 10f : 14f);
            // The capital gets a taller, wider light pillar. Owner 0 gets a pale fixed colour
            // instead of its owner colour.
            LightPillar.Create(t, warPos[i] + Vector3.up * 1f * s, cap ? 60f : 38f, cap ? 3.2f : 2.2f,
                owner == 0 ? new Color(.85f, .88f, .95f) : fc);
            return t;
        }

        /// <summary>Placar/dono dos territórios vindo do servidor.</summary>
        void OnWarState(BinaryReader r)
        {
            // Packet layout: owner count byte, one byte per owner, then points and kills as Int32
            // for 3 factions, then seconds left and season. The reads must follow this order.
            int n = r.ReadByte();
            for (int i = 0; i < n; i++)
            {
                int o = r.ReadByte();
                // Entries beyond index 6 are still read, so the stream stays aligned, but they are
                // discarded.
                if (i < 7) ValharWar.Owners[i] = o;
            }
            for (int f = 0; f < 3; f++)
            {
                ValharWar.Points[f] = r.ReadInt32();
                ValharWar.Kills[f] = r.ReadInt32();
            }
            ValharWar.SecsLeft = r.ReadInt32();
            ValharWar.Season = r.ReadInt32();
            ValharWar.RecvAt = Time.unscaledTime;
            ValharWar.Known = true;
            // Updates only the flags whose owner changed in this packet.
            RefreshWarFlags();
        }

        /// <summary>Adiciona pontos/confirma morte na temporada.</summary>
        void AddWarScore(int pts)
        {
            // Faction 0 (none) and play outside Valhar score nothing. Factions 1..3 map to indices
            // 0..2.
            if (Save.faction < 1 || gen == null || gen.realm != 1) return;
            ValharWar.Points[Save.faction - 1] += pts;
            ValharWar.Kills[Save.faction - 1]++;
            if (WorldNet.Online && WorldNet.I != null)
            {
                // Message 42 carries the faction and the points, one byte each.
                byte f = (byte)Save.faction, p = (byte)pts;
                WorldNet.I.SendSocial(42, w => { w.Write(f); w.Write(p); });
            }
        }

        /// <summary>Conquista i para a facção do jogador (pontos e honra).</summary>
        void CaptureTerritory(int i)
        {
            int f = Save.faction;
            ValharWar.Owners[i] = f;
            // The capital awards 30 points and any other territory 10.
            ValharWar.Points[f - 1] += i == 6 ? 30 : 10;
            if (WorldNet.Online && WorldNet.I != null)   // multi: na mesma hora pra todo mundo
            {
                byte tt = (byte)i, ff = (byte)f;
                // Message 41 sends the territory index and faction at once, so other clients can
                // update the owner.
                WorldNet.I.SendSocial(41, w => { w.Write(tt); w.Write(ff); });
            }
            // The owner changed just above, so this rebuilds the flag in the new faction's colour.
            RefreshWarFlags();
            Color fc = WorldGen.FactionColors[f - 1];
            Fx.Banner("TERRITÓRIO CONQUISTADO", ValharWar.Names[i] + "  •  " + WorldGen.FactionNames[f - 1]
                + "  •  +" + ValharWar.PerMinute(i) + " ponto(s) por minuto", fc, 3.2f);
            Sfx.Play(Snd.Victory, 0.8f, 1.05f);
            Fx.Pillar(warPos[i], fc, 16f);
            AddChat("Valhar", "Você conquistou " + ValharWar.Names[i] + " para a " + WorldGen.FactionNames[f - 1] + "!", fc);
            // The capital grants 60 honour, other territories 25; WorldSave.Save() then stores it
            // with the rest of the save.
            Save.honor += i == 6 ? 60 : 25;   // honra de Valhar (aba Ranking, página 2)
            WorldSave.Save();
        }

    }
}
