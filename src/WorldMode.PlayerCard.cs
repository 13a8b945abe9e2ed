/*
 * Draws the PK toggle and a floating card of actions for another online player, adds PK visuals to
 * players, and keeps one interactable per living remote player. The card runs on shared fields:
 * cardId (0 means closed), cardAtMouse and cardMouse for placement, cardOpenAt for the slide-in
 * and click grace, and cardVolDrag for the voice slider. OpenPlayerMenu and OpenPlayerCardAt set
 * these fields. DrawPlayerCard runs on every GUI event, rebuilds the action list through
 * CardActions each time, and closes the card by zeroing cardId. Actions that message a player send
 * byte packets from Pack, which holds a leading kind byte and an optional payload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SelvaNex {
public partial class WorldMode : MonoBehaviour {
	void DrawPvpToggle(Rect r) {
		string pvpHint;
		bool on = Save.pvpOn;
		UnityEngine.Event e = UnityEngine.Event.current;
		bool hover = r.Contains(e.mousePosition);
		// The track is PkRed when on and a faint white when off; hovering lightens it 15% toward
		// white.
		Color track = on ? PkRed : new Color(1f, 1f, 1f, 0.12f);
		Gui.RoundRect(r, new Color(0.04f, 0.03f, 0.06f, 0.9f), r.height / 2f);
		Gui.RoundRect(new Rect(r.x + 2f, r.y + 2f, r.width - 4f, r.height - 4f), hover ? Color.Lerp(track, Color.white, 0.15f) : track, (r.height - 4f) / 2f);
		Gui.RoundFrame(r, on ? new Color(1f, 0.6f, 0.55f, 0.9f) : new Color(1f, 1f, 1f, 0.3f), 1.5f, r.height / 2f);
		float d = r.height - 8f;
		// The knob diameter is the height minus 8. With r.height 40, d is 32, and the knob sits at
		// xMax-36 when on or x+4 when off, leaving a 4 px margin.
		Rect knob = new Rect(on ? (r.xMax - d - 4f) : (r.x + 4f), r.y + 4f, d, d);
		Gui.RoundRect(knob, new Color(0.08f, 0.06f, 0.1f, 0.95f), d / 2f);
		WorldMode.PkIcon(new Rect(knob.x + 4f, knob.y + 4f, knob.width - 8f, knob.height - 8f), on ? PkRed : new Color(0.4f, 0.4f, 0.5f));
		// The label goes on the side opposite the knob, so it swaps sides with the state.
		Gui.Text(on ? new Rect(r.x + 12f, r.y, r.width - d - 20f, r.height) : new Rect(knob.xMax + 8f, r.y, r.width - d - 20f, r.height), on ? "PK LIGADO" : "PK DESLIGADO", 16, Color.white, TextAnchor.MiddleCenter, 1);
		if (hover) {
			pvpHint = (on ? "Clique para desligar. Ninguém poderá te atacar." : "Clique para ligar (pede confirmação). Você poderá lutar com outros jogadores que também ligaram o PK, fora das zonas seguras (cidade, Himmelstor e masmorras). Quem está no seu grupo nunca pode te atacar.");
			// The tooltip is not drawn here; it is stored as a closure in pendingTip, capturing r
			// and the hint text chosen above.
			pendingTip = delegate() {
				Tooltip(new Vector2(r.center.x, r.yMax + 6f), "Modo PK", pvpHint, PkRed, false);
			};
			// A left-button press toggles PK and consumes the event so nothing behind the switch
			// also reacts.
			if (e.type == EventType.MouseDown && e.button == 0) {
				TogglePvp();
				e.Use();
			}
		}
	}

	/// <summary>
	/// Works in two passes: ring recoloring happens every call but only on a change of state, and
	/// the mote spawning is throttled to once every 0.18 s.
	/// </summary>
	void UpdatePkFx(Vector3 pp) {
		foreach (Fighter f in fighters) {
			if (f == null || f.isMonster) {
				continue;
			}
			bool now = IsPk(f) && f.IsAlive;
			bool was;
			// TryGetValue leaves was false for a fighter not yet tracked, so a non-PK fighter seen
			// for the first time costs nothing.
			pkRingState.TryGetValue(f, out was);
			if (now != was) {
				pkRingState[f] = now;
				Transform ring = f.transform.Find("TeamRing");
				if (ring != null) {
					// Passing true includes inactive children, so hidden ring parts are recolored
					// too.
					MeshRenderer[] rends = ring.GetComponentsInChildren<MeshRenderer>(true);
					foreach (MeshRenderer rend in rends) {
						rend.sharedMaterial = VoxelFactory.Unlit(((now) ? PkRed : f.teamColor));
					}
				}
			}
		}
		pkFxT -= Time.deltaTime;
		if (pkFxT > 0f) {
			return;
		}
		pkFxT = 0.18f;
		using (NetSync.Scope ns = NetSync.Local()) {
			foreach (Fighter f2 in fighters) {
				if (f2 != null) {
					if (!f2.isMonster && f2.IsAlive && IsPk(f2)) {
						Vector3 fp = f2.transform.position;
						// Squared distance is compared with 35 squared (1225), so only PK players
						// within 35 units of pp emit motes.
						if ((fp - pp).sqrMagnitude <= 35f * 35f) {
							// The random angle in [0, 2π) puts the mote on a circle of radius 0.6
							// around the player's feet, lifted 0.1 and rising at 0.9.
							float ang = UnityEngine.Random.value * (float)Math.PI * 2f;
							Vector3 offs = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.6f;
							Fx.Mote(fp + offs + Vector3.up * 0.1f, Vector3.up * 0.9f, new Color(1f, 0.6f, 0.5f), PkRed, 0.05f, 0.6f, 0f);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Called from the interactable. Using the same player again closes the card, and the card is
	/// anchored to that player's fighter rather than the mouse.
	/// </summary>
	void OpenPlayerMenu(uint id) {
		if (!(WorldNet.Online)) {
			return;
		}
		if (cardId == id) {
			cardId = 0u;
			return;
		}
		cardId = id;
		cardVolDrag = false;
		cardAtMouse = false;
		cardOpenAt = Time.unscaledTime;
		Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
	}

	/// <summary>
	/// Opens at a GUI position and ignores id 0 and the local player's own id. Unlike
	/// OpenPlayerMenu it never toggles, so a repeat click keeps the card open.
	/// </summary>
	void OpenPlayerCardAt(uint id, Vector2 guiPos) {
		if (!(WorldNet.Online) || id == 0u || id == WorldNet.I.MyId) {
			return;
		}
		cardId = id;
		cardVolDrag = false;
		cardAtMouse = true;
		cardMouse = guiPos;
		cardOpenAt = Time.unscaledTime;
		Sfx.Play(Snd.Click, 0.5f, 1.2f, 0f);
	}

	/// <summary>
	/// Linear scan returning the first remote with an exact name match; 0 doubles as "not found"
	/// since no valid card id is 0.
	/// </summary>
	uint RemoteIdByName(string name) {
		if (WorldNet.I == null || string.IsNullOrEmpty(name)) {
			return 0u;
		}
		foreach (KeyValuePair<uint, WorldNet.Remote> kv in WorldNet.I.remotes) {
			if (kv.Value != null && kv.Value.name == name) {
				return kv.Key;
			}
		}
		return 0u;
	}

	static void BlockAttackMouse() {
		// Each call pushes the block 0.15 s past now in unscaled time, so calling it every frame
		// while hovering keeps attack clicks suppressed.
		KeyboardBrain.MouseBlockUntil = Time.unscaledTime + 0.15f;
	}

	/// <summary>
	/// Builds the actions in a fixed order. Inspect, whisper and the game hall always appear; the
	/// rest depend on party, friends, duel, trade, family and guild state. The aliases b, acts2 and
	/// b2–b8 all refer to the same list, and each run closure captures id and name.
	/// </summary>
	List<WorldMode.CardAction> CardActions(uint id, string name, WorldNet.Remote rm) {
		List<WorldMode.CardAction> acts = new List<WorldMode.CardAction>();
		List<WorldMode.CardAction> b = acts;
		WorldMode.CardAction c = default(WorldMode.CardAction);
		c.icon = "eye";
		c.label = "Inspecionar";
		c.color = Gui.Electric;
		c.run = delegate() {
			RequestInspect(id);
			return;
		};
		b.Add(c);
		List<WorldMode.CardAction> acts2 = acts;
		c = default(WorldMode.CardAction);
		c.icon = "chat";
		c.label = "Sussurrar";
		c.color = new Color(0.75f, 0.6f, 1f);
		c.run = delegate() {
			OpenChatWith("/w " + name + " ");
			return;
		};
		acts2.Add(c);
		if (!(IsPartyMember(id))) {
			// A party invite is offered only when you are not in a party or are its leader.
			if (!(InParty) || partyLeader == WorldNet.I.MyId) {
				List<WorldMode.CardAction> b2 = acts;
				c = default(WorldMode.CardAction);
				c.icon = "party";
				c.label = "Convidar para o grupo";
				c.color = WorldMode.PartyCol;
				c.run = delegate() {
					InviteToParty(id, name);
					return;
				};
				b2.Add(c);
			}
		}
		if (Save.friends.Contains(name) == false) {
			List<WorldMode.CardAction> b3 = acts;
			c = default(WorldMode.CardAction);
			c.icon = "heart";
			c.label = "Adicionar amigo";
			c.color = new Color(1f, 0.5f, 0.65f);
			c.run = delegate() {
				WorldNet.I.SendRelay(id, Pack(40, null));
				AddChat("Amigos", "Pedido enviado para " + name + ".", WorldMode.PartyCol);
				return;
			};
			b3.Add(c);
		}
		List<WorldMode.CardAction> b4 = acts;
		c = default(WorldMode.CardAction);
		c.icon = "party";
		c.label = "Jogar no Salão de Jogos";
		c.color = WorldMode.HallViolet;
		c.run = delegate() {
			CallToGameHall(name);
			return;
		};
		b4.Add(c);
		if (duelWith == 0u) {
			List<WorldMode.CardAction> b5 = acts;
			c = default(WorldMode.CardAction);
			c.icon = "swords";
			c.label = "Desafiar para duelo";
			c.color = new Color(1f, 0.45f, 0.4f);
			c.run = delegate() {
				// The duel invite window uses scaled Time.time, set 25 s ahead when the challenge
				// is sent.
				duelInviteUntil = Time.time + 25f;
				WorldNet.I.SendRelay(id, Pack(1, null));
				AddChat("Duelo", "Desafio enviado para " + name + ".", new Color(1f, 0.5f, 0.45f));
				return;
			};
			b5.Add(c);
		}
		if (!(showTrade)) {
			List<WorldMode.CardAction> b6 = acts;
			c = default(WorldMode.CardAction);
			c.icon = "chest";
			c.label = "Propor troca";
			c.color = Gui.Accent;
			c.run = delegate() {
				WorldNet.I.SendRelay(id, Pack(10, null));
				AddChat("Troca", "Pedido de troca enviado para " + name + ".", Gui.Accent);
				return;
			};
			b6.Add(c);
		}
		// Family invites appear only when the family already has 1 to 7 members and does not
		// contain this name.
		if (Save.family.Count > 0 && Save.family.Contains(name) == false && Save.family.Count < 8) {
			List<WorldMode.CardAction> b7 = acts;
			c = default(WorldMode.CardAction);
			c.icon = "heart";
			c.label = "Convidar para a família";
			c.color = WorldMode.FamilyCol;
			c.run = delegate() {
				InviteToFamily(id, name);
				return;
			};
			b7.Add(c);
		}
		if (myGuild != null) {
			// A null remote counts as guildless here.
			if (rm == null || string.IsNullOrEmpty(rm.guildName)) {
				// so convida se o rank permitir
				if (GuildCan(1)) {
					List<WorldMode.CardAction> b8 = acts;
					c = default(WorldMode.CardAction);
					c.icon = "guild";
					c.label = "Convidar para a guilda";
					c.color = WorldMode.GuildCol;
					c.run = delegate() {
						// Unlike the relay actions, the guild invite goes through SendSocial with
						// the target's name as payload, not the id.
						WorldNet.I.SendSocial(13, new Action<System.IO.BinaryWriter>((System.IO.BinaryWriter w) => {
							w.Write(name);
						}));
						AddChat("Guilda", "Convite enviado para " + name + ".", WorldMode.GuildCol);
					};
					b8.Add(c);
				}
			}
		}
		return acts;
	}
	void DrawPlayerCard() {
		if (cardId == 0u) {
			return;
		}
		WorldNet.Remote rm;
		// A card pointing at a remote that disappeared or went offline closes itself here.
		if (!(WorldNet.Online) || WorldNet.I == null || WorldNet.I.remotes.TryGetValue(cardId, out rm) == false || rm == null) {
			cardId = 0u;
			return;
		}
		Fighter f = rm.f;
		if (player != null) {
			if (f != null) {
				// ficou longe demais: fecha o card
				Vector3 d = f.transform.position - player.transform.position;
				// The card closes beyond 30 units, compared as 900 squared.
				if (d.sqrMagnitude > 30f * 30f) {
					cardId = 0u;
					return;
				}
			}
		}
		// nao empilha em cima de dialogo/painel/menu: card fecha
		if (dialog != null || BigPanel || menuOpen || dead) {
			cardId = 0u;
			return;
		}
		string name = rm.name;
		List<WorldMode.CardAction> acts = CardActions(cardId, name, rm);
		// card: so as acoes disponiveis + cabecalho + fechar, mais um bloco de volume da voz do jogador
		float w = 300f;
		float rw = 40f;
		bool voice = VoiceChat.I != null;
		// Each row is 40 px plus 4 px spacing. With 5 actions and voice chat, the height is 86 +
		// 5*44 + 8 + 58 = 372.
		float h = 86f + (float)acts.Count * (rw + 4f) + 8f + ((voice) ? 58f : 0f);
		// aberto pelo mouse: ao lado do ponteiro; aberto pra um player: ao lado dele
		Vector2 p;
		// When anchored to a player, the card uses a point at 62% of its controller height (2 if
		// it has none). Screen coordinates are divided by Gui.Scale and y is flipped, because
		// screen y grows upward and GUI y downward.
		if (!cardAtMouse && f != null && cam != null) {
			float cch = ((f.cc != null) ? f.cc.height : 2f);
			Vector3 sp = cam.WorldToScreenPoint(f.transform.position + Vector3.up * (cch * 0.62f));
			// A depth under 0.5 means the player is behind or nearly at the camera, so the card
			// closes instead of drawing.
			if (sp.z < 0.5f) {
				cardId = 0u;
				return;
			}
			p = new Vector2(sp.x / Gui.Scale + 34f, (float)(Screen.height - sp.y) / Gui.Scale - rw);
		} else {
			p = cardMouse + new Vector2(12f, -10f);
		}
		// The clamp keeps at least 12 px between the card and the GUI edges.
		p.x = Mathf.Clamp(p.x, 12f, Gui.W - w - 12f);
		p.y = Mathf.Clamp(p.y, 12f, Gui.H - h - 12f);
		// k ramps from 0 to 1 over about 0.14 s (1/7). It scales the alpha and slides the card up
		// from 10 px below.
		float k = Mathf.Clamp01((Time.unscaledTime - cardOpenAt) * 7f);
		Rect r = new Rect(p.x, p.y + (1f - k) * 10f, w, h);
		cardRect = r;
		UnityEngine.Event e = UnityEngine.Event.current;
		bool hover = r.Contains(e.mousePosition);
		if (hover) {
			// Hovering the card suppresses attack clicks so clicking a row doesn't also swing at
			// the world.
			BlockAttackMouse();
		}
		Gui.RoundRect(new Rect(r.x + 3f, r.y + 6f, r.width, r.height), new Color(0f, 0f, 0f, 0.35f * k), 16f);
		Gui.RoundRect(r, new Color(0.08f, 0.07f, 0.12f, 0.95f * k), 16f);
		Gui.RoundFrame(r, new Color(1f, 1f, 1f, 0.14f * k), 1.5f, 16f);
		Color tc = ((f != null) ? f.teamColor : Gui.Electric);
		Rect badge = new Rect(r.x + 14f, r.y + 14f, 52f, 52f);
		Gui.RoundRect(badge, Color.Lerp(tc, Color.black, 0.25f), 26f);
		Gui.RoundFrame(badge, new Color(1f, 1f, 1f, 0.5f), 2f, 26f);
		// The badge shows the uppercase first letter, or "?" for an empty name.
		Gui.Text(badge, string.IsNullOrEmpty(name) ? "?" : name.Substring(0, 1).ToUpperInvariant(), 24, Color.white, TextAnchor.MiddleCenter, 1);
		Gui.Text(new Rect(badge.xMax + 12f, r.y + 12f, w - 120f, 28f), name, 20, Color.white, TextAnchor.MiddleLeft, 1);
		// Faction 0 omits the tag; other values are clamped to index 0–2 of FactionNames.
		string sub = "Nv " + rm.level.ToString() + "  •  Arena " + rm.arenaLevel.ToString() + ((rm.faction > 0) ? ("  •  " + WorldGen.FactionNames[Mathf.Clamp(rm.faction - 1, 0, 2)]) : "");
		Gui.Text(new Rect(badge.xMax + 12f, r.y + 38f, w - 100f, 20f), sub, 13, new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleLeft, 0);
		if (string.IsNullOrEmpty(rm.guildName) == false) {
			Gui.Text(new Rect(badge.xMax + 12f, r.y + 56f, w - 100f, 18f), "[" + rm.guildTag + "] " + rm.guildName, 13, WorldMode.GuildCol, TextAnchor.MiddleLeft, 0);
		}
		Rect close = new Rect(r.xMax - 34f, r.y + 10f, 24f, 24f);
		bool ch2 = close.Contains(e.mousePosition);
		Gui.RoundRect(close, new Color(1f, 1f, 1f, ((ch2) ? 0.18f : 0.06f)), 12f);
		Gui.Text(close, "×", 18, new Color(1f, 1f, 1f, 0.8f), TextAnchor.MiddleCenter, 0);
		if (ch2 && e.type == EventType.MouseDown && e.button == 0) {
			cardId = 0u;
			e.Use();
			return;
		}
		Gui.Rect(new Rect(r.x + 14f, r.y + 78f, w - 28f, 1f), new Color(1f, 1f, 1f, 0.1f));
		float yy = r.y + 86f;
		foreach (WorldMode.CardAction act in acts) {
			WorldMode.CardAction a = act;
			Rect cell = new Rect(r.x + 8f, yy, w - 16f, rw);
			bool ch = cell.Contains(e.mousePosition);
			if (ch) {
				Gui.RoundRect(cell, new Color(a.color.r, a.color.g, a.color.b, 0.16f), 10f);
			}
			Rect ic = new Rect(cell.x + 8f, cell.y + 6f, 28f, 28f);
			Gui.RoundRect(ic, new Color(a.color.r, a.color.g, a.color.b, (ch) ? 0.95f : 0.75f), 8f);
			MapIcons.Glyph(new Rect(ic.x + 6f, ic.y + 6f, 16f, 16f), a.icon, Color.white);
			Gui.Text(new Rect(ic.xMax + 12f, cell.y, cell.width - 50f, rw), a.label, 16, ((ch) ? Color.white : new Color(1f, 1f, 1f, 0.85f)), TextAnchor.MiddleLeft, 0);
			// cardId is cleared before run, so an action that opens another card keeps the value
			// it sets.
			if (ch && e.type == EventType.MouseDown && e.button == 0) {
				e.Use();
				cardId = 0u;
				Sfx.Play(Snd.Click, 0.6f, 1f, 0f);
				a.run();
				return;
			}
			yy += rw + 4f;
		}
		// When the mute button consumes the click, the method returns before the outside-click
		// check below can close the card.
		if (voice && DrawCardVoice(new Rect(r.x + 14f, yy + 4f, w - 28f, 50f), name, e)) {
			return;
		}
		if (e.type == EventType.MouseDown && hover == false) {
			// Outside clicks within 0.1 s of opening are ignored.
			if (Time.unscaledTime - cardOpenAt > 0.1f) {
				cardId = 0u;
			}
		}
		if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape) {
			cardId = 0u;
			e.Use();
		}
	}

	// Bloco de volume da VOZ do jogador: slider 0..200% e botao no fim que
	// ativa/silencia. true = clique consumido pelo botao.
	bool DrawCardVoice(Rect vr, string name, UnityEngine.Event ev) {
		Gui.Rect(new Rect(vr.x, vr.y - 4f, vr.width, 1f), new Color(1f, 1f, 1f, 0.1f));
		bool muted = VoiceChat.IsMuted(name);
		float vol = VoiceChat.PlayerVolume(name);
		Color accent = new Color(0.55f, 1f, 0.65f);
		Gui.Text(new Rect(vr.x, vr.y + 2f, vr.width - 110f, 18f), "Volume da voz", 13, new Color(1f, 1f, 1f, 0.7f), TextAnchor.MiddleLeft, 0);
		// The percent text is drawn with Loc.Suspend set, and the previous value is restored right
		// after.
		bool loc = Loc.Suspend;
		Loc.Suspend = true;
		Gui.Text(new Rect(vr.x, vr.y + 2f, vr.width - 110f, 18f), Mathf.RoundToInt(vol * 100f).ToString() + "%", 13, ((muted) ? new Color(1f, 1f, 1f, 0.4f) : Color.white), TextAnchor.MiddleRight, 1);
		Loc.Suspend = loc;
		// trilha do slider
		Rect tr = new Rect(vr.x + 2f, vr.y + 30f, vr.width - 112f, 7f);
		// Volume runs from 0 to 2 and maps to a fill fraction of half that; 1.0 (100%) fills half,
		// where the tick on the next lines is drawn.
		float cur = Mathf.Clamp01(vol / 2f);
		Gui.RoundRect(tr, new Color(1f, 1f, 1f, 0.14f), 3.5f);
		// A minimum width of 7 keeps a rounded cap visible at 0%.
		Gui.RoundRect(new Rect(tr.x, tr.y, Mathf.Max(7f, tr.width * cur), tr.height), (muted) ? new Color(1f, 1f, 1f, 0.3f) : accent, 3.5f);
		Gui.Rect(new Rect(tr.x + tr.width * 0.5f - 1f, tr.y - 3f, 2f, tr.height + 6f), new Color(1f, 1f, 1f, 0.45f));
		Gui.RoundRect(new Rect(tr.x + tr.width * cur - 8f, tr.center.y - 8f, 16f, 16f), Color.white, 8f);
		// The hit area is 8 px wider on each side and 12 px taller on each side than the 7 px
		// track, so the thin bar is easy to grab.
		Rect hitv = new Rect(tr.x - 8f, tr.y - 12f, tr.width + 16f, tr.height + 24f);
		if (ev.type == EventType.MouseDown && ev.button == 0 && hitv.Contains(ev.mousePosition)) {
			cardVolDrag = true;
		}
		// arraste segue o cursor enquanto o mouse estiver preso no slider
		if (cardVolDrag) {
			if (ev.type == EventType.MouseDown || ev.type == EventType.MouseDrag) {
				// The cursor's fraction across the track is doubled: 75% across gives 1.5 (150%).
				// Values within 0.06 of 1, meaning 94% to 106%, snap to exactly 100%.
				float nv = Mathf.Clamp01((ev.mousePosition.x - tr.x) / tr.width) * 2f;
				if (Mathf.Abs(nv - 1f) < 0.06f) {
					nv = 1f;
				}
				// The volume is applied live while dragging but written out only by
				// SavePlayerVolumes when the button is released.
				VoiceChat.SetPlayerVolume(name, nv, false);
				ev.Use();
			}
		}
		// soltou: rawType pega o MouseUp mesmo se ja foi consumido
		if (cardVolDrag != false && ev.rawType == EventType.MouseUp) {
			cardVolDrag = false;
			VoiceChat.SavePlayerVolumes();
		}
		Rect tr2 = new Rect(vr.xMax - 98f, vr.y + 18f, 98f, 30f);
		bool hv = tr2.Contains(ev.mousePosition);
		Gui.RoundRect(tr2, ((muted) ? new Color(1f, 0.45f, 0.4f, ((hv) ? 0.5f : 0.35f)) : new Color(1f, 1f, 1f, ((hv) ? 0.16f : 0.07f))), 8f);
		Gui.RoundFrame(tr2, ((muted) ? new Color(1f, 0.5f, 0.45f, 0.9f) : new Color(1f, 1f, 1f, 0.25f)), 1f, 8f);
		Gui.TextFit(new Rect(tr2.x + 4f, tr2.y, tr2.width - 8f, tr2.height), ((muted) ? "Ativar voz" : "Silenciar"), 14, Color.white, TextAnchor.MiddleCenter, 0);
		if (hv && ev.type == EventType.MouseDown && ev.button == 0) {
			ev.Use();
			Sfx.Play(Snd.Click, 0.6f, 1f, 0f);
			// Flips the mute state and reports the click as consumed.
			VoiceChat.SetMuted(name, muted == false);
			return true;
		}
		return false;
	}

	// hitbox do nome na cabeca do remoto: clique no nome abre o card
	bool NameHover(Rect nameRect, uint id, Color c) {
		// Returns true whenever the cursor is over the name, even without a click. Hovering
		// underlines the name in its own color and blocks attack clicks.
		if (id == 0u || !(WorldNet.Online)) {
			return false;
		}
		UnityEngine.Event e = UnityEngine.Event.current;
		if (nameRect.Contains(e.mousePosition) == false) {
			return false;
		}
		WorldMode.BlockAttackMouse();
		Gui.Rect(new Rect(nameRect.x, nameRect.yMax - 2f, nameRect.width, 2f), new Color(c.r, c.g, c.b, 0.9f));
		if (e.type == EventType.MouseDown && e.button == 0) {
			OpenPlayerCardAt(id, e.mousePosition);
			e.Use();
		}
		return true;
	}

	static byte[] Pack(byte kind, Action<System.IO.BinaryWriter> write = null) {
		// Output is the kind byte followed by whatever write adds; Pack(10, null) yields the
		// single byte 10.
		using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
			using (System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms)) {
				w.Write(kind);
				if (write != null) {
					write(w);
				}
				// The writer is flushed before the stream's bytes are copied out.
				w.Flush();
				return ms.ToArray();
			}
		}
	}

	string RemoteName(uint id) {
		WorldNet.Remote rm;
		if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(id, out rm)) {
			return rm.name;
		}
		// Unknown ids fall back to the generic "jogador" label.
		return "jogador";
	}

	Fighter RemoteFighter(uint id) {
		WorldNet.Remote rm;
		if (WorldNet.I != null && WorldNet.I.remotes.TryGetValue(id, out rm)) {
			return rm.f;
		}
		// Returns null when the id is unknown; a known remote may also have a null fighter.
		return null;
	}

	/// <summary>
	/// Keeps remoteInter and interactables in step. A remote with no fighter, or a dead one, loses
	/// its interactable. A living one gets one created on first sight and then follows its
	/// fighter's position. Entries for remotes that left are removed at the end.
	/// </summary>
	void UpdatePlayerInteractables() {
		WorldNet net = WorldNet.I;
		if (net == null) {
			return;
		}
		foreach (WorldNet.Remote rm in net.remotes.Values) {
			Interactable it;
			// it stays null when the remote has no entry yet.
			remoteInter.TryGetValue(rm.id, out it);
			if (rm.f == null || !(rm.f.IsAlive)) {
				if (it != null) {
					interactables.Remove(it);
					remoteInter.Remove(rm.id);
				}
			} else {
				if (it == null) {
					// The id is copied to a local so the use closure opens this remote's card.
					uint rid = rm.id;
					it = new Interactable();
					it.radius = 3.2f;
					it.prompt = "Interagir com " + rm.name;
					it.use = new Action(delegate() {
						OpenPlayerMenu(rid);
					});
					remoteInter[rm.id] = it;
					interactables.Add(it);
				}
				it.pos = rm.f.transform.position;
				it.anchor = rm.f;
				// This overwrites the name-based prompt from creation, so the generic text is what
				// shows.
				it.prompt = "Interagir com jogador";
			}
		}
		// Departed ids are collected first because removing from remoteInter while enumerating it
		// would throw; the list is allocated only if something left.
		List<uint> gone = null;
		foreach (KeyValuePair<uint, Interactable> kv in remoteInter) {
			if (net.remotes.ContainsKey(kv.Key) == false) {
				(gone != null ? gone : (gone = new List<uint>())).Add(kv.Key);
			}
		}
		if (gone != null) {
			foreach (uint id in gone) {
				interactables.Remove(remoteInter[id]);
				remoteInter.Remove(id);
			}
		}
	}
}
}
