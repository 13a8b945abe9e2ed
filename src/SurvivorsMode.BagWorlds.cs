/*
 * Paints terrain colors for two maps, and for the bag-world themes picks palette, fog, tint,
 * time-of-day and music, then builds props out of colored boxes. The two paint methods walk the
 * flat tN by tN grid and write tCol per index: one from a signed distance to the CopaShore curve,
 * the other from a checkerboard. BagPalette, BagAtmosphere and BagStageMusic branch on BagTheme
 * and then stageLevel, changing only the values each case names. Each prop loop calls PickSpot,
 * and on success a builder adds boxes with AddC, often one collider with AddCol, and a circle in
 * blockers through Block.
 */
using UnityEngine;

namespace SelvaNex
{
public partial class SurvivorsMode : MonoBehaviour
{
    // ==================== COPA ==================== //
    private void CopaPaint() {
        // These are the stage 0 colors; stage 1 then replaces dark and light, and stage 2 replaces
        // dark, light and track.
        Color dark = H("f6e2ac"), light = H("eed6a0"), track = H("d8c08a");
        Color noWay = H("");
        Color chalk = H("f4f2ec");
        Color sand = (stageLevel == 2) ? H("") : H("");
        Color stripe = H("");
        Color paddock = H("");
        Color curb = H(""), pits = (stageLevel == 2) ? H("") : (stageLevel == 1) ? H("") : H("");
        if (stageLevel == 1) {
            dark = H("");
            light = H("eac49a");
        } else if (stageLevel == 2) {
            dark = H("");
            light = H("aca4b6");
            track = H("8a8498");
        }

        // Index i = z * tN + x walks the flat arrays row by row; with tN = 10, z = 2 and x = 3
        // give i = 23.
        for (int z = 0; z < tN; z++) {
            float wz = CX(z);

            for (int x = 0; x < tN; x++) {
                int i = z * tN + x;
                // Cells with any of bits 1, 4 or 8 set in tF (mask 13) are left with their current
                // color.
                if ((tF[i] & 13) != 0) continue;
                float wx = CX(x);
                // s grows outward from the shore curve along z, and the bands below go track 0 to
                // 5, grass 5 to 55, zebra 55 to 63, sand 63 to 69, chalk 69 to 71, sand 71 to 77
                // and curb 77 to 81. Cells at s of 81 or more hit the continue and are not
                // written.
                float s = wz - CopaShore(wx);               // + fora da pista

                Color c;
                if (s < 0f) {
                    // The blend factor 1 + s/10 falls from 1 to 0 as s goes from 0 to -10, so s =
                    // -4 gives 0.6. From -10 down it clamps to 0 and the color is plain pits.
                    c = Color.Lerp(pits, H(""), Mathf.Clamp01(1f + s / 10f));   // entrada = asfalto
                } else if (s < 5f) {
                    c = track;                              // asfalto
                } else if (s < 55f) {
                    // Hashing x >> 2 and z >> 2 gives one value per 4 by 4 block of cells, and its
                    // low bit picks dark or light for the whole block.
                    c = ((Hash(x >> 2, z >> 2) & 1) == 0) ? dark : light;   // grama quadriculada
                } else if (s < 55f + 8f) {                  // zebra hachurada — 8 niveis
                    // t runs 0 to 8 across the band. The sine term of amplitude 1.25 bends the
                    // stripes along x, and Repeat with period 4 gives 2 units of noWay then 2 of
                    // chalk. For example, t = 1 with w = 0 gives noWay.
                    float t = s - 55f;
                    float w = Mathf.Sin(wx * 0.62f) * 1.25f;
                    c = Mathf.Repeat(t + w, 4f) < 2f ? noWay : chalk;
                } else if (s < 55f + 8f + 6f) {
                    c = sand;                               // areia — 6 niveis
                } else if (s < 55f + 8f + 6f + 2f) {        // faixa de calcario hachurada
                    // This uses the same stripe scheme with a smaller wobble (0.6) and period 1,
                    // so each stripe is half a unit wide across the 2-unit band.
                    float t = s - 55f - 8f - 6f;
                    float w = Mathf.Sin(wx * 0.62f) * 0.6f;
                    c = Mathf.Repeat(t + w, 1f) < 0.5f ? noWay : chalk;
                } else if (s < 55f + 8f + 6f + 2f + 6f) {
                    c = sand;                               // areia — 6 niveis
                } else if (s < 55f + 8f + 6f + 2f + 6f + 4f) {
                    c = curb;                               // 4o — curbs
                }
                else
                    continue;

                // Sand cells get dashes 3.5 units long in every 8 units of x. Since t = s - 63,
                // the test near t = 3 lands in the first sand band (s 65.5 to 66.5) and the test
                // near t = 11 lands in the second (s 73.5 to 74.5). The match is by color equality
                // with sand.
                if (c == sand && Mathf.Repeat(wx, 8f) < 3.5f) {
                    float t = s - 55f - 8f;
                    if (Mathf.Abs(t - 3f) < 0.5f || Mathf.Abs(t - 11f) < 0.5f) c = stripe;
                }
                tCol[i] = c;
            }
        }

        // A second pass over every cell, including those the band pass skipped, blends paddock in
        // at 55% wherever bit 16 is set and tH * 0.5 is at least 6, so tH is 12 or more.
        for (int m = 0; m < tCol.Length; m++)
            if ((tF[m] & 16) != 0 && tH[m] * 0.5f >= 6f) tCol[m] = Color.Lerp(tCol[m], paddock, 0.55f);
    }

