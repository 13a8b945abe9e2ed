/*
 * Runs one mining action on a vein as a coroutine: it checks the pickaxe tier the vein needs,
 * plays four timed swings while watching for movement or damage, and then, only if every swing
 * finished, grants ore, an optional gem and mining XP. Swing length shrinks as pickaxe tier, the
 * mineSpeed perk and mining level rise. The mining flag, together with mineTotal and mineT, is
 * held for the whole routine and released on every exit after it is set. A finished vein is
 * recorded in the save with the play time, hidden, shared and saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Mining routine: charge, per-swing animation and reward.</summary>
    public partial class WorldMode
    {
        /// <summary>Picareta batendo no veio: postura única (sem loop), um baque com som + partículas por swing dentro do próprio avanço.</summary>
        IEnumerator MineRoutine(int i)
        {
            // The mining and chopping flags keep a second gather routine from starting while one
            // is already running.
            if (player == null || player.Busy || mining || chopping) yield break;
            int tool = MineReq(gen.veins[i].mat);
            if (Save.pickaxe < tool) { Fx.Text("Precisa de " + ToolName(false, tool), player.transform.position + Vector3.up * 2.4f, new Color(1, RollTime, 0.6f), 0.8f, 1.6f); Sfx.Play(Snd.Beep, 0.5f, 0.8f); yield break; }
            mining = true; StopEmote();
            if (player.mounted) Dismount();
            var vein = gen.veins[i];
            var flatTo = Combat.Flat(vein.pos - player.transform.position);
            if (flatTo.sqrMagnitude > 0.01f) player.facing = flatTo.normalized;
            var col = Materials.Colors[vein.mat];
            var minePerk = PassiveTree.Compute(Save, Save.weapon);
            // Example: with pickaxe 2, no mineSpeed perk and mine level 1, minePower = 1.4 × 1 × 1
            // = 1.4, so perSwing = 0.82 / 1.4 ≈ 0.59 s and the whole charge takes about 2.34 s.
            float minePower = (1f + Save.pickaxe * 0.2f) * (1f + minePerk.mineSpeed) * (1f + 0.02f * (Mathf.Max(1, Save.mineLevel) - 1));
            float perSwing = 0.82f / minePower;
            // mineTotal and mineT expose progress, since every wait loop below adds deltaTime to
            // mineT; mineTotal is reset to 0 when the swings end.
            mineTotal = 4 * perSwing; mineT = 0; mineCol = col;
            float hp0 = player.hp; int startFrame = Time.frameCount; bool cancel = false, stop = false;
            // Nothing counts as an interruption for the first two frames. After that, movement
            // input above 0.25 on either axis is a cancel, while losing HP is an interruption that
            // leaves cancel false, which picks the message shown later.
            bool interruptedMine()
            {
                if (Time.frameCount <= startFrame + 2) return false;
                if (Mathf.Abs(player.axisW) > 0.25f || Mathf.Abs(player.axisR) > 0.25f) { cancel = true; return true; }
                return player.hp < hp0;
            }
            HoldPickaxe(true);
            for (int s = 0; s < 4; s++)
            {
                player.Pose(new Vector3(-160, 0, 0), new Vector3(-150, 10, 0), new Vector3(-12, 0, 0), TunnelCeil); // ergue
                // Each swing has three waits, for the raise, the strike and the recovery, and any
                // interruption breaks both the wait and the swing loop.
                for (float t = 0; t < perSwing * NarrIn; t += Time.deltaTime) { mineT += Time.deltaTime; if (interruptedMine()) { stop = true; break; } yield return null; }
                if (stop) break;
                player.Pose(new Vector3(-55, 0, 0), new Vector3(-50, 12, 0), new Vector3(28, 0, 0), 45); // arrebenta
                for (float t = 0; t < perSwing * 0.12f; t += Time.deltaTime) { mineT += Time.deltaTime; if (interruptedMine()) { stop = true; break; } yield return null; }
                if (stop) break;
                // Particles appear on the side of the vein that faces the player, with forward
                // used when the player is nearly on the vein's centre.
                Vector3 fromMe = Combat.Flat(player.transform.position - vein.pos);
                Vector3 awayDir = fromMe.sqrMagnitude > 0.01f ? fromMe.normalized : Vector3.forward;
                Vector3 pPos = vein.pos + Vector3.up * 1f + awayDir * 0.8f;
                Fx.Sparks(pPos, (Vector3.up + awayDir).normalized, Color.Lerp(col, Color.white, 0.4f), 10 + Save.pickaxe * 3, 9f, 1f, NarrOut);
                Fx.Burst(pPos, VoxelFactory.Hex("8a8478"), 6, 4.5f, 0.11f, 0.5f, 10f, 0.6f);
                Fx.Burst(pPos, col, 4 + s * 2, 4f, 0.09f, 0.55f, 10f, 0.6f);
                for (int m = 0; m < 6; m++) Fx.Mote(pPos + Random.insideUnitSphere * 0.35f, Vector3.up * Random.Range(0.8f, 2f) + awayDir * Random.Range(NarrOut, 1.2f) + Random.insideUnitSphere * 0.4f,
                    Color.white, col, Random.Range(0.06f, 0.12f), Random.Range(0.6f, NormDmg), -0.4f);
                // Only the fourth swing adds the big burst and glow.
                if (s == 3) { Fx.Burst(pPos, col, 14, 5.5f, 0.13f, RollTime, 9f, 0.6f); Fx.GlowAt(pPos, col, 3.5f, 1.4f, 0.35f); }
                Sfx.Play(Snd.Mine, RiftClose, 0.95f + s * 0.05f + Save.pickaxe * 0.03f, 0.06f);
                Fx.Shake(0.06f, 0.07f);
                for (float t = 0; t < perSwing * 0.43f; t += Time.deltaTime) { mineT += Time.deltaTime; if (interruptedMine()) { stop = true; break; } yield return null; }
                if (stop) break;
            }
            mineTotal = 0;
            // When stopped early, the pickaxe and pose are reset and no ore is granted.
            if (stop) { mining = false; HoldPickaxe(false); if (player != null) { player.ClearPose(); Fx.Text(cancel ? "Mineração cancelada" : "Mineração interrompida!", player.transform.position + Vector3.up * 2.4f, new Color(1, RollTime, 0.6f), 0.8f, NormDmg); } yield break; }
            player.ClearPose(); HoldPickaxe(false);
            float minerBonus = Save.pickaxe * 0.35f + minePerk.ore;
            float expected = 2f * minerBonus;
            // The fractional part of expected acts as a probability. With pickaxe 2 and no ore
            // perk, minerBonus is 0.7 and expected is 1.4, so the amount is 2 plus the roll plus
            // 1, plus 1 more 40% of the time.
            int baseAmt = 2 + rng.Next(0, 3) + Mathf.FloorToInt(expected) + (rng.NextDouble() < expected - Mathf.Floor(expected) ? 1 : 0);
            int amt = GuildMat(baseAmt);
            Save.mats[vein.mat] += amt; GainPop(vein.mat, amt);
            for (int k = 0; k < 8; k++) { Vector3 from = vein.pos + Vector3.up * 1.2f + Random.insideUnitSphere * 0.5f; Vector3 nd = player.transform.position + Vector3.up * 1.2f - from; Fx.Mote(from, nd * Random.Range(1.6f, RuneTrigger) + Vector3.up * 2f, Color.white, col, Random.Range(0.08f, 0.14f), 0.5f, 4f); }
            // The gem chance is 0.15, plus 0.03 per pickaxe tier, plus the gem perk. Veins of tier
            // 4 or higher give PCrystal and others give material 6.
            if (rng.NextDouble() < 0.15 + Save.pickaxe * 0.03 + minePerk.gem) { int tier = Materials.Tier[vein.mat]; int g = tier >= 4 ? PCrystal : 6; Save.mats[g]++; GainPop(g, 1); }
            Sfx.Play(Snd.Loot, 0.5f, 1.2f); GainMineXp(10 + 6 * Materials.Tier[vein.mat]);
            SideQuestOnGather(vein.mat, false, vein.pos);
            // The vein is stored by its absolute id, gen.VeinBase + i, and the parallel minedAt
            // list gets the current play time.
            Save.minedVeins.Add(gen.VeinBase + i);
            Save.minedAt.Add(Save.playTime);
            // The bounds and null check lets a vein without a spawned object still be granted.
            if (i < veinObjs.Length && veinObjs[i] != null)
            { Fx.Burst(vein.pos + Vector3.up, VoxelFactory.Hex("8a8478"), 20, 6f, 0.16f, 0.6f, 12f, 0.6f); veinObjs[i].SetActive(false); }
            // The mining flag is cleared before sharing and saving.
            mining = false; ShareVein(i); WorldSave.Save();
        }
    }
}
