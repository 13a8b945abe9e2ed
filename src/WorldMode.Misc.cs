/*
 * Handles several world-mode chores: it picks background music from the player's situation, routes
 * deaths and hands out kill rewards, and finds the closest usable interactable. It also spawns
 * NPCs, shrines and distance-streamed chests, runs the sage, shop, portal and shrine dialogs, and
 * performs teleports. Most builders register an Interactable with a position, radius and use
 * callback into the shared interactables list. UpdateInteract then selects one of them, and its
 * callback opens a dialog or acts. Chest state lives in parallel arrays indexed by the generator's
 * chest index and kept in step with builtChests. Progress changes are written to Save and
 * persisted with WorldSave.Save.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Walks a fixed priority chain and plays the first match. Mode flags (opening, silent
        /// intro, home, survival) win outright. Nearby colossus or boss fights come next, then
        /// arena, dungeon, tavern, sky and special areas, and finally the zone. Order decides
        /// overlaps: a boss near the player during a raid gives Star, although the raid alone would
        /// give Dungeon.
        /// </summary>
        public void RefreshMusic()
        {
            // Every later test reads the player's position, so nothing happens until the mode runs
            // and a player exists.
            if (!running || player == null) return;
            Vector3 pp = player.transform.position;
            if (inOpening) { Sfx.PlayMusic(OpMusic()); return; }
            if (introSilent) { Sfx.PlayMusic(introMusic); return; }
            if (inHome) { Sfx.PlayMusic(Music.Meadow); return; }
            if (inSurvival) { Sfx.PlayMusic(SvMusic()); return; }
            Music m;
            // ColossusNear also announces the colossus it finds, so calling this method can
            // trigger that announcement.
            if (ColossusNear(pp)) m = Music.Colossus;
            else if (BossNear(pp)) m = inRaid ? Music.Star : inDungeon ? Music.Ember : (curZone == Zone.Ruins ? Music.DungeonR : Music.Megalith);
            else if (inArenaPvp) m = Music.Arena;
            else if (inDungeon || inRaid) m = Music.Dungeon;
            else if (curTavern != null && curTavern.tavern) m = Music.Tavern;
            else if (GlMusicHere(pp)) m = Music.Tavern;
            else if (inSky && (pp - ColoCenter).sqrMagnitude < 1444f) m = Music.Arena;
            else if (inSky || curZone == Zone.Void || curZone == Zone.Sky) m = Music.Sky;
            else if (InAurivantusArea(pp)) m = Music.Aurivantus;
            else if (gen != null && gen.realm == 0 && WorldGen.InElfValley(pp.x, pp.z)) m = Music.Elf;
            else if (onBoat || OpenSeaMusicAt(pp)) m = Music.Sea;
            else if (gen != null && gen.IsAlpineAt(pp.x, pp.z)) m = Music.Alps;
            else if (curZone == Zone.Ice) m = Music.Ice;
            else if (curZone == Zone.Ruins) m = Music.Ruins;
            else if (curZone == Zone.Desert) m = Music.Desert;
            else if (curZone == Zone.Forest) m = Music.Forest;
            else if (curZone == Zone.Swamp) m = Music.Swamp;
            else if (curZone == Zone.Forgotten) m = Music.Forgotten;
            else if (curZone == Zone.Meadow && gen != null && gen.realm == 0) m = Music.Meadow;
            else m = Music.World;
            // Realm 1 has no generic world track, so anything that fell through to World plays
            // Ruins there.
            if (m == Music.World && gen != null && gen.realm == 1) m = Music.Ruins;
            Sfx.PlayMusic(m);
        }

        /// <summary>Música da tela de loading conforme a última posição salva no reino entrando.</summary>
        private Music LoadingMusic(int realm)
        {
            // Reading the saved spot or its zone may throw; any failure falls through to the realm
            // default below.
            try
            {
                // Uses the saved spot only when it belongs to the realm being entered and
                // LastSpotValid accepts it.
                if (Save.hasLast && Save.lastRealm == realm && LastSpotValid())
                {
                    if (Save.lastSky) return Music.Sky;
                    // Reuses ZoneMusic, so the loading screen gets the plain-zone pick for that
                    // spot, without the boss, tavern or mode overrides.
                    return ZoneMusic(gen.ZoneAt(Save.lastX, Save.lastZ), new Vector3(Save.lastX, Save.lastY, Save.lastZ));
                }
            }
            catch { }
            // Fallback: Ruins for realm 1, Sky for any other realm.
            return realm == 1 ? Music.Ruins : Music.Sky;
        }
        /// <summary>
        /// Zone-only copy of RefreshMusic's chain from the sky test onward, with the same order. It
        /// reads gen directly, so gen must be set before calling.
        /// </summary>
        private Music ZoneMusic(Zone z, Vector3 pp)
        {
            Music m;
            if (z == Zone.Void || z == Zone.Sky) m = Music.Sky;
            else if (InAurivantusArea(pp)) m = Music.Aurivantus;
            else if (gen.realm == 0 && WorldGen.InElfValley(pp.x, pp.z)) m = Music.Elf;
            else if (OpenSeaMusicAt(pp)) m = Music.Sea;
            else if (gen.IsAlpineAt(pp.x, pp.z)) m = Music.Alps;
            else if (z == Zone.Ice) m = Music.Ice;
            else if (z == Zone.Ruins) m = Music.Ruins;
            else if (z == Zone.Desert) m = Music.Desert;
            else if (z == Zone.Forest) m = Music.Forest;
            else if (z == Zone.Swamp) m = Music.Swamp;
            else if (z == Zone.Forgotten) m = Music.Forgotten;
            else if (z == Zone.Meadow && gen.realm == 0) m = Music.Meadow;
            else m = Music.World;
            // Same realm-1 remap as RefreshMusic, so both pick identically for a plain zone.
            if (m == Music.World && gen.realm == 1) m = Music.Ruins;
            return m;
        }

        /// <summary>
        /// Matches a living boss whose definition has a colossus index of zero or more, within 60
        /// units vertically and 299 units on the flat plane. The value 89401 is 299 squared,
        /// compared against the squared flat distance. Announces the first match and stops.
        /// </summary>
        private bool ColossusNear(Vector3 pp)
        {
            foreach (var f in fighters)
            {
                if (f == null || !f.isBoss || !f.IsAlive || f.monsterDef == null || f.monsterDef.colossus < 0) continue;
                // The vertical gate keeps bosses on other floors or layers from counting.
                if (Mathf.Abs(f.transform.position.y - pp.y) > 60f) continue;
                if (Combat.Flat(f.transform.position - pp).sqrMagnitude < 89401f)
                { AnnounceColossus(f); return true; }
            }
            return false;
        }

        /// <summary>
        /// An engaged boss counts immediately. Otherwise any living boss within GalHoldZ1
        /// vertically and within a per-kind radius on the flat plane counts.
        /// </summary>
        private bool BossNear(Vector3 pp)
        {
            if (bossEngaged) return true;
            foreach (var f in fighters)
            {
                if (f == null || !f.isBoss || !f.IsAlive) continue;
                if (Mathf.Abs(f.transform.position.y - pp.y) > GalHoldZ1) continue;
                // Colossus bosses use CpEventR, others TrSpeed; the radius is squared to match
                // sqrMagnitude.
                float r = f.monsterDef != null && f.monsterDef.colossus >= 0 ? CpEventR : TrSpeed;
                if (Combat.Flat(f.transform.position - pp).sqrMagnitude < r * r) return true;
            }
            return false;
        }

        /// <summary>
        /// Arena handling gets first claim and can consume the event. The colosseum result is kept
        /// because it shortens timers, blocks the tomb and cancels monster rewards. Player deaths
        /// set up the death state. Monster deaths pass through opening, soldier, sea and corruption
        /// handlers before any reward.
        /// </summary>
        private void OnDied(Fighter victim, Fighter killer)
        {
            if (!running || victim == null) return;
            if (ArenaOnDied(victim, killer)) return;
            bool colo = OnColosseumDeath(victim, killer);

            if (victim == player)          // o jogador caiu
            {
                // Runs before pvpDuel is computed; that check reads both the duel id and the
                // duelLost flag.
                if (duelWith != 0) LoseDuel();
                // Reports the kill to the network by the remote killer's net id; the ?. skips this
                // when no WorldNet instance exists.
                if (killer != null && killer.remotePlayer) WorldNet.I?.SendKilled(killer.netId);
                bool pvpDuel = duelWith != 0 || duelLost;
                dead = true;
                // Default wait is 4 s, or 2.5 s in the colosseum; the mode branches below replace
                // it.
                deadTimer = colo ? 2.5f : 4f;
                // Closes any dialog and chat so no menu stays open while dead.
                dialog = null; chatOpen = false;
                canBeRevived = false;
                // Corruption, opening and survival each use their own timer and return before the
                // tomb offer.
                if (inCorruption) { deadTimer = 3f; return; }
                if (inOpening) { deadTimer = 2.5f; return; }
                if (inSurvival) { deadTimer = 3.5f; SvOnDeath(); return; }
                // The tomb option is offered only for ordinary deaths, never after a colosseum
                // fight or a duel.
                if (!colo && !pvpDuel) StartTomb(); // derrota: opção do torreão
                return;
            }

            // During the opening, monster deaths go only to the opening handler: no removal and no
            // reward here.
            if (inOpening && victim.isMonster) { OpMobDied(victim); return; }
            // cruzada de gelo: dano dos soldados aliados derrubando inimigos
            if (!colo && OnSoldierDeath(victim, killer)) return;

            // Colosseum deaths and non-monster victims end here without a reward.
            if (colo || !victim.isMonster) return;
            // Sea bosses have their own handler and skip removal and rewards here.
            if (victim.monsterDef != null && victim.monsterDef.sea) { OnSeaBossDied(victim); return; }
            // The body stays 1.6 s, then RemoveLater drops it from fighters and destroys it.
            StartCoroutine(RemoveLater(victim, 1.6f));
            CpOnMobDied(victim);
            // In corruption, a true result ends handling before the shared handler and the reward.
            if (inCorruption && CorruptOnMobDied(victim)) return;
            OnSharedMobDied(victim);
            // Rewards need a living local player.
            if (player == null || !player.IsAlive) return;
            // Reward range is 95 units for colossus definitions and 45 otherwise, measured in full
            // 3D. A normal mob dying 50 units away gives nothing.
            float limit = victim.monsterDef != null && victim.monsterDef.colossus >= 0 ? 95f : 45f;
            if ((victim.transform.position - player.transform.position).magnitude > limit)
                return;    // morreu fora de alcance: sem recompensa
            RewardKill(victim.monsterDef, victim.level, victim.isBoss, victim.transform.position);
        }

        /// <summary>
        /// Grants XP and gold, rolls drops and feeds every quest and progression tracker for one
        /// kill. A null definition does nothing.
        /// </summary>
        private void RewardKill(MonsterDef d, int level, bool isBoss, Vector3 pos)
        {
            if (d == null) return;
            // ---- Modo Sobrevivência: kit-drop + score por horda; sem loot/XP do mundo
            if (inSurvival) { SvOnKill(d, level, isBoss, pos); return; }
            int xp = MonsterDefs.Xp(d, level);
            // XP cai um pouco em monstros mais fracos (evita farmar fraquinhos)
            int under = Save.level - level;
            if (under >= 6) xp = xp / 4; else if (under >= 4) xp = xp / 2;
            // Gold comes from the definition, level and rng, then passes through GuildGold before
            // it is added.
            int gold = GuildGold(MonsterDefs.Gold(d, level, rng));
            Save.gold += gold; Save.kills++;
            Fx.Text("+" + xp + " XP", pos + Vector3.up * RuneTrigger, new Color(0.78f, 0.62f, 1f), 0.55f, NormDmg);
            Fx.Text("+" + gold + " Ygras", pos + Vector3.up * 1.75f, Gui.Accent, 0.5f, NormDmg);
            DropMaterial(d, pos);                 // materiais para leveling de equipe
            if (CorruptLootRoll(d, isBoss))
                DropLoot(d, level, isBoss, pos, inDungeon && !inOpen);
            RollCorruptShard(d, level, isBoss, pos);
            SharePartyXp(xp, pos);            // grupo compartilha parte dos XP
            // The weapon gets 60% of the already reduced XP, rounded: 45 XP gives 27.
            GainWeaponXp(Mathf.RoundToInt(xp * 0.6f));  // progresso da arma equipada
            SideQuestOnKill(d, pos);
            MainQuestOnKill(pos);             // missão principal: avança o estado se for o monstro pedido
            ChronOnKill(pos);                 // missão Cronômetro da Forja
            BramOnKill(d, pos);               // missão Bram
            if (d.boss) TryDropBossHat(d, level, pos);
            BuildOnKill(d, isBoss, pos);      // cadência da construção: cada inimigo abatido conta
            TryDropKoeraiSet(d, level, pos);
            TryDropBeachSet(d, level, pos);

            // Exactly one bonus branch runs, tested in this order, so a colossus definition never
            // reaches the boss branch and a giant boss skips the boss banner.
            if (d.colossus >= 0) OnColossusDefeated(d);
            else if (d.boss && !d.giant) { Save.bossKills++; Fx.Banner("RAIJORN FOI DERROTADO!", "conjunto do Dragão do Trovão", Gui.Accent, 4f); Fx.Flash(Color.white, 0.8f); Fx.SlowMo(2f); Sfx.Play(Snd.Victory, 1f, 0.9f); Save.gold += 500; }
            else if (d.dungeonElite) Save.gold += 8; // elite de masmorra: bônus menor
            else if (d.elite)
            {
                Toast(d.name + " derrotado!", "monstro épico  •  loot raro garantido", VoxelFactory.Hex("ffd34d"));
                Fx.Ring(pos, 0.5f, VoxelFactory.Hex("ffd34d"), IceRaidLevel, 7f, AltarStepRise, AltarStepRise, 0.6f);
                Sfx.Play(Snd.Victory, RollTime, 1.2f); Save.gold += ItemCampfire;
            }
            else if (d.giant)
            {
                Save.giantKills++;
                Fx.Banner(d.name.ToUpperInvariant() + " CAIU!", "equipamento épico garantido", Gui.Accent, 3.5f);
                Fx.Flash(Color.white, 0.5f); Fx.SlowMo(1.2f); Sfx.Play(Snd.Victory, 1f, 1f);
                Save.gold += CommDescMaxC;
            }
            // Player XP is applied after all drops and bonuses, then guild activity is counted,
            // and everything is saved once.
            GainXp(xp);
            GuildActivityOnKill(d);
            WorldSave.Save();
        }

        /// <summary>
        /// Delayed cleanup started from OnDied; it also clears the boss reference when that fighter
        /// was the current boss.
        /// </summary>
        private IEnumerator RemoveLater(Fighter f, float t)
        {
            yield return new WaitForSeconds(t);
            // The fighter may have been destroyed during the wait; Unity's null check then ends
            // the coroutine.
            if (f == null) yield break;
            fighters.Remove(f);
            if (f == boss) boss = null;
            Destroy(f.gameObject);
        }

        /// <summary>
        /// Rebuilt from scratch on each call. Skips entries whose available delegate returns false
        /// and those more than 6 units away vertically. Keeps the closest one inside its own radius
        /// on the flat plane. nearest stays null when none qualify.
        /// </summary>
        private void UpdateInteract(Vector3 p)
        {
            nearest = null; float best = float.MaxValue;
            foreach (var it in interactables)
            {
                if (it.available != null && !it.available()) continue;
                if (Mathf.Abs(it.pos.y - p.y) > 6f) continue;
                float d = Combat.Flat(it.pos - p).magnitude;
                if (d < it.radius && d < best) { best = d; nearest = it; }
            }
        }

        // ---------------------------- mapa / NPC / santuário -----------------

        private static Color C(string h) { return VoxelFactory.Hex(h); }

        /// <summary>
        /// Builds the NPC under root, adds its voxel model and level-of-detail, and places a quest
        /// crystal. It registers an interactable whose use stops any emote, offers main-quest talk
        /// first and falls back to onTalk.
        /// </summary>
        private Npc MakeNpc(string name, string role, Vector3 pos, CharacterLook look, System.Action onTalk)
        {
            var go = new GameObject("NPC_" + name);
            go.transform.SetParent(root, false);
            go.transform.position = pos;
            var npc = go.AddComponent<Npc>();
            npc.npcName = name; npc.role = role;
            npc.model = VoxelFactory.BuildCharacter(go.transform, look, Gui.Accent);
            CharLod.Attach(npc.model, null);
            var r = npc.model.root;
            // Turns the model toward the world origin on the flat plane; an NPC standing at the
            // origin faces back instead.
            Vector3 fl = Combat.Flat(-pos);
            r.rotation = Quaternion.LookRotation(fl.sqrMagnitude > 0.01f ? (fl = Combat.Flat(-pos)).normalized : Vector3.back);
            // marcador de missão acima do npc
            string mk; Color mc;
            MapIcons.NpcKind(role, name, out mk, out mc);
            // Sets a static hook; each NPC creation overwrites it with the same lambda.
            MapIcons.NpcQuestColor = n => NpcCrystalColor(n, Color.white);
            // Colour and visibility are delegates read later, so quest changes show on the crystal
            // without rebuilding it.
            QuestCrystal.Create(go.transform, new Vector3(0, 2.65f, 0), () => NpcCrystalColor(name, mc), () => MqWants(name) || ChronWants(name) || SideGiverWants(name) || QuestResumeWants(name));
            interactables.Add(new Interactable
            {
                pos = pos, prompt = "Falar com " + name + " (" + role + ")", radius = 3.2f,
                npcT = go.transform,
                use = () => { StopEmote(); if (MainQuestTalk(name, onTalk)) return; onTalk(); },
            });
            // Kept in npcs as well as interactables; the interactable holds the transform through
            // npcT.
            npcs.Add(npc);
            return npc;
        }

        /// <summary>
        /// City shrines hand off to BuildCityShrine. Every other shrine gets a bell, crystal, beam
        /// and interactable. The three visual lists grow only for non-city shrines.
        /// </summary>
        private void BuildShrines()
        {
            for (int i = 0; i < gen.shrines.Length; i++)
            {
                // A for-loop variable is shared across iterations in C#, so the closure needs its
                // own copy.
                int idx = i;
                Vector3 p = gen.shrines[i];
                // Discovery is stored per ShrineSlot, not per local index.
                bool on = Save.shrines[gen.ShrineSlot(i)];
                int cs = gen.CityShrineOf(i);
                if (cs >= 0) { BuildCityShrine(i, cs, on); continue; }      // santuário da cidade
                var bell = ShrineBell.Build(root, p + new Vector3(0, 5f, 0), on, out var crystal);
                shrineCrystals.Add(crystal);
                shrineBells.Add(bell);
                shrineBeams.Add(ShrineBeam.Create(root, p + new Vector3(0, 7.9f, 0), on, EgShowR, null, 1f));
                interactables.Add(new Interactable
                {
                    pos = p, radius = 4f,
                    prompt = "Usar o Santuário (" + Zones.Name(gen.shrineZones[i]) + ")",
                    use = () => UseShrine(idx),
                });
            }
        }

        /// <summary>
        /// Resets chest tracking and sizes the three arrays to the current chest count, all entries
        /// empty.
        /// </summary>
        private void BuildChests()
        {
            builtChests.Clear();
            chestLids = new Transform[gen.chests.Count];
            chestObjs = new GameObject[gen.chests.Count];
            chestInter = new Interactable[gen.chests.Count];
        }

        /// <summary>
        /// Builds chests within HeroRaidDrop on the flat plane and tears down built ones farther
        /// than 230. A chest between the two distances keeps its current state.
        /// </summary>
        private void StreamChests(Vector3 pp)
        {
            if (gen == null) return;
            // A changed chest count rebuilds the arrays so indexing stays in range.
            if (chestObjs.Length != gen.chests.Count) BuildChests();
            // ChestsNear fills chestNear with candidate indices around pp.
            gen.ChestsNear(pp, HeroRaidDrop, chestNear);
            foreach (var i in chestNear)
            {
                if (builtChests.Contains(i)) continue;
                if (Combat.Flat(gen.chests[i] - pp).magnitude < HeroRaidDrop) BuildChest(i);
            }
            // Removals are collected first because builtChests cannot change while it is being
            // enumerated.
            chestDrop.Clear();
            foreach (var i in builtChests)
                if (Combat.Flat(gen.chests[i] - pp).magnitude > 230f) chestDrop.Add(i);
            foreach (var i in chestDrop)
            {
                if (chestObjs[i] != null) Destroy(chestObjs[i]);
                chestObjs[i] = null; chestLids[i] = null;
                // Also drops the interactable so no prompt remains for a chest that is gone.
                if (chestInter[i] != null) interactables.Remove(chestInter[i]);
                chestInter[i] = null; builtChests.Remove(i);
            }
        }

        /// <summary>
        /// Snaps the chest to the ground and writes that back into gen.chests, so later distance
        /// checks and reward effects use the grounded height.
        /// </summary>
        private void BuildChest(int i)
        {
            int idx = i;
            Vector3 p = gen.chests[i];
            p.y = gen.Ground(p.x, p.z);
            gen.chests[i] = p;
            var go = new GameObject("Chest");
            go.transform.SetParent(root, false);
            go.transform.position = p;
            // Opened chests are keyed by ChestBase plus the index, the same key OpenChest adds.
            bool opened = Save.chests.Contains(gen.ChestBase + i);
            // Yaw (i*73)%360 varies facing per chest: chest 2 turns 146°, chest 5 turns 5°.
            BuildFancyChest(go.transform, Vector3.zero, 1.35f, 0, opened, out Transform lidG).localRotation = Quaternion.Euler(0, (i * 73) % 360, 0);
            chestLids[i] = lidG;
            chestObjs[i] = go;
            // available hides the prompt once the chest's key is in Save.chests.
            Interactable inter = new Interactable
            {
                pos = p,
                prompt = "Abrir baú",
                radius = 3.2f,
                use = () => OpenChest(idx),
                available = () => !Save.chests.Contains(gen.ChestBase + idx),
            };
            interactables.Add(inter);
            chestInter[i] = inter;
            builtChests.Add(i);
        }


        // ---------------------------- armas / eventos ------------------------

        private void ChangeWeapon(int w)
        {
            // Picking the equipped weapon, or having no player, does nothing and skips the save.
            if (w == Save.weapon || player == null) return;
            SwitchToWeapon(w);
            WorldSave.Save();
        }

        /// <summary>Chamado quando o visual muda (cores, acessórios).</summary>
        public void OnLookChanged()
        {
            // Rebuilds from Save.look and then re-equips, because rebuilding the model replaces
            // what equipment is attached to.
            if (player == null) return;
            player.RebuildModel(Save.look);
            RefreshEquipment();
        }

        private void OpenSageDialog()
        {
            var d = new Dialog { title = "Sábio Oru", color = VoxelFactory.Hex("b46bff") };
            d.text = "Cada nível te dá um ponto de passiva (chefes dão mais um). Gaste com sabedoria... ou venha aqui e eu redistribuo tudo de graça.\nPontos livres: " + Save.PointsFree;
            d.Add("Abrir árvore (K)", () => { Close(); showTree = true; });
            d.Add("Redistribuir pontos", () =>
            {
                // A reset zeroes every rank and clears passives before ApplyStats recomputes the
                // stats.
                for (int i = 0; i < Save.ranks.Length; i++) Save.ranks[i] = 0;
                Save.passives.Clear(); ApplyStats(false); WorldSave.Save();
                Sfx.Play(Snd.Blink, RollTime, 0.8f, 0.06f);
                // Reopens the dialog so the free-point count shows the new value.
                OpenSageDialog();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        private void OpenShopDialog()
        {
            var d = new Dialog { title = "Mercador Pip", color = VoxelFactory.Hex("5cff9a") };
            d.text = "As poções viraram o Elixir: 4 cargas que voltam sozinhas (uma a cada 15 s). Cada gole recupera 45% da vida (tecla H). Não precisa comprar!";
            d.Add("Fechar", Close);
            dialog = d;
        }

        private void Buy(int n, int price)
        {
            // Gold below price only beeps. Gold equal to price succeeds and leaves 0.
            if (Save.gold < price) { Sfx.Play(Snd.Beep, 0.6f, 0.6f, 0f); return; }
            Save.gold -= price;
            Sfx.Play(Snd.Click, 0.8f, 1.3f, 0f);
            WorldSave.Save();
            // Reopens the shop after a purchase.
            OpenShopDialog();
        }


        /// <summary>Diálogo do portal para o Modo Arena (modo PvP separado).</summary>
        private void OpenPortalDialog()
        {
            var d = new Dialog { title = "Portal do Modo Arena", color = Gui.Electric };
            d.text = "O portal leva ao Modo Arena: duelos PvP 1x1 e 2x2 contra amigos ou bots.\nSeu progresso no mundo fica salvo.";
            // Clears the dialog before Exit(true) leaves the world mode.
            d.Add("Entrar na arena", () => { dialog = null; Exit(true); });
            d.Add("Ficar no mundo", Close);
            dialog = d;
        }

        /// <summary>
        /// The first use discovers the shrine and rewards it; later uses open the rest and travel
        /// dialog.
        /// </summary>
        private void UseShrine(int i)
        {
            Zone z = gen.shrineZones[i];
            int gi = gen.ShrineSlot(i);
            if (!Save.shrines[gi])
            {
                Save.shrines[gi] = true;
                // Bounds and null checks guard the visual lists, which are indexed here by shrine
                // index.
                if (i < shrineCrystals.Count && shrineCrystals[i] != null)
                    shrineCrystals[i].sharedMaterial = VoxelFactory.Unlit(Gui.Electric);
                if (i < shrineBells.Count && shrineBells[i] != null) shrineBells[i].Ring(26f, true);
                if (i < shrineBeams.Count && shrineBeams[i] != null) shrineBeams[i].SetOn(true, true);
                LightCityShrine(i);
                Vector3 p = gen.shrines[i];
                Color zc = ShrineColor(i);
                Fx.Pillar(p, zc, TunnelCeil, 1.6f, 1.0f);
                Fx.Ring(p, 0.5f, zc, IceRaidLevel, 8f, NarrOut, AltarStepRise, 0.8f);
                // A newly found shrine becomes the return point at once.
                Sfx.Play(Snd.Shrine, 0.9f, 1f, 0f); Save.lastShrine = gi;
                Fx.Banner("SANTUÁRIO DESCOBERTO", gen.ShrinePlace(i) + "  -  viagem rápida liberada  •  novo ponto de retorno", zc, 3f);
                if (player != null) player.hp = player.maxHp;
                // XP grows with the zone's minimum level from Zones.Min.
                GainXp(50 + IceRaidLevel * Zones.Min(z));
                WorldSave.Save();
                // Returns so discovery does not also open the travel dialog.
                return;
            }
            // já descoberto: opções de teleporte rápido
            bool here = Save.lastShrine == gi;
            var d = new Dialog { title = gen.ShrineTitle(i), color = Gui.Electric };
            d.text = "A energia do santuário restaura sua vida.\nPonto de retorno atual: " + SavePointName() +
                     "\n(é para onde você volta ao cair e com o Cristal Memento, tecla B)";
            d.Add("Descansar", () =>
            {
                if (player != null) player.hp = player.maxHp;
                if (i < shrineBells.Count && shrineBells[i] != null) shrineBells[i].Ring(9f, false);
                Fx.Burst(player.transform.position + Vector3.up, Gui.Electric, 20, 5f, 0.1f, 0.6f, -2f, 0.6f);
                Sfx.Play(Snd.Blink, RollTime, 1.2f, 0.06f);
                Close();
            });
            // Hidden when this shrine is already the return point.
            if (!here)
                d.Add("Tornar ponto de retorno", () =>
                {
                    Save.lastShrine = gi; if (player != null) player.hp = player.maxHp;
                    Fx.Ring(player.transform.position, 0.5f, MementoCol, 36, 7f, 0.2f, AltarStepRise, RollTime);
                    Sfx.Play(Snd.Blink, RollTime, 1.2f, 0.06f);
                    Toast("Ponto de retorno", gen.ShrineTitle(i), MementoCol);
                    WorldSave.Save(); Close();
                });
            // -1 means the city is the return point; offered in realm 0 only while a shrine holds
            // that role.
            if (gen.realm == 0 && Save.lastShrine >= 0)
                d.Add("Ponto de retorno: Cidade (Himmelstor)", () =>
                {
                    Save.lastShrine = -1;
                    if (player != null)
                        Fx.Ring(player.transform.position, 0.5f, MementoCol, 36, 7f, 0.2f, AltarStepRise, RollTime);
                    Sfx.Play(Snd.Blink, RollTime, 1.2f, 0.06f);
                    Toast("Ponto de retorno", "Himmelstor", MementoCol);
                    WorldSave.Save(); Close();
                });
            // Realm 0 offers the city and Drazyg; every other realm offers the port, 12 units east
            // of it.
            if (gen.realm == 0)
            {
                d.Add("Viajar: Cidade (Cristal da Fonte)", () => GoSky(true));
                d.Add("Viajar: Drazyg", () => TravelTo(WorldGen.TreeDoor));
            }
            else
                d.Add("Viajar: Porto de Valhar", () => TravelTo(new Vector3(WorldGen.ValharPort.x + 12f, 0f, WorldGen.ValharPort.y)));
            // Counts other discovered shrines, excluding this one; the map option appears only
            // when at least one exists.
            int others = 0;
            for (int k = 0; k < gen.shrines.Length; k++)
                if (k != i && Save.shrines[gen.ShrineSlot(k)]) others++;
            if (others > 0)
                d.Add("Viagem rápida no mapa (" + others + ")", () => OpenShrineTravelMap(i, gen.shrines[i]));
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>
        /// Closes any dialog, asks SafeSpot for a landing spot, and plays the exit effect at the
        /// old position. It then teleports, snaps the camera, plays the arrival effect and saves.
        /// </summary>
        private void TravelTo(Vector3 p)
        {
            dialog = null;
            if (player == null) return;
            Vector3 dest = SafeSpot(p);
            WarpOut(player.transform.position, Gui.Electric);
            player.Teleport(dest);
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            WarpIn(dest, Gui.Electric);
            Sfx.Play(Snd.Portal, 1f, 1f, 0.03f);
            WorldSave.Save();
        }

        private static bool DragonTpAllowed
        {
            get
            {
                return Application.isEditor || WorldNet.IsGM;
            }
        }

        /// <summary>Viagem rápida até o chefe dragão (só no editor ou para GM).</summary>
        private void TravelToDragon()
        {
            // Only in realm 0, and only in the editor or for a GM.
            if (gen == null || gen.realm != 0 || !DragonTpAllowed) return;
            dialog = null;
            if (inSky) GoSky(false);
            Vector3 bp = gen.bossPos;
            // Lands 54 units from the boss toward the origin. A boss within 1 unit of the vertical
            // axis uses world forward instead.
            Vector3 fwd = new Vector3(-bp.x, 0, -bp.z); fwd = fwd.sqrMagnitude > 1f ? fwd.normalized : Vector3.forward;
            TravelTo(bp + fwd * 54f);
        }

        private bool CanFastTravel(out string why)
        {
            // Returns the first blocking reason; why stays empty when travel is allowed.
            why = "";
            if (player == null || dead || !player.IsAlive) { why = "Agora não"; return false; }
            if (InCombat) { why = "Não dá para viajar em combate"; return false; }
            if (onBoat) { why = "Desça do barco primeiro"; return false; }
            if (inDungeon) { why = "Saia da masmorra primeiro"; return false; }
            return true;
        }

        private void TravelToShrine(int t)
        {
            // Out-of-range indices are ignored.
            if (gen == null || t < 0 || t >= gen.shrines.Length) return;
            // Wings, summoned sword, mount and sky are cleared before the jump so none of them
            // carry over.
            if (wingsOn) DismissWings(false);
            if (mySword != null) DismissSword(false);
            if (player != null && player.mounted) Dismount();
            if (inSky) GoSky(false);
            // City shrines provide an exact arrival spot and facing; the rest land 3.5 units
            // toward -z of the shrine.
            if (CityShrineArrival(t, out Vector3 pos, out Vector3 fwd))
                TravelToExact(pos, fwd);
            else
                TravelTo(gen.shrines[t] + new Vector3(0, 0, -3.5f));
        }

        private void OpenShrineTravelMap(int from, Vector3 focus)
        {
            // Opens the big map in shrine-travel mode, remembering the source shrine and centring
            // on focus.
            dialog = null;
            OpenBigMap();
            mapSkyView = false;
            shrineTravel = true;
            shrineTravelFrom = from;
            mapCenter = mapTargetCenter = new Vector2(focus.x, focus.z);
            mapMpp = mapTargetMpp = TunnelCeil;
        }

        /// <summary>Efeito de saída do teletransporte.</summary>
        private void WarpOut(Vector3 p, Color c)
        {
            Fx.Warp(p, c, false);
            if (player != null && player.model != null)
                Fx.Afterimage(player.model, c, 0.35f, 0.8f, RollTime);
        }

        private void WarpIn(Vector3 p, Color c)
        {
            // Sets remoteWarpQuiet 3 s ahead of the arrival.
            remoteWarpQuiet = Time.time + 3f;
            Fx.Warp(p, c, true);
            if (player == null || player.model == null) return;
            // Reuses an existing WarpPop on the model root and adds one only when missing.
            var pop = player.model.root.GetComponent<WarpPop>();
            if (pop == null) pop = player.model.root.gameObject.AddComponent<WarpPop>();
            pop.Restart(0.5f);
        }

        private void OpenChest(int i)
        {
            // The saved key blocks a second reward even if the prompt is still shown.
            if (Save.chests.Contains(gen.ChestBase + i)) return;
            Save.chests.Add(gen.ChestBase + i);
            if (i < chestLids.Length && chestLids[i] != null)
                chestLids[i].localRotation = Quaternion.Euler(-110, 0, 0);
            if (i < chestObjs.Length && chestObjs[i] != null)
            {
                // Turns off the chest's effect child once it is opened.
                Transform rg = chestObjs[i].transform.Find("FancyChest/ChestFx");
                if (rg != null) rg.gameObject.SetActive(false);
            }
            Zone z = gen.chestZones[i];
            // Base gold is 15 times the zone minimum (at least 1) plus a random roll, then
            // GuildGold; a zone minimum of 3 gives a base of 45 before the roll.
            int gold = GuildGold(15 * Mathf.Max(1, Zones.Min(z)) + rng.Next(5, AscMax));
            Save.gold += gold;
            Vector3 pos = gen.chests[i] + Vector3.up;
            Fx.Burst(pos, Gui.Accent, 24, 6f, 0.12f, 0.8f, 10f, 1.2f);
            Fx.Text("+" + gold + " Ygras", pos + Vector3.up, Gui.Accent, 0.6f, 1.2f);
            // XP is 20 plus 10 per zone minimum level: a minimum of 3 gives 50.
            GainXp(20 + 10 * Zones.Min(z));
            Sfx.Play(Snd.Victory, 0.6f, 1.3f);
            WorldSave.Save();
        }

        private void Close() { dialog = null; }

        /// <summary>Área do salão de jogos: arena e corredor de acesso.</summary>
        private bool GameHallSpot(float x, float z, float pad)
        {
            // True inside a square of half-width 37.5+pad centred on (60, -178), or in a corridor
            // strip from x 4 to SvmFogCell and z -184 to -172, both widened by pad. With pad 0,
            // (60, -150) is outside because -150 exceeds -140.5.
            float a = 37.5f + pad;
            if (x > 60f - a && x < 60f + a && z > -178f - a && z < -178f + a) return true;
            return x > 4f - pad && x < SvmFogCell + pad && z > -184f - pad && z < -172f + pad;
        }
    }
}