    // ==================== COZINHA ==================== //
    private void KitchenPaint()
    {
        // Each color is picked per stageLevel before the loop, so all cells share the same three
        // colors.
        Color liso = (stageLevel == 2) ? H("3a3448") : H("");
        Color quad = (stageLevel == 1) ? H("d84a4a") : (stageLevel == 2) ? H("") : H("");
        Color damp = (stageLevel == 1) ? H("") : H("");
        for (int z = 0; z < tN; z++)
            for (int x = 0; x < tN; x++)
            {
                int i = z * tN + x; byte f = tF[i];
                // Bit 8 cells are left alone. Bit 32 cells take damp and skip both the checker and
                // the bit 16 test.
                if ((f & 8) != 0) continue;
                if ((f & 32) != 0) { tCol[i] = damp; continue; }
                // The parity of (x >> 3) + (z >> 3) makes an 8 by 8 checkerboard; x = 9 and z = 3
                // give 1 + 0, which is odd, so quad.
                Color c = (((x >> 3) + (z >> 3)) & 1) == 0 ? liso : quad;
                // Bit 16 cells with tH of 6 or more take one of four blend steps, 0, 1/3, 2/3 or
                // 1, from Hash & 3. The step stays the same across each 8 by 8 block.
                if ((f & 16) != 0 && tH[i] * .5f >= 3f)
                    c = Color.Lerp(H(""), H(""), (Hash(x >> 3, z >> 3) & 3) / 3f);
                tCol[i] = c;
            }
    }

