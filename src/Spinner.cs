using UnityEngine;

namespace SelvaNex
{
    // Display-only turntable spin + a little vertical bob.
    public class Spinner : MonoBehaviour
    {
        public Vector3 speed = new Vector3(0, 90, 0);
        public float bobAmount = 0f;
        public float bobSpeed = 1f;
        /// <summary>
        /// With unscaled set the turntable keeps spinning when timeScale is 0.
        /// </summary>
        public bool unscaled = false; // set for viewers opened while the game is paused — deltaTime freezes there

        Vector3 basePos;
        float phase;
        float lodAcc;   // PerfLod pace accumulator
        void Start()
        {
            basePos = transform.localPosition;
            // Random start phase keeps several previews from bobbing in lockstep.
            phase = Random.value * 10f; // desync the bob between viewers
        }
        void Update()
        {
            float dt = unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
            // PerfLod may skip frames; when it returns true, ldt carries the time gathered since
            // the last step, so rotation speed stays tied to real time even when updates are
            // thinned.
            if (!PerfLod.Step(transform.position, GetEntityId().GetHashCode(), ref lodAcc, dt, out float ldt)) return;
            transform.Rotate(speed * ldt, Space.Self);
            // With bobAmount at zero the position is never written, so the model stays wherever it
            // was placed.
            if (bobAmount > 0f)
            {
                phase += ldt * bobSpeed;
                // Offset from the position captured in Start, so the bob never drifts, but a later
                // move of the transform is overwritten.
                transform.localPosition = basePos + Vector3.up * (Mathf.Sin(phase) * bobAmount);
            }
        }
    }

    // Container the build function returns so callers can animate/locate parts.
    public class CharacterModel
    {
        public Transform root, hips, torso, head, armL, armR, legL, legR;
        public Transform handL, handR; // hand origins — held weapons + socket parenting
        public Transform weaponSocket, weaponSocketL; // right/left hand sockets
        public Transform scarf;
        public Transform equipRoot;                   // equipment trim groups live under it
        public bool female;
        public Transform wingL, wingR, tail;
        public bool blob;
        public float floatBob;
        public Renderer[] renderers;                       // every part Renderer — cached by CollectRenderers
        public Transform outfitTorso, outfitBack, outfitLow, outfitHips,
            outfitArmL, outfitArmR, outfitLegL, outfitLegR;
        public Transform accessoryHead;
        public Transform hairUnderHelm;
        public Transform hairSway;
        public bool hasHairColor;                          // set when a hair colour is applied
        public Color hairColor;
        public bool hasSkinColor;                          // set when a skin colour is applied
        public Color skinColor;
        public bool marble;
        public bool mergeDone;     // CharMerge.Merge already ran
        public bool noMerge;
        public System.Collections.Generic.HashSet<Renderer> mergedAway;
        public float hipsY = 0.8f;

        public void CollectRenderers()
        {
            // First pass gathers every renderer, which the pixel texture and merge steps work on.
            renderers = root.GetComponentsInChildren<Renderer>();
            if (VoxelFactory.PixelTexture) VoxelFactory.ApplyPixelTexture(this);
            // Renderers are re-read after a merge so the list holds the merged objects.
            if (CharMerge.Merge(this)) renderers = root.GetComponentsInChildren<Renderer>();
            // Renderers merged away are dropped from the list.
            if (mergedAway != null && mergedAway.Count > 0) renderers = CharMerge.Filter(renderers, mergedAway);
        }
    }
}
