/*
 * Plain data classes describing weapons and spells through field defaults, so instances such as
 * MgBrawl's Uppercut set only the values that differ.
 */
using Unity.Netcode;
using UnityEngine;
using Unity.Collections;

namespace SelvaNex
{
    public class MgWeaponDef
    {
        public int id = -1;
        public string name;
        public int style;
        public float dmg = 10f;
        public float range = 2f;
        public float arc = 70f;
        /// <summary>
        /// MgBrawl uses cd as the local cooldown and 80% of it on the host.
        /// </summary>
        public float cd = 0.45f;
        public float kb = 7f;
        public float swingDur = 0.28f;
        public int proj = -1;
        public bool ranged;
        public int pellets = 1;
        /// <summary>
        /// MgBrawl.HostDamage adds 2 before scaling, so even zero-launch hits lift the victim.
        /// </summary>
        public float launch = 0f;
        public float spread;
        public Color color = Color.white;
        public Snd sound;
    }

    public class MgSpellDef
    {
        public string name;
        public string desc;
        public int proj;
        public float dmg;
        public float kb;
        public float slow;
        public float stun;
        public float area;
        public float heal;
        public Color color;
        public float cd = 4.5f;
    }
}
