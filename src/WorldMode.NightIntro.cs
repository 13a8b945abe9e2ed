using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Abertura do mundo: a Noite Sem Lua (a aldeia queimada pelo Lorde Fraturado) e a chegada a
    // Drazyg. O cenário da noite fica longe do mundo, em coordenadas locais a partir de NightO.
    public partial class WorldMode : MonoBehaviour
    {
        // ---- cenário da noite ----
        static readonly Vector3 NightO = new Vector3(0f, 900f, 0f);       // origem da aldeia (acima de tudo)
        static readonly Vector3 NightHome = new Vector3(0f, 0f, 30f);     // a casa da família, no fim da estrada
        static readonly float[] NightHouseZ = { 14f, 2f, -10f, -22f };    // fileiras de casas dos dois lados da estrada
        static readonly Vector3[] NightRifts =                            // fendas de onde saem os Fraturados
        {
            new Vector3(0f, 0f, -40f), new Vector3(-26f, 0f, 6f), new Vector3(27f, 0f, -14f),
        };

        Transform nightRoot;
        System.Random nrng;
        List<WorldGen.Box> nbDeco;
        static Material nightAdd, nightAlpha;
        static Texture2D waveTex;
        Transform prevVfxRoot;

        // a espada do lorde arrastada pelo chão
        Transform lordSword, lordTip;
        Quaternion lordSwordRot;
        bool lordSwordInit, lordMarkOn;
        Vector3 lordMark;
        float lordSparkT;

        // ---- estado da cena ----
        bool introNightOn, introDawn, introSilent;
        Music introMusic;
        bool cutSkip, cutNarr, cutDrive;
        string cutLine;
        string narrPrev;
        float narrT, narrPrevT;

        // Porta ou janela na fachada da frente: t ao longo da fachada (meia-largura halfW), de y0 a y1,
        // saindo da parede de d0 a d1.
        void NightFacade(List<WorldGen.Box> l, float t, float halfW, float y0, float y1, float d0, float d1, Color c, bool glow,
                         float cx, float cz, bool alongX, float fs, float faceAt)
        {
            if (alongX) NBox(l, NP(faceAt + fs * d0, y0, cz + t - halfW), NP(faceAt + fs * d1, y1, cz + t + halfW), c, false, glow);
            else NBox(l, NP(cx + t - halfW, y0, faceAt + fs * d0), NP(cx + t + halfW, y1, faceAt + fs * d1), c, false, glow);
        }

        // ---- A Noite Sem Lua: o lorde sai da fenda e sobe a estrada até a casa da família ----
        IEnumerator CutNightAttack()
        {
            opFadeCol = Color.black; opFade = 1f;
            IntroHideSkyPeople(true);
            inSky = false;
            yield return BuildNightWorld();
            if (nightRoot == null) yield break;
            introNightOn = true;
            if (Background.I != null) Background.I.homeSky = 2;
            curZone = (Zone)255;
            introMusic = Music.Forgotten;
            Sfx.PlayMusic(introMusic);

            Vector3 rift = NightRifts[0];
            NightPuppet lord = NightMob("Cavaleiro do Trovão", rift, 0f, 1.35f);
            if (lord != null) lordTip = NightLordGear(lord.f, out lordSword);
            var mobs = new List<NightPuppet>();
            for (int i = 0; i < NightRifts.Length; i++)
                for (int k = 0; k < 3; k++)
                {
                    Vector3 at = NightRifts[i] + new Vector3(NR(-3.5f, 3.5f), 0f, NR(-3.5f, 3.5f));
                    at.y = NightGroundAt(at.x, at.z);
                    NightPuppet m = NightMob(k == 0 ? "Lobo Sombrio" : "Espectro Esquecido", at, NR(0f, 360f), NR(0.9f, 1.15f));
                    if (m != null) mobs.Add(m);
                }
            float clock = 0f;

            // 1) a aldeia ainda calma
            Narrate(IntroLines[0]);
            yield return CutShot(7f,
                k => NP(-6f + k * 4f, 10f - k * 3f, -34f + k * 16f),
                k => NP(0f, 2f, NightHome.z),
                50f, k => { opFade = 1f - Mathf.Clamp01(k / 0.2f); clock += Time.deltaTime; NightMobsTick(clock); });
            opFade = 0f;

            // 2) as fendas se abrem
            Sfx.Play(Snd.Explosion, 0.25f, 0.5f, 0f);
            CorruptVfx.Crack(NP(rift), 4f, CorruptVfx.Purple, 10f);
            NightMobRise(lord);
            float wave = 0f;
            int risen = 0;
            yield return CutShot(5f,
                k => NP(rift.x + 9f, 4.5f, rift.z + 14f - k * 2f),
                k => NP(rift.x, 2f + k, rift.z),
                45f, k =>
                {
                    clock += Time.deltaTime; wave += Time.deltaTime;
                    if (wave > 0.45f && risen < mobs.Count) { wave = 0f; NightMobRise(mobs[risen]); NightMobWalk(mobs[risen], mobs[risen].from + (NightHome - mobs[risen].from).normalized * 10f, clock, 6f); risen++; }
                    NightMobsTick(clock);
                });
            for (; risen < mobs.Count; risen++) NightMobRise(mobs[risen]);

            // 3) o lorde sobe a estrada arrastando a espada; as casas pegam fogo quando ele passa
            Narrate(IntroLines[1]);
            Vector3 goal = new Vector3(-0.6f, 0f, NightHome.z - 8f);
            const float walk = 9f;
            NightMobWalk(lord, goal, clock, walk);
            yield return CutShot(walk,
                k => NP(7f, 3.5f + k, Mathf.Lerp(rift.z + 6f, goal.z - 12f, k)),
                k => lord != null && lord.f != null ? lord.f.transform.position + Vector3.up * 2f : NP(goal),
                50f, k =>
                {
                    clock += Time.deltaTime;
                    NightMobsTick(clock);
                    if (lord != null) DragLordSword(lord.f);
                    float lz = lord != null && lord.f != null ? lord.f.transform.position.z - NightO.z : goal.z;
                    foreach (NightHouse h in nightHouses)
                        if (h != null && !h.lit && h.c.z != NightHome.z && lz > h.c.z - 4f) NightHouseIgnite(h, false);
                });

            // 4) a casa da família
            NightHouse home = null;
            foreach (NightHouse h in nightHouses) if (h != null && h.c.z == NightHome.z && h.c.x == NightHome.x) home = h;
            NightHouseIgnite(home, true);
            Fx.Flash(new Color(1f, 0.55f, 0.2f), 0.5f);
            yield return CutShot(4.5f,
                k => NP(NightHome.x + 6f, 2.2f + k * 2f, NightHome.z - 16f - k * 3f),
                k => NP(NightHome.x, 3f, NightHome.z),
                48f, k => { clock += Time.deltaTime; NightMobsTick(clock); if (lord != null) DragLordSword(lord.f); });
            foreach (NightHouse h in nightHouses) NightHouseRuin(h);
            yield return CutShot(3f,
                k => NP(NightHome.x - 5f, 3f, NightHome.z - 13f),
                k => NP(NightHome.x, 1.5f, NightHome.z),
                48f, k => { opFadeCol = Color.black; opFade = Mathf.Clamp01((k - 0.4f) / 0.6f); });
            opFade = 1f;
            Narrate(null);
        }

        // ---- chegada a Drazyg: amanhece e o voo vai até a Árvore Mãe ----
        IEnumerator CutArriveDrazyg()
        {
            introDawn = true;
            yield return IntroMotherTree();
        }
    }
}
