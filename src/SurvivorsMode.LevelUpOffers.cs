/*
 * Runs the level-up flow and rebuilds the player's derived stats, and also draws several HUD
 * pieces and sets up the survival camera. OpenLevelUp calls BuildOffer, which rolls a grade for
 * every candidate upgrade and fills offer with up to four picks: one from each non-empty pool
 * (weapons, runes, stats, crystals), then random picks from what is left. Choose applies the
 * chosen Opt to classLv, weapons, runes, crystalSlots or stats/statPw. It then calls ApplyStats,
 * which recomputes every derived player value from those totals before running talents, blessings,
 * gear and runes. After that, Choose either hands off to a chest or shrine finisher, or consumes
 * one pending level, resumes play and reopens the screen while levels remain. The other methods
 * draw the exit marker, ranking panel and score line, cap hit effects per frame, and install or
 * remove the survival camera hooks.
 */
using System.Collections.Generic;


using UnityEngine;




namespace SelvaNex

{
    public partial class SurvivorsMode

    {
/// <summary>
/// Projects a point above the exit into GUI units by dividing screen pixels by Gui.Scale and
/// flipping y, because Unity screen y grows upward and GUI y grows downward. If that point is
/// visible and inside the margin band, a label pill is drawn on it; otherwise a pill at the screen
/// edge points toward the exit.
/// </summary>
void DrawExitMarker()

        {

            // Cristal de Lumenrael: moldura flutuante com a tecla

            if (exitCrystal == null || cam == null || player == null) return;

            Vector3 sp = cam.WorldToScreenPoint(exitPos + Vector3.up * BossIntroDur);

            float sx = sp.x / Gui.Scale, sy = (Screen.height - sp.y) / Gui.Scale;

            // sp.z > 0 rejects points behind the camera, whose projection would land mirrored on
            // screen. The top margin is 120 and the bottom margin is 220, so points near those
            // bands switch to the edge pill.
            bool onScreen = sp.z > 0f && sx > 40 && sx < Gui.W - 40 && sy > 120 && sy < Gui.H - 220;

            if (onScreen)

            {

                Rect pill = new Rect(sx - 90, sy - 30, 180, 28);

                Gui.RoundRect(pill, new Color(AuraMovePerTier, 0.05f, 0.09f, 0.75f), 12);

                Gui.RoundFrame(pill, new Color(LumenCyan.r, LumenCyan.g, LumenCyan.b, 0.85f), 1.2f, 12);

                // Stage exits read as the altar portal, and as next phase rather than next level
                // once stageLevel >= 2. Other exits read as the crystal. The [F] prompt appears
                // only while nearExit is set.
                string es = exitIsStage

                    ? (nearExit ? (stageLevel >= 2 ? "[F]  PRÓXIMA FASE" : "[F]  PRÓXIMO NÍVEL") : "PORTAL DO ALTAR")

                    : (nearExit ? "[F]  CONCLUIR" : "CRISTAL DE LUMENRAEL");

                Gui.TextFit(new Rect(pill.x + 6, pill.y, pill.width - 12, pill.height), es, 14, LumenCyan, TextAnchor.MiddleCenter, 1);

            }

            else

            {

                // Expresses the flattened direction to the exit in camera axes: x is how far to
                // the right and y how far forward. For example, an exit straight to the camera's
                // right gives dir (1,0), which puts the pill at x = Gui.W/2 + (Gui.W/2 - 150) and
                // at vertical centre.
                Vector3 to = (exitPos - player.transform.position).Flat().normalized;

                Vector3 fwd = cam.transform.forward.Flat().normalized;

                Vector3 rt = cam.transform.right.Flat().normalized;

                Vector2 dir = new Vector2(Vector3.Dot(to, rt), Vector3.Dot(to, fwd));

                // A near-zero direction, such as when standing on the exit, is left unnormalized,
                // so the pill stays near screen centre instead of jumping to an edge.
                if (dir.sqrMagnitude > 0.0001f) dir.Normalize();

                float ex = Gui.W / 2f + dir.x * (Gui.W / 2f - 150f);

                // The y term is subtracted because forward must map to the upper part of the
                // screen while GUI y grows downward.
                float ey = Gui.H / 2f - dir.y * (Gui.H / 2f - 240f);

                Rect pill = new Rect(ex - 90, ey - 16, 180, 32);

                Gui.RoundRect(pill, new Color(AuraMovePerTier, 0.05f, 0.09f, 0.75f), 12);

                Gui.RoundFrame(pill, new Color(LumenCyan.r, LumenCyan.g, LumenCyan.b, 0.85f), 1.2f, 12);

                Icon(new Rect(pill.x + PulseMax, pill.y + 8, 16, 16), "gem", LumenCyan);

                Gui.Text(new Rect(pill.x + 46, pill.y, pill.width - CopaSea, pill.height), exitIsStage ? "PORTAL" : "CRISTAL", 15, LumenCyan, TextAnchor.MiddleLeft, 1);

                // Arrows appear only when the sideways part of dir exceeds 0.3, so exits mostly
                // ahead or behind show no arrow.
                if (dir.x < -0.3f) Gui.Text(new Rect(pill.x + 4, pill.y, 20, pill.height), "◀", 15, LumenCyan, TextAnchor.MiddleCenter, 1);

                if (dir.x > 0.3f) Gui.Text(new Rect(pill.xMax - 22, pill.y, 20, pill.height), "▶", 15, LumenCyan, TextAnchor.MiddleCenter, 1);

            }

        }


