/*
 * Runs the marriage and family feature around the Cathedral of Himmelstor, and builds and shades
 * the distant terrain around the player. The cathedral code switches on its effects near a fixed
 * point, opens the priest dialog that sends proposals, and handles relay messages of kinds 52 to
 * 59, updating Save.family and Save.spouse and saving after each change. Two hash sets record
 * outgoing proposals and invites, so only replies to requests this client sent are accepted. The
 * far-terrain code builds mesh data in background tasks, uploads it on the main thread when a
 * ready flag is set, and sets shader parameters and a 64×64 mask every frame.
 */
using System; using System.Collections.Generic; using System.Threading.Tasks; using UnityEngine;
namespace SelvaNex {
public partial class WorldMode : MonoBehaviour
{
 // ===== the Cathedral of Himmelstor =====
 void UpdateCathedralFx(Vector3 pp)
 {
  // The squared distance is compared with 75². The sun root is built lazily on the first approach
  // and is only toggled after that.
  bool near=(pp-CathedralPos).sqrMagnitude<75f*75f;
  if(cathSunRoot==null&&near) BuildCathedralSun();
  if(cathSunRoot!=null&&cathSunRoot.activeSelf!=near) cathSunRoot.SetActive(near);
  if(!near) return;
  // day runs from 0 at full night to 1 at full day, and counts as full day when Background.I is
  // missing.
  float day=Background.I!=null?1f-Background.I.Night:1f;
  // The first light gets 2.4 and the others get NormDmg, both scaled by Lerp(NarrIn,1,day), so at
  // full night the factor is NarrIn.
  if(cathLights!=null)
    for(int i=0;i<cathLights.Length;i++)
      if(cathLights[i]!=null) cathLights[i].intensity=(i==0?2.4f:NormDmg)*Mathf.Lerp(NarrIn,1f,day);
  // Spawning is throttled to one batch every 0.05 s, about 20 per second, whatever the frame rate.
  cathFxT-=Time.deltaTime;
  if(cathFxT>0f) return;
  cathFxT=0.05f;
  using(NetSync.Scope net=NetSync.Local())
  {
   foreach(Vector3 f in cathFountains)
   { float a=UnityEngine.Random.value*Mathf.PI*2f;
     // Each fountain emits one mote per batch, with horizontal speed NormDmg in a random direction
     // and upward speed between 3.5 and 5.
     Fx.Mote(f,new Vector3(Mathf.Cos(a)*NormDmg,3.5f+UnityEngine.Random.value*1.5f,Mathf.Sin(a)*NormDmg),
      C("9adfff"),C("e6faff"),0.12f,NormDmg,9f); }
   if(cathBeams.Count>0)
   { Vector4 b=cathBeams[UnityEngine.Random.Range(0,cathBeams.Count)];
     Color gc=GlassCol(GlassArt[((int)b.w+3)%GlassArt.Length][8][3],0,0);
     // dir is the sign of the beam's z offset, so motes drift away from the cathedral's centre
     // line on either side.
     float dir=Mathf.Sign(b.z), k=UnityEngine.Random.value;
     // The mote lies at fraction k along a segment that falls from height 176 to 170.3, moves 1.2
     // along x, and moves from 0.8 to 4.5 units against dir along z, with up to 0.5 of random
     // jitter.
     Vector3 s=new Vector3(CathedralPos.x+b.x,176f,CathedralPos.z+b.z-dir*0.8f);
     Vector3 e=new Vector3(CathedralPos.x+b.x+1.2f,170.3f,CathedralPos.z+b.z-dir*4.5f);
     Vector3 pos=Vector3.Lerp(s,e,k)+UnityEngine.Random.insideUnitSphere*0.5f;
     // The mote starts 40% toward white at alpha 0.55 and fades to the pure glass colour at alpha
     // 0.
     Color c0=Color.Lerp(gc,Color.white,0.4f); c0.a=0.55f;
     Color c1=gc;c1.a=0f;
     Fx.Mote(pos,UnityEngine.Random.insideUnitSphere*0.08f,c0,c1,0.06f,2.2f,0f); }
  }
 }
 void OpenPriestDialog()
 {
  Dialog dlg=new Dialog{title="Padre Aurélio  -  Catedral de Himmelstor", color=FamilyCol};
  // A married player only sees the divorce and close options. The proposal list is built only for
  // unmarried players.
  if(!string.IsNullOrEmpty(Save.spouse))
  {
   dlg.text="Que alegria rever você! Você é casado(a) com "+Save.spouse
    +". Que a luz de Himmelstor abençoe a sua família.\nFamília: "+FamilyText();
   dlg.Add("Pedir o divórcio",()=>
   { Dialog conf=new Dialog{title="Divórcio?", color=C(""),
      text="Você sai da família e deixa de ser casado(a) com "+Save.spouse+"."};
     // dialog is cleared before LeaveFamily so the confirmation closes even though LeaveFamily
     // opens nothing.
     conf.Add("Confirmar",()=>{dialog=null;LeaveFamily(true);});
     conf.Add("Cancelar",Close);
     dialog=conf; });
   dlg.Add("Fechar",Close); dialog=dlg; return;
  }
  dlg.text="Bem-vindo à Catedral de Himmelstor. Aqui unimos os corações de quem quer formar uma família.\n"
   +"Venha com quem você ama: os dois precisam estar no mesmo grupo e aqui perto do altar.";
  // party members standing near me
  List<uint> nearby=new List<uint>();
  // Only party members whose remote avatar exists and stands within 14 units are listed. Offline,
  // or with no local player, the list stays empty.
  if(WorldNet.Online&&WorldNet.I!=null&&player!=null)
   foreach(uint id in partyIds)
   { WorldNet.Remote r; if(!WorldNet.I.remotes.TryGetValue(id,out r))continue; if(r.f==null)continue;
     if((r.f.transform.position-player.transform.position).sqrMagnitude<14f*14f) nearby.Add(id); }
  if(nearby.Count==0) dlg.text+="\n<color=#ff9cc7>Ninguém do seu grupo está aqui perto agora.</color>";
  foreach(uint id in nearby)
  { uint pid=id; string nm=RemoteName(pid);
    // Names already in the family get no button. pid and nm are captured by the button's callback.
    if(!Save.family.Contains(nm)) dlg.Add("Pedir "+nm+" em casamento",()=>
    { dialog=null;
      // Recording the target lets a later kind-53 acceptance from this peer through.
      pendingProposalsTo.Add(pid);
      // The proposal carries the local family list so the partner can merge it on the wedding.
      WorldNet.I.SendRelay(pid,Pack(52,(w)=>WriteFamily(w)));
      AddChat("Catedral","Você pediu "+nm+" em casamento... esperando a resposta!",FamilyCol);
      Sfx.Play(Snd.Pluck,0.7f,1.2f); }); }
  dlg.Add("Fechar",Close);
  dialog=dlg;
 }
 /// <summary>
 /// Writes a count byte capped at 8, then at most 8 names, with null names sent as empty strings.
 /// ReadFamily reads the same layout: 10 names send the byte 8 and the first 8 names.
 /// </summary>
 void WriteFamily(System.IO.BinaryWriter w)
 { List<string> names=new List<string>(Save.family); w.Write((byte)Mathf.Min(names.Count,8));
   for(int i=0;i<names.Count&&i<8;i++) w.Write(names[i]??""); }
 static List<string> ReadFamily(System.IO.BinaryReader r)
 { List<string> l=new List<string>(); int n=r.ReadByte();
   for(int i=0;i<n;i++) l.Add(r.ReadString()); return l; }
 string FamilyText()
 { if(Save.family==null||Save.family.Count==0) return "só você";
   return string.Join(", ", Save.family); }

