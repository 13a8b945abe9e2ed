/*
 * Drives the player's island HUD and the effects around it. It covers timed particle auras, party
 * heals (instant and ticking), the cooldowns of class "perform" skills, summon casting, the
 * four-slot skill bar with its cast, perform and cooldown overlays, the cast bar, active-effect
 * icons, the weapon bar, tooltips and ship-name helpers. The perform skills share perfKey:
 * StopClassPerform and UpdateClassPerformCd both read it and clear it to -1 once the cooldown is
 * applied. The cast state (castSlot, castT, castDoneAt, castName, castCol) feeds both DrawBuffBar
 * and DrawCastBar, and DrawBuffBar always ends by calling DrawCastBar. The drawing methods read
 * Event.current and issue GUI calls, so they belong in an OnGUI pass.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Coroutine that runs until dur seconds pass or the fighter is destroyed or dies. It adds
        /// up deltaTime and emits one mote batch per "every" interval, so a long frame catches up.
        /// For example, kind 6 with a 0.1 s frame runs the inner loop four times.
        /// </summary>
        System.Collections.IEnumerator BuffAura(Fighter f, int kind, Color c, float dur)
        {
            float t = 0, acc = 0;
            while (t < dur && f != null && f.IsAlive)
            {
                float dt = Time.deltaTime; t += dt; acc += dt;
                // Kind 6 emits every 0.025 s (40 per second); all other kinds emit every 0.07 s
                // (about 14 per second).
                float every = kind == 6 ? 0.025f : 0.07f;
                while (acc >= every)
                {
                    acc -= every;
                    // The position is read on each emission, so the motes keep following the
                    // fighter as it moves.
                    Vector3 p = f.transform.position;
                    // Each mote is spawned inside a NetSync.Local scope that is disposed after the
                    // switch, the same pattern SummonCastCo uses for its local particles.
                    using (NetSync.Scope _ = NetSync.Local()) switch (kind)
                    {
                        case 0: // radiant motes rise
                            Fx.Mote(p + new Vector3(Random.Range(-.5f, .5f), .2f, Random.Range(-.5f, .5f)), Vector3.up * Random.Range(1f, RuneTrigger), Color.white, c, .07f, .6f, HomeSeaLevel); break;
                        case 1: { // wind ring
                                // The angle advances at 7 rad/s plus jitter on a 0.9 radius ring.
                                // The velocity (-d.z, .2, d.x) is tangent to that ring, so the
                                // motes sweep around the fighter.
                                float a = Time.time * 7f + Random.value; var d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * .9f;
                                Fx.Mote(p + d + Vector3.up * Random.Range(NarrOut, 1.6f), new Vector3(-d.z, .2f, d.x) * 4f, Color.white, c, .06f, .35f, 0f); break;
                            }
                        case 2: // black smoke from the aggressor's feet
                            Fx.Mote(p + new Vector3(Random.Range(-.5f, .5f), .1f, Random.Range(-.5f, .5f)), Vector3.up * .6f, new Color(.12f, .05f, .2f), c, .16f, RollTime, -.2f); break;
                        case 3: { // despair orbs orbiting
                                // Random.Range(0, 3) is an integer from 0 to 2, so three orbs sit
                                // about 120° apart and rotate at 3 rad/s.
                                float a = Time.time * 3f + Random.Range(0, 3) * 2.09f; var d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 1f;
                                Fx.Mote(p + d + Vector3.up * 1.2f, Vector3.zero, Color.white, c, .1f, AltarStepRise, 0f); break;
                            }
                        case 4: { // demonic halo ring above + a breath of shadow
                                // A random point on a 0.35 radius circle 2.25 above the feet forms
                                // the halo; a second mote follows only half the time.
                                float a = Random.value * Mathf.PI * 2; Fx.Mote(p + new Vector3(Mathf.Cos(a) * .35f, 2.25f, Mathf.Sin(a) * .35f), Vector3.zero, Color.white, c, .06f, .2f, 0f);
                                if (Random.value < .5f) Fx.Mote(p + new Vector3(Random.Range(-.5f, .5f), .1f, Random.Range(-.5f, .5f)), Vector3.up * 1.4f, Color.white, c, .06f, .8f, 0f);
                                break;
                            }
                        case 6: { // altar light column + broken crests floating above the head
                                Vector2 j = Random.insideUnitCircle * .55f;
                                Fx.Mote(p + new Vector3(j.x, Random.Range(.1f, StageH), j.y), Vector3.up * Random.Range(2f, 4f), new Color(1f, .8f, NarrOut), c, Random.Range(.08f, .16f), NarrIn, -1f);
                                if (Random.value < AltarStepRise) // falling ash
                                    Fx.Mote(p + Vector3.up * 1.9f + Random.insideUnitSphere * NarrOut, Vector3.up * 1.5f, new Color(.6f, .55f, .55f), new Color(.3f, AltarStepRise, AltarStepRise), .18f, .8f, -.4f);
                                break;
                            }
                        // Kind 5 and any other unlisted kind land here and emit a mote on only 40%
                        // of the ticks.
                        default:
                            if (Random.value < .4f) Fx.Mote(p + Vector3.up * 1.5f + Random.insideUnitSphere * .4f, Vector3.up * 1.2f + Random.insideUnitSphere * .4f, Color.white, c, .09f, RollTime, HomeSeaLevel);
                            break;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Heals each fighter returned by PartyAround(r) by frac of its maxHp, scaled by the
        /// player's HealOut. For example, frac 0.2, maxHp 500 and HealOut 1.5 give 150. The player
        /// must be non-null, because its position is read before the loop.
        /// </summary>
        void HealParty(float frac, Color c, float r = 12f)
        {
            var me = player.transform.position;
            Sfx.Play(Snd.Heal, .8f, 1f, .03f);
            foreach (var f in PartyAround(r))
            {
                float w = player != null ? player.HealOut : 1f;
                // Remote players go through the Weapon.RemoteSupport callback instead of Heal;
                // when no handler is set, the remote target gets nothing.
                if (f.remotePlayer) Weapon.RemoteSupport?.Invoke(f, -1, f.maxHp * frac * w, 0f);   // cura de quem envia, offline a partir do dono
                else f.Heal(f.maxHp * frac * w, true);
                Fx.Burst(f.transform.position + Vector3.up, c, 6, 2f, .07f, .5f, -2f, .6f);
                var target = f;
                // The heal mark goes through SupportFx.Recorded as a delegate bound to this
                // iteration's fighter.
                SupportFx.Recorded(() => SupportFx.HealMark(target, new Color(.4f, 1f, .5f)));
            }
            // The area glow is centred where the player stood when the heal began, with the same
            // radius as the party query.
            SupportFx.Recorded(() => SupportFx.AreaGlow(me, r, new Color(.4f, 1f, .5f)));
        }

        /// <summary>
        /// Rounds secs to whole one-second ticks with a floor of one: 5.4 gives 5 ticks and 0.3
        /// gives 1. The party is queried again on every tick, so members who walk into the 12-unit
        /// radius later still get healed.
        /// </summary>
        System.Collections.IEnumerator HealOverTime(float frac, float secs, Color c)
        {
            int ticks = Mathf.Max(1, Mathf.RoundToInt(secs));
            for (int i = 0; i < ticks; i++)
            {
                // Stops healing the moment the player object is gone.
                if (player == null) { yield break; }
                foreach (var f in PartyAround(12f))
                {
                    float w = player != null ? player.HealOut : 1f;
                    if (f.remotePlayer) Weapon.RemoteSupport?.Invoke(f, -1, f.maxHp * frac * w, 0f);   // cura de quem envia, offline a partir do dono
                    else f.Heal(f.maxHp * frac * w, true);
                    Fx.Mote(f.transform.position + Vector3.up * 1.6f, Vector3.up * 1.5f, Color.white, c, .14f, RollTime, 0f);
                }
                yield return new WaitForSeconds(1f);
            }
        }

        // ---------- Habilidades de classe (K na ilha) ----------

        /// <summary>Corta uma habilidade de performance: o cd aplicado é o total
        /// escalado pelo trecho já percorrido (mínimo de 20%).</summary>
        void StopClassPerform()
        {
            if (player == null || player.weapon == null) { return; }
            // The key is kept before perfKey is cleared, so the cooldown below can still name the
            // skill.
            int key = perfKey;
            // The progress is read before StopPerform runs. Example: cd 30, cooldownMult 0.8 and p
            // 0.5 give 30 × 0.8 × 0.6 = 14.4 s; p 0 still charges 20%, which is 4.8 s.
            float p = Mathf.Clamp01(player.weapon.PerformProgress);
            // Clearing perfKey first keeps UpdateClassPerformCd from later applying the full
            // cooldown on top of the scaled one.
            perfKey = -1;
            player.weapon.StopPerform();
            if (key >= 0) SetClassCd(Save.weapon, key, ClassSkills.Get(Save.weapon, key).cd * player.cooldownMult * Mathf.Lerp(0.2f, 1f, p));
        }

        /// <summary>Enquanto a performance dura, mantém a recarga em pelo menos 0,4 s;
        /// ao terminar, aplica a recarga inteira.</summary>
        void UpdateClassPerformCd()
        {
            // Does nothing unless a perform skill is being tracked.
            if (perfKey < 0 || player == null) { return; }
            // A non-null PerformName means the perform is still running. Holding the cooldown at
            // 0.4 s keeps the slot from counting as ready to recast.
            if (player.weapon != null && player.weapon.PerformName != null)
            {
                if (ClassCdLeft(Save.weapon, perfKey) < 0.4f) SetClassCd(Save.weapon, perfKey, 0.4f);
                return;
            }
            // Once the perform ends, the full scaled cooldown is applied. perfKey is cleared so
            // this happens only once.
            SetClassCd(Save.weapon, perfKey, ClassSkills.Get(Save.weapon, perfKey).cd * player.cooldownMult);
            perfKey = -1;
        }

        // ---------- invocação (K da ilha) ----------

        void CastSummon(int i)
        {
            int w = Save.weapon;
            // Maps the summon index i to the class-skill index whose summon flag is set and whose
            // sub equals i. If no skill matches, ki stays equal to i.
            int ki = i; for (int k = 0; k < ClassSkills.Count(w); k++) { var q = ClassSkills.Get(w, k); if (q.summon && q.sub == i) { ki = k; break; } }
            var def = ClassSkills.Get(w, ki);
            if (!ClassSkills.Unlocked(Save, w, ki))
            { Fx.Text($"{def.name}: libera no nível {ClassSkills.UnlockLevel[Mathf.Clamp(i, 0, ClassSkills.UnlockLevel.Length - 1)]} de {WeaponRegistry.Names[w]}", player.transform.position + Vector3.up * 2.4f, Color.white, .8f, 1.4f); return; }
            // Pressing the key while the summon is alive dismisses it. This check comes before the
            // cooldown check, so dismissing works even during a cooldown.
            if (Summons.Get(player, i) != null) { Summons.Dismiss(player, i); return; }
            float wait = Summons.CooldownLeft(player, i);
            if (wait > 0f) { Fx.Text($"{def.name} volta em {Mathf.CeilToInt(wait)} s", player.transform.position + Vector3.up * 2.4f, new Color(1f, .8f, .6f), .75f, 1f); return; }
            // A busy weapon makes the press a silent no-op.
            if (player.weapon != null && player.weapon.Busy) { return; }   // não trava a cadeia de spells
            StartCoroutine(SummonCastCo(i));
        }

        /// <summary>Conjura a invocação: pose de conjuração, círculo demoníaco roxo no ponto
        /// de seguimento e partículas subindo; depois cria a invocação e faz a pose de lançamento.</summary>
        System.Collections.IEnumerator SummonCastCo(int i)
        {
            Color c = Summons.Colors[i];
            player.Pose(new Vector3(-150f, 10f, 0f), new Vector3(-60f, -30f, GalHoldZ0), new Vector3(-10f, 0f, 0f), 30f);
            var at = Summons.FollowPoint(player, i);
            Sfx.Play(Snd.DarkMagic, RiftClose, 1f, 0f);
            // Falls back to world forward when facing is near zero (length under 0.1).
            Vector3 fwd = player.facing.sqrMagnitude > .01f ? player.facing : Vector3.forward;
            Fx.Magic(MagicFx.DemonCircle, at, fwd, Summons.CircleRadius(i), 1.9f, MagicFx.Purple);
            // Ten particle bursts 0.03 s apart make up the visible charge-up before the spawn.
            for (int k = 0; k < 10; k++)
            {
                // invocação não é ataque do jogador: partículas locais em qualquer máquina
                // (o anel de magia acima já é a batida visual da conjuração)
                using (NetSync.Scope _ = NetSync.Local())
                {
                    Vector2 o = Random.insideUnitCircle * NormDmg;
                    Fx.Mote(at + new Vector3(o.x, .1f, o.y), Vector3.up * Random.Range(1.5f, 3f), new Color(.8f, .5f, 1f), c, .1f, .6f, -.5f);
                }
                yield return new WaitForSeconds(.03f);
            }
            // The player may have died or been destroyed during the charge-up, so the spawn is
            // skipped.
            if (player == null || !player.IsAlive) { yield break; }
            Summons.Spawn(player, i);
            player.Pose(new Vector3(-100f, 0f, 0f), new Vector3(-50f, GalHoldZ0, -10f), new Vector3(8f, 0f, 0f), 50f);
            yield return new WaitForSeconds(AltarStepRise);
            // The pose is cleared only when no weapon action is running, so a skill started during
            // the wait keeps its own pose.
            if (player != null && (player.weapon == null || !player.weapon.Busy)) player.ClearPose();
        }

        // ---------- UI ----------

        void DrawBuffBar()
        {
            if (player == null || onBoat) { return; }
            // Slot i starts at x + i × 62 (52 px slot plus a 10 px gap).
            float s = 52f, gap = 10f;
            float x = CoreRightX, y = CoreRowY;
            var mouse = Event.current.mousePosition;
            Color accent = Color.white; Rect hit = default;
            int w = Save.weapon;
            string tipName = null, tipDesc = null;
            // In JobMode the job bar fills in the tooltip fields through its ref parameters, and
            // the class-skill loop is skipped.
            if (JobMode) { DrawJobBuffBar(x, y, s, gap, ref tipName, ref tipDesc, ref hit, ref accent); }
            else
                for (int i = 0; i < 4; i++)
            {
                var r = new Rect(x + i * (s + gap), y, s, s);
                // KeySlot returns a negative value for an empty key. Values of 100 and up stand
                // for class skill k - 100 (see below).
                int k = KeySlot(w, i);   // teclas 2-5
                if (k < 0)
                {
                    HudGlass.Slot(r, false, Color.white, 11f);
                    Gui.Text(r, $"{i + 1}", 15, new Color(1f, 1f, 1f, NarrOut), TextAnchor.MiddleCenter, 0);
                    if (r.Contains(mouse))
                    { tipName = $"Tecla {i + 1} vazia"; tipDesc = "Abra o K e escolha uma habilidade da arma para esta tecla."; hit = r; accent = Color.white; }
                    continue;
                }
                string n = KeyName(w, k), desc = KeyDesc(w, k);
                Color c = KeyColor(w, k);
                float cdMax = KeyCdMax(w, k), cdLeft = 0f;
                bool castable = KeyCodeOpen(w, k);
                bool perf = false;
                var extra = k >= 100 ? ClassSkills.Get(w, k - 100) : null;
                if (extra != null)
                {
                    if (extra.summon)
                    {
                        // For summons the cooldown comes from Summons, and perf is true while the
                        // summon exists.
                        cdMax = Summons.CooldownMax(player, extra.sub);
                        cdLeft = Summons.CooldownLeft(player, extra.sub);
                        perf = Summons.Get(player, extra.sub) != null;
                        if (!castable) desc += $"\n<color=#9aa4b8>Libera no nível {ClassSkills.UnlockLevel[Mathf.Clamp(extra.sub, 0, ClassSkills.UnlockLevel.Length - 1)]} do Grimório</color>";
                    }
                    else
                    {
                        cdLeft = ClassCdLeft(w, k - 100);
                        // A perform skill counts as active while the weapon's running perform has
                        // the same name.
                        if (extra.perform) perf = player.weapon != null && player.weapon.PerformName == extra.name;
                        else desc += $"\n<color=#9aa4b8>{(extra.dur > 0f ? $"Duração {extra.dur:0} s  •  " : "")}Recarga {extra.cd:0} s{(extra.Party ? "  •  afeta a party" : "")}  •  2 s para conjurar</color>";
                    }
                }
                else
                {
                    // Weapon keys read their remaining cooldown from keyCd, guarded by its length.
                    if (player.weapon != null && k < player.weapon.keyCd.Length) cdLeft = player.weapon.keyCd[k];
                    desc += $"\n<color=#9aa4b8>Recarga {cdMax:0.#} s</color>";
                }
                if (!castable)
                {
                    HudGlass.Slot(r, false, Color.white, 11f);
                    var c0 = GUI.color; GUI.color = new Color(1f, 1f, 1f, NarrOut);
                    var ic = SkillIcons.Get(n, c); GUI.DrawTexture(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), ic, ScaleMode.ScaleToFit);
                    GUI.color = c0;
                    Gui.KeyCap(new Rect(r.x - 5, r.y - 7, AltarTopR, AltarTopR), SkillKeys.LabelOf(2 + i));
                    if (r.Contains(mouse)) { tipName = n; tipDesc = desc; hit = r; accent = c; }
                    continue;
                }
                bool casting = castSlot == i;
                // The slot lights up when its cooldown is over or while its perform or summon is
                // active.
                bool ready = cdLeft <= 0f || perf;
                HudGlass.Slot(r, ready || casting, c, 11f);
                var c1 = GUI.color;
                GUI.color = ready || casting ? Color.white : new Color(0.5f, 0.5f, 0.55f, RiftClose);
                var ic2 = SkillIcons.Get(n, c);
                GUI.DrawTexture(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), ic2, ScaleMode.ScaleToFit);
                GUI.color = c1;
                if (casting)
                {
                    // The cast lasts 2 s, so castT 0.5 fills a quarter of the progress line.
                    float p = Mathf.Clamp01(castT / 2f);
                    Gui.RoundFrame(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), c, 2f, 12f);
                    Gui.RoundRect(new Rect(r.x + 3, r.yMax - 6, (r.width - 6) * p, 3), c, 2f);
                }
                else if (perf)
                {
                    // invocação no grimório: a barra é a vida da invocação activa
                    float p = extra != null && extra.summon ? -1f : player.weapon.PerformProgress;
                    if (extra != null && extra.summon) { var sm = Summons.Get(player, extra.sub); if (sm != null) p = 1f - sm.HpFrac; }
                    // The frame alpha pulses between 0.2 and 1.0 at 6 rad/s.
                    Gui.RoundFrame(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), new Color(c.r, c.g, c.b, 0.6f + 0.4f * Mathf.Sin(Time.time * 6f)), 2f, 12f);
                    if (p >= 0f) Gui.RoundRect(new Rect(r.x + 3, r.yMax - 6, (r.width - 6) * (1f - p), 3), c, 2f);
                }
                else if (!ready)
                {
                    // cdMax is floored at 0.1 so the division can't blow up. Example: cdLeft 3 and
                    // cdMax 12 give 0.25, so a dark band covers the bottom quarter and "3" is
                    // shown.
                    float f = Mathf.Clamp01(cdLeft / Mathf.Max(0.1f, cdMax));
                    Gui.RoundRect(new Rect(r.x, r.y + r.height * (1 - f), r.width, r.height * f), new Color(0, 0, 0, NarrIn), 10f);
                    Gui.Text(r, Mathf.CeilToInt(cdLeft).ToString(), 16, Color.white, TextAnchor.MiddleCenter, 2);
                }
                Gui.KeyCap(new Rect(r.x - 5, r.y - 7, AltarTopR, AltarTopR), SkillKeys.LabelOf(2 + i));
                if (r.Contains(mouse)) { tipName = n; tipDesc = desc; hit = r; accent = c; }
                // An invisible button over the slot lets a click cast the same slot as its key.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) CastBuff(i, false);
            }
            // The tooltip is drawn after every slot so it paints above them.
            if (tipName != null) Tooltip(new Vector2(hit.center.x, hit.y), tipName, tipDesc, accent, true);
            DrawCastBar();
        }

        /// <summary>Barra de cast-time estilo WoW.</summary>
        void DrawCastBar()
        {
            // The bar shows while a cast is running and for 0.35 s after castDoneAt, fading out.
            bool casting = castSlot >= 0;
            float overT = Time.time - castDoneAt;
            if (!casting && overT > .35f) return;   // bem rápido no disparo, mas dá pra ler
            float p = casting ? Mathf.Clamp01(castT / 2f) : 1f;
            // Fade runs from 1 to 0 over the 0.35 s tail; overT 0.175 gives 0.5.
            float fade = casting ? 1f : 1f - overT / .35f;
            float w = 300f, h = 22f;
            var r = new Rect(Gui.W * .5f - w * .5f, Gui.H * RollTime, w, h);   // abaixo do centro, longe do personagem
            var c = castCol;
            Gui.RoundRect(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), new Color(.03f, .03f, .06f, .78f * fade), 8f);
            Gui.RoundRect(new Rect(r.x, r.y, r.width * p, r.height), new Color(c.r, c.g, c.b, RiftClose * fade), 6f);
            Gui.RoundRect(new Rect(r.x, r.y, r.width * p, r.height * .4f), new Color(1, 1, 1, .22f * fade), 6f);
            if (!casting) Gui.RoundRect(r, new Color(1, 1, 1, .35f * fade), 6f);   // flash "concluído"
            Gui.RoundFrame(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2), new Color(c.r, c.g, c.b, fade), 1.5f, 7f);
            var ir = new Rect(r.x - h - 12, r.y - 4, h + 8, h + 8);
            var c0 = GUI.color; GUI.color = new Color(1, 1, 1, fade);
            GUI.DrawTexture(ir, SkillIcons.Get(castName, c), ScaleMode.ScaleToFit);
            GUI.color = c0;
            Gui.Text(new Rect(r.x + 8, r.y, r.width - 16, r.height), castName, PHay, new Color(1, 1, 1, fade), TextAnchor.MiddleLeft, 2);
            // Remaining time counts down from 2 s; castT 1.3 shows "0.7 s".
            if (casting) Gui.Text(new Rect(r.x + 8, r.y, r.width - 16, r.height), $"{Mathf.Max(0f, 2f - castT):0.0} s", 12, new Color(1, 1, 1, .9f), TextAnchor.MiddleRight, 2);
        }

        /// <summary>Buffs e efeitos ativos do jogador, com tempo restante.</summary>
        void DrawEffectIcons(float y) => DrawEffectIcons(SvmFogCell, y);
        /// <summary>
        /// Lays out one row: first the fighter's activeBuffs, which carry their own total, then the
        /// world buffs timed by until, with x carried across both loops.
        /// </summary>
        void DrawEffectIcons(float x, float y)
        {
            if (player == null) { return; }
            float s = 30f, gap = 5f;
            var mouse = Event.current.mousePosition;
            string tipName = null, tipDesc = null; Color tipCol = Color.white; Vector2 tipAt = default;
            foreach (var e in player.activeBuffs)
            {
                var r = new Rect(x, y, s, s);
                DrawEffectIcon(r, e.name, e.color, e.Left, e.total, e.debuff);
                if (r.Contains(mouse)) { tipName = e.name; tipDesc = $"{e.desc}\n<color=#9aa4b8>{Mathf.CeilToInt(e.Left)} s restantes</color>"; tipCol = e.color; tipAt = new Vector2(r.center.x, r.yMax + 6f); }
                x += s + gap;
            }
            foreach (var b in buffs)
            {
                var r = new Rect(x, y, s, s);
                float left = Mathf.Max(0f, b.until - Time.time);
                var c = Buff.ColorOf(b.kind);
                // The total is max(left, 60), so any buff with over a minute left shows a full
                // bar; 30 s left shows half.
                DrawEffectIcon(r, b.name, c, left, Mathf.Max(left, 60f), false);
                // Remaining time is formatted as m:ss; 125 s shows "2:05".
                if (r.Contains(mouse)) { tipName = b.name; tipDesc = $"{BuffText(b)}\n<color=#9aa4b8>{Mathf.FloorToInt(left / 60f)}:{Mathf.FloorToInt(left % 60f):00} restantes</color>"; tipCol = c; tipAt = new Vector2(r.center.x, r.yMax + 6f); }
                x += s + gap;
            }
            // The tooltip is stored in pendingTip instead of drawn now; whoever calls pendingTip
            // decides when it is painted.
            if (tipName != null) pendingTip = () => { Tooltip(tipAt, tipName, tipDesc, tipCol, false); };
        }

        void DrawEffectIcon(Rect r, string name, Color c, float left, float total, bool debuff)
        {
            Gui.Rect(new Rect(r.x + 2, r.y + 2, r.width, r.height), new Color(0, 0, 0, AltarStepRise));   // sombra
            GUI.DrawTexture(r, SkillIcons.Get(name, debuff ? new Color(.9f, .3f, .3f) : c), ScaleMode.ScaleToFit);
            // A total of zero or less draws an empty bar.
            float f = total > 0 ? Mathf.Clamp01(left / total) : 0;
            Gui.Rect(new Rect(r.x, r.yMax + 2, r.width, 3), new Color(0, 0, 0, .5f));
            Gui.Rect(new Rect(r.x, r.yMax + 2, r.width * f, 3), debuff ? new Color(1f, .4f, .4f) : c);
            // The numeric countdown appears only under 10 s.
            if (left < 10f) Gui.Text(new Rect(r.x, r.y + r.height - 16, r.width - 2, 16), $"{Mathf.CeilToInt(left)}", 12, Color.white, TextAnchor.LowerRight, 1);
        }

        void DrawWeaponBar()
        {
            if (player == null || onBoat || Save.equipped == null) { return; }
            float s = 46f, gap = 6f;
            float x = Gui.W / 2f - 139f - 22f - (3 * s + 2 * gap), y = Gui.H - 92f + (62 - s);
            Gui.Text(new Rect(x, y - 22, 3 * s + 2 * gap, GalHoldZ1),
                InCombat ? $"{InputUtil.KeyLabel("Tab")}  •  em combate" : InputUtil.KeyLabel("Tab"),
                13, InCombat ? new Color(1f, .6f, .5f) : new Color(1, 1, 1, RollTime), TextAnchor.MiddleCenter, 1);
            for (int i = 0; i < 3; i++)
            {
                // Save.equipped must hold at least three entries; a negative id leaves the slot
                // empty.
                int g = Save.equipped[i];
                var r = new Rect(x + i * (s + gap), y, s, s);
                bool cur = g == Save.weapon && g >= 0;
                HudGlass.Slot(r, cur, Gui.Accent, 11f);
                if (g >= 0)
                {
                    // When no item is equipped for that weapon id, the starter item's icon is
                    // used.
                    var w = ItemIcons.Get(EquippedWeaponItem(g) ?? ItemGen.Starter(g));
                    var cc = GUI.color; GUI.color = cur ? Color.white : new Color(1, 1, 1, .55f);
                    // Unity's bool conversion skips a null or destroyed texture.
                    if (w) GUI.DrawTexture(new Rect(r.x + 5, r.y + 5, r.width - 10, r.height - 10), w, ScaleMode.ScaleToFit);
                    GUI.color = cc;
                    if (cur && Save.pvpOn) PkIcon(new Rect(r.xMax - 15, r.y - 7, GalHoldZ1, GalHoldZ1), PkRed);   // PK na arma equipada
                }
            }
        }

        void Tooltip(Vector2 at, string title, string desc, Color c, bool above = true)
        {
            // The style is built once on first use and reused afterwards.
            if (tipStyle == null) { tipStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, richText = true, fontSize = 15 }; tipStyle.normal.textColor = new Color(1, 1, 1, .9f); }
            // The height is a fixed pad plus the wrapped height of the description at the text
            // width.
            float w = 340f, h = CorruptDonutOuter + tipStyle.CalcHeight(Gui.C(desc ?? ""), w - SvmFogCell);
            var r = new Rect(at.x - w / 2, above ? at.y - h - 10 : at.y, w, h);
            // The box is kept on screen with an 8 px margin on every side.
            r.x = Mathf.Clamp(r.x, 8, Gui.W - w - 8); r.y = Mathf.Clamp(r.y, 8, Gui.H - h - 8);
            Gui.Rect(r, new Color(.03f, .04f, .08f, .95f));
            Gui.Rect(new Rect(r.x, r.y, r.width, 3), c);
            Gui.Frame(r, new Color(c.r, c.g, c.b, .6f), 1f);
            Gui.Text(new Rect(r.x + 12, r.y + 8, r.width - 24, 24), title, 18, c, TextAnchor.UpperLeft, 1);
            Gui.L(new Rect(r.x + 12, r.y + 34, r.width - 24, h - LairRSafe), desc ?? "", tipStyle);
        }
        /// <summary>
        /// Counts as a caravel only when type 2 is selected and the caravel is owned.
        /// </summary>
        bool IsCaravel => Save.shipType == 2 && Save.hasCaravel;
        static string ShipTitle(int type) => type switch { 2 => "CARAVELA", 1 => "GALEÃO", _ => "VELEIRO" };
        static string ShipLower(int type) => type switch { 2 => "caravela", 1 => "galeão", _ => "veleiro" };
        /// <summary>
        /// Type 2 takes the feminine preposition and article ("na", "a"); every other type takes
        /// the masculine ones.
        /// </summary>
        static string ShipIn(int type) => (type == 2 ? "na " : "no ") + ShipLower(type);
        static string ShipThe(int type) => (type == 2 ? "a " : "o ") + ShipLower(type);
        static Color ShipAccent(int type) => type switch { 2 => VoxelFactory.Hex("8ae0a8"), 1 => VoxelFactory.Hex("ffd37a"), _ => VoxelFactory.Hex("63b0ff") };
        static int ShipPrice(int type) => type switch { 2 => CaravelPrice, 1 => 80000, _ => SailboatPrice };
        /// <summary>
        /// The camera distance depends on the ship type, with the galleon checked first.
        /// </summary>
        float ShipCamDist => IsGalleon ? 52f : IsCaravel ? TrSpeed : GalHoldZ1;
    }
}