        /// <summary>
        /// Modal board drawn over a dimmed full screen. rankOpen is cleared by the close button, by
        /// Escape, or when drawing the board throws.
        /// </summary>
        void DrawRankingPanel()

        {

            float sw = Gui.W, sh = Gui.H;

            Gui.Rect(new Rect(0, 0, sw, sh), new Color(0f, 0f, 0f, UltPerHit));

            Rect r = new Rect(sw / 2 - 480, sh / 2 - 360, 960, 720);

            Gui.GlassPanel(r, 20);

            Gui.RoundFrame(r, new Color(HudGold.r, HudGold.g, HudGold.b, UltPerHit), 1.5f, 20);

            Titles.VoxelText(new Rect(r.x, r.y + 14, r.width, 56), "RANKING", 40, Gui.Accent, 1, 3, TextAnchor.MiddleCenter);

            OrnateRule(r.center.x, r.y + 74f, 260f, 1f, HudGold);

            Gui.Text(new Rect(r.x, r.y + 82, r.width, 24), ModeTitle, 15, HudSub, TextAnchor.MiddleCenter, 1);

            Rect inner = new Rect(r.x + 30, r.y + 116, r.width - 60, r.height - MiniSize);

            Gui.GlassInset(inner, 14);

            // A failing board is logged and the panel closes, so the exception is not raised again
            // on every GUI event.
            try { GameRanking.DrawBoard(new Rect(inner.x + 8, inner.y + 8, inner.width - 16, inner.height - 16), RankBoard); }

            catch (System.Exception e) { UnityEngine.Debug.LogWarning("[Survivors] ranking: " + e.Message); rankOpen = false; }

            if (Gui.MenuButton(new Rect(r.center.x - 130, r.yMax - 72, 260, 52), "FECHAR", "exit"))

            { rankOpen = false; return; }

            // Escape is consumed with Use so other handlers processing the same event do not also
            // react to it.
            Event e2 = Event.current;

            if (e2.type == EventType.KeyDown && e2.keyCode == KeyCode.Escape) { e2.Use(); rankOpen = false; }

        }

        /// <summary>
        /// lastScore is computed lazily only while it is not positive, so a real score of zero is
        /// recomputed on every call. The essence gain is placed after the measured width of the
        /// score text so the two never overlap.
        /// </summary>
        void DrawScoreLine(float y)

