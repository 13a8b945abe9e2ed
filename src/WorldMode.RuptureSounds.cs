/*
 * Builds the Corromper icons and menu sounds in code at runtime. RnBakeIcon paints one 112×112
 * straight-alpha texture per kind from signed-distance shapes, and the kind index picks one colour
 * from each of four seven-entry palettes plus a fixed set of painters. The six sound buffers are
 * synthesized sample by sample at RnSR. Each one goes through RnClip, which normalizes it and
 * fades its tail. RnEnsureSounds must run before RnPlay has non-null clips, and RnPlay spreads
 * playback over a small shared pool of sources. A seeded roll decides whether the map is open, and
 * CorruptGroundAt reads per-cell heights only in that case.
 */
using System;
using UnityEngine;

namespace SelvaNex
{
    // ─── Bake de ícones do Corromper (gerados por código, nunca sobem no push) ───
    // Todo o símbolo nasce dentro do quad, vinheta e tudo: sem alfa escalonado entre
    // pixels, o upscale borrado da UI faz as bordas pulsarem sozinhas.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Used below as the fixed seeds of the noise generators in RnSynthBoom and RnSynthDenied,
        /// so those clips come out sample-for-sample the same in every session.
        /// </summary>
        private const int PTile = 11;
        private const int PPolished = 23;


        /// <summary>
        /// One translucent glow colour per icon kind, indexed by kind. It tints the soft radial
        /// halo under every icon, and also the eye and the outer thorn colour.
        /// </summary>
        static readonly UnityEngine.Color[] RnNode = {
            new UnityEngine.Color(0.86f, 0.32f, 1f, 0.32f),
            new UnityEngine.Color(1f, 0.22f, 0.55f, 0.26f),
            new UnityEngine.Color(1f, 0.55f, 0.22f, 0.28f),
            new UnityEngine.Color(1f, 0.12f, 0.28f, 0.30f),
            new UnityEngine.Color(1f, 0.3f, 0.34f, 0.3f),
            new UnityEngine.Color(1f, 0.32f, 0.45f, 0.34f),
            new UnityEngine.Color(1f, 0.18f, 0.38f, 0.4f)
        };
        /// <summary>
        /// Opaque bright crack colour per kind. RnBakeIcon also blends it toward white to get the
        /// "hot" highlight.
        /// </summary>
        static readonly UnityEngine.Color[] RnCrack = {
            new UnityEngine.Color(1f, 0.9f, 1f, 1f), new UnityEngine.Color(1f, 0.85f, 0.94f, 1f),
            new UnityEngine.Color(1f, 0.9f, 0.5f, 1f), new UnityEngine.Color(1f, 0.94f, 0.8f, 1f),
            new UnityEngine.Color(1f, 0.95f, 0.7f, 1f), new UnityEngine.Color(1f, 0.8f, 0.4f, 1f),
            new UnityEngine.Color(1f, 1f, 0.8f, 1f)
        };
        /// <summary>
        /// Darkest body tone per kind. Body shading lerps from this toward RnLight, and alpha
        /// defaults to 1 with the three-argument constructor.
        /// </summary>
        static readonly UnityEngine.Color[] RnDeep = {
            new UnityEngine.Color(0.15f, 0.06f, 0.26f), new UnityEngine.Color(0.08f, 0.03f, 0.15f),
            new UnityEngine.Color(0.12f, 0.05f, 0.04f), new UnityEngine.Color(0.03f, 0.01f, 0.04f),
            new UnityEngine.Color(0.3f, 0.22f, 0.02f), new UnityEngine.Color(0.06f, 0.03f, 0.07f),
            new UnityEngine.Color(0.26f, 0.04f, 0.08f)
        };
        /// <summary>
        /// Lit body tone per kind, the bright end of the deep-to-light body gradient.
        /// </summary>
        static readonly UnityEngine.Color[] RnLight = {
            new UnityEngine.Color(0.55f, 0.18f, 0.62f), new UnityEngine.Color(0.35f, 0.1f, 0.2f),
            new UnityEngine.Color(0.62f, 0.28f, 0.1f), new UnityEngine.Color(0.55f, 0.04f, 0.1f),
            new UnityEngine.Color(0.8f, 0.8f, 0.8f), new UnityEngine.Color(0.12f, 0.06f, 0.13f),
            new UnityEngine.Color(0.85f, 0.12f, 0.25f)
        };

