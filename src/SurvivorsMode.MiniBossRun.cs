/*
 * Runs the minichief side of a horde run together with the run lifecycle and the map picker. Enter
 * prepares the world and a menu map, StartRun resets every per-run value, spawns the player and
 * opens the first stage, Update ticks each subsystem per frame while in play, and Exit tears the
 * run down and restores what Enter hid. Minichiefs live in the minis set: UpdateMiniBosses counts
 * miniTimer down and calls SpawnMiniBoss, which enlarges, crowns and rings the fighter through
 * MakeMiniLook; MiniBossDown removes it and scatters loot, and DrawMiniBossBar shows the nearest
 * one. Awake subscribes to Fighter events that OnDestroy must remove, and ClearRun has to run
 * before a new run starts so old fighters, orbs and weapons are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Modo de horda estilo survivors: mapas com 3 etapas cronometradas, minichefes, chefe
    // e dificuldade escalonada.
    public partial class SurvivorsMode : MonoBehaviour
    {
        /// <summary>
        /// In the editor the mode is always available, even when Released is false.
        /// </summary>
        public static bool Available => Released || Application.isEditor;
        // Ligado sempre que uma partida está rodando.
        public static bool Active => I != null && I.running;
        // Runs que conduzem o mundo: Survivors, mundo livre ou Bravanix.
        public static bool Live => WorldMode.Active || Active || BravanixMode.Active;

        /// <summary>
        /// Only empties the set; the fighters themselves are destroyed elsewhere. The 100 means the
        /// first minichief can appear only after 100 seconds of counted play, because the timer
        /// only drops inside UpdateMiniBosses.
        /// </summary>
        private void ResetMinis() { minis.Clear(); miniTimer = 100f; }
        /// <summary>
        /// A null fighter is never a minichief.
        /// </summary>
        private bool IsMiniBoss(Fighter f) => f != null && minis.Contains(f);

        // ---------- minichefes: chefão de verdade sorteado entre as etapas ----------
        // Respawna ao redor do player (Overtime: a cada 70s) e aparece com anúncio na tela + pilar.
        // Puro tempero da horda: NUNCA afeta a regra de vitória (só a etapa resolve).
        private void UpdateMiniBosses(float dt, Vector3 pp)
        {
            // limpa os que já saíram de cena (morte tratada no MiniBossDown)
            minis.RemoveWhere(f => f == null || !f.IsAlive);
            // Returning before the decrement freezes miniTimer while the main boss lives, so the
            // countdown resumes where it stopped once the boss falls.
            if (bossCalled && !bossDown) return;            // sem minichefe durante o chefe principal
            miniTimer -= dt;
            // At the cap the timer keeps sinking below zero, so a new minichief spawns on the
            // first frame after one of the two dies.
            if (miniTimer > 0f || minis.Count >= 2) return;   // no máximo dois minichefes ao mesmo tempo
            // The ternary binds before the addition: Overtime gives a fixed 70 s, otherwise 115
            // plus up to 30, so the normal gap is 115 to 145 s.
            miniTimer = Overtime ? 70f : 115f + (float)rng.NextDouble() * 30f;
            // SpawnOrigin decides the centre; SpawnMiniBoss uses it both to place the fighter and
            // to word the direction in the announcement.
            SpawnMiniBoss(SpawnOrigin(pp));
        }
        private void SpawnMiniBoss(Vector3 pp)
        {
            // carrasco de verdade sorteado do pool de elite (ou um monstro comum, se vazio)
            MonsterDef def = elitePool.Count > 0 ? elitePool[rng.Next(elitePool.Count)] : PickMob();
            // The timer was already reset, so a failed pick waits a whole interval before trying
            // again.
            if (def == null) return;
            Vector3 sp = ArrivePos(pp, 46f, 56f);
            // Level is three above the normal mob level plus the stage: MobLevel 10 on stageLevel
            // 1 gives 14. The last argument grows with CoopHp, so co-op sessions get a larger
            // value.
            Fighter f = SpawnMob(def, MobLevel + 3 + stageLevel, sp, 8.5f * CoopHp);
            f.damageMult *= 1.25f;                          // pressão de verdade
            // Max keeps any higher resistance the monster already had.
            f.knockResist = Mathf.Max(f.knockResist, 0.8f); // não vira pinball
            MakeMiniLook(f);
            minis.Add(f);
            Fx.Pillar(f.transform.position, MiniCol, 26f, 2.6f, 1.2f);
            // The direction is taken from the spawn origin to the spawn point and worded relative
            // to the camera by DirWord.
            Announce("UM MINICHEFE SE APROXIMA!", f.displayName + "  •  " + DirWord(sp - pp), MiniCol, 3f, 13, .9f, .8f);
        }
        private void MakeMiniLook(Fighter f)
        {
            // Without a model there is nothing to scale or decorate, so the fighter stays
            // unchanged.
            if (f == null || f.model == null) return;
            // The prefix check stops a second call from stacking the label twice.
            if (!f.displayName.StartsWith("Minichefe")) f.displayName = "Minichefe: " + f.displayName;
            // fica BEM maior: corpo e raio da área de colisão.
            f.model.root.localScale = Vector3.one * MiniScale;
            f.bodyRadius *= MiniScale;
            // coroa dourada na cabeça
            if (f.model.head != null)
            {
                // Parenting the crown to the head makes it follow the head's animation.
                Transform crown = VoxelFactory.Pivot(f.model.head, new Vector3(0f, .42f, 0f), "CoroaDoMinichefe");
                // Five spikes sit 72 degrees apart on a 0.2 radius; odd indexes are 0.1 taller,
                // giving alternating points.
                for (int i = 0; i < 5; i++)
                {
                    float a = i / 5f * Mathf.PI * 2f;
                    var sp = VoxelFactory.Cube(crown, new Vector3(Mathf.Cos(a) * .2f, .08f, Mathf.Sin(a) * .2f),
                        new Vector3(.07f, .22f + (i % 2) * .1f, .07f), MiniCol, shadow: true, col: false, tag: "v");
                    // The tilt follows the spike's angle, so each one leans away from the centre:
                    // for i = 0 the spike sits at +x and rotates -18 degrees about z, pushing its
                    // tip outward along +x.
                    sp.transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 18f, 0f, -Mathf.Cos(a) * 18f);
                }
                // A flat band across the spike bases ties the crown together.
                VoxelFactory.Cube(crown, Vector3.zero, new Vector3(.48f, .06f, .48f),
                    VoxelFactory.Hex("e8b84a"), shadow: false, col: false, tag: "v");
            }
            // anel de quem manda rodando no chão (gira junto com o minichefe)
            Transform ring = VoxelFactory.Pivot(f.transform, new Vector3(0f, .08f, 0f), "AnelDoMinichefe");
            // Twelve blocks 30 degrees apart on a 1.4 radius; indexes 0, 3, 6 and 9 are white,
            // marking four quarter points.
            for (int i = 0; i < 12; i++)
            {
                float a = i / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a) * 1.4f, 0f, Mathf.Sin(a) * 1.4f),
                    new Vector3(.22f, .06f, .22f), i % 3 == 0 ? Color.white : MiniCol,
                    shadow: true, col: false, tag: "v");
            }
            // o anel gira sozinho
            ring.gameObject.AddComponent<SurvSpin>().speed = 70f;
        }
        // Derrotado: chuva de orbes, cristais, materiais e um equipamento por jogador.
        private void MiniBossDown(Fighter victim, Vector3 p)
        {
            // Removing first keeps the set exact even before the next prune in UpdateMiniBosses.
            minis.Remove(victim);
            // saraivada de orbes ao redor — infla o nível
            for (int i = 0; i < 14; i++)
                DropOrb(p + Random.insideUnitSphere * 3.2f, 6 + stageLevel * 3, false);
            DropOrb(p + Vector3.left * 1.2f, 0, true);                // raridade rara
            DropCrystalsFor(victim, p, false);
            DropMats(p + Vector3.forward * 1.3f, 10 + stageLevel * 4);        // o próprio minichefe
            DropMats(p + Vector3.back * 1.3f, 6);                             // a guarda dele
            // um equipamento por jogador, em círculo ao redor
            int gear = Mathf.Max(1, Mathf.RoundToInt(CoopCount));
            for (int i = 0; i < gear; i++)
            {
                // Drops are spaced evenly on a 2-unit circle: two players get opposite points,
                // three get points 120 degrees apart.
                float a = i * Mathf.PI * 2f / gear;
                DropGear(p + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 2f, 1);
            }
            Fx.Shake(.4f, .35f);
            Fx.Burst(p + Vector3.up * 1.5f, MiniCol, 30, 9f, .16f, .8f, 4f, .6f);
            Announce("MINICHEFE DERROTADO!", "pegue o equipamento que ele deixou", MiniCol, 2.4f, 33, .9f, 1f);
        }
        /// <summary>
        /// Draws the health bar of the closest living minichief only.
        /// </summary>
        private void DrawMiniBossBar(float W)
        {
            if (player == null || minis.Count == 0) return;
            // Starting best at 90 makes 90 flat units the cutoff; anything farther never becomes
            // near.
            Fighter near = null; float best = 90f;
            Vector3 pp = player.transform.position;
            foreach (var m in minis)
            {
                if (m == null || !m.IsAlive) continue;
                // The flattened offset ignores height, so a minichief above or below still counts
                // by ground distance.
                float d = Combat.Flat(m.transform.position - pp).magnitude;
                if (d < best) { best = d; near = m; }
            }
            if (near == null) return;                        // longe demais: nada na tela
            float y = (boss != null && boss.IsAlive) ? 252f : 196f;   // empilha abaixo da barra do principal
            Rect r = new Rect(W / 2f - 230f, y, 460f, 12f);
            Gui.RoundRect(new Rect(r.x - 12f, r.y - 26f, r.width + 24f, 46f), new Color(.04f, .03f, .05f, .72f), 10f);
            Gui.Text(new Rect(r.x, r.y - 25f, r.width, 22f), near.displayName, 15, new Color(1f, .75f, .45f), TextAnchor.MiddleCenter, 2);
            // Fill is the hp fraction, e.g. 300 of 1200 shows a quarter bar.
            Gui.Bar(r, near.hp / near.maxHp, MiniCol, new Color(.12f, .06f, .03f, .85f));
        }
        private string DirWord(Vector3 to)
        {
            // Camera forward is the reference, so the words match what the player sees on screen.
            Vector3 fwd = cam != null ? Combat.Flat(cam.transform.forward) : Vector3.forward;   // rig segue o player
            to = Combat.Flat(to);
            // A near-zero forward or offset has no usable angle, so a neutral word is returned.
            if (fwd.sqrMagnitude < 0.01f || to.sqrMagnitude < 0.01f) return "chegando";
            // The signed angle around up is positive to the right of forward, which is how the
            // sign picks the side below.
            float ang = Vector3.SignedAngle(fwd.normalized, to.normalized, Vector3.up);
            // Three bands: within 45 degrees is front, beyond 135 is behind, and the two 90-degree
            // side sectors split by sign, so an offset at 90 degrees reads as right.
            if (Mathf.Abs(ang) < 45f) return "pela frente";
            if (Mathf.Abs(ang) > 135f) return "por trás";
            return ang > 0f ? "pela direita" : "pela esquerda";
        }
        /// <summary>
        /// A short run halves the stage to 300 s.
        /// </summary>
        public float StageTime => runShort ? 300f : 600f;   // etapa (curta testa rápido)
        // metade do palco conforme a duração da run
        private static float HalfFor(bool shortRun) => shortRun ? 250f : 560f;
        // fator de área do palco em relação ao palco curto
        public static float AreaK => MapHalf * MapHalf / 62500f;
        /// <summary>
        /// AreaK is MapHalf squared over 250 squared, the short map's area, so the long map with
        /// half 560 gives about 5.02 and AK(10) returns 50.
        /// </summary>
        private static int AK(int n) => Mathf.RoundToInt(n * AreaK);
        /// <summary>
        /// Online, input follows InRunState; offline it also locks outside St.Play or while paused.
        /// </summary>
        public bool InputLocked => !running || (NetOn ? !InRunState : st != St.Play || paused);

        private void Awake()
        {
            I = this;
            Fighter.Died += OnDied; Fighter.HitDealt += OnHitDealt;
            gameObject.AddComponent<SurvivorsNetPump>();
        }
        protected void OnDestroy() { NetShutdown(true); Fighter.Died -= OnDied; Fighter.HitDealt -= OnHitDealt; if (I == this) I = null; }

        /// <summary>
        /// Leaves the mode in St.Select with a menu map built; play begins only when StartRun is
        /// called.
        /// </summary>
        public void Enter(Camera c)      // BravanixMode também inicia o Survivors dentro da run
        {
            cam = c;
            running = true;
            Fighter.RuneFxScale = 1.8f;                              // mais ênfase nos efeitos à distância
            st = St.Select; paused = false;
            MatchManager.I?.Abort();                             // Bravanix/Survivors não podem rodar ao mesmo tempo
            KeyboardBrain.ThirdPerson = false;
            KeyboardBrain.AutoRun = false;
            KeyboardBrain.MoveOnly = false;
            LoadBagChoice();
            LoadProgress();
            LoadMapChoice();
            // The saved menu choices become the run's starting map, difficulty and length.
            runMap = selMap;
            runDiff = selDiff;
            runShort = selShort;
            mapPickOpen = false;
            // Offline, StartRun later draws a fresh random seed, so its rebuild check compares
            // against this menu seed.
            mapSeed = OfflineSeed;
            // esconde os mapas soltos do jogo
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
            if (Storm.I != null) Storm.I.gameObject.SetActive(false);
            Background.I?.SetWorldMode(true);
            Sfx.PlayMusic(Music.Forest);
            root = new GameObject("Survivors").transform;
            phase = PhaseOfMap(runMap);
            stageLevel = 0;
            BuildMap();
            // One unit of margin keeps the bounds just inside the map edge.
            GameBounds.Half = MapHalf - 1f;
            GameBounds.MinY = -6f;
            // These delegates capture this instance; Exit replaces the bounds through SetArena.
            GameBounds.GroundAt = (x, z) => GroundY(x, z);
            GameBounds.Recover = pos => SafeGround(pos);
            var rig = CameraRig.I;
            if (rig != null) { rig.showcase = true; rig.showcasePoint = Vector3.zero; rig.showcaseDist = 14f; rig.showcaseOffset = new Vector3(0f, 2f, 0f); }
        }
        private void StartRun(int ci)
        {
            // Clamping keeps a stale or out-of-range saved index inside Chars.
            charIndex = Mathf.Clamp(ci, 0, Chars.Length - 1);
            PlayerPrefs.SetInt(PrefLast, charIndex);
            int wp = Char.weapon; chosenWeapon = wp;
            plvl = 1; xp = 0; xpNeed = 5; kills = 0; bankedKills = 0; runClock = 0f; pickupR = 4.5f; xpMult = 1f;
            areaMult = Char.area;
            shotCount = 0; passiveTimer = 2f; wasBusy = false;
            ClearRun();
            run.Reset();
            pendingChestRewards = 0;
            Time.timeScale = 1f; paused = false;
            // Offline gets a new seed per run, from 1 to 999999 since the integer Range excludes
            // its top; online keeps the host's seed so every player builds the same map.
            if (!NetOn) { mapSeed = UnityEngine.Random.Range(1, 1000000); mySlot = 0; }
            runMap = Mathf.Clamp(runMap, 0, MapCount - 1);
            runDiff = Mathf.Clamp(runDiff, 0, 2);
            if (!NetClient) runShort = selShort;   // escolha no submenu (convidado usa o do host)
            newMapUnlocked = -1;
            mapPickOpen = false;
            int needPhase = PhaseOfMap(runMap);
            // The map is rebuilt only when phase, stage, seed, size or theme no longer match what
            // is built, so replaying the same setup skips BuildMap.
            if (phase != needPhase || stageLevel != 0 || builtSeed != mapSeed || MapHalf != HalfFor(runShort) || builtTheme != BagTheme)
            {
                phase = needPhase; stageLevel = 0;       // troca de mapa/dificuldade/tema: reconstrói de fato
                BuildMap();
            }
            weapons.Clear();
            runes.Clear();
            stats.Clear(); statPw.Clear();
            crystalSlots.Clear();
            ResetBlessings();
            ResetGear();
            // Every per-run system is reset before the player exists, so nothing from the last run
            // leaks into the new character.
            classLv = 1; classPw = 1f; pendingLevels = 0; magnetAll = false; essBanked = 0; essRun = 0; ResetCombo(); ResetPassiveState(); ResetRevive(); ResetBeyond(); BagResetRun(); usedBosses.Clear();
            myKills = 0; lastScore = 0; rankSubmitted = false; rankOpen = false;
            ResetDamageRank();
            BeginCharXp();
            // The player spawns after the map exists and before BeginStage, which then has a
            // player to work around.
            SpawnPlayer(wp);
            BeginStage();
            st = St.Play;
            BeginSurvCamera(true);
            ShowStageIntro(ModeTitle + (NetOn ? "  •  ONLINE" : "") + "  •  " + DiffTag);
        }
        public void Exit()
        {
            // A second Exit call does nothing.
            if (!running) return;
            if (player != null && st != St.Select) RunEnded();    // saiu no meio = derrota
            NetShutdown(true);
            Time.timeScale = 1f;
            EndSurvCamera();
            ClearRun();
            // Destroying root removes everything the run parented under it, including the player.
            if (root != null) Destroy(root.gameObject);
            root = null; mapRoot = null; running = false;
            Fighter.RuneFxScale = 1f;                        // outros modos voltam ao normal
            // Restores the bounds Enter replaced with the map's own.
            GameBounds.SetArena();
            // restaura os mapas escondidos ao entrar
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
            // tira os alvos de câmera (viravam refs mortas)
            if (CameraRig.I != null) { CameraRig.I.follow = null; CameraRig.I.targets.Clear(); }
            // The callback fires last, after the world is back to its normal state.
            onExit?.Invoke();
        }
        private void ClearRun()
        {
            // Null entries are skipped because destroyed fighters can linger in the list between
            // prunes.
            foreach (var f in fighters)
                if (f != null) Destroy(f.gameObject);
            fighters.Clear();
            foreach (var o in orbs) if (o.t != null) Destroy(o.t.gameObject);
            orbs.Clear();
            foreach (var w in weapons) w.Dispose();
            weapons.Clear();
            ClearCrystalOrbit();
            ClearAuras();
            ResetPassiveState();
            ResetRevive();
            ResetBeyond();
            ClearChests();
            ClearSlashes();
            ClearFountains();
            ClearShrines();
            ResetMinis();
            ClearCamps();
            BagResetRun();
            chestPick = false; shrinePick = false;
            NetClearRun();
            // Stops any Invoke or coroutine this component still has queued from the run.
            CancelInvoke(); StopAllCoroutines();
            player = null; boss = null;
        }
        private void SpawnPlayer(int weaponId)
        {
            // Parenting under root lets Exit remove the player along with the map.
            var go = new GameObject("SurvivorPlayer"); go.transform.SetParent(root, true);
            go.transform.position = StartPos();
            var f = go.AddComponent<Fighter>();
            f.isHuman = true; f.humanIndex = 0; f.isLocal = true;
            var look = Char.NewLook();
            // The player takes team 0 and its colour.
            f.Init(Char.name, 0, MatchManager.TeamColors[0], look, weaponId, new SurvivorBrain(), false, false);
            f.facing = Vector3.forward;
            player = f; fighters.Add(f);
            HookPlayer(f);
            // Stats are applied first so the refill below uses the final maxHp.
            ApplyStats();
            player.hp = player.maxHp;
        }
        private void Update()
        {
            if (!running) return;
            NetUpdate();
            // Menu states only handle online keys, so the world does not advance behind a menu.
            if (st == St.Select || st == St.Online || st == St.Joining || st == St.Lobby) { UpdateOnlineKeys(); return; }   // nos menus o humano não anda
            UpdateSurvCamera();
            UpdateChestAnim();
            // Escape toggles pause; time is frozen only offline, since online play keeps running
            // for the others.
            if (InputUtil.KeyDown(AVKey.Escape)) if (st == St.Play || (NetOn && st == St.Ghost)) { paused = !paused; if (!NetOn) Time.timeScale = paused ? 0f : 1f; }
            // Online runs take a separate update path and skip everything below.
            if (NetOn) { UpdateOnline(); return; }
            if (st != St.Play || paused) return;
            float dt = Time.deltaTime;
            // Both clocks advance only in unpaused play.
            runClock += dt; stageClock += dt;
            if (player == null) return;
            Vector3 pp = player.transform.position;
            HoldAtmosphere(pp);
            // Regen is a fraction of maxHp per second: regen 0.01 with 200 maxHp heals 2 hp/s,
            // capped at maxHp.
            if (regen > 0f && player.hp < player.maxHp) player.hp = Mathf.Min(player.maxHp, player.hp + player.maxHp * regen * dt);
            // During finalCalm both regular spawns and minichiefs stop.
            if (!finalCalm) UpdateSpawns(dt, pp);
            UpdateHordeMonsters(pp);
            if (Bagunca) BagMobTick(dt);
            if (!finalCalm) UpdateMiniBosses(dt, pp);
            UpdateTowers(dt, pp);
            UpdateOrbs(dt, pp);
            // Each weapon gets its index and the count so orbiting weapons can space themselves.
            for (int i = 0; i < weapons.Count; i++)
            {
                weapons[i].UpdateOrb(i, weapons.Count, dt);
                weapons[i].Tick(dt);
            }
            UpdateCrystalOrbit(dt);
            UpdateSlashes(dt);
            UpdateFountains(dt);
            UpdateShrines(dt, pp);
            UpdateShield(dt);
            UpdateUlt(dt);
            UpdateCombo(dt);
            UpdateBeyond(dt, pp);
            TryOpenFinalChoice();
            UpdateAltar(pp);
            UpdateChests(pp);
            UpdatePassive(dt);
            TrackBasic();
            // Phase 2 adds the storm hazard and phase 3 the ice fall; other phases have none.
            if (phase == 2) UpdateStorm(dt, pp);
            else if (phase == 3) UpdateIceFall(dt, pp);
            // Drops fighters destroyed during this frame.
            fighters.RemoveAll(f => f == null);
        }
        // reconhece o início de um ataque básico puro (sem habilidade nem Poder) do player
        private void TrackBasic()
        {
            if (player == null) return;
            bool busy = player.Busy;
            var cmd = player.cmd;
            // Only a pure basic press counts; any skill or ult flag set on the same command rules
            // it out.
            if (busy && !wasBusy && cmd.basic && !cmd.skill1 && !cmd.skill2 && !cmd.ult)
                if (player.weapon == null || !player.weapon.Ulting) OnPlayerBasic();
            wasBusy = busy;
        }
        private void DrawMapCard(Rect r, int m, bool open, bool sel, bool hover)
        {
            // A locked map is drawn in neutral grey instead of its colour.
            var col = open ? MapColors[m] : new Color(.45f, .45f, .5f);
            // The glow alpha pulses between 0.23 and 0.47 on unscaled time, so it keeps moving
            // while the game is paused.
            if (sel) Gui.SoftGlow(r, new Color(col.r, col.g, col.b, .35f + .12f * Mathf.Sin(Time.unscaledTime * 3f)), 16f);
            // A hovered, open, unselected card lifts 4 pixels.
            if (hover && !sel && open) r.y -= 4f;
            Gui.RoundRect(new Rect(r.x + 3f, r.y + 7f, r.width, r.height), new Color(0f, 0f, 0f, .4f), 18f);
            Gui.VGrad(r, new Color(.08f, .10f, .16f, .97f), new Color(.03f, .04f, .07f, .97f), 18f);
            DrawMapArt(new Rect(r.x + 10f, r.y + 10f, r.width - 20f, 200f), m, open);
            Gui.RoundFrame(r, new Color(col.r, col.g, col.b, sel ? 1f : hover ? .8f : .4f), sel ? 3f : 1.5f, 18f);

            Diamond(new Vector2(r.center.x, r.y + 210f), 8f, new Color(col.r, col.g, col.b, sel ? 1f : .6f));
            Icon(new Rect(r.x + 22f, r.y + 230f, 26f, 26f), MapIconIds[m], col);
            // A locked map hides its name.
            Gui.TextFit(new Rect(r.x + 56f, r.y + 226f, r.width - 76f, 34f), open ? MapNames[m] : "???",
                25, open ? Color.white : new Color(1f, 1f, 1f, .55f), TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(r.x + 56f, r.y + 258f, r.width - 76f, 20f), "Mapa " + (m + 1) + "  •  3 etapas",
                14, new Color(col.r, col.g, col.b, .85f), TextAnchor.MiddleLeft, 1);

            if (open)
            {
                float ty = r.y + 290f;
                foreach (var t in MapTraits[m])
                {
                    Diamond(new Vector2(r.x + 30f, ty + 11f), 4f, col);
                    Gui.TextFit(new Rect(r.x + 44f, ty, r.width - 64f, 22f), t, 15, new Color(1f, 1f, 1f, .82f), TextAnchor.MiddleLeft, 1);
                    ty += 28f;
                }
                // coroas das dificuldades vencidas no mapa (progresso por mapa, independente)
                int diff = MapBest(m);
                float cy = r.yMax - 46f, cx0 = r.center.x - 51f;
                for (int i = 0; i < 3; i++)
                {
                    var cr = new Rect(cx0 + i * 34f + 5f, cy, 24f, 24f);
                    bool on = diff > i;
                    Icon(cr, "crown", on ? DiffColors[i] : new Color(1f, 1f, 1f, .14f));
                }
                Gui.Text(new Rect(r.x, r.yMax - 22f, r.width, 16f), diff > 0 ? "vencido no " + DiffNames[diff - 1] : "ainda não vencido",
                    12, new Color(1f, 1f, 1f, .5f), TextAnchor.MiddleCenter, 0);
            }
            else
            {
                Gui.RoundRect(new Rect(r.x + 24f, r.y + 300f, r.width - 48f, 80f), new Color(0f, 0f, 0f, .35f), 12f);
                Icon(new Rect(r.center.x - 14f, r.y + 310f, 28f, 28f), "shield", new Color(1f, .6f, .45f));
                Gui.TextFit(new Rect(r.x + 30f, r.y + 344f, r.width - 60f, 26f),
                    "Vença " + MapNames[Mathf.Max(0, m - 1)] + " para liberar", 16, new Color(1f, .75f, .6f),
                    TextAnchor.MiddleCenter, 1);
            }
        }
        // Arte de capa de cada mapa, desenhada em IMGUI (escurecida enquanto o mapa está fechado).
        private static void DrawMapArt(Rect a, int m, bool open)
        {
            if (Bagunca) { BagMapArt(a, m, open); return; }         // Bagunça: cor = bioma sorteado
            // cada mapa carrega um tema (floresta/castelo/montanha)
            Color sky, far, mid, wood, near, prop, glow;
            // Maps 0 and 1 have their own palettes; any other index falls through to the mountain
            // one.
            if (m == 0) { sky = H("8ac8ff"); far = H("9adca0"); mid = H("5cc878"); wood = H("8a5a36"); near = H("4fae66"); prop = H("6b4a2c"); glow = H("f2e0a8"); } // floresta
            else if (m == 1) { sky = H("f0c070"); far = H("ffe0a0"); mid = H("c08a50"); wood = H("d6a060"); near = H("e0c07a"); prop = H("e0a070"); glow = H("ffd068"); } // castelo
            else { sky = H("ff8a66"); far = H("e0526e"); mid = H("b83254"); wood = H("f6b85c"); near = H("eef6ff"); prop = H("ffe8f0"); glow = H("8ae0ff"); } // montanha
            // A locked map darkens most layers toward black and fades the sun and particles.
            if (!open)                                       // fechado: tudo escurecido
            {
                float fade = .25f;
                sky = Color.Lerp(sky, Color.black, .75f);
                far = Color.Lerp(far, Color.black, .75f);
                mid = Color.Lerp(mid, Color.black, .8f);
                wood = Color.Lerp(wood, Color.black, .82f);
                near = Color.Lerp(near, Color.black, .8f);
                prop = new Color(1f, 1f, 1f, fade);
                glow = new Color(1f, 1f, 1f, .1f);
            }
            Gui.VGrad(a, sky, far, 12f);
            Gui.RoundRect(new Rect(a.xMax - 86f, a.y + 22f, 40f, 40f), prop, 20f);
            float gy = a.yMax - 54f;
            // Four peaks built from six stacked strips that narrow from 120 to 14 pixels; the top
            // two strips are snow and the third is a lighter blend.
            if (m == 2)                                      // montanhas
            {
                float[] mx = { .08f, .3f, .55f, .78f }, mh = { 90f, 130f, 105f, 120f };
                for (int t = 0; t < mx.Length; t++)
                {
                    float cx = a.x + a.width * mx[t], w = mh[t];
                    for (int s = 0; s < 6; s++)              // montanha com neve (em degraus)
                    {
                        // Each strip is w/6 tall and rises by the same step, so a 120-tall peak
                        // climbs in 20-pixel steps.
                        float wd = Mathf.Lerp(120f, 14f, s / 5f), sy = gy - w * s / 6f;
                        Gui.Rect(new Rect(cx - wd / 2f, sy - w / 6f, wd, w / 6f + 1f), s >= 4 ? H("eef6ff") : (s == 3 ? Color.Lerp(mid, Color.white, .6f) : mid));
                    }
                }
                // Nine pines spread evenly across the width, each three tiers narrowing by 4
                // pixels a side.
                for (int t = 0; t < 9; t++)                  // bosques de pinheiros
                {
                    float cx = a.x + 14f + t * (a.width - 28f) / 8f;
                    for (int s = 0; s < 3; s++) Gui.Rect(new Rect(cx - (14 - s * 4), gy + 4f - s * 9, (14 - s * 4) * 2, 10f), near);
                    Gui.Rect(new Rect(cx - 5f, gy - 24f, 10f, 4f), Color.white);   // neve na ponta
                }
            }
            else if (m == 1)                                 // castelo: pilares, arcos e bandeira
            {
                Gui.Rect(new Rect(a.x + 30f, gy - 70f, 90f, 70f), mid);                    // pilar esq.
                Gui.Rect(new Rect(a.x + 22f, gy - 74f, 106f, 8f), Color.Lerp(mid, Color.white, .25f));
                Gui.Rect(new Rect(a.x + a.width - 150f, gy - 50f, 70f, 50f), mid);          // pilar dir.
                // Four arches 100 pixels apart, alternating between two shades.
                for (int t = 0; t < 4; t++)                  // arcos
                    Gui.RoundRect(new Rect(a.x - 30f + t * 100, gy - 22f, 160f, 60f), Color.Lerp(wood, near, t % 2 == 0 ? 0 : .5f), 30f);
                Gui.Rect(new Rect(a.x + a.width * .55f, gy - 46f, 10f, 46f), H("3a2418"));  // bandeira
                Gui.Rect(new Rect(a.x + a.width * .55f - 12f, gy - 34f, 10f, 6f), H("3a2418"));
                Gui.Rect(new Rect(a.x + a.width * .55f - 12f, gy - 44f, 6f, 14f), H("b8202a"));
            }
            else                                             // morros e copas de árvore
            {
                // morros largos e baixos
                for (int t = 0; t < 4; t++)
                    Gui.RoundRect(new Rect(a.x - 40f + t * 110, gy - 46f, 170f, 90f), mid, 45f);
                // Four trees spread evenly between 30-pixel margins, each a trunk, a crown and a
                // lighter top.
                for (int t = 0; t < 4; t++)                  // copas de árvore arredondadas
                {
                    float cx = a.x + 30f + t * (a.width - 60f) / 3f;
                    Gui.Rect(new Rect(cx - 7f, gy - 60f, 14f, 64f), wood);      // tronco
                    Gui.RoundRect(new Rect(cx - 36f, gy - 104f, 72f, 54f), wood, 18f);
                    Gui.RoundRect(new Rect(cx - 24f, gy - 124f, 48f, 30f), Color.Lerp(wood, glow, .35f), 14f);
                }
            }
            Gui.Rect(new Rect(a.x, gy, a.width, a.yMax - gy - 8f), near);                  // chão
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), near, 8f);
            // Six particles: on the mountain they fall down the full art height, on other maps
            // they drift along the ground in three rows.
            float tw = Time.unscaledTime;                    // partículas (neve no cume, brilho rasante nos outros)
            for (int i = 0; i < 6; i++)
            {
                // Repeat wraps the position back to the left edge once it passes the width.
                float px = a.x + Mathf.Repeat(i * 61f + tw * (m == 2 ? 14f : 6f), a.width - 6f);
                float py = m == 2 ? a.y + Mathf.Repeat(i * 37f + tw * 22f, a.height - 20f) : gy + 10f + (i % 3) * 10;
                Gui.Rect(new Rect(px, py, 3f, 3f), new Color(glow.r, glow.g, glow.b, open ? .85f : .1f));
            }
        }
    }
}