        {

            if (lastScore <= 0) lastScore = ComputeScore();

            Gui.Text(new Rect(Gui.W / 2 - 300, y, 300, 40), "PONTOS", 18, HudSub, TextAnchor.MiddleRight, 1);

            Gui.Text(new Rect(Gui.W / 2 + 14, y - 4, 300, 46), scoreText.Get(lastScore), 36, Gui.Accent, TextAnchor.MiddleLeft, 3);

            DrawEssenceGain(Gui.W / 2f + PulseMax + Gui.TextWidth(scoreText.Get(lastScore), 36) + 30f, y - 2f);

        }
/// <summary>
/// Indexes StatCaps by the enum's numeric value, so the order of that array must match SStat.
/// </summary>
static int StatCap(SStat s) { return StatCaps[(int)s]; }
/// <summary>
/// Lv counts how many times a stat was picked, and Pw sums the grade gains of those picks; a
/// missing key reads as 0 for both. Two picks can give Lv 2 while Pw is any sum of two Gain values.
/// </summary>
int Lv(SStat s) { int v; return stats.TryGetValue(s, out v) ? v : 0; }

        float Pw(SStat s) { float v; return statPw.TryGetValue(s, out v) ? v : 0f; }


        // Alcance: amplifica áreas e acertos laterais das habilidades

        float ReachMult { get { return 1f + 0.1f * Pw(SStat.Alcance); } }
        /// <summary>
        /// Every value below is assigned, not added to, so repeated calls rebuild the same base
        /// from stats, crystals and character data. Current hp keeps its ratio to maxHp.
        /// </summary>
        void ApplyStats()

        {

            if (player == null) return;

            // A maxHp of zero or less is treated as full health, which avoids dividing by zero.
            float ratio = player.maxHp > 0 ? player.hp / player.maxHp : 1f;

            float baseHp = player.weapon != null ? player.weapon.MaxHp : 150f;

            SurvivorsCharacter ch = Char;

            // Example: weapon MaxHp 150, Vida Pw 2 and ch.hp 1 give 150 × 1.6 × 1.3 = 312.
            player.maxHp = baseHp * (12f / 7.5f) * (1 + 0.15f * Pw(SStat.Vida)) * ch.hp;

            // The lower clamp of 1 keeps a recalculation from ever leaving the player at zero hp.
            player.hp = Mathf.Clamp(player.maxHp * ratio, 1f, player.maxHp);

            // Only the part of classPw above 1 scales stats. Its cooldown share is capped at 12
            // points and its attack-speed share at 0.9.
            float classPwTail = classPw - 1f;

            player.damageMult = ((1 + 0.1f * Pw(SStat.Dano) + 0.15f * classPwTail) * ch.dmg) * (1 + 0.08f * Crys(CKind.Dano)) * AuraDmgMult;

            player.moveMult = (1.18f + 0.07f * Pw(SStat.Velocidade)) * ch.speed * AuraMoveMult;

            player.critChance = 0.05f * Pw(SStat.Critico) + ch.crit + 0.04f * Crys(CKind.Critico);

            player.critMult = 1.75f + ch.critBonus + 0.1f * Crys(CKind.Critico);

            // Cooldown shrinks by a factor of 0.94 per point, with a floor of 0.3. For example,
            // Recarga Pw 5 plus a class tail of 2 gives 0.94^7 ≈ 0.648, before ch.cdr is applied.
            player.cooldownMult = Mathf.Max(0.3f, Mathf.Pow(0.94f, Pw(SStat.Recarga) + Mathf.Min(classPwTail, 12f))) * ch.cdr;

            player.atkSpeed = 0.08f * Pw(SStat.VelAtaque) + Mathf.Min(0.06f * classPwTail, 0.9f) + ch.atk + Mathf.Min(0.07f * Crys(CKind.VelAtaque), 1.2f);

            player.lifesteal = AuraMovePerTier * Pw(SStat.RouboVida) + ch.steal + Mathf.Min(0.015f * Crys(CKind.RouboVida), 0.3f);

            // The player's own regen is zeroed and regeneration is kept in this mode's regen field
            // instead.
            player.regenPerSec = 0f;

            regen = 0.005f * Pw(SStat.Regeneracao) + ch.regen;

            // Damage taken shrinks by a factor of 0.95 per Armadura point, and never drops below
            // 0.25 before the character factor.
            player.damageTakenMult = Mathf.Max(0.25f, Mathf.Pow(0.95f, Pw(SStat.Armadura))) * ch.taken;

            // Extra jumps use the pick count (Lv), not accumulated power, so grade does not affect
            // them.
            player.extraJumps = Lv(SStat.PuloExtra);

            player.jumpMult = 1f + 0.1f * Pw(SStat.Impulso);

            player.dodgeCdMult = Mathf.Max(0.2f, Mathf.Pow(0.88f, Pw(SStat.Rolamento)));

            player.ultGainMult = 0f;

            pickupR = CamDistMin * (1 + 0.3f * Pw(SStat.Coleta) + ch.pickup) * MagnetRadiusMult;

            xpMult = (1 + 0.12f * Pw(SStat.Sabedoria)) * (1 + 0.1f * Crys(CKind.Experiencia)) * ForgeXpMult;

            areaMult = ch.area * (1 + 0.08f * Pw(SStat.Amplitude));

            player.skillArea = 1f + 0.08f * Pw(SStat.Amplitude);

            // Talents, blessings, gear and runes run last, after every base value above has been
            // assigned.
            ApplyTalents();

            ApplyBlessings();

            ApplyGear();

            ApplyRunes();

        }
/// <summary>
/// Runes take their level cap from ForgeCap(1), while weapons use ForgeCap(0).
/// </summary>
int RuneMax { get { return ForgeCap(1); } }

