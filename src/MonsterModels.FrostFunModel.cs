/*
 * Builds procedural character models for monsters. Two frost variants are assembled from sculpted
 * shapes (ellipsoids, capsules, chains and cones) plus glowing boxes, and a family of toy-like
 * models is built from plain boxes. Each builder gets a base rig from Skeleton or WolfS, moves its
 * bone transforms, attaches geometry as children of those bones, and returns the CharacterModel.
 * FunModel maps d.model to a toy builder and falls back to Humanoid for any value it does not
 * list. FunEyes, Rt and Leg are helpers shared by the toy models, and colours come mostly from the
 * MonsterDef fields color, color2 and fx.
 */
using System; using UnityEngine; using static SelvaNex.HiVoxel;
namespace SelvaNex
{
    public static partial class MonsterModels
    {
        /// <summary>
        /// Decorates an ordinary WolfS rig rather than building a new skeleton, so every bone and
        /// part WolfS creates stays in place and the armour and crystals are layered on top.
        /// </summary>
        static CharacterModel IceWolfS(Transform root, MonsterDef d)
        {
            var m = WolfS(root, d);
            // steel is the secondary colour, trim is a lightened copy of it, and cry is a fixed
            // crystal tint used for the horns, spine crystals and tail.
            var steel = d.color2; var trim = Sculpt.Lt(d.color2, 0.55f); var cry = C("bfeeff");
            // cabeça: couraça (cimeira + orelhas de ferro + aba do nariz) + chifres de cristal.
            Sculpt.Part(m.head, K(d, "elmo"), 0.035f, g => {
                // The colour predicate gives a thin trim stripe only where 0.19 < y < 0.215. That
                // band starts at the ellipsoid centre height and rises 0.025, and the rest of the
                // helm is steel.
                g.Ellipsoid(new Vector3(0, 0.19f, 0.06f), new Vector3(0.24f, 0.12f, 0.24f), p => p.y > 0.19f && p.y < 0.215f ? Col(trim) : Col(steel));
                // The capsule runs forward and down from the brow to the snout, with its radius
                // tapering from 0.09 to 0.06, and is shaded a darker steel.
                g.Capsule(new Vector3(0, 0.15f, 0.2f), new Vector3(0, 0.08f, 0.44f), 0.09f, 0.06f, (p, t) => Col(Sculpt.Dk(steel)));
                // The crest radii shrink from 0.05 to 0.008 along three points, so it narrows to a
                // near point at the front. Its colour lerps from trim toward white by t, so the
                // tip is the palest.
                Sculpt.Chain(g, new[] { new Vector3(0, 0.26f, 0.14f), new Vector3(0, 0.36f, 0.42f), new Vector3(0, 0.36f, 0.72f) },
                    new[] { 0.05f, 0.035f, 0.008f }, (p, t) => Col(Color.Lerp(trim, Color.white, t)));
                // The sign flips x for a mirrored pair. Each cone rises outward and leans back,
                // and its colour blends from steel at the base to the crystal tint at the tip.
                foreach (var side in new[] { -1f, 1f }) Sculpt.Cone(g, new Vector3(side * 0.16f, 0.25f, -0.05f), new Vector3(side * 0.26f, 0.5f, -0.22f), 0.05f, (p, t) => Col(Color.Lerp(steel, cry, t)));
            }, steel);
            // A mirrored pair of thin boxes in the effect colour, with the last argument turning
            // on glow, the same flag Rt passes through to B.
            foreach (var s in new[] { -1f, 1f }) B(m.head, new Vector3(s * 0.1f, 0.14f, 0.27f), new Vector3(0.08f, 0.03f, 0.03f), d.fx, true);
            // pelego: couraça de escamas + cristais nas cristas.
            Sculpt.Part(m.torso, K(d, "couraca"), 0.05f, g => {
                // Points within 0.03 of the centre line get the trim colour, which paints a seam
                // 0.06 wide down the middle of the chest plate.
                g.Ellipsoid(new Vector3(0, -0.02f, 0.62f), new Vector3(0.3f, 0.3f, 0.2f), p => Mathf.Abs(p.x) < 0.03f ? Col(trim) : Col(steel));
                g.Ellipsoid(new Vector3(0, 0.36f, 0.25f), new Vector3(0.3f, 0.1f, 0.34f), p => Col(steel));
                foreach (var s in new[] { -1f, 1f }) { g.Ellipsoid(new Vector3(s * 0.3f, 0.22f, 0.45f), new Vector3(0.14f, 0.12f, 0.18f), p => Col(steel)); Sculpt.Cone(g, new Vector3(s * 0.36f, 0.3f, 0.45f), new Vector3(s * 0.56f, 0.46f, 0.38f), 0.06f, (p, t) => Col(Color.Lerp(trim, Color.white, t))); }
                // Six spine crystals step back 0.17 each from z 0.25 to z -0.60. Their base height
                // follows 0.42 - |cz+0.1|*0.1, so the row arches highest near z -0.09 (cy 0.419)
                // and drops toward both ends (0.385 at the front, 0.37 at the back). Tips
                // alternate ±0.04 in x by parity, lean back 0.12, and each one is 0.015 shorter
                // than the last.
                for (int i = 0; i < 6; i++) { float cz = 0.25f - i * 0.17f; float cy = 0.42f - Mathf.Abs(cz + 0.1f) * 0.1f; Sculpt.Cone(g, new Vector3(0, cy - 0.04f, cz), new Vector3(i % 2 == 0 ? 0.04f : -0.04f, cy + 0.22f - i * 0.015f, cz - 0.12f), 0.065f, (p, t) => Col(Color.Lerp(cry, Color.white, t * 0.6f))); }
            }, steel);
            // The three glowing boxes sit at z 0.25, -0.09 and -0.43, the same z as spine crystals
            // 0, 2 and 4. Their height drops 0.02 each.
            for (int i = 0; i < 3; i++) B(m.torso, new Vector3(0, 0.62f - i * 0.02f, 0.25f - i * 0.34f), new Vector3(0.05f, 0.08f, 0.05f), d.fx, true);
            // cauda: cristais que brilham.
            if (m.tail) { var tip = m.tail.Find("TailTip"); Sculpt.Part(tip != null ? tip : m.tail, K(d, "caudaCristal"), 0.04f, g => { for (int i = 0; i < 3; i++) Sculpt.Cone(g, new Vector3(0, -0.15f - i * 0.08f, -0.25f - i * 0.18f), new Vector3((i - 1) * 0.08f, 0.1f - i * 0.05f, -0.4f - i * 0.18f), 0.05f, (p, t) => Col(Color.Lerp(cry, Color.white, t))); }, cry); }
            return m;
        }

