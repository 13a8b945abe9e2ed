/*
 * Handles survival-mode block interaction, item use, crafting and the on-screen HUD for WorldMode.
 * Breaking and placing first write the voxel locally with SvSetLocal, then send the same value
 * with SvSendOp, then play sound and particles. Breaking also spawns drops and credits natural
 * blocks to the save. SvRightUse sends a right click to the first matching action: station,
 * placing, eating, drinking or fishing. SvScanStations keeps a station bitmask that crafting
 * checks, plus one shared Interactable for the nearest station. DrawSurvivalHud draws either the
 * loading screen, the in-play bars and hotbar, or the panel selected by svPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
/// <summary>Modo Sobrevivência: quebrar e colocar blocos, estações, comida, poções, pesca, criar e HUD.</summary>
public partial class WorldMode
{
    #region Sobrevivência e Aventura

    // ===== quebrar/colocar =====
    void SvBreak(Vector3Int t, byte b, int tool)
    {
        SvB.Def def = SvB.D[b];
        int key = SvWorldGen.Pack(t.x, t.y, t.z);
        // A block counts as natural when its packed key has no svDiff entry. Only natural blocks
        // earn save credit and XP below, and only natural plants, leaves and logs are flagged to
        // regrow.
        bool natural = !svDiff.ContainsKey(key);
        bool drops;
        // Drops writes into the shared svDropTmp list, which the loop at the end reads, so nothing
        // may run between here and that loop that reuses the list.
        SvItems.Drops(b, tool, svRng, svDropTmp, out drops);
        byte leave = 0;
        bool regrow = false;
        // Block 107 always leaves 108 and regrows, natural or not. Because leave is then nonzero,
        // the water check below is skipped for it.
        if (b == 107) { leave = 108; regrow = true; }
        else if (natural && (def.plant || def.leaves || SvB.IsLog(b))) regrow = true;
        // água vizinha abaixo do nível do mar escorre pro buraco
        if (leave == 0 && t.y <= 40)
        {
            // At y 40 or lower, the hole is filled with 8 instead of air if any of the four side
            // neighbours or the block above is 8. The block below is not checked.
            if (SvGet(t.x + 1, t.y, t.z) == 8 || SvGet(t.x - 1, t.y, t.z) == 8 ||
                SvGet(t.x, t.y, t.z + 1) == 8 || SvGet(t.x, t.y, t.z - 1) == 8 ||
                SvGet(t.x, t.y + 1, t.z) == 8)
                leave = 8;
        }
        SvSetLocal(t.x, t.y, t.z, leave);
        // The regrow flag travels with the op, so peers get the same value and flag that were just
        // written locally.
        SvSendOp(t.x, t.y, t.z, leave, regrow);
        // planta em cima cai junto
        byte above = SvGet(t.x, t.y + 1, t.z);
        // A plant resting on the broken block is cleared too, except 115 and ObjChest, and it
        // yields no drops. 255 is skipped here, as it is in SvPlace and SvScanStations.
        if (above != 255 && SvB.Plant(above) && above != 115 && above != ObjChest)
        {
            SvSetLocal(t.x, t.y + 1, t.z, 0);
            // The upper block's regrow flag is worked out the same way as natural above, from its
            // own packed key.
            SvSendOp(t.x, t.y + 1, t.z, 0, !svDiff.ContainsKey(SvWorldGen.Pack(t.x, t.y + 1, t.z)));
        }
        Vector3 center = SvWorldOf(t.x, t.y, t.z) + Vector3.one * 0.5f;
        Sfx.Play(def.plant ? Snd.Pop : Snd.Break, def.plant ? 0.5f : 0.45f, 1.1f + UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
        using (NetSync.Local())
        {
            Fx.Burst(center, def.side, def.plant ? 6 : 12, 4f, 0.11f, 0.55f, 9f, 0.6f, null);
        }
        // Sound and particles play even when nothing drops. Returning here also skips the credit,
        // XP and tool wear below.
        if (!drops) return;
        // One roll per break. When it succeeds, every id in svDropTmp spawns with count 2 instead
        // of 1.
        bool doubled = svRng.NextDouble() < SvSkillDouble(def);
        foreach (int id in svDropTmp) SvSpawnDrop(center, id, doubled ? 2 : 1, false);
        if (natural)
        {
            int block, mat, gold;
            SvItems.MainCredit(b, out block, out mat, out gold);
            // Each credit index is bounds-checked against its save array, so a negative index
            // means no credit. svCreditN counts the credits given.
            if (block >= 0 && block < Save.blocks.Length) { Save.blocks[block]++; svCreditN++; }
            if (mat >= 0 && mat < Save.mats.Length) { Save.mats[mat]++; svCreditN++; }
            if (gold > 0)
            {
                Save.gold += gold;
                Fx.Text("+" + gold + " Ygras", center + Vector3.up * 0.8f, Gui.Accent, 0.55f, 1.1f);
            }
            // The 25 s window only restarts after the previous one has passed, so a run of breaks
            // does not keep pushing it forward.
            if (svCreditN > 0 && svCreditT < Time.time) svCreditT = Time.time + 25f;
            SvP.mined++;
            // XP example: an ore that is also a block, tier 2, gives 6 + 2*6 = 18. Plants give 1,
            // logs 3, and anything else 1. The skill name is passed only for ores.
            int xp = SvItems.IsBlock(b) && SvB.IsOre(b) ? 6 + SvB.D[b].tier * 6 : def.plant ? 1 : SvB.IsLog(b) ? 3 : 1;
            SvGainXp(xp, SvB.IsOre(b) ? "Mineração" : null);
        }
        if (SvItems.Wears(tool)) SvWearOut(tool);
    }

    /// <summary>
    /// Tries actions in a fixed order and returns after the first that applies. Each action sets
    /// its own cooldown in svUseCd.
    /// </summary>
    void SvRightUse()
    {
        int held = SvHeld;
        bool placeable = SvItems.Placeable(held);
        // estação mirada: usa (Shift + bloco na mão coloca em vez de usar)
        if (svHasTarget && SvB.D[svTargetB].station && (!placeable || !InputUtil.KeyHeld(AVKey.Shift)))
        {
            SvUseStation(svTarget, svTargetB);
            svUseCd = 0.25f;
            return;
        }
        if (placeable && svHasTarget)
        {
            // The cooldown is set only when the block was actually placed. Either way this
            // returns, so food is never eaten while a placeable item is held and a target exists.
            if (SvPlace(held)) svUseCd = 0.12f;
            return;
        }
        SvItems.Food food;
        if (SvItems.IsFood(held, out food))
        {
            SvEat(held, food);
            svUseCd = 0.6f;
            return;
        }
        if (held == 175 || held == 176 || held == 177)
        {
            // SvDrink picks its effect from these three ids.
            SvDrink(held);
            svUseCd = 0.6f;
            return;
        }
        if (held == 195)
        {
            // Item 195 is the one worn down by a successful catch in SvFishCo.
            SvFish();
            svUseCd = 1f;
        }
    }

    /// <summary>
    /// Places the held block and returns true only when it placed one. If the aimed block is
    /// replaceable and not 8, it is replaced in place. Otherwise the new block goes into the
    /// neighbouring cell along the hit face normal svTargetN.
    /// </summary>
    bool SvPlace(int item)
    {
        Vector3Int p = SvB.Replaceable(svTargetB) && svTargetB != 8 ? svTarget : svTarget + svTargetN;
        // Only layers 1 to 126 take placed blocks.
        if (p.y < 1 || p.y >= 127) return false;
        byte cur = SvGet(p.x, p.y, p.z);
        if (cur == 255 || !SvB.Replaceable(cur)) return false;
        SvB.Def def = SvB.D[item];
        // Plants and stations need a solid block directly underneath.
        if ((def.plant || def.station) && !SvB.Solid(SvGet(p.x, p.y - 1, p.z)))
        {
            SvBlockMsg("precisa de chão firme embaixo");
            return false;
        }
        if (def.solid)
        {
            // não empareda ninguém
            Vector3 w = SvWorldOf(p.x, p.y, p.z);
            // Each living fighter is tested as a box 0.7 wide and 1.75 tall from the feet against
            // the unit cell. Example: feet at x = w.x + 1.2 give 0.85 < 1 on the x test, so x
            // overlaps.
            foreach (Fighter f in fighters)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 fp = f.transform.position;
                if (fp.x + 0.35f > w.x && fp.x - 0.35f < w.x + 1f &&
                    fp.z + 0.35f > w.z && fp.z - 0.35f < w.z + 1f &&
                    fp.y + 1.75f > w.y && fp.y < w.y + 1f)
                    return false;
            }
        }
        SvSetLocal(p.x, p.y, p.z, (byte)item);
        SvSendOp(p.x, p.y, p.z, (byte)item, false);
        // One item is consumed only after the local write and the network op.
        SvTake(item, 1);
        Sfx.Play(Snd.Land, 0.4f, 1.3f + UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
        using (NetSync.Local())
        {
            Fx.Burst(SvWorldOf(p.x, p.y, p.z) + Vector3.one * 0.5f, def.side, 6, 2f, 0.08f, 0.35f, 6f, 0.6f, null);
        }
        if (player != null && !player.Busy)
            player.Pose(new Vector3(-70f, 0f, 0f), new Vector3(-30f, 10f, -8f), new Vector3(8f, 0f, 0f), 30f);
        // Placing 83 also stores the respawn point, the same as using it.
        if (item == 83) SvSetBed(p);
        // Placing any of the four crafting stations zeroes svStationT, as opening a panel in
        // SvUseStation does.
        if (item == 80 || item == 81 || item == 84 || item == 86) svStationT = 0f;
        return true;
    }

    /// <summary>
    /// Stores the respawn point in svInv, one block above the bed and centred. Example: a bed at
    /// (10,20,5) gives SvWorldOf(10,21,5) + (0.5, 0.1, 0.5).
    /// </summary>
    void SvSetBed(Vector3Int p)
    {
        svInv.hasBed = true;
        Vector3 w = SvWorldOf(p.x, p.y + 1, p.z) + new Vector3(0.5f, 0.1f, 0.5f);
        svInv.bx = w.x;
        svInv.by = w.y;
        svInv.bz = w.z;
        Toast("Cama", "você vai voltar aqui quando cair", SvCol);
    }

    // ===== estações/comida/poções/pesca =====
    void SvUseStation(Vector3Int p, byte b)
    {
        // 82 opens panel 2, which DrawSurvivalHud draws as the chest. 80, 81, 84 and 86 open the
        // craft panel with focus 1 to 4, the same numbers SvScanStations uses as station bits.
        // Other ids open nothing.
        switch (b)
        {
            case 82:
                svPanel = 2;
                Sfx.Play(Snd.Creak, 0.6f, 1.1f, 0f);
                break;
            case 83:
                SvSetBed(p);
                SvSleep();
                break;
            case 80:
                svCraftFocus = 1;
                svPanel = 1;
                Sfx.Play(Snd.Click, 0.5f, 1f, 0f);
                break;
            case 81:
                svCraftFocus = 2;
                svPanel = 1;
                Sfx.Play(Snd.Click, 0.5f, 0.9f, 0f);
                break;
            case 84:
                svCraftFocus = 3;
                svPanel = 1;
                Sfx.Play(Snd.Click, 0.5f, 1.1f, 0f);
                break;
            case 86:
                svCraftFocus = 4;
                svPanel = 1;
                Sfx.Play(Snd.Anvil, 0.5f, 1f, 0f);
                break;
        }
        // This also fires when a panel was already open before the call.
        if (svPanel != 0) svStationT = 0f;
    }

    void SvEat(int id, SvItems.Food f)
    {
        if (player == null) return;
        // Eating is refused only when hunger and health are both almost full.
        if (svHunger >= 99.5f && player.hp >= player.maxHp - 0.5f)
        {
            SvBlockMsg("você está satisfeito");
            return;
        }
        SvTake(id, 1);
        float cook = SvSkillCook();
        // Raw food ignores the cooking skill. Cooked food scales hunger and heal by it.
        float mult = f.raw ? 1f : cook;
        svHunger = Mathf.Min(100f, svHunger + f.hunger * mult);
        // Heal is a percentage of max HP. Example: heal 20, multiplier 1.5 and maxHp 200 give
        // 20*1.5*200/100 = 60.
        if (f.heal > 0f) player.Heal(f.heal * mult * player.maxHp / 100f, true);
        // Raw food has a 25% chance of a 6 s poison timer, except for ids 164 and 165.
        if (f.raw && svRng.NextDouble() < 0.25 && id != 164 && id != 165)
        {
            svPoisonT = 6f;
            Toast("Comida crua", "embrulhou o estômago: asse na fogueira da próxima vez", new Color(0.7f, 1f, 0.5f));
        }
        // The fx string only starts timers. Other strings do nothing.
        if (f.fx == "regen") svRegenT = 30f;
        if (f.fx == "speed") svSpeedT = 45f;
        Sfx.Play(Snd.Munch, 0.7f, 1f, 0.06f);
        using (NetSync.Local())
        {
            Fx.Burst(player.transform.position + Vector3.up * 1.5f + player.facing * 0.3f, SvItems.ItemColor(id), 8, 2f, 0.07f, 0.4f, 8f, 0.6f, null);
        }
        if (!player.Busy)
            player.Pose(new Vector3(-120f, -20f, 30f), new Vector3(-20f, 10f, -8f), new Vector3(-4f, 0f, 0f), 20f);
    }

    void SvDrink(int id)
    {
        if (player == null) return;
        SvTake(id, 1);
        // 175 heals 60% of max HP and 176 refills mana to SvManaMax. Any other id, which from
        // SvRightUse can only be 177, sets the 180 s warmth buff.
        if (id == 175) player.Heal(player.maxHp * 0.6f, true);
        else if (id == 176) svMana = SvManaMax();
        else svWarmBuffT = 180f;
        Sfx.Play(Snd.Potion, 0.8f, 1f, 0.06f);
        Fx.Ring(player.transform.position, 0.4f, SvItems.ItemColor(id), 24, 5f, 0.2f, 0.2f, 0.5f);
    }

    void SvFish()
    {
        if (player == null || svRng == null) return;
        Vector3 pos = player.transform.position;
        Vector3 at = pos + player.facing * 3f;
        // Water must be found 3 or 5 units ahead along the facing, checked on x and z only.
        if (!SvWaterAt(at.x, at.z) && !SvWaterAt(pos.x + player.facing.x * 5f, pos.z + player.facing.z * 5f))
        {
            SvBlockMsg("vire para a água para pescar");
            return;
        }
        // The water check runs before the cast lock, so the message can still show during a cast.
        // The 2.2 s lock outlasts the coroutine's longest 2.8 s wait only partly, so a new cast
        // can start before the previous one resolves.
        if (Time.time < svFishUntil) return;
        svFishUntil = Time.time + 2.2f;
        Sfx.Play(Snd.Splash, 0.5f, 1.3f, 0.06f);
        using (NetSync.Local())
        {
            Fx.Burst(new Vector3(at.x, SvSeaY, at.z), VoxelFactory.Hex("bfeaff"), 10, 3f, 0.1f, 0.5f, 6f, 0.6f, null);
        }
        StartCoroutine(SvFishCo(at));
    }

    IEnumerator SvFishCo(Vector3 at)
    {
        // Waits between 1.6 and 2.8 s.
        yield return new WaitForSeconds(1.6f + (float)svRng.NextDouble() * 1.2f);
        // The catch is dropped if the player left survival or died while waiting.
        if (!inSurvival || player == null || !player.IsAlive) yield break;
        // Catch chance is 0.7 + 0.2 * SvSkillHunt. Example: a skill of 0.5 gives 0.8. A catch also
        // has a 6% chance of an extra 135.
        if (svRng.NextDouble() < 0.7 + SvSkillHunt() * 0.2)
        {
            Vector3 drop = new Vector3(at.x, SvSeaY, at.z);
            SvSpawnDrop(drop, 162, 1, true);
            if (svRng.NextDouble() < 0.06) SvSpawnDrop(drop, 135, 1, true);
            SvGainXp(4, "Caça");
            SvWearOut(195);
            Sfx.Play(Snd.Splash, 0.7f, 0.9f, 0.06f);
            using (NetSync.Local())
            {
                Fx.Burst(new Vector3(at.x, SvSeaY, at.z), VoxelFactory.Hex("bfeaff"), 16, 5f, 0.12f, 0.6f, 6f, 0.6f, null);
            }
        }
        else
        {
            Fx.Text("escapou...", player.transform.position + Vector3.up * 2.3f, new Color(0.8f, 0.9f, 1f), 0.6f, 1.2f);
        }
    }

    /// <summary>
    /// Scans a 9×5×9 box of blocks around pp. svStations starts at bit 0, so recipes with station 0
    /// always pass. The four crafting stations add bits 1 to 4.
    /// </summary>
    void SvScanStations(Vector3 pp)
    {
        svStations = 1;
        Vector3Int c = SvBlockOf(pp);
        float best = 99f;
        bool found = false;
        for (int y = c.y - 2; y <= c.y + 2; y++)
            for (int z = c.z - 4; z <= c.z + 4; z++)
                for (int x = c.x - 4; x <= c.x + 4; x++)
                {
                    byte b = SvGet(x, y, z);
                    if (b == 255 || !SvB.D[b].station) continue;
                    int st;
                    switch (b)
                    {
                        case 80: st = 1; break;
                        case 81: st = 2; break;
                        case 84: st = 3; break;
                        case 86: st = 4; break;
                        default: st = -1; break;
                    }
                    // The bits come from the whole box, even when the nearest station later turns
                    // out to be too far for the prompt.
                    if (st >= 0) svStations |= 1 << st;
                    float dist = (SvWorldOf(x, y, z) + Vector3.one * 0.5f - pp).magnitude;
                    // 85 sets no bit and is never chosen as the nearest station.
                    if (dist < best && b != 85)
                    {
                        best = dist;
                        svStationPos = new Vector3Int(x, y, z);
                        svStationB = b;
                        found = true;
                    }
                }
        // The one Interactable is created and registered once, and only its position and prompt
        // are updated afterwards. It is offered only while no panel is open.
        if (svStationIt == null)
        {
            svStationIt = new Interactable
            {
                radius = 2.6f,
                available = () => inSurvival && svStationB != 0 && svPanel == 0,
                use = () => SvUseStation(svStationPos, svStationB)
            };
            interactables.Add(svStationIt);
        }
        // With nothing within 2.8 units, svStationB is set to 0, which turns the interactable off,
        // and it is moved far below the world.
        if (!found || best > 2.8f)
        {
            svStationB = 0;
            svStationIt.pos = new Vector3(0f, -99999f, 0f);
            return;
        }
        svStationIt.pos = SvWorldOf(svStationPos.x, svStationPos.y, svStationPos.z) + new Vector3(0.5f, 0.5f, 0.5f);
        switch (svStationB)
        {
            case 80: svStationIt.prompt = "Bancada (criar ferramentas, armas e estações)"; break;
            case 81: svStationIt.prompt = "Fornalha (fundir minério, vidro e tijolos)"; break;
            case 84: svStationIt.prompt = "Fogueira (cozinhar)"; break;
            case 86: svStationIt.prompt = "Bigorna (armas e ferramentas de metal e cristal)"; break;
            case 82: svStationIt.prompt = "Baú (guardar itens)"; break;
            case 83: svStationIt.prompt = "Cama (marcar volta e descansar)"; break;
            default: svStationIt.prompt = SvB.Name(svStationB); break;
        }
    }

    bool SvHasStation(int st)
    {
        // Example: st = 3 tests mask value 8.
        return (svStations & (1 << st)) != 0;
    }

    /// <summary>
    /// Tears down the held-item model, the target highlight and the crack material, and removes the
    /// station interactable. Setting the held trackers to int.MinValue makes them differ from any
    /// real item id.
    /// </summary>
    void SvClearPlay()
    {
        if (svStationIt != null) interactables.Remove(svStationIt);
        svStationIt = null;
        if (svHeld != null) Destroy(svHeld);
        svHeld = null;
        svHeldShown = int.MinValue;
        svLastHeld = int.MinValue;
        if (svHi != null) Destroy(svHi.gameObject);
        svHi = null;
        svCrack = null;
        if (svCrackMat != null) Destroy(svCrackMat);
        svCrackMat = null;
        // devolve as armas do modelo que o item na mão escondia
        if (player != null && player.model != null && player.model.weaponSocket != null)
        {
            for (int i = 0; i < player.model.weaponSocket.childCount; i++)
                player.model.weaponSocket.GetChild(i).gameObject.SetActive(true);
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(true);
        }
        // This also hides the mining bar in SvDrawTarget.
        svMineKey = int.MinValue;
    }

    // ===== criar =====
    bool SvCanCraft(SvItems.Recipe rc, out string need)
    {
        // Checks the station first. Then inp is read as (id, count) pairs, and a trailing odd
        // entry is ignored.
        need = "";
        if (!SvHasStation(rc.station))
        {
            need = "precisa de: " + SvItems.StationNames[rc.station] + " por perto";
            return false;
        }
        bool ok = true;
        for (int i = 0; i + 1 < rc.inp.Length; i += 2)
        {
            int id = rc.inp[i];
            int n = rc.inp[i + 1];
            int have = SvCount(id);
            // Builds text such as "2× A (1)  +  3× B", where the owned count appears only when it
            // is short. Every ingredient is listed, even after one is found short.
            need = need + (need.Length > 0 ? "  +  " : "") + n + "× " + SvItems.GroupName(id) + (have < n ? " (" + have + ")" : "");
            if (have < n) ok = false;
        }
        return ok;
    }

    /// <summary>
    /// Crafts up to times batches and checks again before each one, so it stops at the first
    /// shortfall. Example: times 3 and outN 2 with inputs for two batches give made = 4, plus any
    /// cooking bonus.
    /// </summary>
    void SvCraft(SvItems.Recipe rc, int times)
    {
        int made = 0;
        for (int k = 0; k < times; k++)
        {
            string need;
            if (!SvCanCraft(rc, out need)) break;
            for (int i = 0; i + 1 < rc.inp.Length; i += 2) SvTake(rc.inp[i], rc.inp[i + 1]);
            int got = rc.outN;
            // Cooking recipes may add one bonus item per batch.
            if (rc.station == 3 || rc.cat == "Cozinhar")
            {
                SvP.cooked++;
                if (svRng.NextDouble() < SvSkillCookBonus()) got++;
            }
            SvAdd(rc.outId, got, false);
            made += got;
            SvP.crafted++;
        }
        // Sound, feed, particles and XP happen once per call, not once per batch.
        if (made <= 0) return;
        Snd snd = rc.station == 2 || rc.station == 4 ? Snd.Hammer : rc.station == 3 ? Snd.Sizzle : Snd.Pop;
        Sfx.Play(snd, 0.5f, 1.2f, 0f);
        SvFeedAdd(rc.outId, made);
        if (player != null)
        {
            using (NetSync.Local())
            {
                Fx.Burst(player.transform.position + Vector3.up * 1.3f + player.facing * 0.4f,
                    Color.Lerp(SvItems.ItemColor(rc.outId), Color.white, 0.3f), 10, 3f, 0.07f, 0.4f, 2f, 0.6f, null);
            }
        }
        // Weapons and tools give 10 XP and everything else 2, whatever the batch count.
        SvGainXp(2 + (SvItems.IsWeapon(rc.outId) || SvItems.IsTool(rc.outId) ? 8 : 0), "Artesão");
    }


    // ===== HUD =====
    void DrawSurvivalHud()
    {
        if (!inSurvival || player == null) return;
        if (svLoading)
        {
            SvDrawLoading();
            return;
        }
        // IMGUI calls this once per event. Drawing-only parts run on Repaint only, while the
        // hotbar and panels also run on input events because they hold buttons.
        bool repaint = Event.current.type == EventType.Repaint;
        if (repaint) SvDrawWater();
        // The HUD elements are hidden while any panel, big panel, dialog or map is open.
        if (svPanel == 0 && !BigPanel && dialog == null && !showMap)
        {
            if (repaint) SvDrawBars();
            SvDrawHotbar();
            if (repaint && svHasTarget) SvDrawTarget();
            if (repaint) SvDrawFeed();
            if (repaint && Cursor.lockState == CursorLockMode.Locked && !Cinematic) SvDrawCrosshair();
        }
        if (svPanel == 1) SvDrawCraft();
        else if (svPanel == 2) SvDrawChest();
        else if (svPanel == 3) SvDrawSkills();
    }


    void SvDrawLoading()
    {
        Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.03f, 0.06f, 0.05f, 0.82f));
        int done = 0, tot = 0;
        foreach (SvChunk ch in svChunks.Values) { tot++; if (ch.meshed) done++; }
        // The bar fills when 60% of the loaded chunks are meshed. Example: 30 of 100 meshed gives
        // 30/60 = 0.5. With no chunks it stays at 0.
        float k = tot > 0 ? Mathf.Clamp01(done / Mathf.Max(1f, tot * 0.6f)) : 0f;
        Gui.OrnateTitle(Gui.W / 2f, Gui.H / 2f - 60f, "Germinando o mundo...", 30, 160f, 1f);
        Rect bar = new Rect(Gui.W / 2f - 220f, Gui.H / 2f, 440f, 14f);
        Gui.RoundRect(bar, new Color(0f, 0f, 0f, 0.6f), 7f);
        Gui.RoundRect(new Rect(bar.x + 2f, bar.y + 2f, (bar.width - 4f) * k, bar.height - 4f), SvCol, 5f);
        Gui.Text(new Rect(0f, bar.yMax + 14f, Gui.W, 24f), "semente " + svSeed + (string.IsNullOrEmpty(svOwnerName) ? "" : "  •  mundo de " + svOwnerName), 15, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleCenter, 1);
    }

    void SvDrawBars()
    {
        float x = Gui.W / 2f - 250f;
        float y = CoreCenter.y - 104f;
        // A local helper that draws each bar at the shared y, 160 wide. Its fill is clamped to
        // 0..1.
        void Bar(float bx, string label, float k, Color cor)
        {
            Rect r = new Rect(bx, y, 160f, 12f);
            Gui.RoundRect(r, new Color(0f, 0f, 0f, 0.55f), 6f);
            Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f, (r.width - 4f) * Mathf.Clamp01(k), r.height - 4f), cor, 4f);
            Gui.Text(new Rect(r.x, r.y - 17f, r.width, 16f), label, 12, new Color(1f, 1f, 1f, 0.85f), TextAnchor.UpperLeft, 1);
        }
        // Hunger turns red below 25, and warmth turns blue below 35%.
        Bar(x, "Fome  " + Mathf.CeilToInt(svHunger), svHunger / 100f, svHunger < 25f ? new Color(1f, 0.35f, 0.25f) : new Color(1f, 0.7f, 0.3f));
        float wk = svWarmth / 100f;
        Bar(x + 170f, svTempLabel.Length > 0 ? svTempLabel : "Temperatura", wk, wk < 0.35f ? new Color(0.5f, 0.75f, 1f) : new Color(1f, 0.55f, 0.35f));
        // Dividing by at least 1 keeps the mana fraction finite if SvManaMax is 0.
        Bar(x + 340f, "Mana  " + Mathf.CeilToInt(svMana), svMana / Mathf.Max(1f, SvManaMax()), new Color(0.45f, 0.6f, 1f));

        Rect xp = new Rect(Gui.W / 2f - 250f, Gui.H - 18f, 500f, 6f);
        Gui.RoundRect(xp, new Color(0f, 0f, 0f, 0.5f), 3f);
        // XP fill is xp divided by SvXpToNext for the current level.
        Gui.RoundRect(new Rect(xp.x + 1f, xp.y + 1f, (xp.width - 2f) * Mathf.Clamp01((float)SvP.xp / (float)SvXpToNext(SvP.level)), xp.height - 2f), new Color(0.6f, 1f, 0.5f), 2f);
        int pts = SvP.attrPts + SvP.skillPts;
        string ptsText = pts > 0 ? "  •  " + pts + " pontos (K)" : "";
        Gui.Text(new Rect(0f, xp.y - 18f, Gui.W, 16f), "Sobrevivente Nv " + SvP.level + ptsText + (svWeatherName.Length > 0 ? "  •  " + svWeatherName : ""), 12, new Color(0.85f, 1f, 0.8f, 0.9f), TextAnchor.MiddleCenter, 1);
    }


    /// <summary>
    /// Nine 50-pixel slots spaced 55 apart give 9*55 - 5 = 490 pixels, anchored to the bottom
    /// right. Counts come from SvCount, so the icon fades to 0.28 when none are left.
    /// </summary>
    void SvDrawHotbar()
    {
        if (svInv == null) return;
        float width = 490f;
        float x = Gui.W - width - 24f;
        float y = Gui.H - 50f - 30f;
        for (int i = 0; i < 9; i++)
        {
            Rect r = new Rect(x + i * 55f, y, 50f, 50f);
            bool sel = i == svInv.sel;
            Gui.RoundRect(r, new Color(0.04f, 0.05f, 0.09f, sel ? 0.88f : 0.62f), 9f);
            Gui.RoundFrame(r, sel ? new Color(0.7f, 1f, 0.55f, 1f) : new Color(1f, 1f, 1f, 0.2f), sel ? 2.5f : 1f, 9f);
            int id = svInv.bar[i];
            int n = id != 0 ? SvCount(id) : 0;
            if (id != 0)
            {
                SvIcons.Draw(new Rect(r.x + 9f, r.y + 7f, 32f, 32f), id, n > 0 ? 1f : 0.28f);
                // Wearing items show a count only when more than one is held, and a durability bar
                // when at least one is held.
                if (!SvItems.Wears(id) || n > 1)
                    Gui.Text(new Rect(r.x, r.yMax - 20f, r.width - 5f, 18f), n.ToString(), 12, Color.white, TextAnchor.MiddleRight, 2);
            }
            if (SvItems.Wears(id) && n > 0)
                SvDurBar(new Rect(r.x + 7f, r.yMax - 7f, r.width - 14f, 3f), SvDur(id));
            Gui.Text(new Rect(r.x + 4f, r.y + 2f, 16f, 14f), (i + 1).ToString(), 10, new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 1);
            // An invisible button over each slot selects it on click.
            if (GUI.Button(r, GUIContent.none, GUIStyle.none)) svInv.sel = i;
        }

        int held = SvHeld;
        if (held != 0)
        {
            string desc = SvItems.Desc(held);
            Gui.TextFit(new Rect(x, y - 26f, width, 22f), SvItems.Name(held) + (desc.Length > 0 ? "  •  " + desc : ""), 14, SvItems.IsWeapon(held) ? new Color(1f, 0.9f, 0.7f) : Color.white, TextAnchor.MiddleCenter, 2);
            return;
        }
        Gui.Text(new Rect(x, y - 26f, width, 22f), "mão vazia  •  clique: soco  •  segure num bloco: quebrar  •  I: mochila e criar", 13, new Color(1f, 1f, 1f, 0.6f), TextAnchor.MiddleCenter, 1);
    }

    static void SvDurBar(Rect r, float k)
    {
        Gui.Rect(r, new Color(0f, 0f, 0f, 0.6f));
        // Colour goes from red at 0 to green at 1. Color.Lerp clamps k itself.
        Gui.Rect(new Rect(r.x, r.y, r.width * Mathf.Clamp01(k), r.height), Color.Lerp(new Color(1f, 0.3f, 0.25f), new Color(0.4f, 1f, 0.45f), k));
    }

    void SvDrawTarget()
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        Vector3 wp = SvWorldOf(svTarget.x, svTarget.y, svTarget.z) + Vector3.one * 0.5f;
        Vector3 sp = cam.WorldToScreenPoint(wp);
        // A point behind the camera is not labelled.
        if (sp.z < 0f) return;
        // Screen pixels have y going up, so y is flipped for GUI coordinates and both axes are
        // divided by Gui.Scale.
        Vector2 pos = new Vector2(sp.x / Gui.Scale, (Screen.height - sp.y) / Gui.Scale);
        string nome = SvB.Name(svTargetB);
        Gui.Text(new Rect(pos.x + 18f, pos.y - 10f, 260f, 20f), nome, 13, Color.white, TextAnchor.UpperLeft, 1);
        if (svMineKey != int.MinValue && svMineNeed > 0f)
        {
            float k = Mathf.Clamp01(svMineT / svMineNeed);
            Gui.RoundRect(new Rect(pos.x + 18f, pos.y + 10f, 70f, 7f), new Color(0f, 0f, 0f, 0.6f), 3f);
            Gui.RoundRect(new Rect(pos.x + 19f, pos.y + 11f, 68f * k, 5f), SvGold, 2f);
        }
    }

    void SvPanelFrame(Rect r, string title)
    {
        Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.35f));
        Gui.GlassPanel(r, 22f);
        Gui.OrnateTitle(r.center.x, r.y + 40f, title, 26, 140f, 1f);
        // Closing sets svPanel to 0, which makes DrawSurvivalHud show the normal HUD again on its
        // next call.
        if (Gui.GlassClose(new Rect(r.xMax - 56f, r.y + 18f, 36f, 36f))) svPanel = 0;
    }

    #endregion
}
}
