using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// Planeta do céu pintado em código: disco sombreado pela luz `dir` (estilo escolhe a superfície),
        /// halo de `glow` fora do disco e, com `ring`, uma fenda luminosa atravessando o halo.
        Sprite PlanetSprite(int style, Color a, Color b, Color glow, bool ring)
        {
            Texture2D t = new Texture2D(256, 256, TextureFormat.RGBA32, true);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear;
            t.hideFlags = HideFlags.HideAndDontSave;
            var px = new Color[256 * 256];
            float R = ring ? 69.12f : 102.4f;   // o disco cabe em r<1 (halo no resto da textura)
            Vector3 dir = new Vector3(-0.55f, 0.5f, 0.68f).normalized;   // a "luz" na sombra do planeta
            // Castelos do estilo 0: um punhado de manchas escuras com borda clara
            var ssr = new System.Random(style * 977 + PHay);
            var castles = new List<Vector3>();     // x, y, r (fração do raio), em unidades da grade normalizada
            if (style == 0)
            {
                castles.Add(new Vector3(0.25f, -0.2f, 0.42f));
                for (int i = 0; i < 26; i++)
                    castles.Add(new Vector3((float)ssr.NextDouble() * 1.8f - 0.9f, (float)ssr.NextDouble() * 1.8f - 0.9f,
                        0.04f + (float)ssr.NextDouble() * 0.13f));
            }
            for (int j = 0; j < 256; j++)
            for (int i = 0; i < 256; i++)
            {
                float u = (i + 0.5f - 128f) / R, v = (j + 0.5f - 128f) / R, r2 = u * u + v * v;
                Color o = new Color(0, 0, 0, 0);
                if (r2 <= 1f)
                {
                    float dz = Mathf.Sqrt(1f - r2);
                    float lit = Mathf.Clamp01(Vector3.Dot(new Vector3(u, v, dz), dir));
                    float shade = Mathf.Lerp(0.12f, 1.08f, Mathf.SmoothStep(0, 1, lit * 1.2f));
                    Color c;
                    switch (style)
                    {
                    case 0: { // ruído entre as duas cores, com os castelos por cima
                        float n = Mathf.PerlinNoise(u * 3f + 4f, v * 3f + 9f);
                        c = Color.Lerp(b, a, n);
                        foreach (Vector3 cs in castles)
                        {
                            float d = Mathf.Sqrt((u - cs.x) * (u - cs.x) + (v - cs.y) * (v - cs.y)) / cs.z;
                            if (d < 1f) c = Color.Lerp(c, Color.Lerp(b, Color.black, 0.35f), 0.55f * (1f - d * d));
                            else if (d < 1.18f) c = Color.Lerp(c, Color.Lerp(a, Color.white, 0.35f), 0.6f);
                        }
                        break; }
                    case 1: { // faixas onduladas com uma mancha rosa
                        float n = Mathf.Sin(v * 11f + Mathf.PerlinNoise(u * 2.5f, v * 6f) * 3f);
                        c = Color.Lerp(a, b, n * 0.5f + 0.5f);
                        float gw = Mathf.Sqrt((u - 0.3f) * (u - 0.3f) * 1.8f + (v + 0.25f) * (v + 0.25f) * 4f);
                        if (gw < 0.16f) c = Color.Lerp(c, C("ff8ac0"), 0.7f * (1f - gw / 0.16f));
                        break; }
                    case 2: { // massa de ruído com manchas claras e nuvens brancas
                        float n = Mathf.PerlinNoise(u * 2.6f + 30f, v * 2.6f + 7f);
                        if (n > 0.58f) c = Color.Lerp(b, C("d8c890"), Mathf.Clamp01((n - 0.7f) * 4f));
                        else c = Color.Lerp(a, Color.Lerp(a, b, 0.6f), 0.5f - n * 0.5f);
                        float s = Mathf.PerlinNoise(u * 4f + EgAnimR, v * 7f + 3f);
                        if (s > 0.55f) c = Color.Lerp(c, Color.white, Mathf.Clamp01((s - 0.55f) * 4f));
                        break; }
                    case 3: { // veios claros sobre fundo escuro
                        float n = Mathf.Abs(Mathf.PerlinNoise(u * 5f + 2f, v * 5f + 2f) - 0.5f);
                        if (n < 0.04f) c = Color.Lerp(b, C("ffe680"), 1f - n / 0.04f);
                        else c = Color.Lerp(a, Color.black, Mathf.PerlinNoise(u * 8f, v * 8f) * 0.4f);
                        if (n < 0.04f) shade = Mathf.Max(shade, 0.95f);   // o veio brilha de dentro
                        break; }
                    case 4: // disco luminoso (borda em `b`, centro em `a`), com halo mais largo
                        c = Color.Lerp(b, a, dz); shade = NormDmg; break;
                    default: { // setores e anéis de cor aleatória
                        float ang = Mathf.Atan2(v, u);
                        float fx = Mathf.Floor((ang + Mathf.PI) / (2 * Mathf.PI / 10f));
                        float fy = Mathf.Floor(Mathf.Sqrt(r2) * 3f);
                        float jit = Mathf.Repeat(Mathf.Sin(fx * 12.9898f + fy * 78.233f) * 43758.5f, 1f);
                        c = Color.Lerp(a, b, jit);
                        break; }
                    }
                    o = c * shade;
                    float rim = Mathf.Pow(1f - dz, 3f);           // borda clareada pelo glow
                    o = Color.Lerp(o, glow, rim * 0.7f);
                    o.a = 1f;
                }
                else
                {
                    float od = Mathf.Sqrt(r2);
                    float outer = Mathf.Clamp01(1f - (od - 1f) / (style == 4 ? 0.7f : 0.22f));
                    o = new Color(glow.r, glow.g, glow.b, outer * outer * (style == 4 ? 0.8f : 0.55f));
                }
                if (ring)
                {
                    // Fenda luminosa numa faixa em volta do disco, girada e achatada.
                    float kx = u * 0.94f + v * 0.34f, ky = (-u * 0.34f + v * 0.94f) * 3.4f;   // rotação -20°
                    float kd = Mathf.Sqrt(kx * kx + ky * ky);
                    bool front = ky < 0f;
                    if (kd > 1.35f && kd < 2.25f && (front || r2 > 1f))
                    {
                        float fr = (kd - 1.35f) / 0.9f;       // 0 no nascedouro, 1 onde termina
                        float fl = 0.65f + 0.35f * Mathf.Sin(fr * 38f);
                        Color crack = Color.Lerp(new Color(1f, 0.95f, 0.45f), new Color(0.55f, 0.8f, 1f), fr) * fl;
                        crack.a = 0.85f * Mathf.Sin(fr * Mathf.PI);
                        o = Color.Lerp(o, new Color(crack.r, crack.g, crack.b, 1f), crack.a);
                        o.a = Mathf.Max(o.a, crack.a);
                    }
                }
                px[j * 256 + i] = o;
            }
            t.SetPixels(px); t.Apply(true, false);
            return Sprite.Create(t, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 256f);
        }

        // === O Domo visto do mundo de Carmine ou de Vertra ===

        /// Material único por (cor, borda, sombra), guardado em cache e reaproveitado.
        Material SkyMat(Color c, Color rim, float shade = 0.35f)
        {
            int key = ((Color32)c).GetHashCode() * 31 + ((Color32)rim).GetHashCode() + (int)(shade * 100f);
            Material m;
            if (!skyMats.TryGetValue(key, out m))
            {
                if (skyObjShader == null) skyObjShader = Resources.Load<Shader>("RennemexSkyObject");
                m = new Material(skyObjShader != null ? skyObjShader : Shader.Find("Unlit/Color")) { hideFlags = HideFlags.HideAndDontSave };
                m.SetColor("_Color", c);
                m.SetColor("_Rim", rim);
                m.SetFloat("_Shade", shade);
                m.SetVector("_LightDir", new Vector4(0.5f, 0.55f, -0.4f, 0f));
                skyMats[key] = m;
            }
            return m;
        }

        GameObject SkyPrim(PrimitiveType t, Transform parent, Vector3 lp, Vector3 scale, Material m)
        {
            GameObject go = GameObject.CreatePrimitive(t);
            var col = go.GetComponent<Collider>();
            if (col != null) Destroy(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = lp;
            go.transform.localScale = scale;
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = m;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go;                                      // o pai decide o layer e a visão
        }

        GameObject SkyCube(Transform parent, Vector3 lp, Vector3 scale, Color c, Color rim, float shade = 0.4f)
            => SkyPrim(PrimitiveType.Cube, parent, lp, scale, SkyMat(c, rim, shade));

        void BuildSkyDecor()
        {
            skyDecor = new GameObject("CeuDistante").transform;
            skyDecor.SetParent(skyRoot, false);
            planetSprites.Clear();
            // Serpente eterna
            BuildSerpent();
        }

        void UpdateSkyDecor()
        {
            if (skyDecor == null) return;
            Camera cam = Camera.main;
            if (cam == null) return;
            Vector3 camPosS = cam.transform.position;
            skyDecor.position = camPosS;
            skyDecor.rotation = Quaternion.identity;
            float n = Background.I != null ? Background.I.Night : 0f;
            float target = Mathf.Lerp(0.62f, 0.18f, n);     // blend do material depende da noite
            if (Mathf.Abs(target - skyFadeLast) > 0.005f)
            {
                skyFadeLast = target;
                foreach (var mm in skyMats.Values) if (mm != null) mm.SetFloat("_Fade", target);
            }
            // Planetas: sprite que olha sempre pra câmera
            foreach (var sr in planetSprites)
            {
                if (sr == null) continue;
                sr.transform.rotation = Quaternion.LookRotation(sr.transform.position - camPosS);
                sr.color = new Color(1f, 1f, 1f, Mathf.Lerp(0.55f, 1f, n));
            }
            UpdateSerpent(target);
        }

        /// LOD do céu:
        ///   0 — céu escondido;
        ///   1 — só SkyUnderside + SkyFar;
        ///   2 — no céu: tudo ligado.
        void UpdateSkyView(Vector3 camPos)
        {
            if (skyRoot == null) return;
            int want;
            if (gen == null || gen.realm != 0 || inDungeon) want = 0;
            else if (inSky) want = 2;
            else want = 0;
            UpdateSkyPeople();
            bool visChanged = skyRoot.gameObject.activeSelf != (want > 0);
            if (want == skyLod && !visChanged) return;
            skyLod = want;
            if (want == 0) { SetSkyVisible(false); return; }
            SetSkyVisible(true);
            // Estado mínimo, sem reaplicar tudo por frame: restaura só o que a chamada anterior mudou.
            foreach (var r in skyLodOff) if (r != null) r.enabled = true;
            skyLodOff.Clear();
            foreach (var r in skyShadowOff) if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            skyShadowOff.Clear();
            if (skyFarGo != null) skyFarGo.SetActive(want == 1);
            if (want == 2) return;

            var rend = skyRoot.GetComponentsInChildren<Renderer>(false);
            for (int i = 0; i < rend.Length; i++)
            {
                var r = rend[i];
                if (r == null || !r.enabled) continue;
                Transform t = r.transform;
                bool toUnder = (skyUnderGo != null && t.IsChildOf(skyUnderGo.transform))
                            || (skyFarGo != null && t.IsChildOf(skyFarGo.transform));
                if (want == 1 && !toUnder)
                {
                    r.enabled = false;
                    skyLodOff.Add(r);
                }
                else if (r.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.On)
                {
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    skyShadowOff.Add(r);
                }
            }
            return;
        }

        /// Camada do céu: acima de 130 m e a menos de 433 m do centro.
        static bool AtSkyLayer(Vector3 p)
            => p.y > 130f && p.x * p.x + p.z * p.z < 187489f;

        /// Esconde as pessoas (fighters não-monstros, NPCs e cidadãos) que estão na camada oposta à do
        /// jogador (céu ou chão) e mostra de novo as que voltaram.
        void UpdateSkyPeople()
        {
            bool on = gen != null && gen.realm == 0 && !inDungeon;
            void Apply(Transform t, CharacterModel m)
            {
                if (t == null || m == null || m.root == null) return;
                var go = m.root.gameObject;
                if (on && AtSkyLayer(t.position) != inSky)
                {
                    if (go.activeSelf) { go.SetActive(false); skyPeopleHid.Add(go); }
                    return;
                }
                if (skyPeopleHid.Remove(go) && !go.activeSelf) go.SetActive(true);
            }
            foreach (var f in fighters)
            {
                if (f == null || f == player || f.isMonster) continue;
                Apply(f.transform, f.model);
            }
            foreach (var n in npcs)
                if (n != null) Apply(n.transform, n.model);
            foreach (var q in citizens)
                if (q != null) Apply(q.transform, q.model);
            // Mortos/destruídos: o conjunto é pequeno, limpar todo frame custa nada.
            skyPeopleHid.RemoveWhere(g => g == null);
        }

        /// SkyFar: os prédios altos do céu + um piso de bruma em células de 24 m, tingido pelos topos
        /// rasos que existirem em cada célula.
        void BuildSkyFar()
        {
            var far = new List<WorldGen.Box>();
            var tok = new Dictionary<long, Color>();
            foreach (var bl in skyBoxes)
            {
                WorldGen.Box b = bl;
                Vector3 sz = b.max - b.min;
                if (b.max.y > 169.2f && b.max.y < 170.4f && sz.y < 2f)   // topos rasos perto de y=170
                {
                    Vector3 cn = (b.min + b.max) * 0.5f;
                    long k = ((long)Mathf.FloorToInt(cn.x / SvmFogCell) << 32) ^ (uint)Mathf.FloorToInt(cn.z / SvmFogCell);
                    if (!tok.ContainsKey(k)) tok[k] = b.col;
                }
                if (b.max.y <= 174f) continue;
                if (sz.y >= 7f || (sz.x >= 6f && sz.z >= 6f && sz.y >= 3f)) far.Add(b);
            }
            float rr = SkyRadius;                           // bruma até a base do Domo
            for (float x = -rr; x < rr; x += SvmFogCell)
            for (float z = -rr; z < rr; z += SvmFogCell)
            {
                float cx = x + SvmFogCell * 0.5f, cz = z + SvmFogCell * 0.5f;
                if (cx * cx + cz * cz > (rr - SvmFogCell * 0.3f) * (rr - SvmFogCell * 0.3f)) continue;
                long k = ((long)Mathf.FloorToInt(cz / SvmFogCell) << 32) ^ (uint)Mathf.FloorToInt(cx / SvmFogCell);
                Color blk;
                blk = tok.TryGetValue(k, out blk) ? blk : new Color(0.86f, 0.84f, 0.76f);
                far.Add(new WorldGen.Box { min = new Vector3(z, 169.4f, x), max = new Vector3(z + SvmFogCell, 170f, x + SvmFogCell), col = blk });
            }
            skyFarGo = WorldGen.BuildBoxMesh(skyRoot, "SkyFar", far, gen.LitMat, gen.GlowMat, false, false);
            if (skyFarGo != null) skyFarGo.SetActive(false);
        }

        /// O Domo (elipsoide em volta do núcleo) empurra o jogador de volta para a superfície quando
        /// ele tenta entrar por fora — exceto no céu, em masmorras ou durante o corte (cutOn).
        void UpdateSkyDome()
        {
            if (player == null || inSky || gen == null || gen.realm != 0 || inDungeon || cutOn || !player.IsAlive) return;
            Vector3 p = player.transform.position;
            if (p.y < 91f || p.y > 301f) return;
            float dy = p.y - 170f;
            float qx = p.x / 395f, qz = p.z / 395f;
            float qy = dy / (dy >= 0f ? 130f : 78f);
            float e = qx * qx + qy * qy + qz * qz;
            if (e >= 1f) return;
            float len = Mathf.Sqrt(e);
            // Empurra para fora na direção radial; bem no centro, para baixo.
            Vector3 outward = len < 0.001f ? Vector3.down : new Vector3(qx, qy, qz) / len;
            outward *= 1.01f;
            Vector3 sur = new Vector3(outward.x * 395f, 170f + outward.y * (outward.y >= 0f ? 130f : 78f), outward.z * 395f);
            player.Teleport(sur);
            if ((outward.y < 0f && player.vy > 0f) || (outward.y > 0f && player.vy < 0f)) player.vy = 0f;
            player.knockVel = Vector3.zero;
            if (Time.time - domeFxT > 0.35f)
            {
                domeFxT = Time.time;
                Color g = new Color(0.55f, 0.9f, 1f, 0.85f);
                using (NetSync.Scope s = NetSync.Local())
                {
                    Fx.Burst(sur + Vector3.up * 1f, g, 18, 5f, 0.12f, 0.5f, 0.6f, 0.6f);
                    Fx.Ring(sur + Vector3.up * 1f, 0.6f, g, 28, 5f, 0.12f, 0.25f, 0.45f);
                }
                Sfx.Play(Snd.Click, 0.35f, 0.55f, 0f);
            }
            if (Time.time - domeMsgT > 6f)
            {
                domeMsgT = Time.time;
                Toast("Domo de Himmelstor", "a cidade só pode ser acessada pela Árvore Mãe", new Color(0.55f, 0.9f, 1f));
            }
        }

        public static Vector3 SmithyDoor => new Vector3(72f, 170f, -12.4f);      // porta da forja
    }
}
