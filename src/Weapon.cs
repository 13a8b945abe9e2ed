/*
 * Base class for weapons. Each action (basic, Q/E skill, pool or key skill, R, class strike,
 * Supreme) is an iterator that Run starts as a coroutine on the owner through Drive. An actionId
 * token makes sure only the newest action can finish and release the Busy state. The owner must
 * call Tick every frame, because it counts down every cooldown array and ends an expired Supreme.
 * Skills come from one pool of integer codes: first the weapon's own skills, then its kit skills,
 * then the ascension skill on classic weapons. The Q/E slots, the skill bar and the number keys
 * all draw from this pool. RunKit and KitArea supply the default behaviour for kit skills that
 * subclasses don't override.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SelvaNex
{
    /// <summary>
    /// Base de toda arma (criada com new): o dono, as recargas de cada habilidade, o combo do
    /// básico, o Especial (R), a Suprema, o conjunto de habilidades do Q/E e das teclas, e os
    /// ajudantes de golpe. O Fighter chama Tick a cada quadro e TryBasic/TrySkill/TryUlt quando a
    /// ação sai do buffer; cada ação roda como corrotina no próprio Fighter.
    /// </summary>
    public class Weapon
    {
        /// <summary>
        /// Most members guard against a null owner, but Pos, RawAim, KitCast and RunKit read it
        /// directly. BasicFor and UltFor overwrite owner with whichever fighter borrows this
        /// weapon.
        /// </summary>
        public Fighter owner;
        public int id;
        public bool golden;
        public int variant;
        /// <summary>
        /// ModelGrade turns the -1 "no item" value into grade 0 for model building.
        /// </summary>
        public int grade = -1;          // raridade do item (-1 = sem item)
        public int gradeLevel;
        public int ModelGrade => Mathf.Max(0, grade);
        public const ItemType Sword = ItemType.Weapon;

        // Ganchos do modo: suporte a jogador remoto (stat -1 = cura), recálculo de atributos e
        // a área de ascensão.
        public static Action<Fighter, int, float, float> RemoteSupport;
        /// <summary>
        /// Invoked by BeginSupremeState and EndSupremeState right after supremeEnd changes, so a
        /// recalculation sees the new SupremeActive value. When the hook is unset, nothing is
        /// recalculated.
        /// </summary>
        public static Action<Fighter> RecalcStats;
        public static Func<int, bool> AscensionOpen;

        public static readonly Color HealGreen = new Color(0.45f, 1f, 0.55f);
        protected static readonly Color Gold = VoxelFactory.Hex("ffd34d");
        // Gesto de conjurar com cajado: cajado em pé ao lado, a outra mão estendida.
        public static readonly Vector3 StaffCastArmR = new Vector3(-40f, 12f, 12f);
        /// <summary>
        /// StaffCastArmR, StaffCastArmL and StaffCastTorso are passed together to owner.Pose in
        /// KitCast.
        /// </summary>
        public static readonly Vector3 StaffCastArmL = new Vector3(-165f, 8f, -6f);
        public static readonly Vector3 StaffCastTorso = new Vector3(-8f, -14f, 0f);

        // ------------------------------------------------------------ descrição
        public virtual string Name => "";
        public virtual string Description => "";
        public virtual Color FxColor => Color.white;
        /// <summary>
        /// Index 0 names the basic attack. OwnName reads index i + 1, so own skill 0 takes index 1
        /// and own skill 1 takes index 2.
        /// </summary>
        public virtual string[] AbilityNames => new[] { "Ataque", "Habilidade 1", "Habilidade 2", "Especial" };
        /// <summary>
        /// Read by OwnCd with the index clamped, so an own skill past the end of the array reuses
        /// the last value.
        /// </summary>
        public virtual float[] CooldownMax => new[] { 6f, 8f };
        public virtual float MoveSpeed => 6.5f;
        public virtual float MaxHp => 200f;
        public virtual float PreferredRange => 2.5f;
        /// <summary>
        /// Both the R text (RDesc) and the default ult text fall back to Description.
        /// </summary>
        public virtual string UltDesc => Description;
        public string RDesc => UltDesc;
        /// <summary>
        /// A value of 0 means the R has no area marker; SlotAreaRadius returns this for slot 2.
        /// </summary>
        public virtual float UltArea => 0f;
        public virtual float UltAreaRange => 12f;

        /// <summary>
        /// The base class builds no model and only records the golden flag.
        /// </summary>
        public virtual void BuildModel(Transform socket, bool golden = false) { this.golden = golden; }
        public virtual void BuildOffhand(Transform socketL, bool golden) { }

        /// <summary>
        /// Copies the cosmetic fields (golden, variant, grade, gradeLevel) onto another weapon so
        /// that both look alike.
        /// </summary>
        protected void CopyLook(Weapon w)
        {
            w.golden = golden; w.variant = variant; w.grade = grade; w.gradeLevel = gradeLevel;
        }

        // ------------------------------------------------------------ ações
        protected virtual IEnumerator Basic(int step) => null;
        /// <summary>
        /// Each default returns null. The Try methods treat null as "not available" and return
        /// false before any cooldown is spent or any action starts.
        /// </summary>
        protected virtual IEnumerator Skill1() => null;
        protected virtual IEnumerator Skill2() => null;
        protected virtual IEnumerator Ultimate() => null;
        protected virtual IEnumerator Supreme() => null;
        protected virtual IEnumerator ClassStrike(string name) => null;
        protected virtual void OnBasicStart(int step) { }
        protected virtual void OnTick(float dt) { }
        protected virtual void UltIntroPose() { }

        // ------------------------------------------------------------ recargas
        const int PoolMax = 10;
        /// <summary>
        /// Seconds after a basic finishes on its own during which the next TryBasic moves to the
        /// next combo step instead of restarting at 0.
        /// </summary>
        const float ComboWindow = 0.65f;
        /// <summary>
        /// Remaining seconds per Q/E slot. With PoolCooldowns this just mirrors poolCd of the
        /// slot's code in every Tick.
        /// </summary>
        public readonly float[] cooldown = new float[2];      // Q e E
        /// <summary>
        /// Pool codes assigned to Q and E. SetSlots clamps them into 0..PoolCount-1, and nothing
        /// prevents both slots from holding the same code.
        /// </summary>
        public readonly int[] slots = { 0, 1 };               // código do conjunto em cada slot
        /// <summary>
        /// Cooldowns for the number keys, indexed by pool code. TryKeyPool ignores codes from
        /// PoolMax up, so those have no key cooldown.
        /// </summary>
        public readonly float[] keyCd = new float[PoolMax];   // teclas 1-4, por código
        /// <summary>
        /// Cooldown shared by the skill bar (TryPool) and, when PoolCooldowns is on, by the Q/E
        /// slots too.
        /// </summary>
        public readonly float[] poolCd = new float[PoolMax];  // recarga compartilhada (empregos)
        /// <summary>
        /// Extra damage fraction per code; PoolMult adds it to 1.
        /// </summary>
        public readonly float[] poolDmg = new float[PoolMax];
        /// <summary>
        /// Cooldown cut per code; PoolCd clamps it to the range 0 to 0.7.
        /// </summary>
        public readonly float[] poolCdr = new float[PoolMax];
        public int unlockMask = 3;
        /// <summary>
        /// Bonus fraction for the R; TryUlt multiplies ultPower by (1 + ultDmg).
        /// </summary>
        public float ultDmg;
        /// <summary>
        /// When true, the R runs on rCooldown with RCooldownMax. When false, it uses the owner's
        /// ult meter.
        /// </summary>
        public bool RIsSkill;                                 // R como habilidade de recarga
        public float rCooldown, RCooldownMax = 20f;

        /// <summary>
        /// The owner's two cooldown factors multiplied together, or 1 without an owner. For
        /// example, 0.9 × 0.8 gives 0.72 of the base cooldown.
        /// </summary>
        protected float CdMul => owner != null ? owner.cooldownMult * owner.CdrOut : 1f;

        /// <summary>
        /// Must run once per frame with that frame's delta; every timer here counts down only in
        /// this method.
        /// </summary>
        public void Tick(float dt)
        {
            // Each entry is floored at 0, so a large dt never leaves a negative cooldown.
            for (int i = 0; i < PoolMax; i++)
            {
                if (poolCd[i] > 0f) poolCd[i] = Mathf.Max(0f, poolCd[i] - dt);
                if (keyCd[i] > 0f) keyCd[i] = Mathf.Max(0f, keyCd[i] - dt);
            }
            // A slot with a valid code copies the shared poolCd when PoolCooldowns is on;
            // otherwise the slot counts down its own value.
            for (int i = 0; i < cooldown.Length; i++)
                cooldown[i] = PoolCooldowns && slots[i] >= 0 && slots[i] < PoolMax ? poolCd[slots[i]] : Mathf.Max(0f, cooldown[i] - dt);
            if (rCooldown > 0f) rCooldown = Mathf.Max(0f, rCooldown - dt);
            if (supremeCd > 0f) supremeCd = Mathf.Max(0f, supremeCd - dt);
            // Suprema que venceu sem a arma fechar: os atributos voltam mesmo assim.
            if (supremeEnd > 0f && !SupremeActive) EndSupremeState();
            OnTick(dt);
        }

        // ------------------------------------------------------------ conjunto (Q/E/teclas)
        // Códigos: as habilidades próprias (por padrão Skill1 e Skill2), depois as do kit da arma
        // e, nas classes clássicas, a habilidade da ascensão por último.
        protected virtual int OwnCount => 2;
        /// <summary>
        /// Clamps to the array, so with fewer names the extra own skills reuse the last name.
        /// </summary>
        protected virtual string OwnName(int i) { var n = AbilityNames; return n[Mathf.Clamp(i + 1, 0, n.Length - 1)]; }
        protected virtual string OwnDesc(int i) => Description;
        protected virtual float OwnCd(int i) { var c = CooldownMax; return c[Mathf.Clamp(i, 0, c.Length - 1)]; }
        /// <summary>
        /// Only own skill 0 maps to Skill1; every other index maps to Skill2 unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual IEnumerator OwnSkill(int i) => i == 0 ? Skill1() : Skill2();
        protected virtual float OwnArea(int i) => 0f;
        protected virtual float OwnAreaRange(int i) => 12f;
        protected virtual bool UseKit => true;
        /// <summary>
        /// Passed to WeaponKit.For when the kit is built.
        /// </summary>
        protected virtual int BonusCount => 3;
        protected virtual bool PoolCooldowns => false;
        protected virtual IEnumerator KitOverride(KitSkill k) => null;
        protected virtual bool KitOverrideAims(KitSkill k) => true;

        KitSkill[] kit;
        /// <summary>
        /// The sentinel int.MinValue never matches a real id, so the first read of Kit builds the
        /// array. It is rebuilt whenever id changes afterwards.
        /// </summary>
        int kitFor = int.MinValue;
        KitSkill[] Kit
        {
            get
            {
                // Without the kit, an empty array keeps Kit.Length at 0, and only own codes and no
                // ascension remain.
                if (kitFor != id) { kit = UseKit ? WeaponKit.For(id, BonusCount) : new KitSkill[0]; kitFor = id; }
                return kit;
            }
        }
        /// <summary>
        /// The ascension code exists only for weapons that use the kit and that WeaponRegistry
        /// reports as classic.
        /// </summary>
        bool HasAsc => UseKit && WeaponRegistry.IsClassic(id);
        /// <summary>
        /// For example, with 2 own skills, a kit of 3 and a classic id, PoolCount is 6. Codes 0–1
        /// are own skills, 2–4 are kit skills and 5 is the ascension.
        /// </summary>
        public int PoolCount => OwnCount + Kit.Length + (HasAsc ? 1 : 0);

        /// <summary>
        /// Turns a pool code into a kit skill. Own codes and codes past the end return null, and
        /// the index just after the kit returns the ascension skill.
        /// </summary>
        KitSkill PoolKit(int code)
        {
            int k = code - OwnCount;
            if (k < 0) return null;
            if (k < Kit.Length) return Kit[k];
            return HasAsc && k == Kit.Length ? WeaponKit.Ascension(id) : null;
        }

        /// <summary>
        /// The ascension always takes the last code, PoolCount - 1.
        /// </summary>
        public bool PoolIsAsc(int code) => HasAsc && code == PoolCount - 1;
        /// <summary>
        /// Codes 0 and 1 are open regardless of OwnCount.
        /// </summary>
        public bool AlwaysOpen(int code) => code >= 0 && code < 2;
        public string PoolName(int code) => code >= 0 && code < OwnCount ? OwnName(code) : PoolKit(code)?.name ?? "";
        public string PoolDesc(int code) => code >= 0 && code < OwnCount ? OwnDesc(code) : PoolKit(code)?.desc ?? "";

        /// <summary>Recarga real do código: a base menos o corte do conjunto (até 70%) e os do dono.</summary>
        public float PoolCd(int code)
        {
            // Codes that don't resolve to any skill give a base of 0, and therefore a cooldown of
            // 0.
            float raw = code >= 0 && code < OwnCount ? OwnCd(code) : PoolKit(code)?.cd ?? 0f;
            float cut = code >= 0 && code < PoolMax ? Mathf.Clamp(poolCdr[code], 0f, 0.7f) : 0f;
            // For example, a base of 8 with poolCdr 0.9 (clamped to 0.7) and CdMul 1 gives 8 × 0.3
            // = 2.4 seconds.
            return raw * (1f - cut) * CdMul;
        }

        /// <summary>
        /// Radius of the ground marker for a code. Own skills ask OwnArea. Kit skills return size
        /// only for kinds that land at a point, and an override that doesn't aim gives 0.
        /// </summary>
        public float PoolAreaRadius(int code)
        {
            if (code >= 0 && code < OwnCount) return OwnArea(code);
            KitSkill k = PoolKit(code);
            if (k == null || (KitOverride(k) != null && !KitOverrideAims(k))) return 0f;
            switch (k.kind)
            {
                case KitKind.Rain: case KitKind.Field: case KitKind.Pull: case KitKind.Bomb:
                case KitKind.Turret: case KitKind.Leap: return k.size;
                default: return 0f;
            }
        }

        /// <summary>
        /// Own skills ask OwnAreaRange, kit skills use KitRange, and unresolved codes fall back to
        /// 12.
        /// </summary>
        public float PoolAreaRange(int code)
            => code >= 0 && code < OwnCount ? OwnAreaRange(code) : PoolKit(code) != null ? KitRange(PoolKit(code)) : 12f;

        /// <summary>
        /// Bomb reaches 14, Leap 10, every other kind 12. KitCast also uses this as its targeting
        /// range.
        /// </summary>
        static float KitRange(KitSkill k) => k.kind == KitKind.Bomb ? 14f : k.kind == KitKind.Leap ? 10f : 12f;

        /// <summary>
        /// A subclass KitOverride wins over the default RunKit. A null result makes every Try
        /// method refuse the code.
        /// </summary>
        IEnumerator PoolRun(int code)
        {
            if (code >= 0 && code < OwnCount) return OwnSkill(code);
            KitSkill k = PoolKit(code);
            return k == null ? null : KitOverride(k) ?? RunKit(k);
        }

        /// <summary>
        /// For example, SkillOut 1.2 with poolDmg 0.25 gives 1.2 × 1.25 = 1.5. Codes outside
        /// 0..PoolMax-1 get no pool bonus.
        /// </summary>
        float PoolMult(int code)
            => (owner != null ? owner.SkillOut : 1f) * (1f + (code >= 0 && code < PoolMax ? poolDmg[code] : 0f));

        /// <summary>
        /// With an empty pool, last is 0 and both slots become code 0.
        /// </summary>
        public void SetSlots(int a, int b)
        {
            int last = Mathf.Max(0, PoolCount - 1);
            slots[0] = Mathf.Clamp(a, 0, last);
            slots[1] = Mathf.Clamp(b, 0, last);
        }

        public string SlotName(int i) => PoolName(slots[i]);
        public string SlotDesc(int i) => PoolDesc(slots[i]);
        public float SlotCd(int i) => PoolCd(slots[i]);
        public bool SlotIsAsc(int i) => PoolIsAsc(slots[i]);
        // Slot 2 é o R.
        public float SlotAreaRadius(int s) => s < 2 ? PoolAreaRadius(slots[s]) : UltArea;
        public float SlotAreaRange(int s) => s < 2 ? PoolAreaRange(slots[s]) : UltAreaRange;
        /// <summary>
        /// The R is ready on rCooldown when RIsSkill is set, otherwise on the owner's ult meter.
        /// Unlike TryUlt, this does not check UltLocked.
        /// </summary>
        public bool SlotReady(int s)
            => s < 2 ? cooldown[s] <= 0f : RIsSkill ? rCooldown <= 0f : owner != null && owner.UltReady;

        // ------------------------------------------------------------ execução
        Coroutine action;
        /// <summary>
        /// Token for each action. Run and Halt increment it, and a Drive whose token no longer
        /// matches stops stepping and skips Release.
        /// </summary>
        int actionId;
        /// <summary>
        /// Set by OpenRecovery; while it is true, CancelRecovery may cut the action short.
        /// </summary>
        bool recovering;
        /// <summary>
        /// Damage multiplier for the current action, read by H.
        /// </summary>
        float actMult = 1f;
        /// <summary>
        /// Marks hits from H as coming from the R.
        /// </summary>
        bool actUlt;
        int comboStep;
        /// <summary>
        /// Time.time until which the combo can continue; -1 forces step 0 on the next basic.
        /// </summary>
        float comboUntil = -1f;

        public bool Busy { get; private set; }
        public bool BasicActive { get; private set; }
        public bool Ulting { get; private set; }
        /// <summary>
        /// True only while an action is running and has opened its recovery phase.
        /// </summary>
        public bool InRecovery => Busy && recovering;
        /// <summary>
        /// By default, the weapon ignores crowd control only while the R is running.
        /// </summary>
        public virtual bool CcImmune => Ulting;
        /// <summary>A velocidade de ataque acelera as esperas do básico (também o da arma interna).</summary>
        protected float WaitScale
            => owner != null && (BasicActive || (owner.weapon != null && owner.weapon.BasicActive)) ? owner.AtkSpeedOut : 1f;

        /// <summary>
        /// Central starter for every action. It returns false without changing state when there is
        /// no iterator, no owner, or the owner's object is inactive.
        /// </summary>
        bool Run(IEnumerator e, float mult, bool basic, bool ult)
        {
            if (e == null || owner == null || !owner.gameObject.activeInHierarchy) return false;
            // A still-running action is cancelled first, so its Release happens before the new
            // flags are set.
            if (Busy) Halt();
            Busy = true; BasicActive = basic; Ulting = ult; recovering = false;
            actMult = mult; actUlt = ult;
            // Captured before the coroutine starts, so a later Run or Halt makes this Drive stale.
            int my = ++actionId;
            action = owner.StartCoroutine(Drive(e, my, basic));
            return true;
        }

        /// <summary>
        /// Steps the action iterator by hand. An exception is logged and ends the action normally,
        /// so Busy is not left stuck.
        /// </summary>
        IEnumerator Drive(IEnumerator e, int my, bool basic)
        {
            // The loop stops as soon as another Run or Halt changes actionId.
            while (my == actionId)
            {
                object cur;
                try
                {
                    // MoveNext and Current are read inside try, and the yield comes after it,
                    // because C# does not allow yield return inside a try block that has a catch
                    // clause.
                    if (!e.MoveNext()) break;
                    cur = e.Current;
                }
                catch (Exception ex) { Debug.LogException(ex); break; }
                // Passes whatever the action yielded (null, WaitForSeconds, a nested iterator) on
                // to Unity's scheduler.
                yield return cur;
            }
            // A stale Drive has already been released by Halt, so it must not clear the newer
            // action's flags.
            if (my != actionId) yield break;
            // The combo window opens only when a basic finishes or fails on its own. Halt,
            // Interrupt and ForceStop never open it.
            if (basic) comboUntil = Time.time + ComboWindow;
            Release();
        }

        /// <summary>
        /// Clears every action flag and resets the owner's movement scale and pose. It also stamps
        /// lastCombatPose with the current time.
        /// </summary>
        void Release()
        {
            action = null;
            Busy = BasicActive = Ulting = recovering = false;
            if (owner == null) return;
            owner.actionMove = 1f;
            owner.ClearPose();
            owner.lastCombatPose = Time.time;
        }

        /// <summary>
        /// actionId is incremented before StopCoroutine, so a Drive that survives the stop still
        /// sees itself as stale.
        /// </summary>
        void Halt()
        {
            actionId++;
            if (action != null && owner != null) owner.StopCoroutine(action);
            Release();
        }

        public bool TryBasic()
        {
            if (Busy || owner == null) return false;
            // The step cycles 0→1→2→0 while each basic starts within the window. For example,
            // comboStep 2 inside the window gives (2 + 1) % 3 = 0. Outside the window the step is
            // always 0.
            int step = Time.time <= comboUntil ? (comboStep + 1) % 3 : 0;
            IEnumerator e = Basic(step);
            if (e == null) return false;
            // The step is recorded only when Basic supplies an action, so a refused basic doesn't
            // advance the combo.
            comboStep = step;
            OnBasicStart(step);
            // A Suprema guardada em outra arma também reage ao básico da arma na mão.
            Weapon px = owner.supremeProxy;
            // The Supreme's weapon may differ from the one in hand; it still gets OnBasicStart
            // while its Supreme is active.
            if (px != null && px != this && px.SupremeActive) px.OnBasicStart(step);
            // Basics use the owner's basicPower as the damage multiplier.
            return Run(e, owner.basicPower, true, false);
        }

        public bool TrySkill(int i)
        {
            // i picks the Q (0) or E (1) slot; any other index is refused.
            if (Busy || owner == null || i < 0 || i >= cooldown.Length) return false;
            int code = slots[i];
            bool shared = PoolCooldowns && code >= 0 && code < PoolMax;
            // A shared code checks the pool timer, an unshared one checks the slot's own timer.
            if (shared ? poolCd[code] > 0f : cooldown[i] > 0f) return false;
            IEnumerator e = PoolRun(code);
            if (e == null) return false;
            // The cooldown is written to the slot, and to the pool when shared, before the action
            // starts.
            float cd = PoolCd(code);
            cooldown[i] = cd;
            if (shared) poolCd[code] = cd;
            return Run(e, PoolMult(code), false, false);
        }

        /// <summary>Barra de emprego: o código do conjunto direto, com a recarga compartilhada.</summary>
        public bool TryPool(int code)
        {
            // Skill-bar use: it checks only the shared poolCd of the code and accepts codes
            // 0..PoolMax-1.
            if (Busy || owner == null || code < 0 || code >= PoolMax || poolCd[code] > 0f) return false;
            IEnumerator e = PoolRun(code);
            if (e == null) return false;
            poolCd[code] = PoolCd(code);
            return Run(e, PoolMult(code), false, false);
        }

        /// <summary>Teclas 1-4: cada código tem a própria recarga de tecla.</summary>
        public bool TryKeyPool(int code)
        {
            // Codes from PoolMax up pass with no key cooldown check and get none written.
            if (Busy || owner == null || code < 0 || (code < PoolMax && keyCd[code] > 0f)) return false;
            IEnumerator e = PoolRun(code);
            if (e == null) return false;
            if (code < PoolMax) keyCd[code] = PoolCd(code);
            return Run(e, PoolMult(code), false, false);
        }

        public bool TryUlt()
        {
            if (Busy || owner == null) return false;
            // The ?: operator binds looser than ||. A skill-style R tests only rCooldown; a
            // meter-style R needs UltReady and no UltLocked.
            if (RIsSkill ? rCooldown > 0f : !owner.UltReady || owner.UltLocked) return false;
            IEnumerator e = Ultimate();
            if (e == null) return false;
            // A skill-style R gets a cooldown scaled by CdMul; a meter-style R empties the meter.
            if (RIsSkill) rCooldown = RCooldownMax * CdMul;
            else owner.ult = 0f;
            // UltIntroPose runs only after the R has been paid for and just before the action
            // starts.
            UltIntroPose();
            // For example, ultPower 1.5 with ultDmg 0.2 gives 1.5 × 1.2 = 1.8 as the damage
            // multiplier.
            return Run(e, owner.ultPower * (1f + ultDmg), false, true);
        }

        /// <summary>
        /// The caller supplies the strike's damage multiplier. A null ClassStrike makes Run return
        /// false.
        /// </summary>
        public bool TryClassStrike(string name, float pow)
        {
            if (Busy || owner == null) return false;
            return Run(ClassStrike(name), pow, false, false);
        }

        /// <summary>Básico desta arma rodando dentro da ação de outra (emprego sobre a classe).</summary>
        public IEnumerator BasicFor(Fighter f, int step)
        {
            // Sets up this weapon to run its basic inside another weapon's action. It changes
            // owner and the damage multiplier but not Busy or actionId, so the caller must drive
            // the returned iterator.
            owner = f;
            actMult = f != null ? f.basicPower : 1f; actUlt = false;
            OnBasicStart(step);
            return Basic(step);
        }

        public IEnumerator UltFor(Fighter f, float mult)
        {
            // Like BasicFor but for the R: no cost is paid and no Busy flag is set, and hits are
            // marked as from the R.
            owner = f;
            actMult = mult; actUlt = true;
            return Ultimate();
        }

        /// <summary>A ação atual segue, mas uma habilidade pronta pode cortar o resto.</summary>
        protected void OpenRecovery() { if (Busy) recovering = true; }
        /// <summary>
        /// Cancels only while recovering; an action in its active phase keeps running.
        /// </summary>
        public void CancelRecovery() { if (InRecovery) Halt(); }

        /// <summary>
        /// Opens the recovery window and then waits t seconds, scaled by attack speed.
        /// </summary>
        protected IEnumerator Recover(float t)
        {
            OpenRecovery();
            yield return W(t);
        }

        /// <summary>Atordoado, congelado ou com medo: a ação em curso para.</summary>
        public void Interrupt()
        {
            // Nothing happens when idle. Otherwise the action stops and any super armor the action
            // had granted is removed.
            if (!Busy) return;
            Halt();
            if (owner != null) owner.superArmor = false;
        }

        /// <summary>Morte ou troca de arma: para a ação e zera o combo.</summary>
        public void ForceStop()
        {
            // The combo always resets, even when no action was running.
            if (Busy)
            {
                Halt();
                if (owner != null) owner.superArmor = false;
            }
            comboUntil = -1f;
        }

        protected void RunSide(IEnumerator e)
        {
            // Side coroutines aren't tracked by actionId, so Halt and Interrupt don't stop them;
            // they must check owner state themselves.
            if (e != null && owner != null && owner.gameObject.activeInHierarchy) owner.StartCoroutine(e);
        }

        /// <summary>Roda uma rotina como a ação da arma, se ela estiver livre.</summary>
        protected bool RunOwn(IEnumerator e) => !Busy && Run(e, actMult, false, false);

        /// <summary>
        /// Unlike RunOwn, this cancels a running action instead of refusing, and it always uses a
        /// damage multiplier of 1.
        /// </summary>
        protected void RunSupremeAction(IEnumerator e)
        {
            if (Busy) Halt();
            Run(e, 1f, false, false);
        }

        protected IEnumerator W(float t)
        {
            // The wait shrinks with attack speed only during a basic. For example, t = 0.5 with
            // WaitScale 1.25 waits 0.4 s. The 0.05 floor keeps a zero or negative scale from
            // dividing by zero.
            float left = t / Mathf.Max(0.05f, WaitScale);
            while (left > 0f)
            {
                left -= Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Hides Object.Destroy for subclasses and skips null objects.
        /// </summary>
        protected static void Destroy(Object o, float t = 0f) { if (o != null) Object.Destroy(o, t); }

        // ------------------------------------------------------------ posição e mira
        protected Vector3 Pos => owner.transform.position;
        /// <summary>
        /// Raw command aim, or zero without an owner; it is neither flattened nor normalised here.
        /// </summary>
        protected Vector3 Aim => owner != null ? owner.cmd.aim : Vector3.zero;
        /// <summary>
        /// True when the owner holds this weapon in hand or keeps it as the Supreme proxy.
        /// </summary>
        public bool Held => owner != null && (owner.weapon == this || owner.supremeProxy == this);

        /// <summary>
        /// Returns a unit direction on the ground plane. It falls back from aim to facing, then to
        /// world forward when both are nearly zero.
        /// </summary>
        Vector3 RawAim()
        {
            Vector3 d = Combat.Flat(owner.cmd.aim);
            if (d.sqrMagnitude < 0.01f) d = Combat.Flat(owner.facing);
            return d.sqrMagnitude < 0.0001f ? Vector3.forward : d.normalized;
        }

        /// <summary>
        /// Picks the enemy with the smallest edge distance inside range and cone. bd shrinks with
        /// each pick, so only closer enemies can replace best.
        /// </summary>
        Fighter AimTarget(Vector3 dir, float range, float cone)
        {
            Fighter best = null;
            float bd = range;
            foreach (Fighter f in Combat.Enemies(owner))
            {
                Vector3 to = Combat.Flat(f.transform.position - Pos);
                // Distance is measured to the body's edge, so a big enemy counts as closer than
                // its centre.
                float d = to.magnitude - f.bodyRadius;
                // Enemies within 0.1 units skip the angle test, since their direction is
                // unreliable.
                if (d > bd || (to.sqrMagnitude > 0.01f && Vector3.Angle(dir, to) > cone)) continue;
                bd = d; best = f;
            }
            return best;
        }

        /// <summary>Trava a direção do golpe (mira, ou para onde olha), com leve ajuda de mira.</summary>
        protected Vector3 LockAim() => LockAimAssist(Mathf.Max(4f, PreferredRange + 2f), 20f);

        /// <summary>
        /// Snaps the raw aim onto the target the assist found, and sets the owner's facing to the
        /// result.
        /// </summary>
        protected Vector3 LockAimAssist(float range, float cone)
        {
            Vector3 d = RawAim();
            Fighter t = AimTarget(d, range, cone);
            if (t != null)
            {
                Vector3 to = Combat.Flat(t.transform.position - Pos);
                if (to.sqrMagnitude > 0.01f) d = to.normalized;
            }
            owner.facing = d;
            return d;
        }

        /// <summary>
        /// Ponto de uma magia: o marcado pelo jogador (até 1,5 s atrás, limitado a range), ou o
        /// inimigo mais perto na mira dentro de assist; senão fica ahead à frente e devolve false.
        /// </summary>
        protected bool CastTarget(float range, float assist, float ahead, out Vector3 point)
        {
            // Works in three steps: a recent marked point, then an assisted enemy, then a point
            // ahead. Only the last returns false.
            Vector3 me = Pos;
            // A point marked less than 1.5 s ago wins over the aim assist.
            if (Time.time - owner.castPointTime < 1.5f)
            {
                Vector3 d = Combat.Flat(owner.castPoint - me);
                // For example, a point 15 away with range 10 is pulled back to 10 along the same
                // direction.
                if (d.magnitude > range) d = d.normalized * range;
                point = me + d;
                // The height comes from the marked point, not from the ground sampler.
                point.y = owner.castPoint.y;
                if (d.sqrMagnitude > 0.01f) owner.facing = d.normalized;
                return true;
            }
            Vector3 aim = RawAim();
            // assist is a range; the cone is fixed at 45 degrees. An assist of 0 or less skips
            // enemies entirely.
            Fighter t = assist > 0f ? AimTarget(aim, assist, 45f) : null;
            if (t != null)
            {
                point = t.transform.position;
                Vector3 to = Combat.Flat(point - me);
                if (to.sqrMagnitude > 0.01f) owner.facing = to.normalized;
                return true;
            }
            owner.facing = aim;
            point = me + aim * ahead;
            // Only this fallback point is snapped to the ground height.
            point.y = SupGround(point);
            return false;
        }

        /// <summary>Ponto na frente da mão que conjura.</summary>
        public Vector3 CastFront(Vector3 dir)
        {
            // Falls back to the owner's facing when dir has no horizontal part.
            Vector3 d = Combat.Flat(dir);
            if (d.sqrMagnitude < 0.0001f) d = Combat.Flat(owner.facing);
            // The point sits 1.45 units above the feet and 1.05 units ahead on the ground plane.
            return Pos + Vector3.up * 1.45f + d.normalized * 1.05f;
        }

        /// <summary>Círculo de conjuração na frente e, se houver, a marca da área no chão.</summary>
        protected void ShotCast(Vector3 dir, Vector3? at, float radius, float dur, float size)
        {
            Fx.Magic(0, CastFront(dir), dir, size, 0.35f, FxColor);
            // The ground marker radius is scaled by the owner's skillArea; no marker is drawn
            // without a point or with radius 0.
            if (at.HasValue && radius > 0f) Fx.Ground(at.Value, radius * owner.skillArea, FxColor, dur);
        }

        // ------------------------------------------------------------ golpes
        /// <summary>Golpe desta ação: o dano leva o multiplicador dela (básico, habilidade ou Especial).</summary>
        protected HitInfo H(float dmg, float stun = 0f, float launch = 0f, bool impact = false)
            => Combat.Hit(dmg * actMult, stun, FxColor, launch, impact, actUlt);

        /// <summary>
        /// Stamps attacker and knockback on h and returns TakeHit's result. Dead or missing
        /// targets, or a missing owner, return false.
        /// </summary>
        protected bool HitOne(Fighter f, HitInfo h, Vector3 kb = default)
        {
            if (f == null || !f.IsAlive || owner == null) return false;
            h.attacker = owner;
            h.knockback = kb;
            return f.TakeHit(h);
        }

        /// <summary>Repete um golpe já dado, depois de delay, com mult do dano.</summary>
        protected IEnumerator EchoHit(Fighter victim, HitInfo h, float delay, float mult, Action<Vector3> fx = null)
        {
            // WaitForSeconds here is not scaled by attack speed, unlike W.
            if (delay > 0f) yield return new WaitForSeconds(delay);
            if (owner == null || victim == null || !victim.IsAlive) yield break;
            fx?.Invoke(victim.transform.position + Vector3.up * 1.1f);
            // The damage is scaled again and the hit is flagged as an echo before it is applied.
            h.damage *= mult;
            h.echo = true;
            h.attacker = owner;
            victim.TakeHit(h);
        }

        public int echoesLive;

        // ------------------------------------------------------------ aliados e inimigos
        protected float HealMul => owner != null ? owner.HealOut : 1f;

        /// <summary>
        /// Allies around the owner's position.
        /// </summary>
        protected List<Fighter> Allies(float r) => AlliesAt(Pos, r);

        /// <summary>
        /// Living fighters of the owner's team and group whose body edge is within r of c. The
        /// owner passes these tests whenever Combat.All holds it.
        /// </summary>
        protected List<Fighter> AlliesAt(Vector3 c, float r)
        {
            var list = new List<Fighter>();
            if (owner == null) return list;
            foreach (Fighter f in Combat.All)
                if (f != null && f.IsAlive && f.team == owner.team && f.group == owner.group
                    && Combat.Flat(f.transform.position - c).magnitude <= r + f.bodyRadius)
                    list.Add(f);
            // Returns an empty list without an owner.
            return list;
        }

        protected void HealAllies(float r, float frac, Color c) => HealAlliesAt(Pos, r, frac, c);

        /// <summary>
        /// The heal is a fraction of each ally's own maxHp. For example, maxHp 400, frac 0.1 and
        /// HealMul 1.2 give 48.
        /// </summary>
        protected void HealAlliesAt(Vector3 at, float r, float frac, Color c)
        {
            foreach (Fighter f in AlliesAt(at, r))
            {
                float amount = f.maxHp * frac * HealMul;
                // Remote players are healed through the hook with stat -1 instead of Heal; with no
                // hook they receive nothing.
                if (f.remotePlayer) RemoteSupport?.Invoke(f, -1, amount, 0f);
                else f.Heal(amount);
                FeetFx(f, c);
            }
        }

        /// <summary>
        /// Remote players get the buff through RemoteSupport with the stat as an int; local ones
        /// get Buff with no source name.
        /// </summary>
        protected void BuffAllies(float r, Fighter.BuffStat s, float v, float secs, Color c)
        {
            foreach (Fighter f in Allies(r))
            {
                if (f.remotePlayer) RemoteSupport?.Invoke(f, (int)s, v, secs);
                else f.Buff(s, v, secs, null, c);
                FeetFx(f, c);
            }
        }

        /// <summary>
        /// Applies the stat change to local enemies whose body edge is within r of at. Remote
        /// players and remote mobs are skipped.
        /// </summary>
        protected void DebuffEnemies(Vector3 at, float r, Fighter.BuffStat s, float v, float secs)
        {
            if (owner == null) return;
            foreach (Fighter e in Combat.Enemies(owner))
            {
                if (e.remotePlayer || e.remoteMob) continue;
                if (Combat.Flat(e.transform.position - at).magnitude > r + e.bodyRadius) continue;
                e.Buff(s, v, secs);
            }
        }

        /// <summary>
        /// Effect ring at the fighter's feet, raised slightly above the ground.
        /// </summary>
        public static void FeetFx(Fighter f, Color c)
        {
            if (f == null) return;
            Fx.Ring(f.transform.position + Vector3.up * 0.05f, 0.3f, c, 14, 3f, 0.05f, 0.1f, 0.35f);
        }

        /// <summary>
        /// Wide ring of 48 segments, drawn slightly above the ground.
        /// </summary>
        public static void AreaRing(Vector3 c, float r, Color col)
            => Fx.Ring(c + Vector3.up * 0.06f, r, col, 48, 0f, 0.1f, 0.35f, 0.45f);

        /// <summary>
        /// Straight shot effect of length len.
        /// </summary>
        public static void Beam(Vector3 from, Vector3 dir, float len, Color c)
            => Fx.Shot(1, from, dir, len, c, 0.5f, 0.25f);

        /// <summary>Altura do chão no ponto (a do próprio ponto sem amostrador).</summary>
        public static float SupGround(Vector3 p) => GameBounds.GroundAt != null ? GameBounds.GroundAt(p.x, p.z) : p.y;

        // ------------------------------------------------------------ postura
        public virtual int CastStyle => 0;
        /// <summary>
        /// Returning false means the weapon supplies no stance, and the outputs are zero.
        /// </summary>
        public virtual bool StancePose(bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso)
        {
            armR = armL = torso = Vector3.zero;
            return false;
        }
        /// <summary>
        /// Leg spread for the stance; 0 by default.
        /// </summary>
        public virtual float StanceLegSpread(bool combat) => 0f;
        /// <summary>
        /// Not virtual and always false here.
        /// </summary>
        public bool StanceLegs(bool combat, float t, out Vector3 legL, out Vector3 legR)
        {
            legL = legR = Vector3.zero;
            return false;
        }

        /// <summary>Guarda parada das classes de cajado (5 e 14): o cajado em pé na frente, respirando.</summary>
        public static bool ClassStance(int cls, bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso)
        {
            // Only classes 5 and 14 get this stance; every other class gets false and zero angles.
            armR = armL = torso = Vector3.zero;
            if (cls != 5 && cls != 14) return false;
            // Breathing sway of ±3 degrees; the arms move in opposite directions.
            float b = Mathf.Sin(t * 2.2f) * 3f;
            armR = new Vector3((combat ? -55f : -35f) + b, 10f, 14f);
            armL = new Vector3((combat ? -40f : -15f) - b, -12f, -16f);
            torso = new Vector3(combat ? 6f : 3f, combat ? -10f : 0f, 0f);
            return true;
        }

        /// <summary>Mãos de quem conjura: as duas à frente, abertas, flutuando.</summary>
        protected bool CasterStance(bool combat, float t, out Vector3 armR, out Vector3 armL, out Vector3 torso)
        {
            // Always returns true, with ±4 degrees of sway; combat raises the arms further.
            float b = Mathf.Sin(t * 2f) * 4f;
            armR = new Vector3((combat ? -75f : -45f) + b, 22f, 8f);
            armL = new Vector3((combat ? -65f : -35f) - b, -26f, -8f);
            torso = new Vector3(combat ? 5f : 2f, 0f, 0f);
            return true;
        }

        // ------------------------------------------------------------ eventos de golpe
        public virtual bool WantsHitEvents => false;
        /// <summary>
        /// Called when this weapon lands a hit; does nothing by default.
        /// </summary>
        public virtual void OnDealtHit(Fighter victim, HitInfo h) { }
        public virtual void OnHurt(float dmg, HitInfo h) { }
        /// <summary>
        /// Factor on incoming damage for the holder; 1 leaves it unchanged.
        /// </summary>
        public virtual float IncomingMult(HitInfo h, Fighter self) => 1f;
        public virtual float KnockMult => 1f;

        // ------------------------------------------------------------ apresentações (bardo, dança)
        public virtual bool Focused => false;
        /// <summary>
        /// Bardic and dance hooks; the defaults report no performance in progress.
        /// </summary>
        public virtual bool ShowTimeActive => false;
        /// <summary>
        /// -1 means there is no progress to show.
        /// </summary>
        public virtual float PerformProgress => -1f;
        public virtual string PerformName => null;
        public virtual float PerformRemaining => 0f;
        public virtual bool ClassPerform(int i, float pow) => false;
        public virtual void StopPerform() { }

        // ------------------------------------------------------------ Suprema
        public virtual string SupremeName => null;
        /// <summary>
        /// TrySupreme refuses while SupremeName is null or empty, so weapons without a Supreme
        /// can't start one.
        /// </summary>
        public virtual string SupremeDesc => null;
        public virtual float SupremeCdMax => 90f;
        public virtual float SupremeDuration => 10f;
        public virtual byte SupremeVis => 0;
        public virtual byte SupremeVisParam => 0;
        protected virtual Color SupremeAuraColor => FxColor;
        /// <summary>
        /// Hook for the stat recalculation to add Supreme bonuses; does nothing by default.
        /// </summary>
        public virtual void ApplySupremeStats(Fighter f) { }

        /// <summary>
        /// supremeCdr is a cooldown cut clamped to 0–0.8 in TrySupreme. supremeCdTotal keeps the
        /// full length for display. supremeDmg feeds SupPower.
        /// </summary>
        public float supremeCd, supremeCdr, supremeDmg, supremeCdTotal;
        /// <summary>
        /// 0 means no Supreme state; otherwise the Time.time at which it ends.
        /// </summary>
        float supremeEnd;
        public bool SupremeActive => Time.time < supremeEnd;
        public float SupremeLeft => Mathf.Max(0f, supremeEnd - Time.time);
        /// <summary>
        /// For example, supremeDmg 0.3 gives 1.3.
        /// </summary>
        protected float SupPower => 1f + supremeDmg;

        /// <summary>
        /// The cooldown is spent only once Supreme supplies an iterator. The Supreme state itself
        /// starts only when the action calls BeginSupremeState.
        /// </summary>
        public bool TrySupreme()
        {
            // The Supreme is refused on cooldown, while already active, without a name, or when
            // the owner is dead or missing.
            if (owner == null || !owner.IsAlive || string.IsNullOrEmpty(SupremeName) || supremeCd > 0f || SupremeActive) return false;
            IEnumerator e = Supreme();
            if (e == null) return false;
            // For example, a 90 s base with cdr 0.5 gives 45 s; cdr is capped at 0.8, so the
            // shortest is 18 s.
            supremeCdTotal = SupremeCdMax * (1f - Mathf.Clamp(supremeCdr, 0f, 0.8f));
            supremeCd = supremeCdTotal;
            // Unlike the other Try methods, a running action does not block the Supreme; it is
            // cancelled.
            if (Busy) Halt();
            return Run(e, 1f, false, false);
        }

        /// <summary>
        /// Sets the end time before the recalculation hook, so the hook sees the Supreme as active,
        /// then starts the aura as a side coroutine.
        /// </summary>
        protected void BeginSupremeState(float dur)
        {
            supremeEnd = Time.time + dur;
            RecalcStats?.Invoke(owner);
            RunSide(SupremeAura());
        }

        /// <summary>
        /// The guard makes repeated calls harmless; only the first after BeginSupremeState triggers
        /// a recalculation.
        /// </summary>
        protected void EndSupremeState()
        {
            if (supremeEnd <= 0f) return;
            supremeEnd = 0f;
            RecalcStats?.Invoke(owner);
        }

        /// <summary>
        /// Emits one rising particle every 0.12 s until the Supreme ends or the owner dies.
        /// </summary>
        IEnumerator SupremeAura()
        {
            float t = 0f;
            while (SupremeActive && owner != null && owner.IsAlive)
            {
                // t starts at 0, so the first particle appears on the first frame.
                t -= Time.deltaTime;
                if (t <= 0f)
                {
                    t = 0.12f;
                    Fx.Mote(Pos + Vector3.up * UnityEngine.Random.Range(0.3f, 1.8f) + UnityEngine.Random.insideUnitSphere * 0.5f,
                        Vector3.up * 1.5f, Color.white, SupremeAuraColor, 0.1f, 0.6f, -1f);
                }
                yield return null;
            }
        }

        /// <summary>Direção da Suprema: a mira atual, sem travar o corpo.</summary>
        protected Vector3 SupDir() => owner != null ? RawAim() : Vector3.forward;

        /// <summary>Inimigo mais perto até range cuja direção tem produto escalar ≥ minDot com dir.</summary>
        protected Fighter SupTarget(Vector3 dir, float range, float minDot)
        {
            // Uses centre distance, not edge distance as AimTarget does, and a dot product instead
            // of an angle.
            Fighter best = null;
            float bd = range;
            foreach (Fighter f in Combat.Enemies(owner))
            {
                Vector3 to = Combat.Flat(f.transform.position - Pos);
                float d = to.magnitude;
                // An enemy within 0.01 units passes regardless of direction.
                if (d > bd || (d > 0.01f && Vector3.Dot(dir, to / d) < minDot)) continue;
                bd = d; best = f;
            }
            return best;
        }

        /// <summary>Paira height acima do chão; cada chamada segura mais hold segundos.</summary>
        protected void SupHover(float height, float hold)
        {
            // The height is taken from the ground under the current position each call; hoverUntil
            // is pushed to now + hold.
            owner.hoverY = SupGround(Pos) + height;
            owner.hoverUntil = Time.time + hold;
        }

        /// <summary>
        /// Zeroing hoverUntil ends the hover at once.
        /// </summary>
        protected void SupLand() { if (owner != null) owner.hoverUntil = 0f; }

        // ------------------------------------------------------------ kit (habilidades do conjunto)
        /// <summary>Conjura no chão: ponto mirado, círculo na mão e a marca da área por dur segundos.</summary>
        protected Vector3 KitCast(KitSkill k, Color c, float ahead, float dur)
        {
            // Turns the body toward the aim (with assist) before choosing the point.
            Vector3 dir = LockAim();
            // An assist of 0 means only a recent marked point or a spot ahead counts; range is at
            // least ahead.
            CastTarget(Mathf.Max(ahead, KitRange(k)), 0f, ahead, out Vector3 p);
            // Snaps the point to the ground, which the marked-point branch of CastTarget does not
            // do.
            p.y = SupGround(p);
            owner.Pose(StaffCastArmR, StaffCastArmL, StaffCastTorso, 40f);
            Fx.Magic(0, CastFront(dir), dir, 0.8f, 0.4f, c);
            Fx.Ground(p, k.size * owner.skillArea, c, dur);
            Sfx.Play(Snd.Cast, 0.6f, 1f);
            return p;
        }

        /// <summary>O efeito padrão de cada tipo de habilidade do kit.</summary>
        protected IEnumerator RunKit(KitSkill k)
        {
            // The kit skill's colour overrides the weapon's effect colour when it is set.
            Color c = k.color ?? FxColor;
            // count is at least 1, so the loops below run at least once.
            int n = Mathf.Max(1, k.count);
            // Shared with the Radial and Line calls so that one target is hit once per pass. Some
            // kinds clear it per pulse to allow repeat hits.
            var hit = new HashSet<Fighter>();
            Vector3 dir = LockAim();
            // Slows the owner while the skill runs; Release restores actionMove to 1 afterwards.
            owner.actionMove = 0.2f;
            switch (k.kind)
            {
                case KitKind.Dash:
                case KitKind.Roll:
                {
                    bool roll = k.kind == KitKind.Roll;
                    // A roll follows the move input when it is past 0.2 in magnitude; otherwise it
                    // goes along the aim.
                    Vector3 d = roll && Combat.Flat(owner.cmd.move).sqrMagnitude > 0.04f ? Combat.Flat(owner.cmd.move).normalized : dir;
                    // A roll always lasts 0.35 s; a dash lasts 0.3 s per count.
                    float dur = roll ? 0.35f : 0.3f * n;
                    owner.Pose(new Vector3(-80f, -20f, 0f), new Vector3(-20f, 10f, -10f), new Vector3(20f, 0f, 0f), 40f);
                    // Speed is size divided by duration, so the distance covered is size. For
                    // example, size 6 with count 2 is 0.6 s at 10 units/s.
                    owner.Dash(d * (k.size / dur), dur);
                    // Only the roll grants invulnerability (0.3 s), and it never shortens an
                    // existing invulnerability.
                    owner.invuln = Mathf.Max(owner.invuln, roll ? 0.3f : 0f);
                    Sfx.Play(Snd.Dash, 0.8f, 1f);
                    float t = 0f, shot = 0f;
                    while (t < dur)
                    {
                        t += Time.deltaTime;
                        if (roll)
                        {
                            shot -= Time.deltaTime;
                            if (shot <= 0f)
                            {
                                // A roll fires count shots spread evenly over its duration, each
                                // at the nearest enemy within 14.
                                shot = dur / n;
                                Fighter tg = Combat.NearestEnemy(owner, 14f);
                                Vector3 aim = tg != null ? Combat.Flat(tg.transform.position - Pos).normalized : dir;
                                Projectile.Spawn(owner, Pos + Vector3.up * 1.2f, aim * 24f, 0.45f, H(k.dmg, 0.1f), 3f, c, 0.3f, 0.8f);
                            }
                        }
                        else Combat.Radial(owner, Pos, 1.8f, H(k.dmg, 0.3f, 4f, true), 8f, hit);
                        yield return null;
                    }
                    // val is a move-speed buff for 6 s, given to the party or to the owner alone.
                    if (k.val > 0f)
                    {
                        if (k.party) BuffAllies(10f, Fighter.BuffStat.Move, k.val, 6f, c);
                        else owner.Buff(Fighter.BuffStat.Move, k.val, 6f, k.name, c);
                    }
                    break;
                }
                case KitKind.Blink:
                {
                    Vector3 from = Pos;
                    Fx.Burst(from + Vector3.up, c, 14, 5f, 0.1f, 0.4f, 0f);
                    // Moves size units along the aim, clamped to the arena with a 0.5 margin.
                    owner.Teleport(Combat.ClampToArena(from, from + dir * k.size, 0.5f));
                    Sfx.Play(Snd.Blink, 0.8f, 1.1f);
                    yield return W(0.1f);
                    // Lands a burst of radius 3 around the arrival point after a 0.1 s delay.
                    Combat.Radial(owner, Pos, 3f, H(k.dmg, 0.3f, 2f, true), -6f);
                    Fx.Shockwave(Pos, 3f, c, 0.4f);
                    break;
                }
                case KitKind.Assassin:
                {
                    // size is the search radius. With no target, the owner just dashes forward for
                    // 0.2 s.
                    Fighter tg = Combat.NearestEnemy(owner, k.size);
                    if (tg == null) { owner.Dash(dir * 14f, 0.2f); yield return W(0.2f); }
                    else
                    {
                        Vector3 to = Combat.Flat(tg.transform.position - Pos);
                        Vector3 td = to.sqrMagnitude > 0.01f ? to.normalized : dir;
                        Fx.Burst(Pos + Vector3.up, c, 12, 4f, 0.1f, 0.4f, 0f);
                        // td points from owner to target, so adding it places the owner on the far
                        // side, 1.1 units past the target's body edge.
                        owner.Teleport(Combat.ClampToArena(Pos, tg.transform.position + td * (1.1f + tg.bodyRadius), 0.5f));
                        // Faces back toward the target before striking.
                        owner.facing = -td;
                        Sfx.Play(Snd.Blink, 0.8f, 1.2f);
                        yield return W(0.08f);
                        Fx.SlashArc(Pos, -td, 2.6f, 140f, c, 1.1f, false, 0.2f, 0f);
                        HitOne(tg, H(k.dmg, 0.4f, 0f, true), -td * 6f);
                    }
                    break;
                }
                case KitKind.Nova:
                case KitKind.Spin:
                {
                    bool spin = k.kind == KitKind.Spin;
                    for (int i = 0; i < n; i++)
                    {
                        // Each pulse clears the set, so the same enemy can be hit once per pulse.
                        hit.Clear();
                        if (spin) owner.Pose(new Vector3(-80f, 70f - 140f * (i % 2), 0f), new Vector3(-20f, 0f, -20f), new Vector3(0f, 60f * (i % 2 == 0 ? 1f : -1f), 0f), 60f);
                        Combat.Radial(owner, Pos, k.size, H(k.dmg, spin ? 0.15f : 0.3f, spin ? 2f : 4f, !spin), spin ? 5f : 10f, hit);
                        // Each spin arc is rotated a further 120 degrees, and alternate arcs are
                        // mirrored.
                        if (spin) Fx.SlashArc(Pos, Quaternion.Euler(0f, i * 120f, 0f) * dir, k.size, 200f, c, 1f, i % 2 == 1, 0.16f, 0f);
                        else Fx.Shockwave(Pos, k.size, c, 0.45f);
                        Sfx.Play(spin ? Snd.Slash : Snd.Explosion, 0.6f, 1f + 0.05f * i);
                        yield return W(spin ? 0.16f : 0.35f);
                    }
                    break;
                }
                case KitKind.Fan:
                case KitKind.Barrage:
                case KitKind.Homing:
                {
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 d = dir;
                        // Spreads shots evenly over size degrees. For example, size 30 with 3
                        // shots gives -15, 0 and 15. A single shot goes straight and avoids
                        // dividing by zero.
                        if (k.kind == KitKind.Fan) d = Quaternion.Euler(0f, n > 1 ? Mathf.Lerp(-k.size * 0.5f, k.size * 0.5f, i / (n - 1f)) : 0f, 0f) * dir;
                        if (k.kind == KitKind.Homing)
                        {
                            // A 180-degree cone means any enemy within size can be chosen.
                            Fighter tg = AimTarget(dir, k.size, 180f);
                            if (tg != null) d = Combat.Flat(tg.transform.position - Pos).normalized;
                            // Homing shots fan out 6 degrees apart around the target line; for 3
                            // shots that is -6, 0 and 6.
                            d = Quaternion.Euler(0f, (i - (n - 1) * 0.5f) * 6f, 0f) * d;
                        }
                        if (k.kind == KitKind.Barrage)
                        {
                            // Barrage swings melee arcs in place of shots; continue skips the
                            // projectile below.
                            owner.Pose(new Vector3(-90f, i % 2 == 0 ? -10f : 10f, 0f), new Vector3(-90f, 10f, 0f), new Vector3(0f, i % 2 == 0 ? 20f : -20f, 0f), 90f);
                            Combat.Arc(owner, Pos, dir, k.size, 45f, H(k.dmg, 0.08f), 1.5f);
                            yield return W(0.05f);
                            continue;
                        }
                        Projectile.Spawn(owner, Pos + Vector3.up * 1.2f + d * 0.6f, d * 22f, 0.45f, H(k.dmg, 0.15f), 4f, c, 0.35f, 1f);
                    }
                    Sfx.Play(Snd.Zap, 0.7f, 1.1f);
                    break;
                }
                case KitKind.Beam:
                case KitKind.Wave:
                {
                    bool wave = k.kind == KitKind.Wave;
                    // Re-aims with an assist cone of 20 degrees, reaching as far as the skill.
                    dir = LockAimAssist(k.size, 20f);
                    yield return W(0.2f);
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 o = Pos + Vector3.up * 1.1f;
                        if (wave) Fx.SlashArc(Pos, dir, 2.8f, 160f, c, 1.2f, i % 2 == 1, 0.2f, 0f);
                        else Beam(o, dir, k.size, c);
                        hit.Clear();
                        Combat.Line(owner, Pos, dir, k.size, wave ? 1.3f : 0.9f, H(k.dmg, 0.3f, wave ? 3f : 0f, true), 6f, hit);
                        Sfx.Play(wave ? Snd.HeavySwing : Snd.Zap, 0.8f, 1f);
                        yield return W(wave ? 0.25f : 0.08f);
                    }
                    // A wave with val > 0 leaves a lingering line for val seconds, starting from
                    // where it was cast.
                    if (wave && k.val > 0f) RunSide(KitLingerLine(Pos, dir, k, c));
                    break;
                }
                case KitKind.Leap:
                {
                    // Picks a landing point up to 10 units away with an assist of 10 and a
                    // fallback 6 units ahead.
                    CastTarget(10f, 10f, 6f, out Vector3 p);
                    Vector3 to = Combat.Flat(p - Pos);
                    owner.vy = 12f;
                    // The horizontal speed covers the distance in exactly the 0.45 s the dash
                    // lasts.
                    owner.Dash(to / 0.45f, 0.45f);
                    owner.Pose(new Vector3(-170f, 0f, 0f), new Vector3(-170f, 0f, 0f), new Vector3(-20f, 0f, 0f), 30f);
                    Sfx.Play(Snd.Dash, 0.8f, 0.8f);
                    yield return W(0.45f);
                    owner.Pose(new Vector3(-30f, 0f, 0f), new Vector3(-30f, 0f, 0f), new Vector3(30f, 0f, 0f), 80f);
                    Combat.Radial(owner, Pos, k.size, H(k.dmg, 0.6f, 6f, true), 10f);
                    Fx.Shockwave(Pos, k.size, c, 0.5f);
                    Fx.Shake(0.4f, 0.2f);
                    Sfx.Play(Snd.WallSlam, 0.9f, 0.8f);
                    break;
                }
                case KitKind.Rain:
                case KitKind.Field:
                case KitKind.Pull:
                case KitKind.Turret:
                {
                    // Rain spreads several strikes over 2.5 s, or drops one after 0.5 s. Pull
                    // lasts 0.8 s, and Field and Turret last count seconds.
                    float dur = k.kind == KitKind.Rain ? (n > 1 ? 2.5f : 0.5f) : k.kind == KitKind.Pull ? 0.8f : n;
                    Vector3 p = KitCast(k, c, 7f, dur);
                    yield return W(0.25f);
                    // The area runs as a side coroutine, so the action ends while the area keeps
                    // working.
                    RunSide(KitArea(p, k, c, dur));
                    break;
                }
                case KitKind.Bomb:
                {
                    // Aims up to 14 units away with an assist of 14 and a fallback 8 units ahead.
                    CastTarget(14f, 14f, 8f, out Vector3 p);
                    Vector3 o = Pos + Vector3.up * 1.3f;
                    Fx.Shot(0, o, (p - o).normalized, (p - o).magnitude, c, 0.5f, 0.3f);
                    Sfx.Play(Snd.BowShot, 0.8f, 1f);
                    yield return W(0.3f);
                    Combat.Radial(owner, p, k.size, H(k.dmg, 0.3f, 3f, true), 8f);
                    // val slows the enemies in the blast by val for 3 s.
                    if (k.val > 0f) DebuffEnemies(p, k.size, Fighter.BuffStat.Move, -k.val, 3f);
                    Fx.Shockwave(p, k.size, c, 0.45f);
                    Sfx.Play(Snd.Explosion, 0.7f, 1.1f);
                    break;
                }
                case KitKind.Chain:
                {
                    // The first link needs an enemy within size inside a 60-degree cone; without
                    // one nothing happens.
                    Fighter cur = AimTarget(dir, k.size, 60f);
                    Vector3 from = Pos + Vector3.up * 1.2f;
                    // Stops after count jumps, or earlier when no unhit enemy is left in range.
                    for (int i = 0; i < n && cur != null; i++)
                    {
                        Vector3 at = cur.transform.position + Vector3.up;
                        Fx.Lightning(from, at, c, 0.07f, 6, 0.2f);
                        HitOne(cur, H(k.dmg, 0.15f), Combat.Flat(at - from).normalized * 2f);
                        hit.Add(cur);
                        from = at;
                        Fighter next = null;
                        // The next jump goes to the nearest enemy not yet hit within size of the
                        // current target, measured centre to centre.
                        float bd = k.size;
                        foreach (Fighter e in Combat.Enemies(owner))
                        {
                            if (hit.Contains(e)) continue;
                            float d = Combat.Flat(e.transform.position - cur.transform.position).magnitude;
                            if (d < bd) { bd = d; next = e; }
                        }
                        cur = next;
                        Sfx.Play(Snd.Zap, 0.6f, 1.2f + 0.05f * i);
                        yield return W(0.08f);
                    }
                    break;
                }
                case KitKind.Guard:
                case KitKind.Heal:
                {
                    // The buff lasts count seconds.
                    float dur = n;
                    owner.Pose(new Vector3(-40f, 40f, 30f), new Vector3(-40f, -40f, -30f), new Vector3(16f, 0f, 0f), 30f);
                    if (k.kind == KitKind.Heal)
                    {
                        // val is a fraction of max HP, either for each nearby ally or for the
                        // owner.
                        if (k.party) HealAllies(10f, k.val, c);
                        else owner.Heal(owner.maxHp * k.val * HealMul);
                    }
                    else if (k.val > 0f)
                    {
                        if (k.party) BuffAllies(10f, Fighter.BuffStat.Defense, k.val, dur, c);
                        else owner.Buff(Fighter.BuffStat.Defense, k.val, dur, k.name, c);
                    }
                    else owner.Buff(Fighter.BuffStat.AtkSpd, 0.3f, dur, k.name, c);
                    // The optional blast has a radius of at least 3.
                    if (k.dmg > 0f) Combat.Radial(owner, Pos, Mathf.Max(3f, k.size), H(k.dmg, 0.3f, 3f, true), 10f);
                    Fx.Pillar(Pos, c, 4f, 1.2f, 0.5f);
                    Sfx.Play(Snd.Gong, 0.5f, 1.3f);
                    yield return W(0.3f);
                    break;
                }
                case KitKind.Boomerang:
                {
                    for (int i = 0; i < n; i++)
                    {
                        // Spaces the lines evenly around the owner; for example, 4 give 0, 90, 180
                        // and 270 degrees from the aim.
                        Vector3 d = Quaternion.Euler(0f, i * 360f / n, 0f) * dir;
                        Fx.SlashArc(Pos, d, 2.4f, 120f, c, 1f, i % 2 == 1, 0.14f, 0f);
                        Beam(Pos + Vector3.up, d, k.size, c);
                        hit.Clear();
                        Combat.Line(owner, Pos, d, k.size, 0.9f, H(k.dmg, 0.15f), 3f, hit);
                        Sfx.Play(Snd.Slash, 0.6f, 1.2f);
                        yield return W(0.12f);
                    }
                    break;
                }
            }
            // Every kind ends with a 0.15 s wait, so even instant kinds hold the action briefly.
            yield return W(0.15f);
        }

        // Área que segue depois do lançamento: chuva, campo, vórtice ou torre.
        IEnumerator KitArea(Vector3 p, KitSkill k, Color c, float dur)
        {
            // Runs after the cast with the point chosen by KitCast. Turret and Field share the
            // default pulse branch.
            int n = Mathf.Max(1, k.count);
            // Radius scaled by the owner's area multiplier, read once when the area starts.
            float r = k.size * owner.skillArea;
            switch (k.kind)
            {
                case KitKind.Rain:
                    for (int i = 0; i < n && owner != null; i++)
                    {
                        // Several strikes land at random spots inside r; a single strike lands on
                        // the point itself.
                        Vector2 o = n > 1 ? UnityEngine.Random.insideUnitCircle * r : Vector2.zero;
                        Vector3 at = p + new Vector3(o.x, 0f, o.y);
                        // Scattered strikes each use 40% of r, with a minimum of 1.4.
                        float rr = n > 1 ? Mathf.Max(1.4f, r * 0.4f) : r;
                        Fx.Pillar(at, c, 8f, rr * 0.5f, 0.3f);
                        // Only a lone strike deals knockback and impact.
                        Combat.Radial(owner, at, rr, H(k.dmg, 0.2f, n > 1 ? 0f : 4f, n == 1), n > 1 ? 3f : 9f);
                        if (k.val > 0f)
                        {
                            // A party rain splits the heal across strikes, val / n each; otherwise
                            // val slows enemies for 2 s.
                            if (k.party) HealAlliesAt(at, rr, k.val / n, c);
                            else DebuffEnemies(at, rr, Fighter.BuffStat.Move, -k.val, 2f);
                        }
                        Sfx.Play(Snd.Explosion, 0.4f, 1.2f, 0.06f);
                        // The strikes are spaced dur / n apart, so the last one lands one interval
                        // before dur has passed.
                        yield return new WaitForSeconds(dur / n);
                    }
                    break;
                case KitKind.Pull:
                    // Pulls every frame for dur seconds.
                    for (float t = 0f; t < dur && owner != null; t += Time.deltaTime)
                    {
                        foreach (Fighter e in Combat.Enemies(owner))
                        {
                            Vector3 to = Combat.Flat(p - e.transform.position);
                            // Enemies inside r are pulled; those within 0.3 of the centre are left
                            // alone so the pull doesn't flip direction.
                            if (to.magnitude < r + e.bodyRadius && to.sqrMagnitude > 0.09f) e.AddPull(to.normalized * 9f);
                        }
                        yield return null;
                    }
                    // The final burst covers 70% of the radius.
                    if (owner != null) Combat.Radial(owner, p, r * 0.7f, H(k.dmg, 0.4f, 4f, true), 10f);
                    Fx.Shockwave(p, r, c, 0.45f);
                    Sfx.Play(Snd.Explosion, 0.8f, 0.9f);
                    break;
                default:   // campo e torre: pulsos a cada 0,5 s
                    // One pulse every 0.5 s. For example, a 3 s field gives 6 pulses, and anything
                    // under 0.75 s still gives 1.
                    int ticks = Mathf.Max(1, Mathf.RoundToInt(dur / 0.5f));
                    for (int i = 0; i < ticks && owner != null; i++)
                    {
                        if (k.kind == KitKind.Turret)
                        {
                            Fighter tg = null;
                            // The turret targets the nearest enemy within 12 of the turret's
                            // point, measured centre to centre.
                            float bd = 12f;
                            foreach (Fighter e in Combat.Enemies(owner))
                            {
                                float d = Combat.Flat(e.transform.position - p).magnitude;
                                if (d < bd) { bd = d; tg = e; }
                            }
                            if (tg != null)
                            {
                                Vector3 o = p + Vector3.up * 1.1f, d = (tg.transform.position + Vector3.up - o).normalized;
                                Projectile.Spawn(owner, o, d * 24f, 0.45f, H(k.dmg, 0.1f), 3f, c, 0.3f, 0.8f);
                            }
                        }
                        else
                        {
                            Combat.Radial(owner, p, k.size, H(k.dmg, 0.05f), 0f);
                            if (k.val > 0f) DebuffEnemies(p, r, Fighter.BuffStat.Move, -k.val, 1f);
                        }
                        yield return new WaitForSeconds(0.5f);
                    }
                    break;
            }
        }

        // Fenda aberta da onda: fere quem ficar na linha por val segundos.
        IEnumerator KitLingerLine(Vector3 from, Vector3 dir, KitSkill k, Color c)
        {
            // val is the duration; each 0.5 s tick deals 15% of the skill's damage along the line
            // fixed at cast time.
            for (float t = 0f; t < k.val && owner != null && owner.IsAlive; t += 0.5f)
            {
                Combat.Line(owner, from, dir, k.size, 1f, H(k.dmg * 0.15f, 0.1f), 0f);
                Fx.Burst(from + dir * UnityEngine.Random.Range(0f, k.size), c, 4, 3f, 0.1f, 0.4f, 2f);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