        /// <summary>
        /// Builds a full armoured humanoid on a fresh Skeleton. It sculpts the torso, cape, head,
        /// arms and legs, assembles a long sword from boxes on the weapon socket, and adds an
        /// EmberFx tinted with d.fx.
        /// </summary>
        static CharacterModel FrostKing(Transform root, MonsterDef d)
        {
            // Palette: steel and ice come straight from the def, deep is a darkened steel for the
            // collar, lt is a lightened ice for highlights, and cape is a fixed colour.
            var m = Skeleton(root, 1f); var steel = d.color; var ice = d.color2; var deep = Sculpt.Dk(d.color, 0.35f); var lt = Sculpt.Lt(d.color2, 0.4f); var cape = C("22325e");
            // torso: gola + peitoral + cristais + faixa.
            Sculpt.Part(m.torso, K(d, "corpo"), 0.05f, g => {
                g.Ellipsoid(new Vector3(0, 0.5f, 0.05f), new Vector3(0.34f, 0.16f, 0.3f), p => Col(deep));
                // The chest plate uses the same centre-seam trick as the wolf: |x| < 0.03 is ice
                // and the rest is steel.
                g.Ellipsoid(new Vector3(0, 0.12f, 0.44f), new Vector3(0.4f, 0.4f, 0.22f), p => Mathf.Abs(p.x) < 0.03f ? Col(ice) : Col(steel));
                // The five chain points are mirror images across x = 0. They run from one
                // shoulder, dip to the chest and meet at the centre, and the colour shifts from
                // steel to ice along the chain.
                Sculpt.Chain(g, new[] { new Vector3(-0.4f, 0.46f, 0.1f), new Vector3(-0.2f, 0.3f, 0.46f), new Vector3(0, 0.4f, 0.5f), new Vector3(0.2f, 0.3f, 0.46f), new Vector3(0.4f, 0.46f, 0.1f) },
                    new[] { 0.04f, 0.04f, 0.045f, 0.04f, 0.04f }, (p, t) => Col(Color.Lerp(steel, ice, t)));
                // This highlight ellipsoid is placed only on the +x side of the chest.
                g.Ellipsoid(new Vector3(0.45f, 0.28f, 0.2f), new Vector3(0.16f, 0.22f, 0.16f), p => Col(lt));
                g.Ellipsoid(new Vector3(0, -0.16f, 0.34f), new Vector3(0.4f, 0.13f, 0.06f), p => Col(lt));
            }, steel);
            // The cape is a separate Part with its own key and colour. It is one wide ellipsoid
            // set just behind the torso centre.
            Sculpt.Part(m.torso, K(d, "capa"), 0.05f, g => g.Ellipsoid(new Vector3(0, 0.12f, -0.04f), new Vector3(0.5f, 0.6f, 0.26f), p => Col(cape)), cape);
            // Two stacked glowing boxes form a chest emblem. The white one is smaller and sits
            // 0.03 further forward, so it shows in front of the effect-coloured one.
            B(m.torso, new Vector3(0, 0.56f, 0.33f), new Vector3(0.24f, 0.26f, 0.08f), d.fx, true);
            B(m.torso, new Vector3(0, 0.56f, 0.36f), new Vector3(0.1f, 0.12f, 0.04f), Color.white, true);
            // cabeça: elmo de cristal + mini-coroa + olhos brilhantes.
            m.head.localPosition = new Vector3(0, 1.08f, 0.04f);
            Sculpt.Part(m.head, K(d, "cabeca"), 0.04f, g => {
                // Points behind z = -0.05 take the light colour and the front of the helm stays
                // steel.
                g.Ellipsoid(new Vector3(0, 0.08f, -0.02f), new Vector3(0.46f, 0.3f, 0.46f), p => p.z < -0.05f ? Col(lt) : Col(steel));
                Sculpt.Chain(g, new[] { new Vector3(-0.26f, 0.16f, 0.06f), new Vector3(-0.26f, 0.44f, 0.2f), new Vector3(0, 0.2f, 0.26f), new Vector3(0.26f, 0.44f, 0.2f), new Vector3(0.26f, 0.16f, 0.06f) },
                    new[] { 0f, 0f, 0f, 0f, 0f }, (p, t) => Col(Color.Lerp(lt, Color.white, t * 0.4f)));
                // The capsule spans x from -0.26 to 0.26 at a constant radius 0.03. Its colour
                // blends from ice on the -x end to light on the +x end.
                g.Capsule(new Vector3(-0.26f, 0.3f, 0.16f), new Vector3(0.26f, 0.3f, 0.16f), 0.03f, 0.03f, (p, t) => Col(Color.Lerp(ice, lt, t)));
            }, steel);
            // A mirrored pair of glowing eye slits in the effect colour.
            foreach (var s in new[] { -1f, 1f }) B(m.head, new Vector3(s * 0.08f, 0.14f, 0.22f), new Vector3(0.07f, 0.03f, 0.02f), d.fx, true);
            // braços: pauldrons viking + vambraços cristal.
            m.armL.localPosition = new Vector3(-0.62f, 0.78f, 0); m.armR.localPosition = new Vector3(0.62f, 0.78f, 0);
            // Both arms get identical geometry under the same part key, so the sculpt is not
            // mirrored between sides.
            foreach (var arm in new[] { m.armL, m.armR })
                Sculpt.Part(arm, K(d, "braco"), 0.05f, g => {
                    g.Ellipsoid(new Vector3(0, 0.05f, 0), new Vector3(0.26f, 0.26f, 0.26f), p => Col(steel));
                    // This flattened ellipsoid is the pauldron brim. Points above y = 0.19 take
                    // the light colour, which gives it a pale upper rim.
                    g.Ellipsoid(new Vector3(0, 0.16f, 0), new Vector3(0.34f, 0.1f, 0.34f), p => Col(p.y > 0.19f ? lt : steel));
                    // The colour term Max(0, t-0.5)*2 stays at 0 for the upper half of the forearm
                    // and then ramps to 1 at t = 1. For example, t = 0.75 gives 0.5, so only the
                    // lower half blends toward the light crystal colour.
                    Sculpt.Chain(g, new[] { new Vector3(0, -0.1f, 0), new Vector3(0, -0.8f, 0.04f) }, new[] { 0.13f, 0.07f, 0.06f }, (p, t) => Col(Color.Lerp(steel, lt, Mathf.Max(0, t - 0.5f) * 2)));
                }, steel);
            // espada: lâmina = cadeia de cristal serrilhada + cruzeta + punho + pomo.
            m.handR.localPosition = new Vector3(0, -0.88f, 0.06f); m.handL.localPosition = new Vector3(0, -0.88f, 0.06f);
            // The socket is zeroed so the sword boxes below are positioned relative to the hand
            // pivot. The grip and pommel extend toward -z and the blade toward +z.
            m.weaponSocket.localPosition = Vector3.zero;
            var w = m.weaponSocket;
            B(w, new Vector3(0, 0, -0.35f), new Vector3(0.12f, 0.12f, 0.6f), C(""));
            // A glowing pommel sits at the end of the 0.6-long grip, which is centred at z -0.35.
            B(w, new Vector3(0, 0, -0.7f), new Vector3(0.2f, 0.2f, 0.16f), d.fx, true);
            // The crossguard is 0.9 wide at the hilt line. The two ice caps on the next line sit
            // at its ends, x ±0.5.
            B(w, new Vector3(0, 0, 0.02f), new Vector3(0.9f, 0.16f, 0.16f), C(""));
            foreach (var s in new[] { -0.5f, 0.5f }) B(w, new Vector3(s, 0.08f, 0.02f), new Vector3(0.12f, 0.3f, 0.12f), ice);
            // Nine blade segments, each 0.32 long, step 0.3 apart from z 0.32 to 2.72, so
            // neighbours overlap by 0.02. Height tapers as lerp(0.42, 0.12, t²): segment 0 is
            // 0.42, segment 4 (t² = 0.25) is 0.345 and segment 8 is 0.12. Colours alternate ice
            // and light, and glowing edge strips sit just outside each segment at ±(hh/2 + 0.01).
            for (int i = 0; i < 9; i++) { float t = i / 8f, hh = Mathf.Lerp(0.42f, 0.12f, t * t); B(w, new Vector3(0, 0, 0.32f + i * 0.3f), new Vector3(0.08f, hh, 0.32f), i % 2 == 0 ? ice : lt); B(w, new Vector3(0, hh * 0.5f + 0.01f, 0.32f + i * 0.3f), new Vector3(0.05f, 0.04f, 0.32f), d.fx, true); B(w, new Vector3(0, -hh * 0.5f - 0.01f, 0.32f + i * 0.3f), new Vector3(0.05f, 0.04f, 0.32f), d.fx, true); }
            // The white glowing tip at z 3.0 sits just past the last segment's far end (2.72 +
            // 0.16 = 2.88).
            B(w, new Vector3(0, 0, 3.0f), new Vector3(0.06f, 0.08f, 0.2f), Color.white, true);
            // pernas: placas blindadas + débria de gelo.
            m.legL.localPosition = new Vector3(-0.24f, 0, 0); m.legR.localPosition = new Vector3(0.24f, 0, 0);
            foreach (var leg in new[] { m.legL, m.legR })
                Sculpt.Part(leg, K(d, "perna"), 0.05f, g => {
                    g.Ellipsoid(new Vector3(0, -0.36f, 0), new Vector3(0.24f, 0.26f, 0.22f), p => Col(steel));
                    g.Ellipsoid(new Vector3(0, -0.52f, 0.05f), new Vector3(0.2f, 0.16f, 0.26f), p => Col(steel));
                    // A short ice chain near the bottom of each leg, offset to +x.
                    Sculpt.Chain(g, new[] { new Vector3(0.1f, -0.86f, 0.08f), new Vector3(0.18f, -1.08f, 0.06f) }, new[] { 0.04f, 0.03f }, (p, t) => Col(ice));
                }, steel);
            // Adds an EmberFx component to the model root with its colour set to the def's effect
            // colour.
            m.root.gameObject.AddComponent<EmberFx>().color = d.fx;
            return m;
        }