 // ----- network -----
 // peers I have proposed to / invited into the family and who have not answered yet
 private readonly HashSet<uint> pendingProposalsTo=new HashSet<uint>();
 private readonly HashSet<uint> pendingFamilyInvites=new HashSet<uint>();
 /// <summary>
 /// who is the sender's display name looked up from its relay id. Each case reads its own payload
 /// from r.
 /// </summary>
 void OnFamilySocial(uint from,byte kind,System.IO.BinaryReader r)
 { string who=RemoteName(from);
   switch(kind)
   {
    case 52: // proposal: the other has already confirmed he wants to get married
    { List<string> theirFam=ReadFamily(r);
      // An already married player refuses with kind 54 and never sees a dialog.
      if(!string.IsNullOrEmpty(Save.spouse)) { WorldNet.I.SendRelay(from,Pack(54,null)); break; } // already married
      proposalFrom=from;
      Dialog dlg=new Dialog{title="Pedido de casamento!", color=FamilyCol};
      dlg.text=who+" pediu você em casamento na Catedral de Himmelstor. Aceita?";
      // The sender's family list read from the message is passed to AcceptWedding.
      dlg.Add("Aceito!",()=>AcceptWedding(from,who,theirFam));
      dlg.Add("Agora não",()=>{WorldNet.I.SendRelay(from,Pack(54,null));Close();});
      dialog=dlg; Sfx.Play(Snd.Pluck,0.8f,1.3f);
      break;
    }
    case 53: // accepted
     // Remove returns false when no proposal to that peer is pending, so unsolicited acceptances
     // are dropped.
     if(!pendingProposalsTo.Remove(from)) break; // no proposal of mine to answer
     Wed(who,ReadFamily(r)); break;
    case 54: // refused
     pendingProposalsTo.Remove(from);
     AddChat("Catedral",who+" não aceitou agora.",new Color(1f,0.7f,0.6f)); break;
    case 55: // invite to join a family
    { List<string> theirFam=ReadFamily(r);
      Dialog dlg=new Dialog{title="Convite de família", color=FamilyCol};
      dlg.text=who+" convidou você para a família ("+string.Join(", ",theirFam)+").\nA família pode construir junto nos terrenos de todos.";
      dlg.Add("Entrar na família",()=>AcceptFamilyInvite(from,who,theirFam));
      dlg.Add("Recusar",Close); dialog=dlg;
      break;
    }
    case 56: // the invited one accepted: add them and tell everyone
     // As with proposals, an acceptance counts only if this client sent the invite.
     if(!pendingFamilyInvites.Remove(from)) break; // not invited by me
     if(!Save.family.Contains(who)&&Save.family.Count<8) Save.family.Add(who);
     AddChat("Família",who+" agora faz parte da família!",FamilyCol);
     // The updated list goes to every online member so that all copies match.
     BroadcastFamily();
     WorldSave.Save(); break;
    case 57: // full list (from my married spouse, or from the founder when I join)
    { List<string> theirFam=ReadFamily(r);
      // Lists are merged only from senders already in the local family.
      if(!Save.family.Contains(who)) break; // not from my family
      foreach(string na in theirFam)
       if(na!=Save.charName&&!Save.family.Contains(na)&&Save.family.Count<8) Save.family.Add(na);
      if(!Save.family.Contains(who)) Save.family.Add(who);
      WorldSave.Save(); break;
    }
    case 59: // chat da família (só membros)
    { string senderName=r.ReadString(), text=r.ReadString();
      // The sender name comes from the message body, not from the relay id, and the chat shows
      // only if that name is a family member.
      if(!Save.family.Contains(senderName)) break;
      AddChat("Família] ["+senderName, text, FamilyCol);
      Sfx.Play(Snd.Click,0.45f,1.7f);
      break; }
    case 58: // left the family
     // The spouse is cleared only when the leaver was the spouse. Nothing changes or saves if the
     // name was not a member.
     if(Save.family.Remove(who))
     { if(Save.spouse==who) Save.spouse="";
       AddChat("Família",who+" saiu da família.",new Color(1f,0.7f,0.6f)); WorldSave.Save(); }
     break;
   }
 }

