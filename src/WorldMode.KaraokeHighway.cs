/*
 * Draws the karaoke UI with immediate-mode GUI calls: the band slot panel, a live scoreboard whose
 * rows slide to new ranks, and a pseudo-3D note highway. The highway's projection helpers KScale,
 * KY and KX map a depth d in [0,1] to screen space using layout fields that DrawHighway sets at
 * the start of every call. DrawHighway also keeps frame-driven state (rings, sparks, lane flashes,
 * row springs) and advances most of it only on Repaint events, so the several GUI events per frame
 * don't repeat the work; it calls DrawKaraLiveBoard beside the lane. The file also handles ground
 * loot: a lazily built per-rarity beam material cache, DropItem, which places, broadcasts and caps
 * local drops, and LootGround/LootBlocked, which choose a floor height and reject occupied spots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Draws one row per instrument slot: icon, name, difficulty badge and the occupying
        /// player's name, or "livre" when empty.
        /// </summary>
        void DrawKaraBand(Rect r)
        {
            var p = VoxelFactory.Hex("ff4ad8");
            Gui.RoundRect(r, new Color(0.05f, 0.03f, 0.10f, 0.88f), TunnelCeil);
            Gui.RoundFrame(r, new Color(p.r, p.g, p.b, 0.90f), 2f, TunnelCeil);
            Gui.RoundRect(new Rect(r.x + TunnelCeil, r.y, r.width - 28, 3), VoxelFactory.Hex("4ae8ff"), 2f);
            Gui.Text(new Rect(r.x, r.y + 8, r.width, 30), "A BANDA", 20, p,
                TextAnchor.MiddleCenter, 2);
            // Maps row to instrument, so row 2 shows instrument 3 and row 3 shows instrument 2;
            // every per-slot lookup below uses the instrument index, never the row.
            int[] order = { 0, 1, 3, 2 };
            for (int row = 0; row < 4; row++)
            {
                int inst = order[row];
                // Rows are 58 px apart with 52 px slots, leaving a 6 px gap; the fourth row starts
                // at r.y + 48 + 3 * 58 = r.y + 222.
                Rect slot = new Rect(r.x + 10, r.y + 48 + row * 58, r.width - GalHoldZ1, 52);
                string pk = KaraSlotPlayer(inst);
                bool mine = karaSlot == inst;
                Gui.RoundRect(slot, new Color(1, 1, 1, mine ? 0.16f : 0.05f), 10);
                // Occupied slots bob by up to 2 px, with the row added to the phase so rows don't
                // move in lockstep; empty slots stay still and draw their icon at 0.4 alpha.
                float bob = pk != null ? Mathf.Sin(Time.unscaledTime * 4f + row) * 2f : 0f;
                DrawKaraInstIcon(new Rect(slot.x + 6, slot.y + 5 + bob, 42, 42),
                    inst, pk != null ? 1f : 0.4f);
                Gui.Text(new Rect(slot.x + CathGarden, slot.y + 4, slot.width - 62, 22),
                    KaraInstName(inst), 14, KaraInstColor(inst),
                    TextAnchor.MiddleLeft, 1);
                int dif = KaraSlotDiff(inst);
                // The badge appears only for an occupied slot with a non-negative difficulty,
                // because dif indexes both DiffColors and DiffNames.
                if (pk != null && dif >= 0)
                {
                    var dc = DiffColors[dif];
                    var badge = new Rect(slot.xMax - 74, slot.y + 6, 68, GalHoldZ1);
                    Gui.RoundRect(badge, new Color(dc.r * 0.25f, dc.g * 0.25f, dc.b * 0.25f,
                        0.95f), 8);
                    Gui.RoundFrame(badge, dc, 1.5f, 8);
                    Gui.Text(badge, KaraokeChart.DiffNames[dif], 12, dc,
                        TextAnchor.MiddleCenter, 1);
                }
                // The Loc.Suspend flag is saved, forced true only while a player's name is drawn,
                // and restored at 51, so its earlier value survives; the "livre" label is drawn
                // with the flag unchanged.
                bool sp = Loc.Suspend;
                if (pk != null) Loc.Suspend = true;
                // Names longer than PEmber characters are cut to PEmber characters plus an
                // ellipsis.
                Gui.Text(new Rect(slot.x + CathGarden, slot.y + 26, slot.width - 62, 22),
                    pk != null
                        ? (pk.Length > PEmber ? pk.Substring(0, PEmber) + "…" : pk)
                        : "livre", 16,
                    pk != null ? (mine ? Gui.Accent : Color.white)
                               : new Color(1, 1, 1, 0.4f),
                    TextAnchor.MiddleLeft, 1);
                Loc.Suspend = sp;
            }
        }

        // Placar ao vivo da banda: classifica todos os contribuintes, locais e remotos.
        // Ordenação por score com reflow suave (cada linha desliza do rank antigo e
        // pisca ao subir/descer).
        void DrawKaraLiveBoard(float x, float bottomY)
        {
            // The local player always uses key 0, and that key also indexes the per-row spring,
            // rank and bump dictionaries.
            var rows = new List<(uint key, string name, int inst, int score, bool me)>();
            // Players are listed only when KaraInst accepts their slot value; a remote player with
            // no score entry shows 0.
            if (KaraInst(karaSlot))
                rows.Add((0, Save.charName ?? "Você", karaSlot, karaScore, true));
            foreach (var kv in remoteKara)
                if (KaraInst(kv.Value))
                    rows.Add((kv.Key, RemoteName(kv.Key), kv.Value,
                        remoteKaraScore.TryGetValue(kv.Key, out var rs) ? rs : 0, false));
            // Nothing is drawn, not even the panel, when no one is playing.
            if (rows.Count == 0) return;
            // Sorts by descending score; ties go to the lower instrument index, which keeps equal
            // scores in a fixed order across frames. With 500 on instrument 2 and 500 on
            // instrument 0, instrument 0 ranks first.
            rows.Sort((a, b) => b.score != a.score ? b.score.CompareTo(a.score) : a.inst.CompareTo(b.inst));
            // The panel grows upward from bottomY by 46 px per row, so adding a player moves its
            // top edge.
            float y0 = bottomY - rows.Count * 46 - TrSpeed;
            var pink = VoxelFactory.Hex("ff4ad8");
            var gold = VoxelFactory.Hex("ffd84a");
            Gui.RoundRect(new Rect(x - 8, y0 - 6, 316, rows.Count * 46 + CorruptDonutOuter),
                new Color(0.04f, 0.03f, 0.08f, RollTime), 12);
            Gui.Text(new Rect(x, y0, 300, 26), "PLACAR DA BANDA", 15, pink,
                TextAnchor.MiddleLeft, 2);
            // Mola de cada linha: exp-decay com o dt real, só no Repaint.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            float now = Time.unscaledTime;
            bool evTick = Event.current.type == EventType.Repaint;
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                // Each rank has a fixed target y; the drawn y springs toward it.
                float target = y0 + 32 + i * 46;
                // A key seen for the first time starts at its target instead of sliding in from
                // elsewhere.
                if (!kBoardY.TryGetValue(row.key, out float cur)) cur = target;
                // On a rank change the current time is stored with a sign: positive when the row
                // climbed (i < prevRank), negative when it fell. The absolute value later gives
                // the age, and the sign gives the direction.
                if (kBoardRank.TryGetValue(row.key, out int prevRank) && prevRank != i)
                    kBoardBump[row.key] = (i < prevRank ? 1f : -1f) * now;
                // The rank is stored on every event, so the change is stamped only once, on the
                // first event that sees it.
                kBoardRank[row.key] = i;
                if (evTick)
                {
                    // Exponential approach: at 60 fps, dt = 1/60 closes 1 - e^-0.15 ≈ 14% of the
                    // gap per repaint. The 0.05 s cap limits a single hitch to about 36%, so rows
                    // don't snap.
                    cur = Mathf.Lerp(cur, target, 1f - Mathf.Exp(-dt * 9f));
                    kBoardY[row.key] = cur;
                }
                var r = new Rect(x, cur, 300, CorruptDonutOuter);
                // With no recorded bump, the age of 99 s makes k zero, so the unset bt below has
                // no effect.
                float age = kBoardBump.TryGetValue(row.key, out var bt)
                    ? now - Mathf.Abs(bt) : 99f;
                bool up = bt > 0f;
                // k falls linearly from 1 to 0 over 1.2 s after a rank change; 0.3 s later k =
                // 0.75.
                float k = Mathf.Clamp01(1f - age / 1.2f);
                Color bg = row.me ? new Color(1, 1, 1, 0.16f) : new Color(1, 1, 1, 0.06f);
                if (k > 0f) bg = Color.Lerp(bg, up ? new Color(NarrOut, 1f, NarrIn, NarrIn)
                    : new Color(1f, NarrOut, NarrOut, 0.4f), k);
                // During a bump the row grows by up to 6% around its own center, with the
                // background tinted by direction.
                float sc = 1f + k * 0.06f;
                var rs2 = new Rect(r.center.x - r.width * sc / 2, r.center.y - r.height * sc / 2,
                    r.width * sc, r.height * sc);
                Gui.RoundRect(rs2, bg, 10);
                // Only the leader gets the gold frame; ranks 1 to 3 each get their own text
                // colour, and the rest are white.
                if (i == 0) Gui.RoundFrame(rs2, new Color(gold.r, gold.g, gold.b, RiftClose), 2f, 10f);
                Color rc = i == 0 ? gold : i == 1
                    ? new Color(RiftClose, 0.88f, 0.95f) : i == 2
                    ? new Color(0.9f, 0.6f, 0.35f) : Color.white;
                Gui.Text(new Rect(rs2.x + 6, rs2.y, 26, rs2.height), (i + 1) + "º", 16, rc,
                    TextAnchor.MiddleLeft, 2);
                DrawKaraInstIcon(new Rect(rs2.x + 32, rs2.y + 4, rs2.height - 8, rs2.height - 8),
                    row.inst, 1f);
                bool sp = Loc.Suspend;
                Loc.Suspend = true;
                // Names are capped at 12 characters here, separately from the band panel's limit.
                string nm = row.name.Length > 12 ? row.name.Substring(0, 12) + "…" : row.name;
                Gui.Text(new Rect(rs2.x + TrSpeed + rs2.height, rs2.y - 7, EgShowR, rs2.height),
                    nm, 16, row.me ? Gui.Accent : Color.white, TextAnchor.MiddleLeft, 2);
                // The local difficulty comes from karaDiff; a remote player's missing entry
                // becomes -1, which hides the label.
                int d = row.me ? karaDiff
                    : (remoteKaraDiff.TryGetValue(row.key, out var rd) ? rd : -1);
                if (d >= 0) Gui.Text(new Rect(rs2.x + TrSpeed + rs2.height, rs2.y + 9, EgShowR, rs2.height),
                    KaraokeChart.DiffNames[d], PTile, DiffColors[d], TextAnchor.MiddleLeft, 1);
                Loc.Suspend = sp;
                Gui.Text(new Rect(rs2.x, rs2.y, rs2.width - 10, rs2.height), row.score.ToString("N0"),
                    PEmber, rc, TextAnchor.MiddleRight, 2);
                if (k > 0f)
                {
                    var a = up ? new Color(0.4f, 1f, 0.5f, k) : new Color(1f, 0.4f, 0.35f, k);
                    // The arrow drifts 8 px up when climbing or down when falling as k fades out.
                    Gui.Text(new Rect(rs2.xMax + 4, rs2.y + (up ? -k * 8 : k * 8), SvmFogCell, rs2.height),
                        up ? "▲" : "▼", PEmber, a, TextAnchor.MiddleLeft, 2);
                }
            }
        }

        // ------------------------------------------------------------------
        // Karaokê · Modo Estrada — vista em 3ª pessoa.
        // ------------------------------------------------------------------

        // Escala do pseudo-3D em profundidade d ∈ [0,1] (0 = na mão, 1 = horizonte).
        float KScale(float d) => 1f / (1f + KPersp * d);
        // Faixa em profundidade d → tela (x = lado; y = linha de horizonte).
        float KY(float d) => kHitY - kLen * (d * RuneR / (1f + KPersp * d));
        /// <summary>
        /// u is a horizontal offset in multiples of the near lane width; at d = 0 the scale is 1,
        /// so u = ±0.5 marks the near edges.
        /// </summary>
        float KX(float u, float d) => kCx + u * kNearW * KScale(d);
        /// <summary>
        /// Lane centers sit at u = -0.375, -0.125, 0.125 and 0.375, splitting the span from -0.5 to
        /// 0.5 into four strips 0.25 wide. The fences use the same ±0.5 edges.
        /// </summary>
        Vector2 KLaneScreen(int lane, float d) =>
            new Vector2(KX(-0.375f + lane * 0.25f, d), KY(d));

        // Desenho da pista infinita com perspectiva real (projeção por profundidade).
        void DrawHighway()
        {
            // Number of depth slices for the floor, rails and fences; each slice is a flat rect
            // between KY(d1) and KY(d0).
            const int SEG = 48;
            float now = Time.unscaledTime;
            float song = KaraSongTime;
            // Lists are pruned and sparks integrated only on Repaint; other events just draw.
            bool evRepaint = Event.current.type == EventType.Repaint;
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);

            // Layout e sacudida da pista.
            float shk = Mathf.Max(0f, 1f - (now - kShakeT) / 0.18f);
            // The shake lasts 0.18 s after kShakeT, jittering the center horizontally by up to 7
            // px while fading linearly.
            kCx = Gui.W / 2f + (shk > 0f ? Mathf.Sin(now * 90f) * 7f * shk : 0f);
            // These four layout fields feed KScale, KY, KX and KLaneScreen, so those helpers give
            // current values only after this block runs.
            kNearW = ReviveWait;
            kHitY = Gui.H - RnSpacing;
            kLen = Gui.H * 0.56f;

            // lead is how many seconds of song fit between the hit line and the horizon: 2 s on
            // difficulty 0, 1.5 s on difficulty 1. A note's depth is (time - song) / lead, so with
            // lead 2, a note 1 s ahead sits at d = 0.5.
            float lead = karaDiff == 0 ? 2f : karaDiff == 1 ? 1.5f : NormDmg;
            int mult = KaraMult;
            // A multiplier of 4 or more switches the fences, hit line, pips and pending notes to
            // their gold, pulsing style.
            bool big = mult >= 4;
            var pink = VoxelFactory.Hex("ff4ad8");
            var cyan = VoxelFactory.Hex("4ae8ff");
            var gold = VoxelFactory.Hex("ffd84a");

            // Chão/pista com escurecimento ao longe.
            for (int i = 0; i < SEG; i++)
            {
                float d0 = i / (float)SEG, d1 = (i + 1) / (float)SEG;
                float y0 = KY(d0), y1 = KY(d1);
                // Slice width is the near width scaled at the slice midpoint plus a FarCell margin
                // scaled at its near edge.
                float w = kNearW * KScale((d0 + d1) * 0.5f) + FarCell * KScale(d0);
                // Alpha runs from 0.9 near the player to about 0.4 at the horizon.
                float fog = 1f - d0 * 0.55f;
                var c = Color.Lerp(new Color(0.07f, 0.04f, 0.12f),
                    new Color(0.02f, 0.01f, 0.05f), d0);
                c.a = 0.9f * fog;
                Gui.Rect(new Rect(kCx - w / 2f, y1, w, y0 - y1 + 0.6f), c);
            }
            for (int l = 0; l < 4; l++)
            {
                // Each lane flash decays at 4 units per second of unscaled time; lanes at zero are
                // skipped.
                laneFlash[l] = Mathf.Max(0f, laneFlash[l] - Time.unscaledDeltaTime * 4f);
                if (laneFlash[l] <= 0f) continue;
                var c = LaneColors[l];
                for (int i = 0; i < PEmber; i++)
                {
                    float d0 = i / AltarTopR * RollTime, d1 = (i + 1) / AltarTopR * RollTime;
                    float w = kNearW * 0.25f * KScale(d0) * 0.8f;
                    Gui.Rect(new Rect(KX(-0.375f + l * 0.25f, d0) - w / 2f, KY(d1), w, KY(d0) - KY(d1) + 0.5f),
                        new Color(c.r, c.g, c.b, 0.22f * laneFlash[l] * (1f - i / AltarTopR)));
                }
            }
            // Barras de compasso passando pelo chão.
            for (int i = 0; i < 8; i++)
            {
                // Bar lines are 0.5 s of song apart and slide toward the player. At song 3.2 and
                // lead 2, bar i = 1 sits at (0.5 - 0.2) / 2 = 0.15.
                float dd = ((i * 0.5f) - Mathf.Repeat(song, 0.5f)) / lead;
                // Bars behind the hit line or past the horizon are skipped.
                if (dd < 0f || dd > 1f) continue;
                float w = kNearW * KScale(dd);
                Gui.Rect(new Rect(kCx - w / 2f, KY(dd) - 1f, w, 2f * KScale(dd) + 0.6f),
                    new Color(1f, 1f, 1f, 0.16f * (1f - dd * RollTime)));
            }
            // Trilhos por faixa.
            for (int l = 0; l < 4; l++)
            {
                var c = LaneColors[l];
                for (int i = 0; i < SEG; i++)
                {
                    float d0 = i / (float)SEG, d1 = (i + 1) / (float)SEG;
                    float x = KX(-0.375f + l * 0.25f, d0);
                    float w = 2.4f * KScale(d0);
                    Gui.Rect(new Rect(x - w / 2f, KY(d1), w, KY(d0) - KY(d1) + 0.5f),
                        new Color(c.r, c.g, c.b, 0.35f * (1f - d0 * 0.6f)));
                }
            }
            // Cercas rosa/ciano nas bordas (douradas e pulsando com multiplicador alto).
            float pulse = 0.6f + 0.4f * Mathf.Sin(now * 8f);
            // e = -1 and +1 give the left and right fences at u = ±0.5; normally the left is pink
            // and the right cyan.
            for (int e = -1; e <= 1; e += 2)
                for (int i = 0; i < SEG; i++)
                {
                    float d0 = i / (float)SEG, d1 = (i + 1) / (float)SEG;
                    float x = KX(e * 0.5f, d0);
                    float w = (big ? 7f : 5f) * KScale(d0);
                    var c = big ? Color.Lerp(gold, Color.white, pulse * NarrOut) : (e < 0 ? pink : cyan);
                    c.a = (big ? 0.75f + 0.25f * pulse : 0.8f) * (1f - d0 * 0.5f);
                    Gui.Rect(new Rect(x - w / 2f, KY(d1), w, KY(d0) - KY(d1) + 0.5f), c);
                    // In big mode a faint strip 3.2 times the fence width is drawn over the same
                    // slice as a glow.
                    if (big) Gui.Rect(new Rect(x - w * 1.6f, KY(d1), w * 3.2f, KY(d0) - KY(d1) + 0.5f),
                        new Color(gold.r, gold.g, gold.b, 0.12f * pulse));
                }

            // Linha de acerto.
            Gui.Rect(new Rect(kCx - kNearW / 2f - 6, kHitY - 2, kNearW + 12, 4),
                new Color(1f, 1f, 1f, big ? RiftClose : 0.55f));

            // Notas voando; as perdidas ficam cinza.
            if (karaChart != null)
                for (int i = 0; i < karaChart.Count; i++)
                {
                    var kn = karaChart[i];
                    // This is the same time-to-depth mapping as the bar lines.
                    float dd = (kn.t - song) / lead;
                    // The loop stops at the first note past the horizon (with 2% slack), which
                    // requires the chart to be ordered by time.
                    if (dd > 1.02f) break;
                    // Notes more than 0.12 of the lead time past the hit line are no longer drawn.
                    if (dd < -0.12f) continue;
                    // A judge above 0 means hit and the note is hidden; 0 means missed and it is
                    // drawn grey; below 0 means pending, the only state that gets the gold ring.
                    int j0 = karaJudge[i];
                    if (j0 > 0) continue; // já acertada → some
                    var c = LaneColors[kn.lane];
                    if (j0 == 0) c = new Color(0.35f, 0.35f, 0.4f);
                    // Scale clamps depth at 0, so notes past the line keep their near size instead
                    // of growing.
                    float nz = KScale(Mathf.Max(0f, dd));
                    var ctr = KLaneScreen(kn.lane, dd);
                    float bw = 86f * nz, bh = CorruptDonutOuter * nz;
                    // Notes fade in near the horizon: 0 at d = 1.02 and full from d = 0.9 down; at
                    // d = 0.96 the fade is 0.5.
                    float fade = Mathf.Clamp01((1.02f - dd) / 0.12f);
                    var rr = new Rect(ctr.x - bw / 2f, ctr.y - bh / 2f, bw, bh);
                    // Layers are drawn back to front: drop shadow, dark underside, coloured body,
                    // then the highlight.
                    Gui.RoundRect(new Rect(rr.x - 3 * nz, rr.y + 4 * nz, rr.width + 6 * nz, rr.height),
                        new Color(0f, 0f, 0f, 0.5f * fade), bh / 2f);
                    Gui.RoundRect(new Rect(rr.x, rr.y + 5 * nz, rr.width, rr.height),
                        new Color(0.12f, 0.12f, 0.14f, fade), bh / 2f);
                    Gui.RoundRect(rr, new Color(c.r, c.g, c.b, fade), bh / 2f);
                    Gui.RoundRect(new Rect(rr.x + bw * 0.22f, rr.y + bh * 0.18f, bw * 0.56f, bh * 0.38f),
                        new Color(1f, 1f, 1f, 0.75f * fade), bh * 0.20f);
                    if (big && j0 < 0)
                        Gui.RoundFrame(new Rect(rr.x - 3, rr.y - 3, rr.width + 6, rr.height + 6),
                            new Color(gold.r, gold.g, gold.b, 0.6f * pulse * fade), 2f, bh / 2f + 3);
                }

            // Botões de acerto coloridos (afundam ao segurar).
            for (int l = 0; l < 4; l++)
            {
                var c = LaneColors[l];
                var ctr = KLaneScreen(l, 0f);
                bool held = laneHeld[l];
                // Held buttons swap to a different size, giving the pressed look.
                float bw = held ? GhX : 90f, bh = held ? CorruptDonutOuter : 46f;
                var rr = new Rect(ctr.x - bw / 2f, ctr.y - bh / 2f, bw, bh);
                Gui.RoundRect(new Rect(rr.x - 4, rr.y - 2, rr.width + 8, rr.height + 10),
                    new Color(0.05f, 0.05f, 0.07f, 0.95f), (bh + 8) / 2f);
                Gui.RoundRect(rr, held ? Color.Lerp(c, Color.white, 0.35f)
                    : new Color(c.r * 0.35f, c.g * 0.35f, c.b * 0.35f, 1f), bh / 2f);
                Gui.RoundFrame(rr, held ? Color.white : c, held ? 4f : 3f, bh / 2f);
                Gui.RoundRect(new Rect(rr.x + bw * NarrOut, rr.y + bh * NarrOut, bw * 0.4f, bh * 0.4f),
                    new Color(0, 0, 0, held ? 0.15f : 0.55f), bh * 0.2f);
                Gui.Text(new Rect(ctr.x - 30, ctr.y + 22, 60, 26), LaneKeys[l],
                    PEmber, held ? Color.white : new Color(1, 1, 1, RollTime), TextAnchor.MiddleCenter, 2);
            }

            // Anéis de onda de ativação (placa + fogo).
            for (int i = kRings.Count - 1; i >= 0; i--)
            {
                var ring = kRings[i];
                // A ring lives 0.35 s; t runs from 0 to 1 over that time and drives its growth and
                // fade.
                float t = (now - ring.t0) / 0.35f;
                // Expired rings are removed only on Repaint; on other events they are just
                // skipped.
                if (t >= 1f) { if (evRepaint) kRings.RemoveAt(i); continue; }
                float r = (ExploreRadius + t * 90f) * ring.size;
                var c = new Color(ring.c.r, ring.c.g, ring.c.b, 1f - t);
                Gui.RoundFrame(new Rect(ring.p.x - r / 2, ring.p.y - r * NarrOut, r, r * 0.6f),
                    c, 4f * (1f - t) + 1f, r * NarrOut);
                // The flame is six stacked rounded rects, each narrower and whiter than the last,
                // flickering by 3 px.
                if (ring.flame)
                {
                    float fy = DomeUp * ring.size * (1f - t * 0.6f);
                    for (int k = 0; k < 6; k++)
                    {
                        float kk = k / 6f;
                        float w = (54f - k * 7f) * ring.size * (1f - t * 0.5f);
                        var fc = Color.Lerp(Color.Lerp(ring.c, gold, 0.4f), Color.white, kk * 0.8f);
                        fc.a = (1f - t) * (0.35f + kk * 0.1f);
                        Gui.RoundRect(new Rect(ring.p.x - w / 2,
                            ring.p.y - fy * (1f - kk * 0.5f) + Mathf.Sin(now * 30f + k) * 3f, w, fy * (1f - kk * 0.5f)),
                            fc, w / 2);
                    }
                }
                Gui.RoundRect(new Rect(ring.p.x - 30 * (1f - t), ring.p.y - TunnelCeil * (1f - t),
                    60 * (1f - t), 28 * (1f - t)), new Color(1f, 1f, 1f, 0.8f * (1f - t)), TunnelCeil);
            }
            // Partículas neon.
            for (int i = kSparks.Count - 1; i >= 0; i--)
            {
                var s = kSparks[i];
                if (evRepaint)
                {
                    // Sparks fall under 900 px/s² of downward gravity (screen y grows downward)
                    // with velocity drag of 1.5 per second, using the capped dt.
                    s.life += dt; s.p += s.v * dt; s.v += new Vector2(0, 900f) * dt;
                    s.v *= 1f - dt * 1.5f;
                    if (s.life >= s.max) { kSparks.RemoveAt(i); continue; }
                    // The advanced spark is written back to its list slot.
                    kSparks[i] = s;
                }
                // Sparks fade to zero and shrink to half size over their life.
                float fade = 1f - s.life / s.max;
                var c = new Color(s.c.r, s.c.g, s.c.b, fade);
                float sz = s.size * (0.5f + fade * 0.5f);
                Gui.RoundRect(new Rect(s.p.x - sz / 2, s.p.y - sz / 2, sz, sz), c, sz / 2);
            }

            // Textos: placar e combo laterais.
            float leftX = kCx - kNearW / 2f - CorruptDonutOuter;
            float rightX = kCx + kNearW / 2f + CorruptDonutOuter;
            float nearY = KY(1f);
            Gui.Text(new Rect(leftX - 280, kHitY - TravHubR, 280, CorruptDonutOuter), karaScore.ToString("N0"), 34,
                Color.white, TextAnchor.UpperRight, 2);
            var mrect = new Rect(leftX - 120, kHitY - 140, 120, 64);
            Gui.RoundRect(mrect, new Color(0.04f, 0.03f, 0.08f, RiftClose), TunnelCeil);
            Gui.RoundFrame(mrect, big ? Color.Lerp(gold, Color.white, pulse * 0.4f) : pink, big ? 3f : 2f, TunnelCeil);
            Gui.Text(mrect, "x" + mult, big ? IceRaidLevel : 34, big ? gold : Color.white,
                TextAnchor.MiddleCenter, 3);
            for (int k = 0; k < 10; k++)
            {
                // Ten pips show karaCombo % 10, so combo 23 lights 3; once the multiplier reaches
                // 4, all ten stay lit.
                bool on = mult >= 4 || k < (karaCombo % 10);
                Gui.RoundRect(new Rect(mrect.x + k * 12, mrect.yMax + 8, 9, 9),
                    on ? (big ? gold : cyan) : new Color(1, 1, 1, 0.15f), 3);
            }
            // The combo text turns to the accent colour from 10 notes on.
            Gui.Text(new Rect(leftX - 280, mrect.yMax + 22, 280, 26), "combo " + karaCombo,
                20, karaCombo >= 10 ? Gui.Accent : Color.white, TextAnchor.UpperRight, 2);

            // The live board sits to the right of the lane, 196 px above the hit line.
            DrawKaraLiveBoard(rightX, kHitY - 196);
            Gui.Text(new Rect(rightX, kHitY - HeroRaidDrop, 340, SvmFogCell),
                KaraokeChart.SongNames[karaSong] + "  ·  " + KaraokeChart.DiffNames[karaDiff],
                16, new Color(1, 1, 1, 0.75f), TextAnchor.UpperLeft, 2);
            DrawKaraStars(new Rect(rightX, kHitY - 132, 92, FarCell),
                KaraokeChart.Stars(karaSong), 0.9f);

            // Barra de progresso da música (topo da pista, rosa).
            float dur = (karaAudio != null && karaAudio.clip != null)
                ? karaAudio.clip.length : 120f;
            // The progress bar spans the lane's width at the horizon; with no audio clip the song
            // is treated as 120 s long.
            float pw = kNearW * KScale(1f);
            Gui.Bar(new Rect(kCx - pw / 2f, nearY - AltarTopR, pw, 6),
                Mathf.Clamp01(song / dur), pink, null);

            // Veredito da última tocada e marco de sequência.
            float jt = now - karaJudgeT;
            // The last verdict stays 0.5 s, fading linearly and drifting upward.
            if (jt < 0.5f)
            {
                // Verdict codes 3, 2 and 1 map to the three hit words; any other value shows the
                // miss word.
                string word = karaJudgeLast == 3 ? "PERFEITO!"
                    : karaJudgeLast == 2 ? "ÓTIMO" : karaJudgeLast == 1 ? "BOM" : "ERROU";
                Color wc = karaJudgeLast == 3 ? Gui.Accent
                    : karaJudgeLast == 2 ? new Color(0.5f, 1f, 0.6f)
                    : karaJudgeLast == 1 ? new Color(0.6f, RiftClose, 1f) : new Color(1f, 0.4f, 0.35f);
                wc.a = 1f - jt / 0.5f;
                // Only a perfect hit pops: its size drops from TrSpeed + 10 to TrSpeed over the
                // first 1/6 s.
                int sz = karaJudgeLast == 3 ? Mathf.RoundToInt(TrSpeed + 10 * Mathf.Max(0f, 1f - jt * 6f)) : AscMax;
                Gui.Text(new Rect(kCx - 200, KY(NarrIn) - jt * CorruptDonutOuter, 400, 46), word, sz,
                    wc, TextAnchor.MiddleCenter, 3);
            }
            float mt = now - kMilestoneT;
            // A milestone shows for 1.2 s: it fades in over 0.15 s, holds, then fades out from 0.8
            // s to 1.2 s. Its scale starts at 1.5 and reaches 1 at 0.25 s.
            if (mt < 1.2f && kMilestone > 0)
            {
                float fade = mt < 0.15f ? mt / 0.15f : 1f - Mathf.Clamp01((mt - 0.8f) / 0.4f);
                float grow = 1f + Mathf.Max(0, 0.25f - mt) * 2f;
                // Colour tiers: 50 or more notes, 25 or more, and the rest.
                var c = kMilestone >= 50 ? gold : kMilestone >= 25
                    ? VoxelFactory.Hex("c46aff") : cyan;
                c.a = fade;
                Gui.Text(new Rect(kCx - 300, KY(0.75f) - 30, ReviveWait, 60),
                    kMilestone + " NOTAS EM SEQUÊNCIA!", Mathf.RoundToInt(32 * grow), c,
                    TextAnchor.MiddleCenter, 3);
            }

            // Contagem antes do primeiro compasso.
            if (song < 0f)
            {
                // Song time is negative before the first bar. At song = -2.3, left = 3 and frac =
                // 1 - 0.3 = 0.7; only 3, 2 and 1 are shown.
                int left = Mathf.CeilToInt(-song);
                float frac = 1f - Mathf.Repeat(-song, 1f);
                if (left > 0 && left <= 3)
                    Gui.Text(new Rect(kCx - 200, KY(0.55f) - 60, 400, 120), left.ToString(),
                        Mathf.RoundToInt(EgAnimR + frac * CorruptDonutOuter), new Color(1, 1, 1, 1 - frac * 0.6f),
                        TextAnchor.MiddleCenter, 3);
            }

            // Stop stops the song, sends ShareKaraoke(4) and switches to the results view.
            if (Gui.Button(new Rect(rightX, kHitY - CorruptDonutOuter, 140, CorruptCrossL), "Parar", Gui.PanelLight, 16))
            {
                StopKaraokeSong();
                ShareKaraoke(4);
                karaResults = true;
            }
        }

        // ------------------------------------------------------------------
        // Itens no chão.
        // ------------------------------------------------------------------
        static Material[] beamMats;
        /// <summary>
        /// On the first call, builds one transparent material per rarity colour and shares them
        /// across instances. It uses the unlit base shader if Sprites/Default isn't found, and
        /// queue 3100 draws after Unity's default transparent queue of 3000.
        /// </summary>
        static Material BeamMat(Rarity r)
        {
            if (beamMats == null)
            {
                beamMats = new Material[RarityInfo.Colors.Length];
                var sh = Shader.Find("Sprites/Default");
                for (int k = 0; k < beamMats.Length; k++)
                {
                    var c = RarityInfo.Colors[k];
                    beamMats[k] = new Material(sh != null ? sh : VoxelFactory.UnlitBase.shader)
                        { renderQueue = 3100 };
                    beamMats[k].color = new Color(c.r, c.g, c.b, NarrOut);
                }
            }
            // Out-of-range rarity values are clamped to the last material instead of indexing past
            // the array.
            return beamMats[Mathf.Clamp((byte)r, 0, beamMats.Length - 1)];
        }

        /// <summary>
        /// Null items are ignored; with no player object the item goes straight to GiveItem and
        /// nothing is placed on the ground.
        /// </summary>
        void DropItem(Item it, Vector3 pos)
        {
            if (it == null) return;
            if (player == null) { GiveItem(it, pos, false); return; }
            // O loot cai num piso livre — nunca dentro de parede ou obstáculo.
            Vector3 at = FreeLootSpot(pos);
            var col = RarityInfo.Colors[(byte)it.rarity];
            var drop = SpawnLoot(it, at, pos + Vector3.up * 1.2f);
            // Drop ids come from a counter that only increments.
            drop.id = ++lootSeq;
            groundLoot.Add(drop);
            using (NetSync.Local())
            {
                // Only Rare and above burst, with 2 more particles per rarity step.
                if ((byte)it.rarity >= (byte)Rarity.Rare)
                    Fx.Burst(at + Vector3.up * 0.6f, col, 4 + (byte)it.rarity * 2, 2f, 0.05f, 0.5f);
            }
            if ((byte)it.rarity >= (byte)Rarity.Epic) Sfx.Play(Snd.Loot, 0.6f, 1.3f, 0f);
            // The new drop is broadcast with true; drops trimmed below are sent with false.
            SendLoot(drop, true);

            // Limite: o mais antigo LOCAL vira pó de reciclagem (restaura os mats na hora).
            int local = 0;
            foreach (var d in groundLoot) if (!d.remote) local++;
            // groundLoot is appended in drop order, so this walks from the oldest. Local drops are
            // removed until at most IceRaidLevel remain; the i-- after RemoveAt keeps the loop
            // from skipping the next entry.
            for (int i = 0; i < groundLoot.Count && local > IceRaidLevel; i++)
            {
                var old = groundLoot[i];
                if (old.remote) continue;
                groundLoot.RemoveAt(i); i--; local--;
                // Each trimmed drop is converted to salvage dust in Save.mats at once, then
                // broadcast as removed and its object destroyed.
                Save.mats[PFine] += SalvageDustFor(old.item);
                SendLoot(old, false);
                if (old.root != null) Destroy(old.root.gameObject);
            }
        }

        // Piso onde o loot pode cair: nunca sob o mapa (fora do mundo), nunca na parede.
        Vector3 LootGround(Vector3 pos, float x, float z)
        {
            // In the sky the floor is a fixed 170; in the overworld it comes from gen.Ground; in a
            // dungeon the original height is kept.
            var p = new Vector3(x, pos.y, z);
            p.y = inSky ? 170f : (gen != null && !inDungeon ? gen.Ground(p.x, p.z) : pos.y);
            if (inDungeon) p.y = pos.y; // dungeon é totalmente fechada: fica por perto
            // A NaN height, or one more than 6 units from the original, falls back to the original
            // height so loot doesn't land off the map.
            if (float.IsNaN(p.y) || Mathf.Abs(p.y - pos.y) > 6) p.y = pos.y;
            return p;
        }

        // O ponto está ocupado por parede/viga/obstáculo?
        bool LootBlocked(Vector3 p)
        {
            // In the overworld, a non-walkable generator cell under the floored x/z blocks the
            // spot before any physics query runs.
            if (!inSky && !inDungeon && gen != null && !gen.Walkable(
                Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.z))) return true;
            // The capsule runs from NarrIn to 1.4 above the point with radius 0.42 on all layers,
            // ignoring triggers. The hit count is limited by the size of the shared lootHits
            // buffer.
            int n = Physics.OverlapCapsuleNonAlloc(p + Vector3.up * NarrIn,
                p + Vector3.up * 1.4f, 0.42f, lootHits, -1, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = lootHits[i];
                // Character controllers and colliders under a Fighter don't count as obstacles;
                // any other solid collider blocks the spot.
                if (c == null || c is CharacterController) continue;
                if (c.GetComponentInParent<Fighter>() != null) continue;
                return true;
            }
            return false;
        }
    }
}
