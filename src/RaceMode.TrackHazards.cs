/*
 * Builds the race track's moving hazards and special sections: sweepers, swinging hammers and
 * logs, crushers, rolling rocks, moving platforms, falling tiles, belts, jump and turbo pads, a
 * split path, and the start, checkpoint and finish areas. Each S_ builder places its pieces
 * through L and BRot and then calls Advance or a related step. Each moving piece is one
 * WorldGen.MB mesh turned into a transform by DynObj, with a record kept in hazards, plats, tiles,
 * belts or pads. UpdateTrackAnim later poses all of these from one shared time value, so the
 * records must exist before it runs.
 */
using NetObj = Unity.Netcode.NetworkObject;
using Unity.Netcode;
using UnityEngine;
using UGS = Unity.Services.Core.UnityServices;

namespace SelvaNex
{
public partial class RaceMode : MonoBehaviour, IHallMode
{
    void AddSweeper(Vector3 c, float len, float h, float speed, float phase, int arms)
    {
        // The post and its glowing cap don't move; only the arm mesh below goes to DynObj and
        // rotates.
        VBox(c + Vector3.up * 0.9f, new Vector3(0.8f, 1.8f, 0.8f), Quaternion.identity, theme.post, false, false);
        VBox(c + Vector3.up * 1.95f, new Vector3(1f, 0.3f, 1f), Quaternion.identity, theme.glow, true, false);
        // colisão fica no poste (estática); só os braços giram
        CBox(c + Vector3.up * 0.9f, new Vector3(0.8f, 1.8f, 0.8f), Quaternion.identity, default);
        var mb = new WorldGen.MB();
        for (var arm = 0; arm < arms; arm++)
        {
            // Arms are spread evenly, so 3 arms sit at 0, 120 and 240 degrees; with 0 arms the
            // loop never runs and the pivot carries an empty mesh.
            var rot = Quaternion.Euler(0, arm * 360f / arms, 0);
            // Each arm is a beam of length len-0.4 centred at len*0.5+0.3, with a glowing block at
            // its tip at distance len.
            AddBox(mb, rot * new Vector3(0, h, len * 0.5f + 0.3f), new Vector3(0.42f, 0.42f, len - 0.4f), rot, theme.metal, false, true);
            AddBox(mb, rot * new Vector3(0, h, len), new Vector3(0.6f, 0.6f, 0.5f), rot, theme.accent, true, true);
            // Bands start at 1.2 and repeat every 1.6 while below len-0.6; for len 2.4 that leaves
            // a single band at 1.2.
            for (var d = 1.2f; d < len - 0.6f; d += 1.6f)
                AddBox(mb, rot * new Vector3(0, h, d), new Vector3(0.5f, 0.5f, 0.3f), rot, A1(theme.metal * 0.75f), false, true);
        }
        var t = DynObj("Barra", c, Quaternion.identity, mb);
        // Sweepers are the only hazard here marked jumpable, and their reach is the arm length
        // plus 1.
        hazards.Add(new Sweeper { pivot = t, c = c, len = len, h = h, speed = speed, phase = phase, arms = arms, reach = len + 1f, jumpable = true });
    }

    // ---- hazards
    void S_Hammers(float len, int n)
    {
        // Hammers are spaced at z = len*(i+0.5)/n, so len 30 with n 3 gives 5, 15 and 25; Advance
        // runs only after all of them are placed.
        var w = bW;
        S_StraightNoAdvance(len, w);
        for (var i = 0; i < n; i++)
        {
            var z = len * (i + 0.5f) / n;
            Gantry(z, w, 6.5f);
            // The pivot sits at 6.5, the gantry height, and each hammer's phase is offset by 1.7
            // from the one before.
            AddPendulum(L(0, 6.5f, z), BR, 5.6f, FovBase, 2.2f, i * 1.7f, false, 0.55f, 0.75f);
        }
        SideDeco(len, w, 0.5f);
        Advance(len, 0, Half(w));
    }

    /// <summary>
    /// Same layout as S_Hammers, but these pendulums are logs with heights of 7 and phases 2.1
    /// apart.
    /// </summary>
    void S_Logs(float len, int n)
    {
        var w = bW;
        S_StraightNoAdvance(len, w);
        for (var i = 0; i < n; i++)
        {
            var z = len * (i + 0.5f) / n;
            Gantry(z, w, 7f);
            // halfLen is w*0.5-0.6, so with w 9 the log is 7.8 long and leaves 0.6 free at each
            // edge.
            AddPendulum(L(0, 7f, z), BF, 6.1f, 48f, 1.9f, i * 2.1f, true, w * 0.5f - 0.6f, 0.62f);
        }
        SideDeco(len, w, 0.5f);
        Advance(len, 0, Half(w));
    }