        /// <summary>
        /// Rebuilds three parallel arrays that share runes' indexing. For example, pw 1 gives power
        /// 0.36 and chance 0.155; the chance reaches its 0.7 cap at pw ≈ 16.6.
        /// </summary>
        void ApplyRunes()

        {

            if (player == null) return;

            int n = runes.Count;

            player.runeEls = new Element[n];

            player.runePow = new float[n];

            player.runeChance = new float[n];

            for (int i = 0; i < n; i++)

            {

                player.runeEls[i] = runes[i].el;

                player.runePow[i] = 0.25f + 0.11f * runes[i].pw;

                player.runeChance[i] = Mathf.Min(0.7f, 0.12f + 0.035f * runes[i].pw);

            }

            if (player.model != null)

            {

                // The weapon effect's reach grows by 0.05 per total rune level from 1.6, capped at
                // PadReach. Dual-wield weapons also get the effect on the left socket.
                int tot = 0; foreach (var r in runes) tot += r.lv;

                float reach = Mathf.Min(PadReach, 1.6f + 0.05f * tot);

                WeaponFx.Attach(player.model.weaponSocket, Rarity.Epic, player.runeEls, player.weaponId, reach);

                if (WeaponRegistry.DualWield(player.weaponId)) WeaponFx.Attach(player.model.weaponSocketL, Rarity.Epic, player.runeEls, player.weaponId, reach);

            }

        }
/// <summary>
/// These tables are indexed by weapon kind and switch sets with Bagunca. BuildOffer walks
/// WeaponNames' length against WeaponIds, so the tables must line up.
/// </summary>
static string[] WeaponNames { get { return Bagunca ? BagAutoNames : ClassicAutoNames; } }

        static string[] WeaponDesc { get { return Bagunca ? BagAutoDesc : ClassicAutoDesc; } }

        static Color[] WeaponColors { get { return Bagunca ? BagAutoColors : ClassicAutoColors; } }

        int WeaponMaxLv { get { return ForgeCap(0); } }

        /// <summary>
        /// Bag weapons bypass the cache, and ids outside the cache are fetched again on every call.
        /// Ids in range are fetched once and then reused.
        /// </summary>
        static Texture2D WeaponIcon(int weaponId)

        {

            if (WeaponRegistry.IsBag(weaponId)) return BagWeapons.Icon(weaponId);

            if (weaponId < 0 || weaponId >= weaponIconCache.Length) return ItemIcons.WeaponTypeIcon(weaponId);

            Texture2D t = weaponIconCache[weaponId];

            return t != null ? t : (weaponIconCache[weaponId] = ItemIcons.WeaponTypeIcon(weaponId));

        }
/// <summary>
/// The counter resets the first time the function is called in a new frame. Only the first budget
/// calls in a frame return true; for example, at PerfTier level 1 calls 1 to 4 pass and the 5th
/// fails.
/// </summary>
static bool HitFxBudget()

