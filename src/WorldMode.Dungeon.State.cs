using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Estado das masmorras (normais, heroicas e abertas): o campo do andar, o chefe, a
    // dificuldade da instância e os salões que acordam quando o herói chega.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- alturas: cada andar desce 90 u a partir daqui ----
        const float DungeonY = -420f;
        const float HeroDungeonY = -700f;   // as heroicas ficam mais abaixo (não se cruzam com as normais)
        const int SkyLotPrice = 20000;      // terreno no céu (também base das sementes das masmorras)

        // ---- o andar ----
        bool[] dFloor;                      // célula de piso (grade GridN x GridN)
        float[] dCeil;                      // altura do teto sobre cada célula
        bool dHero;                         // andar heroico (grade maior, salões x1,5)
        GameObject dungeonUpper;            // teto e pendurados (somem com a câmera alta)
        Texture2D dungeonMap;
        PendingBoss dPendingBoss;           // o chefe ainda não acordado
        bool summonCut;                     // o corte em curso é uma invocação (o teto fica)
        bool consuming;                     // comendo/bebendo (trava as ações)

        // ---- chefe e fim ----
        Fighter dungeonBoss;
        int bossPhase;
        bool bossAnnounced;
        List<MonsterDef> dungeonBossDefs;   // reforços das fases do chefe
        int dungeonBossLvl;
        Vector3 dungeonBossRoom;
        bool dungeonCleared, dungeonChestOpen;
        Vector3 dungeonExitReturn;          // onde o herói sai ao deixar a instância
        bool hasDungeonCheckpoint;
        Vector3 dungeonCheckpoint;
        float instExtraT;

        // ---- dificuldade ----
        static readonly Color HeroCol = new Color(1f, 0.48f, 0.23f);
        static readonly Color NormCol = new Color(0.55f, 0.85f, 1f);
        float diffAskT;                     // quando pedimos a dificuldade ao líder
        Action<int> diffAskGo;              // o que roda quando a escolha do líder chegar

        /// <summary>Níveis a mais dos monstros numa instância heroica.</summary>
        int HeroLvAdd => InstHeroic ? 4 : 0;

        void ResetInstDiff()
        {
            instDiff = 0; dHero = false;
            diffAskKey = -1; diffAskGo = null;
        }

        /// <summary>Quantidade escalada pelo tamanho do grupo (+35% por membro além do primeiro).</summary>
        int InstCount(int n)
        {
            int members = 1 + (InParty ? PartyOthers().Count : 0);
            return Mathf.RoundToInt(n * (1f + 0.35f * (members - 1)));
        }

        /// <summary>Heroico: 5x a vida, bem mais dano e chefes maiores.</summary>
        void ApplyInstDiff(Fighter f, bool boss, bool bigger)
        {
            if (f == null || !InstHeroic) return;
            f.maxHp *= 5f; f.hp = f.maxHp;
            f.damageMult *= boss ? 1.6f : 1.5f;
            if (bigger) { f.transform.localScale *= 1.25f; f.bodyRadius *= 1.25f; }
        }

        /// <summary>Grau de um drop heroico: nunca abaixo de Épico, às vezes um grau acima.</summary>
        Rarity HeroRarity(int level, bool boss, bool dungeon)
        {
            Rarity r = ItemGen.RollRarity(rng, level, boss, dungeon, true);
            if (r < Rarity.Epic) r = Rarity.Epic;
            if (r < Rarity.Celestial && rng.NextDouble() < 0.15) r++;
            return r;
        }

        // etiqueta NORMAL / HEROICO no canto do mapa da instância
        void DrawInstDiffTag(Rect r)
        {
            if (inOpen || inCorruption || inHome || inArenaPvp || inOpening) return;
            Color c = InstHeroic ? HeroCol : NormCol;
            var tag = new Rect(r.xMax - 104f, r.y + 6f, 96f, 24f);
            Gui.RoundRect(tag, new Color(c.r * 0.3f, c.g * 0.3f, c.b * 0.3f, 0.85f), 8f);
            Gui.RoundFrame(tag, c, 1.5f, 8f);
            Gui.Text(tag, InstDiffName.ToUpperInvariant(), 13, c, TextAnchor.MiddleCenter, 1);
        }

        // Salões e chefe acordam quando o dono chega perto; nas heroicas, os elites curam e fortalecem o grupo.
        void UpdateInstExtras()
        {
            if (!inDungeon || inRaid || inCorruption || inHome || inArenaPvp || inOpening || player == null || dungeonRoot == null) return;
            if (!DungeonOwnerIsMe) return;
            Vector3 pp = player.transform.position;
            for (int i = dPending.Count - 1; i >= 0; i--)
            {
                PendingRoom room = dPending[i];
                if (Combat.Flat(room.c - pp).magnitude > room.r + 30f) continue;
                dPending.RemoveAt(i);
                foreach (var (def, lvl, pos) in room.mobs) SpawnDungeonMonster(def, lvl, pos, false);
            }
            if (dPendingBoss != null && Combat.Flat(dPendingBoss.pos - pp).magnitude < dPendingBoss.r + 20f)
            {
                PendingBoss pb = dPendingBoss;
                dPendingBoss = null;
                dungeonBoss = SpawnDungeonMonster(pb.def, pb.lvl, pb.pos, true);
                foreach (var (def, lvl, pos) in pb.adds) SpawnDungeonMonster(def, lvl, pos, false);
            }
            if (!InstHeroic) return;
            instExtraT -= Time.deltaTime;
            if (instExtraT > 0f) return;
            instExtraT = 4f;
            foreach (Fighter e in dungeonMonsters)
            {
                if (e == null || !e.IsAlive || e.monsterDef == null || !e.monsterDef.dungeonElite || e.isBoss) continue;
                if (Combat.Flat(e.transform.position - pp).magnitude > 40f) continue;
                bool healed = false;
                foreach (Fighter m in dungeonMonsters)
                {
                    if (m == null || !m.IsAlive || m == e || m.hp >= m.maxHp) continue;
                    if (Combat.Flat(m.transform.position - e.transform.position).magnitude > 9f) continue;
                    m.hp = Mathf.Min(m.maxHp, m.hp + m.maxHp * 0.04f);
                    healed = true;
                }
                if (healed) Fx.Ring(e.transform.position, 0.5f, new Color(0.5f, 1f, 0.6f), 24, 9f, 0.1f, 0.2f, 0.5f);
            }
        }

        // outras chamadas da instância do grupo: 2 = o líder saiu (todos saem juntos)
        void OnInstCall(uint from, byte act, int idx, int depth, System.IO.BinaryReader r)
        {
            if (act != 2 || !inDungeon || inRaid || from != dungeonOwner || idx != dungeonIndex) return;
            AddChat("Grupo", "O líder saiu da masmorra — o grupo volta junto.", PartyCol);
            StartRift(() => { if (inDungeon && !inRaid) LeaveDungeon(true); }, 1);
        }

        // portal da entrada (andar 0): sai da masmorra; o líder leva o grupo junto
        void ExitDungeon()
        {
            if (!inDungeon) return;
            if (WorldNet.Online && WorldNet.I != null && DungeonOwnerIsMe && InParty)
            {
                int idx = dungeonIndex, depth = dungeonDepth;
                foreach (uint id in PartyOthers())
                    WorldNet.I.SendRelay(id, Pack((byte)MsgType.Dungeon, w => { w.Write((byte)2); w.Write(idx); w.Write((byte)depth); }));
            }
            StartRift(() => { if (inDungeon) LeaveDungeon(true); }, 1);
        }

        // portal de volta nos andares fundos: sobe direto à superfície
        void DescendDungeon()
        {
            if (!inDungeon) return;
            StartRift(() => { if (inDungeon) LeaveDungeon(true); }, 1);
        }

        // ---- masmorras abertas ----
        // portões das masmorras abertas no mundo
        void BuildOpenEntrances()
        {
            for (int i = 0; i < gen.openEntrances.Count; i++)
            {
                int idx = i;
                Vector3 ep = gen.openEntrances[i];
                Zone z = gen.openZones[i];
                Color c = WorldGen.OpenColor(z);
                BuildDungeonPortalFx(WorldGen.OpenDoor(ep, z), c);
                BuildEntranceCrown(ep, z, true, c);
                interactables.Add(new Interactable
                {
                    pos = WorldGen.OpenDoor(ep, z) + new Vector3(0f, 0.5f, 0.4f), radius = GalHoldY,
                    prompt = "Entrar: " + WorldGen.OpenName(z) + " (masmorra aberta · " + Zones.LevelText(z) + ")",
                    available = () => !inDungeon,
                    use = () => StartRift(() => { if (!inDungeon) EnterOpenDungeon(idx); }, 1)
                });
            }
        }

        // a paleta da caverna puxada para a cor da masmorra aberta
        static CaveKit.Pal OpenThemePal(Zone z, CaveKit.Pal pal)
        {
            Color oc = WorldGen.OpenColor(z);
            pal.accent = Color.Lerp(pal.accent, oc, 0.6f);
            pal.torch = Color.Lerp(pal.torch, oc, 0.4f);
            pal.glowA = Color.Lerp(pal.glowA, oc, 0.5f);
            pal.crystalCore = Color.Lerp(pal.crystalCore, oc, 0.3f);
            return pal;
        }

        /// <summary>Há piso em toda a vizinhança de raio r (células) em volta de p.</summary>
        bool CanDrop(Vector3 p, int r)
        {
            if (dFloor == null) return false;
            Vector2Int c = WorldCell(p);
            for (int dz = -r; dz <= r; dz++)
                for (int dx = -r; dx <= r; dx++)
                {
                    int x = c.x + dx, z = c.y + dz;
                    if (x < 0 || z < 0 || x >= GridN || z >= GridN || !dFloor[GI(x, z)]) return false;
                }
            return true;
        }

        // Enfeites da masmorra aberta: estandartes na cor dela nos corredores e o anel do santuário.
        void BuildOpenTheme(CaveKit.Sink sink, CaveKit.Pal pal, List<Vector2Int> points, List<KeyValuePair<Vector2Int, Vector2Int>> links,
                            Dictionary<Vector2Int, Vector3> pos, Dictionary<Vector2Int, float> rad, Vector2Int last, float floorY, float phase)
        {
            Color oc = WorldGen.OpenColor(dungeonZone), pole = Color.Lerp(pal.wall2, Color.black, 0.3f);
            foreach (var l in links)
            {
                Vector3 a = pos[l.Key], b = pos[l.Value];
                Vector3 dir = Combat.Flat(b - a);
                if (dir.sqrMagnitude < 1f) continue;
                Vector3 side = new Vector3(dir.z, 0f, -dir.x).normalized;
                Vector3 m = (a + b) * 0.5f;
                foreach (float s in new[] { -1f, 1f })
                {
                    Vector3 p = m + side * s * 4.5f;
                    if (!CanDrop(p, 1)) continue;
                    sink.Post(p.x, p.z, 0.18f, 0.18f, floorY, floorY + 4.2f, pole);
                    sink.Post(p.x + side.x * 0.3f * s, p.z + side.z * 0.3f * s, 0.05f, 0.5f, floorY + 2.2f, floorY + 4f, oc);
                    sink.Glow(new Vector3(p.x, floorY + 4.4f, p.z), CaveKit.A(oc, 0.8f), 0.5f, 0, 0f, phase + s);
                }
            }
            Vector3 c = pos[last];
            float rr = rad[last] * 0.55f;
            for (int i = 0; i < 8; i++)
            {
                float ang = i / 8f * Mathf.PI * 2f + phase;
                Vector3 p = c + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * rr;
                if (!CanDrop(p, 1)) continue;
                sink.Post(p.x, p.z, 0.5f, 0.5f, floorY, floorY + 5f, pal.wall);
                sink.Post(p.x, p.z, 0.3f, 0.3f, floorY + 5f, floorY + 5.6f, oc, true);
            }
        }

        // Monstros da zona nos salões (acordam com o grupo); no santuário, elites e um baú.
        void FillOpenDungeon(System.Random rng, List<Vector2Int> points, Dictionary<Vector2Int, Vector3> pos, Dictionary<Vector2Int, float> rad,
                             Vector2Int last, float floorY)
        {
            var pool = new List<MonsterDef>();
            foreach (var md in MonsterDefs.ForZone(dungeonZone))
                if (md != null && !md.boss && !md.dummy && !md.raid && md.dmg > 0f) pool.Add(md);
            if (pool.Count == 0) return;
            int lo = Mathf.Max(1, Zones.Min(dungeonZone)), hi = Mathf.Max(lo, Zones.Max(dungeonZone));
            foreach (var cp in points)
            {
                if (cp == points[0]) continue;
                Vector3 q = pos[cp];
                Vector3 cpos = new Vector3(q.x, floorY, q.z);
                var room = new PendingRoom { c = cpos, r = rad[cp] };
                bool sanctum = cp == last;
                int n = InstCount(sanctum ? 6 : 4 + rng.Next(4));
                for (int k = 0; k < n; k++)
                {
                    float a = (float)rng.NextDouble() * Mathf.PI * 2f;
                    Vector3 w = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (float)rng.NextDouble() * rad[cp] * 0.45f;
                    MonsterDef d = pool[rng.Next(pool.Count)];
                    if (sanctum) d = MonsterDefs.Get(MonsterDefs.DungeonElite(d.id));
                    room.mobs.Add((d, sanctum ? hi + 1 : lo + rng.Next(hi - lo + 1), cpos + w));
                }
                dPending.Add(room);
                if (sanctum) MakeSmallChest(cpos + new Vector3(0f, 0f, 4f), hi + 1);
                else if (rng.NextDouble() < 0.25) MakeSmallChest(cpos + new Vector3((float)rng.NextDouble() * 6f - 3f, 0f, (float)rng.NextDouble() * 6f - 3f), hi);
            }
            Vector3 e = pos[last];
            MakeDungeonPortal(new Vector3(e.x, floorY, e.z - 6f), WorldGen.OpenColor(dungeonZone), "Voltar à superfície",
                () => StartRift(() => { if (inDungeon) LeaveDungeon(true); }, 1), null);
        }
    }
}