    /// <summary>
    /// Two posts stand at ±(w/2+0.5), just outside the floor width, each with a glowing cap, and a
    /// crossbar w+2 wide runs over them at h+0.35.
    /// </summary>
    void Gantry(float z, float w, float h)
    {
        foreach (var s in new[] { -1f, 1f })
        {
            SBox(L(s * (w * 0.5f + 0.5f), h * 0.5f, z), new Vector3(0.9f, h, 0.9f), BRot, theme.post, default, false);
            VBox(L(s * (w * 0.5f + 0.5f), h + 0.15f, z), new Vector3(1.2f, 0.3f, 1.2f), BRot, theme.glow, true, false);
        }
        VBox(L(0, h + 0.35f, z), new Vector3(w + 2f, 0.7f, 0.8f), BRot, theme.post, false, false);
    }

    /// <summary>
    /// Swing direction s is flattened and normalised; k = s×up is horizontal and perpendicular to
    /// it, and LookRotation(k) makes the mesh's local z run along k.
    /// </summary>
    void AddPendulum(Vector3 top, Vector3 s, float R, float amp, float period, float phase,
        bool log, float halfLen, float rb)
    {
        s = Flat(s).normalized;
        // For s = (0,0,1) this gives k = (-1,0,0).
        var k = Vector3.Cross(s, Vector3.up).normalized;
        var rot = Quaternion.LookRotation(k, Vector3.up);
        var mb = new WorldGen.MB();
        // The mesh hangs down from the pivot: a rod of length R centred at -R/2, with the head at
        // -R.
        AddBox(mb, new Vector3(0, -R * 0.5f, 0), new Vector3(0.22f, R, 0.22f), Quaternion.identity, theme.post, false, true);
        if (log)
        {
            AddBox(mb, new Vector3(0, -R * 0.5f, halfLen * 0.8f), new Vector3(0.18f, R, 0.18f), Quaternion.identity, theme.post, false, true);
            AddBox(mb, new Vector3(0, -R * 0.5f, -halfLen * 0.8f), new Vector3(0.18f, R, 0.18f), Quaternion.identity, theme.post, false, true);
            // The log is 2*rb thick and 2*halfLen long along local z, carried by two extra rods at
            // ±0.8*halfLen.
            AddBox(mb, new Vector3(0, -R, 0), new Vector3(rb * 2, rb * 2, halfLen * 2), Quaternion.identity, theme.wall, false, true);
            for (var d = -halfLen + 0.6f; d < halfLen; d += 1.4f)
                AddBox(mb, new Vector3(0, -R, d), new Vector3(rb * 2.1f, rb * 2.1f, 0.3f), Quaternion.identity, A1(theme.wall * 0.8f), false, true);
        }
        else
        {
            // The hammer head is 2.6*rb wide, 2*rb tall and 2*halfLen+0.3 long, with thin glowing
            // plates at ±1.35*rb.
            AddBox(mb, new Vector3(0, -R, 0), new Vector3(rb * 2.6f, rb * 2f, halfLen * 2 + 0.3f), Quaternion.identity, theme.metal, false, true);
            AddBox(mb, new Vector3(rb * 1.35f, -R, 0), new Vector3(0.12f, rb * 1.6f, halfLen * 2), Quaternion.identity, theme.accent, true, true);
            AddBox(mb, new Vector3(-rb * 1.35f, -R, 0), new Vector3(0.12f, rb * 1.6f, halfLen * 2), Quaternion.identity, theme.accent, true, true);
        }
        var t = DynObj(log ? "Tronco" : "Martelo", top, rot, mb);
        // w is the angular rate 2π/period, so period must be non-zero; period 2.2 gives about 2.86
        // rad/s. c is the head's resting point, R below top.
        hazards.Add(new Pendulum
        {
            pivot = t, top = top, s = s, k = k, R = R, amp = amp, w = Mathf.PI * 2 / period, phase = phase,
            rb = rb, halfLen = halfLen, baseRot = rot, c = top - Vector3.up * R,
            reach = R + halfLen + 2f, jumpable = false
        });
    }

