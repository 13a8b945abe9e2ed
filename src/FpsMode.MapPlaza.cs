/*
 * Builds the plaza arena and an optional decorative backdrop from hard-coded coordinates, using
 * box, column, balustrade, stair, lantern, spawn and pickup helpers. BuildPlaza first writes the
 * shared theme, killY and bounds. It then lays out, in order, the floor, the side corridors, the
 * central domination pedestal, the raised galleries, the side structures, the gates with team
 * spawns, the outer decor, and finally the pickups and weapon pads. MapDecor selects one of four
 * decorative sets by id and places most of them well outside the ±36 box that BuildPlaza passes to
 * Bounds. Many sizes and offsets come from Rnd, so the coordinates alone do not fix those pieces.
 */
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    public partial class FpsMode : MonoBehaviour, IHallMode
    {
        /// <summary>
        /// Selects a decorative set by id. Ids 0 to 3 each have a case, and any other id matches no
        /// case and builds nothing.
        /// </summary>
        void MapDecor(int id)
        {
            switch (id)
            {
                case 0: // MÁRMORE: rotunda imperial
                    Color mw = H("efebe3"), mw2 = H("e0b850"), mw3 = H("ffe6a0");
                    for (int i = 0; i < 9; i++)
                    {
                        // Nine columns are spaced 40° apart, offset by 0.5 rad, on a ring of
                        // radius 70 to 95 at y −6, far outside the play box.
                        float a = i * Mathf.PI * 2f / 9f + 0.5f;
                        float rr = Rnd(70f, 95f);
                        Vector3 cp = V(Mathf.Cos(a) * rr, -6f, Mathf.Sin(a) * rr);
                        float h = Rnd(18f, 34f), w = Rnd(3f, 5f);
                        // The shaft is centred at half its height, so it spans cp.y to cp.y+h. The
                        // capital at h+0.5 then sits on top of it, and the rotated cap at h+2.6
                        // with height 3.4 spans h+0.9 to h+4.3.
                        VB(cp + Vector3.up * (h * .5f), V(w, h, w), Jit(mw, .04f), false);
                        VB(cp + Vector3.up * (h + .5f), V(w + 1f, 1f, w + 1f), mw2, false);
                        VBR(cp + Vector3.up * (h + 2.6f), V(w * .6f, 3.4f, w * .6f), Quaternion.Euler(0, 45, 0), H(""), false);
                        // A z offset of 0.51·w puts each strip 1% of the width in front of the
                        // shaft face. With j from 0 to 3, the strips sit at 30%, 45%, 60% and 75%
                        // of the height.
                        for (int j = 0; j < 4; j++) VB(cp + V(0, h * (.3f + j * .15f), w * .51f), V(.8f, 1.2f, .06f), mw3, true);
                    }
                    for (int i = 0; i < 32; i++)
                    {
                        float a = i * Mathf.PI * 2f / 32f;
                        // Thirty-two pieces form a ring of radius 16 around y 22. The height term
                        // uses the same sin(a) as z, so the ring tilts, running from y 18 at
                        // a=270° to y 26 at a=90°. The yaw −a turns each piece along the ring, and
                        // every fourth piece is white.
                        VBR(V(Mathf.Cos(a) * 16f, 22 + Mathf.Sin(a) * 4f, Mathf.Sin(a) * 16f), V(1.6f, .4f, .6f), Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0), i % 4 == 0 ? Color.white : H("aee8ff"), true);
                    }
                    Lantern(V(0, 1.5f, -9f), mw3, true, 12); Lantern(V(0, 1.5f, 9f), mw3, true, 12);
                    break;
                case 1: // STEP
                    Color iron = H(""), steelD = H("3a3346");
                    for (int i = 0; i < 12; i++)
                    {
                        float a = i * Mathf.PI * 2f / 12f + 0.2f;
                        float rr = Rnd(40f, 58f);
                        Vector3 cp = V(Mathf.Cos(a) * rr, 0, Mathf.Sin(a) * rr);
                        float h = Rnd(8f, 20f);
                        // The centre at h/2−2 sinks each spire 2 units below y 0. The random tilt
                        // of up to ±12° on x and z makes the spires lean irregularly.
                        VBR(cp + Vector3.up * (h * .5f - 2f), V(Rnd(1.5f, 3f), h, Rnd(1.5f, 3f)), Quaternion.Euler(Rnd(-12f, 12f), Rnd(0, 90), Rnd(-12f, 12f)), Color.Lerp(iron, H(""), Rnd(0, .4f)), true);
                        VB(cp + Vector3.up * .5f, V(5, 3, 5), steelD, false);
                    }
                    for (int i = 0; i < 14; i++)
                    {
                        Vector3 cp = V(Rnd(-50f, 50f), Rnd(10f, 22f), Rnd(-50f, 50f));
                        // Blocks that land inside the central 60×60 square are raised by 6, so
                        // they float higher above the middle.
                        if (Mathf.Abs(cp.x) < 30 && Mathf.Abs(cp.z) < 30) cp.y += 6;
                        VBR(cp, V(Rnd(1.5f, 4f), Rnd(1f, 2.5f), Rnd(1.5f, 4f)), Quaternion.Euler(Rnd(-20f, 20f), Rnd(0, 90), Rnd(-20f, 20f)), steelD, false);
                        VB(cp + Vector3.down * 1.2f, V(.3f, 1, .3f), iron, true);
                    }
                    break;
                case 2: // PRISMA: cristais
                    Color gl = H("bfe6ff"), ice = H("66d9ff"), metal = H("3a4250");
                    for (int side = -1; side <= 1; side += 2)
                        for (int z = -6; z <= 6; z++)
                        {
                            // There are two sides with 13 z steps each, and each step places one
                            // shard on an x wall and one on a z wall, for 52 shards at ±27.95.
                            // Each shard is thin along the axis of its wall.
                            VBR(V(side * 27.95f, Rnd(1f, 4f), z * 4f + Rnd(-1f, 1f)), V(.08f, Rnd(1.2f, 2.6f), .18f), Quaternion.Euler(Rnd(-30f, 30f), 0, 0), ice, true);
                            VBR(V(z * 4f + Rnd(-1f, 1f), Rnd(1f, 4f), side * 27.95f), V(.18f, Rnd(1.2f, 2.6f), .08f), Quaternion.Euler(0, 0, Rnd(-30f, 30f)), ice, true);
                        }
                    for (int i = 0; i < 10; i++)
                    {
                        Vector3 cp = V(Rnd(-8f, 8f), 0, Rnd(-8f, 8f));
                        float hh = Rnd(1.5f, 3.5f);
                        // The segment count is the height divided by 0.3 and truncated. For
                        // example, hh=2.0 gives 6 segments hanging down from y 9 to 7.5, and they
                        // alternate between 0° and 90° yaw.
                        for (int b = 0; b < (int)(hh / .3f); b++) VBR(V(cp.x, 9 - b * .3f, cp.z), V(.08f, .24f, .16f), Quaternion.Euler(0, b % 2 == 0 ? 0 : 90, 0), metal, false);
                    }
                    for (int sx = -1; sx <= 1; sx += 2)
                        for (int sz = -1; sz <= 1; sz += 2)
                            Lantern(V(12.6f * sx, 3.8f, 12.6f * sz), Color.Lerp(ice, gl, .4f), sx == sz, 11);
                    break;
                case 3: // FORTE: o campo de tiro
                    Color concreteP = H("8a8478"), barrier = H("c84a3a"), lampY = H("ffd890");
                    Color cover = H(""), boardC = H("efe6d0");
                    Vector3 bt = V(44f, 0, -26f);
                    VB(bt + Vector3.down * .5f, V(8, 3, 7), concreteP, false);
                    // Six bands, each 2 high and 0.2 narrower than the one below, alternate
                    // between white and the barrier colour. The lamp box at 13 sits just above the
                    // top band.
                    for (int f = 0; f < 6; f++) VB(bt + Vector3.up * (1 + f * 2f), V(3.2f - f * .2f, 2f, 3.2f - f * .2f), f % 2 == 0 ? Color.white : barrier, false);
                    VB(bt + Vector3.up * 13, V(2.4f, 1.6f, 2.4f), lampY, true);
                    VB(bt + Vector3.up * 14.2f, V(3f, .8f, 3f), barrier, false);
                    Lantern(bt + Vector3.up * 13, lampY, true, 22);
                    for (int l = 0; l < 4; l++)
                    {
                        // For l = 0 to 3, this yields (−50, 62), (−20, −62), (20, 62) and (50,
                        // −62), so the four stations alternate between the far and near ends.
                        Vector3 f = V(l < 2 ? -50f + l * 30f : 20f + (l - 2) * 30f, -1f, l % 2 == 0 ? 62f : -62f);
                        VB(f, V(12, 2.5f, 3.5f), cover, false);
                        VB(f + V(6.5f, .5f, 0), V(2, 2, 2.4f), cover, false);
                        VB(f + V(0, 6, 0), V(.4f, 10, .4f), H(""), false);
                        VB(f + V(.3f, 6.5f, 0), V(.1f, 5, 6), boardC, false);
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        Vector3 tg = V(Rnd(-26f, 26f), -1.3f, Rnd(-3f, 3f) + (i % 2 == 0 ? 3.9f : -3.9f));
                        // Targets drawn with |x| below 16 are skipped rather than redrawn, so
                        // fewer than six may appear.
                        if (Mathf.Abs(tg.x) < 16) continue;
                        VB(tg, V(.6f, .6f, .6f), barrier, false);
                        VB(tg + Vector3.up * .45f, V(.2f, .3f, .2f), lampY, true);
                    }
                    break;
            }
        }
        /// <summary>
        /// Shorthand that builds a Vector3 from three components.
        /// </summary>
        static Vector3 V(float x, float y, float z) { return new Vector3(x, y, z); }
        // ---------- MAPA ÚNICO: ESPLANADA - amplo, aberto, torres ambos os lados ----------
        void BuildPlaza()
        {
            // Writes the shared theme, kill height and bounds before any geometry is placed.
            theme = new MapTheme { fog = H("cfe3ff"), tint = H(""), tod = .42f, fogStart = 70, fogEnd = 230, celestial = true };
            killY = -14f;
            Bounds(V(-36, -2, -36), V(36, 8, 36));
            // === materiais ===
            Color marble = H("efebe3"), marbleV = H("ddd6ca"), gold = H("e0b850");
            Color ctr = H(""), ctrB = H(""), stain = H("");
            Color stone = H("dcd6ca"), grassD = H("b5ad9f"), grass = H("7cc06a");

            // ---- CHÃO ----
            SBox(V(-30, -2, -34), V(30, 0, 34), marbleV);
            // There are 15×17 = 255 tiles on a 4 m grid, each 3.92 wide to leave a 0.08 seam. The
            // outer tile edges at ±29.96 and ±33.96 match the ±30 by ±34 base box.
            for (int i = -7; i <= 7; i++)
                for (int j = -8; j <= 8; j++)
                {
                    // C# % keeps the sign, but any even sum, negative or not, still gives 0, so
                    // the checker pattern holds across zero. The post flag marks the three central
                    // columns at x = −4, 0 and 4.
                    bool lit = (i + j) % 2 == 0;
                    bool post = Mathf.Abs(i) <= 1;
                    VB(V(i * 4f, .01f, j * 4f), V(3.92f, .02f, 3.92f),
                        post ? (lit ? ctr : Color.Lerp(ctr, marble, .5f)) : Jit(lit ? marble : marbleV, .02f), false);
                }
            // faixas de circulação entre as faces
            VB(V(0, -.15f, 0), V(60.6f, .3f, 68.6f), gold, false);
            VB(V(0, -3.2f, 0), V(54, 2.4f, 62), H(""), false);
            VB(V(0, -5.6f, 0), V(40, 2.4f, 46), grassD, false);
            // base e plateau
            VB(V(0, -8.4f, 0), V(24, 3.2f, 28), H("9a9184"), false);
            VB(V(0, -11f, 0), V(10, 2, 12), H(""), true);   // abismo
            for (int i = 0; i < 26; i++)
            {
                Vector3 cp = V(Rnd(-34f, 34f), Rnd(-9f, -4f), Rnd(-38f, 38f));
                VB(cp, V(Rnd(4, 9f), Rnd(1.5f, 3), Rnd(4, 9f)), Color.Lerp(Color.white, H("dbe8ff"), Rnd(0, 1f)), false);   // o céu abaixo
            }

            // ==== CORREDORES nas duas laterais (fachadas x = ±30) ====
            for (int s = -1; s <= 1; s += 2)
            {
                float fx = 30 * s;
                // These four segments leave 6 m openings at z −26 to −20, −3 to 3 and 20 to 26
                // along each x = ±30 edge.
                Balustrade(V(fx, 0, -34), V(fx, 0, -26), marble, gold, 1.05f);
                Balustrade(V(fx, 0, -20), V(fx, 0, -3), marble, gold, 1.05f);
                Balustrade(V(fx, 0, 3), V(fx, 0, 20), marble, gold, 1.05f);
                Balustrade(V(fx, 0, 26), V(fx, 0, 34), marble, gold, 1.05f);
                // Each pass of s rails one of the two short ends at z = ±34 across the full width.
                Balustrade(V(-30, 0, 34 * s), V(30, 0, 34 * s), marble, gold, 1.05f);
                // rolê mais estreito
                SBox(V(30 * s - (s < 0 ? 4.2f : 0f), -.5f, -28), V(30 * s + (s > 0 ? 4.2f : 0f), 0, 28), marbleV);
                VB(V(32.1f * s, -1.2f, 0), V(3.6f, 1.4f, 54), H(""), false);            // painel de rodapé
                // (q & 1) on two's-complement negatives still gives 0 for even q, so the
                // alternation stays regular from −6 to 6.
                for (int q = -6; q <= 6; q++) VB(V(32.1f * s, .01f, q * 4.2f), V(3.9f, .02f, 3.9f), (q & 1) == 0 ? ctr : marble, false);   // piso conectado ao chão da praça
                // fachada
                float fa = 34.2f * s;
                Balustrade(V(fa, 0, -28), V(fa, 0, -11), marble, gold, 1.05f);          // guarda-corpo da fachada
                Balustrade(V(fa, 0, -4), V(fa, 0, 4), marble, gold, 1.05f);
                Balustrade(V(fa, 0, 11), V(fa, 0, 28), marble, gold, 1.05f);
                // The lanterns at z ±7.5 sit midway in the facade gaps from 4 to 11.
                Lantern(V(fa, 1.5f, -7.5f), H("ffe6a0"), false, 9);
                Lantern(V(fa, 1.5f, 7.5f), H("ffe6a0"), false, 9);

            }
            // plataformas-ponte em volta do centro
            for (int s = -1; s <= 1; s += 2)
            {
                SB(V(4.2f * s, .45f, 0), V(.7f, .9f, 9.1f), marble, false);
                SB(V(0, .45f, 4.2f * s), V(9.1f, .9f, .7f), marble, false);
                // faixa dourada sobre as pontes
                VB(V(4.2f * s, .94f, 0), V(.9f, .1f, 9.3f), gold, false);
                VB(V(0, .94f, 4.2f * s), V(9.3f, .1f, .9f), gold, false);
            }

            // ==== CENTRO - pedestal com cristal giratório (ponto de domínio) ====
            VB(V(0, .32f, 0), V(7.8f, .08f, 7.8f), stain, true);
            SB(V(0, .8f, 0), V(1.8f, 1.6f, 1.8f), marble, false);
            SB(V(0, 2f, 0), V(1.1f, .8f, 1.1f), marbleV, false);
            VB(V(0, 2.45f, 0), V(2.2f, .12f, 2.2f), gold, false);
            for (int s = 0; s < 4; s++)
            {
                // Rotating forward by 0°, 90°, 180° and 270° gives the four unit axes, which place
                // the posts 0.95 from the centre.
                Vector3 t = Quaternion.Euler(0, s * 90, 0) * Vector3.forward;
                VB(t * .95f + Vector3.up * 1.2f, V(.2f, .6f, .2f), stain, true);
            }
            // The callback builds the crystal around Vector3.zero, relative to the spinner placed
            // at height 4. The six spokes are 60° apart at radius 1.6.
            Spinner(V(0, 4, 0), mb =>
            {
                FBoxR(mb, Vector3.zero, V(.9f, 1.8f, .9f), Quaternion.Euler(0, 45, 0), H("aee8ff"), true);
                FBoxR(mb, V(0, 1.2f, 0), V(.45f, .6f, .45f), Quaternion.Euler(0, 45, 0), Color.white, true);
                FBoxR(mb, V(0, -1.2f, 0), V(.45f, .6f, .45f), Quaternion.Euler(0, 45, 0), Color.white, true);
                for (int a = 0; a < 6; a++) FBoxR(mb, Quaternion.Euler(0, a * 60, 0) * V(0, 0, 1.6f), V(.18f, .18f, .5f), Quaternion.Euler(0, a * 60, 0), gold, true);
            });
            // These fields set the centre and radius of the domination point to the pedestal at
            // the origin.
            domPos = V(0, 0, 0);
            domR = 4.2f;

            // ==== VARANDAS ELEVADAS - duas sobrelojas (6 m) com escada em cada extremo ====
            for (int s = -1; s <= 1; s += 2)
            {
                float fx = 12f * s;
                // vigas (pilares) que sustentam as sobrelojas
                for (int z = -4; z <= 4; z++)
                {
                    // There are nine column pairs from z −15.2 to 15.2, 6 high, under the gallery
                    // floor. The floor spans 6.0 to 6.4, which matches the rail height here and
                    // the spawns at 6.45.
                    Column(V(fx - 2.2f, 0, z * 3.8f), 6, .85f, marble, gold);
                    Column(V(fx + 2.2f, 0, z * 3.8f), 6, .85f, marble, gold);
                }
                // piso da sobreloja (elevado, corredor estreito) + guarda-corpo
                SB(V(fx, 6.2f, 0), V(5.6f, .4f, 32), marbleV, false);
                VB(V(fx, 6f, 0), V(5.9f, .12f, 32.3f), gold, false);
                Balustrade(V(fx - 2.7f, 6.4f, -15.9f), V(fx - 2.7f, 6.4f, 15.9f), marble, gold, 1.05f);
                Balustrade(V(fx + 2.7f, 6.4f, -15.9f), V(fx + 2.7f, 6.4f, 15.9f), marble, gold, 1.05f);
                // uma escada em cada extremo de cada sobreloja
                Stairs(V(fx, 0, 25.9f), Vector3.back, 16, 0.4f, .62f, 3.0f, marble);
                Stairs(V(fx, 0, -25.9f), Vector3.forward, 16, 0.4f, .62f, 3.0f, marble);
                for (int z = -1; z <= 1; z++)
                {
                    // pequenas faixas na face da sobreloja
                    VB(V(fx + 2.95f * s, 4.6f, z * 9f), V(.06f, 2.6f, 1.2f), z == 0 ? gold : ctr, false);
                    // cobertura de luz simples
                    VB(V(fx + 2.95f * s, 3.3f, z * 9f), V(.07f, .2f, .4f), gold, true);
                }
            }

            // ==== CATACUMBAS - duas estruturas nas laterais do meio ====
            for (int s = -1; s <= 1; s += 2)
            {
                float bx = 22f * s;
                // VIAS BAIXAS
                for (int w = -1; w <= 1; w += 2)
                {
                    // The mirror factors s and w produce four copies per side. The −3·s term puts
                    // the blocking wall on the centre-facing side of bx.
                    SB(V(bx - 3f * s, .6f, 8f * w), V(.9f, 1.2f, 5f), ctrB, false);            // via (face de bloqueio)
                    SB(V(bx + 1.5f * s, .6f, 10.2f * w), V(5f, 1.2f, .9f), ctrB, false);     // ligação do corredor natural
                    VB(V(bx - 3f * s, 1.25f, 8f * w), V(1f, .1f, 5.1f), H("6aae5a"), false);
                    Tree(V(bx + 4f * s, 0, 13f * w), 4.6f, H("5aa858"));
                    SB(V(bx, .35f, 15.5f * w), V(3.2f, .7f, .8f), marble, false);   // muro da saída
                }
                // VIAS ALTAS
                for (int l = 0; l < 4; l++)
                {
                    // For l = 0 to 3, the offsets give the four corners (±1.8, ±1.8) around bx.
                    float dx = (l & 1) == 0 ? -1.8f : 1.8f;
                    float dz = l < 2 ? -1.8f : 1.8f;
                    Column(V(bx + dx, 0, dz), 3.6f, .4f, marble, gold);
                }
                // The three slabs stack with no gaps: 3.6 to 3.9, 3.9 to 4.3 and 4.3 to 4.6. The
                // bottom slab starts where the 3.6-high columns end.
                VB(V(bx, 3.75f, 0), V(4.6f, .3f, 4.6f), gold, false);       // laje da via alta
                VB(V(bx, 4.1f, 0), V(3.4f, .4f, 3.4f), ctr, false);       // mesa sobre a laje
                VB(V(bx, 4.45f, 0), V(1.8f, .3f, 1.8f), gold, false);       // piso escalonado
                Lantern(V(bx, 3.2f, 0), H("ffe6a0"), true, 10);             // lustre sob a via superior
            }

            // ==== NOXOS DO MEIO - bloqueiam visão entre as laterais ====
            for (int cx = -1; cx <= 1; cx += 2)
                for (int cz = -1; cz <= 1; cz += 2)
                {
                    // The four blocks sit at (±6, ±12.5), between the centre and the gates.
                    Vector3 un = V(6f * cx, 0, 12.5f * cz);
                    SB(un + Vector3.up * .8f, V(2.2f, 1.6f, 2.2f), marbleV, false);
                    VB(un + Vector3.up * 1.62f, V(2.4f, .12f, 2.4f), gold, false);
                    VB(un + V(0, 2.4f, 0), V(.7f, 1.4f, .5f), marble, false); VB(un + V(0, 3.35f, 0), V(.5f, .5f, .5f), marble, false);
                    VB(un + V(0, 3.7f, 0), V(.7f, .08f, .7f), gold, true);
                    // asas laterais
                    VBR(un + V(.55f, 2.9f, -.2f), V(.15f, 1.4f, .9f), Quaternion.Euler(0, 0, -20), Color.white, false);
                    VBR(un + V(-.55f, 2.9f, -.2f), V(.15f, 1.4f, .9f), Quaternion.Euler(0, 0, 20), Color.white, false);
                    // estela e poste
                    VB(un + V(.4f, 2.6f, .4f), V(.1f, 1.8f, .1f), gold, false);
                    // Each post is offset outward by (4·cx, 6·cz), which places it at (±10,
                    // ±18.5).
                    VB(un + V(4f * cx, 1.6f, 6f * cz), V(.2f, 3.2f, .2f), gold, false);
                    Lantern(un + V(4f * cx, 3.4f, 6f * cz), H(""), false, 9);
                }

            // ==== FRENTE - pórticos nas duas pontas, com os spawns das equipes ====
            for (int fb = -1; fb <= 1; fb += 2)
            {
                float pz = 24.5f * fb;
                Column(V(-4.5f, 0, pz), 5, 1f, marble, gold);
                Column(V(4.5f, 0, pz), 5, 1f, marble, gold);
                // The 10.4-wide lintel at 5.0 to 5.6 spans both 5-high columns at ±4.5.
                SB(V(0, 5.3f, pz), V(10.4f, .6f, 1.2f), marbleV, false);
                VB(V(0, 5.7f, pz), V(3f, .6f, .4f), gold, true);
                // degraus/patamar de acesso
                SB(V(-7.5f, .5f, pz + 3f * fb), V(3f, 1f, 1f), marble, false);
                SB(V(7.5f, .5f, pz + 3f * fb), V(3f, 1f, 1f), marble, false);
                for (int x = -2; x <= 2; x++)
                    AddSpawn(V(x * 3.2f, 0, 30 * fb), fb < 0 ? 0 : 180, fb >= 0 ? 1 : 0);
                // The side spawns at x ±20 are angled 20° off the gate direction, giving 20 and
                // −20 on one end and 160 and 200 on the other.
                AddSpawn(V(-20, 0, 28 * fb), fb < 0 ? 20 : 160, fb >= 0 ? 1 : 0); AddSpawn(V(20, 0, 28 * fb), fb < 0 ? -20 : 200, fb >= 0 ? 1 : 0);
            }
            // These spawns come in point-mirrored pairs through the origin, with yaws 180° apart,
            // and each passes −1 instead of 0 or 1.
            AddSpawn(V(-22, 0, -4), 90, -1); AddSpawn(V(22, 0, 4), 270, -1);                     // estrada direta
            AddSpawn(V(-32, 0, -18), 0, -1); AddSpawn(V(32, 0, 18), 180, -1);                     // corredores laterais
            AddSpawn(V(-12, 6.45f, 8), 180, -1); AddSpawn(V(12, 6.45f, -8), 0, -1);              // beiral da sobreloja
            AddSpawn(V(-8, 0, 18), 135, -1); AddSpawn(V(8, 0, -18), -45, -1);                     // diagonais

            // ARVORES E PEDRAS (decor).
            for (int i = 0; i < 8; i++)
            {
                // Eight plateaus are spaced 45° apart, offset by 0.3 rad, at radius 62 to 90 and y
                // −14 to 8.
                float a = i * Mathf.PI * 2f / 8f + .3f, r = Rnd(62f, 90f);
                Vector3 cp = V(Mathf.Cos(a) * r, Rnd(-14, 8), Mathf.Sin(a) * r);
                // o plateau aparente: estilobate de pedra com ladeira de grama
                float h = Rnd(6, 12);
                VB(cp, V(h, 2, h), stone, false);
                VB(cp + Vector3.down * 2, V(h * .6f, 2.4f, h * .6f), grassD, false);
                VB(cp + Vector3.up * 1.05f, V(h * .95f, .1f, h * .95f), grass, false);
                // Only even i, which is 4 of the 8 plateaus, gets a column.
                if (i % 2 == 0) Column(cp + Vector3.up * 1f, Rnd(3, 6), .7f, marble, gold);   // pilar sobre alguns plateaus
            }

            // itens e armas
            for (int s = -1; s <= 1; s += 2)
            {
                // These pickups are point-mirrored: s = 1 gives (22, −5) and s = −1 gives (−22,
                // 5).
                AddPickup(V(22f * s, .02f, -5f * s), 0);
                // Height 6.42 puts this pickup on the gallery floor top, which is at 6.4.
                AddPickup(V(12f * s, 6.42f, 0), 1);
                // The two sides receive different weapons here, 8 for positive x and 9 for
                // negative x. The other pads match on both sides.
                AddWeaponPad(V(22f * s, .02f, 0), s > 0 ? 8 : 9);
                AddWeaponPad(V(0, .02f, 12f * s), W_Estilhaco);
                AddWeaponPad(V(32.1f * s, .02f, 14f * s), 7);
                AddPickup(V(8f * s, .02f, -20f * s), 2);
                AddPickup(V(32f * s, .02f, 0), 3);
            }
            // These two extra pickups lie on the z axis, between the centre and each gate.
            AddPickup(V(0, .02f, -17), 2);
            AddPickup(V(0, .02f, 17), 2);
        }
    }
}
