/*
 * Draws the rupture-tier card with IMGUI: the animated rune emblem, tier stats, danger pips, a
 * tooltip beside a map node, the entry buttons and the shard-cost row. Display strings are built
 * lazily and cached, either per tier in static arrays or under an integer key held in instance
 * fields, so repeated repaints reuse the same strings until their inputs change. Pure painting
 * runs only on Repaint events. RnButton also reads MouseDown and reports a click, which RnDrawCard
 * passes to RnBeginEnter with the same button id. The small static helpers draw rotated shapes by
 * composing a rotation into GUI.matrix and restoring the saved matrix afterwards.
 */
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ==================== Runas ====================
        void RnArt(Vector2 p, float R, int kind, float A, float lit, bool locked, int seed,
                   float now, bool big, float xg)
        {
            // Only the Repaint pass paints; layout and input passes do no work here, and a nearly
            // invisible rune (A at or below 0.01) returns at once.
            if (Event.current.type != UnityEngine.EventType.Repaint || A <= 0.01f) return;
            // kind indexes every per-kind colour table and texture slot 8+kind, so callers must
            // keep it inside those tables.
            Color node = RnNode[kind], deep = RnDeep[kind], crack = RnCrack[kind];
            // d turns kind into an intensity that scales halo size, thorn length and spin speed;
            // kind 3 gives 0.5 and kind 6 gives 1.
            float d = kind / 6f;

            // halos soft-light — mais potentes em placas focadas
            if (!locked) RnGlow(p, R * (RuneTrigger + 0.5f * d + 0.4f * xg), node, Mathf.Clamp01((0.2f + 0.2f * d) * lit + AltarStepRise * xg) * A);
            else RnGlow(p, R * 1.6f, new Color(NarrOut, 0.18f, 0.4f), NarrOut * A);

            // ---- espinhos nos vértices ----
            int nSp = RnThornN[kind];
            // The performance tier thins the thorns. At level 2 or above they are halved, rounding
            // up (7 becomes 4). At level 1 only non-big runes get three quarters, rounding up
            // ((7*3+3)/4 = 6).
            if (PerfTier.Level >= 2) nSp = (nSp + 1) / 2;                  // batalha: metade dos espinhos
            else if (PerfTier.Level == 1 && !big) nSp = (nSp * 3 + 3) / 4; // 3/4 nas de fundo
            // The thorns need the spike texture in slot 7, and RnSpike also returns when it is
            // missing.
            if (nSp > 0 && rnTex[7] != null)
            {
                // ra is the base angle in degrees. Speed grows with d, seed parity picks the spin
                // direction, and seed*23 offsets the start so runes with different seeds begin at
                // different angles.
                float ra = now * (5f + 9f * d) * ((seed & 1) == 0 ? 1f : -1f) + seed * 23f;
                var col = locked ? new Color(0.28f, AltarStepRise, HouseFloorY, 0.55f * A)
                                 : Color.Lerp(deep, node, NarrIn + 0.35f * lit);
                // An unlocked thorn replaces the lerped alpha with 0.92*A, while a locked thorn
                // keeps 0.55*A from its constructor.
                if (!locked) col.a = 0.92f * A;
                for (int k = 0; k < nSp; k++)
                {
                    // Even thorns use the full length and odd ones are scaled by RollTime. Each
                    // length breathes by up to 10% through a sine phased by thorn index and seed.
                    float len = R * (GlBallR + HouseFloorY * d) * (k % 2 == 0 ? 1f : RollTime)
                                * (0.9f + 0.1f * Mathf.Sin(now * RuneTrigger + k * 1.3f + seed));
                    // Thorns are spaced evenly around the rune, so with nSp = 4 they sit at ra,
                    // ra+90, ra+180 and ra+270, with their bases 0.78R from the centre.
                    RnSpike(p, ra + k * 360f / nSp, R * 0.78f, len, R * 0.26f, col);
                }
            }

            // corpo: miolo claro, borda cintilante, crackle no centro
            float half = R * 0.9f;
            // The body is a square of side 1.8R centred on p, and it is drawn with a corner radius
            // equal to half its side.
            var fr = new Rect(p.x - half, p.y - half, half * 2f, half * 2f);
            var bc = RnBase[kind];
            // An unlocked body brightens the kind's base colour by 1.6 with small offsets, and a
            // locked body is near-black.
            Gui.RoundRect(fr, locked ? new Color(0.06f, 0.05f, 0.08f, 0.94f * A)
                                     : new Color(bc.r * 1.6f + 0.02f, bc.g * 1.6f + 0.01f, bc.b * 1.6f + 0.03f, 0.94f * A), half);
            // The centre crackle appears only when unlocked and grows with focus (xg) and with
            // lit.
            if (!locked) RnGlow(p, half * 1.05f, crack, (0.22f + 0.2f * xg) * lit * A);
            // The rim is thicker (RuneTrigger) for the big emblem or when xg exceeds 0.4, and 1.5
            // otherwise.
            Gui.RoundFrame(fr, locked ? new Color(0.42f, GlBallR, 0.52f, 0.35f * A)
                                      : new Color(node.r, node.g, node.b, (NarrIn + NarrIn * lit) * A),
                           big || xg > 0.4f ? RuneTrigger : 1.5f, half);

            // glifo pré-renderizado
            var gtex = rnTex[8 + kind];
            float gsz = R * RuneTrigger;
            // lit blends the glyph from grey-violet at 0 to white at 1. Locked runes use a fixed
            // dim tint.
            var gcol = locked ? new Color(HouseFloorY, NarrOut, 0.4f, 0.82f * A) : Color.Lerp(new Color(0.42f, GlBallR, 0.52f, A), new Color(1f, 1f, 1f, A), lit);
            // If the glyph texture is missing, a diamond is drawn in its place.
            if (gtex != null) GUI.DrawTexture(new Rect(p.x - gsz / 2f, p.y - gsz / 2f, gsz, gsz), gtex, ScaleMode.StretchToFill, true, 0f, gcol, 0f, 0f);
            else RnDiamond(p, R * 0.75f, locked ? gcol : new Color(node.r, node.g, node.b, A));

            // faíscas pulsando ao redor da runa
            if (!locked && d > NarrOut && PerfTier.Level < 2)
                for (int k = 0; k < 2; k++)
                {
                    // ph is a half sine over a 2-second cycle (now*0.5 wrapped into 0..1), so each
                    // spark fades in and out. The second spark is offset by half a cycle.
                    float ph = Mathf.Sin(Mathf.Repeat(now * 0.5f + seed * 0.37f + k * 0.5f, 1f) * Mathf.PI);
                    // Each spark's position depends only on seed and k, so it stays put while it
                    // pulses. The +1 keeps the radius above RnGlow's 0.5 cutoff when ph reaches 0.
                    RnGlow(p + new Vector2(Mathf.Cos(seed + k * 2.4f) * R * NarrIn, Mathf.Sin(seed * KPersp + k * 1.9f) * R * 0.55f), R * NarrOut * ph + 1f,
                           Color.white, 0.8f * ph * A * lit);
                }
        }
        /// <summary>
        /// Draws a faint circle of radius rr and n diamonds spaced evenly on it, starting at
        /// rotDeg; every third diamond is larger (4.5 against 3).
        /// </summary>
        void RnRuneRing(Vector2 p, float rr, int n, Color c, float a, float rotDeg)
        {
            if (a <= 0.01f) return;
            Gui.RoundFrame(new Rect(p.x - rr, p.y - rr, rr * 2f, rr * 2f), new Color(c.r, c.g, c.b, a * 0.35f), 1f, rr);
            for (int k = 0; k < n; k++)
            {
                // With n = 0 the loop never runs, so only the circle is drawn and nothing is
                // divided by n.
                float an = (rotDeg + k * 360f / n) * Mathf.Deg2Rad;
                RnDiamond(p + new Vector2(Mathf.Cos(an), Mathf.Sin(an)) * rr, k % 3 == 0 ? 4.5f : 3f, new Color(c.r, c.g, c.b, a));
            }
        }
        /// <summary>
        /// Each static cache builds its string for a tier once and keeps it for the process
        /// lifetime. Its array must cover every index passed, and the values it shows must not
        /// change for a given tier.
        /// </summary>
        static string RnNumStr(int i) => rnSNum[i] ?? (rnSNum[i] = i.ToString());
        static string RnTitleStr(int i) => rnSTitle[i] ?? (rnSTitle[i] = "RUPTURA " + i);
        static string RnMonStr(int i) => rnSMon[i] ?? (rnSMon[i] = "Monstros nível " + CorruptionMonsterLevel(i));
        static string RnMulStr(int i) => rnSMul[i] ?? (rnSMul[i] = "Vida dos monstros x" + CorruptionHpMul(i).ToString("0.0") + "  •  Dano x" + CorruptionDmgMul(i).ToString("0.0"));
        /// <summary>
        /// The chance is shown as a percentage with at most one decimal, so 0.125 becomes "12.5%".
        /// </summary>
        static string RnMythStr(int i) => rnSMyth[i] ?? (rnSMyth[i] = "Chance de mítico: " + (CorruptionMythicChance(i) * 100f).ToString("0.#") + "%");
        /// <summary>
        /// The chest holds 3 + i/10 items, capped at 8. Tier 27 gives 5 and tier 50 gives 8.
        /// </summary>
        static string RnChestStr(int i) => rnSChest[i] ?? (rnSChest[i] = "Baú do chefe: " + Mathf.Min(8, 3 + i / 10) + " itens");
        /// <summary>
        /// Orbs are 2 + i/6, so tier 13 gives 4. Shards start at 1, gain 1 from tier 10 and 1 more
        /// per 25 tiers, so tier 50 gives 4.
        /// </summary>
        static string RnLootStr(int i) => rnSLoot[i] ?? (rnSLoot[i] = "Orbes Dimensionais: " + (2 + i / 6) + "  •  Fragmentos Corruptos: " + (1 + (i >= 10 ? 1 : 0) + i / 25));
        /// <summary>
        /// The required tier is the one before i, but never below 1; tier 7 asks for Ruptura 6.
        /// </summary>
        static string RnDenyStr(int i) => rnSDeny[i] ?? (rnSDeny[i] = "Bloqueada  •  Vença a Ruptura " + Mathf.Max(1, i - 1) + " para liberar");
        string RnUnlockedStr(int maxT)
        {
            // This cache is keyed on maxT and rebuilt only when maxT changes or no string exists
            // yet.
            if (rnUnlKey != maxT || rnUnlStr == null) { rnUnlKey = maxT; rnUnlStr = "Liberados: 1–" + maxT + "  •  máximo " + 50; }
            return rnUnlStr;
        }
        string RnRecordStr()
        {
            // The key packs the best tier and the rounded best time as tier*100000 + seconds, so a
            // new record in either value rebuilds the string.
            int key = Save.ruptureBest * 100000 + Mathf.RoundToInt(Save.ruptureBestTime);
            if (rnRecKey != key || rnRecStr == null) { rnRecKey = key; rnRecStr = "Seu recorde: Ruptura " + Save.ruptureBest + "  •  " + CorruptClock(Save.ruptureBestTime); }
            return rnRecStr;
        }
        string RnShardStr(int have)
        {
            // Rebuilt only when the shard count changes.
            if (rnShardKey != have || rnShardStr == null) { rnShardKey = have; rnShardStr = "Fragmentos Corruptos: " + have; }
            return rnShardStr;
        }
        // muda só com vitória/seleção — nunca por frame
        int RnStateKey(int i, int maxT, int done) => ((i * 61 + maxT) * 61 + done) * 4099 + Save.ruptureBest * 613 + Mathf.RoundToInt(Save.ruptureBestTime);
        void RnCardStatus(int t, int maxT, int done)
        {
            // RnStateKey folds tier, maxT, done and the saved record into one int. The status
            // string and colour are rebuilt only when that key changes.
            int key = RnStateKey(t, maxT, done);
            if (key == rnStKey && rnStStr != null) return;
            rnStKey = key;
            string s;
            // There are three states. A tier is won if t ≤ done, the next challenge if t == maxT,
            // and otherwise not yet won. The best time is added only on the tier equal to the
            // saved record, and only when that time is positive.
            if (t <= done)
            { s = t == Save.ruptureBest && Save.ruptureBestTime > 0f ? "Vencida  •  Seu melhor tempo: " + CorruptClock(Save.ruptureBestTime) : "Vencida"; rnStCol = Gui.Accent; }
            else if (t == maxT) { s = "Próximo desafio"; rnStCol = new Color(0.92f, 0.82f, 1f); }
            else { s = "Ainda não vencida"; rnStCol = Gui.GlassSub; }
            // Tier 50 and above get the "RUPTURA FINAL" prefix and other multiples of 10 get
            // "MARCO", so a won tier 30 reads "MARCO  •  Vencida".
            string pre = t >= 50 ? "RUPTURA FINAL" : (t % 10 == 0 ? "MARCO" : null);
            rnStStr = pre != null ? pre + "  •  " + s : s;
        }
        void RnTipStrings(int i, int maxT, int done)
        {
            int key = RnStateKey(i, maxT, done);
            // The tooltip keeps its own key and fields, so hovering one tier and selecting another
            // does not make the card and tooltip rebuild each other's strings.
            if (key == rnTipKey && rnTipA != null) return;
            rnTipKey = key;
            rnTipA = "Ruptura " + i + "  •  monstros nível " + CorruptionMonsterLevel(i);
            // The checks run in order: locked beyond maxT, then won, then the next challenge, then
            // unlocked but not won. The first match sets both line B and its colour.
            if (i > maxT) { rnTipB = RnDenyStr(i); rnTipCol = new Color(1f, 0.62f, 0.62f); }
            else if (i <= done) { rnTipB = i == Save.ruptureBest && Save.ruptureBestTime > 0f ? "Vencida  •  Recorde " + CorruptClock(Save.ruptureBestTime) : "Vencida"; rnTipCol = Gui.Accent; }
            else if (i == maxT) { rnTipB = "Liberada  •  Próximo desafio"; rnTipCol = new Color(0.92f, 0.82f, 1f); }
            else { rnTipB = "Liberada  •  Ainda não vencida"; rnTipCol = Gui.GlassSub; }
        }
        void RnDrawTip(Rect map, int i, int maxT, int done)
        {
            RnTipStrings(i, maxT, done);
            Vector2 p = RnPos(map, i);
            float R = RnRadius(i);
            float TW = 250f, TH = 50f;
            // The tip opens to the right of a node in the map's left half and to the left
            // otherwise, offset 1.5R + 8 px so it clears the rune.
            float tx = p.x < map.center.x ? p.x + R * 1.5f + 8f : p.x - R * 1.5f - 8f - TW;
            // The tip is kept vertically inside the map, centred on the node where it fits.
            float ty = Mathf.Clamp(p.y - TH / 2f, map.y, map.yMax - TH);
            Rect tip = new Rect(tx, ty, TW, TH);
            Color node = RnNode[RnKind(i)];
            Gui.RoundRect(tip, new Color(0.03f, 0.01f, 0.05f, 0.9f), 8f);
            Gui.RoundFrame(tip, new Color(node.r, node.g, node.b, 0.6f), 1f, 8f);
            Gui.TextFit(new Rect(tip.x + 12f, tip.y + 5f, TW - SvmFogCell, GalHoldZ1), rnTipA, 14, Color.white, TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(tip.x + 12f, tip.y + 26f, TW - SvmFogCell, AltarTopR), rnTipB, 12, rnTipCol, TextAnchor.MiddleLeft, 0);
        }

        // ==================== Cartão “Mapa de Runas” ====================
        void RnDrawCard(Rect c, int maxT, int done, float now)
        {
            // The selected tier is clamped to 1..maxT, so a stale selection shows the highest
            // unlocked tier.
            int sel = Mathf.Clamp(corruptSelTier, 1, maxT);
            int kind = RnKind(sel);
            Color node = RnNode[kind], light = RnLight[kind];
            // frame gates only pure painting. Text and button calls run on every event, and
            // RnButton needs the MouseDown pass.
            bool frame = Event.current.type == EventType.Repaint;
            if (frame)
            {
                Gui.RoundRect(c, new Color(0.015f, 0.005f, 0.03f, RollTime), 10f);
                Gui.RadialGlow(new Rect(c.x, c.y - CorruptDonutOuter, c.width, CorruptNeed), new Color(node.r, node.g, node.b, 0.14f));
                Gui.RoundFrame(c, new Color(node.r, node.g, node.b, 0.42f), 1.2f, 10f);
            }
            float px = c.x + 18f, wd = c.width - 32f;
            float y = c.y + 10f;
            Gui.TextFit(new Rect(px, y, wd, AltarTopR), RnBandName[kind], 13, new Color(light.r, light.g, light.b, 0.9f), TextAnchor.MiddleCenter);
            y += GalHoldZ1;
            if (frame)
            {
                // entrada no pico: a runa reage ao selecionar
                float tPick = (now - rnSelAt) / 0.4f;
                // kick is a half sine damped by (1 - t) over the 0.4 s after a selection. At t =
                // 0.5 it is 0.2*1*0.5 = 0.1, and outside the window it is 0.
                float kick = tPick >= 0f && tPick < 1f ? 0.2f * Mathf.Sin(tPick * Mathf.PI) * (1f - tPick) : 0f;
                float chg = RnChargeK(now);
                // The emblem grows with kick, a slow 3% breathing and the charge. kick*2 and the
                // charge also feed xg, which brightens halos and thorns.
                RnArt(new Vector2(c.center.x, y + 54f), LairRSafe * (1f + kick + 0.03f * Mathf.Sin(now * 2f) + AltarStepRise * chg), kind, 1f, 1f, false, sel, now, true, NarrOut + kick * 2f + chg);
            }
            y += 112f;
            Gui.Text(new Rect(c.x, y, c.width, GlHalf), RnTitleStr(sel), AscMax, Color.white, TextAnchor.MiddleCenter, 2);
            y += TrSpeed;
            RnCardStatus(sel, maxT, done);
            Gui.TextFit(new Rect(px, y, wd, GalHoldZ1), rnStStr, 13, rnStCol, TextAnchor.MiddleCenter);
            y += 26f;
            Gui.TextFit(new Rect(px, y, wd, 22f), RnMonStr(sel), PCrystal, Color.white, TextAnchor.MiddleLeft);
            y += 23f;
            Gui.TextFit(new Rect(px, y, wd, AltarTopR), RnMulStr(sel), 13, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            y += 21f;
            RnDangerPips(new Rect(px, y, wd, TunnelCeil), sel, now);
            y += 21f;
            Gui.TextFit(new Rect(px, y, wd * 0.56f, GalHoldZ1), RnMythStr(sel), 15, RarityInfo.MythicPulse(now * 0.5f), TextAnchor.MiddleLeft);
            Gui.TextFit(new Rect(px + wd * 0.56f, y, wd * 0.44f, GalHoldZ1), "só para quem abre a fenda", 11, Gui.GlassHint, TextAnchor.MiddleRight, 0);
            y += 21f;
            // The guaranteed-mythic row appears for tier 25+ while bit 0 of ruptureMythics is
            // clear, or for tier 50+ while bit 1 is clear. It pushes the rows below down by MemR.
            if ((sel >= 25 && (Save.ruptureMythics & 1) == 0) || (sel >= 50 && (Save.ruptureMythics & 2) == 0))
            { Gui.TextFit(new Rect(px, y, wd, AltarTopR), "Mítico garantido na primeira vitória", 12, RarityInfo.MythicGlow, TextAnchor.MiddleLeft); y += MemR; }
            Gui.TextFit(new Rect(px, y, wd, AltarTopR), RnChestStr(sel), 13, new Color(1f, 0.9f, RollTime, 0.9f), TextAnchor.MiddleLeft, 0);
            y += AltarTopR;
            Gui.TextFit(new Rect(px, y, wd, AltarTopR), RnLootStr(sel), 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);

            // mats[28] is the shard stock. The same id 28 feeds the cost icon, and entering needs
            // at least one.
            int have = Save.mats[28];
            bool lvOk = Save.level >= 50;
            bool canPay = have >= 1;
            bool online = WorldNet.Online && WorldNet.I != null;
            // The party button is offered only to the online party leader. The guild button is
            // offered to any online player with a guild name.
            bool partyOpt = online && InParty && partyLeader == WorldNet.I.MyId;
            bool guildOpt = online && !string.IsNullOrEmpty(Save.guildName);
            // The bottom block is laid out upward from the card's bottom edge: the info line
            // first, then the buttons, then the cost box, each placed by subtracting from by.
            float by = c.yMax - 10f - 30f;
            string info = null; Color ic = Gui.GlassHint;
            // A recent denial has priority until rnDenyMsgUntil. Otherwise info appears only at
            // level 50 and above, turning red when no shard is held.
            if (now < rnDenyMsgUntil) { info = RnDenyStr(rnDenyMsgTier); ic = new Color(1f, 0.55f, 0.55f); }
            else if (lvOk) { info = !canPay ? "Você precisa de 1 Fragmento Corrupto (cai de monstros fortes, épicos e chefes)." : (InParty && !partyOpt ? "Só o líder do grupo abre a fenda para todos (os outros recebem o convite perto do altar)." : "5:00 de corrida  •  morrer volta ao começo  •  o tempo acabou = sem recompensa"); if (!canPay) ic = new Color(1f, 0.6f, 0.6f); }
            if (info != null) Gui.Para(new Rect(px, by, wd, 30f), info, 11f, ic);
            // Below level 50 no entry buttons are drawn. The level message takes their place 64 px
            // above the info line.
            if (!lvOk)
            {
                by -= 64f;
                Gui.TextFit(new Rect(px, by, wd, 30f), RnLvMsg, PStar, new Color(1f, 0.5f, 0.5f), TextAnchor.MiddleCenter, 2);
                Gui.Para(new Rect(px, by + 32f, wd, 30f), "Você ainda pode visitar o hub e ver o ranking.", 12, Gui.GlassHint);
            }
            else
            {
                if (partyOpt || guildOpt)
                {
                    by -= CorruptDonutOuter;
                    int n = (partyOpt ? 1 : 0) + (guildOpt ? 1 : 0);
                    // n is 1 or 2 here. With both options each button is (wd - 8)/2 wide, and with
                    // one it takes the full width.
                    float w2 = (wd - (n - 1) * 8f) / n, bx = px;
                    if (partyOpt) { if (RnButton(1, new Rect(bx, by, w2, TrSpeed), "Entrar com o grupo", kind, now, 14, false)) RnBeginEnter(1); bx += w2 + 8f; }
                    if (guildOpt) { if (RnButton(2, new Rect(bx, by, w2, TrSpeed), "Entrar com a guilda", kind, now, 14, false)) RnBeginEnter(2); }
                }
                by -= 62f;
                // While charging the label reads "Abrindo a fenda...". A party member who is not
                // the leader sees the solo label.
                string label = rnChargeAt >= 0f ? "Abrindo a fenda..." : (InParty && !partyOpt ? "ENTRAR SOZINHO" : "ENTRAR NA FENDA");
                // Ids 0, 1 and 2 index rnBtnHov and rnBtnWasHov and are passed unchanged to
                // RnBeginEnter.
                if (RnButton(0, new Rect(px, by, wd, 54f), label, kind, now, PFine, true)) RnBeginEnter(0);
            }
            // custo
            by -= 56f;
            // The cost box is drawn at every level, so players below 50 still see the price and
            // their stock.
            var cost = new Rect(px, by, wd, 46f);
            if (frame) Gui.RoundRect(cost, new Color(1f, 1f, 1f, 0.05f), 8f);
            MaterialIcons.Slot(new Rect(cost.x + 4f, cost.y + 3f, CorruptDonutOuter, CorruptDonutOuter), 28, !canPay);
            Gui.TextFit(new Rect(cost.x + 52f, cost.y + 3f, cost.width - 56f, GalHoldZ1), RnShardStr(have),
                        15, have > 0 ? Color.white : new Color(1f, 0.55f, 0.55f), TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(cost.x + 52f, cost.y + SvmFogCell, (cost.width - 56f) * 0.5f, AltarTopR), "Custo: 1 Fragmento Corrupto", 11, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
            Gui.TextFit(new Rect(cost.x + 52f + (cost.width - 56f) * 0.5f, cost.y + SvmFogCell, (cost.width - 56f) * 0.5f, AltarTopR), "só quem abre a fenda paga", 11, Gui.GlassHint, TextAnchor.MiddleRight, 0);
        }
        void RnDangerPips(Rect r, int t, float now)
        {
            if (Event.current.type != EventType.Repaint) return;
            // The lit pip count is ceil(t/5) clamped to 1..10. Tier 1 lights 1, tier 23 lights 5
            // and tier 50 lights 10.
            int lit = Mathf.Clamp(Mathf.CeilToInt(t / 5f), 1, 10); // 10 quadrados: 1 … 50
            // Each of the 10 pips shares the width left after reserving 120 px for the label plus
            // GlHalf.
            float gap = 4f, w = (r.width - 120f - GlHalf) / 10f;
            for (int k = 0; k < 10; k++)
            {
                var pr = new Rect(r.x + k * (w + gap), r.y + 2f, w, r.height - 4f);
                Color c = Color.Lerp(new Color(0.6f, 0.35f, 1f), new Color(1f, AltarStepRise, 0.35f), k / 9f);
                bool on = k < lit;
                // Only the last lit pip pulses; the others keep full alpha.
                float pulse = on && k == lit - 1 ? RollTime + NarrOut * Mathf.Sin(now * 5f) : 1f;
                Gui.RoundRect(pr, on ? new Color(c.r, c.g, c.b, 0.9f * pulse) : new Color(1f, 1f, 1f, 0.08f), 3f);
            }
            // rel maps tiers 1..50 onto 0..1. Tier 10 (0.18) is comfortable, 11 (0.20)
            // challenging, 26 (0.51) very hard and 41 (0.82) extreme.
            float rel = (t - 1f) / 49f;
            string lab = rel < 0.2f ? "confortável para nível 50" : rel < 0.5f ? "desafiador" : rel < 0.8f ? "muito difícil" : "extremo";
            Gui.TextFit(new Rect(r.xMax - 120f + 6f, r.y - 3f, 114f, r.height + 6f), lab, 12, Gui.GlassHint, TextAnchor.MiddleRight, 0);
        }
        // Botão da fenda: hover, brilho e barra de carga.
        bool RnButton(int id, Rect b, string label, int kind, float now, int size, bool main)
        {
            Event e = Event.current;
            // While a charge runs (rnChargeAt ≥ 0) no button counts as hovered, so none can be
            // clicked.
            bool busy = rnChargeAt >= 0f;
            bool hov = b.Contains(e.mousePosition) && !busy;
            if (e.type == EventType.Repaint)
            {
                // Hover eases at 6 per second of unscaled time, reaching 1 in about 1/6 s even
                // when the game's time scale is changed.
                rnBtnHov[id] = Mathf.MoveTowards(rnBtnHov[id], hov ? 1f : 0f, Time.unscaledDeltaTime * 6f);
                // The tick plays once when hover begins, found by comparing with last frame's
                // rnBtnWasHov.
                if (hov && !rnBtnWasHov[id]) RnPlay(rnTick, 0.16f, main ? 0.9f : 1f);
                rnBtnWasHov[id] = hov;
                float a = rnBtnHov[id];
                float pulse = 0.5f + 0.5f * Mathf.Sin(now * 2.4f + id);
                float chg = main ? RnChargeK(now) : 0f;
                Color node = RnNode[kind], deep = RnDeep[kind];
                Gui.SoftGlow(b, new Color(node.r, node.g, node.b, (main ? 0.22f + 0.12f * pulse : 0.06f) + 0.22f * a + 0.4f * chg),
                             (main ? 12f + 4f * pulse : 8f) + 10f * chg);
                Color fill = Color.Lerp(Color.Lerp(node, deep, main ? AltarStepRise : 0.55f), Color.white, 0.1f * a + NarrOut * chg);
                Color top = Color.Lerp(deep, node, main ? 0.2f : 0.08f);
                fill.a = top.a = main ? 1f : 0.92f;
                Gui.VGrad(b, fill, top, 8f);
                if (main) Gui.WaveSheen(new Rect(b.x + 6f, b.y, b.width - 12f, b.height),
                                        new Color(1f, 1f, 1f, 0.1f + 0.08f * a), AltarStepRise, 200f);
                // The charge bar fills the button in proportion to chg and is never narrower than
                // 8 px.
                if (chg > 0f) Gui.RoundRect(new Rect(b.x, b.y, Mathf.Max(8f, b.width * chg), b.height), new Color(1f, 1f, 1f, 0.2f), 8f);
                Gui.RoundFrame(b, new Color(1f, 0.92f, 1f, (main ? NarrIn : AltarStepRise) + NarrOut * a), main ? 1.5f : 1f, 8f);
                if (main)
                {
                    RnDiamond(new Vector2(b.x + 18f, b.center.y), 5f + 1.5f * pulse, new Color(1f, 0.92f, 1f, RollTime));
                    RnDiamond(new Vector2(b.xMax - 18f, b.center.y), 5f + 1.5f * pulse, new Color(1f, 0.92f, 1f, RollTime));
                }
                Gui.TextFit(new Rect(b.x + 28f, b.y, b.width - 56f, b.height), label, size, Color.white, TextAnchor.MiddleCenter, 2);
            }
            // A left click is consumed so no other control handles the same click, and it returns
            // true only for that one event.
            if (hov && e.type == EventType.MouseDown && e.button == 0) { e.Use(); return true; } // one-shot; UI nunca pega foco do teclado (cursor de mira intacto)
            return false;
        }

        // ---- artefatos de GUI ----
        static void RnRot(float deg, Vector2 p)
        { GUI.matrix = GUI.matrix * Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, deg), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one); }
        static void RnGlow(Vector2 p, float rad, Color c, float a)
        {
            // Skips glows that are nearly transparent or have a radius of half a pixel or less.
            if (a <= 0.003f || rad <= 0.5f) return;
            Gui.RadialGlow(new Rect(p.x - rad, p.y - rad, rad * 2f, rad * 2f), new Color(c.r, c.g, c.b, Mathf.Clamp01(a)));
        }
        static void RnLine(Vector2 a, Vector2 b, float w, Color c)
        {
            var d = b - a; float len = d.magnitude;
            if (len < 0.5f || c.a <= 0.003f) return;
            var t = rnTex[6];
            // RnRot composes a rotation about a into GUI.matrix. Restoring the saved matrix
            // afterwards keeps later draws from inheriting the rotation.
            var m = GUI.matrix;
            RnRot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a);
            // The textured line overhangs 1 px at each end. Without the texture it falls back to a
            // rect half as thick, at least 1 px.
            if (t != null) GUI.DrawTexture(new Rect(a.x - 1f, a.y - w / 2f, len + 2f, w), t, ScaleMode.StretchToFill, true, 0f, c, 0f, 0f);
            else Gui.RoundRect(new Rect(a.x, a.y - w / 4f, len, Mathf.Max(1f, w / 2f)), c);
            GUI.matrix = m;
        }
        static void RnBar(Vector2 a, Vector2 b, float w, Color c)   // segmento com cantos arredondados
        {
            var d = b - a; float len = d.magnitude;
            if (len < 0.5f) return;
            var m = GUI.matrix;
            RnRot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a);
            // Extending the rect w/2 past both ends, with a corner radius of w/2, gives rounded
            // caps centred on a and b.
            Gui.RoundRect(new Rect(a.x - w / 2f, a.y - w / 2f, len + w, w), c, w / 2f);
            GUI.matrix = m;
        }
        static void RnSpike(Vector2 c, float ang, float r0, float len, float w, Color col)
        {
            var t = rnTex[7];
            if (t == null || col.a <= 0.003f) return;
            float an = ang * Mathf.Deg2Rad;
            Vector2 b = c + new Vector2(Mathf.Cos(an), Mathf.Sin(an)) * r0;
            var m = GUI.matrix;
            // The texture is drawn upward from b, ending at b. Rotating by ang+90 about b turns
            // that upward direction to ang, so the spike points outward.
            RnRot(ang + 90f, b);
            GUI.DrawTexture(new Rect(b.x - w / 2f, b.y - len, w, len), t, ScaleMode.StretchToFill, true, 0f, col, 0f, 0f);
            GUI.matrix = m;
        }
        static void RnDiamond(Vector2 c, float s, Color col)
        {
            if (col.a <= 0.003f) return;
            var m = GUI.matrix;
            // The diamond is a square rotated 45 degrees about its centre, with a corner radius of
            // at most 1.5.
            RnRot(45f, c);
            Gui.RoundRect(new Rect(c.x - s / 2f, c.y - s / 2f, s, s), col, Mathf.Min(1.5f, s * 0.2f));
            GUI.matrix = m;
        }
        static void RnPadlock(Vector2 c, float s, float A)
        {
            Color lc = new Color(0.78f, 0.72f, 0.88f, RiftClose * A), bk = new Color(0.08f, 0.06f, 0.1f, 0.9f * A);
            // The padlock is drawn in four layers: the shackle outline, a dark rect 1 px larger as
            // a border, the body, then a dark keyhole slot.
            Gui.RoundFrame(new Rect(c.x - s * 0.32f, c.y - s * 0.62f, s * 0.64f, s * 0.8f), lc, Mathf.Max(1.5f, s * 0.12f), s * 0.32f);
            Gui.RoundRect(new Rect(c.x - s * 0.5f - 1f, c.y - s * 0.18f - 1f, s + 2f, s * 0.72f + 2f), bk, 3f);
            Gui.RoundRect(new Rect(c.x - s * 0.5f, c.y - s * 0.18f, s, s * 0.72f), lc, 3f);
            Gui.RoundRect(new Rect(c.x - 1.2f, c.y - s * 0.02f, 2.4f, s * NarrOut), bk, 1f);
        }
        static void RnCheck(Vector2 c, float s, float A)
        {
            // A round dark badge and rim come first, then two bars that meet at the tick's lower
            // corner.
            Gui.RoundRect(new Rect(c.x - s, c.y - s, s * 2f, s * 2f), new Color(0.12f, 0.08f, 0.02f, 0.9f * A), s);
            Gui.RoundFrame(new Rect(c.x - s, c.y - s, s * 2f, s * 2f), new Color(1f, 0.82f, NarrOut, 0.9f * A), 1.2f, s);
            Color gold = new Color(1f, TrSitHeight, 0.4f, A);
            float w = Mathf.Max(1.6f, s * 0.22f);
            RnBar(new Vector2(c.x - s * 0.48f, c.y + s * 0.02f), new Vector2(c.x - s * 0.12f, c.y + s * 0.4f), w, gold);
            RnBar(new Vector2(c.x - s * 0.12f, c.y + s * 0.4f), new Vector2(c.x + s * 0.5f, c.y - s * 0.38f), w, gold);
        }
        /// <summary>
        /// Returns a deterministic pseudo-random value in [0,1) from the fractional part of a
        /// scaled sine; the same x always gives the same result.
        /// </summary>
        static float RnFrac(float x) { float s = Mathf.Sin(x) * 43758.547f; return s - Mathf.Floor(s); }
        /// <summary>
        /// This is smoothstep: 0 at or below e0 and 1 at or above e1, with a midpoint x giving 0.5.
        /// </summary>
        static float RnSs(float e0, float e1, float x) { float t = Mathf.Clamp01((x - e0) / (e1 - e0)); return t * t * (3f - 2f * t); }
    }
}
