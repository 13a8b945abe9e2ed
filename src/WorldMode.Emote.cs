/*
 * Handles emotes in the world: it decodes emote network messages for remote fighters, plays a
 * distance-scaled one-shot sound when an emote starts, and spawns particle accents for each emote
 * every frame. It also draws a floating icon chip above emoting fighters and keeps the open state
 * and slot data of the emote wheel. EmoteFx and DrawEmoteIcon both time their effects from a
 * fighter's emoteId and emoteT0, measured as Time.time minus emoteT0. The wheel methods share the
 * emoteWheel and wheel* fields and the Save.emoteWheel array. WheelSlots repairs that array before
 * WheelAt reads a slot.
 */
using UnityEngine;
using System.IO;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
    // ── Emotes ──

    void OnEmoteBroadcast(uint from, BinaryReader r)
    {
        // The sub byte selects the action: 1 starts an emote and is followed by an emote id byte,
        // 2 stops the animation, and any other value does nothing.
        byte sub = r.ReadByte();
        var f = RemoteFighter(from);
        // A message from a sender with no known remote fighter is dropped.
        if (f == null) return;
        if (sub == 1)
        {
            int id = r.ReadByte();
            // Ids past the end of Emotes.All are rejected before PlayEmote, so later lookups into
            // the table stay in range.
            if (id >= Emotes.All.Length) return;
            f.PlayEmote(id);
            // Volume falls off linearly with distance to the local player and reaches zero at 30
            // units. For example, a distance of 15 gives (1 - 0.5) * 0.7 = 0.35. With no local
            // player, 99 is used, which clamps the volume to 0.
            float dist = player != null ? (f.transform.position - player.transform.position).magnitude : 99;
            EmoteStartSound(id, Mathf.Clamp01(1f - dist / 30f) * 0.7f);
        }
        else if (sub == 2) f.StopEmoteAnim();
    }

    // One-shot sound at emote start (loops/long sounds keep whatever the wheel
    // click played).
    void EmoteStartSound(int i, float vol)
    {
        // A volume at or below 0.02 plays nothing. With the 0.7 scale, that means senders beyond
        // about 29.1 units stay silent.
        if (vol <= 0.02f) return;
        // Only the listed ids play a start sound; every other id falls through silently.
        switch (i)
        {
            case 1: Sfx.Play(Snd.Cheer, 0.35f * vol, 1.30f); break;
            case 3: Sfx.Play(Snd.Glug, 0.40f * vol, 1.2f); break;
            case 4: Sfx.Play(Snd.Cheer, 0.25f * vol, 1.7f); break;
            case 5: Sfx.Play(Snd.Click, 0.40f * vol, 0.8f); break;
            case 7: Sfx.Play(Snd.Blink, 0.30f * vol, 1.5f); break;
            case 9: Sfx.Play(Snd.Zap, 0.25f * vol, 1.4f); break;
            case 11: Sfx.Play(Snd.Rune, 0.35f * vol, 0.8f); break;
            case 12: Sfx.Play(Snd.Gong, 0.30f * vol, 0.55f); break;
            case 14: Sfx.Play(Snd.Explosion, 0.25f * vol, 1.5f); break;
            case 15: Sfx.Play(Snd.Wind, 0.35f * vol, 1.3f); break;
            case 16: Sfx.Play(Snd.Coin, 0.50f * vol, 1.0f); break;
            case 17: Sfx.Play(Snd.Pluck, 0.50f * vol, 0.6f); break;
            case 18: Sfx.Play(Snd.Victory, 0.35f * vol, 1.10f); break;
            case 23: Sfx.Play(Snd.Rune, 0.35f * vol, 1.3f); break;
            case 24: Sfx.Play(Snd.Wind, 0.30f * vol, 1.5f); break;
            case 25: Sfx.Play(Snd.Shrine, 0.35f * vol, 1.2f); break;
            case 26: Sfx.Play(Snd.Wind, 0.25f * vol, 0.8f); break;
            case 27: Sfx.Play(Snd.Gong, 0.30f * vol, 1.2f); break;
            case 28: Sfx.Play(Snd.Blink, 0.35f * vol, 0.8f); break; // handwave
        }
    }

    // Per-emote particle accents while a fighter performs (server->clients, dt>0)
    void EmoteFx(Fighter f, float dt)
    {
        // Returns a random horizontal offset inside a square of half-width e; its height is always
        // zero.
        Vector3 R(float e) { return new Vector3(Random.Range(-e, e), 0, Random.Range(-e, e)); }
        int type = f.emoteId;
        // Returns when no emote is active (id below 0) or dt is not positive, because Every and
        // Rate only mean something for a real frame step.
        if (type < 0 || dt <= 0) return;
        // t is the time since the emote started and tp is that time one frame earlier. Tests of
        // the form tp < x && t >= x therefore fire exactly once, on the frame that crosses x.
        float t = Time.time - f.emoteT0;
        float tp = t - dt;
        // period boundaries crossed between previous and current frame
        bool Every(float period) { return Mathf.Floor(t / period) != Mathf.Floor(tp / period); }
        // Fires per frame with probability dt * perSec, which averages perSec events per second.
        // At dt 0.016 and a rate of 7, the chance is 11.2%. When dt * perSec is 1 or more, it
        // fires every frame, so the rate is capped at one per frame.
        bool Rate(float perSec) { return Random.value < dt * perSec; }
        Vector3 p = f.transform.position;
        // Falls back to world forward when the fighter has no model.
        Vector3 fwd = f.model != null ? f.model.root.forward : Vector3.forward;
        switch (type)
        {
            case 0: break;
            case 1: // dance rainbow: shooting stars
                // The tp <= 0 test also fires a burst on the very first frame, before any 0.9 s
                // boundary is crossed.
                if (tp <= 0f || Every(0.9f))
                    Fx.Burst(p + Vector3.up * 2.2f, Rainbow[Random.Range(0, Rainbow.Length)], 18, 5f, 0.09f, 1.1f, 6f, 1f, Rainbow[Random.Range(0, Rainbow.Length)]);
                break;
            case 2: if (Rate(2.5f)) Fx.Mote(p + Vector3.up*1.9f + R(0.5f), Vector3.up*1.2f + R(0.4f), VoxelFactory.Hex("ffd84a"), VoxelFactory.Hex("ff4ad8"), 0.13f, 1.2f, 0); break;
            case 7: if (Rate(7)) Fx.Mote(p + Vector3.up*2.4f + R(0.4f), Vector3.up*1.4f + R(0.3f), VoxelFactory.Hex("ff4a7a"), VoxelFactory.Hex("ffb0c8"), 0.16f, 1.3f, 0); break;
            case 8: if (Rate(6)) Fx.Mote(p + Vector3.up*1.7f + f.transform.right*(Random.value<0.5f?-0.6f:0.6f), Vector3.up*0.8f, VoxelFactory.Hex("fff1a8"), VoxelFactory.Hex("ffb43a"), 0.10f, 0.6f, 0); break;
            case 9: if (Rate(6)) Fx.Sparks(p + Vector3.up*Random.Range(0.8f,1.8f) + R(0.3f), Random.onUnitSphere, VoxelFactory.Hex("6ad8ff"), 4, 6f, 0.8f, 0.25f); break;
            case 11: // party popper sparkles
                if (Rate(12)) Fx.Mote(p + R(0.9f) + Vector3.up*0.3f, Vector3.up*Random.Range(0.6f,1.4f), VoxelFactory.Hex("8af0ff"), VoxelFactory.Hex("c49aff"), 0.09f, 1.6f, 0);
                if (Every(1.4f)) Fx.Ring(p, 1.4f, VoxelFactory.Hex("8af0ff"), 28, 2.5f, 0.10f, 0.14f, 0.9f);
                break;
            case 12: // chinese dragon: rings + spirals
                if (Every(0.469f)) Fx.Ring(p, 0.9f, Random.value < 0.5f ? VoxelFactory.Hex("4cff6a") : VoxelFactory.Hex("ffe84a"), 24, 6f, 0.08f, 0.16f, 0.4f);
                if (Rate(7)) Fx.Mote(p + Vector3.up*2f + R(0.6f), Vector3.up*1.6f + R(0.5f), Random.value<0.5f?VoxelFactory.Hex("4cff6a"):VoxelFactory.Hex("ffe84a"), VoxelFactory.Hex("2a9cff"), 0.14f, 1.1f, 0);
                break;
            case 13: // dust puffs at the feet + a few sparkles overhead
                if (t > 0.6f && Rate(2.5f)) Fx.Burst(p + R(0.35f) + Vector3.up*0.05f, VoxelFactory.Hex("d8cdb4"), 3, 1.5f, 0.07f, 0.4f, 4f, 0.3f, null);
                if (t > 0.8f && Rate(2)) Fx.Mote(p + Vector3.up*2.3f + R(0.3f), R(0.4f) + Vector3.up*0.6f, VoxelFactory.Hex("fff1a8"), Color.white, 0.10f, 0.9f, 0);
                break;
            case 14: // fireworks display
                if (t > 0.4f && Every(0.75f))
                {
                    var c = Rainbow[Random.Range(0, Rainbow.Length)];
                    var bp = p + Vector3.up * Random.Range(7f, 10f) + R(3f);
                    Fx.Burst(bp, c, 46, 9f, 0.14f, 1.3f, 3f, 0f, Rainbow[Random.Range(0, Rainbow.Length)]);
                    Fx.GlowAt(bp, c, 14, 3f, 0.4f);   // lit cloud
                    // A squared distance under 900 means within 30 units, the same range as the
                    // start-sound falloff.
                    if (player != null && (p - player.transform.position).sqrMagnitude < 900f) Sfx.Play(Snd.Explosion, 0.12f, 1.8f);
                }
                if (Rate(10)) Fx.Mote(p + Vector3.up*2.4f + fwd*0.2f, Vector3.up*9f + R(0.6f), VoxelFactory.Hex("fff1a8"), VoxelFactory.Hex("ff7a3a"), 0.08f, 0.8f, 0);
                break;
            case 15: // unicorn sparkle trails
            {
                // Runs on a 7-second cycle, and trails and rings appear only in the last 5 seconds
                // of each cycle.
                float ut = Mathf.Repeat(t, 7f);
                if (ut > 2f && Rate(26))
                {
                    float a = Random.value * Mathf.PI * 2;
                    var c = Rainbow[Random.Range(0, Rainbow.Length)];
                    Fx.Mote(p + new Vector3(Mathf.Cos(a), 0.2f + Random.value*1.2f, Mathf.Sin(a)) * 0.9f, new Vector3(Mathf.Cos(a), 0.5f, Mathf.Sin(a))*2f, c, Color.white, 0.12f, 0.7f, 0);
                }
                if (ut > 2f && Every(0.6f)) Fx.Ring(p, 1.3f, Rainbow[Random.Range(0, Rainbow.Length)], 30, 7f, 0.1f, 0.16f, 0.45f);
                break;
            }
            case 16: // money strike: coin shower + chime
                if (Rate(18)) Fx.Burst(p + Vector3.up*1.6f + fwd*0.4f, VoxelFactory.Hex("ffd34d"), 1, 5f, 0.12f, 1.4f, 9f, 1.4f, VoxelFactory.Hex("ffb43a"));
                if (Every(1.1f)) Sfx.Play(Snd.Coin, 0.25f, 1.1f + Random.value*0.3f);
                break;
            case 17:
                if (Rate(16)) Fx.Mote(p + Vector3.up*1.15f + fwd*0.45f + R(0.25f), Vector3.up*Random.Range(1.5f,3f), VoxelFactory.Hex("ffe84a"), VoxelFactory.Hex("ff3a1a"), 0.13f, 0.6f, 0);
                if (Every(0.47f)) Fx.Burst(p + Vector3.up*1.2f + fwd*0.5f, VoxelFactory.Hex("ff7a3a"), 8, 4f, 0.1f, 0.5f, -2f, 0.8f, VoxelFactory.Hex("ffe84a"));
                break;
            case 18:
                if (Rate(14)) { // confetti pop from the horn
                    float a = Random.value * Mathf.PI * 2;
                    Fx.Mote(p + Vector3.up * 2.35f + new Vector3(Mathf.Cos(a) * 0.35f, 0f, Mathf.Sin(a) * 0.35f), Vector3.up * 1.2f, VoxelFactory.Hex("fff1a8"), VoxelFactory.Hex("ffb43a"), 0.11f, 0.9f, 0);
                }
                if (tp < 0.6f && t >= 0.6f) { Fx.Pillar(p, VoxelFactory.Hex("ffd34d"), 10f, 1.4f, 0.9f); Fx.Ring(p, 2.2f, VoxelFactory.Hex("ffd34d"), 40, 9f, 0.15f, 0.3f, 0.45f); }
                break;
            case 19: if (Every(0.46153846f)) Fx.Ring(p, 0.9f, Random.value < 0.5f ? VoxelFactory.Hex("ff3ad8") : VoxelFactory.Hex("3ae8ff"), 26, 6f, 0.06f, 0.14f, 0.35f); if (Rate(8)) Fx.Mote(p + Vector3.up*1.8f + R(0.6f), Vector3.up*1.4f + R(0.5f), VoxelFactory.Hex("ff3ad8"), VoxelFactory.Hex("3ae8ff"), 0.10f, 0.8f, 0); break;
            case 20: if (Every(0.43478262f)) Fx.Sparks(p + Vector3.up*0.1f, Vector3.up, VoxelFactory.Hex("6ad8ff"), 8, 6f, 0.9f, 0.3f); if (Rate(6)) Fx.Sparks(p + Vector3.up*Random.Range(0.8f,1.8f) + R(0.3f), Random.onUnitSphere, VoxelFactory.Hex("b8f4ff"), 3, 5f, 0.8f, 0.2f); break;
            case 21: if (Rate(12)) Fx.Mote(p + Vector3.up*1.4f + f.transform.right*Mathf.Sin(t*3.2f)*0.9f, Vector3.up*0.5f + R(0.3f), VoxelFactory.Hex("c49aff"), VoxelFactory.Hex("6a8aff"), 0.10f, 0.9f, 0); break;
            case 22: // explore: golden compass sparks + a beacon ping
                if (Rate(7)) Fx.Mote(p + R(0.7f) + Vector3.up*0.1f, Vector3.up*0.8f, VoxelFactory.Hex("fff1a8"), VoxelFactory.Hex("ffb43a"), 0.10f, 0.9f, 0);
                if (Every(6f) || (tp < 5f && t >= 5f)) Fx.Ring(p, 1.4f, VoxelFactory.Hex("fff1a8"), 32, 7f, 0.1f, 0.18f, 0.5f);
                break;
            case 23: // roll: one burst per clip
                if (tp < 1.3f && t >= 1.3f)
                {
                    Fx.Ring(p, 0.8f, VoxelFactory.Hex("8fe0ff"), 34, 5f, 0.10f, 0.16f, 0.6f);
                    Fx.Burst(p + Vector3.up * 1.6f + f.transform.right * 0.7f, VoxelFactory.Hex("e6f8ff"), 14, 3f, 0.08f, 0.8f, -1f, 1f, VoxelFactory.Hex("8fe0ff"));
                }
                if (t > 1.3f && t < 2.8f && Rate(10)) Fx.Mote(p + R(0.8f) + Vector3.up*0.2f, Vector3.up*Random.Range(0.8f,1.6f), VoxelFactory.Hex("e6f8ff"), VoxelFactory.Hex("8fe0ff"), 0.08f, 1.1f, 0);
                break;
            case 24: // portal: energy drawn in, rift tear opens and closes
            {
                // Both phases wrap every 1.8 s. On the wrap frame prt is large and rt is small, so
                // neither threshold test fires falsely.
                float rt = Mathf.Repeat(t, 1.8f);
                float prt = Mathf.Repeat(tp, 1.8f);
                bool open = prt < 0.35f && rt >= 0.35f;
                bool close = prt < 1.2f && rt >= 1.2f;
                // The opening at phase 0.35 spawns 8 motes and the closing at phase 1.2 spawns 14.
                if (open || close)
                    for (int i = 0; i < (close ? 14 : 8); i++)
                    {
                        float a = Random.value * Mathf.PI * 2;
                        Fx.Mote(p + new Vector3(Mathf.Cos(a), 0.15f, Mathf.Sin(a)) * Random.Range(0.2f, 0.7f),
                            new Vector3(Mathf.Cos(a), 0.3f, Mathf.Sin(a)) * 1.2f, Color.white, new Color(0.85f, 0.92f, 1f, 0), Random.Range(0.18f, 0.3f), 0.9f, 0);
                    }
                // Between opening and closing, motes trace an arc. The height is 0.4 plus a half
                // sine of 0.95, peaking at 1.35 when rt is 0.775.
                if (rt > 0.35f && rt < 1.2f && Rate(14)) Fx.Mote(p + Vector3.up*(0.4f + Mathf.Sin((rt-0.35f)/0.85f*Mathf.PI)*0.95f) + R(0.2f),
                    Vector3.zero, Color.white, new Color(0.8f,0.9f,1f,0), 0.12f, 0.5f, 0);
                break;
            }
            case 25: // gift box
                { Vector3 sideB = f.transform.right, upB = -fwd;
                // The box lift ramps from 0 to 0.35 over the first 0.83 s, since t * 1.2 reaches 1
                // at t = 0.83.
                float bl = 0.35f * Mathf.Clamp01(t * 1.2f);
                if (Rate(30))
                {
                    // s picks the left or right side and u runs along it. Points spread from 0.3
                    // to 1.6 units sideways and sag by u * 0.3 at the far end.
                    float s = Random.value < 0.5f ? -1f : 1f, u = Random.value;
                    Fx.Mote(p + Vector3.up * (1.5f + bl + Mathf.Sin(u * Mathf.PI) * 0.5f - u * 0.3f)
                        + sideB * s * (0.3f + u * 1.3f) + upB * (0.25f + Mathf.Sin(u * Mathf.PI) * 0.2f),
                        Vector3.up * 0.2f, VoxelFactory.Hex("fff4c8"), VoxelFactory.Hex("ffd86a"), 0.11f, 0.45f, 0);
                }
                if (Rate(5))
                    Fx.Mote(p + Vector3.up * (2.6f + bl) + R(1.2f), new Vector3(0, -0.5f, 0), VoxelFactory.Hex("ffd86a"), VoxelFactory.Hex("fff4c8"), 0.10f, 2.2f, 0.15f);
                if (Every(1.6f)) Fx.Ring(p, 1.1f, VoxelFactory.Hex("ffd86a"), 30, 2.5f, 0.08f, 0.12f, 0.8f);
                break; }
            case 26: // founder standing on the gift box
                if (Rate(22))
                {
                    float a = Random.value * Mathf.PI * 2, r = Random.Range(0f, 0.65f);
                    Fx.Mote(p + Vector3.up * (0.45f + Random.value * 0.15f) + new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r),
                        new Vector3(Mathf.Cos(a), 0.1f, Mathf.Sin(a)) * 0.15f, Color.white, new Color(0.86f, 0.93f, 1f, 0), Random.Range(0.22f, 0.34f), 0.9f, 0);
                }
                if (Rate(2)) Fx.Mote(p + Vector3.up * 0.6f + R(0.6f), Vector3.up * 0.4f, VoxelFactory.Hex("fff1a8"), Color.white, 0.06f, 0.9f, 0);
                break;
            case 27: // corrupted donut emote: green goo orbiting, spitting corruption
            {
                // The height climbs from 0 to 2.6 and then wraps, a cycle of about 2.36 s.
                // Meanwhile the angle turns at 4.2 rad/s on a radius of 0.95.
                float orbit = Mathf.Repeat(t * 1.1f, 2.6f);
                float oa = t * 4.2f;
                Vector3 o = p + new Vector3(Mathf.Cos(oa) * 0.95f, 0.1f + orbit, Mathf.Sin(oa) * 0.95f);
                if (Rate(40)) Fx.Mote(o + R(0.05f), Vector3.zero, VoxelFactory.Hex("4dffb0"), VoxelFactory.Hex("ffd86a"), 0.13f, 0.55f, 0);
                if (Rate(6)) Fx.Mote(o, Vector3.up * 0.4f, VoxelFactory.Hex("ffd86a"), VoxelFactory.Hex("4dffb0"), 0.20f, 0.25f, 0);
                if (Every(4f)) Fx.Ring(p, 1.2f, VoxelFactory.Hex("4dffb0"), 34, 6f, 0.1f, 0.16f, 0.5f);
                break;
            }
            case 28: // handwave: salute press + glory glow
            {
                Vector3 side = f.transform.right;
                Vector3 from = p + Vector3.up * 13f + fwd * 6f - side * 5f;
                Vector3 at = p + fwd * 3f + side * 1.6f + Vector3.up * 0.2f;
                // inb goes from 0 to 1 between t 1.0 and 1.8. Squaring it makes the mote
                // accelerate from the high point behind the fighter toward the landing point. The
                // landing burst fires on the frame t crosses 1.8, the moment the mote arrives.
                float inb = Mathf.Clamp01((t - 1f) / 0.8f);
                if (t > 1f && t < 1.8f)
                {
                    Vector3 cur = Vector3.Lerp(from, at, inb * inb);
                    Fx.Mote(cur, Vector3.zero, Color.white, VoxelFactory.Hex("ffd86a"), 0.28f, 0.12f, 0);
                    if (Rate(60)) Fx.Mote(cur + R(0.1f), Vector3.up * 0.2f, VoxelFactory.Hex("fff4c8"), VoxelFactory.Hex("8fe0ff"), 0.12f, 0.6f, 0);
                }
                if (tp < 1.8f && t >= 1.8f)
                {
                    Fx.Burst(at + Vector3.up * 0.3f, VoxelFactory.Hex("fff4c8"), 30, 7f, 0.12f, 0.9f, 2f, 0.8f, VoxelFactory.Hex("ffd86a"));
                    Fx.Ring(at, 0.5f, VoxelFactory.Hex("ffd86a"), 36, 8f, 0.1f, 0.2f, 0.5f);
                    Fx.GlowAt(at + Vector3.up * 0.5f, VoxelFactory.Hex("ffd86a"), 8f, 2f, 0.4f);
                    if (player != null && (p - player.transform.position).sqrMagnitude < 900f) Sfx.Play(Snd.Explosion, 0.15f, 1.6f);
                }
                break;
            }
        }
    }

    void DrawEmoteIcons()
    {
        if (cam == null || player == null) return;
        // Draws only during the Repaint event, so the other OnGUI passes such as layout and input
        // do not draw the chips again.
        if (Event.current.type != EventType.Repaint) return;
        // The local player's chip is always attempted, because DrawEmoteIcon itself skips a
        // fighter with no valid emote.
        DrawEmoteIcon(player);
        // Remote players are drawn only while emoting and within 34 units, compared using squared
        // distances.
        foreach (var f in fighters)
            if (f != null && f.remotePlayer && f.emoteId >= 0 &&
                (f.transform.position - player.transform.position).sqrMagnitude < 34f * 34f) DrawEmoteIcon(f);
    }

    void DrawEmoteIcon(Fighter f)
    {
        int id = f.emoteId;
        if (id < 0 || id >= Emotes.All.Length) return;
        float t = Time.time - f.emoteT0;
        // The chip lives for 3.2 s: it pops in over the first 0.28 s and fades between 2.7 and 3.2
        // s.
        if (t > 3.2f) return;
        Vector3 sp = cam.WorldToScreenPoint(f.transform.position + Vector3.up * 2.85f);
        // A negative z means the point is behind the camera, so no chip is drawn.
        if (sp.z < 0) return;
        EmoteDef d = Emotes.All[id];
        // WorldToScreenPoint measures y from the bottom while GUI measures it from the top, so y
        // is flipped. Both coordinates are then divided by Gui.Scale.
        float x = sp.x / Gui.Scale, y = (Screen.height - sp.y) / Gui.Scale;
        float pop = t < 0.28f ? EaseBack(t / 0.28f) : 1f;
        // The alpha drops linearly from 1 to 0. For example, t 2.95 gives 0.5.
        float fade = t > 2.7f ? 1f - (t - 2.7f) / 0.5f : 1f;
        float bob = Mathf.Sin(t * 4f) * 3f;
        // The music and funk icons only hop upward, by up to 9 GUI units, instead of swaying both
        // ways.
        if (d.icon == "music" || d.icon == "funk") bob = -Mathf.Abs(Mathf.Sin(t * 7f)) * 9f;
        float beat = d.icon == "heart" ? 1f + Mathf.Abs(Mathf.Sin(t * 6f)) * 0.14f : 1f;
        float S = 52f * pop;
        var rcol = Emotes.RarityColor(d.rarity);
        // Centred on the anchor's x, with its bottom 8 units above the anchor, shifted by the bob.
        var r = new Rect(x - S / 2, y - S - 8 + bob, S, S);
        // chip: drop shadow, rarity ring, cream fill, pointer tail
        Gui.RoundRect(new Rect(r.x + 1, r.y + 3, r.width, r.height), new Color(0, 0, 0.05f, 0.25f * fade), S / 2);
        Gui.RoundRect(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), new Color(rcol.r, rcol.g, rcol.b, fade), S / 2 + 2);
        Gui.RoundRect(r, new Color(0.99f, 0.98f, 0.96f, 0.97f * fade), S / 2);
        BubbleTail(x, r.yMax - 1, 14 * pop, 9 * pop, new Color(0.99f, 0.98f, 0.96f, 0.97f * fade));
        float g = S * 0.62f * beat;
        var ir = new Rect(x - g / 2, r.center.y - g / 2, g, g);
        // Common icons are pulled 75% toward the dark ink colour, while other rarities keep more
        // of their ring colour.
        var ic = Color.Lerp(rcol, new Color(0.18f, 0.16f, 0.26f), d.rarity == Emotes.Rarity.Common ? 0.75f : 0.25f);
        ic.a = fade;
        var oldm = GUI.matrix;
        // Rotation in degrees: the hand icon swings ±24, breakdance spins a full turn each second,
        // and thumb rocks ±8.
        float rot = d.icon == "hand" ? Mathf.Sin(t * 11f) * 24f
            : d.icon == "breakdance" ? t * 360f
            : d.icon == "thumb" ? Mathf.Sin(t * 5f) * 8f : 0f;
        if (rot != 0)
        {
            Vector2 pv = d.icon == "hand" ? new Vector2(ir.center.x, ir.yMax) : ir.center;
            // Translates to the pivot, rotates, then translates back, all applied on top of the
            // existing GUI matrix. The hand icon pivots at its bottom centre so it waves from the
            // wrist.
            GUI.matrix = oldm * Matrix4x4.TRS(pv, Quaternion.Euler(0, 0, rot), Vector3.one)
                              * Matrix4x4.TRS(-pv, Quaternion.identity, Vector3.one);
        }
        MapIcons.Glyph(ir, d.icon, ic);
        // Restores the matrix so that later GUI drawing is not rotated.
        GUI.matrix = oldm;
    }

    /// <summary>
    /// Easing that overshoots before settling. x = 0 gives 0 and x = 1 gives 1, while x = 0.5 gives
    /// 1 - 0.338 + 0.425 ≈ 1.09, so the chip briefly grows past full size.
    /// </summary>
    static float EaseBack(float x) { x = Mathf.Clamp01(x) - 1; const float o = 1.70158f; return 1 + 2.70158f * x * x * x + o * x * x; }

    // ── In-world dance wheel ──
    void ToggleEmoteWheel()
    {
        // A second toggle closes the wheel and clears any drag in progress.
        if (emoteWheel) { emoteWheel = false; wheelDragId = -1; return; }
        // The wheel does not open without a player or while dead.
        if (player == null || dead) return;
        emoteWheel = true;
        // Records the frame and the unscaled time of opening, and resets hover, drag and press to
        // -1, so no state carries over from a previous opening.
        emoteWheelFrame = Time.frameCount;
        emoteWheelOpenT = Time.unscaledTime;
        wheelHold = true;
        wheelMouseSet = false;
        wheelHover = -1; wheelDragId = -1; wheelPress = -1;
        Sfx.Play(Snd.Click, 0.4f, 1.1f);
    }
    int[] WheelSlots()
    {
        // A missing or wrong-length save is replaced by 8 slots holding emotes 0 to 3 followed by
        // four empty (-1) slots. The saved array itself is returned, so writes to it change Save
        // directly.
        if (Save.emoteWheel == null || Save.emoteWheel.Length != 8)
            Save.emoteWheel = new[] { 0, 1, 2, 3, -1, -1, -1, -1 };
        return Save.emoteWheel;
    }
    // a slot's owned emote id, or -1 (empty / stale id / unowned this session). Per-slot
    // lookup, never a dense re-pack - empty slots stay empty.
    int WheelAt(int s)
    {
        int id = WheelSlots()[s];
        // Ids that EmoteOwned rejects come back as -1, so the slot reads as empty while the stored
        // id is left untouched.
        return EmoteOwned(id) ? id : -1;
    }
    }
}