    // ==================== BAG WORLDS ==================== //
    private void BagPalette(ref Pal p)
    {
        // Each case writes only the Pal fields it names, and the rest keep what the caller passed
        // in. A BagTheme outside 0 to 4 leaves p unchanged.
        switch (BagTheme)
        {
            case 0: // Churrasco — madeira, gramado, neon
                if (stageLevel == 0) { p.g0 = H(""); p.g1 = H("66943f"); p.g2 = H(""); p.leaf0 = H("2f7434"); p.leaf1 = H(""); p.accent = H(""); }
                else if (stageLevel == 1) { p.g0 = H("a8a040"); p.g1 = H("b89a3e"); p.g2 = H("9a9038"); p.leaf0 = H("e8802a"); p.leaf1 = H("f0b03a"); p.accent = H(""); }
                else { p.g0 = H(""); p.g1 = H("343f52"); p.g2 = H("283442"); p.leaf0 = H(""); p.leaf1 = H("355a48"); p.accent = H(""); }
                break;
            case 1:
                // Theme 1 sets its base colors first, and the stage branches after them then
                // overwrite ground colors, plus accent at stage 2, so the order of these lines
                // matters.
                p.g0 = H("f2dca4"); p.g1 = H("e8cf96"); p.g2 = H("eed6a0");
                p.rock = H("8a8478");
                p.trunk = H(""); p.trunkD = H("6a5032");
                p.leaf0 = H(""); p.leaf1 = H("5ab848");
                p.accent = H("");
                p.wall = H("7a7468");
                if (stageLevel == 1) { p.g0 = H("eac8a0"); p.g1 = H("e0bc92"); p.g2 = H(""); }
                else if (stageLevel == 2) { p.g0 = H("aca4b6"); p.g1 = H("a49cae"); p.g2 = H("b4acbe"); p.accent = H("ffe08a"); }
                break;
            case 2:
                // Theme 2 always sets accent and the two leaf colors, but changes ground only at
                // stage 0.
                p.accent = H("");
                p.leaf0 = H("");
                p.leaf1 = H("4ac8ff");
                if (stageLevel == 0) { p.g0 = H("f0cf88"); p.g1 = H("e8c27a"); p.g2 = H("f6da98"); }
                break;
            case 3:
                if (stageLevel == 0) { p.g0 = H(""); p.g1 = H(""); p.g2 = H(""); p.accent = H("ff8ac8"); }
                else p.accent = H("ff8ac8");
                p.rock = H("");
                break;
            case 4:
                p.g0 = H(""); p.g1 = H("ece6dc"); p.g2 = H("f8f4ee");
                p.rock = H("c8a878");
                p.wall = H("b88a5a");
                p.trunk = H("c8a878"); p.trunkD = H("a8885a");
                p.leaf0 = H(""); p.leaf1 = H("");
                p.accent = H("");
                break;
        }
    }

    private void BagAtmosphere(ref Color fog, ref Color tint)
    {
        // Theme 0 sets only fog, themes 2 and 3 set only tint, and themes 1 and 4 set both and
        // also write stageTod by stage, for example 0.47, 0.72 and 0.86 for levels 0, 1 and 2 in
        // theme 1. Other themes change nothing.
        switch (BagTheme)
        {
            case 1:
                fog = (stageLevel == 2) ? H("") : (stageLevel == 1) ? H("f0a890") : H("bfe8f8");
                tint = (stageLevel == 2) ? H("") : (stageLevel == 1) ? H("") : H("8ad8ff");
                stageTod = (stageLevel == 2) ? .86f : (stageLevel == 1) ? .72f : .47f;
                break;
            case 0:
                fog = (stageLevel == 2) ? H("3a3048") : (stageLevel == 1) ? H("e8b080") : H("");
                break;
            case 2:
                tint = (stageLevel == 2) ? H("8a5aff") : H("");
                break;
            case 3:
                tint = (stageLevel == 2) ? H("ff8ad8") : H("aaf0ff");
                break;
            case 4:
                fog = (stageLevel == 2) ? H("2a2438") : (stageLevel == 1) ? H("") : H("");
                tint = (stageLevel == 2) ? H("") : H("");
                stageTod = (stageLevel == 2) ? .84f : (stageLevel == 1) ? .62f : .45f;
                break;
        }
    }

    private Music BagStageMusic(int l)
    {
        // The track depends on the l argument, not on stageLevel. l of 0 and 1 pick their own
        // tracks and any other value takes the third, while BagTheme values other than 0 to 3 use
        // the default row.
        switch (BagTheme)
        {
            case 0: return l == 1 ? Music.Tavern : l == 0 ? Music.Meadow : Music.Forest;
            case 1: return l == 1 ? Music.Sky : l == 0 ? Music.Sea : Music.Tavern;
            case 2: return l == 1 ? Music.Tavern : l == 0 ? Music.Desert : Music.Ruins;
            case 3: return l == 1 ? Music.Ice : l == 0 ? Music.Alps : Music.Sky;
            default: return l == 1 ? Music.Meadow : l == 0 ? Music.Tavern : Music.Dungeon;
        }
    }

