/*
 * Chooses, each frame, which cached face texture this material shows, based on the owning
 * Fighter's state, a timed forced expression and a blink timer. AnimeFace.Build calls Init with
 * the material; until then Update does nothing. Show sets a forced expression on a Fighter's face
 * for a given number of seconds. This component owns the material and destroys it with itself.
 */
using SelvaNex;
using UnityEngine;

namespace SelvaNex
{
    /// 挂在头部表情贴片上：按角色状态在相应的表情贴图间切换，并驱动眨眼。
    public class FaceAnimator : MonoBehaviour
    {
        AnimeFace.Spec spec;
        Material mat;
        Fighter f;
        bool searched;

        // 外部强制表情（演示 / 命中反馈）
        FaceExpr forced;
        float forcedUntil;

        float blinkAt, blinkEnd;
        /// <summary>
        /// An out-of-range value, so the first Update always assigns a texture.
        /// </summary>
        FaceExpr shown = (FaceExpr)(-1);

        public void Init(AnimeFace.Spec s, Material m)
        {
            spec = s; mat = m;
            blinkAt = Time.time + Random.Range(1.5f, 4f);
        }

        public static void Show(Fighter who, FaceExpr e, float secs)
        {
            if (who == null || who.model == null || who.model.head == null) return;
            var fa = who.model.head.GetComponentInChildren<FaceAnimator>();
            if (fa == null) return;
            fa.forced = e;
            fa.forcedUntil = Time.time + secs;
        }

        void Update()
        {
            if (mat == null) return;
            // The Fighter is looked up only once. A face with no Fighter above it uses only the
            // default and forced expressions.
            if (!searched) { searched = true; f = GetComponentInParent<Fighter>(); }

            float now = Time.time;
            var e = AnimeFace.DefaultExpr(spec);
            if (f != null)
            {
                // The first match wins: death and a hit in the last 0.5 s override a forced
                // expression, which in turn beats emotes and combat.
                if (!f.IsAlive) e = FaceExpr.KO;
                else if (now - f.lastHurtTime < 0.5f) e = FaceExpr.Hurt;
                else if (now < forcedUntil) e = forced;
                else if (f.emoteId >= 0) e = FaceExpr.Happy;
                else if (f.weapon != null && f.weapon.Busy) e = FaceExpr.Determined;
                else if (now - f.lastHitTime < 1.2f || now - f.lastHurtTime < 2f) e = FaceExpr.Determined;
            }
            else if (now < forcedUntil) e = forced;

            // 眨眼
            if (e == FaceExpr.Neutral || e == FaceExpr.Determined)
            {
                // Only Neutral and Determined faces blink; each blink lasts 0.11 s.
                if (now >= blinkAt)
                {
                    blinkEnd = now + 0.11f;
                    blinkAt = now + Random.Range(2.2f, 5.5f);
                    // A 15% chance of a quick second blink 0.25 s later.
                    if (Random.value < 0.15f) blinkAt = now + 0.25f;
                }
                if (now < blinkEnd) e = FaceExpr.Blink;
            }

            // 表情贴图
            if (e != shown)
            {
                shown = e;
                // Textures come from the shared cache, so only the reference changes.
                mat.mainTexture = AnimeFace.Get(spec, e);
            }
        }

        void OnDestroy()
        {
            // Only the per-face material is destroyed; the cached textures are shared.
            if (mat != null) Destroy(mat);
        }
    }
}
