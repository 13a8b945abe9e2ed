/*
 * Shows one shared guide overlay before a mini-game and turns a Space/Enter press, or a true
 * result from MgGuide.Draw, into an onReady call. Open lazily creates the single component and
 * swaps in new callbacks. Update and OnGUI then poll those callbacks every frame until Close
 * clears info. Readiness itself lives with the caller: the panel only asks meReady and canReady
 * and records nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// Painel modal "Como jogar" antes de cada mini-jogo: mostra o guia,
    /// ENTER/Espaço/toque MARCA o jogador local como pronto.
    public class MgGuidePanel : MonoBehaviour
    {
        /// <summary>
        /// The one instance is created by Open and kept after Close, so later Open calls reuse the
        /// same GameObject.
        /// </summary>
        static MgGuidePanel I;
        public static bool Showing => I != null && I.info != null;

        MgGuide.Info info;
        Action<List<MgGuide.Chip>> fill;                 // o conteúdo visual do guia
        Func<float> left;                                // segundos restantes
        Func<bool> meReady;                              // local já clicou (estado sincronizado)
        Func<bool> canReady;                             // pode clicar agora
        Func<bool> alive;
        Func<bool> hidden;                               // esconde o painel enquanto verdadeiro
        Action onReady;
        readonly List<MgGuide.Chip> chips = new List<MgGuide.Chip>(8);
        bool teamsMode;
        float openAt;

        public static void Open(MgGuide.Info info, Action<List<MgGuide.Chip>> fill, Func<float> left,
            Func<bool> meReady, Func<bool> canReady, Action onReady, Func<bool> alive, Func<bool> hidden = null, bool teamsMode = false)
        {
            if (I == null) { var go = new GameObject("MgGuide"); I = go.AddComponent<MgGuidePanel>(); }
            I.info = info; I.fill = fill; I.left = left; I.meReady = meReady; I.canReady = canReady;
            // Unscaled time keeps the elapsed time passed to Draw counting even when
            // Time.timeScale is zero.
            I.onReady = onReady; I.alive = alive; I.hidden = hidden; I.teamsMode = teamsMode; I.openAt = Time.unscaledTime;
        }

        public static void Close()
        {
            if (I == null) return;
            // left, meReady and canReady are left set; with info null nothing reads them.
            I.info = null; I.fill = null; I.onReady = null; I.alive = null; I.hidden = null;
        }

        void OnDestroy() { if (I == this) I = null; }

        /// <summary>
        /// A hidden callback that throws counts as not hidden, so the panel stays visible.
        /// </summary>
        bool Hidden() { try { return hidden != null && hidden(); } catch { return false; } }

        void Update()
        {
            if (info == null) return;
            bool serverAlive;
            // An alive callback that throws is treated as a dead server and closes the panel.
            try { serverAlive = alive == null || alive(); } catch { serverAlive = false; }
            if (!serverAlive) { Close(); return; }
            if (Hidden()) return;
            bool ok = canReady != null && canReady();
            bool me = meReady != null && meReady();
            // Once meReady reports true, further presses no longer fire onReady.
            if (ok && !me && (InputUtil.KeyDown(AVKey.Space) || InputUtil.KeyDown(AVKey.Enter))) onReady?.Invoke();
        }

        void OnGUI()
        {
            if (info == null || Hidden()) return;
            GUI.depth = -40;
            Gui.Begin();
            chips.Clear();
            // An exception in fill is logged, and the guide draws with whatever chips were added
            // before it.
            try { fill?.Invoke(chips); } catch (Exception e) { Debug.LogException(e); }
            bool ok = canReady != null && canReady();
            bool me = meReady != null && meReady();
            // Without a left callback the countdown shows 30 seconds.
            float l = left != null ? left() : 30f;
            if (MgGuide.Draw(info, chips, l, Time.unscaledTime - openAt, me, ok, teamsMode) && ok && !me) onReady?.Invoke();
        }
    }
}
