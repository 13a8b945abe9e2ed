/*
 * Covers two jobs. The first is the galleon customisation panel: its edits go to the pending
 * copies galPend and galPendLook, GalCustomCost prices them against the saved ship, and
 * ApplyGalCustom commits them. The second parks the running world while the game hall takes over
 * the scene: ParkForGameHall saves progress and snapshots global hooks into the park fields. It
 * then hides every active root that is neither recorded by CapturePreWorldRoots nor kept by
 * KeepOnPark. TryUnpark restores that state only when the same save, realm and online mode are
 * still current, and DiscardPark tears the world down instead. Small helpers rebuild the boat in
 * place, fade the screen after unparking, and place voxel blocks and pixel-font signs relative to
 * a frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the boat mesh but keeps its pose, active flag, yaw and camera follow. With no
        /// boat yet, it simply builds one and skips all restoring.
        /// </summary>
        void RebuildShipKeep()
        {
            if (boat == null)
            {
                BuildBoat();
                return;
            }

            // The snapshot must come before BuildBoat, because afterwards boat refers to the new
            // transform and the old values are gone.
            Vector3 pos = boat.position;
            Quaternion rot = boat.rotation;
            bool active = boat.gameObject.activeSelf;
            float yaw = boatYaw;
            // Records whether the camera followed the old transform. The new one has to be handed
            // back to the rig, or the camera would keep tracking the replaced object.
            bool followed = CameraRig.I != null && CameraRig.I.follow == boat;

            BuildBoat();

            boat.position = pos;
            boat.rotation = rot;
            boat.gameObject.SetActive(active);
            boatYaw = yaw;
            if (followed)
                CameraRig.I.follow = boat;

            deckHad = false;
        }

        /// <summary>
        /// Returns null when there is no custom data, when skin is 0 (no skin) or when the index is
        /// outside GalSkins. The preview then uses the look's own colours. Otherwise it returns
        /// four colours (hull, sail, stripe, flag); the gold colour shown as a swatch dot is left
        /// out.
        /// </summary>
        static Color[] GalPreviewColors(GalCustom g)
        {
            if (g == null || g.skin <= 0 || g.skin >= GalSkins.Length) return null;
            GalSkin k = GalSkins[g.skin];
            return new Color[] { k.hull, k.sail, k.stripe, k.flag };
        }

        /// <summary>
        /// Draws a title and a three-column button grid and returns the clicked index, or cur
        /// unchanged. For a width of 600, each button is (600 - 16) / 3 ≈ 194.7 wide. Index 4 lands
        /// in column 1 of row 1, 28 px below the title plus one row height and gap. Because cur is
        /// reassigned inside the loop, later buttons in the same pass highlight against the newly
        /// clicked value.
        /// </summary>
        int GalChoices(Rect at, string title, string[] names, int cur)
        {
            Gui.Text(new Rect(at.x, at.y, at.width, SvmFogCell), title, PCrystal, C("f5e6c8"), TextAnchor.UpperLeft, 0);
            int cols = 3;
            float bw = (at.width - (cols - 1) * 8f) / cols;
            float bh = CorruptDonutOuter;
            for (int i = 0; i < names.Length; i++)
            {
                Rect r = new Rect(at.x + (i % cols) * (bw + 8f), at.y + 28f + (i / cols) * (bh + 8f), bw, bh);
                if (Gui.Button(r, names[i], cur == i ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, 16, cur == i))
                    cur = i;
            }
            return cur;
        }

        void DrawGalCustom()
        {
            // The pending copies are created lazily from the saved ship and its look, and every
            // tab edits only these. Nothing reaches the saved ship until APLICAR calls
            // ApplyGalCustom, and DESFAZER reloads both copies the same way.
            if (galPend == null || galPendLook == null) { galPend = MyGal(); galPendLook = ShipLook(1); }

            // The 1320-wide panel is centred horizontally on the GUI width.
            Rect panel = new Rect(Gui.W / 2f - 660f, ExploreRadius, 1320f, 880f);
            Color ink = C("1c150e");
            Gui.Box(panel, new Color(0.05f, 0.06f, 0.1f, 0.97f), ink);
            Gui.Text(new Rect(panel.x + 30f, panel.y + FarCell, 800f, CorruptCrossL), "PERSONALIZAR GALEÃO", 36, C("f5e6c8"), TextAnchor.UpperLeft, 2);
            Gui.Text(new Rect(panel.x + 30f, panel.y + 62f, 1000f, SvmFogCell), "Cores, estilo, skins, o emblema da sua guilda nas velas e a decoração do convés e da cabine.", 16, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperLeft, 0);
            if (Gui.Button(new Rect(panel.xMax - 200f, panel.y + AltarTopR, 170f, CorruptCrossL), "FECHAR", Gui.PanelLight, PEmber, false)) { showGalCustom = false; return; }

            string[] tabButtons = GalTabNames;
            // Tab width is computed for five tabs, with 10 px gaps between them, regardless of how
            // many names GalTabNames holds.
            float tw = (panel.width - 60f - CorruptDonutOuter) / 5f;
            for (int i = 0; i < tabButtons.Length; i++)
            {
                if (Gui.Button(new Rect(panel.x + 30f + i * (tw + 10f), panel.y + 98f, tw, CorruptCrossL), tabButtons[i],
                        galTab == i ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, PCrystal, galTab == i))
                    galTab = i;
            }

            Rect preview = new Rect(panel.x + 30f, panel.y + HeroRaidDrop, 540f, 470f);
            // Passes the skin colours when a skin is chosen; otherwise the null result lets the
            // workshop colours of galPendLook show.
            DrawShipPreview(preview, 1, galPendLook, GalPreviewColors(galPend));
            if (galPend.GuildOn) DrawPreviewGuildSails(preview);
            // Counts slots whose decor index is above 0; index 0 is the empty choice, so a ship
            // with no decor shows 0/N.
            int decored = 0;
            foreach (int d in galPend.decor) if (d > 0) decored++;
            string note = (galPend.skin > 0 ? "Skin: " + GalSkins[galPend.skin].name : "Sem skin") +
                          "  •  Casco " + GalHullStyleNames[galPend.hullStyle] + "  •  Velas " + GalSailStyleNames[galPend.sailStyle];
            Gui.TextFit(new Rect(preview.x, preview.yMax + 8f, preview.width, 22f), note, 15, Color.white, TextAnchor.UpperLeft, 1);
            Gui.TextFit(new Rect(preview.x, preview.yMax + 32f, preview.width, 22f),
                        "Decorações: " + decored + "/" + GalSlots.Length, 15, new Color(1f, 1f, 1f, RollTime), TextAnchor.UpperLeft, 1);

            float right = preview.xMax + 30f;
            float rw = panel.xMax - 30f - right;
            float y = panel.y + HeroRaidDrop;

            switch (galTab)
            {
                case 0: // Cores
                    // Points yardPending at the pending look so that the shared yard swatch
                    // widgets edit it rather than another look.
                    yardPending = galPendLook;
                    // Each YardSwatches/YardChoices call returns the y below its block, which
                    // stacks the colour rows one under another.
                    y = YardSwatches(new Rect(right, y, rw, 0f), "Casco", HullPal, HullNames, 0, "6b3f24");
                    y = YardSwatches(new Rect(right, y, rw, 0f), "Velas", SailPal, SailNames, 1, "f2ece0");
                    y = YardSwatches(new Rect(right, y, rw, 0f), "Faixa e detalhes", TrimPal, TrimNames, 2, "a8322f");
                    y = YardSwatches(new Rect(right, y, rw, 0f), "Bandeira", TrimPal, TrimNames, 3, "a8322f");
                    y = YardChoices(new Rect(right, y, rw, 0f), "Figura de proa", FigureNames, 5);
                    // A chosen skin overrides these colours in the preview, so the note appears
                    // only when skin is above 0.
                    if (galPend.skin > 0)
                        Gui.Para(new Rect(right, y, rw, 60f), "A skin escolhida substitui estas cores. Escolha \"Nenhuma\" em Skins para usar as cores da oficina.", 15, new Color(1f, 0.8f, 0.55f));
                    break;
                case 1: // Estilo
                    // GalChoices returns the clicked or unchanged index, which is written straight
                    // back into the pending style.
                    galPend.hullStyle = GalChoices(new Rect(right, y, rw, 0f), "Estilo do casco", GalHullStyleNames, galPend.hullStyle);
                    y += RnSpacing;
                    Gui.Para(new Rect(right, y, rw, 50f), "Listrado: mais duas faixas no costado. Blindado: cinta de ferro com rebites na linha d'água.", 15, new Color(1f, 1f, 1f, 0.65f));
                    y += ExploreRadius;
                    galPend.sailStyle = GalChoices(new Rect(right, y, rw, 0f), "Estilo das velas", GalSailStyleNames, galPend.sailStyle);
                    y += RnSpacing;
                    Gui.Para(new Rect(right, y, rw, 50f), "Listrada: tiras alternadas na cor de destaque. Rasgada: barra das velas em farrapos. Mudar o estilo é grátis.", 15, new Color(1f, 1f, 1f, 0.65f));
                    break;
                case 2: // Skins
                    {
                        float sw = (rw - 12f) / 2f;
                        float sh = EgCell;
                        // Skin cards sit in two columns; card i goes to column i % 2 and row i /
                        // 2. A null GalSkins entry is shown as "Nenhuma".
                        for (int i = 0; i < GalSkins.Length; i++)
                        {
                            Rect c = new Rect(right + (i % 2) * (sw + 12f), y + (i / 2) * (sh + 12f), sw, sh);
                            // Hover is tested against the raw mouse position because the card is
                            // not a Gui.Button. The click is detected by hand further down.
                            bool sel = galPend.skin == i, hover = c.Contains(Event.current.mousePosition);
                            Gui.RoundRect(c, sel ? new Color(AltarStepRise, NarrIn, 0.8f, 0.35f) : (hover ? new Color(1f, 1f, 1f, 0.09f) : new Color(1f, 1f, 1f, 0.05f)), 12f);
                            Gui.RoundFrame(c, sel ? Color.white : new Color(1f, 1f, 1f, 0.15f), sel ? 2f : 1f, 12f);
                            GalSkin sk = GalSkins[i];
                            Gui.Text(new Rect(c.x + TunnelCeil, c.y + 10f, sw - 28f, 26f), sk == null ? "Nenhuma" : sk.name, 20, Color.white, TextAnchor.UpperLeft, 1);
                            // Index 0 is always labelled free. Other skins show "Liberada" when
                            // owned, or their price formatted with thousands separators.
                            string tag = i == 0 ? "grátis" : (SkinOwned(i) ? "Liberada" : sk.price.ToString("N0") + " Ygras");
                            Gui.Text(new Rect(c.x + TunnelCeil, c.y + 10f, sw - 28f, 26f), tag, 15, SkinOwned(i) ? new Color(0.5f, 1f, 0.65f) : C("f5e6c8"), TextAnchor.UpperRight, 1);
                            if (sk != null)
                            {
                                Color[] dots = { sk.hull, sk.sail, sk.stripe, sk.gold, sk.flag };
                                for (int d = 0; d < dots.Length; d++)
                                    Gui.RoundRect(new Rect(c.x + TunnelCeil + d * 34, c.y + 42f, 28f, 28f), dots[d], 6f);
                            }
                            Gui.TextFit(new Rect(c.x + TunnelCeil, c.y + DomeDown, sw - 28f, CorruptDonutOuter), GalSkinDesc[i], PHay, new Color(1f, 1f, 1f, RollTime), TextAnchor.UpperLeft, 1);
                            // Only a left-button MouseDown inside the card selects the skin.
                            // Event.current.Use() consumes the event so no other widget drawn this
                            // pass reacts to the same click.
                            if (hover && Event.current.type == EventType.MouseDown && Event.current.button == 0)
                            { galPend.skin = i; Sfx.Play(Snd.Click, 0.4f, 1.2f, 0f); Event.current.Use(); }
                        }
                        break;
                    }
                case 3: // Emblema da guilda
                    // Without a guild, guildSails is forced off, so a pending customisation can
                    // never apply an emblem with no guild behind it.
                    if (string.IsNullOrEmpty(Save.guildName))
                    {
                        Gui.Para(new Rect(right, y, rw, EgAnimR), "Você não está em uma guilda. Entre ou crie uma guilda (menu Social, tecla O) para pintar o emblema dela nas velas.", PCrystal, new Color(1f, 1f, 1f, 0.75f));
                        galPend.guildSails = false;
                    }
                    else
                    {
                        // The saved emblem index is clamped into EmblemKeys so that a stale or
                        // out-of-range value still draws a valid emblem.
                        DrawEmblem(new Rect(right, y, EgShowR, EgShowR), Mathf.Clamp(Save.guildEmblem, 0, EmblemKeys.Length - 1), RGB(Save.guildColA), RGB(Save.guildColB));
                        Gui.Text(new Rect(right + 170f, y + 10f, rw - 170f, 30f), "[" + Save.guildTag + "] " + Save.guildName, PObsidian, Color.white, TextAnchor.UpperLeft, 1);
                        Gui.Para(new Rect(right + 170f, y + 48f, rw - 170f, EgAnimR), "O emblema da guilda é pintado nas três velas grandes, dos dois lados. Se o emblema da guilda mudar, as velas mudam junto.", 15, new Color(1f, 1f, 1f, RollTime));
                        y += TreeGuideArtS;
                        if (Gui.Button(new Rect(right, y, 300f, 52f), "PINTAR NAS VELAS", galPend.guildSails ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, PEmber, galPend.guildSails))
                            galPend.guildSails = true;
                        if (Gui.Button(new Rect(right + 316f, y, 300f, 52f), "VELAS SEM EMBLEMA", !galPend.guildSails ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, PEmber, !galPend.guildSails))
                            galPend.guildSails = false;
                    }
                    break;
                case 4: // Decoração
                    {
                        Gui.Text(new Rect(right, y, rw, SvmFogCell), "Espaços do navio", PCrystal, C("f5e6c8"), TextAnchor.UpperLeft, 0);
                        int cols = 3;
                        float sbw = (rw - (cols - 1) * 8f) / cols;
                        float sbh = LairRSafe;
                        // The slot grid uses three columns; clicking a slot only changes
                        // galSlotSel, the slot the decor list below will fill.
                        for (int s = 0; s < GalSlots.Length; s++)
                        {
                            Rect r = new Rect(right + (s % cols) * (sbw + 8f), y + 28f + (s / cols) * (sbh + 6f), sbw, sbh);
                            string lbl = GalSlotLabel(s) + ":  " + GalDecorNames[galPend.decor[s]];
                            if (Gui.Button(r, lbl, galSlotSel == s ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, 14, galSlotSel == s))
                                galSlotSel = s;
                        }
                        // The decor list starts below the slot grid, whose row count is a ceiling
                        // division. For example, 7 slots in 3 columns gives (7 + 2) / 3 = 3 rows.
                        float y2 = y + 28f + ((GalSlots.Length + cols - 1) / cols) * (sbh + 6f) + FarCell;
                        Gui.Text(new Rect(right, y2, rw, SvmFogCell), "Colocar em " + GalSlotLabel(galSlotSel), PCrystal, C("f5e6c8"), TextAnchor.UpperLeft, 0);
                        int cols2 = 4;
                        float gw = (rw - (cols2 - 1) * 8f) / cols2;
                        float gh = CorruptCrossL;
                        // cur comes from the saved ship, not the pending one. So the price is
                        // hidden for the empty choice and for whatever that slot already holds. A
                        // decor that is selected but not yet applied still shows its price.
                        int cur = MyGal().decor[galSlotSel];
                        for (int i = 0; i < GalDecorNames.Length; i++)
                        {
                            Rect r = new Rect(right + (i % cols2) * (gw + 8f), y2 + 28f + (i / cols2) * (gh + 6f), gw, gh);
                            string lbl = GalDecorNames[i] + (i == 0 || i == cur ? "" : "  " + GalDecorPrice[i]);
                            if (Gui.Button(r, lbl, galPend.decor[galSlotSel] == i ? new Color(AltarStepRise, NarrIn, 0.8f) : Gui.PanelLight, 15, galPend.decor[galSlotSel] == i))
                                galPend.decor[galSlotSel] = i;
                        }
                        break;
                    }
            }

            // GalCustomCost returns the price of the pending differences and reports through
            // changed how many there are.
            int cost = GalCustomCost(out int changed);
            Rect foot = new Rect(panel.x + 30f, panel.yMax - 140f, panel.width - 60f, 116f);
            Gui.RoundRect(foot, new Color(1f, 1f, 1f, 0.04f), 12f);
            string head = changed == 0 ? "Nenhuma mudança" : (changed == 1 ? "1 mudança" : "Mudanças: " + changed);
            Gui.Text(new Rect(foot.x + GalHoldZ1, foot.y + 12f, ReviveWait, 30f), head, 20, Color.white, TextAnchor.UpperLeft, 0);
            Gui.Gold(new Rect(foot.x + GalHoldZ1, foot.y + 48f, 300f, CorruptDonutOuter), cost, FounderTitle, TextAnchor.UpperLeft);
            Gui.Text(new Rect(foot.x + GalHoldZ1, foot.y + 86f, 120f, 22f), "Suas Ygras:", 14, new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 0);
            Gui.Text(new Rect(foot.x + 120f, foot.y + 86f, 300f, 22f), Save.gold.ToString("N0"), 14, new Color(1f, 1f, 1f, 0.5f), TextAnchor.UpperLeft, 0);
            if (Gui.Button(new Rect(foot.xMax - 560f, foot.y + 28f, CorruptNeed, 60f), "DESFAZER", Gui.PanelLight, 20, false)) { galPend = MyGal(); galPendLook = ShipLook(1); }
            // Applying needs at least one change and enough gold, and the click result is also
            // ANDed with can. For example, with a cost of 500 and 300 gold, the button reads YGRAS
            // INSUFICIENTES and a click does nothing.
            bool can = changed > 0 && Save.gold >= cost;
            if (Gui.Button(new Rect(foot.xMax - 300f, foot.y + 28f, 280f, 60f), changed > 0 && !can ? "YGRAS INSUFICIENTES" : "APLICAR", can ? new Color(0.2f, 0.6f, 0.35f) : new Color(NarrOut, NarrOut, 0.35f), 20, false) && can)
                ApplyGalCustom(cost);
        }

        /// <summary>
        /// Overlays the guild emblem on three sail positions over the ship preview. The whole set
        /// bobs by up to 3 px, driven by unscaled time, so it keeps moving while time is scaled to
        /// zero. For a sail height of 300, d = 144 and the emblem is 72 px square, centred on the
        /// mast x and half a sail depth below ySail.
        /// </summary>
        void DrawPreviewGuildSails(Rect pv)
        {
            float bob = Mathf.Sin(Time.unscaledTime * 1.4f) * 3f;
            float cx = pv.center.x, hullY = pv.y + pv.height * 0.72f + bob, rise = ExploreRadius;
            float[] masts = { -110f, GalHoldZ1, 140f };
            float[] hs = { 250f, 300f, 230f };
            for (int i = 0; i < 3; i++)
            {
                float d = hs[i] * 0.48f, ySail = hullY - rise - hs[i] * RiftClose;
                float emS = d * 0.5f;
                DrawEmblem(new Rect(cx + masts[i] - emS / 2f, ySail + d / 2f - emS / 2f, emS, emS),
                           Mathf.Clamp(Save.guildEmblem, 0, EmblemKeys.Length - 1),
                           RGB(Save.guildColA), RGB(Save.guildColB));
            }
        }
        /// <summary>
        /// Stores the hash codes of the scene's current root objects, not references.
        /// ParkForGameHall later skips hiding any root whose code is in this set.
        /// </summary>
        void CapturePreWorldRoots()
        {
            preWorldRoots.Clear();
            foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
                if (go != null) preWorldRoots.Add(go.GetHashCode());
        }

        /// <summary>
        /// A root survives parking if it, or any child including inactive ones, holds a Camera or
        /// AudioListener. It also survives if the root itself has one of the listed components, or
        /// if its name starts with "Voice".
        /// </summary>
        static bool KeepOnPark(GameObject go)
        {
            if (go.GetComponentInChildren<Camera>(true) != null || go.GetComponentInChildren<AudioListener>(true) != null) return true;
            if (go.GetComponent<SummonDriver>() != null || go.GetComponent<VoiceChat>() != null) return true;
            if (go.GetComponent<GameRoot>() != null || go.GetComponent<MatchManager>() != null || go.GetComponent<Background>() != null) return true;
            return go.name.StartsWith("Voice");
        }

        // Estaciona o mundo inteiro para o Salão de Jogos por cima: grava o progresso,
        // esconde a terra e os lutadores e zera o estado de jogo.
        void ParkForGameHall()
        {
            // Only objects that are currently active get hidden and recorded. Objects that were
            // already inactive stay inactive when UnhideParked later reactivates the list.
            void Hide(GameObject obj)
            {
                if (obj != null && obj.activeSelf)
                {
                    obj.SetActive(false);
                    parkHidden.Add(obj);
                }
            }

            // Refuses to park twice or to park a world that is not running, which would overwrite
            // the saved park fields.
            if (!running || parked) return;
            try
            {
                Summons.Clear();
                NetSync.WorldOn = false;
                NetSync.ClearEvents();
                // Progress is saved in a fixed order: last position, the local save, the online
                // flush when connected, and then the final flush.
                RecordLastSpot();
                WorldSave.Save();
                if (WorldNet.Online) WorldNet.I.FlushSave();
                WorldSave.Flush();
                StopAllCoroutines();
                if (gen != null && !inSky) DespawnAllMonsters();
                ClearMobPuppets();
                ClearMobsNet();
                buffs.Clear(); emote = -1; emoteWheel = showEmoteShop = false;
                chatOpen = showInv = consuming = false; dialog = null;
                showTree = showMap = menuOpen = showControls = false;
                showSocial = false; cardId = 0;
                KeyboardBrain.AutoRun = false;
                // These globals are copied before being cleared below, so that TryUnpark can put
                // the same hooks and settings back.
                parkUnarmed = KeyboardBrain.Unarmed;
                parkShadow = QualitySettings.shadowDistance;
                parkRecalc = Weapon.RecalcStats;
                parkSupport = Weapon.RemoteSupport;
                parkAllowed = ItemGen.AllowedWeapons;
                if (Background.I != null) { parkFog = Background.I.fogScale; parkElfNight = Background.I.elfNight; parkSun = Background.I.sunScale; }
                Cinematic = cineHidden = false;
                InputUtil.CinematicLock = false;
                Cursor.lockState = CursorLockMode.None;
                KeyboardBrain.ActionCam = KeyboardBrain.FreeLook = KeyboardBrain.CursorFree = KeyboardBrain.Unarmed = KeyboardBrain.ThirdPerson = false;
                Shader.SetGlobalVector(OccCamId, Vector4.zero);
                CameraRig.GroundAt = null;
                CameraRig.CeilY = null;
                // Delegate equality matches target and method, so Collide is cleared only when it
                // is this instance's TerrainCamCollide. A collider installed by anything else is
                // left alone.
                if (CameraRig.Collide == new Func<Vector3, Vector3, Vector3>(TerrainCamCollide)) CameraRig.Collide = null;
                if (CameraRig.I != null)
                {
                    CameraRig.I.followSharp = false;
                    CameraRig.I.followSide = 0f;
                    CameraRig.I.followHeight = 1f;
                    CameraRig.I.fovBoost = 0f;
                    CameraRig.I.follow = null;
                }
                ItemGen.AllowedWeapons = null;
                Telegraph.OnSpawn = null;
                Weapon.RemoteSupport = null;
                Weapon.RecalcStats = null;
                QualitySettings.shadowDistance = GfxPrefs.ShadowDist(false);
                Sfx.SetBeds(0f, 0f);
                Sfx.Underwater = 0f;
                Fx.NightDim = 0f;
                if (Fx.I != null) Fx.I.paused = false;
                if (Background.I != null) { Background.I.fogScale = 1f; Background.I.elfNight = 0f; }

                // The hidden list is emptied first so that it ends up holding exactly what this
                // park turned off.
                parkHidden.Clear();
                if (root != null) Hide(root.gameObject);
                foreach (Fighter f in fighters) if (f != null) Hide(f.gameObject);
                // Every remaining active root that is neither captured before the world nor kept
                // by KeepOnPark is hidden.
                foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    if (go == null || preWorldRoots.Contains(go.GetHashCode()) || KeepOnPark(go)) continue;
                    Hide(go);
                }

                // These values identify the parked world; TryUnpark compares them against the
                // current save, realm and online state before reusing it.
                parkPlayer = player;
                parkSave = WorldSave.Current;
                parkRealm = gen != null ? gen.realm : 0;
                parkOnline = WorldNet.Online;
                player = null;
                parked = true;
                running = false;
                loading = false;
            }
            catch (Exception e)
            {
                // On any failure during parking, the hidden objects are reactivated and the player
                // is restored. Exit(false) then runs and the method returns, skipping the arena
                // activation below.
                Debug.LogWarning("Salão de Jogos (estacionar o mundo): " + e);
                UnhideParked();
                if (parkPlayer != null && player == null) player = parkPlayer;
                parked = false; parkPlayer = null; running = true;
                Exit(false);
                return;
            }
            // Runs only after a successful park: the arena bounds, arena builder and storm are
            // enabled, and onExit is invoked with false.
            GameBounds.SetArena();
            if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(true);
            if (Storm.I != null) Storm.I.gameObject.SetActive(true);
            Background.I?.SetWorldMode(false);
            if (Background.I != null) Background.I.sunScale = 1f;
            onExit?.Invoke(false);
        }

        /// <summary>
        /// Reactivates every object hidden by the park and empties the list. Entries destroyed in
        /// the meantime are skipped by the null check.
        /// </summary>
        void UnhideParked()
        {
            foreach (GameObject go in parkHidden)
                if (go != null) go.SetActive(true);
            parkHidden.Clear();
        }

        // Volta a terra estacionada: religa tudo e devolve o personagem, em vez de
        // carregar de novo. Só rola se ainda é o mesmo mundo, no mesmo modo.
        bool TryUnpark(Camera camera)
        {
            // Reuse is refused if nothing is parked, if the save object changed, if the world root
            // or generator is gone, or if the realm or online mode differs. The realm comparison
            // uses Save.realm clamped to 0–1 against the gen.realm recorded at park time. In each
            // of these cases the method returns false and changes nothing.
            if (!parked) return false;
            if (parkPlayer == null || parkSave == null || parkSave != WorldSave.Current ||
                gen == null || root == null || parkRealm != Mathf.Clamp(Save.realm, 0, 1) || parkOnline != WorldNet.Online)
                return false;
            try
            {
                cam = camera;
                // Any networked game and match left over from the game hall are ended before the
                // world objects come back.
                if (NetSync.Online && NetGame.I != null) NetGame.I.Leave();
                MatchManager.I?.Abort();
                if (ArenaBuilder.I != null) ArenaBuilder.I.gameObject.SetActive(false);
                if (Storm.I != null) Storm.I.gameObject.SetActive(false);
                Background.I?.SetWorldMode(true);
                if (Background.I != null) { Background.I.fogScale = parkFog; Background.I.elfNight = parkElfNight; Background.I.sunScale = parkSun; }
                UnhideParked();

                player = parkPlayer;
                parkPlayer = null;
                parked = false;

                // The world bounds are reinstated, 6 units inside the generator's half size, with
                // the world's ground and recovery callbacks.
                GameBounds.Half = WorldGen.Half - 6f;
                GameBounds.MinY = -6f;
                GameBounds.GroundAt = GroundHere;
                GameBounds.Recover = SafeSpot;
                Telegraph.OnSpawn = ShareTelegraph;
                Weapon.RecalcStats = parkRecalc;
                Weapon.RemoteSupport = parkSupport;
                ItemGen.AllowedWeapons = parkAllowed;
                KeyboardBrain.Unarmed = parkUnarmed;
                QualitySettings.shadowDistance = parkShadow;
                // Vertical and knockback velocity are zeroed so the returning character does not
                // resume a fall or push it had when parked.
                player.vy = 0; player.knockVel = Vector3.zero;
                if (player.sitting) StandUp(false);
                CameraRig rig = CameraRig.I;
                if (rig != null)
                {
                    rig.showcase = false;
                    rig.targets.Clear();
                    rig.follow = player.transform;
                    // The camera is snapped to just above the player instead of easing from
                    // wherever the game hall left it.
                    rig.SnapTo(player.transform.position + Vector3.up, rig.followDist);
                }

                running = true;
                loading = false;
                LoadCamMode();
                RestoreGameHallView();
                ApplyStats(false);
                musicTimer = 0f;
                RefreshMusic();
                // Starting parkFadeT here makes DrawParkFade cover the switch for the next 0.6
                // seconds.
                parkFadeT = Time.unscaledTime;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Salão de Jogos (religar o mundo): " + e);
                // player is copied back into parkPlayer, so a later TryUnpark or DiscardPark still
                // finds the character.
                if (player != null && parkPlayer == null) parkPlayer = player;
                running = false; parked = true;   // pode tentar de novo na próxima entrada
                return false;
            }
        }

        // Descarta o mundo estacionado: desmonta tudo e destrói o que ficou escondido.
        void DiscardPark()
        {
            // The hidden list is copied and cleared before Teardown. Teardown therefore runs with
            // nothing left to unhide, and the copies are destroyed afterwards.
            if (!parked) return;
            parked = false;
            // The parked character is put back into player before Teardown, and player is set to
            // null once cleanup ends.
            if (parkPlayer != null) player = parkPlayer;
            parkPlayer = null;
            var keep = new List<GameObject>(parkHidden);
            parkHidden.Clear();
            try { Teardown(); }
            catch (Exception e)
            {
                Debug.LogWarning("Salão de Jogos (descartar o mundo): " + e);
                // If Teardown throws, the world root is destroyed directly and the running flags
                // are cleared, so the world is not left half alive.
                if (root != null) Destroy(root.gameObject);
                running = false;
                loading = false;
            }
            foreach (GameObject go in keep)
                if (go != null) Destroy(go);
            player = null;
            GameBounds.SetArena();
            Background.I?.SetWorldMode(false);
        }

        /// <summary>
        /// Draws a full-screen dark overlay that fades from opaque to clear over 0.6 s after
        /// unparking, using SmoothStep. For example, 0.3 s in gives SmoothStep(0.5) = 0.5, so the
        /// alpha is 0.5; outside the 0–0.6 window nothing is drawn.
        /// </summary>
        void DrawParkFade()
        {
            float a = Time.unscaledTime - parkFadeT;
            if (a < 0f || a > 0.6f) return;
            float k = 1f - Mathf.SmoothStep(0f, 1f, a / 0.6f);
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0.02f, 0.01f, 0.05f, k));
        }

        /// <summary>
        /// Places a block in frame-local coordinates. u runs along the frame's side axis (sx, sz)
        /// and v along its depth axis (bx, bz), both offset from the frame origin. When the side
        /// axis lies along world x, su and sv become the x and z sizes; otherwise they swap. For
        /// example, with sx = 0 and sz = 1, su becomes the z size.
        /// </summary>
        void FB(GFr f, float u, float y, float v, float su, float sy, float sv, Color c, bool col = true, bool glow = false)
        {
            float x = f.x + f.sx * u + f.bx * v;
            float z = f.z + f.sz * u + f.bz * v;
            bool alongX = Mathf.Abs(f.sx) > 0.5f;
            SB(x, y, z, alongX ? su : sv, sy, alongX ? sv : su, c, col, glow);
        }

        /// <summary>
        /// Offsets a block from the fixed world point (60, -178) before placing it through SB.
        /// </summary>
        void LB(float dx, float y, float dz, float sx, float sy, float sz, Color c, bool col = true, bool glow = false)
        {
            SB(60f + dx, y, -178f + dz, sx, sy, sz, c, col, glow);
        }

        /// <summary>
        /// Creates a pivot under skyRoot at the frame's x and z, at height 170, rotated by the
        /// frame's yaw.
        /// </summary>
        Transform FPivot(GFr f, string name)
        {
            Transform t = VoxelFactory.Pivot(skyRoot, new Vector3(f.x, 170f, f.z), name);
            t.localRotation = Quaternion.Euler(0f, f.yaw, 0f);
            return t;
        }

        /// <summary>
        /// Builds a sign centred on u0 from 3×5 glyph blocks. Letters advance 4 units (3 wide plus
        /// 1 gap) and spaces advance 2. For example, "AB" gives 8 - 1 = 7 units, since the final
        /// gap is removed; with px = 0.5, drawing starts 1.75 before u0.
        /// </summary>
        void GlSign(GFr f, string text, float u0, float y, float v, float px, Color c)
        {
            float width = 0f;
            foreach (char ch in text)
                width += ch == ' ' ? 2f : 4f;
            width--;
            float start = u0 - width * px * 0.5f;
            float cursor = 0f;
            foreach (char ch in text)
            {
                if (ch == ' ')
                {
                    cursor += 2f;
                    continue;
                }
                // Characters without a glyph draw nothing but still advance the cursor by a full
                // letter width.
                string[] rows = GhGlyph(ch);
                if (rows != null)
                {
                    // Row 0 is the top of the glyph, so it is placed highest at y + 4·px. Blocks
                    // are 92% of px, leaving small gaps, and are drawn glowing without collision.
                    for (int row = 0; row < 5; row++)
                        for (int cl = 0; cl < 3; cl++)
                            if (rows[row][cl] == '#')
                                FB(f, start + (cursor + cl + 0.5f) * px, y + (4 - row) * px, v, px * 0.92f, px * 0.92f, 0.06f, c, false, true);
                }
                cursor += 4f;
            }
        }
    }
}
