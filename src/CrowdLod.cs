using UnityEngine;

namespace SelvaNex
{
    // When a swarm is on screen, individual particles and animator passes are 
    // the cost.  This makes that cost scale with how many things are nearby.

    public static class CrowdLod
    {
        static bool loaded;
        static bool autoWar = true, othersDmg;
        static void Load()
        {
            if (loaded) return;
            loaded = true;
            autoWar = PlayerPrefs.GetInt("Obsanix.CrowdAuto", 1) == 1;
            othersDmg = PlayerPrefs.GetInt("Obsanix.OthersDmg", 0) == 1;
        }
        // Level 1 cuts per-particle cost, level 2 cuts it further for
        // really large crowds.
        public static bool AutoWar
        {
            get { Load(); return autoWar; }
            set
            {
                Load();
                autoWar = value;
                PlayerPrefs.SetInt("Obsanix.CrowdAuto", value ? 1 : 0); PlayerPrefs.Save();
                if (!value) level = 0;
            }
        }
        public static bool ShowOthersDamage
        {
            get { Load(); return othersDmg; }
            set { Load(); othersDmg = value; PlayerPrefs.SetInt("Obsanix.OthersDmg", value ? 1 : 0); PlayerPrefs.Save(); }
        }
        // Numbers, heals, healthbars and hit-stop are MINE by default:
        // everyone else's shows up only the moment I hit them, swing at
        // me, or targeted them. Turning this on brings the party back. 

        const float Radius = 60f;
        /// <summary>
        /// Entering needs more than 25 nearby fighters but leaving needs fewer than 18, so a count
        /// between the two keeps whatever level is current.
        /// </summary>
        const int EnterCount = 25, ExitCount = 18, HugeCount = 45;
        const float ExitHold = 4f;
        static int level;
        static int nearby;
        static float calmFor;

        public static int Level { get { return level; } }
        public static bool War { get { return level >= 1; } }
        public static int Nearby { get { return nearby; } }

        static Fighter target;
        static Fighter attacker;
        const float FocusHold = 8f;

        public static int remoteLite;