    void S_Crushers(float len, int n)
    {
        var w = bW;
        S_StraightNoAdvance(len, w);
        for (var i = 0; i < n; i++)
        {
            var z = len * (i + 0.5f) / n;
            // alterna em lados opostos pra forçar troca de lado
            var side = (i & 1) == 0 ? -1f : 1f;
            // Each crusher is w/2 wide, so it covers one half of the floor; even i goes to the -1
            // side and odd i to the +1 side.
            AddCrusher(L(side * w * 0.25f, 0, z), new Vector3(w * 0.5f, 1.6f, 3f), 4.2f, 2.6f, i * 0.9f);
            // The posts stand 0.25 outside the crusher's edges: with w 9 on side -1 the centre is
            // -2.25, the edges are -4.5 and 0, and the posts are at -4.75 and 0.25.
            foreach (var s in new[] { -1f, 1f })
                SBox(L(side * w * 0.25f + s * (w * 0.25f + 0.25f), 3f, z), new Vector3(0.4f, 6f, 0.6f), BRot, theme.post, default, false);
        }
        SideDeco(len, w, 0.5f);
        Advance(len, 0, Half(w));
    }

    /// <summary>
    /// The block's local base is at y 0 and its accent stripe is on the +z face; the pivot is
    /// placed top units above floorC.
    /// </summary>
    void AddCrusher(Vector3 floorC, Vector3 size, float top, float period, float phase)
    {
        var mb = new WorldGen.MB();
        AddBox(mb, new Vector3(0, size.y * 0.5f, 0), size, Quaternion.identity, theme.wall, false, true);
        AddBox(mb, new Vector3(0, 0.06f, 0), new Vector3(size.x + 0.1f, 0.12f, size.z + 0.1f), Quaternion.identity, A1(theme.wall * 0.7f), false, true);
        AddBox(mb, new Vector3(0, size.y * 0.5f, size.z * 0.5f + 0.02f), new Vector3(size.x * 0.6f, 0.25f, 0.06f), Quaternion.identity, theme.accent, true, true);
        // o prisma é girado coerente com o chão e a colisão, inclusive diagonal
        var rot = BRot;
        var pivot = DynObj("Esmagador", floorC + Vector3.up * top, rot, mb);
        // A thin dark box 0.04 tall marks the crusher's footprint on the floor below.
        VBox(floorC + Vector3.up * 0.02f, new Vector3(size.x, 0.04f, size.z), rot, A1(theme.floor * 0.6f), false, false);
        // The record keeps rot together with its inverse and the half extents; reach is the larger
        // floor side plus 1.5.
        hazards.Add(new Crusher
        {
            pivot = pivot, c = floorC, rot = rot, inv = Quaternion.Inverse(rot),
            half = size * 0.5f, fwd = BF, top = top, period = period, phase = phase,
            reach = Mathf.Max(size.x, size.z) + 1.5f, jumpable = false
        });
    }

    void S_Rollers(float len, float rise, float speed, float interval)
    {
        var w = bW;
        // e0 is stored before the ramp and top after it, so down points from the top of the slope
        // back to its base.
        var e0 = bp;
        // subida primeiro; bolas descem o trecho INCLINADO, vindo de cima (como no Sonic)
        S_Ramp(len, rise, default, true);
        var top = bp;
        var down = (e0 - top).normalized;
        var r = 1.25f;
        for (var side = 0; side < 2; side++)
        {
            // The two lanes sit at ±w/4 along BR and spawn 1 unit down the slope from the top.
            var spawn = top + BR * ((side == 0 ? -1f : 1f) * w * 0.25f) + down * 1f;
            var total = Vector3.Distance(e0, top) + 1.5f;
            // Enough rocks for one full run plus one: total 21.5, speed 6 and interval 1.2 give
            // ceil(2.99)+1 = 4; speed and interval must be non-zero.
            var lst = new Transform[Mathf.CeilToInt(total / speed / interval) + 1];
            for (var i = 0; i < lst.Length; i++)
            {
                var mb = new WorldGen.MB();
                // Each rock is three overlapping cubes turned 45° differently; theme kind 2 uses
                // pale colours in place of the wall tints.
                AddBox(mb, Vector3.zero, Vector3.one * r * 1.7f, Quaternion.identity, theme.kind == 2 ? new Color(0.95f, 0.97f, 1f) : theme.wall, false, true);
                AddBox(mb, Vector3.zero, Vector3.one * r * 1.7f, Quaternion.Euler(45f, 0, 0), theme.kind == 2 ? new Color(0.88f, 0.92f, 1f) : A1(theme.wall * 0.85f), false, true);
                AddBox(mb, Vector3.zero, Vector3.one * r * 1.7f, Quaternion.Euler(0, 45, 45), theme.kind == 2 ? new Color(0.92f, 0.95f, 1f) : A1(theme.wall * 0.92f), false, true);
                lst[i] = DynObj("Pedra", spawn, Quaternion.identity, mb);
            }
            // The second lane's phase is half an interval later, and c is the midpoint of the
            // lane.
            hazards.Add(new Roller
            {
                balls = lst, a = spawn, dir = down, len = total, r = r, speed = speed,
                interval = interval, phase = side * interval * 0.5f,
                c = (spawn + e0) * 0.5f, reach = total * 0.5f + 3f, jumpable = false
            });
        }
    }

