/*
 * Runs the game's opening sequence and its hand-off into normal play. OpeningAnchor turns the
 * opening phase into an objective text and a world point. FinishOpening ends the opening, whether
 * skipped or played through: it tops the character up to level 3, gives starter gear, saves, moves
 * the player to the caravan near the tree door, and then either shows a banner at once or plays
 * the arrival cutscene. Cutscenes go through PlayCut and CutRunner, which take over the camera,
 * step a script made of CutShot, CutSay and CutWait pieces, and hand camera and control back
 * through CutFinish. The same class builds the static caravan in Drazyg, whose NPCs cycle through
 * their lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Âncoras + câmera/diálogo/fade da abertura (parte 1) e da partida (parte 2).</summary>
    public partial class WorldMode : MonoBehaviour
    {
        // ── Âncoras + HUD da abertura ──
        bool OpeningAnchor(out Vector3 a, out string goal)
        {
            // The out values get defaults first so they are assigned even when the phase matches
            // no case, and the method then returns false.
            a = Vector3.zero; goal = "";
            // Every case returns true. For example, phase 2 with a chosen start and opHits at 5
            // gives "Teste a arma nos bonecos de palha  5/8", anchored at OP(OpYard).
            switch (opPhase)
            {
                // The live NPC's position is used when it exists; otherwise a fixed camp point
                // stands in.
                case 1: goal = "Fale com o Ferreiro Hask, no acampamento"; a = opHask != null ? opHask.transform.position : OP(OpForge); return true;
                case 2:
                    if (!Save.chosenStart) { goal = "Escolha sua arma com o Ferreiro Hask"; a = opHask != null ? opHask.transform.position : OP(OpForge); return true; }
                    // Eight hits on the dummies are needed before the goal moves on to Toren.
                    if (opHits < 8) { goal = "Teste a arma nos bonecos de palha  " + opHits + "/" + 8; a = OP(OpYard); return true; }
                    goal = "Fale com o Toren, perto da fogueira"; a = opToren != null ? opToren.transform.position : OP(OpFire); return true;
                case 3:
                    if (!opTorenTalked) { goal = "Fale com o Toren, perto da fogueira"; a = opToren != null ? opToren.transform.position : OP(OpFire); return true; }
                    // Mathf.Min caps the shown count at 4, so extra kills still read 4/4.
                    goal = "Derrote os Brotos Corrompidos  " + Mathf.Min(opKills, 4) + "/" + 4; a = OP(OpTrain); return true;
                // The clamp keeps the shown wave between 1 and 3, so an opWave of 0 displays as
                // "onda 1/3".
                case 4: goal = "Proteja a caravana  (onda " + Mathf.Clamp(opWave, 1, 3) + "/3)"; a = OP(OpFire); return true;
                case 5: goal = "Fuja com a caravana até a luz do Manto"; a = OP(0, 0, OpMantoZ); return true;
                case 6: goal = "Derrote Toren, o Guia Corrompido"; a = opBoss != null ? opBoss.transform.position : OP(OpPlaza); return true;
                case 7: goal = "Atravesse o Manto com a caravana"; a = OP(0, 0, OpMantoZ); return true;
            }
            return false;
        }

        // ── Encerra a abertura (cortada ou na hora de entrar no jogo) ──
        void FinishOpening(bool skipped)
        {
            // inOpening is captured before anything changes, because both LeaveDungeon and the
            // final banner-or-cutscene choice depend on it.
            bool wasInHo = inOpening;
            // Each pass grants exactly the XP still missing for the next level, with at least 1 so
            // progress never stalls; the guard caps the loop at 10 passes. If XpToNext returned
            // 100 while xp were 30, the pass would grant 70.
            if (Save.level < 3) { int guard = 0; while (Save.level < 3 && guard++ < 10) GainXp(Mathf.Max(1, WorldSave.XpToNext(Save.level) - Save.xp)); }
            // The 80 gold is given only when the opening was skipped.
            Save.treeMark = true; Save.caravanCompass = true; if (skipped) Save.gold += 80;
            GiveTrackerSet(); elixir = 4; elixirT = 0f;
            // openStep is set to 8, one past the last phase handled by OpeningAnchor.
            Save.openDone = true; Save.openPlayed = true; Save.openStep = 8; Save.loreSeen = true;
            // Progress is saved before the player is moved.
            WorldSave.Save();
            if (wasInHo) LeaveDungeon(false);
            inSky = false; SetSkyVisible(false);
            Vector3 arrive = CaravanArrivalSpot();
            // Terrain around the arrival point is generated and streamed first, and only then does
            // SafeSpot adjust the point.
            if (gen != null) { gen.EnsureArea(arrive, CameraPrefs.ViewRadius); gen.Stream(arrive, CameraPrefs.ViewRadius, 4000); streamR = CameraPrefs.ViewRadius; }
            arrive = SafeSpot(arrive);
            // This flat direction toward the tree door sets the player's facing, and its negation
            // is passed to the starter picker.
            Vector3 toTree = Combat.Flat(WorldGen.TreeDoor - arrive);
            if (player != null)
            {
                player.ClearPose(); player.sitting = false; player.Teleport(arrive);
                // The threshold avoids normalizing a near-zero vector when the player arrives on
                // top of the door.
                if (toTree.sqrMagnitude > 0.01f) player.facing = toTree.normalized;
                CameraRig.I?.SnapTo(arrive + Vector3.up, CameraRig.I.followDist);
                RefreshEquipment(); ApplyStats(true);
            }
            // Casting 255 to Zone resets the stored zone before RefreshMusic runs.
            curZone = (Zone)255; RefreshMusic();
            // When the opening was skipped or never started, the flash and banner play at once. A
            // player without a starter weapon gets the picker; otherwise, with mainStep still 0,
            // Thalor's welcome starts 1.2 s later. A finished opening instead plays the arrival
            // cutscene, whose end callback makes a similar choice.
            if (skipped || !wasInHo) { Fx.Flash(Color.white, 0.6f); Fx.Banner("DRAZYG", "a terra protegida pela Árvore Mãe", Gui.Accent, 3f); if (!Save.chosenStart) OpenStarterInMap(-toTree); else if (Save.mainStep == 0) StartCoroutine(ThalorWelcomeLater(1.2f)); }
            else PlayCut(CutArrival(arrive), () => { if (!Save.chosenStart) OpenStarterInMap(-toTree); else Fx.Banner("MISSÃO PRINCIPAL", "suba a Himmelstor e fale com a Mensageira Lyra", MainGold, 3f); });
        }

        IEnumerator ThalorWelcomeLater(float t)
        {
            // WaitForSeconds runs on scaled time.
            yield return new WaitForSeconds(t);
            // se o jogador já abriu algo sozinho, não atropela
            if (player == null || dialog != null || showStarter) yield break;
            ThalorWelcome();
        }

        // O Ancião recebe a caravana e aponta a missão principal.
        void ThalorWelcome()
        {
            // Three lines play in order, and closing the dialogue shows the main quest banner.
            OpTalk(new[]
            {
                (NpcThalor, "Uma caravana vinda do Reino Antigo… faz muitos anos que ninguém atravessa o Manto. Sejam bem-vindos a Drazyg."),
                (NpcThalor, ThalorRaceLine()),
                (NpcThalor, "A Mensageira Lyra, lá em cima em Himmelstor, precisa saber de vocês. Suba pelo círculo mágico e fale com ela."),
            }, () => Fx.Banner("MISSÃO PRINCIPAL", "suba a Himmelstor e fale com a Mensageira Lyra", MainGold, 3f));
        }

        // Peças iniciais de couro (cabeça, peito, pernas, costas) nos espaços ainda vazios.
        void GiveTrackerSet()
        {
            // The seed comes from the character name's hash, or 7 when there is no name, so the
            // rolls below repeat for the same seed.
            System.Random r = new System.Random(Save.charName != null ? Save.charName.GetHashCode() : 7);
            ItemType[] slots = { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back };
            foreach (ItemType ty in slots)
            {
                // The equip array is indexed by the enum value minus one, so Head maps to slot
                // (int)Head − 1.
                int si = (int)ty - 1;
                // Occupied slots are left alone; only empty ones get a tracker piece.
                if (si >= 0 && si < Save.equip.Length && Save.equip[si] != 0) continue;
                // procura a peça com o visual de couro base
                Item best = null;
                // Up to 400 common rolls are tried, looking for the base leather look for this
                // slot.
                for (int tries = 0; tries < 400 && best == null; tries++)
                {
                    Item cand = ItemGen.Equipment(r, Mathf.Max(1, Save.level), Rarity.Common, ty, false, false);
                    if (EquipVisuals.IsLeatherVisual(ty, cand.visual) && cand.visual == EquipVisuals.LeaBase(ty)) best = cand;
                }
                // sem o couro base, qualquer peça comum serve
                if (best == null) best = ItemGen.Equipment(r, Mathf.Max(1, Save.level), Rarity.Common, ty, false, false);
                Save.AddItem(best);
                // The new item is equipped by its uid once it has been added to the inventory.
                if (si >= 0 && si < Save.equip.Length) Save.equip[si] = best.uid;
            }
        }

        void AskSkipOpening()
        {
            // A second request while the confirm prompt is already up does nothing.
            if (showSkipAsk) return;
            showSkipAsk = true; Sfx.Play(Snd.Click, 0.5f, 1f, 0);
        }

        void DoSkipOpening()
        {
            showSkipAsk = false; showPrologue = false; if (!Save.loreSeen) Save.loreSeen = true;
            // Any running cutscene is stopped without its end callback, and the open dialogue is
            // dropped.
            StopCut(); dialog = null;
            // While the starter picker is open the opening is not finished here; only the prompts
            // are cleared.
            if (showStarter) return;
            // FinishOpening(true) runs through OpFadeDo with a 0.35 argument.
            StartCoroutine(OpFadeDo(0.35f, () => FinishOpening(true)));
        }

        // ── Caravana em Drazyg ──
        static Vector3 CaravanBase => WorldGen.TreeDoor + new Vector3(11f, 0, -12f);
        /// <summary>
        /// The center is lifted to ground height when a generator exists; otherwise the raw base
        /// point is returned.
        /// </summary>
        Vector3 CaravanCenter() { var b = CaravanBase; return gen != null ? new Vector3(b.x, gen.Ground(b.x, b.z), b.z) : b; }
        // Ponto seguro para teleporte/spawn, um passo fora do anel da fogueira.
        Vector3 CaravanArrivalSpot() { Vector3 b = CaravanBase + new Vector3(-3.5f, 0, -3f); return gen != null ? new Vector3(b.x, gen.Ground(b.x, b.z) + 0.3f, b.z) : b; }

        // Mostra ou esconde a caravana e seus NPCs.
        void SetStaticCaravan(bool on)
        {
            // The root and each NPC are toggled separately, because the NPCs are parented to root,
            // not to caravanRoot.
            if (caravanRoot != null) caravanRoot.gameObject.SetActive(on);
            foreach (var g in caravanNpcGos) if (g != null) g.SetActive(on);
        }

        // A caravana montada em Drazyg: 2 tendas, a carroça, Toren, o Ferreiro Hask e 3
        // sobreviventes, com uma fogueira pequena de chão + luz quente + chama que bruxuleia.
        void BuildDrazygCaravan()
        {
            // Local helper that offsets from CaravanBase and drops the point onto the ground. It
            // is only called after the null check below.
            Vector3 G(float x, float z) { Vector3 p = CaravanBase + new Vector3(x, 0, z); return new Vector3(p.x, gen.Ground(p.x, p.z), p.z); }
            caravanNpcGos.Clear();
            // The NPC list is cleared even when building stops, so outside Drazyg SetStaticCaravan
            // has no NPCs to toggle.
            if (gen == null || gen.realm != Realm.Drazyg) return;
            Transform C = new GameObject("CaravanaEmDrazyg").transform; C.SetParent(root, false); caravanRoot = C;
            // a carroça
            Transform w = BigWagon(C, G(2.5f, 5.5f), null, null); w.rotation = Quaternion.Euler(0, 100, 0);
            // as duas tendas
            foreach (Vector3 tp in new[] { new Vector3(-4f, 0, 3.5f), new Vector3(5.5f, 0, -2.5f) })
            {
                Vector3 tg = G(tp.x, tp.z);
                Transform t = new GameObject("Tenda").transform; t.SetParent(C, false); t.position = tg;
                // The tent with negative x uses the first canvas color and the other tent uses the
                // second; both get a 25% darker shade.
                Color lona = tp.x < 0 ? OC("b8a07a") : OC("efe7d6");
                Color lonaS = Color.Lerp(lona, Color.black, 0.25f);
                // Six layers, each 0.4 tall and 0.54 narrower than the one below (3.2, 2.66, 2.12,
                // 1.58, 1.04, 0.5), alternate between the two shades to form a stepped roof.
                for (int k = 0; k < 6; k++) VoxelFactory.Cube(t, new Vector3(0, k * 0.4f + 0.2f, 0), new Vector3(3.2f - k * 0.54f, 0.4f, 3f),
                    k % 2 == 0 ? lona : lonaS, false, false, true, "v");
                // Poles stand at the front and back ends, at z ±1.55.
                VoxelFactory.Cube(t, new Vector3(0, 1.3f, -1.55f), new Vector3(0.12f, 2.6f, 0.12f), OC("5a3e22"), false, false, true, "v");
                VoxelFactory.Cube(t, new Vector3(0, 1.3f, 1.55f), new Vector3(0.12f, 2.6f, 0.12f), OC("5a3e22"), false, false, true, "v");
            }
            // a fogueira de chão (pedras pequenas ao redor de tocos)
            Vector3 fg = G(-0.5f, -0.5f);
            Transform f = new GameObject("FogueiraDaCaravana").transform; f.SetParent(C, false); f.position = fg;
            // Eight stones sit every 45° on a 0.9 radius around the fire.
            for (int i = 0; i < 8; i++) { float an = i / 8f * Mathf.PI * 2f;
                VoxelFactory.Cube(f, new Vector3(Mathf.Cos(an) * 0.9f, 0.15f, Mathf.Sin(an) * 0.9f), new Vector3(0.45f, 0.3f, 0.45f), OC("6a6460"), false, false, true, "v"); }
            // Two logs cross at right angles at slightly different heights.
            VoxelFactory.Cube(f, new Vector3(0, 0.2f, 0), new Vector3(1.3f, 0.22f, 0.22f), OC("4e3220"), false, false, true, "v");
            VoxelFactory.Cube(f, new Vector3(0, 0.3f, 0), new Vector3(0.22f, 0.22f, 1.3f), OC("4e3220"), false, false, true, "v");
            // The two flame cubes pass true as the first flag and false as the last, the reverse
            // of the stone and log cubes.
            VoxelFactory.Cube(f, new Vector3(0, 0.45f, 0), new Vector3(0.5f, 0.4f, 0.5f), OC("ff7a1a"), true, false, false, "v");
            VoxelFactory.Cube(f, new Vector3(0, 0.8f, 0), new Vector3(0.24f, 0.35f, 0.24f), OC("ffe08a"), true, false, false, "v");
            GameObject lg = new GameObject("LuzDaFogueira"); lg.transform.SetParent(f, false); lg.transform.localPosition = new Vector3(0, 1.2f, 0);
            // Shadows are off for this point light with a 10 m range.
            Light li = lg.AddComponent<Light>(); li.type = LightType.Point; li.color = OC("ffa04a"); li.range = 10f; li.intensity = 1.6f; li.shadows = LightShadows.None;
            // baseI matches the light's starting intensity of 1.6.
            lg.AddComponent<OpenFlicker>().baseI = 1.6f; // bruxuleia pelo OpenFlicker
            // provisões ao redor
            foreach (Vector3 cp in new[] { new Vector3(-6f, 0f, -1f), new Vector3(-5.2f, 0f, -1.7f), new Vector3(6.8f, 0f, 1.8f), new Vector3(-2.8f, 0f, 4.4f) })
                VoxelFactory.Cube(C, G(cp.x, cp.z) - C.position + new Vector3(0, 0.45f, 0), new Vector3(0.9f, 0.9f, 0.9f), OC("6b4a2a"), false, false, true, "v");
            // Toren, Hask e 3 sobreviventes sentados
            CaravanNpc("Toren", "Guia da caravana", G(-4.6f, -2.2f), TorenLook(), false, 150f,
                new[] { "Três luas atravessando as ruínas do Reino Antigo. Valeu cada passo.", "Se precisar de alguém que conhece as estradas lá de fora, é só chamar o velho Toren." });
            CaravanNpc("Ferreiro Hask", "Ferreiro da caravana", G(3.5f, -1f), HaskLook(), false, 200f,
                new[] { "A caravana fica aqui por enquanto. Se a Árvore deixar, a gente nunca mais sai de perto dela.", "Ainda tenho a bigorna na carroça. Se precisar de uma forja de verdade, vai até a de Himmelstor." });
            // The survivors sit (sit = true), while Toren and Hask stand.
            CaravanNpc(SurvNames[0], "Sobrevivente da caravana", G(-2.4f, -1.4f), SurvLook(0), true, 70f, new[] { "Às vezes eu ainda acordo achando que estou do lado de fora do Manto.", "Lá no Reino Antigo a gente dormia com um olho aberto. Aqui dá para dormir de verdade." });
            CaravanNpc(SurvNames[1], "Sobrevivente da caravana", G(0.8f, -2.4f), SurvLook(1), true, -20f, new[] { "Dizem que Lumenrael fica a oeste, num vale com cachoeiras. Um dia eu vou até lá." });
            CaravanNpc(SurvNames[2], "Sobrevivente da caravana", G(-1.2f, 1.3f), SurvLook(2), true, 180f, new[] { "Minhas runas não doem mais. Drazyg é mesmo um lugar abençoado." });
        }

        // NPC de caravana: a cada conversa diz a próxima fala da lista.
        void CaravanNpc(string name, string role, Vector3 pos, CharacterLook look, bool sit, float yaw, string[] lines)
        {
            // The NPC is parented to root rather than caravanRoot, which is why it is also tracked
            // in caravanNpcGos.
            GameObject go = new GameObject("NPC_" + name); go.transform.SetParent(root, false); go.transform.position = pos;
            Npc n = go.AddComponent<Npc>(); n.npcName = name; n.role = role;
            n.model = VoxelFactory.BuildCharacter(go.transform, look, Gui.Accent);
            CharLod.Attach(n.model);
            n.model.root.rotation = Quaternion.Euler(0, yaw, 0);
            // Seated NPCs get OpSitPose as a custom animation and keep a fixed facing.
            if (sit) { n.custom = OpSitPose; n.fixedFacing = true; }
            // The closure captures its own counter for each NPC, so the lines cycle independently.
            // With two lines, talks go 0, 1, 0, 1.
            int next = 0;
            interactables.Add(new Interactable { pos = pos, npcT = go.transform, prompt = "Falar com " + name + " (" + role + ")", radius = 3f, use = () =>
            {
                // The modulo wraps the counter around the line list.
                StopEmote(); var xl = new Dialog { title = name, color = OpWhoColor(name), text = lines[next % lines.Length] };
                next++; xl.Add("Até mais", Close).F(); dialog = xl;
            } });
            // The NPC is registered both as a general NPC and in the caravan list used by
            // SetStaticCaravan.
            npcs.Add(n); caravanNpcGos.Add(go);
        }

        static void OpSitPose(Npc n, float t)
        {
            // NPCs without a model are skipped.
            CharacterModel m = n.model; if (m == null) return;
            // A slow sine drives the breathing; it moves the hips ±0.008 and the torso ±1.5°.
            float breath = Mathf.Sin(t * 1.6f);
            // The hips drop 0.42 below their standing height to sit.
            m.hips.localPosition = new Vector3(0, m.hipsY - 0.42f + breath * 0.008f, 0);
            // Both legs swing 80° forward and splay 6° outward, mirrored on each side.
            m.legL.localRotation = Quaternion.Euler(-80f, 0, -6f);
            m.legR.localRotation = Quaternion.Euler(-80f, 0, 6f);
            m.torso.localRotation = Quaternion.Euler(12f + breath * 1.5f, 0, 0);
            m.armL.localRotation = Quaternion.Euler(-40f, 0, -10f);
            m.armR.localRotation = Quaternion.Euler(-40f, 0, 10f);
        }

        // ── Cutscenes: câmera, falas e condução do personagem ──
        static float E(float k) { return Mathf.SmoothStep(0, 1, Mathf.Clamp01(k)); }

        // Roda o roteiro e garante limpeza: câmera e controle devolvidos sempre.
        void PlayCut(IEnumerator body, Action end)
        {
            // A cutscene already running is stopped and cleaned up, but its end callback is not
            // called.
            if (cutCo != null) { StopCoroutine(cutCo); CutFinish(); }
            cutCo = StartCoroutine(CutRunner(body, end));
        }

        IEnumerator CutRunner(IEnumerator body, Action end)
        {
            cutOn = true; cutSkip = false; cutWho = null; cutLine = null; cutStartT = Time.unscaledTime;
            dialog = null; showMap = showInv = showTree = showQuests = showChar = false;
            // The override starts from the current camera pose, so the first frame does not jump.
            if (cam != null) { CameraRig.OvPos = cam.transform.position; CameraRig.OvRot = cam.transform.rotation; }
            CameraRig.Override = true;
            // The script is stepped by hand so cutSkip is checked on every step and nested
            // IEnumerator pieces run inline. An exception is logged and ends the cutscene rather
            // than leaving the camera stuck.
            while (!cutSkip)
            {
                bool more; try { more = body.MoveNext(); } catch (Exception e) { Debug.LogException(e); break; }
                if (!more) break;
                object cur = body.Current;
                if (cur is IEnumerator sub)
                {
                    // This unwraps only one level of nesting; whatever the sub-piece yields is
                    // passed on as is.
                    while (!cutSkip) { bool m2; try { m2 = sub.MoveNext(); } catch (Exception e) { Debug.LogException(e); break; } if (!m2) break; yield return sub.Current; }
                }
                else yield return cur;
            }
            // cutCo is cleared and the camera restored before the end callback runs, so that
            // callback may start another cutscene.
            cutCo = null; CutFinish();
            try { end?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        void CutFinish()
        {
            // cutDamp goes back to 0 so the next cutscene starts without smoothing unless it sets
            // its own.
            cutOn = false; cutDamp = 0; CutDriveEnd();
            CameraRig.Override = false; CameraRig.OvFov = -1;
            cutWho = cutLine = null;
            // The follow camera snaps straight behind the player rather than easing back.
            if (player != null && CameraRig.I != null) CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
        }

        void StopCut()
        {
            // Unlike a cutscene that finishes normally, this stop never calls the end callback.
            if (cutCo != null) { StopCoroutine(cutCo); cutCo = null; }
            if (cutOn) CutFinish();
        }

        IEnumerator CutWait(float s)
        {
            // The wait runs on scaled time and ends early once the cutscene is skipped.
            float t = 0; while (t < s && !cutSkip) { t += Time.deltaTime; yield return null; }
        }

        // Um plano de câmera: posição e olhar interpoláveis, suaviza se cutDamp > 0.
        IEnumerator CutShot(float dur, Func<float, Vector3> pos, Func<float, Vector3> look, float fov = -1, Action<float> tick = null)
        {
            // The FOV is applied for the whole shot; -1 is also the value CutFinish resets it to.
            float t = 0; CameraRig.OvFov = fov;
            bool first = true;
            while (!cutSkip)
            {
                // Mathf.Max guards against a zero duration. With dur 0, one frame runs at k = 0
                // and the loop then exits because t >= dur.
                float k = Mathf.Clamp01(t / Mathf.Max(0.01f, dur));
                // tick runs before the camera update, so it can change state for the same frame.
                bool stop = false; try { tick?.Invoke(k); if (cutDamp > 0) CutCamSmooth(pos(k), look(k), first); else CutCam(pos(k), look(k)); }
                catch (Exception e) { Debug.LogException(e); stop = true; }
                // Only the first frame is a hard cut when smoothing is on.
                first = false;
                if (stop || t >= dur) break;
                // The step is capped at 0.05 s, so a 0.2 s hitch advances the shot by only 0.05.
                t += Mathf.Min(Time.deltaTime, 0.05f);
                yield return null;
            }
        }

        // Suaviza posição e olhar (SmoothDamp), sem deixar a câmera abaixo do chão.
        void CutCamSmooth(Vector3 pos, Vector3 look, bool cut)
        {
            // The camera is held at least 1.2 above the ground under it.
            if (gen != null) { float g = gen.Ground(pos.x, pos.z) + 1.2f; if (pos.y < g) pos.y = g; }
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            // A hard cut resets both SmoothDamp velocities, so no leftover speed carries into the
            // new shot.
            if (cut) { cutCamV = Vector3.zero; cutLookV = Vector3.zero; CameraRig.OvPos = pos; cutLook = look; }
            else
            {
                CameraRig.OvPos = Vector3.SmoothDamp(CameraRig.OvPos, pos, ref cutCamV, cutDamp, 60f, dt);
                // The look point settles in 0.8 of the position smoothing time.
                cutLook = Vector3.SmoothDamp(cutLook, look, ref cutLookV, cutDamp * 0.8f, 60f, dt);
            }
            Vector3 d = cutLook - CameraRig.OvPos;
            // No rotation is set when the look point is within 0.01 of the camera.
            if (d.sqrMagnitude > 1e-4f) CameraRig.OvRot = Quaternion.LookRotation(d);
        }

        static void CutCam(Vector3 pos, Vector3 look) { CameraRig.OvPos = pos; Vector3 d = look - pos; if (d.sqrMagnitude > 1e-4f) CameraRig.OvRot = Quaternion.LookRotation(d); }

        /// <summary>
        /// The subtitle time is stamped in unscaled time.
        /// </summary>
        void CutSay(string who, string line) { cutWho = who; cutLine = line; cutLineT = Time.unscaledTime; }

        // Leva o personagem andando até o ponto.
        void CutDrive(Vector3 goal, float speed)
        {
            if (player == null) return;
            // Only the first drive saves the player's brain, so chained drives never save an
            // OpBrain as the brain to restore.
            if (!cutDrive) { cutPrevBrain = player.brain; cutDrive = true; }
            player.brain = new OpBrain { goal = goal, speed = speed, stop = 0.4f };
        }

        void CutDriveEnd()
        {
            if (!cutDrive) return;
            cutDrive = false;
            // A KeyboardBrain is used when no previous brain was saved.
            if (player != null) player.brain = cutPrevBrain ?? new KeyboardBrain();
            cutPrevBrain = null;
        }

        /// <summary>
        /// The head height is scaled by the player's race size.
        /// </summary>
        Vector3 PHead => player != null ? player.transform.position + Vector3.up * 1.35f * (Save.look != null ? VoxelFactory.RaceScale(Save.look) : 1f) : Vector3.zero;
        /// <summary>
        /// The head offset follows the fighter's vertical scale.
        /// </summary>
        Vector3 Head(Fighter f) => f != null ? f.transform.position + Vector3.up * 1.4f * f.transform.localScale.y : Vector3.zero;
        Vector3 Head(Npc n) => n != null ? n.transform.position + Vector3.up * 1.4f : Vector3.zero;
        // Posição de câmera atrás do personagem.
        Vector3 BehindPlayer(float back = 8f, float up = 5f)
        {
            // Without a player, the camera keeps its current override position.
            if (player == null) return CameraRig.OvPos;
            // If the facing has no flat direction, world forward is used.
            Vector3 f = Combat.Flat(player.facing).sqrMagnitude > 0.01f ? Combat.Flat(player.facing).normalized : Vector3.forward;
            return player.transform.position - f * back + Vector3.up * up;
        }
        IEnumerator CutCamp()
        {
            // The fire point stands in for a missing Toren or first survivor.
            Vector3 fire = OP(OpFire), t = opToren != null ? opToren.transform.position : fire, s = opSurv.Count > 0 && opSurv[0] != null ? opSurv[0].transform.position : fire;
            opFadeCol = Color.black;
            // The shot starts fully black; the tick below fades it in.
            opFade = 1f;
            // Plano de abertura: a câmera desce sobre a fogueira enquanto a tela clareia.
            yield return CutShot(4.4f, k => fire + new Vector3(-10f + E(k) * 4f, 9f - E(k) * 3f, -16f + E(k) * 4f),
                k => Vector3.Lerp(fire + Vector3.up, OP(0, 14f, OpMantoZ), 0.35f - E(k) * 0.25f), fov: 48f,
                tick: k => opFade = 1f - Mathf.Clamp01(k * 2f));
            // This forces the fade clear in case a skip ended the shot midway. Without a skip,
            // tick already reaches 0 at k = 0.5, about 2.2 s in.
            opFade = 0f;
            // Toren fala de perto.
            CutSay("Toren", "Acordou? Que bom. A gente sai antes do amanhecer.");
            // The camera dollies 0.5 forward while holding on Toren's head.
            yield return CutShot(3.6f, k => t + new Vector3(-1.4f, 1.7f, -3.4f + E(k) * 0.5f), k => t + Vector3.up * 1.45f, fov: 38f);
            CutSay("Toren", "Faz três luas que a gente anda nessas ruínas atrás da luz do Manto. Dizem que do outro lado existe uma árvore que protege uma terra inteira… Drazyg.");
            yield return CutShot(5f, k => t + new Vector3(1.6f, 1.6f, -3.2f + E(k) * 0.4f), k => t + Vector3.up * 1.4f, fov: 38f);
            CutSay(SurvNames[0], "E se for só história, Toren?");
            yield return CutShot(2.8f, k => s + new Vector3(1.8f, 1.1f, -1.8f), k => s + Vector3.up * 0.9f, fov: 36f);
            CutSay("Toren", "Então a gente morre andando, e não esperando. Forasteiro: fala com o Hask. Ninguém sai daqui sem uma arma na mão.");
            // o olhar passa de Toren para a forja do Hask
            yield return CutShot(4.4f, k => t + new Vector3(-1.8f, 1.7f, -3f), k => Vector3.Lerp(t + Vector3.up * 1.4f, OP(OpForge) + Vector3.up, E(k) * 0.6f), fov: 40f);
            // Passing null clears the subtitle before the hand-back shot.
            CutSay(null, null);
            if (player != null) player.sitting = false;
            // The start is captured once, while BehindPlayer and PHead are read again each frame,
            // so the camera eases onto the player even if the player moves.
            Vector3 from = CameraRig.OvPos;
            yield return CutShot(1.3f, k => Vector3.Lerp(from, BehindPlayer(), E(k)), k => Vector3.Lerp(OP(OpForge) + Vector3.up, PHead, E(k)));
        }
    }
}
