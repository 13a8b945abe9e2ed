using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado do mapa grande (mundo, outro reino, Reino dos Céus, instâncias), do destino marcado
    // e do minimapa; as dicas de passar o mouse e o histórico de vistas.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cores do mapa ----
        static readonly Color WaypointCol = new Color(1f, 0.84f, 0.3f);       // bandeira dourada do destino
        static readonly Color ShrineBlue = new Color(0.45f, 0.85f, 1f);       // santuários ativados
        static readonly Color QuestAreaGold = new Color(1f, 0.78f, 0.3f);     // área de caça de missão
        static readonly Color HeroGold = new Color(1f, 0.86f, 0.45f);         // Espada do Primeiro Herói

        const float MapFilterW = 336f;          // largura do painel de filtros aberto; também o raio final da busca do altar celeste (borda 367 − 31)
        const int TerrShrineBase = 1000;        // santuários cívicos dos territórios: índice a partir daqui

        // ---- pontos fixos do Reino dos Céus (chão em y = 170) ----
        static readonly Vector3 GameHallDoor = new Vector3(-16f, 170f, 16f);   // portal do Salão de Jogos, na praça
        static readonly Vector3 ColoCenter = new Vector3(165f, 170f, -55f);     // Coliseu (leste, fora da trilha)
        static readonly Vector3 TowerPos = new Vector3(150f, 170f, 120f);       // Torre Celestial (nordeste)

        // ---- mapa do mundo ----
        bool mapOtherRealm, mapSkyView, mapCompact, shrineTravel;
        List<MapRegion> mapRegions;
        Vector2 mapCenter, mapTargetCenter;
        bool mapDragging, mapDragMoved;
        Vector2 mapDragLast;
        float mapListScroll, mapFilterScroll;
        float mapWarmT;
        GUIStyle mapTipStyle;
        Vector3 waypoint;
        VoxelMapView vmBig, vmCompact;

        // ---- outro reino ----
        Vector2 orCenter, orTargetCenter, orDragLast;
        bool orDragging, orDragMoved;

        // ---- Reino dos Céus ----
        Texture2D skyMinimap;
        Vector2 skyCenter, skyTargetCenter, skyDragLast;
        bool skyDragging;
        bool skyMqTip;
        Vector2 skyMqPos;
        string skyMqTitle, skyMqSub;
        readonly Vector3[] skyMouseBuf = new Vector3[2];

        // ---- masmorra e raide ----
        Texture2D raidMap;
        Texture2D instBoundsOf;
        Rect instBounds;

        // ---- minimapa ----
        static int miniZoomIdx = -1;
        static readonly float[] MiniZooms = { 0.5f, 0.75f, 1f, 1.5f, 2f, 3f };

        // ---- contagem regressiva dos territórios em disputa ----
        string[] terrTimerText;
        int[] terrTimerSec;

        // Abre o mapa grande: no céu, o mapa de Himmelstor; senão o mundo em volta do herói.
        void OpenBigMap()
        {
            showMap = true;
            mapOtherRealm = false;
            shrineTravel = false;
            mapDragging = skyDragging = orDragging = false;
            mapHistory.Clear();
            mapSelected = -1;
            mapSkyView = inSky && skyMinimap != null;
            if (mapSkyView) { skyTargetZoom = skyZoom = 1f; skyTargetCenter = skyCenter = Vector2.zero; }
            Vector3 pp = player != null ? player.transform.position : Vector3.zero;
            mapCenter = mapTargetCenter = new Vector2(pp.x, pp.z);
            mapMpp = mapTargetMpp = 1.2f;
            Sfx.Play(Snd.Click, 0.5f, 1.1f, 0f);
        }

        // Guarda a vista atual para o botão direito voltar a ela.
        void PushMapView()
        {
            mapHistory.Push(new MapView { center = mapTargetCenter, mpp = mapTargetMpp });
        }

        // Botão direito: volta uma vista (céu → mundo, outro reino → este, zoom → anterior) ou fecha.
        void MapBack()
        {
            if (mapSkyView) { GoToWorldFromSky(); return; }
            if (mapOtherRealm) { CloseOtherRealmMap(); return; }
            if (mapHistory.Count > 0)
            {
                MapView v = mapHistory.Pop();
                mapTargetCenter = v.center;
                mapTargetMpp = v.mpp;
                mapSelected = -1;
                Sfx.Play(Snd.Click, 0.4f, 0.9f, 0f);
                return;
            }
            showMap = false;
            shrineTravel = false;
        }

        // Do mapa de Himmelstor desce para o mapa do mundo, em volta da Árvore Mãe.
        void GoToWorldFromSky()
        {
            mapSkyView = false;
            skyDragging = false;
            if (mapHistory.Count > 0)
            {
                MapView v = mapHistory.Pop();
                mapTargetCenter = v.center; mapTargetMpp = v.mpp;
            }
            else
            {
                mapTargetCenter = new Vector2(WorldGen.TreeCircle.x, WorldGen.TreeCircle.z);
                mapTargetMpp = 1.5f;
            }
            mapCenter = mapTargetCenter;
            mapMpp = mapTargetMpp * 1.6f;
            mapSelected = -1;
            Sfx.Play(Snd.Wind, 0.5f, 1.1f, 0f);
        }

        // Lista de regiões ao lado do mapa: o reino inteiro, as zonas (centro e tamanho pela
        // amostra do gerador), as cidades, as ilhas, Himmelstor e as ilhas de territórios.
        void BuildMapRegions()
        {
            mapRegions = new List<MapRegion>();
            if (gen == null) return;
            int half = WorldGen.Half;
            AddMapRegion(gen.realm == 0 ? "Draziland" : "Terras de Valhar", Zone.World, Vector3.zero, half * 2f, "o reino inteiro");
            if (gen.realm == 0) AddMapRegion("Himmelstor", Zone.Sky, new Vector3(0f, 170f, 0f), 600f, "o Reino dos Céus, acima da Árvore Mãe");

            // zonas: amostra grossa do mapa
            const int N = 48;
            float step = half * 2f / N;
            var sum = new Dictionary<Zone, Vector2>();
            var cnt = new Dictionary<Zone, int>();
            var lo = new Dictionary<Zone, Vector2>();
            var hi = new Dictionary<Zone, Vector2>();
            for (int iz = 0; iz < N; iz++)
                for (int ix = 0; ix < N; ix++)
                {
                    float x = -half + (ix + 0.5f) * step, z = -half + (iz + 0.5f) * step;
                    Zone zn = gen.ZoneAt(x, z);
                    if (zn == Zone.Ocean) continue;
                    var p = new Vector2(x, z);
                    if (!cnt.ContainsKey(zn)) { cnt[zn] = 0; sum[zn] = Vector2.zero; lo[zn] = p; hi[zn] = p; }
                    cnt[zn]++; sum[zn] += p; lo[zn] = Vector2.Min(lo[zn], p); hi[zn] = Vector2.Max(hi[zn], p);
                }
            foreach (var kv in cnt)
            {
                if (kv.Value < 2) continue;
                Vector2 c = sum[kv.Key] / kv.Value;
                Vector2 ext = hi[kv.Key] - lo[kv.Key] + Vector2.one * step;
                AddMapRegion(Zones.Name(kv.Key), kv.Key, new Vector3(c.x, 0f, c.y), Mathf.Max(ext.x, ext.y));
            }

            if (gen.realm == 0)
            {
                (string, Vector2)[] cities =
                {
                    ("Cidade Élfica", WorldGen.CityElfica), ("Porto Leste", WorldGen.CityPortoLeste),
                    ("Cidade do Pântano", WorldGen.CityPantano), ("Cidade das Dunas", WorldGen.CityDunas),
                    ("Cidade dos Picos", WorldGen.CityPicos), ("Porto Oeste", WorldGen.CityPortoOeste),
                };
                foreach (var (name, at) in cities)
                {
                    Vector3 w = WorldGen.ToWorld3(at);
                    AddMapRegion(name, gen.ZoneAt(w.x, w.z), w, 320f, "cidade");
                }
                foreach (Island isle in WorldGen.Islands)
                    if (isle.terr < 0 && (isle.big || !string.IsNullOrEmpty(isle.name)))
                        AddMapRegion(string.IsNullOrEmpty(isle.name) ? "Ilha: " + Zones.Name(isle.zone) : isle.name, isle.zone, WorldGen.ToWorld3(isle.c), isle.r * 2f, "ilha");
                AddTerritoryMapRegions();
            }
        }

        // Dica do mapa do mundo para um ponto do mundo (raio em pixels na tela).
        void MapHover(Vector3 w, float rad, string title, string sub, Color col)
        {
            Rect r = new Rect(380f + CorruptDonutOuter, CorruptDonutOuter, Gui.W - 380f - EgAnimR, Gui.H - 120f);
            float vw = r.width * mapMpp, vh = r.height * mapMpp;
            Vector2 s = MapToScreen(r, mapCenter.x - vw * 0.5f, mapCenter.y - vh * 0.5f, vw, vh, w);
            if (!r.Contains(s)) return;
            mapTips.Add(new MapTip { pos = s, rad = rad, title = title, sub = sub, col = col });
        }

        static bool InMapView(Vector3 p, float x0, float z0, float vw, float vh)
            => p.x >= x0 && p.x <= x0 + vw && p.z >= z0 && p.z <= z0 + vh;

        // nível mostrado na marca de uma masmorra aberta (o mínimo da região)
        static int OpenLevel(Zone z) => Zones.Min(z);

        // baú do mundo já aberto? (conjunto refeito quando a lista do save muda)
        bool ChestOpened(int key)
        {
            if (Save == null || Save.chests == null) return false;
            if (openedChestCount != Save.chests.Count)
            {
                openedChestSet.Clear();
                foreach (int c in Save.chests) openedChestSet.Add(c);
                openedChestCount = Save.chests.Count;
            }
            return openedChestSet.Contains(key);
        }

        // ---- Reino dos Céus: 1 pixel da textura = 1 m, centrada na origem ----
        static Vector2 SkyWorldToScreen(Rect r, float vx0, float vz0, float view, Vector3 w)
            => new Vector2(r.x + (w.x - vx0) / view * r.width, r.y + (1f - (w.z - vz0) / view) * r.height);

        static Vector2 SkyMouseToWorldXZ(Vector2 m, Rect r, float vx0, float vz0, float view)
            => new Vector2(vx0 + (m.x - r.x) / r.width * view, vz0 + (1f - (m.y - r.y) / r.height) * view);

        // a moldura e a janela do mapa de Himmelstor (as mesmas de DrawSkyMap)
        bool SkyView(out Rect r, out float vx0, out float vz0, out float view)
        {
            float mapSize = Mathf.Min(Gui.H - 140, 880);
            r = new Rect(Gui.W / 2 - mapSize / 2, 64, mapSize, mapSize);
            view = skyMinimap != null ? skyMinimap.width / Mathf.Max(0.01f, skyZoom) : 1f;
            vx0 = skyCenter.x - view / 2; vz0 = skyCenter.y - view / 2;
            return skyMinimap != null;
        }

        // [0] o herói, [1] o ponto do céu sob o mouse
        Vector3[] skyMouseWorld
        {
            get
            {
                if (player == null || Event.current == null || !SkyView(out Rect r, out float vx0, out float vz0, out float view)) return null;
                Vector2 w = SkyMouseToWorldXZ(Event.current.mousePosition, r, vx0, vz0, view);
                skyMouseBuf[0] = player.transform.position;
                skyMouseBuf[1] = new Vector3(w.x, 170f, w.y);
                return skyMouseBuf;
            }
        }

        // Dica do mapa de Himmelstor para um ponto do céu.
        void SkyTip(Vector3 w, float rad, string title, string sub, Color col)
        {
            if (!SkyView(out Rect r, out float vx0, out float vz0, out float view)) return;
            Vector2 s = SkyWorldToScreen(r, vx0, vz0, view, w);
            if (!r.Contains(s)) return;
            mapTips.Add(new MapTip { pos = s, rad = rad, title = title, sub = sub, col = col });
        }
    }
}