        // ---------- ACHADINHOS: brinquedo vivo (sémi-esfera, babados, olhos grandes) ----------
        /// Olhos cartunescos: claraboia branca + pupila + brilho + sobrancelhas zangadas.
        static void FunEyes(Transform t, float y, float z, float spread, float size, bool angry, float browTilt = 18)
        {
            // s = -1 and +1 mirror every piece across x, so each call builds two eyes.
            foreach (var s in new[] { -1f, 1f })
            {
                // The white base is size wide and 1.25·size tall, which makes the eye slightly
                // oval.
                B(t, new Vector3(s * spread, y, z), new Vector3(size, size * 1.25f, 0.03f), Color.white);
                // The pupil is pulled toward the centre line (0.92 of spread) and drawn slightly
                // low. Its z offset of 0.012 keeps it in front of the white.
                B(t, new Vector3(s * spread * 0.92f, y - size * 0.08f, z + 0.012f), new Vector3(size * 0.55f, size * 0.7f, 0.02f), Ink);
                // The small glowing highlight sits further inward (0.85 of spread), high on the
                // eye and at z + 0.024, in front of the pupil.
                B(t, new Vector3(s * spread * 0.85f, y + size * 0.15f, z + 0.024f), new Vector3(size * 0.2f, size * 0.2f, 0.01f), Color.white, true);
                // Only angry eyes get a brow. The tilt is s·-browTilt about z, so the two brows
                // slope in opposite directions; with the default 18, the -x brow turns +18° and
                // the +x brow turns -18°.
                if (angry)
                    B(t, new Vector3(s * spread, y + size * 0.85f, z + 0.01f), new Vector3(size * 1.2f, size * 0.25f, 0.03f), Ink).transform.localRotation = Quaternion.Euler(0, 0, s * -browTilt);
            }
        }
        /// <summary>
        /// Calls B and then applies an Euler rotation to the new object's local rotation. It
        /// returns the GameObject so callers can adjust it further.
        /// </summary>
        static GameObject Rt(Transform p, Vector3 pos, Vector3 size, Color c, Vector3 euler, bool glow = false)
        { var go = B(p, pos, size, c, glow); go.transform.localRotation = Quaternion.Euler(euler); return go; }

