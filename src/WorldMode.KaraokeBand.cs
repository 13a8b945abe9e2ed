/*
 * Runs the local player's turn in the karaoke band and mirrors other players' turns. There are
 * four stage spots: guitars at slots 0 and 1, the microphone at slot 2 and the drum kit at slot 3.
 * EnterKaraoke and LeaveKaraoke move the player onto and off a spot, attach or destroy the
 * hand-held prop, save and restore the camera, and broadcast the change through ShareKaraoke.
 * OnKaraokeBroadcast applies the same messages from remote players, keyed by sender id, to the
 * remoteKara dictionaries. Per-frame methods animate the singer's dance and notes, the drummer's
 * arms and drums, and the HUD mic icons. Drum hits reach the kit through shared kDrumHit values
 * that TickDrumKit decays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Vocalist performance (voz de verdade → notas; dança) ----
        /// <summary>O que o vocalista faz no palco: notas saem da voz real e ele DANÇA,
        /// trocando de movimento a cada tempo forte da música.</summary>
        void UpdateMicPerformance()
        {
            float t = Time.time;
            bool sing = MicSpeaking;
            // Mic level is boosted 2.5x and clamped, so any input at 0.4 or above counts as full
            // loudness; with no voice chat the singer animates as silent.
            float loud = VoiceChat.I != null ? Mathf.Clamp01(VoiceChat.I.MicLevel * 2.5f) : 0f;
            // For the singer, karaGuitarProp holds the microphone that AttachKaraokeProp built, so
            // the mic swells with loudness plus a fast 22 rad/s wobble and eases back to unit
            // scale when silent.
            if (karaGuitarProp != null)
            {
                float gs = sing ? 1f + 0.18f * loud + 0.06f * Mathf.Sin(t * 22f) : 1f;
                karaGuitarProp.localScale = Vector3.Lerp(karaGuitarProp.localScale, Vector3.one * gs, Time.deltaTime * 14f);
            }
            if (sing)
            {
                // kMicNoteT is the earliest time of the next floating note, so louder singing
                // spawns notes faster.
                if (t > kMicNoteT)
                {
                    // The interval shrinks from 0.45 s when quiet to 0.18 s at full volume; for
                    // example loud 0.5 gives 0.315 s between notes.
                    kMicNoteT = t + Mathf.Lerp(0.45f, 0.18f, loud);
                    Vector3 mp = karaGuitarProp != null ? karaGuitarProp.position : player.transform.position + Vector3.up * 1.6f;
                    Fx.ArcanaCard(mp + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0.5f, -0.2f),
                        ArcanaCardFx.NoteId(UnityEngine.Random.Range(0, 4), UnityEngine.Random.Range(0, 4)), 1.5f);
                    Fx.Mote(mp, new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 1.2f, -0.3f),
                        new Color(0.5f, 1f, 0.6f, 0.9f), new Color(0.5f, 1f, 0.6f, 0f), 0.07f, 0.6f, 0f);
                }
                // The move changes either 0.45 s after the last change or in the first 20 ms after
                // the beat time kBeatT, so the dance locks onto the strong beats when they arrive.
                if (t > kMicDanceT || t - kBeatT < 0.02f)
                {
                    kMicDanceT = t + 0.45f;
                    // Random.Range(0, 2) yields 0 or 1, so the move advances by one or two of the
                    // six poses and never repeats itself; for example move 5 becomes 0 or 1.
                    kMicMove = (kMicMove + 1 + UnityEngine.Random.Range(0, 2)) % 6;
                }
                // One shared 4.2 rad/s sine drives the sway of every move, so the arms stay in
                // step with the body roll in the Pose call below.
                float s = Mathf.Sin(t * 4.2f);
                Vector3 armsL;
                switch (kMicMove)
                {
                    case 0: armsL = new Vector3(-165f, -15f + s * 10f, -20f); break;
                    case 1: armsL = new Vector3(-95f, -75f, -10f + s * 15f); break;
                    case 2: armsL = new Vector3(-130f, -40f, -40f + s * 25f); break;
                    case 3: armsL = new Vector3(-60f, -20f, -60f); break;
                    case 4: armsL = new Vector3(-150f, 20f + s * 10f, 10f); break;
                    default: armsL = new Vector3(-40f, 10f, -20f); break;
                }
                // The right arm holds the mic up near -150 degrees and lifts a little more with
                // loudness; only the left arm takes the dance shape.
                Vector3 armsR = new Vector3(-150f + loud * 8f, 25f, s * 4f);
                player.Pose(armsR, armsL, new Vector3(-6f - loud * 4f, Mathf.Sin(t * 2.1f) * 14f, Mathf.Sin(t * 4.2f) * 6f), 16f);
            }
            else if (Time.frameCount % 6 == 0)
            {
                // While silent, the idle pose is reissued only every sixth frame at a low blend
                // speed of 6, so the singer drifts gently instead of snapping.
                float sw = Mathf.Sin(t * 2f);
                player.Pose(new Vector3(-145f, 25f, 0f), new Vector3(-28f + sw * 6f, 0f, -15f),
                    new Vector3(-4f, sw * 6f, sw * 2f), 6f);
            }
        }

        /// <summary>HUD: um ícone de microfone em cima de quem está cantando.</summary>
        void DrawSingerMics()
        {
            // Icons are projected through the camera, so nothing can be drawn without one.
            if (cam == null)
            {
                return;
            }
            void At(Fighter f)
            {
                if (f == null)
                {
                    return;
                }
                // The icon anchors 2.75 units above the fighter's feet, clear of the head.
                Vector3 s = cam.WorldToScreenPoint(f.transform.position + Vector3.up * 2.75f);
                // z is the distance in front of the camera, so singers behind or almost touching
                // the lens (under 0.5) and those beyond 45 units get no icon.
                if (s.z < 0.5f || s.z > 45f)
                {
                    return;
                }
                // Screen space has its origin at the bottom left and GUI space at the top left, so
                // y is flipped; both axes are then divided by Gui.Scale to match scaled GUI units.
                Vector2 p = new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale);
                float pulse = 1f + 0.12f * Mathf.Sin(Time.unscaledTime * 10f);
                // The pulse swings the icon between 26.4 and 33.6 units wide. The backing square
                // is 6 units wider, and its corner radius is half its width, so it draws as a
                // circle.
                float d = 30f * pulse;
                Gui.RoundRect(new Rect(p.x - d / 2f - 3, p.y - d / 2f - 3, d + 6, d + 6), new Color(0.05f, 0.2f, 0.08f, 0.8f), (d + 6) / 2f);
                Gui.RoundFrame(new Rect(p.x - d / 2f - 3, p.y - d / 2f - 3, d + 6, d + 6), new Color(0.4f, 1f, 0.5f, 0.9f), 2f, (d + 6) / 2f);
                MapIcons.Glyph(new Rect(p.x - d * 0.32f, p.y - d * 0.32f, d * 0.64f, d * 0.64f), "mic", new Color(0.5f, 1f, 0.55f));
            }
            // The local player counts as a singer only while on the mic spot and actually talking.
            if (karaSlot == 2 && MicSpeaking)
            {
                At(player);
            }
            if (VoiceChat.I != null)
            {
                foreach (var kv in remoteKara)
                {
                    // Slot 2 is the mic spot, so remote players get an icon only while they hold
                    // the mic and voice chat reports them speaking.
                    if (kv.Value == 2 && VoiceChat.I.IsSpeaking(kv.Key))
                    {
                        At(RemoteFighter(kv.Key));
                    }
                }
            }
        }

        void BuildDrumKit(Transform root)
        {
            // Every drum and stand below is placed relative to this pivot, so moving the whole kit
            // only needs this offset changed.
            Transform kit = VoxelFactory.Pivot(root, new Vector3(0f, 0.95f, 5.4f), "Bateria");
            Color shell = C("b8202a"), shell2 = C("7a1018"), head = C("f2efe6"), chrome = C("dfe4ee");
            // Builds one drum under its own pivot so the pivot can later be scaled for hit
            // feedback. A second, darker cube, 2% larger but shortened by 60% along the drum's
            // axis, shows as a band around the shell. The head goes on the front face for a
            // sideways drum and on top otherwise, and a chrome rim 12% tall rings the middle.
            Transform Drum(int id, Vector3 pos, Vector3 size, bool sideways)
            {
                Transform h = VoxelFactory.Pivot(kit, pos, "Tambor" + id);
                VoxelFactory.Cube(h, Vector3.zero, size, shell);
                VoxelFactory.Cube(h, Vector3.zero, size * 1.02f - (sideways
                    ? new Vector3(0, 0, size.z * 0.6f) : new Vector3(0, size.y * 0.6f, 0)), shell2);
                if (sideways)
                {
                    VoxelFactory.Cube(h, new Vector3(0, 0, -size.z / 2), new Vector3(size.x * 0.9f, size.y * 0.9f, 0.02f), head);
                    // Logo na pele — aponta pra frente.
                    VoxelFactory.Cube(h, new Vector3(0, 0, -size.z / 2 - 0.012f), new Vector3(size.x * 0.4f, size.y * 0.25f, 0.01f), C("ff4ad8"), emissive: true);
                }
                else
                {
                    VoxelFactory.Cube(h, new Vector3(0, size.y / 2, 0), new Vector3(size.x * 0.92f, 0.02f, size.z * 0.92f), head);
                }
                VoxelFactory.Cube(h, Vector3.zero, new Vector3(size.x * 1.04f, size.y * 0.12f, size.z * 1.04f) + (sideways ? new Vector3(0, 0, 0) : new Vector3(0, 0, 0)), chrome);
                return h;
            }
            // Indexes 0 to 3 are the rhythm lanes that DrumHit and TickDrumKit address; lane 3 is
            // the cymbal pivot rather than a drum.
            kDrum = new Transform[4]; kDrumScale = new Vector3[4];
            // Caixa da frente: deitada, pele voltada pra frente.
            kDrum[0] = Drum(0, new Vector3(0, 0.33f, 0), new Vector3(0.62f, 0.62f, 0.45f), true);
            // Surdão sobre um pé.
            kDrum[1] = Drum(1, new Vector3(0.32f, 0.6f, 0.42f), new Vector3(0.4f, 0.14f, 0.4f), false);
            // Toms (detalhe, não guardam o ritmo).
            Drum(9, new Vector3(0.17f, 0.84f, 0.12f), new Vector3(0.28f, 0.2f, 0.28f), false);
            // The two toms reuse id 9 and are not kept, so they never react to hits.
            Drum(9, new Vector3(-0.17f, 0.84f, 0.12f), new Vector3(0.28f, 0.2f, 0.28f), false);
            // Caixa da esquerda.
            kDrum[2] = Drum(2, new Vector3(-0.46f, 0.46f, 0.45f), new Vector3(0.42f, 0.38f, 0.42f), false);
            // Each leg is as tall as twice its centre height, so it runs from the kit floor up to
            // just under the drum above it; for example y 0.14 gives a 0.28 leg under the drum
            // whose bottom sits near 0.27.
            foreach (var lp in new[] { new Vector3(-0.46f, 0.14f, 0.45f), new Vector3(0.32f, 0.27f, 0.42f) })
                VoxelFactory.Cube(kit, lp, new Vector3(0.03f, lp.y * 2f, 0.03f), chrome);
            // Haste prateada com topo dourado.
            VoxelFactory.Cube(kit, new Vector3(0.64f, 0.47f, 0.42f), new Vector3(0.03f, 0.94f, 0.03f), chrome);
            VoxelFactory.Cube(kit, new Vector3(0.64f, 0.94f, 0.42f), new Vector3(0.36f, 0.02f, 0.36f), C("e8c060"));
            VoxelFactory.Cube(kit, new Vector3(0.64f, 0.97f, 0.42f), new Vector3(0.34f, 0.02f, 0.34f), C("e8c060"));
            // Haste do prato (esquerda).
            VoxelFactory.Cube(kit, new Vector3(-0.58f, 0.64f, 0.02f), new Vector3(0.03f, 1.28f, 0.03f), chrome);
            // The cymbal gets its own pivot so TickDrumKit can wobble it by rotation around its
            // resting tilt.
            kDrum[3] = VoxelFactory.Pivot(kit, new Vector3(-0.58f, 1.3f, 0.02f), "Prato");
            VoxelFactory.Cube(kDrum[3], Vector3.zero, new Vector3(0.56f, 0.022f, 0.56f), C("e8c060"));
            VoxelFactory.Cube(kDrum[3], new Vector3(0, 0.02f, 0), new Vector3(0.08f, 0.03f, 0.08f), C("c89a40"));
            kDrum[3].localRotation = Quaternion.Euler(-12f, 0f, 10f);
            // Hi-hat a pedal.
            VoxelFactory.Cube(kit, new Vector3(0f, 0.2f, 0.88f), new Vector3(0.05f, 0.4f, 0.05f), chrome);
            VoxelFactory.Cube(kit, new Vector3(0f, 0.42f, 0.88f), new Vector3(0.38f, 0.07f, 0.38f), C("1a1820"));
            // The resting scales are stored so TickDrumKit can squash each drum relative to its
            // built size instead of compounding frame by frame.
            for (int k = 0; k < 4; k++) kDrumScale[k] = kDrum[k] != null ? kDrum[k].localScale : Vector3.one;
        }

        /// <summary>
        /// Decays each lane's hit strength and turns it into motion; it does nothing until
        /// BuildDrumKit has run.
        /// </summary>
        void TickDrumKit(float dt)
        {
            if (kDrum == null) return;
            for (int i = 0; i < 4; i++)
            {
                if (kDrum[i] == null) continue;
                // A full hit of 1 fades to zero at 6 per second, which is about 0.17 s.
                kDrumHit[i] = Mathf.Max(0f, kDrumHit[i] - dt * 6f);
                float h = kDrumHit[i];
                // At full strength the cymbal shakes up to 9 degrees in pitch and 6 in roll around
                // its resting -12 and 10. The drums instead flatten by 8% in height and widen by
                // 6%, all relative to the stored rest scale.
                if (i == 3)
                    kDrum[i].localRotation = Quaternion.Euler(-12f + Mathf.Sin(Time.time * 30f) * 9f * h, 0f, 10f + Mathf.Sin(Time.time * 23f) * 6f * h);
                else
                    kDrum[i].localScale = new Vector3(kDrumScale[i].x * (1f + 0.06f * h), kDrumScale[i].y * (1f - 0.08f * h), kDrumScale[i].z * (1f + 0.06f * h));
            }
        }

        /// <param name="lane">0 caixa da frente · 1 surdão · 2 caixa da esquerda · 3 prato · -1 ambas em repouso</param>
        void DrumPose(int lane, bool down, float speed)
        {
            if (player == null) return;
            // Lane -1, or any value outside 0 to 3, leaves both arms at the idle pose.
            Vector3 armsR = DrIdleR, armsL = DrIdleL;
            // The first body axis leans with the beat pulse, and a front-drum strike adds 8 more
            // degrees.
            float spR = 4f + kBeatPulse * 7f;
            switch (lane)
            {
                case 0: // Caixa da frente — as duas baquetas à frente
                    armsR = down ? new Vector3(-50f, -38f, 0f) : new Vector3(-62f, -40f, 0f);
                    armsL = down ? new Vector3(-50f, 38f, 0f) : new Vector3(-62f, 40f, 0f);
                    spR += down ? 8f : 0f;
                    break;
                case 1: // Surdão — baqueta esquerda
                    armsL = down ? new Vector3(-37f, 53f, 0f) : new Vector3(-87f, 65f, 0f);
                    break;
                case 2: // Caixa da esquerda — baqueta direita
                    armsR = down ? new Vector3(-16f, -35f, 0f) : new Vector3(-34f, -54f, 0f);
                    break;
                case 3: // Prato
                    armsR = down ? new Vector3(-126f, 1f, 0f) : new Vector3(-148f, 1f, 0f);
                    armsL = down ? new Vector3(-60f, 55f, 0f) : DrIdleL;
                    break;
            }
            // Cymbal strikes twist the body -10 on the second axis and surdo strikes twist it 8.
            // The & is a plain boolean and that binds tighter than ?:, so each test reads as lane
            // and down together.
            player.Pose(armsR, armsL, new Vector3(spR, lane == 3 & down ? -10f : lane == 1 & down ? 8f : 0f, 0f), speed);
        }

        /// <summary>Pancada: a baqueta desce e, se acertou, o tambor da faixa acende.</summary>
        void DrumHit(int lane, bool hit)
        {
            // Pose speed 80 snaps the stick down at once; a miss still swings but leaves the drum
            // unlit.
            kDrumLastHit = Time.time;
            DrumPose(lane, true, 80f);
            if (hit && kDrum != null && lane >= 0 && lane < 4) kDrumHit[lane] = 1f;
            // Cancelling first means a run of fast hits keeps the sticks down, and they lift only
            // 0.08 s after the last one.
            CancelInvoke(nameof(DrumRelease));
            Invoke(nameof(DrumRelease), 0.08f);
        }

        void DrumRelease()
        {
            // The release is skipped if the player left the kit before the delayed call fired, so
            // it cannot pose someone who is no longer drumming.
            if (karaSlot == 3) DrumPose(-1, false, 30f);
        }

        /// <summary>
        /// A spot counts as taken only by a living remote player standing within 0.8 units of it on
        /// the flattened ground plane. The local player is never counted, so a player's own spot
        /// never reads as busy.
        /// </summary>
        bool KaraokeSpotBusy(int slot)
        {
            Vector3 spot = KSpot(slot);
            foreach (var f in fighters)
            {
                if (f != null && f != player && f.remotePlayer && f.IsAlive
                    && (Combat.Flat(f.transform.position - spot)).magnitude < 0.8f) return true;
            }
            return false;
        }

        /// <summary>Instrumentistas: o local (se está num instrumento) + quem ocupa os outros postos de instrumento.</summary>
        int KaraokeGuitarists()
        {
            // Slot 2 is the mic, so the singer is not counted; the result is the local instrument
            // player plus every other occupied instrument spot, at most three.
            int g = KaraInst(karaSlot) ? 1 : 0;
            foreach (int s in new[] { 0, 1, 3 })
            {
                if (s != karaSlot && KaraokeSpotBusy(s)) g++;
            }
            return g;
        }

        void EnterKaraoke(int slot)
        {
            // Entry is refused while already on a spot, crafting, in a large panel or dialog, or
            // while the fighter is busy.
            if (player == null || karaSlot >= 0 || craftStation >= 0 || BigPanel || dialog != null || player.Busy) return;
            // Música em andamento: um instrumentista só entra quando ela acaba.
            if (KaraInst(slot) && KaraSongLive)
            {
                Fx.Text("Música em andamento: espere acabar para entrar na banda",
                    player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.6f), 0.8f, 1.8f);
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
                return;
            }
            // Spot taken by someone else: tell the player and give up.
            if (KaraokeSpotBusy(slot))
            {
                Fx.Text(slot == 2 ? "O microfone está em uso" : "Esta guitarra está em uso — use a outra",
                    player.transform.position + Vector3.up * 2.4f, new Color(1f, 0.7f, 0.6f), 0.8f, 1.6f);
                Sfx.Play(Snd.Beep, 0.5f, 0.8f, 0f);
                return;
            }
            if (player.mounted) Dismount();
            StopEmote();
            Vector3 sp = KSpot(slot);
            // All spots share a fixed stage height, and the drum seat is 0.35 higher; the extra
            // 0.05 keeps the feet just above the floor.
            player.Teleport(new Vector3(sp.x, 170.6f + (slot == 3 ? 0.35f : 0f) + 0.05f, sp.z));
            player.facing = Vector3.back;
            karaSlot = slot;
            karaResults = false;
            // Remember the camera so leaving can restore it.
            var rig = CameraRig.I;
            if (rig != null)
            {
                // Saving the rig values here is what lets LeaveKaraoke restore them, and camDist0
                // above zero marks that a save exists.
                camDist0 = rig.followDist; camPitch0 = rig.followPitch; camHeight0 = rig.followHeight; camYaw0 = rig.followYaw;
            }
            HoldHammer(true, false);
            AttachKaraokeProp(player, slot);
            if (slot == 2)
            {
                StartCoroutine(MicIntro());
                // Enquanto o vocalista está lá, o stand do cenário some.
                if (kStandMicHead != null) kStandMicHead.SetActive(false);
            }
            else if (slot == 3)
            {
                player.sitting = true;   // Seated behind the kit.
                DrumPose(-1, false, 14f);
            }
            else StrumKara(0f, 20f);
            // Op 1 carries the slot, so remote clients attach the matching prop; op 8 then reports
            // this player's difficulty tier.
            ShareKaraoke(1, w => w.Write((byte)slot));
            if (KaraInst(slot))
            {
                // karaDiff is copied to a local so the lambda writes the tier as it was at this
                // moment.
                int d = karaDiff;
                ShareKaraoke(8, w => w.Write((byte)d));   // shows this guitar's tier to whoever's in the song
            }
            Sfx.Play(Snd.Pluck, 0.5f, 1.335f, 0f);
        }

        void LeaveKaraoke()
        {
            if (karaSlot < 0) return;
            // An instrument player mid-song ends it locally and tells everyone with op 4.
            if (karaPlaying && KaraInst(karaSlot)) { StopKaraokeSong(); ShareKaraoke(4); }
            // The sideways offset is read before karaSlot is reset, because KSpot needs the slot;
            // it then places the player in front of the stage, on the same side, within 4 units of
            // centre.
            float dx = KSpot(karaSlot).x - KaraokeCenter.x;
            if (karaSlot == 3 && player != null) player.sitting = false;
            if (karaSlot == 2 && kStandMicHead != null) kStandMicHead.SetActive(true);
            karaSlot = -1;
            karaPlaying = false;
            InputUtil.BlockHotkeys = false;
            karaResults = false;
            if (karaGuitarProp != null) { Destroy(karaGuitarProp.gameObject); karaGuitarProp = null; }
            HoldHammer(false, true);
            if (player != null) player.ClearPose();
            var rig = CameraRig.I;
            // The camera is restored only when values were saved, and camDist0 is then set to -1
            // so a second leave will not apply stale values.
            if (rig != null && camDist0 > 0f)
            {
                rig.followSide = 0f;
                rig.followDist = camDist0; rig.followPitch = camPitch0; rig.followHeight = camHeight0; rig.followYaw = camYaw0;
            }
            camDist0 = -1f;
            ShareKaraoke(2);
            if (player != null) player.Teleport(KaraokeCenter + new Vector3(Mathf.Clamp(dx, -4f, 4f), 0.05f, -3.2f));
        }

        void StrumKara(float down, float speed = 55f)
        {
            if (player == null) return;
            // down is the strum depth, allowed a little past 0 to 1 so the hand can overshoot.
            down = Mathf.Clamp(down, -0.3f, 1.3f);
            // Chord hand: cycle through three shapes.
            float shape = Mathf.FloorToInt(Time.time * 1.6f) % 3 * 0.5f;
            Vector3 armsR = new Vector3(-49f + down * 9f, -33f, 0f);
            Vector3 armsL = new Vector3(-76f + shape * 3f, -8.5f + shape * 6f, 0f);
            player.Pose(armsR, armsL, new Vector3(2f + down * 2f, 8f, 0f), speed);
        }

        Transform AttachKaraokeProp(Fighter f, int slot)
        {
            // Returns null, attaching nothing, when the fighter's model lacks the bones it needs;
            // callers keep a prop only when one is returned.
            if (f == null || f.model == null || f.model.torso == null) return null;
            Transform t;
            if (slot == 2)
            {
                if (f.model.handR == null) return null;
                t = VoxelFactory.Pivot(f.model.handR, new Vector3(0f, -0.02f, 0.08f), "KaraokeMic");
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0f), new Vector3(0.05f, 0.05f, 0.2f), VoxelFactory.Hex("2a2a32"));
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0.13f), new Vector3(0.09f, 0.09f, 0.08f), VoxelFactory.Hex("c8c8d0"));
            }
            else if (slot == 3)
            {
                // Baquetas de bateria, uma em cada mão (seu avatar e dos outros).
                if (f.model.handR == null || f.model.handL == null) return null;
                t = VoxelFactory.Pivot(f.model.handR, new Vector3(0f, -0.02f, 0.02f), "Baquetas");
                var wood = VoxelFactory.Hex("e8c890");
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0.16f), new Vector3(0.028f, 0.028f, 0.42f), wood);
                VoxelFactory.Cube(t, new Vector3(0f, 0f, 0.37f), new Vector3(0.036f, 0.036f, 0.04f), VoxelFactory.Hex("fff4dc"));
                Transform tl = VoxelFactory.Pivot(t, Vector3.zero, "BaquetaL");
                // SetParent with false keeps the stick's local offset, and the stick then moves
                // under the left hand. It is no longer a child of t, so destroying t alone would
                // leave it behind; KaraLinked keeps a reference to it on t's object.
                tl.SetParent(f.model.handL, false);
                tl.localPosition = new Vector3(0f, -0.02f, 0.02f);
                VoxelFactory.Cube(tl, new Vector3(0f, 0f, 0.16f), new Vector3(0.028f, 0.028f, 0.42f), wood);
                VoxelFactory.Cube(tl, new Vector3(0f, 0f, 0.37f), new Vector3(0.036f, 0.036f, 0.04f), VoxelFactory.Hex("fff4dc"));
                var link = t.gameObject.AddComponent<KaraLinked>();
                link.other = tl.gameObject;
            }
            else
            {
                // Parented to the torso, angled across the body.
                t = VoxelFactory.Pivot(f.model.torso, new Vector3(0.009f, 0.114f, 0.347f), "KaraokeGuitar");
                // The fixed look and up directions lay the guitar diagonally across the chest; the
                // 1.45 scale is applied after the guitar is built.
                t.localRotation = Quaternion.LookRotation(new Vector3(-0.865f, 0.402f, 0.302f), new Vector3(0.346f, 0.04f, 0.937f));
                BuildElectricGuitar(t, slot);
                t.localScale = Vector3.one * 1.45f;
            }
            // The model's renderer list is rebuilt so the new prop cubes are included.
            f.model.CollectRenderers();
            // Only the local player's prop is kept in karaGuitarProp; remote props are stored by
            // OnKaraokeBroadcast.
            if (f == player) karaGuitarProp = t;
            return t;
        }

        void ShareKaraoke(byte op, Action<BinaryWriter> write = null)
        {
            if (!WorldNet.Online || WorldNet.I == null) return;
            // Every karaoke message shares packet type 66 and starts with an op byte, which
            // OnKaraokeBroadcast switches on; offline, nothing is sent.
            WorldNet.I.SendBroadcast(Pack(66, w => { w.Write(op); write?.Invoke(w); }));
        }

        void OnKaraokeBroadcast(uint from, BinaryReader r)
        {
            byte op = r.ReadByte();
            var rf = RemoteFighter(from);
            switch (op)
            {
                case 1:
                {
                    // Op 1: the sender took a slot. Their old prop is replaced, and the local
                    // instrument player answers with their own tier.
                    int slot = r.ReadByte();
                    remoteKara[from] = slot;
                    if (rf != null) rf.sitting = slot == 3;   // Drummers sit at the kit until they leave the spot.
                    // Troca o objeto que ele segura pelo do novo posto.
                    if (remoteKaraProp.TryGetValue(from, out var oldProp) && oldProp != null) Destroy(oldProp.gameObject);
                    var prop = AttachKaraokeProp(rf, slot);
                    if (prop != null) remoteKaraProp[from] = prop;
                    if (KaraInst(karaSlot))
                    {
                        int d = karaDiff;
                        ShareKaraoke(8, w => w.Write((byte)d));   // the newcomer learns this guitar's tier
                    }
                    break;
                }
                case 2:
                    // Op 2: the sender left. All of their per-sender state is dropped, and they
                    // stand up if they had been drumming.
                    if (remoteKara.TryGetValue(from, out var prevSlot) && prevSlot == 3 && rf != null) rf.sitting = false;
                    remoteKara.Remove(from);
                    remoteKaraCombo.Remove(from);
                    remoteKaraScore.Remove(from);
                    remoteKaraDiff.Remove(from);
                    if (remoteKaraProp.TryGetValue(from, out var pr) && pr != null) Destroy(pr.gameObject);
                    remoteKaraProp.Remove(from);
                    if (rf != null && rf.model != null) rf.model.CollectRenderers();
                    break;
                case 3:
                {
                    int song = r.ReadByte();
                    int hostDiff = r.ReadByte();
                    // Op 3: a song started. Players more than 60 units from the stage ignore it;
                    // instrument players join the chart and everyone else only hears the audio.
                    if (player != null && (Combat.Flat(player.transform.position - KaraokeCenter)).magnitude > 60f) break;
                    karaPartner = RemoteName(from);
                    remoteKaraDiff[from] = hostDiff;
                    if (KaraInst(karaSlot)) { karaSong = song; StartKaraokeSong(false); }
                    else StartKaraokeAudioOnly(song, -3.2f);
                    break;
                }
                case 8:
                {
                    // A guitarist's tier sync — sent when their mode changes AND to anyone new
                    // arriving mid-song.
                    remoteKaraDiff[from] = Mathf.Clamp((int)r.ReadByte(), 0, 2);
                    break;
                }
                case 7:
                {
                    // Quem chega acompanha a musica que ja esta rodando: recebe a posicao
                    // atual e toca o mesmo arquivo a partir dali.
                    int so = r.ReadByte();
                    // The second byte is read only to move past it.
                    r.ReadByte();
                    float st = r.ReadSingle() + 0.06f;   // compensa o atraso da mensagem
                    // Op 7 syncs a late joiner. It is applied only while not playing, and only for
                    // a valid song index.
                    if (!karaPlaying && so < KaraokeChart.SongFiles.Length)
                    {
                        if (player != null && (Combat.Flat(player.transform.position - KaraokeCenter)).magnitude > 60f)
                            break;
                        AudioClip c = KaraokeChart.Clip(so);
                        // Playback restarts only if at least one second of the clip remains and
                        // the current audio is a different song or clip, has stopped, or has
                        // drifted more than 0.25 s from the sent position.
                        if (c != null && st <= c.length - 1f
                            && (kLiveSong != so || karaAudio == null || !karaAudio.isPlaying
                                || karaAudio.clip != c || Mathf.Abs(KaraSongTime - st) > 0.25f))
                            StartKaraokeAudioOnly(so, st);
                    }
                    break;
                }
                case 4:
                    kLiveSong = -1;
                    // Op 4: a song ended. An instrument player who is not playing a song keeps
                    // their state, and everyone else stops.
                    if (!KaraInst(karaSlot) || karaPlaying) StopKaraokeSong();
                    break;
                case 5:
                    // Op 5: the sender missed a note. Their combo resets, and the miss sound plays
                    // at their fighter, or at stage centre if they are not found.
                    remoteKaraCombo[from] = 0;
                    PlayMissSound(rf != null ? rf.transform.position : KaraokeCenter, false);
                    break;
                case 6:
                {
                    karaPartner = RemoteName(from);
                    karaPartnerScore = r.ReadInt32();
                    remoteKaraScore[from] = karaPartnerScore;
                    // The combo field is optional: it is read only when four more bytes remain, so
                    // shorter score messages still decode, with a combo of 0.
                    remoteKaraCombo[from] = (r.BaseStream.Position + 4 <= r.BaseStream.Length) ? r.ReadInt32() : 0;
                    break;
                }
            }
        }
    }
}
