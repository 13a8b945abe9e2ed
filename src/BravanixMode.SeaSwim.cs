using System;
using UnityEngine;

namespace SelvaNex
{
    // "Bravanix": mar aberto envolvendo a ilha inteira, com ondas vivas, espuma e efeitos na água —
    // e o jogador pode entrar no mar, nadar e mergulhar.
    // Tudo aqui é local por cliente (visual): cada um vê o mar se mexendo no próprio tempo.
    public partial class BravanixMode : MonoBehaviour
    {
        /// <summary>Info da massa d'água na coluna (x, z): -1 = sem mar aqui. ≥0 = altura da coluna contígua
        /// de água descendo a partir do nível do mar (y = 40), no máximo 30 blocos.</summary>
        int SeaInfo(int x, int z)
        {
            long key = VoxelWorld.Key(x, z);
            if (seaCache.TryGetValue(key, out var v)) return v;
            if (!world.Generated(x, z))
            {
                world.gen.Column(x, z, out int sy);
                // coluna ainda não gerada: estima pelo relevo do gerador
                int fill = sy >= 40 ? -1 : Mathf.Min(30, 40 - sy);
                // Estimates are not cached, so the real column replaces them as soon as it is
                // generated. Example: generator top sy = 25 gives min(30, 15) = 15; sy of 40 or
                // more gives -1.
                return fill;                      // sem cache: o terreno ainda não está em memória
            }
            int c = -1;
            if (world.Get(x, 40, z) == 8 && world.Get(x, 41, z) == 0)   // água no nível do mar e ar logo acima
            {
                // desce pela coluna de água contígua, no máximo 30 blocos
                int y0 = 40; for (; y0 > 1 && 40 - y0 < 30 && world.Get(x, y0 - 1, z) == 8; y0--) { }
                // Counts the blocks of contiguous water from y0 up to 40 inclusive. Example: water
                // at 40..37 stops the loop at y0 = 37, giving 4. The 30-block and y > 1 limits
                // bound the scan.
                c = 40 - y0 + 1;
            }
            // The cache is cleared wholesale instead of trimmed; entries simply rebuild on the
            // next lookup.
            if (seaCache.Count > 250000) seaCache.Clear();
            // The value fits in sbyte because it always lies in -1..30.
            seaCache[key] = (sbyte)c;
            return c;
        }

        // edições no próprio chão: cava uma piscina / aterra pra tapar o mar
        void OnBlockEdited(int x, int y, int z)
        {
            // Only the (x, z) column is dropped, since SeaInfo depends on the whole column, not on
            // y.
            seaCache.Remove(VoxelWorld.Key(x, z));
            waveRefreshT = 0;
        }

        bool SeaWet(int x, int z) => SeaInfo(x, z) >= 0;
        /// <summary>
        /// Depth 24 or more reads as 1; -1 (no sea) clamps to 0.
        /// </summary>
        float SeaDepth01(int x, int z) => Mathf.Clamp01(SeaInfo(x, z) / 24f);

        static float WaveH(float x, float z, float t) =>
            Mathf.Sin(x * 0.11f + t * 1.1f) * 0.13f + Mathf.Sin(z * 0.09f - t * 0.8f + x * 0.03f) * 0.11f +
            Mathf.Sin((x + z) * 0.23f + t * 1.9f) * 0.05f;

        // superfície da água no ponto onde o corpo está: sobe pela água contígua a partir dos pés
        // e devolve o topo dela; sem água aqui, -∞
        float SwimSurfaceAt(Vector3 p)
        {
            int bx = Mathf.FloorToInt(p.x), bz = Mathf.FloorToInt(p.z);
            // The +0.25 lets a body standing slightly below a block boundary sample the water
            // block it is in. The second probe one block up catches feet resting on the seabed.
            int by = Mathf.FloorToInt(p.y + 0.25f);
            int b = world.Get(bx, by, bz) == 8 ? by : (world.Get(bx, by + 1, bz) == 8 ? by + 1 : int.MinValue);
            if (b == int.MinValue)
                return float.NegativeInfinity;
            // Climbs to the top of the contiguous water, capped below 127. The 0.88 places the
            // surface inside the top block rather than at its upper face.
            for (; b < 127 && world.Get(bx, b + 1, bz) == 8; b++) { }
            return b + 0.88f;
        }

