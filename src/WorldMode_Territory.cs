/*
 * Runs the player's water and fall state, then builds and handles the empire core altar of a
 * territory. SvUpdateWater runs each frame. It updates the air meter, drowning damage, bubbles and
 * the wet-camera flag, and then calls SvMobsInWater and SvFallTick. SvDrawWater reads the svCamWet
 * and svAir values it leaves behind to paint the underwater tint and the air bar. SvStartDive,
 * SvEndDive and SvClearWater switch the dive flags on and off. AltarColors picks a territory's
 * colours from its state, and AltarSig, BuildEmpireAltar, BuildFarBeam and UseEmpireAltar all draw
 * on it. ImpModel maps structure kind codes to their voxel model builders.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Setting swimSurface to negative infinity marks the player as having no water surface,
        /// which is the same meaning SvMobsInWater gives it. The vy of -3 gives the dive an initial
        /// downward push, and the splash effects spawn at sea level above the player's x and z.
        /// </summary>
        void SvStartDive()
        {
            svDiving = true; svDiveEnterT = Time.time;
            player.diving = true; player.swimSurface = float.NegativeInfinity;
            Vector3 p = player.transform.position; player.vy = -3f;
            using (NetSync.Scope sy = NetSync.Local())
            {
                Fx.Burst(new Vector3(p.x, SvSeaY, p.z), VoxelFactory.Hex("bfeaff"), 20, 5f, 0.12f, 0.6f, 8f, 0.6f);
                Fx.Ring(new Vector3(p.x, SvSeaY, p.z), 0.3f, new Color(0.85f, 0.96f, 1f, 0.8f), 18, 3f, 0.02f, 0.08f, 0.6f);
            }
            Sfx.Play(Snd.Splash, 0.7f, 0.85f, 0.06f);
            // The tip is shown once, because the seen flag is stored in Save.surv.
            if (!Save.surv.diveTipSeen)
            {
                Save.surv.diveTipSeen = true;
                Toast("Mergulho!", "Espaço sobe  •  X ou Ctrl desce  •  fique de olho no ar", VoxelFactory.Hex("63e6ff"));
            }
        }

        /// <summary>
        /// svDiving is cleared before the player null check, so the flag resets even when no player
        /// exists. Only a surfacing exit (surfaced true) plays the splash, and it adds the relief
        /// text when air is below 0.35.
        /// </summary>
        void SvEndDive(bool surfaced)
        {
            svDiving = false;
            if (player == null) return;
            player.diving = false; player.diveInput = 0f;
            if (surfaced)
            {
                Vector3 p = player.transform.position;
                using (NetSync.Scope sy = NetSync.Local()) Fx.Burst(new Vector3(p.x, SvSeaY, p.z), VoxelFactory.Hex("bfeaff"), 14, 4f, 0.1f, 0.5f, 8f, 0.6f);
                Sfx.Play(Snd.Splash, 0.5f, 1.25f, 0.06f);
                if (svAir < 0.35f) Fx.Text("ufa!", p + Vector3.up * 2.4f, VoxelFactory.Hex("bfeaff"), 0.8f, 1f);
            }
        }

        /// <summary>
        /// The eye point is the main camera, or 1.6 above the player if there is no camera. The
        /// camera counts as wet when it is 0.08 below sea level over a water column, and, unless
        /// diving, when it is no more than 3 units below the player's position.
        /// </summary>
        void SvUpdateWater(Vector3 pp)
        {
            if (player == null) return;
            float dt = Time.deltaTime;
            Background bg = Background.I; Camera cam = Camera.main;
            Vector3 eye = cam != null ? cam.transform.position : pp + Vector3.up * 1.6f;
            svCamWet = eye.y < SvSeaY - 0.08f && SvWaterAt(eye.x, eye.z) && (svDiving || eye.y > pp.y - 3f);
            // underDepth reaches 1 at 30 units down, so an eye 15 units below the sea gives 0.5.
            // These background values are only raised here, never lowered.
            if (svCamWet && bg != null) { bg.underwater = 1f; bg.underDepth = Mathf.Clamp01((SvSeaY - eye.y) / 30f); }
            if (svCamWet) Sfx.Underwater = 1f;

            // The body is wet when a point 1.45 above the feet sits at least 0.05 under sea level
            // over water, and only while the player is alive.
            bool bodyWet = pp.y + 1.45f < SvSeaY - 0.05f && SvWaterAt(pp.x, pp.z) && player.IsAlive;
            if (bodyWet)
            {
                // Air drains by dt/SvAirSeconds per frame, so a full meter lasts SvAirSeconds
                // seconds underwater.
                svAir -= dt / SvAirSeconds;
                // svAirLowMsg makes the warning appear once per low-air episode. It is re-armed
                // only after air recovers above 0.5.
                if (svAir < 0.25f && !svAirLowMsg)
                {
                    svAirLowMsg = true;
                    Fx.Text("pouco ar: suba!", pp + Vector3.up * 2.4f, new Color(1f, 0.6f, 0.45f), 0.8f, 1.4f);
                }
                if (svAir <= 0f)
                {
                    svAir = 0f;
                    // svAirHurtT is zeroed whenever the body is dry. The first drowning hit
                    // therefore lands on the frame air reaches zero, and later hits come once per
                    // second.
                    svAirHurtT -= dt;
                    if (svAirHurtT <= 0f)
                    {
                        svAirHurtT = 1f;
                        // The hit is 8% of maxHp divided by damageTakenMult, with the multiplier
                        // floored at 0.3. For example, a multiplier of 0.5 passes a raw 16% of
                        // maxHp.
                        player.TakeHit(Combat.Hit(player.maxHp * 0.08f / Mathf.Max(0.3f, player.damageTakenMult), 0f, VoxelFactory.Hex("63b0ff")));
                        Fx.Text("sem ar!", pp + Vector3.up * 2.4f, new Color(1f, 0.45f, 0.4f), 0.8f, 0.9f);
                        Sfx.Play(Snd.Glug, 0.7f, 0.8f, 0f);
                    }
                }
                svBubbleT -= dt;
                if (svBubbleT <= 0f)
                {
                    // Bubble bursts come every 0.5 to 1.3 seconds. When air is below 0.25 the
                    // interval drops to 40%, so bubbles come faster.
                    svBubbleT = Random.Range(0.5f, 1.3f) * (svAir < 0.25f ? 0.4f : 1f);
                    // Bubbles start near head height, pushed 0.3 along the facing direction.
                    Vector3 o = pp + Vector3.up * 1.55f + player.facing * 0.3f;
                    using (NetSync.Scope sy = NetSync.Local())
                        for (int i = 0; i < Random.Range(2, 5); i++)
                            Fx.Mote(o + Random.insideUnitSphere * 0.15f, Vector3.up * Random.Range(1.5f, 2.6f) + Random.insideUnitSphere * 0.3f,
                                new Color(0.9f, 1f, 1f, 0.9f), new Color(0.7f, 0.95f, 1f, 0f), Random.Range(0.05f, 0.11f), Random.Range(1.2f, 2f), -1.2f);
                    if (Random.value < 0.3f) Sfx.Play(Snd.Glug, 0.16f, Random.Range(1.2f, 1.6f), 0f);
                }
            }
            else
            {
                // Out of the water, including when swimming at the surface, air refills from empty
                // to full in 2.5 seconds.
                svAir = Mathf.Min(1f, svAir + dt / 2.5f);
                svAirHurtT = 0f;
                if (svAir > 0.5f) svAirLowMsg = false;
            }

            // Mob swim surfaces and fall damage are updated on every call after the player's water
            // logic.
            SvMobsInWater();
            SvFallTick(pp);
        }

        /// <summary>
        /// For each local, living mob, swimSurface is set to sea level when the mob's column is
        /// water and it is below sea level plus 1.2; otherwise it is set to negative infinity.
        /// Remote mobs are skipped, and the field is written only when the value changes.
        /// </summary>
        void SvMobsInWater()
        {
            for (int i = 0; i < svMobs.Count; i++)
            {
                Fighter f = svMobs[i];
                if (f == null || !f.IsAlive || f.remoteMob) continue;
                Vector3 q = f.transform.position;
                float s = SvWaterAt(q.x, q.z) && q.y < SvSeaY + 1.2f ? SvSeaY : float.NegativeInfinity;
                if (f.swimSurface != s) f.swimSurface = s;
            }
        }

        /// <summary>
        /// While airborne, svFallMinVy keeps the most negative vertical speed seen. On landing,
        /// that speed becomes the fall size. Any safe state resets it, so a fall broken by water,
        /// flight, gliding or a lift never hurts.
        /// </summary>
        void SvFallTick(Vector3 pp)
        {
            if (player.cc == null || !player.IsAlive || dead) { svFallMinVy = 0f; return; }
            // Só conta queda livre real: fora de carregamento, água, voo, planar e lift
            bool safe = svLoading || player.swimming || player.diving || player.flying || player.gliding
                || player.swimSurface > float.NegativeInfinity || Time.time < player.liftUntil;
            if (safe) { svFallMinVy = 0f; return; }
            if (!player.cc.isGrounded) { svFallMinVy = Mathf.Min(svFallMinVy, player.vy); return; }
            // Consuming and zeroing svFallMinVy here means each landing is judged only once.
            float fall = -svFallMinVy; svFallMinVy = 0f;
            const float safeH = 18.5f; // velocidade de queda que ainda não causa dano
            if (fall < safeH) return;
            // Damage is (fall - 18.5) * 0.045 of maxHp, capped at 0.95. A minimum vy of -30 gives
            // 0.5175, which is about 52% of maxHp and a heavy hit. The cap is reached at a fall
            // speed near 39.6.
            float dmg = Mathf.Min(0.95f, (fall - safeH) * 0.045f);
            player.TakeHit(new HitInfo { damage = player.maxHp * dmg / Mathf.Max(0.3f, player.damageTakenMult),
                fxColor = new Color(1f, 0.55f, 0.4f), heavy = dmg > 0.25f });
            // Camera shake scales with damage but stays between 0.15 and 0.6.
            Fx.Shake(Mathf.Clamp(dmg, 0.15f, 0.6f), 0.2f);
            Sfx.Play(Snd.JumpLand, 0.8f, 0.8f, 0f);
            using (NetSync.Scope sy = NetSync.Local()) Fx.Burst(pp + Vector3.up * 0.1f, new Color(0.7f, 0.62f, 0.5f), 14, 4f, 0.12f, 0.5f, 10f, 0.6f);
            // svHurtMsgT throttles the fall text to at most once every 6 seconds.
            if (Time.time > svHurtMsgT) { svHurtMsgT = Time.time + 6f;
                Fx.Text("queda feia!", pp + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.55f), 0.75f, 1.2f); }
        }

        /// <summary>
        /// Depth is measured from the player's position, not the camera, and k saturates at 26
        /// units. At night the tint is pulled toward a darker blue by up to 60%.
        /// </summary>
        void SvDrawWater()
        {
            if (player == null) return;
            if (svCamWet)
            {
                float depth = Mathf.Max(0f, SvSeaY - player.transform.position.y);
                float k = Mathf.Clamp01(depth / 26f);
                float night = Background.I != null ? Background.I.Night : 0f;
                Color tint = Color.Lerp(new Color(0.25f, 0.62f, 0.85f, 0.14f), new Color(0.04f, 0.2f, 0.42f, 0.3f), k);
                tint = Color.Lerp(tint, new Color(0.02f, 0.06f, 0.15f, 0.34f), night * 0.6f);
                Gui.Rect(new Rect(0, 0, Gui.W, Gui.H), tint);
                // Over six bands, light stripes at the top fade with depth and night. Dark bands
                // at the bottom and sides get stronger with depth: band 0 has alpha 0.05 + 0.07k.
                for (int i = 0; i < 6; i++)
                {
                    // ondulação de luz na superfície que vai sumindo com a profundidade
                    float f = i / 6f, a = (0.05f + k * 0.07f) * (1f - f);
                    Gui.Rect(new Rect(0, i * 22, Gui.W, 22), new Color(0.8f, 1f, 1f, (0.06f - f * 0.01f) * (1f - k) * (1f - night * 0.7f)));
                    Gui.Rect(new Rect(0, Gui.H - (i + 1) * 26, Gui.W, 26), new Color(0f, 0.05f, 0.12f, a));
                    Gui.Rect(new Rect(i * 30, 0, 30, Gui.H), new Color(0f, 0.05f, 0.12f, a * 0.8f));
                    Gui.Rect(new Rect(Gui.W - (i + 1) * 30, 0, 30, Gui.H), new Color(0f, 0.05f, 0.12f, a * 0.8f));
                }
                // The depth hint is shown only while diving, with depth rounded to whole metres.
                if (svDiving)
                    Gui.Text(new Rect(Gui.W / 2f - 150, Gui.H - 214, 300, 22), Mathf.RoundToInt(depth) + " m  •  Espaço sobe  •  X ou Ctrl desce",
                        14, new Color(0.8f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
            }
            // Barra de ar: aparece mergulhando ou quando o ar não está cheio
            if (svAir < 0.999f || svDiving)
            {
                // The air bar shows whenever air is not full or the player is diving. Below 0.25
                // it turns red and its alpha pulses.
                Rect br = new Rect(Gui.W / 2f - 150, Gui.H - 186, 300, 14);
                bool low = svAir < 0.25f;
                float blink = low ? 0.6f + 0.4f * Mathf.Sin(Time.time * 8f) : 1f;
                Gui.RoundRect(new Rect(br.x - 4, br.y - 4, br.width + 8, br.height + 8), new Color(0.02f, 0.06f, 0.1f, 0.75f), 9f);
                Gui.Bar(br, svAir, low ? new Color(1f, 0.4f, 0.35f, blink) : VoxelFactory.Hex("63e6ff"), null, -1f);
                // Eight cells show air in eighths, rounded up. Air 0.3 gives ceil(2.4), which
                // lights 3 cells, and the last lit cell bobs while air is not full.
                int full = Mathf.CeilToInt(svAir * 8f);
                for (int i = 0; i < 8; i++)
                {
                    Rect cell = new Rect(br.x + 8 + i * 36f, br.y - 22, 14, 14);
                    if (i == full - 1 && svAir < 0.999f) cell.y += Mathf.Sin(Time.time * 18f) * 1.2f;
                    Gui.RoundRect(cell, i < full ? new Color(0.75f, 0.97f, 1f, 0.9f * blink) : new Color(1f, 1f, 1f, 0.12f), 7f);
                    if (i < full)
                        Gui.RoundRect(new Rect(cell.x + 3, cell.y + 3, 4, 4), new Color(1f, 1f, 1f, 0.9f), 2f);
                }
            }
            else if (player.swimming && svPanel == 0 && SvWaterDepth(player.transform.position) > 2.4f)
            {
                // The dive hint appears only when air is full, the player is not diving, is
                // swimming, svPanel is 0, and the water is deeper than 2.4.
                Rect r = new Rect(Gui.W / 2f - 150, Gui.H - 250, 300, 34);
                Gui.RoundRect(r, new Color(0.04f, 0.1f, 0.16f, 0.7f), 10f);
                Gui.Text(r, "X ou Ctrl: mergulhar", 17, VoxelFactory.Hex("8af0ff"), TextAnchor.MiddleCenter, 1);
            }
        }

        /// <summary>
        /// Ends any dive as non-surfacing, so no splash plays. It then refills air, clears the fall
        /// tracker and the player's swim surface, and turns off the background underwater effect.
        /// </summary>
        void SvClearWater()
        {
            if (svDiving) SvEndDive(false);
            svDiving = false; svCamWet = false; svAir = 1f; svFallMinVy = 0f;
            if (player != null) player.swimSurface = float.NegativeInfinity;
            if (Background.I != null) Background.I.underwater = 0f;
        }
    }
}

// ---------------- Core das guildas | obras do Arquiteto imperial + núcleo ----------------
namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        #region Núcleo do império
        // Cores do altar: da guilda dona, da líder na disputa ou neutras.
        static void AltarColors(Territory t, out Color main, out Color lo)
        {
            // A dominated territory with a null owner falls through to the neutral colours.
            if (t.state == TerritoryState.Dominado && t.owner != null) { main = t.owner.ColorA; lo = t.owner.ColorB; return; }
            if (t.state == TerritoryState.EmContestacao)
            {
                TerritoryScore lead = null;
                // The leader is the score with the most points. On a tie, the earlier entry wins
                // because only a strictly greater score replaces it.
                foreach (TerritoryScore ts in t.scores) if (lead == null || ts.points > lead.points) lead = ts;
                // With no scores, the colour comes from the first contender, or a fixed red if
                // there are no contenders.
                main = lead != null ? lead.ColorA : (t.contenders.Count > 0 ? t.contenders[0].Color : new Color(1f, 0.4f, 0.35f));
                lo = Color.white;
                return;
            }
            main = new Color(0.82f, 0.88f, 0.95f); lo = new Color(0.6f, 0.65f, 0.75f);
        }

        /// <summary>
        /// Mixes the state, both altar colours and, for a dominated territory, the owner's guild
        /// name, emblem and emblem version into one integer. A change in any of these normally
        /// changes the value.
        /// </summary>
        static int AltarSig(Territory t)
        {
            AltarColors(t, out Color a, out Color b);
            int s = ((int)t.state) * 977 + ((Color32)a).GetHashCode() * 31 + ((Color32)b).GetHashCode();
            if (t.owner != null && t.state == TerritoryState.Dominado)
                s ^= t.owner.guildName.GetHashCode() ^ (t.owner.emblemVer * 7) ^ (t.owner.emblem * 131);
            return s;
        }

        /// <summary>
        /// Static stone geometry is collected in the ImpB builder and turned into meshes by
        /// ImpMesh, which also receives the keep list. Dynamic pieces queued with Dyn are spawned
        /// by ImpSpawnDyn, which gets the texture only when the territory is dominated. Crystals,
        /// rings, beams and guild props are then added as children of a root placed at corePos.
        /// </summary>
        GameObject BuildEmpireAltar(int id, Territory t, Texture2D tex, List<Mesh> keep)
        {
            Vector3 c = t.corePos;
            TerritoryState st = t.state;
            bool dom = st == TerritoryState.Dominado, cont = st == TerritoryState.EmContestacao;
            AltarColors(t, out Color main, out Color lo);
            GameObject root = new GameObject("NucleoDoImperio");
            root.transform.SetParent(this.root, true);
            root.transform.position = c;
            ImpB b = new ImpB(main, lo) { drop = 3f };
            Color accent = Color.Lerp(main, Color.white, 0.45f);
            // Runes use the whitened main colour when the territory is owned or contested, and a
            // pale blue when it is free.
            Color runeCol = (dom || cont) ? accent : C("cfe6ff");

            // --- pedestal de pedra em degraus ---
            float[] rOut = { 8.7f, 7.5f, 6.3f, 5.1f, 3.9f };
            Color[] rCol = { b.StoneD, b.Stone, b.StoneL, b.Marble, b.StoneL };
            b.Oct(0, 0, -3f, 0f, 8.9f, b.StoneD, true);                      // pátio baixo
            for (int i = 0; i < rOut.Length; i++)
            {
                // There are five steps, each 0.45 high, rising from 0 to 2.25 with radii shrinking
                // by 1.2. The core pavement at 2.25 sits right on the top step, and a gold trim
                // caps each step.
                float lo_ = i * 0.45f, hi = lo_ + 0.45f;
                b.Oct(0, 0, lo_, hi, rOut[i], rCol[i], true);
                b.Oct(0, 0, hi - 0.08f, hi + 0.02f, rOut[i] + 0.05f, b.Gold);   // moldura de ouro entre degraus
            }
            for (int i = 0; i < 16; i++)                                      // pinças de runa no pátio
            {
                // Sixteen courtyard runes sit 22.5° apart, offset by 11.25°, at radius 8.1.
                float ang = i * Mathf.PI / 8f + Mathf.PI / 16f;
                b.D(Mathf.Cos(ang) * 8.1f, 0.47f, Mathf.Sin(ang) * 8.1f, 0.55f, 0.05f, 0.55f, runeCol, true);
            }
            for (int i = 0; i < 12; i++)                                      // contas de runa na borda do degrau baixo
            {
                float ang = i * Mathf.PI / 6f;
                b.D(Mathf.Cos(ang) * 5.7f, 1.37f, Mathf.Sin(ang) * 5.7f, 0.45f, 0.05f, 0.45f, runeCol, true);
            }
            for (int k = 0; k < 4; k++)                                       // faixas de ouro nos degraus (N/S/L/O)
            {
                float ang = k * Mathf.PI * 0.5f;
                for (int i = 0; i < rOut.Length; i++)
                    b.D(Mathf.Cos(ang) * (rOut[i] - 0.3f), i * 0.45f + 0.46f, Mathf.Sin(ang) * (rOut[i] - 0.3f),
                        k % 2 == 0 ? 0.5f : 1.6f, 0.05f, k % 2 == 0 ? 1.6f : 0.5f, b.Gold);
            }
            b.Oct(0, 0, 2.25f, 2.95f, 2.7f, b.Marble, true);                  // calçada do núcleo
            b.Oct(0, 0, 2.85f, 3f, 2.8f, b.Gold);
            b.Oct(0, 0, 2.95f, 3.05f, 1.9f, runeCol, false, true);
            // pilastras coroadas com runas-cristal
            for (int i = 0; i < 8; i++)
            {
                // Eight pillars sit at radius 7.7 with a 22.5° offset. Each has a base, a shaft up
                // to 7.7, three rune rings, a gold cap and a dynamic kind-2 piece whose variant
                // alternates with i.
                float ang = i * Mathf.PI / 4f + Mathf.PI / 8f;
                float px = Mathf.Cos(ang) * 7.7f, pz = Mathf.Sin(ang) * 7.7f;
                b.C(px, 0.75f, pz, 1.4f, 0.6f, 1.4f, b.StoneD, true);
                b.Oct(px, pz, 1.05f, 7.7f, 0.45f, b.StoneL, true);
                foreach (float h in new[] { 2.6f, 4.6f, 6.6f })
                    b.Oct(px, pz, h, h + 0.2f, 0.5f, runeCol, false, true);
                b.C(px, 7.95f, pz, 1.3f, 0.5f, 1.3f, b.Gold, true);
                b.Dyn(2, new Vector3(px, 9.2f, pz), 1.4f, i % 2, 0f);
            }
            for (int i = 0; i < 4; i++)                                       // 4 braseiros nas diagonais
            {
                // The braziers sit on the diagonals at radius 6.1.
                float ang = i * Mathf.PI * 0.5f + Mathf.PI / 4f;
                b.Brazier(Mathf.Cos(ang) * 6.1f, 0.9f, Mathf.Sin(ang) * 6.1f, 0.85f);
            }
            // 4 estandartes ao redor do núcleo, só quando dominado
            if (dom)
                for (int i = 0; i < 4; i++)
                {
                    float ang = i * Mathf.PI * 0.5f;
                    // The four dominated-only pieces sit on the pavement edge at radius 2.72. Each
                    // gets its own yaw per side.
                    Vector3 fp = new Vector3(Mathf.Cos(ang) * 2.72f, 2.6f, Mathf.Sin(ang) * 2.72f);
                    b.Dyn(0, fp, 1.1f, i == 0 ? 90f : i == 1 ? 180f : i == 2 ? -90f : 0f);
                }

            ImpMesh(root.transform, b, true, keep);
            ImpSpawnDyn(root.transform, b, dom ? tex : null);

            // --- cristal flutuante: da cor da guilda na guerra ou quando dominado ---
            float halfH = 11f;
            // The main crystal hangs 11 units above the core. Its size is 12.5 when dominated,
            // 11.5 when contested and 9 when free.
            Transform crystal = VoxelFactory.Pivot(root.transform, Vector3.up * halfH, "Cristal");
            CrystalFx.Create(crystal, c + Vector3.up * halfH, dom ? 12.5f : cont ? 11.5f : 9f, (dom || cont) ? main : C("dfe8f4"), 0, dom || cont);
            for (int i = 0; i < 6; i++)                                       // cristais menores ao redor da calçada
            {
                float ang = i / 6f * Mathf.PI * 2f + 0.3f;
                // Six small crystals circle at radius 2.1. Their heights alternate between 3.6 and
                // 3.9, their sizes cycle through 1.5, 1.9 and 2.3, and odd ones are tinted 35%
                // toward lo.
                CrystalFx.Create(root.transform, c + new Vector3(Mathf.Cos(ang) * 2.1f, 3.6f + (i % 2) * 0.3f, Mathf.Sin(ang) * 2.1f),
                    1.5f + (i % 3) * 0.4f, Color.Lerp(main, lo, (i % 2) * 0.35f), 1, false);
            }
            // The crystal spins fastest when contested, at 45, compared with 16 when dominated and
            // 6 when free.
            root.AddComponent<TerrSpin>().Setup(crystal, dom ? 16f : cont ? 45f : 6f, 0.5f);

            // --- três anéis de runas inclinados ---
            float[] rr = { 5.2f, 6.8f, 8.4f };
            float[] tilt = { 18f, -12f, 6f };
            float[] spd = { 38f, -24f, 14f };
            // Three ring pivots step down 0.6 each and are yawed 40° apart, with different tilts.
            // They hold 18, 26 and 34 cubes. Every fourth cube is a flat gem turned so its face
            // points out from the centre, so ring 0 has 5 gems.
            for (int k = 0; k < 3; k++)
            {
                Transform pit = VoxelFactory.Pivot(root.transform, Vector3.up * (halfH - k * 0.6f), "AnelDeRunas");
                pit.localRotation = Quaternion.Euler(tilt[k], k * 40f, tilt[k] * 0.6f);
                Transform r = VoxelFactory.Pivot(pit, Vector3.zero, "Anel");
                int count = 18 + k * 8;
                for (int i = 0; i < count; i++)
                {
                    float ang = (float)i / count * Mathf.PI * 2f;
                    bool gem = i % 4 == 0;
                    VoxelFactory.Cube(r, new Vector3(Mathf.Cos(ang) * rr[k], 0f, Mathf.Sin(ang) * rr[k]),
                        gem ? new Vector3(0.7f, 0.7f, 0.12f) : Vector3.one * 0.26f,
                        gem ? Color.Lerp(runeCol, Color.white, 0.3f) : runeCol, true, false, false, "v")
                        .transform.localRotation = gem
                        ? Quaternion.Euler(0f, -ang * Mathf.Rad2Deg + 90f, 0f)
                        : Quaternion.Euler(45f, ang * Mathf.Rad2Deg, 45f);
                }
                Spinner sp = r.gameObject.AddComponent<Spinner>();
                // The ring speed is the base rate times 2.2 when contested, 1 when dominated and
                // 0.35 when free. For example, ring 0 runs at 83.6 in a war, and the sign
                // alternates between rings.
                sp.speed = new Vector3(0f, (cont ? 2.2f : dom ? 1f : 0.35f) * spd[k], 0f);
            }
            RuneCircle.Create(root.transform, c + Vector3.up * 0.06f, 12f, new Color(runeCol.r, runeCol.g, runeCol.b, dom || cont ? 0.55f : 0.25f), dom ? 6f : cont ? -18f : 2f);

            if (dom || cont)                                                  // feixe de luz visível de longe
            {
                // The beam is pushed 35% toward red during a contest and slightly whitened when
                // dominated.
                Color beamCol = cont ? Color.Lerp(main, new Color(1f, 0.25f, 0.2f), 0.35f) : Color.Lerp(main, Color.white, 0.12f);
                ShrineBeam.Create(root.transform, c + Vector3.up * 16f, true, 380f, beamCol, dom ? 2.8f : 2.2f);
                LightPillar.Create(root.transform, c + Vector3.up * 3f, 420f, dom ? 7.5f : 6f, main); // farol longo
            }

            // --- escudo flutuante com a cor da guilda ---
            if (dom)
            {
                // The floating shield is built from three gold blocks plus a guild-coloured plate,
                // 21.5 above the core, and spins on its own TerrSpin.
                Transform crest = VoxelFactory.Pivot(root.transform, Vector3.up * 21.5f, "Escudo");
                Color gold = VoxelFactory.Hex("ffd34d");
                VoxelFactory.Cube(crest, Vector3.zero, new Vector3(2.2f, 1.9f, 0.24f), gold, true, false, true, "v");
                VoxelFactory.Cube(crest, new Vector3(0, -1.3f, 0), new Vector3(1.4f, 0.7f, 0.24f), gold, true, false, true, "v");
                VoxelFactory.Cube(crest, new Vector3(0, -1.85f, 0), new Vector3(0.55f, 0.4f, 0.24f), gold, true, false, true, "v");          // ponta
                VoxelFactory.Cube(crest, new Vector3(0, -0.3f, 0), new Vector3(1.4f, 1.6f, 0.28f), main, true, false, true, "v");            // placa na cor da guilda
                root.AddComponent<TerrSpin>().Setup(crest, 50f, 0.3f);
                for (int i = 0; i < 4; i++)                                   // 4 bandeiras da guilda ao redor do pedestal
                {
                    float ang = i * Mathf.PI * 0.5f + Mathf.PI / 4f;
                    // Four guild banners stand on the diagonals at radius 9.6. Each is scaled 1.5
                    // and turned to face outward.
                    Vector3 bp = c + new Vector3(Mathf.Cos(ang) * 9.6f, 0f, Mathf.Sin(ang) * 9.6f);
                    GameObject banner = BuildGuildBanner(root.transform, bp, tex, main, lo);
                    banner.transform.localScale = Vector3.one * 1.5f;
                    banner.transform.rotation = Quaternion.LookRotation(new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)));
                }
                root.AddComponent<TerrVitalFx>().Setup(c + Vector3.up * halfH, accent);
            }

            if (cont)
            {
                root.AddComponent<TerrAlarmFx>().Setup(c, main);
            }
            return root;
        }

        // Feixe-farol longo visto de longe, sem o resto do núcleo.
        GameObject BuildFarBeam(Territory t)
        {
            // Builds the same beam and pillar as the altar, but wider: 3.2 and 9. State is not
            // checked here, so a free territory gets a beam in its neutral colour.
            AltarColors(t, out Color main, out _);
            bool cont = t.state == TerritoryState.EmContestacao;
            GameObject holder = new GameObject("FeixeDoImperio");
            holder.transform.SetParent(root, true);
            holder.transform.position = t.corePos;
            Color beamCol = cont ? Color.Lerp(main, new Color(1f, 0.25f, 0.2f), 0.35f) : Color.Lerp(main, Color.white, 0.12f);
            ShrineBeam.Create(holder.transform, t.corePos + Vector3.up * 16f, true, 380f, beamCol, 3.2f);
            LightPillar.Create(holder.transform, t.corePos + Vector3.up * 3f, 420f, 9f, main);
            return holder;
        }

        /// <summary>
        /// Builds a dialog that depends on the territory's state and stores it in the dialog field.
        /// The Close entry is always added last.
        /// </summary>
        void UseEmpireAltar(int id)
        {
            Territory t = WorldTerritories.Get(id);
            if (t == null) return;
            AltarColors(t, out Color main, out _);
            Dialog d = new Dialog { title = "Núcleo do Império  -  " + t.name, color = main };
            if (t.state == TerritoryState.Dominado && t.owner != null)
            {
                bool mine = MyGuildOwns(id);
                d.text = "Domínio de " + t.owner.guildName + ". O cristal é invencível fora das guerras: a energia do território corre para ele."
                    + (mine ? "\nO império é da sua guilda: contrate NPCs e erga os projetos do Arquiteto Imperial." : "");
                if (mine)
                {
                    // Each action clears the current dialog before opening the next screen.
                    d.Add("Contratos de NPCs", () => { dialog = null; OpenTerrContracts(id); });
                    d.Add("Projetos do Império", () => { dialog = null; OpenImpShop(0); });
                }
            }
            else if (t.state == TerritoryState.EmContestacao)
            {
                d.text = "Em disputa! Cada estandarte de pé rende pontos; abater rivais também. Quem tiver mais pontos no fim leva o território. " + TerritoryTimer(t);
            }
            else
            {
                d.text = "Território livre. Finque o estandarte da guilda (" + TerritoryRules.WindowText + ") para abrir a disputa de 30 min: a guilda vencedora ganha o Núcleo, o Quadro de Contratos e o Arquiteto Imperial.";
                d.Add("Fincar o estandarte", () =>
                {
                    dialog = null;
                    // If planting fails, a guild message tells the player to enter the territory
                    // first.
                    if (!TryPlantTerritoryBanner()) GuildMsg("Entre no território para fincar o estandarte.");
                });
                // While offline, a free territory still offers the project shop.
                if (!WorldNet.Online)
                    d.Add("Projetos do Império (offline)", () => { dialog = null; OpenImpShop(0); });
            }
            d.Add("Fechar", Close).F();
            dialog = d;
            Sfx.Play(Snd.Rune, 0.5f, 1.1f, 0f);
        }
        #endregion

        #region Obras do Arquiteto imperial (estruturas próprias do domínio)
        // Monta o modelo de voxels da obra conforme o tipo.
        static void ImpModel(ImpB b, int kind)
        {
            // Kind codes 200 to 212 each pick a dedicated model. Any other value, including an
            // unknown one, builds the plaza.
            switch (kind)
            {
                case 200: MCitadel(b); break;
                case 201: MWall(b); break;
                case 202: MTower(b); break;
                case 203: MGate(b); break;
                case 204: MCathedral(b); break;
                case 205: MColossus(b); break;
                case 206: MArena(b); break;
                case 207: MHarbor(b); break;
                case 208: MMageTower(b); break;
                case 209: MPalace(b); break;
                case 210: MBarracks(b); break;
                case 211: MMarket(b); break;
                case 212: MAqueduct(b); break;
                default: MPlaza(b); break;
            }
        }
        #endregion
    }
}
