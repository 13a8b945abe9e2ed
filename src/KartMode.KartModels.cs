/*
 * Builds the voxel bodies of four kart variants and two moto variants out of placed boxes, using
 * only fixed local-space numbers and the colors passed in. Each method sends solid parts to mb and
 * accent pieces to g, and every call to g passes true as its last argument. Parts come in
 * left/right pairs through a sign s of -1 or +1, so each body is symmetric about x = 0. After the
 * boxes, karts fill vm.wheels with four entries, motos fill vm.rings with two, and every variant
 * sets vm.exhaust and returns a local point placed just above its seat.
 */
using UnityEngine;

namespace SelvaNex
{
    using MB = WorldGen.MB;

    // --- Kart: the voxel model variants. Each returns its cockpit (camera) point.
    public partial class KartMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Dark chassis slab with colored side pods, a nose plate, a six-spoke ring, a seat, and a
        /// boxy rear block carrying twin rear panels and a raised wing.
        /// </summary>
        Vector3 KartSpark(VModel vm, MB mb, MB g, Color p, Color rune)
        {
            Color dk = new Color(0.16f, 0.15f, 0.20f), gold = new Color(1f, 0.8f, 0.32f);
            OBox(mb, new Vector3(0f, 0.32f, 0f), new Vector3(1.3f, 0.18f, 2.5f), Quaternion.identity, dk);
            // Mirrored side details: pod, lighter pod cap, a dark strip with a g accent just
            // outside it (x ±0.86 against the strip's ±0.82), and a gold rail toward -z.
            foreach (var s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s*0.62f,0.5f,0.1f), new Vector3(0.36f,0.38f,1.7f), Quaternion.identity, p);
                OBox(mb, new Vector3(s*0.7f,0.66f,0.15f), new Vector3(0.24f,0.12f,1.3f), Quaternion.identity, Lt(p,0.2f));
                OBox(mb, new Vector3(s*0.82f,0.48f,0.4f), new Vector3(0.06f,0.2f,0.5f), Quaternion.identity, dk);
                OBox(g,  new Vector3(s*0.86f,0.48f,0.4f), new Vector3(0.03f,0.08f,0.42f), Quaternion.identity, rune, true);
                OBox(mb, new Vector3(s*0.8f,0.58f,-0.5f), new Vector3(0.05f,0.05f,0.9f), Quaternion.identity, gold);
            }
            OBox(mb, new Vector3(0f,0.46f,1.15f), new Vector3(1f,0.3f,0.6f), Quaternion.identity, p);
            OBox(mb, new Vector3(0f,0.42f,1.5f), new Vector3(0.8f,0.22f,0.3f), Quaternion.identity, Lt(p,0.12f));
            OBox(mb, new Vector3(0f,0.36f,1.66f), new Vector3(1.5f,0.1f,0.18f), Quaternion.identity, dk);
            // The 45-degree roll turns this square into a diamond on the nose face.
            OBox(g,  new Vector3(0f,0.5f,1.66f), new Vector3(0.26f,0.26f,0.04f), Quaternion.Euler(0,0,45), rune, true);
            OBox(mb, new Vector3(0f,0.68f,0.72f), new Vector3(0.8f,0.16f,0.3f), Quaternion.identity, dk);
            // This rod and the six pieces below share the -40 degree pitch, so the spokes lie in
            // the same tilted plane as the rod.
            OBox(mb, new Vector3(0f,0.86f,0.55f), new Vector3(0.06f,0.06f,0.3f), Quaternion.Euler(-40,0,0), dk);
            // Each spoke is offset 0.16 from the hub (0, 0.98, 0.45) by the same rotation it is
            // drawn with. At i = 0 the offset stays on x and gives (0.16, 0.98, 0.45). At i = 1 a
            // 60 degree roll gives (0.08, 0.139, 0), and the -40 pitch then gives roughly (0.08,
            // 0.106, -0.089), so the piece sits at about (0.08, 1.086, 0.361).
            for (int i = 0; i < 6; i++) OBox(mb, new Vector3(0f, 0.98f, 0.45f) + Quaternion.Euler(-40,0,i*60) * new Vector3(0.16f,0,0), new Vector3(0.08f,0.06f,0.06f), Quaternion.Euler(-40,0,i*60), gold);
            // Seat pan. The returned point (0, 0.62, -0.3) lies above it, since the pan is
            // centered at y 0.5, z -0.35.
            OBox(mb, new Vector3(0f,0.5f,-0.35f), new Vector3(0.62f,0.14f,0.55f), Quaternion.identity, Dk(p,0.55f));
            OBox(mb, new Vector3(0f,0.85f,-0.66f), new Vector3(0.62f,0.6f,0.14f), Quaternion.Euler(-12,0,0), Dk(p,0.55f));
            OBox(mb, new Vector3(0f,0.62f,-1.02f), new Vector3(0.9f,0.5f,0.5f), Quaternion.identity, dk);
            OBox(g,  new Vector3(0f,0.95f,-1.02f), new Vector3(0.3f,0.36f,0.3f), Quaternion.Euler(0,45,0), rune, true);
            // The four posts surround the rear block at z -1.02. i < 2 picks x = -0.2 and i ≥ 2
            // picks +0.2, while even i sets z to -1.22 and odd i sets z to -0.82, giving one post
            // at each corner.
            for (int i = 0; i < 4; i++) OBox(mb, new Vector3((i<2?-1f:1f)*0.2f,0.98f,-1.02f+(i%2==0?-0.2f:0.2f)), new Vector3(0.05f,0.4f,0.05f), Quaternion.identity, gold);
            foreach (var s in new[] { -1f, 1f })
            {
                // Angled grey housings on each side, each with a g panel on its -z face at z
                // -1.56. The exhaust points below sit just behind these panels.
                OBox(mb, new Vector3(s*0.32f,0.58f,-1.36f), new Vector3(0.2f,0.2f,0.36f), Quaternion.Euler(-12,0,0), new Color(0.50f,0.50f,0.56f));
                OBox(g,  new Vector3(s*0.32f,0.62f,-1.56f), new Vector3(0.13f,0.13f,0.04f), Quaternion.identity, rune, true);
            }
            OBox(mb, new Vector3(0f,1.18f,-1.25f), new Vector3(1.5f,0.06f,0.36f), Quaternion.Euler(8,0,0), p);
            foreach (var s in new[] { -1f, 1f }) OBox(mb, new Vector3(s*0.5f,1.0f,-1.2f), new Vector3(0.06f,0.36f,0.2f), Quaternion.identity, dk);
            OBox(g, new Vector3(0f,1.22f,-1.3f), new Vector3(1.2f,0.02f,0.06f), Quaternion.identity, rune, true);

            // Four entries in the order -x/+z, +x/+z, -x/-z, +x/-z. The -z pair sits higher with
            // larger numbers. In every Wheel call in this document, the hub height equals the
            // first float argument.
            vm.wheels = new[] {
                Wheel(vm, new Vector3(-0.85f,0.32f,0.95f), 0.32f, 0.30f, rune, gold, false),
                Wheel(vm, new Vector3( 0.85f,0.32f,0.95f), 0.32f, 0.30f, rune, gold, false),
                Wheel(vm, new Vector3(-0.9f,0.36f,-0.85f), 0.36f, 0.38f, rune, gold, false),
                Wheel(vm, new Vector3( 0.9f,0.36f,-0.85f), 0.36f, 0.38f, rune, gold, false) };
            // Lines up with the two rear panels (x ±0.32, y 0.62) and sits 0.04 behind them at z
            // -1.6.
            vm.exhaust = new[] { new Vector3(-0.32f,0.62f,-1.6f), new Vector3(0.32f,0.62f,-1.6f) };
            return new Vector3(0f, 0.62f, -0.3f);
        }

        /// <summary>
        /// Colors here mix p, a lighter green derived from p, a fixed gold and a fixed cyan.
        /// </summary>
        Vector3 KartCeleste(VModel vm, MB mb, MB g, Color p, Color rune) // e-02: long white/green "speed car"
        {
            Color gold = new Color(1f, 0.82f, 0.35f), green = Lt(p,0.15f), cyan = new Color(0.55f,0.75f,0.95f);
            OBox(mb, new Vector3(0f,0.36f,0f), new Vector3(1.1f,0.16f,2.2f), Quaternion.identity, Dk(gold,0.7f));
            // Four stacked layers that shrink as they rise. At i = 0 the layer is 1.3 × 0.12 × 1.8
            // at y 0.5 in p. At i = 3 it is 0.94 × 0.12 × 1.2 at y 0.74 in green. Colors alternate
            // between the two by parity.
            for (int i = 0; i < 4; i++) OBox(mb, new Vector3(0f,0.5f+i*0.08f,-0.1f), new Vector3(1.3f-i*0.12f,0.12f,1.8f-i*0.2f), Quaternion.identity, i%2==0?p:green);
            OBox(mb, new Vector3(0f,0.62f,1.05f), new Vector3(0.6f,0.34f,0.5f), Quaternion.Euler(-15,0,0), p);
            OBox(mb, new Vector3(0f,0.95f,1.32f), new Vector3(0.22f,0.6f,0.22f), Quaternion.Euler(-25,0,0), green);
            OBox(mb, new Vector3(0f,1.25f,1.50f), new Vector3(0.3f,0.26f,0.42f), Quaternion.identity, green);
            OBox(mb, new Vector3(0f,1.2f,1.78f), new Vector3(0.12f,0.1f,0.2f), Quaternion.identity, gold);
            OBox(g,  new Vector3(0f,0.6f,1.32f), new Vector3(0.36f,0.12f,0.04f), Quaternion.identity, rune, true);
            foreach (var s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s*0.68f,0.72f,-0.1f), new Vector3(0.06f,0.06f,1.7f), Quaternion.identity, gold);
                // Four fin plates per side step outward, upward and toward -z while they shorten.
                // For s = +1, i = 0 gives x 0.8, y 0.85, z -0.3 and length 0.9. i = 3 gives x
                // 1.16, y 1.15, z -0.84 and length 0.45. The roll of s·-30 mirrors the lean on
                // each side.
                for (int i = 0; i < 4; i++) OBox(mb, new Vector3(s*(0.8f+i*0.12f),0.85f+i*0.1f,-0.3f-i*0.18f), new Vector3(0.08f,0.22f,0.9f-i*0.15f), Quaternion.Euler(-20,0,s*-30), i%2==0?Color.white:new Color(0.92f,0.94f,1f));
                OBox(g,  new Vector3(s*0.88f,0.9f,-0.6f), new Vector3(0.03f,0.06f,0.6f), Quaternion.Euler(-20,0,s*-30), rune, true);
            }
            OBox(mb, new Vector3(0f,0.68f,-0.4f), new Vector3(0.6f,0.12f,0.55f), Quaternion.identity, cyan);
            OBox(mb, new Vector3(0f,1.05f,-0.72f), new Vector3(0.66f,0.7f,0.12f), Quaternion.identity, green);
            // This g panel is the only accent in the method drawn in gold rather than rune.
            OBox(g,  new Vector3(0f,1.25f,-0.79f), new Vector3(0.3f,0.3f,0.03f), Quaternion.Euler(0,0,45), gold, true);
            OBox(mb, new Vector3(0f,0.55f,-1.1f), new Vector3(0.7f,0.36f,0.4f), Quaternion.identity, Dk(gold,0.8f));
            OBox(g,  new Vector3(0f,0.58f,-1.32f), new Vector3(0.4f,0.22f,0.06f), Quaternion.identity, rune, true);

            // Both color arguments are gold here, unlike the other karts, which pass rune first.
            vm.wheels = new[] {
                Wheel(vm, new Vector3(-0.75f,0.30f,0.85f), 0.30f, 0.16f, gold, gold, false),
                Wheel(vm, new Vector3( 0.75f,0.30f,0.85f), 0.30f, 0.16f, gold, gold, false),
                Wheel(vm, new Vector3(-0.8f,0.40f,-0.8f), 0.40f, 0.18f, gold, gold, false),
                Wheel(vm, new Vector3( 0.8f,0.40f,-0.8f), 0.40f, 0.18f, gold, gold, false) };
            // At x ±0.2 these points fall on the side edges of the 0.4-wide rear panel at z -1.32,
            // and they sit 0.04 behind it.
            vm.exhaust = new[] { new Vector3(-0.2f,0.58f,-1.36f), new Vector3(0.2f,0.58f,-1.36f) };
            return new Vector3(0f, 0.76f, -0.35f);
        }

        /// <summary>
        /// The body is a wide slab under a checkered plate deck, with horn pairs at the +z end,
        /// side armor with spikes, a row of teeth, and a large rear block with a dorsal spike row.
        /// </summary>
        Vector3 KartDragon(VModel vm, MB mb, MB g, Color p, Color rune) // e-03: dragon horns/scales kart
        {
            Color scale = Dk(p, 0.45f), horn = new Color(0.9f, 0.86f, 0.74f), dk = new Color(0.30f, 0.28f, 0.30f);
            OBox(mb, new Vector3(0f,0.36f,0f), new Vector3(1.6f,0.24f,2.8f), Quaternion.identity, dk);
            // This makes 25 plates, five rows by five columns. Height peaks at the center column:
            // s = 0 gives y 0.68 and s = ±2 gives y 0.6. The colors form a checkerboard from the
            // parity of i + s. A negative odd sum yields -1 under C#'s %, which still fails the ==
            // 0 test, so negative columns alternate correctly.
            for (int i = 0; i < 5; i++)
                for (int s = -2; s <= 2; s++)
                    OBox(mb, new Vector3(s*0.3f,0.6f+(2-Mathf.Abs(s))*0.04f,0.9f-i*0.36f), new Vector3(0.32f,0.14f,0.42f), Quaternion.Euler(-12,0,0), (i+s)%2==0?p:Dk(p,0.8f));
            OBox(mb, new Vector3(0f,0.5f,1.3f), new Vector3(1.3f,0.36f,0.5f), Quaternion.identity, scale);
            foreach (var s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s*0.5f,0.9f,1.4f), new Vector3(0.16f,0.5f,0.16f), Quaternion.Euler(-35,0,s*20), horn);
                OBox(mb, new Vector3(s*0.62f,1.18f,1.25f), new Vector3(0.1f,0.3f,0.1f), Quaternion.Euler(-60,0,s*25), horn);
                OBox(mb, new Vector3(s*0.9f,0.62f,0f), new Vector3(0.2f,0.4f,2f), Quaternion.identity, scale);
                for (int i = 0; i < 3; i++) OBox(mb, new Vector3(s*1.0f,0.86f,0.5f-i*0.55f), new Vector3(0.1f,0.22f,0.14f), Quaternion.Euler(-30,0,0), horn);
            }
            // Five teeth spaced 0.25 apart span x -0.5 to 0.5 along the low edge of the +z end.
            for (int i = 0; i < 5; i++) OBox(mb, new Vector3(-0.5f+i*0.25f,0.3f,1.58f), new Vector3(0.1f,0.18f,0.1f), Quaternion.Euler(20,0,0), horn);
            OBox(g,  new Vector3(-0.3f,0.62f,1.56f), new Vector3(0.18f,0.08f,0.04f), Quaternion.identity, rune, true);
            OBox(g,  new Vector3(0.3f,0.62f,1.56f), new Vector3(0.18f,0.08f,0.04f), Quaternion.identity, rune, true);
            OBox(mb, new Vector3(0f,0.72f,-0.35f), new Vector3(0.66f,0.14f,0.55f), Quaternion.identity, new Color(0.35f,0.2f,0.15f));
            OBox(mb, new Vector3(0f,1.0f,-0.7f), new Vector3(0.66f,0.5f,0.14f), Quaternion.identity, new Color(0.35f,0.2f,0.15f));
            OBox(mb, new Vector3(0f,0.8f,-1.2f), new Vector3(1.2f,0.7f,0.6f), Quaternion.identity, dk);
            OBox(g,  new Vector3(0f,0.85f,-1.52f), new Vector3(0.5f,0.4f,0.06f), Quaternion.identity, rune, true);
            // Three spikes climb and trail backward: y 1.2, 1.32, 1.44 at z -1.0, -1.2, -1.4.
            for (int i = 0; i < 3; i++) OBox(mb, new Vector3(0f,1.2f+i*0.12f,-1.0f-i*0.2f), new Vector3(0.12f,0.24f,0.12f), Quaternion.Euler(-40,0,0), horn);
            foreach (var s in new[] { -1f, 1f })
            {
                OBox(mb, new Vector3(s*0.45f,0.65f,-1.55f), new Vector3(0.26f,0.26f,0.4f), Quaternion.identity, dk);
                OBox(g,  new Vector3(s*0.45f,0.65f,-1.77f), new Vector3(0.18f,0.18f,0.04f), Quaternion.identity, rune, true);
            }
            // This is the only variant that passes true as Wheel's last argument, and it uses the
            // dark chassis color as the second color.
            vm.wheels = new[] {
                Wheel(vm, new Vector3(-0.98f,0.38f,0.95f), 0.38f, 0.42f, rune, dk, true),
                Wheel(vm, new Vector3( 0.98f,0.38f,0.95f), 0.38f, 0.42f, rune, dk, true),
                Wheel(vm, new Vector3(-1.02f,0.44f,-0.9f), 0.44f, 0.50f, rune, dk, true),
                Wheel(vm, new Vector3( 1.02f,0.44f,-0.9f), 0.44f, 0.50f, rune, dk, true) };
            // These points sit just behind the two rear g panels at z -1.77, matching their x
            // ±0.45 and y 0.65.
            vm.exhaust = new[] { new Vector3(-0.45f,0.65f,-1.8f), new Vector3(0.45f,0.65f,-1.8f) };
            return new Vector3(0f, 0.82f, -0.3f);
        }

        /// <summary>
        /// The body is a low slab and deck ringed with paper ribs, a paper face at the +z end, a
        /// seat, and a tall rear mast that holds a boxed g cube between two dark plates.
        /// </summary>
        Vector3 KartLantern(VModel vm, MB mb, MB g, Color p, Color rune) // e-04: lantern kart (mast + globe)
        {
            Color paper = new Color(0.85f,0.85f,0.78f), dk = new Color(0.10f,0.12f,0.14f);
            OBox(mb, new Vector3(0f,0.3f,0f), new Vector3(1.2f,0.14f,2.4f), Quaternion.identity, dk);
            OBox(mb, new Vector3(0f,0.42f,0.1f), new Vector3(0.9f,0.18f,2.0f), Quaternion.identity, p);
            // Ten ribs, five per side, at z 0.8, 0.4, 0, -0.4 and -0.8, each rolled 25 degrees
            // outward by the sign of its side.
            for (int i = 0; i < 5; i++) foreach (var s in new[] { -1f, 1f })
                OBox(mb, new Vector3(s*0.62f,0.6f,0.8f-i*0.4f), new Vector3(0.1f,0.4f,0.1f), Quaternion.Euler(0,0,s*25), paper);
            OBox(mb, new Vector3(0f,0.55f,1.25f), new Vector3(0.8f,0.3f,0.4f), Quaternion.identity, Lt(p,0.15f));
            OBox(mb, new Vector3(0f,0.6f,1.48f), new Vector3(0.5f,0.42f,0.1f), Quaternion.identity, paper);
            OBox(g,  new Vector3(-0.12f,0.66f,1.54f), new Vector3(0.1f,0.1f,0.03f), Quaternion.identity, rune, true);
            OBox(g,  new Vector3(0.12f,0.66f,1.54f), new Vector3(0.1f,0.1f,0.03f), Quaternion.identity, rune, true);
            OBox(mb, new Vector3(0f,0.55f,-0.35f), new Vector3(0.6f,0.12f,0.55f), Quaternion.identity, Dk(p,0.6f));
            OBox(mb, new Vector3(0f,0.9f,-0.66f), new Vector3(0.6f,0.6f,0.12f), Quaternion.Euler(-10,0,0), Dk(p,0.6f));
            // The mast is 1.6 tall centered at y 1.3, so it reaches y 2.1. The arm at y 2.05 runs
            // toward +z to z -0.6, over the plates and cube centered at z -0.62.
            OBox(mb, new Vector3(0f,1.3f,-1.05f), new Vector3(0.1f,1.6f,0.1f), Quaternion.identity, dk);
            OBox(mb, new Vector3(0f,2.05f,-0.85f), new Vector3(0.08f,0.08f,0.5f), Quaternion.identity, dk);
            OBox(mb, new Vector3(0f,1.7f,-0.62f), new Vector3(0.38f,0.06f,0.38f), Quaternion.identity, dk);
            OBox(mb, new Vector3(0f,2.0f,-0.62f), new Vector3(0.32f,0.06f,0.32f), Quaternion.identity, dk);
            // This cube sits between the lower plate at y 1.7 and the upper plate at y 2.0.
            OBox(g,  new Vector3(0f,1.85f,-0.62f), new Vector3(0.26f,0.26f,0.26f), Quaternion.identity, rune, true);
            OBox(mb, new Vector3(0f,0.6f,-1.15f), new Vector3(0.8f,0.4f,0.4f), Quaternion.identity, dk);
            foreach (var s in new[] { -1f, 1f })
            {
                OBox(g, new Vector3(s*0.25f,0.6f,-1.37f), new Vector3(0.14f,0.14f,0.04f), Quaternion.identity, rune, true);
                // Three small grey pieces per side step down by 0.13 and forward by 0.05, each
                // rolled a further 30 degrees.
                for (int i = 0; i < 3; i++) OBox(mb, new Vector3(s*0.5f,0.85f-i*0.13f,-1.05f+i*0.05f), new Vector3(0.07f,0.1f,0.05f), Quaternion.Euler(0,0,30*i), new Color(0.45f,0.45f,0.5f));
            }
            vm.wheels = new[] {
                Wheel(vm, new Vector3(-0.78f,0.30f,0.90f), 0.30f, 0.26f, rune, paper, false),
                Wheel(vm, new Vector3( 0.78f,0.30f,0.90f), 0.30f, 0.26f, rune, paper, false),
                Wheel(vm, new Vector3(-0.82f,0.34f,-0.82f), 0.34f, 0.30f, rune, paper, false),
                Wheel(vm, new Vector3( 0.82f,0.34f,-0.82f), 0.34f, 0.30f, rune, paper, false) };
            // These points sit just behind the rear g panels at z -1.37, at matching x ±0.25 and y
            // 0.6.
            vm.exhaust = new[] { new Vector3(-0.25f,0.6f,-1.4f), new Vector3(0.25f,0.6f,-1.4f) };
            return new Vector3(0f, 0.66f, -0.3f);
        }

        // --- Moto variations ---

        Vector3 MotoBlade(VModel vm, MB mb, MB g, Color p, Color rune) // M-01: tilted dark blade fins
        {
            Color dk = new Color(0.12f, 0.13f, 0.18f), chrome = new Color(0.75f, 0.80f, 0.88f);
            // The body is a narrow main hull on the z axis with a nose, a chrome tip, an angled
            // screen, and side blades angled slightly inward.
            OBox(mb, new Vector3(0f,0.75f,0.2f), new Vector3(0.5f,0.36f,2.0f), Quaternion.identity, p);
            OBox(mb, new Vector3(0f,0.95f,0.5f), new Vector3(0.4f,0.16f,1.2f), Quaternion.Euler(-6,0,0), Lt(p,0.2f));
            OBox(mb, new Vector3(0f,0.7f,1.45f), new Vector3(0.34f,0.24f,0.8f), Quaternion.Euler(8,0,0), p);
            OBox(mb, new Vector3(0f,0.64f,1.95f), new Vector3(0.18f,0.14f,0.5f), Quaternion.Euler(12,0,0), chrome);
            OBox(mb, new Vector3(0f,1.08f,1.0f), new Vector3(0.36f,0.22f,0.12f), Quaternion.Euler(-35,0,0), new Color(0.5f,0.85f,1f));
            OBox(g,  new Vector3(0f,0.75f,1.75f), new Vector3(0.36f,0.06f,0.3f), Quaternion.identity, rune, true);
            foreach (var s in new[] { -1f, 1f })
            {
                // A yaw of s·-4 degrees toes each side blade by the same amount in mirror image.
                // The g strip just outside it uses the same yaw so the two stay parallel.
                OBox(mb, new Vector3(s*0.32f,0.72f,0.4f), new Vector3(0.14f,0.3f,1.4f), Quaternion.Euler(0,s*-4,0), dk);
                OBox(g,  new Vector3(s*0.4f,0.72f,0.4f), new Vector3(0.03f,0.06f,1.2f), Quaternion.Euler(0,s*-4,0), rune, true);
                OBox(mb, new Vector3(s*0.42f,0.9f,-0.7f), new Vector3(0.42f,0.05f,0.5f), Quaternion.Euler(0,0,s*-18), p);
                OBox(mb, new Vector3(s*0.28f,0.95f,0.98f), new Vector3(0.28f,0.06f,0.06f), Quaternion.identity, chrome);
            }
            OBox(mb, new Vector3(0f,0.95f,-0.3f), new Vector3(0.36f,0.12f,0.7f), Quaternion.identity, dk);
            OBox(mb, new Vector3(0f,0.85f,-1.0f), new Vector3(0.44f,0.4f,0.6f), Quaternion.identity, dk);
            OBox(g,  new Vector3(0f,0.85f,-1.32f), new Vector3(0.32f,0.3f,0.05f), Quaternion.identity, rune, true);
            OBox(mb, new Vector3(0f,1.15f,-1.1f), new Vector3(0.08f,0.3f,0.4f), Quaternion.Euler(20,0,0), p);
            // The motos fill vm.rings instead of vm.wheels: one ring toward +z and a slightly
            // larger one toward -z.
            vm.rings = new[] { HoverRing(vm, new Vector3(0f,0.5f,1.15f), 0.45f, rune, dk), HoverRing(vm, new Vector3(0f,0.52f,-0.95f), 0.50f, rune, dk) };
            // A single center point just behind the rear g panel at z -1.32.
            vm.exhaust = new[] { new Vector3(0f,0.85f,-1.36f) };
            return new Vector3(0f, 1.05f, -0.25f);
        }

        /// <summary>
        /// The body is a hull with a lighter nose, two rows of g spikes along the top, a screen, a
        /// seat, a dark tail, and fanned g fins beside the tail.
        /// </summary>
        Vector3 MotoComet(VModel vm, MB mb, MB g, Color p, Color rune) // M-02: sky/ice comet
        {
            Color ice = new Color(0.7f, 0.9f, 1f), blue = new Color(0.25f, 0.45f, 0.75f), dk = new Color(0.15f, 0.20f, 0.30f);
            OBox(mb, new Vector3(0f,0.75f,0.1f), new Vector3(0.5f,0.38f,1.8f), Quaternion.identity, p);
            OBox(mb, new Vector3(0f,0.8f,1.2f), new Vector3(0.4f,0.3f,0.7f), Quaternion.Euler(10,0,0), Lt(p,0.15f));
            for (int i = 0; i < 5; i++)
            {
                float z = 0.9f - i*0.38f;
                // Ten spikes, a pair at each of five z steps from 0.9 down to -0.62. i%2*0.08
                // parses as (i%2)*0.08, so odd rows sit 0.08 higher. Spike height falls from 0.45
                // to 0.29, and the colors alternate ice and rune.
                foreach (var s in new[] { -1f, 1f }) OBox(g, new Vector3(s*0.32f,0.95f+i%2*0.08f,z), new Vector3(0.12f,0.45f-i*0.04f,0.12f), Quaternion.Euler(-30,0,s*-35), i%2==0?ice:rune, true);
            }
            OBox(g,  new Vector3(0f,0.7f,1.62f), new Vector3(0.3f,0.16f,0.12f), Quaternion.identity, rune, true);
            OBox(mb, new Vector3(0f,1.05f,0.9f), new Vector3(0.34f,0.2f,0.1f), Quaternion.Euler(-35,0,0), ice);
            OBox(mb, new Vector3(0f,0.95f,-0.35f), new Vector3(0.36f,0.12f,0.7f), Quaternion.identity, blue);
            OBox(mb, new Vector3(0f,0.85f,-0.95f), new Vector3(0.46f,0.36f,0.55f), Quaternion.identity, dk);
            foreach (var s in new[] { -1f, 1f })
            {
                // Three fins per side fan outward (x 0.35, 0.6, 0.85), rise by 0.12 each and
                // shorten from 0.5 to 0.3. Their yaw and roll flip with s.
                for (int i = 0; i < 3; i++)
                    OBox(g, new Vector3(s*(0.35f+i*0.25f),1.05f+i*0.12f,-1.0f-i*0.1f), new Vector3(0.3f,0.06f,0.5f-i*0.1f), Quaternion.Euler(0,s*20,s*-20), i%2==0?ice:rune, true);
                OBox(mb, new Vector3(s*0.27f,0.95f,0.85f), new Vector3(0.26f,0.06f,0.06f), Quaternion.identity, blue);
            }
            vm.rings = new[] { HoverRing(vm, new Vector3(0f,0.5f,1.05f), 0.42f, rune, blue), HoverRing(vm, new Vector3(0f,0.52f,-0.9f), 0.48f, rune, blue) };
            // The tail box is centered at z -0.95 with depth 0.55, so its back face is at -1.225.
            // This point is just past it.
            vm.exhaust = new[] { new Vector3(0f,0.85f,-1.25f) };
            return new Vector3(0f, 1.05f, -0.3f);
        }
    }
}
