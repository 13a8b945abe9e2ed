using System.Linq;
using Unity.Netcode;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode.Components;

namespace SelvaNex {

// ================== world mode ==================

public partial class WorldMode : MonoBehaviour {

    // =================== SHIPS ===================

    // Each ship has its own hull: sailboat < caravel < galleon
    static float ShipMaxHp(int type) { return type == 2 ? 1500f : (type == 1 ? 2600f : 700f); }
    /// <summary>
    /// Type index is 0 = sailboat, 1 = galleon, 2 = caravel; the same mapping is used by every
    /// per-type table and switch below.
    /// </summary>
    int CurShipType { get { return IsGalleon ? 1 : (IsCaravel ? 2 : 0); } }
    /// <summary>
    /// A negative saved value means "full"; a stored value above the current max is capped, e.g. a
    /// caravel saved at 1800 reads as 1500.
    /// </summary>
    float ShipHp(int type) { float v = type == 2 ? Save.caravelHp : (type == 1 ? Save.galleonHp : Save.sailHp); return v < 0f ? ShipMaxHp(type) : Mathf.Min(v, ShipMaxHp(type)); }
    /// <summary>
    /// Full health is stored as -1 (anything within 0.01 of max), so ShipHp reads it back as max
    /// even if ShipMaxHp changes; values are clamped to 0..max first.
    /// </summary>
    void SetShipHp(int type, float v) { float m = ShipMaxHp(type); v = Mathf.Clamp(v, 0f, m); if (v >= m - 0.01f) v = -1f; if (type == 1) Save.galleonHp = v; else if (type == 2) Save.caravelHp = v; else Save.sailHp = v; }
    bool OwnsShip(int type) { return type == 2 ? Save.hasCaravel : (type == 0 ? Save.hasBoat : Save.hasGalleon); }
    /// <summary>
    /// Remaining rebuild time in seconds, never negative; zero means the ship is not rebuilding.
    /// </summary>
    float ShipCooldown(int type) { return Mathf.Max(0f, shipSunkUntil[type] - Time.time); }

    /// <summary>
    /// Hit test for a line attack of length len and width width starting at from; dir is used as a
    /// unit flat direction, so along is in metres.
    /// </summary>
    bool ShipInLine(Vector3 from, Vector3 dir, float len, float width) {
        if (!onBoat || boat == null || boatSinking) return false;
        foreach (var q in ShipPoints()) {
            Vector3 d = Combat.Flat(q - from);                       // strip y
            float along = Vector3.Dot(d, dir);
            // One metre of slack at both ends so a hull tip just past the line's start or end
            // still counts.
            if (along < -1f || along > len + 1f) continue;
            // Perpendicular distance from the line; the hull's half-width widens the hit band,
            // e.g. width 4 and shipHalfW 2 gives a 4 m band either side.
            if ((d - dir * along).magnitude < width * 0.5f + shipHalfW) return true;
        }
        return false;
    }
    bool ShipInCircle(Vector3 c, float r) {
        if (!onBoat || boat == null || boatSinking) return false;
        foreach (var q in ShipPoints()) if (Combat.Flat(q - c).magnitude < r + shipHalfW) return true;
        return false;
    }
    /// <summary>
    /// Approximates the hull by three sample points: centre, and 80% of the half-length toward bow
    /// and stern.
    /// </summary>
    Vector3[] ShipPoints() {
        Vector3 fwd = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward, p = boat.position;
        return new[] { p, p + fwd * shipHalfLen * 0.8f, p - fwd * shipHalfLen * 0.8f };
    }

