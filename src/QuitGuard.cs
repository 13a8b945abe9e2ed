/*
 * Hooks Unity's quit request at startup and, the first time a quit is requested, starts a
 * background thread that kills the process two seconds later; the quit itself is always allowed to
 * go ahead.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Mata o processo se o Unity não fechar em 2s.</summary>
    public static class QuitGuard
    {
        static bool armed;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Register()
        {
            armed = false;
            // Removing before adding keeps exactly one subscription if Register runs again.
            Application.wantsToQuit -= OnWantsToQuit;
            Application.wantsToQuit += OnWantsToQuit;
        }

        static bool OnWantsToQuit()
        {
            Arm();
            return true;
        }

        static void Arm()
        {
            if (armed) return;
            armed = true;
            new Thread(() =>
            {
                Thread.Sleep(2000);
                Process.GetCurrentProcess().Kill();
            }) { IsBackground = true }.Start();
        }

        public static void Quit()
        {
            // Skipped in the editor, where the current process is the editor itself.
            if (!Application.isEditor) Arm();
            Application.Quit();
        }
    }
}