    private bool BandSpot(float x, float z, float r, float tol, out Vector3 b)
    {
        // b is assigned before any test, so on a false return it still holds (x, 0, z). The bounds
        // check allows 4 units past PlayLim on each axis and runs before FreeSpot and FlatSpot,
        // and y is taken from FlatSpot only when every test passes.
        b = new Vector3(x, 0, z);
        if (Mathf.Abs(x) > PlayLim + 4f || Mathf.Abs(z) > PlayLim + 4f) return false;
        if (!FreeSpot(b, r)) return false;
        if (!FlatSpot(x, z, r, tol, out float gy)) return false;
        b.y = gy;
        return true;
    }

    /// <summary>
    /// Only x, z and the radius are stored, with w set to 0; the height of b is dropped.
    /// </summary>
    private void Block(Vector3 b, float r) { blockers.Add(new Vector4(b.x, b.z, r, 0)); }

    /// <summary>
    /// This lightens by 20% toward white only when both stageLevel is 2 and glow is set, and
    /// otherwise returns c unchanged.
    /// </summary>
    private Color Night(Color c, bool glow) { return (stageLevel == 2 && glow) ? Color.Lerp(c, Color.white, .20f) : c; }

    /// <summary>
    /// Props pass this as the last AddC argument, so those boxes get the flag only on stage 2.
    /// </summary>
    private bool NightGlow { get { return stageLevel == 2; } }

    private void BagThemeProps(Pal p)
    {
        // Themes 1 and 4 add no props here.
        switch (BagTheme)
        {
            case 0: ChurrascoProps(p); break;
            case 2: OutletProps(p); break;
            case 3: GeladeiraProps(p); break;
        }
    }

    // ==================== CHURRASCO ==================== //
    private void ChurrascoProps(Pal p)
    {
        // Each loop makes AK(n) attempts, and a failed PickSpot skips that attempt, so fewer props
        // than attempts may appear.
        for (int i = 0; i < AK(26); i++)
            if (PickSpot(UltHitRefill, 0.5f, 3f, out Vector3 g)) Grill(g);
        for (int i = 0; i < AK(40); i++)
            if (PickSpot(1.6f, 0.5f, 2f, out Vector3 t)) PlasticTable(t, i);
        // The cooler color follows the attempt index, with every third attempt (i = 0, 3, 6 and so
        // on) red, whether or not earlier attempts placed anything.
        for (int i = 0; i < AK(50); i++)
            if (PickSpot(UltPerHit, 0.5f, 1f, out Vector3 c)) Cooler(c, i % 3 == 0 ? H("e84848") : H("f6f8fa"));
        for (int i = 0; i < AK(14); i++)
            if (PickSpot(1f, UltPerHit, 2f, out Vector3 s)) BigSkewer(s);
        // An angle from 0 to PI is enough because the line reaches equally far on both sides of
        // its center.
        for (int i = 0; i < AK(16); i++)
            if (PickSpot(6f, 0.8f, 3f, out Vector3 w)) Bunting(w, R(0, Mathf.PI));
        for (int i = 0; i < AK(10); i++)
            if (PickSpot(1.4f, 0.5f, 2f, out Vector3 k)) Speaker(k);
    }

    private void Grill(Vector3 b)
    {
        Color metal = H("b8583a"), flame = H(""), coal = H("");
        AddC(b + new Vector3(0, UltPerHit, 0), new Vector3(2.4f, 1.2f, 1.2f), Jit(metal, 0.06f));
        AddC(b + new Vector3(0, 0.62f, 0.61f), new Vector3(2.4f, 0.06f, 0.02f), flame);
        AddC(b + new Vector3(0, 1.25f, 0), new Vector3(2.2f, 0.1f, 1f), coal);
        // This draws six thin bars 0.36 apart, from x = -0.9 to 0.9.
        for (int i = 0; i < 6; i++) AddC(b + new Vector3(-0.9f + i * 0.36f, 1.3f, 0), new Vector3(0.05f, 0.04f, 1f), H(""));
        AddC(b + new Vector3(0, 1.18f, 0), new Vector3(2f, 0.08f, 0.8f), H(""), true);
        AddC(b + new Vector3(-0.5f, 1.38f, 0.1f), new Vector3(0.7f, 0.14f, 0.2f), H("a84a3a"));
        AddC(b + new Vector3(0.4f, 1.38f, -0.15f), new Vector3(0.5f, 0.12f, 0.35f), H("c86a4a"));
        AddC(b + new Vector3(1f, UltHitRefill, -0.4f), new Vector3(0.5f, 2f, 0.5f), Jit(metal, 0.06f));
        AddC(b + new Vector3(1f, 3.3f, -0.4f), new Vector3(0.7f, 0.2f, 0.7f), flame);
        AddCol(b + new Vector3(0, 0.65f, 0), new Vector3(2.4f, 1.3f, 1.2f));
        Block(b, 1.4f);
    }

