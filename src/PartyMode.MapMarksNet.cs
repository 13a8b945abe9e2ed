/*
 * Applies board-map events and runs the host-side map rules: weather, monster marks, gates,
 * bridges, tolls, chests, a sweeping hazard, a wandering merchant and star, portals and pushes.
 * Host coroutines call Emit with code 33, an index and a subcode, in the same order as the e.p,
 * e.q, e.a, e.b and e.c fields that ApplyMap switches on. MapLand only records a pending push or
 * portal, and MapAfterLand must run next to carry it out. MapWrite and MapRead serialize the same
 * state in one fixed field order.
 */
namespace SelvaNex {public partial class PartyMode:UnityEngine.MonoBehaviour,IHallMode {
/// <summary>
/// e.p is a monster, obstacle or seat index and e.q picks the subcode. Most cases bounds-check
/// their index and do nothing when it is out of range.
/// </summary>
void ApplyMap(PEv e){
 int a=e.p;byte k=e.q;
 switch(k){
 case 1:
  // Rebuilds a monster's marks from the layout EmitMarks packs: the first three spaces are bytes
  // of e.c and a fourth is in e.b, with e.a as the count, clamped to 0..4. Zero or out-of-range
  // slots are dropped. An e.b of -2 marks a quiet update, which adds no roar.
  if(a<mapMons.Count){var m=mapMons[a];m.marks.Clear();int n=UnityEngine.Mathf.Clamp((int)e.a,0,4);for(int i=0;i<n;i++){int s=i<3?(e.c>>(i*8)&255):e.b;if(s>0&&s<spaces.Count)m.marks.Add(s);}RefreshMarks();if(n>0&&e.b!=-2)Sfx.Play(m.kind==6?Snd.Drum:Snd.Roar,0.35f,m.kind==0?0.7f:0.6f);}
  break;
 case 2:
  // e.a is a seat and e.b a space. The seat's pawn position overrides the space, and the monster's
  // home is the fallback. Camera distance is the home-to-target gap plus 10, clamped to 16..26, so
  // a gap of 4 gives 16. e.c is the hit strength passed on to MonsterHitFx.
  if(a<mapMons.Count){var m=mapMons[a];int seat=e.a,space=e.b;var to=(space>=0&&space<spaces.Count)?spaces[space].pos:m.home;if(ValidSeat(seat)&&seats[seat].pawn!=null)to=seats[seat].pawn.root.position;m.atkTo=to;m.atkT=0f;MapLook(UnityEngine.Vector3.Lerp(m.home,to,0.5f),UnityEngine.Mathf.Clamp((m.home-to).magnitude+10f,16f,26f),1.8f);base.StartCoroutine(MonsterHitFx(m,seat,to,e.c));}
  break;
 case 3:
  // e.a is the new state and e.b the timer, and e.c replaces the toll only when positive.
  // Animation and sound run only when the state actually changes. A kind 2 obstacle reaching state
  // 1 gets the collapse burst and shake.
  if(a<mapObs.Count){var o=mapObs[a];bool ch=o.state!=e.a;o.state=e.a;o.timer=e.b;if(e.c>0)o.toll=e.c;if(ch){o.animT=0f;UnityEngine.Vector3 root=mapBrs[o.br].obstPos;if(o.kind==2&&o.state==1){Fx.Burst(root+UnityEngine.Vector3.up*0.4f,Hex("a08060"),ItSteal,6f,0.16f,0.8f,14f);Sfx.Play(Snd.Shatter,0.6f,0.8f);Fx.Shake(0.25f,0.3f);}else Sfx.Play(Snd.Creak,0.6f,o.state==1?0.8f:1.1f);if(st==PSt.Board)MapLook(root,18f,1.4f);}}
  break;
 case 4:
  // Up to 8 coin motes fly from the payer's head toward a point 2 units above the toll keeper, so
  // a 3-coin toll shows 3 motes.
  if(a<mapObs.Count){var o=mapObs[a];o.animT=0f;if(ValidSeat(e.a)&&seats[e.a].pawn!=null){var hv=seats[e.a].pawn.Head;Fx.Text("-"+e.b+" pedágio",hv,Hex("ffd23f"),1.1f,1.4f);for(int i=0;i<UnityEngine.Mathf.Min(8,(int)e.b);i++)Fx.Mote(hv,(o.t.position+UnityEngine.Vector3.up*2f-hv)*1.4f+UnityEngine.Random.insideUnitSphere,Hex("ffd23f"),Hex("ffb020"),0.16f,0.7f,2f);}Sfx.Play(Snd.Coin,0.6f,0.8f);base.StartCoroutine(TrollThud(o));}
  break;
 case 5:
  // State 2 is the sweep coming down, with a camera, sound and shake. State 1 only plays the
  // arming creak.
  sweepState=e.a;sweepAnim=0f;if(e.a==2){MapLook(UnityEngine.Vector3.Lerp(sweepA,sweepB,0.5f),22f,2f);Sfx.Play(boardTheme==1?Snd.Splash:Snd.Drum,0.7f,boardTheme==1?1f:0.6f);Fx.Shake(0.2f,1f);}else if(e.a==1){Sfx.Play(Snd.Creak,0.5f,0.7f);}
  break;
 // e.a is the chest space and e.b its refill countdown. e.c selects the effect: 2 for a biting
 // chest, 0 or 1 for loot, and -1 for the refill sparkle. MapRoundStart sends -1 when the
 // countdown reaches 0 and -3 otherwise, and -3 shows nothing.
 case 6:
  {int sp=e.a;chestEmpty[sp]=e.b;chestAnim[sp]=0f;
  if(e.c==2&&sp>=0&&sp<spaces.Count){var p=spaces[sp].pos+UnityEngine.Vector3.up*1.2f;Fx.Burst(p,Hex("6a2a2a"),ItMeteor,6f,0.16f,0.7f,14f);Fx.Text("BAÚ MORDEDOR!",p+UnityEngine.Vector3.up,Hex("ff6a5a"),1.4f,1.6f);Sfx.Play(Snd.Bonk,0.7f,0.8f);Fx.Shake(0.15f,0.2f);}
  else if(e.c>=0&&sp>=0&&sp<spaces.Count){var p=spaces[sp].pos+UnityEngine.Vector3.up*1.2f;Fx.Burst(p,Hex("ffd23f"),ItReverse,6f,0.14f,0.9f,14f);Fx.Pillar(p-UnityEngine.Vector3.up,Hex("fff0a0"),5f,0.9f,0.6f);Sfx.Play(Snd.Loot,0.7f,1.1f);}
  else if(e.c==-1&&sp>=0&&sp<spaces.Count){Fx.Burst(spaces[sp].pos+UnityEngine.Vector3.up,Hex("fff0a0"),8,3f,0.1f,0.5f,14f);} }
  break;
 case 7:
  // Teleports the seat to space e.b, leaving a warp effect at both the old and new positions.
  // MapAfterLand passes the origin in e.a, but this case does not read it.
  if(ValidSeat(a)&&e.b>=0&&e.b<spaces.Count){var s=seats[a];s.space=e.b;if(s.pawn!=null){Fx.Warp(s.pawn.root.position,Hex("8a7aff"),false);var to=SpotPos(e.b,a);s.pawn.Place(to);Fx.Warp(to,Hex("8a7aff"),true);Fx.Pillar(to,Hex("d8d0ff"),7f,1f,0.6f);MapLook(to,18f,1.2f);}Sfx.Play(Snd.Portal,0.7f,1f);}
  break;
 case 8:
  // Sets the seat's space at once, while the pawn arcs there through mapLeaps. Arc height is 2.6
  // plus 0.12 per unit of distance, so a 10-unit move peaks at 3.8. Style 3 is a forward push with
  // no stun, style 1 uses the current's name, and any other style is a knock-back.
  if(ValidSeat(a)&&e.a>=0&&e.a<spaces.Count){var s=seats[a];s.space=e.a;if(s.pawn!=null){var to=SpotPos(e.a,a);mapLeaps.Add(new MapLeap(){pawn=s.pawn,from=s.pawn.root.position,to=to,dur=0.75f,h=2.6f+(s.pawn.root.position-to).magnitude*0.12f});s.pawn.stunT=e.b==3?0f:0.6f;var col=e.b==1?Hex("8fe0ff"):e.b==3?Hex("ffffff"):Hex("ff8a7a");Fx.Burst(s.pawn.root.position+UnityEngine.Vector3.up*1f,col,ItMeteor,6f,0.14f,0.6f,14f);Fx.Text(e.b==3?"VUUUSH!":e.b==1?(CurrentName+"!"):"EMPURRADO!",s.pawn.Head,col,1.2f,1.4f);}Sfx.Play(e.b==1||e.b==3?Snd.Splash:Snd.Hit,0.6f,1f);}
  break;
 case 9:
  // The walk animation starts only when the merchant already stood on a space above 0 and is
  // moving elsewhere. Its first placement simply appears.
  if(merchantT!=null&&merchantAt>0&&e.a!=merchantAt){merchantFrom=merchantT.position;merchantMoveT=0f;}merchantAt=e.a;
  break;
 case 10:
  // The arrival pillar shows only on a real move to a space in 1..Count-1.
  if(starT!=null&&starAt!=e.a&&e.a>0&&e.a<spaces.Count){Fx.Pillar(spaces[e.a].pos,Hex("ffd23f"),9f,1f,0.8f);Sfx.Play(Snd.Rune,0.5f,1.3f);}starAt=e.a;
  break;
 case 11:
  // Clamping keeps the value usable as an index into WeatherNames.
  mapWeather=UnityEngine.Mathf.Clamp((int)e.a,0,WeatherNames.Length-1);
  break;
 case 12:
  // e.a of 1 drops a fireball on the pawn, and any other value strikes lightning. MapRoundStart
  // always sends 0.
  if(ValidSeat(a)&&seats[a].pawn!=null){var p=seats[a].pawn.root.position;if(e.a==1){Fx.Mote(p+UnityEngine.Vector3.up*14f,UnityEngine.Vector3.down*20f,Hex("ff8a2a"),Hex("ff3a1a"),0.7f,0.7f,0f);Fx.Burst(p+UnityEngine.Vector3.up*0.4f,Hex("ff8a2a"),ItSteal,7f,0.16f,0.7f,14f);}else{Fx.Lightning(p+UnityEngine.Vector3.up*18f+UnityEngine.Random.insideUnitSphere*2f,p+UnityEngine.Vector3.up*0.4f,Hex("dfe8ff"),0.18f,10,0.3f);Fx.Flash(Hex("dfe8ff"),0.25f);PartyFlash(1f);Fx.Burst(p+UnityEngine.Vector3.up*0.4f,Hex("bfd0ff"),ItHook,7f,0.14f,0.6f,14f);}Fx.Shake(0.25f,0.25f);Sfx.Play(Snd.Thunder,0.7f,1.1f);}
  break;
 }
}

/// <summary>
/// Waits 0.6 s and then thuds in front of the toll keeper. It exits if the keeper's transform has
/// been destroyed in the meantime.
/// </summary>
System.Collections.IEnumerator TrollThud(MapOb o){
 yield return new UnityEngine.WaitForSeconds(0.6f);
 if(o.t==null)yield break;
 var front=o.t.position+o.t.forward*1.3f;Fx.Ring(front,1.2f,TStone,ItTriple,5f,0.15f,0.3f,0.45f);Fx.Shake(0.15f,0.2f);Sfx.Play(Snd.Bonk,0.6f,0.7f);
}

/// <summary>
/// m.kind chooses the sound, colour and special effect. The separate kind argument sets strength: 1
/// is the light hit MapPass sends, with no shake, and other values hit hard.
/// </summary>
System.Collections.IEnumerator MonsterHitFx(MapMon m,int seat,UnityEngine.Vector3 to,int kind){
 Fx.Ring(to,1f,Hex("ff3a3a"),24,2f,0.1f,0.24f,0.4f);Sfx.Play(m.kind==6?Snd.Flame:m.kind==3?Snd.Gulp:m.kind==5?Snd.Whistle:Snd.Roar,0.6f,m.kind==6?0.7f:1f);
 yield return new UnityEngine.WaitForSeconds(0.45f);
 // The monster may have been destroyed during the 0.45 s wait.
 if(m.root==null)yield break;
 var col=(m.kind==6||m.kind==7)?Hex("ff8a2a"):m.kind==3?Hex("bfe8ff"):m.kind==4?Hex("c06aff"):m.kind==5?Hex("8fd8ff"):m.kind==1?Hex("ffffff"):Hex("ff6a5a");
 if(m.kind==6&&m.head!=null){var from=m.head.position+m.head.forward*1.2f;for(int i=0;i<12;i++){var e=UnityEngine.Vector3.Lerp(from,to+UnityEngine.Vector3.up*0.5f,i/11f);Fx.Burst(e,(i%2==0)?Hex("ffb030"):Hex("ff4a1a"),4,3f,0.22f,0.5f,0f,0.2f);}}
 else if(m.kind==3){Fx.Shockwave(to,2.4f,col,0.6f);}
 else if(m.kind==1){for(int i=0;i<6;i++)Fx.Mote(to+UnityEngine.Vector3.up*0.6f+UnityEngine.Random.insideUnitSphere*0.6f,UnityEngine.Vector3.zero,Hex("ffffff"),new UnityEngine.Color(1,1,1,0),0.25f,1.6f,0f);}
 Fx.Burst(to+UnityEngine.Vector3.up*0.8f,col,kind==1?8:ItSteal,6f,0.14f,0.6f,14f);Fx.Ring(to,0.9f,col,ItReverse,6f,0.15f,0.3f,0.45f);
 if(kind!=1){Fx.Shake(0.3f,0.25f);Fx.HitStop(0.06f,0.04f);}Sfx.Play(kind==1?Snd.Bonk:Snd.Hit,0.7f,0.9f);
 // Max ensures a light hit never shortens a stun that is already longer.
 if(ValidSeat(seat)&&seats[seat].pawn!=null){seats[seat].pawn.stunT=UnityEngine.Mathf.Max(seats[seat].pawn.stunT,kind==1?0.3f:0.8f);seats[seat].pawn.pose=PartyPawn.Sad;cheerUntil[seat]=UnityEngine.Time.time+1.4f;Fx.Text(MonNames[(int)m.kind]+" "+MonVerb[(int)m.kind]+"!",seats[seat].pawn.Head+UnityEngine.Vector3.up*0.5f,col,1.1f,1.6f);}
}

/// <summary>
/// Packs up to three marks into bytes of one int, e.g. marks 5, 12, 40 give 5 + 12·256 + 40·65536 =
/// 2624517.
/// </summary>
void EmitMarks(int mi,bool quiet=false){
 var m=mapMons[mi];int packed=0;for(int i=0;i<UnityEngine.Mathf.Min(3,m.marks.Count);i++)packed|=(m.marks[i]&255)<<(i*8);
 // A fourth mark takes the b slot, and otherwise b flags quiet (-2) or normal (-1). Monsters hold
 // at most 4 marks, so after one is removed quiet always applies.
 int b=m.marks.Count>3?m.marks[3]:(quiet?-2:-1);
 Emit(33,mi,1,m.marks.Count,b,packed,null);
}

/* === Rodada === */
System.Collections.IEnumerator MapRoundStart(int round){
 // Without a map definition, the round gets no map logic.
 if(mapDef==null)yield break;
 /* clima */
 int w=0;if(round>1&&rng.Next(100)<55){int wr=rng.Next(100);w=wr<24?1:wr<48?2:wr<70?3:wr<90?4:5;if(w==5&&boardTheme!=2&&rng.Next(2)==0)w=2;}
 // In round 1 the weather is always 0. Later rounds have a 55% chance of weather, split
 // 24/24/22/20/10 over kinds 1–5. On boards other than theme 2, half of kind 5 rolls become kind
 // 2.
 Emit(33,0,11,w,0,0,null);
 if(w!=0){Banner(w==3||w==4?3:1,2.4f,WeatherNames[w].ToUpperInvariant()+"!",WeatherDescs[w]);yield return new UnityEngine.WaitForSeconds(1.4f);
  // Weather 3 strikes 1 random seat, or 2 when there are at least 4 seats, and the same seat can
  // be struck twice.
  if(w==3){int hits=seatCount>=4?2:1;for(int h=0;h<hits;h++){int s=rng.Next(seatCount);Emit(33,s,12,0,0,0,null);yield return new UnityEngine.WaitForSeconds(0.3f);if(HostHurt(s,1,true))yield return new UnityEngine.WaitForSeconds(0.4f);yield return new UnityEngine.WaitForSeconds(0.5f);}}}
 /* caminhos: portões/pontes começam a rodada */
 for(int i=0;i<mapObs.Count;i++){var o=mapObs[i];
  // Gates (kind 1) close on even rounds and open on odd ones. A downed bridge (kind 2) counts its
  // timer down and is rebuilt at zero. A toll (kind 3) is repriced to 4+round/3, e.g. 6 coins in
  // round 7.
  if(o.kind==0)continue;
  if(o.kind==1){int want=round%2==0?1:0;if(want!=o.state){Emit(33,i,3,want,1,0,null);Toast(0,want==1?3:4,GateName+(want==1?": fechado nesta rodada":": aberto! o atalho está livre"));yield return new UnityEngine.WaitForSeconds(0.6f);}}
  else if(o.kind==2){if(o.state==1){int nt=o.timer-1;Emit(33,i,3,nt>0?1:0,UnityEngine.Mathf.Max(0,nt),0,null);if(nt<=0){Toast(0,4,BridgeName+" foi reconstruída!");yield return new UnityEngine.WaitForSeconds(0.6f);}}}
  else if(o.kind==3)Emit(33,i,3,0,0,4+round/3,null);
 }
 /* baús: anda o contador até 0 (pronto de novo) */
 foreach(int sp in new System.Collections.Generic.List<int>(chestEmpty.Keys)){int v=chestEmpty[sp];if(v>0)Emit(33,0,6,sp,v-1,v-1==0?-1:-3,null);}
 /* varredura: sobe e desce */
 if(sweepT!=null){
  // An armed sweep (state 1) fires this round. Any other state gets a 50% chance to become armed
  // instead.
  if(sweepState==1){Banner(3,2,SweepName.ToUpperInvariant()+"!",boardTheme==1?"quem estiver no caminho voa para a frente":"quem estiver no caminho é empurrado para trás");Emit(33,0,5,2,0,0,null);yield return new UnityEngine.WaitForSeconds(0.7f);
   // On theme 1 seats in the lane are carried 2 spaces ahead. Elsewhere a shield blocks the sweep,
   // and otherwise the seat loses 2 coins and is knocked 2 spaces back.
   for(int i=0;i<seatCount;i++){if(!sweepLane.Contains(seats[i].space))continue;
    if(boardTheme==1){Emit(33,i,8,AheadSpace(seats[i].space,2),3,0,null);}
    else{if(seats[i].shield){Emit(ItMeteor,i,0,1,0,0,null);continue;}HostCoins(i,-2,false);Emit(33,i,8,BehindSpace(seats[i].space,2),2,0,null);}
    yield return new UnityEngine.WaitForSeconds(0.25f);}
   yield return new UnityEngine.WaitForSeconds(1.2f);}
  else if(rng.Next(100)<50){Emit(33,0,5,1,0,0,null);Toast(0,3,SweepName+" armado: na próxima rodada ele desce! (faixas de aviso nas casas)");}
 }
 /* monstros: marcam casas */
 bool more=w==4;
 for(int i=0;i<mapMons.Count;i++){var m=mapMons[i];m.marks.Clear();
  // A monster cannot place more marks than it has territory spaces.
  int marks=UnityEngine.Mathf.Min(m.terr.Count,more?4:2);
  // Each mark gets 12 random tries to find a new space that is not the merchant's. A monster can
  // therefore end up with fewer marks than asked.
  for(int k=0;k<marks;k++){for(int t=0;t<12;t++){int sp=m.terr[rng.Next(m.terr.Count)];if(!m.marks.Contains(sp)&&sp!=merchantAt){m.marks.Add(sp);break;}}}
  EmitMarks(i);}
 /* mercador: anda casa a cada 2 rodadas; estrela errante a cada rodada */
 if(round%2==1||merchantAt<=0){int n=PickWander(merchantAt,8);Emit(33,0,9,n,0,0,null);}
 {int n=PickWander(starAt,10);Emit(33,0,10,n,0,0,null);}
 yield return new UnityEngine.WaitForSeconds(0.4f);
}
/// <summary>
/// Tries 40 random spaces in 1..Count-1. It skips spaces with next1 set, types 8–11, and the
/// current merchant, star and origin spaces. When the origin is above 0, it also skips spaces
/// closer than minDist to it.
/// </summary>
int PickWander(int from,int minDist){
 for(int tries=0;tries<40;tries++){int x=rng.Next(1,spaces.Count);var sp=spaces[x];if(sp.next1>=0||sp.type==10||sp.type==8||sp.type==9||sp.type==11||x==from||x==merchantAt||x==starAt)continue;if(from>0&&(spaces[from].pos-sp.pos).sqrMagnitude<minDist*minDist)continue;return x;}
 // If no space qualifies, the entity stays put, clamped into 1..Count-1.
 return UnityEngine.Mathf.Clamp(from,1,spaces.Count-1);
}

/* === Pedágio/porta/ponte na bifurcação === */
System.Collections.IEnumerator MapFork(int s,int space,int stepsLeft){
 // mapForkPick defaults to 0, the main path, and every early exit leaves it there.
 mapForkPick=0;var p=seats[s];var o=ObAtFork(space);
 // A closed gate or fallen bridge (state 1) forces the main path without asking.
 if(o!=null&&(o.kind==1||o.kind==2)&&o.state==1){Toast(s,3,(o.kind==1?GateName+" está fechado":BridgeName+" caiu")+": "+p.name+" segue pelo caminho principal");yield return new UnityEngine.WaitForSeconds(0.5f);yield break;}
 int toll=o!=null&&o.kind==3?o.toll:0;
 yield return StartCoroutine(AskWait(2,s,space,stepsLeft,toll));
 mapForkPick=ansA==1?1:0;
 if(mapForkPick==1&&toll>0){
  // Bots keep a reserve of 3 coins: with a toll of 5, a bot holding 7 coins declines, since 7 < 8.
  if(p.coins<toll||(p.bot&&p.coins<toll+3)){if(!p.bot)Toast(s,3,TollName+": sem "+toll+" moedas não passa!");mapForkPick=0;yield return new UnityEngine.WaitForSeconds(0.4f);yield break;}
  Emit(33,mapObs.IndexOf(o),4,s,toll,0,null);HostCoins(s,-toll,false);Toast(s,1,p.name+" pagou "+toll+" moedas ao "+TollName);yield return new UnityEngine.WaitForSeconds(0.9f);
 }
}

/* === Passagem por casa de mapa === */
System.Collections.IEnumerator MapPass(int s,int space,bool last){
 // Runs for each space passed; last marks the final step, which MapLand handles instead.
 if(mapDef==null||!ValidSeat(s))yield break;var p=seats[s];
 if(space==merchantAt&&merchantAt>0){Toast(s,2,"O Mercador Andarilho chama "+p.name+"!");yield return StartCoroutine(HostShop(s));}
 // Only the first monster marking the space strikes, as a light hit costing 2 coins.
 if(!last){for(int i=0;i<mapMons.Count;i++)if(mapMons[i].marks.Contains(space)){Emit(33,i,2,s,space,1,null);yield return new UnityEngine.WaitForSeconds(0.55f);HostCoins(s,-2,false);yield return new UnityEngine.WaitForSeconds(0.25f);break;}}
 /* desvio cai no meio da passada */
 for(int i=0;i<mapObs.Count;i++){var o=mapObs[i];if(o.kind!=2||o.state==1)continue;var b=mapBrs[o.br];
  // Stepping onto an intact bridge's first space has a 40% chance to collapse it for 2 rounds. It
  // collapses only when no other seat stands in first..last.
  if(space==b.first&&rng.Next(100)<40){bool occ=false;for(int j=0;j<seatCount;j++)if(j!=s&&seats[j].space>=b.first&&seats[j].space<=b.last)occ=true;
   if(!occ){yield return new UnityEngine.WaitForSeconds(0.2f);Emit(33,i,3,1,2,0,null);Banner(3,1.8f,BridgeName.ToUpperInvariant()+" DESABOU!","o desvio fica fechado por 2 rodadas");yield return new UnityEngine.WaitForSeconds(1f);}}
 }
}

/* === Aterrissagem === */
System.Collections.IEnumerator MapLand(int s){
 // Cleared before any check, so stale pending moves never reach MapAfterLand.
 mapPendingPush=-1;mapPendingPortal=false;
 if(mapDef==null||!ValidSeat(s))yield break;var p=seats[s];int space=p.space;var sp=spaces[space];
 // On type 1 spaces, golden rain pays 3 coins, or 6 in the last three rounds of a game of 5+
 // rounds; with 10 rounds that is rounds 8–10.
 if(mapWeather==2&&sp.type==1){HostCoins(s,round>maxRounds-3&&maxRounds>=5?6:3,true);Toast(s,1,"Chuva Dourada: moedas em dobro!");}
 /* baú */
 if(sp.type==9){int left;chestEmpty.TryGetValue(space,out left);
  // A chest missing from chestEmpty reads as 0, meaning full.
  if(left>0)Toast(s,0,"O baú está vazio (enche de novo em "+left+" rodada(s))");
  else{int r=rng.Next(100);int kind=r<55?0:r<85?1:2;if(kind==1&&p.FreeSlot()<0)kind=0;
   // The roll gives 55% coins, 30% item and 15% biter, and an item becomes coins when no slot is
   // free. b=2 empties the chest for 2 rounds.
   Emit(33,0,6,space,2,kind,null);yield return new UnityEngine.WaitForSeconds(0.5f);
   // Between 6 and 13 coins.
   if(kind==0){int g=6+rng.Next(8);HostCoins(s,g,true);Toast(s,1,p.name+" achou "+g+" moedas no baú!");}
   else if(kind==1){HostGiveItem(s,RollItem(-1,-1));Toast(s,2,p.name+" achou um item no baú!");}
   else{HostCoins(s,-3,false);HostHurt(s,1,true);Toast(s,3,"Era um baú mordedor! "+p.name+" levou uma mordida");}
   yield return new UnityEngine.WaitForSeconds(0.5f);}}
 /* estrela errante */
 if(space==starAt&&starAt>0){Banner(1,2,"ESTRELA ERRANTE!",p.name+" pegou a estrela: +8 moedas, 1 coração e um item");CelebrateFx(s,"ESTRELA!");HostCoins(s,8,true);HostHeal(s,1);if(p.FreeSlot()>=0)HostGiveItem(s,RollItem(-1,-1));Emit(33,0,10,PickWander(starAt,10),0,0,null);yield return new UnityEngine.WaitForSeconds(0.9f);}
 /* monstro marcado */
 for(int i=0;i<mapMons.Count;i++){var m=mapMons[i];if(!m.marks.Contains(space))continue;
  Banner(3,1.6f,MonNames[(int)m.kind].ToUpperInvariant()+"!","a casa estava marcada");Emit(33,i,2,s,space,mapWeather==4?2:0,null);yield return new UnityEngine.WaitForSeconds(0.55f);
  // The shield flag is read before HostHurt is called, and that saved value decides the coin loss
  // and knock-back.
  bool shielded=p.shield;bool died=HostHurt(s,1,true);
  if(!shielded)HostCoins(s,-(MonCoins[(int)m.kind]+(mapWeather==4?2:0)),false);
  // The triggered mark is spent and the rest are resent quietly.
  m.marks.Remove(space);EmitMarks(i,true);
  // Only a seat that survived without a shield is knocked back, by the monster's MonPush count.
  if(!died&&!shielded&&MonPush[(int)m.kind]>0){mapPendingPush=BehindSpace(space,MonPush[(int)m.kind]);mapPendingStyle=0;}
  yield return new UnityEngine.WaitForSeconds(0.7f);break;}
 // A seat on space 0 at this point gets no further landing effects.
 if(p.space==0){mapPendingPush=-1;yield break;}
 /* correnteza leva quem parou na casa */
 if(sp.type==11&&mapPendingPush<0){int mg=UnityEngine.Mathf.Abs(mapDef.currentPush);mapPendingPush=mapDef.currentPush>0?AheadSpace(space,mg):BehindSpace(space,mg);mapPendingStyle=mapDef.currentPush>0?3:1;}
 /* portal */
 if(sp.type==10&&portalTwin!=null&&portalTwin[space]>=0)mapPendingPortal=true;
}
/// <summary>
/// Portal first, then any pending push. Both emit moves that change the seat's space.
/// </summary>
System.Collections.IEnumerator MapAfterLand(int s){
 if(!ValidSeat(s))yield break;var p=seats[s];if(p.space==0){mapPendingPush=-1;mapPendingPortal=false;yield break;}
 if(mapPendingPortal&&portalTwin!=null&&portalTwin[p.space]>=0){mapPendingPortal=false;Toast(s,2,p.name+" entrou no portal!");Emit(33,s,7,p.space,portalTwin[p.space],0,null);yield return new UnityEngine.WaitForSeconds(1f);}
 // A push whose target equals the current space is dropped.
 if(mapPendingPush>=0&&mapPendingPush!=p.space){int to=mapPendingPush;mapPendingPush=-1;if(mapPendingStyle==1||mapPendingStyle==3)Toast(s,2,CurrentName+" levou "+p.name+"!");Emit(33,s,8,to,mapPendingStyle,0,null);yield return new UnityEngine.WaitForSeconds(0.9f);}
 mapPendingPush=-1;
}

/* === Estado/NetState === */
void MapWrite(System.IO.BinaryWriter w){
 // Order must match MapRead exactly. Obstacle timer and toll are single bytes and chest counts are
 // shorts.
 w.Write((byte)mapWeather);w.Write((short)merchantAt);w.Write((short)starAt);w.Write((byte)sweepState);
 w.Write((byte)mapMons.Count);foreach(var m in mapMons){w.Write((byte)m.marks.Count);foreach(int x in m.marks)w.Write((short)x);}
 w.Write((byte)mapObs.Count);foreach(var o in mapObs){w.Write((byte)o.state);w.Write((byte)o.timer);w.Write((byte)o.toll);}
 w.Write((short)chestEmpty.Count);foreach(var kv in chestEmpty){w.Write((short)kv.Key);w.Write((byte)kv.Value);}
}
void MapRead(System.IO.BinaryReader r){
 // Counts and values come from the stream, and entries beyond the local lists are still read so
 // later fields stay aligned.
 mapWeather=r.ReadByte();int santa=r.ReadInt16();int sta=r.ReadInt16();if(santa!=merchantAt){merchantAt=santa;}starAt=sta;
 // The byte is always read, but a sweep already in state 2 locally is not overwritten.
 int sw=r.ReadByte();if(sweepState!=2){sweepState=sw;}
 // Marks are cleared first, and only spaces in 1..Count-1 are kept.
 int nm=r.ReadByte();for(int i=0;i<nm;i++){int n=r.ReadByte();var marks=i<mapMons.Count?mapMons[i].marks:null;marks?.Clear();for(int j=0;j<n;j++){int sp=r.ReadInt16();if(marks!=null&&sp>0&&sp<spaces.Count)marks.Add(sp);}}
 int no=r.ReadByte();for(int i=0;i<no;i++){int st=r.ReadByte();int tm=r.ReadByte();int tl=r.ReadByte();if(i<mapObs.Count){if(mapObs[i].state!=st)mapObs[i].animT=0f;mapObs[i].state=st;mapObs[i].timer=tm;mapObs[i].toll=tl;}}
 // Only chest spaces known to chestT are stored.
 int nc=r.ReadInt16();for(int i=0;i<nc;i++){int sp=r.ReadInt16();int v=r.ReadByte();if(chestT.ContainsKey(sp))chestEmpty[sp]=v;}
 RefreshMarks();
}
}}
