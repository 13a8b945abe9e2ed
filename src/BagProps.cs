/*
 * Builds the voxel look of each throwable bag item out of small cubes and gives each kind a
 * default spin vector. Build makes a "Vis" pivot under the given parent, scales it, and picks one
 * builder by BagKind. Each builder adds cubes in that pivot's local space, either axis-aligned
 * through B or rotated through R, while Disc overlaps two squares to make an eight-sided slab.
 * DefaultSpin and Build are separate lookups on the same enum, and the class keeps no fields
 * between calls.
 */
using UnityEngine;

namespace SelvaNex {
    /// <summary>
    /// Objetos arremessáveis em voxel. Cada tipo tem um spin padrão (DefaultSpin)
    /// e um visual montado por Build.
    /// Cores sempre em hex (#RRGGBB / #RRGGBBAA) a partir da factory única.
    /// </summary>
    public static class BagProps {
        // atalhos
        private static Color H(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// Forwards straight to VoxelFactory.Cube, so every part of every prop goes through the one
        /// factory and takes the optional glow flag from there.
        /// </summary>
        private static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false) =>
            VoxelFactory.Cube(p, pos, size, c, glow);
        /// <summary>
        /// Rotates a cube about its own centre: the position given to B is kept, and the rotation
        /// set afterwards replaces whatever local rotation the cube had.
        /// </summary>
        private static GameObject R(Transform p, Vector3 pos, Vector3 size, Color c, Vector3 euler, bool glow = false) {
            var o = B(p, pos, size, c, glow);
            // Euler angles follow Unity's order (Z, then X, then Y), which matters where two axes
            // are set at once, as in the Pineapple leaves.
            o.transform.localRotation = Quaternion.Euler(euler);
            return o;
        }
        // disco simétrico (pan / lid / plate) em 8 lados
        private static void Disc(Transform p, Vector3 pos, float d, float th, Color c, bool flatY = true) {
            // Each disc is two equal squares, one turned 45 degrees, whose union has eight sides.
            // The square's side is 0.84 of d, so d = 0.74 gives 0.6216, and its corners reach
            // about 0.44 from the centre. With flatY the slab lies in the XZ plane, thickness on
            // Y. Otherwise it stands in the XY plane, thickness on Z, and the copy turns about Z
            // instead.
            var s = flatY ? new Vector3(d * 0.84f, th, d * 0.84f) : new Vector3(d * 0.84f, d * 0.84f, th);
            B(p, pos, s, c);
            R(p, pos, s, c, flatY ? new Vector3(0, 45, 0) : new Vector3(0, 0, 45));
        }

