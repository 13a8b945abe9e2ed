/*
 * Decides whether and where the player may call up a ship, starts the summon and dismiss
 * coroutines, draws the top HUD ship bar and ship slots, and builds voxel parts for ship looks
 * (striped sails with emblems, ropes, flags, figureheads). CanSummon is the single gate:
 * TrySummonShip uses it before acting, and DrawTopBuild calls it for each slot every GUI pass, so
 * its reason text doubles as tooltip text. Both read the per-type seaSpot, seaSpotOk and
 * seaSpotYaw arrays, while FootprintClear checks that a rotated ship rectangle fits in deep, open
 * water. Saved look strings in Save are parsed by ShipLook and written by SetShipLook in the same
 * comma format.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;
using UnityEngine.InputSystem;
#pragma warning disable CS0162, CS0618

namespace SelvaNex {
public partial class WorldMode : MonoBehaviour
{
	/// <summary>
	/// Tests a ship rectangle centred on c and facing fwd, with each half-size grown by margin,
	/// against a series of checks; the first failure returns false. The checks run in order: deep
	/// water at the four corners, deep water on a grid, world bounds, nearby docks, other boats,
	/// and finally an optional physics overlap.
	/// </summary>
	private bool FootprintClear(Vector3 c, Vector3 fwd, int type, float margin = 0f, bool physics = false) {
		fwd.y = 0f;
		// Flattening a vertical fwd leaves a near-zero vector, so +Z is used as the heading
		// instead.
		if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
		fwd.Normalize();
		// Horizontal perpendicular to the heading, for example fwd (0,0,1) gives right (1,0,0).
		Vector3 right = Vector3.Cross(Vector3.up, fwd);
		float halfLen = HalfLenOf(type) + margin;
		float halfW = HalfWOf(type) + margin;
		// Corners are tested on their own because the grid below only reaches the far edge when
		// the size is a multiple of step.
		for (int x = -1; x <= 1; x += 2)
			for (int z = -1; z <= 1; z += 2) {
				Vector3 p = c + fwd * (halfLen * (float)x) + right * (halfW * (float)z);
				if (!gen.IsDeep(p.x, p.z)) return false;
			}
		// Grid spacing: 2 for type 2, 1.5 for type 0, 3 for any other type.
		float step = type == 2 ? 2f : type == 0 ? 1.5f : 3f;
		for (float u = -halfLen; u <= halfLen + 0.01f; u += step)
			for (float v = -halfW; v <= halfW + 0.01f; v += step) {
				Vector3 p = c + fwd * u + right * v;
				if (!gen.IsDeep(p.x, p.z)) return false;
			}
		// The centre must stay 10 + halfLen inside WorldGen.Half on both axes; if halfLen were 8,
		// that is 18 units from the edge.
		float reserve = WorldGen.Half - 10f - halfLen;
		if (Mathf.Abs(c.x) > reserve || Mathf.Abs(c.z) > reserve) return false;
		// The half-diagonal gives a circle that encloses the rectangle; both points of every dock
		// must lie more than 6 units beyond it.
		float docRim = Mathf.Sqrt(halfLen * halfLen + halfW * halfW);
		foreach (Dock d in gen.docks) {
			Vector3 a = Combat.Flat(d.boat - c);
			Vector3 b = Combat.Flat(d.land - c);
			if (a.magnitude < docRim + 6f || b.magnitude < docRim + 6f) return false;
		}
		foreach (RemoteBoat rb in remoteBoats.Values) {
			if (rb.t == null || !rb.active) continue;
			Vector3 rb2 = Combat.Flat(rb.t.position - c);
			// Other boats need the rectangle's half-diagonal plus their own half length plus 2
			// units of clearance.
			if (rb2.magnitude < docRim + HalfLenOf(rb.type) + 2f) return false;
		}
		if (!physics) return true;
		float height = type == 2 ? 5f : type == 1 ? RWallH : 3.5f;
		// OverlapBox takes half extents, so the box spans y from 1.4 to 1.4 + 2·height; for type 2
		// that is 1.4 to 11.4.
		Vector3 centerY = new Vector3(c.x, 1.4f + height, c.z);
		Vector3 size = new Vector3(halfW, height, halfLen);
		Quaternion rot = Quaternion.LookRotation(fwd);
		// Checks all layers and ignores triggers; only the n hits written into clearHits are
		// looked at.
		int n = Physics.OverlapBoxNonAlloc(centerY, size, clearHits, rot, ~0, QueryTriggerInteraction.Ignore);
		for (int i = 0; i < n; i++) {
			Collider hit = clearHits[i];
			if (hit == null) continue;
			// Colliders belonging to the local boat or the player are ignored, and any other solid
			// collider blocks the spot.
			if (boat != null && hit.transform.IsChildOf(boat)) continue;
			if (player != null && hit.transform.IsChildOf(player.transform)) continue;
			return false;
		}
		return true;
	}

	/// <summary>
	/// True only while the active, non-sinking boat is of this type and owned.
	/// </summary>
	private bool ShipOut(int type) {
		return boat != null && boat.gameObject.activeSelf && !boatSinking
			&& CurShipType == type && OwnsShip(type);
	}

	/// <summary>
	/// Refuses to dismiss while aboard, while the portal is busy (with no message), or within 30 s
	/// of shipPvpHurtT. For example, if the ship was hurt at t=100 and it is now t=112, left is 18
	/// and the message shows 18 s.
	/// </summary>
	private void DismissShip(int type) {
		if (!ShipOut(type)) return;
		if (onBoat) {
			if (player != null) Fx.Text("Desembarque primeiro (F)", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.85f, 1.4f);
			Sfx.Play(Snd.Beep, 0.5f, 0.7f);
			return;
		}
		if (shipPortalBusy) return;
		float left = 30f - (Time.time - shipPvpHurtT);
		if (left > 0f) {
			if (player != null) Fx.Text("Navio em combate: guarde em " + Mathf.CeilToInt(left) + " s", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.6f, 0.45f), 0.85f, 1.6f);
			Sfx.Play(Snd.Beep, 0.5f, 0.7f);
			return;
		}
		StartCoroutine(ShipDismissCo(type));
	}

	/// Checa se é possível invocar o barco do tipo indicado e devolve o motivo se não der.
	private bool CanSummon(int type, out string why) {
		why = null;
		if (!OwnsShip(type)) { why = "Compre " + (type == 2 ? "uma caravela" : type == 1 ? "o galeão" : "um veleiro") + " com a Capitã Mara no Porto do Sol"; return false; }
		if (ShipCooldown(type) > 0f) { why = "Reconstruindo: " + Mathf.CeilToInt(ShipCooldown(type)) + " s"; return false; }
		if (onBoat || Riding || (player != null && OnSomeDeck(player.transform.position))) { why = "Você já está num barco"; return false; }
		if (inSky || inDungeon) { why = "Só perto do mar"; return false; }
		// Blocks summoning when the player's y is above 7, since 1 is taken off before comparing
		// with 6.
		if (player != null && (player.flying || player.transform.position.y - 1f > 6f)) { why = "Desça até perto da água para invocar"; return false; }
		if (shipPortalBusy) { why = "O portal ainda está aberto"; return false; }
		if (player != null && NearVillageForShip(player.transform.position)) { why = "Perto de vilas e cidades não dá para invocar barco"; return false; }
		// Reads the cached per-type spot instead of searching here, and gives a different message
		// for type 0.
		if (!seaSpotOk[type]) { why = type == 0 ? "Chegue mais perto do mar aberto" : "Não há mar livre perto com espaço para " + ShipThe(type); return false; }
		if (!RealSeaForShip(seaSpot[type]) || NearVillageForShip(seaSpot[type])) { why = "Só no mar aberto (não em lago, rio ou perto de vilas)"; return false; }
		return true;
	}

	/// <summary>
	/// Shows the CanSummon reason as floating text on failure. Otherwise it prepares the boat
	/// model, chooses a spot and yaw, and hands off to ShipSummonCo.
	/// </summary>
	private void TrySummonShip(int type) {
		string why;
		if (!CanSummon(type, out why)) {
			Fx.Text(why, player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.85f, 1.4f);
			Sfx.Play(Snd.Beep, 0.5f, 0.7f);
			return;
		}
		// The boat is rebuilt only when the saved type changes or no boat exists yet.
		if (Save.shipType != type || boat == null) {
			Save.shipType = type;
			BuildBoat();
		}
		Vector3 spot = seaSpot[type];
		Vector3 fresh; float freshYaw;
		// A fresh search from the player's position wins only if it also passes the sea and
		// village checks; otherwise the cached spot and cached yaw are used.
		if (FindClearSea(player.transform.position, type, out fresh, out freshYaw) && RealSeaForShip(fresh) && !NearVillageForShip(fresh)) { spot = fresh; seaSpotYaw[type] = freshYaw; }
		Vector3 pp = player.transform.position;
		// The last land position is only updated when standing on ground, 0.2 units above the
		// feet.
		if (player.cc != null && player.cc.isGrounded) lastLandPos = pp + Vector3.up * 0.2f;
		// Hiding the boat first makes ShipOut false while the summon coroutine runs.
		boat.gameObject.SetActive(false);
		StartCoroutine(ShipSummonCo(type, spot, seaSpotYaw[type]));
	}

		private bool BossBarVisible {
			get {
				if (boss != null && boss.IsAlive && player != null && boss.monsterDef != null) {
					// Shown while the fight is engaged or the boss is within ExploreRadius of the
					// player.
					return bossEngaged || (boss.transform.position - player.transform.position).magnitude <= ExploreRadius;
				}
				return false;
			}
		}

		/// <summary>
		/// Draws the ship HP bar (only aboard and before shipBarUntil) and then the slot row,
		/// stacking both below the boss bar when it shows (y 104 instead of 12).
		/// </summary>
		private void DrawTopBuild() {
		if (player == null || dead) return;
		float barsY = BossBarVisible ? 104f : 12f;
		if (onBoat && boat != null && Time.time < shipBarUntil) {
			int sh = CurShipType;
			float frac = ShipHp(sh) / ShipMaxHp(sh);
			// A healing rise snaps the chip bar up at once; a drop waits 0.5 s after the last hit,
			// then drains at 0.5 per second, so going from 0.8 to 0.6 takes 0.4 s.
			if (shipChip < frac) shipChip = frac;
			else if (Time.time - shipLastHurt > 0.5f) shipChip = Mathf.MoveTowards(shipChip, frac, Time.unscaledDeltaTime * 0.5f);
			// The bar fades out over the last 0.6 s before shipBarUntil.
			float fade = Mathf.Clamp01((shipBarUntil - Time.time) / 0.6f);
			float bw = LumberRegrow, bxx = Gui.W / 2f - bw / 2f;
			Rect sb = new Rect(bxx, barsY, bw, CorruptDonutOuter);
			Gui.RoundRect(sb, new Color(0.02f, 0.03f, 0.07f, 0.72f * fade), 12f);
			Color hull = VoxelFactory.Hex("63b0ff");
			Gui.RoundFrame(sb, new Color(hull.r, hull.g, hull.b, 0.9f * fade), 1.5f, 12f);
			Gui.Text(new Rect(bxx + 14f, barsY + 2f, 200f, GalHoldZ1), sh == 1 ? "GALEÃO" : "VELEIRO", 13, new Color(hull.r, hull.g, hull.b, fade), TextAnchor.UpperLeft, 1);
			Gui.Text(new Rect(bxx, barsY + 2f, bw - 14f, GalHoldZ1), Mathf.CeilToInt(ShipHp(sh)) + " / " + Mathf.RoundToInt(ShipMaxHp(sh)), 13, new Color(1f, 1f, 1f, fade), TextAnchor.UpperRight, 1);
			Rect shb = new Rect(bxx + 14f, barsY + 22f, bw - 28f, 10f);
			Gui.RoundRect(shb, new Color(1f, 1f, 1f, 0.1f * fade), 5f);
			if (shipChip > frac)
				Gui.RoundRect(new Rect(shb.x, shb.y, shb.width * shipChip, shb.height), new Color(1f, 0.95f, 0.85f, 0.75f * fade), 5f);
			Color hc = frac < 0.3f ? new Color(1f, 0.4f, 0.32f) : new Color(0.95f, 0.72f, 0.38f);
			hc.a = fade;
			// The fill is hidden at or below 0.5% and otherwise kept at least 10 px wide so it
			// stays visible.
			if (frac > 0.005f) Gui.RoundRect(new Rect(shb.x, shb.y, Mathf.Max(10f, shb.width * frac), shb.height), hc, 5f);
			barsY += 48f;
		} else shipChip = 1f;
		float totalW = CoreLeftW;
		float bx = Gui.W / 2f - totalW / 2f;
		string shipTip = null;
		bool anyShipReady = false;
		// Four slots 64 px apart: slots 0 and 1 are ship types 0 and 1, and slots 2 and 3 are "+"
		// placeholders.
		for (int k = 0; k < 4; k++) {
			Rect r = new Rect(bx + k * 64f, barsY, 54f, 54f);
			bool isShipSlot = k < 2;
			bool owned = isShipSlot && OwnsShip(k);
			string lockMsg = null;
			// The reason from CanSummon is kept as lockMsg for the hover tooltip.
			bool ready = isShipSlot && CanSummon(k, out lockMsg);
			if (ready) anyShipReady = true;
			Color iAc = ShipAccent(k);
			Gui.Slot(r, ready, iAc, 12f);
			if (ready) {
				float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f);
				Gui.RoundFrame(new Rect(r.x - 3f, r.y - 3f, r.width + 6f, r.height + 6f), new Color(iAc.r, iAc.g, iAc.b, 0.25f + 0.35f * pulse), 2f, 14f);
			}
			if (isShipSlot) DrawShipIcon(new Rect(r.x + 7f, r.y + 9f, r.width - 14f, r.height - 16f), k, ready ? 1f : owned ? 0.45f : 0.2f, ready);
			else Gui.Text(r, "+", 22, new Color(1f, 1f, 1f, 0.18f), TextAnchor.MiddleCenter, 0);
			if (isShipSlot && owned && ShipCooldown(k) > 0f) {
				// The cooldown shade is scaled against 90 s, so 45 s left covers half the slot.
				float fr = ShipCooldown(k) / 90f;
				Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f, r.width - 4f, (r.height - 4f) * fr), new Color(0f, 0f, 0f, 0.55f), 10f);
				Gui.Text(r, Mathf.CeilToInt(ShipCooldown(k)).ToString(), 16, Color.white, TextAnchor.MiddleCenter, 1);
			}
			Gui.KeyCap(new Rect(r.x - 6f, r.y - 6f, SvmFogCell, AltarTopR), "F" + (k + 1));
			if (isShipSlot && ShipOut(k) && !onBoat) {
				Rect dm = new Rect(r.x - 14f, r.yMax + 4f, r.width + 28f, 22f);
				bool dmH = dm.Contains(Event.current.mousePosition);
				Gui.RoundRect(dm, new Color(0.25f, 0.06f, 0.06f, dmH ? 0.95f : 0.75f), 9f);
				Gui.RoundFrame(dm, new Color(1f, 0.55f, 0.45f, dmH ? 1f : 0.6f), 1.2f, 9f);
				Gui.Text(dm, "Desinvocar", 12, Color.white, TextAnchor.MiddleCenter, 1);
				// An invisible button over the drawn rectangle carries the click.
				if (GUI.Button(dm, GUIContent.none, GUIStyle.none)) DismissShip(k);
				if (dmH) shipTip = ShipNames[k] + "  •  desinvocar (some do mar)";
			}
			if (r.Contains(Event.current.mousePosition)) {
				shipTip = isShipSlot ? ShipNames[k] + (ready ? "  •  pronto para invocar" : (lockMsg != null ? "  •  " + lockMsg : "")) : "Construção  •  em breve";
			}
		}
		// The hint moves down 28 px while a dismiss button sits under a slot.
		float hintY = barsY + 54f + 8f + ((ShipOut(0) || ShipOut(1)) && !onBoat ? 28f : 0f);
		if (shipTip != null) Gui.Text(new Rect(Gui.W / 2f - 300f, hintY, 600f, GalHoldZ1), shipTip, 13, Color.white, TextAnchor.UpperCenter, 1);
		else if (anyShipReady && !onBoat && !InputLocked) {
			string hint = "";
			string why;
			// seaSpotOk is tested first so CanSummon is skipped for types with no spot; the reason
			// string is discarded here.
			if (seaSpotOk[0] && CanSummon(0, out why)) hint += "F1  invocar veleiro";
			if (seaSpotOk[1] && CanSummon(1, out why)) hint += (hint.Length > 0 ? "     •     " : "") + "F2  invocar galeão";
			Rect hm = new Rect(Gui.W / 2f - 200f, hintY, 400f, SvmFogCell);
			Gui.RoundRect(hm, new Color(0.02f, 0.03f, 0.06f, 0.5f), 10f);
			Gui.Text(hm, hint, 14, Color.white, TextAnchor.MiddleCenter, 1);
		}
		}

	/// <summary>
	/// Maps the bool form to type 1 (galleon) or type 0.
	/// </summary>
	private static void DrawShipIcon(Rect r, bool galleon, float alpha, bool colored) { DrawShipIcon(r, galleon ? 1 : 0, alpha, colored); }

	/// Minibarco no icone da caixa: mostra o barco com quantos mastros ele de verdade tem.
	private static void DrawShipIcon(Rect r, int type, float alpha, bool colored) {
		bool twoMast = type == 1;
		Color wood = colored ? VoxelFactory.Hex("8a5a32") : new Color(0.55f, 0.55f, 0.6f);
		Color woodDark = colored ? VoxelFactory.Hex("5a3a22") : new Color(0.4f, 0.4f, 0.45f);
		Color sail = colored ? new Color(0.97f, 0.95f, 0.88f) : new Color(0.75f, 0.75f, 0.8f);
		Color pole = colored ? VoxelFactory.Hex("3a2a1c") : new Color(0.35f, 0.35f, 0.4f);
		Color wave = colored ? VoxelFactory.Hex("63b0ff") : new Color(0.5f, 0.55f, 0.65f);
		Color w = wood; w.a = alpha;
		Color wd = woodDark; wd.a = alpha;
		Color sl = sail; sl.a = alpha;
		Color pl = pole; pl.a = alpha;
		Color wv = wave; wv.a = alpha * 0.8f;
		float x = r.width, y = r.height;
		// agua
		Gui.RoundRect(new Rect(r.x, r.yMax - y * 0.1f, x, y * 0.1f), wv, 2f);
		// casco
		Gui.RoundRect(new Rect(r.x + x * 0.08f, r.y + y * 0.66f, x * 0.84f, y * 0.2f), w, 3f);
		Gui.RoundRect(new Rect(r.x + x * 0.18f, r.y + y * 0.82f, x * 0.64f, y * 0.1f), wd, 3f);
		if (twoMast) {
			// galeao: gache + 3 mastros
			Gui.RoundRect(new Rect(r.x + x * 0.06f, r.y + y * 0.56f, x * 0.22f, y * 0.12f), w, 2f);
			// Mast x positions and heights as fractions of the icon; each mast rises from y 0.66,
			// the top of the hull.
			float[] mx = { 0.3f, 0.52f, 0.74f };
			float[] mh = { 0.55f, 0.66f, 0.5f };
			for (int m = 0; m < 3; m++) {
				float cx = r.x + x * mx[m];
				Gui.Rect(new Rect(cx - 1f, r.y + y * (0.66f - mh[m]), 2f, y * mh[m]), pl);
				Gui.RoundRect(new Rect(cx - x * 0.09f, r.y + y * (0.7f - mh[m]), x * 0.18f, y * mh[m] * 0.38f), sl, 2f);
				Gui.RoundRect(new Rect(cx - x * 0.08f, r.y + y * (0.7f - mh[m] * 0.5f), x * 0.16f, y * mh[m] * 0.3f), sl, 2f);
			}
			// Four small dark squares drawn along the hull at y 0.72.
			for (int c2 = 0; c2 < 4; c2++) Gui.Rect(new Rect(r.x + x * (0.26f + c2 * 0.14f), r.y + y * 0.72f, 3f, 3f), new Color(0.1f, 0.08f, 0.06f, alpha));
		} else if (type == 2) {
			// caravela: 2 mastros + ponta dourada
			Gui.RoundRect(new Rect(r.x + x * 0.07f, r.y + y * 0.58f, x * 0.2f, y * 0.1f), w, 2f);
			float[] cx2 = { 0.38f, 0.64f };
			float[] ch = { 0.6f, 0.5f };
			for (int m = 0; m < 2; m++) {
				float cx = r.x + x * cx2[m];
				Gui.Rect(new Rect(cx - 1f, r.y + y * (0.66f - ch[m]), 2f, y * ch[m]), pl);
				Gui.RoundRect(new Rect(cx - x * 0.1f, r.y + y * (0.7f - ch[m]), x * 0.2f, y * ch[m] * 0.42f), sl, 3f);
				Gui.RoundRect(new Rect(cx - x * 0.085f, r.y + y * (0.72f - ch[m] * 0.5f), x * 0.17f, y * ch[m] * 0.32f), sl, 3f);
			}
			Gui.RoundRect(new Rect(r.x + x * 0.88f, r.y + y * 0.58f, x * 0.08f, y * 0.1f), colored ? new Color(0.95f, 0.78f, 0.35f, alpha) : w, 3f);
			for (int c2 = 0; c2 < 3; c2++) Gui.Rect(new Rect(r.x + x * (0.32f + c2 * 0.16f), r.y + y * 0.72f, 3f, 3f), new Color(0.1f, 0.08f, 0.06f, alpha));
		} else {
			// veleiro: 1 mastro + vela
			float mxPos = r.x + x * 0.5f;
			Gui.Rect(new Rect(mxPos - 1f, r.y + y * 0.04f, 2f, y * 0.64f), pl);
			Gui.RoundRect(new Rect(mxPos + 2f, r.y + y * 0.08f, x * 0.3f, y * 0.52f), sl, 3f);
			Gui.RoundRect(new Rect(mxPos - x * 0.22f, r.y + y * 0.24f, x * 0.2f, y * 0.36f), sl, 3f);
		}
	}

	private static string[] FigureNames { get { return ShipFigures.Names; } }

	/// <summary>
	/// Parses up to six comma-separated indexes, each clamped to ShipLookMax[i]-1. Missing or
	/// unparsable entries stay 0, so "2,abc" gives [2,0,0,0,0,0].
	/// </summary>
	public int[] ShipLook(int type) {
		int[] idx = new int[6];
		string s = type == 1 ? Save.shipLook1 : type == 2 ? Save.shipLook2 : Save.shipLook0;
		if (!string.IsNullOrEmpty(s)) {
			string[] parts = s.Split(',');
			for (int i = 0; i < 6 && i < parts.Length; i++) {
				int v;
				if (int.TryParse(parts[i], out v)) idx[i] = Mathf.Clamp(v, 0, ShipLookMax[i] - 1);
			}
		}
		return idx;
	}

	private void SetShipLook(int type, int[] l) {
		// Types other than 1 and 2 write to shipLook0, matching ShipLook's fallback.
		string packed = string.Join(",", l);
		if (type == 1) Save.shipLook1 = packed;
		else if (type == 2) Save.shipLook2 = packed;
		else Save.shipLook0 = packed;
	}

	/// <summary>
	/// A non-null buildLook takes precedence over the saved look.
	/// </summary>
	private int[] CurLook(int type) { return buildLook != null ? buildLook : ShipLook(type); }
	/// <summary>
	/// Index 0 or an out-of-range index falls back to orig.
	/// </summary>
	private static Color PalC(string[] pal, int i, string orig) { return VoxelFactory.Hex(i > 0 && i < pal.Length ? pal[i] : orig); }
	/// <summary>
	/// Splits the sail into strips, each a child pivot at its top edge, narrowing 2.5% per strip,
	/// with every second strip darkened 4% and a darker seam at its bottom. For h=4 and 4 strips,
	/// the pivots sit at y 2, 1, 0 and -1.
	/// </summary>
	private void SailCloth(Transform pivot, float w, float h, float thick, Color sail, int emblem, Color emblemCol, int strips = 4, bool noEmblem = false) {
		float sh = h / strips;
		Transform[] pieces = new Transform[strips];
		for (int i = 0; i < strips; i++) {
			float y = h / 2f - i * sh;
			Transform pc = VoxelFactory.Pivot(pivot, new Vector3(0f, y, 0f), "Strip");
			float s = w * (1f - i * 0.025f);
			VoxelFactory.Cube(pc, new Vector3(0f, -sh / 2f, 0f), new Vector3(s, sh + 0.02f, thick), Color.Lerp(sail, Color.black, i % 2 == 0 ? 0f : 0.04f), false, false, true, "v");
			VoxelFactory.Cube(pc, new Vector3(0f, -sh + 0.02f, 0f), new Vector3(s + 0.02f, 0.05f, thick + 0.02f), Color.Lerp(sail, Color.black, 0.18f), false, false, true, "v");
			pieces[i] = pc;
		}
		if (noEmblem) return;
		// With emblem 0 or an out-of-range emblem, one square patch goes at the sail centre,
		// parented to the middle strip.
		string[] shB = emblem > 0 && emblem < ShipEmblems.Length ? ShipEmblems[emblem] : null;
		if (shB == null) {
			float eSz = Mathf.Min(w, h) * NarrOut;
			// floor(h/2/sh) is strips/2, and the offset below cancels that pivot's height, giving
			// sail-local y 0.
			int strip = Mathf.Clamp(Mathf.FloorToInt(h / 2f / sh), 0, strips - 1);
			VoxelFactory.Cube(pieces[strip], new Vector3(0f, -(h / 2f - strip * sh), thick * 0.5f + 0.02f), new Vector3(eSz, eSz, 0.05f), emblemCol, false, false, true, "v");
			return;
		}
		// Each '#' in the 7×7 pattern becomes a cube parented to the strip containing its y. For
		// h=4 and sh=1, row 0 sits near y 0.94, which lands in strip 1 with a local y near -0.06.
		float sz = Mathf.Min(w, h) * 0.55f;
		float cell = sz / 7f;
		for (int row = 0; row < 7; row++) for (int col2 = 0; col2 < 7; col2++) {
			if (shB[row][col2] != '#') continue;
			float y = sz / 2f - (row + 0.5f) * cell;
			int strip = Mathf.Clamp(Mathf.FloorToInt((h / 2f - y) / sh), 0, strips - 1);
			float stripY = h / 2f - strip * sh;
			VoxelFactory.Cube(pieces[strip], new Vector3((col2 - 3f) * cell, y - stripY, thick * 0.5f + 0.02f), new Vector3(cell * 1.02f, cell * 1.02f, 0.05f), emblemCol, false, false, true, "v");
		}
	}

	/// <summary>
	/// Stretches a cube along local Z between a and b, skipping lengths under 0.01, where no
	/// direction can be taken.
	/// </summary>
	private static void Rope(Transform parent, Vector3 a, Vector3 b, float th, Color c) {
		Vector3 d = b - a;
		float len = d.magnitude;
		if (len < 0.01f) return;
		Transform r = VoxelFactory.Cube(parent, (a + b) * 0.5f, new Vector3(th, th, len), c, false, false, false, "v").transform;
		r.localRotation = Quaternion.LookRotation(d / len);
	}

	/// <summary>
	/// The flag extends toward -Z from its pivot, with a shorter stripe set further out.
	/// </summary>
	private static void MastFlag(Transform parent, Vector3 at, float w, float h, Color c, Color stripe) {
		Transform fp = VoxelFactory.Pivot(parent, at, "Flag");
		VoxelFactory.Cube(fp, new Vector3(0f, 0f, -w / 2f), new Vector3(0.06f, h, w), c, false, false, false, "v");
		VoxelFactory.Cube(fp, new Vector3(0f, 0f, -w * 0.62f), new Vector3(0.07f, h * 0.28f, w * 0.5f), stripe, false, false, false, "v");
	}

	/// <summary>
	/// Does nothing for kind 0 or below, or when no preset exists. The anchor is tilted 8° up, and
	/// the figure is moved down 0.85 and back 0.35.
	/// </summary>
	private static void Figurehead(Transform boat, int kind, Color trim, Color hull) {
		if (kind <= 0) return;
		byte[] p = ShipFigures.Preset(kind, false);
		if (p == null) return;
		// Ancora no alto da proa e mergulha 0,85 m p/ sumir na borda curva em vez de ficar sobre a ponta.
		Transform anc = VoxelFactory.Pivot(boat, new Vector3(0f, 1.55f, 10.75f), "Figurehead");
		anc.localRotation = Quaternion.Euler(-8f, 0f, 0f);
		GameObject fig = ShipFigures.Build(anc, p, "p" + kind, trim, hull);
		if (fig != null) fig.transform.localPosition = new Vector3(0f, -0.85f, -0.35f);
	}

}
}
