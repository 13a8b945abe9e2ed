using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ==================== REANIMAÇÃO ====================
        void LocalRevive(bool quiet)
        {
            // Leaves the downed state: no-op unless downed with a player present. Quiet mode
            // (stage reset) gives a shorter invulnerability window of 1 instead of 2 and skips all
            // effects. Health is raised to at least 40% of max but never lowered. For example, 15
            // of 100 becomes 40, while 60 stays 60.
            if (!downed || player == null) return;
            downed = false;
            player.sitting = false;
            player.invuln = quiet ? 1f : 2f;
            player.ClearPose();
            player.hp = Mathf.Max(player.hp, player.maxHp * 0.4f);
            // Drops the local entry so HostReviveTick and DrawDowned stop treating this player as
            // downed.
            downs.Remove(myNetId);
            if (quiet) return;
            Vector3 pos = player.transform.position;
            Fx.Pillar(pos, ReviveCol, 10f, 1.4f, 0.7f);
            Fx.Ring(pos, 0.4f, ReviveCol, 30, 9f, 0.15f, 0.3f, 0.5f);
            Fx.Burst(pos + Vector3.up * 1.2f, Color.Lerp(ReviveCol, Color.white, 0.4f), 22, 7f, 0.12f, 0.7f, -1f, 0.6f, null);
            Fx.Banner("REANIMADO!", "Você voltou com 40% da vida", ReviveCol, 2.2f);
            Sfx.Play(Snd.Heal, 0.9f, 1.1f, 0f);
            Sfx.Play(Snd.LevelUp, 0.5f, 1.35f, 0f);
            // A pending chest reward takes priority. The level-up screen opens only when no chest
            // reward was shown, levels are waiting and the run is in Play.
            if (!TryPendingChestReward() && pendingLevels > 0 && st == St.Play) OpenLevelUp();
        }

        /// <summary>
        /// Ends the downed state by death after the timer ran out. The flags are cleared and the
        /// entry removed before the lethal hit, so the death is not processed as a downed player.
        /// </summary>
        void LocalExpire()
        {
            if (!downed || player == null) return;
            downed = false;
            player.sitting = false;
            player.invuln = 0f;
            downs.Remove(myNetId);
            // downExpiring is raised only for the duration of this hit; the finally block lowers
            // it even if TakeTrueDamage throws. The damage is current hp plus ten times max hp,
            // far above what remains.
            downExpiring = true;
            try
            {
                player.TakeTrueDamage(player.hp + player.maxHp * 10f, null, DownRed, false);
            }
            finally
            {
                downExpiring = false;
            }
        }

        /// <summary>
        /// The order matters here. LocalRevive removes the local entry itself, then the hold pose
        /// is cleared, and only then are every mate's entries wiped.
        /// </summary>
        void ReviveStageReset()
        {
            if (downed) LocalRevive(true);
            if (holding && player != null) player.ClearPose();
            holding = false;
            downs.Clear();
        }

        bool MateDown(SMate m)
        {
            return downs.ContainsKey(m.id);
        }

        /// <summary>
        /// A repeated down report for the same player keeps the existing entry and its timers.
        /// Zeroing downSendT makes the next HostReviveTick broadcast the list immediately.
        /// </summary>
        void HostSetDown(ulong who)
        {
            if (!downs.ContainsKey(who)) downs[who] = new DownInfo();
            downSendT = 0f;
        }

        /// <summary>
        /// Decides whether a player may act as a reviver. The local player must be alive, not a
        /// ghost and not downed. A mate must be joined, alive, have a figure and not be in downs.
        /// On false, p stays zero.
        /// </summary>
        bool ReviverPos(ulong id, out Vector3 p)
        {
            p = Vector3.zero;
            if (id == myNetId)
            {
                if (player == null || !player.IsAlive || st == St.Ghost || downed) return false;
                p = player.transform.position;
                return true;
            }
            SMate m;
            if (!mates.TryGetValue(id, out m) || !m.joined || !m.alive || m.f == null || downs.ContainsKey(id)) return false;
            p = m.pos;
            return true;
        }

        /// <summary>
        /// Looser than ReviverPos: any joined mate counts, using the figure's position when it
        /// exists and the last known m.pos otherwise.
        /// </summary>
        bool DownPos(ulong id, out Vector3 p)
        {
            p = Vector3.zero;
            if (id == myNetId)
            {
                if (player == null) return false;
                p = player.transform.position;
                return true;
            }
            SMate m;
            if (!mates.TryGetValue(id, out m) || !m.joined) return false;
            p = m.f != null ? m.f.transform.position : m.pos;
            return true;
        }

        /// <summary>
        /// Host handler for a reviver heartbeat. It rejects targets not in downs and self-revives.
        /// A current holder whose last heartbeat is under 0.6 s old keeps ownership. For example,
        /// if A held at t=10.0, B is ignored at t=10.4 but takes over at t=10.7.
        /// </summary>
        void HostHold(ulong reviver, ulong target, bool paused)
        {
            DownInfo info;
            if (!downs.TryGetValue(target, out info) || reviver == target) return;
            float now = Time.unscaledTime;
            if (info.hasReviver && info.reviver != reviver && now - info.holdT < 0.6f) return;
            Vector3 rp, dp;
            if (!ReviverPos(reviver, out rp) || !DownPos(target, out dp)) return;
            // Horizontal distance limit of 3.3 between reviver and downed player, the same limit
            // HostReviveTick re-checks every tick.
            if (Combat.Flat(rp - dp).magnitude > 3.3f) return;
            // Progress restarts only when the reviver changes. The same reviver refreshing its
            // hold keeps the accumulated seconds.
            if (!info.hasReviver || info.reviver != reviver) info.prog = 0f;
            info.hasReviver = true;
            info.reviver = reviver;
            info.paused = paused;
            info.holdT = now;
        }

        /// <summary>
        /// Only the reviver currently recorded for the target can cancel its own hold; releases
        /// naming any other player are ignored.
        /// </summary>
        void HostRelease(ulong reviver, ulong target)
        {
            DownInfo info;
            if (!downs.TryGetValue(target, out info) || !info.hasReviver || info.reviver != reviver) return;
            info.hasReviver = false;
            info.prog = 0f;
            info.paused = false;
        }

        /// <summary>
        /// Host-only simulation of all downed players, followed by throttled broadcasts of the list
        /// to clients.
        /// </summary>
        void HostReviveTick(float dt)
        {
            if (!NetHost) return;
            if (downs.Count > 0)
            {
                float now = Time.unscaledTime;
                downTmp.Clear();
                // Keys are copied first because entries are removed inside the loop, and removing
                // from a Dictionary while enumerating it throws.
                foreach (KeyValuePair<ulong, DownInfo> kv in downs) downTmp.Add(kv.Key);
                for (int i = 0; i < downTmp.Count; i++)
                {
                    ulong id = downTmp[i];
                    DownInfo info = downs[id];
                    if (id != myNetId)
                    {
                        SMate m;
                        // A downed mate who left or is no longer joined is dropped silently, with
                        // no expire message.
                        if (!mates.TryGetValue(id, out m) || !m.joined)
                        {
                            downs.Remove(id);
                            continue;
                        }
                    }
                    if (info.hasReviver)
                    {
                        Vector3 rp, dp;
                        // A hold stays valid only while heartbeats keep arriving within 0.6 s,
                        // both positions resolve and the players remain within 3.3 units. Clients
                        // resend every 0.15 s, so about four intervals can be missed before the
                        // hold lapses.
                        bool valid = now - info.holdT < 0.6f && ReviverPos(info.reviver, out rp) && DownPos(id, out dp)
                            && Combat.Flat(rp - dp).magnitude <= 3.3f;
                        if (!valid)
                        {
                            info.hasReviver = false;
                            info.prog = 0f;
                            info.paused = false;
                        }
                        else if (!info.paused)
                        {
                            // Paused holds, where the reviver was hurt recently, keep their
                            // progress but do not add to it.
                            info.prog += dt;
                        }
                        // Five seconds of unpaused holding revives. For example, prog 4.98 plus dt
                        // 0.033 gives 5.013, and the entry is removed before HostRevived
                        // broadcasts.
                        if (info.prog >= 5f)
                        {
                            downs.Remove(id);
                            HostRevived(id);
                            continue;
                        }
                    }
                    // The bleed-out timer only runs while nobody holds. A hold invalidated earlier
                    // in this same tick already counts as unheld here.
                    if (!info.hasReviver) info.left -= dt;
                    if (info.left <= 0f)
                    {
                        downs.Remove(id);
                        HostExpired(id);
                    }
                }
            }
            downSendT -= dt;
            // Sends every 0.15 s while anyone is down. downsWasSent forces one last send with an
            // empty list after the final entry disappears, so clients prune their copies, and then
            // sending stops.
            if (downSendT <= 0f && (downs.Count > 0 || downsWasSent))
            {
                downSendT = 0.15f;
                downsWasSent = downs.Count > 0;
                HostSendDowns();
            }
        }

        void HostSendDowns()
        {
            // At most 4 entries go out. The count byte is written first, and the lambda returns
            // after n entries so the written count and the entries agree.
            int n = Mathf.Min(downs.Count, 4);
            byte[] data = RoomService.Build(w =>
            {
                w.Write((byte)10);
                w.Write((byte)n);
                int written = 0;
                foreach (KeyValuePair<ulong, DownInfo> kv in downs)
                {
                    if (written++ >= n) return;
                    DownInfo info = kv.Value;
                    // Each entry is written as id, left, prog, hasReviver, reviver and paused, the
                    // exact order the client's kind 10 case reads them in.
                    w.Write(kv.Key);
                    w.Write(info.left);
                    w.Write(info.prog);
                    w.Write(info.hasReviver);
                    w.Write(info.reviver);
                    w.Write(info.paused);
                }
            });
            NetSendAll(MRevive, data, NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
        }

        /// <summary>
        /// Broadcasts kind 11 and then applies the revive on the host too, since the host is also a
        /// player who may be the one revived.
        /// </summary>
        void HostRevived(ulong id)
        {
            NetSendAll(MRevive, RoomService.Build(w =>
            {
                w.Write((byte)11);
                w.Write(id);
            }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            OnRevivedLocal(id);
        }

        /// <summary>
        /// Broadcasts kind 12. The host only acts locally when its own player expired; mates expire
        /// on their own client when the message arrives.
        /// </summary>
        void HostExpired(ulong id)
        {
            NetSendAll(MRevive, RoomService.Build(w =>
            {
                w.Write((byte)12);
                w.Write(id);
            }), NetworkDelivery.ReliableFragmentedSequenced, ulong.MaxValue);
            if (id == myNetId) LocalExpire();
        }

        /// <summary>
        /// Applies a confirmed revive on this machine. For the local player it runs the full
        /// LocalRevive with effects. For a mate it removes the entry and plays a smaller pillar,
        /// burst and sound at that mate's figure.
        /// </summary>
        void OnRevivedLocal(ulong id)
        {
            if (id == myNetId)
            {
                LocalRevive(false);
                return;
            }
            downs.Remove(id);
            SMate m;
            if (mates.TryGetValue(id, out m) && m.f != null)
            {
                Vector3 pos = m.f.transform.position;
                Fx.Pillar(pos, ReviveCol, 8f, 1.1f, 0.6f);
                Fx.Burst(pos + Vector3.up * 1.2f, ReviveCol, 16, 6f, 0.12f, 0.6f, -1f, 0.6f, null);
                Sfx.Play(Snd.Heal, 0.6f, 1.2f, 0.06f);
            }
        }

        /// <summary>
        /// Decodes revive traffic. The first byte selects the kind: 1 to 3 flow from clients to the
        /// host, and 10 to 12 from the host to clients.
        /// </summary>
        void OnRevive(ulong sender, BinaryReader r)
        {
            byte kind = r.ReadByte();
            if (NetHost)
            {
                SMate m;
                // The host only accepts messages during a run from joined mates. The downed player
                // or reviver is always the sender id, not a value read from the payload.
                if (!inRun || !mates.TryGetValue(sender, out m) || !m.joined) return;
                switch (kind)
                {
                    case 1:
                        HostSetDown(sender);
                        break;
                    case 2:
                        {
                            ulong target = r.ReadUInt64();
                            // The flag is read as hurt and passed through as HostHold's paused
                            // parameter.
                            bool hurt = r.ReadBoolean();
                            HostHold(sender, target, hurt);
                            break;
                        }
                    case 3:
                        HostRelease(sender, r.ReadUInt64());
                        break;
                }
                return;
            }
            if (!NetClient || !InRunState) return;
            switch (kind)
            {
                case 10:
                    {
                        // The count is capped at 4, matching the host's cap. downTmp is reused
                        // here to collect the ids this update contained.
                        int count = Mathf.Min((int)r.ReadByte(), 4);
                        downTmp.Clear();
                        for (int i = 0; i < count; i++)
                        {
                            ulong id = r.ReadUInt64();
                            DownInfo info;
                            if (!downs.TryGetValue(id, out info))
                            {
                                info = new DownInfo();
                                downs[id] = info;
                                SMate m;
                                // A floating text appears only the first time a mate's entry is
                                // seen, not on every update.
                                if (id != myNetId && mates.TryGetValue(id, out m) && m.f != null)
                                    Fx.Text("ALIADO CAÍDO!", m.f.transform.position + Vector3.up * 2.8f, DownRed, 1.2f, 1.6f);
                            }
                            // Incoming values are clamped to the ranges the HUD expects: 0 to 30
                            // seconds left and 0 to 5 seconds of progress.
                            info.left = Mathf.Clamp(r.ReadSingle(), 0f, 30f);
                            info.prog = Mathf.Clamp(r.ReadSingle(), 0f, 5f);
                            info.hasReviver = r.ReadBoolean();
                            info.reviver = r.ReadUInt64();
                            info.paused = r.ReadBoolean();
                            downTmp.Add(id);
                        }
                        List<ulong> stale = null;
                        foreach (KeyValuePair<ulong, DownInfo> kv in downs)
                        {
                            // Entries missing from this update are pruned, except the local
                            // player's own. That one is removed only by LocalRevive or LocalExpire
                            // through messages 11 and 12, so a list update alone never ends the
                            // local downed state.
                            if (!downTmp.Contains(kv.Key) && kv.Key != myNetId)
                            {
                                if (stale == null) stale = new List<ulong>();
                                stale.Add(kv.Key);
                            }
                        }
                        if (stale != null)
                            foreach (ulong id in stale) downs.Remove(id);
                        break;
                    }
                case 11:
                    OnRevivedLocal(r.ReadUInt64());
                    break;
                case 12:
                    {
                        ulong id = r.ReadUInt64();
                        if (id == myNetId) LocalExpire();
                        else downs.Remove(id);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs on every peer for the local player. It finds the nearest downed mate, manages the
        /// hold-F interaction, keeps the host informed and draws the hold effects.
        /// </summary>
        void UpdateReviver(float dt)
        {
            // Reviving is only possible while alive, not downed, in the Play state and not paused.
            bool can = player != null && player.IsAlive && !downed && st == St.Play && !paused;
            reviveNear = false;
            if (can && downs.Count > 0)
            {
                // Picks the nearest downed mate within ReviveRange, inclusive. It skips the local
                // player's own entry and mates without a figure. reviveNearId keeps its old value
                // when nothing is found, so readers must check reviveNear first.
                float best = ReviveRange;
                Vector3 pp = player.transform.position;
                foreach (KeyValuePair<ulong, DownInfo> kv in downs)
                {
                    SMate m;
                    if (kv.Key == myNetId || !mates.TryGetValue(kv.Key, out m) || m.f == null) continue;
                    float dist = Combat.Flat(m.f.transform.position - pp).magnitude;
                    if (dist <= best)
                    {
                        best = dist;
                        reviveNearId = kv.Key;
                        reviveNear = true;
                    }
                }
            }
            if (reviveNear && InputUtil.KeyHeld(AVKey.F))
            {
                // Being hurt within the last 0.5 s of scaled time is sent as the paused flag,
                // which freezes progress on the host.
                bool hurt = Time.time - player.lastHurtTime < 0.5f;
                // On a target switch, the old target is released first so the host resets its
                // hold. holdSendT at zero makes the first heartbeat for the new target go out this
                // frame.
                if (!holding || holdTarget != reviveNearId)
                {
                    if (holding) SendRelease(holdTarget);
                    holding = true;
                    holdTarget = reviveNearId;
                    holdSendT = 0f;
                }
                holdSendT -= Time.unscaledDeltaTime;
                // Heartbeats are repeated every 0.15 s of unscaled time, well inside the host's
                // 0.6 s freshness window.
                if (holdSendT <= 0f)
                {
                    holdSendT = 0.15f;
                    SendHold(holdTarget, hurt);
                }
                player.Pose(new Vector3(-62f, 0f, 12f), new Vector3(-62f, 0f, -12f), new Vector3(30f, 0f, 0f), 14f);
                reviveMoteT -= dt;
                SMate target;
                // Every 0.07 s it spawns one mote near the reviver's hand and another at a random
                // point on a 0.6-radius circle around the target. The second rises faster.
                if (reviveMoteT <= 0f && mates.TryGetValue(holdTarget, out target) && target.f != null)
                {
                    reviveMoteT = 0.07f;
                    Vector3 tp = target.f.transform.position;
                    Vector3 hand = player.transform.position + Vector3.up * 1.05f + player.facing * 0.55f;
                    Color clear = ReviveCol;
                    clear.a = 0f;
                    Fx.Mote(hand + UnityEngine.Random.insideUnitSphere * 0.08f, Vector3.up * 0.3f, Color.Lerp(ReviveCol, Color.white, 0.6f), clear, 0.12f, 0.3f, 0f);
                    float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                    Fx.Mote(tp + new Vector3(Mathf.Cos(ang) * 0.6f, 0.1f, Mathf.Sin(ang) * 0.6f), Vector3.up * 1.6f, Color.Lerp(ReviveCol, Color.white, 0.5f), clear, 0.1f, 0.8f, 0f);
                }
            }
            else if (holding)
            {
                // Letting go of F, or losing the nearby target, tells the host to release and
                // drops the kneeling pose.
                holding = false;
                SendRelease(holdTarget);
                if (player != null) player.ClearPose();
            }
        }

        /// <summary>
        /// The host applies its own hold directly under myNetId. A client sends a kind 2 message
        /// with target and flag instead. SendRelease below mirrors this with kind 3.
        /// </summary>
        void SendHold(ulong target, bool paused)
        {
            if (NetHost)
            {
                HostHold(myNetId, target, paused);
                return;
            }
            NetToHost(MRevive, RoomService.Build(w =>
            {
                w.Write((byte)2);
                w.Write(target);
                w.Write(paused);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        void SendRelease(ulong target)
        {
            if (NetHost)
            {
                HostRelease(myNetId, target);
                return;
            }
            NetToHost(MRevive, RoomService.Build(w =>
            {
                w.Write((byte)3);
                w.Write(target);
            }), NetworkDelivery.ReliableFragmentedSequenced);
        }

        /// <summary>
        /// Rounds seconds up so any fraction still shows a digit: 4.1 becomes "5", and 0.2 becomes
        /// "1". The result is clamped to the cache's bounds, and each number's string is built once
        /// and reused on later frames.
        /// </summary>
        static string SecText(float s)
        {
            int i = Mathf.Clamp(Mathf.CeilToInt(s), 0, secTexts.Length - 1);
            return secTexts[i] ?? (secTexts[i] = i.ToString());
        }

        /// <summary>
        /// Draws n round dots evenly spaced on a circle. They start at the top, since -π/2 points
        /// up in GUI space where y grows downward, and run clockwise. The first ceil(lit·n) dots
        /// use the lit colour.
        /// </summary>
        static void DotRing(Vector2 c, float r, int n, float lit, Color on, Color off, float dot)
        {
            // The small epsilon keeps exact fractions from lighting an extra dot through float
            // error. lit 0.5 with n 30 gives 15 dots, lit 0.51 gives 16, and lit 0 gives 0.
            int litCount = Mathf.CeilToInt(lit * n - 0.001f);
            for (int i = 0; i < n; i++)
            {
                float ang = -Mathf.PI / 2f + i * Mathf.PI * 2f / n;
                Vector2 p = new Vector2(c.x + Mathf.Cos(ang) * r, c.y + Mathf.Sin(ang) * r);
                Gui.RoundRect(new Rect(p.x - dot / 2f, p.y - dot / 2f, dot, dot), i < litCount ? on : off, dot / 2f);
            }
        }

        /// <summary>
        /// Draws the downed HUD in networked play. On-screen mates get dot rings and hints,
        /// off-screen mates get an edge indicator, and the local downed player gets a central
        /// panel.
        /// </summary>
        void DrawDowned()
        {
            if (!NetOn || downs.Count == 0 || cam == null) return;
            float now = Time.unscaledTime;
            foreach (KeyValuePair<ulong, DownInfo> kv in downs)
            {
                DownInfo info = kv.Value;
                bool self = kv.Key == myNetId;
                Vector3 world;
                string name;
                if (self)
                {
                    if (player == null) continue;
                    world = player.transform.position;
                    name = "";
                }
                else
                {
                    SMate m;
                    if (!mates.TryGetValue(kv.Key, out m) || m.f == null) continue;
                    world = m.f.transform.position;
                    name = m.name;
                }
                // Projects a point above the head, flips y because screen space starts at the
                // bottom and GUI space at the top, then divides by Gui.Scale to reach GUI units.
                Vector3 sp = cam.WorldToScreenPoint(world + Vector3.up * 2.3f);
                float x = sp.x / Gui.Scale;
                float y = (Screen.height - sp.y) / Gui.Scale;
                // Counts as on screen only in front of the camera (z > 0) and at least 40 units
                // from the sides and 60 from the top and bottom.
                bool onScreen = sp.z > 0f && x > 40f && x < Gui.W - 40f && y > 60f && y < Gui.H - 60f;
                if (onScreen)
                {
                    Vector2 c = new Vector2(x, y);
                    Gui.RadialGlow(new Rect(c.x - 46f, c.y - 46f, 92f, 92f), new Color(0f, 0f, 0f, 0.45f));
                    // Outer ring: 30 dots showing time left out of 30 s. Inner ring: 20 dots
                    // showing progress out of 5 s, turning amber while paused.
                    DotRing(c, 30f, 30, info.left / 30f, DownRed, new Color(1f, 1f, 1f, 0.15f), 5f);
                    if (info.hasReviver && info.prog > 0f)
                        DotRing(c, 20f, 20, info.prog / 5f, info.paused ? new Color(1f, 0.85f, 0.4f) : ReviveCol, new Color(1f, 1f, 1f, 0.1f), 6f);
                    Gui.Text(new Rect(c.x - 30f, c.y - 14f, 60f, 28f), SecText(info.left), 20, Color.white, TextAnchor.MiddleCenter, 2);
                    if (!self)
                    {
                        // Loc.Suspend is raised only around drawing the player's name and lowered
                        // right after.
                        Loc.Suspend = true;
                        Gui.Text(new Rect(c.x - 120f, c.y - 62f, 240f, 22f), name, 15, NetBlue, TextAnchor.MiddleCenter, 1);
                        Loc.Suspend = false;
                        // The hint depends on whether this mate is the local reviver's nearest
                        // target and whether F is held. Holding switches between the paused and
                        // reviving wording.
                        bool near = reviveNear && reviveNearId == kv.Key;
                        string hint = near
                            ? (holding ? (info.paused ? "PAUSADO (levando dano)" : "REANIMANDO...") : "[F] segure para reanimar")
                            : "CAÍDO";
                        Gui.Text(new Rect(c.x - 160f, c.y + 36f, 320f, 24f), hint, near ? 17 : 14, near ? ReviveCol : DownRed, TextAnchor.MiddleCenter, 2);
                    }
                }
                else if (!self)
                {
                    Vector3 camPos = CamPos();
                    // The direction is expressed in the camera's ground-plane basis: x is the
                    // sideways component and y the forward component, normalised unless nearly
                    // zero.
                    Vector3 dir = Combat.Flat(world - camPos).normalized;
                    Vector3 fwd = Combat.Flat(cam.transform.forward).normalized;
                    Vector3 right = Combat.Flat(cam.transform.right).normalized;
                    Vector2 d2 = new Vector2(Vector3.Dot(dir, right), Vector3.Dot(dir, fwd));
                    if (d2.sqrMagnitude > 0.0001f) d2.Normalize();
                    // Places the box on an ellipse inset 150 and 170 units from the edges. y is
                    // subtracted so that targets ahead appear higher. A mate directly behind gives
                    // d2 ≈ (0, -1), which puts the box bottom-centre at H − 170.
                    float px = Gui.W / 2f + d2.x * (Gui.W / 2f - 150f);
                    float py = Gui.H / 2f - d2.y * (Gui.H / 2f - 170f);
                    Rect box = new Rect(px - 110f, py - 18f, 220f, 36f);
                    HudGlass.ReadablePanel(box, 12f);
                    // The frame alpha pulses between 0.3 and 0.9 over time.
                    Gui.RoundFrame(box, new Color(DownRed.r, DownRed.g, DownRed.b, 0.6f + 0.3f * Mathf.Sin(now * 5f)), 1.5f, 12f);
                    Gui.Text(new Rect(box.x + 22f, box.y, box.width - 70f, box.height), "ALIADO CAÍDO", 15, DownRed, TextAnchor.MiddleCenter, 1);
                    Gui.Text(new Rect(box.xMax - 52f, box.y, 32f, box.height), SecText(info.left), 16, Color.white, TextAnchor.MiddleCenter, 1);
                    // Side arrows appear only when the sideways component exceeds 0.3, so targets
                    // mostly ahead or behind show none.
                    if (d2.x < -0.3f) Gui.Text(new Rect(box.x + 4f, box.y, 20f, box.height), "◀", 15, DownRed, TextAnchor.MiddleCenter, 1);
                    if (d2.x > 0.3f) Gui.Text(new Rect(box.xMax - 22f, box.y, 20f, box.height), "▶", 15, DownRed, TextAnchor.MiddleCenter, 1);
                }
                // The self panel is drawn whether or not the head point is on screen. The progress
                // bar appears whenever a reviver is assigned, even at zero progress.
                if (self)
                {
                    Rect panel = new Rect(Gui.W / 2f - 300f, Gui.H * 0.62f, 600f, 92f);
                    HudGlass.ReadablePanel(panel, 16f);
                    Gui.RoundFrame(panel, new Color(DownRed.r, DownRed.g, DownRed.b, 0.8f), 2f, 16f);
                    Gui.Text(new Rect(panel.x, panel.y + 10f, panel.width - 90f, 40f), "Aguardando aliado…", 30, DownRed, TextAnchor.MiddleRight, 2);
                    Gui.Text(new Rect(panel.xMax - 84f, panel.y + 8f, 60f, 44f), SecText(info.left), 34, Color.white, TextAnchor.MiddleLeft, 2);
                    string msg = info.hasReviver && info.prog > 0f
                        ? (info.paused ? "Reanimação pausada: seu aliado está levando dano" : "Um aliado está te reanimando...")
                        : "Um aliado reanima segurando F perto de você";
                    Gui.Text(new Rect(panel.x, panel.y + 52f, panel.width, 24f), msg, 16, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 1);
                    if (info.hasReviver)
                        Gui.Bar(new Rect(panel.x + 60f, panel.yMax - 12f, panel.width - 120f, 6f), info.prog / 5f, ReviveCol, null, -1f);
                }
            }
        }

        // ==================== BÊNÇÃOS ====================
        int BLv(Bless b)
        {
            // Blessings never picked count as level 0. BPw likewise returns power 0, so every
            // formula built on them adds nothing.
            int lv;
            return blessLv.TryGetValue(b, out lv) ? lv : 0;
        }

        float BPw(Bless b)
        {
            float pw;
            return blessPw.TryGetValue(b, out pw) ? pw : 0f;
        }

        /// <summary>
        /// Luck grows by 0.04 per power point: power 3 gives 0.12.
        /// </summary>
        float BlessLuck { get { return 0.04f * BPw(Bless.SorteDoSino); } }

        void ResetBlessings()
        {
            blessLv.Clear();
            blessPw.Clear();
            // The echo countdown only runs once Echo has a level, so the first ring comes 6 s
            // after it is gained.
            echoT = 6f;
        }

        void ApplyBlessings()
        {
            if (player == null) return;
            // Crit and attack speed are added, damage taken and move speed are multiplied, and
            // executeBonus is overwritten. All of these apply on top of whatever the player's
            // fields currently hold. With Pele power 3, damage taken is scaled by 0.96³ ≈ 0.885,
            // about 11.5% less.
            player.critMult += 0.12f * BPw(Bless.GolpeDevastador);
            player.executeBonus = 0.10f * BPw(Bless.Executor);
            player.damageTakenMult *= Mathf.Pow(0.96f, BPw(Bless.PeleDeBronze));
            float sp = 0.04f * BPw(Bless.VentoPeregrino);
            player.moveMult *= 1f + sp;
            player.atkSpeed += sp;
        }

        /// <summary>
        /// g is the power a pick would add. Pele de Bronze compounds: g=1 shows 4% and g=2 shows
        /// 7.84%. The default branch covers Vento Peregrino and any other value.
        /// </summary>
        string BlessLevelDesc(Bless b, float g)
        {
            switch (b)
            {
                case Bless.GolpeDevastador:
                    return "+" + Pc(12f * g) + "% de dano crítico";
                case Bless.Executor:
                    return "+" + Pc(10f * g) + "% de dano em inimigos com menos de 30% de vida";
                case Bless.SorteDoSino:
                    return "+" + Pc(4f * g) + "% de sorte: cartas com grau melhor";
                case Bless.EcoDoSino:
                    // Once Echo is owned, the text describes an upgrade instead of the first-pick
                    // effect.
                    if (BLv(b) != 0) return "Eco do Sino mais forte, maior e mais frequente";
                    return "O sino toca sozinho em volta de você a cada 7 s, ferindo e empurrando os inimigos";
                case Bless.PeleDeBronze:
                    return "-" + Pc((1f - Mathf.Pow(0.96f, g)) * 100f) + "% de dano recebido";
                default:
                    return "+" + Pc(4f * g) + "% de velocidade  •  +" + Pc(4f * g) + "% de vel. ataque";
            }
        }

        /// <summary>
        /// Fires the Echo pulse whenever its countdown reaches zero, only while Echo is owned and
        /// the player is alive.
        /// </summary>
        void UpdateEcho(float dt, Vector3 pp)
        {
            if (BLv(Bless.EcoDoSino) <= 0 || player == null || !player.IsAlive) return;
            echoT -= dt;
            if (echoT > 0f) return;
            float pw = BPw(Bless.EcoDoSino);
            // The interval shrinks by 0.6 s per power point above 1, with a floor of 2.5 s. Power
            // 1 gives 7 s, power 5 gives 4.6 s, and the floor is reached at power 8.5.
            echoT = Mathf.Max(2.5f, 7f - 0.6f * (pw - 1f));
            // Radius 5 + 0.5·power and damage 10 + 5·power. Power 2 gives radius 6 and damage 20.
            float radius = 5f + 0.5f * pw;
            Combat.Radial(player, pp, radius, Combat.Hit(10f + 5f * pw, 0.15f, BlessCol, 2f, true, false), 9f, null);
            Fx.Ring(pp + Vector3.up * 0.2f, 0.4f, BlessCol, 40, radius * 2.2f, 0.2f, 0.26f, 0.5f);
            Fx.Ring(pp + Vector3.up * 1.2f, 0.3f, Color.white, 24, radius * 1.6f, 0.1f, 0.2f, 0.35f);
            Sfx.Play(Snd.Gong, 0.45f, 1.3f, 0f);
        }

        int ShrinesPerStage { get { return runShort ? 4 : 12; } }

        void ClearShrines()
        {
            // The root reference is nulled and the list emptied so SpawnShrines starts from
            // nothing.
            if (shrineRoot != null) Destroy(shrineRoot.gameObject);
            shrineRoot = null;
            shrines.Clear();
        }

        void SpawnShrines()
        {
            ClearShrines();
            shrineRoot = new GameObject("SurvivorsSantuarios").transform;
            shrineRoot.SetParent(root, false);
            // The seed is built only from map seed, phase and stage level, so the same inputs
            // always yield the same shrine layout and rarities.
            System.Random rng = new System.Random(mapSeed * 13 + phase * 37 + stageLevel * 11 + 71);
            float lim = PlayLim - 10f;
            List<Vector3> spots = new List<Vector3>();
            // Rejection sampling with up to 6000 tries inside the play area, inset by 10. The
            // stage may end up with fewer than ShrinesPerStage shrines if tries run out.
            for (int tries = 0; tries < 6000 && spots.Count < ShrinesPerStage; tries++)
            {
                Vector3 p = new Vector3(Mathf.Lerp(-lim, lim, (float)rng.NextDouble()), 0f, Mathf.Lerp(-lim, lim, (float)rng.NextDouble()));
                float h;
                // Rejects spots that are unwalkable, reserved, occupied or not flat, or that lie
                // within 34 units of the centre (1156 = 34²).
                if (!Walkable(p.x, p.z) || Reserved(p.x, p.z, 6f) || !FreeSpot(p, 6f) || !FlatSpot(p.x, p.z, 3f, 0.8f, out h) || p.sqrMagnitude < 1156f)
                    continue;
                bool ok = true;
                foreach (Vector3 q in spots)
                {
                    // Shrines must be at least 70 units apart (4900 = 70²).
                    if ((q - p).sqrMagnitude < 4900f) { ok = false; break; }
                }
                foreach (SurvivorsChest chest in run.chests)
                {
                    // Shrines must be at least 14 units from any chest, measured horizontally (196
                    // = 14²).
                    if (chest != null && Combat.Flat(chest.pos - p).sqrMagnitude < 196f) { ok = false; break; }
                }
                if (ok) spots.Add(p);
            }
            foreach (Vector3 p in spots)
            {
                // Rarity rolls continue the same seeded sequence after placement. The odds are 5%
                // for 3, 12% for 2, 28% for 1 and 55% for 0.
                double roll = rng.NextDouble();
                int rarity = roll < 0.05 ? 3 : roll < 0.17 ? 2 : roll < 0.45 ? 1 : 0;
                BuildShrine(p, rarity);
            }
        }
    }
}