        // ondas concêntricas: chamado em saltos e pousos na água. Nascem pequenas, correm e somem sozinhas.
        void WaterRipple(Vector3 p, float amp)
        {
            if (amp <= 0.01f || player == null) return;
            if ((p - player.transform.position).sqrMagnitude > 70 * 70) return;   // só quem está perto vê
            // Keeps at most 40 rings by dropping the oldest, which bounds ComputeRipples' cost.
            if (ripples.Count >= 40) ripples.RemoveAt(0);
            // maxR grows with the requested amp while the stored amp is clamped. Example: amp 1
            // gives maxR 11.5 and stored amp 1.
            ripples.Add(new Ripple { p = p, t0 = Time.time, amp = Mathf.Clamp(amp, 0.05f, 1.5f), maxR = 2.5f + amp * 9f });
        }

        // respingo: anel que sai em leque + chuva de gotas. O som é opcional.
        void WaterSplash(Vector3 p, float strength, bool sound = true)
        {
            WaterRipple(p, strength);
            // Droplet count scales with strength and is clamped to 4..44. Example: strength 0.6
            // gives round(21.6) = 22.
            int n = Mathf.Clamp(Mathf.RoundToInt(6 + strength * 26), 4, 44);
            // Effects spawned here stay local to this client, matching the per-client sea.
            using (NetSync.Scope net = NetSync.Local())
            {
                Color droplet = VoxelFactory.Hex("e8f8ff"), foam = VoxelFactory.Hex("8ad0f0");
                for (int i = 0; i < n; i++)
                {
                    Vector2 d = UnityEngine.Random.insideUnitCircle * (0.3f + strength * 0.8f);
                    float up = UnityEngine.Random.Range(2.5f, 5) + strength * UnityEngine.Random.Range(4f, 9f);
                    Fx.Mote(p + new Vector3(d.x, 0.05f, d.y), new Vector3(d.x * 2.5f, up, d.y * 2.5f),
                        Color.white, foam, UnityEngine.Random.Range(0.08f, 0.16f) + strength * 0.08f,
                        0.6f + strength * 0.5f, 9.5f);
                }
                // pingos de espuma e anel grande — só em mergulho de peso
                if (strength > 0.55f)
                {
                    for (int i = 0; i < 10; i++)
                        Fx.Mote(p + UnityEngine.Random.insideUnitSphere * 0.3f, Vector3.up * UnityEngine.Random.Range(7f, 12f) * strength,
                            Color.white, droplet, 0.22f * strength + 0.1f, 1.1f, 11f);
                    Fx.Ring(p + Vector3.up * 0.06f, 0.4f, droplet, 18, 4f + strength * 3f, 0.12f, 0.16f, 1.1f);
                }
            }
            if (sound) Sfx.Play(Snd.Splash, Mathf.Clamp(0.25f + strength * 0.45f, 0.2f, 0.9f),
                UnityEngine.Random.Range(0.9f, 1.15f) - strength * 0.15f, 0.06f);
        }