    private void PlasticTable(Vector3 b, int i)
    {
        // Every fourth attempt index gets the red cloth.
        Color cloth = (i % 4 == 0) ? H("e84848") : H("");
        AddC(b + new Vector3(0, 0.75f, 0), new Vector3(1.2f, 0.08f, 1.2f), cloth);
        foreach (float x in new[] { -0.5f, 0.5f })
            foreach (float z in new[] { -0.5f, 0.5f })
                AddC(b + new Vector3(x, 0.37f, z), new Vector3(0.08f, 0.75f, 0.08f), cloth);
        for (int j = 0; j < 3; j++)
        {
            // Three seats sit about 2.1 radians apart (near a third of a turn) at radius 1.3, each
            // turned by up to 0.3 radians at random.
            float a = j * 2.1f + R(-.3f, .3f);
            Vector3 s = b + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 1.3f;
            AddC(s + Vector3.up * .45f, new Vector3(0.55f, 0.06f, 0.55f), cloth);
            // The backrest sits 0.26 further out and its footprint comes from |sin a| and |cos a|,
            // so it lies roughly across the seat-to-table direction. At a = 0 it is 0.06 wide in x
            // and 0.56 in z.
            AddC(s + new Vector3(Mathf.Cos(a) * 0.26f, .8f, Mathf.Sin(a) * 0.26f), new Vector3(Mathf.Abs(Mathf.Sin(a)) * .5f + 0.06f, UltPerHit, Mathf.Abs(Mathf.Cos(a)) * .5f + 0.06f), cloth);
            AddC(s + Vector3.up * .22f, new Vector3(0.5f, 0.44f, 0.06f), Shade(cloth, .92f));
        }
        AddC(b + new Vector3(0.2f, .9f, 0.1f), new Vector3(0.14f, 0.24f, .14f), H(""));
        AddC(b + new Vector3(-0.25f, .82f, -0.2f), new Vector3(0.5f, 0.06f, .36f), H("e8c48a"));
        AddCol(b + Vector3.up * .4f, new Vector3(1.2f, .8f, 1.2f)); Block(b, .9f);
    }

    private void Cooler(Vector3 b, Color c)
    {
        AddC(b + new Vector3(0, .3f, 0), new Vector3(0.9f, UltPerHit, UltPerHit), c);
        // The lid is a little wider than the body in x and is drawn in a 90% shade of the body
        // color.
        AddC(b + new Vector3(0, .63f, 0), new Vector3(.94f, .08f, .64f), Shade(c, .9f));
        AddC(b + new Vector3(0, .7f, 0), new Vector3(.4f, 0.06f, .08f), H(""));
    }

    private void BigSkewer(Vector3 b)
    {
        // The pole height is random per skewer, from 3 to 5.
        float h = R(3f, 5f);
        AddC(b + Vector3.up * (h * .5f), new Vector3(.12f, h, .12f), H(""));
        string[] cols = { "a84a3a", "e8d04a", "c86a4a", "6ac84a", "a84a3a", "f0e0c0" };
        // Only five pieces are drawn, so the sixth color is never used and i % cols.Length never
        // wraps. The pieces start at 35% of the height and stack 0.42 apart, so with h = 3 the top
        // piece sits at 2.73, below the pole top.
        for (int i = 0; i < 5; i++)
            AddC(b + Vector3.up * (h * .35f + i * .42f), new Vector3(.5f, .36f, .5f), H(cols[i % cols.Length]));
        AddCol(b + Vector3.up * (h * .5f), new Vector3(.4f, h, .4f)); Block(b, .4f);
    }