 /// <summary>
 /// Sets the spouse, adds them, and merges their list the same way as kind 57. It then plays the
 /// celebration, tells the other members and saves.
 /// </summary>
 void Wed(string other,List<string> theirFam)
 { Save.spouse=other; if(!Save.family.Contains(other)) Save.family.Add(other);
   foreach(string na in theirFam) if(na!=Save.charName&&!Save.family.Contains(na)&&Save.family.Count<8) Save.family.Add(na);
   // The celebration falls back to the cathedral position when there is no player object.
   Vector3 at=player!=null?player.transform.position:CathedralPos;
   FamilyCelebrate(at);
   Fx.Banner("CASAMENTO!",Save.charName+"  ♥  "+other,FamilyCol,3.2f);
   AddChat("Catedral","Felicidades! "+Save.charName+" e "+other+" agora são casados.",FamilyCol);
   Sfx.Play(Snd.Gong,0.8f,NormDmg); Sfx.Play(Snd.Victory,0.7f);
   BroadcastFamily(); WorldSave.Save(); }

 void FamilyCelebrate(Vector3 at)
 {
  // Each string is one row of a 7×7 glyph, with '#' marking a filled cell.
  string[] heart=new string[]{".##.##.","#######","#######",".#####.","..###..","...#...","......."}; // a big heart for the new family
  SupportFx.Recorded(()=>
  {
   SupportFx.Glyph(at+Vector3.up*3.2f,heart,FamilyCol,0.16f,2.2f);
   // Sixty motes, half pink and half white, start 5–9 units up inside a 12×12 square, fall slowly
   // and fade to alpha 0 over 4–6 s.
   for(int i=0;i<60;i++)
   { Vector3 pos=at+new Vector3(UnityEngine.Random.Range(-6f,6f),UnityEngine.Random.Range(5f,9f),UnityEngine.Random.Range(-6f,6f));
     Color col=UnityEngine.Random.value<0.5f?C("ff9ecb"):Color.white;
     Fx.Mote(pos,new Vector3(UnityEngine.Random.Range(-0.6f,0.6f),-UnityEngine.Random.Range(0.6f,1.2f),UnityEngine.Random.Range(-0.6f,0.6f)),
      col,new Color(col.r,col.g,col.b,0f),UnityEngine.Random.Range(0.08f,0.14f),UnityEngine.Random.Range(4f,6f),0f); }
   Fx.Ring(at+Vector3.up*0.1f,1f,FamilyCol,36,8f,0.12f,0.16f,1.0f);
  });
 }