        // Âncoras dos estilhaços, chifres e espinhos, em coordenadas do ícone.
        static readonly UnityEngine.Vector2[] RnShardL = { RnV(-1.03f, -0.96f), RnV(-0.45f, -0.39f),
            RnV(-0.62f, AltarStepRise), RnV(-0.48f, 0.38f), RnV(-0.42f, QdHold / 3f) };
        /// <summary>
        /// Mirror image of RnShardL across the vertical axis: the same anchors with x negated.
        /// </summary>
        static readonly UnityEngine.Vector2[] RnShardR = { RnV(1.03f, -0.96f), RnV(0.45f, -0.39f),
            RnV(0.62f, AltarStepRise), RnV(0.48f, 0.38f), RnV(0.42f, QdHold / 3f) };
        /// <summary>
        /// Two bottom shard polygons, one wide and one narrow, painted under the crystal in kinds 1
        /// and 5.
        /// </summary>
        static readonly UnityEngine.Vector2[] RnShardB = { RnV(-0.78f, -1.02f), RnV(0.78f, -1.02f),
            RnV(0.36f, -0.79f), RnV(-0.36f, -0.79f) };
        static readonly UnityEngine.Vector2[] RnShardB2 = { RnV(0.1f, -1.04f), RnV(0.16f, -0.85f),
            RnV(-0.16f, -0.85f), RnV(-0.1f, -1.04f) };
        static readonly UnityEngine.Vector2[] RnHornL = { RnV(-0.78f, 0.72f), RnV(-0.17f, 1f),
            RnV(-0.35f, 0.54f), RnV(-0.4f, 0.34f), RnV(-0.5f, AltarTopR / 100f) };
        static readonly UnityEngine.Vector2[] RnHornR = { RnV(0.78f, 0.72f), RnV(0.17f, 1f),
            RnV(0.35f, 0.54f), RnV(0.4f, 0.34f), RnV(0.5f, AltarTopR / 100f) };
        /// <summary>
        /// Two small spike polygons above the skull, used only by kind 3.
        /// </summary>
        static readonly UnityEngine.Vector2[] RnSpikeTopA = { RnV(0f, 1.04f), RnV(0.1f, 0.85f), RnV(-0.1f, 0.85f) };
        static readonly UnityEngine.Vector2[] RnSpikeTopB = { RnV(0.1f, 1.01f), RnV(0.2f, 0.87f), RnV(0.05f, 0.83f) };
        // Traços que partem do coração (ou de um galho), nunca de um ponto solto.
        static readonly UnityEngine.Vector2[][] RnCrackA = {
            new[] { RnV(0f, -0.05f), RnV(-0.07f, 0.12f), RnV(-0.42f, 0.34f), RnV(-0.9f, 0.55f) },
            new[] { RnV(0f, -0.05f), RnV(0.36f, 0.36f), RnV(0.75f, 0.19f) },
            new[] { RnV(-0.26f, -0.05f), RnV(-0.55f, -0.17f), RnV(-1f, AltarStepRise) },
            new[] { RnV(0.16f, -0.05f), RnV(0.5f, -0.15f), RnV(0.86f, -0.4f) },
            new[] { RnV(-0.09f, -0.3f), RnV(-0.27f, -0.49f), RnV(-0.68f, -0.73f) }
        };
        /// <summary>
        /// Same as RnCrackA except for the first polyline, which runs down to the lower right
        /// instead of up to the upper left. Kinds 1 and 5 pass both sets, so both variants of that
        /// branch appear.
        /// </summary>
        static readonly UnityEngine.Vector2[][] RnCrackB = {
            new[] { RnV(0f, -0.05f), RnV(0.06f, -0.27f), RnV(0.3f, -0.5f), RnV(0.62f, -0.99f) },
            new[] { RnV(0f, -0.05f), RnV(0.36f, 0.36f), RnV(0.75f, 0.19f) },
            new[] { RnV(-0.26f, -0.05f), RnV(-0.55f, -0.17f), RnV(-1f, AltarStepRise) },
            new[] { RnV(0.16f, -0.05f), RnV(0.5f, -0.15f), RnV(0.86f, -0.4f) },
            new[] { RnV(-0.09f, -0.3f), RnV(-0.27f, -0.49f), RnV(-0.68f, -0.73f) }
        };

        /// <summary>
        /// Sample rate of every synthesized clip. Sample counts below divide by it; for example,
        /// 52920 / 44100 gives the chime 1.2 s.
        /// </summary>
        const int RnSR = 44100;
        /// <summary>
        /// Clips are cached statically for the whole session. RnEnsureSounds treats a non-null
        /// rnTick as "already built".
        /// </summary>
        static UnityEngine.AudioClip rnTick, rnChime, rnBoom, rnDenied, rnRumble, rnTear;
        /// <summary>
        /// Counts failed build attempts. Once it exceeds 2, RnEnsureSounds stops trying.
        /// </summary>
        static int rnSndFails;
        /// <summary>
        /// Hidden host object for the AudioSource pool, created on first play and kept across scene
        /// loads.
        /// </summary>
        static UnityEngine.GameObject rnSndGo;
        static UnityEngine.AudioSource[] rnSrc;
        /// <summary>
        /// Index of the next pool source to use, wrapping modulo the pool size.
        /// </summary>
        static int rnSrcNext;