    // Damage to the ship (enemies firing/bumping, or direct spells while you're on board): it hurts
    public void DamageShip(float dmg, Vector3 at) {
        // Ignored while sinking or for zero/negative damage, and only applies if you are aboard or
        // the current ship type is out.
        if (boat == null || boatSinking || dmg <= 0f || !(onBoat || ShipOut(CurShipType))) return;
        int t = CurShipType;
        float nh = ShipHp(t) - dmg;
        // Hurt time pauses natural repair for 12 s and holds the chip trail for 0.5 s; the bar
        // stays visible for 6 s.
        SetShipHp(t, nh); shipLastHurt = Time.time; shipBarUntil = Time.time + 6f;
        Vector3 fx = new Vector3(at.x, boat.position.y + 2f, at.z);
        // If the hit point is farther than the hull plus 2 m from the ship, the effect is placed
        // over the deck instead.
        if ((Combat.Flat(fx - boat.position)).magnitude > shipHalfLen + 2f) fx = boat.position + Vector3.up * 2.2f;
        using (NetSync.Scope _ns = NetSync.Local()) { Fx.Burst(fx, VoxelFactory.Hex("8a5a32"), 14, 6f, .16f, .8f, 14f, 1f, VoxelFactory.Hex("5a3a22")); Fx.Text("-" + Mathf.RoundToInt(dmg), fx + Vector3.up * 1.2f, new Color(1f, .62f, .3f), .8f, 1f); }
        if (onBoat) { Sfx.Play(Snd.Creak, .9f, UnityEngine.Random.Range(.7f, .9f), .06f); Fx.Shake(.25f, .2f); }
        // Sinking takes priority; below 30% of max a cracking warning replaces the per-hit
        // message.
        if (nh <= 0f) SinkShip();
        else if (nh <= ShipMaxHp(t) * 0.3f) ShipWarn("O casco está rachando!");
        else ShipWarn(ShipTitle(t) + (t == 2 ? " atingida!  -" : " atingido!  -") + Mathf.RoundToInt(dmg));
    }
    /// <summary>
    /// Order matters: the cooldown and full HP are written before the save at the end, so a reload
    /// never brings back a wrecked hull.
    /// </summary>
    void SinkShip() {   // ship destroyed: rescues you, cooldown, repairs
        int t = CurShipType;
        shipSunkUntil[t] = Time.time + 90f;
        SetShipHp(t, ShipMaxHp(t));                           // WILL repair it when summoned (those 90 s are the price)
        shipBarUntil = -99f;
        // The position and riding state are captured before onBoat is cleared, since rescue and
        // the banner depend on them.
        Vector3 sp = boat.position; bool wasRide = onBoat;
        onBoat = false; boatSpeed = 0f; seaSpin = 0f;
        if (player != null && wasRide) {          // kept riding -> rescued to land
            player.frozen = false; if (player.cc) player.cc.enabled = true;
            // Back to where you left land, or else the dock closest to the wreck
            Vector3 back = lastLandPos;
            // A zero lastLandPos means no shore was recorded; the nearest dock's land point (by
            // flat squared distance) is used instead. With no docks, back stays zero.
            if (back == Vector3.zero) {           // no record: the closest shore
                float best = float.MaxValue;
                foreach (var dk in gen.docks) { float d = (Combat.Flat(dk.land - sp)).sqrMagnitude; if (d < best) { best = d; back = dk.land + Vector3.up * 0.2f; } }
            }
            player.Teleport(back);
            if (CameraRig.I) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = 18f; CameraRig.I.SnapTo(back + Vector3.up, CameraRig.I.followDist); }
        }
        Fx.Banner((t == 2 ? "SUA " : "SEU ") + ShipTitle(t) + " AFUNDOU!", wasRide ? "você foi resgatado até a costa  •  reconstrução em 90 s (depois, F2)" : "reconstrução em 90 s (depois, F2)", new Color(1f, .45f, .35f), 3.2f);
        Sfx.Play(Snd.Shatter, 1f, .6f, .06f); Sfx.Play(Snd.Splash, 1f, .6f, .06f);
        NavalSunkNotify();
        // The animation owns hiding the boat; boatSinking blocks damage and hit tests until it
        // finishes.
        StartCoroutine(SinkBoatAnim(boat, sp));
        WorldSave.Save();
    }
    // Slow iceberg-style roll over ~3 s (no blurring)
    IEnumerator SinkBoatAnim(Transform b, Vector3 at) {
        // Runs for 3 s: the hull drops 6.6 m total while pitching 27° and rolling 42° to a random
        // side.
        boatSinking = true;
        float t = 0f, roll = Random.value < 0.5f ? -1f : 1f;
        while (t < 3f && b != null) {
            t += Time.deltaTime;
            b.position += Vector3.down * 2.2f * Time.deltaTime;
            b.rotation *= Quaternion.Euler(9f * Time.deltaTime, 0f, roll * 14f * Time.deltaTime);
            // About ten splash motes per second at the wreck spot, independent of frame rate.
            if (Random.value < Time.deltaTime * 10f) { using (NetSync.Scope _ns = NetSync.Local()) Fx.Mote(SeaY(at, 0.25f) + new Vector3(UnityEngine.Random.Range(-4f, 4f), 0, UnityEngine.Random.Range(-4f, 4f)),
                      Vector3.up * UnityEngine.Random.Range(1f, 3f), Color.white, VoxelFactory.Hex("8ad0f0"), 0.35f, 1f, 0f); }
            yield return null;
        }
        boatSinking = false;
        // Only hides it if the same boat is still current, so a ship summoned meanwhile is not
        // hidden.
        if (b != null && b == boat) b.gameObject.SetActive(false);   // back to the "sunken" state (button to summon again)
    }
    void UpdateShips(float dt) {
        if (player == null) return;
        // Natural repair: a wrecked ship slowly regains its shape (1.5%/s, ~66 s from zero), per
        // owned ship, not while it is being rebuilt or was hit in the last 12 s.
        for (int t = 0; t < 3; t++) if (OwnsShip(t) && ShipCooldown(t) <= 0f && !(CurShipType == t && Time.time - shipLastHurt < 12f))
            if (ShipHp(t) < ShipMaxHp(t)) SetShipHp(t, ShipHp(t) + ShipMaxHp(t) * 0.015f * dt);
        // "Back" notification when one of its cooldowns ends
        for (int t = 0; t < 3; t++) if (shipSunkUntil[t] > 0f && Time.time >= shipSunkUntil[t]) { shipSunkUntil[t] = 0f; if (OwnsShip(t)) Toast(ShipNames[t] + " reconstruído", "F2 no mar aberto para invocar", VoxelFactory.Hex("63b0ff")); }
        // ---- scan for summon spots ----
        shipScanT -= dt;
        // Scans every 0.3 s: the sailboat each time, the galleon and caravel on alternate scans,
        // so each of those refreshes every 0.6 s.
        if (shipScanT <= 0f) {
            shipScanT = .3f; ScanSea(0); shipScanFlip = !shipScanFlip;           // alternate galleon/caravel (less work per frame)
            if (shipScanFlip) ScanSea(1); else ScanSea(2);
        }
        if (seaSummonIt != null) { interactables.Remove(seaSummonIt); seaSummonIt = null; }   // the button is no longer used: the summon next to the ship is with F2
    }
    // One in-world summon point, placed at the spot of the ship that would be called
    void UpdateSeaSummon() {
        if (seaSummonIt == null) { seaSummonIt = new Interactable { radius = 26f, use = UseSeaSummon }; seaSummonIt.available = () => !onBoat && !Riding && !dead && (SummonReady(0) || SummonReady(1)); interactables.Add(seaSummonIt); }
        if (!interactables.Contains(seaSummonIt)) interactables.Add(seaSummonIt);
        bool r0 = SummonReady(0), r1 = SummonReady(1);
        // Galleon shown when ready and either it is the saved ship type or the sailboat isn't
        // ready; otherwise the sailboat.
        int show = r1 && (Save.shipType == 1 ? true : r0 == false) ? 1 : 0;       // if both, the galleon only when it is your current ship type
        // With no valid spot the point is moved 999 m above the player so it is out of reach.
        seaSummonIt.pos = seaSpotOk[show] ? seaSpot[show] : (player != null ? player.transform.position + Vector3.up * 999f : Vector3.zero);
        seaSummonIt.radius = show == 1 ? 96f : 26f;
        seaSummonIt.prompt = (r0 && r1) ? "Invocar um barco" : (show == 1 ? "Invocar o galeão" : "Invocar o veleiro");
    }
    // Can this ship be summoned right now (the reason is ignored here)
    bool SummonReady(int type) { string r; return CanSummon(type, out r); }
    // Summon from the in-world point: a chooser if both ships are ready
    void UseSeaSummon() {
        bool b0 = SummonReady(0), b1 = SummonReady(1);
        if (b0 && b1) {                                            // both -> small chooser on the card
            var pick = new Dialog { title = "Invocar um barco", color = VoxelFactory.Hex("63b0ff"), text = "Qual barco você quer chamar?" };
            pick.Add("Veleiro  (até 2 a bordo)", () => { dialog = null; TrySummonShip(0); });
            pick.Add("Galeão  (até 8 a bordo, canhões)", () => { dialog = null; TrySummonShip(1); });
            pick.Add("Cancelar", Close);
            dialog = pick;
        } else if (b1) TrySummonShip(1);
        else if (b0) TrySummonShip(0);
    }
    // One button per call-able ship while you stand at the summon point (left = sailboat, right = galleon)
    void DrawSeaSummonCard() {
        if (nearest == null || nearest != seaSummonIt) return;
        bool r0 = SummonReady(0), r1 = SummonReady(1);
        int n = (r0 ? 1 : 0) + (r1 ? 1 : 0);
        if (n == 0) return;
        // Buttons are 64 px with 12 px gaps, e.g. two buttons span 140 px, centred horizontally; x
        // advances 76 per button.
        float total = n * 64f + (n - 1) * 12f;
        float x = Gui.W * .5f - total * .5f, y = Gui.H - 336f - 64f - 30f;
        for (int t = 0; t < 2; t++) {
            if (t == 0 ? !r0 : !r1) continue;
            Rect r = new Rect(x, y, 64f, 64f);
            Color acc = t == 1 ? VoxelFactory.Hex("ffd37a") : VoxelFactory.Hex("63b0ff");
            Gui.Slot(r, true, acc, 14);
            float p = .5f + .5f * Mathf.Sin(Time.unscaledTime * 5f);
            Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(acc.r, acc.g, acc.b, .25f + .35f * p), 2f, 16);
            DrawShipIcon(new Rect(r.x + 8f, r.y + 10f, r.width - 16f, r.height - 18f), t, 1f, true);
            Gui.Text(new Rect(r.x - 20f, r.yMax + 2f, r.width + 40f, 18f), ShipNames[t], 13, Color.white, TextAnchor.UpperCenter, 1);
            if (GUI.Button(r, GUIContent.none, GUIStyle.none)) TrySummonShip(t);
            x += 76f;
        }
    }
    // Short warning shown just above the ship's HP bar
    void ShipWarn(string t) { shipWarn = t; shipWarnUntil = Time.time + 2.2f; }
    // Centered HUD bar just above the action bar: ship icon (erc) + percentage; the fill loses at the
    // same speed as the rest of the HP bars (a chip trails behind); pops in when you're hit, then fades away.
    void DrawShipHpHud() {
        if (!onBoat || boat == null) return;
        // While hidden the chip resets to full so the next hit starts the trail from the top.
        if (!(Time.time < shipBarUntil)) { shipChip = 1f; return; }
        int t = CurShipType;
        // The bar fades out over its last 0.6 s.
        float f = ShipHp(t) / ShipMaxHp(t), fade = Mathf.Clamp01((shipBarUntil - Time.time) / .6f);
        // The chip jumps up on repair immediately, but falls only after 0.5 s without hits, at 50%
        // of the bar per second.
        if (shipChip < f) shipChip = f;
        else if (Time.time - shipLastHurt > .5f) shipChip = Mathf.MoveTowards(shipChip, f, Time.unscaledDeltaTime * .5f);
        float w = 460f, h = 64f;
        Rect r = new Rect(Gui.W * .5f - w * .5f, Gui.H - 140f - h - 14f, w, h);
        Color acc = (t == 1) ? VoxelFactory.Hex("ffd37a") : VoxelFactory.Hex("63b0ff");
        Gui.RoundRect(new Rect(r.x, r.y + 3, r.width, r.height), new Color(0, 0, 0, .3f * fade), 14);
        Gui.RoundRect(r, new Color(.03f, .04f, .09f, .82f * fade), 14);
        Gui.RoundFrame(r, new Color(acc.r, acc.g, acc.b, .85f * fade), 1.5f, 14);
        Rect icoR = new Rect(r.x + 10f, r.y + 8f, 58f, 48f);
        Gui.RoundRect(icoR, new Color(1, 1, 1, .06f * fade), 10);
        DrawShipIcon(new Rect(icoR.x + 5f, icoR.y + 4f, icoR.width - 10f, icoR.height - 8f), t, fade, true);
        float tx = icoR.xMax + 12f, inner = r.xMax - 14f - tx;
        Gui.Text(new Rect(tx, r.y + 7f, inner, 20f), (t == 1) ? "GALEÃO" : "VELEIRO", 14, new Color(acc.r, acc.g, acc.b, fade), TextAnchor.UpperLeft, 1);
        Gui.Text(new Rect(tx, r.y + 7f, inner, 20f), Mathf.CeilToInt(ShipHp(t)) + " / " + Mathf.RoundToInt(ShipMaxHp(t)), 14, new Color(1, 1, 1, fade), TextAnchor.UpperRight, 1);
        Rect bg = new Rect(tx, r.y + 32f, inner, 14f);
        Gui.RoundRect(bg, new Color(1, 1, 1, .10f * fade), 7);
        if (shipChip > f) Gui.RoundRect(new Rect(bg.x, bg.y, bg.width * shipChip, bg.height), new Color(1f, .95f, .85f, .75f * fade), 7);   // slow chip
        Color fill = f < .3f ? new Color(1f, .4f, .32f) : new Color(.95f, .72f, .38f); fill.a = fade;
        // A minimum 14 px fill keeps the rounded ends drawn for tiny values; below 0.5% it is not
        // drawn at all.
        if (f > .005f) Gui.RoundRect(new Rect(bg.x, bg.y, Mathf.Max(14f, bg.width * f), bg.height), fill, 7);
        Gui.RoundRect(new Rect(bg.x + 3f, bg.y + 2f, Mathf.Max(0f, bg.width * f - 6f), 4f), new Color(1, 1, 1, .22f * fade), 3);
        if (shipWarn != null && Time.time < shipWarnUntil) {    // warning just above the bar
            float a = Mathf.Clamp01((shipWarnUntil - Time.time) / .4f), p = .75f + .25f * Mathf.Sin(Time.unscaledTime * 10f);
            Rect wr = new Rect(Gui.W * .5f - 220f, r.y - 34f, 440f, 28f);
            Gui.RoundRect(wr, new Color(.25f, .05f, .03f, .6f * a), 10);
            Gui.Text(wr, shipWarn, 16, new Color(1f, .62f * p + .2f, .4f, a), TextAnchor.MiddleCenter, 1);
        }
    }
    // Where to summon ship #type right now: open water close to shore (mainland edge or island),
    // with enough room in front (it already has water due to the terrain itself)
    void ScanSea(int type) {
        seaSpotOk[type] = false;
        if (!OwnsShip(type) || onBoat || Riding || inSky || inDungeon || gen == null) return;
        Vector3 p = player.transform.position;
        bool inFog = gen.IsDeep(p.x, p.z);
        // Deep water counts as nearby if found at 12 or 24 m on any of 12 directions around the
        // player.
        if (!inFog) { for (int i = 0; i < 12 && !inFog; i++) { float a = i / 12f * Mathf.PI * 2f; inFog = gen.IsDeep(p.x + Mathf.Cos(a) * 24f, p.z + Mathf.Sin(a) * 24f) || gen.IsDeep(p.x + Mathf.Cos(a) * 12f, p.z + Mathf.Sin(a) * 12f); } }
        if (!inFog) return;                          // no deep water nearby: nowhere to summon
        Vector3 cand; float yaw;
        if (FindClearSea(p, type, out cand, out yaw)) { seaSpotOk[type] = true; seaSpot[type] = cand; seaSpotYaw[type] = yaw; }
    }
    // The nearest open water (edge + half-hull clearance + room in front) where THIS ship fits, or false
    bool FindClearSea(Vector3 from, int type, out Vector3 at, out float yaw) {
        at = from; yaw = 0f;
        if (gen == null) return false;
        float hl = HalfLenOf(type), hw = HalfWOf(type);
        // Candidate rings grow outward from minW to reach; the first clear spot found is the
        // nearest ring.
        float step = type == 2 ? 2.5f : (type == 1 ? 4f : 1.2f), reach = type == 2 ? 40f : (type == 1 ? 66f : 21f);   // per ship: step and how far out to look
        float minW = type == 0 ? 1f : 3f, stepW = type == 0 ? 2f : 3f;
        for (float width = minW; width <= reach; width += stepW)
            for (int m = 0; m < 2; m++) {            // bow in the normal facing direction of the spot, its side in the other
                float halfAlong = m == 0 ? hl : hw;
                // Ring radius leaves the hull's half extent along the facing direction, plus one
                // step, between the player and the hull.
                float rad = width + halfAlong + step;
                // Candidate count keeps points about 7 m apart, held to 12..72; e.g. radius 40 m
                // gives 36 candidates.
                int cands = Mathf.Clamp(Mathf.CeilToInt(2f * Mathf.PI * rad / 7f), 12, 72);  // candidates about 7 m apart around the circle
                for (int k = 0; k < cands; k++) {
                    float a = k / (float)cands * Mathf.PI * 2f;
                    Vector3 dirN = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                    Vector3 c = from + dirN * rad;
                    if (!gen.IsDeep(c.x, c.z)) continue;
                    // m == 1 turns the bow 90° so the ship lies side-on to the player.
                    Vector3 bow = m == 0 ? dirN : Vector3.Cross(Vector3.up, dirN);
                    if (FootprintClear(c, bow, type, step, true)) {
                        at = new Vector3(c.x, from.y, c.z);
                        yaw = Mathf.Atan2(bow.x, bow.z) * Mathf.Rad2Deg;
                        return true;
                    }
                }
            }
        return false;
    }
    // Summon a ship: a portal opens behind the spot, the hull grows out of it and settles on the
    // water, then the portal closes.
    IEnumerator ShipSummonCo(int type, Vector3 q, float yaw) {
        // shipPortalBusy is set for the whole open and rise, and cleared on every exit path.
        shipPortalBusy = true;
        float R = ShipPortalR(type), hl = HalfLenOf(type);
        Vector3 fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        float wy = 1f;                         // water level: the portal opens behind the stern, on the water
        // The portal sits hl + 4 m behind the stern so the hull emerges forward into its final
        // spot.
        Vector3 pc = new Vector3(q.x, wy + R * 0.6f, q.z) - fwd * (hl + 4f);
        Transform portal = MakeShipPortal(pc, fwd, R);
        yield return ShipPortalOpen(portal, pc, fwd, R);
        // The boat can be destroyed while the portal opens; the portal is then removed and the
        // summon abandoned.
        if (boat == null) { if (portal != null) Destroy(portal.gameObject); shipPortalBusy = false; yield break; }
        Vector3 baseScale = boat.localScale;
        boat.gameObject.SetActive(true); boatSinking = false; boatYaw = yaw; boatSpeed = 0f;
        Vector3 start = new Vector3(pc.x, wy - shipSink + R * 0.15f, pc.z), final = new Vector3(q.x, wy - shipSink, q.z);
        float dur = type == 1 ? 2.3f : (type == 2 ? 1.9f : 1.5f), t = 0f;
        Sfx.Play(Snd.Splash, .8f, type == 1 ? .6f : .85f, .06f);
        while (t < dur && boat != null) {
            // Cubic ease-out: fast exit from the portal, slowing as it settles.
            t += Time.deltaTime; float a = Mathf.Clamp01(t / dur), b = 1f - Mathf.Pow(1f - a, 3f);   // out of the portal growing and settling with the water
            Vector3 cur = Vector3.Lerp(start, final, b); cur.y += SeaH(cur.x, cur.z, Time.time) * 0.6f * b;
            boat.position = cur;
            boat.rotation = Quaternion.Euler(-7f * (1f - b) + Mathf.Sin(Time.time * 0.9f) * 1.2f * b, yaw, Mathf.Sin(Time.time * 1.1f) * 1.8f * b);
            // Grows from 12% to full size by about 74% of the duration, before the position
            // finishes settling.
            boat.localScale = baseScale * Mathf.Lerp(0.12f, 1f, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(a * 1.35f)));
            ShipPortalMotes(pc, fwd, R, 1f, 1f);
            if (a > 0.15f && UnityEngine.Random.value < 0.7f) { using (NetSync.Scope _ns = NetSync.Local()) { Vector3 stern = boat.position - fwd * hl * boat.localScale.z / Mathf.Max(0.01f, baseScale.z); Fx.Mote(new Vector3(stern.x + UnityEngine.Random.Range(-1f, 1f) * HalfWOf(type), wy + 0.2f, stern.z), Vector3.up * UnityEngine.Random.Range(.8f, 2f) - fwd * UnityEngine.Random.Range(.5f, 2f), Color.white, new Color(.6f, .85f, 1f, 0), UnityEngine.Random.Range(.3f, .6f) * (type == 1 ? 1.8f : 1f), UnityEngine.Random.Range(.5f, .9f), -3f); } }
            yield return null;
        }
        // Scale and position are forced to their end values, since the loop may stop a frame
        // short.
        if (boat != null) { boat.localScale = baseScale; boat.position = final; Save.boatX = final.x; Save.boatZ = final.z; Save.boatYaw = yaw;
            Fx.Ring(SeaY(final, 0.3f), .5f, VoxelFactory.Hex("63b0ff"), 40, type == 1 ? 16f : (type == 2 ? 12f : 9f), .1f, .35f, 0.7f);   // water bursts open around the hull
            Sfx.Play(Snd.Splash, 1f, type == 1 ? .7f : .9f, .06f); }
        shipPortalBusy = false;
        // The close is started, not awaited, so boarding and the toast happen while the portal
        // closes.
        StartCoroutine(ShipPortalClose(portal, pc, fwd, R));
        if (boat == null) yield break;
        if (type == 1) Toast("O galeão chegou!", "nade até ele e aperte F para embarcar (escadas de corda no meio do costado)  •  F2 guarda", VoxelFactory.Hex("63b0ff"));
        else if (type == 2) Toast("A caravela chegou!", "nade até ela e aperte F para embarcar  •  F2 guarda", ShipAccent(2));
        else if (player != null && !onBoat && !Riding && !dead) Board();   // the sailboat: you board it right away
        WorldSave.Save();
    }
    // Dismiss: the hull slides into a portal ahead of the bow and shrinks away
    IEnumerator ShipDismissCo(int type) {
        shipPortalBusy = true;
        float R = ShipPortalR(type), hl = HalfLenOf(type);
        Vector3 fwd = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
        float wy = 1f;
        Vector3 at = boat.position;
        Vector3 pc = new Vector3(at.x, wy + R * 0.6f, at.z) + fwd * (hl + 4f);
        Transform portal = MakeShipPortal(pc, fwd, R);                // opens ahead of the bow, on the water
        yield return ShipPortalOpen(portal, pc, fwd, R);
        if (boat == null) { if (portal != null) Destroy(portal.gameObject); shipPortalBusy = false; yield break; }
        Vector3 baseScale = boat.localScale, start = boat.position;
        // The end point sits hl + 4 m ahead of the bow, slightly below the waterline.
        Vector3 end = new Vector3(pc.x, wy - shipSink + R * 0.15f, pc.z);   // sinks into the portal
        float yaw = boatYaw, dur = type == 1 ? 2.1f : (type == 2 ? 1.8f : 1.4f), t = 0f;   // big ships take longer
        while (t < dur && boat != null) {
            t += Time.deltaTime; float a = Mathf.Clamp01(t / dur), b = a * a * (3f - 2f * a);
            boat.position = Vector3.Lerp(start, end, b);              // slides into the portal
            boat.rotation = Quaternion.Euler(-6f * b, yaw, Mathf.Sin(Time.time * 1.1f) * 1.8f * (1f - b));
            // Shrinking starts after the first 25% of the slide and reaches 8% size at the end.
            boat.localScale = baseScale * Mathf.Lerp(1f, 0.08f, Mathf.Clamp01((a - 0.25f) / 0.75f));
            ShipPortalMotes(pc, fwd, R, 1f, 1f);
            yield return null;
        }
        // The scale is restored after hiding so the next summon starts from the original size.
        if (boat != null) { boat.gameObject.SetActive(false); boat.localScale = baseScale; boatSpeed = 0f; }
        shipPortalBusy = false; yield return ShipPortalClose(portal, pc, fwd, R);
        Toast(type == 1 ? "Galeão guardado" : (type == 2 ? "Caravela guardada" : "Veleiro guardado"), "no mar aberto, F2 invoca de novo", ShipAccent(type));
        WorldSave.Save();
    }
}
}
