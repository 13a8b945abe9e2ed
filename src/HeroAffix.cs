/*
 * Gives some ordinary monsters one of four affixes that change how they fight. Pick hashes the id
 * and definition into 0 for none or an affix number, and Init stores it, prefixes the display name
 * and builds a spinning crown on the head. Update refreshes cosmetic pulses on a timer and shows
 * them only near the main camera; the ability logic runs only when the fighter is not a remote
 * mob. Enrage is a one-time passive triggered by health, while the other three are cast on a
 * cooldown held in t.
 */
using UnityEngine;

namespace SelvaNex
{
    // Campeões heroicos: parte dos monstros comuns nasce com um afixo que lhes muda o jeito de
    // lutar — curar os outros, gritar um brado que empodera o grupo, manter um escudo rúnico em
    // si ou ficar furioso perto da morte. A escolha do afixo é determinística pelo id; a mecânica
    // roda só onde o monstro não é remoto, e o anel/coroa aparecem só perto da câmera.
    public class HeroAffix : MonoBehaviour
    {
        /// <summary>
        /// Affix numbers index Names and Cols. 0 is the no-affix slot that Pick returns and Init
        /// never stores.
        /// </summary>
        public const int Healer = 1;    // cura o aliado mais ferido (ou a si mesmo)
        public const int WarCry = 2;    // brado: empodera o próprio bando
        public const int Shield = 3;    // mantém um escudo rúnico em si atualizado
        public const int Enrage = 4;    // a partir de 35% de vida fica furioso

        public static readonly string[] Names = { "", "Curandeiro", "Brado de Guerra", "Escudo Rúnico", "Furioso" };
        public static readonly Color[] Cols = { Color.white,
            new Color(0.45f, 1f, 0.55f), new Color(1f, 0.45f, 0.2f), new Color(0.55f, 0.85f, 1f), new Color(1f, 0.2f, 0.25f) };

        private Fighter f;
        private int kind;
        /// <summary>
        /// Countdown to the next cast of an active affix. Enrage never uses it.
        /// </summary>
        private float t;
        private float fxT;
        /// <summary>
        /// Time left on the healer's beam and the fighter it links to.
        /// </summary>
        private float beamT;
        private Fighter beamTo;
        private bool raged;
        private Transform crown;

        // Chance ~40% (determinística pelo id), papel determinístico pelo id + definição.
        public static int Pick(uint id, int defId)
        {
            // Unchecked lets the multiplications wrap around instead of throwing. The shifts and
            // multiplies then mix the bits so nearby ids give unrelated results.
            unchecked
            {
                uint h = (id * 2654435761u) ^ (uint)(defId * 40503 + 17);
                h ^= h >> 13; h *= 1540483477u; h ^= h >> 15;
                // Values of h whose last two decimal digits are 40 or more give no affix, so 40 of
                // each 100 residues get one. The remaining digits then choose affix 1 to 4.
                if (h % 100u >= 40u) return 0;
                return 1 + (int)((h / 100u) % 4u);
            }
        }

        public void Init(Fighter fighter, int k)
        {
            f = fighter;
            kind = Mathf.Clamp(k, Healer, Enrage);
            // The first cast comes 1.5 to 3.5s after spawn, which spreads out monsters spawned
            // together.
            t = 1.5f + Random.value * 2f;
            MonsterDef d = f.monsterDef;
            // The affix name is prefixed to the existing display name, falling back to the
            // definition's name when there is none.
            f.displayName = Names[kind] + " · " + (f.displayName ?? (d != null ? d.name : ""));
            BuildCrown();
        }

        private void BuildCrown()
        {
            if (f.model == null || f.model.head == null) return;
            Color c = Cols[kind];
            crown = VoxelFactory.Pivot(f.model.head, new Vector3(0f, 0.95f, 0f), "HeroAffix");
            for (int i = 0; i < 5; i++) // pontas do "elmo afixo"
            {
                // Five spikes sit 72 degrees apart on a 0.36 radius. The odd ones are raised,
                // taller and paler, and each is tilted 12 degrees.
                float ang = i / 5f * Mathf.PI * 2f;
                Transform p = VoxelFactory.Cube(crown,
                    new Vector3(Mathf.Cos(ang) * 0.36f, (i % 2) * 0.06f, Mathf.Sin(ang) * 0.36f),
                    new Vector3(0.09f, 0.22f + (i % 2) * 0.08f, 0.09f), Color.Lerp(c, Color.white, (i % 2 == 0) ? 0.1f : 0.35f),
                    true, false, false, "v").transform;
                p.localRotation = Quaternion.Euler(0f, ang * Mathf.Rad2Deg, 12f);
            }
            Transform gem = VoxelFactory.Cube(crown, new Vector3(0f, 0.12f, 0f), new Vector3(0.14f, 0.14f, 0.14f),
                Color.Lerp(c, Color.white, 0.5f), true, false, false, "v").transform;
            gem.localRotation = Quaternion.Euler(45f, 0f, 45f);
            Spinner s = crown.gameObject.AddComponent<Spinner>();
            s.speed = new Vector3(0f, 70f, 0f); s.bobAmount = 0.05f; s.bobSpeed = 1.6f;
        }