        {

            if (Time.frameCount != hitFxFrame) { hitFxFrame = Time.frameCount; hitFxCount = 0; }

            int budget = PerfTier.Level >= 2 ? 2 : (PerfTier.Level == 1 ? 4 : 7);

            if (GfxPrefs.Particles <= 0) budget = 1;   // partículas desligadas: explosões só simples

            return ++hitFxCount <= budget;

        }
/// <summary>
/// Kinds 0 to 6 map to their weapon classes, and any other value becomes WBullets. The
/// back-reference to this mode and the kind are set on every new weapon.
/// </summary>
SWeapon MakeWeapon(int kind)

        {

            SWeapon w;

            switch (kind)

            {

                case 0: w = new WSlash(); break;

                case 1: w = new WArrows(); break;

                case 2: w = new WFireball(); break;

                case 3: w = new WShock(); break;

                case 4: w = new WChakram(); break;

                case 5: w = new WLightning(); break;

                case 6: w = new WOrbit(); break;

                default: w = new WBullets(); break;

            }

            w.m = this; w.kind = kind;

            return w;

        }
/// <summary>
/// Does nothing with no pending levels. An empty offer clears pendingLevels so the screen is not
/// reopened with nothing left to offer. Time is paused only when NetOn is off, and the timers use
/// unscaledTime because timeScale may be 0.
/// </summary>
void OpenLevelUp()

        {

            if (pendingLevels <= 0) return;

            BuildOffer();

            if (offer.Count == 0) { pendingLevels = 0; return; }

            st = St.LevelUp;

            chestPick = false;

            revealStart = Time.unscaledTime;

            menuT = Time.unscaledTime;

            LevelUpFx.Wings(player, Gui.Accent);

            if (!NetOn) Time.timeScale = 0f;

            Sfx.Play(Snd.Loot, 0.8f, 1.2f);

        }
/// <summary>
/// Luck is capped at 0.3 and the thresholds are cumulative. With luck 0, grades 3, 2, 1 and 0 come
/// up 3%, 9%, 26% and 62% of the time; with luck 0.3 the cutoffs are 0.15, 0.39 and 0.86, giving
/// 15%, 24%, 47% and 14%.
/// </summary>
int RollGrade()

        {

            float luck = Mathf.Min(LuckyChance + BlessLuck, 0.3f);

            double r = rng.NextDouble();

            if (r < 0.03 + luck * 0.4) return 3;

            if (r < 0.12 + luck * 0.9) return 2;

            if (r < 0.38 + luck * 1.6) return 1;

            return 0;

        }
/// <summary>
/// Gain clamps the grade into the four-entry table. Pc rounds and floors at 1, so descriptions
/// never show +0%.
/// </summary>
static float Gain(int grade) { return GradeGain[Mathf.Clamp(grade, 0, 3)]; }
static int Pc(float v) { return Mathf.Max(1, Mathf.RoundToInt(v)); }

        /// <summary>
        /// Uses the same per-point class coefficients as ApplyStats: 0.15 damage, 0.06 attack speed
        /// and a 0.94 cooldown factor, without the caps. For example, g = 1 reads +15%, +6% and
        /// -6%.
        /// </summary>
        static string ClassUpDesc(float g)

        {

            return "+" + Pc(15f * g) + "% dano  •  +" + Pc(6f * g) + "% vel. ataque  •  -" +

                Pc((1f - Mathf.Pow(0.94f, g)) * 100f) + "% recarga";

        }

        /// <summary>
        /// The size bonus is listed only when the next level raises FormLv.
        /// </summary>
        static string AutoUpDesc(SWeapon sw, float g, bool bonusProj)

        {

            string s = "+" + Pc(22f * g) + "% dano  •  +" + Pc((1f / Mathf.Pow(FluidMove, g) - 1f) * 100f) + "% vel. ataque";

            if (FormLv(sw.lv + 1) > FormLv(sw.lv)) s += "  •  +7% tamanho";

            if (bonusProj) s += "  •  +1 projétil";

            return s;

        }

        /// <summary>
        /// Levels 1–2 give 1, 3–4 give 2, and so on, with 9–10 giving 5. Above 10 it gains 1 per
        /// ten levels, capped at 9. The form therefore steps up at levels 3, 5, 7, 9, 20, 30, 40
        /// and 50.
        /// </summary>
        static int FormLv(int lv)

