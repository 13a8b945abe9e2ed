/*
 * Decodes a chunk of recorded network events and replays each one locally: a one-byte opcode
 * selects a case, which reads that event's payload and calls the effect, sound, camera, arena,
 * projectile or match code. Fighters travel as integer indexes into MatchManager.fighters and are
 * resolved back through F. Events carry no length prefix, so every case must read exactly the
 * fields the sender wrote, in the same order and types; any mismatch shifts every later event in
 * the chunk.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    // Replay — toca os eventos de rede recebidos, na ordem em que chegaram.
    public static class NetReplay
    {
        /// <summary>
        /// Raised when a BackToLobby event is replayed; if it is left null, the event does nothing.
        /// </summary>
        public static System.Action onBackToLobby;   // jogador clica "voltar ao lobby"
        /// <summary>
        /// Maps a fighter index from the stream back to the live fighter, returning null when there
        /// is no MatchManager or the index is out of range, e.g. the -1 that NetSync.FighterIndex
        /// returns for an unknown fighter.
        /// </summary>
        static Fighter F(int i)
        {
            var mm = MatchManager.I;
            return mm != null && i >= 0 && i < mm.fighters.Count ? mm.fighters[i] : null;
        }

        // Toca um pedaço de eventos exatamente como chegaram.
        public static void Replay(byte[] data)
        {
            // The using declarations dispose the reader and stream when the method exits,
            // including on the early returns below.
            using var ms = new MemoryStream(data);
            using var b = new BinaryReader(ms);
            // Events are packed back to back, so the loop ends only once the last payload has been
            // consumed exactly.
            while (ms.Position < ms.Length)
            {
                var op = (EvOp)b.ReadByte();
                switch (op)
                {
                    // ---------- feel ----------
                    case EvOp.HitStop: Fx.HitStop(b.ReadSingle(), b.ReadSingle()); break;
                    // Reads written inline as call arguments run left to right, so they consume
                    // the payload in parameter order.
                    case EvOp.SlowMo: Fx.SlowMo(b.ReadSingle()); break;
                    case EvOp.Shake: Fx.Shake(b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.Flash: Fx.Flash(b.Col(), b.ReadSingle()); break;
                    case EvOp.SpeedLines: Fx.SpeedLines(b.ReadSingle(), b.Col()); break;
                    case EvOp.Banner: Fx.Banner(b.ReadString(), b.ReadString(), b.Col(), b.ReadSingle()); break;
                    case EvOp.Text: Fx.Text(b.ReadString(), b.V3(), b.Col(), b.ReadSingle(), b.ReadSingle()); break;
                    // A boolean flag comes before the optional HDR color: true means four more
                    // floats follow, false means none follow and null is passed.
                    case EvOp.Burst: { var p = b.V3(); var c = b.Col(); int n = b.ReadInt32(); float s = b.ReadSingle(), l = b.ReadSingle(), g = b.ReadSingle(), up = b.ReadSingle(), faceY = b.ReadSingle(); Color? hdr = b.ReadBoolean() ? b.Col() : (Color?)null; Fx.Burst(p, c, n, s, l, g, up, faceY, hdr); break; }
                    case EvOp.Sparks: Fx.Sparks(b.V3(), b.V3(), b.Col(), b.ReadInt32(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.SlashArc: Fx.SlashArc(b.V3(), b.V3(), b.ReadSingle(), b.ReadSingle(), b.Col(), b.ReadSingle(), b.ReadBoolean(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.Ring: Fx.Ring(b.V3(), b.ReadSingle(), b.Col(), b.ReadInt32(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.Pillar: Fx.Pillar(b.V3(), b.Col(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.Lightning: Fx.Lightning(b.V3(), b.V3(), b.Col(), b.ReadSingle(), b.ReadInt32(), b.ReadSingle()); break;
                    // The index, color and value are always read, even when the fighter is
                    // missing, so the stream stays aligned for the next event; only the effect is
                    // skipped.
                    case EvOp.Afterimage:
                        { var f = F(b.ReadInt32()); var c = b.Col(); float v = b.ReadSingle();
                          if (f != null) Fx.Afterimage(f.model, c, v, 0.8f, 0.7f); break; }
                    case EvOp.Shatter:
                        { var f = F(b.ReadInt32()); var p = b.V3(); if (f != null) Fx.Shatter(f.model, p); break; }
                    case EvOp.Mote:
                        Fx.Mote(b.V3(), b.V3(), b.Col(), b.Col(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.Sound: Sfx.Play((Snd)b.ReadByte(), b.ReadSingle(), b.ReadSingle(), b.ReadSingle()); break;
                    // As with Afterimage, both floats are consumed before the null check;
                    // CameraRig.I may also be absent.
                    case EvOp.Focus:
                        { var f = F(b.ReadInt32()); float ht = b.ReadSingle(), hz = b.ReadSingle();
                          if (f != null) CameraRig.I?.FocusOn(f.transform, ht, hz); break; }
                    case EvOp.Ripple: ArenaBuilder.I?.Ripple(b.V3(), b.ReadSingle(), b.ReadSingle()); break;
                    case EvOp.SpawnProj: { int h = b.ReadInt32(); var p = b.V3(); var d = b.V3(); var c = b.Col(); float s = b.ReadSingle(), a = b.ReadSingle(); Projectile.SpawnVisual(h, p, d, c, s, a); break; }
                    // Only a position and a color are on the wire; the other arguments are fixed
                    // here.
                    case EvOp.SpawnRune: RuneMine.Create(null, b.V3(), b.Col(), true); break;
                    // BagProj.ReadReplay reads its own payload from the reader, so it must consume
                    // exactly what its writer produced.
                    case EvOp.BagProj: BagProj.ReadReplay(b); break;
                    case EvOp.SpawnHole: BlackHole.Create(null, b.V3(), b.Col(), true); break;
                    case EvOp.Despawn: Projectile.Despawn(b.ReadInt32()); break;
                    case EvOp.ArenaMap:
                        {
                            // The map id is stored for MatchManager to pick up rather than applied
                            // here; with no MatchManager, the byte is still consumed and then
                            // dropped.
                            int id = b.ReadByte();
                            if (MatchManager.I != null) MatchManager.I.pendingNetMap = id;
                            break;
                        }
                    case EvOp.RoundStart:
                        if (MatchManager.I == null) return; // payload de tamanho desconhecido: descarta o resto do pedaço
                        // ClientRoundStart reads its own variable-length payload, so it decides
                        // where the following event starts.
                        MatchManager.I.ClientRoundStart(b);
                        break;
                    case EvOp.MatchEnd:
                        {
                            if (MatchManager.I == null) return; // payload de tamanho desconhecido: descarta o resto do pedaço
                            MatchManager.I.ClientMatchEnd(b);
                            break;
                        }

                    case EvOp.BackToLobby: onBackToLobby?.Invoke(); break;

                    // ---------- sagas ----------
                    case EvOp.Card:
                        { var p = b.V3(); int arc = b.ReadInt32(); float jv = b.ReadSingle(); Fx.ArcanaCard(p, arc, jv); break; }
                    case EvOp.Ground:
                        { var p = b.V3(); float r = b.ReadSingle(); var c = b.Col(); float life = b.ReadSingle(); int nature = b.ReadByte();
                          Fx.Ground(p, r, c, life, nature); break; }
                    case EvOp.Angel:
                        { var p = b.V3(); float r = b.ReadSingle(), h = b.ReadSingle(); Fx.Angel(p, r, h); break; }
                    case EvOp.Warp:
                        { var p = b.V3(); var c = b.Col(); bool arr = b.ReadBoolean(); Fx.Warp(p, c, arr); break; }
                    case EvOp.Impact:
                        { var p = b.V3(); var nrm = b.V3(); var c = b.Col(); float s = b.ReadSingle(); int kind = b.ReadByte();
                          Fx.Impact(p, nrm, c, s, kind); break; }
                    case EvOp.Shot:
                        {
                            byte kind = b.ReadByte(); var o = b.V3(); var t = b.V3(); float h = b.ReadSingle(); var c = b.Col(); float s = b.ReadSingle(), a = b.ReadSingle();
                            Fx.Shot(kind, o, t, h, c, s, a); break;
                        }
                    case EvOp.Spell:
                        { byte k = b.ReadByte(); var p = b.V3(); float r = b.ReadSingle(), d = b.ReadSingle(); var c = b.Col(); Fx.Spell(k, p, r, d, c); break; }
                    case EvOp.Magic:
                        { byte k = b.ReadByte(); var o = b.V3(); var t = b.V3(); float h = b.ReadSingle(), s = b.ReadSingle(); var c = b.Col(); Fx.Magic(k, o, t, h, s, c); break; }
                    default:
                        // An unknown opcode gives no way to find where the next event starts, so
                        // the rest of the chunk is discarded.
                        Debug.LogWarning("[Arena Trovão] Evento de rede desconhecido: " + op); return;
                }
            }
        }
    }
}
