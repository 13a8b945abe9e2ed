/*
 * Draws the emote wheel and handles its input, along with the emote shop, the emote grid in the
 * collections page and two small item helpers. The wheel has two modes. While L is held, the
 * player aims from the point where L was pressed and releasing L plays the emote. A quick tap of L
 * leaves the wheel open in edit mode, which adds the F5-F8 bar and an owned-emote catalogue, and
 * lets the player click or drag to use or rearrange emotes. Wheel state is kept in shared fields
 * (emoteWheel, wheelHold, wheelHover, wheelPress, wheelDragId, wheelDragFrom) that persist across
 * IMGUI events. The key handlers at the top of DrawEmoteWheel therefore read the wheelHover value
 * built on an earlier pass. Shop selection lives in emoteShopSel, and DrawCollEmotes fills collTip
 * for DrawCollTip to show afterwards.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Collections;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Multiplayer;
using Newtonsoft.Json;
using Random = UnityEngine.Random;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Runs once per IMGUI event while the wheel is open. The key and mouse handlers near the
        /// top read wheelHover from the previous pass, because wheelHover is cleared and rebuilt
        /// further down in this same pass.
        /// </summary>
        void DrawEmoteWheel(){
            if(!emoteWheel)return;
            Event e=Event.current;
            bool hold=wheelHold;
            // In hold mode the wheel sits at screen center. In edit mode it shifts 200px left and
            // up, leaving room for the catalogue on its right and the F5-F8 bar below it.
            Vector2 c=hold?new Vector2(Gui.W/2,Gui.H/2):new Vector2(Gui.W/2-200,Gui.H/2-CorruptDonutOuter);
            float r2=TravHubR,r3=92,r4=262;// grid de edição fica em volta, à esquerda
            // 🔒 direção do mouse NÃO segue o jogador: é registrada no instante em que o L é apertado
            // (em qualquer ponto da tela). Sem isso, virar para outro lado trocaria o emote só de se mexer.
            Vector2 m=e.mousePosition;
            // The aiming origin is captured only on the first hold pass, and it stays fixed until
            // wheelMouseSet is cleared again.
            if(hold&&!wheelMouseSet){wheelMouse0=m;wheelMouseSet=true;}
            Vector2 d=m-c;
            // Consuming L's KeyDown, including key repeats, keeps the held key from reaching later
            // GUI code. Only the KeyUp below acts.
            if(e.type==EventType.KeyDown&&e.keyCode==KeyCode.L)e.Use();// roda fecha no SOLTAR o L
            if(e.type==EventType.KeyUp&&e.keyCode==KeyCode.L&&hold){
                e.Use();
                // toque rápido no L: a roda fica aberta para edição
                if(Time.unscaledTime-emoteWheelOpenT<0.22f){wheelHold=false;return;}
                // The pick comes from the previous pass's hover. All wheel state is cleared before
                // StartEmote, so the emote plays with the wheel already closed.
                int pick=wheelHover;emoteWheel=false;wheelDragId=-1;wheelHold=false;
                if(pick>=0)StartEmote(pick);
                return;
            }
            // Maps F5..F8 to bar index 0..3 by keycode offset, so F7 gives 2. This only works
            // while an emote is hovered, either a wheel slot or an owned catalogue card.
            if(e.type==EventType.KeyDown&&wheelHover>=0&&e.keyCode>=KeyCode.F5&&e.keyCode<=KeyCode.F8){SetEmoteBar((int)e.keyCode-(int)KeyCode.F5,wheelHover);e.Use();}
            Gui.Rect(new Rect(0,0,Gui.W,Gui.H),new Color(.02f,.010f,.06f,.42f));
            // Open animation progress runs from 0 to 1 over 0.16s of unscaled time, so it plays
            // even when the game is paused.
            float acendapilastra=Mathf.Clamp01((Time.unscaledTime-emoteWheelOpenT)/.16f);
            // abrir scales every radius on the wheel, giving the open animation its overshoot via
            // EaseBack. ro3 is the animated outer radius.
            float abrir=RiftClose+.150f*EaseBack(acendapilastra),ro3=r4*abrir;
            Gui.RoundRect(new Rect(c.x-ro3-6,c.y-ro3-6,(ro3+6)*2,(ro3+6)*2),new Color(1,1,1,.08f),ro3+6);
            Gui.RoundRect(new Rect(c.x-ro3,c.y-ro3,ro3*2,ro3*2),new Color(.060f,.040f,.120f,.82f),ro3);
            // hover: um emote por eixo (45° cada), a partir do centro
            int hov=-1;float ad=d.magnitude;
            if(hold){// mira a partir de onde o L foi apertado
                Vector2 dm=m-wheelMouse0;
                // Atan2(x,-y) measures the angle clockwise from straight up in screen space (where
                // y points down). Dividing by 45 and rounding picks the nearest of 8 sectors. For
                // dm=(30,0) the angle is 90°, giving slot 2. At 350° the result rounds to 8, and
                // %8 wraps it to slot 0. Movements under 26px select nothing.
                if(dm.magnitude>26)hov=Mathf.RoundToInt(Mathf.Repeat(Mathf.Atan2(dm.x,-dm.y)*Mathf.Rad2Deg,360)/45)%8;
            } else if(ad>r3*.8f&&ad<r4*NormDmg)hov=Mathf.RoundToInt(Mathf.Repeat(Mathf.Atan2(d.x,-d.y)*Mathf.Rad2Deg,360)/45)%8;
            for(int i=0;i<8;i++){
                // Divider dots sit at half-sector angles (22.5°, 67.5°, …), between the slot
                // centers placed at whole multiples of 45°.
                float ang=(i+.5f)*45*Mathf.Deg2Rad;// divisórias entre os setores
                Vector2 dir=new Vector2(Mathf.Sin(ang),-Mathf.Cos(ang));
                for(float rr=r3+10;rr<ro3-8;rr+=TunnelCeil)
                {Vector2 p=c+dir*rr;Gui.RoundRect(new Rect(p.x-2,p.y-2,4,4),new Color(1,1,1,.14f),2);}
            }
            // drag is snapshotted before the slot loop, so a drag that starts later in this pass
            // only takes effect on the next event.
            wheelHover=-1;bool drag=wheelDragId>=0;
            for(int i=0;i<8;i++){
                int eid=WheelAt(i);
                float ang=i*45*Mathf.Deg2Rad;
                // Slot i sits at i·45° clockwise from the top, using the same angle convention as
                // the hover math, so hov and i refer to the same slot.
                Vector2 p=c+new Vector2(Mathf.Sin(ang),-Mathf.Cos(ang))*r2*abrir;
                bool sel=i==hov;float rr=(sel?CathGarden:50)*abrir;
                Rect rct=new Rect(p.x-rr,p.y-rr,rr*2,rr*2);
                // The slot being dragged from is drawn as empty, so it reads as the vacated spot.
                // It brightens while hovered during a drag, to mark a drop target.
                if(eid<0||(drag&&wheelDragFrom==i)){// slot vazio
                    Gui.RoundRect(rct,new Color(1,1,1,(sel&&drag)?.16f:.04f),rr);Gui.RoundFrame(rct,new Color(1,1,1,(sel&&drag)?RollTime:.16f),2,rr);
                    if(eid<0)Gui.Text(rct,"+",AscMax,new Color(1,1,1,AltarStepRise),TextAnchor.MiddleCenter,0);
                }else{
                    EmoteDef ed=Emotes.All[eid];Color rc=Emotes.RarityColor(ed.rarity);
                    // wheelHover is only set when not dragging. This means the tooltip and the
                    // F-key binding follow the dragged emote rather than the slot under it.
                    if(sel&&!drag)wheelHover=eid;
                    if(sel)Gui.RoundRect(new Rect(p.x-rr-10,p.y-rr-10,(rr+10)*2,(rr+10)*2),new Color(rc.r,rc.g,rc.b,.22f),rr+10);
                    Gui.RoundRect(rct,sel?new Color(rc.r*NarrIn,rc.g*NarrIn,rc.b*NarrIn,.95f):new Color(.12f,.10f,.20f,.95f),rr);
                    Gui.RoundFrame(rct,new Color(rc.r,rc.g,rc.b,sel?1:RollTime),sel?3:2,rr);
                    float ir=rr*1.05f;
                    float bob=sel?Mathf.Sin(Time.unscaledTime*8)*3:0;// flutua (8 rad/s, amplitude 3px)
                    MapIcons.Glyph(new Rect(p.x-ir/2,p.y-ir/2-6+bob,ir,ir),ed.icon,Color.white);
                    Gui.TextFit(new Rect(p.x-rr,p.y+rr*.42f,rr*2,AltarTopR),ed.name,PHay,sel?Color.white:new Color(1,1,1,.75f),TextAnchor.MiddleCenter,1);
                    // Shows a key cap (5-8) on a slot whose emote is also bound to one of the four
                    // bar keys. An emote bound to several keys gets one cap per key, drawn on the
                    // same spot.
                    for(int b=0;b<4;b++)if(EmoteBar(b)==eid)Gui.KeyCap(new Rect(p.x+rr*.55f,p.y-rr*.95f,22,22),(b+5).ToString());
                }
                // clicar usa; o ARRASTE (depois de andar 8px) reorganiza a roda
                if(sel&&eid>=0&&e.type==EventType.MouseDown&&e.button==0&&!drag){wheelPress=i;wheelPressPos=m;e.Use();}// 🔒 press SEM preview: só vira arraste se passar de 8px
            }
            // Movement of more than 8px from the press point turns the press into a drag of that
            // slot's emote. wheelDragFrom remembers the source slot so the drop can swap with it.
            if(wheelPress>=0&&e.type==EventType.MouseDrag){if((m-wheelPressPos).magnitude>8){wheelDragId=WheelAt(wheelPress);wheelDragFrom=wheelPress;wheelPress=-1;e.Use();}}
            // A release without a drag plays the emote only if the cursor is still over the same
            // non-empty slot. Releasing elsewhere just cancels the press.
            if(wheelPress>=0&&e.type==EventType.MouseUp&&e.button==0){int pp=wheelPress;wheelPress=-1;e.Use();if(WheelAt(pp)>=0&&hov==pp){emoteWheel=false;StartEmote(WheelAt(pp));return;}}
            // miolo da roda: tooltip
            float ri=r3*abrir;Gui.RoundRect(new Rect(c.x-ri,c.y-ri,ri*2,ri*2),new Color(.10f,.080f,.18f,.96f),ri);
            Gui.RoundFrame(new Rect(c.x-ri,c.y-ri,ri*2,ri*2),new Color(1,1,1,.2f),2,ri);
            // The hub shows the hovered emote, and otherwise the one being dragged. When neither
            // exists it shows the title and a usage hint.
            int tip=wheelHover>=0?wheelHover:wheelDragId;
            if(tip>=0){EmoteDef ed=Emotes.All[tip];
                Gui.TextFit(new Rect(c.x-ri+10,c.y-CorruptCrossL,ri*2-GalHoldZ1,26),ed.name,PStar,Color.white,TextAnchor.MiddleCenter,1);
                Gui.Text(new Rect(c.x-ri,c.y-FarCell,ri*2,GalHoldZ1),Emotes.RarityName(ed.rarity).ToUpperInvariant(),PHay,Emotes.RarityColor(ed.rarity),TextAnchor.MiddleCenter,1);
                // Emotes with dur<=0 get the "repeats until you move" note. Timed emotes leave
                // this line blank.
                Gui.Text(new Rect(c.x-ri,c.y+8,ri*2,GalHoldZ1),ed.dur<=0?"repete até se mexer":"",PTile,new Color(1,1,1,.5f),TextAnchor.MiddleCenter,1);
            }else{Gui.Text(new Rect(c.x-ri,c.y-30,ri*2,30),"EMOTES",PObsidian,Gui.Accent,TextAnchor.MiddleCenter,2);
                Gui.Text(new Rect(c.x-ri,c.y+2,ri*2,GalHoldZ1),hold?"mire e solte o L":"clique para usar",12,new Color(1,1,1,.55f),TextAnchor.MiddleCenter,1);}
            // Hold mode stops here, so the bar, the catalogue and all drag-and-drop handling exist
            // only in edit mode. Right-click closes the wheel without playing anything.
            if(hold){// abriu pelo L: fechar = SOLTAR o L
                Gui.Text(new Rect(0,c.y+ro3+AltarTopR,Gui.W,SvmFogCell),"Mire no emote e solte o L para usar  •  toque rápido no L abre a roda de edição  •  atalhos F5-F8",14,new Color(1,1,1,.8f),TextAnchor.MiddleCenter,2);
                if(e.type==EventType.MouseDown&&e.button==1){emoteWheel=false;wheelHold=false;e.Use();}
                return;}
            // uso rápido permanente (F5-F8)
            float bSz=84,by=c.y+ro3+26,bx0=c.x-(bSz*4+18*3)/2;int binHov=-1;
            for(int b=0;b<4;b++){
                Rect br=new Rect(bx0+b*(bSz+AltarTopR),by,bSz,bSz);
                bool binSel=br.Contains(m);if(binSel)binHov=b;
                // EmoteBar(b) is used directly as an index into Emotes.All, so each bar key must
                // always hold a valid emote index.
                int eid=EmoteBar(b);EmoteDef ed=Emotes.All[eid];
                // A bar box lights with the accent color only while a drag hovers it, marking it
                // as a drop target.
                Gui.Slot(br,binSel&&drag,(binSel&&drag)?Gui.Accent:Emotes.RarityColor(ed.rarity),TunnelCeil);
                MapIcons.Glyph(new Rect(br.x+GalHoldZ1,br.y+TunnelCeil,bSz-CorruptDonutOuter,bSz-CorruptDonutOuter),ed.icon,Color.white);
                Gui.TextFit(new Rect(br.x+2,br.yMax-22,bSz-4,AltarTopR),ed.name,PTile,new Color(1,1,1,.8f),TextAnchor.MiddleCenter,1);
                Gui.KeyCap(new Rect(br.x-10,br.y-8,30,22),"F"+(b+5));
            }
            // catálogo de emotes: arraste para a roda ou para as teclas
            Rect panel=new Rect(c.x+ro3+CorruptDonutOuter,c.y-300,LumberRegrow,640);
            Gui.RoundRect(panel,new Color(.05f,.040f,.10f,.92f),FarCell);Gui.RoundFrame(panel,new Color(1,1,1,.16f),1.5f,FarCell);
            Gui.Text(new Rect(panel.x+AltarTopR,panel.y+12,panel.width-GlHalf,26),"SEUS EMOTES",PStar,VoxelFactory.Hex("ffb43a"),TextAnchor.MiddleLeft,2);
            Gui.Text(new Rect(panel.x+AltarTopR,panel.y+LairRSafe,panel.width-GlHalf,GalHoldZ1),"arraste para a roda ou para as teclas F5-F8",PHay,new Color(1,1,1,.6f),TextAnchor.MiddleLeft,1);
            Rect view=new Rect(panel.x+12,panel.y+66,panel.width-SvmFogCell,panel.height-DomeDown);int n=Emotes.All.Length;
            bool inList=panel.Contains(m);
            // Content height is the row count, ceil(n/3), times 120px. For n=10 that is (10+2)/3=4
            // rows, or 480px.
            emoteListScroll=GUI.BeginScrollView(view,emoteListScroll,new Rect(0,0,view.width-AltarTopR,((n+3-1)/3)*120));
            // The mouse position is re-read inside the scroll view, because there it is in
            // scrolled content coordinates and not screen coordinates.
            Vector2 lm=Event.current.mousePosition;// lm (!= m) pra não conflitar com o m da direção do mouse da roda
            for(int i=0;i<n;i++){
                EmoteDef ed=Emotes.All[i];bool own=EmoteOwned(i);Color rc=Emotes.RarityColor(ed.rarity);
                Rect cr=new Rect(i%3*EgCell,i/3*120,120,112);
                // The inList check stops cards scrolled outside the panel from reacting to the
                // cursor.
                bool ch=cr.Contains(lm)&&inList;
                Gui.RoundRect(cr,own?new Color(rc.r*.20f,rc.g*.20f,rc.b*AltarStepRise,ch?1:.9f):new Color(1,1,1,.03f),12);
                Gui.RoundRect(new Rect(cr.x,cr.yMax-5,cr.width,5),new Color(rc.r,rc.g,rc.b,own?RiftClose:AltarStepRise),3);
                Gui.RoundFrame(cr,new Color(rc.r,rc.g,rc.b,ch&&own?1:own?NarrIn:.15f),ch&&own?2.5f:1.2f,12);
                MapIcons.Glyph(new Rect(cr.center.x-26,cr.y+12,52,52),ed.icon,own?Color.white:new Color(1,1,1,.2f));
                Gui.TextFit(new Rect(cr.x+4,cr.y+68,112,GalHoldZ1),ed.name,PHay,own?Color.white:new Color(1,1,1,.35f),TextAnchor.MiddleCenter,1);
                // Owned cards show their rarity. Locked ones show how they are obtained: the
                // season pass, a conquest for any other unlock text, or the shop when unlock is
                // null.
                Gui.Text(new Rect(cr.x,cr.y+87,120,FarCell),own?Emotes.RarityName(ed.rarity):ed.unlock=="Passe de Temporada"?"passe":ed.unlock!=null?"conquista":"Ator",PTile,own?rc:new Color(1,1,1,.35f),TextAnchor.MiddleCenter,1);
                // Hovering a locked card clears wheelHover, so F5-F8 can only bind owned emotes.
                if(ch&&!drag)wheelHover=own?i:-1;
                // Pressing an owned card starts a drag at once, with no 8px threshold.
                // wheelDragFrom=-1 marks the source as the catalogue.
                if(ch&&own&&e.type==EventType.MouseDown&&e.button==0){wheelDragId=i;wheelDragFrom=-1;e.Use();}
            }
            GUI.EndScrollView();
            if(drag){// fantasma do emote arrastado na ponta do mouse
                EmoteDef ed=Emotes.All[wheelDragId];Color rc=Emotes.RarityColor(ed.rarity);
                Rect gh=new Rect(m.x-TrSpeed,m.y-TrSpeed,68,68);
                Gui.RoundRect(gh,new Color(rc.r*.4f,rc.g*.4f,rc.b*.4f,.9f),TrSpeed);Gui.RoundFrame(gh,rc,2.5f,TrSpeed);
                MapIcons.Glyph(new Rect(gh.x+12,gh.y+12,CorruptCrossL,CorruptCrossL),ed.icon,Color.white);
                if(e.type==EventType.MouseUp){// soltou: reorganiza a roda
                    int[] sl=WheelSlots();
                    // Dropping on a wheel slot puts the emote there. If it came from the
                    // catalogue, copies in other slots are removed so each emote appears once. If
                    // it came from another slot, the previous occupant moves into the vacated
                    // slot. For example, with A in slot 1 and B in slot 4, dragging A onto 4
                    // leaves B in 1.
                    if(hov>=0){int evict=sl[hov];for(int j=0;j<8;j++)if(j!=hov&&sl[j]==wheelDragId&&wheelDragFrom<0)sl[j]=-1;sl[hov]=wheelDragId;if(wheelDragFrom>=0&&wheelDragFrom!=hov)sl[wheelDragFrom]=evict;Sfx.Play(Snd.Click,.5f,1.3f);}
                    else if(binHov>=0)SetEmoteBar(binHov,wheelDragId);// troca o emote do atalho
                    else if(wheelDragFrom>=0&&(inList||ad>r4*NormDmg)){sl[wheelDragFrom]=-1;Sfx.Play(Snd.Click,.4f,.8f);}
                    // The save happens on every drop, whichever branch ran, and the drag state is
                    // cleared.
                    WorldSave.Save();wheelDragId=-1;wheelDragFrom=-1;e.Use();
                }
            }
            Gui.Text(new Rect(0,by+bSz+12,Gui.W,SvmFogCell),"Clique no emote da roda para usar  •  arraste da lista para trocar  •  passe o mouse e aperte F5-F8 para o atalho  •  L ou Esc fecha",14,new Color(1,1,1,.8f),TextAnchor.MiddleCenter,2);
            Gui.Text(new Rect(0,by+bSz+GlHalf,Gui.W,22),"Mais emotes com o Ator, perto do karaokê de Himmelstor",PHay,new Color(1,.8f,.5f,RollTime),TextAnchor.MiddleCenter,1);
            // Right-click in edit mode closes the wheel and drops any drag in progress, without
            // applying it.
            if(e.type==EventType.MouseDown&&e.button==1){emoteWheel=false;wheelDragId=-1;e.Use();}
        }
        /// <summary>
        /// Spawns the emote vendor NPC at pos, with a fixed appearance, and opens OpenActorDialog
        /// when the player interacts with it.
        /// </summary>
        void BuildActor(Vector3 pos){
            MakeNpc("Ator Benício","Emotes e danças",pos,new CharacterLook{gender=0,hairStyle=5,eyeStyle=1,outfitStyle=3,accessory=2,hairO=C(""),skinO=C(""),eyeO=C(""),outfitO=C(""),accentO=C("")},
                OpenActorDialog);
        }
        void OpenActorDialog(){
            Dialog d=new Dialog{title="Ator Benício",color=VoxelFactory.Hex("ffb43a"),
                text="Ah, um público! Todo aventureiro precisa de presença de palco.\nEnsino emotes de todas as raridades: dos comuns aos lendários. Alguns só se conquistam: tire S no Difícil do Dedos Nervosos ou chegue ao nível 50 e eu te mostro.\nUse a roda de emotes com a tecla L e coloque seus favoritos nas teclas F5 a F8."};
            // The shop opens with the previous selection clamped into the catalogue's range.
            d.Add("Ver os emotes",()=>{dialog=null;showEmoteShop=true;emoteShopSel=Mathf.Clamp(emoteShopSel,0,Emotes.All.Length-1);});
            d.Add("Abrir a roda de emotes (L)",()=>{dialog=null;ToggleEmoteWheel();});
            d.Add("Fechar",Close);
            dialog=d;
        }
        void DrawEmoteShop(){
            // Lays out a fixed 1120×660 box centered on screen. The left side is a 4-column
            // catalogue where clicking a card selects it. The right side shows the details of the
            // selected emote along with try, buy or bind actions.
            Rect box=new Rect(Gui.W/2-560,Gui.H/2-SerpentR,1120,660);
            Gui.GlassPanel(box,GalHoldZ1);Color acc=VoxelFactory.Hex("ffb43a");
            Gui.RoundRect(new Rect(box.x+GalHoldZ1,box.y,box.width-CorruptDonutOuter,4),acc,2);
            Gui.Text(new Rect(box.x+28,box.y+FarCell,ReviveWait,TrSpeed),"EMOTES DO ATOR",FounderTitle,acc,TextAnchor.UpperLeft,2);
            Gui.Text(new Rect(box.x+28,box.y+50,700,22),"Compre com Ygras ou conquiste. Os seus ficam na roda (L) e nas coleções do inventário.",15,new Color(1,1,1,RollTime),TextAnchor.UpperLeft,1);
            Gui.Gold(new Rect(box.xMax-FallFxR,box.y+GalHoldZ1,TreeGuideArtS,30),Save.gold,20,TextAnchor.UpperRight);
            if(Gui.GlassClose(new Rect(box.xMax-56,box.y+TunnelCeil,CorruptDonutOuter,CorruptDonutOuter))){showEmoteShop=false;return;}
            Rect left=new Rect(box.x+22,box.y+86,720,box.height-106);
            // The row count rounds up, so a partial last row still gets scroll space.
            int cols=4;int rows=(Emotes.All.Length+cols-1)/cols;
            emoteShopScroll=GUI.BeginScrollView(left,emoteShopScroll,new Rect(0,0,left.width-AltarTopR,rows*HeroRaidDrop));
            for(int i=0;i<Emotes.All.Length;i++){
                EmoteDef ed=Emotes.All[i];
                Rect cr=new Rect(i%cols*178,i/cols*HeroRaidDrop,168,EgShowR);
                bool own=EmoteOwned(i);bool chosen=emoteShopSel==i;
                Color rc=Emotes.RarityColor(ed.rarity);
                Gui.RoundRect(cr,new Color(rc.r*.18f,rc.g*.18f,rc.b*.22f,.95f),TunnelCeil);
                Gui.RoundRect(new Rect(cr.x,cr.yMax-6,cr.width,6),new Color(rc.r,rc.g,rc.b,RiftClose),3);
                Gui.RoundFrame(cr,chosen?Color.white:new Color(rc.r,rc.g,rc.b,.55f),chosen?3:1.5f,TunnelCeil);
                MapIcons.Glyph(new Rect(cr.center.x-TrSpeed,cr.y+TunnelCeil,68,68),ed.icon,own?Color.white:new Color(1,1,1,.55f));
                Gui.TextFit(new Rect(cr.x+6,cr.y+88,156,22),ed.name,15,own?Color.white:new Color(1,1,1,.8f),TextAnchor.MiddleCenter,1);
                string stat=own?"✓ seu":ed.unlock=="Passe de Temporada"?"passe de temporada":ed.unlock!=null?"conquista":ed.price.ToString("N0")+" Ygras";
                Gui.Text(new Rect(cr.x,cr.y+112,168,GalHoldZ1),stat,PHay,own?new Color(.5f,1,.6f):ed.unlock!=null?rc:new Color(1,RiftClose,.4f),TextAnchor.MiddleCenter,1);
                // An invisible button over the whole card makes the entire card clickable for
                // selection, without changing how it looks.
                if(GUI.Button(cr,GUIContent.none,GUIStyle.none)){emoteShopSel=i;Sfx.Play(Snd.Click,.35f,1.2f);}
            }
            GUI.EndScrollView();
            // detalhe do emote selecionado
            int sel=Mathf.Clamp(emoteShopSel,0,Emotes.All.Length-1);EmoteDef d=Emotes.All[sel];Color dc=Emotes.RarityColor(d.rarity);
            Rect right=new Rect(left.xMax+AltarTopR,left.y,box.xMax-left.xMax-CorruptDonutOuter,left.height);
            Gui.GlassInset(right,FarCell);
            Rect big=new Rect(right.center.x-ExploreRadius,right.y+22,140,140);
            Gui.RoundRect(big,new Color(dc.r*NarrOut,dc.g*NarrOut,dc.b*NarrOut,.95f),ExploreRadius);
            Gui.RoundFrame(big,dc,3,ExploreRadius);
            float bob=Mathf.Sin(Time.unscaledTime*3)*4;
            MapIcons.Glyph(new Rect(big.x+28,big.y+28+bob,84,84),d.icon,Color.white);
            Gui.TextFit(new Rect(right.x+TunnelCeil,big.yMax+TunnelCeil,right.width-28,30),d.name,24,Color.white,TextAnchor.MiddleCenter,2);
            Gui.Text(new Rect(right.x,big.yMax+46,right.width,22),Emotes.RarityName(d.rarity).ToUpperInvariant(),15,dc,TextAnchor.MiddleCenter,1);
            Gui.Para(new Rect(right.x+GalHoldZ1,big.yMax+76,right.width-CorruptDonutOuter,60),d.desc,15,new Color(1,1,1,.8f));
            float ay=big.yMax+146;
            if(d.unlock!=null&&!EmoteOwned(sel)){Gui.Para(new Rect(right.x+GalHoldZ1,ay,right.width-CorruptDonutOuter,CorruptCrossL),"Como conquistar: "+d.unlock,14,dc);ay+=50;}
            // Trying an emote works whether or not it is owned. It closes the shop first and calls
            // StartEmote with false as its second argument.
            if(Gui.Button(new Rect(right.x+GalHoldZ1,ay,right.width-CorruptDonutOuter,42),"Experimentar",Gui.PanelLight,PCrystal)){showEmoteShop=false;StartEmote(sel,false);}
            ay+=50;
            bool own2=EmoteOwned(sel);
            // The buy button appears only for unowned emotes with no unlock condition. Conquest
            // and pass emotes show the unlock text instead.
            if(!own2&&d.unlock==null){
                bool afford=Save.gold>=d.price;
                if(Gui.Button(new Rect(right.x+GalHoldZ1,ay,right.width-CorruptDonutOuter,52),"Comprar  •  "+d.price.ToString("N0")+" Ygras",afford?Color.Lerp(dc,Color.black,.35f):Gui.PanelLight,PStar)){
                    // When gold is short, nothing is deducted and floating text appears 2.4 units
                    // above the player.
                    if(!afford){Fx.Text("Ygras insuficientes",player.transform.position+Vector3.up*2.4f,new Color(1,.5f,.4f),.9f,1.2f);}
                    else{Save.gold-=d.price;Sfx.Play(Snd.Coin,.6f,1f);GrantEmote(sel,true);}
                }
            }else if(own2){
                // atalho rápido na hora
                Gui.Text(new Rect(right.x,ay,right.width,22),"Colocar na tecla:",14,new Color(1,1,1,RollTime),TextAnchor.MiddleCenter,1);
                // Splits the panel width into four equal key buttons, with 8px between them. A
                // button is highlighted when that key already holds the selected emote.
                float tw=(right.width-CorruptDonutOuter-SvmFogCell)/4;for(int b=0;b<4;b++){if(Gui.Button(new Rect(right.x+GalHoldZ1+b*(tw+8),ay+26,tw,CorruptCrossL),(b+5).ToString(),Gui.PanelLight,20,EmoteBar(b)==sel))SetEmoteBar(b,sel);}
            }
        }
        /// <summary>
        /// Draws the emotes section of the collections page as a 4-column grid of 46px rows under a
        /// header showing the owned count. It returns the y where the next section should start.
        /// Hovering a card only assigns collTip, leaving it for DrawCollTip to draw later.
        /// </summary>
        float DrawCollEmotes(float y,float w){
            int own=0;for(int i=0;i<Emotes.All.Length;i++)if(EmoteOwned(i))own++;
            y=CollHeader(y,w,"EMOTES",own+"/"+Emotes.All.Length+"  •  roda de emotes: L",VoxelFactory.Hex("ffb43a"));
            float cw=(w-AltarTopR)/4,ch=CorruptDonutOuter,rowH=46;
            Vector2 m=Event.current.mousePosition;
            for(int i=0;i<Emotes.All.Length;i++){
                EmoteDef ed=Emotes.All[i];bool own2=EmoteOwned(i);Color rc=Emotes.RarityColor(ed.rarity);
                Rect cr=new Rect(i%4*(cw+6),y+i/4*rowH,cw,ch);
                Gui.RoundRect(cr,own2?new Color(rc.r*.22f,rc.g*.22f,rc.b*.26f,.95f):new Color(1,1,1,.04f),10);
                Gui.RoundFrame(cr,new Color(rc.r,rc.g,rc.b,own2?.8f:.2f),1.5f,10);
                MapIcons.Glyph(new Rect(cr.x+8,cr.y+8,SvmFogCell,SvmFogCell),ed.icon,own2?Color.white:new Color(1,1,1,AltarStepRise));
                Gui.TextFit(new Rect(cr.x+LairRSafe,cr.y,cw-CorruptCrossL,ch),ed.name,PHay,own2?Color.white:new Color(1,1,1,.35f),TextAnchor.MiddleLeft,1);
                if(cr.Contains(m))collTip=ed.name+"  •  "+Emotes.RarityName(ed.rarity)+"\n"+ed.desc+"\n"+(own2?"Liberado  •  use pela roda de emotes (L)":ed.unlock!=null?"Conquista: "+ed.unlock:"Ator Benício (Himmelstor): "+ed.price.ToString("N0")+" Ygras");
            }
            // Rows round up. For 10 emotes, (10+3)/4=3 rows, which is 138px plus the trailing
            // spacing.
            return y+((Emotes.All.Length+3)/4*rowH)+TunnelCeil;
        }
        /// <summary>
        /// Draws the tooltip text that DrawCollEmotes left in collTip, offset from the cursor. The
        /// Min clamps pull the 370×86 box back inside the right and bottom screen edges, and
        /// nothing is drawn when collTip is empty.
        /// </summary>
        void DrawCollTip(){
            if(string.IsNullOrEmpty(collTip))return;
            Vector2 m=Event.current.mousePosition;
            Rect r=new Rect(Mathf.Min(m.x+AltarTopR,Gui.W-390),Mathf.Min(m.y+AltarTopR,Gui.H-100),370,86);
            Gui.RoundRect(r,new Color(.05f,.040f,.10f,.96f),10);Gui.RoundFrame(r,new Color(1,1,1,AltarStepRise),1.5f,10);
            Gui.Para(new Rect(r.x+12,r.y+8,r.width-SvmFogCell,r.height-FarCell),collTip,14,Color.white);
        }
        /// <summary>
        /// Maps stat indices 0-6 to atk, hp, def, crit, aspd, speed and cdr. Any other index,
        /// including negative ones, returns skill.
        /// </summary>
        static float PlusStat(Item it,int i){
            switch(i){case 0:return it.atk;case 1:return it.hp;case 2:return it.def;case 3:return it.crit;case 4:return it.aspd;case 5:return it.speed;case 6:return it.cdr;default:return it.skill;}
        }
        /// <summary>
        /// Gives equipped runes and other equipped items different labels, and returns an empty
        /// string for items that are not equipped.
        /// </summary>
        string PlusTag(Item it){return Save.IsEquipped(it)?(it.type==ItemType.Rune?"engastada":"em uso"):"";}
    }
}
