/*
 * Builds the large tavern (a walkable mezzanine, a staircase, a bar, free food plates and two
 * bards) and reads the territory network messages into WorldTerritories. A per-frame update keeps
 * the enemy banner targets pinned and batches the damage they take to the server. Banners, empire
 * altars and far pillars are rebuilt from the territory state every 0.5 s. The built objects are
 * kept in the terrBanners, terrCores and terrFarBeams dictionaries, and every one of them is
 * destroyed through ClearTerritoryVisuals, DestroyBannerVis or KillCoreVis so its Fighter and
 * interactable entries go with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Builds the basic tavern through BuildTavern, then adds the mezzanine, stairs, bar,
        /// seats, food and bards to it. It returns that TavernInfo, which OpenBardDialog also
        /// receives from both bards.
        /// </summary>
        TavernInfo BuildGrandTavern(string name, Vector2 o, Color roofCol)
        {
            float wid = 32f, len = SvmFogCell;
            // wid and len set the footprint; the offsets below are measured from the centre, so
            // the side walls sit at ±16 along x and the ends at ±len/2.
            TavernInfo t = BuildTavern(name, o, wid, len, 0, roofCol, KDrumZ);
            t.normalCam = true;
            Color wall = C("8a6040"), trim = C("e8c86a"), gold = C("d9b75a");
            // ponto de saída da taverna: olha para a parede da frente
            tavernSpots[tavernSpots.Count - 1] = new KeyValuePair<Vector3, Vector3>(
                tavernSpots[tavernSpots.Count - 1].Key, TP(o, 0, -12f, len / 2f - 3f));
            // tapete, faixa vermelha e lustre
            TB(o, 0, 0f, 0f, len / 2f + RuneTrigger, 6.4f, 0.12f, RippleSpeed, C("b8a68a"), true);
            TB(o, 0, 0f, 0.12f, len / 2f + 2f, 3.2f, 0.02f, 3f, C("c0453c"), false);
            AddNightLight(TP(o, 0, 0f, len / 2f + 2.5f) + Vector3.up * 4.4f, C("ffd970"), 11f, 1.4f);

            // ---- andar de CIMA: galeria elevada com varanda ----
            foreach (float cx in new[] { -3.6f, RippleSpeed })
                TB(o, 0, cx, 3.9f, len / 2f + 1.2f, NarrIn, 0.6f, NarrIn, C("ffd970"), false, true);
            // The gallery runs from 0.4 inside the -len/2 end to 4.5 inside it, so its depth gBack
            // - gFront is always 4.1, whatever len is.
            float gFront = -len / 2f + 0.4f, gBack = -len / 2f + 4.5f;
            TB(o, 0, 0f, 2.9f, (gFront + gBack) / 2f, wid - 0.8f, NarrOut, gBack - gFront,
                C("a87a50"), true);                                                       // piso de tábua (pisável)
            // Plank strips start at -14.5 and step by 2 while below 16, giving 16 strips from
            // -14.5 to 15.5.
            for (float px = -wid / 2f + 1.5f; px < wid / 2f; px += 2f)
                TB(o, 0, px, 3.202f, (gFront + gBack) / 2f, 0.06f, 0.02f, gBack - gFront, wall, false);
            // pilares da galeria
            foreach (float px in new[] { -12f, -4.55f, 4.55f, 12f })
                TB(o, 0, px, 0f, gBack - 0.2f, 0.4f, 2.9f, 0.4f, trim, true);
            // The cornice is centred on the same line as the pillars (gBack - 0.2), so it caps
            // them.
            TB(o, 0, 0f, 2.65f, gBack - 0.2f, wid - 0.8f, AltarStepRise, 0.4f, trim, false); // cornija
            // guarda-corpo + escada (ao fim do mezanino)
            float balX = wid / 2f - 2f, stepEnd = balX - 1.3f;
            // With wid 32, balX is 14 and stepEnd is 12.7, so the guard rail spans x from -15.6 to
            // 12.7 (width 28.3, centre -1.45). This leaves the last 3.3 units before the wall open
            // for the staircase.
            TB(o, 0, (-wid / 2f + 0.4f + stepEnd) / 2f, 3.2f, gBack - 0.1f, stepEnd - (-wid / 2f + 0.4f), 1f, 0.15f, trim, true); // guarda-corpo
            TB(o, 0, (-wid / 2f + 0.4f + stepEnd) / 2f, 4.2f, gBack - 0.1f, stepEnd - (-wid / 2f + 0.4f) + 0.1f, 0.1f, NarrOut, gold, false); // corrimão
            // The balusters start at -15 and step 1.2 while below stepEnd, so none of them lands
            // in the staircase gap.
            for (float sx = -wid / 2f + 1f; sx < stepEnd; sx += 1.2f)
                TB(o, 0, sx, 3.2f, gBack - 0.1f, 0.12f, 1f, 0.12f, wall, false); // vara vertical
            // ESCADA: degraus pisáveis que sobem do chão até a galeria
            int STEPS = PTile;
            // Step si is (si+1)/STEPS of 3.2 tall, so the last one reaches 3.2, the height the
            // gallery seats and railings use. The offset (STEPS-1-si)*RollTime is largest for si
            // 0, so the lowest step is farthest from gBack and the tallest one meets the gallery
            // edge.
            for (int si = 0; si < STEPS; si++)
            {
                float y = gBack + GlBallR + (STEPS - 1 - si) * RollTime;                   // posição do degrau ao longo da escada
                float x = (si + 1) * (3.2f / STEPS);                                    // altura: cresce a cada degrau
                TB(o, 0, balX, 0f, y, 2.4f, x, 0.72f, si % 2 == 0 ? wall : C("f2dede"), true);
            }
            // The railing posts reuse the same y and height formulas as the steps, so each post
            // stands on the step it matches.
            for (int si = 0; si < STEPS; si += 2)                                       // coluna da grade a cada 2 degraus
            {
                float y = gBack + GlBallR + (STEPS - 1 - si) * RollTime;
                float x = (si + 1) * (3.2f / STEPS);
                TB(o, 0, balX - 1.3f, x - 0.2f, y, 0.12f, 1.2f, 0.12f, trim, false);
                TB(o, 0, balX - 1.3f, x + 0.95f, y, 0.18f, 0.08f, 1.4f, gold, false);           // corrimao de latao
            }
            // balcão do bar com garrafas
            TB(o, 0, -wid / 2f + 4f, 3.2f, -len / 2f + 2.4f, 7f, 0.35f, 3.2f, C("7a5236"), true);
            // The red panel and the bottles share the z offset RollTime and stand behind the bar
            // counter at -len/2 + 2.4.
            TB(o, 0, -wid / 2f + 4f, 3.55f, -len / 2f + RollTime, 7f, 1.9f, 0.2f, C("c0453c"), false);
            for (int i = 0; i < 4; i++)
                TB(o, 0, -wid / 2f + 1.2f + i * 1.9f, 5.3f, -len / 2f + RollTime, NarrIn, NarrIn, AltarStepRise, C(i % 2 == 0 ? "ffd37a" : "ff8ac0"), false, true);
            AddNightLight(TP(o, 0, -wid / 2f + 4f, -len / 2f + 2.4f) + Vector3.up * KDrumZ, C("ff8ac0"), 8f, 1f);
            // fileira de banquinhos do mezanino (sentar SOMENTE aqui, em cima)
            foreach (float bx in new float[] { -5f, -1f, 3f, 7f })
            {
                TB(o, 0, bx, 3.2f, gBack - 1.2f, 2.4f, NarrIn, RollTime, wall, true);
                TB(o, 0, bx, 3.65f, gBack - 1.6f, 2.4f, 0.6f, 0.12f, trim, false);
                // The seat position is raised by 3.2 to the gallery floor, and every seat gets the
                // same yaw TYaw(0, 0f), so all of them face one way.
                seats.Add(new Seat { pos = TP(o, 0, bx, gBack - 1.2f) + Vector3.up * 3.2f, yaw = TYaw(0, 0f), height = NarrIn, label = "Sentar no mezanino" });
            }
            // bancada da comida no mezanino e sua luz
            TB(o, 0, 11f, 3.2f, -len / 2f + 1.6f, 1.6f, RiftClose, 1.6f, wall, true);
            // The food counter at x 11 is the spot where the single upper-floor plate is placed
            // just below.
            AddNightLight(TP(o, 0, 2f, gBack - 2f) + Vector3.up * 5.2f, C("ff8ac0"), 9f, 0.9f);

            // ---- comida GRATIS nas bancadas (cura + buff; o prato volta em 90s) ----
            int fi = 0;
            // fi numbers the plates 0 to 4; AddFood maps each number to a FoodMenu entry. Only
            // this first plate is flagged upper.
            AddFood(TP(o, 0, 11f, -len / 2f + 1.6f) + Vector3.up * 4.07f, fi++, true, skyRoot);
            // fbX1 is the first of two offsets along the length for the ground-floor plates; the
            // second is QdHold further on.
            float fbX1 = -len / 2f + GalHoldY + GalHAx1; // espinha do fundo
            // The two columns sit at ±(wid/4 + 1), that is ±9 for wid 32, with two plates each, so
            // four plates in all.
            foreach (float fbz in new[] { -wid / 4f - 1f, wid / 4f + 1f })
                for (int ff = 0; ff < 2; ff++)
                    AddFood(TP(o, 0, fbz, fbX1 + ff * QdHold) + Vector3.up * 1f, fi++, false, skyRoot);

            // ---- BARDOS do mezanino: uma dupla que toca sobre a varanda ----
            {
                // The two bards are built in one loop; ba picks gender, style, colours and the
                // instrument colour for each.
                string[] bn = { "Bardo Caelum", "Barda Mirelle" };
                for (int ba = 0; ba < 2; ba++)
                {
                    // Both bards stand above the bar counter (x -13.5 and -10.5 for wid 32) at
                    // 3.55 up, on the mezzanine level.
                    Vector3 bpl = TP(o, 0, -wid / 2f + 2.5f + ba * 3f, -len / 2f + 2.4f) + Vector3.up * 3.55f;
                    var look = new CharacterLook
                    {
                        gender = ba, eyeStyle = 4 + ba,
                        outfitStyle = ba == 0 ? 11 : 8, hairStyle = ba == 0 ? 18 : 44,
                        hairO = C(ba == 0 ? "2b2233" : "ff8cc6"), skinO = C(ba == 0 ? "dca27a" : "fff0e6"),
                        eyeO = C("2a2230"), outfitO = C(ba == 0 ? "3d6fb5" : "8a4fb0"),
                        accentO = C("d9b75a"), accessory = ba == 0 ? 2 : 14 // lira / laco
                    };
                    // bai is a per-iteration copy of the loop counter.
                    int bai = ba;
                    // The talk callback captures only t, so both bards open the same tavern's
                    // dialog.
                    Npc bard = MakeNpc(bn[ba], "Música", bpl, look, () => OpenBardDialog(t));
                    // fixedFacing is set along with a fixed root rotation, so the yaw set next is
                    // the one the bard keeps.
                    bard.bard = true; bard.fixedFacing = true;
                    bard.model.root.rotation = Quaternion.Euler(0f, TYaw(0, 0f), 0f);
                    // o instrumento na mao
                    VoxelFactory.Cube(bard.model.handL, new Vector3(0.15f, -0.2f, AltarStepRise),
                        new Vector3(0.35f, 0.5f, 0.12f), C(bai == 0 ? "a87a50" : "c0453c"), false);
                    // so da pra falar com o bardo de cima do mezanino
                    interactables[interactables.Count - 1].available = () =>
                        player != null && player.transform.position.y > 172f;
                }
            }
            // Along with the tavern pieces, the food plates, banner seats and bard interactables
            // are now in foods, seats and interactables.
            return t;
        }
        /// <summary>
        /// Builds one free plate and registers it in foods, with an interactable that stays usable
        /// until the plate is eaten. upper chooses which floor may reach it.
        /// </summary>
        void AddFood(Vector3 at, int index, bool upper, Transform parent)
        {
            // The index wraps with modulo, so a menu with four entries maps index 5 to entry 1,
            // and more plates than menu items simply repeat dishes.
            var (foodName, buff, heal, col) = FoodMenu[index % FoodMenu.Length];
            // go is the only handle to the plate's visual; EatFood and FoodBack toggle it rather
            // than destroying it.
            var go = new GameObject("Food_" + foodName);
            go.transform.SetParent(parent, true);
            go.transform.position = at;
            VoxelFactory.Cube(go.transform, new Vector3(0f, 0.03f, 0f), new Vector3(0.8f, 0.06f, 0.8f), Color.white, false); // toalha da bancada
            VoxelFactory.Cube(go.transform, new Vector3(0f, 0.16f, 0f), new Vector3(0.5f, 0.22f, 0.5f), C(col), false); // o prato daquele item
            VoxelFactory.Cube(go.transform, new Vector3(0.12f, NarrOut, 0.05f), new Vector3(0.16f, 0.1f, 0.16f), Color.Lerp(C(col), Color.white, 0.35f), false); // brilho/topo
            VoxelFactory.Cube(go.transform, new Vector3(NarrIn, 0.14f, -0.2f), new Vector3(0.16f, 0.26f, 0.16f), C("ffffff"), false); // folha/palito do prato
            // readyAt stays at its default, so the plate can be eaten at once.
            var spot = new FoodSpot { name = foodName, buff = buff, heal = heal, visual = go, upper = upper };
            // The prompt pos takes a fixed height (173.2 upper, 170 lower) instead of at.y, with
            // at's x and z kept.
            foods.Add(spot);
            // Availability splits the floors at world height: upper plates need the player above
            // 172.2, lower ones below 172. Between 172 and 172.2 neither kind can be used.
            interactables.Add(new Interactable
            {
                pos = new Vector3(at.x, upper ? 173.2f : 170f, at.z),
                radius = RuneTrigger, prompt = "Comer: " + foodName,
                available = () => Time.time >= spot.readyAt && player != null
                    && (upper ? player.transform.position.y > 172.2f : player.transform.position.y < 172f),
                use = () => EatFood(spot)
            });
        }
        /// <summary>
        /// Eats a plate: it starts the 90 s cooldown, hides the plate, heals, adds the buff and
        /// plays the feedback.
        /// </summary>
        void EatFood(FoodSpot f)
        {
            // This guard repeats the interactable's own check, so a call that comes before readyAt
            // does nothing.
            if (player == null || Time.time < f.readyAt) return;
            f.readyAt = Time.time + 90f;                                            // espera de 90s
            if (f.visual != null) f.visual.SetActive(false);                        // prato some; volta em 90s
            StartCoroutine(FoodBack(f));
            // The heal is a fraction of maxHp, capped at maxHp. For example, maxHp 200, heal 0.25
            // and hp 180 give min(200, 230) = 200.
            player.hp = Mathf.Min(player.maxHp, player.hp + player.maxHp * f.heal);
            // The buff takes the dish name as its label and CorruptNeed as its other argument.
            AddBuff(f.buff, CorruptNeed, f.name);
            Sfx.Play(Snd.Coin, 0.4f, 1.6f, 0.06f);
            Fx.Burst(player.transform.position + Vector3.up * 1.6f, C("ffd86b"), 12, 2.5f, 0.09f, 0.6f, -1f, 0.6f);
            Fx.Text("Hmm! " + f.name, player.transform.position + Vector3.up * 2.6f, C("7cf9a5"), 0.9f, 1.4f);
            // The eating pose plays only when standing, so a seated pose is not overridden.
            if (!player.sitting) PlayEmoteEat();
        }
        /// <summary>
        /// The plate comes back after the same 90 s that EatFood adds to readyAt; the visual null
        /// check covers a plate that was destroyed in the meantime.
        /// </summary>
        IEnumerator FoodBack(FoodSpot f) { yield return new WaitForSeconds(90f); if (f.visual != null) f.visual.SetActive(true); }
        /// <summary>
        /// Plays a short hand-to-mouth pose and clears it after 0.6 s through a coroutine.
        /// </summary>
        void PlayEmoteEat()
        {
            if (player == null || player.model == null) return;
            player.Pose(
                new Vector3(-120f, GalHoldZ1, 0f),
                new Vector3(-10f, 0f, 0f),
                new Vector3(5f, 0f, 0f),
                30f);
            StartCoroutine(ClearPoseLater(0.6f));
        }
        /// <summary>
        /// The player may be gone by the time the wait ends, which the null check covers.
        /// </summary>
        IEnumerator ClearPoseLater(float t) { yield return new WaitForSeconds(t); if (player != null) player.ClearPose(); }
        // na taverna em que o jogador esta, o andar de cima so aparece quando ele sobe
        void UpdateTavernFloors(Vector3 pp)
        {
            // Every tavern that is not the one the player is in keeps its upper floor shown. In
            // the current tavern the floor shows only above 170 + upperY - 1.5; for upperY 3.2
            // that is 171.7.
            foreach (var t in taverns)
            {
                if (t.upper == null) continue;
                bool shown = curTavern != t || pp.y > 170f + t.upperY - 1.5f;
                // SetActive is called only when the state changes, not every frame.
                if (t.upper.activeSelf != shown) t.upper.SetActive(shown);
            }
        }
        // ---------------- TERRITORIOS: a parte visual vive aqui ----------------

        bool IsTerrBannerFighter(Fighter f) => f != null && terrBannerFighters.Contains(f);
        /// <summary>
        /// This is null when the player has no guild; callers test it with IsNullOrEmpty.
        /// </summary>
        string MyGuildName => myGuild?.name;

        /// <summary>
        /// Handles territory social messages: sub 130 carries the full state and sub 135 a single
        /// event, and any other sub is ignored.
        /// </summary>
        void OnTerritorySocial(byte sub, BinaryReader r)
        {
            if (sub == 130) { ReadTerritoryState(r); return; }   // estado dos territorios
            if (sub != 135) return;                              // evento de territorio
            // An event is read as a kind byte, a territory Int32 and a message string, always in
            // that order, before the kind is dispatched.
            int kind = r.ReadByte(), terr = r.ReadInt32();
            string msg = r.ReadString();
            Color marcador = new Color(1f, RiftClose, NarrIn); // amarelo queimado
            // Kind 2 clears the pending plant, hire and purchase flags so this client's UI stops
            // waiting; impBuyPending uses -1 for none.
            if (kind == 2) // aviso da guilda: encerra as pendencias de plantio/contratacao
            {
                terrPlantPending = false;
                terrHirePrice = 0; impBuyPending = -1;
                GuildMsg(msg);
                Sfx.Play(Snd.Beep, 0.5f, RollTime, 0f);
                return;
            }
            // Kinds 3 to 6 go to their own handlers and add nothing to chat here.
            if (kind == 3 || kind == 4) { OnTerrNpcEvent(kind, terr, msg); return; } // contratacao/rival
            if (kind == 5 || kind == 6) { OnEmpireBpEvent(kind, terr, msg); return; } // imperio/PvP
            if (kind == 1) // estandarte plantado
            {
                // terrPlantPending marks that this client asked to plant, so only that client pays
                // when the broadcast arrives.
                if (terrPlantPending) // a confirmacao deste cliente: desconta o ouro
                {
                    terrPlantPending = false;
                    if (!WorldNet.IsGM)  // GM nao paga
                    { Save.gold = Mathf.Max(0, Save.gold - 5000); WorldSave.Save(); }
                    Fx.Shake(0.25f, 0.3f);
                    Sfx.Play(Snd.Gong, 0.8f, 0.9f);
                }
                Toast("ESTANDARTE", msg, marcador);
                AddChat("Território", msg, marcador);
                return;
            }
            // Other kinds always go to chat, but raise a toast only when they concern the
            // territory the player is in, or when the message text contains the player's guild
            // name.
            AddChat("Território", msg, marcador);
            string mg = MyGuildName;
            if (terr == terrHere || (!string.IsNullOrEmpty(mg) && msg.Contains(mg)))
                Toast("TERRITÓRIO", msg, marcador);
        }

        /// <summary>
        /// Rewrites every territory from the state packet. It reads a version byte and an Int16
        /// count, then one block per territory in index order; the block's first byte chooses owned
        /// (2), contested (1) or free (anything else).
        /// </summary>
        void ReadTerritoryState(BinaryReader r)
        {
            int npcVer = r.ReadByte();
            // The rest of the packet is left unread, and nothing is changed in WorldTerritories.
            if (npcVer < 1) return;                          // formato desconhecido: ignora
            int count = r.ReadInt16();
            var scores = new List<TerritoryScore>();
            var contenders = new List<TerritoryContender>();
            for (int i = 0; i < count; i++)
            {
                int st = r.ReadByte();
                if (st == 2)
                {
                    var o = new TerritoryOwner();
                    // An owned block holds the guild look, the Int64 since value and, from version
                    // 2, a byte count of guard NPCs (type byte, Int64 until) and an Int16 crate
                    // count.
                    ReadGuildLook(r, out o.guildName, out o.guildTag, out o.colA, out o.colB, out o.emblem, out o.emblemVer);
                    // The guild name doubles as its key.
                    o.guildKey = o.guildName;
                    o.since = r.ReadInt64();
                    WorldTerritories.SetOwner(i, o);
                    // An owned territory has no contest scores.
                    WorldTerritories.SetScores(i, null);
                    // guarda do territorio e caixas (formato 2 em diante)
                    var tn = WorldTerritories.Get(i);
                    // The NPC list is cleared even under version 1, so an owned territory from an
                    // older packet ends up with no guards.
                    if (tn != null) tn.npcs.Clear();
                    if (npcVer >= 2)
                    {
                        int n = r.ReadByte();
                        for (int k = 0; k < n; k++)
                        {
                            var nd = new TerritoryNpc { type = r.ReadByte(), until = r.ReadInt64() };
                            if (tn != null) tn.npcs.Add(nd);
                        }
                        int cr = r.ReadInt16();
                        if (tn != null) tn.crates = cr;
                    }
                }
                else if (st == 1)
                {
                    // A contested block holds the Int64 contest end, a byte count of guilds and,
                    // for each guild, its look, points, kills, banner flag, hp and hpMax, banner
                    // position and downLeft.
                    long contestUntil = r.ReadInt64();
                    int n = r.ReadByte();
                    scores.Clear(); contenders.Clear();
                    for (int k = 0; k < n; k++)
                    {
                        var sc = new TerritoryScore();
                        ReadGuildLook(r, out sc.guildName, out sc.guildTag, out sc.colA, out sc.colB, out sc.emblem, out sc.emblemVer);
                        sc.points = r.ReadInt32(); sc.kills = r.ReadInt16();
                        sc.bannerUp = r.ReadBoolean();
                        // hpMax is clamped to at least 1, so a later hp/hpMax ratio cannot divide
                        // by zero.
                        sc.hp = r.ReadInt32(); sc.hpMax = Mathf.Max(1, r.ReadInt32());
                        sc.bannerPos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        sc.downLeft = r.ReadInt32();
                        // recvAt stamps the arrival in unscaled time, so a countdown such as
                        // downLeft can be aged from it while the game is paused or slowed.
                        sc.recvAt = Time.unscaledTime;
                        scores.Add(sc);
                        contenders.Add(new TerritoryContender { guildKey = sc.guildName, guildName = sc.guildName, col = sc.colA });
                    }
                    // A territory that was owned loses its owner as soon as it turns contested;
                    // the Count check covers indices beyond the local list.
                    if (i < WorldTerritories.Count && WorldTerritories.Get(i).owner != null) WorldTerritories.SetOwner(i, null);
                    WorldTerritories.SetContest(i, contenders, contestUntil);
                    WorldTerritories.SetScores(i, scores);
                }
                else
                {
                    WorldTerritories.SetOwner(i, null);
                    WorldTerritories.SetScores(i, null);
                }
                // Territories that are not owned always have their guards and crates reset.
                if (st != 2 && i < WorldTerritories.Count) { WorldTerritories.Get(i).npcs.Clear(); WorldTerritories.Get(i).crates = 0; }
            }
            // terrVisT at zero forces RefreshTerritoryVisuals on the next update.
            terrVisT = 0f;
            terrNpcDirty = true;                  // monta os NPCs no proximo frame
        }

        /// <summary>
        /// Reads the shared guild look block: name, tag, two Int32 colours, an emblem byte and an
        /// Int32 emblem version. The field order must match the sender.
        /// </summary>
        static void ReadGuildLook(BinaryReader r, out string name, out string tag, out int colA, out int colB, out int emblem, out int emblemVer)
        {
            name = r.ReadString(); tag = r.ReadString();
            colA = r.ReadInt32(); colB = r.ReadInt32();
            emblem = r.ReadByte(); emblemVer = r.ReadInt32();
        }

        /// <summary>Conquista de territorio: pede o estado ao servidor, prende os alvos
        /// dos estandartes inimigos no lugar, junta o dano que eles levam e o envia ao
        /// servidor a cada 0,25 s, e remonta estandartes, altares e pilares a cada 0,5 s.</summary>
        void UpdateTerritoryConquest(float dt)
        {
            // ---- o Imperio roda MESMO em solo ----
            bool onl = (WorldNet.Online && WorldNet.I != null);
            // UpdateImperial runs before the online check, so it is called offline as well.
            UpdateImperial(dt);
            // ---- sem rede: descarta o estado recebido ----
            if (!onl)
            {
                // Going offline discards the received state once and resets terrStateAsked, so a
                // reconnect requests the state again.
                if (terrStateAsked) { terrStateAsked = false; WorldTerritories.ClearAll(); ClearTerritoryVisuals(); }
                // terrPlantId -1 cancels any planting spot that was chosen while online.
                terrPlantId = -1; terrVisT -= dt;
                if (terrVisT <= 0f) { terrVisT = 0.5f; RefreshTerritoryVisuals(); }
                UpdateTerritoryNpcs(dt);
                return;
            }
            if (!terrStateAsked)
            {
                terrStateAsked = true;
                // The state request (sub 133) is sent once per online session; the answer comes
                // back as sub 130.
                WorldNet.I.SendSocial(133, null);   // pede o estado dos territorios
            }
            UpdateTerritoryPlant(dt);
            // ---- alvos dos estandartes: acumula o dano, restaura o HP e a posicao ----
            foreach (var b in terrBanners.Values)
            {
                var t = b.target;
                if (t == null) continue;
                // The target never dies: the HP it lost is added to pendingDmg and restored at
                // once. With maxHp 1e7 and hp 9,999,880, 120 is queued.
                if (t.hp < t.maxHp) { b.pendingDmg += t.maxHp - t.hp; t.hp = t.maxHp; }
                // The target snaps back to the banner when it drifts more than 0.2 units (0.04
                // squared), undoing knockback.
                if ((t.transform.position - b.pos).sqrMagnitude > 0.04f) t.transform.position = b.pos;
            }
            // junta os cortes e manda no maximo a cada 0,25 s
            terrHitSendT -= dt;
            if (terrHitSendT <= 0f)
            {
                // Damage is sent at most every 0.25 s, with one message per banner that has at
                // least 1 damage queued; smaller amounts wait for the next batch.
                terrHitSendT = 0.25f;
                foreach (var b in terrBanners.Values)
                    if (b.pendingDmg >= 1f)
                    {
                        // The amount is copied into a local before pendingDmg is zeroed, so the
                        // writer closure sends this batch and not zero.
                        float dmg = b.pendingDmg; b.pendingDmg = 0f;
                        int terr = b.terr; string guild = b.guild;
                        WorldNet.I.SendSocial(132, w =>   // dano no estandarte
                        { w.Write(terr); w.Write(guild); w.Write(dmg); });
                    }
            }
            // ---- estandartes, altares e pilares: remonta a cada 0,5 s ----
            terrVisT -= dt;
            // Banners, altars and pillars are rebuilt on a 0.5 s timer whether online or offline.
            if (terrVisT <= 0f) { terrVisT = 0.5f; RefreshTerritoryVisuals(); }
            UpdateTerritoryNpcs(dt);
        }

        /// <summary>
        /// Tears down every territory visual and empties its dictionary, so the next refresh
        /// rebuilds from scratch.
        /// </summary>
        void ClearTerritoryVisuals()
        {
            ClearTerrNpcSites();
            foreach (var b in terrBanners.Values) DestroyBannerVis(b);
            terrBanners.Clear();
            foreach (var cv in terrCores.Values) KillCoreVis(cv);
            terrCores.Clear();
            foreach (var fb in terrFarBeams.Values) { if (fb.go != null) Destroy(fb.go); }
            terrFarBeams.Clear();
            // This clear also covers banner fighters that were never passed to DestroyBannerVis.
            terrBannerFighters.Clear();
        }

        /// <summary>
        /// Destroys a banner's object and its target Fighter, also taking the Fighter out of
        /// fighters and terrBannerFighters so no stale reference to it is left in combat.
        /// </summary>
        void DestroyBannerVis(TerrBannerVis b)
        {
            if (b.go != null) Destroy(b.go);
            if (b.target != null) { terrBannerFighters.Remove(b.target); fighters.Remove(b.target); Destroy(b.target.gameObject); }
            b.go = null; b.target = null;
        }

        /// <summary>
        /// Rebuilds banners, altars and far pillars around the player. Each one is rebuilt only
        /// when its signature changes, and whatever no longer applies is destroyed.
        /// </summary>
        void RefreshTerritoryVisuals()
        {
            // overW is true only in the open world of realm 0, outside a dungeon or the sky, and
            // after loading ends.
            bool overW = gen != null && gen.realm == 0 && !inDungeon && !inSky && player != null && root != null && !loading;
            Vector3 pp = player != null ? player.transform.position : Vector3.zero;
            string mg = MyGuildName;
            terrDrop.Clear();
            // terrDrop starts with every existing banner key, and each banner still valid is taken
            // out. When overW is false none are taken out, so all banners are dropped.
            foreach (var k in terrBanners.Keys) terrDrop.Add(k);

            // ---------- estandartes (so no mundo aberto) ----------
            if (overW)
                for (int i = 0; i < WorldTerritories.Count; i++)
                {
                    var t = WorldTerritories.Get(i);
                    if (t.state != TerritoryState.EmContestacao) continue;
                    // A banner counts as an enemy only when the player's guild is itself among the
                    // contenders, so bystanders never get an attackable target.
                    bool hasMine = !string.IsNullOrEmpty(mg) && t.scores.Exists(s => s.guildName == mg);
                    foreach (var sc in t.scores)
                    {
                        if (!sc.bannerUp) continue;
                        // Banners more than 260 units away on the flat plane are skipped and,
                        // still being in terrDrop, are destroyed.
                        if ((Combat.Flat(sc.bannerPos - pp)).sqrMagnitude > 260f * 260f) continue; // cliente longe nao monta
                        // One banner exists per territory and guild, keyed for example as
                        // "3|Guild".
                        string key = i + "|" + sc.guildName;
                        terrDrop.Remove(key);
                        bool enemy = hasMine && sc.guildName != mg;
                        // estandarte inimigo ganha um alvo atacavel; so remonta quando a assinatura muda
                        var b = RemoteBadge(sc.guildName, sc.emblem, sc.colA, sc.colB, sc.emblemVer);
                        // The signature mixes the badge signature, the enemy flag and the position
                        // rounded to thirds. For example, x 10.2 rounds 30.6 to 31, so moves under
                        // about 0.17 keep the same banner.
                        int tsig = b.sig ^ (enemy ? 7919 : 0) ^ Mathf.RoundToInt(sc.bannerPos.x * 3f)
                                 ^ (Mathf.RoundToInt(sc.bannerPos.z * 3f) << 8);
                        TerrBannerVis v;
                        // A banner is rebuilt when it is new, when its signature changed or when
                        // its object was destroyed elsewhere.
                        if (!terrBanners.TryGetValue(key, out v) || v.sig != tsig || v.go == null)
                        {
                            if (v != null) DestroyBannerVis(v);
                            v = new TerrBannerVis { terr = i, guild = sc.guildName, pos = sc.bannerPos, sig = tsig };
                            v.go = BuildWarBanner(sc.bannerPos, b.tex, sc.ColorA, sc.ColorB);
                            if (enemy) v.target = SpawnBannerTarget(sc.bannerPos, sc.guildName);
                            terrBanners[key] = v;
                        }
                    }
                }
            // Banners still in terrDrop are removed last, after the loop has stopped reading
            // terrBanners.
            foreach (var k in terrDrop) { DestroyBannerVis(terrBanners[k]); terrBanners.Remove(k); }

            // ---------- nucleo do imperio (altar visitavel) ----------
            for (int i = 0; i < WorldTerritories.Count; i++)
            {
                var t = WorldTerritories.Get(i);
                // Without the open world or ready core positions, the distance is MaxValue, so
                // there is no altar and no pillar.
                float dSq = overW && WorldTerritories.CoresReady ? (Combat.Flat(t.corePos - pp)).sqrMagnitude : float.MaxValue;
                // Inside 700 units the altar is shown; from 700 to 3200 the pillar is shown, and
                // only for a territory that is not free.
                bool near = dSq < 700f * 700f;
                // PILAR DO LONGE: com o nucleo entre 700 m e 3200 m e o territorio nao livre.
                // Perto, o ALTAR substitui o pilar; mais longe, nada.
                bool farOn = !near && dSq < 3200f * 3200f && t.state != TerritoryState.Livre;
                TerrCoreVis cv;
                terrCores.TryGetValue(i, out cv);
                if (!near)
                {
                    if (cv != null) { KillCoreVis(cv); terrCores.Remove(i); }
                }
                else
                {
                    UnityEngine.Texture2D btx = null;
                    // The altar signature starts from AltarSig; when the territory is owned, the
                    // owner's badge signature is mixed in so an emblem change rebuilds it.
                    int n = AltarSig(t);
                    if (t.state == TerritoryState.Dominado && t.owner != null)
                    {
                        var tk = RemoteBadge(t.owner.guildName, t.owner.emblem, t.owner.colA, t.owner.colB, t.owner.emblemVer);
                        btx = tk.tex; n ^= tk.sig;
                    }
                    // A rebuild destroys the old altar and its meshes and interactable first, so
                    // no duplicate prompt is left behind.
                    if (cv == null || cv.sig != n || cv.go == null)
                    {
                        if (cv != null) KillCoreVis(cv);
                        cv = new TerrCoreVis { sig = n };
                        // The altar's meshes list is handed to the builder, so KillCoreVis can
                        // destroy those meshes later.
                        cv.go = BuildEmpireAltar(i, t, btx, cv.meshes);
                    {int tid=i;cv.it=new Interactable { pos = t.corePos + Vector3.up * 1.4f, radius = 9.5f,
                            prompt = "Núcleo do Império de " + t.name, use = () => UseEmpireAltar(tid) };}
                        // tid is a per-iteration copy, since a for-loop counter captured by the
                        // lambda would be shared and read as the final value.
                        interactables.Add(cv.it);
                        terrCores[i] = cv;
                    }
                }
                TerrFarBeam fb;
                terrFarBeams.TryGetValue(i, out fb);
                // The pillar signature is 0 when it is off; a changed signature tears it down and
                // builds it again in the same pass.
                int fsig = farOn ? AltarSig(t) : 0;
                if (!farOn || (fb != null && fb.sig != fsig)) // tom mudou (caiu, cercou, virou): remonta
                {
                    if (fb != null) { if (fb.go != null) Destroy(fb.go); terrFarBeams.Remove(i); }
                    fb = null;
                }
                if (farOn && fb == null)
                    terrFarBeams[i] = new TerrFarBeam { sig = fsig, go = BuildFarBeam(t) };
            }
        }

        /// <summary>
        /// Destroys the altar object and its own meshes, removes its interactable and nulls the
        /// references, so a second call does nothing harmful.
        /// </summary>
        void KillCoreVis(TerrCoreVis cv)
        {
            if (cv == null) return;
            if (cv.go != null) Destroy(cv.go);
            // meshes proprias do altar
            foreach (var m in cv.meshes) if (m != null) Destroy(m);
            cv.meshes.Clear();
            if (cv.it != null) interactables.Remove(cv.it);
            cv.it = null; cv.go = null;
        }
        /// <summary>Estandarte de guerra: a bandeira heráldica da guilda, maior, com um
        /// anel girando no pé. Dá pra ver de longe.</summary>
        GameObject BuildWarBanner(Vector3 pos, Texture2D tex, Color colA, Color colB)
        {
            // The banner is parented to root and scaled 1.8, and the ring inherits that scale.
            var flag = BuildGuildBanner(root, pos, tex, colA, colB);
            flag.name = "EstandarteDeTerritorio";
            flag.transform.localScale = Vector3.one * 1.8f;
            var ring = VoxelFactory.Pivot(flag.transform, Vector3.zero, "Anel");
            // The twelve cubes sit 30° apart (k·π/6) on a 1.3 radius circle.
            for (int k = 0; k < 12; k++)
            {
                float a = k * Mathf.PI / 6f;
                VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a) * 1.3f, 0.05f, Mathf.Sin(a) * 1.3f),
                    new Vector3(0.3f, 0.06f, 0.3f), Color.Lerp(colA, Color.white, 0.35f), true, false, false);
            }
            // TerrSpin gets the ring pivot so it turns, not the whole flag.
            flag.AddComponent<TerrSpin>().Setup(ring, 25f, 0f);
            return flag;
        }
        /// <summary>O estandarte inimigo vira alvo do mundo: um Fighter invisível no pé do
        /// estandarte, com 1e7 de HP. O dano que ele leva é juntado e enviado ao servidor
        /// em UpdateTerritoryConquest, que também o mantém no lugar.</summary>
        Fighter SpawnBannerTarget(Vector3 pos, string guild)
        {
            // Parenting to root ties the target's lifetime to the world root as well as to
            // DestroyBannerVis.
            var go = new GameObject("AlvoEstandarte");
            go.transform.SetParent(root, true);
            go.transform.position = pos + Vector3.up * 0.1f;
            var f = go.AddComponent<Fighter>();
            f.InitMonster(MonsterDefs.Get(MonsterDefs.DummyId), 1, new DummyBrain());
            // The HP of 1e7 is restored every frame by UpdateTerritoryConquest, so it acts only as
            // a buffer for counting damage.
            f.maxHp = 10000000f; f.hp = f.maxHp;
            f.knockResist = 1f; f.superArmor = true; f.stunImmune = true;  // nao cai nem atordoa
            f.displayName = "Estandarte de " + guild;
            if (f.model != null && f.model.renderers != null)
                foreach (var r in f.model.renderers) if (r != null) r.enabled = false; // quem aparece e so o estandarte
            // Adding it to fighters makes it hittable, and terrBannerFighters lets
            // IsTerrBannerFighter pick it out.
            fighters.Add(f);
            terrBannerFighters.Add(f); // proibido pra QUALQUER skill/efeito
            return f;
        }
    }
}
