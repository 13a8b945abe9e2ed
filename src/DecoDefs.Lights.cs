/*
 * Registers the ten lighting decoration types and supplies the model function that draws each one.
 * RegisterLights runs inside the registry's lazy Ensure and hands one DecoType per id to Add,
 * which stores it in the shared table and in catalogue order. At draw time Emit calls the type's
 * model with a DecoOut to fill and a DecoCtx for the cell. Every model branches on c.vr and works
 * in local units, where 16 spans one cell. Models that depend on their surroundings query nearby
 * cells through the context. LanternModel moves o.origin for one case and puts it back before
 * returning.
 */
namespace SelvaNex {
public static partial class DecoDefs {

    /// <summary>
    /// Each vars array here has the same length as its varCols array, one colour string per variant
    /// name, and all ten ids lie inside the registry's 64..127 range. If an id were added twice,
    /// Add would keep only the later DecoType, and the order of these calls fixes where the lights
    /// appear in All.
    /// </summary>
    static void RegisterLights() {
        Add(new DecoType { id = TorchWall, name = "Tocha de Parede", cat = CatLight, price = CatGlass, tool = -1, hard = 0.3f, wall = true, outN = 4,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Madeira","Ferro","Chama Azul","Dourada"}, varCols = new[]{"ff8a2a","ff8a2a","5ab4ff","ffd34d"},
            cost = new[]{CatXmas,1,33,1}, model = TorchWallModel });
        Add(new DecoType { id = TorchStand, name = "Tocha de Pé", cat = CatLight, price = CatXmas, tool = -1, hard = 0.4f, outN = 2,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Madeira","Ferro","Tiki de Bambu"}, varCols = new[]{"ff8a2a","ff8a2a","ffb040"},
            cost = new[]{CatXmas,1,33,1}, model = TorchStandModel });
        Add(new DecoType { id = LanternHang, name = "Lanterna Pendurada", cat = CatLight, price = 22, tool = -1, hard = 0.4f,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Ferro","Cobre","Papel Vermelho","Papel Azul","Cristal"}, varCols = new[]{"ffe0a0","ffc080","ff7a5a","7ab4ff","9ff0ff"},
            cost = new[]{33,1,31,1}, model = LanternModel });
        // LampPost is the only light registered with height = 2, and LampPostModel matches that by
        // building from 0 up to 32, which is two 16-unit cells.
        Add(new DecoType { id = LampPost, name = "Poste de Luz", cat = CatLight, price = 60, tool = 0, hard = 1.2f, height = 2,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Ferro","Madeira","Mármore","Duplo"}, varCols = new[]{"ffe0a0","ffd890","fff4d0","ffe0a0"},
            cost = new[]{31,2,33,1}, model = LampPostModel });
        Add(new DecoType { id = Candles, name = "Velas", cat = CatLight, price = 8, tool = -1, hard = 0.2f, outN = 2,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Uma Vela","Trio de Velas","Candelabro de Ferro","Candelabro Dourado","Vela Aromática"}, varCols = new[]{"fff4dc","fff4dc","3a3a44","ffd34d","ff8fc0"},
            cost = new[]{33,1}, model = CandleModel });
        Add(new DecoType { id = Chandelier, name = "Lustre", cat = CatLight, price = Table, tool = -1, hard = 0.5f,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Ferro","Dourado","Cristal","Roda de Madeira"}, varCols = new[]{"3a3a44","ffd34d","9ff0ff","8a6040"},
            cost = new[]{31,2,33,2}, model = ChandelierModel });
        Add(new DecoType { id = StringLights, name = "Varal de Luzinhas", cat = CatLight, price = CatGlass, tool = -1, hard = 0.2f, outN = 4,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Quentes","Coloridas","Azuis","Rosa","Natal (troca de cor)","Vermelho e Verde"}, varCols = new[]{"ffe8a0","ff9cc7","8ad0ff","ff9cc7","ff5a5a","4aff6a"},
            cost = new[]{33,1}, model = StringLightsModel });
        Add(new DecoType { id = CrystalLamp, name = "Lâmpada de Cristal", cat = CatLight, price = 50, tool = 0, hard = 0.8f,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Celeste","Roxa da Corrupção","Verde Élfica","Âmbar","Rosa"}, varCols = new[]{"7ae0ff","b45aff","6aff9a","ffb040","ff8fc0"},
            cost = new[]{20,1,33,1}, model = CrystalModel });
        Add(new DecoType { id = Campfire, name = "Fogueira", cat = CatLight, price = 30, tool = -1, hard = 0.5f,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Pedras","Acampamento","Chama Azul Mágica"}, varCols = new[]{"ff8a2a","ff8a2a","5ab4ff"},
            cost = new[]{17,2,9,2}, model = CampfireModel });
        Add(new DecoType { id = Fireplace, name = "Lareira", cat = CatLight, price = Garland, tool = 0, hard = 1.5f, wall = true,
            from = "Mestre de Obras ou Bancada de Obras", vars = new[]{"Pedra","Tijolo","Mármore"}, varCols = new[]{"9a9690","b0563e","f2f0ea"},
            cost = new[]{9,4,CatFurn,2}, model = FireplaceModel });
    }

