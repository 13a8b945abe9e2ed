/*
 * Lists byte-sized operation codes for visual effects, sounds, spawns and match-flow steps;
 * numbering starts at one, so zero names no operation.
 */
using UnityEngine;

namespace SelvaNex
{
    public enum EvOp : byte
    {
        HitStop = 1, SlowMo, Shake, Flash, SpeedLines, Banner, Text, Burst, Sparks, SlashArc,
        Ring, Pillar, Lightning, Afterimage, Shatter, Mote, Sound, Focus, Ripple,
        SpawnProj, SpawnRune, SpawnHole, Despawn, RoundStart, MatchEnd, BackToLobby,
        Card, Ground, Angel, Warp, Impact, Spell, Shot, Magic, ArenaMap, BagProj
    }
}