        /// Perna minimalista de brinquedo.
        static void Leg(Transform leg, float len, float w, Color c, Color foot, float footLen = 0.2f)
        { B(leg, new Vector3(0, -len / 2, 0), new Vector3(w, len, w), c); B(leg, new Vector3(0, -len + 0.04f, 0.04f), new Vector3(w + 0.06f, 0.08f, footLen), foot); }

        /// <summary>
        /// FunPigeon and FunBossPigeon share one builder and differ only by its boolean argument.
        /// Any model value not listed falls through to Humanoid.
        /// </summary>
        static CharacterModel FunModel(Transform root, MonsterDef d)
        {
            switch (d.model)
            {
                case MModel.FunShroom:     return FShroom(root, d);
                case MModel.FunToaster:    return FToaster(root, d);
                case MModel.FunBox:        return FBox(root, d);
                case MModel.FunDuck:       return FDuck(root, d);
                case MModel.FunSock:       return FSock(root, d);
                case MModel.FunIceCream:   return FIceCream(root, d);
                case MModel.FunChair:      return FChair(root, d);
                case MModel.FunChicken:    return FChicken(root, d);
                case MModel.FunCart:       return FCart(root, d);
                case MModel.FunCloud:      return FCloud(root, d);
                case MModel.FunScarecrow:  return FScarecrow(root, d);
                case MModel.FunPot:        return FPot(root, d);
                case MModel.FunGhost:      return FGhost(root, d);
                case MModel.FunLlama:      return FLlama(root, d);
                case MModel.FunCabbage:    return FCabbage(root, d);
                case MModel.FunBrick:      return FBrick(root, d);
                case MModel.FunUmbrella:   return FUmbrella(root, d);
                case MModel.FunPineapple:  return FPineapple(root, d);
                case MModel.FunCoxinha:    return FCoxinha(root, d);
                case MModel.FunPastel:     return FPastel(root, d);
                case MModel.FunCapybara:   return FCapybara(root, d);
                case MModel.FunSaci:       return FSaci(root, d);
                case MModel.FunCooler:     return FCooler(root, d);
                case MModel.FunPopcorn:    return FPopcorn(root, d);
                case MModel.FunPigeon:     return FPigeon(root, d, false);
                case MModel.FunBossPigeon: return FPigeon(root, d, true);
                case MModel.FunBossFridge: return FFridgeBoss(root, d);
                case MModel.FunBossWasher: return FWasherBoss(root, d);
                case MModel.FunBossPlates: return FPlatesBoss(root, d);
            }
            return Humanoid(root, d);
        }

