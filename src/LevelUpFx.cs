/*
 * Shows a level-up banner drawn with immediate-mode GUI and, separately, attaches AngelWings to a
 * fighter's torso. Play restarts one lazily created, scene-persistent instance: it stores level,
 * subtitle and tint, resets age and rolls 26 sparks. Update advances age on capped unscaled time
 * and ends the effect after Life. OnGUI redraws everything on each repaint from age and the stored
 * values. Age keeps advancing while OnGUI is suppressed, so any hidden stretch of the effect is
 * skipped rather than delayed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Fanfarra de subir de nível desenhada na GUI: aura + asas douradas + o número
    /// novo gigante entrando com bounce + "SUBIU DE NÍVEL" e a troca do nível antigo pelo novo.
    /// Também põe as asas de cubos de voxel nas costas do fighter.</summary>
    public class LevelUpFx : MonoBehaviour
    {
        private static LevelUpFx I;
        /// <summary>
        /// Creates the host on first use; DontDestroyOnLoad keeps it, and any running effect,
        /// across scene loads.
        /// </summary>
        private static LevelUpFx Ensure()
        {
            if (I != null) return I;
            var go = new GameObject("LevelUpFx"); DontDestroyOnLoad(go);
            I = go.AddComponent<LevelUpFx>(); return I;
        }

        private int level;
        private string sub;
        private Color tint;
        private float age;
        private bool active;
        private const float Life = 3.4f;
        private readonly List<Spark> sparks = new List<Spark>();

        public static bool Showing => I != null && I.active;

        public static void Play(Fighter who, int level, string sub, Color tint)
        {
            if (who != null) Wings(who, tint);
            var f = Ensure();
            // Calling Play again while an effect is running restarts the timeline with the new
            // values instead of queueing a second banner.
            f.level = level; f.sub = sub ?? ""; f.tint = tint; f.age = 0f; f.active = true;
            f.sparks.Clear();
            // Spark positions are offsets in GUI pixels from the centre and baseline. Delays of up
            // to 0.9 s stagger the sparks over the first second.
            for (int i = 0; i < 26; i++)
                f.sparks.Add(new Spark { x = Random.Range(-260f, 260f), y = Random.Range(-30f, 60f),
                                          vy = Random.Range(40f, 110f), size = Random.Range(3f, 7f),
                                          delay = Random.Range(0f, 0.9f), wob = Random.value * 6f });
        }

        /// <summary>Asas douradas de cubos de voxel nas costas do fighter (<see cref="AngelWings"/>:
        /// desdobra, balança e some). Troca as asas anteriores, se houver.</summary>
        public static void Wings(Fighter who, Color tint)
        {
            if (who == null || who.model == null || who.model.torso == null) return;
            // The previous wings are found by name. Destroy is deferred until after the current
            // update loop, so the old and new wings briefly coexist.
            var old = who.model.torso.Find("AngelWings");
            if (old != null) Destroy(old.gameObject);
            var wings = new GameObject("AngelWings");
            wings.transform.SetParent(who.model.torso, false);
            wings.transform.localPosition = new Vector3(0f, 0.5f, -0.2f);
            wings.AddComponent<AngelWings>().Init(tint);
        }

        private void Update()
        {
            if (!active) return;
            age += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            if (age > Life) active = false;
        }

        private void OnGUI()
        {
            if (!active || Event.current.type != EventType.Repaint) return;   // rede de proteção
            if (WorldMode.UiBusy || WorldMode.Cinematic) return;              // pausa/crafting — pausado
            Gui.Begin();
            GUI.depth = -5;                                    // em cima do HUD do jogo
            var oldMat = GUI.matrix;
            var oldC = GUI.color;
            float t = age;
            // The fade-out covers the last 0.6 s. At t=3.1, (3.1-2.8)/0.6 = 0.5 and smoothstep
            // gives 0.5, so alpha is halved and rise is -9, lifting the banner.
            float fadeOut = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - (Life - 0.6f)) / 0.6f));
            float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.35f)) * fadeOut;
            float rise = (1f - fadeOut) * -18f;                // some subindo
            float cx = Gui.W / 2f, baseY = Gui.H * 0.24f + rise;

            Color gold = Color.Lerp(tint, Color.white, 0.55f);
            Color goldSoft = new Color(tint.r * 0.35f, tint.g * 0.3f, tint.b * 0.2f, 1f);

            // AURA — bloom escuro atrás de tudo, mais uma coroa mais clara em volta do número
            float auraPulse = Mathf.Clamp01(t / 0.25f) * (1f + 0.25f * Mathf.Exp(-t * 3f));
            // auraPulse ramps in over 0.25 s and carries a decaying boost that settles to 1; for
            // example, at t=0.25 it is 1 + 0.25*e^-0.75 ≈ 1.118.
            Gui.RadialGlow(new Rect(cx - 340f, baseY - 120f, 680f, 250f),
                           new Color(goldSoft.r, goldSoft.g, goldSoft.b, 0.65f * fade * auraPulse));
            Gui.RadialGlow(new Rect(cx - 140f, baseY - 80f, 280f, 170f),
                           new Color(tint.r, tint.g, tint.b, 0.25f * fade * auraPulse));

            // ASAS — dos dois lados, abrem com bounce e depois batem de leve
            float unfold = EaseOutBack(Mathf.Clamp01((t - 0.12f) / 0.55f));
            // The wings unfold from 0.12 s to 0.67 s. The flap starts at 0.6 s, and its 4-degree
            // amplitude ramps in over the next second.
            float flap = Mathf.Sin(Mathf.Max(0f, t - 0.6f) * 3.2f) * 4f * Mathf.Clamp01(t - 0.6f);
            for (int side = -1; side <= 1; side += 2)
                DrawWing(new Vector2(cx + side * 62f, baseY + 4f), side, unfold, flap, gold, fade);

            // faixa de brilho que se estende para os lados + ponta (dos dois lados)
            float rayIn = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.2f) / 0.5f));
            for (int side = -1; side <= 1; side += 2)
            {
                float width = 250f * rayIn;
                for (int i = 0; i < 14; i++)
                {
                    // Each side's ray is 14 segments starting 175 px from centre and fading
                    // outward. On the left each rect is shifted by its width so the ray grows
                    // leftward, and the extra 0.5 px closes seams.
                    float x = cx + side * (175f + width * i / 14f);
                    Gui.Rect(new Rect(side > 0 ? x : x - width / 14f, baseY + 62f, width / 14f + 0.5f, 1.5f),
                        new Color(gold.r, gold.g, gold.b, 0.75f * fade * (1f - i / 14f)));
                }
                var tip = new Vector2(cx + side * 168f, baseY + 62.75f);
                // Four stacked rects, from 8x1 up to 2x7 and all centred on the tip, form a
                // stepped glint at the ray's inner end, with alpha rising toward the narrowest.
                for (int k = 0; k < 4; k++)
                    Gui.Rect(new Rect(tip.x - (4 - k), tip.y - k - 0.5f, (4 - k) * 2f, 1f + k * 2f),
                        new Color(gold.r, gold.g, gold.b, 0.3f * (k + 1) * fade));
            }

            // textos
            GUI.color = new Color(1f, 1f, 1f, fade);
            Gui.Text(new Rect(0f, baseY - 84f, Gui.W, 22f), "SUBIU DE NÍVEL", 15, new Color(gold.r, gold.g, gold.b, 0.95f), TextAnchor.MiddleCenter, 1);
            float swap = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.15f) / 0.35f));  // 0→1: nível velho sai, novo entra
            // The old number (level-1) slides 40 px up and fades out as swap goes from 0 to 1. At
            // level 1 there is no predecessor to show.
            if (swap < 1f && level > 1)
                Gui.Text(new Rect(0f, baseY - 52f - swap * 40f, Gui.W, 100f), (level - 1).ToString(),
                    84, new Color(1f, 1f, 1f, 0.5f * (1f - swap) * fade), TextAnchor.MiddleCenter, 2);
            if (swap > 0f)
            {
                float pop = EaseOutBack(Mathf.Clamp01((t - 0.15f) / 0.4f));
                // Mathf.Lerp clamps, so the EaseOutBack overshoot of pop never pushes the size
                // past 96.
                int   size = Mathf.RoundToInt(Mathf.Lerp(60f, 96f, pop));
                float yy = baseY - 52f + (1f - swap) * 40f;
                float flash = Mathf.Clamp01((t - 0.5f) / 0.5f);
                // The gold blend swells from 0.35 to 0.6 and back between 0.5 s and 1 s, peaking
                // at t=0.75.
                Color numC = Color.Lerp(Color.white, gold, 0.35f + 0.25f * Mathf.Sin(flash * Mathf.PI));
                Gui.Text(new Rect(0f, yy + 3f, Gui.W, 100f), level.ToString(), size, new Color(goldSoft.r, goldSoft.g, goldSoft.b, 0.8f * swap * fade), TextAnchor.MiddleCenter, 0);   // sombra
                Gui.Text(new Rect(0f, yy, Gui.W, 100f), level.ToString(), size, new Color(numC.r, numC.g, numC.b, swap * fade), TextAnchor.MiddleCenter, 2);
            }
            // The subtitle fades in from 0.55 s over 0.4 s while sliding up 8 px.
            float subA = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.55f) / 0.4f)) * fade;
            if (!string.IsNullOrEmpty(sub))
                Gui.Text(new Rect(0f, baseY + 72f + (1f - subA) * 8f, Gui.W, 24f), sub, 15,
                    new Color(1f, 1f, 1f, 0.78f * subA), TextAnchor.MiddleCenter, 1);

            // ESTRELINHAS subindo
            GUI.color = oldC;
            // Each spark lives 1.6 s after its delay, rising at vy px/s with a 6 px sway. Its
            // alpha follows a sine arch and its size shrinks to half. The latest spark ends at
            // 0.9+1.6 = 2.5 s, inside Life.
            foreach (var s in sparks)
            {
                float lt = t - s.delay;
                if (lt <= 0f) continue;
                float prog = Mathf.Clamp01(lt / 1.6f);
                if (prog >= 1f) continue;
                float sx = cx + s.x + Mathf.Sin(lt * 3f + s.wob) * 6f;
                float sy = baseY + 40f + s.y - s.vy * lt;
                float a = Mathf.Sin(prog * Mathf.PI) * fade;
                float sz = s.size * (1f - prog * 0.5f);
                Diamond(new Vector2(sx, sy), sz, new Color(gold.r, gold.g, gold.b, 0.85f * a));
            }

            GUI.matrix = oldMat; GUI.color = oldC;
        }

        private static float EaseOutBack(float x)
        {
            const float c = 1.70158f;
            return 1f + (c + 1f) * Mathf.Pow(x - 1f, 3f) + c * Mathf.Pow(x - 1f, 2f);
        }

        /// <summary>Diamante de voxel (cubitos em camadas) centrado em c.</summary>
        private static void Diamond(Vector2 c, float s, Color col)
        {
            // Four strips are mirrored above and below the centre, each s/4 tall and narrower by
            // s/4 per side; s=4 gives widths 8, 6, 4 and 2.
            for (int lv = 0; lv < 4; lv++)
            {
                float hw = s * (4 - lv) / 4f;
                Gui.Rect(new Rect(c.x - hw, c.y - lv * s / 4f - s / 8f, hw * 2f, s / 4f + 0.5f), col);
                Gui.Rect(new Rect(c.x - hw, c.y + lv * s / 4f - s / 8f, hw * 2f, s / 4f + 0.5f), col);
            }
        }

        /// <summary>Asa de 5 penas arredondadas, cada uma girada em volta da própria raiz via matriz TRS.</summary>
        private static void DrawWing(Vector2 root, int side, float open, float flap, Color c, float a)
        {
            if (open <= 0.01f) return;
            var oldMat = GUI.matrix;
            for (int i = 0; i < 5; i++)
            {
                float k = i / 4f; // 0 raiz (junto da costa) → 1 ponta
                // Here open multiplies outside Lerp, so the EaseOutBack overshoot does briefly
                // lengthen and turn the feathers.
                float len = Mathf.Lerp(78f, 34f, k) * open;
                float th  = Mathf.Lerp(15f, 11f, k);
                float rot = Mathf.Lerp(-58f, 8f, k) * open + flap;
                var c0 = root + new Vector2(side * k * 10f, k * 8f);
                GUI.matrix = oldMat;
                Vector2 p = c0 * Gui.Scale;                      // px virtuais → px reais (GUI.matrix é em reais)
                // The matrix translates to the root, rotates, translates back and then applies the
                // previous matrix. As a result, each feather turns about its own root in real
                // pixels after the usual GUI mapping.
                GUI.matrix = Matrix4x4.TRS(new Vector3(p.x, p.y, 0f), Quaternion.Euler(0f, 0f, side * rot), Vector3.one)
                           * Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0f), Quaternion.identity, Vector3.one) * oldMat;
                var r = side > 0 ? new Rect(c0.x, c0.y - th / 2f, len, th)
                                 : new Rect(c0.x - len, c0.y - th / 2f, len, th);
                float dark = Mathf.Lerp(1f, 0.82f, k);            // sombreamento: pena mais longe mais escura
                Gui.RoundRect(r, new Color(c.r * dark, c.g * dark, c.b * dark, 0.85f * a), th / 2f);
                // The highlight line runs along the feather's centre, inset 3 px at the root end
                // and 6 px at the tip end on both wings.
                Gui.Rect(new Rect(r.x + (side > 0 ? 3f : 6f), r.center.y - 0.75f, len - 9f, 1.5f), new Color(1f, 1f, 1f, 0.5f * a));
            }
            GUI.matrix = oldMat;
        }

        private struct Spark { public float x, y, vy, size, delay, wob; }
    }
}