        // onda A·e^(−idade·1.1)·sen((d−r)·2,1), com r = idade·3,6: anel que cresce e apaga, no máximo 40 ondas
        void ComputeRipples(Vector3 c, float t)
        {
            // The buffer holds one height per mesh vertex, (WN+1)² values, indexed j*(WN+1)+u like
            // waveVerts. It is cleared every frame because rings add into it.
            int n = (WN + 1) * (WN + 1);
            if (rippleH == null || rippleH.Length != n) rippleH = new float[n];
            Array.Clear(rippleH, 0, n);
            for (int i = ripples.Count - 1; i >= 0; i--)
            {
                Ripple rp = ripples[i];
                float age = t - rp.t0, r = age * 3.6f;
                // A ring is kept 3 units past maxR before removal, letting the tail behind the
                // front finish fading.
                if (r > rp.maxR + 3) { ripples.RemoveAt(i); continue; }
                float rShow = Mathf.Min(r, rp.maxR);
                // Only grid cells inside the ring's bounding square are visited, clamped to 0..WN.
                int i0 = Mathf.Max(0, Mathf.FloorToInt((rp.p.x - rShow - c.x) / WC + WN / 2f)), i1 = Mathf.Min(WN, Mathf.CeilToInt((rp.p.x + rShow - c.x) / WC + WN / 2f));
                int j0 = Mathf.Max(0, Mathf.FloorToInt((rp.p.z - rShow - c.z) / WC + WN / 2f)), j1 = Mathf.Min(WN, Mathf.CeilToInt((rp.p.z + rShow - c.z) / WC + WN / 2f));
                float amp0 = Mathf.Exp(-age * 1.1f) * rp.amp * 0.32f;
                for (int j = j0; j <= j1; j++) for (int u = i0; u <= i1; u++)
                {
                    float dx = c.x + (u - WN / 2f) * WC - rp.p.x, dz = c.z + (j - WN / 2f) * WC - rp.p.z;
                    float d = Mathf.Sqrt(dx * dx + dz * dz);
                    // Points outside the front or past maxR are skipped.
                    if (d > r || d > rp.maxR) continue;   // frente da onda ainda não passou por aqui
                    // Example: d = maxR/2 gives env 0.5.
                    float env = 1f - d / rp.maxR;
                    rippleH[j * (WN + 1) + u] += Mathf.Sin((d - r) * 2.1f) * amp0 * env *
                        Mathf.Clamp01((r - d) * 0.8f + 0.2f);   // logo atrás da frente cresce num passo (não liga de repente)
                }
            }
        }

        // distância de cada ponto da MALHA (não do bloco) até a terra, tirada da máscara de água — é o que
        // faz o anel de espuma seguir o litoral
        void ComputeShore()
        {
            int W = WN + 1, n = W * W;
            if (waveShore == null || waveShore.Length != n) { waveShore = new byte[n]; waveBeach = new bool[n]; }
            // Mesh points with all four neighbouring blocks wet start at 6; any point touching
            // land starts at 0 as the seed.
            for (int k = 0; k < n; k++) waveShore[k] = (byte)(waveWet[k] < 4 ? 0 : 6);   // 6+ = bem dentro do mar
            // Six relaxation passes give each cell min(6, grid distance to the nearest seed).
            // Later passes are needed because a single in-place sweep only carries distance well
            // in one direction.
            for (int pass = 0; pass < 6; pass++)   // propagação até 6 células: espuma só perto da costa
                for (int j = 0; j < W; j++) for (int i = 0; i < W; i++)
                {
                    int k = j * W + i, d = waveShore[k];
                    if (d == 0) continue;
                    if (i > 0) d = Mathf.Min(d, waveShore[k - 1] + 1);
                    if (i < W - 1) d = Mathf.Min(d, waveShore[k + 1] + 1);
                    if (j > 0) d = Mathf.Min(d, waveShore[k - W] + 1);
                    if (j < W - 1) d = Mathf.Min(d, waveShore[k + W] + 1);
                    // The values stay at 6 or below, so the byte cast is safe.
                    waveShore[k] = (byte)d;
                }
            // faixa de areia molhada: pontos secos vizinhos de algum ponto com água — a borda do mar todo
            for (int j = 0; j < W; j++) for (int i = 0; i < W; i++)
            {
                int k = j * W + i; bool b = false;
                // Only fully dry points can be beach. Any of the 8 neighbours with water marks the
                // point.
                if (waveWet[k] == 0)
                    for (int v = -1; v <= 1 && !b; v++) for (int u = -1; u <= 1; u++)
                    {
                        int a = i + u, c2 = j + v; if (a < 0 || c2 < 0 || a >= W || c2 >= W) continue;
                        if (waveWet[c2 * W + a] > 0) { b = true; break; }
                    }
                waveBeach[k] = b;
            }
        }

