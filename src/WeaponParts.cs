/*
 * Builds voxel weapon models by adding cubes under a given transform through VoxelFactory, with
 * the weapon's length along local z. Mace lays out the shaft, pommel, grip wraps and collar, then
 * adds either its default flanged head or, for a nonzero form, hands off to MaceHead. The integer
 * g acts as a detail tier: each threshold check adds cubes or swaps a plain cap for a glowing one.
 * HolyBook adds a tilted book and a separate spinning halo under a socket.
 */
using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    internal static class WeaponParts
    {
        public static void Mace(Transform s, Color head, Color trim, Color glow,
            int g = 2, Color? gold = null, int form = 0)
        {
            // A null gold falls back to a fixed colour. MaceHead receives this value as rich and
            // uses it for its band cubes.
            var gd = gold ?? VoxelFactory.Hex("e8c46a");
            VoxelFactory.Cube(s, new Vector3(0, 0, 0.12f), new Vector3(0.07f, 0.07f, 0.62f), VoxelFactory.Hex("6b4a2f")); // shaft
            VoxelFactory.Cube(s, new Vector3(0, 0, -0.20f), new Vector3(0.09f, 0.09f, 0.06f), trim); // pommel
            // A g of 1 or more gives three wraps at z -0.13, -0.05 and 0.03, with only the middle
            // one (w = 1) in the other colour. A lower g gives two wraps in the same colour.
            int wraps = g >= 1 ? 3 : 2; // grip wraps
            for (int w = 0; w < wraps; w++)
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.13f + w * 0.08f), new Vector3(0.078f, 0.078f, 0.03f),
                    g >= 1 && (w & 1) == 1 ? VoxelFactory.Hex("5a3a24") : VoxelFactory.Hex("3a2418"));
            VoxelFactory.Cube(s, new Vector3(0, 0, 0.365f), new Vector3(0.10f, 0.10f, 0.04f), trim); // collar
            // A nonzero form skips the default head entirely. The shaft, pommel, wraps and collar
            // above are shared by every form.
            if (form != 0) { MaceHead(s, form, head, trim, glow, g, gd); return; }
            VoxelFactory.Cube(s, new Vector3(0, 0, 0.50f), new Vector3(0.22f, 0.22f, 0.24f), head); // head
            foreach (var d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down })
            {
                // Each flange is offset 0.13 along its direction and is thicker (0.08) on the axis
                // it points along. For example, Vector3.right gives a 0.08 by 0.05 slab centred at
                // x = 0.13.
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.50f) + d * 0.13f,
                    new Vector3(d.x != 0 ? 0.08f : 0.05f, d.y != 0 ? 0.08f : 0.05f, 0.20f), trim); // flanges
                // The glint sits at 0.172, just past the flange's outer face (0.13 + 0.04), as a
                // strip only 0.004 thick on that axis.
                if (g >= 4)
                    VoxelFactory.Cube(s, new Vector3(0, 0, 0.50f) + d * 0.172f,
                        new Vector3(d.x != 0 ? 0.004f : 0.02f, d.y != 0 ? 0.004f : 0.02f, 0.17f),
                        glow, emissive: true);
            }
            if (g >= 2)
                for (int i = 0; i < 4; i++) // diagonal spikes
                {
                    // Angles of 45, 135, 225 and 315 degrees put the spikes between the flanges.
                    // At radius 0.16 each spike sits near (±0.113, ±0.113) and is rotated so its
                    // long x side points outward.
                    float a = (45 + i * 90) * Mathf.Deg2Rad;
                    VoxelFactory.Cube(s, new Vector3(Mathf.Cos(a) * 0.16f, Mathf.Sin(a) * 0.16f, 0.50f),
                        new Vector3(0.07f, 0.035f, 0.16f), trim)
                        .transform.localRotation = Quaternion.Euler(0, 0, 45 + i * 90);
                }
            if (g >= 3)
            {
                foreach (float z in new float[] { 0.385f, 0.615f }) // gold bands
                    VoxelFactory.Cube(s, new Vector3(0, 0, z), new Vector3(0.235f, 0.235f, 0.025f), gd);
                // This pommel gem is centred 0.035 below the pommel. MaceHead adds the same cube
                // at g >= 3, so both head paths match.
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.235f), new Vector3(0.045f, 0.045f, 0.015f), glow, emissive: true);
            }
            // At g >= 2 the tip is a larger emissive cube. Otherwise a plain trim cap sits there.
            if (g >= 2)
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.66f), new Vector3(0.08f, 0.08f, 0.08f), glow, emissive: true); // holy gem
            else
                VoxelFactory.Cube(s, new Vector3(0, 0, 0.65f), new Vector3(0.07f, 0.07f, 0.07f), trim);
        }

        // ----- alternative mace heads.
        // form 1 = vented chamber; any other form = eight-point star.
        // g: 1=base 2=+gems 3=+bands 4=+glints
        private static void MaceHead(Transform s, int form, Color head, Color trim, Color glow, int g, Color rich)
        {
            // h2 is head moved 15% toward black, and h3 is trim moved 20% toward white.
            var h2 = Color.Lerp(head, Color.black, .15f);   // shadow plane
            var h3 = Color.Lerp(trim, Color.white, .2f);    // light accent
            if (g >= 3)
                VoxelFactory.Cube(s, new Vector3(0, 0, -0.235f), new Vector3(.045f, .045f, .015f), glow, emissive: true);
            if (form == 1) // vented chamber
            {
                VoxelFactory.Cube(s, new Vector3(0, 0, .50f), new Vector3(.20f, .20f, .22f), head); // core body
                // A slightly smaller cube, turned 45 degrees about z, overlaps the core so that
                // its corners show between the vent stacks.
                VoxelFactory.Cube(s, new Vector3(0, 0, .50f), new Vector3(.19f, .19f, .20f), h2)     // rotated counter-plane
                    .transform.localRotation = Quaternion.Euler(0, 0, 45);
                foreach (var d2 in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down })
                {
                    // On each side, the stack at 0.12, the stamp at 0.17 and, at g >= 4, the lamp
                    // at 0.195 step outward along the same axis.
                    VoxelFactory.Cube(s, new Vector3(0, 0, .50f) + d2 * .12f, new Vector3(.07f, .07f, .08f), trim); // vent stack
                    VoxelFactory.Cube(s, new Vector3(0, 0, .50f) + d2 * .17f, Vector3.one * .04f, h3);              // stamp
                    if (g >= 4) VoxelFactory.Cube(s, new Vector3(0, 0, .50f) + d2 * .195f, Vector3.one * .022f, glow, emissive: true); // intake lamp
                }
                if (g >= 2)
                    for (int i = 0; i < 4; i++) // diagonal vent ledges
                    {
                        float a2 = (45 + i * 90) * Mathf.Deg2Rad;
                        // Ledges sit at radius 0.135 on the diagonals, and all four use the same
                        // 45 degree turn.
                        VoxelFactory.Cube(s, new Vector3(Mathf.Cos(a2) * .135f, Mathf.Sin(a2) * .135f, .50f),
                            new Vector3(.05f, .05f, .07f), trim)
                            .transform.localRotation = Quaternion.Euler(0, 0, 45);
                    }
                VoxelFactory.Cube(s, new Vector3(0, 0, .64f), new Vector3(.07f, .07f, .06f), trim); // back intake
                if (g >= 2) VoxelFactory.Cube(s, new Vector3(0, 0, .685f), new Vector3(.045f, .045f, .04f), glow, emissive: true); // glowing core
                else VoxelFactory.Cube(s, new Vector3(0, 0, .685f), new Vector3(.04f, .04f, .04f), h3);
                if (g >= 3)
                    foreach (float z in new float[] { .385f, .615f })
                        VoxelFactory.Cube(s, new Vector3(0, 0, z), new Vector3(.215f, .215f, .022f), rich); // armor bands
                return;
            }
            // eight-point star
            VoxelFactory.Cube(s, new Vector3(0, 0, .50f), new Vector3(.20f, .20f, .20f), head); // core
            // Even i gives cardinal vanes at 0, 90, 180 and 270 degrees, which are longer (0.16)
            // and in trim. Odd i gives diagonal vanes, which are shorter (0.12), sit 0.02 further
            // along z and use h3. Rotating by a about z turns each vane's long x side outward.
            for (int i = 0; i < 8; i++) // four cardinal + four diagonal vanes, alternating lengths
            {
                float a = i * 45f, r = a * Mathf.Deg2Rad; bool cardinal = (i & 1) == 0;
                VoxelFactory.Cube(s, new Vector3(Mathf.Cos(r) * .13f, Mathf.Sin(r) * .13f, cardinal ? .50f : .52f),
                    new Vector3(.09f, .03f, cardinal ? .16f : .12f), cardinal ? trim : h3)
                    .transform.localRotation = Quaternion.Euler(0, 0, a);
                // At radius 0.178 the glint sits just past a cardinal vane's outer end (0.13 +
                // 0.045).
                if (g >= 4 && cardinal) // glints on the tall vanes
                    VoxelFactory.Cube(s, new Vector3(Mathf.Cos(r) * .178f, Mathf.Sin(r) * .178f, .50f),
                        new Vector3(.012f, .022f, .1f), glow, emissive: true).transform.localRotation = Quaternion.Euler(0, 0, a);
            }
            VoxelFactory.Cube(s, new Vector3(0, 0, .61f), new Vector3(.12f, .12f, .03f), trim); // backplate
            if (g >= 2) VoxelFactory.Cube(s, new Vector3(0, 0, .655f), new Vector3(.08f, .08f, .07f), glow, emissive: true); // centre eye
            else VoxelFactory.Cube(s, new Vector3(0, 0, .645f), new Vector3(.07f, .07f, .05f), trim);
            if (g >= 3) VoxelFactory.Cube(s, new Vector3(0, 0, .39f), new Vector3(.215f, .215f, .022f), rich); // belly band
        }

        // ----- holy book held at the left socket, with a spinning halo above it
        public static void HolyBook(Transform socketL, Color glow)
        {
            // Cover, pages and cross are children of this pivot, so they all take its -60 degree
            // tilt about x.
            var b = VoxelFactory.Pivot(socketL, new Vector3(0f, .12f, .36f), "HolyBook");
            b.localRotation = Quaternion.Euler(-60f, 0, 0);
            // cover
            VoxelFactory.Cube(b, Vector3.zero, new Vector3(.32f, .11f, .40f), VoxelFactory.Hex("f2ece0"));
            // pages
            VoxelFactory.Cube(b, new Vector3(.02f, 0, 0), new Vector3(.28f, .08f, .36f), VoxelFactory.Hex("fff8e8"));
            // gold cross on the cover
            VoxelFactory.Cube(b, new Vector3(0, .06f, 0), new Vector3(.04f, .02f, .20f), VoxelFactory.Hex("d9b75a"));
            // The crossbar is shorter than the upright and shifted 0.03 along z.
            VoxelFactory.Cube(b, new Vector3(0, .06f, .03f), new Vector3(.14f, .02f, .04f), VoxelFactory.Hex("d9b75a"));
            // halo above: a ring of eight glowing motes
            var halo = VoxelFactory.Pivot(socketL, new Vector3(0, .44f, .42f), "Halo");
            // The halo pivot is parented to the socket, not the book, so it does not take the
            // book's tilt. Eight motes at 45 degree steps form a ring of radius 0.12 in its local
            // xz plane.
            for (int i = 0; i < 8; i++)
            {
                float a = i / 8f * Mathf.PI * 2f;
                VoxelFactory.Cube(halo, new Vector3(Mathf.Cos(a) * .12f, 0, Mathf.Sin(a) * .12f), Vector3.one * .03f, glow, emissive: true);
            }
            // The Spinner on the halo pivot gets a speed of 90 on y only, the axis normal to the
            // ring.
            halo.gameObject.AddComponent<Spinner>().speed = new Vector3(0, 90f, 0);
        }
    }
}
