/*
 * Runs several in-run pieces of a partial MonoBehaviour: chest labels and the crystal currency
 * counter, hit-combo aura tiers, corrupted horde picks and stage music, power crystals that orbit
 * the player, and a group damage ranking. Hits on monsters feed ComboHit, which raises the aura
 * tier once the bar reaches AuraGoal. SetAuraTier then reapplies stats and sends the tier, and
 * OnAura stores or relays received tiers so UpdateMateAuras can draw teammates' auras. Power
 * crystal slots drive both the stat multipliers read through Crys and CrysLv and the orbiting
 * visuals kept in sync each frame by UpdateCrystalOrbit. Damage for the ranking is totalled per
 * player life by TrackDamage, which DrawDamageRank calls before drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ====== Baús ======
        void FinishChest()
        {
            // The opening effects play at the chest position before openingChest is cleared below,
            // and are skipped when no chest is recorded.
            if (openingChest != null)
            {
                Vector3 p = openingChest.pos;
                Fx.Pillar(p, ChestGold, 14f, UltHitRefill, 0.9f);
                Fx.Burst(p + Vector3.up * 1.2f, Color.white, 18, 9f, 0.12f, 0.8f, 2f, 1.2f);
            }
            // Time scale and the Play state are restored before the queued checks, so whatever
            // those calls open starts from normal speed.
            chestPick = false;
            openingChest = null;
            Time.timeScale = 1f;
            st = St.Play;
            // A pending chest reward takes priority; banked level-ups open only when
            // TryPendingChestReward reports nothing was handled.
            if (TryPendingChestReward()) return;
            if (pendingLevels > 0) OpenLevelUp();
        }

        /// <summary>
        /// Draws a cost plaque over each unopened chest within 120 units, then a centred prompt for
        /// the nearest chest while playing. Cost and affordability are read once, since
        /// NextChestCost is the same for every chest.
        /// </summary>
        void DrawChestLabels(Vector3 pp)
        {
            if (cam == null) return;
            int cost = run.NextChestCost;
            bool can = run.crystals >= cost;
            for (int i = 0; i < run.chests.Count; i++)
            {
                SurvivorsChest ch = run.chests[i];
                if (ch.opened) continue;
                float d = Combat.Flat(ch.pos - pp).magnitude;
                if (d > 120f) continue;
                Vector3 sc = cam.WorldToScreenPoint(ch.pos + Vector3.up * 2.3f);
                // A z of zero or below means the point is behind the camera, where the screen
                // coordinates would be mirrored.
                if (sc.z <= 0f) continue;
                // Converts screen pixels (origin bottom-left) to GUI units (origin top-left) by
                // flipping y against Screen.height and dividing by Gui.Scale. Labels up to 60
                // units past either side, or 40 above or below, still draw so they slide off the
                // edge.
                float lx = sc.x / Gui.Scale, ly = (Screen.height - sc.y) / Gui.Scale;
                if (lx < -60f || lx > Gui.W + 60f || ly < -40f || ly > Gui.H + 40f) continue;
                // Fades with distance: full opacity up to 40 units, then linear, e.g. d=100 gives
                // 0.4 and d=120 gives 0.2.
                float a = Mathf.Clamp01(1.4f - d / 100f);
                Rect r = new Rect(lx - 52f, ly - 16f, 104f, 30f);
                Gui.RoundRect(r, new Color(0.05f, 0.04f, 0.08f, 0.78f * a), 12f);
                Gui.RoundFrame(r, new Color(ChestGold.r, ChestGold.g, ChestGold.b, 0.85f * a), 1.5f, 12f);
                // The gem and number turn reddish when the crystals don't cover the cost.
                DrawGem(new Rect(r.x + 12f, r.y + 7f, 16f, 16f), can ? CrystalCol : new Color(UltPerHit, UltPerHit, 0.65f), a);
                Gui.Text(new Rect(r.x + 32f, r.y, r.width - 38f, r.height), cost.ToString(), 17,
                    can ? new Color(1f, 1f, 1f, a) : new Color(1f, 0.5f, 0.45f, a), TextAnchor.MiddleCenter, FontStyle.Bold);
                // Distance text appears only beyond 12 units, rounded to whole meters.
                if (d > 12f) Gui.Text(new Rect(lx - 60f, ly + 14f, 120f, 20f), Mathf.RoundToInt(d) + "m", 13,
                    new Color(1f, 1f, 1f, UltPerHit * a), TextAnchor.MiddleCenter, FontStyle.Bold);
            }
            // When short, the prompt shows the gap, e.g. cost 30 with 18 crystals reads 12
            // missing.
            SurvivorsChest near = NearChest(pp);
            if (near != null && st == St.Play)
            {
                string msg = can ? "[F]  Abrir baú  •  " + cost + " cristais"
                                 : "Baú  •  faltam " + (cost - run.crystals) + " cristais";
                Gui.Text(new Rect(0f, Gui.H * 0.62f, Gui.W, 34f), msg, 26,
                    can ? ChestGold : new Color(1f, 0.55f, 0.45f), TextAnchor.MiddleCenter, FontStyle.Italic);
            }
        }

        // ====== Cristais (moeda) ======
        void DrawCrystalCounter(float W)
        {
            // The counter is anchored 190 units left of the right edge W.
            Rect cr = new Rect(W - 190f, 84f, 160f, 34f);
            Gui.RoundRect(cr, new Color(0.04f, 0.05f, 0.09f, 0.7f), 14f);
            Gui.RoundFrame(cr, new Color(CrystalCol.r, CrystalCol.g, CrystalCol.b, UltPerHit), 1.5f, 14f);
            // The flash factor cfl falls linearly from 1 at crystalFlashT to 0 at a rate of
            // ReviveRange per second. While it lasts it enlarges the gem by up to 4 units and
            // blends it toward white.
            float cfl = Mathf.Clamp01(1f - (Time.unscaledTime - crystalFlashT) * ReviveRange);
            DrawGem(new Rect(cr.x + 12f, cr.y + 7f, 20f + cfl * 4f, 20f + cfl * 4f),
                Color.Lerp(CrystalCol, Color.white, cfl * UltPerHit), 1f);
            Gui.Text(new Rect(cr.x + 40f, cr.y, cr.width - 50f, cr.height), run.crystals.ToString(), 22,
                Color.white, TextAnchor.MiddleRight, FontStyle.Italic);

            // The "+amount" popup rises 10 units per second and is cut at 1.2 seconds. Its alpha,
            // 1.4 - ft, stays at 1 for the first 0.4 s and ends at 0.2. It is hidden when
            // crystalFlash is zero or less.
            float ft = Time.unscaledTime - crystalFlashT;
            if (ft < 1.2f && crystalFlash > 0)
                Gui.Text(new Rect(cr.x - 90f, cr.y - ft * 10f, 84f, cr.height), "+" + crystalFlash, 18,
                    new Color(CrystalCol.r, CrystalCol.g, CrystalCol.b, Mathf.Clamp01(1.4f - ft)),
                    TextAnchor.MiddleRight, FontStyle.Italic);
            // Shows the next chest cost under the counter, right-aligned with it.
            Gui.Text(new Rect(cr.x - 140f, cr.yMax + 2f, cr.width + 140f, 20f), "próximo baú: " + run.NextChestCost, 13,
                new Color(1f, 0.9f, UltPerHit, 0.75f), TextAnchor.UpperRight, FontStyle.Bold);
        }

        // Cristal: gema (forma de losango via rotação) com brilho interno.
        static void DrawGem(Rect r, Color c, float a = 1f)
        {
            // GUI.matrix is saved because RotateAroundPivot changes it, and it is restored at the
            // end so later GUI draws aren't rotated.
            Matrix4x4 m = GUI.matrix;
            Vector2 piv = r.center;
            // The pivot is passed multiplied by Gui.Scale, while the rects below stay in unscaled
            // GUI units.
            GUIUtility.RotateAroundPivot(45f, piv * Gui.Scale);
            // The square side is 72% of the rect width so the rotated diamond, whose diagonal is
            // about 1.02 times the width, fits the rect. A 16-wide rect gives a side of 11.52.
            float s = r.width * 0.72f;
            Rect g = new Rect(piv.x - s / 2f, piv.y - s / 2f, s, s);
            // Draws a dark 1.5-unit outline, then the coloured body, then a white highlight inset
            // 18% from the square's corner at 34% size, all scaled by a.
            Gui.Rect(new Rect(g.x - 1.5f, g.y - 1.5f, g.width + 3f, g.height + 3f), new Color(0f, 0f, 0f, 0.45f * a));
            Gui.Rect(g, new Color(c.r, c.g, c.b, a));
            Gui.Rect(new Rect(g.x + s * 0.18f, g.y + s * 0.18f, s * 0.34f, s * 0.34f), new Color(1f, 1f, 1f, 0.7f * a));
            GUI.matrix = m;
        }

        // =================================================================================
        //  Auréola (barra de combo por acertos) + Cristais de Poder
        // =================================================================================
        static int AuraGoal(int tier)
        {
            // Past the table, each extra tier costs 150 more hits than the last entry. With 6
            // goals, tier 6 needs last+150 and tier 7 needs last+300.
            if (tier >= AuraGoals.Length) return AuraGoals[AuraGoals.Length - 1] + 150 * (tier - AuraGoals.Length + 1);
            return AuraGoals[tier];
        }
        /// <summary>
        /// Damage and move bonuses grow linearly per tier but stop growing at tier 10, while the
        /// tier itself keeps climbing.
        /// </summary>
        float AuraDmgMult { get { return 1f + AuraDmgPerTier * Mathf.Min(auraTier, 10); } }
        float AuraMoveMult { get { return 1f + AuraMovePerTier * Mathf.Min(auraTier, 10); } }
        static string AuraName(int t)
        {
            // Tier 0 has no name, and tiers past the name table share the final title.
            if (t <= 0) return "";
            if (t >= AuraNames.Length) return "Auréola Celestial";
            return AuraNames[t];
        }
        static Color AuraColor(int t)
        {
            // Tiers 1 to 6 have their own colours, higher tiers use a pale gold, and tier 0 or
            // below uses white.
            switch (t)
            {
                case 1: return new Color(0.95f, 0.97f, 1.00f);
                case 2: return new Color(0.45f, 0.90f, 1.00f);
                case 3: return new Color(1.00f, UltPerHit, 0.25f);
                case 4: return new Color(1.00f, 0.85f, 0.35f);
                case 5: return new Color(0.75f, 0.50f, 1.00f);
                case 6: return new Color(0.70f, 1.00f, 0.90f);
                default: return t > 0 ? new Color(1f, 0.95f, 0.7f) : Color.white;
            }
        }

        /// <summary>
        /// Clears combo state for a new run. The timers are set to -99 so any effect timed from
        /// them reads as long expired.
        /// </summary>
        void ResetCombo()
        {
            combo = 0; comboBar = 0; auraTier = 0; comboBest = 0; comboIdle = 0f;
            comboPopT = -99f; auraUpT = -99f;
        }

        void OnHitDealt(Fighter atk, Fighter victim, float dmg)
        {
            // Counts only hits by the local player on a monster victim while the run is running.
            if (!running || player == null || atk != player || victim == null || !victim.isMonster || victim == player) return;
            // Combo/auréola only inside the run.
            if (st != St.Play && st != St.LevelUp &&
                st != St.Chest && st != St.EndChoice) return;
            // Each qualifying hit advances the combo and charges the ultimate; the item hook runs
            // only in Bagunca mode.
            ComboHit();
            UltOnHit();   // ultimate carrega batendo

            if (Bagunca) BagItemOnHit(victim);
        }

        void ComboHit()
        {
            // combo and comboBar both count hits, but comboBar restarts on every tier-up, while
            // combo keeps the streak that feeds comboBest.
            combo++; comboBar++; comboIdle = 0f; comboPopT = Time.unscaledTime;
            if (combo > comboBest) comboBest = combo;
            // Reaching the goal restarts the bar and raises the tier with effects. If AuraGoal(0)
            // is 20, the 20th hit reaches tier 1, and the next tier needs AuraGoal(1) fresh hits.
            if (comboBar >= AuraGoal(auraTier))
            {
                comboBar = 0;
                SetAuraTier(auraTier + 1, true);
            }
        }

        void UpdateCombo(float dt)
        {
            // Idle time builds up only during unpaused Play, so the level-up and chest screens
            // don't break the combo.
            if (combo > 0 && st == St.Play && !paused)
            {
                comboIdle += dt;
                // After 4 seconds without a hit the streak ends and the aura drops exactly one
                // tier, shown only by a floating text.
                if (comboIdle >= 4f)
                {
                    combo = 0; comboBar = 0; comboIdle = 0f;
                    if (auraTier > 0)
                    {
                        SetAuraTier(auraTier - 1, false);
                        if (player != null)
                            Fx.Text("COMBO QUEBRADO", player.transform.position + Vector3.up * 2.7f,
                                new Color(1f, UltPerHit, 0.5f), 1f, 1f);
                    }
                }
            }
            // The local aura gets a null fighter while the player is dead, a ghost or downed, but
            // Update is still called each frame with the current tier.
            bool visL = player != null && player.IsAlive && st != St.Ghost && !downed;
            // Created lazily; ClearAuras disposes it and sets it back to null.
            if (myAura == null) myAura = new AuraFx();
            myAura.Update(this, visL ? player : null, auraTier, dt, false);
            UpdateMateAuras(dt);
        }

        void SetAuraTier(int t, bool up)
        {
            // The tier is floored at 0. Stats are reapplied before sending, so AuraDmgMult and
            // AuraMoveMult take effect at once, and both raises and drops are sent to the network.
            auraTier = Mathf.Max(0, t);
            ApplyStats();
            NetSendAura();
            if (!up || player == null) return;   // perder tier cala silenciosamente
            // auraUpT records the raise time for whatever animates tier-ups.
            auraUpT = Time.unscaledTime;
            Vector3 p = player.transform.position;
            Color c = AuraColor(auraTier);
            Fx.Burst(p + Vector3.up * PulseDelay, c, 24, 8f, 0.12f, 0.7f, -1f, UltPerHit);
            Fx.Ring(p, 0.5f, c, TalentLevelCap, 9f, 0.15f, 0.3f, 0.5f);
            Fx.Pillar(p, c, 8f, PulseDelay, 0.5f);
        }

        void UpdateMateAuras(float dt)
        {
            if (!NetOn || mateAuraTier.Count == 0) return;
            foreach (var m in mates.Values)
            {
                // A mate with no known tier, or tier 0, keeps any existing effect updated with a
                // null fighter and tier 0. No new effect is created for them.
                if (!mateAuraTier.TryGetValue(m.id, out int t) || t <= 0)
                {
                    if (mateAuras.TryGetValue(m.id, out AuraFx v)) v.Update(this, null, 0, dt, true);
                    continue;
                }
                // An effect is created per mate id on its first positive tier and kept in
                // mateAuras until ClearAuras.
                if (!mateAuras.TryGetValue(m.id, out AuraFx af))
                {
                    af = new AuraFx(); mateAuras[m.id] = af;
                }
                // Hidden while the mate's fighter is missing or dead, the mate isn't alive, or the
                // mate has an entry in downs.
                bool visM = m.f != null && m.f.IsAlive && m.alive && !downs.ContainsKey(m.id);
                af.Update(this, visM ? m.f : null, t, dt, true);
            }
        }

        void ClearAuras()
        {
            // Disposes every aura effect and forgets teammate tiers; UpdateCombo recreates the
            // local effect on its next call.
            if (myAura != null) myAura.Dispose();
            myAura = null;
            foreach (var v in mateAuras.Values) v.Dispose();
            mateAuras.Clear(); mateAuraTier.Clear();
        }

        // ---- rede: tier da auréola a cada mudança
        void NetSendAura()
        {
            if (!NetOn || !netHandlers) return;
            // The payload is the local net id followed by one tier byte, clamped to 255.
            ulong me = myNetId; byte t = (byte)Mathf.Clamp(auraTier, 0, 255);
            byte[] data = RoomService.Build(w => { w.Write(me); w.Write(t); });
            // The host sends to everyone with ulong.MaxValue as the last argument; clients send
            // only to the host, which relays in OnAura.
            if (NetHost) NetSendAll(MAura, data, NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            else NetToHost(MAura, data, NetworkDelivery.ReliableFragmentedSequenced);
        }
        void OnAura(ulong sender, BinaryReader r)
        {
            // Reads the id and the tier byte in the order NetSendAura writes them.
            ulong id = r.ReadUInt64(); int t = r.ReadByte();
            // On the host, the id in the message is replaced by the real sender, and only joined
            // mates are accepted. The host then relays to everyone except that sender.
            if (NetHost)
            {
                if (!mates.TryGetValue(sender, out SMate s) || !s.joined) return;
                id = sender;
                var w0 = id; byte tb = (byte)t;
                NetSendAll(MAura, RoomService.Build(w => { w.Write(w0); w.Write(tb); }), NetworkDelivery.ReliableFragmentedSequenced, sender);
            }
            // Echoes of the local tier are ignored, and stored tiers are clamped to the range 0 to
            // TChunk.
            if (id == myNetId) return;
            mateAuraTier[id] = Mathf.Clamp(t, 0, TChunk);
        }

        Music StageMusic
        {
            get
            {
                // stageLevel is clamped to 0..2. Phase 0 or below, phase 1 and phase 3 have their
                // own tracks, and any other phase, such as 2, uses the final set.
                int s = Mathf.Clamp(stageLevel, 0, 2);
                if (Bagunca) return BagStageMusic(s);
                if (phase <= 0)
                {
                    if (s == 1) return Music.Swamp;
                    if (s == 0) return Music.Forest;
                    return Music.Dungeon;
                }
                if (phase == 1)
                {
                    if (s == 1) return Music.Ice;
                    if (s == 0) return Music.Desert;
                    return Music.Ruins;
                }
                if (phase == 3)
                {
                    if (s == 1) return Music.Ice;
                    if (s == 0) return Music.Alps;
                    return Music.Dungeon;
                }
                if (s == 1) return Music.Ruins;
                if (s == 0) return Music.Dungeon;
                return Music.Arena;
            }
        }
        static Music CorruptMusic { get { return Music.Colossus; } }

        static bool CorruptModel(MModel m)
        {
            // Nine models count as corrupted when the corrupt pool is built.
            return m == MModel.Corrupted || m == MModel.Undead || m == MModel.Imp
                || m == MModel.Wraith || m == MModel.Ghoul || m == MModel.Rotter
                || m == MModel.Abomination || m == MModel.CryptBones || m == MModel.Skeleton;
        }

        void BuildCorruptPool()
        {
            // Rebuilds from MonsterDefs.All, keeping usable corrupt-model defs with range below
            // 10. The Contains check stops a def that appears twice from being added twice.
            corruptPool.Clear();
            foreach (var d in MonsterDefs.All)
            {
                if (!Usable(d) || !CorruptModel(d.model) || d.range >= 10f) continue;
                if (!corruptPool.Contains(d)) corruptPool.Add(d);
            }
        }

        // Durante a Reencarnação a maioria dos mobs da horda já é corrompido.
        MonsterDef PickHordeMob()
        {
            // In Overtime, about 65% of horde picks draw uniformly from the corrupt pool. Outside
            // Overtime, or with an empty pool, the pick falls back to PickMob.
            if (Overtime && corruptPool.Count > 0 && rng.NextDouble() <= 0.65)
                return corruptPool[rng.Next(corruptPool.Count)];
            return PickMob();
        }

        static void MakeCorruptLook(Fighter f)
        {
            // Bosses and fighters without a model are left unchanged, and Bagunca mode uses its
            // own look instead of CorruptBody.
            if (f == null || f.model == null || f.isBoss) return;
            if (Bagunca) { BagCorruptLook(f); return; }
            CorruptBody.Apply(f, 0f);
        }

        // ====== Cristais de Poder (orbitam você e dão bônus) ======
        static string[] CrystalNames
        {
            // The name table follows the current mode.
            get { return Bagunca ? BagCrystalNames : ClassicCrystalNames; }
        }
        int CrystalMax { get { return ForgeCap(2); } }
        /// <summary>
        /// Crys returns the power of the first slot of a kind, and CrysLv returns its level. Both
        /// give 0 when no slot has that kind, so every multiplier below falls back to its base.
        /// </summary>
        float Crys(CKind k) { for (int i = 0; i < crystalSlots.Count; i++) if (crystalSlots[i].kind == k) return crystalSlots[i].pw; return 0f; }
        int CrysLv(CKind k) { for (int i = 0; i < crystalSlots.Count; i++) if (crystalSlots[i].kind == k) return crystalSlots[i].lv; return 0; }
        int ProjBonus
        {
            get
            {
                // +1 projétil em cada marco do cristal de projéteis.
                int lv = CrysLv(CKind.Projeteis);
                // Each threshold passed adds one projectile; level 7 passes 1, 3 and 5 for +3.
                return (lv >= 1 ? 1 : 0) + (lv >= 3 ? 1 : 0) + (lv >= 5 ? 1 : 0) + (lv >= 10 ? 1 : 0) + (lv >= 25 ? 1 : 0) + (lv >= TChunk ? 1 : 0);
            }
        }
        float AutoDmgMult { get { return 1f + 0.04f * Crys(CKind.Projeteis); } }           // Ataques automáticos
        /// <summary>
        /// Capped at 90%: power 0 gives 40%, power 5 gives 70%, and power 9 or more hits the cap.
        /// </summary>
        float ProjChance { get { return Mathf.Min(0.9f, 0.4f + 0.06f * Crys(CKind.Sorte)); } }
        float LuckyChance { get { return 0.05f * Crys(CKind.Sorte); } }                       // cartas melhores
        float MagnetRadiusMult { get { return 1f + 0.15f * Crys(CKind.Magnetismo); } }        // Magnetismo
        float MagnetPullMult { get { return 1f + 0.20f * Crys(CKind.Magnetismo); } }
        static string CrystalLevelDesc(CKind k, int lv)
        {
            switch (k)
            {
                case CKind.Projeteis:
                    // Milestone levels show the projectile text; every other level shows the
                    // damage text.
                    if (lv == 1 || lv == 3 || lv == 5 || lv == 10 || lv == 25 || lv == 50) return "+1 projétil nas armas automáticas";
                    return "+4% dano das armas automáticas";
                case CKind.Experiencia: return "+10% experiência";
                case CKind.Dano: return "+8% dano";
                case CKind.Critico: return "+4% crítico  •  +10% dano crítico";
                case CKind.Sorte: return "+6% chance de +1 projétil  •  cartas melhores";
                case CKind.VelAtaque: return "+7% vel. ataque";
                case CKind.Magnetismo: return "+15% raio de coleta  •  +20% força do ímã";
                // Any kind not listed above falls through to the life-steal text.
                default: return "+1,5% roubo de vida";
            }
        }
        static Texture2D CrystalIcon(int k)
        {
            // Out-of-range kinds are clamped to the icon table. Icons are generated on first
            // request and cached in crystalIcons.
            k = Mathf.Clamp(k, 0, crystalIcons.Length - 1);
            // In Bagunca mode a sticker icon is returned when one exists; otherwise the crystal
            // icon is used.
            if (Bagunca) { Texture2D bg0 = BagStickerIcon(k); if (bg0 != null) return bg0; }
            Texture2D t = crystalIcons[k];
            if (t == null) crystalIcons[k] = t = HudIcons.Crystal(CrystalColors[k]);
            return t;
        }

        // ---- visual: losango de cubos empilhados, crescendo com o level ----
        CrystalVis BuildCrystalVis()
        {
            // Stacks five cubes in a body turned 45° around Y: a wide centre, a mid tier above and
            // below, and narrow tips. All start white and take their colour from RecolorCrystal.
            var v = new CrystalVis();
            v.t = VoxelFactory.Pivot(root, Vector3.zero, "CristalDePoder");
            Transform body = VoxelFactory.Pivot(v.t, Vector3.zero, "Corpo");
            body.localRotation = Quaternion.Euler(0f, 45f, 0f);
            Color baze = Color.white;
            MeshRenderer[] ms = new MeshRenderer[5];
            ms[0] = VoxelFactory.Cube(body, Vector3.zero, new Vector3(0.17f, 0.10f, 0.17f), baze).GetComponent<MeshRenderer>();
            ms[1] = VoxelFactory.Cube(body, new Vector3(0f, 0.09f, 0f), new Vector3(0.12f, 0.09f, 0.12f), baze).GetComponent<MeshRenderer>();
            ms[2] = VoxelFactory.Cube(body, new Vector3(0f, 0.17f, 0f), new Vector3(0.06f, 0.08f, 0.06f), baze).GetComponent<MeshRenderer>();
            ms[3] = VoxelFactory.Cube(body, new Vector3(0f, -0.09f, 0f), new Vector3(0.12f, 0.09f, 0.12f), baze).GetComponent<MeshRenderer>();
            ms[4] = VoxelFactory.Cube(body, new Vector3(0f, -0.17f, 0f), new Vector3(0.06f, 0.08f, 0.06f), baze).GetComponent<MeshRenderer>();
            v.outer = ms;
            return v;
        }
        void RecolorCrystal(CrystalVis v, int kind)
        {
            // Records the kind and mode so UpdateCrystalOrbit can tell when a recolour is needed.
            v.kind = kind; v.bag = Bagunca;
            if (v.sticker != null) { Destroy(v.sticker.gameObject); v.sticker = null; } // troca de modo → recria
            // In Bagunca mode the cubes are hidden and a sticker is shown instead; the cube
            // materials are still assigned below.
            foreach (var m in v.outer) if (m != null) m.enabled = !Bagunca;
            if (Bagunca)
            {
                v.sticker = VoxelFactory.Pivot(v.t, Vector3.zero, "Figurinha");
                BuildSticker(v.sticker, Mathf.Clamp(kind, 0, CrystalColors.Length - 1), CrystalColors[Mathf.Clamp(kind, 0, CrystalColors.Length - 1)], 0.62f);
            }
            Color c = CrystalColors[Mathf.Clamp(kind, 0, CrystalColors.Length - 1)];
            // The centre uses the base colour, the upper tier is lightened 45% with its tip
            // lighter still, and the lower tier and tip are darkened 20%.
            Color ml = Color.Lerp(c, Color.white, 0.45f), md = Color.Lerp(c, Color.black, 0.2f);
            v.outer[0].sharedMaterial = VoxelFactory.Unlit(c);
            v.outer[1].sharedMaterial = VoxelFactory.Unlit(ml);
            v.outer[2].sharedMaterial = VoxelFactory.Unlit(Color.Lerp(ml, Color.white, 0.4f));
            v.outer[3].sharedMaterial = VoxelFactory.Unlit(md);
            v.outer[4].sharedMaterial = VoxelFactory.Unlit(md);
        }

        // Cristais flutuam ao redor do player (todos, em espaços iguais).
        void UpdateCrystalOrbit(float dt)
        {
            if (root == null) return;
            // want is the slot count while the player is visible, else 0. Visuals are only ever
            // added here, so extra ones are deactivated rather than removed.
            int want = (player != null && player.IsAlive && st != St.Ghost && !downed) ? crystalSlots.Count : 0;
            while (crystalVis.Count < want) crystalVis.Add(BuildCrystalVis());
            if (crystalVis.Count == 0) return;

            float t = Time.time;
            Vector3 pc = player != null ? player.transform.position : Vector3.zero;
            // A shared spark timer limits motes to one round every 0.35 s across all crystals.
            // Sparks are off when particles are disabled or PerfTier.Level is 2 or higher.
            crystalSparkT -= dt;
            bool spark = crystalSparkT <= 0f && GfxPrefs.Particles > 0 && PerfTier.Level < 2;
            if (spark) crystalSparkT = 0.35f;

            for (int i = 0; i < crystalVis.Count; i++)
            {
                CrystalVis v = crystalVis[i];
                // Rebuilds a visual whose transform was destroyed elsewhere.
                if (v.t == null) { crystalVis[i] = v = BuildCrystalVis(); }
                bool on = i < want;
                if (v.t.gameObject.activeSelf != on) v.t.gameObject.SetActive(on);
                if (!on) continue;
                CrystalSlot cs = crystalSlots[i];
                // Recolours only when the kind or mode changes, so materials aren't reassigned
                // every frame.
                if (v.kind != (int)cs.kind || v.bag != Bagunca) RecolorCrystal(v, (int)cs.kind);
                // Angles are evenly spaced: 4 crystals sit 90° apart, all turning at 0.7 rad/s.
                // The division is safe because this runs only when i < want.
                float ang = -t * 0.7f + i * Mathf.PI * 2f / want;          // gira juntos, espaços iguais
                float rad = 0.95f;
                // Orbits at radius 0.95, bobbing ±0.07 around height 0.85, with a per-index phase
                // so the crystals don't bob in step.
                v.t.position = pc + new Vector3(Mathf.Cos(ang) * rad, 0.85f + Mathf.Sin(t * 2f + i * 1.3f) * 0.07f, Mathf.Sin(ang) * rad);
                v.t.localRotation = Quaternion.Euler(0f, t * 80f + i * 40f, 0f);
                // Scale grows 0.08 per level up to level 10: level 0 is 0.85, and level 10 or
                // above is 1.65.
                v.t.localScale = Vector3.one * (0.85f + 0.08f * Mathf.Min(cs.lv, 10)); // cresce com o level (até ~Lv 10)
                if (spark)
                {
                    Color hot = Color.Lerp(CrystalColors[(int)cs.kind], Color.white, UltPerHit);
                    Color cold = CrystalColors[(int)cs.kind]; cold.a = 0f;
                    Fx.Mote(v.t.position + UnityEngine.Random.insideUnitSphere * 0.1f, Vector3.up * 0.4f, hot, cold, 0.07f, 0.5f);
                }
            }
        }

        void ClearCrystalOrbit()
        {
            // Destroys each visual's GameObject and empties the list, so the next orbit update
            // rebuilds them.
            foreach (var v in crystalVis) if (v.t != null) Destroy(v.t.gameObject);
            crystalVis.Clear();
        }

        // ---- ranking de dano ----
        void ResetDamageRank()
        {
            // Clears the local and teammate totals. Setting lastDealer to null makes TrackDamage
            // take a fresh baseline on its next call.
            runDmg = 0f; lastDealt = 0f; lastDealer = null;
            foreach (var m in mates.Values) m.dmg = 0f;
        }
        // dano da vida atual do player, robusto a respawn.
        void TrackDamage()
        {
            if (player == null) return;
            // When the player fighter changes, for example after a respawn, the new fighter's
            // current damageDealt becomes the baseline, so its earlier total isn't counted.
            if (player != lastDealer) { lastDealer = player; lastDealt = player.damageDealt; }
            float d = player.damageDealt - lastDealt;
            // Only positive deltas below 1e9 are added, so a counter that goes backwards or jumps
            // absurdly is ignored. A reading of 1200 followed by 1350 adds 150.
            if (d > 0f && d < 1e9f) runDmg += d;
            lastDealt = player.damageDealt;
        }
        void DrawDamageRank(Rect at, bool big)
        {
            if (!NetOn || player == null) return;
            // The local total is brought up to date before the rows are built.
            TrackDamage();
            dmgRows.Clear();
            if (string.IsNullOrEmpty(myRankName)) myRankName = BravanixMode.LoadName();
            // The local row is tagged with a leading \x01 character so it can be recognised after
            // sorting and stripped before display.
            dmgRows.Add(new KeyValuePair<string, float>("\x01" + (myRankName ?? "Você"), runDmg));
            foreach (var m in mates.Values) if (m.joined) dmgRows.Add(new KeyValuePair<string, float>(m.name ?? "?", m.dmg));
            // The ranking draws only when at least one joined mate is listed.
            if (dmgRows.Count < 2) return;
            dmgRows.Sort((a, b) => b.Value.CompareTo(a.Value));
            // Bars are scaled against the top value, floored at 1 to avoid dividing by zero; tot
            // feeds the percentages.
            float mx = Mathf.Max(1f, dmgRows[0].Value), tot = 0f;
            foreach (var e in dmgRows) tot += e.Value;
            float row = big ? 34f : 24f;
            float head = big ? 40f : PulseMax;
            Rect r = new Rect(at.x, at.y, at.width, head + dmgRows.Count * row + 10f);
            Plaque(r, DmgGold, 12f, false);       // brilho dourado fixo
            bool savedLoc = Loc.Suspend;
            Icon(new Rect(r.x + 12f, r.y + (big ? 11 : 6), big ? 20 : 15, big ? 20 : 15), "flame", DmgGold);
            Gui.Text(new Rect(r.x + (big ? 40 : 32), r.y + 2f, r.width - 50f, head - 2f),
                big ? "RANKING DE DANO" : "DANO DO GRUPO", big ? 17 : 12, DmgGold, TextAnchor.MiddleLeft, FontStyle.Bold);
            for (int k = 0; k < dmgRows.Count; k++)
            {
                var e = dmgRows[k];
                bool me = e.Key.Length > 0 && e.Key[0] == '\x01';
                string nm = me ? e.Key.Substring(1) : e.Key;
                Rect row2 = new Rect(r.x + 10f, r.y + head + k * row, r.width - 20f, row - 4f);
                // The top three rows get gold, silver and bronze, and the rest a neutral grey.
                Color col = k == 0 ? DmgGold : (k == 1 ? DmgSilver : (k == 2 ? DmgBronze : new Color(0.75f, 0.78f, 0.85f)));
                float frac = Mathf.Clamp01(e.Value / mx);
                Gui.RoundRect(row2, new Color(1f, 1f, 1f, me ? 0.10f : 0.05f), 6f);
                if (frac > 0.01f) Gui.RoundRect(new Rect(row2.x, row2.y, Mathf.Max(8f, row2.width * frac), row2.height), new Color(col.r, col.g, col.b, me ? 0.32f : 0.20f), 6f);
                Gui.Text(new Rect(row2.x + 6f, row2.y, PulseMax, row2.height), (k + 1).ToString(), big ? 17 : 13, col, TextAnchor.MiddleLeft, FontStyle.Italic);
                // Loc.Suspend is switched on only around the name text. It is restored to its
                // saved value after each row and again at the end.
                Loc.Suspend = true;
                Gui.TextFit(new Rect(row2.x + (big ? 32 : 26), row2.y, row2.width * 0.55f, row2.height), nm, big ? 17 : 13, me ? Color.white : new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleLeft, FontStyle.Bold);
                Loc.Suspend = savedLoc;
                string val = DmgShort(e.Value);
                // The share of the group total appears only in the big layout; 3000 of 12000 shows
                // 25%.
                if (big && tot > 0f) val += "  (" + Mathf.RoundToInt(e.Value / tot * 100f) + "%)";
                Gui.Text(new Rect(row2.xMax - 150f, row2.y, 144f, row2.height), val, big ? 16 : 13, Color.white, TextAnchor.MiddleRight, FontStyle.Italic);
            }
            Loc.Suspend = savedLoc;
        }
        static string DmgShort(float v)
        {
            // 1,500,000 becomes "1.5 mi", 25,000 becomes "25.0 mil", and values under 10,000 are
            // rounded with group separators. Separators follow the current culture.
            if (v >= 1000000f) return (v / 1000000f).ToString("0.0") + " mi";
            if (v >= 10000f) return (v / 1000f).ToString("0.0") + " mil";
            return Mathf.RoundToInt(v).ToString("N0");
        }
    }
}
