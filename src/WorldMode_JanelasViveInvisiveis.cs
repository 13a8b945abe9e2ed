/*
 * Builds the five-car trains and runs them each frame. BuildTrainSet turns box lists from
 * TrainLoco, TrainSalon and TrainGlassCar into car meshes, gives walkable cars wall and door
 * colliders, seats seeded passengers and a bard, and returns the train inactive. UpdateTrain
 * samples each train's schedule at an evenly spread phase, shows or hides it by distance, places
 * its cars with PlaceTrain, opens doors while it is held at a station, and carries a standing or
 * seated player along. aboardTrain and aboardCar are recomputed at the end of UpdateTrain and read
 * at its start on the next frame, and TrainEnter sets them directly.
 */
namespace SelvaNex {
 public partial class WorldMode : UnityEngine.MonoBehaviour {
  /// <summary>
  /// The root is parented to trainRoot without keeping world position, and the generator is seeded
  /// with 900+k so each train index rolls the same passengers and looks every time it is built.
  /// </summary>
  TrainSet BuildTrainSet(int k){ TrainSet t=new TrainSet(); t.root=new UnityEngine.GameObject("Trem_"+k).transform; t.root.SetParent(trainRoot,false);
   System.Random rng=new System.Random(900+k); float H=RWallH;
   // Cars 0 and 4 are locomotives built with opposite directions (1 and -1), car 2 is the salon,
   // and cars 1 and 3 are glass cars.
   for(int c=0;c<5;c++){ UnityEngine.Transform car=new UnityEngine.GameObject("Vagao_"+c).transform; car.SetParent(t.root,false);
    // Each car is scaled by 1.6, so NPCs placed inside are scaled by 1/1.6 to cancel it. The
    // kinematic, gravity-free rigidbody lets PlaceTrain move the car by transform alone.
    car.localScale=UnityEngine.Vector3.one*1.6f; UnityEngine.Rigidbody crb=car.gameObject.AddComponent<UnityEngine.Rigidbody>(); crb.isKinematic=true; crb.useGravity=false;
    System.Collections.Generic.List<WorldGen.Box> boxes=new System.Collections.Generic.List<WorldGen.Box>();
    if(c==0) TrainLoco(boxes,1); else if(c==4) TrainLoco(boxes,-1); else if(c==2) TrainSalon(boxes); else TrainGlassCar(boxes);
    WorldGen.BuildBoxMesh(car,"Malha",boxes,gen.LitMat,gen.GlowMat,true,true); t.cars[c]=car;
    // Only walkable cars get colliders. On each side the wall is split to leave a door gap at z
    // -1.15..1.15 below height 3.1, and a strip above 3.1 closes that gap. Other boxes wall the
    // end gangways out to H+0.8 and roof the whole car.
    if(CarWalkable(c)){ UnityEngine.GameObject gla=new UnityEngine.GameObject("Vidro"); gla.transform.SetParent(car,false);
     foreach(float sgn in new float[]{-1,1}){ BoxCol(gla,sgn*1.62f,1.4f,-H,sgn*1.78f,4.2f,-1.15f); BoxCol(gla,sgn*1.62f,1.4f,1.15f,sgn*1.78f,4.2f,H); BoxCol(gla,sgn*1.62f,3.1f,-1.15f,sgn*1.78f,4.2f,1.15f);
      BoxCol(gla,-0.75f,0.6f,sgn*H,0.75f,RiftClose,sgn*(H+0.8f)); BoxCol(gla,-0.85f,RiftClose,sgn*H,-0.75f,3.2f,sgn*(H+0.8f)); BoxCol(gla,0.75f,RiftClose,sgn*H,RiftClose,3.2f,sgn*(H+0.8f));
      BoxCol(gla,-1.75f,RiftClose,sgn*(H-0.05f),-0.75f,4.2f,sgn*(H+0.1f)); BoxCol(gla,0.75f,RiftClose,sgn*(H-0.05f),1.75f,4.2f,sgn*(H+0.1f)); }
     BoxCol(gla,-1.8f,3.85f,-H,StageH,4.2f,H);
     // Door colliders fill exactly the side gaps left above. UpdateTrain switches this object off
     // to open the doors and on to close them.
     UnityEngine.GameObject door=new UnityEngine.GameObject("Portas"); door.transform.SetParent(car,false);
     foreach(float sgn in new float[]{-1,1}) BoxCol(door,sgn*1.6f,RiftClose,-1.15f,sgn*StageH,3.1f,1.15f);
     t.doors[c]=door;
     // Adds one extra thin wall across the end gangway, at z -H for car 1 and at z +H for car 3.
     if(c==1) BoxCol(gla,-0.75f,RiftClose,-H-0.1f,0.75f,3.2f,-H+0.05f);
     if(c==3) BoxCol(gla,-0.75f,RiftClose,H-0.05f,0.75f,3.2f,H+0.1f); }
    // Passengers go only into cars 1 and 3. Seats 0 to 3 are never filled, and later seats are
    // filled with probability 0.4. NextDouble is evaluated before the index test, so the generator
    // advances for every seat.
    if(c==1||c==3){ for(int q=0;q<TrSeats.Length;q++){ if(rng.NextDouble()<=0.4&&q>=4){ UnityEngine.GameObject np=new UnityEngine.GameObject("Passageiro"); np.transform.SetParent(car,false);
      // Uses the same seat position plus TrSitBack as a seated player in UpdateTrain, which lets
      // SeatTakenByPassenger find these NPCs within 1 unit.
      np.transform.localPosition=TrSeats[q]+new UnityEngine.Vector3(0,0,TrSitBack); np.transform.localScale=UnityEngine.Vector3.one/1.6f;
      Citizen cz=np.AddComponent<Citizen>(); cz.citizenName=new string[]{"Viajante","Passageira","Turista","Peregrino"}[rng.Next(4)];
      // kind 0 gives an elf look and kind 1 a prim look. Kinds 2 and 3 use RandomAny, so half of
      // the passengers get a random look.
      int kind=rng.Next(4); CharacterLook lk=kind==0?ElfNpcLook(rng,-1):kind==1?PrimNpcLook(rng,-1):CharacterLook.RandomAny(rng);
      cz.model=VoxelFactory.BuildCharacter(np.transform,lk,Gui.Accent); CharLod.Attach(cz.model,null); cz.seated=true; cz.sitHeight=0.86f;
      BodyPhysics bp=cz.model.root.GetComponent<BodyPhysics>(); if(bp!=null) bp.frame=car; // viaja com o vagão
      // Registered in citizens, with TrainLines as their dialog lines.
      cz.lines=TrainLines; citizens.Add(cz); } } }
    if(c==2){ // o Bardo do Trem
     UnityEngine.GameObject bg=new UnityEngine.GameObject("BardoDoTrem"); bg.transform.SetParent(car,false);
     // The bard stands at a fixed local spot and turn, and fixedFacing keeps that turn.
     bg.transform.localPosition=new UnityEngine.Vector3(0.9f,0.95f,-5.6f); bg.transform.localRotation=UnityEngine.Quaternion.Euler(0,-40,0);
     bg.transform.localScale=UnityEngine.Vector3.one/1.6f;
     Npc bard=bg.AddComponent<Npc>(); bard.npcName="Bardo do Trem"; bard.role="Música"; bard.model=VoxelFactory.BuildCharacter(bg.transform,ElfNpcLook(rng,0),Gui.Accent);
     bard.bard=true; bard.fixedFacing=true; BodyPhysics bpb=bard.model.root.GetComponent<BodyPhysics>(); if(bpb!=null) bpb.frame=car;
     // violão
     VoxelFactory.Cube(bard.model.handL,new UnityEngine.Vector3(0.15f,-0.2f,0.25f),new UnityEngine.Vector3(0.35f,0.5f,0.12f),C("e2c690"),false,false,true,"v");
     CharLod.Attach(bard.model,null); } }
   // The root is deactivated after the ribbon and night parts are built. UpdateTrain activates it
   // when the player rides it or comes in range.
   BuildTrainRibbon(t); BuildTrainNight(t); ((UnityEngine.Component)t.root).gameObject.SetActive(false); return t; }