        static CharacterModel FShroom(Transform root, MonsterDef d)
        {
            // Marks the model as blob after building a Skeleton. Every part below is a plain box
            // hung on the torso, head or leg bones.
            var m = Skeleton(root, 0.1f); m.blob = true;
            var stem = C("");
            B(m.torso, new Vector3(0, 0.32f, 0), new Vector3(0.46f, 0.5f, 0.42f), stem);
            FunEyes(m.torso, 0.38f, 0.215f, 0.1f, 0.1f, false, 18);
            B(m.torso, new Vector3(0, 0.22f, 0.215f), new Vector3(0.1f, 0.04f, 0.02f), Ink);            // boquinha
            // Mirrored cheek marks sit beside the mouth at the same front z as the eyes.
            foreach (var s in new[] { -1f, 1f }) B(m.torso, new Vector3(s * 0.17f, 0.27f, 0.215f), new Vector3(0.07f, 0.04f, 0.01f), C("ff9ab0"));
            // The head is raised to 0.62 so the cap rests just above the stem, whose top is at
            // 0.32 + 0.25 = 0.57.
            m.head.localPosition = new Vector3(0, 0.62f, 0);
            B(m.head, new Vector3(0, 0.1f, 0), new Vector3(0.92f, 0.28f, 0.88f), d.color);             // chapéu
            B(m.head, new Vector3(0, 0.25f, 0), new Vector3(0.66f, 0.16f, 0.62f), d.color);
            B(m.head, new Vector3(0, -0.04f, 0), new Vector3(0.8f, 0.04f, 0.76f), stem);               // aba
            // Each row holds one spot's x, y and z on the cap. The loop reads the row count with
            // GetLength(0), so adding a row adds a spot.
            float[,] dots = { { -0.25f, 0.2f, 0.2f }, { 0.28f, 0.18f, -0.1f }, { 0.05f, 0.33f, 0.1f }, { -0.1f, 0.24f, -0.28f }, { 0.3f, 0.12f, 0.28f } };
            for (int i = 0; i < dots.GetLength(0); i++) B(m.head, new Vector3(dots[i, 0], dots[i, 1], dots[i, 2]), new Vector3(0.14f, 0.08f, 0.14f), Color.white);
            // The legs get only a foot slab plus a small front box each, with no shaft.
            foreach (var leg in new[] { m.legL, m.legR })
            { B(leg, new Vector3(0, -0.04f, 0.04f), new Vector3(0.24f, 0.12f, 0.34f), C("ff8ac8")); B(leg, new Vector3(0, 0.03f, 0.16f), new Vector3(0.1f, 0.08f, 0.08f), Color.white); }
            m.legL.localPosition = new Vector3(-0.14f, 0, 0); m.legR.localPosition = new Vector3(0.14f, 0, 0);
            return m;
        }