        {

            if (lv > 10) return Mathf.Min(9, 5 + (lv - 10) / 10);

            return 1 + (Mathf.Max(1, lv) - 1) / 2;

        }
/// <summary>
/// The grade is rolled when the offer is built and stored in the Opt, so Choose applies exactly the
/// gain that the description showed.
/// </summary>
void BuildOffer()

        {

            offer.Clear();

            List<Opt> upClass = new List<Opt>(), upRune = new List<Opt>(), ups = new List<Opt>(), upCrystals = new List<Opt>();

            if (classLv < WeaponMaxLv)

            {

                int g = RollGrade();

                upClass.Add(new Opt { k = OptKind.UpClass, title = WeaponRegistry.NameOf(chosenWeapon) + "  Nv " + (classLv + 1), desc = ClassUpDesc(Gain(g)), col = Gui.Accent, typeGroup = 0, grade = g });

            }

            foreach (var w in weapons)

            {

                if (w.lv >= WeaponMaxLv) continue;

                // The bonus projectile is rolled only while extra < 4, and Choose checks that
                // limit again.
                bool bonus = w.extra < 4 && rng.NextDouble() < ProjChance;

                int g = RollGrade();

                upClass.Add(new Opt { k = OptKind.UpWeapon, id = w.kind, title = WeaponNames[w.kind] + "  Nv " + (w.lv + 1) + (bonus ? "  +1 PROJÉTIL" : ""), desc = AutoUpDesc(w, Gain(g), bonus), col = WeaponColors[w.kind], typeGroup = 0, bonusProj = bonus, grade = g });

            }

            if (weapons.Count < 3)

            {

                for (int i = 0; i < WeaponNames.Length; i++)

                {

                    bool owned = weapons.Exists(x => x.kind == i);

                    // Owned kinds are skipped, and so is the kind whose WeaponIds entry equals
                    // chosenWeapon.
                    if (!owned && WeaponIds[i] != chosenWeapon) { int g = RollGrade(); upClass.Add(new Opt { k = OptKind.NewWeapon, id = i, title = "NOVA: " + WeaponNames[i], desc = WeaponDesc[i], col = WeaponColors[i], typeGroup = 0, grade = g }); }

                }

            }

            foreach (var r in runes)

            {

                if (r.lv >= RuneMax) continue;

                int g = RollGrade();

                upRune.Add(new Opt { k = OptKind.UpRune, id = (byte)r.el, title = RuneName((byte)r.el) + "  Nv " + (r.lv + 1), desc = RuneUpDesc((byte)r.el, r.pw, Gain(g)), col = Elements.Color(r.el), typeGroup = 1, grade = g });

            }

            if (runes.Count < 4)

            {

                // Rune element ids run from 1 to 7, so element 0 is never offered.
                for (int ri = 1; ri <= 7; ri++)

                {

                    if (runes.Exists(x => (byte)x.el == ri)) continue;

                    int g = RollGrade();

                    upRune.Add(new Opt { k = OptKind.NewRune, id = ri, title = "NOVA: " + RuneName(ri), desc = RuneNewDesc(ri, Gain(g)), col = Elements.Color((Element)(byte)ri), typeGroup = 1, grade = g });

                }

            }

            for (int i = 0; i < StatNames.Length; i++)

            {

                SStat s = (SStat)i;

                int lv = Lv(s), cap = StatCap(s);

                if (lv >= cap) continue;

                // Segunda Chance só aparece a partir do Nv 5 e com 30% de chance

                if (s == SStat.SegundaChance && (plvl < 5 || !(rng.NextDouble() <= 0.3))) continue;

                int g = RollGrade();

                ups.Add(new Opt { k = OptKind.Stat, id = i, title = StatNames[i] + "  Nv " + (lv + 1), desc = StatUpDesc(s, Gain(g)), col = StatColor(s), typeGroup = 2, grade = g });

            }

            foreach (var cs in crystalSlots)

            {

                if (cs.lv >= CrystalMax) continue;

                int g = RollGrade();

                int nl = cs.lv + 1;

                upCrystals.Add(new Opt { k = OptKind.UpCrystal, id = (int)cs.kind, title = CrystalCardName((int)cs.kind) + "  Nv " + nl, desc = CrystalUpDesc(cs.kind, cs.pw, cs.pw + Gain(g), cs.lv, nl), col = CrystalColors[(int)cs.kind], typeGroup = 3, grade = g });

            }

            if (crystalSlots.Count < 4)

            {

                for (int ci = 0; ci < CrystalNames.Length; ci++)

                {

                    if (crystalSlots.Exists(x => (int)x.kind == ci)) continue;

                    int g = RollGrade();

                    upCrystals.Add(new Opt { k = OptKind.NewCrystal, id = ci, title = NewCrystalTitle(ci), desc = CrystalUpDesc((CKind)ci, 0f, Gain(g), 0, 1), col = CrystalColors[ci], typeGroup = 3, grade = g });

                }

            }

            // Quatro potes, um sorteado em cada: armas, runas, atributos, cristais.

            foreach (List<Opt> pool in new List<Opt>[] { upClass, upRune, ups, upCrystals })

            {

                // The first pass takes one random pick from each non-empty pool so the offer mixes
                // categories. The loop below fills the remaining slots uniformly from all
                // leftovers. For example, if only the stat and weapon pools have entries, two
                // picks come from this pass and two from the leftovers.
                if (pool.Count > 0 && offer.Count < 4) { int i = rng.Next(pool.Count); offer.Add(pool[i]); pool.RemoveAt(i); }

            }

            List<Opt> extra = new List<Opt>();

            extra.AddRange(upClass); extra.AddRange(upRune); extra.AddRange(ups); extra.AddRange(upCrystals);

            while (offer.Count < 4 && extra.Count > 0) { int i = rng.Next(extra.Count); offer.Add(extra[i]); extra.RemoveAt(i); }

        }

