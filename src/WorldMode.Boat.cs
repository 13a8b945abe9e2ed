/*
 * Runs the player's summoned ship, swimming and escape helpers. CallBoat places and activates the
 * ship at a dock. F then goes through UseBoatInteract, which either climbs a galleon rope ladder
 * or boards at the helm. UpdateBoat runs every frame: it floats the empty ship on the waves, or,
 * once Board has set onBoat, steers it from input while checking hull clearance, tilting it and
 * emitting wake effects. TryDisembark clears onBoat and lands the player, or falls back to
 * LeaveHelmToDeck. UpdateWaterGuard records the last safe land position, which TryDisembark and
 * Unstuck also write; it reads that position to pull far-out swimmers back. The remaining helpers
 * place the two sea bosses and queue timed events for them.
 */
using UnityEngine;
using SelvaNex;

namespace SelvaNex
{
    public partial class WorldMode
    {
        /// <summary>
        /// While the current ship type still has rebuild time, only a message is shown, with the
        /// seconds rounded up (3.2 s shows as 4 s). Otherwise the ship is activated at the dock's
        /// boat point. dialog is cleared on both paths.
        /// </summary>
        void CallBoat(Dock d)
        {
            if (boat == null) return;
            if (ShipCooldown(CurShipType) > 0f)
            {
                string nome = CurShipType == 2 ? "A caravela ainda está sendo reconstruída ("
                    : "O " + ShipName + " ainda está sendo reconstruído (";
                Fx.Text(nome + Mathf.CeilToInt(ShipCooldown(CurShipType)) + " s)",
                    player.transform.position + Vector3.up * 2.6f, new Color(1f, 0.8f, 0.6f), 0.85f, 1.6f);
                Sfx.Play(Snd.Beep, 0.5f, 0.7f);
                dialog = null;
                return;
            }
            boat.gameObject.SetActive(true);
            // Direction from the dock's land point toward its boat point. It pushes a galleon 16
            // units and a caravel 8 units further out to sea, so the larger hulls clear the dock.
            Vector3 wif = Combat.Flat(d.boat - d.land).normalized;
            Vector3 at = d.boat + wif * (IsGalleon ? 16f : IsCaravel ? 8f : 0f);
            boatYaw = d.yaw;
            // se o ponto está em obstáculo usa mar aberto
            if (CurShipType != 0 && FindClearSea(d.boat, CurShipType, out Vector3 ws, out float wy)) { at = ws; boatYaw = wy; }
            // The ship's rest height is 1 minus shipSink. The drift and sailing code in UpdateBoat
            // aims for the same baseline plus the wave height.
            boat.position = new Vector3(at.x, 1f - shipSink, at.z);
            boat.rotation = Quaternion.Euler(0f, boatYaw, 0f);
            boatSpeed = 0f;
            // Writing to Save means a later load finds the ship where it was called.
            Save.boatX = at.x; Save.boatZ = at.z; Save.boatYaw = boatYaw;
            Fx.Burst(boat.position + Vector3.up, VoxelFactory.Hex("bfeaff"), 20, 6f, 0.14f, 0.7f, 3f, 0.6f);
            Sfx.Play(Snd.Splash, 0.8f, 0.9f, 0.06f);
            if (IsGalleon)
                Toast("O galeão chegou!", "nade até ele e aperte F para embarcar (escadas de corda no meio do costado)", VoxelFactory.Hex("63b0ff"));
            else if (IsCaravel)
                Toast("A caravela chegou!", "nade até ela e aperte F para embarcar", ShipAccent(2));
            dialog = null;
        }

        /// <summary>
        /// galLadderSide is recomputed by UpdateBoat every frame while the boat prompt exists. It
        /// is nonzero only beside a galleon ladder, so anywhere else F boards at the helm.
        /// </summary>
        void UseBoatInteract()
        {
            if (galLadderSide != 0 && IsGalleon && !onBoat)
            {
                ClimbGalleonLadder(galLadderSide);
                return;
            }
            Board();
        }

        /// <summary>Sobe pela escada de corda até o convés (lado: -1 bombordo, 1 estibordo).</summary>
        void ClimbGalleonLadder(int side)
        {
            if (player == null || boat == null || onBoat || Riding) return;
            StopEmote();
            StandUp();
            Vector3 from = player.transform.position;
            // The ladder top is given in boat-local space (x ±6.9 by side, 10.45 up, 4 forward).
            // TransformPoint converts it, so it follows the ship's current yaw, pitch and roll.
            Vector3 top = boat.TransformPoint(new Vector3(side * 6.9f, 10.45f, 4f));
            player.Teleport(top);
            deckHad = false;
            Fx.Burst(new Vector3(from.x, 1.3f, from.z), VoxelFactory.Hex("bfeaff"), 14, 4f, 0.12f, 0.5f, 5f, 0.6f);
            Sfx.Play(Snd.Creak, 0.6f, 1.1f, 0.06f);
            Fx.Text("A bordo!  •  o leme fica no tombadilho (popa)", top + Vector3.up * 2.4f, new Color(0.75f, 0.9f, 1f), 0.8f, 2f);
        }