    // Adere levemente à parede do lado de onde foi instalado.
    static void TorchWallModel(DecoOut o, DecoCtx c) {
        bool blue = c.vr == 2;
        // The metal colour depends on c.vr: 1 and 3 each get their own colour, and every other
        // value (0 and 2) falls through to the last one.
        UnityEngine.Color m = c.vr == 1 ? H("8a6a44") : c.vr == 3 ? H("fff0f4") : H("885c3a");
        o.B(6.5f, 5.5f, 14.6f, 9.5f, 8.5f, 16, H("2a2830"));
        o.B(7.2f, 6.5f, 12.6f, 8.8f, 9, 14.6f, m);
        o.B(7.2f, 8.6f, 11.4f, 8.8f, 11, 13.2f, m);
        o.B(6.8f, 10.6f, 10.2f, 9.2f, 12.8f, 12.2f, c.vr == 3 ? H("d9b75a") : H("3a3440"));
        Flame(o, 8, 11.2f, 12.8f, 1, blue);
        o.L(8, 14, 10.5f, blue ? new UnityEngine.Color(.45f, 0.75f, 1) : new UnityEngine.Color(1, 0.68f, 0.38f), 7.5f, 1.1f);
        o.C(6, 5.5f, 10, 10, 16, 16);
    }

    // Tocha de chão: estaca alta com cabeça de fogo (ou tiki de bambu).
    static void TorchStandModel(DecoOut o, DecoCtx c) {
        // Clearing the rotation the piece arrived with is harmless here, because both branches
        // centre every piece on (8, 8).
        o.rot = 0;
        // In the tiki branch the pole runs from height 0 to 20 and gets three darker rings at 5,
        // 11 and 17. The head spans 18.5 to 22, and the flame sits on its 22.6 top.
        if (c.vr == 2) { // tiki
            UnityEngine.Color b = H("b8c860");
            o.Cen(8, 8, 0.9f, 0.9f, 0, 20, b);
            foreach (var r in new[] { 5f, 11f, 17f }) o.Cen(8, 8, 1.1f, 1.1f, r, r + 0.6f, Dk(b, 0.3f));
            o.Cen(8, 8, 2.2f, 2.2f, 18.5f, 22, H("d8b860"));
            o.Cen(8, 8, 1.6f, 1.6f, 22, 22.6f, H("8a6040"));
            Flame(o, 8, 8, 22.6f, 1.15f);
        } else {
            // In the plain branch the pole runs from 0 to 19 over two flat crossed feet. The head
            // ends at 21.6, where the flame sits, so the flame is 1 unit lower than in the tiki
            // branch.
            UnityEngine.Color m = c.vr == 1 ? H("705840") : H("3a3440");
            o.Cen(8, 8, 0.8f, 0.8f, 0, 19, m);
            o.Cen(8, 8, 3, 0.6f, 0, 1, m); o.Cen(8, 8, 0.6f, 3, 0, 1, m);
            o.Cen(8, 8, 2.4f, 2.4f, 19, 21, H("3a3440"));
            o.Cen(8, 8, 1.8f, 1.8f, 21, 21.6f, H("c47640"));
            Flame(o, 8, 8, 21.6f, 1.15f);
        }
        // Both branches share one warm light at height 25, above either flame, so the tiki variant
        // does not get a colour of its own.
        o.L(8, 25f, 8, new UnityEngine.Color(1, 0.68f, 0.38f), 7.5f, 1.1f);
        o.C(6.5f, 0, 6.5f, 9.5f, 20, 9.5f);
    }