    void S_MovingGap(int n, float amp = 3.2f, float period = 3.6f)
    {
        var w = bW;
        // The water length matches the section: each step advances 3.4 twice (6.8) and the final
        // Advance adds 3.4.
        WaterBelow(n * 6.8f + 3.4f, w + 10);
        for (var i = 0; i < n; i++)
        {
            // Taken before AddPlat appends, this count is the index the new platform will get in
            // plats.
            var riscoPlat = (short)plats.Count;
            FlagLast(9);
            PlatLast(riscoPlat);
            AdvancePlat(3.4f, riscoPlat);
            // plataforma vai e volta de lado, entre a e b
            var cen = L(0, -0.5f, 1.7f);
            var a = cen - BR * amp;
            var b = cen + BR * amp;
            AddPlat(a, b, new Vector3(3.4f, 1f, 3.4f), period, i * 0.33f, 0, theme.accent);
            AdvancePlat(3.4f, riscoPlat);
        }
        FlagLast(1);
        Advance(3.4f, 0, Half(w));
    }

    void AddPlat(Vector3 a, Vector3 b, Vector3 size, float period, float phase, float yawSpeed,
        Color col, Surf s = default)
    {
        var mb = new WorldGen.MB();
        AddBox(mb, Vector3.zero, size, Quaternion.identity, col, false, true);
        AddBox(mb, new Vector3(0, size.y * 0.5f + 0.03f, 0), new Vector3(size.x - 0.4f, 0.06f, size.z - 0.4f), Quaternion.identity, A1(col * 1.15f), false, true);
        AddBox(mb, new Vector3(0, -size.y * 0.5f - 0.15f, 0), new Vector3(size.x * 0.4f, 0.3f, size.z * 0.4f), Quaternion.identity, theme.glow, true, true);
        // The platform starts at a; its collider has the same size as the body box, and the
        // kinematic, gravity-free rigidbody lets its transform be moved from code.
        var t = DynObj("Plataforma", a, BRot, mb);
        var col2 = t.gameObject.AddComponent<BoxCollider>();
        col2.size = size;
        var rb = t.gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        // baseYaw stores byaw as it was at build time.
        var p = new Plat { t = t, a = a, b = b, period = period, phase = phase, baseYaw = byaw, yawSpeed = yawSpeed };
        plats.Add(p);
        // platByCol maps the collider back to its Plat record; a surface entry is added only when
        // a surface kind is given.
        platByCol[col2] = p;
        if (s.kind != SurfKind.None) surfs[col2] = s;
    }

    void S_FallTiles(float len)
    {
        var w = bW;
        WaterBelow(len, w + 6);
        const float tw = 2.8f;
        // The grid has at least 2 columns and 1 row, and tiles are stretched to fill it exactly: w
        // 9 and len 20 give 3 columns 3 wide and 7 rows about 2.86 deep.
        var cols = Mathf.Max(2, Mathf.FloorToInt(w / tw));
        var rows = Mathf.Max(1, Mathf.FloorToInt(len / tw));
        var h = len / rows;
        var tww = w / cols;
        for (var row = 0; row < rows; row++)
            for (var col = 0; col < cols; col++)
            {
                var pos = L(-w * 0.5f + tww * (col + 0.5f), 0, h * (row + 0.5f));
                // A 0.18 gap is left between neighbouring tiles.
                var size = new Vector3(tww - 0.18f, 0.8f, h - 0.18f);
                var mb = new WorldGen.MB();
                var cc = ((row + col) & 1) == 0 ? theme.accent : A1(theme.accent * 0.85f);
                // The body is centred at -0.4, so its top is flush with the tile position, and the
                // collider centre is set to match.
                AddBox(mb, new Vector3(0, -0.4f, 0), size, Quaternion.identity, cc, false, true);
                AddBox(mb, new Vector3(0, 0.02f, 0), new Vector3(size.x - 0.5f, NetRate, size.z - 0.5f), Quaternion.identity, A1(cc * 1.12f), false, true);
                var t = DynObj("Piso", pos, BRot, mb);
                var col2 = t.gameObject.AddComponent<BoxCollider>();
                col2.center = new Vector3(0, -0.4f, 0);
                col2.size = size;
                var rb = t.gameObject.AddComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
                // home stores where the tile started; half is half the larger of the tile's two
                // sides.
                tiles.Add(new Tile { t = t, col = col2, home = pos, half = Mathf.Max(tww, h) * 0.5f });
            }
        Advance(len, 0, Half(w));
    }

