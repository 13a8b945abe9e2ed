/*
 * Handles dungeon and raid instances: choosing their difficulty, the boss chest payout, the
 * dungeon minimap and cave decoration. The leader (or a solo player) picks Normal or Heroico in a
 * dialog and relays it to the party, while a party member asks the leader and waits for the reply.
 * A chest coroutine animates the opening, drops loot and pays rewards scaled by level and
 * difficulty. The floor grid `dFloor`, `GridN` cells on a side, is shared by the map texture, the
 * minimap, the floor shading, the wall decoration and the light placement. `BuildDungeonMap` must
 * run before `DrawDungeonMinimap`, which draws nothing while `dungeonMap` is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Dungeon instance difficulty — Normal (sized for 1–2 players) or Heroico (recommended for 4 players).
        // Open fields, the corruption, home, the arena and the opening always count as Normal.
        public bool InstHeroic => instDiff == 1 && inDungeon && !inOpen && !inCorruption && !inHome && !inArenaPvp && !inOpening;
        public string InstDiffName => InstHeroic ? "Heroico" : "Normal";

        int RN => rGridN;
        int RSlot => rSlotN;
        int RPath => rPathN;
        /// <summary>
        /// Side length of the square cell grid; every bounds check and the map texture size use it.
        /// </summary>
        int GridN => dGridN;
        float TunCeil => dHero ? MemR : TunnelCeil;

        /// <summary>
        /// True only online, in a party with a known leader who isn't this player; the leader and
        /// solo players get false and open the dialog themselves.
        /// </summary>
        bool IAmPartyMember => WorldNet.Online && WorldNet.I != null && InParty && partyLeader != 0 && partyLeader != WorldNet.I.MyId;

        // Raid instances get keys from 1000 up so they don't collide with the dungeon catalogue index.
        static int RaidKey(int kind) => 1000 + kind;

        // The difficulty-map key for whatever instance we're currently in — the raid key or the catalogue index.
        int CurInstKey => inRaid ? RaidKey(raidKind) : dungeonIndex;

        // Open a difficulty choice (Normal / Heroico) and run `go` with the pick once made. The leader picks; everyone else follows —
        // a party member asks the leader for the pick and waits for it to be relayed.
        void AskInstDiff(int key, string title, int level, bool raid, Action<int> go)
        {
            // Does nothing when already inside an instance, with no player, or without a
            // continuation.
            if (inDungeon || player == null || go == null) return;
            if (IAmPartyMember)
            {
                // A cached pick counts only if it came from the current leader; an entry from a
                // former leader falls through to a new request.
                if (diffFromLeader.TryGetValue(key, out var kv) && kv.Key == partyLeader)
                { Fx.Banner(kv.Value == 1 ? "HEROICO" : "NORMAL", "dificuldade escolhida pelo líder do grupo", kv.Value == 1 ? HeroCol : NormCol, 1.8f); go(kv.Value); return; }
                // Only one request is pending at a time; a new ask replaces the stored key, time
                // and continuation that the reply will resume.
                diffAskKey = key; diffAskT = Time.time; diffAskGo = go;
                // Code 3 with a zero byte is the request; `PickInstDiff` answers picks with code 2
                // and the chosen value.
                WorldNet.I.SendRelay(partyLeader, Pack((byte)MsgType.PartyDiff, w => { w.Write((byte)3); w.Write(key); w.Write((byte)0); }));
                Fx.Banner("AGUARDANDO O LÍDER", "pedindo a dificuldade escolhida pelo líder do grupo", PartyCol, 2f);
                return;
            }
            dialog = new Dialog { title = title, color = raid ? VoxelFactory.Hex("b46bff") : VoxelFactory.Hex("ff8a5a") };
            dialog.text = "Escolha a dificuldade (nível " + level + ").\nNORMAL — para 1 ou 2 jogadores: o tamanho de sempre, um desafio justo para uma dupla.\nHEROICO — recomendado para 4 jogadores: monstros com 5x a vida e muito mais dano, elites que curam e fortalecem, chefes maiores com novas mecânicas e um " + (raid ? "mapa 5x maior" : "mapa 3x maior") + " — e recompensas bem melhores (baú heroico extra)." + (InParty ? "\nO grupo inteiro entra na dificuldade que você escolher." : "");
            // Each button clears the dialog before continuing, so `go` runs with no dialog open;
            // Cancel only closes it and `go` never runs.
            dialog.Add("Normal  ·  1–2 jogadores", () => { dialog = null; PickInstDiff(key, 0, go); });
            dialog.Add("Heroico  ·  4 jogadores", () => { dialog = null; PickInstDiff(key, 1, go); });
            dialog.Add("Cancelar", () => { dialog = null; });
            Sfx.Play(Snd.Gong, 0.55f, 0.75f, 0);
        }
        /// <summary>
        /// Stores the pick and relays it to every other party member before `go` runs, so the party
        /// holds the choice by the time the leader enters.
        /// </summary>
        void PickInstDiff(int key, int diff, Action<int> go)
        {
            diffChosen[key] = diff;
            if (WorldNet.Online && WorldNet.I != null && InParty)
                foreach (uint id in PartyOthers())
                    WorldNet.I.SendRelay(id, Pack((byte)MsgType.PartyDiff, w => { w.Write((byte)2); w.Write(key); w.Write((byte)diff); }));
            if (diff == 1) { Sfx.Play(Snd.UltCharge, 0.6f, 0.6f, 0f); Fx.Shake(0.25f, 0.2f); }
            go(diff);
        }
        /// <summary>
        /// An explicit pick is clamped to 0 or 1 (5 becomes 1); a negative value means none was
        /// given, so a party member takes the current leader's relayed pick and anyone else gets
        /// Normal.
        /// </summary>
        int ResolveInstDiff(int key, int diff) => diff >= 0 ? Mathf.Clamp(diff, 0, 1)
            : (IAmPartyMember && diffFromLeader.TryGetValue(key, out var kv) && kv.Key == partyLeader ? kv.Value : 0);

        // The big boss chest opening: the chest shakes and its lid rattles, then it bursts open in light and sparks, drops every
        // piece in front of it, pays out gold, ore, stars and XP, and lets its glow fade.
        IEnumerator OpenGiantChest(GiantChest gc, Vector3 pos, int L)
        {
            // Runs in phases: a 0.9 s shake, the burst, a 0.5 s lid swing, drops 0.22 s apart, the
            // payout, then a 1.2 s light fade; each loop stops if the chest root is gone.
            var gold = VoxelFactory.Hex("ffd37a");
            // Saved so the jitter is an offset from rest and the body can be put back exactly once
            // shaking ends.
            var bodyBase = gc.body.localPosition;
            Sfx.Play(Snd.Creak, 0.9f, 0.8f, 0f);           // the hinges groan as the chest opens
            float tt = 0f;
            while (tt < 0.9f)
            {
                if (gc.root == null) yield break;
                float prog = tt / 0.9f;
                // Jitter grows linearly with progress, up to 0.06 units at the end of the shake.
                gc.body.localPosition = bodyBase + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)) * 0.06f * prog;
                // The absolute sine only lifts the lid, up to 6 degrees at full progress, so it
                // never dips below closed.
                gc.lid.localRotation = Quaternion.Euler(Mathf.Abs(Mathf.Sin(tt * 38f)) * 6f * prog, 0f, 0f);
                gc.light.intensity = 1.4f + prog * 1.6f;
                if (UnityEngine.Random.value < 0.25f)
                    Fx.Burst(pos + new Vector3(UnityEngine.Random.Range(-1.6f, 1.6f), 2.1f, -1.1f), gold, 3, 2.5f, 0.06f, 0.4f, -2f, NarrOut);
                yield return null; tt += Time.deltaTime;
            }
            gc.body.localPosition = bodyBase;
            Sfx.Play(Snd.Victory, 0.9f, 1.05f); Sfx.Play(Snd.Loot, 0.8f, 1f);
            Fx.Flash(new Color(1f, 0.9f, 0.6f), 0.35f); Fx.Shake(0.45f, 0.35f);
            Fx.Pillar(pos + Vector3.up * 2f, gold, 12f, 2.4f, 1.6f);
            Fx.Burst(pos + Vector3.up * 2.3f, gold, ItemCampfire, 9f, 0.13f, NormDmg, 12f, 1.2f, VoxelFactory.Hex("fff1a8"));
            Fx.Ring(pos, 2.2f, gold, 56, 10f, NarrOut, NarrOut, RollTime);
            tt = 0f;
            while (tt < 0.5f)
            {
                if (gc.root == null) yield break;
                float prog = Mathf.Clamp01(tt / 0.5f);
                // An overshoot curve: 0 at the start, about 1.05 near prog 0.64, back to 1 at the
                // end, so the lid swings to about 118 degrees before settling at 112.
                float ease = 1f + 2.2f * Mathf.Pow(prog - 1f, 3f) + 1.2f * Mathf.Pow(prog - 1f, 2f);
                gc.lid.localRotation = Quaternion.Euler(112f * ease, 0f, 0f);
                gc.light.intensity = Mathf.Lerp(GalHoldY, 2.2f, prog);
                yield return null; tt += Time.deltaTime;
            }
            // The last frame can end short of prog 1, so the final angle is set exactly.
            gc.lid.localRotation = Quaternion.Euler(112f, 0f, 0f);

            // The reward pull — a heroic run rolls more and better pieces.
            var drops = new List<Item>();
            float luck = player != null ? player.LuckOut : 0f;
            bool hero = InstHeroic;              // the Heroic instance's top chest — more gold, two extra pieces and at least a legendary
            // Example: L 30 with no luck bonus gives 3 + 2 = 5 pieces, or 7 in Heroico.
            int n = 3 + L / 12 + (rng.NextDouble() < luck ? 1 : 0) + (hero ? 2 : 0);
            // Chance the guaranteed piece is Legendary instead of Epic; L 30 gives 0.39 and the
            // cap of 0.55 is reached from about L 48.
            double moneyChance = Mathf.Min(0.55f, 0.12f + L * 0.009f);
            // Celestial is possible only from L 24: 5% plus 0.6% per level above 24, with the
            // slope doubled in Heroico (L 34: 11%, heroic 17%); Heroico otherwise always gives
            // Legendary.
            Rarity top = L >= 24 && rng.NextDouble() < 0.05 + (L - 24) * 0.006 * (hero ? 2 : 1) ? Rarity.Celestial
                : (rng.NextDouble() < moneyChance || hero) ? Rarity.Legendary : Rarity.Epic;
            // The guaranteed piece is a weapon 40% of the time; otherwise the type is left to
            // `ItemGen`.
            drops.Add(ItemGen.Equipment(rng, L, top, rng.NextDouble() < 0.4 ? ItemType.Weapon : (ItemType?)null));
            // The remaining n − 1 pieces; the boolean argument is true for the first two of them
            // in Heroico and only the first in Normal.
            for (int i = 1; i < n; i++) drops.Add(ItemGen.Equipment(rng, L, hero ? HeroRarity(L, i < 3, true) : ItemGen.RollRarity(rng, L, i < 2, true, true)));
            // On top of the n pieces: a 25% set piece, one rune always, and a second rune from L
            // 20.
            if (rng.NextDouble() < 0.25) drops.Add(ItemGen.BossSetPiece(rng, L));
            drops.Add(ItemGen.Rune(rng, L, ItemGen.RollRarity(rng, L, true, true, false)));
            if (L >= 20) drops.Add(ItemGen.Rune(rng, L, ItemGen.RollRarity(rng, L, false, true, true)));  // a second rune from L20
            // Loot lands 3.8 units toward −z, the same side the shake sparkles come from.
            Vector3 front = pos + new Vector3(0, 0, -3.8f);
            foreach (var it in drops)
            {
                if (gc.root == null) yield break;
                var col = RarityInfo.Colors[(int)it.rarity];
                Fx.Burst(pos + Vector3.up * 2.2f, col, 10, 5f, 0.09f, 0.6f, 10f, 1.4f);
                Sfx.Play(Snd.Pluck, 0.6f, NormDmg + UnityEngine.Random.value * NarrOut);
                DropItem(it, front);
                yield return new WaitForSeconds(0.22f);
            }

            // Example: L 20 pays `InnMealPrice` + 600, multiplied by 2.5 and rounded in Heroico.
            int coins = Mathf.RoundToInt((InnMealPrice + L * 30) * (hero ? 2.5f : 1f));
            Save.gold += coins;
            int oreI = WorldGen.OreFor(dungeonZone, rng);
            // L 30 gives 9 ore and 6 stars, doubled in Heroico.
            int oreN = (4 + L / 6) * (hero ? 2 : 1);                 // the Heroic instance's bag of matching ore (twice as much)
            int starN = (3 + L / 10) * (hero ? 2 : 1);               // ...and of stars
            Save.mats[oreI] += oreN;
            Save.mats[PStar] += starN;
            Fx.Text("+" + coins + " Ygras", pos + Vector3.up * 3.2f, Gui.Accent, NormDmg, 2.6f);
            GainPop(oreI, oreN);
            GainPop(PStar, starN);
            Sfx.Play(Snd.Coin, 0.9f, 1f, 0.06f);
            // L 30 gives 1900 XP, or 4750 in Heroico.
            GainXp(Mathf.RoundToInt((400 + L * 50) * (hero ? 2.5f : 1f)));
            // Runs after gold, materials and XP have all been added, so one save holds the whole
            // payout.
            WorldSave.Save();

            tt = 0f;
            // This last fade checks the light itself rather than the root.
            while (tt < 1.2f && gc.light != null) { gc.light.intensity = Mathf.Lerp(2.2f, 1.2f, tt / 1.2f); yield return null; tt += Time.deltaTime; }
        }

        /// <summary>
        /// One pixel per cell: floor cells are lightened 25% toward white, rock touching floor gets
        /// the wall colour, deeper rock is near black; point filtering keeps cells as crisp
        /// squares.
        /// </summary>
        void BuildDungeonMap(float seed)
        {
            dungeonMap = new Texture2D(GridN, GridN, TextureFormat.RGBA32, false)
            { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            // Kept out of the hierarchy and not saved or unloaded with the scene.
            dungeonMap.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color32[GridN * GridN];
            var pal = CaveKit.Palette(CaveKit.ThemeOf(dungeonZone));
            Color floor = pal.floor, wall = pal.wall;
            for (int z = 0; z < GridN; z++) for (int x = 0; x < GridN; x++)
            {
                int i = GI(x, z);
                if (dFloor[i]) { px[i] = Color.Lerp(floor, Color.white, 0.25f); continue; }
                bool rim = false;
                // Four-neighbour scan that stops at the first floor neighbour; neighbours off the
                // grid are skipped, and rock touching floor only diagonally stays dark.
                for (int k = 0; k < 4 && !rim; k++)
                {
                    int nx = x + (k == 0 ? 1 : k == 1 ? -1 : 0), nz = z + (k == 2 ? 1 : k == 3 ? -1 : 0);
                    if (nx >= 0 && nz >= 0 && nx < GridN && nz < GridN && dFloor[GI(nx, nz)]) rim = true;
                }
                px[i] = rim ? (Color32)wall : new Color32(10, 8, 16, 255);
            }
            dungeonMap.SetPixels32(px);
            dungeonMap.Apply();
        }

        /// <summary>
        /// Special modes draw their own map first; returns false when nothing was drawn.
        /// </summary>
        bool DrawDungeonMinimap(Rect r)
        {
            if (inCorruption) return DrawCorruptMinimap(r);
            if (inArenaPvp) return DrawArenaMinimap(r);
            if (inRaid) return DrawRaidMinimap(r);
            if (inSurvival) return DrawSurvMinimap(r);
            if (!inDungeon || dungeonMap == null || player == null) return false;
            Vector3 pp = player.transform.position;
            const float CELLS = 40f;
            // Offsets from the player are divided by `EgAnimR` and scaled by the rect, with z
            // negated because GUI y grows downward, so the player sits at the centre.
            Vector2 ToMap(Vector3 w) { var o = (w - pp) / EgAnimR; return new Vector2(r.center.x + o.x * r.width, r.center.y - o.z * r.height); }
            Vector2Int pc = WorldCell(pp);
            // A 40-cell window centred on the player's cell in normalised texture coordinates;
            // with GridN 200 and the cell at x 100 the window spans u 0.4 to 0.6, and clamp wrap
            // stops edges repeating past the grid.
            var uv = new Rect((pc.x - CELLS / 2f) / GridN, (pc.y - CELLS / 2f) / GridN, CELLS / GridN, CELLS / GridN);
            Gui.Rect(r, new Color(0.04f, 0.03f, 0.06f, 1));
            GUI.DrawTextureWithTexCoords(r, dungeonMap, uv);
            foreach (var m in dungeonMonsters)
            {
                if (m == null || !m.IsAlive) continue;
                Vector2 mp = ToMap(m.transform.position);
                // Markers outside the rect are skipped; bosses draw 11 pixels wide, others 6.
                if (r.Contains(mp))
                {
                    float s = m.isBoss ? 11 : 6;
                    Gui.Rect(new Rect(mp.x - s / 2, mp.y - s / 2, s, s), m.isBoss
                        ? new Color(0.8f, 0.3f, 1f) : new Color(1f, 0.3f, 0.3f));
                }
            }
            foreach (var it in dungeonInteract)
            {
                Vector2 sp = ToMap(it.pos);
                if (r.Contains(sp)) Gui.Rect(new Rect(sp.x - 4, sp.y - 4, 8, 8), Gui.Accent);
            }
            Gui.Rect(new Rect(r.center.x - 5, r.center.y - 5, 10, 10), Color.white);
            Gui.Text(new Rect(r.x, r.y + 4, r.width, 24),
                (inOpen ? WorldGen.OpenName(dungeonZone) : DungeonName(dungeonZone)) + (dungeonDepth > 0 ? " · profundezas" : ""), 15,
                new Color(0.9f, 0.8f, 1f), TextAnchor.UpperCenter, 2);  // top-centred
            DrawInstDiffTag(r);   // Normal / Heroic tag
            return true;
        }

        // Floor shade for a cell from a 5x5 scan: 3 right next to rock, 4 within two cells of rock, otherwise the noise shade.
        int CaveShade(int x, int z, float seed)
        {
            int rock = 0;
            for (int dx = -2; dx <= 2; dx++) for (int dy = -2; dy <= 2; dy++)
            {
                int nx = x + dx, nz = z + dy;
                if (nx < 0 || nz < 0 || nx >= GridN || nz >= GridN || !dFloor[GI(nx, nz)]) { if (Mathf.Abs(dx) <= 1 && Mathf.Abs(dy) <= 1) return 3; rock = 4; }
            }
            return rock == 4 ? 4 : ShadeAt(x, z, seed);   // 4 = belt (wall side)
        }

        // Floor palette for the dirt map: 0 base, 1 patch, 2 pebbled, 3 the near-edge trim, 4 wall-side belt.
        static Color CaveFloorCol(int shade, CaveKit.Pal pal, Color floor, Color floor2, Color wall2)
            => shade switch { 0 => floor, 1 => floor2, 2 => Color.Lerp(floor, wall2, 0.3f), 3 => pal.floorEdge, _ => Color.Lerp(floor, pal.floorEdge, 0.5f) };

        // Vegetation / prop-amount user setting for cave decoration.
        static float CaveVegK => GfxPrefs.Vegetation <= 0 ? 0.2f : GfxPrefs.Vegetation == 1 ? NarrIn : GfxPrefs.Vegetation == 2 ? 0.75f : 1f;

        // Per-theme decoration of a single wall cell — ground props along the wall, stalactites, crystals, mushroom shelves
        // and hanging vines, all drawn into `s`.
        void CaveWallDecor(CaveKit.Sink s, CaveKit.Theme th, CaveKit.Pal pal, int x, int z, float Y, System.Random rd)
        {
            // Takes the first floor neighbour in the order +x, −x, +z and otherwise assumes −z;
            // (ox, oz) is the unit step into the chamber.
            int ox = 0, oz = 0;
            if (dFloor[GI(x + 1, z)]) ox = 1; else if (dFloor[GI(x - 1, z)]) ox = -1; else if (dFloor[GI(x, z + 1)]) oz = 1; else oz = -1;
            int oi = GI(x + ox, z + oz);                                        // the chamber the wall faces
            // Read from the facing floor cell, falling back to the tunnel height when there is no
            // per-cell ceiling array.
            float myCeil = dCeil != null ? dCeil[oi] : TunnelCeil;           // so stalactites match chamber height
            Vector3 wp = CellWorld(x, z);
            // `tang` is perpendicular to `outDir` on the ground plane, so jitter along it spreads
            // props along the wall face.
            Vector3 outDir = new Vector3(ox, 0f, oz), tang = new Vector3(oz, 0f, ox);
            // `o` is one unit from the wall cell toward the chamber; `d` is 0.45 further out, at
            // floor height.
            Vector3 o = wp + outDir * 1f, d = new Vector3(o.x, Y, o.z) + outDir * 0.45f;
            float vegK = CaveVegK;
            // Three independent rolls: v for ground cover, m for rarer features, m2 for size and
            // variant; drawing them in fixed order means the same `rd` state gives the same
            // decoration.
            float v = (float)rd.NextDouble(); float m = (float)rd.NextDouble(); float m2 = (float)rd.NextDouble();
            float along = ((float)rd.NextDouble() - 0.5f) * 1.4f;   // along-tangent jitter for clustering
            d += tang * along;                                                                          // cluster along the wall
            switch (th)
            {
                case CaveKit.Theme.Ice:
                    if (v < 0.3f) s.Post(d.x, d.z, 0.5f + v * 0.6f, 0.4f, Y, Y + 0.05f + v * 0.08f, CaveKit.Prop(pal.mossB), false);
                    if (m < 0.14f)
                    {                                                                       // dripping stalactite
                        var d0 = new Vector3(o.x, Y + myCeil + 0.2f, o.z) + outDir * 0.3f + tang * along;
                        CaveKit.Stalactite(s, d0, 1f + m2 * 2.2f, 0.18f + m2 * 0.12f, pal.wall, Color.Lerp(pal.wall, pal.crystalCore, 0.6f), 0f, 0f, m2 < 0.3f, pal.glowA, m2, 4);
                    }
                    else if (m > 0.94f) CaveKit.Crystal(s, d, 0.8f + m2 * 1.2f, 0.18f, pal.crystal, pal.crystalCore, ox * 0.2f, oz * 0.2f, m2);   // wall icicle
                    break;
                case CaveKit.Theme.Desert:
                    // The |oz| and |ox| terms stretch the two stacked drift boxes along the wall
                    // instead of out from it.
                    if (v < 0.4f) { var cc = CaveKit.Prop(Color.Lerp(pal.moss, pal.mossB, m2)); s.Post(d.x - outDir.x * 0.1f, d.z - outDir.z * 0.1f, 0.5f + Mathf.Abs(oz) * 0.5f, 0.5f + Mathf.Abs(ox) * 0.5f, Y, Y + 0.12f, cc, false); s.Post(d.x - outDir.x * 0.3f, d.z - outDir.z * 0.3f, 0.3f + Mathf.Abs(oz) * 0.4f, 0.3f + Mathf.Abs(ox) * 0.4f, Y + 0.12f, Y + 0.22f, cc, false); }  // sand drift
                    if (m < 0.05f) CaveKit.Urn(s, d + outDir * 0.1f, 0.8f + m2 * 0.6f, pal, rd);                                         // rare urn
                    else if (m > 0.975f) CaveKit.Torch(s, new Vector3(o.x, Y + 1.8f, o.z) + outDir * 0.25f + tang * along, 0f, pal, m2);   // wall sconce
                    break;
                case CaveKit.Theme.Ruins:
                    // Three rubble stones, each jittered along the wall, with height 1.2 times its
                    // radius.
                    if (v < 0.22f) { for (int k = 0; k < 3; k++) { float al = ((float)rd.NextDouble() - 0.5f) * 1.2f, r = 0.15f + (float)rd.NextDouble() * 0.25f; Vector3 p = d + tang * al; s.Post(p.x, p.z, r, r * 0.8f, Y, Y + r * 1.2f, CaveKit.Prop(Color.Lerp(pal.wall, pal.wall2, (float)rd.NextDouble())), false); } }  // rubble
                    if (m < 0.035f) CaveKit.Candles(s, d, pal, rd);
                    else if (m > 0.97f) CaveKit.Bones(s, d + outDir * 0.4f, pal, rd);
                    if (m2 < 0.12f * vegK) CaveKit.MossPatch(s, d, 0.5f, pal, rd, false);   // rare moss
                    break;
                case CaveKit.Theme.Volcano:
                    // Embers take the lowest 6% of v, ash the rest up to 30%, so the two never
                    // share a cell.
                    if (v < 0.06f) { s.Post(d.x, d.z, 0.18f, 0.18f, Y, Y + 0.08f, pal.glowA, true); s.Glow(d + Vector3.up * 0.2f, CaveKit.A(pal.glowA, 0.3f), 1.4f, 3, 0f, m2); }   // ember seep
                    else if (v < 0.3f) s.Post(d.x, d.z, 0.5f, 0.4f, Y, Y + 0.04f, CaveKit.Prop(pal.moss), false);                                    // ash
                    if (m < 0.06f) CaveKit.Crystal(s, d, 0.7f + m2, 0.2f, pal.crystal, pal.crystalCore, ox * 0.25f, oz * 0.25f, m2);                // magma vein
                    break;
                case CaveKit.Theme.Crystal:
                    if (v < 0.16f) CaveKit.Crystal(s, d, 0.6f + m2 * 1.6f, 0.15f + m2 * 0.12f, pal.crystal, pal.crystalCore, ox * 0.3f, oz * 0.3f, m2);   // wall crystal
                    break;
                default:   // Forest / Swamp and the rest
                    // The thresholds stack: with vegK 1, v below 0.42 gives moss, 0.42 to 0.62
                    // ferns, then mushrooms up to 0.7; without ferns, mushrooms take 0.42 to 0.7.
                    if (v < 0.42f * vegK) CaveKit.MossPatch(s, d, 0.7f, pal, rd, true);
                    else if (pal.ferns && v < 0.62f * vegK) CaveKit.Fern(s, d, 0.8f + m2 * 0.6f, pal, rd);
                    else if (pal.mushrooms && v < 0.7f * vegK) CaveKit.MushroomCluster(s, d, 0.4f, 2 + rd.Next(2), pal, rd);
                    if (pal.mushrooms && m < 0.08f)
                    {
                        // a mushroom shelf growing out of the wall — a cap slab with a lit gill underside per fungus
                        float ay = Y + 1.2f + m2 * 2.6f;
                        for (int k = 0; k < 3; k++)
                        {
                            float y = ay + k * 0.32f;
                            float tangA = along + ((float)rd.NextDouble() - 0.5f) * 0.5f;
                            var fp = o + tang * tangA;
                            float rOut = 0.18f + (float)rd.NextDouble() * 0.16f, rTan = 0.22f + (float)rd.NextDouble() * 0.14f;
                            // Min and max order the slab corners whatever the sign of `outDir`,
                            // and `rTan` widens the slab along the wall only.
                            var pC = new Vector3(Mathf.Min(fp.x, fp.x + outDir.x * rOut) - Mathf.Abs(oz) * rTan, y, Mathf.Min(fp.z, fp.z + outDir.z * rOut) - Mathf.Abs(ox) * rTan);
                            var pT2 = new Vector3(Mathf.Max(fp.x, fp.x + outDir.x * rOut) + Mathf.Abs(oz) * rTan, y + 0.07f, Mathf.Max(fp.z, fp.z + outDir.z * rOut) + Mathf.Abs(ox) * rTan);
                            s.Deco(pC, pT2, CaveKit.Prop(pal.cap));
                            // A thin slab 0.025 thick just below each cap forms the lit underside.
                            s.Deco(new Vector3(pC.x, y - 0.025f, pC.z), new Vector3(pT2.x, y, pT2.z), CaveKit.Mul(pal.gill, 0.75f), true);
                        }
                        s.Glow(o + outDir * 0.3f + tang * along + Vector3.up * (ay - o.y + 0.3f), CaveKit.A(pal.glowA, 0.2f), 1.6f, 0, 0f, m2);
                    }
                    else if (m < 0.08f + 0.22f * pal.vineK * vegK && myCeil > 4f)
                    {
                        // hanging ivy / root curtains drooping off the ceiling
                        var top = new Vector3(o.x, Y + myCeil + 0.1f, o.z) + outDir * 0.22f + tang * along;
                        // Capped so the vine ends at least 2.6 above the floor; a ceiling of 6
                        // with m2 0.9 gives min(3.4, 5.1) = 3.4.
                        float len = Mathf.Min(myCeil - 2.6f, 1.5f + m2 * 4f);
                        // The flag is always true for the default theme, for 60% of Swamp walls
                        // and for 40% of Forest walls.
                        CaveKit.Vine(s, top, len, pal, rd, th == default(CaveKit.Theme) || (th == CaveKit.Theme.Swamp && m2 < 0.6f) || (th == CaveKit.Theme.Forest && m2 < 0.4f));
                    }
                    else if (th == default(CaveKit.Theme) && m > 0.985f) CaveKit.Torch(s, new Vector3(o.x, Y + 2f, o.z) + outDir * 0.25f + tang * along, 0f, pal, m2);   // a wall sconce
                    break;
            }
        }

        // A chamber's main light: walks out from the room centre along `ang` to just before the floor ends and places a brazier,
        // a glowing mushroom or a crystal cluster there. Returns the light position; the out-params give its colour and whether
        // it's a flame.
        Vector3 CaveLightSource(CaveKit.Sink s, CaveKit.Theme th, CaveKit.Pal pal, Vector3 ctr, float rad, float ang, float Y, System.Random rd, out Color col, out bool flame)
        {
            // Whether a world position lies on the dungeon floor.
            bool Fl(Vector3 q) { var c = WorldCell(q); return c.x >= 0 && c.y >= 0 && c.x < GridN && c.y < GridN && dFloor[GI(c.x, c.y)]; }
            var outd = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            var bp = ctr + outd * rad * 0.55f;
            // Steps outward 1 unit at a time from 0.55 to 1.3 times the radius, stopping at the
            // first point whose spot 2.2 units further out is off the floor; if none is found it
            // keeps the last step (radius 10: 5.5 through 12.5).
            for (float t = rad * 0.55f; t < rad * 1.3f; t += 1f) { var cand = ctr + outd * t; if (!Fl(cand + outd * 2.2f)) { bp = cand; break; } bp = cand; }
            bp.y = Y; float r2 = (float)rd.NextDouble();
            // Braziers come first, then mushrooms, then crystals; the brazier returns its own
            // light point while the others put it 2.4 or 2.2 above the base.
            if (pal.braziers) { flame = true; col = pal.torch; return CaveKit.Brazier(s, bp, pal, r2); }
            flame = false;
            if (pal.mushrooms) { col = Color.Lerp(pal.glowA, Color.white, 0.25f); CaveKit.GlowMushroom(s, bp, 1.1f + r2 * 0.4f, pal, true, r2, rd); CaveKit.MushroomCluster(s, bp + outd * 0.6f, 1.2f, 4, pal, rd); return bp + Vector3.up * 2.4f; }
            col = Color.Lerp(pal.crystalCore, pal.crystal, 0.4f); CaveKit.CrystalCluster(s, bp, 1.4f, pal, rd); return bp + Vector3.up * 2.2f;
        }

        // Builds the water mesh and glow billboards and sets the background fog colour.
        void CaveFinish(CaveKit.Sink s, CaveKit.Theme th, CaveKit.Pal pal)
        {
            // Builds the meshes from everything posted to the sink, so it runs after all
            // decoration; the high glow layer is built only when an upper level exists.
            s.water.Build(dungeonRoot, "DungeonWater", CaveKit.WaterMat(th));
            s.sprLow.Build(dungeonRoot, "DungeonGlow");
            if (dungeonUpper != null) s.sprHigh.Build(dungeonUpper.transform, "DungeonGlowHigh");
            if (Background.I != null) Background.I.underFog = pal.fog;
        }
    }
}
