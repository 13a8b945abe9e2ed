/*
 * Draws the build-mode HUD: the crosshair and nine-slot hotbar, the hint bar shown in a build area
 * while building is off, and the full-screen build inventory with tabs, item cards and its own
 * copy of the slot bar. DrawBuildModeBar is the per-frame entry. It runs DrawBuildModeBarCore
 * inside a guard, and the core picks inventory, hotbar or hint from bmInvOpen, BmOn and
 * InBuildArea. Each slot code in Save.buildBar is split by BuildTools.SlotType and SlotId, and
 * SlotIcon, SlotName and SlotCount switch on the same type numbers, so a new type must be added to
 * all three. The selected slot index bmSel is shared by both bars, and every slot change clears
 * bmGhostSig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
    /// <summary>
    /// Draws a decoration icon into the largest square centred in r, so an 80x60 rect gets a 60x60
    /// square shifted 10 px right. The cache key joins type and variant, so type 3 variant 2 uses
    /// "dk3_2" and each pair keeps its own texture. Variant colours take vr&amp;7, the low three
    /// bits.
    /// </summary>
    static void IsoDeco(Rect r, int type, int vr, float alpha=1f)
    {
        DecoType t=DecoDefs.Get(type); if(t==null) return;
        int v=vr; // um ícone (cache) por variante
        string key="dk"+type+"_"+v;
        Texture2D ic=BagIcons.Get(key, tr=>DecoCubes(tr,type,v,1f), IconAngle);
        float d=Mathf.Min(r.width,r.height);
        Rect dr=new Rect(r.center.x-d/2,r.center.y-d/2,d,d);
        // Categories 12 and 14 get a glow 1.3 times the square, drawn first so it sits behind the
        // texture.
        if(t.cat==12||t.cat==14){Color gg=t.VarColor(vr&7); Gui.RadialGlow(new Rect(dr.x-d*0.15f,dr.y-d*0.15f,d*1.3f,d*1.3f),new Color(gg.r,gg.g,gg.b,0.18f*alpha));}
        // With no texture it draws a small rounded square in the variant colour and returns before
        // GUI.color is touched.
        if(ic==null){Color cc=t.VarColor(vr&7); Gui.RoundRect(new Rect(dr.x+d*NarrOut,dr.y+d*NarrOut,d*0.4f,d*0.4f),new Color(cc.r,cc.g,cc.b,0.6f*alpha),d*0.08f);return;}
        // GUI.color carries the alpha fade and is put back afterwards, so later GUI draws are not
        // faded too.
        Color prev=GUI.color; GUI.color=new Color(1f,1f,1f,alpha);
        GUI.DrawTexture(dr,ic,ScaleMode.ScaleToFit,true);
        GUI.color=prev;
    }
    /// <summary>
    /// Builds the in-hand model of a decoration under a pivot offset from pv. The scale divides by
    /// the larger of its variant-0 height and its depth, so tall or deep pieces shrink to the same
    /// size; an unknown type uses scale 1.
    /// </summary>
    static void DecoHeld(Transform pv, int type)
    {
        Transform h=VoxelFactory.Pivot(pv,new Vector3(0f,-0.12f,0.20f),"Peca");
        DecoType t=DecoDefs.Get(type);
        float scale=t!=null?Mathf.Max(t.Height(0),t.depth):1f;
        DecoCubes(h,type,0,NarrOut/scale); // o formato real, vestido pela própria peça
    }

    // Abre a mochila de obras na aba pedida.
    void OpenBuildInv(int tab)
    {
        // Outside a build area it only shows a toast and beeps; no inventory state changes.
        if(!InBuildArea){ Toast("Mochila de obras","só abre nas áreas de construção: na Ilha do Lar e nas zonas de império (G para construir)", C("")); Sfx.Play(Snd.Beep,0.4f,0.9f); return; }
        // Opening closes any dialog and home UI, clamps the tab into BmInvTabs (tab 9 with six
        // tabs becomes 5) and resets the scroll.
        dialog=null; homeUi=0; bmInvTab=Mathf.Clamp(tab,0,BmInvTabs.Length-1); bmInvScroll=Vector2.zero; bmInvOpen=true; EnsureBuildBar(); Sfx.Play(Snd.Click,0.5f,1.15f);
    }

    // ===================== HUD do modo construção =====================
    void DrawBuildModeBar()
    {
        // Any failure closes the inventory so a failing panel stops being drawn. ExitGUIException
        // is rethrown because Unity's IMGUI uses it to abort a GUI pass, and warnings are limited
        // to one every two seconds through bmGuiErrT.
        try { DrawBuildModeBarCore(); }
        catch(Exception e){ if(e is ExitGUIException)throw; bmInvOpen=false;
            if(Time.unscaledTime-bmGuiErrT>2f){ bmGuiErrT=Time.unscaledTime; Debug.LogWarning("[Draziland] interface da construção: "+e); } }
        // Kept outside the try so the crosshair still draws when the HUD throws.
        if(AreaFP && !LockedBase) FpAreaCrosshair();
    }

    void DrawBuildModeBarCore()
    {
        // An inventory left open after the player walks out of the area closes itself with a
        // toast.
        if(bmInvOpen){ if(!InBuildArea){ bmInvOpen=false; Toast("Mochila de obras","fechada: você saiu da área de construção", C("")); } else DrawBuildInventory(); }
        if(BmOn && !bmInvOpen) DrawBuildHotbar();
        else if(!BmOn)
        {
            // With building off, bmUi is reset to an empty rect, the value DrawBuildHotbar
            // otherwise fills with the hotbar's screen area.
            bmUi=new Rect();
            // The hint needs an unlocked base, a build area and a living player.
            if(!LockedBase && InBuildArea && player!=null && player.IsAlive) DrawBuildAreaHint();
        }
    }

    // na área de construção, com o modo construção desligado, a barra de obras fica
    // escondida, mas a dica continua: clique abre a mochila na primeira aba.
    void DrawBuildAreaHint()
    {
        Rect r=new Rect(Gui.W/2f-210f,Gui.H-214f,LumberRegrow,30f);
        bool hov=r.Contains(Event.current.mousePosition);
        Gui.RoundRect(r,new Color(0.05f,0.06f,0.1f,hov?RiftClose:0.6f),15f);
        Gui.RoundFrame(r,new Color(BmInvCol.r,BmInvCol.g,BmInvCol.b,hov?0.8f:0.35f),1f,15f);
        Gui.Glyph(new Rect(r.x+12f,r.y+7f,FarCell,FarCell),"hammer",BmInvCol);
        Gui.Text(new Rect(r.x+TrSpeed,r.y,r.width-CorruptDonutOuter,r.height),"Área de construção  •  G: construir  •  clique: mochila de obras",PHay,Color.white,TextAnchor.MiddleLeft,1);
        // The click is consumed so no other control reacts to it, and the inventory opens on tab
        // 0.
        if(hov && Event.current.type==EventType.MouseDown && Event.current.button==0){ Event.current.Use(); OpenBuildInv(0); }
    }

    // desenha o ícone de um slot (bloco ou decoração, ferramenta, objeto, projeto ou semente)
    void SlotIcon(Rect r, int slot, float alpha=1f)
    {
        // Type 1 is a block or decoration, 2 a tool texture, 3 an object, 4 a blueprint and 5 a
        // seed; any other type draws nothing.
        int t=BuildTools.SlotType(slot), id=BuildTools.SlotId(slot);
        switch(t)
        {
            case 1:
                // Decorations are stored as block ids, so they are checked before the plain block
                // icon.
                if(BlockDefs.IsDeco(id)){ IsoDeco(r,id,BmDecoVar(id),alpha); break; }
                IsoBlock(new Rect(r.x+r.width*0.10f,r.y+r.height*0.06f,r.width*0.80f,r.height*0.88f),id,alpha); break;
            case 2:
                Color prev=GUI.color; GUI.color=new Color(1,1,1,alpha);
                GUI.DrawTexture(r,BuildTools.Icon(id),ScaleMode.ScaleToFit,true);
                GUI.color=prev; break;
            case 3:
                DrawIcon(r,ObjIcon(id),"house",BmInvCol,alpha); break;
            case 4:
            {
                Texture2D bi=BpIcon(id);
                // The rendered blueprint preview is preferred, with a map badge in the corner;
                // BpIcon returns null for an index out of range.
                if(bi!=null){ Color prev2=GUI.color; GUI.color=new Color(1,1,1,alpha); GUI.DrawTexture(r,bi,ScaleMode.ScaleToFit,true); GUI.color=prev2;
                    Gui.Glyph(new Rect(r.x,r.y,r.width*HouseFloorY,r.height*HouseFloorY),"map",new Color(1f,0.9f,0.6f,alpha)); break; }
                // Fallback: the id is clamped (-1 becomes blueprint 0), and the block type of its
                // first voxel is shown.
                var bp=BuildBlueprints.All[Mathf.Clamp(id,0,BuildBlueprints.All.Count-1)];
                IsoBlock(new Rect(r.x+r.width*0.18f,r.y+r.height*0.22f,r.width*0.64f,r.height*RollTime),BuildCore.VType(bp.v[0]),alpha);
                Gui.Glyph(new Rect(r.x,r.y,r.width*0.42f,r.height*0.42f),"map",new Color(1f,0.9f,0.6f,alpha));
                break;
            }
            case 5:
                // Seed ids are clamped to 0–7 for both the picture and the colour.
                DrawIcon(r,PantryIcon(Mathf.Clamp(id,0,7)),"leaf",HomeFarm.Colors[Mathf.Clamp(id,0,7)],alpha);
                break;
        }
    }

    // ícone de um projeto do catálogo: a construção como ficará
    // blocos cheios cercados por todos os lados ficam fora do ícone
    static Texture2D BpIcon(int i)
    {
        // Renders a blueprint as it will look once built. The key holds the index, voxel count and
        // name hash, so a changed blueprint at the same index gets a fresh icon.
        var all=BuildBlueprints.All; if(i<0||i>=all.Count) return null;
        var bp=all[i];
        string key="hbp"+i+"_"+bp.Count+"_"+bp.name.GetHashCode();
        return BagIcons.Get(key, tr=>{
            // occ holds the positions of full, non-decoration voxels, used both to cull hidden
            // cubes and to choose top colours.
            var occ=new HashSet<long>();
            for(int k=0;k<bp.Count;k++) if(BuildCore.VShape(bp.v[k])==0 && !BlockDefs.IsDeco(BuildCore.VType(bp.v[k]))) occ.Add(VoxelKey(bp.dx[k],bp.dyh[k],bp.dz[k]));
            // The bounding-box centre adds 1 because a cell spans x to x+1; minX 0 and maxX 3 give
            // cx 2.
            float cx=(bp.minX+bp.maxX+1)*0.5f, cz=(bp.minZ+bp.maxZ+1)*0.5f;
            for(int k=0;k<bp.Count;k++){
                int x=bp.dx[k], h=bp.dyh[k], z=bp.dz[k], typ=BuildCore.VType(bp.v[k]), shp=BuildCore.VShape(bp.v[k]);
                var ddef=BlockDefs.Get(typ); if(ddef==null) continue;
                if(BlockDefs.IsDeco(typ)){
                    // Multi-part decorations contribute only part 0.
                    if(DecoDefs.Part(bp.v[k])!=0) continue; // só a peça principal da decoração entra no ícone
                    var baseD=new Vector3(x-cx, h*0.5f, z-cz);
                    foreach(var b in DecoBoxes(typ,DecoDefs.Var(bp.v[k]),BuildCore.VRot(bp.v[k]),false)){
                        // Boxes under 0.15 in every dimension are skipped as too small to see at
                        // icon size.
                        var sz=b.b-b.a; if(Mathf.Max(sz.x,Mathf.Max(sz.y,sz.z))<0.15f) continue;
                        // Boxes of kind 2 are forced opaque, and kinds 1 and 3 set the flag that
                        // the block path below fills with ddef.glow.
                        VoxelFactory.Cube(tr,baseD+(b.a+b.b)*0.5f,sz,b.k==2?new Color(b.c.r,b.c.g,b.c.b,1f):b.c,b.k==1||b.k==3);
                    } continue;
                }
                // Heights are in half units (h*0.5), so h±2 is one block up or down; a full voxel
                // enclosed on all six sides cannot be seen and is skipped.
                if(shp==0 && occ.Contains(VoxelKey(x+1,h,z)) && occ.Contains(VoxelKey(x-1,h,z)) && occ.Contains(VoxelKey(x,h+2,z)) && occ.Contains(VoxelKey(x,h-2,z)) && occ.Contains(VoxelKey(x,h,z+1)) && occ.Contains(VoxelKey(x,h,z-1))) continue;
                // Shapes 1 and 2 are half height, shape 7 is a 0.08 sheet, and the rest are full.
                // Shapes 4, 8 and 5 are narrower, and shape 2 is lifted 0.5 to sit in the upper
                // half.
                float hh=(shp==1||shp==2)?0.5f:(shp==7?0.08f:1f);
                float ws0=shp==4?0.5f:(shp==8?0.5f:(shp==5?AltarStepRise:1f));
                float hy=h*0.5f+(shp==2?0.5f:0f);
                // The top colour is used only with nothing directly above and at least half
                // height, so a shape-7 sheet always shows the side colour.
                Color top=(!occ.Contains(VoxelKey(x,h+2,z)) && hh>=0.5f)?ddef.top:ddef.side;
                VoxelFactory.Cube(tr,new Vector3(x+0.5f-cx,hy+hh*0.5f,z+0.5f-cz),new Vector3(ws0,hh,ws0),top,ddef.glow);
            }
        },new Vector3(-30f,140f,-12f),256);
    }

    string SlotName(int slot)
    {
        int t=BuildTools.SlotType(slot), id=BuildTools.SlotId(slot);
        switch(t)
        {
            // Plain blocks append the current shape name when bmShape is not 0.
            case 1: return BlockDefs.IsDeco(id)?DecoDefs.FullName(id,BmDecoVar(id)):(BlockDefs.Name(id)+(bmShape!=0?"  ("+BlockDefs.ShapeNames[bmShape]+")":""));
            case 2: return BuildTools.Name(id);
            case 3: return ObjName(id);
            case 4: return "Projeto: "+BuildBlueprints.All[Mathf.Clamp(id,0,BuildBlueprints.All.Count-1)].name;
            case 5: return "Semente de "+HomeFarm.Names[Mathf.Clamp(id,0,7)];
        }
        // Any other slot type reads as the empty hand.
        return "Mão vazia";
    }

    // quantos o personagem tem desse item (-1 = não conta)
    int SlotCount(int slot)
    {
        int t=BuildTools.SlotType(slot), id=BuildTools.SlotId(slot);
        switch(t)
        {
            case 1: return BlockDefs.Valid(id)? Save.blocks[id] : 0;
            case 2: return (id>=0&&id<64)? Save.buildItems[id] : 0;
            case 5: return Save.seeds[Mathf.Clamp(id,0,7)];
            case 3: return (id>=100&&id<103)? Save.houseProjects[id-100] : -1; // peça de projeto: estoque próprio
        }
        return -1;
    }

    void DurBar(Rect r, int tool)
    {
        if(!BuildTools.IsTool(tool)) return;
        // Remaining fraction: wear 30 out of a tier maximum of 120 gives 0.75. The width is
        // clamped in case wear passes the maximum.
        float frac=1f - Save.toolWear[tool]/(float)BuildTools.MaxUses[BuildTools.Tier(tool)];
        Gui.Rect(r,new Color(0,0,0,0.6f));
        Gui.Rect(new Rect(r.x,r.y,r.width*Mathf.Clamp01(frac),r.height),Color.Lerp(new Color(1,NarrOut,AltarStepRise),new Color(0.4f,1,NarrIn),frac));
    }

    // ----- slot da barra -----
    void DrawSlot(Rect r, int i, bool sel, bool showKey)
    {
        int slot=Save.buildBar[i];
        // The selected slot is lifted 5 px.
        if(sel) r=new Rect(r.x,r.y-5,r.width,r.height);
        Gui.RoundRect(new Rect(r.x+2,r.y+4,r.width,r.height),new Color(0,0,0,AltarStepRise),10f);
        Gui.VGrad(r,new Color(0.12f,0.15f,0.22f,sel?0.95f:0.78f),new Color(0.05f,0.06f,0.1f,sel?0.95f:0.78f),10f);
        Gui.RoundFrame(r,sel?BmInvCol:new Color(1f,1f,1f,0.18f),sel?2.5f:1f,10f);
        if(sel) Gui.RadialGlow(new Rect(r.x-10,r.y-10,r.width+GalHoldZ1,r.height+GalHoldZ1),new Color(BmInvCol.r,BmInvCol.g,BmInvCol.b,0.12f));
        int n=SlotCount(slot);
        // An empty code 0 shows a faint cross; any other code shows a shadow strip at the bottom.
        if(slot==0){ Color cross=new Color(1f,1f,1f,0.12f);
            Gui.Rect(new Rect(r.center.x-8,r.center.y-1,FarCell,2),cross);
            Gui.Rect(new Rect(r.center.x-1,r.center.y-8,2,FarCell),cross); }
        else Gui.RoundRect(new Rect(r.x+12,r.yMax-TunnelCeil,r.width-SvmFogCell,5),new Color(0,0,0,0.22f),2.5f);
        // Icons fade to 0.35 only when the count is exactly 0 and free mode is off; uncounted
        // items (-1) stay bright.
        if(slot!=0) SlotIcon(new Rect(r.x+9,r.y+7,r.width-AltarTopR,r.height-AltarTopR),slot,n==0&&!BmFree?0.35f:1f);
        // Counts show only for counted items, and free mode shows "GM" instead of the number.
        if(n>=0 && slot!=0) Gui.Text(new Rect(r.x,r.yMax-21,r.width-6,AltarTopR),BmFree?"GM":n.ToString(),12,Color.white,TextAnchor.MiddleRight,2);
        // The durability bar appears only for real tools the player owns.
        if(BuildTools.SlotType(slot)==2 && BuildTools.IsTool(BuildTools.SlotId(slot)) && n>0) DurBar(new Rect(r.x+8,r.yMax-7,r.width-FarCell,3),BuildTools.SlotId(slot));
        if(showKey){ Rect kr=new Rect(r.x+4,r.y+4,FarCell,15);
            Gui.RoundRect(kr, sel?new Color(BmInvCol.r,BmInvCol.g,BmInvCol.b,0.9f):new Color(0f,0f,0f,0.35f), 5f);
            // The key label is i+1, so slot 0 reads "1" to match keys 1-9.
            Gui.Text(kr,(i+1).ToString(),10,sel?new Color(0.1f,0.08f,0.04f):new Color(1f,1f,1f,0.6f),TextAnchor.MiddleCenter,!sel?1:0);
        }
    }

    void DrawBuildHotbar()
    {
        // 9*62 + 8*6 = 606 px wide, centred horizontally.
        var vw=bmView; float cell=62, gap=6, total=9*cell+8*gap;
        float x0=Gui.W/2f-total/2;
        float y0=Gui.H-cell-EgCell;
        // bmUi covers the bar plus the text rows above and below it.
        bmUi=new Rect(x0-10,y0-64,total+GalHoldZ1,cell+74);
        // mira
        if(Cursor.lockState==CursorLockMode.Locked){ float mx=Gui.W/2f,my=Gui.H/2f; Color mc=bmOk?new Color(1f,1f,1f,RiftClose):new Color(1f,0.5f,NarrIn,RiftClose);
            Gui.Rect(new Rect(mx-9,my-1,AltarTopR,2),mc); Gui.Rect(new Rect(mx-1,my-9,2,AltarTopR),mc);
            // The mining progress bar shows while bmMineKey is set and bmMineNeed is positive;
            // bmMineT/bmMineNeed is clamped to 0–1.
            if(bmMineKey.Length>0 && bmMineNeed>0){ float p=Mathf.Clamp01(bmMineT/bmMineNeed); Gui.RoundRect(new Rect(mx-CorruptDonutOuter,my+AltarTopR,EgAnimR,8),new Color(0,0,0,0.6f),4); Gui.RoundRect(new Rect(mx-39,my+MemR,DomeDown*p,6),BmInvCol,3); } }
        // Labels the player's own island, another owner's island (a null owner becomes empty), or
        // the territory's upper-case name.
        string where = vw.island ? (vw.mine ? "SUA ILHA" : "ILHA DE "+(vw.plot.ownerName??"").ToUpperInvariant()) : "TERRITÓRIO: "+WorldTerritories.Get(vw.terr)?.upperName;
        Gui.Text(new Rect(x0,y0-60,total,GalHoldZ1),"MODO CONSTRUÇÃO  •  "+where,PHay,BmInvCol,TextAnchor.MiddleCenter,1);
        int sel=BmSlot; string nm=SlotName(sel);
        // The hint follows the selected slot's type, and decorations are told apart from blocks
        // within type 1.
        string hint = BuildTools.SlotType(sel)==2? BuildTools.Desc(BuildTools.SlotId(sel))
            : BuildTools.SlotType(sel)==1 && BlockDefs.IsDeco(BuildTools.SlotId(sel))? "direito: pôr  •  R: variante  •  Q/E: girar  •  F ou direito: abrir / sentar"
            : BuildTools.SlotType(sel)==1? "direito: pôr  •  R: forma  •  Q/E: girar  •  V: 1ª pessoa"
            : BuildTools.SlotType(sel)==3? ObjPrice(BuildTools.SlotId(sel)).ToString("N0")+" Ygras  •  direito: pôr  •  Q/E: girar (Shift: meio giro)"
            : BuildTools.SlotType(sel)==5? "direito na terra arada: plantar"
            : BuildTools.SlotType(sel)==4? "direito: construir o projeto  •  Q/E: girar" : "escolha algo na mochila (Tab)";
        Gui.Text(new Rect(x0,y0-CorruptDonutOuter,total,22),nm,PCrystal,Color.white,TextAnchor.MiddleCenter,2);
        // When placement is not allowed and bmWhy has text, the reason replaces the hint.
        Gui.TextFit(new Rect(x0,y0-GalHoldZ1,total,AltarTopR), (bmOk||bmWhy.Length==0? hint : bmWhy),12,(bmOk||bmWhy.Length==0? new Color(1f,1f,1f,RollTime) : C("")),TextAnchor.MiddleCenter,1);
        for(int i=0;i<9;i++){
            var rr=new Rect(x0+i*(cell+gap),y0,cell,cell);
            DrawSlot(rr,i,i==bmSel,true);
            Event e=Event.current;
            // Clicking a slot selects it and clears bmGhostSig.
            if(rr.Contains(e.mousePosition) && e.type==EventType.MouseDown && e.button==0){ bmSel=i; bmGhostSig=""; e.Use(); }
        }
        Gui.Text(new Rect(x0,y0+cell+4,total,AltarTopR),"esquerdo: quebrar (segure)  •  direito: pôr / usar  •  roda: barra  •  Tab: mochila  •  G: sair",PTile,new Color(1f,1f,1f,0.5f),TextAnchor.MiddleCenter,1);
    }

    // cartão de item da mochila: ícone de 64 px numa placa com a cor da categoria. Devolve true no clique.
    bool ItemCard(Rect r, Action<Rect> icon, string name, string sub, bool sel, bool dim, Color accent, int code=0)
    {
        // Hovering lifts the card 2 px and deepens its shadow.
        Event e=Event.current;
        bool hov=r.Contains(e.mousePosition);
        Rect rr=hov?new Rect(r.x,r.y-2,r.width,r.height):r;
        Gui.RoundRect(new Rect(r.x+2,r.y+(hov?6:4),r.width,r.height),new Color(0f,0f,0f,hov?0.32f:0.22f),12f);
        Gui.VGrad(rr,new Color(0.17f,0.21f,NarrOut,hov?0.97f:0.84f),new Color(0.06f,0.07f,0.12f,hov?0.97f:TrSitHeight),12f);
        Gui.RoundRect(new Rect(rr.x+10,rr.y+1,rr.width-GalHoldZ1,3),new Color(accent.r,accent.g,accent.b,dim?AltarStepRise:sel?1f:RollTime),1.5f);
        Rect ir=new Rect(rr.x+(rr.width-64)/2,rr.y+8,64,64);
        Gui.RadialGlow(new Rect(ir.x-TunnelCeil,ir.y-10,ir.width+28,ir.height+26),new Color(accent.r,accent.g,accent.b,dim?0.04f:hov?0.24f:0.11f));
        Gui.RoundRect(new Rect(ir.x+6,ir.yMax-6,ir.width-12,6),new Color(0f,0f,0f,0.28f),3f);
        Gui.RoundFrame(rr,sel?accent:new Color(accent.r,accent.g,accent.b,hov?0.6f:0.16f),sel?RuneTrigger:1f,12f);
        if(sel) Gui.RadialGlow(new Rect(rr.x-8,rr.y-8,rr.width+FarCell,rr.height+FarCell),new Color(accent.r,accent.g,accent.b,0.1f));
        icon(ir);
        Gui.TextFit(new Rect(rr.x+6,rr.y+76,rr.width-12,GalHoldZ1),name,PHay,dim?new Color(1f,1f,1f,0.5f):Color.white,TextAnchor.MiddleCenter,1);
        if(!string.IsNullOrEmpty(sub)) Gui.TextFit(new Rect(rr.x+6,rr.y+RnSpacing,rr.width-12,AltarTopR),sub,PTile,dim?new Color(1f,1f,1f,0.35f):new Color(accent.r,accent.g,accent.b,0.92f),TextAnchor.MiddleCenter,0);
        // If the code is already on the bar, a badge shows its first slot number.
        if(code!=0){ int bi=System.Array.IndexOf(Save.buildBar,code); if(bi>=0){ Rect bt=new Rect(rr.x+6,rr.y+7,22,GalHoldZ1); Gui.RoundRect(bt,new Color(accent.r*0.5f,accent.g*0.5f,accent.b*0.5f,0.95f),6f); Gui.RoundFrame(bt,accent,1f,6f); Gui.Text(bt,(bi+1).ToString(),12,Color.white,TextAnchor.MiddleCenter,1); } }
        if(dim) Gui.Glyph(new Rect(rr.xMax-26,rr.y+7,AltarTopR,AltarTopR),"lock",new Color(1f,1f,1f,0.35f));
        // The hovered name goes to bmInvHover, which DrawBuildInventory shows in its footer.
        if(hov) bmInvHover=name;
        // A left click is consumed and plays a click sound; it is the only path that returns true.
        if(hov && e.type==EventType.MouseDown && e.button==0){ e.Use(); Sfx.Play(Snd.Click,NarrIn,1.2f); return true; }
        return false;
    }

    // coloca um item no slot selecionado. Se já estiver na barra, TROCA de lugar com ele (não duplica)
    void AssignSlot(int code)
    {
        // Swaps instead of duplicating: with bar [A,B,C] and bmSel 0, assigning C writes A into
        // slot 2 and C into slot 0, giving [C,B,A]. The bar is saved every time.
        int cur=System.Array.IndexOf(Save.buildBar,code);
        if(cur>=0 && cur!=bmSel) Save.buildBar[cur]=Save.buildBar[bmSel];
        Save.buildBar[bmSel]=code; bmGhostSig=""; bmHeldShown=-2; WorldSave.Save();
    }

    void DrawBuildInventory()
    {
        Gui.Rect(new Rect(0,0,Gui.W,Gui.H),new Color(0f,0f,0f,0.42f));
        // The panel is capped at 1220 px wide and otherwise shrinks to fit the screen.
        float pw=Mathf.Min(1220f,Gui.W-CorruptDonutOuter), ph=Mathf.Min(TerrSubR,Gui.H-60);
        var r=new Rect(Gui.W/2f-pw/2,Gui.H/2f-ph/2,pw,ph);
        Gui.GlassPanel(r,22f);
        Gui.OrnateTitle(r.center.x,r.y+LairRSafe,"Mochila de obras",FounderTitle,140f,1f);
        // Closing returns at once, so nothing else in the panel is drawn that frame.
        if(Gui.GlassClose(new Rect(r.xMax-54,r.y+AltarTopR,TrSpeed,TrSpeed))){ bmInvOpen=false; return; }
        Gui.Gold(new Rect(r.xMax-230,r.y+22,HeroRaidDrop,28),Save.gold,16,TextAnchor.UpperLeft);
        // abas na coluna da esquerda
        var side=new Rect(r.x+FarCell,r.y+ExploreRadius,210,ph-200);
        Gui.GlassSide(side,22f);
        for(int i=0;i<BmInvTabs.Length;i++){
            // Changing tab resets the scroll, because each tab has a different content height.
            if(Gui.GlassTab(new Rect(side.x+6,side.y+8+i*ItemWindmill,side.width-12,46),BmInvTabs[i],BmInvIcons[i],TabCount(i),bmInvTab==i)){ bmInvTab=i; bmInvScroll=Vector2.zero; }
        }
        // como funciona
        Gui.TextFit(new Rect(side.x+10,side.yMax-60,side.width-GalHoldZ1,54),"Clique num item para pôr no espaço "+(bmSel+1)+" da barra.\nBotão direito na barra: esvazia.",PTile,Gui.GlassHint,TextAnchor.UpperLeft,0);
        // área de itens
        var view=new Rect(side.xMax+FarCell,r.y+ExploreRadius,r.xMax-side.xMax-32,ph-200);
        // Cleared before the tab's cards draw, so only a card hovered this frame fills it.
        bmInvHover="";
        switch(bmInvTab){
            case 0: DrawInvBlocks(view); break;
            case 1: DrawInvTools(view); break;
            case 2: DrawInvObjects(view); break;
            case 3: DrawInvProjects(view); break;
            case 4: DrawInvFarm(view); break;
            default: DrawInvCraft(view); break;
        }
        // barra de slots
        float cell=64, gap=8, total=9*cell+8*gap;
        float x0=r.center.x-total/2, y0=r.yMax-cell-CorruptCrossL;
        Gui.MenuSection(new Rect(r.x+SvmFogCell,y0-30,r.width-48,22),"BARRA  •  1-9 no modo construção");
        for(int i=0;i<9;i++){
            var rr=new Rect(x0+i*(cell+gap),y0,cell,cell);
            DrawSlot(rr,i,i==bmSel,true);
            Event e=Event.current;
            // A left click selects the slot, and a right click empties it to 0 and sets
            // bmHeldShown to -2. Any mouse button clears bmGhostSig and consumes the event.
            if(rr.Contains(e.mousePosition) && e.type==EventType.MouseDown){ if(e.button==0){bmSel=i;} else if(e.button==1){ Save.buildBar[i]=0; bmHeldShown=-2; }
                bmGhostSig=""; e.Use(); }
        }
        Gui.Text(new Rect(r.x,r.yMax-32,r.width,GalHoldZ1),bmInvHover.Length>0?bmInvHover:"Tab ou Esc fecha",PHay,bmInvHover.Length>0?Color.white:Gui.GlassHint,TextAnchor.MiddleCenter,1);
    }

    string TabCount(int tab)
    {
        switch(tab){
            // Tab 0 sums valid block ids 1–127, tab 1 sums tools among item ids 0–63, and tab 4
            // sums all eight seeds. Other tabs return null.
            case 0: int sum=0; for(int i=1;i<128;i++) if(BlockDefs.Valid(i)) sum+=Save.blocks[i]; return sum.ToString("N0");
            case 1: int t=0; for(int i=0;i<64;i++) if(BuildTools.IsTool(i)) t+=Save.buildItems[i]; return t.ToString();
            case 4: int sd=0; for(int i=0;i<8;i++) sd+=Save.seeds[i]; return sd.ToString();
        }
        return null;
    }

    // posição do item `i` numa grade de `cw` x `ch`; `cols` sai com o número de colunas
    Rect GridCell(Rect view,int i,float cw,float ch,float gap,out int cols)
    {
        // Adding one gap lets the last column go without a trailing gap; at least one column is
        // kept. Cells fill row by row, so i=7 with 3 columns lands in column 1, row 2.
        cols=Mathf.Max(1,Mathf.FloorToInt((view.width-FarCell+gap)/(cw+gap)));
        return new Rect((i%cols)*(cw+gap),(i/cols)*(ch+gap),cw,ch);
    }
    // começa a área rolável do catálogo (precisa saber quantos itens, pra medir o scroll)
    void BeginGrid(Rect area,int count,float cw,float ch,float gap)
    {
        // Uses the same column formula as GridCell, so the scroll height matches the cells placed.
        // Ten items in four columns make three rows.
        int cols=Mathf.Max(1,Mathf.FloorToInt((area.width-FarCell+gap)/(cw+gap)));
        float ch2=Mathf.CeilToInt(count/(float)cols)*(ch+gap);
        // The content is never shorter than the area minus 4, and a matching GUI.EndScrollView
        // must follow, as IMGUI requires.
        bmInvScroll=GUI.BeginScrollView(area,bmInvScroll,new Rect(0,0,area.width-AltarTopR,Mathf.Max(ch2,area.height-4)));
    }
    }
}
