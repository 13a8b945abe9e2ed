/*
 * Drives a computer-controlled fighter by building a fresh FighterCommand each tick. Escaping the
 * storm ring overrides everything else. Otherwise movement and aim are recomputed every frame,
 * while attack choices are made only on "think" frames spaced by the reaction time. On a think
 * frame the checks run in a fixed priority: dodge, ultimate, skill 1, skill 2, then basic attack,
 * and each one returns as soon as it fires. Only the basic-attack choice is stored in held, so it
 * repeats on the frames between thinks.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>AI with adjustable difficulty: 0 easy, 1 normal, 2 insane
    /// (fast reactions, perfect aim, aggressive, dodges everything).</summary>
    public  class BotBrain : IFighterBrain
    {
        readonly float reaction;
        readonly float aggression;
        readonly float accuracy;

        /// <summary>
        /// Any difficulty other than 0 or 2, such as 1 or 5, gets the normal values.
        /// </summary>
        public BotBrain(int difficulty)
        {
            switch (difficulty)
            {
                case 0: reaction = 0.6f; aggression = 0.3f; accuracy = 0.55f; break;
                case 2: reaction = 0.12f; aggression = 0.85f; accuracy = 0.95f; break;
                default: reaction = 0.34f; aggression = 0.5f; accuracy = 0.75f; break;
            }
        }

        float nextThink;
        FighterCommand held;
        Vector3 strafe;    // current sideways drift around the target
        float strafeTimer; // until the strafe is picked anew

        public FighterCommand Tick(Fighter self)
        {
            var c = new FighterCommand();
            var tgt = Combat.NearestEnemy(self, 999f);
            var me = self.transform.position;

            // obey the Storm first
            if (Storm.I != null && Storm.I.running && Storm.I.Active && Storm.I.DistanceOutside(me) > -1.8f)
            {
                // Storm.DistanceOutside measures from the world origin, so this heads for the
                // ring's center. The bot starts fleeing 1.8 m before the edge but dodges only once
                // it is actually outside.
                c.move = Combat.Flat(-me).normalized;
                c.aim = tgt != null ? Combat.Flat(tgt.transform.position - me).normalized : c.move;
                if (Storm.I.DistanceOutside(me) > 0f && self.DodgeCooldown <= 0f) c.dodge = true;
                return c;
            }
            if (tgt == null) return c;

            var to = Combat.Flat(tgt.transform.position - me);
            float dist = to.magnitude;
            // When the bot is nearly on top of its target, it uses its own facing so it never
            // divides by a near-zero distance.
            var dir = dist > 0.01f ? to / dist : self.facing;
            float range = self.weapon.PreferredRange;

            // movement: close in, back off, or strafe around the preferred range
            strafeTimer -= Time.deltaTime;
            if (strafeTimer <= 0f)
            {
                // The strafe is sideways to the target, on a random side, with a length of 0.2 to
                // 0.7. It is redrawn every 0.6 to 1.6 s.
                strafeTimer = UnityEngine.Random.Range(0.6f, 1.6f);
                strafe = Vector3.Cross(Vector3.up, dir) * (UnityEngine.Random.value < 0.5f ? -1f : 1f)
                         * UnityEngine.Random.Range(0.2f, 0.7f);
            }
            // With range 5, the bot closes in beyond 5.6 and backs off under 2.75, and in between
            // it only drifts. With a range of 3 or less it never backs off.
            if (dist > range + 0.6f) c.move = (dir + strafe * 0.4f).normalized;
            else if (dist < range * 0.55f && range > 3f) c.move = (-dir + strafe).normalized;
            else c.move = strafe;

            // aim, with a spread that shrinks with accuracy
            var spread = Quaternion.Euler(0f, UnityEngine.Random.Range(-1f, 1f) * (1f - accuracy) * 25f, 0f);
            // The maximum aim error is 25 × (1 − accuracy) degrees: 11.25° on easy, 6.25° on
            // normal and 1.25° on insane.
            c.aim = spread * dir;

            // between thinks only the held basic attack carries over
            if (Time.time < nextThink)
            {
                c.basic = held.basic;
                return c;
            }
            // On normal, reaction 0.34 spaces thinks 0.24 to 0.44 s apart.
            nextThink = Time.time + reaction * UnityEngine.Random.Range(0.7f, 1.3f);
            held = new FighterCommand();

            bool targetNearWall = ArenaBuilder.DistanceToWall(tgt.transform.position) < 3.5f;
            bool targetStunned = tgt.stunTimer > 0f;

            // dodge sideways out of an attack up close
            if (tgt.Busy && dist < 3.5f && self.DodgeCooldown <= 0f && UnityEngine.Random.value < 0.35f * accuracy)
            {
                c.dodge = true;
                c.move = Vector3.Cross(Vector3.up, dir) * (UnityEngine.Random.value < 0.5f ? 1f : -1f);
                return c;
            }

            // The chance to use the ultimate is 0.5 + 0.4 × aggression, which gives 0.62 on easy
            // and 0.84 on insane.
            if (self.UltReady && dist < 9f && UnityEngine.Random.value < 0.5f + aggression * 0.4f)
            {
                c.ult = true;
                return c;
            }

            var w = self.weapon;
            int weaponId = self.weaponId;
            bool inRange = dist <= range + 0.4f;

            if (w.cooldown[0] <= 0f && UnityEngine.Random.value < aggression)
            {
                bool useSkill1;
                if (weaponId == 0) useSkill1 = dist < 7f && dist > 2f;
                else if (weaponId == 1) useSkill1 = dist < 4f;
                else useSkill1 = dist < 5.5f && (targetNearWall || dist < 3f);
                // A target near a wall always draws the skill once its distance condition holds;
                // otherwise the chance is 60%.
                if (useSkill1 && (targetNearWall || UnityEngine.Random.value < 0.6f))
                {
                    c.skill1 = true;
                    return c;
                }
            }

            if (w.cooldown[1] <= 0f && UnityEngine.Random.value < aggression)
            {
                bool useSkill2;
                if (weaponId == 0) useSkill2 = tgt.Busy && dist < 3f;
                else if (weaponId == 1) useSkill2 = dist > 3f && dist < 9f;
                else useSkill2 = dist < 2.8f || self.HpFrac < 0.35f;
                if (useSkill2)
                {
                    // Weapon 2 retreats straight away from the target while casting skill 2.
                    if (weaponId == 2) c.move = -dir;
                    c.skill2 = true;
                    return c;
                }
            }

            // Weapon 2 fires its basic attack from as far as 12 m, whatever its preferred range.
            if (inRange || (weaponId == 2 && dist < 12f))
            {
                held.basic = UnityEngine.Random.value < 0.35f + aggression * 0.4f
                             || (targetStunned && UnityEngine.Random.value < aggression);
                c.basic = held.basic;
            }
            return c;
        }
    }
}