    void S_Belt(float len, float speed)
    {
        var w = bW; // mesma largura da pista antes e depois
        // The belt surface pushes against BF at the given speed, and the stripes scroll the same
        // way in UpdateTrackAnim.
        var dir = -BF * speed;
        // piso inteiro é uma correia só; as faixas são só visuais
        Surf s = default;
        s.kind = SurfKind.Belt; s.vel = dir;
        SBox(L(0, -0.7f, len * 0.5f), new Vector3(w, 1.4f, len), BRot, theme.metal, s);
        // One stripe every 2 units: len 15 gives 8 stripes at z 0 to 14.
        var n = Mathf.CeilToInt(len / 2f);
        var stripes = new Transform[n];
        for (var i = 0; i < n; i++)
        {
            var mb = new WorldGen.MB();
            AddBox(mb, Vector3.zero, new Vector3(w - 1f, 0.06f, 0.5f), Quaternion.identity, theme.glow, true, true);
            // The arrow mark is moved back or forward by 0.35 depending on the sign of speed.
            AddBox(mb, new Vector3(0, 0.04f, -0.35f * Mathf.Sign(speed)), new Vector3(0.6f, 0.06f, 0.3f), Quaternion.identity, theme.accent, true, true);
            stripes[i] = DynObj("Faixa", L(0, 0.03f, i * 2f), BRot, mb);
        }
        belts.Add(new Belt { stripes = stripes, a = L(0, 0.03f, 0f), dir = BF, len = len, speed = speed });
        foreach (var s2 in new[] { -1f, 1f })
            SBox(L(s2 * (w * 0.5f + 0.3f), 0.25f, len * 0.5f), new Vector3(0.6f, 0.9f, len), BRot, theme.post, default);
        Advance(len, 0, Half(w));
    }

    void S_JumpUp(float rise, float gap)
    {
        var w = bW;
        S_StraightNoAdvance(6f, w);
        // trampolim no fim da reta lança por cima do vão até o patamar de cima
        var tLen = 15f + rise * 1.6f;
        // The trampoline sits at z 4.2 on the 6-unit straight; its power grows with rise, so rise
        // 5 gives 15+8 = 23.
        AddPad(L(0, 0.15f, 4.2f), new Vector3(w * 0.5f - 0.6f, 1.2f, 1.4f), 0, tLen, 4f);
        SideDeco(6f, w, 0.5f);
        Advance(6f, 0, Half(w));
        WaterBelow(gap, w + 4);
        Advance(gap, rise, Half(w));
        // This block has its top at local height 0 and reaches down to -rise-1.4, filling in below
        // the upper landing.
        SBox(L(0, -rise * 0.5f - 0.7f, 0.8f), new Vector3(w, rise + 1.4f, 1.6f), BRot, theme.wall, default);
    }

    void SpeedPad(float z, float x, float wPad = 2.6f)
    {
        // wPad is the full width; it is halved because AddPad takes half extents.
        AddPad(L(x, 0.08f, z), new Vector3(wPad * 0.5f, 1f, 1.3f), 1, FastSpeed, 0);
    }

