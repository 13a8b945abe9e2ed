/*
 * Runs the party-mode minigames. MgControl turns a seat's input into its arena position, adding
 * dash, knockback, spacing from other seats and arena bounds. UpdateMgVisuals maps the seat and
 * object state onto pawns, blocks, crystals, tiles, the zone and the bomb each frame. The host
 * methods, chosen by mgId in HostMgInit and HostMgTick, decide spawns, hits, pickups, pushes, bomb
 * passes and eliminations, and report each decision through Emit. BotMg returns a direction and
 * dash flag, the same pair MgControl takes as input. Positions travel as integers scaled by 100,
 * and durations as milliseconds.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>パーティーモード ミニゲーム制御。
    /// 移動は各端末が自機を動かし位置を放送（入力遅延なし）、ホストが勝敗を権威処理。</summary>
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        private void MgControl(PSeat s, int i, float dt, Vector2 input, bool dash)
        {
            // The timers count down before the early return, so a seat that is out or falling
            // still sees its cooldowns run out.
            s.dashCd -= dt; s.dashT -= dt; s.hitCd -= dt;
            // A seat that is out or falling takes no input and clears its flags, so Dashing reads
            // false for it and HostPushes skips it.
            if (s.mout || s.falling) { s.mflags = 0; return; }
            // In mgId 4 the seat holding the bomb moves 14% faster.
            float speed = MgSpeed * (mgId == 4 && i == bombHolder ? 1.14f : 1f);
            Vector3 target = new Vector3(input.x, 0f, input.y) * speed;
            // Velocity eases toward the target at 45 units per second squared, so going from rest
            // to a speed of 9 takes 0.2 s.
            s.mv = Vector3.MoveTowards(s.mv, target, dt * 45f);
            if (dash && s.dashCd <= 0f)
            {
                // The dash follows the stick when it is pushed past length 0.1, and otherwise
                // follows the facing in myaw.
                Vector3 dd = input.sqrMagnitude > 0.01f ? new Vector3(input.x, 0f, input.y).normalized
                    : Quaternion.Euler(0f, s.myaw, 0f) * Vector3.forward;
                // The dash impulse goes into the knockback term, which decays at 26 per second
                // below. An impulse of 11 fades out in about 0.42 s.
                s.kb += dd * 11f;
                // dashT sets the 0.25 s window that bit 0 of mflags reports. dashCd spaces dashes
                // 1.1 s apart.
                s.dashCd = 1.1f; s.dashT = 0.25f;
                if (s.pawn != null) Fx.Burst(s.pawn.root.position + Vector3.up * 0.4f, Color.white, 6, 3f, 0.1f, 0.3f);
                Sfx.Play(Snd.Sprint, 0.35f, 1.1f, 0.06f);
            }
            // The sum is taken before kb decays, so the frame that starts a dash moves with the
            // full impulse.
            Vector3 all = s.mv + s.kb;
            s.kb = Vector3.MoveTowards(s.kb, Vector3.zero, dt * 26f);
            Vector3 np = s.mp + all * dt;
            // 選手同士が重なりすぎない
            for (int j = 0; j < seatCount; j++)
            {
                if (j == i) continue;
                PSeat o = seats[j];
                if (o.mout || o.falling) continue;
                // np is pushed out to 0.9 from each other seat's last position, one seat at a
                // time. A later push can move it back into a seat that was resolved earlier.
                float ox = np.x - o.mp.x, oz = np.z - o.mp.z;
                float d2 = ox * ox + oz * oz, minD = 0.9f;
                if (d2 < minD * minD)
                {
                    float d = Mathf.Sqrt(d2);
                    // When two seats coincide, a direction is built from the index difference so
                    // they separate in opposite x directions. For i=2 and j=0, ox is 0.2 and oz is
                    // 0.05.
                    if (d < 0.001f) { ox = (i - j) * 0.1f; oz = 0.05f; d = Mathf.Sqrt(ox * ox + oz * oz); }
                    np.x = o.mp.x + ox / d * minD; np.z = o.mp.z + oz / d * minD;
                }
            }
            // A square arena clamps to ±mgHalf. A round arena lets a seat reach mgRadius+1.5,
            // which is past the mgRadius+0.25 ring-out test in HostKing, and scales the position
            // back along its radius beyond that.
            if (!mgRound) { np.x = Mathf.Clamp(np.x, -mgHalf, mgHalf); np.z = Mathf.Clamp(np.z, -mgHalf, mgHalf); }
            else { float rr = Mathf.Sqrt(np.x * np.x + np.z * np.z); if (rr > mgRadius + 1.5f) { np.x *= (mgRadius + 1.5f) / rr; np.z *= (mgRadius + 1.5f) / rr; } }
            np.y = 0f;
            s.mp = np;
            // Facing updates only above a speed of about 0.45, so a seat that stops keeps its last
            // yaw.
            if (all.sqrMagnitude > 0.2f) s.myaw = Mathf.Atan2(all.x, all.z) * Mathf.Rad2Deg;
            // Bit 0 of mflags is the dash flag that Dashing reads. All other bits are cleared
            // every call.
            s.mflags = (byte)(s.dashT > 0f ? 1 : 0);
        }

        /// <summary>
        /// Returns true during the 0.25 s after MgControl starts a dash.
        /// </summary>
        private bool Dashing(PSeat s) { return (s.mflags & 1) != 0; }

        // ================= 見た目 =================
        private void UpdateMgVisuals(float dt, bool play)
        {
            // Called every frame. play controls whether game timers advance here: the bomb fuse
            // and colorStateT.
            float now = Time.time;
            // 選手
            for (int i = 0; i < seatCount; i++)
            {
                PSeat s = seats[i];
                PartyPawn pw = s.pawn;
                if (pw == null || pw.root == null) continue;
                // hideT delays hiding a pawn. The visibility check below then skips it from the
                // next frame on.
                if (s.hideT > 0f) { s.hideT -= dt; if (s.hideT <= 0f) pw.SetVisible(false); }
                if (!pw.Visible) continue;
                // The position before this frame's move is kept so a remote seat's speed can be
                // estimated from its displacement.
                Vector3 before = pw.root.position;
                // 落下中はゲーム座標を信用しない（落ちた後の隠し要求と食い違わせない）
                if (s.falling)
                {
                    // Gravity of 24 accelerates the pawn downward. Starting from rest, it reaches
                    // y=-16 and is hidden after about 1.15 s.
                    s.fallV += 24f * dt;
                    s.vis.y -= s.fallV * dt;
                    if (s.vis.y < -16f) pw.SetVisible(false);
                }
                else
                {
                    Vector3 tgt = ArenaOrigin + s.mp;
                    // Remote seats close a fixed share of the gap, 1-exp(-14·dt), which does not
                    // depend on frame rate. At 60 fps that is about 21% per frame.
                    if (IsLocalControlled(i)) s.vis = tgt; // 自機は位置/速度とも遅延ゼロ
                    else s.vis = Vector3.Lerp(s.vis, tgt, 1f - Mathf.Exp(-dt * 14f));
                }
                pw.root.position = s.vis;
                if (st == PSt.MgPlay || st == PSt.MgCount)
                {
                    // A local seat's speed is its real velocity. A remote seat's speed is visual
                    // displacement divided by dt, with dt guarded against zero.
                    float targetSpeed = IsLocalControlled(i) ? new Vector3(s.mv.x + s.kb.x, 0, s.mv.z + s.kb.z).magnitude
                        : (dt > 1e-4f ? new Vector3(s.vis.x - before.x, 0, s.vis.z - before.z).magnitude / dt : 0f);
                    // 緩やかに追従
                    pw.moveSpeed = Mathf.Lerp(pw.moveSpeed, Mathf.Min(targetSpeed, 9f), 1f - Mathf.Exp(-dt * 10f));
                    pw.yaw = s.myaw;
                }
                else pw.moveSpeed = 0f;
            }
            // 弾・ブロック・アイテム
            for (int i = 0; i < mgObjs.Count; i++)
            {
                MgObj o = mgObjs[i];
                if (!o.live || o.tr == null) continue;
                float age = now - o.t0;
                if (o.kind == 0) // 落下ブロック
                {
                    // f² makes the block fall faster as it drops. Halfway through BlockFall it is
                    // at 15-14.15·0.25, or about 11.46.
                    float f = Mathf.Clamp01(age / BlockFall);
                    o.tr.localPosition = new Vector3(o.p.x, Mathf.Lerp(15f, 0.85f, f * f), o.p.z);
                    if (o.shadow != null)
                    {
                        o.shadow.localPosition = new Vector3(o.p.x, 0.03f, o.p.z);
                        // The shadow grows linearly from 0.6 to 1.8, which shows where and when
                        // the block will land.
                        float sc = Mathf.Lerp(0.6f, 1.8f, f);
                        o.shadow.localScale = new Vector3(sc, 0.02f, sc);
                        if (!o.shadow.gameObject.activeSelf) o.shadow.gameObject.SetActive(true);
                    }
                    // landed makes the landing effects play once per block.
                    if (!o.landed && age >= BlockFall)
                    {
                        o.landed = true;
                        Fx.Burst(ArenaOrigin + o.p + Vector3.up * 0.3f, Hex("d8cfe8"), 12, 6f, 0.16f, 0.5f);
                        Fx.Shake(0.12f, 0.1f);
                        Sfx.Play(Snd.HeavyHit, 0.4f, 1.1f + UnityEngine.Random.Range(0f, 0.2f), 0.06f);
                    }
                    // The block stays 0.45 s after landing, then is deactivated and marked not
                    // live. Its entry stays in mgObjs.
                    if (age > BlockFall + 0.45f) { o.live = false; o.tr.gameObject.SetActive(false); if (o.shadow != null) o.shadow.gameObject.SetActive(false); }
                }
                else // クリスタル（回転しながら上下）
                {
                    // Crystals bob ±0.12 around 0.55. id offsets the phase and spin so the
                    // crystals do not move in sync.
                    o.tr.localPosition = new Vector3(o.p.x, 0.55f + Mathf.Sin(now * 3f + o.id) * 0.12f, o.p.z);
                    o.tr.localRotation = Quaternion.Euler(45f, now * 90f + o.id * 20f, 45f);
                }
            }
            // 床
            if (tiles != null)
            {
                for (int t = 0; t < tiles.Length; t++)
                {
                    Transform tr = tiles[t];
                    if (tr == null) continue;
                    Vector3 lp = tr.localPosition;
                    float baseY = -0.25f;
                    if (mgId == 1)
                    {
                        // In mgId 1, state 1 shakes the tile in place. State 2 drops it at
                        // 6+18·(now-tileT[t]) per second, so its speed grows until it is hidden
                        // below -14.
                        if (tileState[t] == 1) lp.y = baseY + Mathf.Sin(now * 40f + t) * 0.03f;
                        else if (tileState[t] == 2) { lp.y -= (6f + (now - tileT[t]) * 18f) * dt; if (lp.y < -14f && tr.gameObject.activeSelf) tr.gameObject.SetActive(false); }
                        else lp.y = baseY;
                    }
                    else if (mgId == 5)
                    {
                        // In mgId 5, after the drop, tiles of any other color sink to -9 at 22 per
                        // second and rise back at 14 per second. They are hidden below -8.5.
                        bool sink = colorDropped && colorTarget >= 0 && tileColor[t] != colorTarget;
                        float target = sink ? -9f : baseY;
                        lp.y = Mathf.MoveTowards(lp.y, target, dt * (sink ? 22f : 14f));
                        bool vis = lp.y > -8.5f;
                        if (tr.gameObject.activeSelf != vis) tr.gameObject.SetActive(vis);
                    }
                    tr.localPosition = lp;
                }
            }
            // colorStateT advances only here. HostColors and BotMg time their color-round steps
            // from it.
            if (mgId == 5 && play) colorStateT += dt;
            // 結界
            if (zoneT != null)
            {
                // The zone visual eases toward the host's zonePos at a rate of 6.
                zoneVis = Vector3.Lerp(zoneVis, zonePos, 1f - Mathf.Exp(-dt * 6f));
                zoneT.localPosition = new Vector3(zoneVis.x, 0.06f, zoneVis.z);
                zoneT.localRotation = Quaternion.Euler(0f, now * 40f, 0f);
            }
            // 爆弾
            if (bombT != null)
            {
                // The bomb is shown only in MgPlay and only while a valid holder's pawn is
                // visible.
                bool show = bombHolder >= 0 && ValidSeat(bombHolder) && seats[bombHolder].pawn != null
                    && seats[bombHolder].pawn.Visible && st == PSt.MgPlay;
                if (bombT.gameObject.activeSelf != show) bombT.gameObject.SetActive(show);
                if (show)
                {
                    // The fuse burns only here, during play. HostBomb explodes the bomb when
                    // bombFuse reaches 0. Below 2 s the pulse speeds up from 7 to 18.
                    if (play) bombFuse -= dt;
                    float pulse = 1f + Mathf.Abs(Mathf.Sin(now * (bombFuse < 2f ? 18f : 7f))) * 0.18f;
                    bombT.position = seats[bombHolder].pawn.root.position + Vector3.up * 2.75f;
                    bombT.localScale = Vector3.one * pulse;
                }
            }
        }

        // ================= ホスト権威ロジック =================
        private void HostMgInit()
        {
            // Per-mode setup: mgId 2 places the first zone, mgId 3 seeds six crystals and mgId 5
            // starts the first color round. Other modes need no setup.
            switch (mgId)
            {
                case 2: HostMoveZone(); break;
                case 3:
                    for (int i = 0; i < 6; i++) HostSpawnCrystal();
                    break;
                case 5: HostNextColor(); break;
            }
        }

        private void HostMgTick(float dt)
        {
            // Each mode's host step runs before the end check, so eliminations emitted in this
            // tick count toward the one-or-fewer-remaining test.
            switch (mgId)
            {
                case 0: HostBlocks(dt); break;
                case 1: HostFloor(dt); break;
                case 2: HostKing(dt); break;
                case 3: HostCrystals(dt); break;
                case 4: HostBomb(dt); break;
                case 5: HostColors(); break;
            }
            // Once mgEnded is set, the finish check does not run again.
            if (mgEnded) return;
            bool doneByTime = mgClock >= mgDurNow;
            // Modes marked in MgElim also end early when AliveCount drops to 1 or 0.
            if (MgElim[mgId] && AliveCount() <= 1) doneByTime = true;
            if (doneByTime) HostMgFinish();
        }

        private Vector3 RandomArenaPoint(float margin)
        {
            // In a round arena the square root of the uniform draw spreads points evenly by area,
            // not bunched at the center. margin is kept from the edge in both shapes.
            if (mgRound)
            {
                float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                float r = Mathf.Sqrt((float)rng.NextDouble()) * (mgRadius - margin);
                return new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
            }
            float h = mgHalf - margin;
            return new Vector3(Mathf.Lerp(-h, h, (float)rng.NextDouble()), 0f, Mathf.Lerp(-h, h, (float)rng.NextDouble()));
        }

        private int RandomAlive()
        {
            // Picks uniformly among seats not marked mout by counting pick down. With seat 1 out
            // and pick=1, seats 0, 2 and 3 are counted and 2 is returned. Returns -1 when none
            // remain.
            int n = AliveCount();
            if (n <= 0) return -1;
            int pick = rng.Next(n);
            for (int i = 0; i < seatCount; i++) { if (seats[i].mout) continue; if (pick-- == 0) return i; }
            return -1;
        }

        private void HostBlocks(float dt)
        {
            // The spawn interval shrinks from 0.5 to 0.15 over the game, times 1.25 for three
            // seats or fewer. At half time it is 0.325, or about 0.406 with three seats.
            mgSpawnT -= dt;
            if (mgSpawnT <= 0f)
            {
                float prog = Mathf.Clamp01(mgClock / mgDurNow);
                mgSpawnT = Mathf.Lerp(0.5f, 0.15f, prog) * (seatCount <= 3 ? 1.25f : 1f);
                Vector3 p;
                int h = RandomAlive();
                // 55% of blocks are aimed within ±1.6 of a random remaining seat. The rest land
                // anywhere at least 0.6 inside the edge. Both kinds are then clamped 0.4 inside
                // the walls.
                if (h >= 0 && rng.Next(100) < 55)
                    p = seats[h].mp + new Vector3(Mathf.Lerp(-1.6f, 1.6f, (float)rng.NextDouble()), 0f, Mathf.Lerp(-1.6f, 1.6f, (float)rng.NextDouble()));
                else p = RandomArenaPoint(0.6f);
                p.x = Mathf.Clamp(p.x, -mgHalf + 0.4f, mgHalf - 0.4f);
                p.z = Mathf.Clamp(p.z, -mgHalf + 0.4f, mgHalf - 0.4f);
                // The position goes out in hundredths, with the next value of mgObjSeq as the
                // object id.
                Emit(M.MgObjSpawn, 0, 0, Mathf.RoundToInt(p.x * 100f), Mathf.RoundToInt(p.z * 100f), ++mgObjSeq);
            }
            // 着弾判定
            float now = Time.time;
            for (int i = 0; i < mgObjs.Count; i++)
            {
                MgObj o = mgObjs[i];
                // Each block is checked once, when its fall time has passed. Any remaining seat
                // inside a 1.1 half-width square around it at that moment is eliminated.
                if (!o.live || o.kind != 0 || o.hit || now - o.t0 < BlockFall) continue;
                o.hit = true;
                for (int s = 0; s < seatCount; s++)
                {
                    PSeat se = seats[s];
                    if (se.mout) continue;
                    if (Mathf.Abs(se.mp.x - o.p.x) < 1.1f && Mathf.Abs(se.mp.z - o.p.z) < 1.1f)
                        Emit(M.MgElim, s, 0, 0, 0, 0);
                }
            }
        }

        private int TileAt(Vector3 p)
        {
            // tileStart is the center of the first tile, so the grid edge is half a tile before
            // it. With tileStart -5 and tileSize 2, x=-4.5 gives gx=floor(1.5/2)=0. Returns
            // gx+gz·tileGrid, or -1 off the grid or without tiles.
            if (tiles == null) return -1;
            float start = tileStart - tileSize / 2f;
            int gx = Mathf.FloorToInt((p.x - start) / tileSize);
            int gz = Mathf.FloorToInt((p.z - start) / tileSize);
            if (gx < 0 || gz < 0 || gx >= tileGrid || gz >= tileGrid) return -1;
            return gx + gz * tileGrid;
        }

        private void HostFloor(float dt)
        {
            // tileT is compared with Time.time here, so it is expected to hold Time.time stamps.
            // Tiles that stay in state 1 for 0.8 s get MgExt subtype 2.
            float now = Time.time;
            for (int i = 0; i < seatCount; i++)
            {
                PSeat s = seats[i];
                if (s.mout) continue;
                int t = TileAt(s.mp);
                // Leaving the grid or standing on a state-2 tile eliminates the seat. Standing on
                // a state-0 tile emits MgExt subtype 1 for it every tick until its state changes.
                if (t < 0) { Emit(M.MgElim, i, 1, 0, 0, 0); continue; } // タイル外に出た
                if (tileState[t] == 2) Emit(M.MgElim, i, 1, 0, 0, 0);
                else if (tileState[t] == 0) Emit(M.MgExt, 1, 0, t, 0, 0);
            }
            // 崩落
            for (int t = 0; t < tileState.Length; t++)
                if (tileState[t] == 1 && now - tileT[t] >= 0.8f) Emit(M.MgExt, 2, 0, t);
            // 高速化
            if (mgClock > 10f)
            {
                // After 10 s, extra tiles are triggered at random, at intervals falling from 0.5
                // to 0.2 over the next 30 s. At mgClock 25 the interval is 0.35.
                mgSpawnT -= dt;
                if (mgSpawnT <= 0f)
                {
                    mgSpawnT = Mathf.Lerp(0.5f, 0.2f, Mathf.Clamp01((mgClock - 10f) / 30f));
                    for (int n = 0; n < 10; n++)
                    {
                        // Up to ten random draws look for an intact tile. If none is found, no
                        // tile is triggered this time.
                        int t = rng.Next(tileState.Length);
                        if (tileState[t] == 0) { Emit(M.MgExt, 1, 0, t); break; }
                    }
                }
            }
        }

        private void HostMoveZone()
        {
            // Up to ten tries look for a point at least 3 from the current zone (squared distance
            // 9), 3 inside the edge. If none succeeds, the last try is used. The zone moves again
            // after 6 s.
            Vector3 p = zonePos;
            for (int n = 0; n < 10; n++)
            {
                p = RandomArenaPoint(3f);
                if ((p - zonePos).sqrMagnitude > 9f) break;
            }
            zoneMoveT = 6f;
            Emit(M.MgZone, 0, 0, Mathf.RoundToInt(p.x * 100f), Mathf.RoundToInt(p.z * 100f));
        }

        private void HostKing(float dt)
        {
            zoneMoveT -= dt;
            if (zoneMoveT <= 0f) HostMoveZone();
            for (int i = 0; i < seatCount; i++)
            {
                PSeat s = seats[i];
                // A falling seat counts respawnT down. Once it runs out, a respawn point 5 inside
                // the edge is emitted on each tick while the seat is still falling.
                if (s.falling)
                {
                    s.respawnT -= dt;
                    if (s.respawnT <= 0f)
                    {
                        Vector3 p = RandomArenaPoint(5f);
                        Emit(M.MgRespawn, i, 0, Mathf.RoundToInt(p.x * 100f), Mathf.RoundToInt(p.z * 100f));
                    }
                    continue;
                }
                // Ring-out happens beyond mgRadius+0.25. respawnT is set after the emit, which
                // gives 1.8 s before a respawn is requested.
                if (s.mp.x * s.mp.x + s.mp.z * s.mp.z > (mgRadius + 0.25f) * (mgRadius + 0.25f))
                { Emit(M.MgRingOut, i, 0, 0, 0, 0); s.respawnT = 1.8f; continue; }
                float dx = s.mp.x - zonePos.x, dz = s.mp.z - zonePos.z;
                // 5.29 is 2.3 squared. Time inside the zone accumulates, and the score is tenths
                // of a second: 4.37 s gives 43.
                if (dx * dx + dz * dz < 5.29f)
                {
                    s.kingAcc += dt;
                    s.mscore = Mathf.FloorToInt(s.kingAcc * 10f);
                }
            }
            HostPushes();
        }

        private void HostPushes()
        {
            // Each dashing seat pushes every other active seat within 1.25, away from the dasher.
            // hitCd of 0.5 s stops one dash from hitting the same seat repeatedly. hitCd is
            // counted down in MgControl.
            for (int a = 0; a < seatCount; a++)
            {
                PSeat sa = seats[a];
                if (sa.mout || sa.falling || !Dashing(sa)) continue;
                for (int b = 0; b < seatCount; b++)
                {
                    if (b == a) continue;
                    PSeat se = seats[b];
                    if (se.mout || se.falling || se.hitCd > 0f) continue;
                    float dx = se.mp.x - sa.mp.x, dz = se.mp.z - sa.mp.z;
                    if (dx * dx + dz * dz > 1.25f * 1.25f) continue;
                    // The 0.05 floor prevents division by zero. For seats at exactly the same
                    // point, the push direction comes out as zero.
                    float d = Mathf.Max(0.05f, Mathf.Sqrt(dx * dx + dz * dz));
                    se.hitCd = 0.5f;
                    Emit(M.MgPush, b, 0, Mathf.RoundToInt(dx / d * 1150f), Mathf.RoundToInt(dz / d * 1150f));
                }
            }
        }

        private void HostSpawnCrystal()
        {
            Vector3 p = RandomArenaPoint(0.8f);
            // A crystal is worth 3 with a 12% chance and 1 otherwise. The value goes in the second
            // argument, and kind 1 marks it as a crystal.
            int val = rng.Next(100) < 12 ? 3 : 1;
            Emit(M.MgObjSpawn, 1, val, Mathf.RoundToInt(p.x * 100f), Mathf.RoundToInt(p.z * 100f), ++mgObjSeq);
        }

        private void HostCrystals(float dt)
        {
            int alive = 0;
            // At most 10 live crystals are kept, with a new one spawned every 0.35 s while below
            // that count.
            for (int i = 0; i < mgObjs.Count; i++) if (mgObjs[i].live && mgObjs[i].kind == 1) alive++;
            mgSpawnT -= dt;
            if (mgSpawnT <= 0f && alive < 10) { mgSpawnT = 0.35f; HostSpawnCrystal(); }
            for (int k = 0; k < mgObjs.Count; k++)
            {
                MgObj o = mgObjs[k];
                if (!o.live || o.kind != 1) continue;
                // The nearest remaining seat within 0.95 claims the crystal. The strict comparison
                // gives ties to the lower index. MgPick is emitted on each tick while the crystal
                // stays live.
                int pick = -1; float best = 0.95f * 0.95f;
                for (int s = 0; s < seatCount; s++)
                {
                    PSeat se = seats[s];
                    if (se.mout) continue;
                    float dx = se.mp.x - o.p.x, dz = se.mp.z - o.p.z, d = dx * dx + dz * dz;
                    if (d < best) { best = d; pick = s; }
                }
                if (pick >= 0) Emit(M.MgPick, pick, 0, 0, 0, o.id);
            }
        }

        private void HostBomb(float dt)
        {
            // With no holder, once the gap has passed and at least two seats remain, a random seat
            // gets the bomb.
            if (bombHolder < 0)
            {
                bombGapT -= dt;
                if (bombGapT <= 0f && AliveCount() >= 2)
                {
                    int h = RandomAlive();
                    // The conditional binds as bombFirst ? 9 : (6+rand·2.5). The first fuse is 9 s
                    // and later fuses are 6 to 8.5 s, sent in milliseconds.
                    float fuse = bombFirst ? 9f : 6f + (float)rng.NextDouble() * 2.5f;
                    bombFirst = false;
                    // The pass cooldown stops the new holder from handing the bomb straight back.
                    bombPassCd = 0.8f;
                    Emit(M.MgBomb, h, 0, 0, 0, Mathf.RoundToInt(fuse * 1000f));
                }
                HostPushes();
                return;
            }
            bombPassCd -= dt;
            PSeat ho = seats[bombHolder];
            // If the holder was eliminated, 255 clears the holder and a 0.8 s gap follows before a
            // new bomb.
            if (ho.mout) { Emit(M.MgBomb, 255, 0, 0, 0, 0); bombGapT = 0.8f; return; }
            // 引き渡し
            if (bombPassCd <= 0f)
            {
                // The bomb passes to the nearest remaining seat within 1.05. The fuse carries
                // over, with at least 0.5 s: 0.2 s left becomes 500 ms.
                int other = -1; float best = 1.05f * 1.05f;
                for (int s = 0; s < seatCount; s++)
                {
                    if (s == bombHolder) continue;
                    PSeat se = seats[s];
                    if (se.mout) continue;
                    float dx = se.mp.x - ho.mp.x, dz = se.mp.z - ho.mp.z, d = dx * dx + dz * dz;
                    if (d < best) { best = d; other = s; }
                }
                if (other >= 0)
                {
                    bombPassCd = 0.75f;
                    Emit(M.MgBomb, other, 0, 0, 0, Mathf.RoundToInt(Mathf.Max(0.5f, bombFuse) * 1000f));
                    return;
                }
            }
            // The pass check runs first, so a pass in the same tick avoids the explosion. h is
            // copied before the clearing message, so the elimination names the seat that held the
            // bomb.
            if (bombFuse <= 0f)
            {
                int h = bombHolder;
                Emit(M.MgBomb, 255, 0, 0, 0, 0);
                Emit(M.MgElim, h, 2, 0, 0, 0);
                bombGapT = 1.2f;
            }
            HostPushes();
        }

        private void HostNextColor()
        {
            // The tile layout comes from this seed, which is also sent in the MgColor message.
            int seed = rng.Next(1, 1000000);
            LayoutColors(seed);
            int[] cnt = new int[4];
            // Tiles are counted per color, so tileColor values must lie in 0–3.
            for (int i = 0; i < tileColor.Length; i++) cnt[tileColor[i]]++;
            int target = rng.Next(4);
            // Starting from a random color, the loop steps to the next color until one has at
            // least 4 tiles. After four steps it stops on the starting color.
            for (int g = 0; g < 4 && cnt[target] < 4; g++, target = (target + 1) % 4) { }
            // The warning time falls 0.22 s per round from 3.2 s, with a floor of 1.2 s. Round 5
            // gets 2.1 s, and round 10 would get 1.0 s, which is raised to 1.2 s.
            float warn = Mathf.Max(1.2f, 3.2f - 0.22f * colorRound);
            Emit(M.MgColor, target, colorRound + 1, Mathf.RoundToInt(warn * 1000f), 0, seed);
        }

        private void HostColors()
        {
            if (colorTarget < 0) return;
            if (!colorDropped)
            {
                // When the warning ends, the drop is emitted and each remaining seat off the grid
                // or off a target-colored tile is eliminated.
                if (colorStateT >= colorWarn)
                {
                    Emit(M.MgColorDrop, 0, colorRound); // drop
                    // 間に合わなかった人
                    for (int i = 0; i < seatCount; i++)
                    {
                        PSeat s = seats[i];
                        if (s.mout) continue;
                        int t = TileAt(s.mp);
                        if (t < 0 || tileColor[t] != colorTarget) Emit(M.MgElim, i, 1, 0, 0, 0);
                    }
                }
                return;
            }
            // A new round starts 1.5 s after the drop, as long as at least two seats remain and
            // fewer than 16 rounds have been played.
            if (colorStateT >= 1.5f && AliveCount() >= 2 && colorRound < 16) HostNextColor();
        }

        // ================= AI =================
        private void BotMg(int i, float dt, out Vector2 dir, out bool dash)
        {
            // Each mode builds a wish vector called want. It becomes a unit direction, cut to 0.6
            // when want is short (squared length under 0.6) and zero below 0.04. botT is a
            // per-seat rethink timer, and sk scales reaction time and the chance of dashing.
            PSeat s = seats[i];
            dir = Vector2.zero;
            dash = false;
            Vector3 pos = s.mp;
            s.botT -= dt;
            Vector3 want = Vector3.zero;
            float sk = s.botSkill;
            switch (mgId)
            {
                case 0: // 弾幕: 空いている所へ、迫る弾から逃げる
                    {
                        // A wander target is re-picked every 1.4–2.4 s and pulls at a quarter
                        // strength.
                        if (s.botT <= 0f) { s.botTarget = RandomArenaPoint(2f); s.botT = 1.4f + (float)rng.NextDouble(); }
                        want = (s.botTarget - pos) * 0.25f;
                        float now = Time.time;
                        for (int b = 0; b < mgObjs.Count; b++)
                        {
                            MgObj o = mgObjs[b];
                            if (!o.live || o.kind != 0 || o.landed) continue;
                            // 上手いほど早く避ける
                            if (now - o.t0 < (1f - sk) * 0.6f) continue;
                            Vector3 dd = pos - o.p; dd.y = 0f;
                            float m = dd.magnitude;
                            // The push away from a falling block grows as it gets closer than 2.4.
                            // At distance 1 the push is 1.4·2.5, or 3.5.
                            if (m < 2.4f) want += (m > 0.01f ? dd / m : Vector3.right) * (2.4f - m) * 2.5f;
                        }
                        // The dash chance is rolled every frame while the avoidance pull is
                        // strong.
                        if (want.sqrMagnitude > 4f && s.dashCd <= 0f && rng.NextDouble() < sk * 0.08f) dash = true;
                        break;
                    }
                case 1: // 灼熱の床: 近くの無事なタイルへ
                    {
                        int cur = TileAt(s.botTarget);
                        // The bot re-picks when its timer ends, when its target is off the grid or
                        // no longer intact, or when it is within about 0.45 of the target.
                        if (s.botT <= 0f || cur < 0 || tileState[cur] != 0 || (s.botTarget - pos).sqrMagnitude < 0.2f)
                        {
                            float best = float.MinValue;
                            for (int k = 0; k < 14; k++)
                            {
                                int t = rng.Next(tileState.Length);
                                if (tileState[t] != 0) continue;
                                Vector3 tp = TilePos(t);
                                // The bot samples 14 random intact tiles. Nearer tiles win, at
                                // -0.6 per unit, with up to 2 of noise, and each other seat within
                                // 2 of a tile costs 2.
                                float score = -(tp - pos).magnitude * 0.6f + (float)rng.NextDouble() * 2f;
                                for (int o = 0; o < seatCount; o++) if (o != i && !seats[o].mout && (seats[o].mp - tp).sqrMagnitude < 4f) score -= 2f;
                                if (score > best) { best = score; s.botTarget = tp; }
                            }
                            s.botT = 0.6f + (1f - sk) * 1.2f;
                        }
                        want = s.botTarget - pos;
                        break;
                    }
                case 2: // 天下: 結界の中へ
                    {
                        want = zonePos - pos;
                        float rr = Mathf.Sqrt(pos.x * pos.x + pos.z * pos.z);
                        // Within 1.6 of the ring edge, an inward pull of 4 is added.
                        if (rr > mgRadius - 1.6f) want += -pos / Mathf.Max(0.1f, rr) * 4f;
                        // 人にぶつかっていく
                        if (s.dashCd <= 0f)
                            for (int o = 0; o < seatCount; o++)
                            {
                                if (o == i || seats[o].mout || seats[o].falling) continue;
                                Vector3 dd = seats[o].mp - pos;
                                // Each nearby seat, within about 1.61, is rolled at sk·dt·3 per
                                // frame, so the dash chance per second does not depend on frame
                                // rate.
                                if (dd.sqrMagnitude < 2.6f && rng.NextDouble() < sk * dt * 3f) { want = dd; dash = true; break; }
                            }
                        break;
                    }
                case 3: // エサ集め: 一番近いクリスタルへ
                    if (s.botT <= 0f || FindObj(s.botPick) == null)
                    {
                        float best = float.MaxValue;
                        s.botPick = -1;
                        for (int k = 0; k < mgObjs.Count; k++)
                        {
                            MgObj o = mgObjs[k];
                            if (!o.live || o.kind != 1) continue;
                            // Dividing distance by value makes a 3-point crystal count as a third
                            // as far. At distance 6 it scores 2, beating a 1-point crystal at
                            // distance 3, before noise of up to 1.5-sk.
                            float sc = (o.p - pos).magnitude / o.val + (float)rng.NextDouble() * (1.5f - sk);
                            if (sc < best) { best = sc; s.botPick = o.id; s.botTarget = o.p; }
                        }
                        s.botT = 0.25f + (1f - sk) * 0.6f;
                    }
                    // With no crystal to chase, the bot heads toward the center.
                    want = s.botPick >= 0 ? s.botTarget - pos : -pos;
                    break;
                case 4: // 爆弾: 持っていなければ離れる
                    // The holder chases the nearest remaining seat to pass the bomb.
                    if (bombHolder == i)
                    {
                        int near = -1; float nd = float.MaxValue;
                        for (int o = 0; o < seatCount; o++)
                        {
                            if (o == i || seats[o].mout) continue;
                            float d = (seats[o].mp - pos).sqrMagnitude;
                            if (d < nd) { nd = d; near = o; }
                        }
                        if (near >= 0)
                        {
                            want = seats[near].mp - pos;
                            if (nd < 5f && s.dashCd <= 0f && rng.NextDouble() < sk * 0.1f) dash = true;
                        }
                    }
                    else if (bombHolder >= 0 && ValidSeat(bombHolder))
                    {
                        Vector3 away = pos - seats[bombHolder].mp; away.y = 0f;
                        float m = away.magnitude;
                        // Within 6 of the holder, the flee pull grows as 6-m.
                        if (m < 6f) want = (m > 0.01f ? away / m : Vector3.right) * (6f - m);
                        // 近ければダッシュで離れる
                        if (m < 1.8f && s.dashCd <= 0f && rng.NextDouble() < sk * 0.12f) dash = true;
                        // 端に逃げ込むのは避ける
                        if (Mathf.Abs(pos.x) > mgHalf - 1.2f || Mathf.Abs(pos.z) > mgHalf - 1.2f) want += -pos * 0.8f;
                    }
                    else want = -pos * 0.2f;
                    break;
                case 5: // 色: 指定色のタイルへ
                    // The bot waits a reaction delay of 0.3+(1-sk)·1.1 s after the round starts.
                    // It chooses its tile once per round, tracked with botRound.
                    if (colorTarget >= 0 && !colorDropped && colorStateT > 0.3f + (1f - sk) * 1.1f)
                    {
                        if (s.botRound != colorRound)
                        {
                            s.botRound = colorRound;
                            // With chance (1-sk)·0.15 the bot picks a random color, which can
                            // still be the target.
                            int col = rng.NextDouble() < (1f - sk) * 0.15f ? rng.Next(4) : colorTarget; // たまに間違える
                            float best = float.MaxValue; s.botPick = -1;
                            for (int t = 0; t < tileColor.Length; t++)
                                if (tileColor[t] == col)
                                {
                                    float d = (TilePos(t) - pos).sqrMagnitude + (float)rng.NextDouble() * 0.5f;
                                    if (d < best) { best = d; s.botPick = t; }
                                }
                        }
                        if (s.botPick >= 0) want = TilePos(s.botPick) - pos;
                    }
                    else if (!colorDropped) want = -pos * 0.15f;
                    break;
            }
            want.y = 0f;
            if (want.sqrMagnitude > 0.04f)
            {
                Vector3 d = want.normalized;
                dir = new Vector2(d.x, d.z);
                // The bot slows near its goal instead of overshooting it.
                if (want.sqrMagnitude < 0.6f) dir *= 0.6f;
            }
        }

        private Vector3 TilePos(int t)
        {
            // The reverse of TileAt: returns the center of tile t in row-major order. With
            // tileGrid 5, t=7 is column 2, row 1.
            return new Vector3(tileStart + (t % tileGrid) * tileSize, 0f, tileStart + (t / tileGrid) * tileSize);
        }

        private void DestroyArena()
        {
            // Clearing the references makes UpdateMgVisuals skip tiles, the zone and the bomb, and
            // makes TileAt return -1.
            if (mgRoot != null) Destroy(mgRoot.gameObject);
            mgRoot = null;
            mgObjs.Clear();
            tiles = null; tileR = null; tileState = null; tileColor = null; tileT = null;
            zoneT = null;
            bombT = null;
        }
    }
}
