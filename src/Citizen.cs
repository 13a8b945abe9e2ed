/*
 * Drives one ambient townsperson. Each frame it may pop up a speech line near the player, then
 * either holds a seated pose (lifting a mug if it is a drinker) or walks a random route over a
 * waypoint graph. In that graph, nodes holds positions and edges[i] lists the node indices
 * reachable from i; cur is the node last reached and next is the current target. The mug is only
 * built in Start, so drinker and model must be set before Start runs. All timing uses the step
 * that PerfLod.Step hands back, not the raw frame delta.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    // ============ ACESSÓRIOS =========================================
    public class Citizen : MonoBehaviour
    {
        public string citizenName;
        public CharacterModel model;
        public List<Vector3> nodes;                // waypoints (ruas + spots)
        public List<int>[] edges;
        /// <summary>
        /// next starts at -1, which makes the first walking frame call PickNext.
        /// </summary>
        public int cur, next = -1;
        public bool seated;                        // se true, permanece no ponto "cur"
        public float sitHeight = 0.5f;
        public bool drinker;
        public float speed = 2.1f;
        // fala: bolha de texto visível perto do cidadão
        public string bubble;
        public float bubbleUntil;
        public string[] lines;
        /// <summary>
        /// lodAcc is this citizen's own value that PerfLod.Step reads and updates by reference.
        /// </summary>
        private float wait, talkTimer, phase, drinkTimer, lodAcc;
        private Transform mug;
        void Start()
        {
            // Random starting timers and phase keep citizens created in the same frame out of step
            // with each other.
            talkTimer = Random.Range(4f, 20f);
            phase = Random.value * 10;
            drinkTimer = Random.Range(2f, 8f);
            if (drinker && model != null)
            {
                mug = VoxelFactory.Cube(model.handR, new Vector3(0, -0.12f, 0.1f),
                    new Vector3(0.18f, 0.24f, 0.18f), VoxelFactory.Hex("8a5a32")).transform;
                VoxelFactory.Cube(mug, new Vector3(0, 0.55f, 0), new Vector3(1.05f, 0.2f, 1.05f), Color.white);
            }
        }
        void Update()
        {
            if (model == null) return;
            // When Step returns false the whole update is skipped; otherwise its dt drives every
            // timer and motion below.
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc, Time.deltaTime, out float dt)) return;
            phase += dt;
            talkTimer -= dt;
            if (talkTimer <= 0f)
            {
                // The timer resets even when no line is shown, so the talk check repeats every
                // 12–28 seconds.
                talkTimer = Random.Range(12f, 28f);
                var p = WorldMode.I != null ? WorldMode.I.player : null;
                // Compares squared distance against 22² = 484, which avoids a square root.
                if (p != null && lines != null && lines.Length > 0
                    && (p.transform.position - transform.position).sqrMagnitude < 22f * 22f)
                {
                    bubble = lines[Random.Range(0, lines.Length)];
                    bubbleUntil = Time.time + 4.5f;
                }
            }

            if (seated)
            {
                // senta virado pros lados (banco de praça), segura a bebida e balança de leve
                model.hips.localPosition = new Vector3(0, sitHeight, 0);
                model.legL.localRotation = Quaternion.Euler(-88, 0, -4);
                model.legR.localRotation = Quaternion.Euler(-88, 0, 4);
                float sway = Mathf.Sin(phase * 1.6f) * 2f;
                if (drinker)
                {
                    drinkTimer -= dt;
                    // Once drinkTimer goes negative, p ramps from 0 to 1 over half a second, then
                    // holds at 1 until -1.6, when the timer resets. Example: at -0.25, p = 0.5 and
                    // the arm pitch is Lerp(-40, -130, 0.5) = -85.
                    float p = drinkTimer < 0f ? Mathf.Clamp01(-drinkTimer * 2f) : 0f;
                    if (drinkTimer < -1.6f) drinkTimer = Random.Range(4f, 10f);
                    model.armR.localRotation = Quaternion.Euler(Mathf.Lerp(-40f, -130f, p), 0, Mathf.Lerp(6f, 25f, p));
                }
                else model.armR.localRotation = Quaternion.Euler(-35f + sway, 0, 6);
                model.armL.localRotation = Quaternion.Euler(-35f - sway, 0, -6);
                model.torso.localRotation = Quaternion.Euler(-3f + sway * 0.5f, 0, 0);
                // Returning here keeps a seated citizen off the path code, so it never moves.
                return;
            }
            if (nodes == null || nodes.Count == 0) return;

            if (next < 0) PickNext();
            if (wait > 0f) { wait -= dt; Idle(); return; }

            Vector3 dir = nodes[next] - transform.position; dir.y = 0;
            float dist = dir.magnitude;
            // dir.y was zeroed, so height differences never stop arrival; reaching within 0.2
            // counts as arriving at the node.
            if (dist < 0.2f)
            {
                cur = next; PickNext();
                // A 35% chance to pause 1.5–5 s; while waiting, Idle animates instead of walking.
                if (Random.value < 0.35f) wait = Random.Range(1.5f, 5f);
                return;
            }
            // The Min prevents overshoot. At speed 2.1 and dt 0.1 a full step is 0.21, but with
            // 0.15 left it moves only 0.15.
            Vector3 step = dir / dist * Mathf.Min(dist, speed * dt);
            transform.position += step;
            model.root.rotation = Quaternion.Slerp(model.root.rotation,
                Quaternion.LookRotation(dir), dt * 8f);

            // andar cruzado com leve sacolejo + balanço de braços
            float amp = Mathf.Sin(phase * 7f) * 32f;
            model.legL.localRotation = Quaternion.Euler(amp, 0, 0);
            model.legR.localRotation = Quaternion.Euler(-amp, 0, 0);
            model.armL.localRotation = Quaternion.Euler(-amp * 0.6f, 0, -8);
            model.armR.localRotation = Quaternion.Euler(amp * 0.6f, 0, 8);
            model.hips.localPosition = new Vector3(0,
                model.hipsY + Mathf.Abs(Mathf.Sin(phase * 7f)) * 0.05f, 0);
            model.torso.localRotation = Quaternion.Euler(6f, 0, 0);
        }
        void Idle()
        {
            float s = Mathf.Sin(phase * 2f);
            model.legL.localRotation = Quaternion.Slerp(model.legL.localRotation, Quaternion.identity, 0.2f);
            model.legR.localRotation = Quaternion.Slerp(model.legR.localRotation, Quaternion.identity, 0.2f);
            model.armL.localRotation = Quaternion.Euler(-5f + s * 2f, 0, -8);
            model.armR.localRotation = Quaternion.Euler(-5f - s * 2f, 0, 8);
            model.hips.localPosition = new Vector3(0, model.hipsY + s * 0.012f, 0);
            model.torso.localRotation = Quaternion.Euler(2f + s * 1f, 0, 0);
        }
        void PickNext()
        {
            var list = edges[cur];
            // At a dead end next becomes cur, so the citizen stays on that node, arriving again
            // each frame and re-picking.
            if (list == null || list.Count == 0) { next = cur; return; }
            // PickNext runs right after cur = next, so prev is usually the node just reached (or
            // -1 on the first call).
            int prev = next;
            int pick = list[Random.Range(0, list.Count)];
            // One reroll only, and only when there are alternatives; the same pick can still come
            // up again.
            if (pick == prev && list.Count > 1) pick = list[Random.Range(0, list.Count)];
            next = pick;
        }
    }
}
