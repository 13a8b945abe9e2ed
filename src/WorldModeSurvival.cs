/*
 * Draws and runs the survival mode's inventory and shared chest panels, skill trees and attribute
 * screen, XP levelling, the T-key spells with their ore-tracking side effect, and diving. Items
 * live in svBag, with svInv.bar as the hotbar. The chest is one flat list of id/count pairs. SvP
 * holds level, xp, points, attributes, node levels and the chosen spell. Panels are switched
 * through svPanel (1 inventory, 3 skills), and spell input is ignored while any panel is open.
 * Learning a node or raising an attribute calls ApplyStats, and levelling up also saves the world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode {

        // ================================================================
        //  INVENTÁRIO / BAÚS / HABILIDADES / PROGRESSÃO / MAGIAS / MERGULHO
        // ================================================================

        void SvDrawBag(Rect g, bool toChest) {
            Event e = Event.current;
            // Shows every key in svBag, ordered by SvSortKey, so the layout stays stable
            // regardless of dictionary order.
            List<int> grid = new List<int>(svBag.Keys);
            grid.Sort((a, b) => SvSortKey(a).CompareTo(SvSortKey(b)));
            // Each cell is 64 px wide and 72 px tall. With a width of 520 this gives 8 columns,
            // and 20 items need 3 rows, so the content is 3*72+8 = 224 px tall, or the view height
            // if that is larger.
            int cols = Mathf.Max(1, Mathf.FloorToInt(g.width / 64f));
            Rect content = new Rect(0, 0, g.width - AltarTopR, Mathf.Max(g.height, Mathf.CeilToInt(grid.Count / (float)cols) * 72f + 8f));
            svBagScroll = GUI.BeginScrollView(g, svBagScroll, content);
            // Set to the item under the mouse during the loop. Zero means no tooltip, so item id 0
            // never gets one.
            int hoverId = 0;
            for (int k = 0; k < grid.Count; k++) {
                int id = grid[k];
                Rect c = new Rect((k % cols) * 64, (k / cols) * 72, CathGarden, 66);
                var hover = c.Contains(e.mousePosition);
                if (hover) hoverId = id;
                Gui.RoundRect(c, new Color(1, 1, 1, hover ? 0.15f : 0.06f), 9);
                // Items already assigned to a hotbar slot get an extra frame.
                if (Array.IndexOf(svInv.bar, id) >= 0)
                    Gui.RoundFrame(c, new Color(RollTime, 1f, 0.55f, 0.6f), 1.5f, 9);
                SvIcons.Draw(new Rect(c.x + 12, c.y + 6, TrSpeed, TrSpeed), id, 1f);
                Gui.Text(new Rect(c.x, c.y + CorruptCrossL, c.width, AltarTopR), SvCount(id).ToString(), PHay, Color.white, TextAnchor.MiddleCenter, 1);
                if (SvItems.Wears(id)) SvDurBar(new Rect(c.x + 8, c.y + 42, c.width - FarCell, 3f), SvDur(id));
                if (GUI.Button(c, GUIContent.none, GUIStyle.none)) {
                    if (toChest) {
                        // In chest mode a click moves the whole stack, or only 1 with Shift. The
                        // item is taken from the bag before it is added to the chest.
                        int n = e.shift ? 1 : SvCount(id);
                        SvTake(id, n);
                        SvChestAdd(id, n);
                    } else {
                        // Outside chest mode the clicked item goes into the selected hotbar slot.
                        // If it already sat in another slot, that slot receives the old selected
                        // item. Example: bar [A,B,C] with sel 0, clicking C gives [C,B,A].
                        int sel = svInv.sel;
                        int where = Array.IndexOf(svInv.bar, id);
                        if (where >= 0) svInv.bar[where] = svInv.bar[sel];
                        svInv.bar[sel] = id;
                    }
                    Sfx.Play(Snd.Click, 0.5f, 1.2f, 0);
                }
            }
            GUI.EndScrollView();
            // The hints are drawn after EndScrollView, so they use panel coordinates and not
            // scroll content coordinates.
            if (grid.Count == 0)
                Gui.Text(new Rect(g.x, g.y + GalHoldZ1, g.width, SvmFogCell), "Vazio. Segure o botão esquerdo numa árvore para pegar troncos.", 14, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            if (hoverId != 0)
                Gui.TextFit(new Rect(g.x, g.yMax + 4, g.width, GalHoldZ1), SvItems.Name(hoverId) + "  •  " + SvItems.Desc(hoverId), PHay, Color.white, TextAnchor.MiddleLeft, 1);
        }

        // organiza: armas, depois ferramentas, comidas, materiais, blocos
        static int SvSortKey(int id) {
            // Each category gets its own offset band, so items sort by category first and then by
            // id. Example: a weapon with id 5 becomes 100005 and sorts before any tool. The bands
            // stay apart only while ids are below 100000.
            if (SvItems.IsWeapon(id)) return 100000 + id;
            if (SvItems.IsTool(id)) return 200000 + id;
            if (SvItems.IsFood(id, out _)) return 300000 + id;
            // Anything that is not a weapon, tool or food sorts by id range: 128 and above comes
            // before smaller ids.
            if (id >= 128) return 400000 + id;
            return 500000 + id;
        }
        int SvChestCount(int id) {
            // svInv.chest is a flat list of pairs [id, count, id, count, ...]. The k+1 bound stops
            // a trailing odd entry from being read as a pair.
            for (int k = 0; k + 1 < svInv.chest.Count; k += 2) if (svInv.chest[k] == id) return svInv.chest[k + 1];
            return 0;
        }
        void SvChestAdd(int id, int n) {
            // n may be negative to withdraw. When a count reaches zero or below, its pair is
            // removed so that no empty entries remain.
            for (int k = 0; k + 1 < svInv.chest.Count; k += 2) if (svInv.chest[k] == id) {
                    svInv.chest[k + 1] += n;
                    if (svInv.chest[k + 1] <= 0) svInv.chest.RemoveRange(k, 2);
                    return;
                }
            // A new pair is appended only for a positive amount, so withdrawing an id that is
            // absent does nothing.
            if (n > 0) { svInv.chest.Add(id); svInv.chest.Add(n); }
        }
        void SvDrawChest() {
            Rect box = new Rect(Gui.W / 2f - 560, Gui.H / 2f - CpFieldR, 1120, 640);
            SvPanelFrame(box, "Baú");
            Gui.Text(new Rect(box.x + 30, box.y + 74, 520, GalHoldZ1), "MOCHILA  (clique: guardar tudo  •  Shift: só 1)", 12, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            // The left half reuses the bag grid in chest mode, so clicking there deposits items.
            SvDrawBag(new Rect(box.x + 30, box.y + 100, 520, box.height - EgShowR), true);
            Rect cg = new Rect(box.x + 580, box.y + 100, 510, box.height - EgShowR);
            Gui.Text(new Rect(cg.x, box.y + 74, 510, GalHoldZ1), "BAÚ DESTE MUNDO  (clique: pegar tudo  •  Shift: só 1)", 12, Gui.GlassSub, TextAnchor.UpperLeft, 1);
            Event e = Event.current;
            int cols = Mathf.Max(1, Mathf.FloorToInt(cg.width / 64f));
            // Number of stored stacks, one per id/count pair.
            int n = svInv.chest.Count / 2;
            Rect content = new Rect(0, 0, cg.width - AltarTopR, Mathf.Max(cg.height, Mathf.CeilToInt(n / (float)cols) * 72f + 8f));
            svChestScroll = GUI.BeginScrollView(cg, svChestScroll, content);
            for (int k = 0; k < n; k++) {
                int id = svInv.chest[k * 2], c = svInv.chest[k * 2 + 1];
                Rect r = new Rect((k % cols) * 64, (k / cols) * 72, CathGarden, 66);
                Gui.RoundRect(r, new Color(1, 1, 1, r.Contains(e.mousePosition) ? 0.15f : 0.06f), 9);
                SvIcons.Draw(new Rect(r.x + 12, r.y + 6, TrSpeed, TrSpeed), id, 1f);
                Gui.Text(new Rect(r.x, r.y + CorruptCrossL, r.width, AltarTopR), c.ToString(), PHay, Color.white, TextAnchor.MiddleCenter, 1);
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) {
                    int t = e.shift ? 1 : c;
                    // Withdraws by subtracting from the chest and then adding the same amount to
                    // the bag.
                    SvChestAdd(id, -t);
                    SvAdd(id, t, false);
                    Sfx.Play(Snd.Click, 0.5f, NormDmg, 0);
                    // SvChestAdd may have removed a pair and shifted the list. Leaving the loop
                    // stops later indices from reading shifted or out-of-range entries in this
                    // frame.
                    break;
                }
            }
            GUI.EndScrollView();
            if (n == 0) Gui.Text(new Rect(cg.x, cg.y + GalHoldZ1, cg.width, SvmFogCell), "Vazio. Todos os baús deste mundo abrem este mesmo estoque.", 14, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
        }

        // ------------- inventário -------------

        void SvToggleInv() {
            // Pressing the key again while the inventory is open only closes it.
            if (svPanel == 1) { svPanel = 0; return; }
            svCraftFocus = -1;
            svStationT = 0;
            // Stations are rescanned around the player, or the world origin without a player,
            // before the panel opens. Craft focus and the station timer are reset first.
            SvScanStations(player != null ? player.transform.position : Vector3.zero);
            svPanel = 1;
            Sfx.Play(Snd.Click, 0.5f, 1f, 0);
        }

        // ------------- árvores de habilidade -------------

        int SvNode(int i) { return (SvP.nodes != null && i >= 0 && i < SvP.nodes.Length) ? SvP.nodes[i] : 0; }

        /// <summary>
        /// Each bonus is linear in a node's level. Example: node 27 at level 2 gives a durability
        /// multiplier of 1 + 2*0.2 = 1.4.
        /// </summary>
        float SvSkillDurMult() { return 1f + SvNode(27) * 0.2f; }
        float SvSkillReach() { return SvNode(AscMax) * 0.5f; }
        float SvSkillCook() { return 1f + SvNode(28) * 0.15f; }
        float SvSkillCookBonus() { return SvNode(29) * 0.15f; }
        float SvSkillHunt() { return SvNode(12) * 0.15f; }
        bool SvSkillUlt() { return SvNode(3) > 0; }
        float SvSkillDouble(SvB.Def d) { return SvNode(FounderTitle) * 0.06f; }
        float SvSkillGather(SvB.Def d) {
            // Starts at 1 plus 1% per point of attribute 0, then adds the node that matches the
            // block's tool type. Example: attr0 10 with node 24 at level 1 on tool 1 gives 1 + 0.1
            // + 0.12 = 1.22.
            float g = 1f + SvP.attr[0] * 0.01f;
            if (d.tool == 1) g += SvNode(24) * 0.12f;
            else if (d.tool == 2) g += SvNode(25) * 0.15f;
            else if (d.tool == 3) g += SvNode(31) * 0.12f;
            return g;
        }
        float SvWeaponNodeBonus(int kind) {
            // Weapon kinds 0, 1 and 3 share node 5, and kinds 2 and 5 share node PHay. Every other
            // kind gets a smaller 3% per level from node PObsidian.
            switch (kind) {
                case 0:
                case 1:
                case 3: return SvNode(5) * 0.08f;
                case 2:
                case 5: return SvNode(PHay) * 0.08f;
            }
            return SvNode(PObsidian) * 0.03f;
        }

        // ------------- XP / níveis -------------

        static int SvXpToNext(int level) { return IceRaidLevel + level * level * 10 + level * 20; }

        void SvGainXp(int amount, string kind) {
            if (amount <= 0) return;
            var p = SvP;
            // At the level-50 cap, XP is ignored entirely.
            if (p.level >= 50) return;
            p.xp += amount;
            bool up = false;
            // Loops so that one large gain can cross several levels. Leftover XP carries into the
            // next level, and the loop stops at 50 even if XP remains.
            while (p.level < 50 && p.xp >= SvXpToNext(p.level)) {
                p.xp -= SvXpToNext(p.level);
                p.level++;
                p.attrPts += 3;
                p.skillPts++;
                up = true;
            }
            // Stats, effects and the save happen only on an actual level-up with a live player
            // object.
            if (!up || player == null) return;
            ApplyStats(true);
            Fx.Banner("SOBREVIVENTE NÍVEL " + p.level, "+3 pontos de atributo e +1 de habilidade  •  aperte K", SvCol, 2.8f);
            Fx.Ring(player.transform.position, 0.4f, SvCol, AscMax, 6, 0.2f, 0.2f, 0.6f);
            Sfx.Play(Snd.LevelUp, RiftClose, NormDmg, 0);
            WorldSave.Save();
        }

        bool SvCanLearn(int i, out string why) {
            why = "";
            var nd = SvNodes[i];
            if (SvNode(i) >= nd.max) { why = "no máximo"; return false; }
            if (SvP.skillPts <= 0) { why = "sem pontos de habilidade"; return false; }
            // Nodes come in trees of 8, and each node after the first in its tree needs its
            // predecessor at level 1 or more. Example: node 10 is tree 1, position 2, and needs
            // node 9.
            if (i % 8 > 0 && SvNode(i - 1) <= 0) { why = "aprenda antes: " + SvNodes[i - 1].name; return false; }
            return true;
        }

        // ------------- magias (tecla T) -------------

        void ClearSpellFx() {
            foreach (var o in svSpellFx) if (o != null) UnityEngine.Object.Destroy(o);
            svSpellFx.Clear();
        }
        /// <summary>
        /// Spells 0–3 map to the four consecutive nodes starting at PEmber. Any other index counts
        /// as unknown.
        /// </summary>
        bool SvSpellKnown(int s) { return s >= 0 && s < 4 && SvNode(PEmber + s) > 0; }

        void SvUpdateSpells(Vector3 pp) {
            // The cooldown and the ore tracking keep running even while input is blocked below.
            // Ore tracking needs node 8 and fires every 3.5 s.
            svSpellCd -= Time.deltaTime;
            if (SvNode(8) > 0) {
                svTrackT -= Time.deltaTime;
                if (svTrackT <= 0) { svTrackT = 3.5f; SvTrackOres(pp); }
            }
            if (InputLocked || chatOpen || dialog != null || dead || svPanel != 0 || !InputUtil.KeyDown(AVKey.T)) return;
            int s = SvP.spell;
            // If the chosen spell is unknown, the first known one is picked and stored. With none
            // learned, the player gets a hint.
            if (!SvSpellKnown(s)) {
                s = -1;
                for (int k = 0; k < 4; k++) if (SvSpellKnown(k)) { s = k; break; }
                if (s < 0) { SvBlockMsg("nenhuma magia aprendida: árvore Arcanista (K)"); return; }
                SvP.spell = s;
            }
            if (svSpellCd > 0) return;                    // ainda no tempo de recuperação
            float cost = SvSpellCost[s];
            if (svMana < cost) { SvBlockMsg("mana insuficiente"); return; }
            // Mana and cooldown are spent only when the cast reports success. Only the chain
            // lightning can fail, when no foe is found.
            if (!SvCast(s, pp)) return;                   // nenhum alvo: não gasta
            svMana -= cost;
            svSpellCd = NormDmg;                          // cadência
        }

        // inimigo vivo mais próximo de `pp`, dentro de `range` e (se `dir` não for zero) na direção dada
        Fighter SvNearestFoe(Vector3 pp, float range, Vector3 dir, float minDot, Fighter skip1 = null, Fighter skip2 = null, Fighter skip3 = null) {
            Fighter best = null;
            // The search radius shrinks to the best distance found so far, so the closest foe that
            // qualifies wins.
            float bd = range;
            foreach (var f in fighters) {
                if (f == null || !f.IsAlive || !f.isMonster || f == skip1 || f == skip2 || f == skip3) continue;
                Vector3 to = f.transform.position - pp;
                float d = to.magnitude;
                if (d > bd) continue;
                // The direction filter applies only for a non-zero dir and targets farther than
                // 0.5. A foe practically on top of the player therefore always passes. A minDot of
                // -1 accepts any direction.
                if (dir.sqrMagnitude > 0.01f && d > 0.5f &&
                    Vector3.Dot(Combat.Flat(to).normalized, dir) < minDot) continue;
                bd = d;
                best = f;
            }
            return best;
        }

        bool SvCast(int s, Vector3 pp) {
            // Spell power multiplies three factors: level, attribute 3 and node PObsidian.
            // Example: level 11, attr3 4 and node 2 give 1.7 * 1.2 * 1.16 ≈ 2.37.
            float spow = (1f + 0.07f * (SvP.level - 1)) * (1f + SvP.attr[3] * 0.05f) * (1f + SvNode(PObsidian) * 0.08f);
            Vector3 from = pp + Vector3.up * 1.4f + player.facing * 0.5f;
            // The casting pose is applied only when the player isn't already in another animation.
            if (!player.Busy)
                player.Pose(new Vector3(-170, -8, 0), new Vector3(-30, 10, -8), new Vector3(-10, 0, 0), 30);
            switch (s) {
                case 0: {   // bola de fogo no que estiver à frente
                    Fighter t = SvNearestFoe(pp, FarCell, Combat.Flat(player.facing).normalized, 0.4f);
                    // Without a target the fireball still plays, aimed 12 units ahead, and it
                    // still counts as cast.
                    Vector3 to = t != null ? t.transform.position + Vector3.up : from + player.facing * 12f;
                    for (int k = 0; k < 10; k++)
                        Fx.Mote(Vector3.Lerp(from, to, k / 9f), UnityEngine.Random.insideUnitSphere * 0.6f,
                            new Color(1, RollTime, NarrOut), new Color(1, AltarStepRise, 0.1f, 0), 0.22f - k * 0.01f, 0.35f + k * 0.03f);
                    Fx.Burst(to, new Color(1, 0.55f, 0.2f), 16, 5f, 0.14f, 0.5f, 4f);
                    Sfx.Play(Snd.Fireball, RollTime, NormDmg, 0.06f);
                    if (t != null) t.TakeHit(new HitInfo { attacker = player, damage = 30f * spow, knockback = Combat.Flat(t.transform.position - pp).normalized * 4f, fxColor = new Color(1, 0.5f, 0.2f) });
                    return true;
                }
                case 1: {   // Raio em Cadeia: na direção olhada, salta entre até 4
                    Fighter t = SvNearestFoe(pp, TunnelCeil, Combat.Flat(player.facing).normalized, 0.2f);
                    if (t == null) { SvBlockMsg("nenhum inimigo por perto"); return false; }
                    Fighter[] hit = new Fighter[4];
                    Vector3 last = from;
                    Fighter cur = t;
                    float dmg = 26f * spow;
                    // Each jump deals 80% of the previous one: 26, 20.8, 16.64, 13.31 times spell
                    // power. The next target is the nearest foe within 8 in any direction that
                    // hasn't been hit yet.
                    for (int k = 0; k < 4 && cur != null; k++) {
                        Vector3 tp = cur.transform.position + Vector3.up;
                        Fx.Lightning(last, tp, new Color(0.65f, RiftClose, 1f), 0.14f, 9, AltarStepRise);
                        cur.TakeHit(new HitInfo { attacker = player, damage = dmg, stun = 0.35f, fxColor = new Color(0.6f, RiftClose, 1f) });
                        last = tp; dmg *= 0.8f; hit[k] = cur;
                        cur = SvNearestFoe(cur.transform.position, 8f, Vector3.zero, -1f, hit[0], hit[1], hit[2]);
                    }
                    Sfx.Play(Snd.Bolt, 0.8f, NormDmg, 0.06f);
                    return true;
                }
                case 2: {   // Toque Curativo: cura parte da vida
                    // Beyond the heal, svRegenT is raised to at least 10 seconds and never
                    // shortened.
                    player.Heal(player.maxHp * AltarStepRise * player.healPower, true);
                    svRegenT = Mathf.Max(svRegenT, 10f);
                    Fx.Ring(pp, 0.4f, new Color(0.5f, 1f, 0.6f), AscMax, 6, 0.2f, AltarStepRise, 0.6f);
                    Fx.Burst(pp + Vector3.up, new Color(0.6f, 1f, RollTime), PEmber, 3f, 0.12f, 0.8f, -2f);
                    Sfx.Play(Snd.Heal, 0.8f, NormDmg, 0.06f);
                    return true;
                }
                default: {  // Geada: dano e atordoamento em todo inimigo num raio
                    // Hits every foe Combat.Radial finds within 5.5 of the player, with a long
                    // stun.
                    Combat.Radial(player, pp, 5.5f, new HitInfo { damage = 22f * spow, stun = 1.4f, fxColor = new Color(0.6f, 0.9f, 1f) }, 7f);
                    Fx.Ring(pp, 0.4f, new Color(0.6f, 0.9f, 1f), 48, 12, 0.15f, 0.35f, 0.6f);
                    Fx.Burst(pp + Vector3.up * 0.5f, new Color(0.8f, 0.95f, 1f), AscMax, 7f, 0.16f, RollTime, 6f);
                    Fx.Shake(AltarStepRise, NarrOut);
                    Sfx.Play(Snd.Freeze, 0.8f, 1f, 0.06f);
                    return true;
                }
            }
        }

        // brilho nos minérios próximos
        void SvTrackOres(Vector3 pp) {
            Vector3Int c = SvBlockOf(pp);
            int shown = 0;
            // Scans a box of 13 layers by 15 by 15 around the player's block and stops after 5
            // highlights.
            for (int y = c.y - 6; y <= c.y + 6 && shown < 5; y++)
                for (int z = c.z - 7; z <= c.z + 7 && shown < 5; z++)
                    for (int x = c.x - 7; x <= c.x + 7 && shown < 5; x++) {
                        byte b = SvGet(x, y, z);
                        // Value 255 is skipped. SvWaterDepth also treats this value as the end of
                        // the column.
                        if (b == 255 || !SvB.IsOre(b)) continue;
                        // Only about one block in three flashes per step, and the selection
                        // changes three times a second with Time.time.
                        if (((x + y + z + (int)(Time.time * 3f)) % 3) != 0) continue;   // cintilação, não tudo junto
                        shown++;
                        // Each burst is created inside a NetSync.Local scope.
                        using (NetSync.Scope loc = NetSync.Local())
                            Fx.Burst(SvWorldOf(x, y, z) + Vector3.one * 0.5f, SvOreSpeck(b), 6, 1.2f, 0.12f, 0.9f, -1f);
                    }
        }

        // ------------- tela de habilidades -------------

        void SvDrawSkills() {
            Rect box = new Rect(Gui.W / 2f - ReviveWait, Gui.H / 2f - 350, AuriNearDist, 700);
            SvPanelFrame(box, "Sobrevivente  •  Atributos e Árvores");
            var p = SvP;
            var e = Event.current;

            // coluna esquerda: nível, XP e atributos
            Rect l = new Rect(box.x + 28, box.y + EgAnimR, 300, box.height - TravSpawnMin);
            Gui.GlassInset(l, TunnelCeil);
            Gui.Text(new Rect(l.x + FarCell, l.y + 12, l.width - 32, 26), "Nível " + p.level + (p.level >= 50 ? "  (máximo)" : ""), 20, Color.white, TextAnchor.MiddleLeft, 1);
            Rect bar = new Rect(l.x + FarCell, l.y + CorruptCrossL, l.width - 32, 10);
            Gui.RoundRect(bar, new Color(0, 0, 0, 0.5f), 5);
            // The fill fraction is XP over this level's requirement, clamped so that it never
            // overflows the bar.
            Gui.RoundRect(new Rect(bar.x + 1, bar.y + 1, (bar.width - 2) * Mathf.Clamp01(p.xp / (float)SvXpToNext(p.level)), bar.height - 2), SvCol, 4);
            Gui.Text(new Rect(l.x + FarCell, l.y + CathGarden, l.width - 32, AltarTopR), p.xp + " / " + SvXpToNext(p.level) + " XP", 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.Text(new Rect(l.x + FarCell, l.y + 86, l.width - 32, GalHoldZ1), "Pontos de atributo: " + p.attrPts, 14, p.attrPts > 0 ? SvGold : Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            for (int i = 0; i < 5; i++) {
                Rect r = new Rect(l.x + 12, l.y + 116 + i * 66, l.width - SvmFogCell, CathGarden);
                Gui.RoundRect(r, new Color(1, 1, 1, 0.06f), 10);
                Gui.Text(new Rect(r.x + 12, r.y + 6, TreeGuideArtS, 22), SvAttrNames[i] + "  " + p.attr[i], 16, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 12, r.y + 30, r.width - ExploreRadius, GalHoldZ1), SvAttrDesc[i], PTile, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // The + button exists only while attribute points remain, and each click spends
                // exactly one.
                if (p.attrPts > 0 && Gui.Button(new Rect(r.xMax - 50, r.y + 12, LairRSafe, TrSpeed), "+", SvCol, 20, false)) {
                    p.attrPts--;
                    p.attr[i]++;
                    ApplyStats(false);
                    Sfx.Play(Snd.TreeNode, 0.6f, NormDmg, 0);
                }
            }
            Gui.TextFit(new Rect(l.x + FarCell, l.yMax - 76, l.width - 32, AltarTopR), "Monstros: " + p.kills + "  •  Blocos: " + p.mined + "  •  Criados: " + p.crafted, 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            Rect spellRect = new Rect(l.x + FarCell, l.yMax - 50, l.width - 32, GlHalf);
            // The stored spell is clamped to 0–3 before it is used as a name index.
            int sp = Mathf.Clamp(p.spell, 0, 3);
            if (Gui.Button(spellRect, "Magia no T: " + SvSpellNames[sp] + (SvSpellKnown(sp) ? "" : " (não aprendida)"), new Color(0.35f, NarrIn, RiftClose), 14, false)) {
                // Cycles forward to the next known spell, wrapping around. k=4 lands back on the
                // current spell. Example: sp 1 with only spell 3 known checks 2 and then picks 3.
                for (int k = 1; k <= 4; k++) { int ns = (sp + k) % 4; if (SvSpellKnown(ns)) { p.spell = ns; break; } }
            }

            // colunas das árvores
            float gx = box.x + 350, gw = (box.xMax - 28 - gx) / 4f;
            svSkillHover = -1;
            Gui.Text(new Rect(gx, box.y + DomeDown, box.xMax - gx - 28, GalHoldZ1), "Pontos de habilidade: " + p.skillPts + "   •   clique num nó para aprender (de cima para baixo)", PHay, p.skillPts > 0 ? SvGold : Gui.GlassSub, TextAnchor.MiddleLeft, 1);
            for (int t = 0; t < 4; t++) {
                Rect col = new Rect(gx + t * gw + 4, box.y + 104, gw - 8, box.height - 170);
                Gui.GlassInset(col, TunnelCeil);
                Gui.Text(new Rect(col.x, col.y + 8, col.width, SvmFogCell), SvTreeNames[t], PCrystal, SvTreeCols[t], TextAnchor.MiddleCenter, 1);
                for (int j = 0; j < 8; j++) {
                    // Four trees of 8 nodes give indices 0–31, laid out column by column.
                    int k = t * 8 + j;
                    var nd = SvNodes[k];
                    Rect n = new Rect(col.x + 10, col.y + CorruptDonutOuter + j * 58, col.width - GalHoldZ1, 50);
                    int lv = SvNode(k);
                    // Checked for every node in every frame, so the frames and tints always
                    // reflect the current points and prerequisites.
                    bool can = SvCanLearn(k, out string why);
                    if (n.Contains(e.mousePosition)) svSkillHover = k;
                    Color bg = lv > 0 ? new Color(SvTreeCols[t].r, SvTreeCols[t].g, SvTreeCols[t].b, 0.22f) : new Color(1, 1, 1, can ? 0.1f : 0.04f);
                    Gui.RoundRect(n, bg, 10);
                    if (can) Gui.RoundFrame(n, new Color(SvTreeCols[t].r, SvTreeCols[t].g, SvTreeCols[t].b, 0.8f), 1.5f, 10);
                    Gui.TextFit(new Rect(n.x + 10, n.y + 4, n.width - GalHoldZ1, 22), nd.name, 14, lv > 0 ? Color.white : new Color(1, 1, 1, can ? RiftClose : NarrIn), TextAnchor.MiddleLeft, 1);
                    // pips de nível
                    for (int q = 0; q < nd.max; q++)
                        Gui.RoundRect(new Rect(n.x + 10 + q * 14, n.y + 32, 10, 10), q < lv ? SvTreeCols[t] : new Color(1, 1, 1, 0.15f), 5);
                    if (can && GUI.Button(n, GUIContent.none, GUIStyle.none)) {
                        p.skillPts--;
                        p.nodes[k]++;
                        // Learning a spell node selects that spell automatically, but only when
                        // the current choice isn't a known spell.
                        if (k >= PEmber && k <= PFine && !SvSpellKnown(p.spell)) p.spell = k - PEmber;
                        ApplyStats(false);
                        Sfx.Play(Snd.TreeNode, RollTime, 1f, 0);
                        Fx.Text(nd.name + " " + p.nodes[k] + "/" + nd.max, player.transform.position + Vector3.up * 2.4f, SvTreeCols[t], RollTime, 1.2f);
                    }
                }
            }
            if (svSkillHover >= 0) {
                var nd = SvNodes[svSkillHover];
                SvCanLearn(svSkillHover, out string why);
                // The tooltip gives the blocking reason, except for "no máximo", since the level
                // pips already show that.
                Gui.TextFit(new Rect(gx, box.yMax - 56, box.xMax - gx - 28, 22), nd.name + "  •  " + nd.desc + (why.Length > 0 && why != "no máximo" ? "  •  " + why : ""), 14, Color.white, TextAnchor.MiddleLeft, 1);
            }
        }

        void SvToggleSkills() {
            // Opens the skills panel from any other panel state and closes it only when it is
            // already showing.
            svPanel = (svPanel == 3) ? 0 : 3;
            Sfx.Play(Snd.Click, 0.5f, 1f, 0);
        }

        // ------------- mergulho -------------

        // segundos de ar no mergulho
        float SvAirSeconds { get { return GalHoldZ1 + SvP.attr[2] * 0.6f + SvP.attr[4] * 0.4f; } }
        bool SvDiveKeyHeld { get { return !InputLocked && !chatOpen && (InputUtil.KeyHeld(AVKey.X) || InputUtil.KeyHeld(AVKey.Ctrl)); } }

        void SvSwimTick(Vector3 pp) {
            // está no mar: coluna com água e altura perto do nível do mar
            bool inWater = !player.flying && SvWaterAt(pp.x, pp.z) && pp.y < SvSeaY + 1.5f && pp.y > SvSeaY - ExploreRadius;
            if (svDiving) {
                // Leaving the water or dying ends the dive with the false flag.
                if (!inWater || !player.IsAlive || dead) SvEndDive(false);
                else {
                    float d = 0f;
                    // Space rises and the dive key sinks. Holding both gives 0.
                    if (!InputLocked && !chatOpen && InputUtil.KeyHeld(AVKey.Space)) d += 1f;
                    if (SvDiveKeyHeld) d -= 1f;
                    player.diveInput = d;
                    // While submerged, the surface height is disabled so the controller doesn't
                    // float the player up.
                    player.swimSurface = float.NegativeInfinity;
                    bool solidRoof = player.cc != null && player.cc.isGrounded && pp.y + 1.45f > SvSeaY;
                    // The dive ends on rising near the surface after a 0.5 s grace period from
                    // entering, or when the player stands on ground with the head above sea level.
                    if ((d > 0 && pp.y > SvSeaY - 1.35f && Time.time - svDiveEnterT > 0.5f) || solidRoof) {
                        SvEndDive(true);                              // voltou pra superfície ou colou num teto
                    } else if (d <= 0 && pp.y > SvSeaY - 1.2f) {
                        // mantém o jogador logo abaixo da superfície
                        player.cc.enabled = false;
                        player.transform.position = new Vector3(pp.x, SvSeaY - 1.2f, pp.z);
                        player.cc.enabled = true;
                        // Upward speed is removed so that the player doesn't bob above the clamp
                        // on the next frame.
                        if (player.vy > 0) player.vy = 0;
                    }
                }
            }
            if (!svDiving) {
                // fora do mergulho nada na superfície
                player.swimSurface = inWater ? SvSeaY : float.NegativeInfinity;
                // A dive starts only from surface swimming with the dive key held over more than
                // 2.4 of water depth.
                if (inWater && player.swimming && SvDiveKeyHeld && SvWaterDepth(pp) > 2.4f) SvStartDive();
            }
            // espirro ao entrar na água
            if (player.swimming && !svWasSwim) {
                Fx.Burst(pp + Vector3.up * 0.6f, VoxelFactory.Hex("bfeaff"), PEmber, 5f, 0.12f, 0.6f, 6f);
                Sfx.Play(Snd.Splash, 0.6f, NormDmg, 0.06f);
            }
            svWasSwim = player.swimming;
        }

        float SvWaterDepth(Vector3 pp) {                  // profundidade até o primeiro bloco sólido da coluna
            Vector3Int b = SvBlockOf(pp);
            // Scans the player's column downward from min(127, IceRaidLevel). Value 255 counts as
            // no data and gives depth 0.
            for (int y = Mathf.Min(127, IceRaidLevel); y >= 0; y--) {
                byte bb = SvGet(b.x, y, b.z);
                if (bb == 255) return 0;
                // Depth runs from sea level to the top face of the first solid block. Example:
                // svOrigin.y 0, solid at y 40 and SvSeaY 48 give 48 - 41 = 7.
                if (SvB.Solid(bb)) return SvSeaY - (svOrigin.y + y + 1f);
            }
            return 0;
        }
    }
}
