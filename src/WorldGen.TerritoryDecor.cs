/*
 * Places themed props, giant trees and special tree models on the territory islands, builds a
 * top-down height and colour map for an aerial view, and gives the static continent fields: land
 * shape, spine distance, road distance and alps weight. Each Terr* method first checks that the
 * cell lies on island k, then switches on the island theme and uses the roll r or cell hashes to
 * pick one prop. Its bool return tells the caller whether the cell was handled. SampleVoxelMap
 * fills the grid arrays from terrain, and VoxelMapOverlay must run after it because it raises
 * those same heights with static boxes.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex {
public partial class WorldGen {
  // ===== Regiões towerwatch (territórios temáticos) =====
  bool TerrDecor(int k, int x, int z, float cx, float cz, float g, float r, float s, float tv, bool beach) {
    // Every Terr* method starts with this check: a cell whose island lookup is not k is refused
    // with false, so a neighbouring island's theme never decorates it.
    if (WorldTerritories.IslandAt(cx, cz) != k) return false;
    var isl = WorldTerritories.IslandData(k);
    // Inside each theme, r walks a ladder of rising thresholds and the first one it is below wins,
    // so each branch's share is the gap to the previous threshold. A roll past the last threshold
    // places nothing but still returns true, which marks the cell as handled and bare.
    switch (isl.theme) {
      case 1: // TROPICAL — palmeiras, selva, bananeiras, samambaias
        if (beach) { if (r<0.10f) Palm(cx,g,cz,tv*s*1.2f); else BeachDecor(x,z,cx,cz,g,r,s); return true; }
        if (NearDeep(x,z,3)) {
          if (r<0.22f) Reeds(x,z,g);
          else if (r<0.34f) Fern(cx,g,cz,s*1.3f);
          else if (r<0.42f) TropicalFlower(cx,g,cz,H01(x,z,12));
          else if (r<0.75f) TallGrass(x,z,g,C("6e8a34"),C("6ac25a"),1.1f);
          return true;
        }
        // Example: r = 0.18 is not below 0.085 or 0.16 but is below 0.19, so a banana is placed; r
        // = 0.9 places nothing.
        if (r<0.085f) Palm(cx,g,cz,tv*(s*1.9f));
        else if (r<0.16f) JungleTree(cx,g,cz,tv*(s*1.6f));
        else if (r<0.19f) Banana(cx,g,cz,tv*s);
        else if (r<0.215f) Oak(cx,g,cz,tv*(s*1.6f),C("4c7a2c"),C("3fa84a"));
        else if (r<0.33f) Fern(cx,g,cz,s*1.6f);
        else if (r<0.39f) TropicalFlower(cx,g,cz,H01(x,z,12));
        else if (r<0.43f) ShrubVar(cx,g,cz,s*1.3f,C("3a6028"),x,z,H01(x,z,22)<0.5f?C("ff6b9a"):C("c08aff"));
        else if (r<0.48f) FlowerPatch(x,z,g,OrchidPetals,6,1.1f);
        else if (r<0.50f) MossRock(cx,g,cz,s,x,z);
        else if (r<0.62f) TallGrass(x,z,g,C("5e8030"),C("6ac25a"),1.25f);
        else if (r<0.80f) GrassBlades(x,z,g,C("5e8030"),C("6ac25a"),1.2f);
        return true;
      case 2: // GELO — costeiro: so a praia ganha deco, sem arvores
        // Ice islands return false away from the beach, leaving those cells to the caller's other
        // decoration.
        if (!beach) return false;
        if (r<0.08f) StoneVar(cx,g,cz,x,z,3,1f);
        else if (r<0.20f) FrostGrass(x,z,g);
        else if (r<0.30f) GrassBlades(x,z,g,C("9aa898"),C("9ab08a"),0.8f);
        return true;
      case 3: // ALPES — cristas rochosas, coniferas
        if (beach) { if (r<0.08f) StoneVar(cx,g,cz,x,z,0,1f); else BeachDecor(x,z,cx,cz,g,r,s); return true; }
        // The order of tests sets the bands: height 34 or more is crest, then cells near deep
        // water, then 18 to 34, then lowland. So a cell between 18 and 34 next to water gets
        // water-edge decor.
        if (g>=34f) {
          if (r<0.06f) StoneVar(cx,g,cz,x,z,0,1.3f);
          else if (r<0.10f) AlpineFlowers(x,z,g);
          else if (r<0.22f) GrassBlades(x,z,g,C("70a06a"),C("a8b090"),0.7f);
          return true;
        }
        if (NearDeep(x,z,3)) {
          if (r<0.25f) Reeds(x,z,g);
          else if (r<0.35f) StoneVar(cx,g,cz,x,z,1,1f);
          else if (r<0.7f) TallGrass(x,z,g,C("70a06a"),C("9ad070"),0.9f);
          return true;
        }
        if (g>=18f) {
          if (r<0.03f) Pine(cx,g,cz,tv*s*1.1f,C("5a4028"),C("44a06e"));
          else if (r<0.06f) ShrubVar(cx,g,cz,s,C("5a6a30"),x,z,null);
          else if (r<0.10f) StoneVar(cx,g,cz,x,z,0,1.1f);
          else if (r<0.18f) FlowerPatch(x,z,g,AlpinePetals,4,0.85f);
          else if (r<0.40f) TallGrass(x,z,g,C("5e8030"),C("a8c870"),0.8f);
          else if (r<0.70f) GrassBlades(x,z,g,C("5e8030"),C("7ac45a"),1f);
          return true;
        }
        // Trees take only 3% of lowland rolls: tall oak below 0.012, birch to 0.022, cypress to
        // 0.03.
        if (r<0.012f) TallOak(cx,g,cz,tv*(1.2f+H01(x,z,14)*1.3f),C("5fae52"),C("79bf62"));
        else if (r<0.022f) Birch(cx,g,cz,tv*(0.9f+H01(x,z,16)*0.5f),C("8ac850"));
        else if (r<0.03f) Cypress(cx,g,cz,tv*(0.9f+H01(x,z,16)*0.5f),C("34663a"));
        else if (r<0.05f) ShrubVar(cx,g,cz,s,C("34663a"),x,z,null);
        else if (r<0.06f) Bush(cx,g,cz,s,C("34663a"),x,z);
        else if (r<0.08f) StoneVar(cx,g,cz,x,z,0,1f);
        else if (r<0.30f) FlowerPatch(x,z,g,MeadowPetals,6,1f);
        else if (r<0.48f) TallGrass(x,z,g,C("5fae52"),C("a8d070"),0.85f);
        else if (r<0.85f) GrassBlades(x,z,g,C("5fae52"),C("96d66a"),1f);
        return true;
      case 4: // FLORESTA ENCANTADA — cogumelos, cristais, arvores luminosas
        // Enchanted-forest beaches get crystals and glowing mushrooms instead of BeachDecor; a
        // roll of 0.20 or more leaves the cell bare but handled.
        if (beach) { if (r<0.04f) GroundCrystals(x,z,g); else if (r<0.08f) GlowShrooms(x,z,g); else if (r<0.20f) CrystalGrass(x,z,g); return true; }
        if (NearDeep(x,z,3)) {
          if (r<0.12f) MagicFlower(x,z,g);
          else if (r<0.20f) GlowShrooms(x,z,g);
          else if (r<0.30f) Reeds(x,z,g);
          else if (r<0.45f) TallGrass(x,z,g,C("4c8050"),C("62e0b8"),1.05f);
          return true;
        }
        // Rare large pieces come first: glow mushrooms take 3% of rolls, giant mushrooms 1.2% and
        // lumi trees 0.8%. The LumiTree angle is a cell hash modulo 360, in degrees.
        if (r<0.03f) GlowShrooms(x,z,g);
        else if (r<0.042f) GiantMushroom(cx,g,cz,1.4f+H01(x,z,15)*2f,ForestCap(H01(x,z,16)));
        else if (r<0.05f) LumiTree(cx,g,cz,0.9f+H01(x,z,17)*0.7f,ForestCap(H01(x,z,18)),(int)(Hash(x,z,19)%360));
        else if (r<0.065f) GroundCrystals(x,z,g);
        else if (r<0.072f) Crystals(cx,g,cz,s,C(CrystalTints[Hash(x,z,20)%CrystalTints.Length]));
        else if (r<0.10f) MagicPlant(x,z,g);
        else if (r<0.14f) MagicFlower(x,z,g);
        else if (r<0.19f) Fern(cx,g,cz,s*1.1f);
        else if (r<0.25f) ShrubVar(cx,g,cz,s*1.1f,C("3e5030"),x,z,H01(x,z,21)<0.5f?C("62e0b8"):C("a8e8ff"));
        else if (r<0.31f) FlowerPatch(x,z,g,ForestPetals,4,0.9f);
        else if (r<0.33f) MossRock(cx,g,cz,s,x,z);
        else if (r<0.50f) TallGrass(x,z,g,C("3e5030"),C("6e9e6a"),1.1f);
        else if (r<0.72f) GrassBlades(x,z,g,C("3e5030"),C("4fb090"),1.1f);
        return true;
      case 5: // LAGO/PANTANO — salgueiros, juncos
        if (beach) { if (r<0.2f) Reeds(x,z,g); else if (r<0.26f) StoneVar(cx,g,cz,x,z,0,1f); else if (r<0.4f) GrassBlades(x,z,g,C("5fae52"),C("96d66a"),0.8f); return true; }
        if (NearDeep(x,z,3)) {
          if (r<0.05f) Willow(cx,g,cz,tv*(0.9f+H01(x,z,16)*0.5f),C("66e2b8"),C("7ab85a"));
          else if (r<0.25f) Reeds(x,z,g);
          else if (r<0.32f) FlowerPatch(x,z,g,LakePetals,4,0.9f);
          else if (r<0.50f) TallGrass(x,z,g,C("5fae52"),C("a8d070"),1f);
          else if (r<0.75f) GrassBlades(x,z,g,C("5fae52"),C("96d66a"),1f);
          return true;
        }
        if (r<0.012f) Willow(cx,g,cz,tv*(1f+H01(x,z,16)*0.5f),C("66e2b8"),C("7ab85a"));
        else if (r<0.022f) TallOak(cx,g,cz,tv*(1.1f+H01(x,z,14)*1.2f),C("6ab858"),C("5fae52"));
        else if (r<0.032f) Birch(cx,g,cz,tv*(0.9f+H01(x,z,15)*0.5f),C("8ac850"));
        else if (r<0.05f) ShrubVar(cx,g,cz,s,C("38683e"),x,z,H01(x,z,17)<0.4f?C("66e2b8"):null);
        else if (r<0.06f) Bush(cx,g,cz,s,C("38683e"),x,z);
        else if (r<0.30f) FlowerPatch(x,z,g,LakePetals,6,1f);
        else if (r<0.33f) StoneVar(cx,g,cz,x,z,0,1f);
        else if (r<0.50f) TallGrass(x,z,g,C("5fae52"),C("a8d070"),0.9f);
        else if (r<0.85f) GrassBlades(x,z,g,C("5fae52"),C("96d66a"),1f);
        return true;
      case 6: // FLEÇA — porto de escala: so palmeiras raras na praia
        // The port island gets decor only on the beach, and only where r is at least 0.27 and a
        // second hash with seed 77 is below 0.06. Every other cell returns false so the caller
        // decorates it.
        if (!beach) return false;
        if (r>=0.27f && H01(x,z,77)<0.06f) { Palm(cx,g,cz,tv*s*1.3f); return true; }
        return false;
      case 7: // OÁSIS — deserto: palmeiras no oasis, mesas, cactos
        if (beach) {
          if (r<0.04f) Palm(cx,g,cz,tv*s);
          else if (r<0.08f) StoneVar(cx,g,cz,x,z,2,1f);
          else BeachDecor(x,z,cx,cz,g,r,s);
          return true;
        }
        // dO is the distance to the island's oasis: below 46 is the heart with dense palms and
        // reeds, 46 to 95 is a greener ring, and beyond that come the mesa and desert branches.
        float dO = TerrOasisDist(isl,cx,cz);
        if (dO<95f) { // coração oásis
          if (dO<46f) {
            if (r<0.18f) Palm(cx,g,cz,tv*s*1.25f);
            else if (r<0.30f) Reeds(x,z,g);
            else if (r<0.5f) TallGrass(x,z,g,C("9aa384"),C("a8d070"),1f);
            return true;
          }
          if (r<0.10f) Palm(cx,g,cz,tv*s*1.15f);
          else if (r<0.16f) Acacia(cx,g,cz,tv*s);
          else if (r<0.20f) Banana(cx,g,cz,tv*s);
          else if (r<0.28f) ShrubVar(cx,g,cz,s,C("8a9e7a"),x,z,C("ff7aa8"));
          else if (r<0.36f) FlowerPatch(x,z,g,DesertPetals,2,0.9f);
          else if (r<0.6f) GrassBlades(x,z,g,C("9aa384"),C("a8c860"),1f);
          return true;
        }
        // Mesa tops need height 7 or more and a TerrMesa value above 0.5, and only 7.5% of rolls
        // there place anything.
        if (g>=7f && TerrMesa(isl,cx,cz)>0.5f) { // mesas
          if (r<0.04f) StoneVar(cx,g,cz,x,z,2,1.2f);
          else if (r<0.07f) DryGrass(x,z,g);
          else if (r<0.075f) Saguaro(cx,g,cz,1f+H01(x,z,16)*0.8f);
          return true;
        }
        // Open desert starts with a sand arch at 0.3% of rolls. The two flat cubes between 0.06
        // and 0.075 are drawn inline, the second offset by 0.3 and 0.4 from the cell centre.
        if (r<0.003f) SandArch(cx,g,cz,s);
        else if (r<0.04f) Cactus(cx,g,cz,0.8f+H01(x,z,16)*1.1f);
        else if (r<0.06f) Saguaro(cx,g,cz,1f+H01(x,z,16)*1.2f);
        else if (r<0.075f) { Cube(cx,g,cz,0.9f,0.2f,0.25f,C("f0ead8"),false,false,false); Cube(cx+0.3f,g,cz+0.4f,0.2f,0.4f,0.2f,C("f0ead8"),false,false,false); }
        else if (r<0.10f) StoneVar(cx,g,cz,x,z,2,1f);
        else if (r<0.11f) ShrubVar(cx,g,cz,s*0.85f,C("9aa384"),x,z,H01(x,z,19)<0.3f?C("ff7aa8"):null);
        else if (r<0.12f) FlowerPatch(x,z,g,DesertPetals,2,0.8f);
        else if (r<0.20f) DryGrass(x,z,g);
        return true;
      case 8: // GELO ALTO — lago congelado, pinheiros nevados, espinhos de gelo
        // The frozen-lake test runs before the beach test, so frozen ground at height 1.5 or less
        // gets ice slabs even on a beach.
        if (g<=1.5f && TerrFrozen(isl,cx,cz)>0.5f) { // lago congelado raso
          if (r<0.015f) Cube(cx,g,cz,1.2f,0.25f,1f,C("aee8fa"),false,false,false);
          else if (r<0.03f) Cube(cx,g,cz,1.6f,0.02f,0.12f,C("82d2fc"),false,false,false);
          return true;
        }
        if (beach) {
          if (r<0.06f) StoneVar(cx,g,cz,x,z,3,1f);
          else if (r<0.12f) FrostGrass(x,z,g);
          else if (r<0.125f) IceSpike(cx,g,cz,s*0.6f);
          return true;
        }
        if (r<0.035f) Pine(cx,g,cz,tv*s*1.05f,C("4a4860"),C("38665a"),true);
        else if (r<0.05f) ShrubVar(cx,g,cz,s*0.9f,C("28607a"),x,z,C("d8343a"),true);
        else if (r<0.065f) StoneVar(cx,g,cz,x,z,3,1f);
        else if (r<0.07f) IceSpike(cx,g,cz,s);
        else if (r<0.08f) Crystals(cx,g,cz,s,C("9fe8ff"));
        else if (r<0.1f) Cube(cx,g,cz,1.6f+s,0.3f,0.9f,C("9fc8e2"),false,false,false);
        else if (r<0.22f) FrostGrass(x,z,g);
        else if (r<0.24f) FlowerPatch(x,z,g,SnowPetals,4,0.7f);
        return true;
      // Themes outside 1 to 8 decorate nothing here and return false.
      default:
        return false;
    }
  }

  /// <summary>
  /// Only theme 4 draws something here. Themes 3 and 8 return a height or frost test without
  /// drawing, and other themes return false.
  /// </summary>
  bool TerrGiantTree(int k, int gx, int gz, float cx, float g, float cz, Zone zn) {
    if (WorldTerritories.IslandAt(cx, cz) != k) return false;
    var isl = WorldTerritories.IslandData(k);
    switch (isl.theme) {
      case 4: // gigantes da floresta encantada
        // qk picks the kind and qs the size from separate hash seeds. qk below 0.4 gives a variant
        // 1 tree, 0.4 to 0.6 a variant 4 tree, 0.6 to 0.82 a giant mushroom, and the rest a
        // crystal spire. Example: qs = 0.5 gives a variant 1 tree of size 3.2.
        float qk=H01(gx,gz,38), qs=H01(gx,gz,39);
        if (qk<0.4f) GiantTree(cx,g,cz,2.4f+qs*1.6f,1);
        else if (qk<0.6f) GiantTree(cx,g,cz,1.6f+qs*1.2f,4);
        else if (qk<0.82f) GiantMushroom(cx,g,cz,5f+qs*4f,ForestCap(H01(gx,gz,36)));
        else CrystalSpire(cx,g,cz,1f+qs*0.8f,C(CrystalTints[Hash(gx,gz,37)%CrystalTints.Length]));
        return true;
      case 3: // alpes: so na crista alta
        return g>26f;
      case 8: // geleira: so no gelo baixo
        return TerrFrozen(isl,cx,cz)>0.3f && g<2.2f;
      default:
        return false;
    }
  }

  // Arvore de bioma por celula: na floresta, gigante/luminosa/cogumelo
  bool TerrBiomeTree(int k, int gx, int gz, float cx, float g, float cz, Zone zn, float hv) {
    if (WorldTerritories.IslandAt(cx, cz) != k) return false;
    var isl = WorldTerritories.IslandData(k);
    // Theme 8 answers with the same frost-and-height rule as TerrGiantTree, without drawing.
    if (isl.theme==8) return TerrFrozen(isl,cx,cz)>0.3f && g<2.2f;
    if (isl.theme!=4) return false;
    // Unlike TerrGiantTree, the size comes from hv rather than a hash: 45% giant trees, 35% lumi
    // trees and 20% giant mushrooms. Example: hv = 1 gives a tree of size 2.6 or a mushroom of
    // size 6.
    float q = H01(gx,gz,135);
    if (q<0.45f) GiantTree(cx,g,cz,1.4f+hv*1.2f,1);
    else if (q<0.8f) LumiTree(cx,g,cz,1.3f+hv*0.9f,ForestCap(H01(gx,gz,136)),(int)(Hash(gx,gz,137)%360));
    else GiantMushroom(cx,g,cz,3f+hv*3f,ForestCap(H01(gx,gz,138)));
    return true;
  }

  // ===== Árvore luminosa da Floresta Encantada =====
  void LumiTree(float x, float g, float z, float s, Color cap, int v) {
    // Builds the tree from Cube calls scaled by s and turned by v degrees: four roots, a
    // five-piece trunk, layered crown slabs and four hanging orbs. Example: s = 1 gives h = 7, so
    // each trunk piece is 1.4 tall plus a 0.05 overlap.
    Color trunk=C("d8cfe0"), trunkD=C("b8aecc");
    float h=5f*s+2f;
    float a0=v*Mathf.Deg2Rad;
    Color cv=Color.Lerp(cap,Color.white,0.45f);
    for (int j=0;j<4;j++){ // raizes salientes de cristal
      // Roots sit 90 degrees apart starting at a0. Each root gets a block 0.9*s out and a small cv
      // tile 1.5*s out.
      float ra=a0+j*Mathf.PI*0.5f; float rx=Mathf.Cos(ra), rz=Mathf.Sin(ra);
      Cube(x+rx*0.9f*s,g,z+rz*0.9f*s,0.6f*s,0.5f*s,0.6f*s,trunkD,false,false,false);
      Cube(x+rx*1.5f*s,g,z+rz*1.5f*s,0.25f,0.08f,0.25f,cv,false,true,true);
    }
    for (int i=0;i<5;i++){ // tronco em espiral esbelto
      // Each trunk piece shifts sideways by sines of i and a0, which bends the trunk. The pieces
      // narrow from 0.9*s to 0.66*s at the fifth piece.
      float t=i/5f, dx=Mathf.Sin(i*0.9f+a0)*0.25f*s, dz=Mathf.Cos(i*0.8f+a0)*0.2f*s;
      float sz=(0.9f-t*0.3f)*s;
      Cube(x+dx,g+i*h/5f,z+dz,sz,h/5f+0.05f,sz,(i&1)==0?trunk:trunkD,i<2,false,false);
    }
    float top=g+h;
    Color cd=Color.Lerp(cap,Color.black,0.15f), c2=Color.Lerp(cap,Color.white,0.25f);
    // Each of the two lower crown layers is a pair of slabs crossed at right angles (4.2 by 3 and
    // 3 by 4.2), giving a plus-shaped outline.
    Cube(x,top-0.6f*s,z,4.2f*s,1f*s,3f*s,Sw(cd,0.10f),false,false,false);
    Cube(x,top-0.6f*s,z,3f*s,1f*s,4.2f*s,Sw(cd,0.10f),false,false,false);
    Cube(x,top+0.3f*s,z,3.2f*s,0.9f*s,2.4f*s,Sw(cap,0.15f),false,false,false);
    Cube(x,top+0.3f*s,z,2.4f*s,0.9f*s,3.2f*s,Sw(cap,0.15f),false,false,false);
    Cube(x,top+1.1f*s,z,1.8f*s,0.7f*s,1.8f*s,Sw(c2,0.2f),false,false,false);
    Cube(x,top-0.72f*s,z,2.6f*s,0.12f,2.6f*s,cv,false,true,true); // brilho inferior
    for (int i=0;i<4;i++){ // orbes suspensos
      // Orbs are turned 0.5 rad from the root directions and hang on thin stems 1.5*s from the
      // trunk.
      float ca=a0+i*1.5708f+0.5f;
      float ox=x+Mathf.Cos(ca)*1.5f*s, oz=z+Mathf.Sin(ca)*1.5f*s;
      Cube(ox,top-1.3f*s,oz,0.05f,0.7f*s,0.05f,cd,false,false,false);
      Cube(ox,top-1.65f*s,oz,0.35f,0.35f,0.35f,Color.Lerp(cap,Color.white,0.55f),false,true,false);
    }
  }

  // ===== Torre de cristais do bosque (Floresta Encantada) =====
  void CrystalSpire(float x, float g, float z, float s, Color col) {
    // Each piece starts where the one below ends: the base is 1*s tall, the column 6*s, the cap
    // starts at 7*s and the tip at 9.4*s, for a total of 10.6*s. Three shorter shards stand around
    // the column, and colours lighten toward the top.
    Cube(x,g,z,2.2f*s,1f*s,2.2f*s,C("6a7488"),true,false,false);
    Cube(x,g+1f*s,z,1.3f*s,6f*s,1.3f*s,col,true,true,false);
    Cube(x,g+7f*s,z,0.8f*s,2.4f*s,0.8f*s,Color.Lerp(col,Color.white,0.35f),false,true,false);
    Cube(x,g+9.4f*s,z,0.35f*s,1.2f*s,0.35f*s,Color.Lerp(col,Color.white,0.6f),false,true,false);
    Cube(x+1.3f*s,g+0.6f*s,z+0.4f*s,0.7f*s,3f*s,0.7f*s,col,false,true,false);
    Cube(x-1.1f*s,g+0.5f*s,z-0.6f*s,0.6f*s,2.2f*s,0.6f*s,Color.Lerp(col,Color.white,0.2f),false,true,false);
    Cube(x+0.2f*s,g+0.4f*s,z-1.3f*s,0.5f*s,1.6f*s,0.5f*s,col,false,true,false);
  }

  // ===== Mapa de voxels em grade (vista aérea): altura/tipo/cor por célula do grid =====
  // kind: 0 chão, 1 água clara, 2 mar/fora do mundo. Chão usa a cor real do topo de cada célula.
  public void SampleVoxelMap(float x0, float z0, float step, int n, float[] h, Color32[] col, byte[] kind) {
    // Rows are filled in parallel, one iz per task, and each task writes only its own row of the
    // row-major arrays, which must hold n*n entries. CellBase and TopColor therefore run
    // concurrently on worker threads.
    Parallel.For(0, n, iz => {
      for (int ix = 0; ix < n; ix++) {
        // Each grid cell is sampled at its centre: with x0 = 0, step = 4 and ix = 2, x =
        // floor(2.5*4) = 10.
        int x = Mathf.FloorToInt(x0 + (ix + 0.5f) * step), z = Mathf.FloorToInt(z0 + (iz + 0.5f) * step);
        int i = iz * n + ix;
        if (!InWorld(x, z)) { h[i] = 0f; kind[i] = 2; col[i] = new Color32(42, 110, 176, 255); continue; }
        CellBase(x, z, out float hv, out Zone zn, out byte fl);
        h[i] = hv;
        // Flag 32 is tested before flag 2, so a cell with both counts as sea.
        if ((fl & 32) != 0) { kind[i] = 2; col[i] = new Color32(42, 110, 176, 255); }
        else if ((fl & 2) != 0) { kind[i] = 1; col[i] = new Color32(86, 170, 220, 255); }
        else { kind[i] = 0; Color c = TopColor(x, z, hv, zn, fl, out _); c.a = 1f; col[i] = c; }
      }
    });
  }

  // Caixas estáticas (estruturas) pintadas por cima do mapa procedural.
  public void VoxelMapOverlay(float x0, float z0, float step, int n, float[] h, Color32[] col, byte[] kind) {
    // Must run after SampleVoxelMap on the same arrays, because it only raises heights above the
    // sampled ones.
    if (step > 9f) return; // passo grosso: sem overlay
    float x1 = x0 + n * step, z1 = z0 + n * step;
    // Put paints one box into every grid cell its footprint covers. It skips glowing boxes, boxes
    // topping out above 140, boxes outside the window, and non-colliding boxes unless their alpha
    // marks them as decor.
    void Put(Box b) {
      if (b.glow) return;
      bool deco = b.col.a <= 127; // alfa baixo: pinta mesmo sem colisão
      if (!b.collide && !deco) return;
      if (b.max.y > 140f) return;
      if (b.max.x < x0 || b.min.x > x1 || b.max.z < z0 || b.min.z > z1) return;
      // The index range is clamped to 0..n-1, so a box crossing the window edge paints only its
      // inside part.
      int ix0 = Mathf.Max(0, Mathf.FloorToInt((b.min.x - x0) / step));
      int ix1 = Mathf.Min(n - 1, Mathf.FloorToInt((b.max.x - x0) / step));
      int iz0 = Mathf.Max(0, Mathf.FloorToInt((b.min.z - z0) / step));
      int iz1 = Mathf.Min(n - 1, Mathf.FloorToInt((b.max.z - z0) / step));
      // A small solid box is skipped when both sides are under 0.45 of a step: with step 4, a 1.5
      // by 1.5 box is dropped. Decor boxes are kept at any size.
      if (b.max.x - b.min.x < step * 0.45f && b.max.z - b.min.z < step * 0.45f && !deco) return;
      Color32 c = b.col; c.a = 255;
      for (int iz = iz0; iz <= iz1; iz++)
        for (int ix = ix0; ix <= ix1; ix++) {
          int i = iz * n + ix;
          // A box replaces a cell only if its top is more than 0.4 above the current height, and
          // the cell then becomes ground with the box colour made opaque.
          if (b.max.y > h[i] + 0.4f) { h[i] = b.max.y; col[i] = c; kind[i] = 0; }
        }
    }
    // Only chunks touching the window are visited, read from staticBoxes by chunk key.
    int cx0 = ChunkOf(x0), cx1 = ChunkOf(x1), cz0 = ChunkOf(z0), cz1 = ChunkOf(z1);
    if ((cx1 - cx0 + 1) * (cz1 - cz0 + 1) > 9000) return; // protecao: area grande demais
    for (int cz = cz0; cz <= cz1; cz++)
      for (int cx = cx0; cx <= cx1; cx++)
        if (staticBoxes.TryGetValue(Key2(cx, cz), out var arr))
          foreach (var b in arr) Put(b);
  }

  /// <summary>
  /// Builds a new array on every access.
  /// </summary>
  public static Vector2[] Cities => new Vector2[] { CityPortoLeste, CityPantano, CityElfica, CityDunas, CityPicos, CityPortoOeste };

  // distancia normalizada (pela largura) a espinha do continente
  static float SpineField(float x, float z) {
    // Returns the smallest distance-to-width ratio over all spine segments. The point is projected
    // onto each segment, clamped to its ends, and the width is blended along the segment. Example:
    // width 100 at both ends and a point 50 away gives 0.5, and values below 1 lie inside the
    // band. With fewer than two spine points the result stays 1e9.
    float best = 1e9f; Vector2 p = new Vector2(x, z);
    for (int i = 0; i < Spine.Length - 1; i++) {
      Vector2 a = Spine[i], ab = Spine[i + 1] - a;
      float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
      float d = Vector2.Distance(p, a + ab * t);
      float w = SpineW[i] + (SpineW[i + 1] - SpineW[i]) * t;
      best = Mathf.Min(best, d / w);
    }
    return best;
  }

  static float LandRaw(float x, float z) {
    // The sample point is warped by low-frequency noise before the spine lookup, so the coast
    // bends away from the straight segments.
    float wx = x + (Fbm(x * 0.00017f + 11f, z * 0.00017f + 3f, 3) - 0.5f) * 3400f;
    float wz = z + (Fbm(x * 0.00017f + 57f, z * 0.00017f + 91f, 3) - 0.5f) * 3400f;
    float sp = SpineField(wx, wz);
    float land = 1f - sp + (Fbm(x * 0.0006f + 5f, z * 0.0006f + 8f, 4) - 0.5f) * 0.55f;
    float rid = Ridged(x * 0.00045f + 21f, z * 0.00045f + 63f);
    // Ridged noise carves land only where it exceeds 0.86, scaled to 0..0.55 over 0.86..1, and
    // only where both Smooth masks of 1-sp let it through.
    land -= Mathf.Max(0f, rid - 0.86f) / 0.14f * 0.55f * Smooth(0f, 0.5f, 1f - sp) * (1f - Smooth(0.35f, 0.6f, 1f - sp));
    // The floor 1 - dc/1600 is 1 at the origin and 0.5 at 800 units out, so land near the centre
    // never drops below that line.
    float dc = Mathf.Sqrt(x * x + z * z);
    return Mathf.Max(land, 1f - dc / 1600f); // nucleo sempre em terra
  }

  // amostra bilinear da grade GN x GN
  static float Grid(float[] g, float x, float z) {
    // Cell centres sit half a cell in, hence the -0.5. Indices are clamped to 0..GN-2 so that ix+1
    // and iz+1 stay inside a GN by GN array; tx and tz are taken before the clamp.
    float fx = (x + GHalf) / GCell - 0.5f, fz = (z + GHalf) / GCell - 0.5f;
    int ix = Mathf.FloorToInt(fx), iz = Mathf.FloorToInt(fz);
    float tx = fx - ix, tz = fz - iz;
    ix = Mathf.Clamp(ix, 0, GN - 2); iz = Mathf.Clamp(iz, 0, GN - 2);
    int i = iz * GN + ix;
    float a = g[i] + (g[i + 1] - g[i]) * tx;
    float b = g[i + GN] + (g[i + GN + 1] - g[i + GN]) * tx;
    return a + (b - a) * tz;
  }

  public static float ContinentL(float x, float z) {
    // Points outside the grid square get -1; inside, a Perlin term of (Perlin - 0.5) * 0.12 is
    // added to the bilinear land value.
    if (x < -GHalf || x > GHalf || z < -GHalf || z > GHalf) return -1f;
    return Grid(ShapeData.land, x, z) + (Perlin(x * 0.0022f + 9f, z * 0.0022f + 2f) - 0.5f) * 0.12f;
  }

  public static float Progress(float x, float z) {
    return Mathf.Min(Grid(ShapeData.prog, x, z), 60000f);
  }

  public static Vector2 PortEast => ShapeData.portEast;
  public static Vector2 PortWest => ShapeData.portWest;
  public static Vector2[] MainRoad => ShapeData.road;

  public static float RoadDist(float x, float z) {
    // Segments are bucketed in 64-unit cells, and floor keeps negative coordinates in the right
    // bucket: x = -10 falls in bucket -1. A cell with no bucket returns 9999.
    if (!ShapeData.roadCells.TryGetValue(ShapeData.RKey(Mathf.FloorToInt(x / 64f), Mathf.FloorToInt(z / 64f)), out int[] segs)) return 9999f;
    Vector2[] road = ShapeData.road;
    Vector2 p = new Vector2(x, z);
    float best = 9999f;
    // Only segments listed in this bucket are checked; each index s stands for the segment from
    // road[s] to road[s+1].
    for (int i = 0; i < segs.Length; i++) {
      int s = segs[i];
      best = Mathf.Min(best, SegDist(p, road[s], road[s + 1]));
    }
    return best;
  }

  public static float AlpsW(float x, float z) {
    float d = Vector2.Distance(new Vector2(x, z), AlpsC);
    // Beyond 5100 the weight is 0 before any noise is added.
    if (d > 5100f) return 0f;
    // The distance is jittered by noise scaled by 1800, so the alps edge is uneven, then mapped
    // through Smooth between AlpsR and 2145.
    d += (Fbm(x * 0.0006f + 9f, z * 0.0006f + 4f, 3) - 0.5f) * 1800f;
    return Smooth(AlpsR, 2145f, d);
  }
}
}
