using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// A DERIVED performance level that nothing saves: purely a function of the current graphics
    /// settings (which already save), so it can never drift out of sync with what's on screen. Read
    /// live by the ambient systems instead of each of them guessing a tier from FPS on its own.
    /// </summary>
    public static class PerfTier
    {
        // Cached and recomputed once a second by PerfTierDriver, so reading Level costs nothing.
        static int level;
        static bool computed;
        static int version;

        /// <summary>0 normal, 1 reduced, 2 minimal.</summary>
        public static int Level { get { if (!computed) Refresh(); return level; } }

        /// <summary>Bumped whenever Level actually changes value, not merely every time Refresh() is called.
        /// Cheap enough to poll, unlike recomputing a mesh or a light's color every frame.</summary>
        public static int Version => version;

        static int Compute()
        {
            // Batch mode has no rendering, so it always reports level 0.
            if (Application.isBatchMode) return 0;
            int p = GfxPrefs.Preset;
            // Explicit presets map directly: 2 gives minimal, 0 gives reduced, 1 gives normal;
            // other presets fall through to the individual settings.
            if (p == 2) return 2;
            if (p == 0) return 1;
            if (p == 1) return 0;
            // Minimal needs shadows off, vegetation at 0 and ResIndex 2 or more, all three.
            if (GfxPrefs.Shadows == 0 && GfxPrefs.Vegetation == 0 && GfxPrefs.ResIndex >= 2) return 2;
            if (GfxPrefs.Shadows == 0 && GfxPrefs.Vegetation <= 1) return 1;
            return 0;
        }

        public static void Refresh()
        {
            int next;
            try { next = Compute(); }
            catch (System.Exception) { next = 0; }
            // Version bumps on the first computation and on every real change, so pollers
            // comparing Version always see the initial value as new.
            if (!computed || next != level) version++;
            level = next;
            computed = true;
            // The global shader flag is set to 1 only at level 2 and is rewritten on every
            // refresh, even when unchanged.
            Shader.SetGlobalFloat(LowQId, next >= 2 ? 1f : 0f);
        }

        static readonly int LowQId = Shader.PropertyToID("_DrazzygLowQ");

        /// <summary>Boots itself after the first scene loads, instead of every consumer racing whoever
        /// reaches Level first.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Server build has no screen/lighting to budget.
            if (Application.isBatchMode) return;
            // Hidden from the hierarchy and kept across scene loads so the polling survives scene
            // changes.
            var go = new GameObject("PerfTier") { hideFlags = HideFlags.HideInHierarchy };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<PerfTierDriver>();
            Refresh();
        }
    }

    /// <summary>Polls the graphics settings once a second rather than hooking every place that can change them.
    /// One cheap compare a second is less code and can't miss a path that changes a setting.</summary>
    public class PerfTierDriver : MonoBehaviour
    {
        float t;
        void Update()
        {
            // t starts at 0, so the first Update refreshes at once, then about once per unscaled
            // second regardless of timeScale.
            t -= Time.unscaledDeltaTime;
            if (t > 0f) return;
            t = 1f;
            PerfTier.Refresh();
        }
    }
}