  // BASE do vagão: plataforma + faixas de luz
  static void TrainBase(System.Collections.Generic.List<WorldGen.Box> l,bool walk){
   float H=RWallH;
   // The platform slab's last flag is set only when walk is false, which happens only for
   // locomotives.
   TB(l,-1.75f,0.25f,-H,1.75f,0.75f,H,Cc(""),false,!walk);
   TB(l,-1.8f,0.55f,-H+0.1f,1.8f,0.6f,H-0.1f,Cc("e2b65a"),false,false);
   TB(l,-1.25f,0.1f,-H+0.6f,1.25f,0.2f,H-0.6f,Cc("7fe6ff"),true,false);
   foreach(float sgn in new float[]{-1,1}) TB(l,sgn*1.76f,0.32f,-H+0.4f,sgn*1.81f,0.4f,H-0.4f,Cc("8af0ff"),true,false); }

  // Locomotiva Celestial
  static void TrainLoco(System.Collections.Generic.List<WorldGen.Box> l,float dir){ float Z(float z){return z*dir;} float H=RWallH;
   TrainBase(l,false);
   UnityEngine.Color wh=Cc("f6f4ee"), wh2=Cc("ebe6da"), gold=Cc("e2b65a"), glassc=Cc("8af0ff");
   // caixa de máquinas ré
   TB(l,-1.62f,0.75f,Z(-H),1.62f,GalHoldY,Z(3.2f),wh,false,true);
   TB(l,-1.66f,GalHoldY,Z(-H),1.66f,3.55f,Z(3.2f),gold,false,false);
   // cabine traseira elevada
   TB(l,-1.3f,3.55f,Z(-H+NarrOut),1.3f,3.85f,Z(-2.2f),wh2,false,false);
   foreach(float sgn in new float[]{-1,1}){ TB(l,sgn*1.63f,2.1f,Z(-H+RollTime),sgn*1.68f,3.1f,Z(-H+4.2f),Cc("bfe8ff"),true,false);
    TB(l,sgn*1.63f,1.6f,Z(-H+GalHAx1),sgn*1.68f,1.72f,Z(2.9f),glassc,true,false); }
   // 6 degraus
   for(int i=0;i<6;i++){ float F=3.2f+i*0.72f,U=1.62f-i*0.2f,Y=GalHoldY-i*0.42f;
    TB(l,-U,0.75f,Z(F),U,Y,Z(F+0.74f), i%2==0?wh:wh2, false,true); }
   TB(l,-0.9f,1.55f,Z(7.25f),0.9f,1.75f,Z(7.45f),gold,false,false);
   TB(l,-0.55f,1,Z(7.3f),0.55f,1.4f,Z(7.55f),Cc(""),true,false);
   // dossel baixo
   TB(l,-1.25f,3.55f,Z(-1.9f),1.25f,3.95f,Z(RollTime),gold,false,false);
   TB(l,-0.7f,3.95f,Z(-1.3f),RollTime,6.1f,Z(0.1f),Cc(""),true,false);
   TB(l,-0.38f,4.4f,Z(-0.98f),0.38f,6.6f,Z(-0.22f),Cc(""),true,false);
   // lanternim
   foreach(float sgn in new float[]{-1,1}) foreach(float s2 in new float[]{-1,1}) TB(l,sgn*RiftClose-0.08f,3.95f,Z(-0.6f+s2*RiftClose)-0.08f,sgn*RiftClose+0.08f,6.3f,Z(-0.6f+s2*RiftClose)+0.08f,gold,false,false);
   // aletas
   foreach(float sgn in new float[]{-1,1}) for(int i=0;i<4;i++) TB(l,sgn*(1.7f+i*0.35f),2.3f+i*0.18f,Z(-1.8f+i*0.5f),sgn*(2f+i*0.35f),2.42f+i*0.18f,Z(1.2f-i*NarrOut),i%2==0?glassc:Cc(""),true,false);
  }