    // Lanterna pendurada: corrente descendo do teto e lanterna de metal com luz.
    // Se não houver nada acima e houver apoio abaixo, fica apoiada na base, com alça no topo.
    static void LanternModel(DecoOut o, DecoCtx c) {
        o.rot = 0;
        UnityEngine.Color ch = H("2a2830");
        // TypeAt offsets of +2 and -2 on y are the cell above and the cell below, the same
        // 2-per-cell step that PartCell uses for tall pieces. The standing form is used only when
        // the cell above is type 0 and the cell below is not. If both cells are filled, or both
        // are empty, the lantern hangs.
        bool wallMount = c.TypeAt(0, 2, 0) == 0 && c.TypeAt(0, -2, 0) != 0;
        UnityEngine.Vector3 orig0 = o.origin;
        if (wallMount) {
            // Rise is in local units, and dividing by 16 turns it into origin units. For example,
            // metal variants sink 3/16 = 0.1875, paper variants 0.025, and crystal 0.175.
            float rise = (c.vr == 2 || c.vr == 3) ? 0.4f : c.vr == 4 ? 2.8f : 3;
            float by = (c.vr == 2 || c.vr == 3) ? 11 : c.vr == 4 ? 10.8f : 11.6f; // alça
            o.origin = orig0 + UnityEngine.Vector3.down * (rise / 16f);
            o.Cen(6.6f, 8, 0.3f, 0.3f, by, by + 2.2f, ch);
            o.Cen(9.4f, 8, 0.3f, 0.3f, by, by + 2.2f, ch);
            o.Cen(8, 8, 1.7f, 0.3f, by + 2.2f, by + 2.7f, ch);
        } else {
            // Four chain links run down from 14.8 in steps of 1.3, and the thin axis alternates
            // between links. Link 0 spans 13.6..14.8 and link 3 spans 9.7..10.9, which meets the
            // top of the lantern body.
            for (int i = 0; i < 4; i++) { // corrente
                float y = 14.8f - i * 1.3f;
                if (i % 2 == 0) o.Cen(8, 8, 0.25f, 0.6f, y - 1.2f, y, ch);
                else o.Cen(8, 8, 0.6f, 0.25f, y - 1.2f, y, ch);
            }
            o.Cen(8, 8, 1.6f, 1.6f, 15.2f, 16, ch); // argola no teto
        }

        UnityEngine.Color glow = new UnityEngine.Color(1, 0.82f, 0.5f);
        switch (c.vr) {
            case 2: case 3: { // papel vermelho ou azul
                UnityEngine.Color pap = c.vr == 2 ? H("ff4a4a") : H("5a9aff");
                glow = c.vr == 2 ? new UnityEngine.Color(1, 0.55f, 0.4f) : new UnityEngine.Color(0.5f, 0.7f, 1);
                o.CenG(8, 8, 3.4f, 3.4f, 3.5f, 9.5f, pap); o.CenG(8, 8, 2.6f, 2.6f, 2.8f, 10.2f, pap);
                foreach (var rr in new[] { 5f, 6.8f, 8.4f }) o.Cen(8, 8, 3.5f, 3.5f, rr, rr + 0.3f, Dk(pap, 0.45f));
                o.Cen(8, 8, 2, 2, 10.2f, 11, H("2a2830"));
                o.Cen(8, 8, 2, 2, 2.2f, 2.8f, H("2a2830")); // anel inferior
                o.Cen(8, 8, 0.3f, 0.3f, 0.4f, 2.2f, ch); // corrente
                break; }
            case 4: { // cristal
                glow = new UnityEngine.Color(0.6f, 0.95f, 1);
                o.Cen(8, 8, 2.6f, 2.6f, 10, 10.8f, H("2a6c8a")); // suporte
                o.W(5.6f, 3.5f, 5.6f, 10.4f, 10, 10.4f, new UnityEngine.Color(.8f, .95f, 1, .3f), 63); // vidro claro
                o.T(6.8f, 4.5f, 6.8f, 9.2f, 8.8f, 9.2f, H("9ff0ff"), 3);
                o.T(7.4f, 8.8f, 7.4f, 8.6f, 9.6f, 8.6f, H("9ff0ff"), 3);
                o.Cen(8, 8, 2.6f, 2.6f, 2.8f, 3.5f, H("2a6c8a")); // pé
                break; }
            default: { // metal
                UnityEngine.Color body = c.vr == 1 ? H("c47640") : H("2a2830");
                o.Cen(8, 8, 3, 3, 3, 4, body); // pé
                o.Cen(8, 8, 2.6f, 2.6f, 9.6f, 10.6f, body); // tampa
                o.Cen(8, 8, 1.6f, 1.6f, 10.6f, 11.6f, body); // teto
                foreach (var px in new[] { 5.2f, 10.2f }) foreach (var pz in new[] { 5.2f, 10.2f })
                    o.B(px, 4, pz, px + 0.6f, 9.6f, pz + 0.6f, body);
                o.W(5.4f, 4, 5.4f, 10.6f, 9.6f, 10.6f, new UnityEngine.Color(1, 0.92f, 0.7f, .3f), 63);
                o.Cen(8, 8, 0.6f, 0.6f, 4, 5.2f, H("f4efe4")); // vela
                o.T(7.2f, 5.2f, 7.2f, 8.8f, 7.6f, 8.8f, FlameY, 2);
                break; }
        }
        // The final argument is 0.18 only for c.vr 0 and 1, the variants that reach the metal
        // default case; paper and crystal pass 0.
        o.L(8, 6.5f, 8, glow, 8, 1.05f, c.vr <= 1 ? 0.18f : 0);
        // The standing form lowers the top of this call from 16 to 13.5, because it has no chain
        // reaching the ceiling.
        o.C(5, 2.5f, 5, 11, wallMount ? 13.5f : 16, 11);
        o.origin = orig0;
    }