        // Corromper: o mapa só abre em metade das sementes (mesmo teste em todos os clientes).
        bool corruptOpenMap;
        // Altura do chão sob cada célula; só existe no mapa aberto.
        float[] cGround;

        /// <summary>
        /// Here CathGarden sets the resting pitch of the first denied thump, and ItemPond seeds the
        /// tear noise.
        /// </summary>
        const float CathGarden = 58f;
        const int ItemPond = 53;


        public static WorldMode I;

        /// <summary>
        /// Here LairRSafe is the starting drone pitch of the rumble, QdHold is a chime decay rate
        /// and a shard anchor term, and TrSpeed is the boom's base pitch and the denied glide
        /// depth.
        /// </summary>
        const float LairRSafe = 38f;
        const float QdHold = 4.8f;
        const float TrSpeed = 34f;



        /// <summary>
        /// Returns twelve thorn quads spaced 30° apart around the heart centre (0,-0.05), starting
        /// at 15°. Each quad has two base corners at radius NarrIn, ±0.085 sideways, and a shoulder
        /// at tip·0.6+0.18. Its tip sits at 0.98 for even i and 0.84 for odd i, so long and short
        /// thorns alternate. The shoulder and tip lean toward +tn, which bends each thorn slightly.
        /// For i=0: angle 15°, tip radius 0.98, shoulder radius 0.768.
        /// </summary>
        static UnityEngine.Vector2[][] RnHeartThorns()
        {
            var h = new UnityEngine.Vector2[12][];
            var hc = RnV(0f, -0.05f);
            for (int i = 0; i < 12; i++)
            {
                // Thorn i points at i·30°+15°; for example, i=3 gives 105°.
                float at = (i * 30f + 15f) * Mathf.Deg2Rad;
                var outDir = new UnityEngine.Vector2(Mathf.Cos(at), Mathf.Sin(at));
                // Perpendicular to outDir (rotated 90° counter-clockwise), used for the sideways
                // width and lean of each thorn.
                var tn = new UnityEngine.Vector2(-outDir.y, outDir.x);
                float tip = i % 2 == 0 ? 0.98f : 0.84f;
                h[i] = new[] { hc + outDir * NarrIn + tn * 0.085f, hc + outDir * (tip * 0.6f + 0.18f) + tn * 0.05f,
                    hc + outDir * tip + tn * 0.035f, hc + outDir * NarrIn - tn * 0.085f };
            }
            return h;
        }

        // Coração: corpo sombreado por setores, brilho no centro e veias por cima
        // (pw = tamanho de um píxel).
        static void RnPaintHeart(ref UnityEngine.Color o, UnityEngine.Vector2 p, float pw,
            UnityEngine.Color deep, UnityEngine.Color light, UnityEngine.Color crack, UnityEngine.Color hot, UnityEngine.Color ol,
            System.Collections.Generic.List<Vector4> veins)
        {
            // Heart distance field centred at (0,-0.6). The point is divided by 1.05 and the
            // distance multiplied by 1.05, so the shape grows but sd stays in icon units and
            // pw-based edge smoothing still matches the pixel size.
            float sd = RnSdHeart((p - RnV(0f, -0.6f)) / 1.05f) * 1.05f;
            // Pixels more than 0.1 outside the heart get neither outline nor body, which skips all
            // the work below for most of the icon.
            if (sd > 0.1f)
            {
                return;
            }
            // Outline first: its coverage uses sd-0.05, so it reaches 0.05 beyond the body edge.
            // The body drawn afterwards hides its inner part and leaves a ring.
            RnOver(ref o, ol, RnCov(sd - 0.05f, pw));
            // Body coverage. Zero means only the outline reaches this pixel, so shading and veins
            // are skipped.
            float c = RnCov(sd, pw);
            if (c <= 0f)
            {
                return;
            }
            var d = p - RnV(0f, 0.02f);
            float r = d.magnitude;
            // Angle around (0,0.02) split into nine repeating sectors, with th running 0 to 1
            // inside each. The first half of a sector is lifted by 0.14 and the second lowered by
            // 0.02. The left half of the heart gets +0.1, and the RnSs term darkens toward the
            // edge.
            float th = Mathf.Repeat(Mathf.Atan2(d.y, d.x) / (Mathf.PI * 2f) * 9f, 1f);
            float h = AltarStepRise + 0.22f * p.y + (th < 0.5f ? 0.14f : -0.02f)
                + (p.x < 0f ? 0.1f : 0f) - RnSs(-0.16f, 0f, sd) * AltarStepRise;
            var body = Color.Lerp(deep, light, Mathf.Clamp01(h));
            // Min(th,1-th) is the fraction of a sector to its nearest boundary, and 0.698 ≈ 2π/9
            // turns that into radians; times r this approximates the arc distance to the boundary.
            // The next line darkens thin lines along the nine boundaries, faded out within radius
            // 0.15 of the centre.
            float sector = Mathf.Min(th, 1f - th) * 0.698f * r;
            body = Color.Lerp(body, RnMul(deep, 0.5f), RnCov(sector - 0.01f, pw) * 0.5f * Mathf.Clamp01(r / 0.15f));
            // Glow that rises toward the centre inside radius HouseFloorY. The crack tint uses
            // inner², and white uses inner⁴, so the white core is smaller than the tinted one.
            float inner = Mathf.Clamp01(1f - r / HouseFloorY);
            body = Color.Lerp(body, crack, inner * inner * RiftClose);
            body = Color.Lerp(body, UnityEngine.Color.white, Mathf.Pow(inner, 4f) * 0.8f);
            // Opacity is carried by coverage c alone, so the colour itself is made opaque before
            // compositing.
            body.a = 1f;
            RnOver(ref o, body, c);
            // Starts far beyond any distance inside the [-1,1] square, so a pixel with no vein
            // nearby gets no vein line; the loop keeps the nearest segment distance.
            float vd = 9f;
            for (int i = 0; i < veins.Count; i++)
            {
                var v = veins[i];
                vd = Mathf.Min(vd, RnSdSeg(p, new UnityEngine.Vector2(v.x, v.y), new UnityEngine.Vector2(v.z, v.w)));
            }
            // Veins are drawn after the body so they sit on top of it. The body coverage c is
            // passed along with the distance.
            RnPaintGlowLine(ref o, vd, pw, crack, hot, c);
        }