  // Vagão de vidro
  static void TrainGlassCar(System.Collections.Generic.List<WorldGen.Box> l){ float H=RWallH;
   TrainBase(l,true);
   UnityEngine.Color wh=Cc("f6f4ee"), gold=Cc("e2b65a"), glassc=Cc("bfe8ff"), wood=Cc("");
   TB(l,-1.75f,0.6f,-H,1.75f,RiftClose,H,Cc(""),false,true);
   TB(l,-0.6f,0.86f,-H+NarrOut,0.6f,0.88f,H-NarrOut,Cc(""),false,false); TB(l,-0.75f,0.6f,-H-0.8f,0.75f,RiftClose,-H,Cc(""),false,false); TB(l,-0.75f,0.6f,H,0.75f,RiftClose,H+0.8f,Cc(""),false,false);
   foreach(float sgn in new float[]{-1,1}){
    // The wall panels stop at z ±1.15, which matches the door gap left in the collider walls in
    // BuildTrainSet.
    TB(l,sgn*1.58f,RiftClose,-H,sgn*1.75f,1.45f,-1.15f,wh,false,true); TB(l,sgn*1.58f,RiftClose,1.15f,sgn*1.75f,1.45f,H,wh,false,true);
    TB(l,sgn*1.55f,1.45f,-H,sgn*1.78f,1.53f,-1.15f,gold,false,false); TB(l,sgn*1.55f,1.45f,1.15f,sgn*1.78f,1.53f,H,gold,false,false);
    TB(l,sgn*1.62f,3.78f,-H,sgn*1.7f,3.85f,H,glassc,true,false);
    TB(l,sgn*1.6f,3,-1.2f,sgn*1.76f,3.15f,1.2f,gold,false,false);
    TB(l,sgn*1.61f,0.86f,-1.2f,sgn*1.64f,0.9f,1.2f,Cc("8af0ff"),true,false); }
   // montantes e arcos do teto
   for(float z=-H;z<=H+0.01f;z+=2.5f){ if(UnityEngine.Mathf.Abs(z)<1.3f) continue;
    foreach(float sgn in new float[]{-1,1}) TB(l,sgn*1.6f,1.53f,z-0.06f,sgn*1.72f,3.85f,z+0.06f,gold,false,false);
    TB(l,-1.45f,3.85f,z-0.06f,1.45f,3.97f,z+0.06f,gold,false,false); TB(l,-0.95f,3.97f,z-0.06f,0.95f,4.12f,z+0.06f,gold,false,false); }
   TB(l,-0.04f,4.12f,-H,0.04f,4.18f,H,glassc,true,false);
   // bancos
   foreach(UnityEngine.Vector3 sp in TrSeats){
    TB(l,sp.x-0.42f,RiftClose,sp.z-0.35f,sp.x+0.42f,1.28f,sp.z+0.35f,Cc(""),false,false);
    TB(l,sp.x-0.4f,1.28f,sp.z-0.32f,sp.x+0.4f,1.34f,sp.z+0.33f,wood,false,false);
    TB(l,sp.x-0.42f,1.28f,sp.z-0.46f,sp.x+0.42f,2.15f,sp.z-HouseFloorY,wood,false,false); }
   // molduras das pontas
   foreach(float s6 in new float[]{-1,1}){ TB(l,-1.75f,RiftClose,s6*H-0.08f,-0.75f,3.85f,s6*H+0.08f,wh,false,false);
    TB(l,0.75f,RiftClose,s6*H-0.08f,1.75f,3.85f,s6*H+0.08f,wh,false,false);
    TB(l,-0.75f,3.1f,s6*H-0.08f,0.75f,3.85f,s6*H+0.08f,gold,false,false); } }