    // Poste de luz: base, haste e cabeça de lampião. É alto (2 blocos).
    static void LampPostModel(DecoOut o, DecoCtx c) {
        // Only the double variant keeps its placement rotation, because its beam runs along x and
        // needs turning. The single post is round and is drawn unrotated.
        o.rot = c.vr == 3 ? o.rot : 0;
        UnityEngine.Color m = c.vr == 1 ? H("8a6040") : c.vr == 2 ? H("f2f0ea") : H("2a2830");
        UnityEngine.Color glow = new UnityEngine.Color(1, 0.9f, 0.62f);
        // Head draws one lamp head whose base is at height y, centred on (cx, 8). It spans
        // y..y+7.8 and places its light at y+3. It captures m and glow from the enclosing method,
        // so both must be set before it is called.
        void Head(float cx, float y) {
            o.Cen(cx, 8, 2.6f, 2.6f, y, y + 0.8f, m);
            foreach (float px in new[] { cx - 2.2f, cx + 1.6f }) foreach (float pz in new[] { 8 - 2.2f, 8 + 1.6f })
                    o.B(px, y + 0.8f, pz, px + 0.6f, y + 5.2f, pz + 0.6f, m); // colunas
            o.CenG(cx, 8, 2, 2, y + 0.8f, y + 5.2f, glow);
            o.Cen(cx, 8, 3, 3, y + 5.2f, y + 6, m);
            o.Cen(cx, 8, 1.8f, 1.8f, y + 6, y + 6.8f, m);
            o.Cen(cx, 8, 0.5f, 0.5f, y + 6.8f, y + 7.8f, m);
            o.L(cx, y + 3f, 8, new UnityEngine.Color(1, 0.86f, 0.6f), 10, 1.2f, 0);
        }
        // The base, plinth and pole are shared by every variant. The pole spans 3..25, with rings
        // at 8 and 16.
        o.Cen(8, 8, 3.2f, 3.2f, 0, 1.6f, m);
        o.Cen(8, 8, 2.2f, 2.2f, 1.6f, 3, Lt(m, 0.08f));
        o.Cen(8, 8, 1, 1, 3, 25, m);
        foreach (var ry in new[] { 8f, 16f }) o.Cen(8, 8, 1.4f, 1.4f, ry, ry + 0.8f, Lt(m, 0.12f));
        // This call is made once for all variants and spans 0..32, two cells tall.
        o.C(6, 0, 6, 10, 32, 10);

        // The double variant hangs two heads from a beam at 24..25.2 that runs from x 2 to 14.
        // Each drop reaches down to 21.5, and each head starts at 16, so its top at 23.8 sits
        // under its drop. A finial then caps the pole at 25..28.
        if (c.vr == 3) { // duplo — dois braços opostos
            o.B(2, 24, 7.4f, 14, 25.2f, 8.6f, m); // viga horizontal
            foreach (var cx in new[] { 3f, 13f }) {
                o.Cen(cx, 8, 0.4f, 0.4f, 21.5f, 24, m);
                Head(cx, 16);
            }
            o.Cen(8, 8, 0.6f, 0.6f, 25, 27, m); o.Cen(8, 8, 1.2f, 1.2f, 27, 28, Lt(m, 0.2f));
        } else Head(8, 25);
    }