 /// <summary>
 /// Members are matched by display name against the connected remotes, and each match gets the full
 /// list as kind 57.
 /// </summary>
 void BroadcastFamily()
 { if(!WorldNet.Online||WorldNet.I==null) return;
   foreach(KeyValuePair<uint,WorldNet.Remote> kv in WorldNet.I.remotes)
     if(kv.Value!=null && Save.family.Contains(kv.Value.name))
       WorldNet.I.SendRelay(kv.Key,Pack(57,(w)=>WriteFamily(w)));
 }
 void InviteToFamily(uint id,string name)
 { if(Save.family.Count>=8) { Toast("Família cheia","no máximo "+8+" pessoas",C("ff8080")); return; }
   List<string> fam=new List<string>(Save.family); fam.Add(Save.charName);
   // Recording the invite lets the kind-56 acceptance from this peer through.
   pendingFamilyInvites.Add(id);
   WorldNet.I.SendRelay(id,Pack(55,(w)=>{ w.Write((byte)Mathf.Min(fam.Count,8));
     for(int i=0;i<fam.Count&&i<8;i++) w.Write(fam[i]??""); }));
   AddChat("Família","Convite de família enviado para "+name+".",FamilyCol); }
 /// <summary>
 /// Online members are told with kind 58 before the list is cleared, since afterwards no remote
 /// would match a family name.
 /// </summary>
 void LeaveFamily(bool announce=true)
 { if(WorldNet.Online&&WorldNet.I!=null)
     foreach(KeyValuePair<uint,WorldNet.Remote> kv in WorldNet.I.remotes)
       if(kv.Value!=null && Save.family.Contains(kv.Value.name))
         WorldNet.I.SendRelay(kv.Key,Pack(58,null));
   Save.family.Clear(); Save.spouse="";
   if(announce) AddChat("Família","Você saiu da família.",new Color(1f,0.7f,0.6f));
   WorldSave.Save(); }