        // Desenha o ícone em RGBA puro (alfa reto).
        static UnityEngine.Texture2D RnBakeIcon(int kind)
        {
            // 112 sample points span [-1,1], a step of about 0.0179, but px is 2.2/112 ≈ 0.0196.
            // Edges are therefore smoothed over slightly more than one pixel.
            const int pixels = 112;
            const float px = 2.2f / pixels;
            var data = new UnityEngine.Color32[pixels * pixels];
            var deep = RnDeep[kind];
            var light = RnLight[kind];
            var crack = RnCrack[kind];
            var node = RnNode[kind];
            // Near-opaque dark outline colour shared by every part painted in the icon.
            var halo = new UnityEngine.Color(0.035f, 0.01f, 0.05f, 0.95f);
            // Highlight colour: the crack colour blended toward white by 0.75 for kinds 5 and 6,
            // and by NarrIn for the others.
            var hot = Color.Lerp(crack, UnityEngine.Color.white, kind >= 5 ? 0.75f : NarrIn);
            // Crown colour; only kind 6 blends it toward white.
            var chain = Color.Lerp(new UnityEngine.Color(1f, 0.22f, 0.38f), UnityEngine.Color.white, kind == 6 ? NarrOut : 0f);
            // Veins and thorns are built only for kind 6, which is the only kind that reaches the
            // default branch using them. They are rebuilt on every bake.
            var veins = kind == 6 ? RnHeartVeins() : null;
            var thorn = kind == 6 ? RnHeartThorns() : null;
            for (int y = 0; y < pixels; y++)
            {
                for (int x = 0; x < pixels; x++)
                {
                    // Pixel centres map to [-1,1]; for example, x=0 gives -0.991 and x=111 gives
                    // 0.991.
                    var p = new UnityEngine.Vector2((x + .5f) / pixels * 2f - 1f, (y + .5f) / pixels * 2f - 1f);
                    // Starts fully transparent. Each layer below is composited over the previous
                    // ones, so call order decides what sits on top.
                    var o = new UnityEngine.Color(1f, 1f, 1f, 0f);
                    // Soft radial halo in the node colour, at most 0.22 strength at the centre and
                    // falling to zero at radius 0.98. RuneTrigger shapes the falloff.
                    RnOver(ref o, node, 0.22f * Mathf.Pow(Mathf.Clamp01(1f - p.magnitude / 0.98f), RuneTrigger));
                    // One case per kind. Shards, horns and spikes are painted before the central
                    // crystal or skull so it overlaps them, and crowns and eyes come last.
                    switch (kind)
                    {
                        case 0:
                            RnPaintCrystal(ref o, p, px, 1f, 1f, 0f, deep, light, halo,
                                RnCrackA, null, crack, hot);
                            break;
                        case 1:
                            RnPaintShard(ref o, p, px, RnShardL, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardR, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardB, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardB2, deep, light, halo);
                            RnPaintCrystal(ref o, p, px, 1f, 1f, 0f, deep, light, halo,
                                RnCrackA, RnCrackB, crack, hot);
                            break;
                        case 2:
                            RnPaintShard(ref o, p, px, RnShardL, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardR, deep, light, halo);
                            RnPaintCrystal(ref o, p, px, 1.22f, 1f, 0f, deep, light, halo,
                                RnCrackB, null, crack, hot);
                            RnPaintEye(ref o, p, px, RnV(0f, 0.08f), 1f, crack, node, halo);
                            break;
                        case 3:
                            RnPaintHorn(ref o, p, px, RnHornL, deep, light, crack, halo);
                            RnPaintHorn(ref o, p, px, RnHornR, deep, light, crack, halo);
                            RnPaintShard(ref o, p, px, RnSpikeTopA, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnSpikeTopB, deep, light, halo);
                            RnPaintSkull(ref o, p, px, deep, light, crack, hot, halo);
                            break;
                        case 4:
                            RnPaintCrystal(ref o, p, px, 1f, 0.92f, -0.08f, deep, light, halo,
                                RnCrackA, null, crack, hot);
                            RnPaintCrown(ref o, p, px, UnityEngine.Vector2.zero, 1f, chain, halo);
                            break;
                        case 5:
                            RnPaintShard(ref o, p, px, RnShardL, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardR, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardB, deep, light, halo);
                            RnPaintShard(ref o, p, px, RnShardB2, deep, light, halo);
                            RnPaintCrystal(ref o, p, px, 1.15f, 0.92f, -0.08f, deep, light, halo,
                                RnCrackA, RnCrackB, crack, hot);
                            RnPaintCrown(ref o, p, px, UnityEngine.Vector2.zero, 1f, chain, halo);
                            RnPaintEye(ref o, p, px, RnV(0f, -0.14f), 0.72f, crack, node, halo);
                            break;
                        // Reached by kind 6. Any larger kind would already fail on the seven-entry
                        // palette lookups above.
                        default:
                            {
                                // Distance to the union of all twelve thorns, taken as the minimum
                                // over the individual polygons.
                                float hd = 9f;
                                for (int s = 0; s < thorn.Length; s++)
                                {
                                    hd = Mathf.Min(hd, RnSdPoly(p, thorn[s]));
                                }
                                // Same 0.1 cut-off as the heart. The outline extends 0.035 beyond
                                // each thorn.
                                if (hd < 0.1f)
                                {
                                    RnOver(ref o, halo, RnCov(hd - 0.035f, px));
                                    float tc = RnCov(hd, px);
                                    if (tc > 0f)
                                    {
                                        // tt is 0 at radius NarrIn from the heart centre and
                                        // reaches 1 at NarrIn+0.5. Thorns shift from brightened
                                        // deep toward the node colour, and tt above 0.75 blends in
                                        // the highlight at the tips.
                                        float tt = Mathf.Clamp01(((p - RnV(0f, -0.05f)).magnitude - NarrIn) / 0.5f);
                                        var tc2 = Color.Lerp(RnMul(deep, 1.6f), node, tt * tt);
                                        tc2 = Color.Lerp(tc2, hot, RnSs(0.75f, 1f, tt) * 0.6f);
                                        tc2.a = 1f;
                                        RnOver(ref o, tc2, tc);
                                    }
                                }
                                // The heart is painted after the thorns so it covers their bases,
                                // and a smaller crown (scale 0.55) goes on top at (0,0.285).
                                RnPaintHeart(ref o, p, px, deep, light, crack, hot, halo, veins);
                                RnPaintCrown(ref o, p, px, RnV(0f, 0.285f), 0.55f, chain, halo);
                                break;
                            }
                    }
                    // Row-major storage: index = y·112 + x.
                    data[y * pixels + x] = o;
                }
            }
            // The texture name carries the kind, e.g. "RupturaIcon3".
            return RnFinish(RnNewTex("RupturaIcon" + kind, pixels, pixels, false), data);
        }