        void Update()
        {
            // A missing fighter removes only this component. A dead one hides the crown and stops
            // updating without removing it.
            if (f == null) { Destroy(this); return; }
            if (!f.IsAlive) { if (crown != null) crown.gameObject.SetActive(false); enabled = false; return; }
            float dt = Time.deltaTime;
            Color c = Cols[kind];
            Vector3 pos = f.transform.position;

            fxT -= dt;
            if (fxT <= 0f)
            {
                // Effects pulse every 0.7s, or every 0.35s once an Enrage affix has triggered.
                fxT = (kind == Enrage && raged) ? 0.35f : 0.7f;
                Camera cam = Camera.main; // coroa e anel só perto da câmera
                // Comparing squared distance with 60 squared avoids a square root. The crown is
                // toggled only when its state changes.
                bool near = cam != null && (cam.transform.position - pos).sqrMagnitude < 60f * 60f;
                if (crown != null && crown.gameObject.activeSelf != near) crown.gameObject.SetActive(near);
                if (near)
                {
                    // Cosmetic pulses are emitted inside a NetSync.Local scope, whereas the
                    // mechanic's effects below go through SupportFx.Recorded.
                    using (NetSync.Scope sc = NetSync.Local())
                    {
                        Fx.MobRing(pos + Vector3.up * 0.1f, Mathf.Max(0.8f, f.bodyRadius * 1.6f), c, 18, 1.2f, 0.08f, 0.12f, 0.5f);
                        if (kind == Enrage && raged) Fx.MobBurst(pos + Vector3.up * 1.2f, c, 3, 2f, 0.1f, 0.5f, -3f, 0.6f);
                        if (kind == Shield && f.Shielded) Fx.MobRing(pos + Vector3.up * 1.1f, f.bodyRadius * 2.2f + 0.6f, c, 22, 0.4f, 0.1f, 0.14f, 0.4f);
                    }
                }
            }
            if (f.remoteMob) return; // mecânica no host

            if (beamT > 0f) // raio do curandeiro pelo tempo do efeito
            {
                beamT -= dt;
                // Mathf.Repeat(beamT, 0.15) drops below dt about once per 0.15s as beamT falls, so
                // a 0.75s beam fires about five bolts. Bolts stop if the target dies.
                if (beamTo != null && beamTo.IsAlive && Mathf.Repeat(beamT, 0.15f) < dt)
                {
                    Vector3 from = pos + Vector3.up * (1.2f * f.transform.localScale.y);
                    Vector3 to = beamTo.transform.position + Vector3.up;
                    SupportFx.Recorded(() => Fx.Lightning(from, to, c, 0.16f, 10, 0.2f));
                }
            }

            if (kind == Enrage)
            {
                if (!raged && f.HpFrac < 0.35f)
                {
                    raged = true;
                    // The multipliers scale whatever values the fighter already has, and raged
                    // stops them from being applied twice.
                    f.damageMult *= 1.4f; f.moveMult *= 1.25f; f.cooldownMult *= 0.8f;
                    SupportFx.Recorded(() =>
                    {
                        Fx.Burst(pos + Vector3.up * 1.5f, c, 30, 8f, 0.16f, 0.7f, 14f, 0.6f);
                        Fx.MobRing(pos, 0.6f, c, 40, 10f, 0.2f, 0.3f, 0.6f);
                        Fx.Text("FÚRIA!", pos + Vector3.up * (2.6f * f.transform.localScale.y + 1f), c, 1.3f, 1.2f);
                    });
                    Sfx.Play(Snd.UltBoom, 0.5f, 1.2f);
                }
                // Enrage returns here every frame, so its fighter never reaches the cooldown and
                // casts below.
                return;
            }

            t -= dt;
            if (t > 0f) return;
            WorldMode wm = WorldMode.I;
            // With no WorldMode, t stays at or below zero and the cast is tried again next frame.
            if (wm == null) return;

            switch (kind)
            {
                case Healer:
                    {
                        t = 4.5f;
                        // Starting least at 0.85 means only allies under 85% health qualify. Given
                        // allies at 0.5 and at 0.7, the scan ends on the one at 0.5.
                        Fighter target = null; float least = 0.85f;
                        foreach (Fighter m in wm.fighters)
                            if (m != null && m != f && m.IsAlive && m.isMonster && !m.remoteMob && !m.isBoss
                                && m.monsterDef != null && !m.monsterDef.boss && !m.monsterDef.dungeonBoss && !m.monsterDef.giant
                                && m.monsterDef.colossus < 0 && !IsGuardian(m.monsterDef.id)
                                && (m.transform.position - pos).sqrMagnitude <= 16f * 16f && m.HpFrac < least)
                            { least = m.HpFrac; target = m; }
                        // The healer heals itself only when no ally qualified and it is below 60%.
                        // With nothing to heal, it retries in 1.2s instead of 4.5s.
                        if (target == null && f.HpFrac < 0.6f) target = f;
                        if (target == null) { t = 1.2f; break; }
                        // Heals 15% of the target's max health and starts the 0.75s beam that the
                        // block above draws.
                        target.Heal(target.maxHp * 0.15f, true);
                        beamTo = target; beamT = 0.75f;
                        f.Pose(new Vector3(-150f, 20f, 0f), new Vector3(-60f, -20f, 0f), new Vector3(-8f, 0f, 0f), 14f); // ergue o cajado
                        Vector3 tp = target.transform.position;
                        SupportFx.Recorded(() =>
                        {
                            Fx.MobRing(tp + Vector3.up * 0.15f, 1.4f, c, 26, 3f, 0.1f, 0.2f, 0.7f);
                            Fx.MobBurst(tp + Vector3.up * 1.2f, c, 10, 3f, 0.12f, 0.8f, -4f, 0.8f);
                        });
                        Sfx.Play(Snd.Heal, 0.45f, 1.1f);
                        break;
                    }
                case WarCry:
                    {
                        t = 8f;
                        if (Combat.NearestEnemy(f, 18f) == null) { t = 1.5f; break; }
                        f.Pose(new Vector3(-170f, 30f, 0f), new Vector3(-170f, -30f, 0f), new Vector3(-25f, 0f, 0f), 14f);
                        // Every live local monster within 14 units gets 7s of damage, move and
                        // attack speed buffs. This includes the caster, and unlike the healer's
                        // scan there is no boss filter.
                        foreach (Fighter m in wm.fighters)
                        {
                            if (m == null || !m.IsAlive || !m.isMonster || m.remoteMob) continue;
                            if ((m.transform.position - pos).sqrMagnitude > 14f * 14f) continue;
                            m.Buff(Fighter.BuffStat.Damage, 0.3f, 7f, "Brado de Guerra", c);
                            m.Buff(Fighter.BuffStat.Move, 0.25f, 7f, "Brado de Guerra", c);
                            m.Buff(Fighter.BuffStat.AtkSpd, 0.3f, 7f, "Brado de Guerra", c);
                        }
                        float top = 2.6f * f.transform.localScale.y * (f.monsterDef != null ? f.monsterDef.scale : 1f);
                        SupportFx.Recorded(() =>
                        {
                            for (int i = 0; i < 3; i++)
                                Fx.MobRing(pos + Vector3.up * 0.2f, 0.5f + i, i == 1 ? Color.white : c, 44, 12f + i * 3f, 0.2f + i * 0.3f, 0.3f, 0.6f);
                            Fx.Text("BRADO DE GUERRA!", pos + Vector3.up * (top + 1f), c, 1.2f, 1.2f);
                        });
                        Sfx.Play(Snd.Gong, 0.45f, 1.3f);
                        break;
                    }
                case Shield:
                    {
                        t = 10f;
                        if (Combat.NearestEnemy(f, 16f) == null) { t = 1.5f; break; }
                        // The shield is set, not added, to 25% of max health for 6s. Recast comes
                        // every 10s, so at best there is a gap of about 4s.
                        f.shieldHp = f.maxHp * 0.25f; f.shieldUntil = Time.time + 6f;
                        SupportFx.Recorded(() =>
                        {
                            Fx.MobRing(pos + Vector3.up * 1.1f, 0.4f, c, 36, 6f, 0.2f, 0.24f, 0.5f);
                            Fx.Text("ESCUDO RÚNICO", pos + Vector3.up * (2.8f * f.transform.localScale.y + 0.6f), c, 1.1f, 1.1f);
                        });
                        Sfx.Play(Snd.Rune, 0.5f, 1.2f);
                        break;
                    }
            }
        }

        private static bool IsGuardian(int id)
        {
            // The FrostanBossId, IcenusBossId and IceWolfBossId checks apply only when
            // FrostanBossId is positive.
            return id == MonsterDefs.BoneWardenId || id == MonsterDefs.AbominationBossId || id == MonsterDefs.WailQueenId
                || (MonsterDefs.FrostanBossId > 0 && (id == MonsterDefs.FrostanBossId || id == MonsterDefs.IcenusBossId || id == MonsterDefs.IceWolfBossId));
        }

        void OnDestroy()
        {
            // The crown hangs off the model head rather than this object, so it is destroyed
            // explicitly along with the component.
            if (crown != null) Destroy(crown.gameObject);
        }
    }
}