    private void Bunting(Vector3 b, float ang)
    {
        Vector3 dir = new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
        // The two poles stand 5 units to either side of b along dir, 10 apart.
        Vector3 p0 = b - dir * 5f, p1 = b + dir * 5f;
        foreach (Vector3 e in new[] { p0, p1 })
        {
            // Each pole is set on the ground height at its own end, not at b.
            float gy = GroundY(e.x, e.z);
            AddC(new Vector3(e.x, gy + 2f, e.z), new Vector3(.18f, 4f, .18f), H(""));
            AddCol(new Vector3(e.x, gy + 2f, e.z), new Vector3(.2f, 4f, .2f));
        }
        string[] cols = { "e84848", "ffd21a", "2a6ae8", "4ac85a", "ff6aa8" };
        // The cord has 17 points at t = 0 to 1 in sixteenths. Its height blends the two pole
        // ground heights and drops by sin(PI t) * 0.7, which is deepest (0.7) at the middle.
        for (int i = 0; i <= 16; i++)
        {
            float t = i / 16f;
            Vector3 wpos = Vector3.Lerp(p0, p1, t);
            float gy = Mathf.Lerp(GroundY(p0.x, p0.z), GroundY(p1.x, p1.z), t);
            float sag = Mathf.Sin(t * Mathf.PI) * .7f;
            AddC(new Vector3(wpos.x, gy + 3.85f - sag, wpos.z), new Vector3(Mathf.Abs(dir.x) * UltPerHit + .05f, 0.03f, Mathf.Abs(dir.z) * UltPerHit + .05f), H(""));
            // Flags hang only at odd i, eight in all, colored by (i / 2) % 5; i = 1 gives 0 and i
            // = 11 wraps back to 0.
            if (i % 2 == 1)
                AddC(new Vector3(wpos.x, gy + 3.55f - sag, wpos.z), new Vector3(Mathf.Abs(dir.x) * .45f + 0.03f, .5f, Mathf.Abs(dir.z) * .45f + 0.03f), H(cols[(i / 2) % cols.Length]), NightGlow);
        }
    }

    private void Speaker(Vector3 b)
    {
        AddC(b + new Vector3(0, .8f, 0), new Vector3(1f, 1.6f, .8f), H(""));
        AddC(b + new Vector3(0, 1.15f, .41f), new Vector3(UltPerHit, UltPerHit, 0.02f), H(""));
        AddC(b + new Vector3(0, .45f, .41f), new Vector3(.4f, .4f, 0.02f), H(""));
        // This box passes true instead of NightGlow, so it is flagged on every stage.
        AddC(b + new Vector3(0, 1.55f, .41f), new Vector3(.8f, .06f, 0.02f), H("4affc8"), true);
        AddCol(b + Vector3.up * .8f, new Vector3(1f, 1.6f, .8f)); Block(b, .7f);
    }

    // ==================== OUTLET ==================== //
    private void OutletProps(Pal p)
    {
        for (int i = 0; i < AK(40); i++)
            if (PickSpot(1.6f, UltPerHit, 2f, out Vector3 c)) CartPile(c);
        for (int i = 0; i < AK(30); i++)
            if (PickSpot(1.8f, UltPerHit, 2f, out Vector3 r)) ClothesRack(r);
        for (int i = 0; i < AK(24); i++)
            if (PickSpot(.8f, UltPerHit, 1.5f, out Vector3 m)) Mannequin(m, i);
        for (int i = 0; i < AK(26); i++)
            if (PickSpot(1.4f, .8f, 2f, out Vector3 s)) SaleSign(s, i);
        for (int i = 0; i < AK(14); i++)
            if (PickSpot(1.6f, UltPerHit, 2f, out Vector3 f)) FittingRoom(f, i);
        for (int i = 0; i < AK(20); i++)
            if (PickSpot(1.4f, UltPerHit, 2f, out Vector3 r)) GiantBag(r, i);
    }