    // kind: 0 = trampolim, 1 = turbo
    void AddPad(Vector3 c, Vector3 half, byte kind, float power, float fwd)
    {
        // visual e gameplay usam o MESMO rot (o inverso fica guardado no Pad)
        var rot = BRot;
        // Kind 0 builds a trampoline with yellow bands every 1.4 across x; any other kind builds
        // the turbo plate.
        var mb = new WorldGen.MB();
        if (kind == 0)
        {
            AddBox(mb, new Vector3(0, -0.05f, 0), new Vector3(half.x * 2, 0.2f, half.z * 2), Quaternion.identity, theme.post, false, true);
            AddBox(mb, new Vector3(0, 0.12f, 0), new Vector3(half.x * 2 - 0.3f, 0.14f, half.z * 2 - 0.3f), Quaternion.identity, new Color(1f, 0.45f, 0.75f), true, true);
            for (var d = -half.x + 0.6f; d < half.x; d += 1.4f)
                AddBox(mb, new Vector3(d, 0.24f, 0), new Vector3(0.5f, 0.06f, half.z * 2 - 0.6f), Quaternion.identity, new Color(1f, 0.95f, 0.55f), true, true);
        }
        else
        {
            AddBox(mb, Vector3.zero, new Vector3(half.x * 2, 0.06f, half.z * 2), Quaternion.identity, new Color(0.25f, 0.85f, 1f), true, true);
            for (var i = 0; i < 3; i++)
            {
                // Chevrons are 0.8 apart from -half.z+0.4; for half.z 1.3 that is -0.9, -0.1 and
                // 0.7, each made of two bars angled ±40°.
                var d = -half.z + 0.4f + i * 0.8f;
                AddBox(mb, new Vector3(-0.35f, NetRate, d), new Vector3(0.7f, NetRate, 0.2f), Quaternion.Euler(0, -40, 0), new Color(1f, 1f, 0.7f), true, true);
                AddBox(mb, new Vector3(0.35f, NetRate, d), new Vector3(0.7f, NetRate, 0.2f), Quaternion.Euler(0, 40, 0), new Color(1f, 1f, 0.7f), true, true);
            }
        }
        var vis = DynObj(kind == 0 ? "Trampolim" : "Turbo", c, rot, mb);
        // The pad keeps the inverse of the same rot used for its visual, and its direction is BF
        // at build time.
        pads.Add(new Pad { c = c, half = half, inv = Quaternion.Inverse(rot), kind = kind, power = power, fwd = fwd, dir = BF, vis = vis });
    }

    void S_Split(float len)
    {
        WaterBelow(len, 16);
        // caminho da esquerda: chão largo com pás giratórias (pular)
        for (var d = 0f; d < len - 0.01f; d += 4f)
            Floor(d, Mathf.Min(len, d + 4f), 5f, Jit(((int)(d / 4f) & 1) == 0 ? theme.floor : theme.floor2, 0.03f), -4f, 0);
        // caminho da direita: faixa estreita com turbos
        Floor(0, len, 1.5f, theme.accent, 4f, 0, default, 0.8f);
        // Roughly one sweeper-and-turbo pair every 14 units, and always at least one.
        var nMid = Mathf.Max(1, Mathf.RoundToInt(len / 14f));
        for (var i = 0; i < nMid; i++)
        {
            var z = len * (i + 0.5f) / nMid;
            // Sweepers alternate their spin at ±130 and are phased 60 apart, and each turbo on the
            // right path sits 2 units before the sweeper.
            AddSweeper(L(-4f, 0, z), 2.4f, 0.55f, i % 2 == 0 ? 130f : -130f, i * 60f, 2);
            AddPad(L(4f, 0.08f, z - 2f), new Vector3(0.75f, 1f, 1.2f), 1, FastSpeed, 0);
        }
        // placa sobre a entrada do caminho estreito
        VBox(L(4f, 2.4f, 0.5f), new Vector3(1.6f, 0.8f, 0.2f), BRot, theme.glow, true, false);
        SBox(L(5.1f, 1.2f, 0.5f), new Vector3(0.2f, 2.4f, 0.2f), BRot, theme.post, default);
        Advance(len, 0, 1.9f, -4, 4, 4);
    }

