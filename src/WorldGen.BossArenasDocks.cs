using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Procedural voxel world: shrine bases, the boss lair, the world-boss arenas
    /// and the docks are built out of coloured cubes.
    /// </summary>
    public partial class WorldGen
    {
        /// <summary>A ring of rune pillars and a low ring of glowing ground runes
        /// around each world boss, standing on the ground at the boss position.</summary>
        void BuildBossArenas()
        {
            foreach (var b in worldBosses)
            {
                float y=Ground(b.pos.x,b.pos.z); b.pos.y=y;
                Color fx=MonsterDefs.Get(b.def).fx;
                // a ring of rune pillars at the boss ground, every other one topped with a glowing rune
                for(int i=0;i<ElfSpotRuneTable;i++){
                    float a=i/(float)ElfSpotRuneTable*Mathf.PI*2f;
                    float cx=b.pos.x+Mathf.Cos(a)*19f,cz=b.pos.z+Mathf.Sin(a)*19f;
                    float ry=2.5f+(i%3)*1.2f;
                    Cube(cx,y,cz,1.6f,ry,1.6f,C("6a6680"),true,false,false);
                    if(i%2==0)Cube(cx,y+ry,cz,0.7f,0.7f,0.7f,fx,false,true,false);
                }
                // a low ring of glowing ground runes
                for(int i=0;i<24;i++){
                    float a=i/(float)FKTowerOfs*Mathf.PI*2f;
                    Cube(b.pos.x+Mathf.Cos(a)*7f,y,b.pos.z+Mathf.Sin(a)*7f,1.2f,0.06f,1.2f,fx,false,true,false);
                }
            }
        }
        // stone dais, pillars and rune beam at every shrine outside the cities
        void BuildShrineBases(){
            for(int si=0;si<shrines.Length;si++){
                if(IsCityShrine(si))continue;
                var p=shrines[si];
                float ty=p.y;
                Color bk=C(""),dk=C(""),marble=C("ece6d8"),gold=C("d9b75a"),runeDk=C("2d3561"),runeMd=C("3a4478"),wood=C("4a3124");
                Cube(p.x,ty,p.z,PondR,0.4f,PondR,bk,true,false,false);                    // base stone
                Cube(p.x,ty+0.4f,p.z,5f,SeaFloorY,5f,dk,true,false,false);                   // raised stone dais
                Cube(p.x,ty+0.72f,p.z-2.5f,5f,0.06f,0.08f,gold,false,false,false);
                Cube(p.x,ty+0.72f,p.z+2.5f,5f,0.06f,0.08f,gold,false,false,false);
                Cube(p.x-2.5f,ty+0.72f,p.z,0.08f,0.06f,5f,gold,false,false,false);
                Cube(p.x+2.5f,ty+0.72f,p.z,0.08f,0.06f,5f,gold,false,false,false);
                foreach(var c in new Vector2[]{new Vector2(-1,-1),new Vector2(1,-1),new Vector2(-1,1),new Vector2(1,1)}){
                    float cx=p.x+c.x*3f,cz=p.z+c.y*3f;
                    Cube(cx,ty+0.4f,cz,0.4f,1.3f,0.4f,C(""),true,false,false);
                    Cube(cx,ty+1.7f,cz,0.6f,0.12f,0.6f,gold,false,false,false);
                    Cube(cx,ty+1.82f,cz,0.36f,0.42f,0.36f,C("63e6ff"),false,true,false);
                    Cube(cx,ty+2.24f,cz,0.56f,0.14f,0.56f,runeDk,false,false,false);
                }
                for(int s=-1;s<=1;s+=2){
                    float sx=p.x+s*2.15f;
                    Cube(sx,ty+0.75f,p.z,0.95f,SeaFloorY,0.95f,C(""),true,false,false);             // stone base
                    Cube(sx,ty+1.1f,p.z,0.62f,4.9f,0.62f,marble,true,false,false);                   // marble shaft
                    Cube(sx,ty+1.6f,p.z,0.72f,0.12f,0.72f,gold,false,false,false);
                    Cube(sx,ty+5.3f,p.z,0.72f,0.12f,0.72f,gold,false,false,false);
                    Cube(sx,ty+3.3f,p.z,0.66f,0.3f,0.66f,C("63e6ff"),false,true,false);           // crystal on each pillar
                }
                Cube(p.x,ty+5f,p.z,4.6f,0.26f,0.5f,wood,false,false,false);     // lintel
                Cube(p.x,ty+6f,p.z,5.7f,0.45f,0.8f,wood,true,false,false);                      // upper beam
                Cube(p.x,ty+6.38f,p.z,6.8f,0.05f,2.4f,gold,false,false,false);   // gold trim
                Cube(p.x,ty+6.43f,p.z,PondR,0.24f,2.2f,runeDk,true,false,false);                 // stacked rune plates
                Cube(p.x,ty+6.67f,p.z,5.4f,0.22f,1.8f,runeMd,true,false,false);
                Cube(p.x,ty+6.89f,p.z,4f,0.2f,1.3f,runeDk,true,false,false);
                for(int s=-1;s<=1;s+=2){
                    Cube(p.x+s*3.3f,ty+6.6f,p.z,0.36f,0.28f,2.2f,runeDk,false,false,false);
                    Cube(p.x+s*3.45f,ty+6.86f,p.z,0.2f,0.2f,0.2f,gold,false,false,false);
                }
                Cube(p.x,ty+7.09f,p.z,0.5f,0.25f,0.5f,gold,false,false,false);
                Cube(p.x,ty+7.34f,p.z,0.38f,0.8f,0.38f,C("8af0ff"),false,true,false);         // glowing sigil
                // short totem beside the bases
                Cube(p.x+0.95f,ty+2f,p.z+0.5f,0.08f,3f,0.08f,C("c0392b"),false,false,false);
                Cube(p.x+0.95f,ty+1.95f,p.z+0.5f,0.15f,0.12f,0.15f,gold,false,false,false);
                Cube(p.x+0.95f,ty+1.55f,p.z+0.5f,0.22f,0.40f,0.22f,C("e74c3c"),false,false,false);
            }
        }
        void BuildLair()
        {
            float y=2.5f; bossPos.y=y;
            // obsidian plates around the lair floor (gapped on the east side),
            // each capped with a slab and every other one with a glowing crystal
            Color bosDk=C("4a4660"),bosLt=C("5a5670");
            for(int i=0;i<20;i++){
                float a=i/20f*Mathf.PI*2f; if(Mathf.Abs(Mathf.DeltaAngle(a*Mathf.Rad2Deg,0))<12)continue;
                float px=bossPos.x+Mathf.Cos(a)*LairR,pz=bossPos.z+Mathf.Sin(a)*LairR;
                float plateH=7f+(float)rng.NextDouble()*9f;
                Cube(px,y,pz,3f,plateH,3f,i%2==0?bosDk:bosLt,true,false,false);
                Cube(px,y+plateH,pz,3.6f,0.6f,3.6f,C("3a3450"),true,false,false);
                if(i%2==0)Cube(px,y+plateH+0.6f,pz,1f,2.4f,1f,C("63e6ff"),false,true,false);
            }
            // bone spines inside the ring
            for(int i=0;i<7;i++){
                float a=(i*51+20)*Mathf.Deg2Rad;float sx=bossPos.x+Mathf.Cos(a)*(LairR*0.65f),sz=bossPos.z+Mathf.Sin(a)*(LairR*0.65f);
                Cube(sx,y,sz,0.8f,3.5f,0.8f,C("efe6d2"),true,false,false);
                Cube(sx+1.2f,y,sz+0.4f,0.7f,2.6f,0.7f,C(""),true,false,false);
                Cube(sx+0.6f,y+3.2f,sz+0.2f,2.4f,0.5f,0.6f,C("efe6d2"),false,false,false);
            }
            // the bridge side: a platform and a beacon
            Cube(bossPos.x-LairR*0.55f,y,bossPos.z,7f,1.6f,10f,C("3a3450"),true,false,false);
            Cube(bossPos.x-LairR*0.55f,y+1.6f,bossPos.z,2f,6f,2f,C("63e6ff"),false,true,false);
            // site marker: a stone gate off the east wall
            Cube(bossPos.x+LairR+4f,y,bossPos.z-6f,2.4f,13f,2.4f,bosDk,true,false,false);
            Cube(bossPos.x+LairR+4f,y,bossPos.z+6f,2.4f,13f,2.4f,bosDk,true,false,false);
            Cube(bossPos.x+LairR+4f,y+13f,bossPos.z,3.4f,2f,15f,bosLt,true,false,false);
            Cube(bossPos.x+LairR+4f,y+11.4f,bossPos.z,0.6f,1f,9f,C("63e6ff"),false,true,false);
        }
        // the ports of the current realm plus a pier at every big island
        void BuildDocks(){
            if(realm==1){
                MakeDock("Porto de Valhar",ValharPort+new Vector2(10f,0f),new Vector2(-1f,0f),true);
                return;
            }
            MakeDock("Porto do Sol",PortPos,new Vector2(1f,0f),true);
            MakeDock("Porto Oeste",PortWest,new Vector2(-1f,0f),false);
            foreach(var isle in isles){
                if(!isle.big)continue;
                Vector2 toCenter=-isle.c;
                Vector2 dir=Mathf.Abs(toCenter.x)>Mathf.Abs(toCenter.y)?new Vector2(Mathf.Sign(toCenter.x),0f):new Vector2(0f,Mathf.Sign(toCenter.y));
                MakeDock("Cais da "+(isle.name??Zones.Name(isle.zone)),ToWorld(isle.c),dir,false);
            }
        }
        // walks from the shore out to deep water and lays a plank pier along the way
        void MakeDock(string name,Vector2 from,Vector2 dir,bool port){
            Vector2 probe=from,land=from;
            for(int step=0;step<6000;step++){
                if(IsDeep(probe.x,probe.y))break;
                if(Ground(probe.x,probe.y)>=1.5f&&!IsWater(probe.x,probe.y))land=probe;
                probe+=dir;
            }
            float deckY=1.7f;
            Color plank=C("8a6040"),dark=C("");
            Vector2 side=new Vector2(-dir.y,dir.x);
            Vector2 start=land-dir*2f,end=probe+dir*14f;
            int n=Mathf.CeilToInt(Vector2.Distance(start,end)/2f);
            for(int m=0;m<=n;m++){
                Vector2 pos=start+dir*(m*2f);
                Cube(pos.x,deckY-0.3f,pos.y,dir.x!=0f?2.05f:4.4f,0.3f,dir.x!=0f?4.4f:2.05f,m%2==0?plank:dark,true,false,false);
                if(m%2==0){
                    Vector2 l=pos+side*2.1f,r=pos-side*2.1f;                          // piles on both sides
                    Cube(l.x,-0.5f,l.y,0.4f,deckY+1.2f,0.4f,dark,false,false,false);
                    Cube(r.x,-0.5f,r.y,0.4f,deckY+1.2f,0.4f,dark,false,false,false);
                }
            }
            // lamp post at the pier head
            Cube(end.x,deckY,end.y,0.3f,2.5f,0.3f,C("3a3440"),true,false,false);
            Cube(end.x,deckY+2.5f,end.y,0.5f,0.5f,0.5f,C(""),false,true,false);
            if(port){
                foreach(float s in new float[]{-12f,12f})
                    House(from.x-dir.x*4f,2f,from.y+s,C("f2ece0"),C(""),new Vector2(0f,-Mathf.Sign(s)));
                // crates on the quay
                Cube(from.x-dir.x*10f,2f,from.y-4f,1.2f,1.2f,1.2f,C("a87a50"),true,false,false);
                Cube(from.x-dir.x*10f,3.2f,from.y-4f,1f,1f,1f,C("8a6040"),true,false,false);
                Cube(from.x-dir.x*11.6f,2f,from.y-4.3f,1f,1.3f,1f,C(""),true,false,false);
            }
            Vector2 boat=end+dir*6f;
            float yaw=Mathf.Atan2(dir.x,dir.y)*Mathf.Rad2Deg;
            docks.Add(new Dock{name=name,land=new Vector3(land.x,Ground(land.x,land.y),land.y),boat=new Vector3(boat.x,1f,boat.y),yaw=yaw});
        }
    }
}
