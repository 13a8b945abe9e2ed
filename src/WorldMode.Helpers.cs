/*
 * Small helpers that the larger WorldMode code calls while it builds scenery, draws menus, hands
 * out rewards and watches timed actions. Most are static and take a ref capture struct that
 * carries the caller's shared state (target list or mesh, origin, random source, layout cursor),
 * so a caller can run the same helper many times against one context. Box helpers append
 * WorldGen.Box entries to lists that other code turns into meshes. The GUI helpers move a running
 * y cursor in their capture, so they lay out correctly only when called top to bottom in drawing
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Packs three coordinates into one 64-bit key, each offset by 4096 into its own 20-bit
        /// field. Keys stay distinct only while every coordinate plus 4096 lies in 0..1048575. For
        /// example, (0,0,0) gives 4096&lt;&lt;40 | 4096&lt;&lt;20 | 4096.
        /// </summary>
        internal static long VoxelKey(int x, int yh, int z) { return ((long)(x + 4096) << 40) | ((long)(yh + 4096) << 20) | (long)(z + 4096); }

        private static void HexCube(Vector3 p, Vector3 s, string hex, bool glow,
            ref WorldMode.HexCubeCapture a)
        { VoxelFactory.Cube(a.t, p, s, WorldMode.C(hex), glow, false, true, "v"); }
        private static void HexCubeB(Vector3 p, Vector3 s, string hex, bool glow,
            ref WorldMode.HexCubeCaptureB a)
        { VoxelFactory.Cube(a.t, p, s, WorldMode.C(hex), glow, false, true, "v"); }
        /// <summary>
        /// Adds k blocks of type t to the save and appends "+k Name" to the reward text. Entries
        /// are separated by two spaces. Zero or negative k changes nothing and adds no text.
        /// </summary>
        private static void GiveBlock(int t, int k, ref WorldMode.RewardTextCapture a)
        {
            if (k <= 0) { return; }
            WorldMode.Save.blocks[t] += k;
            if (a.got.Length > 0) { a.got.Append("  "); }
            a.got.Append("+").Append(k).Append(' ').Append(BlockDefs.Name(t));
        }
        /// <summary>
        /// Same as GiveBlock, but for materials in Save.mats, with names taken from
        /// Materials.Names.
        /// </summary>
        private static void GiveMat(int m, int k, ref WorldMode.RewardTextCapture a)
        {
            if (k <= 0) { return; }
            WorldMode.Save.mats[m] += k;
            if (a.got.Length > 0) { a.got.Append("  "); }
            a.got.Append("+").Append(k).Append(' ').Append(Materials.Names[m]);
        }
        /// <summary>
        /// Scales the colour by 0.9 + 0.2 * a.j2 before use. A negative sway skips Sw and only
        /// forces alpha to 1, since the Color multiply also scaled alpha. Corners are given
        /// relative to a.p.
        /// </summary>
        private static void SwayTintBox(float x0, float y0, float z0, float x1, float y1, float z1,
            Color c, float sway, bool g, ref WorldMode.SwayBoxCapture a)
        {
            Color tint = c * (0.9f + 0.2f * a.j2);
            Color col = sway >= 0f ? WorldMode.Sw(tint, sway) : new Color(tint.r, tint.g, tint.b, 1f);
            a.mb.Box(a.p + new Vector3(x0, y0, z0), a.p + new Vector3(x1, y1, z1), col, g, false);
        }
        private static void OpaqueMeshBox(float x0, float y0, float z0, float x1, float y1, float z1,
            Color c, bool g, ref WorldMode.MeshBoxCapture a)
        { a.mb.Box(a.p + new Vector3(x0, y0, z0), a.p + new Vector3(x1, y1, z1), new Color(c.r, c.g, c.b, 1f), g, false); }
        /// <summary>
        /// NextDouble is in [0,1), so chance 0 never drops and chance 1 or more always drops.
        /// </summary>
        private void MaybeDrop(int id, float chance, int n, ref WorldMode.DropCapture a)
        { if (a.r.NextDouble() < chance) { SvSpawnDrop(a.dp, id, n, false); } }
        private void AuriTeleportUp()
        { AuriTeleport(true); }
        private void AuriTeleportDown()
        { AuriTeleport(false); }
        /// <summary>
        /// Width factor along a hull of half-length hl. In the last 4.8 units before +hl it follows
        /// a quarter ellipse from 1 down to 0.12. Near -hl (within 1.2) it is a flat 0.86, and
        /// elsewhere it is 1. For example, hl=10 and z=7.4 give b≈0.458 and a result of about 0.90.
        /// </summary>
        internal static float NoseTaper(float z, float hl) { float a = hl - 4.8f; if (z > a) { float b = Mathf.Clamp01((z - a) / 4.8f); return 0.12f + 0.88f * Mathf.Sqrt(Mathf.Max(0f, 1f - b * b)); } if (z < -hl + 1.2f) { return 0.86f; } return 1f; }
        /// <summary>
        /// Copies the colour and sets alpha to 1 before adding it to the `an` list, so the caller's
        /// colour is left unchanged.
        /// </summary>
        private void AddNearBox(Vector3 mn, Vector3 mx, Color col, bool collide, bool glow)
        {
            Color c = col; c.a = 1f;
            an.Add(new WorldGen.Box { min = mn, max = mx, col = c, collide = collide, glow = glow });
        }

        /// <summary>
        /// Builds an octagonal slab from 1-unit strips along z, from -rad up to rad. Each strip's x
        /// half-width is OctHalf measured at the strip's middle. The -0.01 stops float drift from
        /// adding an extra row: rad=3 gives exactly 6 strips, and rad=2.5 gives 5. Strips narrower
        /// than 0.05 are skipped.
        /// </summary>
        private static void AltarOctLayer(float rad, float y0, float y1, Color col, bool collide,
            bool gl, ref WorldMode.AltarDrawCapture a)
        {
            for (float lat = -rad; lat < rad - 0.01f; lat += 1f)
            {
                float mid = lat + 0.5f;
                float half = WorldMode.OctHalf(rad, mid);
                if (half <= 0.05f)
                {
                    continue;
                }
                a.B(new Vector3(a.c.x - half, a.y + y0, a.c.z + lat), new Vector3(a.c.x + half, a.y + y1, a.c.z + lat + 1f), col, collide, gl);
            }
        }

        /// <summary>
        /// Same strip scheme as AltarOctLayer, but each half-width comes from the circle rad² -
        /// mid². For example, with rad=3 the outer strip (mid 2.5) has half-width sqrt(2.75)≈1.66.
        /// </summary>
        private static void AltarDiscLayer(float rad, float y0, float y1, Color col, bool collide,
            bool gl, ref WorldMode.AltarDrawCapture a)
        {
            for (float lat = -rad; lat < rad - 0.01f; lat += 1f)
            {
                float zHalf = lat + 0.5f;
                float half = Mathf.Sqrt(Mathf.Max(0f, rad * rad - zHalf * zHalf));
                if (half <= 0.05f)
                {
                    continue;
                }
                a.B(new Vector3(a.c.x - half, a.y + y0, a.c.z + lat), new Vector3(a.c.x + half, a.y + y1, a.c.z + lat + 1f), col, collide, gl);
            }
        }

        /// <summary>
        /// Places n square posts evenly on a circle, starting at angle 0. A positive skipMod leaves
        /// out every post whose index is skipMod-1 mod skipMod, so n=8 and skipMod=4 drop posts 3
        /// and 7. Each post grows by 0.0004 in half-size and by (i%3)*0.003 in height, so
        /// overlapping posts never have exactly coincident faces. Posts never collide.
        /// </summary>
        private static void AltarPostRing(float rad, int n, float size, float y0, float h, Color col,
            bool gl, int skipMod, ref WorldMode.AltarDrawCapture a)
        {
            for (int i = 0; i < n; i++)
            {
                if (skipMod > 0 && (i % skipMod) == skipMod - 1)
                {
                    continue;
                }
                float ang = i / (float)n * Mathf.PI * 2f;
                float cx = a.c.x + Mathf.Cos(ang) * rad;
                float cz = a.c.z + Mathf.Sin(ang) * rad;
                float s = size * 0.5f + i * 0.0004f;
                a.B(new Vector3(cx - s, a.y + y0, cz - s), new Vector3(cx + s, a.y + y0 + h + i % 3 * 0.003f, cz + s), col, false, gl);
            }
        }

        /// <summary>
        /// Point at the altar centre plus radial units along b.d and lateral units along c.side,
        /// both in the xz plane, at height a.y + yy.
        /// </summary>
        private static Vector3 AltarSidePoint(float radial, float lateral, float yy, ref WorldMode.AltarDrawCapture a,
            ref WorldMode.AltarDirCapture b, ref WorldMode.AltarSideCapture c)
        { return new Vector3(a.c.x + b.d.x * radial + c.side.x * lateral, a.y + yy, a.c.z + b.d.y * radial + c.side.y * lateral); }

        /// <summary>
        /// The component-wise Min and Max make a valid box whatever the signs of the direction
        /// vectors. The box is axis-aligned, so it matches the span exactly only when d and side
        /// lie on the axes.
        /// </summary>
        private static void AltarSideSpan(float r0, float r1, float l0, float l1, float y0, float y1,
            Color col, bool collide, bool gl, ref WorldMode.AltarDrawCapture a, ref WorldMode.AltarDirCapture b, ref WorldMode.AltarSideCapture c)
        {
            Vector3 p0 = WorldMode.AltarSidePoint(r0, l0, y0, ref a, ref b, ref c);
            Vector3 p1 = WorldMode.AltarSidePoint(r1, l1, y1, ref a, ref b, ref c);
            a.B(Vector3.Min(p0, p1), Vector3.Max(p0, p1), col, collide, gl);
        }

        internal static void AddListBox(List<WorldGen.Box> l, Vector3 mn, Vector3 mx,
            Color c, bool col = false, bool glow = false)
        { l.Add(new WorldGen.Box { min = mn, max = mx, col = c, collide = col, glow = glow }); }

        /// <summary>
        /// Same as AddListBox, but the optional arguments come in the order glow, then collide.
        /// Positional calls must follow this order.
        /// </summary>
        internal static void AddListBoxGlowFirst(List<WorldGen.Box> l, Vector3 mn, Vector3 mx,
            Color col, bool glow = false, bool collide = false)
        { l.Add(new WorldGen.Box { min = mn, max = mx, col = col, glow = glow, collide = collide }); }

        /// <summary>
        /// Hover needs both a.mouseIn and the pointer inside r. A left mouse-down while hovering
        /// consumes the event, plays a click and returns true, so only one control handles that
        /// press. Selected rows get a frame and bold white text.
        /// </summary>
        private static bool RowButton(Rect r, string text, bool sel, Color c,
            ref WorldMode.MenuRowCapture a)
        {
            bool hover = a.mouseIn && r.Contains(a.mouse);
            Gui.GlassRow(r, hover, sel, 10f);
            if (sel) { Gui.RoundFrame(r, new Color(c.r, c.g, c.b, 0.85f), 2f, 10f); }
            Gui.TextFit(new Rect(r.x + 6f, r.y, r.width - 12f, r.height), text, 14, sel ? Color.white : new Color(c.r, c.g, c.b, 0.95f), TextAnchor.MiddleCenter, sel ? 1 : 0);
            if (hover && a.ev.type == EventType.MouseDown && a.ev.button == 0) { a.ev.Use(); Sfx.Play(Snd.Click, 0.4f, 1.2f, 0f); return true; }
            return false;
        }

        /// <summary>
        /// Draws a title, a minus button, the value, a plus button and one button per quick value,
        /// then moves a.y down by 86 in total. Minus and plus step by 1, or by 5 with Shift, and
        /// clamp to [min,max]. For example, val=3 and min=1 with Shift-minus gives 1. Quick buttons
        /// set val directly without clamping, and the one equal to val is shown selected.
        /// </summary>
        private static void RowStepper(string title, ref int val, int min, int max,
            int[] quick, ref WorldMode.MenuRowCapture a)
        {
            Gui.MenuSection(new Rect(0f, a.y + 4f, a.W, 24f), title); a.y += 32f;
            float bx = 0f;
            if (WorldMode.RowButton(new Rect(bx, a.y, CorruptCrossL, CorruptDonutOuter), "−", false, a.tc, ref a)) { val = Mathf.Max(min, val - (a.ev.shift ? 5 : 1)); }
            bx += 52f;
            Rect vr = new Rect(bx, a.y, 90f, 40f);
            Gui.RoundRect(vr, new Color(0f, 0f, 0f, 0.3f), 10f);
            Gui.Text(vr, val.ToString(), 20, Color.white, TextAnchor.MiddleCenter, 1); bx += 98f;
            if (WorldMode.RowButton(new Rect(bx, a.y, CorruptCrossL, 40f), "+", false, a.tc, ref a)) { val = Mathf.Min(max, val + (a.ev.shift ? 5 : 1)); }
            bx += 68f;
            foreach (int q in quick) { if (WorldMode.RowButton(new Rect(bx, a.y, 56f, 40f), q.ToString(), val == q, a.tc, ref a)) { val = q; } bx += 64f; }
            a.y += 54f;
        }

        /// <summary>
        /// Each channel is clamped to 0..255 after scaling, and the byte cast truncates, so 0.5
        /// becomes 127. Alpha is always 255.
        /// </summary>
        internal static Color32 OpaqueColor32(Color cc) { return new Color32((byte)Mathf.Clamp(cc.r * 255f, 0f, 255f), (byte)Mathf.Clamp(cc.g * 255f, 0f, 255f), (byte)Mathf.Clamp(cc.b * 255f, 0f, 255f), 255); }

        /// <summary>
        /// Two-column grid: i%2 chooses the column and i/2 the row, 32 pixels apart. For example,
        /// i=3 lands in the right column, second row. The label is left-aligned and the value
        /// right-aligned in the same row.
        /// </summary>
        private static void StatGridCell(int i, string label, string value, Color vc,
            ref WorldMode.StatGridCapture a)
        {
            Rect row = new Rect(a.colR.x + (i % 2) * (a.half + 12f), a.y + (i / 2) * 32f, a.half, 28f);
            Gui.GlassRow(row, false, false, 10f);
            Gui.Text(new Rect(row.x + 10f, row.y + 4f, a.half - 20f, 20f), label, 14, Gui.GlassSub, TextAnchor.UpperLeft, 0);
            Gui.Text(new Rect(row.x + 10f, row.y + 3f, a.half - 20f, 22f), value, 15, vc, TextAnchor.UpperRight, 1);
        }

        /// <summary>
        /// o0 and o1 are depths from the facade plane, measured along the face sign a.fs. Min and
        /// Max keep the box valid whichever way the face points. When a.alongX is set the depths go
        /// on x and the strip spans z around a.cz+u. Otherwise the axes are swapped around a.cx+u.
        /// </summary>
        private void NightFacadeStrip(List<WorldGen.Box> l, float u, float hu, float y0, float y1,
            float o0, float o1, Color c, bool gl, ref WorldMode.NightFacadeCapture a)
        {
            float worldC = a.faceAt + a.fs * o0;
            float worldD = a.faceAt + a.fs * o1;
            if (a.alongX)
            {
                NBox(l, NP(Mathf.Min(worldC, worldD), y0, a.cz + u - hu),
                    NP(Mathf.Max(worldC, worldD), y1, a.cz + u + hu), c, false, gl);
                return;
            }
            NBox(l, NP(a.cx + u - hu, y0, Mathf.Min(worldC, worldD)),
                    NP(a.cx + u + hu, y1, Mathf.Max(worldC, worldD)), c, false, gl);
        }

        /// <summary>
        /// Camera z offset that holds at -21 until t=2.2, then moves linearly to -31.2 at t=8.4.
        /// For example, t=5.3 gives -26.1.
        /// </summary>
        internal static Vector3 PullBackOffset(float t)
        { return new Vector3(0f, 0f, Mathf.Lerp(-21f, -31.2f, Mathf.Clamp01((t - 2.2f) / 6.2f))); }

        /// <summary>
        /// Color is a struct passed by value, so only the returned copy has its alpha multiplied by
        /// a.alpha * m.
        /// </summary>
        private static Color FadeBy(Color c, float m, ref WorldMode.FadeCapture a)
        { c.a *= a.alpha * m; return c; }

        /// <summary>
        /// F presses on the start frame and the next one are ignored. A later press latches
        /// a.cancel, so the chop stays stopped. It also stops when the player is gone or dead, when
        /// hp has fallen more than 0.5 below the starting hp0, or when TreeReady fails.
        /// </summary>
        private bool ChopStopped(ref WorldMode.ChopCapture a)
        {
            if (Time.frameCount > a.startFrame + 1 && InputUtil.KeyDown(AVKey.F) && !this.chatOpen) { a.cancel = true; }
            return a.cancel || this.player == null || !this.player.IsAlive || this.player.hp < a.hp0 - 0.5f || !TreeReady(a.i);
        }

        private void AddMapRegion(string n, Zone z, Vector3 p, float span, string extra = null)
        { this.mapRegions.Add(new MapRegion { name = n, zone = z, pos = p, span = span, extra = extra }); }

        /// <summary>
        /// Same stop rules as ChopStopped, without the tree check.
        /// </summary>
        private bool ChannelStopped(ref WorldMode.ChannelCapture a)
        { if (Time.frameCount > a.startFrame + 1 && InputUtil.KeyDown(AVKey.F) && !this.chatOpen) { a.cancel = true; } return a.cancel || this.player == null || !this.player.IsAlive || this.player.hp < a.hp0 - 0.5f; }

        /// <summary>
        /// The last flag passed to Cube is the opposite of glow.
        /// </summary>
        private static void GroupCube(Vector3 p, Vector3 sz, Color c, bool glow, ref WorldMode.GroupCubeCapture a)
        { VoxelFactory.Cube(a.g, p, sz, c, glow, false, !glow, "v"); }
        // `mirror` refleja la planta en x
        private static void PaintPkSword(bool mirror, ref WorldMode.PkSpriteCapture a)
        {
            WorldMode.PkMirrorCapture c;
            c.mirror = mirror;
            for (int k = 1; k <= 9; k++) { PkPixel(k, k, k == 1 ? 2 : 1, ref a, ref c); PkPixel(k + 1, k, 2, ref a, ref c); }
            PkPixel(8, PTile, 3, ref a, ref c); PkPixel(9, 10, 3, ref a, ref c); PkPixel(10, 9, 3, ref a, ref c); PkPixel(PTile, 8, 3, ref a, ref c);
            PkPixel(7, 12, 3, ref a, ref c); PkPixel(12, 7, 3, ref a, ref c);
            PkPixel(PTile, PTile, 4, ref a, ref c); PkPixel(12, 12, 4, ref a, ref c); PkPixel(PHay, PHay, 4, ref a, ref c); PkPixel(14, 14, 5, ref a, ref c);
        }

        /// <summary>
        /// Mirroring maps x to 15-x, and cells outside the 16x16 grid are dropped. Values 1 and 2
        /// only fill empty cells, while 3 and above always overwrite, so the order of calls decides
        /// the result only for the higher values.
        /// </summary>
        private static void PkPixel(int x, int y, int v, ref WorldMode.PkSpriteCapture a, ref WorldMode.PkMirrorCapture c)
        {
            if (c.mirror) { x = 15 - x; }
            if (x < 0 || y < 0 || x >= 16 || y >= 16) { return; }
            if (a.g[x, y] == 0 || v >= 3) { a.g[x, y] = v; }
        }

        internal static void AddRaidBox(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool collide, bool glow = false)
        {
            list.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
        }

        /// <summary>
        /// Splits boxes at a.cutY, with 0.01 of tolerance. A box crossing the cut puts its lower
        /// part in list, keeping collide, and its upper part in a.up without the collide flag. For
        /// example, y 0..5 with cutY=3 gives 0..3 in list and 3..5 in up. A box wholly above goes
        /// only to up. A box ending at or below the cut stays whole in list.
        /// </summary>
        private void AddCutBox(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col,
            bool collide, bool glow, ref WorldMode.RaidCutCapture a)
        {
            if (max.y > a.cutY + 0.01f)
            {
                if (min.y < a.cutY - 0.01f) { list.Add(new WorldGen.Box { min = min, max = new Vector3(max.x, a.cutY, max.z), col = col, collide = collide, glow = glow }); min.y = a.cutY; }
                a.up.Add(new WorldGen.Box { min = min, max = max, col = col, glow = glow });
                return;
            }
            list.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
        }

        private float CutCeilAt(Vector3 p, ref WorldMode.RaidCutCapture a)
        { Vector2Int d = this.RCell(p); return this.RaidCeilAt(d.x, d.y); }

        private bool CutFloorAt(Vector3 p, ref WorldMode.RaidCutCapture a)
        { Vector2Int d = this.RCell(p); return this.RFl(d.x, d.y); }

        internal static void AddRoomBox(List<WorldGen.Box> list, Vector3 min, Vector3 max, Color col, bool collide, bool glow = false)
        {
            list.Add(new WorldGen.Box { min = min, max = max, col = col, collide = collide, glow = glow });
        }

        /// <summary>
        /// c is the bottom centre in xz. The box starts at a.Y + y0 and rises by size.y.
        /// </summary>
        private void RoomBox(List<WorldGen.Box> list, Vector3 c, Vector3 size, float y0, Color col,
            bool collide, bool glow, ref WorldMode.RaidRoomCapture a)
        {
            AddRoomBox(list, new Vector3(c.x - size.x / 2f, a.Y + y0, c.z - size.z / 2f), new Vector3(c.x + size.x / 2f, a.Y + y0 + size.y, c.z + size.z / 2f), col, collide, glow);
        }

        /// <summary>
        /// Offsets are (2·hw - margin) and (2·hh - margin), each multiplied by a uniform value in
        /// [-1,1) and applied around the room centre. y stays at the centre's height.
        /// </summary>
        private Vector3 RoomRandomPoint(float margin, ref WorldMode.RaidRoomCapture a)
        {
            float usefulW = (a.room.hw * 2f) - margin;
            float usefulD = (a.room.hh * 2f) - margin;
            return a.room.center + new Vector3((((float)a.r.NextDouble() * 2f) - 1f) * usefulW, 0f,
                (((float)a.r.NextDouble() * 2f) - 1f) * usefulD);
        }

        private bool RoomFloorAt(Vector3 p, ref WorldMode.RaidRoomCapture a)
        { Vector2Int cell = this.RCell(p); return this.RFl(cell.x, cell.y); }

        private static void BaseYBox(List<WorldGen.Box> list, Vector3 c, Vector3 size, float y0,
            Color col, bool collide, bool glow, ref WorldMode.BaseYCapture a)
        {
            list.Add(new WorldGen.Box
            {
                min = new Vector3(c.x - size.x / 2f, a.Y + y0, c.z - size.z / 2f),
                max = new Vector3(c.x + size.x / 2f, a.Y + y0 + size.y, c.z + size.z / 2f),
                col = col,
                collide = collide,
                glow = glow
            });
        }

        private void IceStatuePart(float x, float yy, float z, float sx, float sy, float sz, Color c,
            bool g, ref WorldMode.IceStatueCapture a)
        { IceAt(a.deco, a.up, a.p + new Vector3(x, 0f, z) * a.s, new Vector3(sx, sy, sz) * a.s, a.y + yy * a.s, c, false, g); }

        private void GoSkyAtPortal()
        { this.GoSky(true, true); }

        // ---------------- gente del mundo ----------------
        private void AddFolk(string key, string name, string role, float ang, float r, string text,
            Action talk = null)
        {
            this.folk.Add(new Folk { key = key, name = name, role = role, ang = ang, r = r, text = text, talk = talk });
        }

        private void AddFloatSign(Vector3 p, string title, string sub, string icon, Color c, bool sky)
        {
            this.floatSigns.Add(new FloatSign { pos = p, title = title, sub = sub, icon = icon, col = c, sky = sky });
        }

        /// <summary>
        /// Tiles whose centre lies outside the radius sqrt(a.R2) are skipped. Each tile goes into a
        /// mesh chunk keyed by its centre: chunks are 24 units wide within 130 of the origin and 48
        /// beyond. The 1&lt;&lt;30 bit keeps the two chunk sizes apart, and each chunk is created
        /// the first time it is needed. If any of the four neighbouring tile centres falls outside
        /// the radius, the tile is on the rim and also gets a 2.2-unit skirt in a.sides.
        /// </summary>
        private void SkyFloorTile(float x, float z, float t, ref WorldMode.SkyFloorCapture a)
        {
            float px = x + t / 2f, pz = z + t / 2f;
            if (px * px + pz * pz > a.R2) { return; }
            Color c = SkyFloorColor(px, pz);
            float L = Mathf.Sqrt(px * px + pz * pz) < 130f ? 24f : 48f;
            long k = ((long)Mathf.FloorToInt(px / L) << 32) ^ (uint)Mathf.FloorToInt(pz / L) ^ (L > 30f ? 1L << 30 : 0);
            WorldGen.MB mb; if (!a.parts.TryGetValue(k, out mb)) { a.parts[k] = mb = new WorldGen.MB(); }
            mb.Quad(new Vector3(x, a.y, z), new Vector3(x, a.y, z + t), new Vector3(x + t, a.y, z + t), new Vector3(x + t, a.y, z), Vector3.up, c, false);
            bool edgeSeam = false;
            for (int i = 0; i < 4; i++) { float u = px + (i == 0 ? t : (i == 1 ? -t : 0f)), w = pz + (i == 2 ? t : (i == 3 ? -t : 0f)); if (u * u + w * w > a.R2) { edgeSeam = true; break; } }
            if (edgeSeam) { WorldGen.BoxFaces(a.sides, new Vector3(x, a.y - 2.2f, z), new Vector3(x + t, a.y - 0.01f, z + t), WorldMode.C("050210"), false, true); }
        }

        /// <summary>
        /// Keeps navNodes and a.edges index-aligned by growing both together. The returned index
        /// identifies the node in both.
        /// </summary>
        private int AddNavNode(Vector3 p, ref WorldMode.NavGraphCapture a)
        { this.navNodes.Add(p); a.edges.Add(new List<int>()); return this.navNodes.Count - 1; }

        /// <summary>
        /// Adds an undirected edge. Negative indices are ignored, and duplicate edges are not
        /// checked.
        /// </summary>
        private void LinkNavNodes(int a, int b, ref WorldMode.NavGraphCapture c)
        { if (a < 0 || b < 0) { return; } c.edges[a].Add(b); c.edges[b].Add(a); }

        /// <summary>
        /// Places the sprite 388 units along the yaw/elevation direction in skyDecor's local space.
        /// The elevation is negated so that positive elev points upward. All planets share one
        /// lazily created material. If the shader is not found, the renderer keeps its default
        /// material.
        /// </summary>
        private void AddPlanet(float yaw, float elev, float size, int style, string a, string b, string glow, bool ring = false)
        {
            Vector3 dir = Quaternion.Euler(-elev, yaw, 0f) * Vector3.forward;
            GameObject go = new GameObject("Planeta"); go.transform.SetParent(this.skyDecor, false);
            go.transform.localPosition = dir * 388.0f; go.transform.localScale = Vector3.one * size;
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = this.PlanetSprite(style, WorldMode.C(a), WorldMode.C(b), WorldMode.C(glow), ring);
            if (this.planetMat == null) { Shader sh = Shader.Find("Sprites/Default"); if (sh != null) { this.planetMat = new Material(sh) { hideFlags = HideFlags.HideAndDontSave }; } }
            if (this.planetMat != null) { sr.sharedMaterial = this.planetMat; }
            sr.sortingOrder = -50; this.planetSprites.Add(sr);
        }

        /// <summary>
        /// Uniform value in [a,b), drawn from the capture's random source.
        /// </summary>
        private static float RandRange(float a, float b, ref WorldMode.RandBoxCapture c)
        {
            return a + (float)c.rng.NextDouble() * (b - a);
        }

        /// <summary>
        /// Box of half-extents hx and hz around (cx,cz), rising h from y0. Alpha is forced to 1 and
        /// collide is left false.
        /// </summary>
        private static void AddCenteredBox(float cx, float y0, float cz, float hx, float h, float hz,
            Color c, bool glow, ref WorldMode.RandBoxCapture a)
        {
            c.a = 1f;
            a.l.Add(new WorldGen.Box
            {
                min = new Vector3(cx - hx, y0, cz - hz),
                max = new Vector3(cx + hx, y0 + h, cz + hz),
                col = c,
                glow = glow
            });
        }

        /// <summary>
        /// The same random offset in [-k,k) is added to every channel, so the shade shifts lighter
        /// or darker together. Each channel is clamped to 0..1, and the three-argument constructor
        /// sets alpha to 1.
        /// </summary>
        private static Color JitterShade(Color c, float k, ref WorldMode.RandBoxCapture a)
        {
            float j = WorldMode.RandRange(-k, k, ref a);
            return new Color(Mathf.Clamp01(c.r + j), Mathf.Clamp01(c.g + j),
                Mathf.Clamp01(c.b + j));
        }

        private static void SwordPropCube(Vector3 p, Vector3 s, Color c, bool glow,
            ref WorldMode.SwordPropCapture a)
        { VoxelFactory.Cube(a.t, p, s, c, glow, false, !glow, "v"); }

        /// <summary>
        /// Builds a sword under a new pivot at p, tilted about x and then turned by yaw. The grip
        /// sits at the pivot origin, the guard is long along z at 0.14, and the blade and tip rise
        /// above it.
        /// </summary>
        private static void PropSword(Vector3 p, float yaw, float tilt, ref WorldMode.SwordPropCapture a)
        {
            Transform s = VoxelFactory.Pivot(a.t, p, "Espada");
            s.localRotation = Quaternion.Euler(tilt, yaw, 0f);
            VoxelFactory.Cube(s, new Vector3(0f, 0.55f, 0f), new Vector3(0.07f, 0.8f, 0.16f), a.steel, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0f, 0.97f, 0f), new Vector3(0.05f, 0.08f, 0.1f), a.steel, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0f, 0.14f, 0f), new Vector3(0.1f, 0.06f, 0.42f), a.gold, false, false, true, "v");
            VoxelFactory.Cube(s, new Vector3(0f, 0f, 0f), new Vector3(0.07f, 0.22f, 0.07f), a.leather, false, false, true, "v");
        }

        private class FixRow
        {
            public int idx;
        }

        /// <summary>
        /// The array fields start empty, not null, so code can loop over them without null checks.
        /// </summary>
        private class BenchRecipe
        {
            public string group;
            public int outType;
            public int outN;
            public int[] mats = new int[0];
            public int[] blocks = new int[0];
            public int[] crops = new int[0];
        }

        private partial class BuildView
        {
            public string key;
            public BuildPlot plot;
            public bool island;
            public Vector3 origin;
            public Transform root;
            public Transform objRoot;
            public bool canBuild;
            public bool mine;
            public bool visiting;
            public bool ready;
            public long clockOff;
            public HomeNature nat;
            public GameObject cropGo;
            public bool cropDirty;
            public float cropCheckT;
            public float sendT;
            public float saveT;
            public int cropSig;
            /// <summary>
            /// Build time as BuildCore.Now() shifted by clockOff.
            /// </summary>
            public long Now { get { return BuildCore.Now() + this.clockOff; } }
            public bool localDirty;
            public bool peek;
            public bool npc;
            public GameObject scenery;
        }
    }
}
