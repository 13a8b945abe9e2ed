/*
 * Draws the flight-mount detail panel for the previewed wing, and manages corruption points:
 * fourteen fixed world sites plus one for each big island among the first five, placed on valid
 * ground, shown and announced as the player nears, and timed by purification cooldowns.
 * EnsureCorruptPoints fills cpoints and the cpById lookup once. BuildCorruptPoints must then run
 * to turn anchors into ground positions through CpFindSpot and CpSpotOk, setting ok and mobZone.
 * UpdateCorruptPoints reads those positions each frame, building or dropping visuals by distance
 * and state. Cooldowns live in Save as absolute Unix-second expiries in the parallel lists cpCdId
 * and cpCdAt, and a point counts as clean while its cooldown runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// Lays out the wing panel to the right of r: a 630×420 preview box, then the name,
        /// description, a status line and, once the wing is owned and the sword art is learned, a
        /// fly/land button.
        /// </summary>
        void DrawWingInfo(Rect r, Color ac)
        {
            var f = EpicGear.All[flyPrevWing];
            bool got = EpicGear.Owned(flyPrevWing);
            bool hasArt = Save.swordArt;
            var box = new Rect(r.x + 580, r.y + 70, 630, 420);
            // The companion render texture is refreshed only on Repaint, so the Layout and input
            // passes of the same frame don't render it again.
            if (Event.current.type == EventType.Repaint) UpdateCompanionPreview();
            Gui.GlassInset(new Rect(box.x - 4, box.y - 4, box.width + 8, box.height + 8), 16);
            if (compRT != null) GUI.DrawTexture(box, compRT, ScaleMode.ScaleAndCrop);
            Gui.RoundFrame(box, new Color(ac.r, ac.g, ac.b, 0.6f), 1.5f, 6);
            float ty = box.yMax + 14;
            Gui.TextFit(new Rect(box.x, ty, box.width, 30), f.name, 26, Color.white);
            Gui.Para(new Rect(box.x, ty + 36, box.width, 50), f.desc, 15, Gui.GlassSub);
            ty += 92;
            // Status picks one of three lines: the unlock text while the wing isn't owned, the
            // level hint while Save.swordArt is false, and otherwise the placeholder.
            if (!got) Gui.Para(new Rect(box.x, ty, box.width, 44), "Conquista: " + f.unlock, 16, new Color(1f, 0.86f, 0.65f));
            else if (!hasArt) Gui.Para(new Rect(box.x, ty, box.width, 44), "A Montaria Voadora libera no nível " + 50 + ": aprenda no nó dela, no canto da árvore de habilidades (K).", 16, new Color(1f, 0.86f, 0.65f));
            else Gui.TextFit(new Rect(box.x, ty, box.width, 26), "Em breve: asas customizáveis", 15, new Color(1f, 1f, 1f, 0.45f));
            // The button label follows wingsOn, so one click either lands the player or takes off.
            if (got && hasArt && Gui.Button(new Rect(box.xMax - 220, r.yMax - 76, 220, 54), wingsOn ? "Pousar" : "Voar com as asas", Gui.Accent, PStar))
            {
                // montar as asas e equipar = usar as asas: a escolhida passa a ser a vestida de fato
                showCompanions = false; Save.flySword = false;
                // The wing is worn on the Back slot only when it differs from the worn one, so
                // OnLookChanged runs only on a real change; the save follows before the flight
                // state changes.
                if (EpicGear.Worn(Save.look, EpicSlot.Back) != flyPrevWing) { EpicGear.Wear(Save.look, flyPrevWing, EpicSlot.Back); OnLookChanged(); }
                WorldSave.Save();
                // Flight starts only after showCompanions and flySword have been cleared above.
                if (wingsOn) DismissWings(true); else ToggleWings();
            }
            Gui.Text(new Rect(box.x, r.yMax - 70, 420, 50), "Voando: Espaço sobe • Shift desce\nAtaques e habilidades em linha reta à frente", 14, new Color(1, 1, 1, 0.6f));
        }

        #region Pontos de corrupção

        /// <summary>14 pontos de corrupção espalhados pelas zonas (e até 5 nas ilhas grandes).</summary>
        void EnsureCorruptPoints()
        {
            // The list is built once and never rebuilt here; a fresh build needs cpoints set back
            // to null.
            if (cpoints == null)
            {
                // âncoras; BuildCorruptPoints acha o solo plano mais próximo, fora de rios/estrada/outros pontos.
                void P(string id, string name, Zone z, int lv, Vector2 k, string blurb)
                { cpoints.Add(new CorruptPoint { id = id, name = name, zone = z, lv = lv, anchor = k, blurb = blurb }); }
                // Assigned before any P call, because the local function P adds to this field.
                cpoints = new System.Collections.Generic.List<CorruptPoint>();
                var hub = Vector2.zero;
                var pantano = WorldGen.CityPantano;
                var leste = WorldGen.CityPortoLeste;
                // —— FLORESTA
                P("cp_estrada", "Fenda da Estrada Velha", Zone.Forest, 11, RoadAt(hub, pantano, 0.58f, 150), "A primeira ferida que a corrupção abriu do lado de cá do Manto. A estrada velha do Reino Antigo passava aqui.");
                P("cp_clareira", "Clareira Murcha", Zone.Forest, 12, new Vector2(-1350, 2150), "As árvores daqui secaram de um dia para o outro. A seiva delas escorre roxa.");
                P("cp_raiz", "Raiz Podre", Zone.Forest, 14, new Vector2(-2150, 3150), "Uma raiz antiga, mais velha que Drazyg, apodrecida pela corrupção que sobe do fundo da terra.");
                // —— PÂNTANO
                P("cp_charco", "Charco Violeta", Zone.Swamp, 17, new Vector2(-2850, -3250), "A água do brejo ficou roxa e borbulha sozinha. Quem bebe dela não volta a ser o mesmo.");
                P("cp_fungico", "Poço Fúngico", Zone.Swamp, 19, new Vector2(-3750, -2850), "Cogumelos gigantes brotam em volta de uma fenda que respira esporos roxos.");
                // —— DESERTO
                P("cp_duna", "Duna Rachada", Zone.Desert, 22, new Vector2(-7450, -3100), "A areia afundou e revelou rachaduras roxas brilhando. À noite dá para ouvir sussurros.");
                P("cp_ambar", "Ferida de Âmbar", Zone.Desert, 24, new Vector2(-9350, -3250), "Os escavadores acharam uma cidade enterrada do Reino Antigo… e a corrupção que a enterrou.");
                // —— RUÍNAS
                P("cp_ruina", "Ruína Sangrante", Zone.Ruins, 27, new Vector2(-6350, 3950), "Muralhas do Reino Antigo de onde escorre luz roxa, como se as pedras ainda sangrassem.");
                P("cp_altar", "Altar Profanado", Zone.Ruins, 29, new Vector2(-7350, 3550), "Um altar onde os antigos rezavam à Runa. O Rei Fraturado o profanou com a coroa dele.");
                // —— GELO
                P("cp_geleira", "Geleira Fendida", Zone.Ice, 25, new Vector2(-11750, 1700), "O gelo se partiu de cima a baixo, e dentro da fenda brilha algo que não é gelo.");
                P("cp_gelonegro", "Coração de Gelo Negro", Zone.Ice, 27, new Vector2(-13150, 300), "Um bloco de gelo escuro que não derrete nunca. Nada cresce em volta dele.");
                // —— CAMPO / SELVA
                P("cp_leste", "Fenda do Leste", Zone.Meadow, 9, RoadAt(leste, hub, 0.45f, -160), "Os mercadores do Porto Leste contam de uma luz roxa ao lado da estrada.");
                P("cp_selva", "Selva Sombria", Zone.Jungle, 26, new Vector2(3150, 1550), "Cipós roxos estrangulam as sumaúmas. A selva inteira parece respirar mais devagar.");
                P("cp_partidas", "Ruínas Partidas do Leste", Zone.Ruins, 28, new Vector2(3300f, -2050f), "Ruínas de um posto avançado do Reino Antigo, partidas ao meio por uma fenda roxa.");
                // —— UMA por ilha grande
                string[] iname = { "Selva Partida", "Cratera Violeta", "Cristal Profanado", "Enseada Maldita", "Pico Sombrio" };
                string[] iblurb = { "No meio da ilha da selva, uma fenda cuspiu cipós roxos que engolem tudo.",
                    "A lava do vulcão escorre roxa nesta cratera. Os golens de magma enlouqueceram.",
                    "Os cristais da ilha estão ficando roxos de dentro para fora.",
                    "Os piratas dizem que um navio afundou aqui carregando um pedaço da coroa do Rei Fraturado.",
                    "No alto da Ilha dos Alpes a neve cai roxa." };
                // At most the first five islands are tried, matching the five entries in iname and
                // iblurb; islands that aren't big are skipped, so their names go unused.
                for (int i = 0; i < 5 && i < WorldGen.Islands.Length; i++)        // as ilhas rasas são pequenas demais: não cabe um acampamento
                {
                    var I = WorldGen.Islands[i]; if (!I.big) continue;
                    // Island level is the zone's top level plus one, clamped to 24..36: a MaxLv of
                    // 30 gives 31, a MaxLv of 20 gives 21 and is raised to 24.
                    int lv = Mathf.Clamp(Zones.MaxLv[(int)I.zone] + 1, 24, 36);
                    cpoints.Add(new CorruptPoint
                    {
                        id = "cp_ilha" + i, name = iname[i], zone = I.zone, lv = lv, anchor = I.c, island = true, blurb = iblurb[i]
                    });
                }
                // The lookup is rebuilt from the list; if two points shared an id, the later one
                // would win.
                cpById.Clear();
                foreach (var cp in cpoints) cpById[cp.id] = cp;
            }
        }

        /// <summary>
        /// A null id returns null, and the list is built first, so lookups work before
        /// BuildCorruptPoints has run.
        /// </summary>
        CorruptPoint CpGet(string id) { EnsureCorruptPoints(); return id != null && cpById.TryGetValue(id, out var c) ? c : null; }

        /// <summary>Acha o andar de cada ponto num lugar seco, plano, nem no rio nem na estrada nem em
        /// cima de outro ponto — com recuo em espiral do seu âncora.</summary>
        void BuildCorruptPoints()
        {
            // Any running point event is aborted and every visual dropped before placement, since
            // positions can move.
            EnsureCorruptPoints(); CpAbort(false);
            // ok is cleared for all points first, so CpSpotOk only keeps distance from points
            // placed in this pass; list order decides which point claims contested ground.
            foreach (var c in cpoints) { CpDropVis(c); c.ok = false; c.warned = false; }
            // Outside realm 0, or without a generator, every point stays with ok false and is
            // ignored by the update loop.
            if (gen == null || gen.realm != 0) return;
            foreach (var c in cpoints)
            {
                Vector2 start = c.anchor;
                // Island anchors are stored in base coordinates and have to be mapped with
                // ToWorld3 before searching.
                if (c.island)
                {
                    // âncora de ilha em coordenada base
                    var w = WorldGen.ToWorld3(c.anchor); start = new Vector2(w.x, w.z);
                }
                // mesma zona do ponto — nunca o hub nem os oceanos, nem a 'zona do Céu'
                if (CpFindSpot(start, c.zone, c.island ? 900f : 1300f, out var pos))
                {
                    // The point's zone stays its nominal one; the zone found at the spot only
                    // affects the monsters it uses.
                    c.pos = pos; c.ok = true;
                    Zone z = gen.ZoneAt(pos.x, pos.z);
                    // Monsters come from the zone actually at the spot unless that zone is Hub,
                    // Ocean or Sky or has no monster list, in which case the point's own zone is
                    // used.
                    c.mobZone = z == Zone.Hub || z == Zone.Ocean || z == Zone.Sky || MonsterDefs.ForZone(z) == null || MonsterDefs.ForZone(z).Count == 0
                        ? c.zone : z;
                }
            }
        }

        /// <summary>Rede de candidatos: começa no âncora e avança em espiral (45 u a volta), até achar
        /// terreno que passe em CpSpotOk.</summary>
        bool CpFindSpot(Vector2 a, Zone want, float reach, out Vector3 pos)
        {
            // On failure pos stays at zero and the caller leaves ok false.
            pos = Vector3.zero;
            // Pass 0 accepts only candidates in the wanted zone; pass 1 drops that test and takes
            // any spot CpSpotOk allows.
            for (int pass = 0; pass < 2; pass++)
            {
                // Rings are 45 units apart up to reach: with 1300 that is radii 0 to 1260, 29
                // rings or 449 candidates per pass; with 900 it is 21 rings or 321 candidates.
                for (float r = 0f; r <= reach; r += 45f)
                {
                    // Radius zero tests only the anchor itself, and every other ring tests 16
                    // angles.
                    int steps = r < 1f ? 1 : 16;
                    for (int k = 0; k < steps; k++)
                    {
                        // Adding r*0.013 radians turns each ring a little, so samples on
                        // neighbouring rings don't line up along the same rays.
                        float ang = k / (float)steps * 6.2831853f + r * 0.013f;
                        var cand = a + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * r;
                        // Checked before CpSpotOk, so the heavier terrain test runs only on
                        // candidates in the wanted zone.
                        if (pass == 0 && gen.ZoneAt(cand.x, cand.y) != want) continue;  // 1ª passada: mesma zona
                        if (!CpSpotOk(cand)) continue;
                        pos = new Vector3(cand.x, gen.Ground(cand.x, cand.y), cand.y);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>SOLO SECO, PLANO, sem nada em cima e sem outro ponto de progressão perto.</summary>
        bool CpSpotOk(Vector2 p)
        {
            Zone z = gen.ZoneAt(p.x, p.y);
            if (z == Zone.Hub || z == Zone.Ocean || z == Zone.Sky) return false;
            if (WorldTerritories.IslandAt(p.x, p.y) >= 0) return false;
            // Both the grid cell (floored coordinates) and the exact point must be usable:
            // walkable and not water.
            if (!gen.Walkable(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y)) || gen.IsWater(p.x, p.y)) return false;
            // Keeps 26 units off any road and 45 units from settlements.
            if (WorldGen.RoadDist(p.x, p.y) < 26f || gen.InSettlement(p.x, p.y, 45f)) return false;
            // plano: nada de plataforma no ombro de um morro
            float gmin = gen.Ground(p.x, p.y), gmax = gmin;
            // Flatness samples 12 directions at radii 6 and 14, 24 points besides the centre;
            // water at any of them rejects the spot at once.
            for (int i = 0; i < 12; i++)
            {
                float ang = i / 12f * 6.2831853f;
                for (int g = 6; g <= 14; g += 8)
                {
                    float nx = p.x + Mathf.Cos(ang) * g, nz = p.y + Mathf.Sin(ang) * g;
                    if (gen.IsWater(nx, nz)) return false;
                    float gy = gen.Ground(nx, nz); gmin = Mathf.Min(gmin, gy); gmax = Mathf.Max(gmax, gy);
                }
            }
            // The spread of ground heights must stay within 3 units; a 2.5 to 6.0 range, for
            // example, is rejected.
            if (gmax - gmin > 3f) return false;
            // distância mínima das estruturas do mundo
            var flatP = new Vector3(p.x, 0, p.y);
            // Each clearance is compared as a squared length of Combat.Flat of the offset: 60 for
            // shrines, 70 for both kinds of entrance, 90 for world bosses and raids, 260 for the
            // main boss.
            if (gen.shrines != null) foreach (var s in gen.shrines) { var f = Combat.Flat(s - flatP); if (f.sqrMagnitude < 60f * 60f) return false; }
            foreach (var e in gen.dungeonEntrances) { var f = Combat.Flat(e - flatP); if (f.sqrMagnitude < 70f * 70f) return false; }
            foreach (var e in gen.openEntrances) { var f = Combat.Flat(e - flatP); if (f.sqrMagnitude < 70f * 70f) return false; }
            foreach (var boss in gen.worldBosses) { var f = Combat.Flat(boss.pos - flatP); if (f.sqrMagnitude < 90f * 90f) return false; }
            { var f = Combat.Flat(gen.bossPos - flatP); if (f.sqrMagnitude < 260f * 260f) return false; }                                                // boss mais perto de 260
            if (gen.hasRaid) { var f = Combat.Flat(gen.raidEntrance - flatP); if (f.sqrMagnitude < 90f * 90f) return false; }
            // Only points already marked ok count, which is why placement order in
            // BuildCorruptPoints matters.
            if (cpoints != null) foreach (var o in cpoints) if (o.ok) { var f = Combat.Flat(o.pos - flatP); if (f.sqrMagnitude < 300f * 300f) return false; } // pontos de corrupção: 300
            return true;
        }

        /// <summary>
        /// Current time in Unix seconds, the unit of the stored cooldown expiries.
        /// </summary>
        static long CpNow => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Returns the seconds until the point's cooldown ends, or 0 when Save or the list is
        /// missing, the id isn't found, its index has no matching entry in cpCdAt, or the time has
        /// already passed.
        /// </summary>
        long CpCooldownLeft(CorruptPoint c)
        {
            if (Save == null || Save.cpCdId == null) return 0;
            int i = Save.cpCdId.IndexOf(c.id);
            if (i < 0 || i >= Save.cpCdAt.Count) return 0;
            long left = Save.cpCdAt[i] - CpNow;
            // Clamped to CpCooldownSec: an expiry 500 s away gives 500, one further away than a
            // full cooldown gives exactly CpCooldownSec.
            return left > 0 ? Math.Min(left, CpCooldownSec) : 0;
        }
        /// <summary>
        /// Clean means purified and still inside the cooldown; once it reaches 0 the point counts
        /// as corrupted again.
        /// </summary>
        bool CpClean(CorruptPoint c) { return CpCooldownLeft(c) > 0; }

        /// <summary>Este ponto (id estável) já foi purificado por nós?</summary>
        bool CpPurifiedId(string id) { return Save != null && Save.cpDone != null && Save.cpDone.Contains(id); }

        /// <summary>
        /// Same cpDone test as CpPurifiedId, taking the point instead of its id; this lasting
        /// record is separate from the cooldown.
        /// </summary>
        bool CpEverPurified(CorruptPoint c) { return Save != null && Save.cpDone != null && Save.cpDone.Contains(c.id); }

        /// <summary>
        /// Needs Save with non-null cpCdId and cpCdAt; the expiry is stored as an absolute time, so
        /// it keeps running while the game is closed.
        /// </summary>
        void CpSetCooldown(CorruptPoint c)
        {
            long at = CpNow + CpCooldownSec;
            int i = Save.cpCdId.IndexOf(c.id);
            // When the id exists but cpCdAt is too short to hold its index, the id is removed and
            // re-added at the end with its time, which realigns the two lists.
            if (i >= 0 && i < Save.cpCdAt.Count) Save.cpCdAt[i] = at;
            else { if (i >= 0) Save.cpCdId.RemoveAt(i); Save.cpCdId.Add(c.id); Save.cpCdAt.Add(at); }
        }

        /// <summary>
        /// Formats seconds: 150 gives "2 min", 30 gives "1 min" because of the floor of one, and
        /// 5400 gives "1h 30min".
        /// </summary>
        static string CpTimeText(long s)
        {
            if (s < 3600) return Mathf.Max(1, (int)(s / 60)) + " min";
            return (s / 3600) + "h " + ((s % 3600) / 60) + "min";
        }

        /// <summary>aproximação, aviso, visual e partículas dos pontos de corrupção.</summary>
        void UpdateCorruptPoints()
        {
            // Runs only in realm 0 and after BuildCorruptPoints has had a player and a generator
            // to work with.
            if (cpoints == null || player == null || gen == null || gen.realm != 0) return;
            var pp = player.transform.position;
            // world is true while in the sky, in a dungeon or loading; it then suppresses building
            // visuals, banners and motes.
            bool world = inSky || inDungeon || loading;
            // The active event is driven every frame, outside the half-second throttle below.
            if (cpEvent != null) UpdateCpEvent(pp, world);                    // a cada frame durante o evento
            cpCheckT -= Time.deltaTime;
            if (cpCheckT <= 0f)
            {
                // Distance checks run twice a second rather than every frame.
                cpCheckT = 0.5f;
                foreach (var c in cpoints)
                {
                    if (!c.ok) continue;
                    float d = Combat.Flat(c.pos - pp).magnitude;
                    bool cleanNow = CpClean(c);
                    // VISUAL: corrompido ↔ purificado
                    if (c.vis == null)
                    {
                        // Visuals appear within 280 units and are dropped beyond 340, so a player
                        // moving around the border doesn't rebuild them on every check.
                        if (!world && d < 280f) CpBuildVis(c, cleanNow);
                    }
                    else if (world || d > 340f) CpDropVis(c);
                    else if (c.visClean != cleanNow && cpEvent != c) { CpDropVis(c); CpBuildVis(c, cleanNow); }   // mudou de estado: refaz
                    // The banner shows once on entering 70 units and re-arms only after leaving
                    // past 160, and it stays silent during any point event.
                    if (!world && d < 70f && !c.warned && cpEvent == null)
                    {
                        c.warned = true;
                        if (cleanNow)
                            Fx.Banner(c.name.ToUpperInvariant(), "purificado  •  a corrupção volta em " + CpTimeText(CpCooldownLeft(c)), PurifyGold, 2.6f);
                        else
                        {
                            Fx.Banner("PONTO DE CORRUPÇÃO", c.name + "  •  Nv " + c.lv + "  •  F no Coração para purificar", CpPurple, 3.2f);
                            Sfx.Play(Snd.Vortex, 0.45f, 0.7f, 0f);
                        }
                    }
                    else if (d > 160f) c.warned = false;
                }
            }

            cpMoteT -= Time.deltaTime;
            // Motes spawn every 0.12 s and only when particles are enabled in GfxPrefs.
            if (cpMoteT <= 0f && !world && GfxPrefs.Particles > 0)
            {
                cpMoteT = 0.12f;
                foreach (var c in cpoints)
                {
                    // Only corrupted points with a built visual within 90 units emit motes; a
                    // random spot 2–16 units from the point is set 0.3 above the ground and drifts
                    // upward.
                    if (c.vis == null || c.visClean || Combat.Flat(c.pos - pp).sqrMagnitude > 90f * 90f) continue;   // só perto do jogador
                    using (NetSync.Local())
                    {
                        float a = UnityEngine.Random.value * 6.2831853f, rr = UnityEngine.Random.Range(2f, 16f);
                        Vector3 mp = c.pos + new Vector3(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr);
                        mp.y = gen.Ground(mp.x, mp.z) + 0.3f;
                        Fx.Mote(mp, Vector3.up * UnityEngine.Random.Range(0.8f, 1.8f), new Color(0.95f, 0.75f, 1f), CpPurple,
                            UnityEngine.Random.Range(0.08f, 0.16f), UnityEngine.Random.Range(1.4f, 2.4f), -0.15f);
                    }
                }
            }
        }

        /// <summary>
        /// Can be called repeatedly: each part is checked for null, and the interactable is removed
        /// from interactables so it can't be used after the visual is gone.
        /// </summary>
        void CpDropVis(CorruptPoint c)
        {
            if (c.vis != null) Destroy(c.vis.gameObject);
            c.vis = null; c.heart = null;
            if (c.useI != null) { interactables.Remove(c.useI); c.useI = null; }
        }

        #endregion
    }
}