    void S_Start()
    {
        var w = 14f; // largura da área de largada
        // The start pose is recorded before anything is built or advanced.
        startPos = bp; startYaw = byaw;
        // atrás da largada fica uma área de chão firme
        for (var d = -16f; d < 0f; d += 4f)
            Floor(d, d + 4f, w, Jit(((int)(-d / 4f) & 1) == 0 ? theme.floor : theme.floor2, 0.03f), 0, 0);
        // faixa de largada zebrada (branco/preto)
        for (var i = 0; i < (int)w; i++)
            VBox(L(-w * 0.5f + 0.5f + i, 0.03f, PerfectEarly), new Vector3(1, 0.06f, 0.5f), BRot,
                (i & 1) == 0 ? Color.white : new Color(0.12f, 0.12f, 0.16f), false, false);
        Arch(0, w, "start");
        // A back wall at -16.4 and two 16-long side walls enclose the area behind the start line.
        SBox(L(0, 1f, -16.4f), new Vector3(w, 2.6f, 0.8f), BRot, theme.wall, default);
        foreach (var s in new[] { -1f, 1f })
            SBox(L(s * (w * 0.5f + 0.3f), 0.6f, -8f), new Vector3(0.6f, 1.6f, 16f), BRot, theme.wall, default);
        AddPoint(bp, Half(w), 0, 0, 0, -1);
        // The first checkpoint refers to point 0 with the starting yaw.
        cpBuild.Add(0);
        cpYawBuild.Add(byaw);
        // bW is set to 9 for the sections that follow, but this first 6-unit floor still uses the
        // 14-wide start width.
        bW = 9f;
        Floor(0, 6, w, theme.floor, 0, 0);
        Advance(6f, 0, Half(w));
    }

    void Checkpoint()
    {
        // grava o último ponto da pista e o yaw atual como respawn deste checkpoint
        cpBuild.Add(Mathf.Max(0, ptBuild.Count - 1));
        cpYawBuild.Add(byaw);
        var w = bW;
        foreach (var s in new[] { -1f, 1f })
        {
            SBox(L(s * (w * 0.5f + 0.5f), 2f, 0), new Vector3(0.5f, 4f, 0.5f), BRot, theme.post, default);
            // The signs sit 0.6 inward from each post, toward the track.
            VBox(L(s * (w * 0.5f + 0.5f) - s * 0.6f, 3.5f, 0), new Vector3(1.1f, 0.7f, 0.08f), BRot, new Color(0.45f, 1f, 0.6f), true, false);
        }
        VBox(L(0, 0.04f, 0), new Vector3(w, 0.06f, 0.4f), BRot, new Color(0.45f, 1f, 0.6f), true, false);
    }

    void S_Finish()
    {
        var w = bW;
        // The finish distance is taken before Advance moves on.
        finishDist = CurD;
        for (var i = 0; i < Mathf.RoundToInt(w); i++)
            for (var row = 0; row < 2; row++)
                VBox(L(-w * 0.5f + 0.5f + i, 0.03f, 0.25f + row * 0.5f - 0.5f), new Vector3(1, 0.06f, 0.5f), BRot,
                    (i + row & 1) == 0 ? Color.white : new Color(0.12f, 0.12f, 0.16f), false, false);
        Arch(0, w, "finish");
        var fw = FovKick;
        // A run-out area FovKick wide and SlideCap long is laid past the line, in 4-unit chunks.
        for (var d = 0f; d < SlideCap; d += 4f)
            Floor(d, d + 4f, fw, Jit(((int)(d / 4f) & 1) == 0 ? theme.floor : theme.floor2, 0.03f), 0, 0);
        foreach (var s in new[] { -1f, 1f })
            SBox(L(s * (fw * 0.5f + 0.3f), 0.6f, DoubleV), new Vector3(0.6f, 1.6f, SlideCap), BRot, theme.wall, default);
        SBox(L(0, 1f, 22.4f), new Vector3(fw, 2.6f, 0.8f), BRot, theme.wall, default);
        // Three boxes of heights 1.0, 0.6 and 0.4 are placed at x 0, -2.6 and 2.6.
        VBox(L(0, 0.5f, FovKick), new Vector3(2.4f, 1.0f, 2.4f), BRot, Gui.Accent, true, false);
        VBox(L(-2.6f, 0.3f, FovKick), new Vector3(2.4f, 0.6f, 2.4f), BRot, new Color(0.8f, 0.85f, 0.95f), false, false);
        VBox(L(2.6f, 0.2f, FovKick), new Vector3(2.4f, 0.4f, 2.4f), BRot, new Color(0.85f, 0.55f, 0.3f), false, false);
        Advance(20f, 0, Half(fw));
    }