    // Velas: chama fina acima da base.
    static void CandleModel(DecoOut o, DecoCtx c) {
        // Cd draws one candle standing on a 0.6-high base. The wax spans 0.6..0.6+h, the wick
        // reaches 1.1+h, and the flame sits at 0.9+h. For example, h = 4 gives wax 0.6..4.6 and a
        // flame at 4.9.
        void Cd(float x, float z, float h, UnityEngine.Color wax) { // uma vela
            o.Cen(x, z, 0.8f, 0.8f, 0.6f, 0.6f + h, wax);
            o.Cen(x, z, 0.15f, 0.15f, 0.6f + h, 1.1f + h, H("2a2830"));
            Flame(o, x, z, 0.9f + h, 0.42f);
        }
        o.rot = 0;
        UnityEngine.Color wax = H("f4efe4");
        switch (c.vr) {
            case 1: // trio
                o.Cen(8, 8, 3.6f, 3.6f, 0, 0.6f, H("c8a050"));
                Cd(6.5f, 7, 4.5f, wax); Cd(9.5f, 7.5f, 3, wax); Cd(8, 9.6f, 2, wax);
                o.L(8, 6, 8, new UnityEngine.Color(1, 0.75f, 0.45f), 5f, 0.8f);
                break;
            // Candles are spread evenly across 2*half, with spacing half*2/(n-1). For variant 2 (n
            // 3, half 4.5) they stand at x 3.5, 8 and 12.5. For variant 3 (n 5, half 6) they stand
            // at 2, 5, 8, 11 and 14. Because n is only ever 3 or 5, the divisor is never zero.
            case 2: case 3: { // candelabro de 3 ou 5
                UnityEngine.Color mt = c.vr == 2 ? H("3a3a44") : H("ffd34d");
                o.Cen(8, 8, 2.2f, 2.2f, 0, 0.8f, mt);
                o.Cen(8, 8, 0.5f, 0.5f, 0.8f, 8, mt);
                int n = c.vr == 2 ? 3 : 5;
                float half = c.vr == 2 ? 4.5f : 6;
                o.Cen(8, 8, half, 0.4f, 7.6f, 8.2f, mt); // braço
                for (int i = 0; i < n; i++) {
                    float dx = 8 - half + i * (half * 2 / (n - 1));
                    o.Cen(dx, 8, 0.9f, 0.9f, 8.2f, 8.8f, mt);
                    o.Cen(dx, 8, 0.6f, 0.6f, 8.8f, 11.6f, wax);
                    Flame(o, dx, 8, 11.8f, 0.4f);
                }
                o.L(8, 13f, 8, new UnityEngine.Color(1, 0.75f, 0.45f), 6f, 0.9f);
                break; }
            // The scented candle is a single short candle, 0..3.2, drawn inline rather than
            // through Cd, with its own pink-tinted light.
            case 4: // aromática
                o.W(5.6f, 0, 5.6f, 10.4f, 4.6f, 10.4f, new UnityEngine.Color(1, .7f, .85f, .45f), 63);
                o.Cen(8, 8, 2, 2, 0, 3.2f, H("f4d8e8"));
                o.Cen(8, 8, 0.15f, 0.15f, 3.2f, 3.8f, H("2a2830"));
                Flame(o, 8, 8, 3.6f, 0.45f);
                o.L(8, 5, 8, new UnityEngine.Color(1, 0.7f, 0.75f), 4.5f, 0.7f, 0.25f);
                break;
            default: // simples
                o.Cen(8, 8, 2.4f, 2.4f, 0, 0.6f, H("c8a050"));
                // A small piece sticking out on +x forms the handle of the single candle's base.
                o.B(10.2f, 0.2f, 7.6f, 11.6f, .5f, 8.4f, H("c8a050")); // alça
                Cd(8, 8, 4, wax);
                o.B(7.1f, 3.2f, 7.1f, 7.5f, 4.6f, 7.5f, Lt(wax, 0.5f));
                o.L(8, 6, 8, new UnityEngine.Color(1, 0.75f, 0.45f), 4.5f, 0.7f);
                break;
        }
        // One bounding call covers every variant, from the lowest base up to height 6.
        o.C(5, 0, 5, 11, 6, 11);
    }

    // Lustre: haste com braços de luminárias.
    static void ChandelierModel(DecoOut o, DecoCtx c) {
        o.rot = 0;
        // Colour selection: 1 is gold, 3 is wood, 2 is a pale tone, and 0 or any other value is
        // dark metal.
        UnityEngine.Color m = c.vr == 1 ? H("ffd34d") : c.vr == 3 ? H("8a6040") : c.vr == 2 ? H("e8eef4") : H("2a2830");
        o.Cen(8, 8, 0.4f, 0.4f, 9, 16, H("3a3a44")); // corrente
        o.Cen(8, 8, 1.6f, 1.6f, 15.2f, 16, m); // argola no teto
        // The wooden-wheel variant uses a larger radius of 6, which it also uses for its
        // cross-shaped rim.
        float r = c.vr == 3 ? 6f : 5.5f; // Roda de Madeira: aro largo
        if (c.vr == 3) { o.Cen(8, 8, r, 0.8f, 7, 8.6f, m); o.Cen(8, 8, 0.8f, r, 7, 8.6f, m); } // aro em cruz
        const int braços = 8;
        // Eight arms are placed at 45-degree steps. Each arm's tip sits at radius r and its bend
        // at r/2. For example, with i = 2 and r = 5.5 the angle is PI/2, so the tip is at (8,
        // 13.5) and the bend at (8, 10.75).
        for (int i = 0; i < braços; i++) {
            float ang = i * UnityEngine.Mathf.PI * 2 / braços;
            float px = 8 + UnityEngine.Mathf.Cos(ang) * r, pz = 8 + UnityEngine.Mathf.Sin(ang) * r;
            o.Cen(px, pz, 1.1f, 1.1f, 7, 8.4f, m); // suporte
            float t = 8 + UnityEngine.Mathf.Cos(ang) * r * 0.5f, v = 8 + UnityEngine.Mathf.Sin(ang) * r * 0.5f;
            o.Cen(t, v, 0.5f, 0.5f, 8, 9.2f, m); // braço curvo
            // Variant 2 puts a candle and flame only on the even arms, which gives four flames.
            // Every other variant lights all eight.
            if ((i % 2 == 0) || c.vr != 2) {
                o.Cen(px, pz, 0.5f, 0.5f, 8.4f, 10.4f, H("c8a050"));
                Flame(o, px, pz, 10.4f, 0.38f);
            }
            // Variant 2 also hangs a tall pale piece from 3.6 to 7 under every arm. On the odd
            // arms, which have no candle, it adds a yellow piece at 3..3.8.
            if (c.vr == 2) {
                const float rim = 0.4f;
                o.W(px - rim, 3.6f, pz - rim, px + rim, 7, pz + rim, new UnityEngine.Color(.85f, .97f, 1, .55f), 63);
            }
            if (c.vr == 2 && i % 2 == 1)
                o.T(px - 0.5f, 3, pz - 0.5f, px + 0.5f, 3.8f, pz + 0.5f, H("ffd23f"), 0);
        }
        o.Cen(8, 8, 1.4f, 1.4f, 6, 9, m); // casquilho central
        // Only the gold variant adds this extra piece below the central hub.
        if (c.vr == 1) o.Cen(8, 8, 0.8f, 0.8f, 4.5f, 6, m); // cachepô
        o.L(8, 9f, 8, new UnityEngine.Color(1, 0.8f, 0.52f), 10, 1.25f, 0.15f);
        o.C(2, 6, 2, 14, 16, 14);
    }

