/*
 * Declares the small enums and value-type structs nested in FpsMode, plus one MessageRegistrar
 * member that registers each named message handler on cmm behind owner.NetSafe. The structs hold
 * only public fields and no behaviour, so each is a plain record copied by value whenever it is
 * assigned or passed.
 */
using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Backed by byte, so the eight kinds take the values 0 through 7 in declared order and
        /// each fits in a single byte.
        /// </summary>
        enum WKind : byte { Auto, Semi, Shotgun, Bolt, Sniper, Melee, Rocket, Chain }

        sealed partial class MessageRegistrar
        {
            /// <summary>
            /// Each named message goes through owner.NetSafe, so the handler gets the sender id and
            /// the payload reader only by way of that wrapper.
            /// </summary>
            internal void Register(string name, Action<ulong, BinaryReader> h) => cmm.RegisterNamedMessageHandler(name, (s, r) => owner.NetSafe(h, s, r));
        }

        struct DmgDir { public Vector3 from; public float t; }
        struct MapTheme { public Color fog, tint; public float tod, fogStart, fogEnd; public bool celestial; public float snow; }
        struct Mark
        {
            public Transform t;
            public float life;
        }

        /// <summary>
        /// No explicit values are set, so Off is 0 and is the default of an unassigned NetRole
        /// field.
        /// </summary>
        enum NetRole
        {
            Off,
            Host,
            Client,
        }

        struct SIn
        {
            public Vector2 move;
            public bool jump, sprint, crouch, crouchDown, fire, fireDown, ads, reload, melee, grenade, nextGren, lastWeapon;
            public int slot, want, roll, lean, cycle;
        }

        struct SeatDef
        {
            public int seat, team;
            public string name;
            public ulong owner;
            public bool bot;
            public float skill;
            public CharacterLook look;
        }

        /// <summary>
        /// Being a struct, a Snap kept in an array or list is an independent copy, and changing one
        /// entry never alters another.
        /// </summary>
        struct Snap
        {
            public float t;
            public Vector3 p;
            public float yaw;
            public float pitch;
            public float lean;
            public byte fl;
            public byte wpn;
        }

        struct Spawn
        {
            public Vector3 p;
            public float yaw;
            public int team;
        }

        /// <summary>
        /// Idle is 0, so a new or zeroed St field starts in Idle.
        /// </summary>
        enum St
        {
            Idle,
            Joining,
            Play,
            Results,
        }
        struct TraceHit
        {
            public Vector3 point;
            public Vector3 normal;
            public Soldier victim;
            public bool head;
            public bool world;
            public float dist;
        }
        struct Transient
        {
            public Transform t;
            public float life, max;
            public Vector3 scale;
        }
    }
}