    void Arch(float z, float w, string kind)
    {
        // Any kind other than "finish" gets the blue start banner.
        var isFinish = kind == "finish";
        var h = 6.5f;
        foreach (var s in new[] { -1f, 1f })
        {
            SBox(L(s * (w * 0.5f + 0.6f), h * 0.5f, z), new Vector3(1f, h, 1f), BRot, theme.post, default);
            // Glow strips at heights 1, 2.4, 3.8 and 5.2; 6.6 is past the 6.5 pillar height.
            for (float hgt = 1f; hgt < h; hgt += 1.4f)
                VBox(L(s * (w * 0.5f + 0.6f), hgt, z - 0.52f), new Vector3(0.5f, 0.3f, 0.06f), BRot, theme.glow, true, false);
        }
        VBox(L(0, h + 0.6f, z), new Vector3(w + 2.4f, 1.6f, 0.9f), BRot,
            isFinish ? new Color(0.95f, 0.3f, 0.35f) : new Color(0.25f, 0.55f, 0.95f), false, false);
        for (var i = 0; i < Mathf.RoundToInt(w + 2f); i++)
            VBox(L(-w * 0.5f - 0.5f + i, h + 0.6f, z - 0.48f), new Vector3(0.5f, 0.5f, 0.06f), BRot,
                (i & 1) == 0 ? Color.white : Gui.Accent, true, false);
    }

    // chão decorativo bem abaixo da pista, cobrindo toda a área dela com folga
    void BuildGroundBelow()
    {
        // Without track points there are no bounds, so nothing is built.
        if (ptCount == 0) return;
        // Only x and z of the bounds are used; the y parts are never read.
        var mn = new Vector3(float.MaxValue, 0, float.MaxValue);
        var mx = new Vector3(float.MinValue, 0, float.MinValue);
        for (var i = 0; i < ptCount; i++)
        {
            var p = pts[i].p;
            mn = Vector3.Min(mn, p); mx = Vector3.Max(mx, p);
        }
        // Ground cells are 20 by 20 and extend 70 beyond the track bounds, placed 30 below minY.
        var top = minY - 30f;
        for (var x = mn.x - 70f; x < mx.x + 70f; x += 20f)
            for (var z = mn.z - 70f; z < mx.z + 70f; z += 20f)
            {
                // terreno com relevo leve
                var h = Rnd(0f, 1.6f);
                // Height is 2+h, centred at top+h/2, so every cell's bottom stays at top-1 while
                // its surface rises to top+1+h.
                VBox(new Vector3(x + 10, top + h * 0.5f, z + 10), new Vector3(20f, 2f + h, 20f),
                    Quaternion.identity, Jit(theme.ground, 0.07f), false, false);
            }
        GroundDeco(mn, mx, top);
    }

    void UpdateTrackAnim(float t, float dt)
    {
        // Hazards and platforms are posed from t alone, so their poses don't build up from earlier
        // frames.
        for (var i = 0; i < hazards.Count; i++) hazards[i].Pose(t);
        for (var i = 0; i < plats.Count; i++) plats[i].Pose(t);
        for (var i = 0; i < belts.Count; i++)
        {
            var b = belts[i];
            for (var k = 0; k < b.stripes.Length; k++)
            {
                // Stripe k sits at 2k-t*speed wrapped into [0,len); with len 15, speed 2, t 3 and
                // k 1 that is -4, wrapped to 11.
                var d = Mathf.Repeat(k * 2f - t * b.speed, b.len);
                if (b.stripes[k] != null) b.stripes[k].position = b.a + b.dir * d;
            }
        }
        // Spinning decorations use unscaled time, not t, at 40° per second with each one 37° ahead
        // of the one before.
        var ut = Time.unscaledTime;
        for (var i = 0; i < spinDeco.Count; i++)
            if (spinDeco[i] != null) spinDeco[i].localRotation = Quaternion.Euler(0, ut * 40f + i * 37f, 0);
        // trampolim afunda no impacto e volta (só o visual)
        for (var i = 0; i < pads.Count; i++)
        {
            var p = pads[i];
            if (p.vis == null || p.kind != 0) continue;
            // Only the trampoline at padBounceIdx squashes: y scale = 1-1.6*padBounceT, clamped at
            // 0.35, so padBounceT 0.25 gives 0.6.
            var d = i == padBounceIdx && padBounceT > 0f ? 1 - padBounceT * 1.6f : 1f;
            p.vis.localScale = new Vector3(1, Mathf.Max(0.35f, d), 1);
        }
        // The timer is decreased after use, so the squash eases back to full height as it runs
        // out.
        if (padBounceT > 0f) padBounceT -= dt;
        UpdateBoxAnim(ut);
    }
}
}
