using UnityEngine;

namespace SelvaNex
{
    // === PETS A PÉ (in-game shop) ============================
    public class PetDef
    {
        /// <summary>
        /// Size is a scale multiplier, and 1 is the default scale.
        /// </summary>
        public string name; public PetKind kind; public Color body, body2, belly, detail, eye; public int price; public int variant; public float size = 1f;   // escala do mascote
    }

    // === MOUNTS ==============================================
    public class MountDef
    {
        public string name, desc;
        public Color body, body2, detail;
        /// <summary>
        /// Speed is the movement value for the mount, and seat is the rider's local height on it.
        /// </summary>
        public float speed; public float seat;          // seat = assento Y local
        public int variant;                              // modelo da montaria
        public bool fly;                                 // montaria voadora
        public int price;                                // preço na loja
        /// <summary>
        /// Wing and glow colours go with the fly flag and the variant model.
        /// </summary>
        public Color wing, glow;                        // asas e brilho
    }
}