        /// <summary>Posição do assento no convés da embarcação atual.</summary>
        Vector3 HelmPos => SeatWorld(boat, CurShipType, mySeat, boatYaw);

        /// <summary>
        /// Seat 0 is the helm: UpdateBoat accepts steering and cannon input only when mySeat is 0.
        /// The character controller is disabled before the player is moved to HelmPos, so
        /// UpdateBoat can then pin the player to the seat each frame by writing transform.position.
        /// </summary>
        void Board()
        {
            if (player == null || boat == null || onBoat || Riding) return;
            mySeat = 0; StopEmote(); StandUp();
            onBoat = true; boatSpeed = 0f; player.frozen = true;
            player.cc.enabled = false;
            player.transform.position = HelmPos;
            // Max keeps any larger camera distance the player already had, and only raises it to
            // ShipCamDist.
            if (CameraRig.I != null) { CameraRig.I.follow = boat; CameraRig.I.followDist = Mathf.Max(CameraRig.I.followDist, ShipCamDist); }
            Sfx.Play(Snd.Creak, 0.7f, 0.9f, 0.06f);
            Fx.Banner("NAVEGANDO",
                ShipHasCannons ? "W/S velocidade  •  A/D leme  •  Q/E canhões  •  F desembarcar"
                               : "W/S velocidade  •  A/D leme  •  F desembarcar",
                VoxelFactory.Hex("63b0ff"), 2.4f);
        }

        /// <summary>
        /// Landing points are tried in order. First comes any dock whose boat point lies within 16
        /// + shipHalfLen of the ship; the first such dock in gen.docks wins, not the nearest. Then
        /// the nearest walkable cell around the ship is tried. If neither exists, the player goes
        /// to the deck and onBoat stays true.
        /// </summary>
        void TryDisembark()
        {
            if (!onBoat || boat == null) return;
            Vector3 bp = boat.position;
            // 1) ancoradouro de terra mais próximo
            Vector3? dest = null;
            foreach (var d in gen.docks)
                if (Combat.Flat(d.boat - bp).magnitude < 16f + shipHalfLen) { dest = d.land + Vector3.up * 0.2f; break; }
            // 2) praia/píer mais próximo (vizinhanças do barco)
            if (dest == null)
            {
                // Square scan of cells around the ship's cell. With shipHalfLen 10, rd = 15,
                // giving 31×31 cells. Cells with height below 1 are skipped along with unwalkable
                // ones, and ties keep the first cell found.
                int cx = Mathf.FloorToInt(bp.x), cz = Mathf.FloorToInt(bp.z);
                float best = float.MaxValue;
                int rd = Mathf.CeilToInt(shipHalfLen + 5f);
                for (int dz = -rd; dz <= rd; dz++)
                    for (int dx = -rd; dx <= rd; dx++)
                    {
                        if (!gen.Walkable(cx + dx, cz + dz) || gen.Height(cx + dx, cz + dz) < 1f) continue;
                        float dd = dx * dx + dz * dz;
                        // The +0.5 centres the landing point in the cell, and the +0.2 lifts it
                        // just above the ground.
                        if (dd < best) { best = dd; dest = new Vector3(cx + dx + 0.5f, gen.Height(cx + dx, cz + dz) + 0.2f, cz + dz + 0.5f); }
                    }
            }
            if (dest == null) { LeaveHelmToDeck(); return; }
            onBoat = false; boatSpeed = 0f; player.frozen = false;
            player.Teleport(dest.Value); lastLandPos = dest.Value;
            // The ship is saved where it was left, not at a dock, so it stays there for the next
            // boarding.
            Save.boatX = bp.x; Save.boatZ = bp.z; Save.boatYaw = boatYaw;
            // The camera goes back to the player at distance 18 and snaps there, so it does not
            // pan across from the ship.
            if (CameraRig.I != null) { CameraRig.I.follow = player.transform; CameraRig.I.followDist = 18f; CameraRig.I.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist); }
            Sfx.Play(Snd.Land, 0.6f, 1.1f, 0.06f);
            WorldSave.Save();
        }

        // ----------------------------------------------------------------------
        //  Barco (tecla F embarca; na água entra a nado)
        // ----------------------------------------------------------------------

