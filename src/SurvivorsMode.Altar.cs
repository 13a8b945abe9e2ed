/*
 * Builds voxel bell shrines and advances each one while the player stands within 4 units of it.
 * Progress lights a ring of 40 floor markers, and a finished shrine opens a blessing choice that
 * pauses time when not networked. Cross-shaped slash effects come from a stack pool, grow and fade
 * over a short life, then return to the stack. Monster level and HP scaling come from tier, stage,
 * clock and difficulty. BuildPool must fill the pools before the steady trickle, the periodic row
 * hordes (spawned by a coroutine) and the elites can draw from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Santuarios do sino, cortes em X e geracao da horda
    public partial class SurvivorsMode
    {
        // Spawna a ilha (so local/dono)
        void BuildShrine(Vector3 p, int grade)
        {
            // Snaps the shrine to terrain height. UpdateShrines measures the player's vertical
            // distance from this y.
            p.y = GroundY(p.x, p.z);
            // grade indexes ShrineTime, GradeColors and ShrineGradeNames, so it must be valid for
            // all three. need is the number of seconds the player must stay inside.
            BellShrine s = new BellShrine { pos = p, grade = grade, need = ShrineTime[grade] };
            Transform t = new GameObject("SantuarioDoSino").transform;
            t.SetParent(shrineRoot, true);
            t.position = p;
            // The yaw comes from position alone, so the same spot always gives the same turn
            // without using rng; e.g. x=10, z=20 gives 73+62 = 135 degrees.
            t.rotation = Quaternion.Euler(0, (p.x * 7.3f + p.z * 3.1f) % 360f, 0);
            s.root = t;

            Color c = GradeColors[grade];
            Color stone = new Color(0.42f, 0.4f, 0.44f);        // pedra desgastada
            Color stoneDark = Color.Lerp(stone, Color.black, 0.25f);
            // The highlight stone is pulled 55% toward the grade colour.
            Color stoneLit = Color.Lerp(stone, c, 0.55f);     // realce na cor do marco

            // Plataforma baixa
            VoxelFactory.Cube(t, new Vector3(0, 0.1f, 0), new Vector3(4.2f, 0.2f, UltHitRefill), stoneDark, false, false, false, "v");
            // The lower slab spans y 0 to 0.2 and this step sits on it, spanning 0.2 to 0.36.
            VoxelFactory.Cube(t, new Vector3(0, 0.28f, 0), new Vector3(3.8f, 0.16f, 1.8f), stone, false, false, false, "v");

            // Dois pilares altos laterais
            foreach (float sx in new float[] { -1.55f, 1.55f })
            {
                VoxelFactory.Cube(t, new Vector3(sx, UltHitRefill, 0), new Vector3(0.5f, 3.8f, 0.5f), stone, false, false, true, "v");       // bloco de pedra
                VoxelFactory.Cube(t, new Vector3(sx, 0.55f, 0), new Vector3(0.7f, 0.3f, 0.7f), stoneDark, false, false, false, "v");       // base
                VoxelFactory.Cube(t, new Vector3(sx, 4.05f, 0), new Vector3(0.68f, 0.18f, 0.68f), stoneLit, false, false, false, "v"); // topo mais claro
                // Grade 2 and up add a glowing vein at z 0.26, just past the pillar's 0.25
                // half-depth, so it shows on the front face.
                if (grade >= 2) VoxelFactory.Cube(t, new Vector3(sx, PadReach, 0.26f), new Vector3(0.16f, UltPerHit, 0.04f), c, true, false, false, "v"); // veio aceso
            }
            // Viga entre os pilares com o sino
            VoxelFactory.Cube(t, new Vector3(0, 4.3f, 0), new Vector3(4.2f, 0.32f, 0.5f), stoneDark, false, false, true, "v");
            // The beam spans y 4.14 to 4.46 and the cornice rests just above it, spanning 4.48 to
            // 4.68.
            VoxelFactory.Cube(t, new Vector3(0, 4.58f, 0), new Vector3(4.6f, 0.2f, 0.8f), stoneLit, false, false, false, "v"); // cimalha
            // The 45 degree turn shows the square crystal corner-on.
            VoxelFactory.Cube(t, new Vector3(0, 5.05f, 0), new Vector3(0.36f, UltPerHit, 0.36f), c, true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0); // cristal no topo
            // Grade 3 and up add two smaller, whitened crystals beside the top one.
            if (grade >= 3)
                foreach (float sx in new float[] { -0.45f, 0.45f })
                    VoxelFactory.Cube(t, new Vector3(sx, 4.92f, 0), new Vector3(0.2f, 0.36f, 0.2f), Color.Lerp(c, Color.white, 0.3f), true, false, false, "v").transform.localRotation = Quaternion.Euler(0, 45, 0);

            // Circulo de 40 marcas no chao (acendem uma a uma conforme o tempo avanca)
            {
                // The bell hangs at y 4.14, the underside of the beam; the renderer returned
                // through out is not used.
                s.bell = ShrineBell.Build(t, new Vector3(0, 4.14f, 0), true, out Renderer _);
                // RefreshShrineRing reads segs.Length, so the marker count is set only here.
                s.segs = new Renderer[40];
                // Same 35% dimming formula as offM in RefreshShrineRing, so unlit markers look the
                // same before and after a refresh.
                Color off = new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f);
                for (int i = 0; i < 40; i++)
                {
                    // The half-step offset centres each marker in its 9 degree slice: marker 0
                    // sits at 4.5 degrees, not 0.
                    float ang = (i + 0.5f) / 40f * Mathf.PI * 2;
                    // Radius 4 matches the sqrMagnitude < 16 test that decides whether the player
                    // is inside.
                    Vector3 L = new Vector3(Mathf.Sin(ang) * 4f, 0.08f, Mathf.Cos(ang) * 4f);
                    GameObject mk = VoxelFactory.Cube(t, L, new Vector3(0.5152212f, 0.08f, 0.22f), off, true, false, false, "v");
                    // Adding 90 degrees turns the marker's local x along the circle's tangent.
                    mk.transform.localRotation = Quaternion.Euler(0, ang * Mathf.Rad2Deg + 90, 0);
                    s.segs[i] = mk.GetComponent<Renderer>();
                }
                shrines.Add(s);
            }
        }

        // Cada santuario avanca enquanto o jogador fica no circulo; fora dele o progresso regride.
        void UpdateShrines(float dt, Vector3 pp)
        {
            // The echo updates even when there are no shrines.
            UpdateEcho(dt, pp);
            if (shrines.Count == 0) return;
            // Outside Play, or with the player downed, null or dead, inside stays false, so
            // progress drains.
            bool alive = st == St.Play && !downed && player != null && player.IsAlive;
            foreach (BellShrine s in shrines)
            {
                // Completed shrines stay in the list but are skipped. root compares to null once
                // Unity destroys the object.
                if (s.done || s.root == null) continue;
                Vector3 dv = Combat.Flat(pp - s.pos);
                // Horizontal distance under 4 and height gap under 4; e.g. an offset of (3, 2)
                // gives 9+4 = 13 < 16, so the player is inside.
                bool inside = alive && dv.sqrMagnitude < 16f && Mathf.Abs(pp.y - s.pos.y) < 4f;
                // Rings only on the frame the player enters, not on every frame spent inside.
                if (inside && !s.inside) { s.bell?.Ring(5f, false); Sfx.Play(Snd.Rune, 0.45f, 1.2f); }
                s.inside = inside;
                if (inside)
                {
                    // Capped at need so the >= test below fires exactly when the bar is full.
                    s.prog = Mathf.Min(s.need, s.prog + dt);
                    s.tickT -= dt;
                    if (s.tickT <= 0f)
                    {
                        // One click and ring pulse roughly every second spent inside.
                        s.tickT = 1f;
                        // Pitch rises with the filled fraction.
                        Sfx.Play(Snd.Click, 0.35f, 0.9f + UltPerHit * (s.prog / s.need));         // tic progressivo
                        Color gc = GradeColors[s.grade];
                        Fx.Ring(s.pos + Vector3.up * 0.15f, 4f, gc, TalentLevelCap, -1.5f, 0.12f, 0.18f, 0.5f);
                    }
                }
                else s.prog = Mathf.Max(0f, s.prog - dt);       // sai do circulo: o tempo regride

                // Runs both while filling and while draining; it returns early when the lit count
                // is unchanged.
                RefreshShrineRing(s);
                // CompleteShrine sets done, so this fires once per shrine.
                if (s.prog >= s.need) CompleteShrine(s);
            }
        }

        // Mostra quantas marcas do circulo estao acesas (avanco deste marco)
        void RefreshShrineRing(BellShrine s)
        {
            int n = s.segs.Length;
            // Floor of 40 times the fraction; the +0.001 keeps float error such as 39.9999 from
            // dropping a marker. E.g. need 30, prog 15 gives 20 lit.
            int lit = Mathf.FloorToInt(n * Mathf.Clamp01(s.prog / s.need) + 0.001f);
            // Skips the material swap on frames that do not change the count.
            if (lit == s.lit) return;
            s.lit = lit;
            Color c = GradeColors[s.grade];
            Material onM = VoxelFactory.Unlit(Color.Lerp(c, Color.white, 0.35f));   // aceso = realce da cor
            Material offM = VoxelFactory.Unlit(new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f)); // apagado
            for (int i = 0; i < n; i++)
                if (s.segs[i] != null) s.segs[i].sharedMaterial = i < lit ? onM : offM;
        }
        /// <summary>
        /// Marks the shrine done, plays the completion effects, hides the ring, updates counters
        /// and achievements, then offers blessings at the shrine's grade.
        /// </summary>
        void CompleteShrine(BellShrine s)
        {
            // Set first so UpdateShrines and DrawShrineLabels ignore this shrine from now on.
            s.done = true;
            Color gc = GradeColors[s.grade];
            s.bell?.Ring(35f, true);
            Sfx.Play(Snd.Shrine, 0.9f, 1f);
            Sfx.Play(Snd.Gong, 0.7f, 0.9f + 0.1f * s.grade);
            // Pillar height grows 3 per grade: 14 at grade 0, 23 at grade 3.
            Fx.Pillar(s.pos, gc, 14f + 3f * s.grade, UltHitRefill, 1f);
            Fx.Ring(s.pos + Vector3.up * 0.2f, 4f, gc, 48, 6f, 0.2f, 0.3f, 0.7f);
            Fx.Burst(s.pos + Vector3.up * ReviveRange, gc, 24 + 8 * s.grade, 7f, 0.14f, 0.9f, -1f, UltPerHit);
            // Markers are hidden, not destroyed; the shrine structure stays standing.
            foreach (Renderer r in s.segs) if (r != null) r.gameObject.SetActive(false);
            CountUp(PrefCntShrines, 1);
            // Grade 3 and above also count toward a separate counter.
            if (s.grade >= 3) CountUp(PrefCntLeg, 1);
            CheckAchievements();
            OpenShrinePick(s.grade);
        }

        /// <summary>
        /// Offers up to three different blessings that are below level 5. Removing each drawn index
        /// from the candidate list keeps one blessing from appearing twice.
        /// </summary>
        void OpenShrinePick(int grade)
        {
            offer.Clear();
            List<int> pool = new List<int>();
            // This local pool of blessing indices is separate from the monster pool field.
            for (int i = 0; i < BlessNames.Length; i++) if (BLv((Bless)i) < 5) pool.Add(i);
            while (offer.Count < 3 && pool.Count > 0)
            {
                int k = rng.Next(pool.Count);
                int id = pool[k];
                pool.RemoveAt(k);
                // RollGrade can raise the offer but never below the shrine's grade; e.g. shrine 2
                // with a roll of 1 gives 2, and a roll of 3 gives 3.
                int g = Mathf.Max(grade, RollGrade());     // o santuario nunca fica abaixo do seu grau
                Bless bb = (Bless)id;
                // The title shows the level the blessing would reach, and the description uses
                // Gain of the offer grade.
                offer.Add(new Opt { k = OptKind.Blessing, id = id, title = BlessNames[id] + "  Nv " + (BLv(bb) + 1), desc = BlessLevelDesc(bb, Gain(g)), col = BlessCol, typeGroup = 4, grade = g });
            }
            // With every blessing at level 5 there is no menu: the player is healed to full and
            // the game state is left as it was.
            if (offer.Count == 0)
            {
                if (player != null) player.Heal(player.maxHp, true);
                Fx.Banner("SANTUÁRIO", "Bênçãos no máximo: vida cheia", BlessCol, UltHitRefill);
                return;
            }
            // shrinePick tells this menu apart from the chest menu; FinishShrinePick clears it.
            shrinePick = true; chestPick = false;
            st = St.LevelUp;
            // Unscaled time keeps the menu animations running while timeScale is 0.
            revealStart = Time.unscaledTime;
            menuT = Time.unscaledTime;
            // Time is paused only when not networked.
            if (!NetOn) Time.timeScale = 0f;
            Sfx.Play(Snd.LevelUp, 0.8f, 1.05f);
        }

        void FinishShrinePick()
        {
            shrinePick = false;
            // Resets timeScale to 1 whether or not it was paused.
            Time.timeScale = 1f;
            st = St.Play;
            // A pending chest reward goes first; queued level-ups wait until after it.
            if (TryPendingChestReward()) return;
            if (pendingLevels > 0) OpenLevelUp();
        }

        void TakeBlessing(int id, float g)
        {
            // Out-of-range ids are clamped to the first or last blessing.
            Bless bb = (Bless)Mathf.Clamp(id, 0, BlessNames.Length - 1);
            // The same level 5 cap used when building offers.
            if (BLv(bb) >= 5) return;
            blessLv[bb] = BLv(bb) + 1;
            // Power adds up the gain from every pick, so a level 3 blessing holds the sum of three
            // gains.
            blessPw[bb] = BPw(bb) + g;
            // Picking EcoDoSino pulls the echo timer down to at most 1.5 s; it never lengthens it.
            if (bb == Bless.EcoDoSino) echoT = Mathf.Min(echoT, 1.5f);
        }

        // Nomes dos santuarios flutuando e cartao de progresso de quem esta no circulo.
        void DrawShrineLabels(Vector3 pp)
        {
            if (cam == null || shrines.Count == 0) return;
            BellShrine near = null;
            foreach (BellShrine s in shrines)
            {
                if (s.done) continue;
                // When several shrines report inside, the last one in list order gets the card.
                if (s.inside) near = s;
                // Plain horizontal distance, not squared, compared against CopaSea.
                float d2 = Combat.Flat(s.pos - pp).magnitude;
                if (d2 > CopaSea) continue;
                Vector3 sc = cam.WorldToScreenPoint(s.pos + Vector3.up * 6f);
                // Skips shrines behind the camera.
                if (sc.z <= 0) continue;
                // Converts screen pixels to GUI units and flips y, since screen y starts at the
                // bottom.
                float lx = sc.x / Gui.Scale, ly = (Screen.height - sc.y) / Gui.Scale;
                // Full opacity up to 30 units, then fading to zero at 90; e.g. 60 units gives 0.5.
                float k = Mathf.Clamp01(1.5f - d2 / 60f);
                Color gc = GradeColors[s.grade];
                Rect pill = new Rect(lx - 92f, ly - 15f, 184f, 30f);
                Gui.RoundRect(pill, new Color(AuraDmgPerTier, 0.04f, 0.08f, 0.72f * k), 12f);
                Gui.RoundFrame(pill, new Color(gc.r, gc.g, gc.b, 0.9f * k), 1.5f, 12f);
                Icon(new Rect(pill.x + 10f, pill.y + 7f, 16f, 16f), "shrine", new Color(gc.r, gc.g, gc.b, k));
                Gui.Text(new Rect(pill.x + 30f, pill.y, pill.width - 36f, pill.height), "SANTUÁRIO " + ShrineGradeNames[s.grade] + "  •  " + Mathf.RoundToInt(s.need) + " s", 14, new Color(1, 1, 1, k), TextAnchor.MiddleCenter);
            }
            // The progress card is drawn only during Play, so it is hidden behind menus.
            if (near != null && st == St.Play)
            {
                Color gc = GradeColors[near.grade];
                Rect card = new Rect(Gui.W / 2f - MiniSize, Gui.H * 0.66f, 400f, 50f);
                Gui.RoundRect(card, new Color(AuraDmgPerTier, 0.04f, 0.08f, 0.8f), 14f);
                Gui.RoundFrame(card, gc, 2f, 14f);
                Gui.Text(new Rect(card.x, card.y + 3f, card.width, 22f), "Fique no círculo para tocar o sino", 15, Color.white, TextAnchor.MiddleCenter);
                Rect bar = new Rect(card.x + 16f, card.y + 29f, card.width - 32f, 12f);
                Gui.Bar(bar, near.prog / near.need, gc, new Color(0.08f, 0.1f, 0.14f, 0.9f));
                // Shows the remaining seconds, need minus prog.
                Gui.Text(new Rect(bar.xMax - 60f, bar.y - 4f, 56f, 20f), (near.need - near.prog).ToString("0.0") + " s", 12, Color.white, TextAnchor.MiddleRight);
            }
        }

        // ============================================================
        // CORTES EM X
        // ============================================================
        SlashMark GetSlash(Color col)
        {
            // A missing root means its children are gone too, so both pool lists are emptied
            // before a new root is made.
            if (slashRoot == null) { slashPool.Clear(); slashLive.Clear(); slashRoot = new GameObject("SurvivorsCortes").transform; } // cena trocada destroi os filhos
            SlashMark m = slashPool.Count > 0 ? slashPool.Pop() : null;
            // Pooled marks whose transform was destroyed are dropped and rebuilt.
            if (m == null || m.t == null)
            {
                m = new SlashMark();
                m.t = VoxelFactory.Pivot(slashRoot, Vector3.zero, "Corte");
                m.edge = VoxelFactory.Cube(m.t, Vector3.zero, new Vector3(1f, 1f, UltPerHit), col, true, false, false, "v").transform;
                m.core = VoxelFactory.Cube(m.t, new Vector3(0, 0, -0.05f), new Vector3(FluidMove, 0.45f, UltPerHit), Color.white, true, false, false, "v").transform;
                m.col = col;
            }
            else if (m.col != col)
            {
                // Only the edge is recoloured; the core stays white.
                MeshRenderer r = m.edge.GetComponent<MeshRenderer>();
                if (r != null) r.sharedMaterial = VoxelFactory.Unlit(col);
                m.col = col;
            }
            m.t.gameObject.SetActive(true);
            return m;
        }

        // Cortes que se assentam no lugar e sempre jogam pra frente da camera
        void SlashMarks(Vector3 at, float size, Color col, int count, float delay)
        {
            // Nothing happens without a root or with a non-positive count.
            if (root == null || count <= 0) return;
            // With particles off, only one slash is drawn.
            if (GfxPrefs.Particles <= 0) count = 1;
            Camera cam = CameraRig.I != null ? CameraRig.I.cam : Camera.main;
            // Slashes take the camera's rotation so they face the screen.
            Quaternion look = cam != null ? cam.transform.rotation : Quaternion.identity;
            Color edgeCol = Color.Lerp(col, new Color(0.45f, 0.85f, 1f), 0.5f);
            // One random base angle, with slashes spread evenly over 180 degrees; two slashes sit
            // 90 degrees apart and form an X.
            float baseAng = UnityEngine.Random.Range(0f, 180f);
            for (int i = 0; i < count; i++)
            {
                // MaxSlash caps how many slashes are live at once.
                if (slashLive.Count >= MaxSlash) break; // ninguem acumula milhares de cortes
                SlashMark m = GetSlash(edgeCol);
                float ang = baseAng + i * (180f / count) + UnityEngine.Random.Range(-18f, CamDistMax);
                m.t.position = at + UnityEngine.Random.insideUnitSphere * 0.12f;
                m.t.rotation = look * Quaternion.Euler(0, 0, ang);   // z local vira z da tela
                m.len = size * UnityEngine.Random.Range(1.7f, 2.3f);
                m.thick = 0.075f;
                m.life = 0.24f;
                // A negative age is a delay, and each further slash starts 0.045 s later; e.g.
                // delay 0.1 and i=2 gives -0.19.
                m.age = -(delay + i * 0.045f);
                // Zero scale hides the slash until its delay runs out.
                m.t.localScale = Vector3.zero;
                slashLive.Add(m);
            }
        }

        void UpdateSlashes(float dt)
        {
            // Walks backward so RemoveAt does not skip entries.
            for (int i = slashLive.Count - 1; i >= 0; i--)
            {
                SlashMark m = slashLive[i];
                if (m == null || m.t == null) { slashLive.RemoveAt(i); continue; }
                m.age += dt;
                if (m.age < 0f) { m.t.localScale = Vector3.zero; continue; }   // ainda no atraso
                // p is the fraction of the 0.24 s life used so far.
                float p = m.age / m.life;
                if (p >= 1f)
                {
                    // Finished marks are deactivated and pushed back for GetSlash to reuse.
                    m.t.gameObject.SetActive(false);
                    slashLive.RemoveAt(i);
                    slashPool.Push(m);
                    continue;
                }
                // Length eases out over the first 22% of life; p=0.11 gives grow 0.5, so 1-(0.5)^2
                // = 75% of len.
                float grow = Mathf.Clamp01(p / 0.22f);
                // Fading starts at 30% of life; p=0.65 gives 0.5.
                float fade = 1f - Mathf.Clamp01((p - 0.3f) / 0.7f);
                // Thickness is boosted by 1.25 during the first 30% of life.
                float th = m.thick * (0.35f + 0.65f * fade) * (p < 0.3f ? 1.25f : 1.0f);
                // The 0.004 floor keeps the y scale above zero as the slash fades.
                m.t.localScale = new Vector3(m.len * (1f - (1f - grow) * (1f - grow)), th * fade + 0.004f, th);
            }
        }

        void ClearSlashes()
        {
            // Destroying the root also takes every pooled child, hence both lists are cleared.
            if (slashRoot != null) Destroy(slashRoot.gameObject);
            slashRoot = null;
            slashLive.Clear();
            slashPool.Clear();
        }

        // ============================================================
        // Mundo / horda
        // ============================================================
        int MobLevel => 1 + (MapTier == 1 ? 3 : MapTier * 6) + stageLevel * (MapTier == 1 ? 3 : 4) + Mathf.FloorToInt(stageClock / StageTime * 5f * (MapTier == 0 ? 1f : MapTier == 1 ? 1.05f : 1.25f));

        // Vida base do inimigo comum por tier e etapa.
        float MobHpScale
        {
            get
            {
                // Base HP factor by map tier, slightly higher after the first stage.
                if (MapTier == 0) return stageLevel == 0 ? 0.28f : 0.34f;
                if (MapTier == 1) return stageLevel == 0 ? 0.26f : 0.31f;
                return stageLevel == 0 ? 0.36f : 0.42f;
            }
        }
        float DiffHpMult
        {
            get
            {
                // The fixed override applies only in phases 1 and 3 with runDiff above 0 outside
                // Bagunca; runDiff 1 gives 1.25, higher values give 1.55.
                if (Bagunca || (phase != 1 && phase != 3) || runDiff <= 0) return DiffMult;
                return runDiff == 1 ? 1.25f : 1.55f;
            }
        }
        bool Overtime => stageClock >= StageTime;
        /// <summary>
        /// Seconds past StageTime, and zero before overtime.
        /// </summary>
        float OverSec => Mathf.Max(0f, stageClock - StageTime);

        // Só inimigo normal pro pool principal (nada de boss/giant/sea)
        static bool Usable(MonsterDef d)
        {
            // Keeps only ordinary monsters: bosses, giants, sea, raid, dungeon, dummy, abyss,
            // elite and Mend types are left out.
            return d != null && !d.boss && !d.giant && !d.sea && !d.raid && !d.dungeonBoss && !d.dungeonElite && !d.dummy && !d.abyss && !d.elite && d.special != MSpecial.Mend;
        }
        // Territorio da rodada conforme a fase
        void BuildPool()
        {
            // Both pools are emptied before refilling, so a new phase never keeps old monsters.
            pool.Clear(); elitePool.Clear();
            if (Bagunca)
            {
                // Bagunca fills the pools its own way and skips the corrupt pool, but resets the
                // same timers.
                BagFillPools();
                eliteTimer = CopaSea;
                overtimeAnnounced = false;
                mobTrack.Clear();
                return;
            }
            // Phase picks the zones; any phase other than 0, 1 and 3 uses ruins, crystal and
            // volcano. Phase 3 adds meadow on its first stage.
            Zone[] zs = phase == 0 ? new Zone[] { Zone.Forest, Zone.Meadow }
                : phase == 1 ? new Zone[] { Zone.Desert }
                : phase == 3 ? (stageLevel == 0 ? new Zone[] { Zone.Ice, Zone.Meadow } : new Zone[] { Zone.Ice })
                : new Zone[] { Zone.Ruins, Zone.Crystal, Zone.Volcano };
            foreach (Zone z in zs)
            {
                // Contains stops duplicates when zones share monsters.
                foreach (MonsterDef d in MonsterDefs.ForZone(z))
                    if (Usable(d) && !pool.Contains(d)) pool.Add(d);
                // ElitesFor can return null for a zone, hence the check.
                List<MonsterDef> p = MonsterDefs.ElitesFor(z);
                if (p != null)
                    foreach (MonsterDef e in p)
                        if (e != null && !e.raid && !e.sea && e.special != MSpecial.Mend && !elitePool.Contains(e)) elitePool.Add(e);
            }
            // With no usable monster in the chosen zones, usable meadow monsters are used instead.
            if (pool.Count == 0) foreach (MonsterDef d in MonsterDefs.ForZone(Zone.Meadow)) if (Usable(d)) pool.Add(d);
            BuildCorruptPool();
            eliteTimer = CopaSea;
            overtimeAnnounced = false;
            mobTrack.Clear();
        }

        MonsterDef PickMob()
        {
            // With an empty pool, the first meadow monster is returned.
            if (pool.Count <= 0) return MonsterDefs.ForZone(Zone.Meadow)[0];
            return pool[rng.Next(pool.Count)];
        }

        // Inimigo comum: vida e dano escalam com tier, etapa e dificuldade; nasce virado pro heroi mais proximo.
        Fighter SpawnMob(MonsterDef def, int level, Vector3 pos, float hpMult)
        {
            // Spawns 0.15 above ground.
            pos.y = GroundY(pos.x, pos.z) + 0.15f;
            GameObject mob = new GameObject(def.name);
            mob.transform.SetParent(root, true);
            mob.transform.position = pos;
            Fighter f = mob.AddComponent<Fighter>();
            // The nearest hero is both the brain's first target and the facing direction below.
            Fighter nearest = NearestHero(pos, out float _);
            MonsterBrain br = new MonsterBrain(def, pos) { target = nearest };
            f.InitMonster(def, level, br);
            // Each mob gets the next number in an ever-increasing sequence.
            f.mobId = ++mobSeq;
            // HP factors multiply; e.g. tier 0, stage 0, hpMult 1 and DiffHpMult 1.25 give
            // 0.28*1.25 = 0.35 of base.
            f.maxHp *= hpMult * MobHpScale * DiffHpMult;
            // hp is filled after scaling so the mob starts at full health.
            f.hp = f.maxHp;
            f.damageMult *= UltPerHit * DiffMult * (MapTier == 1 ? 0.75f : 1f);
            // Phase 3 at runDiff 1 or above deals 80% damage.
            if (!Bagunca && phase == 3 && runDiff >= 1) f.damageMult *= 0.8f;
            if (Overtime) MakeCorruptLook(f);
            // Facing is set only when a hero was found.
            if (nearest != null) f.facing = Combat.Flat(nearest.transform.position - pos).normalized;
            fighters.Add(f);
            Fx.Burst(pos + Vector3.up * 0.3f, new Color(0.25f, 0.2f, 0.3f), 6, 3f, 0.14f, 0.4f, 6f, UltPerHit);
            return f;
        }

        Vector3 RingPos(Vector3 pp, float rMin, float rMax)
        {
            // Up to 18 random tries on the ring between rMin and rMax.
            for (int i = 0; i < 18; i++)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                float d = Mathf.Lerp(rMin, rMax, (float)rng.NextDouble());
                Vector3 P = pp + new Vector3(Mathf.Cos(a) * d, 0, Mathf.Sin(a) * d);
                // Points are clamped inside the play area before the walkability test.
                P.x = Mathf.Clamp(P.x, -PlayLim, PlayLim); P.z = Mathf.Clamp(P.z, -PlayLim, PlayLim);
                if (!Walkable(P.x, P.z) || !FreeSpot(P, 1.5f)) continue;
                P.y = GroundY(P.x, P.z);
                // Only the first 11 tries require a height within 6 of the player; later tries
                // accept any height.
                if (i < 11 && Mathf.Abs(P.y - pp.y) > 6f) continue;      // nas primeiras tentativas exige altura parecida com a do jogador
                return P;
            }
            // If every try fails, falls back to a walkable spot near the player.
            return WalkableNear(pp, rMin);
        }

        // ---------------- horda continua, gente voltando e eventos ----------------
        void UpdateSpawns(float dt, Vector3 pp)
        {
            // conta os monstros vivos
            aliveMobs = 0;
            // The live count is rebuilt from scratch every call.
            foreach (Fighter f in fighters)
                if (f != null && f.isMonster && f.IsAlive) aliveMobs++;
            // minute runs from 0 to 5 across the stage clock.
            float minute = stageClock / StageTime * 5f;
            float nCo = CoopCount, hCo = CoopHp;
            // Stage and tier push difficulty ahead of the clock; e.g. minute 1, stage 1, tier 1
            // gives (1+1.2+1.5)/5 = 0.74, which eases to about 0.83.
            float t01 = Mathf.Clamp01((minute + stageLevel * 1.2f + MapTier * 1.5f) / 5f);
            float eased = t01 * t01 * (3f - 2f * t01);        // curva em "S": no comeco e no fim ela quase nunca muda
            // The live cap starts at 28 times the coop count and becomes a flat 170 times the coop
            // count in overtime.
            int aliveCap = Mathf.RoundToInt((Overtime ? 170f : Mathf.Lerp(28f, MiniRange, eased)) * nCo);
            spawnTimer -= dt;
            if (spawnTimer <= 0f)
            {
                // The spawn interval shrinks with difficulty and is multiplied by 0.45 in
                // overtime.
                spawnTimer = Mathf.Lerp(2.4f, UltPerHit, eased) * (Overtime ? 0.45f : 1f);
                // E.g. minute 2.5, no overtime, nCo 1, eased 0.5: (1+2)*1*1.1 = 3.3, rounded to 3
                // mobs, with at least 1.
                int n = Mathf.Max(1, Mathf.RoundToInt((1 + Mathf.FloorToInt(minute * 0.8f) + (Overtime ? 3 + Mathf.FloorToInt(OverSec / UltKillBoss) : 0)) * nCo * Mathf.Lerp(0.8f, 1.4f, eased)));
                // Overtime adds 4 levels plus 2 per full 30 s; 65 s past gives 8.
                int lvlUp = Overtime ? 4 + Mathf.FloorToInt(OverSec / 30f) * 2 : 0;
                // Overtime HP multiplier; 50 s past gives 2.5.
                float hp = (Overtime ? 1.5f + OverSec / 50f : 1f) * hCo;
                // Stops at the cap; aliveMobs goes up per spawn so the cap holds within the batch.
                for (int i = 0; i < n && aliveMobs < aliveCap; i++)
                {
                    Fighter sm = SpawnMob(PickHordeMob(), MobLevel + lvlUp, ArrivePos(SpawnOrigin(pp), 34f, 48f), hp);
                    // Corrupt bodies are applied only offline and outside Bagunca.
                    if (Overtime && !NetOn && !Bagunca) CorruptBody.Apply(sm, UnityEngine.Random.Range(0.8f, 1.2f));
                    aliveMobs++;
                }
            }
            if (Overtime && !overtimeAnnounced)
            {
                // Announced once; BuildPool clears the flag.
                overtimeAnnounced = true;
                if (Bagunca) Announce("HORA DO RUSH!", "A bagunça ficou roxa e gigante: chame o chefe no altar!", new Color(1f, 0.45f, 0.72f), 3.5f, 66, 1f, 0.8f);
                else Announce("AS HORDAS CORRUPTAS CHEGARAM", "Invoque o chefe no altar antes que seja tarde", CorruptGlow, 3.5f, 13, 1f, 0.7f);
                Fx.Shake(0.3f, 0.4f);
                // The corrupt music starts only if the boss has not been called.
                if (!bossCalled) Sfx.PlayMusic(CorruptMusic);
            }
            // Horda periodica antes do fim do tempo
            if (!Overtime)
            {
                // Periodic hordes happen only before overtime.
                hordeTimer -= dt;
                if (hordeTimer <= 0f)
                {
                    // The next horde comes 50 to 70 s later.
                    hordeTimer = 50f + (float)rng.NextDouble() * 20f;
                    // Coop scaling is capped at 1.5 here; e.g. stage 0, minute 2.5, nCo 1, eased
                    // 0.5 gives 21*1.15, about 24.
                    int hn = Mathf.RoundToInt((16 + stageLevel * 4 + Mathf.FloorToInt(minute * 2f)) * Mathf.Min(nCo, 1.5f) * Mathf.Lerp(0.7f, 1.6f, eased));
                    SpawnHorde(SpawnOrigin(pp), hn, hCo);
                }
            }
            // Elite periodico
            eliteTimer -= dt;
            // The timer is reset only when an elite spawns, so with an empty elite pool it stays
            // due.
            if (eliteTimer <= 0f && elitePool.Count > 0)
            {
                // Elites come every 30 s in overtime, otherwise every 75 s.
                eliteTimer = Overtime ? 30f : 75f;
                Vector3 o = SpawnOrigin(pp);
                // Elites get 3 extra levels and 1.6 times HP.
                Fighter sm = SpawnMob(elitePool[rng.Next(elitePool.Count)], MobLevel + 3, ArrivePos(o, 36f, 44f), 1.6f * hCo);
                Fx.Pillar(sm.transform.position, sm.monsterDef.fx, 10f, 1.6f, 0.8f);
                Fx.Text("ELITE!", o + Vector3.up * 3f, new Color(1f, UltPerHit, 0.3f), PulseDelay, 1.4f);
            }
        }

        // A horda vem de um lado (ou de dois), atras da direcao da camera
        void SpawnHorde(Vector3 pp, int n, float coopHp = 1f)
        {
            // One monster type for the whole horde; HordeWave swaps in a random pick for every
            // fourth one.
            MonsterDef def = PickMob();
            Vector3 dir = cam != null ? Combat.Flat(cam.transform.forward) : Vector3.forward;
            dir = dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.forward;
            // Adding pi points opposite the camera's forward, with up to 1.6 rad of random swing
            // either way.
            float baseA = Mathf.Atan2(dir.z, dir.x) + Mathf.PI + Mathf.Lerp(-1.6f, 1.6f, (float)rng.NextDouble());
            // Two-sided hordes need at least 24 mobs and a 45% roll.
            bool two = n >= 24 && rng.NextDouble() < 0.45;
            Vector3 dir0 = new Vector3(Mathf.Cos(baseA), 0f, Mathf.Sin(baseA));
            StartCoroutine(HordeWave(pp, n, def, baseA, two, coopHp));
            Announce("UMA HORDA SE APROXIMA!", two ? "por dois lados!" : DirWord(dir0), new Color(1f, UltPerHit, 0.3f), 2.4f, 13, 0.7f, 1f);
            Fx.Shake(0.15f, 0.8f);
        }

        // Horda em fileiras: cada fileira nasce mais longe, uma a cada 0,55 s
        IEnumerator HordeWave(Vector3 pp, int n, MonsterDef d, float baseA, bool two, float coopHp)
        {
            // Rows are n/7 clamped to 2..6, and per is the ceiling of n/rows; e.g. n 24 gives 3
            // rows of 8, and n 10 gives 2 rows of 5.
            int rows = Mathf.Clamp(n / 7, 2, 6), per = Mathf.CeilToInt(n / (float)rows), made = 0;
            for (int row = 0; row < rows && made < n; row++)
            {
                // Stops early if the run ends or the player is gone.
                if (!running || player == null) yield break;
                for (int i = 0; i < per && made < n; i++)
                {
                    // In two-sided hordes, odd indices are flipped by pi; each row fans out ±0.55
                    // rad with a small jitter.
                    float a = baseA + (two && (i & 1) == 1 ? Mathf.PI : 0f) + Mathf.Lerp(-0.55f, 0.55f, (i + 0.5f) / per) + ((float)rng.NextDouble() - 0.5f) * 0.12f;
                    // Each later row starts farther away by ReviveRange, plus up to 4 random
                    // units.
                    float d2 = 46f + row * ReviveRange + (float)rng.NextDouble() * 4f;
                    Vector3 o = pp + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * d2;
                    o.x = Mathf.Clamp(o.x, -PlayLim, PlayLim); o.z = Mathf.Clamp(o.z, -PlayLim, PlayLim);
                    // Blocked or unwalkable points fall back to ArrivePos.
                    if (!Walkable(o.x, o.z) || !FreeSpot(o, 1.5f)) o = ArrivePos(pp, 42f, 54f);
                    Fighter f = SpawnMob(i % 4 == 0 ? PickMob() : d, MobLevel + 1, o, 1.2f * coopHp);
                    // Horde mobs are marked relentless.
                    if (f != null && f.brain is MonsterBrain mb) mb.relentless = true;
                    made++;
                }
                // WaitForSeconds uses scaled time, so rows stop arriving while timeScale is 0.
                yield return new WaitForSeconds(0.55f);
            }
        }
    }
}
