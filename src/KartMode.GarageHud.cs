/*
 * Runs the pre-race garage and draws the in-race HUD for KartMode. OpenGarage stamps the garage
 * start time and builds a spinning pedestal with the chosen vehicle on the track. After that,
 * UpdateGarage animates it every frame, while DrawGarage's GUI buttons change selVeh and selPaint.
 * UpdateGarage compares those against the last built values and rebuilds only on a change. Leaving
 * goes through GarageConfirm, or through the timed auto-start when online. During a race,
 * DrawRaceHud layers flashes, place, lap or battle timers, standings, gauges, hints, countdown and
 * toast, all timed on unscaled time.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        // --------- Garage ---------
        void OpenGarage(bool online)
        {
            // garageAt feeds both the online auto-start in UpdateGarage and the seconds-left label
            // in DrawGarage.
            garageOnline = online;
            garageReady = false;
            garageAt = Time.unscaledTime;
            if (!fromMenu)
            {
                // With no race tracks the garage falls back to track 0, and BuildTrack runs only
                // when the shown track differs from the current one.
                var show = raceTracks != null && raceTracks.Length > 0 ? raceTracks[0] : 0;
                if (trackId != show) BuildTrack(show);
            }
            st = St.Garage;
            BuildGarageVehicle();
            SnapCamera();
            Sfx.PlayMusic(Music.Tavern);
        }

        /// <summary>Monta a garagem (pedestal e veículo escolhido) e a posiciona na pista.</summary>
        void BuildGarageVehicle()
        {
            if (garageRoot == null)
            {
                // The pedestal is built once per garage lifetime; later calls reach only the
                // vehicle rebuild below.
                var go = new GameObject("Garagem");
                garageRoot = go.transform;
                garageRoot.SetParent(root, false);
                var pb = new WorldGen.MB();
                // plataforma do pedestal
                for (var i = 0; i < 8; i++)
                {
                    // Eight boxes 4.6 long, centred and turned 22.5° apart, span 180°, which
                    // already covers the whole circle because each box is symmetric, so they form
                    // a 16-point disc with alternating shades.
                    var rot = Quaternion.Euler(0f, i * 22.5f, 0f);
                    OBox(pb, new Vector3(0f, -0.25f, 0f), new Vector3(4.6f, 0.5f, 1.9f), rot,
                        i % 2 == 0 ? new Color(0.22f, 0.2f, 0.32f) : new Color(0.28f, 0.25f, 0.4f), emission: false, wall: true);
                }
                // arestas luminosas
                for (var i = 0; i < 16; i++)
                {
                    // Sixteen strips at 22.5° steps cover the full 360°, each pushed 2.25 out
                    // along its own rotated forward to trace the rim.
                    var rot = Quaternion.Euler(0f, i * 22.5f, 0f);
                    OBox(pb, rot * new Vector3(0f, 0.02f, 2.25f), new Vector3(0.6f, NetRate, 0.12f), rot, Neon, emission: true, wall: true);
                }
                WorldGen.MakeObject(garageRoot, "Pedestal", pb, new WorldGen.MB(), tLit, tGlow, false);
            }
            // reconstrói o veículo
            if (garageVm != null && garageVm.root != null) Object.Destroy(garageVm.root.gameObject);
            // The old vehicle is destroyed first so that only one vehicle model ever sits under
            // garageRoot.
            garageVm = BuildVehicle(garageRoot, selVeh, PaintColor(selPaint, selVeh), MyLook(), Gui.Accent);
            // These records let UpdateGarage detect a new vehicle or paint and call back here.
            garageVehBuilt = selVeh;
            garagePaintBuilt = selPaint;
            // enquanto na garagem, fica no ponto da pista para onde a câmera olha
            if (main != null)
            {
                var p = PathPoint(main, GarageTime, out var tg, out var up, out _);
                // The root is raised 0.3 along the track's up vector. Yaw comes from the tangent
                // via Atan2(x, z): a tangent of (1,0,0) gives 90°.
                garageRoot.position = p + up * 0.3f;
                garageYaw = Mathf.Atan2(tg.x, tg.z) * Mathf.Rad2Deg;
            }
            else garageRoot.position = Origin;
        }

        void DestroyGarage()
        {
            if (garageRoot != null) Object.Destroy(garageRoot.gameObject);
            garageRoot = null;
            garageVm = null;
            // With -1 no vehicle index (0 or above) can match, so the next garage is always
            // treated as needing a build.
            garageVehBuilt = -1;
        }

        void UpdateGarage(float dt)
        {
            // garageRoot is rotated at 22° per second of unscaled time, so it keeps spinning even
            // when timeScale is zero.
            if (st != St.Garage || garageRoot == null) return;
            garageRoot.rotation = Quaternion.Euler(0f, Time.unscaledTime * 22f, 0f);
            if (garageVm != null)
            {
                // pneus/rodas e anéis girando
                foreach (var w in garageVm.wheels)
                    if (w != null) w.localRotation = Quaternion.Euler(Time.unscaledTime * 90f, 0f, 0f);
                foreach (var rg in garageVm.rings)
                    if (rg != null) rg.localRotation = Quaternion.Euler(Time.unscaledTime * 120f, 0f, 0f);
                // Only motorbikes bob, around 0.12 height with a sine at 3 rad/s; karts stay at 0.
                garageVm.tilt.localPosition = new Vector3(0f, garageVm.moto ? 0.12f + Mathf.Sin(Time.unscaledTime * 3f) * NetRate : 0f, 0f);
                PoseRider(garageVm, Mathf.Sin(Time.unscaledTime * 0.8f) * 0.4f, 0f, Time.unscaledTime);
                // fumacinha de exaustão
                if (Random.value < 0.4f)
                {
                    // The roll below 0.4 runs per frame, so puffs come on roughly 40% of frames.
                    // Each exhaust point is moved into world space from the body.
                    foreach (var p in garageVm.exhaust)
                        Fx.Mote(garageVm.body.TransformPoint(p), -garageVm.root.forward * 2f + Vector3.up * 0.5f,
                            Color.Lerp(VehicleDef(selVeh).glow, Color.white, 0.4f), new Color(1f, 1f, 1f, 0f), 0.15f, 0.5f);
                }
            }
            // reconstrói o veículo só quando muda escolhido (kart↔moto) ou a cor
            if (garageVehBuilt != selVeh || garagePaintBuilt != selPaint) BuildGarageVehicle();
            // corrida online: a garagem mostra uns segundinhos e começa sozinha
            if (garageOnline && !garageReady && Time.unscaledTime - garageAt > GarageTime) GarageDone();
            // Checking garageReady keeps Enter from confirming twice once the player is waiting
            // online.
            if (InputUtil.KeyDown(AVKey.Enter) && !garageReady) GarageConfirm();
        }

        /// <summary>Confirmar a garagem: vindo do menu, salva as escolhas e começa;
        /// senão, encerra a garagem.</summary>
        void GarageConfirm()
        {
            // From the menu, fromMenu is cleared and prefs are saved before the garage is torn
            // down and the race is started. Otherwise GarageDone handles the exit.
            Sfx.Play(Snd.Rune, 0.6f, 1.1f);
            if (fromMenu)
            {
                fromMenu = false;
                SavePrefs();
                DestroyGarage();
                StartFromMenu();
            }
            else GarageDone();
        }

        /// <summary>Tela da garagem: veículos e cores à esquerda, detalhes à direita.</summary>
        void DrawGarage()
        {
            // This is an immediate-mode GUI method: it must run inside an OnGUI pass because it
            // reads Event.current and GUI.Button.
            float w = Gui.W, h = Gui.H;
            Gui.Text(new Rect(0, 20, w, 60), "GARAGEM ARCANA", 48, Neon, TextAnchor.MiddleCenter, 3);
            // Race mode shows the cup name and battle shows a fixed label. Any other kind shows
            // the first race track's name, which needs raceTracks to be non-empty.
            var modo = kind == Kind.Race ? ModeNames[0] + "  •  " + CupLabel()
                     : kind == Kind.Battle ? ModeNames[3] : TrackName(raceTracks[0]);
            Gui.Text(new Rect(0, 76, w, 26), modo, 18, Gui.GlassSub, TextAnchor.MiddleCenter);

            // lista de veículos
            const float LX = 30f, LW = 380f, LY = 120f, LH = 720f;
            var panelL = new Rect(LX, LY, LW, LH);
            Gui.GlassPanel(panelL);
            Gui.Text(new Rect(LX + 20, LY + 12, 300, AfterFirst), "VEÍCULOS", 19, Color.white, TextAnchor.MiddleLeft, 1);
            for (var i = 0; i < Vehicles.Length; i++)
            {
                var v = Vehicles[i];
                // Rows sit 80 px apart and are 72 px tall, so they leave an 8 px gap.
                var r = new Rect(LX + GarageTime, LY + 50 + i * 80, LW - AfterFirst, 72);
                bool hov = r.Contains(Event.current.mousePosition), sel = selVeh == i;
                Gui.GlassRow(r, hov, sel, 12f);
                if (sel) Gui.RoundFrame(r, v.glow, 2f, 12f);
                Gui.RoundRect(new Rect(r.x + 12, r.y + 16, 40, 40), new Color(v.body.r, v.body.g, v.body.b, 0.9f), ResultsWait);
                Gui.RoundFrame(new Rect(r.x + 12, r.y + 16, 40, 40), v.glow, 2f, ResultsWait);
                Gui.Text(new Rect(r.x + FovBase, r.y + 8, r.width - 80, AfterFirst), v.name, 19, sel ? v.glow : Color.white, TextAnchor.MiddleLeft, 1);
                Gui.Text(new Rect(r.x + FovBase, r.y + 38, r.width - 80, 24), v.moto ? "Moto arcana" : "Kart mágico", 14, Gui.GlassSub, TextAnchor.MiddleLeft);
                // An invisible button over the whole row makes the full row clickable. Clicks are
                // ignored once garageReady is set.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) && !garageReady)
                {
                    selVeh = i;
                    Sfx.Play(Snd.Click, 0.5f, 1.1f);
                }
            }

            // painel de detalhes + cores
            const float PX = 30f, PW = 410f, PY = 120f, PH = 720f;
            var panelR = new Rect(w - PX - PW, PY, PW, PH);
            Gui.GlassPanel(panelR);
            var vd = VehicleDef(selVeh);
            Gui.Text(new Rect(panelR.x + 20, panelR.y + 12, panelR.width - 40, 36), vd.name, 26, vd.glow, TextAnchor.MiddleLeft, 2);
            Gui.ParaFit(new Rect(panelR.x + 20, panelR.y + 52, panelR.width - 40, 46), vd.desc, 15, Gui.GlassSub, TextAnchor.UpperLeft);
            float sy = panelR.y + 108;
            // Speed, acceleration, handling and weight are read on a 0–5 scale and divided by 5,
            // so a stat of 4 fills 0.8 of the bar.
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Velocidade", vd.speed / 5f, new Color(1f, ThrowTime, 0.35f)); sy += 40;
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Aceleração", vd.accel / 5f, new Color(1f, Drift1, 0.35f)); sy += 40;
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Manobra", vd.handling / 5f, new Color(0.45f, 1f, 0.6f)); sy += 40;
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Peso", vd.weight / 5f, new Color(0.7f, 0.7f, Drift1)); sy += 40;
            // HP maps 60 to 0 and 150 to 1; for example, hp 105 gives (105-60)/90 = 0.5. Values
            // outside that range are clamped by StatBar.
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Vida", (vd.hp - 60f) / 90f, new Color(1f, 0.4f, 0.45f)); sy += 40;
            StatBar(new Rect(panelR.x + 20, sy, panelR.width - 40, 30), "Derrapagem", vd.drift, new Color(0.7f, 0.5f, 1f)); sy += 52;

            Gui.Text(new Rect(panelR.x + 20, sy, 300, 26), "COR", 18, Color.white, TextAnchor.MiddleLeft, 1); sy += Grav;
            // Index -1 is the vehicle's own body color, marked with a star. The loop starts there
            // so it takes the first slot.
            for (var i = -1; i < Paints.Length; i++)
            {
                int n = i + 1, per = 7;
                // Seven swatches fit per row at a 53 px pitch. For example, i = 6 gives n = 7,
                // which lands in column 0 of row 1.
                var r = new Rect(panelR.x + 20 + (n % per) * 53, sy + (n / per) * 53, 46, 46);
                Color c = i < 0 ? vd.body : Paints[i];
                Gui.RoundRect(r, c, ResultsWait);
                if (i < 0) Gui.Text(r, "★", 18, Color.white, TextAnchor.MiddleCenter, 1);
                if (selPaint == i) Gui.RoundFrame(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), Color.white, 2.5f, 12f);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none) && !garageReady)
                {
                    selPaint = i;
                    Sfx.Play(Snd.Click, 0.5f, FallDelay);
                }
            }

            var go = new Rect(w / 2 - 220, h - 130, 440, 70);
            if (garageReady) Gui.Text(go, "PRONTO!  esperando os outros...", 24, Gui.Accent, TextAnchor.MiddleCenter, 2);
            else if (Gui.Button(go, garageOnline ? "PRONTO!" : "CORRER!", Gui.Accent, 28)) GarageConfirm();
            if (garageOnline && !garageReady)
            {
                // The label uses the ceiling of the time left, so 2.3 s shows "3 s", and it never
                // goes below 0.
                var left = Mathf.Max(0f, GarageTime - (Time.unscaledTime - garageAt));
                Gui.Text(new Rect(0, h - 56, w, 26), "a corrida começa em " + Mathf.CeilToInt(left) + " s", 17, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
            }
            else if (!garageOnline && Gui.Button(new Rect(w / 2 - 100, h - 52, 200, 40), "VOLTAR", Gui.PanelLight, 16))
            {
                // VOLTAR appears only offline. From the menu it clears the garage and returns to
                // the menu state; otherwise it calls Exit.
                if (fromMenu) { DestroyGarage(); st = St.Menu; }
                else Exit();
            }
        }

        /// <summary>Nome da copa conforme as pistas da corrida.</summary>
        string CupLabel()
        {
            // A cup matches only when its track list equals raceTracks in both length and order.
            for (var c = 0; c < Cups.Length; c++)
            {
                var cup = Cups[c];
                if (cup.Length != raceTracks.Length) continue;
                bool igual = true;
                for (var i = 0; i < cup.Length; i++) if (cup[i] != raceTracks[i]) igual = false;
                if (igual) return CupNames[c];
            }
            // When no cup matches, the count is shown instead, so {2, 5} reads "2 pistas".
            return raceTracks.Length + " pistas";
        }

        static void StatBar(Rect r, string label, float frac, Color c)
        {
            // The label takes a fixed 140 px, and the bar fills the rest of the row.
            Gui.Text(new Rect(r.x, r.y, 140, r.height), label, 16, Color.white, TextAnchor.MiddleLeft);
            var bar = new Rect(r.x + 140, r.y + 8, r.width - 140, r.height - 16);
            Gui.RoundRect(bar, new Color(0f, 0f, 0f, 0.45f), 7f);
            int segs = ItemKinds;
            float seg = (bar.width - 4f) / segs;
            // The fill is rounded to whole segments and kept to at least one, so a fraction of 0
            // still lights a single segment.
            int filled = Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(frac) * segs), 1, segs);
            // Segments brighten from 70% of the color toward full along the bar.
            for (var i = 0; i < filled; i++)
                Gui.RoundRect(new Rect(bar.x + 2 + i * seg, bar.y + 2, seg - 2, bar.height - 4),
                    Color.Lerp(c * 0.7f, c, (float)i / segs), 4f);
        }

        void DrawJoining()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.35f));
            Gui.Text(new Rect(0, Gui.H * 0.4f, Gui.W, 60), "TURBO ARCANO", 50, Neon, TextAnchor.MiddleCenter, 3);
            // The dot count cycles 0 to 3, adding one every half second and wrapping every 2
            // seconds.
            var dots = Mathf.Repeat(Time.unscaledTime * 2f, 4f);
            Gui.Text(new Rect(0, Gui.H * 0.4f + FovBase, Gui.W, 30), "esperando os pilotos" + new string('.', (int)dots),
                22, Color.white, TextAnchor.MiddleCenter, 1);
        }

        // --------- HUD de corrida ---------
        void DrawRaceHud()
        {
            float w = Gui.W, h = Gui.H;
            float t = RaceT;
            // Storm and hurt flashes are drawn before everything else, so the HUD stays readable
            // on top of them.
            if (stormFlash > 0.01f) Gui.Rect(new Rect(0, 0, w, h), new Color(1, 0.97f, 0.75f, stormFlash * 0.3f));
            if (hurtFlash > 0.01f)
            {
                // flash vermelho nas bordas
                var c = new Color(1, 0.15f, 0.1f, hurtFlash * 0.35f);
                // The side strips skip the top and bottom 60 px, so the corners are not tinted
                // twice.
                Gui.Rect(new Rect(0, 0, w, 60), c);
                Gui.Rect(new Rect(0, h - 60, w, 60), c);
                Gui.Rect(new Rect(0, 60, 60, h - 120), c);
                Gui.Rect(new Rect(w - 60, 60, 60, h - 120), c);
            }
            DrawNameTags();
            // With no me, only the countdown and toast are drawn.
            if (me == null) { DrawCountdown(t); DrawToast(); return; }

            // posição (circuitos)
            if (!timeTrial)
            {
                var myPlace = me.place;
                // Places 1 to 3 each get their own color; every lower place is white.
                Color placeC = myPlace == 1 ? Gui.Accent : myPlace == 2 ? new Color(0.82f, 0.86f, 0.95f)
                             : myPlace == 3 ? new Color(0.95f, 0.62f, 0.35f) : Color.white;
                Gui.Text(new Rect(36, ResultsWait, 200, 100), myPlace + "º", 92, placeC, TextAnchor.MiddleLeft, 3);
                // The "/N" total moves further right when the place number reaches ItemKinds.
                Gui.Text(new Rect(36 + (myPlace >= ItemKinds ? 160 : 118), 52, 100, 40), "/" + drivers.Count, 26,
                    new Color(1, 1, 1, 0.7f), TextAnchor.MiddleLeft, 2);
                DrawStandings(new Rect(36, 122, 300, 26));
            }

            if (battle)
            {
                // Battle time counts from t clamped at 0, so the full BattleTime shows during the
                // countdown. The clock turns red under 30 s.
                var left = Mathf.Max(0f, BattleTime - Mathf.Max(0f, t));
                Gui.Text(new Rect(0, GarageTime, w, 50), Clock(left), 40, left < 30f ? new Color(1f, 0.5f, 0.45f) : Color.white, TextAnchor.MiddleCenter, 3);
                int alive = 0;
                foreach (var d in drivers) if (!d.outOfBattle) alive++;
                Gui.Text(new Rect(0, 62, w, 24), alive + " de pé  •  " + me.kos + " abates", 17, Gui.GlassSub, TextAnchor.MiddleCenter, 1);
                DrawLives(new Rect(w / 2 - 90, 92, BattleTime, 34));
            }
            else
            {
                // The current lap is clamped to 1..laps, so after the last lap it shows laps
                // rather than laps+1.
                var cur = Mathf.Clamp(me.lapsDone + 1, 1, laps);
                Gui.Text(new Rect(0, 12, w, 34), me.finished ? "CHEGOU!" : "VOLTA " + cur + "/" + laps, 30,
                me.lapsDone == laps - 1 && !me.finished ? new Color(1f, ThrowTime, 0.45f) : Neon, TextAnchor.MiddleCenter, 2);
                // Once finished, the clock freezes on finishTime.
                Gui.Text(new Rect(0, 46, w, 40), Clock(Mathf.Max(0f, me.finished ? me.finishTime : t)), 34, Color.white, TextAnchor.MiddleCenter, 3);
                // pista/circuito + melhor volta
                var trackInfo = TrackName(trackId);
                if (kind == Kind.Race) trackInfo = CupLabel() + "  •  " + (raceIdx + 1) + "/" + raceTracks.Length + "  •  " + trackInfo;
                if (me.bestLap > 0f) trackInfo += "  •  melhor volta " + Clock(me.bestLap);
                Gui.Text(new Rect(0, 86, w, 22), trackInfo, 15, TrackColor(trackId), TextAnchor.MiddleCenter, 1);
                if (timeTrial)
                {
                    float best = BestTime(trackId);
                    Gui.Text(new Rect(36, 24, 520, 30), HasGhost ? "Fantasma: seu recorde " + Clock(best) : "Primeira vez: faça o seu recorde!",
                        19, new Color(0.75f, 0.9f, 1f), TextAnchor.MiddleLeft, 1);
                }
                // endAt holds float.MaxValue until an end timer is set. The warning is hidden in
                // time trial and for drivers already done.
                if (endAt < float.MaxValue && !raceOver && !me.finished && !timeTrial)
                    Gui.Text(new Rect(0, 112, w, 30), "FIM DA CORRIDA EM " + Mathf.CeilToInt(Mathf.Max(0f, endAt - t)),
                        24, new Color(1f, 0.45f, 0.4f), TextAnchor.MiddleCenter, 2);
            }

            // mini-mapa e slot de item
            DrawMinimap(new Rect(w - 250, 20, 224, 224));
            DrawItemSlot(new Rect(w - 170, h - 190, 130, 130));

            // velocímetro, boosts, vida
            DrawVitals(new Rect(36, h - 170, 420, 140));

            // avisos (poeira, furacão)
            DrawWarnings(w, h);

            // asa-delta: controles de descida e marcador de mergulho
            if (me.gliding && !me.dead)
            {
                var br = new Rect(w * 0.5f - 130, h * 0.68f, 260, 16);
                Gui.RoundRect(new Rect(br.x - 4, br.y - 26, br.width + 8, br.height + 30), new Color(0, 0, 0, 0.4f), ResultsWait);
                Gui.Text(new Rect(br.x, br.y - 24, br.width, 22), "S  plana          W  mergulha", 15, new Color(0.75f, 1f, 1f, 0.9f), TextAnchor.MiddleCenter, 1);
                Gui.RoundRect(br, new Color(1, 1, 1, 0.12f), 8f);
                // glidePitch in -1..1 maps to 0..1 across the bar. A pitch of 0 sits in the middle
                // and +1 sits at the right, fully orange.
                float u = (me.glidePitch + 1f) * 0.5f;
                Gui.RoundRect(new Rect(br.x + br.width * u - 8, br.y - 2, 16, br.height + 4), Color.Lerp(new Color(0.5f, 1f, 0.8f), new Color(1f, 0.6f, 0.35f), u), 6f);
            }

            // dica de manobra no ar
            if (!me.grounded && !me.gliding && me.trickWin > 0f && !me.trickDone && !me.dead)
                Gui.Text(new Rect(0, h * 0.62f, w, 40), "ESPAÇO: MANOBRA!",
                    Mathf.RoundToInt(30f * (1f + 0.08f * Mathf.Sin(Time.unscaledTime * 18f))),
                    new Color(0.6f, 1f, 1f, 0.95f), TextAnchor.MiddleCenter, 3);
            if (NetOn)
                Gui.Text(new Rect(w - 520, h - Grav, 500, 22), NetHost ? "anfitrião" : "online", 13,
                    new Color(0.6f, Drift1, 1f, 0.7f), TextAnchor.MiddleRight);
            if (t > 0f && t < ResultsWait)
            {
                // dica de controles na base, no começo da corrida
                var hA = Mathf.Clamp01(ResultsWait - t) * Mathf.Clamp01(t);
                // hA rises over the first second and falls over the last second before
                // ResultsWait. At t = 0.5 it is 0.5, given ResultsWait is at least 1.5.
                Gui.Text(new Rect(0, h - 36, w, 24), "Shift acelera  •  Espaço: segure virando para derrapar e solte para o mini-turbo  •  no ar: Espaço = manobra  •  asa-delta: W mergulha, S plana", 15, new Color(1, 1, 1, 0.75f * hA), TextAnchor.MiddleCenter, 1);
            }

            DrawCountdown(t);
            DrawToast();
            // Battle has no finish line, so this message is left out there.
            if (me.finished && !raceOver && !battle)
                Gui.Text(new Rect(0, h * 0.62f, w, 30), "Chegou!  esperando os outros...", 22, Gui.Accent, TextAnchor.MiddleCenter, 2);
            if (me.outOfBattle)
                Gui.Text(new Rect(0, h * 0.62f, w, 30), "Eliminado  •  assistindo", 22, new Color(1f, 0.6f, 0.5f), TextAnchor.MiddleCenter, 2);
        }

        /// <summary>Manchete temporária no meio da tela.</summary>
        void DrawToast()
        {
            if (toast == null || Time.unscaledTime >= toastUntil) return;
            float age = Time.unscaledTime - toastStart;
            // Alpha drops to zero over the last third of a second before toastUntil.
            float a = Mathf.Clamp01((toastUntil - Time.unscaledTime) * 3f);
            // Size starts at 1.3× and shrinks linearly to 1× by age 0.15 s, so 40 px opens at 52
            // px.
            float sc = 1f + Mathf.Max(0f, 0.15f - age) * 2f; // "pop"
            Gui.Text(new Rect(0, Gui.H * 0.30f, Gui.W, FovBase), toast, Mathf.RoundToInt(40 * sc), new Color(toastC.r, toastC.g, toastC.b, a), TextAnchor.MiddleCenter, 3);
        }

        void DrawCountdown(float t)
        {
            // Nothing is drawn after t = 0.9, when the "JÁ!" fade has reached zero.
            if (t > 0.9f) return;
            string txt; Color c; float sc; float a; float shake;
            if (t < -3f)
            {
                // abertura: nome da pista com fade + detalhe
                float fade = Mathf.Clamp01((t + 5f) * 1.5f) * Mathf.Clamp01((-3f - t) * 2f);
                Gui.Text(new Rect(0, Gui.H * 0.2f, Gui.W, 80), TrackName(trackId).ToUpperInvariant(), 64, new Color(TrackColor(trackId).r, TrackColor(trackId).g, TrackColor(trackId).b, fade), TextAnchor.MiddleCenter, 4);
                var det = battle ? "BATALHA  •  3 vidas"
                        : kind == Kind.Race ? CupLabel() + "  •  corrida " + (raceIdx + 1) + " de " + raceTracks.Length
                        : laps + " voltas";
                Gui.Text(new Rect(0, Gui.H * 0.2f + 78, Gui.W, 30), det, 22, new Color(1f, 1f, 1f, fade * Drift1), TextAnchor.MiddleCenter, 1);
                Gui.Text(new Rect(0, Gui.H * 0.2f + 112, Gui.W, 26), "acelere bem no \"1\" para a LARGADA TURBO", 18, new Color(1f, 0.9f, 0.6f, fade * 0.8f), TextAnchor.MiddleCenter, 1);
                return;
            }
            if (t < 0f)
            {
                // n is the ceiling of -t, so t = -2.4 shows 3.
                var n = Mathf.CeilToInt(-t);
                txt = n.ToString(); c = n == 1 ? new Color(1f, Drift1, 0.3f) : new Color(1f, ThrowTime, 0.45f);
                // sc goes from 0 to 1 through each second, so each new digit starts small in sc
                // and pops largest. For example, t = -2.4 gives sc = 0.6.
                sc = 1f - Mathf.Repeat(-t, 1f); // pop a cada segundo
                // countBeep stores the last digit beeped, so each digit beeps once, however many
                // frames it lasts.
                if (countBeep != Mathf.CeilToInt(-t)) { countBeep = Mathf.CeilToInt(-t); Sfx.Play(Snd.Beep, 0.5f, 1f); }
            }
            else
            {
                txt = "JÁ!"; c = new Color(0.5f, 1f, 0.6f); sc = t;
                // Setting countBeep to 0 makes the "JÁ!" beep fire once and keeps it apart from
                // the digits 1 to 3.
                if (countBeep != 0) { countBeep = 0; Sfx.Play(Snd.Beep, 0.6f, RoadThick); }
            }
            // The pop only enlarges while sc is below 0.25, which is the start of each digit or of
            // "JÁ!".
            float pop = 1f + Mathf.Max(0f, 0.25f - sc) * RoadThick;
            // "JÁ!" stays opaque until t ≈ 0.567 and then fades to 0 at 0.9.
            a = t >= 0f ? Mathf.Clamp01((0.9f - t) * 3f) : 1f;
            // Shake applies only while sc is below 0.2, and it shrinks to zero as sc reaches 0.2.
            shake = sc < 0.2f ? Random.Range(-4f, 4f) * (1f - sc * 5f) : 0f;
            var y = t >= 0f ? -t * 60f : 0f; // no "JÁ!" desce/some
            // The shadow is drawn first, offset 4 and 6 px at 45% alpha, so the colored text sits
            // on top.
            Gui.Text(new Rect(shake + 4, Gui.H * 0.24f + y + 6, Gui.W, 190), txt, Mathf.RoundToInt(150 * pop), new Color(0f, 0f, 0f, a * 0.45f), TextAnchor.MiddleCenter, 4);
            Gui.Text(new Rect(shake, Gui.H * 0.24f + y, Gui.W, 190), txt, Mathf.RoundToInt(150 * pop), new Color(c.r, c.g, c.b, a), TextAnchor.MiddleCenter, 4);

            // timing da largada turbo: acelere na hora do "1"
            if (me != null && t < 0f && !me.puppet)
            {
                var p = new Rect(Gui.W * 0.5f - 170, Gui.H * 0.24f + 200, 340, GarageTime);
                Gui.RoundRect(new Rect(p.x - 4, p.y - 4, p.width + 8, p.height + 8), new Color(0, 0, 0, 0.45f), 9f);
                Gui.RoundRect(p, new Color(1, 1, 1, 0.12f), 7f);
                // zona ideal: 0,25–1,25 s antes do JÁ
                float a1 = Mathf.InverseLerp(-3f, 0f, -1.25f), a2 = Mathf.InverseLerp(-3f, 0f, -0.25f);
                float pulse = 0.45f + 0.25f * Mathf.Sin(Time.unscaledTime * ResultsWait);
                Gui.RoundRect(new Rect(p.x + p.width * a1, p.y + 2, p.width * (a2 - a1), p.height - 4),
                    new Color(0.45f, 1f, ThrowTime, pulse), 5f);
                // marcador do tempo atual
                float cur = Mathf.InverseLerp(-3f, 0f, t);
                Gui.Rect(new Rect(p.x + p.width * cur - 2, p.y - 5, 4, p.height + ResultsWait), Color.white);
                // A startPress value above -50 means a press was recorded. Presses before -3 are
                // pinned to the bar's left edge.
                if (me.startPress > -50f)
                {
                    // A press counts as good only strictly between -1.25 and -0.25, which is the
                    // same range as the green zone.
                    bool good = me.startPress > -1.25f && me.startPress < -0.25f;
                    float mk = Mathf.InverseLerp(-3f, 0f, Mathf.Max(-3f, me.startPress));
                    Gui.RoundRect(new Rect(p.x + p.width * mk - 6, p.y - 8, 12, 8),
                        good ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.45f, 0.35f), 3f);
                }
                Gui.Text(new Rect(p.x - 40, p.y + 16, p.width + 80, 22), "acelere na faixa verde", 15,
                    new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, 1);
            }
        }

        void DrawStandings(Rect r)
        {
            int draw = 0;
            // Suspend is switched off again after the loop, so it affects only the name drawing
            // here.
            Loc.Suspend = true; // nomes de piloto ficam sem tradução
            for (int p = 0; p < orderN && draw < 5; p++)
            {
                var d = order[p];
                bool me = d == this.me;
                // top 4 sempre; o jogador entra logo em seguida se não for do top 4
                if (draw == 4 && !me && this.me != null && this.me.place > 4) continue;
                var row = new Rect(r.x, r.y + draw * (r.height + 4), r.width, r.height);
                Gui.RoundRect(row, me ? new Color(1f, 0.82f, 0.3f, 0.25f) : new Color(0, 0, 0, 0.35f), 8f);
                // The rank shown is the driver's index in order plus one, not d.place.
                Gui.Text(new Rect(row.x + 8, row.y, 36, row.height), (p + 1) + "º", 15, p == 0 ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 1);
                Gui.RoundRect(new Rect(row.x + 46, row.y + 7, 12, 12), d.color, 6f);
                Gui.TextFit(new Rect(row.x + FovBase, row.y, row.width - 120, row.height), d.name + (d.finished ? "  ✔" : ""), 14, me ? Color.white : new Color(1, 1, 1, Drift1), TextAnchor.MiddleLeft);
                // Dividing by at least 1 keeps a zero maxHp from producing an infinite or NaN
                // fraction.
                float hf = Mathf.Clamp01(d.hp / Mathf.Max(1f, d.maxHp));
                Gui.RoundRect(new Rect(row.xMax - 52, row.y + ResultsWait, 44, 6), new Color(0f, 0f, 0f, 0.5f), 3f);
                Gui.RoundRect(new Rect(row.xMax - 52, row.y + ResultsWait, 44 * hf, 6), HpColor(hf), 3f);
                draw++;
            }
            Loc.Suspend = false;
        }

        /// <summary>
        /// Fractions above 0.6, above 0.3, and at or below 0.3 each pick one of three colors.
        /// </summary>
        static Color HpColor(float f) => f > 0.6f ? new Color(0.45f, 1f, ThrowTime)
            : f > 0.3f ? new Color(1f, Drift1, 0.3f) : new Color(1f, 0.4f, 0.35f);
    }
}
