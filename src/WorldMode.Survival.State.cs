/*
 * Holds the shared state of the survival world inside the WorldMode partial class. It includes a
 * colour palette and fixed measures, tables of monster, cave, night and animal names per biome,
 * and fields grouped by system: open world, aiming and mining, survival timers, nearby stations,
 * far terrain, minimap and the large map. Apart from the SvSeaY property, it only declares data
 * that other parts of WorldMode read and write. svFarTask, svmTask and svmDetTask hold pending
 * Task results for far terrain and the map, beside the meshes and textures those results fill.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- mundo survival: paleta e medidas ----
        static readonly Color SvCol = new Color(0.45f, 0.9f, 0.5f);
        static readonly Color SvGold = new Color(1f, 0.84f, 0.35f);
        static readonly Color SvmPurple = new Color(0.72f, 0.4f, 1f);
        static readonly Color SvmBedCol = new Color(1f, 0.55f, 0.5f);
        static readonly Color SvmSea = new Color(0.1f, 0.24f, 0.42f);
        const float SurvY = -3400f;             // altura do bloco y = 0 de todo mundo survival
        /// <summary>
        /// A half size of 76 gives 2 × 76 + 1 = 153 cells on each side, so cells run from offset
        /// -76 to +76 around a centre cell.
        /// </summary>
        const int SvFarHalf = 76;               // meio da grade 153 x 153 do terreno distante
        const string SvNpcName = "Ilvana, a Semeadora de Mundos";
        static readonly bool SurvivalReleased = true;

        /// <summary>Topo da água do mar: o mar enche até o bloco Sea; a superfície fica 0,12 abaixo do topo dele.</summary>
        float SvSeaY => svOrigin.y + SvWorldGen.Sea + 0.88f;

        // ---- monstros e bichos por bioma (índices de SvBiome) ----
        static readonly string[][] SvBiomeMobs =
        {
            new[] { "Caranguejo Couraçado", "Gota Viva" },                                  // oceano
            new[] { "Caranguejo Couraçado", "Gota Viva", "Javali" },                        // praia
            new[] { "Javali", "Sapo do Prado", "Gota Viva", "Gosma Explosiva", "Lobo do Bosque" }, // prado
            new[] { "Lobo do Bosque", "Lobo Sombrio", "Aranha da Mata", "Goblin", "Arvoredo" }, // floresta
            new[] { "Lobo Sombrio", "Aranha Glacial", "Yeti", "Orc Brigão" },               // taiga
            new[] { "Escorpião", "Cacto Andante", "Verme da Areia", "Golem de Areia" },     // deserto
            new[] { "Chacal de Brasa", "Escaravelho Solar", "Escorpião", "Golem de Areia" }, // mesa
            new[] { "Sapo Gigante", "Cogumelo Venenoso", "Morto-vivo", "Olhudo" },          // pântano
            new[] { "Goblin da Selva", "Planta Carnívora", "Sapo Venenoso" },               // selva
            new[] { "Orc Machadeiro", "Golem de Cristal", "Lobo Sombrio" },                 // montanha
            new[] { "Yeti", "Espírito de Gelo", "Floco de Neve", "Aranha Glacial" },        // picos
            new[] { "Corrompido", "Corrompido Voraz", "Bruxo Corrupto", "Fada Sombria" },   // terras corrompidas
            new[] { "Sapo do Prado", "Gota Viva" },                                         // rio
            new[] { "Sapo do Prado", "Gota Viva", "Sapo Gigante" },                         // lago
        };
        /// <summary>
        /// There is one level per row of SvBiomeMobs, in the same biome order, and both have 14
        /// entries, so a biome index reads both tables. For example, floresta (index 3) gets 10 and
        /// terras corrompidas (index 11) gets 30.
        /// </summary>
        static readonly int[] SvBiomeLv = { 6, 5, 6, 10, 16, 14, 20, 14, 24, 20, 26, 30, 6, 8 };
        static readonly string[] SvCaveMobs = { "Aranha da Mata", "Esqueleto Guerreiro", "Aranha de Cristal", "Golem de Cristal", "Olhudo", "Morto-vivo" };
        static readonly string[] SvNightMobs = { "Esqueleto Guerreiro", "Morto-vivo", "Lobo Sombrio", "Mariposa Lunar", "Fada Sombria" };
        /// <summary>
        /// These are the safe counterparts of the biome and cave tables: short lists of tamer
        /// names, kept apart from SvBiomeMobs and SvCaveMobs.
        /// </summary>
        static readonly string[] SvSafeMobs = { "Gota Viva", "Sapo do Prado", "Javali", "Gosma Explosiva" };
        static readonly string[] SvSafeCaveMobs = { "Aranha da Mata", "Gota Viva", "Olhudo" };
        static readonly string[] SvAnimalNames = { "Cervo", "Coelho", "Ovelha", "Galinha" };
        /// <summary>
        /// It is static, so every WorldMode instance shares one map from a monster name to its
        /// MonsterDef, and it stays null until something fills it.
        /// </summary>
        static Dictionary<string, MonsterDef> svDefByName;

        // ---- marcos do mapa: 0 estação, 1 baú, 2 fogueira ----
        static readonly Color[] SvmMarkCol = { new Color(1f, 0.78f, 0.4f), new Color(0.85f, 0.62f, 0.35f), new Color(1f, 0.55f, 0.25f) };
        /// <summary>
        /// SvmMarkCol, SvmMarkGlyph and SvmMarkName are parallel, and a marker kind reads the same
        /// index in all three, so a new kind needs an entry in each.
        /// </summary>
        static readonly string[] SvmMarkGlyph = { "hammer", "chest", "flame" };
        static readonly string[] SvmMarkName = { "Estação", "Baú", "Fogueira" };

        // ---- o mundo aberto ----
        SvWorldGen svGen;
        Transform svRoot;
        Vector3 svSpawn;
        int svSeed, svWorldGen;
        bool svMine, svOpenFlag, svGuildFlag, svLocalDirty;
        uint svConductor;
        bool svUnder;
        int svWeather;
        float svWeatherT, svWarmBuffT, svLifeT, svSpawnT, svBoltT;
        float svLoadT, svOutT, svSaveT, svEdgeMsgT;
        Vector3 svRetPos;
        bool svRetSky;
        /// <summary>
        /// The readonly field fixes the reference to one list created with the instance, so code
        /// empties and refills this same list rather than swapping in another.
        /// </summary>
        readonly List<Fighter> svCalmTmp = new List<Fighter>();

        // ---- mirar, minerar, golpear ----
        bool svHasTarget;
        Vector3Int svTarget, svTargetN;
        byte svTargetB;
        Transform svHi, svCrack;
        Material svCrackMat;
        float svMineT, svMineNeed, svSwingT, svUseCd, svAtkCd, svAtkAnimDur, svBlockMsgT;
        int svAtkAnimKind;
        bool svFistLeft, svMiningNow, svFirstPerson, svWasBusy;
        GameObject svHeld;

        // ---- sobrevivência ----
        float svHurtMsgT, svPoisonT, svSpeedT, svRegenT, svGrabT, svPickT, svFishUntil, svFallMinVy;
        int svCreditN;
        float svCreditT;

        // ---- estações perto ----
        Interactable svStationIt;
        Vector3Int svStationPos;
        byte svStationB;
        float svStationT;
        int svStations;

        // ---- terreno distante ----
        GameObject svFarGo;
        Mesh svFarMesh;
        /// <summary>
        /// Together with svFarHas and svFarCenter, this holds the pending far-terrain build whose
        /// output goes into svFarMesh on svFarGo.
        /// </summary>
        Task<SvFarOut> svFarTask;
        bool svFarHas;
        Vector2Int svFarCenter;

        // ---- minimapa ----
        Texture2D svMap;
        Color32[] svMapPx;
        Vector2Int svMapC;
        float svMapT;

        // ---- mapa grande (svm) ----
        byte[] svmFog;
        int svmFogCount;
        bool svmFogTexDirty;
        Texture2D svmFogTex, svmTex, svmDet, svmDetPrev;
        SvWorldInv svmFogOwner;
        /// <summary>
        /// It starts at int.MinValue rather than 0, so it differs from every seed except that one
        /// value until a texture is built.
        /// </summary>
        int svmTexSeed = int.MinValue;
        /// <summary>
        /// There are two separate tasks, one for the whole map texture and one for the detail view;
        /// the detail view keeps a previous texture and rect (svmDetPrev, svmDetPrevRect) beside
        /// the current one.
        /// </summary>
        Task<SvmOut> svmTask, svmDetTask;
        Rect svmDetRect, svmDetPrevRect;
        float svmDetStep, svmTickT, svmMarksT;
        Vector2 svmCenter, svmTargetCenter, svmDragLast, svmWp, svmPortalB, svmSpawnB;
        Vector3 svmWpW;
        bool svmHasWp, svmDragging, svmDragMoved, svmShowAll, svmOpenSeen;
        /// <summary>
        /// It starts as an empty array rather than null, so its Length can be read and it can be
        /// looped over before any position is stored.
        /// </summary>
        Vector2[] svmCorruptAt = System.Array.Empty<Vector2>();
    }
}
