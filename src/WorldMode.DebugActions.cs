/*
 * Builds the GM and editor debug panel as a searchable catalog of actions, grouped into tabs and
 * sections. Each action is appended to debugActs through DA, which also stores a search key that
 * mixes the raw and translated text. OpenDebugDialog opens the panel only when DebugAllowed holds,
 * restores the saved tab, and rebuilds the whole catalog each time. Most teleport actions go
 * through DebugJump, which first leaves trains, dives, boats and dungeons and switches sky layer
 * before it moves the player and camera. Distances and some labels are computed once per rebuild,
 * from the player's position at that moment, while jump targets are mostly evaluated when the
 * action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// True in the Unity editor or when WorldNet.IsGM is set. In the shown code only
        /// OpenDebugDialog checks it, so the other methods here can still be called without the
        /// check.
        /// </summary>
        static bool DebugAllowed => Application.isEditor || WorldNet.IsGM;

        /// <summary>
        /// Brings the UI back to a bare state before a debug action. Stations, wardrobe and trade
        /// are closed through their own methods, and every other panel flag is simply cleared.
        /// </summary>
        void CloseOverlaysForDebug()
        {
            // The try block makes sure that an exception from one of the close calls is only
            // logged. Without it, the plain flag resets below would be skipped.
            try
            {
                // Estações de mesa, guarda-roupa e troca têm fechamento próprio; fecha-os antes de
                // esconder os demais painéis.
                if (showSmith || showRunecraft || craftStation > -1) CloseStation();
                if (showWardrobe) CloseWardrobe();
                if (showTrade) CloseTrade(true);
            }
            catch (Exception ex) { Debug.LogWarning("Painel do GM: " + ex.Message); }
            // These flags are assigned directly, so no per-panel close logic runs for them, unlike
            // the three panels closed above.
            showChar = showInv = showForge = showRuneTable = showCompanions = showSocial = showStorage = false;
            showShipyard = showGalCustom = showEmoteShop = showGuide = showCart = showShopView = showPass = false;
            showQuests = showWeaponShop = showCorrupt = showArenaPvp = showLegendPick = bmInvOpen = false;
            // homeUi goes back to 0 and socketTarget to -1, the same "below zero" convention that
            // craftStation is tested against above.
            homeUi = 0;
            socketTarget = -1;
            dialog = null;
            inspect = null;
            showTree = showMap = showControls = showKaraRank = emoteWheel = false;
            // Setting IMGUI keyboardControl to 0 removes keyboard focus, so a text field that was
            // focused stops taking keystrokes.
            GUIUtility.keyboardControl = 0;
        }

        /// <summary>
        /// Opening always rebuilds the catalog, so every position, distance and label below
        /// reflects the world and player at the moment the panel opens.
        /// </summary>
        void OpenDebugDialog()
        {
            if (!DebugAllowed) return;
            dialog = null;
            // A negative debugTab means no tab has been restored yet. The saved "av_dbgTab" value
            // is clamped into the valid range. For example, a saved 9 with eight tabs becomes 7,
            // and a failed read falls back to 0.
            if (debugTab < 0)
            {
                try { debugTab = Mathf.Clamp(PlayerPrefs.GetInt("av_dbgTab", 0), 0, DbgTabs.Length - 1); }
                catch { debugTab = 0; }
            }
            showDebug = true;
            // Hides the inventory, talent tree, map, character and quest panels so they do not
            // draw under the debug panel.
            showInv = showTree = showMap = showChar = showQuests = false;
            BuildDebugActions();
        }

        /// <summary>
        /// Closing only hides the panel and drops keyboard focus. debugActs is kept until the next
        /// OpenDebugDialog rebuilds it.
        /// </summary>
        void CloseDebugPanel()
        {
            showDebug = false;
            GUIUtility.keyboardControl = 0;
        }

        // Registra um acesso do catálogo do depurador.
        void DA(int tab, string sec, string label, string desc, string icon, Action run, bool keep = false, Func<bool> on = null)
        {
            // Each call appends one new entry, so calling DA twice with the same label produces
            // two separate entries.
            var a = new DbgAct();
            // run is the action itself. keep and on are stored as given: keep is passed as true by
            // the guild, season pass, time, weather and bot entries, and on is an optional live
            // predicate that the time, weather and bot entries supply.
            a.tab = tab; a.sec = sec; a.label = label; a.desc = desc; a.icon = icon; a.run = run; a.keep = keep; a.on = on;
            // A busca aceita tanto os termos originais quanto os traduzidos.
            a.key = DbgNorm(label + " " + desc + " " + sec + " " + DbgTabs[tab])
                + " " + DbgNorm(Loc.T(label) + " " + Loc.T(desc ?? "") + " " + Loc.T(sec));
            debugActs.Add(a);
        }

        /// <summary>
        /// Sends every part of the search key through Gui.SearchNorm, so all of it is normalized
        /// the same way.
        /// </summary>
        static string DbgNorm(string s) => Gui.SearchNorm(s);

        // Caminho único usado pelos comandos de teste: fecha qualquer estado de cena especial e deixa o
        // jogador exatamente no ponto pedido.
        void DebugJump(Func<Vector3> pf, bool sky)
        {
            if (onTrain) TrainStand();
            if (diving) ExitDive(false);
            if (onBoat) TryDisembark();
            if (inDungeon) LeaveDungeon(false);
            // GoSky runs only when the requested layer differs from the current one, so jumping
            // within the same layer keeps the current scene state.
            if (inSky != sky) GoSky(sky);
            var pos = pf();
            player.Teleport(pos);
            // The null-conditional stops the whole call, including the CameraRig.I.followDist
            // argument, when there is no rig, so that argument cannot throw. The camera snaps one
            // unit above the target and keeps its current follow distance.
            CameraRig.I?.SnapTo(pos + Vector3.up, CameraRig.I.followDist);
            // Only ground jumps update lastLandPos, so a sky jump leaves the last land position
            // untouched.
            if (!sky) lastLandPos = pos;
        }

        /// <summary>
        /// Treats shrineZones and shrines as parallel arrays and picks the first shrine in zone z.
        /// The spot is 0.6 up and 6 toward -z, passed through SafeSpot. If no shrine matches, it
        /// returns the player's current position, so the jump then stays in place.
        /// </summary>
        Vector3 DebugZoneSpot(Zone z)
        {
            for (int i = 0; i < gen.shrineZones.Length; i++)
                if (gen.shrineZones[i] == z) return SafeSpot(gen.shrines[i] + new Vector3(0, 0.6f, -6f));
            return player.transform.position;
        }

        // Monta a lista de ações do depurador, separada em abas e seções.
        void BuildDebugActions()
        {
            // The list is cleared first. If gen or player is missing, the method returns and the
            // panel shows no actions.
            debugActs.Clear();
            if (gen == null || player == null) return;
            // pp and its horizontal x/z projection _pph2 are taken once. Every distance label
            // below (Km) is measured from this snapshot and stays stale until the next rebuild.
            Vector3 pp = player.transform.position; Vector2 _pph2 = new Vector2(pp.x, pp.z);
            // ov is true only in realm 0. Many entries below are registered only in that realm.
            bool ov = gen.realm == 0;
            DA(0, "Recargas",  "Zerar recargas",           "habilidades, buffs, ultimate cheia e a Suprema (atalho: Shift+F8)", "star",
                DebugResetCooldowns);
            DA(0, "Nível",     "+1 nível",                "com pontos de habilidade", "plus", () => {
                // Grants exactly the XP still missing for the next level. For example, with xp 120
                // and XpNext 300, it grants 180.
                player.GainXp(player.XpNext - player.xp);
            });
            DA(0, "Nível",     "+5 níveis",               "com pontos de habilidade", "plus", () => {
                // The missing amount is recomputed on each pass because XpNext and xp change after
                // every level up.
                for (int k = 0; k < 5; k++) player.GainXp(player.XpNext - player.xp);
            });
            DA(0, "Nível",     "+10 níveis",              "com pontos de habilidade", "plus", () => {
                for (int k = 0; k < 10; k++) player.GainXp(player.XpNext - player.xp);
            });
            DA(0, "Nível",     "Nível máximo + Primordial","Conjunto Primordial completo", "crown", () => {
                while (player.level < WorldSave.MaxLevel) player.GainXp(player.XpNext - player.xp);
                player.EquipBossSet(4);
            });
            // Uma ação por conjunto de chefe.
            for (int set = 0; set < 5; set++)
            {
                // k copies the loop variable, so each closure keeps its own set index. A C#
                // for-loop variable is shared across iterations, so capturing set directly would
                // make every action see 5.
                int k = set;
                DA(0, "Conjuntos de chefe", "Conjunto: " + BossSets.Names[k], BossSets.ClassLabel(k)+"  •  as 4 peças (lendárias)", "crown", () => {
                    player.EquipBossSet(k);
                });
            }
            DA(0, "Armas e passivas",  "Armas equipadas +5",      "níveis de arma e pontos (K)", "blade", () => {
                // Walks the five weapon-level slots and skips negative entries. Each equipped
                // weapon gets 99 times its RunWeapon.GetNeed amount.
                for (int k = 0; k < 5; k++) { int i = player.weaponLvl[k]; if (i >= 0) player.GainWeaponXp(i, RunWeapon.GetNeed(i) * 99); }
            });
            DA(0, "Ascensão",          "Ascender todas as classes", "todas no nível 30 e ascendidas", "crown", () => {
                ArenaPvp.DebugAscendAll(player, boss);
            });
            DA(0, "Ascensão",          "Ascensão ativa no nível 60", "todos os pontos da classe principal", "star", () => {
                player.DebugAscensionLevel60();
            });
            DA(0, "Ascensão",          "Todas as ascensões no nível 60", "todas as classes ascendidas com 30 pontos", "crown", () => {
                for (int k = 0; k < classes.Length; k++) player.DebugAscensionLevel60(k);
            });
            DA(0, "Armas e passivas",  "Liberar todas as armas",  "uma de cada classe no inventário", "swords", () => {
                for (int k = 0; k < classes.Length; k++)
                    WorldData.AddItem(WorldMode.ItemForClass((CharacterType)k));
            });
            DA(0, "Armas e passivas",  "Resetar passivas",        "todos os pontos voltam", "unstuck", () => {
                // Adds up the five class levels, zeroes them, and refunds the total as points. For
                // example, class levels 3, 0, 7, 0, 0 give 10 points back.
                int r = 0; for (int k = 0; k < 5; k++) { r += player.classLevel[k]; player.classLevel[k] = 0; }
                WorldData.AddPoints(r);
            });
            // StampGuildXp receives a target level worked out from guildLevel when the catalog is
            // built. Running the action again without a rebuild stamps the same target.
            DA(0, "Guilda",            "Guilda +1 nível",         "sobe a sua guilda (online: no servidor)", "guild", () => StampGuildXp(player.guildLevel + 1), true);
            DA(0, "Guilda",            "Guilda +5 níveis",        "sobe a sua guilda (online: no servidor)", "guild", () => StampGuildXp(player.guildLevel + 5), true);
            // Sets the guild to level 50 directly. The description is built from that same number.
            DA(0, "Guilda",            "Guilda nível máximo",     "nível " + 50, "crown", () => StampGuildXp(50), true);
            DA(0, "Itens e Ygras",     "Materiais, Ygras e itens","+40 de cada material, +5.000 Ygras", "bag", () => {
                foreach (var m in Materials.All) WorldData.AddMaterial(m.id, 40);
                WorldData.AddKrw(5000);
                WorldData.AddItem(WorldGen.ItemDef.Get(8)); WorldData.AddItem(WorldGen.ItemDef.Get(9));
                if (DemonSet.Owns(player.team)) WorldData.AddDemonSet(player.team);
                // The celestial, sacred, ring and shield extras are granted only when the action
                // runs in realm 0.
                if (gen.realm == 0)
                {
                    // um item raro de cada (celestial + as 5 castas), pra conferir as peças e o visual
                    WorldData.AddCelestial(WorldData.FreeCelestial(false, true));
                    // FreeClassCelestial can return null for a class, and those classes are
                    // skipped. The same pair of calls is repeated further down with the second
                    // argument set to true.
                    for (int k = 0; k < 5; k++) { var cc = WorldData.FreeClassCelestial((CharacterType)k, false); if (cc != null) WorldData.AddClassCelestial(cc); }
                    WorldData.AddSacred(WorldData.FreeSacred(false, true));
                    WorldData.AddSacred(WorldData.OwnedDemonRings(true, false).Find(ri => !WorldData.HasSacred(ri.id)));
                    // Picks the first tier-1 ring not yet owned and marks it with SetGoldenRingDo.
                    // The search is repeated after the second batch, and since the first ring is
                    // owned by then, it finds a different one.
                    HomeRing goldenRing = HomeRingDefs.All.Find(ri => ri.tier == 1 && !WorldData.HasSacred(ri.id));
                    if (goldenRing != null) { WorldData.AddSacred(goldenRing); WorldData.SetGoldenRingDo(goldenRing.id, true); }
                    WorldData.AddCelestial(WorldData.FreeCelestial(true, true));
                    for (int k = 0; k < 5; k++) { var cc = WorldData.FreeClassCelestial((CharacterType)k, true); if (cc != null) WorldData.AddClassCelestial(cc); }
                    WorldData.AddSacred(WorldData.FreeSacred(true, true));
                    WorldData.AddSacred(WorldData.OwnedDemonRings(false, true).Find(ri => !WorldData.HasSacred(ri.id)));
                    goldenRing = HomeRingDefs.All.Find(ri => ri.tier == 1 && !WorldData.HasSacred(ri.id));
                    if (goldenRing != null) { WorldData.AddSacred(goldenRing); WorldData.SetGoldenRingDo(goldenRing.id, true); }
                    // Grants shield 1 if shield 0 is already owned, and shield 0 otherwise.
                    WorldData.AddShield(WorldData.HasShield(0) ? 1 : 0);
                }
            });
            DA(0, "Itens e Ygras",     "Item de cada grau no chão", "testar os feixes de luz", "gem", () => DebugDropEachGrade());
            DA(0, "Itens e Ygras",     "Liberar todos os visuais",  "roupas, cabelos e acessórios", "shirt", () => {
                foreach (var o in DevMode.AllStyleOptions()) WorldData.AddStyle(o);
            });
            DA(0, "Itens e Ygras",     "Moradia de teste",        "+60.000 Ygras e 1 projeto de cada casa", "coin", TestHouses);
            // The helper adds its own shard entries into tab 0, between the item and season pass
            // sections.
            BuildCorruptShardDebug(0);
            DA(0, "Passe de Temporada", "Passe +1 nível", null, "star", () => StampSeasonXp(1), true);
            DA(0, "Passe de Temporada", "Passe +5 níveis", null, "star", () => StampSeasonXp(5), true);
            DA(0, "Vida social",        "Casamento de teste","casa com o par de teste", "heart", SocialMarryTest);
            // Himmelstor e os pontos dele.
            DA(1, "Himmelstor (céus)", "Himmelstor",              "praça da fonte", "wings", () => GoSky(true));
            // The DebugZoneSpot lookup runs inside pf, after GoSky(true), so it reads the shrine
            // arrays of whatever gen holds once the sky layer is active.
            DA(1, "Himmelstor (céus)", "Boutique da Aurora",      null, "shirt", () => DebugJump(() => DebugZoneSpot(Zone.Crystal), true));
            DA(1, "Himmelstor (céus)", "Forja da Hana",           null, "forge", () => DebugJump(() => DebugZoneSpot(Zone.Forest), true));
            DA(1, "Himmelstor (céus)", "Karaokê de Himmelstor",   null, "mic", () => DebugJump(() => DebugZoneSpot(Zone.City), true));
            DA(1, "Himmelstor (céus)", "Lira (runas)",            null, "rune", () => DebugJump(() => DebugZoneSpot(Zone.Snow), true));
            DA(1, "Himmelstor (céus)", "Taverna",                 null, "mug", () => DebugJump(() => DebugZoneSpot(Zone.Beach), true));
            // multiSaloon is a Vector2 that is read as world x/z. The spot is 18 units toward -x
            // from it, at height 0.6, passed through SafeSpot.
            DA(1, "Himmelstor (céus)", "Praça do Salão de Jogos", "entrada oeste", "firework", () => DebugJump(() => {
                var mf = gen.multiSaloon; return SafeSpot(new Vector3(mf.x - 18f, 0.6f, mf.y));
            }, true));
            // Biomas do reino atual: chega ao santuário da região em cada zona.
            for (int zi = 0; zi < 12; zi++)
            {
                Zone z = (Zone)zi;
                if (z == Zone.Ocean) continue;
                Vector3? spot = null;
                for (int i = 0; i < gen.shrineZones.Length && spot == null; i++)
                    if (gen.shrineZones[i] == z) spot = gen.shrines[i] + new Vector3(0, 0.6f, -6f);
                if (spot == null)
                {
                    // Squared distances are enough because only their order matters. The nearest
                    // non-boss spawn of the zone, measured from pp, becomes the target, moved 10
                    // toward -z.
                    float bd = float.MaxValue;
                    foreach (var sp in gen.spawns)
                    {
                        if (sp.zone != z || sp.boss) continue;
                        float d = (sp.pos - pp).sqrMagnitude;
                        if (d < bd) { bd = d; spot = sp.pos + new Vector3(0, 0, -10f); }
                    }
                }
                // A zone with neither a shrine nor a non-boss spawn gets no entry.
                if (spot == null) continue;
                { Vector3 sp0 = spot.Value; DA(1, "Biomas", Zones.Name(z), "santuário da região", "shrine", () => DebugJump(() => sp0, false)); }
                // Os Alpes e o Planalto congelado ganham atalhos próprios.
                if (z == Zone.Ice && ov)
                {
                    Vector3? alpes = null, planalto = null;
                    foreach (var s in gen.spawns)
                    {
                        if (s.zone != Zone.Ice || s.boss) continue;
                        bool onAlps = WorldGen.AlpsMask(s.pos.x, s.pos.z) > 0.5f;
                        if (onAlps && alpes == null) alpes = s.pos;
                        if (!onAlps && planalto == null) planalto = s.pos;
                    }
                    if (alpes != null)
                    {
                        Vector3 al = alpes.Value; // ponto de entrada do trecho alpino
                        DA(1, "Biomas", "Alpes", "neve e picos", "shrine", () => DebugJump(() => al, false));
                    }
                    if (planalto != null)
                    {
                        Vector3 pl = planalto.Value; // ponto de entrada do Planalto Congelado
                        DA(1, "Biomas", "Planalto congelado", null, "shrine", () => DebugJump(() => pl, false));
                    }
                }
            }
            // The loop above may add no Forest or Swamp entry when the zone has no shrine and no
            // spawn. These checks compare labels and then add fixed fallback entries.
            bool hasFo = false, hasSw = false;
            foreach (var a in debugActs) { if (a.label == Zones.Name(Zone.Forest)) hasFo = true; if (a.label == Zones.Name(Zone.Swamp)) hasSw = true; }
            if (!hasFo)
                DA(1, "Biomas", "Floresta Ancestral", null, "shrine", () => DebugJump(() => DebugZoneSpot(Zone.Forest), false));
            if (!hasSw)
                DA(1, "Biomas", "Pântano encantado", null, "shrine", () => DebugJump(() => DebugZoneSpot(Zone.Swamp), false));
            // Lugares marcantes do reino.
            {
                Vector3? ocean = null;
                foreach (var sp in gen.spawns)
                    if (sp.zone == Zone.Ocean && !sp.boss) { ocean = sp.pos; break; }
                if (ocean != null) { Vector3 oc = ocean.Value; DA(1, "Lugares", "Ilhinha tropical", "zona do mar com terra", "paw", () => DebugJump(() => oc, false)); }
                if (ov)
                {
                    // as ilhotas do mar: ao lado do núcleo de cada uma, com o nome de quem a domina
                    if (WorldTerritories.CoresReady) for (int k = 0; k < WorldTerritories.IslandCount; k++)
                    {
                        Vector3 core = WorldTerritories.CorePos(k * 3);
                        DA(1, "Ilhas de territórios", WorldTerritories.IslandName(k), WorldTerritories.Get(k * 3).name, "flag", () => DebugJump(() => core + new Vector3(3f, 0.6f, 3f), false));
                    }
                }
                if (ov)
                {
                    // A fixed world coordinate, registered only in realm 0.
                    DA(1, "Lugares", "Yggdrasil (centro)", "porta da Árvore Mãe", "shrine", () => DebugJump(() => new Vector3(2000f, 0.6f, 2000f), false));
                }
                if (gen.hasHeroSword)
                {
                    DA(1, "Lugares", "Espada do Primeiro Herói", null, "blade", () => DebugJump(() => gen.heroSwordPos + new Vector3(0, 0.6f, -5f), false));
                }
                if (gen.veins.Count > 0)
                {
                    // Both the vein and dock entries use the first list element. The check on the
                    // list counts happens when the catalog is built.
                    DA(1, "Lugares", "Veio de minério", "mineração", "gem", () => DebugJump(() => gen.veins[0].pick, false));
                }
                if (gen.docks.Count > 0)
                {
                    DA(1, "Lugares", "Mar fundo (mergulho)", "X para mergulhar", "anchor", () => DebugJump(() => gen.docks[0].pos + new Vector3(0, 0.5f, 1.5f), false));
                }
                if (ov)
                {
                    DA(1, "Lugares", "Lago fundo mais perto", "beira do lago, para mergulhar", "anchor", DebugNearestLake);
                }
                if (ov)
                {
                    // The search centre is read inside pf, after DebugJump has left any special
                    // state, and covers up to 2500 units. The peak comes back as x/z, its height
                    // is sampled, and the jump lands 11 toward -z.
                    DA(1, "Lugares", "Montanha mais alta perto", "até 2,5 km", "flag", () => DebugJump(() => {
                        Vector3 p = player.transform.position;
                        Vector2 hp = gen.HighestPeakNear(p.x, p.z, 2500f);
                        float y = gen.Height(hp.x, hp.y); return new Vector3(hp.x, y, hp.y - 11f);
                    }, false));
                }
                if (ov)
                {
                    foreach (var cc in WorldGen.Cities)
                    {
                        // The description is the distance from the build snapshot. IndexOf finds
                        // the name by position, so if two cities shared a position, both entries
                        // would show the first name.
                        var c0 = cc; Vector2 dd = c0 - _pph2;
                        DA(2, "Cidades",   WorldGen.CityNames[System.Array.IndexOf(WorldGen.Cities, c0)], Km(dd.magnitude), "flag", () => DebugJump(() => {
                            float ch = gen.Height(c0.x, c0.y);
                            return new Vector3(c0.x, ch + 0.6f, c0.y - 13f); // um pouco afastado do núcleo
                        }, false));
                    }
                    DA(2, "Cidade Élfica (Lumenrael)", "Árvore Ancestral e a fonte", null, "shrine", () => DebugJump(() => {
                        Vector2 c = WorldGen.City(1); float h = gen.Height(c.x, c.y);
                        return new Vector3(c.x, h + 0.6f, c.y);
                    }, false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Salão do Conselho (entrada)", null, "guild", () =>
                        DebugJump(() => ElvenCity.CouncilEntrance, false));
                    // Opens the guild panel if it is closed. If the selected member index falls
                    // outside guildMembers, it is reset to localMemberIndex. Only then does the
                    // player jump inside and switch to first-person look.
                    DA(2, "Cidade Élfica (Lumenrael)", "Dentro do Salão do Conselho", null, "guild", () => {
                        if (!showGuild) ToggleGuild();
                        if (showGuild && (selectedMember < 0 || selectedMember >= guildMembers.Count))
                            selectedMember = localMemberIndex;
                        DebugJump(() => ElvenCity.CouncilCamera, false);
                        CameraRig.I?.SetFpsLook(true);
                    });
                    DA(2, "Cidade Élfica (Lumenrael)", "Taverna da Folha de Lua", null, "mug", () =>
                        DebugJump(() => ElvenCity.Mugs[0] + new Vector3(0.6f, 0f, -2.4f), false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Casa de Lumenrael (frente)", null, "chest", () =>
                        DebugJump(() => ElvenCity.House(1) + new Vector3(0f, 0f, -12f), false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Arcada das cachoeiras", null, "eye", () =>
                        DebugJump(() => ElvenCity.CouncilCamera + new Vector3(0f, 1.2f, WorldGen.CityCouncilZ - 4f), false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Ponte de pedra em arco", null, "eye", () =>
                        DebugJump(() => Vector3.Lerp(ElvenCity.BridgeA, ElvenCity.BridgeB, 0.5f) + new Vector3(0f, -5f, 0f), false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Praça do portão (chegada)", null, "portal", () =>
                        DebugJump(() => ElvenCity.Spawn, false));
                    DA(2, "Cidade Élfica (Lumenrael)", "Santuário no morro", null, "shrine", () =>
                        DebugJump(() => ElvenCity.ShrinePos, false));
                    // The canyon floor is assembled from WorldGen city and waterfall constants and
                    // does not sample terrain height.
                    DA(2, "Cidade Élfica (Lumenrael)", "Fundo do desfiladeiro (rio)", null, "cave", () =>
                        DebugJump(() => new Vector3(WorldGen.CityX - WorldGen.WaterfallSpotOfsX, WorldGen.WaterfallSpotY,
                            WorldGen.CityZ + WorldGen.CityCouncilZ), false));
                    DA(2, "Alpes de Draziland", "Cidade dos Picos",           null, "flag", () =>
                        DebugJump(() => WorldGen.AlpsCityPos, false));
                    DA(2, "Alpes de Draziland", "Estrada panorâmica dos Alpes","o meio do trecho alpino", "train", () =>
                        DebugJump(() => TrainStation.SummitPos, false));
                    DA(2, "Alpes de Draziland", "Pico mais alto dos Alpes", "lá em cima", "flag", () =>
                        DebugJump(() => WorldGen.AlpsSummit, false));
                    // Adds the waterfall entries to the same tab, measured from the same position
                    // snapshot.
                    DebugFallActs(2, _pph2);
                }
                // These helpers add their entries to tab 3 before the monster, boss and dungeon
                // entries below.
                BuildCorruptDebug(3);
                BuildCorruptRankDebug(3);
                BuildArenaPvpDebug(3);
                // Invocar, na sua frente, no seu nível — pra brigar com os novos sem caçar nas zonas deles.
                foreach (string nm in new[] { "Goro", "Arvoredo", "Cacto Andante", "Olhudo", "Floco de Neve", "Mímico",
                                              "Goro Dourado", "Arvoredo Ancião", "Javali Chifre-de-Ferro", "Mímico Voraz" })
                {
                    MonsterDef md = null;
                    foreach (var d in MonsterDefs.All) if (d.name == nm) { md = d; break; }
                    if (md != null)
                    {
                        var dd0 = md; DA(3, "Invocar monstro (na sua frente, no seu nível)", dd0.name, dd0.elite ? "épico" : null, dd0.elite ? "star" : "skull", () => {
                            int lv = player != null ? player.level : 1;
                            // forward is taken from this WorldMode's own transform. The spawn
                            // point is 4.2 units along it from the player, shifted 3.5 on x,
                            // grounded, then lifted 0.08. vel is the unit direction from the
                            // player to that point.
                            Vector3 forward = transform.forward;
                            Vector3 ap = player.transform.position + forward * 4.2f + new Vector3(3.5f, 0f, 0f);
                            ap = gen.Grounded(ap, 0.42f) + Vector3.up * 0.08f;
                            Vector3 vel = (ap - player.transform.position).normalized;
                            SpawnAt(dd0, ap, lv, vel);
                        });
                    }
                }
                // Chefes de arena.
                foreach (var sp in gen.spawns)
                {
                    // Adds one entry per boss spawn, in spawn-list order. The approach point is 10
                    // on x and -6 on z from the boss.
                    if (!sp.boss) continue;
                    var s0 = sp; var md = MonsterDefs.Get(s0.def);
                    DA(3, "Chefes (na borda da arena)", md.name, "Nv " + s0.level, "skull", () => DebugJump(() => s0.pos + new Vector3(10f, 0, -6f), false));
                }
                if (ov)
                {
                    // FindOcean searches within 400 units of the position at click time, and the
                    // jump lands on the point it returns.
                    DA(3, "Chefes (na borda da arena)", "Kraken", "no mar, de galeão", "anchor", () =>
                        DebugJump(() => { Vector3 p = player.transform.position; float r; return gen.FindOcean(p.x, p.z, 400f, out r); }, false));
                    DA(3, "Chefes (na borda da arena)", "Capitão Morvaal", "no mar, de galeão", "anchor", () =>
                        DebugJump(() => Pirates.PostPos(0), false));
                }
                // If no elite spawn exists, the target stays at 14 on x and -10 on z from the
                // player. Otherwise the nearest elite, found by squared distance, is used, moved
                // 10 toward -z.
                DA(3, "Épicos e chefes de campo", "Épico mais perto", "monstro épico do reino", "star", () => DebugJump(() => {
                    Vector3 p = player.transform.position;
                    Vector3 eep = p + new Vector3(14f, 0, -10f);
                    float ebd = float.MaxValue;
                    foreach (var sp in gen.spawns)
                    {
                        if (!sp.elite) continue;
                        float d = (sp.pos - p).sqrMagnitude;
                        if (d < ebd) { ebd = d; eep = sp.pos + new Vector3(0, 0, -10f); }
                    }
                    return eep;
                }, false));
                if (ov)
                {
                    // os chefes de campo do mapa — do mais perto ao mais longe
                    var wbs = new List<(float d, string label, Vector3 p)>();
                    foreach (var wb in gen.worldBosses)
                    {
                        wbs.Add((Vector2.Distance(_pph2, new Vector2(wb.pos.x, wb.pos.z)),
                            wb.place + " · " + MonsterDefs.Get(wb.def).name + " Nv " + wb.level, wb.pos));
                    }
                    wbs.Sort((a, b) => a.d.CompareTo(b.d));
                    for (int i = 0; i < wbs.Count && i < 18; i++)
                    {
                        var wp = wbs[i]; Vector2 to = new Vector2(wp.p.x, wp.p.z) + new Vector2(0f, -40f);
                        DA(3, "Épicos e chefes de campo", wp.label, Km(wp.d), "crown", () => DebugJump(() => new Vector3(to.x, gen.Height(to.x, to.y) + 0.6f, to.y), false));
                    }
                }
                // A primeira entrada de masmorra do reino e as seguintes.
                if (gen.dungeonEntrances.Count > 0)
                {
                    // The first entrance gets a fixed entry. Indices 1 to 3 follow as "Masmorra 2"
                    // to "Masmorra 4", and their zone names come from dungeonZones at the same
                    // index.
                    Vector3 d0 = gen.dungeonEntrances[0];
                    DA(3, "Masmorras, cavernas e raid", "Entrada de masmorra", "a primeira do reino", "cave", () => DebugJump(() => d0, false));
                    for (int k = 1; k < gen.dungeonEntrances.Count && k < 4; k++)
                    {
                        var e = gen.dungeonEntrances[k];
                        DA(3, "Masmorras, cavernas e raid", "Masmorra " + (k + 1), Zones.Name(gen.dungeonZones[k]), "cave", () => DebugJump(() => e, false));
                    }
                }
                if (ov)
                {
                    // as masmorras mais próximas do personagem
                    var ds = new List<(float d, int i)>();
                    // In realm 0 the nearest 18 entrances are listed again, sorted by distance.
                    // They can repeat the entrances listed above. Each approach point is 12 toward
                    // -z, with terrain height sampled.
                    for (int i = 0; i < gen.dungeonEntrances.Count; i++)
                        ds.Add((Vector2.Distance(_pph2, new Vector2(gen.dungeonEntrances[i].x, gen.dungeonEntrances[i].z)), i));
                    ds.Sort((a, b) => a.d.CompareTo(b.d));
                    for (int k = 0; k < ds.Count && k < 18; k++)
                    {
                        var e = gen.dungeonEntrances[ds[k].i]; Vector2 to = new Vector2(e.x, e.z) + new Vector2(0f, -12f);
                        DA(3, "Masmorras, cavernas e raid", "Masmorra · " + Zones.Name(gen.dungeonZones[ds[k].i]), Km(ds[k].d), "cave", () => DebugJump(() => new Vector3(to.x, gen.Height(to.x, to.y) + 0.6f, to.y), false));
                    }
                }
                {
                    // Cavernas da superfície, da mais perto para a mais longe.
                    var oo = new List<(float d, int i)>();
                    // Every open entrance is listed, sorted by distance. The closure keeps only
                    // the index k and reads gen.openEntrances[k] when the action runs.
                    for (int i = 0; i < gen.openEntrances.Count; i++)
                        oo.Add((Vector2.Distance(_pph2, new Vector2(gen.openEntrances[i].x, gen.openEntrances[i].z)), i));
                    oo.Sort((a, b) => a.d.CompareTo(b.d));
                    foreach (var t in oo)
                    {
                        int k = t.i;
                        DA(3, "Masmorras, cavernas e raid", "Masmorra aberta: " + WorldGen.OpenName(gen.openZones[k]), Km(t.d), "cave", () => DebugJump(() => gen.openEntrances[k], false));
                    }
                    // Ilha do Lar.
                    if (hasSkyHomePortal) DA(3, "Masmorras, cavernas e raid", "Ilha do Lar: ir ao portal (Himmelstor)", "ao lado do Mestre de Obras Ademar", "house", () => DebugJump(() => gen.homeStage, true));
                    if (hasGroundHomePortal) DA(3, "Masmorras, cavernas e raid", "Ilha do Lar: ir ao portal (Drazyg)", Km(Vector3.Distance(pp, groundHomePortal)), "house", () => DebugJump(() => groundHomePortal, false));
                    // Always available. It jumps to HomeGen.Start(1) with sky set to false.
                    DA(3, "Masmorras, cavernas e raid", "Ilha do Lar: entrar na minha ilha", "a ilha de moradia", "house", () => DebugJump(() => {
                        return HomeGen.Start(1);
                    }, false));
                    // Registered only if the player is home with a homeView at build time. The
                    // action finds the first living Stable and stops with a message if there is
                    // none.
                    if (inHome && homeView != null) DA(3, "Masmorras, cavernas e raid", "Ilha do Lar: animais prontos agora", "produção de todos os abrigos alimentados", "house", () => {
                        var ranch = homeView != null ? homeView.objects.Find(o => o.type == HomeType.Stable && o.Alive) : null;
                        if (ranch == null) { Msg(Loc.T("Construa um Abrigo primeiro. Canis alimentados também produzem.")); return; }
                        var z = HomeGen.Start(homeView.slot).z;
                        long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        // The check counts as ready if any living object with an animal definition
                        // has active dwellers and has reached its nextLootAt.
                        bool ready = homeView.objects.Any(o => o.Alive && HomeEconomy.Def(o.type) is AnimalHomeDef
                            && HomeEconomy.ActiveDwellers(o, homeView, now) > 0 && now >= o.nextLootAt);
                        if (!ready)
                        {
                            // The countdown uses only the stable: production time scaled by 1 -
                            // 0.3×bonus, minus the time since lastLootAt. For example, 600 s with
                            // a 0.5 bonus gives 510 s, and after 200 s have passed it shows 310.
                            int seconds = (int)((long)(homeView.Def(ranch).produceSeconds * (1f - homeView.Bonus(ranch) * .3f)) - (now - ranch.lastLootAt));
                            Msg(Loc.T("Alimente os animais do lar. Próxima produção em") + ": " + Timer(seconds, true));
                        }
                        else Send(WorldNet.BuildHomeAction(HomeAction.Collect, ranch.id, 0, z, RM));
                    });
                    if (inHome && homeView != null) DA(3, "Masmorras, cavernas e raid", "Ilha do Lar: blocos, sementes e ração", "/blocos", "house", () => RunCommand("/blocos"));
                    // As duas raids: ir para a entrada ou entrar direto.
                    if (gen.hasRaid) DA(3, "Masmorras, cavernas e raid", "Raid: ir para a entrada", "Catacumbas de Morthak  ·  " + Km(Vector3.Distance(pp, gen.raidEntrance)), "skull",
                        () => DebugJump(() => gen.raidEntrance, false));
                    if (gen.hasRaid) DA(3, "Masmorras, cavernas e raid", "Raid: entrar direto", "Catacumbas de Morthak", "skull", () => {
                        DebugJump(() => gen.raidEntrance, false);
                        // The second argument is 0 for a negative raidSize, 2 for a positive one
                        // and 1 for zero. The first argument is raidSize > 0. The jump runs first,
                        // so Enter starts from the raid entrance.
                        Dungeon.Enter(gen.raidSize > 0, gen.raidSize < 0 ? 0 : (gen.raidSize > 0 ? 2 : 1), gen.raidMythic);
                    });
                    if (gen.hasIceRaid) DA(3, "Masmorras, cavernas e raid", "Raid 2: ir para a entrada", "Tumba de Gelo  ·  " + Km(Vector3.Distance(pp, gen.iceRaidEntrance)), "skull",
                        () => DebugJump(() => gen.iceRaidEntrance, false));
                    if (gen.hasIceRaid) DA(3, "Masmorras, cavernas e raid", "Raid 2: entrar direto", "Tumba de Gelo", "skull", () => {
                        DebugJump(() => gen.iceRaidEntrance, false);
                        // Same argument mapping as the first raid, plus Dungeon.RaidTumba.
                        Dungeon.Enter(gen.raidSize > 0, gen.raidSize < 0 ? 0 : (gen.raidSize > 0 ? 2 : 1), gen.raidMythic, Dungeon.RaidTumba);
                    });
                    // Ownership is set before mounting in both boat entries.
                    DA(4, "Barcos", "Ganhar barco + galeão", "já monta o galeão", "anchor", () => { WorldData.SetOwnsBoat(true); player.MountBoat(0f); });
                    DA(4, "Barcos", "Ganhar caravela", "já monta a caravela", "anchor", () => { WorldData.SetOwnsBoat(true); player.MountCaravel(1f); });
                    // Boat ownership is granted inside pf, so it happens when the action runs,
                    // after DebugJump has left other states. The landing point is 6 on x from the
                    // ocean point.
                    if (ov) DA(4, "Barcos", "Navegar: mar do Kraken", "de galeão, no mar aberto", "anchor", () => DebugJump(() => {
                        WorldData.SetOwnsBoat(true);
                        Vector3 p = player.transform.position;
                        float r; Vector3 o = gen.FindOcean(p.x, p.z, 400f, out r);
                        return o + new Vector3(6f, 0f, 0f);
                    }, false));
                    if (ov) DA(4, "Barcos", "Navegar: Brumas do Norte", "rota para o Reino Corrompido", "anchor",
                        () => DebugJump(() => MariSouth.CaravelSpawn, false));
                    for (int k = 0; k < gen.docks.Count; k++)
                    {
                        var d = gen.docks[k];
                        DA(4, "Portos e cais", "Cais: " + d.name, null, "anchor", () => DebugJump(() => d.pos + new Vector3(0, 0.5f, 1.5f), false));
                    }
                    // A yardPos equal to Vector3.zero is treated as absent, and no entry is added.
                    if (yardPos != Vector3.zero)
                    {
                        DA(4, "Portos e cais", "Oficina Naval", "estaleiro", "forge", () => DebugJump(() => yardPos, false));
                    }
                    if (ov)
                    {
                        DA(4, "Portos e cais", "Porto Leste (cais)", null, "anchor", () => DebugJump(() => WorldGen.PortEastPos + new Vector3(0, 0.5f, 1.5f), false));
                        DA(4, "Portos e cais", "Porto Oeste (cais)", null, "anchor", () => DebugJump(() => WorldGen.PortWestPos + new Vector3(0, 0.5f, 1.5f), false));
                        DA(4, "Locomotiva Celestial", "Entrar no trem mais perto", "embarca direto", "train", DebugBoardNearestTrain);
                        // The ETA text is computed once with TrainEta when the catalog is built,
                        // so it does not update until the next rebuild. These station jumps pass
                        // sky as true.
                        foreach (var s in trainStations)
                        {
                            var st0 = s;
                            DA(4, "Locomotiva Celestial", st0.name, "trem em " + ClockText(TrainEta(st0)), "train", () => DebugJump(() => st0.platform + new Vector3(6f, 0f, 0f), true));
                        }
                    }
                    // Both realms load the same "ArenavoxWorld" scene. Only the label switches
                    // with ov.
                    DA(4, "Reinos", ov ? "Viajar: Terras de Valhar" : "Viajar: Draziland", "troca de reino", "portal", () => { SceneTo("ArenavoxWorld", null); });
                    if (ov) DebugForgottenActs(5);
                    if (Background.I != null)
                    {
                    // The on predicate marks the entry as active when manual time is on and the
                    // offset is within 0.12 h of the offset needed for the target hour. The double
                    // modulo keeps that offset in [0, 24). For example, hour 7 with 30 elapsed
                    // hours gives -23, which becomes 1.
                    DA(6, "Hora do dia", "Manhã", "07:00", "star", () => SetDebugTime(7f), true, () => SimTimeManual && Mathf.Abs(SimTimeOffsetHours - ((7f - Time.time / Background.DayLength * 24f) % 24f + 24f) % 24f) < 0.12f);
                    DA(6, "Hora do dia", "Meio-dia", "12:00", "star", () => SetDebugTime(12f), true, () => SimTimeManual && Mathf.Abs(SimTimeOffsetHours - ((12f - Time.time / Background.DayLength * 24f) % 24f + 24f) % 24f) < 0.12f);
                    DA(6, "Hora do dia", "Tarde", "17:00", "star", () => SetDebugTime(17f), true, () => SimTimeManual && Mathf.Abs(SimTimeOffsetHours - ((17f - Time.time / Background.DayLength * 24f) % 24f + 24f) % 24f) < 0.12f);
                    DA(6, "Hora do dia", "Noite", "23:00", "star", () => SetDebugTime(23f), true, () => SimTimeManual && Mathf.Abs(SimTimeOffsetHours - ((23f - Time.time / Background.DayLength * 24f) % 24f + 24f) % 24f) < 0.12f);
                    DA(6, "Hora do dia", "Noite / dia", "alterna", "eye", () => TogglePhase(), true);
                    // TimeHours is read when the action runs, so repeated clicks keep moving two
                    // hours forward.
                    DA(6, "Hora do dia", "+2 horas", "atalho F9", "plus", () => SetTimeOfDay(TimeHours + 2f), true);
                    // SetTimeOfDay receives -1 here.
                    DA(6, "Hora do dia", "Hora normal", "volta para a hora do servidor", "unstuck", () => SetTimeOfDay(-1f), true);
                    // Automatic counts as active whenever there is no weather override. Each fixed
                    // weather entry counts as active only under an override whose globalWeather
                    // matches its value, 0 to 3.
                    DA(6, "Clima", "Automático", "servidor ou ciclo normal", "unstuck", () => SetDebugWeather(-1), true, () => !WeatherOverride);
                    DA(6, "Clima", "Limpo", "sem chuva", "star", () => SetDebugWeather(0), true, () => WeatherOverride && globalWeather == 0);
                    DA(6, "Clima", "Chuva", "liga a chuva", "potion", () => SetDebugWeather(1), true, () => WeatherOverride && globalWeather == 1);
                    DA(6, "Clima", "Tempestade", "chuva com raios", "flame", () => SetDebugWeather(2), true, () => WeatherOverride && globalWeather == 2);
                    DA(6, "Clima", "Neve", "neve em qualquer região", "gem", () => SetDebugWeather(3), true, () => WeatherOverride && globalWeather == 3);
                    }
                    DA(7, "Testes", "Rever a abertura", "a cinemática inteira (história, a Noite Sem Lua e a chegada à Árvore)", "book",
                        () => OpeningCine.PlayOpening3D(this));
                    // The count and the names are both taken when the action runs, from this
                    // transform's position.
                    DA(7, "Servidor", "Jogadores online", "quantos estão online agora e quem (no chat)  •  também /online", "party", () => Msg(WorldNet.OnlineCount(transform.position) + " " + Loc.T("jogadores online") + ": " + string.Join(", ", WorldNet.OnlineNames(transform.position).ToArray())));
                    // The ON/OFF label is fixed when the catalog is built, so it is stale after a
                    // toggle until the next rebuild. The on predicate reads StandBotOn live.
                    DA(7, "Testes online", WorldBots.StandBotOn ? "Robô de teste: DESLIGAR" : "Robô de teste: LIGAR", "testador [bot] na fonte de Himmelstor", "robot", () => WorldBots.ToggleStandBot(), true, () => WorldBots.StandBotOn);
                }
            }
        }

        // Cada cachoeira nomeada aparece como atalho do depurador, da mais perto para a mais longe.
        void DebugFallActs(int tab, Vector2 pp)
        {
            // With no waterfall sites, no entries are added. Otherwise the nearest site is found
            // by squared distance from pp, the build-time position passed in.
            var list = gen.WaterfallSites();
            if (list.Count == 0) return;
            const int Max = 14;
            int best = 0;
            for (int i = 1; i < list.Count; i++)
                if ((list[i].top - pp).sqrMagnitude < (list[best].top - pp).sqrMagnitude) best = i;
            var near = list[best];
            DA(tab, "Cachoeiras", "A mais perto", Km((near.top - pp).magnitude) + "  ·  total " + list.Count, "eye", () => goTo(near));
            DA(tab, "Cachoeiras", "Ver de cima (a mais perto)", "borda da queda", "eye", () => goTopView(near));
            // The last site in the list is used for this entry, and it is looked up when the
            // action runs.
            DA(tab, "Cachoeiras", "Élfica: a grande do desfiladeiro", null, "eye", () => { var e = list[list.Count - 1]; goTo(e); });
            // Index 5 is used only when there are at least six sites.
            if (list.Count > 5) DA(tab, "Cachoeiras", "Élfica: as da arcada", null, "eye", () => goTo(list[5]));
            var rest = new List<int>();
            // Only sites from index 11 onward go into the sorted list, and at most Max (14) of
            // them, nearest first. Each is labelled with the zone found at its top x/y.
            for (int i = 11; i < list.Count; i++) rest.Add(i);
            rest.Sort((a, b) => (list[a].top - pp).sqrMagnitude.CompareTo((list[b].top - pp).sqrMagnitude));
            for (int k = 0; k < rest.Count && k < Max; k++)
            {
                var s = list[rest[k]];
                DA(tab, "Cachoeiras", "Cachoeira: " + Zones.Name(gen.ZoneAt(s.top.x, s.top.y)), Km((s.top - pp).magnitude), "eye", () => goTo(s));
            }
        }
    }
}
