/*
 * Builds and runs the naval workshop by the first dock: it places a voxel workshop with a master
 * NPC and an interactable, and draws a panel where the player recolours and decorates an owned
 * ship. BuildShipyard picks a flat, walkable spot near the dock and stores it in yardPos.
 * OpenShipyard picks which ship to edit and copies its look into yardPending. DrawShipyard,
 * YardSwatches and YardChoices edit that six-slot pending array (hull, sails, trim, flag, emblem,
 * figurehead), and DrawShipPreview renders it. Paying compares each slot with ShipLook, saves the
 * new look and rebuilds a spawned boat that nobody is aboard. The wardrobe helpers at the end open
 * the stylist dialog and the clothing panel.
 */
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void BuildShipyard()
        {
            // Only builds in realm 0, and only when at least one dock exists; the workshop always
            // uses the first dock.
            if (gen==null || gen.realm!=0 || gen.docks.Count==0) return;
            Dock d=gen.docks[0];
            // fwd is the horizontal direction from the dock landing toward the world origin, and
            // right is perpendicular to it on the ground plane; every candidate offset below is
            // (along fwd, along right).
            Vector3 fwd=Combat.Flat(-d.land).normalized, right=Vector3.Cross(Vector3.up,fwd);
            Vector2[] cand={new Vector2(11,9),new Vector2(11,-10),new Vector2(15,8),
                            new Vector2(15,-8),new Vector2(8,11),new Vector2(8,-12),
                            new Vector2(19,3),new Vector2(19,-4),new Vector2(23,8)};
            // The fallback equals the first candidate's offset (11,9), so it is used even if no
            // candidate turns out to be fully walkable.
            Vector3 sp=d.land+fwd*11+right*9; float plainB=float.MaxValue;
            foreach(var c2 in cand)
            {
                Vector3 p=d.land+fwd*c2.x+right*c2.y;
                // Each candidate is scored by the summed height difference between its centre and
                // a 3x3 grid of sample points around it; a lower sum means flatter ground.
                float g0=gen.Ground(p.x,p.z); float spread=0;
                bool dry=true;
                // The outer loop also checks dry, so one unwalkable sample stops the scan. The
                // candidate is then dropped even if its partial spread was low.
                for(int a=-1;a<=1 && dry;a++)
                    for(int b=-1;b<=1;b++)
                    {
                        // Samples are 2.6 units apart along fwd and 3.4 along right, roughly
                        // matching the 8x6 platform's footprint.
                        Vector3 q=p+fwd*(a*2.6f)+right*(b*3.4f);
                        if(!gen.Walkable(Mathf.FloorToInt(q.x),Mathf.FloorToInt(q.z))){dry=false;break;}
                        spread+=Mathf.Abs(gen.Ground(q.x,q.z)-g0);
                    }
                // Strict less-than means ties keep the earlier candidate in list order.
                if(dry && spread<plainB){plainB=spread;sp=p;}
            }
            sp.y=gen.Ground(sp.x,sp.z);
            yardPos=sp;
            Transform sy=new GameObject("OficinaNaval").transform; sy.SetParent(root,false);
            // The workshop faces back toward the dock, so every local offset below is measured in
            // this rotated frame.
            sy.position=sp; sy.rotation=Quaternion.LookRotation(-fwd);
            // A OFICINA: plataforma cais, bancada com ferramentas, varal de bandeirinhas
            Color wood=C("8a6040"), rope=C("f2ece0"), dye=C("b08050");
            // Base platform of 8 by 6 units, with its top at 0.24.
            VoxelFactory.Cube(sy,new Vector3(0,0.12f,0),new Vector3(8,0.24f,6),dye,false,true,true,"v");
            for(int i=0;i<7;i++) VoxelFactory.Cube(sy,new Vector3(-3.4f+i*1.14f,AltarStepRise,0),new Vector3(0.05f,0.02f,6),rope,false,false,false,"v");
            foreach(float x in new[]{-3.7f,CarQd})foreach(float z in new[]{-2.7f,RuneR})
                VoxelFactory.Cube(sy,new Vector3(x,1.9f,z),new Vector3(0.32f,RippleSpeed,0.32f),rope,false,true,true,"v");
            // Eight alternating two-colour strips form the awning; odd strips sit 0.02 higher so
            // neighbouring faces do not overlap on the same plane.
            for(int i=0;i<8;i++) VoxelFactory.Cube(sy,new Vector3(-3.5f+i*1.0f,3.85f+(i%2)*0.02f,0),new Vector3(1.0f,0.14f,6.6f),
                i%2==0?C("f2ece0"):C("b8322f"),false,false,true,"v");
            VoxelFactory.Cube(sy,new Vector3(0,CarQd,-3.2f),new Vector3(8.2f,0.4f,0.12f),C("d9b75a"),false,false,true,"v");
            Transform sign=VoxelFactory.Pivot(sy,new Vector3(0,4.45f,-3.25f),"Placa");
            VoxelFactory.Cube(sign,Vector3.zero,new Vector3(2.6f,0.9f,0.12f),wood,false,false,true,"v");
            // The sign reuses emblem 3 from ShipEmblems; each row string is read as a 7x7 grid
            // where '#' marks a filled cell.
            string[] ban=ShipEmblems[3];
            // (c2-3) and (3-r) centre the grid on the sign pivot, with row 0 at the top, in cells
            // 0.1 units wide, set just in front of the board.
            for(int r=0;r<7;r++)for(int c2=0;c2<7;c2++) if(ban[r][c2]=='#')
                VoxelFactory.Cube(sign,new Vector3((c2-3)*0.1f,(3-r)*0.1f,-0.08f),new Vector3(0.1f,0.1f,0.04f),C("f8f4ec"),true,false,true,"v");
            // bancada com o casco
            Transform work=VoxelFactory.Pivot(sy,new Vector3(-0.6f,AltarStepRise,0.6f),"Casco");
            // The workbench is turned 90 degrees, so its local z runs along the platform's x axis.
            work.localRotation=Quaternion.Euler(0,90,0);
            foreach(float x in new[]{-1.4f,1.4f}) VoxelFactory.Cube(work,new Vector3(0,NarrOut,x),new Vector3(StageH,0.6f,NarrOut),rope,false,true,true,"v");
            VoxelFactory.Cube(work,new Vector3(0,0.8f,0),new Vector3(1.2f,0.4f,RippleSpeed),C("8a5a32"),false,false,true,"v");
            VoxelFactory.Cube(work,new Vector3(0,1.2f,0),new Vector3(StageH,0.45f,4.2f),C("ffffff"),false,false,true,"v");
            VoxelFactory.Cube(work,new Vector3(0,1.2f,2.3f),new Vector3(1f,0.45f,0.6f),C("ffffff"),false,false,true,"v");
            for(int s=0;s<5;s++) VoxelFactory.Cube(work,new Vector3(0,1.48f,-1.6f+s*0.8f),new Vector3(1.9f,0.08f,0.12f),rope,false,false,true,"v");
            VoxelFactory.Cube(work,new Vector3(0.92f,1.15f,0.4f),new Vector3(0.04f,0.2f,RuneTrigger),C("b8322f"),false,false,true,"v");
            // mesa dos moldes e baús
            VoxelFactory.Cube(sy,new Vector3(GainLife,0.75f,1.6f),new Vector3(StageH,0.1f,1f),wood,false,true,true,"v");
            // x takes the values 1 and 2, so the two legs sit at local x 1.85 and 3.35.
            foreach(int x in new[]{1,2}) VoxelFactory.Cube(sy,new Vector3(1.85f+(x-1)*1.5f,NarrIn,1.6f),new Vector3(0.12f,0.5f,0.8f),rope,false,false,true,"v");
            string[] pots={"b8322f","3d6fb5","ffd34d","2f8a5a","f2ece0","6a3a8a"};
            for(int i=0;i<6;i++)
            {
                // Six paint pots in a 3x2 grid: i%3 picks the column (0.5 apart) and i/3 the row
                // (0.45 apart); pot 4 lands at (2.4, 1.85).
                float px=1.9f+(i%3)*0.5f, pz=1.4f+(i/3)*0.45f;
                VoxelFactory.Cube(sy,new Vector3(px,0.95f,pz),new Vector3(0.28f,NarrOut,0.28f),C("8a5a32"),false,false,true,"v");
                VoxelFactory.Cube(sy,new Vector3(px,1.11f,pz),new Vector3(0.24f,0.03f,0.24f),C(pots[i]),true,false,true,"v");
            }
            VoxelFactory.Cube(sy,new Vector3(2.8f,0.4f,-1.6f),new Vector3(0.9f,NarrOut,0.9f),C("c8a070"),false,false,true,"v");
            VoxelFactory.Cube(sy,new Vector3(2.8f,0.58f,-1.6f),new Vector3(0.4f,0.06f,0.4f),C("8a6040"),false,false,true,"v");
            VoxelFactory.Cube(sy,new Vector3(1.6f,0.4f,-2.1f),new Vector3(1.4f,NarrOut,0.8f),C("f2ece0"),false,false,true,"v");
            VoxelFactory.Cube(sy,new Vector3(1.6f,0.62f,-2.1f),new Vector3(1.3f,0.14f,RollTime),C("e8402a"),false,false,true,"v");
            foreach(float z in new[]{-2.2f,-1.2f}) VoxelFactory.Cube(sy,new Vector3(-3.1f,0.75f,z),new Vector3(0.75f,1,0.75f),C("ffd34d"),false,true,true,"v");
            // The light and the NPC and interactable positions below are local offsets turned into
            // world space through sy, because those systems take world positions.
            AddNightLight(sy.TransformPoint(new Vector3(0,3.2f,-2)),C("ffe0a0"),10f,NormDmg);
            VoxelFactory.Cube(sy,new Vector3(CarQd,3,-2.95f),new Vector3(0.35f,0.4f,0.35f),C("ffd34d"),true,false,true,"v");
            VoxelFactory.Cube(sy,new Vector3(-3.7f,3,-2.95f),new Vector3(0.35f,0.4f,0.35f),C("e2b65a"),true,false,true,"v");
            Vector3 mp=sy.TransformPoint(new Vector3(1.2f,AltarStepRise,-3.9f));
            MakeNpc("Mestre Naval Bento","Oficina Naval",mp,new CharacterLook{gender=0,hairStyle=1,skin=3,eyeStyle=1,outfitStyle=14,accessory=10,
                hairO=C("8a6040"),outfitO=C("1f7393"),accentO=C("d9b75a"),eyeO=C("3aaf5c")},OpenShipyardDialog);
            // This interactable opens the customisation panel directly, while the NPC's dialog
            // reaches the same panel through a menu.
            interactables.Add(new Interactable{pos=sy.TransformPoint(new Vector3(-1.5f,AltarStepRise,-3.4f)),radius=2.4f,prompt="Personalizar navios",use=OpenShipyard});
        }

        void OpenShipyardDialog()
        {
            var d=new Dialog{title="Mestre Naval Bento  -  Oficina Naval",color=C("d9b75a"),
                text="Ahoy! Aqui a gente deixa o seu navio com a sua cara: casco, velas, faixas, bandeira, um emblema bordado nas velas e uma figura de proa ENORME esculpida à mão: dragão, leão, grifo, fênix, kraken, lobo, serpente, tubarão, caveira... Todo mundo no mar vai reconhecer o seu navio de longe!"};
            // The dialog is closed first so it does not stay layered over the shipyard panel.
            d.Add("Personalizar meus navios",()=>{Close();OpenShipyard();});
            d.Add("Fechar",Close); dialog=d;
        }

        void OpenShipyard()
        {
            // Needs at least one of the three ships; otherwise it only shows a toast and no panel
            // opens.
            if(!Save.hasBoat && !Save.hasGalleon && !Save.hasCaravel){Toast("Você ainda não tem um navio","compre um veleiro com a Capitã Mara",C("c98cf3"));return;}
            // Opening the shipyard hides every other panel listed here, so only one of them is
            // shown at a time.
            showShipyard=true; showInv=showForge=showRuneTable=showCompanions=showSocial=showStorage=false;
            // Edits the active ship type if it is owned; otherwise it picks the first owned ship
            // in the order boat (0), caravel (2), galleon (1).
            yardType=OwnsShip(Save.shipType)?Save.shipType:(Save.hasBoat?0:(Save.hasCaravel?2:1));
            yardPending=ShipLook(yardType);
            Sfx.Play(Snd.Click,0.6f,0.9f);
        }

        /// <summary>
        /// Price per changed slot: 350 for type 2, 500 for type 1, and CommDescMaxC for any other
        /// type.
        /// </summary>
        static int ShipyardPrice(int type) { return type==2?350:type==1?500:CommDescMaxC; }

        /// <summary>
        /// Immediate-mode panel. Pending edits live in yardPending, and nothing is charged until
        /// the paint button is pressed.
        /// </summary>
        void DrawShipyard()
        {
            Rect p=new Rect(Gui.W/2f-640,EgAnimR,1280,860);
            Color gold=C("d9b75a");
            Gui.Box(p,new Color(0.05f,0.06f,0.1f,0.97f),gold);
            Gui.Text(new Rect(p.x+30,p.y+16,700,CorruptCrossL),"OFICINA NAVAL",36,Color.white,TextAnchor.UpperLeft,2);
            Gui.Text(new Rect(p.x+30,p.y+62,900,SvmFogCell),"Escolha as cores e os detalhes. Cada mudança "+ShipIn(yardType)+" custa "+ShipyardPrice(yardType)+" Ygras.",16,new Color(1,1,1,0.6f),TextAnchor.UpperLeft,0);
            if(Gui.Button(new Rect(p.xMax-200,p.y+18,170,CorruptCrossL),"FECHAR",Gui.PanelLight,PEmber)){showShipyard=false;return;}
            float cx=p.x+30;
            // trocar de navio pra personalizar (só os que têm)
            int[] quick={0,2,1};
            for(int i=0;i<3;i++)
            {
                int k=quick[i];
                bool owns=OwnsShip(k);
                Rect b=new Rect(cx+i*190,p.y+100,TreeGuideArtS,CorruptCrossL);
                if(!owns) { Gui.RoundRect(b,new Color(1,1,1,0.04f),10); Gui.Text(b,ShipTitle(k),14,new Color(1,1,1,0.25f),TextAnchor.MiddleCenter,0); }
                else if(Gui.Button(b,ShipTitle(k),yardType==k?new Color(0.25f,0.45f,0.8f):Gui.PanelLight,PEmber,yardType==k) && yardType!=k)
                    { yardType=k; yardPending=ShipLook(k); }
            }
            // Guards against yardPending being null when the panel is drawn without going through
            // OpenShipyard.
            if(yardPending==null) yardPending=ShipLook(yardType);
            // --- preview grande ---
            Rect pv=new Rect(p.x+30,p.y+HeroRaidDrop,560,520);
            DrawShipPreview(pv,yardType,yardPending,null);

            // --- seletores de cor ---
            float px0=pv.xMax+30, pw=p.xMax-30-px0;
            float y=p.y+100;
            // Each call returns the y just below its block, so the rows stack downward. The last
            // argument is the per-type default colour hex, passed to PalC for every swatch.
            y=YardSwatches(new Rect(px0,y,pw,0),"Casco",HullPal,HullNames,0,yardType==1?"6b3f24":yardType==2?"7a4a2a":"8a5a32");
            y=YardSwatches(new Rect(px0,y,pw,0),"Velas",SailPal,SailNames,1,yardType==1?"f2ece0":yardType==2?"f4ecd8":"f8f4ec");
            y=YardSwatches(new Rect(px0,y,pw,0),"Faixa e detalhes",TrimPal,TrimNames,2,yardType==1?"a8322f":yardType==2?"e2b65a":"d9b75a");
            // The flag uses the trim palette and its own slot 3, so it can differ from the trim.
            y=YardSwatches(new Rect(px0,y,pw,0),"Bandeira",TrimPal,TrimNames,3,yardType==1?"a8322f":yardType==2?"c8433a":"d9433f");
            y=YardChoices(new Rect(px0,y,pw,0),"Emblema das velas",EmblemShipNames,4);
            y=YardChoices(new Rect(px0,y,pw,0),"Figura de proa",FigureNames,5);

            // --- resumo e botão ---
            int[] orig=ShipLook(yardType); int changes=0;
            // The cost counts slots that differ, not clicks: changing a slot and changing it back
            // costs nothing. For example, three changed slots on a galleon give 3*500 = 1500.
            for(int i=0;i<6;i++) if(orig[i]!=yardPending[i]) changes++;
            int price=changes*ShipyardPrice(yardType);
            Rect foot=new Rect(p.x+30,p.yMax-EgShowR,p.width-60,120);
            Gui.RoundRect(foot,new Color(1,1,1,0.04f),12);
            Gui.Text(new Rect(foot.x+GalHoldZ1,foot.y+TunnelCeil,ReviveWait,30),changes==0?"Nenhuma mudança":changes==1?"1 mudança":"Mudanças: "+changes,20,Color.white,TextAnchor.UpperLeft,0);
            Gui.Gold(new Rect(foot.x+GalHoldZ1,foot.y+52,300,40),price,FounderTitle,TextAnchor.UpperLeft);
            Gui.Text(new Rect(foot.x+GalHoldZ1,foot.y+88,120,22),"Suas Ygras:",14,new Color(1,1,1,0.5f),TextAnchor.UpperLeft,0);
            Gui.Text(new Rect(foot.x+120,foot.y+88,300,22),Save.gold.ToString("N0"),14,new Color(1,1,1,0.5f),TextAnchor.UpperLeft,0);
            // Undo reloads the saved look, dropping every pending change at once.
            if(Gui.Button(new Rect(foot.xMax-560,foot.y+30,CorruptNeed,60),"DESFAZER",Gui.PanelLight,20)) yardPending=ShipLook(yardType);
            bool can=changes>0 && Save.gold>=price;
            // When nothing has changed the button keeps its normal label but is grey, and the can
            // check stops the purchase.
            if(Gui.Button(new Rect(foot.xMax-300,foot.y+30,280,60),can?"PINTAR O NAVIO":changes==0?"PINTAR O NAVIO":"YGRAS INSUFICIENTES",can?new Color(0.2f,0.6f,0.35f):new Color(0.3f,0.3f,0.35f),20) && can)
            {
                // A clone is saved, so later edits to yardPending cannot change the stored look.
                Save.gold-=price; SetShipLook(yardType,(int[])yardPending.Clone());
                // recria o navio com a nova pintura
                if(yardType==CurShipType && boat!=null && !onBoat)
                {
                    Vector3 pos=boat.position; Quaternion rot=boat.rotation; bool act=boat.gameObject.activeSelf;
                    BuildBoat(); boat.position=pos; boat.rotation=rot; boat.gameObject.SetActive(act);
                }
                else if(yardType==CurShipType && onBoat)
                    Toast("Pintura agendada","o navio fica pronto na próxima vez que você chamar",gold);
                Sfx.Play(Snd.Coin,0.8f,1f,0f); Sfx.Play(Snd.Anvil,0.6f,NormDmg,0f);
                Toast("Navio personalizado!",yardType==1?"o galeão está de cara nova":"o veleiro está de cara nova",gold);
                // Gold and look are saved right after paying.
                WorldSave.Save();
            }
        }

        // paleta de cores com preview ao vivo
        float YardSwatches(Rect at,string title,string[] pal,string[] names,int slot,string orig)
        {
            Gui.Text(new Rect(at.x,at.y,200,SvmFogCell),title,PCrystal,C("d9b75a"),TextAnchor.UpperLeft,0);
            Gui.Text(new Rect(at.x+200,at.y,at.width-200,SvmFogCell),names[yardPending[slot]],PCrystal,Color.white,TextAnchor.UpperLeft,0);
            float sw=46,g=8;
            Event e=Event.current;
            for(int i=0;i<pal.Length;i++)
            {
                Rect r=new Rect(at.x+i*(sw+g),at.y+28,sw,sw);
                // The selected swatch gets a white outline and a hovered one a dimmer outline;
                // hover is tested against the raw mouse position.
                bool sel=yardPending[slot]==i; bool h=r.Contains(e.mousePosition);
                Gui.RoundRect(new Rect(r.x-3,r.y-3,r.width+6,r.height+6),sel?Color.white:h?new Color(1,1,1,0.4f):new Color(1,1,1,0.08f),9);
                Gui.RoundRect(r,PalC(pal,i,orig),7);
                // Index 0 is labelled as the original colour, since its fill comes from the orig
                // hex passed in.
                if(i==0) Gui.Text(r,"orig",PTile,Color.white,TextAnchor.MiddleCenter,1);
                // Selection is made on a left mouse-down, and e.Use() consumes the event so other
                // controls do not also react to it.
                if(h && e.type==EventType.MouseDown && e.button==0){ yardPending[slot]=i; Sfx.Play(Snd.Click,0.4f,1.2f); e.Use(); }
            }
            // Swatches are 46 px with 8 px gaps, so swatch i starts at i*54 px.
            return at.y+28+sw+GalHoldZ1;
        }

        float YardChoices(Rect at,string title,string[] names,int slot)
        {
            Gui.Text(new Rect(at.x,at.y,at.width,SvmFogCell),title,PCrystal,C("d9b75a"),TextAnchor.UpperLeft,0);
            // Five buttons per row, with the width split after four 8 px gaps; a 600 px area gives
            // (600-32)/5 = 113.6 px per button.
            int perRow=5; float bw=(at.width-(perRow-1)*8)/perRow, bh=GlHalf;
            for(int i=0;i<names.Length;i++)
                if(Gui.Button(new Rect(at.x+(i%perRow)*(bw+8),at.y+28+(i/perRow)*(bh+8),bw,bh),names[i],yardPending[slot]==i?new Color(0.25f,0.45f,0.8f):Gui.PanelLight,15,yardPending[slot]==i))
                    yardPending[slot]=i;
            // Ceiling division: 9 names give (9+4)/5 = 2 rows.
            int rows=(names.Length+perRow-1)/perRow;
            return at.y+28+rows*(bh+8)+TunnelCeil;
        }

        // figura de proa como textura pixel-art (a mesma do barco), encostada na roda da proa
        static void DrawFigPreview(float baseX,float baseY,float h,int kind,Color trim,Color hull)
        {
            // Kind 0 or below means no figurehead, so nothing is drawn.
            if(kind<=0) return;
            Texture2D t=ShipFigures.Side(ShipFigures.Preset(kind,false),"p"+kind,trim,hull);
            if(t==null) return;
            float w=h*CorruptCrossL/CorruptDonutOuter; // proporção da figura
            // The texture is drawn upward from baseY, so baseY is the bottom edge of the figure.
            GUI.DrawTexture(new Rect(baseX,baseY-h,w,h),t,ScaleMode.StretchToFill,true);
        }

        /// <summary>
        /// Draws the ship as flat rectangles; ovr, when it holds at least four colours, replaces
        /// the hull, sail, trim and flag colours taken from look.
        /// </summary>
        void DrawShipPreview(Rect pv,int type,int[] look,Color[] ovr=null)
        {
            // mar/entorno pra dar noção de tamanho
            Gui.RoundRect(pv,C("14233e"),TunnelCeil);
            Gui.Rect(new Rect(pv.x,pv.y+pv.height*.72f,pv.width,pv.height*.28f-TunnelCeil),C("1f5270"));
            Gui.RoundRect(new Rect(pv.x,pv.yMax-28,pv.width,28),C("cbb27a"),TunnelCeil);
            float time=Time.unscaledTime;
            // Nine foam dashes sway with unscaledTime, so they keep moving even when the game's
            // timescale is zero.
            for(int i=0;i<9;i++) Gui.Rect(new Rect(pv.x+GalHoldZ1+i*62+Mathf.Sin(time+i)*6,pv.y+pv.height*.72f+10+(i%3)*PObsidian,30,4),new Color(1,1,1,.5f));
            // galeao is true for every type other than 0, so the caravel (type 2) also gets the
            // galleon's hull details, and car then switches in its own sizes.
            bool galeao=type!=0, car=type==2;
            // Hull, sail, trim and flag default hexes here mirror the ones passed to YardSwatches,
            // though the caravel shares the galleon defaults for sails, trim and flag.
            Color hull=PalC(HullPal,look[0],car?"7a4a2a":galeao?"6b3f24":"8a5a32");
            Color side=Color.Lerp(hull,Color.black,NarrOut); Color sail=PalC(SailPal,look[1],galeao?"f2ece0":"f8f4ec");
            Color trim=PalC(TrimPal,look[2],galeao?"a8322f":"d9b75a"); Color flag=PalC(TrimPal,look[3],galeao?"a8322f":"d9433f");
            if(ovr!=null && ovr.Length>=4){hull=ovr[0];side=Color.Lerp(hull,Color.black,NarrOut);sail=ovr[1];trim=ovr[2];flag=ovr[3];}
            float bob=Mathf.Sin(time*1.4f)*3;
            float baseX=pv.center.x; float deckY=pv.y+pv.height*.72f+bob;
            float len=car?370:galeao?430:300;
            float boca=car?62:galeao?70:52;
            // casco trapezóide
            for(int i=0;i<4;i++){float w=i*(galeao?22:FarCell);
                Gui.Rect(new Rect(baseX-len/2+w*0.6f,deckY-boca+i*(boca/4),len-w*1.6f,boca/4+1),i>=2?side:hull);}
            Gui.Rect(new Rect(baseX-len/2,deckY-boca-6,len+(galeao?30:16),8),trim);
            if(galeao)
            {
                Gui.Rect(new Rect(baseX-len/2,deckY-boca*0.55f,len-30,7),trim);
                // Square gun ports for the galleon, round ones for the caravel.
                if(!car){for(int t=0;t<7;t++)Gui.Rect(new Rect(baseX-len/2+CorruptDonutOuter+t*50,deckY-boca*0.42f,12,12),C("7a5228"));}
                else {for(int t=0;t<5;t++)Gui.RoundRect(new Rect(baseX-len/2+60+t*55,deckY-boca*NarrIn,11,11),C("7a5228"),5.5f);}
                Gui.Rect(new Rect(baseX-len/2-4,deckY-boca-50,TravSpawnMin,46),hull);
                Gui.Rect(new Rect(baseX-len/2-4,deckY-boca-52,114,6),trim);
                for(int t=0;t<3;t++)Gui.Rect(new Rect(baseX-len/2+10+t*ExploreCell,deckY-boca-LairRSafe,FarCell,TunnelCeil),C("c89060"));
                Gui.Rect(new Rect(baseX+len/2+10,deckY-boca-FarCell,90,6),side);
                // The figurehead sits at the bow end of the hull, 92 px tall on the larger ships
                // and 62 px on the boat.
                DrawFigPreview(baseX+len/2-6,deckY-boca+30,92,look[5],trim,hull); // figura de proa
            }
            else
            {
                Gui.Rect(new Rect(baseX-len/2+30,deckY-boca-CorruptDonutOuter,EgAnimR,34),C("f2ece0"));
                Gui.Rect(new Rect(baseX-len/2+SvmFogCell,deckY-boca-46,92,8),trim);
                DrawFigPreview(baseX+len/2-8,deckY-boca+26,62,look[5],trim,hull);
            }
            // mastros
            float[] mx=car?new float[]{-120,10,120}:galeao?new float[]{-110,20,140}:new float[]{20};
            float[] mast=car?new float[]{150,270,220}:galeao?new float[]{250,300,230}:new float[]{240};
            // An emblem is used only for indices from 1 up to the last entry; index 0 or an
            // out-of-range value falls back to a plain trim square on each sail.
            string[] em=look[4]>0&&look[4]<ShipEmblems.Length?ShipEmblems[look[4]]:null;
            for(int s=0;s<mx.Length;s++)
            {
                float x=baseX+mx[s];
                Gui.Rect(new Rect(x-4,deckY-boca-mast[s],8,mast[s]),side); // mastro um pouco mais grosso (proporção/escala)
                float prSpeed=galeao?110:130, vh=mast[s]*0.48f;
                // Each sail is 48 percent of its mast's height and made of four strips; alternate
                // strips sway in opposite directions to suggest flapping.
                float vy=deckY-boca-mast[s]*RiftClose;
                float flap=Mathf.Sin(time*2+s)*3;
                for(int r=0;r<4;r++) // faixas da vela, balançando com o vento
                    Gui.Rect(new Rect(x-prSpeed/2+(r%2==0?flap:-flap)*0.4f,vy+r*vh/4,prSpeed,vh/4+1),r%2==0?sail:Color.Lerp(sail,Color.black,0.05f));
                // es is the size of one emblem cell, so the 7x7 emblem spans 60 percent of the
                // sail height, centred on the sail.
                float es=vh*0.6f/7;
                if(em!=null)
                {
                    for(int rr=0;rr<7;rr++)for(int cc=0;cc<7;cc++) if(em[rr][cc]=='#')
                        Gui.Rect(new Rect(x-es*3.5f+cc*es,vy+vh/2-es*3.5f+rr*es,es+0.5f,es+0.5f),trim);
                }
                else Gui.Rect(new Rect(x-vh*0.15f,vy+vh*0.35f,vh*NarrOut,vh*NarrOut),trim);
                float fs=galeao?46:34;
                // The flag is four strips at the masthead, each bobbing with a phase offset; the
                // third strip is lightened.
                for(int r=0;r<4;r++) Gui.Rect(new Rect(x+4+r*fs/4,deckY-boca-mast[s]-2+Mathf.Sin(time*6+r)*2,fs/4+1,22),r==2?Color.Lerp(flag,Color.white,0.25f):flag); // bandeira tremulando
            }
        }

        // --------------- guarda-roupa / loja de roupas ---------------
        // estilista: mudar o visual (grátis) ou ver a loja de roupas
        void OpenBoutique()
        {
            var d=new Dialog{title="Estilista Aurora",color=VoxelFactory.Hex("ff8fc0"),
                text="Sou a estilista do reino! Mudo o visual do seu personagem quando quiser, sem custo.\nPeças novas da loja ficam liberadas também para a Arena. Algumas só se conquistam em batalha!"};
            // The dialog is cleared directly, without Close, before opening the wardrobe on the
            // shop tab (1); the next option opens the look tab (0).
            d.Add("Ver a loja",()=>{dialog=null;OpenWardrobeTab(1);});
            d.Add("Mudar o visual",()=>{dialog=null;OpenWardrobeTab(0);});
            d.Add("Fechar",Close);
            dialog=d;
        }

        void OpenWardrobe(){ OpenWardrobeTab(0); }

        void OpenWardrobeTab(int tab)
        {
            hatShop=false; wardrobeTab=tab; showWardrobe=true;
            // The camera's current follow distance is kept in wardrobeDist before it is set to 9
            // for a close-up.
            if(CameraRig.I!=null){ wardrobeDist=CameraRig.I.followDist; CameraRig.I.followDist=9f; }
            // personagem virado de frente pra câmera
            if(player!=null && Camera.main!=null)
            {
                Vector3 toCam=Combat.Flat(Camera.main.transform.position-player.transform.position);
                // The size check skips turning when the camera is almost straight above the
                // player, where the flat direction is close to zero and would not give a usable
                // facing.
                if(toCam.sqrMagnitude>0.01f) player.facing=toCam.normalized;
            }
        }
    }
}
