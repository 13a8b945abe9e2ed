/*
 * Boots the client and runs its whole front end from one MonoBehaviour. Awake picks the process
 * role (bot runner, world server or player client), builds the camera, arena, match, network and
 * mode components, and wires their exit callbacks back to a single screen field. Each frame,
 * Update animates the menu campfire and the 3D preview character. OnGUI dispatches on the screen
 * to the matching draw method. Screen changes are normally paired with ShowPreview, so callers
 * assign screen first and then call it. When the game hall is opened from the world, the arena
 * profile's look is swapped for the world hero's and backed up in player prefs until it is
 * restored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace SelvaNex
{
    public class GameRoot : MonoBehaviour
    {
        /// <summary>
        /// Screen that the customization screen's save button returns to. The arena menu and the
        /// hall each set it before switching to Customize.
        /// </summary>
        Screen2 customizeReturn;
        WorldMode world;
        SurvivorsMode survivors;
        BravanixMode bravanix;
        RaceMode race;
        PartyMode party;
        FpsMode fps;
        GameHall hall;
        /// <summary>
        /// True while the arena menu was reached through the hall's offline arena option. The
        /// menu's back button then reopens the hall instead of going to the character list.
        /// </summary>
        bool arenaFromHall;
        Camera cam;
        MatchManager match;
        bool showControls;
        /// <summary>
        /// Delegate passed to Options.Draw that opens the controls panel. It is created on first
        /// use and cached, so OnGUI does not build a new closure on every event.
        /// </summary>
        System.Action optShowControls;
        /// <summary>
        /// Match pause flag, toggled by Escape or the pad start button during a match. Fx is frozen
        /// along with it only when not online.
        /// </summary>
        bool paused;
        /// <summary>
        /// Root of the menu preview character. RebuildPreview destroys and recreates it, and it
        /// stays null whenever no preview is shown.
        /// </summary>
        Transform previewRoot;
        /// <summary>
        /// Child pivot of previewRoot that carries the sideways pose and the mouse-drag spin. This
        /// leaves previewRoot free to be moved between seat and standing spot and turned toward the
        /// campfire.
        /// </summary>
        Transform previewHolder;
        /// <summary>
        /// Extra yaw in degrees that dragging adds on top of the holder's base 205. It is reset to
        /// 0 when the campfire entrance starts.
        /// </summary>
        float previewYaw;
        bool previewDrag;
        CharacterModel previewModel;
        /// <summary>
        /// Seconds left in the weapon flourish pose. DoFlourish sets it to 0.7, and Update counts
        /// it down in unscaled time.
        /// </summary>
        float previewTimer;
        NetGame net;
        public const string GameName = "Draziland";
        /// <summary>
        /// First stage of the two-click character deletion. It is cleared whenever another slot is
        /// picked.
        /// </summary>
        bool confirmDelete;
        /// <summary>
        /// Shared height and font size of the standard menu buttons. The character list also uses
        /// BtnH to offset its first slot row.
        /// </summary>
        const float BtnH = 52f;
        const int BtnF = 18;

        // Salão de Jogos aberto de dentro do mundo
        bool hallFromWorld;
        /// <summary>
        /// Whether the world connection was online when the hall opened from the world. If it is
        /// offline on return, the connection counts as lost.
        /// </summary>
        bool hallWasOnline;
        /// <summary>
        /// Disconnect reason captured while the hall is open from the world. Null means nothing was
        /// lost; an empty string still counts as lost.
        /// </summary>
        string hallWorldLost;
        /// <summary>
        /// True while the arena profile holds the world hero's look and name. It keeps
        /// ApplyWorldIdentity, RestoreArenaIdentity and RecoverHallIdentity from acting twice.
        /// </summary>
        bool hallIdentity;
        /// <summary>
        /// In-memory JSON of the arena look and the arena name, taken just before the swap and used
        /// to put them back.
        /// </summary>
        string hallSavedLook;
        string hallSavedName;
        /// <summary>
        /// Player prefs key prefix for the on-disk backup of the arena identity. Account.Suffix is
        /// appended, so each account keeps its own backup.
        /// </summary>
        const string HallIdKey = "Drazyg.HallIdentityBackup";

        // Fogueira do menu inicial
        const float CampSeatR = 4.6f;
        Transform campRoot;
        Transform campFire;
        Light campLight;
        /// <summary>
        /// Countdown to the next campfire ember, reset to 0.07 seconds after each spawn.
        /// </summary>
        float campEmberT;
        /// <summary>
        /// Flame boost that enlarges and lifts the flames and brightens the fire light. UpdateCamp
        /// decays it toward zero at 1.6 per second.
        /// </summary>
        float campFlare;
        bool campLanded;
        /// <summary>
        /// Player prefs key that stores the day or night choice of the menu sky.
        /// </summary>
        const string CampNightKey = "av_campNight";

        // Login e criação
        bool registering;
        /// <summary>
        /// Set when a server login fails with the key-required prefix. It shows a button that opens
        /// the profile page, and a successful login clears it.
        /// </summary>
        bool needKey;
        public const string SignupUrl = "https://game.example/#cadastro";
        public const string ProfileUrl = "https://game.example/#perfil";
        /// <summary>
        /// Working copy of the look on the creation screen. It is copied into the world save or the
        /// BravanixMode hero only when the create button succeeds.
        /// </summary>
        CharacterLook draftLook;
        /// <summary>
        /// True while a server connect is pending. It disables the main button, the Enter key and
        /// the mode shortcuts until the connect callback clears it.
        /// </summary>
        bool loginBusy;
        /// <summary>
        /// Shared gradient texture used by Veil. It is built lazily once and reused across calls.
        /// </summary>
        static Texture2D loginVeil;
        /// <summary>
        /// True when the creation screen edits the BravanixMode hero instead of a world slot. It
        /// changes the titles, the save path and the back target.
        /// </summary>
        bool arivChar;
        /// <summary>
        /// Seconds since the creation screen opened, advanced only on repaint. It drives the
        /// panel's fade and slide-in.
        /// </summary>
        float createT;
        /// <summary>
        /// Selected creation tab: 0 shows body, 1 face and hair, 2 outfit. It also decides how many
        /// rows must fit.
        /// </summary>
        int createTab;
        /// <summary>
        /// Underwear preview toggle on the creation screen. It is mirrored into draftLook.underwear
        /// but always cleared on the saved copy.
        /// </summary>
        bool createUnder;

        /// <summary>
        /// Current front-end screen. OnGUI dispatches on it, and most transitions only assign it
        /// and then call ShowPreview.
        /// </summary>
        Screen2 screen = Screen2.Login;
        /// <summary>
        /// Screen the hall's back button returns to when the hall was not opened from the world.
        /// </summary>
        Screen2 hallReturn = Screen2.Login;
        /// <summary>
        /// Arena match settings edited by the arena menu and passed to MatchManager.StartMatch. The
        /// reference is readonly, but its fields change.
        /// </summary>
        readonly MatchConfig config = new MatchConfig();
        /// <summary>
        /// Weapon id shown on the last rebuilt preview. It starts at -1, so the very first build
        /// never plays the flourish.
        /// </summary>
        int previewWeapon = -1;
        string joinCode = "";
        /// <summary>
        /// Vertical spacing of option rows, read by RowLayout. The creation screen shrinks it to
        /// fit its rows and sets it back to 58 before the draw ends.
        /// </summary>
        float rowStep = 58f;
        readonly List<Transform> campFlames = new List<Transform>();
        readonly List<CampSitter> campSitters = new List<CampSitter>();
        /// <summary>
        /// Elapsed time of the campfire entrance. Starting at 99 leaves the character already
        /// standing until CampStartEntrance resets it to 0.
        /// </summary>
        float campEnterT = 99f;
        /// <summary>
        /// Animated knob position of the sky toggle, from 0 (day) to 1 (night). The value -1 means
        /// it has not been initialised yet.
        /// </summary>
        float skyKnob = -1f;
        string loginUser = "";
        string loginPass = "";
        string loginPass2 = "";
        string loginError = "";
        string draftName = "";
        string createError = "";
        /// <summary>
        /// Slot that was selected before creation started, so cancelling creation can go back to
        /// it. It is -1 until creation is first opened.
        /// </summary>
        int createFromSlot = -1;
        string loginServer = "";
        /// <summary>
        /// Cached night preference: -1 means not yet read from prefs, 0 is day and 1 is night.
        /// </summary>
        static int campNightPref = -1;

        /// <summary>
        /// Windows API imports used to put the game name into the active window's title bar.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern bool SetWindowTextW(System.IntPtr hWnd, string text);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern System.IntPtr GetActiveWindow();
        /// <summary>
        /// Waits one frame before each attempt, because the window may not be active yet. It tries
        /// for up to 10 frames, stops after the first successful set, and stops on any exception,
        /// such as the imports being absent outside Windows.
        /// </summary>
        System.Collections.IEnumerator SetWindowTitle()
        {
            for (int i = 0; i < 10; i++)
            {
                yield return null;
                try
                {
                    var h = GetActiveWindow();
                    if (h != System.IntPtr.Zero) { SetWindowTextW(h, GameName); break; }
                }
                catch { break; }
            }
        }
        /// <summary>Quem abrir pelo exe legado (Drazyg.exe) entrega direto ao Draziland.exe.</summary>
        static bool ForwardFromLegacyExe()
        {
            // Relaunches the main executable when this process started under the alternate file
            // name, passing the same arguments, and then quits. It returns true only when that
            // hand-off began. Editor and batch-mode runs never forward, and any exception means no
            // forward.
            if (Application.isEditor || Application.isBatchMode) return false;
            try
            {
                // Element 0 of the command line is the executable path. The check compares its
                // file name without extension, ignoring case.
                string path = System.Environment.GetCommandLineArgs()[0];
                if (!System.IO.Path.GetFileNameWithoutExtension(path).Equals("Drazyg", System.StringComparison.OrdinalIgnoreCase)) return false;
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
                string main = System.IO.Path.Combine(dir, "Draziland.exe");
                if (!System.IO.File.Exists(main)) return false;
                var args = System.Environment.GetCommandLineArgs();
                var sb = new System.Text.StringBuilder();
                // Rebuilds the argument string from element 1 on, with a space and quotes around
                // each argument. For example, the arguments -a and b c become: "-a" "b c".
                for (int i = 1; i < args.Length; i++) sb.Append(" \"").Append(args[i]).Append('"');
                // Starts the process through the shell, with the executable's own folder as the
                // working directory, so relative paths resolve as they would for a direct launch.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(main, sb.ToString()) { UseShellExecute = true, WorkingDirectory = dir });
                Application.Quit();
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// The order of steps matters here. Forwarding and the headless bot and server roles return
        /// before any menu component exists, and disabling this component there stops its Update
        /// and OnGUI for good.
        /// </summary>
        void Awake()
        {
            // On forwarding, the component is disabled so nothing else runs while the application
            // quits.
            if (ForwardFromLegacyExe()) { enabled = false; return; }
            // Turns off the layout pass, so OnGUI runs without the extra Layout event. Every draw
            // call here uses explicit rects.
            useGUILayout = false;
            // Barra de título "Draziland".
            if (!Application.isBatchMode) StartCoroutine(SetWindowTitle());
            // Bot runner role: it drops to 30 fps, keeps running in the background, adds WorldBots
            // and stops here.
            if (WorldBots.ArgCount() > 0) { Application.targetFrameRate = 30; Application.runInBackground = true; gameObject.AddComponent<WorldBots>(); enabled = false; return; }
            // Dedicated world server role, handled the same way but with WorldServer.
            if (WorldServer.IsServerProcess()) { Application.targetFrameRate = 30; Application.runInBackground = true; gameObject.AddComponent<WorldServer>(); enabled = false; return; }
            if (GameUpdater.ShouldRun()) gameObject.AddComponent<GameUpdater>();
            gameObject.AddComponent<CursorSkin>();
            gameObject.AddComponent<PerfHud>();
            Application.runInBackground = true;
            // Graphics prefs are detected on the first run and applied before the camera and scene
            // objects are built.
            GfxPrefs.AutoDetectIfFirstRun(); GfxPrefs.ApplyAll();
            // Pipeline: pelo menos 8 luzes adicionais por objeto.
            var rp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline;
            // The light limit is read through reflection by property name. A pipeline without a
            // writable property of that name is left as it is.
            PropertyInfo lightsProp = rp != null ? rp.GetType().GetProperty("maxAdditionalLightsCount") : null;
            // The limit is only ever raised: a value of 4 becomes 8, while 16 stays 16.
            if (lightsProp != null && lightsProp.CanWrite && (int)lightsProp.GetValue(rp) < 8)
                lightsProp.SetValue(rp, 8);
            Debug.Log("[Draziland] luzes por objeto: " + (lightsProp != null ? lightsProp.GetValue(rp).ToString() : "?")
                + "  pipeline: " + (rp != null ? rp.GetType().Name : "nenhum"));
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            cam = Camera.main;
            // When the scene has no main camera, one is created, tagged and given an audio
            // listener, so Camera.main works for other components.
            if (cam == null)
            {
                var go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                cam = go.AddComponent<Camera>();
                go.AddComponent<AudioListener>();
            }
            cam.fieldOfView = 38f;
            cam.nearClipPlane = 0.3f;
            cam.farClipPlane = 400f;
            // Câmera acompanha as lutas (CameraRig) e ganha tratamento de cor (ColorGrade).
            if (cam.GetComponent<CameraRig>() == null) cam.gameObject.AddComponent<CameraRig>();
            if (cam.GetComponent<ColorGrade>() == null) cam.gameObject.AddComponent<ColorGrade>();
            // Luzes direcionais deixadas na cena são removidas.
            foreach (var l in Object.FindObjectsByType<Light>())
                if (l.type == LightType.Directional) Object.Destroy(l.gameObject);
            gameObject.AddComponent<Fx>();
            gameObject.AddComponent<Sfx>();

            // Scene objects are built in this order: the background (which takes the camera), the
            // arena, the storm and then the match with its action camera.
            var bg = new GameObject("Background");
            bg.AddComponent<Background>().Build(cam);

            var arena = new GameObject("Arena");
            arena.AddComponent<ArenaBuilder>().Build();

            var storm = new GameObject("Storm");
            storm.AddComponent<Storm>();

            var matchGo = new GameObject("Match");
            match = matchGo.AddComponent<MatchManager>();
            matchGo.AddComponent<MatchActionCam>();  // câmera cinematográfica
            // When a match ends, the results screen and preview are shown. Online, the net session
            // is also put back into the lobby phase so a rematch or room return can follow.
            match.onMatchEnd = () =>
            {
                if (NetSync.Online && net != null) net.phase = NetGame.Phase.Lobby;
                screen = Screen2.Results; paused = false; ShowPreview(true);
            };

            // Modo online
            net = gameObject.AddComponent<NetGame>();
            // An online match start hides the preview, switches to the HUD screen, unpauses both
            // this root and Fx, and raises the music intensity.
            net.onEnterMatch = () =>
            {
                ShowPreview(false);
                screen = Screen2.Playing;
                paused = false; Fx.I.paused = false;
                Sfx.MusicIntensity(true);
            };
            // On leaving an online session, pause and Fx are cleared, the music calms, and the
            // lobby screen returns with the preview.
            net.onLeftSession = () => { paused = false; Fx.I.paused = false; Sfx.MusicIntensity(false); screen = NetSync.Online ? Screen2.Online : Screen2.Online; if (!NetSync.Online) screen = Screen2.Online; ShowPreview(true); };

            // Only weapon ids 0 to 7 are arena weapons. A favourite outside that range starts the
            // arena config on weapon 0.
            config.p1Weapon = Profile.Current.favoriteWeapon < 8 ? Profile.Current.favoriteWeapon : 0;

            world = gameObject.AddComponent<WorldMode>();
            // World exit callback. A pending request to open the game hall wins; the flag is
            // cleared before the hall opens, so it fires only once.
            world.onExit = toArena =>
            {
                if (world.toGameHall)
                {
                    world.toGameHall = false;
                    OpenHallFromWorld();
                    return;
                }
                // Saiu pelo edifício da Arena -> menu da Arena; senão, volta à seleção de personagem.
                screen = toArena ? Screen2.Menu : Screen2.Home;
                paused = false; ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            survivors = gameObject.AddComponent<SurvivorsMode>();
            // Survivors and BravanixMode exits both return straight to the login screen, with the
            // preview back on and menu music playing.
            survivors.onExit = () =>
            {
                screen = Screen2.Login; paused = false;
                ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            bravanix = gameObject.AddComponent<BravanixMode>();
            bravanix.onExit = () =>
            {
                screen = Screen2.Login; paused = false;
                ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            // BravanixMode asks the front end to open the shared creation screen, set up for its
            // own hero.
            bravanix.onCustomize = OpenBravanixChar;

            race = gameObject.AddComponent<RaceMode>();
            // Race, party and fps exits are ignored while a hall match runs, because the hall then
            // owns the screen and handles the return itself.
            race.onExit = () => {
                if (hall != null && hall.InMatch) return;
                screen = Screen2.Login; paused = false; ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            party = gameObject.AddComponent<PartyMode>();
            party.onExit = () => {
                if (hall != null && hall.InMatch) return;
                screen = Screen2.Login; paused = false; ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            fps = gameObject.AddComponent<FpsMode>();
            fps.onExit = () => {
                if (hall != null && hall.InMatch) return;
                screen = Screen2.Login; paused = false; ShowPreview(true); Sfx.PlayMusic(Music.Menu);
            };
            var bwm = gameObject.AddComponent<BannerWarMode>();

            hall = gameObject.AddComponent<GameHall>();
            // Registra os modos do Salão (id + disponibilidade + nome + limpeza).
            HallModes.Register(RaceMode.Hall, RaceMode.Available, null, null);
            // Each hall mode is registered with an id, an availability flag, a display name and an
            // optional cleanup delegate. Null means the mode has no cleanup step.
            HallModes.Register(PartyMode.Hall, PartyMode.Available, "Festa do Tabuleiro",
                () => { PartyMode.I?.Exit(); });
            HallModes.Register(FpsMode.Hall, FpsMode.Available, "Fronte Arcano", () => FpsMode.I?.CleanupForHall());
            HallModes.Register(KartMode.Hall, KartMode.Available, "Turbo Arcano", null);
            HallModes.Register(BannerWarMode.Hall, BannerWarMode.Available, "Guerra dos Estandartes", null);
            HallModes.Register(DuelMode.Hall, DuelMode.Available, "Duelo Arcano", () => DuelMode.I?.CleanupForHall());
            // Sair do Salão: quem veio do mundo volta pra ele; senão, pra onde o Salão foi aberto.
            hall.onBack = () => { if (hallFromWorld) ReturnToWorldFromHall(); else { screen = hallReturn; ShowPreview(true); } };
            // A personalização abre de dentro do Salão.
            hall.onCustomize = () => { customizeReturn = Screen2.Hall; screen = Screen2.Customize; ShowPreview(true); };
            // Arena offline pelo Salão: abre o menu da Arena no mapa offline.
            hall.onArenaOffline = () =>
            {
                // Records that the arena menu came from the hall, so its back button reopens it.
                // The offline hall map is preselected before the menu shows.
                arenaFromHall = true;
                config.arenaMap = ArenaHallMode.OfflineMap;
                screen = Screen2.Menu;
                ShowPreview(true);
            };
            // Salão exibido: o cenário de seleção deixa de rodar.
            hall.onShown = () => { if (screen == Screen2.Hall) ShowPreview(false); };
            // Hall match start or end keeps the hall screen in front with the preview off. On end,
            // the music drops back to menu music at low intensity.
            hall.onMatch = on =>
            {
                paused = false; if (Fx.I != null) Fx.I.paused = false;
                screen = Screen2.Hall;
                ShowPreview(false);
                if (!on) { Sfx.MusicIntensity(false); Sfx.PlayMusic(Music.Menu); }
            };

            // Servidor caiu: quem está no Salão trata por lá; quem está no mundo sai e volta ao login com o aviso.
            WorldNet.Ensure();
            // Server drop handler. A running world is exited first. In the hall-from-world case,
            // the reason is recorded and the arena look restored. The account is then logged out
            // with the reason as the login error, and the screen moves to login only when the hall
            // is not handling it.
            WorldNet.Disconnected += reason =>
            {
                if (world != null && world.running) world.Exit(false);
                if (hallFromWorld) HallWorldDisconnected(reason);
                Account.Logout(); loginUser = Account.LastUser; loginError = reason;
                if (!hallFromWorld) { screen = Screen2.Login; ShowPreview(true); }
            };

            // Prefills the login fields with the last user and the saved server, then shows the
            // login backdrop.
            loginUser = Account.LastUser;
            loginServer = WorldNet.SavedServer;
            ShowPreview(true);
        }

        /// <summary>
        /// Hides the preview before handing the camera to the survivors mode.
        /// </summary>
        void EnterSurvivors()
        {
            ShowPreview(false); screen = Screen2.Survivors; survivors.Enter(cam);
        }

        /// <summary>
        /// Opening the hall records where its back button goes and clears the arena-from-hall flag.
        /// The hall itself draws while the screen is Hall.
        /// </summary>
        void OpenHall(Screen2 from)
        {
            // Se o jogo fechou com o Salão aberto, restaura o visual da Arena antes.
            if (!hallFromWorld) RecoverHallIdentity();
            hallReturn = from;
            arenaFromHall = false;
            screen = Screen2.Hall;
            ShowPreview(false);
            hall.Open();
        }

        /// <summary>
        /// Hides the preview before handing the camera to BravanixMode.
        /// </summary>
        void EnterBravanix()
        {
            ShowPreview(false);
            screen = Screen2.Bravanix;
            bravanix.Enter(cam);
        }

        /// <summary>
        /// Common entry into the world from the character list, creation and the hall. A leftover
        /// arena backup is restored first, so the world never starts from a swapped profile.
        /// </summary>
        void EnterWorld()
        {
            RecoverHallIdentity();   // crash com o Salão aberto? restaura o visual da Arena.
            Sfx.Play(Snd.Enter, 0.8f, 1f, 0f);
            ShowPreview(false);
            screen = Screen2.World;
            world.Enter(cam);
        }

        // ---------------- Tela ----------------

        /// <summary>As telas que ficam sobre o cenário 3D da floresta (pré-jogo).</summary>
        bool ForestScreen
        {
            // Login, character creation and the character list share the forest backdrop. Every
            // other screen uses the floating platform instead.
            get { return screen == Screen2.Login || screen == Screen2.CreateChar || screen == Screen2.Home; }
        }
        /// <summary>Onde o boneco do fundo fica: na fogueira no pré-jogo, no cenário do login,
        /// ou na plataforma fora do pré-jogo.</summary>
        Vector3 PreviewPoint
        {
            get
            {
                // Outside the forest screens, the preview stands on the platform at (0, 0, 4).
                if (!ForestScreen) return new Vector3(0f, 0f, 4f);
                // The character list and creation place the preview at the standing spot in front
                // of the selected slot's log.
                if (screen != Screen2.Login) return CampStand(WorldSave.Slot);
                return LoginScenery.Spot;
            }
        }

        /// <summary>
        /// Turns the menu backdrop, showcase camera, campfire and preview model on or off for the
        /// current screen. Callers must assign screen first, because every choice here reads it.
        /// </summary>
        void ShowPreview(bool on)
        {
            // The alternative login scene shows only on login. When it is up, the forest scenery
            // stays hidden.
            bool lum = LoginLumenrael.Show(on && screen == Screen2.Login);
            LoginScenery.Show(on && ForestScreen && !lum); // floresta só no pré-jogo
            var r = CameraRig.I;
            if (r != null)
            {
                // Keeps the previous focus and showcase state, so a large jump can be snapped
                // rather than eased.
                Vector3 last = r.showcasePoint; bool lastSc = r.showcase;
                r.showcase = on;
                if (screen == Screen2.Login && lum)
                {
                    r.showcasePoint = LoginLumenrael.Focus;
                    r.showcaseOffset = new Vector3(-7f, 6f, 0);
                    r.showcaseDist = 44f; r.showcasePitch = 7f;
                    r.showcaseSway = 9f; r.showcaseYaw = 0f;     // vai e volta suave
                }
                else if (screen == Screen2.Login)
                {
                    r.showcasePoint = LoginScenery.Origin + new Vector3(3f, 0f, 12f);
                    r.showcaseOffset = new Vector3(0f, 3.2f, 0f);
                    r.showcaseDist = 17f; r.showcasePitch = 7f;
                    r.showcaseSway = 6f; r.showcaseYaw = 0f;
                }
                else
                {
                    r.showcasePoint = PreviewPoint;
                    r.showcaseOffset = new Vector3(-0.9f, 0.45f, 0f);
                    r.showcaseDist = 6.5f;
                    r.showcasePitch = 12f;
                    // Sway is off on creation and customization, so the camera holds still while
                    // the player drags the model around.
                    r.showcaseSway = (screen == Screen2.CreateChar || screen == Screen2.Customize) ? 0f : 20f;
                    bool campFocus = screen == Screen2.CreateChar || screen == Screen2.Home;
                    // CampYaw places the camera around the hero's seat. For slot 0 the seat lies
                    // at 150°, so the direction is (-0.87, 0, 0.5) and the yaw is -60° + 12° =
                    // -48°.
                    r.showcaseYaw = campFocus ? CampYaw(WorldSave.Slot) : 0f;  // fogueira: foco em volta do lugar
                    if (campFocus) { r.showcaseSway = 0f; r.showcasePitch = 24f; }
                }
                // Snaps when the showcase was off before, or when the focus moved more than 20
                // units (400 is 20 squared). Smaller moves are left to the rig's easing.
                if (on && (!lastSc || (last - r.showcasePoint).sqrMagnitude > 400f)) r.SnapShowcase();
            }
            // Fogueira: só na criação e no menu inicial do mundo — fora disso ela desliga.
            bool camp = on && (screen == Screen2.Home || screen == Screen2.CreateChar);
            ShowCamp(camp);
            // The other heroes are reseated every time, so slot changes and deletions show at
            // once.
            if (camp) CampRefreshSeated();

            // Turning the preview off destroys the model rather than hiding it. RebuildPreview
            // recreates it when needed.
            if (!on)
            {
                if (previewRoot != null) Destroy(previewRoot.gameObject);
                previewRoot = null; previewModel = null;
                return;
            }
            RebuildPreview();
        }

        /// <summary>
        /// Destroys any previous model, then builds one for the current screen. Creation uses the
        /// draft look, the character list uses the selected slot's look and weapon, and other
        /// screens use the arena profile look. Login, and a character list slot without a created
        /// hero, leave no model.
        /// </summary>
        void RebuildPreview()
        {
            if (previewRoot != null) Destroy(previewRoot.gameObject);
            previewRoot = null; previewModel = null;
            if (screen == Screen2.Login) return;

            Profile pp = Profile.Current;
            CharacterLook look; int wid = config.p1Weapon;
            if (screen == Screen2.CreateChar)
            {
                // Creation falls back to the profile look when no draft exists.
                look = draftLook ?? pp.look;
            }
            else if (screen == Screen2.Home)
            {
                WorldSave ws = WorldSave.Current;
                if (!ws.charCreated || ws.look == null) return;
                look = ws.look;
                // World weapon ids run from 0 to 41, so a stored value outside that range is
                // clamped instead of indexing past the weapon tables.
                wid = Mathf.Clamp(ws.weapon, 0, 41);
            }
            else
            {
                look = pp.look;
            }

            previewRoot = new GameObject("Preview").transform;
            previewRoot.position = PreviewPoint;
            bool cam = screen == Screen2.Home || screen == Screen2.CreateChar;
            // The root yaw is the heading toward the fire minus 205. This cancels the holder's
            // base 205, so the character's front ends up facing the fire.
            if (cam) previewRoot.rotation = Quaternion.Euler(0f, CampFaceRootYaw(WorldSave.Slot), 0f);
            var holder = VoxelFactory.Pivot(previewRoot, Vector3.zero, "Holder");
            previewHolder = holder;

            // HiVoxel.InMenus picks between the two model builders. Both attach to the holder and
            // use team colour 0.
            previewModel = HiVoxel.InMenus
                ? HiVoxel.Build(holder, look, MatchManager.TeamColors[0])
                : VoxelFactory.BuildCharacter(holder, look, MatchManager.TeamColors[0]);
            if (screen == Screen2.Home)
            {
                WorldSave lws = WorldSave.Current;
                try
                {
                    // Gear is applied only when the save has at least 4 equipment entries.
                    // Failures are logged, so the preview still appears without armour.
                    if (lws != null && lws.equip != null && lws.equip.Length >= 4)
                        EquipVisuals.Apply(previewModel, lws.ShownGear(0), lws.ShownGear(1), lws.ShownGear(2),
                            lws.ShownGear(3), true);
                }
                catch (System.Exception ex) { Debug.LogWarning("[Seleção] armadura no boneco: " + ex.Message); }
            }
            try
            {
                // The creation screen shows the character without a weapon.
                if (screen != Screen2.CreateChar)
                {
                    Weapon wobj = WeaponRegistry.Create(wid);
                    bool gold = pp.HasGoldenWeapon(wid);
                    // O item que você equipou no mundo aparece no boneco.
                    Item wi = null;
                    if (screen == Screen2.Home)
                    {
                        WorldSave lw = WorldSave.Current;
                        if (lw != null && lw.weaponEquip != null)
                            wi = lw.FindItem(lw.weaponEquip[Mathf.Clamp(wid, 0, lw.weaponEquip.Length - 1)]);
                    }
                    // An equipped item with a design string is built from that design, on both
                    // hands for dual-wield weapons. Otherwise the stock model is built and then
                    // styled by the item, if there is one.
                    if (wi != null && !string.IsNullOrEmpty(wi.design))
                    {
                        // Projeto próprio do jogador: o boneco segura EXATAMENTE a arma desenhada.
                        ForgedWeapon.Build(previewModel.weaponSocket, wid, wi.design);
                        if (WeaponRegistry.DualWield(wid))
                            ForgedWeapon.Build(previewModel.weaponSocketL, wid, wi.design);
                    }
                    else
                    {
                        if (wi != null) ItemStyle.Prepare(wobj, wi);
                        // gold comes from the arena profile's golden-weapon unlock for this weapon
                        // id, even on the character list.
                        wobj.BuildModel(previewModel.weaponSocket, gold);
                        wobj.BuildOffhand(previewModel.weaponSocketL, gold);
                        if (wi != null)
                        {
                            ItemStyle.StyleWeapon(previewModel.weaponSocket, wi, gold);
                            // The off-hand is styled only when BuildOffhand actually put a child
                            // into the left socket.
                            if (previewModel.weaponSocketL != null && previewModel.weaponSocketL.childCount > 0)
                                ItemStyle.StyleWeapon(previewModel.weaponSocketL, wi, gold);
                        }
                    }
                }
            }
            catch (System.Exception ex) { Debug.LogWarning("[Seleção] arma no boneco: " + ex); }

            // Renderers are collected after all gear and weapons are attached, so the list covers
            // them too.
            previewModel.CollectRenderers();

            // Raça pequena é baixinha: a câmera acompanha a escala da raça.
            var camr = CameraRig.I;
            if (camr != null && camr.showcase)
            {
                float k = VoxelFactory.RaceScale(look);
                Vector3 off = Quaternion.Euler(0f, camr.showcaseYaw, 0f) * Vector3.right;
                // Scales the framing by the race scale k. For k = 0.8, the side offset is -0.72
                // along the rotated right axis, the height 0.45 - 0.26 = 0.19, and the distance
                // 5.2. This overrides the offset ShowPreview just set, so the call order matters.
                camr.showcaseOffset = off * (-0.9f * k) + Vector3.up * (0.45f + (k - 1f) * 1.3f);
                camr.showcaseDist = 6.5f * k;
            }
            // Fogueira: o personagem começa sentado no seu lugar e se levanta.
            if (cam && screen == Screen2.Home)
                CampStartEntrance();
            // Posição lateral: personagem perpendicular à câmera
            holder.localRotation = Quaternion.Euler(0f, 205f + previewYaw, 0f);

            // Plataforma flutuante (fora do pré-jogo).
            if (!ForestScreen)
            {
                // The platform is two slabs: a dark base and a thinner glowing top just above it.
                VoxelFactory.Cube(previewRoot, new Vector3(0f, 0.08f, 0f),
                    new Vector3(1.8f, 0.16f, 1.8f), VoxelFactory.Hex("3a3450"), false, false, true, "v");
            }
            if (!ForestScreen)
            {
                VoxelFactory.Cube(previewRoot, new Vector3(0f, 0.17f, 0f),
                    new Vector3(1.5f, 0.04f, 1.5f), Gui.Electric, true, false, true, "v");
            }

            // Trocou de arma: pose de apresentação
            if (previewWeapon != config.p1Weapon && previewWeapon != -1 && !ForestScreen) PlayFlourish();
            // The flourish plays only when the weapon changed since the last build, never on the
            // first build (-1), and never on the forest screens. For example, picking a new weapon
            // in the arena menu rebuilds the preview and triggers it.
            previewWeapon = config.p1Weapon;
        }

        /// <summary>
        /// The flourish effects are spawned inside a local NetSync scope, so they are created for
        /// this client only.
        /// </summary>
        void PlayFlourish()
        {
            if (previewModel == null) return;
            using (NetSync.Scope scope = NetSync.Local()) DoFlourish();
        }

        /// <summary>
        /// Spawns a slash arc, a burst and a ring in the weapon's effect colour at the preview
        /// root. Update then holds the flourish pose for 0.7 seconds.
        /// </summary>
        void DoFlourish()
        {
            Color col = WeaponRegistry.Sample(config.p1Weapon).FxColor;
            Vector3 p = previewRoot.position;
            Fx.SlashArc(p, Vector3.back, 1.4f, 220f, col, 1.1f, false, 0.14f, 0.4f);
            Fx.Burst(p + Vector3.up, col, 18, 6f, 0.1f, 0.6f, 6f, 0.6f);
            Fx.Ring(p, 0.3f, col, 24, 5f, 0.2f, 0.15f, 0.4f);
            previewTimer = 0.7f;
        }

        // ---------------- Loop ----------------
        void Update()
        {
            // The sky and campfire update every frame, whatever the screen. Both return early when
            // they do not apply.
            UpdateCampSky();
            UpdateCamp();
            // Escape, or start on the first pad, toggles pause only while a match is on screen.
            if (screen == Screen2.Playing && (InputUtil.KeyDown(AVKey.Escape) || InputUtil.Pad(0).start))
            { paused = !paused; if (Fx.I != null) Fx.I.paused = paused && !NetSync.Online; }
            // Tells the action camera whether a live, unpaused match is showing.
            MatchActionCam.PlayingUnpaused = (screen == Screen2.Playing && !paused);

            // Boneco do menu: respira, olha pro lado — dá vida ao preview
            if (previewModel != null && previewRoot != null && previewModel.hips != null)
            {
                // Unscaled time keeps the preview moving even while time is scaled or Fx is
                // paused.
                float t = Time.unscaledTime;
                previewTimer -= Time.unscaledDeltaTime;
                var m = previewModel;

                // Fora da fogueira a arma aparece em tamanho normal
                if (screen != Screen2.Home)
                    ShowPreviewWeapon(m, 1f);

                // breathe swings between -1 and 1 at 2.2 radians per second and moves the hips up
                // and down by 0.015.
                float breathe = Mathf.Sin(t * 2.2f);
                m.hips.localPosition = new Vector3(0f, m.hipsY + breathe * 0.015f, 0f);

                // Creation uses a loose neutral stance. k is the per-frame blend, six times the
                // frame time.
                if (screen == Screen2.CreateChar)
                {
                    // Criação: braços soltos, pose neutra
                    float k = Time.unscaledDeltaTime * 6f;
                    m.armR.localRotation = Quaternion.Slerp(m.armR.localRotation, Quaternion.Euler(breathe * 1.5f, 0f, 5f), k);
                    m.armL.localRotation = Quaternion.Slerp(m.armL.localRotation, Quaternion.Euler(breathe * 1.5f, 0f, -5f), k);
                    m.torso.localRotation = Quaternion.Slerp(m.torso.localRotation, Quaternion.Euler(breathe * 1f, 0f, 0f), k);
                    m.legL.localRotation = Quaternion.Euler(0f, 0f, -2f);
                    m.legR.localRotation = Quaternion.Euler(0f, 0f, 2f);
                }
                else if (screen != Screen2.Home || !CampPose(m, t, breathe)) // fogueira: pose sentada
                {
                // Flourish pose. kf runs from 0 to 1 over 0.7 s, and the swing finishes in the
                // first third. With 0.6 s left, kf = 0.14, so the arm pitch is lerp(-160, -60,
                // 0.43) ≈ -117.
                if (previewTimer > 0f) // apresentação de arma
                {
                    float kf = 1f - previewTimer / 0.7f;
                    m.armR.localRotation = Quaternion.Euler(Mathf.Lerp(-160f, -60f, Mathf.Clamp01(kf * 3f)), Mathf.Lerp(60f, -70f, Mathf.Clamp01(kf * 3f)), 0f);
                    m.torso.localRotation = Quaternion.Euler(10f, Mathf.Lerp(30f, -30f, Mathf.Clamp01(kf * 3f)), 0f);
                }
                else
                {
                    // Idle stance, eased toward fixed targets at the same rate of 6 per second.
                    // The legs are set directly.
                    m.armR.localRotation = Quaternion.Slerp(m.armR.localRotation, Quaternion.Euler(-55f + breathe * 3f, -25f, 15f), Time.unscaledDeltaTime * 6f);
                    m.armL.localRotation = Quaternion.Slerp(m.armL.localRotation, Quaternion.Euler(-35f, 20f, -20f), Time.unscaledDeltaTime * 6f);
                    m.torso.localRotation = Quaternion.Slerp(m.torso.localRotation, Quaternion.Euler(4f + breathe * 2f, -10f, 0f), Time.unscaledDeltaTime * 6f);
                    m.legL.localRotation = Quaternion.Euler(-18f, 0f, -5f);
                    m.legR.localRotation = Quaternion.Euler(14f, 0f, 5f);
                }
                }

                // In the spin modes the head sways less, so dragging the model reads cleanly.
                bool spinMode = (screen == Screen2.CreateChar || screen == Screen2.Customize);
                m.head.localRotation = Quaternion.Euler(-4f + Mathf.Sin(t * 0.7f) * (spinMode ? 1f : 3f), Mathf.Sin(t * 0.5f) * (spinMode ? 2f : 10f), 0f);
                // Arrastar o boneco pra ver por trás (arrasto começa na parte direita da tela)
                if (spinMode && previewHolder != null)
                {
                    // Converts the mouse position to GUI units by dividing by Gui.Scale. The Max
                    // guard keeps the divisor above zero.
                    float vx = InputUtil.MousePos().x / Mathf.Max(0.01f, Gui.Scale);
                    // A drag starts only on a press right of 42% of the GUI width, leaving the
                    // option panel on the left clickable. Releasing the button ends it.
                    if (InputUtil.MouseDown(0)) previewDrag = vx > Gui.W * 0.42f;
                    if (!InputUtil.MouseHeld(0)) previewDrag = false;
                    // Each pixel of horizontal mouse motion turns the model 0.45 degrees the other
                    // way.
                    if (previewDrag) previewYaw -= InputUtil.MouseDelta().x * 0.45f;
                    previewHolder.localRotation = Quaternion.Euler(0f, 205f + previewYaw, 0f);
                }

                // Faixa balança
                if (m.scarf != null)
                    m.scarf.localRotation = Quaternion.Euler(-20f + Mathf.Sin(t * 5f) * 10f, Mathf.Sin(t * 3f) * 20f, 0f);
            }
        }

        /// <summary>
        /// Draws the drag-to-rotate hint under the model, only while a preview exists.
        /// </summary>
        void DrawSpinHint()
        {
            if (previewModel == null) return;
            Gui.DragRotateHint(new Vector2(Gui.W * 0.5f + Gui.W * 0.225f, Gui.H - 137f), 0.75f);
        }

        // ---------------- GUI ----------------
        void OnGUI()
        {
            // Gui.Begin runs on every event. While the updater blocks on the login screen, only
            // the updater's view is drawn.
            Gui.Begin();
            if (screen == Screen2.Login && GameUpdater.Blocking)
            { GameUpdater.I.Draw(); return; }
            // The options overlay is left out of the world, survivors, BravanixMode and hall
            // matches, which run their own menus.
            bool canOpts = screen != Screen2.World && screen != Screen2.Survivors && screen != Screen2.Bravanix
                && !(screen == Screen2.Hall && hall != null && hall.InMatch);
            var ev = Event.current;
            bool evInput = ev.type == EventType.MouseDown || ev.type == EventType.MouseUp || ev.type == EventType.MouseDrag
                || ev.type == EventType.ScrollWheel || ev.type == EventType.KeyDown || ev.type == EventType.KeyUp
                || ev.type == EventType.ContextClick;
            // While options or the controls panel is open, input events skip the screen, so clicks
            // do not reach buttons underneath. Repaint still draws the screen behind.
            bool skipScreen = evInput && ((canOpts && Options.Open) || showControls);
            if (!skipScreen) switch (screen)
            {
                case Screen2.Login: DrawLogin(); break;
                case Screen2.CreateChar: DrawCreateChar(); DrawSpinHint(); break;
                case Screen2.Home: DrawHome(); break;
                case Screen2.Hall: hall.Draw(); break;
                case Screen2.Menu: DrawMenu(); break;
                case Screen2.Customize: DrawCustomize(); DrawSpinHint(); break;
                case Screen2.Playing: Hud.DrawMatch(match, cam); if (paused) DrawPause(); break;
                case Screen2.Results: DrawResults(); break;
                case Screen2.Online: DrawOnline(); break;
            }
            Hud.DrawScreenFx();
            if (showControls) DrawControls();
            // Options receives a callback that opens the controls panel. The delegate is cached in
            // the field on first use.
            if (canOpts) Options.Draw(optShowControls ?? (optShowControls = () => showControls = true));
        }

        /// <summary>
        /// Arena menu header: the logo, the icon title and the subtitle.
        /// </summary>
        void DrawTitle()
        {
            Gui.Logo(new Rect(46, 8, 310, 211));
            ArenaIconTitle(new Rect(370, 70, 700, 64), "MODO ARENA", Color.white);
            Gui.Text(new Rect(374, 136, 700, 34), "PvP voxel 1x1 e 2x2", 22, new Color(1, 1, 1, 0.7f));
        }

        /// <summary>Ícone de estádio à esquerda do título.</summary>
        static void ArenaIconTitle(Rect r, string text, Color? col = null)
        {
            // The icon side is 70% of the rect height, centred vertically. The text starts 14
            // units after it, with a font size of 78% of the height.
            float s = Mathf.Round(r.height * 0.7f);
            WorldMode.ArenaIcon(new Rect(r.x, r.y + (r.height - s) / 2f, s, s));
            Gui.Text(new Rect(r.x + s + 14f, r.y, r.width - s - 14f, r.height), text, Mathf.RoundToInt(r.height * 0.78f), col ?? Gui.Accent, TextAnchor.MiddleLeft, 3);
        }

        /// <summary>
        /// Character list. It draws the account line, four slot rows, the campfire name labels,
        /// details of the selected hero, and the play, create, arena, options, controls, delete and
        /// quit buttons.
        /// </summary>
        void DrawHome()
        {
            Veil(648f, 0.30f);
            Gui.Logo(new Rect(60, 14, 330, 218));
            Gui.Text(new Rect(Gui.W - 760, 28, 520, 30), "Conta: " + (Account.LoggedIn ? Account.Current : "-") + (WorldNet.Online ? "   •   online" : "   •   offline"), 19, Color.white, TextAnchor.UpperRight, 1);
            if (Gui.MenuButton(new Rect(Gui.W - 220, 20, 180, 42), "SAIR DA CONTA", null, 0, 15)) { Logout(); return; }
            DrawSkyToggle(new Rect(Gui.W - 168, 94, 128, 40));
            if (WorldNet.Online)
            {
                // The access line is shown only online. Founder access is tinted gold, and the
                // access key is appended when one is set.
                string accessWho = WorldNet.AccessKind == "founder" ? "Fundador  •  todos os testes" : (WorldNet.IsGM ? "GM" : "todos os testes");
                string who = "Acesso: " + accessWho + (string.IsNullOrEmpty(WorldNet.AccessKey) ? "" : "   •   Chave: " + WorldNet.AccessKey);
                Gui.Text(new Rect(Gui.W - 760, 58, 520, 26), who, 15,
                    WorldNet.AccessKind == "founder" ? new Color(1f, 0.83f, 0.35f) : new Color(1, 1, 1, 0.7f),
                    TextAnchor.UpperRight, 1);
            }

            // Lista de personagens: clique num slot para escolher; slot vazio abre a criação.
            Rect panel = new Rect(60, 248, 470, 480);
            Gui.Rect(panel, new Color(0.02f, 0.03f, 0.06f, 0.45f));
            Gui.Box(panel, Gui.Panel, null);
            Gui.Text(new Rect(panel.x + 20, panel.y + 12, 400, 30), "PERSONAGENS", 20, Color.white, TextAnchor.UpperLeft, 1);
            int slot = WorldSave.Slot;
            Vector2 mpRow = Event.current.mousePosition;
            for (int i = 0; i < 4; i++)
            {
                // Rows are 94 units high on a 104-unit step, starting BtnH below the panel top.
                Rect row = new Rect(panel.x + 16, panel.y + BtnH + i * 104, panel.width - 32, 94);
                WorldSave ps = WorldSave.Peek(i);
                bool hot = row.Contains(mpRow);
                // A row is highlighted as chosen only when it is the selected slot and also holds
                // a save.
                bool chosen = (i == slot && ps != null);
                Gui.Rect(row, new Color(1, 1, 1, chosen ? 0.20f : hot ? 0.12f : 0.05f));
                Gui.Frame(row, new Color(1, 1, 1, chosen ? 0.85f : 0.18f), chosen ? 2f : 1f);
                if (ps != null)
                {
                    int wIdx = Mathf.Clamp(ps.weapon, 0, 41);
                    var icon = ItemIcons.WeaponTypeIcon(wIdx);
                    if (icon != null) GUI.DrawTexture(new Rect(row.x + 12, row.y + 15, 64, 64), icon, ScaleMode.ScaleToFit, true);
                    Gui.Text(new Rect(row.x + 90, row.y + 12, row.width - 100, 32), string.IsNullOrEmpty(ps.charName) ? "Herói" : ps.charName, 24, Color.white, TextAnchor.UpperLeft, 1);
                    Gui.Text(new Rect(row.x + 90, row.y + 46, row.width - 100, 24), "Nível " + ps.level + "  •  " + WeaponRegistry.Names[wIdx] + (!string.IsNullOrEmpty(ps.guildTag) ? "  •  [" + ps.guildTag + "]" : ""), 16, new Color(1, 1, 1, 0.75f), TextAnchor.UpperLeft, 1);
                    Gui.Text(new Rect(row.x + 90, row.y + 66, 120, 22), ps.gold.ToString("N0") + " Ygras", 15, Gui.Accent, TextAnchor.UpperLeft, 1);
                    // Onde está cada herói.
                    MapIcons.Glyph(new Rect(row.x + 214, row.y + 70, 14, 14), "portal", new Color(0.6f, 0.85f, 1f));
                    bool sl = Loc.Suspend; Loc.Suspend = true;   // o local é dado do jogador
                    Gui.TextFit(new Rect(row.x + 232, row.y + 66, row.width - 242, 22), Loc.T(ps.WhereText()),
                        14, new Color(0.7f, 0.88f, 1f), TextAnchor.UpperLeft, 1);
                    Loc.Suspend = sl;
                    // An invisible button covers the whole row. Clicking the slot that is already
                    // selected does nothing.
                    if (GUI.Button(row, GUIContent.none, GUIStyle.none) && i != slot)
                    { Sfx.Play(Snd.Click, 0.5f, 1.1f, 0f); WorldSave.SelectSlot(i); confirmDelete = false; ShowPreview(true); }
                }
                else
                {
                    Gui.Text(row, "+  Criar personagem", 19, new Color(1, 1, 1, hot ? 1f : 0.75f), TextAnchor.MiddleCenter);
                    if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                    {
                        createFromSlot = WorldSave.Slot;              // voltar cancela a criação
                        WorldSave.SelectSlot(i);
                        OpenCreateChar();
                        // Returns at once because the screen just changed to creation.
                        return;
                    }
                }
            }
            if (DrawCampLabels()) return;               // o clique num nome da fogueira troca de herói

            WorldSave shown = WorldSave.Peek(slot);
            if (shown != null)
            {
                Gui.Text(new Rect(Gui.W - 760, 150, 700, 50), string.IsNullOrEmpty(shown.charName) ? "Herói" : shown.charName, 40, Color.white, TextAnchor.UpperRight);
                Gui.Text(new Rect(Gui.W - 760, 200, 700, 30), "Nível " + shown.level + "  •  " + WeaponRegistry.Names[Mathf.Clamp(shown.weapon, 0, 41)] + "  •  Arena Nv " + Profile.Current.level, 19, new Color(1, 1, 1, 0.8f), TextAnchor.UpperRight, 1);
                Gui.Text(new Rect(Gui.W - 760, 230, 700, 26), "Está em: " + shown.WhereText(), 17, new Color(0.7f, 0.88f, 1f), TextAnchor.UpperRight, 1);
            }

            float yTop = Gui.H - 104;
            // JOGAR needs a save in the selected slot. Without one, the create button takes its
            // place.
            if (shown != null && Gui.MenuButton(new Rect(Gui.W / 2f - 170f, yTop - 10, 340, 72), "JOGAR", "play2", 4, 30))
            { EnterWorld(); return; }
            if (shown == null && Gui.MenuButton(new Rect(Gui.W / 2f - 190f, yTop - 10, 380, 72), "CRIAR PERSONAGEM", "plus", 1, 24))
            {
                // Creation goes to the first free slot. If every slot is full, the button does
                // nothing.
                int free = WorldSave.FirstFreeSlot();
                if (free >= 0) { createFromSlot = slot; WorldSave.SelectSlot(free); OpenCreateChar(); return; }
            }

            // Modo Arena: abre o Salão de Jogos.
            Rect rArena = new Rect(panel.x, panel.yMax + 14, panel.width, BtnH);
            // The arena button opens the hall, with the character list as its return screen.
            if (Gui.MenuButton(rArena, "MODO ARENA", null, 2, BtnF)) { OpenHall(Screen2.Home); return; }
            HallIcons.Draw(new Rect(rArena.x + 18, rArena.y + 13, 26, 26), HallModeId.Arena, 1f);
            if (Gui.MenuButton(new Rect(Gui.W - 470, yTop, 200, BtnH), "OPÇÕES", "gear", 0, BtnF)) Options.Open = true;
            if (Gui.MenuButton(new Rect(Gui.W - 250, yTop, 200, BtnH), "CONTROLES", "keys", 0, BtnF)) showControls = !showControls;

            // Excluir personagem só com uma SEGUNDA confirmação.
            if (shown != null)
            {
                if (!confirmDelete)
                {
                    if (Gui.MenuButton(new Rect(panel.x, panel.yMax + 76, 230, 40), "Excluir personagem", null, 0, 15))
                        confirmDelete = true;
                }
                else
                {
                    Gui.Text(new Rect(panel.x, panel.yMax + 70, 470, 22), "Excluir " + shown.charName + " para sempre?", 15, new Color(1f, 0.6f, 0.55f), TextAnchor.UpperLeft, 1);
                    if (Gui.MenuButton(new Rect(panel.x, panel.yMax + 96, 150, 40), "SIM, EXCLUIR", null, 3, 15))
                    {
                        // After deletion, the first remaining save is selected. If none is left,
                        // the deleted slot stays selected and the list offers creation.
                        WorldSave.DeleteSlot(slot);
                        confirmDelete = false;
                        for (int i = 0; i < 4; i++) if (WorldSave.Peek(i) != null) { WorldSave.SelectSlot(i); break; }
                        ShowPreview(true);
                    }
                    if (Gui.MenuButton(new Rect(panel.x + 162, panel.yMax + 96, 150, 40), "CANCELAR", null, 0, 15))
                        confirmDelete = false;
                }
            }
            if (Gui.MenuButton(new Rect(Gui.W - 690, yTop, 200, BtnH), "SAIR", "exit", 3, BtnF)) { QuitGuard.Quit(); }
        }

        /// <summary>
        /// Arena menu. It draws the profile XP bar, mode choice, second-player weapon, bot
        /// difficulty, map, the eight arena weapons and the selected weapon's info, then the play,
        /// online, look and back buttons.
        /// </summary>
        void DrawMenu()
        {
            DrawTitle();
            Profile p = Profile.Current;
            Rect panel = new Rect(60, 250, 520, 130);
            Gui.Box(panel, Gui.Panel, Gui.Accent);
            Gui.Text(new Rect(panel.x + 20, panel.y + 12, 400, 36), p.playerName, 30);
            Gui.Text(new Rect(panel.x + 20, panel.y + 12, panel.width - 40, 36), "Nível " + p.level, 30, Gui.Accent, TextAnchor.UpperRight);
            // The XP bar fill is the current xp divided by the XP needed for the current level.
            Gui.Bar(new Rect(panel.x + 20, panel.y + 58, panel.width - 40, 16), p.xp / (float)Profile.XpForLevel(p.level), Gui.Accent);
            Gui.Text(new Rect(panel.x + 20, panel.y + 82, panel.width - 40, 30), $"{p.xp}/{Profile.XpForLevel(p.level)} XP     Vitórias {p.wins}  •  Derrotas {p.losses}", 20, new Color(1, 1, 1, 0.75f));

            // Modo
            float y = 405;
            Gui.Text(new Rect(60, y, 400, 30), "MODO", 22, Gui.Electric);
            y += 34;
            string[] modes = { "1x1 vs Bot", "1x1 Local", "2x2 com Bot", "2x2 Local" };
            // Mode buttons form a 2×2 grid, and index i maps straight to MatchMode i. For example,
            // i = 2 is column 0, row 1, MatchMode 2.
            for (int i = 0; i < 4; i++)
                if (Gui.Button(new Rect(60 + (i % 2) * 262, y + (i / 2) * 62, 252, 54), modes[i], Gui.PanelLight, 24, (int)config.mode == i))
                    config.mode = (MatchMode)i;
            y += 132;

            // Second-player options appear only for modes with a local P2, which expects a
            // connected gamepad.
            if (config.HasP2)
            {
                bool has = InputUtil.GamepadCount > 0;
                Gui.Text(new Rect(60, y, 520, 30), has ? "P2 usa o controle conectado" : "Conecte um controle para o P2!", 20, has ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.5f, 0.4f));
                y += 32;
                Gui.Text(new Rect(60, y + 10, 120, 30), "Arma P2", 20);
                for (int w = 0; w < 8; w++)
                    if (Gui.Button(new Rect(170 + w * 102, y, 96, 46), WeaponRegistry.Names[w], Gui.PanelLight, 13, config.p2Weapon == w))
                        config.p2Weapon = w;
                y += 60;
            }

            Gui.Text(new Rect(60, y, 400, 30), "DIFICULDADE DOS BOTS", 22, Gui.Electric);
            y += 34;
            string[] diffs = { "Fácil", "Normal", "Difícil" };
            for (int d = 0; d < 3; d++)
                if (Gui.Button(new Rect(60 + d * 175, y, 167, 50), diffs[d], Gui.PanelLight, 22, config.botDifficulty == d))
                    config.botDifficulty = d;
            y += 66;

            Gui.Text(new Rect(60, y, 400, 30), "MAPA", 22, Gui.Electric);
            y += 34;
            Rect mapRow = new Rect(60, y, 517, 54);
            Gui.Box(mapRow, Gui.PanelLight, null);
            int cur = config.arenaMap;
            // The map arrows step through the arcade maps, with wrapping left to
            // ArenaMaps.CycleArcade. Both read cur, so one click moves exactly one step.
            if (Gui.ArrowButton(new Rect(mapRow.x + 8, mapRow.y + 8, 38, 38), -1, Gui.Accent))
                config.arenaMap = ArenaMaps.CycleArcade(cur, -1);
            if (Gui.ArrowButton(new Rect(mapRow.xMax - 46, mapRow.y + 8, 38, 38), 1, Gui.Accent))
                config.arenaMap = ArenaMaps.CycleArcade(cur, 1);
            Gui.TextFit(new Rect(mapRow.x + 54, mapRow.y + 3, mapRow.width - 108, 28), ArenaMaps.ArcadeName(cur), 22, Color.white, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(mapRow.x + 54, mapRow.y + 31, mapRow.width - 108, 20), ArenaMaps.ArcadeSub(cur), 14, new Color(1, 1, 1, 0.65f), TextAnchor.MiddleCenter, 0);

            // Escolha de arma do P1: 8 armas em uma linha, à direita.
            float cellW = 124f, cellH = 46f, gap = 6f;
            // Eight 124-unit cells with seven 6-unit gaps make a 1034-unit row, right-aligned 60
            // units from the edge.
            float gridW = 8 * cellW + 7 * gap;
            float gridX = Gui.W - gridW - 60f;
            float gridY = Gui.H - 130f - cellH - 14f;
            Gui.Text(new Rect(gridX, gridY - 36f, 400, 34), "ESCOLHA SUA ARMA", 24);
            // Clamps the P1 weapon into the arena range before drawing. For example, a world
            // weapon id of 20 becomes 0.
            if (config.p1Weapon >= 8) config.p1Weapon = 0;      // só as 8 armas da Arena
            for (int i = 0; i < 8; i++)
            {
                var rw = new Rect(gridX + (i % 8) * (cellW + gap), gridY + (i / 8) * (cellH + gap), cellW, cellH);
                // Choosing a different weapon stores it as the profile favourite, saves, and
                // rebuilds the preview, which then plays the flourish.
                if (Gui.Button(rw, WeaponRegistry.Names[i], Gui.PanelLight, 15, config.p1Weapon == i))
                    if (config.p1Weapon != i) { config.p1Weapon = i; p.favoriteWeapon = i; Profile.Save(); RebuildPreview(); }
            }

            // Painel da arma escolhida — acima do bloco das armas.
            int sel = config.p1Weapon;
            Weapon selw = WeaponRegistry.Sample(sel);
            Rect info = new Rect(Gui.W - 600, gridY - 330f, 540, 280);
            Gui.Box(info, Gui.Panel, selw.FxColor);
            Gui.Text(new Rect(info.x + 20, info.y + 14, 400, 40), selw.Name.ToUpperInvariant(), 32, selw.FxColor);

            // Mastery label and bar for the selected weapon. The hint line below names the next
            // unlock.
            int mastery = p.MasteryLevel(sel);
            Gui.Text(new Rect(info.x + 20, info.y + 54, info.width - 40, 24), WeaponRegistry.ClassName(sel) + "  ·  Maestria " + mastery, 18);
            Gui.Bar(new Rect(info.x + 20, info.y + 82, info.width - 40, 6), p.MasteryProgress(sel), Gui.Accent);
            var wStyle = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 17 };
            wStyle.normal.textColor = new Color(1, 1, 1, 0.85f);
            Gui.L(new Rect(info.x + 20, info.y + 96, info.width - 40, 64), selw.Description, wStyle);
            string[] abilities = selw.AbilityNames;
            // Ability entries 1 to 3 are shown on Q, E and R. Entry 0 is not listed.
            Gui.Text(new Rect(info.x + 20, info.y + 162, info.width - 40, 24), "Q  " + abilities[1], BtnF);
            Gui.Text(new Rect(info.x + 20, info.y + 188, info.width - 40, 24), "E  " + abilities[2], BtnF);
            Gui.Text(new Rect(info.x + 20, info.y + 214, info.width - 40, 24), "R  " + abilities[3], BtnF, Gui.Accent);
            // Mastery 0 or 1 points to the aura, 2 or 3 to the golden weapon, and 4 or more
            // reports the maximum.
            string auraInfo = mastery < 2 ? "Maestria 2: aura"
                : mastery < 4 ? "Maestria 4: arma dourada"
                    : "Maestria máxima atual!";
            Gui.Text(new Rect(info.x + 20, info.y + 244, info.width - 40, 24), auraInfo, 15, new Color(1, 1, 1, 0.55f));

            // JOGAR / VOLTAR

            float yBot = Gui.H - 104;
            if (Gui.MenuButton(new Rect(Gui.W - 360, yBot - 6, 300, 66), "JOGAR", "play2", 4, 28))
                StartGame();
            // Online carries the chosen map into the net session only while it is still offline,
            // so an open room keeps its own map.
            if (Gui.MenuButton(new Rect(Gui.W - 680, yBot - 6, 300, 66), "ONLINE", "swords", 2, 26))
            { if (net.phase == NetGame.Phase.Offline) net.arenaMap = config.arenaMap; screen = Screen2.Online; }
            if (Gui.MenuButton(new Rect(Gui.W - 920, yBot, 220, BtnH), "VISUAL DA ARENA", "palette", 0, 17))
            { customizeReturn = Screen2.Menu; screen = Screen2.Customize; }
            if (Gui.MenuButton(new Rect(Gui.W - 1160, yBot, 220, BtnH), "CONTROLES", "keys", 0, BtnF)) showControls = !showControls;
            // Back reopens the hall with its original return screen when the menu came from it.
            // Otherwise it goes to the character list.
            if (Gui.MenuButton(new Rect(60, yBot, 220, BtnH), "VOLTAR", null, 0, BtnF))
            { if (arenaFromHall) { OpenHall(hallReturn); return; } screen = Screen2.Home; ShowPreview(true); }
        }

        /// <summary>
        /// Saves the profile, hides the preview, unpauses and starts a local match with the current
        /// config.
        /// </summary>
        void StartGame()
        {
            Profile.Save();
            ShowPreview(false);
            screen = Screen2.Playing;
            paused = false; if (Fx.I != null) Fx.I.paused = false;
            Sfx.MusicIntensity(true);
            match.StartMatch(config);
        }

        // ---------------- Personalização do personagem ----------------
        // Escolhas por paleta. Ficam salvas no perfil.

        void DrawCustomize()
        {
            // Edits the arena profile's look object in place. Every row changes it directly, and
            // any change rebuilds the preview and saves.
            Profile p = Profile.Current;
            CharacterLook look = p.look;

            ArenaIconTitle(new Rect(60, 30, 900, 70), "VISUAL DA ARENA");
            Gui.Text(new Rect(64, 96, 900, 26), "Aparência usada só no Modo Arena. Seu personagem do mundo não muda.", 17, new Color(1, 1, 1, 0.7f), TextAnchor.UpperLeft, 1);

            // Painel de opções
            Rect panel = new Rect(60, 128, 600, 930);
            Gui.Box(panel, Gui.Panel, Gui.Electric);

            float y = panel.y + 18;

            // Nome (edição por teclado — sem botões de letra)
            Gui.Text(new Rect(panel.x + 24, y + 4, 200, 40), "Nome na arena", 20);
            var nf = new GUIStyle(GUI.skin.textField) { fontSize = 22 };
            // The arena name is edited by keyboard and limited to 16 characters.
            string nn = GUI.TextField(new Rect(panel.x + 200, y, 370, 40), p.playerName, 16, nf);
            if (nn != p.playerName) p.playerName = nn;
            y += 54;

            bool changed = false;
            // Gender is wrapped to 0 or 1 right away, so the hair check below sees a valid value.
            changed |= Row(ref y, panel, "Gênero", CharacterLook.GenderNames[CharacterLook.Mod(look.gender, 2)], ref look.gender, null);
            look.gender = CharacterLook.Mod(look.gender, 2);
            // A hair style not allowed for the gender is replaced and counts as a change.
            if (!CharacterLook.HairAllowed(look.hairStyle, look.gender)) { CharacterLook.FixHair(look); changed = true; }
            if (CharacterLook.FixRetired(look)) changed = true;
            changed |= StyleRow(ref y, panel, CosmeticKind.Hair, ref look.hairStyle, look.gender);
            changed |= Row(ref y, panel, "Cor do cabelo", null, ref look.hairColor, look.Hair);
            changed |= Row(ref y, panel, "Pele", null, ref look.skin, look.Skin);
            changed |= StyleRow(ref y, panel, CosmeticKind.Eyes, ref look.eyeStyle);
            changed |= Row(ref y, panel, "Cor dos olhos", null, ref look.eyeColor, look.Eye);
            if (VoxelFactory.ShowMouth) changed |= StyleRow(ref y, panel, CosmeticKind.Mouth, ref look.mouthStyle);
            // Makeup is offered only for gender 1.
            if (look.gender == 1) changed |= StyleRow(ref y, panel, CosmeticKind.Makeup, ref look.makeup, look.gender);
            changed |= StyleRow(ref y, panel, CosmeticKind.Outfit, ref look.outfitStyle);
            changed |= Row(ref y, panel, "Cor da roupa", null, ref look.outfit, look.Outfit);
            changed |= Row(ref y, panel, "Destaque", null, ref look.accent, look.Accent);
            changed |= StyleRow(ref y, panel, CosmeticKind.Accessory, ref look.accessory);
            // Aura: só para quem tem aura em alguma arma.
            bool hasAuraWeapon = false;
            // Scans all 42 weapon ids. The aura colour row appears as soon as any one of them has
            // an aura.
            for (int w = 0; w < 42; w++) if (p.HasAura(w)) { hasAuraWeapon = true; break; }
            if (hasAuraWeapon)
                changed |= Row(ref y, panel, "Cor da aura", null, ref look.aura, look.Aura);
            else
            {
                // Without an aura weapon, a hint takes the row's place and uses the same 58 units
                // of height.
                Gui.Text(new Rect(panel.x + 24, y + 6, 560, 40), "Aura: chegue à Maestria 2 em uma arma", 18, new Color(1, 1, 1, 0.45f));
                y += 58;
            }
            // Row steps values by one without bounds, so each index is wrapped here. For example,
            // hairColor one past the last colour wraps to 0.
            look.gender = CharacterLook.Mod(look.gender, 2);
            look.hairColor = CharacterLook.Mod(look.hairColor, CharacterLook.HairColors.Length);
            look.skin = CharacterLook.Mod(look.skin, CharacterLook.SkinColors.Length);
            look.eyeColor = CharacterLook.Mod(look.eyeColor, CharacterLook.EyeColors.Length);
            look.outfit = CharacterLook.Mod(look.outfit, CharacterLook.OutfitColors.Length);
            look.accent = CharacterLook.Mod(look.accent, CharacterLook.AccentColors.Length);
            look.aura = CharacterLook.Mod(look.aura, CharacterLook.AuraColors.Length);

            Gui.Text(new Rect(panel.x + 24, y, 560, 30), "Mais estilos: Boutique da Aurora (Himmelstor) e conquistas.", 17, new Color(1f, 0.85f, 0.5f, 0.85f));
            y += 34;

            // Botões
            if (Gui.MenuButton(new Rect(panel.x + 24, y, 270, BtnH), "ALEATÓRIO", null, 0, BtnF))
            {
                // Randomise replaces the profile look with a new object. The changed flag makes
                // the rebuild and save below run.
                CharacterLook r = CharacterLook.Random();
                p.look = r; changed = true;
                using (NetSync.Scope scope = NetSync.Local()) Fx.Burst(previewRoot != null ? previewRoot.position + Vector3.up : Vector3.up, Gui.Accent, 20, 6f, 0.1f, 0.5f, 4f, 0.6f);
            }
            // Save returns to whichever screen opened customization. The world refreshes the
            // player look, and the hall reopens with the preview off.
            if (Gui.MenuButton(new Rect(panel.x + 306, y, 270, BtnH), "SALVAR E VOLTAR", null, 1, BtnF))
            {
                Profile.Save();
                screen = customizeReturn;
                if (screen == Screen2.Home) ShowPreview(true);
                if (customizeReturn == Screen2.World && WorldMode.I != null) WorldMode.I.OnLookChanged();
                if (customizeReturn == Screen2.Hall) { ShowPreview(false); hall.Open(); }
            }

            // Any change rebuilds the preview and saves at once, so leaving without the save
            // button still keeps the edits.
            if (changed) { RebuildPreview(); Profile.Save(); }
        }

        /// <summary>Linha de escolha de visual: ◀ [nome do estilo] ▶, com a contagem de estilos liberados.</summary>
        bool StyleRow(ref float y, Rect panel, CosmeticKind kind, ref int value, int gender = -1)
        {
            // Style row. The value is first wrapped to the cosmetic count, the arrows step through
            // Cosmetics.Step with the gender filter, and the second label line shows the unlocked
            // count over the total for that gender.
            bool changed = false;
            int count = Cosmetics.Count(kind);
            value = CharacterLook.Mod(value, count);
            var r = RowLayout(y, panel);
            Gui.RoundRect(r.row, new Color(1, 1, 1, r.hover ? 0.05f : 0f), 6f);
            Gui.Text(new Rect(r.row.x + 12, r.row.y + 1, r.labelW, r.row.height * 0.6f), Cosmetics.KindName(kind), 16, Color.white, TextAnchor.LowerLeft, 1);
            Gui.Text(new Rect(r.row.x + 12, r.row.y + r.row.height * 0.6f - 1, r.labelW, r.row.height * 0.4f),
                Cosmetics.UnlockedCount(kind, gender) + "/" + Cosmetics.CountFor(kind, gender) + " liberados", 11, new Color(0.75f, 0.82f, 0.95f, 0.5f), TextAnchor.UpperLeft, 0);
            if (Gui.ArrowButton(r.left, -1, Gui.Accent)) { value = Cosmetics.Step(kind, value, -1, gender); changed = true; }
            Gui.GlassInset(r.mid, 6f);
            Gui.TextFit(new Rect(r.mid.x + 8, r.mid.y, r.mid.width - 16, r.mid.height), Cosmetics.Name(kind, value), 15, new Color(1f, 0.88f, 0.58f), TextAnchor.MiddleCenter, 1);
            if (Gui.ArrowButton(r.right, 1, Gui.Accent)) { value = Cosmetics.Step(kind, value, 1, gender); changed = true; }
            y += rowStep;
            return changed;
        }

        /// <summary>
        /// Plain row. The arrows change the value by exactly one with no bounds, and the caller
        /// wraps or clamps it. When a swatch colour is given, it replaces the value text.
        /// </summary>
        bool Row(ref float y, Rect panel, string label, string valueText, ref int value, Color? swatch)
        {
            bool changed = false;
            var r = RowLayout(y, panel);
            Gui.RoundRect(r.row, new Color(1f, 1f, 1f, r.hover ? 0.05f : 0f), 6f);
            Gui.Text(new Rect(r.row.x + 12, r.row.y, r.labelW, r.row.height), label, 16, Color.white, TextAnchor.MiddleLeft, 1);
            if (Gui.ArrowButton(r.left, -1, Gui.Accent)) { value--; changed = true; }
            if (swatch.HasValue)
            {
                // Amostra de cor: caixinha translúcida; a amostra da cor dentro, com brilho fino.
                Gui.GlassInset(r.mid, 6f);
                var color = swatch.Value;
                var s = new Rect(r.mid.x + 5, r.mid.y + 5, r.mid.width - 10, r.mid.height - 10);
                Gui.RoundRect(s, color, 5f);
                Gui.Rect(new Rect(s.x + 4f, s.y + 2f, s.width - 8f, 1.5f), new Color(1, 1, 1, 0.25f));
                Gui.RoundFrame(s, new Color(1f, 1f, 1f, 0.22f), 1f, 5f);
            }
            else
            {
                Gui.GlassInset(r.mid, 6f);
                Gui.TextFit(new Rect(r.mid.x + 8, r.mid.y, r.mid.width - 16, r.mid.height), valueText, 15, new Color(1f, 0.88f, 0.58f), TextAnchor.MiddleCenter, 1);
            }
            if (Gui.ArrowButton(r.right, 1, Gui.Accent)) { value++; changed = true; }
            y += rowStep;
            return changed;
        }

        /// <summary>Geometria de uma linha do painel: rótulo, ◀, valor e ▶ (altura segue rowStep).</summary>
        RowRects RowLayout(float y, Rect panel)
        {
            // With the default rowStep of 58, the row height is clamped to 46 and the arrow size
            // to 38. At a rowStep of 40 they become 34 and 30.
            float h = Mathf.Clamp(rowStep - 8f, 34f, 46f);
            float avs = Mathf.Clamp(h - 4f, 30f, 38f);
            // The value box is 36% of the panel width, kept within 170 to 230. A 600-wide panel
            // gets 216.
            float valW = Mathf.Clamp(panel.width * 0.36f, 170f, 230f);
            var row = new Rect(panel.x + 28f - 12, y, (panel.width - 56f) + 24f, h);
            // Laid out right to left: the right arrow sits 28 in from the edge, the value box 10
            // left of it, the left arrow 10 left of that, and the label gets the rest. For a
            // 600-wide panel at x 60 with rowStep 58, the left arrow starts at 320 and labelW is
            // 226.
            var right = new Rect(panel.xMax - 28f - avs, y + (h - avs) / 2f, avs, avs);
            var mid = new Rect(right.x - 10f - valW, y + (h - 34f) / 2f, valW, 34f);
            var left = new Rect(mid.x - 10f - avs, right.y, avs, avs);
            return new RowRects { row = row, left = left, mid = mid, right = right, labelW = left.x - row.x - 18f, hover = row.Contains(Event.current.mousePosition) };
        }

        /// <summary>
        /// Rects of one option row, plus the label width and whether the mouse is over the row.
        /// </summary>
        struct RowRects { public Rect row, left, mid, right; public float labelW; public bool hover; }

        // ---------------- Pausa ----------------
        void DrawPause()
        {
            // Dark overlay. The title reads MENU online, because the match keeps running
            // underneath.
            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.55f));
            Gui.Text(new Rect(0, Gui.H * 0.3f, Gui.W, 100), NetSync.Online ? "MENU" : "PAUSADO", 90, Color.white, TextAnchor.MiddleCenter, 4);
            float x = Gui.W / 2f - 170;
            if (Gui.Button(new Rect(x, Gui.H * 0.5f, 340, 70), "CONTINUAR", Gui.PanelLight, 28)) { paused = false; Fx.I.paused = false; }
            if (Gui.Button(new Rect(x, Gui.H * 0.5f + 180, 340, 60), "OPÇÕES", Gui.PanelLight, 24)) Options.Open = true;
            // Online there is no real pause. The host can end the match back to the room, and a
            // client can leave the room; both return to the lobby screen. Offline, the last button
            // aborts the match and returns to the arena menu.
            if (NetSync.Online)
            {
                string exitLbl = NetSync.IsHost ? "ENCERRAR (VOLTAR À SALA)" : "SAIR DA SALA";
                if (Gui.Button(new Rect(x - 40, Gui.H * 0.5f + 90, 420, 70), exitLbl, Gui.PanelLight, 24))
                { paused = false; if (NetSync.IsHost) { net.HostBackToLobby(); screen = Screen2.Online; } else { net.Leave(); screen = Screen2.Online; } Sfx.MusicIntensity(false); ShowPreview(true); }
            }
            else if (Gui.Button(new Rect(x, Gui.H * 0.5f + 90, 340, 70), "SAIR PARA O MENU", Gui.PanelLight, 26))
            { paused = false; Fx.I.paused = false; match.Abort(); Sfx.MusicIntensity(false); screen = Screen2.Menu; ShowPreview(true); }
        }

        // ---------------- Resultado ----------------
        void DrawResults()
        {
            MatchManager m = match;
            FighterResult mine = null;
            // The local player's result is the one with human index 0.
            foreach (var r in m.results) if (r.humanIndex == 0) { mine = r; break; }
            // Victory compares the winner team with that result's team. When no such result
            // exists, a team 0 win counts as victory.
            bool victory = mine != null ? m.winnerTeam == mine.team : m.winnerTeam == 0;
            MatchReward rw = m.rewardP1;
            Profile p = Profile.Current;

            Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), new Color(0, 0, 0, 0.35f));
            Gui.Text(new Rect(60, 60, 1200, 140), victory ? "VITÓRIA!" : "DERROTA", 120,
                victory ? Gui.Accent : new Color(1, 0.45f, 0.45f), TextAnchor.UpperLeft, 5);
            Gui.Text(new Rect(66, 200, 800, 40), $"Placar  {m.score[0]}  x  {m.score[1]}", 32);

            // Tabela
            Rect tab = new Rect(60, 270, 700, 120 + m.results.Count * 52);
            // The table is 120 units high plus 52 per result, so 328 for four fighters.
            Gui.Box(tab, Gui.Panel, Gui.Electric);
            Gui.Text(new Rect(tab.x + 24, tab.y + 16, 300, 30), "JOGADOR", 20, Gui.Electric);
            Gui.Text(new Rect(tab.x + 330, tab.y + 16, 150, 30), "ARMA", 20, Gui.Electric);
            Gui.Text(new Rect(tab.x + 480, tab.y + 16, 100, 30), "DANO", 20, Gui.Electric);
            Gui.Text(new Rect(tab.x + 590, tab.y + 16, 100, 30), "K.O.", 20, Gui.Electric);
            float ry = tab.y + 60;
            foreach (var r in m.results)
            {
                Color tc = MatchManager.TeamColors[r.team];
                Gui.Rect(new Rect(tab.x + 24, ry + 6, 8, 30), tc);
                Gui.Text(new Rect(tab.x + 44, ry, 280, 40), r.name + (r == mine ? "  (você)" : ""), 24);
                Gui.Text(new Rect(tab.x + 330, ry, 150, 40), WeaponRegistry.Names[r.weaponId], 22, new Color(1, 1, 1, 0.8f));
                Gui.Text(new Rect(tab.x + 480, ry, 100, 40), Mathf.RoundToInt(r.damage).ToString(), 24);
                Gui.Text(new Rect(tab.x + 590, ry, 100, 40), r.kills.ToString(), 24);
                ry += 52;
            }

            // Recompensas
            Rect rrw = new Rect(Gui.W - 660, 270, 600, 330);
            Gui.Box(rrw, Gui.Panel, Gui.Accent);
            Gui.Text(new Rect(rrw.x + 24, rrw.y + 16, 500, 40), "+" + rw.xp + " XP", 48, Gui.Accent);
            Gui.Text(new Rect(rrw.x + 24, rrw.y + 80, 500, 34), "Nível " + p.level, 28);
            Gui.Bar(new Rect(rrw.x + 24, rrw.y + 120, rrw.width - 48, 18), p.xp / (float)Profile.XpForLevel(p.level), Gui.Accent);
            float oy = rrw.y + 160;
            // The level-up banner pulses between the accent colour and white.
            if (rw.newLevel > rw.oldLevel)
            {
                Gui.Text(new Rect(rrw.x + 24, oy, 550, 34), "SUBIU DE NÍVEL!", 28, Color.Lerp(Gui.Accent, Color.white, Mathf.PingPong(Time.unscaledTime * 2f, 1f)));
                oy += 40;
            }
            // Mastery is shown for the weapon actually used in the match, falling back to the
            // configured weapon.
            int shownWeapon = mine != null ? mine.weaponId : config.p1Weapon;
            Gui.Text(new Rect(rrw.x + 24, oy, 550, 34), $"Maestria {WeaponRegistry.Names[shownWeapon]}: {p.MasteryLevel(shownWeapon)}", 24);
            Gui.Bar(new Rect(rrw.x + 24, oy + 36, rrw.width - 48, 10), p.MasteryProgress(shownWeapon), WeaponRegistry.Sample(shownWeapon).FxColor);
            oy += 60;
            // Reaching mastery 2 announces the aura, reaching 4 the golden weapon, and any other
            // rise shows a generic message.
            if (rw.newMastery > rw.oldMastery)
            {
                string m2 = rw.newMastery == 2 ? ("Desbloqueou: AURA (personalize a cor!)")
                    : ((rw.newMastery == 4) ? ("Desbloqueou: ARMA DOURADA") : ("Maestria aumentou!"));
                Gui.Text(new Rect(rrw.x + 24, oy, 560, 34), m2, 22, Gui.Accent);
            }

            // Online results: only the host can start a rematch or return to the room, while
            // clients wait or leave. The offline buttons below are skipped.
            if (NetSync.Online)
            {
                if (NetSync.IsHost)
                {
                    if (Gui.Button(new Rect(Gui.W - 380, Gui.H - 120, 320, 80), "REVANCHE", Color.Lerp(Gui.Accent, Color.black, 0.25f), 34))
                        net.StartOnlineMatch();
                    if (Gui.Button(new Rect(Gui.W - 720, Gui.H - 110, 320, 64), "SALA", Gui.PanelLight, 26))
                    { net.HostBackToLobby(); screen = Screen2.Online; Sfx.MusicIntensity(false); RebuildPreview(); }
                }
                else
                {
                    Gui.Text(new Rect(Gui.W - 760, Gui.H - 190, 700, 40), "Aguardando o host (revanche ou sala)...", 24, Gui.Electric, TextAnchor.UpperRight);
                    if (Gui.Button(new Rect(Gui.W - 380, Gui.H - 110, 320, 64), "SAIR DA SALA", Gui.PanelLight, 24)) { net.Leave(); screen = Screen2.Online; Sfx.MusicIntensity(false); RebuildPreview(); }
                }
                return;
            }
            // An offline rematch replays with the same config.
            if (Gui.Button(new Rect(Gui.W - 380, Gui.H - 120, 320, 80), "REVANCHE", Color.Lerp(Gui.Accent, Color.black, 0.25f), 34))
                StartGame();
            if (Gui.Button(new Rect(Gui.W - 720, Gui.H - 110, 320, 64), "MENU", Gui.PanelLight, 26))
            { screen = Screen2.Menu; Sfx.MusicIntensity(false); RebuildPreview(); }
        }

        // ---------------- Online ----------------
        void DrawOnline()
        {
            // Já em partida dos Salões: esta tela não é desenhada.
            if (hall != null && hall.InMatch)
                return;
            // Online lobby screen. It draws nothing while a hall match runs.
            Gui.Text(new Rect(60, 40, 900, 70), "JOGAR ONLINE", 64, Gui.Electric, TextAnchor.UpperLeft, 4);
            Gui.Text(new Rect(64, 112, 900, 34), "Crie uma sala e passe o código para seus amigos", 22, new Color(1, 1, 1, 0.75f));

            Profile p = Profile.Current;
            Rect panel = new Rect(60, 170, 720, 760);
            Gui.Box(panel, Gui.Panel, Gui.Electric);
            float bx = panel.x + 28, y = panel.y + 24;

            // The offline and connecting phases show the create and join controls, with their
            // clicks ignored while connecting. Any other phase shows the room.
            if (net.phase == NetGame.Phase.Offline || net.phase == NetGame.Phase.Connecting)
            {
                bool busy = net.phase == NetGame.Phase.Connecting;
                Gui.Text(new Rect(bx, y, 600, 34), "Seu nome: " + p.playerName, 24);
                y += 60;
                if (Gui.Button(new Rect(bx, y, 660, 80), busy ? "CONECTANDO..." : "CRIAR SALA", Color.Lerp(Gui.Accent, Color.black, 0.25f), 34) && !busy)
                    net.CreateRoom();
                y += 120;

                Gui.Text(new Rect(bx, y, 600, 34), "Ou entre com o código de um amigo:", 24);
                y += 44;
                var cs = new GUIStyle(GUI.skin.textField) { fontSize = 40, alignment = TextAnchor.MiddleCenter };
                // The join code is upper-cased as it is typed and capped at 12 characters.
                joinCode = GUI.TextField(new Rect(bx, y, 400, 70), joinCode, 12, cs).ToUpperInvariant();
                if (Gui.Button(new Rect(bx + 420, y, 240, 70), "ENTRAR", Gui.PanelLight, 30) && !busy)
                    net.JoinRoom(joinCode);
                y += 110;
            }
            else
            {
                // LOBBY
                Gui.Text(new Rect(bx, y, 300, 30), "CÓDIGO DA SALA", 22, Gui.Electric);
                y += 32;
                Gui.Text(new Rect(bx, y, 460, 80), net.Code, 64, Gui.Accent, TextAnchor.UpperLeft, 3);
                // Copies the room code to the system clipboard and pops a local confirmation text
                // above the preview.
                if (Gui.Button(new Rect(bx + 470, y + 6, 190, 60), "COPIAR", Gui.PanelLight, 26))
                { GUIUtility.systemCopyBuffer = net.Code; using (NetSync.Scope scope = NetSync.Local()) Fx.Text("Copiado!", previewRoot != null ? previewRoot.position + Vector3.up * 2.3f : Vector3.up, Gui.Accent, 1f, 0.8f); }
                y += 100;

                bool isHost = NetSync.IsHost;
                Gui.Text(new Rect(bx, y, 300, 30), "MODO", 22, Gui.Electric);
                Gui.Text(new Rect(bx + 340, y, 300, 30), "MAPA", 22, Gui.Electric);
                y += 32;
                for (int i = 0; i < 2; i++)
                {
                    // Online modes use MatchMode 4 for 1x1 and 5 for 2x2.
                    var mm = (MatchMode)(i == 0 ? 4 : 5);
                    // Only the host's clicks change the mode. Each change resends the roster so
                    // clients see it.
                    if (Gui.Button(new Rect(bx + i * 170, y, 160, 54), i == 0 ? "1x1" : "2x2", Gui.PanelLight, 26, net.onlineMode == mm) && isHost) { net.onlineMode = mm; net.SendRoster(); }
                }
                Rect mapRow = new Rect(bx + 340, y, 320, 54);
                Gui.Box(mapRow, Gui.PanelLight, null);
                int lb = net.arenaMap;
                {
                    // The host gets arrow buttons, so the map name is inset 50 units on each side
                    // instead of 10.
                    float padI = isHost ? 50f : 10f;
                    if (isHost && Gui.ArrowButton(new Rect(mapRow.x + 8, mapRow.y + 8, 38, 38), -1, Gui.Accent)) { net.arenaMap = ArenaMaps.CycleArcade(lb, -1); net.SendRoster(); }
                    if (isHost && Gui.ArrowButton(new Rect(mapRow.xMax - 46, mapRow.y + 8, 38, 38), 1, Gui.Accent)) { net.arenaMap = ArenaMaps.CycleArcade(lb, 1); net.SendRoster(); }
                    Gui.TextFit(new Rect(mapRow.x + padI, mapRow.y + 4, mapRow.width - padI * 2, 46), ArenaMaps.ArcadeName(lb), 20, Color.white, TextAnchor.MiddleCenter, 1);
                }
                y += 72;

                Gui.Text(new Rect(bx, y, 600, 30), "JOGADORES (vagas vazias viram bots)", 22, Gui.Electric);
                y += 36;
                foreach (var rp in net.roster)
                {
                    // The team index is clamped to 0 or 1 for the colour lookup.
                    Color tc = MatchManager.TeamColors[Mathf.Clamp(rp.team, 0, 1)];
                    Rect rr = new Rect(bx, y, 660, BtnH);
                    Gui.Rect(rr, new Color(1, 1, 1, 0.05f));
                    Gui.Rect(new Rect(rr.x, rr.y, 8, rr.height), tc);
                    bool me = rp.id == NetSync.LocalId;
                    Gui.Text(new Rect(rr.x + 20, rr.y + 10, 300, 34), (rp.name ?? "?") + (me ? "  (você)" : "") + (rp.id == 0 ? "  [host]" : ""), 22);
                    Gui.Text(new Rect(rr.x + 330, rr.y + 12, 160, 34), WeaponRegistry.Names[Mathf.Clamp(rp.weapon, 0, 41)], 20, new Color(1, 1, 1, 0.8f));
                    // The host can move a player between team 0 and team 1.
                    if (isHost && Gui.Button(new Rect(rr.x + 490, rr.y + 6, 160, 40), "TROCAR TIME", Gui.PanelLight, 16)) net.SetTeam(rp.id, 1 - rp.team);
                    y += 58;
                }

                // The weapon row starts no higher than 520 below the panel top, so it does not
                // jump around with short rosters.
                y = Mathf.Max(y, panel.y + 520);
                Gui.Text(new Rect(bx, y, 300, 30), "SUA ARMA", 22, Gui.Electric);
                y += 32;
                for (int i = 0; i < 8; i++)
                {
                    // The highlight follows the profile favourite. Picking another weapon sends it
                    // to the room, sets the arena config and rebuilds the preview.
                    if (Gui.Button(new Rect(bx + i * 222, y, 214, 54), WeaponRegistry.Names[i], Gui.PanelLight, 24, p.favoriteWeapon == i))
                        if (p.favoriteWeapon != i) { net.SetLocalWeapon(i); config.p1Weapon = i; RebuildPreview(); }
                }
                y += 80;

                if (isHost)
                { if (Gui.Button(new Rect(bx, y, 420, 80), "COMEÇAR PARTIDA", Color.Lerp(Gui.Accent, Color.black, 0.25f), 30)) net.StartOnlineMatch(); }
                else
                    Gui.Text(new Rect(bx, y + 20, 440, 40), "Aguardando o host começar...", 24, Gui.Accent);

                if (Gui.Button(new Rect(bx + 440, y + 8, 220, 64), "SAIR DA SALA", Gui.PanelLight, 22)) net.Leave();
            }

            // Status messages starting with the two failure prefixes are drawn red; all others use
            // the electric colour.
            if (!string.IsNullOrEmpty(net.status))
                Gui.Text(new Rect(60, panel.yMax + 16, 1600, 40), net.status, 22, (net.status.StartsWith("Não") || net.status.StartsWith("A conexão")) ? new Color(1, 0.5f, 0.45f) : Gui.Electric);

            // Voltar
            if (net.phase == NetGame.Phase.Offline && Gui.Button(new Rect(Gui.W - 380, Gui.H - 110, 320, 70), "VOLTAR", Gui.PanelLight, 28))
                screen = Screen2.Menu;
        }

        // ---------------- Controles ----------------
        void DrawControls()
        {
            // Static controls overlay that only FECHAR closes. While it is open, OnGUI skips input
            // for the screen below.
            Rect p = new Rect(Gui.W / 2f - 430, 120, 860, 520);
            Gui.Box(p, new Color(0.05f, 0.04f, 0.1f, 0.95f), Gui.Electric);
            Gui.Text(new Rect(p.x + 30, p.y + 20, 600, 50), "CONTROLES", 40, Gui.Accent);

            string kb =
@"TECLADO + MOUSE (P1)
WASD  mover        Mouse  mirar
Clique esquerdo  combo (segure)
Q / clique direito  habilidade 1
E  habilidade 2        R  ULTIMATE
Shift  esquiva        Espaço  pular        Esc  pausa";
            string pad =
@"CONTROLE (P2)
Analógico esq.  mover    dir.  mirar
X / RT  combo        LB  habilidade 1
RB / B  habilidade 2   Y / LT  ULTIMATE
A  esquiva        Start  pausa";

            var st = new GUIStyle(GUI.skin.label) { fontSize = 21, wordWrap = true };
            st.normal.textColor = Color.white;
            Gui.L(new Rect(p.x + 30, p.y + 90, 400, 300), kb, st);
            Gui.L(new Rect(p.x + 440, p.y + 90, 400, 300), pad, st);

            Gui.Text(new Rect(p.x + 30, p.y + 320, 800, 120), "MUNDO: F interagir  •  H elixir  •  K árvore  •  M mapa  •  roda do mouse: zoom  •  Z/C: girar câmera", 19, Color.white);
            Gui.Text(new Rect(p.x + 30, p.y + 370, 800, 120), "Dica: empurre o inimigo contra paredes e pilares para atordoá-lo.\nQuanto menos vida, mais longe ele voa!", 21, Gui.Electric);

            if (Gui.Button(new Rect(p.xMax - 210, p.yMax - 80, 180, 56), "FECHAR", Gui.PanelLight, 24))
                showControls = false;
        }

        // ---------------- Mundo: Salão de Jogos ----------------
        // O Salão abre de DENTRO do mundo. "Voltar" retoma o personagem; se o servidor caiu, volta ao login.

        void OpenHallFromWorld()
        {
            // Opening the hall from the world unpauses and remembers the online state. It then
            // swaps the world hero's look and name into the arena profile and marks the hall as
            // from-world before opening it with World as the return screen.
            paused = false; if (Fx.I != null) Fx.I.paused = false;
            hallFromWorld = true;
            hallWasOnline = WorldNet.Online;
            hallWorldLost = null;
            ApplyWorldIdentity();
            hall.FromWorld = true;
            OpenHall(Screen2.World);
            // A hall invite queued in the world is taken and cleared before it is accepted, so it
            // is used only once.
            HallInvite invite = WorldMode.PendingHallInvite;
            WorldMode.PendingHallInvite = null;
            if (invite != null) hall.AcceptInvite(invite);
        }

        /// <summary>
        /// Leaving a hall opened from the world restores the arena look and clears the party names.
        /// It then re-enters the world, or logs out to the login screen if the connection dropped
        /// meanwhile.
        /// </summary>
        void ReturnToWorldFromHall()
        {
            hallFromWorld = false;
            hall.FromWorld = false;
            arenaFromHall = false;
            RestoreArenaIdentity();
            WorldMode.HallPartyNames.Clear();
            // The connection counts as lost when a reason was recorded, or when the session was
            // online and is now offline.
            if (hallWorldLost != null || (hallWasOnline && !WorldNet.Online))
            {
                // An error already on the login screen is kept. Otherwise the recorded reason is
                // shown, or a generic message when the reason was empty.
                if (string.IsNullOrEmpty(loginError))
                    loginError = string.IsNullOrEmpty(hallWorldLost) ? "A conexão com o servidor caiu." : hallWorldLost;
                hallWorldLost = null;
                if (Account.LoggedIn) Account.Logout();
                loginUser = Account.LastUser;
                screen = Screen2.Login;
                ShowPreview(true);
                Sfx.PlayMusic(Music.Menu);
                return;
            }
            EnterWorld();
        }

        /// <summary>O servidor caiu com o Salão aberto a partir do mundo: devolve o visual da Arena e avisa o Salão.</summary>
        void HallWorldDisconnected(string reason)
        {
            // A null reason is stored as an empty string, so the loss is still detected on return.
            hallWorldLost = reason ?? "";
            RestoreArenaIdentity();
            if (hall != null) hall.WorldConnectionLost();
        }

        /// <summary>Guarda o visual da Arena (memória + disco) e põe o visual do personagem do mundo no lugar.</summary>
        void ApplyWorldIdentity()
        {
            // Runs once per swap. Without a world look or a profile it does nothing, and the flag
            // stays false.
            if (hallIdentity) return;
            WorldSave ws = WorldSave.Current;
            Profile p = Profile.Current;
            if (ws == null || ws.look == null || p == null) return;
            if (p.look == null) p.look = new CharacterLook();
            hallSavedLook = JsonUtility.ToJson(p.look);
            hallSavedName = p.playerName;
            try
            {
                string key = HallIdKey + Account.Suffix;
                // The disk backup is written only when none exists yet, so an older backup of the
                // real arena identity is never replaced by an already swapped one. Errors here are
                // ignored and the swap goes on.
                if (!PlayerPrefs.HasKey(key))
                {
                    PlayerPrefs.SetString(key, hallSavedName + "\n" + hallSavedLook);
                    PlayerPrefs.Save();
                }
            }
            catch { }
            // hallGear is cleared on the world look and also on the clone the profile now uses.
            ws.look.hallGear = "";
            p.look = ws.look.Clone();
            p.look.hallGear = "";
            // The world name replaces the arena name only when it is not blank, cut to 16
            // characters. A 20-character name keeps its first 16.
            if (!string.IsNullOrWhiteSpace(ws.charName))
                p.playerName = ws.charName.Length > 16 ? ws.charName.Substring(0, 16) : ws.charName;
            hallIdentity = true;
        }

        /// <summary>
        /// Puts back the saved arena look and name, saves the profile and deletes the disk backup.
        /// If the saved look fails to parse, the current look stays but still has hallGear cleared.
        /// </summary>
        void RestoreArenaIdentity()
        {
            if (!hallIdentity) return;
            hallIdentity = false;
            Profile p = Profile.Current;
            if (p != null)
            {
                try
                {
                    CharacterLook saved = JsonUtility.FromJson<CharacterLook>(hallSavedLook);
                    if (saved != null) { saved.hallGear = ""; p.look = saved; }
                }
                catch { }
                if (p.look != null) p.look.hallGear = "";
                if (hallSavedName != null) p.playerName = hallSavedName;
                Profile.Save();
            }
            try
            {
                // The backup is deleted only after the profile is saved, so a crash in between
                // still finds it on the next launch.
                PlayerPrefs.DeleteKey(HallIdKey + Account.Suffix);
                PlayerPrefs.Save();
            }
            catch { }
            hallSavedLook = hallSavedName = null;
        }

        /// <summary>O jogo fechou com o Salão aberto: restaura do disco o visual da Arena guardado.</summary>
        void RecoverHallIdentity()
        {
            // Crash recovery. When no swap is active in this session but a backup exists, the
            // saved look and name are restored and the backup is removed.
            if (hallIdentity) return;
            try
            {
                string key = HallIdKey + Account.Suffix;
                if (!PlayerPrefs.HasKey(key)) return;
                string data = PlayerPrefs.GetString(key, "");
                // The key is deleted before parsing, so a damaged entry is dropped rather than
                // tried again on every launch.
                PlayerPrefs.DeleteKey(key);
                PlayerPrefs.Save();
                // The backup holds the name, a newline, then the look JSON. The split uses the
                // first newline; without one, nothing is restored.
                int nl = data.IndexOf('\n');
                if (nl < 0) return;
                CharacterLook look = JsonUtility.FromJson<CharacterLook>(data.Substring(nl + 1));
                Profile p = Profile.Current;
                if (p == null || look == null) return;
                look.hallGear = "";
                p.look = look;
                p.playerName = data.Substring(0, nl);
                Profile.Save();
                Debug.Log("[Salão] visual da Arena restaurado (o jogo tinha fechado com o Salão de Jogos aberto).");
            }
            catch (System.Exception ex) { Debug.LogWarning("[Salão] restaurar o visual da Arena: " + ex.Message); }
        }

        /// <summary>
        /// On a normal quit with the hall swap active, the arena identity is restored, so no backup
        /// is left behind.
        /// </summary>
        void OnApplicationQuit()
        {
            if (hallIdentity) RestoreArenaIdentity();
        }

        // ---------------- Fogueira do menu inicial ----------------
        // Semicírculo de 4 lugares ao redor do fogo: seu personagem e os outros heróis sentam ali.

        static Vector3 CampF
        {
            // The fire centre sits 10 units ahead of the login scenery origin, slightly raised.
            get { return LoginScenery.Origin + new Vector3(0f, 0.02f, 10f); }
        }

        /// <summary>
        /// Four seats on a semicircle: slot 0 at 150°, then 110°, 70° and 30°. Slots outside 0 to 3
        /// are clamped.
        /// </summary>
        static float CampAngle(int slot) { return (150f - Mathf.Clamp(slot, 0, 3) * 40f) * Mathf.Deg2Rad; }

        static Vector3 CampDir(int slot)
        {
            float a = CampAngle(slot);
            return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
        }

        /// <summary>
        /// The sitting spot is CampSeatR (4.6) out along the slot's ray. The logs sit just behind
        /// it at 4.65.
        /// </summary>
        static Vector3 CampSeat(int slot) { return CampF + CampDir(slot) * CampSeatR; }

        /// <summary>
        /// The standing spot is on the same ray but closer to the fire, at 4 units instead of 4.6.
        /// </summary>
        static Vector3 CampStand(int slot) { return CampF + CampDir(slot) * 4f; }

        /// <summary>
        /// Yaw that turns +Z toward the fire (direction -d), minus the holder's base 205. With the
        /// holder at 205 plus zero drag, the character faces the fire.
        /// </summary>
        static float CampFaceRootYaw(int slot)
        {
            Vector3 d = CampDir(slot);
            return Mathf.Atan2(-d.x, -d.z) * Mathf.Rad2Deg - 205f;
        }

        /// <summary>
        /// Camera yaw looking out along the seat direction, turned 12 degrees further.
        /// </summary>
        static float CampYaw(int slot)
        {
            Vector3 d = CampDir(slot);
            return Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg + 12f;
        }

        /// <summary>
        /// The campfire is built lazily on first show; after that it is only switched on and off.
        /// </summary>
        void ShowCamp(bool on)
        {
            if (!on)
            {
                if (campRoot != null) campRoot.gameObject.SetActive(false);
                return;
            }
            if (campRoot == null) BuildCamp();
            campRoot.gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds the fire pit, six animated flame cubes, the point light and four seating logs
        /// under one root at the world origin.
        /// </summary>
        void BuildCamp()
        {
            campRoot = new GameObject("Fogueira").transform;
            campRoot.position = Vector3.zero;
            Vector3 f = CampF;
            campFire = VoxelFactory.Pivot(campRoot, f, "Fogo");
            Color stoneA = VoxelFactory.Hex("8a8f96");
            Color stoneB = VoxelFactory.Hex("6a6f78");
            Color wood = VoxelFactory.Hex("6b4a2f");
            Color woodDark = VoxelFactory.Hex("4a321f");
            Color ash = VoxelFactory.Hex("2a2626");
            // Anel de pedras
            for (int i = 0; i < 10; i++)
            {
                // Ten stones spaced 36° apart on a ring of radius 1.15, alternating two greys.
                // Their heights cycle 0.32, 0.38, 0.44, and each is turned to follow the ring.
                float a = i / 10f * Mathf.PI * 2f;
                VoxelFactory.Cube(campFire, new Vector3(Mathf.Cos(a) * 1.15f, 0.16f, Mathf.Sin(a) * 1.15f),
                    new Vector3(0.5f, 0.32f + i % 3 * 0.06f, 0.42f), i % 2 == 0 ? stoneA : stoneB, false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f);
            }
            VoxelFactory.Cube(campFire, new Vector3(0f, 0.04f, 0f), new Vector3(1.9f, 0.08f, 1.9f), ash, false, false, false, "v");
            // Lenha cruzada
            for (int i = 0; i < 4; i++)
            {
                // Four logs stacked 0.05 apart, each turned 45° more than the last, with
                // alternating tilt, form the crossed pile.
                VoxelFactory.Cube(campFire, new Vector3(0f, 0.22f + i * 0.05f, 0f), new Vector3(1.5f, 0.22f, 0.24f),
                    i % 2 == 0 ? wood : woodDark, false, false, true, "v")
                    .transform.localRotation = Quaternion.Euler(0f, i * 45f, i % 2 == 0 ? 8f : -8f);
            }
            VoxelFactory.Cube(campFire, new Vector3(0f, 0.3f, 0f), new Vector3(0.7f, 0.12f, 0.7f), VoxelFactory.Hex("ff6a1a"), true, false, true, "v");
            // Chamas (animadas em UpdateCamp)
            campFlames.Clear();
            Color[] flameCols = { VoxelFactory.Hex("ffcf4a"), VoxelFactory.Hex("ff9a2a"), VoxelFactory.Hex("ff6a1a"),
                VoxelFactory.Hex("ffe08a"), VoxelFactory.Hex("ff7a2a"), VoxelFactory.Hex("ffb84a") };
            // Flames are created at the origin at unit size. UpdateCamp positions and scales them
            // every frame.
            for (int i = 0; i < 6; i++)
            {
                GameObject flame = VoxelFactory.Cube(campFire, Vector3.zero, Vector3.one, flameCols[i], true, false, false, "Chama");
                campFlames.Add(flame.transform);
            }
            var lightGo = new GameObject("LuzFogo");
            lightGo.transform.SetParent(campFire, false);
            lightGo.transform.localPosition = new Vector3(0f, 1.4f, 0f);
            campLight = lightGo.AddComponent<Light>();
            campLight.type = LightType.Point;
            campLight.color = VoxelFactory.Hex("ffa65a");
            campLight.range = 11f;
            campLight.intensity = 1.5f;
            // Soft shadows are used only on performance tier 0; higher tiers get none.
            campLight.shadows = PerfTier.Level >= 1 ? LightShadows.None : LightShadows.Soft;
            // Troncos para sentar
            for (int i = 0; i < 4; i++)
            {
                // Logs sit at radius 4.65, just behind the 4.6 seat, each turned along its slot
                // direction.
                Vector3 dir = CampDir(i);
                Vector3 pos = CampF + dir * 4.65f;
                Transform log = VoxelFactory.Pivot(campRoot, pos, "Tronco");
                log.rotation = Quaternion.LookRotation(dir);
                VoxelFactory.Cube(log, new Vector3(0f, 0.22f, 0f), new Vector3(1.9f, 0.44f, 0.55f), wood, false, false, true, "v");
                VoxelFactory.Cube(log, new Vector3(0f, 0.445f, 0f), new Vector3(1.7f, 0.02f, 0.4f), VoxelFactory.Hex("8a6a48"), false, false, false, "v");
                VoxelFactory.Cube(log, new Vector3(0.96f, 0.22f, 0f), new Vector3(0.04f, 0.38f, 0.48f), VoxelFactory.Hex("c8a878"), false, false, false, "v");
                VoxelFactory.Cube(log, new Vector3(-0.96f, 0.22f, 0f), new Vector3(0.04f, 0.38f, 0.48f), VoxelFactory.Hex("c8a878"), false, false, false, "v");
            }
        }

        /// <summary>Recria os outros heróis sentados ao redor do fogo.</summary>
        void CampRefreshSeated()
        {
            // Destroys all previous sitters, then seats every other slot that has a created hero.
            // The selected slot is skipped, because the preview model takes its place.
            foreach (var s in campSitters)
                if (s.root != null) Destroy(s.root.gameObject);
            campSitters.Clear();
            if (campRoot == null) return;
            for (int i = 0; i < 4; i++)
            {
                if (i == WorldSave.Slot) continue;
                WorldSave ws = WorldSave.Peek(i);
                if (ws == null || !ws.charCreated || ws.look == null) continue;
                Vector3 dir = CampDir(i);
                Transform seat = VoxelFactory.Pivot(campRoot, CampF + dir * CampSeatR, "Sentado_" + i);
                // The seat is rotated to face back toward the fire.
                seat.rotation = Quaternion.LookRotation(-dir);
                CharacterModel model = VoxelFactory.BuildCharacter(seat, ws.look, MatchManager.TeamColors[0]);
                try
                {
                    if (ws.equip != null && ws.equip.Length >= 4)
                        EquipVisuals.Apply(model, ws.ShownGear(0), ws.ShownGear(1), ws.ShownGear(2), ws.ShownGear(3), true);
                }
                catch (System.Exception ex) { Debug.LogWarning("[Fogueira] armadura do sentado: " + ex.Message); }
                model.CollectRenderers();
                // k keeps the race scale, so the sitting pose and the label heights match the body
                // size.
                campSitters.Add(new CampSitter
                {
                    slot = i, root = seat, model = model, k = VoxelFactory.RaceScale(ws.look),
                    name = string.IsNullOrEmpty(ws.charName) ? "Herói" : ws.charName, level = ws.level
                });
            }
        }

        /// <summary>O herói começa sentado no seu lugar e se levanta (animado em CampPose).</summary>
        void CampStartEntrance()
        {
            // Restarts the entrance timer and puts the preview on the seat with no drag yaw.
            // CampPose then raises it.
            campEnterT = 0f;
            campLanded = false;
            if (previewRoot != null) previewRoot.position = CampSeat(WorldSave.Slot);
            previewYaw = 0f;
            if (previewHolder != null) previewHolder.localRotation = Quaternion.Euler(0f, 205f, 0f);
        }

        void UpdateCamp()
        {
            // Runs only while the campfire is built and active.
            if (campRoot == null || !campRoot.gameObject.activeSelf) return;
            float t = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;
            campFlare = Mathf.Max(0f, campFlare - dt * 1.6f);
            for (int i = 0; i < campFlames.Count; i++)
            {
                Transform fl = campFlames[i];
                // Each flame loops a life from 0 to 1 at its own rate (1.1 + 0.13 i) and phase.
                // Over that life it rises from 0.45, shrinks from 0.55 to 0.08 and spirals in from
                // radius 0.22.
                float life = Mathf.Repeat(t * (1.1f + i * 0.13f) + i * 0.37f, 1f);
                float ang = (float)i / campFlames.Count * Mathf.PI * 2f + t * 0.6f;
                float rad = 0.22f * (1f - life);
                float size = Mathf.Lerp(0.55f, 0.08f, life) * (1f + campFlare * 0.6f);
                fl.localPosition = new Vector3(Mathf.Cos(ang) * rad, 0.45f + life * (1.3f + campFlare), Mathf.Sin(ang) * rad);
                fl.localScale = Vector3.one * size;
                fl.localRotation = Quaternion.Euler(life * 90f, ang * 57f, 0f);
            }
            if (campLight != null)
            {
                // Without a Background, the light uses full night values.
                float night = Background.I != null ? Background.I.Night : 1f;
                float flicker = Mathf.PerlinNoise(t * 5.5f, 0.3f) * 0.65f + Mathf.PerlinNoise(t * 13f, 2.1f) * 0.35f;
                // Intensity runs from 0.55 by day to 1.55 at night, plus Perlin flicker and flare.
                // At night, with flicker 0.5 and no flare, it is exactly 1.55 with a range of
                // 11.5.
                campLight.intensity = Mathf.Lerp(0.55f, 1.55f, night) + (flicker - 0.5f) * Mathf.Lerp(0.2f, 0.5f, night) + campFlare * 1.5f;
                campLight.range = Mathf.Lerp(8f, 11.5f, night);
                campLight.transform.localPosition = new Vector3((flicker - 0.5f) * 0.12f, 1.35f + flicker * 0.12f, 0f);
            }
            // Faíscas
            campEmberT -= dt;
            if (campEmberT <= 0f && Fx.I != null)
            {
                // One ember every 0.07 seconds, about 14 per second, spawned locally.
                campEmberT = 0.07f;
                using (NetSync.Scope scope = NetSync.Local())
                {
                    Vector2 o = Random.insideUnitCircle * 0.4f;
                    Fx.Mote(CampF + new Vector3(o.x, 0.8f, o.y),
                        new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(1.2f, 2.4f), Random.Range(-0.3f, 0.3f)),
                        VoxelFactory.Hex("ffd27a"), new Color(1f, 0.35f, 0.1f, 0f), 0.06f, 1.6f, -0.1f);
                }
            }
            // Pose sentada dos outros heróis
            foreach (var s in campSitters)
            {
                if (s.model == null || s.model.hips == null) continue;
                CharacterModel m = s.model;
                float b = Mathf.Sin(t * 1.7f + s.slot * 1.3f);
                // The hips are lowered to 0.5 divided by the race scale, so smaller bodies still
                // reach the log.
                m.hips.localPosition = new Vector3(0f, 0.5f / s.k, 0f);
                m.legL.localRotation = Quaternion.Euler(-82f, 0f, -6f);
                m.legR.localRotation = Quaternion.Euler(-82f, 0f, 6f);
                m.torso.localRotation = Quaternion.Euler(6f + b, 0f, 0f);
                m.armR.localRotation = Quaternion.Euler(-58f + b * 2f, 0f, 10f);
                m.armL.localRotation = Quaternion.Euler(-58f - b * 2f, 0f, -10f);
                m.head.localRotation = Quaternion.Euler(8f + Mathf.Sin(t * 0.4f + s.slot) * 3f, Mathf.Sin(t * 0.3f + s.slot * 2f) * 12f, 0f);
            }
        }

        /// <summary>Pose do herói na fogueira: sentado, depois se levanta e vai pro lugar em pé; a arma surge no fim.</summary>
        bool CampPose(CharacterModel m, float t, float breathe)
        {
            // Returns false when no preview exists, so Update falls back to the standing idle
            // pose.
            if (previewRoot == null || previewHolder == null) return false;
            int slot = WorldSave.Slot;
            // Frame time is capped at 0.05, so a hitch does not skip part of the animation.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            float scale = Mathf.Max(0.01f, previewRoot.localScale.y) * Mathf.Max(0.01f, m.root != null ? m.root.localScale.y : 1f);
            // The sitting hip height is divided by the combined root scale, so the seat height
            // stays the same in world space.
            float seatY = 0.5f / scale;
            if (campEnterT < 2.3f) campEnterT += dt;
            // Timeline: the hero sits until 0.8 s, then rises over the next 1.5 s. s is a
            // smoothstep of that progress.
            float rise = Mathf.Clamp01((campEnterT - 0.8f) / 1.5f);
            float s = rise * rise * (3f - 2f * rise);
            // Walking to the standing spot starts once s passes 0.15 and finishes at s = 0.75,
            // smoothed once more.
            float move = Mathf.Clamp01((s - 0.15f) / 0.6f);
            move = move * move * (3f - 2f * move);
            previewRoot.position = Vector3.Lerp(CampSeat(slot), CampStand(slot), move);
            float br = breathe * s;
            m.hips.localPosition = new Vector3(0f, Mathf.Lerp(seatY, m.hipsY + br * 0.015f, s), 0f);
            m.legL.localRotation = Quaternion.Euler(Mathf.Lerp(-82f, 0f, s), 0f, Mathf.Lerp(-6f, -2f, s));
            m.legR.localRotation = Quaternion.Euler(Mathf.Lerp(-82f, 0f, s), 0f, Mathf.Lerp(6f, 2f, s));
            // The forward lean peaks at 24 degrees halfway through rising.
            float lean = Mathf.Sin(s * Mathf.PI) * 24f;
            m.torso.localRotation = Quaternion.Euler(Mathf.Lerp(6f, br * 1f, s) + lean, 0f, 0f);
            m.armR.localRotation = Quaternion.Euler(Mathf.Lerp(-58f, br * 1.5f, s), 0f, Mathf.Lerp(10f, 5f, s));
            m.armL.localRotation = Quaternion.Euler(Mathf.Lerp(-58f, br * 1.5f, s), 0f, Mathf.Lerp(-10f, -5f, s));
            // Arma surge com um leve exagero (ease-out back).
            float w = Mathf.Clamp01((rise - 0.78f) / 0.22f);
            const float c1 = 1.70158f;
            float c3 = c1 + 1f;
            float wm = w - 1f;
            // Ease-out back curve. At w = 0.5 it gives 1 + 2.70158 × (-0.125) + 1.70158 × 0.25 ≈
            // 1.09, overshooting before it settles at 1.
            float pop = w <= 0f ? 0f : 1f + c3 * wm * wm * wm + c1 * wm * wm;
            ShowPreviewWeapon(m, pop);
            return true;
        }

        static void ShowPreviewWeapon(CharacterModel m, float s)
        {
            // The scale is floored at 0.0001, so the sockets never get a zero scale.
            Vector3 sc = Vector3.one * Mathf.Max(0.0001f, s);
            if (m.weaponSocket != null) m.weaponSocket.localScale = sc;
            if (m.weaponSocketL != null) m.weaponSocketL.localScale = sc;
        }

        /// <summary>Nomes sobre os lugares da fogueira; clique troca de herói (ou cria um no lugar vazio).</summary>
        bool DrawCampLabels()
        {
            // Draws a clickable label above each other seat. It returns true when a click switched
            // or created a hero, so the caller stops drawing for this event.
            Camera c = Camera.main;
            if (c == null || campRoot == null || !campRoot.gameObject.activeSelf) return false;
            Vector2 ToGui(Vector3 w)
            {
                // Projects world points into GUI space. Points behind the camera go to -9999, y is
                // flipped, and both axes are divided by Gui.Scale.
                Vector3 sp = c.WorldToScreenPoint(w);
                if (sp.z < 0.1f) return new Vector2(-9999f, -9999f);
                return new Vector2(sp.x / Gui.Scale, (UnityEngine.Screen.height - sp.y) / Gui.Scale);
            }
            Event ev = Event.current;
            for (int i = 0; i < 4; i++)
            {
                if (i == WorldSave.Slot) continue;
                WorldSave ws = WorldSave.Peek(i);
                CampSitter sitter = null;
                foreach (var s in campSitters) if (s.slot == i) sitter = s;
                bool empty = ws == null || !ws.charCreated;
                float k = sitter != null ? sitter.k : 1f;
                // Label and body heights follow the sitter's race scale. Empty seats use fixed
                // heights.
                Vector2 top = ToGui(CampSeat(i) + Vector3.up * (empty ? 1.4f : 2.5f * k));
                Vector2 body = ToGui(CampSeat(i) + Vector3.up * (empty ? 0.5f : 1.2f * k));
                // Labels that land behind the camera, or left of 560 under the character panel,
                // are skipped.
                if (top.x < -1000f || top.x < 560f) continue;   // atrás da câmera ou sob o painel
                Rect lr = new Rect(top.x - 110f, top.y - 30f, 220f, 46f);
                // The label is hot when the mouse is over it, or within 50 units (2500 squared) of
                // the body point.
                bool hot = lr.Contains(ev.mousePosition) || (ev.mousePosition - body).sqrMagnitude < 2500f;
                if (empty)
                    Gui.Text(new Rect(lr.x, lr.y + 8, lr.width, 26), "+ Novo herói", hot ? BtnF : 15, new Color(1f, 0.9f, 0.6f, hot ? 1f : 0.6f), TextAnchor.MiddleCenter, 2);
                else
                {
                    Gui.Text(new Rect(lr.x, lr.y, lr.width, 26), sitter != null ? sitter.name : ws.charName, hot ? 19 : 16, hot ? Color.white : new Color(1, 1, 1, 0.8f), TextAnchor.MiddleCenter, 2);
                    Gui.Text(new Rect(lr.x, lr.y + 22, lr.width, 20), "Nível " + ws.level, 13, new Color(1f, 0.88f, 0.58f, hot ? 1f : 0.7f), TextAnchor.MiddleCenter, 1);
                }
                if (hot && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    // The click is consumed, so no other control handles it.
                    ev.Use();
                    Sfx.Play(Snd.Click, 0.5f, 1.1f, 0f);
                    if (empty)
                    {
                        createFromSlot = WorldSave.Slot;
                        WorldSave.SelectSlot(i);
                        OpenCreateChar();
                        return true;
                    }
                    WorldSave.SelectSlot(i);
                    confirmDelete = false;
                    ShowPreview(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Céu do menu inicial: noite por padrão; escolha salva nas preferências.</summary>
        static bool CampNight
        {
            get
            {
                // Reads the pref once per run. A missing key defaults to night.
                if (campNightPref < 0) campNightPref = PlayerPrefs.GetInt(CampNightKey, 1) == 1 ? 1 : 0;
                return campNightPref == 1;
            }
            // Setting the value stores it in prefs and saves immediately.
            set
            {
                campNightPref = value ? 1 : 0;
                PlayerPrefs.SetInt(CampNightKey, campNightPref);
                PlayerPrefs.Save();
            }
        }

        void UpdateCampSky()
        {
            Background bg = Background.I;
            if (bg == null) return;
            // The menu sky is used only on forest screens: 1 for night, 0 for day. -1 gives the
            // sky back to normal control.
            int sky = ForestScreen ? (CampNight ? 1 : 0) : -1;
            if (bg.menuSky != sky) bg.menuSky = sky;
            // The sky centre follows the alternative login scene when it is active, and the fire
            // otherwise.
            bg.menuCenter = LoginLumenrael.Active ? LoginLumenrael.Focus : CampF;
        }

        /// <summary>Interruptor de dia/noite desenhado como um céu em miniatura; o knob desliza suavemente.</summary>
        void DrawSkyToggle(Rect r)
        {
            Event ev = Event.current;
            bool night = CampNight;
            bool hot = r.Contains(ev.mousePosition);
            float target = night ? 1f : 0f;
            if (skyKnob < 0f) skyKnob = target;
            // The knob animates only on repaint, because OnGUI runs several times per frame. At 5
            // per second with capped time, a full switch takes 0.2 s.
            if (ev.type == EventType.Repaint)
                skyKnob = Mathf.MoveTowards(skyKnob, target, Mathf.Min(Time.unscaledDeltaTime, 0.05f) * 5f);
            float k = Mathf.SmoothStep(0f, 1f, skyKnob);
            float rad = r.height / 2f;
            Color bgCol = Color.Lerp(new Color(0.24f, 0.36f, 0.52f, 0.82f), new Color(0.05f, 0.07f, 0.16f, 0.86f), k);
            Gui.RoundRect(new Rect(r.x + 2, r.y + 4, r.width, r.height), new Color(0, 0, 0, 0.3f), rad);
            Gui.RoundRect(r, bgCol, rad);
            Gui.RoundFrame(r, new Color(1f, 1f, 1f, hot ? 0.55f : 0.25f), 1f, rad);
            // Estrelas
            if (k > 0.05f)
            {
                float t = Time.unscaledTime;
                for (int i = 0; i < 5; i++)
                {
                    float sx = r.x + 16f + i * 13f;
                    // Star rows use offsets 0, 8, 16, 0, 8, from (i × 7) mod 3.
                    float sy = r.y + 9f + (i * 7 % 3) * 8f;
                    float tw = 0.5f + 0.5f * Mathf.Sin(t * 2.2f + i * 1.7f);
                    Gui.Rect(new Rect(sx, sy, 2f, 2f), new Color(1f, 1f, 1f, k * (0.35f + 0.5f * tw)));
                }
            }
            float ks = r.height - 8f;
            string label = night ? "Noite" : "Dia";
            // The label sits on the side opposite the knob.
            Gui.TextFit(night ? new Rect(r.x + 12f, r.y, r.width - ks - 22f, r.height) : new Rect(r.x + ks + 12f, r.y, r.width - ks - 22f, r.height),
                label, 15, new Color(1f, 1f, 1f, 0.9f), night ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight, 1);
            // The knob slides from the left edge (day) to the right edge (night) as k goes from 0
            // to 1.
            Rect knob = new Rect(Mathf.Lerp(r.x + 4f, r.xMax - 4f - ks, k), r.y + 4f, ks, ks);
            Vector2 c = knob.center;
            if (k < 0.5f)
            {
                // Sol com raios
                Gui.RoundRect(knob, new Color(0.36f, 0.24f, 0.1f, 1f), ks / 2f);
                Color sun = new Color(1f, 0.84f, 0.38f);
                Matrix4x4 saved = GUI.matrix;
                // Eight sun rays, each drawn after rotating the GUI matrix another 45° around the
                // knob centre. The matrix is reset before each ray so rotations do not add up, and
                // the pivot is multiplied by Gui.Scale.
                for (int i = 0; i < 8; i++)
                {
                    GUI.matrix = saved;
                    GUIUtility.RotateAroundPivot(i * 45f, c * Gui.Scale);
                    Gui.Rect(new Rect(c.x - 1f, knob.y + 3f, 2f, 4f), sun);
                }
                GUI.matrix = saved;
                float sd = ks * 0.42f;
                Gui.RoundRect(new Rect(c.x - sd / 2f, c.y - sd / 2f, sd, sd), sun, sd / 2f);
            }
            else
            {
                // Lua crescente
                Color dark = new Color(0.1f, 0.13f, 0.27f, 1f);
                Gui.RoundRect(knob, dark, ks / 2f);
                float md = ks * 0.6f;
                Gui.RoundRect(new Rect(c.x - md / 2f, c.y - md / 2f, md, md), new Color(0.86f, 0.9f, 1f), md / 2f);
                // The crescent is a light disc covered by a dark disc shifted right and up.
                Gui.RoundRect(new Rect(c.x - md / 2f + md * 0.32f, c.y - md / 2f - md * 0.12f, md, md), dark, md / 2f);
            }
            Gui.RoundFrame(knob, new Color(1f, 1f, 1f, 0.35f), 1f, ks / 2f);
            // A click flips and stores the preference. The click pitch is higher when switching
            // from night to day.
            if (hot && ev.type == EventType.MouseDown && ev.button == 0)
            {
                ev.Use();
                CampNight = !night;
                Sfx.Play(Snd.Click, 0.5f, night ? 1.2f : 0.9f, 0f);
            }
        }

        /// <summary>Degradê escuro à esquerda da tela, atrás dos painéis.</summary>
        static void Veil(float width, float alpha)
        {
            // A 128×1 texture that fades from opaque at the left to clear at the right. It is
            // built once and flagged to survive scene unloads.
            if (loginVeil == null)
            {
                var tex = new Texture2D(128, 1, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                tex.hideFlags = HideFlags.HideAndDontSave;
                loginVeil = tex;
                for (int i = 0; i < 128; i++)
                    loginVeil.SetPixel(i, 0, new Color(0.02f, 0.03f, 0.06f, 1f - i / 127f));
                loginVeil.Apply();
            }
            Color prev = GUI.color;
            // The veil's overall strength comes from the GUI.color alpha, which is restored
            // afterwards.
            GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(new Rect(0, 0, width, Gui.H), loginVeil, ScaleMode.StretchToFill, true);
            GUI.color = prev;
        }

        // ---------------- Login ----------------
        void DrawLogin()
        {
            Veil(900f, 0.38f);
            float t = Time.unscaledTime;
            Gui.Logo(new Rect(110, 18 + Mathf.Sin(t * 1.1f) * 3f, 430, 285));
            DrawSkyToggle(new Rect(Gui.W - 168, 30, 128, 40));
            bool locked = WorldNet.ServerLocked;
            // The panel height adds up only the parts that are shown. With an unlocked server, no
            // registration and no key prompt, it is 268 + 80 + 64 + 50 + 26 = 488.
            float ph = 268f + (needKey && !registering ? 76f : 0f) + (registering ? 78f : 0f) + (locked ? 0f : 80f) + 64f + 50f + 26f;
            Rect panel = new Rect(90, 306, 560, ph);
            Gui.GlassPanel(panel, 22f);
            Gui.OrnateTitle(panel.center.x, panel.y + 40, registering ? "Criar conta" : "Entrar", 28, 130f, 1f);
            // On a locked server, the server field is replaced by a fixed value and a badge with a
            // pulsing dot.
            if (locked)
            {
                loginServer = "203.0.113.10";
                float bw = Gui.TextWidth(Loc.T("Servidor Oficial"), 15) + 46f;
                Rect badge = new Rect(panel.center.x - bw / 2f, panel.y + 66, bw, 28);
                Gui.RoundRect(badge, new Color(0.3f, 0.75f, 0.45f, 0.14f), 14f);
                Gui.RoundFrame(badge, new Color(0.45f, 1f, 0.6f, 0.4f), 1f, 14f);
                float pulse = 0.6f + 0.4f * Mathf.Sin(t * 3f);
                Gui.RoundRect(new Rect(badge.x + 14, badge.y + 9, 10, 10), new Color(0.45f, 1f, 0.55f, pulse), 5f);
                Gui.Text(new Rect(badge.x + 32, badge.y, badge.width - 38, badge.height), "Servidor Oficial", 15, new Color(0.8f, 1f, 0.85f), TextAnchor.MiddleLeft, 0);
            }
            else
                Gui.TextFit(new Rect(panel.x + 40, panel.y + 66, panel.width - 80, 28), "Entre com a sua conta de Draziland", 15, Gui.GlassSub, TextAnchor.MiddleCenter, 0);

            float y = panel.y + 112;
            Color sub = Gui.GlassSub;
            Gui.Text(new Rect(panel.x + 40, y, 200, 22), "Usuário", 15, sub, TextAnchor.UpperLeft, 0);
            loginUser = Gui.Field(new Rect(panel.x + 40, y + 24, panel.width - 80, 44), loginUser, 16, false, "LoginUser");
            y += 78;
            Gui.Text(new Rect(panel.x + 40, y, 200, 22), "Senha", 15, sub, TextAnchor.UpperLeft, 0);
            loginPass = Gui.Field(new Rect(panel.x + 40, y + 24, panel.width - 80, 44), loginPass, 32, true, "LoginPass");
            y += 78;
            if (needKey && !registering)
            {
                if (Gui.MenuButton(new Rect(panel.x + 40, y + 12, panel.width - 80, 50), "ATIVAR CHAVE NO MEU PERFIL (SITE)", "star", 4, 17))
                    Application.OpenURL(ProfileUrl);
                y += 76;
            }
            if (registering)
            {
                Gui.Text(new Rect(panel.x + 40, y, 300, 22), "Confirmar senha", 15, sub, TextAnchor.UpperLeft, 0);
                loginPass2 = Gui.Field(new Rect(panel.x + 40, y + 24, panel.width - 80, 44), loginPass2, 32, true, "LoginPass2");
                y += 78;
            }
            if (!locked)
            {
                Gui.Text(new Rect(panel.x + 40, y, 400, 22), "Servidor  (vazio = jogar offline)", 15, sub, TextAnchor.UpperLeft, 0);
                loginServer = Gui.Field(new Rect(panel.x + 40, y + 24, panel.width - 80, 44), loginServer, 60, false, "LoginServer");
                y += 80;
            }
            y += 6;

            // Enter or keypad Enter submits like the main button unless a connect is pending. The
            // key event is then consumed.
            bool enter = !loginBusy && Event.current.type == EventType.KeyDown
                && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
            string mainLbl = loginBusy ? "CONECTANDO..." : registering ? "CRIAR E ENTRAR" : "ENTRAR";
            if ((Gui.MenuButton(new Rect(panel.x + 40, y, panel.width - 80, 56), mainLbl, "play2", 4, 24) && !loginBusy) || enter)
            {
                if (enter) Event.current.Use();
                // Registration needs both passwords to match before anything is sent.
                if (registering && loginPass != loginPass2)
                    loginError = "As senhas não são iguais.";
                else if (!string.IsNullOrEmpty(loginServer.Trim()))
                {
                    loginBusy = true;
                    loginError = "";
                    // The server is remembered for next time only when the player is allowed to
                    // choose it.
                    if (!WorldNet.ServerLocked) WorldNet.SavedServer = loginServer.Trim();
                    WorldNet.Ensure().Connect(loginServer.Trim(), (loginUser ?? "").Trim(), loginPass, registering, err =>
                    {
                        loginBusy = false;
                        if (err != null)
                        {
                            // A "[CHAVE]" prefix (7 characters) marks a missing key. It is
                            // stripped from the message, and the key button appears.
                            if (err.StartsWith("[CHAVE]")) { needKey = true; err = err.Substring(7); }
                            loginError = err;
                            return;
                        }
                        // On success, the password fields are cleared before moving on to the
                        // character list.
                        needKey = false;
                        loginPass = loginPass2 = "";
                        OnLoggedIn();
                    }, "");
                }
                else
                {
                    // Sem servidor: conta local, jogo offline.
                    WorldNet.SavedServer = "";
                    // An empty server uses a local account. Register and Login return null on
                    // success, or an error message otherwise.
                    loginError = registering ? Account.Register(loginUser, loginPass) : Account.Login(loginUser, loginPass);
                    if (loginError == null)
                    {
                        loginError = "";
                        loginPass = loginPass2 = "";
                        OnLoggedIn();
                    }
                }
            }
            y += 64;
            string altLbl = registering ? "Já tenho conta" : WorldNet.ServerLocked ? "Criar conta (site)" : "Criar uma conta nova";
            if (Gui.MenuButton(new Rect(panel.x + 40, y, panel.width - 80, 42), altLbl, null, 0, 17))
            {
                // On a locked server, the create button opens the sign-up page instead of
                // switching to the register form.
                if (WorldNet.ServerLocked && !registering)
                {
                    Application.OpenURL(SignupUrl);
                    loginError = "Crie sua conta no site game.example e depois entre aqui.";
                }
                else { registering = !registering; loginError = ""; }
            }

            // The mode shortcuts are hidden while a connect is pending.
            if (!loginBusy)
            {
                Rect rArena = new Rect(panel.x, panel.yMax + 62, panel.width, 64);
                if (Gui.MenuButton(rArena, "MODO ARENA", null, 2, 24)) { OpenHall(Screen2.Login); return; }
                HallIcons.Draw(new Rect(rArena.x + 22, rArena.y + (rArena.height - 36f) / 2f, 36, 36), HallModeId.Arena, 1f);
            }
            // The survivors and BravanixMode buttons appear only when their modes report
            // themselves available.
            if (SurvivorsMode.Available && !loginBusy && SurvivorsLoginButton(new Rect(panel.x, panel.yMax + 138, panel.width, 64)))
            { EnterSurvivors(); return; }
            if (BravanixMode.Available && !loginBusy && Gui.MenuButton(new Rect(panel.xMax + 20, panel.yMax + 138, 260, 64), "BRAVANIX", null, 1, 24))
            { EnterBravanix(); return; }

            if (!string.IsNullOrEmpty(loginError))
                Gui.Text(new Rect(panel.x - 40, panel.yMax + 10, panel.width + 80, 50), loginError, BtnF, new Color(1f, 0.6f, 0.55f), TextAnchor.UpperCenter, 1);

            if (Gui.MenuButton(new Rect(Gui.W - 380, Gui.H - 100, 170, 50), "OPÇÕES", "gear", 0, 19)) Options.Open = true;
            Gui.Text(new Rect(0, Gui.H - 40, Gui.W - 40, 28), "Draziland " + "0.9.0-beta".Replace("-beta", "-alpha") + "  •  closed alpha", 15, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleRight, 1);
            if (Gui.MenuButton(new Rect(Gui.W - 200, Gui.H - 100, 160, 50), "SAIR", "exit", 3, 19)) QuitGuard.Quit();
        }

        void OnLoggedIn()
        {
            // After login, the arena weapon is taken from the favourite. When the selected slot is
            // empty, the first filled slot is selected.
            config.p1Weapon = Profile.Current.favoriteWeapon < 8 ? Profile.Current.favoriteWeapon : 0;
            if (WorldSave.Peek(WorldSave.Slot) == null)
            {
                for (int i = 0; i < 4; i++)
                    if (WorldSave.Peek(i) != null) { WorldSave.SelectSlot(i); break; }
            }
            screen = Screen2.Home;
            ShowPreview(true);
            Sfx.Play(Snd.Enter, 0.8f, 1f, 0f);
        }

        /// <summary>
        /// Logs out and returns to login with the last user prefilled.
        /// </summary>
        void Logout()
        {
            Account.Logout();
            loginUser = Account.LastUser;
            screen = Screen2.Login;
            ShowPreview(true);
        }

        /// <summary>Botão laranja pulsante do modo survivors, com cristal flutuante.</summary>
        bool SurvivorsLoginButton(Rect r)
        {
            // Clicks are handled by an unlabelled MenuButton. Everything else is drawn on top of
            // it, during repaint only.
            bool clicked = Gui.MenuButton(r, "", null, 0, 20);
            if (Event.current.type != EventType.Repaint) return clicked;
            float t = Time.unscaledTime;
            float pulse = 0.5f + 0.5f * Mathf.Sin(t * 1.7f);
            bool hot = r.Contains(Event.current.mousePosition);
            float rad = 6f;
            Gui.SoftGlow(r, new Color(1f, 0.55f, 0.15f, 0.2f + 0.12f * pulse + (hot ? 0.18f : 0f)), 10f + 3f * pulse);
            Gui.RoundRect(new Rect(r.x, r.y + 2, r.width, r.height), new Color(0, 0, 0, 0.25f), rad);
            Color top = new Color(1f, 0.62f, 0.22f);
            Color bottom = new Color(0.82f, 0.33f, 0.07f);
            if (hot)
            {
                top = Color.Lerp(top, Color.white, 0.14f);
                bottom = Color.Lerp(bottom, Color.white, 0.07f);
            }
            Gui.VGrad(r, top, bottom, rad);
            Gui.RoundRect(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height * 0.42f), new Color(1f, 1f, 1f, 0.1f + 0.04f * pulse), rad);
            Gui.RoundFrame(r, new Color(1f, 0.85f, 0.55f, 0.55f + 0.2f * pulse), 1.5f, rad);
            Texture2D crystal = HudIcons.Crystal(new Color(0.45f, 0.95f, 1f));
            float ch = r.height * 0.78f;
            float bob = Mathf.Sin(t * 2.2f) * 2.5f;
            // The crystal keeps a 24:34 aspect ratio and bobs up and down by 2.5 units.
            Rect ic = new Rect(r.x + 22, r.y + (r.height - ch) / 2f + bob, ch * 24f / 34f, ch);
            Gui.SoftGlow(new Rect(ic.x + 2, ic.y + 4, ic.width - 4, ic.height - 8), new Color(0.6f, 1f, 1f, 0.35f + 0.2f * pulse), 8f);
            if (crystal != null) GUI.DrawTexture(ic, crystal, ScaleMode.ScaleToFit, true);
            Gui.Text(new Rect(r.x + ic.width + 20, r.y, r.width - ic.width - 40, r.height), "SHARDBASH", 24, Color.white, TextAnchor.MiddleCenter, 2);
            return clicked;
        }

        // ---------------- Criação de personagem ----------------
        void OpenBravanixChar()
        {
            // The BravanixMode hero is edited as a copy of its saved look, so edits are kept only
            // when saved.
            draftLook = BravanixMode.LoadLook().Clone();
            draftName = BravanixMode.LoadName();
            createError = "";
            createT = 0f;
            createUnder = false;
            createTab = 0;
            arivChar = true;
            screen = Screen2.CreateChar;
            ShowPreview(true);
            Sfx.PlayMusic(Music.Menu);
        }

        void OpenCreateChar()
        {
            arivChar = false;
            WorldSave ws = WorldSave.Current;
            // A new hero in slot 0 starts from the arena profile look and name. Other new slots
            // start random and unnamed, and existing heroes start from their own look.
            bool first = WorldSave.Slot == 0;
            draftLook = ws.charCreated && ws.look != null ? ws.look.Clone() : first ? Profile.Current.look.Clone() : CharacterLook.Random();
            // GM accounts give new heroes a fixed outfit style.
            if (!ws.charCreated && WorldNet.IsGM) draftLook.outfitStyle = 23;
            draftName = ws.charCreated && !string.IsNullOrEmpty(ws.charName) ? ws.charName : first ? Profile.Current.playerName : "";
            createError = "";
            createT = 0f;
            createUnder = false;
            createTab = 0;
            screen = Screen2.CreateChar;
            ShowPreview(true);
        }

        /// <summary>
        /// Back from creation: BravanixMode edits return to that mode. A cancelled new world hero
        /// selects the previously active slot again, if that slot still has a save.
        /// </summary>
        void CreateCharBack()
        {
            if (arivChar)
            {
                arivChar = false;
                EnterBravanix();
                return;
            }
            if (!WorldSave.Current.charCreated && createFromSlot >= 0 && WorldSave.Peek(createFromSlot) != null)
                WorldSave.SelectSlot(createFromSlot);
            screen = Screen2.Home;
            ShowPreview(true);
        }

        void DrawCreateChar()
        {
            CharacterLook look = draftLook;
            // createT advances only on repaint, by at most 0.05 per frame.
            if (Event.current.type == EventType.Repaint)
                createT += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // The panel fades in over 0.45 s while sliding in from 40 units to the left.
            float fade = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(createT / 0.45f));
            float slide = (1f - fade) * -40f;
            Color gold = new Color(1f, 0.86f, 0.5f);

            // Sombra em degradê atrás do painel
            for (int i = 0; i < 24; i++)
            {
                // 24 strips across 820 units with alpha (1 - i/23)^1.5 × 0.6, dark at the left and
                // clear at the right.
                float a = Mathf.Pow(1f - i / 23f, 1.5f) * 0.6f * fade;
                Gui.Rect(new Rect(i * 820f / 24f, 0, 820f / 24f + 1f, Gui.H), new Color(0.01f, 0.015f, 0.03f, a));
            }
            Color prevColor = GUI.color;
            // The whole panel is tinted by the fade. GUI.color is restored before every return.
            GUI.color = new Color(1f, 1f, 1f, fade);
            if (Gui.ArrowButton(new Rect(56 + slide, 60, 42, 42), -1, Gui.Accent))
            {
                GUI.color = prevColor;
                CreateCharBack();
                return;
            }
            float tx = 116f + slide;
            Gui.Text(new Rect(tx, 46, 700, 20), arivChar ? "MODO SURVIVAL · BRAVANIX" : "NOVO HERÓI · MUNDO DE DRAZYG", 13, new Color(gold.r, gold.g, gold.b, 0.85f), TextAnchor.MiddleLeft, 1);
            Gui.Rect(new Rect(tx, 68, 54f * fade, 2), new Color(gold.r, gold.g, gold.b, 0.7f));
            Gui.Text(new Rect(tx, 72, 760, 48), arivChar ? "Seu herói do Bravanix" : "Crie seu personagem", 36, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.TextFit(new Rect(tx, 120, 600, 22), arivChar
                ? "Seu herói do modo survival (vale para todos os mundos). Dá para mudar quando quiser."
                : "Seu herói no Mundo de Draziland. Depois, a Estilista Aurora muda o visual quando você quiser.",
                14, new Color(1, 1, 1, 0.55f), TextAnchor.MiddleLeft, 0);
            DrawSkyToggle(new Rect(Gui.W - 176, 60, 128, 40));

            Rect panel = new Rect(56 + slide, 162, 600, Gui.H - 162 - 44);
            Gui.GlassPanel(panel, 10f);
            float y = panel.y + 24;
            Gui.MenuSection(new Rect(panel.x + 28, y, panel.width - 56, 24), "IDENTIDADE");
            y += 34;
            Gui.Text(new Rect(panel.x + 28, y, 120, 46), "Nome", 16, Color.white, TextAnchor.MiddleLeft, 1);
            draftName = Gui.Field(new Rect(panel.x + 28 + 120, y, panel.width - 56 - 120, 46), draftName, 16, false, "CharName");
            y += 58;

            bool changed = false;
            string[] tabs = { "CORPO", "ROSTO", "TRAJE" };
            float tabW = (panel.width - 56f - 16f) / 3f;
            for (int i = 0; i < 3; i++)
                if (Gui.MenuButton(new Rect(panel.x + 28 + i * (tabW + 8f), y, tabW, 40), tabs[i], null, createTab == i ? 2 : 0, 15))
                    createTab = i;
            y += 54;

            Gui.MenuSection(new Rect(panel.x + 28, y, panel.width - 56 - 150, 24),
                createTab == 0 ? "CORPO E RAÇA" : createTab == 1 ? "ROSTO E CABELO" : "TRAJE");
            if (Gui.MenuButton(new Rect(panel.xMax - 28 - 136, y - 4, 136, 32), "ALEATÓRIO", null, 0, 13))
            {
                // Randomise keeps the race and body shape. It picks hair and eyes among unlocked
                // styles, clears the accessory, gives a beard half the time where allowed, and
                // rerolls face details for race 2.
                CharacterLook r = CharacterLook.Random();
                look.gender = r.gender;
                look.skin = r.skin;
                look.hairColor = r.hairColor;
                look.eyeColor = r.eyeColor;
                look.outfit = r.outfit;
                look.accent = r.accent;
                look.hairStyle = Cosmetics.RandomUnlocked(CosmeticKind.Hair, look.GenderRace);
                look.eyeStyle = Cosmetics.RandomUnlocked(CosmeticKind.Eyes, -1);
                look.mouthStyle = r.mouthStyle;
                look.makeup = r.makeup;
                look.outfitStyle = r.outfitStyle;
                look.accessory = 0;
                look.beard = CharacterLook.HasBeardOption(look.GenderRace) && Random.value < 0.5f
                    ? CharacterLook.StepBeard(Random.Range(0, CharacterLook.BeardNames.Length), 1, look.GenderRace) : 0;
                if (look.race == 2)
                {
                    look.primFace = Random.Range(0, CharacterLook.PrimFaceNames.Length);
                    look.runes = Random.Range(0, CharacterLook.RuneNames.Length);
                    look.cracks = Random.Range(0, CharacterLook.CrackNames.Length);
                    look.runeColor = Random.Range(0, CharacterLook.RuneColors.Length);
                }
                changed = true;
                using (NetSync.Scope scope = NetSync.Local()) Fx.Burst(previewRoot != null ? previewRoot.position + Vector3.up : Vector3.up, Gui.Accent, 20, 6f, 0.1f, 0.5f, 4f, 0.6f);
            }
            y += 34;

            bool prim = look.race == 2;
            int gr = look.GenderRace;
            // Altura das linhas: cabe o que a aba mostra.
            int rows = createTab == 0 ? (prim ? 7 : 5)
                : createTab == 1 ? 5 + (look.gender == 1 ? 1 : 0) + (CharacterLook.HasBeardOption(gr) ? 1 : 0) + (prim ? 3 : 0) - (!VoxelFactory.ShowMouth ? 1 : 0)
                : 4;
            // Space left above the footer, shared by the rows this tab shows. The body tab shows 5
            // rows, or 7 for race 2; the face tab adds rows for makeup, beard, race 2 details and
            // the mouth setting.
            float avail = panel.yMax - 112f - y - 12f;
            // Row spacing is fitted to that space, between 40 and 56. For example, 9 rows in 450
            // units gives 50.
            rowStep = Mathf.Clamp(Mathf.Floor(avail / Mathf.Max(1, rows)), 40f, 56f);

            if (createTab == 0)
            {
                changed |= Row(ref y, panel, "Gênero", CharacterLook.GenderNames[CharacterLook.Mod(look.gender, 2)], ref look.gender, null);
                look.gender = CharacterLook.Mod(look.gender, 2);
                // Changing race wraps it into 0 to 2. Races 1 and 2 get matching hair when the
                // current style does not fit, and race 2 gets default face, rune and crack values
                // where they were 0.
                if (Row(ref y, panel, "Raça", CharacterLook.RaceName(look.race, look.gender), ref look.race, null))
                {
                    look.race = CharacterLook.Mod(look.race, 3);
                    if (look.race == 1)
                    {
                        if (!CharacterLook.IsElfHair(look.hairStyle)) look.hairStyle = look.gender == 1 ? 61 : 64;
                        if (!Jobs.Enabled && !CharacterLook.IsElfOutfit(look.outfitStyle)) look.outfitStyle = 27 + (look.gender == 1 ? 2 : 0);
                    }
                    else if (look.race == 2)
                    {
                        if (!CharacterLook.IsPrimHair(look.hairStyle)) look.hairStyle = look.gender == 1 ? 69 : 67;
                        if (look.primFace == 0) look.primFace = 2;
                        if (look.runes == 0) look.runes = 3;
                        if (look.cracks == 0) look.cracks = 1;
                        if (look.gender == 0 && look.beard == 0) look.beard = 10;
                    }
                    changed = true;
                }
                look.race = CharacterLook.Mod(look.race, 3);
                // Height and build are stored from -2 to 2 but shown as indices 0 to 4. A height
                // of -1 is index 1; the right arrow makes it 2, which stores 0. Clamping stops at
                // the ends instead of wrapping.
                int height = look.bodyHeight + 2;
                int build = look.bodyBuild + 2;
                if (Row(ref y, panel, "Altura", CharacterLook.HeightNames[Mathf.Clamp(height, 0, 4)], ref height, null))
                { look.bodyHeight = Mathf.Clamp(height, 0, 4) - 2; changed = true; }
                if (Row(ref y, panel, "Porte", CharacterLook.BuildNames[Mathf.Clamp(build, 0, 4)], ref build, null))
                { look.bodyBuild = Mathf.Clamp(build, 0, 4) - 2; changed = true; }
                changed |= Row(ref y, panel, look.race == 2 ? "Mármore" : "Pele", null, ref look.skin, look.Skin);
                if (look.race == 2)
                {
                    changed |= Row(ref y, panel, "Rachaduras mágicas", CharacterLook.CrackNames[CharacterLook.Mod(look.cracks, CharacterLook.CrackNames.Length)], ref look.cracks, null);
                    changed |= Row(ref y, panel, "Brilho rúnico", null, ref look.runeColor, look.Rune);
                }
            }

            // Gender and race may have just changed, so the accessory, hair, outfit and beard are
            // checked against the new pair and reset when they are not allowed.
            gr = look.GenderRace;
            prim = look.race == 2;
            if (!CharacterLook.AccessoryAllowed(look.accessory, gr)) { look.accessory = 0; changed = true; }
            if (!CharacterLook.HairAllowed(look.hairStyle, gr)) { CharacterLook.FixHair(look); changed = true; }
            if (!CharacterLook.OutfitAllowed(look.outfitStyle, gr) && !Jobs.Enabled) { look.outfitStyle = 16 + (look.gender == 1 ? 3 : 0); changed = true; }
            if (!CharacterLook.BeardAllowed(look.beard, gr)) { look.beard = 0; changed = true; }
            if (CharacterLook.FixRetired(look)) changed = true;

            if (createTab == 1)
            {
                changed |= StyleRow(ref y, panel, CosmeticKind.Hair, ref look.hairStyle, gr);
                changed |= Row(ref y, panel, "Cor do cabelo", null, ref look.hairColor, look.Hair);
                if (CharacterLook.HasBeardOption(gr))
                {
                    // The beard is stepped on a copy. Only the direction of the change is used,
                    // and StepBeard moves to the next allowed beard that way.
                    int beard = look.beard;
                    if (Row(ref y, panel, "Barba e bigode", CharacterLook.BeardNames[CharacterLook.Mod(look.beard, CharacterLook.BeardNames.Length)], ref beard, null))
                    {
                        look.beard = CharacterLook.StepBeard(look.beard, beard > look.beard ? 1 : -1, gr);
                        changed = true;
                    }
                }
                changed |= StyleRow(ref y, panel, CosmeticKind.Eyes, ref look.eyeStyle);
                changed |= Row(ref y, panel, "Cor dos olhos", null, ref look.eyeColor, look.Eye);
                if (VoxelFactory.ShowMouth) changed |= StyleRow(ref y, panel, CosmeticKind.Mouth, ref look.mouthStyle);
                if (look.gender == 1) changed |= StyleRow(ref y, panel, CosmeticKind.Makeup, ref look.makeup, look.gender);
                if (prim)
                {
                    changed |= Row(ref y, panel, "Rosto primordial", CharacterLook.PrimFaceNames[CharacterLook.Mod(look.primFace, CharacterLook.PrimFaceNames.Length)], ref look.primFace, null);
                    changed |= Row(ref y, panel, "Runas no rosto", CharacterLook.RuneNames[CharacterLook.Mod(look.runes, CharacterLook.RuneNames.Length)], ref look.runes, null);
                    changed |= Row(ref y, panel, "Brilho rúnico", null, ref look.runeColor, look.Rune);
                }
            }
            if (createTab == 2)
            {
                // With jobs enabled, the outfit is forced through Jobs.Dress and the outfit rows
                // are hidden.
                if (Jobs.Enabled && look.forcedOutfit != 26) { Jobs.Dress(look, 0); changed = true; }
                if (!Jobs.Enabled)
                {
                    changed |= StyleRow(ref y, panel, CosmeticKind.Outfit, ref look.outfitStyle, gr);
                    changed |= Row(ref y, panel, "Cor da roupa", null, ref look.outfit, look.Outfit);
                }
                changed |= StyleRow(ref y, panel, CosmeticKind.Accessory, ref look.accessory, gr);
                changed |= Row(ref y, panel, "Destaque", null, ref look.accent, look.Accent);
            }
            // All indices are wrapped after drawing, because Row steps them without bounds.
            // rowStep goes back to 58 for the other screens.
            look.primFace = CharacterLook.Mod(look.primFace, CharacterLook.PrimFaceNames.Length);
            look.runes = CharacterLook.Mod(look.runes, CharacterLook.RuneNames.Length);
            look.cracks = CharacterLook.Mod(look.cracks, CharacterLook.CrackNames.Length);
            look.runeColor = CharacterLook.Mod(look.runeColor, CharacterLook.RuneColors.Length);
            rowStep = 58f;
            look.gender = CharacterLook.Mod(look.gender, 2);
            look.hairColor = CharacterLook.Mod(look.hairColor, CharacterLook.HairColors.Length);
            look.skin = CharacterLook.Mod(look.skin, CharacterLook.SkinColors.Length);
            look.eyeColor = CharacterLook.Mod(look.eyeColor, CharacterLook.EyeColors.Length);
            look.outfit = CharacterLook.Mod(look.outfit, CharacterLook.OutfitColors.Length);
            look.accent = CharacterLook.Mod(look.accent, CharacterLook.AccentColors.Length);

            // Rodapé: divisória, erro e botão de criar
            float by = panel.yMax - 28f - 60f;
            float bw = panel.width - 56f;
            for (int i = 0; i < 12; i++)
            {
                // The footer divider has 12 segments, brightest in the middle and fading toward
                // both ends. The end segments get about 8% of the middle alpha.
                float edge = Mathf.Abs(i - 5.5f) / 6f;
                Gui.Rect(new Rect(panel.x + 28 + bw * i / 12f, by - 30, bw / 12f + 0.5f, 1), new Color(0.75f, 0.85f, 1f, 0.22f * (1f - edge)));
            }
            if (!string.IsNullOrEmpty(createError))
                Gui.Text(new Rect(panel.x + 28, by - 26, bw, 22), createError, 14, new Color(1f, 0.6f, 0.55f), TextAnchor.MiddleCenter, 1);
            if (Gui.MenuButton(new Rect(panel.x + 28, by, bw, 60), arivChar ? "SALVAR E VOLTAR AO BRAVANIX" : "CRIAR E ENTRAR NO MUNDO", null, 1, 22))
            {
                // The trimmed name must be 3 to 16 characters long.
                string name = (draftName ?? "").Trim();
                if (name.Length < 3 || name.Length > 16)
                    createError = "O nome precisa ter de 3 a 16 caracteres.";
                else if (arivChar)
                {
                    GUI.color = prevColor;
                    // The BravanixMode save uses a copy without underwear, then returns to that
                    // mode.
                    CharacterLook saved = look.Clone();
                    saved.underwear = false;
                    BravanixMode.SaveCharacter(saved, name);
                    arivChar = false;
                    EnterBravanix();
                    return;
                }
                else
                {
                    GUI.color = prevColor;
                    WorldSave ws = WorldSave.Current;
                    // The world save gets a copy of the draft without underwear. The hero is
                    // marked created, the save is written, and the world is entered.
                    ws.look = look.Clone();
                    ws.look.underwear = false;
                    ws.charName = name;
                    ws.charCreated = true;
                    ws.openVer = 1;
                    WorldSave.Save();
                    EnterWorld();
                    return;
                }
            }
            // Toggles the underwear-only view. The button's label and style show the current
            // state.
            if (Gui.MenuButton(new Rect(Gui.W * 0.725f - 170, Gui.H - 96, 340, 50), createUnder ? "VER COM A ROUPA" : "VER SÓ ROUPA DE BAIXO", null, createUnder ? 2 : 0, 15))
            {
                createUnder = !createUnder;
                changed = true;
            }
            // draftLook.underwear is kept equal to the toggle. Any change triggers a single
            // rebuild at the end of the draw.
            if (look.underwear != createUnder) { look.underwear = createUnder; changed = true; }
            GUI.color = prevColor;
            if (changed) RebuildPreview();
        }

        /// <summary>
        /// One hero sitting at the campfire: its slot, seat transform, model, race scale, display
        /// name and level.
        /// </summary>
        class CampSitter
        {
            public int slot;
            public Transform root;
            public CharacterModel model;
            public float k;
            public string name;
            public int level;
        }

        /// <summary>
        /// Front-end screens, with explicit values so each screen keeps a fixed number.
        /// </summary>
        enum Screen2
        {
            Home = 0,
            Menu = 1,
            Customize = 2,
            Playing = 3,
            Results = 4,
            Online = 5,
            World = 6,
            Login = 7,
            CreateChar = 8,
            Survivors = 9,
            Bravanix = 10,
            Hall = 11,
        }
    }
}
