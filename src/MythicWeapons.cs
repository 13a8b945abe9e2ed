using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Miticas de combate, guardadas por [set][tipo]. Cada molde recibe la paleta y dibuja una
    /// pieza propia. Para añadir un arma: un Register() abajo y su función privada.
    /// </summary>
    public static class MythicWeapons
    {
        public delegate void Builder(Transform root, MythicSets.Pal p, bool offhand);

        static readonly Dictionary<string, Dictionary<int, Builder>> models = new Dictionary<string, Dictionary<int, Builder>>();
        static readonly float[] Sd = MythicKit.Sides;

        static MythicWeapons()
        {
            Register("mythic_blood", 0, KatanaBlood);
            Register("mythic_dark", 0, KatanaDark);
            Register("mythic_blood", 8, GreatswordBlood);
            Register("mythic_dark", 8, GreatswordDark);
        }

        public static void Register(string set, int model, Builder b)
        {
            Dictionary<int, Builder> d;
            // The inner table for a set is created on first use. Registering the same set and
            // model again replaces the earlier builder.
            if (!models.TryGetValue(set, out d)) models[set] = d = new Dictionary<int, Builder>();
            d[model] = b;
        }

        /// <summary>Modelo de cada tipo. La guja y la espada comparten el mismo.</summary>
        public static int ModelKey(int weaponType)
        {
            // Weapon type 21 is forced onto model 8, the same key as the greatsword builders.
            // Every other type uses its stance id as the key.
            return weaponType == 21 ? 8 : Jobs.StanceId(weaponType);
        }

        static Builder Find(string set, int weaponType)
        {
            Dictionary<int, Builder> d;
            // A null or empty set, or one with no registered builders, finds nothing, so Has is
            // false for it.
            if (string.IsNullOrEmpty(set) || !models.TryGetValue(set, out d)) return null;
            Builder b;
            return d.TryGetValue(ModelKey(weaponType), out b) ? b : null;
        }

        public static bool Has(Item it)
        {
            // The mythic look applies only to weapons of a known set that carry no custom design
            // and have a registered builder for their model key.
            return it != null && it.type == ItemType.Weapon && MythicSets.IsSet(it.set)
                && string.IsNullOrEmpty(it.design) && Find(it.set, it.weaponType) != null;
        }

        /// <summary>
        /// Returns false before touching the socket when the item has no mythic model or the socket
        /// can't take it. Once past the checks it always returns true, even if the builder throws
        /// partway through.
        /// </summary>
        public static bool Replace(Transform socket, Item it)
        {
            if (socket == null || !Has(it)) return false;
            // A socket whose name ends in "L" is the off-hand slot. Only dual-wield weapon types
            // may draw there, and the flag reaches the builder as offhand.
            bool left = socket.name.EndsWith("L");
            if (left && !WeaponRegistry.DualWield(it.weaponType)) return false;
            Builder build = Find(it.set, it.weaponType);

            // This walks backwards because each child is unparented inside the loop, which shifts
            // the indices of the ones after it.
            for (int i = socket.childCount - 1; i >= 0; i--)
            {
                GameObject c = socket.GetChild(i).gameObject;
                // Unity's Object.Destroy only runs at the end of the frame. Hiding and unparenting
                // first keeps the old model from showing or being counted under the socket beside
                // the new pivot this frame.
                c.SetActive(false);
                c.transform.SetParent(null, false);
                Object.Destroy(c);
            }

            MythicSets.Pal p = MythicSets.Get(it.set);
            // The MythicKit helpers read the shared MythicKit.pal. It is set to this set's palette
            // for the build and put back in finally, so a throwing builder can't leak its palette
            // into later calls.
            MythicSets.Pal saved = MythicKit.pal;
            MythicKit.pal = p;
            Transform root = VoxelFactory.Pivot(socket, Vector3.zero, "Mitico");
            // A builder exception is only logged. Whatever pieces were already made stay under the
            // pivot.
            try { build(root, p, left); }
            catch (System.Exception e) { Debug.LogWarning("[Quarovia] arma mítica: " + e.Message); }
            finally { MythicKit.pal = saved; }
            return true;
        }

        // -------------------------- PRIMITIVAS --------------------------

        static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }

        static GameObject Q(Transform t, Vector3 pos, Vector3 size, Color c, MK k)
        {
            return MythicKit.Q(t, pos, size, c, k);
        }

        static GameObject Q(Transform t, Vector3 pos, Vector3 size, Color c, MK k, Vector3 euler)
        {
            return MythicKit.Q(t, pos, size, c, k, euler);
        }

        /// <summary>Una venilla: bloque alargado del color de aura entre dos puntos.</summary>
        static GameObject Seg(Transform t, Vector3 a, Vector3 b, float thick, float wide, Color c, MK k)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            // Two points closer than 0.0001 give no direction, so no block is made and null is
            // returned. Callers ignore the result.
            if (len < 0.0001f) return null;
            Vector3 dir = d / len;
            // The block is made longer by half its width so neighbouring segments of a vein
            // overlap at the joints and leave no gap. For example, a 0.10 segment with wide 0.008
            // becomes 0.104 long.
            GameObject g = MythicKit.Q(t, (a + b) * 0.5f, new Vector3(thick, wide, len + wide * 0.5f), c, k);
            // LookRotation can't use an up vector parallel to the direction. For nearly vertical
            // segments (|dir.y| > 0.98) forward is used as the up hint instead.
            g.transform.localRotation = Quaternion.LookRotation(dir,
                Mathf.Abs(dir.y) > 0.98f ? Vector3.forward : Vector3.up);
            return g;
        }

        /// <summary>Vilanos hechos de varios trozos cortos para seguir la curva.</summary>
        static void Vein(Transform t, float x, Vector2[] pts, float thick, float wide, Color c, MK k)
        {
            // The points are (y, z) pairs on the plane at the given x. A vein with fewer than two
            // points draws nothing, and n points draw n-1 segments.
            for (int i = 0; i + 1 < pts.Length; i++)
                Seg(t, V(x, pts[i].x, pts[i].y), V(x, pts[i + 1].x, pts[i + 1].y), thick, wide, c, k);
        }

        /// <summary>
        /// P takes (y, z), not (x, y). Vein supplies the x.
        /// </summary>
        static Vector2 P(float y, float z) { return new Vector2(y, z); }

        // =====================================================================
        // KATANA — SANGRE ANTIGUA
        // Hoja de sangre coagulada acerada: un único filo ancho y recto, con una
        // caída brusca detrás. Cruza el mango, la cruz y se adelgaza hasta una
        // punta afilada.
        // =====================================================================

        static void KatanaBlood(Transform s, MythicSets.Pal p, bool off)
        {
            KatanaHilt(s, p, false);
            Q(s, V(0f, 0f, 0.085f), V(0.165f, 0.165f, 0.03f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(s, V(0f, 0f, 0.085f), V(0.135f, 0.135f, 0.038f), p.plate, MK.Plate, V(0f, 0f, 45f));
            // Four spikes at 0, 90, 180 and 270 degrees around the blade axis, each pushed 0.10
            // out from the guard centre at z 0.085.
            for (int i = 0; i < 4; i++)
            {
                Vector3 d = Quaternion.Euler(0f, 0f, i * 90f) * Vector3.up;
                MythicKit.Spike(s, V(0f, 0f, 0.085f) + d * 0.10f, V(0f, 0f, i * 90f),
                                0.075f, 0.035f, p.trim, MK.Trim, 2, p.plateHi, MK.Plate);
            }
            // Dos piquituertas mirando adelante, más afiladas que los brazos de la cruz.
            foreach (float sd in Sd) Q(s, V(sd * 0.048f, 0f, 0.104f), V(0.024f, 0.024f, 0.012f), p.glow, MK.Hot, V(0f, 0f, 45f));

            // Empuñadura cubierta de sangre seca y la pomada.
            Q(s, V(0f, 0f, 0.13f), V(0.054f, 0.104f, 0.06f), p.trim, MK.Trim);

            // Hoja: un filo ancho y recto, de punta a punta. Ancho 0.038, canto 0.034:
            // pasa de largo el guardamanos (0.165, Z entre 0.03 y 0.14) para que no se
            // vea atravesarlo; sobresale unos 2 cm por cada lado. Su mitad superior
            // queda a ras de la guarda, así el conjunto pesa hacia la punta.
            Q(s, V(0f, -0.03f, 0.62f), V(0.044f, 0.034f, 0.94f), p.plateDk, MK.Dark);          // caída dura
            Q(s, V(0f, 0.005f, 0.62f), V(0.036f, 0.062f, 0.96f), p.blade, MK.Blade);
            Q(s, V(0f, 0.034f, 0.61f), V(0.030f, 0.008f, 0.92f), p.trimDk, MK.Trim);          // lomo de puro metal
            Q(s, V(0f, 0.043f, 0.61f), V(0.024f, 0.014f, 0.92f), p.trim, MK.Trim);            // cordón encima del lomo

            // Acanaladura de sangre: una línea vertical ondulada con cuentas de luz,
            // dibujada EN EL RELIEVE (varios trozos con guiones a cada lado), no
            // dos líneas sueltas. Las coordenadas son la media anchura, así que no
            // hay que reescribirlas si el blade se ensancha.
            Vector2[] line = new Vector2[] {
                P(-0.012f, 0.20f), P( 0.004f, 0.30f), P(-0.010f, 0.40f), P( 0.006f, 0.52f),
                P(-0.008f, 0.63f), P( 0.006f, 0.75f), P(-0.006f, 0.86f), P( 0.004f, 0.97f),
                P(-0.002f, 1.06f)
            };
            // Each entry of Sd mirrors the grooves and beads onto one face of the blade, at x = sd
            // * 0.0195.
            foreach (float sd in Sd)
            {
                float x = sd * 0.0195f;
                Vein(s, x, line, 0.004f, 0.008f, p.glow, MK.Glow);
                // guiones de lado, con cuenta de luz donde se cuelga
                Vein(s, x, new Vector2[] { P(0.004f, 0.30f), P(0.022f, 0.36f), P(0.030f, 0.42f) }, 0.004f, 0.006f, p.glow, MK.Glow);
                Vein(s, x, new Vector2[] { P(0.006f, 0.52f), P(0.024f, 0.57f) }, 0.004f, 0.006f, p.glow, MK.Glow);
                Vein(s, x, new Vector2[] { P(-0.008f, 0.63f), P(-0.022f, 0.70f) }, 0.004f, 0.006f, p.glow, MK.Glow);
                Vein(s, x, new Vector2[] { P(0.006f, 0.75f), P(0.026f, 0.82f), P(0.030f, 0.88f) }, 0.004f, 0.006f, p.glow, MK.Glow);
                // The bead heights pick the y of the groove line near each z. At 0.40 it is -0.01,
                // at 0.75 it is 0.006, and at 0.97 it is 0.004, so each bead sits on the line.
                foreach (float u in new float[] { 0.40f, 0.75f, 0.97f })
                    Q(s, V(sd * 0.0205f, u < 0.5f ? -0.01f : (u < 0.9f ? 0.006f : 0.004f), u), V(0.004f, 0.016f, 0.016f), p.hot, MK.Hot, V(45f, 0f, 0f));
            }
            // Punta recta y afilada: dos bloques estrechando, sin curva ni garfio.
            Q(s, V(0f, 0.002f, 1.11f), V(0.034f, 0.052f, 0.06f), p.blade, MK.Blade);
            Q(s, V(0f, 0.016f, 1.15f), V(0.028f, 0.032f, 0.04f), p.blade, MK.Blade);
            // Brasa en la punta, como las del guardamanos pero en plano.
            Seg(s, V(0f, 0.043f, 1.07f), V(0f, 0.024f, 1.17f), 0.022f, 0.013f, p.trim, MK.Trim);
            Q(s, V(0f, 0.022f, 1.178f), V(0.018f, 0.018f, 0.018f), p.hot, MK.Hot, V(45f, 0f, 0f));
            // The aura box is given by centre and size, roughly covering the blade from z 0.23 to
            // 1.09.
            MythicAura.AttachWeapon(s, p, V(0f, 0.01f, 0.66f), V(0.05f, 0.08f, 0.86f));
        }

        // =====================================================================
        static void KatanaDark(Transform s, MythicSets.Pal p, bool off)
        {
            KatanaHilt(s, p, true);
            Q(s, V(0f, 0f, 0.085f), V(0.13f, 0.13f, 0.036f), p.plate, MK.Plate, V(0f, 0f, 45f));
            Q(s, V(0f, 0f, 0.085f), V(0.1f, 0.1f, 0.04f), p.plateHi, MK.Plate);
            // Six spikes 60 degrees apart, offset by 15 degrees. Even indices are longer (0.090)
            // and use plate, odd ones are shorter (0.060) and use plateHi.
            for (int i = 0; i < 6; i++)
            {
                Vector3 d = Quaternion.Euler(0f, 0f, i * 60f + 15f) * Vector3.up;
                MythicKit.Spike(s, V(0f, 0f, 0.085f) + d * 0.06f, V(0f, 0f, i * 60f + 15f),
                                i % 2 == 0 ? 0.090f : 0.060f, 0.034f, i % 2 == 0 ? p.plate : p.plateHi, MK.Plate, 2, null, MK.Trim);
            }
            foreach (float sd in Sd) Q(s, V(sd * 0.046f, 0f, 0.105f), V(0.020f, 0.020f, 0.012f), p.hot, MK.Hot, V(0f, 0f, 45f));

            // Empuñadura negra con cordón tono sobre tono y pomo de luz.
            Q(s, V(0f, 0f, 0.13f), V(0.054f, 0.104f, 0.06f), p.trim, MK.Trim);

            // Hoja de tinta: filo recto, ancho y de punta a punta, con caída dura
            // detrás (ancho 0.038, canto 0.034, para pasar el guardamanos).
            Q(s, V(0f, -0.03f, 0.62f), V(0.044f, 0.034f, 0.94f), p.plateHi, MK.Dark);          // caída dura
            Q(s, V(0f, 0.005f, 0.62f), V(0.036f, 0.062f, 0.96f), p.blade, MK.Blade);
            Q(s, V(0f, 0.038f, 0.61f), V(0.026f, 0.014f, 0.92f), p.trim, MK.Trim);            // cordón encima del lomo
            Q(s, V(0f, 0.047f, 0.61f), V(0.016f, 0.006f, 0.90f), p.hot, MK.Hot);              // línea de luz
            // Dos vilanos que se alejan uno del otro a lo largo de la hoja: hasta el
            // canto y por fuera de él. Cada tramo entra un pelín dentro de la hoja.
            Vector2[] vA = new Vector2[] {
                P(-0.014f, 0.19f), P( 0.002f, 0.27f), P(-0.008f, 0.33f), P( 0.012f, 0.44f),
                P(-0.004f, 0.52f), P( 0.010f, 0.60f), P(-0.012f, 0.71f), P( 0.004f, 0.80f),
                P(-0.006f, 0.90f), P( 0.008f, 1.00f), P( 0.000f, 1.07f)
            };
            Vector2[] vB = new Vector2[] {
                P(-0.010f, 0.20f), P( 0.008f, 0.29f), P(-0.012f, 0.38f), P( 0.006f, 0.47f),
                P(-0.006f, 0.58f), P( 0.012f, 0.66f), P(-0.008f, 0.77f), P( 0.008f, 0.86f),
                P(-0.010f, 0.95f), P( 0.004f, 1.05f)
            };
            foreach (float sd in Sd)
            {
                float x = sd * 0.0195f;
                // The positive side draws vA and its branches, the other side vB, so the two faces
                // don't mirror each other exactly.
                bool pA = sd > 0f;
                Vein(s, x, pA ? vA : vB, 0.004f, 0.007f, p.glow, MK.Glow);
                Vein(s, x, pA
                    ? new Vector2[] { P(0.012f, 0.44f), P(0.028f, 0.48f), P(0.024f, 0.53f) }
                    : new Vector2[] { P(0.006f, 0.47f), P(0.026f, 0.52f) }, 0.004f, 0.005f, p.glow, MK.Glow);
                Vein(s, x, pA
                    ? new Vector2[] { P(-0.012f, 0.71f), P(-0.022f, 0.76f) }
                    : new Vector2[] { P(-0.008f, 0.77f), P(-0.022f, 0.80f), P(-0.020f, 0.85f) }, 0.004f, 0.005f, p.glow, MK.Glow);
                Vein(s, x, pA
                    ? new Vector2[] { P(0.010f, 0.60f), P(0.030f, 0.64f) }
                    : new Vector2[] { P(0.012f, 0.66f), P(0.030f, 0.70f) }, 0.004f, 0.005f, p.glow, MK.Glow);
            }
            // Punta de tinta recta y afilada: dos bloques estrechando.
            Q(s, V(0f, 0.002f, 1.11f), V(0.034f, 0.052f, 0.06f), p.blade, MK.Blade);
            Q(s, V(0f, 0.016f, 1.15f), V(0.028f, 0.032f, 0.04f), p.blade, MK.Blade);
            Seg(s, V(0f, 0.047f, 1.07f), V(0f, 0.024f, 1.17f), 0.016f, 0.008f, p.hot, MK.Hot);
            Q(s, V(0f, 0.022f, 1.178f), V(0.018f, 0.018f, 0.018f), p.hot, MK.Hot, V(45f, 0f, 0f));
            MythicAura.AttachWeapon(s, p, V(0f, 0.01f, 0.66f), V(0.05f, 0.08f, 0.86f));
        }

        /// <summary>
        /// The dark flag only swaps colours and materials. Both katanas share the same hilt shape.
        /// </summary>
        static void KatanaHilt(Transform s, MythicSets.Pal p, bool dark)
        {
            Q(s, V(0f, 0f, -0.08f), V(0.072f, 0.072f, 0.30f), p.under, MK.Under);
            for (int i = 0; i < 4; i++)
            {
                // Four wrap rings, 0.072 apart, from z -0.19 up to 0.026, each with a diamond stud
                // per side set half a step above it.
                float z = -0.19f + i * 0.072f;
                Q(s, V(0f, 0f, z), V(0.078f, 0.078f, 0.014f), dark ? p.trimDk : p.leather, MK.Under);
                foreach (float sd in Sd)
                    Q(s, V(sd * 0.038f, 0f, z + 0.036f), V(0.006f, 0.036f, 0.036f), p.trim, MK.Trim, V(45f, 0f, 0f));
            }
            Q(s, V(0f, 0f, 0.045f), V(0.086f, 0.086f, 0.03f), p.trim, MK.Trim);

            Q(s, V(0f, 0f, -0.245f), V(0.09f, 0.09f, 0.04f), dark ? p.plate : p.trim, dark ? MK.Plate : MK.Trim);
            Q(s, V(0f, 0f, -0.272f), V(0.062f, 0.062f, 0.02f), dark ? p.trim : p.plate, dark ? MK.Trim : MK.Plate);
            Q(s, V(0f, 0f, -0.285f), V(0.03f, 0.03f, 0.012f), dark ? p.hot : p.glow, MK.Hot);

            Color cdk = dark ? p.accentDk : p.clothDk, clo = dark ? p.accent : p.cloth;
            Q(s, V(0f, -0.045f, -0.27f), V(0.016f, 0.060f, 0.016f), cdk, MK.Cloth);
            Q(s, V(0f, -0.088f, -0.27f), V(0.034f, 0.034f, 0.034f), clo, MK.Cloth, V(0f, 45f, 0f));
            Q(s, V(0f, -0.118f, -0.27f), V(0.020f, 0.030f, 0.020f), dark ? p.accent : p.glow, dark ? MK.Cloth : MK.Glow);
        }

        // =====================================================================
        static void GreatswordBlood(Transform s, MythicSets.Pal p, bool off)
        {
            // Mango aligerado con los extremos sangrientos.
            Q(s, V(0f, 0f, -0.22f), V(0.085f, 0.085f, 0.62f), p.under, MK.Under);
            // Six grip bands 0.09 apart from z -0.47. They alternate trim and leather and each is
            // twisted a further 15 degrees.
            for (int i = 0; i < 6; i++)
                Q(s, V(0f, 0f, -0.47f + i * 0.09f), V(0.096f, 0.096f, 0.03f), i % 2 == 0 ? p.trim : p.leather, i % 2 == 0 ? MK.Trim : MK.Leather, V(0f, 0f, i * 15f));
            Q(s, V(0f, 0f, -0.58f), V(0.13f, 0.13f, 0.08f), p.trim, MK.Trim, V(0f, 0f, 45f));
            Q(s, V(0f, 0f, -0.58f), V(0.07f, 0.17f, 0.05f), p.plate, MK.Plate);
            foreach (float sd in Sd)
                Q(s, V(sd * 0.048f, 0f, -0.58f), V(0.012f, 0.045f, 0.045f), p.glow, MK.Hot, V(45f, 0f, 0f));

            // Pomo afilado.
            MythicKit.Spike(s, V(0f, 0f, -0.62f), V(-90f, 0f, 0f), 0.14f, 0.070f, p.trim, MK.Trim, 3, p.plateHi, MK.Plate);

            // Guardamanos de tres brazos AFILADOS: los puntos lo son de verdad,
            // no son bloques cuadrados (que se veían romos al girar la espada).
            Q(s, V(0f, 0f, 0.12f), V(0.17f, 0.24f, 0.16f), p.plate, MK.Plate);
            Q(s, V(0f, 0f, 0.12f), V(0.186f, 0.15f, 0.1f), p.trim, MK.Trim);
            foreach (float sd in Sd)
            {
                Q(s, V(sd * 0.094f, 0f, 0.12f), V(0.012f, 0.075f, 0.075f), p.trim, MK.Trim, V(45f, 0f, 0f));
                Q(s, V(sd * 0.100f, 0f, 0.12f), V(0.010f, 0.042f, 0.042f), p.glow, MK.Hot, V(45f, 0f, 0f));
            }
            foreach (float sd in Sd)
            {
                Q(s, V(0f, sd * 0.20f, 0.11f), V(0.12f, 0.18f, 0.10f), p.trim, MK.Trim, V(-sd * 12f, 0f, 0f));
                Q(s, V(0f, sd * 0.20f, 0.11f), V(0.126f, 0.1f, 0.06f), p.plate, MK.Plate, V(-sd * 12f, 0f, 0f));
                Q(s, V(0f, sd * 0.30f, 0.165f), V(0.10f, 0.09f, 0.12f), p.trim, MK.Trim, V(-sd * 35f, 0f, 0f));
                MythicKit.Spike(s, V(0f, sd * 0.33f, 0.21f), V(sd > 0f ? 40f : 140f, 0f, 0f), 0.22f, 0.080f, p.trim, MK.Trim, 3, p.plateHi, MK.Plate);
                MythicKit.Spike(s, V(0f, sd * 0.29f, 0.09f), V(sd > 0f ? -40f : -140f, 0f, 0f), 0.10f, 0.060f, p.trimDk, MK.Trim, 2, null, MK.Trim);
            }

            // Hoja de sangre coagulada acerada, recta, de arista a arista, con un
            // filo a cada lado. Cabeza prismática, sin escamas ni cuernos.
            Q(s, V(0f, 0f, 0.34f), V(0.12f, 0.34f, 0.26f), p.plateDk, MK.Dark);
            foreach (float sd in Sd)
            {
                Q(s, V(sd * 0.062f, 0f, 0.34f), V(0.008f, 0.28f, 0.20f), p.trim, MK.Trim);
                Q(s, V(sd * 0.066f, 0f, 0.34f), V(0.006f, 0.24f, 0.16f), p.plate, MK.Plate);
                Q(s, V(sd * 0.070f, 0f, 0.34f), V(0.004f, 0.06f, 0.06f), p.glow, MK.Glow, V(45f, 0f, 0f));
            }

            Q(s, V(0f, 0f, 1.30f), V(0.10f, 0.42f, 1.84f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 1.22f), V(0.112f, 0.15f, 1.60f), p.bladeDk, MK.Blade); // falso filo prismático

            // Bandas de bronce escalonadas que marcan la arista de arriba a abajo.
            foreach (float sd in Sd)
            {
                Q(s, V(0f, sd * 0.196f, 1.30f), V(0.108f, 0.016f, 1.78f), p.trimDk, MK.Trim);
                Q(s, V(0f, sd * 0.226f, 1.30f), V(0.066f, 0.042f, 1.82f), p.trim, MK.Trim);
                // The positive side gets three studs and the other side two at the midpoints
                // between them, so the studs alternate down the two edges.
                foreach (float z in (sd > 0f ? new float[] { 0.78f, 1.30f, 1.82f } : new float[] { 1.04f, 1.56f }))
                {
                    Q(s, V(0f, sd * 0.252f, z), V(0.058f, 0.060f, 0.06f), p.trim, MK.Trim, V(45f, 0f, 0f));
                    Q(s, V(0f, sd * 0.236f, z + 0.07f), V(0.07f, 0.03f, 0.05f), p.bladeDk, MK.Blade);
                }
            }

            // ---- VENAS DE SANGRE: un zigzag por cara con ramas alternas ----
            // Las ramas pares llevan un guion hacia atrás; tres cuentas de luz.
            Vector2[] grand = new Vector2[] {
                P(0.000f, 0.48f), P(0.035f, 0.66f), P(-0.030f, 0.86f), P(0.030f, 1.06f),
                P(-0.035f, 1.26f), P(0.025f, 1.46f), P(-0.030f, 1.66f), P(0.020f, 1.86f),
                P(-0.010f, 2.04f), P(0.000f, 2.16f)
            };
            foreach (float sd in Sd)
            {
                float x = sd * 0.056f;
                Vein(s, x, grand, 0.014f, 0.018f, p.glow, MK.Glow);
                // Branches start on the second point and stop three before the end: with 10 points
                // that is indices 1 to 7, which keeps them off the base and the tip. The branch
                // side flips with the index, and even ones add a short backward spur.
                for (int i = 1; i < grand.Length - 2; i++)
                {
                    float lado = i % 2 == 1 ? 1f : -1f;
                    Vector2 c = grand[i];
                    // Worked example for i = 1, point (0.035, 0.66): t1 = (0.145, 0.77) and t2 =
                    // (0.195, 0.85).
                    Vector2 t1 = P(c.x + lado * 0.11f, c.y + 0.11f);
                    Vector2 t2 = P(t1.x + lado * 0.05f, t1.y + 0.08f);
                    Vein(s, x, new Vector2[] { c, t1, t2 }, 0.014f, 0.011f, p.glow, MK.Glow);
                    if (i % 2 == 0)
                        Vein(s, x, new Vector2[] { t1, P(t1.x + lado * 0.02f, t1.y - 0.06f) }, 0.014f, 0.008f, p.glow, MK.Glow);
                }
                // Indices 2, 4 and 6 must stay inside grand. Shortening the array below 7 points
                // would throw here.
                foreach (int i in new int[] { 2, 4, 6 })
                    Q(s, V(sd * 0.063f, grand[i].x, grand[i].y), V(0.006f, 0.034f, 0.034f), p.hot, MK.Hot, V(45f, 0f, 0f));
                // For each face, both entries of Sd draw a mirrored trim arc at the base of the
                // channel.
                foreach (float st in Sd)
                    Vein(s, sd * 0.056f, new Vector2[] { P(st * 0.05f, 0.48f), P(st * 0.15f, 0.60f), P(st * 0.13f, 0.74f), P(st * 0.08f, 0.80f) }, 0.014f, 0.014f, p.trim, MK.Trim); // puente del canal
            }

            // ---- PUNTA: triángulo LONGITUDINAL partido y una veta ----
            Q(s, V(0f, 0f, 2.30f), V(0.095f, 0.34f, 0.16f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 2.42f), V(0.085f, 0.22f, 0.10f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 2.50f), V(0.075f, 0.11f, 0.07f), p.blade, MK.Blade);
            foreach (float sd in Sd)
            {
                // Hueco triangular: de lado liso a lado liso.
                Seg(s, V(0f, sd * 0.226f, 2.20f), V(0f, sd * 0.040f, 2.56f), 0.060f, 0.036f, p.trim, MK.Trim);
            }
            Q(s, V(0f, 0f, 2.57f), V(0.05f, 0.05f, 0.05f), p.trim, MK.Trim, V(45f, 0f, 0f));
            // This is a single spike on the negative side only, which breaks the symmetry of the
            // blade on purpose.
            MythicKit.Spike(s, V(0f, -0.24f, 1.96f), V(-140f, 0f, 0f), 0.15f, 0.07f, p.trim, MK.Trim, 3, null, MK.Trim);
            // The aura box covers the greatsword blade from about z 0.45 to 2.25.
            MythicAura.AttachWeapon(s, p, V(0f, 0f, 1.35f), V(0.14f, 0.46f, 1.80f));
        }

        // =====================================================================
        static void GreatswordDark(Transform s, MythicSets.Pal p, bool off)
        {
            // Mango suavizado con bandas de hierro.
            Q(s, V(0f, 0f, -0.22f), V(0.085f, 0.085f, 0.62f), p.under, MK.Under);
            // Five iron bands 0.10 apart from z -0.45 to -0.05, all turned 45 degrees.
            for (int i = 0; i < 5; i++)
                Q(s, V(0f, 0f, -0.45f + i * 0.10f), V(0.094f, 0.094f, 0.03f), p.trimDk, MK.Trim, V(0f, 0f, 45f));
            foreach (float z in new float[] { -0.40f, -0.10f })
                Q(s, V(0f, 0f, z), V(0.090f, 0.090f, 0.012f), p.glow, MK.Glow);

            Q(s, V(0f, 0f, -0.58f), V(0.12f, 0.12f, 0.08f), p.plate, MK.Plate);
            Q(s, V(0f, 0f, -0.58f), V(0.13f, 0.13f, 0.03f), p.plateHi, MK.Plate, V(0f, 0f, 45f));
            foreach (float sd in Sd) Q(s, V(sd * 0.062f, 0f, -0.58f), V(0.008f, 0.040f, 0.04f), p.hot, MK.Hot, V(45f, 0f, 0f));
            // Pomo con picos y una espina al frente.
            MythicKit.Spike(s, V(0f, 0f, -0.62f), V(-90f, 0f, 0f), 0.16f, 0.070f, p.plate, MK.Plate, 3, p.plateHi, MK.Plate);
            foreach (float sd in Sd)
                MythicKit.Spike(s, V(0f, sd * 0.05f, -0.6f), V(sd > 0f ? -50f : -130f, 0f, 0f), 0.09f, 0.045f, p.plateHi, MK.Plate, 2, null, MK.Trim);


            // Guardamanos de tres brazos AFILADOS, como los puntos de la guarda.
            Q(s, V(0f, 0f, 0.12f), V(0.17f, 0.22f, 0.16f), p.plate, MK.Plate);
            Q(s, V(0f, 0f, 0.12f), V(0.182f, 0.12f, 0.10f), p.plateHi, MK.Plate);
            foreach (float sd in Sd)
            {
                Q(s, V(sd * 0.092f, 0f, 0.12f), V(0.010f, 0.07f, 0.07f), p.trim, MK.Trim, V(45f, 0f, 0f));
                Q(s, V(sd * 0.098f, 0f, 0.12f), V(0.010f, 0.040f, 0.04f), p.hot, MK.Hot, V(45f, 0f, 0f));
            }
            foreach (float sd in Sd)
            {
                Q(s, V(0f, sd * 0.20f, 0.12f), V(0.11f, 0.2f, 0.09f), p.plate, MK.Plate, V(-sd * 10f, 0f, 0f));
                // Two thin glow lines run along each guard arm, one on each face at x = ±0.057
                // times each Sd entry.
                foreach (float st in Sd)
                    Seg(s, V(st * 0.057f, sd * 0.12f, 0.12f), V(st * 0.057f, sd * 0.29f, 0.15f), 0.006f, 0.012f, p.glow, MK.Glow);
                MythicKit.Spike(s, V(0f, sd * 0.30f, 0.14f), V(sd > 0f ? 25f : 155f, 0f, 0f), 0.24f, 0.080f, p.plate, MK.Plate, 3, p.plateHi, MK.Plate);
                MythicKit.Spike(s, V(0f, sd * 0.24f, 0.17f), V(sd > 0f ? 62f : 118f, 0f, 0f), 0.17f, 0.060f, p.plateHi, MK.Plate, 2, null, MK.Trim);
                MythicKit.Spike(s, V(0f, sd * 0.26f, 0.08f), V(sd > 0f ? -35f : -145f, 0f, 0f), 0.11f, 0.050f, p.plate, MK.Plate, 2, null, MK.Trim);
            }

            // Hoja de tinta: recta y afilada a lado y lado (dos filos de verdad),
            // con venas finísimas grabadas y vetas de luz; sin cabeza prismática.
            Q(s, V(0f, 0f, 0.34f), V(0.12f, 0.32f, 0.26f), p.plateHi, MK.Dark);
            foreach (float sd in Sd)
            {
                Q(s, V(sd * 0.062f, 0f, 0.34f), V(0.008f, 0.26f, 0.20f), p.trim, MK.Trim);
                Vein(s, sd * 0.067f, new Vector2[] { P(0f, 0.25f), P(0f, 0.30f), P(0.04f, 0.36f), P(0f, 0.42f), P(-0.04f, 0.36f), P(0f, 0.30f) }, 0.004f, 0.010f, p.glow, MK.Glow);
            }
            Q(s, V(0f, 0f, 1.30f), V(0.10f, 0.42f, 1.84f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 1.22f), V(0.112f, 0.14f, 1.60f), p.bladeDk, MK.Blade); // fondo más atrás
            // Dos raíles casi negros con un carril de brasa y cuentas, uno por costado.
            foreach (float sd in Sd)
            {
                Q(s, V(0f, sd * 0.224f, 1.30f), V(0.07f, 0.04f, 1.82f), p.trim, MK.Trim);
                Q(s, V(0f, sd * 0.190f, 1.30f), V(0.106f, 0.01f, 1.74f), p.glow, MK.Glow);
                for (int i = 0; i < 9; i++)
                {
                    // The other side is shifted by half a step (0.09), so the studs alternate
                    // between the edges. The positive side runs from z 0.56 to 2.00, the other
                    // from 0.65 to 2.09. Every third stud uses plateHi.
                    float z = 0.56f + i * 0.18f + (sd > 0f ? 0f : 0.09f);
                    Q(s, V(0f, sd * 0.246f, z), V(0.05f, 0.05f, 0.05f), i % 3 == 2 ? p.plateHi : p.trim, MK.Trim, V(45f, 0f, 0f));
                }
            }
            // Dos hilos vivos, uno por cara, cada uno con sus ramas.
            Vector2[] chispaQ = new Vector2[] {
                P(0.02f, 0.48f), P(-0.04f, 0.62f), P(0.03f, 0.74f), P(-0.02f, 0.90f),
                P(0.05f, 1.02f), P(-0.03f, 1.18f), P(0.02f, 1.32f), P(-0.05f, 1.46f),
                P(0.03f, 1.62f), P(-0.02f, 1.78f), P(0.04f, 1.92f), P(0.00f, 2.12f)
            };
            Vector2[] chispaW = new Vector2[] {
                P(-0.02f, 0.50f), P(0.04f, 0.64f), P(-0.03f, 0.80f), P(0.03f, 0.94f),
                P(-0.05f, 1.08f), P(0.02f, 1.24f), P(-0.02f, 1.40f), P(0.05f, 1.54f),
                P(-0.03f, 1.70f), P(0.02f, 1.86f), P(-0.03f, 2.00f), P(0.00f, 2.14f)
            };
            foreach (float sd in Sd)
            {
                float x = sd * 0.056f;
                // Each face gets its own vein, chispaQ on the positive side and chispaW on the
                // other.
                Vector2[] A = sd > 0f ? chispaQ : chispaW;
                Vein(s, x, A, 0.014f, 0.016f, p.glow, MK.Glow);
                // Branches grow from odd points only, from 1 to Length-2. With 12 points that is
                // 1, 3, 5, 7 and 9, so the final tip point never branches.
                for (int i = 1; i < A.Length - 1; i += 2)
                {
                    Vector2 c = A[i];
                    // The branch leans toward the side the zigzag point already sits on, pushing
                    // outward from the centre line.
                    float lado = c.x >= 0f ? 1f : -1f;
                    Vector2 l1 = P(c.x + lado * 0.070f, c.y + 0.06f);
                    Vector2 l2 = P(l1.x + lado * 0.030f, l1.y - 0.03f);
                    Vector2 l3 = P(l1.x + lado * 0.050f, l1.y + 0.07f);
                    Vein(s, x, new Vector2[] { c, l1, l3 }, 0.014f, 0.010f, p.glow, MK.Glow);
                    Vein(s, x, new Vector2[] { l1, l2 }, 0.014f, 0.008f, p.glow, MK.Glow);
                }
                // Indices 3, 6 and 9 must exist in both chispa arrays. Each needs at least 10
                // points.
                foreach (int i in new int[] { 3, 6, 9 })
                    Q(s, V(sd * 0.063f, A[i].x, A[i].y), V(0.006f, 0.030f, 0.03f), p.hot, MK.Hot, V(45f, 0f, 0f));
            }

            // Punta doble en horquilla simétrica y recta, con acanaladura.
            Q(s, V(0f, 0f, 2.30f), V(0.095f, 0.34f, 0.16f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 2.42f), V(0.085f, 0.22f, 0.10f), p.blade, MK.Blade);
            Q(s, V(0f, 0f, 2.50f), V(0.075f, 0.11f, 0.07f), p.blade, MK.Blade);
            foreach (float sd in Sd)
            {
                // El canal en X, igual que las venas de la parte baja; el tercer
                // carril va plano detrás.
                Seg(s, V(0f, sd * 0.224f, 2.20f), V(0f, sd * 0.040f, 2.56f), 0.060f, 0.034f, p.trim, MK.Trim);
                // A flat glow rail runs alongside each trim groove of the tip, matching the glow
                // rail along the blade edge at y ±0.190.
                Seg(s, V(0f, sd * 0.190f, 2.20f), V(0f, sd * 0.030f, 2.50f), 0.104f, 0.010f, p.glow, MK.Glow);
            }
            // La chispa de la horquilla, en X.
            Q(s, V(0f, 0f, 2.57f), V(0.04f, 0.04f, 0.04f), p.hot, MK.Hot, V(45f, 0f, 0f));
            MythicAura.AttachWeapon(s, p, V(0f, 0f, 1.35f), V(0.14f, 0.46f, 1.80f));
        }
    }
}