        static CharacterModel FToaster(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.2f);
            // steel is the body colour blended 30% toward black, and it is used for the base
            // plate.
            var body = d.color; var steel = Color.Lerp(body, Color.black, 0.3f);
            var t = m.torso;
            B(t, new Vector3(0, 0.32f, 0), new Vector3(0.78f, 0.56f, 0.5f), body);
            // The band is wider than the body (0.82 against 0.78) but shorter and shallower. It
            // sticks out only at the sides, which reads as a stripe around the body.
            B(t, new Vector3(0, 0.32f, 0), new Vector3(0.82f, 0.48f, 0.46f), Color.Lerp(body, Color.white, 0.2f));   // faixa clara
            B(t, new Vector3(0, 0.04f, 0), new Vector3(0.82f, 0.06f, 0.54f), steel);
            B(t, new Vector3(0.43f, 0.36f, 0.05f), new Vector3(0.06f, 0.16f, 0.06f), C(""));
            B(t, new Vector3(0.43f, 0.46f, 0.05f), new Vector3(0.08f, 0.04f, 0.1f), C("e84848"));      // trava
            // mostrador
            B(t, new Vector3(-0.22f, 0.12f, 0.255f), new Vector3(0.12f, 0.06f, 0.01f), C(""), true);   // relógio
            // For each side it draws a glowing eye box and, above it, an Ink brow rotated s·-18°.
            // This matches the FunEyes angry-brow convention without calling FunEyes.
            foreach (var s in new[] { -1f, 1f }) { B(t, new Vector3(s * 0.15f, 0.38f, 0.255f), new Vector3(0.12f, 0.08f, 0.02f), C(""), true); Rt(t, new Vector3(s * 0.15f, 0.46f, 0.256f), new Vector3(0.16f, 0.03f, 0.02f), Ink, new Vector3(0, 0, s * -18)); }
            B(t, new Vector3(0, 0.22f, 0.256f), new Vector3(0.24f, 0.03f, 0.01f), Ink);                // boquinha zangada
            // fatias saltando
            m.head.localPosition = new Vector3(0, 0.56f, 0);
            // Each slice is a darker outer box with a lighter inner box that is 0.005 deeper, so
            // the lighter face shows on the front and back.
            foreach (var s in new[] { -0.16f, 0.16f })
            { B(m.head, new Vector3(s, 0.08f, 0), new Vector3(0.24f, 0.26f, 0.08f), C("d89a4a")); B(m.head, new Vector3(s, 0.08f, 0), new Vector3(0.2f, 0.22f, 0.085f), C("f0c27a")); }
            foreach (var leg in new[] { m.legL, m.legR })
                B(leg, new Vector3(0, -0.12f, 0), new Vector3(0.12f, 0.16f, 0.16f), C(""));
            m.legL.localPosition = new Vector3(-0.28f, 0, 0); m.legR.localPosition = new Vector3(0.28f, 0, 0);
            // Four small boxes step out in a short row behind and to the left of the body, each
            // moving 0.04 in x and 0.12 in z.
            for (int i = 0; i < 4; i++) B(t, new Vector3(-0.3f - i * 0.04f, 0.05f, -0.3f - i * 0.12f), new Vector3(0.04f, 0.04f, 0.14f), C(""));
            return m;
        }

