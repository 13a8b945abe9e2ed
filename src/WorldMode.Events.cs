/*
 * Runs the scripted scenes of the caravan opening: the corruption attack, the retreat, the beast
 * that tips the cart while Toren holds it back, Toren rising as the corrupted boss, and his
 * purification. Each scene is an iterator coroutine that first clears the opening mobs and then
 * yields a chain of CutShot camera shots, so each step after a shot runs only once that shot is
 * done. Optional per-frame callbacks on the shots drive the effects and the scripted motion.
 * Fighters taken out of the scene are removed from both fighters and opActors before their
 * GameObject is destroyed and their field is nulled. CutTorenRise leaves the boss posed with its
 * cc disabled, and OpBossReady turns cc back on. OpAfterPurify ends the fight and grants the
 * reward once, guarded by opPurified.
 */
using System;
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        private System.Collections.IEnumerator CutAttack()
        {
            // Every scene starts by clearing the opening mobs, so none are left in frame while the
            // camera is scripted.
            ClearOpMobs();
            Fx.Shake(1.3f, 1.4f);
            Sfx.Play(Snd.Thunder, 0.9f, 0.5f, 0);
            Sfx.Play(Snd.Vortex, 0.8f, 0.7f, 0);
            Vector3 fire = OP(OpFire);
            // If Toren is missing, the campfire point stands in as his position, so the close-up
            // shot still has a target.
            Vector3 tp = opToren != null ? opToren.transform.position : fire;
            CutSay("Toren", "Sentiram isso? As rachaduras… estão acordando. Peguem as armas! Protejam a carroça!");
            yield return CutShot(3.6f, t => tp + new Vector3(-1.6f, 1.8f, -3.2f), t => tp + Vector3.up * 1.4f, 40f);
            // Countdown for the crack effects. It starts at 0, so the first frame of the shot
            // fires at once.
            float ft = 0f;
            yield return CutShot(3.2f,
                t => fire + new Vector3(0f, 12f - E(t) * 3f, -20f + E(t) * 4f),
                t => fire + new Vector3(0f, 0f, -6f), 52f,
                t =>
                {
                    // Frame-rate independent throttle. Once the countdown drops to 0 or below, it
                    // resets to 0.12 s, which gives about eight bursts per second.
                    ft -= Time.deltaTime;
                    if (ft > 0f) return;
                    ft = 0.12f;
                    Vector3 c = OpCampCracks[UnityEngine.Random.Range(0, OpCampCracks.Length)];
                    // The burst spot is a random camp crack offset by up to ±3 on x and ±1.5 on z,
                    // lifted 0.3. About 30% of these bursts also raise a pillar.
                    Vector3 w = OP(c) + new Vector3(UnityEngine.Random.Range(-3f, 3f), 0.3f, UnityEngine.Random.Range(-1.5f, 1.5f));
                    Fx.Burst(w, CorruptPurple, 10, 6f, 0.14f, 0.7f, 4f, 0.6f);
                    if (UnityEngine.Random.value < 0.3f) Fx.Pillar(w, CorruptPurple, 6f, 0.8f, 0.6f);
                });
            Fx.Banner("A CORRUPÇÃO ATACA!", "proteja a caravana", CorruptPurple, 2.4f);
            // Passing null speaker and null text after the last line of dialogue comes before the
            // hand-back shot, so the line does not stay up over gameplay.
            CutSay(null, null);
            // Volta para o herói.
            Vector3 from = CameraRig.OvPos;
            yield return CutShot(1.2f, t => Vector3.Lerp(from, BehindPlayer(8f, 5f), E(t)), t => Vector3.Lerp(fire, PHead, E(t)), -1f);
        }

        private System.Collections.IEnumerator CutFlee()
        {
            ClearOpMobs();
            Vector3 fire = OP(OpFire);
            // The large breach sits 46 units behind the opening origin on z. The pillar, shockwave
            // and burst all center on it.
            Vector3 big = OP(0f, 0f, -46f);
            Fx.Shake(1.6f, 1.6f);
            Sfx.Play(Snd.Thunder, 1f, 0.45f, 0);
            Fx.Pillar(big, CorruptPurple, 30f, 5f, 2f);
            Fx.Shockwave(big, 14f, CorruptPurple, 1.4f);
            Fx.Burst(big + Vector3.up, CorruptPurple, 60, 14f, 0.2f, 1.2f, 6f, 1.4f, OC(""));
            // The camera stays fixed beside the fire while its target climbs from 2 to 8 above the
            // breach.
            yield return CutShot(2.6f, t => fire + new Vector3(4f, 3f, 2f), t => big + Vector3.up * (2f + E(t) * 6f), 50f);
            // Toren's position is read only after the first shot, so the close-up uses where he
            // stands at that moment.
            Vector3 tp = opToren != null ? opToren.transform.position : fire;
            CutSay("Toren", "São muitas! Não dá para segurar. Peguem a carroça e corram para a luz do Manto!");
            yield return CutShot(3.6f, t => tp + new Vector3(-1.5f, 1.7f, 3.2f), t => tp + Vector3.up * 1.45f, 38f);
            CutSay(null, null);
        }

        private System.Collections.IEnumerator CutBeast()
        {
            ClearOpMobs();
            // Survivors are lined up along a slant. Index 0 goes to (-3.4, 0.1, 97.5), index 1 to
            // (-2.0, 0.1, 98.1) and index 2 to (-0.6, 0.1, 98.7). Null entries are skipped but
            // still keep their slot.
            for (int i = 0; i < opSurv.Count; i++)
                if (opSurv[i] != null) opSurv[i].Teleport(OP(-3.4f + i * 1.4f, 0.1f, 97.5f + i * 0.6f));
            if (opHask != null) opHask.Teleport(OP(-4.4f, 0.1f, 99f));
            if (opToren != null) { opToren.Teleport(OP(2.4f, 0.1f, 100.5f)); opToren.facing = Vector3.forward; }
            if (opCart != null) opCart.position = OP(2.4f, 0f, 103.4f);
            // The player is pulled back to z 94 only when they stand more than 96 ahead of oO on
            // z, so a player who is already behind stays put.
            if (player != null && ((Component)player).transform.position.z - oO.z > 96f) player.Teleport(OP(-1f, 0.2f, 94f));
            opBeast = OpSpawnMob(opDefBeast, 5, new Vector3(2.4f, 0f, 108.5f), 0f);
            // The beast's brain is cleared and its cc disabled before its transform is moved by
            // hand for the rise from underground.
            opBeast.brain = null;
            opBeast.cc.enabled = false;
            opBeast.facing = Vector3.back;
            // The spawn point is saved as the end of the rise. The beast is then sunk 4 units
            // below it, and the shot lerps it back up.
            Vector3 beastTop = opBeast.transform.position;
            opBeast.transform.position = beastTop + Vector3.down * 4f;
            Fx.Shake(1.2f, 1.2f);
            Sfx.Play(Snd.Thunder, 0.9f, 0.55f, 0);
            Sfx.Play(Snd.DarkMagic, 0.9f, 0.6f, 0);
            // One-shot flag, so the eruption burst and shockwave fire a single time once the shot
            // passes t = 0.2 rather than every frame.
            bool burst = false;
            yield return CutShot(2.4f,
                t => OP(-9f + E(t), 3.2f + E(t) * 0.4f, 96f + E(t) * 1.5f),
                t => OP(2.4f, 1.6f + E(t) * 1.2f, 106.5f), 48f,
                t =>
                {
                    if (opBeast == null) return;
                    // The rise uses t scaled by 1.4, so the argument to E reaches 1 near t ≈ 0.71
                    // and the beast finishes rising before the shot ends.
                    opBeast.transform.position = Vector3.Lerp(beastTop + Vector3.down * 4f, beastTop, E(t * 1.4f));
                    if (!burst && t > 0.2f)
                    {
                        burst = true;
                        Fx.Burst(beastTop + Vector3.up, CorruptPurple, 50, 12f, 0.2f, 1f, 10f, 1.2f, OC(""));
                        Fx.Shockwave(beastTop, 8f, CorruptPurple, 1.2f);
                    }
                });
            // Carroça tombada
            Sfx.Play(Snd.WallSlam, 0.9f, 0.8f, 0);
            Sfx.Play(Snd.Creak, 0.8f, 0.8f, 0);
            // The cart's start rotation and position are captured once, so every frame sets the
            // tip from the same base and nothing accumulates. Identity and zero are only used when
            // there is no cart, in which case the callback returns early.
            Quaternion cartRot0 = opCart != null ? opCart.rotation : Quaternion.identity;
            Vector3 cartPos0 = opCart != null ? opCart.position : Vector3.zero;
            yield return CutShot(1.4f, t => OP(-7.5f, 2.6f, 99f), t => OP(2.4f, 1f, 103f), 48f,
                t =>
                {
                    if (opCart == null) return;
                    // At the end of the shot the cart has rolled -88° about its local z axis and
                    // slid 1.4 along x.
                    opCart.rotation = cartRot0 * Quaternion.Euler(0f, 0f, -88f * E(t));
                    opCart.position = cartPos0 + new Vector3(1.4f * E(t), 0f, 0f);
                    // This burst fires on every frame while t < 0.1, so several small puffs stack
                    // at the moment of impact.
                    if (t < 0.1f) Fx.Burst(cartPos0 + Vector3.up * 0.5f, OC(""), 6, 4f, 0.15f, 0.6f, 4f, 0.6f);
                });
            // Toren is moved to face the beast at z 105.6 and posed as if bracing against it,
            // before his farewell line.
            if (opToren != null)
            {
                opToren.Teleport(OP(2.4f, 0.1f, 105.6f));
                opToren.facing = Vector3.forward;
                opToren.Pose(new Vector3(-95f, -18f, 0f), new Vector3(-95f, 18f, 0f), new Vector3(-16f, 0f, 0f), 30f);
            }
            Fx.Burst(OP(2.4f, 1.5f, 107f), OC(""), 20, 6f, 0.12f, 0.5f, 4f, 0.6f);
            Sfx.Play(Snd.HeavyHit, 0.8f, 0.8f, 0);
            CutSay("Toren", "Vai! Leva eles até a luz! Eu seguro essa coisa… vai, " + OpKid + "!");
            yield return CutShot(3.6f, t => OP(-3.4f + E(t) * 0.9f, 2.1f, 101.4f + E(t) * 1.2f),
                t => OP(2.4f, 1.7f, 106.3f), 40f);
            CutSay("Ferreiro Hask", "Toren, não!… Vamos, todo mundo! Não deixa o que ele fez ser à toa!");
            // The fallback spot matches where Hask was teleported earlier, so the shot still
            // frames the right place without him.
            Vector3 hp = opHask != null ? opHask.transform.position : OP(-4.4f, 0f, 99f);
            yield return CutShot(2.8f, t => hp + new Vector3(-1.6f, 1.7f, 3f), t => hp + Vector3.up * 1.4f, 38f);
            CutSay(null, null);
            Vector3 from = CameraRig.OvPos;
            // The player is turned to face forward before the camera swings behind them, so
            // BehindPlayer frames the way ahead.
            if (player != null) player.facing = Vector3.forward;
            yield return CutShot(1.2f, t => Vector3.Lerp(from, BehindPlayer(8f, 5f), E(t)), t => Vector3.Lerp(hp + Vector3.up, PHead, E(t)), -1f);
        }

        private System.Collections.IEnumerator CutTorenRise()
        {
            ClearOpMobs();
            // The beast from CutBeast is removed here, and the field is nulled even when it was
            // already null.
            if (opBeast != null) OpVanish(opBeast);
            opBeast = null;
            if (opToren != null)
            {
                // Toren is removed from both lists before Destroy, so no list keeps a reference to
                // a destroyed object.
                fighters.Remove(opToren); opActors.Remove(opToren);
                Destroy(opToren.gameObject);
                opToren = null;
            }
            if (opCart != null)
            {
                Destroy(opCart.gameObject);
                opCart = null;
            }
            OpCaravanAtArch();
            for (int i = 0; i < opSurv.Count; i++)
                if (opSurv[i] != null) opSurv[i].Teleport(OP(-3f + i * 3f, 0.1f, 206f));
            if (opHask != null) opHask.Teleport(OP(OpPlaza + new Vector3(-4f, 0.1f, 6f)));
            // Only a player who has gone past 6 short of the plaza is set back to 12 before it, so
            // they do not stand inside the boss's rise.
            if (player != null && ((Component)player).transform.position.z - oO.z > OpPlaza.z - 6f)
                player.Teleport(OP(OpPlaza + new Vector3(0f, 0.2f, -12f)));
            SpawnTorenBoss(true);
            Fighter boss = opBoss;
            // If SpawnTorenBoss produced no boss, the scene stops here without the hand-back shot.
            if (boss == null) yield break;
            // The boss starts 4.5 below its plaza mark with cc disabled, so the shot callback can
            // lift it by setting its transform directly.
            boss.cc.enabled = false;
            Vector3 pz = OP(OpPlaza);
            Vector3 top = OP(OpPlaza + new Vector3(0f, 0f, 2f)) + Vector3.up * 0.1f;
            boss.transform.position = top + Vector3.down * 4.5f;
            boss.facing = Vector3.back;
            boss.Pose(new Vector3(-30f, -30f, 0f), new Vector3(-30f, 30f, 0f), new Vector3(25f, 0f, 0f), 10f);
            Fx.Shake(1.3f, 2.4f);
            Sfx.Play(Snd.Thunder, 1f, 0.45f, 0);
            Sfx.Play(Snd.DarkMagic, 1f, 0.5f, 0);
            // Throttle for the chain bolts. Resetting to 0.09 s gives about eleven bolts per
            // second, each from a random plaza point within ±8 x and ±6 z to a random height on
            // the boss.
            float chainT = 0f;
            // Toren sobe do chão da praça, preso por correntes de corrupção.
            yield return CutShot(3.2f,
                t => pz + new Vector3(-6f + E(t), 1.2f, -9f + E(t) * 2f),
                t => boss.transform.position + Vector3.up * (1.5f + E(t)), 46f,
                t =>
                {
                    if (boss == null) return;
                    boss.transform.position = Vector3.Lerp(top + Vector3.down * 4.5f, top, E(t));
                    chainT -= Time.deltaTime;
                    if (chainT <= 0f)
                    {
                        chainT = 0.09f;
                        Fx.Lightning(pz + new Vector3(UnityEngine.Random.Range(-8f, 8f), 0.1f, UnityEngine.Random.Range(-6f, 6f)),
                            boss.transform.position + Vector3.up * UnityEngine.Random.Range(0.6f, 2.4f), CorruptPurple, 0.08f, 7, 0.16f);
                    }
                });
            // The boss is snapped to the exact top mark and its pose cleared after the shot, so no
            // rounding leftover from the last frame remains.
            boss.transform.position = top;
            boss.ClearPose();
            Fx.Burst(top + Vector3.up * 1.5f, CorruptPurple, 40, 10f, 0.18f, 0.9f, 6f, 1f, OC(""));
            CutSay("Ferreiro Hask", "Toren?! …Não. Aquela capa é dele, mas aquilo não é mais ele.");
            yield return CutShot(3.6f, t => top + new Vector3(1.6f, 2.6f, -3.6f + E(t) * 0.6f), t => top + Vector3.up * 1.8f, 38f);
            Fx.Banner("TOREN, O GUIA CORROMPIDO", "a corrupção tomou o guia da caravana", CorruptPurple, 3f);
            Sfx.Play(Snd.Gong, 0.8f, 0.6f, 0);
            CutSay(null, null);
            yield return CutShot(2.6f, t => top + new Vector3(-3f - E(t) * 2f, 1.6f + E(t), -5f - E(t) * 2f), t => top + Vector3.up * 2f, 42f);
            Vector3 from = CameraRig.OvPos;
            yield return CutShot(1.2f, t => Vector3.Lerp(from, BehindPlayer(8f, 5f), E(t)), t => Vector3.Lerp(top + Vector3.up * 2f, PHead, E(t)), -1f);
        }

        private void OpBossReady()
        {
            // The boss is spawned here if the rise scene did not create one. If spawning also
            // fails, nothing else runs.
            if (opBoss == null) SpawnTorenBoss(false);
            if (opBoss == null) return;
            Vector3 top = OP(OpPlaza + new Vector3(0f, 0f, 2f)) + Vector3.up * 0.1f;
            // A boss still more than 0.5 below the top mark, as left by an interrupted rise, is
            // snapped up.
            if (opBoss.transform.position.y < top.y - 0.5f) opBoss.transform.position = top;
            opBoss.cc.enabled = true;
            opBoss.ClearPose();
            // The fight counters are reset to their opening values on every call, so calling this
            // again restarts the boss pattern.
            opBossAtkT = 3f;
            opBossSummonT = 14f;
            opBossAtk = 0;
            opBossPause = 0f;
            opBossSwingT = 1f;
            OpCaravanAtArch();
            Fx.Banner("TOREN, O GUIA CORROMPIDO", "chefe da abertura", CorruptPurple, 2.4f);
        }

        // ========================= PURIFICATION ===========================
        private IEnumerator CutPurify()
        {
            ClearOpMobs();
            Fighter bs = opBoss;
            Vector3 pz = OP(OpPlaza);
            Vector3 bp = bs != null ? bs.transform.position : pz;
            if (bs != null)
            {
                bs.Pose(new Vector3(GalHoldZ0, -10f, 0f), new Vector3(GalHoldZ0, 10f, 0f), new Vector3(42f, 0f, 0f), 10f);
                // Clearing the OpBrain goal stops the boss from walking during the scene. A brain
                // of any other type is left alone, because the `as` cast yields null.
                var it = bs.brain as OpBrain; if (it != null) it.goal = null;
            }
            // Hask's brain stops fighting, so he does not attack during the purification.
            if (opHask != null) { var it = opHask.brain as OpBrain; if (it != null) it.fight = false; }
            MantoCurtain mc = openManto != null ? openManto.GetComponent<MantoCurtain>() : null;
            // The curtain flare is set to 1 here, and the shot callback holds it at no less than
            // 0.8.
            if (mc != null) mc.flare = 1f;
            Sfx.Play(Snd.Shrine, 0.9f, 0.9f, 0);
            float th = 0f;
            yield return CutShot(GalHoldY,
                t => { float a = Mathf.Lerp(-40f, CorruptDonutOuter, E(t)) * Mathf.Deg2Rad; return bp + new Vector3(Mathf.Sin(a) * 6f, 2.4f, -Mathf.Cos(a) * 6f); },
                t => bp + Vector3.up * 1.6f, CorruptCrossL,
                t =>
                {
                    if (mc != null) mc.flare = Mathf.Max(mc.flare, 0.8f);
                    th -= Time.deltaTime;
                    // Bolts fall every 0.1 s from random points on the z 215.5 plane, each picking
                    // one of two colors with even odds.
                    if (th > 0f) return;                      // trovão do Manto sobre o Toren
                    th = 0.1f;
                    Fx.Lightning(OP(UnityEngine.Random.Range(-14f, 14f), UnityEngine.Random.Range(2f, 14f), 215.5f),
                        bp + Vector3.up * UnityEngine.Random.Range(0.8f, 2.4f), UnityEngine.Random.value < 0.5f ? OpGold : OC("9affc8"), 0.07f, 9, 0.2f);
                });
            // The swap happens after the shot, so the camera watches the corrupted boss until the
            // moment of purification.
            OpPurifySwap();
            CutSay("Toren", "A luz… é quente. Fazia tanto tempo…");
            // The bolts struck at bp, the position saved before the swap, so bp is the fallback if
            // no clean Toren was created.
            Vector3 tp = opCleanToren != null ? opCleanToren.transform.position : bp;
            yield return CutShot(4f, t => tp + new Vector3(-1.4f, 1.4f, GalHBx1 + E(t) * 0.4f),
                t => tp + Vector3.up * NormDmg, GlHalf);
            CutSay("Toren", "Você trouxe eles até aqui, " + OpKid + ". Agora vai mais longe que eu. Fica com a minha bússola… ela sempre apontou para casa.");
            if (player != null) Fx.Text("Bússola da Caravana", player.transform.position + Vector3.up * GainLife, OpGold, 1f, 2.4f);
            Fx.Banner("BÚSSOLA DA CARAVANA", "uma lembrança do Toren  •  ela aponta para o Mundo Antigo", OpGold, 3f);
            Sfx.Play(Snd.Loot, 0.8f, 1f, 0);
            yield return CutShot(GalHAx1, t => Vector3.Lerp(tp, PHead, 0.5f) + new Vector3(-3.2f, 1.6f, -2f),
                t => Vector3.Lerp(tp + Vector3.up, PHead, 0.5f), CorruptDonutOuter);
            CutSay(null, null);
            if (opCleanToren != null)
            {
                Vector3 cp = opCleanToren.transform.position;
                Fx.Burst(cp + Vector3.up, OpGold, 60, 6f, 0.16f, 1.6f, -3f, 1.4f, OC("9affc8"));
                Fx.Pillar(cp, OpGold, 14f, 2f, 1.4f);
                Sfx.Play(Snd.Heal, 0.9f, 0.8f, 0);
                fighters.Remove(opCleanToren); opActors.Remove(opCleanToren);
                Destroy(opCleanToren.gameObject);
                // tp is moved to the spot where the clean Toren was destroyed, so the next shot
                // frames the light rising from there.
                opCleanToren = null; tp = cp;
            }
            yield return CutShot(2.4f, t => tp + new Vector3(-3f, 1.6f + E(t) * 2f, -3f), t => tp + Vector3.up * (1f + E(t) * 4f),
                CorruptCrossL);
            // Granted at this point in the scene so its effects play while the camera is on the
            // player.
            OpGiveMark();                                  // a Marca da Árvore e a bússola da caravana
            yield return CutShot(3f, t => PHead + new Vector3(-1.4f, -0.2f, 1.6f - E(t) * 0.3f), t => PHead + Vector3.down * 0.5f, TrSpeed);
            // If there are no survivors or the first one is null, the shot falls back to the
            // survivors' row at z 206.
            Vector3 sv = opSurv.Count > 0 && opSurv[0] != null ? opSurv[0].transform.position : OP(0f, 0f, 206f);
            CutSay(SurvNames[0], "O Manto… está se abrindo para nós.");
            yield return CutShot(GalHoldY, t => sv + new Vector3(-2f, 1.6f, -3f), t =>
                Vector3.Lerp(sv + Vector3.up * 1.3f, OP(0f, 8f, OpMantoZ), E(t) * 0.5f), CorruptDonutOuter);
            Vector3 hp = opHask != null ? opHask.transform.position : pz;
            CutSay("Ferreiro Hask", "Vamos. Do lado de lá ninguém mais precisa fugir. Por ele.");
            yield return CutShot(GalHoldY, t => hp + new Vector3(-1.6f, 1.6f, -2.6f), t => hp + Vector3.up * 1.35f, GlHalf);
            CutSay(null, null);
            Vector3 from = CameraRig.OvPos;
            yield return CutShot(1.2f, t => Vector3.Lerp(from, BehindPlayer(8f, 5f), E(t)), t => Vector3.Lerp(hp, PHead, E(t)), -1f);
        }

        /// Troca o chefe corrompido pelo Toren limpo, no mesmo ponto da praça.
        private void OpPurifySwap()
        {
            if (opBoss == null) return;
            // The clean Toren reuses the corrupted boss's spot, so its position is read before the
            // boss is destroyed.
            Vector3 bp = opBoss.transform.position;
            Fx.Burst(bp + Vector3.up * 1.5f, CorruptPurple, 40, 8f, 0.16f, 0.8f, 4f, 1f, OpGold);
            Fx.Flash(new Color(1f, 0.95f, 0.75f), 0.5f);
            fighters.Remove(opBoss); opActors.Remove(opBoss);
            Destroy(opBoss.gameObject);
            opBoss = null;
            // Only the x and z of the offset are passed on, so the new actor stands on the boss's
            // ground spot whatever height the boss was at.
            Vector3 local = bp - new Vector3(oO.x, OpenY, oO.z);
            opCleanToren = OpActor("Toren", TorenLook(), 1, new Vector3(local.x, 0f, local.z), new OpBrain(), 0);
            OpHideWeapon(opCleanToren, true);
            OpTornCape(opCleanToren, false);
            if (player != null)
            {
                Vector3 dir = Combat.Flat(((Component)player).transform.position - opCleanToren.transform.position);
                // The facing is changed only when the squared flat distance to the player exceeds
                // 0.01, so a near-zero vector is never normalized.
                if (dir.sqrMagnitude > 0.01f) opCleanToren.facing = dir.normalized;
            }
            opCleanToren.Pose(new Vector3(-30f, -10f, 0f), new Vector3(-60f, 10f, 0f), new Vector3(30f, 0f, 0f), 12f);
            // Toren is left seated and unarmed, so he reads as no longer hostile.
            opCleanToren.sitting = true;
        }

        /// Dá a Marca da Árvore e a bússola da caravana. Os efeitos só tocam
        /// se a marca for nova ou a recompensa ainda não tiver sido dada.
        private void OpGiveMark()
        {
            // The previous mark state is read before it is overwritten. Otherwise fresh would
            // always be false.
            bool fresh = !Save.treeMark;
            Save.treeMark = true;
            Save.caravanCompass = true;
            // Equipment is refreshed after both flags are set, so it reflects the new mark and
            // compass.
            RefreshEquipment();
            if (fresh || !opPurified)
            {
                if (player != null)
                {
                    Vector3 pp = ((Component)player).transform.position;
                    Fx.Burst(pp + Vector3.up * 1.2f, OpGold, 30, 4f, 0.12f, 0.9f, -1f, 1f, OC("9affc8"));
                    Fx.Ring(pp, 0.4f, OpGold, 36, 6f, 0.2f, 0.2f, 0.6f);
                }
                Fx.Banner("MARCA DA ÁRVORE", "título liberado: Escolhido da Árvore", OpGold, 3.4f);
                Sfx.Play(Snd.LevelUp, 0.8f, NormDmg, 0f);
            }
        }

        /// Encerra a purificação: remove o Toren, dá a marca e a recompensa única.
        private void OpAfterPurify()
        {
            // If the scene was skipped and the boss still exists, the swap runs first so the
            // corrupted boss is cleared through the same path. The clean Toren it creates is then
            // removed right below.
            if (opBoss != null) OpPurifySwap();
            if (opCleanToren != null)
            {
                fighters.Remove(opCleanToren); opActors.Remove(opCleanToren);
                Destroy(opCleanToren.gameObject);
                opCleanToren = null;
            }
            OpGiveMark();
            if (opHask != null)
            {
                var it = opHask.brain as OpBrain;
                if (it != null)
                {
                    it.fight = false;                       // desarma a arena
                    // Hask gets a new goal point and facing, so he walks off instead of staying in
                    // the arena.
                    it.goal = OP(-5f, 0f, IsoStreamR);
                    it.face = Vector3.back;
                }
            }
            // The guard flag is set before the XP, gold and kill count are granted, so calling
            // this again grants nothing more.
            if (!opPurified)                                // recompensa única
            {
                opPurified = true;
                GainXp(300);
                Save.gold += ItemCampfire;
                Save.bossKills++;
                if (player != null)
                    Fx.Text("+60 Ygras", player.transform.position + Vector3.up * RuneTrigger, Gui.Accent, 0.8f, 1.4f);
            }
        }
    }
}
