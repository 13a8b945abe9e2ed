/*
 * Lays out the Sky Kingdom, a floating island with its floor at y = 170: fixed landmark points,
 * walking-graph and decor state, citizen and patron lines, and the builders for the outer
 * districts, the stage, the Celestial Tower and the stable. The builders place boxes through SB
 * with heights measured from the floor, while LightPillar and the tower light are given world
 * positions, which is why those add 170 explicitly. The district layout comes from srng, so the
 * same seed and the same order of draws give every client the same city. UpdateTowerFx runs per
 * frame and only emits near the tower.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- Reino dos Céus: medidas e pontos (chão em y = 170) ----
        System.Random srng;                     // sorteio da cidade celeste (mesma semente em todo cliente)
        const float SkyRadius = 373f;           // borda da ilha celeste
        const float DomeR = 132f;               // anel das ilhotas flutuantes
        static readonly Vector3 SkySpawn = new Vector3(0f, 170f, -18f);
        static readonly Vector3 StageCenter = new Vector3(60f, 170f, -178f);           // Palco Celeste (nuvem sul)
        static readonly Vector3 WarehousePos = new Vector3(26f, 170f, -132f);          // Armazém Celeste (ilhota sul)
        static readonly Vector2 SmithyCenter = new Vector2(-30f, -40f);                // forja estelar (ilhota sul-oeste)
        /// <summary>
        /// The two anvils stand 6 m apart, 3 m either side of the forge centre's x and 1.5 m south
        /// of its z.
        /// </summary>
        static readonly Vector3[] AnvilPositions = { new Vector3(-33f, 170f, -41.5f), new Vector3(-27f, 170f, -41.5f) };
        static readonly Vector3[] RuneTablePositions = { new Vector3(78f, 170f, 15f), new Vector3(82f, 170f, 19f) };
        Vector3 portalPos;                      // portal da Arena (PvP)
        Vector3 fountainTop;
        float fountainTimer, portalFxT, barrierFx, celestialT, towerFxT;
        /// <summary>
        /// An adjacency list with one entry per walking node, holding the indices of its
        /// neighbours.
        /// </summary>
        List<int>[] navEdges;                   // vizinhos de cada nó de caminhada dos cidadãos
        bool signsBuilt;

        // ---- malhas e raízes do céu ----
        Transform skyDecor;                     // o céu distante (segue a câmera)
        GameObject skyFarGo, skyUnderGo;
        Transform skyCrystal;                   // o Cristal de Energia sobre a fonte
        static Shader skyObjShader;
        Material planetMat;
        List<WorldGen.Box> canopyTarget;        // lista que recebe as caixas sem colisão (null = skyDeco)

        // ---- cidadãos ----
        static readonly string[] CitizenNames =
        {
            "Aelis", "Bran", "Cedra", "Doran", "Elyn", "Faelan", "Gwen", "Halvar", "Iria", "Joren",
            "Kaela", "Lior", "Mirel", "Nivo", "Orla", "Perrin", "Quila", "Rowan", "Sefa", "Tamsin",
        };
        static readonly string[] CitizenLines =
        {
            "Dizem que a Serpente Celeste só aparece para quem olha para cima.",
            "Já viu a fonte à noite? A água fala, juro.",
            "O Armazém Celeste guarda o que não cabe na mochila.",
            "Da borda da ilha dá para ver o mundo inteiro lá embaixo.",
            "O trem mágico passa pelos anéis de luz. Vale a viagem!",
            "Treine no Campo de Treino antes de descer para as masmorras.",
        };
        static readonly string[] PatronLines =
        {
            "Mais uma rodada para a mesa do canto!",
            "Essa cerveja de nuvem sobe direto para a cabeça…",
            "Ouvi dizer que o Rei do Inverno acordou na Tumba de Gelo.",
            "Quem vence o karaokê hoje paga a próxima!",
        };

        // bairros nos lotes livres: casas com telhado, lojas com toldo e pequenos prédios
        void BuildOuterDistricts()
        {
            // Each building draws one wall and one roof from these four-colour lists.
            Color[] walls = { C("f4efe4"), C("e8dcc8"), C("dfe8f0"), C("f0e2d8") };
            Color[] roofs = { C("3e6fb0"), C("b0563e"), C("4a8a5a"), C("8a5ab0") };
            // Makes 48 attempts, not 48 buildings: any attempt whose spot is already reserved is
            // skipped.
            for (int i = 0; i < 48; i++)
            {
                // Each attempt picks a random angle and a radius between 150 and 350 m. Every srng
                // draw in this method shifts all the draws after it, so adding, removing or
                // reordering a draw changes the whole layout on every client.
                float a = (float)srng.NextDouble() * Mathf.PI * 2f, r = 150f + (float)srng.NextDouble() * 200f;
                float x = Mathf.Cos(a) * r, z = Mathf.Sin(a) * r;
                float w = 5f + (float)srng.NextDouble() * 4f, d = 5f + (float)srng.NextDouble() * 4f;
                // The test uses a 1 m wider margin than the reservation it makes; with w = 7 and d
                // = 9 it checks 7.4 m and reserves 6.4 m, leaving a gap between neighbours.
                // Anything reserved earlier keeps its space.
                if (IsReserved(x, z, Mathf.Max(w, d) * 0.6f + 2f)) continue;
                Reserve(x, z, Mathf.Max(w, d) * 0.6f + 1f);
                // kind 1 adds an awning over the front and kind 2 makes a taller building (7 to 12
                // m, not 3.5 to 5 m) with gold floor bands.
                int kind = srng.Next(3);
                Color wall = walls[srng.Next(walls.Length)], roof = roofs[srng.Next(roofs.Length)];
                float h = kind == 2 ? 7f + (float)srng.NextDouble() * 5f : 3.5f + (float)srng.NextDouble() * 1.5f;
                SB(x, 0f, z, w, h, d, wall, true);
                // Three stacked roof slabs each shrink by 30% of the footprint; with w = 6 the
                // widths are 6.6, 4.8 and 3.0.
                for (int k = 0; k < 3; k++) SB(x, h + k * 0.5f, z, w + 0.6f - k * w * 0.3f, 0.5f, d + 0.6f - k * d * 0.3f, roof, true);
                // The door and the two windows sit on the -z face, 5 cm in front of the wall.
                SB(x, 0f, z - d / 2f - 0.05f, 1.2f, 2.1f, 0.1f, C("7a5432"), false);
                for (int k = -1; k <= 1; k += 2) SB(x + k * w * 0.28f, 1.6f, z - d / 2f - 0.05f, 0.9f, 0.9f, 0.1f, C("ffe6a0"), false, true);
                if (kind == 1) SB(x, 2.4f, z - d / 2f - 0.8f, w * 0.9f, 0.15f, 1.6f, roofs[(srng.Next(roofs.Length))], false);
                // One band every 3 m while f < h / 3; for h = 10 that gives bands at 3, 6 and 9 m.
                if (kind == 2) for (int f = 1; f < h / 3f; f++) SB(x, f * 3f, z, w + 0.2f, 0.2f, d + 0.2f, C("d9b75a"), false);
            }
        }

        // o Palco Celeste: tablado redondo, telão de painéis, torres de luz e o show
        void BuildStage()
        {
            // Three tiers shrink by 2 m in radius each and alternate two colours; with R = 14 the
            // widths are 28, 24 and 20, with depths at 70% of those.
            Vector3 c = StageCenter;
            const float R = 14f;
            for (int k = 0; k < 3; k++) SB(c.x, k * 0.4f, c.z, (R - k * 2f) * 2f, 0.4f, (R - k * 2f) * 2f * 0.7f, k % 2 == 0 ? C("2a2a3a") : C("3a3a52"), true);
            SB(c.x, 1.2f, c.z, R * 1.2f, 0.06f, R * 0.9f, C("d9b75a"), false, true);
            // The show object sits at the stage centre, so the panels, pivots and spark points
            // below are built relative to it.
            var go = new GameObject("PalcoCeleste");
            go.transform.SetParent(skyRoot, false);
            go.transform.position = c;
            var show = go.AddComponent<StageShow>();
            show.center = c;
            show.src = go.AddComponent<AudioSource>();
            show.src.spatialBlend = 1f; show.src.maxDistance = 120f;
            show.panelCols = 8; show.panelRows = 3;
            var panels = new List<Renderer>();
            // 8 × 3 = 24 panels; (col - 3.5) × 2.2 centres the columns between -7.7 and 7.7, and
            // the rows sit at heights 3, 5.2 and 7.4.
            for (int row = 0; row < show.panelRows; row++)
                for (int col = 0; col < show.panelCols; col++)
                {
                    var p = VoxelFactory.Cube(go.transform, new Vector3((col - 3.5f) * 2.2f, 3f + row * 2.2f, R * 0.62f), new Vector3(2.1f, 2.1f, 0.2f), C("202038"), true);
                    panels.Add(p.GetComponent<Renderer>());
                }
            show.panels = panels.ToArray();
            var spots = new List<Light>(); var pivots = new List<Transform>(); var sparks = new List<Vector3>();
            // One light tower on each side at x ± 15; each adds one spot, one pivot and one spark
            // point, so the three arrays stay parallel with two entries each.
            for (int s = -1; s <= 1; s += 2)
            {
                SB(c.x + s * (R + 1f), 0f, c.z + R * 0.5f, 1.4f, 11f, 1.4f, C("8f9cae"), true);
                var pv = VoxelFactory.Pivot(go.transform, new Vector3(s * (R + 1f), 11f, R * 0.5f), "Refletor");
                var l = pv.gameObject.AddComponent<Light>(); l.type = LightType.Spot; l.range = 40f; l.intensity = 2f; l.color = C("ff7ad0");
                spots.Add(l); pivots.Add(pv);
                sparks.Add(c + new Vector3(s * R * 0.7f, 1.3f, -R * 0.3f));
            }
            show.spots = spots.ToArray(); show.spotPivots = pivots.ToArray(); show.sparkAt = sparks.ToArray();
        }

        // Torre Celestial: base larga, fuste em anéis, coroa de cristal e o feixe do Altar do Abismo
        void BuildCelestialTower()
        {
            Vector3 t = TowerPos;
            SB(t.x, 0f, t.z, 18f, 1.2f, 18f, C("e8e0d0"), true);
            // Twelve 3 m rings taper by 0.45 m each, from 10 m down to 5.05 m; every third ring is
            // gold, and every even ring gets a crystal on the centre of each of its four faces.
            for (int k = 0; k < 12; k++)
            {
                float w = 10f - k * 0.45f;
                SB(t.x, 1.2f + k * 3f, t.z, w, 3f, w, k % 3 == 2 ? C("d9b75a") : C("f4efe4"), true);
                if (k % 2 == 0) for (int s = 0; s < 4; s++)
                    {
                        float a = s * Mathf.PI / 2f;
                        SB(t.x + Mathf.Cos(a) * w * 0.5f, 2f + k * 3f, t.z + Mathf.Sin(a) * w * 0.5f, 0.9f, 1.4f, 0.9f, C("8af0ff"), false, true);
                    }
            }
            // top is 1.2 + 36 = 37.2 m above the floor. The crystal and cap above it reach 46.2 m,
            // so the pillar starts at world y 170 + 46.2 = 216.2.
            float top = 1.2f + 12f * 3f;
            SB(t.x, top, t.z, 3f, 6f, 3f, C("63e6ff"), false, true);
            SB(t.x, top + 6f, t.z, 1.2f, 3f, 1.2f, Color.white, false, true);
            // The altar stands 6 m to the -z side of the tower's centre.
            SB(t.x, 1.2f, t.z - 6f, 4f, 0.8f, 3f, C("2e2934"), true);                      // o altar
            SB(t.x, 2f, t.z - 6f, 2.4f, 0.2f, 1.6f, C("b46bff"), false, true);
            LightPillar.Create(skyRoot, new Vector3(t.x, 170f + top + 9f, t.z), 2.4f, 1.2f, C("8af0ff"));
            var lg = new GameObject("LuzDaTorre"); lg.transform.SetParent(skyRoot, false);
            lg.transform.position = new Vector3(t.x, 170f + top + 2f, t.z);
            var l = lg.AddComponent<Light>(); l.type = LightType.Point; l.color = C("8af0ff"); l.range = 60f; l.intensity = 1.6f;
        }

        // Estábulo das Pegasi: cercado com baias, cocho e telhado de duas águas
        void BuildStable()
        {
            Vector3 s = StablePos;
            Color wood = C("8a6040"), woodD = C("5a3e28"), roof = C("b0563e"), hay = C("e2c870");
            SB(s.x, 0f, s.z, 22f, 0.3f, 16f, C("c8b896"), true);
            // Fence posts every 2.5 m from -10 to 10 give nine posts on each long side.
            for (float x = -10f; x <= 10f; x += 2.5f)
            {
                SB(s.x + x, 0.3f, s.z - 8f, 0.3f, 1.4f, 0.3f, woodD, true);
                SB(s.x + x, 0.3f, s.z + 8f, 0.3f, 1.4f, 0.3f, woodD, true);
            }
            SB(s.x, 1.3f, s.z - 8f, 20.5f, 0.15f, 0.15f, wood, true);
            SB(s.x, 1.3f, s.z + 8f, 20.5f, 0.15f, 0.15f, wood, true);
            // Four stalls 5 m apart, at offsets -7.5, -2.5, 2.5 and 7.5; each has a divider 2.4 m
            // to its -x side and a trough with hay at its back.
            for (int b = 0; b < 4; b++)
            {
                float bx = s.x - 7.5f + b * 5f;
                SB(bx - 2.4f, 0.3f, s.z + 4f, 0.2f, 2.6f, 6f, wood, true);
                SB(bx, 0.3f, s.z + 6.6f, 3f, 0.5f, 0.8f, woodD, true);
                SB(bx, 0.8f, s.z + 6.6f, 2.8f, 0.25f, 0.6f, hay, false);
            }
            // Four roof layers, each 2 m narrower and 2.1 m shallower, build a stepped gable.
            for (int k = 0; k < 4; k++) SB(s.x, 2.9f + k * 0.45f, s.z + 4f, 22f - k * 2f, 0.45f, 8.8f - k * 2.1f, roof, true);
        }

        // faíscas subindo pelo feixe da Torre Celestial quando o herói está por perto
        void UpdateTowerFx(Vector3 pp)
        {
            Vector3 t = TowerPos;
            // Distance is measured horizontally only, so height above or below the tower does not
            // matter; beyond 90 m the timer is not advanced.
            if ((new Vector2(pp.x - t.x, pp.z - t.z)).sqrMagnitude > 90f * 90f) return;
            towerFxT -= Time.deltaTime;
            if (towerFxT > 0f) return;
            // Resetting to 0.08 s gives about 12 sparks per second, each starting within 3 m of
            // the beam axis and between 2 and 32 m above the floor.
            towerFxT = 0.08f;
            using (NetSync.Local())
            {
                Vector2 o = Random.insideUnitCircle * 3f;
                Fx.Mote(new Vector3(t.x + o.x, 172f + Random.Range(0f, 30f), t.z + o.y), Vector3.up * Random.Range(2f, 5f),
                    Color.white, new Color(0.55f, 0.95f, 1f, 0f), Random.Range(0.08f, 0.16f), Random.Range(1.2f, 2.4f), -0.2f);
            }
        }
    }
}