        // malha de ondas que acompanha o jogador: altura, cor, espuma, reflexo e transparência de cada ponto
        void UpdateWater(Vector3 pp, float dt)
        {
            if (waveObj == null) return;
            float t = Time.time;
            // The mesh snaps to whole WC steps so vertices keep world-aligned positions and the
            // wave pattern does not swim as the player moves.
            Vector3 w = new Vector3(Mathf.Round(pp.x / WC) * WC, WaterTop - 0.06f, Mathf.Round(pp.z / WC) * WC);
            waveObj.transform.position = w;
            if (farSea != null) farSea.transform.position = new Vector3(w.x, WaterTop - 0.1f, w.z);

            // quantos dos quatro blocos em volta de cada ponto da malha são mar
            if (waveWet == null || waveWet.Length != waveVerts.Length) { waveWet = new byte[waveVerts.Length]; waveDepth = new float[waveVerts.Length]; }
            waveRefreshT -= dt;
            // The mask is rebuilt when the mesh snaps to a new cell, or every WC seconds, because
            // SeaInfo answers differently once a column is generated or edited. Edits zero the
            // timer through OnBlockEdited.
            if (w.x != waveCX || w.z != waveCZ || waveRefreshT <= 0)
            {
                waveCX = w.x; waveCZ = w.z; waveRefreshT = WC;
                for (int j = 0; j <= WN; j++) for (int i = 0; i <= WN; i++)
                {
                    float x = w.x + (i - WN / 2f) * WC, z = w.z + (j - WN / 2f) * WC;
                    int wet = 0;
                    if (SeaWet(Mathf.FloorToInt(x - 0.5f), Mathf.FloorToInt(z - 0.5f))) wet++;
                    if (SeaWet(Mathf.FloorToInt(x + 0.5f), Mathf.FloorToInt(z - 0.5f))) wet++;
                    if (SeaWet(Mathf.FloorToInt(x - 0.5f), Mathf.FloorToInt(z + 0.5f))) wet++;
                    if (SeaWet(Mathf.FloorToInt(x + 0.5f), Mathf.FloorToInt(z + 0.5f))) wet++;
                    int k = j * (WN + 1) + i;
                    waveWet[k] = (byte)wet;
                    waveDepth[k] = wet > 0 ? SeaDepth01(Mathf.FloorToInt(x), Mathf.FloorToInt(z)) : 0;
                }
                ComputeShore();
            }
            float night = Background.I != null ? Background.I.Night : 0f;
            float dk = Mathf.Lerp(1f, 0.38f, night);          // mar escurece à noite
            Color deep = new Color(0.20f, 0.70f, 0.82f), shoal = new Color(0.07f, 0.32f, 0.55f), foamC = new Color(0.62f, 0.90f, 1f);
            if (farMat != null)   // lâmina do horizonte: cor do mar puxada um pouco pra cor do céu
            {
                Color fc = Color.Lerp(Color.Lerp(shoal, foamC, 0.35f), Color.Lerp(new Color(0.78f, 0.9f, 1f), new Color(0.16f, 0.22f, 0.42f), night), 0.18f) * dk;
                fc.a = 0.86f;
                farMat.color = fc;
            }
            Color skyW = Color.Lerp(new Color(0.78f, 0.9f, 1f), new Color(0.16f, 0.22f, 0.42f), night);
            Vector3 camW = cam != null ? cam.transform.position : pp + new Vector3(0, 6, -6);
            var sun = RenderSettings.sun;
            Vector3 sunDir = sun != null ? -sun.transform.forward : new Vector3(0.3f, 0.8f, 0.3f).normalized;
            // Glints are switched off once the sun is at or below the horizon (sunDir.y 0.02 or
            // less) and dimmed at night.
            float glintK = Mathf.Lerp(1f, 0.45f, night) * (sunDir.y > 0.02f ? 1f : 0f);
            bool camUnder = camW.y < WaterTop;
            ComputeRipples(w, t);
            for (int j = 0; j <= WN; j++) for (int i = 0; i <= WN; i++)
            {
                int k = j * (WN + 1) + i;
                float x = w.x + (i - WN / 2f) * WC, z = w.z + (j - WN / 2f) * WC;
                int wet = waveWet[k];
                float ripple = rippleH[k];
                int sh = waveShore[k];
                bool beach = wet == 0 && waveBeach[k];

                // onda principal mais anéis; fora do mar aberto ela é mais baixa
                float h = WaveH(x, z, t) * (wet == 4 ? 1f : 0.7f) + ripple;
                Color deepW = Color.Lerp(deep, shoal, waveDepth[k]);
                float dir = Mathf.PerlinNoise(x * 0.05f, z * 0.05f) * 6f;
                float wav = Mathf.Sin(t * 1.25f - sh * 1.15f + dir);
                // Breaking crests only form on cells 0..3 from land, strongest at the shore.
                // Example: sh 2 scales by 0.5.
                if (sh <= 3) h += Mathf.Max(0, wav) * 0.1f * (1f - sh / 4f);   // arrebentação: a crista se ergue na linha do mar

                ref Vector3 v = ref waveVerts[k];
                // Dry points away from the beach are pushed 0.6 below the surface so they never
                // show through the land.
                v.y = (wet == 0 && !beach) ? -0.6f : h;   // fora do mar e da areia molhada: escondida

                // Example: h = 0.1 gives froth 0.71, so crests whiten and troughs below about
                // -0.17 stay deep coloured.
                float froth = Mathf.Clamp01(h * 2.6f + 0.45f);
                Color c = Color.Lerp(deepW, foamC, froth);
                if (sh <= 7) c = Color.Lerp(c, new Color(0.30f, 0.86f, 0.90f), (1f - sh / 8f) * 0.55f);   // água clara junto da terra

                // borda espumante que sobe e baixa na costa, grãos de espuma e brilho dos anéis
                float whiteBand = 0f;
                if (sh <= 5)   // anel de espuma que corre a costa inteira
                {
                    float band = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.45f, 0.95f, wav)) * (1f - sh / 6f);
                    float pulse = sh == 0 ? 0.55f + 0.35f * Mathf.Sin(t * 2.1f + dir * 2f) : 0f;
                    float frothN = Mathf.PerlinNoise(x * 0.6f + t * 0.3f, z * 0.6f);
                    whiteBand = Mathf.Clamp01(Mathf.Max(band, pulse) * (0.6f + frothN * 0.6f));
                    c = Color.Lerp(c, new Color(0.93f, 0.98f, 1f), whiteBand * 0.85f);
                }
                float gr = Mathf.PerlinNoise(x * 0.35f + t * 0.6f, z * 0.35f - t * 0.4f);
                c = Color.Lerp(c, Color.white, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.72f, 0.95f, gr)) * Mathf.Clamp01(h * 6f) * 0.35f);
                float aglow = Mathf.Clamp01(Mathf.Abs(ripple) * 4.5f);
                if (aglow > 0.02f) c = Color.Lerp(c, Color.white, aglow * 0.75f);

                // reflexo do céu conforme o ângulo de visão (Fresnel) e brilho do sol nas cristas
                float smw = 0.5f;
                if (!camUnder)
                {
                    Vector3 toCam = new Vector3(x - camW.x, WaterTop + h - camW.y, z - camW.z);
                    float dist = toCam.magnitude;
                    if (dist > 0.01f)
                    {
                        toCam /= dist;
                        smw = Mathf.Abs(toCam.y);
                        // olhar rasante reflete mais céu
                        float fres = 1f - smw; fres *= fres * fres;
                        c = Color.Lerp(c, skyW, fres * 0.55f);
                        // o brilho do sol: ripple e grão perturbam a normal
                        Vector3 nrmW = new Vector3(toCam.x + ripple * 0.8f + (gr - 0.5f) * 0.12f, -toCam.y, toCam.z + (gr - 0.5f) * 0.12f);
                        float glintD = Vector3.Dot(nrmW.normalized, sunDir);
                        if (glintD > 0.93f)
                        {
                            // Remaps 0.93..1 to 0..1 before the cubic falloff.
                            glintD = (glintD - 0.93f) / 0.07f;
                            c = Color.Lerp(c, Color.white, glintD * glintD * glintD * 0.9f * glintK);
                        }
                    }
                }
                else c = Color.Lerp(c, new Color(0.62f, 0.92f, 1f), 0.55f);
                c *= dk;
                // da fades alpha out towards radius 52 from the mesh centre over WFade units,
                // blending into the horizon sheet.
                float dx2 = (i - WN / 2f) * WC, dz = (j - WN / 2f) * WC, da = (52f - Mathf.Sqrt(dx2 * dx2 + dz * dz)) / WFade;
                float bTand = sh <= 7 ? 1f - sh / 8f : 0f;
                float gloss = 1f - smw;
                float gomW = Mathf.Lerp(0.42f, 0.8f, waveDepth[k]);
                float a = camUnder ? 0.45f : Mathf.Lerp(gomW, 0.93f, gloss * gloss) - bTand * 0.15f + aglow * 0.35f + whiteBand * 0.4f;
                // Fully wet 1, partly wet 0.95, beach 0.85, anything else fully transparent.
                float fade = wet == 4 ? 1f : wet > 0 ? 0.95f : beach ? 0.85f : 0f;
                c.a = Mathf.Clamp01(a) * Mathf.Clamp01(da) * fade;
                waveCols[k] = c;
            }
            // Vertices and colours are reassigned every frame because Unity's Mesh takes copies of
            // these arrays.
            waveMesh.vertices = waveVerts;
            waveMesh.colors32 = waveCols;

            UpdateSwimmers(pp, dt);
            UpdateDive(pp, dt);
            if (Background.I != null)
            {
                // The camera counts as underwater only when it sits below the sea surface band
                // (40.83) and inside a water block, so ponds above sea level or a camera just
                // under the wave peaks do not tint the screen; diving alone also sets it.
                bool under = cam != null && cam.transform.position.y < 40.83f && world.Get(Mathf.FloorToInt(camW.x), Mathf.FloorToInt(camW.y), Mathf.FloorToInt(camW.z)) == 8;
                Background.I.underwater = under || diving ? 1f : 0f;
                Background.I.underDepth = Mathf.Clamp01((WaterTop - pp.y) / 30f);
            }
        }

        // nado: quem cai na água espirra; quem nada nela deixa anéis e gotas, quem só pisa deixa um anel preguiçoso
        void UpdateSwimmers(Vector3 pp, float dt)
        {
            float t = Time.time;
            foreach (var f in fighters)
            {
                if (f == null || !f.IsAlive) continue;
                Vector3 p = f.transform.position;
                if ((p - pp).sqrMagnitude > 60 * 60) continue;
                bool isPlayer = f == player;
                // While diving, the player is dropped from wetIn so surfacing counts as a fresh
                // entry and splashes again.
                if (isPlayer && diving) { wetIn.Remove(f); continue; }   // debaixo d'água o mergulho cuida da superfície
                float surf = SwimSurfaceAt(p);
                f.swimSurface = surf;   // Fighter lê isto pro nado
                // In water means the feet are between 2.6 below and 0.25 above the surface.
                bool wet = surf > float.NegativeInfinity && p.y < surf + 0.25f && p.y > surf - 2.6f;
                // The position is recorded even when dry so the first wet frame has a previous
                // position for speed.
                wetLast.TryGetValue(f, out var lp); wetLast[f] = p;
                if (!wet) { wetIn.Remove(f); continue; }
                Vector3 contact = new Vector3(p.x, surf, p.z);
                if (!wetIn.Contains(f))   // acabou de cair na água: splash
                {
                    wetIn.Add(f);
                    // Splash sound plays only for the player and monsters, limiting noise from
                    // other fighters.
                    WaterSplash(contact, Mathf.Clamp(0.35f + f.bodyRadius * 0.4f, 0.3f, 1f), isPlayer || f.isMonster);
                    wetNext[f] = t + 0.3f;   // tempo pra esperar antes do próximo efeito em quem ficou dentro
                    continue;
                }
                // A zero last position (no history) reads as standing still. dt is floored at
                // 0.001 against division by zero.
                float vel = lp == Vector3.zero ? 0 : Combat.Flat(p - lp).magnitude / Mathf.Max(dt, 0.001f);
                wetNext.TryGetValue(f, out float nx);
                if (t < nx) continue;
                if (vel > 0.6f)   // nadando pra valer: efeitos mais frequentes quanto mais rápido
                {
                    // Example: speed 7 or more spaces effects 0.22 s apart; speed 0.6 spaces them
                    // about 0.40 s apart.
                    wetNext[f] = t + Mathf.Lerp(0.42f, 0.22f, Mathf.Clamp01(vel / 7f));
                    WaterRipple(contact, 0.16f + Mathf.Min(vel, 8f) * 0.025f + f.bodyRadius * 0.1f);
                    using (NetSync.Scope net = NetSync.Local())
                        for (int i = 0; i < 2; i++)
                            Fx.Mote(contact + UnityEngine.Random.insideUnitSphere * 0.3f, Vector3.up * UnityEngine.Random.Range(1.2f, 2.4f) +
                                UnityEngine.Random.insideUnitSphere * 0.6f, Color.white, VoxelFactory.Hex("bfeaff"), 0.07f, 0.45f, 6f);
                }
                else { wetNext[f] = t + 1.4f; WaterRipple(contact, 0.08f); }   // pisando na água: anel preguiçoso e nada mais
            }
            // The dictionaries are reset past 80 entries so they do not grow with fighters that no
            // longer exist. wetIn only loses destroyed entries, so no splash repeats for those
            // still in water.
            if (wetLast.Count > 80)
            {
                wetLast.Clear(); wetNext.Clear();
                wetIn.RemoveWhere(f => f == null);
            }
        }

        // controle do mergulho: ar que acaba faz dano, subir à superfície reabastece, Espaço sobe e Ctrl desce
        void UpdateDive(Vector3 pp, float dt)
        {
            if (player == null) return;
            // A dead player leaves the dive so the Background and player flags are reset.
            if (!player.IsAlive) { if (diving) ExitDive(); return; }
            if (!diving)
            {
                // Air refills at a quarter per second, 4 s from empty to full.
                if (air < 1) air = Mathf.Min(1, air + dt / 4f);   // fora do mergulho o ar volta rápido
                if (player.swimming && !UiOpen && InputUtil.KeyHeld(AVKey.Ctrl))   // nadando e segurando Ctrl: hora de entrar
                {
                    int fx = Mathf.FloorToInt(pp.x), fz = Mathf.FloorToInt(pp.z), fy = Mathf.FloorToInt(pp.y);
                    // Requires water in the two blocks below the feet, so a dive does not start in
                    // water too shallow to go under.
                    if (world.Get(fx, fy - 1, fz) == 8 && world.Get(fx, fy - 2, fz) == 8) StartDive();   // duas camadas de água abaixo
                }
                return;
            }
            // Espaço sobe, Ctrl desce
            float vert = 0f;
            if (!UiOpen)
            {
                if (InputUtil.KeyHeld(AVKey.Space)) vert += 1f;
                if (InputUtil.KeyHeld(AVKey.Ctrl)) vert -= 1f;
            }
            player.diveInput = vert;
            // Set every frame because UpdateSwimmers skips the player while diving and would
            // otherwise leave a stale value.
            player.swimSurface = float.NegativeInfinity;   // mergulhado: sem o piso da superfície
            float surfNow = SwimSurfaceAt(pp + Vector3.up * 0.9f);
            bool still = world.Get(Mathf.FloorToInt(pp.x), Mathf.FloorToInt(pp.y + 0.9f), Mathf.FloorToInt(pp.z)) == 8;
            // The 0.6 s grace after StartDive keeps the same Ctrl press, or a body still near the
            // surface, from ending the dive on its first frames. After that, leaving water at head
            // height, or rising with Space to within 1.25 of the surface, ends it.
            if (Time.time - diveEnterT > 0.6f && (!still || (surfNow > float.NegativeInfinity && pp.y > surfNow - 1.25f && vert > 0))) { ExitDive(); return; }   // sai ao deixar a água ou ao subir perto da superfície
            // sem subir, o corpo fica abaixo da superfície
            if (surfNow > float.NegativeInfinity)
            {
                // Target is 1.3 below the surface, just under the 1.25 exit band, so a clamped
                // diver who stops pressing Space stays submerged instead of exiting at once.
                float target = surfNow - 1.3f;
                // The controller is disabled around the teleport because Unity's
                // CharacterController overrides a direct position write while enabled. Upward
                // velocity is zeroed so the body does not spring back above the clamp on the next
                // frame.
                if (pp.y > target && vert <= 0) { player.cc.enabled = false; player.transform.position = new Vector3(pp.x, target, pp.z); player.cc.enabled = true; if (player.vy > 0) player.vy = 0f; }
            }

            // A full air bar lasts AirSeconds.
            air -= dt / AirSeconds;
            if (air <= 0)
            {
                air = 0; airHurtT -= dt;
                if (airHurtT <= 0)
                {
                    // Once out of air, the player takes 7% of max HP once per second.
                    airHurtT = 1f;
                    player.TakeHit(Combat.Hit(player.maxHp * 0.07f, 0, VoxelFactory.Hex("63b0ff"), 0, false));
                    Fx.Text("sem ar!", pp + Vector3.up * 2.4f, new Color(1f, 0.45f, 0.4f), 0.8f, 0.9f);
                    Sfx.Play(Snd.Glug, 0.7f, 0.8f, 0f);
                }
            }

            // bolhas subindo de quem está mergulhado
            diveBubbleT -= dt;
            if (diveBubbleT <= 0)
            {
                // Bubbles come about 2.5 times as often when air is below a quarter.
                diveBubbleT = UnityEngine.Random.Range(0.5f, 1.3f) * (air < 0.25f ? 0.4f : 1f);
                Vector3 mouth = pp + Vector3.up * 1.6f + player.facing * 0.3f;
                using (NetSync.Scope net = NetSync.Local())
                    for (int i = 0; i < UnityEngine.Random.Range(2, 5); i++)
                        Fx.Mote(mouth + UnityEngine.Random.insideUnitSphere * 0.15f, Vector3.up * UnityEngine.Random.Range(1.5f, 2.6f) +
                            UnityEngine.Random.insideUnitSphere * 0.3f, new Color(0.9f, 1f, 1f, 0.9f), new Color(0.7f, 0.95f, 1f, 0f), UnityEngine.Random.Range(0.05f, 0.11f), UnityEngine.Random.Range(1.4f, 2.2f), -1.2f);
                if (UnityEngine.Random.value < 0.3f) Sfx.Play(Snd.Glug, 0.18f, UnityEngine.Random.Range(1.2f, 1.6f), 0f);
            }
        }

        void StartDive()
        {
            diving = true; diveEnterT = Time.time;
            player.diving = true;
            player.swimSurface = float.NegativeInfinity;   // sem o "piso" da superfície embaixo do corpo na hora da entrada
            Vector3 p = player.transform.position;
            WaterSplash(new Vector3(p.x, WaterTop, p.z), 0.6f);
            Fx.Text("Mergulho!  Espaço sobe  •  Ctrl desce", p + Vector3.up * 2.6f, VoxelFactory.Hex("63e6ff"), 0.8f, 1.6f);
        }

        void ExitDive()
        {
            diving = false;
            if (player != null) { player.diving = false; player.diveInput = 0; }
            if (Background.I != null) Background.I.underwater = 0f;
        }

        void ClearWater()
        {
            // Exiting first restores the player and Background flags before the state is dropped.
            if (diving) ExitDive();
            ripples.Clear(); seaCache.Clear(); wetIn.Clear(); wetNext.Clear(); wetLast.Clear();
            if (waveMesh != null) Destroy(waveMesh);
            waveMesh = null; waveObj = farSea = null;
            // NaN never equals any position, so the next UpdateWater always rebuilds the mask.
            waveCX = waveCZ = float.NaN;
            if (Background.I != null) { Background.I.underwater = 0f; Background.I.underDepth = 0f; }
        }
    }
}