    // Varal de luzinhas: liga-se aos varais vizinhos nas 4 direções; sozinho, vira um fio reto conforme o giro.
    static void StringLightsModel(DecoOut o, DecoCtx c) {
        o.rot = 0;
        // Each of the four entries is rewritten on every call, so values from the previously drawn
        // cell never carry over. An entry is true when the same-level neighbour at that
        // direction's offset is also StringLights, compared by exact type.
        for (int d = 0; d < 4; d++) lk[d] = BuildCore.VType(c.At(DX[d], 0, DZ[d])) == StringLights;
        int deg = 0;
        for (int d = 0; d < 4; d++) if (lk[d]) deg++;
        // When no neighbour is linked, the wire runs straight through the cell. An even rotation
        // lights entries 0 and 1 (along x), and an odd rotation lights 2 and 3 (along z). For
        // example, rot 1 gives ew false, so entries 2 and 3 are set.
        if (deg == 0) { bool ew = (c.rot & 1) == 0; lk[ew ? 0 : 2] = lk[ew ? 1 : 3] = true; }

        UnityEngine.Color wire = H("2a2830");
        var reds = new[] { "ff5a6a", "ffd23f", "5ab4ff", "6fff8a", "ff8fe0" };
        // The bulb counter keeps running across every linked side, so colour alternation continues
        // around corners instead of restarting on each side.
        int gi = 0;
        for (int s = 0; s < 4; s++) { // 0=+x 1=-x 2=+z 3=-z
            if (!lk[s]) continue;
            for (int k = 0; k < 4; k++) {
                // Each linked side runs from the centre at 8 to the edge at 16, in four 2-unit
                // segments. Height rises by 1.6 per 8 units, so k = 0 sits at 12.6 and k = 3 at
                // 13.8, and the wire dips at the centre and climbs toward the neighbour.
                float a = k * 2f, b = a + 2f, y = 12.6f + a / 8f * 1.6f;
                float l1 = 8 + a, h1 = 8 + b;
                float xa, xb, za, zb;
                // Negative sides mirror the span about 16. For example, s = 1 with k = 0 gives x
                // 6..8 instead of 8..10, while the cross axis stays a thin 7.8..8.2 strip.
                if (s < 2) { xa = s == 0 ? l1 : 16 - h1; xb = s == 0 ? h1 : 16 - l1; za = 7.8f; zb = 8.2f; }
                else { za = s == 2 ? l1 : 16 - h1; zb = s == 2 ? h1 : 16 - l1; xa = 7.8f; xb = 8.2f; }
                o.B(xa, y, za, xb, y + 0.35f, zb, wire); // fio
                // Bulbs hang only under segments 1 and 3, which gives two per linked side. On s =
                // 0, segment 1 spans x 10..12, so its bulb hangs at x 11.
                if (k == 1 || k == 3) {
                    float mx = (xa + xb) * .5f, mz = (za + zb) * .5f;
                    UnityEngine.Color light; int glow = 0;
                    switch (c.vr) {
                        // Colour picks mix the bulb counter with the cell position, so
                        // neighbouring pieces do not start on the same colour. Md keeps the index
                        // non-negative for negative coordinates. For example, gi 0 at x -1, z 0
                        // gives -3, and Md(-3, 5) is 2.
                        case 1: light = H(reds[Md(gi + c.x * 3 + c.z, reds.Length)]); break;
                        case 2: light = H("8ad0ff"); break;
                        case 3: light = H("f4a0c0"); break;
                        case 4: light = H("ffc8e0"); glow = 1; break;
                        // Red and green alternate by the parity of gi + x + z. Moving one cell
                        // along x or z therefore flips which bulb gets which colour.
                        case 5: light = ((gi + c.x + c.z) & 1) == 0 ? H("ff5a5a") : H("3aff5a"); glow = 4; break;
                        default: light = H("ffe8a0"); break;
                    }
                    o.B(mx - 0.35f, y - 0.5f, mz - 0.35f, mx + 0.35f, y, mz + 0.35f, wire); // soquete
                    o.T(mx - 0.7f, y - 1.9f, mz - 0.7f, mx + 0.7f, y - 0.5f, mz + 0.7f, light, glow); // gema do segmento
                    gi++;
                }
            }
        }
        // The bounding call is the same no matter how many sides are linked.
        o.C(6, 11, 6, 10, 15, 10);
    }

