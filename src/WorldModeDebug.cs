using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Ferramentas do modo Debug.
        //   • Teletransporte — ir direto a um ponto (com ou sem o SafeSpot).
        //   • Altura máxima  — varre uma área e te deixa no ponto mais alto.
        //   • Lago           — leva à margem da água funda mais próxima.
        // ------------------------------------------------------------------
        void DebugGoTo(Vector3 p)
        {
            // Every travel state is closed before the teleport, so the player is not left attached
            // to a train, boat, dive, dungeon or sky.
            dialog = null;
            if (onTrain) TrainStand();
            if (diving) ExitDive(false);
            if (onBoat) TryDisembark();
            if (inDungeon) LeaveDungeon(false);
            if (inSky) GoSky(false);
            Vector3 spot = SafeSpot(p);
            player.Teleport(spot);
            CameraRig.I?.SnapTo(spot + Vector3.up, CameraRig.I.followDist);
            // Only the sanitized spot is remembered as the last land position; the exact teleport
            // deliberately leaves it unchanged.
            lastLandPos = spot;
        }
        /// <summary>Leva EXATAMENTE ao ponto dado: sem passar pelo SafeSpot.</summary>
        void DebugGoExact(Vector3 p)
        {
            dialog = null;
            if (onTrain) TrainStand();
            if (diving) ExitDive(false);
            if (onBoat) TryDisembark();
            if (inDungeon) LeaveDungeon(false);
            if (inSky) GoSky(false);
            player.Teleport(p);
            CameraRig.I?.SnapTo(p + Vector3.up, CameraRig.I.followDist);
        }

        /// <summary>
        /// Adds 0.6 above the surface so the player lands on the ground rather than inside it.
        /// </summary>
        Vector3 Ground(Vector2 q) => new Vector3(q.x, gen.SurfaceHeight(q.x, q.y) + 0.6f, q.y);
        /// <summary>
        /// Example: 850 gives "850 m", 1234 gives "1.2 km".
        /// </summary>
        static string Km(float m) => m >= 1000f ? (m / 1000f).ToString("0.0") + " km" : Mathf.RoundToInt(m) + " m";

        /// <summary>Varre um disco em volta de `c` e te deixa EM CIMA do ponto mais alto.</summary>
        void DebugHighest(Vector2 c, float r, bool alpsOnly)
        {
            Vector2 best = c; float bh = float.MinValue;
            // Samples a 60 m grid clipped to the disc. If nothing passes the Alps filter, bh stays
            // at MinValue and the player goes to the centre.
            for (float dz = -r; dz <= r; dz += 60f)
                for (float dx = -r; dx <= r; dx += 60f)
                {
                    if (dx * dx + dz * dz > r * r) continue;
                    Vector2 q = c + new Vector2(dx, dz);
                    if (alpsOnly && WorldGen.AlpsW(q.x, q.y) < 0.5f) continue;
                    float h = gen.SurfaceHeight(q.x, q.y);
                    if (h > bh) { bh = h; best = q; }
                }
            DebugGoTo(Ground(best));
            AddChat("Sistema", "Altura: " + Mathf.RoundToInt(bh) + " m", Color.magenta);
        }

        /// <summary>
        /// Procura, em anéis a partir do jogador, a água funda fora do continente mais próxima e leva à primeira margem
        /// seca andando dela de volta ao jogador; sem margem em 400 m, leva ao próprio ponto da água.
        /// </summary>
        void DebugNearestLake()
        {
            Vector2 p = new Vector2(player.transform.position.x, player.transform.position.z);
            const float dMax = 8000f, dStep = 60f;
            for (float d = 0f; d <= dMax; d += dStep)
            {
                // The number of samples on a ring keeps them about 60 m apart: for d = 600, n =
                // round(1200π/60) = 63. At d = 0 there is a single sample.
                int n = Mathf.Max(1, Mathf.RoundToInt(d * 2f * Mathf.PI / dStep));
                for (int i = 0; i < n; i++)
                {
                    float a = i / (float)n * Mathf.PI * 2f;
                    Vector2 q = p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * d;
                    // Points below 0.1 on the continent mask or with a surface above -1.6 are
                    // rejected, which leaves only deep water on land.
                    if (WorldGen.ContinentL(q.x, q.y) < 0.1f) continue;
                    if (gen.SurfaceHeight(q.x, q.y) > -1.6f) continue;
                    // Anda da água de volta ao jogador até a primeira margem seca.
                    Vector2 dir = (p - q).normalized;
                    // Walks back toward the player in 4 m steps, up to 400 m, until the surface
                    // rises above 1.4.
                    for (float s = 4f; s < 400f; s += 4f)
                    {
                        Vector2 w = q + dir * s;
                        if (gen.SurfaceHeight(w.x, w.y) > 1.4f) { DebugGoTo(Ground(w)); AddChat("Sistema", "Lago fundo a " + Km(d), Color.magenta); return; }
                    }
                    // The first deep spot found ends the search, even when no shore was found.
                    DebugGoTo(Ground(q)); return;
                }
            }
            dialog = null;
            AddChat("Sistema", "Nenhum lago fundo em 8 km.", Color.magenta);
        }

        // ---- Equipamentos de teste (GM) ----
        // Entregam qualquer arma ou armadura num nível escolhido, com o grau
        // escolhido (inclui o MÍTICO, do conjunto escolhido). São itens
        // normais: vão pra bolsa e dá pra equipar.

        bool DbgMythic => dbgEqRarity == (int)Rarity.Mythic;
        /// <summary>
        /// Looks the tab up by its label; the result is -1 if the label is missing from DbgTabs.
        /// </summary>
        static int DbgEquipTab => System.Array.IndexOf(DbgTabs, "Equipamentos");

        /// <summary>Monta a arma de teste (tipo, grau e nível escolhidos) sem alterar nada do sorteio do jogo.</summary>
        Item DbgMakeWeapon(System.Random rng, int weaponType = -1)
        {
            if (weaponType < 0) weaponType = dbgEqWeapon;
            if (DbgMythic) return ItemGen.MythicPiece(rng, dbgEqLevel, ItemType.Weapon, weaponType, dbgEqSet);
            int[] keep = ItemGen.AllowedWeapons;
            // Equipment reads this global filter, so it is restored in finally even if generation
            // throws.
            ItemGen.AllowedWeapons = new[] { weaponType };   // o `Equipment` sorteia o tipo, então, pra escolher, filtra
            try { return ItemGen.Equipment(rng, dbgEqLevel, (Rarity)(byte)dbgEqRarity, ItemType.Weapon); }
            finally { ItemGen.AllowedWeapons = keep; }
        }

        /// <summary>Monta uma peça de teste (peça e grau escolhidos; no estilo escolhido o `Equipment` é refeito algumas vezes até cair nesse estilo).</summary>
        Item DbgMakeArmor(System.Random rng, ItemType t)
        {
            if (DbgMythic) return ItemGen.MythicPiece(rng, dbgEqLevel, t, -1, dbgEqSet);
            Item it = null;
            // Rerolls until the armor class matches the chosen style. Style 0 accepts anything.
            // For styles 2 and above, a back piece of class 0 is also accepted. If no roll
            // matches, the last roll is kept.
            for (int k = 0; k < CommTitleMaxC; k++)
            {
                it = ItemGen.Equipment(rng, dbgEqLevel, (Rarity)(byte)dbgEqRarity, t);
                int cls = EquipVisuals.ArmorClass(it);
                if (dbgEqStyle == 0 || cls == dbgEqStyle || (dbgEqStyle >= 2 && t == ItemType.Back && cls == 0)) break;
            }
            // Arcano: troca o visual da peça pelo modelo escolhido.
            if (dbgEqStyle == 1 && dbgEqModel >= 0 && EquipVisuals.IsArcane(it))
            {
                // Each slot has its own base id, and the chosen model indexes from there. The
                // result is applied only if it is a real Arcane visual for that slot.
                int id = (t == ItemType.Head ? 25 : t == ItemType.Chest ? PFine : t == ItemType.Legs ? 16 : PStar) + dbgEqModel;
                if (EquipVisuals.IsArcaneVisual(t, id)) { it.visual = id; it.name = EquipVisuals.ArcName(it); }
            }
            // Couro de aventureiro: troca o visual da peça pelo modelo escolhido da linha.
            if (dbgEqStyle == 3 && dbgEqModel >= 0 && (EquipVisuals.ArmorClass(it) == 3 || t == ItemType.Back))
            {
                int id = EquipVisuals.LeaBase(t) + dbgEqModel;
                if (EquipVisuals.IsLeatherVisual(t, id)) { it.visual = id; it.name = EquipVisuals.LeaName(it); }
            }
            return it;
        }

        /// <summary>Veste direto a armadura de teste inteira (a do estilo escolhido, no grau escolhido), sem o passo da mochila.</summary>
        void DbgWearArmor()
        {
            if (player == null) return;
            if (InCombat) { CombatLockMsg(); return; }
            var rng = new System.Random();
            int wore = 0;
            foreach (var t in new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back })
            {
                Item it = DbgMakeArmor(rng, t);
                GmGive(it, player.transform.position);
                // GmGive can fail to place the item in the bag, so membership is checked by uid
                // before equipping or counting.
                if (Save.FindItem(it.uid) == null) continue;   // bolsa cheia — não conta
                // Equipment slots are indexed by ItemType minus one, which assumes Head through
                // Back map to 0 through 3.
                if (Save.equip[(int)t - 1] != it.uid) EquipItem(it);
                wore++;
            }
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
            Toast("Armadura vestida", DbgGradeText + "  ·  " + DbgStyles[dbgEqStyle] + "  ·  " + wore + "/4 peças", RarityInfo.Color((Rarity)(byte)dbgEqRarity));
        }

        string DbgGradeText => RarityInfo.Name((Rarity)(byte)dbgEqRarity) + (DbgMythic ? " " + MythicSets.ShortName(dbgEqSet) : "");

        void DbgGiveWeapon()
        {
            if (player == null) return;
            GmGive(DbgMakeWeapon(new System.Random()), player.transform.position);
            Toast("Arma entregue", ItemGen.WeaponBase[dbgEqWeapon] + "  ·  " + DbgGradeText + "  ·  nível " + dbgEqLevel, RarityInfo.Color((Rarity)(byte)dbgEqRarity));
        }

        /// <summary>As 4 peças de armadura do grau escolhido, no estilo escolhido (ou mítico, conforme o grau).</summary>
        void DbgGiveArmor()
        {
            if (player == null) return;
            var rng = new System.Random();
            foreach (var t in new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back })
                GmGive(DbgMakeArmor(rng, t), player.transform.position);
            Toast("Armadura completa", DbgGradeText + "  ·  nível " + dbgEqLevel, RarityInfo.Color((Rarity)(byte)dbgEqRarity));
        }

        /// <summary>A arma escolhida em dbgEqWeapon se a profissão pode usá-la, senão um substituto aceito. −1 se nenhuma serve.</summary>
        int DbgWearWeaponType()
        {
            int w = dbgEqWeapon;
            // Outside job mode any weapon is allowed. Otherwise only the fixed substitutions for
            // weapons 0 and 8 are tried.
            if (!JobMode || Jobs.CanUse(Save.job, w)) return w;
            if (w == 0 && Jobs.CanUse(Save.job, 34)) return 34;
            if (w == 8 && Jobs.CanUse(Save.job, PFine)) return PFine;
            return -1;
        }

        /// <summary>Conjunto mítico completo: as quatro peças do grau/nível/conjunto + a arma da linha escolhida, todas vestidas.</summary>
        void DbgWearMythicSet()
        {
            if (player == null) return;
            if (InCombat) { CombatLockMsg(); return; }
            var rng = new System.Random(); Vector3 pos = player.transform.position;
            int wore = 0;
            foreach (var t in new[] { ItemType.Head, ItemType.Chest, ItemType.Legs, ItemType.Back })
            {
                Item it = ItemGen.MythicPiece(rng, dbgEqLevel, t, -1, dbgEqSet);
                GmGive(it, pos);
                if (Save.FindItem(it.uid) == null) continue;   // bolsa cheia — não conta
                if (Save.equip[(int)t - 1] != it.uid) EquipItem(it);
                wore++;
            }
            // A arma só é vestida se a profissão pode usá-la (ou o substituto); senão fica na mochila.
            int wt = DbgWearWeaponType();
            // If no usable type exists, the chosen weapon is still created and given, but it stays
            // in the bag.
            Item w = ItemGen.MythicPiece(rng, dbgEqLevel, ItemType.Weapon, wt >= 0 ? wt : dbgEqWeapon, dbgEqSet);
            GmGive(w, pos);
            bool weaponWorn = false;
            // Checks whether the weapon actually ended up in its slot, since EquipItem may refuse
            // it.
            if (Save.FindItem(w.uid) != null && wt >= 0) { EquipItem(w); weaponWorn = Save.weaponEquip[Mathf.Clamp(w.weaponType, 0, Save.weaponEquip.Length - 1)] == w.uid; }
            ApplyStats(false);
            RefreshEquipment();
            WorldSave.Save();
            Color tone = MythicSets.AuraColor(dbgEqSet);
            Toast("Conjunto mítico vestido", MythicSets.SetName(dbgEqSet) + "  ·  " + wore + "/4 peças" + (weaponWorn ? "  ·  " + ItemGen.WeaponBase[Mathf.Clamp(w.weaponType, 0, ItemGen.WeaponBase.Length - 1)] : "  ·  arma na mochila"), tone);
        }

        /// <summary>Leva a arma escolhida (dbgEqWeapon) direto ao nível dbgEqMastery, sem precisar matar nada — as estatísticas dela refletem na hora.</summary>
        void DbgSetMastery()
        {
            int w = Mathf.Clamp(dbgEqWeapon, 0, Save.weaponXp.Length - 1);
            int xp = 0;
            // Sums the XP of levels 1 up to mastery minus one, so the weapon sits at the start of
            // the chosen level; a mastery of 1 gives 0 XP.
            for (int l = 1; l < dbgEqMastery; l++) xp += WorldSave.WeaponXpFor(l);
            Save.weaponXp[w] = xp;   // cheio até o nível escolhido; daqui pra cima volta a contar pelos abates com essa arma
            ApplyStats(false);
            WorldSave.Save();
            Toast("Maestria da arma", ItemGen.WeaponBase[w] + "  ·  nível " + Save.WeaponLevel(w), Color.magenta);
        }

        /// <summary>Aba "Equipamentos" do painel de teste: escolhe a arma/armadura, o grau e o nível, e entrega na bolsa.</summary>
        void DrawDebugEquip(Rect area, UnityEngine.Event ev)
        {
            var tc = DbgTabCols[DbgEquipTab];
            GUI.BeginGroup(area);
            // The mouse position is already relative to the group here, so the hit test uses the
            // area size only.
            Vector2 mouse = ev.mousePosition; bool mouseIn = mouse.x >= 0 && mouse.y >= 0 && mouse.x <= area.width && mouse.y <= area.height;
            // Content is laid out from y = -scroll; the final y plus the scroll gives the total
            // height.
            float y = -dbgEqScroll, W = area.width;
            // linha de número: −/+ (Shift anda de 5) e os atalhos prontos
            void DGrid(string label, ref int val, int min, int max, int[] presets, ref Vector2 m, ref bool mIn, UnityEngine.Event e)
            {
                Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), label + ": " + val); y += 32;
                int step = InputUtil.KeyHeld(AVKey.Shift) ? 5 : 1;
                if (DGo(new Rect(0, y, 56, CorruptDonutOuter), "−", false, Gui.GlassSub, ref m, ref mIn, e)) val = Mathf.Max(min, val - step);
                if (DGo(new Rect(64, y, 56, CorruptDonutOuter), "+", false, Gui.GlassSub, ref m, ref mIn, e)) val = Mathf.Min(max, val + step);
                float pw = (W - 136f - 8f * (presets.Length - 1)) / Mathf.Max(1, presets.Length);
                for (int i = 0; i < presets.Length; i++)
                    if (DGo(new Rect(136f + i * (pw + 8f), y, pw, CorruptDonutOuter), presets[i].ToString(), val == presets[i], Gui.Accent, ref m, ref mIn, e)) val = presets[i];
                y += 54;
            }

            // Tipos de arma (os removidos ficam de fora)
            Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), "Tipo de arma"); y += 32;
            int[] wlist = WeaponRegistry.ClassicAll;
            int wn = wlist.Length;
            // Column count fits 150 px buttons with 8 px gaps, with a minimum of 1.
            int wc = Mathf.Max(1, Mathf.FloorToInt((W + 8) / (150 + 8)));
            float ww = (W - 8 * (wc - 1)) / wc;
            // Skipped removed types still take their grid slot, which can leave gaps; the row
            // height accounts for all entries.
            for (int r = 0; r < wn; r++) { int t = wlist[r]; if (WeaponRegistry.Removed(t)) continue; if (DGo(new Rect((r % wc) * (ww + 8), y + (r / wc) * CorruptCrossL, ww, GlHalf), ItemGen.WeaponBase[t], dbgEqWeapon == t, tc, ref mouse, ref mouseIn, ev)) dbgEqWeapon = t; }
            y += (Mathf.CeilToInt((float)wn / wc) * CorruptCrossL) + 6;

            // Grau
            Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), "Grau"); y += 32;
            // Rarities 0 to 5 are listed by casting the index.
            int rn = 6; float rw = (W - 8 * (rn - 1)) / rn;
            for (int i = 0; i < rn; i++) { Color rc = RarityInfo.Color((Rarity)(byte)i); if (DGo(new Rect(i * (rw + 8), y, rw, CorruptDonutOuter), RarityInfo.Name((Rarity)(byte)i), dbgEqRarity == i, rc, ref mouse, ref mouseIn, ev)) dbgEqRarity = i; }
            y += 54;

            // Estilo da armadura (fora do mítico) e, no Arcano e no Couro, o modelo
            if (!DbgMythic)
            {
                Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), "Estilo da armadura"); y += 32;
                float stw = Mathf.Min(200f, (W - SvmFogCell) / 4f);
                for (int i = 0; i < DbgStyles.Length; i++)
                {
                    var r = new Rect(i * (stw + 8), y, stw, CorruptDonutOuter);
                    string lab = DbgStyles[i]; bool on = dbgEqStyle == i;
                    Color col = i == 3 ? new Color(.60f, .89f, .48f) : i == 2 ? new Color(1f, .75f, .50f) : i == 1 ? new Color(.78f, .62f, 1f) : tc;
                    if (DGo(r, lab, on, col, ref mouse, ref mouseIn, ev)) dbgEqStyle = i;
                }
                y += 48;
                if (dbgEqStyle == 1 || dbgEqStyle == 3)   // linha do Arcano / do Couro de aventureiro
                {
                    string[] lab = dbgEqStyle == 1 ? new[] { "Modelo sorteado", "Abas Largas / Gola Alta", "Torto / Joalheiro", "Alto / Mangas Largas" } : new[] { "Modelo sorteado", "Caçador (arqueiro)", "Assassino de Ossos", "Ladino das Sombras" };
                    float aw = (W - SvmFogCell) / 4f;
                    // Button i maps to model i - 1, so the first button, -1, means a random model.
                    for (int i = 0; i < lab.Length; i++) { var r = new Rect(i * (aw + 8), y, aw, GlHalf); if (DGo(r, lab[i], dbgEqModel == i - 1, new Color(.78f, .62f, 1f), ref mouse, ref mouseIn, ev)) dbgEqModel = i - 1; }
                    y += CorruptCrossL;
                }
                y += 6;
            }

            // Conjunto (só no mítico)
            if (DbgMythic)
            {
                Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), "Conjunto"); y += 32;
                string[] sets = { "mythic_blood", "mythic_dark" };
                float sw = Mathf.Min(SideBuildR, (W - 8) / 2f);
                for (int i = 0; i < sets.Length; i++) { var r = new Rect(i * (sw + 8), y, sw, CorruptDonutOuter); if (DGo(r, MythicSets.ShortName(sets[i]), dbgEqSet == sets[i], MythicSets.AuraColor(sets[i]), ref mouse, ref mouseIn, ev)) dbgEqSet = sets[i]; }
                y += 54;
            }

            // Nível do item e maestria da arma
            DGrid("Nível do item", ref dbgEqLevel, 1, 50, new[] { 1, 10, 20, AscMax, IceRaidLevel, 50 }, ref mouse, ref mouseIn, ev);
            DGrid("Nível de maestria da arma escolhida (K)", ref dbgEqMastery, 1, AscMax, new[] { 1, 10, 20, AscMax }, ref mouse, ref mouseIn, ev);

            Gui.MenuSection(new Rect(0, y + 4, W, SvmFogCell), "Receber"); y += 32;
            string[] cmdLabs = { "Dar arma", "Dar armadura completa", "Dar arma + armadura", "Aplicar maestria" };
            float bw = (W - SvmFogCell) / 4f;
            for (int i = 0; i < cmdLabs.Length; i++)
                if (DGo(new Rect(i * (bw + 8), y, bw, 48), cmdLabs[i], false, Gui.GlassSub, ref mouse, ref mouseIn, ev))
                    try { if (i == 0) DbgGiveWeapon(); else if (i == 1) DbgGiveArmor(); else if (i == 2) { DbgGiveWeapon(); DbgGiveArmor(); } else DbgSetMastery(); }
                    catch (Exception ex) { Debug.LogWarning("Painel de testes (equipamentos): " + ex); }
            y += 56;

            // Ferramentas prontas — vestir direto, sem o passo da mochila
            if (!DbgMythic)
            {
                if (DGo(new Rect(0, y, W, CorruptCrossL), "Vestir armadura completa (" + DbgStyles[dbgEqStyle] + ")", false, RarityInfo.Color((Rarity)(byte)dbgEqRarity), ref mouse, ref mouseIn, ev))
                    try { DbgWearArmor(); } catch (Exception ex) { Debug.LogWarning("Painel de testes (vestir armadura): " + ex); }
                y += 52;
            }
            if (DbgMythic)
            {
                if (DGo(new Rect(0, y, W, CorruptCrossL), "Vestir conjunto mítico", false, MythicSets.AuraColor(dbgEqSet), ref mouse, ref mouseIn, ev))
                    try { DbgWearMythicSet(); } catch (Exception ex) { Debug.LogWarning("Painel de testes (conjunto mítico): " + ex); }
                y += 52;
            }

            // Fragmentos Corruptos — 1, 10 e 50 por clique.
            int[] csAmts = { 1, 10, 50 };
            float css = (W - FarCell) / 3f;
            for (int i = 0; i < csAmts.Length; i++)
            {
                string lab = csAmts[i] == 1 ? "+1 Fragmento Corrupto" : "+" + csAmts[i] + " Fragmentos Corruptos";
                if (DGo(new Rect(i * (css + 8), y, css, CorruptDonutOuter), lab, false, Gui.GlassSub, ref mouse, ref mouseIn, ev))
                { Save.mats[(int)Mat.CorruptShard] += csAmts[i]; GainPop((int)Mat.CorruptShard, csAmts[i]); WorldSave.Save(); }
            }
            y += 48;

            Gui.TextFit(new Rect(0, y + 4, W, GalHoldZ1), "Escolhido: " + ItemGen.WeaponBase[dbgEqWeapon] + "  ·  " + DbgGradeText + "  ·  nível " + dbgEqLevel + "  ·  vai para a bolsa  (Shift no +/− anda de 5)", PHay, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            y += 28;

            GUI.EndGroup();
            // Scroll is clamped against content height minus view height, and reclamped every
            // frame so a shrinking panel cannot leave it out of range.
            float vh = y + dbgEqScroll; float maxS2 = Mathf.Max(0f, vh - area.height);
            if (ev.type == UnityEngine.EventType.ScrollWheel && area.Contains(ev.mousePosition)) { dbgEqScroll = Mathf.Clamp(dbgEqScroll + ev.delta.y * 30f, 0f, maxS2); ev.Use(); }
            dbgEqScroll = Mathf.Clamp(dbgEqScroll, 0f, maxS2);
        }

    }
}