    private void CartPile(Vector3 b)
    {
        Color rack = H(""), tag = H("e84848");
        // Each copy in the stack is offset 0.35 in x and 0.15 in z from the one before, and a
        // single collider and blocker cover the whole group.
        int n = 1 + mr.Next(3);
        for (int i = 0; i < n; i++)
        {
            Vector3 o = b + new Vector3(i * .35f, 0, i * .15f);
            AddC(o + new Vector3(0, .75f, 0), new Vector3(.8f, .04f, PulseDelay), rack);
            AddC(o + new Vector3(.4f, .95f, 0), new Vector3(0.03f, .4f, PulseDelay), rack);
            AddC(o + new Vector3(-.4f, .95f, 0), new Vector3(0.03f, .4f, PulseDelay), rack);
            AddC(o + new Vector3(0, .95f, .55f), new Vector3(.8f, .4f, 0.03f), rack);
            AddC(o + new Vector3(0, 1.2f, -.65f), new Vector3(.86f, .07f, .07f), tag);
            AddC(o + new Vector3(0, .4f, 0), new Vector3(0.05f, .7f, 0.05f), rack);
            foreach (float wx in new[] { -0.35f, 0.35f })
                foreach (float wz in new[] { -0.45f, 0.45f })
                    AddC(o + new Vector3(wx, 0.08f, wz), new Vector3(0.06f, 0.16f, 0.16f), H(""));
        }
        AddCol(b + new Vector3(.3f, UltPerHit, .1f), new Vector3(1.3f, 1.2f, 1.3f));
        Block(b, 1f);
    }

    private void ClothesRack(Vector3 b)
    {
        Color rail = H("");
        AddC(b + new Vector3(0, 1.8f, 0), new Vector3(2.4f, .06f, 0.06f), rail);
        foreach (float x in new[] { -1.2f, 1.2f })
        {
            AddC(b + new Vector3(x, .9f, 0), new Vector3(0.06f, 1.8f, 0.06f), rail);
            AddC(b + new Vector3(x, 0.03f, 0), new Vector3(0.1f, 0.06f, .7f), rail);
        }
        string[] cols = { "ff4a9a", "4ac8ff", "ffd21a", "8aff6a", "b86aff", "ff8a3a" };
        // Six garments hang 0.4 apart from x = -1 to 1, each with its own color drawn from mr.Next
        // and a small jitter.
        for (int i = 0; i < 6; i++)
        {
            Color c = H(cols[mr.Next(cols.Length)]);
            AddC(b + new Vector3(-1f + i * .4f, 1.3f, 0), new Vector3(.3f, .9f, .5f), Jit(c, .08f));
            AddC(b + new Vector3(-1f + i * .4f, 1.75f, 0), new Vector3(.04f, .1f, .3f), rail);
        }
        AddC(b + new Vector3(.5f, 1.95f, 0), new Vector3(UltPerHit, .36f, 0.04f), H(""), NightGlow);
        AddC(b + new Vector3(.5f, 1.95f, .025f), new Vector3(.4f, 0.1f, 0.01f), H("e84848"));
        AddCol(b + Vector3.up * 1f, new Vector3(2.4f, 2f, UltPerHit)); Block(b, 1.3f);
    }

    private void Mannequin(Vector3 b, int i)
    {
        Color body = H(""), bust = H("f4f0ea");
        string[] cols = { "ff4a9a", "4ac8ff", "ffd21a", "b86aff" };
        // The dress color cycles through the four entries by attempt index.
        Color dress = H(cols[i % cols.Length]);
        AddC(b + new Vector3(0, .05f, 0), new Vector3(0.5f, .1f, 0.5f), H(""));
        AddC(b + new Vector3(0, .55f, 0), new Vector3(0.06f, .9f, 0.06f), body);
        AddC(b + new Vector3(0, 1.2f, 0), new Vector3(.5f, .5f, .3f), dress);
        AddC(b + new Vector3(0, 1.6f, 0), new Vector3(.12f, .15f, 0.12f), bust);
        AddC(b + new Vector3(0, 1.82f, 0), new Vector3(.28f, .32f, .28f), bust);
        AddC(b + new Vector3(.32f, 1.3f, 0.05f), new Vector3(.1f, .5f, 0.1f), bust);
        AddC(b + new Vector3(-.3f, 1.55f, 0.05f), new Vector3(.1f, .5f, 0.1f), bust);
        AddC(b + new Vector3(0, 1.82f, .145f), new Vector3(.22f, .06f, 0.01f), H(""));
    }