    // Lâmpada de cristal: gema suspensa.
    static void CrystalModel(DecoOut o, DecoCtx c) {
        o.rot = 0;
        UnityEngine.Color gem = VarC(c, new[] { "7ae0ff", "b45aff", "6aff9a", "ffb040", "ff8fc0" });
        // Base colour: variant 1 and variant 2 get dark tones, and every other variant gets a gold
        // base.
        UnityEngine.Color dark = c.vr == 1 ? H("2a2440") : c.vr == 2 ? H("5a2a20") : H("e8c060");
        o.Cen(8, 8, 4, 4, 0, 1.5f, dark); // suporte
        o.Cen(8, 8, 3, 3, 1.5f, 2.8f, Lt(dark, 0.1f));
        // gema (duas pirâmides coladas pela base)
        o.T(6.6f, 2.8f, 6.6f, 9.4f, 11, 9.4f, gem, 3);
        o.T(7.2f, 11, 7.2f, 8.8f, 13, 8.8f, Lt(gem, 0.4f), 3);
        // Four smaller shards rest on the 2.8 top of the stand around the central column, each
        // shaded slightly darker or lighter than the gem.
        o.T(4.2f, 2.8f, 7.4f, 6.4f, 7.5f, 9.4f, Dk(gem, 0.1f), 3);
        o.T(4.6f, 7.5f, 7.8f, 5.8f, 8.8f, 9, Lt(gem, 0.3f), 3);
        o.T(9.6f, 2.8f, 6.4f, 11.6f, 8.6f, 8.4f, Dk(gem, 0.05f), 3);
        o.T(10, 8.6f, 6.8f, 11.2f, 10, 8, Lt(gem, 0.3f), 3);
        o.T(7.4f, 2.8f, 9.6f, 9.2f, 6.2f, 11.4f, gem, 3);
        o.L(8, 9f, 8, gem, 7.5f, 1f, 0);
        o.C(4, 0, 4, 12, 13, 12);
    }

    // Fogueira: anel de pedras e chama.
    static void CampfireModel(DecoOut o, DecoCtx c) {
        o.rot = 0;
        bool blue = c.vr == 2;
        UnityEngine.Color st = H("8a8680");
        // Nine stones sit on a ring of radius 5.6 at 40-degree steps. Each stone's width is
        // 1.2..1.8 and its height 1.6..2.6, both drawn from Rnd. Because Rnd hashes the cell and
        // salt, the same cell always rebuilds the same ring, and the separate salts i and i+9 keep
        // width and height independent.
        for (int i = 0; i < 9; i++) { // anel de pedras
            float ang = i * UnityEngine.Mathf.PI * 2 / 9;
            float px = 8 + UnityEngine.Mathf.Cos(ang) * 5.6f, pz = 8 + UnityEngine.Mathf.Sin(ang) * 5.6f;
            float s = 1.2f + Rnd(c, i) * 0.6f;
            // Alternating stones by index parity are drawn 12% darker.
            o.Cen(px, pz, s, s, 0, 1.6f + Rnd(c, i + 9), (i & 1) == 0 ? st : Dk(st, 0.12f));
        }
        // lenha cruzada no miolo
        UnityEngine.Color wood = H("5a3a24");
        o.B(3.5f, 0.4f, 7f, 12.5f, 2, 8.6f, wood);
        o.B(7.2f, 0.4f, 3.5f, 8.8f, 2, 12.5f, Dk(wood, 0.1f));
        o.B(4.5f, 1.6f, 4.5f, 6f, 3, 11.5f, Dk(wood, 0.05f));
        // The ember bed under the flames turns blue together with the flames for variant 2.
        o.G(5, 0.1f, 5, 11, 0.6f, 11, blue ? H("3a6aff") : H("2a2830")); // brasa
        Flame(o, 8, 8, 1.6f, 1.6f, blue);
        Flame(o, 6.6f, 9, 1.6f, 0.9f, blue);
        Flame(o, 9.5f, 7, 1.6f, 0.95f, blue);
        // Only variant 1 adds the posts at opposite corners, the spit bar and the food at the
        // centre.
        if (c.vr == 1) { // espeto: dois suportes com assador entre eles
            o.B(1, 0, 1, 2, 9, 2, wood); o.B(14, 0, 14, 15, 9, 15, wood);
            o.B(1.5f, 8.4f, 1.5f, 14.5f, 9, 14.5f, H("8a6040"));
            o.B(7.2f, 7.4f, 7.2f, 9.4f, 8.6f, 9.4f, H("e8a060")); // carne assando
            // The fallen log reaches x -3, past the cell's 0 edge, so it shows over the
            // neighbouring cell.
            o.B(-3, 0, 1, 1, 2.5f, 15, H("5a3a24")); // lenha caída
        }
        // Blue or warm light follows the same blue flag as the flames, so the glow always matches
        // them.
        o.L(8, 6, 8, blue ? new UnityEngine.Color(.45f, 0.7f, 1) : new UnityEngine.Color(1, 0.6f, 0.3f), 10, 1.35f, 0.38f);
        o.C(2, 0, 2, 14, 2.5f, 14);
    }

