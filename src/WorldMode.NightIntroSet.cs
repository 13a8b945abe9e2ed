/*
 * Ends the world intro and hands control back to the player, draws the footer narration with a
 * cross-fade between lines, and builds the burning night village out of coloured boxes. Builders
 * place pieces relative to NightO through NP, NB and NBox into box lists, which NMesh turns into
 * meshes under nightRoot. Each house gets four meshes, and NightHouseIgnite and then
 * NightHouseRuin switch which of them is visible. Ground decals sit on a stepped terrain height
 * from NightGroundAt. All random sizes, colours and branches draw from the shared nrng, so adding
 * or reordering a call shifts every value drawn after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Fading out is kept only when the intro was not skipped, the screen is still more than
        /// half faded and no start was chosen; otherwise the fade is cleared at once. Progress
        /// flags are written and saved before the player is restored. The player is teleported to
        /// IntroTreeSpot, and the camera snaps one unit above them at its current follow distance.
        /// Without a chosen start, the starter map opens at the origin and IntroLightOut may run
        /// over 1.1 s; with one, the main-quest banner is queued after 0.8 s.
        /// </summary>
        void FinishWorldIntro(bool skipped)
        {
            ClearIntroNight();
            introSilent = false;
            introMusic = Music.None;
            introDawn = false;
            cutNarr = false;
            IntroHideSkyPeople(false);
            bool fadeOut = !skipped && opFade > 0.5f && !Save.chosenStart;
            if (!fadeOut)
            {
                opFade = 0f;
                opFadeCol = Color.black;
            }
            Save.openDone = true;
            Save.openPlayed = false;
            Save.openStep = 8;
            Save.loreSeen = true;
            WorldSave.Save();
            KeyboardBrain.Unarmed = false;
            if (player != null)
            {
                player.enabled = true;
                player.lockFacing = false;
                if (player.model != null) player.model.root.gameObject.SetActive(true);
                player.invuln = 0f;
                inSky = false;
                SetSkyVisible(true);
                player.sitting = false;
                Vector3 face;
                Vector3 spot = IntroTreeSpot(out face);
                player.Teleport(spot);
                player.facing = face;
                CameraRig.I?.SnapTo(player.transform.position + Vector3.up, CameraRig.I.followDist);
                OpHideWeapon(player, false);
            }
            curZone = Zone.Unknown;
            RefreshMusic();
            if (!Save.chosenStart)
            {
                OpenStarterInMap(Vector3.zero);
                if (fadeOut)
                {
                    StartCoroutine(IntroLightOut(1.1f));
                    return;
                }
            }
            else
            {
                StartCoroutine(LyraBannerLater(0.8f));
            }
        }

        /// <summary>
        /// WaitForSeconds uses scaled time. mainStep is checked after the wait, so the banner is
        /// dropped if the quest advanced during the delay.
        /// </summary>
        IEnumerator LyraBannerLater(float t)
        {
            yield return new WaitForSeconds(t);
            if (Save.mainStep == 0)
                Fx.Banner("MISSÃO PRINCIPAL", "fale com o Ancião Thalor, na frente da Árvore Mãe", MainGold, 3.4f);
        }

        // Narração no rodapé: a linha anterior desvanece enquanto a nova entra.
        void DrawNarration(float bh)
        {
            // Unscaled time keeps the fades moving even when the game's time scale is zero.
            float now = Time.unscaledTime;
            // The previous line fades out linearly, from 1 to 0 over NarrOut seconds. Example: 0.4
            // s into a 0.8 s fade gives an alpha of 0.5.
            float prevA = narrPrev != null ? 1f - Mathf.Clamp01((now - narrPrevT) / NarrOut) : 0f;
            // The new line eases in with SmoothStep over NarrIn seconds, and an empty cutLine
            // counts as fully hidden.
            float curA = string.IsNullOrEmpty(cutLine) ? 0f : Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((now - narrT) / NarrIn));
            // Clearing narrPrev once its fade ends keeps later frames from drawing it again.
            if (prevA <= 0f) narrPrev = null;
            float alpha = Mathf.Max(curA, prevA);
            if (alpha <= 0.001f) return;
            // Width is capped at 1000 but shrinks to leave 80 px on each side on narrow screens.
            // The box sits 150 px above the bottom bar height bh.
            float w = Mathf.Min(1000f, Gui.W - 160f);
            var r = new Rect(Gui.W / 2f - w / 2f, Gui.H - bh - 150f, w, 132f);
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alpha);
            // The dark glow behind the text uses the stronger of the two alphas. Each line then
            // sets its own alpha in NarrText, and the saved GUI.color is restored afterwards.
            Gui.SoftGlow(new Rect(r.x - 40f, r.y + 8f, r.width + 80f, r.height - 16f), new Color(0f, 0f, 0f, 0.62f), 70f);
            if (prevA > 0f) NarrText(r, narrPrev, prevA);
            if (curA > 0f) NarrText(r, cutLine, curA);
            GUI.color = old;
        }

        static void NarrText(Rect r, string line, float a)
        {
            if (string.IsNullOrEmpty(line)) return;
            GUI.color = new Color(1f, 1f, 1f, a);
            Color shadow = new Color(0f, 0f, 0f, 0.85f);
            // Two shadow passes at offsets (+2,+2) and (-1,+1) sit under the main text, outlining
            // it on bright fire backgrounds. All three passes use size 27.
            Gui.ParaFit(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), line, 27, shadow, TextAnchor.MiddleCenter);
            Gui.ParaFit(new Rect(r.x - 1f, r.y + 1f, r.width, r.height), line, 27, shadow, TextAnchor.MiddleCenter);
            Gui.ParaFit(r, line, 27, new Color(1f, 0.96f, 0.86f, 1f), TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Converts a position local to the night scene into a world position by adding NightO.
        /// </summary>
        Vector3 NP(float x, float y, float z) { return NightO + new Vector3(x, y, z); }
        Vector3 NP(Vector3 l) { return NightO + l; }
        static Color NC(string h) { return VoxelFactory.Hex(h); }

        Color NJ(Color c, float k)
        {
            // One offset j, drawn from [-k, k], is added to all three channels, so only brightness
            // shifts and not hue. Alpha is forced to 1.
            float j = ((float)nrng.NextDouble() * 2f - 1f) * k;
            return new Color(Mathf.Clamp01(c.r + j), Mathf.Clamp01(c.g + j), Mathf.Clamp01(c.b + j), 1f);
        }

        /// <summary>
        /// Uniform value in [a, b); also works with a &gt; b, giving a value between them.
        /// </summary>
        float NR(float a, float b) { return a + (float)nrng.NextDouble() * (b - a); }

        static void NBox(List<WorldGen.Box> l, Vector3 a, Vector3 b, Color c, bool collide, bool glow = false)
        {
            // Corners are sorted with Min and Max, so callers may pass them in any order. Alpha is
            // forced opaque.
            c.a = 1f;
            l.Add(new WorldGen.Box { min = Vector3.Min(a, b), max = Vector3.Max(a, b), col = c, collide = collide, glow = glow });
        }

        void NB(List<WorldGen.Box> l, float cx, float cz, float hx, float hz, float y0, float y1, Color c, bool glow = false)
        {
            // Centre-and-half-extent box from y0 to y1, offset by NightO and never collidable.
            NBox(l, NP(cx - hx, y0, cz - hz), NP(cx + hx, y1, cz + hz), c, false, glow);
        }

        GameObject NMesh(string name, List<WorldGen.Box> l)
        {
            // Returns null for an empty list, which is why every caller null-checks the mesh
            // objects it keeps.
            if (l == null || l.Count == 0) return null;
            return WorldGen.BuildBoxMesh(nightRoot, name, l, gen != null ? gen.LitMat : null, gen != null ? gen.GlowMat : null, false, false);
        }

        void NightPine(float x, float z, float s)
        {
            // Trunk, then four tiers that shrink by 0.38·s and rise by 1.1·s. With s = 1 the
            // half-widths are 1.7, 1.32, 0.94 and 0.56, and the top reaches 5.6.
            NB(nbDeco, x, z, 0.2f * s, 0.2f * s, 0f, 1.6f * s, NC(""));
            for (int i = 0; i < 4; i++)
            {
                float half = (1.7f - i * 0.38f) * s;
                NB(nbDeco, x, z, half, half, (1.2f + i * 1.1f) * s, (2.3f + i * 1.1f) * s, NJ(NC("13221a"), 0.02f));
            }
        }

        void NightHouseBuild(float cx, float cz, float hx, float hz, float wall, Vector3 front, int seed, Color roofCol)
        {
            // body holds the intact house; calm and burn are alternate door and window fills; ruin
            // is the burnt shell. They become separate meshes so the house can swap states.
            var body = new List<WorldGen.Box>();
            var calm = new List<WorldGen.Box>();
            var burn = new List<WorldGen.Box>();
            var ruin = new List<WorldGen.Box>();
            // front picks the facing axis and its sign. faceAt is the coordinate of the front wall
            // plane, and faceHalf is half the width of that wall.
            bool alongX = Mathf.Abs(front.x) > 0.5f;
            float fs = alongX ? Mathf.Sign(front.x) : Mathf.Sign(front.z);
            float faceHalf = alongX ? hz : hx;
            float faceAt = alongX ? cx + fs * hx : cz + fs * hz;
            Color stone = NJ(NC("5c5852"), 0.04f);
            Color plaster = NJ(NC(""), 0.05f);
            NB(body, cx, cz, hx + 0.2f, hz + 0.2f, 0f, 0.6f, stone);
            // The ruin repeats the foundation darkened by 45%, since the body mesh is hidden in
            // the ruined state.
            NB(ruin, cx, cz, hx + 0.2f, hz + 0.2f, 0f, 0.6f, Color.Lerp(stone, Color.black, 0.45f));
            NB(body, cx, cz, hx, hz, 0.6f, wall, plaster);
            foreach (float ox in new float[] { -hx, hx })
                foreach (float oz in new float[] { -hz, hz })
                    NB(body, cx + ox, cz + oz, 0.18f, 0.18f, 0.6f, wall + 0.1f, NC("3a2618"));

            // porta
            NightFacade(body, 0f, 0.62f, 0.6f, 2.5f, 0f, 0.05f, NC("2a170c"), false, cx, cz, alongX, fs, faceAt);
            NightFacade(calm, 0f, 0.5f, 0.65f, 2.4f, 0.05f, 0.08f, NC("6a4428"), false, cx, cz, alongX, fs, faceAt);
            NightFacade(burn, 0f, 0.5f, 0.65f, 2.4f, 0.05f, 0.08f, NC(""), true, cx, cz, alongX, fs, faceAt);
            // janelas
            for (int s = -1; s <= 1; s += 2)
            {
                // The windows sit at ±58% of the front's half-width. Example: faceHalf 3 gives t =
                // ±1.74.
                float t = s * faceHalf * 0.58f;
                NightFacade(body, t, 0.55f, 1.45f, 2.55f, 0f, 0.05f, NC("2a170c"), false, cx, cz, alongX, fs, faceAt);
                NightFacade(calm, t, 0.42f, 1.55f, 2.45f, 0.05f, 0.08f, NC(""), true, cx, cz, alongX, fs, faceAt);
                NightFacade(burn, t, 0.42f, 1.55f, 2.45f, 0.05f, 0.08f, NC("ff7a22"), true, cx, cz, alongX, fs, faceAt);
            }

            // telhado em degraus
            for (int u = 0; u < 6; u++)
            {
                // Each roof step is 0.55 tall and 0.75 narrower along the facing axis, stopping
                // once the half-width reaches 0.25 or less. Example: a half-depth of 3 gives 3.6,
                // 2.85, 2.1, 1.35 and 0.6, so five steps.
                float half = (alongX ? hx : hz) + 0.6f - u * 0.75f;
                if (half <= 0.25f) break;
                Color rc = u % 2 == 0 ? roofCol : Color.Lerp(roofCol, Color.black, 0.15f);
                if (alongX)
                    NB(body, cx, cz, half, hz + 0.5f, wall + u * 0.55f, wall + (u + 1) * 0.55f, rc);
                else
                    NB(body, cx, cz, hx + 0.5f, half, wall + u * 0.55f, wall + (u + 1) * 0.55f, rc);
            }

            // chaminé
            float chimX = cx + (alongX ? -fs * 1.4f : 1.8f);
            float chimZ = cz + (alongX ? 1.2f : -fs * 1.2f);
            // The intact chimney rises 3.6 above the wall, while the ruin keeps a darker stump
            // that stops at wall + 1.2.
            NB(body, chimX, chimZ, 0.35f, 0.35f, wall, wall + 3.6f, stone);
            NB(ruin, chimX, chimZ, 0.35f, 0.35f, 0.6f, wall + 1.2f, Color.Lerp(stone, Color.black, 0.5f));

            // tocos de parede queimados
            for (int side = 0; side < 4; side++)
            {
                // Sides 0 and 1 are the walls at cx∓hx, running along z; sides 2 and 3 are the
                // walls at cz∓hz. Each wall becomes 0.8-long stubs with random tops between 0.8
                // and 2.5.
                bool xSide = side < 2;
                float at = xSide ? cx + (side == 0 ? -hx : hx) : cz + (side == 2 ? -hz : hz);
                float span = xSide ? hz : hx;
                for (float t = -span; t < span - 0.01f; t += 0.8f)
                {
                    float top = 0.6f + NR(0.2f, 1.9f);
                    Color c = Color.Lerp(NC("24180f"), NC("120b07"), (float)nrng.NextDouble());
                    if (xSide)
                        NBox(ruin, NP(at - 0.2f, 0.6f, cz + t), NP(at + 0.2f, top, cz + t + 0.8f), c, false);
                    else
                        NBox(ruin, NP(cx + t, 0.6f, at - 0.2f), NP(cx + t + 0.8f, top, at + 0.2f), c, false);
                    // About 35% of stubs get a glowing cap. It is 0.21 thick against the stub's
                    // 0.2, so it shows over the stub's top.
                    if (nrng.NextDouble() < 0.35)
                    {
                        if (xSide)
                            NBox(ruin, NP(at - 0.21f, top - 0.08f, cz + t), NP(at + 0.21f, top, cz + t + 0.8f), NC("ff5a14"), false, true);
                        else
                            NBox(ruin, NP(cx + t, top - 0.08f, at - 0.21f), NP(cx + t + 0.8f, top, at + 0.21f), NC("ff5a14"), false, true);
                    }
                }
            }

            // entulho por dentro
            for (int i = 0; i < 12; i++)
            {
                // Debris stays at least 0.5 inside the walls. Every third piece (i = 0, 3, 6, 9)
                // gets a glowing ember.
                float dx = cx + NR(-hx + 0.5f, hx - 0.5f);
                float dz = cz + NR(-hz + 0.5f, hz - 0.5f);
                float half = NR(0.25f, 0.7f);
                NB(ruin, dx, dz, half, half * 0.5f, 0.6f, 0.6f + NR(0.15f, 0.5f), NC("17100b"));
                if (i % 3 == 0)
                    NB(ruin, dx, dz, 0.16f, 0.16f, 0.6f, 0.82f, NC(""), true);
            }

            var house = new NightHouse { c = new Vector3(cx, 0f, cz), front = front, hx = hx, hz = hz, wall = wall };
            house.whole = NMesh("Casa" + seed, body);
            house.calm = NMesh("CasaCalma" + seed, calm);
            house.burn = NMesh("CasaFogo" + seed, burn);
            house.ruin = NMesh("CasaRuina" + seed, ruin);
            // Only whole and calm start visible; NightHouseIgnite and NightHouseRuin show the
            // others later.
            if (house.burn != null) house.burn.SetActive(false);
            if (house.ruin != null) house.ruin.SetActive(false);
            // The light stands 2.2 units in front of the facade at height 2.
            house.light = NtLight(new Vector3(cx, 2f, cz) + front * ((alongX ? hx : hz) + 2.2f), NC(""), 9f, 0.7f, true);
            NightSmoke(new Vector3(chimX, wall + 3.8f, chimZ), 0.5f, 2.5f, 0.3f, false, true);
            float scale = seed == 99 ? 1.3f : 1f;
            // Seed 99 gets 1.3× the flame emission and size. The flame and smoke effects are kept
            // on the record so NightHouseIgnite can Play them.
            house.fireTop = NightFlames(house.c + new Vector3(0f, wall + 1.4f, 0f), new Vector3(hx * 1.6f, 1.4f, hz * 1.6f), 80f * scale, 2.8f * scale, false);
            house.fireFront = NightFlames(house.c + front * ((alongX ? hx : hz) + 0.2f) + Vector3.up * 2f, new Vector3(1.4f, 0.8f, 1.4f), 26f * scale, 1.5f, false);
            house.smoke = NightSmoke(house.c + new Vector3(0f, wall + 4f, 0f), 3.2f * scale, 6f * scale, 0.6f, true, false);
            nightHouses.Add(house);
        }

        void NightFamilyYard()
        {
            // Everything here is laid out relative to NightHome, mostly on its -z side.
            float x = NightHome.x;
            float z = NightHome.z;
            float halfW = 4f;
            float depth = 3.6f;
            NB(nbDeco, x, z - depth - 1f, halfW + 0.4f, 1f, 0f, 0.75f, NC("4a3420"));
            // cerca com portão no meio
            for (float g = -7f; g <= 7f; g += 1.2f)
            {
                // Posts run every 1.2 from -7 to 7 along z - 9.5. Those within 1.6 of centre
                // (-1.0, 0.2 and 1.4) are skipped to leave the gate gap, and the two rails cover
                // 1.8 to 7.0 on each side.
                if (Mathf.Abs(g) >= 1.6f)
                    NB(nbDeco, x + g, z - 9.5f, 0.07f, 0.07f, 0f, 0.9f, NC(""));
            }
            NB(nbDeco, x - 4.4f, z - 9.5f, 2.6f, 0.05f, 0.6f, 0.7f, NC(""));
            NB(nbDeco, x + 4.4f, z - 9.5f, 2.6f, 0.05f, 0.6f, 0.7f, NC(""));
            // horta
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 5; col++)
                {
                    // A 3×5 garden: low beds 0.7 apart in x and 1 apart in z, each with a jittered
                    // plant on top.
                    NB(nbDeco, x - 6.5f + col * 0.7f, z - 7.5f + row * 1f, 0.25f, 0.3f, 0f, 0.15f, NC(""));
                    NB(nbDeco, x - 6.5f + col * 0.7f, z - 7.5f + row * 1f, 0.12f, 0.12f, 0.15f, 0.45f, NJ(NC("35582a"), 0.05f));
                }
            }
            // varal
            NB(nbDeco, x + 5.2f, z - 6.5f, 0.06f, 0.06f, 0f, 2f, NC("4a3020"));
            // Two posts 2.2 apart, a line at 1.95–1.97 and two hanging cloths of different widths.
            NB(nbDeco, x + 7.4f, z - 6.5f, 0.06f, 0.06f, 0f, 2f, NC("4a3020"));
            NB(nbDeco, x + 6.3f, z - 6.5f, 1.1f, 0.02f, 1.95f, 1.97f, NC(""));
            NB(nbDeco, x + 5.9f, z - 6.5f, 0.3f, 0.02f, 1.4f, 1.95f, NC(""));
            NB(nbDeco, x + 6.7f, z - 6.5f, 0.22f, 0.02f, 1.55f, 1.95f, NC(""));
            // brinquedo de madeira
            float toyX = x + 1.3f;
            float toyZ = z - depth - 2.6f;
            // A small wooden toy made of a body, a neck, a head and four legs, with a board lying
            // beside it.
            NB(nbDeco, toyX, toyZ, 0.35f, 0.12f, 0.18f, 0.42f, NC("b07a48"));
            NB(nbDeco, toyX + 0.38f, toyZ, 0.1f, 0.1f, 0.38f, 0.7f, NC("b07a48"));
            NB(nbDeco, toyX + 0.5f, toyZ, 0.12f, 0.09f, 0.62f, 0.78f, NC("a06a3a"));
            foreach (float lx in new float[] { -0.25f, 0.25f })
                foreach (float lz in new float[] { -0.09f, 0.09f })
                    NB(nbDeco, toyX + lx, toyZ + lz, 0.04f, 0.04f, 0f, 0.2f, NC(""));
            NB(nbDeco, toyX - 0.1f, toyZ + 0.5f, 0.55f, 0.04f, 0f, 0.05f, NC("6a4428"));
        }

        void NightHouseIgnite(NightHouse h, bool big)
        {
            // The lit flag makes ignition happen once; later calls return immediately. whole stays
            // visible, and only the door and window fills swap from calm to burn.
            if (h == null || h.lit) return;
            h.lit = true;
            if (h.calm != null) h.calm.SetActive(false);
            if (h.burn != null) h.burn.SetActive(true);
            float scale = big ? 1.3f : 1f;
            if (h.fireTop != null) h.fireTop.Play();
            if (h.fireFront != null) h.fireFront.Play();
            if (h.smoke != null) h.smoke.Play();
            if (h.light != null)
            {
                h.light.color = NC("");
                // big scales the light's range and intensity by 1.3 and adds an explosion sound.
                h.light.range = 18f * scale;
                var flicker = h.light.GetComponent<OpenFlicker>();
                // When an OpenFlicker is attached, its baseI is set; otherwise the Light's
                // intensity is set directly.
                if (flicker != null) flicker.baseI = 2.4f * scale;
                else h.light.intensity = 2.4f * scale;
                // h.c is local, so NP moves the light to one unit above the wall top in world
                // space.
                h.light.transform.position = NP(h.c + Vector3.up * (h.wall + 1f));
            }
            if (big) Sfx.Play(Snd.Explosion, 0.18f, 0.4f, 0f);
        }

        void NightHouseRuin(NightHouse h)
        {
            // Ruin does not check or reset lit, and it does not stop the flame or smoke effects
            // started by NightHouseIgnite.
            if (h == null) return;
            if (h.whole != null) h.whole.SetActive(false);
            if (h.calm != null) h.calm.SetActive(false);
            if (h.burn != null) h.burn.SetActive(false);
            if (h.ruin != null) h.ruin.SetActive(true);
            if (h.light != null)
            {
                // The light drops to 1.6 above the ground with intensity 0.9 and range 9.
                h.light.transform.position = NP(h.c + Vector3.up * 1.6f);
                var flicker = h.light.GetComponent<OpenFlicker>();
                if (flicker != null) flicker.baseI = 0.9f;
                else h.light.intensity = 0.9f;
                h.light.range = 9f;
            }
        }

        Light NtLight(Vector3 local, Color c, float range, float intensity, bool flicker)
        {
            var go = new GameObject("LuzDaNoite");
            // Parenting keeps the light under nightRoot. The world position is then set directly
            // to NightO + local.
            go.transform.SetParent(nightRoot, false);
            go.transform.position = NP(local);
            var l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            // A pixel-lit point light with no shadows. Flickering lights store their starting
            // intensity in baseI, and every light is tracked in ntLights.
            l.renderMode = LightRenderMode.ForcePixel;
            if (flicker) go.AddComponent<OpenFlicker>().baseI = intensity;
            ntLights.Add(l);
            return l;
        }

        static float NightGroundAt(float x, float z)
        {
            // Snaps to a 3-unit grid starting at -102, so height is constant per cell. Example: x
            // = 4 gives floor(106 / 3) = 35, so gx = 3.
            float gx = -102f + Mathf.Floor((x + 102f) / 3f) * 3f;
            float gz = -102f + Mathf.Floor((z + 102f) / 3f) * 3f;
            // The road strip holds cells with gx of -3 or 0 and gz between -100 and 25. The plaza
            // is a radius-5 disc around (0, 23), measured from cell centres. Both stay flat at 0.
            bool onRoad = Mathf.Abs(gx + 1.5f) < 2.6f && gz > -100f && gz < 25f;
            bool onPlaza = new Vector2(gx + 1.5f, gz + 1.5f - 23f).magnitude < 5f;
            if (onRoad || onPlaza) return 0f;
            // Other cells get Perlin noise scaled by 0.25, so small bumps of about a quarter unit.
            return Mathf.PerlinNoise(gx * 0.08f + 3f, gz * 0.08f) * 0.25f;
        }

        static float NightGroundMax(float x, float z, float hx, float hz)
        {
            // Takes the highest of the four corner heights, so a flat decal is never buried at any
            // corner.
            return Mathf.Max(Mathf.Max(NightGroundAt(x - hx, z - hz), NightGroundAt(x + hx, z - hz)),
                             Mathf.Max(NightGroundAt(x - hx, z + hz), NightGroundAt(x + hx, z + hz)));
        }

        void NightFlat(float x, float z, float hx, float hz, float lift, Color c, bool glow = false)
        {
            float y = NightGroundMax(x, z, hx, hz) + lift;
            // A 0.02-thick slab whose top sits lift above that height. Different lifts keep
            // stacked decals from overlapping.
            NBox(nbDeco, NP(x - hx, y - 0.02f, z - hz), NP(x + hx, y, z + hz), c, false, glow);
        }

        void NightCrackLine(float x, float z, float ang, float len, float w0, int depth = 0)
        {
            float run = 0f;
            Color edge = NC("160a1e");
            Color core = NC("");
            Color hotCore = NC("");
            // Walks in 0.2 steps. There is a 20% chance per step of turning by up to ±0.75 rad,
            // and the width tapers from w0 to 0.05.
            while (run < len)
            {
                if (nrng.NextDouble() < 0.2) ang += NR(-0.75f, 0.75f);
                x += Mathf.Sin(ang) * 0.2f;
                z += Mathf.Cos(ang) * 0.2f;
                run += 0.2f;
                float w = Mathf.Lerp(w0, 0.05f, run / len);
                NightFlat(x, z, w + 0.05f, w + 0.05f, 0.02f, edge);
                // The first 30% of the crack uses hotCore, and every step draws a wider dark edge
                // under a glowing core.
                NightFlat(x, z, w * 0.55f, w * 0.55f, 0.035f, run < len * 0.3f ? hotCore : core, true);
                // There is a 5% chance per step of a branch with 0.4 of the length and 0.8 of the
                // width. Branching needs depth < 2, len > 1.6 and run > 0.8; calls made with depth
                // 2 never branch.
                if (depth < 2 && len > 1.6f && run > 0.8f && nrng.NextDouble() < 0.05)
                    NightCrackLine(x, z, ang + (nrng.NextDouble() < 0.5 ? -1f : 1f) * NR(0.6f, 1.1f), len * 0.4f, w * 0.8f, depth + 1);
            }
        }

        void NightRuinDecor()
        {
            // manchas de fuligem ao longo da rua
            for (int i = 0; i < 34; i++)
            {
                // The first 20 soot patches fall on the road within ±2.2; the other 14 alternate
                // sides, 4.4 to 6.6 out. Every fourth patch gets a glowing ember.
                float x = i < 20 ? NR(-2.2f, 2.2f) : (i % 2 == 0 ? -1f : 1f) * NR(4.4f, 6.6f);
                float z = NR(-31f, 21f);
                float hx = NR(0.5f, 1.6f);
                float hz = NR(0.5f, 1.6f);
                Color c = Color.Lerp(NC("120c0a"), NC("221812"), (float)nrng.NextDouble());
                NightFlat(x, z, hx, hz, 0.012f, c);
                if (i % 4 == 0)
                    NightFlat(x + NR(-0.3f, 0.3f), z + NR(-0.3f, 0.3f), 0.12f, 0.12f, 0.03f, NC(""), true);
            }

            // cratera do Rift
            Vector3 rift = NightRifts[0];
            // A 15×15 grid of roughly 1-unit tiles around the first rift. A tile is kept when its
            // distance is within 6.5 plus jitter, and tiles darken toward the centre.
            for (float dx = -7f; dx <= 7f; dx++)
            {
                for (float dz = -7f; dz <= 7f; dz++)
                {
                    float dist = new Vector2(dx, dz).magnitude;
                    if (dist <= 6.5f + NR(-0.6f, 0.4f))
                    {
                        Color c = Color.Lerp(NC("0c0710"), NC("1c1420"), Mathf.Clamp01(dist / 6.5f) + NR(-0.1f, 0.1f));
                        NightFlat(rift.x + dx, rift.z + dz, 0.52f, 0.52f, 0.01f, c);
                    }
                }
            }
            // Nine cracks at equal angles with ±0.2 rad jitter, each 7 to 12 long.
            for (int i = 0; i < 9; i++)
                NightCrackLine(rift.x, rift.z, i / 9f * Mathf.PI * 2f + NR(-0.2f, 0.2f), NR(7f, 12f), 0.2f);

            // pegadas queimadas
            for (int i = 0; i < 16; i++)
            {
                // Sixteen prints alternate between x = ±0.85, from z = 23.2 down to 23.2 - 15·2.7
                // = -17.3. Toes sit at -z, so the tracks lead that way.
                float fx = i % 2 == 0 ? -0.85f : 0.85f;
                float fz = 23.2f - i * 2.7f;
                NightFlat(fx, fz, 0.55f, 0.9f, 0.015f, NC(""));
                for (int toe = -1; toe <= 1; toe++)
                    NightFlat(fx + toe * 0.36f, fz - 1.05f, 0.13f, 0.2f, 0.016f, NC(""));
                for (int k = 0; k < 2; k++)
                    NightCrackLine(fx, fz, NR(0f, Mathf.PI * 2f), NR(1.1f, 2.2f), 0.09f, 2);
            }

            // A single scar running from z 22 to -13 beside the footprints.
            NightDragScar(-1.3f, 22f, -13f);

            // escombros dos dois lados da primeira casa
            for (int side = -1; side <= 1; side += 2)
            {
                // The +x side is centred 2 further along z. PEmber sets the number of pieces per
                // side.
                float zc = NightHouseZ[0] + (side > 0 ? 2f : 0f);
                for (int i = 0; i < PEmber; i++)
                {
                    float x = side * NR(3.6f, 6.4f);
                    float z = zc + NR(-3.2f, 3.2f);
                    float size = NR(0.18f, 0.5f);
                    float ground = NightGroundMax(x, z, size, size);
                    // Every third piece is darkened stone, and every fifth also gets a thin
                    // glowing upright.
                    Color c = i % 3 == 0
                        ? Color.Lerp(NC("5c5852"), Color.black, NR(0.3f, 0.6f))
                        : Color.Lerp(NC(""), NC("140c08"), (float)nrng.NextDouble());
                    NBox(nbDeco, NP(x - size, ground, z - size * NR(0.5f, 1.4f)), NP(x + size, ground + size * NR(0.4f, 1f), z + size * NR(0.5f, 1.4f)), c, false);
                    if (i % 5 == 0)
                        NBox(nbDeco, NP(x - 0.1f, ground, z - 0.1f), NP(x + 0.1f, ground + size + 0.12f, z + 0.1f), NC(""), false, true);
                }
            }

            // pedestal da Galeria da Morada
            float bx = -4.6f;
            float bz = -18f;
            // The pedestal's base and top slab. The top is offset 0.2 in x.
            NB(nbDeco, bx, bz, 1.2f, 0.7f, 0f, 0.55f, NC("3a2618"));
            NB(nbDeco, bx + 0.2f, bz + 0.05f, 1.1f, 0.6f, 0.55f, 0.62f, NC("22160e"));
            for (int i = 0; i < 10; i++)
            {
                float a = i / 10f * Mathf.PI * 2f;
                // A ring of ten stones with radius 0.55 around (bx+1.9, bz+1.3), plus a centre
                // stone.
                NB(nbDeco, bx + 1.9f + Mathf.Cos(a) * 0.55f, bz + 1.3f + Mathf.Sin(a) * 0.55f, 0.09f, 0.09f, 0f, 0.12f, NC("2e2218"));
            }
            NB(nbDeco, bx + 1.9f, bz + 1.3f, 0.1f, 0.1f, 0f, 0.14f, NC("1a120c"));
            for (int i = 0; i < 6; i++)
            {
                float px = bx + NR(-2.5f, 2.8f);
                float pz = bz + NR(-2.2f, 2.4f);
                bool plankX = i % 2 == 0;
                NB(nbDeco, px, pz, plankX ? 0.8f : 0.1f, plankX ? 0.1f : 0.8f, 0f, 0.08f, Color.Lerp(NC("4a3020"), Color.black, NR(0.2f, 0.6f)));
            }
            // Five boards scattered near the yard fence line, about 9.2 in front of NightHome.
            for (int i = 0; i < 5; i++)
                NB(nbDeco, NightHome.x + NR(-3f, 3f), NightHome.z - 9.2f + NR(-0.8f, 0.8f), 0.7f, 0.06f, 0f, 0.07f, NC("3a2818"));
        }

        void NightDragScar(float x, float zFrom, float zTo)
        {
            Color dark = NC("140a1c");
            Color glow = NC("");
            Color hot = NC("");
            // dir lets the scar run either way along z. When zFrom equals zTo the loop condition
            // is false at once, so nothing is drawn.
            float dir = Mathf.Sign(zTo - zFrom);
            for (float z = zFrom; dir * (zTo - z) > 0f; z += dir * 0.2f)
            {
                // A sine wobble of 0.08 plus ±0.03 jitter keeps the line from looking ruled.
                // Example: 22 to -13 takes 175 steps.
                float sx = x + Mathf.Sin(z * 2.3f) * 0.08f + NR(-0.03f, 0.03f);
                NightFlat(sx, z, 0.17f, 0.12f, 0.02f, dark);
                NightFlat(sx, z, 0.06f, 0.11f, 0.034f, nrng.NextDouble() < 0.2 ? hot : glow, true);
                // Each step has a 5% chance of a side crack; depth 2 keeps it from branching.
                if (nrng.NextDouble() < 0.05)
                    NightCrackLine(sx, z, (nrng.NextDouble() < 0.5 ? -1f : 1f) * NR(1f, 2f), NR(0.6f, 1.4f), 0.06f, 2);
            }
        }
    }
}
