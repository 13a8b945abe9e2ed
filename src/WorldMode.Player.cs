/*
 * Handles weapon enhancement at the anvil, the full-screen reveal of the finished item, crew
 * seating on boats, and the network messages that share boats, seat claims and bard songs.
 * EnhApply edits WeaponEditor's pending voxels, and EnhanceCraft charges the player, plays the
 * strikes, commits those voxels to the item and hands it to ShowReveal. DrawCraftReveal then draws
 * that item until the player dismisses it. Seat claims arrive through OnCrewBroadcast into
 * seatClaims, keyed by sender and stamped with Time.time; SeatTaken and CrewAboard ignore claims
 * older than 2.5 s. Remote boats are drawn by BuildShipVisual, which borrows the local ship
 * builders and then restores the local boat fields they overwrite.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // ═══════ APRIMORAMENTO NA BIGORNA ═══════
        void EnhApply(int tool, WeaponEditor.Hit h, int why)
        {
            if (tool == 0)                                          // 0  •  adicionar
            {
                // Collects the cells whose entry at the same index in enhState is 0; a cell with
                // no matching state entry is skipped.
                var adds = new List<SmithBook.Vox>();
                for (int i = 0; i < enhCells.Count; i++)
                    if (i < enhState.Count && enhState[i] == 0) adds.Add(enhCells[i]);
                // Nothing is snapshotted when there is nothing to add. The reason is only shown
                // for a nonzero why, and why 4 beeps at a lower pitch (0.6 instead of 0.7).
                if (adds.Count == 0) { if (why != 0) { EnhSay(EnhWhy(why)); Sfx.Play(Snd.Beep, 0.5f, why == 4 ? 0.6f : 0.7f); } return; }
                // The snapshot is taken before any change, so it holds the state before this whole
                // action.
                WeaponEditor.Snapshot();
                foreach (var v in adds) WeaponEditor.Add(v);
                AnvilTap(adds.Count, enhanceMat);
            }
            else if (tool == 1)                                     // 1  •  remover
            {
                if (enhIdx.Count == 0) { if (why != 0) { EnhSay(EnhWhy(why)); Sfx.Play(Snd.Beep, 0.4f, 0.7f); } return; }
                // A sorted copy lets the loop below run from the highest index down and skip
                // repeats. Example: enhIdx {5,2,5} sorts to {2,5,5}; it removes 5, skips the
                // second 5 because it equals its neighbour, then removes 2.
                var ix = new List<int>(enhIdx);
                ix.Sort();
                WeaponEditor.Snapshot();
                for (int i = ix.Count - 1; i >= 0; i--)
                    if (i == ix.Count - 1 || ix[i] != ix[i + 1]) WeaponEditor.RemovePending(ix[i]);
                Sfx.Play(Snd.Click, 0.4f, 0.8f, 0.05f);
            }
            else if (tool == 2)                                     // 2  •  pintar
            {
                // Counts the selected indices whose enhState entry at the same position is 0; only
                // these get painted below.
                int n = 0;
                for (int i = 0; i < enhIdx.Count; i++)
                    if (i < enhState.Count && enhState[i] == 0) n++;
                if (n == 0) { if (why != 0) { EnhSay(EnhWhy(why)); Sfx.Play(Snd.Beep, 0.4f, 0.7f); } return; }
                WeaponEditor.Snapshot();
                for (int i = 0; i < enhIdx.Count; i++)
                    if (i < enhState.Count && enhState[i] == 0) WeaponEditor.SetMat(enhIdx[i], enhanceMat);
                // The number of anvil taps follows the painted count but stops at 4.
                AnvilTap(Mathf.Min(n, 4), enhanceMat);
            }
            else if (tool == 3)                                     // 3  •  escolher material
            {
                if (h.kind == 0) { EnhSay("Aponte para um voxel de aprimoramento"); return; }
                // The hit voxel's own material becomes the candidate; it is accepted only if the
                // smith level has opened it.
                int M = h.at.m;
                if (SmithBook.AdornMatOpen(M, Save.smithLevel))
                {
                    enhanceMat = M;
                    EnhSay($"Material: {Materials.Names[M]}");
                    // Picking a material while the picker tool (3) is active switches back to the
                    // add tool (0).
                    if (enhanceTool == 3) enhanceTool = 0;
                    Sfx.Play(Snd.Click, 0.45f, 1.3f);
                }
                else
                {
                    EnhSay($"Material bloqueado  •  {SmithLvTag(SmithBook.AdornMatReq(M))}");
                    Sfx.Play(Snd.Beep, 0.4f, 0.7f);
                }
            }
        }

        /// <summary>
        /// Finds the lowest unlock level above lv across both the material table and the tier
        /// table; int.MaxValue is kept as a marker for when nothing is left to unlock.
        /// </summary>
        static string NextSmithUnlock(int lv)
        {
            int at = int.MaxValue;
            foreach (int l in SmithBook.AdornMatLv) if (l > lv && l < at) at = l;
            foreach (int l in SmithBook.AdornTierLv) if (l > lv && l < at) at = l;
            if (at == int.MaxValue) return "Tudo liberado!";
            var bits = new List<string>();
            // Lists every material that unlocks at exactly that level.
            for (int i = 0; i < SmithBook.AdornMats.Length; i++)
                if (SmithBook.AdornMatLv[i] == at) bits.Add(Materials.Names[SmithBook.AdornMats[i]]);
            int t = System.Array.IndexOf(SmithBook.AdornTierLv, at);
            // A tier at index 0 has no tier before it to compare with, and IndexOf returns -1 when
            // no tier unlocks at this level; both cases are skipped. Example: voxels 20 then 30
            // give "+10 voxels".
            if (t > 0)
            {
                bits.Add("+" + (SmithBook.AdornTierVox[t] - SmithBook.AdornTierVox[t - 1]).ToString() + " voxels");
                bits.Add("alcance " + SmithBook.AdornTierReach[t].ToString());
            }
            return "Próximo  •  " + SmithLvTag(at) + "  •  " + string.Join(", ", bits);
        }

        /// <summary>
        /// Gives owned stock minus the pending voxels of that material; the result goes negative if
        /// more are placed than owned.
        /// </summary>
        int MatLeft(int m)
        {
            int used = 0;
            foreach (var v in WeaponEditor.pending) if (v.m == m) used++;
            return Save.mats[m] - used;
        }

        IEnumerator EnhanceCraft(Item it, int gold, Dictionary<int, int> cnt, float atk, float crit, int xp)
        {
            // Checks every material before taking anything. A shortfall beeps and ends the craft;
            // a gold shortfall ends it with no sound.
            foreach (var kv in cnt)
                if (Save.mats[kv.Key] < kv.Value) { Sfx.Play(Snd.Beep, 0.6f, 0.6f); yield break; }
            if (Save.gold < gold) yield break;

            stationAnim = true;
            // Payment is taken before the animation, which is why the branch after the strikes can
            // hand it back.
            Save.gold -= gold;
            foreach (var kv in cnt) Save.mats[kv.Key] -= kv.Value;
            int n = WeaponEditor.pending.Count;
            int tier = 1;
            foreach (var kv in cnt) tier = Mathf.Max(tier, Materials.Tier[kv.Key]);
            // The strike count is 2 + n/10, kept between 3 and 6: 25 voxels give 4 strikes and 5
            // voxels give 3. The second value grows with the highest material tier: tier 3 gives 1
            // + 0.5·0.8 = 1.4. The tier starts at 1 so an empty count still has a value.
            yield return StrikeAnvil(Mathf.Clamp(2 + n / 10, 3, 6), 1f + Mathf.Clamp01(tier / 6f) * 0.8f);
            // If craftStation is nonzero once the strikes end, all gold and materials are returned
            // and nothing is committed.
            if (craftStation != 0)
            {
                Save.gold += gold;
                foreach (var kv in cnt) Save.mats[kv.Key] += kv.Value;
                stationAnim = false;
                yield break;
            }

            // n was read before Commit, so adornCount grows by the number of voxels that were
            // pending.
            it.adorn = WeaponEditor.Commit();
            it.adornCount += n;
            it.atk += atk;
            it.crit += crit;
            GainSmithXp(xp);
            Color c = it.RarityColor;
            Fx.Pillar(stationPos, c, 6f, 0.9f, 0.9f);
            Fx.Burst(AnvilTop + Vector3.up * 0.3f, c, 16, 4f, 0.1f, 0.8f, -1.5f, 0.6f);
            Sfx.Play(Snd.Anvil, 0.95f, 0.86f, 0.03f);
            Sfx.Play(Snd.Loot, 0.7f, 1.1f);
            // Stats and the held hammer are refreshed only when the changed item is equipped or is
            // the current weapon.
            if (Save.IsEquipped(it) || ReferenceEquals(EquippedWeaponItem(Save.weapon), it))
            {
                RefreshEquipment();
                ApplyStats(false);
                HoldHammer(true, true);
            }
            ShowReveal(it, "ARMA APRIMORADA!");
            WorldSave.Save();
            // stationAnim is cleared only after the save, on this path as on the refund path.
            stationAnim = false;
        }

        void ShowReveal(Item it, string title)
        {
            craftReveal = it;
            craftRevealTitle = title;
            // Unscaled time keeps the reveal animating even when the game's time scale is zero.
            craftRevealT = Time.unscaledTime;
        }

        void DrawCraftReveal()
        {
            Item it = craftReveal;
            if (it == null) return;
            // The shared label style is created lazily on first draw, because GUI.skin is only
            // available inside GUI calls.
            if (descStyle == null)
            {
                descStyle = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true, fontSize = 16, fontStyle = FontStyle.Bold };
                descStyle.normal.textColor = Color.white;
            }
            float t = Time.unscaledTime - craftRevealT;
            float k = Mathf.Clamp01(t / 0.35f);
            // Cubic ease-out over 0.35 s: at t = 0.175 s, k = 0.5 and e = 1 − 0.5³ = 0.875. The
            // dim backdrop, rays and halo all scale with e.
            float e = 1f - Mathf.Pow(1f - k, 3f);
            Color rc = it.RarityColor;
            Gui.Rect(new Rect(0f, 0f, Gui.W, Gui.H), new Color(0f, 0f, 0f, 0.62f * e));

            var c = new Vector2(Gui.W / 2f, Gui.H * 0.42f);
            Matrix4x4 m = GUI.matrix;
            // Draws 14 rays 25.714285° apart, which fills 360°. The matrix is reset after each ray
            // so the rotations do not add up.
            for (int i = 0; i < 14; i++)
            {
                GUIUtility.RotateAroundPivot(Time.unscaledTime * 12f + i * 25.714285f, c * Gui.Scale);
                Gui.Rect(new Rect(c.x, c.y - 10f, 420f * e, 20f), new Color(rc.r, rc.g, rc.b, 0.13f));
                GUI.matrix = m;
            }
            Gui.RoundRect(new Rect(c.x - 230f * e, c.y - 230f * e, 460f * e, 460f * e), new Color(rc.r, rc.g, rc.b, 0.12f), 230f * e);
            // The preview grows from 264 (0.6 × 440) to 440 as e goes from 0 to 1.
            float sz = 440f * (0.6f + 0.4f * e);
            ItemPreview.Draw(new Rect(c.x - sz / 2f, c.y - sz / 2f, sz, sz), it, Save.look);

            Gui.Text(new Rect(0f, 40f, Gui.W, 50f), craftRevealTitle, 40, Gui.Accent, TextAnchor.MiddleCenter, 3);
            float y = c.y + 240f;
            Gui.Text(new Rect(0f, y, Gui.W, 46f), it.name, 34, rc, TextAnchor.MiddleCenter, 3);
            Gui.Text(new Rect(0f, y + 46f, Gui.W, 26f), RarityInfo.Name(it.rarity).ToUpperInvariant() + "  ·  " + it.TypeName, 19, Color.white, TextAnchor.MiddleCenter, 2);

            // The description box is at most 260 high and shrinks on short screens so it stays
            // above the bottom button.
            var box = new Rect(Gui.W / 2f - 300f, y + 82f, 600f, Mathf.Min(260f, Gui.H - y - 160f));
            Gui.GlassPanel(box, 16f);
            Gui.RoundRect(new Rect(box.x + 18f, box.y, box.width - 36f, 4f), rc, 2f);
            var st = new GUIStyle(descStyle) { fontSize = 16, alignment = TextAnchor.UpperCenter };
            Gui.L(new Rect(box.x + 20f, box.y + 14f, box.width - 40f, box.height - 20f), it.Describe(Save), st);

            // The button and the Return/Space keys take effect only after 0.4 s, once the 0.35 s
            // intro has finished.
            if (t > 0.4f)
            {
                if (Gui.Button(new Rect(Gui.W / 2f - 150f, Gui.H - 96f, 300f, 60f), "PEGAR", Color.Lerp(rc, Color.black, 0.35f), 26, false)
                    || Event.current.type == EventType.KeyDown && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.Space))
                {
                    craftReveal = null;
                    Sfx.Play(Snd.Click, 0.6f, 1.1f);
                }
            }
        }

        // ═══════ TRIPULAÇÃO — ASSENTOS NOS BARCOS ═══════
        static Vector3[] Seats(int type)
        {
            // Type 2 and type 1 have their own seat tables; any other type uses the sailboat
            // seats.
            switch (type)
            {
                case 2: return CarSeats;
                case 1: return GalSeats;
            }
            return SailSeats;
        }

        public static int SeatCount(int type) => Seats(type).Length;

        static Vector3 SeatLocal(int type, int seat)
        {
            var s = Seats(type);
            // Out-of-range seat numbers are clamped to the first or last seat; they do not throw.
            return s[Mathf.Clamp(seat, 0, s.Length - 1)];
        }

        /// <summary>
        /// These half lengths, and the half widths below, size the deck test in OverHull and the
        /// land search radius in LeaveRide.
        /// </summary>
        static float HalfLenOf(int type)
        {
            switch (type)
            {
                case 2: return 10f;
                case 1: return 30f;
            }
            return 5.28f;
        }

        static float HalfWOf(int type)
        {
            switch (type)
            {
                case 2: return 3.2f;
                case 1: return GalHalfW;
            }
            return 2.16f;
        }

        /// <summary>
        /// The seat's world position comes from the boat's transform, so the boat's rotation and
        /// scale are applied.
        /// </summary>
        static Vector3 SeatWorld(Transform b, int type, int seat, float yaw) => b.TransformPoint(SeatLocal(type, seat));

        /// <summary>
        /// A nonzero rideOwner means the player sits on another peer's boat, not their own.
        /// </summary>
        bool Riding => rideOwner != 0u;

        /// <summary>
        /// Falls back to 0 when there is no network instance, which is the same value as "no
        /// owner".
        /// </summary>
        uint MyNetId => WorldNet.I != null ? WorldNet.I.MyId : 0u;

        /// <summary>
        /// Destroys every remote boat visual and its interactable, and resets all ride, seat and
        /// shared-song state.
        /// </summary>
        void ClearCrew()
        {
            foreach (var rb in remoteBoats.Values)
            {
                if (rb.t != null) Destroy(rb.t.gameObject);
                if (rb.it != null) interactables.Remove(rb.it);
            }
            remoteBoats.Clear();
            seatClaims.Clear();
            rideOwner = 0u;
            mySeat = 0;
            boatWasShared = false;
            BardSong.Shared = null;
        }

        /// <summary>
        /// A seat is taken if another peer claimed that owner and seat within the last 2.5 s. With
        /// includeCaptain set, the remote owner's own captain seat also counts.
        /// </summary>
        bool SeatTaken(uint owner, int type, int seat, bool includeCaptain)
        {
            float now = Time.time;
            uint me = MyNetId;
            foreach (var kv in seatClaims)
                if (kv.Key != me && kv.Value.Item1 == owner && kv.Value.Item2 == seat && now - kv.Value.Item3 < 2.5f) return true;
            RemoteBoat rb;
            if (includeCaptain && owner != me && remoteBoats.TryGetValue(owner, out rb) && rb.captain && rb.captainSeat == seat) return true;
            return false;
        }

        /// <summary>
        /// Searches the seats in a circle, starting one step from `from` in direction dir. k runs
        /// up to n, so the search can end on `from` itself; callers treat that as no other seat.
        /// </summary>
        int NextFreeSeat(uint owner, int type, int from, int dir = 1, bool allowHelm = false)
        {
            int n = SeatCount(type);
            for (int k = 1; k <= n; k++)
            {
                // The double modulo keeps the index non-negative when going backwards. Example: n
                // = 4, from = 0, dir = −1 gives (−1 % 4 + 4) % 4 = 3.
                int s = ((from + dir * k) % n + n) % n;
                if (s == 0 && !allowHelm) continue;
                if (!SeatTaken(owner, type, s, true)) return s;
            }
            return -1;
        }

        /// <summary>
        /// Counts fresh claims on this owner, including the local player's own claim, since no
        /// sender is excluded.
        /// </summary>
        int CrewAboard(uint owner)
        {
            int n = 0;
            float now = Time.time;
            foreach (var kv in seatClaims)
                if (kv.Value.Item1 == owner && now - kv.Value.Item3 < 2.5f) n++;
            return n;
        }

        void ChangeSeat(int dir)
        {
            RemoteBoat rb;
            if (onBoat && boat != null)
            {
                // On the player's own boat the helm (seat 0) can be chosen, and nothing is
                // broadcast.
                int s = NextFreeSeat(MyNetId, CurShipType, mySeat, dir, true);
                if (s < 0 || s == mySeat) { SeatMsg("Nenhum outro assento livre"); return; }
                mySeat = s;
                SeatMsg(s == 0 ? "No leme" : "Assento " + (s + 1).ToString() + "/" + SeatCount(CurShipType).ToString());
            }
            else if (Riding && remoteBoats.TryGetValue(rideOwner, out rb))
            {
                // On a remote boat the helm is skipped, and the new seat is broadcast so other
                // peers see the claim.
                int s = NextFreeSeat(rideOwner, rb.type, mySeat, dir, false);
                if (s < 0 || s == mySeat) { SeatMsg("Nenhum outro assento livre"); return; }
                mySeat = s;
                SendRide();
                SeatMsg("Assento " + (s + 1).ToString() + "/" + SeatCount(rb.type).ToString());
            }
            Sfx.Play(Snd.Click, 0.5f, 1.2f);
        }

        void SeatMsg(string t)
        {
            if (player != null)
                Fx.Text(t, player.transform.position + Vector3.up * 2.4f, new Color(0.75f, 0.9f, 1f), 0.8f, 1.1f);
        }

        bool OnSomeDeck(Vector3 p)
        {
            if (boat != null && boat.gameObject.activeSelf && OverHull(boat, CurShipType, p)) return true;
            foreach (var rb in remoteBoats.Values)
                if (rb.t != null && rb.active && OverHull(rb.t, rb.type, p)) return true;
            return false;
        }

        static bool OverHull(Transform b, int type, Vector3 p)
        {
            // The test runs in the boat's local space. The galleon (type 1) uses a fixed box with
            // a raised deck; other types use their half sizes plus margins, 0.6 to 6 high.
            Vector3 l = b.InverseTransformPoint(p);
            if (type == 1)
                return Mathf.Abs(l.x) < 9.1f && Mathf.Abs(l.z) < 31.5f && l.y > 3.15f && l.y < 21.4f;
            return Mathf.Abs(l.x) < HalfWOf(type) + 0.6f && Mathf.Abs(l.z) < HalfLenOf(type) + 1.5f && l.y > 0.6f && l.y < 6f;
        }

        bool NearSomeBoat(Vector3 p, float r)
        {
            // Distance is measured on the ground plane only, so height differences are ignored.
            if (boat != null && boat.gameObject.activeSelf && Combat.Flat(boat.position - p).magnitude < r) return true;
            foreach (var rb in remoteBoats.Values)
                if (rb.t != null && rb.active && Combat.Flat(rb.t.position - p).magnitude < r) return true;
            return false;
        }

        void LeaveHelmToDeck()
        {
            if (!onBoat || player == null) return;
            // Letting go of the helm is refused above speed 1.2; the player is placed at their
            // current seat, standing on their own deck.
            if (Mathf.Abs(boatSpeed) > 1.2f) { SeatMsg("Pare o barco (S) para soltar o leme"); return; }
            onBoat = false;
            boatSpeed = 0f;
            player.frozen = false;
            Vector3 at = SeatWorld(boat, CurShipType, mySeat, boatYaw) + Vector3.up * 0.15f;
            player.Teleport(at);
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.followDist = 18f;
            }
            Fx.Text("Você soltou o leme  •  F perto do leme para assumir de novo", at + Vector3.up * 2.4f, new Color(0.75f, 0.9f, 1f), 0.8f, 2f);
        }

        void BoardRemote(uint owner)
        {
            RemoteBoat rb;
            if (player == null || onBoat || Riding || !remoteBoats.TryGetValue(owner, out rb) || rb.t == null) return;
            // The search starts at helm seat 0 and goes forward without allowing the helm, so it
            // finds the lowest free passenger seat.
            int s = NextFreeSeat(owner, rb.type, 0, 1, false);
            if (s < 0)
            {
                SeatMsg("Todos os assentos estão ocupados");
                Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                return;
            }
            StopEmote();
            StandUp(false);
            rideOwner = owner;
            mySeat = s;
            player.frozen = true;
            // The character controller is turned off before the position is set directly, and
            // stays off while riding.
            player.cc.enabled = false;
            player.transform.position = SeatWorld(rb.t, rb.type, mySeat, rb.yaw);
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = rb.t;
                // The camera follows the boat and only moves out, never in, to a distance that
                // depends on the boat type.
                CameraRig.I.followDist = Mathf.Max(CameraRig.I.followDist, rb.type == 1 ? 52f : rb.type == 2 ? 34f : 24f);
            }
            SendRide();
            Sfx.Play(Snd.Creak, 0.7f, 0.9f, 0.06f);
            Fx.Banner("A BORDO", "assento " + (s + 1).ToString() + "/" + SeatCount(rb.type).ToString() + "  •  PgUp / PgDn trocam de assento  •  F levantar",
                      VoxelFactory.Hex("63b0ff"), 2.4f);
        }

        void LeaveRide(bool rescue)
        {
            if (!Riding || player == null) return;
            RemoteBoat rb;
            remoteBoats.TryGetValue(rideOwner, out rb);
            Vector3? to = null;
            // Landing order: land near the boat, then the player's seat on the boat, then the last
            // land position (zero counts as unset), then the first dock. A rescue skips the two
            // options that use the boat.
            if (!rescue && rb != null && rb.t != null)
            {
                to = LandNear(rb.t.position, HalfLenOf(rb.type));
                if (!to.HasValue) to = SeatWorld(rb.t, rb.type, mySeat, rb.yaw) + Vector3.up * 0.15f;
            }
            if (!to.HasValue)
            {
                to = lastLandPos != Vector3.zero ? lastLandPos : (Vector3?)null;
                if (!to.HasValue && gen != null && gen.docks.Count > 0) to = gen.docks[0].land + Vector3.up * 0.2f;
            }
            rideOwner = 0u;
            mySeat = 0;
            // SendRide now sends owner 0, which receivers treat as removing this peer's claim.
            SendRide();
            player.frozen = false;
            if (to.HasValue) player.Teleport(to.Value);
            else if (player.cc != null) player.cc.enabled = true;
            if (CameraRig.I != null)
            {
                CameraRig.I.follow = player.transform;
                CameraRig.I.followDist = 18f;
            }
            if (rescue) Fx.Banner("O BARCO SUMIU", "você foi levado até a costa", new Color(0.75f, 0.9f, 1f), 2.2f);
        }

        Vector3? LandNear(Vector3 bp, float halfLen)
        {
            // A dock within 16 + halfLen of the boat wins outright; otherwise the nearest walkable
            // tile of height at least 1 is searched in a square around the boat.
            foreach (Dock d in gen.docks)
                if (Combat.Flat(d.boat - bp).magnitude < 16f + halfLen) return d.land + Vector3.up * 0.2f;
            int cx = Mathf.FloorToInt(bp.x), cz = Mathf.FloorToInt(bp.z);
            float best = float.MaxValue;
            Vector3? found = null;
            // A sailboat (5.28) gives r = ceil(10.28) = 11, a 23 × 23 scan. With the strict
            // comparison, the first tile found wins a tie, and null comes back when no tile
            // qualifies.
            int r = Mathf.CeilToInt(halfLen + 5f);
            for (int dz = -r; dz <= r; dz++)
                for (int dx = -r; dx <= r; dx++)
                {
                    if (!gen.Walkable(cx + dx, cz + dz) || gen.Height(cx + dx, cz + dz) < 1f) continue;
                    float d2 = dx * dx + dz * dz;
                    if (d2 < best)
                    {
                        best = d2;
                        // Returns the centre of the tile, lifted 0.2 above its height.
                        found = new Vector3(cx + dx + 0.5f, gen.Height(cx + dx, cz + dz) + 0.2f, cz + dz + 0.5f);
                    }
                }
            return found;
        }

        // ═══════ REDE — BARCOS, ASSENTOS E MÚSICA ═══════
        void SendRide()
        {
            if (!WorldNet.Online) return;
            uint owner = rideOwner;
            int seat = mySeat;
            // Kind 37 holds the owner id and the seat as a single byte. The values are copied into
            // locals before the lambda captures them.
            WorldNet.I.SendBroadcast(Pack(37, w =>
            {
                w.Write(owner);
                w.Write((byte)seat);
            }));
            rideNetT = 0.5f;
        }

        void SendBoat(bool active)
        {
            if (!WorldNet.Online || boat == null) return;
            Vector3 p = boat.position;
            int type = CurShipType;
            int seat = mySeat;
            bool cap = onBoat;
            float yaw = boatYaw;
            // The kind 36 layout is: type, active, captain flag, seat, position, yaw, six look
            // bytes, then galleon data for type 1 only. OnCrewBroadcast reads it back in this same
            // order.
            WorldNet.I.SendBroadcast(Pack(36, w =>
            {
                w.Write((byte)type);
                w.Write(active);
                w.Write(cap);
                w.Write((byte)seat);
                w.Write(p.x);
                w.Write(p.y);
                w.Write(p.z);
                w.Write(yaw);
                int[] look = ShipLook(type);
                for (int i = 0; i < 6; i++) w.Write((byte)look[i]);
                if (type == 1) WriteGalNet(w, MyGal());
            }));
        }

        void OnCrewBroadcast(uint from, byte kind, BinaryReader r)
        {
            if (kind == 37)
            {
                uint owner = r.ReadUInt32();
                int seat = r.ReadByte();
                // Owner 0 means the sender left their seat, so their claim is removed.
                if (owner == 0u) { seatClaims.Remove(from); return; }
                seatClaims[from] = (owner, seat, Time.time);
                return;
            }

            int type = r.ReadByte();
            bool active = r.ReadBoolean();
            bool cap = r.ReadBoolean();
            int capSeat = r.ReadByte();
            var pos = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            float yaw = r.ReadSingle();
            string key = "";
            int[] look = null;
            // The look bytes are read only if at least six bytes remain. Each is clamped into its
            // ShipLookMax range and joined into a key such as "0,2,1,0,3,1".
            if (r.BaseStream.Length - r.BaseStream.Position >= 6L)
            {
                look = new int[6];
                for (int i = 0; i < 6; i++) look[i] = Mathf.Clamp(r.ReadByte(), 0, ShipLookMax[i] - 1);
                key = string.Join<int>(",", look);
            }
            // Galleon data is read only when a look was present, matching SendBoat, which always
            // writes the look first.
            GalCustom gal = type == 1 && look != null ? ReadGalNet(r) : null;
            if (gal != null) key = key + "|" + gal.Key();

            RemoteBoat rb;
            if (!remoteBoats.TryGetValue(from, out rb))
            {
                rb = new RemoteBoat { owner = from };
                remoteBoats[from] = rb;
            }
            // A change of look or of type destroys the visual, so it is rebuilt below with the new
            // appearance.
            if (rb.look != key && rb.t != null) { Destroy(rb.t.gameObject); rb.t = null; }
            rb.look = key;
            rb.active = active;
            rb.captain = cap;
            rb.captainSeat = capSeat;
            rb.pos = pos;
            rb.yaw = yaw;
            rb.seen = Time.time;
            if (rb.type != type && rb.t != null) { Destroy(rb.t.gameObject); rb.t = null; }
            rb.type = type;
            // A visual is built only while the boat is active; an inactive boat keeps its data
            // without being drawn.
            if (rb.t == null && active)
            {
                rb.t = BuildShipVisual(type, "Barco de " + RemoteName(from), look ?? new int[6], gal ?? new GalCustom());
                rb.t.position = pos;
                rb.t.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
            if (rb.t != null && rb.t.gameObject.activeSelf != active) rb.t.gameObject.SetActive(active);
        }

        Transform BuildShipVisual(int type, string name, int[] look, GalCustom gal = null)
        {
            // buildLook and buildGal steer the shared builders for this one call and are cleared
            // in finally even if a build throws.
            buildLook = look;
            buildGal = gal ?? new GalCustom();
            // The builders write into the local ship's fields, so those fields are saved here and
            // restored after the new transform has been taken from boat.
            Transform keepBoat = boat;
            Transform keepWheel = boatWheel;
            Transform keepSail = boatSail;
            Transform[] keepSails = extraSails;
            float keepMax = BoatMax;
            float keepHalfLen = shipHalfLen;
            float keepHalfW = shipHalfW;
            float keepSink = shipSink;
            float keepTurn = shipTurn;
            Vector3 keepHelm = helmLocal;
            try
            {
                if (type == 1) BuildGalleon();
                else if (type == 2) BuildCaravel();
                else BuildSailboat();
            }
            finally
            {
                buildLook = null;
                buildGal = null;
            }
            Transform built = boat;
            built.name = name;
            boat = keepBoat;
            boatWheel = keepWheel;
            boatSail = keepSail;
            extraSails = keepSails;
            BoatMax = keepMax;
            shipHalfLen = keepHalfLen;
            shipHalfW = keepHalfW;
            shipSink = keepSink;
            shipTurn = keepTurn;
            helmLocal = keepHelm;
            return built;
        }

        void ShareBardSong(Fighter f, string clip, bool play)
        {
            // Only the local player's songs are broadcast, and a null clip is sent as an empty
            // string.
            if (!WorldNet.Online || f != player) return;
            WorldNet.I.SendBroadcast(Pack(38, w =>
            {
                w.Write(play);
                w.Write(clip ?? "");
            }));
        }

        void OnSongBroadcast(uint from, BinaryReader r)
        {
            bool play = r.ReadBoolean();
            string clip = r.ReadString();
            Fighter f = RemoteFighter(from);
            if (f == null) return;
            // Clips that start with "@" carry a performer state, not a song: "@dance" sets 2 and
            // any other "@" clip sets 1.
            if (clip.StartsWith("@"))
            {
                Performers.Set(f, clip == "@dance" ? 2 : 1, play);
                return;
            }
            if (play) BardSong.Play(f, clip, false, 0.6f);
            else BardSong.Stop(f, false, 0.5f);
        }
    }
}