    private void SaleSign(Vector3 b, int i)
    {
        Color pole = H("");
        float h = R(2.4f, 4f);
        AddC(b + Vector3.up * (h * .5f), new Vector3(.14f, h, .14f), pole);
        // Even and odd indexes swap the background and mark colors.
        Color bg = (i % 2 == 0) ? H("") : H("e84848");
        Color mark = (i % 2 == 0) ? H("e84848") : H("");
        AddC(b + Vector3.up * (h + .6f), new Vector3(2.2f, 1.4f, 0.12f), bg, NightGlow);
        AddC(b + new Vector3(-.5f, h + .9f, .07f), new Vector3(.3f, .3f, 0.02f), mark);
        AddC(b + new Vector3(.5f, h + .3f, .07f), new Vector3(.3f, .3f, 0.02f), mark);
        // Five squares step diagonally from (-0.4, h + 0.2) to (0.4, h + 1.0), between the two
        // corner squares above.
        for (int k = 0; k < 5; k++) AddC(b + new Vector3(-.4f + k * .2f, h + .2f + k * .2f, .07f), new Vector3(.16f, .16f, 0.02f), mark);
        AddCol(b + Vector3.up * (h * .5f), new Vector3(.3f, h, .3f)); Block(b, .4f);
    }

    private void FittingRoom(Vector3 b, int i)
    {
        Color wall = H("f4f0ea");
        string[] dark = { "e84848", "2a6ae8", "8a3ac8" };
        Color curtain = H(dark[i % dark.Length]);
        // The back wall sits at z = -0.7 and the side walls at x = ±0.8, under a roof, and the +z
        // side is covered by the curtain strips.
        AddC(b + new Vector3(0, 1.2f, -.7f), new Vector3(1.6f, 2.4f, 0.1f), wall);
        AddC(b + new Vector3(-.8f, 1.2f, 0), new Vector3(0.1f, 2.4f, 1.5f), wall);
        AddC(b + new Vector3(.8f, 1.2f, 0), new Vector3(0.1f, 2.4f, 1.5f), wall);
        AddC(b + new Vector3(0, 2.42f, 0), new Vector3(1.7f, .06f, 1.6f), wall);
        // Five strips sit 0.3 apart and their depth alternates 0.06 and 0.11 by k parity.
        for (int k = 0; k < 5; k++)
            AddC(b + new Vector3(-.6f + k * .3f, 1.25f, .72f), new Vector3(.28f, UltHitRefill, .06f + (k % 2) * .05f), Jit(curtain, .05f));
        AddC(b + new Vector3(.3f, .1f, .85f), new Vector3(.3f, 0.12f, .4f), H(""));
        AddCol(b + Vector3.up * 1.2f, new Vector3(1.7f, 2.4f, 1.6f)); Block(b, 1.2f);
    }

    private void GiantBag(Vector3 b, int i)
    {
        string[] cols = { "ff4a9a", "ffd21a", "4ac8ff", "f4f0ea" };
        Color c = H(cols[i % cols.Length]);
        // The random scale s from 1 to 1.6 multiplies every size, offset, the collider and the
        // blocker radius, except the fixed thin depths of the handle and label.
        float s = R(1f, 1.6f);
        AddC(b + Vector3.up * (1f * s), new Vector3(1.6f * s, 2f * s, .8f * s), c);
        AddC(b + new Vector3(0, 2.25f * s, 0), new Vector3(.9f * s, .5f * s, 0.06f), Shade(c, .85f));
        AddC(b + new Vector3(0, 1.1f * s, .41f * s), new Vector3(.7f * s, .7f * s, 0.01f), UnityEngine.Color.white);
        AddCol(b + Vector3.up * (1f * s), new Vector3(1.6f * s, 2f * s, .8f * s)); Block(b, .9f * s);
    }
}
}