  // Grande Salão
  static void TrainSalon(System.Collections.Generic.List<WorldGen.Box> l){ float H=RWallH;
   TrainBase(l,true);
   UnityEngine.Color wh=Cc("f6f4ee"), gold=Cc("e2b65a"), dark=Cc(""), col=Cc("a87a50");
   TB(l,-1.75f,0.6f,-H,1.75f,RiftClose,H,Cc(""),false,true);
   TB(l,-0.75f,0.6f,-H-0.8f,0.75f,RiftClose,-H,Cc(""),false,false); TB(l,-0.75f,0.6f,H,0.75f,RiftClose,H+0.8f,Cc(""),false,false);
   foreach(float sgn in new float[]{-1,1}){ TB(l,sgn*1.58f,RiftClose,-H,sgn*1.75f,1.4f,-1.15f,wh,false,true); TB(l,sgn*1.58f,RiftClose,1.15f,sgn*1.75f,1.4f,H,wh,false,true);
    TB(l,sgn*1.55f,1.4f,-H,sgn*1.78f,1.48f,H,gold,false,false);
    // Posts run every 3 units along each side, and any post with |z| of 1.3 or less is left out so
    // the door opening stays clear.
    for(float z=-H;z<=H+0.01f;z+=3f) if(UnityEngine.Mathf.Abs(z)>1.3f) TB(l,sgn*1.58f,1.48f,z-0.08f,sgn*1.72f,RiftClose+3,z+0.08f,gold,false,false);
    TB(l,sgn*1.6f,3,-1.2f,sgn*1.76f,3.15f,1.2f,gold,false,false); }
   foreach(float sgn in new float[]{-1,1}) TB(l,sgn*0.7f,3.85f,-H,sgn*1.78f,4,H,Cc("8f9cae"),false,false);
   // lustres
   for(float z=-H+2;z<H;z+=4f) TB(l,-0.22f,3.1f,z-0.22f,0.22f,3.5f,z+0.22f,Cc(""),true,false);
   // piano
   TB(l,-1.5f,RiftClose,2,-0.75f,1.9f,6.2f,dark,false,true);
   TB(l,-1.55f,1.9f,1.9f,-0.7f,2,6.3f,col,false,false);
   // Seven coloured strips 0.55 apart, with colours cycling through the four listed by i%4.
   for(int i=0;i<7;i++) TB(l,-1.42f,2,RuneTrigger+i*0.55f,-1.22f,2.4f,2.4f+i*0.55f,Cc((new string[]{"8af0ff","b8ff9a","ffd27a","d6a8ff"})[i%4]),true,false);
   // Builds two identical pairs of boxes, at p=-3.6 and at p=-3.6+RuneTrigger.
   for(int i=0;i<2;i++){ float p=-3.6f+i*RuneTrigger; TB(l,0.95f,RiftClose,p-0.15f,1.25f,1.6f,p+0.15f,dark,false,false); TB(l,0.65f,1.6f,p-0.55f,0.8f+0.7f,KPersp,p+0.55f,col,false,false); }
   TB(l,0.2f,RiftClose,-H+0.5f,1.6f,0.95f,-H+3,Cc("c9a24a"),false,false); TB(l,-1.5f,RiftClose,-H+0.4f,-1,1.4f,-H+0.9f,Cc("b86a4a"),false,false);
   TB(l,-1.6f,1.4f,-H+NarrOut,-0.9f,2.2f,-H+1.0f,Cc(""),false,false);
   // molduras das pontas
   foreach(float sgn in new float[]{-1,1}){ TB(l,-1.75f,RiftClose,sgn*H-0.08f,-0.75f,3.85f,sgn*H+0.08f,wh,false,false);
    TB(l,0.75f,RiftClose,sgn*H-0.08f,1.75f,3.85f,sgn*H+0.08f,wh,false,false);
    TB(l,-0.75f,3.1f,sgn*H-0.08f,0.75f,3.85f,sgn*H+0.08f,gold,false,false); } }

