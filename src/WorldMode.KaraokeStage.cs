/*
 * Draws the scrollable dungeon list in an immediate-mode GUI tab and builds the karaoke hall:
 * floor, stage, LED panel, speakers, benches, lights, instruments, a DJ NPC, a ranking board and
 * the stage audio source. The dungeon tab rebuilds its rows each call, clamps the shared dgScroll
 * offset, culls rows outside the viewport, and calls a row's enter action when its button is
 * clicked. BuildKaraoke places static blocks through SB, relative to KaraokeCenter, and stores the
 * LED renderers, spot lights, stage lights, mic head and AudioSource in fields for use elsewhere.
 * Small helpers give each stage slot's position, which slots are instruments, the music volume,
 * whether a song is live and a persisted timing offset. MicIntro is a coroutine that plays a short
 * posing sequence for the singer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void DrawDungeonTab(Rect lr)
        {
            // rola a lista de masmorras pela roda do mouse
            Event ev = Event.current;
            // Rows are rebuilt before any measuring, so the scroll range always matches the
            // current list; each row takes 88 units of height.
            BuildDgRows();
            float total = dgRows.Count * 88f, maxScroll = Mathf.Max(0, total - lr.height);
            // The wheel moves 24 units per unit of delta and the event is consumed so nothing else
            // under the list also scrolls.
            if (ev.type == EventType.ScrollWheel && lr.Contains(ev.mousePosition))
            { dgScroll = Mathf.Clamp(dgScroll + ev.delta.y * 24f, 0, maxScroll); ev.Use(); }
            // Clamped again outside the wheel branch because the list can shrink between frames;
            // e.g. 8 rows give total 704, and with a 352-high area maxScroll is 352.
            dgScroll = Mathf.Clamp(dgScroll, 0, maxScroll);
            // Returns before BeginGroup, so no group is left open when the list is empty.
            if (dgRows.Count == 0)
            { Gui.Text(new Rect(lr.x, lr.y + 30, lr.width, 26), "Nenhuma masmorra neste reino.", 16, Gui.GlassSub, TextAnchor.UpperCenter, 0); return; }

            GUI.BeginGroup(lr);
            // Read after BeginGroup, so the position is in the group's local coordinates, matching
            // the row rects that start at x 0.
            Vector2 mp = ev.mousePosition;
            float rowY = -dgScroll;
            Vector3 here = player != null ? player.transform.position : Vector3.zero;
            foreach (DgRow d in dgRows)
            {
                // Row y starts at -dgScroll, so scrolling by 88 moves exactly one row out of view.
                Rect r = new Rect(0, rowY, lr.width, DomeDown);
                rowY += 88f;
                // rowY is advanced before this skip, so culled rows still push later rows down.
                if (r.yMax < 0 || r.y > lr.height) continue;                                 // fora da viewport
                // DgBlock returns null for an open dungeon; any other string is the lock reason,
                // drawn on the button in place of ENTRAR.
                string lk = DgBlock(d);
                bool locked = lk != null;

                Gui.RoundRect(r, new Color(.04f, .06f, .12f, .6f), 14f);
                Gui.RoundFrame(r, new Color(d.col.r, d.col.g, d.col.b, locked ? .2f : .55f), 1.2f, 14f);
                Gui.RoundRect(new Rect(r.x + 1, r.y + 14, 4, 50), d.col, 2f);
                // Adding d.need to the clock shifts each row's icon animation phase.
                QuestCrystalIcon(new Vector2(r.x + 30, r.y + 39), d.col, 9f, Time.unscaledTime + d.need);
                Gui.TextFit(new Rect(r.x + 54, r.y + 8, r.width - 330, 28), d.name, 20, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 54, r.y + 36, r.width - 330, 20), d.info, 14, new Color(1, 1, 1, .7f), TextAnchor.MiddleLeft, 0);
                // Distance uses only the flattened offset from the player, or from the origin with
                // no player, in kilometres.
                float kd = Combat.Flat(d.pos - here).magnitude / 1000f;
                // Under 1 km it shows whole metres, e.g. 0.45 becomes "450 m"; from 1 km up it
                // shows one decimal, e.g. 1.234 becomes "1.2 km".
                Gui.TextFit(new Rect(r.x + 54, r.y + 55, r.width - 330, 18), "entrada a " + (kd >= 1f ? kd.ToString("0.0") + " km" : (Mathf.RoundToInt(kd * 1000) + " m")), 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
                Gui.TextFit(new Rect(r.xMax - 268, r.y + 10, 120, 20), d.kind, 12, d.col, TextAnchor.MiddleRight, 1);
                // Green when the saved level meets the requirement, red otherwise; this colour
                // alone does not lock the row.
                Gui.TextFit(new Rect(r.xMax - 268, r.y + 34, 120, 22), "Requer Nv " + d.need, 15,
                    Save.level >= d.need ? new Color(.6f, 1f, .65f) : new Color(1f, .55f, .5f), TextAnchor.MiddleRight, 1);
                Rect lr2 = new Rect(r.xMax - 136, r.y + 19, 120, 40);       // botão de entrar
                // Hover also needs the mouse inside the group's visible height, so a button
                // scrolled partly out of view can't be hit outside the list area.
                bool lh = !locked && lr2.Contains(mp) && mp.y >= 0 && mp.y <= lr.height;
                Gui.RoundRect(lr2, !locked ? new Color(d.col.r, d.col.g, d.col.b, lh ? .5f : .3f) : new Color(1, 1, 1, .05f), 20f);
                Gui.RoundFrame(lr2, !locked ? d.col : new Color(1, 1, 1, .2f), 1.4f, 20f);
                Gui.TextFit(new Rect(lr2.x + 6, lr2.y, lr2.width - 12, lr2.height), !locked ? "ENTRAR" : lk, !locked ? 16 : 13,
                    !locked ? Color.white : new Color(1, 1, 1, .5f), TextAnchor.MiddleCenter, 1);
                // Only a left-button press on an unlocked, hovered button enters.
                if (lh && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    // The quest panel, emote and seated state are cleared and the event consumed
                    // before d.enter runs.
                    ev.Use(); showQuests = false; StopEmote(); StandUp(false); Sfx.Play(Snd.Click, .6f, 1.1f);
                    d.enter();
                }
            }
            GUI.EndGroup();
            // The bar appears only when the rows overflow the area.
            if (maxScroll > 0)                                              // indicador da posição da rolagem
            {
                // Bar height is area height times the visible fraction; with height 352 and total
                // 704 it is 176, and at dgScroll 352 its top sits at lr.y + 176, so it ends at the
                // bottom.
                float barH = lr.height * lr.height / total;
                Gui.RoundRect(new Rect(lr.xMax + 12, lr.y + dgScroll / total * lr.height, 4, barH), new Color(1, 1, 1, .25f), 2f);
            }
        }

        // ----- karaokê: palco, NPC DJ, ranking em board -----

        // posições do palco: 0/1 guitarras, 2 microfone, 3 bateria (no fundo)
        static Vector3 KSpot(int slot)
        {
            // Offsets are relative to KaraokeCenter; slot 0 gives (-3.6, 0, 1), slot 1 (3.6, 0,
            // 1), slot 2 (0, 0, 1.6), slot 3 (0, 0, 6.25).
            Vector3 offset;
            switch (slot)
            {
                case 2: offset = new Vector3(0, 0, 1.6f); break;
                case 3: offset = new Vector3(0, 0, 6.25f); break;
                // Any slot other than 0, 2 or 3, including out-of-range values, lands on the right
                // guitar spot.
                default: offset = new Vector3(slot == 0 ? -3.6f : 3.6f, 0, 1f); break;
            }
            return KaraokeCenter + offset;
        }

        static bool KaraInst(int slot)
        {
            // Slot 2, the microphone, is the only slot from 0 to 3 that returns false.
            return slot == 0 || slot == 1 || slot == 3;     // guitarra esq/dir + bateria: instrumentos tocáveis
        }

        /// <summary>
        /// Falls back to 0.32 when no Sfx instance exists.
        /// </summary>
        static float KaraVol => Sfx.I != null ? Sfx.I.musicVolume : 0.32f;

        /// <summary>
        /// True while this client is playing, or while a live song index is set and the unscaled
        /// clock has not reached its end time.
        /// </summary>
        bool KaraSongLive => karaPlaying || (kLiveSong >= 0 && Time.unscaledTime < kLiveEndT);

        static int KaraOffsetMs
        {
            // pista que chega adiantada/atrasada em relação às notas: ajuste pessoal
            get => PlayerPrefs.GetInt("kara.offset", 0);
            // Only the setter clamps, to -300..300 ms, and it saves PlayerPrefs on every write;
            // the getter returns the stored value, or 0 if none is stored.
            set { PlayerPrefs.SetInt("kara.offset", Mathf.Clamp(value, -300, 300)); PlayerPrefs.Save(); }
        }

        void BuildKaraoke()
        {
            // Every placement below is built from kx and kz, so moving KaraokeCenter moves the
            // whole hall.
            Vector3 k = KaraokeCenter;
            float kx = k.x, kz = k.z;
            // Tiles cover x from kx-11 to kx+11 and z from kz-15 to kz-1.5 in 2-unit steps; one
            // step in x or z adds 2 to x+z, and bit 2 of that truncated sum picks one of the two
            // tile tones.
            Color floor = C("2a2238"), wall = C("3a3050"), mag = C("ff4ad8"), cyan = C("4ae8ff"), gold = C("d9b75a");

            // ---- piso quadriculado do salão ----
            for (float x = kx - 11f; x < kx + 11f; x += 2f)
                for (float z = kz - 15f; z < kz - 1.5f; z += 2f)
                    SB(x + 1f, .005f, z + 1f, 1.96f, .04f, 1.96f, ((int)(x + z) & 2) == 0 ? C("3a3448") : C("48405e"), sand: false, lit: false);
            // base sob o piso
            SB(kx, 0, kz - 8.2f, 22.2f, .035f, 13.6f, C("16121e"), sand: false, lit: false);
            // faixas de neon nas laterais do salão
            for (int o = -1; o <= 1; o += 2)
                SB(kx + o * 10.9f, .05f, kz - 8.2f, .12f, .03f, 13.4f, o < 0 ? mag : cyan, sand: false, lit: true);

            // frente do palco
            SB(kx, 0, kz + 3.75f, 22f, .6f, 10.5f, wall, true, false);
            // The stage block is 0.6 high, so this thin top layer and the props later lifted by
            // 0.6 sit on its surface.
            SB(kx, .6f, kz + 3.75f, 22f, .04f, 10.5f, C("5a4c46"), sand: false, lit: false);
            // Two neon strips run along the stage front at z kz-1.52, close to where the floor
            // tiles end.
            SB(kx, .15f, kz - 1.52f, 21.6f, .08f, .06f, mag, sand: false, lit: true);   // rodapé de neon
            SB(kx, .4f, kz - 1.52f, 21.6f, .06f, .06f, cyan, sand: false, lit: true);

            // tablado da bateria (alto, brilhante)
            SB(kx, .6f, kz + KDrumZ + NarrOut, 4.4f, .35f, GalHoldY, C("2a2238"), true, false);  // plinto
            // Top layer on the drum riser, placed 0.95 high, just above the 0.6 plinth starting
            // height plus its 0.35 thickness.
            SB(kx, .95f, kz + KDrumZ + NarrOut, 4.4f, .03f, GalHoldY, C("5a4048"), sand: false, lit: false);
            SB(kx, .87f, kz + KDrumZ - 1.42f, 4.4f, .05f, .05f, cyan, sand: false, lit: true); // quina brilhando

            // Low step in front of the stage centre.
            SB(kx, 0, kz - 1.9f, 6f, NarrOut, .8f, floor, true, false);                   // degrau baixo
            // Back wall behind the stage, 6 high, starting at the stage height.
            SB(kx, .6f, kz + 9f, 22f, 6f, .4f, C("16121e"), true, false);                // parede do fundo
            // painel de LED na parede do fundo (16x6)
            kLed = new Renderer[16, 6];
            {
                // The LED panel gets its own parent under skyRoot; the cube offsets below are
                // local to that parent.
                Transform v = new GameObject("PainelLED").transform;
                v.SetParent(skyRoot, false);
                v.position = new Vector3(kx, 170f, kz);
                // 16 columns from x -9.375 to 9.375 in 1.25 steps and 6 rows from y 1.65 to 5.9 in
                // 0.85 steps; each renderer is kept in kLed[i, j].
                for (int i = 0; i < 16; i++)
                    for (int j = 0; j < 6; j++)
                    {
                        GameObject o = VoxelFactory.Cube(v, new Vector3(-9.375f + i * 1.25f, 1.3f + j * .85f + .35f, 8.68f), new Vector3(1f, .68f, .06f), Color.white, true, false, true, "v");
                        kLed[i, j] = o.GetComponent<Renderer>();
                    }
            }
            // caixas de som nas laterais do palco: gabinete com 2 cones + caixa de cima com faixa acesa
            foreach (float s in new float[] { -1f, 1f })
            {
                // One stack per side, 9.6 units out from the centre and 6.2 toward the back wall.
                float lx = kx + s * 9.6f, lz = kz + 6.2f;
                SB(lx, .6f, lz, 1.6f, 2.8f, 1.2f, C("1a1820"), true, false);                      // gabinete
                foreach (float ly in new float[] { .7f, 1.9f })                                     // 2 cones
                {
                    // Each cone is a large square with a smaller raised square slightly in front
                    // of it, at two heights on the cabinet.
                    SB(lx, .6f + ly, lz - .62f, 1f, 1f, .06f, C("2a2830"), sand: false, lit: false);
                    SB(lx, .6f + ly + .25f, lz - .65f, .45f, .45f, .06f, C("4a4858"), sand: false, lit: false);
                }
                SB(lx, 3.4f, lz, 1.2f, .9f, 1f, C("1a1820"), true, false);                         // caixa de cima
                SB(lx, 3.7f, lz - .52f, .6f, .3f, .06f, s < 0 ? mag : cyan, sand: false, lit: true);
            }
            // 6 refletores coloridos na treliça
            string[] piles = { "ff4ad8", "4ae8ff", "ffd84a", "7aff6a", "b46bff", "ff7a3a" };
            // All six colours of piles are used here; the first four are reused for the spot
            // lights.
            for (int i = 0; i < 6; i++)
            {
                // Housings run from kx-7.5 to kx+7.5, 3 units apart, at truss height.
                float px = kx - 7.5f + i * 3f;
                SB(px, 6.82f, kz - .6f, .5f, .5f, .5f, C("2a2830"), sand: false, lit: false);   // carcaça
                SB(px, 6.88f, kz - .9f, .38f, .38f, .06f, C(piles[i]), sand: false, lit: true); // vidro aceso
            }
            // Three rows of benches on each side, at kz-6.5, -9.7 and -12.9, each registering
            // three seats 1.6 apart, so 18 seats are added to seats.
            for (int i = 0; i < 3; i++) { foreach (float s in new float[] { -1f, 1f }) { float bx = kx + s * 4.6f; float bz = kz - 6.5f - i * 3.2f; SB(bx, 0, bz, 5.2f, NarrIn, .9f, C(""), true, false); SB(bx, NarrIn, bz, KDrumZ, .1f, 1f, C("8a6040"), sand: false, lit: false); foreach (float ox in new float[] { -1.6f, 0, 1.6f }) seats.Add(new Seat { pos = new Vector3(bx + ox, 170f, bz), yaw = 0, height = .55f, label = "Sentar no banco" }); } } // bancos do público
            // colunas e treliça sobre o palco
            foreach (float s in new float[] { -1f, 1f }) SB(kx + s * 11.3f, 0, kz + 2f, .4f, 7.6f, .4f, C("2a2830"), true, false);
            // Two truss beams span 23 units across the stage, resting on the columns placed at kx
            // ±11.3.
            SB(kx, 7.4f, kz + 2f, 23f, .35f, .35f, C("3a3044"), sand: false, lit: false);
            SB(kx, 7.4f, kz - .6f, 23f, NarrOut, NarrOut, C("2a2238"), sand: false, lit: false);
            // postes com luminária nos cantos do salão
            foreach (float s in new float[] { -1f, 1f })
                foreach (float pz in new float[] { kz - 14f, kz - 3f })
                {
                    // Four lamp posts, one on each side at the hall's front and back ends, with
                    // lit heads in the side colours.
                    SB(kx + s * 10.5f, 0, pz, NarrOut, 3.6f, NarrOut, C("3a3448"), true, false);
                    SB(kx + s * 10.5f, 3.6f, pz, .6f, .5f, .6f, s < 0 ? mag : cyan, sand: false, lit: true);
                }

            // Props and lights below are children of this root, so their local positions are
            // offsets from KaraokeCenter.
            Transform root = new GameObject("Karaoke").transform; root.SetParent(skyRoot, false); root.position = k;

            // duas guitarras em pedestais (slots 0 e 1)
            for (int slot = 0; slot < 2; slot++)
            {
                // Pedestals sit 1 unit outward from their slot spot, 1 unit toward the back, and
                // 0.6 up on the stage surface.
                Transform ped = VoxelFactory.Pivot(root, KSpot(slot) - k + new Vector3(slot == 0 ? -1f : 1f, .6f, 1f), "Pedestal" + slot);
                VoxelFactory.Cube(ped, new Vector3(0, .05f, 0), new Vector3(.5f, .06f, .4f), C("2a2830"));          // base preta
                VoxelFactory.Cube(ped, new Vector3(0, .4f, -.12f), new Vector3(.05f, .75f, .05f), C("4a4858"));     // suporte
                // The guitar gets its own pivot so the rotation and scale below affect only the
                // guitar and not the stand.
                Transform gpivot = VoxelFactory.Pivot(ped, new Vector3(0, .62f, 0), "Guitarra");
                BuildElectricGuitar(gpivot, slot);
                // The -78° tilt stands the guitar, modelled along +Z, nearly upright, and the 180°
                // yaw turns it around; it is then enlarged 1.25 times.
                gpivot.localRotation = Quaternion.Euler(-78, 180, 0);
                gpivot.localScale = Vector3.one * 1.25f;
            }

            // MICROFONE de pé (swing arm) — onde o dono canta
            Transform mic = VoxelFactory.Pivot(root, KSpot(2) - k + new Vector3(0, .6f, -.55f), "Microfone");
            // Microphone stand is placed 0.55 in front of the slot 2 spot, on the stage surface.
            VoxelFactory.Cube(mic, new Vector3(0, .03f, 0), new Vector3(.36f, .05f, .36f), C("2a2830"));          // base
            VoxelFactory.Cube(mic, new Vector3(0, .75f, 0), new Vector3(.05f, 1.45f, .05f), C(""));                // haste
            VoxelFactory.Cube(mic, new Vector3(0, 1.5f, .06f), new Vector3(.04f, .04f, .16f), C(""));             // braço
            // The head is a separate pivot and is kept in kStandMicHead, so it can be moved or
            // toggled apart from the stand.
            Transform mhead = VoxelFactory.Pivot(mic, new Vector3(0, 1.55f, .16f), "Cabeca");                     // cabeça ajustável
            VoxelFactory.Cube(mhead, Vector3.zero, new Vector3(.1f, .12f, .1f), C(""));                           // cápsula
            VoxelFactory.Cube(mhead, new Vector3(0, .07f, 0), new Vector3(.11f, .06f, .11f), C("dfe0ea"));        // globo
            // The same head object is stored as kStandMicHead for other code to use.
            kStandMicHead = mhead.gameObject;
            // The drum kit is built as part of the same root.
            BuildDrumKit(root);                                                                                   // bateria no fundo do palco

            // 4 refletores sobre o palco, cada um com sua cor
            kSpots = new Light[4];
            // Four spot lights 4 units apart from x -6 to 6, each taking one of the first four
            // piles colours.
            for (int i = 0; i < 4; i++)
            {
                // Spots hang at 6.7, just under the truss, and slightly toward the audience.
                GameObject go = new GameObject("Refletor" + i); go.transform.SetParent(root, false); go.transform.localPosition = new Vector3(-6 + i * 4f, 6.7f, -.6f);
                Light lg = go.AddComponent<Light>(); lg.type = LightType.Spot; lg.range = 18f; lg.spotAngle = 30f; lg.intensity = 2f; lg.color = C(piles[i]);
                kSpots[i] = lg;
            }
            // luzes de palco (esquerda magenta, direita ciano)
            kStageLights = new List<Light>();
            // Point lights take their colour from the side: negative x gets magenta, otherwise
            // cyan.
            foreach (Vector3 lno in new[] { new Vector3(-5f, 6f, .5f), new Vector3(5f, 6f, .5f) })
            {
                GameObject go = new GameObject("LuzPalco"); go.transform.SetParent(root, false); go.transform.localPosition = lno;
                Light lg = go.AddComponent<Light>(); lg.type = LightType.Point; lg.range = 12f; lg.intensity = 1.4f; lg.color = lno.x < 0 ? C("ff6ae0") : C("6ae0ff");
                kStageLights.Add(lg);
            }

            // Stage audio is a child of the karaoke root, placed 3 up and 5 toward the back.
            GameObject so = new GameObject("SomDoPalco"); so.transform.SetParent(root, false); so.transform.localPosition = new Vector3(0, 3f, 5f);
            // No autoplay or looping; spatialBlend 0 makes it a 2D source, heard at the same level
            // wherever the listener is.
            karaAudio = so.AddComponent<AudioSource>(); karaAudio.playOnAwake = false; karaAudio.loop = false; karaAudio.spatialBlend = 0f;   // sempre ouvível
            // Volume starts from the current music volume, or 0.32 without an Sfx instance.
            karaAudio.rolloffMode = AudioRolloffMode.Linear; karaAudio.minDistance = 10f; karaAudio.maxDistance = 42f; karaAudio.volume = KaraVol;
            karaAudio.dopplerLevel = 0f;
            // The Contains check keeps this source from being added to BardSong.External twice.
            if (!BardSong.External.Contains(karaAudio)) BardSong.External.Add(karaAudio);   // registra como fonte externa de música

            // NPC DJ ao lado do palco (vestido de karaokê)
            MakeNpc("DJ Lumi", "Karaokê", new Vector3(kx + 7.6f, 170f, kz - 3.1f),
                new CharacterLook { gender = 1, hairStyle = 3, skin = 1, eyeStyle = 2, outfitStyle = 9, accessory = 0, hairO = C("ff4ad8"), outfitO = C("2a2238"), accentO = C("4ae8ff"), eyeO = C("ff4ad8") },
                OpenKaraokeDialog);

            // An actor is built on the opposite side of the hall, mirroring the DJ's position.
            BuildActor(new Vector3(kx - 7.6f, 170f, kz - 3.1f));

            // ---- quadro de ranking ao lado do palco ----
            BuildKaraokeBoard();
        }

        void BuildKaraokeBoard()
        {
            // The board is parented to skyRoot, not to the karaoke root, and positioned by
            // KBoardOffset from the centre.
            kBoard = new GameObject("QuadroRanking").transform; kBoard.SetParent(skyRoot, false);
            kBoard.position = KaraokeCenter + KBoardOffset;
            // luz fria do painel
            GameObject lg = new GameObject("LuzQuadro"); lg.transform.SetParent(kBoard, false); lg.transform.localPosition = new Vector3(0, 0, -.8f);
            // Soft cool point light 0.8 in front of the board.
            Light li = lg.AddComponent<Light>(); li.type = LightType.Point; li.range = 6f; li.intensity = .9f; li.color = VoxelFactory.Hex("d8f4ff");
            // The interaction point is on the ground, 1.1 in front of the board, with a 2.6
            // radius; using it opens the ranking.
            interactables.Add(new Interactable { pos = KaraokeCenter + new Vector3(KBoardOffset.x, 0f, KBoardOffset.z - 1.1f), radius = 2.6f, prompt = "Ver o ranking do karaokê", use = OpenKaraRank });
        }

        void OpenKaraRank()
        {
            // Showing the panel and asking for the top scores happen together, so the panel can
            // fill once the data arrives.
            showKaraRank = true; RequestKaraokeTop(); Sfx.Play(Snd.Rune, .4f, 1.3f);
        }

        void OpenKaraokeDialog()
        {
            // The main menu offers tips, the ranking or close; each choice replaces or clears the
            // current dialog.
            Dialog d = new Dialog { title = "DJ Lumi  -  Karaokê", color = C("ff4ad8") };
            d.text = "Bem-vindo ao Karaokê de Himmelstor! Monte sua banda: até 3 tocam juntos (duas guitarras e a bateria lá no fundo) e mais um no microfone, cantando pelo chat de voz. Acerte as notas com Q, W, O e P — sequências grandes acendem sua aura!\nOs melhores pontos ficam no quadro mágico da entrada (aperte F perto dele).";
            // The tips choice swaps in a second dialog by assigning it to dialog, instead of
            // closing first.
            d.Add("Como tocar?", () =>
            {
                Dialog d2 = new Dialog { title = "DJ Lumi  -  Dicas", color = C("ff4ad8") };
                d2.text = "Chegue perto de um instrumento e aperte F. Escolha a música e a dificuldade e aperte TOCAR — quem estiver nos outros instrumentos entra junto.\nGuitarra: as notas seguem a melodia. Bateria: segue a percussão (Q bumbo, W caixa, O surdo, P prato).\nNo Difícil a pista é mais rápida, tem acordes e a folga é menor. Se as notas parecerem fora do tempo, ajuste a Sincronia no menu.";
                d2.Add("Valeu!", Close);
                dialog = d2;
            });
            // The dialog is closed before the ranking opens.
            d.Add("Ver o ranking", () => { Close(); OpenKaraRank(); });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>Guitarra elétrica de voxels: corpo com captadores e escudo, braço ao longo de +Z
        /// com trastes e marcadores, mão com tarraxas no fim e seis cordas.
        /// style 0 = vermelha; style 1 = escura.</summary>
        void BuildElectricGuitar(Transform g, int style)
        {
            // Style 0 gives the red colour set; any other value gives the dark set.
            Color body = style == 0 ? C("a01a22") : C("1a1046");        // contorno do corpo
            Color edge = style == 0 ? C("b8202a") : C("bfefff");        // tampo
            Color pick = style == 0 ? C("2a1200") : C("4ae8ff");        // destaque do tampo
            Color guard = style == 0 ? C("f4efe4") : C("16141c");       // escudo
            // Fret, brass, maple and dark colours are the same for both styles.
            Color fret = C("dfe4ee"), brass = C("e8c060"), maple = C("e8c890"), dark = C("3a2418");
            // --- CORPO
            VoxelFactory.Cube(g, new Vector3(0, 0, -.14f), new Vector3(.34f, .05f, .34f), body);
            // Each edge layer sits slightly above and inside the body layer, so the top colour
            // shows with a body-coloured rim.
            VoxelFactory.Cube(g, new Vector3(0, .002f, -.14f), new Vector3(.3f, .052f, .3f), edge);
            // The highlight patch is offset slightly from the body's centre.
            VoxelFactory.Cube(g, new Vector3(.02f, .004f, -.15f), new Vector3(.18f, .053f, .2f), pick);
            // A narrower block at z -0.33 extends the body toward the tail.
            VoxelFactory.Cube(g, new Vector3(0, 0, -.33f), new Vector3(.26f, .05f, .08f), body);
            VoxelFactory.Cube(g, new Vector3(0, .002f, -.32f), new Vector3(.22f, .052f, .06f), edge);
            // 2 chifres (o da direita mais longo)
            foreach (float s in new float[] { -1f, 1f })
            {
                // The right horn (s > 0) is moved 0.04 further forward and made 0.06 longer than
                // the left.
                VoxelFactory.Cube(g, new Vector3(s * .11f, 0, .06f + (s > 0 ? .04f : 0)), new Vector3(.08f, .05f, .12f + (s > 0 ? .06f : 0)), body);
                VoxelFactory.Cube(g, new Vector3(s * .11f, .002f, .05f + (s > 0 ? .04f : 0)), new Vector3(.06f, .052f, .1f + (s > 0 ? .06f : 0)), edge);
            }
            // Pickguard is offset to the negative-x side of the body.
            VoxelFactory.Cube(g, new Vector3(-.06f, .03f, -.1f), new Vector3(.14f, .006f, .24f), guard);        // escudo
            // 2 captadores com 6 polos cada
            foreach (float pz in new float[] { -.07f, -.17f })
            {
                // Pickups sit at z -0.07 and -0.17; each gets six pole pieces from x -0.035 to
                // 0.035 in 0.014 steps.
                VoxelFactory.Cube(g, new Vector3(0, .032f, pz), new Vector3(.1f, .012f, .035f), C("101014"));
                for (int p = 0; p < 6; p++) VoxelFactory.Cube(g, new Vector3(-.035f + p * .014f, .039f, pz), new Vector3(.006f, .004f, .006f), fret);
            }
            // ponte
            VoxelFactory.Cube(g, new Vector3(0, .033f, -.25f), new Vector3(.1f, .012f, .03f), fret);
            // Thin saddle strip just behind the bridge block.
            VoxelFactory.Cube(g, new Vector3(0, .035f, -.27f), new Vector3(.09f, .008f, .012f), C("a8aebc"));
            // 3 botões de volume/tom
            for (int b = 0; b < 3; b++) VoxelFactory.Cube(g, new Vector3(.1f, .034f, -.2f - b * .045f), new Vector3(.026f, .016f, .026f), brass);
            // Switch placed near the upper horn, away from the three knobs.
            VoxelFactory.Cube(g, new Vector3(.12f, .034f, -.06f), new Vector3(.012f, .014f, .04f), fret);        // chave seletora
            // --- BRAÇO + escala
            VoxelFactory.Cube(g, new Vector3(0, .01f, .36f), new Vector3(.05f, .035f, .56f), maple);
            // Neck and fretboard span z 0.08 to 0.64 along +Z.
            VoxelFactory.Cube(g, new Vector3(0, .03f, .36f), new Vector3(.052f, .008f, .56f), dark);
            for (int q = 0; q < 14; q++)
            {
                // Spacing narrows toward the body: q 0 is at 0.62, q 1 at 0.5808, q 13 at 0.62 -
                // 0.52 × 0.74 = 0.2352.
                float fz = .62f - q * .04f * (1f - q * .02f);
                VoxelFactory.Cube(g, new Vector3(0, .035f, fz), new Vector3(.054f, .004f, .004f), fret);
                // Dot markers on frets 2, 4, 6, 8 and 11, placed 0.02 toward the body from each
                // fret.
                if (q == 2 || q == 4 || q == 6 || q == 8 || q == 11)                                             // marcadores
                    VoxelFactory.Cube(g, new Vector3(0, .035f, fz - .02f), new Vector3(.01f, .003f, .01f), Color.white);
            }
            // --- MÃO com tarraxas e logo
            Transform head = VoxelFactory.Pivot(g, new Vector3(0, .01f, .64f), "Mao");
            // Headstock pivot is at the neck's end and tilted back 10°; its parts are local to
            // this pivot.
            head.localRotation = Quaternion.Euler(10, 0, 0);
            VoxelFactory.Cube(head, new Vector3(.012f, 0, .08f), new Vector3(.07f, .025f, .16f), maple);
            VoxelFactory.Cube(head, new Vector3(.03f, 0, .16f), new Vector3(.05f, .025f, .03f), maple);
            // Six tuners along one side of the headstock, 0.024 apart.
            for (int t = 0; t < 6; t++) VoxelFactory.Cube(head, new Vector3(-.034f, .01f, .03f + t * .024f), new Vector3(.02f, .014f, .012f), fret);
            // Brass strip on the headstock face.
            VoxelFactory.Cube(head, new Vector3(.012f, .014f, .1f), new Vector3(.03f, .003f, .05f), brass);
            // 6 cordas (3 graves de bronze, 3 agudas de aço)
            for (int c = 0; c < 6; c++)
                VoxelFactory.Cube(g, new Vector3(-.02f + c * .008f, .041f, .2f), new Vector3(.0025f, .0025f, .9f), c < 3 ? C("d8c08a") : fret, c >= 3, false, true, "v");
        }

        /// <summary>
        /// False when there is no VoiceChat instance.
        /// </summary>
        bool MicSpeaking => VoiceChat.I != null && VoiceChat.I.Transmitting;

        // pose de entrada do cantor ao pegar o microfone
        IEnumerator MicIntro()
        {
            // Without a player nothing is posed.
            if (player == null) yield break;
            // First pose is applied at once; the two later ones are applied only if the player
            // still holds slot 2 after each wait.
            player.Pose(new Vector3(-80f, 10f, 0), new Vector3(-20f, 0, -10f), new Vector3(8f, 0, 0), 14f);
            yield return new WaitForSeconds(.3f);
            // Checked after every wait because the player may leave the microphone or be removed
            // while the coroutine is paused.
            if (karaSlot != 2 || player == null) yield break;
            Sfx.Play(Snd.Click, .4f, 1.3f);
            player.Pose(new Vector3(-150f, 25f, 0), new Vector3(-150f, -30f, -30f), new Vector3(-8f, 0, 0), 12f);
            // A note card with a random note index 0–3 appears 2.6 above the player.
            Fx.ArcanaCard(player.transform.position + new Vector3(0, 2.6f, 0), ArcanaCardFx.NoteId(Random.Range(0, 4), 1), 1.4f);
            yield return new WaitForSeconds(.45f);
            if (karaSlot != 2 || player == null) yield break;
            // Final resting pose keeps the first arm raised as in the previous pose and lowers the
            // second.
            player.Pose(new Vector3(-150f, 25f, 0), new Vector3(-30f, 0, -15f), new Vector3(-4f, 0, 0), 10f);
        }
    }
}
