/*
 * Runs the opening chapter's later phases frame by frame. UpdateOpening turns the player position
 * into coordinates relative to the cave origin oO and then calls the handler for opPhase: the
 * escape run for phase 5, the corrupted-guide boss for phase 6 and the crossing for phase 7. The
 * escape run moves the escorts and the cart along with the player, springs one-time ambushes and
 * removes mobs left far behind. Its cutscene callbacks change the shared state. The boss is a
 * small state machine kept in shared fields (opBossAtk, its timers and opBossHalf). The spawn,
 * vanish and death helpers keep opMobs, fighters and dungeonMonsters in step with each other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Turns both guides' OpBrain into non-fighting runners at speed 0.85, calls OpHideWeapon
        /// on Toren with false and stands every seated survivor up. Null entries are skipped.
        /// </summary>
        void OpFugaRunners()
        {
            foreach (Fighter f in new Fighter[] { opToren, opHask })
            {
                if (f == null) continue;
                if (f.brain is OpBrain ob) { ob.fight = false; ob.speed = 0.85f; }
            }
            OpHideWeapon(opToren, false);
            foreach (Fighter f in opSurv) if (f != null) f.sitting = false;
        }

        /// <summary>
        /// Escape-run handler, where pl is the player position relative to the cave. It does
        /// nothing while cutOn is set.
        /// </summary>
        void UpdateFuga(Vector3 pl)
        {
            if (cutOn) return;

            // The respawn point trails the player by 4 units on z, clamped to [-13, 170]. For
            // example, pl.z 50 gives a respawn z of 46, and pl.z 200 gives 170.
            dungeonStart = OP(0f, 0.2f, Mathf.Clamp(pl.z - 4f, -13f, 170f));

            const float lead = 6.5f;
            // Toren only gets this call until the beast event. After that, the pose block further
            // down drives him.
            if (!opBeastDone) F(opToren, 2.4f, 2f);
            F(opHask, -3.2f, 1f);
            // Survivors are spaced 1.6 apart on the first argument and 0.8 apart on the second:
            // i=0 gives (-1.6, 0), i=1 gives (0, 0.8) and i=2 gives (1.6, 1.6).
            for (int i = 0; i < opSurv.Count; i++) F(opSurv[i], -1.6f + i * 1.6f, i * 0.8f);

            // The cart trails Toren only before the beast event. OpAfterBeast then parks it tipped
            // over.
            if (opCart != null && !opBeastDone && opToren != null)
            {
                Vector3 tp = opToren.transform.position, cp = opCart.position;
                // The target slot is 2.6 units ahead of Toren on z, at the opening floor height.
                Vector3 slot = new Vector3(tp.x, OpenY, tp.z + 2.6f);
                // This lifts the slot by up to 0.95 around cave-relative z 40, dropping 0.45 per
                // unit of distance. At z 41 the lift is 0.5, and from about z 42.1 it is zero.
                slot.y += Mathf.Max(0f, 0.95f - Mathf.Abs((slot.z - oO.z) - 40f) * 0.45f);
                // Horizontal gap to the slot, measured before the move, so the wheels spin faster
                // the further the cart has to catch up.
                float rolo = (new Vector3(slot.x, 0f, slot.z) - new Vector3(cp.x, 0f, cp.z)).magnitude;
                // Frame-rate-independent smoothing: each frame closes 1 - e^(-4·dt) of the gap,
                // about 6.4% per frame at 60 fps.
                opCart.position = Vector3.Lerp(cp, slot, 1f - Mathf.Exp(-Time.deltaTime * 4f));
                foreach (Transform w in opCartWheels)
                    if (w != null) w.Rotate(rolo * Time.deltaTime * 260f, 0f, 0f, Space.Self);
            }

            // Five ambush points, each fired once through its opAmbush flag when the player comes
            // within 14 units of OpCrackZ(i). Points 3 and 4 wait for the beast event.
            for (int i = 0; i < 5; i++)
            {
                if (opAmbush[i]) continue;
                if (pl.z < OpCrackZ(i) - 14f) continue;
                if (i >= 3 && !opBeastDone) continue;
                opAmbush[i] = true;
                // Point 3 can only get here after the beast, so its test is always true. Points 2
                // and 3 therefore spawn 3 mobs, and points 0, 1 and 4 spawn 2.
                int n = (i == 2 || (i == 3 && opBeastDone)) ? 3 : 2;
                for (int k = 0; k < n; k++)
                {
                    // Mobs alternate sides, with even k on -x and odd k on +x, 8 to 11 units out,
                    // and z jittered by -1 to +2 around the crack.
                    float sx = (k % 2 == 0) ? -1f : 1f;
                    OpSpawnMob(opDefCria, 2, new Vector3(sx * Rf2(8f, 11f), 0f, OpCrackZ(i) + Rf2(-1f, 2f)), Rf2(0.6f, 0.9f));
                }
                Sfx.Play(Snd.DarkMagic, 0.5f, 0.9f, 0.06f);
                if (i == 0) OpLine("Toren", "Não parem para lutar! Corram!", 3.5f);
            }
            // One-time jump hint while the player is between relative z 30 and 38.
            if (pl.z > 30f && pl.z < 38f && !opJumpTip)
            {
                opJumpTip = true;
                OpTip("Espaço", "pule a coluna caída", 5f, null, null, null);
            }

            // Walks backwards because both RemoveAt and OpVanish shrink opMobs during the loop.
            // The beast is exempt.
            for (int i = opMobs.Count - 1; i >= 0; i--)
            {
                Fighter f = opMobs[i];
                if (f == null) { opMobs.RemoveAt(i); continue; }
                if (f == opBeast) continue;
                // How far the mob lags behind the player on z. The mob's world z is first made
                // cave-relative by subtracting oO.z.
                float atras = pl.z - (f.transform.position.z - oO.z);
                if (atras > 26f) OpVanish(f);     // ficou pra trás: é limpeza, não morrer
            }

            // Beast event at relative z 90. The flag is set before PlayCut so later frames cannot
            // trigger it again, and the early return skips the rest of this frame.
            if (!opBeastDone && pl.z >= 90f)
            {
                opBeastDone = true;
                // Runs after the beast cutscene: it registers MireBrand, cleanses with the weapon
                // skipped, snaps the actors into place through OpAfterBeast, then plays thunder
                // and gold bursts.
                PlayCut(CutBeast(), () =>
                {
                    MireBrand.Register();
                    Cleanse(skipWeapon: true);
                    OpAfterBeast();
                    Sfx.Play(Snd.Thunder, 0.6f, 0.5f, 0.06f);
                    if (opToren != null)
                        Fx.Burst(opToren.transform.position + Vector3.up * .8f, OpGold, 26, 6f, 0.15f, 0.9f, -1f, 0.6f);
                    if (opHask != null)
                        Fx.Burst(opHask.transform.position + Vector3.up * .8f, OpGold, 14, 4.5f, 0.14f, 0.75f, -1f, 0.6f);
                    Fx.Burst(new Vector3(oO.x, OpenY, oO.z + 12.3f) + Vector3.up, OpGold, 40, 9f, 0.16f, 1f, -1f, 0.7f);
                }, 10f);
                return;
            }

            // After the beast event, Toren is held in a pose that oscillates with the sine of
            // Time.time. The beast emits purple bursts with probability dt·3 per frame, which
            // averages about 3 per second.
            if (opBeastDone && opToren != null && opBeast != null)
            {
                float t = Time.time;
                opToren.Pose(new Vector3(-95f + Mathf.Sin(t * 9f) * 6f, -18f, 0f),
                             new Vector3(-95f + Mathf.Sin(t * 9f + 1f) * 6f, 18f, 0f),
                             new Vector3(-16f, 0f, Mathf.Sin(t * 5f) * 4f), 20f);
                if (Random.value < Time.deltaTime * 3f)
                    Fx.Burst(opBeast.transform.position + Vector3.up * 1.5f, CorruptPurple, 6, 4f, 0.12f, 0.5f, 4f, 0.6f);
            }

            // Once past relative z 178 after the beast, the rising cutscene plays and then
            // AfterRising runs.
            if (opBeastDone && pl.z >= 178f)
            {
                PlayCut(CutTorenRise(), AfterRising);
            }
        }

        /// <summary>
        /// Uniform value in [a, b) from rng. For example, Rf2(8, 11) with a draw of 0.5 gives 9.5.
        /// </summary>
        float Rf2(float a, float b) => a + (float)rng.NextDouble() * (b - a);

        /// <summary>
        /// Removes a mob without the death path, so unlike OpMobDied there is no kill count, XP or
        /// gold. It plays a burst, takes the mob out of all three lists and destroys its
        /// GameObject.
        /// </summary>
        void OpVanish(Fighter m)
        {
            if (m == null) return;
            Fx.Burst(m.transform.position + Vector3.up * .6f, CorruptPurple, 10, 4f, 0.12f, 0.5f, 3f, 0.6f);
            opMobs.Remove(m);
            fighters.Remove(m);
            dungeonMonsters.Remove(m);
            Destroy(m.gameObject);
        }

        /// <summary>
        /// Vanishes every op mob except those listed in opDummies, iterating backwards because
        /// OpVanish removes from opMobs.
        /// </summary>
        void ClearOpMobs()
        {
            for (int i = opMobs.Count - 1; i >= 0; i--)
                if (opMobs[i] != null && !opDummies.Contains(opMobs[i])) OpVanish(opMobs[i]);
        }

        /// <summary>
        /// Puts the beast, Toren and the cart into their post-beast places. The beast is only
        /// lifted when it sits more than 0.3 below the target height; otherwise its position is
        /// kept.
        /// </summary>
        void OpAfterBeast()
        {
            if (opBeast != null)
            {
                Vector3 to = OP(2.4f, 0.15f, 108.5f);
                if (opBeast.transform.position.y < to.y - 0.3f) opBeast.transform.position = to;
                opBeast.facing = Vector3.back;
            }

            if (opToren != null)
            {
                Vector3 ting = OP(2.4f, 0.1f, 105.6f);
                // Toren is teleported only if his horizontal distance from the spot is over 0.8,
                // so a guide who is already close doesn't visibly jump.
                if (Combat.Flat(opToren.transform.position - OP(2.4f, 0f, 105.6f)).magnitude > 0.8f)
                    opToren.Teleport(ting);
            }
            if (opToren != null) { opToren.facing = Vector3.forward; if (opToren.brain is OpBrain tb) tb.goal = null; }
            // The cart is tipped on its side (-88° about z) at a fixed spot, and the next line
            // resets the wheel spin that UpdateFuga built up.
            if (opCart != null) { opCart.rotation = Quaternion.Euler(0f, 0f, -88f); opCart.position = OP(3.8f, 0f, 103.4f); }
            foreach (Transform w in opCartWheels) if (w != null) w.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Clears the wheel list first so that UpdateFuga spins only the new cart's wheels.
        /// </summary>
        void BuildCart(Vector3 local)
        {
            opCartWheels.Clear();
            opCart = CaravanCart(dungeonRoot, OP(local), opCartWheels);

        }

        /// <summary>
        /// Builds the cart from voxel cubes under a named root. Four wheel pivots sit at the
        /// corners, each a cross of two rim bars plus a wood block, and each pivot is added to
        /// wheels when a list is given.
        /// </summary>
        static Transform CaravanCart(Transform parent, Vector3 worldPos, List<Transform> wheels)
        {
            Transform root = new GameObject("CarrocaDaCaravana").transform;
            root.SetParent(parent, false);
            // SetParent with false keeps the local transform; the world position is then set
            // directly.
            root.position = worldPos;
            Color wood = OC("7a5432"), rim = OC("2a1d12"), cloth = OC("c8b48a");
            VoxelFactory.Cube(root, new Vector3(0f, 0.75f, 0f), new Vector3(1.6f, 0.18f, 2.6f), wood, false);
            VoxelFactory.Cube(root, new Vector3(-0.78f, 1.05f, 0f), new Vector3(0.08f, 0.5f, 2.6f), rim, false);
            VoxelFactory.Cube(root, new Vector3(0.78f, 1.05f, 0f), new Vector3(0.08f, 0.5f, 2.6f), rim, false);
            VoxelFactory.Cube(root, new Vector3(0f, 1.05f, -1.28f), new Vector3(1.6f, 0.5f, 0.08f), rim, false);
            VoxelFactory.Cube(root, new Vector3(0f, 1.25f, 0.2f), new Vector3(1.2f, 0.6f, 1.6f), cloth, false);
            VoxelFactory.Cube(root, new Vector3(0.3f, 1.65f, -0.4f), new Vector3(0.5f, 0.4f, 0.5f), OC("1a1f24"), false);
            VoxelFactory.Cube(root, new Vector3(0f, 0.7f, 1.9f), new Vector3(0.1f, 0.1f, 1.4f), rim, false);

            foreach (var w in new[] { new Vector3(-0.9f, .45f, -0.8f), new Vector3(0.9f, .45f, -0.8f), new Vector3(-0.9f, .45f, 0.8f), new Vector3(0.9f, .45f, 0.8f) })
            {
                Transform whl = VoxelFactory.Pivot(root, w, "Roda");
                VoxelFactory.Cube(whl, Vector3.zero, new Vector3(0.12f, 0.9f, 0.25f), rim, false);
                VoxelFactory.Cube(whl, Vector3.zero, new Vector3(0.12f, 0.25f, 0.9f), rim, false);
                VoxelFactory.Cube(whl, Vector3.zero, new Vector3(0.14f, 0.65f, 0.65f), wood, false);
                wheels?.Add(whl);
            }
            return root;
        }

        /// <summary>
        /// Builds the plaza for a restored step. Step 6 spawns the boss and enters phase 6; any
        /// other step marks the plaza purified and enters phase 7.
        /// </summary>
        void SetupPlaza(int step)
        {
            SpawnCaravan(Vector3.zero, OpPlaza + new Vector3(-4f, 0f, 8f), OpPlaza + new Vector3(0f, 0f, 13f));
            OpPlace(OpPlaza + new Vector3(0f, 0f, -12f));

            OpCaravanAtArch();
            if (step == 6) { SpawnTorenBoss(false); OpBossReady(); SetOpPhase(6); }
            else { opPurified = true; SetOpPhase(7); }
        }

        void OpCaravanAtArch()
        {
            // Survivors line up 3 units apart at relative z 207, facing back, at speed 0.9.
            for (int i = 0; i < opSurv.Count; i++)
                if (opSurv[i] != null && opSurv[i].brain is OpBrain b)
                {
                    b.goal = OP(-3f + i * 3f, 0f, 207f);
                    b.face = Vector3.back;
                    b.speed = 0.9f;
                }
            if (opHask != null && opHask.brain is OpBrain h)
            {
                h.fight = true; h.fightRange = 28f;
                h.home = OP(OpPlaza + new Vector3(-4f, 0f, 6f));
                h.face = Vector3.back;
            }
        }

        /// <summary>
        /// Only one boss can exist at a time. With rising set, it spawns 3 units lower.
        /// </summary>
        void SpawnTorenBoss(bool rising)
        {
            if (opBoss != null) return;
            Vector3 where = OpPlaza + new Vector3(0f, rising ? -3f : 0f, 2f);
            Fighter b = OpActor("Toren, o Guia Corrompido", TorenLook(), 1, where,
                new OpBrain { speed = 0.75f, stop = 2.2f }, 1);
            b.transform.localScale = Vector3.one * 1.35f;
            OpTornCape(b, true);
            float nLvl = Save.level;
            // Max HP grows 12% per save level: level 1 gives 1700, and level 6 gives 1700 × 1.6 =
            // 2720.
            b.maxHp = 1700f * (1f + .12f * (nLvl - 1f));
            // minHp of 1 is the floor that UpdateBoss6 watches (hp ≤ 1.5) to start the
            // purification.
            b.hp = b.maxHp; b.minHp = 1f;
            b.damageMult = 0.40f;
            b.knockResist = 0.85f;
            b.group = 0;
            opBoss = b;
        }

        /// <summary>
        /// The respawn point is set before the cutscene and null guards so it stays current. After
        /// that the order is: defeat check, half-HP pause, running attack state, then choosing the
        /// next action.
        /// </summary>
        void UpdateBoss6()
        {
            dungeonStart = OP(OpPlaza + new Vector3(0f, .2f, -12f));   // cai na praça atacada, não na casa
            if (cutOn || opBoss == null || player == null) return;
            Fighter b = opBoss;
            OpBrain br = b.brain as OpBrain;
            Vector3 bp = b.transform.position, pp = player.transform.position;
            float t = Time.deltaTime;

            // Defeat check: all mobs are cleared, then the purify cutscene runs, and its callback
            // enters phase 7.
            if (b.hp <= b.minHp + .5f)
            {
                ClearOpMobs();
                PlayCut(CutPurify(), () => { OpAfterPurify(); SetOpPhase(7);
                    OpTip("W", "atravesse o Manto com a caravana", 8f); });
                return;
            }

            // metade da barra: ajoelha e fica livre um instante
            if (!opBossHalf && b.HpFrac < .5f)
            {
                // Fires only the first time HP drops below half. It gives a 3.4 s pause and
                // cancels any attack in progress.
                opBossHalf = true;
                opBossPause = 3.4f;
                opBossAtk = 0;
                b.Pose(new Vector3(-150f, -30f, 0f), new Vector3(-150f, 30f, 0f),
                       new Vector3(14f, 0f, 0f), 14f);
                OpLine("Toren", "…" + OpKid + "? Você… chegou… Me para… antes que eu machuque eles…", 3.6f);
                Fx.Burst(bp + Vector3.up * 2f, OpGold, 20, 5f, 0.12f, 0.8f, -1f, 0.6f);
            }
            // During the pause the boss has no goal. When the pause runs out, the pose clears and
            // movement speed becomes 1.25×.
            if (opBossPause > 0f)
            {
                opBossPause -= t;
                if (br != null) br.goal = null;
                if (opBossPause <= 0f)
                {
                    b.ClearPose();
                    b.moveMult = 1.25f;
                    OpLine("Toren", "GRRAAAH!", 1.4f);
                    Fx.Shake(0.6f, 0.4f);
                }
                return;
            }

            bool half = opBossHalf;
            // After half HP every cooldown is multiplied by 0.72; for example, the 16 s summon
            // interval becomes 11.52 s.
            float cool = half ? 0.72f : 1f;

            // Attack state: 0 chooses, 1 winds up the dash, 2 dashes and 3 winds up the slam. Each
            // running state returns before the choosing code.
            switch (opBossAtk)
            {
                case 1:     // telegrafa: para, mira
                    if (br != null) br.goal = null;
                    b.facing = opBossAtkDir;
                    // When the windup ends, a dash of 24 along the aimed direction lasts 0.55 s.
                    if (Time.time >= opBossAtkUntil)
                    {
                        opBossAtk = 2;
                        opBossHitDone = false;
                        opBossAtkUntil = Time.time + 0.55f;
                        b.Dash(opBossAtkDir * 24f, 0.55f);
                        Sfx.Play(Snd.Dash, 0.8f, 0.7f, 0.06f);
                    }
                    return;
                case 2:     // o bote
                    // opBossHitDone limits each dash to one hit, within 2.4 flat units.
                    if (!opBossHitDone && Combat.Flat(pp - bp).magnitude < 2.4f)
                    {
                        opBossHitDone = true;
                        OpBossHit(0.17f, opBossAtkDir * 16f, 0.5f);
                    }
                    Fx.Burst(bp + Vector3.up * .3f, CorruptPurple, 2, 3f, 0.1f, 0.4f, 2f, 0.6f);
                    if (Time.time >= opBossAtkUntil) { opBossAtk = 0; b.ClearPose(); }
                    return;
                case 3:     // o impacto: onda, e quem está perto é atirado
                    if (br != null) br.goal = null;
                    // The slam lands on the position stored when it was chosen, so a player who
                    // has moved beyond 4.8 units from it escapes.
                    if (Time.time >= opBossAtkUntil)
                    {
                        opBossAtk = 0;
                        b.Pose(new Vector3(20f, -10f, 0f), new Vector3(20f, 10f, 0f),
                               new Vector3(24f, 0f, 0f), 30f);
                        StartCoroutine(OpClearPoseLater(b, .5f));
                        Fx.Shockwave(opBossAtkPos, 4.8f, CorruptPurple, 1.2f);
                        Fx.Burst(opBossAtkPos + Vector3.up * .3f, CorruptPurple, 30, 10f, 0.16f, 0.8f, 8f, 1f, OC(""));
                        Fx.Shake(0.7f, 0.35f);
                        Sfx.Play(Snd.WallSlam, 0.9f, 0.7f, 0.06f);
                        if (Combat.Flat(pp - opBossAtkPos).magnitude < 4.8f)
                            OpBossHit(0.21f, Combat.Flat(pp - opBossAtkPos).normalized * 10f, 0.6f);
                    }
                    return;
            }

            // escolha do golpe
            if (br != null) { br.goal = pp; br.stop = 2.2f; br.speed = 0.8f; }
            // These timers only run when no attack or pause is active.
            opBossAtkT -= t;
            opBossSummonT -= t;
            float d = Combat.Flat(pp - bp).magnitude;

            // Summoning wins over attacks in the same frame: 2 sprouts normally, 3 after half HP.
            if (opBossSummonT <= 0f)
            {
                opBossSummonT = 16f * cool;
                b.Pose(new Vector3(-170f, -10f, 0f), new Vector3(-170f, 10f, 0f),
                       new Vector3(-12f, 0f, 0f), 16f);
                StartCoroutine(OpClearPoseLater(b, .9f));
                OpLine("Toren", "…venham… venham para mim…", 2f);
                for (int k = 0; k < (half ? 3 : 2); k++)
                    OpSpawnMob(opDefBroto, 2, OpPlaza + new Vector3(Rf2(-8f, 8f), 0f, Rf2(-6f, 2f)), .9f);
                Sfx.Play(Snd.DarkMagic, 0.8f, 0.7f, 0.06f);
                return;
            }
            if (opBossAtkT <= 0f)
            {
                // The next attack comes in 4.5 to 6.5 s, scaled by cool. Far away (over 6 units),
                // a dash is picked 75% of the time; close up, 35%.
                opBossAtkT = UnityEngine.Random.Range(4.5f, 6.5f) * cool;
                if (d > 6f ? UnityEngine.Random.value < 0.75f : UnityEngine.Random.value < 0.35f)
                {
                    opBossAtk = 1;
                    // If the player is nearly on top of the boss, it aims along its current facing
                    // rather than normalizing a near-zero vector.
                    opBossAtkDir = (Combat.Flat(pp - bp).sqrMagnitude > .01f) ? Combat.Flat(pp - bp).normalized : b.facing;
                    // The windup is 1 s, or 0.8 s after half HP. The telegraph uses the same
                    // remaining time.
                    opBossAtkUntil = Time.time + 1.0f * (half ? .8f : 1f);
                    Telegraph.Line(bp, opBossAtkDir, 14f, 2.4f, opBossAtkUntil - Time.time, Telegraph.Danger, b);
                    b.Pose(new Vector3(-60f, -20f, 0f), new Vector3(-30f, 20f, 0f),
                           new Vector3(22f, 0f, 0f), 16f);
                }
                else
                {
                    opBossAtk = 3;
                    opBossAtkPos = new Vector3(pp.x, OpenY, pp.z);
                    opBossAtkUntil = Time.time + 1.1f * (half ? .85f : 1f);
                    Telegraph.Circle(opBossAtkPos, 4.8f, opBossAtkUntil - Time.time, Telegraph.Heavy, b);
                    b.Pose(new Vector3(-175f, -8f, 0f), new Vector3(-175f, 8f, 0f),
                           new Vector3(-16f, 0f, 0f), 14f);
                }
                return;
            }
            // Melee swing when within 2.8 units and the swing timer has run out. The timer is
            // decremented after this check.
            if (d < 2.8f && opBossSwingT <= 0f)
            {
                opBossSwingT = 1.6f * cool;
                b.Pose(new Vector3(-150f, -20f, 0f), new Vector3(-40f, 10f, 0f),
                       new Vector3(-10f, 0f, 0f), 18f);
                StartCoroutine(OpBossSwing(b));
            }
            opBossSwingT -= t;
        }

        /// <summary>
        /// After a 0.45 s windup, the swing hits if the player is within 3.1 units and in front
        /// (dot &gt; 0.2, roughly within 78° of facing). It stops if the boss or player is gone or
        /// the opening has ended.
        /// </summary>
        IEnumerator OpBossSwing(Fighter b)
        {
            yield return new WaitForSeconds(.45f);
            if (b == null || player == null || !inOpening) yield break;
            b.Pose(new Vector3(10f, -10f, 0f), new Vector3(-20f, 10f, 0f),
                   new Vector3(16f, 0f, 0f), 30f);
            Vector3 bp2 = b.transform.position;
            Vector3 to = Combat.Flat(player.transform.position - bp2);
            Fx.SlashArc(bp2 + Vector3.up * 1.2f, b.facing, 3f, 120f, CorruptPurple, 1.1f, false, .12f);
            Sfx.Play(Snd.HeavySwing, 0.7f, 0.8f, 0.06f);
            if (to.magnitude < 3.1f && Vector3.Dot(to.normalized, b.facing) > 0.2f)
                OpBossHit(0.09f, to.normalized * 7f, 0.2f);
            yield return new WaitForSeconds(.35f);
            if (b != null) b.ClearPose();
        }

        /// <summary>
        /// Clears the pose after t seconds, unless the fighter has been destroyed by then.
        /// </summary>
        IEnumerator OpClearPoseLater(Fighter f, float t)
        {
            yield return new WaitForSeconds(t);
            if (f != null) f.ClearPose();
        }

        /// <summary>
        /// Damage is a fraction of the player's max HP divided by the boss's DmgOut ×
        /// weaponTierMult, with a floor of 0.05. For example, max HP 200, frac 0.17 and a divisor
        /// of 0.4 give 85.
        /// </summary>
        void OpBossHit(float frac, Vector3 knock, float stun)
        {
            if (player == null || opBoss == null || !player.IsAlive) return;
            float dmg = player.maxHp * frac / Mathf.Max(0.05f, opBoss.DmgOut * opBoss.weaponTierMult);
            player.TakeHit(new HitInfo { attacker = opBoss, damage = dmg, knockback = knock, stun = stun, heavy = true, fxColor = CorruptPurple });
        }

        /// <summary>
        /// Triggers once, through opCrossing, at relative z 210 or more within 14 units of the
        /// centre line. Phase 8 has no handler in UpdateOpening.
        /// </summary>
        void UpdateCross(Vector3 pl)
        {
            dungeonStart = OP(OpPlaza + new Vector3(0f, 0.2f, -6f));
            if (cutOn || opCrossing) return;
            if (pl.z >= 210f && Mathf.Abs(pl.x) < 14f)
            {
                opCrossing = true;
                opPhase = 8;
                PlayCut(CutCross(), () => FinishOpening(false));
            }
        }

        void UpdateOpening(Vector3 pp)
        {
            // Top-level per-frame entry. It only runs during the opening with a player present.
            if (!inOpening || player == null) return;
            float t = Time.deltaTime;
            opPhaseT += t;

            // o mundo da abertura sempre em relação à gruta, não à origem
            Vector3 pl = pp - new Vector3(oO.x, OpenY, oO.z);

            // Forces a far clip of 700 every frame, with a tolerance of 1.
            if (cam != null && Mathf.Abs(cam.farClipPlane - 700f) > 1f) cam.farClipPlane = 700f;

            // The weapon sockets are toggled only when their state differs from what weaponless
            // requires.
            bool weaponless = !Save.chosenStart && !showStarter;
            KeyboardBrain.Unarmed = weaponless;
            if (player.model != null)
            {
                if (player.model.weaponSocket != null && player.model.weaponSocket.gameObject.activeSelf == weaponless)
                    player.model.weaponSocket.gameObject.SetActive(!weaponless);
                if (player.model.weaponSocketL != null && player.model.weaponSocketL.gameObject.activeSelf == weaponless)
                    player.model.weaponSocketL.gameObject.SetActive(!weaponless);
            }

            // Player HP floor: maxHp during cutscenes, 30% of max in phase 5 (30 for a max of
            // 100), and 0 otherwise.
            player.minHp = (opPhase == 5 || cutOn) ? player.maxHp * (cutOn ? 1f : 0.3f) : 0f;
            if (!opMoodSet) OpMood();

            // Every team-0 actor is refilled to full HP each frame.
            foreach (Fighter f in opActors)
                if (f != null && f.team == 0) f.hp = f.maxHp;
            // Talk points follow their transforms each frame.
            foreach (KeyValuePair<Interactable, Transform> kv in opTalkers)
                if (kv.Value != null) kv.Key.pos = kv.Value.position;

            switch (opPhase)
            {
                case 1: case 2: case 3: case 4:
                    UpdateCamp(pl);
                    break;
                case 5:
                    UpdateFuga(pl);
                    break;
                case 6:
                    UpdateBoss6();
                    break;
                case 7:
                    UpdateCross(pl);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// The flag is set first, so the mood is applied once until OpRespawn resets it. The zone
        /// is still assigned when there is no Background.
        /// </summary>
        void OpMood()
        {
            opMoodSet = true;
            Background bg = Background.I;
            dungeonZone = Zone.Forgotten;
            curZone = dungeonZone;
            if (bg == null) return;
            bg.SetMood(
                new Color(16f/255f, 8f/255f, 11f/255f),
                new Color(12f/255f, 6f/255f, 9f/255f),
                0.55f);
            bg.petals = false;
            bg.sunScale = 0.7f;
            bg.celestial = false;
            bg.regionSnow = 0f;
            bg.regionDust = 0f;
        }

        /// <summary>
        /// The spawn sits 0.15 above the cave-relative point and is registered in fighters,
        /// dungeonMonsters and opMobs. Only non-dummy definitions get the corruption body.
        /// </summary>
        Fighter OpSpawnMob(MonsterDef def, int level, Vector3 local, float emerge = 0f)
        {
            Vector3 pos = OP(local) + Vector3.up * 0.15f;
            GameObject go = new GameObject(def.name);
            go.transform.SetParent(dungeonRoot, true);
            go.transform.position = pos;
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(def, level, new MonsterBrain(def, pos) { relentless = true });   // daqui não se foge
            // Random facing angle in [0, 2π).
            float ang = (float)rng.NextDouble() * Mathf.PI * 2f;
            f.facing = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            fighters.Add(f);
            dungeonMonsters.Add(f);
            opMobs.Add(f);
            if (!def.dummy)
            {
                CorruptVfx.Root = dungeonRoot;     // cai no dungeonRoot p/ limpar
                CorruptBody.Apply(f, emerge);
            }
            return f;
        }

        /// <summary>
        /// Removal is scheduled 1.4 s later. Dummies give nothing. Kills of other mobs are counted
        /// even when the player is dead, but the rewards need a live player: 2 to 5 gold, XP, and
        /// 60% of that XP as weapon XP, rounded.
        /// </summary>
        void OpMobDied(Fighter victim)
        {
            StartCoroutine(RemoveLater(victim, 1.4f));
            opMobs.Remove(victim);
            MonsterDef def = victim.monsterDef;
            if (def == null || def.dummy) return;
            opKills++;
            if (player == null || !player.IsAlive) return;
            int xp = MonsterDefs.Xp(def, victim.level);
            int g = 2 + rng.Next(4);
            Save.gold += g;
            Save.kills++;
            Vector3 at = victim.transform.position;
            Fx.Text("+" + xp + " XP", at + Vector3.up * 2.2f, new Color(0.78f, 0.62f, 1f), 0.55f, 1.1f);
            Fx.Text("+" + g + " Ygras", at + Vector3.up * 1.75f, Gui.Accent, 0.5f, 1.1f);
            GainXp(xp);
            GainWeaponXp(Mathf.RoundToInt(xp * 0.6f));
        }

        /// <summary>
        /// Replaces the player with a fresh one at dungeonStart, which the phase handlers keep up
        /// to date.
        /// </summary>
        void OpRespawn()
        {
            dead = false;
            canBeRevived = false;
            if (player != null)
            {
                fighters.Remove(player);
                Destroy(player.gameObject);
            }
            Vector3 at = dungeonStart;
            SpawnPlayer(at);
            curZone = (Zone)255;          // re-dispara o humor deste piso
            // Lets OpMood run again on the next UpdateOpening.
            opMoodSet = false;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
            }
            // The warp-in and the banner both play at the same respawn point.
            WarpIn(at, OpLeaf);
            Fx.Banner("DE PÉ, FORASTEIRO", "a caravana não deixa ninguém para trás", OpLeaf, 2.2f);
        }
    }
}
