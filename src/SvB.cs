/*
 * Holds a fixed table of block definitions indexed by byte id, filled once by the static
 * constructor, and small predicates that read it. The constants name each id, and several later
 * constants reuse the same values under other names, so both names share one entry. S registers
 * solid blocks and P registers plants, and each call replaces the whole entry, so any extra flag
 * must be set after the call. Lookups mask the id with 255, so any int lands in the 256 slots, and
 * ids never registered read back as a default entry with every flag false.
 */
using UnityEngine;
namespace SelvaNex {
public static class SvB {
    /// <summary>
    /// Ids leave gaps: values such as 50 to 59, 74 to 79, 87 to 99 and 120 upward are never
    /// registered and stay invalid.
    /// </summary>
    public const byte Air=0,Grass=1,Dirt=2,Stone=3,Sand=4,RedSand=5,Snow=6,Ice=7,Water=8,Mud=9,SwampGrass=10,JungleGrass=11,MeadowGrass=12,TaigaGrass=13;
    public const byte Gravel=14,Clay=15,TerraOrange=16,TerraRed=17,TerraCream=18,TerraBrown=19,Sandstone=20,DeepStone=21,Bedrock=22;
    public const byte CorruptSoil=23,CorruptStone=24,CorruptGlow=25;
    public const byte LogOak=26,LogPine=27,LogJungle=28,LogBirch=29,LeafOak=30,LeafPine=31,LeafJungle=32,LeafBirch=33,Cactus=34;
    public const byte OreCopper=35,OreIron=36,OreSilver=37,OreGold=38,OreCrystal=39,OreCorrupt=40,OreCoal=41;
    public const byte LogCorrupt=42,LeafCorrupt=43,LogPalm=44,LeafPalm=45;
    public const byte SkyStone=46;
    public const byte Moss=47,LeafSwamp=48; // musgo + folha do pântano
    public const byte SkyGrass=49;
    public const byte Planks=60,PlanksDark=61,Cobble=62,StoneBrick=63;
    public const byte Brick=64,Glass=65,Thatch=66,SandBrick=67,Wool=68;
    public const byte IronBlock=69,CopperBlock=70,Lamp=71,CrystalBlock=72;
    public const byte PlanksPine=73;
    public const byte Workbench=80,Furnace=81,Chest=82,Bed=83,Campfire=84,Torch=85,Anvil=86;
    public const byte TallGrass=100,FlowerRed=101,FlowerYellow=102,FlowerBlue=103,FlowerWhite=104,FlowerPink=105;
    public const byte Fern=106,BerryBush=107,BerryBushEmpty=108,Reed=109,DeadBush=110;
    public const byte Mushroom=111,GlowShroom=112,CorruptSprout=113,Root=114,Vine=115,Pebble=116,JungleBush=117,CaveCrystal=118,FlowerPurple=119;
    // os mesmos blocos pelos nomes que a montagem das malhas usa
    public const byte CaveGlow=TallGrass,CaveVine=Fern,CaveAlgae=Reed,RuinSlab=FlowerPurple,RuinGolem=BerryBush,RuinBolt=BerryBushEmpty,RuinEye=JungleBush,RuinPyre=DeadBush;
    public const byte RuinLanternA=Mushroom,RuinLantern=GlowShroom,RuinHive=CorruptSprout,UpsideRoot=CaveCrystal,FungusUpside=Vine,FlowerUpside=Root,CocoonUpside=Pebble;
    /// <summary>
    /// The station aliases work the same way: Cookfire shares the Chest entry, AlchemyTable the Bed
    /// entry, and so on.
    /// </summary>
    public const byte Cookfire=Chest,AlchemyTable=Bed,SewingTable=Campfire,RecallCrystal=Torch,StationHouse=Anvil;
    // ferramentas que exigem
    public const int ToolNone=0,ToolPick=1,ToolAxe=2,ToolShovel=3;
    /// <summary>
    /// An unregistered slot keeps the struct default: valid and every other flag false, name null,
    /// hardness 0 and all colours fully transparent black.
    /// </summary>
    public struct Def{
        public bool valid,solid,opaque,plant,glow,station,model,leaves,fluid;
        public Color top,side,bottom;
        public float hard; public int tool; public int tier; public int drop; public string name;
    }
    /// <summary>
    /// Sized 256 so every byte id has a slot; the static constructor fills it before any member of
    /// SvB is first used.
    /// </summary>
    public static readonly Def[] D=new Def[256];

