/*
 * Runs the game's opening tutorial: a caravan camp where the player picks a weapon, hits straw
 * dummies, fights training sprouts and defends against three waves before the flight scene.
 * Progress is an integer phase set through SetOpPhase, which also persists the furthest step
 * reached and switches music through OpMusic. UpdateCamp is polled with the player position and
 * branches on that phase to UpdateTraining or UpdateCampAttack, while dialog callbacks such as
 * TalkHask and TalkToren advance it from player interaction. Everything spawned here is tracked in
 * the op-prefixed lists so ClearOpening can remove it from the shared fighter and NPC lists and
 * destroy it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Ends the opening and returns true only if one was running; the flag is cleared first so
        /// a repeat call does nothing and returns false. Actors and mobs are removed from the
        /// shared fighters list before being destroyed, and the player's tutorial restrictions
        /// (unarmed flag, minimum HP, seated pose, hidden weapon sockets) are undone.
        /// </summary>
        bool ClearOpening()
        {
            if (!inOpening) return false;
            inOpening = false;
            StopCut();
            // Opening NPC components live on actor objects, so they are only taken out of the
            // shared npcs list here; their objects go when the actors are destroyed below.
            foreach (var n in opNpcs) if (n != null) npcs.Remove(n);
            opNpcs.Clear(); opTalkers.Clear();
            foreach (var f in opActors) { if (f != null) { fighters.Remove(f); Destroy(f.gameObject); } }
            opActors.Clear(); opSurv.Clear();
            foreach (var m in opMobs) { if (m != null) { fighters.Remove(m); Destroy(m.gameObject); } }
            opMobs.Clear(); opDummies.Clear(); opDummyHurt.Clear();
            opToren = opHask = opBeast = opBoss = null;
            opCart = null; opCartWheels.Clear(); openLights.Clear(); openManto = null; openMantoWall = null;
            KeyboardBrain.Unarmed = false;
            if (player != null) { player.minHp = 0f; player.sitting = false; if (player.model != null) { if (player.model.weaponSocket != null) player.model.weaponSocket.gameObject.SetActive(true); if (player.model.weaponSocketL != null) player.model.weaponSocketL.gameObject.SetActive(true); } }
            opTip = null; opLineWho = null;
            return true;
        }

        /// <summary>
        /// Every phase change resets the phase timer, so logic gated on opPhaseT (such as the first
        /// training spawn) measures from the moment of the change.
        /// </summary>
        void SetOpPhase(int p)
        {
            opPhase = p; opPhaseT = 0f;
            // The stored step never goes backwards and is capped at 7: with openStep 3, p 9 stores
            // 7; with openStep 5, p 2 keeps 5.
            Save.openStep = Mathf.Max(Save.openStep, Mathf.Min(p, 7));
            WorldSave.Save();
            RefreshMusic();
        }

        /// <summary>
        /// Phase 6 gets the boss track, phases 4 and 5 the dungeon track, 7 and above the elf
        /// track, and anything else, including phases 1 to 3, the ruins track.
        /// </summary>
        Music OpMusic()
        {
            if (opPhase == 6) return Music.BossDungeon;
            if (opPhase == 4 || opPhase == 5) return Music.Dungeon;
            if (opPhase >= 7) return Music.Elf;
            return Music.Ruins;
        }

        // ============ CORE ============
        Fighter OpActor(string name, CharacterLook look, int weapon, Vector3 local, OpBrain brain, int team = 0)
        {
            // The actor is parented under dungeonRoot with world position kept and lifted 0.1
            // above the target spot.
            var go = new GameObject("Ator_" + name);
            go.transform.SetParent(dungeonRoot, true);
            go.transform.position = OP(local) + Vector3.up * 0.1f;
            var f = go.AddComponent<Fighter>();
            // Weapon index is clamped to 0..41, so out-of-range values fall back to the nearest
            // end; team 0 gets a light blue tint, any other team the corruption purple.
            f.Init(name, team, team == 0 ? new Color(0.55f, 0.88f, 1f) : CorruptPurple, look,
                Mathf.Clamp(weapon, 0, 41), brain, false, false);
            // The team ring is hidden so opening characters carry no team marker.
            var ring = f.transform.Find("TeamRing"); if (ring != null) ring.gameObject.SetActive(false);
            f.facing = Vector3.forward;
            // Team 0 actors get minHp raised to maxHp and zero damage multiplier, keeping caravan
            // members from being worn down or dealing damage until their settings are changed.
            if (team == 0) { f.minHp = f.maxHp; f.group = 0; f.damageMult = 0f; }
            // The brain's home is set to the spawn position after the lift, so it idles where it
            // appeared.
            if (brain != null) brain.home = go.transform.position;
            fighters.Add(f); opActors.Add(f);
            return f;
        }

        /// <summary>
        /// Makes an actor talkable: adds an Npc component, an optional quest crystal, and an
        /// interactable that is registered in both interactable lists and in opTalkers. Returns
        /// silently for a null fighter.
        /// </summary>
        void OpTalkable(Fighter f, string role, System.Action onTalk, System.Func<bool> wants)
        {
            if (f == null) return;
            var npc = f.gameObject.AddComponent<Npc>();
            npc.npcName = f.displayName; npc.role = role;
            npcs.Add(npc); opNpcs.Add(npc);
            // The crystal shows gold only while wants() is true and is transparent otherwise;
            // passing null for wants skips the crystal entirely.
            if (wants != null)
                QuestCrystal.Create(f.transform, new Vector3(0, 2.65f, 0), () => wants() ? MainGold : Color.clear,
                    wants);
            // The prompt adds the role in parentheses only when one is given, e.g. "Falar com
            // Ferreiro Hask (Ferreiro da caravana)". Talking is blocked while a cutscene runs or
            // once the actor is gone or inactive, and any emote is stopped before onTalk runs.
            var it = new Interactable { pos = f.transform.position, prompt = "Falar com " + f.displayName + (string.IsNullOrEmpty(role) ? "" : " (" + role + ")"),
                radius = 3.2f, npcT = f.transform,
                available = () => !cutOn && f != null && f.gameObject.activeInHierarchy,
                use = () => { StopEmote(); onTalk(); } };
            interactables.Add(it); dungeonInteract.Add(it);
            opTalkers.Add(new KeyValuePair<Interactable, Transform>(it, f.transform));
        }

        /// <summary>
        /// Toggles both hand sockets together; pass hide false to show them again.
        /// </summary>
        static void OpHideWeapon(Fighter f, bool hide = true)
        {
            if (f == null || f.model == null) return;
            if (f.model.weaponSocket != null) f.model.weaponSocket.gameObject.SetActive(!hide);
            if (f.model.weaponSocketL != null) f.model.weaponSocketL.gameObject.SetActive(!hide);
        }

        /// <summary>
        /// Builds a ragged cape of voxel strips on the torso, and when corrupted also adds dark
        /// growths and rune marks on torso, head and right arm.
        /// </summary>
        static void OpTornCape(Fighter f, bool corrupted)
        {
            var m = f != null ? f.model : null;
            if (m == null || m.torso == null) return;
            var cloth = OC("5b6b7c"); var trim = OC("4e3420");
            VoxelFactory.Cube(m.torso, new Vector3(0, 0.2f, -0.34f), new Vector3(0.78f, 0.2f, 0.12f), trim, false, false, true, "v");
            for (int i = 0; i < 5; i++)
            {
                float x = -0.32f + i * 0.16f;
                // Strip lengths come from (i*37 % 5): for i = 0..4 that gives 0,2,4,1,3, so
                // heights 0.75, 0.91, 1.07, 0.83, 0.99. Each strip is centred at 0.15 - h/2, so
                // all tops line up at 0.15 and only the bottoms vary.
                float h = 0.75f + (i * 37 % 5) * 0.08f;
                VoxelFactory.Cube(m.torso, new Vector3(x, 0.15f - h / 2f, -0.34f), new Vector3(0.15f, h, 0.06f), i % 2 == 0 ? cloth : trim, false, false, true, "v");
            }
            // The uncorrupted cape stops here.
            if (!corrupted) return;
            var dark = OC("141019"); var rune = OC("7a248f");
            VoxelFactory.Cube(m.torso, new Vector3(0.22f, 0.32f, 0.2f), new Vector3(0.2f, 0.32f, 0.2f), dark, true, false, false, "v");
            VoxelFactory.Cube(m.torso, new Vector3(-0.18f, 0.05f, 0.24f), new Vector3(0.14f, 0.24f, 0.14f), rune, true, false, false, "v");
            VoxelFactory.Cube(m.torso, new Vector3(0.02f, 0.5f, -0.38f), new Vector3(0.16f, 0.4f, 0.16f), dark, true, false, false, "v");
            if (m.head != null)
            {
                VoxelFactory.Cube(m.head, new Vector3(0.22f, 0.4f, 0f), new Vector3(0.12f, 0.4f, 0.12f), rune, true, false, false, "v");
                VoxelFactory.Cube(m.head, new Vector3(-0.15f, 0.42f, 0.05f), new Vector3(0.1f, 0.22f, 0.1f), dark, true, false, false, "v");
                VoxelFactory.Cube(m.head, new Vector3(0f, 0.05f, 0.31f), new Vector3(0.22f, 0.06f, 0.02f), OC("ff4ad8"), true, false, false, "v");
            }
            if (m.armR != null)
            {
                VoxelFactory.Cube(m.armR, new Vector3(0, -0.35f, 0), new Vector3(0.42f, 0.5f, 0.42f), OC("2a2630"), false, false, true, "v");
                for (int i = 0; i < 3; i++) VoxelFactory.Cube(m.armR, new Vector3(-0.12f + i * 0.12f, -0.75f, 0.08f), new Vector3(0.07f, 0.4f, 0.07f), dark, true, false, false, "v");
            }
        }

        /// <summary>
        /// Spawns Hask and three survivors at the given spots, plus Toren first when withToren is
        /// set, so opToren stays unchanged otherwise.
        /// </summary>
        void SpawnCaravan(Vector3 torenAt, Vector3 haskAt, Vector3 survAt, bool withToren = false)
        {
            if (withToren)
            {
                opToren = OpActor("Toren", TorenLook(), 1, torenAt, new OpBrain { speed = 3.0f });
                OpTornCape(opToren, false);
                // && binds tighter than ||, so Toren's marker shows in phase 2 after a weapon is
                // chosen and eight dummy hits have landed, or in phase 3, both only while he has
                // not yet been talked to.
                OpTalkable(opToren, "Guia da caravana", TalkToren, () => opPhase == 2 && Save.chosenStart && opHits >= 8 && !opTorenTalked || opPhase == 3 && !opTorenTalked);
            }
            opHask = OpActor("Ferreiro Hask", HaskLook(), 8, haskAt, new OpBrain { speed = 3.0f });
            OpTalkable(opHask, "Ferreiro da caravana", TalkHask, () => opPhase == 1 || (opPhase == 2 && !Save.chosenStart));
            for (int i = 0; i < 3; i++)
            {
                // Survivors are spread around survAt: i = 0 at x -2.2, i = 1 at x 0 and z +1.2, i
                // = 2 at x +2.2.
                var surv = OpActor(SurvNames[i], SurvLook(i), 0,
                    survAt + new Vector3((i - 1) * 2.2f, 0, i % 2 == 0 ? 0f : 1.2f), new OpBrain { speed = 3.0f });
                OpHideWeapon(surv);
                // The loop index is copied so each talk callback keeps its own survivor number
                // rather than the final loop value.
                int idx = i;
                OpTalkable(surv, "Sobrevivente da caravana", () => TalkSurvivor(idx), null);
                opSurv.Add(surv);
            }
        }

        /// <summary>
        /// Picks the speaker-name colour in dialog. The Toren prefix is checked before the
        /// substring tests, and any unmatched name gets the same light blue as friendly actors;
        /// null gives white.
        /// </summary>
        Color OpWhoColor(string who)
        {
            if (who == null) return Color.white;
            if (who.StartsWith("Toren")) return new Color(0.55f, 0.78f, 0.5f);
            if (who.Contains("Thalor")) return OpLeaf;
            if (who.Contains("Hask")) return new Color(1f, 0.62f, 0.32f);
            if (who.Contains("Lyra")) return MainGold;
            return new Color(0.55f, 0.88f, 1f);
        }

        /// <summary>
        /// Shows a sequence of dialog lines one at a time: Next, captured by each Continue button,
        /// advances the shared counter i. When the lines run out the cutscene HUD is cleared and
        /// done runs; an empty array clears and calls done at once.
        /// </summary>
        void OpTalk((string who, string text)[] lines, System.Action done, string lastBtn = null)
        {
            int i = 0;
            void Next()
            {
                if (i >= lines.Length) { Ui.CutSceneHud = null; if (done != null) done(); return; }
                var ln = lines[i]; bool last = i == lines.Length - 1; i++;
                // Only the final line uses lastBtn as its button label, and only when one was
                // given; other lines say "Continuar". Speaker names are shown upper-cased, and a
                // null speaker gives no name.
                Ui.CutSceneHud = p => Ui.Dialog(p, ln.text, last && lastBtn != null ? lastBtn : "Continuar", Next, ln.who != null ? ln.who.ToUpperInvariant() : null, OpWhoColor(ln.who), 22f);
                Sfx.Play(Snd.Click, 0.5f, 1.35f, 0.04f);
            }
            Next();
        }

        void TalkSurvivor(int k)
        {
            // Any index other than 0 or 1 selects the third line.
            int idx = k == 0 ? 0 : k == 1 ? 1 : 2;
            string[] late = { "O Manto… está se abrindo para nós.", "Eu nunca tinha visto tanta luz. Aqui fora, o céu é sempre roxo.", "Minhas runas pararam de doer. Acho que é a Árvore chamando." };
            string[] flee = { "Não para! A luz está logo ali!", "O Toren… ele vai alcançar a gente, não vai?", "Corre, forasteiro!" };
            string[] camp = { "Três luas atrás dessa luz. Se Drazyg for só história, eu nem quero saber.", "Dizem que do outro lado do Manto existe uma cidade acima das nuvens.", "Minhas runas doem quando a corrupção está perto. Hoje elas não param." };
            // Phase 7 and above use the arrival lines, phases 5 and 6 the flight lines, and
            // earlier phases the camp lines.
            string line = (opPhase >= 7 ? late : opPhase >= 5 ? flee : camp)[idx];
            OpTalk(new[] { (SurvNames[k], line) }, null);
        }

        void TalkHask()
        {
            // Branch order matters: the weapon offer must be checked before the phase-2 hit count,
            // or a player without a weapon would be told to hit dummies. Choosing the weapon runs
            // OpenStarterAtYard.
            if (opPhase == 1 || (opPhase == 2 && !Save.chosenStart))
            {
                OpTalk(new[] { ("Ferreiro Hask", "Acordou, forasteiro? O Toren não deixa ninguém sair do acampamento desarmado.\n\nEscolhe uma arma para começar, vê qual combina com você.") },
                    () => OpenStarterAtYard(), "Escolher arma");
                return;
            }
            if (opPhase == 2 && opHits < 8)
            {
                OpTalk(new[] { ("Ferreiro Hask", "Vai, bate nesses bonecos de palha! Eles aguentam.") }, null);
                return;
            }
            if (opPhase == 2)
            {
                OpTalk(new[] { ("Ferreiro Hask", "Boa escolha. Agora vai falar com o Toren, ele quer ver do que você é capaz.") }, null);
                return;
            }
            if (opPhase >= 5)
            {
                OpTalk(new[] { ("Ferreiro Hask", "Do lado de lá do Manto ninguém mais precisa fugir. Vamos.") }, null);
                return;
            }
            OpTalk(new[] { ("Ferreiro Hask", "Cuida bem dessa arma. Aqui fora ela é a única coisa entre você e a corrupção.") }, null);
        }

        void TalkToren()
        {
            // Without a chosen weapon, or before phase 2, Toren only points the player to Hask.
            if (opPhase < 2 || !Save.chosenStart)
            {
                OpTalk(new[] { ("Toren", "Primeiro uma arma, " + OpKid + ". Fala com o Hask.") }, null);
                return;
            }
            if (opPhase == 2 && opHits < 8)
            {
                OpTalk(new[] { ("Toren", "Testa essa arma nos bonecos primeiro. Depois a gente conversa.") }, null);
                return;
            }
            // The main briefing plays once; its close marks Toren as talked to, moves to phase 3
            // if not already there, and zeroes the training spawn and kill counters so
            // UpdateTraining starts fresh.
            if ((opPhase == 2 || opPhase == 3) && !opTorenTalked)
            {
                OpTalk(new[] {
                    ("Toren", "Arma na mão já é meio caminho. A outra metade é saber usar."),
                    ("Toren", "Faz três luas que a gente anda nessas ruínas atrás da luz. Dizem que além dela existe uma árvore que protege uma terra inteira… Drazyg. Os anciões criaram ela quando o Rei Fraturado trouxe a ruína, e os cidadãos subiram até uma cidade acima das nuvens. Nós ficamos para trás."),
                    ("Toren", "Aqui fora, as crias da corrupção não esperam ninguém aprender. Ali nas rachaduras estão nascendo brotos. Usa o Q e o E, e esquiva no Shift quando eles avançarem. Mostra o que você sabe.")
                }, () => { opTorenTalked = true; if (opPhase != 3) SetOpPhase(3); opTrainSpawned = 0; opKills = 0; }, "Estou pronto");
                return;
            }
            if (opPhase == 3) { OpTalk(new[] { ("Toren", "Q e E, " + OpKid + ". E esquiva no Shift quando eles avançarem!") }, null); return; }
            OpTalk(new[] { ("Toren", "Fica perto da caravana. Ninguém fica para trás.") }, null);
        }

        // ============ CAMP ============
        void SetupCamp(int step)
        {
            // Camp actors are placed relative to the fire and forge anchors, with Toren included.
            SpawnCaravan(OpFire + new Vector3(-8f, 0, 1.2f), OpForge + new Vector3(1f, 0, -1.2f), OpFire + new Vector3(-3f, 0, -8f), true);
            // Survivors sit facing the fire; the facing is skipped when one stands almost on it,
            // since a near-zero vector cannot be normalized.
            foreach (var s in opSurv) if (s != null) { s.sitting = true; var d2 = Combat.Flat(OP(OpFire) - s.transform.position); if (d2.sqrMagnitude > 0.01f) s.facing = d2.normalized; }
            if (opToren != null) opToren.facing = Vector3.back;
            if (opHask != null) opHask.facing = Vector3.right;
            BuildCart(new Vector3(6, 0, -13));
            // step picks where the player resumes: 1 wakes seated by the fire, 2 at the weapon
            // yard, 3 at the training ground, and any other value goes straight to the camp
            // attack.
            switch (step)
            {
                case 1:
                    OpPlace(OpFire + new Vector3(-1.4f, 0f, -2.6f));
                    if (player != null) { var d = Combat.Flat(OP(OpFire) - player.transform.position); if (d.sqrMagnitude > 0.01f) player.facing = d.normalized; player.sitting = true; }
                    SetOpPhase(1);
                    opIntroPending = true;
                    // The prologue opens only if the lore was never seen and it is not already
                    // showing; UpdateCamp waits for it before the intro cutscene.
                    if (!Save.loreSeen && !showPrologue) OpenPrologue();
                    break;
                case 2:
                    OpPlace(OpYard + new Vector3(5, 0, 6));
                    SetOpPhase(2);
                    break;
                case 3:
                    OpPlace(OpTrain + new Vector3(-3, 0, 6));
                    SetOpPhase(3);
                    break;
                default:
                    OpPlace(OpFire + new Vector3(0, 0, -5));
                    // Both flags are set so neither Toren's briefing nor the training round can
                    // start again during the attack.
                    opTorenTalked = opTrainDone = true;
                    StartCampAttack();
                    break;
            }
        }

        /// <summary>
        /// Runs each frame during the camp. The intro cutscene is deferred until the prologue and
        /// skip question are closed, and all phase logic is paused while any cutscene is on.
        /// </summary>
        void UpdateCamp(Vector3 pl)
        {
            if (opIntroPending)
            {
                if (showPrologue || showSkipAsk) return;
                opIntroPending = false;
                PlayCut(CutCamp(), () => { if (player != null) player.sitting = false; Fx.Banner("O MUNDO ANTIGO", "acampamento da caravana  •  fale com o Ferreiro Hask", new Color(0.8f, 0.6f, 1f), 3.2f); OpTip("W|A|S|D", "andar", 7f, "F", "falar", "Espaço", "pular"); });
                return;
            }
            if (cutOn) return;
            switch (opPhase)
            {
                case 1:
                    // dungeonStart is refreshed every frame to the spot matching the current
                    // phase.
                    dungeonStart = OP(OpFire + new Vector3(-1.4f, 0.2f, -4f));
                    break;
                case 2:
                    dungeonStart = OP(OpYard + new Vector3(5, 0.2f, 6));
                    if (Save.chosenStart)
                    {
                        if (opDummies.Count == 0) SpawnDummies();
                        foreach (var d in opDummies)
                        {
                            if (d == null) continue;
                            // A dummy hit counts when its lastHurtTime has moved more than 0.05
                            // past the last recorded one and is under a second old. With 10.00
                            // recorded, a hurt at 10.03 is ignored as the same hit and one at
                            // 10.30 counts and becomes the new record.
                            opDummyHurt.TryGetValue(d, out float lastOne);
                            if (d.lastHurtTime > lastOne + 0.05f && Time.time - d.lastHurtTime < 1f)
                            {
                                opDummyHurt[d] = d.lastHurtTime;
                                // Hits stop counting at 8; reaching exactly 8 grants 620 XP once
                                // and has Hask send the player to Toren.
                                if (opHits < 8)
                                {
                                    opHits++;
                                    Fx.Text(opHits + "/" + 8, d.transform.position + Vector3.up * 2.2f, OpGold, 0.9f, 0.8f);
                                    if (opHits == 8) { GainXp(620); Sfx.Play(Snd.Victory, 0.5f, 1.3f, 0f); OpLine("Ferreiro Hask", "Boa escolha. Agora vai falar com o Toren, ele quer ver do que você é capaz.", 4.5f); }
                                }
                            }
                        }
                    }
                    break;
                case 3:
                    UpdateTraining();
                    break;
                case 4:
                    UpdateCampAttack();
                    break;
            }
        }

        void SpawnDummies()
        {
            // No dummies are spawned when no dummy monster id is defined.
            if (MonsterDefs.DummyId < 0) return;
            var def = MonsterDefs.Get(MonsterDefs.DummyId);
            Vector3[] pos = { new Vector3(-3f, 0, -1f), new Vector3(0, 0, -3f), new Vector3(3f, 0, -1f) };
            foreach (var p in pos)
            {
                var d = OpSpawnMob(def, 1, OpYard + p, 0f);
                // The brain is removed so dummies stand still facing forward.
                d.brain = null; d.facing = Vector3.forward;
                // Seeding the record with the current hurt time keeps any damage from before this
                // moment from counting as a hit.
                opDummies.Add(d); opDummyHurt[d] = d.lastHurtTime;
            }
        }

        /// <summary>
        /// Fades briefly, moves the player into the yard and opens weapon selection there facing
        /// the given direction; nothing happens without a player.
        /// </summary>
        void OpenStarterAtYard()
        {
            if (player == null) return;
            StartCoroutine(OpFadeDo(0.16f, () =>
            {
                OpPlace(OpYard + new Vector3(4, 0, 6));
                OpenStarterInMap(new Vector3(0.9f, 0, 0.42f).normalized);
            }));
        }

        /// <summary>
        /// Called after a starter weapon is picked. In the opening it moves to at least phase 2 and
        /// resets the dummy counter; outside it re-arms the player and may queue the Lyra
        /// follow-ups.
        /// </summary>
        void OpeningAfterStarter()
        {
            if (inOpening)
            {
                if (opPhase < 2) SetOpPhase(2);
                opHits = 0;
                OpTip("Clique", "atacar (segure para o combo)", 7f, null, null);
                OpLine("Ferreiro Hask", "Agora testa nos bonecos de palha! Pode bater sem dó.", 4f);
                return;
            }
            KeyboardBrain.Unarmed = false;
            if (player != null) OpHideWeapon(player, false);
            // openPlayed splits the two follow-ups, so at most one of them starts for a given
            // save.
            if (!Save.openPlayed && Save.mainStep == 0 && Save.openVer >= 3)
                StartCoroutine(LyraBannerLater(3.3f));
            if (Save.openPlayed && Save.mainStep == 0)
            {
                WorldSave.Save();
                StartCoroutine(LyraAfterWeapon());
            }
        }

        /// <summary>
        /// Training round: once Toren has briefed the player, up to four sprouts appear, never
        /// while two or more counted mobs are alive.
        /// </summary>
        void UpdateTraining()
        {
            dungeonStart = OP(OpTrain + new Vector3(-3, 0.2f, 6));
            if (!opTorenTalked || opTrainDone) return;
            int alive = OpAlive();
            if (opTrainSpawned < 4 && alive < 2)
            {
                // The first sprout waits until the phase is 0.6 seconds old; later ones come as
                // soon as the alive count allows.
                if (opPhaseT > 0.6f || opTrainSpawned > 0)
                {
                    // Spawn side alternates: even counts go to the left of the training anchor,
                    // odd ones to the right, both in front of it.
                    float sx = (opTrainSpawned % 2 == 0) ? -1f : 1f;
                    var p = OpTrain + new Vector3(sx * Rf2(3f, 6f), 0, -Rf2(3f, 6f));
                    OpSpawnMob(opDefBroto, 1, p, 0.9f);
                    Sfx.Play(Snd.Pluck, 0.6f, 0.8f, 0.06f);
                    opTrainSpawned++;
                    if (opTrainSpawned == 1 && player != null && player.weapon != null)
                        OpTip("Q", player.weapon.PoolName(0), 7f, "E", player.weapon.PoolName(1));
                    if (opTrainSpawned == 3) OpTip("Shift", "esquive quando o broto avançar", 5f, null, null);
                }
            }
            // After two kills the ultimate bar is filled once to teach it.
            if (!opUltTip && opKills >= 2 && player != null)
            {
                opUltTip = true;
                player.ult = 100f;
                OpTip("R", "ultimate: a barra encheu! " + (player.weapon != null ? player.weapon.AbilityNames[3] : ""), 8f, null, null);
            }
            // Finishing sets opTrainDone first so the 620 XP and the delayed attack are granted
            // only once.
            if (opTrainSpawned >= 4 && alive == 0)
            {
                opTrainDone = true;
                GainXp(620);
                OpLine("Toren", "Bom. Muito bom. Talvez a gente chegue até o Manto, afinal…", 3f);
                StartCoroutine(AttackLater(2.8f));
            }
        }

        IEnumerator AttackLater(float t)
        {
            yield return new WaitForSeconds(t);
            // The opening may have been cleared during the wait, so the attack cutscene is skipped
            // then.
            if (!inOpening) yield break;
            PlayCut(CutAttack(), () => StartCampAttack());
        }

        /// <summary>
        /// Enters phase 4: the dummies are removed from all mob lists and destroyed, the survivors
        /// head for the cart side, and Toren and Hask draw weapons and fight around points beside
        /// the fire.
        /// </summary>
        void StartCampAttack()
        {
            SetOpPhase(4);
            foreach (var d in opDummies) { if (d != null) { opMobs.Remove(d); fighters.Remove(d); dungeonMonsters.Remove(d); Fx.Burst(d.transform.position + Vector3.up * 0.6f, OC("d8c070"), 8, 3f, 0.1f, 0.5f, 6f, 0.6f); Destroy(d.gameObject); } }
            opDummies.Clear(); opDummyHurt.Clear();
            // The first wave starts 1.2 seconds after the field is clear.
            opWave = 0; opWaveDelay = 1.2f;
            // Each survivor's goal x is 6 plus a tenth of its offset from the origin, so they keep
            // a slight spread while gathering at z -12.
            foreach (var s in opSurv) if (s != null) { var sb = s.brain as OpBrain; if (sb != null) { s.sitting = false; sb.goal = OP(6f + (s.transform.position.x - oO.x) * 0.1f, 0, -12f); } }
            foreach (var h in new[] { opToren, opHask })
                if (h != null) { var hb = h.brain as OpBrain; if (hb != null) { OpHideWeapon(h, false); hb.fight = true; hb.fightRange = 26f; hb.speed = 0.9f; hb.home = OP(OpFire + new Vector3(h == opToren ? 3f : -3f, 0, -3f)); } }
        }

        /// <summary>
        /// Waves advance only while no counted mob is alive, and the delay only counts down on
        /// those frames.
        /// </summary>
        void UpdateCampAttack()
        {
            dungeonStart = OP(OpFire + new Vector3(0, 0.2f, -5));
            int alive = OpAlive();
            // The elixir tip appears once, the first time player HP falls below 55 percent.
            if (!opPotionTip && player != null && player.HpFrac < 0.55f) { opPotionTip = true; OpTip("H", "beba o Elixir (recupera vida)", 6f, null, null); }
            if (alive > 0) return;
            opWaveDelay -= Time.deltaTime;
            if (opWaveDelay > 0f) return;
            // After the third wave is cleared, opWave is set to 99 so this branch and wave
            // spawning stop while the flight cutscene plays.
            if (opWave >= 3)
            {
                opWave = 99;
                PlayCut(CutFlee(), () => SetupFugaFromCamp());
                return;
            }
            opWave++;
            opWaveDelay = 2.5f;
            // Wave 1 is 4 sprouts, wave 2 is 2 sprouts and 3 spawn, wave 3 is 2 sprouts and 4
            // spawn.
            int brotos = opWave == 1 ? 4 : 2;
            int crias = opWave == 1 ? 0 : (opWave == 2 ? 3 : 4);
            StartCoroutine(OpWaveEmerge(opWave, brotos, crias));
            Fx.Shake(0.4f, 0.4f);
            Sfx.Play(Snd.DarkMagic, 0.7f, 0.8f, 0.06f);
            Fx.Banner("ONDA " + opWave + "/3", "proteja a caravana", CorruptPurple, 2.2f);
        }

        /// <summary>
        /// Spawns a wave gradually, one mob per 0.35 to 0.55 seconds, and stops if the opening ends
        /// or the phase changes.
        /// </summary>
        IEnumerator OpWaveEmerge(int wave, int brotos, int crias)
        {
            var spawns = OpCampCracks;
            for (int k = 0; k < brotos + crias; k++)
            {
                if (!inOpening || opPhase != 4) yield break;
                // The crack is chosen by (k + wave) modulo the crack count, so each wave begins at
                // a different crack, with a small random jitter.
                var p = spawns[(k + wave) % spawns.Length] + new Vector3(Rf2(-2f, 2f), 0f, Rf2(-1.5f, 1.5f));
                // The first brotos mobs are sprouts, the rest spawn; level is 2 + wave/2 with
                // integer division, so waves 1, 2, 3 give levels 2, 3, 3.
                OpSpawnMob(k < brotos ? opDefBroto : opDefCria, 2 + wave / 2, p, Rf2(0.9f, 1.3f));
                yield return new WaitForSeconds(Rf2(0.35f, 0.55f));
            }
        }

        int OpAlive()
        {
            int c = 0;
            // Counts live opening mobs, leaving out destroyed entries, dummies and the beast, so
            // neither holds up training or waves.
            foreach (var m in opMobs) if (m != null && m.IsAlive && !opDummies.Contains(m) && m != opBeast) c++;
            return c;
        }

        /// <summary>
        /// Moves from the camp fight into the flight: clears mobs and dummies, repositions cart,
        /// caravan and player near the camp's south end, and sets phase 5.
        /// </summary>
        void SetupFugaFromCamp()
        {
            ClearOpMobs();
            foreach (var d in opDummies) { if (d != null) { opMobs.Remove(d); fighters.Remove(d); dungeonMonsters.Remove(d); Destroy(d.gameObject); } }
            opDummies.Clear();
            OpFugaRunners();
            if (opCart != null) opCart.position = OP(2.4f, 0, -4);
            if (opToren != null) opToren.Teleport(OP(2.4f, 0.1f, -7));
            if (opHask != null) opHask.Teleport(OP(-3f, 0.1f, -8));
            // Survivors line up 1.6 apart: x -1.6, 0 and 1.6 at z -10.
            for (int i = 0; i < opSurv.Count; i++) if (opSurv[i] != null) opSurv[i].Teleport(OP(-1.6f + i * 1.6f, 0.1f, -10));
            OpPlace(new Vector3(0, 0, -13));
            if (player != null) player.facing = Vector3.forward;
            SetOpPhase(5);
            Fx.Banner("A FUGA", "corra com a caravana até a luz do Manto", new Color(0.8f, 0.6f, 1f), 3f);
            OpTip("Espaço", "pular", 6f, "Shift", "esquivar");
        }

        /// <summary>
        /// Starts the flight directly by spawning a fresh caravan and cart at the same spots
        /// SetupFugaFromCamp moves them to, then sets phase 5.
        /// </summary>
        void SetupFuga()
        {
            SpawnCaravan(new Vector3(2.4f, 0, -7), new Vector3(-3f, 0, -8), new Vector3(0, 0, -10), true);
            BuildCart(new Vector3(2.4f, 0, -4));
            OpPlace(new Vector3(0, 0, -13));
            OpFugaRunners();
            SetOpPhase(5);
        }

    }
}