        // ─── síntese ───

        // Cria os clipes uma vez por sessão.
        static void RnEnsureSounds()
        {
            // Returns once clips exist or after three failed attempts (rnSndFails at 3 or more).
            if (rnTick != null || rnSndFails > 2)
            {
                return;
            }
            try
            {
                rnTick = RnClip("RupturaTick", RnSynthTick());
                rnChime = RnClip("RupturaChime", RnSynthChime());
                rnBoom = RnClip("RupturaBoom", RnSynthBoom());
                rnDenied = RnClip("RupturaDenied", RnSynthDenied());
                rnRumble = RnClip("RupturaRumble", RnSynthRumble());
                rnTear = RnClip("RupturaTear", RnSynthTear());
            }
            catch (Exception e)
            {
                rnSndFails++; // três tentativas e desiste para o resto da sessão
                Debug.LogException(e);
            }
        }

        static void RnPlay(UnityEngine.AudioClip c, float vol, float pitch)
        {
            // Nothing plays without a clip or without the Sfx instance, whose sfxVolume scales
            // every sound.
            if (c == null || Sfx.I == null)
            {
                return;
            }
            // The pool is created lazily on the first play. It is hidden from the hierarchy and
            // kept across scene loads, so it is built once per session unless destroyed.
            if (rnSndGo == null)
            {
                rnSndGo = new UnityEngine.GameObject("CorruptMenuSfx") { hideFlags = HideFlags.HideInHierarchy };
                UnityEngine.Object.DontDestroyOnLoad(rnSndGo);
                // Five non-spatial 2D sources, so up to five sounds overlap. A sixth play reuses
                // the oldest source and restarts it with the new clip.
                rnSrc = new UnityEngine.AudioSource[5];
                for (int i = 0; i < rnSrc.Length; i++)
                {
                    var s = rnSndGo.AddComponent<UnityEngine.AudioSource>();
                    s.playOnAwake = false;
                    s.spatialBlend = 0f;
                    rnSrc[i] = s;
                }
            }
            var src = rnSrc[rnSrcNext];
            // The index advances before the null check, so a destroyed source is simply skipped
            // and the next call moves on.
            rnSrcNext = (rnSrcNext + 1) % rnSrc.Length;
            if (src == null)
            {
                return;
            }
            src.clip = c;
            // Final volume is clamped to [0,1]; for example, 0.8 at sfxVolume 1.5 gives 1.2,
            // clamped to 1.
            src.volume = Mathf.Clamp01(vol * Sfx.I.sfxVolume);
            // Pitch is kept within 0.5 to 2; a request of 3 plays at 2.
            src.pitch = Mathf.Clamp(pitch, 0.5f, 2f);
            src.Play();
        }

