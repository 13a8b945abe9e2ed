/*
 * Drives the first-person weapon effects, the Hall match lifecycle and the on-screen HUD for this
 * mode. Firing and reloading spawn camera-local sparks, casings and magazine debris, and
 * UpdateVmFx advances them each frame together with heat-driven smoke, a spin rotor and a pulsing
 * core. The offline, standalone and online entry points apply a settings string, copy the roster
 * and build seat definitions before starting a match or a network join. LeaveMatch and HallEnd
 * shut down networking and report the outcome through MatchOver. OnGUI draws the waiting, results
 * or in-match layers according to the current state, and it decays its timers only on Repaint
 * events.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
	public partial class FpsMode : MonoBehaviour, IHallMode
	{
		/// <summary>
		/// Maps a point from t's local space into handCam's local space, so effects parented under
		/// the camera line up with the weapon model. If either transform is missing, it returns a
		/// fixed camera-local point instead.
		/// </summary>
		Vector3 VmLocal(Transform t, Vector3 offset)
		{
			if (t == null || handCam == null)
				return new Vector3(0.15f, -0.12f, 0.6f);
			return handCam.transform.InverseTransformPoint(t.TransformPoint(offset));
		}

		/// Flash, fagulhas e cápsulas — todos em espaço local da câmera (flutuam com o visor).
		void VmFireFx(WDef w)
		{
			if (handCam == null || vp == null) return;
			Vector3 muz = VmLocal(vp.muzzle, Vector3.zero);
			// InverseTransformDirection applies only rotation, which gives a pure direction. When
			// there is no muzzle, it uses the camera's own forward.
			Vector3 fwd = handCam.transform.InverseTransformDirection(vp.muzzle != null ? vp.muzzle.forward : handCam.transform.forward);
			// Sets the spark count per weapon: 9 for shotgun, 7 for sniper, and otherwise 3 for id
			// 0 and 5 for every other id.
			int n = w.kind == WKind.Shotgun ? 9 : (w.kind == WKind.Sniper ? 7 : (w.id == 0 ? 3 : 5));
			// Sparks take the weapon glow pushed 35% toward white. Every third spark (k = 0, 3,
			// 6…) is pure white instead.
			Color glow = Color.Lerp(w.glow, Color.white, 0.35f);
			for (int k = 0; k < n; k++)
			{
				// Jitters the direction by a random vector inside the unit sphere, with a wider
				// cone for shotguns (0.7) than for others (0.45). It then renormalizes so the
				// jitter changes only the direction.
				Vector3 d = (fwd + UnityEngine.Random.insideUnitSphere
					* (w.kind == WKind.Shotgun ? 0.7f : 0.45f)).normalized;
				VmSpawn(muz + fwd * 0.02f, d * UnityEngine.Random.Range(1.2f, RespawnDelay),
					k % 3 == 0 ? Color.white : glow,
					UnityEngine.Random.Range(0.006f, 0.013f),
					UnityEngine.Random.Range(0.08f, 0.20f), 0f, 5f, true);
			}
			// Casings are ejected only for the pistol id and for the Semi and Shotgun kinds.
			if (w.id == W_Pistola || w.kind == WKind.Semi || w.kind == WKind.Shotgun)
			{
				// The ejection point is a small offset on the slide, or on the body when there is
				// no slide.
				Vector3 eject = VmLocal(vp.slide != null ? vp.slide : vp.body, new Vector3(0.03f, 0.01f, 0f));
				Vector3 right = handCam.transform.InverseTransformDirection(vmGun != null ? vmGun.right : handCam.transform.right);
				Vector3 up = handCam.transform.InverseTransformDirection(vmGun != null ? vmGun.up : handCam.transform.up);
				Color cas = w.kind == WKind.Shotgun ? ShellRed : Color.Lerp(w.glow, H("d9b45a"), 0.5f);
				// Casings fly right and up with a slight backward kick (-fwd * 0.2), so they arc
				// out to the side of the gun.
				VmSpawn(eject, right * UnityEngine.Random.Range(0.9f, 1.4f)
					+ up * UnityEngine.Random.Range(0.7f, 1.2f) - fwd * 0.20f, cas,
					w.kind == WKind.Shotgun ? 0.018f : 0.011f, 0.55f, 4.5f, 0.4f, false);
			}
			// Each shot adds heat, 0.07 for the pistol and 0.2 for other weapons, capped at 1.5.
			// For example, eight non-pistol shots from zero would reach 1.6, which clamps to 1.5.
			// UpdateVmFx cools this value and emits smoke while it is above 0.55.
			vmHeat = Mathf.Min(1.5f, vmHeat + (w.id == W_Pistola ? 0.07f : 0.2f));
			// Gives the rotor a spin impulse, which UpdateVmFx relaxes back toward idle.
			vmSpinV += w.id == W_Pistola ? 260f : 620f;
			// UpdateVmFx fades this flare at 5 per second, so a shot's flare lasts 0.2 s.
			vmCoreFlare = 1f;
		}

		/// Carregador que cai — corpo com gravidade, colado na câmera (casa do FP).
		void VmDropMag()
		{
			// Nothing is spawned without a magazine model and an fx root to parent the copy under.
			if (vp == null || vp.mag == null || vmFxRoot == null) return;
			// worldPositionStays true makes the copy start exactly where the magazine model sits
			// while becoming a child of vmFxRoot. The copy is then forced active whatever the
			// source's state.
			var g = UnityEngine.Object.Instantiate(vp.mag.gameObject, vmFxRoot, true);
			g.SetActive(true);
			// Moves the copy and all its children onto HandLayer, matching the layer the hand
			// camera draws.
			SetLayerDeep(g.transform, HandLayer);
			Vector3 gDir = handCam.transform.InverseTransformDirection(Vector3.down);
			// Transform, velocity and age live in three parallel lists that must stay
			// index-aligned. UpdateVmFx removes entries from all three together.
			vmDebris.Add(g.transform);
			// The starting velocity is 0.6 downward plus 0.3 toward the gun's left, or world left
			// when there is no gun transform.
			vmDebrisV.Add(gDir * 0.6f + handCam.transform.InverseTransformDirection(
				vmGun != null ? -vmGun.right : Vector3.left) * 0.3f);
			vmDebrisT.Add(0f);
		}

		/// Simulação do view model por frame — fumaça de sistema, partículas balísticas
		/// e o giro do motor condensador.
		void UpdateVmFx(float dt, WDef w)
		{
			// EnsureVmFx is called before the camera check, so it runs even on frames where
			// nothing else does.
			EnsureVmFx();
			if (handCam == null) return;
			// Recomputes world-down in camera-local space every frame, so effects keep falling
			// toward the ground as the view turns.
			Vector3 gDir = handCam.transform.InverseTransformDirection(Vector3.down);

			// Pooled particles are recycled through their on flag. One that reaches its max life,
			// or whose transform is gone, is switched off and hidden rather than destroyed.
			for (int k = 0; k < vmFxPool.Count; k++)
			{
				var p = vmFxPool[k];
				if (!p.on) continue;
				p.life += dt;
				if (p.life >= p.max || p.t == null) { p.on = false; if (p.t != null) p.t.gameObject.SetActive(false); continue; }
				// Gravity is scaled per particle, so smoke's negative grav makes it rise. The drag
				// factor exp(-drag * dt) gives the same decay regardless of frame rate.
				p.v += gDir * p.grav * dt;
				p.v *= Mathf.Exp(-p.drag * dt);
				p.p += p.v * dt;
				p.t.localPosition = p.p;
				p.t.localRotation = Quaternion.AngleAxis(p.spin * dt, p.spinAx) * p.t.localRotation;
				float f = p.life / p.max;
				// Shrinking particles scale linearly to zero over their life. Others stay at full
				// size and then fade in the last 20%; for example, at f = 0.9 the scale is (1 -
				// 0.9) * 5 = 0.5.
				p.t.localScale = Vector3.one * p.size * (p.shrink ? (1f - f) : (f > 0.8f ? (1f - f) * 5f : 1f));
			}
			// The loop runs backward so that RemoveAt does not shift entries that are still to be
			// visited. Debris are real instantiated copies, so they are destroyed once they are
			// older than 0.8 s.
			for (int i = vmDebris.Count - 1; i >= 0; i--)
			{
				var t = vmDebris[i];
				vmDebrisT[i] += dt;
				if (t == null || vmDebrisT[i] > 0.8f)
				{
					if (t != null) Destroy(t.gameObject);
					vmDebris.RemoveAt(i); vmDebrisV.RemoveAt(i); vmDebrisT.RemoveAt(i);
					continue;
				}
				// Debris use a fixed gravity of 9 units/s² in camera space and tumble at 220°/s
				// about x and 90°/s about z.
				vmDebrisV[i] += gDir * 9f * dt;
				t.localPosition += vmDebrisV[i] * dt;
				t.localRotation = Quaternion.Euler(220f * dt, 0f, 90f * dt) * t.localRotation;
			}

			// Heat cools at 0.45 per second, so it takes about 3.3 s to go from the 1.5 cap down
			// to zero.
			vmHeat = Mathf.MoveTowards(vmHeat, 0f, dt * 0.45f);
			if (vmHeat > 0.55f && vp != null && vp.muzzle != null)
			{
				vmSmokeT -= dt;
				if (vmSmokeT <= 0f)
				{
					// The interpolation factor runs from 0 at heat 0.55 to 1 at the 1.5 cap (a
					// span of 0.95). At the low end, the next puff comes after 0.16 s.
					vmSmokeT = Mathf.Lerp(0.16f, NetRate, (vmHeat - 0.55f) / 0.95f);
					Vector3 up = handCam.transform.InverseTransformDirection(Vector3.up);
					Color sc = Color.Lerp(new Color(0.55f, 0.55f, 0.6f), w.glow, 0.25f);
					// Smoke puffs drift upward with slight jitter. Their grav of -0.30 keeps them
					// rising, and they shrink as they age.
					VmSpawn(VmLocal(vp.muzzle, Vector3.zero), up * UnityEngine.Random.Range(0.12f, 0.25f)
						+ UnityEngine.Random.insideUnitSphere * 0.04f, sc,
						UnityEngine.Random.Range(0.012f, 0.02f), 0.7f, -0.30f, 1.2f, true);
				}
			}

			if (vp == null) return;
			// Spin speed relaxes toward an idle of 40°/s, and it slows faster the faster it spins.
			// Mathf.Repeat on the next line keeps the angle within [0, 360).
			vmSpinV = Mathf.MoveTowards(vmSpinV, 40f, dt * (120f + vmSpinV * StandH));
			vmSpinA = Mathf.Repeat(vmSpinA + vmSpinV * dt, 360f);
			// AngleAxis needs a real direction, so the rotor is left alone when its axis is near
			// zero.
			if (vp.spin != null && vp.spinAxis.sqrMagnitude > 0.01f)
				vp.spin.localRotation = Quaternion.AngleAxis(vmSpinA, vp.spinAxis);
			vmCoreFlare = Mathf.MoveTowards(vmCoreFlare, 0f, dt * 5f);
			if (vp.core != null)
			{
				// Ammo counts as low when the loaded rounds are at or below a fifth of capacity,
				// with a floor of 1. For example, a 30-round magazine is low at 6, and a 4-round
				// magazine is low at 1. Weapons with mag 0 never count as low.
				bool low = me != null && w.mag > 0 && me.mag[w.id] <= Mathf.Max(1, w.mag / 5);
				// The base pulse breathes by ±6%, and the flare adds up to 28%. When ammo is low,
				// the result is also multiplied by a flicker between 0.70 and 0.94.
				float pulse = (1f + 0.06f * Mathf.Sin(Time.time * RespawnDelay) + 0.28f * vmCoreFlare) * (low ? 0.82f + 0.12f * Mathf.Sin(Time.time * 14f) : 1f);
				// Multiplying by vmCoreScale keeps the pulse relative to the core's stored base
				// size.
				vp.core.localScale = vmCoreScale * pulse;
				if (w.kind == WKind.Bolt)
				{
					// For Bolt weapons, the core shows only when vmDrawT is negative or past 55%
					// of the interval, and it is always hidden when the magazine is empty.
					bool on = vmDrawT < 0f || vmDrawT > w.interval * 0.55f;
					if (me != null && me.mag[w.id] <= 0) on = false;
					// Checks activeSelf first so SetActive is not called every frame.
					if (vp.core.gameObject.activeSelf != on) vp.core.gameObject.SetActive(on);
				}
			}
		}

		// ======================================================= IHallMode
		public static IHallMode Hall { get { return I; } }
		public HallModeId Id { get { return FpsHallId; } }
		/// <summary>
		/// HallEnd invokes this callback with whether play should return to the room.
		/// </summary>
		public Action<bool> MatchOver { get; set; }

		public void CleanupForHall()
		{
			// A running match is exited before the hall flag is cleared.
			if (running) ExitCore();
			hallMode = false;
		}

		void ApplySettings(string settings)
		{
			hallSettings = settings ?? "";
			// Maps the game string ffa to 1, arms to 2 and dom to 3. Any other value, including
			// the default "tdm", maps to 0.
			var g = HallModes.Opt(hallSettings, "game", "tdm").ToLowerInvariant(); game = g == "ffa" ? 1 : (g == "arms" ? 2 : (g == "dom" ? 3 : 0));
			// A map index outside 0..4, including the default -1, picks a random map among the
			// five.
			int mi = HallModes.OptInt(hallSettings, "map", -1); mapId = mi >= 0 && mi < 5 ? mi : rng.Next(5);
			// Time is clamped to 120–1200 with a default of 480. Bot level is clamped to 0–2, fill
			// to MaxSoldiers, and kills per level to 1–3.
			timeLimit = Mathf.Clamp(HallModes.OptInt(hallSettings, "time", 480), 120, 1200);
			botLevel = Mathf.Clamp(HallModes.OptInt(hallSettings, "bot", 1), 0, 2);
			fillTo = Mathf.Clamp(HallModes.OptInt(hallSettings, "fill", 0), 0, MaxSoldiers);
			killsPerLevel = Mathf.Clamp(HallModes.OptInt(hallSettings, "kpl", 1), 1, 3);
		}

		void CopyRoster(IReadOnlyList<HallPlayer> roster)
		{
			// Drops null entries, sorts the rest by seat and truncates to MaxSoldiers, so the
			// highest seats are the ones cut.
			hallRoster.Clear();
			if (roster != null) for (int i = 0; i < roster.Count; i++) if (roster[i] != null) hallRoster.Add(roster[i]);
			hallRoster.Sort((a, b) => a.seat.CompareTo(b.seat));
			if (hallRoster.Count > MaxSoldiers) hallRoster.RemoveRange(MaxSoldiers, hallRoster.Count - MaxSoldiers);
		}

		/// <summary>
		/// Returns a clone of the profile's look, or a random look when there is no profile or
		/// look.
		/// </summary>
		CharacterLook MyLook() { return Profile.Current != null && Profile.Current.look != null ? Profile.Current.look.Clone() : CharacterLook.Random(); }

		/// <summary>
		/// Humans are seated first and bots after them, with seats numbered consecutively from 0.
		/// Online, each human is owned by its clientId. Every bot and the offline human are owned
		/// by myOwner.
		/// </summary>
		List<SeatDef> BuildDefs(bool online, ulong myOwner)
		{
			var defs = new List<SeatDef>();
			var players = new List<HallPlayer>(); var bots = new List<HallPlayer>();
			foreach (var p in hallRoster) (p.bot ? bots : players).Add(p);
			int s = 0;
			foreach (var p in players)
			{
				ulong owner = online ? p.clientId : myOwner;
				// Offline, só o primeiro humano fica com o assento próprio; os demais entram como bots.
				if (!online && defs.Count > 0) { bots.Insert(0, p); continue; }
				defs.Add(new SeatDef
				{
					seat = s++, name = RoomService.Clean(string.IsNullOrEmpty(p.name) ? "Atirador" : p.name, 20),
					owner = owner, bot = false, look = p.look != null ? p.look.Clone() : (owner == myOwner ? MyLook() : CharacterLook.RandomAny(rng))
				});
			}
			if (defs.Count == 0) // partida sem roster: fallback solo (ex.: sala teste)
				defs.Add(new SeatDef { seat = s++, name = BravanixMode.LoadName(), owner = myOwner, bot = false, look = MyLook() });
			int bi = 0;
			foreach (var p in bots)
			{
				if (defs.Count >= MaxSoldiers) break;
				defs.Add(new SeatDef
				{
					seat = s++, name = string.IsNullOrEmpty(p.name) || !p.bot ? BotName(bi) : p.name,
					// bots viram do host (offline: simulados localmente)
					owner = myOwner, bot = true, look = p.look != null ? p.look.Clone() : CharacterLook.RandomAny(rng), skill = BotSkill(botLevel, rng)
				});
				bi++;
			}
			// Pads the seats to at least two, or to fillTo if larger, but never past MaxSoldiers.
			// For example, one human with fill 8 gains 7 bots, and one human with fill 0 gains 1
			// bot.
			while (defs.Count < Mathf.Max(fillTo, 2) && defs.Count < MaxSoldiers)
			{
				defs.Add(new SeatDef { seat = s++, name = BotName(bi), owner = myOwner, bot = true, look = CharacterLook.RandomAny(rng), skill = BotSkill(botLevel, rng) });
				bi++;
			}
			// Teams are assigned only after every seat exists.
			AssignTeams(defs);
			return defs;
		}

		public void BeginOffline(string settings, IReadOnlyList<HallPlayer> roster)
		{
			// Enters the mode if needed and closes any earlier network session. Settings and
			// roster are loaded before BuildDefs, which reads both.
			if (!running) Enter(Camera.main);
			NetShutdown();
			hallMode = true;
			ApplySettings(settings); CopyRoster(roster);
			netRole = NetRole.Off; myNetId = 0;
			BeginMatch(BuildDefs(false, 0), 0);
		}

		/// Atalho teste direto para o Fronte Arcano, sem menu de modos.
		public void StartStandalone(string settings = "game=tdm;map=-1;bot=1;fill=8")
		{
			if (!running) Enter(Camera.main);
			NetShutdown();
			hallMode = false; ApplySettings(settings);
			hallRoster.Clear();
			// Sets up a single local human at seat 0. BuildDefs then pads the match with bots
			// according to fill.
			hallRoster.Add(new HallPlayer { clientId = 0, name = BravanixMode.LoadName(), look = MyLook(), seat = 0, ready = true });
			netRole = NetRole.Off; myNetId = 0;
			BeginMatch(BuildDefs(false, 0), 0);
		}

		public void BeginOnline(bool isHost, string settings, IReadOnlyList<HallPlayer> roster)
		{
			if (!running) Enter(Camera.main);
			NetShutdown();
			hallMode = true;
			ApplySettings(settings); CopyRoster(roster);
			nm = RoomService.EnsureManager();
			netRole = isHost ? NetRole.Host : NetRole.Client;
			// The host uses id 0, and clients use their NetworkManager local id.
			myNetId = isHost ? 0ul : nm.LocalClientId;
			mates.Clear();
			// Records every other human in the roster, keyed by clientId, leaving out bots and the
			// local player.
			foreach (var p in hallRoster) if (p != null && !p.bot && p.clientId != myNetId) mates[p.clientId] = new Mate { id = p.clientId, name = p.name ?? "?" };
			// Resets the handshake state before hooking the handlers, so no flags or data carry
			// over from an earlier session.
			hallStarted = false; hallWaitT = 0f; hallHelloT = 0f; hallReady.Clear(); hallStartData = null;
			netHandlers = false; NetHook();
			st = St.Joining; netStatus = "Preparando o Fronte Arcano...";
			// Only the host builds the map here, while clients stay in the Joining state.
			if (isHost) BuildMap(mapId);
		}

		public void PlayerLeft(ulong clientId)
		{
			// Every peer drops the leaver from its roster and mates. Only the host removes their
			// soldiers and broadcasts the freed seat.
			if (!hallMode) return;
			hallRoster.RemoveAll(p => p != null && !p.bot && p.clientId == clientId);
			mates.Remove(clientId);
			if (!NetHost) return;
			for (int i = soldiers.Count - 1; i >= 0; i--)
			{
				var v = soldiers[i];
				// Bots and the local soldier are never removed here.
				if (v.bot || v.owner != clientId || v == me) continue;
				// The seat is copied before RemoveSoldier so the message lambda can send it
				// afterward.
				int seat = v.seat;
				RemoveSoldier(v);
				NetSendAll(MGone, RoomService.Build(x => x.Write((byte)seat)), NetworkDelivery.ReliableFragmentedSequenced);
				AddFeedText(v.name + " saiu da partida");
			}
		}

		// == Ciclo Salão ⇄ partida ==

		void LeaveMatch()
		{
			// Standalone play exits directly. Offline hall play returns to the room. An online
			// host sends everyone back, and an online client leaves alone.
			if (!hallMode) { ExitCore(); if (onExit != null) onExit(); return; }
			if (!NetOn) { HallEnd(true); return; }
			if (NetHost) HallBackAll(); else HallEnd(false);
		}

		void HallBackAll()
		{
			// The host tells clients to go back to the lobby before HallEnd shuts its network
			// down.
			if (NetHost) NetSendAll(MToLobby, RoomService.Build(w => w.Write((byte)1)), NetworkDelivery.ReliableFragmentedSequenced);
			HallEnd(true);
		}

		/// Fecha a rede e a partida e devolve o controle ao Salão.
		void HallEnd(bool backToRoom)
		{
			// The guard turns repeated calls into no-ops. MatchOver fires last, after the network
			// and match are torn down.
			if (!hallMode) return;
			NetShutdown();
			hallMode = false;
			ExitCore();
			if (MatchOver != null) MatchOver(backToRoom);
		}

		void PlayAgainOffline()
		{
			// Only runs offline. It re-applies the saved settings, so a map setting of -1 rolls a
			// new random map, then resets stats and rebuilds the seats.
			if (NetOn) return;
			ApplySettings(hallSettings);
			foreach (var s in soldiers) { s.kills = s.deaths = s.score = s.assists = s.level = s.levelKills = s.streak = 0; }
			BeginMatch(BuildDefs(false, 0), 0);
		}

		// Feedback do atirador: marcador de acerto, som (agudo na cabeça) e número de dano.
		void MyHitFeedback(Soldier v, float dmg, bool head, Vector3 at)
		{
			float t = Time.unscaledTime;
			bool multi = t - myHitAt < NetRate;
			myHitAt = t;
			// A kill marker is kept only while its timer is still above 0.5; any other hit
			// replaces it with a normal marker.
			if (!hitMarkKill || hitMarkT <= 0.5f) hitMarkKill = false;
			hitMarkT = 1f;
			// A head marker stays lit while hits keep chaining together.
			hitMarkHead = head || (multi && hitMarkHead);
			// Hit sounds are throttled to one per 55 ms, so simultaneous hits such as shotgun
			// pellets do not stack.
			if (t - myHitSndAt > 0.055f)
			{
				myHitSndAt = t;
				if (head) { Sfx.Play(Snd.Coin, 0.50f, 2.1f); Sfx.Play(Snd.Zap, 0.30f, 1.9f); }
				else { Sfx.Play(Snd.Click, 0.55f, 2.4f); Sfx.Play(Snd.Hit, 0.22f, 1.6f, 0.04f); }
			}
			// Damage numbers show only when the setting is on and the damage is above 0.5; the
			// value is rounded for display.
			if (dmgNumbers && dmg > 0.5f && v != null)
			{
				// A zero point means no hit position was given, so the number appears 1.6 units
				// above v.pos.
				Vector3 p = at != Vector3.zero ? at : v.pos + Vector3.up * 1.6f;
				p += new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), 0.35f, UnityEngine.Random.Range(-0.25f, 0.25f));
				Fx.Text(Mathf.RoundToInt(dmg).ToString(), p,
					head ? new Color(1f, 0.35f, 0.3f) : new Color(1f, 1f, 1f), head ? 1.2f : RollCd, 0.75f);
			}
		}

		void KillConfirm(bool head)
		{
			Sfx.Play(Snd.Rune, 0.6f, 1.45f);
			Sfx.Play(Snd.Counter, 0.5f, head ? OldMapScale : 1.05f);
			if (head) Sfx.Play(Snd.Coin, 0.45f, 1.6f);
			killIconT = 1.6f; killIconHead = head;
		}

		void AddFeed(Soldier killer, Soldier victim, int weapon, bool head)
		{
			// Weapon codes 0..WeaponCount-1 are guns. Codes -1..-3 are grenades, mapped to index
			// -1 - weapon (for example, -2 gives 1). Anything else is "Queda".
			string w = weapon >= 0 && weapon < WeaponCount ? W(weapon).shortName
				: (weapon <= -1 && weapon >= -3 ? GrenadeNames[-1 - weapon] : "Queda");
			// With no killer, or a self-kill, the label is a grenade name or "Queda" even when a
			// gun code was passed.
			if (killer == null || killer == victim) w = weapon <= -1 && weapon >= -3 ? GrenadeNames[-1 - weapon] : "Queda";
			killFeed.Add(new FeedLine
			{
				a = killer != null && killer != victim ? killer.name : "", b = victim.name, w = w,
				head = head, ca = killer != null ? killer.color : HudDim,
				cb = victim.color, t = Time.unscaledTime, mine = killer == me || victim == me
			});
			// The feed keeps only the six newest lines.
			if (killFeed.Count > 6) killFeed.RemoveAt(0);
		}

		void AddFeedText(string text)
		{
			killFeed.Add(new FeedLine { a = "", b = text, w = "", ca = HudDim, cb = HudDim, t = Time.unscaledTime });
			if (killFeed.Count > 6) killFeed.RemoveAt(0);
		}

		void AddDamageDir(Vector3 from)
		{
			dmgDirs.Add(new DmgDir { from = from, t = Time.unscaledTime });
			if (dmgDirs.Count > 6) dmgDirs.RemoveAt(0);
		}

		// ======================================================= overlay
		void OnGUI()
		{
			if (!running)
			{
				return;
			}
			Gui.Begin();
			Event ev = Event.current;
			float dt = Time.unscaledDeltaTime;
			// OnGUI runs for several events per frame, so timers decay only on Repaint to tick
			// once per frame.
			if (ev.type == EventType.Repaint)
			{
				hitMarkT = Mathf.MoveTowards(hitMarkT, 0f, dt * (hitMarkKill ? 2.2f : 4f));
				killIconT = Mathf.MoveTowards(killIconT, 0f, dt * 1f);
				hurtT = Mathf.MoveTowards(hurtT, 0f, dt * 1.6f);
				// While the slow effect is active, frost holds at no less than 0.6, and it fades
				// at 1.2 per second afterward.
				frostT = me != null && me.slowT > 0f ? Mathf.Max(frostT, 0.6f) : Mathf.MoveTowards(frostT, 0f, dt * 1.2f);
			}

			// Records the frame count whenever pause, the arsenal or the results screen is up.
			if (paused || arsenalOpen || st == St.Results)
			{
				InputUtil.PadUiFrame = Time.frameCount;
			}

			if (st == St.Idle || st == St.Joining)
			{
				DrawWaiting();
				return;
			}
			if (st == St.Results)
			{
				DrawResults();
				return;
			}
			if (me == null)
			{
				return;
			}
			// Once a scoped weapon passes 0.95 aim-down-sights, the scope overlay replaces the
			// crosshair.
			bool sniperScoped = me.alive && W(me.weapon).scope && me.adsK > 0.95f;
			DrawScreenFx();
			if (sniperScoped)
				DrawScope();
			if (me.alive)
			{
				if (!sniperScoped)
					DrawCrosshair();
				DrawHitMarker();
				DrawDamageDirs();
				DrawNameplates();
				DrawPadLabels();
			}
			DrawMinimap();
			DrawTop();
			DrawFeed();
			if (me.alive)
			{
				DrawVitals();
				DrawAmmo();
				DrawWeaponBar();
			}
			else
			{
				DrawDeath();
			}
			DrawToast();
			if (Counting)
				DrawCountdown();

			// The scoreboard shows while Tab or Select is held, except when paused. Pause is drawn
			// last so it sits on top.
			if (InputUtil.KeyHeld(AVKey.Tab) || InputUtil.PadHeld(InputUtil.PadBtn.Select))
			{
				if (!paused)
				DrawBoard(false);
			}
			if (arsenalOpen)
			{
				DrawArsenal();
			}
			if (paused)
			{
				DrawPause();
			}
		}

		// ======================================================= mira
		/// Raio da mira em pixels: tangente da dispersão sobre a altura da tela.
		float SpreadPx(float deg)
		{
			// Example with fov 75, spread 2° and Gui.H 1080: tan 2° ≈ 0.0349 divided by tan 37.5°
			// ≈ 0.767 gives about 0.0455, times 540 ≈ 24.6 px.
			float fovV = cam != null ? cam.fieldOfView : 75f;
			return Mathf.Tan(deg * Mathf.Deg2Rad)
				/ Mathf.Tan(fovV * 0.5f * Mathf.Deg2Rad) * (Gui.H * 0.5f);
		}

		void DrawCrosshair()
		{
			WDef w = W(me.weapon);
			float cx = Gui.W * 0.5f, cy = Gui.H * 0.5f;
			Color ink = crossEnemy ? HudRed : HudWhite;
			Color soft = new Color(ink.r, ink.g, ink.b, 0.9f);
			Color shadow = new Color(0f, 0f, 0f, 0.45f);
			float ads = me.adsK;
			// Weapon id 7 gets its own blade crosshair. Its blades sit 8 px farther out while
			// meleeT is zero or above, and a glow frame fades in past 0.3 aim.
			if (w.id == 7) // ⚔ mira corpo a corpo: lâmina em "v" e raio de corte
			{
				float off = 16f + (me.meleeT >= 0f ? 8f : 0f);
				for (int side = -1; side <= 1; side += 2)
				{
					for (int k = -2; k <= 2; k++)
					{
						float a = k * 14f;
						var c = new Vector2(cx + side * off * Mathf.Cos(a * Mathf.Deg2Rad),
							cy + off * Mathf.Sin(a * Mathf.Deg2Rad));
						RotRect(new Rect(c.x - 1.4f, c.y - 4f, 2.8f, 8f), a * side, c, ink);
					}
				}
				if (me.adsK > 0.3f)
				{
					Color g = new Color(W(7).glow.r, W(7).glow.g, W(7).glow.b, me.adsK);
					Gui.RoundFrame(new Rect(cx - 12f, cy - 14f, 24f, 26f), g, 2.5f, 7f);
				}
				Gui.RoundRect(new Rect(cx - 2f, cy - 2f, 4f, 4f), soft, 2f);
				return;
			}
			if (w.kind == WKind.Melee)
			{
				Gui.RoundRect(new Rect(cx - 3f, cy - 3f, 6f, 6f), ink, 3f);
				return;
			}
			// The spread radius is clamped to 3–140 px.
			float r = Mathf.Clamp(SpreadPx(Spread(me, w)), 3f, 140f);
			// The crosshair fades with aim: fully visible below 0.4 and gone at 0.8. For example,
			// ads 0.6 gives 0.5.
			float vis = 1f - Mathf.Clamp01((ads - 0.4f) / 0.4f);
			if (vis > 0.02f)
			{
				var c = new Color(ink.r, ink.g, ink.b, ink.a * vis);
				var sh = new Color(0f, 0f, 0f, 0.45f * vis);
				switch (w.kind)
				{
					case WKind.Shotgun: // 3 pinos apontados ao centro: espalhamento
						if (w.shellLoad)
						{
							for (int p = 0; p < MaxSoldiers; p++)
							{
								float a = p * Mathf.PI * 2f / 12f;
								var q = new Vector2(cx + Mathf.Cos(a) * r, cy + Mathf.Sin(a) * r);
								Gui.RoundRect(new Rect(q.x - 2.5f, q.y - 2.5f, 5f, 5f), sh, 2.5f);
								Gui.RoundRect(new Rect(q.x - 2f, q.y - 2f, 4f, 4f), c, 2f);
							}
						}
						else
						{
							for (int p = 0; p < 3; p++)
							{
								// Three pins sit at -90°, 30° and 150°, each drawn as two bars at
								// ±135° to form a chevron pointing inward.
								float a = -90f + p * 120f;
								var d = new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad));
								var end = new Vector2(cx, cy) + d * (r + 6f);
								RotRect(new Rect(end.x - 7f, end.y - 1.5f, 9f, 3f), a + 135f, end, c);
								RotRect(new Rect(end.x - 7f, end.y - 1.5f, 9f, 3f), a - 135f, end, c);
							}
						}
						break;
					case WKind.Rocket: // anel segmentado + marcas de queda
						// The rocket ring never shrinks below a 14 px radius.
						float rr = Mathf.Max(r, 14f);
						for (int p = 0; p < 8; p++)
						{
							float a = p * 45f + 22.5f;
							var q = new Vector2(cx + Mathf.Cos(a * Mathf.Deg2Rad) * rr,
								cy + Mathf.Sin(a * Mathf.Deg2Rad) * rr);
							RotRect(new Rect(q.x - 4f, q.y - 1.2f, 8f, 2.4f), a + 90f, q, c);
						}
						Gui.Rect(new Rect(cx - 6f, cy + rr + 6f, 12f, 2f), c);
						Gui.Rect(new Rect(cx - 3f, cy + rr + 11f, 6f, 2f), c);
						break;
					case WKind.Chain: // losango pulsante
						// The diamond pulses only while fireCd is above -0.1.
						float pr = r + 7f + Mathf.Sin(Time.unscaledTime * 12f) * (me.fireCd > -0.1f ? 1.5f : 0f);
						for (int p = 0; p < 4; p++)
						{
							float a = p * 90f;
							var q = new Vector2(cx + Mathf.Cos(a * Mathf.Deg2Rad) * pr,
								cy + Mathf.Sin(a * Mathf.Deg2Rad) * pr);
							RotRect(new Rect(q.x - 3.5f, q.y - 3.5f, 7f, 7f), 45f, q, sh);
							RotRect(new Rect(q.x - 2.5f, q.y - 2.5f, 5f, 5f), 45f, q, c);
						}
						break;
					case WKind.Sniper: // quatro marcas curtas em volta do centro
						for (int p = 0; p < 4; p++)
						{
							float a = p * 90f;
							var d = new Vector2(Mathf.Cos(a * Mathf.Deg2Rad), Mathf.Sin(a * Mathf.Deg2Rad));
							var end = new Vector2(cx, cy) + d * (r + 3f);
							RotRect(new Rect(end.x - 3f, end.y - 1f, 6f, 2f), a, end, c);
						}
						break;
					default:
						float arm = 11f, th = 2.4f;
						CrossArm(new Rect(cx - th * 0.5f, cy - r - arm, th, arm), c, sh);
						CrossArm(new Rect(cx - th * 0.5f, cy + r, th, arm), c, sh);
						CrossArm(new Rect(cx - r - arm, cy - th * 0.5f, arm, th), c, sh);
						CrossArm(new Rect(cx + r, cy - th * 0.5f, arm, th), c, sh);
						// Bolt weapons add two drop marks below the bottom arm, 6 px and 4 px
						// wide.
						if (w.kind == WKind.Bolt)
							for (int p = 1; p <= 2; p++) // marcas de queda abaixo da mira
								Gui.Rect(new Rect(cx - 4f + p, cy + r + arm + 4f + p * 5f, 8f - p * 2f, 1.6f), c);
						break;
				}
			}
			// The center dot is always drawn, over a slightly larger shadow.
			Gui.RoundRect(new Rect(cx - 2.6f, cy - 2.6f, 5.2f, 5.2f), shadow, 2.6f);
			Gui.RoundRect(new Rect(cx - 2f, cy - 2f, 4f, 4f), soft, 2f);
		}

		/// <summary>
		/// Draws a shadow 1 px larger on each side behind the arm.
		/// </summary>
		static void CrossArm(Rect r, Color c, Color sh)
		{
			Gui.Rect(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f), sh);
			Gui.Rect(r, c);
		}
	}
}
