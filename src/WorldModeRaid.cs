/*
 * Runs the raid instance: each frame it drives boss phase banners by HP fraction, feeds the raid
 * atmosphere with the player's cell, wing, ceiling and a dread level, and on the raid owner alone
 * activates rooms and completes the raid. Completion marks the raid cleared, spawns a soul chest
 * interactable whose one-shot loot closure pays out items, gold, materials and XP, and places a
 * return portal. The minimap is a point-filtered texture built once from the floor grid, drawn as
 * a window centred on the player with fighter and interactable markers. Decoration pushes boxes
 * through RdBox into four lists (plain or stone, below or above a split height) that exist only
 * during DecorateRaidDread, which meshes them and then attaches RaidAtmos. ClearRaidInstance
 * resets this shared state between raids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // ------------- Catacumbas da Raid -------------
        void UpdateRaid()
        {
            // Nothing runs outside a raid or before the player exists.
            if (!inRaid || player == null) return;
            UpdateRaidShrines();
            // Prefers raidBoss and otherwise falls back to the shared boss field, but only when
            // its definition id passes IsRaidFinalBoss; this local shadows the field for the rest
            // of the method.
            var boss = raidBoss != null ? raidBoss : (this.boss != null && this.boss.monsterDef != null && IsRaidFinalBoss(this.boss.monsterDef.id) ? this.boss : null);
            if (boss != null && boss.IsAlive)
            {
                // raidPhaseShown latches each threshold so every banner fires once; the checks are
                // sequential, so one hit crossing several thresholds fires each remaining phase in
                // order within the same frame.
                float frac = boss.HpFrac;
                // The ice boss has two thresholds, 0.6 and NarrOut, and only shows banners with no
                // phase-shift call.
                if (IceRaid)
                {
                    // chefão do Inverno: uma fase de gelo e uma de fúria — automático no limiar
                    if (raidPhaseShown < 1 && frac < 0.6f)
                    {
                        raidPhaseShown = 1;
                        Fx.Banner("O INVERNO DESPERTA", "avalanches e investidas: leiam os avisos no chão", VoxelFactory.Hex("8ae8ff"), 2.4f);
                    }
                    if (raidPhaseShown < 2 && frac < NarrOut)
                    {
                        raidPhaseShown = 2;
                        Fx.Banner("O REI DO INVERNO ENFURECE", "avisos mais rápidos e mecânicas em dobro", new Color(0.6f, RiftClose, 1f), GainLife);
                    }
                }
                else
                {
                    // Morthak: 3 trocas de fase pelo HP
                    if (raidPhaseShown < 1 && frac < RollTime)
                    {
                        raidPhaseShown = 1;
                        Fx.Banner("FASE 2  •  O PAVOR", "Morthak grita, amaldiçoa, drena almas e abre os Portões da Morte", VoxelFactory.Hex("b46bff"), 3f);
                        NecroPhaseShift(boss, 2);
                    }
                    if (raidPhaseShown < 2 && frac < 0.35f)
                    {
                        raidPhaseShown = 2;
                        Fx.Banner("FASE 3  •  A FÚRIA DO NECROMANTE", "sombras, raios da morte e tudo em dobro: fiquem atentos aos avisos", new Color(1f, NarrOut, NarrIn), 3.2f);
                        NecroPhaseShift(boss, 3);
                    }
                    if (raidPhaseShown < 3 && frac < 0.15f)
                    {
                        raidPhaseShown = 3;
                        Fx.Banner("FASE FINAL  •  O FIM DE TODAS AS ALMAS", "a arena se fecha e a tempestade de almas cai: fiquem perto dele e não parem", new Color(1f, 0.2f, 0.6f), RippleSpeed);
                        NecroPhaseShift(boss, 4);
                    }
                }
            }
            // raidAtmos only exists after DecorateRaidDread has run and is nulled by
            // ClearRaidInstance.
            if (raidAtmos != null)
            {
                Vector3 pp = player.transform.position;
                var pc = RCell(pp);
                raidAtmos.focus = pp;
                // Wing and ceiling are only refreshed while the player stands on a floor cell, so
                // off-grid positions keep the last values.
                if (RFl(pc.x, pc.y))
                {
                    raidAtmos.wing = WingAt(pc.x, pc.y); // névoas/ossos da cor da asa
                    raidAtmos.ceilY = CurRaidY + RaidCeilAt(pc.x, pc.y);
                }
                // Hall membership uses flat distance to the boss hall, with a radius of 100 in the
                // heroic case and 60 otherwise.
                bool inHall = Combat.Flat(pp - raidBossHall).magnitude < (rHero ? 100f : 60f);
                bool bossAlive = inHall && boss != null && boss.IsAlive;
                float bf = bossAlive ? boss.HpFrac : 1f;
                raidAtmos.bossHall = inHall;
                // enr and pvr mirror the phase thresholds above, giving dread 0.5 before the first
                // phase, 0.75 after it and 1 past the second; outside the hall or with no living
                // boss dread is 0.
                float enr = IceRaid ? 0.6f : RollTime, pvr = IceRaid ? NarrOut : 0.35f;
                raidAtmos.dread = bossAlive ? (bf < pvr ? 1f : bf < enr ? 0.75f : 0.5f) : 0f;
                raidAtmos.enraged = bossAlive && bf < pvr;
            }
            // Room activation and completion are decided on the owner only.
            if (!RaidOwnerIsMe) return;
            // Throttles ActivateRaidRooms to once every 0.5 seconds.
            raidCheckTimer -= Time.deltaTime;
            if (raidCheckTimer <= 0f)
            {
                raidCheckTimer = 0.5f;
                ActivateRaidRooms();
            }
            // Completion needs the boss to have been spawned first; a null raidBoss counts as
            // dead, and raidCleared stops repeat calls.
            if (raidBossSpawned && !raidCleared && (raidBoss == null || !raidBoss.IsAlive))
                RaidComplete();
        }

        /// <summary>
        /// Idempotent through raidCleared; requires dungeonRoot because the chest and portal are
        /// parented to it.
        /// </summary>
        void RaidComplete()
        {
            // Morthak vencido: recompensas boas + baú das almas + portal de volta à superfície
            if (raidCleared || dungeonRoot == null) return;
            raidCleared = true;
            // The clear is counted before the ice branch, so both raid kinds increment it.
            Save.dungeonClears++;
            if (IceRaid) { IceRaidComplete(); return; }
            ChronOnRaid();
            // Captured by the chest and portal closures, so loot follows the difficulty at
            // completion time.
            bool hero = InstHeroic;
            Fx.Banner(hero ? "RAID HEROICA CONCLUÍDA!" : "RAID CONCLUÍDA!", hero ? "Morthak caiu — abram o baú das almas e o Baú Heroico" : "Morthak caiu — abra o baú das almas", Gui.Accent, GalHoldY);
            Sfx.Play(Snd.Victory);
            // The chest sits 4 units along +z from the boss hall centre, snapped to the current
            // raid floor height.
            var chestPos = raidBossHall + new Vector3(0f, 0f, 4f); chestPos.y = CurRaidY;
            var chest = VoxelFactory.Pivot(dungeonRoot, chestPos, "SoulChest");
            VoxelFactory.Cube(chest, new Vector3(0f, 0.55f, 0f), new Vector3(2f, NormDmg, 1.3f), VoxelFactory.Hex("2a1a3e"));
            VoxelFactory.Cube(chest, new Vector3(0f, 1.18f, 0f), new Vector3(2.1f, NarrOut, 1.4f), VoxelFactory.Hex("c9a24a"));
            VoxelFactory.Cube(chest, new Vector3(0f, RollTime, 0.66f), new Vector3(GlBallR, 0.4f, 0.05f), VoxelFactory.Hex("b46bff"), true, false, true);
            foreach (float sx in new[] { -0.85f, RiftClose })
                VoxelFactory.Cube(chest, new Vector3(sx, 0.6f, 0.66f), new Vector3(0.12f, 1f, 0.05f), VoxelFactory.Hex("c9a24a"));
            Fx.Pillar(chestPos, VoxelFactory.Hex("b46bff"), TunnelCeil, 1.6f, 2.5f);
            // available turns false once raidChestOpen is set, which keeps the loot closure from
            // running a second time.
            var ri = new Interactable
            {
                pos = chestPos,
                radius = 3f,
                prompt = "Abrir o baú das almas",
                available = () => !raidChestOpen,
                use = () =>
                {
                    raidChestOpen = true;
                    // Heroic raises the item level by 4.
                    int ilvl = PPolished + (hero ? 4 : 0);
                    // rng.Next(2) yields 0 or 1, so heroic drops 5 or 6 equipment pieces and
                    // normal 3 or 4.
                    int eqCount = hero ? 5 + rng.Next(2) : 3 + rng.Next(2);
                    for (int i = 0; i < eqCount; i++)
                    {
                        if (hero)
                        {
                            // The second argument is true for the first three heroic items; on the
                            // normal path the matching flag is true for the first two.
                            Rarity r = HeroRarity(ilvl, i < 3, true);
                            DropItem(ItemGen.Equipment(rng, ilvl, r, null, false, false), chestPos);
                        }
                        else
                        {
                            Rarity r = ItemGen.RollRarity(rng, ilvl, i < 2, true, false);
                            DropItem(ItemGen.Equipment(rng, ilvl, r, null, false, false), chestPos);
                        }
                    }
                    DropItem(ItemGen.BossSetPiece(rng, ilvl), chestPos);
                    // Always two runes; on the normal path only the first passes true to
                    // RollRarity.
                    for (int i = 0; i < 2; i++)
                        DropItem(ItemGen.Rune(rng, ilvl, hero ? HeroRarity(ilvl, true, true) : ItemGen.RollRarity(rng, ilvl, i == 0, true, false)), chestPos);
                    // Gold is 2500 plus rng.Next(SailboatPrice), multiplied by 2.5 when heroic and
                    // rounded; e.g. a roll of 400 gives 2900 normal or 7250 heroic.
                    int gold = Mathf.RoundToInt((2500 + rng.Next(SailboatPrice)) * (hero ? 2.5f : 1f));
                    Save.gold += gold;
                    // Essence is AscMax heroic or 12, and ore is 25 or 10 units of the type OreFor
                    // picks for the Ruins zone.
                    int ess = hero ? AscMax : 12, rownd = hero ? 25 : 10;
                    Save.mats[PStar] += ess;
                    int oreR = WorldGen.OreFor(Zone.Ruins, rng);
                    Save.mats[oreR] += rownd;
                    Fx.Text("+" + gold + " Ygras  +" + ess + " Essência Sombria  +" + rownd + " " + Materials.Names[oreR], chestPos + Vector3.up * GainLife, Gui.Accent, NormDmg, 3f);
                    Sfx.Play(Snd.Coin, 1f, 0.9f, 0.06f);
                    GainXp(Mathf.RoundToInt(6000f * (hero ? 2.5f : 1f)));
                    // Hides the chest model and persists the rewards immediately.
                    chest.gameObject.SetActive(false);
                    WorldSave.Save();
                },
            };
            // Also registered in dungeonInteract, which the minimap markers and RdNearInteract
            // read.
            interactables.Add(ri);
            dungeonInteract.Add(ri);
            if (hero)
            {
                // The heroic chest is placed 6 units to the side of the soul chest.
                MakeHeroChest(raidBossHall + new Vector3(6f, 0f, 4f), 27, true);
            }
            // The portal is 8 units along -z from the hall; the rift callback re-checks inDungeon
            // because the player may have left before it fires.
            MakeDungeonPortal(raidBossHall + new Vector3(0f, 0f, -8f), VoxelFactory.Hex("ffd37a"), "Voltar à superfície", () => {
                StartRift(() => { if (inDungeon) LeaveDungeon(true); }, RaidRift(raidKind));
            });
        }

        // ---------- Mapa/mini-mapa da Raid ----------
        void BuildRaidMap()
        {
            // Rebuilding destroys the previous texture first; HideAndDontSave textures are not
            // unloaded with scenes, so they must be destroyed explicitly.
            if (raidMap != null) Destroy(raidMap);
            raidMap = new Texture2D(RN, RN, TextureFormat.RGBA32, false);
            raidMap.filterMode = FilterMode.Point;
            raidMap.wrapMode = TextureWrapMode.Clamp;
            raidMap.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color32[RN * RN];
            // Colour for cells that are neither floor nor next to floor.
            var void_ = IceRaid ? new Color32(6, 10, (byte)PEmber, 255) : new Color32(8, 6, 12, 255);
            for (int z = 0; z < RN; z++) for (int x = 0; x < RN; x++)
            {
                int i = RI(x, z);
                // Floor cells use seed 0 of the floor colour, lightened toward white by NarrOut.
                if (rFloor[i]) px[i] = Color.Lerp(RaidFloorCol(x, z, 0), Color.white, NarrOut);
                else
                {
                    // A 4-neighbour test draws a one-cell wall outline around the floor.
                    bool near = RFl(x + 1, z) || RFl(x - 1, z) || RFl(x, z + 1) || RFl(x, z - 1);
                    px[i] = near ? (Color32)(IceRaid ? VoxelFactory.Hex("6a9ac0") : VoxelFactory.Hex("6a6276")) : void_;
                }
            }
            // Apply uploads the pixels to the GPU; without it the map stays blank.
            raidMap.SetPixels32(px);
            raidMap.Apply();
        }

        /// <summary>
        /// Returns false when there is nothing to draw, so the caller can use another minimap.
        /// </summary>
        bool DrawRaidMinimap(Rect r)
        {
            if (!inRaid || raidMap == null || player == null) return false;
            Vector3 pp = player.transform.position;
            // Maps world positions relative to the player so that 90 world units span the rect; z
            // is negated because GUI y grows downward, so a fighter 45 units east lands on the
            // right edge.
            Vector2 ToMap(Vector3 w)
            {
                Vector3 d = (w - pp) / 90f;
                return new Vector2(r.center.x + d.x * r.width, r.center.y - d.z * r.height);
            }
            var pc = RCell(pp);
            float span = 45f;
            // Shows a 45-cell window centred on the player's cell in normalized UV; Clamp wrap
            // keeps edges from tiling near the grid border.
            Rect uv = new Rect((pc.x - span / 2f) / RN, (pc.y - span / 2f) / RN, span / RN, span / RN);
            Gui.Rect(r, new Color(0.03f, 0.02f, 0.05f));
            GUI.DrawTextureWithTexCoords(r, raidMap, uv);
            foreach (var f in fighters)
            {
                // Skips null, dead and local-player entries, whose position is the centre marker.
                if (f == null || !f.IsAlive || f == player) continue;
                var m = ToMap(f.transform.position);
                if (!r.Contains(m)) continue;
                if (f.remotePlayer) Gui.Rect(new Rect(m.x - 4f, m.y - 4f, 8f, 8f), new Color(0.55f, RiftClose, 1f));
                else if (f.isMonster)
                {
                    // Marker size is 12 for bosses, 9 for monsters with at least 1000 HP and 5 for
                    // the rest.
                    float s = f.isBoss ? 12f : (f.monsterDef != null && f.monsterDef.hp >= 1000 ? 9f : 5f);
                    Gui.Rect(new Rect(m.x - s / 2f, m.y - s / 2f, s, s), f.isBoss ? new Color(0.8f, NarrOut, 1f) : new Color(1f, NarrOut, NarrOut));
                }
            }
            foreach (var ii in dungeonInteract)
            {
                var m = ToMap(ii.pos);
                if (r.Contains(m)) Gui.Rect(new Rect(m.x - 4f, m.y - 4f, 8f, 8f), Gui.Accent);
            }
            Gui.Rect(new Rect(r.center.x - 5f, r.center.y - 5f, 10f, 10f), Color.white);
            // The wing index is clamped to 0..3 before indexing CurWings; off-floor cells show the
            // raid's name.
            string lbl = RFl(pc.x, pc.y) ? CurWings[Mathf.Clamp(WingAt(pc.x, pc.y), 0, 3)] : (IceRaid ? "Tumba de Gelo" : "Catacumbas");
            // Non-owners see a waiting note until mob puppets arrive or the raid is cleared.
            if (!RaidOwnerIsMe && mobPuppets.Count == 0 && !raidCleared) lbl += " · aguardando o líder";
            Gui.Text(new Rect(r.x, r.y + 4f, r.width, SvmFogCell), lbl, 15, new Color(0.88f, 0.8f, 1f), TextAnchor.UpperCenter, FontStyle.Italic);
            DrawInstDiffTag(r);
            return true;
        }

        void ClearRaidInstance()
        {
            // Owned mobs are forgotten before the lists are cleared.
            foreach (var m in dungeonMonsters) { if (m != null) ForgetOwnedMob(m); }
            raidRooms.Clear(); raidSummons.Clear(); linkFrom.Clear(); raidShrines.Clear(); raidShrineFx.Clear(); raidShrineLit = -1; raidAtmos = null;
            if (raidMap != null) Destroy(raidMap);
            raidMap = null;
            // The shared boss field is only cleared when it points at the raid boss.
            if (raidBoss != null && boss == raidBoss) boss = null;
            raidBoss = null;
        }

        // ---------- Atmosfera de Raid ----------
        Material RaidStoneMat()
        {
            // Created lazily; if the shader is missing it returns the generic lit material without
            // caching, so the load is retried on each call.
            if (rdStoneMat == null)
            {
                var sh = Resources.Load<Shader>("RennemexRaidStone");
                if (sh == null) return gen.LitMat;
                rdStoneMat = new Material(sh) { name = "RaidStone" };
            }
            // _FloorY is set on every call because CurRaidY can differ between raids.
            rdStoneMat.SetFloat("_FloorY", CurRaidY);
            return rdStoneMat;
        }
        Material RaidGlowMat()
        {
            if (rdGlowMat == null)
            {
                var sh = Resources.Load<Shader>("RennemexRaidGlow");
                if (sh == null) return gen.GlowMat;
                rdGlowMat = new Material(sh) { name = "RaidGlow" };
            }
            return rdGlowMat;
        }

        /// <summary>
        /// The light graphics preset halves decoration density in DecorateRaidDread.
        /// </summary>
        static bool RdPerf => GfxPrefs.LightPreset;
        /// <summary>
        /// Deterministic integer hash of a cell and a salt; unchecked lets the multiplications wrap
        /// instead of throwing.
        /// </summary>
        static uint RdHash(int x, int z, int s) { unchecked { int h = x * 374761393 + z * 668265263 + s * -2048144777; h = (h ^ (int)((uint)h >> PHay)) * 1274126177; return (uint)(h ^ (int)((uint)h >> 16)); } }
        /// <summary>
        /// Keeps the low 24 bits and scales them into [0, 1).
        /// </summary>
        static float RdHashF(int x, int z, int s) { return (RdHash(x, z, s) & 0xFFFFFF) / (float)0x1000000; }
        /// <summary>
        /// Linear congruential step on rdS; the top 24 bits of the state become a float in [0, 1),
        /// and DreadEdges reseeds rdS per cell.
        /// </summary>
        float RdR() { rdS = rdS * 1664525u + 1013904223u; return (rdS >> 8) / (float)0x1000000; } // ordem idêntica em toda instância
        /// <summary>
        /// Stores the mode byte in the alpha channel in place of opacity.
        /// </summary>
        static Color32 RdGlow(Color c, byte mode)
        {
            Color32 s = c;
            s.a = mode;
            return s;
        }

        /// <summary>
        /// Scales RGB and forces alpha to 1.
        /// </summary>
        static Color RdMul(Color c, float k) { return new Color(c.r * k, c.g * k, c.b * k, 1f); }
        bool RdFl(Vector3 p) { var g = RCell(p); return RFl(g.x, g.y); }
        float RdCeil(Vector3 p) { var g = RCell(p); return RaidCeilAt(g.x, g.y); }
        /// <summary>
        /// Reserves a (2·rad+1)² square of cells in rdUsed so DreadEdges skips them; e.g. rad 1
        /// marks 9 cells, and cells outside the grid are ignored.
        /// </summary>
        void MarkRaidDecor(Vector3 p, int rad)
        {
            if (rFloor == null) return;
            var g = RCell(p);
            for (int z = -rad; z <= rad; z++)
                for (int x = -rad; x <= rad; x++)
                {
                    int cx = g.x + x, cz = g.y + z;
                    if (cx >= 0 && cz >= 0 && cx < RN && cz < RN) rdUsed.Add(RI(cx, cz));
                }
        }
        Color RaidFloorShade(int x, int z, float seed)
        {
            // escurece a borda do piso, mais forte em beco/canto
            Color c = RaidFloorCol(x, z, seed);
            // walls counts solid 4-neighbours; gaps counts open neighbours whose next cell outward
            // is solid; diagonals are only checked when no side wall exists.
            int walls = 0, gaps = 0, diag = 0;
            if (!RFl(x + 1, z)) walls++; else if (!RFl(x + 2, z)) gaps++;
            if (!RFl(x - 1, z)) walls++; else if (!RFl(x - 2, z)) gaps++;
            if (!RFl(x, z + 1)) walls++; else if (!RFl(x, z + 2)) gaps++;
            if (!RFl(x, z - 1)) walls++; else if (!RFl(x, z - 2)) gaps++;
            if (walls == 0) { if (!RFl(x + 1, z + 1)) diag++; if (!RFl(x - 1, z + 1)) diag++; if (!RFl(x + 1, z - 1)) diag++; if (!RFl(x - 1, z - 1)) diag++; }
            // Darkening factor: two or more walls 0.6, one wall 0.72, a diagonal corner 0.8, a
            // wall two cells away 0.88; e.g. a corridor cell walled east and west gets 0.6.
            float k = walls >= 2 ? 0.6f : walls == 1 ? 0.72f : diag > 0 ? 0.8f : gaps > 0 ? 0.88f : 1f;
            return k < 1f ? RdMul(c, k) : c;
        }
        void RdBox(Vector3 min, Vector3 max, Color32 col, bool glow = false, bool stone = false)
        {
            // While rdPortal is set, every box is diverted into it and the split is skipped.
            if (rdPortal != null) { rdPortal.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow }); return; }
            // Boxes are split at 10 units above the raid floor; one spanning 8 to 14 above it
            // becomes a low part 8–10 and an upper part 10–14.
            float split = CurRaidY + 10f;
            var low = stone ? rdStoneLow : rdLow;
            var up = stone ? rdStoneUp : rdUp;
            // The 0.01 tolerance keeps boxes touching the split from producing zero-height
            // slivers.
            if (max.y > split + 0.01f)
            {
                if (min.y < split - 0.01f) { low.Add(new WorldGen.Box { min = min, max = new Vector3(max.x, split, max.z), col = col, glow = glow }); min.y = split; }
                up.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow });
            }
            else low.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow });
        }
        /// <summary>
        /// Centres the box on c in x and z, with its base at the absolute height y.
        /// </summary>
        void RdAbs(Vector3 c, Vector3 size, float y, Color32 col, bool glow = false, bool stone = false)
        {
            RdBox(new Vector3(c.x - size.x * 0.5f, y, c.z - size.z * 0.5f), new Vector3(c.x + size.x * 0.5f, y + size.y, c.z + size.z * 0.5f), col, glow, stone);
        }
        // caixa junto à parede: a = avanço ao longo de A, inw = ao longo de I, y0 = altura de base
        void RdWall(Vector3 F, Vector3 A, Vector3 I, float a, float inw, float y0, float sa, float sh, float si, Color32 col, bool glow = false, bool stone = false)
        {
            Vector3 mid = F + A * a + I * inw;
            float dx = Mathf.Abs(A.x) * sa + Mathf.Abs(I.x) * si;
            float dz = Mathf.Abs(A.z) * sa + Mathf.Abs(I.z) * si;
            RdBox(new Vector3(mid.x - dx * 0.5f, CurRaidY + y0, mid.z - dz * 0.5f), new Vector3(mid.x + dx * 0.5f, CurRaidY + y0 + sh, mid.z + dz * 0.5f), col, glow, stone);
        }

        void DecorateRaidDread()
        {
            // Skipped in batch mode and without both root objects.
            if (Application.isBatchMode || dungeonRoot == null || dungeonUpper == null) return;
            rdLow = new List<WorldGen.Box>(); rdUp = new List<WorldGen.Box>();
            rdStoneLow = new List<WorldGen.Box>(); rdStoneUp = new List<WorldGen.Box>();
            rdPools = new RdPools();
            // Seeded from raidOwner so every client builds the same ceiling layout.
            var rnd = new System.Random(unchecked(9137 + (int)(raidOwner % 100000u)));
            float dn = RdPerf ? 0.5f : 1f;
            // sala ocupada por cada cell de piso (índice+1 no laço) — roda uma vez por raid
            var cellRoom = new short[RN * RN];
            for (int ri = 0; ri < raidRooms.Count; ri++)
            {
                var rm = raidRooms[ri];
                for (int z = -rm.hh; z <= rm.hh; z++)
                    for (int x = -rm.hw; x <= rm.hw; x++)
                    {
                        int cx = rm.c.x + x, cz = rm.c.y + z;
                        if (cx >= 0 && cz >= 0 && cx < RN && cz < RN)
                        {
                            int i = RI(cx, cz);
                            if (rFloor[i] && cellRoom[i] == 0) cellRoom[i] = (short)(ri + 1);
                        }
                    }
            }
            // The boss room is taken as the room at index RPath-1 and the entrance as room 0.
            var bossRoom = raidRooms[RPath - 1];

            DreadThroneHall(bossRoom);
            DreadEntrance(raidRooms[0]);
            DreadEdges(dn, cellRoom, bossRoom);
            DreadCeilings(rnd, dn);

            var gm = RaidGlowMat();
            var stm = RaidStoneMat();
            // Lower meshes go under dungeonRoot and upper meshes under dungeonUpper, the only
            // calls whose final argument is true.
            if (rdLow.Count > 0) WorldGen.BuildBoxMeshChunked(dungeonRoot, "RaidDread", rdLow, gen.LitMat, gm, false, CorruptDonutOuter, false);
            if (rdStoneLow.Count > 0) WorldGen.BuildBoxMeshChunked(dungeonRoot, "RaidDreadStone", rdStoneLow, stm, gm, false, CorruptDonutOuter, false);
            if (rdUp.Count > 0) WorldGen.BuildBoxMeshChunked(dungeonUpper.transform, "RaidDreadUp", rdUp, gen.LitMat, gm, false, CorruptDonutOuter, true);
            if (rdStoneUp.Count > 0) WorldGen.BuildBoxMeshChunked(dungeonUpper.transform, "RaidDreadStoneUp", rdStoneUp, stm, gm, false, CorruptDonutOuter, true);
            rdPools.Build(dungeonRoot, "RaidGlowPools");
            // The lists are released here, so RdBox can only run inside this method or while
            // rdPortal is set.
            rdLow = rdUp = rdStoneLow = rdStoneUp = null; rdPools = null;

            raidAtmos = dungeonRoot.gameObject.AddComponent<RaidAtmos>();
            // Receives every Light under the root, inactive ones included, the glow material and a
            // seed derived from raidOwner.
            raidAtmos.Init(dungeonRoot.GetComponentsInChildren<Light>(true), rdGlowMat, 7u + raidOwner);
        }
        /// <summary>
        /// Flat distance check against every interactable and the dungeon start.
        /// </summary>
        bool RdNearInteract(Vector3 p, float r)
        {
            float r2 = r * r;
            foreach (var ii in dungeonInteract) { Vector3 d = ii.pos - p; d.y = 0; if (d.sqrMagnitude < r2) return true; }
            Vector3 e = dungeonStart - p; e.y = 0; return e.sqrMagnitude < r2;
        }

        // a célula está na beira da sala?
        bool RdOnRoomRim(RaidRoom room, int x, int z) { return Mathf.Abs(x - room.c.x) == room.hw || Mathf.Abs(z - room.c.y) == room.hh; }

        /// <summary>
        /// Wings 1–3 have their own colour; 0 and any other value share the default.
        /// </summary>
        static Color RdCloth(int wing)
        {
            switch (wing) { case 3: return VoxelFactory.Hex("361a4e"); case 2: return VoxelFactory.Hex("1a2f52"); case 1: return VoxelFactory.Hex("24401f"); }
            return VoxelFactory.Hex("561519");
        }
        static Color RdRuneCol(int wing)
        {
            switch (wing) { case 3: return VoxelFactory.Hex("b46bff"); case 2: return VoxelFactory.Hex("8fd0ff"); case 1: return VoxelFactory.Hex("8aff4a"); }
            return VoxelFactory.Hex("ff6a3a");
        }

        // Objetos na borda do piso, com 5 células marcadas ao longo da parede após cada um.
        void DreadEdges(float density, short[] cellRoom, RaidRoom bossRoom)
        {
            int[] dxs = { 1, -1, 0, 0 }, dzs = { 0, 0, 1, -1 };
            // Per-cell chance threshold for placing a prop, scaled by density.
            float p = NarrOut * density;
            // A 3-cell margin keeps the ±2 neighbour lookups inside the grid.
            for (int z = 3; z < RN - 3; z++)
            {
                for (int x = 3; x < RN - 3; x++)
                {
                    int i = RI(x, z);
                    if (!rFloor[i] || rdUsed.Contains(i)) continue;
                    int open = -1;
                    // The first open side in the order +x, -x, +z, -z becomes the wall direction
                    // I.
                    for (int k = 0; k < 4; k++) if (!RFl(x + dxs[k], z + dzs[k])) { open = k; break; }
                    if (open < 0 || RdHashF(x, z, 1) > p) continue;
                    Vector3 cell = RW(x, z);
                    if (RdNearInteract(cell, 5f)) continue;
                    var I = new Vector3(dxs[open], 0f, dzs[open]); // para a parede
                    Vector3 S = cell + I, back = -I;
                    // A is the in-plane axis perpendicular to I, running along the wall.
                    var A = new Vector3(Mathf.Abs(I.z), 0f, Mathf.Abs(I.x)); // longitudinal
                    int ax = (int)A.x, az = (int)A.z;
                    // span holds when both along-wall neighbours are unreserved floor with solid
                    // wall on the same side, i.e. a straight 3-cell wall run.
                    bool span = RFl(x + ax, z + az) && RFl(x - ax, z - az)
                                && !RFl(x + ax + dxs[open], z + az + dzs[open]) && !RFl(x - ax + dxs[open], z - az + dzs[open])
                                && !rdUsed.Contains(RI(x + ax, z + az)) && !rdUsed.Contains(RI(x - ax, z - az));
                    int rmIdx = cellRoom[i] - 1;
                    bool isCorridor = rmIdx < 0;
                    var room = rmIdx >= 0 ? raidRooms[rmIdx] : null;
                    bool inRim = room != null && RdOnRoomRim(room, x, z);
                    // The boss area is the boss room itself or anything within 2·hw+2 of its
                    // centre.
                    bool isSaguao = room == bossRoom || Combat.Flat(RW(x, z) - bossRoom.center).magnitude < bossRoom.hw * 2f + 2f;
                    bool pillarStone = isCorridor || (isSaguao && Combat.Flat(RW(x, z) - bossRoom.center).magnitude > CorruptCrossL);
                    int wing = WingAt(x, z);
                    var fl = RaidFlameCol(wing); var rn = RdRuneCol(wing);
                    // Reseeding per cell makes the roll depend only on the cell, not on loop
                    // order.
                    rdS = RdHash(x, z, 9);
                    float roll = RdR();
                    var wcol = Color.Lerp(RaidWallCol(x + dxs[open], z + dzs[open]), Color.white, 0.06f);
                    // Without a straight run only small props are picked; rim cells and interior
                    // cells use separate tables, and the interior tail chooses by wing.
                    if (!span)
                    {
                        if (roll < 0.5f) DreadBones(S, A, back);
                        else if (roll < 0.75f) DreadCandles(S, A, back, fl, pillarStone);
                        else DreadCrack(S, A, back, pillarStone, rn);
                    }
                    else if (inRim)
                    {
                        if (roll < 0.22f) DreadBones(S, A, back);
                        else if (roll < 0.42f) DreadSpikes(S, A, back);
                        else if (roll < 0.62f) DreadBanner(S, A, back, RdCloth(wing), rn, true);
                        else if (roll < 0.74f) DreadRune(S, A, back, rn);
                        else if (roll < TrSitHeight) DreadCrack(S, A, back, pillarStone, rn);
                        else if (roll < 0.94f) DreadWeapons(S, A, back);
                        else DreadCandles(S, A, back, fl, pillarStone);
                    }
                    else if (roll < 0.12f) DreadBones(S, A, back);
                    else if (roll < 0.22f) DreadSpikes(S, A, back);
                    else if (roll < HouseFloorY) DreadBanner(S, A, back, RdCloth(wing), rn, false);
                    else if (roll < 0.44f) DreadRune(S, A, back, rn);
                    else if (roll < 0.53f) DreadCrack(S, A, back, pillarStone, rn);
                    else if (roll < 0.63f) DreadWeapons(S, A, back);
                    else if (roll < 0.75f) DreadChained(S, A, back);
                    else if (roll < 0.83f) DreadBrokenPillar(S, A, back, wcol);
                    else if (roll < 0.9f) DreadBrazier(S, A, back, fl, pillarStone);
                    else if (wing == 0) DreadSkullWall(S, A, back, fl);
                    else if (wing == 1) DreadSlime(S, A, back);
                    else if (wing == 2) DreadCandles(S, A, back, VoxelFactory.Hex("9fd8ff"), pillarStone);
                    else DreadRune(S, A, back, rn);
                    // Marks cells along the wall so neighbouring cells in the run are skipped by
                    // the rdUsed check.
                    for (int k = -2; k <= 2; k++) { int sx2 = x + ax * k, sz2 = z + az * k; if (sx2 >= 0 && sz2 >= 0 && sx2 < RN && sz2 < RN) rdUsed.Add(RI(sx2, sz2)); }
                }
            }
        }

        // crânio na parede: caixa de osso, dois olhos e mandíbula
        void DreadSkull(Vector3 F, Vector3 A, Vector3 I, float a, float inw, float y, Color32 eyes, bool eyesGlow)
        {
            RdWall(F, A, I, a, inw, y, HouseFloorY, NarrOut, HouseFloorY, RdBone);
            RdWall(F, A, I, a - 0.08f, inw + 0.17f, y + 0.13f, 0.08f, 0.08f, 0.02f, eyes, eyesGlow);
            RdWall(F, A, I, a + 0.08f, inw + 0.17f, y + 0.13f, 0.08f, 0.08f, 0.02f, eyes, eyesGlow);
            RdWall(F, A, I, a, inw + 0.06f, y - 0.06f, 0.24f, 0.07f, 0.20f, RdBoneD); // mandíbula
        }
    }
}
