/*
 * Turns an item's rarity, level, kind and seed into looks for voxel models: it recolors a weapon
 * or armor piece with a color theme and can add small cube adornments. Seed gives each item a
 * fixed number. Theme, Motif and WeaponForm each take a different slice of that number, so the
 * same item always looks the same and its parts don't move in step. StyleWeapon clears old
 * "Style"/"Lux"/"LuxB" layers, recolors, then adds rarity layers. StyleArmor recolors the armor
 * groups and then places motif adornments. The Decor flag decides whether the cube adornments are
 * built at all; when it is off, only the recoloring runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Adornos de itens derivados de suas raridades, níveis, cores e afinidades
    public static class ItemStyle
    {
        // DESLIGADO: espadas, gemas e armaduras ficam como o desenho original.
        public static bool Decor = false;  // enfeites coloridos (ferro = natural)
        // Semente sem alea(): cada item tem composição propria e estavel
        public static int Seed(Item it)
        {
            // A null item gets seed 0, so Prepare, Theme and WeaponForm all treat it as the first
            // option.
            if (it == null) return 0;
            // Any nonzero look value is returned as the seed unchanged, so a look chosen by hand
            // overrides every part of the look that is drawn from the seed.
            if (it.look != 0) return it.look;            // visual manual do painel
            // The product can overflow and wrap to a negative value, so callers mask with
            // 0x7FFFFFFF before using modulo. Example: uid 2, weaponType 1, type 0, visual 0 gives
            // 2*7919 + 131 + 0 + 0 + 1 = 15970. The +1 keeps an all-zero item away from seed 0.
            return it.uid * 7919 + it.weaponType * 131 + (int)it.type * 17 + it.visual * 3 + 1;
        }

        // ---- Dados de variante e grau da arma a partir do item ----
        public static void Prepare(Weapon w, Item it)
        {
            if (w == null) return;
            // Masking with 0x7FFFFFFF clears the sign bit, so variant is never negative even when
            // the seed wrapped past int.MaxValue.
            w.variant = it != null ? (Seed(it) & 0x7FFFFFFF) : 0;
            // Only weapons carry a grade; any other item type, or no item, gets -1.
            w.grade = (it != null && it.type == ItemType.Weapon) ? (int)it.rarity : -1;
            w.gradeLevel = it != null ? it.level : 0;
        }

        // Tema de cor: a raridade escolhe a lista, a semente escolhe o tema
        public static StyleTheme Theme(Item it)
        {
            // The rarity picks one inner array, clamped so any rarity above the last tier uses the
            // last list. The item must not be null here.
            StyleTheme[] list = Themes[Mathf.Clamp((int)it.rarity, 0, Themes.Length - 1)];
            // Example: rarity 0 has 6 themes and seed 15970 gives 15970 % 6 = 4, so the fifth
            // theme of that list is used.
            return list[(Seed(it) & 0x7FFFFFFF) % list.Length];
        }

        public static string ThemeName(Item it)
        {
            // Runes and null items have no theme name and return an empty string.
            if (it != null && it.type != ItemType.Rune) return Theme(it).name;
            return "";
        }

        private static bool IsUnlit(Renderer r)
        {
            // A renderer counts as unlit only when its shared material uses the same shader as
            // VoxelFactory.UnlitBase; Recolor uses this to keep it on the unlit material family.
            return r.sharedMaterial != null && r.sharedMaterial.shader == VoxelFactory.UnlitBase.shader;
        }

        // Recoloração por faixa: brilho -> glow, cinzas claros -> metal, cinzas
        // escuros -> metal escuro, marrons -> empunhadura, resto -> acabamento
        private static Color Map(Color c, bool unlit, StyleTheme th, float strength)
        {
            // The hue, saturation and value bands below are checked in order, so the first band
            // that matches wins.
            Color.RGBToHSV(c, out float h, out float s, out float v);
            Color target;
            // Unlit parts become the glow color, moving toward white only when their brightness is
            // above 0.85. Example: v = 0.95 lerps 0.1 of the way to white.
            if (unlit) target = Color.Lerp(th.glow, Color.white, Mathf.Clamp01(v - 0.85f));
            else if (s < 0.25f && v > 0.42f) target = th.metal * Mathf.Clamp(v / 0.75f, 0.75f, 1.25f);
            else if (s < 0.25f) target = Color.Lerp(th.metal, Color.black, 0.55f);
            else if (h > 0.02f && h < 0.13f && v < 0.62f) target = Color.Lerp(c, th.grip, 0.6f);
            else target = Color.Lerp(th.trim, th.glow, 0.25f) * Mathf.Clamp(v / 0.8f, 0.7f, 1.2f);
            // Alpha is forced to 1 so the new color never adds transparency to the voxel material.
            target.a = 1f;
            // Strength blends the original color with the theme target. Example: a gray with s =
            // 0.1 and v = 0.6 gets target metal * clamp(0.8, 0.75, 1.25) = metal * 0.8, then moves
            // 85% toward it when strength is 0.85.
            return Color.Lerp(c, target, strength);
        }

        // Materiais de efeito (aditivos, particulas, sprites, glow, transparentes) não são recoloridos
        public static bool IsEffect(Material m)
        {
            // A missing material is not an effect, so Recolor relies on its own null check for
            // that case.
            if (m == null) return false;
            string sh = m.shader != null ? m.shader.name : "";
            // Matching on shader names catches additive, particle, sprite and glow shaders. A
            // render queue of 2450 or more is Unity's alpha-test range and above, so cutout and
            // transparent materials also keep their colors.
            return sh.Contains("Additive") || sh.Contains("Particle") || sh.Contains("Sprites") || sh.Contains("Glow") || m.renderQueue >= 2450;
        }

        private static void Recolor(IEnumerable<Renderer> rs, StyleTheme th, float strength)
        {
            foreach (Renderer r in rs)
            {
                // Only the first shared material of each renderer is read and replaced; particle
                // renderers and effect materials are left as they are.
                if (r == null || r.sharedMaterial == null || r is ParticleSystemRenderer || IsEffect(r.sharedMaterial)) continue;
                bool unlit = IsUnlit(r);
                Color c = Map(r.sharedMaterial.color, unlit, th, strength);
                // The renderer gets a new shared material from VoxelFactory built for the mapped
                // color, staying lit or unlit as before.
                r.sharedMaterial = unlit ? VoxelFactory.Unlit(c) : VoxelFactory.Lit(c);
            }
        }

        private static bool HasOwnLook(Transform socket)
        {
            // Inactive children are searched too, so a hidden OwnLook marker or guitar hold still
            // blocks restyling.
            return socket != null && (socket.GetComponentInChildren<OwnLook>(true) != null || socket.GetComponentInChildren<Guitar.GuitarHold>(true) != null);
        }

        /// <summary>
        /// Empty marker component; any weapon with it below the socket skips the recoloring and all
        /// the rarity layers.
        /// </summary>
        public class OwnLook : MonoBehaviour { }   // arma com desenho proprio (Guitar, etc.)
        // Estilo da arma: substituição mítica, estilo base e detalhes por raridade
        public static void StyleWeapon(Transform socket, Item it, bool golden = false)
        {
            // When MythicWeapons.Replace returns true, the mythic model is used and nothing else
            // in this method runs.
            if (MythicWeapons.Replace(socket, it)) return;   // v94
            StyleWeaponCore(socket, it, golden);
            // Detalhe + brilho por raridade (todas as armas); pula se o modelo
            // ja tem desenho proprio
            if (socket != null && it != null && it.type == ItemType.Weapon && !HasOwnLook(socket))
            {
                // The detail, aura, legendary layer and shine are added in this order. HasOwnLook
                // is checked again here because StyleWeaponCore returns silently for such weapons.
                WeaponDetail.Apply(socket, it, golden);
                WeaponPresence(socket, it);
                if (it.rarity >= Rarity.Legendary) LegendaryDetail(socket, it);
                GearShine.Apply(socket, it.rarity);
            }
        }

        // ---- Presença visual da arma pela raridade ----
        // Aura na cor da raridade (borda da arma) a partir da raridade 3,
        // quando o nivel de desempenho permite.
        private static void WeaponPresence(Transform socket, Item it)
        {
            // Filhos já enxertados em "Lux"/"LuxB" são nossa própria camada,
            // não fazem parte do bounds do modelo-base.
            List<MeshRenderer> rs = new List<MeshRenderer>();
            // Meshes under "Lux" or "LuxB" are skipped so the layers added here don't enlarge the
            // bounds used on the next restyle.
            foreach (MeshRenderer r in socket.GetComponentsInChildren<MeshRenderer>(true))
                if (r.transform.parent == null || (r.transform.parent.name != "Lux" && r.transform.parent.name != "LuxB"))
                    rs.Add(r);
            if (rs.Count == 0) return;

            // Starts from ±999 so the first corner checked replaces both limits.
            Vector3 mn = Vector3.one * 999f, mx = Vector3.one * -999f;
            foreach (MeshRenderer r in rs)
            {
                // Treats each mesh as a unit cube centered on its own transform: the eight ±0.5
                // corners go through the renderer's transform into socket space, which gives
                // bounds that match the weapon's axes.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = socket.InverseTransformPoint(r.transform.TransformPoint(c));
                    mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p);
                }
            }
            Vector3 ext = mx - mn;
            // Very small models, whose socket-space diagonal is under 0.25, get no aura and no
            // LuxB pivot.
            if (ext.magnitude < 0.25f) return;

            int rarity = (int)it.rarity;
            Color rc = RarityInfo.Colors[Mathf.Clamp(rarity, 0, RarityInfo.Colors.Length - 1)];
            // The LuxB pivot is made before the rarity and performance check, so it exists even
            // when no aura is added.
            Transform lb = VoxelFactory.Pivot(socket, Vector3.zero, "LuxB");
            // The aura is only added from rarity 3 upward and only while PerfTier.Level is 0 or 1.
            if (rarity >= 3 && PerfTier.Level < 2)
            {
                // Renderer bounds are world-space boxes, so the aura gets a world box that starts
                // from the first mesh and takes in every other mesh.
                Bounds b = rs[0].bounds;
                foreach (MeshRenderer r in rs) b.Encapsulate(r.bounds);
                EquipVisuals.AddAura(lb, b, rc, rarity);
            }
        }

        // ---- Camada "Lux" do detalhe de lendário em diante ----
        private static void LegendaryDetail(Transform socket, Item it)
        {
            // Same filter as WeaponPresence: meshes already inside the Lux or LuxB layers don't
            // count as part of the base model.
            List<MeshRenderer> rs = new List<MeshRenderer>();
            foreach (MeshRenderer r in socket.GetComponentsInChildren<MeshRenderer>(true))
                if (r.transform.parent == null || (r.transform.parent.name != "Lux" && r.transform.parent.name != "LuxB"))
                    rs.Add(r);
            if (rs.Count == 0) return;

            // This only places a pivot named "Lux" at the socket origin, and only when the weapon
            // has base meshes; StyleWeaponCore removes it again on the next restyle.
            VoxelFactory.Pivot(socket, Vector3.zero, "Lux");
        }

        // ---- Estilo base da arma: recoloração pelo tema; com Decor, empunhadura,
        //      pomo, guarda e detalhes por raridade escolhidos pela semente ----
        private static void StyleWeaponCore(Transform socket, Item it, bool golden)
        {
            // Only weapons are styled here; any other item, or a missing socket, returns without
            // changes.
            if (socket == null || it == null || it.type != ItemType.Weapon) return;
            if (HasOwnLook(socket)) return;
            List<Renderer> rs = new List<Renderer>();
            // Descarta camadas de estilo anteriores
            foreach (string layer in new string[] { "Style", "Lux", "LuxB" })
            {
                // Removing the layers made by earlier calls keeps styling repeatable, so calling
                // it twice doesn't stack cubes.
                Transform old = socket.Find(layer);
                if (old != null)
                {
                    // Object.Destroy only takes effect at the end of the frame, so the layer is
                    // detached first; otherwise the GetComponentsInChildren call below would still
                    // find and recolor its cubes.
                    old.SetParent(null, false);
                    Object.Destroy(old.gameObject);
                }
            }
            foreach (MeshRenderer r in socket.GetComponentsInChildren<MeshRenderer>(true)) rs.Add(r);
            if (rs.Count == 0) return;

            // The theme and the random generator both come from the same seed, so a given item
            // always gets the same colors and the same shapes.
            StyleTheme th = Theme(it);
            // The order of rng.Next calls below is part of the look: adding or removing a draw
            // changes every shape drawn after it.
            System.Random rng = new System.Random(Seed(it));
            int rarity = (int)it.rarity;
            // Golden weapons keep their colors. Otherwise rarity 0 moves 55% toward the theme and
            // any higher rarity 85%.
            if (!golden) Recolor(rs, th, rarity == 0 ? 0.55f : 0.85f);
            // With Decor off, this method only recolors and none of the cube adornments below are
            // built.
            if (!Decor) return;

            // Same unit-cube corner scan as WeaponPresence, but run after the old layers were
            // detached, so only the base model counts.
            Vector3 mn = Vector3.one * 999f, mx = Vector3.one * -999f;
            foreach (Renderer r in rs)
            {
                Transform tr = r.transform;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 p = socket.InverseTransformPoint(tr.TransformPoint(c));
                    mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p);
                }
            }
            Vector3 ext = mx - mn;
            // Eixo da lâmina: dimensão mais longa; p1 = espessura, p2 = largura
            int ax = ext.x >= ext.y && ext.x >= ext.z ? 0 : (ext.y >= ext.z ? 1 : 2);
            // Example: ext = (0.1, 1.2, 0.3) makes y the blade axis (ax = 1), so p1 = z and p2 =
            // x. Because ext.z > ext.x they swap, leaving p1 = x as the thin axis and p2 = z as
            // the wide one.
            int p1 = (ax + 1) % 3, p2 = (ax + 2) % 3;
            if (ext[p1] > ext[p2]) (p1, p2) = (p2, p1);
            float lo = mn[ax], hi = mx[ax];
            // The end nearer the socket origin is taken as the guard end. Example: lo = -0.2 and
            // hi = 1.0 put the guard at -0.2, the tip at 1.0 and make dirSign +1.
            bool guardAtMax = Mathf.Abs(hi) >= Mathf.Abs(lo);
            float guard = guardAtMax ? lo : hi;
            float tip = guardAtMax ? hi : lo;
            // Thickness and width are clamped, so very thin or very wide models still get
            // adornments of a usable size.
            float T = Mathf.Clamp(ext[p1], 0.04f, 0.20f);
            float Wd = Mathf.Clamp(ext[p2], 0.06f, 0.50f);
            // The center of the box fixes the two cross-axis coordinates of every point that At
            // returns.
            Vector3 cen = (mn + mx) * 0.5f;
            Vector3 A = Vector3.zero; A[ax] = 1f;
            Vector3 P1 = Vector3.zero; P1[p1] = 1f;
            Vector3 P2 = Vector3.zero; P2[p2] = 1f;
            // dirSign is +1 when the tip lies along +A and -1 otherwise; offsets such as "- A *
            // dirSign" always point past the pommel, away from the blade.
            float dirSign = guardAtMax ? 1f : -1f;
            // Every cube made by Cb goes under this "Style" pivot, which is what the next call
            // finds and destroys.
            Transform style = VoxelFactory.Pivot(socket, Vector3.zero, "Style");

            // Ponto ao longo da lâmina (0 = guarda, 1 = ponta), tamanho nos eixos da arma, cubo na camada Style
            Vector3 At(float t) { Vector3 q = cen; q[ax] = Mathf.LerpUnclamped(guard, tip, t); return q; }
            // Sz maps sizes given as along, thin and wide onto the weapon's own axes, so the same
            // call works whatever axis the blade lies on.
            Vector3 Sz(float along, float thin, float wide) { Vector3 q = Vector3.zero; q[ax] = along; q[p1] = thin; q[p2] = wide; return q; }
            // Each adornment cube is made through VoxelFactory.Cube under the Style layer with the
            // name "v".
            GameObject Cb(Vector3 pos, Vector3 size, Color col) => VoxelFactory.Cube(style, pos, size, col, false, false, false, "v");

            Color metal = th.metal, trim = th.trim, grip = th.grip;
            Color shade = Color.Lerp(metal, Color.black, .32f);
            Color light = Color.Lerp(metal, Color.white, .22f);
            Color stone = Color.Lerp(th.glow, Color.black, .15f);
            // len is the model's full length along the blade axis; only the fuller strip uses it
            // to scale.
            float len = Mathf.Abs(tip - guard);
            // The guard sits between 20% and 32% of the way from pommel end to tip, drawn first
            // from the seed sequence.
            float guardT = 0.2f + (float)rng.NextDouble() * 0.12f;
            int guardStyle = rng.Next(4);
            // These two draws are thrown away so that the pommel and wing draws keep their place
            // in the seed's sequence.
            rng.Next(3); rng.Next(3);   // mantem a sequencia da semente
            int pommel = rng.Next(3);

            // Faixas da empunhadura
            for (int k = 0; k < 2; k++)
            {
                // Example: guardT = 0.26 gives the range 0.05 to 0.20, so the two grip bands sit
                // at 0.08 and 0.1625 of the length.
                float at = Mathf.Lerp(.05f, guardT - .06f, k == 0 ? .2f : .75f);
                Cb(At(at), Sz(.05f, T * 1.2f, T * 1.2f), k == 0 ? grip : Color.Lerp(grip, Color.white, .2f));
            }
            // Pomo
            switch (pommel)
            {
                case 0:
                    Cb(At(0f) - A * dirSign * .035f, Sz(.06f, T * 1.45f, T * 1.45f), trim);
                    break;
                case 1:
                    // Pommel style 1 is a cube turned 45° on two axes, so it looks like a diamond,
                    // and its size is held between 0.07 and 0.12.
                    Cb(At(0f) - A * dirSign * .045f, Vector3.one * Mathf.Clamp(T * 1.4f, .07f, .12f), trim).transform.localRotation = Quaternion.Euler(45, 45, 0);
                    break;
                default:
                    Cb(At(0f) - A * dirSign * .035f, Sz(.05f, T * 1.6f, T * 1.2f), trim);
                    Cb(At(0f) - A * dirSign * .08f, Sz(.04f, T, T), shade);
                    break;
            }
            // The level and form adornments are added before the rarity checks, so even rarity 0
            // weapons get them.
            LevelDetail(it, rng, Cb, At, Sz, P1, P2, A, dirSign, guardT, T, Wd, metal, trim, grip, shade, light);
            FormDecor(it, Cb, At, Sz, P1, P2, A, dirSign, guardT, T, Wd, metal, trim, shade, light, stone);
            // The rarity steps are cumulative: each early return below stops at one tier, so a
            // higher rarity keeps all the layers of the lower ones.
            if (rarity == 0) return;

            // Guarda
            if ((it.set == "dragon" || Motif(it) == 0) && rarity >= 2)
            {
                // The heavier guard with angled prongs and two small gems is used for the dragon
                // set or seed motif 0, and only from rarity 2 on.
                Vector3 gp = At(guardT);
                Cb(gp, Sz(.09f, T * 1.6f, Wd * .75f), shade);
                Cb(gp + A * dirSign * .07f, Sz(.07f, T * 1.3f, Wd * .42f), shade);
                foreach (float s in new float[] { -1f, 1f })
                {
                    Cb(gp + P2 * s * Wd * .36f - A * dirSign * .04f, Sz(.12f, .035f, .035f), trim).transform.localRotation = Quaternion.AngleAxis(s * 30 * dirSign, P1);
                    Cb(gp + P2 * s * Wd * .2f + P1 * (T * .8f + .005f), Vector3.one * .028f, stone);
                }
            }
            else
            {
                // Any other weapon takes the guard style drawn from the seed earlier: a plain bar,
                // two angled arms, a double bar, or a wide bar with end knobs.
                switch (guardStyle)
                {
                    case 0:
                        Cb(At(guardT), Sz(.05f, T * 1.4f, Wd * 1.2f), trim);
                        break;
                    case 1:
                        foreach (float s in new float[] { -1f, 1f })
                            Cb(At(guardT) + P2 * s * Wd * .38f, Sz(.045f, T * 1.35f, Wd * .55f), trim).transform.localRotation = Quaternion.AngleAxis(-s * 24 * dirSign, P1);
                        Cb(At(guardT), Sz(.06f, T * 1.45f, T * 1.7f), shade);
                        break;
                    case 2:
                        Cb(At(guardT), Sz(.05f, T * 1.6f, Wd * .95f), trim);
                        Cb(At(guardT), Sz(.07f, T * 1.2f, T * 1.6f), shade);
                        break;
                    default:
                        Cb(At(guardT), Sz(.045f, T * 1.3f, Wd * 1.3f), trim);
                        Cb(At(guardT) + P2 * Wd * .7f, Vector3.one * Mathf.Clamp(T * 1.3f, .06f, .1f), shade);
                        Cb(At(guardT) - P2 * Wd * .7f, Vector3.one * Mathf.Clamp(T * 1.3f, .06f, .1f), shade);
                        break;
                }
            }
            // Gema na guarda
            Cb(At(guardT) + P1 * (T * .75f + .01f), Vector3.one * Mathf.Clamp(T * .85f, .05f, .09f), stone).transform.localRotation = Quaternion.AngleAxis(45, P1);
            // Rarity 1 stops after the guard and its gem.
            if (rarity == 1) return;

            // Asas da guarda
            int wings = rng.Next(3);
            // The wing shape is drawn once and mirrored on both sides through s = -1 and s = 1.
            foreach (float s in new float[] { -1f, 1f })
            {
                Vector3 b = At(guardT + .04f) + P2 * s * (Wd * .5f + .06f);
                switch (wings)
                {
                    case 0:
                        Cb(b, Sz(.16f, .05f, .06f), trim).transform.localRotation = Quaternion.AngleAxis(s * 32 * dirSign, P1);
                        break;
                    case 1:
                        Cb(b + P2 * s * .04f, Sz(.12f, .04f, .16f), trim).transform.localRotation = Quaternion.AngleAxis(-s * 22 * dirSign, P1);
                        break;
                    default:
                        Cb(b, Sz(.06f, .05f, .1f), trim);
                        Cb(b + P2 * s * .05f + A * dirSign * .06f, Sz(.1f, .05f, .05f), trim);
                        break;
                }
            }
            // Rarity 2 stops after the guard wings.
            if (rarity == 2) return;

            // Friso ao longo do fio + gema no pomo
            Cb(At((guardT + .9f) * .5f) - P2 * (Wd * .5f + .004f), Sz(len * (.9f - guardT) * .6f, T * 1.3f, .035f), shade);
            Cb(At(0f) - A * dirSign * .11f, Vector3.one * Mathf.Clamp(T * 1.2f, .06f, .11f), stone).transform.localRotation = Quaternion.Euler(45, 0, 45);
            // Rarity 3 stops before the crown; rarity 4 and above get the three cubes over the
            // guard.
            if (rarity == 3) return;

            // Coroa sobre a guarda
            for (int k = -1; k <= 1; k++)
                Cb(At(guardT + .07f) + P2 * k * Wd * .24f, Sz(k == 0 ? .1f : .07f, T * 1f, .045f), trim);
        }

        // ---- Forma da arma: 0 = classica; o numero de variantes cresce com o nivel ----
        public static int WeaponForm(Item it)
        {   // 0 = classico (ja e sua propria assinatura); 1.. = variante de verdade
            // Only weapons that are a blade or have a head can take a form; every other item gets
            // form 0, the classic one.
            if (it == null || it.type != ItemType.Weapon || !(IsBlade(it.weaponType) || HasHead(it.weaponType))) return 0;
            // Example: level 14 gives n = 1 + 2 = 3, so forms 0 to 2 are possible. Below level 7,
            // n is 1 and the form is always 0. From level 35 on, n reaches the cap of 6.
            int n = Mathf.Clamp(1 + it.level / 7, 1, 6);   // nv1-6 base; cresce a cada 7 niveis (cap 6)
            // Bits from 9 upward of the seed are used, so the form doesn't follow the theme or
            // motif picks made from lower bits.
            return ((Seed(it) >> 9) & 0x7FFF) % n;
        }
        /// <summary>
        /// Index 0 is empty because form 0 is the classic one and gets no name.
        /// </summary>
        private static readonly string[] BladeForms = { "", "de Lâmina Larga", "de Dentes", "com Gancho", "Ondulante", "de Cristal" };
        private static readonly string[] HeadForms = { "", "da Coroa", "do Orbe", "das Asas", "de Espinhos", "da Lua" };
        // Nome da variante (sufixo do item); "" se classico.
        public static string FormName(Item it)
        {
            // With Decor off, the name comes from WeaponDetail, and a null result becomes an empty
            // string.
            if (!Decor) return WeaponDetail.FormName(it) ?? "";
            int f = WeaponForm(it);
            if (f == 0) return "";
            // An item that is both a blade and a headed weapon is named from the blade list.
            return IsBlade(it.weaponType) ? BladeForms[f] : HeadForms[f];
        }
        private static void FormDecor(Item it, System.Func<Vector3, Vector3, Color, GameObject> Cb, System.Func<float, Vector3> At, System.Func<float, float, float, Vector3> Sz, Vector3 P1, Vector3 P2, Vector3 A, float dirSign, float guardT, float T, float Wd, Color metal, Color trim, Color shade, Color light, Color stone)
        {
            // Form 0 adds nothing here; forms 1 to 5 match the entries of BladeForms or HeadForms.
            int f = WeaponForm(it); if (f == 0) return;
            if (IsBlade(it.weaponType))
            {
                switch (f)
                {
                    case 1: // lamina larga: abas dos dois lados
                        foreach (float s in new float[] { -1f, 1f })
                            Cb(At(0.55f) + P2 * s * (Wd * 0.5f + .020f), Sz(.36f, T * .8f, .05f), s > 0 ? light : metal);
                        break;
                    case 2: // dentes nos dois fios
                        foreach (float s in new float[] { -1f, 1f })
                            for (int k = 0; k < 4; k++)
                                Cb(At(Mathf.Lerp(guardT + .15f, .75f, k / 3f)) + P2 * s * (Wd * 0.5f + .012f), Sz(.04f, T * .8f, .03f), light).transform.localRotation = Quaternion.AngleAxis(45, P1);
                        break;
                    case 3: // gancho perto da ponta
                        { var h = Cb(At(0.82f) - P2 * (Wd * 0.5f + .030f), Sz(.05f, T * .9f, .08f), metal); Cb(At(0.76f) - P2 * (Wd * 0.5f + .060f), Sz(.08f, T * .9f, .03f), shade); h.transform.localRotation = Quaternion.AngleAxis(20 * dirSign, P1); }
                        break;
                    case 4: // ondulante: saliencias alternadas nos fios
                        // The six bumps alternate sides (k even is +P2) and are spread evenly from
                        // just past the guard to 85% of the length.
                        for (int k = 0; k < 6; k++) { float s = (k & 1) == 0 ? 1f : -1f; Cb(At(Mathf.Lerp(guardT + .1f, .85f, k / 5f)) + P2 * s * (Wd * 0.5f + .008f), Sz(.06f, T * .85f, .025f), metal); }
                        break;
                    default: // 5 cristal: gemas presas na lamina
                        for (int k = 0; k < 3; k++) { float s = (k & 1) == 0 ? 1f : -1f; Cb(At(.4f + k * .17f) + P2 * s * (Wd * 0.5f + .020f), Vector3.one * .05f, stone).transform.localRotation = Quaternion.AngleAxis(45, P1) * Quaternion.AngleAxis(30, A); }
                        break;
                }
            }
            else // cabeca: variante na parte superior
            {
                // Head adornments start just past the tip end (At(1)) and go further out along
                // dirSign.
                Vector3 top = At(1f) + A * dirSign * .04f;
                switch (f)
                {
                    case 1: for (int s = -1; s <= 1; s++) Cb(top + P2 * s * Wd * .30f + A * dirSign * (s == 0 ? .06f : .03f), Sz(s == 0 ? .12f : .08f, .04f, .04f), trim); break;
                    case 2: Cb(top + A * dirSign * .06f, Vector3.one * .10f, stone).transform.localRotation = Quaternion.Euler(45, 45, 0); Cb(top, Sz(.03f, .08f, .08f), trim); break;
                    case 3: foreach (float s in new float[] { -1f, 1f }) Cb(At(.9f) + P2 * s * (Wd * 0.5f + .06f), Sz(.10f, .025f, .12f), light).transform.localRotation = Quaternion.AngleAxis(s * 25 * dirSign, P1); break;
                    // Integer division k / 2 gives 0, 0, 1, 1, so the four spikes form two pairs
                    // at 0.5 and 0.62, and each pair has one spike on each side.
                    case 4: for (int k = 0; k < 4; k++) Cb(At(.5f + (k / 2) * .12f) + P2 * ((k & 1) == 0 ? 1f : -1f) * (Wd * 0.5f + .03f), Sz(.04f, .04f, .07f), shade).transform.localRotation = Quaternion.AngleAxis(45, A); break;
                    default: Cb(top + A * dirSign * .02f, Sz(.03f, .04f, Wd * .9f), trim); foreach (float s in new float[] { -1f, 1f }) Cb(top + P2 * s * Wd * .42f + A * dirSign * .06f, Sz(.1f, .04f, .04f), trim); break;
                }
            }
        }
        // Progressao por nivel: detalhes acumulados no punho e na lamina.
        private static bool IsBlade(int wt)      { int w = Jobs.StanceId(wt); return w == 0 || w == 8 || w == 10 || w == 11 || w == 7; }
        /// <summary>
        /// Unlike IsBlade, this checks the raw weaponType, not the stance id from Jobs.StanceId.
        /// </summary>
        private static bool HasHead(int wt)      { switch (wt) { case 1: case 5: case 12: case 14: return true; } return wt == 3; }
        private static void LevelDetail(Item it, System.Random rng, System.Func<Vector3, Vector3, Color, GameObject> Cb, System.Func<float, Vector3> At, System.Func<float, float, float, Vector3> Sz, Vector3 P1, Vector3 P2, Vector3 A, float dirSign, float guardT, float T, float Wd, Color metal, Color trim, Color grip, Color shade, Color light)
        {
            // Detail thresholds are at levels 10, 20 and 32; each one adds to the ones below it.
            int lv = it.level;
            int w = it.weaponType;
            // This uses the raw weaponType values, not the stance id used by IsBlade.
            bool bladeOrHilt = w == 0 || w == 8 || w == 10 || w == 11 || w == 7; // espadas + bastao/katana/foice
            // 1) Nv 10+: faixas alternadas claras/escuras no punho
            if (lv >= 10) for (int k = 0; k < 4; k++)
                Cb(At(Mathf.Lerp(.03f, guardT - .04f, k / 3f)) + P1 * (T * .58f), Sz(.022f, .012f, T * 1.1f), (k & 1) == 0 ? Color.Lerp(grip, Color.black, .30f) : Color.Lerp(grip, Color.white, .25f));
            // 2) Nv 20+: borda segmentada nos dois lados da lamina; nv 32+ com mais segmentos
            if (lv >= 20 && bladeOrHilt)
            {
                // Example: level 25 gives 5 segments per side at 0, 25, 50, 75 and 100% of the
                // span from guardT + 0.08 to 0.82; level 32 and above gives 7.
                int n = lv >= 32 ? 7 : 5;
                foreach (float s in new float[] { -1f, 1f })
                    for (int k = 0; k < n; k++)
                        Cb(At(Mathf.Lerp(guardT + .08f, .82f, (float)k / (n - 1))) + P1 * s * (T * .5f + .002f), Sz(.05f, .008f, Wd * .22f), (k & 1) == 0 ? shade : light);
            }
            // 3) Nv 32+: dentes nas costas da lamina + anel na base da guarda
            if (lv >= 32)
            {
                // Weapon type 7 gets the grip ring but no back teeth.
                if (bladeOrHilt && w != 7) for (int k = 0; k < 4; k++)
                        Cb(At(Mathf.Lerp(guardT + .12f, .6f, k / 3f)) - P2 * (Wd * 0.5f + .012f), Sz(.045f, T * .8f, .03f), shade).transform.localRotation = Quaternion.AngleAxis(45, P1);
                // The ring is kept at least 2% along the length, so a guard placed early doesn't
                // push it past the pommel end.
                Cb(At(Mathf.Max(.02f, guardT - .05f)), Sz(.03f, T * 1.35f, T * 1.35f), trim);
            }
        }

        // Motivo do conjunto: 0 = bronze (sempre no set dragon), 1 = madeira,
        // 2 = ossos, 3 = brasa, 4 = casca.
        public static int Motif(Item it) => it == null ? 1 : it.set == "dragon" ? 0 : (Seed(it) >> 4 & 0x7FFFFFFF) % 5;

        // Bounds da peça inteira no espaço do grupo.
        private static Bounds GroupBounds(Transform g)
        {
            // The first corner found sets the box and later corners grow it, so there is no need
            // for a sentinel size.
            Bounds bb = default; bool any = false;
            foreach (MeshRenderer r in g.GetComponentsInChildren<MeshRenderer>(true))
            {
                Transform tr = r.transform;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? -.5f : .5f, (i & 2) == 0 ? -.5f : .5f, (i & 4) == 0 ? -.5f : .5f);
                    Vector3 p = g.InverseTransformPoint(tr.TransformPoint(c));
                    // Uses the same unit-cube corner scan as the weapon code, moved into the
                    // group's local space, so adornments can be placed straight under the group.
                    if (!any) { bb = new Bounds(p, Vector3.zero); any = true; } else bb.Encapsulate(p);
                }
            }
            // A group with no meshes gives a zero box, which callers drop through their
            // sqrMagnitude check.
            return any ? bb : new Bounds(Vector3.zero, Vector3.zero);
        }
        // Recolore o conjunto pelo tema; com Decor, aplica adornos por motivo e
        // raridade (o primeiro grupo é a peça principal, os demais os membros).
        public static void StyleArmor(List<Transform> groups, Item it)
        {
            GameObject Cb(Transform parent, Vector3 pos, Vector3 size, Color col) => VoxelFactory.Cube(parent, pos, size, col, false, false, false, "v");

            // Nothing happens without groups or an item; null groups are skipped later, except
            // groups[0], which returns.
            if (groups == null || groups.Count == 0 || it == null) return;
            StyleTheme th = Theme(it);
            int rarity = (int)it.rarity;

            // Recolore tudo pelo tema (set dragon mantem as cores)
            var all = new List<Renderer>();
            foreach (Transform g in groups) if (g != null) all.AddRange(g.GetComponentsInChildren<MeshRenderer>(true));
            // The dragon set keeps its own colors; other sets move 50% toward the theme at rarity
            // 0 and 80% above it.
            if (it.set != "dragon") Recolor(all, th, rarity == 0 ? 0.5f : 0.8f);
            // All the code below only places adornment cubes, so with Decor off only the
            // recoloring runs.
            if (!Decor) return;                       // nada de adorno visual
            // Rarity 0 and dragon pieces get no adornments, only the recoloring.
            if (rarity == 0 || it.set == "dragon") return;
            // Items that EquipVisuals says have their own adornments are left after recoloring.
            if (EquipVisuals.OwnDecor(it)) return;    // item com adorno proprio
            // Motif is 0 for the dragon set, 1 for a null item, or else (seed >> 4) % 5. Example:
            // seed 15970 >> 4 = 998, and 998 % 5 = 3.
            int motif = Motif(it);
            Color pm = th.metal, pt = th.trim;
            Color pmdk = Color.Lerp(pm, Color.black, .30f);
            Color pmlt = Color.Lerp(pm, Color.white, .20f);
            Color pglow = Color.Lerp(th.glow, Color.black, .15f);
            Color pgrip = Color.Lerp(th.grip, Color.white, .45f);

            // The first group is the main piece; for helmets, back pieces and the bounds check it
            // is used whatever the armor type, despite the name chest.
            Transform chest = groups[0];
            if (chest == null) return;
            // Bounds are in the main piece's local space, so all positions below are local to that
            // group.
            Bounds cb = GroupBounds(chest);
            // A main piece with almost no size (squared size under 1e-4) gets no adornments.
            if (cb.size.sqrMagnitude < 1e-4f) return;

            switch (it.type)
            {
                case ItemType.Chest: {
                    // Each shoulder entry holds the group to parent to, the top-center point of
                    // that group and the side, -1 or +1.
                    var parts = new List<(Transform t, Vector3 c, float side)>();
                    for (int i = 1; i < groups.Count; i++)
                    {
                        Transform t = groups[i];
                        if (t == null) continue;
                        Bounds b = GroupBounds(t);
                        if (b.size.sqrMagnitude < 1e-4f) continue;
                        // The side starts from world x compared with the main piece; a parent name
                        // ending in "R" or "L" then overrides it.
                        float s = t.position.x > chest.position.x ? 1f : -1f;
                        // Lado pelo nome do pai ('R'/'L'), senao pela posicao.
                        s = (t.parent != null && t.parent.name.EndsWith("R")) ? 1f : (t.parent != null && t.parent.name.EndsWith("L")) ? -1f : s;
                        parts.Add((t, new Vector3(b.center.x, b.max.y, b.center.z), s));
                    }
                    // With no usable limb groups, two shoulder points are placed on the main piece
                    // itself, at 80% of its half-width on each side.
                    if (parts.Count == 0)
                        foreach (float s in new float[] { -1f, 1f })
                            parts.Add((chest, new Vector3(cb.center.x + s * cb.extents.x * 0.8f, cb.max.y, cb.center.z), s));
                    foreach (var (t, top, s) in parts)
                        switch (motif)
                        {
                            case 0: // ombreira bronze com pontas
                                Cb(t, top + new Vector3(s * .02f, .03f, .02f), new Vector3(.20f, .12f, .20f), pmdk);
                                Cb(t, top + new Vector3(s * .02f, .02f, .15f), new Vector3(.12f, .08f, .10f), pmdk);
                                Cb(t, top + new Vector3(s * .02f - .04f, .07f, .12f), Vector3.one * .03f, pglow);
                                Cb(t, top + new Vector3(s * .02f + .04f, .07f, .12f), Vector3.one * .03f, pglow);
                                foreach (float p in new float[] { -.05f, .05f })
                                    Cb(t, top + new Vector3(s * .02f + p, .13f, -.05f), new Vector3(.035f, .12f, .035f), pt).transform.localRotation = Quaternion.Euler(-35, 0, p * -300);
                                break;
                            case 1: // madeira: tabuas sobrepostas no ombro
                                Cb(t, top + new Vector3(s * .02f, .02f, 0), new Vector3(.24f, .07f, .24f), pmlt);
                                Cb(t, top + new Vector3(s * .04f, .07f, 0), new Vector3(.17f, .05f, .18f), pt);
                                break;
                            case 2: // ossos: vertebra recurvada
                                Cb(t, top + new Vector3(s * .01f, .03f, 0), new Vector3(.24f, .10f, .22f), pgrip);
                                Cb(t, top + new Vector3(s * .10f, .09f, .05f), new Vector3(.035f, .10f, .035f), Color.Lerp(Color.white, pgrip, .3f)).transform.localRotation = Quaternion.Euler(0, 0, -s * 30);
                                break;
                            case 3: // brasa sobre o ombro
                                Cb(t, top + new Vector3(s * .02f, .02f, 0), new Vector3(.22f, .06f, .22f), pmdk);
                                Cb(t, top + new Vector3(s * .03f, .10f, 0), new Vector3(.08f, .14f, .08f), pglow).transform.localRotation = Quaternion.Euler(0, 45, s * -15);
                                break;
                            default: // casca: raizes sobre o ombro
                                Cb(t, top + new Vector3(s * .02f, .02f, 0), new Vector3(.22f, .06f, .22f), pt);
                                for (int p = -1; p <= 1; p++) Cb(t, top + new Vector3(s * .02f + p * .07f, .08f, 0), new Vector3(.04f, p == 0 ? .08f : .06f, .04f), pt);
                                break;
                        }
                    if (rarity >= 2) { // amuleto sobre o peitoral (raridade 2+)
                        // The amulet sits just in front of the chest's max-z face, 12% of its
                        // height above its center.
                        float fz = cb.max.z + .010f;
                        Vector3 acc = new Vector3(cb.center.x, cb.center.y + cb.size.y * .12f, fz);
                        Cb(chest, acc, new Vector3(.13f, .13f, .025f), pt);
                        Cb(chest, acc + new Vector3(0, 0, .012f), new Vector3(.07f, .07f, .02f), motif == 3 ? pglow : pmdk);
                    }
                    break;
                }
                case ItemType.Head: {
                    // Helmet adornments are placed from the top of the main piece's bounds.
                    float topH = cb.max.y;
                    switch (motif)
                    {
                        case 0: // tiara com pontas + fivela
                            foreach (float s in new float[] { -1f, 1f })
                            {
                                Cb(chest, new Vector3(cb.center.x + s * (cb.extents.x - .04f), topH - .02f, cb.center.z - .04f), new Vector3(.06f, .14f, .06f), pt).transform.localRotation = Quaternion.Euler(-40, 0, -s * 15);
                                Cb(chest, new Vector3(cb.center.x + s * (cb.extents.x - .02f), topH + .06f, cb.center.z - .14f), new Vector3(.045f, .12f, .045f), pt).transform.localRotation = Quaternion.Euler(-70, 0, -s * 15);
                            }
                            Cb(chest, new Vector3(cb.center.x, topH + .020f, cb.center.z + .04f), new Vector3(.06f, .06f, .14f), pmdk); // fivela
                            break;
                        case 1: // coroa de gravetos
                            Cb(chest, new Vector3(cb.center.x, topH + .05f, cb.center.z), new Vector3(.07f, .10f, cb.size.z * .7f), pt);
                            break;
                        case 2: // crânio de presas: peças laterais
                            foreach (float s in new float[] { -1f, 1f })
                                Cb(chest, new Vector3(cb.center.x + s * (cb.extents.x - .07f), topH + .06f, cb.center.z), new Vector3(.09f, .12f, .06f), pgrip).transform.localRotation = Quaternion.Euler(0, 0, -s * 12);
                            break;
                        case 3: // brasa na nuca
                            Cb(chest, new Vector3(cb.center.x, topH - .02f, cb.max.z - .02f), new Vector3(.08f, .12f, .08f), pglow).transform.localRotation = Quaternion.Euler(0, 45, 0);
                            break;
                        default: // casca: coroa de raízes
                            for (int p = -1; p <= 1; p++) Cb(chest, new Vector3(cb.center.x + p * .10f, topH + .04f, cb.max.z - .06f), new Vector3(.05f, p == 0 ? .10f : .07f, .05f), pt);
                            break;
                    }
                    break;
                }

                case ItemType.Legs: // painel na coxa (raridade 2+)
                    // Every group is checked here, the first one too, so each leg piece tall
                    // enough gets its own thigh panel.
                    if (rarity >= 2) foreach (Transform t in groups)
                    {
                        if (t == null) continue;
                        Bounds b = GroupBounds(t);
                        // Groups shorter than 0.2 are skipped, so small parts such as feet get no
                        // panel.
                        if (b.size.sqrMagnitude < 1e-4f || b.size.y < .2f) continue;
                        // The panel sits at 42% of the group's height, just in front of its max-z
                        // face.
                        Vector3 panel = new Vector3(b.center.x, b.min.y + b.size.y * .42f, b.max.z + .015f);
                        Cb(t, panel, new Vector3(b.size.x * .75f, .1f, .04f), motif == 2 ? pgrip : pmlt);
                        if (motif == 0 || motif == 2) Cb(t, panel + new Vector3(0, .02f, .03f), new Vector3(.03f, .08f, .03f), pt).transform.localRotation = Quaternion.Euler(35, 0, 0);
                    }
                    break;

                case ItemType.Back: // emblema nas costas (raridade 2+)
                    if (rarity >= 2)
                    {
                        // The emblem goes just behind the min-z face, 18% of the height above
                        // center, the side opposite the chest amulet.
                        float bz = cb.min.z - .012f;
                        Vector3 acc = new Vector3(cb.center.x, cb.center.y + cb.size.y * .18f, bz);
                        Cb(chest, acc, new Vector3(.14f, .14f, .02f), pt);
                        Cb(chest, acc - new Vector3(0, 0, .01f), new Vector3(.07f, .07f, .02f), motif == 3 ? pglow : pmdk);
                        // Motif 0 also adds three spikes along the top edge, each tilted a little
                        // outward.
                        if (motif == 0) for (int p = -1; p <= 1; p++) Cb(chest, new Vector3(cb.center.x + p * .10f, cb.max.y + .03f, cb.center.z), new Vector3(.04f, .08f, .04f), pt).transform.localRotation = Quaternion.Euler(-20, 0, p * -15);
                    }
                    break;
            }
        }

        // Temas por raridade (um escolhido pela semente do item)
        private static readonly StyleTheme[][] Themes = new StyleTheme[][]
        {
            new StyleTheme[]
            {
                new StyleTheme("Aço", "a8b0bc", "6a6460", "dfe8f2", "5a3a22"),
                new StyleTheme("Ferro", "7e848c", "4a4440", "c0c8d0", "3a2a1a"),
                new StyleTheme("Bronze", "b08050", "6a4a30", "ffd28a", "4a3020"),
                new StyleTheme("Osso", "d8ccb0", "7a6a50", "fff4d8", "5a4a3a"),
                new StyleTheme("Pedra", "8a8478", "5a544a", "d8d0c0", "3a3028"),
                new StyleTheme("Cobre", "c8784a", "7a4a2a", "ffc89a", "3a2418"),
            },
            new StyleTheme[]
            {
                new StyleTheme("Azurita", "6a8acc", "c8d8f0", "7ac8ff", "2a3450"),
                new StyleTheme("Jade", "4aa88a", "bff0d8", "7affc8", "1f3a30"),
                new StyleTheme("Carmesim", "b84a4a", "f0c8c8", "ff7a7a", "3a1a1a"),
                new StyleTheme("Prata", "c8d0dc", "7a8aa8", "b8e0ff", "2a2e3a"),
                new StyleTheme("Coral", "e8806a", "fff0e0", "ffb8a0", "4a2a2a"),
                new StyleTheme("Turquesa", "3ab8b8", "d8fff8", "8afff0", "1a3838"),
            },
            new StyleTheme[]
            {
                new StyleTheme("Ametista", "7a4ab8", "e0b8ff", "d08aff", "2a1a3a"),
                new StyleTheme("Geada", "8ac8e8", "f0faff", "9af0ff", "2a3a4a"),
                new StyleTheme("Lua de Sangue", "8a1a2a", "ff9a8a", "ff4a5a", "2a0a10"),
                new StyleTheme("Verdejante", "3a7a3a", "d8ff8a", "aaff5a", "1a2a10"),
                new StyleTheme("Obsidiana", "2a2438", "b88aff", "c08aff", "141020"),
                new StyleTheme("Tempestade", "4a5a8a", "e8f0ff", "9ad8ff", "1a2030"),
                new StyleTheme("Veneno", "5a8a2a", "e8ff8a", "c8ff5a", "1a2a0a"),
            },
            new StyleTheme[]
            {
                new StyleTheme("Ouro Real", "e8b84a", "fff1a8", "ffe07a", "4a2a10"),
                new StyleTheme("Fogo Solar", "ff8a2a", "ffe8a0", "ffb03a", "3a1a0a"),
                new StyleTheme("Abismo", "1e1a2e", "e8b84a", "ffd34d", "100c18"),
                new StyleTheme("Aurora", "6ae0c8", "fff1a8", "9affea", "1a3a3a"),
                new StyleTheme("Magma", "3a1a14", "ff8a2a", "ff6a2a", "1a0a08"),
                new StyleTheme("Marfim Rúnico", "f0e8d8", "4a8aff", "8ab8ff", "4a3a2a"),
            },
            new StyleTheme[]
            {
                new StyleTheme("Pérola", "f8f4ec", "8af0ff", "8af0ff", "c8d8f0"),
                new StyleTheme("Prisma", "f0e8ff", "ff9cd8", "ffffff", "b8a8e0"),
                new StyleTheme("Luz Estelar", "2a3a6a", "fff8d0", "fff2a0", "1a2040"),
            },
            new StyleTheme[]
            {
                new StyleTheme("Sangue Eterno", "7a0a1a", "ff4f9a", "e0123a", "1a0408"),
                new StyleTheme("Abismo Rubro", "1a0a12", "e0123a", "ff4f9a", "0a0408"),
                new StyleTheme("Coração Corrompido", "b0102e", "ffb0c8", "ff4f9a", "2a0610"),
            },
        };
    }
}
