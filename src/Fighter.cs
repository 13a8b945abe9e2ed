/*
 * Fighter is one Unity component that handles health, incoming damage, timed buffs, crowd control,
 * movement physics and procedural animation for players, monsters and networked puppets. Init or
 * InitMonster must run first: until it builds the weapon and model and sets the controller, Update
 * returns without doing anything. Each frame Update counts down timers, damage over time and
 * buffs, then asks the brain for a command, buffers actions and resolves jumps. It then computes a
 * velocity, applies the vertical mode, moves the CharacterController and calls Animate. Damage
 * enters through TakeHit, TakeTrueDamage or a wall slam; TakeHitCore either sends it over the
 * network (remote mob or remote player) or applies multipliers, shield, HP, knockback, crowd
 * control, ult gain and runes itself, and any of these paths can end in Die. Puppets skip all of
 * this and follow the snapshots that ApplyNet stores, through PuppetUpdate.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using System.Collections.Generic;

namespace SelvaNex
{
    /// <summary>Vida + buffs + controle CC (stun/knockback/slow/queimadura) + animação procedural.</summary>
    [RequireComponent(typeof(CharacterController))]
    public partial class Fighter : MonoBehaviour
    {
        /// <summary>
        /// Each stat except Haste has its own value and timer field pair, read by the matching *Out
        /// property. Haste is the default branch in every switch below, so a new stat added here
        /// must also get explicit cases in Buff, BuffTime, BuffValue, TickBuffs and the text
        /// helpers, or it will silently act as Haste.
        /// </summary>
        public enum BuffStat { Damage, Defense, Move, Lifesteal, Haste, Crit, Skill, Cdr, Luck, Exp, AtkSpd }

        /// <summary>
        /// These counters are shared by all fighters. TakeHitCore resets them when Time.frameCount
        /// changes. Within one frame, only the first 2 hits (war) or 3 hits get full sparks, hits
        /// up to the 8th get a small spark, only 2 crit impacts play, and only the first 4 hits
        /// play a sound.
        /// </summary>
        static int hitFxCount, critFxCount;
        static int hitFxFrame = -1;
        /// <summary>
        /// Cached shader property IDs. Animate sets both on a MaterialPropertyBlock so the warning
        /// tint covers materials that use either colour property.
        /// </summary>
        static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        static readonly int ColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// Scales only the bonus part of healPower inside HealOut. Example: healPower 1.6 with
        /// scale 0.5 gives 1 + 0.6 × 0.5 = 1.3.
        /// </summary>
        public static float PvpHealScale = 1f;
        /// <summary>
        /// Above 1, ApplyRunes adds extra proc visuals for non-monster attackers, and their sizes
        /// and counts are multiplied by this factor.
        /// </summary>
        public static float RuneFxScale = 1f;
        /// <summary>
        /// Static, so at most one freeze sound plays per 0.15 s across all fighters when many are
        /// frozen at once.
        /// </summary>
        static float lastFreezeSnd = -9f;
        /// <summary>
        /// Gates the optional movement sounds: jump, double jump, wall jump, landing, slide and
        /// footsteps.
        /// </summary>
        public static bool StepSounds = false;
        /// <summary>
        /// Invoked from Die after MatchManager is notified, with (victim, killer). The killer can
        /// be null when no credit is found.
        /// </summary>
        public static Action<Fighter, Fighter> Died;
        /// <summary>
        /// Invoked from TakeHitCore with (attacker, victim, damage). The damage is the value after
        /// multipliers and shield absorption.
        /// </summary>
        public static Action<Fighter, Fighter, float> HitDealt;

        // ---------- Identidade / rede ----------
        public string displayName;
        /// <summary>
        /// InitMonster overwrites this with 1 for every monster.
        /// </summary>
        public int team;
        public Color teamColor;
        public bool isHuman;
        public bool isLocal;
        public bool puppet, remotePlayer;
        public uint netId;
        public bool remoteMob;
        public uint mobId, mobOwner;
        public int humanIndex = -1;
        public long owner = -1L;

        // ---------- Status bonus ----------
        public float maxHp = 100f;
        public float actionMove = 1f;   // multiplicador de velocidade durante ações (atk/esquiva)
        /// <summary>
        /// Fraction of maxHp regained per second, but only after 4 s without damage and only while
        /// not cursed. Example: 0.01 with maxHp 200 gives 2 HP/s, or 4 HP/s while sitting.
        /// </summary>
        public float regenPerSec = 0f;
        /// <summary>
        /// Knockback in TakeHitCore is scaled by (1 − knockResist), so 0.25 keeps three quarters of
        /// each push. InitMonster copies it from the monster definition.
        /// </summary>
        public float knockResist = 0f;
        public float jumpMult = 1f;
        /// <summary>
        /// Base outgoing damage factor, used through DmgOut. InitMonster sets it to 1 + 0.11 per
        /// level above 1. ChainLightning reads it directly, without the buff part.
        /// </summary>
        public float damageMult = 1f;
        /// <summary>
        /// Base incoming damage factor, used through TakenOut after the attacker's multipliers.
        /// </summary>
        public float damageTakenMult = 1f;
        public float cooldownMult = 1f;
        public float moveMult = 1f;
        public float skillArea = 1f;      // escala de área/raio das habilidades
        /// <summary>
        /// Applied to damage when the CritOut roll succeeds, in both local and networked hit paths.
        /// </summary>
        public float critMult = 1.75f;
        public float basicPower = 1f;     // multiplicador no dano do ataque básico
        public float skillPower = 1f;     // multiplicador no dano das habilidades
        public float ultPower = 1f;       // multiplicador da explosão do Especial
        public float healPower = 1f;      // eficiência de cura deste personagem
        /// <summary>
        /// Probability compared against UnityEngine.Random.value. CritOut adds an active crit buff
        /// on top of it.
        /// </summary>
        public float critChance;
        /// <summary>
        /// Fraction of final damage (after the target's shield) returned to the attacker as HP.
        /// Cursed or dead attackers get nothing.
        /// </summary>
        public float lifesteal;
        /// <summary>
        /// Extra damage factor against targets below 30% HP. Example: 0.5 turns a 40 hit into 60.
        /// </summary>
        public float executeBonus;
        /// <summary>
        /// Chance per non-ultimate hit to call ChainLightning from the victim.
        /// </summary>
        public float chainChance;
        /// <summary>
        /// Flat addition inside AtkSpeedOut before clamping.
        /// </summary>
        public float atkSpeed;
        public float luckBase;
        // Buffs ativos (com nome e temporizador) — mostrados na HUD
        public readonly List<ActiveBuff> activeBuffs = new List<ActiveBuff>();
        /// <summary>
        /// One HUD entry. ShowEffect merges entries by name, and TickBuffs removes them once until
        /// has passed. The entries only display; the stat fields below are what change combat
        /// numbers.
        /// </summary>
        public class ActiveBuff {
            public string name, desc; public Color color; public float until, total; public bool debuff;
            /// <summary>
            /// Remaining seconds, floored at zero, for HUD bars.
            /// </summary>
            public float Left => Mathf.Max(0f, until - Time.time);
        }
        // Buffs temporários: valor + tempo restante
        public float bDmg, bTaken, bMove, bSteal, bHaste;
        /// <summary>
        /// Remaining seconds for the value fields on the line above. TickBuffs decrements them
        /// every frame without a floor, so they run negative. Every reader therefore tests "&gt; 0"
        /// instead of testing for zero.
        /// </summary>
        public float bDmgT, bTakenT, bMoveT, bStealT, bHasteT;
        /// <summary>
        /// Values for crit, skill, cooldown, luck and experience buffs. Each counts only while its
        /// matching timer on the next line is positive.
        /// </summary>
        public float bCrit, bSkill, bCdr, bLuck, bExp;
        public float bCritT, bSkillT, bCdrT, bLuckT, bExpT;
        /// <summary>
        /// Attack-speed buff value and timer. The value is added inside AtkSpeedOut while the timer
        /// is positive.
        /// </summary>
        public float bAtk, bAtkT;
        // Medo / maldição
        public float fearT;
        /// <summary>
        /// Absolute time at which the curse ends. While Time.time is below it, Heal, regeneration,
        /// lifesteal and the Holy and Shadow rune heals give nothing.
        /// </summary>
        public float curseUntil;
        /// <summary>
        /// Point the feared fighter runs away from. ApplyDread sets it and Update reads it each
        /// frame while fearT is positive.
        /// </summary>
        Vector3 fearFrom;
        /// <summary>
        /// Earliest time the "Amaldiçoado" text may show again, so repeated heals on a cursed
        /// fighter show it once per 1.2 s.
        /// </summary>
        float curseMsgT;
        /// <summary>
        /// auraTick spaces aura particles 0.13 s apart. auraPhase keeps growing with time and
        /// drives the orbit angles.
        /// </summary>
        float auraTick, auraPhase;
        /// <summary>
        /// lastBadgeT and badgeStack fan out buff badges that arrive within 0.25 s of each other,
        /// so they do not overlap.
        /// </summary>
        float lastBadgeT;
        int badgeStack;
        /// <summary>
        /// Multiplies every AddUlt gain. InitMonster sets it to 0.6 for bosses and 0 for other
        /// monsters, so ordinary monsters never charge an ult.
        /// </summary>
        public float ultGainMult = 1f;
        /// <summary>
        /// Scales both the plain dodge cooldown (DodgeCdTotal) and the per-charge refill time.
        /// </summary>
        public float dodgeCdMult = 1f;
        public float hitHalfLen;
        public float hitTall;
        public int group;
        /// <summary>
        /// Either flag sends Update down a reduced path: timers, regeneration and a still
        /// animation, with no movement.
        /// </summary>
        public bool sitting, frozen;
        // Montaria: personagem anda num animal
        public bool mounted;
        /// <summary>
        /// Added to model.hipsY in Animate when mounted and not swimming, so the rider sits on the
        /// mount and moves with it.
        /// </summary>
        public float mountSeat, mountBob;

        /// <summary>
        /// Passed to the weapon's model builders in Init, SwitchWeapon and RebuildModel.
        /// </summary>
        bool golden;
        /// <summary>
        /// Damage over time state. Each timer and dps pair keeps the longest and the strongest
        /// values it has received, and dotTick spaces ticks 0.5 s apart. Burn and poison share
        /// dotSrc, so the most recent applier gets credit for both.
        /// </summary>
        float burnT, burnDps, poisonT, poisonDps, dotTick;
        /// <summary>
        /// While positive, Update multiplies ground movement by 0.55.
        /// </summary>
        float slowT;
        Fighter dotSrc;

        /// <summary>
        /// Per-frame cap for the extra rune visuals: at most 6 per frame across all fighters.
        /// </summary>
        static int runeFxFrame, runeFxCount;

        // Efeitos de elemento
        GameObject iceBlock;
        /// <summary>
        /// Seconds the ice block remains. Freeze overwrites it (it does not take the max), and
        /// TickEffects destroys the block when it reaches zero.
        /// </summary>
        float frozenT;
        /// <summary>
        /// Set by StepParticles when the last step landed on snow. Animate then skips its dust
        /// puffs so snow and dust do not both appear.
        /// </summary>
        bool stepSnow;

        // Natação (oceano)
        public bool swimming;
        /// <summary>
        /// Countdown between wake particles while crawl-swimming (every 0.06 s).
        /// </summary>
        float swimFx;
        public bool diving;            // mergulho: nada em qualquer direção
        public float diveInput;        // + mergulho / − subida (da entrada do jogador)
        public bool flying;            // voo
        public float hoverY;            // Supremo: paira — mantém a altura
        public float hoverUntil;
        public bool gliding;            // planar: leve queda
        public float liftUntil;        // elevação
        public float liftTop;
        Vector3 glideVel, wingVel;
        float wingUpPose;              // pose das asas seguindo a subida/descida
        public bool surfing;
        public float flyInput;
        float swimPhase;
        /// <summary>
        /// Update clamps the fighter to this depth below swimSurface, so they cannot sink further.
        /// </summary>
        const float SwimDepth = 1.15f;   // corpo inteiro submerso até aqui abaixo da superfície
        /// <summary>
        /// NegativeInfinity means there is no water. Every use compares against NegativeInfinity
        /// first, so the water and step code is skipped on dry maps.
        /// </summary>
        public float swimSurface = float.NegativeInfinity;
        /// <summary>
        /// Vertical target speed while a lift is active, whether gliding or not.
        /// </summary>
        public float liftSpeed = 26f;
        public float glideSpeed = 12f;
        public float glideSink = 2.4f;
        public float flySpeed = 15f;
        /// <summary>
        /// Extra rotation layered after the facing rotation in Animate. flyBaseRot keeps the
        /// untilted base so tilting does not feed back into the next frame's slerp.
        /// </summary>
        public Quaternion flyTilt = Quaternion.identity;
        Quaternion flyBaseRot = Quaternion.identity;

        // Monstros
        public bool isMonster;
        /// <summary>
        /// Bosses ignore Freeze's stun and ice. They also skip the distance-based animation
        /// throttling in Animate.
        /// </summary>
        public bool isBoss;
        public MonsterDef monsterDef;
        /// <summary>
        /// Set for frog monsters. It rewrites the command every frame through Steer, and Update
        /// does not play its own landing effect while it is set.
        /// </summary>
        public FrogHop hopper;
        /// <summary>
        /// 0 disables idle poses. Positive values select a pose in IdlePoses.
        /// </summary>
        public int idlePose;
        /// <summary>
        /// Seconds spent meeting the idle conditions. The idle pose only starts to fade in after 1
        /// s.
        /// </summary>
        float idleStill;
        float idlePoseW;
        /// <summary>
        /// Remembers whether the weapon sockets are currently scaled to zero, so their scale is
        /// only written when it changes.
        /// </summary>
        bool poseHidWeapon;
        /// <summary>
        /// Head rotation filled in by IdlePoses.Get and blended in at the end of Animate.
        /// </summary>
        Vector3 idleHead;

        /// <summary>
        /// lastHurtTime marks when this fighter took damage and lastHitTime when it dealt damage.
        /// Together with lastCombatPose they define "in combat" as any of the three within the last
        /// 5 s.
        /// </summary>
        public float lastHurtTime = -99f;
        public float lastHitTime = -99f;
        public float lastCombatPose = -99f;

        /// <summary>
        /// Combines base attack speed, half of haste and the attack-speed buff, clamped to 0.5–3.2.
        /// Example: atkSpeed 0.2, haste 0.4 and bAtk 0.3 give 1 + 0.2 + 0.2 + 0.3 = 1.7.
        /// </summary>
        public float AtkSpeedOut => Mathf.Clamp(1f + atkSpeed + HasteOut * 0.5f + (bAtkT > 0f ? bAtk : 0f), 0.5f, 3.2f);
        public float CritOut => critChance + (bCritT > 0f ? bCrit : 0f);
        /// <summary>
        /// Multiplies skillPower by (1 + bSkill) while the skill buff is active.
        /// </summary>
        public float SkillOut => (bSkillT > 0f ? 1f + bSkill : 1f) * skillPower;
        /// <summary>
        /// Caps the bonus from healPower at +100% before scaling it by PvpHealScale, and floors the
        /// result at 0.3. Examples: healPower 2.5 with scale 0.5 gives 1.5. healPower 0.2 gives
        /// 0.2, which is raised to 0.3.
        /// </summary>
        public float HealOut => Mathf.Max(0.3f, 1f + Mathf.Min(1f, healPower - 1f) * PvpHealScale);
        /// <summary>
        /// A multiplier on cooldown time, not a reduction amount. bCdr 0.3 gives 0.7, and bCdr of 1
        /// or more gives 0.
        /// </summary>
        public float CdrOut => bCdrT > 0f ? Mathf.Clamp01(1f - bCdr) : 1f;
        public float LuckOut => luckBase + (bLuckT > 0f ? bLuck : 0f);
        public float ExpOut => bExpT > 0f ? 1f + bExp : 1f;
        /// <summary>
        /// The buff part is floored at 0.2, so a −0.9 weakness still leaves 20% of damageMult.
        /// </summary>
        public float DmgOut => damageMult * (bDmgT > 0f ? Mathf.Max(0.2f, 1f + bDmg) : 1f);
        /// <summary>
        /// A positive Defense buff lowers incoming damage. bTaken 0.3 gives 0.7 × damageTakenMult,
        /// and a negative value raises it.
        /// </summary>
        public float TakenOut => damageTakenMult * (bTakenT > 0f ? Mathf.Max(0.2f, 1f - bTaken) : 1f);
        /// <summary>
        /// The buff part is floored at 0.3, so a heavy slow buff cannot stop movement entirely.
        /// </summary>
        public float MoveOut => moveMult * (bMoveT > 0f ? Mathf.Max(0.3f, 1f + bMove) : 1f);
        public float StealOut => lifesteal + (bStealT > 0f ? bSteal : 0f);
        /// <summary>
        /// Negative haste counts as 0. HasteOut speeds up weapon ticking in Update and adds half
        /// its value to attack speed.
        /// </summary>
        public float HasteOut => bHasteT > 0f ? Mathf.Max(0f, bHaste) : 0f;

        /// <summary>
        /// HUD name for a stat. Positive and negative values get different names for Damage,
        /// Defense, Move and AtkSpd. Haste falls through to the default label.
        /// </summary>
        static string StatName(BuffStat s, float v)
        {
            bool neg = v < 0f;
            switch (s)
            {
                case BuffStat.Damage: return neg ? "Fraqueza" : "Força";
                case BuffStat.Defense: return neg ? "Vulnerável" : "Proteção";
                case BuffStat.Move: return neg ? "Lentidão" : "Velocidade";
                case BuffStat.Lifesteal: return "Roubo de Vida";
                case BuffStat.Crit: return "Crítico";
                case BuffStat.Skill: return "Poder Arcano";
                case BuffStat.Cdr: return "Recarga Rápida";
                case BuffStat.Luck: return "Sorte";
                case BuffStat.Exp: return "Sabedoria";
                case BuffStat.AtkSpd: return neg ? "Lerdeza" : "Frenesi";
                default: return "Pressa";
            }
        }

        /// <summary>
        /// HUD description text. p is the rounded absolute percentage, so −0.25 shows 25. For
        /// Defense the sign is flipped, because a positive value means less damage taken.
        /// </summary>
        static string StatDesc(BuffStat s, float v)
        {
            int p = Mathf.RoundToInt(Mathf.Abs(v) * 100f);
            bool neg = v < 0f;
            switch (s)
            {
                case BuffStat.Damage: return (neg ? "-" : "+") + p + "% de dano causado";
                case BuffStat.Defense: return (neg ? "+" : "-") + p + "% de dano recebido";
                case BuffStat.Move: return (neg ? "-" : "+") + p + "% de velocidade de movimento";
                case BuffStat.Lifesteal: return "Recupera " + p + "% do dano causado como vida";
                case BuffStat.Crit: return "+" + p + "% de chance de crítico";
                case BuffStat.Skill: return "+" + p + "% de dano das habilidades";
                case BuffStat.Cdr: return "-" + p + "% no tempo de recarga";
                case BuffStat.Luck: return "+" + p + "% de chance de drop";
                case BuffStat.Exp: return "+" + p + "% de experiência";
                case BuffStat.AtkSpd: return (neg ? "-" : "+") + p + "% de velocidade de ataque";
                default: return "Recargas " + p + "% mais rápidas";
            }
        }

        /// <summary>Mostra (ou prolonga) um efeito na HUD.</summary>
        public void ShowEffect(string name, string desc, Color color, float seconds, bool debuff = false)
        {
            // Merges by name. A matching entry gets the later end time, the longer total and the
            // new text line, while keeping its first colour and debuff flag. Only an unmatched
            // name adds a new entry.
            foreach (var b in activeBuffs)
            {
                if (b.name != name) continue;
                b.until = Mathf.Max(b.until, Time.time + seconds);
                b.total = Mathf.Max(b.total, seconds);
                // The Contains check stops the same description from being appended again each
                // time a buff is refreshed.
                if (!string.IsNullOrEmpty(desc) && !b.desc.Contains(desc)) b.desc = b.desc + "\n" + desc;
                return;
            }
            // A null desc is stored as an empty string, so the Contains call in a later merge
            // always has a string.
            activeBuffs.Add(new ActiveBuff { name = name, desc = desc ?? "", color = color, until = Time.time + seconds, total = seconds, debuff = debuff });
        }

        /// <summary>
        /// Stacking rule for every stat: the timer takes the larger of the remaining and the new
        /// duration. The value is replaced only when nothing is active or the new value is at least
        /// as strong. Example: Damage 0.3 with 4 s left, then Buff(Damage, 0.1, 6), keeps 0.3 and
        /// extends it to 6 s.
        /// </summary>
        public void Buff(BuffStat s, float v, float seconds, string name = null, Color? color = null)
        {
            bool neg = v < 0f;
            // Computed before the switch changes anything. Reapplying the same value while it is
            // still active counts as a refresh, so no badge pops; a new or different value does
            // pop one.
            bool refresh = BuffTime(s) > 0.05f && Mathf.Abs(BuffValue(s) - v) < 0.001f;
            // Without an explicit name or colour, the HUD entry uses StatName and red for negative
            // values, or light cyan for positive ones.
            ShowEffect(name ?? StatName(s, v), StatDesc(s, v),
                       color ?? (neg ? new Color(1f, 0.4f, 0.4f) : new Color(0.55f, 0.9f, 1f)), seconds, neg);
            if (!refresh) BuffPop(s, v);
            switch (s)
            {
                case BuffStat.Damage:
                    // Damage, Defense, Move and AtkSpd compare absolute values, so a strong debuff
                    // can replace a weak buff. The other stats compare signed values, so only a
                    // larger value replaces the current one.
                    if (bDmgT <= 0f || Mathf.Abs(v) >= Mathf.Abs(bDmg)) bDmg = v;
                    bDmgT = Mathf.Max(bDmgT, seconds); break;
                case BuffStat.Defense:
                    if (bTakenT <= 0f || Mathf.Abs(v) >= Mathf.Abs(bTaken)) bTaken = v;
                    bTakenT = Mathf.Max(bTakenT, seconds); break;
                case BuffStat.Move:
                    if (bMoveT <= 0f || Mathf.Abs(v) >= Mathf.Abs(bMove)) bMove = v;
                    bMoveT = Mathf.Max(bMoveT, seconds); break;
                case BuffStat.Lifesteal:
                    if (bStealT <= 0f || v >= bSteal) bSteal = v;
                    bStealT = Mathf.Max(bStealT, seconds); break;
                case BuffStat.Crit:
                    if (bCritT <= 0f || v >= bCrit) bCrit = v;
                    bCritT = Mathf.Max(bCritT, seconds); break;
                case BuffStat.Skill:
                    if (bSkillT <= 0f || v >= bSkill) bSkill = v;
                    bSkillT = Mathf.Max(bSkillT, seconds); break;
                case BuffStat.Cdr:
                    if (bCdrT <= 0f || v >= bCdr) bCdr = v;
                    bCdrT = Mathf.Max(bCdrT, seconds); break;
                case BuffStat.Luck:
                    if (bLuckT <= 0f || v >= bLuck) bLuck = v;
                    bLuckT = Mathf.Max(bLuckT, seconds); break;
                case BuffStat.Exp:
                    if (bExpT <= 0f || v >= bExp) bExp = v;
                    bExpT = Mathf.Max(bExpT, seconds); break;
                case BuffStat.AtkSpd:
                    if (bAtkT <= 0f || Mathf.Abs(v) >= Mathf.Abs(bAtk)) bAtk = v;
                    bAtkT = Mathf.Max(bAtkT, seconds); break;
                default:
                    if (bHasteT <= 0f || v >= bHaste) bHaste = v;
                    bHasteT = Mathf.Max(bHasteT, seconds); break;
            }
        }

        /// <summary>
        /// The switch must stay in line with Buff, BuffValue and TickBuffs. Buff uses this to
        /// decide whether a call is a refresh.
        /// </summary>
        float BuffTime(BuffStat s)
        {
            switch (s)
            {
                case BuffStat.Damage: return bDmgT;
                case BuffStat.Defense: return bTakenT;
                case BuffStat.Move: return bMoveT;
                case BuffStat.Lifesteal: return bStealT;
                case BuffStat.Crit: return bCritT;
                case BuffStat.Skill: return bSkillT;
                case BuffStat.Cdr: return bCdrT;
                case BuffStat.Luck: return bLuckT;
                case BuffStat.Exp: return bExpT;
                case BuffStat.AtkSpd: return bAtkT;
                default: return bHasteT;
            }
        }

        /// <summary>
        /// Current stored value per stat. It is meaningful only while BuffTime for the same stat is
        /// positive.
        /// </summary>
        float BuffValue(BuffStat s)
        {
            switch (s)
            {
                case BuffStat.Damage: return bDmg;
                case BuffStat.Defense: return bTaken;
                case BuffStat.Move: return bMove;
                case BuffStat.Lifesteal: return bSteal;
                case BuffStat.Crit: return bCrit;
                case BuffStat.Skill: return bSkill;
                case BuffStat.Cdr: return bCdr;
                case BuffStat.Luck: return bLuck;
                case BuffStat.Exp: return bExp;
                case BuffStat.AtkSpd: return bAtk;
                default: return bHaste;
            }
        }

        /// <summary>
        /// True while the current time is before curseUntil.
        /// </summary>
        public bool Cursed => Time.time < curseUntil;

        /// <summary>
        /// Monsters ignore both fear and curse. Fear is blocked by crowd-control immunity (ccImm);
        /// the curse is not.
        /// </summary>
        void ApplyDread(HitInfo h, bool ccImm)
        {
            if (isMonster) return;
            if (h.fear > 0f && !ccImm)
            {
                // Only fear that starts from zero shows the text, so stacking fear on a feared
                // target only extends the longer duration.
                bool fresh = fearT <= 0f;
                fearT = Mathf.Max(fearT, h.fear);
                // Without an attacker, the source point sits one facing step behind the fighter,
                // so Update's flee direction becomes straight ahead.
                fearFrom = h.attacker != null ? h.attacker.transform.position : transform.position - facing;
                // Fear cancels the weapon's current action, as a stun does.
                weapon?.Interrupt();
                if (fresh) Fx.Text("MEDO!", transform.position + Vector3.up * 2.9f, new Color(0.8f, 0.55f, 1f), 1.2f, 1.1f);
            }
            if (h.curse > 0f)
            {
                bool fresh = !Cursed;
                // The curse end time only moves later, never earlier.
                curseUntil = Mathf.Max(curseUntil, Time.time + h.curse);
                if (fresh) Fx.Text("MALDIÇÃO: SEM CURA", transform.position + Vector3.up * 3.2f, new Color(0.75f, 0.3f, 1f), 1.1f, 1.4f);
            }
        }

        /// <summary>
        /// Does nothing for dead fighters or non-positive amounts. The amount is used as given,
        /// with no HealOut scaling, and is clamped to maxHp.
        /// </summary>
        public void Heal(float amount, bool show = true)
        {
            if (!IsAlive || amount <= 0f) return;
            if (Cursed)
            {
                // The cursed message is throttled to once per 1.2 s, and only when show is set.
                if (show && Time.time > curseMsgT)
                {
                    curseMsgT = Time.time + 1.2f;
                    Fx.Text("Amaldiçoado", transform.position + Vector3.up * 2.2f, new Color(0.7f, 0.35f, 1f), 0.85f, 0.8f);
                }
                return;
            }
            float before = hp;
            hp = Mathf.Min(maxHp, hp + amount);
            // Text appears only for a real gain of at least 1 HP, and only when CrowdLod.ShowHeal
            // allows, so topping up a nearly full bar stays silent.
            if (show && hp - before >= 1f && CrowdLod.ShowHeal(this))
                Fx.Text("+" + Mathf.RoundToInt(hp - before), transform.position + Vector3.up * 2.2f, new Color(0.45f, 1f, 0.55f), 0.95f, 0.9f);
        }

        /// <summary>
        /// Called only from the active Update path, so buff timers pause while sitting, frozen or
        /// acting as a puppet.
        /// </summary>
        void TickBuffs(float dt)
        {
            bDmgT -= dt; bTakenT -= dt; bMoveT -= dt; bStealT -= dt; bHasteT -= dt;
            bCritT -= dt; bSkillT -= dt; bCdrT -= dt; bLuckT -= dt; bExpT -= dt;
            bAtkT -= dt;
            // Removal uses the HUD end time, independent of the stat timers decremented above.
            if (activeBuffs.Count > 0) activeBuffs.RemoveAll(b => b.until <= Time.time);
            BuffAura(dt);
        }

        /// <summary>
        /// Every negative value shares one purple colour. Positive values get a colour per stat,
        /// which aura particles and badges both use.
        /// </summary>
        public static Color StatColor(BuffStat s, bool neg)
        {
            // Negative values return here before the switch, so a debuff's colour never depends on
            // the stat.
            if (neg) return new Color(0.78f, 0.42f, 1f);
            switch (s)
            {
                case BuffStat.Damage: return new Color(1f, 0.55f, 0.25f);
                case BuffStat.Defense: return new Color(0.45f, 0.75f, 1f);
                case BuffStat.Move: return new Color(0.45f, 1f, 0.6f);
                case BuffStat.Lifesteal: return new Color(1f, 0.3f, 0.4f);
                case BuffStat.Crit: return new Color(1f, 0.35f, 0.25f);
                case BuffStat.Skill: return new Color(0.75f, 0.45f, 1f);
                case BuffStat.Cdr: return new Color(0.4f, 0.9f, 1f);
                case BuffStat.Luck: return new Color(0.4f, 1f, 0.45f);
                case BuffStat.Exp: return new Color(0.78f, 0.62f, 1f);
                case BuffStat.AtkSpd: return new Color(1f, 0.8f, 0.3f);
                default: return new Color(1f, 0.9f, 0.35f);
            }
        }

        /// <summary>
        /// Compact text for a stat change. Defense uses the inverted sign just like StatDesc, and
        /// Haste falls to the default text.
        /// </summary>
        static string StatShort(BuffStat s, float v)
        {
            int p = Mathf.RoundToInt(Mathf.Abs(v) * 100f);
            string sign = v < 0f ? "-" : "+";
            switch (s)
            {
                case BuffStat.Damage: return sign + p + "% dano";
                case BuffStat.Defense: return (v < 0f ? "+" : "-") + p + "% dano sofrido";
                case BuffStat.Move: return sign + p + "% velocidade";
                case BuffStat.Lifesteal: return "+" + p + "% roubo de vida";
                case BuffStat.Crit: return "+" + p + "% crítico";
                case BuffStat.Skill: return "+" + p + "% dano de habilidade";
                case BuffStat.Cdr: return "-" + p + "% recarga";
                case BuffStat.Luck: return "+" + p + "% drop";
                case BuffStat.Exp: return "+" + p + "% XP";
                case BuffStat.AtkSpd: return sign + p + "% vel. ataque";
                default: return "+" + p + "% recarga";
            }
        }

        void BuffPop(BuffStat s, float v)
        {
            if (model == null) return;
            // Badge height follows the controller: 1.8 + 0.35 = 2.15 at scale 1. Without a
            // controller it is 2.2.
            float top = cc != null ? cc.height + 0.35f : 2.2f;
            // A quiet gap longer than 0.25 s restarts the fan-out from the centre.
            if (Time.time - lastBadgeT > 0.25f) badgeStack = 0;
            lastBadgeT = Time.time;
            var cam = Camera.main;
            // Offsets follow the camera's right axis, so stacked badges spread across the screen
            // rather than into depth.
            Vector3 right = cam != null ? cam.transform.right : Vector3.right;
            // Alternates sides with growing spacing of 0.42. Stack 0 → 0, 1 → −0.42, 2 → +0.42, 3
            // → −0.84, 4 → +0.84.
            float off = (badgeStack % 2 == 0 ? 1f : -1f) * Mathf.Ceil(badgeStack / 2f) * 0.42f;
            badgeStack++;
            using (NetSync.Local())
                Fx.Badge(StatGlyph(s), transform.position + Vector3.up * top + right * off, StatColor(s, v < 0f), v < 0f ? -1 : 1, false, 1.3f);
        }

        /// <summary>
        /// Icon key per stat. Move and Haste share one icon, and Cdr shares its icon with the
        /// default.
        /// </summary>
        public static string StatGlyph(BuffStat s)
        {
            switch (s)
            {
                case BuffStat.Damage: return "icon:swords";
                case BuffStat.Defense: return "icon:shield";
                case BuffStat.Move: return "icon:wings";
                case BuffStat.Lifesteal: return "icon:heart";
                case BuffStat.Haste: return "icon:wings";
                case BuffStat.Crit: return "icon:star";
                case BuffStat.Skill: return "icon:flame";
                case BuffStat.Cdr: return "icon:rune";
                case BuffStat.Luck: return "icon:coin";
                case BuffStat.Exp: return "icon:book";
                case BuffStat.AtkSpd: return "icon:blade";
                default: return "icon:rune";
            }
        }

        /// <summary>
        /// Runs only in world mode with a model. Remote fighters are skipped when hidden or farther
        /// than 18 m (324 = 18²) in war, or 35 m (1225 = 35²) otherwise.
        /// </summary>
        void BuffAura(float dt)
        {
            if (model == null || !WorldMode.Active) return;
            if (!isLocal && visLod != null && (!visLod.Visible || visLod.LastDist2 > (CrowdLod.War ? 324f : 1225f))) return;
            auraPhase += dt;
            auraTick -= dt;
            // One particle batch every 0.13 s, whatever the frame rate.
            if (auraTick > 0f) return;
            auraTick = 0.13f;
            Vector3 p = transform.position;
            // Scales offsets to body size relative to the 1.8 base height, with a floor of 0.8 for
            // small creatures.
            float sz = Mathf.Max(0.8f, cc != null ? cc.height / 1.8f : 1f);
            using (NetSync.Local())
            {
                // A positive Damage buff rises from the feet, while a negative one falls from head
                // height.
                if (bDmgT > 0f)
                {
                    Color c = StatColor(BuffStat.Damage, bDmg < 0f);
                    Vector2 r = UnityEngine.Random.insideUnitCircle * 0.5f * sz;
                    if (bDmg >= 0f) Fx.Mote(p + new Vector3(r.x, 0.15f, r.y), Vector3.up * 1.3f, Color.Lerp(c, Color.white, 0.4f), c, 0.045f, 0.6f, -0.3f);
                    else Fx.Mote(p + new Vector3(r.x, 2.1f * sz, r.y), Vector3.down * 0.9f, Color.white, c, 0.045f, 0.6f, 0f);
                }
                // Defense particles orbit at 3 rad/s. Buffs stay at mid-body; debuffs drift down
                // from higher up.
                if (bTakenT > 0f)
                {
                    Color c = StatColor(BuffStat.Defense, bTaken < 0f);
                    float ang = auraPhase * 3f;
                    Vector3 orbit = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.7f * sz;
                    if (bTaken >= 0f) Fx.Mote(p + orbit + Vector3.up * 1f * sz, Vector3.zero, Color.Lerp(c, Color.white, 0.5f), c, 0.05f, 0.45f, 0f);
                    else Fx.Mote(p + orbit * 0.6f + Vector3.up * 1.9f * sz, Vector3.down * 0.7f, Color.white, c, 0.045f, 0.6f, 0f);
                }
                // A positive Move buff leaves a trail behind the facing direction. A slow leaves
                // still particles near the ground.
                if (bMoveT > 0f)
                {
                    Color c = StatColor(BuffStat.Move, bMove < 0f);
                    Vector2 r = UnityEngine.Random.insideUnitCircle * 0.4f * sz;
                    if (bMove >= 0f) Fx.Mote(p + new Vector3(r.x, 0.08f, r.y), -facing * 0.8f + Vector3.up * 0.2f, Color.white, c, 0.04f, 0.45f, 0f);
                    else Fx.Mote(p + new Vector3(r.x, 0.1f, r.y), Vector3.zero, Color.white, c, 0.06f, 0.5f, 0f);
                }
                // A rising spiral. Mathf.Repeat loops the height over 0–1.6 (scaled by size) as
                // auraPhase grows.
                if (bHasteT > 0f)
                {
                    Color c = StatColor(BuffStat.Haste, false);
                    float ang = auraPhase * 6f;
                    Vector3 orbit = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.45f * sz;
                    Fx.Mote(p + orbit + Vector3.up * (0.3f + Mathf.Repeat(auraPhase * 1.5f, 1.6f)) * sz, Vector3.up * 0.4f, Color.white, c, 0.035f, 0.35f, 0f);
                }
                if (bStealT > 0f)
                {
                    Color c = StatColor(BuffStat.Lifesteal, false);
                    // A random point on a sphere of radius 0.9 × size. The next line forces it
                    // above chest height.
                    Vector3 o = UnityEngine.Random.onUnitSphere * 0.9f * sz;
                    o.y = Mathf.Abs(o.y) * 0.6f + 0.6f * sz;
                    // Velocity points from the sample toward a point at height sz above the feet,
                    // so lifesteal particles converge on the body.
                    Fx.Mote(p + o, (Vector3.up * 1f * sz - o) * 1.6f, Color.Lerp(c, Color.white, 0.3f), c, 0.04f, 0.45f, 0f);
                }
            }
        }

        /// <summary>
        /// True while slowT is positive.
        /// </summary>
        public bool Slowed => slowT > 0f;

        /// <summary>
        /// Each rune rolls on its own, so one hit can trigger several elements. runePow and
        /// runeChance are indexed in parallel with runeEls and must be at least as long. The loop
        /// stops once this fighter dies.
        /// </summary>
        void ApplyRunes(Fighter atk, float dmg, Vector3 dir)
        {
            for (int i = 0; i < atk.runeEls.Length; i++)
            {
                // A rune procs when the random roll is at or below its chance, so 0.25 procs on
                // about a quarter of hits.
                if (UnityEngine.Random.value > atk.runeChance[i]) continue;
                Element el = atk.runeEls[i];
                float pow = atk.runePow[i];
                Color col = Elements.Color(el);
                Vector3 at = transform.position + Vector3.up * 1.2f;
                // Extra visuals only for non-monster attackers and only above scale 1. The
                // per-frame counter caps them at 6 across all fighters.
                if (RuneFxScale > 1f && !atk.isMonster)
                {
                    // The counter restarts on the first rune proc of each new frame.
                    if (runeFxFrame != Time.frameCount) { runeFxFrame = Time.frameCount; runeFxCount = 0; }
                    if (++runeFxCount <= 6)
                    {
                        float f = RuneFxScale;
                        Fx.Ring(at, 0.15f, col, 12, 4.5f * f, 0f, 0.13f * f, 0.28f);
                        float grav = el == Element.Ice ? 4f : el == Element.Fire ? -3f : 0f;
                        Fx.Burst(at, Color.Lerp(col, Color.white, 0.35f), Mathf.RoundToInt(6f * f), 3.5f * f, 0.1f * f, 0.4f, grav);
                        if (el == Element.Thunder) Fx.Lightning(at + Vector3.up * 2.5f, at, col, 0.07f * f, 6, 0.14f);
                    }
                }
                switch (el)
                {
                    // The burn timer is reset to 3 s, while dps keeps the stronger value. Example:
                    // dmg 40 and pow 1 give 14 dps, which TickEffects deals as 7 every 0.5 s.
                    case Element.Fire:
                        burnT = 3f;
                        // Keeping the larger value means a weaker proc refreshes the duration
                        // without lowering an existing burn.
                        burnDps = Mathf.Max(burnDps, dmg * pow * 0.35f);
                        dotSrc = atk;
                        Fx.Burst(at, col, 4, 2.5f, 0.08f, 0.35f, -2f);
                        break;
                    // Ice resets the slow to 2.2 s and deals 30% of the hit as true damage right
                    // away.
                    case Element.Ice:
                        slowT = 2.2f;
                        TakeTrueDamage(dmg * pow * 0.3f, atk, col, true);
                        Fx.Burst(at, col, 4, 2f, 0.07f, 0.4f, 3f);
                        break;
                    // Thunder jumps to a nearby enemy and also deals 40% of the hit to this
                    // target.
                    case Element.Thunder:
                        ChainLightning(atk);
                        TakeTrueDamage(dmg * pow * 0.4f, atk, col, true);
                        break;
                    // Poison lasts 5 s at 20% of the hit per second, keeping the stronger dps.
                    case Element.Poison:
                        poisonT = 5f;
                        poisonDps = Mathf.Max(poisonDps, dmg * pow * 0.2f);
                        dotSrc = atk;
                        Fx.Burst(at, col, 3, 1.5f, 0.08f, 0.5f, -1f);
                        break;
                    case Element.Holy:
                        // Holy heals the attacker by 5% of their maxHp × pow by assigning hp
                        // directly, so HealOut is not applied and no heal text shows.
                        if (atk.IsAlive && !atk.Cursed) atk.hp = Mathf.Min(atk.maxHp, atk.hp + atk.maxHp * pow * 0.05f);
                        Fx.Burst(atk.transform.position + Vector3.up, col, 4, 1.5f, 0.07f, 0.45f, -2f);
                        break;
                    case Element.Shadow:
                    {
                        // Shadow deals half the hit as true damage and gives the same amount to
                        // the attacker, unless the attacker is cursed or dead.
                        float drain = dmg * pow * 0.5f;
                        TakeTrueDamage(drain, atk, col, true);
                        if (atk.IsAlive && !atk.Cursed) atk.hp = Mathf.Min(atk.maxHp, atk.hp + drain);
                        Fx.Burst(at, col, 4, 2f, 0.08f, 0.35f, 14f);
                        break;
                    }
                    // Wind adds a push along the hit direction. pow 1 adds 9.5 units/s, which then
                    // decays like any knockback.
                    case Element.Wind:
                        knockVel += dir * (3.5f + pow * 6f);
                        Fx.Ring(transform.position, 0.3f, col, 10, 4.5f, 0.8f, 0.08f, 0.22f);
                        break;
                }
                // The true-damage procs above can kill this fighter. Once dead, the remaining
                // runes are skipped.
                if (!IsAlive) return;
            }
        }

        void CritImpact(Vector3 at, Vector3 dir, HitInfo h, Fighter atk)
        {
            // CrowdLod.ScreenFx decides whether this attacker/target pair is shown at full detail.
            // Otherwise remoteLite is raised for the duration of the effect calls.
            bool lite = !CrowdLod.ScreenFx(atk, this);
            if (lite) CrowdLod.remoteLite++;
            // The finally block restores the counter even if an effect call throws, so the lite
            // state cannot stay raised.
            try { CritImpactFx(at, dir, h, atk); }
            finally { if (lite) CrowdLod.remoteLite--; }
        }

        /// <summary>
        /// Fixed timings plus a directional layout. flashTimer 0.12 also makes the victim flash.
        /// </summary>
        void CritImpactFx(Vector3 at, Vector3 dir, HitInfo h, Fighter atk)
        {
            Color gold = new Color(1f, 0.86f, 0.25f);
            Color pale = Color.Lerp(h.fxColor, Color.white, 0.5f);
            flashTimer = 0.12f;
            Fx.Sparks(at, dir, gold, 16, 22f, 0.9f, 0.32f);
            Fx.Sparks(at, -dir, pale, 8, 14f, 1.2f, 0.25f);
            Fx.Burst(at, gold, 10, 9f, 0.16f, 0.45f, 3f);
            // Sideways axis for the two diagonal streaks. Forward is used when dir is near zero so
            // the cross product is not degenerate.
            Vector3 side = Vector3.Cross(Vector3.up, dir.sqrMagnitude > 0.01f ? dir : Vector3.forward).normalized;
            // Two diagonal rays of 9 particles each. Size shrinks from 0.11 at the centre to 0.078
            // at the ends.
            for (int s = -1; s <= 1; s += 2)
            {
                Vector3 ray = (side * s + Vector3.up).normalized;
                for (int i = -4; i <= 4; i++)
                    Fx.Mote(at + ray * (i * 0.16f), ray * i * 0.6f, Color.white, gold, 0.11f - Mathf.Abs(i) * 0.008f, 0.28f, 0f);
            }
            Fx.Ring(transform.position + Vector3.up * 0.1f, 0.4f, gold, 22, 9f, 0.6f, 0.12f, 0.3f);
            // Hit stop and shake run only when the local player dealt or took the crit.
            if ((atk != null && atk.isLocal) || isLocal)
            {
                Fx.HitStop(0.06f, 0.04f);
                Fx.Shake(0.28f, 0.14f);
            }
        }

        void StepParticles(bool wet, int si, float speed)
        {
            // No step particles without a camera position or beyond 35 m (1225 = 35²). stepSnow is
            // cleared so Animate resumes its dust puffs.
            if (!PerfLod.CamPos(out Vector3 cam) || (cam - transform.position).sqrMagnitude > 1225f)
            {
                stepSnow = false;
                return;
            }
            Vector3 right = transform.right; right.y = 0f;
            Vector3 fwd = transform.forward; fwd.y = 0f;
            // Step parity picks the foot: even steps use the right side (+0.16), odd steps the
            // left, both 0.12 ahead.
            Vector3 foot = transform.position + right.normalized * ((si & 1) == 0 ? 0.16f : -0.16f) + fwd.normalized * 0.12f;
            // Normalised speed. 8 units/s or more is full intensity, so 4 units/s gives k = 0.5.
            float k = Mathf.Clamp01(speed / 8f);
            // In water, the splash is placed at the surface height rather than at the foot.
            if (wet)
            {
                stepSnow = false;
                Vector3 s = new Vector3(foot.x, swimSurface + 0.03f, foot.z);
                Fx.Burst(s, new Color(0.82f, 0.94f, 1f, 0.95f), 5 + Mathf.RoundToInt(k * 6f), 1.4f + k * 2.2f, 0.055f, 0.5f, 16f, 2.2f + k * 1.6f, new Color(0.55f, 0.8f, 1f, 0f));
                Fx.Burst(s, new Color(1f, 1f, 1f, 0.8f), 3, 1.1f, 0.09f, 0.35f, 2f, 0.2f, new Color(0.7f, 0.9f, 1f, 0f));
                Fx.Ring(s, 0.12f, new Color(0.85f, 0.96f, 1f, 0.75f), 14, 1.3f + k, 0.01f, 0.05f, 0.45f);
                return;
            }
            // Snow gets its own puff, and the flag suppresses the generic dust in Animate.
            stepSnow = FootSurface.IsSnow(foot);
            if (stepSnow)
            {
                Vector3 s = foot + Vector3.up * 0.05f;
                Fx.Burst(s, new Color(0.97f, 0.99f, 1f, 0.95f), 5 + Mathf.RoundToInt(k * 5f), 1.1f + k * 1.4f, 0.09f, 0.75f, 3.5f, 0.9f + k * 0.6f, new Color(0.85f, 0.9f, 1f, 0f));
                Fx.Burst(s - fwd.normalized * 0.1f, new Color(0.9f, 0.95f, 1f, 0.9f), 2 + Mathf.RoundToInt(k * 2f), 0.8f + k, 0.14f, 0.55f, 9f, 0.6f, new Color(0.8f, 0.86f, 0.95f, 0f));
            }
        }

        /// <summary>
        /// True while the hover end time has not passed. Update then holds hoverY.
        /// </summary>
        public bool SupremeHover => Time.time < hoverUntil;
        /// <summary>
        /// Wing flight proper: flying, but not surfing or mounted. Only this mode uses eased wing
        /// acceleration and the wing poses.
        /// </summary>
        public bool WingFly => flying && !surfing && !mounted;

        /// <summary>Gelo discreto: bloco compacto posto UMA vez (sem opacidade animada a cada frame).</summary>
        public void Freeze(float seconds)
        {
            // Dead fighters are ignored. The slow always lasts 1.5 s longer than the freeze, and
            // it applies even to targets that resist the stun.
            if (!IsAlive) return;
            slowT = Mathf.Max(slowT, seconds + 1.5f);
            // Super armor, bosses and stun or crowd-control immunity stop everything below: stun,
            // interrupt and the ice block. Only the slow remains.
            if (superArmor || isBoss || stunImmune || AnyCcImmune) return;
            stunTimer = Mathf.Max(stunTimer, seconds);
            weapon?.Interrupt();
            // Overwritten rather than maxed, so a shorter re-freeze shortens when the block melts,
            // even though stunTimer keeps the longer value.
            frozenT = seconds;
            // The block and its sound are created only once. Re-freezing while frozen just updates
            // the timers.
            if (iceBlock == null)
            {
                if (Time.time - lastFreezeSnd > 0.15f)
                {
                    lastFreezeSnd = Time.time;
                    Sfx.Play(Snd.Freeze, 0.75f, UnityEngine.Random.Range(0.95f, 1.08f), 0.06f);
                }
                // Escala acompanha o corpo (bodyRadius/0.45).
                float s = bodyRadius / 0.45f;
                // s is 1 at the default bodyRadius of 0.45, so the cluster's dimensions grow with
                // larger bodies.
                var ice = IceCluster.Create(transform, transform.position, 0.7f * s, 2.1f * s, 7, -1f, true);
                // If IceCluster returns null, an empty child object stands in, so the non-null
                // tracking and the later Destroy still work.
                iceBlock = ice != null ? ice.gameObject : new GameObject("Ice");
                if (ice == null) iceBlock.transform.SetParent(transform, false);
            }
        }
        /// <summary>
        /// Keeps the longer of the current and the new slow. Dead fighters are ignored.
        /// </summary>
        public void Slow(float seconds) { if (IsAlive) slowT = Mathf.Max(slowT, seconds); }
        /// <summary>
        /// Keeps the longer duration and the higher dps, but always takes the latest source for
        /// credit.
        /// </summary>
        public void Poison(float dps, float seconds, Fighter src) { if (IsAlive) { poisonT = Mathf.Max(poisonT, seconds); poisonDps = Mathf.Max(poisonDps, dps); dotSrc = src; } }
        /// <summary>
        /// Same rule as Poison. The shared dotSrc means burn and poison credit follow whichever was
        /// applied last.
        /// </summary>
        public void Burn(float dps, float seconds, Fighter src) { if (IsAlive) { burnT = Mathf.Max(burnT, seconds); burnDps = Mathf.Max(burnDps, dps); dotSrc = src; } }

        /// <summary>
        /// The ice block is removed once frozenT runs out; the burst marks the melt.
        /// </summary>
        void TickEffects(float dt)
        {
            if (frozenT > 0f)
            {
                frozenT -= dt;
                if (frozenT <= 0f && iceBlock != null)
                {
                    Fx.Burst(transform.position + Vector3.up * 1f, new Color(0.75f, 0.92f, 1f), 16, 5f, 0.14f, 0.6f, 10f);
                    Destroy(iceBlock); iceBlock = null;
                }
            }
            // Decremented every call, without a floor. Slowed and the movement code test "> 0".
            slowT -= dt;
            // With no DoT active, dotTick stops counting, so a fresh DoT may tick on its first
            // frame if dotTick is already at or below zero.
            if (burnT <= 0f && poisonT <= 0f) return;
            burnT -= dt; poisonT -= dt;
            // Ticks every 0.5 s and deals half the dps, so damage per second equals the dps.
            // Example: burnDps 14 gives 7 per tick.
            dotTick -= dt;
            if (dotTick > 0f) return;
            dotTick = 0.5f;
            if (burnT > 0f)
            {
                // Burn goes through TakeTrueDamage, so minHp and kill credit apply and no
                // multipliers or shields do.
                TakeTrueDamage(burnDps * 0.5f, dotSrc, Elements.Color(Element.Fire));
                using (NetSync.Local()) WeaponFx.ElementMote(Element.Fire, transform.position + Vector3.up * UnityEngine.Random.Range(0.4f, 1.6f));
            }
            // Poison checks IsAlive again because the burn tick just above may have killed the
            // fighter.
            if (poisonT > 0f && IsAlive)
            {
                TakeTrueDamage(poisonDps * 0.5f, dotSrc, Elements.Color(Element.Poison));
                using (NetSync.Local()) WeaponFx.ElementMote(Element.Poison, transform.position + Vector3.up * UnityEngine.Random.Range(0.4f, 1.6f));
            }
        }

        /// <summary>
        /// cdReadyAt holds absolute ready times, so time passes normally while a weapon is put
        /// away. ultByWeapon keeps each weapon's ult charge.
        /// </summary>
        readonly Dictionary<long, float> cdReadyAt = new Dictionary<long, float>();
        readonly Dictionary<int, float> ultByWeapon = new Dictionary<int, float>();
        /// <summary>
        /// Weapon ID in the upper bits and a 16-bit slot in the low bits. Example: weapon 3, slot 2
        /// → (3 &lt;&lt; 16) | 2 = 196610. Slot 1000+k marks key cooldowns, and weapon −1 marks the
        /// shared job pool.
        /// </summary>
        static long CdKey(int weaponId, int poolIdx) => ((long)weaponId << 16) | (uint)(poolIdx & 0xFFFF);

        /// <summary>Zera todas as recargas (todo mundo começa com tudo disponível).</summary>
        public void ResetSkillCooldowns()
        {
            // Clears the active weapon's slot and key cooldowns and forgets every stored ready
            // time. The pool cooldowns are not touched here.
            if (weapon != null) for (int i = 0; i < weapon.cooldown.Length; i++) weapon.cooldown[i] = 0f;
            if (weapon != null) for (int i = 0; i < weapon.keyCd.Length; i++) weapon.keyCd[i] = 0f;
            cdReadyAt.Clear();
        }

        /// <summary>Anota quando cada recarga desta arma fica pronta (tempo absoluto).</summary>
        public void StoreCooldowns()
        {
            // Must run while the weapon being put away is still assigned, because it reads
            // weaponId and weapon together.
            if (weapon == null) return;
            // Pairs each cooldown with its slot index. The loop stops at the shorter of the two
            // arrays.
            for (int i = 0; i < weapon.cooldown.Length && i < weapon.slots.Length; i++)
                cdReadyAt[CdKey(weaponId, weapon.slots[i])] = Time.time + weapon.cooldown[i];
            // Key cooldowns are stored only while running. If a key is ready, its previous entry
            // is left in the dictionary.
            for (int k = 0; k < weapon.keyCd.Length; k++)
                if (weapon.keyCd[k] > 0f) cdReadyAt[CdKey(weaponId, 1000 + k)] = Time.time + weapon.keyCd[k];
            // Armas de profissão dividem as recargas do conjunto
            if (Jobs.IsJobWeapon(weaponId))
                for (int i = 0; i < weapon.poolCd.Length; i++)
                    cdReadyAt[CdKey(-1, i)] = Time.time + weapon.poolCd[i];
        }

        /// <summary>Restaura as recargas de uma arma que volta (em vez de zerar).</summary>
        public void RestoreCooldowns()
        {
            // Needs the new weapon and weaponId already set. Remaining time is the stored ready
            // time minus now, floored at 0. Example: ready at 50 s, back at 46 s → 4 s left.
            if (weapon == null) return;
            for (int i = 0; i < weapon.cooldown.Length && i < weapon.slots.Length; i++)
                if (cdReadyAt.TryGetValue(CdKey(weaponId, weapon.slots[i]), out float ready))
                    weapon.cooldown[i] = Mathf.Max(0f, ready - Time.time);
            for (int k = 0; k < weapon.keyCd.Length; k++)
                if (cdReadyAt.TryGetValue(CdKey(weaponId, 1000 + k), out float ready))
                    weapon.keyCd[k] = Mathf.Max(0f, ready - Time.time);
            if (Jobs.IsJobWeapon(weaponId))
                for (int i = 0; i < weapon.poolCd.Length; i++)
                    if (cdReadyAt.TryGetValue(CdKey(-1, i), out float ready))
                        weapon.poolCd[i] = Mathf.Max(0f, ready - Time.time);
        }

        /// <summary>Troca de arma no meio da partida: recargas e Especial de cada arma persistem.</summary>
        public void SwitchWeapon(int id)
        {
            // The order matters: cooldowns are stored before the weapon changes, and the ult swap
            // must use the old weaponId before it is overwritten.
            StoreCooldowns();
            // Re-selecting the same ID keeps the current ult and still rebuilds the weapon.
            if (id != weaponId)
            {
                ultByWeapon[weaponId] = ult;
                // A weapon never used before starts with an empty ult.
                ult = ultByWeapon.TryGetValue(id, out float v) ? v : 0f;
            }
            weapon?.ForceStop();
            ClearSocket(model.weaponSocket);
            ClearSocket(model.weaponSocketL);
            // HP fraction is carried across. Example: 60/100 with a new weapon MaxHp of 150
            // becomes 90/150.
            float f = HpFrac;
            weaponId = id;
            weapon = WeaponRegistry.Create(id);
            weapon.owner = this;
            weapon.BuildModel(model.weaponSocket, golden);
            weapon.BuildOffhand(model.weaponSocketL, golden);
            model.CollectRenderers();
            // maxHp comes from the new weapon, replacing any earlier value.
            maxHp = weapon.MaxHp;
            hp = maxHp * f;
            // Needs the new weapon in place so its arrays receive the saved times.
            RestoreCooldowns();
        }

        static void ClearSocket(Transform s)
        {
            if (s == null) return;
            // Walks children in reverse so indices stay valid while destroying.
            for (int i = s.childCount - 1; i >= 0; i--) Destroy(s.GetChild(i).gameObject);
        }

        /// <summary>Reconstrói o modelo com uma nova aparência, mantendo a rotação e a arma.</summary>
        public void RebuildModel(CharacterLook newLook)
        {
            // Keeps the old model's root rotation (or faces along facing if there was none), then
            // rebuilds the body, reattaches the current weapon and renews the LOD link.
            look = newLook;
            Quaternion rot = model != null ? model.root.rotation : Quaternion.LookRotation(facing);
            if (model != null && model.root != null) Destroy(model.root.gameObject);
            model = VoxelFactory.BuildCharacter(transform, look, teamColor);
            model.root.rotation = rot;
            if (weapon != null)
            {
                weapon.BuildModel(model.weaponSocket, golden);
                weapon.BuildOffhand(model.weaponSocketL, golden);
            }
            model.CollectRenderers();
            // The LOD helper is re-attached because it refers to the model that was just replaced.
            visLod = CharLod.Attach(model, this);
        }

        public CharacterLook look;
        /// <summary>
        /// ID of the equipped weapon, used as the ult and cooldown key in SwitchWeapon.
        /// </summary>
        public int weaponId;

        /// <summary>
        /// Only Die, PuppetKill and PuppetRevive change this. Most entry points return early when
        /// it is false.
        /// </summary>
        public bool IsAlive { get; private set; } = true;
        public float hp;
        public float ult;
        public float stunTimer;
        /// <summary>
        /// TakeHitCore rejects every hit while this is positive. TryDodge sets it to 0.22 s,
        /// outlasting the 0.17 s dash.
        /// </summary>
        public float invuln;         // esquiva/dash
        public float stealthUntil;
        public bool Stealthed => Time.time < stealthUntil;
        /// <summary>
        /// Applied after direct HP loss in TakeHitCore and TakeTrueDamage.
        /// </summary>
        public float minHp;          // rede de segurança por arma (HP nunca abaixo disso)
        /// <summary>
        /// superArmor cuts knockback to 25%, blocks launch and stun, and stops Freeze's stun.
        /// stunImmune blocks stun, fear and wall-slam stun.
        /// </summary>
        public bool superArmor, stunImmune;
        /// <summary>
        /// While the current time is before this, knockback and stun from hits are halved.
        /// </summary>
        public float ccGuardUntil;
        public bool lockFacing;
        public float modelYawOffset;
        /// <summary>
        /// One-shot counter. The first hit with an attacker inside the window clears both fields
        /// before calling the callback, and takes no damage.
        /// </summary>
        public float counterWindow;
        public Action<Fighter> onCounter;
        public int extraJumps;
        /// <summary>
        /// Checked after the counter window. Returning false cancels the hit completely.
        /// </summary>
        public Func<HitInfo, bool> preHit;
        /// <summary>
        /// Asked in Die. Returning true keeps the fighter alive with at least 1 HP.
        /// </summary>
        public Func<bool> cheatDeath;
        /// <summary>
        /// Double jumps used since the last landing. It is reset on ground and by a world-mode wall
        /// jump.
        /// </summary>
        int airJumps;
        /// <summary>
        /// Previous frame's jump input. Wall jumps and double jumps need a fresh press, while the
        /// ground jump only needs the button held and jumpCd expired.
        /// </summary>
        bool jumpWasHeld;
        public bool CanAirJump => extraJumps > airJumps && !mounted && !swimming;
        /// <summary>
        /// With ultLockWeapon −1 the lock covers all weapons. Otherwise it covers only that weapon
        /// ID.
        /// </summary>
        public float ultLockUntil;
        public int ultLockWeapon = -1;  // -1 = qualquer arma
        public float damageDealt;
        public int kills;

        public float IdlePoseW => idlePoseW;
        /// <summary>
        /// Explicit poses count as combat. Otherwise combat means dealing damage, taking damage or
        /// a combat pose within the last 5 s.
        /// </summary>
        public bool CombatStance => hasPose || Time.time - Mathf.Max(lastCombatPose, Mathf.Max(lastHitTime, lastHurtTime)) < 5f;
        /// <summary>
        /// AddUlt caps ult at 100, so this becomes true exactly at the cap.
        /// </summary>
        public bool UltReady => ult >= 100f;
        public bool UltLocked => Time.time < ultLockUntil && (ultLockWeapon < 0 || weaponId == ultLockWeapon);
        /// <summary>
        /// Clamped to 0..1 for bars, execute checks and the knockback formula.
        /// </summary>
        public float HpFrac => Mathf.Clamp01(hp / maxHp);

        /// <summary>
        /// Found and sized in SetupController. It is disabled around position writes and on death.
        /// </summary>
        public CharacterController cc;
        public CharacterModel model;
        public Weapon weapon;
        /// <summary>
        /// The proxy weapon counts only when it is a separate object, so a shared instance is not
        /// consulted twice.
        /// </summary>
        Weapon SupProxy => supremeProxy != null && supremeProxy != weapon ? supremeProxy : null;
        /// <summary>
        /// Either weapon's own immunity or a timed immunity window counts.
        /// </summary>
        bool AnyCcImmune => (weapon != null && weapon.CcImmune) || (SupProxy != null && SupProxy.CcImmune)
                            || Time.time < ccImmUntil;
        /// <summary>
        /// Besides blocking crowd control, non-monsters inside this window take only 15% knockback.
        /// </summary>
        public float ccImmUntil;
        /// <summary>
        /// Shield HP absorbs damage only until shieldUntil. Breaking it sets shieldUntil to 0.
        /// </summary>
        public float shieldHp, shieldUntil;   // escudo: absorve antes do HP
        public bool Shielded => shieldHp > 0f && Time.time < shieldUntil;
        /// <summary>
        /// Updated whenever a command has cast set, together with castPointTime.
        /// </summary>
        public Vector3 castPoint;
        public float castPointTime = -10f;

        // ---------- Estado de controle ----------
        public IFighterBrain brain;
        public FighterCommand cmd;     // solicitado pelo jogador/IA
        /// <summary>
        /// lastAttacker and its time give kill credit for indirect damage: within 5 s for true
        /// damage and 2.5 s for wall slams.
        /// </summary>
        public Fighter lastAttacker;
        /// <summary>
        /// Time of the last hit, paired with lastAttacker for those credit windows.
        /// </summary>
        float lastAttackerTime;
        public Vector3 facing = Vector3.forward;
        public Vector3 knockVel;       // knockback com decaimento
        public float vy;
        Vector3 dashVel;
        float dashTime;
        Vector3 pullVel;               // puxão: somado uma vez no movimento
        /// <summary>
        /// Wall slams are limited to one per 0.5 s.
        /// </summary>
        float wallSlamCd;
        float flipT = -1f;             // cambalhota do pulo duplo
        /// <summary>
        /// Counts down every active frame. It blocks TryDodge while positive.
        /// </summary>
        float dodgeCd;
        public const float DodgeCdMax = 1.1f;
        public const float JumpSpeed = 10.5f;
        /// <summary>
        /// Grace time after leaving the ground. It is refilled to 0.1 s on every grounded frame.
        /// </summary>
        float coyote;
        /// <summary>
        /// Minimum gap between jumps: 0.25 s after a ground jump, 0.12 s after wall or double
        /// jumps.
        /// </summary>
        float jumpCd;
        /// <summary>
        /// Time in the air. Above 0.35 s a landing gets squash and sound, and Animate treats 0.12 s
        /// or more as airborne.
        /// </summary>
        float airTime;
        /// <summary>
        /// Set to 1 on a hard landing and eased back to 0 in Animate, lowering the hips by up to
        /// 0.12.
        /// </summary>
        float landSquash;
        float jumpSpin;
        /// <summary>
        /// Cleared every frame by the motion helpers. Animate treats non-zero as grounded with zero
        /// vertical speed.
        /// </summary>
        public int wallRunMode;
        Vector3 survVel;
        /// <summary>
        /// Remaining slide seconds. Jumping from a slide converts it into carried momentum.
        /// </summary>
        public float slideT;
        Vector3 slideDir;
        float slideSpeed;
        float slideCd;
        float slideFx;
        bool slideHeld;
        public const float SlideDur = 0.62f;
        /// <summary>
        /// Set to 0.16 s by a wall contact while airborne. A wall jump is possible only while it is
        /// positive.
        /// </summary>
        float wallT;
        /// <summary>
        /// After a wall jump, air control is damped for 0.2 s so the push off the wall is not
        /// cancelled at once.
        /// </summary>
        float wallJumpLock;
        float wallFx;
        Vector3 wallN;
        /// <summary>
        /// In Survivors mode, falling while pushing into a wall caps the fall at 3.2 units/s.
        /// </summary>
        public bool wallSliding;
        public float DodgeCooldown => dodgeCd;
        /// <summary>
        /// Survivors movement only for the local, non-monster fighter.
        /// </summary>
        bool SurvMove => isLocal && !isMonster && SurvivorsMode.Active;
        /// <summary>
        /// World wall-jump movement, for the local non-monster fighter on foot in world mode only.
        /// </summary>
        bool WallMove => isLocal && !isMonster && !SurvivorsMode.Active
                         && WorldMode.Active && !mounted && !flying && !swimming && !diving && !gliding
                         && !sitting && !frozen;

        Vector3 WorldWallMotion(Vector3 vel, float dt)
        {
            // Clears the wall-run state each frame. On the ground the velocity is returned
            // unchanged.
            wallSliding = false; wallRunMode = 0;
            if (cc.isGrounded) return vel;
            // In the air during the 0.2 s after a wall jump, steering keeps only 25% of the input
            // speed.
            if (wallJumpLock > 0f) vel *= 0.25f;
            return vel;
        }
        /// <summary>Recarga total da esquiva.</summary>
        public float DodgeCdTotal => DodgeCdMax * dodgeCdMult;
        /// <summary>Esquiva em cargas — nº de cargas (0 = cooldown comum) e recarga.</summary>
        public int dodgeMaxCharges, dodgeCharges;
        /// <summary>
        /// Seconds per recharged dodge charge, before dodgeCdMult.
        /// </summary>
        public float dodgeChargeTime = 10f;
        /// <summary>
        /// Progress toward the next charge. Update holds it at 0 while charges are full or
        /// disabled.
        /// </summary>
        float dodgeChargeT;
        /// <summary>
        /// Reports 1 when charges are off or full. Otherwise it is progress over the scaled charge
        /// time, with a 0.1 s floor on the divisor.
        /// </summary>
        public float DodgeChargeFrac => dodgeMaxCharges <= 0 || dodgeCharges >= dodgeMaxCharges ? 1f
            : Mathf.Clamp01(dodgeChargeT / Mathf.Max(0.1f, dodgeChargeTime * dodgeCdMult));
        /// <summary>Entrada guardada: um toque fora de hora guarda a ação e executa quando o jogo libera.</summary>
        int bufKind; float bufTime;
        /// <summary>
        /// Uses the first active mode in order: world, Survivors, Bravanix, then the match manager.
        /// In Bravanix the lock covers the local fighter and non-monster fighters whose brain is
        /// not a SummonBrain.
        /// </summary>
        public bool InputLocked => WorldMode.Active ? this == WorldMode.I.player && WorldMode.I.InputLocked
            : SurvivorsMode.Active ? SurvivorsMode.I.InputLocked
                : BravanixMode.Active ? BravanixMode.I.InputLocked && (isLocal || (!isMonster && !(brain is SummonBrain)))
                : MatchManager.I != null && MatchManager.I.InputLocked;
        public bool Busy => weapon != null && weapon.Busy;
        /// <summary>
        /// Grounded also requires an enabled controller, so disabled or puppet fighters report not
        /// grounded.
        /// </summary>
        public bool Grounded => cc != null && cc.enabled && cc.isGrounded;

        // ---------- Pose / animação ----------
        public Vector3 poseArmRE, poseArmLE, poseTorsoE;
        /// <summary>
        /// Set by Pose and cleared by ClearPose. While set, Animate uses the stored arm and torso
        /// targets and a faster body turn.
        /// </summary>
        public bool hasPose;
        public bool holdingTool;
        Quaternion poseArmR = Quaternion.identity;
        Quaternion poseArmL = Quaternion.identity;
        Quaternion poseTorso = Quaternion.identity;
        /// <summary>
        /// Blend rate for pose targets. ApplyNet passes 30, and local callers default to 22.
        /// </summary>
        float poseSpeed = 18f;
        /// <summary>
        /// Grows with movement speed in Animate. It drives leg swing, hip bob and the step counter.
        /// </summary>
        float walkPhase;
        /// <summary>
        /// Set to 0.18 on every hit. It counts down and tilts the torso back in proportion.
        /// </summary>
        float hitReact;
        float flashTimer;
        float ultGlowTimer;
        float footstepTimer;
        int stepIdx;
        Transform auraRoot;
        MaterialPropertyBlock mpb;
        Color auraColor;
        bool hasAura;
        /// <summary>
        /// Last tint written to the renderers, so property blocks change only when the tint
        /// changes.
        /// </summary>
        int lastTint;
        /// <summary>
        /// LOD helper attached to the model. Animate and BuffAura read its culling, visibility and
        /// distance.
        /// </summary>
        CharLod visLod;
        public float warnTimer;
        /// <summary>
        /// animRate scales only the walk-phase speed. animSpeedMul scales the speed used for every
        /// speed-based animation choice.
        /// </summary>
        [NonSerialized] public float animRate = 1f;
        [NonSerialized] public float animSpeedMul = 1f;
        public Color warnColor = new Color(1f, 0.2f, 0.15f);
        /// <summary>
        /// Smoothed 0..1 movement amount, full at 6 units/s, used to mix idle and walk poses.
        /// </summary>
        float moveBlend;
        /// <summary>
        /// dt gathered over frames skipped by the animation LOD. It is applied in one step, capped
        /// at 0.2 s.
        /// </summary>
        float animAcc;
        float slideLow;
        /// <summary>
        /// Frame number on which Animate returned early. AnimSkipped compares it with the current
        /// frame.
        /// </summary>
        int animSkipFrame = -1;

        // ---------- Rede ----------
        public Vector3 netPos;
        /// <summary>
        /// Velocity from the last snapshot, used for extrapolation, animation speed and emote
        /// cancelling.
        /// </summary>
        public Vector3 netVel;
        public float netYaw;
        public float netVy;
        /// <summary>
        /// Time the last snapshot arrived. PuppetUpdate leads the position by the time since then.
        /// </summary>
        float netT;
        public bool netStunned;
        /// <summary>
        /// False until the first snapshot, which places the puppet directly instead of easing it
        /// in.
        /// </summary>
        public bool hasNet;
        public bool netGrounded = true;
        public Weapon supremeProxy;   // Supremos: guarda o especial do Representativo (2 barras)

        // ---------- Emotes ----------
        public int emoteId = -1;
        /// <summary>
        /// Start time of the current emote. Emotes.Alive and Emotes.Eval read the time since this.
        /// </summary>
        public float emoteT0;
        bool emoteHips;
        float emoteHipCur;
        Quaternion eArmR, eArmL, eTorso, eLegR, eLegL, eHead;
        /// <summary>
        /// Start time of the emote whose bone rotations were captured. A new emoteT0 triggers a
        /// fresh capture, so the blend starts from the current pose.
        /// </summary>
        float eInitT0 = -1f;

        /// <summary>
        /// Restarting the same ID also restarts its clock, which forces a new capture.
        /// </summary>
        public void PlayEmote(int id) { emoteId = id; emoteT0 = Time.time; }
        public void StopEmoteAnim() { emoteId = -1; }
        /// <summary>
        /// Runs at the end of Animate, so an active emote overrides the procedural pose for the
        /// same frame.
        /// </summary>
        void AnimateEmote(float dt)
        {
            if (model == null || model.hips == null) return;
            // Emotes end on their own once Emotes.Alive reports the time has passed.
            if (emoteId >= 0 && !Emotes.Alive(emoteId, Time.time - emoteT0)) emoteId = -1;
            // morto, montado, nadando ou voando cancela o emote
            if (emoteId >= 0 && (!IsAlive || mounted || swimming || flying)) emoteId = -1;
            // Remote players moving faster than about 1.58 units/s (squared 2.5) drop their emote,
            // so a walking remote does not keep dancing.
            if ((puppet || remotePlayer) && emoteId >= 0 && new Vector2(netVel.x, netVel.z).sqrMagnitude > 2.5f) emoteId = -1;
            if (emoteId >= 0 && Emotes.Eval(emoteId, Time.time - emoteT0, out var e))
            {
                // Blend factor that does not depend on frame rate. With speed 10 and dt 1/60 it
                // gives about 0.154 per frame.
                float k = 1f - Mathf.Exp(-dt * e.speed);
                // On the first frame of a new emote, the current bone rotations become the
                // starting point of the blend.
                if (eInitT0 != emoteT0) { eInitT0 = emoteT0; eArmR = model.armR.localRotation; eArmL = model.armL.localRotation; eTorso = model.torso.localRotation; eLegR = model.legR.localRotation; eLegL = model.legL.localRotation; eHead = model.head.localRotation; }
                eArmR = Quaternion.Slerp(eArmR, Quaternion.Euler(e.armR), k);   model.armR.localRotation = eArmR;
                eArmL = Quaternion.Slerp(eArmL, Quaternion.Euler(e.armL), k);   model.armL.localRotation = eArmL;
                eTorso = Quaternion.Slerp(eTorso, Quaternion.Euler(e.torso), k); model.torso.localRotation = eTorso;
                // While sitting, the legs keep the seated pose and the emote's hip motion is
                // zeroed.
                if (!sitting)
                {
                    eLegR = Quaternion.Slerp(eLegR, Quaternion.Euler(e.legR), k); model.legR.localRotation = eLegR;
                    eLegL = Quaternion.Slerp(eLegL, Quaternion.Euler(e.legL), k); model.legL.localRotation = eLegL;
                }
                else { e.hipY = 0f; e.hips = Vector3.zero; }
                eHead = Quaternion.Slerp(eHead, Quaternion.Euler(e.head), k);   model.head.localRotation = eHead;
                var hipTgt = Quaternion.Euler(e.hips);
                // Hip targets with a yaw above 90° are applied at once instead of eased.
                model.hips.localRotation = Mathf.Abs(e.hips.y) > 90f ? hipTgt : Quaternion.Slerp(model.hips.localRotation, hipTgt, k);
                emoteHipCur = Mathf.Lerp(emoteHipCur, e.hipY, k);
                // The hip offset is added to the seated height while sitting, or to the model's
                // normal hip height otherwise.
                float baseHip = sitting ? sitHeight : model.hipsY;
                var lp = model.hips.localPosition;
                model.hips.localPosition = new Vector3(lp.x, baseHip + emoteHipCur, lp.z);
                emoteHips = true;
            }
            else if (emoteHips)
            {
                float k = 1f - Mathf.Exp(-dt * 14f);   // volta suave, sem "dobra"
                model.hips.localRotation = Quaternion.Slerp(model.hips.localRotation, Quaternion.identity, k);
                emoteHipCur = Mathf.Lerp(emoteHipCur, 0f, k);
                var lp = model.hips.localPosition;
                model.hips.localPosition = new Vector3(lp.x, lp.y + emoteHipCur, lp.z);
                // Snaps to rest once within 0.5° and 0.01 height, and clears emoteHips so this
                // fade-out stops running.
                if (Quaternion.Angle(model.hips.localRotation, Quaternion.identity) < 0.5f && Mathf.Abs(emoteHipCur) < 0.01f)
                { model.hips.localRotation = Quaternion.identity; emoteHipCur = 0f; emoteHips = false; }
            }
        }

        /// <summary>
        /// True when Animate skipped this frame because of culling or the LOD interval.
        /// </summary>
        public bool AnimSkipped => animSkipFrame == Time.frameCount;

        /// <summary>
        /// Sets identity first, then the controller at scale 1, then the model, weapon and LOD
        /// helper. maxHp and hp come from the weapon. Update does nothing until this or InitMonster
        /// has run.
        /// </summary>
        public void Init(string name, int team, Color teamColor, CharacterLook look, int weaponId,
                         IFighterBrain brain, bool aura, bool golden)
        {
            displayName = name;
            this.team = team;
            this.teamColor = teamColor;
            this.look = look;
            this.weaponId = weaponId;
            this.brain = brain;

            // The controller must exist before the model is built under this transform.
            SetupController(1f);

            model = VoxelFactory.BuildCharacter(transform, look, teamColor);
            weapon = WeaponRegistry.Create(weaponId);
            weapon.owner = this;
            weapon.BuildModel(model.weaponSocket, golden);
            // Builds the weapon into both hand sockets. The collect call afterwards then includes
            // the weapon renderers.
            weapon.BuildOffhand(model.weaponSocketL, golden);   // armas com arma na outra mão
            this.golden = golden;
            model.CollectRenderers();
            visLod = CharLod.Attach(model, this);
            maxHp = weapon.MaxHp;
            hp = maxHp;
            mpb = new MaterialPropertyBlock();

            // Anel de cor do time no chão
            var ring = VoxelFactory.Pivot(transform, new Vector3(0f, 0.03f, 0f), "TeamRing");
            // Twelve small cubes, 30° apart at radius 0.6, each rotated to lie along the circle.
            // Die and PuppetKill find the ring by its "TeamRing" name to hide it.
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                var d = VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.6f,
                                          new Vector3(0.22f, 0.03f, 0.1f), teamColor, true, false, true, "v");
                d.transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg + 90f, 0f);
            }

            // The aura pivot exists only when aura is set. Animate spins it at 160°/s, and
            // auraOrTeam prefers its colour.
            hasAura = aura;
            auraColor = look.Aura;
            if (aura)
                auraRoot = VoxelFactory.Pivot(transform, new Vector3(0f, 0.9f, 0f), "Aura");
        }

        void SetupController(float scale)
        {
            // Requires the component declared by RequireComponent. Size values scale linearly:
            // scale 2 gives height 3.6 and radius 0.76.
            cc = GetComponent<CharacterController>();
            cc.height = 1.8f * scale;
            cc.radius = 0.38f * scale;
            cc.center = new Vector3(0f, 0.92f * scale, 0f);
            // Step height depends on the mode: up to 1.05 in Bravanix, 0.55 in Survivors,
            // otherwise 0.3.
            cc.stepOffset = BravanixMode.Active ? Mathf.Min(1.05f, cc.height * 0.6f) : SurvivorsMode.Live ? Mathf.Min(0.55f, cc.height * 0.45f) : 0.3f;
            // Slope limit and skin width do not scale with the fighter.
            cc.slopeLimit = 55f;
            cc.skinWidth = 0.05f;
            // Also created here so monsters, which do not run Init, have a property block for
            // warning tints.
            mpb = new MaterialPropertyBlock();
        }

        /// <summary>Transforma o componente num monstro baseado em arquétipo (MonsterDef).</summary>
        public void InitMonster(MonsterDef def, int lvl, IFighterBrain brain = null)
        {
            // Turns the fighter into a monster: team 1, the monster's radius and knock resistance,
            // and a controller scaled by the definition.
            monsterDef = def;
            isMonster = true;
            isBoss = def.boss;
            // Level scaling below starts from level 1. Example: level 5 gives hp × 1.88 and
            // damageMult 1.44.
            level = lvl;
            displayName = def.name;
            team = 1;
            teamColor = def.color;
            this.brain = brain;
            bodyRadius = def.radius;
            knockResist = def.knockResist;
            // Sets up the controller at the definition's scale before the model is built.
            SetupController(def.scale);

            model = MonsterModels.Build(transform, def);
            weapon = new MonsterWeapon(def) { owner = this };
            model.CollectRenderers();
            visLod = CharLod.Attach(model, this);

            // maxHp grows by 22% of the base per level above 1.
            maxHp = def.hp * (1f + 0.22f * (lvl - 1));
            hp = maxHp;
            // damageMult grows by 11% per level above 1.
            damageMult = 1f + 0.11f * (lvl - 1);
            // Bosses charge their ult at 60%. Other monsters get 0, so AddUlt stops at its amount
            // check.
            ultGainMult = def.boss ? 0.6f : 0f;
            if (def.model == MModel.Frog) hopper = FrogHop.Attach(this);      // sapo: salta até o alvo
            if (def.model == MModel.Wolf) WolfMotion.Attach(this);
        }

        // ---------- Loop por personagem ----------
        void Update()
        {
            // Dead fighters skip Update entirely. After death only puppets can be revived, through
            // PuppetRevive.
            if (!IsAlive) return;
            float dt = Time.deltaTime;
            // A zero or negative delta (paused time) skips the frame.
            if (dt <= 0f) return;
            // Puppets only follow network snapshots and never run local physics or brains.
            if (puppet)
            {
                PuppetUpdate(dt);
                return;
            }
            // Not initialised yet.
            if (weapon == null || cc == null || model == null) return;

            // Sentado/congelado: só tempo, regeneração e animação parada
            if (sitting || frozen)
            {
                // Sitting or frozen: the input is ignored, knockback and vertical speed are
                // zeroed, and the weapon still ticks.
                invuln -= dt;
                flashTimer -= dt; hitReact -= dt;
                weapon.Tick(dt);
                knockVel = Vector3.zero;
                vy = 0f;
                // Same regeneration rule as the active path, doubled while sitting.
                if (regenPerSec > 0f && hp < maxHp && Time.time - lastHurtTime > 4f && !Cursed)
                    hp = Mathf.Min(maxHp, hp + maxHp * regenPerSec * (sitting ? 2f : 1f) * dt);
                using (NetSync.Local())
                  Animate(dt, Vector3.zero, true, 0f);
                return;
            }

            // Timers may go negative. Consumers compare against 0.
            stunTimer -= dt;
            invuln -= dt;
            wallSlamCd -= dt;
            // Re-checa IsAlive: um DoT pode ter matado neste quadro.
            TickEffects(dt);
            // A DoT tick in TickEffects may have just killed the fighter.
            if (!IsAlive) return;
            dodgeCd -= dt;
            // Esquiva em cargas: recarrega uma carga por vez
            if (dodgeMaxCharges > 0 && dodgeCharges < dodgeMaxCharges)
            {
                dodgeChargeT += dt;
                // Example: chargeTime 10 with dodgeCdMult 0.8 gives one charge every 8 s.
                if (dodgeChargeT >= dodgeChargeTime * dodgeCdMult)
                { dodgeChargeT = 0f; dodgeCharges++; }
            }
            else dodgeChargeT = 0f;
            counterWindow -= dt;
            hitReact -= dt;
            flashTimer -= dt;
            // Buff timers and aura only tick on the active path.
            TickBuffs(dt);
            // The weapon runs faster with haste. Haste 0.5 ticks cooldowns and actions at 1.5×
            // speed.
            weapon?.Tick(dt * (1f + HasteOut));

            // The command is cleared every frame, so no input carries over without the brain
            // re-sending it.
            cmd = default;
            // Actions need input unlocked and no stun.
            bool active = !InputLocked && stunTimer <= 0f;
            // Entrada travada no mundo: o jogador local ainda pode andar
            bool move = !active && isLocal && stunTimer <= 0f && WorldMode.Active && WorldMode.I.MoveWhileLocked;
            // Static flag, rewritten by each fighter's Update.
            KeyboardBrain.MoveOnly = move;
            // The brain is asked only when the fighter may act or move, so stunned or locked
            // fighters get an empty command.
            if ((active || move) && brain != null) cmd = brain.Tick(this);
            // Medo: foge de quem aterrorizou, sem atacar
            if (fearT > 0f)
            {
                // Fear runs down even while stunned, but only steers when not stunned.
                fearT -= dt;
                if (!isMonster && IsAlive && stunTimer <= 0f)
                {
                    // Flee direction, flattened. When standing on the source point it falls back
                    // to backwards.
                    Vector3 away = transform.position - fearFrom;
                    away.y = 0f;
                    if (away.sqrMagnitude < 0.01f) away = -facing;
                    // Wobbles the flee heading by up to ±35° so the path is not a straight line.
                    away = Quaternion.Euler(0f, Mathf.Sin(Time.time * 3.1f) * 35f, 0f) * away.normalized;
                    cmd = default;
                    cmd.move = away;
                    bufKind = 0;          // nem buffer antigo escapa do medo
                    // Forces the flee even when input is locked, and clears the buffer so a queued
                    // attack cannot fire.
                    active = true;
                }
            }
            // Locked-but-moving counts as active for movement, but any buffered action is dropped.
            if (move) { active = true; bufKind = 0; }
            // The frog hopper may rewrite the command, such as movement toward its target.
            if (hopper != null) hopper.Steer(ref cmd, dt, active);
            // The cast point is stored with its time. The chain that follows buffers at most one
            // action per frame, in priority ult, skill 1, skill 2, dodge, basic, and a mounted
            // dodge is not queued.
            if (cmd.cast) { castPoint = cmd.castPoint; castPointTime = Time.time; }

            // Toda ação entra no buffer e executa quando o jogo libera.
            if (cmd.ult) Buffer(4);
            else if (cmd.skill1) Buffer(2);
            else if (cmd.skill2) Buffer(3);
            else if (cmd.dodge && !mounted) Buffer(5);      // montado, esquiva NÃO enfileira
            else if (cmd.basic) Buffer(1);

            // Hysteresis: swimming starts 0.6 below the surface and ends less than 0.35 below, so
            // bobbing at the surface does not toggle it every frame. Diving overrides.
            swimming = !diving && transform.position.y < swimSurface - (swimming ? 0.35f : 0.6f);
            // Non-wing flight (surfing, mounted) clears the buffer, except a basic attack while
            // surfing.
            if (flying && !WingFly)
            { if (!surfing || bufKind != 1) bufKind = 0; }
            // Wing flight has no dodge, so a buffered dodge is dropped.
            if (WingFly && bufKind == 5) bufKind = 0;

            // Wall-jump: parede encostada + sem chão + pula
            bool wr = false;
            // These timers run down every frame. A wall jump checks wallT below.
            wallT -= dt; wallJumpLock -= dt; slideCd -= dt;
            // Wall jump needs a fresh press while active, airborne, with coyote time spent, a wall
            // touched within the last 0.16 s, not swimming and not dashing.
            if (((SurvMove || WallMove) && cmd.jump && !jumpWasHeld) && active
                && !cc.isGrounded && coyote <= 0f && wallT > 0f && !swimming && dashTime <= 0f)
            {
                // wr marks this frame's wall jump, so the ground and double-jump blocks below
                // skip.
                wr = true;
                // Slightly stronger than a normal jump: 10.5 × 1.02 ≈ 10.7 at jumpMult 1.
                vy = JumpSpeed * jumpMult * 1.02f;
                // Survivors sets the horizontal velocity off the wall. World mode pushes through
                // knockVel and also refills double jumps.
                if (SurvMove) survVel = wallN * 8.5f;
                else { knockVel += wallN * 9f; wallRunMode = 0; airJumps = 0; }
                // The lock damps steering for 0.2 s, and wallT is cleared so a single contact
                // allows one jump.
                wallJumpLock = 0.2f;
                wallT = 0f;
                jumpCd = 0.12f; airTime = 0.01f;
                jumpSpin = 1f;
                facing = wallN;
                if (StepSounds) Sfx.Play(Snd.Dash, 0.3f, 1.75f, 0.06f);
                Vector3 wp = transform.position + Vector3.up * 0.9f - wallN * 0.35f;
                Fx.Burst(wp, VoxelFactory.Hex("e8e2d0"), 8, 3.5f, 0.1f, 0.35f, 2f);
                Fx.Ring(wp, 0.2f, new Color(0.85f, 0.95f, 1f), 10, 3f, 0.05f, 0.14f, 0.3f);
            }

            // A ground jump this frame blocks the double-jump check below, so one press cannot
            // trigger both.
            bool jumpDown = false;   // pulo de chão feito neste quadro: sem pulo duplo junto
            // A ground jump only needs jump held, so holding the button re-jumps on each landing
            // once jumpCd allows.
            if (!wr && cmd.jump && active && !diving && !flying && dashTime <= 0f)
            {
                // Coyote time allows jumping up to 0.1 s after walking off an edge. Swimming
                // allows a jump from water.
                if (cc.isGrounded || coyote > 0f || swimming)
                {
                    if (jumpCd <= 0f)
                    {
                        // Water jumps use a fixed 8.5. Land jumps use 10.5 × jumpMult.
                        vy = swimming ? 8.5f : JumpSpeed * jumpMult;
                        coyote = 0f;
                        jumpCd = 0.25f;
                        airTime = 0.01f;
                        jumpSpin = 1f;
                        // Jumping during a slide keeps 95% of the slide speed as horizontal
                        // velocity, jumps 5% higher and ends the slide.
                        if (slideT > 0f) { survVel = slideDir * slideSpeed * 0.95f; vy *= 1.05f; slideT = 0f; } // deslizante pula no embalo
                        if (!mounted && StepSounds) Sfx.Play(Snd.Dash, 0.25f, 1.6f, 0.06f);
                        Fx.Burst(transform.position + Vector3.up * 0.05f, VoxelFactory.Hex("e8e2d0"), 5, 2.5f, 0.09f, 0.35f, 2f);
                        jumpDown = true;
                    }
                }
            }
            // Double jump needs a fresh press in the air, no ground or wall jump this frame and
            // unused extra jumps. It is not allowed while diving, flying, swimming, mounted or
            // dashing.
            if (!wr && !jumpDown && extraJumps > 0 && cmd.jump && !jumpWasHeld && active && !diving && !flying && !swimming && !mounted
                && dashTime <= 0f && !cc.isGrounded
                && airJumps < extraJumps)
            {
                // Pulo duplo
                vy = JumpSpeed * jumpMult * 0.95f;
                // Spends one extra jump. Landing or a world wall jump resets the count.
                airJumps++;
                airTime = 0.01f;
                jumpSpin = 1f;
                jumpCd = 0.12f;
                if (StepSounds) Sfx.Play(Snd.Dash, 0.25f, 1.9f, 0.06f);
                // Starts the flip animation that Animate plays over 0.52 s.
                flipT = 0f;   // cambalhota
                // Outside Survivors the double jump spawns its circle and wing sound. Survivors
                // uses a ring instead.
                if (!SurvMove)
                {
                    DoubleJumpCircle.Spawn(transform.position + Vector3.up * 0.04f);
                    if (StepSounds) Sfx.Play(Snd.WingOpen, 0.18f, 1.6f, 0f);   // abrir as asas
                }
                else Fx.Ring(transform.position + Vector3.up * 0.1f, 0.25f, new Color(0.85f, 0.95f, 1f), 10, 3f, 0.05f, 0.14f, 0.3f);
            }
            // Stored after all jump checks so fresh-press detection compares with the previous
            // frame.
            jumpWasHeld = cmd.jump;

            // Ação guardada já pronta durante a recuperação: corta a recuperação
            if (active && Busy && bufKind >= 2 && bufKind <= 5 && Time.time - bufTime < BufWindow(bufKind) && PendingReady(bufKind) && weapon.InRecovery)
                weapon.CancelRecovery();
            // Executa a ação guardada quando livre
            if (active && !Busy && dashTime <= 0f && bufKind != 0 && Time.time - bufTime < BufWindow(bufKind))
            {
                // A buffered action is cleared only when its Try call succeeds. Failed attempts
                // retry each frame until the window runs out. The cancel-recovery check above lets
                // a ready skill, ult or dodge cut the weapon's recovery early.
                bool f = false;
                switch (bufKind)
                {
                    case 1: f = weapon.TryBasic(); break;
                    case 2: f = weapon.TrySkill(0); break;
                    case 3: f = weapon.TrySkill(1); break;
                    case 4: f = weapon.TryUlt(); break;
                    case 5: f = TryDodge(); break;
                }
                // A failed try keeps bufKind and bufTime, so the action waits for the weapon or
                // cooldown.
                if (f) bufKind = 0;
            }

            // Mira direciona o corpo
            if (!lockFacing && active)
            {
                // Aim input wins over movement for facing. Neither turns the body when near zero.
                Vector3 aim = cmd.aim.sqrMagnitude > 0.01f ? cmd.aim : cmd.move;
                aim.y = 0f;
                // Turns faster when free (rate 20) than while the weapon is busy (rate 8). The
                // factor does not depend on frame rate.
                if (aim.sqrMagnitude > 0.01f)
                    facing = Vector3.Slerp(facing, aim.normalized,
                        1f - Mathf.Exp(-dt * ((Busy) ? 8f : 20f))).normalized;   // mais lento enquanto age
            }

            Vector3 desired = Vector3.zero;
            // An active dash replaces all steering with its fixed velocity until its time runs
            // out.
            if (dashTime > 0f)
            {
                dashTime -= dt;
                desired = dashVel;
                if (dashTime <= 0f) dashVel = Vector3.zero;
            }
            else if (active)
            {
                if (WingFly)   // asa acelera/freia suave
                {
                    // Wing flight eases toward the input speed at 22 units/s², and slows more
                    // gently at 9 when there is no input.
                    Vector3 wt = cmd.move * flySpeed;
                    wingVel = Vector3.MoveTowards(wingVel, wt, (wt.sqrMagnitude > 0.01f ? 22f : 9f) * Time.deltaTime);
                }
                else wingVel = Vector3.zero;
                if (gliding)   // planar: a inércia leva um trecho
                {
                    // Without input, gliding keeps drifting along facing at 55% speed.
                    Vector3 gt = cmd.move.sqrMagnitude > 0.01f ? cmd.move
                               : facing.sqrMagnitude > 0.01f ? facing.normalized * 0.55f : Vector3.zero;
                    // Glide speed changes slowly (7 or 3 units/s²), giving the glide its momentum.
                    glideVel = Vector3.MoveTowards(glideVel, gt * glideSpeed,
                        (gt.sqrMagnitude > 0.01f ? 7f : 3f) * Time.deltaTime);
                }
                else glideVel = cmd.move * weapon.MoveSpeed * MoveOut;
                // Ground speed is the weapon speed × MoveOut × actionMove, then × 0.55 slowed, ×
                // 0.62 swimming or × 0.82 diving. Example: 6 × 1 × 1 × 0.55 = 3.3. The local
                // Survivors fighter gets actionMove raised to at least 0.92.
                desired = WingFly ? wingVel : flying ? cmd.move * flySpeed : gliding ? glideVel
                        : cmd.move * weapon.MoveSpeed * MoveOut
                          * (isLocal && SurvivorsMode.Active ? Mathf.Max(actionMove, 0.92f) : actionMove) * (slowT > 0f ? 0.55f : 1f)
                          * (swimming ? 0.62f : diving ? 0.82f : 1f);
            }
            // Survivors and world wall movement post-process the velocity. Other modes copy it
            // into survVel and clear the slide and wall state.
            if (SurvMove && dashTime <= 0f) desired = SurvivorsMotion(desired, active, dt);
            else if (WallMove && dashTime <= 0f) desired = WorldWallMotion(desired, dt);
            else { survVel = desired; slideT = 0f; wallSliding = false; wallRunMode = 0; }

            // Stronger knockback decays faster. At 10 units/s the decay rate is 33 units/s², so it
            // stops in about 0.3 s.
            float kdecay = 9f + knockVel.magnitude * 2.4f;
            knockVel = Vector3.MoveTowards(knockVel, Vector3.zero, kdecay * dt);

            jumpCd -= dt;
            // Grounded frames refill coyote time and double jumps.
            if (cc.isGrounded)
            {
                coyote = 0.1f;
                airJumps = 0;
                // Landing effects need more than 0.35 s in the air and a downward or zero speed.
                // Frog hoppers handle their own landing.
                if (airTime > 0.35f && vy <= 0f && hopper == null)   // sapo: pouso é dele
                {
                    landSquash = 1f;
                    Fx.Ring(transform.position + Vector3.up * 0.05f, 0.3f, VoxelFactory.Hex("e8e2d0"), 10, 3f, 0.08f, 0.15f, 0.35f);
                    if (!isMonster && StepSounds)
                    {
                        // Louder for longer falls. 0.95 s in the air gives heavy 0.5 and volume
                        // 0.65. Mounts land louder and lower.
                        float heavy = Mathf.Clamp01((airTime - 0.35f) / 1.2f);
                        float vol = Mathf.Lerp(0.45f, 0.85f, heavy) * (mounted ? 1.1f : 1f);
                        float pitch = mounted ? 0.82f : 1f;
                        using (NetSync.Local()) { if (isLocal) Sfx.Play(Snd.JumpLand, vol, pitch, 0.05f); else { float vr = CrowdLod.RemoteVolume(transform.position, CrowdLod.RemoteSoundRange); if (vr > 0.05f) Sfx.PlayRemote(Snd.JumpLand, 0.4f * vr, pitch, 0.05f); } }
                    }
                }
                // Reset after the landing check so the check sees the full air time.
                airTime = 0f;
            }
            else { coyote -= dt; airTime += dt; }

            // The lift ends at its time limit or on reaching liftTop.
            if (liftUntil > 0f && (Time.time >= liftUntil || transform.position.y >= liftTop)) liftUntil = 0f;
            // Vertical modes, first match wins: flying, diving, gliding, lift, hover, then normal
            // gravity. Flying eases toward flyInput × 10.
            if (flying) { vy = Mathf.MoveTowards(vy, flyInput * 10f, (WingFly ? 9f : 22f) * dt); if (cc.isGrounded && vy < 0f) vy = -0.5f; }
            else if (diving)
            {
                // Diving clamps vertical speed and removes upward knockback so hits cannot launch
                // the diver.
                vy = Mathf.Clamp(vy, -7f, 6.5f);
                if (knockVel.y > 0f) knockVel.y = 0f;
                // With no input the diver sinks at 0.45 units/s. Full input gives ±6.5 minus that
                // sink.
                float tgt = diveInput * 6.5f - 0.45f;
                vy = Mathf.MoveTowards(vy, tgt, (Mathf.Abs(tgt) > 1f ? 16f : 8f) * dt);
                // Rising from the seabed skips the ground clamp, which at 60 fps undid each frame's climb.
                if (cc.isGrounded && vy < 0f && tgt < 0f) vy = -0.5f;
            }
            else if (gliding) { if (UnityEngine.Time.time < liftUntil && transform.position.y < liftTop) vy = Mathf.MoveTowards(vy, liftSpeed, 24f * dt); else vy = Mathf.MoveTowards(vy, -glideSink, (vy < -glideSink ? 22f : 14f) * dt); if (cc.isGrounded && vy < 0f) vy = -0.5f; }
            else if (UnityEngine.Time.time < liftUntil) { vy = Mathf.MoveTowards(vy, liftSpeed, 110f * dt); if (knockVel.y < 0f) knockVel.y = 0f; }
            else if (UnityEngine.Time.time < hoverUntil) { vy = Mathf.Clamp((hoverY - transform.position.y) * 5f, -9f, 14f); if (knockVel.y > 0f) knockVel.y = 0f; }
            else
            {
                // Grounded fighters keep −2 so the controller stays in contact with the ground.
                // Rising with jump released falls at 30 instead of 26, giving short hops.
                if (cc.isGrounded && vy < 0f) vy = -2f;
                // pulo curto: soltou o botão, cai mais cedo
                vy -= ((vy > 0f && !cmd.jump) ? 30f : 26f) * dt;
                // Wall sliding caps the fall at 3.2 units/s.
                if (wallSliding && vy < -3.2f) vy = -3.2f;
            }

            // All velocity sources are integrated together. pullVel is added only once and then
            // cleared.
            Vector3 motion = (desired + knockVel + pullVel) * dt + Vector3.up * vy * dt;
            pullVel = Vector3.zero;
            if (cc.enabled)
            {
                // Only an enabled controller moves. Puppets and dead fighters have it disabled.
                cc.Move(motion);
            }

            // Nado: não afunda além da profundidade de nado
            if (swimSurface > float.NegativeInfinity && transform.position.y < swimSurface - SwimDepth)
            {
                // The controller is disabled around the direct position write, as in Teleport,
                // when the body sinks below the swim depth.
                cc.enabled = false;
                var p = transform.position;
                p.y = swimSurface - SwimDepth;
                transform.position = p;
                cc.enabled = true;
                // Downward speed is removed at the clamp so the next frame does not push deeper.
                if (vy < 0f) vy = 0f;
            }

            Vector3 gp = transform.position;
            // Outside the map the fighter is moved to GameBounds.SafePoint, with knockback and
            // vertical speed cleared.
            if (GameBounds.Outside(gp))
            { cc.enabled = false; transform.position = GameBounds.SafePoint(gp); cc.enabled = true; knockVel = Vector3.zero; vy = 0f; }

            // Regeneration after 4 s without damage, blocked by the curse.
            if (regenPerSec > 0f && hp < maxHp && Time.time - lastHurtTime > 4f && !Cursed)
                hp = Mathf.Min(maxHp, hp + maxHp * regenPerSec * dt);

            // The storm, when present, applies its per-frame effect to this fighter.
            Storm.I?.Affect(this, dt);

            // Wall running counts as grounded with zero vertical speed, so legs do not use the
            // jump pose.
            using (NetSync.Local())
                Animate(dt, desired, cc.isGrounded || wallRunMode != 0, wallRunMode != 0 ? 0f : vy);
        }

        void Buffer(int kind)
        {
            // Ataque básico não sobrescreve uma ação maior já pronta no buffer
            if (kind == 1 && bufKind >= 2 && bufKind <= 5 && Time.time - bufTime < BufWindow(bufKind) && PendingReady(bufKind)) return;
            // Any press replaces the pending action and restarts its window, except a basic
            // attack. A basic attack is ignored while a skill, ult or dodge is pending, within its
            // window and ready.
            bufKind = kind; bufTime = Time.time;
        }

        /// <summary>
        /// Readiness by buffer kind. The ult is ready when charged or when the weapon treats R as a
        /// skill. A dodge without charges counts as ready once its cooldown is within 0.3 s.
        /// </summary>
        bool PendingReady(int kind) => kind switch {
            2 => weapon != null && weapon.cooldown[0] <= 0f,
            3 => weapon != null && weapon.cooldown[1] <= 0f,
            4 => UltReady || (weapon != null && weapon.RIsSkill),
            5 => dodgeMaxCharges > 0 ? dodgeCharges > 0 : dodgeCd <= 0.3f,
            _ => false,
        };

        /// <summary>
        /// How long a buffered press survives: 0.6 s for skills and ult, 0.3 s for dodge, 0.22 s
        /// for basic.
        /// </summary>
        static float BufWindow(int kind) => kind >= 2 && kind <= 4 ? 0.6f : kind == 5 ? 0.3f : 0.22f;

        // ---------- Movimento ----------
        public bool TryDodge()
        {
            // Also refused while the weapon is busy. The buffer keeps retrying until its window
            // ends.
            if (dodgeCd > 0f || Busy) return false;
            // With charges, a dodge costs one charge plus a 0.3 s lockout. Without them the full
            // scaled cooldown applies.
            if (dodgeMaxCharges > 0)
            {
                if (dodgeCharges <= 0) return false;
                dodgeCharges--;
                dodgeCd = 0.3f;
            }
            else dodgeCd = DodgeCdTotal;
            // Dodges along movement input, or along facing when standing still.
            Vector3 dir = cmd.move.sqrMagnitude > 0.05f ? cmd.move.normalized : facing;
            // 17 units/s for 0.17 s, about 2.9 units of travel.
            Dash(dir * 17f, 0.17f);
            // Invulnerability lasts slightly longer than the dash.
            invuln = 0.22f;
            Sfx.Play(Snd.Sprint, 0.55f, 1f, 0.05f);
            Fx.Afterimage(model, Color.Lerp(teamColor, Color.white, 0.7f), 0.12f, 0.22f, 0.95f);
            return true;
        }

        /// <summary>
        /// Replaces any running dash. Update stops steering until time runs out.
        /// </summary>
        public void Dash(Vector3 velocity, float time) { dashVel = velocity; dashTime = time; }
        public void StopDash() { dashTime = 0f; dashVel = Vector3.zero; }
        /// <summary>
        /// Accumulates within a frame, is added once to the next Move and then cleared.
        /// </summary>
        public void AddPull(Vector3 v) { pullVel += v; }

        public void Teleport(Vector3 pos)
        {
            // The controller is disabled so the position write takes effect.
            cc.enabled = false;
            transform.position = pos;
            cc.enabled = true;
        }

        public void AddUlt(float amount)
        {
            // Refused when dead, when R is a skill weapon, during an ult lock or while the ult is
            // active.
            if (!IsAlive) return;
            if (weapon != null && weapon.RIsSkill) return;
            if (UltLocked) return;
            if (weapon != null && weapon.Ulting) return;
            // Example: 20 with ultGainMult 0.6 gives 12. Ordinary monsters with 0 stop at the next
            // check.
            amount *= ultGainMult;
            if (amount <= 0f) return;
            bool wasReady = UltReady;
            // Capped at 100, where UltReady becomes true.
            ult = Mathf.Min(100f, ult + amount);
            // The ready badge, sound and pillar play once, on the frame the meter first reaches
            // 100, and never for monsters.
            if (!wasReady && UltReady && !isMonster)
            {
                Fx.Badge("R", transform.position + Vector3.up * 2.5f, auraOrTeam, 1, true, 1.5f);
                Sfx.Play(Snd.Blink, 0.5f, 1.5f, 0.06f);
                Fx.Pillar(transform.position, auraOrTeam, 4f, 0.5f, 0.4f);
            }
        }

        /// <summary>
        /// Aura colour when the fighter has an aura, otherwise the team colour lightened by 30%.
        /// </summary>
        Color auraOrTeam => hasAura ? auraColor : Color.Lerp(teamColor, Color.white, 0.3f);

        // ---------- Dano ----------
        public bool TakeHit(HitInfo h)
        {
            // TakeHitCore decides the outcome. The weapon hooks below run only for landed,
            // non-echo hits by a local attacker on someone else.
            bool landed = TakeHitCore(h);
            Fighter atk = h.attacker;
            // Exceptions from the hook are logged and swallowed, so a failing weapon hook cannot
            // undo or block damage already applied.
            if (landed && !h.echo && atk != null && atk != this && atk.isLocal && atk.weapon != null && atk.weapon.WantsHitEvents)
            {
                try { atk.weapon.OnDealtHit(this, h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            // The separate proxy weapon gets the same callback when it wants hit events.
            if (landed && !h.echo && atk != null && atk != this && atk.isLocal && atk.SupProxy != null && atk.SupProxy.WantsHitEvents)
            {
                try { atk.SupProxy.OnDealtHit(this, h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            // True when the hit landed, including hits forwarded over the network.
            return landed;
        }

        /// <summary>
        /// Dead or invulnerable targets reject the hit before anything else, counters and preHit
        /// included.
        /// </summary>
        bool TakeHitCore(HitInfo h)
        {
            if (!IsAlive || invuln > 0f) return false;

            // Mob de outro jogador: o dano vai pela rede
            if (remoteMob)
            {
                // Only the local attacker forwards damage for another player's mob. Local HP is
                // left to the network.
                Fighter mobAtk = h.attacker;
                if (mobAtk == null || !mobAtk.isLocal || WorldMode.I == null) return false;
                // The attacker's multipliers and crit are rolled here. The target's TakenOut,
                // shield and runes are not applied on this path.
                float sent = h.damage * mobAtk.DmgOut * mobAtk.weaponTierMult;
                if (mobAtk.CritOut > 0f && UnityEngine.Random.value < mobAtk.CritOut) sent *= mobAtk.critMult;
                // The rolled damage is sent through WorldMode.I.SendMobHit; the text shown below
                // is the sent number.
                WorldMode.I.SendMobHit(this, sent, h);
                CrowdLod.NoteHit(mobAtk, this);
                mobAtk.lastHitTime = Time.time;
                // Ult gain uses the raw damage: 0.9 per point, or 0.1 for ultimate hits.
                mobAtk.AddUlt(h.damage * (h.ultimate ? 0.1f : 0.9f));
                hitReact = 0.18f;
                flashTimer = 0.07f;
                Vector3 mobPos = transform.position + Vector3.up * 1.1f;
                Fx.Sparks(mobPos, h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : -facing, h.fxColor, h.heavy ? 14 : 8, 12f, 0.6f, 0.3f);
                Fx.Text(Mathf.RoundToInt(sent).ToString(), mobPos + Vector3.up * (0.8f + bodyRadius), h.heavy ? new Color(1f, 0.55f, 0.3f) : Color.white, 1f, 0.9f);
                Sfx.PlayHit(mobAtk, h.heavy, 0.75f);
                if (h.heavy) Fx.HitStop(0.05f, 0.04f);
                return true;
            }

            // Jogador remoto: ataque de mob local ou PvP vão pela rede
            if (remotePlayer)
            {
                // Remote players are not damaged locally. A local monster's attack is sent as a
                // mob attack; PvP goes through SendHit.
                Fighter pAtk = h.attacker;
                // Only non-remote monsters forward mob attacks, and only with a world mode
                // present.
                if (pAtk != null && pAtk.isMonster && !pAtk.remoteMob && WorldMode.I != null)
                {
                    WorldMode.I.SendMobAttack(pAtk, this, h);
                    hitReact = 0.18f;
                    flashTimer = 0.07f;
                    if (DistanceCull.Dist2(transform.position) < CrowdLod.RemoteFxRange * CrowdLod.RemoteFxRange)
                        Fx.Sparks(transform.position + Vector3.up * 1.1f, h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : -facing, h.fxColor, CrowdLod.War ? 4 : 8, 10f, 0.6f, 0.3f);
                    return true;
                }
                // PvP needs a local attacker and CanPvp; otherwise the hit does not land.
                if (pAtk == null || !pAtk.isLocal || WorldMode.I == null || !WorldMode.I.CanPvp(pAtk, this)) return false;
                // Same damage roll as for remote mobs, sent with knockback, launch and stun for
                // the other side to apply.
                float pDmg = h.damage * pAtk.DmgOut * pAtk.weaponTierMult;
                if (pAtk.CritOut > 0f && UnityEngine.Random.value < pAtk.CritOut) pDmg *= pAtk.critMult;
                WorldNet.I?.SendHit(netId, pDmg, h.knockback, h.launch, h.stun, h.heavy, h.ultimate, h.fxColor);
                CrowdLod.NoteHit(pAtk, this);
                pAtk.lastHitTime = Time.time;
                pAtk.AddUlt(h.damage * (h.ultimate ? 0.1f : 0.9f));
                hitReact = 0.18f;
                flashTimer = 0.07f;
                Vector3 pPos = transform.position + Vector3.up * 1.1f;
                Fx.Sparks(pPos, h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : -facing, h.fxColor, h.heavy ? 14 : 8, 12f, 0.6f, 0.3f);
                Fx.Text(Mathf.RoundToInt(pDmg).ToString(), pPos + Vector3.up * 0.9f, new Color(1f, 0.85f, 0.5f), 1f, 0.9f);
                Sfx.PlayHit(pAtk, h.heavy, 0.75f);
                return true;
            }

            // Contra-ataque: a janela consome o golpe
            if (counterWindow > 0f && onCounter != null && h.attacker != null)
            {
                // The callback is copied and both fields cleared first, so a re-entrant hit inside
                // the callback cannot trigger the counter again.
                var counter = onCounter;
                // The counter consumes the hit: no damage, no knockback.
                counterWindow = 0f;
                onCounter = null;
                counter(h.attacker);
                return false;
            }
            // preHit can cancel any hit that got past invulnerability and the counter.
            if (preHit != null && !preHit(h)) return false;

            // Example: 20 × DmgOut 1.2 = 24. At a target below 30% with executeBonus 0.5 that
            // becomes 36, a crit at 1.75 gives 63, and TakenOut 0.8 gives 50.4.
            float dmg = h.damage;
            bool crit = false;
            Fighter atk = h.attacker;
            if (atk != null)
            {
                // weaponTierMult scales the attacker's output together with DmgOut.
                dmg *= atk.DmgOut * atk.weaponTierMult;
                if (atk.executeBonus > 0f && HpFrac < 0.3f) dmg *= 1f + atk.executeBonus;
                // crit is remembered for the number colour and the crit impact later on.
                if (atk.CritOut > 0f && UnityEngine.Random.value < atk.CritOut) { dmg *= atk.critMult; crit = true; }
            }
            dmg *= TakenOut;
            // Only non-monster fighters get their weapon's incoming-damage factor.
            if (weapon != null && !isMonster) dmg *= weapon.IncomingMult(h, this);

            // The shield absorbs first. Example: shield 30 against 50 leaves 20 damage and breaks
            // the shield.
            if (Shielded && dmg > 0f)
            {
                float absorbed = Mathf.Min(shieldHp, dmg);
                shieldHp -= absorbed;
                dmg -= absorbed;
                using (NetSync.Local())
                    Fx.Sparks(transform.position + Vector3.up * 1.2f, h.knockback.sqrMagnitude > 0.01f ? -h.knockback.normalized : facing, new Color(0.7f, 0.9f, 1f), 6, 8f, 0.6f, 0.3f);
                // A broken shield sets shieldUntil to 0, so Shielded turns false even if time
                // remains.
                if (shieldHp <= 0f)
                {
                    shieldUntil = 0f;
                    Fx.Burst(transform.position + Vector3.up * 1.2f, new Color(0.7f, 0.9f, 1f), 14, 5f, 0.1f, 0.4f, 2f);
                    Sfx.Play(Snd.Shatter, 0.5f, 1.4f, 0f);
                }
            }

            hp -= dmg;
            // minHp keeps HP at or above that floor.
            if (minHp > 0f && hp < minHp) hp = minHp;
            // Training dummies refill to full once below 1 HP, so they never die.
            if (monsterDef != null && monsterDef.dummy && hp < 1f) hp = maxHp;
            // Weapon OnHurt hooks get the damage after the shield, for non-monsters only.
            if (weapon != null && !isMonster) weapon.OnHurt(dmg, h);
            if (SupProxy != null && !isMonster) SupProxy.OnHurt(dmg, h);
            // Resets the 4 s regeneration delay.
            lastHurtTime = Time.time;
            if (atk != null)
            {
                atk.lastHitTime = Time.time;
                // Lifesteal uses damage after the shield, capped at the attacker's maxHp.
                if (atk.StealOut > 0f && atk.IsAlive && !atk.Cursed) atk.hp = Mathf.Min(atk.maxHp, atk.hp + dmg * atk.StealOut);
            }

            // Knockback cresce com a vida perdida
            float knock = (1f + (1f - HpFrac) * 0.85f) * (1f - knockResist);
            // The base knockback factor grows with HP lost and shrinks with knockResist. Example:
            // HpFrac 0.4 and knockResist 0.2 give (1 + 0.6 × 0.85) × 0.8 ≈ 1.21. Super armor then
            // keeps a quarter.
            if (superArmor) knock *= 0.25f;
            // Monsters are blocked only by superArmor and stunImmune. Weapon and timed
            // crowd-control immunity count only for non-monsters.
            bool ccImm = superArmor || stunImmune || (!isMonster && AnyCcImmune);
            if (weapon != null && !isMonster) knock *= weapon.KnockMult;
            if (SupProxy != null && !isMonster) knock *= SupProxy.KnockMult;
            // The guard halves both knockback and stun.
            bool guarded = Time.time < ccGuardUntil;
            if (guarded) knock *= 0.5f;
            // Timed crowd-control immunity leaves non-monsters 15% of the knockback.
            if (!isMonster && Time.time < ccImmUntil) knock *= 0.15f;
            // The new knockback replaces most of the old: 25% of the previous push carries over.
            knockVel = h.knockback * knock + knockVel * 0.25f;
            // Launch sets vertical speed directly unless the target is immune.
            if (h.launch > 0f && !ccImm) vy = h.launch;
            if (!ccImm && h.stun > 0f)
            {
                // Stun keeps the longer value. Guarded targets take half.
                stunTimer = Mathf.Max(stunTimer, guarded ? h.stun * 0.5f : h.stun);
                // Only strong hits (knockback above 6 or stun above 0.3 s) interrupt the target's
                // weapon.
                if (h.knockback.magnitude > 6f || h.stun > 0.3f) weapon?.Interrupt();
            }
            // Fear and curse go to ApplyDread, which handles the monster and immunity rules.
            if (h.fear > 0f || h.curse > 0f) ApplyDread(h, stunImmune || AnyCcImmune);

            // Stored for kill credit from later true damage or wall slams.
            lastAttacker = h.attacker;
            lastAttackerTime = Time.time;
            // The victim gains ult from raw damage at 0.55 per point.
            AddUlt(h.damage * 0.55f);
            if (atk != null)
            {
                // damageDealt counts final damage after the shield.
                atk.damageDealt += dmg;
                HitDealt?.Invoke(atk, this, dmg);
                atk.AddUlt(h.damage * (h.ultimate ? 0.1f : 0.9f));
                // Ultimate hits never chain.
                if (atk.chainChance > 0f && !h.ultimate && UnityEngine.Random.value < atk.chainChance) ChainLightning(atk);
                // Runes are skipped entirely for attackers without any.
                if (atk.runeEls.Length != 0) ApplyRunes(atk, dmg, h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : -facing);
            }

            // hitReact and flashTimer drive the recoil tilt and flash in Animate.
            hitReact = 0.18f;
            flashTimer = 0.07f;
            Vector3 at = transform.position + Vector3.up * 1.1f;
            Vector3 dir = h.knockback.sqrMagnitude > 0.01f ? h.knockback.normalized : -facing;
            // Tells CrowdLod about the hit and asks whether this attacker/target pair gets full
            // effects.
            CrowdLod.NoteHit(atk, this);
            bool mine = CrowdLod.ScreenFx(atk, this);
            int frame = Time.frameCount;
            // First hit of a new frame resets the shared per-frame counters.
            if (frame != hitFxFrame) { hitFxFrame = frame; hitFxCount = 0; critFxCount = 0; }
            hitFxCount++;
            // Full sparks for the first 2 hits per frame in war, 3 otherwise. Hits up to the 8th
            // get a small spark, later ones none.
            bool fullFx = hitFxCount <= (CrowdLod.War ? 2 : 3);
            // The lite counter is raised for off-screen pairs and restored in finally even if an
            // effect call throws.
            if (!mine) CrowdLod.remoteLite++;
            try
            {
                if (fullFx)
                {
                    Fx.Sparks(at, dir, h.fxColor, h.heavy ? 18 : 9, h.heavy ? 18 : 12, 0.6f, 0.3f);
                    Fx.Burst(at, h.fxColor, h.heavy ? 10 : 4, 6f, 0.12f, 0.4f, 14f);
                }
                else if (hitFxCount <= 8) Fx.Sparks(at, dir, h.fxColor, 3, 12f, 0.6f, 0.3f);
            }
            finally
            {
                if (!mine) CrowdLod.remoteLite--;
            }

            // Number colour, first match: crit, ultimate, non-monster in Survivors, heavy, plain
            // white.
            Color numCol = crit ? new Color(1f, 0.9f, 0.15f) : h.ultimate ? new Color(1f, 0.85f, 0.2f)
                         : !isMonster && SurvivorsMode.Live ? new Color(1f, 0.35f, 0.35f)
                         : h.heavy ? new Color(1f, 0.55f, 0.3f) : Color.white;
            // Crits show the ✦ prefix and bigger, longer text.
            if (CrowdLod.ShowNumber(this, atk))
            {
                string num = Mathf.RoundToInt(dmg).ToString();
                Fx.Text(crit ? "✦" + num : num, at + Vector3.up * (0.8f + bodyRadius), numCol,
                        crit ? 1.7f : h.heavy || h.ultimate ? 1.35f : 1f, crit ? 1.25f : 0.9f);
            }
            // At most 2 crit impacts per frame across all fighters.
            if (crit && ++critFxCount <= 2) CritImpact(at, dir, h, atk);

            // Heavy and ultimate hits get a stronger stop and shake, and a ring when detail
            // allows.
            if (h.heavy || h.ultimate)
            {
                if (hitFxCount <= 4) HitSound(atk, true, isMonster ? 0.7f : 0.85f, mine);
                if (mine)
                {
                    Fx.HitStop(h.ultimate ? 0.11f : 0.075f, 0.04f);
                    Fx.Shake(h.ultimate ? 0.6f : 0.35f, 0.2f);
                }
                if (fullFx && (mine || !CrowdLod.War))
                    Fx.Ring(transform.position, 0.3f, h.fxColor, mine ? 18 : 8, 7f, 1f, 0.15f, 0.25f);
            }
            else
            {
                if (hitFxCount <= 4) HitSound(atk, false, isMonster ? 0.5f : 0.65f, mine);
                if (mine)
                {
                    Fx.HitStop(0.035f, 0.04f);
                    Fx.Shake(0.12f, 0.1f);
                }
            }

            // Death is checked last, after every effect and credit step has run.
            if (hp <= 0f) Die(h.attacker, h.knockback);
            return true;
        }

        void HitSound(Fighter atk, bool heavy, float vol, bool mine)
        {
            // Locally relevant hits use the attacker's own hit sound.
            if (mine) { Sfx.PlayHit(atk, heavy, vol); return; }
            // Remote hits fade with distance and are skipped below 5% volume.
            float rv = CrowdLod.RemoteVolume(transform.position, CrowdLod.RemoteSoundRange);
            if (rv <= 0.05f) return;
            bool blade = Sfx.IsBlade(atk);
            Sfx.PlayRemote(heavy ? (blade ? Snd.BladeHeavy : Snd.HeavyHit) : (blade ? Snd.BladeHit : Snd.Hit), vol * rv, 1f, 0.06f);
        }

        /// <summary>
        /// Finds the enemy of the attacker nearest to this fighter within 7 units (49 = 7²). This
        /// fighter is excluded.
        /// </summary>
        void ChainLightning(Fighter atk)
        {
            Fighter best = null;
            // Squared search radius, so only enemies closer than 7 units qualify.
            float bestD = 49f;
            foreach (var e in Combat.Enemies(atk))
            {
                if (e == this) continue;
                float d = (e.transform.position - transform.position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = e; }
            }
            Vector3 origin = transform.position + Vector3.up * 1.2f;
            // With no target, only a small spark plays and no damage is dealt.
            if (best == null)
            {
                Fx.Sparks(origin, Vector3.up, Storm.BoltColor, 4, 5f, 1f, 0.3f);
                return;
            }
            Fx.Lightning(origin, best.transform.position + Vector3.up * 1.2f, Storm.BoltColor, 0.05f, 5, 0.14f);
            Sfx.Play(Snd.Zap, 0.3f, 1.4f, 0.06f);
            // Fixed 8 × damageMult true damage. Example: damageMult 1.44 gives about 11.5.
            best.TakeTrueDamage(8f * atk.damageMult, atk, Storm.BoltColor, true);
        }

        public void TakeTrueDamage(float dmg, Fighter source, Color fxColor, bool showText = true)
        {
            // True damage skips invulnerability, shield, multipliers and knockback.
            if (!IsAlive) return;
            hp -= dmg;
            // The same HP floor as TakeHitCore.
            if (minHp > 0f && hp < minHp) hp = minHp;
            lastHurtTime = Time.time;
            flashTimer = 0.05f;
            if (showText && CrowdLod.ShowNumber(this, source))
                Fx.Text(Mathf.RoundToInt(dmg).ToString(), transform.position + Vector3.up * 2f, fxColor, 0.85f, 0.6f);
            // Without a source, kill credit goes to the last attacker if they hit within 5 s.
            if (hp <= 0f)
                Die(source ?? (Time.time - lastAttackerTime < 5f ? lastAttacker : null), Vector3.zero);
        }

        /// <summary>
        /// Unity's callback when the controller touches a collider during Move.
        /// </summary>
        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            // Dead fighters ignore contacts.
            if (!IsAlive) return;
            // Parede encostada no ar: habilita o wall-jump
            if ((SurvMove || WallMove) && !cc.isGrounded && Mathf.Abs(hit.normal.y) < 0.4f && hit.point.y > transform.position.y + 0.35f)
            {
                // A near-vertical surface touched above 0.35 units, while airborne in a wall-jump
                // mode, opens the 0.16 s wall-jump window.
                Vector3 wn = hit.normal;
                wn.y = 0f;
                // The flattened normal becomes the wall-jump push direction.
                if (wn.sqrMagnitude > 0.01f) { wallN = wn.normalized; wallT = 0.16f; }
            }
            // Below here, only arena walls affect knockback.
            if (hit.collider.GetComponentInParent<ArenaWall>() == null) return;
            // Contacts below 0.6 units are ignored, so kerbs and floor edges do not slam.
            if (hit.point.y < transform.position.y + 0.6f) return;
            Vector3 n = hit.normal;
            n.y = 0f;
            if (n.sqrMagnitude < 0.01f) return;
            n.Normalize();
            // Speed of the knockback into the wall, positive when moving into it.
            float into = -Vector3.Dot(knockVel, n);
            if (into <= 0f) return;
            // Faster than 7.5 units/s into the wall, outside Survivors and off cooldown, becomes a
            // slam.
            if (into > 7.5f && wallSlamCd <= 0f && !SurvivorsMode.Active)
            {
                WallSlam(n, into, hit.point);
                return;
            }
            // Otherwise the component pointing into the wall is removed, so the fighter slides
            // along it.
            knockVel += n * into;
        }

        void WallSlam(Vector3 normal, float speed, Vector3 point)
        {
            // Stops repeated contacts in following frames from slamming again within 0.5 s.
            wallSlamCd = 0.5f;
            bool electric = Storm.I != null && Storm.I.WallsElectrified;
            // Damage 5 + 0.65 × speed, plus 10 when walls are electrified. Example: speed 12 →
            // 12.8, or 22.8 electrified.
            float dmg = 5f + speed * 0.65f + (electric ? 10f : 0f);
            // Bounces off the wall at 22% speed with a small hop.
            knockVel = Vector3.Reflect(knockVel, normal) * 0.22f;
            vy = 4f;
            // Stun-immune fighters take damage but are not stunned or interrupted.
            if (!stunImmune && !AnyCcImmune)
            {
                stunTimer = Mathf.Max(stunTimer, 0.85f);
                weapon?.Interrupt();
            }
            hp -= dmg;
            flashTimer = 0.1f;
            hitReact = 0.3f;
            // The last attacker gets credit and ult only if they hit within 2.5 s.
            Fighter credit = Time.time - lastAttackerTime < 2.5f ? lastAttacker : null;
            if (credit != null)
            {
                credit.damageDealt += dmg;
                credit.AddUlt(dmg * 0.8f);
            }
            AddUlt(dmg * 0.4f);
            Color stone = VoxelFactory.Hex("8d8aa3");
            Fx.Burst(point + Vector3.up * 0.6f, stone, 26, 9f, 0.22f, 0.9f, 22f, 0.8f);
            Fx.Sparks(point + Vector3.up, normal, Color.white, 16, 16f, 0.9f, 0.3f);
            Fx.Ring(point, 0.2f, Color.white, 20, 9f, 1f, 0.18f, 0.3f);
            Fx.Text("ATORDOADO!", transform.position + Vector3.up * 2.6f, new Color(1f, 0.85f, 0.3f), 1.4f, 1.1f);
            Fx.Text(Mathf.RoundToInt(dmg).ToString(), transform.position + Vector3.up * 1.8f, new Color(1f, 0.5f, 0.3f), 1.3f, 0.9f);
            Fx.HitStop(0.12f, 0.04f);
            Fx.Shake(0.7f, 0.3f);
            Fx.Flash(Color.white, 0.25f);
            Sfx.Play(Snd.WallSlam, 1f, 1f, 0.06f);
            if (electric)
            {
                Fx.Lightning(point + Vector3.up * 8f, point + Vector3.up * 0.5f, Storm.BoltColor, 0.15f, 9, 0.18f);
                Sfx.Play(Snd.Zap, 0.9f, 1f, 0.06f);
                Fx.Text("ELETROCUTADO!", transform.position + Vector3.up * 3.2f, Storm.BoltColor, 1.1f, 1f);
            }
            // A lethal slam gives the killer credit and a push away from the wall.
            if (hp <= 0f) Die(credit, -normal * 10f);
        }

        void Die(Fighter killer, Vector3 impulse)
        {
            // A second call after death does nothing, so several lethal sources in one frame count
            // once.
            if (!IsAlive) return;
            // cheatDeath can cancel the death. HP is lifted to 1 if it was at or below zero.
            if (cheatDeath != null && cheatDeath())
            {
                if (hp <= 0f) hp = 1f;
                return;
            }
            // IsAlive is cleared before any callbacks, so re-entrant damage from them returns
            // early.
            IsAlive = false;
            hp = 0f;
            weapon?.ForceStop();
            // Kills count only for a different fighter.
            if (killer != null && killer != this) killer.kills++;
            bool mine = CrowdLod.ScreenFx(killer, this);
            Fx.Shatter(model, impulse * 0.6f + knockVel * 0.5f);
            // Reduced burst and ring only for off-screen deaths during war.
            bool lite = !mine && CrowdLod.War;
            Fx.Burst(transform.position + Vector3.up, teamColor, lite ? 10 : 30, 10f, 0.16f, 1f, 14f);
            Fx.Ring(transform.position, 0.3f, teamColor, lite ? 14 : 40, 14f, 0.6f, 0.25f, 0.5f);
            if (mine)
            {
                Fx.Shake(0.8f, 0.35f);
                Fx.HitStop(0.18f, 0.02f);
                if (isMonster) Sfx.Play(Snd.Poof, 0.5f, 1f, 0.12f);
                else
                {
                    Sfx.Play(Snd.Shatter, 1f, 1f, 0.06f);
                    Sfx.Play(Snd.HeavyHit, 0.8f, 0.7f, 0.06f);
                }
            }
            else
            {
                float rv = CrowdLod.RemoteVolume(transform.position, CrowdLod.RemoteSoundRange * 1.5f);
                if (rv > 0.05f)
                {
                    if (isMonster) Sfx.PlayRemote(Snd.Poof, 0.5f * rv, 1f, 0.12f);
                    else Sfx.PlayRemote(Snd.Shatter, 0.8f * rv, 1f, 0.06f);
                }
            }
            // The model, aura, ice and controller are disabled, not destroyed.
            model.root.gameObject.SetActive(false);
            if (auraRoot) auraRoot.gameObject.SetActive(false);
            if (iceBlock != null) { Destroy(iceBlock); iceBlock = null; }
            frozenT = 0f;
            // With the controller off, Update exits at its IsAlive check and Move is never called.
            cc.enabled = false;
            // The match manager is notified before the static Died event.
            MatchManager.I?.OnFighterDied(this, killer);
            Died?.Invoke(this, killer);
            var ring = transform.Find("TeamRing");
            if (ring) ring.gameObject.SetActive(false);
        }

        // ---------- Boneco de rede ----------
        public void SetupPuppet()
        {
            // Switches Update to PuppetUpdate and disables the controller; position then comes
            // only from snapshots.
            puppet = true;
            cc.enabled = false;
        }

        /// <summary>
        /// Applies one network snapshot. The first one snaps the position; later ones set targets
        /// that PuppetUpdate eases toward.
        /// </summary>
        public void ApplyNet(Vector3 pos, float yaw, Vector3 vel, float vertVel, bool grounded, bool stunned, bool posed,
                             Vector3 armR, Vector3 armL, Vector3 torso, float newHp, float newUlt, float cd0, float cd1,
                             float dodge, bool alive)
        {
            // The first snapshot places the puppet directly, so it does not slide in from the
            // spawn point.
            if (!hasNet)
            {
                transform.position = pos;
                hasNet = true;
            }
            netPos = pos;
            netYaw = yaw;
            netVel = vel;
            netVy = vertVel;
            netGrounded = grounded;
            netStunned = stunned;
            netT = Time.time;
            // A drop in HP plays the hit reaction, because remote damage never runs TakeHitCore
            // here.
            if (newHp < hp - 0.01f) { hitReact = 0.18f; flashTimer = 0.07f; }
            hp = newHp;
            ult = newUlt;
            if (weapon != null)
            {
                weapon.cooldown[0] = cd0;
                weapon.cooldown[1] = cd1;
            }
            // Cooldowns and dodge cooldown are overwritten as received, for HUD display.
            dodgeCd = dodge;
            // Stun is refreshed to 0.2 s by each stunned snapshot, so it lapses shortly after the
            // flag stops arriving.
            stunTimer = stunned ? 0.2f : 0f;
            if (posed)
            {
                // The pose is re-applied only when it is new or any angle changed, so its blend is
                // not restarted every snapshot.
                if (!hasPose || armR != poseArmRE || armL != poseArmLE || torso != poseTorsoE) Pose(armR, armL, torso, 30f);
            }
            else if (hasPose) ClearPose();
            // A dead state from the network hides the puppet without the local death flow.
            if (!alive && IsAlive) PuppetKill();
        }

        /// <summary>
        /// Counts down the reaction timers, eases toward an extrapolated position and animates from
        /// network data.
        /// </summary>
        void PuppetUpdate(float dt)
        {
            hitReact -= dt;
            flashTimer -= dt;
            stunTimer -= dt;
            // Remote players lead by the time since the last snapshot, capped at 0.35 s, plus
            // 0.05. Example: 0.1 s old at 5 units/s aims 0.75 units ahead.
            float lead = remotePlayer ? Mathf.Min(Mathf.Max(0f, Time.time - netT), 0.35f) + 0.05f : 0.05f;
            Vector3 target = netPos + netVel * lead;
            // Frame-rate-independent smoothing at rate 18 toward the target.
            transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-dt * 18f));
            facing = Quaternion.Euler(0f, netYaw, 0f) * Vector3.forward;
            Animate(dt, netVel, netGrounded, netVy);
        }

        public void PuppetRevive()
        {
            // Only dead puppets revive. This restores the flag and the model root.
            if (IsAlive) return;
            IsAlive = true;
            model.root.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unlike Die, this fires no events, gives no credit and plays no effects. It also removes
        /// the fighter from camera targets.
        /// </summary>
        public void PuppetKill()
        {
            IsAlive = false;
            hp = 0f;
            model.root.gameObject.SetActive(false);
            if (auraRoot) auraRoot.gameObject.SetActive(false);
            var ring = transform.Find("TeamRing");
            if (ring) ring.gameObject.SetActive(false);
            CameraRig.I?.targets.Remove(transform);
        }

        /// <summary>
        /// Stores Euler angles for ApplyNet's comparisons and quaternions for Animate. speed
        /// becomes the blend rate.
        /// </summary>
        public void Pose(Vector3 armR, Vector3 armL, Vector3 torso, float speed = 22f)
        {
            poseArmRE = armR;
            poseArmLE = armL;
            poseTorsoE = torso;
            poseArmR = Quaternion.Euler(armR);
            poseArmL = Quaternion.Euler(armL);
            poseTorso = Quaternion.Euler(torso);
            poseSpeed = speed;
            hasPose = true;
        }

        /// <summary>
        /// Animate then returns to the procedural arm and torso poses.
        /// </summary>
        public void ClearPose() { hasPose = false; }

        /// <summary>
        /// Scales the ice cluster (1 at 0.45) and raises the damage number height.
        /// </summary>
        public float bodyRadius = 0.45f;
        public int level = 1;
        /// <summary>Altura do assento ao sentar.</summary>
        public float sitHeight = 0.5f;
        /// <summary>
        /// Multiplies this fighter's outgoing damage together with DmgOut.
        /// </summary>
        public float weaponTierMult = 1f;
        /// <summary>
        /// Element per rune, indexed in parallel with runePow and runeChance.
        /// </summary>
        public Element[] runeEls = new Element[0];
        public float[] runePow = new float[0], runeChance = new float[0];

        // Modo sobrevivência: deslize + wall-slide
        Vector3 SurvivorsMotion(Vector3 want, bool canControl, float dt)
        {
            // Adds press-to-slide and wall sliding, and eases horizontal velocity with
            // mode-specific acceleration. It returns the velocity used for Move.
            bool grounded = cc.isGrounded;
            // The slide starts only on a fresh press, so holding the button does not chain slides.
            bool slidePress = cmd.slide && !slideHeld;
            slideHeld = cmd.slide;
            if (slidePress && canControl && grounded && slideT <= 0f && slideCd <= 0f && !swimming && !mounted)
            {
                // Slide direction: input if strong, else current velocity, else facing, flattened.
                Vector3 dir = Combat.Flat(want.sqrMagnitude > 0.5f ? want : survVel.sqrMagnitude > 0.5f ? survVel : facing);
                if (dir.sqrMagnitude > 0.01f)
                {
                    slideDir = dir.normalized;
                    float baseSpeed = weapon != null ? weapon.MoveSpeed * MoveOut : 7f;
                    // Starts at least 1.75 × the base speed plus 2. Example: base 6 gives 12.5.
                    slideSpeed = Mathf.Max(survVel.magnitude, baseSpeed) * 1.75f + 2f;
                    // The 0.7 s cooldown starts with the slide.
                    slideT = SlideDur;
                    slideCd = 0.7f;
                    slideFx = 0f;
                    if (StepSounds) Sfx.Play(Snd.Dash, 0.3f, 1.25f, 0.06f);
                    Fx.Burst(transform.position + Vector3.up * 0.1f, VoxelFactory.Hex("e8e2d0"), 8, 3f, 0.1f, 0.4f, 2f);
                }
            }
            if (slideT > 0f)
            {
                slideT -= dt;
                // Leaving the ground for more than 0.25 s ends the slide.
                if (!grounded && airTime > 0.25f) slideT = 0f;
                // Input bends the slide direction gradually, at about 2.2 per second.
                if (want.sqrMagnitude > 0.1f)
                    slideDir = Vector3.Slerp(slideDir, Combat.Flat(want).normalized, dt * 2.2f).normalized;
                float k = Mathf.Clamp01(slideT / SlideDur);
                // Speed eases from 100% to 55% as the slide runs out: halfway through (k 0.5)
                // gives about 66%.
                float spd = slideSpeed * Mathf.Lerp(0.55f, 1f, k * k);
                survVel = slideDir * spd;
                facing = slideDir;
                slideFx -= dt;
                if (slideFx <= 0f)
                {
                    slideFx = 0.035f;
                    Fx.Mote(transform.position + Vector3.up * 0.08f + slideDir * 0.4f + UnityEngine.Random.insideUnitSphere * 0.15f,
                            -slideDir * 1.2f + Vector3.up * 1.4f, VoxelFactory.Hex("efe6cf"), VoxelFactory.Hex("b8ab90"), 0.12f, 0.4f, 0f);
                }
                wallSliding = false;
                return survVel;
            }
            // Strong grip on the ground (62 steering, 48 stopping), weaker in the air (24), and
            // only 4 right after a wall jump.
            float accel = grounded ? (want.sqrMagnitude > 0.01f ? 62f : 48f) : (wallJumpLock > 0f ? 4f : 24f);
            // Without input in the air the fighter barely slows (6), keeping momentum.
            if (!grounded && want.sqrMagnitude < 0.01f) accel = 6f;
            survVel = Vector3.MoveTowards(survVel, want, accel * dt);
            // Wall slide: falling, a recent wall contact, and input pushing into the wall with a
            // dot product above 0.3.
            wallSliding = !grounded && wallT > 0f && vy < 0f && want.sqrMagnitude > 0.01f && Vector3.Dot(want.normalized, -wallN) > 0.3f;
            if (wallSliding)
            {
                facing = wallN;
                wallFx -= dt;
                if (wallFx <= 0f)
                {
                    wallFx = 0.06f;
                    Fx.Mote(transform.position + Vector3.up * 1.1f - wallN * 0.3f, Vector3.up * 0.8f + wallN * 0.6f,
                            VoxelFactory.Hex("efe6cf"), VoxelFactory.Hex("b8ab90"), 0.1f, 0.35f, 0f);
                }
            }
            return survVel;
        }

        // ---------- Animação procedural ----------
        void Animate(float dt, Vector3 moveVel, bool grounded, float vertVel)
        {
            // Each animation layer's later overrides beat earlier ones, and the emote layer runs
            // last.
            if (model == null) return;
            // Culled models skip animation but still count down the warning timer.
            if (visLod != null && visLod.Culled)
            {
                warnTimer -= dt;
                animAcc = 0f;
                animSkipFrame = Time.frameCount;
                return;
            }
            // LOD: remotos distantes animam a cada N quadros, acumulando o dt
            if (!isLocal && !isBoss && visLod != null)
            {
                // Distant remote fighters animate every N frames. The entity-ID hash spreads them
                // across frames.
                int interval = CrowdLod.AnimInterval(visLod.LastDist2, visLod.Visible);
                animAcc += dt;
                if (interval > 1 && (Time.frameCount + (GetEntityId().GetHashCode() & 1023)) % interval != 0)
                {
                    animSkipFrame = Time.frameCount;
                    return;
                }
                // The skipped time is applied at once, capped at 0.2 s to avoid large jumps.
                dt = Mathf.Min(animAcc, 0.2f);
                animAcc = 0f;
            }

            if (facing.sqrMagnitude > 0.001f)
            {
                // When tilted, the untilted base is slerped and the tilt applied after, so tilt
                // does not accumulate.
                bool tilted = Quaternion.Angle(flyTilt, Quaternion.identity) > 0.05f;
                Quaternion baseRot = tilted ? flyBaseRot : model.root.rotation;
                // Body turn rate is 25 while posed and 15 otherwise.
                baseRot = Quaternion.Slerp(baseRot, Quaternion.LookRotation(facing) * Quaternion.Euler(0f, modelYawOffset, 0f),
                                           1f - Mathf.Exp(-dt * (hasPose ? 25f : 15f)));
                flyBaseRot = baseRot;
                model.root.rotation = tilted ? baseRot * flyTilt : baseRot;
            }

            // Horizontal speed only, scaled by animSpeedMul.
            float speed = new Vector3(moveVel.x, 0f, moveVel.z).magnitude * animSpeedMul;
            // blend reaches 1 at 6 units/s.
            moveBlend = Mathf.Lerp(moveBlend, Mathf.Clamp01(speed / 6f), 1f - Mathf.Exp(-dt * 7f));
            float blend = moveBlend;
            // run ramps from 0 at 3.5 units/s to 1 at 6.5.
            float run = Mathf.Clamp01((speed - 3.5f) / 3f);
            // At 6 units/s the phase advances about 3.4 + 7.5 = 10.9 rad/s (times animRate).
            walkPhase += dt * (3.4f + speed * 1.25f) * Mathf.Lerp(0.6f, 1f, blend) * animRate;
            // Leg swing amplitude grows from 26° walking to 44° running.
            float swing = Mathf.Sin(walkPhase) * Mathf.Lerp(26f, 44f, run) * blend;
            // While posed during a basic attack, the blend rate scales with AtkSpeedOut^1.4.
            // Example: 2 gives about 2.64×.
            float lerp = 1f - Mathf.Exp(-dt * (hasPose ? poseSpeed * (weapon != null && weapon.BasicActive ? Mathf.Pow(AtkSpeedOut, 1.4f) : 1f) : 16f));
            bool swimAnim = (swimming && !grounded) || (diving && !grounded);
            bool wingAnim = WingFly && !grounded;
            // Airborne needs rising faster than 1 or more than 0.12 s of air, and not swimming or
            // wing flight.
            bool airborne = !grounded && (vertVel > 1f || airTime > 0.12f) && !swimAnim && !wingAnim;
            landSquash = Mathf.MoveTowards(landSquash, 0f, dt * 5f);
            jumpSpin = Mathf.MoveTowards(jumpSpin, 0f, dt * 2.2f);
            bool stunned = stunTimer > 0f;
            // Rise fraction, full at 8 units/s upward, used to bend the legs and arms.
            float rise = Mathf.Clamp01(vertVel / 8f);

            // Pernas
            Quaternion legL = airborne ? Quaternion.Euler(Mathf.Lerp(-25f, -70f, rise), 0f, -4f) : Quaternion.Euler(swing, 0f, 0f);
            // The legs in order: airborne or walk, combat-pose stance, sitting, mounted, wing
            // flight, then dive or swim, then slide or wall slide. Later matches replace earlier
            // ones.
            Quaternion legR = airborne ? Quaternion.Euler(Mathf.Lerp(10f, -15f, rise), 0f, 4f) : Quaternion.Euler(-swing, 0f, 0f);
            // With a combat pose on the ground, the legs walk when moving and take a braced stance
            // when standing.
            if (hasPose && !airborne)
            {
                if (blend > 0.25f && speed > 0.6f)
                {
                    legL = Quaternion.Euler(swing, 0f, -2f);
                    legR = Quaternion.Euler(-swing, 0f, 2f);
                }
                else
                {
                    legL = Quaternion.Euler(-25f + swing * 0.3f, 0f, -6f);
                    legR = Quaternion.Euler(18f, 0f, 6f);
                }
            }
            // Sitting and mounted leg poses override the walk and stance poses.
            if (sitting)
            {
                legL = Quaternion.Euler(-88f, 0f, -4f);
                legR = Quaternion.Euler(-88f, 0f, 4f);
            }
            if (mounted && !swimming && !surfing)
            {
                legL = Quaternion.Euler(-62f, 0f, -32f);
                legR = Quaternion.Euler(-62f, 0f, 32f);
            }
            if (wingAnim && !hasPose)
            {
                float drift = Mathf.Sin(Time.time * 1.2f) * 3.5f;
                float fwd = blend * 12f;
                legL = Quaternion.Euler(fwd - 4f + drift, 0f, -3f);
                legR = Quaternion.Euler(fwd + 2f - drift, 0f, 3f);
            }
            // Dive strokes play when moving or pushing up or down. Otherwise the legs drift
            // gently.
            bool diveAnim = diving && !grounded;
            bool diveStroke = diveAnim && (blend > 0.1f || Mathf.Abs(diveInput) > 0.2f);
            if (diveAnim)
            {
                if (diveStroke)
                {
                    swimPhase += dt * (2.4f + speed * 0.5f);
                    float kick = 0.5f + 0.5f * Mathf.Cos(swimPhase);
                    legL = Quaternion.Euler(22f + kick * 38f, 0f, -(4f + kick * 34f));
                    legR = Quaternion.Euler(22f + kick * 38f, 0f, 4f + kick * 34f);
                }
                else
                {
                    float drift = Mathf.Sin(Time.time * 2.2f) * 8f;
                    legL = Quaternion.Euler(8f + drift, 0f, -6f);
                    legR = Quaternion.Euler(8f - drift, 0f, 6f);
                }
            }
            else if (swimAnim)
            {
                swimPhase += dt * (3f + speed * 1.2f);
                float kick = Mathf.Sin(swimPhase * 3f) * 34f;
                legL = Quaternion.Euler(20f + kick, 0f, -4f);
                legR = Quaternion.Euler(20f - kick, 0f, 4f);
            }
            // Slide and wall slide take final priority for the legs.
            if (slideT > 0f)
            {
                legL = Quaternion.Euler(-84f, 0f, -8f);
                legR = Quaternion.Euler(-24f, 0f, 10f);
            }
            else if (wallSliding)
            {
                legL = Quaternion.Euler(-48f, 0f, -10f);
                legR = Quaternion.Euler(-12f, 0f, 12f);
            }
            // During slides the legs blend at least 45% per frame, so they reach the pose quickly.
            float legK = slideT > 0f ? Mathf.Max(lerp, 0.45f) : lerp;
            model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, legL, legK);
            model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, legR, legK);

            // Busy or aiming while posed keeps the fighter in combat stance for 5 s.
            if (hasPose && weapon != null && (weapon.Busy || (isLocal && KeyboardBrain.Aiming))) lastCombatPose = Time.time;

            // Pose ociosa: parado, fora de combate por 5s
            bool idle = IdlePoses.Enabled && idlePose > 0 && !isMonster && !hasPose && blend < 0.05f && grounded && !airborne
                        && !swimming && !diving && !mounted && !sitting && emoteId < 0 && !holdingTool
                        && Time.time - Mathf.Max(lastCombatPose, Mathf.Max(lastHitTime, lastHurtTime)) > 5f;
            // Seconds spent standing idle.
            idleStill = idle ? idleStill + dt : 0f;
            // Fades in at 1.8 per second after 1 s still, and out at 6 per second.
            idlePoseW = Mathf.MoveTowards(idlePoseW, idle && idleStill > 1f ? 1f : 0f, dt * (idle ? 1.8f : 6f));

            // Braços e tronco
            Quaternion armR, armL, torso;
            // Arms and torso chain: dive, swim, pose, mounted, sitting, then default walk or idle.
            if (diveAnim && !hasPose)
            {
                float t = Time.time;
                if (diveStroke)
                {
                    float reach = 0.5f - 0.5f * Mathf.Cos(swimPhase);
                    float pull = Mathf.Max(0f, Mathf.Sin(swimPhase - 1.2f)) * 40f;
                    armR = Quaternion.Euler(Mathf.Lerp(-168f, -82f, reach) + pull, 0f, Mathf.Lerp(6f, 78f, reach));
                    armL = Quaternion.Euler(Mathf.Lerp(-168f, -82f, reach) + pull, 0f, -Mathf.Lerp(6f, 78f, reach));
                    float pitch = diveInput > 0.2f && blend < 0.3f ? 12f : diveInput < -0.2f ? 78f : 62f;
                    float roll = Mathf.Sin(swimPhase) * 4f;
                    torso = Quaternion.Euler(pitch + roll, 0f, 0f);
                }
                else
                {
                    float sway = Mathf.Sin(t * 1.2f);
                    armR = Quaternion.Euler(sway * 7f - 8f, 0f, 14f + Mathf.Sin(t * 1.7f) * 5f);
                    armL = Quaternion.Euler(-sway * 7f - 8f, 0f, -14f - Mathf.Sin(t * 1.7f + 1f) * 5f);
                    torso = Quaternion.Euler(6f + Mathf.Sin(t * 0.9f) * 4f, Mathf.Sin(t * 0.6f) * 3f, Mathf.Sin(t * 0.7f) * 3f);
                }
            }
            else if (swimAnim && !hasPose)
            {
                float ph = swimPhase;
                if (blend > 0.1f)
                {
                    // Crawl: braços alternados, respingo a cada braçada
                    float strokeR = Mathf.Repeat(ph * Mathf.Rad2Deg * 0.5f, 360f);
                    // The left arm is half a stroke (180°) behind the right.
                    float strokeL = Mathf.Repeat(strokeR + 180f, 360f);
                    float liftR = Mathf.Max(0f, Mathf.Sin(strokeR * Mathf.Deg2Rad));
                    float liftL = Mathf.Max(0f, Mathf.Sin(strokeL * Mathf.Deg2Rad));
                    armR = Quaternion.Euler(strokeR, 0f, 10f + liftR * 38f);
                    armL = Quaternion.Euler(strokeL, 0f, -10f - liftL * 38f);
                    float sway = Mathf.Sin(strokeR * Mathf.Deg2Rad) * 24f;
                    torso = Quaternion.Euler(72f + Mathf.Sin(ph * 2f) * 4f, sway * 0.5f, sway);
                    // The previous frame's stroke angle is rebuilt to detect crossing 180° or
                    // wrapping past 0°, which triggers a splash.
                    float prev = Mathf.Repeat(strokeR - dt * (3f + speed * 1.2f) * Mathf.Rad2Deg * 0.5f, 360f);
                    if ((prev < 180f && strokeR >= 180f) || (prev > strokeR && strokeR < 20f))
                    {
                        using (NetSync.Local())
                        {
                            Vector3 fwd = transform.forward;
                            Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
                            Vector3 splash = transform.position + fwd * 0.9f + side * (strokeR >= 180f ? -0.35f : 0.35f) + Vector3.up * 0.55f;
                            for (int i = 0; i < 9; i++)
                                Fx.Mote(splash + UnityEngine.Random.insideUnitSphere * 0.15f,
                                        new Vector3(UnityEngine.Random.Range(-1.4f, 1.4f), UnityEngine.Random.Range(2.2f, 3.8f), UnityEngine.Random.Range(-1.4f, 1.4f)) + fwd * 0.8f,
                                        Color.white, new Color(0.7f, 0.9f, 1f), UnityEngine.Random.Range(0.06f, 0.12f), 0.45f, 9f);
                        }
                    }
                    // Wake particles every 0.06 s.
                    swimFx -= dt;
                    if (swimFx <= 0f)
                    {
                        swimFx = 0.06f;
                        using (NetSync.Local())
                        {
                            Vector3 fwd = transform.forward;
                            Fx.Mote(transform.position - fwd * 0.9f + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.25f,
                                    new Vector3(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(1.2f, 2.2f), UnityEngine.Random.Range(-0.6f, 0.6f)) - fwd * 0.8f,
                                    Color.white, new Color(0.75f, 0.92f, 1f), UnityEngine.Random.Range(0.05f, 0.1f), 0.35f, 9f);
                            // Drips from whichever hand is in the air half of the stroke, only
                            // when above waist height.
                            Transform hand = strokeR > 0f && strokeR < 180f ? model.handR : model.handL;
                            if (hand != null && hand.position.y > transform.position.y + 0.6f)
                                Fx.Mote(hand.position, new Vector3(0f, -1.5f, 0f), Color.white, new Color(0.7f, 0.9f, 1f), 0.06f, 0.3f, 9f);
                        }
                    }
                }
                else
                {
                    float t = Time.time;
                    float tread = Mathf.Sin(t * 3.2f);
                    armR = Quaternion.Euler(-30f + tread * 8f, tread * 25f, 38f);
                    armL = Quaternion.Euler(-30f - tread * 8f, -tread * 25f, -38f);
                    torso = Quaternion.Euler(10f + Mathf.Sin(t * 1.1f) * 3f, 0f, Mathf.Sin(t * 0.8f) * 3f);
                }
            }
            else if (hasPose)
            {
                armR = poseArmR;
                armL = poseArmL;
                torso = poseTorso;
            }
            else if (mounted)
            {
                float rein = Mathf.Sin(walkPhase * 2f) * 4f * blend;
                armR = Quaternion.Euler(-48f + rein, 0f, 8f);
                armL = Quaternion.Euler(-48f - rein, 0f, -8f);
                torso = Quaternion.Euler(6f + blend * 10f, 0f, 0f);
            }
            else if (sitting)
            {
                float breath = Mathf.Sin(Time.time * 1.6f) * 2f;
                armR = Quaternion.Euler(-35f + breath, 0f, 6f);
                armL = Quaternion.Euler(-35f - breath, 0f, -6f);
                torso = Quaternion.Euler(-3f + breath * 0.5f, 0f, 0f);
            }
            else
            {
                // Default walk: arms swing forward less (×0.8 walking, ×0.55 running) than
                // backward, with a forward lean.
                float t = Time.time;
                float still = 1f - blend;
                float idleSway = Mathf.Sin(t * 1.3f) * 3f * still;
                float lean = Mathf.Lerp(4f, 26f, run) * blend;
                float fwdScale = Mathf.Lerp(0.8f, 0.55f, run);
                // Only the forward half of the swing is scaled.
                float swingR = swing > 0f ? swing * fwdScale : swing;
                float swingL = -swing > 0f ? -swing * fwdScale : -swing;
                armR = Quaternion.Euler(swingR - lean + idleSway, 0f, 6f + 2f * run * blend);
                armL = Quaternion.Euler(swingL - lean - idleSway, 0f, -6f - 2f * run * blend);
                float breath = Mathf.Sin(t * 2.2f) * 1.6f * (0.4f + still * 0.6f);
                torso = Quaternion.Euler(blend * Mathf.Lerp(4f, 11f, run) + breath, -Mathf.Sin(walkPhase) * 2.5f * blend, 0f);
                bool combat = t - Mathf.Max(lastCombatPose, Mathf.Max(lastHitTime, lastHurtTime)) < 5f;
                // Postura da arma quando parado
                if (weapon != null && !isMonster && weapon.StancePose(combat, t, out Vector3 sArmR, out Vector3 sArmL, out Vector3 sTorso))
                {
                    // Weapon stance weight follows stillness. The right arm keeps at least 35% so
                    // the weapon stays held.
                    float w = Mathf.Clamp01(still * 1.4f);
                    armR = Quaternion.Slerp(armR, Quaternion.Euler(sArmR), Mathf.Max(w, 0.35f));
                    armL = Quaternion.Slerp(armL, Quaternion.Euler(sArmL), w);
                    torso = Quaternion.Slerp(torso, Quaternion.Euler(sTorso), w);
                    // Legs spread only on the ground, when above 0.5°.
                    float spread = weapon.StanceLegSpread(combat) * w;
                    if (spread > 0.5f && grounded)
                    {
                        model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(0f, 0f, -spread), lerp);
                        model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(0f, 0f, spread), lerp);
                    }
                    // Legs set by the stance overlay the spread, weighted by stillness.
                    if (grounded && w > 0.01f && weapon.StanceLegs(combat, t, out Vector3 sLegL, out Vector3 sLegR))
                    {
                        model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(sLegL), lerp * w);
                        model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(sLegR), lerp * w);
                    }
                }
                // Idle pose weight is smoothed, and it also supplies idleHead for later.
                if (idlePoseW > 0.001f && IdlePoses.Get(idlePose, t, out Vector3 iArmR, out Vector3 iArmL, out Vector3 iTorso, out Vector3 iLegL, out Vector3 iLegR, out idleHead))
                {
                    float w = Mathf.SmoothStep(0f, 1f, idlePoseW);
                    armR = Quaternion.Slerp(armR, Quaternion.Euler(iArmR), w);
                    armL = Quaternion.Slerp(armL, Quaternion.Euler(iArmL), w);
                    torso = Quaternion.Slerp(torso, Quaternion.Euler(iTorso), w);
                    model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(iLegL), w);
                    model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(iLegR), w);
                }
            }
            // Airborne arm and torso poses override the ground poses.
            if (airborne && !hasPose && !swimming && !mounted)
            {
                armR = Quaternion.Euler(Mathf.Lerp(-40f, -150f, rise), 0f, 25f);
                armL = Quaternion.Euler(Mathf.Lerp(-40f, -150f, rise), 0f, -25f);
                torso = Quaternion.Euler(Mathf.Lerp(8f, -6f, rise), 0f, 0f);
            }
            // Wing flight arm pitch follows a smoothed vertical speed, clamped to ±4.
            if (wingAnim && !hasPose && !swimming)
            {
                wingUpPose = Mathf.Lerp(wingUpPose, Mathf.Clamp(vertVel, -4f, 4f), 1f - Mathf.Exp(-dt * 5f));
                float pitch = wingUpPose * 1.6f;
                armR = Quaternion.Euler(pitch, 0f, 6f);
                armL = Quaternion.Euler(pitch, 0f, -6f);
                torso = Quaternion.Euler(blend * 5f, 0f, 0f);
            }
            // Slide and wall slide take final priority for arms and torso.
            if (slideT > 0f && !hasPose)
            {
                armL = Quaternion.Euler(38f, 0f, -52f);
                armR = Quaternion.Euler(-62f, 0f, 38f);
                torso = Quaternion.Euler(-24f, 0f, 0f);
            }
            else if (wallSliding && !hasPose)
            {
                armL = Quaternion.Euler(-150f, 0f, -18f);
                armR = Quaternion.Euler(-40f, 0f, 30f);
                torso = Quaternion.Euler(10f, 0f, 0f);
            }
            // Hit recoil leans back up to 28°, shrinking as hitReact runs down.
            if (hitReact > 0f) torso *= Quaternion.Euler(-28f * (hitReact / 0.18f), 0f, 0f);
            // The stun wobble is applied on top of whatever torso pose was chosen.
            if (stunned) torso *= Quaternion.Euler(Mathf.Sin(Time.time * 9f) * 8f, 0f, Mathf.Cos(Time.time * 7f) * 10f);
            // One blend applies this frame's arm and torso targets.
            model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, armR, lerp);
            model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, armL, lerp);
            model.torso.localRotation = Quaternion.Slerp(model.torso.localRotation, torso, lerp);

            // Quadril: balanço do passo, agachamento do pouso e do deslize
            float wave = Mathf.Sin(walkPhase);
            // Bob ranges from −0.4 to +0.6 of its amplitude, bigger when running.
            float bobY = grounded ? (wave * wave - 0.4f) * Mathf.Lerp(0.045f, 0.09f, Mathf.Clamp01((speed - 3.5f) / 3f)) * blend : 0f;
            float bobX = grounded && !hasPose ? wave * 0.008f * blend : 0f;
            // Floating models bob on their own sine, ignoring steps.
            if (model.floatBob > 0f) bobY = Mathf.Sin(Time.time * 2.2f) * model.floatBob;
            // Hips dip 0.06 when posed and up to 0.12 on a landing squash.
            float hipY = sitting ? sitHeight : model.hipsY + bobY - (hasPose ? 0.06f : 0f) - landSquash * 0.12f;
            // Mounted hips follow the seat and mount bob instead.
            if (mounted && !swimming) hipY = model.hipsY + mountSeat + mountBob;
            // Slide crouch eases in at 12 per second and out at 6, dropping the hips up to 0.42.
            slideLow = Mathf.MoveTowards(slideLow, slideT > 0f ? 1f : 0f, dt * (slideT > 0f ? 12f : 6f));
            if (slideLow > 0f) hipY -= slideLow * 0.42f;
            model.hips.localPosition = new Vector3(bobX, hipY, 0f);

            // Blob models squash and stretch twice per step cycle.
            if (model.blob)
            {
                float squish = Mathf.Sin(walkPhase * 2f) * (0.06f + 0.12f * blend);
                model.torso.localScale = new Vector3(1f + squish, 1f - squish, 1f + squish);
            }
            // Wings flap faster and wider while posed.
            if (model.wingL != null)
            {
                float flap = Mathf.Sin(Time.time * (hasPose ? 9f : 3f)) * (hasPose ? 35f : 14f);
                model.wingL.localRotation = Quaternion.Euler(0f, 0f, 20f + flap);
                model.wingR.localRotation = Quaternion.Euler(0f, 0f, -20f - flap);
            }
            if (model.tail != null)
                model.tail.localRotation = Quaternion.Euler(-10f, Mathf.Sin(Time.time * 2.5f + walkPhase * 0.3f) * 18f, 0f);

            // Stunned heads wobble. The idle pose head blends in only when not stunned.
            Quaternion headTgt = stunned ? Quaternion.Euler(15f, 0f, Mathf.Sin(Time.time * 6f) * 15f) : Quaternion.Euler(-4f, 0f, 0f);
            if (!stunned && idlePoseW > 0.001f)
                headTgt = Quaternion.Slerp(headTgt, Quaternion.Euler(idleHead), Mathf.SmoothStep(0f, 1f, idlePoseW));
            model.head.localRotation = Quaternion.Slerp(model.head.localRotation, headTgt, lerp);

            // Pose ociosa esconde a arma
            bool hideWeapon = idlePoseW > 0.35f;
            // The weapon hides above 35% idle pose weight. Sockets are rescaled only when this
            // state changes.
            if (hideWeapon != poseHidWeapon)
            {
                poseHidWeapon = hideWeapon;
                Vector3 scale = hideWeapon ? Vector3.zero : Vector3.one;
                if (model.weaponSocket != null) model.weaponSocket.localScale = scale;
                if (model.weaponSocketL != null) model.weaponSocketL.localScale = scale;
            }
            if (model.scarf != null)
                model.scarf.localRotation = Quaternion.Euler(-10f - speed * 4f + Mathf.Sin(Time.time * 12f) * 8f, Mathf.Sin(Time.time * 7f) * 15f, 0f);

            // Emote last, after Animate's pose has been written.
            AnimateEmote(dt);

            // Fear particles at about 12 per second on average, circling above the head.
            if (fearT > 0f && UnityEngine.Random.value < dt * 12f)
            {
                float ang = Time.time * 9f;
                Fx.Mote(transform.position + new Vector3(Mathf.Cos(ang) * 0.45f, 2.25f, Mathf.Sin(ang) * 0.45f), Vector3.up * 0.6f,
                        new Color(0.85f, 0.6f, 1f), new Color(0.4f, 0.1f, 0.7f, 0f), 0.13f, 0.5f, 0f);
            }
            // Curse particles at about 10 per second on average.
            if (curseUntil > Time.time && UnityEngine.Random.value < dt * 10f)
                Fx.Mote(transform.position + Vector3.up * UnityEngine.Random.Range(0.4f, 1.9f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                        Vector3.up * UnityEngine.Random.Range(0.4f, 0.9f), new Color(0.45f, 0.15f, 0.7f, 0.9f), new Color(0.1f, 0f, 0.15f, 0f),
                        UnityEngine.Random.Range(0.12f, 0.22f), 0.9f, -0.2f);
            if (stunned && UnityEngine.Random.value < dt * 14f)
            {
                float ang = Time.time * 8f;
                Fx.Mote(transform.position + new Vector3(Mathf.Cos(ang) * 0.5f, 2.15f * (cc != null ? cc.height / 1.8f : 1f), Mathf.Sin(ang) * 0.5f),
                        Vector3.up * 0.3f, new Color(1f, 0.95f, 0.4f), new Color(1f, 0.7f, 0.2f), 0.12f, 0.35f, 0f);
            }

            // Passos: partículas e som a cada troca de pé
            int stepIndex = Mathf.FloorToInt((walkPhase - Mathf.PI * 0.5f) / Mathf.PI);
            // Changes every half cycle of walkPhase, i.e. on each foot contact. Parity picks the
            // foot.
            if (stepIndex != stepIdx)
            {
                stepIdx = stepIndex;
                // Wet when at least 0.02 below the water surface.
                bool wet = swimSurface > float.NegativeInfinity && transform.position.y < swimSurface - 0.02f;
                // When swimming, only every other step index gives a stroke sound.
                bool swimStroke = swimming && !diving && (stepIndex & 1) == 0;
                // Footsteps need a non-monster moving faster than 1.2 units/s with blend above
                // 0.35, not mounted, diving or flying.
                bool walking = !isMonster && speed > 1.2f && blend > 0.35f && !mounted && !diving && !flying;
                if (walking && grounded && !swimming)
                    using (NetSync.Local()) StepParticles(wet, stepIndex, speed);
                if (StepSounds && walking && ((grounded && !swimming) || swimStroke))
                {
                    // Sound by surface: water, grass, or default footstep.
                    Snd snd = wet || swimming ? Snd.WaterStep : FootSurface.IsGrass(transform.position) ? Snd.GrassStep : Snd.Footstep;
                    float vol = snd == Snd.GrassStep ? Mathf.Lerp(0.08f, 0.13f, run)
                              : snd == Snd.WaterStep ? (swimming ? 0.16f : Mathf.Lerp(0.16f, 0.24f, run))
                              : Mathf.Lerp(0.1f, 0.17f, run);
                    // Alternating feet get slightly different pitch, lower while swimming.
                    float pitch = (stepIndex & 1) == 0 ? 1f : 0.96f;
                    if (swimming) pitch *= 0.85f;
                    // Water uses 3 variants by step index, the others alternate 2.
                    int variant = snd == Snd.WaterStep ? (int)((uint)stepIndex % 3u) : stepIndex & 1;
                    if (isLocal) Sfx.PlayFixed(snd, variant, vol, pitch * UnityEngine.Random.Range(0.97f, 1.03f));
                    else
                    {
                        float rv = CrowdLod.RemoteVolume(transform.position, 14f);
                        if (rv > 0.1f) Sfx.PlayRemote(snd, vol * 0.6f * rv, pitch, 0.03f);
                    }
                }
            }
            // Dust puffs every 0.18 s above 3 units/s on dry ground, unless snow steps already
            // made particles.
            if (grounded && speed > 3f && !(swimSurface > float.NegativeInfinity && transform.position.y < swimSurface - 0.02f) && !stepSnow)
            {
                footstepTimer -= dt;
                if (footstepTimer <= 0f)
                {
                    footstepTimer = 0.18f;
                    Fx.Burst(transform.position + Vector3.up * 0.05f, VoxelFactory.Hex("c9bfa8"), 2, 2f, 0.08f, 0.35f, 4f, 0.4f);
                }
            }

            // Aviso de ataque: pisca a cor de alerta
            warnTimer -= dt;
            // Tint 2 uses warnColor while warnTimer is positive. It blinks with a sine, except
            // Survivors monsters, which stay tinted.
            int tint = warnTimer > 0f && ((isMonster && SurvivorsMode.Active) || Mathf.Sin(Time.time * 32f) > -0.2f) ? 2 : 0;
            // Renderers are updated only when the tint changes. A null block removes the override.
            if (model.renderers != null && tint != lastTint)
            {
                // tint 1 would select white.
                Color c = tint == 1 ? Color.white : warnColor;
                foreach (var r in model.renderers)
                {
                    if (r == null) continue;
                    if (tint != 0)
                    {
                        mpb.SetColor(BaseColorId, c);
                        mpb.SetColor(ColorId, c);
                        r.SetPropertyBlock(mpb);
                    }
                    else r.SetPropertyBlock(null);
                }
                lastTint = tint;
            }

            // Cambalhota do pulo duplo
            if (flipT >= 0f)
            {
                // The flip lasts 0.52 s.
                flipT += dt / 0.52f;
                // It ends when done, on swimming or mounting, or on landing once past 15%.
                if (flipT >= 1f || swimming || mounted || (grounded && flipT > 0.15f))
                {
                    flipT = -1f;
                    model.hips.localRotation = Quaternion.identity;
                }
                else
                {
                    // Smoothstep eases the full 360° turn in and out.
                    float s = Mathf.SmoothStep(0f, 1f, flipT);
                    Quaternion rot = Quaternion.Euler(360f * s, 0f, 0f);
                    Vector3 pivot = new Vector3(0f, 0.5f, 0f);
                    model.hips.localRotation = rot;
                    // Rotates around a point 0.5 above the hips, keeping that point fixed while
                    // the hips turn.
                    model.hips.localPosition += pivot - rot * pivot;
                    float tuck = Mathf.Sin(flipT * Mathf.PI);
                    model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.Euler(-100f, 0f, -8f), tuck);
                    model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.Euler(-100f, 0f, 8f), tuck);
                    if (!hasPose)
                    {
                        model.armL.localRotation = Quaternion.Slerp(model.armL.localRotation, Quaternion.Euler(-70f, 0f, -20f), tuck);
                        model.armR.localRotation = Quaternion.Slerp(model.armR.localRotation, Quaternion.Euler(-70f, 0f, 20f), tuck);
                    }
                }
            }
            // The aura spins at 160° per second.
            if (auraRoot != null) auraRoot.Rotate(0f, dt * 160f, 0f);
        }
    }
}