        void UpdateBoat(float dt)
        {
            // A sinking ship gets no prompt, drift or steering updates here.
            if (boat == null || boatSinking) return;
            if (shipPortalBusy) return; // portal de evento: embarcação "guardada"
            if (boatInteract != null) // embark/disembark prompt sits on the current deck
            {
                // For the galleon, atHelm means the player stands on any deck. The helm prompt is
                // placed at helmLocal only when the player's local height is above 12.4. On lower
                // decks it is parked 999 units above the player, well outside its 3.5 radius.
                bool atHelm = player != null && OnSomeDeck(player.transform.position);
                galLadderSide = 0;
                if (IsGalleon && player != null)
                {
                    var P = player.transform.position;
                    var lP = boat.InverseTransformPoint(P);
                    if (atHelm)
                    {
                        // no tombadilho: o prompt "vai virar o leme"
                        boatInteract.pos = lP.y > 12.4f ? boat.TransformPoint(helmLocal) : P + Vector3.up * 999f;
                        boatInteract.radius = 3.5f; boatInteract.prompt = "Assumir o leme";
                    }
                    else
                    {
                        // Off deck, the galleon prompt sits at the hull point nearest the player.
                        // A ladder side is chosen when local z is within 4 of 4 (0 to 8) and |x|
                        // lies between 8 and ColoArena; for example lP = (-9, 2, 5) gives side -1.
                        boatInteract.pos = HullNearPoint(boat, 1, P);
                        boatInteract.radius = 7f;
                        // junto de uma escada de corda do galeão → "subir pela escada"
                        if (Mathf.Abs(lP.z - 4f) < 4f && Mathf.Abs(lP.x) > 8f && Mathf.Abs(lP.x) < ColoArena) galLadderSide = lP.x < 0f ? -1 : 1;
                        boatInteract.prompt = galLadderSide != 0 ? "Subir pela escada do galeão" : "Embarcar no galeão";
                    }
                }
                else
                {
                    // Smaller ships use one prompt over the hull centre. Its radius grows with the
                    // half-length, so it can be reached from either end.
                    boatInteract.pos = boat.position + Vector3.up * 0.6f;
                    boatInteract.radius = shipHalfLen + 4f;
                    boatInteract.prompt = atHelm ? "Assumir o leme" : "Embarcar " + ShipIn(CurShipType);
                }
                UpdateGalCustomSpot(atHelm);
            }
            if (player != null) UpdateShipRoofs(boat, CurShipType, player.transform.position);
            float now = Time.time;

            if (!onBoat)
            {
                if (helmPosed)
                {
                    helmPosed = false;
                    if (player != null && !player.gliding) player.ClearPose();
                }
                // barco à deriva: rente ao mar (4 pontos da quilha e do través), sobe e rola a cada onda
                var bp3 = boat.position;
                // Unmanned drift: the sea height is sampled at bow, stern and both beam points.
                // The average sets the height, eased toward 1 - shipSink + 0.9×average at rate
                // dt×3, so the empty ship rises and falls with each wave.
                Vector3 bf = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
                Vector3 br = Vector3.Cross(Vector3.up, bf);
                float hFw = SeaH(bp3.x + bf.x * shipHalfLen, bp3.z + bf.z * shipHalfLen, now);
                float hAf = SeaH(bp3.x - bf.x * shipHalfLen, bp3.z - bf.z * shipHalfLen, now);
                float hSb = SeaH(bp3.x - br.x * shipHalfW, bp3.z - br.z * shipHalfW, now);
                float hpt = SeaH(bp3.x + br.x * shipHalfW, bp3.z + br.z * shipHalfW, now);
                float driftH = (hFw + hAf + hSb + hpt) * 0.25f;
                bp3.y = Mathf.Lerp(bp3.y, 1f - shipSink + driftH * 0.9f, dt * 3f);
                boat.position = bp3;
                // The bow-minus-stern difference over the hull length gives the pitch. For
                // example, a difference of 1 with shipHalfLen 10 gives atan2(1, 20) ≈ 2.86°,
                // scaled by 0.9 and negated to about -2.58°. Roll uses the beam difference the
                // same way, and slow sines add idle rocking.
                float driftPitch = -Mathf.Atan2(hFw - hAf, shipHalfLen * 2f) * Mathf.Rad2Deg * 0.9f;
                float driftRoll = Mathf.Atan2(hSb - hpt, shipHalfW * 2f) * Mathf.Rad2Deg * 0.9f;
                shipPitchS = Mathf.Lerp(shipPitchS, driftPitch + Mathf.Sin(now * 0.9f) * 1.2f, dt * 1.6f);
                shipRollS = Mathf.Lerp(shipRollS, driftRoll + Mathf.Sin(now * 1.1f) * 1.5f, dt * 1.4f);
                boat.rotation = Quaternion.Euler(shipPitchS, boatYaw, shipRollS);
                SwaySails(boat);
                return;
            }

            // ----- embarcação tripulada
            if (player == null) { onBoat = false; return; }
            // Input counts only at the helm seat and while input is not locked. Passengers in
            // other seats leave the ship coasting.
            Vector2 w = (InputLocked || mySeat != 0) ? Vector2.zero : InputUtil.WASD();
            // acelera até a velocidade-alvo; solta → coasta devagar
            float target = w.y > 0.1f ? BoatMax * MistSlow(boat.position) // névoa reduz a velocidade
                         : w.y < -0.1f ? -4f
                         : boatSpeed * 0.985f;
            boatSpeed = Mathf.MoveTowards(boatSpeed, target, ((w.y != 0f) ? 8f : 3f) * dt);
            // The turn rate is shipTurn plus a speed term (0.75 for a galleon, 1.2 for a caravel,
            // 2.5 otherwise), so faster ships turn harder. The sign flips below -0.1 so the helm
            // steers correctly in reverse.
            float turn = w.x * (shipTurn + Mathf.Abs(boatSpeed) * (IsGalleon ? 0.75f : IsCaravel ? 1.2f : 2.5f))
                         * dt * (boatSpeed >= -0.1f ? 1f : -1f);
            // canhões (Q bombordo / E estibordo), com cooldown
            cannonCd -= dt;
            if (!InputLocked && ShipHasCannons && mySeat == 0)
            {
                if (InputUtil.KeyDown(AVKey.Q)) FireCannons(-1);
                if (InputUtil.KeyDown(AVKey.E)) FireCannons(1);
            }

            // Yaw is applied before the forward vector is built, so this frame's movement already
            // uses the new heading.
            boatYaw += turn;
            Vector3 fwd = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
            Vector3 costado = Vector3.Cross(Vector3.up, fwd);
            Vector3 cur = boat.position;
            Vector3 next = cur + fwd * boatSpeed * dt;
            // The probe sits 0.2 past the bow when moving forward, and at the stern when
            // reversing.
            Vector3 bow = next + fwd * (boatSpeed >= 0f ? shipHalfLen + 0.2f : -shipHalfLen);
            float lim = WorldGen.Half - 10f;
            // The side probes use a narrower half-width for galleons (0.6) and caravels (0.75)
            // than for other hulls.
            float wr = IsGalleon ? shipHalfW * 0.6f : IsCaravel ? shipHalfW * 0.75f : shipHalfW; // meia largura do casco p/ checar a borda
            // If the bow or either side probe is not deep water, or the bow is within 10 of the
            // world half-size, the ship stays put. Its speed reverses at 15%, so 10 becomes -1.5.
            // Impact effects play only above speed 3.
            if (!gen.IsDeep(bow.x, bow.z) || !gen.IsDeep(next.x + costado.x * wr, next.z + costado.z * wr)
                                          || !gen.IsDeep(next.x - costado.x * wr, next.z - costado.z * wr)
                || Mathf.Abs(bow.x) > lim || Mathf.Abs(bow.z) > lim)
            {
                if (Mathf.Abs(boatSpeed) > 3f)
                {
                    Sfx.Play(Snd.Creak, 0.6f, 0.8f, 0.06f);
                    Fx.Shake(0.15f, 0.2f);
                    Fx.Burst(bow + Vector3.up * 1.2f, VoxelFactory.Hex("bfeaff"), 12, 4f, 0.12f, 0.5f, 4f, 0.6f);
                }
                boatSpeed = -boatSpeed * 0.15f;
                next = cur;
            }

            float t01 = Mathf.Clamp01(Mathf.Abs(boatSpeed) / BoatMax);
            // o navio acompanha a superfície do mar em cada onda, e o pitch reage à aceleração
            Vector3 fwdV = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
            Vector3 cosV = Vector3.Cross(Vector3.up, fwdV);
            Vector3 pBow = next + fwdV * shipHalfLen;
            Vector3 pStern = next - fwdV * shipHalfLen;
            Vector3 pPort = next - cosV * shipHalfW;
            Vector3 pStar = next + cosV * shipHalfW;
            float hBow = SeaH(pBow.x, pBow.z, now);
            float hStern = SeaH(pStern.x, pStern.z, now);
            float hPort = SeaH(pPort.x, pPort.z, now);
            float hStar = SeaH(pStar.x, pStar.z, now);
            float avgH = (hBow + hStern + hPort + hStar) * 0.25f;
            float wantPitch = -Mathf.Atan2(hBow - hStern, shipHalfLen * 2f) * Mathf.Rad2Deg * 1.4f;
            float wantRoll = Mathf.Atan2(hPort - hStar, shipHalfW * 2f) * Mathf.Rad2Deg * 1.6f;
            // pitch para trás quando acelera, para frente quando freia
            float accel = (boatSpeed - lastBoatSpeed) / Mathf.Max(dt, 0.001f);
            lastBoatSpeed = boatSpeed;
            boatAccelPitch = Mathf.Lerp(boatAccelPitch, Mathf.Clamp(-accel * 0.9f, -6f, 4f), dt * 3f);
            // Full rudder at full speed heels the ship to -9 × w.x degrees, eased at rate dt×2.5.
            boatHeel = Mathf.Lerp(boatHeel, -w.x * t01 * 9f, dt * 2.5f); // inclina no costado ao virar com velocidade
            // flutuabilidade pesada: navios maiores balançam mais devagar
            float heavy = IsGalleon ? 0.55f : (CurShipType == 2 ? 0.8f : 1f);
            float targetY = 1f - shipSink + avgH * 0.9f + Mathf.Sin(now * 1.3f) * 0.05f;
            next.y = Mathf.Lerp(boat.position.y, targetY, dt * (1.6f + heavy * 1.6f));
            boat.position = next;
            // The realm edge is checked with the already committed position.
            CheckRealmEdge(next);
            shipPitchS = Mathf.Lerp(shipPitchS, wantPitch * 1.25f * (0.6f + heavy * 0.4f) + boatAccelPitch - t01 * 2.5f, dt * (1.2f + heavy * 1.4f));
            shipRollS = Mathf.Lerp(shipRollS, wantRoll * 1.3f * (0.6f + heavy * 0.4f) + boatHeel + Mathf.Sin(now * 1.1f) * 1.2f * heavy, dt * (1f + heavy * 1.2f));
            boat.rotation = Quaternion.Euler(shipPitchS, boatYaw, shipRollS);

            // Sails stretch along local z from 1 at rest to 3.5 at full speed, with a flutter that
            // grows with speed. extraSails, when present, takes priority over the single boatSail.
            float sz = 1f + t01 * 2.5f + Mathf.Sin(now * 7f) * 0.12f * t01;
            if (extraSails != null)
            {
                foreach (var e in extraSails) if (e != null) e.localScale = new Vector3(1f, 1f, sz);
            }
            else if (boatSail != null) boatSail.localScale = new Vector3(1f, 1f, sz);
            SwaySails(boat, t01, now);

            // bow slamming: impact spray + shake when the bow drops into a trough
            float dh = hBow - lastBowH; lastBowH = hBow;
            slamCd -= dt;
            if (t01 > 0.4f && dh > 0.035f * dt * 60f && slamCd <= 0f)
            {
                slamCd = 0.9f;
                Vector3 wp = boat.TransformPoint(new Vector3(0f, shipSink + 0.4f, shipHalfLen));
                using (NetSync.Scope sc = NetSync.Local())
                {
                    Fx.Burst(wp, VoxelFactory.Hex("e8f8ff"), 22 + (int)(t01 * 18f), 7f, 0.16f, 0.9f, 9f, 1.2f);
                    for (int i = 0; i < 8; i++) Fx.Mote(wp + costado * Random.Range(-shipHalfW, shipHalfW),
                        costado * Random.Range(-4f, 4f) + Vector3.up * Random.Range(4f, 7f) + fwdV * 2f, Color.white, VoxelFactory.Hex("8ad0f0"), 0.2f, 0.9f, 9f);
                }
                Fx.Shake(0.12f + t01 * 0.12f, 0.12f);
                Sfx.Play(Snd.Splash, 0.35f + t01 * 0.5f, Random.Range(0.8f, 1.05f), 0.06f);
            }

            // roda do leme gira na direção do leme
            if (boatWheel != null) boatWheel.localRotation = Quaternion.Euler(0f, 0f, boatYaw * 2f);
            // posar o jogador no assento do convés com a pose do leme (+ meneio com o leme)
            player.transform.position = HelmPos;
            player.facing = fwdV;
            if (mySeat == 0)
            {
                helmPosed = true;
                float sway = Mathf.Sin(now * 1.3f) * 3f;          // pés acompanham o balanço do mar
                float helm = -w.x * 14f;                          // braços meneiam o leme
                player.Pose(new Vector3(-62f + sway, 8f + helm, 6f),
                            new Vector3(-62f - sway, -8f + helm, -6f),
                            new Vector3(4f + boatAccelPitch * 0.3f, helm * 0.3f, -boatHeel * 0.4f), 10f);
            }

            // esteira: rastro de bolhas a partir da popa
            wakeTimer -= dt;
            float spd01 = Mathf.Clamp01(Mathf.Abs(boatSpeed) / BoatMax);
            if (wakeTimer <= 0f && Mathf.Abs(boatSpeed) > 1.2f)
            {
                wakeTimer = Mathf.Lerp(0.07f, 0.025f, spd01);
                Vector3 f = Quaternion.Euler(0f, boatYaw, 0f) * Vector3.forward;
                Vector3 rt = Vector3.Cross(Vector3.up, f);
                using (NetSync.Scope sc = NetSync.Local())
                {
                    float yy = WaveTop(boat.position); // espuma acompanha a crista da onda
                    float dir = boatSpeed >= 0f ? -1f : 1f;
                    for (int side = -1; side <= 1; side += 2) // esteiras de bombordo e estibordo
                    {
                        Vector3 lat = boat.position + f * (shipHalfLen * 0.9f * dir) + rt * side * (shipHalfW + 0.2f);
                        lat.y = yy;
                        Fx.Mote(lat, rt * side * (1.2f + spd01 * 2f) + f * 0.5f * dir, Color.white, VoxelFactory.Hex("ffffff"), 0.32f + spd01 * 0.18f, 1.6f, 0f);
                    }
                    Vector3 pt = boat.position + f * (shipHalfLen * dir) + rt * Random.Range(-shipHalfW * 0.6f, shipHalfW * 0.6f);
                    pt.y = yy;
                    Fx.Mote(pt, f * (-1f - spd01 * 2f) + Vector3.up * (0.6f + spd01 * 1.6f), Color.white, VoxelFactory.Hex("8ad0f0"), 0.26f + spd01 * 0.2f, 0.9f, 3f);
                    Fx.Mote(pt + rt * Random.Range(-1f, 1f), -f * 0.4f, new Color(1f, 1f, 1f, 0.9f), VoxelFactory.Hex("bfeaff"), 0.4f, 2f, 0f);
                    if (spd01 > 0.85f) // surfando nas ondas: jatos de proa
                    {
                        Vector3 jet = boat.TransformPoint(new Vector3(
                            (Random.value < 0.5f ? -1f : 1f) * shipHalfW * 0.7f,
                            shipSink, shipHalfLen * 0.95f));
                        Fx.Mote(jet, rt * Random.Range(-3f, 3f) * spd01 + Vector3.up * (2f + spd01 * 4f) + fwdV * spd01 * 3f,
                            Color.white, VoxelFactory.Hex("bfeaff"), 0.22f + spd01 * 0.14f, 0.8f, 8f);
                    }
                }
            }
            // The chance per frame is dt×10, so side spray appears about ten times per second
            // above 70% speed.
            if (spd01 > 0.7f && Random.value < dt * 10f) // ondas: spray lateral
                using (NetSync.Scope sc = NetSync.Local())
                    Fx.Mote(boat.position + Random.insideUnitSphere * 4f + Vector3.up * 3f, -fwdV * 16f,
                        new Color(1f, 1f, 1f, 0.6f), new Color(1f, 1f, 1f, 0f), 0.05f, 0.55f, 0f);
        }