 void DrawFamilyTab(Rect b)
 {
  Event e=Event.current;
  float y=b.y;
  // An empty family shows only the hint text and no leave button.
  if(Save.family.Count==0)
  { Gui.Para(new Rect(b.x,y,b.width-20f,60f),"Você ainda não tem família."
     +"\nCase-se na Catedral de Himmelstor (Padre Aurélio) com alguém do seu grupo, ou aceite um convite de família.",
     PCrystal,new Color(1f,1f,1f,0.8f)); return; }
  if(!string.IsNullOrEmpty(Save.spouse))
  { Rect card=new Rect(b.x,y,b.width,70f);
    Gui.GlassRow(card,false,true,12f);
    Gui.Text(new Rect(card.x+20f,card.y+8f,300f,22f),"CASADO(A) COM",PHay,Gui.GlassSub,TextAnchor.UpperLeft);
    Gui.TextFit(new Rect(card.x+20f,card.y+30f,card.width-40f,30f),"♥ "+Save.spouse,24,new Color(1f,0.86f,0.92f),TextAnchor.UpperLeft,1);
    y+=84f; }
  // The count adds one for the local player, who is not stored in Save.family.
  Gui.Text(new Rect(b.x,y,b.width,24f),"MEMBROS ("+(Save.family.Count+1)+"/"+8+")",16,Color.white,TextAnchor.UpperLeft); y+=30f;
  List<string> all=new List<string>(); all.Add(Save.charName); all.AddRange(Save.family);
  foreach(string nm in all)
  { bool on=(nm==Save.charName)||(RemoteIdByName(nm)!=0);   // online = ist im gemeinsamen Spiel
    Rect row=new Rect(b.x,y,b.width,46f);
    Gui.GlassRow(row,row.Contains(e.mousePosition),nm==Save.charName,12f);
    Gui.RoundRect(new Rect(row.x+14f,row.y+17f,12f,12f),on?new Color(0.5f,1f,0.6f):new Color(0.6f,0.6f,0.65f),6f);
    Gui.TextFit(new Rect(row.x+38f,row.y,row.width-250f,row.height),nm+(nm==Save.charName?"  (você)":nm==Save.spouse?"  ♥":""),
     PEmber,Color.white,TextAnchor.MiddleLeft);
    Gui.Text(new Rect(row.xMax-200f,row.y,186f,row.height),on?"online":"offline",14,new Color(1f,1f,1f,0.5f),TextAnchor.MiddleRight);
    y+=52f; }
  y+=10f;
  Gui.Para(new Rect(b.x,y,b.width-20f,44f),"A família pode construir junto nos terrenos de todos os membros. Para convidar alguém: clique no nome do jogador → Convidar para a família.",14,new Color(1f,1f,1f,0.65f));
  // Leaving always goes through a confirmation dialog before LeaveFamily runs.
  if(Gui.Button(new Rect(b.x,b.yMax-60f,260f,50f),"SAIR DA FAMÍLIA",new Color(0.55f,0.25f,0.25f),PEmber))
  { Dialog dlg=new Dialog{title="Sair da família?", color=C("ff8080"),
     text=string.IsNullOrEmpty(Save.spouse)?"Você deixa de fazer parte da família.":"Você sai da família e o casamento com "+Save.spouse+" termina."};
    dlg.Add("Sair",()=>{dialog=null;LeaveFamily(true);});
    dlg.Add("Cancelar",Close);
    dialog=dlg;
  }
 }
 // ==============  DISTANT TERRAIN  ==============
 bool FarTerrainOn => gen!=null && gen.realm==0 && !inSky && !inDungeon && !diving;
 void UpdateFarTerrain(Vector3 pp,float viewR)
 {
  bool on=FarTerrainOn;
  // The object is toggled before the early return so it hides as soon as the conditions fail.
  if(farGo!=null && farGo.activeSelf!=on) farGo.SetActive(on);
  if(!on) return;
  // The material is made once from the shader resource. While the shader is missing, the rest of
  // the update is skipped every frame.
  if(ftMat==null)
  { Shader sh=Resources.Load<Shader>("RennemexFarTerrain");
    if(sh==null) return;
    ftMat=new Material(sh); }
  // farReady marks farV, farC and farT as a finished mesh. Uploading happens here on the main
  // thread, and the buffers are then dropped. 32-bit indices allow more than 65535 vertices.
  if(farReady)
  { farReady=false;
    if(farMesh==null) farMesh=new Mesh{name="terrenoDistante",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};
    farMesh.Clear(); farMesh.SetVertices(farV); farMesh.SetColors(farC); farMesh.SetTriangles(farT,0,farTCount,0,false);
    farV=null; farC=null; farT=null;
    // The bounds are fixed at 6144×900×6144, centred 200 above farCenter, and are not computed
    // from the vertices.
    farMesh.bounds=new Bounds(farCenter+Vector3.up*200f,new Vector3(6144f,900f,6144f));
    if(farGo==null)
    { farGo=new GameObject("TerrenoDistante");
      farGo.transform.SetParent(root,false);
      farGo.AddComponent<MeshFilter>().sharedMesh=farMesh;
      MeshRenderer mr=farGo.AddComponent<MeshRenderer>();
      mr.sharedMaterial=ftMat; mr.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
      mr.receiveShadows=false;
    }
  }
  // The outer mountains are built once. A task starts only when there is no object, no waiting
  // result and no running task.
  if(farOuterGo==null && !farOuterReady)
    if(farOuterJob==null || farOuterJob.IsCompleted)
    { WorldGen g0=gen;
      farOuterJob=Task.Run(()=>BuildFarOuter(g0)); }
  if(farOuterReady)
  { farOuterReady=false;
    Mesh mo=new Mesh{name="montanhasDistantes",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};
    mo.vertices=foV; mo.colors32=foC; mo.triangles=foT; mo.RecalculateBounds(); foV=null; foC=null; foT=null;
    // The outer mesh gets its own copy of ftMat so its haze and cut values can differ.
    ftMatOuter=new Material(ftMat);
    farOuterGo=new GameObject("MontanhasDistantes");
    farOuterGo.transform.SetParent(root,false);
    farOuterGo.AddComponent<MeshFilter>().sharedMesh=mo;
    MeshRenderer roo=farOuterGo.AddComponent<MeshRenderer>();
    roo.sharedMaterial=ftMatOuter; roo.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
    roo.receiveShadows=false;
  }
  if(farOuterGo!=null && farOuterGo.activeSelf!=on) farOuterGo.SetActive(on);
  Vector3 d=pp-farCenter; d.y=0f;
  int lv=Mathf.Clamp(PerfTier.Level,0,FarCellsBy.Length-1);
  // Only one near build runs at a time. A new one starts when the player is more than 700 units
  // from farCenter horizontally, or when the quality level changed since the last build.
  if(farJob==null || farJob.IsCompleted)
   if(d.magnitude>700f || (farLevel>=0 && lv!=farLevel))
   { Vector3 c=new Vector3(Mathf.Round(pp.x/FarCell)*FarCell,0,Mathf.Round(pp.z/FarCell)*FarCell);
     // Props are built only at quality levels 0 and 1. Levels 2 and up also set the detail flag to
     // 0.
     WorldGen wg=gen; farLevel=lv; int fn=FarCellsBy[lv], fb=FarBuildingsBy[lv]; bool props=lv<2;
     farJob=Task.Run(()=>BuildFar(wg,c,fn,fb,props)); }
  float night=Background.I!=null?Background.I.Night:0f;
  // The haze is 45% of the way from the fog colour to a sky blue, which drops to 35% brightness at
  // full night.
  Color haz=Color.Lerp(RenderSettings.fogColor,new Color(0.62f,0.75f,0.95f)*Mathf.Lerp(1f,0.35f,night),0.45f);
  ftMat.SetColor(IdHazeColor,haz);
  ftMat.SetFloat(IdHazeMax,0.22f);
  ftMat.SetFloat(IdHazeStart,viewR*0.6f);
  ftMat.SetFloat(IdHazeEnd,FarReach);
  ftMat.SetFloat(IdBright,Mathf.Lerp(1f,0.32f,night));
  ftMat.SetVector(IdCutCenter,pp);
  ftMat.SetFloat(IdFogS,RenderSettings.fogStartDistance);
  ftMat.SetFloat(IdFogE,RenderSettings.fogEndDistance);
  ftMat.SetFloat(IdDetail,lv>=2?0f:1f);
  // The cut radius is viewR+60 but never below 60, so distant terrain is hidden around the loaded
  // area.
  float cutR=Mathf.Max(60f,viewR+60f);
  ftMat.SetFloat(IdCutR,cutR);
  UpdateFarMask(pp,cutR);
  ftMat.SetTexture(IdLoadMask,farMask); ftMat.SetVector(IdMaskRect,farMaskRect); ftMat.SetFloat(IdMaskOn,1f);
  // the silhouette is lit by the same sun as the terrain it ends at
  Light sun=RenderSettings.sun;
  Vector3 sd=sun!=null?-sun.transform.forward:new Vector3(0.4f,0.8f,0.3f).normalized;
  // The sun direction's height is raised to at least 0.15 and the vector renormalised.
  if(sd.y<0.15f) sd=new Vector3(sd.x,0.15f,sd.z).normalized;   // never let the lit face vanish
  ftMat.SetVector(IdSunDir,sd);
  if(ftMatOuter!=null)
  { ftMatOuter.SetColor(IdHazeColor,haz);
    ftMatOuter.SetFloat(IdHazeMax,0.38f);
    ftMatOuter.SetVector(IdSunDir,sd);
    ftMatOuter.SetFloat(IdMaskOn,0f);
    ftMatOuter.SetFloat(IdHazeStart,2500f);
    ftMatOuter.SetFloat(IdHazeEnd,FarReachOuter);
    ftMatOuter.SetFloat(IdBright,Mathf.Lerp(1f,0.32f,night));
    // When farCenter.x exceeds 1e8, the outer cut follows the player with radius viewR-50 (at
    // least 60). Otherwise it stays on farCenter with radius 2912.
    ftMatOuter.SetVector(IdCutCenter,farCenter.x>1e8f?pp:farCenter);
    ftMatOuter.SetFloat(IdFogS,RenderSettings.fogStartDistance);
    ftMatOuter.SetFloat(IdFogE,RenderSettings.fogEndDistance);
    ftMatOuter.SetFloat(IdCutR,farCenter.x>1e8f?Mathf.Max(60f,viewR-50f):2912f);
    ftMatOuter.SetFloat(IdDetail,lv>=2?0f:1f);
  }
 }
 void UpdateFarMask(Vector3 pp,float cutR)
 {
  // The mask has one byte per cell in a 64×64 window. Point filtering keeps cells sharp.
  if(farMask==null)
  { farMask=new Texture2D(64,64,TextureFormat.R8,false){filterMode=FilterMode.Point,wrapMode=TextureWrapMode.Clamp,name="mascaraTerrenoPerto"};
    farMaskBuf=new byte[64*64]; farMaskT=0f; }
  farMaskT-=Time.deltaTime;
  // The mask refreshes every 0.15 s, or every frame while any chunk is fading.
  if(farMaskT>0 && !gen.AnyChunkFading) return;
  farMaskT=0.15f;
  // Cells are ExploreCell units wide. The window starts ExploreCell cells before the player's cell
  // on each axis.
  int cell=ExploreCell, ox=Mathf.FloorToInt(pp.x/cell)-ExploreCell, oz=Mathf.FloorToInt(pp.z/cell)-ExploreCell;
  // Cells whose centre lies beyond cutR plus two cell widths are written 0 without asking the
  // generator.
  float lim=cutR+cell*2f, lim2=lim*lim;
  for(int j=0;j<64;j++)
  { float z=(oz+j+0.5f)*cell-pp.z;
    for(int i=0;i<64;i++)
    { float x=(ox+i+0.5f)*cell-pp.x;
      if(x*x+z*z>lim2) farMaskBuf[j*64+i]=0;
      else farMaskBuf[j*64+i]=gen.ChunkFadeAt(ox+i,oz+j)>=0.999f?(byte)255:(byte)0; } }
  farMask.SetPixelData(farMaskBuf,0); farMask.Apply(false);
  // x and z hold the window's world origin and z holds its width in world units. w is left at 0.
  farMaskRect=new Vector4(ox*cell,oz*cell,64*cell,0);
 }
}
}