        static Color StatColor(SStat s)

        {

            switch (s)

            {

                case SStat.Velocidade: case SStat.PuloExtra: case SStat.Impulso: case SStat.Rolamento: return new Color(0.5f, 1f, 0.85f);

                case SStat.Vida: case SStat.Armadura: case SStat.Esquiva: case SStat.Escudo: return new Color(UltPerHit, 0.8f, 1f);

                case SStat.Dano: case SStat.Critico: case SStat.VelAtaque: case SStat.Espinhos: return new Color(1f, 0.7f, 0.45f);

                case SStat.SegundaChance: return new Color(1f, 0.9f, 0.5f);

                default: return new Color(0.75f, 0.9f, 1f);

            }

        }
/// <summary>
/// Ignores out-of-range indices. Every branch checks its cap again before changing anything, so
/// applying an offer cannot push a level past its maximum.
/// </summary>
void Choose(int i)

        {

            if (i < 0 || i >= offer.Count) return;

            Opt c = offer[i];

            float g = Gain(c.grade);

            switch (c.k)

            {

                // Class picks raise classLv and add the grade gain to classPw, which ApplyStats
                // then reads.
                case OptKind.UpClass: if (classLv < WeaponMaxLv) { classLv++; classPw += g; } break;

                case OptKind.NewWeapon:

                    {

                        SWeapon nw = MakeWeapon(c.id);

                        nw.lv = 1; nw.pw = g; weapons.Add(nw);

                    }

                    break;

                case OptKind.UpWeapon:

                    // Every owned weapon of the matching kind below the cap is upgraded.
                    foreach (var w in weapons)

                        if (w.kind == c.id && w.lv < WeaponMaxLv) { w.lv++; w.pw += g; if (c.bonusProj && w.extra < 4) w.extra++; }

                    break;

                case OptKind.NewRune: runes.Add(new RuneSlot { el = (Element)(byte)c.id, lv = 1, pw = g }); break;

                case OptKind.UpRune: foreach (var r in runes) if ((byte)r.el == c.id && r.lv < RuneMax) { r.lv++; r.pw += g; } break;

                case OptKind.NewCrystal:

                    if (crystalSlots.Count < 4) crystalSlots.Add(new CrystalSlot { kind = (CKind)c.id, lv = 1, pw = g });

                    break;

                case OptKind.UpCrystal: foreach (var cs in crystalSlots) if ((int)cs.kind == c.id && cs.lv < CrystalMax) { cs.lv++; cs.pw += g; } break;

                case OptKind.Blessing: TakeBlessing(c.id, g); break;

                default:

                    {

                        SStat s = (SStat)c.id;

                        // Any other kind is treated as a stat: the level rises by one and the
                        // grade gain is added to that stat's power.
                        if (Lv(s) < StatCap(s)) { stats[s] = Lv(s) + 1; statPw[s] = Pw(s) + g; }

                        // Picking Escudo resets shieldT.
                        if (s == SStat.Escudo) shieldT = 0f;

                        break;

                    }

            }

            ApplyStats();

            if (player != null)

            {

                Fx.Burst(player.transform.position + Vector3.up * 1.2f, c.col, 20, 6f, 0.12f, UltPerHit);

                // Only grades 2 and above get floating text and a coin sound, with a higher pitch
                // for grade 3.
                if (c.grade >= 2)

                {

                    Color gc = GradeColors[Mathf.Clamp(c.grade, 0, 3)];

                    Fx.Text(GradeNames[Mathf.Clamp(c.grade, 0, 3)] + "!", player.transform.position + Vector3.up * PadReach, gc, 1.3f);

                    Sfx.Play(Snd.Coin, UltPerHit, c.grade >= 3 ? 1.6f : 1.4f);

                }

            }

            // Chest and shrine picks return here, before pendingLevels or timeScale are touched,
            // leaving those finishers to restore play.
            if (chestPick)

            {

                FinishChest();

                return;

            }

            if (shrinePick)

            {

                FinishShrinePick();

                return;

            }

            pendingLevels--;

            Time.timeScale = 1f;

            st = St.Play;

            // A pending chest reward takes priority; otherwise any remaining levels open the next
            // level-up screen straight away.
            if (TryPendingChestReward()) return;

            if (pendingLevels > 0) OpenLevelUp();

        }
/// <summary>
/// The hooks and third-person flag are set before the null check, so they take effect even when
/// there is no rig or player. With snap, the yaw is aligned to the player's facing and the camera
/// jumps straight into place.
/// </summary>
void BeginSurvCamera(bool snap)

