/*
 * Holds enemies of the caster in the air for a short time, then drops them and applies a hit.
 * Spawn creates a host object, picks the victims once and saves where each one stood. Update
 * raises locally controlled victims from those saved points for Rise seconds and keeps them there
 * until Rise + hold. At that point it puts them back down, hits every living victim, plays the
 * impact effects and destroys itself. OnDestroy turns cc back on if the field goes away before the
 * drop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Ascensão gravitacional: vítimas flutuam no campo por ~2s, depois caem
    // com impacto + dano. A elevação é aplicada direto no transform, só nos
    // lutadores controlados localmente.
    public class GravityLift : MonoBehaviour
    {
        private Fighter owner;
        private HitInfo hit;
        private Color color;
        private Vector3 center;
        private float t;
        public const float Rise = 0.4f;
        public const float Hold = 2f;
        public const float Radius = 4.6f;
        public const float Height = 3.4f;
        private float radius = Radius;
        private float hold = Hold;
        private float height = Height;
        private readonly List<Fighter> held = new List<Fighter>();
        private readonly Dictionary<Fighter, Vector3> start =
            new Dictionary<Fighter, Vector3>();

        /// <summary>
        /// Default overload: the radius is scaled by the caster's skillArea, so a skillArea of 1.5
        /// gives 4.6 × 1.5 = 6.9.
        /// </summary>
        public static void Spawn(
            Fighter owner, Vector3 point, Color c, HitInfo hit)
        {
            Spawn(owner, point, c, hit, Radius * owner.skillArea, Hold, Height);
        }

        public static void Spawn(
            Fighter owner, Vector3 point, Color c, HitInfo hit,
            float radius, float hold, float height)
        {
            GameObject go = new GameObject("AscensaoGravitacional");
            GravityLift g = go.AddComponent<GravityLift>();
            g.owner = owner;
            g.hit = hit;
            g.color = c;
            g.center = point;
            g.radius = radius;
            g.hold = hold;
            g.height = height;
            // Victims are chosen only here, so enemies that enter the area later are never lifted.
            // Distance is measured on Combat.Flat of the offset and compared against radius.
            foreach (Fighter f in Combat.Enemies(owner))
            {
                if (f == null || !f.IsAlive)
                {
                    continue;
                }
                if (Combat.Flat(f.transform.position - point).magnitude
                    > radius)
                {
                    continue;
                }
                g.held.Add(f);
                // The saved position anchors both the lift and the drop. Positions are always
                // written from it rather than added to each frame, so the float cannot drift.
                g.start[f] = f.transform.position;
            }
            // círculo do feitiço dura a subida + a suspensão
            Fx.Spell(5, point, radius, Rise + hold, c);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The drop is decided before the loop so that the last frame does not lift anyone
            // again.
            bool drop = t >= Rise + hold;
            foreach (Fighter f in held)
            {
                // Remote and puppet fighters are never moved here, but the drop loop below still
                // hits them.
                if (f == null || !f.IsAlive || f.remoteMob || f.remotePlayer
                    || f.puppet)
                {
                    continue;
                }
                Vector3 origin = start[f];
                // e eases from 0 to 1 over Rise seconds. At t = 0.2, t/Rise = 0.5 and SmoothStep
                // gives 0.5, so y ≈ 1.7 plus a bob of up to 0.15 whose phase depends on origin.x.
                float e = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / Rise));
                float y = e * height + Mathf.Sin(t * 3f + origin.x) * 0.15f;
                if (!drop)
                {
                    // The 0.3 s stun floor is renewed every frame while a victim is held.
                    f.stunTimer = Mathf.Max(f.stunTimer, 0.3f);
                    if (f.cc != null)
                    {
                        // cc stays off while the position is written directly. Only the drop or
                        // OnDestroy turns it back on.
                        f.cc.enabled = false;
                    }
                    f.transform.position = new Vector3(
                        origin.x, origin.y + y, origin.z);
                    // Zeroing vy each frame keeps fall speed from building up while a victim is
                    // held.
                    f.vy = 0f;
                }
            }
            if (drop)
            {
                foreach (Fighter f in held)
                {
                    if (f == null || !f.IsAlive)
                    {
                        continue;
                    }
                    if (!f.remoteMob && !f.remotePlayer && !f.puppet)
                    {
                        Vector3 origin = start[f];
                        // The victim snaps back to 0.1 above its start instead of falling from the
                        // lifted height. A vy of -12 then pushes it down.
                        f.transform.position = new Vector3(
                            origin.x, origin.y + 0.1f, origin.z);
                        if (f.cc != null)
                        {
                            f.cc.enabled = true;
                        }
                        f.vy = -12f;
                        f.stunTimer = Mathf.Max(f.stunTimer, 0.5f);
                    }
                    // Each victim's hit carries the caster as attacker and no knockback.
                    HitInfo h = hit;
                    h.attacker = owner;
                    h.knockback = Vector3.zero;
                    f.TakeHit(h);
                    Fx.Burst(
                        f.transform.position + Vector3.up * 0.3f, color, 14,
                        6f, 0.12f, 0.5f, 6f, 0.6f);
                    Fx.Ring(
                        f.transform.position, 0.3f, Color.white, 18, 6f, 0.1f,
                        0.15f, 0.35f);
                }
                Fx.Shake(0.8f, 0.3f);
                Sfx.Play(Snd.HeavyHit, 1f, 0.7f);
                Sfx.Play(Snd.WallSlam, 0.8f, 0.8f);
                Destroy(gameObject);
            }
        }

        // segurança: se o campo for destruído cedo, devolve a gravidade
        private void OnDestroy()
        {
            // Re-enables cc for local victims, but positions are not reset, so a field destroyed
            // early leaves them where they were.
            foreach (Fighter f in held)
            {
                if (f != null && f.cc != null && !f.remoteMob
                    && !f.remotePlayer && !f.puppet)
                {
                    f.cc.enabled = true;
                }
            }
        }
    }
}