        // ----------------------------------------------------------------------
        //  Guarda d'água: nadar, chapinhar e voltar à praia segura
        // ----------------------------------------------------------------------

        void UpdateWaterGuard(Vector3 pp)
        {
            // Survival and home areas use their own swim handlers. Diving skips the guard
            // entirely.
            if (player == null) return;
            if (diving) return;
            if (inSurvival) { SvSwim(pp); return; }
            if (inHome) { HomeSwim(pp); return; }
            bool deck = !onBoat && !Riding && OnSomeDeck(pp); // em qualquer convés: sem guarda d'água / última praia
            bool wet = !inSky && !inDungeon && !onBoat && !Riding && !deck && gen.IsWater(pp.x, pp.z);
            // A swimmer's surface height follows the local swell. When the player is not in water
            // it is set to negative infinity.
            player.swimSurface = wet ? 1f + Swell(pp.x, pp.z, Time.time) * SwellAt(pp.x, pp.z) : float.NegativeInfinity;
            if (inSky || inDungeon || onBoat || Riding || deck || !player.IsAlive) return;

            // guarda a última "praia segura"
            landTimer -= Time.deltaTime;
            int cx = Mathf.FloorToInt(pp.x), cz = Mathf.FloorToInt(pp.z);
            if (landTimer <= 0f && player.cc.isGrounded && gen.Walkable(cx, cz))
            {
                landTimer = 0.3f; lastLandPos = new Vector3(pp.x, gen.Height(cx, cz) + 0.2f, pp.z);
            }
            else if (landTimer <= 0f && player.cc.isGrounded && !player.swimming && pp.y > 0.7f)
            {
                landTimer = 0.3f; lastLandPos = pp + Vector3.up * 0.2f; // plataformas contam como praia segura
            }

            // recém-caído na água: chapinhada
            if (player.swimming && !wasSwimming)
            {
                Fx.Burst(pp + Vector3.up * 0.6f, VoxelFactory.Hex("bfeaff"), 18, 5f, 0.12f, 0.6f, 6f, 0.6f);
                Sfx.Play(Snd.Splash, 0.6f, 1.1f, 0.06f);
            }
            wasSwimming = player.swimming;

            // ----- esteira de quem nada (respingos ao mover)
            if (player.swimming)
            {
                // Swim puffs come every 0.12 s while the move command has some horizontal size. pp
                // + up×(1 - pp.y) sets their height to exactly 1.
                swimFx -= Time.deltaTime;
                if (swimFx <= 0f)
                {
                    if (Combat.Flat(player.cmd.move).sqrMagnitude > 0.05f)
                    {
                        swimFx = 0.12f;
                        using (NetSync.Scope sc = NetSync.Local()) Fx.Mote(pp + Vector3.up * (1f - pp.y) + Random.insideUnitSphere * 0.4f, Vector3.up * 1.5f + Random.insideUnitSphere, Color.white, VoxelFactory.Hex("bfeaff"), 0.1f, 0.5f, 5f);
                    }
                }
            }

            // A zero lastLandPos is treated as unset: the distance becomes 0, so neither the
            // warning nor the pull-back can trigger.
            float fromLand = lastLandPos != Vector3.zero ? Combat.Flat(pp - lastLandPos).magnitude : 0f;
            bool nearBoat = NearSomeBoat(pp, 90f);
            // Both checks need the open-ocean zone, swimming, and NearSomeBoat(pp, 90) returning
            // false. The warning appears beyond 105 units, at most every 4 s; the pull-back comes
            // beyond 130 in deep water.
            if (player.swimming && fromLand > 105f && !nearBoat && Time.time - farMsgT > 4f && gen.ComputeZone(pp.x, pp.z) == Zone.Ocean)
            {
                farMsgT = Time.time;
                Fx.Text("A correnteza está ficando forte... volte ou chame um barco!", pp + Vector3.up * 2.6f,
                    VoxelFactory.Hex("63b0ff"), 0.8f, 2.2f);
            }
            // longe demais em alto-mar: volta para a última praia segura
            bool tooFar = player.swimming && gen.IsDeep(pp.x, pp.z) && lastLandPos != Vector3.zero
                                && fromLand > 130f && !nearBoat && gen.ComputeZone(pp.x, pp.z) == Zone.Ocean;
            // Sinking below -1.65 triggers the same return even near shore.
            bool fellThrough = pp.y < -1.65f; // caiu por baixo da lâmina d'água: traz de volta por cima
            if (tooFar || fellThrough)
            {
                // Candidates are lastLandPos, then SafeSpot of it when it is deep and not on a
                // deck, then SafeSpot of the swimmer's position when still deep. The result
                // becomes the new lastLandPos.
                Vector3 spot = lastLandPos != Vector3.zero ? lastLandPos : SafeSpot(pp);
                if (gen.IsDeep(spot.x, spot.z) && !OnSomeDeck(spot)) spot = SafeSpot(spot); // lastLandPos no fundo do mar → praia, nunca água
                if (gen.IsDeep(spot.x, spot.z)) spot = SafeSpot(pp);
                lastLandPos = spot;
                Fx.Burst(pp + Vector3.up, VoxelFactory.Hex("bfeaff"), 20, 6f, 0.14f, 0.6f, 4f, 0.6f);
                Sfx.Play(Snd.Splash, 0.8f, 1f, 0.06f);
                player.Teleport(spot);
                CameraRig.I?.SnapTo(spot + Vector3.up, CameraRig.I.followDist);
                // farMsgT is shared with the current warning, so the two messages do not stack.
                if (Time.time - farMsgT > 3f)
                {
                    farMsgT = Time.time;
                    Fx.Text("O mar aberto é longe demais para nadar. Use um barco!", spot + Vector3.up * 2.6f,
                        VoxelFactory.Hex("63b0ff"), 0.9f, 2f);
                }
            }
        }

