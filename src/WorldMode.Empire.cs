/*
 * Draws the guild empire-project screen: a catalog of giant buildings grouped by tier, a detail
 * panel with a rotating 3D preview, requirements and cost, and a second tab with stored and
 * already-placed projects. The preview is rebuilt on a separate stage only when the selected kind
 * or guild colours change, and is rendered into impRT at most once per frame. The project
 * inventory in impInv comes from a local text file when offline, or from server replies handled by
 * OnEmpireBpEvent, which also deducts gold and materials after a confirmed purchase.
 * ImpMyTerritory, ImpCanManage and ImpReqWhy decide where a building goes and what the requirement
 * lines show, and both tabs hand placement to StartImpPlacement.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex {
    // ===================== Projetos do império (construções gigantescas) =====================
    public partial class WorldMode
    {
        // ====================================================================================
        // Prévia 3D (RenderTexture de um cenário à parte)
        // ====================================================================================
        void UpdateImpPreview(int kind)
        {
            // Called on every update so impHolder, impCam and impStage exist before anything below
            // touches them.
            EnsureImpStage();
            Color cA, cB; Texture2D mat;
            ImpPreviewColors(out cA, out cB, out mat);
            // ms is a signature built from the kind, the guild colours and whether a material
            // texture exists, so the rebuild below runs only when one of these changes.
            int ms = kind * 7919 + (myGuild != null ? myGuild.colA ^ (myGuild.colB << 1) : 0)
                   + (mat != null ? 1 : 0);
            // The first call, a new selection or a colour change leads to a full rebuild.
            // Otherwise only the camera and rotation are updated.
            if (kind != impPrevKind || ms != impPrevSig)
            {
                impPrevKind = kind; impPrevSig = ms;
                // Children are walked from the last index down and destroyed, which clears the
                // previous model out of the holder.
                for (int i = impHolder.childCount - 1; i >= 0; i--) Destroy(impHolder.GetChild(i).gameObject);
                // Meshes made for the previous preview are destroyed one by one, because
                // destroying their GameObjects does not free Mesh assets created in code.
                foreach (var m in impPrevMeshes) if (m != null) Destroy(m);
                impPrevMeshes.Clear();
                ImpB b = new ImpB(cA, cB); b.drop = 1f;
                ImpModel(b, kind);
                // Dynamic parts with t == 1 are dropped from the builder before spawning, so they
                // never appear in the preview.
                b.dyn.RemoveAll(x => x.t == 1);
                // ImpMesh adds every mesh it creates to impPrevMeshes, which is how the next
                // rebuild finds and frees them.
                ImpMesh(impHolder, b, false, impPrevMeshes);
                ImpSpawnDyn(impHolder, b, mat);
            }
            // câmera: enquadra a construção inteira
            EmpireBp.Def d = EmpireBp.Get(kind);
            // Framing uses the larger half-extent doubled as width. For example, hw=10, hd=6 and
            // h=20 give w=20 and dist=max(23,25)+10=35, so the camera sits 35 back and
            // 8.4+11.2=19.6 up.
            float w = Mathf.Max(d.hw, d.hd) * 2f, h = d.h;
            float dist = Mathf.Max(w * 1.15f, h * 1.25f) + 10f;
            impCam.transform.localPosition = new Vector3(0f, h * 0.42f + dist * 0.32f, -dist);
            impCam.transform.LookAt(impStage.position + Vector3.up * h * GlBallR);
            // The far plane grows with distance so large buildings are not clipped: dist 35 gives
            // 165.
            impCam.farClipPlane = dist * 3f + 60f;
            // impDragX is -1 whenever the user is not dragging, and then the yaw advances by
            // unscaled time, so the turntable keeps turning even with time scale at zero.
            if (impDragX < 0f) impYaw += Time.unscaledDeltaTime * TunnelCeil;   // gira devagar sozinho
            impHolder.localRotation = Quaternion.Euler(0f, 200f + impYaw, 0f);
            // OnGUI can reach this more than once per frame. The frame-count guard keeps the
            // camera from rendering twice.
            if (impRenderFrame == Time.frameCount) return;
            impRenderFrame = Time.frameCount;
            // Fog is a global render setting. It is switched off only for this render and restored
            // in finally even if Render throws.
            bool fog = RenderSettings.fog; RenderSettings.fog = false;   // névoa atrapalha a prévia
            try { impCam.Render(); } finally { RenderSettings.fog = fog; }
        }

        // ====================================================================================
        // A tela: vitrine de projetos + inventário / construções erguidas
        // ====================================================================================
        void DrawImpShop()
        {
            // HomeFrame returns the content rect and reports the close button. Pressing it returns
            // before anything else is drawn this pass.
            Rect body = HomeFrame(1320, 790, ArchitectRole, "Teodoro Altamuro  •  construções gigantescas para o império da sua guilda",
                                  out bool closeBtn);
            if (closeBtn) return;
            Gui.Gold(new Rect(body.xMax - TravHubR, body.y - ExploreRadius, HeroRaidDrop, 28), Save.gold);

            // Switching tabs asks for the inventory without force. Online this is throttled inside
            // ImpAskInv, and offline it reads the file only once.
            if (Gui.PillTab(new Rect(body.x, body.y, 210, GlHalf), "Projetos", "crown", Gui.Accent, impTab == 0))
            {
                impTab = 0;
                ImpAskInv(false);
            }
            // invCount sums the quantities of all kinds, not the number of distinct kinds. The tab
            // label shows it only when it is above zero.
            int invCount = 0; foreach (var kv in impInv) invCount += kv.Value;
            if (Gui.PillTab(new Rect(body.x + SideBuildR, body.y, 300, GlHalf), "Inventário e erguidos" + (invCount > 0 ? "  (" + invCount + ")" : ""),
                            "chest", Gui.Accent, impTab == 1))
            {
                impTab = 1;
                ImpAskInv(false);
            }
            // This tab is drawn as never selected and acts as a button. It opens the contracts of
            // the guild's territory when that territory has an owner, and otherwise shows a toast.
            if (Gui.PillTab(new Rect(body.x + 530, body.y, CorruptNeed, GlHalf), "Contratos de NPCs", "quest",
                            C("e0a94a"), false))
            {
                int terr = ImpMyTerritory();
                if (terr >= 0 && WorldTerritories.Owner(terr) != null)
                    OpenTerrContracts(terr);
                else
                    Toast("Contratos", "só no território dominado pela sua guilda", C(""));
                // Returning right after the click means no tab content is drawn under it in this
                // pass.
                return;
            }
            // The top 48 pixels of the body are reserved for the tab row.
            Rect content = new Rect(body.x, body.y + 48, body.width, body.height - 48);
            if (impTab == 0) DrawImpCatalog(content);
            else DrawImpOwned(content);
        }

        void DrawImpCatalog(Rect body)
        {
            Event ev = Event.current;
            Rect left = new Rect(body.x, body.y, 380, body.height);
            Gui.GlassInset(left, TunnelCeil);
            float rowH = 50, y = 0;
            // Scroll height is three tier headers of 30 plus one row of rowH+4 per definition,
            // plus 10. This matches the list because each definition sits under exactly one tier.
            float tall = 3 * 30 + EmpireBp.Count * (rowH + 4) + 10;
            Rect view = new Rect(0, 0, left.width - AltarTopR, Mathf.Max(tall, left.height - 8));
            impScroll = GUI.BeginScrollView(new Rect(left.x + 4, left.y + 4, left.width - 8, left.height - 8), impScroll, view);
            y = 4;
            // Only tiers 1 to 3 are listed, so a definition with any other tier value never
            // appears in the catalog.
            for (int tier = 1; tier <= 3; tier++)
            {
                Gui.TextFit(new Rect(10, y + 4, view.width - GalHoldZ1, 22),
                            EmpireBp.TierName(tier).ToUpperInvariant() + (tier == 1 ? "  •  fundação" : tier == 2 ? "  •  com a Cidadela" : "  •  o auge do império"),
                            PHay, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleLeft, 1);
                y += 30;
                for (int i = 0; i < EmpireBp.Count; i++)
                {
                    EmpireBp.Def d = EmpireBp.All[i];
                    if (d.tier != tier) continue;
                    // A project's kind is CommDescMaxC plus its index in EmpireBp.All.
                    // DrawImpOwned uses the same mapping, so the order of All fixes the kind
                    // numbers.
                    int kind = CommDescMaxC + i;
                    Rect row = new Rect(6, y, view.width - 12, rowH);
                    bool sel = impSel == kind;
                    // Inside the scroll view, ev.mousePosition is in view coordinates, the same
                    // space as row.
                    bool hot = row.Contains(ev.mousePosition);
                    Gui.GlassRow(row, hot, sel, 12f);
                    // A null result means the requirements are met. Any text dims the icon and
                    // name and replaces the size line with that reason in red.
                    string why = ImpReqWhy(d, kind);
                    Rect ico = new Rect(row.x + 8, row.y + 8, TrSpeed, TrSpeed);
                    Gui.RoundRect(ico, new Color(1f, 0.82f, 0.4f, sel ? NarrOut : 0.15f), 9);
                    Gui.Glyph(new Rect(ico.x + 7, ico.y + 7, GalHoldZ1, GalHoldZ1), d.icon,
                              why == null ? new Color(1f, 0.88f, 0.55f) : new Color(1, 1, 1, 0.4f));
                    Gui.TextFit(new Rect(ico.xMax + 10, row.y + 5, row.width - DomeUp, 22), d.name, 15,
                                why == null ? Color.white : new Color(1, 1, 1, 0.6f), TextAnchor.MiddleLeft, 1);
                    Gui.TextFit(new Rect(ico.xMax + 10, row.y + 26, row.width - DomeUp, AltarTopR),
                                why ?? (Mathf.RoundToInt(d.hw * 2) + " x " + Mathf.RoundToInt(d.hd * 2) + " m  •  "
                                        + Mathf.RoundToInt(d.h) + " m de altura"), PTile,
                                why == null ? Gui.GlassSub : C(Gui.HexRed), TextAnchor.MiddleLeft, 0);
                    Gui.TextFit(new Rect(row.xMax - 112, row.y + 6, 104, GalHoldZ1), d.gold.ToString("N0"), 14,
                                new Color(1f, TrSitHeight, 0.4f), TextAnchor.MiddleRight, 1);
                    // The green count badge appears only when the guild already holds at least one
                    // copy of this project.
                    int have = ImpHave(kind);
                    if (have > 0)
                    {
                        Rect cnt = new Rect(row.xMax - CathGarden, row.y + 27, 50, AltarTopR);
                        Gui.RoundRect(cnt, new Color(0.4f, 0.9f, 0.5f, NarrOut), 9);
                        Gui.Text(cnt, "x" + have, 12, C(Gui.HexWhite), TextAnchor.MiddleCenter, 1);
                    }
                    // Clicking a row selects it and resets the yaw, so the preview starts from its
                    // base angle. Using the event keeps other controls from reacting to the same
                    // click.
                    if (hot && ev.type == EventType.MouseDown && ev.button == 0)
                    {
                        impSel = kind;
                        impYaw = 0;
                        Sfx.Play(Snd.Click, NarrIn, 1.15f);
                        ev.Use();
                    }
                    y += rowH + 4;
                }
            }
            GUI.EndScrollView();
            Rect right = new Rect(left.xMax + FarCell, body.y, body.xMax - left.xMax - FarCell, body.height);
            DrawImpDetail(right, impSel, true);
        }

        /// <summary>
        /// The shop flag decides whether the Buy button is drawn. Without it, the place button
        /// takes the full width.
        /// </summary>
        void DrawImpDetail(Rect right, int kind, bool shop)
        {
            Event ev = Event.current;
            EmpireBp.Def d = EmpireBp.Get(kind);
            // Returns when the kind has no definition, for example when nothing has been selected
            // yet.
            if (d == null) return;
            // palco 3D no topo
            Rect pw = new Rect(right.x, right.y, right.width, Mathf.Min(370, right.height * 0.5f));
            // The preview is refreshed only on Repaint, because OnGUI also runs for layout and
            // input events in the same frame.
            if (ev.type == EventType.Repaint) UpdateImpPreview(kind);
            Gui.RoundRect(new Rect(pw.x + 2, pw.y + 5, pw.width, pw.height), new Color(0, 0, 0, NarrOut), TunnelCeil);
            if (impRT != null && ev.type == EventType.Repaint) GUI.DrawTexture(pw, impRT, ScaleMode.ScaleAndCrop);
            Gui.RoundFrame(pw, new Color(1f, RiftClose, 0.5f, 0.5f), 1.4f, TunnelCeil);
            // A left press inside the preview starts a drag by storing the cursor x. A value of
            // zero or more in impDragX means a drag is active.
            if (ev.type == EventType.MouseDown && ev.button == 0 && pw.Contains(ev.mousePosition)) { impDragX = ev.mousePosition.x; ev.Use(); }
            if (impDragX >= 0 && ev.type == EventType.MouseDrag)
            {
                // Dragging 10 pixels to the right lowers the yaw by 6 degrees, and the stored x
                // moves along so each event applies only its own movement.
                impYaw -= (ev.mousePosition.x - impDragX) * 0.6f;
                impDragX = ev.mousePosition.x;
                ev.Use();
            }
            // rawType is checked as well, so a release that arrives with a different current type
            // still ends the drag.
            if (impDragX >= 0 && (ev.type == EventType.MouseUp || ev.rawType == EventType.MouseUp)) impDragX = -1;
            Gui.DragRotateHint(new Vector2(pw.xMax - CorruptDonutOuter, pw.yMax - 30), 0.6f);
            // selo do nível e nome sobre o palco
            Rect seal = new Rect(pw.x + TunnelCeil, pw.y + 12, 120, 26);
            Gui.RoundRect(seal, new Color(0.05f, 0.06f, 0.12f, 0.75f), 13);
            Gui.Text(seal, EmpireBp.TierName(d.tier), PHay, new Color(1f, TrSitHeight, 0.5f), TextAnchor.MiddleCenter, 1);
            Gui.Text(new Rect(pw.x + FarCell, pw.yMax - 62, pw.width - 32, TrSpeed), d.name, FounderTitle, Color.white, TextAnchor.MiddleLeft, 2);
            Gui.Text(new Rect(pw.x + FarCell, pw.yMax - 32, pw.width - 32, 22),
                     Mathf.RoundToInt(d.hw * 2) + " x " + Mathf.RoundToInt(d.hd * 2) + " m  •  " + Mathf.RoundToInt(d.h) + " m de altura"
                     + (d.chain ? "  •  encaixa lado a lado" : "") + (d.coast ? "  •  na beira da água" : ""),
                     14, new Color(1, 1, 1, RiftClose), TextAnchor.MiddleLeft, 2);
            float py = pw.yMax + 12;
            // descrição
            float dh = Gui.Para(new Rect(right.x + 4, py, right.width - 8, 60), d.desc, 14, Gui.GlassSub);
            // The requirement block starts at least CorruptDonutOuter below the description, even
            // when the paragraph is shorter.
            py += Mathf.Max(CorruptDonutOuter, dh) + 8;
            // === requisitos à esquerda, custo à direita ===
            Rect reqRect = new Rect(right.x, py, right.width * 0.5f - 8, right.yMax - py);
            Rect costRect = new Rect(right.x + right.width * 0.5f + 8, py, right.width * 0.5f - 8, right.yMax - py);
            Gui.TextFit(new Rect(reqRect.x, reqRect.y, reqRect.width, GalHoldZ1), "REQUISITOS", PHay, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleLeft, 1);
            float ry = reqRect.y + SvmFogCell;
            // The guild level counts as 0 when GExt is null.
            int lvl = GExt != null ? GExt.level : 0;
            bool online = WorldNet.Online;
            // btv is the loaded view of the guild's territory. It is null when that plot is not
            // loaded, and the key becomes "ter:-1" when there is no territory.
            BuildView btv = ViewByKey("ter:" + ImpMyTerritory());
            // When offline or GM, this line always shows as met. Otherwise it compares the guild
            // level with d.guildLv.
            ImpReqLine(new Rect(reqRect.x, ry, reqRect.width, 22), !online || WorldNet.IsGM || lvl >= d.guildLv,
                       "Guilda nível " + d.guildLv + (online && myGuild != null ? "  (a sua: " + lvl + ")" : ""));
            ry += SvmFogCell;
            // A prerequisite building line is added only when d.need is 0 or more, and ry advances
            // only in that case.
            if (d.need >= 0)
                ImpReqLine(new Rect(reqRect.x, ry, reqRect.width, 22),
                           !online || WorldNet.IsGM || (btv != null && EmpireBp.CountKind(btv.plot.objs, d.need, 0) > 0),
                           EmpireBp.Name(d.need) + " erguido(a) no território");
            if (d.need >= 0) ry += SvmFogCell;
            // Only the yes/no result of ImpCanManage is used here. Its reason text is discarded.
            ImpReqLine(new Rect(reqRect.x, ry, reqRect.width, 22), ImpCanManage(out _), "Cargo com a permissão do estandarte");
            ry += SvmFogCell;
            // done counts placed buildings of this kind through EmpireBp.CountKind. With no loaded
            // view it stays 0, so the limit line shows as met.
            int done = btv != null ? EmpireBp.CountKind(btv.plot.objs, kind, 0) : 0;
            ImpReqLine(new Rect(reqRect.x, ry, reqRect.width, 22), done < d.max,
                       "Até " + d.max + " por território" + (btv != null ? "  (erguidos: " + done + ")" : ""));
            // custo
            Gui.TextFit(new Rect(costRect.x, costRect.y, costRect.width, GalHoldZ1), "CUSTO", PHay, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleLeft, 1);
            float cy = costRect.y + SvmFogCell;
            Gui.Gold(new Rect(costRect.x, cy, 200, SvmFogCell), d.gold, 16, TextAnchor.UpperLeft);
            Rect have0 = new Rect(costRect.x + EgShowR, cy, costRect.width - EgShowR, SvmFogCell);
            // The shortfall text is drawn only when gold is below the cost. Otherwise the text is
            // empty.
            Gui.Text(have0, Save.gold < d.gold ? "faltam " + (d.gold - Save.gold).ToString("N0") : "",
                     12, C(Gui.HexRed), TextAnchor.MiddleLeft, 1);
            cy += 28;
            // mats holds pairs of material index and quantity, and a trailing unpaired entry is
            // skipped. For example, {3,20,7,5} asks for 20 of material 3 and 5 of material 7.
            for (int k = 0; k + 1 < d.mats.Length; k += 2)
            {
                int mt = d.mats[k], need = d.mats[k + 1], have = Save.mats[mt];
                Color mc = Materials.Colors[mt];
                Gui.RoundRect(new Rect(costRect.x, cy + 5, 12, 12), mc, 3);
                Gui.TextFit(new Rect(costRect.x + GalHoldZ1, cy, costRect.width - TravSpawnMin, 22), Materials.Names[mt], PHay, Color.white, TextAnchor.MiddleLeft, 0);
                Gui.Text(new Rect(costRect.xMax - 100, cy, RnSpacing, 22), have + " / " + need, PHay,
                         have >= need ? C(Gui.HexGreen) : C(Gui.HexRed), TextAnchor.MiddleRight, 1);
                cy += 22;
            }
            // rodapé: nº que o império já tem no inventário + compra/erguer
            float by = right.yMax - 50;
            int invN = ImpHave(kind);
            Gui.TextFit(new Rect(right.x, by - 26, right.width, GalHoldZ1),
                        "No inventário de projetos da guilda: " + invN, PHay,
                        invN > 0 ? C(Gui.HexGreen) : Gui.GlassHint,
                        TextAnchor.MiddleLeft, 0);
            float halfW = (right.width - 12) / 2;
            // Buying needs the permission, no blocking requirement and, unless GM, enough gold and
            // materials. Here canBuy only sets the button colour, and the click calls ImpBuy
            // either way.
            bool canBuy = ImpCanManage(out _) && ImpReqWhy(d, kind) == null
                          && (WorldNet.IsGM || Crafting.Has(Save, d.mats, d.gold));
            // While impBuyPending equals this kind, the label shows "Comprando..." until
            // OnEmpireBpEvent clears it.
            if (shop && Gui.Button(new Rect(right.x, by, halfW, CorruptCrossL),
                                   impBuyPending == kind ? "Comprando..." : "Comprar projeto",
                                   canBuy ? C("e0a94a") : new Color(NarrIn, NarrIn, 0.5f), PCrystal, false))
                ImpBuy(kind);
            // Placing is offered when the guild holds at least one copy, or always for a GM.
            bool canPlace = invN > 0 || WorldNet.IsGM;
            if (Gui.Button(new Rect(shop ? right.x + halfW + 12 : right.x, by, shop ? halfW : right.width, CorruptCrossL),
                           "Erguer no território", canPlace ? C("5ab86a") : new Color(NarrIn, NarrIn, 0.5f), PCrystal, false))
            {
                // Without a stored copy it shows a toast and returns, which skips the rest of this
                // detail pass.
                if (!canPlace) { Toast("Projetos do Império", "compre o projeto primeiro", C("")); return; }
                // An id of 0 starts a new placement. DrawImpOwned passes the real object id
                // instead to move a placed building.
                StartImpPlacement(kind, 0);
            }
        }

        /// <summary>
        /// Draws one requirement row: a green star when ok is true, a red lock and dimmed text when
        /// it is false.
        /// </summary>
        void ImpReqLine(Rect r, bool ok, string text)
        {
            Color c = ok ? C("8ae06a") : C(Gui.HexRed);
            Gui.RoundRect(new Rect(r.x, r.y + 3, FarCell, FarCell), new Color(c.r, c.g, c.b, AltarStepRise), 8);
            Gui.Glyph(new Rect(r.x + 3, r.y + 6, 10, 10), ok ? "star" : "lock", c);
            Gui.TextFit(new Rect(r.x + SvmFogCell, r.y, r.width - SvmFogCell, r.height), text, PHay, ok ? Color.white : new Color(1, 1, 1, RollTime), TextAnchor.MiddleLeft, 0);
        }

        // lista à esquerda (inventário), ações à direita (erguidas + recolher / mudar de lugar)
        void DrawImpOwned(Rect body)
        {
            // The inventory list takes 46% of the width, and the placed-building list fills the
            // rest after a FarCell gap.
            Rect left = new Rect(body.x, body.y, body.width * 0.46f, body.height);
            Rect gap = new Rect(left.xMax + FarCell, body.y, body.xMax - left.xMax - FarCell, body.height);

            Gui.TextFit(new Rect(left.x, left.y, left.width, 22), "INVENTÁRIO DE PROJETOS DA GUILDA", 14, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleLeft, 1);
            Gui.TextFit(new Rect(left.x, left.y + 22, left.width, AltarTopR), WorldNet.Online ? "guardado no servidor: qualquer cargo com a permissão do estandarte ergue" : "offline: guardado neste computador", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            float y = left.y + 48;
            int n = 0;
            // Kinds are listed in catalog order, and kinds with a stored count of zero are
            // skipped.
            for (int i = 0; i < EmpireBp.Count; i++)
            {
                int kind = CommDescMaxC + i;
                int c = ImpHave(kind);
                if (c <= 0) continue;
                EmpireBp.Def d = EmpireBp.All[i];
                Rect row = new Rect(left.x, y, left.width, CathGarden);
                HomeCard(row, Gui.Accent);
                Gui.Glyph(new Rect(row.x + TunnelCeil, row.y + 15, 28, 28), d.icon, new Color(1f, TrSitHeight, 0.5f));
                Gui.TextFit(new Rect(row.x + 54, row.y + 8, row.width - 210, 22), d.name + "  x" + c, 16, Color.white, TextAnchor.MiddleLeft, 1);
                Gui.TextFit(new Rect(row.x + 54, row.y + 30, row.width - 210, AltarTopR),
                            Mathf.RoundToInt(d.hw * 2) + " x " + Mathf.RoundToInt(d.hd * 2) + " m  •  " + EmpireBp.TierName(d.tier), 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                if (Gui.Button(new Rect(row.xMax - EgShowR, row.y + 10, 138, LairRSafe), "Erguer", C("5ab86a"), 15, false))
                    StartImpPlacement(kind, 0);
                y += 64;
                n++;
                // There is no scrolling here. The loop stops once the next row would pass 60
                // pixels above the bottom, so later kinds are not drawn.
                if (y > left.yMax - 60) break;
            }
            // The empty message appears only when no kind has a positive count.
            if (n == 0) Gui.Para(new Rect(left.x, y, left.width, EgAnimR),
                                 "Nenhum projeto guardado. Compre na aba Projetos: eles ficam aqui até serem erguidos no território da guilda.",
                                 14, Gui.GlassSub);

            Gui.TextFit(new Rect(gap.x, gap.y, gap.width, 22), "ERGUIDOS NO TERRITÓRIO", 14, new Color(1f, RiftClose, 0.5f), TextAnchor.MiddleLeft, 1);
            int terr = ImpMyTerritory();
            Territory t = WorldTerritories.Get(terr);
            BuildView v = terr >= 0 ? ViewByKey("ter:" + terr) : null;
            Gui.TextFit(new Rect(gap.x, gap.y + 22, gap.width, AltarTopR), t != null ? t.name : "sua guilda ainda não tem território", 12, Gui.GlassHint, TextAnchor.MiddleLeft, 0);
            // The placed list needs the territory view loaded and ready. Otherwise it shows where
            // to go, or how to win a territory, and returns.
            if (v == null || !v.ready)
            {
                Gui.Para(new Rect(gap.x, gap.y + 52, gap.width, EgAnimR),
                         t != null ? "Vá até " + t.name + " para ver, mudar de lugar e recolher os projetos erguidos." : "Conquiste um território fincando o estandarte da guilda (18h às 23h).",
                         14, Gui.GlassSub);
                return;
            }
            Rect list = new Rect(gap.x, gap.y + 48, gap.width, gap.height - 48);
            int have = 0;
            // Placed projects are counted first, so the scroll view can be sized at 62 pixels per
            // row.
            foreach (BuildObj o in v.plot.objs) if (EmpireBp.IsKind(o.kind)) have++;
            Rect view = new Rect(0, 0, list.width - AltarTopR, Mathf.Max(list.height - 4, have * 62));
            impScroll2 = GUI.BeginScrollView(list, impScroll2, view);
            float oy = 0;
            // Without a player, distances are measured from the world origin.
            Vector3 me = player != null ? player.transform.position : Vector3.zero;
            foreach (BuildObj o in v.plot.objs)
            {
                if (!EmpireBp.IsKind(o.kind)) continue;
                EmpireBp.Def d = EmpireBp.Get(o.kind);
                // World position is the plot origin plus the offsets that BuildCore decodes from
                // the packed pos.
                Vector3 wp = v.origin + new Vector3(BuildCore.OX(o.pos), BuildCore.OY(o.pos), BuildCore.OZ(o.pos));
                Rect row = new Rect(0, oy, view.width, 56);
                HomeCard(row, Gui.Accent);
                Gui.Glyph(new Rect(row.x + 12, row.y + TunnelCeil, 26, 26), d.icon, new Color(1f, TrSitHeight, 0.5f));
                Gui.TextFit(new Rect(row.x + 48, row.y + 6, row.width - 300, 22), d.name, 15, Color.white, TextAnchor.MiddleLeft, 1);
                // The distance shown goes through Combat.Flat, and the turn angle is o.rot times
                // LegendLevel, in degrees.
                Gui.TextFit(new Rect(row.x + 48, row.y + 28, row.width - 300, AltarTopR),
                            Mathf.RoundToInt(Combat.Flat(wp - me).magnitude) + " m de você  •  giro " + (o.rot * LegendLevel) + "°", 12, Gui.GlassSub, TextAnchor.MiddleLeft, 0);
                // The id, kind and view are copied into fresh locals, so the lambdas below capture
                // this row's values and not the loop variable.
                int oid = o.id; int kk = o.kind; BuildView vv = v;
                if (Gui.Button(new Rect(row.xMax - 250, row.y + 9, 120, LairRSafe), "Mudar de lugar", C(""), PHay, false))
                    StartImpPlacement(kk, oid);
                if (Gui.Button(new Rect(row.xMax - 124, row.y + 9, 116, LairRSafe), "Recolher", C("e07a5a"), PHay, false))
                {
                    Dialog dlg = new Dialog { title = "Recolher " + d.name + "?", color = C(Gui.HexRed) };
                    dlg.text = "A construção some do território e o projeto volta para o inventário da guilda (dá para erguer de novo depois, sem pagar).";
                    // Confirming clears the dialog first, then calls ImpRecall for this object.
                    // Cancelling only closes it.
                    dlg.Add("Recolher", () => { dialog = null; ImpRecall(vv, oid); });
                    dlg.Add("Cancelar", Close);
                    dialog = dlg;
                }
                oy += 62;
            }
            GUI.EndScrollView();
            // The empty message is drawn over the list area after the scroll view closes, when no
            // placed project was found.
            if (have == 0) Gui.Para(new Rect(list.x, list.y + 4, list.width, 60), "Nenhum projeto erguido ainda.", 14, Gui.GlassSub);
        }
    }

    // ===================== Projetos do império: inventário, servidor e permissões =====================
    public partial class WorldMode
    {
        // inventário de projetos da guilda: kind -> qtd
        readonly System.Collections.Generic.Dictionary<int, int> impInv = new System.Collections.Generic.Dictionary<int, int>();
        /// <summary>
        /// Starting far in the past keeps the first server request from being throttled.
        /// </summary>
        float impInvAskT = -999;
        /// <summary>
        /// True while impInv holds the local file's data. It is cleared whenever a server request
        /// goes out, so going offline reloads the file.
        /// </summary>
        bool impInvLocalLoaded;
        /// <summary>
        /// -1 means no purchase is waiting for a server reply. Otherwise it holds the kind being
        /// bought.
        /// </summary>
        int impBuyPending = -1;

        /// <summary>
        /// A kind missing from the dictionary counts as zero.
        /// </summary>
        int ImpHave(int kind) { return impInv.TryGetValue(kind, out int q) ? q : 0; }

        // sem servidor: inventário guardado neste computador
        static string ImpLocalPath()
        {
            // One file per save slot, inside a "construcao" folder under persistentDataPath.
            return System.IO.Path.Combine(Application.persistentDataPath, "construcao",
                "s" + WorldSave.Slot + "_projetos_imperio.txt");
        }
        void ImpLoadLocal()
        {
            // The flag is set before reading, so a failed read is not retried on every call. The
            // dictionary is cleared first, so a missing file leaves an empty inventory.
            impInvLocalLoaded = true;
            impInv.Clear();
            try
            {
                string p = ImpLocalPath();
                // Any read or parse exception is logged, and impInv keeps whatever was parsed
                // before the failure.
                if (File.Exists(p)) EmpireBp.ParseInv(File.ReadAllText(p), impInv);
            }
            catch (System.Exception e) { Debug.LogException(e); }
        }
        void ImpSaveLocal()
        {
            try
            {
                string p = ImpLocalPath();
                // CreateDirectory makes the folder when it is missing and does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                File.WriteAllText(p, EmpireBp.InvText(impInv));
            }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        // pede o inventário do servidor (e relê o arquivo deste computador se não há servidor)
        void ImpAskInv(bool force = false)
        {
            // With no connection or no WorldNet instance, the local file is read once, or again
            // when force is true.
            if (!WorldNet.Online || WorldNet.I == null)
            {
                if (!impInvLocalLoaded || force) ImpLoadLocal();
                return;
            }
            impInvLocalLoaded = false;
            // Online requests are throttled to one per 4 seconds unless forced. After a request at
            // t=10, a call at 12 is skipped and one at 14.1 is sent.
            if (!force && Time.unscaledTime - impInvAskT < 4f) return;
            impInvAskT = Time.unscaledTime;
            // A missing territory (-1) is clamped to 0 before it is written into the request.
            int id = Mathf.Max(0, ImpMyTerritory());
            WorldNet.I.SendSocial(136, w => { w.Write(id); w.Write((byte)250); w.Write((byte)0); });
        }

        /// <summary>
        /// Event kind 5 carries inventory text, which is parsed into impInv. Every other kind is
        /// handled as a purchase confirmation.
        /// </summary>
        void OnEmpireBpEvent(int kind, int id, string text)
        {
            if (kind == 5) { EmpireBp.ParseInv(text, impInv); return; }
            // The pending kind is read and then reset, so the Buy button label goes back to
            // normal.
            int was = impBuyPending;
            impBuyPending = -1;
            EmpireBp.Def choice = EmpireBp.Get(was);
            // Gold and materials are deducted locally only when a pending purchase is known and
            // the player is not GM. Each value is clamped at zero, so gold 500 against a cost of
            // 800 ends at 0, and the result is saved.
            if (choice != null && !WorldNet.IsGM)
            {
                Save.gold = Mathf.Max(0, Save.gold - choice.gold);
                for (int k = 0; k + 1 < choice.mats.Length; k += 2)
                    Save.mats[choice.mats[k]] = Mathf.Max(0, Save.mats[choice.mats[k]] - choice.mats[k + 1]);
                WorldSave.Save();
            }
            Sfx.Play(Snd.Coin, 0.8f, 0.9f);
            Sfx.Play(Snd.Gong, 0.5f, 1.2f);
            Fx.Banner("PROJETO COMPRADO!", text, Gui.Accent, RuneTrigger);
        }

        // território onde a construção vai nascer: o da guilda (ou o em que o GM está)
        int ImpMyTerritory()
        {
            // Offline, the building goes to the territory the player is currently in.
            if (!WorldNet.Online) return terrHere;
            // Online, the first territory in index order that the player's guild owns is used.
            for (int i = 0; i < WorldTerritories.Count; i++) if (MyGuildOwns(i)) return i;
            // A GM with no owned territory falls back to the current one. Anyone else gets -1.
            return WorldNet.IsGM ? terrHere : -1;
        }
        // permissão: um cargo com a permissão do estandarte
        bool ImpCanManage(out string why)
        {
            why = null;
            // The checks run in a fixed order, and only the first failing one sets why. Offline or
            // GM always passes.
            if (!WorldNet.Online || WorldNet.IsGM) return true;
            if (myGuild == null) { why = "você precisa estar numa guilda"; return false; }
            if (ImpMyTerritory() < 0) { why = "sua guilda ainda não tem território"; return false; }
            if (!GuildCan(ExploreCell)) { why = "só cargos com a permissão do estandarte (Mestre e Comandante)"; return false; }
            return true;
        }
        // por que não dá ainda (nível da guilda, prédio pré-requisito...)
        string ImpReqWhy(EmpireBp.Def d, int kind)
        {
            // GM or offline never has a blocking reason, which keeps the catalog fully lit.
            if (WorldNet.IsGM || !WorldNet.Online) return null;
            // Here a null GExt counts as level 1, while the requirement line in the detail panel
            // treats it as 0.
            if ((GExt != null ? GExt.level : 1) < d.guildLv) return "a guilda precisa do nível " + d.guildLv;
            if (d.need >= 0)
            {
                BuildView v = ViewByKey("ter:" + ImpMyTerritory());
                // When the territory view is not loaded, the prerequisite is not checked and no
                // reason is returned.
                if (v != null && EmpireBp.CountKind(v.plot.objs, d.need, 0) == 0)
                    return "precisa de " + EmpireBp.Name(d.need) + " erguido(a) no território";
            }
            return null;
        }
    }
}