  /// <summary>
  /// Nothing runs until trains, trP and player all exist.
  /// </summary>
  void UpdateTrain(UnityEngine.Vector3 pp){ if(trains==null||trP==null||player==null)return;
   // before is the player's position at frame start, used later to tell the camera how far the
   // train moved them.
   double now=TrainClock(); UnityEngine.Vector3 before=((UnityEngine.Component)player).transform.position;
   // fj means the player was found standing inside a car last frame and is not seated. rel and
   // rrot record their car-local position and the car's rotation before any car moves.
   bool fj=aboardTrain>=0&&!onTrain; UnityEngine.Vector3 rel=UnityEngine.Vector3.zero; UnityEngine.Quaternion rrot=UnityEngine.Quaternion.identity; int pieceBefore=-1;
   if(fj){ UnityEngine.Transform co=trains[aboardTrain].cars[aboardCar]; rel=co.InverseTransformPoint(((UnityEngine.Component)player).transform.position); rrot=co.rotation;
     pieceBefore=trains[aboardTrain].carPiece[aboardCar]; } if(onTrain) pieceBefore=trains[rideTrain].carPiece[rideCar];
   float night=Background.I!=null?Background.I.Night:0f;
   UpdateTrainNightGlow(night);
   for(int ti=0; ti<trains.Length; ti++){ TrainSet tr=trains[ti]; float pos;int hold;float left;int nextS;
    // Each train reads the shared clock shifted by trainCycle*ti/count. With three trains the
    // shifts are 0, 1/3 and 2/3 of the cycle, so trains are evenly spaced.
    TrainAt(now+trainCycle*ti/trains.Length,out pos,out hold,out left,out nextS); int cur;float eta; TrainNextArrival(now+trainCycle*ti/trains.Length,out cur,out eta); tr.arriveStation=cur; tr.arriveEta=eta;
    bool rider=aboardTrain==ti||onTrain&&rideTrain==ti;
    // tr.stopped still holds last frame's value here because it is updated further down. This test
    // therefore fires once, on the frame a train starts holding: riders get a banner, and others
    // within 150 units (22500 is 150²) hear a sound.
    if(hold>=0&&tr.stopped<0){ tr.warnedDoors=false; if(rider) Fx.Banner(trainStations[hold].name.ToUpperInvariant(),"as portas estão abertas: desça pela plataforma",C("8af0ff"),GainLife); else if((trainStations[hold].platform-pp).sqrMagnitude<22500f) Sfx.Play(Snd.Enter,0.35f,1.25f,0.06f); }
    // warnedDoors makes the door warning fire once per stop, when less than 5 s remain. It reaches
    // riders and anyone within 90 units (8100 is 90²).
    if(hold>=0&&left<5&&!tr.warnedDoors){ tr.warnedDoors=true; if(rider||(trainStations[hold].platform-pp).sqrMagnitude<8100f) Fx.Banner("AS PORTAS VÃO FECHAR","o trem vai partir",C(""),2); }
    tr.s=pos; tr.stopped=hold; tr.stopLeft=left; tr.nextStation=nextS;
    bool show=rider;
    if(!show){ UnityEngine.Vector3 cp; UnityEngine.Quaternion cq; int np; TrackPose(pos,out cp,out cq,out np);
     // A train nobody rides is shown only outside the sky and dungeon and within 3200 units
     // horizontally (1.024e7 is 3200²).
     show=!inSky&&!inDungeon&&new UnityEngine.Vector2(cp.x-pp.x,cp.z-pp.z).sqrMagnitude<1.024e7f; }
    // When visibility flips, the ribbon is cleared. A newly shown train is placed with snap, which
    // suppresses the piece-change bursts in PlaceTrain.
    if(((UnityEngine.Component)tr.root).gameObject.activeSelf!=show){ ((UnityEngine.Component)tr.root).gameObject.SetActive(show); ClearTrainRibbon(tr);
     if(show) PlaceTrain(tr,pos,true); else TrainLightsOff(tr); }
    if(show){ PlaceTrain(tr,pos,false);
     // Doors count as open only while held with more than 1.5 s left. SetActive is called only
     // when a car's door state differs from op.
     bool op=hold>=0&&left>1.5f; for(int c=0;c<5;c++) if(tr.doors[c]!=null&&tr.doors[c].activeSelf==op) tr.doors[c].SetActive(!op);
     UpdateTrainRibbon(tr,night,pp);
     UpdateTrainLights(tr,rider,pp); } }
   // Pushes the moved car transforms into the physics engine before the player is repositioned
   // against them.
   if(fj||onTrain) UnityEngine.Physics.SyncTransforms();
   // se está no trilho: carrega junto do vagão
   if(fj){ TrainSet t2=trains[aboardTrain]; UnityEngine.Transform car=t2.cars[aboardCar];
     // Reapplies the saved car-local offset to the car's new pose, so a standing player moves with
     // the car.
     UnityEngine.Vector3 np=car.TransformPoint(rel); player.Teleport(np);
     // Facing is turned by the car's rotation change this frame and flattened. It is left alone if
     // the result is near zero.
     UnityEngine.Vector3 f2=car.rotation*UnityEngine.Quaternion.Inverse(rrot)*player.facing; f2.y=0; if(f2.sqrMagnitude>.01f){player.facing=f2.normalized;if(player.model!=null)player.model.root.rotation=UnityEngine.Quaternion.LookRotation(player.facing);}
     // If the carried car has moved onto another track piece, TrainWarp runs.
     if(t2.carPiece[aboardCar]!=pieceBefore) TrainWarp(); }
   if(onTrain){ TrainSet t=trains[rideTrain]; UnityEngine.Transform car=t.cars[rideCar];
    ((UnityEngine.Component)player).transform.position=car.TransformPoint(TrSeats[rideSeat]+new UnityEngine.Vector3(0,0,TrSitBack));
    player.facing=new UnityEngine.Vector3(car.forward.x,0,car.forward.z).normalized; if(player.model!=null) player.model.root.rotation=UnityEngine.Quaternion.LookRotation(player.facing);// olha a via
    if(t.carPiece[rideCar]!=pieceBefore) TrainWarp();
    // andar sai de pé (desfaz a sentada)
    if((InputUtil.KeyDown(AVKey.F)||InputUtil.KeyDown(AVKey.Space)||InputUtil.WASD().sqrMagnitude>.05f)&&UnityEngine.Time.frameCount!=trainSitFrame&&dialog==null) TrainStand(); }
   if(player.model!=null&&player.model.root!=null){ BodyPhysics bpp=player.model.root.GetComponent<BodyPhysics>(); if(bpp!=null) bpp.frame=onTrain?trains[rideTrain].cars[rideCar]:fj?trains[aboardTrain].cars[aboardCar]:null; }
   // The camera rig accumulates the player's displacement from this frame's train motion.
   if(fj||onTrain){ if(CameraRig.I!=null) CameraRig.I.carry+=((UnityEngine.Component)player).transform.position-before; }
   // The aboard state is rebuilt from scratch. The player's position is tested in each active
   // train's walkable cars, and the first box match wins. break leaves only the car loop, and the
   // aboardTrain<0 condition stops the train loop.
   aboardTrain=-1;aboardCar=-1; if(!onTrain){ UnityEngine.Vector3 pp2=((UnityEngine.Component)player).transform.position;
    for(int b=0;b<trains.Length && aboardTrain<0;b++) if(((UnityEngine.Component)trains[b].root).gameObject.activeSelf)
     for(int c=0;c<5;c++) if(CarWalkable(c)){ UnityEngine.Vector3 r=trains[b].cars[c].InverseTransformPoint(pp2);
      if(UnityEngine.Mathf.Abs(r.x)<1.72f&&r.y>NarrOut&&r.y<4.2f&&UnityEngine.Mathf.Abs(r.z)<8.25f)
       { aboardTrain=b;aboardCar=c;break; } } }
   // Invulnerability is kept at least at NarrOut while aboard or seated.
   if(aboardTrain>=0||onTrain) player.invuln=UnityEngine.Mathf.Max(player.invuln,NarrOut); // imunidade a bordo
   // assento mais próximo no vagão em que o jogador está
   trainSeatAvail=false; if(aboardTrain>=0&&!player.sitting){ UnityEngine.Transform car=trains[aboardTrain].cars[aboardCar];
    UnityEngine.Vector3 lc=car.InverseTransformPoint(((UnityEngine.Component)player).transform.position);
    // Finds the nearest free seat within NormDmg horizontally. In the salon (car 2) the loop
    // breaks at once, so no seat is offered there.
    float best=NormDmg; int bi=-1; for(int c=0;c<TrSeats.Length;c++){ if(aboardCar==2)break; float d=new UnityEngine.Vector2(TrSeats[c].x-lc.x,TrSeats[c].z-lc.z).magnitude; if(d<best && !SeatTakenByPassenger(car,c)){best=d;bi=c;} }
    // The result is stored for the sit interaction, whose position moves to that seat's world
    // point.
    if(bi>=0){ trainSeatAvail=true;trainSeatCar=aboardCar;trainSeatIdx=bi;trainSeatInter.pos=car.TransformPoint(TrSeats[bi]); } }
   // portais do túnel: luz e partículas por perto
   foreach(TrainPortal tp in trainPortals){ bool near=(tp.pos-pp).sqrMagnitude<350*350;
    if(tp.light!=null&&((UnityEngine.Component)tp.light).gameObject.activeSelf!=near) ((UnityEngine.Component)tp.light).gameObject.SetActive(near);
    if(near&&UnityEngine.Random.value<0.15f){
     if((tp.pos-pp).sqrMagnitude<160*160) using(NetSync.Scope scope=NetSync.Local()) Fx.Mote(tp.pos+UnityEngine.Random.insideUnitSphere*9,UnityEngine.Random.insideUnitSphere*1.5f,C(""),new UnityEngine.Color(.6f,.5f,1,0),.22f,1.6f,0);
     } }
   // Prompts update only for stations within the ColRegionMax squared distance. They offer
   // boarding while a train is stopped there, otherwise the wait time.
   foreach(WorldMode.TrainStation st in trainStations) if((st.platform-pp).sqrMagnitude<=ColRegionMax){ int t=TrainStoppedAt(st); st.inter.prompt=t>=0?"Entrar na Locomotiva Celestial ("+st.name+")":"Locomotiva Celestial: chega em "+ClockText(TrainEta(st)); }
   // The warp timer counts down by frame time while positive.
   if(trainWarpT>0f) trainWarpT-=UnityEngine.Time.deltaTime;
  }
  /// <summary>
  /// Only direct children named "Passageiro" are checked. A seat counts as taken when one of them
  /// is within 1 unit of the seat's world position.
  /// </summary>
  bool SeatTakenByPassenger(UnityEngine.Transform car,int q){ UnityEngine.Vector3 sp=car.TransformPoint(TrSeats[q]); foreach(UnityEngine.Transform c in car) if(c.name=="Passageiro") if((c.position-sp).sqrMagnitude<1f) return true; return false; }

