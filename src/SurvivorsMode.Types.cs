/*
 * Defines the nested data types of the survivors mode and two animated helpers. SurvMini is a
 * floating companion. Each Update moves it around an anchor point, poses its body by kind,
 * rebuilds its level ring when the tier changes and drops trail motes. Fire starts a short firing
 * animation that Update then plays out. The plain classes and structs are records that other code
 * fills in: pickups, teammates, downed timers, shrines, talent nodes, tower camps, lobby rows,
 * menu options. BagPurpleSparkle emits purple bursts above a living fighter, with a per-frame cap
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;


namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        private struct Pal
        {
            public Color g0, g1, g2, trunk, trunkD, leaf0, leaf1, rock, accent, wall;
            public Color32 fog;
        }
        private sealed partial class SurvMini
        {
            /// <summary>
            /// Destroys any current ring and builds a new one for tier rk, recording the tier in
            /// ringKind so Update only rebuilds when the tier changes. Tier 2 uses 12 pieces at
            /// radius 0.48 in a fixed hex colour. Tier 1 uses 10 pieces at 0.42 and tier 0 uses 8
            /// at 0.38, both in col blended halfway to white.
            /// </summary>
            void BuildRing(int rk, Color col)
            {
                if (ring != null) Destroy(ring.gameObject);
                ring = null;
                ringKind = rk;
                ring = VoxelFactory.Pivot(root, Vector3.zero, "AnelNivel");
                int n = rk == 2 ? 12 : rk == 1 ? 10 : 8;
                float rad = rk == 2 ? 0.48f : rk == 1 ? 0.42f : 0.38f;
                float s = rk == 2 ? 0.045f : rk == 1 ? 0.038f : AuraDmgPerTier;
                Color c = rk == 2 ? VoxelFactory.Hex("ffd86a") : Color.Lerp(col, Color.white, 0.5f);
                for (int i = 0; i < n; i++)
                {
                    // Pieces are spaced evenly around the circle. With n = 8, piece 3 sits at
                    // 3π/4.
                    float a = i * Mathf.PI * 2f / n;
                    Transform p = C(ring, Mathf.Cos(a) * rad, 0f, Mathf.Sin(a) * rad, s, s, s, c, true);
                    p.localRotation = Quaternion.Euler(45f, 45f, 0f);
                }
            }

            /// <summary>
            /// Several minis share one anchor pp. Each is placed at phase idx·2π/count on a
            /// 1.7-unit circle, so with count 3, mini 1 runs 120° ahead of mini 0. Max(1, count)
            /// keeps a count of zero from dividing by zero.
            /// </summary>
            public void Update(Vector3 pp, int idx, int count, float dt, int lv, Color col)
            {
                if (root == null) return;
                float t = Time.time;
                float off = t * 1.3f + idx * Mathf.PI * 2f / Mathf.Max(1, count);
                Vector3 desired = pp + new Vector3(Mathf.Cos(off) * 1.7f,
                    1.8f + Mathf.Sin(t * PadReach + idx * 1.7f) * 0.16f, Mathf.Sin(off) * 1.7f);
                // The first call snaps straight to the target so the mini doesn't glide in from
                // its spawn point.
                if (!placed) { root.position = desired; placed = true; }
                // 1 − exp(−dt·12) gives the same smoothing at any frame rate. At dt = 1/60 it
                // closes about 18% of the remaining gap each frame.
                root.position = Vector3.Lerp(root.position, desired, 1f - Mathf.Exp(-dt * 12f));
                // (−sin, cos) is the derivative of (cos, sin), so the mini faces the direction it
                // is travelling around the circle.
                Quaternion face = Quaternion.LookRotation(
                    new Vector3(-Mathf.Sin(off), 0f, Mathf.Cos(off)), Vector3.up);
                root.rotation = Quaternion.Slerp(root.rotation, face, 1f - Mathf.Exp(-dt * 8f));

                spin += dt;
                float bob = Mathf.Sin(t * 2.1f + idx);
                Quaternion k;
                // Idle pose per kind. Kinds 2 and 4 keep turning through the accumulated spin, and
                // unknown kinds fall back to a gentle nod.
                switch (kind)
                {
                    case 0: k = Quaternion.Euler(20f, 0f, bob * 8f); break;
                    case 1: k = Quaternion.Euler(0f, 0f, bob * 6f); break;
                    case 2: k = Quaternion.Euler(12f, spin * 60f, 0f); break;
                    case 3: k = Quaternion.Euler(10f + bob * 14f, 0f, 0f); break;
                    case 4: k = Quaternion.Euler(spin * 540f, 0f, 0f); break;
                    case 5: k = Quaternion.Euler(bob * 6f, 0f, Mathf.Sin(t * 1.7f) * 5f); break;
                    case 6: k = Quaternion.Euler(14f, 0f, -12f + bob * 6f); break;
                    default: k = Quaternion.Euler(bob * 5f, 0f, 0f); break;
                }

                // fireK is set to 1 by Fire and decays toward 0, and the firing pose is layered on
                // top while it is above 0. up = sin((1 − fireK)·π) rises from 0 to 1 at fireK =
                // 0.5 and falls back to 0, so offsets return to rest. k2 = fireK² eases the
                // full-turn spins.
                fireK = Mathf.MoveTowards(fireK, 0f, dt * BossIntroDur);
                Vector3 off2 = Vector3.zero;
                if (fireK > 0f)
                {
                    float k2 = fireK * fireK;
                    float up = Mathf.Sin((1f - fireK) * Mathf.PI);
                    switch (kind)
                    {
                        case 0: k = Quaternion.Euler(0f, (1f - k2) * 360f, 0f) * k; break;
                        case 1: off2 = new Vector3(0f, 0f, -0.18f * up); break;
                        case 2:
                            k *= Quaternion.Euler(-35f * up, 0f, 0f);
                            off2 = Vector3.up * 0.12f * up;
                            break;
                        case 3: k *= Quaternion.Euler(CopaSea * up, 0f, 0f); break;
                        case 4: k *= Quaternion.Euler(0f, 0f, 720f * (1f - k2)); break;
                        case 5: off2 = Vector3.up * 0.15f * up; k *= Quaternion.Euler(0f, UltKillBoss * up, 0f); break;
                        case 6: k *= Quaternion.Euler(0f, 0f, UltKillBoss * Mathf.Sin(fireK * CamDistMax) * fireK); break;
                        default: off2 = new Vector3(0f, 0.05f * up, -0.16f * up); k *= Quaternion.Euler(-25f * up, 0f, 0f); break;
                    }
                }
                // Position and rotation are rewritten every frame, so body returns to zero offset
                // once fireK reaches 0. punch falls at 4 per second, so scale goes from 1.45·1.35
                // back to 1.45 in 0.25 s.
                body.localRotation = k; body.localPosition = off2;
                punch = Mathf.MoveTowards(punch, 0f, dt * 4f);
                body.localScale = Vector3.one * (1.45f * (1f + punch * 0.35f));

                // Level 1–2 gives tier 0, 3–4 tier 1, and 5 or more tier 2. A colour change alone
                // does not rebuild the ring.
                int rk = lv >= 5 ? 2 : lv >= 3 ? 1 : 0;
                if (rk != ringKind) BuildRing(rk, col);
                if (ring != null) ring.localRotation = Quaternion.Euler(0f, t * (rk == 2 ? 160f : MiniRange), 0f);

                // Motes spawn only while particles are enabled. The interval doubles from 0.07 s
                // to 0.14 s at performance level 1 or higher. Each mote starts just behind the
                // root with a small random jitter and goes from near-white toward a transparent
                // col.
                trailT -= dt;
                if (trailT <= 0f && GfxPrefs.Particles > 0)
                {
                    trailT = PerfTier.Level >= 1 ? 0.14f : 0.07f;
                    Color tc = Color.Lerp(col, Color.white, 0.8f);
                    Color bc = col; bc.a = 0f;
                    Fx.Mote(root.position - root.forward * 0.25f
                        + UnityEngine.Random.insideUnitSphere * 0.07f,
                        Vector3.zero, tc, bc, 0.09f, 0.42f);
                }
            }

            /// <summary>
            /// Resetting punch and fireK to 1 is what starts the scale pop and the per-kind firing
            /// motion in Update. The burst argument grows by 2 per level, so level 3 passes 13.
            /// </summary>
            public void Fire(Color col, int lv)
            {
                if (root == null) return;
                punch = 1f; fireK = 1f;
                Vector3 q = root.position;
                Fx.Burst(q, Color.Lerp(col, Color.white, 0.4f), 7 + lv * 2, CamDistMin, 0.08f, 0.28f, 0f, UltPerHit);
                Fx.Ring(q, 0.1f, col, 10, 3.5f, 0f, 0.1f, 0.2f);
            }

            /// <summary>
            /// The null check and the reset to null make repeat calls harmless, and afterwards
            /// Update and Fire return at once.
            /// </summary>
            public void Dispose() { if (root != null) Destroy(root.gameObject); root = null; }
        }

        private class Orb
        {
            public Transform t; public int value; public bool heal, magnet; public int crystal; public uint id;
            public int mats; public int gear = -1;
        }

        private class SMate
        {
            /// <summary>
            /// A new teammate record starts with name "?", level 1, alive, not ready or joined, and
            /// maxHp 100.
            /// </summary>
            public ulong id; public string name = "?"; public int ch, slot, lvl = 1;
            public bool ready, alive = true, joined;
            public float joinedAt;
            public byte[] state; public bool stateNew; public float stateTime;
            public Vector3 pos;
            public Fighter f;
            public float magnetUntil;
            public float hurtOut; public uint hurtMob; public float hurtT;
            public float maxHp = 100f;
            // Client-side damage prediction: expectHp<0 = nothing pending;
            // otherwise the value the next authoritative hp push should reconcile to.
            public float expectHp = -1f;
            public float dmg;
            public float hitTokens = 240f, pickTokens = 120f, reqTokens = 6f;
        }

        private class DownInfo
        {
            /// <summary>
            /// Each new record starts left at 30, with no reviver and not paused.
            /// </summary>
            public float left = 30f, prog, holdT;
            public bool hasReviver, paused;
            public ulong reviver;
        }
        private sealed class BellShrine
        {
            public Vector3 pos;
            public int grade;
            public float prog, need;
            public float tickT;
            public bool done, inside;
            public Transform root;
            public Renderer[] segs;
            public ShrineBell bell;
            public int lit = -1;
        }
        private sealed class SlashMark
        {
            public Transform t, core, edge; public float age, life, len, thick;
            public Color col;
        }
        private sealed class TNode
        {
            public string name;
            public TStat s, s2;
            public float v, v2;
            public bool cap;
            public int max = 3;
        }
        private sealed class TBranch
        {
            public string name;
            public Color col;
            public TNode[] n;
        }
        private sealed class TowerPad
        {
            public Vector3 pos; public int lv; public Transform tower, crystal;
            public float cd;
        }
        private sealed class Camp
        {
            public Vector3 pos;
            public Transform root;
            public readonly List<TowerPad> pads = new List<TowerPad>();
        }
        private sealed class TowerBolt
        {
            public Transform t; public Fighter target; public Vector3 last;
            public float dmg; public int lv; public bool deal; public Color col;
        }
        private struct LobbyRow
        {
            public string name; public int ch; public bool ready, host, me;
            public int slot;
        }
        private enum NetRole { Off, Host, Client }
        /// <summary>
        /// Every screen or phase the mode can be in, from character select through play, level-up,
        /// chest, death, victory and the online lobby flow.
        /// </summary>
        private enum St { Select, Play, LevelUp, Chest, Dead, Victory, Online, Joining, Lobby, Ghost, EndChoice }
        private enum OptKind { NewWeapon, UpWeapon, UpClass, NewRune, UpRune, Stat, NewCrystal, UpCrystal, Blessing }

        public enum SStat { Dano, Vida, Velocidade, Critico, Recarga, VelAtaque, RouboVida, Regeneracao, Coleta, Sabedoria, Armadura, PuloExtra, Impulso, Esquiva, Rolamento, Escudo, Espinhos, Amplitude, Alcance, SegundaChance }
        public enum CKind { Projeteis, Experiencia, Dano, Critico, Sorte, VelAtaque, RouboVida, Magnetismo }
        public enum TStat
        {
            Dmg, Basic, Skill, Ult, Cdr, AtkSpd, Crit, CritDmg, Move,
            Hp, Armor, Regen, Steal, Area, Pickup, UltCharge, Dodge
        }

        public enum Bless { GolpeDevastador, Executor, SorteDoSino, EcoDoSino, PeleDeBronze, VentoPeregrino }

        private struct Opt
        {
            public OptKind k;
            /// <summary>
            /// Its meaning depends on k, as the note beside the field lists.
            /// </summary>
            public int id; // weapon id / class id (upgrade) / rune id / crystal id
            public string title, desc;
            public Color col;
            public int typeGroup;
            public bool bonusProj, lucky;
            public int grade;
        }

        private struct Inflight
        {
            public uint id;
            public float dmg, t;
        }
    }
    /// <summary>
    /// Made to run only while its fighter lives. Once f is null or dead it disables itself, and
    /// nothing here turns it back on.
    /// </summary>
    public class BagPurpleSparkle : MonoBehaviour
    {
        public Fighter f;
        float t;
        /// <summary>
        /// count and frame are static, so the burst cap below is shared by every instance.
        /// </summary>
        static int count;
        static int frame = -1;
        static readonly Color Purple = new Color(0.85f, 0.5f, 1f);
        static readonly Color PurpleHot = new Color(1f, 0.8f, 1f);
        /// <summary>
        /// A random first delay of up to 0.8 s keeps sparkles spawned in the same frame from firing
        /// together.
        /// </summary>
        void Start() { t = UnityEngine.Random.Range(0f, 0.8f); }
        void Update()
        {
            if (f == null || !f.IsAlive) { enabled = false; return; }
            t -= Time.deltaTime;
            if (t > 0f) return;
            t = UnityEngine.Random.Range(0.55f, 1f);
            // The shared counter resets on the first Update of each new frame. After 10 bursts in
            // one frame, later instances skip theirs but still wait a fresh random delay.
            if (frame != Time.frameCount) { frame = Time.frameCount; count = 0; }
            if (++count > 10) return;
            var cam = Camera.main;
            // The height grows with body radius. A radius of 1 puts the burst 1.6 units up.
            Vector3 wp = transform.position + Vector3.up * (0.8f + f.bodyRadius * 0.8f);
            // Bursts farther than 55 units from the main camera are skipped. With no main camera
            // nothing is culled.
            if (cam != null && (cam.transform.position - wp).sqrMagnitude > 55f * 55f) return;
            // About 30% of bursts use the brighter colour.
            Fx.Burst(wp, UnityEngine.Random.value < 0.3f ? PurpleHot : Purple,
                3, 1.6f, 0.07f, 0.55f, -2.5f, 0.6f);
        }
    }

}
