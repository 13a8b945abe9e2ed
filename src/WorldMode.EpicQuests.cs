/*
 * Builds a decorative raid crown scene, runs the legendary and epic quest chains, feeds their
 * guide, tracker and journal entries, shows the Primordial weapon picker, and tracks per-realm map
 * exploration. CheckEpicQuests grants or completes quests by advancing the Save state fields
 * (legendQuest, epicQuest, colossusQuest, legendWeapons), and each grant or reward ends with
 * WorldSave.Save. LegendAnchor and EpicAnchor turn that state into a goal text and a world
 * position, which EpicGuideTargets and EpicQuestEntries then consume. GiveLegendReward leads into
 * OpenLegendPick, and DrawLegendPick then works on the shared legendSel list until the picks are
 * paid out. UpdateExplore calls EnsureExplore to load the realm's bitmap from Save.exploreMap,
 * sets bits around the player, and FlushExplore writes the bitmap back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Places voxel props under root around p: a spinning crown topY above p, five orbiting
        /// crystals and a stepped sky beam. Spinner components on the pivots provide all the
        /// animation.
        /// </summary>
        void BuildRaidCrown(Vector3 p, Color c, float topY)
        {
            // c2 is halfway between c and white, and serves as the accent tint on the runes, orb,
            // hoops and crystals.
            var c2 = Color.Lerp(c, Color.white, 0.5f);
            var core = VoxelFactory.Pivot(root, new Vector3(p.x, p.y + topY, p.z - 1.5f), "RaidCrown");
            var ring = VoxelFactory.Pivot(core, Vector3.zero, "RuneRing");
            // The whole ring turns at 12 degrees per second on Y while each rune inside it also
            // spins and bobs, so the two motions combine.
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 12, 0);
            // Sixteen runes sit evenly on a 5.2-unit circle, and odd indices are raised 0.6 so the
            // heights alternate.
            for (int i = 0; i < 16; i++)
            {
                // The angle step is 2π/16, so i = 4 gives π/2 and places that rune at (0, 0 or
                // 0.6, 5.2).
                float a = i / 16f * Mathf.PI * 2;
                var m = VoxelFactory.Pivot(ring, new Vector3(Mathf.Cos(a) * 5.2f, i % 2 * 0.6f, Mathf.Sin(a) * 5.2f), "Rune");
                VoxelFactory.Cube(m, Vector3.zero, new Vector3(0.8f, 1.4f, 0.55f), C("3a3646"), false, false, false, "v");
                // Two thin glyph plates sit at z ±0.29, just outside the body's 0.275 half-depth.
                // The front plate uses c and the back plate uses c2.
                VoxelFactory.Cube(m, new Vector3(0, 0.1f, -0.29f), new Vector3(0.34f, 0.85f, 0.04f), c, true, false, false, "v");
                VoxelFactory.Cube(m, new Vector3(0, 0.1f, 0.29f), new Vector3(0.34f, 0.85f, 0.04f), c2, true, false, false, "v");
                // Even runes spin at +30 and odd runes at -24. Bob speed grows by 0.05 per index
                // (i = 0 gives 0.9, i = 15 gives 1.65), which keeps the runes out of phase.
                var sp = m.gameObject.AddComponent<Spinner>(); sp.speed = new Vector3(0, i % 2 == 0 ? 30f : -24, 0); sp.bobAmount = 0.35f; sp.bobSpeed = 0.9f + i * 0.05f;
            }
            var orb = VoxelFactory.Pivot(core, new Vector3(0, 0.6f, 0), "Core");
            // The orb combines a cube turned 45° on X and Z, which reads as a diamond, with a tall
            // bar turned 45° on Y.
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(1.8f, 1.8f, 1.8f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(45, 0, 45);
            VoxelFactory.Cube(orb, Vector3.zero, new Vector3(0.8f, 3.2f, 0.8f), c2, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
            var osp = orb.gameObject.AddComponent<Spinner>(); osp.speed = new Vector3(0, 45, 0); osp.bobAmount = 0.4f; osp.bobSpeed = 1.2f;
            // Two hoops share the orb's centre and are tilted +25° and -25° on X.
            foreach (float tilt in new float[] { 25, -25 })
            {
                var hoop = VoxelFactory.Pivot(core, new Vector3(0, 0.6f, 0), "Hoop");
                hoop.localRotation = Quaternion.Euler(tilt, 0, 0);
                for (int i = 0; i < 24; i++)
                {
                    float a = i / 24f * Mathf.PI * 2;
                    // Each hoop has 24 beads on a 2.6 radius, and every third bead (i % 3 == 0)
                    // takes the accent colour, giving eight accent beads per hoop.
                    VoxelFactory.Cube(hoop, new Vector3(Mathf.Cos(a) * 2.6f, 0, Mathf.Sin(a) * 2.6f), new Vector3(0.24f, 0.24f, 0.24f), i % 3 == 0 ? c2 : c, true, false, false, "v");
                }
                // The positive-tilt hoop spins at 70 and the other at -55, so the two hoops never
                // line up for long.
                var hsp = hoop.gameObject.AddComponent<Spinner>(); hsp.speed = new Vector3(0, tilt > 0 ? 70 : -55, 0);
            }
            for (int i = 0; i < 5; i++)
            {
                float a = i / 5f * Mathf.PI * 2 + 0.3f;
                // The crystals are parented to root rather than core, so they sit on an 11-unit
                // circle around p with a 0.3 rad phase, and odd crystals are 2 units higher.
                var cr = VoxelFactory.Pivot(root, new Vector3(p.x + Mathf.Cos(a) * 11f, p.y + 5f + i % 2 * 2f, p.z - 2f + Mathf.Sin(a) * 11f), "FloatCrystal");
                VoxelFactory.Cube(cr, Vector3.zero, new Vector3(1f, 2.8f, 1f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                VoxelFactory.Cube(cr, new Vector3(0, 1.6f, 0), new Vector3(0.55f, 0.8f, 0.55f), c2, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                VoxelFactory.Cube(cr, new Vector3(0, -1.6f, 0), new Vector3(0.5f, 0.7f, 0.5f), c2, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);
                // Alternate crystals spin in opposite directions, and bob speed rises 0.12 per
                // index (0.7 up to 1.18).
                var csp = cr.gameObject.AddComponent<Spinner>(); csp.speed = new Vector3(0, i % 2 == 0 ? 28f : -28, 0); csp.bobAmount = 0.7f; csp.bobSpeed = 0.7f + i * 0.12f;
            }
            var beam = VoxelFactory.Pivot(root, new Vector3(p.x, p.y + topY + 2f, p.z - 1.5f), "SkyBeam");
            // acc tracks the top of the beam built so far. Segment heights are 16, 22, 28, 34 and
            // 40, for 140 in total, and the widths shrink upward.
            float acc = 0; var wid = new float[] { 1.1f, 0.85f, 0.6f, 0.4f, 0.25f };
            // Each segment is centred at acc + bh/2 so it sits on the previous one: the first
            // centre is at 8, the second at 16 + 11 = 27. The colour moves 0.12 toward white per
            // segment, reaching 0.48.
            for (int seg = 0; seg < 5; seg++) { float bh = 16f + seg * 6f; VoxelFactory.Cube(beam, new Vector3(0, acc + bh * 0.5f, 0), new Vector3(wid[seg], bh, wid[seg]), Color.Lerp(c, Color.white, seg * 0.12f), true, false, false, "v"); acc += bh; }
            MakeAmbientPs(root, "RaidSparks", new Vector3(p.x, p.y + 0.4f, p.z - 2f), 9, 6, 70, c, c2, new Vector2(0.15f, 0.4f), new Vector2(0.5f, 1.4f), 0.5f, true);
        }

        // Missões épicas concedidas automaticamente (nível alto + progresso)
        void CheckEpicQuests()
        {
            // Nothing is granted without a save and a player, or while loading.
            if (Save == null || player == null || loading) return;
            // epicNextCheck is only pushed forward after a grant or completion, giving a 5-second
            // unscaled pause. When nothing happens, every call checks again.
            if (Time.unscaledTime < epicNextCheck) return;
            // The legendary quest is checked first and returns early, so a single call does at
            // most one grant. An eligible epic grant waits for a later check.
            if (Save.legendQuest == 0 && Save.level >= LegendLevel) { GrantLegendQuest(); epicNextCheck = Time.unscaledTime + 5f; return; }
            if (Save.epicQuest == 0 && Save.level >= 50) { GrantEpicQuest(); epicNextCheck = Time.unscaledTime + 5f; return; }
            // epicQuest goes from 0 (none) to 1 (active) to 2 (done). Completion needs a rupture
            // level of at least 1 and the player outside corruption and dungeon, so the reward
            // arrives after leaving the rift.
            if (Save.epicQuest == 1 && Save.ruptureBest >= 1 && !inCorruption && !inDungeon) { CompleteEpicQuest(); epicNextCheck = Time.unscaledTime + 5f; }
        }
        void GrantEpicQuest()
        {
            // Setting state 1 takes the quest out of CheckEpicQuests' grant branch and into its
            // completion branch.
            Save.epicQuest = 1;
            Fx.Banner("NOVA MISSÃO ÉPICA", "O Chamado da Ruptura  •  vença uma Corrupção Dimensional no Altar da Corrupção", EpicPurple, 4.5f);
            Sfx.Play(Snd.Gong, 0.8f, 0.8f);
            AddChat("Sistema", "Missão Épica: O Chamado da Ruptura. Vá ao Altar da Corrupção (Himmelstor ou Aurivantus) e vença o Nível de Ruptura 1.", EpicPurple);
            if (player != null) Fx.Pillar(player.transform.position, EpicPurple, 10f, 1.4f, 1f);
            WorldSave.Save();
        }
        void CompleteEpicQuest()
        {
            // The quest is marked done before the rewards are handed out.
            Save.epicQuest = 2;
            // Without a player, the drop and effects use the world origin.
            var pp = player != null ? player.transform.position : Vector3.zero;
            // recompensa: arma Lendária da classe do jogador + 15.000 Ygras + 20 Fragmentos Corruptos + 3 Orbes Dimensionais
            var saved = ItemGen.AllowedWeapons;
            // The static AllowedWeapons is narrowed to the player's weapon id, clamped to 0..41,
            // for this one generation.
            ItemGen.AllowedWeapons = new[] { Mathf.Clamp(Save.weapon, 0, 41) };
            Item wep;
            // The item level is at least 50: level 47 gives 50, while level 63 stays 63. The
            // finally block restores the previous AllowedWeapons even if generation throws.
            try { wep = ItemGen.Equipment(rng, Mathf.Max(50, Save.level), Rarity.Legendary, ItemType.Weapon, false); }
            finally { ItemGen.AllowedWeapons = saved; }
            GiveItem(wep, pp);
            // The gold amount comes from AscWeaponGold rather than from the banner text.
            Save.gold += AscWeaponGold;
            Save.mats[28] += 20; Save.mats[29] += 3;
            Fx.Banner("MISSÃO ÉPICA CONCLUÍDA", "O Chamado da Ruptura  •  arma lendária, 15.000 Ygras, 20 Fragmentos Corruptos e 3 Orbes Dimensionais", EpicPurple, 5f);
            Fx.Flash(EpicPurple, 0.4f);
            Fx.Pillar(pp, EpicPurple, 22f, 2.4f, 1.4f);
            Sfx.Play(Snd.Victory, 1f, 0.95f);
            AddChat("Sistema", "Missão Épica concluída: O Chamado da Ruptura!", EpicPurple);
            WorldSave.Save();
        }

        /// <summary>
        /// There are two paths. A player who already finished the colossus chain gets the completed
        /// state at once; otherwise the quest starts at step 1.
        /// </summary>
        void GrantLegendQuest()
        {
            var pp = player != null ? player.transform.position : Vector3.zero;
            // colossusQuest ≥ 2 means the Five Corruptions were already cleared. Max keeps any
            // larger pending pick count: 3 stays 3, and 0 becomes 2.
            if (Save.colossusQuest >= 2)
            {
                // já fez a missão antiga: libera o título e pede as Armas Primordiais
                Save.legendQuest = 2; Save.legendWeapons = Mathf.Max(Save.legendWeapons, 2);
                Fx.Banner("MISSÃO LENDÁRIA CONCLUÍDA", "História Ancestral  •  título Guardião Celestial  •  escolha mais " + Save.legendWeapons + " armas Primordiais", LegendGold, 5f);
                AddChat("Sistema", "Você já tinha purificado as Cinco Corrupções Ancestrais: título Guardião Celestial liberado! Escolha mais " + Save.legendWeapons + " armas Primordiais (clique na missão ou fale com a Guardiã Lunara).", LegendGold);
                Sfx.Play(Snd.Victory);
                Fx.Pillar(pp, LegendGold, 22f, 2.4f, 1.4f);
                WorldSave.Save();
                return;
            }
            // State 1 makes LegendAnchor point to the guardian until colossusQuest advances.
            Save.legendQuest = 1;
            Fx.Banner("NOVA MISSÃO LENDÁRIA", "História Ancestral  •  visite o Reino Corrompido e fale com a Guardiã Lunara", LegendGold, 4.5f);
            Sfx.Play(Snd.Gong, 0.9f, 0.7f);
            AddChat("Sistema", "Missão Lendária: História Ancestral. Navegue até o Reino Corrompido e fale com a Guardiã Lunara, no salão do Castelo do Firmamento.", LegendGold);
            Fx.Pillar(pp, LegendGold, 12f, 1.6f, 1f);
            WorldSave.Save();
        }

        void GiveLegendReward()
        {
            // Four armour pieces are given, so four free bag slots are needed. When the bag is
            // short, nothing changes and the reward can be claimed again later.
            if (Save.BagCount + 4 > Save.bagSize)
            {
                Toast("Mochila cheia", "libere 4 espaços na mochila para receber a armadura", C("ff8a80"));
                return;
            }
            // The open dialog is closed so the pick window can take over.
            dialog = null;
            var pp = player != null ? player.transform.position : Vector3.zero;
            var order = new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back };
            // One piece is made per slot (head, chest, legs, back), built for the player's weapon
            // id.
            foreach (var t in order) GiveItem(ItemGen.ColossusPiece(rng, t, Save.weapon), pp);
            Save.gold += SwordArtGold;
            Save.mats[PEmber] += 15;
            // These assignments overwrite the fields, unlike GrantLegendQuest's Max: legendWeapons
            // always becomes exactly 3 here.
            Save.colossusQuest = 2;
            Save.legendQuest = 2;        // escolher as Armas Primordiais
            Save.legendWeapons = 3;      // 3 escolhas
            Fx.Banner("MISSÃO LENDÁRIA CONCLUÍDA", "História Ancestral  •  Conjunto Primordial  •  título Guardião Celestial", LegendGold, 5f);
            Fx.Flash(Color.white, 0.8f);
            Fx.Pillar(pp, C("8af0ff"), 30f, 3f, 1.6f);
            Fx.Pillar(pp, LegendGold, 18f, 1.6f, 1.2f);
            Sfx.Play(Snd.Victory);
            AddChat("Sistema", "Missão Lendária concluída: História Ancestral! Conjunto Primordial, 20.000 Ygras, 15 Celestium e o título Guardião Celestial. Agora escolha suas 3 armas Primordiais.", LegendGold);
            // The save comes before the picker opens, so the armour and gold persist even if the
            // window is closed.
            WorldSave.Save();
            OpenLegendPick();
        }

        // ===== Missões Lendária & Épica: alvo do mini-guia + rastreador + diário =====
        // Onde está o próximo passo da missão Lendária (história Ancestral).
        bool LegendAnchor(Vector3 pp, out Vector3 pos, out string goal)
        {
            // Both out values get a default so every return path leaves them set.
            pos = Vector3.zero; goal = "";
            // FKGuardian is a 2D point whose y maps to world z, and its height is filled in later.
            var w = WorldGen.FKGuardian; var gpos = new Vector3(w.x, 0, w.y);
            // During weapon picking there is no world target: only the goal text is returned,
            // together with false.
            if (Save.legendQuest == 2) { goal = "Escolha suas armas Primordiais  (" + Save.legendWeapons + ")"; return false; }
            else if (Save.colossusQuest == 0) { goal = "Vá ao Reino Corrompido e fale com a Guardiã Lunara"; pos = gpos; }
            else
            {
                int done = ColossiDone;
                if (done >= 5) { goal = "Volte à Guardiã Lunara"; pos = gpos; }
                else
                {
                    goal = "Elimine cada uma das Cinco Corrupções  " + done + "/5";
                    pos = FKCenter3;
                    // a mais próxima do jogador ainda não eliminada
                    float bd = float.MaxValue;
                    if (gen != null)
                        for (int i = 0; i < gen.colossi.Count; i++)
                        {
                            // A slot below 0 means the monster is not one of the five corruptions,
                            // so it is skipped.
                            int slot = MonsterDefs.Get(gen.colossi[i].def).colossus;
                            // Save.colossi is a bitmask with one bit per slot. For example, slot 3
                            // counts as killed when bit value 8 is set.
                            if (slot >= 0 && (Save.colossi & (1 << slot)) == 0)
                            {
                                float d = Combat.Flat(gen.colossi[i].pos - pp).sqrMagnitude;
                                // Each nearer unkilled colossus overwrites pos and goal. If none
                                // qualifies, pos stays at FKCenter3 with the generic count text.
                                if (d < bd) { bd = d; pos = gen.colossi[i].pos; goal = "Elimine " + MonsterDefs.ColossusShort[slot] + "  (" + gen.colossi[i].place + ")  " + done + "/5"; }
                            }
                        }
                }
            }
            // Only realm 0 gets a world marker. In other realms the goal text is still set, but
            // the function returns false.
            if (gen == null || gen.realm != 0) return false;
            // In the sky the marker is replaced by SkyDescend; otherwise it is dropped to the
            // terrain height at its x/z.
            if (inSky) pos = SkyDescend; else pos.y = gen.Ground(pos.x, pos.z);
            return true;
        }
        // O Chamado da Ruptura: o topo do Altar da Corrupção mais próximo
        bool EpicAnchor(Vector3 pp, out Vector3 pos)
        {
            // ok stays false, and pos stays at zero, when no altar is on the player's layer.
            pos = Vector3.zero; float best = float.MaxValue; bool ok = false;
            foreach (var a in corruptAltars)
            {
                // Sky altars only count while the player is in the sky, and ground altars only
                // while on the ground.
                if (a.sky != inSky) continue;
                float d = Combat.Flat(a.top - pp).sqrMagnitude;
                if (d < best) { best = d; pos = a.top; ok = true; }
            }
            return ok;
        }
        // devolve os alvos das missões épicas ativas para o mini-guia / rastreador
        void EpicGuideTargets(List<GuideTarget> into)
        {
            // player is dereferenced directly here, so a player must exist.
            var pp = player.transform.position;
            // The legendary target shows while the quest is active, or after completion while
            // weapon picks remain.
            if (Save.legendQuest == 1 || (Save.legendQuest == 2 && Save.legendWeapons > 0))
                if (!QuestHidden("legend"))
                {
                    var t = GuideFor("legend"); t.main = false; t.craft = false; t.col = LegendGold;
                    t.title = "História Ancestral"; t.sqIndex = -1;
                    t.ok = LegendAnchor(pp, out t.pos, out t.goal);
                    // The 0/5 counter only shows during the colossus stage while kills remain;
                    // prog always carries the kill count.
                    t.count = (Save.legendQuest == 1 && Save.colossusQuest == 1 && ColossiDone < 5) ? 5 : 0; t.prog = ColossiDone;
                    t.step = StepHint(t.pos, t.ok);
                    into.Add(t);
                }
            if (Save.epicQuest == 1 && !QuestHidden("epic"))
            {
                var t = GuideFor("epic"); t.main = false; t.craft = false; t.col = EpicPurple;
                t.title = "O Chamado da Ruptura"; t.sqIndex = -1;
                t.goal = "Vença o Nível de Ruptura 1 no Altar da Corrupção";
                // Inside a dungeon EpicAnchor is skipped, so the target is not ok.
                t.ok = !inDungeon && EpicAnchor(pp, out t.pos);
                t.count = 0; t.prog = 0; t.step = null;
                into.Add(t);
            }
        }
        // clique no rastreador de uma missão: Armas Primordiais segue direto; as outras viram o foco do diário
        bool EpicTrackerClick(GuideTarget g)
        {
            // With picks pending, clicking the legendary quest opens the picker. Otherwise both
            // quest keys open the journal focused on that quest.
            if (g.key == "legend" && Save.legendQuest == 2 && Save.legendWeapons > 0) { OpenLegendPick(); return true; }
            if (g.key == "legend" || g.key == "epic") { questOpen = g.key; showQuests = true; return true; }
            // false lets the caller handle every other tracker key.
            return false;
        }
        // entradas do diário: Lendária e Épica
        void EpicQuestEntries(List<QEntry> list)
        {
            // The entry appears from state 1 on and stays in the journal after completion.
            if (Save.legendQuest >= 1)
            {
                bool l2 = Save.legendQuest == 2;
                string goal, status; Vector3 _p;
                // LegendAnchor is used here only for its goal text; the position and return value
                // are ignored.
                LegendAnchor(player != null ? player.transform.position : Vector3.zero, out _p, out goal);
                // In state 2, the status shows the pick count while picks remain. In state 1, it
                // reports the stage from colossusQuest, with the kill count in stage 2.
                status = l2 ? (Save.legendWeapons > 0 ? "Concluída  •  escolha suas armas Primordiais (" + Save.legendWeapons + ")" : "Concluída")
                    : (Save.colossusQuest == 0 ? "Etapa 1 de 2  •  a Guardiã do santuário" : "Etapa 2 de 2  •  derrote cada uma das Cinco Corrupções Ancestrais  " + ColossiDone + "/5");
                list.Add(new QEntry
                {
                    key = "legend", main = false, special = true, tag = "LENDÁRIA", col = LegendGold,
                    title = "História Ancestral", colList = !l2 && Save.colossusQuest == 1,
                    goal = (l2 && Save.legendWeapons <= 0) ? "Concluída" : goal,
                    status = status,
                    body = "A Raça Primordial ergueu o santuário do Reino Corrompido para conter a corrupção do Rei Fraturado. Visite o Reino Corrompido e fale com a Guardiã Lunara, no salão do Castelo do Firmamento. Ela vai pedir que você elimine cada uma das Cinco Corrupções Ancestrais (uma de cada), fontes de energia corrupta que alimentam o poder dele.",
                    reward = "Recompensa: Conjunto Primordial (armadura Celestial completa), 3 armas Primordiais à sua escolha e o título Guardião Celestial",
                    foot = "missão lendária  ·  não pode ser abandonada  ·  as Corrupções são os inimigos mais fortes: vá em grupo"
                });
            }
            if (Save.epicQuest >= 1)
            {
                // dn selects the finished texts once epicQuest reaches 2.
                bool dn = Save.epicQuest == 2;
                list.Add(new QEntry
                {
                    key = "epic", main = false, special = true, tag = "ÉPICA", col = EpicPurple,
                    title = "O Chamado da Ruptura",
                    goal = dn ? "Concluída" : "Vença o Nível de Ruptura 1 no Altar da Corrupção",
                    status = dn ? "Concluída" : "Em andamento",
                    body = "Fendas dimensionais se abrem nos Altares da Corrupção de Himmelstor e de Aurivantus. Toque o Cristal da Corrupção, entre na fenda (sozinho, com o grupo ou com a guilda), encha a barra e derrote o Chefe Corrupto.",
                    reward = "Recompensa: arma Lendária da sua classe, 15.000 Ygras, 20 Fragmentos Corruptos e 3 Orbes Dimensionais",
                    foot = "missão épica  ·  não pode ser abandonada  ·  termina sozinha ao vencer a fenda"
                });
            }
        }

        void OpenLegendPick()
        {
            // With no picks owed, the picker never opens.
            if (Save.legendWeapons <= 0) return;
            // Earlier selections are cleared on every opening.
            legendSel.Clear();
            // The other panels and the dialog are closed so only the picker is on screen.
            showLegendPick = true; showInv = showQuests = showChar = showTree = showMap = false; dialog = null;
            Sfx.Play(Snd.Rune, 0.7f, 1.1f);
        }

        /// <summary>
        /// In job mode, the options are ids 0..41 that the current job can use. Outside job mode,
        /// they are ids 0..18 plus NewClassic. Removed ids are excluded in both cases.
        /// </summary>
        List<int> LegendPickTypes()
        {
            var arr = new List<int>();
            int max = JobMode ? 42 : 19;
            for (int i = 0; i < max; i++) if (!JobMode || Jobs.CanUse(Save.job, i)) { if (WeaponRegistry.Removed(i)) continue; arr.Add(i); }
            if (!JobMode)
            {
                foreach (int wt in WeaponRegistry.NewClassic) { if (WeaponRegistry.Removed(wt)) continue; arr.Add(wt); }
            }
            return arr;
        }

        void DrawLegendPick()
        {
            int need = Save.legendWeapons;
            // The picker hides itself once no picks are owed.
            if (need <= 0) { showLegendPick = false; return; }
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            // The 1120×820 panel is centred on the GUI surface.
            var r = new Rect(Gui.W / 2 - 560, Gui.H / 2 - 410, 1120, 820);
            Gui.GlassPanel(r, 22f);
            Gui.OrnateTitle(r.center.x, r.y + 46, "Armas Primordiais", 32, 200f, 1f);
            Gui.Text(new Rect(r.x, r.y + 82, r.width, 24), "Escolha " + need + " armas  •  grau Celestial, nível 50, 3 engastes", 16, Color.Lerp(LegendGold, Color.white, 0.3f), TextAnchor.UpperCenter, 1);
            // Closing keeps legendWeapons, so the picker can be reopened later.
            if (Gui.GlassClose(new Rect(r.xMax - 60, r.y + 22f, 36, 36))) { showLegendPick = false; return; }

            var types = LegendPickTypes();
            // The preview cache is indexed directly by weapon id, with 42 slots.
            if (legendPreview == null || legendPreview.Length != 42) legendPreview = new Item[42];
            var ev = Event.current;
            int cols = 4; float gap = 12f, th = 64f;
            // Cell width is the panel width minus 40 of margin on each side and three 12-unit
            // gaps, divided by 4: (1120 − 80 − 36) / 4 = 251.
            float w = (r.width - 80f - (cols - 1) * gap) / cols;
            float topy = r.y + 124f;
            for (int i = 0; i < types.Count; i++)
            {
                int t = types[i];
                // Cells fill row by row with a 74-unit row stride. For example, i = 5 lands in
                // column 1 of row 1.
                var cell = new Rect(r.x + 40f + (i % cols) * (w + gap), topy + (i / cols) * (th + 10), w, th);
                bool sel = legendSel.Contains(t);
                bool hov = cell.Contains(ev.mousePosition);
                Gui.RoundRect(cell, sel ? new Color(LegendGold.r, LegendGold.g, LegendGold.b, 0.28f) : new Color(1, 1, 1, hov ? 0.10f : 0.05f), 12);
                Gui.RoundFrame(cell, sel ? LegendGold : new Color(1, 1, 1, hov ? 0.4f : 0.15f), sel ? 2f : 1f, 12);
                // Each preview is built once per id: a starter item forced to Celestial rarity,
                // used for its icon.
                if (legendPreview[t] == null) { legendPreview[t] = ItemGen.Starter(t); legendPreview[t].rarity = Rarity.Celestial; }
                var tex = ItemIcons.Get(legendPreview[t]);
                if (tex != null) GUI.DrawTexture(new Rect(cell.x + 8, cell.y + 8, th - 16, th - 16), tex, ScaleMode.ScaleToFit, true);
                Gui.TextFit(new Rect(cell.x + th, cell.y + 8, w - th - 34, 26), WeaponRegistry.Names[t] + " Primordial", 16, sel ? Color.white : new Color(1, 1, 1, 0.88f), TextAnchor.UpperLeft, 1);
                Gui.TextFit(new Rect(cell.x + th, cell.y + 34, w - th - 34, 20), WeaponRegistry.ClassName(t), 13, Gui.GlassSub, TextAnchor.UpperLeft, 0);
                if (sel) Gui.Text(new Rect(cell.xMax - 32, cell.y + 18, 24, 26), "✓", 20, LegendGold, TextAnchor.MiddleCenter, 1);
                // A left click toggles a cell. When the selection is full, the oldest pick is
                // dropped: with need 3 and picks [2, 7, 9], clicking 11 gives [7, 9, 11].
                if (hov && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    if (sel) legendSel.Remove(t);
                    else if (legendSel.Count < need) legendSel.Add(t);
                    else { legendSel.RemoveAt(0); legendSel.Add(t); }
                    // Deselecting plays the click at a lower pitch.
                    Sfx.Play(Snd.Click, 0.5f, sel ? 0.95f : 1.15f);
                    // Consuming the event stops other GUI controls from reacting to the same
                    // click.
                    ev.Use();
                }
            }

            // The button only pays out when exactly need weapons are selected.
            bool ready = legendSel.Count == need;
            var br = new Rect(r.center.x - 170, r.yMax - 84, 340, 54);
            bool clicked = Gui.Button(br, ready ? "Receber " + need + " armas" : "Falta escolher " + (need - legendSel.Count),
                ready ? Color.Lerp(LegendGold, Color.black, 0.45f) : Gui.PanelLight, 19, false);
            if (clicked && ready)
            {
                // need free slots are required. On failure, the selection and window stay open,
                // and the footer hint is skipped for that frame.
                if (Save.BagCount + need > Save.bagSize) { Toast("Mochila cheia", "libere " + need + " espaços na mochila", C("ff8a80")); return; }
                var pp = player != null ? player.transform.position : Vector3.zero;
                // Each chosen weapon id becomes a Primordial weapon through ColossusPiece.
                foreach (int t in legendSel) GiveItem(ItemGen.ColossusPiece(rng, ItemType.Weapon, t), pp);
                // Zeroing legendWeapons ends the legendary tracker and pick paths, which check
                // legendWeapons > 0.
                Save.legendWeapons = 0;
                showLegendPick = false;
                Fx.Pillar(pp, LegendGold, 16f, 1.6f, 1.2f);
                Sfx.Play(Snd.Loot, 0.9f, 1.1f);
                Toast("Armas Primordiais", need + " armas Celestiais na mochila", LegendGold);
                WorldSave.Save();
            }
            Gui.Text(new Rect(r.x, r.yMax - 26f, r.width, 20), "dá para fechar e escolher depois: clique na missão História Ancestral ou fale com a Guardiã Lunara", 13, Gui.GlassHint, TextAnchor.UpperCenter, 0);
        }

        // ===== Exploração do mundo: névoa de guerra do mapa grande + mapa do reino =====
        // O mapa se revela conforme o jogador anda: cada célula de 32 m do mundo tem um bit
        // salvo por reino.
        void EnsureExplore()
        {
            // The buffer is reloaded only on first use or after a realm change.
            if (gen == null || (exploreBits != null && exploreRealm == gen.realm)) return;
            // The old realm's pending bits are written back before the buffer is replaced.
            FlushExplore();
            exploreRealm = gen.realm; exploreVersion++;
            // The grid has exploreN cells per side, with one bit per cell packed eight to a byte
            // and rounded up. For example, a 100-cell side gives 10000 bits, or 1250 bytes.
            exploreN = Mathf.CeilToInt(WorldGen.Size / (float)ExploreCell);
            int bytes = (exploreN * exploreN + 7) / 8;
            exploreBits = new byte[bytes];
            // The list is padded so the current realm has a slot.
            if (Save.exploreMap == null) Save.exploreMap = new List<string>();
            while (Save.exploreMap.Count <= exploreRealm) Save.exploreMap.Add("");
            var s = Save.exploreMap[exploreRealm];
            // The saved string is Base64. At most the buffer size is copied, and an undecodable
            // string is ignored, leaving the map unexplored.
            if (!string.IsNullOrEmpty(s))
                try { var raw = Convert.FromBase64String(s); Array.Copy(raw, exploreBits, Mathf.Min(raw.Length, bytes)); }
                catch { }
        }
        void FlushExplore()
        {
            // Only a loaded, changed buffer is written back.
            if (!exploreDirty || exploreBits == null || exploreRealm < 0 || Save == null) return;
            if (Save.exploreMap == null) Save.exploreMap = new List<string>();
            while (Save.exploreMap.Count <= exploreRealm) Save.exploreMap.Add("");
            // This updates Save.exploreMap only; writing the save to disk is left to
            // WorldSave.Save.
            Save.exploreMap[exploreRealm] = Convert.ToBase64String(exploreBits);
            exploreDirty = false;
        }
        int ExploreIdx(float x, float z)
        {
            // World coordinates are shifted by Half so the centred world starts at cell 0. Cells
            // are indexed row by row (cz * exploreN + cx), and points outside the grid return -1.
            int cx = Mathf.FloorToInt((x + WorldGen.Half) / ExploreCell), cz = Mathf.FloorToInt((z + WorldGen.Half) / ExploreCell);
            if (cx < 0 || cz < 0 || cx >= exploreN || cz >= exploreN) return -1;
            return cz * exploreN + cx;
        }
        bool ExploredXZ(float x, float z)
        {
            if (exploreBits == null) return false;
            int i = ExploreIdx(x, z);
            // Bit i lives in byte i >> 3 under mask 1 << (i & 7). For example, i = 19 is byte 2
            // with mask 8.
            return i >= 0 && (exploreBits[i >> 3] & (1 << (i & 7))) != 0;
        }
        /// <summary>
        /// Height is ignored; only the x/z cell matters.
        /// </summary>
        bool Explored(Vector3 p) { return ExploredXZ(p.x, p.z); }
        void UpdateExplore(Vector3 pp, float dt)
        {
            // No reveal and no flush timer run in the sky or in dungeons.
            if (gen == null || inSky || inDungeon) return;   // dentro da dungeon não conta
            EnsureExplore();
            exploreT -= dt;
            if (exploreT <= 0)
            {
                // The surrounding cells are rescanned every 0.4 seconds rather than every frame.
                exploreT = 0.4f;
                // span is the number of cells that the reveal radius covers on each side of the
                // player's cell.
                int span = Mathf.CeilToInt(ExploreRadius / ExploreCell);
                int c0x = Mathf.FloorToInt((pp.x + WorldGen.Half) / ExploreCell), c0z = Mathf.FloorToInt((pp.z + WorldGen.Half) / ExploreCell);
                for (int dz = -span; dz <= span; dz++)
                    for (int dx = -span; dx <= span; dx++)
                    {
                        int cx = c0x + dx, cz = c0z + dz;
                        if (cx < 0 || cz < 0 || cx >= exploreN || cz >= exploreN) continue;
                        // The distance is measured from the player to each cell's centre and
                        // compared against the radius plus half a cell, so partly covered cells
                        // still count.
                        float ex = (cx + 0.5f) * ExploreCell - WorldGen.Half - pp.x, ez = (cz + 0.5f) * ExploreCell - WorldGen.Half - pp.z;
                        if (ex * ex + ez * ez > (ExploreRadius + ExploreCell * 0.5f) * (ExploreRadius + ExploreCell * 0.5f)) continue;
                        int i = cz * exploreN + cx; byte b = (byte)(1 << (i & 7));
                        // Only newly set bits mark the map dirty and bump exploreVersion.
                        if ((exploreBits[i >> 3] & b) == 0) { exploreBits[i >> 3] |= b; exploreDirty = true; exploreVersion++; }
                    }
            }
            exploreSaveT -= dt;
            // While the map is dirty, it is copied into the save at most once every 5 seconds.
            if (exploreDirty && exploreSaveT <= 0) { exploreSaveT = 5f; FlushExplore(); }
        }
    }
}
