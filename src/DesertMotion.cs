/*
 * Procedurally animates desert monster rigs every LateUpdate by rotating and scaling named child
 * transforms, and spawns local-only particle motes when the camera is close. Attach adds or reuses
 * the component, and Bind looks up and caches the rig parts, their rest rotations and a random
 * phase for each flame. LateUpdate derives a flat velocity, a smoothed speed and eased wind-up,
 * strike and alert weights, then sends them to the routine for the bound Kind and finishes with
 * Flicker. All the emitting routines share one moteT timer, and Scorpion and Scarab run after
 * Insect in the same frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelvaNex
{
/// Thin-rig procedural animation for the desert package.
public class DesertMotion : MonoBehaviour
{
 public enum Kind : byte { Scorpion, Golem, Scarab, Glass, Simum, Jackal }

 /// <summary>
 /// Both distances are compared squared against the camera distance, so 70 becomes 4900 and 40
 /// becomes 1600.
 /// </summary>
 private const float VisDist=70f, FxDist=40f;

 private Fighter f; private CharacterModel m; private Kind kind;
 private int style; private Color fxC, sandC, dustC; private bool dusty;
 private Transform core,clawL,clawR,fingerL,fingerR,venomTip,elyL,elyR;
 /// <summary>
 /// Slots 0 to 3 hold Seg0 to Seg3 and slot 4 holds Stinger. segRest keeps each slot's bind-time
 /// rotation so that Seg applies offsets relative to the modelled pose.
 /// </summary>
 private readonly Transform[] seg=new Transform[5];
 private readonly Quaternion[] segRest=new Quaternion[5];
 private readonly List<Transform> flames=new(8),ribbons=new(4);
 /// <summary>
 /// This list is index-aligned with ribbons, and Collect fills both lists together.
 /// </summary>
 private readonly List<Quaternion> ribbonRest=new(4);
 private Vector3 coreBase=Vector3.one;
 /// <summary>
 /// flPh is index-aligned with flames and is rebuilt in Bind.
 /// </summary>
 private float[] flPh; private bool first=true; private Vector3 lastPos;
 /// <summary>
 /// Starting lastPoseT at -99 makes the brainless aggro test read false until the first pose
 /// arrives.
 /// </summary>
 private float phase,speedS,seed,moteT,prevC,windW,strikeW,alertW,lastPoseT=-99;
 /// <summary>
 /// A snapT of -1 means no pincer snap is playing.
 /// </summary>
 private float snapT=-1f,snapCd=2f;
 /// <summary>
 /// prevLeg and prevLegD hold the golem's last leg angle and its last non-zero change. dip and dipV
 /// are the stomp spring, and skipAcc stores the time lost to skipped frames.
 /// </summary>
 private float prevLeg,prevLegD,dip,dipV,skipAcc;
 private const float Tau=6.2831855f;
 // ---------------------------------------------------------------

 public static void Attach(Transform host,CharacterModel m,MonsterDef d,Kind k)
 {
  if(host==null||m==null||m.root==null||d==null) return;
  if(Application.isBatchMode) return; // headless: no live effects
  // Reusing an existing component means a repeated Attach rebinds that component instead of
  // stacking a second animator.
  var a=host.GetComponent<DesertMotion>(); if(a==null) a=host.gameObject.AddComponent<DesertMotion>();
  a.enabled=true; a.Bind(m,d,k);
 }

 /// <summary>
 /// Searches depth-first, descending into each child before moving to its next sibling, and returns
 /// the first match. A Core nested under an earlier child therefore wins over a later sibling named
 /// Core. t itself is never compared.
 /// </summary>
 static Transform Deep(Transform t,string n)
 {
  if(t==null) return null;
  for(int i=0;i<t.childCount;i++)
  { var c=t.GetChild(i); if(c.name==n) return c; var h=Deep(c,n); if(h!=null) return h; }
  return null;
 }
 // Collect every Chama / Fita anywhere in the rig. Fita ribbons fly back relative to their
 // rest pose, so keep that per transform instead of assuming local identity.
 void Collect(Transform t)
 {
  for(int i=0;i<t.childCount;i++)
  {
   var c=t.GetChild(i);
   if(c.name=="Chama") flames.Add(c);
   else if(c.name=="Fita") { ribbons.Add(c); ribbonRest.Add(c.localRotation); }
   // Recursion continues below a match, so a Chama nested inside a Fita is still collected.
   if(c.childCount>0) Collect(c);
  }
 }

 void Bind(CharacterModel cm,MonsterDef d,Kind k)
 {
  // Resetting first makes the next frame seed lastPos, so a stale position cannot produce a
  // velocity spike.
  m=cm; kind=k; f=null; first=true;
  fxC=d.fx; style=MonsterModels.GolemStyle(d);
  sandC=new Color(.86f,.75f,.53f);
  // dusty turns on the insect footstep wisps and makes the dust colour sand.
  dusty = d.zone==Zone.Desert || (k==Kind.Golem && style==0);
  dustC = dusty ? sandC : Color.Lerp(d.color,Color.gray,.5f);
  // seed offsets every sine so that several instances do not move in lockstep.
  seed=Random.value*10f; snapCd=Random.Range(1f,4f);
  core=Deep(m.root,"Core"); coreBase=core!=null?core.localScale:Vector3.one;
  clawL=Deep(m.root,"ClawL"); clawR=Deep(m.root,"ClawR");
  fingerL=Deep(m.root,"FingerL"); fingerR=Deep(m.root,"FingerR");
  venomTip=Deep(m.root,"VenomTip");
  elyL=Deep(m.root,"ElytraL"); elyR=Deep(m.root,"ElytraR");
  for(int i=0;i<4;i++) seg[i]=Deep(m.root,"Seg"+i);
  seg[4]=Deep(m.root,"Stinger");
  // An empty slot gets the identity rotation so that the indices stay aligned.
  for(int i=0;i<5;i++) segRest[i]=seg[i]!=null?seg[i].localRotation:Quaternion.identity;
  // Clearing first stops a rebind from duplicating entries.
  flames.Clear(); ribbons.Clear(); ribbonRest.Clear(); Collect(m.root);
  flPh=new float[flames.Count];
  for(int i=0;i<flPh.Length;i++) flPh[i]=Random.value*20f;
 }

 private static bool FxOn { get { return GfxPrefs.Particles>0; } }

 // --------------------------------------------------------------
 void LateUpdate()
 {
  if(m==null||m.root==null){ enabled=false; return; }
  if(f==null) f=GetComponent<Fighter>();
  if(f!=null)
  { if(f.model!=null && f.model!=m){ enabled=false; return; } if(!f.IsAlive) return; }
  float dt=Time.deltaTime; if(dt<=0f) return;
  // dtc caps the step at 0.05 s for the animation, while the real dt is still used for velocity.
  float dtc=Mathf.Min(dt,.05f);
  float now=Time.time;
  Vector3 pos=transform.position;
  if(first){ lastPos=pos; first=false; }
  Vector3 v=(f!=null&&f.puppet)? Combat.Flat(f.netVel) : Combat.Flat(pos-lastPos)/dt;
  // lastPos is updated before the distance cull, so a monster returning into view does not spike.
  // Flat speeds above 30 (900 squared) are treated as teleports and zeroed.
  lastPos=pos; if(v.sqrMagnitude>900f) v=Vector3.zero;
  Camera cam=Camera.main;
  float cd=cam!=null?(cam.transform.position-pos).sqrMagnitude:0f;
  if(cd>VisDist*VisDist) return;
  // Skipped frames add up their time. For example, three skipped frames at 0.05 s leave 0.15 s, so
  // the next animated frame steps 0.2 s, which is also the cap.
  if(f!=null && f.AnimSkipped){ skipAcc+=dtc; return; }
  dtc=Mathf.Min(dtc+skipAcc,.2f); skipAcc=0f;
  bool near=cd<FxDist*FxDist && FxOn;
  // This exponential smoothing runs at a rate of 8 per second. At a dtc of 0.05 it moves about 33%
  // toward the current speed.
  speedS=Mathf.Lerp(speedS,v.magnitude,1f-Mathf.Exp(-dtc*8f));
  float k=Mathf.Clamp(m.root.localScale.y,.3f,8f);
  int pose=0;
  if(f!=null && f.hasPose)
  { lastPoseT=now; pose=f.poseTorsoE.x>3f?2:1; }
  windW=Mathf.MoveTowards(windW,pose==1?1f:0f,dtc*6f);
  // The strike weight ramps in at 14 per second and fades out at 4 per second.
  strikeW=Mathf.MoveTowards(strikeW,pose==2?1f:0f,dtc*(pose==2?14f:4f));
  bool aggro;
  if(f!=null && f.brain is MonsterBrain b) aggro=b.target!=null && !b.returning;
  else aggro=(now-lastPoseT)<4f;
  alertW=Mathf.MoveTowards(alertW,aggro?1f:0f,dtc*2f);
  bool stunned=f!=null && f.stunTimer>0f;
  // idleW falls to 0 when speedS reaches 0.9 times the square root of k. For example, with k=4 the
  // threshold is 1.8, so a speedS of 0.9 gives an idleW of 0.5.
  float idleW=1f-Mathf.Clamp01(speedS/(.9f*Mathf.Sqrt(k)));

  switch(kind)
  {
   case Kind.Scorpion: Insect(dtc,now,k,idleW,stunned,near); Scorpion(dtc,now,k,idleW,near); break;
   case Kind.Scarab:   Insect(dtc,now,k,idleW,stunned,near); Scarab(dtc,now,k,near);        break;
   case Kind.Golem:    Golem(dtc,now,k,idleW,stunned,near);   break;
   case Kind.Glass:    Floaty(dtc,now,k,near,true);           break;
   case Kind.Simum:    Floaty(dtc,now,k,near,false);          break;
   case Kind.Jackal:   Jackal(dtc,now,k,near);                break;
  }
  Flicker(now);
 }

 // ====== INSECTS: scorpion, scarab =======
 void Insect(float dt,float t,float k,float idleW,bool stunned,bool near)
 {
  float run=1f-idleW;
  float period=.55f*k;
  // The gait advances speedS/period cycles per second. For example, with k=1 the period is 0.55,
  // so a speedS of 1.1 gives 2 steps per second.
  phase=Mathf.Repeat(phase+speedS/Mathf.Max(.2f,period)*dt,1f);
  float c=phase*Tau,s=Mathf.Sin(c),cs=Mathf.Cos(c);
  float sw=15f*run,lift=12f*run;
  float idle=Mathf.Sin(t*2.3f+seed)*1.5f*idleW;
  float wup=windW*4f;                       // haul legs clear of the dune
  // Tripod: diagonal pairs lift together, the other pair in anti-phase.
  float stS=Mathf.Max(0f,cs)*lift+wup, swS=Mathf.Max(0f,-cs)*lift+wup;
  Leg(m.armL,-1f, s*sw+idle,stS);   // L1 + R2   phase
  Leg(m.armR, 1f, s*sw-idle,stS);
  Leg(m.legL,-1f,-s*sw-idle,swS);   // L2 + R1   anti-phase
  Leg(m.legR, 1f,-s*sw+idle,swS);
  // Using |cos| bobs the hips twice per gait cycle.
  float hipY=m.hipsY+Mathf.Abs(cs)*.012f*run+Mathf.Sin(t*1.7f+seed)*.006f*idleW-windW*.05f;
  m.hips.localPosition=new Vector3(0f,hipY,strikeW*.08f-windW*.04f);
  float bank=s*2f*run+(stunned?Mathf.Sin(t*9f)*7f:0f);
  m.torso.localRotation=Quaternion.Euler(windW*4f-strikeW*3f, Mathf.Sin(c*.5f)*1.5f*run, bank);

  // A change in the sign of cs marks a footfall, which happens twice per cycle.
  if(near && run>.35f && cs*prevC<0f && dusty)   // one wisp per step, dusty builds only
  {
   float side = Random.value<.5f ? -1f : 1f;
   Vector3 foot=transform.position+transform.right*side*.55f*k+transform.forward*Random.Range(-.3f,.3f)*k;
   using(NetSync.Local()) Fx.MobBurst(foot,sandC,3,1.2f*Mathf.Sqrt(k),.08f*k,.45f,3f);
  }
  // prevC ignores values near zero so that a frame landing on the crossing cannot hide it.
  if(Mathf.Abs(cs)>.01f) prevC=cs;
 }
 /// <summary>
 /// sx mirrors the sides: swing drives yaw and lift drives roll.
 /// </summary>
 static void Leg(Transform tr,float sx,float swing,float lift)
 {
  if(tr!=null) tr.localRotation=Quaternion.Euler(0f,-sx*swing,sx*lift);
 }

 void Scorpion(float dt,float t,float k,float idleW,bool near)
 {
  // -- snap / strike -------------------------------------------------
  // The resting pincer angle is the baseline; sway and the snap envelope add on top of it.
  snapCd -= dt;
  // A snap starts only outside a wind-up or strike. Alertness shortens the next cooldown.
  if(snapCd<=0f && windW<.1f && strikeW<.1f)
  { snapCd = alertW>.5f ? Random.Range(.6f,1.4f) : Random.Range(2.5f,6f); snapT=0f; }
  // Closed carry with a slow drift, a little wider when alert.
  float fingerAngle = 8f + Mathf.Sin(t*1.6f+seed)*5f + alertW*6f;
  if(snapT>=0f) { snapT+=dt; float u=snapT/.32f;
   // The snap lasts 0.32 s. The pincer opens by 34 degrees over the first 70% and closes over the
   // rest. For example, u=0.35 adds 17 degrees.
   fingerAngle += u<.7f ? 34f*(u/.7f) : 34f*Mathf.Max(0f,1f-(u-.7f)/.3f); if(u>=1f) snapT=-1f; }
  // Pose override: wind-up opens the pincers, strike closes them.
  fingerAngle = Mathf.Lerp(fingerAngle, 42f, windW);
  // Strike is blended last, so a full strikeW forces -2 degrees whatever the wind-up is.
  fingerAngle = Mathf.Lerp(fingerAngle, -2f, strikeW);
  if(fingerL!=null) fingerL.localRotation=Quaternion.Euler(0f,-fingerAngle,0f);
  if(fingerR!=null) fingerR.localRotation=Quaternion.Euler(0f, fingerAngle,0f);

  // -- claw sway -----------------------------------------------------
  // Applied on top of the pose, smaller than the pincer so that motion stays readable.
  float raise = alertW*14f + windW*16f - strikeW*6f;
  float reach = windW*16f - strikeW*20f;
  float clawWig = Mathf.Sin(t*1.2f+seed)*3f*idleW;
  float clawWag = Mathf.Sin(t*.9f+seed)*3f;
  if(clawL!=null) clawL.localRotation=Quaternion.Euler(-raise+clawWig,-reach+clawWag,0f);
  if(clawR!=null) clawR.localRotation=Quaternion.Euler(-raise-clawWig, reach+clawWag,0f);

  // -- tail ----------------------------------------------------------
  float vib = Mathf.Sin(t*1.3f+seed)*7f*(1f-strikeW) + Mathf.Sin(t*.47f)*4f;
  float arch = alertW*6f;   // tail comes up when it has a target
  float b0=t*2.2f+seed;
  // Each segment's sine lags the previous one by 0.7 rad, which makes a wave travel toward the
  // stinger.
  Seg(0, -windW*16f + strikeW*22f + Mathf.Sin(b0)*2f -arch*.5f, vib*.5f);
  Seg(1, -windW*10f + strikeW*10f + Mathf.Sin(b0-.7f)*3f, vib*.4f);
  Seg(2,  windW*4f  + strikeW*16f + Mathf.Sin(b0-1.4f)*3f +arch, vib*.3f);
  Seg(3,  windW*6f  + strikeW*18f + Mathf.Sin(b0-2.1f)*3f +arch, vib*.2f);
  Seg(4,  windW*18f + strikeW*30f + Mathf.Sin(t*3f+seed)*5f, 0f);
  if(m.tail!=null) m.tail.localRotation=Quaternion.Euler(0f, vib*.6f, 0f);

  if(near && venomTip!=null)
  {
   moteT-=dt; if(moteT<=0f)
   {
    // When alert, the drip interval shrinks to 60%.
    moteT=Random.Range(.35f,.8f)*(alertW>.5f?.6f:1f);
    using(NetSync.Local()) Fx.Mote(venomTip.position,new Vector3(0,-.4f,0),fxC,
     new Color(fxC.r,fxC.g,fxC.b,0),.05f*Mathf.Sqrt(k),.7f,6f);
   }
  }
 }
 void Seg(int i,float px,float yw)
 { if(seg[i]!=null) seg[i].localRotation=segRest[i]*Quaternion.Euler(px,yw,0f); }

 void Scarab(float dt,float t,float k,bool near)
 {
  // Rest: elytra stay nearly shut; an occasional twitch and alertness crack them open.
  float twitch=Mathf.Max(0f,Mathf.Sin(t*.9f+seed)-.9f)*3f;
  float open=Mathf.Clamp01(Mathf.Max(windW,strikeW*.8f)+alertW*.08f+twitch);
  // The fast 40 rad/s flutter runs only once the elytra are more than 0.3 open.
  float fan=open>.3f? Mathf.Sin(t*40f)*4f*open : 0f;
  if(elyL!=null) elyL.localRotation=Quaternion.Euler(22f*open,0f,-40f*open-fan);
  if(elyR!=null) elyR.localRotation=Quaternion.Euler(22f*open,0f, 40f*open+fan);

  // Core pulse, stronger while the shell is open
  if(core!=null) core.localScale=coreBase*(1f+Mathf.Sin(t*3.1f+seed)*.06f+open*.25f);

  if(near && core!=null && open>.3f)
  {
   moteT-=dt; if(moteT<=0f)
   {
    // While the shell is open, a mote spawns about every 0.07 s.
    moteT=.07f;
    using(NetSync.Local()) Fx.Mote(core.position+Random.insideUnitSphere*.15f*k,
     new Vector3(Random.Range(-.4f,.4f),1.6f,Random.Range(-.4f,.4f)),
     new Color(1f,.85f,.4f),new Color(fxC.r,fxC.g*.4f,0f,0),.06f*Mathf.Sqrt(k),.5f,0f);
   }
  }
 }

 // ====== BIPEDS: golem ==============
 void Golem(float dt,float t,float k,float idleW,bool stunned,bool near)
 {
  float run=1f-idleW;

  // Footfall when the left leg's swing reverses direction, so it lands once per stride.
  float lx = m.legL!=null ? Mathf.DeltaAngle(0f,m.legL.localEulerAngles.x) : 0f;
  float dl=lx-prevLeg; prevLeg=lx;
  // A change in the sign of the leg's angular delta, past 6 degrees, marks one footfall. The
  // impulse kicks the spring downward, and the sign of lx picks which foot puffs.
  if(run>.25f && Mathf.Abs(lx)>6f && dl*prevLegD<0f) { dipV-=1.6f; if(near) Stomp(lx<0?m.legL:m.legR,k); }
  if(Mathf.Abs(dl)>.01f) prevLegD=dl;
  // Spring for the stomp dip, substepped at 1/40 s so it stays stable at low frame rates.
  int sn=Mathf.Clamp(Mathf.CeilToInt(dt/(1f/40f)),1,8); float ds=dt/sn;
  // The spring uses stiffness 60 and damping 9, with dip clamped between -1 and 0.5.
  for(int i=0;i<sn;i++){ dipV+=(-dip*60f-dipV*9f)*ds; dip=Mathf.Clamp(dip+dipV*ds,-1f,.5f); }
  // pure vertical bob added onto the hips position
  m.hips.localPosition += new Vector3(0f,dip*.05f,0f);

  // Arcane heart churn
  if(core!=null)
  {
   core.localScale=coreBase*(1f+Mathf.Sin(t*2.4f+seed)*.07f+windW*.35f+strikeW*.2f);
   core.localRotation=Quaternion.Euler(0f,t*35f,0f);
  }

  // Idle head scan
  if(!stunned && m.head!=null)
  {
   // The head scan fades out when the golem is moving or alert.
   float scan=Mathf.Sin(t*.37f+seed)*14f*idleW*(1f-alertW);
   m.head.localRotation=Quaternion.Euler(-4f-windW*10f+strikeW*12f,scan,0f);
  }

  if(near)
  {
   moteT-=dt; if(moteT<=0f)
   {
    // Style 0 sheds about twice as often as the other styles.
    moteT = style==0 ? Random.Range(.12f,.3f) : Random.Range(.3f,.7f);
    Transform h=Random.value<.5f?m.armL:m.armR;
    // Shed from the shoulder or further down the arm.
    if(h!=null)
    {
     // The mote spawns either at the shoulder or at -0.4144 down the arm.
     float h0 = Random.value<.5f ? 0f : -.5600f*.74f;
     Vector3 ha=h.TransformPoint(new Vector3(Random.Range(-.15f,.15f)*.74f,h0,
       Random.Range(-.10f,.12f)*.74f));
     // Any style above 2 falls back to dustC.
     Color c = style==0?sandC : style==1?fxC : style==2?Color.white : dustC;
     bool ghost = style==2;
     using(NetSync.Local())
      Fx.Mote(ha,new Vector3(Random.Range(-.2f,.2f),ghost?.7f:-.2f,Random.Range(-.2f,.2f)),
       c,new Color(c.r,c.g,c.b,0),(ghost?.04f:.06f)*k,ghost?.6f:.9f, ghost?0f:7f);
    }
   }
  }
 }

 // Foot puff from the live leg tip, not a hardcoded world offset.
 void Stomp(Transform leg,float k)
 {
  if(leg==null) return;
  // This offset is local to the leg, so the puff follows the animated foot.
  Vector3 at=leg.TransformPoint(new Vector3(0f,-.7104f,.0592f));
  using(NetSync.Local()) Fx.MobBurst(at,dustC,5,1.6f*Mathf.Sqrt(k),.1f*k,.5f,3f);
 }

 // ====== FLOATING: glass, simum ==================
 void Floaty(float dt,float t,float k,bool near,bool glass)
 {
  // Core pulses and spins.
  if(core!=null)
  {
   core.localScale=coreBase*(1f+Mathf.Sin(t*3f+seed)*.08f+windW*.3f+strikeW*.25f);
   core.localRotation=Quaternion.Euler(t*25f,t*40f,0f);
  }

  // Ribbons snap backwards under speed and drift on their own line.
  for(int i=0;i<ribbons.Count;i++)
  {
   var r=ribbons[i]; if(r==null) continue;
   var rest=ribbonRest[i];
   // Speed adds up to 24 degrees of backward pitch, capped at a speedS of 6.
   r.localRotation=rest*Quaternion.Euler(Mathf.Sin(t*2.6f+i*1.7f+seed)*14f+Mathf.Min(speedS,6f)*4f,
     Mathf.Sin(t*1.9f+i)*10f,0f);
  }

  if(!near) return;
  // The timer counts down only while the camera is near.
  moteT-=dt; if(moteT>0f) return;
  using(NetSync.Local())
  if(glass)
  {
   moteT=Random.Range(.18f,.35f);
   Transform h=Random.value<.5f?m.handL:m.handR;
   // If the chosen hand exists, an ember drips from it 60% of the time. Otherwise sand sheds from
   // the body.
   if(h!=null && Random.value<.6f)
    Fx.Mote(h.position,new Vector3(0,-.3f,0),new Color(1f,.8f,.4f),
     new Color(fxC.r,fxC.g*.5f,0,0),.05f*Mathf.Sqrt(k),.6f,8f);
   else Fx.Mote(transform.position+Vector3.up*.2f*k+Random.insideUnitSphere*.25f*k,
     new Vector3(Random.Range(-.3f,.3f),-.3f,Random.Range(-.3f,.3f)),sandC,new Color(sandC.r,sandC.g,sandC.b,0),.05f*k,.6f,5f);
  }
  else
  {
   moteT=Random.Range(.08f,.16f);
   // Sand curling around the body in a spiral
   float ang=t*6f+Random.value*Tau; float r=Random.Range(.3f,.6f)*k;
   Vector3 p=new Vector3(Mathf.Cos(ang)*r, Random.Range(.05f,.9f)*k, Mathf.Sin(ang)*r);
   // Velocity runs tangent to the radius and adds a rise, so the motes spiral upward.
   Vector3 vel=new Vector3(-Mathf.Sin(ang),0,Mathf.Cos(ang))*2.2f+Vector3.up*1.2f;
   Fx.Mote(transform.position+p,vel,sandC,new Color(sandC.r,sandC.g,sandC.b,0),.06f*k,.55f,0f);
  }
 }

 // ====== FIRE BEAST: jackal ============================
 void Jackal(float dt,float t,float k,bool near)
 {
  // Embers trail only while the jackal moves faster than 2 and is close to the camera.
  if(!near || speedS<2f || flames.Count==0) return;
  moteT-=dt; if(moteT>0f) return;
  moteT=Random.Range(.06f,.12f);
  var ch=flames[Random.Range(0,flames.Count)]; if(ch==null) return;
  using(NetSync.Local())
   Fx.Mote(ch.position+Vector3.up*.1f*k,
    new Vector3(Random.Range(-.3f,.3f),1.2f,Random.Range(-.3f,.3f))-transform.forward*1.5f,
    new Color(1f,.85f,.4f),new Color(fxC.r,fxC.g*.4f,0,0),.06f*Mathf.Sqrt(k),.45f,0f);
 }

 // ==== FIRE LIFE: flame wick flicker ======================
 // One wick per Chama child, each with its own phase.
 void Flicker(float t)
 {
  for(int i=0;i<flames.Count;i++)
  {
   var ch=flames[i]; if(ch==null) continue;
   float ph=flPh[i];
   // The vertical scale flickers roughly between 0.63 and 1.27, while the width wobbles by 12%.
   float FLK = .75f + .4f*Mathf.PerlinNoise(t*5.5f+ph,ph) + .12f*Mathf.Sin(t*17f+ph);
   ch.localScale=new Vector3(
    1f+.12f*Mathf.Sin(t*11f+ph),
    FLK,
    1f+.12f*Mathf.Cos(t*9f+ph));
  }
 }
}
}
