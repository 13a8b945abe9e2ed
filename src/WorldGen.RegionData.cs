/*
 * Holds the fixed tables the world generator reads: region and city names, anchor positions, zone
 * seeds, ridge points and colour palettes. It also holds the railway builder and a few plain data
 * types for tiles and mesh assembly. BuildTrainLine turns MainRoad into the rail line: it cuts the
 * out-and-back branch at ElfGate, extends both ends, replaces the part inside radius 560 with an
 * arc, then resamples and smooths the result and places seven stations on it. Its results go into
 * shared static fields, and trStC is written last. TrainKeep builds the line under trLock on first
 * use, then tests each point against every station's platform and stairs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>Mundo deterministico: UMA semente gera sempre o mesmo mapa, dos dois lados da rede.</summary>
    public partial class WorldGen
    {
        public static readonly Vector2 FKC = new Vector2(15000f, 0f); // coracao: logo ao leste do leste estelar
        /// <summary>
        /// Entries 1 to 5 match ColossusPlaces in the same order, so ColossusPlaces[i] names the
        /// same region as FKRegionNames[i + 1].
        /// </summary>
        public static readonly string[] FKRegionNames = {
            "Coração Esquecido",
            "Lagoa dos Ecos",
            "Planície dos Chifres",
            "Penhascos Uivantes",
            "Vale das Correntes",
            "Planalto das Cinzas Estelares",
        };
        /// <summary>
        /// Five unit directions, one for each 72-degree step from 0: index 1 is (cos 72, sin 72) =
        /// (0.309017, 0.951057) and index 2 is (cos 144, sin 144) = (-0.809017, 0.587785). FKDirX
        /// and FKDirZ must keep the same length and order.
        /// </summary>
        static readonly float[] FKDirX = { 1f, 0.309017f, -0.809017f, -0.809017f, 0.309017f };   // (cos, sin) a cada 72 graus
        static readonly float[] FKDirZ = { 0f, 0.951057f, 0.587785f, -0.587785f, -0.951057f };
        static readonly string[] FKPetals = { "ffffff", "e8f0ff", "9ac8ff", "c8a8ff", "fff1a0" };
        static readonly string[] FKPlainPetals = { "ffd23f", "ffffff", "ff9a4a" };                // prado: amarelo / branco / laranja
        // Pilares "Colosso", na mesma ordem de regiao do Coracao Esquecido (indice 1..5).
        public static readonly string[] ColossusPlaces = { "Lagoa dos Ecos", "Planície dos Chifres", "Penhascos Uivantes", "Vale das Correntes", "Planalto das Cinzas Estelares" };
        /// <summary>
        /// Six x/z factor pairs, read index by index together with DiscHZ. Each odd entry swaps the
        /// x and z of the entry before it: (1, 0.2) then (0.2, 1), and (0.93, 0.37) then (0.37,
        /// 0.93).
        /// </summary>
        static readonly float[] DiscHX = { 1f, 0.2f, 0.93f, 0.37f, 0.8f, 0.6f };
        static readonly float[] DiscHZ = { 0.2f, 1f, 0.37f, 0.93f, 0.6f, 0.8f };
        // ---- ELFICA ----
        static readonly Color EStone = C("f7f4ee"), EStone2 = C("efebe3"), EStoneD = C("dcd6ca");  // pedra calcaria lisa
        static readonly Color ETrim = C("d8cfbe"), EGold = C("e2b65a"), EGoldD = C("b98d3c");      // friso, ouro quente
        static readonly Color EWood = C("e0b47e"), EWoodD = C("6b4430"), EWin = C("4a3c54");
        static readonly Color ELamp = C("ffe6a6"), EPath = C("c4cbd8"), EPath2 = C("dde2ec");
        static readonly Color EBark = C("8e6a4a"), EBarkD = C("4a3624"), ESlate = C("4a6a80"), EWater = C("6fc6e6");
        static readonly Color[] ERoofs = { C("5fb4ae"), C("a39280"), C("7b8a78"), C("9a8a72"), C("b48c6c") };
        static readonly Color[] ERivRoofs = { C("a09484"), C("948f98"), C("ab9a80"), C("929aa2") };
        static readonly Color[] ELeaf = { C("e8c04a"), C("f0d878"), C("d9a830"), C("c98a2a"), C("76cef08c") };
        static readonly Color[] EAutumn = { C("d9772e"), C("c4562a"), C("e8a040"), C("b8452a"), C("e0b050") };
        static readonly Color[] EGreenLeaf = { C("A9AE6E"), C("5fae52"), C("6ab860"), C("4f9a52"), C("8ac860") };  // tons de verde vivo
        static readonly Color[] ECherry = { C("ffe8f0"), C("ffd4e4"), C("ec9db4"), C("fde0e8"), C("ff7a9c") };        // folhas magenta/rosa
        static readonly UnityEngine.Vector2 ElfOpenL = new UnityEngine.Vector2(-140f, 62f);
        /// <summary>
        /// MakeElfGiantProbe runs during static initialization. Field initializers run in textual
        /// order, so it must not read fields declared further down in this class.
        /// </summary>
        static readonly UnityEngine.Vector2[] ElfGiantProbe = MakeElfGiantProbe();
        /// <summary>
        /// Five palettes of four shades each, indexed first by palette and then by shade.
        /// </summary>
        static readonly string[][] ElfGiantLeaves = { new[] { "26592f", "2f6b38", "3a7a42", "4a8a48" }, new[] { "2f7040", "3f8a4a", "4f9a52", "6fb860" },
                                                      new[] { "24705f", "2f8a7a", "3fa08a", "5ab8a0" }, new[] { "2f70b0", "3a8ac8", "4fa0d8", "7ac0e8" }, new[] { "b08a2a", "c9a83a", "dcc060", "e8d48a" } };
        public static readonly UnityEngine.Vector2 ElfSvcCourt = new UnityEngine.Vector2(-212f, -330f);
        public static int Half = 2304;
        public static float WarpK = 1f;
        // Lumenrael tem SEMPRE a mesma posicao/orientacao (nao pode mudar).
        public static readonly Vector3 TreeCircle = new Vector3(0.5f, 2f, 0.5f);                       // circulo DENTRO da arvore
        /// <summary>
        /// Shares x and y with TreeCircle and sits 20 units further toward negative z. SentinelPos
        /// sits 3.5 units to the side of the door and 1 unit further in.
        /// </summary>
        public static readonly Vector3 TreeDoor = new Vector3(0.5f, 2f, -18f);                         // abertura da parede da arvore
        public static readonly Vector3 SentinelPos = new Vector3(4f, 2f, -17f);                        // coluna-guardia dentro da arvore, ao lado da abertura

        // ---------------- ARQUIPELAGO (regioes extras espalhadas; deterministico) ----------------
        public static readonly Island[] Islands = {
            new Island { c = new Vector2( -6800f,  8600f), r = 1500f, zone = Zone.Jungle, big = true },   // NO: selva grande
            new Island { c = new Vector2(  2600f, -7600f), r = 1300f, zone = Zone.Volcano, big = true },  // SO: vulcao
            new Island { c = new Vector2( -2600f, -8900f), r = 1400f, zone = Zone.Crystal, big = true },  // SO: cristal
            new Island { c = new Vector2(-17600f,  6800f), r = 1600f, zone = Zone.Pirate, big = true },   // NO distante: pirata
            new Island { c = new Vector2(-13000f, -7600f), r = 1700f, zone = Zone.Ice, big = true, alpine = true, name = "Ilha dos Alpes" }, // SO extremo: maior, nevada e alpina
            new Island { c = new Vector2(  7400f,  6200f), r = 900f,  zone = Zone.Ocean }, new Island { c = new Vector2(-10500f,  7400f), r = 700f,  zone = Zone.Ocean },
            new Island { c = new Vector2( -9000f, -7200f), r = 650f,  zone = Zone.Ocean }, new Island { c = new Vector2(-18800f, -3500f), r = 800f,  zone = Zone.Ocean },
            new Island { c = new Vector2(  5600f, -5200f), r = 600f,  zone = Zone.Ocean }, new Island { c = new Vector2( 1200f,  6900f), r = 750f,  zone = Zone.Ocean },
            new Island { c = new Vector2(-15400f,  9500f), r = 600f,  zone = Zone.Ocean }, new Island { c = new Vector2( -4400f, 11800f), r = 550f,  zone = Zone.Ocean },
            new Island { c = new Vector2( -1000f,-12600f), r = 650f,  zone = Zone.Ocean },
            // ilhas tematicas (lado de fora, espalhadas pela orla)
            new Island { c = new Vector2(  4300f,  8800f), r = 1250f, zone = Zone.Jungle, name = "Ilha Mataviva",   terr = 0, theme = 1 },
            new Island { c = new Vector2(-11500f, 13000f), r = 1350f, zone = Zone.Ice,    alpine = true, name = "Ilha Cimalva", terr = 1, theme = 2 },
            new Island { c = new Vector2(  5300f,-10900f), r = 1250f, zone = Zone.Meadow, name = "Ilha da Serra Brava", terr = 2, theme = 3 },
            new Island { c = new Vector2( 15500f,  9000f), r = 1300f, zone = Zone.Forest, name = "Ilha Lumivéu",   terr = 3, theme = 4 },
            new Island { c = new Vector2(-15500f,-14200f), r = 1350f, zone = Zone.Meadow, name = "Ilha dos Mil Espelhos", terr = 4, theme = 5 },
            new Island { c = new Vector2(  8900f, -3300f), r = 1150f, zone = Zone.Ocean,  name = "Ilha Solmarim", terr = 5, theme = 6 },
            new Island { c = new Vector2( -6200f,-10900f), r = 1250f, zone = Zone.Desert, name = "Ilha das Miragens", terr = 6, theme = 7 },
            new Island { c = new Vector2(  7800f, 13000f), r = 1300f, zone = Zone.Ice,    name = "Ilha Invernália", terr = 7, theme = 8 },
        };

        // ---------------- ELFICA: cidade elfica ----------------
        public static readonly Vector2 CityElfica = new Vector2(-5600f, 1100f);           // praca da cidade elfica
        public static readonly Vector2 ElfRoadEnd = new Vector2(-5730f, 770f);           // arco norte (porta da cidade)
        public static readonly Vector2 CityPortoLeste = new Vector2(4300f, -400f);         // Porto Leste (cidade-ilha)
        public static readonly Vector2 CityPantano = new Vector2(-3000f, -2300f);      // Cidade do Pantano (cidade beira-mar)
        public static readonly Vector2 CityDunas = new Vector2(-9300f, -1400f);             // Cidade das Dunas
        public static readonly Vector2 CityPicos = new Vector2(-12300f, 900f);                 // Cidade dos Picos (cidade alpina)
        public static readonly Vector2 CityPortoOeste = new Vector2(-15000f, -1700f);      // Porto Oeste (cidade-ilha)
        /// <summary>
        /// Has the same x as CityElfica, 1900 units toward negative z. Route passes through it
        /// twice, once on each side of ElfRoadEnd. BuildTrainLine relies on that repeat to find the
        /// branch it leaves off the rail.
        /// </summary>
        public static readonly Vector2 ElfGate = new Vector2(-5600f, -800f);                 // entroncamento no meio do corredor elfica <-> Dunas

        public static readonly string[] CityNames = { "Porto Leste", "Cidade do Pântano", "Lumenrael", "Aurivantus", "Cidade dos Picos", "Porto Oeste" };
        public static readonly string[] CityShrineNames = { "Aurivantus", "Lumenrael" };   // santuarios singulares fora de cidade grande
        public static readonly UnityEngine.Vector2 ElfGrandFountainL = new UnityEngine.Vector2(-140f, 32f);

        // ---------------- capitais das faccoes e arredores do porto ----------------
        public static readonly Vector2[] Capitals = { Polar(90f, 245f), Polar(210f, 245f), Polar(330f, 245f) };
        /// <summary>
        /// Three names, matched by index with FactionColors and with Capitals. The capitals are
        /// built from the angles 90, 210 and 330, evenly spaced 120 apart, with a shared 245.
        /// </summary>
        public static readonly string[] FactionNames = { "Ordem do Sol", "Legião Rubra", "Clã da Lua" };
        public static readonly Color[] FactionColors = { VoxelFactory.Hex("ffd34d"), VoxelFactory.Hex("e8433f"), VoxelFactory.Hex("8a7aff") };
        public static readonly Vector2 ValharPort = new Vector2(-1674f, 0f);
        static readonly Island[] ValharIslets = {
            new Island { c = Polar(150f, 470f), r = 54f, zone = Zone.Ocean },
            new Island { c = Polar(30f, 465f), r = 54f, zone = Zone.Ocean },
            new Island { c = Polar(270f, 470f), r = 54f, zone = Zone.Ocean },
        };
        /// <summary>
        /// Four points at the diagonal angles 45, 135, 225 and 315, scaled by 40. HubFountains uses
        /// the same four angles scaled by 74, so each fountain lies on the same direction as one
        /// pond.
        /// </summary>
        public static readonly Vector2[] Ponds = { Dir(45f) * 40f, Dir(135f) * 40f, Dir(225f) * 40f, Dir(315f) * 40f };
        public static readonly Vector2[] HubFountains = { Dir(45f) * 74f, Dir(135f) * 74f, Dir(225f) * 74f, Dir(315f) * 74f };

        // ---------------- paletas de pedra e flores por bioma ----------------
        static readonly string[][] StonePal = {
            new[] { "8a8478", "a39d92", "6a655c", "5a9e4a" }, new[] { "5e6460", "7a807a", "464b47", "3f7a3a" },
            new[] { "c8a070", "dcb888", "a0784c", "e8d090" }, new[] { "a8b0bc", "c8d0da", "848c98", "eefaff" },
            new[] { "6a6680", "847f9a", "4e4a62", "63e6ff" }, new[] { "2a2228", "3a3036", "18141a", "ff7a2a" },
            new[] { "8a96a8", "a8b4c8", "6a7488", "ffb8e8" }, new[] { "4e5a52", "66746a", "38423c", "5ab89a" } };
        static readonly string[] MeadowPetals = { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff", "ff9a4a", "6ab8ff" };
        static readonly string[] ForestPetals = { "8ab8ff", "c8a0ff", "ffffff", "6af0d0" };
        static readonly string[] DesertPetals = { "ff7aa8", "ffb04a", "ffd23f" };
        static readonly string[] SwampPetals = { "6af0d0", "c8a0ff", "ff9ab8" };
        static readonly string[] AlpinePetals = { "ffffff", "ffd84a", "c8a0ff", "ff9ab8", "8ac8ff" };
        static readonly string[] RuinPetals = { "c8a0ff", "8a6bff", "ffffff" };
        static readonly string[] JunglePetals = { "ff4a6a", "ff9a2a", "ffd23f", "ff6ad0" };
        static readonly string[] forestCaps = { "4ad8ff", "b46bff", "3fe0c0", "ff7ad8" };

        /// <summary>
        /// These are shared static lists and flags. The GameObjects in WaterTops outlive any single
        /// chunk build, so they must be removed explicitly when their chunk goes away.
        /// </summary>
        static readonly List<GameObject> WaterTops = new List<GameObject>();
        static bool showWaterTops = true;
        /// <summary>
        /// PropertyToID turns the shader property name into an int once, so per-chunk material
        /// updates avoid hashing the string again.
        /// </summary>
        static readonly int ChunkFadeId = Shader.PropertyToID("_ChunkFade");
        static readonly Zone[] CopyZones = { Zone.Forest, Zone.Desert, Zone.Ice, Zone.Volcano, Zone.Swamp, Zone.Crystal, Zone.Ruins, Zone.Jungle, Zone.Meadow };
        /// <summary>
        /// Contains the same zones as CopyZones minus Volcano and Crystal, in a different order.
        /// </summary>
        static readonly Zone[] OpenWant = { Zone.Meadow, Zone.Forest, Zone.Desert, Zone.Swamp, Zone.Ice, Zone.Ruins, Zone.Jungle };

        static readonly Vector2 AlpsC = new Vector2(-12800f, 600f); // centro da cordilheira oeste
        static readonly Vector2[] SeedPos = {
            new Vector2(-3300f, -2600f), new Vector2(-3600f, 2900f), new Vector2(-7000f, 4200f), new Vector2(-8200f, -3400f), new Vector2(-10200f, -500f),
            new Vector2(-11600f, 3500f), new Vector2(-14600f, 400f), new Vector2(-6900f, -900f), new Vector2(3400f, 1700f), new Vector2(3600f, -2300f), new Vector2(-12900f, -2900f) };
        /// <summary>
        /// Matched by index with SeedPos; both arrays have 11 entries, and each SeedPos point gets
        /// the zone at the same index.
        /// </summary>
        static readonly Zone[] SeedZone = { Zone.Swamp, Zone.Jungle, Zone.Ruins, Zone.Desert, Zone.Desert, Zone.Ice, Zone.Ice, Zone.Forest, Zone.Jungle, Zone.Ruins, Zone.Swamp };

        // ---------------- relevo do vale elfico: colina e gargantas ----------------
        public static readonly Vector2 ElfKnoll = new Vector2(-150f, 235f);
        /// <summary>
        /// Three polylines. The first runs from north to south through (20, -150). The second ends
        /// exactly at that point, so it joins the first. The third ends at (-262, -155), about 3.6
        /// units from the second's point (-260, -152), so it meets the second there.
        /// </summary>
        static readonly Vector2[][] ElfGorges = {
            new[] { new Vector2(40f, 470f), new Vector2(35f, 260f), new Vector2(15f, 60f), new Vector2(20f, -150f), new Vector2(30f, -420f), new Vector2(110f, -700f), new Vector2(220f, -1000f) },
            new[] { new Vector2(-440f, -170f), new Vector2(-260f, -152f), new Vector2(-120f, -165f), new Vector2(20f, -150f) },
            new[] { new Vector2(-285f, 410f), new Vector2(-275f, 250f), new Vector2(-268f, 60f), new Vector2(-262f, -155f) } };
        /// <summary>
        /// Matched by index with ElfGorges, so the first and longest gorge is also the widest at
        /// 32.
        /// </summary>
        static readonly float[] ElfGorgeHW = { 32f, 26f, 22f };   // meia-largura de cada garganta
        static float elfProg = -1f;

        /// <summary>
        /// Nine points from west to east, passing through the origin at index 6, with one width
        /// each in SpineW at the same index.
        /// </summary>
        static readonly Vector2[] Spine = {            // pontos que formam a espinha
            new Vector2(-15800f, -900f), new Vector2(-13200f, 1300f), new Vector2(-10200f, 600f), new Vector2(-7400f, -1500f), new Vector2(-4600f, -600f),
            new Vector2(-2200f, 700f),   new Vector2(0f, 0f),         new Vector2(2400f, -700f),  new Vector2(4700f, 300f) };
        static readonly float[] SpineW = { 1900f, 3300f, 3600f, 3900f, 3200f, 3300f, 3100f, 2600f, 1500f };
        /// <summary>
        /// Goes out from ElfGate to ElfRoadEnd and back to ElfGate before continuing west, so the
        /// elf city is a dead-end branch rather than part of the through line.
        /// </summary>
        static readonly Vector2[] Route = { CityPortoLeste, Vector2.zero, CityPantano, ElfGate, ElfRoadEnd, ElfGate, CityDunas, CityPicos, CityPortoOeste };
        static readonly UnityEngine.Color FGrass = Hx(0x74BC58); static readonly UnityEngine.Color FForest = Hx(0x3F7A3A), FSand = Hx(0xE2C88A), FDesert = Hx(0xDFBD80), FRedRock = Hx(0xC9693F), FSwamp = Hx(0x3F7A62);
        static readonly UnityEngine.Color FRuins = Hx(0x5A5670), FJungle = Hx(0x2F8A3A), FRock = Hx(0x8A847A), FSnow = Hx(0xEEF3F8), FVolcano = Hx(0x3A3034), FCrystal = Hx(0xE0D8F0), FPirate = Hx(0x6A8A5A), FFk = Hx(0x8A9A6A),
            FFarWater = Hx(0x3F8FC0);

        /// <summary>
        /// Seven names, indexed by the original stop index in BuildTrainLine's stops array (index 1
        /// is the hub stop), not by the order along the track.
        /// </summary>
        public static readonly string[] TrainStationNames = { "Estação Porto Leste", "Estação da Árvore-Mãe", "Estação do Pântano", "Estação de Lumenrael", "Estação de Aurivantus", "Estação dos Picos", "Estação Porto Oeste" };

        // ---------------- TREM: linha principal e estacoes ----------------
        static readonly object trLock = new object();
        /// <summary>
        /// Stair centre offsets along the track from a station centre. TrainKeep clears 7 units
        /// either side of each one, so each stair strip is 14 units wide.
        /// </summary>
        static readonly float[] StairAlong = { -46f, 0f, 46f };   // escadas da plataforma, ao longo do trilho

        /// <summary>
        /// Builds the rail centreline and its stations in order: branch cut, end extension, central
        /// arc, 3-unit resampling, smoothing, station placement. Callers must hold trLock, as
        /// TrainKeep does.
        /// </summary>
        static void BuildTrainLine()
        {
            Vector2[] road = MainRoad;
            var pts = new List<Vector2>();
            // o ramal ate a cidade elfica (ElfGate -> ... -> ElfGate) fica fora do trilho
            int firstGate = -1, lastGate = -1;
            for (int i = 0; i < road.Length; i++)
            {
                // sqrMagnitude < 4 means within 2 units of ElfGate, which avoids relying on exact
                // float equality. firstGate keeps the first match and lastGate ends on the last
                // one. With a single match, lastGate stays -1.
                if ((road[i] - ElfGate).sqrMagnitude < 4f)
                {
                    if (firstGate < 0) firstGate = i;
                    else lastGate = i;
                }
            }
            // Keeps every point up to and including the first gate point, plus every point after
            // the last one. This drops the branch and leaves the gate in once. Example: gate
            // matches at 3 and 5 keep indices 0 to 3 and 6 onward. With no match, or only one, all
            // points are kept.
            for (int i = 0; i < road.Length; i++)
                if (firstGate < 0 || lastGate <= firstGate || i <= firstGate || i > lastGate)
                    pts.Add(road[i]);

            // prolonga as duas pontas
            Vector2 headDir = (pts[0] - pts[1]).normalized;
            pts.Insert(0, pts[0] + headDir * 400f);
            // The count is taken after the head insert, so cnt - 1 is the current last point.
            int cnt = pts.Count;
            Vector2 tailDir = (pts[cnt - 1] - pts[cnt - 2]).normalized;
            pts.Add(pts[cnt - 1] + tailDir * 400f);

            // contorna o centro em arco de raio 560
            int inFirst = -1, inLast = -1;
            for (int i = 0; i < pts.Count; i++)
            {
                // Finds the first and last point closer than 560 to the origin. Every point
                // between them is replaced, even any that lie outside the circle.
                if (pts[i].magnitude < 560f)
                {
                    if (inFirst < 0) inFirst = i;
                    inLast = i;
                }
            }
            Vector2 hubStop = new Vector2(0f, -560f);
            // The arc needs a point outside the circle on each side to take its end angles from.
            // If the inside run touches either end, the line stays as it is and hubStop keeps its
            // default (0, -560).
            if (inFirst > 0 && inLast < pts.Count - 1)
            {
                float a0 = Mathf.Atan2(pts[inFirst - 1].y, pts[inFirst - 1].x);
                float a1 = Mathf.Atan2(pts[inLast + 1].y, pts[inLast + 1].x);
                // DeltaAngle gives the signed shorter turn, so the arc goes the short way round.
                // Example: a0 = 170 degrees and a1 = -170 degrees give a sweep of +20 degrees, not
                // -340.
                float sweep = Mathf.DeltaAngle(a0 * Mathf.Rad2Deg, a1 * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                var arc = new List<Vector2>();
                // Uses about one segment per 25 units of arc, with at least 4. Example: a sweep of
                // pi/2 gives 1.5708 * 560 / 25 = 35.19, which rounds up to 36 segments.
                int segs = Mathf.Max(4, Mathf.CeilToInt(Mathf.Abs(sweep) * 560f / 25f));
                for (int s = 0; s <= segs; s++)
                {
                    float ang = a0 + sweep * s / segs;
                    // Every arc point lies exactly at radius 560, including the two end points,
                    // which take the neighbours' angles but not their distances.
                    arc.Add(new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * 560f);
                }
                pts.RemoveRange(inFirst, inLast - inFirst + 1);
                pts.InsertRange(inFirst, arc);
                // The middle arc point becomes the hub station's target.
                hubStop = arc[arc.Count / 2];
            }

            // reamostra a cada 3 m
            var path = new List<Vector2> { pts[0] };
            float carry = 0f;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Vector2 a = pts[i], b = pts[i + 1];
                float len = Vector2.Distance(a, b);
                // carry is how far past the last sample the previous segment ended, so spacing
                // stays 3 across corners. Example: a 7-unit segment with carry 0 samples at 3 and
                // 6 and leaves carry 1, so the next segment samples first at 2. A zero-length
                // segment skips its loop because t > 0, and carries the same value on. The final
                // vertex is only added if it falls exactly on the spacing.
                float t = 3f - carry;
                for (; t <= len; t += 3f)
                    path.Add(Vector2.Lerp(a, b, t / len));
                // After the loop, t - 3 is the position of the last sample taken, so len minus
                // that is the distance left over.
                carry = len - (t - 3f);
            }

            // suaviza: 4 passadas de media movel de 41 pontos
            for (int pass = 0; pass < 4; pass++)
            {
                var smooth = new Vector2[path.Count];
                for (int i = 0; i < path.Count; i++)
                {
                    Vector2 sum = Vector2.zero;
                    for (int k = -20; k <= 20; k++)
                        sum += path[Mathf.Clamp(i + k, 0, path.Count - 1)];
                    smooth[i] = sum / 41f;
                }
                path = new List<Vector2>(smooth);
            }
            int count = path.Count;
            trPath = path.ToArray();

            // estacoes: ponto mais proximo de cada parada, longe das pontas
            Vector2[] stops = { CityPortoLeste, hubStop, CityPantano, ElfGate, CityDunas, CityPicos, CityPortoOeste };
            // ceil(280 / 3) = 94 samples, about 282 units kept free at each end, so stations never
            // sit on the extended tips. If the path has no more than 188 samples, the inner loop
            // never runs and every station falls back to index 94.
            int margin = Mathf.CeilToInt(280f / 3f);
            var idx = new List<int>();
            var order = new List<int>();
            for (int s = 0; s < stops.Length; s++)
            {
                int best = margin;
                float bestD = float.MaxValue;
                for (int i = margin; i < count - margin; i++)
                {
                    float d2 = (trPath[i] - stops[s]).sqrMagnitude;
                    if (d2 < bestD) { bestD = d2; best = i; }
                }
                idx.Add(best);
                order.Add(s);
            }
            // Sorts the stop indices by their position along the path, so k below counts stations
            // in track order. Ties have no defined order, because List.Sort is not stable.
            order.Sort((a, b) => idx[a].CompareTo(idx[b]));

            int ns = order.Count;
            trStIdx = new int[ns];
            var stC = new Vector2[ns];   // publicado por ultimo: quem ve trStC ja ve a linha inteira
            trStDir = new Vector2[ns];
            trStName = new string[ns];
            for (int k = 0; k < ns; k++)
            {
                int s = order[k];
                int at = idx[s];
                // The heading is estimated from the samples 30 behind and 30 ahead (about 90 units
                // each way), clamped at the path ends.
                Vector2 dir = (trPath[Mathf.Min(count - 1, at + 30)] - trPath[Mathf.Max(0, at - 30)]).normalized;
                // Turns the heading 90 degrees clockwise. Example: a heading of (1, 0) gives a
                // side of (0, -1). TrainKeep uses the same rotation.
                Vector2 side = new Vector2(dir.y, -dir.x);
                bool hub = s == 1;   // a estacao do centro fica sobre o trilho
                trStIdx[k] = at;
                // Moves every station except the hub 16 units to the side of the track, so the
                // platform stands beside the rails.
                stC[k] = trPath[at] + (hub ? Vector2.zero : side * 16f);
                trStDir[k] = dir;
                trStName[k] = TrainStationNames[s];
            }
            // Written last, after every other station array is filled, so a reader that finds
            // trStC non-null sees a finished line.
            trStC = stC;
        }

        /// <summary>True onde o terreno deve ficar livre para a plataforma ou as escadas de uma estacao.</summary>
        public static bool TrainKeep(float x, float z)
        {
            // The null check outside the lock is the fast path once the line exists. Inside the
            // lock, the trPath check keeps a thread that waited from building a second time.
            if (trStC == null)
            {
                lock (trLock)
                {
                    if (trPath == null) BuildTrainLine();
                }
            }
            for (int s = 0; s < trStC.Length; s++)
            {
                Vector2 d = new Vector2(x, z) - trStC[s];
                // 52900 is 230 squared. That radius covers both the platform corner (about 183
                // units out) and the far end of the stairs (about 113 units out), so the check
                // only skips points no test could match.
                if (d.sqrMagnitude > 52900f) continue;
                Vector2 dir = trStDir[s];
                float along = Vector2.Dot(d, dir);
                float side = Vector2.Dot(d, new Vector2(dir.y, -dir.x));
                // The platform band is 364 long and runs from -22 to 14 on the side axis around
                // the station centre. For a station offset 16 from the track, that is -6 to 30
                // measured from the track line.
                if (Mathf.Abs(along) < 182f && side > -22f && side < 14f) return true;
                // The stairs run from the platform's negative edge out to -100 on the side axis,
                // 78 units long, across the track side for offset stations.
                if (side <= -22f && side > -100f)
                {
                    foreach (float stair in StairAlong)
                        if (Mathf.Abs(along - stair) < 7f) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A container of geometry lists. The list fields are readonly, so they can be appended to
        /// or cleared but never replaced.
        /// </summary>
        public class ElfBackdrop
        {
            public float cliffZ;
            public float cliffH;
            public readonly List<Box> boxes = new List<Box>();
            public readonly List<Vector3> fountains = new List<Vector3>();
            public readonly List<Vector4> ponds = new List<Vector4>();
            public readonly List<Vector3> lamps = new List<Vector3>();
            public readonly List<Vector4> falls = new List<Vector4>();
            public readonly List<Rect> meadows = new List<Rect>();
        }

        /// <summary>
        /// A 256 by 256 block square. The per-cell arrays h, zn and fl are laid out row by row
        /// along z.
        /// </summary>
        public class Tile
        {
            public int tx, tz;                          // posicao na grade de tiles
            public int X0 { get { return tx * 256; } }  // origem do tile em blocos
            public int Z0 { get { return tz * 256; } }
            /// <summary>
            /// volatile gives release/acquire ordering. A reader that sees true also sees the
            /// writes the job made to h, zn, boxes and fl before setting it, so readers must check
            /// ready first.
            /// </summary>
            public volatile bool ready;                 // miolo pronto (h, zn, boxes, fl)
            public float lastUsed;                      // quando foi tocado pela ultima vez (despejo)
            public System.Threading.Tasks.Task job;     // tarefa em segundo plano (null se sem tarefa ativa)
            public readonly float[] h = new float[256 * 256];
            public readonly Zone[] zn = new Zone[256 * 256];
            public readonly byte[] fl = new byte[256 * 256];
            /// <summary>
            /// 64 list slots that start as null until something fills them.
            /// </summary>
            public readonly System.Collections.Generic.List<Box>[] boxes = new System.Collections.Generic.List<Box>[64]; // caixas que tocam o tile
            public bool Contains(int x, int z) { return x >= X0 && x < X0 + 256 && z >= Z0 && z < Z0 + 256; }
            /// <summary>
            /// Does no bounds check, so call Contains first. Example: tile (1, 2) has origin (256,
            /// 512), and world (300, 520) maps to 8 * 256 + 44 = 2092. Negative tiles work the same
            /// way: tx = -1 covers x from -256 to -1.
            /// </summary>
            public int Local(int x, int z) { return (z - Z0) * 256 + (x - X0); }
        }

        // ---------------- CHEFE MUNDIAL ----------------
        static readonly string[] OrchidPetals = { "ff6ad0", "c86aff", "ffffff", "ff4a6a", "ffb03a" }, LakePetals = { "6ab8ff", "8a6bff", "ffffff", "ffd23f", "ff8fc0", "4fd0ff" };
        static readonly string[] SnowPetals = { "ffffff", "bfe6ff", "c8a0ff" }, CrystalTints = { "ffb8e8", "b8e8ff", "c8a8ff", "8af0d8" };
        public class WorldBoss { public Vector3 pos; public Zone zone; public int def, level; public string place; }

        // ---------------- cache de cor hex->Color ----------------
        static class HexCacheBox { public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, UnityEngine.Color> D = new System.Collections.Concurrent.ConcurrentDictionary<string, UnityEngine.Color>(); }

        // ---------------- montagem de malha ----------------
        public class MB
        {
            /// <summary>
            /// Vertices, normals and colours stay the same length because Quad adds to all three
            /// together. lit and glow both hold triangle indices into this shared vertex list.
            /// </summary>
            public readonly List<Vector3> v = new List<Vector3>();
            public readonly List<Vector3> n = new List<Vector3>();
            public readonly List<Color32> c = new List<Color32>();
            public readonly List<int> lit = new List<int>();
            public readonly List<int> glow = new List<int>();

            /// <summary>
            /// Appends four vertices that share one normal and colour, plus two triangles (a, b,
            /// cc) and (a, cc, d) that split along the a to cc diagonal. Winding follows the corner
            /// order the caller gives. Example: the first quad adds indices 0, 1, 2, 0, 2, 3, and
            /// the next adds 4, 5, 6, 4, 6, 7.
            /// </summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 cc, Vector3 d, Vector3 normal, Color col, bool g)
            {
                int start = v.Count;
                v.Add(a);
                v.Add(b);
                v.Add(cc);
                v.Add(d);
                // The colour is converted to bytes once and reused for all four vertices.
                Color32 c32 = col;
                for (int k = 0; k < 4; k++)
                {
                    n.Add(normal);
                    c.Add(c32);
                }
                // g chooses which index list gets the triangles, while the vertices always go into
                // the shared lists.
                List<int> tris = g ? glow : lit;
                tris.Add(start);
                tris.Add(start + 1);
                tris.Add(start + 2);
                tris.Add(start);
                tris.Add(start + 2);
                tris.Add(start + 3);
            }
            public void Box(Vector3 a, Vector3 b, Color col, bool g, bool bottom = false) { BoxFaces(this, a, b, col, g, bottom); }
        }

        /// <summary>
        /// Holds the builders for one chunk: render, col and wtop are one builder each, and fol is
        /// an array of builders.
        /// </summary>
        class ChunkJob
        {
            public long key;
            public int cx, cz;
            public MB render;
            public MB col;
            public MB wtop;
            public MB[] fol;
        }

        sealed partial class ColGrid
        {
            const int N = 32;
        }
    }
}
