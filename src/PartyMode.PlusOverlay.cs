/*
 * Draws the Item Plus aiming interface and the feedback shown after an item is used, and builds
 * voxel models for some items. DrawPlusTargetPanel is the on-screen panel where the player picks
 * either another seat or a board space for the item in slot uiPickSlot. DrawPlusOverlay covers the
 * scene side: labels over heads and spaces, click-to-pick in the world, the timed card after use,
 * and a hover tip. The panel and the world clicks share plPick. A first click on a target selects
 * it, and a second click on the same target calls PlusConfirm. The static builders at the end add
 * cubes through VoxelFactory under a given transform.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class PartyMode : MonoBehaviour, IHallMode
    {
        // ---------- Item Plus: painel de mira (alvo ou casa) ----------
        bool DrawPlusTargetPanel()
        {
            // When not aiming, it clears the pick state so nothing stays half-open, and returns
            // false. The return value is true only when this call confirmed the item.
            if (!PlAiming) { uiPickMode = 0; uiPickSlot = -1; return false; }
            // The code reads uiPickSlot directly as an index into my items, so it must be a valid
            // slot whenever PlAiming is true.
            PSeat me = seats[mySeat];
            int it = me.items[uiPickSlot];
            Color ic = ItemColor(it);

            Rect panel = PlusPanelRect;
            Vector2 me_ = Event.current.mousePosition;
            Gui.GlassPanel(panel, 22);
            Gui.RoundFrame(panel, new Color(ic.r, ic.g, ic.b, 0.6f), 1.5f, 22);

            // esquerda — o ícone GRANDE do item e o que ele faz
            Rect iconCard = new Rect(panel.x + 22, panel.y + 22, 92, 92);
            Gui.RoundRect(iconCard, new Color(ic.r * 0.28f, ic.g * 0.28f, ic.b * 0.28f, 0.95f), 16);
            // The icon bobs by ±2 pixels on a sine wave. It uses unscaled time, so it keeps moving
            // even when the game's timeScale is zero.
            float bob = Mathf.Sin(Time.unscaledTime * 3f) * 2f;
            DrawItemIcon(new Rect(iconCard.x + 4, iconCard.y + 4 + bob, 84, 84), it, 1f);
            Gui.TextFit(new Rect(panel.x + 126, panel.y + 18, 230, 30), ItemName(it), 20, ic, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(panel.x + 126, panel.y + 48, 230, 20), RangeText(it), 13,
                     Hex("ffe07a"), TextAnchor.MiddleLeft, 1);
            Gui.ParaFit(new Rect(panel.x + 22, panel.y + 122, 340, 70), ItemDesc(it), 13,
                        new Color(1, 1, 1, 0.82f), TextAnchor.UpperLeft);

            // direita — o alvo
            bool seatPick = uiPickMode == 1;
            float x0 = panel.x + 380, w0 = panel.width - 400;
            // Seat mode asks for a target. Space mode asks for a space, with a separate wording
            // for ItBlink ("destination space").
            Gui.Text(new Rect(x0, panel.y + 18, w0, 26), seatPick ? "ESCOLHA O ALVO" : it == ItBlink ? "ESCOLHA A CASA DE DESTINO" : "ESCOLHA A CASA", 18,
                     Color.white, TextAnchor.MiddleLeft, 2);

            if (seatPick)
            {
                // os outros, lado a lado · fora de alcance: cinza, sem deixar confirmar
                int others = 0;
                for (int i = 0; i < seatCount; i++) if (i != mySeat) others++;
                // Card width fills the column with 8-pixel gaps, capped at 150. For example, w0 =
                // 400 with 3 others gives (400 − 16) / 3 = 128. Mathf.Max(1, others) avoids
                // dividing by zero when no other seats exist.
                float cardW = 8f, seatW = Mathf.Min(150f, (w0 - (others - 1) * cardW) / Mathf.Max(1, others));
                float x = x0;
                for (int i = 0; i < seatCount; i++)
                {
                    if (i == mySeat) continue;
                    PSeat o = seats[i];
                    Rect r = new Rect(x, panel.y + 50, seatW, 116f);
                    x += seatW + cardW;
                    // A seat that fails SeatPickValid is drawn at reduced alpha and gets no
                    // button, so it cannot be selected from the panel.
                    bool sv = SeatPickValid(it, i);
                    bool sel = i == plPick;
                    bool sh = r.Contains(me_);
                    int dist = PlSeatDist(mySeat, i);
                    Gui.RoundRect(r, new Color(o.color.r * 0.25f, o.color.g * 0.25f, o.color.b * 0.25f,
                                               sv ? (sh || sel ? 1f : 0.82f) : 0.35f), 12);
                    // A selected card gets a 3-pixel frame. The frame is in the item colour if the
                    // pick is valid, and red if the current pick is out of range.
                    Gui.RoundFrame(r, sel ? (sv ? ic : Hex("ff5a4a"))
                                          : new Color(o.color.r, o.color.g, o.color.b, sv ? 0.8f : 0.3f),
                                   sel ? 3 : 1.2f, 12);
                    // portrait OVAL
                    Rect port = new Rect(r.center.x - 22, r.y + 6, 44, 44);
                    Gui.RoundRect(port, new Color(o.color.r * 0.45f, o.color.g * 0.45f, o.color.b * 0.45f,
                                                  sv ? 0.95f : 0.4f), 22);
                    var img = HeadPortraits.Get(SeatPortraitId(i), o.look);
                    if (img != null)
                    {
                        var prev = GUI.color; GUI.color = new Color(1, 1, 1, sv ? 1f : 0.4f);
                        GUI.DrawTexture(new Rect(port.x + 2, port.y + 2, port.width - 4, port.height - 4), img,
                                        ScaleMode.ScaleToFit, true);
                        GUI.color = prev;
                    }
                    // Player names are drawn with Loc.Suspend on, so they pass through without
                    // translation. It is switched back off right after.
                    Loc.Suspend = true;
                    Gui.TextFit(new Rect(r.x + 4, r.y + 52, r.width - 8, 20), o.name, 13,
                                sv ? Color.white : Gui.GlassHint, TextAnchor.MiddleCenter, 1);
                    Loc.Suspend = false;
                    // a info útil: distância nas casas quando o item tem alcance, senão as moedas
                    string inf = PlRange(it) > 0 ? (sv ? dist + " casas" : "longe demais (" + (dist >= 99 ? "?" : dist.ToString()) + ")")
                                                : o.coins + " moedas";
                    // For items with range it shows the distance in spaces, or "too far" with the
                    // number. Any distance of 99 or more shows "?". Items without range show the
                    // seat's coins instead.
                    Gui.TextFit(new Rect(r.x + 4, r.y + 72, r.width - 8, 18), inf, 12,
                                sv ? Hex("ffe07a") : Hex("ff8a7a"), TextAnchor.MiddleCenter, 0);
                    // estado de defesa: espelho ou bolha; sem defesa, os corações
                    string st = PlStatus(i, 3)
                                    ? "espelho: devolve!"
                                    : (o.shield ? "bolha: bloqueia" : null);
                    // The mirror status (PlStatus(i, 3)) wins over the shield when both are
                    // present.
                    var effColor = PlStatus(i, 3) ? Hex("ffc8f0") : Hex("7ad8ff");
                    // With no defence, five heart slots are drawn. The first o.hp of them are
                    // filled. They start at center − 32.5 because 5 hearts × 13 spacing = 65 wide.
                    if (st != null) Gui.TextFit(new Rect(r.x + 4, r.y + 92, r.width - 8, 18), st, 11,
                        effColor, TextAnchor.MiddleCenter, 0);
                    else
                        for (int k = 0; k < 5; k++)             // 5 corações, centrados no cartão
                            HeartGlyph(new Rect(r.center.x - 32.5f + k * 13, r.y + 96, 10, 10), k < o.hp);
                    // clique: 1º mira, 2º confirma
                    if (sv && GUI.Button(r, GUIContent.none, GUIStyle.none))
                    {
                        // Clicking the already selected card confirms and returns true right away.
                        // Any other valid card just becomes the pick and plays a click.
                        if (sel) { PlusConfirm(); return true; }
                        plPick = i; Sfx.Play(Snd.Click, 0.45f, 1.35f, 0);
                    }
                }
            }
            else
            {
                // casa — o mesmo validador do servidor
                bool onBoard = SpaceOk(plPick);
                // The arrow buttons step plPick through the candidate spaces with PlusCycle(±1).
                if (Gui.ArrowButton(new Rect(x0, panel.y + 80, 56, 56), -1, ic)) PlusCycle(-1);
                if (Gui.ArrowButton(new Rect(x0 + w0 - 56, panel.y + 80, 56, 56), 1, ic)) PlusCycle(1);
                Rect info = new Rect(x0 + 70, panel.y + 52, w0 - 140, 112);
                Gui.RoundRect(info, new Color(0, 0, 0, 0.25f), 12);
                if (onBoard)
                {
                    // The distance arrays must exist before PlDist fills plD and plD2 from my
                    // current space.
                    PlEnsureArrays();
                    PlDist(me.space, false, plD);
                    PlDist(me.space, true, plD2);
                    int n = plD[plPick];                        // depois de SpaceOk — sempre ≥ 0
                    // The space is labelled "ahead" when the plD2 distance exists and is at most
                    // two more than plD. For example, n = 4 with plD2 = 6 is ahead, while plD2 = 7
                    // or −1 is labelled behind.
                    bool fwd = plD2[plPick] >= 0 && plD2[plPick] <= n + 2;
                    // Type 6 takes its name from goal when a goal exists. Types beyond SpaceNames
                    // fall back to "Casa", and types beyond SpaceColors fall back to white.
                    int ct = spaces[plPick].type;
                    string nm = ct == 6 && goal != null ? goal.SpaceName
                                : ct < SpaceNames.Length ? SpaceNames[ct] : "Casa";
                    Gui.Text(new Rect(info.x, info.y + 8, info.width, 30), n + " casas " + (fwd ? "à frente" : "para trás"), 22,
                             Color.white, TextAnchor.MiddleCenter, 2);
                    Gui.Text(new Rect(info.x, info.y + 40, info.width, 24), nm, 16,
                             ct < SpaceColors.Length ? SpaceColors[ct] : Color.white,
                             TextAnchor.MiddleCenter, 1);
                    // quem o efeito pega NESTA casa; no meteoro, quem está na área do impacto
                    string names = "";
                    Loc.Suspend = true;
                    for (int i = 0; i < seatCount; i++)
                    {
                        // For ItMeteor, anyone PlSeatAreaHit places in the area is listed. For
                        // every other item, only seats standing exactly on plPick are listed.
                        if (it == ItMeteor ? !PlSeatAreaHit(plPick, i) : seats[i].space != plPick) continue;
                        names += (names.Length > 0 ? ", " : "") + seats[i].name;
                    }
                    Loc.Suspend = false;
                    if (names.Length > 0)
                    {
                        Gui.Text(new Rect(info.x, info.y + 66, info.width, 20),
                                 it == ItMeteor ? "na área do impacto:" : "quem está lá:", 12, Gui.GlassSub, TextAnchor.MiddleCenter, 0);
                        Loc.Suspend = true;
                        Gui.TextFit(new Rect(info.x + 8, info.y + 86, info.width - 16, 22), names, 14,
                                    Hex("ff8a7a"), TextAnchor.MiddleCenter, 1);
                        Loc.Suspend = false;
                    }
                    else if (it == ItMeteor)
                        Gui.Text(new Rect(info.x, info.y + 76, info.width, 22), "ninguém na área do impacto", 13,
                                 Gui.GlassHint, TextAnchor.MiddleCenter, 0);
                }
                else Gui.Text(info, "nenhuma casa disponível", 16, Hex("ff8a7a"), TextAnchor.MiddleCenter, 1);
            }

            // rodapé — o confirmar grande, o cancelar, a dica
            bool canGo = PlPickValid(), flash = Time.unscaledTime - plBadT < 0.8f;
            // The big button shows "CONFIRMAR" with style 4 when PlPickValid passes, and the
            // out-of-range label with style 2 otherwise. In both cases a click still calls
            // PlusConfirm.
            if (Gui.MenuButton(new Rect(panel.xMax - 470, panel.yMax - 62, 240, 50),
                               canGo ? "CONFIRMAR" : "FORA DE ALCANCE", null,
                               canGo ? 4 : 2, 18))
            {
                PlusConfirm();
                // After confirming, it reports true when aiming has ended or the pick mode was
                // reset.
                return !PlAiming || uiPickMode == 0;
            }
            // Cancel clears the same pick state as the not-aiming path.
            if (Gui.Button(new Rect(panel.xMax - 220, panel.yMax - 60, 200, 46), "Cancelar", Gui.PanelLight, 17))
            { uiPickMode = 0; uiPickSlot = -1; return false; }
            // The hint line turns red for 0.8 seconds after plBadT is set, and grey otherwise.
            Gui.Text(new Rect(panel.x + 22, panel.yMax - 40, panel.width - 520, 22),
                 "A / D trocar  •  Espaço ou Enter confirma  •  clique no boneco ou na casa  •  Esc cancela",
                 12, flash ? Hex("ff8a7a") : Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            return false;
        }

        // A área do impacto pega a casa central e as vizinhas diretas (nos dois sentidos).
        bool PlSeatAreaHit(int center, int j)
        {
            // An invalid seat, an invalid center or a seat off the board never counts as hit.
            if (!ValidSeat(j) || !SpaceOk(center)) return false;
            int sp = seats[j].space;
            if (!SpaceOk(sp)) return false;
            if (sp == center) return true;
            var cs = spaces[center];
            // Only one step counts. A seat two links away from the center is not in the area.
            if (cs.next0 == sp || cs.next1 == sp) return true;
            var se = spaces[sp];
            return se.next0 == center || se.next1 == center;
        }

        // ---------- Feedback do Item Plus: mira no mundo, tags de área, cartão do lance e tip ----------
        void DrawPlusOverlay()
        {
            // World labels and area tags are drawn first, then the cast card, then either the item
            // card or the hover tip on top.
            DrawPlusAimWorld();
            DrawAreaTags();
            DrawCineCard();
            if (plCardIt >= 0) DrawItemCard();
            else if (plTipIt == -2 && plTipTitle != null)        // tip instantâneo: painel escuro arredondado + borda na cor da arma
            {
                Vector2 mp = Event.current.mousePosition;
                float pw = 420;                                  // largura fixa
                // The tip sits 18 pixels right and 14 pixels below the cursor. Its x is clamped so
                // the 420-wide box stays 20 pixels inside the right screen edge.
                Rect cr = new Rect(Mathf.Min(mp.x + 18, Gui.W - pw - 20), mp.y + 14, pw, 74);
                Gui.RoundRect(cr, new Color(0.03f, 0.04f, 0.08f, 0.94f), 10);
                Gui.RoundFrame(cr, plTipColor, 1.2f, 10);
                Gui.TextFit(new Rect(cr.x + 12, cr.y + 6, cr.width - 24, 22), plTipTitle, 15,
                            plTipColor, TextAnchor.MiddleLeft, 1);
                // A null plTipText is drawn as an empty paragraph.
                Gui.ParaFit(new Rect(cr.x + 12, cr.y + 30, cr.width - 24, 42), plTipText ?? "", 12,
                            new Color(1, 1, 1, 0.85f), TextAnchor.UpperLeft);
            }
            // Both markers are cleared on each Repaint. Whatever sets the card or tip must set it
            // again every frame, or it disappears.
            if (Event.current.type == EventType.Repaint) { plTipIt = -1; plCardIt = -1; }
        }

        // As etiquetas sobre as cabeças de quem a área pega
        void DrawAreaTags()
        {
            // Nothing is drawn unless an area is active, a camera exists and an area item is set.
            if (!plAreaOn || cam == null || plAreaIt < 0) return;
            Color c = ItemColor(plAreaIt);
            for (int i = 0; i < seatCount; i++)
            {
                // Only seats flagged in plHitSeat with a visible pawn get a tag.
                if (!plHitSeat[i] || !ValidSeat(i) || seats[i].pawn == null || !seats[i].pawn.Visible) continue;
                if (PlAiming && i == plPick) continue;          // o alvo escolhido já brilha
                string tag = EffectTag(plAreaIt, i, plAreaUser);
                if (tag == null) continue;
                // Labels are anchored 0.6 units above the head.
                Vector3 s = cam.WorldToScreenPoint(seats[i].pawn.Head + Vector3.up * 0.6f);
                // Points behind or too close to the camera (z below 0.5) are skipped.
                if (s.z < 0.5f) continue;
                // Screen y is measured from the bottom and GUI y from the top, so y is flipped.
                // Both values are divided by Gui.Scale to get GUI units.
                float cx = s.x / Gui.Scale, sy = (Screen.height - s.y) / Gui.Scale;
                var r = new Rect(cx - 100, sy - 40 - 6, 200, 26);
                Gui.RoundRect(new Rect(r.x + 20, r.y, r.width - 40, r.height), new Color(0.03f, 0.04f, 0.08f, 0.75f), 8);
                // Tags that start with "bolha" are drawn in the fixed blue. All others use the
                // item colour.
                Gui.TextFit(new Rect(r.x + 24, r.y, r.width - 48, r.height), tag,
                            15, tag.StartsWith("bolha") ? Hex("7ad8ff") : c, TextAnchor.MiddleCenter, 1);
            }
            // When aiming a seat item (PlAimAny == 1), the picked seat gets its own tag. It is
            // placed higher, at sy − 92, above the "ALVO" label that DrawPlusAimWorld puts at sy −
            // 64.
            if (PlAiming && plAreaPick >= 0 && ValidSeat(plAreaPick) && PlAimAny(plAreaIt) == 1)
            {
                string ptag = EffectTag(plAreaIt, plAreaPick, plAreaUser);
                var cp = seats[plAreaPick].pawn;
                if (ptag != null && cp != null)
                {
                    Vector3 s = cam.WorldToScreenPoint(cp.Head + Vector3.up * 0.6f);
                    if (s.z > 0.5f)
                        Gui.TextFit(new Rect(s.x / Gui.Scale - 100, (Screen.height - s.y) / Gui.Scale - 52 - 40, 200, 24),
                                    ptag, 15, Color.white, TextAnchor.MiddleCenter, 2);
                }
            }
        }

        // Mira na cena: alvo = rótulo sobre a cabeça; casa = rótulo sobre a casa escolhida.
        //  O clique fora do painel cai no boneco ou na casa mais próxima do cursor;
        //  clicar de novo no que já está escolhido confirma.
        void DrawPlusAimWorld()
        {
            // uiPickSlot is used as an index here, as in the panel, so this only runs while
            // aiming.
            if (!PlAiming || cam == null) return;
            int it = seats[mySeat].items[uiPickSlot];
            bool aimSeats = uiPickMode == 1;
            Event ev = Event.current;
            // Only a left mouse-down outside the panel counts as a world click. Clicks inside the
            // panel are left to its buttons.
            bool clickOk = ev.type == EventType.MouseDown && ev.button == 0 && !PlusPanelRect.Contains(ev.mousePosition);
            int pickAt = -1;
            // A click picks the nearest candidate, and only if that candidate is within 70 GUI
            // units of the cursor.
            float best = 70;
            if (aimSeats)
            {
                for (int i = 0; i < seatCount; i++)
                {
                    if (i == mySeat || !ValidSeat(i) || seats[i].pawn == null) continue;
                    Vector3 s = cam.WorldToScreenPoint(seats[i].pawn.Head + Vector3.up * 0.6f);
                    if (s.z < 0.5f) continue;
                    float cx = s.x / Gui.Scale, sy = (Screen.height - s.y) / Gui.Scale;
                    bool v = SeatPickValid(it, i);
                    // The picked seat shows "ALVO", or "LONGE DEMAIS" if it is out of range. Other
                    // invalid seats get a small out-of-range label.
                    if (i == plPick)
                        Gui.Text(new Rect(cx - 90, sy - 32 - 32, 180, 30), v ? "ALVO" : "LONGE DEMAIS", 22,
                                 v ? ItemColor(it) : Hex("ff6a5a"), TextAnchor.MiddleCenter, 3);
                    else if (!v)
                        Gui.Text(new Rect(cx - 90, sy - 40, 180, 22), "fora de alcance", 13, Hex("ff8a7a"),
                                 TextAnchor.MiddleCenter, 1);
                    // Only valid seats can be picked. Distance is measured to a point 40 units
                    // below the label anchor, nearer the body.
                    if (clickOk && v)
                    {
                        float d = Vector2.Distance(ev.mousePosition, new Vector2(cx, sy + 40f));
                        if (d < best) { best = d; pickAt = i; }
                    }
                }
            }
            else
            {
                if (SpaceOk(plPick))
                {
                    // The label for the chosen space is raised above SpaceTop. Meteor and item 13
                    // get their own wording, and every other item shows "DESTINO".
                    Vector3 s = cam.WorldToScreenPoint(SpaceTop(plPick) + Vector3.up * CineDur);
                    if (s.z > 0.5f)
                        Gui.Text(new Rect(s.x / Gui.Scale - 100, (Screen.height - s.y) / Gui.Scale - 34,
                                          200, 28), it == ItMeteor ? "IMPACTO" : it == 13 ? "BOMBA AQUI" : "DESTINO", 20,
                                 ItemColor(it), TextAnchor.MiddleCenter, 3);
                }
                // On a click, every space from SpaceCands(it) that is in front of the camera
                // competes by screen distance to the cursor.
                if (clickOk)
                    foreach (int j in SpaceCands(it))
                    {
                        Vector3 s = cam.WorldToScreenPoint(SpaceTop(j));
                        if (s.z < 0.5f) continue;
                        float d = Vector2.Distance(ev.mousePosition,
                                                   new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale));
                        if (d < best) { best = d; pickAt = j; }
                    }
            }
            if (pickAt >= 0)
            {
                // The event is consumed so no later GUI code reacts to the same click.
                ev.Use();
                if (pickAt == plPick) PlusConfirm();            // 2º clique = confirmar
                else { plPick = pickAt; Sfx.Play(Snd.Click, 0.45f, 1.35f, 0); }
            }
        }

        // Cartão do lance no topo da tela: ícone da arma, quem usou e em quem/onde caiu. Dura CineDur.
        void DrawCineCard()
        {
            // A negative plCineIt means no card is showing.
            if (plCineIt < 0) return;
            float t = Time.unscaledTime - plCineT0;             // imediato — a palavra começa igual ao som
            // The card is drawn only between plCineT0 and CineDur seconds after it.
            if (t < 0 || t > CineDur) return;
            int it = plCineIt;
            // Alpha ramps up over the first 0.12 seconds and down over the last 0.35 seconds. For
            // example, t = 0.06 gives 0.5.
            float a = Mathf.Clamp01(t / 0.12f) * Mathf.Clamp01((CineDur - t) / 0.35f);  // fade-in/out
            float rise = (1 - Mathf.Clamp01(t / 0.22f)) * -36;      // sobe 36px até o repouso
            // Squaring the factor eases the slide. At t = 0.11 the linear offset is −18, which
            // becomes −9 after this line, and it reaches 0 at 0.22 seconds.
            rise *= Mathf.Abs(rise) / 36f;
            Color ic = ItemColor(it);
            float W = Gui.W;
            var r = new Rect(W / 2 - 340, 116 + rise, 680, 120);
            Gui.SoftGlow(r, new Color(ic.r, ic.g, ic.b, 0.25f * a), 14);
            Gui.RoundRect(r, new Color(0.03f, 0.04f, 0.08f, 0.86f * a), 18);
            Gui.RoundFrame(r, new Color(ic.r, ic.g, ic.b, a), 2.2f, 18);
            // The icon starts at 1.4× size and shrinks to 1× over 0.2 seconds, then wobbles by
            // ±3%.
            float pulse = t < 0.2f ? Mathf.Lerp(1.4f, 1f, t / 0.2f) : 1f + Mathf.Sin(t * 5f) * 0.03f;
            const float icZone = 96;
            var icon = new Rect(r.x + 12, r.y + 12, icZone, icZone);
            Gui.RoundRect(icon, new Color(ic.r * 0.3f, ic.g * 0.3f, ic.b * 0.3f, 0.95f * a), 16);
            float isz = 88 * pulse;
            DrawItemIcon(new Rect(icon.center.x - isz / 2, icon.center.y - isz / 2, isz, isz), it, a);
            float tx = r.x + 124, tw = r.width - 140;
            Gui.TextFit(new Rect(tx, r.y + 8, tw, 38), ItemName(it).ToUpperInvariant(), 28,
                        new Color(ic.r, ic.g, ic.b, a), TextAnchor.MiddleLeft, 2);
            float y = r.y + 50;
            // The user's head and name come first. tx moves to where that name ended.
            if (ValidSeat(plCineUser)) tx = CineWho(tx, y, plCineUser, a);
            // The ">" and a second part are shown when there is a target seat or a space, or when
            // PlAimAny(it) is 0.
            bool dual = plCineTgt >= 0 || plCineSpace >= 0 || PlAimAny(it) == 0;
            if (dual)
            { Gui.Text(new Rect(tx + 4, y, 34, 30), ">", 22, new Color(ic.r, ic.g, ic.b, a), TextAnchor.MiddleCenter, 2);
              tx += 42; }
            // A valid target seat is drawn as a head and name. Otherwise a short phrase says where
            // the item landed or whom it affected.
            if (ValidSeat(plCineTgt)) CineWho(tx, y, plCineTgt, a);
            else if (dual)
            {
                // With a space, the phrase depends on the item (meteor, item 13, others). Without
                // one, item 24 says "everyone around" and the rest say "on themselves".
                string sub = plCineSpace >= 0
                    ? (it == ItMeteor ? "uma área do tabuleiro"
                     : it == 13 ? "uma casa do caminho"
                     : "uma casa à frente")
                    : (it == 24 ? "todos em volta" : "em si mesmo");
                Gui.TextFit(new Rect(tx, y, r.xMax - tx - 14, 30), sub, 16,
                            new Color(1, 1, 1, 0.9f * a), TextAnchor.MiddleLeft, 1);
            }
            Gui.TextFit(new Rect(r.x + 124, y + 36, tw, 24), ItemDesc(it), 13,
                        new Color(1, 1, 1, 0.7f * a), TextAnchor.MiddleLeft, 0);
        }

        // cabeça redonda + nome, à cor do lado; devolve o x do fim
        float CineWho(float x, float y, int s, float a)
        {
            // s must be a valid seat index. DrawCineCard checks ValidSeat before calling.
            PSeat o = seats[s];
            var av = new Rect(x, y, 30, 30);
            Gui.RoundRect(av, new Color(o.color.r * 0.45f, o.color.g * 0.45f, o.color.b * 0.45f, a), 15);
            var img = HeadPortraits.Get(SeatPortraitId(s), o.look);
            if (img != null)
            {
                var prev = GUI.color; GUI.color = new Color(1, 1, 1, a);
                GUI.DrawTexture(new Rect(av.x + 2, av.y + 2, av.width - 4, av.height - 4), img,
                                ScaleMode.ScaleToFit, true);
                GUI.color = prev;
            }
            Loc.Suspend = true;                                  // nome = dado, não se traduz
            // The name width is its measured width plus 8, capped at 200. The next element starts
            // right after it, at the returned x.
            float nwDev = Mathf.Min(200f, Gui.TextWidth(o.name ?? "", 17) + 8);
            Gui.TextFit(new Rect(x + 36, y, nwDev, 30), o.name, 17,
                        new Color(o.color.r, o.color.g, o.color.b, a), TextAnchor.MiddleLeft, 1);
            Loc.Suspend = false;
            return x + 36 + nwDev;
        }

        // ---------- modelos de voxel dos itens ----------
        static Transform PlB(Transform t, float x, float y, float z, float sx, float sy, float sz, Color c,
                             bool glow = false, bool block = false) =>
            VoxelFactory.Cube(t, new Vector3(x, y, z), new Vector3(sx, sy, sz), c, glow, false, false, "v").transform;

        // D6 de bolinhas
        static void PlDie(Transform t, Vector3 c, float s, Color body, Color pip, bool glow)
        {
            // The die body is one cube of side s centred on c, and pips are added on its faces.
            VoxelFactory.Cube(t, c, Vector3.one * s, body, false, false, false, "v");
            // q is the offset of a pip from the face center, pr is the pip's width and height on
            // the face, and d is its thickness.
            float q = s * 0.26f, pr = s * 0.17f, d = s * 0.05f;
            for (int f = 1; f <= 6; f++)
            {
                // Face f takes the f-th normal from PlDieN and gets f pips.
                var n = PlDieN[f - 1];
                Vector3 u, w;
                // u and w are two axes lying in the face plane, chosen from whichever axis the
                // normal mostly points along.
                if (Mathf.Abs(n.y) > 0.5f) { u = Vector3.right; w = Vector3.forward; }
                else if (Mathf.Abs(n.z) > 0.5f) { u = Vector3.right; w = Vector3.up; }
                else { u = Vector3.forward; w = Vector3.up; }
                // Each pip is thin (d) along the normal axis and pr wide on the other two.
                var s_ = new Vector3(Mathf.Abs(n.x) > 0.5f ? d : pr,
                                    Mathf.Abs(n.y) > 0.5f ? d : pr,
                                    Mathf.Abs(n.z) > 0.5f ? d : pr);
                // Pips sit just outside the face surface, s/2 plus 0.3·d from the center, so they
                // are not hidden inside the body.
                Vector3 pc = c + n * (s * 0.5f + d * 0.3f);
                // Odd faces get a center pip. Faces 2 and up add one diagonal pair, 4 and up add
                // the other diagonal, and 6 adds the middle pair. This gives 1 to 6 pips.
                if (f == 1 || f == 3 || f == 5) PlB(t, pc.x, pc.y, pc.z, s_.x, s_.y, s_.z, pip, glow);
                if (f >= 2) { PlB(t, (pc + (-u - w) * q).x, (pc + (-u - w) * q).y, (pc + (-u - w) * q).z, s_.x, s_.y, s_.z, pip, glow);
                              PlB(t, (pc + (u + w) * q).x, (pc + (u + w) * q).y, (pc + (u + w) * q).z, s_.x, s_.y, s_.z, pip, glow); }
                if (f >= 4) { PlB(t, (pc + (u - w) * q).x, (pc + (u - w) * q).y, (pc + (u - w) * q).z, s_.x, s_.y, s_.z, pip, glow);
                              PlB(t, (pc + (w - u) * q).x, (pc + (w - u) * q).y, (pc + (w - u) * q).z, s_.x, s_.y, s_.z, pip, glow); }
                if (f == 6) { PlB(t, (pc - u * q).x, (pc - u * q).y, (pc - u * q).z, s_.x, s_.y, s_.z, pip, glow);
                              PlB(t, (pc + u * q).x, (pc + u * q).y, (pc + u * q).z, s_.x, s_.y, s_.z, pip, glow); }
            }
        }

        // Bola oca de voxels; a cada 'every' blocos, um na segunda cor
        static void PlBall(Transform t, Vector3 c, float r, float cell, Color col, Color col2, int every, bool glow2)
        {
            // k is how many cells the radius spans, so the grid from −k to k covers the whole
            // sphere.
            int k = Mathf.CeilToInt(r / cell);
            int idx = 0;
            for (int x = -k; x <= k; x++) for (int y = -k; y <= k; y++) for (int z = -k; z <= k; z++)
                    {
                        var off = new Vector3(x, y, z) * cell;
                        float d = off.magnitude;
                        // Only cells whose distance falls between r − 1.15·cell and r are kept,
                        // which makes a one-cell-thick shell.
                        if (d > r || d < r - cell * 1.15f) continue;   // só a casca
                        idx++;
                        // idx counts kept cells. With every = 5, the 5th, 10th, and so on use
                        // col2. every ≤ 0 gives all col and avoids a modulo by zero.
                        bool g2 = every > 0 && idx % every == 0;
                        // Cubes are 2% larger than the cell so neighbours overlap and leave no
                        // seams.
                        VoxelFactory.Cube(t, c + off, Vector3.one * cell * 1.02f, g2 ? col2 : col, g2 && glow2, false, false, "v");
                    }
        }

        // Anel de blocos girado para o plano do item (plane 0 = XZ, 1 = XY)
        static void PlRing(Transform t, Vector3 c, float r, int count, float size, Color col, bool glow = true, int plane = 0)
        {
            for (int i = 0; i < count; i++)
            {
                // count blocks are spaced evenly around the circle. For example, count = 8 places
                // them 45° apart.
                float a = i / (float)count * Mathf.PI * 2;
                var d = plane == 0 ? new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) : new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
                var cube = VoxelFactory.Cube(t, c + d * r, Vector3.one * size, col, glow, false, false, "v");
                // Each cube is turned by its angle so it stays aligned along the ring. The turn is
                // about Y for plane 0 and about Z for plane 1.
                cube.transform.localRotation = plane == 0 ? Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0)
                                                          : Quaternion.Euler(0, 0, a * Mathf.Rad2Deg);
            }
        }

        // Caveira
        static void BuildSkull(Transform t)
        {
            var ivory = Hex("ece6d8"); var dark = Hex("1d1426"); var eye = Hex("b07aff");
            PlB(t, 0, 0.1f, 0, 0.9f, 0.75f, 0.8f, ivory);          // crânio
            PlB(t, 0, -0.38f, -0.05f, 0.6f, 0.25f, 0.6f, ivory);   // mandíbula
            PlB(t, -0.2f, 0.08f, -0.41f, 0.22f, 0.22f, 0.05f, dark);   // olho esquerdo
            PlB(t,  0.2f, 0.08f, -0.41f, 0.22f, 0.22f, 0.05f, dark);   // olho direito
            // The glowing pupils sit slightly in front of the dark sockets (z −0.43 against
            // −0.41), so they are visible.
            PlB(t, -0.2f, 0.08f, -0.43f, 0.1f, 0.1f, 0.04f, eye, true);
            PlB(t,  0.2f, 0.08f, -0.43f, 0.1f, 0.1f, 0.04f, eye, true);
            PlB(t, 0, -0.14f, -0.41f, 0.1f, 0.12f, 0.05f, dark);        // narina
            // Four teeth are spaced 0.12 apart, from x = −0.18 to 0.18.
            for (int i = 0; i < 4; i++) PlB(t, -0.18f + i * 0.12f, -0.4f, -0.36f, 0.07f, 0.12f, 0.05f, dark);  // dentes
        }

        // Gaiola de gelo
        static void BuildIceCage(Transform t)
        {
            var foot = Hex("bfefff"); var dome = Hex("6ab8e8"); var gleam = Hex("ffffff");
            // montantes
            for (int i = 0; i < 4; i++)
            {
                // i < 2 puts a post at x −0.75 and the rest at +0.75. Even i puts it at z −0.75
                // and odd i at +0.75, giving the four corners.
                float cx = i < 2 ? -0.75f : 0.75f, cz = i % 2 == 0 ? -0.75f : 0.75f;
                PlB(t, cx, 1.25f, cz, 0.22f, 2.5f, 0.22f, foot, true);
            }
            // travessas embaixo e em cima
            for (int h = 0; h < 2; h++)
            {
                // The rails sit at the bottom (0.08) and at 2.5, the top of the 2.5-tall posts
                // centred at 1.25.
                float yh = h == 0 ? 0.08f : 2.5f;
                PlB(t, 0, yh, -0.75f, 1.7f, 0.18f, 0.2f, foot, true);
                PlB(t, 0, yh,  0.75f, 1.7f, 0.18f, 0.2f, foot, true);
                PlB(t, -0.75f, yh, 0, 0.2f, 0.18f, 1.7f, foot, true);
                PlB(t,  0.75f, yh, 0, 0.2f, 0.18f, 1.7f, foot, true);
            }
            // cristais no topo
            for (int i = 0; i < 6; i++)
            {
                // Six crystals sit on a circle of radius 0.45 above the cage. Heights and colours
                // alternate, and odd ones glow.
                float ang = i / 6f * Mathf.PI * 2;
                // PlB returns the cube's transform so each crystal can be tilted 15° outward in
                // its own direction.
                PlB(t, Mathf.Cos(ang) * 0.45f, 2.75f + (i % 2) * 0.15f, Mathf.Sin(ang) * 0.45f,
                    0.14f, 0.5f + (i % 3) * 0.15f, 0.14f,
                    i % 2 == 0 ? dome : gleam, i % 2 != 0).localRotation =
                    Quaternion.Euler(Mathf.Cos(ang) * 15f, 0, Mathf.Sin(ang) * 15f);
            }
            // lâminas de gelo nas faces
            PlB(t, 0, 1.25f, -0.75f, 1.35f, 2.2f, 0.05f, new Color(0.75f, 0.92f, 1f));
            // Ice panels are only added on the −z face and the −x face, plus one gleam strip on
            // the front.
            PlB(t, -0.75f, 1.25f, 0, 0.05f, 2.2f, 1.35f, new Color(0.7f, 0.9f, 1f));
            PlB(t, -0.35f, 1.5f, -0.79f, 0.08f, 0.9f, 0.04f, gleam, true);   // brilho
        }
    }
}
