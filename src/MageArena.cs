/*
 * Holds the arena's fixed weapon and spell tables as static readonly definitions, which callers
 * look up by numeric id through a dictionary built on first use, with bare hands as the fallback.
 * A switch maps each projectile kind to its speed, hit radius, lifetime and color. Weapons and
 * spells refer to these kinds through their proj field. MgProj and MgPickup are plain mutable
 * records for projectiles and pickups, each with a live flag and a scene Transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    // ═════════════════════════════════════════
    //                ARMAS
    // ═════════════════════════════════════════
    public static class MgWeapons
    {
        /// <summary>
        /// Weapon projectile kinds use 0–3 and spell projectile kinds use 10–14. The two ranges
        /// stay apart, so ProjSpec can give spells their own values while both share one switch.
        /// </summary>
        public const int PArrow = 0, PBullet = 1, PFire = 2, PBolt = 3, PFire2 = 10, PIce = 11, PSky = 12, PGale = 13, PShadow = 14;
        /// <summary>
        /// Stays null until the first Get call. The static readonly definitions below are already
        /// initialized by then, so the table never holds null entries.
        /// </summary>
        private static Dictionary<int, MgWeaponDef> byId;
        public static MgWeaponDef Get(int id)
        {
            // Built only once; later calls reuse the same dictionary.
            if (byId == null)
            {
                byId = new Dictionary<int, MgWeaponDef>();
                // Hands is left out on purpose, so it is reachable only as the fallback. The ids
                // here are all distinct; a repeated id would let the later entry overwrite the
                // earlier one.
                var all = new[] { Fists, Hammer, Katana, Greatsword, Lance, Mace, Daggers, Bow, Pistols, Staff, Crossbow };
                for (int i = 0; i < all.Length; i++) byId[all[i].id] = all[i];
            }
            // Negative ids and unlisted ids both resolve to Hands. For example, Get(41) returns
            // Lance, while Get(7) or Get(-1) returns Hands.
            MgWeaponDef d; if (id >= 0 && byId.TryGetValue(id, out d)) return d; return Hands;
        }

        // projétil (velocidade, raio, vida, cor)
        public static void ProjSpec(int kind, out float speed, out float radius, out float life, out Color c)
        {
            // All four outputs are assigned on every branch, which the out parameters require.
            switch (kind)
            {
                case PArrow: speed = 30f; radius = 0.35f; life = 1.1f; c = VoxelFactory.Hex("c8ff8a"); break;
                case PBullet: speed = 34f; radius = 0.3f; life = 0.6f; c = VoxelFactory.Hex("ffe07a"); break;
                case PFire: speed = 18f; radius = 0.5f; life = 1.2f; c = VoxelFactory.Hex("ff9a3c"); break;
                case PBolt: speed = 32f; radius = 0.3f; life = 0.75f; c = VoxelFactory.Hex("d8c8a8"); break;
                case PFire2: speed = 17f; radius = 0.55f; life = 1.3f; c = VoxelFactory.Hex("ff7a2a"); break;
                case PIce: speed = 26f; radius = 0.4f; life = 1f; c = VoxelFactory.Hex("8fe0ff"); break;
                case PSky: speed = 46f; radius = 0.4f; life = 0.6f; c = VoxelFactory.Hex("fff4a0"); break;
                case PGale: speed = 16f; radius = 1.1f; life = 1f; c = VoxelFactory.Hex("c8ffe0"); break;
                case PShadow: speed = 15f; radius = 0.6f; life = 1.4f; c = VoxelFactory.Hex("c06aff"); break;
                // Any unlisted kind, including a weapon id passed by mistake, falls back to speed
                // 20, radius 0.4, life 1 and white.
                default: speed = 20f; radius = 0.4f; life = 1f; c = Color.white; break;
            }
        }

        public static readonly MgWeaponDef Hands = new MgWeaponDef { id = -1, name = "Mãos", style = 0, dmg = 7, range = 1.7f, arc = 70f, cd = 0.32f, kb = 6, swingDur = 0.2f, color = VoxelFactory.Hex("ffffff"), sound = Snd.Hit };
        public static readonly MgWeaponDef Fists = new MgWeaponDef { id = 6, name = "Punhos", style = 0, dmg = 8, range = 1.9f, arc = 75f, cd = 0.28f, kb = 7, swingDur = 0.18f, color = VoxelFactory.Hex("ffb84a"), sound = Snd.Hit };
        public static readonly MgWeaponDef Hammer = new MgWeaponDef { id = 1, name = "Martelo", style = 2, dmg = 24, range = 2.6f, arc = 95f, cd = 0.95f, kb = 16, launch = 6, swingDur = 0.5f, color = VoxelFactory.Hex("ffd23f"), sound = Snd.HeavyHit };
        public static readonly MgWeaponDef Katana = new MgWeaponDef { id = 0, name = "Katana", style = 1, dmg = 18, range = 2.5f, arc = 100f, cd = 0.42f, kb = 8, swingDur = 0.24f, color = VoxelFactory.Hex("8fe0ff"), sound = Snd.Slash };
        public static readonly MgWeaponDef Greatsword = new MgWeaponDef { id = 8, name = "Espadão", style = 2, dmg = 30, range = 3.0f, arc = 130f, cd = 0.85f, kb = 12, launch = 3, swingDur = 0.42f, color = VoxelFactory.Hex("ff8a5a"), sound = Snd.HeavySwing };
        public static readonly MgWeaponDef Lance = new MgWeaponDef { id = 41, name = "Lança do Dragão", style = 1, dmg = 22, range = 3.6f, arc = 40f, cd = 0.6f, kb = 10, swingDur = 0.28f, color = VoxelFactory.Hex("ff6a3a"), sound = Snd.Slash };
        public static readonly MgWeaponDef Mace = new MgWeaponDef { id = 12, name = "Maça Sagrada", style = 2, dmg = 22, range = 2.4f, arc = 90f, cd = 0.7f, kb = 11, swingDur = 0.36f, color = VoxelFactory.Hex("fff0a0"), sound = Snd.HeavyHit };
        public static readonly MgWeaponDef Daggers = new MgWeaponDef { id = 11, name = "Lâminas Duplas", style = 1, dmg = 40, range = 2.4f, arc = 80f, cd = 0.36f, kb = 5, swingDur = 0.18f, color = VoxelFactory.Hex("c8c8ff"), sound = Snd.Slash };
        /// <summary>
        /// Ranged weapons leave range and arc unset and name a projectile kind instead. Launch,
        /// pellets and spread keep their defaults unless set, as Crossbow does.
        /// </summary>
        public static readonly MgWeaponDef Bow = new MgWeaponDef { id = 3, name = "Arco", style = 3, ranged = true, dmg = 22, cd = 0.75f, kb = 6, proj = PArrow, swingDur = 0.3f, color = VoxelFactory.Hex("c8ff8a"), sound = Snd.BowShot };
        public static readonly MgWeaponDef Pistols = new MgWeaponDef { id = 4, name = "Pistolas", style = 3, ranged = true, dmg = 10, cd = 0.24f, kb = 3, proj = PBullet, swingDur = 0.12f, color = VoxelFactory.Hex("ffe07a"), sound = Snd.Shot };
        public static readonly MgWeaponDef Staff = new MgWeaponDef { id = 5, name = "Cajado", style = 4, ranged = true, dmg = 20, cd = 0.8f, kb = 7, proj = PFire, swingDur = 0.3f, color = VoxelFactory.Hex("ff9a3c"), sound = Snd.Fireball };
        /// <summary>
        /// Each shot fires two bolts with a spread of 7, with each bolt carrying the 12 damage.
        /// </summary>
        public static readonly MgWeaponDef Crossbow = new MgWeaponDef { id = 9, name = "Bestas Duplas", style = 3, ranged = true, dmg = 12, cd = 0.5f, kb = 4, proj = PBolt, pellets = 2, spread = 7f, swingDur = 0.2f, color = VoxelFactory.Hex("d8c8a8"), sound = Snd.BowShot };

        // ── magias ──
        public static readonly MgSpellDef[] Spells = new MgSpellDef[]
        {
            new MgSpellDef{ name="Bola de Fogo", desc="explode na área", proj=PFire2, dmg=24, kb=11, area=2.4f, color=VoxelFactory.Hex("ff7a2a") },
            new MgSpellDef{ name="Lança de Gelo", desc="deixa o alvo lento", proj=PIce, dmg=18, kb=5, slow=2.2f, color=VoxelFactory.Hex("8fe0ff") },
            new MgSpellDef{ name="Raio Celeste", desc="rapidíssimo e atordoa", proj=PSky, dmg=20, kb=4, stun=0.55f, cd=5f, color=VoxelFactory.Hex("fff4a0") },
            new MgSpellDef{ name="Vendaval", desc="empurra para longe", proj=PGale, dmg=6, kb=24, cd=5f, color=VoxelFactory.Hex("c8ffe0") },
            new MgSpellDef{ name="Orbe Sombria", desc="rouba vida", proj=PShadow, dmg=20, kb=6, heal=14, color=VoxelFactory.Hex("c06aff") },
        };
    }

    // ═════════════════════════════════════════
    //            PROJÉTIS / ITENS
    // ═════════════════════════════════════════
    public class MgProj
    {
        /// <summary>
        /// Kind is one of the projectile constants and selects the ProjSpec values.
        /// </summary>
        public int id, kind;
        /// <summary>
        /// Refers to the player that fired the shot.
        /// </summary>
        public MgPlayer owner;
        public Vector3 pos, dir;
        /// <summary>
        /// Speed, radius, life and color match the four outputs of ProjSpec for the same kind.
        /// </summary>
        public float speed, radius, life, t;
        public Color color;
        /// <summary>
        /// The live flag lets an entry be marked as finished while the object itself is kept.
        /// </summary>
        public bool live;
        /// <summary>
        /// Links the record to its scene object, separate from the logical pos.
        /// </summary>
        public Transform tr;
        public float trailT;
        /// <summary>
        /// For example, a Raio Celeste projectile (PSky = 12) reports source 268, and the highest
        /// spell kind gives 270. Every spell source therefore sits well above the largest weapon
        /// id, 41.
        /// </summary>
        public const int SpellBit = 256;   // fonte de dano: magia (somada ao tipo do projétil), acima dos ids de arma
    }

    /// <summary>
    /// Has no dir or speed fields, so only pos places it in the arena. Like MgProj, it uses a live
    /// flag and a Transform.
    /// </summary>
    public class MgPickup
    {
        public int id, kind;
        public Vector3 pos;
        public bool live;
        public Transform tr;
        public float t0;
    }
}
