/*
 * Holds several features of the world mode: kart models built from cubes, a timed mount summon,
 * the mount slot on the HUD, ship-versus-ship damage between players, and night lighting. A summon
 * starts from the N key or a click on the slot and sets mountCastT to zero. UpdateMountCast
 * advances it each frame, cancels it on movement or damage, and calls ToggleMount once it reaches
 * 1.6 seconds. A hit on another player's boat goes to that boat's owner as relay message 92. The
 * owner checks and applies the damage, then reports a sinking to the last attacker with message
 * 93. Night glows are created switched off with zero alpha and are stored in nightLights.
 */
using System;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // Kart: chassi, bico, painel, banco, rodas, aerofólio e escape brilhante.
        static void GhKart(Transform t, Color body)
        {
            // Parts sit in the local space of t with +z as the front. The nose, dashboard and
            // steering sit at positive z, and the seat back, spoiler and exhaust sit at negative
            // z.
            Color dark = VoxelFactory.Hex("22202c");
            Color gold = VoxelFactory.Hex("e8c46a");
            VoxelFactory.Cube(t, new Vector3(0f, 0.28f, 0f), new Vector3(0.8f, 0.22f, 1.25f), body, false, false, true, "v");
            // The nose is the body color at 85% brightness, with alpha forced to 1.
            VoxelFactory.Cube(t, new Vector3(0f, 0.24f, 0.72f), new Vector3(0.6f, 0.16f, 0.3f),
                new Color(body.r * 0.85f, body.g * 0.85f, body.b * 0.85f, 1f), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.36f, 0.86f), new Vector3(0.64f, 0.06f, 0.12f), gold, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.4f, 0.3f), new Vector3(0.22f, 0.03f, 0.22f), gold, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.55f, -0.28f), new Vector3(0.5f, 0.42f, 0.12f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.42f, -0.12f), new Vector3(0.46f, 0.08f, 0.36f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.58f, 0.18f), new Vector3(0.32f, 0.06f, 0.06f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 0.5f, 0.2f), new Vector3(0.05f, 0.14f, 0.05f), dark, false, false, true, "v");
            // Four wheels: sx mirrors left and right, and z picks the rear (-0.42) or front (0.46)
            // axle. Each tire is centred at ±0.5 with width 0.2, so its outer face is at ±0.6, and
            // the gold hub at ±0.61 sits just outside it.
            foreach (float sx in new float[] { -1f, 1f })
                foreach (float z in new float[] { -0.42f, 0.46f })
                {
                    VoxelFactory.Cube(t, new Vector3(sx * 0.5f, 0.17f, z), new Vector3(0.2f, 0.34f, 0.34f), dark, false, false, true, "v");
                    VoxelFactory.Cube(t, new Vector3(sx * 0.61f, 0.17f, z), new Vector3(0.03f, 0.14f, 0.14f), gold, false, false, true, "v");
                }
            VoxelFactory.Cube(t, new Vector3(0f, 0.72f, -0.62f), new Vector3(0.94f, 0.06f, 0.22f), body, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(-0.3f, 0.55f, -0.6f), new Vector3(0.05f, 0.3f, 0.05f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0.3f, 0.55f, -0.6f), new Vector3(0.05f, 0.3f, 0.05f), dark, false, false, true, "v");
            // The exhaust is the only part built with a different combination of flag arguments.
            VoxelFactory.Cube(t, new Vector3(0f, 0.3f, -0.68f), new Vector3(0.24f, 0.12f, 0.1f), VoxelFactory.Hex("7ff0ff"), true, false, false, "v");
        }

        /// <summary>
        /// The N key acts as a toggle. A press during an active summon cancels it, and a press
        /// while mounted dismounts right away without a summon.
        /// </summary>
        void StartMountCast()
        {
            if (player == null) return;
            if (mountCastT >= 0f) { CancelMountCast("Invocação cancelada"); return; }
            if (mySword != null)
            {
                Fx.Text("Desative a Espada Voadora (-) primeiro", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                return;
            }
            // Dismounting is checked before CanMount and before the standing-still test, so the
            // player can leave the mount while moving.
            if (player.mounted || myMount != null) { Dismount(); return; }
            string why;
            if (!CanMount(out why))
            {
                // When no mount is equipped, this message replaces whatever reason CanMount gave.
                if (Save.mount < 0) why = "Equipe uma montaria em Coleções primeiro";
                Fx.Text(why, player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                return;
            }
            // The threshold applies to squared flat movement, so a stick input above about 0.22 in
            // length counts as moving.
            if (player.Busy || Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f)
            {
                Fx.Text("Fique parado para invocar a montaria", player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.7f, 0.6f), 0.9f, 1.2f);
                return;
            }
            // A non-negative mountCastT marks an active summon. The saved hp is the baseline
            // UpdateMountCast uses to detect damage.
            mountCastT = 0f; mountCastHp = player.hp;
            Sfx.Play(Snd.UltCharge, 0.5f, 1.4f);
        }
        void CancelMountCast(string msg)
        {
            // Does nothing when no summon is active, so callers can call it freely. A null message
            // skips the text, but the beep still plays.
            if (mountCastT < 0f) return;
            mountCastT = -1f;
            if (player != null && msg != null)
                Fx.Text(msg, player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.75f, 0.6f), 0.8f, 1.1f);
            Sfx.Play(Snd.Beep, 0.4f, 0.8f);
        }
        void UpdateMountCast(float dt)
        {
            if (player == null) return;
            // Polls the N key here, so holding it is not needed; StartMountCast itself decides
            // between start, cancel and dismount.
            if (!InputLocked && !chatOpen && InputUtil.KeyDown(AVKey.N)) StartMountCast();
            if (mountCastT < 0f) return;
            // Death, boarding or riding ends the summon silently, with no message or beep, unlike
            // CancelMountCast.
            if (!player.IsAlive || dead || onBoat || Riding) { mountCastT = -1f; return; }
            if (Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f || player.Busy)
            { CancelMountCast("Invocação cancelada (você se moveu)"); return; }
            // A 0.5 hp tolerance applies. From a saved 100, hp 99.6 continues and 99.4 interrupts;
            // healing never cancels.
            if (player.hp < mountCastHp - 0.5f) { CancelMountCast("Invocação interrompida!"); return; }
            mountCastT += dt;
            mountCastFx -= dt;
            if (mountCastFx <= 0f && Save.mount >= 0)
            {
                // Spawns one particle every 0.06 s. The angle grows 8 rad per second, so particles
                // circle the player at radius 0.9 about once every 0.79 s.
                mountCastFx = 0.06f;
                Color mc = Companions.Mount(Save.mount).detail;
                Vector3 p = player.transform.position;
                float a = mountCastT * 8f;
                using (NetSync.Local())
                    Fx.Mote(p + new Vector3(Mathf.Cos(a) * 0.9f, 0.1f, Mathf.Sin(a) * 0.9f),
                        Vector3.up * 1.4f, mc, new Color(mc.r, mc.g, mc.b, 0f), 0.1f, 0.5f);
            }
            // Resets before calling ToggleMount so the summon cannot fire twice. The 1.6 must
            // match the progress bar in DrawMountSlot.
            if (mountCastT >= 1.6f) { mountCastT = -1f; ToggleMount(); }
        }

        /// <summary>Slot redondo da montaria, à direita do HUD central.</summary>
        void DrawMountSlot()
        {
            if (player == null) return;
            DrawMineBar();      // a fileira de mineração acompanha a montaria
            // A 48 px circle placed 58 px right of the core HUD, vertically centred on it.
            float d = 48f;
            Rect r = new Rect(CoreRightX + 58f, CoreCenter.y - d / 2f, d, d);
            // The slot counts as unlocked only with an equipped mount and level 30. A locked slot
            // is grey, with its icon drawn at 35% alpha.
            bool unlocked = Save.mount >= 0 && Save.level >= 30;
            Color gem = unlocked ? Companions.Mount(Save.mount).detail : new Color(0.6f, 0.6f, 0.65f);
            RoundSlot(r, player.mounted, gem, null);
            float a = unlocked ? 1f : 0.35f;
            // The previous GUI.color is restored after the icon so later GUI drawing is not faded.
            Color o = GUI.color;
            GUI.color = new Color(1, 1, 1, a);
            GUI.DrawTexture(new Rect(r.center.x - 16, r.center.y - 18, 32, 32), HudIcons.Horse(gem), ScaleMode.ScaleToFit, true);
            GUI.color = o;
            if (player.mounted)
                Gui.RoundFrame(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), new Color(gem.r, gem.g, gem.b, 0.9f), 2f, 12f);
            Gui.KeyCap(new Rect(r.center.x - 10, r.yMax - 10, 20, 20), "N");
            // Use() consumes the click so other controls in the same GUI pass don't react to it.
            // Locked slots ignore clicks.
            if (unlocked && r.Contains(Event.current.mousePosition) && Event.current.type == EventType.MouseDown
                && Event.current.button == 0 && !InputLocked)
            {
                StartMountCast();   // clique no slot = conjurar (com o mesmo canal do N)
                Event.current.Use();
            }
            // The hover tooltip is centred over the slot and widened to 380 px so longer mount
            // names fit.
            if (r.Contains(Event.current.mousePosition))
                Gui.Text(new Rect(r.x - 160, r.y - 34, 380, 22), unlocked
                    ? (player.mounted ? "Desmontar (N)" : "Invocar montaria: " + Companions.Mount(Save.mount).name)
                    : "Equipe uma montaria em Coleções (nível 30)", 13, Color.white, TextAnchor.UpperCenter);
            // barra de invocação com tempo
            if (mountCastT >= 0f)
            {
                Rect bar = new Rect(Gui.W / 2f - 160, Gui.H - 380f, 320, 34);
                Gui.RoundRect(bar, new Color(0.02f, 0.03f, 0.07f, 0.7f), 10);
                Gui.RoundFrame(bar, gem, 1.5f, 10);
                // Fill width is 308 px times the summon fraction. At mountCastT 0.8 it is 154 px,
                // half full.
                Gui.RoundRect(new Rect(bar.x + 6, bar.y + 24, (bar.width - 12) * Mathf.Clamp01(mountCastT / 1.6f), 5), gem, 3);
                Gui.Text(new Rect(bar.x, bar.y + 2, bar.width, 22), "Invocando " + (Save.mount >= 0 ? Companions.Mount(Save.mount).name : ""), 14, Color.white, TextAnchor.MiddleCenter);
            }
        }

        /// <summary>
        /// Only galleons and caravels count as armed.
        /// </summary>
        private bool ShipHasCannons => IsGalleon || IsCaravel;

        // ========== REMOTOS — NavalHit + PvP ==========
        // ATIRAR no navio de outro jogador manda o dano ao dono pelo relay (92), com as regras
        // de PvP; o dono avisa quem afundou o navio (93).
        void NavalHit(Vector3 at, float dmg) {
            // Checks remote boats in turn and applies the shot to the first one whose hull box
            // contains the impact.
            if (WorldNet.I == null || player == null || remoteBoats.Count == 0) return;
            foreach (RemoteBoat b in remoteBoats.Values) {
                if (b == null || !b.active || b.t == null || b.owner == MyNetId) continue;
                // Undoing the boat's rotation puts the impact in hull space, so the box test
                // follows the hull's heading.
                Vector3 l = Quaternion.Inverse(b.t.rotation) * (at - b.t.position);
                // Hull margins are 1.2 across and 1.5 along, with height from 4 below to 16 above
                // the boat origin.
                if (Mathf.Abs(l.x) > HalfWOf(b.type) + 1.2f || Mathf.Abs(l.z) > HalfLenOf(b.type) + 1.5f || l.y < -4f || l.y > 16f) continue;
                Fighter rf = RemoteFighter(b.owner);
                // If the owner's fighter is known, either the general PvP rule or the ship rule
                // allows the hit; otherwise only the ship rule applies.
                if (!(rf != null ? CanPvp(player, rf) || ShipPkOk(b.owner, b.t.position, player.transform.position)
                    : ShipPkOk(b.owner, b.t.position, player.transform.position))) continue;
                uint owner = b.owner;
                // The payload is four floats, 16 bytes, which matches the length check in
                // OnShipHitRelay.
                WorldNet.I.SendRelay(owner, Pack(92, w => { w.Write(dmg); w.Write(at.x); w.Write(at.y); w.Write(at.z); }));
                // The shooter sees splinters and the damage number at once, without waiting for
                // the owner.
                using (NetSync.Local()) {
                    Fx.Burst(at + Vector3.up * 0.5f, VoxelFactory.Hex("8a5a32"), 12, 6f, 0.16f, 0.7f, 12f, 1f, VoxelFactory.Hex("5a3a22"));
                    Fx.Text("-" + Mathf.RoundToInt(dmg), at + Vector3.up * 2f, new Color(1f, 0.62f, 0.3f), 0.75f, 0.9f);
                }
                // Returning here means one shot damages at most one boat.
                return;
            }
        }
        void OnShipHitRelay(uint from, BinaryReader r) {
            // Packets shorter than the 16 bytes NavalHit writes are dropped.
            if (r.BaseStream.Length - r.BaseStream.Position < 16) return;
            float dmg = r.ReadSingle();
            Vector3 at = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            // Hits count only while the ship exists, isn't sinking, and is either boarded or out
            // on the water.
            if (boat == null || boatSinking || player == null || (!onBoat && !ShipOut(CurShipType))) return;
            Fighter af = RemoteFighter(from);
            // With the attacker's fighter unknown, a hit is accepted only while the owner is off
            // the boat, with the boat position used for both zone checks.
            if (!(af != null ? CanPvp(af, player) || ShipPkOk(from, boat.position, af.transform.position)
                : (!onBoat && ShipPkOk(from, boat.position, boat.position)))) return;
            // The same hull-space test as NavalHit, with wider margins of 2 and 2.5 that grow with
            // the boat's local scale.
            Vector3 d = Quaternion.Inverse(boat.rotation) * (at - boat.position);
            if (Mathf.Abs(d.x) > shipHalfW * boat.localScale.x + 2f
                || Mathf.Abs(d.z) > shipHalfLen * boat.localScale.z + 2.5f) return; // tiro fora da amurada
            // Attackers more than 140 units away horizontally are ignored.
            if (af != null && Combat.Flat(af.transform.position - boat.position).magnitude > 140f) return;
            float now = Time.time;
            (float t, int n) rate;
            // Rate limit per sender: a 1 s window opens at the first hit and allows six hits, so a
            // seventh in that second is dropped. The window resets at the next hit after it
            // expires; it does not slide.
            if (shipHitRate.TryGetValue(from, out rate) && now - rate.t < 1f) {
                if (rate.n >= 6) return;
                shipHitRate[from] = (rate.t, rate.n + 1);
            } else shipHitRate[from] = (now, 1);
            // Records who hit last, for NavalSunkNotify. pkHurtT also restarts the 60 s count
            // behind PkLockLeft.
            lastShipHitBy = from; lastShipHitT = now; shipPvpHurtT = now; pkHurtT = now;
            // With the ship unattended, the warning toast appears at most once every 6 s. Ship
            // type 2 takes feminine grammar.
            if (!onBoat && now - shipEmptyWarnT > 6f) {
                shipEmptyWarnT = now;
                Toast((CurShipType == 2 ? "A sua caravela" : "O seu " + ShipLower(CurShipType)) + " está sendo atacad" + (CurShipType == 2 ? "a!" : "o!"),
                    RemoteName(from) + (CurShipType == 2 ? " está atirando nela  •  volte para defender" : " está atirando nele  •  volte para defender"),
                    new Color(1f, 0.45f, 0.35f));
            }
            // Damage is clamped to 0–80 whatever the packet claims.
            DamageShip(Mathf.Clamp(dmg, 0f, 80f), at);
        }

        void NavalSunkNotify() {
            // Credit goes only to an attacker whose last hit came within 20 s of the sinking.
            if (lastShipHitBy == 0 || Time.time - lastShipHitT > 20f || WorldNet.I == null) return;
            int st = CurShipType;
            WorldNet.I.SendRelay(lastShipHitBy, Pack(93, w => w.Write((byte)st)));
            AddChat("Valhar", RemoteName(lastShipHitBy) + " afundou " + (st == 2 ? "a sua " : "o seu ") + ShipLower(st) + "!", new Color(1f, 0.45f, 0.35f));
            // Clearing the attacker means the sinking is credited once.
            lastShipHitBy = 0;
        }
        // Honra + glória pelos navios de jogador.
        void OnShipSunkRelay(uint from, BinaryReader r) {
            // A missing byte defaults to ship type 0.
            int st = r.BaseStream.Length - r.BaseStream.Position >= 1 ? r.ReadByte() : 0;
            if (st < 0 || st > 2) st = 0;
            // Rewards by type: 30 honour for type 2, 40 for type 1, 15 otherwise; war score is 2
            // for type 0 and 4 for the others.
            int honra = st == 2 ? 30 : st == 1 ? 40 : 15;
            Save.honor += honra; GainXp(80);
            AddWarScore(st == 0 ? 2 : 4);
            string who = RemoteName(from);
            Fx.Banner("NAVIO AFUNDADO!", "você afundou " + (st == 2 ? "a " : "o ") + ShipLower(st) + " de " + who + "  •  +" + honra + " honra", new Color(1f, 0.55f, 0.3f), 2.8f);
            AddChat("Valhar", "Você afundou " + (st == 2 ? "a " : "o ") + ShipLower(st) + " de " + who + "!", new Color(1f, 0.55f, 0.3f));
            Sfx.Play(Snd.Victory, 0.7f, 1.1f);
            // Saves at once so the reward persists.
            WorldSave.Save();
        }

        // ========== PVP NO MAR — REGRAS ==========
        bool ShipPkOk(uint other, Vector3 shipPos, Vector3 otherPos) {
            // Requires local PvP enabled, the other player flagged for PK and not in the party,
            // and both positions inside a PK zone.
            if (!Save.pvpOn || !RemotePk(other) || IsPartyMember(other)) return false;
            return PkZoneOk(shipPos) && PkZoneOk(otherPos);
        }
        /// <summary>
        /// Seconds left in a 60 s window since the last PvP hit taken. For a hit 45 s ago this
        /// gives 15; it never goes below 0.
        /// </summary>
        float PkLockLeft { get { return Mathf.Max(0f, 60f - (Time.time - pkHurtT)); } }

        // Sprite redondo e suave do halo (gerado uma vez) + material compartilhado.
        static Sprite HaloSprite() {
            // Cached in a static field, so the texture is built only once.
            if (haloSprite != null) return haloSprite;
            Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++) {
                    // Distance from the centre, scaled so 0 is the middle and 1 the edge. Corners
                    // exceed 1 and clamp to transparent.
                    float dist = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(32f, 32f)) / 32f;
                    float a = Mathf.Clamp01(1f - dist);
                    // The alpha falloff is a²(0.6+0.4a): 1 at the centre and 0.2 halfway out,
                    // which keeps the edge soft.
                    a = a * a * (0.6f + 0.4f * a);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            tex.Apply();
            // At 64 pixels per unit the sprite is one unit wide, so a transform scale equals its
            // diameter.
            haloSprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
            Shader sh = Shader.Find("Sprites/Default");
            // Without the shader haloMat stays null and halos keep the renderer's default
            // material.
            haloMat = sh != null ? new Material(sh) : null;
            return haloSprite;
        }

        /// <summary>
        /// Shorthand for a real light with a size-4 halo, an automatically sized ground pool
        /// (poolSize -1) and no flicker.
        /// </summary>
        void AddNightLight(Vector3 pos, Color c, float range, float intensity)
            => AddNightGlow(pos, c, range, intensity, true, 4f, -1f, null, 0f);
        // Brilho: luz REAL opcional + halo + poça de luz NO CHÃO (sprite aditivo).
        NightLight AddNightGlow(Vector3 pos, Color c, float range, float intensity,
            bool real, float haloSize, float poolSize, Vector3? poolAt,
            float flicker, float haloAlpha = 0.7f, float poolAlpha = 0.55f) {
            GameObject g = new GameObject("NightLight");
            // Glows above 150 belong to the sky and go under skyRoot when it exists.
            bool sky = pos.y > 150f;   // fogo/colunas no alto → skybox
            g.transform.SetParent(sky && skyRoot != null ? skyRoot : root, false);
            g.transform.position = pos;
            Light lt = null;
            if (real) {
                lt = g.AddComponent<Light>();
                // The light's range is 1.7 times the requested range. It starts disabled at zero
                // intensity.
                lt.type = LightType.Point; lt.color = c; lt.range = range * 1.7f;
                lt.intensity = 0f; lt.shadows = LightShadows.None;
                lt.renderMode = LightRenderMode.ForcePixel;  // pixel liga na hora (auto pode ficar Vertex: plano)
                lt.enabled = false;            // desligada até anoitecer
            }
            SpriteRenderer sr = null;
            if (haloSize > 0f) {
                GameObject h = new GameObject("Halo");
                h.transform.SetParent(g.transform, false);
                sr = h.AddComponent<SpriteRenderer>();
                sr.sprite = HaloSprite();
                if (haloMat != null) sr.sharedMaterial = haloMat;  // tintar (sr.color) não mexe no material compartilhado
                sr.color = new Color(c.r, c.g, c.b, 0f);
                h.transform.localScale = Vector3.one * haloSize;
                // The halo starts inactive and fully transparent.
                h.SetActive(false);
            }
            SpriteRenderer pp = null;
            // The pool needs the additive shader and a non-zero poolSize. A negative size means
            // automatic sizing.
            if (PoolMat() != null && poolSize != 0f) {
                Vector3 pt = poolAt ?? pos;
                // Sky pools use a fixed height. Others sit 0.07 above the terrain, or 3 below the
                // point when no generator exists.
                float gy = sky ? 170.07f : (gen != null ? gen.Ground(pt.x, pt.z) + 0.07f : pt.y - 3f);
                GameObject pg = new GameObject("LightPool");
                pg.transform.SetParent(g.transform, false);
                // Without an explicit poolAt, the pool is capped 0.5 below the light so it never
                // rises above it.
                pg.transform.position = new Vector3(pt.x, poolAt != null ? gy : Mathf.Min(gy, pos.y - 0.5f), pt.z);
                pg.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                // The automatic size is range × 1.1 clamped to 6–20: range 10 gives 11, and range
                // 3 gives 6.
                pg.transform.localScale = Vector3.one * (poolSize > 0f ? poolSize : Mathf.Clamp(range * 1.1f, 6f, 20f));
                pp = pg.AddComponent<SpriteRenderer>();
                pp.sprite = HaloSprite();
                pp.sharedMaterial = poolMat;
                pp.color = new Color(c.r, c.g, c.b, 0f);
                pp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                pg.SetActive(false);
            }
            var nl = new NightLight { tr = g.transform, col = c, light = lt,
                baseIntensity = intensity * 2.4f, sky = sky,
                halo = sr, pool = pp, flicker = flicker, haloAlpha = haloAlpha, poolAlpha = poolAlpha };
            nightLights.Add(nl); return nl;
        }
        static Material PoolMat() {
            if (poolMat != null) return poolMat;
            // A failed load isn't cached, so each call tries again and returns null.
            Shader sh = Resources.Load<Shader>("RennemexAdditive");
            if (sh == null || !sh.isSupported) return null;  // sem poça
            poolMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave }; return poolMat;
        }
        void BuildLowerNightLights() {
            // Holds the list's lock for the whole loop, so any writer using the same lock waits.
            lock (gen.lampSpots) foreach (Vector3 p in gen.lampSpots) AddNightLight(p, VoxelFactory.Hex("ffd9a0"), 10f, 1.1f);
            if (gen.realm == 0) { // reino 0: colunas de luz no santuário
                // i takes 0, 2 … 14, giving eight columns at 11.25° plus steps of 45°, on a radius
                // of 27.5.
                for (int i = 0; i < 16; i += 2) { float a = (11.25f + 22.5f * i) * Mathf.Deg2Rad;
                    AddNightLight(new Vector3(Mathf.Cos(a) * 27.5f, 5.4f, Mathf.Sin(a) * 27.5f), VoxelFactory.Hex("bff6ff"), 12f, 1.3f); }
            } else for (int k = 0; k < WorldGen.Capitals.Length; k++) { var cap = WorldGen.Capitals[k];
                // Four lights at 0°, 90°, 180° and 270°, 17 units from each capital, with cap.y
                // used as the z coordinate. FactionColors must be at least as long as Capitals.
                for (int i = 0; i < 8; i += 2) { float a = i * 45f * Mathf.Deg2Rad;
                    AddNightLight(new Vector3(cap.x + Mathf.Cos(a) * 17f, 5.6f, cap.y + Mathf.Sin(a) * 17f),
                        WorldGen.FactionColors[k], 12f, 1.2f); } }
            // Each dock gets a lamp 3 units above its landing point.
            foreach (Dock dk in gen.docks) AddNightLight(dk.land + new Vector3(0, 3f, 0), VoxelFactory.Hex("ffd37a"), 10f, 1.2f);
        }
        // Luz de preenchimento no personagem (noite e masmorra) — criada uma vez.
        void UpdatePlayerFill(Background bg) {
            if (player == null) return;
            // Created once, as a child of the player, so it follows them.
            if (playerFill == null) {
                GameObject fo = new GameObject("PlayerFillLight");
                fo.transform.SetParent(player.transform, false);
                playerFill = fo.AddComponent<Light>();
                playerFill.type = LightType.Point; playerFill.shadows = LightShadows.None;
                playerFill.color = VoxelFactory.Hex("ffe6cc"); playerFill.range = 24f;
                playerFill.renderMode = LightRenderMode.ForcePixel;  // vertex não destaca o herói do chão
            }
            // Dungeons get a fixed 0.6 unless in the opening, home or survival. Elsewhere the
            // light scales with the background's night factor up to 0.32.
            float target = inDungeon && !inOpening && !inHome && !inSurvival ? 0.6f : bg.Night * 0.32f;
            // Intensity changes at 0.8 per second, so a fade from 0 to 0.6 takes 0.75 s.
            playerFill.intensity = Mathf.MoveTowards(playerFill.intensity, target, Time.deltaTime * 0.8f);
            // Disabled below 0.02, so a nearly dark fill costs no light pass.
            playerFill.enabled = playerFill.intensity > 0.02f;
            playerFill.transform.localPosition = new Vector3(2.5f, 7f, -3.5f); // acima, à direita e atrás do herói
        }
    }
}
