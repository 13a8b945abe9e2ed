/*
 * Runs the floating-island area of the main realm: the light beam, the mist border, region
 * banners, the Ascension Altars, the Return Stone, the lake blessing and the tower-top reward,
 * plus everything around the five colossus bosses (spawn lookup, announcements, hitbox sizing,
 * effects, defeat bookkeeping, loot, the guardian's dialog and the quest tracker). UpdateForgotten
 * is the per-frame entry point: it moves the beam every frame, then does the rest only four times
 * a second. Progress lives on Save (towerAltar, towerTop, lakeReadyAt, colossi as a five-bit mask,
 * colossusQuest as stage 0, 1 or 2), and the handlers raise it and call WorldSave.Save(). FkGo is
 * the shared teleport, used by the Return Stone.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Reino Corrompido (Post-Cataclisma) e a Torre do Firmamento, ilha celeste no céu.
// Lógica da ilha: cinco Corrupções Ancestrais ("Titãs") nas pontas, a Torre espiralada, o
// Lago da Luz Eterna no topo e os Altares da Ascensão que memorizam o caminho.

namespace SelvaNex
{
    public partial class WorldMode
    {
        // --------------------------------------------------------------- update da ilha
        void UpdateForgotten(Vector3 pp, float dt)
        {
            // Nothing here can run before the world generator exists, because every position below
            // is read from it.
            if (gen == null) return;
            // o feixe de luz que liga a Torre ao Lago da Luz Eterna, visível LÁ de baixo (na ilha
            // e no Reino da Superfície, antes de entrar na névoa).
            if (fkBeamPivot != null)
            {
                // The beam shows only on the ground, not in the sky or in a dungeon, and SetActive
                // is called only when the state actually changes.
                bool beam = !inSky && !inDungeon;
                if (fkBeamPivot.gameObject.activeSelf != beam) fkBeamPivot.gameObject.SetActive(beam);
                Camera mainCam = Camera.main;
                if (beam && mainCam != null)
                {
                    // de longe: encurta até a área da câmera
                    Vector3 full = new Vector3(gen.fkLake.x, gen.fkTop + 3.6f, gen.fkLake.z);
                    Vector3 camPos = mainCam.transform.position;
                    Vector3 to = full - camPos;
                    float dist = to.magnitude;
                    float fullS = 330f;
                    // Past 330 units the beam is pulled toward the camera and shrunk by the same
                    // ratio, so it keeps the same apparent size and stays inside the camera's
                    // range. For example, at 660 the scale is 0.5 and the beam sits halfway along
                    // the line. At 1650 the scale is 0.2, but width and depth stay at the 0.28
                    // floor so it doesn't thin to nothing.
                    if (dist > fullS)
                    {
                        float scale = fullS / dist;
                        fkBeamPivot.position = camPos + to * scale;
                        float f = Mathf.Max(scale, 0.28f);
                        fkBeamPivot.localScale = new Vector3(f, scale, f);
                    }
                    else { fkBeamPivot.position = full; fkBeamPivot.localScale = Vector3.one; }
                }
            }
            // The beam runs every frame for smooth motion. Everything after this line is throttled
            // to once every 0.25 seconds.
            fkTick -= dt; if (fkTick > 0) return; fkTick = 0.25f;
            RefreshColossusOrbs();
            CheckEpicQuests();

            // In realm 0 the mist starts north of MistStartZ. In any other realm it is a square
            // border: the larger of |x| and |z| must be within 300 of WorldGen.Half. The mist
            // never counts in the sky or in a dungeon.
            bool inMist = !inSky && !inDungeon && (gen.realm == 0 ? pp.z > MistStartZ : Mathf.Max(Mathf.Abs(pp.x), Mathf.Abs(pp.z)) > WorldGen.Half - 300f);
            // Only a change in mist state triggers the mood, fog and banner, so the banner plays
            // once on entry, not every tick.
            if (inMist != fkInMist)
            {
                fkInMist = inMist;
                if (inMist)
                {
                    if (Background.I != null) Background.I.SetMood(new Color(0.92f, 0.96f, 1f), new Color(0.78f, 0.86f, 0.95f), 0.35f);
                    if (Background.I != null) Background.I.fogScale = 0.55f;
                    Fx.Banner(gen.realm == 0 ? "BRUMAS DO NORTE" : "BRUMAS DO SUL", gen.realm == 0 ? "siga para o norte até as Terras de Valhar" : "siga para o sul até os mares de Draziland", new Color(0.85f, 0.93f, 1f), 2.6f);
                }
                else
                {
                    // On leaving the mist, fog goes back to 1.85 in third person and 1 otherwise.
                    if (Background.I != null) Background.I.fogScale = ThirdPerson ? 1.85f : 1f;
                    // Zone 255 no longer equals Zone.Forgotten, so the region below reads -1 until
                    // curZone is set again.
                    curZone = (Zone)255;
                }
            }
            // Regions, altars and the tower top exist only in realm 0, on the ground.
            if (gen.realm != 0 || inSky || inDungeon) return;

            // Outside the Forgotten zone the region is forced to -1, which also resets fkRegion
            // when the player leaves.
            int region = curZone == Zone.Forgotten ? WorldGen.FKRegion(pp.x, pp.z) : -1;
            if (region != fkRegion)
            {
                bool hadRegion = fkRegion >= 0;
                fkRegion = region;
                // The region banner shows only when moving from one region to another. Region 0
                // gets a fixed pale colour, and the others take their colossus colour from
                // RegionColor.
                if (region >= 0 && hadRegion) Fx.Banner(WorldGen.FKRegionNames[region].ToUpperInvariant(), "Reino Corrompido  •  Nv 45-50", region == 0 ? new Color(0.85f, 0.95f, 1f) : RegionColor(region), 2.2f);
                // On a fresh entry from outside, the guardian hint goes to chat, but only while
                // the quest has not been accepted. Leaving resets fkRegion to -1, so each new
                // entry counts as fresh again.
                if (region >= 0 && !hadRegion && Save.colossusQuest == 0)
                    AddChat("Sistema", "Reino Corrompido: fale com a Guardiã Lunara, no salão do Castelo do Firmamento (no centro da ilha).", new Color(0.7f, 0.85f, 1f));
            }
            if (region < 0) return;

            // Altares da Ascensão: memorizam o caminho de volta: a Pedra do Retorno leva até eles.
            for (int i = 0; i < gen.fkAltars.Count; i++)
            {
                Vector3 ap = gen.fkAltars[i];
                // An altar triggers when the player is within 1.4 vertically and within 2.4
                // horizontally. The horizontal check compares squared lengths to avoid a square
                // root.
                if (Mathf.Abs(pp.y - ap.y) >= 1.4f) continue;
                if (Combat.Flat(pp - ap).sqrMagnitude >= 2.4f * 2.4f) continue;
                // Altars are numbered from 1 in Save.towerAltar, so altar index i is memorized as
                // i+1. Only a higher altar than the saved one is recorded, which keeps the
                // furthest point reached.
                if (Save.towerAltar < i + 1) MemorizeAltar(i + 1, false);
            }
            // The top is awarded once, when the player is within 0.6 below the tower top or higher
            // and within 25 horizontally of the lake.
            if (!Save.towerTop && pp.y > gen.fkTop - 0.6f && Combat.Flat(pp - gen.fkLake).sqrMagnitude < 25f * 25f)
                ReachTowerTop(pp);
        }
        /// <summary>
        /// Region rg belongs to colossus rg-1, so region 1 maps to colossus 0. White is used when
        /// no colossus definition exists for that index.
        /// </summary>
        Color RegionColor(int rg)
        {
            // Guards against a missing colossus definition before reading its colour.
            int def = MonsterDefs.ColossusId(rg - 1);
            return def >= 0 ? MonsterDefs.Get(def).fx : Color.white;
        }
        /// <summary>
        /// Takes a 1-based altar number and only ever raises Save.towerAltar. An automatic pass
        /// over an altar already saved returns silently. With manual set, the toast, effects, sound
        /// and save still play for a lower or equal altar.
        /// </summary>
        void MemorizeAltar(int k, bool manual)
        {
            if (k > Save.towerAltar) Save.towerAltar = k;
            else if (!manual) return; // já memorizado antes: não bipa a cada passada
            // The numeral is clamped to the first five entries of Roman.
            Toast("Altar da Ascensão " + Roman[Mathf.Clamp(k - 1, 0, 4)], "memorizado  •  a Pedra do Retorno, no pé da torre, traz você de volta aqui", C("ffe8a0"));
            if (player != null) { Vector3 p = player.transform.position; Fx.Pillar(p, C("ffe8a0"), 8f, 1.2f, 0.8f); Fx.Ring(p, 0.4f, C("ffe8a0"), 32, 6f, 0.2f, 0.25f, 0.5f); }
            Sfx.Play(Snd.Rune, 0.7f, 1.2f);
            WorldSave.Save();
        }
        void UseReturnStone()
        {
            // The saved altar is clamped to the altars that exist. Zero means none has been
            // reached yet.
            int k = Mathf.Clamp(Save.towerAltar, 0, gen.fkAltars.Count); // volta ao último altar memorizado
            if (k <= 0) { Toast("Pedra do Retorno", "nenhum Altar da Ascensão memorizado ainda: suba o caminho em caracol", new Color(0.8f, 0.85f, 1f)); return; }
            // Teleports 0.3 above altar k-1, the 0-based index of the last memorized altar.
            FkGo(gen.fkAltars[k - 1] + Vector3.up * 0.3f);
            Toast("Altar da Ascensão " + Roman[k - 1], "continue a subida daqui", C("ffe8a0"));
        }
        /// <summary>
        /// The cooldown uses Save.playTime, so it only counts down while the game is played.
        /// </summary>
        void DrinkLake()
        {
            if (player == null) return;
            if (Save.playTime < Save.lakeReadyAt)
            {
                // The remaining seconds are rounded up and shown as m:ss. For example, 125 seconds
                // becomes "2:05".
                int left = Mathf.CeilToInt(Save.lakeReadyAt - Save.playTime);
                Toast("Lago da Luz Eterna", "a água ainda brilha em você  •  de novo em " + (left / 60) + ":" + (left % 60).ToString("00"), C("8af0ff"));
                return;
            }
            // The blessing buffs last exactly as long as the cooldown, so they end as the next
            // drink becomes possible.
            const float cd = 600f; // 10 minutos entre goles
            Save.lakeReadyAt = Save.playTime + cd;
            player.hp = player.maxHp;
            player.Buff(Fighter.BuffStat.Damage, 0.15f, cd, "Bênção do Firmamento", C("8af0ff"));
            player.Buff(Fighter.BuffStat.Defense, 0.10f, cd, "Bênção do Firmamento", C("8af0ff"));
            Vector3 p = player.transform.position;
            Fx.Pillar(p, C("8af0ff"), 14f, 1.6f, 1f);
            Fx.Burst(p + Vector3.up, Color.white, 30, 6f, 0.14f, 0.8f, -2f, 0.6f);
            Sfx.Play(Snd.Glug, 0.8f);
            Sfx.Play(Snd.Rune, 0.7f, 0.9f);
            Toast("Bênção do Firmamento", "+15% de dano e +10% de defesa por 10 minutos  •  vida cheia", C("8af0ff"));
            WorldSave.Save();
        }
        /// <summary>
        /// Sets towerTop first, so later throttled ticks in UpdateForgotten never call this again.
        /// </summary>
        void ReachTowerTop(Vector3 pp)
        {
            Save.towerTop = true;
            Fx.Banner("JARDIM DO FIRMAMENTO", "você venceu a Torre!  •  beba do Lago da Luz Eterna", new Color(1f, 0.92f, 0.55f), 4f);
            Fx.Flash(Color.white, 0.5f);
            Sfx.Play(Snd.Victory, 1f, 1.1f);
            // The reward is 3000 gold, 5 of material 18 and a level-50 Celestial rune.
            Save.gold += 3000;
            Save.mats[18] += 5; // Celestium
            GiveItem(ItemGen.Rune(rng, 50, Rarity.Celestial), pp, false);
            Fx.Text("+3000 Ygras  •  +5 Celestium", pp + Vector3.up * 3f, Gui.Accent, 0.7f, 2f);
            AddChat("Sistema", "Você chegou ao topo da Torre do Firmamento! Recompensa: runa celestial, 3000 Ygras e 5 Celestium.", new Color(1f, 0.9f, 0.5f));
            WorldSave.Save();
        }

        // o spot é a Corrupção Ancestral da região onde o jogador está agora?
        bool InColossusRegion(SpawnSpot s, Vector3 pp)
        {
            int rg = MonsterDefs.Get(s.def).colossus;
            return rg >= 0 && WorldGen.FKRegion(pp.x, pp.z) == rg + 1;
        }
        /// <summary>
        /// Adds to the list the indices of colossus spawn spots within flat radius r of pp,
        /// skipping indices already in it.
        /// </summary>
        void AddColossusSpots(Vector3 pp, float r, List<int> into)
        {
            if (gen == null || gen.colossi.Count == 0) return;
            // This loop relies on the colossus spots being the last gen.colossi.Count entries of
            // gen.spawns. For example, with 40 spawns and 5 colossi, only indices 35 to 39 are
            // checked.
            for (int i = Mathf.Max(0, gen.spawns.Count - gen.colossi.Count); i < gen.spawns.Count; i++)
                if (!into.Contains(i) && Combat.Flat(gen.spawns[i].pos - pp).sqrMagnitude < r * r) into.Add(i);
        }
        // anuncia uma vez a Corrupção Ancestral que acabou de despertar
        void AnnounceColossus(Fighter f)
        {
            // colAnnounced holds the last fighter announced, so repeated calls for the same
            // fighter do nothing. A different colossus replaces it and is announced.
            if (f == colAnnounced || f == null || f.monsterDef == null) return;
            colAnnounced = f;
            MonsterDef def = f.monsterDef;
            // The place name is blank when the colossus index falls outside ColossusPlaces.
            string place = def.colossus >= 0 && def.colossus < WorldGen.ColossusPlaces.Length ? WorldGen.ColossusPlaces[def.colossus] : "";
            Fx.Banner("UMA CORRUPÇÃO ANCESTRAL DESPERTOU!", def.name.ToUpperInvariant() + "  •  " + place + "  •  " + ColossiDone + "/5 eliminadas", def.fx, 4.5f);
            Toast(def.name, "Corrupção Ancestral  •  " + place + "  •  luta em toda a região dela: chame seus amigos!", def.fx);
            Sfx.Play(Snd.Gong, 0.9f, 0.45f);
            AddChat("Sistema", def.name + " despertou em " + place + "! As Corrupções Ancestrais são fontes de energia corrupta e os inimigos mais difíceis do jogo: vá em grupo.", def.fx);
        }
        // a Grande Fratura: faixa de rachaduras brilhantes no chão, cristais do vazio e partículas
        void BuildGreatFracture()
        {
            // Builds the fracture only in realm 0, and never in batch mode, where nothing is
            // rendered.
            if (gen == null || gen.realm != 0 || Application.isBatchMode) return;
            // The fixed seed gives the same fracture every load. Changing the number or order of
            // rd calls below shifts every crystal.
            System.Random rd = new System.Random(777);
            float R(float lo, float hi) { return lo + (float)rd.NextDouble() * (hi - lo); }
            CorruptCrackMesh mesh = new CorruptCrackMesh();
            GameObject holder = new GameObject("GrandeFratura");
            holder.transform.SetParent(root, false);
            List<Vector3> crystals = new List<Vector3>();
            List<Vector3> energy = new List<Vector3>();
            List<GreatFracture.Pt> pts = GreatFracture.Points;
            for (int i = 0; i < pts.Count; i++)
            {
                GreatFracture.Pt pt = pts[i];
                Vector2 c = pt.p;
                float w = pt.w;
                Vector2 side = new Vector2(-pt.dir.y, pt.dir.x);
                // The fracture is crossed by strips spaced 1.1 apart from its centre line. For
                // example, w = 3 gives n = 3, so offsets run from -3.3 to 3.3, all inside the
                // limit of w + 0.5 = 3.5.
                int n = Mathf.Max(1, Mathf.CeilToInt(w / 1.1f));
                for (int o = -n; o <= n; o++)
                {
                    float off = o * 1.1f;
                    if (Mathf.Abs(off) > w + 0.5f) continue;
                    Vector2 q = c + side * off;
                    // s is the distance from the centre as a fraction of the width, floored at 0.6
                    // so thin points don't divide by almost nothing.
                    float s = Mathf.Abs(off) / Mathf.Max(0.6f, w);
                    // The height is the highest ground under the four diagonal corners 1.2 away,
                    // which roughly covers the quad's size. This keeps the quad from sinking into
                    // slopes.
                    float y = Mathf.Max(Mathf.Max(gen.Ground(q.x - 1.2f, q.y - 1.2f), gen.Ground(q.x + 1.2f, q.y + 1.2f)), Mathf.Max(gen.Ground(q.x - 1.2f, q.y + 1.2f), gen.Ground(q.x + 1.2f, q.y - 1.2f)));
                    // V captures y by reference, so it uses the raised height set two lines below.
                    Vector3 V(Vector2 v) { return new Vector3(v.x, y, v.y); }
                    // Bands run from the bright core (3, s under 0.22) to the dark rim (0, s of
                    // 0.8 and above). For example, with w = 3, the offset 1.1 gives s ≈ 0.37,
                    // which is band 2.
                    int band = s < 0.22f ? 3 : s < 0.5f ? 2 : s < 0.8f ? 1 : 0;
                    bool alt = ((i / 3 + o * 7) & 1) == 0;
                    Color col = band == 3 ? (alt ? C("") : C("")) : band == 2 ? (alt ? C("") : C("8a3aff")) : band == 1 ? C("") : C("1a0626");
                    // Brighter bands sit slightly higher and odd points get an extra 0.004, so
                    // overlapping quads don't fight for the same depth.
                    y += 0.05f + band * 0.015f + (i & 1) * 0.004f;
                    Vector2 along = pt.dir * 1.2f;
                    Vector2 across = side * 0.58f;
                    // Each quad is 2.4 along the fracture and 1.16 across. That is wider than the
                    // 1.1 spacing, so neighbouring strips overlap with no gaps.
                    mesh.Quad(V(q - along - across), V(q + along - across), V(q + along + across), V(q - along + across), col);
                }
                // Energy particles are placed at every ninth point, and only on depth-0 points.
                if (pt.depth == 0 && i % 9 == 0) energy.Add(new Vector3(c.x, gen.Ground(c.x, c.y), c.y));
                // Only wide points can spawn a crystal, with a 6% chance. It sits 0.5 to 2.5
                // beyond the edge, on a random side.
                if (w > 2.5f && rd.NextDouble() < 0.06)
                {
                    Vector2 cp = c + side * (w + R(0.5f, 2.5f)) * (rd.NextDouble() < 0.5 ? -1f : 1f);
                    crystals.Add(new Vector3(cp.x, gen.Ground(cp.x, cp.y), cp.y));
                }
            }
            Shader glow = Resources.Load<Shader>("RennemexVertexGlow");
            // When the shader is not found, null is passed on to CorruptCrackMat.
            Material mat = glow != null ? new Material(glow) { hideFlags = HideFlags.HideAndDontSave } : null;
            mesh.Build(holder.transform, "Rachadura", CorruptCrackMat(mat));
            foreach (Vector3 cp in crystals)
            {
                Transform pv = VoxelFactory.Pivot(holder.transform, cp, "CristalDoVazio");
                pv.localRotation = Quaternion.Euler(R(-22f, 22f), R(0f, 360f), R(-22f, 22f));
                float sz = R(2.5f, 7f);
                VoxelFactory.Cube(pv, new Vector3(0f, sz * 0.4f, 0f), new Vector3(sz * 0.28f, sz * 0.8f, sz * 0.28f), C(""), true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(pv, new Vector3(0f, sz * 0.88f, 0f), new Vector3(sz * 0.16f, sz * 0.3f, sz * 0.16f), C(""), true, false, false, "v").transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
                VoxelFactory.Cube(pv, new Vector3(0f, 0.15f, 0f), new Vector3(sz * 0.42f, 0.4f, sz * 0.42f), C(""), true, false, false, "v");
            }
            // Removes every collider under the holder, so the crystals and cracks never block
            // movement.
            foreach (Collider col in holder.GetComponentsInChildren<Collider>()) Destroy(col);
            for (int k = 0; k < energy.Count; k++)
            {
                GameObject fx = new GameObject("EnergiaDaFratura");
                fx.transform.SetParent(holder.transform, false);
                fx.transform.position = energy[k] + Vector3.up * 2f;
                VoidParticles(fx.transform, 7f, 4f, 7f, 0.35f, 1.1f);
            }
        }
        // Casco real da Corrupção a partir das malhas visíveis: hitTall = topo mais alto acima dos
        // pés; hitHalfLen = alcance horizontal para a frente, descontada metade do raio do corpo.
        static void MeasureColossusHitbox(Fighter f)
        {
            if (f.model == null || f.model.root == null) return;
            Transform root = f.model.root;
            Quaternion inv = Quaternion.Inverse(root.rotation);
            Vector3 pos = f.transform.position;
            float tall = 0f, fwd = 0f; bool any = false;
            foreach (MeshRenderer mr in root.GetComponentsInChildren<MeshRenderer>(true))
            {
                Bounds wb = mr.bounds;
                // Empty bounds are skipped, so they can't pull the result toward the origin.
                if (wb.size.sqrMagnitude < 0.0001f) continue;
                Vector3 lo = wb.min, hi = wb.max;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
                    // Turns each corner into the model root's local space, so l.z is the distance
                    // along the root's forward axis.
                    Vector3 l = inv * (c - root.position);
                    tall = Mathf.Max(tall, c.y - pos.y);
                    // The absolute value means the rear reaches as far as the front.
                    fwd = Mathf.Max(fwd, Mathf.Abs(l.z));
                    any = true;
                }
            }
            // With no measurable mesh, the existing hitbox values are kept.
            if (!any) return;
            f.hitTall = Mathf.Max(f.bodyRadius * 2f, tall);
            // For example, a forward reach of 10 with a body radius of 4 gives 10 × 0.9 − 4 × 0.5
            // = 7. A negative result is clamped to 0.
            f.hitHalfLen = Mathf.Max(0f, fwd * 0.9f - f.bodyRadius * 0.5f);
        }
        /// <summary>
        /// Applies only to colossus monsters. The hitbox and the look are applied on every peer,
        /// but the intro timing and ground effects only when owner is true.
        /// </summary>
        void DecoratePrimordial(Fighter f, bool owner)
        {
            if (f == null || f.monsterDef == null || f.monsterDef.colossus < 0) return;
            MeasureColossusHitbox(f);
            // The effect radius is never below 6. The aura is attached once, guarded by its
            // child's name.
            float r = Mathf.Max(6f, f.monsterDef.radius);
            if (f.transform.Find("AuraDoVazio") == null) AttachCorruptAura(f.transform, r * 1.4f);
            if (owner) CorruptVfx.IntroAt = Time.time;
            CorruptVfx.AttachBossLook(f, owner);
            if (!owner || Application.isBatchMode) return;
            // The rift and crack are placed on the ground under the boss, not at its body height.
            Vector3 g = f.transform.position; g.y = gen.Ground(g.x, g.z);
            CorruptVfx.Rift(g + Vector3.up * 0.3f, r * 2.4f, r * 1.3f, 0.5f, 1.4f, 0.7f, CorruptVfx.Purple, true);
            CorruptVfx.Crack(g, r * 1.6f, CorruptVfx.Purple, 10f);
        }
        // Chegada de uma Corrupção Ancestral: pilar, flash, tremor, gongo e a aterrissagem
        void ColossusArrival(SpawnSpot s, MonsterDef def)
        {
            Vector3 g = s.pos;
            Fx.Pillar(g, def.fx, 60f, 8f, 1.8f);
            Fx.Flash(def.fx, 0.35f);
            Fx.Shake(1.6f, 1f);
            Sfx.Play(Snd.Gong, 1f, 0.5f);
            Sfx.Play(Snd.UltBoom, 0.9f, 0.5f);
            StartCoroutine(BossLanding(g, def.fx, 0.6f, 18f));
        }
        void OnColossusDefeated(MonsterDef d)
        {
            // Each colossus owns one bit of Save.colossi. The index is clamped to 0 to 4.
            int bit = 1 << Mathf.Clamp(d.colossus, 0, 4);
            // First-kill is checked before the bit is set. ColossiDone is read after, so the count
            // includes this kill.
            bool first = (Save.colossi & bit) == 0;
            Save.colossi |= bit;
            int done = ColossiDone;
            string nm = MonsterDefs.ColossusShort[Mathf.Clamp(d.colossus, 0, 4)];
            Fx.Banner(nm.ToUpperInvariant() + " FOI PURIFICADA!", "Corrupção Ancestral  •  " + done + "/5 eliminadas", d.fx, 4.5f);
            Fx.Flash(Color.white, 0.7f);
            Fx.SlowMo(2f);
            Sfx.Play(Snd.Victory, 1f, 0.85f);
            // The gold reward is paid on every kill. The orb message and the all-five toast come
            // only on a first kill.
            Save.gold += SailboatPrice;
            if (first)
            {
                AddChat("Sistema", "Um orbe acendeu no Jardim do Firmamento: " + nm + " foi derrotado (" + done + "/5).", d.fx);
                if (done >= 5 && Save.colossusQuest == 1) Toast("AS CINCO CORRUPÇÕES FORAM PURIFICADAS", "volte à Guardiã Lunara (salão do Castelo do Firmamento)", C("ffe8a0"));
            }
            RefreshColossusOrbs();
        }

        // Recompensa da Corrupção Ancestral: Celestial sempre, Mítica por vezes, e durante a
        // missão final uma peça do Conjunto Primordial para a arma atual.
        void DropColossusLoot(MonsterDef d, int L, Vector3 pos)
        {
            // About 40% of the guaranteed Celestial drops are forced to be a weapon. Otherwise the
            // type is left open.
            ItemType? type = rng.NextDouble() < 0.4 ? ItemType.Weapon : (ItemType?)null;
            // The item level is never below 50.
            DropItem(ItemGen.Equipment(rng, Mathf.Max(L, 50), Rarity.Celestial, type, false, false), pos);
            if (rng.NextDouble() < 0.35) DropItem(ItemGen.Equipment(rng, Mathf.Max(L, 50), Rarity.Mythic, null, false, false), pos);
            // Only in quest stage 2 is there a 12% chance of a set piece of item type 0 to 4,
            // matched to the current weapon.
            if (Save.colossusQuest == 2 && rng.NextDouble() < 0.12)
                DropItem(ItemGen.ColossusPiece(rng, (ItemType)rng.Next(0, 5), Save.weapon), pos);
            // Gives 6 to 10 of material 18 and 4 to 8 of material 17, since rng.Next(5) returns 0
            // to 4.
            int ember = 6 + rng.Next(5);
            int crystal = 4 + rng.Next(5);
            Save.mats[18] += ember;
            Save.mats[17] += crystal;
            Fx.Text("+" + ember + " Celestium  •  +" + crystal + " Estrelita", pos + Vector3.up * 3.4f, Materials.Colors[18], 0.65f, 1.8f);
        }
        /// <summary>
        /// The dialog is picked by quest stage: 0 offers the quest, 1 shows progress and, at five
        /// kills, the reward, and any later stage offers the weapon picks still owed.
        /// </summary>
        void OpenGuardian()
        {
            Dialog d = new Dialog { title = "Guardiã Lunara", color = new Color(0.7f, 0.9f, 1f) };
            // st is taken when the dialog opens. The accept banner uses this value, not a fresh
            // count.
            int st = ColossiDone;
            if (Save.colossusQuest == 0)
            {
                d.text = "Viajante... faz séculos que ninguém pisa no Reino Corrompido.\n"
                       + "Este santuário foi erguido pela Raça Primordial para salvar o mundo da corrupção.\n"
                       + "Nas cinco pontas desta ilha pulsam as Corrupções Ancestrais: fontes imensas de energia corrupta que alimentam o poder do Rei Fraturado.\n"
                       + "Elimine cada uma das cinco (uma de cada) e eu te entrego o que restou do tesouro dos Primordiais: o <color=#8af0ff>Conjunto Primordial</color> (armadura Celestial de nível 50), <color=#8af0ff>3 armas Primordiais</color> à sua escolha e o título de <color=#ffb84a>Guardião Celestial</color>.\n"
                       + "<color=#ff8a80>Elas são os inimigos mais fortes que existem. Não vá sozinho.</color>";
                d.Add("Aceitar: As Cinco Corrupções", () => {
                    // Accepting moves the quest to stage 1 and closes the dialog.
                    Save.colossusQuest = 1;
                    if (Save.legendQuest == 1) AddChat("Sistema", "História Ancestral: etapa 2 de 2  •  elimine cada uma das Cinco Corrupções Ancestrais.", LegendGold);
                    dialog = null; Fx.Banner("NOVA MISSÃO", "As Cinco Corrupções Ancestrais  •  " + st + "/5", C("ffe8a0"), 3f); Sfx.Play(Snd.Gong, 0.7f); WorldSave.Save();
                }).F();
                d.Add("Sobre a Torre", OpenTowerLore);
                d.Add("Até logo", () => dialog = null);
            }
            else if (Save.colossusQuest == 1)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("As Corrupções que ainda pulsam (" + st + "/5 eliminadas):\n");
                for (int i = 0; i < 5; i++)
                {
                    // Lists each of the five colossi, checked or pending by its bit, with "?" when
                    // its definition is missing.
                    bool done = (Save.colossi & (1 << i)) != 0;
                    int did = MonsterDefs.ColossusId(i);
                    sb.Append(done ? "<color=#7aff9a>✔ " : "<color=#ffb0a0>• ").Append(did >= 0 ? MonsterDefs.Get(did).name : "?").Append("  -  ").Append(WorldGen.ColossusPlaces[i]).Append("</color>\n");
                }
                sb.Append(st >= 5 ? "\nAs fontes corruptas foram purificadas. Aqui está o seu tesouro." : "\nSiga os caminhos de pedra que saem da torre: cada um leva até uma das pontas.");
                d.text = sb.ToString();
                if (st >= 5) d.Add("Receber o Conjunto Primordial", GiveLegendReward).F();
                d.Add("Sobre a Torre", OpenTowerLore);
                d.Add("Até logo", () => dialog = null);
            }
            else
            {
                d.text = "Os cinco orbes brilham no Jardim do Firmamento graças a você, Guardião Celestial.\n"
                       + "Mas a corrupção do Rei Fraturado volta a alimentá-las de tempos em tempos... e às vezes ainda deixam cair peças do Conjunto Primordial.";
                if (Save.legendWeapons > 0) d.Add("Escolher as armas Primordiais (" + Save.legendWeapons + ")", OpenLegendPick).F();
                d.Add("Sobre a Torre", OpenTowerLore);
                d.Add("Até logo", () => dialog = null);
            }
            dialog = d;
        }
        void OpenTowerLore()
        {
            Dialog d = new Dialog { title = "Torre do Firmamento", color = new Color(0.8f, 0.92f, 1f) };
            d.text = "A torre sobe do telhado deste castelo e toca o céu. Não há escada: só pedras flutuando.\n"
                   + "O caminho começa do lado de fora da muralha norte, sobe até o telhado e depois gira em caracol em volta da torre.\n"
                   + "Lá em cima ficam o Jardim do Firmamento e o Lago da Luz Eterna, de onde sai o feixe de luz.\n"
                   + "Pise nos Altares da Ascensão no caminho: se cair, a Pedra do Retorno (lá fora, ao norte) te leva de volta ao último altar.\n"
                   + "<color=#ffb0a0>Os ventos da torre derrubam quem tenta voar.</color>  (V alterna a câmera 3D, que ajuda nos pulos)";
            // "Back" rebuilds the guardian dialog, so it reflects the current quest stage.
            d.Add("Voltar", OpenGuardian);
            d.Add("Até logo", () => dialog = null);
            dialog = d;
        }
        void DrawColossusQuest()
        {
            if (player == null || gen == null || gen.realm != 0 || inSky) return;
            // The tracker hides once legendQuest reaches 1. Before that it shows during stage 1,
            // or during stage 0 while the player is in the Forgotten zone.
            if (Save.legendQuest >= 1) return;
            bool forGuard = Save.colossusQuest == 1;    // missão das cinco ativa
            bool inZone = Save.colossusQuest == 0 && curZone == Zone.Forgotten;
            if (!forGuard && !inZone) return;
            // A 340×92 panel pinned to the right edge, under the other quest tracker.
            Rect r = new Rect(Gui.W - 352, QuestTrackerBottom, 340, 92);
            Gui.Box(r, Gui.Panel);
            Gui.Text(new Rect(r.x + 14, r.y + 8, r.width - 28, 22), "MISSÃO CELESTIAL", 15, C("8af0ff"), TextAnchor.UpperLeft, 1);
            Vector3 pp = player.transform.position;
            if (inZone)
            {
                Gui.Text(new Rect(r.x + 14, r.y + 32, r.width - 28, 24), "Fale com a Guardiã Lunara", 17, Color.white, TextAnchor.UpperLeft, 2);
                Vector2 gv = WorldGen.FKGuardian;
                Gui.Text(new Rect(r.x + 14, r.y + 60, r.width - 28, 22), Direction(pp, new Vector3(gv.x, 0f, gv.y)), 15, Gui.Electric, TextAnchor.UpperLeft, 2);
            }
            else
            {
                int st = ColossiDone;
                Gui.Text(new Rect(r.x + 14, r.y + 30, r.width - 28, 24), "As Cinco Corrupções  " + st + "/5", 18, Color.white, TextAnchor.UpperLeft, 2);
                Vector3 tgt; string lab;
                // With all five done it points back to the guardian. Otherwise it starts at the
                // island centre with a blank label.
                if (st >= 5) { Vector2 gv = WorldGen.FKGuardian; tgt = new Vector3(gv.x, 0f, gv.y); lab = "Volte à Guardiã Lunara"; }
                else
                {
                    tgt = FKCenter3; lab = ""; float best = float.MaxValue;
                    // Picks the nearest colossus not yet defeated, by squared flat distance. If
                    // all are done or unknown, the centre and the blank label stay.
                    for (int i = 0; i < gen.colossi.Count; i++)
                    {
                        int did = MonsterDefs.Get(gen.colossi[i].def).colossus;
                        if (did < 0 || (Save.colossi & (1 << did)) != 0) continue;
                        float d2 = Combat.Flat(gen.colossi[i].pos - pp).sqrMagnitude;
                        if (d2 < best) { best = d2; tgt = gen.colossi[i].pos; lab = MonsterDefs.ColossusShort[did] + "  -  " + gen.colossi[i].place; }
                    }
                }
                Gui.Text(new Rect(r.x + 14, r.y + 52, r.width - 28, 20), lab, 14, new Color(1f, 1f, 1f, 0.8f), TextAnchor.UpperLeft, 2);
                Gui.Text(new Rect(r.x + 14, r.y + 70, r.width - 28, 20), Direction(pp, tgt), 14, Gui.Electric, TextAnchor.UpperLeft, 2);
            }
        }
        /// <summary>
        /// Clears dive, boat, dungeon, sky and summoned-sword state before moving the player, so no
        /// mode survives the teleport.
        /// </summary>
        void FkGo(Vector3 p)
        {
            dialog = null;
            if (diving) ExitDive(false);
            if (onBoat) TryDisembark();
            // If disembarking left the player on the boat, the boat state is cleared by hand and
            // movement is turned back on.
            if (onBoat) { onBoat = false; player.frozen = false; if (player.cc != null) player.cc.enabled = true; }
            if (inDungeon) LeaveDungeon(false);
            if (inSky) GoSky(false);
            if (mySword != null) DismissSword(false);
            // Asks the generator for the area within 60 of the target before the teleport.
            gen.EnsureArea(p, 60f);
            player.Teleport(p);
            if (CameraRig.I != null) { CameraRig.I.SnapTo(p + Vector3.up, CameraRig.I.followDist); CameraRig.I.follow = player.transform; }
            // The destination is recorded as lastLandPos.
            lastLandPos = p;
        }
        // chão sob o ponto, ajustado para um lugar seguro e livre de paredes
        Vector3 FkGround(Vector3 p) { p.y = gen.Ground(p.x, p.z) + 0.4f; return SafeSpot(p); }
    }
}