        /// <summary>
        /// Counts living non-local fighters within 60 units of the camera. Level 1 starts above 25,
        /// level 2 above 45. Level 2 drops to 1 at 37 or fewer, and everything drops to 0 only
        /// after the count stays under 18 for a full 4 seconds of ticks.
        /// </summary>
        internal static void Tick(float dt)
        {
            Vector3 cam;
            // With world mode off, auto disabled or no camera, the state is reset so that
            // re-entering starts calm.
            if (!WorldMode.Active || !AutoWar || !PerfLod.CamPos(out cam))
            { level = 0; nearby = 0; calmFor = 0f; return; }

            var all = Combat.All; int n = 0;
            for (int i = 0; i < all.Count; i++)
            {
                var f = all[i];
                if (f == null || !f.IsAlive || f.isLocal) continue;
                if ((f.transform.position - cam).sqrMagnitude < Radius * Radius) n++;
            }
            nearby = n;

            if (n > EnterCount)
            { level = n > HugeCount ? 2 : 1; calmFor = 0f; return; }

            // Hysteresis: don't drop out of war mode the instant the
            // swarm dips below the line; deaths and loot fights hover
            // right on it and the effects would flicker in and out.
            if (level == 0) return;
            if (n < ExitCount)
            {
                calmFor += dt;
                if (calmFor >= ExitHold) { level = 0; calmFor = 0f; return; }
            }
            else
            {
                calmFor = 0f;
                // Level 2 holds until the count is 8 below the huge line, which gives it its own
                // hysteresis.
                if (level == 2 && n <= HugeCount - 8) level = 1;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Headless builds render nothing, so no driver is created.
            if (Application.isBatchMode) return;
            var go = new GameObject("CrowdLod") { hideFlags = HideFlags.HideInHierarchy };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<CrowdLodDriver>();
        }

        // Effects from others beyond this range are skipped outright.
        public static float RemoteFxRange { get { return War ? 30f : 45f; } }
        public static int LiteParticlesPerFrame { get { return level >= 2 ? 14 : (War ? 22 : 40); } }
        public static int LiteOpsPerFrame { get { return level >= 2 ? 16 : (War ? 28 : 60); } }
        public static float RemoteSoundRange { get { return War ? 22f : 30f; } }
        public static int MaxRemoteVoices { get { return level >= 2 ? 2 : (War ? 3 : 4); } }

        // Distant sounds fade linearly to nothing at the edge of the range.
        public static float RemoteVolume(Vector3 at, float range)
        {
            float d2 = DistanceCull.Dist2(at);
            // Zero or negative distance counts as right on top of the listener and plays at full
            // volume.
            if (d2 <= 0f) return 1f;
            float d = Mathf.Sqrt(d2);
            if (d >= range) return 0f;
            return Mathf.Clamp01(1f - d / range);
        }

        // Skeletal animation is the heart of the fight, so close up it always
        // runs every frame; far away it gets coarser, more so in crowds.
        public static int AnimInterval(float d2, bool visible)
        {
            bool calm = !War;
            if (!visible) return 8;
            // Returned values are frame intervals. Within 20 units it is every frame, and
            // offscreen it is every 8th frame whatever the distance.
            if (d2 < 20f * 20f) return 1;
            if (d2 < 45f * 45f) return 2;
            if (d2 < 80f * 80f) return calm ? 3 : 4;
            return calm ? 5 : 6;
        }

        // Where the persistent body Rigidbodies still cost something, close up.
        public static float BodyPhysicsRange { get { return War ? 35f : Radius; } }

        /// <summary>
        /// A token bucket limits debris pieces per second. It refills at 160 per second (80 in war)
        /// up to a cap of 160 (90). For example, after 0.25 s idle at rate 80, about 20 tokens come
        /// back.
        /// </summary>
        public static int ShatterBudget(Vector3 at, bool visible, bool important)
        {
            // Unseen and unimportant breaks get nothing, and they use no tokens.
            if (!visible && !important) { return 0; }
            float now = Time.unscaledTime;
            float rate = War ? 80f : 160f, cap = War ? 90f : 160f;

            // The first call only starts the clock, so the bucket opens at its initial 160 rather
            // than refilling from time zero.
            if (tokenT < 0f) tokenT = now;
            tokens = Mathf.Min(cap, tokens + (now - tokenT) * rate);
            tokenT = now;

            float d2 = DistanceCull.Dist2(at);
            int wanted = d2 < 25f * 25f ? (War ? 36 : 70) : d2 < 50f * 50f ? (War ? 14 : 30) : (important ? 20 : 0);
            // Important breaks always ask for at least 40 pieces, even far away.
            if (important) wanted = Mathf.Max(wanted, 40);
            int grant = Mathf.Min(wanted, Mathf.FloorToInt(tokens));
            // Important breaks get up to 24 pieces even when the bucket is empty. The subtraction
            // below is clamped at zero, so this overdraft is not carried forward as debt.
            if (important) grant = Mathf.Max(grant, Mathf.Min(wanted, 24));
            if (grant <= 0) { return 0; }
            tokens = Mathf.Max(0f, tokens - grant);
            return grant;
        }

        static float targetT = -99f, attackerT = -99f;
        /// <summary>
        /// Summons count as the local player's own when their owner is local.
        /// </summary>
        public static bool OwnedByLocal(Fighter f)
        {
            if (f == null) return false;
            if (f.isLocal) return true;
            SummonBrain sb = f.brain as SummonBrain;
            return sb != null && sb.owner != null && sb.owner.isLocal;
        }
        /// <summary>
        /// Only hits that cross between the local side and others are recorded. Local-on-local and
        /// other-on-other hits change neither focus slot.
        /// </summary>
        public static void NoteHit(Fighter atk, Fighter victim)
        {
            if (atk == null || victim == null || atk == victim) return;
            // There is one slot each for the fighter the local player hit last and the fighter
            // that hit them last. A new hit overwrites the slot and restarts its 8-second window.
            if (OwnedByLocal(atk) && !OwnedByLocal(victim)) { target = victim; targetT = Time.time; }
            else if (OwnedByLocal(victim) && !OwnedByLocal(atk)) { attacker = atk; attackerT = Time.time; }
        }
        public static bool IsFocus(Fighter f)
        {
            if (f == null) return false;
            float now = Time.time;
            return (f == target && now - targetT < FocusHold)
                || (f == attacker && now - attackerT < FocusHold);
        }
        // The fighter I have been hitting recently, or null. Continuous
        // things (the healthbar) read this instead of IsFocus.
        public static Fighter Target
        {
            get { return target != null && Time.time - targetT < FocusHold ? target : null; }
        }
        public static bool ShowNumber(Fighter victim, Fighter attacker)
        {
            if (!WorldMode.Active) return true;
            if (OwnedByLocal(victim) || OwnedByLocal(attacker)) return true;
            return ShowOthersDamage;
        }
        // A heal is attributed to whoever the buff happened to sit on, which
        // in a crowd is the swarm; those number pops are noise.
        public static bool ShowHeal(Fighter who)
        {
            if (!WorldMode.Active || OwnedByLocal(who)) return true;
            // Outside war mode, heals on non-monster fighters still show.
            if (who != null && !who.isMonster && !War) return true;
            return ShowOthersDamage;
        }
        // Shake and hit-stop track a particular victim, so they belong to
        // someone's swing; the witness only has the line of sight.
        public static bool ScreenFx(Fighter a, Fighter b)
        {
            if (!WorldMode.Active) return true;
            return OwnedByLocal(a) || OwnedByLocal(b);
        }

        /// <summary>
        /// The bucket starts full at the calm cap.
        /// </summary>
        static float tokens = 160f;
        static float tokenT = -1f;
    }

    // Updates the crowd level twice a second.
    public class CrowdLodDriver : MonoBehaviour
    {
        float t;
        void Update()
        {
            // Uses unscaled time so the check keeps running when time scale is zero. Each tick
            // passes a fixed 0.5 s even if the frame took longer.
            t -= Time.unscaledDeltaTime;
            if (t > 0f) return;
            t = 0.5f;
            CrowdLod.Tick(0.5f);
        }
    }
}