    /// <summary>
    /// Reads a six-digit hex string as RRGGBB with alpha fixed at 1, e.g. "ff8000" gives red 1,
    /// green 128/255 (about 0.5) and blue 0; a non-hex string makes Convert.ToInt32 throw.
    /// </summary>
    static Color H(string h){ int v=System.Convert.ToInt32(h,16); return new Color(((v>>16)&255)/255f,((v>>8)&255)/255f,(v&255)/255f,1);} 
    /// <summary>
    /// Always marks the block solid; a null side falls back to top and a null bottom to side, then
    /// top, so "8a6a44",null,null paints all faces alike.
    /// </summary>
    static void S(byte id,string name,string top,string side,string bottom,float hard,int tool,int tier=0,int drop=0,bool glow=false,bool opaque=true){
        D[id]=new Def{valid=true,solid=true,opaque=opaque,name=name,top=H(top),side=H(side??top),bottom=H(bottom??side??top),hard=hard,tool=tool,tier=tier,drop=drop,glow=glow};
    }
    /// <summary>
    /// Plants are neither solid nor opaque, use one colour on every face and always get ToolNone
    /// and tier 0.
    /// </summary>
    static void P(byte id,string name,string col,float hard=0.05f,int drop=0,bool glow=false){
        D[id]=new Def{valid=true,plant=true,name=name,top=H(col),side=H(col),bottom=H(col),hard=hard,tool=ToolNone,drop=drop,glow=glow};
    }
    /// <summary>
    /// Static field initializers run before this body, so LeafNames is already filled when the leaf
    /// loop reads it, even though it is declared further down.
    /// </summary>
    static SvB(){
        // terreno
        S(Grass,"Grama","6cbf4a","8a6a44","7a5a38",0.9f,ToolShovel,0,Dirt);
        S(MeadowGrass,"Grama do Prado","86d455","8a6a44","7a5a38",0.9f,ToolShovel,0,Dirt);
        S(TaigaGrass,"Grama da Taiga","5f9a6a","7a5f44","6a5038",0.9f,ToolShovel,0,Dirt);
        S(SwampGrass,"Grama do Pântano","5f7f3a","5a4a30","4a3a28",0.9f,ToolShovel,0,9);
        S(JungleGrass,"Grama da Selva","3fae3a","7a5a38","6a4a30",0.9f,ToolShovel,0,Dirt);
        S(SkyGrass,"Grama Celeste","7ad8a0","a8a4c0","8c88a8",0.9f,ToolShovel,0,Dirt);
        S(Dirt,"Terra","8a6a44",null,null,0.8f,ToolShovel);
        S(Mud,"Lama","5a4632",null,null,0.8f,ToolShovel);
        S(Stone,"Pedra","9a9690","8c8882",null,2.6f,ToolPick,0,SvB.Cobble);
        S(DeepStone,"Pedra Profunda","5c5a64","54525c",null,3.6f,ToolPick,0,SvB.Cobble);
        S(SkyStone,"Pedra Celeste","b8b4cc","a8a4c0",null,2.6f,ToolPick);
        S(Sand,"Areia","e8d6a0","dcc890",null,0.7f,ToolShovel);
        S(RedSand,"Areia Vermelha","d07a44","c06c3a",null,0.7f,ToolShovel);
        S(Gravel,"Cascalho","8a8480","7e7874",null,0.9f,ToolShovel);
        S(Clay,"Argila","a8a4b4","9c98a8",null,0.9f,ToolShovel);
        S(Snow,"Neve","f4f8ff","e2eaf4",null,0.5f,ToolShovel);
        S(Ice,"Gelo","aee0ff","9ad0f4",null,1.2f,ToolPick);
        S(TerraOrange,"Rocha Laranja","d4874a","c87a40",null,2.0f,ToolPick);
        S(TerraRed,"Rocha Vermelha","b4553a","a64c34",null,2.0f,ToolPick);
        S(TerraCream,"Rocha Creme","e6cfa4","dcc296",null,2.0f,ToolPick);
        S(TerraBrown,"Rocha Parda","8a5a3e","7e5038",null,2.0f,ToolPick);
        S(Sandstone,"Arenito","e0c88a","d4ba7c",null,1.8f,ToolPick);
        S(Bedrock,"Rocha do Fundo","2e2a34",null,null,9999f,ToolPick,99,-1);
        S(CorruptSoil,"Solo Corrompido","5a2a78","3e2450","34203e",1.2f,ToolShovel);
        S(CorruptStone,"Pedra Corrompida","3a2648","322240",null,3.2f,ToolPick,1);
        S(CorruptGlow,"Fenda Corrompida","c86bff","a24dff",null,3f,ToolPick,2,OreCorrupt, true);
        // madeira
        S(LogOak,"Tronco de Carvalho","c8a070","6b4a2f",null,2.0f,ToolAxe);
        S(LogPine,"Tronco de Pinho","d8b880","5a3d2e",null,2.0f,ToolAxe);
        S(LogJungle,"Tronco da Selva","c09a6a","6a5232",null,2.2f,ToolAxe);
        S(LogBirch,"Tronco de Bétula","e8dcc8","e8e4d8",null,1.8f,ToolAxe);
        S(LogPalm,"Tronco de Palmeira","d8c08a","a8885a",null,1.6f,ToolAxe);
        S(LogCorrupt,"Tronco Retorcido","6a3a8a","3a2048",null,2.4f,ToolAxe);
        S(Cactus,"Cacto","5aa84a","4a9a3e",null,0.6f,ToolNone);
        // The ore ids run without a gap from OreCopper to OreCoal, which the range test in IsOre
        // depends on.
        S(OreCopper,"Minério de Cobre","9a9690","8c8882",null,3.0f,ToolPick,1,-2);
        S(OreIron,"Minério de Ferro","9a9690","8c8882",null,3.4f,ToolPick,1,-2);
        S(OreSilver,"Minério de Prata","8a8890","7e7c84",null,3.8f,ToolPick,2,-2);
        S(OreGold,"Minério de Ouro","8a8890","7e7c84",null,4.0f,ToolPick,3,-2);
        S(OreCrystal,"Cristal Bruto","5c5a64","54525c",null,4.4f,ToolPick,3,-2, true);
        S(OreCorrupt,"Minério Corrompido","3a2648","322240",null,4.8f,ToolPick,3,-2, true);
        S(OreCoal,"Carvão","8c8882","807c78",null,2.6f,ToolPick,0,-2);
        S(Moss,"Musgo","4f8a4a","5a6a50","5a5a58",1.0f,ToolShovel,0,Dirt);
        // folhas
        byte[] leafIds={LeafOak,LeafPine,LeafJungle,LeafBirch,LeafPalm,LeafCorrupt,LeafSwamp};
        string[] leafCols={ "4f9a45","2f6a46","3f9a32","86b84a","5aaa3a","a24dff","6a8a3a" };
        for(int i=0;i<leafIds.Length;i++){ byte l=leafIds[i]; S(l,LeafNames[i],leafCols[i],null,null,0.3f,ToolAxe,0,-3,l==LeafCorrupt,false); D[l].leaves=true;}
        // construção
        S(Planks,"Tábuas de Carvalho","c08a52","b07c48",null,1.6f,ToolAxe);
        S(PlanksPine,"Tábuas de Pinho","d8b07a","c8a06c",null,1.6f,ToolAxe);
        S(PlanksDark,"Tábuas Escuras","6a4a3a","5c4032",null,1.6f,ToolAxe);
        S(Cobble,"Pedregulho","8a8680","7c7872",null,2.4f,ToolPick);
        S(StoneBrick,"Tijolo de Pedra","a8a49c","9a968e",null,2.6f,ToolPick);
        S(Brick,"Tijolo de Argila","b0563e","a04c36",null,2.4f,ToolPick);
        S(SandBrick,"Tijolo de Arenito","e8d09a","dcc28c",null,2.2f,ToolPick);
        S(Glass,"Vidro","cfeeff","bfe4fa",null,0.6f,ToolNone,0,0,false,false);
        S(Thatch,"Palha","e0c050","d4b040",null,0.6f,ToolNone);
        S(Wool,"Lã","f2f0ea",null,null,0.8f,ToolNone);
        S(IronBlock,"Bloco de Ferro","c8ccd4","b4b8c0",null,4.0f,ToolPick,1);
        S(CopperBlock,"Bloco de Cobre","d8834a","c47640",null,4.0f,ToolPick,1);
        S(Lamp,"Lampião de Cristal","ffe8a0","ffd880",null,1.0f,ToolPick,0,0,true);
        S(CrystalBlock,"Bloco de Cristal","9ff0ff","7ae0ff",null,3.0f,ToolPick,1,0,true);
        // estações
        S(Workbench,"Bancada","a87a4a",null,null,1.2f,ToolAxe);
        D[Workbench].station=true; D[Workbench].model=true; D[Workbench].opaque=false;
        S(Furnace,"Fornalha","7c7872",null,null,1.2f,ToolPick,0);
        D[Furnace].station=true; D[Furnace].model=true; D[Furnace].opaque=false;
        S(Chest,"Baú","a0703e",null,null,1.2f,ToolAxe);
        D[Chest].station=true; D[Chest].model=true; D[Chest].opaque=false;
        S(Bed,"Cama","c8403a",null,null,1.2f,ToolAxe);
        D[Bed].station=true; D[Bed].model=true; D[Bed].opaque=false; D[Bed].solid=true;
        S(Campfire,"Fogueira","6b4a2f",null,null,1.2f,ToolAxe);
        // Campfire and Torch end up non-solid, so both Solid and Opaque report false for them,
        // while they still glow.
        D[Campfire].station=true; D[Campfire].model=true; D[Campfire].opaque=false; D[Campfire].solid=false; D[Campfire].glow=true;
        S(Torch,"Tocha","ffcf60",null,null,1.2f,ToolAxe);
        D[Torch].station=true; D[Torch].model=true; D[Torch].opaque=false; D[Torch].solid=false; D[Torch].glow=true;
        S(Anvil,"Bigorna","4a4a54",null,null,1.2f,ToolPick);
        D[Anvil].station=true; D[Anvil].model=true; D[Anvil].opaque=false; D[Anvil].solid=true;
        // água
        D[Water]=new Def{valid=true,fluid=true,name="Água",top=H("2a5a9a"),side=H("2a5a9a"),bottom=H("2a5a9a"),hard=9999,drop=-1};
        // plantas
        P(TallGrass,"Capim","7ac850",0.05f,-4,false);
        P(FlowerRed,"Papoula","e8403a"); P(FlowerYellow,"Dente-de-leão","ffd23f"); P(FlowerBlue,"Centáurea","4a8aff");
        P(FlowerWhite,"Margarida","f4f0ea"); P(FlowerPink,"Tulipa Rosa","ff9cc7"); P(FlowerPurple,"Lavanda","a87aff");
        P(Fern,"Samambaia","4a9a4a",0.05f,-4);
        P(BerryBush,"Arbusto de Frutas","3f7a3a",0.25f,-5);
        P(BerryBushEmpty,"Arbusto","3f7a3a",0.25f,-1);
        P(Reed,"Junco","8aa84a",0.05f,-4);
        P(DeadBush,"Arbusto Seco","8a6a44",0.05f,128);
        P(Mushroom,"Cogumelo","c84a3a",0.05f,166);
        P(GlowShroom,"Cogumelo Luminoso","6af0ff",0.05f,166,true);
        P(CorruptSprout,"Broto Corrompido","c86bff",0.05f,ToolNone,true);
        P(Root,"Raiz","6b4a2f",0.2f,128);
        P(Vine,"Cipó","3f8a3a",0.1f,129);
        P(Pebble,"Pedrinhas","9a9690",0.05f,-1);
        P(JungleBush,"Arbusto da Selva","2f8a32",0.15f,-4);
        P(CaveCrystal,"Drusa de Cristal","8af0ff",2.0f,135,true);
        // P always stores ToolNone, so the pick requirement for CaveCrystal can only be set after
        // that call.
        D[CaveCrystal].tool=ToolPick;
    }
    /// <summary>
    /// Order matches leafIds in the constructor: oak, pine, jungle, birch, palm, corrupt, swamp.
    /// </summary>
    static string[] LeafNames=new string[]{"Folhas de Carvalho","Agulhas de Pinho","Folhas da Selva","Folhas de Bétula","Folhas de Palmeira","Folhas Corrompidas","Folhas do Pântano"};
    public static bool Solid(int b){return D[b&255].solid;}
    /// <summary>
    /// Requires solid as well, so Glass (solid, opaque false) and Water (not solid) both return
    /// false.
    /// </summary>
    public static bool Opaque(int b){return D[b&255].opaque && D[b&255].solid;}
    public static bool Plant(int b){return D[b&255].plant;}
    public static bool Valid(int b){return D[b&255].valid;}
    /// <summary>
    /// Unregistered ids give "?" instead of the null name of a default entry.
    /// </summary>
    public static string Name(int b){ return D[b&255].valid?D[b&255].name:"?"; }
    /// <summary>
    /// Air and Water are matched by raw value, and every other id is replaceable only if its entry
    /// is a plant, so a station or a log returns false.
    /// </summary>
    public static bool Replaceable(int b){ return b==Air||b==Water||D[b&255].plant; }
    /// <summary>
    /// Decides by id range alone: 1 to 59 and 100 upward count as natural, so Water (8) and
    /// TallGrass (100) return true, while Air (0), Planks (60) and Workbench (80) return false.
    /// </summary>
    public static bool Natural(int b){ return (b>0 && b<60) || (b>=100); }
    public static bool IsLog(int b){ return b==LogOak||b==LogPine||b==LogJungle||b==LogBirch||b==LogPalm||b==LogCorrupt; }
    /// <summary>
    /// Moss counts as a grass top here alongside the grass variants.
    /// </summary>
    public static bool IsGrassTop(int b){ return b==Grass||b==MeadowGrass||b==TaigaGrass||b==SwampGrass||b==JungleGrass||b==SkyGrass||b==Moss; }
    /// <summary>
    /// Covers ids 35 to 41, which includes OreCorrupt and OreCoal.
    /// </summary>
    public static bool IsOre(int b){ return b>=OreCopper && b<=OreCoal; }
}
}