        // ----------------------------------------------------------------------
        //  Destravar e chefes do mar
        // ----------------------------------------------------------------------

        /// <summary>Destrave: tira você de areia movediça/buraco (você continua com seu HP).</summary>
        void Unstuck()
        {
            // Uses a 20 s cooldown. If the last use was 12.3 s ago, the toast shows ceil(7.7) = 8
            // s.
            if (player == null || dead || !player.IsAlive) return;
            if (Time.time - unstuckT < 20f)
            { Toast("Aguarde um pouco", "dá para destravar de novo em " + Mathf.CeilToInt(20f - (Time.time - unstuckT)) + " s", new Color(1f, 0.7f, 0.4f)); return; }
            unstuckT = Time.time;
            if (diving) ExitDive(false);
            if (Riding) LeaveRide(true);
            // TryDisembark may only move the player to the deck. In that case onBoat stays true
            // and the player is left there.
            if (onBoat) { TryDisembark(); if (onBoat) return; } // se não der pra desembarcar, segue pro solo seguro
            Vector3 pos = player.transform.position;
            Vector3 dest = SafeSpot(pos);
            // Outside dungeons and sky, a deep-water result is retried from lastLandPos, or from
            // the current position when that is unset.
            if (!inDungeon && !inSky && gen != null && gen.IsDeep(dest.x, dest.z)) // SafeSpot às vezes devolve a água
                dest = SafeSpot(lastLandPos != Vector3.zero ? lastLandPos : pos);
            Fx.Burst(pos + Vector3.up, Gui.Electric, 16, 5f, 0.12f, 0.5f, 14f, 0.6f);
            player.Teleport(dest);
            CameraRig.I?.SnapTo(dest + Vector3.up, CameraRig.I.followDist);
            lastLandPos = dest;
            Fx.Burst(dest + Vector3.up, Gui.Electric, 20, 5f, 0.12f, 0.6f, 14f, 0.6f);
            Sfx.Play(Snd.Blink, 0.7f, 1f);
            Toast("Personagem destravado", "você foi levado para o chão firme mais perto", Gui.Electric);
        }