  // coloca os 5 vagões na via
  void PlaceTrain(TrainSet tr,float s,bool snap){ float pitch=26.24f;
   for(int c=0;c<5;c++){ float lp=s+(c-2)*pitch; UnityEngine.Vector3 p; UnityEngine.Quaternion q; int pc;TrackPose(lp,out p,out q,out pc);
    // When an end car crosses onto a new track piece, a burst plays, unless this is a snap
    // placement.
    if(!snap && pc!=tr.carPiece[c] && (c==0||c==4)) using(NetSync.Local()) Fx.Burst(p+UnityEngine.Vector3.up*3.5f,C(""),FounderTitle,9,0.25f,0.7f,0);
    tr.carPiece[c]=pc; tr.cars[c].SetPositionAndRotation(p+UnityEngine.Vector3.up*0.2f,q); }
   // On about a quarter of frames, if car 0 is within 120 units of the player, each locomotive
   // emits a rising mote from above its roof.
   if(UnityEngine.Random.value<.25f) if((tr.cars[0].position-((UnityEngine.Component)player).transform.position).sqrMagnitude<120*120) using(NetSync.Local()) foreach(int w in new int[]{0,4}) Fx.Mote(tr.cars[w].TransformPoint(new UnityEngine.Vector3(0,6.6f,-0.6f*(w==0?1:-1))),UnityEngine.Vector3.up*1.4f+UnityEngine.Random.insideUnitSphere*.5f,C(""),new UnityEngine.Color(.8f,1,.5f,0),.2f,2.4f,TrSitBack);
  }