        // Normaliza pelo pico e aplica uma rampa de saída no fim do clipe para não estalar.
        static UnityEngine.AudioClip RnClip(string name, float[] d)
        {
            // Largest absolute sample value, used as the reference for normalization.
            float peak = 0f;
            for (int i = 0; i < d.Length; i++)
            {
                peak = Mathf.Max(peak, Mathf.Abs(d[i]));
            }
            // Near-silent buffers are left unscaled, avoiding a huge gain on a peak close to zero.
            if (peak > 0.0001f)
            {
                // After scaling, the loudest sample equals RiftClose in magnitude. The buffer is
                // changed in place.
                float gain = RiftClose / peak;
                for (int i = 0; i < d.Length; i++)
                {
                    d[i] *= gain;
                }
            }
            const int fade = 147; // 3,3 ms: abaixo do limiar de percepção
            // A clip shorter than the fade length is faded over its whole length.
            int f = Mathf.Min(d.Length, fade);
            for (int i = 0; i < f; i++)
            {
                // Linear ramp to zero at the end: the last sample gets 0/147 and the one 146
                // samples earlier gets 146/147.
                d[d.Length - 1 - i] *= i / (float)f;
            }
            // Mono, non-streamed clip at RnSR with one frame per sample.
            var clip = UnityEngine.AudioClip.Create(name, d.Length, 1, RnSR, false);
            clip.SetData(d, 0);
            return clip;
        }

