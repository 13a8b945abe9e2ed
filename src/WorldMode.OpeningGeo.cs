/*
 * Runs the opening's scripted cutscenes and its HUD, and builds the opening's static geometry. The
 * cutscene coroutines steer survivors and camera shots and write the shared opFade/opFadeCol pair,
 * which DrawOpenFade paints as a full-screen tint. OpTip and OpLine only store text and a start
 * time; DrawOpeningHud fades that text in and out on later GUI passes. BuildOpeningGeo seeds ogR
 * and creates the two box lists, then runs the builders in order; every builder appends boxes
 * through OBox, and the lists are meshed and then nulled. The box helpers therefore work only
 * inside that call, and OP turns local offsets into world positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using static SelvaNex.VoxelFactory;

namespace SelvaNex
{
    /// <summary>
    /// Abertura: a travessia do Manto e a chegada em Drazyg, o HUD da abertura (dicas, falas,
    /// barra do chefe e o pedido de pular) e a geometria do trecho inicial.
    /// </summary>
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Crossing cutscene. It drives the player toward the curtain and sends the survivors and
        /// Hask to the far side. One camera shot fires the crossing effects once, when the player
        /// passes the trigger depth. It then fades to a pale tint and holds.
        /// </summary>
        IEnumerator CutCross()
        {
            if (player == null) yield break;
            // The player's lateral offset is clamped so the drive target stays near the lane
            // centre; an offset of 5 becomes 3, and -4 becomes -3.
            float px = Mathf.Clamp(player.transform.position.x - oO.x, -3f, 3f);
            CutDrive(OP(px, 0f, SideBuildR), 0.8f);
            // The wall is disabled before the drive, which must carry the player past the curtain.
            if (openMantoWall != null) openMantoWall.enabled = false;
            // Survivor i gets a goal 3 units from the previous one, starting at -3, so indices 0,
            // 1 and 2 line up at x = -3, 0 and 3. Null entries are skipped, and so are brains that
            // are not OpBrain.
            for (int i = 0; i < opSurv.Count; i++)
                if (opSurv[i] != null) { var br = opSurv[i].brain as OpBrain; if (br != null) { br.goal = OP(-3f + i * 3f, 0f, 222f); br.speed = 0.75f; } }
            // Hask's fighting is switched off before he gets a walking goal beside the survivors.
            if (opHask != null) { var h = opHask.brain as OpBrain; if (h != null) { h.fight = false; h.goal = OP(-5f, 0f, 222f); h.speed = 0.75f; } }
            MantoCurtain mc = openManto != null ? openManto.GetComponent<MantoCurtain>() : null;
            // The shot's per-frame callback sets this flag, so the flash, sound and burst play
            // only on the first frame past the trigger.
            bool crossed = false;
            Sfx.Play(Snd.Rune, RollTime, NormDmg);
            yield return CutShot(4.2f, k => OP(6f - E(k) * 3f, 2.4f + E(k), 202f + E(k) * 4f), k => Vector3.Lerp(PHead, OP(0f, 6f, OpMantoZ), 0.4f),
                46f, k =>
                {
                    if (crossed || player == null) return;
                    // Every frame before the player's local z reaches 215.5 returns early without
                    // effects.
                    if (player.transform.position.z - oO.z < 215.5f) return;
                    crossed = true;
                    if (mc != null) mc.flare = 1f;
                    Fx.Flash(new Color(RiftClose, 1f, 0.9f), RiftClose);
                    Sfx.Play(Snd.Portal, 0.9f, NormDmg);
                    Fx.Burst(player.transform.position + Vector3.up, OC("9affc8"), IceRaidLevel, 8f, 0.14f, 0.9f, -2f, 1f, OC("ffe08a"));
                });
            opFadeCol = new Color(0.95f, 1f, 0.92f);
            float t = 0;
            // The fade ramps up over about one second of scaled time. A skip ends the loop, and
            // the next line forces full opacity.
            while (t < 1f && !cutSkip) { t += Time.deltaTime; opFade = t; yield return null; }
            opFade = 1f;
            yield return CutWait(0.4f);
        }

        /// <summary>
        /// Arrival cutscene at spot. It starts fully faded and turns Thalor toward the arrival
        /// point. It then chains captioned shots of the tree, the caravan, Thalor and the player,
        /// and finally eases the camera back behind the player.
        /// </summary>
        IEnumerator CutArrival(Vector3 spot)
        {
            opFadeCol = new Color(0.95f, 1f, 0.92f);
            opFade = 1f;
            Vector3 tree = WorldGen.TreeCircle;
            // If Thalor is not registered, thp falls back to spot, and the shots built around thp
            // centre on the arrival point instead.
            mqNpcs.TryGetValue(NpcThalor, out var thN);
            Vector3 thp = thN != null ? thN.transform.position : spot;
            if (thN != null && thN.model != null)
            {
                Vector3 face = Combat.Flat(spot - thp);
                // The squared-length check keeps LookRotation from receiving a near-zero direction
                // when Thalor already stands on the spot.
                if (face.sqrMagnitude > 0.01f) thN.model.root.rotation = Quaternion.LookRotation(face.normalized);
            }
            // This is the horizontal direction from the tree to the spot. Within 1 unit of the
            // tree (squared length ≤ 1), Vector3.back is used so later shots still have an axis.
            Vector3 away = (Combat.Flat(spot - tree).sqrMagnitude > 1f) ? Combat.Flat(spot - tree).normalized : Vector3.back;
            // side is horizontal and perpendicular to away, and it offsets the cameras sideways.
            Vector3 side = Vector3.Cross(Vector3.up, away);
            Fx.Banner("DRAZYG", "a terra protegida pela Árvore Mãe", Gui.Accent, RippleSpeed);
            Sfx.Play(Snd.Shrine, 0.9f, 1f);
            CutSay(SurvNames[0], "Conseguimos… a Árvore Mãe. Ela existe mesmo.");
            // The last lambda lifts the fade as the shot's progress k grows, so the scene is
            // revealed during this first shot.
            yield return CutShot(5f, k => spot + away * (TrSpeed - E(k) * 12f) + side * 8f + Vector3.up * (FarCell - E(k) * 8f),
                k => Vector3.Lerp(tree + Vector3.up * CorruptDonutOuter, spot + Vector3.up * 2f, E(k) * 0.6f), 52f,
                k => opFade = 1f - Mathf.Clamp01(k * RuneTrigger));
            // Forced to zero in case the shot ended before the fade lambda reached zero.
            opFade = 0f;
            Vector3 cv = CaravanCenter();
            CutSay("Ferreiro Hask", "Do lado de cá ninguém precisa mais fugir. A caravana fica aqui, perto da Árvore.");
            yield return CutShot(3.8f, k => cv + side * 5f + away * 4f + Vector3.up * GainLife, k => cv + Vector3.up * 1.2f, 42f);
            CutSay(NpcThalor, "Então o Manto se abriu… e trouxe vocês. Sejam bem-vindos a Drazyg.");
            yield return CutShot(4f, k => thp + Combat.Flat(spot - thp).normalized * 3f + side * 1.2f + Vector3.up * KPersp,
                k => thp + Vector3.up * 1.4f, GlHalf);
            CutSay(NpcThalor, ThalorRaceLine());
            yield return CutShot(5f, k => thp + Combat.Flat(spot - thp).normalized * GainLife - side * 1.4f + Vector3.up * 1.6f,
                k => thp + Vector3.up * 1.4f, GlHalf);
            CutSay(NpcThalor, "E essa Marca na sua mão… a Árvore escolheu você. Suba pelo círculo mágico até Himmelstor e fale com a Mensageira Lyra: eles precisam saber disso.");
            yield return CutShot(5.2f, k => Vector3.Lerp(thp, PHead, 0.5f) + side * 4f + Vector3.up * 1.2f,
                k => Vector3.Lerp(thp + Vector3.up * 1.3f, PHead, 0.5f), CorruptDonutOuter);
            // Clears the caption before the camera returns.
            CutSay(null, null);
            // a câmera volta para trás do jogador
            Vector3 from = CameraRig.OvPos;
            yield return CutShot(1.3f, k => Vector3.Lerp(from, BehindPlayer(8f, 5f), E(k)), k => PHead, -1f);
        }

        /// <summary>
        /// Fades to black over dur seconds using unscaled time, so it still runs when the time
        /// scale is zero. It invokes mid at full black, waits one frame, then fades back unless a
        /// cutscene takes over.
        /// </summary>
        IEnumerator OpFadeDo(float dur, Action mid)
        {
            opFadeCol = Color.black;
            float t = 0f;
            while (t < dur) { t += Time.unscaledDeltaTime; opFade = Mathf.Clamp01(t / dur); yield return null; }
            // An exception from mid is logged rather than thrown, so the fade-out below still
            // runs.
            opFade = 1f; try { mid?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
            // Keeps one whole frame at full black after mid runs.
            yield return null;
            t = 0f;
            // When cutOn turns true, the fade-out stops, and opFade is left at its current value
            // for the cutscene to manage.
            while (t < dur && !cutOn) { t += Time.unscaledDeltaTime; opFade = 1f - Mathf.Clamp01(t / dur); yield return null; }
            if (!cutOn) opFade = 0f;
        }

        // -------------------------------------------------------------- HUD da abertura
        void OpTip(string k1, string t1, float dur, string k2 = null, string t2 = null, string k3 = null, string t3 = null)
        {
            // Stores up to three key/text pairs. A key string may hold several caps separated by
            // '|'. Pairs two and three stay null when omitted, and DrawOpeningHud skips them.
            opTipK1 = k1; opTip = t1; opTipK2 = k2; opTipT2 = t2; opTipK3 = k3; opTipT3 = t3;
            // The start time uses unscaled time, so tips time out the same way while paused.
            opTipAt = Time.unscaledTime; opTipDur = dur; Sfx.Play(Snd.Click, 0.35f, 1.4f);
        }
        /// <summary>
        /// Sets one speaker line. DrawOpeningHud shows it until dur seconds of unscaled time pass.
        /// </summary>
        void OpLine(string who, string text, float dur) { opLineWho = who; opLineText = text; opLineAt = Time.unscaledTime; opLineDur = dur; }

        /// <summary>
        /// Draws the cutscene letterbox bars, then the caption and the skip hint while a cutscene
        /// is on.
        /// </summary>
        void DrawCutOverlay()
        {
            // dt advances only on Repaint, because OnGUI runs several times per frame. The 0.05
            // cap stops a long frame from jumping the bars.
            float dt = Event.current.type == EventType.Repaint ? Mathf.Min(Time.unscaledDeltaTime, 0.05f) : 0;
            // At rate 2.5 per second, the bars fully slide in or out in 0.4 s.
            cutBars = Mathf.MoveTowards(cutBars, cutOn ? 1f : 0f, dt * 2.5f);
            // Nothing is drawn once the bars have fully retracted.
            if (cutBars <= 0.001f) return;
            // Each bar reaches at most 11% of screen height, scaled by the eased slide value.
            float h = Gui.H * 0.11f * E(cutBars);
            Gui.Rect(new Rect(0, 0, Gui.W, h), Color.black);
            Gui.Rect(new Rect(0, Gui.H - h, Gui.W, h), Color.black);
            // After a cutscene ends, only the retracting bars are drawn.
            if (!cutOn) return;
            // legenda da fala — com entrada suave.
            if (!cutNarr && !string.IsNullOrEmpty(cutLine))
            {
                // The caption fades in over 0.25 s after cutLineT is set.
                float a = Mathf.Clamp01((Time.unscaledTime - cutLineT) * 4f);
                Color nc = OpWhoColor(cutWho);
                float boxW = 1100f;
                Rect box = new Rect(Gui.W / 2 - boxW / 2, Gui.H - h - SkyInner, boxW, 104f);
                // The global GUI colour carries the fade alpha and is restored afterwards, so the
                // alpha does not leak into later drawing.
                Color prev = GUI.color; GUI.color = new Color(1f, 1f, 1f, a);
                Gui.SoftGlow(box, new Color(0f, 0f, 0f, NarrIn), AltarTopR);
                Gui.RoundRect(box, new Color(0.02f, 0.02f, 0.05f, 0.62f), 12);
                if (!string.IsNullOrEmpty(cutWho)) Gui.Text(new Rect(box.x + 26, box.y + 10, box.width - 52, 26), cutWho, PStar, Color.Lerp(nc, Color.white, AltarStepRise), TextAnchor.MiddleLeft, FontStyle.Bold);
                Gui.Para(new Rect(box.x + 26, box.y + CorruptDonutOuter, box.width - 52, box.height - 46), cutLine, 20, new Color(0.97f, 0.97f, 1f, 1f));
                GUI.color = prev;
            }
            // dica "Pular cena" aparece com delay (não poluir logo na abertura)
            float sk = Mathf.Clamp01((Time.unscaledTime - cutStartT - 0.6f) * 2f) * 0.75f;
            // sk stays 0 for the first 0.6 s of the cutscene. (t − 0.6)·2 reaches 1 at t = 1.1 s,
            // so the hint peaks there at 0.75 alpha.
            if (sk > 0.01f)
            {
                // The key cap is centred vertically in the lower bar: y = H − h/2 − 13 for a
                // 26-unit-high cap.
                Rect tk = new Rect(Gui.W - 250f, Gui.H - h * 0.5f - 13f, 64f, 26f);
                Color prev = GUI.color; GUI.color = new Color(1, 1, 1, sk);
                Gui.KeyCap(tk, "Espaço"); Gui.Text(new Rect(tk.xMax + 10f, tk.y, HeroRaidDrop, 26), "pular cena", 15, Color.white, TextAnchor.MiddleLeft, FontStyle.Bold);
                GUI.color = prev;
            }
        }

        /// <summary>
        /// Covers the whole screen with opFadeCol at alpha opFade, clamped to 0..1. Values at or
        /// below 0.001 draw nothing.
        /// </summary>
        void DrawOpenFade()
        {
            if (opFade <= 0.001f) return;
            Color c = new Color(opFadeCol.r, opFadeCol.g, opFadeCol.b, Mathf.Clamp01(opFade));
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), c);
        }

        /// <summary>
        /// Draws the cutscene overlay first on every pass. The skip dialog then replaces everything
        /// else. Tips, lines, the boss bar and the skip button appear only during the opening and
        /// outside the prologue and starter screens.
        /// </summary>
        void DrawOpeningHud()
        {
            DrawCutOverlay();
            if (showSkipAsk) { DrawSkipAsk(); return; }
            if (!inOpening || showPrologue || showStarter) return;
            float now = Time.unscaledTime;
            if (opTip != null && now - opTipAt < opTipDur)
            {
                // Alpha fades in over 0.25 s and out over the last 0.5 s. With dur 3 at 2.8 s
                // elapsed, it is 1 × clamp01(0.2·2) = 0.4.
                float a = Mathf.Clamp01((now - opTipAt) * 4f) * Mathf.Clamp01((opTipDur - (now - opTipAt)) * 2f);
                var items = new List<(string, string)> { (opTipK1, opTip) };
                if (opTipK2 != null) items.Add((opTipK2, opTipT2));
                if (opTipK3 != null) items.Add((opTipK3, opTipT3));
                // Widths are summed with a 26-unit gap per item and the trailing gap is removed,
                // so the group is centred on screen.
                float w = 0f; foreach (var it in items) w += TipW(it.Item1, it.Item2) + 26f; w -= 26f;
                float x = Gui.W / 2 - w / 2, y = Gui.H - 262f;
                var pill = new Rect(x - AltarTopR, y - 10, w + GlHalf, 48);
                Color prev = GUI.color; GUI.color = new Color(1, 1, 1, a);
                Gui.RoundRect(pill, new Color(0.02f, 0.03f, 0.06f, RollTime), SvmFogCell);
                Gui.RoundFrame(pill, new Color(OpLeaf.r, OpLeaf.g, OpLeaf.b, 0.6f), 1.5f, SvmFogCell);
                foreach (var it in items)
                {
                    // Each '|' piece becomes its own cap, at least 28 wide, with 4 units between
                    // caps. This must match TipW, or the centring goes wrong.
                    foreach (string k in (it.Item1 ?? "").Split('|')) { float kw = Mathf.Max(28, Gui.TextWidth(k, 14) + TunnelCeil); Gui.KeyCap(new Rect(x, y, kw, 28), k); x += kw + 4; }
                    x += 6; float tw = Gui.TextWidth(it.Item2 ?? "", PCrystal); Gui.Text(new Rect(x, y, tw + 6, 28), it.Item2 ?? "", PCrystal, Color.white, TextAnchor.MiddleLeft, FontStyle.Bold); x += tw + 26;
                }
                GUI.color = prev;
            }
            // The speaker line uses the same fade timing as tips.
            if (opLineText != null && now - opLineAt < opLineDur)
            {
                float a = Mathf.Clamp01((now - opLineAt) * 4f) * Mathf.Clamp01((opLineDur - (now - opLineAt)) * 2f);
                float boxW = 900; var box = new Rect(Gui.W / 2 - boxW / 2, Gui.H - 360f, boxW, ExploreRadius);
                Color prev = GUI.color; GUI.color = new Color(1, 1, 1, a);
                Gui.RoundRect(box, new Color(0.02f, 0.02f, 0.05f, 0.55f), 12);
                Gui.Text(new Rect(box.x + GalHoldZ1, box.y + 6, box.width - CorruptDonutOuter, 22), opLineWho ?? "", 16, Color.Lerp(OpWhoColor(opLineWho), Color.white, AltarStepRise), TextAnchor.MiddleLeft, FontStyle.Bold);
                Gui.TextFit(new Rect(box.x + GalHoldZ1, box.y + 30, box.width - CorruptDonutOuter, 32), opLineText, PEmber, Color.white, TextAnchor.MiddleLeft, FontStyle.Bold);
                GUI.color = prev;
            }
            // chefe no bunker: barra de vida do Toren.
            if (opPhase == 6 && opBoss != null) DrawOpBossBar();
            // The skip button is hidden during cutscenes, during dialogs and while dead.
            if (!cutOn && dialog == null && !dead)
            {
                var sk = new Rect(Gui.W / 2 - 100f, 66f, 200f, TrSpeed);
                // Phase 6 is when the boss bar can be drawn, and the button uses a different y
                // then.
                if (opPhase == 6) sk.y = TravSpawnMin;
                if (Gui.Button(sk, "Pular abertura", new Color(0.12f, 0.14f, 0.2f, RiftClose), 15)) AskSkipOpening();
            }
        }

        /// <summary>
        /// Measures one tip item the same way DrawOpeningHud lays it out. A null or empty key
        /// string still yields one minimum-width 28 cap, because splitting an empty string returns
        /// one empty piece.
        /// </summary>
        static float TipW(string keys, string text)
        {
            float w = 0; foreach (string k in (keys ?? "").Split('|')) w += Mathf.Max(28, Gui.TextWidth(k, 14) + TunnelCeil) + 4;
            return w + 6 + Gui.TextWidth(text ?? "", PCrystal);
        }

        /// <summary>
        /// Draws the boss name panel and a health bar.
        /// </summary>
        void DrawOpBossBar()
        {
            var f = opBoss;
            // pct is the share of health above minHp. With hp 60, minHp 20 and maxHp 120, it is
            // 40/100 = 0.4. Max(1, …) avoids division by zero when the range is empty.
            float pct = Mathf.Clamp01((f.hp - f.minHp) / Mathf.Max(1, f.maxHp - f.minHp));
            float bw = 700, x = Gui.W / 2 - bw / 2, y = FarCell;
            Color C = CorruptPurple;
            Gui.RoundRect(new Rect(Gui.W / 2 - 280, y, 560, CorruptCrossL), new Color(0.02f, 0.02f, 0.05f, NarrIn), TunnelCeil);
            Gui.Text(new Rect(x, y + 1, bw, FarCell), "◆   CHEFE DA ABERTURA   ◆", 12, new Color(C.r, C.g, C.b, 0.95f), TextAnchor.MiddleCenter, FontStyle.Bold);
            Gui.Text(new Rect(x, y + TunnelCeil, bw, 30), "TOREN, O GUIA CORROMPIDO", 24, Color.white, TextAnchor.MiddleCenter, FontStyle.Italic);
            Rect track = new Rect(x + 50, y + 54, bw - 100, GalHoldZ1);
            var rim = new Rect(track.x - 5, track.y - 5, track.width + 10, track.height + 10);
            Gui.RoundRect(rim, new Color(0.04f, 0.03f, 0.07f, 0.92f), 10);
            Gui.RoundFrame(rim, new Color(C.r, C.g, C.b, 0.95f), 2f, 10);
            // Fills below 0.2% are skipped.
            if (pct > 0.002f)
            {
                var fill = new Rect(track.x, track.y, track.width * pct, track.height);
                // The lerp factor is 0.5 below half health and 0 otherwise, so the fill shifts
                // halfway toward the second colour once pct drops under 0.5.
                Gui.RoundRect(fill, Color.Lerp(new Color(0.62f, NarrOut, 1f), new Color(1f, NarrOut, NarrIn), pct < 0.5f ? 0.5f : 0f), 6);
            }
            // A thin mark at the track's midpoint shows the 50% line.
            Gui.Rect(new Rect(track.x + track.width * 0.5f - 1, track.y, 2, track.height), new Color(1f, 1f, 1f, NarrOut));
        }

        /// <summary>
        /// Modal confirmation drawn over a dimmed screen. DrawOpeningHud draws nothing else while
        /// showSkipAsk is set.
        /// </summary>
        void DrawSkipAsk()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            var box = new Rect(Gui.W / 2 - SerpentR, Gui.H / 2 - EgShowR, 660, 300);
            Gui.GlassPanel(box, 22f);
            Gui.OrnateTitle(box.center.x, box.y + 48f, "Pular a abertura?", AscMax, EgShowR, 1f);
            // The text depends on Save.chosenStart: when it is false, the player is told a weapon
            // choice comes with the skip.
            Gui.Para(new Rect(box.x + CorruptCrossL, box.y + RnSpacing, box.width - 88, 100), Save.chosenStart
                ? "Você chega direto em Drazyg, ao lado da caravana, e recebe as recompensas da abertura (a Marca da Árvore, o título e o conjunto do Rastreador)."
                : "Você chega direto em Drazyg, ao lado da caravana, escolhe a arma e recebe as recompensas da abertura (a Marca da Árvore, o título e o conjunto do Rastreador).", PEmber, Gui.GlassSub);
            Rect keep = new Rect(box.x + CorruptCrossL, box.yMax - GhX, 270, 54), skip = new Rect(box.xMax - 314, box.yMax - GhX, 270, 54);
            // Keeping the story only closes the dialog. Skipping hands control to DoSkipOpening.
            if (Gui.Button(keep, "Continuar a história", Gui.PanelLight, PEmber)) { showSkipAsk = false; Sfx.Play(Snd.Click, 0.5f, NormDmg); }
            if (Gui.Button(skip, "Pular a abertura", new Color(0.55f, 0.32f, 0.12f, 1f), PEmber)) DoSkipOpening();
        }

        // -------------------------------------------------------------- geometria da abertura
        Vector3 OP(float x, float y, float z) => new Vector3(oO.x + x, OpenY + y, oO.z + z);
        /// <summary>
        /// OP adds local x and z to oO and y to OpenY. The Vector3 overload just unpacks its
        /// argument.
        /// </summary>
        Vector3 OP(Vector3 l) => OP(l.x, l.y, l.z);
        static Color OC(string h) => VoxelFactory.Hex(h);

        /// <summary>
        /// Shifts all three channels by the same random d in [−k, k] and clamps each channel, which
        /// varies brightness only. Alpha is forced to 1. Each call consumes one ogR draw.
        /// </summary>
        Color Jit(Color c, float k)
        {
            float d = ((float)ogR.NextDouble() * 2f - 1f) * k;
            return new Color(Mathf.Clamp01(c.r + d), Mathf.Clamp01(c.g + d), Mathf.Clamp01(c.b + d), 1f);
        }
        /// <summary>
        /// Uniform value in [a, b) from ogR. Like Jit, each call advances the shared sequence, so
        /// adding or reordering calls changes all geometry generated later.
        /// </summary>
        float Rf(float a, float b) => a + (float)ogR.NextDouble() * (b - a);

        /// <summary>
        /// Appends one axis-aligned box in opening space. Corners are normalised, so order does not
        /// matter: x0 = 5 and x1 = 2 give min x 2 and max x 5.
        /// </summary>
        void OBox(List<WorldGen.Box> l, float x0, float y0, float z0, float x1, float y1, float z1, Color c, bool collide, bool glow = false)
        {
            // Alpha is forced opaque regardless of the colour passed in.
            c.a = 1f;
            l.Add(new WorldGen.Box
            {
                min = OP(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Min(z0, z1)),
                max = OP(Mathf.Max(x0, x1), Mathf.Max(y0, y1), Mathf.Max(z0, z1)),
                col = c, collide = collide, glow = glow
            });
        }
        /// <summary>
        /// Sol adds colliding boxes to the solid list. Dec adds non-colliding boxes to the detail
        /// list, and Glo adds non-colliding boxes with the glow flag to the same list.
        /// </summary>
        void Sol(float x0, float y0, float z0, float x1, float y1, float z1, Color c) => OBox(ogSolid, x0, y0, z0, x1, y1, z1, c, true);
        void Dec(float x0, float y0, float z0, float x1, float y1, float z1, Color c) => OBox(ogDeco, x0, y0, z0, x1, y1, z1, c, false);
        void Glo(float x0, float y0, float z0, float x1, float y1, float z1, Color c) => OBox(ogDeco, x0, y0, z0, x1, y1, z1, c, false, true);
        /// <summary>
        /// The C variants take a centre and half extents: cx = 10 and hx = 2 span x 8..12.
        /// </summary>
        void SolC(float cx, float cz, float hx, float hz, float y0, float y1, Color c) => Sol(cx - hx, y0, cz - hz, cx + hx, y1, cz + hz, c);
        void DecC(float cx, float cz, float hx, float hz, float y0, float y1, Color c) => Dec(cx - hx, y0, cz - hz, cx + hx, y1, cz + hz, c);

        void BuildOpeningGeo()
        {
            ogSolid = new List<WorldGen.Box>(4096);
            ogDeco = new List<WorldGen.Box>(16384);
            // A fixed seed gives the same layout every run, as long as the builders draw from ogR
            // in the same order.
            ogR = new System.Random(4711);
            // The base slab's top sits at −0.01, just under the floor tiles laid at 0.
            Sol(-75f, -3f, -70f, CpEventR, -0.01f, ReviveWait, OC("2a2630"));
            BuildBordaGeo();
            BuildCampGeo();
            BuildPlazaGeo();
            BuildFarDrazyg();
            Material lit = gen != null ? gen.LitMat : null;
            Material glow = gen != null ? gen.GlowMat : null;
            // Each list becomes its own chunked mesh under dungeonRoot. The solid list passes true
            // where the detail list passes false.
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "AberturaSolida", ogSolid, lit, glow, true, 32f, false);
            WorldGen.BuildBoxMeshChunked(dungeonRoot, "AberturaDetalhes", ogDeco, lit, glow, false, CorruptDonutOuter, false);
            // The lists are released after meshing. Any later Sol, Dec or Glo call would fail on a
            // null list.
            ogSolid = null;
            ogDeco = null;
            BuildManto();
            BuildCampLights();
        }

        /// <summary>
        /// Indices 0 to 3 map to fixed depths, and any other index returns 152.
        /// </summary>
        static float OpCrackZ(int i)
        {
            switch (i)
            {
                case 0: return SvmFogCell;
                case 1: return 54f;
                case 2: return 76f;
                case 3: return EgCell;
            }
            return 152f;
        }

        /// <summary>
        /// Each colour property parses a new Color on every access.
        /// </summary>
        Color RockA => OC("3b3544");
        Color RockB => OC("");
        Color StoneA => OC("6a6470");
        Color StoneB => OC("514b58");
        Color CrackC => OC("");
        Color CrackHot => OC("");
        Color CrysC => OC("");
        Color CrysL => OC("");

        /// <summary>
        /// When road &gt; 0, it lays 2-unit road tiles across [−road, road] with 0.05 gaps between
        /// them. It then covers [x0, x1] with 3-unit ash tiles, skipping cells that overlap the
        /// road.
        /// </summary>
        void AshFloor(float x0, float x1, float z0, float z1, float road)
        {
            Color roadA = OC("5a5560"), roadB = OC("4c4854"), roadC = OC("67606d");
            Color ashA = OC("463e4c"), ashB = OC("3a3442"), ashC = OC("");
            if (road > 0f)
            {
                for (float z = z0; z < z1; z += 2f)
                    for (float x = -road; x < road; x += 2f)
                    {
                        double r = ogR.NextDouble();
                        // The road tile colour is picked with roughly 40/35/25% odds.
                        Color c = r < 0.4 ? roadA : r < 0.75 ? roadB : roadC;
                        // About 8% of road tiles are darkened halfway toward a darker tone.
                        if (ogR.NextDouble() < 0.08) c = Color.Lerp(c, OC("2a2530"), 0.5f);
                        Dec(x + 0.05f, HomeSeaLevel, z + 0.05f, x + 1.95f, 0f, z + 1.95f, Jit(c, 0.025f));
                    }
            }
            for (float z = z0; z < z1; z += 3f)
                for (float x = x0; x < x1; x += 3f)
                {
                    // An ash cell [x, x+3] is skipped when it overlaps (−road, road). With road 4,
                    // x = −6 is skipped because −3 > −4, and x = −9 is kept because −6 is not
                    // greater than −4.
                    if (road > 0f && x + 3f > -road && x < road) continue;
                    double r = ogR.NextDouble();
                    Color c = r < 0.45 ? ashA : r < 0.85 ? ashB : ashC;
                    // Each ash tile's top height is random between −0.02 and 0.06, which gives an
                    // uneven surface.
                    Dec(x, HomeSeaLevel, z, x + 3f, Rf(-0.02f, 0.06f), z + 3f, Jit(c, 0.03f));
                }
        }

        /// <summary>
        /// Builds both walls, with s = −1 for the left side and s = 1 for the right side. Each wall
        /// is a run of random-length segments with a lower inward ledge and sometimes a cap.
        /// Decorative pillars with corner caps and a glowing shard are placed further out.
        /// </summary>
        void CliffWalls(float z0, float z1, float inner)
        {
            for (int s = -1; s <= 1; s += 2)
            {
                float z = z0;
                while (z < z1)
                {
                    float len = Rf(3.5f, 7f);
                    float h = Rf(7f, FarCell);
                    // The inner face is pushed 0 to 2.5 units past inner, while the outer face
                    // stays fixed, so the wall edge facing the path is ragged.
                    float xIn = s * (inner + Rf(0f, 2.5f));
                    float xOut = s * (inner + TunnelCeil);
                    Sol(xIn, 0f, z, xOut, h, z + len, Jit(ogR.NextDouble() < 0.5 ? RockA : RockB, 0.03f));
                    // The ledge extends from xIn toward the centre (−s), so it sticks out into the
                    // path side.
                    Sol(xIn, 0f, z + 0.4f, xIn - s * Rf(0.6f, StageH), h * Rf(NarrOut, RollTime), z + len * Rf(0.4f, 0.9f), Jit(RockA, 0.04f));
                    if (ogR.NextDouble() < 0.5)
                        Dec(xIn + s * 1f, h, z + 1f, xIn + s * 3f, h + Rf(1f, 4f), z + len * 0.6f, Jit(RockB, 0.03f));
                    // The last segment can overshoot z1 by up to one segment length, at most 7
                    // units.
                    z += len;
                }
                // Pillars start 10 units after z0, with a random gap between them.
                for (float pz = z0 + 10f; pz < z1; pz += Rf(SvmFogCell, GlHalf))
                {
                    float px = s * Rf(inner + AltarTopR, inner + 32f);
                    float ph = Rf(AltarTopR, TrSpeed);
                    DecC(px, pz, 3f, 3f, 0f, ph, Jit(OC("2d2834"), 0.03f));
                    DecC(px, pz, RippleSpeed, RippleSpeed, ph, ph + 1.2f, Jit(OC("38323f"), 0.03f));
                    for (int j = 0; j < 4; j++)
                        if (ogR.NextDouble() < 0.6)
                            DecC(px + (j % 2 == 0 ? -2.6f : GainLife), pz + (j < 2 ? -2.6f : GainLife), RollTime, RollTime, ph + 1.2f, ph + Rf(2f, 3.5f), OC("38323f"));
                    if (ogR.NextDouble() < 0.6)
                        Glo(px - s * 3.05f, ph * 0.6f, pz - 0.5f, px - s * 3.1f, ph * 0.6f + 1.4f, pz + 0.5f, CrysC);
                }
            }
        }

        /// <summary>
        /// Even i places a cluster on the negative side and odd i on the positive side. Each
        /// cluster has 2 to 4 shards, because Next(3) returns 0 to 2. The first shard of each
        /// cluster uses CrysL.
        /// </summary>
        void Crystals(int count, float xa, float xb, float z0, float z1)
        {
            for (int i = 0; i < count; i++)
            {
                float cx = (i % 2 == 0 ? -1 : 1) * Rf(xa, xb);
                float cz = Rf(z0, z1);
                int n = 2 + ogR.Next(3);
                for (int j = 0; j < n; j++)
                {
                    float r = Rf(0.18f, NarrIn);
                    float h = Rf(0.6f, 2.1f);
                    float x = cx + Rf(-0.7f, RollTime);
                    float z = cz + Rf(-0.7f, RollTime);
                    Glo(x - r, 0f, z - r, x + r, h, z + r, j == 0 ? CrysL : CrysC);
                }
            }
        }

        /// <summary>
        /// Trunks alternate sides the same way as crystals. Each tree has a colliding 0.64-wide
        /// trunk and three branches. Each branch has three twig blocks that step 0.6 along a random
        /// direction and rise 0.35 per step.
        /// </summary>
        void DeadTrees(int count, float xa, float xb, float z0, float z1)
        {
            Color bark = OC("");
            Color twig = OC("");
            for (int i = 0; i < count; i++)
            {
                float x = (i % 2 == 0 ? -1 : 1) * Rf(xa, xb);
                float z = Rf(z0, z1);
                float h = Rf(3.5f, TrRibWide);
                SolC(x, z, 0.32f, 0.32f, 0f, h, Jit(bark, 0.03f));
                for (int b = 0; b < 3; b++)
                {
                    float by = h * Rf(0.5f, 0.95f);
                    float dx = Rf(-1f, 1f);
                    float dz = Rf(-1f, 1f);
                    for (int k = 1; k <= 3; k++)
                        DecC(x + dx * k * 0.6f, z + dz * k * 0.6f, 0.16f, 0.16f, by + k * 0.35f, by + k * 0.35f + 0.4f, Jit(twig, 0.03f));
                }
            }
        }

        /// <summary>
        /// Lays n glowing segments 0.9·dx apart along x. Their z follows a sine whose phase is
        /// shifted by seed, and every third segment (i = 0, 3, 6, …) uses the hot colour.
        /// </summary>
        void CrackLine(float x0, float z0, float dx, int n, int seed)
        {
            for (int i = 0; i < n; i++)
            {
                float x = x0 + dx * i * 0.9f;
                float z = z0 + Mathf.Sin(i * KPersp + seed) * NormDmg;
                Glo(x - 0.5f, 0f, z - 0.14f, x + 0.5f, 0.07f, z + 0.14f, i % 3 == 0 ? CrackHot : CrackC);
            }
        }
    }
}