        // ----------------------------------------------------------------------
        //  Chefes do mar (têm esconderijo fixo)
        // ----------------------------------------------------------------------

        // "boss sumiu — volta em Xs" dos chefes do mar
        void SeaBossTimers(System.Action<Vector3, string, float, Color> draw)
        {
            // Only bosses with no live f and a future respawnAt are drawn. Each marker sits at the
            // boss home at height 7 and shows the seconds left.
            foreach (var sb in seaBosses)
                if (sb.f == null && sb.respawnAt > Time.time)
                    draw(new Vector3(sb.home.x, 7f, sb.home.z), sb.def.name, sb.respawnAt - Time.time, sb.def.fx);
        }

        /// <summary>Esconderijo no mar a partir de um ângulo (graus) e de um raio.</summary>
        public static Vector3 SeaHome(float deg, float r)
        {
            // The radius is scaled by 4.5. Any part beyond 330 is stretched tenfold: r = 60 gives
            // 270, unchanged, while r = 305 gives 1372.5 and then 330 + 1042.5×10 = 10755. Cosine
            // goes to x and sine to z, at height 1.
            float rr = r * 4.5f;
            float rf = rr <= 330f ? rr : 330f + (rr - 330f) * 10f;
            Vector2 p = new Vector2(Mathf.Cos(deg * Mathf.Deg2Rad), Mathf.Sin(deg * Mathf.Deg2Rad)) * rf;
            return new Vector3(p.x, 1f, p.y);
        }
        public static Vector3 KrakenHome => SeaHome(95f, 305f);
        public static Vector3 DavyHome => SeaHome(268f, 300f);
        void EnsureSeaBosses()
        {
            // Adds the two bosses only when the list is empty, gen exists and the realm is
            // Overworld, so repeated calls do not duplicate them.
            if (seaBosses.Count > 0 || gen == null || gen.realm != Realm.Overworld) return;
            seaBosses.Add(new SeaBoss { def = MonsterDefs.Get(MonsterDefs.KrakenId), kraken = true, home = KrakenHome });
            seaBosses.Add(new SeaBoss { def = MonsterDefs.Get(MonsterDefs.DavyId), kraken = false, home = DavyHome });
        }
        /// <summary>
        /// Events and spin are reset together with the bosses, so no queued action outlives them.
        /// </summary>
        void ClearSeaBosses() { seaBosses.Clear(); seaEvts.Clear(); seaSpin = 0f; }

        /// <summary>
        /// Queues an action stamped with an absolute time of now + delay and bound to its boss.
        /// </summary>
        void SeaAt(SeaBoss sb, float delay, System.Action a) { seaEvts.Add(new SeaEvt { at = Time.time + delay, a = a, sb = sb }); }
    }
}