    // Lareira: caixa de alvenaria com boca de fogo e chaminé.
    static void FireplaceModel(DecoOut o, DecoCtx c) {
        // Unlike most models here, this one leaves o.rot as it arrived, so the placement turn
        // applies. Stone colour comes per variant, and dark is 12% darker.
        UnityEngine.Color stone = VarC(c, new[] { "9a9690", "b0563e", "f2f0ea" });
        UnityEngine.Color dark = Dk(stone, 0.12f);
        UnityEngine.Color hole = H("2a2420");
        // The back mass fills z 12..16. Side columns at x 0..3 and 13..16 rise to 12, and the
        // lintel spans 9.5..12 between them, which leaves an opening 10 wide and 9.5 high.
        o.B(0, 0, 12, 16, 16, 16, dark); // massa maior do fundo
        o.B(0, 0, 3, 3, 12, 12, stone); o.B(13, 0, 3, 16, 12, 12, stone); // colunas laterais
        o.B(0, 9.5f, 3, 16, 12, 12, stone); // verga superior
        // The mantel extends 0.6 past both side edges of the cell. It is light for variant 2
        // (marble) and red for the other two.
        o.B(-0.6f, 12, 1.8f, 16.6f, 13.6f, 12, c.vr == 2 ? H("f8f4ec") : H("c44a40")); // coroamento alto
        o.B(1, 13.6f, 5, 15, 16, 12, stone); // topo decorativo acima do coroamento
        // Dk with a negative factor multiplies each channel by 1.2, so the opening's ceiling comes
        // out slightly lighter than the hole colour.
        o.B(3, 0, 4, 13, 0.8f, 12, hole); o.B(3, 0.8f, 11.4f, 13, 9.5f, 12, hole); o.B(3, 8.6f, 4, 13, 9.5f, 11.4f, Dk(hole, -0.2f)); // boca escura
        // Four thin bands at heights 2, 4.6, 7.2 and 9.8 mark the front faces of both columns.
        for (int i = 0; i < 4; i++) { float sy = 2 + i * 2.6f; o.B(-0.05f, sy, 3, 3.05f, sy + .25f, 3.1f, Dk(stone, 0.25f)); o.B(12.95f, sy, 3, 16.05f, sy + .25f, 3.1f, Dk(stone, 0.25f)); } // frisos
        UnityEngine.Color log = H("5a3a24");
        o.B(4.5f, 0.8f, 7, 11.5f, 2.2f, 8.6f, log); o.B(5.5f, 2.2f, 8, 10.5f, 3.4f, 9.4f, Dk(log, 0.1f)); o.G(4.5f, 0.8f, 6, 11.5f, 1.2f, 10.5f, H("2a2830")); // brasa
        // The fireplace flames all pass false for blue, so no variant changes the fire colour.
        Flame(o, 8, 8, 2.4f, 1.3f, false); Flame(o, 6.2f, 8.6f, 2, 0.8f, false); Flame(o, 9.8f, 7.6f, 2, 0.8f, false);
        // Only the first holder on the top gets a flame.
        o.B(2, 13.6f, 4, 3, 16.5f, 5, H("3a3440")); Flame(o, 2.5f, 4.5f, 16.5f, 0.35f, false); // tocha 1
        o.B(12.5f, 13.6f, 4, 14.5f, 15.4f, 6, H("3a3440")); // tocha 2
        o.L(8, 5, 6.5f, new UnityEngine.Color(1, 0.6f, 0.3f), 9, 1.3f, 0.35f);
        o.C(0, 0, 3, 16, 16, 16);
    }
}
}
