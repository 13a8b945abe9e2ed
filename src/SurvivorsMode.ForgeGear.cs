/*
 * Tracks the persistent forge progression, draws its menu, runs the breakable crystal fountains
 * and applies gear bonuses to the player. Forge levels and essence are read once from PlayerPrefs
 * into forgeLv and essence, and every forge accessor loads them first. Purchases and banked
 * essence are written back at once. Fountains are built into the shared fountains list and under
 * fountainRoot; that list is pruned each update and rolls one passive when a fountain breaks. Gear
 * counts and power in gearN/gearPw feed ApplyGear, and when Bagunca is set each gear call goes to
 * the bag-item methods instead.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // fase de grama: campo da fase 0, ou o primeiro estágio da fase 3
        public static bool GrassPhase
        {
            // False when there is no instance or it is not running; otherwise true in phase 0, or
            // in phase 3 only while stageLevel is 0.
            get { return I != null && I.running && (I.phase == 0 || (I.phase == 3 && I.stageLevel == 0)); }
        }

        static string CapText(int n)
        {
            // Uses the same 10 + 10·n formula as ForgeCap, so n = 2 gives "Nível máximo 30".
            return "Nível máximo " + (10 + 10 * n);
        }

        void LoadForge()
        {
            // A non-null forgeLv means the data is already loaded, so PlayerPrefs are read only on
            // the first call.
            if (forgeLv != null) return;
            forgeLv = new int[Forge.Length];
            // A negative saved essence value is raised to 0.
            essence = Mathf.Max(0, PlayerPrefs.GetInt(PrefEssence, 0));
            // Each saved level is clamped to 0..Max of its line, so a stored value above the
            // current Max is capped.
            for (int i = 0; i < Forge.Length; i++)
                forgeLv[i] = Mathf.Clamp(PlayerPrefs.GetInt(PrefForge + Forge[i].id, 0), 0, Forge[i].Max);
        }

        int ForgeLevel(int line)
        {
            LoadForge();
            // An out-of-range line index is clamped to the first or last line rather than
            // throwing.
            return forgeLv[Mathf.Clamp(line, 0, forgeLv.Length - 1)];
        }

        /// <summary>
        /// Level 0 gives a cap of 10 and level 3 gives 40.
        /// </summary>
        int ForgeCap(int line) { return 10 + 10 * ForgeLevel(line); }

        float ForgeXpMult { get { return 1f + 0.1f * ForgeLevel(4); } }
        float ForgeCrystalMult { get { return 1f + 0.15f * ForgeLevel(3); } }

        int BoostCrystals(int v)
        {
            float x = v * ForgeCrystalMult;
            int i = Mathf.FloorToInt(x);
            // Rounds at random in proportion to the fraction. For v = 3 at ×1.3, x = 3.9, so i is
            // 3 and becomes 4 with 90% chance; the Max below keeps the result at least v.
            if (rng.NextDouble() < (x - i)) i++;
            return Mathf.Max(v, i);
        }

        // Essência pela partida: abates, estágio/chefe, nível sem fim, minutos em campo e +50 na vitória
        int RunEssence()
        {
            // A concluded run also counts as a win.
            bool win = st == St.Victory || concluded;
            // Wins and endless runs get the full weight of 3. Otherwise the weight is stageLevel
            // plus one for a downed boss, clamped to 0..3.
            int killWeight = win || endless ? 3 : Mathf.Clamp(stageLevel + (bossDown ? 1 : 0), 0, 3);
            // Example with no win or endless, 100 kills, stageLevel 1, boss down, MapTier 0 and
            // 150 s: 5 + 5 + 2·20 + 0 + 2·3 = 56, before DiffReward.
            int essEarn = 5 + myKills / 20 + killWeight * (20 + MapTier * 10) + (endless ? endlessTier * 12 : 0) + Mathf.FloorToInt(runClock / 60f) * 3 + (win ? 50 : 0);
            return Mathf.Max(0, Mathf.RoundToInt(essEarn * DiffReward));
        }

        void BankEssence()
        {
            LoadForge();
            // Nothing is banked without a player.
            if (player == null) return;
            // Sair do modo (Castelo/TAB) não conta — só morrer, vencer, ou >= 1 min em campo
            if (st != St.Dead && st != St.Victory && runClock < 60f) return;
            // Kept in essRun so the end screen shows the same total that was banked.
            essRun = RunEssence();
            // Only the increase since the last bank is paid, because essBanked records what this
            // run already added. Calling this again only adds new earnings.
            int add = essRun - essBanked;
            if (add <= 0) return;
            essBanked = essRun;
            essence += add;
            PlayerPrefs.SetInt(PrefEssence, essence);
            PlayerPrefs.Save();
        }

        bool TryBuyForge(int line)
        {
            LoadForge();
            ForgeLine l = Forge[line];
            int lv = forgeLv[line];
            // cost[lv] is the price from lv to lv+1; a maxed line or too little essence returns
            // false with nothing changed.
            if (lv >= l.Max || essence < l.cost[lv]) return false;
            essence -= l.cost[lv];
            forgeLv[line] = lv + 1;
            PlayerPrefs.SetInt(PrefEssence, essence);
            // Each line is saved under PrefForge plus its id.
            PlayerPrefs.SetInt(PrefForge + l.id, forgeLv[line]);
            PlayerPrefs.Save();
            return true;
        }

        // --- DRAWING ---
        void DrawForgeCorner(float W)
        {
            LoadForge();
            // A 300×50 box anchored 330 units from the right edge.
            Rect b = new Rect(W - 330, 28, 300, 50);
            // The offset dark rect behind the box acts as a drop shadow.
            Gui.RoundRect(new Rect(b.x + 2, b.y + 4, b.width, b.height), new Color(0f, 0f, 0f, .35f), 14);
            Gui.RoundRect(b, new Color(.04f, .06f, .12f, .88f), 14);
            Gui.RoundFrame(b, new Color(EssenceCol.r, EssenceCol.g, EssenceCol.b, .7f), 1.5f, 14);
            Icon(new Rect(b.x + 14, b.y + 14, 22, 22), "star", EssenceCol);
            Gui.Text(new Rect(b.x + 44, b.y + 2, 120, 26), essText.Get(essence), 22, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(b.x + 44, b.y + 26, 140, 20), "Essência Astral", 13, HudSub, TextAnchor.MiddleLeft, 1);
            // Only sets forgeOpen; the forge screen is drawn where that flag is read.
            if (Gui.MenuButton(new Rect(b.xMax - 132, b.y + 6, 124, 38), "FORJA", "swords", 2, 17)) { Sfx.Play(Snd.Click, .7f, 1.1f); forgeOpen = true; }
        }

        void DrawEssenceGain(float x, float y)
        {
            // Before banking, essRun is 0, so the value is computed live from the current run.
            int v = essRun > 0 ? essRun : RunEssence();
            Icon(new Rect(x, y + 10, 20, 20), "star", EssenceCol);
            Gui.Text(new Rect(x + 26, y, 220, 40), essGainText.Get(v), 26, EssenceCol, TextAnchor.MiddleLeft, 2);
            // The label sits 8 units past the measured width of the number.
            Gui.Text(new Rect(x + 26 + Gui.TextWidth(essGainText.Get(v), 26) + 8, y + 4, 160, 34), "Essência", 15, HudSub, TextAnchor.MiddleLeft, 1);
        }

        void DrawForge()
        {
            LoadForge();
            float W = Gui.W, H = Gui.H;
            Gui.Rect(new Rect(0, 0, W, H), new Color(.01f, .02f, .05f, .78f));
            // A fixed 1280×800 panel centred on the GUI area.
            Rect p = new Rect(W / 2 - 640, H / 2 - 400, 1280, 800);
            Plaque(p, EssenceCol);
            Titles.VoxelText(new Rect(p.x, p.y + 16, p.width, 60), "FORJA ASTRAL", 44, EssenceCol, 1f, 3);
            OrnateRule(p.center.x, p.y + 80, 280, 1, HudGold);
            Gui.Text(new Rect(p.x, p.y + 88, p.width, 26), "Melhorias permanentes  •  ganhe Essência Astral em toda partida (abates, chefes, tempo e vitória)", 16, HudSub, TextAnchor.MiddleCenter, 1);
            Rect eb = new Rect(p.center.x - 130, p.y + 120, 260, 44);
            Gui.RoundRect(eb, new Color(.03f, .05f, .1f, .9f), 12);
            Gui.RoundFrame(eb, new Color(EssenceCol.r, EssenceCol.g, EssenceCol.b, .6f), 1.2f, 12);
            Icon(new Rect(eb.x + 16, eb.y + 12, 20, 20), "star", EssenceCol);
            Gui.Text(new Rect(eb.x + 44, eb.y, eb.width - 54, eb.height), essText.Get(essence), 24, Color.white, TextAnchor.MiddleLeft, 2);

            float cw = 380, ch = 250, gx = 24, gy = 24;
            // Three columns are 3·380 + 2·24 = 1188 wide, so x0 is the centre minus 594.
            float x0 = p.center.x - (cw * 3 + gx * 2) / 2;
            float y0 = p.y + 184;
            // One slot past the forge lines holds the placeholder card. Slots fill rows of three,
            // so index 4 lands in column 1, row 1.
            for (int i = 0; i < Forge.Length + 1; i++)
            {
                int col = i % 3, row = i / 3;
                Rect c = new Rect(x0 + col * (cw + gx), y0 + row * (ch + gy), cw, ch);
                if (i < Forge.Length) DrawForgeCard(c, i);
                else DrawForgeSoon(c);
            }

            // The return after closing skips the Escape check for this frame.
            if (Gui.MenuButton(new Rect(p.center.x - 130, p.yMax - 70, 260, 52), "FECHAR", "exit", 0, 20))
            { forgeOpen = false; return; }
            Event ev = Event.current;
            // Use() consumes the Escape so later GUI code in the frame does not react to it.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape) { ev.Use(); forgeOpen = false; }
        }

        void DrawForgeCard(Rect r, int i)
        {
            ForgeLine l = Forge[i];
            // Reads forgeLv directly, so it relies on DrawForge having called LoadForge.
            int lv = forgeLv[i];
            bool max = lv >= l.Max;
            // A cost of 0 when maxed avoids indexing past the end of cost.
            int cost = max ? 0 : l.cost[lv];
            bool can = !max && essence >= cost;
            Color col = l.col;
            bool hover = r.Contains(Event.current.mousePosition);
            // The glow is shown on hover or when maxed, slightly weaker for a maxed card.
            if (hover || max) Gui.SoftGlow(r, new Color(col.r, col.g, col.b, max ? .18f : .22f), 12);
            Gui.RoundRect(new Rect(r.x + 3, r.y + 6, r.width, r.height), new Color(0, 0, 0, .35f), 16);
            Gui.VGrad(r, new Color(.1f, .12f, .19f, .97f), new Color(.04f, .05f, .09f, .97f), 16);
            Gui.RoundFrame(r, new Color(col.r, col.g, col.b, hover ? 1f : .75f), hover ? 2.4f : 1.6f, 16);
            Gui.RoundRect(new Rect(r.x, r.y, r.width, 44), new Color(col.r, col.g, col.b, .22f), 16);

            Icon(new Rect(r.x + 16, r.y + 11, 22, 22), l.glyph, col);
            Gui.Text(new Rect(r.x + 46, r.y + 6, r.width - 60, 32), l.name, 20, col, TextAnchor.MiddleLeft, 2);

            Pips(new Rect(r.x + 20, r.y + 58, r.width - 40, 12), lv, l.Max, Color.Lerp(col, Color.white, .3f), 10);
            Gui.Text(new Rect(r.x + 20, r.y + 78, r.width - 40, 26), "Agora: " + l.effect(lv), 17, Color.white, TextAnchor.MiddleCenter, 1);
            if (!max)
            {
                Gui.Text(new Rect(r.x + 20, r.y + 106, r.width - 40, 26), "Próximo: " + l.effect(lv + 1), 17, new Color(.7f, 1f, .75f), TextAnchor.MiddleCenter, 1);
                // The button can still be clicked when greyed out; TryBuyForge makes the real
                // affordability check.
                if (Gui.Button(new Rect(r.x + 40, r.yMax - 70, r.width - 80, 50), "MELHORAR  •  " + cost, can ? col : new Color(.3f, .32f, .38f), 19, false))
                {
                    if (TryBuyForge(i)) Sfx.Play(Snd.Loot, .8f, 1.3f);
                }
                // The shortfall is cost minus current essence, for example 120 − 85 = 35.
                if (!can) Gui.Text(new Rect(r.x, r.yMax - 20, r.width, 18), "Falta " + (cost - essence) + " de Essência", 13, HudSub, TextAnchor.MiddleCenter, 1);
            }
            else
            {
                Gui.Text(new Rect(r.x, r.yMax - 80, r.width, 40), "NO MÁXIMO", 24, HudGold, TextAnchor.MiddleCenter, 2);
            }
        }

        static void DrawForgeSoon(Rect r)
        {
            Color col = new Color(.6f, .65f, .75f);
            Gui.RoundRect(new Rect(r.x + 3, r.y + 6, r.width, r.height), new Color(0, 0, 0, .3f), 16);
            Gui.RoundRect(r, new Color(.06f, .07f, .1f, .85f), 16);
            Gui.RoundFrame(r, new Color(col.r, col.g, col.b, .35f), 1.2f, 16);
            Icon(new Rect(r.center.x - 16, r.y + 40, 32, 32), "forge", col);
            Gui.Text(new Rect(r.x, r.y + 84, r.width, 32), "EM BREVE", 22, col, TextAnchor.MiddleCenter, 2);
            Gui.TextFit(new Rect(r.x + 16, r.y + 122, r.width - 32, 26), "Novos bônus, runas, cristais e armas", 16, HudSub, TextAnchor.MiddleCenter, 1);
            Gui.TextFit(new Rect(r.x + 16, r.y + 148, r.width - 32, 26), "para liberar com Essência", 16, HudSub, TextAnchor.MiddleCenter, 1);
        }

        // --- CRISTAIS CURADORES ---
        // Fontes de cristal que se quebram: não atacam nem levam dano de volta; quebrar uma dá uma passiva.
        static MonsterDef FountainDef
        {
            get
            {
                // Built once and shared by every fountain; IsFountain relies on this single
                // instance.
                if (fountainDef == null)
                    fountainDef = new MonsterDef{ name="Fonte de Cristal", model=MModel.Dummy, hp=1f, dmg=0f,
                        speed=0f, range=0f, aggro=0f, radius=.7f, knockResist=1f,
                        color=new Color(.5f,.8f,1f), color2=Color.white, fx=Color.white };
                return fountainDef;
            }
        }

        bool IsFountain(Fighter f)
        {
            // A fighter is a fountain only if it holds this exact def reference.
            return f != null && f.monsterDef == fountainDef && fountainDef != null;
        }

        void ClearFountains()
        {
            // Destroying the root removes every fountain object under it; the list is then emptied
            // to match.
            if (fountainRoot != null) Destroy(fountainRoot.gameObject);
            fountainRoot = null;
            fountains.Clear();
        }

        // Até 10 fontes no mapa, determinísticas pela semente+ciclo. Longe das bordas, do centro,
        // umas das outras e dos baús (procura tentativa a tentativa).
        void SpawnFountains()
        {
            ClearFountains();
            fountainRoot = new GameObject("SurvivorsFontes").transform;
            fountainRoot.SetParent(root, false);
            // The seed mixes mapSeed, phase and stageLevel, so the same values give the same
            // sequence of candidates.
            System.Random rg = new System.Random(mapSeed * 7 + phase * 31 + stageLevel * 5 + 17);
            // Candidates stay 8 units inside the play limit.
            float lim = PlayLim - 8f;
            List<Vector3> placed = new List<Vector3>();
            // Stops after 1200 tries or 10 placements, so fewer than 10 fountains can appear.
            for (int t = 0; t < 1200 && placed.Count < 10; t++)
            {
                Vector3 p = new Vector3(Mathf.Lerp(-lim, lim, (float)rg.NextDouble()), 0f, Mathf.Lerp(-lim, lim, (float)rg.NextDouble()));
                if (!Walkable(p.x, p.z) || Reserved(p.x, p.z, 3f) || !FreeSpot(p, 4f)) continue;
                float gd;
                if (!FlatSpot(p.x, p.z, 1f, .5f, out gd)) continue;
                // Points within 26 units of the map centre are rejected.
                if (p.sqrMagnitude < 26f * 26f) continue;
                bool far = true;
                foreach (Vector3 q in placed)
                {
                    // Fountains are kept at least 36 units apart, and the chest check below keeps
                    // them 10 units from chests on the flat plane.
                    if ((q - p).sqrMagnitude < 36f * 36f) { far = false; break; }
                }
                foreach (SurvivorsChest c in run.chests)
                {
                    if (c == null) continue;
                    if (Combat.Flat(c.pos - p).sqrMagnitude < 10f * 10f) { far = false; break; }
                }
                if (!far) continue;
                placed.Add(p);
            }
            // Colours cycle through FountainCols by placement index.
            for (int i = 0; i < placed.Count; i++)
                BuildFountain(placed[i], FountainCols[i % FountainCols.Length]);
        }

        void BuildFountain(Vector3 p, Color col)
        {
            // Placed 0.1 above the ground height at that spot.
            p.y = GroundY(p.x, p.z) + .1f;
            GameObject go = new GameObject("FonteDeCristal");
            go.transform.SetParent(fountainRoot, true);
            go.transform.position = p;
            Fighter f = go.AddComponent<Fighter>();
            f.InitMonster(FountainDef, 1, new IdleBrain());
            // Example: MapTier 1 and stageLevel 2 give 40·(1 + 0.5·5) = 140 hp.
            f.maxHp = 40f * (1 + .5f * (MapTier * 3 + stageLevel));
            f.hp = f.maxHp;
            // A damage multiplier of 0 means the fountain deals no damage.
            f.damageMult = 0f;
            f.stunImmune = true;
            // The default monster model is hidden so only the crystal voxels below show.
            if (f.model != null && f.model.root != null) f.model.root.gameObject.SetActive(false);
            // Visual de cristal: base de rocha + cristal central + 4 cristais laterais
            Transform v = VoxelFactory.Pivot(go.transform, Vector3.zero, "Cristais");
            Color rock = new Color(.32f, .30f, .36f);
            VoxelFactory.Cube(v, new Vector3(0f, .08f, 0f), new Vector3(1.2f, .16f, 1.2f), rock, false, false, false, "v");
            VoxelFactory.Cube(v, new Vector3(0f, .2f, 0f), new Vector3(.8f, .1f, .8f), Color.Lerp(rock, col, .25f), false, false, false, "v");
            Spike(v, Vector3.up * .25f, 1.0f, col, 0f);
            for (int d = 0; d < 4; d++)
            {
                float ang = d * 90f + 25f;
                // The four side spikes sit 0.38 out, at 25°, 115°, 205° and 295°.
                Vector3 o = Quaternion.Euler(0f, ang, 0f) * new Vector3(.38f, .22f, 0f);
                // Heights alternate between 0.5 and 0.6.
                Spike(v, o, .5f + .1f * (d % 2), Color.Lerp(col, Color.white, .2f), 22f);
            }
            fountains.Add(new CrystalFountain { f = f, vis = v, col = col, sparkT = UnityEngine.Random.value });
        }

        // Ponta voxel de cristal: três cubos empilhados, cada vez mais finos e claros.
        // 'at.y' é a base. tilt = inclinação em X (0 cresce reto, 22 deitada pra fora).
        static void Spike(Transform parent, Vector3 at, float h, Color c, float tilt)
        {
            Transform piv = VoxelFactory.Pivot(parent, at, "Ponta");
            // The yaw comes from UnityEngine.Random, not the seeded generator, so spike facing
            // differs each time the map is built.
            piv.localRotation = Quaternion.Euler(tilt, UnityEngine.Random.Range(0f, 360f), 0f);
            Color glitter = Color.Lerp(c, Color.white, .5f);
            // Three cubes centred at 0.3, 0.68 and 0.85 of h, each turned 45°.
            VoxelFactory.Cube(piv, new Vector3(0f, .3f * h, 0f), new Vector3(.26f, .6f * h, .26f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0,45,0);
            VoxelFactory.Cube(piv, new Vector3(0f, .68f * h, 0f), new Vector3(.17f, .22f * h, .17f), glitter, true, false, false, "v").transform.localRotation = Quaternion.Euler(0,45,0);
            VoxelFactory.Cube(piv, new Vector3(0f, .85f * h, 0f), new Vector3(.08f, .14f * h, .08f), Color.white, true, false, false, "v").transform.localRotation = Quaternion.Euler(0,45,0);
        }

        void UpdateFountains(float dt)
        {
            if (fountains.Count == 0) return;
            Vector3 pp = player != null ? player.transform.position : Vector3.zero;
            // Iterates backwards so RemoveAt does not skip the next entry.
            for (int i = fountains.Count - 1; i >= 0; i--)
            {
                CrystalFountain c = fountains[i];
                // An entry whose fighter has been destroyed is dropped from the list.
                if (c.f == null) { fountains.RemoveAt(i); continue; }
                if (!c.f.IsAlive) continue;
                if (c.vis != null)
                {
                    // Damage fraction from 0 to 1; Max(1, …) avoids dividing by zero.
                    float dmg = 1f - c.f.hp / Mathf.Max(1f, c.f.maxHp);
                    // The Clamp01 factor is 1 only within 0.25 s of the last hit, so the wobble
                    // plays just after damage.
                    c.vis.localRotation = Quaternion.Euler(0f, Time.time * 20f, Mathf.Sin(Time.time * 30f) * 4f * Mathf.Clamp01(Time.time - c.f.lastHurtTime < .25f ? 1f : 0f));
                    // Shrinks to 0.85 scale at zero hp.
                    c.vis.localScale = Vector3.one * (1f - .15f * dmg);
                }
                c.sparkT -= dt;
                // The timer resets only when the player is within 45 units, so a far fountain
                // sparks as soon as the player gets close.
                if (c.sparkT <= 0f && GfxPrefs.Particles > 0)
                {
                    if (Combat.Flat(c.f.transform.position - pp).sqrMagnitude < 45f * 45f)
                    {
                        // Sparks come less often at higher PerfTier levels.
                        c.sparkT = PerfTier.Level >= 1 ? .6f : .35f;
                        // The end colour has zero alpha, so the mote fades out.
                        Color giw = c.col; giw.a = 0f;
                        Fx.Mote(c.f.transform.position + new Vector3(UnityEngine.Random.Range(-.4f,.4f), .9f, UnityEngine.Random.Range(-.4f,.4f)),
                            Vector3.up * 1.2f, Color.Lerp(c.col, Color.white, .5f), giw, .12f, .8f, 0f);
                    }
                }
            }
        }

        // Quebrar a fonte sorteia UMA passiva que ainda não está no máximo e a sobe em 1 nível,
        // com uma nota (Comum/Raro/Épica/Lendária) que define o ganho.
        void OnFountainBroken(Fighter victim, Fighter killer)
        {
            CrystalFountain cf = null;
            foreach (CrystalFountain c in fountains) { if (c.f == victim) { cf = c; break; } }
            // A fountain not found in the list falls back to the first fountain colour.
            Color col = cf != null ? cf.col : FountainCols[0];
            Vector3 pos = victim.transform.position;
            if (cf != null) fountains.Remove(cf);
            Fx.Burst(pos + Vector3.up * .8f, col, 26, 7f, .13f, .7f, -2f, .6f);
            Fx.Ring(pos + Vector3.up * .2f, .3f, col, 22, 7f, .1f, .2f, .4f);
            Sfx.Play(Snd.Shatter, .6f, 1.4f);
            // Destroyed after 0.05 s; the effects above play either way.
            Destroy(victim.gameObject, .05f);
            // A reward is given only when the living player made the kill.
            if (killer != player || player == null || !player.IsAlive) return;
            // Sorteia uma entre as passivas que ainda não estão no máximo.
            List<int> eligible = new List<int>();
            for (int i = 0; i < StatNames.Length; i++)
            {
                SStat st = (SStat)i;
                // SegundaChance is never offered, and passives already at their cap are skipped.
                if (st == SStat.SegundaChance) continue;
                if (Lv(st) >= StatCap(st)) continue; // já no máximo atual — não insiste
                eligible.Add(i);
            }
            if (eligible.Count == 0)
            {
                Fx.Text("Passivas no máximo!", pos + Vector3.up * 2.2f, col, 1.1f, 1.2f);
                return;
            }
            // Picks one eligible passive uniformly with rng.
            SStat s = (SStat)eligible[rng.Next(eligible.Count)];
            int gd = RollGrade();
            // Raises the passive one level and adds the grade's Gain to its power.
            stats[s] = Lv(s) + 1; statPw[s] = Pw(s) + Gain(gd);
            if (s == SStat.Escudo) shieldT = 0f;
            ApplyStats();
            // The grade is clamped to 0..3 before indexing the colour and name arrays.
            Color gc = GradeColors[Mathf.Clamp(gd, 0, 3)];
            Fx.Text(StatNames[(int)s] + " +1  •  " + GradeNames[Mathf.Clamp(gd, 0, 3)], player.transform.position + Vector3.up * 2.8f, gc, 1.25f, 1.8f);
            Fx.Burst(player.transform.position + Vector3.up * 1.2f, gc, 16, 5f, .12f, .5f, -1f, .6f);
            Sfx.Play(Snd.Loot, .6f, 1.2f + .1f * gd);
        }

        // Fonte de cristal recebe a barrinha de vida quando está por perto.
        void DrawFountainBars(Vector3 pp)
        {
            if (cam == null || fountains.Count == 0) return;
            foreach (CrystalFountain c in fountains)
            {
                if (c.f == null || !c.f.IsAlive) continue;
                Vector3 q = c.f.transform.position;
                float d = Combat.Flat(q - pp).magnitude;
                bool hurt = c.f.hp < c.f.maxHp - 0.01f;
                // Damaged fountains show a bar out to 40 units; untouched ones only within 16.
                if (d > (hurt ? 40f : 16f)) continue;
                Vector3 sp = cam.WorldToScreenPoint(q + Vector3.up * 2.1f);
                // A negative depth means the point is behind the camera.
                if (sp.z <= 0f) continue;
                // Screen pixels count from the bottom, so y is flipped, and both axes are divided
                // by Gui.Scale to reach GUI units.
                Vector2 sc = new Vector2(sp.x / Gui.Scale, (Screen.height - sp.y) / Gui.Scale);
                Rect br = new Rect(sc.x - 34f, sc.y - 5f, 68f, 8f);
                Gui.RoundRect(new Rect(br.x - 2, br.y - 2, br.width + 4, br.height + 4), new Color(0f, 0f, 0f, .55f), 5);
                Gui.Bar(br, c.f.hp / Mathf.Max(1f, c.f.maxHp), c.col, new Color(.08f, .1f, .14f, .9f));
                // The hint appears only on an undamaged fountain within 9 units.
                if (!hurt && d < 9f) Gui.Text(new Rect(sc.x - 120, sc.y - 30, 240, 22), "Quebre: passiva aleatória", 13, Color.white, TextAnchor.MiddleCenter, 2);
            }
        }

        // --- EQUIPAMENTO (armaduras e acessórios) ---
        float GP(int i) { return gearPw[i]; }

        int GearTotal
        {
            get
            {
                int n = 0;
                foreach (int g in gearN) n += g;
                return n;
            }
        }

        void ResetGear()
        {
            Array.Clear(gearN, 0, gearN.Length);
            Array.Clear(gearPw, 0, gearPw.Length);
            // −9 is earlier than any Time.unscaledTime value.
            gearToastT = -9f;
            ResetBagItems();
        }

        /// <summary>
        /// In Bagunca mode, bag items supply dodge and there are no thorns. Otherwise each power
        /// point in slot 3 gives 4% dodge, so 2.5 gives 0.1.
        /// </summary>
        float GearDodge { get { return Bagunca ? BagItemDodge : .04f * GP(3); } }
        float GearThorns { get { return Bagunca ? 0f : .6f * GP(4); } }

        void ApplyGear()
        {
            if (player == null) return;
            if (Bagunca) { BagApplyItems(); return; }
            // Keeps the hp fraction across the maxHp change: 50/100 hp with GP(0) = 1 becomes
            // 56/112.
            float frac = player.maxHp > 0f ? player.hp / player.maxHp : 1f;
            player.maxHp *= 1f + .12f * GP(0) + .08f * GP(6);
            // Never leaves the player below 1 hp.
            player.hp = Mathf.Clamp(player.maxHp * frac, 1f, player.maxHp);
            // Each reduction multiplies in, and the result floors at 0.2. For example, GP(1) = 2
            // gives ×0.8836.
            player.damageTakenMult = Mathf.Max(.2f, player.damageTakenMult * Mathf.Pow(.94f, GP(1)) * Mathf.Pow(.97f, GP(6)));
            // These stats scale their current values in place, so a second call compounds unless
            // they were reset first.
            player.moveMult *= 1f + Mathf.Min(.6f, .05f * GP(2));
            regen += .003f * GP(5);
            player.damageMult *= 1f + .08f * GP(7);
            // Bonuses are capped: +1.2 attack speed, 0.6 crit chance, 0.4 lifesteal, and a
            // cooldown floor of 0.25.
            player.atkSpeed += Mathf.Min(1.2f, .06f * GP(8));
            player.critChance += Mathf.Min(.6f, .04f * GP(9));
            pickupR *= 1f + .15f * GP(10);
            xpMult *= 1f + .07f * GP(11);
            areaMult *= 1f + .05f * GP(12);
            // Area power scales both the mode's area multiplier and the player's skill area.
            player.skillArea *= 1f + .05f * GP(12);
            player.cooldownMult = Mathf.Max(.25f, player.cooldownMult * Mathf.Pow(.95f, GP(13)));
            player.lifesteal = Mathf.Min(.4f, player.lifesteal + .01f * GP(14));
        }

        void GiveGear(int id, int grade, Vector3 at)
        {
            if (Bagunca) { BagGiveItem(id, grade, at); return; }
            if (id < 0 || id >= Gears.Length) return;
            // Grades outside 0..3 are clamped before GradeGain and GradeColors are indexed.
            grade = Mathf.Clamp(grade, 0, 3);
            gearN[id]++;
            gearPw[id] += GradeGain[grade];
            // Stats are rebuilt at once so the new gear takes effect.
            ApplyStats();
            // Unscaled time keeps the toast timing unaffected by the game's time scale.
            gearToastT = Time.unscaledTime;
            gearToastId = id;
            gearToastGrade = grade;
            GearDef g = Gears[id];
            Color gc = GradeColors[grade];
            Fx.Text((g.armor ? "ARMADURA: " : "ACESSÓRIO: ") + g.name, at + Vector3.up * 2.8f, gc, 1.2f, 1.3f);
            Fx.Burst(at + Vector3.up * 1.2f, gc, 18, 6f, .12f, .6f, 2f, .6f);
            Fx.Ring(at + Vector3.up * .2f, .4f, gc, 18, 6f, .05f, .18f, .4f);
            Sfx.Play(Snd.Loot, .7f, grade >= 2 ? 1.25f : 1.05f);
        }

        // valor = id * 4 + nota
        int RollGearValue(int minGrade = 0)
        {
            if (Bagunca) return BagRollItem(minGrade);
            int id = rng.Next(Gears.Length);
            // minGrade only raises the roll. Id 5 with grade 2 encodes to 22, read back as 22 / 4
            // = 5 and 22 % 4 = 2.
            int grade = Mathf.Max(minGrade, RollGrade());
            return id * 4 + grade;
        }

        void DropGear(Vector3 p, int minGrade = 0)
        {
            // Rolls the packed id/grade value and drops it as a gear orb at p.
            int v = RollGearValue(minGrade);
            DropGearOrb(p, v);
        }
    }
}