        {

            CameraRig rig = CameraRig.I;

            camOn = true;

            camPull = -1f;

            CameraRig.Collide = SurvCamCollide;

            CameraRig.GroundAt = SurvGround;

            KeyboardBrain.ThirdPerson = true;

            if (rig == null || player == null) return;

            rig.showcase = false;

            rig.targets.Clear();

            rig.follow = player.transform;

            rig.followSharp = true;

            rig.followSide = 0f;

            rig.followHeight = 1.7f;

            rig.followPitch = camPitch;

            rig.followDist = camDist;

            rig.fovBoost = 9f;

            if (snap)

            {

                Vector3 f = player.facing.sqrMagnitude > 0.01f ? player.facing : Vector3.forward;

                // Atan2(x, z) gives a yaw with 0 along +Z; facing +X gives 90 degrees.
                rig.followYaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;

                rig.SnapTo(player.transform.position + Vector3.up * 1.7f, camDist);

            }

        }
/// <summary>
/// Clears each hook only if it still points at this mode's delegate, so a hook set by other code is
/// left in place. It also frees the cursor and returns the rig to its default follow settings.
/// </summary>
void EndSurvCamera()

        {

            camOn = false;

            if (CameraRig.Collide == SurvCamCollide) CameraRig.Collide = null;

            if (CameraRig.GroundAt == SurvGround) CameraRig.GroundAt = null;

            KeyboardBrain.ActionCam = false;

            KeyboardBrain.CursorFree = false;

            KeyboardBrain.FreeLook = false;

            KeyboardBrain.ThirdPerson = false;

            if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;

            Cursor.visible = true;

            CameraRig rig = CameraRig.I;

            if (rig != null)

            {

                rig.followSharp = false;

                rig.followSide = 0f;

                rig.fovBoost = 0f;

                rig.followHeight = 1f;

                rig.followPitch = 52f;

            }

        }
    }

}
