/*
 * Draws the HUD cards for the player's summons and the Supreme skill slot, and runs the Supreme's
 * availability, activation, cooldown and look, plus static GL helpers that draw glows, rings,
 * bolts and vignettes. Each frame UpdateSupreme refreshes the look, drops an Ascension whose
 * weapon left the equipped set, and on the X key checks availability, the one-at-a-time rule and
 * the shared cooldown, switches to the Ascension weapon and calls TrySupreme. SupremeWeapon picks
 * the weapon that carries the Supreme: the held weapon when its id matches, otherwise a proxy
 * instance owned by the player. That proxy is kept in supremeProxyW and supremeProxyId and
 * mirrored into player.supremeProxy. supremeReadyAll is the single cooldown timer read by the slot
 * drawing, ApplySupreme and activation. The GL helpers emit three colored vertices per triangle,
 * so they are meant to run inside a triangles batch opened by the caller.
 */
using Unity.Netcode;
using UnityEngine;
using System;
using System.IO;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------- Invocações no HUD ----------
        // um cartão por invocação do jogador: ícone, tecla do slot, nível e barra de vida
        private void DrawSummonFrames(float y)
        {
            // The header is drawn lazily inside the loop, so with no summons nothing at all is
            // drawn and y is not advanced.
            if (player == null) return;
            float x = 24f, w = 300f;
            bool header = false;
            foreach (Summons.Entry e in Summons.Of(player))
            {
                Fighter f = e.f;
                // Colors is indexed by the summon's slot, so every slot value must be a valid
                // index into it.
                Color col = Summons.Colors[e.slot];
                if (!header)
                {
                    header = true;
                    Gui.RoundRect(new Rect(x, y, 104f, 22f), HudGlass.Gray(0.7f), 6f);
                    Gui.Text(new Rect(x, y, 104f, 22f), "INVOCAÇÕES", 12, new Color(0.85f, 0.7f, 1f), TextAnchor.MiddleCenter, 1);
                    y += 26f;
                }
                Rect row = new Rect(x, y, w, 48f);
                // A translucent black copy offset 3 px down is drawn first and acts as a drop
                // shadow under the card.
                Gui.RoundRect(new Rect(row.x, row.y + 3f, row.width, row.height), new Color(0f, 0f, 0f, 0.22f), 10f);
                Gui.RoundRect(row, HudGlass.Gray(0.58f), 10f);
                Gui.RoundFrame(row, new Color(col.r, col.g, col.b, 0.3f), 1f, 10f);
                Rect icon = new Rect(row.x + 4f, row.y + 3f, 42f, 42f);
                // The flash is 1 at the moment of the hit and fades linearly to 0 over 1/3 s; 0.1
                // s after a hit it is 1 - 0.3 = 0.7, giving an overlay alpha of 0.35.
                float hurt = Mathf.Clamp01(1f - (Time.time - f.lastHurtTime) * 3f);   // pisca ao levar dano
                if (hurt > 0f) Gui.RoundRect(new Rect(icon.x - 2f, icon.y - 2f, icon.width + 4f, icon.height + 4f), new Color(1f, 0.3f, 0.3f, 0.5f * hurt), 23f);
                GUI.DrawTexture(icon, SkillIcons.Get(f.displayName, col), ScaleMode.ScaleToFit, true);
                // The key label is slot + 1, so slot 0 shows "1".
                Gui.KeyCap(new Rect(icon.xMax - 12f, icon.yMax - 14f, 16f, 16f), (e.slot + 1).ToString());
                // With x = 24 and w = 300 the icon ends at 70, so tx = 80 and tw = 324 - 80 - 10 =
                // 234; the name gets tw - 40 so it does not run into the right-aligned level.
                float tx = icon.xMax + 10f, tw = row.xMax - tx - 10f;
                Gui.TextFit(new Rect(tx, row.y + 5f, tw - 40f, 18f), f.displayName, 13, Color.Lerp(col, Color.white, 0.4f), TextAnchor.UpperLeft, 1);
                Gui.Text(new Rect(tx, row.y + 5f, tw, 18f), "Nv " + f.level.ToString(), 11, new Color(1f, 1f, 1f, 0.6f), TextAnchor.UpperRight, 1);
                Rect bar = new Rect(tx, row.y + 26f, tw, 12f);
                Gui.RoundRect(bar, new Color(0.08f, 0.04f, 0.06f, 0.75f), 3f);
                // Below 30% health the bar colour swings between two reds on a sine at 6 rad/s, a
                // cycle of about 1.05 s; otherwise it is a purple blended 35% toward the summon
                // colour.
                float frac = f.HpFrac;
                // vida baixa: pulsa em vermelho
                Color bc = frac < 0.3f
                    ? Color.Lerp(new Color(0.85f, 0.15f, 0.18f), new Color(1f, 0.45f, 0.4f), 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f))
                    : Color.Lerp(new Color(0.45f, 0.25f, 0.75f), col, 0.35f);
                // The fill is at least as wide as the bar is tall, so a nearly dead summon still
                // shows a 12 px nub: at frac 0.02 the raw width 234 * 0.02 = 4.68 becomes 12.
                Gui.RoundRect(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * frac), bar.height), bc, 3f);
                // The highlight strip is inset 2 px on each side; Max(0) keeps its width from
                // going negative when the fill is under 4 px.
                Gui.RoundRect(new Rect(bar.x + 2f, bar.y + 1f, Mathf.Max(0f, bar.width * frac - 4f), 3f), new Color(1f, 1f, 1f, 0.3f), 2f);
                // Rounding up means 0.2 hp reads as 1 rather than 0.
                Gui.Text(bar, Mathf.CeilToInt(f.hp).ToString() + " / " + Mathf.CeilToInt(f.maxHp).ToString(), 10, Color.white, TextAnchor.MiddleCenter, 1);
                // Each card is 48 px tall plus a 6 px gap.
                y += 54f;
            }
        }

        // ---------- Suprema no alcance do teclado + ativação ----------
        private void DrawSupremeSlot()
        {
            int w;
            // The slot is drawn only when the Supreme can be used right now; w is the Ascension
            // weapon id.
            if (!SupremeAvailable(out w)) return;
            // SupremeWeapon also sets player.supremeProxy and may build a proxy, so drawing the
            // slot already prepares the weapon that activation will use.
            Weapon sw = SupremeWeapon(w);
            if (sw == null) return;
            float S = 56f;
            // The slot sits S + 16 px left of CoreLeftX, on the core skill row.
            Rect r = new Rect(CoreLeftX - S - 16f, CoreRowY - 2f, S, S);
            float now = Time.unscaledTime;
            // Remaining cooldown comes from the shared timer in game time; the slot is ready only
            // when that reaches 0 and no Supreme is running.
            float cd = Mathf.Max(0f, supremeReadyAll - Time.time);
            bool act = sw.SupremeActive;
            bool ready = cd <= 0f && !act;
            Color ac = AscGold;
            if (ready || act)
            {
                // The glow alpha oscillates between 0.10 and 0.34.
                Gui.RoundRect(new Rect(r.x - 6f, r.y - 6f, r.width + 12f, r.height + 12f), new Color(ac.r, ac.g, ac.b, 0.22f + 0.12f * Mathf.Sin(now * 3f)), 18f);
                // Four sparks sit 90° apart on a circle of radius 0.64 × slot width and orbit at
                // 1.6 rad/s.
                for (int k = 0; k < 4; k++) { float a = now * 1.6f + k * Mathf.PI * 0.5f; Vector2 p = r.center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (r.width * 0.64f); Gui.Rect(new Rect(p.x - 2.5f, p.y - 2.5f, 5f, 5f), new Color(1f, 0.95f, 0.7f, 0.9f)); }
            }
            HudGlass.Slot(r, ready || act, act ? new Color(1f, 0.5f, 0.2f) : ac, 14f);
            Color sk = act ? new Color(1f, 0.55f, 0.2f) : ac;
            // GUI.color is saved and restored after the icon, so the grey tint used while cooling
            // down does not leak into later GUI calls.
            Color oldc = GUI.color; GUI.color = (ready || act) ? Color.white : new Color(0.5f, 0.5f, 0.55f, 0.85f);
            GUI.DrawTexture(new Rect(r.x + 7f, r.y + 7f, r.width - 14f, r.height - 14f), SkillIcons.Get(sw.SupremeName, sk), ScaleMode.ScaleToFit, true);
            GUI.color = oldc;
            Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(ac.r, ac.g, ac.b, 0.95f), 2.2f, 16f);
            // While active, a bottom bar shows SupremeLeft / SupremeDuration (3 of 12 s gives a
            // quarter-width bar) with the divisor floored at 0.1, and the rounded-up seconds in
            // the middle. During cooldown the else branch darkens the lower fraction cd / total of
            // the slot, using supremeCdTotal when positive or SupremeCdMax, with the divisor at
            // least 1.
            if (act) { float fr = Mathf.Clamp01(sw.SupremeLeft / Mathf.Max(0.1f, sw.SupremeDuration)); Gui.RoundRect(new Rect(r.x + 3f, r.yMax - 8f, (r.width - 6f) * fr, 5f), new Color(1f, 0.55f, 0.2f), 2.5f); Gui.Text(r, Mathf.CeilToInt(sw.SupremeLeft).ToString(), 18, new Color(1f, 0.85f, 0.5f), TextAnchor.MiddleCenter, 2); }
            else if (!ready) { float fr = Mathf.Clamp01(cd / Mathf.Max(1f, sw.supremeCdTotal > 0f ? sw.supremeCdTotal : sw.SupremeCdMax)); Gui.RoundRect(new Rect(r.x, r.y + r.height * (1f - fr), r.width, r.height * fr), new Color(0f, 0f, 0f, 0.5f), 12f); Gui.Text(r, Gui.CdText(cd), 17, Color.white, TextAnchor.MiddleCenter, 2); }
            Gui.KeyCap(new Rect(r.x - 6f, r.y - 8f, 20f, 20f), "X");
            // Event.current supplies GUI-space mouse coordinates, so this hover test works only
            // when called during OnGUI; the tooltip opens 104 px above the slot.
            if (r.Contains(Event.current.mousePosition))
            {
                Rect tt = new Rect(r.x - 10f, r.y - 104f, 430f, 96f);
                Gui.RoundRect(tt, new Color(0.05f, 0.04f, 0.02f, 0.95f), 10f); Gui.RoundFrame(tt, ac, 1.5f, 10f);
                Gui.Text(new Rect(tt.x + 12f, tt.y + 6f, tt.width - 24f, 24f), "✦ " + sw.SupremeName + "  (" + AscensionTree.AscClassName(w) + ")", 16, ac, TextAnchor.UpperLeft, 1);
                Gui.ParaFit(new Rect(tt.x + 12f, tt.y + 32f, tt.width - 24f, tt.height - 36f), sw.SupremeDesc, 13, new Color(1f, 1f, 1f, 0.82f), TextAnchor.UpperLeft);
            }
        }

        // ---------- Suprema (gatilho real) ----------
        // Invocar a Suprema EXIGE uma Ascensão ativa com o ramo da Suprema aprendido E a arma dela equipada.
        private bool SupremeAvailable(out int w)
        {
            // Migrate runs before the active Ascension is read. w is assigned even when the result
            // is false, and the check fails in JobMode, without a player or weapon, without the
            // Supreme branch learned, or when that weapon is not equipped.
            AscensionTree.Migrate(Save);
            w = AscensionTree.Active(Save);
            return w >= 0 && !JobMode && player != null && player.weapon != null
                   && AscensionTree.SupremeLearned(Save, w)        // só a que aprendeu o ramo de Suprema
                   && Save.IsWeaponEquipped(w);                   // e ela está equipada
        }

        // Se a arma da Ascensão sair das armas equipadas, desativa a Ascensão.
        // Se a Suprema estiver ativa, deixa o canal terminar e desativa assim que ela acabar.
        private void CheckAscEquipped()
        {
            // A negative ascActive means no Ascension is active, so there is nothing to check.
            if (Save == null || Save.ascActive < 0) return;
            // Deactivation is postponed rather than dropped; since this runs every frame, it
            // happens on the first frame after the Supreme ends.
            if (AnySupremeActive || JobMode) return;                  // espera a Suprema acabar
            if (Save.IsWeaponEquipped(Save.ascActive)) return;
            // All three proxy references are cleared together, so SupremeWeapon rebuilds from
            // scratch; stats are then recomputed and the save written before the toast.
            Save.ascActive = -1;
            if (player != null) player.supremeProxy = null;
            supremeProxyW = null; supremeProxyId = -1;
            ApplyStats(false);
            WorldSave.Save();
            Toast("Ascensão desativada", "a arma da Ascensão saiu das armas equipadas: equipe e ative de novo na aba ASCENSÃO (K)", AscGold);
        }

        // A arma que carrega a Suprema AGORA (da ARMA escolhida): o próprio personagem se for essa ARMA, ou um
        // agente do não-primário aguardando seu turno de protagonista. Reconstrói proxy sumido; limpa proxy
        // órfão quando a arma atual voltou a ser a suprema.
        private Weapon SupremeWeapon(int w)
        {
            if (player == null) return null;
            // A channeling proxy takes precedence even when the held weapon now matches, so
            // switching weapons mid-Supreme does not cut it off.
            if (supremeProxyW != null && supremeProxyW.owner == player && supremeProxyW.SupremeActive)
            { player.supremeProxy = supremeProxyW; return supremeProxyW; }
            // When the held weapon is the Ascension weapon, the proxy link on the player is
            // cleared and the held weapon is used.
            if (player.weapon != null && player.weapon.id == w)
            { player.supremeProxy = null; return player.weapon; }
            // A new instance from WeaponRegistry.Create replaces the proxy when it is missing,
            // built for another weapon id, or owned by another fighter; otherwise the cached one
            // is reused.
            if (supremeProxyW == null || supremeProxyId != w || supremeProxyW.owner != player)
            { supremeProxyW = WeaponRegistry.Create(w); supremeProxyW.owner = player; supremeProxyId = w; }
            player.supremeProxy = supremeProxyW;
            return supremeProxyW;
        }

        // Aplica a tri-perk (carga/duração/dano) na arma Suprema disponível.
        private void ApplySupreme()
        {
            // recálculo de stats é global dos agentes (qualquer arma pode virar a Suprema)
            Weapon.RecalcStats = (f) => { if (f != null && f == player) ApplyStats(false); };
            if (player == null || player.weapon == null) return;
            int w;
            // When unavailable, the player's proxy link is cleared unless the proxy is still
            // channeling, so an ongoing Supreme keeps its carrier.
            if (!SupremeAvailable(out w)) { if (supremeProxyW == null || !supremeProxyW.SupremeActive) player.supremeProxy = null; return; }
            Weapon sw = SupremeWeapon(w);
            if (sw == null) return;
            sw.supremeCdr = AscensionTree.DominioCdr(Save, w);
            sw.supremeDmg = AscensionTree.DominioDmg(Save, w);
            // Seeding from the shared timer makes any weapon carrying the Supreme show the same
            // remaining time: with supremeReadyAll = 100 and Time.time = 90 it gets 10.
            sw.supremeCd = Mathf.Max(0f, supremeReadyAll - Time.time);  // cooldown COMPARTILHADO
            sw.ApplySupremeStats(player);
        }

        // Qualquer Suprema ativa no personagem: a da própria arma OU o proxy não-primário do nativo.
        private bool AnySupremeActive
        {
            get
            {
                // Both carriers are checked, so a Supreme channeled by the proxy counts even while
                // a different weapon is held.
                return player != null && (
                    (player.weapon != null && player.weapon.SupremeActive) ||
                    (supremeProxyW != null && supremeProxyW.owner == player && supremeProxyW.SupremeActive));
            }
        }

        // Visual da Suprema no SEU avatar: o cromo (k/p) da arma ativa, que pode ser a própria ou o proxy do nativo.
        private void UpdateSupremeLook()
        {
            if (player == null) return;
            Weapon sw = null;
            // The proxy is checked before the held weapon, the same precedence SupremeWeapon uses.
            if (supremeProxyW != null && supremeProxyW.owner == player && supremeProxyW.SupremeActive) sw = supremeProxyW;
            else if (player.weapon != null && player.weapon.SupremeActive) sw = player.weapon;
            // With no active Supreme both bytes become 0, which is the off state sent to the
            // avatar.
            supVisK = sw != null ? sw.SupremeVis : (byte)0;
            supVisP = sw != null ? sw.SupremeVisParam : (byte)0;
            SupremeLook sl = SupremeLook.For(player);
            if (sl != null) sl.Set(supVisK, supVisP);               // o mesh SEMPRE declara o cromo (off => 0/0)
            // Only visual kind 1 widens the camera, by 2.4×; every other value resets it to 1.
            CameraRig.ExtraScale = supVisK == 1 ? 2.4f : 1f;     // zoom-out no local
            bool now = sw != null;
            // supWasActive holds the previous frame's state, so End fires once on the
            // active-to-inactive edge, whatever ended the Supreme.
            if (supWasActive && !now) SupremeScreen.End();       // a Suprema terminou (todo caminho de término)
            supWasActive = now;
        }

        private void UpdateSupreme()
        {
            // These two run before the input gates, so the look and the Ascension drop stay
            // current even while input is locked or the player is riding or swimming.
            UpdateSupremeLook();
            CheckAscEquipped();
            if (player == null || InputLocked || chatOpen || dead || onBoat || Riding || inSurvival
                || player.swimming) return;
            // Everything below runs only on the frame X is pressed.
            if (!InputUtil.KeyDown(AVKey.X)) return;
            int w; Weapon sw;
            if (!SupremeAvailable(out w))
            {
                // The hints cover two cases: no active Ascension while some weapon is ascended,
                // and an active Ascension that has a Supreme not yet learned; other failures
                // return silently.
                int act = AscensionTree.Active(Save);
                if (act < 0 && AnyAscended()) Fx.Text("Ative uma Ascensão (K > ASCENSÃO) para usar a Suprema", player.transform.position + Vector3.up * 2.4f, AscGold, 0.8f, 1.6f);
                else if (act >= 0 && AscensionTree.HasSupreme(act)) Fx.Text("Suprema Ascendida: aprenda no centro da Ascensão (K)", player.transform.position + Vector3.up * 2.4f, AscGold, 0.8f, 1.4f);
                return;
            }
            // UMA Suprema por vez. Se outra está ativa, bloqueia.
            if (AnySupremeActive) { Fx.Text("A Suprema já está ativa", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.6f), 0.7f, 1f); return; }
            // The shared timer blocks every weapon's Supreme, not just the one that was last used.
            if (supremeReadyAll > Time.time) { Fx.Text("Suprema em recarga", player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.6f), 0.7f, 1f); return; }
            // garante a ARMA da Suprema na mão (pode ser a da Classe Nativa aguardando o turno de protagonista)
            if (player.weapon == null || player.weapon.id != w)
            {
                // A weapon switch is refused while the player is Busy, so the key must be pressed
                // again afterwards.
                if (player.Busy) return;                    // não troca o primário por cima do combo/tiro
                SwitchToWeapon(w);
                // SwitchToWeapon may not land on w, so the held weapon is checked again before
                // continuing.
                if (player.weapon == null || player.weapon.id != w) return;
            }
            sw = SupremeWeapon(w);
            if (sw == null) return;
            sw.supremeCdr = AscensionTree.DominioCdr(Save, w);
            sw.supremeDmg = AscensionTree.DominioDmg(Save, w);
            // The per-weapon cooldown is cleared because the shared timer was just checked to be
            // expired.
            sw.supremeCd = 0f;
            if (!sw.TrySupreme()) return;
            // The shared timer is set only when TrySupreme succeeds: at Time.time = 50 with a
            // total of 90 it becomes ready at 140.
            supremeReadyAll = Time.time + sw.supremeCdTotal;       // recarga compartilhada
            // The screen effect started here is closed by UpdateSupremeLook when the Supreme
            // stops.
            SupremeScreen.Begin(w, sw.SupremeName, AscensionTree.AscClassName(w), sw.SupremeDuration);
        }

        // ---------- DEBUG: zera TODAS as recargas (slots, Suprema, ult 100%) ----------
        private void DebugResetCooldowns()
        {
            if (player == null) return;
            player.ResetSkillCooldowns(); ResetKeyCooldowns(); player.ult = 100f;
            // The shared timer and both per-weapon copies are zeroed, so the slot display and
            // TrySupreme both see the Supreme as ready.
            supremeReadyAll = 0f;
            if (player.weapon != null) player.weapon.supremeCd = 0f;
            if (supremeProxyW != null) supremeProxyW.supremeCd = 0f;
            // The ring and text are emitted inside the scope returned by NetSync.Local(), which is
            // disposed at the end of the block; the sound plays after it closes.
            using (NetSync.Scope loc = NetSync.Local())
            {
                Fx.Ring(player.transform.position, 0.3f, AscGold, 36, 9f, 0.2f, 0.2f, 0.45f);
                Fx.Text("Recargas zeradas!", player.transform.position + Vector3.up * 2.6f, AscGold, 0.9f, 1.2f);
            }
            Sfx.Play(Snd.Rune, 0.7f, 1.3f, 0f);
        }

        private bool AnyAscended()
        {
            // Returns on the first ascended classic weapon; an empty list yields false.
            foreach (int c in WeaponRegistry.ClassicAll) if (AscensionTree.Ascended(Save, c)) return true;
            return false;
        }

        /// <summary>
        /// Deterministic hash of (i, s): multiply-add, xor-shift, multiply, fold, keep the low 16
        /// bits and divide by 65535, so results lie in [0, 1] and the same pair always gives the
        /// same value.
        /// </summary>
        private static float H01(int i, int s) { int h = i * 374761393 + s * 668265263; h = (h ^ (int)((uint)h >> 13)) * 1274126177; return (uint)((h ^ (h >> 16)) & 0xFFFF) / 65535f; }
        private static Color SA(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
        // pulso "lub-dub" para o coração avatar (t em segundos)
        private static float SupHeart(float t)
        {
            // The pulse repeats every 0.8 s with two Gaussian bumps of width 0.07 centred at 0.04
            // s and 0.26 s. At t = 0.04 the first is 1 and the second is about e^-9.9, so the
            // output is 1; at t = 0.26 it is about 0.65.
            float c = Mathf.Repeat(t, 0.8f), a = (c - 0.04f) / 0.07f, b = (c - 0.26f) / 0.07f;
            return Mathf.Clamp01(Mathf.Exp(-a * a) + 0.65f * Mathf.Exp(-b * b));
        }
        private static void GLTri(Vector2 a, Vector2 b, Vector2 c, Color ca, Color cb, Color cc)
        {
            // Each vertex gets its own colour, which the GPU interpolates across the triangle; z
            // is 0, so the points are screen-plane 2D.
            GL.Color(ca); GL.Vertex3(a.x, a.y, 0f); GL.Color(cb); GL.Vertex3(b.x, b.y, 0f); GL.Color(cc); GL.Vertex3(c.x, c.y, 0f);
        }
        private static void GLLine(Vector2 a, Vector2 b, float w, Color c0, Color c1)
        {
            // Segments shorter than 0.1 px are skipped so a zero direction is never normalized.
            Vector2 d = b - a; if (d.sqrMagnitude < 0.01f) return;
            // n is the half-width normal; two triangles form the quad, coloured c0 at a and c1 at
            // b for a gradient along the line.
            Vector2 n = new Vector2(-d.y, d.x).normalized * (w * 0.5f);
            GLTri(a - n, a + n, b + n, c0, c0, c1); GLTri(a - n, b + n, b - n, c0, c1, c1);
        }
        // brilho: halo largo atrás + núcleo da cor viva + fio branco fino no meio
        private static void GLGlowLine(Vector2 a, Vector2 b, float w, Color c)
        {
            // The passes are drawn back to front: a 3.2× wide halo at 22% alpha, the core, then a
            // white thread 0.35× wide.
            GLLine(a, b, w * 3.2f, SA(c, c.a * 0.22f), SA(c, c.a * 0.22f));
            GLLine(a, b, w, c, c);
            GLLine(a, b, w * 0.35f, SA(Color.white, c.a), SA(Color.white, c.a));
        }
        private static void GLGlow(Vector2 c, float r, Color inner)
        {
            Color clear = new Color(inner.r, inner.g, inner.b, 0f);
            // A 24-triangle fan runs from the opaque centre colour out to a fully transparent rim.
            for (int k = 0; k < 24; k++)
            {
                float a0 = k / 24f * Mathf.PI * 2f, a1 = (k + 1) / 24f * Mathf.PI * 2f;
                Vector2 p0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * r, p1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * r;
                GLTri(c, c + p0, c + p1, inner, clear, clear);
            }
        }
        private static void GLRing(Vector2 c, float r, float w, Color col, float sy = 1f, int seg = 48)
        {
            Color clear = SA(col, 0f);
            // sy squashes the circle vertically into an ellipse. Each segment has an inner band
            // fading in from r - w to r and an outer halo fading out from r to r + w, so
            // brightness peaks at radius r over a total width of 2w.
            for (int k = 0; k < seg; k++)
            {
                float a0 = k / (float)seg * Mathf.PI * 2f, a1 = (k + 1) / (float)seg * Mathf.PI * 2f;
                Vector2 d0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0) * sy), d1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1) * sy);
                Vector2 oa = c + d0 * r, ob = c + d1 * r, ia = c + d0 * (r - w), ib = c + d1 * (r - w);
                Vector2 ea = c + d0 * (r + w), eb = c + d1 * (r + w);
                GLTri(ia, oa, ob, clear, col, col); GLTri(ia, ob, ib, clear, col, clear);       // faixa clara
                GLTri(oa, ea, eb, col, clear, clear); GLTri(oa, eb, ob, col, clear, col);         // halo difuso
            }
        }
        private static void GLStar(Vector2 p, float s, Color col) // 4 pontas finas, ponta clara
        {
            Color clear = SA(col, 0f);
            // Each spike runs from a transparent tip at distance s to a base 0.36 s wide at the
            // centre, where the colour is full.
            GLTri(p + new Vector2(0, s), p + new Vector2(s * 0.18f, 0), p + new Vector2(-s * 0.18f, 0), clear, col, col);
            GLTri(p - new Vector2(0, s), p + new Vector2(s * 0.18f, 0), p + new Vector2(-s * 0.18f, 0), clear, col, col);
            GLTri(p + new Vector2(s, 0), p + new Vector2(0, s * 0.18f), p + new Vector2(0, -s * 0.18f), clear, col, col);
            GLTri(p - new Vector2(s, 0), p + new Vector2(0, s * 0.18f), p + new Vector2(0, -s * 0.18f), clear, col, col);
        }
        // raio zigue-zague com halo (brilho); `seed` fixo = mesmo traço a cada chamada
        private static void GLBolt(Vector2 a, Vector2 b, int seg, float jit, float w, Color col, int seed)
        {
            // perp is the unit normal of a→b. Only interior points are offset, so the bolt starts
            // exactly at a and ends exactly at b; seg 0 draws nothing.
            Vector2 prev = a, perp = new Vector2(-(b - a).y, (b - a).x).normalized;
            for (int k = 1; k <= seg; k++)
            {
                float t = k / (float)seg;
                // The offset (H01 - 0.5) * 2 * jit lies in [-jit, jit]; because the hash depends
                // only on k and seed, the same seed redraws the same zigzag.
                Vector2 cur = Vector2.Lerp(a, b, t) + (k < seg ? perp * ((H01(k, seed) - 0.5f) * 2f * jit) : Vector2.zero);
                GLGlowLine(prev, cur, w, col);
                prev = cur;
            }
        }
        // linhas de velocidade radiais a partir do centro
        private static void GLSpeedLines(Vector2 ctr, float W, float H, float inner, Color col, int count)
        {
            // Outer ends sit 0.95 × the larger screen dimension from the centre, which puts them
            // beyond the edges.
            float L = Mathf.Max(W, H) * 0.95f;
            // The seed changes 20 times per second, so the lines re-scatter at that rate and stay
            // still between ticks.
            int seed = Mathf.FloorToInt(Time.unscaledTime * 20f);
            for (int k = 0; k < count; k++)
            {
                // Line k stays inside its own 1/count angular sector, jittered within it. The
                // wedge half-angle is 0.004 to 0.016 rad, and the transparent tip stops between
                // inner and 1.35 × inner from the centre.
                float base0 = (k + H01(k, seed)) / count * Mathf.PI * 2f;
                float wid = 0.004f + 0.012f * H01(k, seed + 7), len = inner * (1f + 0.35f * H01(k, seed + 13));
                Vector2 a = new Vector2(Mathf.Cos(base0 - wid), Mathf.Sin(base0 - wid)), b = new Vector2(Mathf.Cos(base0 + wid), Mathf.Sin(base0 + wid));
                Vector2 d = new Vector2(Mathf.Cos(base0), Mathf.Sin(base0));
                GLTri(ctr + a * L, ctr + b * L, ctr + d * len, col, col, SA(col, 0f));
            }
        }
        // círculo de runas — anéis duplos, pontos, traços radiais e um arco rotativo
        private static void GLRuneCircle(Vector2 c, float r, float rot, Color col, float sy = 0.45f)
        {
            // Two elliptical rings are drawn at r and 0.8 r; the 24 ticks between 0.82 r and 0.98
            // r turn with rot, and every third tick is thicker and carries a T mark.
            GLRing(c, r, 3f, col, sy, 64);
            GLRing(c, r * 0.8f, 2f, SA(col, col.a * 0.8f), sy, 64);
            for (int k = 0; k < 24; k++)
            {
                float a = k / 24f * Mathf.PI * 2f + rot;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a) * sy);
                Vector2 p0 = c + d * (r * 0.82f), p1 = c + d * (r * 0.98f);
                GLLine(p0, p1, k % 3 == 0 ? 4f : 2f, col, col);
                if (k % 3 == 0) { Vector2 p = c + d * (r * 0.9f); GLLine(p + new Vector2(-5, 4), p + new Vector2(5, 4), 2f, col, col); } // marca em T
            }
            for (int k = 0; k < 6; k++) // arco giratório dentro do anel (gira contra)
            {
                // Each of the six strokes is a straight chord joining points 120° apart, so
                // together they form two overlapping triangles that turn at 0.7 × rot in the
                // opposite direction.
                float a0 = k / 6f * Mathf.PI * 2f - rot * 0.7f, a1 = (k + 2) / 6f * Mathf.PI * 2f - rot * 0.7f;
                GLLine(c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0) * sy) * (r * 0.78f),
                       c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1) * sy) * (r * 0.78f), 2f, SA(col, col.a * 0.7f), SA(col, col.a * 0.7f));
            }
        }
        // vinheta: bordas escurecidas com a cor dada
        private static void GLVignette(float W, float H, Color c, float k)
        {
            // k scales the strength: at k = 0 the dark edge is fully transparent and at k = 1 its
            // alpha is 0.85.
            Color clear = new Color(c.r, c.g, c.b, 0f), dark = new Color(c.r * 0.35f, c.g * 0.3f, c.b * 0.35f, 0.85f * k);
            // Side bands cover 28% of the width and the top and bottom bands 30% of the height
            // (537.6 and 324 px on 1920×1080). Where bands overlap at the corners, the edges
            // darken more.
            float bx = W * 0.28f, by = H * 0.3f;
            // 4 faixas (laterais + topo + base), cada uma com gradiente dark->clear
            GLTri(new Vector2(0, 0), new Vector2(bx, 0), new Vector2(bx, H), dark, clear, clear);
            GLTri(new Vector2(0, 0), new Vector2(bx, H), new Vector2(0, H), dark, clear, dark);
            GLTri(new Vector2(W, 0), new Vector2(W - bx, 0), new Vector2(W - bx, H), dark, clear, clear);
            GLTri(new Vector2(W, 0), new Vector2(W - bx, H), new Vector2(W, H), dark, clear, dark);
            GLTri(new Vector2(0, 0), new Vector2(W, 0), new Vector2(W, by), dark, dark, clear);
            GLTri(new Vector2(0, 0), new Vector2(W, by), new Vector2(0, by), dark, clear, clear);
            // The bottom band mirrors the top one, dark along y = H and fading upward to H - by.
            GLTri(new Vector2(0, H), new Vector2(W, H), new Vector2(W, H - by), dark, dark, clear);
            GLTri(new Vector2(0, H), new Vector2(W, H - by), new Vector2(0, H - by), dark, clear, clear);
        }
    }
}
