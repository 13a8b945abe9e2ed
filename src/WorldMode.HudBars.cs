/*
 * Draws the world-mode IMGUI screen on each GUI event. OnGUIMain shows a loading screen, a
 * cutscene overlay or the starter screen if one applies; otherwise it draws world-anchored labels,
 * the player's HUD, hints and then every open panel, with later calls painting over earlier ones.
 * While any modal panel or state is active, mouse and scroll events are briefly marked Used so HUD
 * widgets behind it ignore them, then restored before the panels draw. The toast, level badge, HP
 * bar and XP bar keep their animation state in fields between calls and ease it with unscaled
 * time, so they keep moving while the game is paused.
 */
using System.Linq;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draw order is stacking order: world labels first, then HUD bars and buttons, then hints
        /// and tooltips, then panels, menus, death screen and fades on top.
        /// </summary>
        void OnGUIMain()
        {
            // Nothing is drawn unless the world is running or still loading.
            if (!running && !loading) return;
            Gui.Begin();
            // The styles are built lazily because GUI.skin can only be read from inside OnGUI;
            // they are built once and reused after that.
            if (wrap == null)
            {
                wrap = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = PObsidian };
                wrap.normal.textColor = Color.white;
                wrapSmall = new GUIStyle(wrap) { fontSize = 16 };
            }
            // While loading, the loading screen replaces the whole HUD.
            if (loading) { DrawLoading(); return; }
            // Every later step projects through or depends on the camera, so nothing more is drawn
            // until it exists.
            if (cam == null) return;
            // During a cutscene only its overlay, the opening fade and optional narration are
            // drawn. The narration offset is 11% of screen height scaled by E(cutBars), and the
            // HUD is skipped.
            if (cutOn)
            {
                DrawCutOverlay();
                DrawOpenFade();
                if (cutNarr) DrawNarration(Gui.H * 0.11f * E(cutBars));
                return;
            }
            // The starter screen takes the whole view unless the prologue is showing, in which
            // case the normal path runs and the prologue draws later.
            if (showStarter && !showPrologue) { DrawStarter(); DrawOpenFade(); return; }
            if (Cinematic) return;
            DrawDiveOverlay();
            DrawTrainWarp();
            // Buff marks and popups are drawn only on the Repaint event, not on the layout and
            // input passes that OnGUI also receives.
            bool paintPass = Event.current.type == EventType.Repaint;
            DrawNameplates();
            DrawPartyPings();
            DrawLootOwners();
            DrawLotLabels();
            if (paintPass) DrawBuffMarks();
            DrawPetName();
            DrawMyName();
            DrawBubbles();
            DrawEmoteIcons();
            if (paintPass) Hud.DrawPopups(cam);
            // painel aberto: clique, arrasto e roda nao valem contra o que esta ATRAS da aba aberta
            Event now = Event.current;
            EventType before = now.type;
            // eats needs two things: some panel or blocking state is open, and the current event
            // is a mouse down, drag, up or scroll. Keyboard, layout and repaint events always pass
            // through untouched. For example, a click with the inventory open is eaten, but a
            // click with nothing open is not.
            bool eats = (BigPanel || dialog != null || inspect != null || showWardrobe || showTree || showMap || showInv || showForge || showRuneTable || showSmith || showRunecraft || showStarter
                || showTrade || showCompanions || showSocial || menuOpen || showControls || dead || Options.Open || showSkipAsk)
                && (now.type == EventType.MouseDown || now.type == EventType.MouseDrag || now.type == EventType.MouseUp || now.type == EventType.ScrollWheel);
            if (eats) now.type = EventType.Used;  // GUI.Button/Window ainda respondem
            // Tooltips requested by Hud during the HUD layer are queued in Hud.Deferred and run
            // once near the end of the layer, so they sit above every HUD widget. The queue is
            // cleared first so nothing left from an earlier pass runs.
            Hud.DeferTips = true;
            Hud.Deferred = null;
            if (player != null)
            {
                DrawFrame();
                // Skill squares and the combat slots need no karaoke slot (karaSlot < 0), an armed
                // player, and no boat or mount. Survival mode keeps the squares but drops the
                // supreme slot, buff bar and sword button.
                if (karaSlot < 0 && !KeyboardBrain.Unarmed && !onBoat && !Riding)
                {
                    Hud.DrawSkillSquares(player, CoreLeftX + 123f, CoreRowY, true, 52f);
                    if (!inSurvival) { DrawSupremeSlot(); DrawBuffBar(); DrawSwordButton(); }
                }
                if (karaSlot < 0) DrawPkButton();
                // With no karaoke slot, the boat HUD and the mount HUD exclude each other: on a
                // boat the ship widgets show, otherwise the ride HUD does.
                if (karaSlot < 0 && onBoat) { DrawBoatHud(); DrawShipHpHud(); DrawGalHudButton(); }
                else if (karaSlot < 0) DrawRideHud();
                if (karaSlot < 0 && !inSurvival) DrawPotion();
                DrawMemento();
                if (!inSurvival) { DrawRacialSlot(); DrawMountSlot(); }
                DrawShrineCast();
            }
            DrawMinimap();
            DrawClock();
            DrawZoneTitle();
            DrawRealmTag();
            DrawGainPops();
            DrawWarHud();
            DrawTerritoryContestHud();
            DrawCpEventHud();
            DrawGmAnnounce();
            // placas e setas so no mundo
            if (!BigPanel)
            {
                DrawWaypointHud();
                SvDrawWaypointHud();
                DrawFloatSigns();
                DrawShopSigns();
                DrawTalkSigns();
                DrawTalkWindow();
            }
            if (!BigPanel) DrawBossTimers();
            if (!inSurvival) { DrawQuestTracker(); DrawColossusQuest(); }
            DrawBossBar();
            DrawCorruptionHud();
            DrawCorruptResult();
            DrawArenaPvpHud();
            DrawColosseumHud();
            DrawHudButtons();
            DrawChat();
            // bigOpen is computed once so the toast is drawn exactly once: here under the panels
            // when none of them is open, or at the end above them when one is.
            bool bigOpen = BigPanel || showTree || showMap;
            if (!bigOpen) DrawToast();
            DrawGameHallHud();
            // tooltips postergados pintam AQUI
            if (pendingTip != null) { pendingTip(); pendingTip = null; }
            // Only one bottom prompt shows, in priority order. First the interaction prompt for
            // the nearest target (on a boat only if that target allows boat use, never while
            // riding or sitting). Next the sitting hint. Last the boat hint, whose text depends on
            // the seat and on whether the ship has cannons.
            if (nearest != null && !InputLocked && (!onBoat || nearest.boatUse) && !Riding && (player == null || !player.sitting)) DrawPrompt();
            else if (player != null && player.sitting && !InputLocked) DrawHint("Sentado  -  Insert, F, WASD ou Espaço para levantar  •  F5-F8 emotes  •  L roda de emotes");
            else if (onBoat && !InputLocked) DrawHint(mySeat != 0 ? "PgUp / PgDn trocar de assento (o leme é o assento 1)  •  F desembarcar / soltar"
                : ShipHasCannons ? "W/S velocidade  •  A/D leme  •  Q/E canhões  •  PgUp/PgDn assento  •  F soltar o leme / desembarcar"
                : "W/S velocidade  •  A/D leme  •  PgUp/PgDn assento  •  F soltar o leme / desembarcar");
            DrawShipPick();
            if (KeyboardBrain.AutoRun && player != null) DrawAutoRun();
            VoiceChat.DrawHud(cam);
            DrawCursorHint();
            // The deferred HUD tooltips run after the prompts and cursor hint, then deferral is
            // switched off so panel tooltips draw right away.
            if (Hud.Deferred != null) { Hud.Deferred(); Hud.Deferred = null; }
            Hud.DeferTips = false;
            // The original mouse event is restored before the panels draw, so the open panel
            // itself still gets the click, drag or scroll that the HUD underneath was denied.
            if (eats) now.type = before;               // volta pro evento original
            DrawPlayerCard();
            DrawInspect();
            DrawKaraokeBoard();
            DrawQuestDoneCard();
            DrawUnlockGuide();
            DrawBannerPlacementHud();
            if (dialog != null) DrawDialog();
            if (showTree) DrawTree();
            else TreeClosedCheck();
            if (showMap)
            {
                // The finally block resets MapIcons.Voxel even if the map drawing throws, so the
                // flag never leaks into the next pass.
                try { if (inSurvival) SvDrawMap(); else DrawMap(); }
                finally { MapIcons.Voxel = false; }  // sempre desliga
            }
            else shrineTravel = false;
            if (showInv) DrawInventory();
            if (showQuests) DrawQuestLog();
            if (storeOpen) DrawSharedStore();
            if (showLegendPick) DrawLegendPick();
            if (showPrologue) DrawPrologue();
            if (showChar) DrawCharPanel();
            if (showPass) DrawPassPanel();
            if (showForge) DrawForge();
            if (showSmith) DrawSmith();
            DrawKaraoke();
            if (showRunecraft) DrawRunecraft();
            if (showWardrobe) DrawWardrobe();
            if (showRuneTable) DrawRuneTable();
            // The starter screen is drawn again here, after the panels listed before it, so it
            // covers them.
            if (showStarter && !showPrologue) DrawStarter();
            if (showTrade) DrawTrade();
            if (showCompanions) DrawCompanions();
            if (showSocial) DrawSocialWithGuildOverlay();
            if (showStorage) DrawStorage();
            if (showShipyard) DrawShipyard();
            if (showGalCustom) DrawGalCustom();
            if (showEmoteShop) DrawEmoteShop();
            if (showGuide) DrawGuide();
            if (showCart) DrawCartPanel();
            if (showShopView) DrawShopView();
            if (showWeaponShop) DrawWeaponShop();
            if (showCorrupt) DrawCorruptPanel();
            DrawArenaOverlays();
            if (showDebug) DrawDebugPanel();
            DrawEmoteWheel();
            DrawBuildBar();
            DrawHomeNeighborLabels();
            DrawGatherBar();
            DrawNodeGatherBar();
            DrawHomeUI();
            DrawBuildModeBar();
            DrawSurvivalHud();
            DrawOpeningHud();
            if (menuOpen) DrawMenu();
            if (showControls) DrawControlsBox();
            if (dead) DrawDeath();
            // With a big panel open, the toast draws after the panels so it stays visible over
            // them.
            if (bigOpen) DrawToast();
            DrawSupremeScreen();
            DrawRiftFx();
            DrawOpenFade();
            // The options callback is created once and cached in optShowControls, so no new
            // delegate is allocated on each GUI pass.
            Options.Draw(optShowControls ?? (optShowControls = () => { showControls = true; }));
        }

        // aviso flutuante generico (toast): novidade ganhada, sem a caixa permanente
        void Toast(string title, string sub, Color accent)
        {
            // Only one toast exists: a new call overwrites the text and colour and restarts the
            // three-second timer.
            toastTitle = title; toastSub = sub; toastAt = Time.unscaledTime; toastCol = accent;
        }

        void DrawToast()
        {
            // Age is measured in unscaled time from the last Toast call; the toast is hidden when
            // none was set or after three seconds.
            float age = Time.unscaledTime - toastAt;
            if (toastTitle == null || age > 3f) return;
            // Alpha is a fade-in over the first 0.2 s times a fade-out over the last 0.5 s. At age
            // 0.1 it is 0.5 × 1 = 0.5; at age 2.75 it is 1 × 0.5 = 0.5; between 0.2 and 2.5 it is
            // 1.
            float a = Mathf.Clamp01(age * 5f) * Mathf.Clamp01((3f - age) * 2f);
            float w = 380, h = 60;
            // o toast desce quando algum painel grande esta aberto
            float baseY = BigPanel || showTree || showMap ? Gui.H - 72 : EgShowR;
            // During the same 0.2 s fade-in the box slides down into place: at age 0 it sits 12 px
            // above baseY, at age 0.1 it sits 6 px above, and from 0.2 on it rests at baseY.
            Rect r = new Rect(Gui.W / 2f - w / 2, baseY - (1 - Mathf.Clamp01(age * 5f)) * 12f, w, h);
            Gui.RoundRect(r, new Color(0.04f, 0.04f, 0.08f, 0.88f * a), 10);
            Gui.Rect(r, new Color(1, 1, 1, 0.06f * a));
            Gui.Rect(new Rect(r.x, r.y, r.width, 2), new Color(toastCol.r, toastCol.g, toastCol.b, 0.8f * a));
            Gui.Frame(r, new Color(1, 1, 1, 0.35f * a), 1);
            Gui.Text(new Rect(r.x, r.y + 6, r.width, 26), toastTitle, 20, new Color(1, 1, 1, a), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(r.x, r.y + 32, r.width, 22), toastSub, 14, new Color(1, 1, 1, 0.75f * a), TextAnchor.MiddleCenter, 1);
        }

        void DrawAutoRun()
        {
            float t = Time.unscaledTime;
            Rect r = new Rect(Gui.W / 2f - EgShowR, Gui.H - 360, 300, TrSpeed);
            Gui.RoundRect(r, new Color(0.02f, 0.05f, 0.1f, 0.6f), 17);
            Gui.RoundFrame(r, new Color(NarrIn, 0.8f, 1f, 0.55f + NarrOut * Mathf.Sin(t * 4)), 1.5f, 17);
            // Three chevrons share one repeating phase, each offset by 0.33. Their alpha (the
            // phase) ripples left to right, with one cycle every 1/1.6 = 0.625 s.
            for (int i = 0; i < 3; i++)
            {
                float ph = Mathf.Repeat(t * 1.6f - i * 0.33f, 1f);
                Gui.Text(new Rect(r.x + TunnelCeil + i * 12, r.y, TunnelCeil, r.height), "›", PObsidian, new Color(0.55f, RiftClose, 1f, ph), TextAnchor.MiddleCenter, 0);
            }
            Gui.Text(new Rect(r.x + 52, r.y, r.width - 60, r.height), "AUTORUN  •  = para parar", 15, Color.white, TextAnchor.MiddleLeft, 1);
        }

        /// <summary>
        /// A fixed 680-wide box centred near the bottom, used for the sitting and boat control
        /// hints.
        /// </summary>
        void DrawHint(string t)
        {
            Rect r = new Rect(Gui.W / 2f - 340, Gui.H - 340, 680, CorruptCrossL);
            Gui.Box(r, Gui.Panel, new Color(1, 1, 1, NarrOut));
            Gui.Text(r, t, PStar, Color.white, TextAnchor.MiddleCenter, 2);
        }

        void DrawLoading()
        {
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0.05f, 0.04f, 0.1f));
            // The logo's top edge is placed 290 above the screen centre, but never above
            // GalHoldZ1, so on short screens the whole block shifts down instead of clipping.
            float ly = Mathf.Max(GalHoldZ1, Gui.H / 2f - 290f);
            Gui.Logo(new Rect(Gui.W / 2f - 300f, ly, ReviveWait, 400f));
            Gui.Text(new Rect(0, ly + 418, Gui.W, CorruptDonutOuter), Save.realm == 1 ? "Navegando até as Terras de Valhar..." : "Gerando o mundo...", 28, Color.white, TextAnchor.MiddleCenter, 2);
            Rect bar = new Rect(Gui.W / 2f - 360, ly + 470, 720, 22);
            Gui.RoundRect(new Rect(bar.x - 3, bar.y - 3, bar.width + 6, bar.height + 6), new Color(0, 0, 0, NarrIn), 8);
            Gui.Bar(bar, loadProgress, Gui.Electric);
            // The percentage clamps loadProgress to 0..1 first; 0.456 shows as 46% and any value
            // above 1 shows as 100%.
            Gui.Text(bar, Mathf.RoundToInt(Mathf.Clamp01(loadProgress) * 100) + "%", 14, Color.white, TextAnchor.MiddleCenter, 2);
            // enquanto espera, uma dica (rotacionando)
            string[] tips = { "Dica: empurre monstros contra árvores e penhascos para atordoá-los.", "Dica: círculos vermelhos no chão avisam golpes fortes. Saia de dentro!",
                "Dica: santuários curam e servem de viagem rápida.", "Dica: cada nível dá 1 ponto na árvore de habilidades (K).",
                "Dica: em Himmelstor você pode sentar, comer, beber e conversar (Enter).", "Dica: monstros deixam materiais. A Hana forja e a Lira faz elixires.",
                "Dica: a Capitã Mara vende um veleiro no Porto do Sol, no leste.", "Dica: assista e aposte nas exibições do Coliseu de Himmelstor." };
            // The tip changes every 3 s of unscaled time and wraps around the list: at t = 25 the
            // index is 8 % 8 = 0, the first tip again.
            Gui.Text(new Rect(0, ly + 508, Gui.W, CorruptDonutOuter), tips[(int)(Time.unscaledTime / 3f) % tips.Length], PObsidian, new Color(1, 1, 1, RollTime), TextAnchor.MiddleCenter, 2);
        }

        // emblema do level: cristal que pulsa quando o level sobe
        void DrawLevelBadge(Rect b, int level)
        {
            // The pop starts only when the level rises above a positive previously stored level.
            // The first level recorded and any drop just update hudLastLevel without a pop.
            if (level != hudLastLevel)
            {
                if (hudLastLevel > 0 && level > hudLastLevel) hudLevelPop = 1f;
                hudLastLevel = level;
            }
            // The pop decays at 1.2 per second, so it lasts about 0.83 s. Passing it through
            // sin(pop × π) makes the crystal swell from 0 to full at pop 0.5 and back to 0.
            hudLevelPop = Mathf.MoveTowards(hudLevelPop, 0f, Time.unscaledDeltaTime * 1.2f);
            HudGlass.LevelCrystal(b, level, Mathf.Sin(hudLevelPop * Mathf.PI));
        }

        // barra de vida: atraso chip + flash em queda + glow em cura + latejar em baixo
        void DrawHpBar(Rect r)
        {
            float frac = player.HpFrac;
            float dt = Time.unscaledDeltaTime;
            // A negative hpShown means no value yet, so the displayed value and the chip both
            // start at the real fraction with no animation.
            if (hpShown < 0f) { hpShown = hpChip = frac; }
            // A drop larger than 0.001 starts the white hit flash and records the hurt time that
            // holds the chip in place; a rise larger than 0.002 starts the heal glow.
            if (frac < hpShown - 0.001f) { hpHitFlash = 1f; hpLastHurt = Time.unscaledTime; }
            if (frac > hpShown + 0.002f) hpHealGlow = 1f;
            // Damage snaps hpShown down at once, while healing eases it up at 0.8 per second, so
            // refilling the whole bar takes 1.25 s.
            hpShown = frac < hpShown ? hpShown = frac : Mathf.MoveTowards(hpShown, frac, dt * 0.8f); // dano cai na hora / cura enche devagar
            // The chip never sits below the displayed value. It starts shrinking toward it only
            // after NarrIn seconds without new damage, at RollTime per second. Example: 0.8 falls
            // to 0.5, so the fill shows 0.5 at once while a cream chip stays at 0.8, then slides
            // down.
            if (hpChip < hpShown) hpChip = hpShown;
            else if (Time.unscaledTime - hpLastHurt > NarrIn) hpChip = Mathf.MoveTowards(hpChip, hpShown, dt * RollTime);
            hpHitFlash = Mathf.MoveTowards(hpHitFlash, 0f, dt * 3f);
            hpHealGlow = Mathf.MoveTowards(hpHealGlow, 0f, dt * 1.5f);
            bool low = frac < NarrOut;
            float pulse = low ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f) : 0f;
            // The shake runs only while the flash is above 0.6. Since the flash decays at 3 per
            // second, that is about the first 0.13 s after a hit, with up to 2 px of sideways
            // movement.
            float shake = hpHitFlash > 0.6f ? Mathf.Sin(Time.unscaledTime * 90f) * 2f * hpHitFlash : 0f;
            r.x += shake;
            float rad = r.height / 2f;
            Gui.RoundRect(new Rect(r.x, r.y + 3, r.width, r.height), new Color(0, 0, 0, 0.35f), rad); // sombra embaixo
            Gui.RoundRect(r, new Color(0.1f, 0.14f, 0.26f, 0.6f), rad);
            Gui.RoundRect(new Rect(r.x + 2, r.y + 1, r.width - 4, r.height * 0.4f), new Color(0, 0, 0, 0.35f), rad * 0.6f);
            // The chip is drawn before the fill, so only the part past the current health shows as
            // a cream strip.
            if (hpChip > hpShown + 0.002f) Gui.RoundRect(new Rect(r.x, r.y, Mathf.Max(r.height, r.width * hpChip), r.height), new Color(1f, 0.95f, RiftClose, RiftClose), rad); // lascinha recem-perdida (creme)
            if (hpShown > 0.002f)
            {
                Color fill = low ? Color.Lerp(new Color(0.9f, 0.18f, 0.2f), new Color(1f, NarrIn, 0.4f), pulse) : new Color(0.84f, 0.17f, 0.22f);
                fill = Color.Lerp(fill, Color.white, hpHitFlash * NarrIn);
                // The fill is at least as wide as the bar is tall, so the rounded ends never fold:
                // at 2% of a 300-wide, 24-tall bar, 6 px becomes 24.
                Rect inner = new Rect(r.x, r.y, Mathf.Max(r.height, r.width * hpShown), r.height);
                Gui.RoundRect(inner, Color.Lerp(fill, Color.black, NarrOut), rad); // contorno escuro
                Gui.RoundRect(new Rect(inner.x, inner.y, inner.width, inner.height - 4), fill, rad);
                Gui.RoundRect(new Rect(inner.x + 4, inner.y + 2, Mathf.Max(0, inner.width - 8), inner.height * HouseFloorY), new Color(1, 1, 1, 0.32f), rad * 0.5f); // brilho
                // faixa lenta varrendo a parte cheia
                float scan = Mathf.Repeat(Time.unscaledTime * 0.35f, 1.6f);
                if (scan < 1f) Gui.RoundRect(new Rect(inner.x + inner.width * scan - 10, inner.y + 2, GalHoldZ1, inner.height - 6), new Color(1, 1, 1, 0.12f), 6);
                Gui.Rect(new Rect(inner.xMax - 3, inner.y + 3, 2, inner.height - 7), new Color(1, 1, 1, 0.75f)); // ponta viva
                if (hpHealGlow > 0f) Gui.RoundRect(inner, new Color(RollTime, 1f, 0.75f, 0.35f * hpHealGlow), rad);  // cured
            }
            // Three thin dividers at 25%, 50% and 75% of the width.
            for (int i = 1; i < 4; i++) Gui.Rect(new Rect(r.x + r.width * i / 4f - 1, r.y + 4, 2, r.height - 8), new Color(0, 0, 0, AltarStepRise)); // trechos de 25%
            Gui.RoundFrame(r, new Color(1, 1, 1, low ? 0.35f + 0.4f * pulse : 0.28f), 1.2f, rad);
            // o texto mostra a vida limitada ao maximo
            float shown = Mathf.Clamp(player.hp, 0f, player.maxHp);
            // Current health rounds up and is capped at the rounded maximum. hp 99.2 of 100 shows
            // "100 / 100", and hp 0.4 shows "1 / 100".
            string compact = Mathf.Min(Mathf.CeilToInt(shown), Mathf.RoundToInt(player.maxHp)) + " / " + Mathf.RoundToInt(player.maxHp);
            // Bars shorter than AltarTopR get only the compact number, right-aligned just above
            // the bar, with no "Vida" label inside.
            if (r.height < AltarTopR)
            {
                Gui.Text(new Rect(r.x, r.y - 22, r.width - 4, 21), compact, 16, new Color(1f, RiftClose, RiftClose), TextAnchor.LowerRight, 2);
                return;
            }
            Gui.Text(new Rect(r.x + 10, r.y, r.width - GalHoldZ1, r.height), "Vida", 14, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(r.x + 10, r.y, r.width - GalHoldZ1, r.height), Mathf.Min(Mathf.CeilToInt(shown), Mathf.RoundToInt(player.maxHp)) + " / " + Mathf.RoundToInt(player.maxHp), 14, Color.white, TextAnchor.MiddleRight, 2);
        }

        // barra de XP: encheçao entre levels + glow no ganho + dourada no level max
        void DrawXpBar(Rect r, float frac, bool maxed)
        {
            float dt = Time.unscaledDeltaTime;
            // primeiro frame: aparece direto no valor, sem animacao
            if (xpShown < 0f || Save.level != xpLastLevel)
            {
                if (xpLastLevel > 0 && Save.level > xpLastLevel) xpGlow = 1.5f;
                xpShown = Save.level != xpLastLevel && xpLastLevel > 0 ? 0f : frac;
                xpLastLevel = Save.level;
            }
            // Gains ease up at 0.6 per second and keep the glow at 0.8 or more while filling. Any
            // fall, or a value already reached, snaps at once.
            if (frac > xpShown + 0.001f) { xpGlow = Mathf.Max(xpGlow, 0.8f); xpShown = Mathf.MoveTowards(xpShown, frac, dt * 0.6f); }
            else xpShown = frac;
            xpGlow = Mathf.MoveTowards(xpGlow, 0f, dt * 1.2f);
            float rad = r.height / 2f;
            Gui.RoundRect(new Rect(r.x, r.y + 2, r.width, r.height), new Color(0, 0, 0, NarrOut), rad);
            Gui.RoundRect(r, new Color(0.1f, 0.14f, 0.26f, 0.55f), rad);
            // Gold when at the maximum level, blue otherwise.
            Color c = maxed ? new Color(1f, 0.83f, 0.35f) : new Color(0.55f, 0.75f, 1f);
            if (xpShown > 0.002f)
            {
                Rect inner = new Rect(r.x, r.y, Mathf.Max(r.height, r.width * xpShown), r.height);
                Gui.RoundRect(inner, Color.Lerp(c, Color.white, Mathf.Clamp01(xpGlow) * 0.4f), rad);
                Gui.RoundRect(new Rect(inner.x + 3, inner.y + 1, Mathf.Max(0, inner.width - 6), inner.height * 0.4f), new Color(1, 1, 1, NarrOut), rad * 0.5f);
                if (xpGlow > 0f) Gui.RoundRect(new Rect(inner.xMax - 8, inner.y - 2, 12, inner.height + 4), new Color(1, 1, 1, 0.5f * Mathf.Clamp01(xpGlow)), 6); // poeira na ponta
            }
            Gui.RoundFrame(r, new Color(1, 1, 1, 0.2f + NarrOut * Mathf.Clamp01(xpGlow)), 1f, rad);
        }

        // nick sobre o player, projetado pela camera
        void DrawMyName()
        {
            // The name is hidden while input is locked or the player is dead.
            if (player == null || cam == null || InputLocked || !player.IsAlive) return;
            // The label height is the character controller's height plus 0.55 above the feet,
            // using 2 when there is no controller, and raised to stay 0.95 above the model's head
            // if that is higher.
            float halfH = player.cc != null ? player.cc.height : 2f;
            float headY = player.transform.position.y + halfH + 0.55f;
            // personagem grande (cabeca acima do chao normal): o nome sobe junto
            if (player.model != null && player.model.head != null)
                headY = Mathf.Max(headY, player.model.head.position.y + 0.95f);
            Vector3 wp = player.transform.position; wp.y = headY;
            var vp = cam.WorldToScreenPoint(wp);
            // Points behind or too close to the camera (depth under 0.5) or farther than 45 units
            // are skipped.
            if (vp.z < 0.5f || vp.z > 45) return;
            // Screen pixels have their origin at the bottom left, so y is flipped and both axes
            // are divided by Gui.Scale to get GUI coordinates.
            Vector2 p = new Vector2(vp.x / Gui.Scale, (Screen.height - vp.y) / Gui.Scale);
            string name = player.displayName ?? "";
            // Loc.Suspend is saved, forced true while the name plate is drawn, and restored
            // afterwards.
            bool pre = Loc.Suspend; Loc.Suspend = true;
            // The plate width is capped at SideBuildR; the weapon and PvP icons go to its left and
            // the staff tags to its right.
            float tw = Mathf.Min(SideBuildR, Titles.Width(name, 16));
            Titles.Plate(new Vector2(p.x, p.y + 13f), name, NameStyles.Col(Save.nameStyle),
                         Titles.Unlocked(Save, Save.title) ? Save.title : -1, 1f);
            Loc.Suspend = pre;
            // The weapon index is clamped to 0..41 before lookup, and the starter item for that
            // index is used when nothing is equipped.
            int wt = Mathf.Clamp(Save.weapon, 0, 41);
            Texture2D wpim = ItemIcons.Get(EquippedWeaponItem(wt) ?? ItemGen.Starter(wt));
            float left = p.x - tw / 2f;
            if (wpim != null) GUI.DrawTexture(new Rect(left - SvmFogCell, p.y - 10, AltarTopR, AltarTopR), wpim, ScaleMode.ScaleToFit, true);
            // The PvP icon moves further left when a weapon icon already occupies the nearest
            // spot.
            if (Save.pvpOn) PkIcon(new Rect(left - (wpim != null ? ItemSwing : 24), p.y - 10, AltarTopR, AltarTopR), PkRed);
            // Admin tags take precedence; the GM tag shows only for non-admins.
            if (WorldNet.IsAdmin) StaffTagsRight(p.x + tw / 2f + 8f, p.y - 11, GalHoldZ1);
            else if (WorldNet.IsGM) GmTag(new Rect(p.x + tw / 2f + 8f, p.y - 11, TrSpeed, GalHoldZ1));
            // The guild plate is drawn only on Repaint events.
            if (myGuild != null && Event.current.type == EventType.Repaint)
                DrawGuildPlate(p.x, p.y + 12f, MyGuildBadge());
        }

        /// <summary>
        /// Delegates to DrawFrameNew.
        /// </summary>
        void DrawFrame()
        {
            DrawFrameNew();
        }

        /// <summary>
        /// The pill's width is built from the number bubble, an optional 30 px icon slot, the label
        /// and a trailing area for the K key cap. It is returned through width so the caller can
        /// place what follows. The method returns true when the invisible button covering the whole
        /// pill is clicked.
        /// </summary>
        bool PointsPill(Rect at, int n, string label, Color c, Texture2D icon, out float width)
        {
            float beat = Time.unscaledTime;
            float shine = 0.5f + 0.5f * Mathf.Sin(beat * 4f);
            string num = "+" + n;
            int numSize = 16;
            // The bubble is at least the pill height minus 8 wide and grows when the "+n" text
            // needs more room.
            float bubbleW = Mathf.Max(at.height - 8f, Titles.Width(num, numSize) + AltarTopR);
            float labelW = Titles.Width(Loc.T(label), 15) + 10f;
            width = 4f + bubbleW + 10f + (icon != null ? 30f : 0f) + labelW + CorruptCrossL;
            Rect r = new Rect(at.x, at.y, width, at.height);
            bool hover = r.Contains(Event.current.mousePosition);
            Gui.RoundRect(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6),
                new Color(c.r, c.g, c.b, 0.12f + 0.18f * shine), r.height / 2f + 3f);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.09f, hover ? 0.92f : 0.8f), r.height / 2f);
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, 0.65f + 0.35f * shine), 2f, r.height / 2f);
            // numero dentro de um circulo
            Rect b = new Rect(r.x + 4, r.y + 4, bubbleW, r.height - 8);
            Gui.RoundRect(b, c, b.height / 2f);
            Gui.RoundRect(new Rect(b.x + 3, b.y + 2, b.width - 6, b.height * 0.4f), new Color(1f, 1f, 1f, AltarStepRise), b.height * NarrOut);
            Gui.Text(new Rect(b.x, b.y + 1, b.width, b.height), num, numSize, Gui.Ink, TextAnchor.MiddleCenter, 0);
            float tx = b.xMax + 10;
            if (icon != null)
            {
                GUI.DrawTexture(new Rect(tx, r.y + (r.height - 26) / 2f, 26, 26), icon, ScaleMode.ScaleToFit, true);
                tx += 30;
            }
            Gui.Text(new Rect(tx, r.y, labelW, r.height), label, 15, Color.white, TextAnchor.MiddleLeft, 1);
            Gui.KeyCap(new Rect(r.xMax - 32f, r.y + (r.height - GalHoldZ1) / 2f, GalHoldZ1, GalHoldZ1), "K");
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        void DrawZoneTitle()
        {
            // Needs a current zone and a player. With CubeMap enabled, the title shows only in the
            // sky, in a dungeon or in compact mode.
            if (curZone == Zone.None || player == null) return;
            if (CubeMap.Enabled && !inSky && !inDungeon && !CompactOn) return;
            // The box sits lower on screen in compact mode.
            Rect r = new Rect(Gui.W - 304, CompactOn ? 546 : 306, 280, LairRSafe);
            // When DrawTerritoryZoneTitle handles the rect and returns true, the normal title is
            // skipped.
            if (DrawTerritoryZoneTitle(r)) return;
            bool safe = Zones.Safe(curZone);
            int need = LevelMinHere(curZone);
            // Danger means an unsafe zone and a level more than 2 below its minimum: with a
            // minimum of 20, level 17 is danger and 18 is not.
            bool danger = !safe && Save.level < need - 2;
            // Green for safe zones, red-orange for danger, electric blue otherwise; the accent
            // colours the side stripe and the level pill.
            Color acc = safe ? new Color(NarrIn, 0.95f, 0.6f) : danger ? new Color(1f, 0.42f, GlBallR) : Gui.Electric;
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.09f, 0.62f), 12);
            Gui.RoundRect(new Rect(r.x, r.y + 8, 4, r.height - FarCell), acc, 2);
            Gui.Text(new Rect(r.x + TunnelCeil, r.y, r.width - TravSpawnMin, r.height), Zones.Name(curZone), PCrystal, Color.white, TextAnchor.MiddleLeft, 1);
            Rect lr = new Rect(r.xMax - RnSpacing, r.y + 8, 88, 22);
            Gui.RoundRect(lr, new Color(acc.r, acc.g, acc.b, 0.22f), 11);
            Gui.RoundFrame(lr, new Color(acc.r, acc.g, acc.b, 0.8f), 1f, 11);
            // Safe zones show "segura" in the pill; other zones show the level text for that zone.
            Gui.Text(lr, safe ? "segura" : LevelTextHere(curZone), 12, acc, TextAnchor.MiddleCenter, 1);
        }
    }
}