        static CharacterModel FBox(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.5f);
            var body = d.color; var seam = Color.Lerp(body, Color.black, 0.2f);
            var t = m.torso;
            B(t, new Vector3(0, 0.34f, 0), new Vector3(0.82f, 0.68f, 0.72f), body);
            // The front face of the box is at z 0.36, so the tape at 0.365 and the decals at 0.366
            // sit just in front of it.
            B(t, new Vector3(0, 0.34f, 0.365f), new Vector3(0.8f, 0.1f, 0.01f), C("d8b878"));          // fita
            B(t, new Vector3(0, 0.68f, 0), new Vector3(0.12f, 0.02f, 0.74f), C(""));                   // vinco da tampa
            B(t, new Vector3(-0.2f, 0.46f, 0.366f), new Vector3(0.3f, 0.1f, 0.01f), d.color2);        // etiqueta
            B(t, new Vector3(0.2f, 0.22f, 0.366f), new Vector3(0.12f, 0.12f, 0.01f), C(""));
            // The head pivot sits at the box top (0.34 + 0.34 = 0.68), so the mouth, eyes and
            // flaps act as the lid.
            m.head.localPosition = new Vector3(0, 0.7f, 0);
            B(m.head, new Vector3(0, -0.02f, 0.1f), new Vector3(0.7f, 0.04f, 0.5f), C("1a1210"));      // boca cavada
            FunEyes(m.head, 0.02f, 0.36f, 0.12f, 0.1f, true);                                         // olho zangado na tampa
            // The two flaps are mirrored and tilted ±30° about z, so they open outward.
            foreach (var s in new[] { -1f, 1f }) Rt(m.head, new Vector3(s * 0.3f, 0.12f, 0), new Vector3(0.32f, 0.03f, 0.7f), seam, new Vector3(0, 0, s * 30)); // abas laterais
            foreach (var leg in new[] { m.legL, m.legR })
                Leg(leg, 0.5f, 0.1f, C(""), C("e84848"), 0.26f);
            m.legL.localPosition = new Vector3(-0.2f, 0, 0); m.legR.localPosition = new Vector3(0.2f, 0, 0);
            return m;
        }

        static CharacterModel FDuck(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0.05f); m.blob = true;
            var body = d.color; var belly = d.color2;
            B(m.torso, new Vector3(0, 0.3f, -0.05f), new Vector3(0.84f, 0.58f, 1f), body);
            B(m.torso, new Vector3(0, 0.48f, -0.48f), new Vector3(0.44f, 0.3f, 0.2f), Color.Lerp(body, Color.white, 0.15f));
            // The wings are mirrored and tilted ±10°, and their colour is the body blended a
            // quarter of the way toward the belly colour.
            foreach (var s in new[] { -1f, 1f }) Rt(m.torso, new Vector3(s * 0.43f, 0.35f, -0.05f), new Vector3(0.06f, 0.26f, 0.5f), Color.Lerp(body, belly, 0.25f), new Vector3(0, 0, s * 10)); // asas
            // The head is moved up and forward by 0.3 so it sits over the front of the body.
            m.head.localPosition = new Vector3(0, 0.62f, 0.3f);
            B(m.head, new Vector3(0, 0.2f, 0), new Vector3(0.5f, 0.46f, 0.46f), body);
            B(m.head, new Vector3(0, 0.12f, 0.3f), new Vector3(0.34f, 0.1f, 0.24f), belly);            // bico
            B(m.head, new Vector3(0, 0.07f, 0.28f), new Vector3(0.3f, 0.06f, 0.2f), Color.Lerp(belly, Color.black, 0.15f)); // papo
            FunEyes(m.head, 0.3f, 0.235f, 0.12f, 0.11f, true, 12);
            // This flat plate is slightly larger than the body's footprint (0.9 × 1.06 against
            // 0.84 × 1.0) and lies at y 0.02.
            B(m.torso, new Vector3(0, 0.02f, 0), new Vector3(0.9f, 0.04f, 1.06f), C("8ad8ff"));        // barriga clara
            return m;
        }

        static CharacterModel FSock(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0f); m.blob = true;
            // The sock ignores d.color. Random.Range with an int upper bound excludes that bound,
            // so any of the five palette entries can be picked, and each build of the same def may
            // differ.
            var colors = new[] { C("e86a4a"), C("4a8aff"), C("8ad84a"), C("b86aff"), C("") };
            var body = colors[UnityEngine.Random.Range(0, colors.Length)];
            var t = m.torso;
            B(t, new Vector3(0, 0.45f, 0), new Vector3(0.32f, 0.6f, 0.3f), body);                     // cano
            B(t, new Vector3(0, 0.12f, 0.12f), new Vector3(0.32f, 0.24f, 0.54f), body);               // pé (aponta pra frente)
            // Three stripes, 0.14 apart, are made 0.015 wider and 0.01 deeper than the shaft, so
            // they show around it.
            for (int i = 0; i < 3; i++) B(t, new Vector3(0, 0.3f + i * 0.14f, 0), new Vector3(0.335f, 0.05f, 0.31f), Color.white); // listras
            B(t, new Vector3(0, 0.78f, 0), new Vector3(0.34f, 0.08f, 0.32f), Color.white);            // bainha
            B(t, new Vector3(0, 0.12f, 0.395f), new Vector3(0.3f, 0.2f, 0.02f), Color.Lerp(body, Color.white, 0.5f)); // etiqueta
            B(t, new Vector3(0.06f, 0.08f, 0.4f), new Vector3(0.08f, 0.08f, 0.02f), C(""));           // furinho
            FunEyes(t, 0.58f, 0.16f, 0.07f, 0.08f, false);
            B(t, new Vector3(0, 0.47f, 0.16f), new Vector3(0.08f, 0.06f, 0.02f), Ink);
            // The head bone is moved even though nothing is attached to it here, and the eyes and
            // mouth are on the torso instead.
            m.head.localPosition = new Vector3(0, 0.6f, 0.15f);
            return m;
        }

        static CharacterModel FIceCream(Transform root, MonsterDef d)
        {
            var m = Skeleton(root, 0f); m.blob = true;
            var cream = d.color2; var shade = Color.Lerp(cream, Color.black, 0.2f);
            var t = m.torso;
            // The three cone tiers widen upward from 0.18 to 0.42, so the point is at the bottom
            // and the widest tier meets the scoops.
            B(t, new Vector3(0, 0.12f, 0), new Vector3(0.18f, 0.24f, 0.18f), cream);                  // ponta
            B(t, new Vector3(0, 0.3f, 0), new Vector3(0.3f, 0.2f, 0.3f), cream);
            B(t, new Vector3(0, 0.46f, 0), new Vector3(0.42f, 0.16f, 0.42f), cream);                  // topo
            // Three stripes are tilted 35° about z, and each is wider, higher and further forward
            // than the last.
            for (int i = 0; i < 3; i++) Rt(t, new Vector3(0, 0.2f + i * 0.12f, 0.16f + i * 0.04f), new Vector3(0.3f + i * 0.08f, 0.02f, 0.02f), shade, new Vector3(0, 0, 35));
            m.head.localPosition = new Vector3(0, 0.56f, 0);
            // Only the bottom scoop follows the def's colour, and the two upper scoops use fixed
            // colours.
            var scoops = new[] { d.color, C(""), C("") };
            B(m.head, new Vector3(0, 0.08f, 0), new Vector3(0.56f, 0.24f, 0.56f), scoops[0]);
            B(m.head, new Vector3(0, 0.3f, 0), new Vector3(0.46f, 0.24f, 0.46f), scoops[1]);
            B(m.head, new Vector3(0, 0.5f, 0), new Vector3(0.34f, 0.2f, 0.34f), scoops[2]);
            B(m.head, new Vector3(0.04f, 0.64f, 0), new Vector3(0.1f, 0.1f, 0.1f), C("e8304a"));      // cereja
            // Four drips spread across x in steps of 0.13. Odd-numbered drips hang 0.06 lower and
            // are 0.08 taller: i = 1 gives y -0.14 and height 0.22, while i = 0 gives y -0.08 and
            // height 0.14. They share the bottom scoop's colour.
            for (int i = 0; i < 4; i++) B(m.head, new Vector3(-0.2f + i * 0.13f, -0.08f - (i % 2) * 0.06f, 0.26f), new Vector3(0.08f, 0.14f + (i % 2) * 0.08f, 0.06f), scoops[0]); // escorrido
            FunEyes(m.head, 0.3f, 0.235f, 0.1f, 0.09f, false);
            B(m.head, new Vector3(0, 0.18f, 0.282f), new Vector3(0.1f, 0.06f, 0.02f), Ink);
            return m;
        }
    }
}
