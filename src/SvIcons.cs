/*
 * Builds 16×16 item icon textures and draws item icons into GUI rects. Get checks the weapon and
 * tool icon packs first, then a per-id cache. Failing both, it paints a 256-entry color array with
 * small local drawing helpers, choosing a shape by id, then uploads the array to a texture and
 * caches it. Draw shows ids below 128 that are valid, non-plant, non-station blocks as a shaded
 * isometric cube built from thin rectangles, and sends every other positive id through Get.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Pixel-art 16×16 icons for non-block items, generated once and cached.</summary>
    public static class SvIcons
    {
        /// <summary>
        /// Holds only the procedurally painted textures, keyed by item id. Icons from the weapon
        /// and tool packs are never stored here; they are fetched again on every call.
        /// </summary>
        static readonly Dictionary<int, Texture2D> cache = new Dictionary<int, Texture2D>();

        /// <summary>Opaque 16×16 icon texture for an item id.</summary>
        public static Texture2D Get(int id)
        {
            // Weapon & tool icon packs take priority.
            if (SvItems.IsWeapon(id))
            {
                // The weapon kind is mapped through WeaponModel to a pack icon. A null result
                // falls through to the tool check and then to painting.
                Texture2D wt = ItemIcons.WeaponTypeIcon(SvItems.WeaponModel[SvItems.WeaponKind(id)]);
                if (wt != null) return wt;
            }
            // Tool tiers are folded onto four icon tiers: 0→0, 1→1, 2 and 3→2, 4 and above→3.
            // Negative tiers pass through unchanged.
            if (SvItems.IsTool(id)) { int tier = SvItems.ToolTier(id); int iconTier = tier <= 1 ? tier : (tier == 2 || tier == 3) ? 2 : 3; Texture2D tt = BuildTools.Icon(BuildTools.Tool(SvItems.ToolKind(id), iconTier)); if (tt != null) return tt; }
            // The null test also catches entries whose texture Unity has destroyed, so those ids
            // are repainted rather than returned.
            if (cache.TryGetValue(id, out var hit) && hit != null) return hit;

            // Row-major pixel buffer indexed y*16+x. Any pixel that is never painted stays
            // (0,0,0,0). SetPixels starts at the lower-left, so y = 0 is the bottom row of the
            // icon.
            var px = new Color[256];
            // Out-of-range coordinates are dropped silently, so shapes may run past the edges.
            void P(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < 16 && y < 16) px[y * 16 + x] = c; }
            // Fills every pixel whose centre lies within rad of (cx,cy). Pixels farther than rad-1
            // get the edge color, giving a one-pixel rim; with rad 6, distances in (5,6] are rim.
            void Disc(float cx, float cy, float rad, Color col, Color edge)
            {
                for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++)
                {
                    float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    if (d <= rad) P(x, y, d > rad - 1f ? edge : col);
                }
            }

            Color c = SvItems.ItemColor(id);
            // Forces full alpha so painted pixels are opaque whatever alpha the item color
            // carries.
            c.a = 1f;
            Color dark = Color.Lerp(c, Color.black, 0.4f);
            Color hi = Color.Lerp(c, Color.white, 0.45f);
            Color wood = new Color(0.55f, 0.38f, 0.22f, 1f), woodD = new Color(0.36f, 0.24f, 0.13f, 1f);

            switch (id)
            {
                // Diagonal from (2,2) to (13,13), with a darker pixel just to the right of each
                // step.
                case 128: for (int i = 2; i < 14; i++) { P(i, i, wood); P(i + 1, i, woodD); } break;
                case 195: { // wooden stick with a pale bar and red tip
                    for (int i = 1; i < 13; i++) { P(i, i, wood); P(i + 1, i, woodD); }
                    for (int y = 3; y < 13; y++) P(13, y, new Color(0.9f, 0.9f, 0.9f, 1f));
                    P(13, 2, new Color(0.9f, 0.2f, 0.2f, 1f)); P(12, 2, new Color(0.9f, 0.2f, 0.2f, 1f)); break; }
                case 129: case 143:
                    // Three wavy strands based at x = 4, 7 and 10. Each is shifted by a sine of
                    // amplitude 1.2, truncated toward zero. The middle strand uses the highlight.
                    for (int s = 0; s < 3; s++) for (int y = 2; y < 14; y++)
                            P(4 + s * 3 + (int)(Mathf.Sin(y * 0.8f + s) * 1.2f), y, s == 1 ? hi : c); break;
                case 137: case 138: case 139: case 140:
                    // The band narrows by one pixel per side every two rows: row 4 spans x 2..13
                    // and row 9 spans x 4..11.
                    for (int y = 4; y < 10; y++) for (int x = 2 + (y - 4) / 2; x < 14 - (y - 4) / 2; x++)
                            P(x, y, y == 9 ? hi : y == 4 ? dark : c); break;
                case 130: case 131: case 132: case 133: case 134: case 136: {
                    // a rock: round blob with a few specks
                    Color rockc = id == 136 ? new Color(0.25f, 0.16f, 0.3f, 1f) : id == 130 ? new Color(0.2f, 0.2f, 0.22f, 1f) : new Color(0.55f, 0.54f, 0.52f, 1f);
                    // 136 and 130 get their own dark tones; the other rock ids share a grey.
                    Disc(8, 7, 6, rockc, Color.Lerp(rockc, Color.black, 0.4f));
                    if (id != 130) { P(6, 8, c); P(7, 8, hi); P(10, 6, c); P(9, 5, c); P(5, 5, c); P(11, 9, hi); }
                    else { P(6, 9, new Color(0.35f, 0.35f, 0.4f, 1f)); P(10, 6, new Color(0.35f, 0.35f, 0.4f, 1f)); }
                    break; }
                case 135: case 145: // diamond-ish
                    // Half-width grows as y/2 and shrinks as (15-y)/2. Row 1 is the single pixel
                    // x=8, and rows 7 and 8 span x 5..11; the left half uses the highlight.
                    for (int y = 1; y < 15; y++) { int w = y < 8 ? y / 2 : (15 - y) / 2; for (int x = 8 - w; x <= 8 + w; x++) P(x, y, x < 8 ? hi : c); } break;
                case 141: // diagonal stripes
                    // Pixels where (x+y) is a multiple of 5 form the dark diagonals.
                    for (int y = 3; y < 13; y++) for (int x = 3; x < 13; x++) P(x, y, (x + y) % 5 == 0 ? dark : c); break;
                case 142: // two round chunks joined
                    for (int i = 3; i < 13; i++) P(i, i, c);
                    Disc(3, 3, 2, c, dark); Disc(12, 12, 2, c, dark); break;
                case 144: // a bold vertical stroke
                    // Rows 5..11 reach three pixels left of column 8 but only two right; other
                    // rows reach one each way. Column 8 itself stays dark.
                    for (int y = 2; y < 14; y++) { P(8, y, dark); int off = (y > 4 && y < 12) ? 3 : 1; for (int x = 8 - off; x <= 8 + (y > 4 && y < 12 ? 2 : 1); x++) if (x != 8) P(x, y, c); } break;
                case 160: case 161:
                    // Four pale pixels climb diagonally from (11,12) to (14,9).
                    Disc(7, 8, 5, c, dark); for (int i = 11; i < 15; i++) P(i, 12 - (i - 11), new Color(0.95f, 0.92f, 0.85f, 1f)); if (id == 160) { P(6, 9, hi); P(7, 7, hi); } break;
                case 162: case 163: {
                    // oval body with tail strokes and a black dot
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++) { float nx = (x - 7f) / 5.5f, ny = (y - 8f) / 3f; if (nx * nx + ny * ny <= 1f) P(x, y, y > 8 ? hi : c); }
                    // For i = 0..3 the x runs 13,13,14,14. One stroke steps y 7→10 and the other
                    // 9→6, so they diverge from the body.
                    for (int i = 0; i < 4; i++) { P(13 + i / 2, 8 + i - 1, dark); P(13 + i / 2, 8 - i + 1, dark); }
                    P(4, 9, Color.black);
                    break;
                }
                case 164:
                    Disc(5, 6, 2.5f, c, dark); Disc(10, 6, 2.5f, new Color(0.35f, 0.25f, 0.8f, 1f), new Color(0.2f, 0.15f, 0.5f, 1f));
                    Disc(8, 10, 2.5f, c, dark);
                    P(8, 13, new Color(0.3f, 0.6f, 0.3f, 1f)); break;
                case 165: Disc(8, 7, 5, c, dark); P(8, 13, wood); P(9, 14, new Color(0.3f, 0.7f, 0.3f, 1f)); P(6, 9, hi); break;
                case 166: case 168:
                    for (int y = 2; y < 8; y++) for (int x = 7; x < 10; x++) P(x, y, new Color(0.92f, 0.88f, 0.8f, 1f));
                    for (int y = 7; y < 12; y++) for (int x = 3 + (y - 7); x < 14 - (y - 7); x++) P(x, y, c);
                    P(6, 9, Color.white); P(10, 8, Color.white); break;
                case 167: case 169: case 171:
                    for (int y = 3; y < 8; y++) for (int x = 2; x < 14; x++) P(x, y, new Color(0.6f, 0.42f, 0.3f, 1f));
                    for (int y = 7; y < 10; y++) for (int x = 3; x < 13; x++) P(x, y, c);
                    P(5, 9, hi); P(9, 9, hi); break;
                case 170: // upright oval, lit on the left
                    for (int y = 0; y < 16; y++) for (int x = 0; x < 16; x++) {
                            float nx = (x - 8) / 4.2f, ny = (y - 8) / 5.6f;
                            if (nx * nx + ny * ny <= 1f) P(x, y, x < 7 ? hi : c);
                        } break;
                case 175: case 176: case 177: // head on a small pedestal
                    Disc(8, 6, 5, c, dark);
                    for (int y = 10; y < 14; y++) for (int x = 7; x < 10; x++) P(x, y, new Color(0.85f, 0.95f, 1f, 1f));
                    P(8, 14, wood); P(6, 7, hi); P(7, 8, hi); break;
                // Any id without its own case becomes a plain rimmed disc.
                default: Disc(8, 8, 6, c, dark); break;
            }

            // Point filtering keeps pixels crisp when scaled, and the texture has no mipmaps.
            // HideAndDontSave keeps it out of saved scenes.
            var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave };
            tex.SetPixels(px);
            // Uploads the buffer; without this the texture would not show the painted pixels.
            tex.Apply();
            cache[id] = tex;
            return tex;
        }

        /// <summary>Draw an item icon into a rect: an isometric mini-block for block items, the pixel icon otherwise.</summary>
        public static void Draw(Rect r, int id, float alpha = 1f)
        {
            // Zero and negative ids draw nothing.
            if (id <= 0) return;
            if (id < 128)
            {
                var d = SvB.D[id];
                if (d.valid && !d.plant && !d.station) { Cube(r, d.top, d.side, alpha, d.glow); return; }
            }
            var tex = Get(id);
            // The alpha is applied as a GUI tint and the previous color is restored, so later GUI
            // calls are unaffected.
            var prev = GUI.color; GUI.color = new Color(1f, 1f, 1f, alpha);
            GUI.DrawTexture(r, tex, ScaleMode.ScaleToFit, true);
            GUI.color = prev;
        }

        static void Cube(Rect r, Color top, Color side, float alpha, bool glow)
        {
            top.a = side.a = alpha;
            // left and right faces are shaded darker than the side color
            var left = new Color(side.r * 0.85f, side.g * 0.85f, side.b * 0.85f, alpha);
            Color right = new Color(side.r * 0.68f, side.g * 0.68f, side.b * 0.68f, alpha);
            // The glow goes down first so the cube is painted over it.
            if (glow) Gui.SoftGlow(r, new Color(top.r, top.g, top.b, 0.25f * alpha), 6f);
            float w = r.width, h = r.height;
            // top diamond (10 row bands)
            int bands = 10;
            for (int i = 0; i < bands; i++)
            {
                // Band centres t run 0.05..0.95, and half-width peaks mid-diamond; at i=4, t=0.45
                // gives half = 0.45w. Each band is 0.05h tall plus 0.5 so neighbours overlap, and
                // the bands fill the rect's top half.
                float t = (i + 0.5f) / bands, half = w * 0.5f * (1f - Mathf.Abs(t * 2f - 1f));
                Gui.Rect(new Rect(r.x + w / 2f - half, r.y + t * h * 0.5f - h * 0.025f, half * 2f, h * 0.05f + 0.5f), top);
            }
            // two parallelogram sides
            for (int i = 0; i < bands; i++)
            {
                float t = i / (float)bands;
                // Left strips step right and down, from y = 0.25h at i=0. Right strips start at x
                // = w/2, y = 0.5h and step right and up. Each strip is 0.05w + 0.6 wide so
                // neighbours overlap without gaps.
                Gui.Rect(new Rect(r.x + t * w * 0.5f, r.y + h * 0.25f + t * h * 0.25f, w * 0.05f + 0.6f, h * 0.5f), left);
                Gui.Rect(new Rect(r.x + w * 0.5f + t * w * 0.5f, r.y + h * 0.5f - t * h * 0.25f, w * 0.05f + 0.6f, h * 0.5f), right);
            }
        }
    }
}
