/*
 * Stages a boss or event summon: a temporary hierarchy of magic circles, spinning rune rings and a
 * point light is built around the spawn point, then a per-frame loop plays a timeline scaled to
 * dur. During that timeline the summoned fighter's model is pushed underground and eased back up,
 * there is a roar pose with flashes, and a final burst with a crater in front of it. Visual
 * effects run inside NetSync.Local scopes. The shared sunkModels list holds the sinking model
 * while it rises. When the loop ends, the model position and pose are restored and the hierarchy
 * is destroyed.
 */
using System.Collections;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Cerimonial de invocar boss/evento: o círculo mágico abre no chão, runas giram, o monstro (que já apareceu afundado na
    /// base pelo spawn dirigido) corta pra cima até a superfície soltando flash e onda de choque. Pedido: mobs de boss/mundo/dungeon
    /// aparecem do nada; agora sobem da magia.</summary>
    public partial class WorldMode
    {
        /// <summary>
        /// def supplies the colours, scale and id. c is the circle centre, dur sets the length of
        /// the timeline, final selects the larger variant, and known is the fighter to raise if it
        /// is already found.
        /// </summary>
        public IEnumerator BossSummonFx(MonsterDef def, Vector3 c, float dur, bool final, Fighter known)
        {
            Color col = def.fx, hot = Color.Lerp(def.fx, Color.white, NarrIn), dark = Color.Lerp(def.color, Color.black, NarrIn);
            // The radius is 13 for finals and RWallH otherwise, and is multiplied by 1.25 when
            // InstHeroic.
            float R = (final ? 13f : RWallH) * (InstHeroic ? 1.25f : 1f);
            // The effects are parented under the dungeon root when one exists and under the world
            // root otherwise.
            Transform anchor = dungeonRoot != null ? dungeonRoot : root;
            var fxRoot = new GameObject("BossSummonFx").transform;
            fxRoot.SetParent(anchor, false);
            fxRoot.position = c;
            Vector3 ground = c + Vector3.up * 0.07f;
            using (NetSync.Local()) // só feedback visual — cada cliente roda o seu, sem pacote
            {
                // 3 círculos concêntricos + marca no chão + tempestade de runas + anel de choque.
                MagicCircle.Create(ground, MagicFx.Lying(Vector3.forward), R, col, hot, dur + 1.4f, fxRoot);
                MagicCircle.Create(ground + Vector3.up * 0.03f, MagicFx.Lying(Vector3.right), R * 0.64f, hot, Color.white, dur + NormDmg, fxRoot);
                MagicCircle.Create(ground + Vector3.up * 0.06f, MagicFx.Lying(Vector3.forward), R * NarrOut, col, hot, dur + 0.8f, fxRoot);
                Fx.Ground(c, R * 0.95f, col, dur + 1.6f);
                Fx.Spell(10, c, R * 1.45f, dur + RuneTrigger, Color.Lerp(col, dark, 0.55f)); // tempestade de runas pelo anel
                Fx.Ring(c, 0.5f, col, 48, R * 1.2f, 0.15f, NarrOut, 0.6f);                // anel de choque quente rumo ao exterior
                Fx.Shake(AltarStepRise, 0.4f);
            }
            Sfx.Play(Snd.DarkMagic, 0.9f, 0.6f);
            Sfx.Play(Snd.UltCharge, 0.8f, NarrIn);
            // Runas flutuando nos dois sentidos (mais denso nas finais).
            var ruA = VoxelFactory.Pivot(fxRoot, Vector3.zero, "RuneRingA");
            var ruB = VoxelFactory.Pivot(fxRoot, Vector3.zero, "RuneRingB");
            // Ring A gets N rune shards and ring B gets N / 2, with integer division.
            int N = final ? PEmber : 10;
            for (int i = 0; i < N; i++)
            {
                // The shards are evenly spaced around the circle, and the index cycles them
                // through three heights, two sizes and three colours.
                float a = (float)i / N * Mathf.PI * 2;
                VoxelFactory.Cube(ruA, new Vector3(Mathf.Cos(a) * R * TrSitHeight, 0.9f + (i % 3) * 0.55f, Mathf.Sin(a) * R * TrSitHeight), new Vector3(0.16f, 0.62f + (i % 2) * NarrOut, 0.16f) * (final ? 1.4f : 1f),
                    i % 3 == 0 ? Color.white : i % 2 == 0 ? hot : col, true, false, false, "v").transform.localRotation = Quaternion.Euler(AltarTopR, a * Mathf.Rad2Deg, 25);
            }
            for (int i = 0; i < N / 2; i++)
            {
                float a = (float)i / (N / 2) * Mathf.PI * 2 + NarrOut;
                VoxelFactory.Cube(ruB, new Vector3(Mathf.Cos(a) * R * 0.5f, GainLife + (i % 2) * 0.4f, Mathf.Sin(a) * R * 0.5f), Vector3.one * (final ? HouseFloorY : 0.24f),
                    hot, true, false, false, "v").transform.localRotation = Quaternion.Euler(45, a * Mathf.Rad2Deg, 45);
            }
            // The two rings spin in opposite directions at different speeds, each with its own
            // bob.
            var r1 = ruA.gameObject.AddComponent<Spinner>(); r1.speed = new Vector3(0, 46, 0); r1.bobAmount = 0.2f; r1.bobSpeed = 1.3f;
            var r2 = ruB.gameObject.AddComponent<Spinner>(); r2.speed = new Vector3(0, -80, 0); r2.bobAmount = NarrOut; r2.bobSpeed = 0.9f;
            // Both rings start nearly invisible and are grown by the loop.
            ruA.localScale = ruB.localScale = Vector3.one * 0.01f;

            var light = new GameObject("SummonLight"); light.transform.SetParent(fxRoot, false); light.transform.localPosition = new Vector3(0, 4f, 0);
            var lt = light.AddComponent<Light>(); lt.type = LightType.Point; lt.color = Color.Lerp(col, Color.white, 0.2f); lt.range = R * 3.2f; lt.intensity = 0f; lt.shadows = LightShadows.None;

            // Example with dur = 5: the rise runs from 1.1 to 3.1 s, the roar fires at 3.3 s, the
            // burst at 4.2 s, and the loop ends at 5.6 s.
            float riseStart = dur * 0.22f, riseEnd = dur * 0.62f, climbStart = dur * 0.66f, climbEnd = dur * 0.84f;
            // The sink depth grows with monster scale; with scale 1 the model starts 3.9 units
            // below its rest position.
            float flatH = 2.4f * def.scale + 1.5f;
            float t = 0f, echoT = 0f, ruaT = 0f;
            int sideN = final ? 8 : 5;
            Fighter known0 = known;
            SunkModel sunk = null; bool riseSet = false, ramSet = false, climbSet = false;
            // The loop runs 0.6 s past dur so the rings and light can fade out.
            while (t < dur + 0.6f)
            {
                float dt = Time.deltaTime; t += dt;
                if (fxRoot == null) yield break;
                float u = Mathf.Clamp01(t / RollTime);
                // The rings ease in over RollTime and fade linearly over the last 0.6 s. The 0.01
                // floor keeps the scale from reaching zero.
                ruB.localScale = ruA.localScale = Vector3.one * Mathf.Max(0.01f, E(u) * (t > dur ? Mathf.Clamp01((dur + 0.6f - t) / 0.6f) : 1f));
                // The light eases up over the first half of dur to its peak and shares the same
                // fade-out.
                lt.intensity = Mathf.Lerp(0f, final ? 3.2f : RuneTrigger, E(Mathf.Clamp01(t / (dur * 0.5f)))) * (t > dur ? Mathf.Clamp01((dur + 0.6f - t) / 0.6f) : 1f);
                // If the fighter passed in is missing or dead, it is searched for again each frame
                // by id near the centre.
                if (known0 == null || !known0.IsAlive) known0 = FindSummoned(def.id, c);
                // The model is registered only once and only before riseEnd, with a restore time
                // of dur + 1.5 s ahead.
                if (known0 != null && known0.model != null && known0.model.root != null && sunk == null && t < riseEnd)
                {
                    sunk = new SunkModel { root = known0.model.root, basePos = known0.model.root.localPosition, restoreAt = Time.time + dur + 1.5f };
                    sunkModels.Add(sunk);
                }
                // Sobe do chão até a posição original.
                if (sunk != null && sunk.root != null && !riseSet)
                {
                    // The ease-out cubic keeps the model at full depth before riseStart. At p =
                    // 0.5 the eased value is 0.875, so the model sits 0.125 × flatH below its
                    // base, and the small jitter applies only while p is strictly between 0 and 1.
                    float p = Mathf.Clamp01((t - riseStart) / (riseEnd - riseStart));
                    float eased = 1f - Mathf.Pow(1f - p, 3f);
                    Vector3 shake = (p > 0f && p < 1f) ? new Vector3(Mathf.Sin(t * 47) * 0.04f, 0, Mathf.Cos(t * 39) * 0.04f) : Vector3.zero;
                    sunk.root.localPosition = sunk.basePos + Vector3.down * flatH * (1f - eased) + shake;
                    if (p >= 1f)
                    {
                        // When the rise completes, the model snaps exactly to its base, is
                        // unregistered, and the landing shockwave plays once.
                        riseSet = true; sunk.root.localPosition = sunk.basePos; sunkModels.Remove(sunk);
                        using (NetSync.Local()) { Fx.Shockwave(c, R * 0.8f, col, 1.6f); Fx.Burst(c + Vector3.up * 1.2f, hot, IceRaidLevel, 9f, 0.16f, 0.9f, 10f, 1.2f, col); }
                        Sfx.Play(Snd.HeavyHit, 0.9f, 0.6f);
                    }
                }
                // Câmera aquece em rajadas conforme carrega (tremor bem baixo, um toque refinado).
                echoT -= dt;
                // During the rise, echo bursts fire every 0.12 s and the camera shake grows with
                // progress q.
                if (t > riseStart && t < riseEnd && echoT <= 0f)
                {
                    echoT = 0.12f; float q = Mathf.Clamp01((t - riseStart) / (riseEnd - riseStart));
                    using (NetSync.Local())
                    {
                        Fx.MobBurst(c + Vector3.up * NarrOut, Color.Lerp(dark, Color.gray, 0.4f), 6, 6f, 0.2f, 0.8f, 10f, 1.6f);
                        Fx.MobRing(c, R * 0.35f, col, 20, 4f, 0.1f, 0.22f, 0.4f);
                        Fx.Shake(0.12f + q * NarrOut, 0.15f);
                    }
                }
                // Pilares e faíscas girando em volta do anel enquanto sobe.
                ruaT -= dt;
                // Pillar waves fire every 0.55 s before the rise and every 0.4 s after, stopping
                // at dur. The spawn angles rotate slowly with t.
                if (ruaT <= 0f && t < dur)
                {
                    ruaT = t < riseStart ? 0.55f : 0.4f;
                    using (NetSync.Local())
                        for (int i = 0; i < sideN; i++)
                        {
                            float a = i / (float)sideN * Mathf.PI * 2 + t * 0.4f;
                            Vector3 sp = c + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * R * 0.92f;
                            // Which half of the points gets a pillar flips every half second, so
                            // the pillars alternate around the ring.
                            if (i % 2 == ((int)(t * 2f)) % 2)
                                Fx.Pillar(sp, i % 3 == 0 ? hot : col, final ? FarCell : 9f, final ? NormDmg : RollTime, 0.5f);
                            Fx.MobBurst(sp + Vector3.up * 0.2f, col, 2, 1.4f, 0.12f, NormDmg, -4f, NarrOut);
                        }
                }
                // Rugido: pose erguida, flash e anéis de choque na altura do boss.
                if (!ramSet && t >= climbStart)
                {
                    ramSet = true;
                    // Only non-remote fighters are posed here.
                    if (known0 != null && !known0.remoteMob) known0.Pose(new Vector3(-170, CorruptDonutOuter, 0), new Vector3(-170, -40, 0), new Vector3(-28, 0, 0), 10f);
                    float bossH = BossHeightOf(def);
                    using (NetSync.Local())
                    {
                        Fx.Flash(col, NarrOut); Fx.Shake(final ? 1f : 0.6f, 0.6f);
                        for (int i = 0; i < 3; i++) Fx.Ring(c + Vector3.up * (bossH * 0.6f), 0.5f + i * 1f, i == 1 ? Color.white : col, 56, TunnelCeil + i * 5f, 0.2f, 0.32f, RollTime);
                    }
                    Sfx.Play(Snd.UltBoom, 1f, final ? 0.42f : 0.6f); Sfx.Play(Snd.Gong, 0.8f, 0.5f);
                }
                // Estoura do chão: onda de choque + cratera à frente do boss.
                if (!climbSet && t >= climbEnd)
                {
                    climbSet = true;
                    if (known0 != null && !known0.remoteMob) known0.Pose(new Vector3(CorruptDonutOuter, 10, 0), new Vector3(CorruptDonutOuter, -10, 0), new Vector3(30, 0, 0), 60f);
                    // The crater is placed in the fighter's facing direction, or forward when no
                    // fighter is known, at a distance capped by both the radius and the monster
                    // scale.
                    Vector3 pundir = known0 != null ? Combat.Flat(known0.facing).normalized : Vector3.forward;
                    Vector3 push = c + pundir * Mathf.Min(R * 0.4f, RuneTrigger * def.scale);
                    using (NetSync.Local())
                    {
                        Fx.Shockwave(push, R, col, 2f); Fx.Crater(push, Mathf.Min(R * NarrIn, 6f), col, 3f);
                        Fx.Impact(push, Vector3.up, col, final ? RuneTrigger : 1.4f); Fx.Burst(push + Vector3.up, hot, 50, 12f, 0.18f, 0.9f, TunnelCeil, 1.2f, col); Fx.Shake(final ? 1.2f : RollTime, 0.5f);
                    }
                    Sfx.Play(Snd.Explosion, 1f, 0.55f); Sfx.Play(Snd.HeavyHit, 0.9f, 0.5f);
                }
                yield return null;
            }
            // The model's base position and the pose are restored once more after the loop, before
            // the effect hierarchy is destroyed.
            if (sunk != null && sunk.root != null) { sunk.root.localPosition = sunk.basePos; sunkModels.Remove(sunk); }
            if (known0 != null && !known0.remoteMob && known0.IsAlive) known0.ClearPose();
            if (fxRoot != null) Destroy(fxRoot.gameObject);
        }
    }
}