        // Clique curto de seleção.
        static float[] RnSynthTick()
        {
            // 3969 samples, 0.09 s.
            int n = 3969;
            var d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                // 2 ms linear attack times a fast exponential decay. At t=0.002, env = exp(-0.11)
                // ≈ 0.90.
                float env = Mathf.Min(1f, t / 0.002f) * Mathf.Exp(-t * 55f);
                // Each constant inside Sin is multiplied by t in seconds, so it is an angular
                // frequency in radians per second. The upper partial also decays faster, by
                // CorruptDonutOuter.
                d[i] = (Mathf.Sin(4775.221f * t) * RollTime
                    + Mathf.Sin(7162.8315f * t) * 0.18f * Mathf.Exp(-t * CorruptDonutOuter)) * env;
            }
            return d;
        }

        // Sino com parciais inarmônicas, suavizado por um passa-baixa simples.
        static float[] RnSynthChime()
        {
            // 52920 samples, 1.2 s.
            int n = 52920;
            var d = new float[n];
            // Partial ratios relative to the base frequency. The 1.003 partial sits just above the
            // fundamental and beats slowly against it.
            float[] ratio = { 1f, 2f, 2.76f, 4.07f, 1.003f };
            float[] amp = { 0.5f, 0.2f, 0.14f, 0.05f, AltarStepRise };
            // Higher partials get larger decay rates, so the tone mellows as it rings.
            float[] decay = { 3.2f, QdHold, 7f, 11f, RippleSpeed };
            float lp = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                float s = 0f;
                for (int k = 0; k < ratio.Length; k++)
                {
                    s += Mathf.Sin(3690.3035f * ratio[k] * t) * amp[k] * Mathf.Exp(-t * decay[k]);
                }
                // 3 ms linear attack to avoid a click at the start.
                s *= Mathf.Min(1f, t / 0.003f);
                // One-pole low-pass: lp moves a fraction NarrIn of the way toward the raw sample
                // each step.
                lp += NarrIn * (s - lp);
                d[i] = lp;
            }
            return d;
        }

        // Estrondo grave com queda de tom, baque de ruído filtrado e chiado no ataque.
        static float[] RnSynthBoom()
        {
            // 57329 samples, about 1.3 s.
            int n = 57329;
            var d = new float[n];
            var rng = new System.Random(PTile);
            float phase = 0f;
            float lp1 = 0f;
            float lp2 = 0f;
            float hiss = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                // Phase is accumulated instead of computed from t, so the pitch can glide without
                // jumps. The frequency starts at TrSpeed+72 Hz and decays toward TrSpeed; after
                // 0.1 s about 29 Hz of the extra 72 remains.
                phase += Mathf.PI * 2f * (TrSpeed + 72f * Mathf.Exp(-t * 9f)) / RnSR;
                float noise = (float)(rng.NextDouble() * 2d - 1d);
                // Two cascaded low-passes on the same white noise give the dark thud, while hiss
                // follows the noise more quickly with coefficient NarrOut.
                lp1 += 0.05f * (noise - lp1);
                lp2 += 0.05f * (lp1 - lp2);
                hiss += NarrOut * (noise - hiss);
                float body = Mathf.Sin(phase) * Mathf.Exp(-t * 3f);
                float harm = Mathf.Sin(phase * 2.02f) * 0.28f * Mathf.Exp(-t * 7f);
                float thud = lp2 * 5f * Mathf.Exp(-t * AltarTopR);
                float crackle = hiss * 0.08f * Mathf.Exp(-t * 45f);
                // Layers are summed and a 5 ms attack ramp is applied.
                d[i] = (body * 0.95f + thud * RollTime + harm + crackle) * Mathf.Min(1f, t / 0.005f);
            }
            return d;
        }

        // Dois golpes graves em sequência: o segundo entra 0,15 s depois e mais fraco.
        static float[] RnSynthDenied()
        {
            // 22050 samples, 0.5 s.
            int n = 22050;
            var d = new float[n];
            var rng = new System.Random(PPolished);
            float phase1 = 0f;
            float phase2 = 0f;
            float lp1 = 0f;
            float lp2 = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                float noise = (float)(rng.NextDouble() * 2d - 1d);
                lp1 += 0.04f * (noise - lp1);
                lp2 += 0.04f * (lp1 - lp2);
                // The first hit glides from CathGarden+TrSpeed down to CathGarden Hz within a few
                // tens of milliseconds.
                phase1 += Mathf.PI * 2f * (CathGarden + TrSpeed * Mathf.Exp(-t * 30f)) / RnSR;
                float s = (Mathf.Sin(phase1) + Mathf.Sin(phase1 * 2f) * 0.35f
                    + Mathf.Sin(phase1 * 3.1f) * 0.15f * Mathf.Exp(-t * 25f)
                    + lp2 * 3f * Mathf.Exp(-t * 30f))
                    * Mathf.Exp(-t * TunnelCeil) * Mathf.Min(1f, t / 0.003f);
                // The second hit starts at sample 6615 (0.15 s). It has its own phase and time
                // base t2, and glides from 82 to 52 Hz.
                float t2 = t - 0.15f;
                if (t2 > 0f)
                {
                    phase2 += Mathf.PI * 2f * (52f + 30f * Mathf.Exp(-t2 * 30f)) / RnSR;
                    // It reuses the same filtered noise lp2, so both hits share one noise stream.
                    s += (Mathf.Sin(phase2) + Mathf.Sin(phase2 * 2f) * 0.35f + lp2 * 3f * Mathf.Exp(-t2 * 30f))
                        * RollTime * Mathf.Exp(-t2 * TunnelCeil) * Mathf.Min(1f, t2 / 0.003f);
                }
                d[i] = s;
            }
            return d;
        }

        // Ronco que cresce e some, com zumbido subindo e chiado no final.
        static float[] RnSynthRumble()
        {
            // 70560 samples, 1.6 s, matching u = t/1.6, which runs from 0 to 1 over the clip.
            int n = 70560;
            var d = new float[n];
            // Fixed seed, so the rumble is the same in every session.
            var rng = new System.Random(37);
            float lp1 = 0f;
            float lp2 = 0f;
            float lp3 = 0f;
            float hp1 = 0f;
            float hp2 = 0f;
            float phase = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                float u = t / 1.6f;
                float noise = (float)(rng.NextDouble() * 2d - 1d);
                // Three cascaded low-passes at 0.012 leave only very deep noise for the rumble
                // body.
                lp1 += 0.012f * (noise - lp1);
                lp2 += 0.012f * (lp1 - lp2);
                lp3 += 0.012f * (lp2 - lp3);
                // Envelope rises over u from 0 to RollTime and falls over u from TrSitHeight to 1.
                float env = RnSs(0f, RollTime, u) * (1f - RnSs(TrSitHeight, 1f, u));
                // A slow sine in t wobbles the rumble amplitude around 0.75.
                float rumble = lp3 * TunnelCeil * env * (0.75f + AltarStepRise * Mathf.Sin(40.840706f * t));
                // The drone pitch climbs linearly by 26 Hz over the clip, starting from LairRSafe.
                phase += Mathf.PI * 2f * (LairRSafe + 26f * u) / RnSR;
                float drone = Mathf.Sin(phase) * 0.5f * env;
                // The filter coefficient grows from 0.02 to 0.16 with u². The difference of the
                // two low-passes keeps a band that brightens toward the end; the hiss is present
                // from u ≈ 0.35 and fades out over u 0.9 to 1.
                float k = Mathf.Lerp(0.02f, 0.16f, u * u);
                hp1 += k * (noise - hp1);
                hp2 += k * 0.35f * (hp1 - hp2);
                float hiss = (hp1 - hp2) * 1.6f * RnSs(0.35f, 0.88f, u) * (1f - RnSs(0.9f, 1f, u));
                d[i] = rumble + drone + hiss;
            }
            return d;
        }

        // Rasgo: ruído que escurece, gemido grave e estalos esparsos.
        static float[] RnSynthTear()
        {
            // 41895 samples, 0.95 s, matching u = t/0.95.
            int n = 41895;
            var d = new float[n];
            var rng = new System.Random(ItemPond);
            float lp1 = 0f;
            float lp2 = 0f;
            float phase = 0f;
            float snapLp = 0f;
            float snap = 0f;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)RnSR;
                float u = t / 0.95f;
                float noise = (float)(rng.NextDouble() * 2d - 1d);
                // Filter coefficient from 0.35 down to 0.03 following √u, so the noise darkens
                // quickly at first and then slowly.
                float k = Mathf.Lerp(0.35f, 0.03f, Mathf.Sqrt(u));
                lp1 += k * (noise - lp1);
                lp2 += k * (lp1 - lp2);
                float rip = lp2 * 1.4f * Mathf.Exp(-t * 4.5f) * Mathf.Min(1f, t / 0.01f);
                // The groan glides down from CorruptDonutOuter+50 toward CorruptDonutOuter Hz.
                phase += Mathf.PI * 2f * (CorruptDonutOuter + 50f * Mathf.Exp(-t * 6f)) / RnSR;
                float groan = Mathf.Sin(phase) * RollTime * Mathf.Exp(-t * 3.5f) * Mathf.Min(1f, t / 0.006f);
                // Per-sample chance of a new snap is 0.004·e^(-3t): about 176 snaps per second at
                // the start and about 39 at 0.5 s. The same rng also feeds the noise, so changing
                // either changes both.
                if (rng.NextDouble() < 0.004 * Mathf.Exp(-t * 3f))
                {
                    snap = ((float)rng.NextDouble() - 0.5f) * 1.2f;
                }
                // Each snap value lies in [-0.6,0.6], shrinks by 0.7% per sample and is low-passed
                // before mixing.
                snap *= 0.993f;
                snapLp += AltarStepRise * (snap - snapLp);
                d[i] = rip + groan + snapLp * NarrOut;
            }
            return d;
        }

        /// <summary>
        /// Deterministic per seed: every client with the same seed gets the same answer, and about
        /// half of all seeds come out open.
        /// </summary>
        static bool CorruptIsOpen(int seed)
        {
            return new System.Random(seed ^ 780228).NextDouble() < 0.5;
        }

        /// <summary>
        /// Ground height under a world position, using only x and z. A closed map, missing heights
        /// or a cell outside the grid all give dungeonFloorY; otherwise the value stored for that
        /// cell is returned.
        /// </summary>
        float CorruptGroundAt(float x, float z)
        {
            if (!corruptOpenMap || cGround == null)
            {
                return dungeonFloorY;
            }
            UnityEngine.Vector2Int cell = CCellOf(new UnityEngine.Vector3(x, 0f, z));
            if (!CIn(cell.x, cell.y))
            {
                return dungeonFloorY;
            }
            return cGround[CI(cell.x, cell.y)];
        }
    }
}