  /// <summary>
  /// Returns the first train held at this station with more than 2 s left. Boarding therefore
  /// closes before the doors do, at 1.5 s.
  /// </summary>
  int TrainStoppedAt(TrainStation st){ int idx=trainStations.IndexOf(st); for(int i=0;i<trains.Length;i++) if(trains[i].stopped==idx && trains[i].stopLeft>2f) return i; return -1; }

  // tempo até o próximo trem chegar na estação (o mais próximo)
  float TrainEta(TrainStation st){ int si=trainStations.IndexOf(st); double now=TrainNow; double best=double.MaxValue;
   for(int k=0;k<trains.Length;k++){ double off=trainCycle*k/trains.Length; double t=((now+off)%trainCycle+trainCycle)%trainCycle;
    foreach(TrainLeg lg in trainLegs) if(lg.station==si){ double d=lg.t0-t; if(d<0)d+=trainCycle; if(d<best) best=d; } }
   return (float)best; }
  /// <summary>
  /// Rounds to whole seconds, clamps at 0 and formats as m:ss, so 125.6 becomes 126 and then
  /// "2:06".
  /// </summary>
  static string ClockText(float sec){ int t=UnityEngine.Mathf.Max(0,UnityEngine.Mathf.RoundToInt(sec)); return (t/60).ToString()+":"+(t%60).ToString("00"); }

