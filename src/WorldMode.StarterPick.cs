/*
 * Runs the opening class pick inside the game world, along with a few stage and collection side
 * effects in the same partial class. CheckStarter decides at load whether to skip the pick, leave
 * the player unarmed, or call OpenStarterInMap, which resets the pick state and sets showStarter.
 * While the pick is open, StarterMapCam overrides the camera each frame, turns the player by
 * stageYaw, and hides models that block the view, recording them in starterHidden so
 * RestoreStarterBlockers can reactivate them. DrawStarter paints the dock with immediate-mode GUI
 * and sends clicks to SelectStarter, which swaps the weapon on the player or on the stage hero.
 * IdolDance poses an NPC from StageShow beat data, and the TryDrop methods roll cosmetic unlocks
 * on kills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Writes absolute local transforms for hips, arms, torso, legs and root on each call.
        /// Outside a show the idle pose follows the caller's phase; during a show the move comes
        /// from the beat count.
        /// </summary>
        void IdolDance(Npc n, float phase) // dança de ídolo/animação: idle fora do show, segue a batida só durante o show
        {
            CharacterModel M = n.model; StageShow sh = StageShow.I;
            // A null StageShow.I counts as no show, so the idle branch runs and sh is never
            // dereferenced.
            bool show = sh != null && sh.Playing;
            float t = Time.time;
            float bounce = 0f, yaw = 0f;
            if (!show)
            {
                float bm = Mathf.Sin(phase * 2f);
                M.hips.localPosition = new Vector3(0, M.hipsY + bm * 0.012f, 0);
                M.armL.localRotation = Quaternion.Euler(-5f + bm * 2f, 0, -8f); M.armR.localRotation = Quaternion.Euler(-150f, 0, 18f + Mathf.Sin(t * 4f) * 22f);
                M.torso.localRotation = Quaternion.Euler(2f + bm, 0, 0); M.legL.localRotation = M.legR.localRotation = Quaternion.identity;
                // The idle eases the root toward yaw at deltaTime*4 per call, while the show
                // branch at the end snaps the root straight to its target.
                M.root.localRotation = Quaternion.Slerp(M.root.localRotation, Quaternion.Euler(0, yaw, 0), Time.deltaTime * 4f);
                return;
            }
            float p = sh.Pulse; float ph = sh.BeatPhase;
            // mv steps through four moves, one per 8-beat bar, and sb is the beat within the bar;
            // for example, Beat 19 gives mv 2 (the spin) and sb 3.
            int mv = (sh.Beat / 8) % 4; int sb = sh.Beat % 8;
            // Sin(ph*PI) is zero when BeatPhase is 0 or 1 and peaks at 0.06 when it is 0.5, so the
            // hips dip on each beat.
            bounce = (1 - p) * 0.0f + Mathf.Sin(ph * Mathf.PI) * 0.06f;
            Vector3 hp = new Vector3(0, M.hipsY - 0.02f + bounce, 0); Quaternion la = Quaternion.Euler(-118f, 0, 30f);
            float target = yaw;
            switch (mv)
            {
                case 0: // guitarra sobre a cabeça (2d), tronco balança, giro lento
                    M.armR.localRotation = Quaternion.Euler(-165f + p * 35f, 0, 12f);
                    M.torso.localRotation = Quaternion.Euler(4f, Mathf.Sin(t * 2.4f) * 12f, Mathf.Sin(t * 2.4f) * 5f);
                    M.legL.localRotation = Quaternion.Euler(-p * 10f, 0, -4f); M.legR.localRotation = Quaternion.Euler(0, 0, 4f);
                    target += Mathf.Sin(t * 1.2f) * 15f; break;
                case 1: // passo de dança 2d: vai-e-vem lateral com passinhos altos e bracinhos dançando
                {
                    // side flips every beat, so the hips sweep along x from -0.18 to +0.18 on even
                    // beats and back again on odd beats.
                    float side = (sb % 2 == 0) ? 1f : -1f;
                    hp.x = Mathf.Lerp(-side, side, Mathf.SmoothStep(0f, 1f, ph)) * 0.18f;
                    // Only the leg on the side being stepped toward lifts, reaching 28 degrees at
                    // mid-beat; the other leg stays straight.
                    M.legL.localRotation = Quaternion.Euler(side > 0 ? -28f * Mathf.Sin(ph * Mathf.PI) : 0, 0, -6f);
                    M.legR.localRotation = Quaternion.Euler(side < 0 ? -28f * Mathf.Sin(ph * Mathf.PI) : 0, 0, 6f);
                    M.armR.localRotation = Quaternion.Euler(-170f, 0, 25f + Mathf.Sin(t * 5f) * 30f);
                    M.torso.localRotation = Quaternion.Euler(2f, 0, side * -6f * Mathf.Sin(ph * Mathf.PI));
                    break;
                }
                case 2: // giro 2d: uma volta completa do corpo nos dois primeiros tempos
                {
                    // Spin progress covers beats 0 and 1 only; for example, sb 0 with ph 0.5 gives
                    // 0.25 (90 degrees). From beat 2 it holds at 1, which is 360 degrees and looks
                    // the same as the start.
                    float spin = sb < 2 ? (sb + ph) / 2f : 1f;
                    target += Mathf.SmoothStep(0f, 1f, spin) * 360f;
                    M.armR.localRotation = Quaternion.Euler(-90f, 0, 75f - p * 15f);
                    M.torso.localRotation = Quaternion.Euler(-4f, 0, Mathf.Sin(t * 3f) * 4f);
                    M.legL.localRotation = Quaternion.Euler(0, 0, -8f); M.legR.localRotation = Quaternion.Euler(-12f, 0, 10f);
                    break;
                }
                default: // salto 2d: pula na batida com as pernas dobradas e o braço alto
                    // Adds up to 0.22 of jump height on top of the bounce already in hp.
                    hp.y += Mathf.Sin(ph * Mathf.PI) * 0.22f;
                    M.armR.localRotation = Quaternion.Euler(-100f + p * 10f, 0, 8f);
                    M.legL.localRotation = Quaternion.Euler(GalHoldZ0 * Mathf.Sin(ph * Mathf.PI), 0, -5f); M.legR.localRotation = Quaternion.Euler(GalHoldZ0 * Mathf.Sin(ph * Mathf.PI), 0, 5f);
                    M.torso.localRotation = Quaternion.Euler(-6f, 0, 0);
                    break;
            }
            // The left arm and hips are applied after the switch because every move shares la and
            // the hp value that cases 1 and default may have changed.
            M.armL.localRotation = la; M.hips.localPosition = hp;
            M.root.localRotation = Quaternion.Euler(0, target, 0);
        }

        /// <summary>
        /// Random.Range with ints excludes its upper bound, so every entry in lines can be picked,
        /// and lines must have at least one entry.
        /// </summary>
        void OpenArtistDialog()
        {
            StageArtist a = CurrentArtist;
            Dialog d = new Dialog { title = a.name + "  -  " + a.title, color = VoxelFactory.Hex("ff3a5a") };
            d.text = a.lines[Random.Range(0, a.lines.Length)] + "\n\nFique pertinho do palco para ouvir o show. Dizem que quem luta com o coração em chamas encontra pelo caminho peças do meu figurino... (cabelo e traje da Koerai: drop raro de monstros para personagens femininas)";
            // The autograph option plays a cheer and shows a heart above the player, or at
            // StageCenter when there is no player, then closes the dialog.
            d.Add("Pedir um autógrafo", () => { Sfx.Play(Snd.Cheer, 0.6f, 1.3f, 0.06f); if (player != null) Fx.Burst(player.transform.position + Vector3.up * StageH, new Color(1f, 0.3f, 0.4f), 18, 4f, 0.1f, 0.8f); Fx.Text("♥", player != null ? player.transform.position + Vector3.up * GainLife : StageCenter, new Color(1f, 0.35f, 0.45f), 1.4f, 1.6f); Close(); });
            d.Add("Fechar", Close); dialog = d;
        }

        // ===== Coleção da Koerai: drop raro de peças =====
        void TryDropKoeraiSet(MonsterDef d, int level, Vector3 pos)
        {
            // Roupa da Koerai é pra personagem feminina.
            if (d == null || d.dummy || Save == null || Save.look == null || !Save.look.Female) return;
            // Chance per kill is 20% for a boss, 4% for an elite and 0.4% otherwise; boss wins
            // when both flags are set.
            double c = d.boss ? 0.20 : (d.elite ? 0.04 : 0.004);
            // NextDouble returns a value in [0,1), so the drop happens only when the roll is below
            // c.
            if (rng.NextDouble() >= c) return;
            // Coleção: sorteia uma das peças que você ainda não tem (cabelo e figurino).
            List<System.Collections.Generic.KeyValuePair<CosmeticKind, int>> missing = new List<System.Collections.Generic.KeyValuePair<CosmeticKind, int>>();
            // Only pieces not yet unlocked are candidates. Once hair 58 and outfit 22 are both
            // owned, the roll still runs but the method returns at the empty check.
            if (!Cosmetics.IsUnlocked(CosmeticKind.Hair, 58)) missing.Add(new System.Collections.Generic.KeyValuePair<CosmeticKind, int>(CosmeticKind.Hair, 58));
            if (!Cosmetics.IsUnlocked(CosmeticKind.Outfit, 22)) missing.Add(new System.Collections.Generic.KeyValuePair<CosmeticKind, int>(CosmeticKind.Outfit, 22));
            if (missing.Count == 0) return;
            // rng.Next(count) picks uniformly among the missing pieces, so with only one left that
            // piece is guaranteed.
            var drop = missing[rng.Next(missing.Count)];
            Cosmetics.Unlock(drop.Key, drop.Value); string nm = Cosmetics.Name(drop.Key, drop.Value);
            Color c2 = VoxelFactory.Hex("ff3a5a");
            Fx.Text("COLEÇÃO KOERAI!", pos + Vector3.up * 4.2f, c2, 0.8f, 2f);
            AddChat("Sistema", "Você conseguiu uma peça da Koerai: " + nm + "! Use no guarda-roupa (Boutique da Aurora).", c2);
        }

        void TryDropBeachSet(MonsterDef d, int level, Vector3 pos)
        {
            if (d == null || d.dummy || Save == null || Save.look == null) return;
            // Outfit 25 goes to female looks and 24 to the rest; owning it already ends the method
            // before any roll.
            int itemId = Save.look.Female ? 25 : 24;
            if (Cosmetics.IsUnlocked(CosmeticKind.Outfit, itemId)) return;
            // Counts as near water in the Ocean or Pirate zones, or when any of four points 12
            // units away along x or z is water. With no gen it never counts.
            bool nearWater = gen != null && (curZone == Zone.Ocean || curZone == Zone.Pirate
                          || gen.IsWater(pos.x + 12f, pos.z) || gen.IsWater(pos.x - 12f, pos.z)
                          || gen.IsWater(pos.x, pos.z + 12f) || gen.IsWater(pos.x, pos.z - 12f));
            // Being near water triples the chance, for example 0.003 becomes 0.009, an elite 0.09
            // and a boss 0.45.
            double c = (d.boss ? 0.15 : (d.elite ? 0.03 : 0.003)) * (nearWater ? 3.0 : 1.0);
            if (rng.NextDouble() >= c) return;
            Cosmetics.Unlock(CosmeticKind.Outfit, itemId);
            AddChat("Sistema", "Você conseguiu um visual de praia: " + Cosmetics.Name(CosmeticKind.Outfit, itemId) + "! Use no guarda-roupa (Boutique da Aurora).", VoxelFactory.Hex("4ad8ff"));
        }

        /// <summary>
        /// Shows two floating lines above the player at once, then the coroutine adds the banner
        /// later; nothing happens unless running and a player exists.
        /// </summary>
        public void ShowCollectionUnlock(CosmeticKind k, int i)
        {
            if (!running || player == null) return;
            string nm = Cosmetics.Name(k, i); Color ca = VoxelFactory.Hex("ffd34d");
            Vector3 pp = player.transform.position;
            Fx.Text("ADICIONADO À COLEÇÃO!", pp + Vector3.up * 3.3f, ca, 1.05f, 3f);
            Fx.Text(nm, pp + Vector3.up * 2.75f, Color.white, 0.9f, 3f);
            StartCoroutine(KoeraiDropFx(nm));
        }

        IEnumerator KoeraiDropFx(string nm) // feedback de recompensa da coleção
        {
            // Waits in real time so the banner still appears when the time scale is zero. The
            // player may be gone after the wait, hence the null check before the burst.
            yield return new WaitForSecondsRealtime(1.2f); Color ca = VoxelFactory.Hex("ffd34d");
            Fx.Banner("NOVO VISUAL NA COLEÇÃO!", nm + " foi para o seu guarda-roupa", ca, 3.5f);
            Sfx.Play(Snd.Loot, 1f, 1.2f);
            if (player != null) Fx.Burst(player.transform.position + Vector3.up * 1.6f, ca, 30, 6f, 0.12f, 0.8f);
        }

        void CheckStarter()
        {
            // Order matters. With Jobs enabled the pick is marked done and a job is ensured
            // without any scene. Otherwise, if the opening already played with no choice, the
            // player is left unarmed with the weapon hidden. Only failing both does the in-map
            // pick open.
            if (Jobs.Enabled && !Save.chosenStart) { Save.chosenStart = true; EnsureJob(); if (player != null) JobRefresh(); return; }
            if (!Save.chosenStart && Save.openPlayed) { KeyboardBrain.Unarmed = true; if (player != null) OpHideWeapon(player, true); return; }
            if (!Save.chosenStart) OpenStarterInMap(Vector3.zero);
        }

        // Abre a escolha no próprio mundo e enquadra o personagem.
        void OpenStarterInMap(Vector3 face)
        {
            if (player == null) return;
            // A near-zero face means derive one. In the sky it is the horizontal direction from
            // the world's vertical axis out to the player; otherwise it is behind the player's
            // facing. If that vector has sqrMagnitude 0.5 or less, Vector3.back is used.
            if (face.sqrMagnitude < 0.01f)
            {
                Vector3 pp = player.transform.position;
                Vector3 outward = inSky ? Combat.Flat(pp - new Vector3(0, pp.y, 0)) : -Combat.Flat(player.facing);
                face = outward.sqrMagnitude > 0.5f ? outward.normalized : Vector3.back;
            }
            starterFace = Combat.Flat(face).normalized;
            // -1 in both fields means nothing is selected or picked, so DrawStarter replaces the
            // selection on its first pass.
            starterSel = -1; starterPick = -1;
            // starterOpenT starts at 0.35 of the 0.5 fade, so the dock opens at about 78% opacity
            // after SmoothStep. stageYaw starts at TreeGuideArtS, which makes the player's facing
            // equal starterFace.
            starterOpenT = 0.35f; stageYaw = TreeGuideArtS; stageYawVel = 0f; stageDrag = false;
            showStarter = true; dialog = null;
        }

        void StarterMapCam()
        {
            if (player == null || cutOn) return;
            float t = Time.unscaledTime;
            // The scale never drops below 1, so smaller races keep the base framing while larger
            // ones, up to RuneTrigger, push the camera back.
            float scale = Save.look != null ? Mathf.Clamp(VoxelFactory.RaceScale(Save.look), 1f, RuneTrigger) : 1f;
            Vector3 pp = player.transform.position;
            // starterFace swings slowly by up to 5 degrees either way to give the shot a gentle
            // drift.
            Vector3 outward = Quaternion.Euler(0f, Mathf.Sin(t * 0.25f) * 5f, 0f) * starterFace;
            Vector3 camPos = pp + outward * 4.9f * scale + Vector3.up * 1.15f * scale;
            Vector3 target = pp + Vector3.up * 1.6f * scale;
            Vector3 toTarget = (target - camPos).normalized;
            Vector3 right = Vector3.Cross(Vector3.up, toTarget).normalized;
            // Aiming 1.5*scale to the right of the character places them left of centre, leaving
            // the right side clear for the dock.
            Vector3 lookTarget = target + right * 1.5f * scale;
            CameraRig.Override = true; CameraRig.OvPos = camPos; CameraRig.OvRot = Quaternion.LookRotation(lookTarget - camPos); CameraRig.OvFov = 46f;
            starterOv = true;
            // Uses unscaled time so the spin still responds when the game is paused.
            StageSpin(Time.unscaledDeltaTime);
            // lockFacing keeps other code from overwriting facing; RestoreStarterBlockers releases
            // it.
            player.lockFacing = true; player.facing = Quaternion.Euler(0f, stageYaw - TreeGuideArtS, 0f) * starterFace;
            HideStarterBlockers(camPos, pp + Vector3.up * 1f);
        }

        // Objetos intermediários continuam físicos: apenas os modelos à frente do personagem somem da lente.
        void HideStarterBlockers(Vector3 camPos, Vector3 target)
        {
            // Projects the point onto the camera-to-target segment, with u as the clamped fraction
            // along it, and halves the vertical offset so the hiding test reaches further up and
            // down than sideways. A model is hidden if it lies within KPersp of the line before
            // 92% of the way, within GainLife of the camera horizontally, or within 6 of the
            // target. Only active models are hidden, so no model is recorded twice.
            void Check(Transform model, Vector3 at)
            {
                if (model == null) return;
                Vector3 seg = target - camPos;
                // The 0.01 floor avoids division by zero when the camera and target coincide.
                float u = Mathf.Clamp01(Vector3.Dot(at - camPos, seg) / Mathf.Max(0.01f, seg.sqrMagnitude));
                Vector3 lineP = camPos + seg * u;
                Vector3 d = at - lineP; d.y *= 0.5f;
                bool on = (u < 0.92f && d.magnitude < KPersp) || Combat.Flat(at - camPos).magnitude < GainLife || Combat.Flat(at - target).magnitude < 6f;
                if (on && model.gameObject.activeSelf) { model.gameObject.SetActive(false); starterHidden.Add(model); }
            }
            // The player is never hidden. Each model is tested at a point 0.9 above its feet.
            foreach (var c in fighters) if (c != null && c != player && c.model != null) Check(c.model.root, c.transform.position + Vector3.up * 0.9f);
            foreach (var n in npcs) if (n != null && n.model != null) Check(n.model.root, n.transform.position + Vector3.up * 0.9f);
            foreach (var c in citizens) if (c != null && c.model != null) Check(c.model.root, c.transform.position + Vector3.up * 0.9f);
        }

        void RestoreStarterBlockers()
        {
            // Reactivates every recorded model, skipping destroyed ones, then empties the list and
            // frees the player's facing.
            foreach (var t in starterHidden) if (t != null) t.gameObject.SetActive(true);
            starterHidden.Clear(); if (player != null) player.lockFacing = false;
        }

        /// <summary>
        /// Maps v linearly onto 1 to 5 pips; for example, min 100, max 300 and v 200 give
        /// 1+round(2)=3. The 0.001 floor guards against a zero range.
        /// </summary>
        static int Pips(float v, float min, float max) => Mathf.Clamp(1 + Mathf.RoundToInt((v - min) / Mathf.Max(0.001f, max - min) * 4f), 1, 5);
        /// <summary>
        /// Cuts at the first ". " and keeps the period, but only when it falls after index 10; for
        /// example, "Heavy blade. Slow." becomes "Heavy blade.". Shorter openings return the whole
        /// text.
        /// </summary>
        static string FirstSentence(string s) { if (string.IsNullOrEmpty(s)) return ""; s = s.Replace("\n", " "); int i = s.IndexOf(". "); return i > 10 ? s.Substring(0, i + 1) : s; }

        // Escolha inicial na cena: painel lateral com a grade de classes e o card da selecionada.
        void DrawStarter()
        {
            Event ev = Event.current;
            // A negative starterMinHp marks the stat range as not yet computed; it is filled once
            // from the samples in ClassicAll.
            if (starterMinHp < 0f)
            {
                starterMinHp = float.MaxValue; starterMaxHp = float.MinValue; starterMinRange = float.MaxValue; starterMaxRange = float.MinValue;
                foreach (int i in WeaponRegistry.ClassicAll)
                {
                    Weapon w = WeaponRegistry.Sample(i);
                    starterMinHp = Mathf.Min(starterMinHp, w.MaxHp); starterMaxHp = Mathf.Max(starterMaxHp, w.MaxHp);
                    starterMinRange = Mathf.Min(starterMinRange, w.PreferredRange); starterMaxRange = Mathf.Max(starterMaxRange, w.PreferredRange);
                }
            }
            // OnGUI runs several events per frame, so timers advance only on Repaint and at most
            // 0.05 s, which stops a long frame from skipping the animations.
            float dtU = ev.type == EventType.Repaint ? Mathf.Min(Time.unscaledDeltaTime, 0.05f) : 0f; starterOpenT += dtU; starterSelT += dtU;
            // A non-classic selection is replaced silently by the saved weapon if it is playable,
            // or by 0.
            if (!WeaponRegistry.IsClassic(starterSel)) SelectStarter(WeaponRegistry.Playable(Save.weapon) ? Save.weapon : 0, false);
            bool picking = starterPick >= 0;
            float t = Time.unscaledTime;
            float op = Mathf.SmoothStep(0, 1, Mathf.Clamp01(starterOpenT / 0.5f));
            const float dockW = 500f;
            // The dock slides 80 px in from the right as op goes from 0 to 1.
            float dockX = Gui.W - dockW - 48f + (1 - op) * 80f;
            // Draws 24 strips whose alpha grows by (b/23)^1.6*0.62, darkening toward the right
            // edge; the extra pixel of width prevents seams.
            for (int b = 0; b < 24; b++) { float k = Mathf.Pow(b / 23f, 1.6f) * 0.62f * op; Gui.Rect(new Rect(Gui.W - (dockW + SideBuildR) + b * (dockW + SideBuildR) / 24f, 0, (dockW + SideBuildR) / 24f + 1, Gui.H), new Color(0.01f, 0.015f, 0.03f, k)); }
            Color prev = GUI.color;
            // While picking, the header fades out over 0.4 s of starterPickT.
            GUI.color = new Color(1f, 1f, 1f, op * (picking ? Mathf.Clamp01(1f - starterPickT * 2.5f) : 1f));
            Gui.Text(new Rect(dockX, 40, dockW, 22), "ESCOLHA SUA CLASSE", 14, new Color(1f, TrSitHeight, 0.5f, 0.85f), TextAnchor.MiddleLeft, 1);
            Gui.Rect(new Rect(dockX, 66, 54f * op, 2f), new Color(1f, TrSitHeight, 0.5f, 0.7f));
            Gui.Text(new Rect(dockX, 72, dockW, 20), "as outras você conquista na forja e com os monstros", 13, new Color(1, 1, 1, 0.45f), TextAnchor.MiddleLeft, 0);
            // With dockW 500, cols = floor(510/64) = 7; itemRows uses ceiling division.
            int cols = Mathf.Max(1, Mathf.FloorToInt((dockW + 10f) / 64f));
            var ids = WeaponRegistry.ClassicIds(); int itemsN = ids.Count; int itemRows = (itemsN + cols - 1) / cols;
            float gridY = TravSpawnMin;
            for (int i = 0; i < itemsN; i++)
            {
                int slot = ids[i];
                // Each tile eases in 0.025 s after the one before it, starting 0.15 s after
                // opening. Tiles that have not started are skipped, including for clicks.
                float ce = Mathf.SmoothStep(0, 1, Mathf.Clamp01((starterOpenT - 0.15f - i * 0.025f) / NarrOut));
                if (ce <= 0f) continue;
                Weapon w = WeaponRegistry.Sample(slot); Color acc = w.FxColor;
                Rect r = new Rect(dockX + (i % cols) * 64f, gridY + (i / cols) * 64f + (1f - ce) * TunnelCeil, 54f, 54f);
                // Hover is off while picking, and the selected tile never lifts.
                bool on = slot == starterSel; bool hov = !picking && r.Contains(ev.mousePosition); float lift = hov && !on ? -2f : 0f;
                Rect cr = new Rect(r.x, r.y + lift, r.width, r.height);
                Color pc = GUI.color; GUI.color = new Color(pc.r, pc.g, pc.b, pc.a * ce);
                if (on) { float pu = 0.5f + 0.5f * Mathf.Sin(t * 4f); Gui.RoundRect(new Rect(cr.x - 5f, cr.y - 5f, cr.width + 10f, cr.height + 10f), new Color(acc.r, acc.g, acc.b, 0.16f + 0.1f * pu), 16f); }
                Gui.RoundRect(cr, on ? new Color(acc.r * AltarStepRise, acc.g * AltarStepRise, acc.b * NarrOut, 0.92f) : new Color(1, 1, 1, hov ? 0.12f : 0.06f), 12f);
                Gui.RoundFrame(cr, on ? new Color(acc.r, acc.g, acc.b, 0.95f) : new Color(1, 1, 1, hov ? 0.35f : 0.12f), on ? 2f : 1f, 12f);
                Texture2D icon = ItemIcons.Get(ItemGen.Starter(slot));
                if (icon != null) GUI.DrawTexture(new Rect(cr.x + 9, cr.y + 9, cr.width - 18, cr.height - 18), icon, ScaleMode.ScaleToFit);
                GUI.color = pc;
                if (hov && !on) Gui.Text(new Rect(cr.x - 60, cr.yMax + 2, cr.width + 120, 18), w.Name, 12, Color.white, TextAnchor.UpperCenter, 1);
                // Only a left click on a hovered tile selects; ev.Use consumes it so other
                // controls ignore it.
                if (hov && ev.type == EventType.MouseDown && ev.button == 0) { SelectStarter(slot, true); ev.Use(); }
            }
            // The card sits 24 px below the last grid row and fills the space to 40 px above the
            // bottom.
            float cardY = gridY + itemRows * 64f + 24f;
            DrawStarterCard(new Rect(dockX, cardY, dockW, Gui.H - cardY - 40f), picking);
            GUI.color = prev;
            // The label fades in over 1/6 s after starterDemoLabelT, holds until 0.4 s, then fades
            // out by 1.4 s; at 0.9 s its alpha is 0.5.
            float dLabel = Mathf.Clamp01(1.4f - (t - starterDemoLabelT)) * Mathf.Clamp01((t - starterDemoLabelT) * 6f);
            if (!picking && dLabel > 0.01f && !string.IsNullOrEmpty(starterDemoLabel))
            { Color ac = WeaponRegistry.Sample(starterSel).FxColor; float lx = 70f, ly = Gui.H - 120f; Gui.Rect(new Rect(lx, ly + 36f, 40f + 80f * dLabel, 2f), new Color(ac.r, ac.g, ac.b, dLabel)); Gui.Text(new Rect(lx, ly, 700f, 34f), starterDemoLabel, 22, new Color(1, 1, 1, dLabel), TextAnchor.MiddleLeft, 2); }
            // The rotate hint appears 4 s after the last drag, fades in over 1.25 s and stays
            // hidden while picking.
            float qh = op * Mathf.Clamp01((t - stageDragAt - 4f) * 0.8f) * (picking ? 0f : 1f);
            if (qh > 0.01f) { Color oc = GUI.color; GUI.color = new Color(1, 1, 1, qh); string hint = InputUtil.PadActive ? "analógico direito: girar o personagem" : "arraste para girar o personagem"; Gui.Text(new Rect(70f, Gui.H - 64f, 600f, 24f), hint, 15, new Color(1, 1, 1, 0.8f), TextAnchor.MiddleLeft, 2); GUI.color = oc; }
            // The pick overlay is drawn last so it layers over the dock.
            if (picking) DrawStarterPick(lastCardRect);
        }

        /// <summary>
        /// Choosing the current id does nothing, so sounds and effects don't repeat. Otherwise the
        /// selection timer and demo step reset.
        /// </summary>
        void SelectStarter(int i, bool sound)
        {
            if (i == starterSel) return;
            starterSel = i; starterSelT = 0f; starterDemoStep = 0; starterDemoT = 0.5f;
            if (sound) Sfx.Play(Snd.Click, 0.5f, 1.2f);
            // In map mode the player's own weapon is swapped, and the method returns before any
            // stage code runs.
            if (StarterInMap)
            {
                if (player != null)
                {
                    using (NetSync.Local())
                    {
                        player.weapon?.ForceStop(); player.ClearPose();
                        if (player.weaponId != i) player.SwitchWeapon(i); else player.SwitchWeapon(i);
                        // Binding slots 0 and 1 and clearing both cooldowns makes the new weapon's
                        // first two skills ready at once.
                        if (player.weapon != null) { player.weapon.SetSlots(0, 1); player.weapon.cooldown[0] = player.weapon.cooldown[1] = 0f; }
                        if (player.model != null)
                        {
                            // Both weapon sockets are turned back on in case they were hidden
                            // before.
                            if (player.model.weaponSocket != null) player.model.weaponSocket.gameObject.SetActive(true);
                            if (player.model.weaponSocketL != null) player.model.weaponSocketL.gameObject.SetActive(true);
                        }
                        Vector3 pp = player.transform.position; Color ac = WeaponRegistry.Sample(i).FxColor;
                        Fx.Burst(pp + Vector3.up, ac, 16, 5f, 0.1f, 0.5f); Fx.Ring(pp, 0.3f, ac, 18, 6f);
                    }
                    if (sound) Sfx.Play(Snd.Blink, 0.45f, 1.25f);
                }
                return;
            }
            // The stage must exist before stageHero is used, and the hero is changed only when its
            // weapon differs, followed by a stage colour refresh.
            EnsureStage();
            if (stageHero != null && stageHero.weaponId != i)
            {
                using (NetSync.Local())
                {
                    stageHero.weapon?.ForceStop(); stageHero.ClearPose(); stageHero.SwitchWeapon(i);
                    if (stageHero.weapon != null) { stageHero.weapon.SetSlots(0, 1); stageHero.weapon.cooldown[0] = stageHero.weapon.cooldown[1] = 0f; }
                    Vector3 pp = stageHero.transform.position; Color ac = WeaponRegistry.Sample(i).FxColor;
                    Fx.Burst(pp + Vector3.up, ac, 16, 5f, 0.1f, 0.5f); Fx.Ring(pp, 0.3f, ac, 18, 6f);
                }
                if (sound) Sfx.Play(Snd.Blink, 0.45f, 1.25f);
                RefreshStageColor();
            }
        }
    }
}
