/*
 * Draws the world-mode HUD widgets on the immediate-mode GUI: the boss health panel, the death
 * overlay, the minimap zoom buttons, the Ctrl cursor hint, and the clock with its weather icon.
 * The boss bar keeps two per-boss fields, bossChipOf and bossChip, between frames so that recent
 * damage drains away behind the real health. MiniZoom loads its index from PlayerPrefs on first
 * read, and the zoom buttons change and save it. The cursor texture is built once and cached in
 * cursorTex. Each Draw method returns early when its guards fail, so a frame draws only the
 * widgets that apply.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws the boss panel: a tag line with the name, a framed health bar with a delayed chip,
        /// a furor skull on the left and a level medallion on the right. All parts are placed from
        /// x, y and w.
        /// </summary>
        void DrawBossBar()
        {
            if (boss == null || !boss.IsAlive || player == null || boss.monsterDef == null) return;
            // Before the fight is engaged, the bar is hidden while the player is farther than 115
            // units from a colossus (colossus >= 0), or farther than ExploreRadius from any other
            // boss.
            if (!bossEngaged && (boss.transform.position - player.transform.position).magnitude > (boss.monsterDef.colossus >= 0 ? 115f : ExploreRadius)) return;
            var md = boss.monsterDef;
            Color fx = md.fx;
            float v = boss.HpFrac;
            // The chip is tied to one boss, so switching bosses resets it to the current fraction
            // instead of draining from the old boss's value.
            if (bossChipOf != boss) { bossChipOf = boss; bossChip = v; }
            // Healing makes the chip jump up at once. Damage makes it hold for 0.5 s after the
            // last hit, then fall at 0.6 per unscaled second: a drop from 0.7 to 0.4 drains in
            // about 0.5 s after that pause.
            if (bossChip < v) bossChip = v;
            else if (Time.time - boss.lastHurtTime > .5f)
                bossChip = Mathf.MoveTowards(bossChip, v, Time.unscaledDeltaTime * .6f);
            float w = 740, x = Gui.W / 2 - w / 2, y = AltarTopR;
            // Quadro nobre do chefe: rótulo de autoridade + nome em destaque.
            bool dragonKind = md.model == MModel.Dragon && !md.giant;
            // The first match wins. A corrupted boss beats the colossus label, and a raid monster
            // that is not a boss, fought in a dungeon outside a raid, is labelled as a dungeon
            // boss.
            string tag =
                inCorruption && boss.isBoss ? "CHEFE CORRUPTO"
                : md.colossus >= 0 ? "CORRUPÇÃO ANCESTRAL  " + (md.colossus + 1) + "/5"
                : md.dungeonBoss ? "CHEFE DA MASMORRA"
                : md.raid && !md.boss && inDungeon && !inRaid ? "CHEFE DA MASMORRA"
                : md.raid ? "CHEFE DE RAID" : md.sea ? "CHEFE DOS MARES"
                : dragonKind ? "CHEFE MUNDIAL" : "CHEFE DE REGIÃO";
            Gui.RoundRect(new Rect(Gui.W / 2 - 300, y, 600, 46), new Color(.02f, .02f, .05f, .45f), 14);
            Gui.Text(new Rect(x, y + 1, w, 16), "◆   " + tag + "   ◆", 12, new Color(fx.r, fx.g, fx.b, .95f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(x, y + 14, w, 32), boss.displayName.ToUpperInvariant(), 25, Color.white, TextAnchor.MiddleCenter, 2);
            // Barra: vida real + dano recente (chip) atrás, que desce com atraso.
            var barR = new Rect(x + 56, y + 56, w - 130, 22);
            var frm = new Rect(barR.x - 6, barR.y - 6, barR.width + 12, barR.height + 12);
            Gui.RoundRect(new Rect(frm.x, frm.y + 3, frm.width, frm.height), new Color(0, 0, 0, .35f), 11);
            Gui.RoundRect(frm, new Color(.04f, .03f, .07f, .92f), 11);
            Gui.RoundFrame(frm, new Color(fx.r, fx.g, fx.b, .95f), 2f, 11);
            // The chip is drawn before the fill, so only the part above the current health shows,
            // as a strip of recent damage.
            if (bossChip > v) Gui.RoundRect(new Rect(barR.x, barR.y, barR.width * bossChip, barR.height), new Color(1f, .95f, RiftClose, .8f), 6f);
            // The enrage state starts when the health fraction falls below NarrOut or the boss
            // reports UltReady. pulse then swings from 0 to 1 at 7 radians per second to drive the
            // red flashing.
            bool ult = v < NarrOut || boss.UltReady;
            float pulse = ult ? .5f + .5f * Mathf.Sin(Time.time * 7f) : 0f;
            Color bc = Color.Lerp(Color.Lerp(new Color(.62f,NarrOut,1f), fx, .35f), new Color(1f,.22f,AltarStepRise), ult ? .65f + AltarStepRise*pulse : 0f);
            if (v > .002f)
            {
                // A floor of 12 px keeps a sliver visible at very low health. Below 0.2% the fill
                // is skipped entirely.
                var f = new Rect(barR.x, barR.y, Mathf.Max(12f, barR.width * v), barR.height);
                Gui.RoundRect(f, bc, 6);
                Gui.RoundRect(new Rect(f.x + 3, f.y + 2, f.width - 6, f.height * .38f), new Color(1, 1, 1, .22f), 4);
                Gui.Rect(new Rect(f.xMax - 3, f.y + 2, 2, f.height - 4), new Color(1, 1, 1, RollTime));
            }
            // Nine ticks split the bar into tenths. The middle one (k == 5) is darker to mark half
            // health.
            for (int k = 1; k < 10; k++)
                Gui.Rect(new Rect(barR.x + barR.width * k / 10f - 1, barR.y + 3, 2, barR.height - 6), new Color(0, 0, 0, k == 5 ? .5f : .28f));
            // Values are rounded up, so 0.3 HP shows as 1 and any fraction above zero shows at
            // least 1%.
            Gui.Text(barR, Mathf.CeilToInt(boss.hp).ToString("N0") + " / " + Mathf.CeilToInt(boss.maxHp).ToString("N0") + "   ·   " + Mathf.CeilToInt(v * 100) + "%", 14, Color.white, TextAnchor.MiddleCenter, 1);
            // Ícone de furor: caveira branca (pulsa em vermelho quando furioso),
            // pintada em pixels.
            var iconR = new Rect(frm.x - 50, frm.y - 7, 46, 46);
            Gui.RoundRect(iconR, new Color(.04f, .03f, .07f, .92f), 23);
            Gui.RoundFrame(iconR, new Color(fx.r, fx.g, fx.b, .95f), 2f, 23);
            // The skull pulses red while enraged and stays bone white otherwise.
            DrawSkull(new Rect(iconR.x + 9, iconR.y + 9, 28, 28), ult
                ? new Color(1f, NarrIn + NarrOut * (1 - pulse), .4f)
                : new Color(.96f, .94f, .9f));
            // Medalhão do nível à direita: mesma altura da barra, "NV"
            // (PTile) acima do número (PEmber).
            var levR = new Rect(frm.xMax + 6, frm.y, CathGarden, frm.height);
            Gui.RoundRect(levR, new Color(.04f, .03f, .07f, .92f), 9);
            Gui.RoundFrame(levR, new Color(fx.r, fx.g, fx.b, .95f), 2f, 9);
            Gui.Text(new Rect(levR.x, levR.y + 1, levR.width, TunnelCeil), "NV", PTile, new Color(1, 1, 1, .6f), TextAnchor.MiddleCenter, 0);
            Gui.Text(new Rect(levR.x, levR.y + 11, levR.width, 22), boss.level.ToString(), PEmber, Color.white, TextAnchor.MiddleCenter, 1);
            if (boss.UltReady)
                Gui.Text(new Rect(x, frm.yMax + 4, w, SvmFogCell), dragonKind ? "O DRAGÃO ESTÁ FURIOSO!" : "O CHEFE ESTÁ FURIOSO!", PEmber, new Color(1, .4f, .4f, RollTime + NarrOut * pulse), TextAnchor.MiddleCenter, 1);
        }

        /// <summary>
        /// Paints the 7x8 SkullRows mask as scaled cells, with a translucent black copy offset down
        /// and right first and the coloured fill on top. Each cell is widened by 0.5 px to hide
        /// seams. For the 28 px rect used by the boss bar, px = 4, so the shadow offset is max(1,
        /// 1.4) = 1.4.
        /// </summary>
        static void DrawSkull(Rect r, Color c)
        {
            float px = r.width / 7f, py = r.height / 8f;
            for (int outline = 0; outline < 2; outline++)
            {
                // outline preto deslocado +1 px, depois preenchimento branco
                Color col = outline == 0 ? new Color(0, 0, 0, .55f) : c;
                float off = outline == 0 ? Mathf.Max(1f, px * .35f) : 0;
                for (int row = 0; row < 8; row++)
                    for (int cx = 0; cx < 7; cx++)
                        if (SkullRows[row][cx] == '#')
                            Gui.Rect(new Rect(r.x + cx * px + off, r.y + row * py + off, px + .5f, py + .5f), col);
            }
        }

        /// <summary>
        /// When a revive is possible, it hands off to DrawDeathRevive. Otherwise it tints the
        /// screen and counts down the respawn.
        /// </summary>
        void DrawDeath()
        {
            if (canBeRevived) { DrawDeathRevive(); return; }
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(NarrOut, 0, 0, .35f));
            // The timer is clamped at zero and rounded up, so 0.2 s left reads "1" and the text
            // never shows a negative number.
            Gui.Text(new Rect(0, Gui.H * .62f, Gui.W, 40), "Renascendo em " + Mathf.CeilToInt(Mathf.Max(0f, deadTimer)) + "...", 28, Color.white, TextAnchor.MiddleCenter, 2);
        }

        static float MiniZoom
        {
            get
            {
                // The index is loaded lazily on the first read, defaulting to 2 and clamped to the
                // array, so a stored value that is out of range cannot index past MiniZooms.
                if (miniZoomIdx < 0) miniZoomIdx = Mathf.Clamp(PlayerPrefs.GetInt("Drazyg.MiniZoom", 2), 0, MiniZooms.Length - 1);
                return MiniZooms[miniZoomIdx];
            }
        }
        /// <summary>
        /// The minimap's visible span is TravSpawnMin scaled by the current zoom factor.
        /// </summary>
        static float MiniView => TravSpawnMin * MiniZoom;

        // Setinhas + / − da MINI: cada clique troca o nível de zoom (salvo em
        // PlayerPrefs).
        void DrawMiniZoomButtons(float x, float y)
        {
            // Reading MiniZoom forces the lazy load, so miniZoomIdx is valid before the bounds
            // checks below.
            _ = MiniZoom;
            Event e = Event.current;
            for (int k = 0; k < 2; k++)
            {
                var r = new Rect(x, y + k * 26, 22, 26);
                // atMax is true while this button can still move in its direction: "+" (k == 0)
                // lowers the index and "−" raises it. At either end the button dims and ignores
                // clicks.
                bool atMax = k == 0 ? miniZoomIdx > 0 : miniZoomIdx < MiniZooms.Length - 1;
                bool hover = atMax && r.Contains(e.mousePosition);
                Gui.Text(r, k == 0 ? "+" : "−", hover ? 26 : 22,
                    new Color(1, 1, 1, !atMax ? .3f : hover ? 1f : .82f), TextAnchor.MiddleCenter, 2);
                // An invisible GUI.Button over the glyph catches the click. Each click moves one
                // step, saves the index right away and plays a slightly higher-pitched click for
                // "+".
                if (atMax && GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    miniZoomIdx += k == 0 ? -1 : 1;
                    PlayerPrefs.SetInt("Drazyg.MiniZoom", miniZoomIdx);
                    Sfx.Play(Snd.Click, .4f, k == 0 ? 1.25f : 1.05f);
                }
            }
        }

        // Cursor: seta branca com contorno escuro pixelada em 12x17 px.
        static Texture2D CursorTex()
        {
            // The texture is built only once and then reused from cursorTex.
            if (cursorTex) return cursorTex;
            // '.' transparente, 'X' contorno escuro, 'W' preenchimento
            string[] rows = {
                "X...........",
                "XX..........",
                "XWX.........",
                "XWWX........",
                "XWWWX.......",
                "XWWWWX......",
                "XWWWWWX.....",
                "XWWWWWWX....",
                "XWWWWWWWX...",
                "XWWWWWWWWX..",
                "XWWWWWXXXXX.",
                "XWWXWWX.....",
                "XWX.XWWX....",
                "XX..XWWX....",
                "X....XWWX...",
                ".....XWWX...",
                "......XX....",
            };
            int h = rows.Length, w = rows[0].Length;
            // hideFlags HideAndDontSave: textura só de runtime, recriada sob demanda.
            cursorTex = new Texture2D(w, h, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                {
                    char ch = rows[h - 1 - r][c]; // Texture2D linha 0 é a de baixo
                    cursorTex.SetPixel(c, r, ch == 'X' ? new Color(.08f, .09f, .13f, 1) : ch == 'W' ? Color.white : Color.clear);
                }
            cursorTex.Apply();
            return cursorTex;
        }

        /// <summary>
        /// Shows the Ctrl cursor hint only in action-camera play with mouse input. It is hidden
        /// when there is no player, on death, in a kara slot, on a boat or in the craft camera.
        /// </summary>
        void DrawCursorHint()
        {
            if (player == null || dead || !CameraPrefs.ActionCam || karaSlot >= 0 || onBoat || craftCam) return;
            if (InputUtil.PadActive) return;
            // Dica de Ctrl para liberar o cursor; sobe acima da barra de voz
            // quando ela está ativa.
            bool hasVoice = VoiceChat.I != null && VoiceChat.Mode != VoiceMode.Off;
            float y = Gui.H - 64 - (hasVoice ? 48 : 0);
            float a = Time.unscaledTime - cursorHintT;
            // pop fades from 1 to 0 over 0.6 s after cursorHintT: it brightens the box and glow
            // and lifts the keycap by up to 2 px.
            float pop = a < .6f ? 1f - a / .6f : 0f;
            Color gold = new Color(.55f, .85f, 1f);
            bool free = cursorFree;
            var r = new Rect(24, y, 224, 40);
            if (pop > 0) Gui.SoftGlow(new Rect(r.x, r.y, 106, r.height), new Color(gold.r, gold.g, gold.b, .35f * pop), 8);
            Gui.RoundRect(new Rect(r.x, r.y, 106, 40), new Color(.04f, .05f, .1f, .5f + .3f * pop), 10);
            Gui.KeyCap(new Rect(r.x + 8, r.y + 8 - pop * 2, 46, 24), "Ctrl");
            var mr = new Rect(r.x + 64, r.y + 5, 22, 31);
            // GUI.color is saved and restored so the arrow's tint does not spill into later GUI
            // draws.
            Color prevColor = GUI.color;
            GUI.color = free ? Color.Lerp(gold, Color.white, .3f + .4f * pop) : new Color(1, 1, 1, NarrIn + .5f * pop);
            if (free) Gui.SoftGlow(new Rect(mr.x, mr.y, mr.width, mr.height), new Color(gold.r, gold.g, gold.b, .3f), 5);
            GUI.DrawTexture(mr, CursorTex(), ScaleMode.ScaleToFit);
            GUI.color = prevColor;
            // The padlock is a shackle, a dark hole and a body, stacked at the arrow's lower-right
            // corner.
            if (!free) // cadeado no canto da seta
            {
                var bR = new Rect(mr.xMax - 2, mr.yMax - 13, 11, 9);
                Gui.RoundRect(new Rect(bR.x + 2, bR.y - 5, 7, 8), new Color(1, 1, 1, .55f), 3);
                Gui.RoundRect(new Rect(bR.x + 3.5f, bR.y - 3.5f, 4f, 6f), new Color(.04f, .05f, .1f, 1), 2);
                Gui.RoundRect(bR, new Color(1, 1, 1, .8f), 2);
            }
            Gui.Text(new Rect(r.x + 114, r.y + 8, 160, 24), free ? "Cursor livre" : "Liberar cursor", 14,
                free ? gold : new Color(1, 1, 1, .55f), TextAnchor.MiddleLeft, 1);
        }

        void DrawClock()
        {
            var bg = Background.I;
            if (bg == null || player == null) return;
            // Underground always reads as "subsolo". Otherwise Night above 0.5 is night, above
            // 0.05 is dusk, and anything else is day.
            string period = inDungeon ? "subsolo" : bg.Night > .5f ? "noite" : bg.Night > .05f ? "entardecer" : "dia";
            var r = new Rect(Gui.W - 294, CompactOn ? 506 : 262, 260, 30);
            Gui.Box(new Rect(r.x, r.y, 170, 28), new Color(0, 0, 0, .55f), Color.clear);
            Gui.Text(new Rect(r.x + 8, r.y + 2, 162, 24), bg.ClockText + "  " + period, 16, bg.Night > .5f ? new Color(.75f, .82f, 1f) : new Color(1f, .92f, RollTime), TextAnchor.UpperLeft, 2);
            if (!inSky && !inDungeon)
            {
                // The icon appears only when it is raining. Snow wins over storm when regionSnow >
                // 0.5, a storm needs WeatherStorm > 0.4, and plain rain is 0. No icon is drawn in
                // the sky or in dungeons.
                int kind = bg.IsRaining ? (bg.regionSnow > .5f ? 2 : bg.WeatherStorm > .4f ? 1 : 0) : -1;
                if (kind >= 0) DrawWeatherIcon(new Rect(r.x + 170 - 26, r.y + 4, 20, 20), kind);
            }
            DrawTemperature(r);
        }

        // Ícone do clima, em pixels: 0 chuva, 1 tempestade, 2 neve, 3 tempestade
        // de areia.
        static void DrawWeatherIcon(Rect r, int kind)
        {
            // The rect is treated as a 10x10 grid: Px converts grid units to screen pixels, so a
            // 20 px icon has u = 2.
            float u = r.width / 10f;
            Rect Px(float x, float y, float w, float p) => new Rect(r.x + x * u, r.y + y * u, w * u, p * u);
            if (kind == 3)
            {
                var s = new Color(.95f, .8f, .5f);
                for (int k = 0; k < 3; k++)
                {
                    // Each of the three sand streaks scrolls through t in [-1.5, 1.5) and repeats
                    // every 1.2 s. Offsetting each by 3 units gives it a different phase.
                    float t = Mathf.Repeat(Time.unscaledTime * 2.5f + k * 3f, 3f) - 1.5f;
                    float longest = 6 - k;
                    Gui.Rect(Px(1.5f + t * .5f + k, 2 + k * GainLife, longest, .9f), new Color(s.r, s.g, s.b, .9f - k * .15f));
                    Gui.Rect(Px(1.5f + t * .5f + k + longest, 1.2f + k * GainLife, .9f, .9f), new Color(s.r, s.g, s.b, RollTime));
                }
                return;
            }
            Color dark = kind == 1 ? new Color(.62f, .64f, .75f) : new Color(.86f, .9f, 1f);
            Color grey = Color.Lerp(dark, Color.black, .22f);
            // The cloud is built from three overlapping blocks, with a darker band underneath for
            // shading.
            Gui.Rect(Px(2f, 1.5f, 3f, 1f), dark);
            Gui.Rect(Px(4f, 1f, 3f, 1.5f), dark);
            Gui.Rect(Px(1f, 2.5f, 8f, 2f), dark);
            Gui.Rect(Px(1f, 4.5f, 8f, .6f), grey);
            float wt = Time.unscaledTime;
            if (kind == 1)
            {
                // The bolt's alpha flickers with a sine at 9 radians per second.
                var bolt = new Color(1, .88f, NarrOut, .75f + AltarStepRise * Mathf.Sin(wt * 9f));
                Gui.Rect(Px(5f, 5.2f, 1.2f, 1.6f), bolt);
                Gui.Rect(Px(4f, 6.6f, StageH, 1f), bolt);
                Gui.Rect(Px(4f, 7.4f, NormDmg, StageH), bolt);
            }
            Color flake = kind == 2 ? Color.white : new Color(NarrIn, .75f, 1f);
            for (int k = 0; k < 3; k++)
            {
                // In a storm the middle drop is skipped to leave room for the bolt.
                if (kind == 1 && k == 1) continue;
                // Each drop falls through one cycle in about 1.1 s and fades as ph rises. Snow is
                // drawn as a small cross, rain as a thin streak.
                float ph = Mathf.Repeat(wt * .9f + k * .37f, 1f);
                float fy = SvReach + ph * GalHoldY;
                var fc = flake; fc.a = 1f - ph * RollTime;
                float fx = RuneTrigger + k * 2.4f;
                if (kind == 2)
                {
                    Gui.Rect(Px(fx - .2f, fy + NarrOut, 1.4f, .4f), fc);
                    Gui.Rect(Px(fx + NarrOut, fy - .2f, .4f, 1.4f), fc);
                }
                else Gui.Rect(Px(fx, fy, .6f, 1.2f), fc);
            }
        }

        /// <summary>
        /// The compact layout applies only on the surface, never in the sky or in dungeons.
        /// </summary>
        bool CompactOn => mapCompact && !inSky && !inDungeon;
    }
}
