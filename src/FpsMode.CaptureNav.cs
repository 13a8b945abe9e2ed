/*
 * Handles the map-side systems of the shooter mode: pickups and their pads, the domination
 * crystal, a navigation graph, the minimap and map atmosphere. ApplyPickup changes a soldier's
 * stats, and PickupFx and PickedToast give the matching feedback. BuildWeaponPad builds a pad
 * whose rune ring UpdatePadTimer turns into a respawn clock. UpdateCapture moves the shared
 * domCap/domOwner state that DomColor and UpdateDomVisual read, after BuildDomVisual has created
 * the ring and crystal. BuildNav samples the map into nodes and links that NearestNode and
 * FindPath then search, and BuildMinimap raycasts the same geometry into a texture.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Collections;
using Unity.Netcode.Transports.UTP;
using Newtonsoft.Json;

namespace SelvaNex
{
public partial class FpsMode : MonoBehaviour, IHallMode
{
    // ---------------------------------------------------------------
    //  Itens do mapa: armas caem, vida, colete, munição e granada
    void ApplyPickup(Soldier s, Pickup p)
    {
        // Any kind other than 0, 1, 2 and 4 falls to the default branch and gives a grenade of
        // type 2.
        switch (p.kind)
        {
            // Health and armour add 50 and cap at 100, so 70 hp becomes Min(100, 120) = 100.
            case 0: s.hp = Mathf.Min(100, s.hp + 50); break;
            case 1: s.armor = Mathf.Min(100, s.armor + 50); break;
            case 2:
                // Ammo only raises each reserve up to the weapon's default and never lowers a
                // larger stock.
                for (int i = 0; i < WeaponCount; i++) s.reserve[i] = Mathf.Max(s.reserve[i], W(i).reserve);
                // Outside game mode 2 the ammo box also adds one grenade to the selected slot,
                // capped at two.
                if (game != 2) s.gren[s.grenSel] = Mathf.Min(2, s.gren[s.grenSel] + 1);
                break;
            case 4:
                {
                    // Picking up a weapon already owned still refills its magazine and tops up its
                    // reserve.
                    int w = p.weapon;
                    bool owned = s.owned[w];
                    s.owned[w] = true;
                    WDef d = W(w);
                    s.mag[w] = d.mag;
                    s.reserve[w] = Mathf.Max(s.reserve[w], d.reserve);
                    // The auto-switch happens only for a newly gained weapon on a live, non-puppet
                    // soldier who is not mid-melee or mid-throw, so an action in progress is not
                    // cut off.
                    if (!owned && !s.puppet && s.alive && s.meleeT < 0f && s.throwT < 0f)
                        SwitchTo(s, w);
                    break;
                }
            default:
                // Selecting slot 2 right away makes the next throw use the grenade just picked up.
                s.gren[2] = Mathf.Min(2, s.gren[2] + 1); s.grenSel = 2;
                break;
        }
    }

    /// <summary>
    /// back is true when the item reappears, which gets a smaller, slower burst and quieter sound
    /// than a pickup.
    /// </summary>
    void PickupFx(Pickup p, bool back)
    {
        Color c = PickColor(p);
        Fx.Burst(p.p + Vector3.up * 0.9f, c, back ? 10 : 18, back ? 3f : 5f, 0.1f, 0.6f, back ? -2f : 4f);
        // Sound plays only when the local player is within 20 m of the item.
        if (me != null && Vector3.Distance(me.pos, p.p) < 20f)
            Sfx.Play(back ? Snd.Arm : p.kind == 0 ? Snd.Pickup : p.kind == 4 ? Snd.WeaponPickup : Snd.Ammo,
                back ? 0.2f : 0.5f, 1.1f, 0.06f);
        // Only power weapons announce their return in the feed.
        if (p.kind == 4 && back && W(p.weapon).power && me != null)
            AddFeedText(W(p.weapon).name + " voltou ao pedestal");
    }

    void PickedToast(Pickup p)
    {
        // Local banner naming the item, with an extra chime for weapons.
        Toast("+ " + PickName(p).ToUpperInvariant(), PickColor(p), 1.3f);
        if (p.kind == 4) Sfx.Play(Snd.LevelUp, 0.35f, 1.4f);
    }

    // ---------------------------------------------------------------
    //  Pedestal de arma e o círculo de respawn
    void BuildWeaponPad(Pickup p)
    {
        // Power weapons get a wider pad (radius 1.05 instead of 0.8) and extra columns.
        WDef wd = W(p.weapon);
        Color g = wd.glow;
        bool boss = wd.power;
        WorldGen.MB m = new WorldGen.MB();
        Color stone = H("4a4458"), slab = H("5f586e"), gold = H("d9b45a");
        float r = boss ? 1.05f : 0.8f;
        // Three long boxes turned 60° apart overlap into a six-sided slab.
        for (int i = 0; i < 3; i++)                                  // laje chanfrada
            FBoxR(m, new Vector3(0f, 0.10f, 0f), new Vector3(r * 2f, 0.20f, r * 1.16f),
                  Quaternion.Euler(0f, i * 60f, 0f), stone);
        for (int i = 0; i < 3; i++)                                  // camada superior
            FBoxR(m, new Vector3(0f, 0.24f, 0f), new Vector3(r * 1.7f, 0.10f, r * 0.98f),
                  Quaternion.Euler(0f, i * 60f + 30f, 0f), slab);
        // Six thin glowing strips sit on the edges of the upper layer, offset 30° to line up with
        // it.
        for (int i = 0; i < 6; i++)
        {
            Quaternion q = Quaternion.Euler(0f, i * 60f + 30f, 0f);
            FBoxR(m, q * new Vector3(0f, 0.21f, r * 0.98f), new Vector3(0.24f, 0.05f, 0.03f), q, g, true);
        }
        if (boss)
        {
            FBox(m, new Vector3(0f, 0.6f, 0f), new Vector3(0.6f, 0.7f, 0.6f), slab);
            FBox(m, new Vector3(0f, 0.98f, 0f), new Vector3(0.9f, 0.08f, 0.9f), gold);
            FBox(m, new Vector3(0f, 1.03f, 0f), new Vector3(0.66f, 0.04f, 0.66f), g, true);
            // Four pillars at 45°, 135°, 225° and 315° each carry a gold cap and a glowing
            // crystal.
            for (int i = 0; i < 4; i++)
            {
                Vector3 o = Quaternion.Euler(0f, i * 90f + 45f, 0f) * new Vector3(0f, 0f, r * 0.95f);
                FBox(m, o + new Vector3(0f, 0.9f, 0f), new Vector3(0.16f, 1.4f, 0.16f), slab);
                FBox(m, o + new Vector3(0f, 1.65f, 0f), new Vector3(0.22f, 0.08f, 0.22f), gold);
                FBoxR(m, o + new Vector3(0f, 1.86f, 0f), new Vector3(0.14f, 0.30f, 0.14f), Quaternion.Euler(0f, 45f, 0f), g, true);
            }
        }
        else
        {
            FBox(m, new Vector3(0f, 0.32f, 0f), new Vector3(0.5f, 0.06f, 0.5f), g, true);
        }
        p.vis = MakePart(mapRoot, "PedestalArma", Vector3.zero, m, true);
        p.vis.position = p.p;
        // anel completo de 12 pequenas brasas que apagam em sentido horário
        p.seg = new Transform[MaxSoldiers];
        for (int i = 0; i < MaxSoldiers; i++)
        {
            Quaternion q = Quaternion.Euler(0f, i * 30f, 0f);
            var go = VoxelFactory.Cube(p.vis, q * new Vector3(0f, 0.31f, r * 0.72f), new Vector3(0.12f, 0.03f, 0.06f), g, true, false, false, "Runa");
            go.transform.localRotation = q;
            p.seg[i] = go.transform;
        }
        p.item = VoxelFactory.Pivot(p.vis, Vector3.up * 1.2f, "Arma");
        Transform wm = VoxelFactory.Pivot(p.item, new Vector3(0f, 0f, wd.kind == WKind.Melee ? -0.30f : -0.18f), "Modelo");
        wm.localScale = Vector3.one * (wd.kind == WKind.Melee ? 1.5f : 1.9f);
        BuildWeaponMesh(wm, p.weapon, false, null);
        // All colliders are removed so the decorative pad adds no physics to the map.
        foreach (Collider c in p.vis.GetComponentsInChildren<Collider>(true)) Destroy(c);
        // In game mode 2 the pad is built but hidden.
        if (game == 2) p.vis.gameObject.SetActive(false);
    }

    void UpdatePadTimer(Pickup p)
    {
        if (p.seg == null) return;
        // While the item is down the lit count is the elapsed share of the respawn time: with
        // p.back at half of RespawnOf(p), half the segments (rounded down) are lit, and the clamp
        // keeps at most 11 lit until p.up.
        int on = p.up ? MaxSoldiers
            : Mathf.Clamp(Mathf.FloorToInt((1f - Mathf.Clamp01(p.back / RespawnOf(p))) * MaxSoldiers), 0, 11);
        // segOn caches the last count so the scales are only rewritten when it changes.
        if (on == p.segOn) return;
        p.segOn = on;
        for (int i = 0; i < p.seg.Length; i++)
            if (p.seg[i] != null) p.seg[i].localScale = i < on ? new Vector3(0.12f, 0.03f, 0.06f) : new Vector3(0.05f, 0.012f, 0.03f);
    }

    // ---------------------------------------------------------------
    //  Domínio: círculo, cristal e contagem por time
    void ResetCapture()
    {
        // domCap runs from -1 (held by team 0) through 0 (neutral) to +1 (held by team 1);
        // domOwner -1 means nobody.
        domCap = 0f; domOwner = -1; domTick = 0f;
    }

    void BuildDomVisual()
    {
        // The domination visuals exist only in game mode 3.
        if (game != 3)
        {
            return;
        }
        // no chão: anel rúnico e o cristal sobre o centro do círculo
        WorldGen.MB d = new WorldGen.MB();
        {
            int segs = 24;   // 24 segmentos × 15° = 360°
            for (int i = 0; i < segs; i++)
            {
                // Each segment sits on a circle of radius domR and is turned to follow it.
                float a = i * Mathf.PI * 2f / segs;
                FBoxR(d, new Vector3(Mathf.Cos(a) * domR, 0.04f, Mathf.Sin(a) * domR), new Vector3(0.5f, 0.06f, 0.18f), Quaternion.Euler(0f, -a * Mathf.Rad2Deg, 0f), H(""), true);
            }
        }
        domVis = MakePart(mapRoot, "Dominio", Vector3.zero, d, shadows: false);
        domVis.position = domPos + Vector3.up * 0.03f;
        WorldGen.MB c = new WorldGen.MB();
        FBoxR(c, Vector3.zero, new Vector3(0.6f, 1.4f, 0.6f), Quaternion.Euler(0f, 45f, 0f), Color.white, true);
        FBoxR(c, new Vector3(0f, 0.9f, 0f), new Vector3(0.3f, 0.5f, 0.3f), Quaternion.Euler(0f, 45f, 0f), Color.white, true);
        domCrystal = MakePart(mapRoot, "CristalDominio", Vector3.zero, c, shadows: false);
        domCrystal.position = domPos + Vector3.up * RespawnDelay;
    }

    /// <summary>Quem captura vai do neutro ao dono: o cristal vira o time (branco se ninguém).</summary>
    Color DomColor => domOwner < 0
        ? Color.Lerp(Color.white, domCap < 0f ? TeamColors[0] : TeamColors[1], Mathf.Abs(domCap))
        : TeamColors[domOwner];

    /// <summary>
    /// Does nothing until BuildDomVisual has made the crystal.
    /// </summary>
    void UpdateDomVisual(float dt)
    {
        if (domCrystal == null)
        {
            return;
        }
        // The crystal bobs ±0.2 around its base height and spins at 60°/s.
        domCrystal.position = domPos + Vector3.up * (RespawnDelay + Mathf.Sin(Time.time * 1.6f) * 0.2f);
        domCrystal.Rotate(0f, 60f * dt, 0f);
        Color col = DomColor;
        // The chance dt*10 spawns on average about ten sparks per second, regardless of frame
        // rate, while dt stays under 0.1.
        if (Random.value < dt * 10f)
        {
            float a = Random.value * Mathf.PI * 2f;
            Fx.Mote(domPos + new Vector3(Mathf.Cos(a) * domR, 0.1f, Mathf.Sin(a) * domR),
                Vector3.up * 2f, Color.white, col, 0.1f, 0.9f, 0f);   // faíscas sobem do anel
        }
        if (domVis != null)
        {
            domVis.Rotate(0f, 8f * dt, 0f);
        }
        // The ring and crystal are recoloured every frame, so they follow DomColor while a capture
        // is in progress.
        TintPart(domCrystal, col);
        TintPart(domVis, col);
    }

    void TintPart(Transform t, Color c)
    {
        if (t == null)
        {
            return;
        }
        // One property block is created lazily and reused for every renderer.
        if (tintMpb == null)
        {
            tintMpb = new MaterialPropertyBlock();
        }
        // Setting both _Color and _BaseColor covers shaders that use either name for their main
        // colour.
        tintMpb.SetColor("_Color", c);
        tintMpb.SetColor("_BaseColor", c);
        foreach (var mr in t.GetComponentsInChildren<MeshRenderer>())
        {
            mr.SetPropertyBlock(tintMpb);
        }
    }

    void UpdateCapture(float dt)
    {
        // Capture only runs in mode 3 while play is allowed.
        if (game != 3 || !CanPlay)
        {
            return;
        }
        // d counts team 0 and c counts team 1 inside a cylinder of radius domR, 3 m up or down;
        // dead soldiers are skipped.
        int d = 0, c = 0;
        foreach (var s in soldiers)
        {
            if (!s.alive)
            {
                continue;
            }
            Vector3 o = s.pos - domPos;
            if (Mathf.Abs(o.y) > 3f || o.x * o.x + o.z * o.z > domR * domR)
            {
                continue;
            }
            if (s.team == 0)
            {
                d++;
            }
            else if (s.team == 1)
            {
                c++;
            }
        }
        // Capture speed is 0.18 plus 0.07 per player, counting at most three: two players move
        // 0.32 per second, so a neutral point takes about 3.1 s to take.
        if (d > 0 && c == 0)
        {
            domCap = Mathf.MoveTowards(domCap, -1f, dt * (0.18f + 0.07f * Mathf.Min(d, 3)));
        }
        else if (c > 0 && d == 0)
        {
            domCap = Mathf.MoveTowards(domCap, 1f, dt * (0.18f + 0.07f * Mathf.Min(c, 3)));
        }
        else if (d == 0 && c == 0 && domOwner < 0)
        {
            domCap = Mathf.MoveTowards(domCap, 0f, dt * 0.08f);    // lento decaimento de volta ao neutro
        }
        int before = domOwner;
        // Ownership flips only near ±1; the 0.999 threshold lets it register although MoveTowards
        // may stop just short.
        if (domCap <= -0.999f)
        {
            domOwner = 0;
        }
        else if (domCap >= 0.999f)
        {
            domOwner = 1;
        }
        else if (domOwner == 0 && domCap > 0f)
        {
            domOwner = -1;
        }
        else if (domOwner == 1 && domCap < 0f)
        {
            domOwner = -1;
        }
        // Only a new capture triggers the network message, effects and a 150-point reward for
        // owners standing within about 1.1 × domR.
        if (before != domOwner && domOwner >= 0)
        {
            NetSendDom(true);
            DomCapturedFx(domOwner);
            foreach (var s in soldiers)
            {
                if (s.alive && s.team == domOwner && (s.pos - domPos).sqrMagnitude < domR * domR * 1.2f)
                {
                    AddScore(s, 150);
                }
            }
        }
        // controle soma ao placar dos times (como o placar do deathmatch)
        domTick += dt;
        // Subtracting one instead of zeroing keeps the leftover time, so the owner earns exactly
        // one team point per second.
        if (domTick >= 1f)
        {
            --domTick;
            if (domOwner >= 0)
            {
                teamScore[domOwner]++;
            }
        }
    }

    void DomCapturedFx(int team)
    {
        var c = TeamColors[team];
        Fx.Burst(domPos + Vector3.up * 3f, c, 40, 10f, 0.15f, 0.9f, 2f);
        Fx.Ring(domPos, domR, c, 32, 8f, 0.2f, 0.3f);
        Sfx.Play(Snd.Rune, 0.6f, 1f, 0f);
        // The banner text depends on whether the local player is on the capturing team.
        bool mine = me != null && me.team == team;
        Toast(mine ? "O CRISTAL É NOSSO!" : "PERDEMOS O CRISTAL!", c, 2f);
    }

    // ---------------------------------------------------------------
    //  Malha de navegação sobre o mapa
    void BuildNav()
    {
        // Rebuilds the whole graph; node indices are only valid until the next call.
        nodes.Clear();
        Vector3 mn = mapMin, mx = mapMax;
        float top = mx.y + 2f;

        // 1) nós: onde dá para pisar e há céu suficiente
        Dictionary<long, List<int>> grid = new Dictionary<long, List<int>>();
        for (float x = mn.x + 1f; x < mx.x - 0.5f; x += NavStep)
        {
            for (float z = mn.z + 1f; z < mx.z - 0.5f; z += NavStep)
            {
                float gy = top;
                List<int> here = new List<int>();
                // Each column is scanned down up to four times, restarting 0.3 m under every hit,
                // so floors beneath bridges and overhangs also get nodes.
                for (int pass = 0; pass < 4; pass++)
                {
                    if (!MapRay(new Vector3(x, gy, z), Vector3.down, gy - killY, out var hit))
                        break;
                    Vector3 p = hit.point;
                    gy = p.y - 0.3f;
                    // Surfaces steeper than normal.y 0.7 (about 45°) and floors within 1 m of the
                    // kill height are rejected.
                    if (hit.normal.y < 0.7f || p.y < killY + 1f) continue;
                    // A node needs StandH of clear headroom above it.
                    if (MapRay(p + Vector3.up * 0.1f, Vector3.up, StandH, out _)) continue;
                    // The cheap any-collider capsule test runs first; only if it hits does
                    // CapsuleHitsMap check whether the blocker is map geometry.
                    if (Physics.CheckCapsule(p + Vector3.up * 0.5f, p + Vector3.up * 1.4f, 0.3f, ~0, QueryTriggerInteraction.Ignore) && CapsuleHitsMap(p))
                        continue;
                    Node n = new Node { p = p };
                    n.cover = NearWall(p);
                    here.Add(nodes.Count);
                    nodes.Add(n);
                }
                // Empty columns are stored too, so the linking pass can tell sampled columns from
                // missing ones.
                grid[Key(x, z)] = here;
            }
        }
        // 2) ligações: vizinhos até ~1.15m de degrau, com linha de visão
        for (float x = mn.x + 1f; x < mx.x - 0.5f; x += NavStep)
        {
            for (float z = mn.z + 1f; z < mx.z - 0.5f; z += NavStep)
            {
                // Links go to the eight neighbouring columns, and a column may hold several floor
                // levels.
                if (!grid.TryGetValue(Key(x, z), out var here)) continue;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        if (dx == 0 && dz == 0) continue;
                        if (!grid.TryGetValue(Key(x + dx * NavStep, z + dz * NavStep), out var there)) continue;
                        foreach (int a in here)
                        {
                            foreach (int b in there)
                            {
                                Vector3 pa = nodes[a].p, pb = nodes[b].p;
                                float dy = pb.y - pa.y;
                                // A link may climb at most CrouchH and drop at most 4.5 m.
                                if (dy > CrouchH || dy < -4.5f) continue;
                                // On a climb the knee-height ray is raised at the far end by the
                                // step height so it clears the ledge.
                                Vector3 up = Vector3.up * Mathf.Max(0f, dy);
                                if (!LineClear(pa + Vector3.up * 0.55f, pb + Vector3.up * 0.55f + up)) continue;
                                if (!LineClear(pa + Vector3.up * 1.4f, pb + Vector3.up * 1.4f)) continue;
                                // Drops of 0.6 m or more need ground under the midpoint, so no
                                // link jumps across a gap.
                                if (dy <= -0.6f && !MapRay((pa + pb) * 0.5f + Vector3.up * 0.6f, Vector3.down, 2.2f + Mathf.Abs(dy), out _)) continue;
                                // Links are one-way; the reverse is tested separately from b's
                                // column, so a drop too high to climb back stays down-only.
                                nodes[a].nb.Add(b);
                            }
                        }
                    }
                }
            }
        }
    }

    static long Key(float x, float z)
    {
        // Coordinates are rounded to quarter metres so that the float drift of repeated NavStep
        // additions still gives the same key: x 2.5 and z 1.25 map to (10 << 32) ^ 5.
        return ((long)Mathf.RoundToInt(x * 4f) << 32) ^ (uint)Mathf.RoundToInt(z * 4f);
    }

    static bool CapsuleHitsMap(Vector3 p)
    {
        // True only when the standing capsule overlaps a collider that IsMapCol accepts.
        int cnt = Physics.OverlapCapsuleNonAlloc(p + Vector3.up * 0.5f, p + Vector3.up * 1.4f, 0.3f, overlapCols, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < cnt; i++)
        {
            if (IsMapCol(overlapCols[i]))
            {
                return true;
            }
        }
        return false;
    }
    static bool NearWall(Vector3 p)
    {
        // A node counts as cover when any of eight rays at 45° steps, at chest height, hits the
        // map within 1.6 m.
        for (int i = 0; i < 8; i++)
        {
            Vector3 d = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward;
            if (MapRay(p + Vector3.up * 0.9f, d, 1.6f, out _))
            {
                return true;
            }
        }
        return false;
    }

    int NearestNode(Vector3 p, bool needLos = false)
    {
        int best = -1;
        float bd = float.MaxValue;
        for (int i = 0; i < nodes.Count; i++)
        {
            Vector3 o = nodes[i].p - p;
            // Height difference counts double, so a node 1 m above scores like one 2 m away and
            // floors above or below are not preferred.
            float res = o.x * o.x + o.z * o.z + o.y * o.y * 4f;
            if (res >= bd)
            {
                continue;
            }
            // Line of sight is skipped for nodes within 2 m and tested only for a candidate that
            // is already closer, to keep raycasts few.
            if (needLos && res > 4f && !LineClear(p + Vector3.up * 0.8f, nodes[i].p + Vector3.up * 0.8f))
            {
                continue;
            }
            bd = res;
            best = i;
        }
        // Returns -1 when there are no nodes or none passes the sight test.
        return best;
    }

    bool FindPath(int from, int to, List<int> path)
    {
        path.Clear();
        if (from < 0 || to < 0)
        {
            return false;
        }
        // Raising searchId marks every node's stored g, f and from as stale without clearing them.
        ++searchId;
        openList.Clear();
        var start = nodes[from];
        start.g = 0;
        start.f = Vector3.Distance(start.p, nodes[to].p);
        start.from = -1;
        start.open = searchId;
        openList.Add(from);
        int expand = 0;
        HashSet<int> done = new HashSet<int>();
        // A* with straight-line distance as heuristic; the open list is scanned linearly for the
        // lowest f and the search gives up after 4000 expansions.
        while (openList.Count > 0 && expand++ < 4000)
        {
            int bi = 0;
            for (int i = 1; i < openList.Count; i++)
            {
                if (nodes[openList[i]].f < nodes[openList[bi]].f)
                {
                    bi = i;
                }
            }
            int cur = openList[bi];
            openList.RemoveAt(bi);
            if (cur == to)
            {
                // The path is walked back through from, so it holds the target first and the start
                // last, at most 401 nodes.
                for (int n = to; n >= 0; n = nodes[n].from)
                {
                    path.Add(n);
                    if (path.Count > 400)
                    {
                        break;
                    }
                }
                return true;
            }
            done.Add(cur);
            var cn = nodes[cur];
            foreach (int nb in cn.nb)
            {
                if (done.Contains(nb))
                {
                    continue;
                }
                var n = nodes[nb];
                float g = cn.g + Vector3.Distance(cn.p, n.p);
                // A node not yet reached in this search, or reached more expensively, takes the
                // new cost and parent.
                if (n.open != searchId || g < n.g)
                {
                    n.g = g;
                    n.from = cur;
                    n.f = g + Vector3.Distance(n.p, nodes[to].p);
                    if (n.open != searchId)
                    {
                        n.open = searchId;
                        openList.Add(nb);
                    }
                }
            }
        }
        return false;
    }

    // ---------------------------------------------------------------
    //  Mini-mapa vindo da geometria real
    void BuildMinimap()
    {
        if (miniTex == null)
        {
            // The texture is created once and reused when the map changes.
            miniTex = new Texture2D(MiniSize, MiniSize, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.HideAndDontSave
            };
        }
        Color32[] px = new Color32[MiniSize * MiniSize];
        float top = mapMax.y + 2f;
        Color tint = theme.tint;
        for (int py = 0; py < MiniSize; py++)
        {
            for (int px2 = 0; px2 < MiniSize; px2++)
            {
                // Each pixel's centre is mapped to world x/z, with the row index py running along
                // z.
                Vector2 w = MiniWorld(new Vector2((px2 + 0.5f) / MiniSize, (py + 0.5f) / MiniSize));
                Color32 c = new Color32(0, 0, 0, 0);
                // Pixels over open void or ground less than 0.5 m above the kill height stay
                // transparent.
                if (MapRay(new Vector3(w.x, top, w.y), Vector3.down, top - killY, out RaycastHit h) && h.point.y > killY + 0.5f)
                {
                    // Height from -4 to 9 m sets brightness, so higher ground draws lighter.
                    float k = Mathf.InverseLerp(-4f, 9f, h.point.y);
                    Color c2 = Color.Lerp(new Color(0.12f, 0.12f, 0.16f), Color.Lerp(tint, Color.white, 0.55f), 0.35f + 0.6f * k);
                    // Steep surfaces are drawn opaque and floors slightly transparent, which makes
                    // walls stand out.
                    c2.a = h.normal.y < 0.6f ? 1f : 0.85f;
                    c = c2;
                }
                px[py * MiniSize + px2] = c;
            }
        }
        miniTex.SetPixels32(px);
        miniTex.Apply();
    }

    /// <summary>
    /// MiniWorld and MiniUV are inverses over the map's x/z bounds.
    /// </summary>
    Vector2 MiniWorld(Vector2 uv) => new Vector2(Mathf.Lerp(mapMin.x, mapMax.x, uv.x), Mathf.Lerp(mapMin.z, mapMax.z, uv.y));
    Vector2 MiniUV(Vector3 p) => new Vector2(Mathf.InverseLerp(mapMin.x, mapMax.x, p.x), Mathf.InverseLerp(mapMin.z, mapMax.z, p.z));

    // ---------------------------------------------------------------
    //  Clima e névoa por mapa
    void ApplyMapAtmosphere()
    {
        var background = Background.I;
        if (background == null)
        {
            return;
        }
        // Sets the map's mood, time of day, snow and sky once and turns off weather and dust.
        background.SetMood(theme.fog, theme.tint, 0f);
        background.ForceWeather(false, false);
        background.timeOfDay = theme.tod;
        background.regionSnow = theme.snow;
        background.regionDust = 0f;
        background.celestial = theme.celestial;
    }

    void HoldAtmosphere(Vector3 focus)
    {
        Background background = Background.I;
        // Re-applies the theme's time of day and weather and moves the background centre to the
        // focus point; it does nothing before a map is built.
        if (background == null || builtMap < 0)
        {
            return;
        }
        background.timeOfDay = theme.tod;
        background.center = focus;
        background.ForceWeather(false, false);
    }

    void ApplyFog()
    {
        if (builtMap < 0)
        {
            return;
        }
        // Linear fog between the theme's start and end distances.
        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = theme.fogStart;
        RenderSettings.fogEndDistance = theme.fogEnd;
    }

    // ---------------------------------------------------------------
    //  Efeitos de partida
    void Bone(Vector3 a, Vector3 b, float th, Color c)
    {
        Vector3 d = b - a;
        float l = d.magnitude;
        // Segments shorter than 0.01 m are skipped, since the direction would be undefined.
        if (l < 0.01f)
        {
            return;
        }
        // For nearly vertical segments forward replaces up as the reference, since LookRotation
        // cannot use an up vector parallel to the direction.
        Quaternion qq = Quaternion.LookRotation(d / l, Mathf.Abs(d.y / l) > 0.95f ? Vector3.forward : Vector3.up);
        // The box is half a thickness longer than the segment so it overlaps the joint cube at b
        // and leaves no gap.
        VBR((a + b) * 0.5f, V(th, th, l + th * 0.5f), qq, Jit(c, 0.04f), false);
        VB(b, Vector3.one * th * 1.25f, Jit(c, 0.04f), false);
    }

    void BoneSolid(Vector3 a, Vector3 b, float th, Color c, bool solid)
    {
        // The non-solid case is handed to Bone; the solid case uses SBR with the exact segment
        // length.
        if (!solid) { Bone(a, b, th, c); return; }
        Vector3 d = b - a;
        float l = d.magnitude;
        if (l < 0.01f) return;
        Quaternion qq = Quaternion.LookRotation(d / l,
            Mathf.Abs(d.y / l) > 0.95f ? Vector3.forward : Vector3.up);
        SBR((a + b) * 0.5f, V(th, th, l), qq, Jit(c, 0.04f), false);
        VB(b, Vector3.one * th * 1.25f, Jit(c, 0.04f), false);
    }
}
}
