/*
 * Defines two mythic armor palettes and a cached material factory keyed by palette, part role and
 * color, plus a voxel kit that builds cubes with those materials. MythicKit.pal must be assigned
 * before Q, Framed or Spike run, because Make passes it to MythicSets.Mat, and a null palette or
 * shader leaves the cube with the material VoxelFactory.Cube gave it. While ArmorFlow is on, Glow
 * and Hot materials lose their pulse and get separate cache entries, and MythicKit pushes
 * successive glow cubes outward in a four-step cycle that ResetStagger restarts.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Registro dos dois esquemas miticos + fabrica de material por
    /// (esquema, peca).</summary>
    public static class MythicSets
    {
        /// <summary>
        /// Set ids are compared by plain string equality, and any other string counts as no mythic
        /// set.
        /// </summary>
        public const string Blood = "mythic_blood";
        public const string Dark = "mythic_dark";

        /// <summary>
        /// Read when a material is built and when a glow cube is placed. The statue bit in Mat's
        /// cache key keeps the pulsing and non-pulsing variants apart when this flag is toggled.
        /// </summary>
        public static bool ArmorFlow;

        public class Pal
        {
            /// <summary>
            /// Shifted into bit 40 and up of Mat's cache key, so each palette needs a distinct
            /// index or their materials would collide.
            /// </summary>
            public int index;
            public string id;
            public Color plate, plateHi, plateDk;      // placa
            public Color trim, trimDk;                 // filete
            public Color under;                        // couro grosso e sola
            public Color leather;                      // couro das faixas
            public Color glow, hot;                    // chama / faisca
            public Color cloth, clothDk;               // tecido da capa
            public Color claw;                         // de onde os espinhos brotam
            public Color accent, accentDk;             // riscos de acento
            public Color blade, bladeDk;
            public Color rim;                          // contorno de luz
            public float metal, gloss;
            /// <summary>
            /// Becomes the shader's _Tier for Plate parts; Dark parts use one level less, floored
            /// at 0.
            /// </summary>
            public int engrave;                        // nivel de gravadura
        }

        /// <summary>
        /// Filled lazily by BloodPal and DarkPal on first access, then reused.
        /// </summary>
        static Pal blood, dark;

        /// <summary>
        /// Unity's Color times float scales alpha too, so this rim colour has alpha 0.22, not 1.
        /// </summary>
        public static Pal BloodPal => blood != null ? blood : (blood = new Pal
        {
            index = 0, id = Blood,
            plate = VoxelFactory.Hex("b0142a"), plateHi = VoxelFactory.Hex("d02a3e"), plateDk = VoxelFactory.Hex("7a0c1c"),
            trim = VoxelFactory.Hex("ea8a74"), trimDk = VoxelFactory.Hex("b8604e"),
            under = VoxelFactory.Hex("141016"), leather = VoxelFactory.Hex("221a1e"),
            glow = VoxelFactory.Hex("ff2a44"), hot = VoxelFactory.Hex("ff9aa8"),
            cloth = VoxelFactory.Hex("a8121e"), clothDk = VoxelFactory.Hex("5e0810"),
            claw = VoxelFactory.Hex("1a0a0e"),
            accent = VoxelFactory.Hex("c8ccd8"), accentDk = VoxelFactory.Hex("6a6e7a"),
            blade = VoxelFactory.Hex("16121a"), bladeDk = VoxelFactory.Hex("0a080c"),
            rim = VoxelFactory.Hex("ff2a44") * 0.22f,
            metal = 0.72f, gloss = 0.80f, engrave = 3,
        });

        public static Pal DarkPal => dark != null ? dark : (dark = new Pal
        {
            index = 1, id = Dark,
            plate = VoxelFactory.Hex("1a1822"), plateHi = VoxelFactory.Hex("2a2a3c"), plateDk = VoxelFactory.Hex("0e0d14"),
            trim = VoxelFactory.Hex("3a3c52"), trimDk = VoxelFactory.Hex("24253a"),
            under = VoxelFactory.Hex("0c0c12"), leather = VoxelFactory.Hex("15151e"),
            glow = VoxelFactory.Hex("2aa8ff"), hot = VoxelFactory.Hex("b8f0ff"),
            cloth = VoxelFactory.Hex("12121a"), clothDk = VoxelFactory.Hex("07070c"),
            claw = VoxelFactory.Hex("06060a"),
            accent = VoxelFactory.Hex("d81e2a"), accentDk = VoxelFactory.Hex("8a0e18"),
            blade = VoxelFactory.Hex("121018"), bladeDk = VoxelFactory.Hex("08070c"),
            rim = VoxelFactory.Hex("2aa8ff") * 0.30f,
            metal = 0.62f, gloss = 0.86f, engrave = 4,
        });

        public static bool IsSet(string set) => set == Blood || set == Dark;
        public static bool Is(Item it) => it != null && IsSet(it.set);
        /// <summary>
        /// Any value other than Dark, including null or an unknown id, resolves to the blood
        /// palette; SetName, Suffix, TextHex, ShortName and PieceName fall back the same way.
        /// </summary>
        public static Pal Get(string set) => set == Dark ? DarkPal : BloodPal;

        public static string SetName(string set) => set == Dark
            ? "Conjunto da Escuridão Abissal"
            : "Conjunto do Sangue Eterno";

        /// <summary>Sufixo do nome da peca: "Elmo do Sangue Eterno".</summary>
        public static string Suffix(string set) => set == Dark
            ? " da Escuridão Abissal"
            : " do Sangue Eterno";

        public static Color AuraColor(string set) => Get(set).glow;
        public static string TextHex(string set) => set == Dark ? "#5ac4ff" : "#ff5a6e";
        public static string ShortName(string set) => set == Dark ? "Escuridão" : "Sangue";

        /// <summary>Escolhe o esquema de uma peca rolada: mantem o esquema dado
        /// e, na falta dele, sorteia um dos dois ao acaso.</summary>
        public static string Pick(System.Random rng, string set)
            => IsSet(set) ? set : (rng != null && rng.Next(2) == 1 ? Dark : Blood);

        /// <summary>Nomes prontos das pecas de cada esquema.</summary>
        public static string PieceName(ItemType t, string set)
        {
            bool d = set == Dark;
            switch (t)
            {
                case ItemType.Head: return d ? "Elmo da Escuridão Abissal" : "Elmo do Sangue Eterno";
                case ItemType.Chest: return d ? "Couraça da Escuridão Abissal" : "Couraça do Sangue Eterno";
                case ItemType.Legs: return d ? "Grevas da Escuridão Abissal" : "Grevas do Sangue Eterno";
                default: return d ? "Manto da Escuridão Abissal" : "Capa do Sangue Eterno";
            }
        }

        /// <summary>Quantas pecas do esquema o personagem equipa agora.</summary>
        public static int ArmorPieces(WorldSave s, string set)
        {
            // Returns 0 for a missing save, a missing equip array or a non-mythic id.
            if (s == null || s.equip == null || !IsSet(set)) return 0;
            int n = 0;
            for (int i = 0; i < s.equip.Length; i++)
            {
                // A slot value of 0 means empty; an id that FindItem cannot resolve is skipped
                // like an empty slot.
                var it = s.equip[i] != 0 ? s.FindItem(s.equip[i]) : null;
                if (it != null && it.set == set) n++;
            }
            return n;
        }

        /// <summary>
        /// Materials shared across every voxel built with the same key, so editing one affects all
        /// of them.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<long, Material> mats
            = new System.Collections.Generic.Dictionary<long, Material>();

        /// <summary>Material do padrao (esquema + papel da parte + cor),
        /// cacheado por (esquema, papel, cor).</summary>
        public static Material Mat(Pal p, Color c, MK k)
        {
            Shader sh = GearShine.GearShader;
            if (sh == null || p == null) return null;
            Color32 c32 = c;
            bool statue = ArmorFlow && (k == MK.Glow || k == MK.Hot);
            // Key layout: RGB bytes in bits 0–23, role from bit 32, palette index from bit 40,
            // statue flag at bit 62. For example, colour b0142a yields low bits 0xb0142a. Alpha is
            // ignored, so colours differing only in alpha share one material.
            long key = ((long)p.index << 40) | ((long)(int)k << 32)
                     | ((long)c32.r << 16) | ((long)c32.g << 8) | c32.b
                     | (statue ? 1L << 62 : 0);
            // Unity's overloaded null check treats a destroyed material as null, so it is rebuilt
            // and its key overwritten.
            if (mats.TryGetValue(key, out var m) && m != null) return m;

            // HideAndDontSave keeps the material out of the hierarchy and out of scene saving and
            // unloading.
            m = new Material(sh) { hideFlags = HideFlags.HideAndDontSave, name = "Mitico_" + p.id + "_" + k };
            float kind; float met; float gls; float ptier = 0f, pulse = 0f;
            Color em = Color.black, rim = p.rim;
            // Roles set the shader kind, metal, gloss, emission and rim strength. For example, a
            // Dark part in the blood palette gets metal 0.72 × 0.8 = 0.576 and tier 3 − 1 = 2.
            // Glow and Hot emit their own colour, at 1.0× and 1.35×, and drop the rim.
            switch (k)
            {
                case MK.Plate:
                    kind = 4f; met = p.metal; gls = p.gloss; ptier = p.engrave; break;
                case MK.Dark:
                    kind = 4f; met = p.metal * 0.8f; gls = p.gloss * 0.8f;
                    ptier = Mathf.Max(0, p.engrave - 1); rim *= 0.7f; break;
                case MK.Trim:
                    kind = 1f; met = 1f; gls = 0.88f; em = c * 0.04f; rim *= 0.5f; break;
                case MK.Under:
                    kind = 3f; met = 0.05f; gls = 0.30f; rim *= 0.25f; break;
                case MK.Cloth:
                    kind = 3f; met = 0f; gls = 0.16f; rim *= 0.35f; break;
                case MK.Glow:
                    kind = 2f; met = 0f; gls = 0.25f; em = c * 1.0f;
                    pulse = statue ? 0f : 0.5f; rim = Color.black; break;
                case MK.Hot:
                    kind = 2f; met = 0f; gls = 0.35f; em = c * 1.35f;
                    pulse = statue ? 0f : 0.30f; rim = Color.black; break;
                default:                                // acento liso e brilhante
                    kind = 0f; met = 0.85f; gls = 0.90f; rim *= 0.6f; break;
            }
            // Clamping keeps the scaled metal and gloss values inside 0–1.
            m.SetColor("_Color", c);
            m.SetFloat("_Metallic", Mathf.Clamp01(met));
            m.SetFloat("_Glossiness", Mathf.Clamp01(gls));
            m.SetColor("_EmitColor", em);
            m.SetFloat("_EmitPulse", statue ? 0f : pulse);
            m.SetColor("_RimColor", rim);
            m.SetFloat("_RimPow", 3.5f);
            m.SetFloat("_Sparkle", 0f);
            m.SetFloat("_Kind", kind);
            m.SetFloat("_Tier", ptier);
            // The grade colour is always the palette glow, whatever the part's role.
            m.SetColor("_GradeColor", p.glow);
            mats[key] = m;
            return m;
        }
    }

    /// <summary>Vocabulario de voxels dos conjuntos miticos: cubos com o
    /// material do esquema ativo.</summary>
    public static class MythicKit
    {
        /// <summary>
        /// Shared palette for every cube the kit makes; set it before building a piece.
        /// </summary>
        public static MythicSets.Pal pal;

        /// <summary>Contador que desloca faces de luz alternadas
        /// (MK.Glow/Hot) enquanto MythicSets.ArmorFlow esta ligado.</summary>
        static int stagger;
        /// <summary>
        /// Builds the cube, then applies the stagger offset to glow faces. The overload below
        /// applies rotation first, so the offset follows the rotated thin axis.
        /// </summary>
        public static GameObject Q(Transform p, Vector3 pos, Vector3 size, Color c, MK k)
        {
            GameObject o = Make(p, pos, size, c, k);
            Stagger(o.transform, k, size);
            return o;
        }
        public static GameObject Q(Transform p, Vector3 pos, Vector3 size, Color c, MK k, Vector3 euler)
        {
            var o = Make(p, pos, size, c, k);
            o.transform.localRotation = Quaternion.Euler(euler);
            Stagger(o.transform, k, size);
            return o;
        }

        /// <summary>
        /// Glow and Hot cubes are created with the glow flag set. The last flag is true only for
        /// non-glow cubes whose thinnest side is at least 0.035. The shared mythic material then
        /// replaces the default when Mat returns one.
        /// </summary>
        static GameObject Make(Transform p, Vector3 pos, Vector3 size, Color c, MK k)
        {
            bool glow = k == MK.Glow || k == MK.Hot;
            float thin = Mathf.Min(size.x, Mathf.Min(size.y, size.z));
            GameObject o = VoxelFactory.Cube(p, pos, size, c, glow, false,
                !glow && thin >= 0.035f, "v");
            Material m = MythicSets.Mat(pal, c, k);
            if (m != null) o.GetComponent<MeshRenderer>().sharedMaterial = m;
            return o;
        }

        /// <summary>Zera o contador de deslocamento.</summary>
        public static void ResetStagger() => stagger = 0;

        /// <summary>Desloca a face de luz ao longo do seu eixo mais fino, para
        /// fora do centro, em passos alternados.</summary>
        static void Stagger(Transform t, MK k, Vector3 size)
        {
            // Non-glow cubes and the off state leave the counter untouched.
            if (!MythicSets.ArmorFlow || (k != MK.Glow && k != MK.Hot)) return;
            // Counter cycles 1, 2, 3, 0. The fourth glow cube stays in place, and the others move
            // 0.0025, 0.005 and 0.0075.
            stagger = (stagger + 1) & 3;
            if (stagger == 0) return;
            // Picks the thinnest local axis; ties prefer x, then y.
            Vector3 leading = size.x <= size.y && size.x <= size.z ? Vector3.right
                            : size.y <= size.z ? Vector3.up : Vector3.forward;
            Vector3 dir = t.localRotation * leading;
            // Flips the direction so the shift points away from the parent's origin; a cube lying
            // exactly on the plane moves along the positive axis.
            if (Vector3.Dot(t.localPosition, dir) < 0f) dir = -dir;
            t.localPosition += dir * (stagger * 0.0025f);
        }

        /// <summary>Frente de uma peca de profundidade dada, com a folga de
        /// 0,012 da placa.</summary>
        public static float FrontZ(float depth) => 0.012f + depth * 0.5f;

        /// <summary>
        /// Builds a trim backing grown by the border on each side in x and y, with the panel 0.012
        /// in front of it. For example, a 0.2 × 0.1 panel with border 0.01 gets a 0.22 × 0.12 trim.
        /// </summary>
        public static Transform Framed(Transform p, Vector3 pos, Vector3 euler,
            Vector3 size, Color pc, MK pk, Color fc, float border)
        {
            Transform pv = VoxelFactory.Pivot(p, pos, "Placa");
            pv.localRotation = Quaternion.Euler(euler);
            Q(pv, Vector3.zero, new Vector3(size.x + border * 2f, size.y + border * 2f, size.z), fc, MK.Trim);
            Q(pv, new Vector3(0, 0, 0.012f), size, pc, pk);
            return pv;
        }

        /// <summary>
        /// Sign multipliers for mirroring a part to the left and right.
        /// </summary>
        public static readonly float[] Sides = { -1, 1 };

        /// <summary>Espinho afilado em segmentos, partindo da base (c) e
        /// terminando numa ponta opcional (tip).</summary>
        public static Transform Spike(Transform p, Vector3 basePos, Vector3 euler,
            float len, float thick, Color c, MK k, int segs = 3,
            Color? tip = null, MK tipK = MK.Trim)
        {
            Transform pv = VoxelFactory.Pivot(p, basePos, "Espinho");
            pv.localRotation = Quaternion.Euler(euler);
            // A segment count below 1 is raised to 1, which avoids dividing by zero.
            segs = Mathf.Max(1, segs);
            float sh = len / segs;
            float y = 0f;
            for (int i = 0; i < segs; i++)
            {
                float f = 1f - (float)i / segs;        // escala do segmento
                bool lastCap = i == segs - 1;
                // Each segment is 8% taller than its step so neighbours overlap without gaps, and
                // its width shrinks linearly. For example, len 0.3 with 3 segments gives centres
                // at 0.05, 0.15 and 0.25 and widths of 1, 2/3 and 1/3 of thick. Only the last
                // segment takes the tip colour and role, if one is given.
                Q(pv, new Vector3(0, y + sh * 0.5f, 0), new Vector3(thick * f, sh * 1.08f, thick * f * 0.8f),
                    lastCap && tip.HasValue ? tip.Value : c, lastCap && tip.HasValue ? tipK : k);
                y += sh;
            }
            return pv;
        }
    }
}
