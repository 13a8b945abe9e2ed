using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // Buff/suporte com carga (concentração): canaliza, todo mundo vê, e a magia
        // só acontece perto do fim. Interromper (atordoar, arma ocupada ou troca de arma) cancela.
        private void CastBuff(int i, bool retry = false)
        {
            if (player == null || !player.IsAlive || onBoat) return;   // no navio o dojo fica quieto
            if (JobMode) { JobCastBuff(i); return; }
            // KeySlot returns a negative value when nothing is assigned to this key.
            int w = Save.weapon, idx = KeySlot(w, i);
            if (idx < 0 || !KeyCodeOpen(w, idx))
            { if (idx < 0) Fx.Text("Tecla " + (i + 1) + " vazia: escolha uma habilidade no K",
                  player.transform.position + Vector3.up * 2.4f, Color.white, 0.8f, 1.2f);
              else Fx.Text(KeyName(w, idx) + ": ainda trancada (veja no K)",
                  player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.55f), 0.8f, 1.2f); return; }
            // Slot ids under 100 are weapon pool keys. Class skills are stored offset by 100, so
            // idx 103 is class skill k = 3.
            if (idx < 100)
            { CastPoolKey(w, idx, i, retry); return; }
            int k = idx - 100;
            var cs = ClassSkills.Get(w, k);
            if (cs.perform) { CastPerform(w, k); return; }
            if (cs.summon) { CastSummon(cs.sub); return; }
            if (cs.special == 11)   // golpe de classe instantâneo, disparado pela arma
            {
                // A strike on cooldown or with no weapon is dropped without queueing.
                if (ClassCdLeft(w, k) > 0f || player.weapon == null) return;
                player.weapon.CancelRecovery();
                // While the weapon is busy, the key goes into the queue. A retry from that queue
                // does not queue again, so keyQueuedT keeps the time of the first press.
                if (player.weapon.Busy) { if (!retry) { keyQueued = i; keyQueuedT = Time.time; } return; }
                var pbj = PassiveTree.Compute(Save, w);
                // The cooldown and badge are applied only when the strike really fires.
                if (player.weapon.TryClassStrike(cs.name, 1f + pbj.buffPow))
                {
                    SetClassCd(w, k, cs.cd * player.cooldownMult * player.CdrOut);
                    Fx.Badge("skill:" + cs.name, player.transform.position + Vector3.up * 2.9f,
                        ClassSkills.ColorOf(w), style: 1, large: false, dur: 0.9f);
                }
                return;
            }
            // castSlot ≥ 0 means a channel is already running, so only one buff can channel at a
            // time.
            if (ClassCdLeft(w, k) > 0f || castSlot >= 0) return;
            if (player.weapon != null) player.weapon.CancelRecovery();
            if (player.weapon != null && player.weapon.Busy)
            { if (!retry) { keyQueued = i; keyQueuedT = Time.time; } return; }
            StartCoroutine(CastBuffCo(i, w, k));
        }

        // Tecla do conjunto da arma: dispara na hora pela arma, sem canal como o buff.
        private void CastPoolKey(int w, int idx, int key, bool retry)
        {
            var wpn = player.weapon;
            if (wpn == null || Save.weapon != w) return;
            // The length check lets slots past the keyCd array through with no cooldown test.
            if (idx < wpn.keyCd.Length && wpn.keyCd[idx] > 0f) return;   // em recarga
            wpn.CancelRecovery();
            if (wpn.Busy || wpn.Focused)
            { if (!retry) { keyQueued = key; keyQueuedT = Time.time; } return; }   // arma ocupada: fica na fila
            // Magia de area ganha alvo visivel: o ponto marcado fica na tela e e nele que ela cai.
            // Sem area, segue para o cast normal.
            float ar = wpn.PoolAreaRadius(idx);
            if (ar > 0f && Camera.main != null)
            {
                Vector3 pt = CastAim.PointFor(player, Camera.main, KeyboardBrain.ActionCam, wpn.PoolAreaRange(idx), out _);
                // The aim point is stored with its time, so the spell lands where the marker was
                // shown.
                player.castPoint = pt; player.castPointTime = Time.time;
                CastAim.Flash(pt, player, ar, wpn.FxColor);
            }
            if (wpn.TryKeyPool(idx))
                Fx.Badge("skill:" + wpn.PoolName(idx), player.transform.position + Vector3.up * 2.9f,
                    wpn.FxColor, style: 1, large: false, dur: 0.9f);
        }

        // Atuacao: a mesma tecla liga e solta a atuacao.
        void CastPerform(int w, int k)
        {
            if (player.weapon == null) return;
            var s = ClassSkills.Get(w, k);
            if (player.weapon.PerformName == s.name) { StopClassPerform(); return; }
            // Começar outra atuação solta a que estava em curso.
            if (player.weapon.PerformName != null && ClassCdLeft(w, k) <= 0f) StopClassPerform();
            if (ClassCdLeft(w, k) > 0f) return;                              // em recarga
            var pb = PassiveTree.Compute(Save, w);
            if (player.weapon.ClassPerform(s.sub, 1f + pb.buffPow) && player.weapon.PerformName != null)
            { perfKey = k; SetClassCd(w, k, 0.4f); }
        }

        // Buff com carga: canaliza 2 s (todo mundo vê; atordoar, arma ocupada ou troca de arma
        // interrompem), e perto do fim a magia acontece.
        IEnumerator CastBuffCo(int slot, int w, int k)
        {
            var s = ClassSkills.Get(w, k);
            Color col = ClassSkills.ColorOf(w);
            // Styles are clamped to 0–5. Style 5 and anything clamped there fall to the default
            // (Destruição) branches.
            int sty = Mathf.Clamp(s.style, 0, 5);
            castSlot = slot; castT = 0f; castName = s.name; castCol = col;
            // estilo 4 (Necromancia) usa o gesto de campo
            Fx.Magic(sty == 4 ? 7 : 1, player.transform.position, player.facing, 1.8f, 2.2f, col);
            // The cooldown is set when the channel starts, using only cooldownMult. Weapon-fired
            // class strikes also multiply by CdrOut, so the two kinds of skill recharge
            // differently.
            SetClassCd(w, k, s.cd * player.cooldownMult);   // a recarga já começa a contar (o gesto lento é o custo)
            float fxT = 0f; bool released = false;
            Sfx.Play(Snd.UltCharge, 0.45f, sty == 0 ? 0.8f : sty == 3 ? 1.4f : 1.15f, 0f);   // carga característica
            while (castT < 2f)
            {
                // These are checked every frame of the channel. Losing the player, death, a stun
                // over 0.1 s, a busy weapon or a weapon swap all end the coroutine.
                if (player == null || !player.IsAlive || dead || player.stunTimer > 0.1f
                    || (player.weapon != null && player.weapon.Busy) || Save.weapon != w)
                {   // morte, atordoar, arma ocupada ou troca de arma cortam o buff
                    // Only a cut before the release gets here with the 3 s penalty, which replaces
                    // the cooldown set at the start. After the release the spell stays applied,
                    // and the loop just frees the cast slot.
                    if (!released && player != null) { SetClassCd(w, k, 3f);    // cortado antes da magia: recarga pesada (3 s)
                        Fx.Text("Buff interrompido", player.transform.position + Vector3.up * 2.4f, new Color(1f, .7f, .6f), 0.7f, 1f); player.ClearPose(); }
                    castSlot = -1; yield break;
                }
                float dt = Time.deltaTime; castT += dt;
                // u runs from 0 to 1 over the 2 s channel. The pose switches to the release
                // gesture once u passes 0.8 (1.6 s), and the spell goes out at u ≥ 0.86 (about
                // 1.72 s), so the throw pose is already showing when the effect fires.
                float u = castT / 2f; bool bell = u > 0.8f;          // no fim a pose vira gesto de lançar
                Vector3 pos = player.transform.position;
                // If facing is near zero length, world forward is used so the cross product for rt
                // stays non-zero.
                Vector3 f = player.facing.sqrMagnitude > 0.01f ? player.facing.normalized : Vector3.forward;
                float wig = Mathf.Sin(castT * 9f);
                switch (sty)
                {
                    case 0: // Paladino: ergue as mãos de escudo em escudo
                        if (!bell) player.Pose(new Vector3(-30f + wig * 4, 30f, 35f), new Vector3(-30f - wig * 4, -30f, -35f), new Vector3(22 + wig * 2f, 0, 0), 30f);
                        else player.Pose(new Vector3(-150f, 60f, 40), new Vector3(-150f, -60f, -40), new Vector3(-18f, 0, 0), 60f);
                        break;
                    case 1: // Druida: ergue a clava e mantém acima da cabeça
                        if (!bell) player.Pose(new Vector3(-150f, -40f, 0), new Vector3(-20f, 0f, -15), new Vector3(6f, Mathf.Sin(castT * 1.5f) * 25f, 0), 20f);
                        else player.Pose(new Vector3(-90f, 0f, 0), new Vector3(-40f, 20f, -20f), new Vector3(4f, -10f, 0), 55f);
                        break;
                    case 2: // Cruzado: espada no peito, depois levanta o escudo
                        if (!bell) player.Pose(new Vector3(-80f, 50f, 0), new Vector3(-80f, -50f, 0), new Vector3(28f, 0, 0), 25f);
                        else player.Pose(new Vector3(-60f, -80f, 0), new Vector3(-60f, 80f, 0), new Vector3(-6f, 0, 0), 60f);
                        break;
                    case 3: // Arcano: traça a runa no ar (mão direita), depois abre as mãos
                        if (!bell) player.Pose(new Vector3(-170f + wig * 3f, 10f, 0), new Vector3(-70f, 30f, -20), new Vector3(-8f, 10f, 0), 22f);
                        else player.Pose(new Vector3(-100f, 0f, 0), new Vector3(-90f, 20f, 0), new Vector3(10f, 0, 0), 60f);
                        break;
                    case 4: // Necromancia: as duas mãos em gesto de invocação
                        if (!bell) player.Pose(new Vector3(-70f, 35f, 0), new Vector3(-70f, -35f, 0), new Vector3(10, 0, 0), 20f);
                        else player.Pose(new Vector3(-160f, 35f, 25), new Vector3(-160f, -35f, -25), new Vector3(-12f, 0, 0), 50f);
                        break;
                    default: // Destruição: ergue a pistola de magia a cada tremor
                        if (!bell) player.Pose(new Vector3(-60f, 60f, 0), new Vector3(-30f, 0f, -20), new Vector3(4f, 0, Mathf.Sin(castT * 5f) * 8f), 22f);
                        else player.Pose(new Vector3(-100f, -70f, 0), new Vector3(-80f, 60f, 0), new Vector3(-6f, 0, 0), 55f);
                        break;
                }
                fxT -= dt;
                // A new mote comes every 0.06 s and stops once the release pose begins, about 27
                // spawns over 1.6 s.
                if (fxT <= 0f && !bell)
                {
                    fxT = 0.06f;
                    using (NetSync.Local())
                    {
                        Vector3 rt = Vector3.Cross(Vector3.up, f);
                        switch (sty)
                        {
                            case 0:  // Paladino: fagulhas que sobem do peito
                                Fx.Mote(pos + new Vector3(Random.Range(-.8f, .8f), .1f, Random.Range(-.8f, .8f)),
                                    Vector3.up * Random.Range(1.5f, 3f), new Color(1f, .8f, .4f), col, size: .08f, dur: .6f, gravity: -.5f);
                                if (Random.value < 0.15f) Fx.Shake(0.05f + u * 0.08f, 0.05f);   // treme mais e mais
                                break;
                            case 1:  // Druida: folhas/brasas girando ao redor
                                float a = castT * 6f + Random.value;
                                Fx.Mote(pos + new Vector3(Mathf.Cos(a) * 1.3f, .4f + u * 1.2f, Mathf.Sin(a) * 1.3f),
                                    new Vector3(-Mathf.Sin(a), .2f, Mathf.Cos(a)) * 3f, new Color(.8f, 1f, .6f), col, .07f, .4f, 0f);
                                break;
                            case 2:  // Cruzado: chama fosca (sangue) a seus pés
                                Fx.Mote(pos + new Vector3(Random.Range(-.7f, .7f), .15f, Random.Range(-.7f, .7f)),
                                    Vector3.up * .6f + Random.insideUnitSphere * .3f, new Color(.15f, .05f, .25f), col, size: .16f, dur: .7f, gravity: -.2f);
                                break;
                            case 3:  // Carga arcana: runa orbitando no peito que cresce e colapsa no fim
                                Vector3 chest = player.model != null && player.model.handR != null
                                    ? player.model.handR.position : pos + Vector3.up * 2.4f;
                                // The orbit radius shrinks from 1.2 to 0.5 as u rises, and the
                                // velocity points inward, so the rune seems to collapse.
                                Vector3 off = Random.onUnitSphere * (1.2f - u * .7f);
                                Fx.Mote(chest + off, -off * 2.2f, Color.Lerp(col, Color.white, .4f), col, size: .08f, dur: .35f, gravity: 0f);
                                if (Random.value < .3f)
                                    Fx.Mote(chest, Random.insideUnitSphere * .3f, Color.white, col, size: .12f + u * .08f, dur: .15f, gravity: 0f);
                                break;
                            case 4:  // Necromancia: partículas caindo do alto
                                Fx.Mote(pos + new Vector3(Random.Range(-.9f, .9f), 3.2f, Random.Range(-.9f, .9f)),
                                    Vector3.down * 2f, Color.white, col, size: .07f, dur: .8f, gravity: 0f);
                                break;
                            default: // Destruição: faísca a cada tremor crescendo
                                Fx.Mote(pos + Vector3.up * 1.4f + rt * .2f, Vector3.up * 1.2f + Random.insideUnitSphere * .6f,
                                    Color.white, col, size: .09f, dur: .7f, gravity: -.3f);
                                break;
                        }
                    }
                }
                // The released flag makes the spell fire once per channel.
                if (!released && u >= 0.86f)
                {
                    released = true;             // a magia sai uma vez; cortar depois disso não a desfaz
                    ReleaseClassBuff(w, s, sty);
                }
                yield return null;
            }
            // If the weapon is busy when the channel ends, the pose is left alone so the weapon's
            // own animation is not wiped.
            if (player != null) { if (player.weapon == null || !player.weapon.Busy) player.ClearPose(); }
            castSlot = -1; castDoneAt = Time.time;   // a recarga já foi posta no início do canal
        }

        // O buff em si: aplica no alvo certo, cria o efeito visual da categoria e, enquanto
        // durar, mantém a aura em quem o recebeu.
        void ReleaseClassBuff(int w, ClassSkillDef s, int sty)
        {
            var pb = PassiveTree.Compute(Save, w);   // talentos de suporte valem em cada buff
            // One multiplier covers every pack and signature effect of this release. With buffPow
            // 0.2, a 0.3 pack becomes 0.36.
            float mul = 1f + pb.buffPow;             // energia amplifica a carga
            // For example, dur 8 s with buffDur 0.25 lasts 10 s.
            float sDur = s.dur * (1f + pb.buffDur);  // e estica a duração
            Color col = ClassSkills.ColorOf(w);
            Vector3 p = player.transform.position;
            bool anyParty = false;
            foreach (var fx in s.fx)   // uma carga pode dar vários pacotes de uma vez
            {
                if (fx.party)                // suporte puro: a energia vai pra quem estiver perto de você
                {
                    anyParty = true;
                    foreach (var f in PartyAround())
                    {
                        if (f.remotePlayer) Weapon.RemoteSupport?.Invoke(f, (int)fx.stat, fx.v * mul, sDur);
                        else f.Buff(fx.stat, fx.v * mul, sDur, s.name, col);
                        // anel em quem recebeu o suporte
                        if (f != player) Fx.Ring(f.transform.position, 0.25f, col, 14, 3f, 0.06f, 0.1f, inset: 0.3f);
                        // Copies per pass so each recorded closure captures its own fighter and
                        // pack, not the loop variables.
                        var tf = f; var ts = fx;
                        SupportFx.Recorded(() => SupportFx.BuffMark(tf, ts.stat, ts.v));
                    }
                }
                else
                {
                    var self = fx;
                    // Only positive values are scaled by the energy multiplier. A self penalty
                    // such as -0.1 stays at -0.1 instead of growing.
                    player.Buff(fx.stat, fx.v * (fx.v > 0f ? mul : 1f), sDur, s.name, col);
                    SupportFx.Recorded(() => SupportFx.Buff(player, self));
                }
            }
            // When any party pack went out, the caster also gets a zero-value damage mark.
            if (anyParty) SupportFx.Recorded(() => SupportFx.BuffMark(player, Fighter.BuffStat.Damage, 0f));

            switch (s.special)            // habilidades-assinatura
            {
                case 1: // fúria: 1,2 s de invulnerabilidade
                    player.invuln = Mathf.Max(player.invuln, 1.2f);
                    Fx.Afterimage(player.model, new Color(.3f, .2f, .45f), 0.5f, 0.8f, 0.7f);
                    break;
                case 2: // condenado: custa 15% da vida
                    // The cost never kills: 100 hp becomes 85, and any hp at or below about 1.18
                    // ends at 1.
                    player.hp = Mathf.Max(1f, player.hp * 0.85f);
                    Fx.Burst(p + Vector3.up, new Color(.8f, .1f, .2f), 20, 4f, 0.14f, 0.6f, 6f, 0.6f);
                    break;
                case 3: // cura: cura todos em volta
                    HealParty(s.val * mul, col); break;
                case 4: // cura ao longo do tempo do buff
                    StartCoroutine(HealOverTime(s.val * mul, sDur, col));
                    player.ShowEffect(s.name, s.desc, col, sDur);
                    break;
                case 5: // escudo: absorve uma fração da vida máxima (metade para os aliados)
                    foreach (var f in PartyAround())
                    {
                        float frac = f == player ? s.val : s.val * 0.5f;
                        // Remote players do not get a shield here. They get a support packet with
                        // stat 1 and a fixed 0.2 × mul instead.
                        if (f.remotePlayer) Weapon.RemoteSupport?.Invoke(f, 1, 0.2f * mul, sDur);
                        else
                        {
                            // The shield keeps the larger of the shield still active and the new
                            // one. For example, maxHp 200, val 0.3 and mul 1.2 give 72, or 36 for
                            // an ally at half the fraction.
                            f.shieldHp = Mathf.Max(f.Shielded ? f.shieldHp : 0f, f.maxHp * frac * mul);
                            f.shieldUntil = Time.time + sDur;
                            f.ShowEffect(s.name, "Escudo: absorve " + Mathf.RoundToInt(f.shieldHp) + " de dano.", col, sDur);
                            Fx.Ring(f.transform.position, 0.6f, new Color(.7f, .9f, 1f), 24, 4f, 1f, 0.14f, 0.5f);
                        }
                    }
                    Sfx.Play(Snd.Anvil, 0.6f, 1.4f);
                    break;
                case 6: // imune a atordoar/amedrontar e quase sem ser empurrado
                    player.ccImmUntil = Mathf.Max(player.ccImmUntil, Time.time + sDur);
                    player.stunTimer = 0f; player.fearT = 0f;
                    player.ShowEffect("Imune a controle", "Não pode ser atordoado nem amedrontado e quase não é empurrado.", col, sDur);
                    break;
                case 7: // fogo consome a maldição: remove aflição dos aliados por perto e cura
                    foreach (var f in PartyAround()) if (!f.remotePlayer) { f.curseUntil = 0f; f.fearT = 0f; }
                    HealParty(s.val * mul, col);
                    break;
                case 8: // maldição: inimigos a até 8 m perdem 25% de dano e 20% de defesa
                    foreach (var e in Combat.Enemies(player))
                    {
                        var d = (e.transform.position - p); d.y = 0;
                        // Distance is measured on the ground plane only, so height differences do
                        // not take enemies out of the 8 m radius.
                        if (d.magnitude > 8f || e.remoteMob || e.remotePlayer) continue;
                        e.Buff(Fighter.BuffStat.Damage, -0.25f, sDur, s.name);
                        e.Buff(Fighter.BuffStat.Defense, -0.2f, sDur, s.name);
                    }
                    Fx.Ring(p, 0.4f, new Color(.7f, .3f, .9f), 28, 8f, 0.1f, 0.16f, inset: 0.4f);
                    break;
                case 9: // redenção: recarregar tudo (armas e todas as teclas)
                    if (player.weapon != null)
                    {
                        for (int i = 0; i < player.weapon.cooldown.Length; i++) player.weapon.cooldown[i] = 0f;
                        for (int i = 0; i < player.weapon.keyCd.Length; i++) player.weapon.keyCd[i] = 0f;
                    }
                    Fx.Text("Recargas prontas!", p + Vector3.up * 2.6f, col, 0.9f, 1f);
                    break;
                case 10: // sorteio de carta (bônus grande, escala da energia)
                    // The integer Random.Range excludes the upper bound, giving 0 to 3, one index
                    // for each entry of the four parallel arrays below.
                    int roll = Random.Range(0, 4);
                    string[] cards = { "Carta da Força", "Carta do Olho", "Carta do Tempo", "Carta do Vento" };
                    var stats = new[] { Fighter.BuffStat.Damage, Fighter.BuffStat.Crit, Fighter.BuffStat.Cdr, Fighter.BuffStat.Move };
                    float[] vals = { 0.35f, 0.3f, 0.35f, 0.4f };
                    player.Buff(stats[roll], vals[roll] * mul, sDur, cards[roll], col);
                    // Local copies keep the recorded lambda tied to this roll's stat and value.
                    var selStat = stats[roll]; var selV = vals[roll];   // o mesmo sorteio no visitante
                    SupportFx.Recorded(() => SupportFx.BuffMark(player, selStat, selV * mul));
                    Fx.Text(cards[roll] + "!", p + Vector3.up * 2.7f, col, 1f, 1.2f);
                    break;
            }

            // fúria forte: muda a cor do efeito e da aura
            bool empowered = s.special == 2 || s.name == "Fúria do Titã" || s.name == "Chi Inabalável";
            switch (sty)  // efeito visual da categoria
            {
                case 0: // Paladino: onda, cratera e o chão sobe em volta
                {
                    var pc = empowered ? new Color(1f, 0.25f, 0.15f) : col;   // fogo no empoderado
                    Fx.Shockwave(p, 7f, pc, dur: 1.4f);
                    Fx.Crater(p, 3.2f, pc, depth: 2.6f);                     // recinto raso
                    Fx.Ground(p, 5.5f, pc, lift: StageH, rings: 1);          // o patamar sobe junto dele
                    Fx.Ring(p, 0.4f, pc, 44, 14f, 0.12f, 0.24f, inset: 0.5f);
                    Fx.Ring(p, 0.4f, Color.white, 30, 9f, 1.2f, 0.16f, inset: 0.4f); // onda fina à frente
                    Fx.Burst(p + Vector3.up, pc, 30, 8f, 0.14f, 0.6f, 8f, 0.6f, new Color(1f, .85f, .4f));
                    Fx.Impact(p + Vector3.up * 1.2f, Vector3.up, pc, 1.4f, 2);   // estalo de terra sob os pés
                    Fx.HitStop(0.06f, 0.04f);
                    Fx.Shake(0.7f, 0.3f);
                    Sfx.Play(Snd.HeavyHit, 0.9f, 0.6f);
                    Sfx.Play(Snd.UltBoom, 0.6f, 0.8f, 0f);                   // estouro de terra na base
                    // Hit damage grows with level: level 10 gives 6 + 6 = 12.
                    Combat.Radial(player, p, 6f, Combat.Hit(6f + Save.level * 0.6f, 0.5f, pc, launch: 2.5f), kbForce: 16f);
                    break;
                }
                case 1: // Druida: o vento gira ao redor
                    Fx.Ring(p, 0.3f, col, 36, 10f, 0.1f, 0.16f, inset: 0.4f);
                    Fx.Shockwave(p, 5f, col, 0.8f);
                    Fx.SpeedLines(0.5f, col);
                    using (NetSync.Local())
                        for (int i = 0; i < 40; i++)
                        {
                            // 40 motes at 0.45 rad steps sweep about 18 rad, close to three turns,
                            // rising 0.06 each up to 2.34 above the ground.
                            float ang = i * 0.45f; var t = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * 1.2f;
                            Fx.Mote(p + t + Vector3.up * (i * 0.06f), new Vector3(-t.z, 0, t.x) * 4f + Vector3.up * 5f,
                                Color.white, col, size: .08f, dur: .6f, gravity: 0f);
                        }
                    Sfx.Play(Snd.Wind, 0.9f, 1.2f);
                    Sfx.Play(Snd.Dash, 0.6f, 1.4f);                          // sopro grave + varredura aguda
                    break;
                case 2: // Cruzado: clarão escuro e rastro do corpo
                    Fx.Burst(p + Vector3.up * 0.8f, new Color(.2f, .05f, .3f), 34, 6f, 0.2f, 0.7f, -1f, 0.6f,
                        col);
                    Fx.Afterimage(player.model, col, 0.6f, 0.9f, 1.3f);
                    Fx.Shockwave(p, 4.5f, Color.Lerp(col, Color.black, 0.5f), dur: 0.8f);
                    Fx.Magic(1, p, player.facing, 2.6f, 0.9f, Color.Lerp(col, new Color(0.5f, 0.2f, 0.8f), 0.5f));
                    Sfx.Play(Snd.Wind, 0.7f, 0.6f);
                    Sfx.Play(Snd.Blink, 0.8f, 0.7f);
                    break;
                case 3: // Arcano: a runa do chão + raios convergindo na mão
                {
                    var handPos = player.model != null && player.model.handR != null
                        ? player.model.handR.position : p + Vector3.up * 1.6f;
                    Fx.Burst(handPos, col, 26, 7f, 0.1f, 0.5f, 0f, 0.6f, Color.white);
                    Fx.Magic(1, p, player.facing, 3.4f, 1.2f, col);
                    Fx.Pillar(p, col, 7f, 1.6f, 0.5f);                       // marco de luz
                    Fx.Shockwave(p, 5f, col, dur: 0.9f);
                    Fx.Impact(p + Vector3.up * 1.2f, Vector3.up, col, 1.1f, 2);
                    Sfx.Play(Snd.Rune, 0.9f, 1.3f);
                    Sfx.Play(Snd.Cast, 0.8f, 0.8f);
                    break;
                }
                case 4: // Necromancia: pilar de luz e gesto de campo
                    Fx.Pillar(p, Color.Lerp(col, Color.white, 0.4f), 10f, 2.2f, 0.6f);
                    Fx.Magic(7, p, player.facing, s.Party ? 6f : 2.8f, 1.4f, col);   // invocação de campo
                    Fx.Ring(p, 0.3f, col, 40, 12f, 0.1f, 0.14f, inset: 0.5f);
                    Fx.Burst(p + Vector3.up * 3.5f, Color.white, 26, 4f, 0.08f, 0.9f, 4f, 0.2f, col);
                    Fx.Shockwave(p, s.Party ? 12f : 5f, col, dur: 0.7f);
                    Sfx.Play(Snd.Rune, 0.8f, 1.8f);
                    Sfx.Play(Snd.Heal, 0.7f, 1.2f);
                    break;
                default: // Destruição: faíscas em leque e acorde
                    Fx.Ring(p, 0.3f, col, 36, 9f, 0.6f, 0.14f, inset: 0.45f);
                    Fx.Shockwave(p, s.Party ? 12f : 8f, col, dur: 0.8f);
                    using (NetSync.Local())
                        for (int i = 0; i < 16; i++)
                        {
                            // 16 motes at π/8 steps close one full circle.
                            float ang = i * Mathf.PI / 8f;
                            Vector3 t = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                            Fx.Mote(p + Vector3.up * 1.4f + t * .6f, t * 5f + Vector3.up * 2f, Color.white, col,
                                size: .12f, dur: .8f, gravity: -.4f);
                        }
                    Sfx.Play(Snd.Pluck, 0.8f, 1.2f, 0f);
                    Sfx.Play(Snd.Pluck, 0.7f, 1.6f, 0.05f);                   // segunda corda, mais aguda: acorde
                    break;
            }

            if (sDur > 0f)  // enquanto dura, aura em quem recebeu a magia
            {
                // Aura style 6 is kept for empowered buffs and always uses the fixed red colour in
                // place of the class colour.
                int sp = empowered ? 6 : sty;   // fúria forte mantém a chama
                var targets = s.Party ? PartyAround() : new List<Fighter> { player };
                foreach (var f in targets)
                { if (f != null && !f.remotePlayer) StartCoroutine(BuffAura(f, sp, sp == 6 ? new Color(1f, .25f, .15f) : col, sDur)); }
            }
            Fx.Badge("skill:" + s.name, p + Vector3.up * 2.9f, col, 1, false, 1.2f);
        }
    }
}
