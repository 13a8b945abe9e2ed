/*
 * Draws the collected-item UI and the animated map cards, and adjusts terrain for themed maps. The
 * HUD strip and the menu tab both walk BagItems in id order and show only ids whose count in bagN
 * is positive. The new-item toast reads bagToastT, bagToastId and bagToastGrade. BagMapArt picks
 * one of five static painters by map index; each draws only through Gui calls and is timed by
 * Time.unscaledTime, so the art keeps moving whatever Time.timeScale is. CopaFeatures reshapes
 * tTmp into shoreline bands and sets bit 32 in tF for sea cells, and BagPaintTerrain's theme-3
 * branch tints every cell carrying that bit.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class SurvivorsMode : MonoBehaviour
    {
        // ==================================================================
        // ITENS BIZARROS - faixa do HUD, aviso de item novo e aba do menu
        // ==================================================================
        void BagDrawItemStrip(float W, float Hh)
        {
            // x0 is the left edge of a 250 px block ending 30 px from the right edge, and y0 is
            // raised further by PulseMax.
            float x0 = W - 30f - 250f;
            float y0 = Hh - 282f - PulseMax - 34f;
            int shown = 0;
            for (int id = 0; id < BagItems.Length; id++)
            {
                if (bagN[id] <= 0) continue;
                // Slots fill seven per row on a 38 px stride, and later rows stack upward (y0
                // minus row*38). The ninth item, shown = 8, lands at column 1, row 1, that is at
                // x0+38, y0-38.
                int col = shown % 7;
                int row = shown / 7;
                Rect slot = new Rect(x0 + col * 38f, y0 - row * 38f, 34f, 34f);
                BagItemDef it = BagItems[id];
                Gui.RoundRect(slot, new Color(0.02f, 0.035f, 0.08f, 0.72f), 8f);
                Gui.RoundRect(new Rect(slot.x + 2f, slot.y + 2f, slot.width - 4f, slot.height - 4f),
                    new Color(it.col.r, it.col.g, it.col.b, 0.18f), 7f);
                Gui.RoundFrame(slot, it.legendary ? new Color(1f, 0.84f, 0.3f) : new Color(it.col.r, it.col.g, it.col.b, 0.9f),
                    it.legendary ? 2f : 1.3f, 8f);
                Texture2D icon = ItemIcon(id);
                // Drawing only on Repaint skips the texture call during the layout and input
                // passes of the same GUI event cycle.
                if (icon != null && Event.current.type == EventType.Repaint)
                    GUI.DrawTexture(new Rect(slot.x + 3f, slot.y + 3f, 28f, 28f), icon, ScaleMode.ScaleToFit, true);
                // The count badge appears only from two copies up; a single item shows just its
                // icon.
                if (bagN[id] > 1)
                {
                    Rect badge = new Rect(slot.xMax - 17f, slot.yMax - 14f, 16f, 13f);
                    Gui.RoundRect(badge, new Color(0f, 0f, 0f, 0.7f), 5f);
                    Gui.Text(badge, LvNum(bagN[id]), 10, Color.white, TextAnchor.MiddleCenter, 1);
                }
                // dica ao passar o mouse
                if (slot.Contains(Event.current.mousePosition))
                    Gui.Text(new Rect(slot.x - 360f, slot.y - 24f, slot.width + 360f, 22f),
                        it.name + "  x" + bagN[id].ToString() + "  •  " + it.desc, 14, Color.white, TextAnchor.MiddleRight, 2);
                shown++;
            }
            // The header sits 22 px above the topmost row. With 8 items, (8-1)/7 = 1 row lies
            // above y0, so it goes to y0-38-22; with 7 items it stays at y0-22. Nothing is drawn
            // when no item is owned.
            if (shown > 0)
                SlotHeader(new Rect(x0, y0 - (shown - 1) / 7 * 38f - 22f, 250f, 18f), "gem", "ITENS BIZARROS", BagPink);

            // aviso de item novo
            float age = Time.unscaledTime - bagToastT;
            // The toast is shown for 3.4 s after bagToastT and skipped afterwards.
            if (age < 3.4f)
            {
                BagItemDef item = BagItems[bagToastId];
                Color gc = GradeColors[bagToastGrade];
                // Alpha ramps in over the first 0.2 s and out over the last 0.5 s. At age 0.1 it
                // is 0.5, at 3.2 it is 0.4, and it is 1 in between.
                float alpha = Mathf.Clamp01(age * 5f) * Mathf.Clamp01((3.4f - age) * 2f);
                // The scale overshoots: it goes from 0.6 to 1.08 in the first 0.15 s, then settles
                // back to 1 by 0.3 s.
                float pop = age < 0.15f ? Mathf.Lerp(0.6f, 1.08f, age / 0.15f)
                          : age < 0.3f ? Mathf.Lerp(1.08f, 1f, (age - 0.15f) / 0.15f) : 1f;
                // Width and x both scale with pop, so the box stays centred on W/2 while its top
                // stays fixed at 20% of the height.
                Rect box = new Rect(W / 2f - 250f * pop, Hh * 0.2f, 500f * pop, 84f * pop);
                Gui.RoundRect(new Rect(box.x + 3f, box.y + 5f, box.width, box.height), new Color(0f, 0f, 0f, 0.35f * alpha), 16f);
                Gui.RoundRect(box, new Color(0.04f, 0.04f, 0.1f, 0.9f * alpha), 16f);
                Gui.RoundFrame(box, new Color(gc.r, gc.g, gc.b, 0.95f * alpha), 2.4f, 16f);
                Texture2D tex = ItemIcon(bagToastId);
                if (tex != null && Event.current.type == EventType.Repaint)
                {
                    // GUI.color and GUI.matrix are saved here and restored after drawing, so the
                    // fade tint and the rotation affect only this icon and not later drawing.
                    Color oldCol = GUI.color;
                    GUI.color = new Color(1f, 1f, 1f, alpha);
                    Matrix4x4 oldMat = GUI.matrix;
                    Rect ir = new Rect(box.x + 10f, box.y + 6f, box.height - 12f, box.height - 12f);
                    // icone balanca de leve
                    GUIUtility.RotateAroundPivot(Mathf.Sin(Time.unscaledTime * 3f) * 8f, ir.center * Gui.Scale);
                    GUI.DrawTexture(ir, tex, ScaleMode.ScaleToFit, true);
                    GUI.matrix = oldMat;
                    GUI.color = oldCol;
                }
                // Text starts right of the icon, whose square side is box.height - 12.
                float tx = box.x + box.height + 6f;
                Gui.Text(new Rect(tx, box.y + 6f, box.xMax - tx - 12f, 22f),
                    (item.legendary ? "ITEM LENDÁRIO" : "ITEM BIZARRO") + "  •  " + GradeNames[bagToastGrade],
                    13, new Color(gc.r, gc.g, gc.b, alpha), TextAnchor.MiddleLeft, 1);
                // The name line adds the stack count only when more than one copy is owned.
                Gui.TextFit(new Rect(tx, box.y + 27f, box.xMax - tx - 12f, 28f),
                    item.name + (bagN[bagToastId] > 1 ? "  x" + bagN[bagToastId].ToString() : ""),
                    22, new Color(1f, 1f, 1f, alpha), TextAnchor.MiddleLeft, 2);
                Gui.TextFit(new Rect(tx, box.y + 55f, box.xMax - tx - 12f, 22f), item.desc,
                    14, new Color(0.85f, 0.9f, 1f, 0.85f * alpha), TextAnchor.MiddleLeft, 1);
            }
        }

        /// <summary>
        /// Lays owned items out as a wrapping grid of 58 px cells on a 68 px stride. It returns the
        /// y where the next menu section should start.
        /// </summary>
        float BagDrawItemsTab(float x0, float y, float width)
        {
            Gui.MenuSection(new Rect(x0, y, width, 24f), "ITENS BIZARROS");
            y += 34f;
            float x = x0;
            int count = 0;
            for (int id = 0; id < BagItems.Length; id++)
            {
                if (bagN[id] <= 0) continue;
                // Wraps before a cell would cross the right edge, so each row holds as many whole
                // cells as fit in width.
                if (x + 58f > x0 + width)
                {
                    x = x0;
                    y += 68f;
                }
                Rect cell = new Rect(x, y, 58f, 58f);
                BagItemDef it = BagItems[id];
                // Legendary items use a fixed gold tint for fill, frame and tooltip instead of
                // their own colour.
                Color c = it.legendary ? new Color(1f, 0.84f, 0.3f) : it.col;
                Gui.RoundRect(cell, new Color(0.03f, 0.04f, 0.09f, 0.85f), 10f);
                Gui.RoundRect(new Rect(cell.x + 2f, cell.y + 2f, cell.width - 4f, cell.height - 4f), new Color(c.r, c.g, c.b, 0.16f), 9f);
                Gui.RoundFrame(cell, new Color(c.r, c.g, c.b, 0.9f), it.legendary ? 2.2f : 1.4f, 10f);
                Texture2D icon = ItemIcon(id);
                if (icon != null && Event.current.type == EventType.Repaint)
                    GUI.DrawTexture(new Rect(cell.x + 5f, cell.y + 4f, 48f, 48f), icon, ScaleMode.ScaleToFit, true);
                Rect badge = new Rect(cell.xMax - 22f, cell.yMax - 18f, 21f, 17f);
                Gui.RoundRect(badge, new Color(0f, 0f, 0f, 0.75f), 6f);
                Gui.Text(badge, "x" + bagN[id].ToString(), 11, Color.white, TextAnchor.MiddleCenter, 1);
                // bagPw is formatted with "0.#", so it shows at most one decimal: a power of 2.3
                // reads 2.3x and 2.0 reads 2x.
                Tip(cell, it.name + "  •  x" + bagN[id].ToString() + (it.legendary ? "  •  LENDÁRIO" : ""),
                    it.desc + "\n\nForça somada: " + bagPw[id].ToString("0.#") + "x\n(o grau de cada um soma: Comum 1, Raro 1,3, Épico 1,65, Lendário 2,1)",
                    c, icon);
                x += 68f;
                count++;
            }
            // With no items the placeholder occupies the same 58 px row, so the return value below
            // holds in both cases.
            if (count == 0)
                Gui.Text(new Rect(x0, y, 500f, 58f), "nenhum ainda  •  caem dos elites, minichefes e baús", 15, HudSub, TextAnchor.MiddleLeft, 1);
            // The result is the bottom of the last row (y + 58) plus a 30 px gap.
            return y + 58f + 30f;
        }

        /// <summary>
        /// Short alias for VoxelFactory.Hex, used for most colours in the map art.
        /// </summary>
        static Color BH(string h) => VoxelFactory.Hex(h);

        // ==================================================================
        // ARTE DOS MAPAS - cartoes animados da escolha de mapa
        // ==================================================================
        static void BagMapArt(Rect a, int m, bool open)
        {
            // All painters share this ground line, 54 px above the card bottom, and the unscaled
            // clock.
            float t = Time.unscaledTime;
            float groundY = a.yMax - 54f;
            // Indices 0 to 3 pick their own scene; any other value, negative or above 3, falls to
            // the kitchen scene.
            switch (m)
            {
                case 0: ArtChurrasco(a, groundY, t); break;
                case 1: ArtCopacabana(a, groundY, t); break;
                case 2: ArtOutlet(a, groundY, t); break;
                case 3: ArtGeladeira(a, groundY, t); break;
                default: ArtCozinha(a, groundY, t); break;
            }
            // mapa trancado = escurecido
            if (!open) Gui.RoundRect(a, new Color(0.01f, 0.01f, 0.03f, 0.78f), 12f);
        }

        /// <summary>
        /// Each scene paints back to front: gradient sky, sun, background, ground band, rounded
        /// bottom strip, then props. Later calls overlap earlier ones, so order matters.
        /// </summary>
        static void ArtChurrasco(Rect a, float bY, float t)
        {
            Gui.VGrad(a, BH(""), BH(""), 12f);
            Gui.RoundRect(new Rect(a.xMax - 74f, a.y + 18f, 38f, 38f), BH(""), 19f);
            // arvores
            for (int i = 0; i < 5; i++)
            {
                // Dividing (a.width-36) by 4 spaces the five trees evenly, from 18 px inside the
                // left edge to 18 px inside the right.
                float tx = a.x + 18f + i * (a.width - 36f) / 4f;
                Gui.Rect(new Rect(tx - 5f, bY - 44f, 10f, 46f), BH(""));
                Gui.RoundRect(new Rect(tx - 30f, bY - 86f, 60f, 48f), BH(i % 2 == 0 ? "3f7a3a" : "4c8a40"), 22f);
            }
            Gui.Rect(new Rect(a.x, bY, a.width, a.yMax - bY - 8f), BH(""));
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), BH(""), 8f);
            // churrasqueira
            float gx = a.x + a.width * 0.36f;
            float gy = bY - 30f;
            Gui.Rect(new Rect(gx - 4f, gy + 20f, 6f, 30f), BH(""));
            Gui.Rect(new Rect(gx + 70f, gy + 20f, 6f, 30f), BH(""));
            Gui.RoundRect(new Rect(gx - 10f, gy, 92f, 26f), BH("33343a"), 6f);
            // glow swings between 0.5 and 1, so the ember strip's green channel moves between
            // 0.425 and 0.65 while red stays at 1.
            float glow = 0.75f + 0.25f * Mathf.Sin(t * 5f);
            Gui.Rect(new Rect(gx - 4f, gy + 2f, 80f, 6f), new Color(1f, 0.45f * glow + 0.2f, 0.1f));
            for (int i = 0; i < 4; i++)
            {
                Gui.Rect(new Rect(gx - 8f, gy - 4f - i * 0.5f, 88f, 2f), BH(""));
                Gui.RoundRect(new Rect(gx + 6f + i * 18, gy - 9f, 14f, 9f), BH(i % 2 == 0 ? "a8442a" : "c86a3a"), 4f);
            }
            // fumaca
            for (int i = 0; i < 5; i++)
            {
                // Each puff has its own phase in [0,1), offset by 0.2, so the five puffs are
                // evenly staggered. Over one cycle a puff rises 70 px, grows from 10 to 28 px and
                // fades out.
                float ph = Mathf.Repeat(t * 0.35f + i * 0.2f, 1f);
                float sx = gx + 36f + Mathf.Sin(ph * 6f + i) * 10f;
                float sy = gy - 14f - ph * 70f;
                float size = 10f + ph * 18f;
                // A puff is dropped while its top would be less than 4 px below the card top, so
                // smoke never spills past the card.
                if (sy - size / 2f >= a.y + 4f)
                    Gui.RoundRect(new Rect(sx - size / 2f, sy - size / 2f, size, size),
                        new Color(0.92f, 0.92f, 0.95f, 0.55f * (1f - ph)), size / 2f);
            }
            // mesa
            float mx = a.x + a.width * 0.72f;
            Gui.Rect(new Rect(mx, bY - 40f, 30f, 24f), BH(""));
            Gui.Rect(new Rect(mx - 2f, bY - 16f, 34f, 6f), BH(""));
            Gui.Rect(new Rect(mx, bY - 10f, 4f, 18f), BH(""));
            Gui.Rect(new Rect(mx + 26f, bY - 10f, 4f, 18f), BH(""));
            // isopor
            float cx = a.x + a.width * 0.12f;
            Gui.RoundRect(new Rect(cx, bY - 18f, 44f, 28f), BH(""), 5f);
            Gui.RoundRect(new Rect(cx - 2f, bY - 22f, 48f, 8f), BH(""), 4f);
        }

        static void ArtCopacabana(Rect a, float bY, float t)
        {
            Gui.VGrad(a, BH(""), BH(""), 12f);
            Gui.RoundRect(new Rect(a.xMax - 62f, a.y + 16f, 34f, 34f), BH(""), 17f);
            // morros + bondinho
            float hy = bY - 34f;
            Gui.RoundRect(new Rect(a.x + 14f, hy - 44f, 46f, 70f), BH(""), 22f);
            Gui.RoundRect(new Rect(a.x + 52f, hy - 18f, 70f, 44f), BH(""), 22f);
            Gui.Rect(new Rect(a.x + 36f, hy - 36f, 52f, 1.5f), new Color(0.2f, 0.2f, 0.25f, 0.7f));
            // PingPong moves the cable car back and forth over 22 px along the wire.
            Gui.Rect(new Rect(a.x + 58f + Mathf.PingPong(t * 6f, 22f), hy - 38f, 6f, 5f), BH("e84a3a"));
            // predios da orla
            for (int i = 0; i < 6; i++)
            {
                float bx = a.x + a.width * 0.42f + i * 30f;
                // Integer precedence gives 26 + (i*13)%22, so the heights for i = 0 to 5 are 26,
                // 39, 30, 43, 34 and 47.
                float bh = 26 + i * 13 % 22;
                // The row stops at the first building that would come within 4 px of the right
                // edge, so narrow cards show fewer buildings.
                if (bx + 24f > a.xMax - 4f) break;
                Gui.Rect(new Rect(bx, hy + 4f - bh, 24f, bh + 22f), BH(i % 2 == 0 ? "f0e6d6" : "d8dce6"));
                for (int w = 0; w < 3; w++)
                    Gui.Rect(new Rect(bx + 4f + w * 7, hy + 10f - bh, 4f, 4f), BH(""));
            }
            // mar com espuma
            float sea = bY - 14f;
            Gui.Rect(new Rect(a.x, sea - 14f, a.width, 20f), BH(""));
            // Repeat wraps each foam dash's x into the card width minus 18, so dashes drift right
            // at 18 px/s and reappear at the left. Odd-numbered dashes sit 6 px lower.
            for (int i = 0; i < 9; i++)
                Gui.Rect(new Rect(a.x + Mathf.Repeat(i * 41f + t * 18f, a.width - 18f), sea - 10f + i % 2 * 6, 16f, 2f),
                    new Color(1f, 1f, 1f, 0.75f));
            Gui.Rect(new Rect(a.x, sea + 6f, a.width, bY - sea + 14f), BH("f2dca4"));
            // calcadao em ondas
            float walkY = bY + 20f;
            float walkH = a.yMax - walkY - 8f;
            Gui.Rect(new Rect(a.x, walkY, a.width, walkH), BH(""));
            // The wavy promenade pattern is drawn as 3 px columns whose top follows a sine of x.
            // Its amplitude is 30% of the band height.
            for (float x = a.x; x < a.xMax; x += 3f)
            {
                float wave = Mathf.Sin((x - a.x) * 0.12f) * (walkH * 0.3f);
                Gui.Rect(new Rect(x, walkY + walkH * 0.35f + wave, 3f, walkH * 0.3f), BH("222226"));
            }
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), BH(""), 8f);
            // coqueiro
            float px = a.x + a.width * 0.2f;
            for (int i = 0; i < 6; i++)
                Gui.Rect(new Rect(px + i * 1.5f, bY + 10f - i * 11f, 6f, 12f), BH(""));
            float topX = px + 10f;
            float topY = bY - 56f;
            // Five fronds fan out from -0.4 to 1.8 rad with a small sway. Adding PI flips their
            // direction, and the s*s term makes each frond droop toward its tip.
            for (int f = 0; f < 5; f++)
            {
                float ang = -0.4f + f * 0.55f + Mathf.Sin(t * 1.5f) * 0.05f;
                for (int s = 0; s < 4; s++)
                    Gui.Rect(new Rect(topX + Mathf.Cos(ang + Mathf.PI) * s * 8f - 5f,
                        topY + Mathf.Sin(ang + Mathf.PI) * s * 6f + s * s * 1.2f, 12f, 5f), BH(""));
            }
            // guarda-sol
            float ux = a.x + a.width * 0.66f;
            Gui.Rect(new Rect(ux - 1f, bY - 24f, 3f, 36f), BH(""));
            for (int i = 0; i < 4; i++)
                Gui.Rect(new Rect(ux - 26f + i * 13, bY - 30f + Mathf.Abs(1.5f - i) * 3f, 13f, 8f),
                    BH(i % 2 == 0 ? "ff5a6a" : "ffffff"));
        }

        static void ArtOutlet(Rect a, float bY, float t)
        {
            Gui.VGrad(a, BH("ff8ac0"), BH("ffe2a8"), 12f);
            Gui.RoundRect(new Rect(a.xMax - 80f, a.y + 20f, 44f, 44f), BH(""), 22f);
            // dunas
            for (int i = 0; i < 4; i++)
                Gui.RoundRect(new Rect(a.x - 30f + i * 100, bY - 24f, 160f, 64f),
                    Color.Lerp(BH("e8b870"), BH("f2d090"), i % 2 == 0 ? 0f : 0.6f), 30f);
            Gui.Rect(new Rect(a.x, bY, a.width, a.yMax - bY - 8f), BH("f0cf88"));
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), BH("f0cf88"), 8f);
            // placa de liquidacao
            float sx = a.x + a.width * 0.58f;
            // The sign swings 2 px either way horizontally while its post stays fixed.
            float sway = Mathf.Sin(t * 2f) * 2f;
            Gui.Rect(new Rect(sx + 34f, bY - 30f, 5f, 40f), BH(""));
            Rect sign = new Rect(sx + sway, bY - 84f, 78f, 50f);
            Gui.RoundRect(new Rect(sign.x + 3f, sign.y + 4f, sign.width, sign.height), new Color(0f, 0f, 0f, 0.25f), 6f);
            Gui.RoundRect(sign, BH(""), 6f);
            Gui.RoundFrame(sign, BH(""), 2f, 6f);
            Gui.Text(sign, "-70%", 22, Color.white, TextAnchor.MiddleCenter, 2);
            // carrinhos de compra
            for (int i = 0; i < 2; i++)
            {
                // Each cart bobs 3 px sideways, with a phase offset by its index; the second cart
                // sits 82 px right and 12 px lower.
                float cx = a.x + 22f + i * 82 + Mathf.Sin(t * 1.3f + i) * 3f;
                float cy = bY - 8f + i * 12;
                for (int b = 0; b < 4; b++)
                    Gui.Rect(new Rect(cx + b * 10, cy - 24f, 2f, 22f), BH(""));
                Gui.Rect(new Rect(cx - 2f, cy - 26f, 40f, 3f), BH(""));
                Gui.Rect(new Rect(cx - 2f, cy - 4f, 40f, 3f), BH(""));
                Gui.Rect(new Rect(cx - 10f, cy - 30f, 10f, 3f), BH("e84a6a"));
                Gui.RoundRect(new Rect(cx + 2f, cy + 1f, 7f, 7f), BH(""), 3.5f);
                Gui.RoundRect(new Rect(cx + 28f, cy + 1f, 7f, 7f), BH(""), 3.5f);
                Gui.Rect(new Rect(cx + 6f, cy - 20f, 12f, 12f), BH(i == 0 ? "4ac8ff" : "ffd04a"));
            }
        }

        static void ArtGeladeira(Rect a, float bY, float t)
        {
            Gui.VGrad(a, BH("bfefff"), BH(""), 12f);
            // prateleira e luz
            Gui.Rect(new Rect(a.x + 6f, a.y + 46f, a.width - 12f, 3f), new Color(1f, 1f, 1f, 0.9f));
            Gui.Rect(new Rect(a.x + 6f, a.y + 49f, a.width - 12f, 2f), new Color(0.55f, 0.75f, 0.85f, 0.5f));
            Gui.RoundRect(new Rect(a.center.x - 16f, a.y + 8f, 32f, 10f), BH("fffbe0"), 5f);
            Gui.RoundRect(new Rect(a.x + 24f, a.y + 22f, 34f, 24f), BH("ff8ac8"), 5f);
            Gui.Rect(new Rect(a.x + 22f, a.y + 20f, 38f, 6f), BH(""));
            Gui.RoundRect(new Rect(a.x + 70f, a.y + 26f, 26f, 20f), BH(""), 5f);
            // montanhas de gelo
            float[] peakX = new float[] { 0.15f, 0.42f, 0.7f, 0.92f };
            float[] peakH = new float[] { 70f, 96f, 80f, 60f };
            for (int p = 0; p < peakX.Length; p++)
            {
                float px = a.x + a.width * peakX[p];
                float ph = peakH[p];
                for (int s = 0; s < 5; s++)
                {
                    // Each peak is five stacked slabs narrowing from 96 to 14 px. Each slab is
                    // ph/5 tall plus 1 px of overlap, so no gap shows between them, and the top
                    // two (s >= 3) take a separate colour.
                    float w = Mathf.Lerp(96f, 14f, s / 4f);
                    float sy = bY - ph * (s + 1) / 5f;
                    Gui.Rect(new Rect(px - w / 2f, sy, w, ph / 5f + 1f),
                        s >= 3 ? BH("") : BH(s % 2 == 0 ? "a8dcf4" : "c4e8f8"));
                }
            }
            Gui.Rect(new Rect(a.x, bY, a.width, a.yMax - bY - 8f), BH(""));
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), BH(""), 8f);
            // cubos de gelo
            for (int i = 0; i < 3; i++)
            {
                Rect cube = new Rect(a.x + 30f + i * 96, bY - 6f - i % 2 * 6, 24f, 24f);
                Gui.RoundRect(cube, new Color(0.85f, 0.97f, 1f, 0.85f), 4f);
                Gui.Rect(new Rect(cube.x + 4f, cube.y + 4f, 8f, 3f), Color.white);
            }
            // picoles caindo
            for (int i = 0; i < 4; i++)
            {
                // Popsicles fall from 54 px below the card top to 16 px above the ground line.
                // Their phases are offset by 0.27 so they do not fall together.
                float ph = Mathf.Repeat(t * 0.3f + i * 0.27f, 1f);
                float x = a.x + 40f + i * (a.width - 80f) / 3f;
                float y = a.y + 54f + ph * (bY - a.y - 70f);
                Gui.RoundRect(new Rect(x - 7f, y, 14f, 22f), BH(i % 2 == 0 ? "ff6a9a" : "ffb04a"), 5f);
                Gui.Rect(new Rect(x - 1.5f, y + 22f, 3f, 9f), BH("d8b880"));
            }
        }

        static void ArtCozinha(Rect a, float bY, float t)
        {
            Gui.VGrad(a, BH("ffe8c8"), BH("fff6ea"), 12f);
            // armarios
            Gui.Rect(new Rect(a.x + 8f, a.y + 8f, a.width - 16f, 40f), BH("c8946a"));
            for (int i = 0; i < 4; i++)
            {
                float dx = a.x + 14f + i * (a.width - 28f) / 4f;
                Gui.Rect(new Rect(dx, a.y + 12f, (a.width - 28f) / 4f - 6f, 32f), BH("d8a87a"));
                Gui.Rect(new Rect(dx + (a.width - 28f) / 8f - 6f, a.y + 26f, 8f, 3f), BH(""));
            }
            // piso xadrez
            float floorY = bY - 4f;
            float tile = 16f;
            // The checkerboard is clipped with Min on the last column and row, so no tile is drawn
            // past the right edge or into the bottom 8 px.
            for (int r = 0; r * tile < a.yMax - floorY - 8f; r++)
                for (int c = 0; c * tile < a.width; c++)
                    Gui.Rect(new Rect(a.x + c * tile, floorY + r * tile,
                            Mathf.Min(tile, a.xMax - (a.x + c * tile)),
                            Mathf.Min(tile, a.yMax - 8f - (floorY + r * tile))),
                        (r + c) % 2 == 0 ? BH("") : BH("e85a4a"));
            Gui.RoundRect(new Rect(a.x, a.yMax - 16f, a.width, 16f), BH(""), 8f);
            // garfo gigante
            float fx = a.x + a.width * 0.14f;
            Gui.Rect(new Rect(fx, floorY - 96f, 10f, 96f), BH(""));
            Gui.Rect(new Rect(fx - 10f, floorY - 106f, 30f, 12f), BH(""));
            for (int i = 0; i < 4; i++)
                Gui.Rect(new Rect(fx - 10f + i * 9, floorY - 132f, 4f, 28f), BH("d8dce4"));
            // pilha de pratos
            float px = a.x + a.width * 0.42f;
            for (int i = 0; i < 4; i++)
                Gui.RoundRect(new Rect(px - 36f + i % 2 * 2, floorY - 12f - i * 9, 72f, 9f),
                    BH(i % 2 == 0 ? "ffffff" : "eaf2ff"), 4f);
            // panela com vapor
            float kx = a.x + a.width * 0.74f;
            Gui.RoundRect(new Rect(kx - 34f, floorY - 50f, 68f, 50f), BH(""), 8f);
            Gui.Rect(new Rect(kx - 44f, floorY - 40f, 10f, 6f), BH("6a7484"));
            Gui.Rect(new Rect(kx + 34f, floorY - 40f, 10f, 6f), BH("6a7484"));
            Gui.RoundRect(new Rect(kx - 38f, floorY - 56f, 76f, 8f), BH(""), 4f);
            // Steam works like the barbecue smoke: three puffs with phases 0.33 apart rise 50 px,
            // grow from 8 to 22 px and fade.
            for (int i = 0; i < 3; i++)
            {
                float ph = Mathf.Repeat(t * 0.4f + i * 0.33f, 1f);
                float size = 8f + ph * 14f;
                Gui.RoundRect(new Rect(kx - 16f + i * 14 - size / 2f, floorY - 62f - ph * 50f, size, size),
                    new Color(1f, 1f, 1f, 0.7f * (1f - ph)), size / 2f);
            }
            Gui.Rect(new Rect(a.x + a.width * 0.56f, floorY + 6f, 12f, 12f), BH("fffefa"));
            Gui.Rect(new Rect(a.x + a.width * 0.6f, floorY + 10f, 12f, 12f), BH(""));
        }

        /// <summary>
        /// Maps are grouped into three tiers after clamping to 0..4: map 0 gives 0, maps 1 and 2
        /// give 1, and maps 3 and 4 give 2. Out-of-range values act as 0 or 4.
        /// </summary>
        static int BagTier(int m)
        {
            m = Mathf.Clamp(m, 0, 4);
            if (m == 0) return 0;
            return m > 2 ? 2 : 1;
        }

        // ==================================================================
        // TERRENO DOS MAPAS TEMATICOS
        // ==================================================================
        // linha da praia (Z) em funcao do X
        float CopaShore(float x) => -MapHalf + CopaSea + Mathf.Sin(x * 0.005f + 1.3f) * 9f;

        /// <summary>
        /// For theme 1, once tN is positive, play starts 4 units past the end of the 55-unit sand
        /// band at x = 0. That point is inside the flat band CopaFeatures builds from 55 to 81.
        /// Otherwise play starts at (0, 0, -6).
        /// </summary>
        Vector3 StartCenter
        {
            get
            {
                if (BagTheme != 1 || tN <= 0) return new Vector3(0f, 0f, -6f);
                return new Vector3(0f, 0f, CopaShore(0f) + 55f + 4f);
            }
        }

        /// <summary>
        /// Themes 1 and 4 flatten the base height to 40% and 30% of h; every other theme keeps h
        /// unchanged.
        /// </summary>
        float BagBaseH(float x, float z, float h)
        {
            if (BagTheme == 1) return h * 0.4f;
            if (BagTheme == 4) return h * 0.3f;
            return h;
        }

        void CopaFeatures()
        {
            // tDig is cleared in full before the bands are written.
            System.Array.Clear(tDig, 0, tDig.Length);
            // nada de macico na areia nem perto dela
            massifs.RemoveAll(m => m.z - m.r < CopaShore(m.x) + 55f + 60f);
            for (int row = 0; row < tN; row++)
            {
                float z = CX(row);
                for (int col = 0; col < tN; col++)
                {
                    float x = CX(col);
                    int idx = row * tN + col;
                    // fromShore is the signed z distance from the shoreline, which CopaShore bends
                    // by a 9-unit sine along x. Negative values are on the sea side.
                    float fromShore = z - CopaShore(x);
                    if (fromShore < 0f)
                    {
                        // mar
                        tTmp[idx] = Mathf.Lerp(-0.6f, -1.5f, Mathf.Clamp01(-fromShore / 16f));
                        tF[idx] |= 32;
                    }
                    else if (fromShore < 55f)
                    {
                        // areia
                        tTmp[idx] = Mathf.Lerp(-0.4f, 0f, fromShore / 55f) + Mathf.Sin(x * 0.07f + z * 0.05f) * 0.08f;
                    }
                    else if (fromShore < 81f)
                    {
                        // calcadao
                        tTmp[idx] = 0f;
                    }
                    else
                    {
                        // Beyond 81 units the existing height, floored at 0, fades back in over 40
                        // units. At fromShore 101 a cell gets half of max(0, tTmp).
                        tTmp[idx] = Mathf.Lerp(0f, Mathf.Max(0f, tTmp[idx]), Mathf.Clamp01((fromShore - 55f - 26f) / 40f));
                    }
                }
            }
        }

        /// <summary>
        /// Themes 1 and 4 hand off to their own painters and return early, and theme 3 tints the
        /// sea cells. Any other theme leaves tCol unchanged.
        /// </summary>
        void BagPaintTerrain(Pal p)
        {
            if (BagTheme == 1)
            {
                CopaPaint();
                return;
            }
            if (BagTheme == 4)
            {
                KitchenPaint();
                return;
            }
            if (BagTheme == 3)
            {
                // agua vira gelo
                for (int row = 0; row < tN; row++)
                    for (int col = 0; col < tN; col++)
                    {
                        int idx = row * tN + col;
                        // Cells with bit 32 in tF have tCol moved halfway toward pale blue; all
                        // other cells keep their colour.
                        if ((tF[idx] & 32) != 0)
                            tCol[idx] = Color.Lerp(tCol[idx], new Color(0.75f, 0.92f, 1f), 0.5f);
                    }
            }
        }
    }
}