        /// <summary>
        /// Returns a per-axis spin vector (X, Y, Z) for the kind. It only builds the vector; how
        /// and when it is applied is up to the caller.
        /// </summary>
        public static Vector3 DefaultSpin(BagKind k) {
            switch (k) {
                case BagKind.RollingPin: return new Vector3(0, 900, 0);
                case BagKind.Baguette: return new Vector3(0, 1100, 0);
                case BagKind.PanLid: return new Vector3(0, 1300, 0);
                case BagKind.Pan: return new Vector3(0, 1000, 0);
                case BagKind.WeightPlate: return new Vector3(900, 0, 0);
                case BagKind.Yarn: return new Vector3(500, 200, 0);
                case BagKind.Dumbbell: return new Vector3(700, 0, 0);
                // Loaf falls through to Croissant, so both share the same slow two-axis tumble.
                case BagKind.Loaf:
                case BagKind.Croissant: return new Vector3(220, 80, 0);
                case BagKind.CanPiece: return new Vector3(600, 400, 0);
                case BagKind.Slipper: return new Vector3(0, 1000, 0);
                case BagKind.Star: return new Vector3(0, 0, 600);
                case BagKind.Plate: return new Vector3(0, 1200, 0);
                case BagKind.Sock: return new Vector3(300, 600, 0);
                case BagKind.Brick: return new Vector3(400, 0, 300);
                case BagKind.IceCube: return new Vector3(300, 200, 100);
                case BagKind.Popsicle: return new Vector3(0, 0, 500);
                case BagKind.Toast: return new Vector3(500, 0, 0);
                case BagKind.Coxinha: return new Vector3(300, 200, 0);
                case BagKind.Pineapple: return new Vector3(0, 0, 400);
                // Any kind without a case gets no spin, for example Needle, Duck, Heart or Bubble.
                default: return Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the new pivot so the caller can place or animate the whole prop as one
        /// transform.
        /// </summary>
        public static Transform Build(BagKind k, Transform parent, float scale = 1f) {
            var root = VoxelFactory.Pivot(parent, Vector3.zero, "Vis");
            // Uniform scale on the pivot scales every child, positions included, since builders
            // work in local space. It stacks with the size arguments passed below: Yarn's 0.5 at
            // scale 2 gives a ball edge of 1 in parent space. A scale of 0 collapses the visual.
            root.localScale = Vector3.one * scale;
            // A kind with no case here leaves the pivot with no children, yet it is still
            // returned.
            switch (k) {
                case BagKind.RollingPin: RollingPin(root, Vector3.zero, Quaternion.Euler(0, 90, 0)); break;
                case BagKind.Baguette: Baguette(root, 1f); break;
                case BagKind.Loaf: Loaf(root); break;
                case BagKind.Croissant: Croissant(root); break;
                case BagKind.Needle: Needle(root, H("ff8ac8")); break;
                case BagKind.Yarn: Yarn(root, H("ff6aa8"), 0.5f); break;
                case BagKind.Crumb: Crumb(root); break;
                case BagKind.PanLid: PanLid(root); break;
                case BagKind.WeightPlate: WeightPlate(root, 0.85f); break;
                case BagKind.Dumbbell: Dumbbell(root, 0.75f); break;
                case BagKind.Pan: Pan(root); break;
                case BagKind.Pigeon: Pigeon(root); break;
                case BagKind.Duck: Duck(root, 1f); break;
                case BagKind.CanPiece: CanPiece(root); break;
                case BagKind.Heart: Heart(root, H("")); break;
                case BagKind.Sachet: Sachet(root); break;
                case BagKind.Slipper: Slipper(root); break;
                case BagKind.Fridge: MiniFridge(root, 0.5f); break;
                case BagKind.Pineapple: Pineapple(root, 0.6f); break;
                case BagKind.Coxinha: Coxinha(root, 0.5f); break;
                case BagKind.Star: Star(root, H("ffe04a")); break;
                case BagKind.Emoji: Emoji(root); break;
                case BagKind.Plate: DishPlate(root, 0.7f); break;
                case BagKind.Sock: Sock(root, H("e86a4a")); break;
                case BagKind.Brick: Brick(root); break;
                case BagKind.IceCube: IceCube(root, 0.5f); break;
                case BagKind.Popsicle: Popsicle(root); break;
                case BagKind.Bubble: SoapBubble(root); break;
                case BagKind.Toast: Toast(root); break;
            }
            return root;
        }

        /// <summary>
        /// Unlike the other builders, this one makes its own "Rolo" pivot so it can be placed and
        /// rotated as a unit. Build passes 90 degrees about Y, which turns the pin's Z length onto
        /// X.
        /// </summary>
        public static void RollingPin(Transform t, Vector3 at, Quaternion rot) { var r = VoxelFactory.Pivot(t, at, "Rolo"); r.localRotation = rot;
            Color wood = H("e8c48a"), wood2 = H("c99a5e"), handle = H("a8693a");
            // The body spans z from -0.31 to 0.31.
            B(r, Vector3.zero, new Vector3(0.2f, 0.2f, 0.62f), wood);
            R(r, Vector3.zero, new Vector3(0.2f, 0.2f, 0.6f), wood2, new Vector3(0,0,45)); // facetado
            B(r, new Vector3(0, 0.07f, 0), new Vector3(0.14f, 0.08f, 0.6f), Color.Lerp(wood, Color.white, 0.25f)); // highlight ponta
            // Each handle spans 0.31 to 0.53 on its side, so it starts exactly where the body
            // ends. The ring at 0.55, 0.05 deep, ends at 0.575, making the whole pin about 1.15
            // long.
            foreach (float side in new[] { -1f, 1f }) {
                B(r, new Vector3(0, 0, side * 0.42f), new Vector3(0.09f, 0.09f, 0.22f), handle); // manoplas
                B(r, new Vector3(0, 0, side * 0.55f), new Vector3(0.12f, 0.12f, 0.05f), wood2); // anel amparo
            }
            B(r, new Vector3(0.06f, 0.1f, 0.12f), new Vector3(0.08f, 0.02f, 0.1f), Color.white); } // brilho

        /// <summary>
        /// len stretches only along Z, both the lengths and the z positions, while the
        /// cross-section keeps its fixed width and height.
        /// </summary>
        public static void Baguette(Transform t, float len) { Color g = H("d99a4a"), cr = H("f2c27a"), bot = H("a8692e");
            B(t, Vector3.zero, new Vector3(0.18f, 0.15f, 1f * len), g);
            B(t, new Vector3(0, -0.04f, 0), new Vector3(0.16f, 0.08f, 0.96f * len), bot);
            // The four scores sit at -0.33, -0.11, 0.11 and 0.33 times len, evenly spaced and
            // symmetric about the centre.
            for (int i = 0; i < 4; i++) R(t, new Vector3(0, 0.08f, (-0.33f + i * 0.22f) * len), new Vector3(0.12f, 0.03f, 0.05f), cr, new Vector3(0, 35, 0));
            // The end caps are not scaled by len. With len 1 each spans 0.49 to 0.55, slightly
            // past the 0.5 half-length of the body.
            B(t, new Vector3(0, 0, 0.52f * len), new Vector3(0.12f, 0.11f, 0.06f), bot);
            B(t, new Vector3(0, 0, -0.52f * len), new Vector3(0.12f, 0.11f, 0.06f), bot); }

        /// <summary>
        /// The two darker ends at x ±0.22 with width 0.06 cover 0.19 to 0.25, so they stick out
        /// just past the 0.21 half-width of the loaf.
        /// </summary>
        static void Loaf(Transform t) { Color c = H("e0a050");
            B(t, Vector3.zero, new Vector3(0.42f, 0.24f, 0.26f), c);
            B(t, new Vector3(0, 0.05f, 0), new Vector3(0.36f, 0.2f, 0.22f), Color.Lerp(c, H("f6d08a"), 0.4f));
            // R with a zero rotation places this strip exactly as B would.
            R(t, new Vector3(0, 0.14f, 0), new Vector3(0.3f, 0.03f, 0.05f), H("f6d08a"), Vector3.zero);
            B(t, new Vector3(0.22f, -0.02f, 0), new Vector3(0.06f, 0.14f, 0.16f), H("b87430"));
            B(t, new Vector3(-0.22f, -0.02f, 0), new Vector3(0.06f, 0.14f, 0.16f), H("b87430")); }

        /// <summary>
        /// Mirrored pairs share one size but opposite Y angles and x signs, so the horns curve
        /// symmetrically toward +Z.
        /// </summary>
        static void Croissant(Transform t) { Color g = H("e8a84a");
            B(t, Vector3.zero, new Vector3(0.22f, 0.2f, 0.2f), g);
            R(t, new Vector3(0.18f, -0.02f, 0.06f), new Vector3(0.2f, 0.16f, 0.16f), Color.Lerp(g, H("b8742a"), 0.3f), new Vector3(0,-30,0));
            R(t, new Vector3(-0.18f, -0.02f, 0.06f), new Vector3(0.2f, 0.16f, 0.16f), Color.Lerp(g, H("b8742a"), 0.3f), new Vector3(0,30,0));
            R(t, new Vector3(0.32f, -0.05f, 0.16f), new Vector3(0.12f, 0.1f, 0.1f), H("b8742a"), new Vector3(0,-55,0));
            R(t, new Vector3(-0.32f, -0.05f, 0.16f), new Vector3(0.12f, 0.1f, 0.1f), H("b8742a"), new Vector3(0,55,0)); }

        /// <summary>
        /// The colour c tints only the head and the collar; the shaft and tip keep fixed colours.
        /// </summary>
        public static void Needle(Transform t, Color c) {
            B(t, Vector3.zero, new Vector3(0.05f, 0.05f, 0.75f), H("d8dce8"));
            // The glowing tip spans z 0.36 to 0.44, past the shaft end at 0.375.
            B(t, new Vector3(0, 0, 0.4f), new Vector3(0.03f, 0.03f, 0.08f), Color.white, true); // ponta brilhante
            B(t, new Vector3(0, 0, -0.39f), new Vector3(0.12f, 0.12f, 0.1f), c); // cabeca colorida
            B(t, new Vector3(0, 0, -0.3f), new Vector3(0.02f, 0.02f, 0.2f), Color.Lerp(c, Color.white, 0.4f)); }

        /// <summary>
        /// s is the edge of the ball. All three core cubes share the centre but differ in size and
        /// rotation, which gives the faceted look.
        /// </summary>
        public static void Yarn(Transform t, Color c, float s) {
            B(t, Vector3.zero, Vector3.one * s, c);
            R(t, Vector3.zero, Vector3.one * s * 0.96f, Color.Lerp(c, Color.black, 0.12f), new Vector3(45,0,0)); // facetas
            R(t, Vector3.zero, Vector3.one * s * 0.94f, Color.Lerp(c, Color.white, 0.15f), new Vector3(0,45,45));
            Color fio = Color.Lerp(c, Color.white, 0.45f); // fio do novelo
            // Each strand is 1.06 s long, so it sticks out 0.03 s past each side of the ball; at
            // 0.5 that is 0.53 long.
            R(t, Vector3.zero, new Vector3(s * 1.06f, s * 0.08f, s * 0.08f), fio, new Vector3(0,0,30));
            R(t, Vector3.zero, new Vector3(s * 0.08f, s * 1.06f, s * 0.08f), fio, new Vector3(40,0,0));
            // The loose end starts at the ball's front face (z = 0.5 s) and is tilted on two axes.
            R(t, new Vector3(0, 0, s * 0.5f), new Vector3(s * 0.05f, s * 0.05f, s * 0.5f), fio, new Vector3(20,10,0)); } // ponta

        /// <summary>
        /// Three cubes of different sizes and offsets, one rotated, give an uneven lump.
        /// </summary>
        static void Crumb(Transform t) { B(t, Vector3.zero, new Vector3(0.18f, 0.14f, 0.16f), H("e8b060"));
            R(t, new Vector3(0.04f, 0.04f, -0.02f), new Vector3(0.12f, 0.1f, 0.12f), H("f6d08a"), new Vector3(30,40,0));
            B(t, new Vector3(-0.05f, -0.03f, 0.04f), new Vector3(0.08f, 0.08f, 0.08f), H("c48a3e")); } // irregular

        /// <summary>
        /// All three discs lie flat in XZ and are stacked in Y, with the widest (0.78) lowest so it
        /// shows as an edge band.
        /// </summary>
        public static void PanLid(Transform t) { Color metal = H(""), mdark = H(""); // tampa de panela metalica vista de lado
            Disc(t, Vector3.zero, 0.74f, 0.05f, metal);                              // disco largo
            Disc(t, new Vector3(0, 0.035f, 0), 0.56f, 0.04f, Color.Lerp(metal, Color.white, 0.35f)); // anel superior
            Disc(t, new Vector3(0, -0.02f, 0), 0.78f, 0.03f, mdark);                  // sombra da borda
            B(t, new Vector3(0, 0.1f, 0), new Vector3(0.12f, 0.08f, 0.12f), H(""));    // pomo de madeira
            B(t, new Vector3(0, 0.15f, 0), new Vector3(0.2f, 0.05f, 0.08f), H(""));    // corpo alongado
            // This highlight is the only part set to glow.
            B(t, new Vector3(0.18f, 0.06f, 0.1f), new Vector3(0.1f, 0.01f, 0.03f), Color.white, true); } // reflexo voxel

        /// <summary>
        /// Discs use flatY false, so the plate stands in the XY plane with its thickness along Z.
        /// </summary>
        public static void WeightPlate(Transform t, float d) { Color black = H(""), red = H("e04848");
            Disc(t, Vector3.zero, d, 0.14f, black, false);                                  // disco de anilha
            // The ring is wider but thinner (0.1 against 0.14), so it shows only as a rim around
            // the plate's edge while the faces hide it.
            Disc(t, Vector3.zero, d * 1.04f, 0.1f, red, false);                              // anel colorido
            // The hub is 0.18 thick, 0.02 more on each side than the 0.07 half-thickness of the
            // plate, so it sticks out of both faces.
            Disc(t, Vector3.zero, d * 0.3f, 0.18f, H(""), false);                           // furo central
            // z = 0.08 puts the label just in front of the plate face at 0.07; with d = 0.85 it
            // sits at y 0.221 and is 0.204 wide.
            B(t, new Vector3(0, d * 0.26f, 0.08f), new Vector3(d * 0.24f, 0.07f, 0.01f), Color.white); } // etiqueta kg

        /// <summary>
        /// The bar runs along Z with length len, and only the plate positions follow len.
        /// </summary>
        public static void Dumbbell(Transform t, float len) { Color bar = H(""), plate = H(""), acc = H("4a8aff");
            B(t, Vector3.zero, new Vector3(0.07f, 0.07f, len), bar);                 // barra
            // The grip rings are not scaled by len: six rings at z -0.1, -0.06, -0.02, 0.02, 0.06
            // and 0.1.
            for (int i = 0; i < 6; i++) B(t, new Vector3(0, 0, -0.1f + i * 0.04f), new Vector3(0.085f, 0.085f, 0.015f), H("")); // ranhuras
            // With len 0.75 the thick plates sit at ±0.315 and the thin outer discs at ±0.375,
            // which are the bar's ends.
            foreach (float side in new[] { -1f, 1f }) { float z = side * len * 0.42f;
                B(t, new Vector3(0, 0, z), new Vector3(0.3f, 0.3f, 0.12f), plate);   // anilha grossa
                B(t, new Vector3(0, 0, z), new Vector3(0.32f, 0.32f, 0.06f), acc);   // faixa de cor
                // The colour band is wider but thinner than the thick plate, so it shows only as a
                // rim around it.
                B(t, new Vector3(0, 0, side * len * 0.5f), new Vector3(0.22f, 0.22f, 0.06f), plate); } } // disco fino externo

        /// <summary>
        /// The pan lies flat in XZ and the handle extends along -Z.
        /// </summary>
        public static void Pan(Transform t) { Color pan = H(""), inner = H(""), wood = H("");
            Disc(t, Vector3.zero, 0.62f, 0.07f, pan);                                 // face da frigideira
            Disc(t, new Vector3(0, 0.04f, 0), 0.52f, 0.02f, inner);                  // fundo interno mais escuro
            // The metal handle spans z -0.65 to -0.31.
            B(t, new Vector3(0, 0.03f, -0.48f), new Vector3(0.08f, 0.06f, 0.34f), H("")); // cabo de metal
            // The wooden grip spans -0.86 to -0.62, overlapping the metal handle by 0.03 so there
            // is no gap between them.
            B(t, new Vector3(0, 0.03f, -0.74f), new Vector3(0.1f, 0.08f, 0.24f), wood);      // pomo de madeira da ponta
            B(t, new Vector3(0.12f, 0.06f, 0.08f), new Vector3(0.12f, 0.01f, 0.04f), Color.white, true);  // reflexo
            B(t, new Vector3(-0.06f, 0.06f, 0.02f), new Vector3(0.2f, 0.02f, 0.18f), Color.white);         // oval da gema no centro
            B(t, new Vector3(-0.06f, 0.08f, 0.02f), new Vector3(0.08f, 0.03f, 0.08f), H("")); }           // gema amarela

        /// <summary>
        /// The bird faces +Z, with the head and beak at positive z and the tail at -0.3.
        /// </summary>
        public static void Pigeon(Transform t) { Color body = H(""), wing = H("5e6678"), beak = H("");
            B(t, new Vector3(0, 0, -0.04f), new Vector3(0.3f, 0.28f, 0.44f), body);  // corpo arredondado
            B(t, new Vector3(0, -0.05f, 0.02f), new Vector3(0.26f, 0.2f, 0.36f), Color.Lerp(body, Color.white, 0.2f)); // peito claro
            B(t, new Vector3(0, 0.12f, 0.2f), new Vector3(0.2f, 0.12f, 0.12f), beak); // pescoco
            B(t, new Vector3(0, 0.2f, 0.26f), new Vector3(0.18f, 0.18f, 0.18f), wing);      // cabeca
            B(t, new Vector3(0, 0.18f, 0.39f), new Vector3(0.06f, 0.05f, 0.1f), H("f0c060"));  // bico amarelo
            foreach (float side in new[] { -1f, 1f }) {
                B(t, new Vector3(side * 0.08f, 0.24f, 0.34f), new Vector3(0.04f, 0.04f, 0.02f), H(""), true); // olho
                // The side sign also flips the Z tilt: the left wing gets +25 degrees and the
                // right -25, so both droop outward.
                R(t, new Vector3(side * 0.24f, 0.08f, -0.04f), new Vector3(0.24f, 0.04f, 0.32f), wing, new Vector3(0,0,side * -25)); } // asa
            B(t, new Vector3(0, 0.02f, -0.3f), new Vector3(0.22f, 0.04f, 0.16f), wing); } // rabo

        /// <summary>
        /// s multiplies every position and size alike, which acts like scaling the whole duck;
        /// Build passes 1.
        /// </summary>
        public static void Duck(Transform t, float s) { Color body = H(""), beak = H("");
            B(t, new Vector3(0, 0, -0.04f) * s, new Vector3(0.42f, 0.3f, 0.5f) * s, body);    // corpo grande
            B(t, new Vector3(0, 0.06f, -0.24f) * s, new Vector3(0.24f, 0.18f, 0.14f) * s, Color.Lerp(body, Color.white, 0.2f)); // peito claro
            B(t, new Vector3(0, 0.28f, 0.14f) * s, new Vector3(0.28f, 0.26f, 0.26f) * s, body);              // cabeca
            B(t, new Vector3(0, 0.24f, 0.32f) * s, new Vector3(0.18f, 0.06f, 0.14f) * s, beak);               // bico
            // The eyes are placed mirrored in x on the front of the head.
            foreach (float side in new[] { -1f, 1f }) B(t, new Vector3(side * 0.08f, 0.34f, 0.26f) * s, new Vector3(0.05f, 0.06f, 0.02f) * s, H("")); } // olhos

        /// <summary>
        /// A thin slab facing +Z, with a stripe and a highlight laid on its front.
        /// </summary>
        static void CanPiece(Transform t) { Color caneca = H(""), red = H("e84848");
            B(t, Vector3.zero, new Vector3(0.38f, 0.32f, 0.06f), caneca);             // caneca em chapa
            // z = 0.035 puts the stripe just in front of the slab's 0.03 half-depth.
            B(t, new Vector3(0, 0, 0.035f), new Vector3(0.38f, 0.12f, 0.01f), red);  // logo colorido
            B(t, new Vector3(-0.1f, 0.1f, 0.035f), new Vector3(0.08f, 0.02f, 0.01f), Color.white, true); } // brilho

        public static void Heart(Transform t, Color c) { // coracao plano feito de 3 cubos
            // The square turned 45 degrees forms the lower point, and the two upright squares
            // above form the lobes. Every part glows.
            R(t, Vector3.zero, new Vector3(0.28f, 0.28f, 0.1f), c, new Vector3(0,0,45), true);
            B(t, new Vector3(-0.1f, 0.12f, 0), new Vector3(0.2f, 0.2f, 0.1f), c, true);
            B(t, new Vector3(0.1f, 0.12f, 0), new Vector3(0.2f, 0.2f, 0.1f), c, true);
            B(t, new Vector3(-0.1f, 0.16f, 0.055f), new Vector3(0.06f, 0.06f, 0.01f), Color.white, true); }

        /// <summary>
        /// A flat pad in XZ, with a strip across the +Z edge.
        /// </summary>
        static void Sachet(Transform t) { B(t, Vector3.zero, new Vector3(0.32f, 0.06f, 0.42f), H("6ac8ff")); // sachê de perfume
            B(t, new Vector3(0, 0.035f, 0.02f), new Vector3(0.2f, 0.01f, 0.14f), H(""));
            B(t, new Vector3(0, 0, 0.22f), new Vector3(0.34f, 0.07f, 0.04f), H("e8eef4")); }

        /// <summary>
        /// The sole runs along Z, and the darker layer is slightly larger so it shows around the
        /// edge.
        /// </summary>
        public static void Slipper(Transform t) { Color sole = H(""), band = H(""), heel = H("");
            B(t, Vector3.zero, new Vector3(0.32f, 0.07f, 0.72f), sole);              // sola
            B(t, new Vector3(0, -0.04f, 0), new Vector3(0.34f, 0.03f, 0.74f), heel);  // camada escura inferior
            // The two straps are angled ±30 about Y to form a V, meeting at the knot at z 0.2.
            R(t, new Vector3(-0.08f, 0.07f, 0.06f), new Vector3(0.04f, 0.04f, 0.3f), band, new Vector3(0,30,0)); // tira esq
            R(t, new Vector3(0.08f, 0.07f, 0.06f), new Vector3(0.04f, 0.04f, 0.3f), band, new Vector3(0,-30,0));  // tira dir
            B(t, new Vector3(0, 0.07f, 0.2f), new Vector3(0.05f, 0.05f, 0.05f), band); } // nó

        /// <summary>
        /// s scales the fridge uniformly; with 0.5 the body is 0.3 by 0.5 by 0.275.
        /// </summary>
        public static void MiniFridge(Transform t, float s) { Color body = H("f2f6fa"), metal = H("");
            B(t, Vector3.zero, new Vector3(0.6f, 1f, 0.55f) * s, body);              // corpo
            // Front details sit at z 0.28 to 0.29 times s, just past the body's front face at
            // 0.275 s.
            B(t, new Vector3(0, 0.18f, 0.28f) * s, new Vector3(0.56f, 0.02f, 0.02f) * s, metal); // frisa divisória
            B(t, new Vector3(0.22f, 0.32f, 0.29f) * s, new Vector3(0.04f, 0.18f, 0.04f) * s, metal); // puxador topo
            B(t, new Vector3(0.22f, -0.12f, 0.29f) * s, new Vector3(0.04f, 0.26f, 0.04f) * s, metal); // puxador baixo
            B(t, new Vector3(-0.12f, 0f, 0.29f) * s, new Vector3(0.1f, 0.1f, 0.01f) * s, H(""));   // etiqueta
            B(t, new Vector3(-0.1f, 0.3f, 0.29f) * s, new Vector3(0.12f, 0.08f, 0.01f) * s, H("6ad0ff")); } // selo sky

        /// <summary>
        /// The body's half-depth is 0.23 s, and the band lines sit at 0.235 s so they show on the
        /// front face.
        /// </summary>
        public static void Pineapple(Transform t, float s) { Color fruit = H("f0b828"), shade = H("b88010"), leaf = H("3aa84a");
            B(t, Vector3.zero, new Vector3(0.46f, 0.62f, 0.46f) * s, fruit);         // corpo voxel (sem casca escamosa)
            // The three lines sit at y -0.15, 0 and 0.15 times s, each tilted 30 degrees.
            for (int y = 0; y < 3; y++) R(t, new Vector3(0, -0.15f + y * 0.15f, 0.235f) * s, new Vector3(0.4f, 0.04f, 0.01f) * s, shade, new Vector3(0,0,30)); // linhas
            // Five leaves at 72-degree steps (0 to 288) around Y. Each is tilted 20 degrees on X
            // before the yaw is applied, so each leaf leans toward its own heading. i % 2 lightens
            // the odd leaves 15 percent toward white.
            for (int i = 0; i < 5; i++) { float a = i * 72f;
                R(t, new Vector3(0, 0.42f, 0) * s, new Vector3(0.08f, 0.36f, 0.08f) * s, Color.Lerp(leaf, Color.white, (i % 2) * 0.15f), new Vector3(20,a,0)); } // folhas
        }

        /// <summary>
        /// Stacked cubes narrow upward (0.5, 0.36, 0.18, 0.08 wide, times s) to form the teardrop.
        /// </summary>
        public static void Coxinha(Transform t, float s) { Color dough = H("d88a3a"), lite = H("f0b05a");
            B(t, new Vector3(0, -0.1f, 0) * s, new Vector3(0.5f, 0.36f, 0.5f) * s, dough);  // gota alongada
            B(t, new Vector3(0, 0.12f, 0) * s, new Vector3(0.36f, 0.24f, 0.36f) * s, dough); // corpo
            B(t, new Vector3(0, 0.3f, 0) * s, new Vector3(0.18f, 0.2f, 0.18f) * s, lite);    // escalope de frango
            B(t, new Vector3(0, 0.42f, 0) * s, new Vector3(0.08f, 0.1f, 0.08f) * s, lite);   // ponta
            B(t, new Vector3(0.12f, -0.02f, 0.25f) * s, new Vector3(0.08f, 0.04f, 0.01f) * s, H("ffe08a")); } // reflexo

        /// <summary>
        /// Two glowing squares in the XY plane, one turned 45 degrees, overlap to give eight
        /// points.
        /// </summary>
        public static void Star(Transform t, Color c) {
            R(t, Vector3.zero, new Vector3(0.36f, 0.36f, 0.08f), c, new Vector3(0,0,0), true);      // quadrado
            R(t, Vector3.zero, new Vector3(0.36f, 0.36f, 0.08f), c, new Vector3(0,0,45), true);     // quadrado girado = estrela 8p
            B(t, new Vector3(0, 0, 0.045f), new Vector3(0.14f, 0.14f, 0.01f), Color.white, true); } // brilho central

        /// <summary>
        /// A glowing square and a glowing diamond overlap into a rounded face, with eyes and a
        /// mouth in front at z 0.06.
        /// </summary>
        static void Emoji(Transform t) { Color y = H("");
            B(t, Vector3.zero, new Vector3(0.42f, 0.42f, 0.1f), y, true);           // carinha
            R(t, Vector3.zero, new Vector3(0.4f, 0.4f, 0.09f), y, new Vector3(0,0,45), true); // diamante
            foreach (float side in new[] { -1f, 1f }) B(t, new Vector3(side * 0.08f, 0.06f, 0.06f), new Vector3(0.05f, 0.08f, 0.01f), H("")); // olhos
            B(t, new Vector3(0, -0.08f, 0.06f), new Vector3(0.16f, 0.04f, 0.01f), H("")); } // sorriso

        /// <summary>
        /// Three flat discs stacked in Y: the widest at the bottom, the 0.92 d edge highest and
        /// thinnest, and the 0.7 d centre between them.
        /// </summary>
        public static void DishPlate(Transform t, float d) { Color menu = H("e0e4ea");
            Disc(t, Vector3.zero, d, 0.04f, H(""));                                        // aro
            Disc(t, new Vector3(0, 0.02f, 0), d * 0.7f, 0.02f, menu);                     // cardápio interno
            Disc(t, new Vector3(0, 0.03f, 0), d * 0.92f, 0.01f, H(""));                   // borda fina
            B(t, new Vector3(0.05f, 0.05f, 0), new Vector3(0.16f, 0.04f, 0.1f), H("a86a3a")); } // cartão pincelado

        /// <summary>
        /// The tube stands upright and the foot extends toward +Z. The colour c drives the tube,
        /// the heel and a lighter toe.
        /// </summary>
        public static void Sock(Transform t, Color c) {
            B(t, new Vector3(0, 0.12f, 0), new Vector3(0.2f, 0.4f, 0.2f), c);        // tubo
            B(t, new Vector3(0, -0.1f, 0.1f), new Vector3(0.2f, 0.16f, 0.36f), c);   // calcanhar
            B(t, new Vector3(0, 0.3f, 0), new Vector3(0.22f, 0.06f, 0.22f), Color.white); // bainha branca
            B(t, new Vector3(0, -0.1f, 0.28f), new Vector3(0.21f, 0.15f, 0.04f), Color.Lerp(c, Color.white, 0.5f)); } // ponta clara

        /// <summary>
        /// s is the cube's edge, and the core at 0.8 s lies fully inside it.
        /// </summary>
        public static void IceCube(Transform t, float s) { Color ice = H("bfeaff");
            B(t, Vector3.zero, Vector3.one * s, ice, true);
            B(t, Vector3.zero, Vector3.one * s * 0.8f, H(""), true);                  // miolo translúcido
            // z = 0.51 s puts the highlight just in front of the face at 0.5 s. Its 0.01 thickness
            // does not scale with s.
            B(t, new Vector3(-s * 0.25f, s * 0.3f, s * 0.51f), new Vector3(s * 0.3f, s * 0.12f, 0.01f), Color.white, true); }

        /// <summary>
        /// The stick spans y -0.25 to -0.07, below the ice part, which starts at -0.08.
        /// </summary>
        public static void Popsicle(Transform t) { B(t, new Vector3(0, 0.12f, 0), new Vector3(0.24f, 0.4f, 0.1f), H(""));       // picolé
            B(t, new Vector3(0, 0.28f, 0), new Vector3(0.24f, 0.1f, 0.1f), H(""));
            B(t, new Vector3(0, -0.16f, 0), new Vector3(0.05f, 0.18f, 0.04f), H("e8c48a")); // palito
            B(t, new Vector3(-0.06f, 0.16f, 0.055f), new Vector3(0.04f, 0.14f, 0.01f), Color.white); } // reflexo

        /// <summary>
        /// A glowing cube with a second cube turned on two axes, giving many facets.
        /// </summary>
        static void SoapBubble(Transform t) { B(t, Vector3.zero, Vector3.one * 0.36f, H("bfe8ff"), true);        // bolha
            // Turned 45 on X and Y, this cube's corners reach about 0.29 from the centre, so they
            // stick out past the 0.18 faces of the outer cube.
            R(t, Vector3.zero, Vector3.one * 0.34f, H(""), new Vector3(45,45,0), true);
            B(t, new Vector3(-0.08f, 0.1f, 0.18f), new Vector3(0.08f, 0.08f, 0.01f), Color.white, true); } // brilho

        /// <summary>
        /// A square slice in the XY plane, with a lighter centre and a top crust.
        /// </summary>
        static void Toast(Transform t) { B(t, Vector3.zero, new Vector3(0.3f, 0.3f, 0.08f), H("d89a4a"));        // casca
            // The centre slab is thicker by 0.005 and shifted 0.005 forward, so its front face
            // (0.0475) is in front of the crust (0.04) while its back stays inside.
            B(t, new Vector3(0, 0, 0.005f), new Vector3(0.24f, 0.24f, 0.085f), H("f0c27a")); // miolo
            // The top crust spans y 0.14 to 0.2, reaching past the slice's top edge at 0.15.
            B(t, new Vector3(0, 0.17f, 0), new Vector3(0.2f, 0.06f, 0.08f), H("d89a4a")); }  // crosta

        /// <summary>
        /// A brick body with a lighter strip on top.
        /// </summary>
        public static void Brick(Transform t) { B(t, Vector3.zero, new Vector3(0.5f, 0.24f, 0.26f), H("c4583a"));
            // The strip spans y 0.12 to 0.13, starting exactly at the brick's top face, and is
            // inset 0.02 on each side.
            B(t, new Vector3(0, 0.125f, 0), new Vector3(0.46f, 0.01f, 0.22f), H("d87a5a")); }
    }
}