  /// <summary>
  /// With no train stopped, shows the wait as floating text above the player. Otherwise boards the
  /// stopped train at car 1.
  /// </summary>
  void UseStation(TrainStation st){
   int idx=TrainStoppedAt(st);
   if(idx<0){ if(player!=null) Fx.Text("O trem chega em "+ClockText(TrainEta(st)),((UnityEngine.Component)player).transform.position+UnityEngine.Vector3.up*2.6f,C("8af0ff"),0.9f,1.6f); return; }
   TrainEnter(idx,1);
  }

  /// <summary>
  /// Does nothing while on a boat. Before teleporting, it clears the emote, the seat, any mount,
  /// wings, sword and dialog.
  /// </summary>
  void TrainEnter(int k,int car){ if(player==null||trains==null||onBoat)return;
   StopEmote(); StandUp(false);
   if(myMount!=null)Dismount(); if(player.flying){DismissWings(false);DismissSword(false);} dialog=null;
   UnityEngine.Transform co=trains[k].cars[car];
   player.Teleport(co.TransformPoint(new UnityEngine.Vector3(0,0.95f,2.2f))); // corredor livre
   // Setting aboardTrain and aboardCar lets the next UpdateTrain treat the player as standing
   // aboard and carry them with the car.
   aboardTrain=k;aboardCar=car; Sfx.Play(Snd.Enter,0.6f,NormDmg,0.06f);
   Fx.Banner("LOCOMOTIVA CELESTIAL","ande pelos vagões  •  F perto de um banco para sentar  •  desça pelas portas na estação",C("8af0ff"),3.2f);
  }
 }
}
