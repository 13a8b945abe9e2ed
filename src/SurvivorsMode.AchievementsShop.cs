/*
 * Runs boss attack coroutines, the Bagunça Total mode toggle and its menu art, achievement
 * tracking with toasts, and the accessory shop. Each boss coroutine first shows a warning, waits,
 * and quits if the boss died in the meantime. It then runs damage, effects and sound inside
 * HostRec; freezing and pulling are applied directly. Switching mode saves the choice to
 * PlayerPrefs and reloads progress and map choice. CheckAchievements compares progress from
 * PlayerPrefs counters and loaded state against each goal, unlocks the reward cosmetic and queues
 * a toast that DrawAchToasts fades out after 5.5s. The shop prices accessories from the cosmetic
 * catalog, spends essence on purchase and is redrawn every GUI pass using the shopSel and shopLook
 * fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ---------- Comportamento dos bosses ("pingus")

        // Geladeira: marca o círculo, solta a onda e congela quem estiver dentro.
        IEnumerator FridgeBlast(Fighter f)
        {
            MonsterDef fd = f.monsterDef;
            // One radius of 7 units drives the warning circle, the damage area and the freeze
            // check, so all three cover the same ground.
            float rr = 7f;
            // The warning lasts 1.3s, the same as the wait below, so the blast lands just as the
            // circle ends.
            HostRec(() => Telegraph.Circle(f.transform.position, rr, 1.3f, fd.fx, f));
            BossSay(f, "Fecha essa porta, menino!");
            Sfx.Play(Snd.Creak, 0.8f, 0.7f, 0.06f);
            yield return new WaitForSeconds(1.3f);
            // The boss can die or be destroyed during the wait; Unity's null check also catches
            // destroyed objects.
            if (f == null || !f.IsAlive) yield break;
            // The position is captured once, after the wait, so the blast centers where the boss
            // stands when it goes off, even if it moved during the warning.
            Vector3 fp = f.transform.position;
            HostRec(() =>
            {
                Combat.Radial(f, fp, rr, BossHit(f, UltPerHit, 0.4f), 10f);
                Fx.Ring(fp, 0.6f, fd.fx, 40, rr * UltHitRefill, 0.2f, 0.35f, 0.6f);
                Fx.Burst(fp + Vector3.up * 1.5f, Color.white, 30, 8f, 0.16f, 1f, 2f, 0.6f);
                Sfx.Play(Snd.Freeze, 0.8f, 0.9f, 0.06f);
            });
            // Freezing runs outside HostRec. It hits each enemy whose flat (horizontal) distance
            // is strictly below rr, skipping remotePlayer fighters; at 6.9 units the enemy
            // freezes, at 7.0 it does not.
            foreach (Fighter e in Combat.Enemies(f))
                if (Combat.Flat(e.transform.position - fp).magnitude < rr && !e.remotePlayer) e.Freeze(1.2f);
        }

        // Machine Drum: Centrifuge — puxa o herói pro centro durante 1.8s e solta um pulso.
        IEnumerator Centrifuge(Fighter f)
        {
            MonsterDef d = f.monsterDef;
            BossSay(f, "CENTRIFUGAAAR!");
            // tt adds up frame time, so the pull lasts about 1.8s of frames and ends early if the
            // boss dies.
            float tt = 0f;
            while (tt < 1.8f && f != null && f.IsAlive)
            {
                tt += Time.deltaTime;
                Vector3 fc = f.transform.position;
                if (player != null && player.IsAlive)
                {
                    // toC points from the player to the boss on the ground plane; adding it to
                    // knockVel drags the player toward the boss.
                    Vector3 toC = Combat.Flat(fc - player.transform.position);
                    float dist = toC.magnitude;
                    // The pull only acts between 1.5 and 12 units; the lower bound also keeps the
                    // normalized vector away from zero length.
                    if (dist < 12f && dist > 1.5f)
                        player.knockVel += toC.normalized * CamDistMax * Time.deltaTime;
                }
                // The ring appears on about half the frames, at the boss position sampled for that
                // frame.
                if (Random.value < 0.5f) HostRec(() => Fx.Ring(fc, 0.5f, d.fx, 20, -8f, 0.3f, 0.2f, 0.4f));
                yield return null;
            }
            // If the boss died during the pull, the closing pulse is skipped.
            if (f == null || !f.IsAlive) yield break;
            Vector3 fh = f.transform.position;
            HostRec(() =>
            {
                Combat.Radial(f, fh, 5.5f, BossHit(f, 0.7f, 0.5f), CamDistMax);
                Fx.Shockwave(fh, 5.5f, d.fx, 1.3f);
                Fx.Burst(fh + Vector3.up, new Color(0.8f, 0.9f, 1f), 24, 9f, 0.18f, 0.8f, 6f, 0.6f);
                Sfx.Play(Snd.Splash, 0.9f, 0.8f, 0.06f);
            });
        }

        // Garfo: quatro estocadas em linha na direção do alvo.
        IEnumerator ForkStabs(Fighter f, Fighter target)
        {
            MonsterDef d = f.monsterDef;
            BossSay(f, "Garfada!");
            Vector3 origin = f.transform.position;
            // Aim is taken once at the start, flattened to the ground plane.
            Vector3 dir = Combat.Flat(target.transform.position - origin);
            // If the target is within 0.1 units (sqrMagnitude 0.01), the boss's facing is used to
            // avoid normalizing a near-zero vector.
            dir = dir.sqrMagnitude > 0.01f ? dir.normalized : f.facing;
            for (int i = 1; i <= 4; i++)
            {
                // Stabs land 3.2, 6.4, 9.6 and 12.8 units from the starting origin, so the line
                // stays fixed even if the boss moves.
                Vector3 at = origin + dir * (i * 3.2f);
                // Height is snapped to the ground so the circle and hit sit on the terrain.
                at.y = GroundY(at.x, at.z);
                // at is declared inside the loop, so each lambda captures its own stab point.
                HostRec(() => Telegraph.Circle(at, 2f, 0.55f, d.fx, f));
                yield return new WaitForSeconds(0.35f);
                // The death check runs before every stab, so a boss that dies mid-sequence stops
                // the remaining ones.
                if (f == null || !f.IsAlive) yield break;
                HostRec(() =>
                {
                    Combat.Radial(f, at, 2f, BossHit(f, 0.55f, 0.4f), 8f);
                    Fx.Burst(at, new Color(0.8f, 0.82f, 0.88f), 10, 7f, 0.14f, 0.5f, CamDistMax, 1f);
                    Fx.Ring(at, 0.3f, d.fx, 16, 7f, 0.1f, 0.2f, 0.3f);
                    Sfx.Play(Snd.HeavyHit, 0.7f, 0.8f, 0.06f);
                });
            }
        }

        // ---------- Bagunça Total: a sacaria ganha vida ----------
        // Pra bicho que estoura todo o conteúdo divertido (patinhos, pombos, cozinha).
        void BagMobDied(Fighter victim)
        {
            MonsterDef d = victim.monsterDef;
            // Only monsters marked fun react; a null def or a normal monster returns with nothing
            // shown.
            if (d == null || !d.fun) return;
            // The pop point rises with the monster's scale: a scale of 2 puts it 1.2 units up.
            Vector3 at = victim.transform.position + Vector3.up * (0.6f * d.scale);
            // The confetti and sounds run inside a NetSync.Local scope that is disposed when the
            // block ends; the K.O. text below is outside it.
            using (NetSync.Scope _nsc = NetSync.Local())
            {
                // Two five-piece confetti bursts with random colors are emitted only when
                // Fx.ExtraOk allows extra effects at this point.
                if (Fx.ExtraOk(at, 1, 40f))
                    for (int i = 0; i < 2; i++)
                        Fx.Burst(at, Confetti[Random.Range(0, Confetti.Length)], 5, 6f, 0.1f, 0.7f, 8f, 1.2f);
                // Each fun model family gets its own sound with a randomized pitch; unlisted
                // models fall back to a squeak.
                switch (d.model)
                {
                    case MModel.FunDuck: Sfx.Play(Snd.Duck, 0.5f, Random.Range(0.9f, 1.2f), 0.06f); break;
                    case MModel.FunPigeon: case MModel.FunBossPigeon: Sfx.Play(Snd.Pigeon, 0.5f, Random.Range(0.9f, 1.2f), 0.06f); break;
                    case MModel.FunSock: case MModel.FunCoxinha: case MModel.FunPopcorn: Sfx.Play(Snd.Pop, 0.45f, Random.Range(1f, 1.4f), 0.06f); break;
                    case MModel.FunToaster: case MModel.FunBox: case MModel.FunCart: case MModel.FunPot: Sfx.Play(Snd.Hit, 0.4f, Random.Range(0.9f, 1.2f), 0.06f); break;
                    default: Sfx.Play(Snd.Squeak, 0.35f, Random.Range(0.8f, 1.3f), 0.06f); break;
                }
            }
            // Bosses always show a large K.O.; other mobs get a random hit word 6% of the time.
            if (d.boss) BagFx.Boom(at + Vector3.up * 2f, "K.O.!", d.fx, 2f);
            else if (Random.value < 0.06f) BagFx.Boom(at + Vector3.up, BagFx.HitWord(), Confetti[Random.Range(0, Confetti.Length)], 0.8f);
        }
        static string BagSfx => Bagunca ? ".bag" : "";   // sufixo das variantes da Bagunça

        public static string ModeTitle => Bagunca ? "SHARDBASH: BAGUNÇA TOTAL" : "SHARDBASH";

        // A escolha da Bagunça Total fica salva no PlayerPrefs.
        static void LoadBagChoice() => Bagunca = BagEnabled && PlayerPrefs.GetInt(PrefBagMode, 0) == 1;

        void SetBagunca(bool on, bool save)
        {
            // When the feature is disabled, any request becomes off, so this can never turn the
            // mode on.
            if (!BagEnabled) on = false;
            // Asking for the current mode does nothing: no save, no reload, no sound.
            if (Bagunca == on) return;
            Bagunca = on;
            if (save) { PlayerPrefs.SetInt(PrefBagMode, on ? 1 : 0); PlayerPrefs.Save(); }
            previewWeapons = null; charTab = 0;                       // chars/armas do pool do modo
            // Progress and map choice are reloaded after the flag flips, so they are read under
            // the new mode.
            LoadProgress(); LoadMapChoice();
            // phase is set to -1 before the selected map is applied again.
            phase = -1; ApplyMapChoice(selMap);
            Sfx.Play(on ? Snd.Meow : Snd.Tab, 0.7f, on ? 1.1f : 1f, 0f);
            if (on) Sfx.Play(Snd.Tada, 0.5f, 1.2f, 0f);
        }

        /// <summary>
        /// Gives runMap as the theme in Bagunça and -1 in classic.
        /// </summary>
        int BagTheme => Bagunca ? runMap : -1;

        /// <summary>Seletor de modo: CLÁSSICO / BAGUNÇA TOTAL.</summary>
        void DrawModeSwitch(float W, float y)
        {
            if (!BagEnabled) return;
            float pillW = 230f, gap = 10f;
            // The two 230-wide pills sit either side of the center with a 10px gap; with W=1920,
            // classic starts at x=725 and Bagunça at x=965.
            Rect classicRect = new Rect(W / 2f - pillW - gap / 2f, y, pillW, 36f);
            Rect bagRect = new Rect(W / 2f + gap / 2f, y, pillW, 36f);
            Vector2 m = Event.current.mousePosition;
            Pill(classicRect, "CLÁSSICO", !Bagunca, classicRect.Contains(m), Gui.Accent, false);
            Pill(bagRect, "BAGUNÇA TOTAL", Bagunca, bagRect.Contains(m), BagPink, true);
            // The invisible buttons, drawn after the pills, catch clicks; only a click on the
            // inactive pill switches mode, and the choice is saved.
            if (GUI.Button(classicRect, GUIContent.none, GUIStyle.none) && Bagunca) SetBagunca(false, true);
            if (GUI.Button(bagRect, GUIContent.none, GUIStyle.none) && !Bagunca) SetBagunca(true, true);
        }

        static void Pill(Rect r, string label, bool on, bool hover, Color c, bool fun)
        {
            // Only the active fun pill bobs, ±1.5px. It uses unscaled time, so it keeps moving
            // when timeScale is 0.
            float bob = fun && on ? Mathf.Sin(Time.unscaledTime * 4f) * 1.5f : 0f;
            r.y += bob;
            if (on) Gui.SoftGlow(r, new Color(c.r, c.g, c.b, 0.35f), 14f);
            // The drop shadow is offset 2px right and 4px down.
            Gui.RoundRect(new Rect(r.x + 2f, r.y + 4f, r.width, r.height), new Color(0, 0, 0, 0.35f), 18f);
            if (on) Gui.VGrad(r, Color.Lerp(c, Color.white, 0.2f), Color.Lerp(c, Color.black, 0.25f), 18f);
            else Gui.RoundRect(r, new Color(0.06f, 0.07f, 0.12f, hover ? 0.95f : 0.85f), 18f);
            // Frame alpha is 1 when active, 0.8 on hover and 0.45 otherwise; the active border is
            // thicker.
            Gui.RoundFrame(r, new Color(c.r, c.g, c.b, on ? 1f : (hover ? 0.8f : 0.45f)), on ? 2.4f : 1.4f, 18f);
            // Active classic text is dark on the bright gradient, active fun text is white, and
            // inactive text is translucent white.
            Color textCol = on ? (fun ? Color.white : new Color(0.15f, 0.1f, 0.02f)) : new Color(1, 1, 1, 0.75f);
            Gui.Text(r, label, 17, textCol, TextAnchor.MiddleCenter, on && fun ? 2 : 1);
            if (fun && on)
            {
                // confetes pulando em cima da pílula
                for (int i = 0; i < 3; i++)
                {
                    // Phases are offset by 2.1 so the three confetti hop out of step.
                    float ph = Time.unscaledTime * 2f + i * 2.1f;
                    // Confetti sit at 15%, 50% and 85% of the pill width; Abs(Sin) keeps them
                    // above the pill, at most 8px up.
                    Vector2 p = new Vector2(r.x + (0.15f + 0.35f * i) * r.width, r.y - 6f - Mathf.Abs(Mathf.Sin(ph)) * 8f);
                    Gui.RoundRect(new Rect(p.x - 3f, p.y - 3f, 6f, 6f), i == 1 ? BagYellow : BagCyan, 3f);
                }
            }
        }

        /// <summary>Título do modo; na Bagunça Total, em duas cores e balançando.</summary>
        void DrawModeTitle(float W, float y, float size)
        {
            if (!Bagunca)
            {
                // Classic mode draws a single-color title and returns.
                Titles.VoxelText(new Rect(0f, y, W, size * 1.28f), "SHARDBASH", Mathf.RoundToInt(size), Gui.Accent, 1f, 3, TextAnchor.MiddleCenter, false);
                return;
            }
            string head = "SHARDBASH:";
            string tail = "BAGUNÇA TOTAL";
            // Width is estimated at 0.55×size per character: 10 + 13 + 1 = 24 chars, so size 60
            // gives 792px.
            float totalW = size * 0.55f * (head.Length + tail.Length + 1);
            float x0 = W / 2f - totalW / 2f;
            Matrix4x4 keep = GUI.matrix;
            // The whole title rocks ±1.6 degrees around its center; the pivot is multiplied by
            // Gui.Scale before rotating.
            GUIUtility.RotateAroundPivot(Mathf.Sin(Time.unscaledTime * 1.6f) * 1.6f, new Vector2(W / 2f, y + size * 0.6f) * Gui.Scale);
            Titles.VoxelText(new Rect(x0 - 20f, y, size * 0.58f * head.Length + 40f, size * 1.28f), head, Mathf.RoundToInt(size * 0.72f), BagCyan, 1f, 3, TextAnchor.MiddleCenter, false);
            Titles.VoxelText(new Rect(x0 + size * 0.55f * (head.Length + 1) - 30f, y - size * 0.05f, size * 0.62f * tail.Length + 60f, size * 1.28f), tail, Mathf.RoundToInt(size), BagPink, 1f, 3, TextAnchor.MiddleCenter, false);
            // The saved matrix is restored so later GUI calls are not rotated.
            GUI.matrix = keep;
        }

        // ---------- Conquistas ----------
        static void CountUp(string key, int add = 1) { PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + add); PlayerPrefs.Save(); }

        /// <summary>Progresso de uma conquista, calculado dos dados que já existem.</summary>
        int AchProgress(SurvAch.Def d)
        {
            // The result is compared with d.max in CheckAchievements; ids not listed here fall
            // through to 0.
            switch (d.id)
            {
                // Finishing a map means a best of at least 1; the insano goals need a best of 3 or
                // more.
                case "floresta": return MapBest(0) >= 1 ? 1 : 0;
                case "desertao": return MapBest(1) >= 1 ? 1 : 0;
                case "gelo": return MapBest(2) >= 1 ? 1 : 0;
                case "insano1": { for (int m = 0; m < MapCount; m++) if (MapBest(m) >= 3) return 1; return 0; }
                // Counts maps with a best of 3 or more; two such maps return 2, which is checked
                // against that goal's max.
                case "insano3": { int n = 0; for (int m = 0; m < MapCount; m++) if (MapBest(m) >= 3) n++; return n; }
                // Both kill goals read the same totalKills and differ only in their max.
                case "abates1k": case "abates10k": return totalKills;
                case "baus50": return PlayerPrefs.GetInt(PrefCntChests, 0);
                case "sinos10": return PlayerPrefs.GetInt(PrefCntShrines, 0);
                case "sinolendario": return PlayerPrefs.GetInt(PrefCntLeg, 0);
                case "alem5": return PlayerPrefs.GetInt(PrefCntTier, 0);
                case "herois":
                {
                    if (unlocked == null) return 0;
                    foreach (bool b in unlocked) if (!b) return 0;
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Marca as conquistas que viraram desbloqueio (aciona toast e item no MMO).</summary>
        void CheckAchievements()
        {
            // Loads unlocked first so the herois check has data.
            if (unlocked == null) LoadProgress();
            // atualiza contadores de progresso (tier por sessão acumula pelo máximo)
            if (endless && endlessTier > PlayerPrefs.GetInt(PrefCntTier, 0)) { PlayerPrefs.SetInt(PrefCntTier, endlessTier); PlayerPrefs.Save(); }
            foreach (SurvAch.Def d in SurvAch.All)
            {
                // Goals already earned are skipped, so each toast and sound plays once.
                if (SurvAch.Has(d.id)) continue;
                if (AchProgress(d) < d.max) continue;
                SurvAch.Set(d.id);
                // A negative acc means the goal has no accessory reward.
                if (d.acc >= 0) Cosmetics.Unlock(CosmeticKind.Accessory, d.acc);
                // The toast keeps its unscaled start time, which DrawAchToasts uses for fading and
                // expiry.
                achToasts.Add(new KeyValuePair<SurvAch.Def, float>(d, Time.unscaledTime));
                Sfx.Play(Snd.Loot, 0.9f, 1.15f, 0f);
            }
        }

        /// <summary>Toasts de conquista desbloqueada.</summary>
        void DrawAchToasts()
        {
            float now = Time.unscaledTime;
            // Expired toasts are removed before drawing, so the rest move up into the freed slots.
            achToasts.RemoveAll(t => now - t.Value > 5.5f);
            for (int i = 0; i < achToasts.Count; i++)
            {
                SurvAch.Def d = achToasts[i].Key;
                float age = now - achToasts[i].Value;
                // Fades in over 0.25s and out over the last 0.5s; at age 0.1 alpha is 0.4, at 5.3
                // it is also 0.4.
                float a = Mathf.Clamp01(age * 4f) * Mathf.Clamp01((5.5f - age) * 2f);
                // During the fade-in the toast slides down from 40px above its slot.
                float slide = (1f - Mathf.Clamp01(age * 4f)) * 40f;
                // Toasts stack 96px apart from y=200 at the right edge.
                Rect r = new Rect(Gui.W - 470f, 200f + i * 96f - slide, 440f, 84f);
                Gui.RoundRect(new Rect(r.x + 3f, r.y + 6f, r.width, r.height), new Color(0, 0, 0, 0.35f * a), 14f);
                Gui.RoundRect(r, new Color(0.08f, 0.07f, 0.12f, 0.94f * a), 14f);
                Gui.RoundFrame(r, new Color(HudGold.r, HudGold.g, HudGold.b, a), 2f, 14f);
                Icon(new Rect(r.x + 18f, r.y + 22f, 40f, 40f), "crown", new Color(HudGold.r, HudGold.g, HudGold.b, a));
                Gui.Text(new Rect(r.x + 74f, r.y + 8f, r.width - 86f, 24f), "CONQUISTA!", 18, new Color(HudGold.r, HudGold.g, HudGold.b, a), TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(r.x + 74f, r.y + 32f, r.width - 86f, 24f), d.name, 19, new Color(1, 1, 1, a), TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(r.x + 74f, r.y + 56f, r.width - 86f, 20f), SurvAch.RewardText(d) + "  (no MMORPG)", 13, new Color(1, 1, 1, 0.7f * a), TextAnchor.MiddleLeft, 1);
            }
        }

        // ---------- Loja de acessórios do Survivors (Essência, no SHARD) ----------
        // O que o jogador já tem no MMORPG vale aqui sem pagar.
        static bool AccFromMmo(int acc)
        {
            // Any exception from the cosmetics lookup counts as not owned, so the shop still
            // draws.
            try { return Cosmetics.IsUnlocked(CosmeticKind.Accessory, acc); } catch { return false; }
        }
        /// <summary>
        /// Ownership is stored per accessory under PrefAccOwned followed by its number.
        /// </summary>
        static bool AccBought(int acc) => PlayerPrefs.GetInt(PrefAccOwned + acc.ToString(), 0) == 1;

        /// <summary>Pode usar/trocar: já tem em algum modo, OU é do lote do Survivors que este char já costuma mostrar.</summary>
        bool AccUsable(SurvivorsCharacter c, int acc)
        {
            // acc 0 or below means no accessory.
            if (acc <= 0) return true;                       // sem acessório é sempre válido
            // The accessory that the character's own default look shows counts as usable; this
            // calls c.make() every time.
            if (c != null && c.make != null && CharacterLook.ShownAcc(c.make().accessory) == acc) return true;
            return AccBought(acc) || AccFromMmo(acc);
        }

        /// <summary>Preço em Essência Astral. 0 = não vende na loja (acesso por conquista/chefão).</summary>
        static int AccPrice(int acc)
        {
            if (acc <= 0) return 0;
            // Boss hats and Survivors achievement accessories are priced 0, which marks them as
            // not for sale.
            if (System.Array.IndexOf(Cosmetics.BossHats, acc) >= 0) return 0;   // drop de chefão do MMORPG
            if (CharacterLook.IsSurvAcc(acc)) return 0;                        // conquista do Survivors
            CosmeticEntry e = Cosmetics.Find(CosmeticKind.Accessory, acc);
            int mmo = e != null && e.price > 0 ? e.price : 330;                // fallback p/ os de preço 0 no catálogo
            // Catalog price ×1.5, rounded to tens, at least 150: 200 gives 300, 80 gives 120,
            // which is raised to 150, and an unpriced entry (330) gives 500.
            return Mathf.Max(150, Mathf.RoundToInt(mmo * 1.5f / 10f) * 10);    // 1.5x, múltiplo de 10
        }

        /// <summary>Como o jogador desbloqueia um acessório sem essência.</summary>
        static string AccLockText(int acc)
        {
            // Boss hats and achievement accessories each get a hint; other locked ones get no
            // text.
            if (System.Array.IndexOf(Cosmetics.BossHats, acc) >= 0) return "Só no MMORPG (drop de chefe)";
            SurvAch.Def d = SurvAch.ForAccessory(acc);
            if (d != null) return "Conquista: " + d.name;
            return "";
        }

        bool TryBuyAcc(int acc)
        {
            // LoadForge runs before essence is checked and spent.
            LoadForge();
            int price = AccPrice(acc);
            // Unsellable, already owned or unaffordable items return false with nothing changed.
            if (price <= 0 || AccBought(acc) || AccFromMmo(acc) || essence < price) return false;
            essence -= price;
            // The new balance and the ownership flag are written together and saved in one call.
            PlayerPrefs.SetInt(PrefEssence, essence);
            PlayerPrefs.SetInt(PrefAccOwned + acc.ToString(), 1);
            PlayerPrefs.Save();
            return true;
        }

        /// <summary>Acessórios da loja: os permitidos para o visual do char, exceto o 13.</summary>
        static void BuildShopList(CharacterLook l, List<int> into)
        {
            into.Clear();
            // With no look, gender -1 is passed to AccessoryAllowed.
            int gender = l != null ? l.GenderRace : -1;
            // Index 0 is skipped because it is the empty slot.
            for (int i = 1; i < CharacterLook.AccessoryNames.Length; i++)     // 0 = sem acessório
            {
                if (i == 13) continue;                                         // fica fora da loja
                if (CharacterLook.AccessoryAllowed(i, gender)) into.Add(i);
            }
        }

        // ============= CONQUISTAS =============
        /// <summary>Dois botões à direita do título: LOJA (comprar acessório) e CONQUISTAS.</summary>
        void DrawShopAchButtons(float W)
        {
            if (Gui.MenuButton(new Rect(W - 330f, 86f, 146f, 40f), "LOJA", "chest", 2, 16))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.1f, 0f);
                // Opening the shop clears shopSel, so nothing is preselected.
                shopOpen = true; shopSel = -1;
            }
            // The label shows earned and total achievements, for example "CONQUISTAS 4/12".
            string ach = "CONQUISTAS " + SurvAch.Done() + "/" + SurvAch.All.Length;
            if (Gui.MenuButton(new Rect(W - 176f, 86f, 146f, 40f), ach, "crown", 0, 13))
            {
                Sfx.Play(Snd.Click, 0.7f, 1.1f, 0f);
                achOpen = true;
            }
        }

        void DrawAccShop()
        {
            // LoadForge runs on every draw, before the balance badge reads essence.
            LoadForge();
            float W = Gui.W, H = Gui.H;
            Gui.Rect(new Rect(0, 0, W, H), new Color(0.01f, 0.02f, 0.05f, 0.8f));
            // The 1320×820 panel is centered on screen.
            Rect panel = new Rect(W / 2f - 660f, H / 2f - 410f, 1320f, 820f);
            Plaque(panel, HudGold, 20f, true);
            Titles.VoxelText(new Rect(panel.x, panel.y + 16f, panel.width, 60f), "LOJA DE ACESSÓRIOS", 42, HudGold, 1f, 3, TextAnchor.MiddleCenter, false);
            OrnateRule(panel.center.x, panel.y + 78f, 300f, 1f, HudGold);
            Gui.Text(new Rect(panel.x, panel.y + 86f, panel.width, 24f), "Compre com Essência Astral  •  o que você já tem no MMORPG vem junto, sem pagar", 15, HudSub, TextAnchor.MiddleCenter, 1);
            // saldo
            Rect badge = new Rect(panel.center.x - 120f, panel.y + 116f, 240f, 40f);
            Gui.RoundRect(badge, new Color(0.03f, 0.05f, 0.1f, 0.9f), 12f);
            Gui.RoundFrame(badge, new Color(EssenceCol.r, EssenceCol.g, EssenceCol.b, 0.6f), 1.2f, 12f);
            Icon(new Rect(badge.x + 16f, badge.y + 10f, 20f, 20f), "star", EssenceCol);
            Gui.Text(new Rect(badge.x + 44f, badge.y, badge.width - 54f, badge.height), essText.Get(essence), 22, Color.white, TextAnchor.MiddleLeft, 2);

            // selChar is clamped so an out-of-range value still picks a valid character.
            SurvivorsCharacter c = Chars[Mathf.Clamp(selChar, 0, Chars.Length - 1)];
            // The list is rebuilt into the reused shopList on every pass, for the current
            // character's look.
            BuildShopList(c.Look, shopList);
            Vector2 m = Event.current.mousePosition;
            int hover = -1;
            Rect grid = new Rect(panel.x + 470f, panel.y + 172f, panel.width - 500f, panel.height - 260f);
            float pw = (grid.width - 16f) / 3f;
            int rows = Mathf.CeilToInt(shopList.Count / 3f);
            // Rows are capped at 46px and shrink so every row fits without scrolling: 40 items
            // give 14 rows, and (560 − 78) / 14 ≈ 34.4px.
            float ph = Mathf.Min(46f, (grid.height - (rows - 1) * 6f) / Mathf.Max(1, rows));   // ativos sem scroll
            for (int k = 0; k < shopList.Count; k++)
            {
                int idx = shopList[k];
                // k % 3 gives the column and k / 3 the row.
                Rect r = new Rect(grid.x + (k % 3) * (pw + 8f), grid.y + (k / 3) * (ph + 6f), pw, ph);
                bool mine = AccUsable(c, idx);
                bool sel = idx == shopSel;
                bool hov = r.Contains(m);
                if (hov) hover = idx;
                int price = AccPrice(idx);
                // Green means usable, the essence color means buyable, and grey means locked
                // behind a boss or achievement.
                Color tint = mine ? new Color(0.5f, 1f, 0.6f) : (price > 0 ? EssenceCol : new Color(0.7f, 0.7f, 0.75f));
                Gui.RoundRect(r, sel ? new Color(tint.r, tint.g, tint.b, 0.28f) : new Color(1, 1, 1, hov ? 0.1f : 0.05f), 9f);
                Gui.RoundFrame(r, new Color(tint.r, tint.g, tint.b, sel ? 1f : 0.35f), sel ? 2f : 1f, 9f);
                Gui.TextFit(new Rect(r.x + 10f, r.y, r.width - 110f, r.height), CharacterLook.AccessoryNames[idx], 15, mine ? Color.white : new Color(1, 1, 1, 0.75f), TextAnchor.MiddleLeft, 1);
                // status solto à direita (sem caixinha)
                Rect stR = new Rect(r.xMax - 100f, r.y, 92f, r.height);
                // Shows "TEM" when bought or not from the MMO unlock (for example the character's
                // default), and "MMORPG" when usable only through that unlock.
                if (mine) Gui.Text(stR, (AccBought(idx) || !AccFromMmo(idx)) ? "TEM" : "MMORPG", 13, new Color(0.55f, 1f, 0.65f), TextAnchor.MiddleRight, 1);
                else if (price > 0)
                {
                    // The star is placed left of the price by measuring the price text width.
                    Icon(new Rect(stR.xMax - Gui.TextWidth(price.ToString(), 15) - 22f, r.center.y - 8f, 16f, 16f), "star", EssenceCol);
                    Gui.Text(stR, price.ToString(), 15, essence >= price ? Color.white : new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleRight, 1);
                }
                else Icon(new Rect(stR.xMax - 18f, r.center.y - 8f, 16f, 16f), "keys", new Color(0.75f, 0.75f, 0.8f));
                // An invisible button over the row selects it.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { Sfx.Play(Snd.Click, 0.6f, 1.2f, 0f); shopSel = idx; }
            }
            // The preview shows the hovered item first, then the selected one, then what the
            // character wears now.
            int viewIdx = hover >= 0 ? hover : (shopSel >= 0 ? shopSel : CharacterLook.ShownAcc(c.Look.accessory));
            // viewAcc holds the character's index in Chars, used for the cache key and the preview
            // weapon.
            int viewAcc = System.Array.IndexOf(Chars, c);
            // The preview look is rebuilt only when the shown accessory or character changes, not
            // on every GUI pass.
            if (shopLook == null || shopLookAcc != viewIdx || shopLookChar != viewAcc) { shopLook = c.NewLookFor(c.gender, viewIdx); shopLookAcc = viewIdx; shopLookChar = viewAcc; }
            Rect viewRect = new Rect(panel.x + 30f, panel.y + 172f, 420f, 470f);
            Gui.RoundRect(viewRect, new Color(0.03f, 0.05f, 0.1f, 0.7f), 16f);
            Gui.RadialGlow(new Rect(viewRect.x - 40f, viewRect.y, viewRect.width + 80f, viewRect.height), new Color(HudGold.r, HudGold.g, HudGold.b, 0.12f));
            ItemPreview.DrawCharacter(new Rect(viewRect.x, viewRect.y + 10f, viewRect.width, viewRect.height - 20f), shopLook, null, null, null, null, PreviewWeapon(viewAcc));
            // ação do selecionado
            Rect actR = new Rect(viewRect.x, viewRect.yMax + 12f, viewRect.width, 120f);
            // shopSel is -1 until a row is clicked, and the list never contains 0, so this means a
            // real selection.
            if (shopSel > 0)
            {
                int idx = shopSel;
                int price = AccPrice(idx);
                bool mine = AccUsable(c, idx);
                Gui.TextFit(new Rect(actR.x, actR.y, actR.width, 30f), CharacterLook.AccessoryNames[idx], 22, Color.white, TextAnchor.MiddleCenter, 2);
                Rect btn = new Rect(actR.center.x - 130f, actR.y + 40f, 260f, 50f);
                if (mine)
                {
                    bool cur = CharacterLook.ShownAcc(c.Look.accessory) == idx;
                    // Equips the item only when it is not already worn; the button greys out for
                    // the current one.
                    if (Gui.MenuButton(btn, cur ? "USANDO" : "USAR", "play", !cur ? 1 : 0, 18) && !cur) SetCharChoice(c, c.gender, idx);
                    if (AccFromMmo(idx) && !AccBought(idx)) Gui.Text(new Rect(actR.x, actR.y + 94f, actR.width, 22f), "Você já tem este acessório no MMORPG", 13, HudSub, TextAnchor.MiddleCenter, 1);
                }
                else if (price > 0)
                {
                    bool can = essence >= price;
                    // The buy button is always clickable, but a purchase needs enough essence and
                    // a successful TryBuyAcc, then it equips the item at once.
                    if (Gui.MenuButton(btn, "COMPRAR  " + price, "star", can ? 1 : 0, 18)) { if (can && TryBuyAcc(idx)) { Sfx.Play(Snd.Coin, 0.9f, 1.2f, 0f); SetCharChoice(c, c.gender, idx); } }
                    if (!can) Gui.Text(new Rect(actR.x, actR.y + 94f, actR.width, 22f), "Essência insuficiente", 13, new Color(1f, 0.55f, 0.5f), TextAnchor.MiddleCenter, 1);
                }
                else Gui.Text(new Rect(actR.x, actR.y + 46f, actR.width, 36f), AccLockText(idx), 16, new Color(1f, 0.85f, 0.55f), TextAnchor.MiddleCenter, 1);
            }
            else Gui.Text(new Rect(actR.x, actR.y + 10f, actR.width, 60f), "Escolha um acessório na lista\n(passe o mouse para experimentar)", 15, HudSub, TextAnchor.MiddleCenter, 1);
            // Returning right after closing skips the Escape check for this pass.
            if (Gui.MenuButton(new Rect(panel.center.x + 200f, panel.yMax - 70f, 260f, 52f), "FECHAR", "exit", 0, 20)) { shopOpen = false; return; }
            Event e = Event.current;
            // Escape is consumed with Use so other GUI code in the same pass does not also react
            // to it.
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) { e.Use(); shopOpen = false; }
        }
    }
}
