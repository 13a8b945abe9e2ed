/*
 * Builds and runs the player's home island: stone portal and bell altar models made of boxes, the
 * network requests and replies that open one's own or another player's island, and the sea floor,
 * portal, resource points, edge push-back and swimming while there. RequestHome records
 * homePendingAt and sends a request. OnHomeData either refreshes the island already shown or,
 * inside a 15 second window, calls EnterHome. EnterHome saves the return point, switches the
 * shared dungeon state into home mode and builds the view, sea floor, features and neighbors.
 * ClearHome undoes that state and tells the server, and LeaveHomeTo puts the player back at the
 * saved point; homeView, homeIts and the pending fields are shared by all of these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelvaNex
{
    // =====================================================================
    //  MODO MUNDO — Ilha do Lar: portal, fundo do mar, convites e visitas.
    //  Cada jogador tem uma ILHA (chave "isl:..."). O dono pode liberar
    //  o acesso para amigos/família e receber visitas.
    // =====================================================================
    public partial class WorldMode : MonoBehaviour
    {
        // --- Portal de pedra sobre uma plataforma de calcário: pilares com
        //     glifo espiral, lintel com folhagem, placas neon nas duas faces,
        //     sino animado no topo e um portal animado no meio.
        Transform HomePortalModel(Transform parent, Vector3 pos, float yaw, bool light = true)
        {
            // Root pivot for the whole model; every part below is placed in its local space, so
            // pos and yaw move and turn everything together.
            var p = new GameObject("Portal da Ilha do Lar").transform;
            p.SetParent(parent, false);
            p.position = pos;
            p.rotation = Quaternion.Euler(0f, yaw, 0f);
            // buildRec is replaced by a dictionary holding one empty box list keyed by this root
            // before any part is made, and FlushRec runs only after the last part; whatever
            // buildRec held before is dropped here, unlike HomeBellAltar, which puts the caller's
            // value back.
            buildRec = new Dictionary<Transform, List<WorldGen.Box>> { { p, new List<WorldGen.Box>() } };

            var drk = C("393532");
            var lit = C("565049");
            var stn = C("9a9488");
            var ply = C("8a6040");
            var lef = C("2dc564");
            var led = C("1a9455");
            var glow = C("6fbf62");
            var neon = C("8affc0");
            var pale = C("c8ffe0");
            var glass = C("c8e040");

            // plataforma de calcário e degraus mais estreitos
            HC(p, new Vector3(0f, 0.15f, 0f), new Vector3(8.2f, NarrOut, GalHAx1), stn, false, true, true);
            HC(p, new Vector3(0f, 0.42f, 0.2f), new Vector3(7f, 0.26f, RippleSpeed), lit, false, true, true);
            // Three steps per side, moving inward and up: for i = 0, 1, 2 the z offset is
            // side*3.26, side*2.88 and side*2.5, the center height 0.1, 0.22, 0.34 and the box
            // height 0.12, 0.24, 0.36, with colors alternating drk, lit, drk.
            foreach (int side in new[] { -1, 1 })
            {
                for (int i = 0; i < 3; i++)
                    HC(p, new Vector3(0f, 0.1f + i * 0.12f, side * (2.5f + (2 - i) * 0.38f)),
                        new Vector3(RippleSpeed - i * NarrOut, 0.12f + i * 0.12f, 0.4f), i % 2 == 0 ? drk : lit, false, true, true);
                // lajes ao longo do comprimento
                for (int s = 0; s < 9; s++)
                    HC(p, new Vector3(-3.2f + s * 0.8f, 0.56f, side < 0 ? -1.45f : 1.85f),
                        new Vector3(RollTime, 0.02f, 0.14f), C("6a6059"), true, false, false);
            }

            // --- PILARES: bases, fustes, anéis e glifo espiral
            foreach (int side in new[] { -1, 1 })
            {
                // Pillars stand at x = ±RuneR and share the z offset 0.2 used by the platform
                // slabs, so they line up with the platform center.
                float bx = side * RuneR;
                HC(p, new Vector3(bx, 0.8f, 0.2f), new Vector3(1.3f, 0.5f, 1.3f), lit, false, true, true);
                HC(p, new Vector3(bx, 3.1f, 0.2f), new Vector3(0.9f, 4.2f, 0.9f), drk, false, true, true);
                // Three rings per pillar at heights 1.6, 3.0 and 4.4.
                for (int f = 0; f < 3; f++)
                    HC(p, new Vector3(bx, 1.6f + f * 1.4f, 0.2f), new Vector3(1.02f, 0.14f, 1.02f), stn, false, false, true);
                HC(p, new Vector3(bx, 5.3f, 0.2f), new Vector3(1.25f, NarrOut, 1.25f), lit, false, false, true);
                // glifo espiral em volta do fuste, com bolinhas coloridas
                // a cada 3 voltas
                for (int g = 0; g < 12; g++)
                {
                    // Knob g sits at 0.9*g radians on a 0.5 radius circle around the pillar axis;
                    // the left pillar (side -1) starts 1.5 rad ahead so the two spirals are not
                    // mirror copies. At g = 11 the angle is 9.9 rad, about one and a half turns.
                    float a = g * 0.9f + (side > 0 ? 0f : 1.5f);
                    // Height is 1.2 + g*HouseFloorY, so each knob climbs the same amount above the
                    // last.
                    float y = 1.2f + g * HouseFloorY;
                    var q = new Vector3(bx + Mathf.Cos(a) * 0.5f, y, 0.2f + Mathf.Sin(a) * 0.5f);
                    HC(p, q, new Vector3(0.22f, NarrOut, 0.22f), g % 2 == 0 ? led : glow, false, false, true);
                    // Beads go on g = 1, 4, 7, 10; each is lifted 0.12 and pushed 0.1 further out
                    // along the direction from the axis point at the same height to the knob, so
                    // it sits on the knob's outer side.
                    if (g % 3 == 1)
                        HC(p, q + new Vector3(0f, 0.12f, 0f) + (q - new Vector3(bx, y, 0.2f)).normalized * 0.1f,
                            new Vector3(0.12f, 0.1f, 0.12f), C(g % 2 == 0 ? "ff9cc7" : "ffd23f"), false, false, true);
                }
                HC(p, new Vector3(side * 3.75f, RiftClose, -1.2f), new Vector3(RollTime, 0.5f, RollTime), C("c8704a"), false, false, true);
                HC(p, new Vector3(side * 3.75f, 1.2f, -1.2f), new Vector3(0.8f, NarrOut, 0.8f), led, false, false, true);
                // The four dots form a 2x2 grid: z % 2 - 0.5 gives -0.5, 0.5, -0.5, 0.5 on x and
                // the integer z / 2 - 0.5 gives -0.5, -0.5, 0.5, 0.5 on z, each scaled by GlBallR;
                // colors alternate with z % 2.
                for (int z = 0; z < 4; z++)
                    HC(p, new Vector3(side * 3.75f + (z % 2 - 0.5f) * GlBallR, 1.42f, -1.2f + (z / 2 - 0.5f) * GlBallR),
                        new Vector3(0.14f, 0.12f, 0.14f), C(z % 2 == 0 ? "ff5a6a" : "ffffff"), false, false, true);
                // lanterna: haste com globo aceso
                HC(p, new Vector3(side * KPersp, 5.25f, -0.35f), new Vector3(0.04f, 0.5f, 0.04f), lef, false, false, true);
                HC(p, new Vector3(side * KPersp, 4.85f, -0.35f), new Vector3(NarrOut, GlBallR, NarrOut), C("ffe8a0"), true, false, true);
                HC(p, new Vector3(side * KPersp, 5.06f, -0.35f), new Vector3(GlBallR, 0.06f, GlBallR), lef, false, false, true);
            }
            // lintel
            HC(p, new Vector3(0f, 5.65f, 0.2f), new Vector3(7f, 0.5f, 1.4f), ply, false, true, true);
            // The lintel is centered at z 0.2 with depth 1.4, so its front face is at z -0.5; this
            // strip at -0.52 sits just in front of it.
            HC(p, new Vector3(0f, 5.65f, -0.52f), new Vector3(7.1f, 0.1f, 0.04f), C("c08a52"), false, false, true);
            // folhagem: domo de camadas (sem colisão)
            for (int i = 0; i < 3; i++)
                HC(p, new Vector3(0f, 6.05f + i * 0.26f, 0.2f), new Vector3(7.6f - i * 1.6f, 0.28f, 2f - i * 0.35f),
                    i % 2 == 0 ? glass : C("347a5c"), false, false, true);
            // bandeirinha (âmbar) no topo
            HC(p, new Vector3(0f, 6.9f, 0.2f), new Vector3(1.6f, 0.24f, 0.8f), C("d9b75a"), false, false, true);
            // placas com disco neon nas duas faces do lintel
            HC(p, new Vector3(0f, SvReach, -0.62f), new Vector3(0.9f, 0.9f, 0.2f), C("d9b75a"), false, false, true);
            // Each face gets a plate and a thinner disc 0.12 further out: front plate at -0.62
            // with disc at -0.74, back plate at 1.02 with disc at 1.14, so neither disc ends up
            // inside its plate.
            HC(p, new Vector3(0f, SvReach, -0.74f), new Vector3(0.56f, 0.56f, 0.06f), neon, true, false, true);
            HC(p, new Vector3(0f, SvReach, 1.02f), new Vector3(0.9f, 0.9f, 0.2f), C("d9b75a"), false, false, true);
            HC(p, new Vector3(0f, SvReach, 1.14f), new Vector3(0.56f, 0.56f, 0.06f), neon, true, false, true);
            // Two portal surfaces on separate pivots, built with the same color, size and pale
            // tint; the second sits at z GlBallR and is yawed by TreeGuideArtS.
            var portalFx = VoxelFactory.Pivot(p, new Vector3(0f, HeroDmg, 0.12f), "HomePortalFx")
                .gameObject.AddComponent<RaidPortalFx>();
            portalFx.Build(C("7dd47a"), 0.55f, pale, false);
            var portalFxB = VoxelFactory.Pivot(p, new Vector3(0f, HeroDmg, GlBallR), "HomePortalFxB");
            portalFxB.localRotation = Quaternion.Euler(0f, TreeGuideArtS, 0f);
            portalFxB.gameObject.AddComponent<RaidPortalFx>().Build(C("7dd47a"), 0.55f, pale, false);
            // The bell hangs from an animated pivot at height 8, and its parts use offsets
            // relative to that pivot so they move with it; RingHomeBell looks for a HomeAnim on
            // the bell transform it is given.
            var bell = AnimPart(p, new Vector3(0f, 8.0f, 0.2f), 4, 0.8f, 0.18f, Vector3.up);
            HC(bell, new Vector3(0f, -0.35f, 0f), new Vector3(1.4f, 0.5f, 1.4f), ply, false, false, true);
            HC(bell, new Vector3(0f, -0.75f, 0f), new Vector3(0.8f, 0.4f, 0.8f), stn, false, false, true);
            HC(bell, new Vector3(0f, -0.05f, 0f), new Vector3(1.5f, 0.14f, 1.5f), lit, false, false, true);
            HC(bell, new Vector3(-0.25f, NarrOut, 0.1f), new Vector3(0.6f, 0.5f, 0.6f), C("f4efe4"), false, false, true);
            HC(bell, new Vector3(-0.25f, 0.65f, 0.1f), new Vector3(0.75f, 0.2f, 0.75f), C("c8403a"), false, false, true);
            HC(bell, new Vector3(NarrIn, NarrOut, HomeSeaLevel), new Vector3(0.1f, 0.5f, 0.1f), drk, false, false, true);
            HC(bell, new Vector3(NarrIn, 0.65f, HomeSeaLevel), new Vector3(0.5f, 0.4f, 0.5f), led, false, false, true);
            // Called once, after every part including the bell's has been made.
            FlushRec();
            // RuneCircle gets a world point: the local offset (0, 0.57, 0.2), just above the upper
            // slab's top at 0.42 + 0.13 = 0.55, is turned by the portal's rotation and added to
            // pos, so the circle follows the model at any yaw.
            RuneCircle.Create(p, pos + p.rotation * new Vector3(0f, 0.57f, 0.2f), RuneTrigger, new Color(0.55f, 1f, 0.8f, 0.6f), 12f);
            if (light)
                AddNightGlow(pos + Vector3.up * 2.8f, neon, 10f, 1f, true, 0.6f, 6f, pos, 0.05f, 0f, 0.5f);
            // Callers passing light = false, as BuildHomeFeatures does, get the model without its
            // night glow.
            return p;
        }

        // --- Altar com sino e martelo animado; devolve o martelo. ---
        Transform HomeBellAltar(Transform p, bool solid)
        {
            // The caller's buildRec is saved and restored at the end, so the altar can be made
            // while another model is recording. With solid true the altar records into its own
            // dictionary keyed by p and flushes it; with solid false buildRec is null while the
            // parts are made, and there is no flush and no glow.
            var savedRec = buildRec;
            buildRec = solid ? new Dictionary<Transform, List<WorldGen.Box>> { { p, new List<WorldGen.Box>() } } : null;
            var drk = C("393532");
            var lit = C("565049");
            var stn = C("9a9488");
            var ply = C("8a6040");
            var haft = C("a08a52");
            var gold = C("e8c050");
            var goldDk = C("c89a30");
            var neon = C("8affc0");
            HC(p, new Vector3(0f, 0.1f, 0f), new Vector3(RuneTrigger, 0.2f, StageH), stn, false, true, true);
            HC(p, new Vector3(0f, 0.28f, 0f), new Vector3(KPersp, 0.16f, 1.4f), lit, false, true, true);
            HC(p, new Vector3(0f, 0.75f, 0f), new Vector3(1f, 0.8f, 0.8f), drk, false, true, true);
            HC(p, new Vector3(0f, 1.2f, 0f), new Vector3(1.25f, 0.12f, 1f), lit, false, false, true);
            HC(p, new Vector3(0f, 0.75f, -0.41f), new Vector3(0.5f, 0.5f, 0.02f), C("d9b75a"), false, false, true);
            HC(p, new Vector3(0f, 0.75f, -0.43f), new Vector3(0.24f, 0.24f, 0.02f), neon, true, false, true);
            foreach (int side in new[] { -1, 1 })
                HC(p, new Vector3(side * 0.5f, 1.85f, 0f), new Vector3(0.14f, 1.2f, 0.14f), ply, false, false, true);
            HC(p, new Vector3(0f, 2.48f, 0f), new Vector3(1.25f, 0.14f, NarrOut), ply, false, false, true);
            HC(p, new Vector3(0f, 2.62f, 0f), new Vector3(1.45f, 0.1f, 0.6f), C("a08a60"), false, false, true);
            HC(p, new Vector3(0f, 2.72f, 0f), new Vector3(0.9f, 0.1f, 0.4f), C("347a5c"), false, false, true);
            HC(p, new Vector3(-0.38f, 1.32f, 0.2f), new Vector3(0.14f, 0.12f, 0.14f), C("c08a52"), false, false, true);
            HC(p, new Vector3(0.38f, 1.32f, 0.2f), new Vector3(0.14f, 0.12f, 0.14f), C("c08a52"), false, false, true);
            HC(p, new Vector3(NarrOut, 1.34f, -0.25f), new Vector3(0.1f, 0.16f, 0.1f), C("f4efe4"), false, false, true);
            HC(p, new Vector3(NarrOut, 1.46f, -0.25f), new Vector3(0.05f, 0.07f, 0.05f), C("8aa05a"), true, false, true);
            // The hammer swings on a pivot at height 2.4 about the forward axis; its parts hang at
            // negative offsets below that pivot, and this pivot is what the method returns.
            var hammer = AnimPart(p, new Vector3(0f, 2.4f, 0f), 1, 1.2f, 4f, Vector3.forward);
            HC(hammer, new Vector3(0f, -0.06f, 0f), new Vector3(0.04f, 0.12f, 0.04f), haft, false, false, true);
            HC(hammer, new Vector3(0f, -0.2f, 0f), new Vector3(0.22f, 0.12f, 0.22f), gold, false, false, true);
            HC(hammer, new Vector3(0f, -0.34f, 0f), new Vector3(0.32f, 0.16f, 0.32f), gold, false, false, true);
            HC(hammer, new Vector3(0f, -0.47f, 0f), new Vector3(0.42f, 0.1f, 0.42f), goldDk, false, false, true);
            HC(hammer, new Vector3(0f, -0.56f, 0f), new Vector3(0.08f, 0.08f, 0.08f), haft, false, false, true);
            if (solid)
            {
                FlushRec();
                AddNightGlow(p.position + Vector3.up * 1.4f, neon, 4f, 0.6f, true, NarrOut, 3f, p.position, 0.04f, 0f, 0.4f);
            }
            // Restored on both paths, solid or not.
            buildRec = savedRec;
            return hammer;
        }

        // --- Toque do sino da Ilha do Lar ---

        private void RingHomeBell(Transform bell)
        {
            // The gong plays even when bell is null; only the swing needs the transform and its
            // HomeAnim, and a bell without one just sounds.
            Sfx.Play(Snd.Gong, NarrIn, 2.3f, 0f);
            if (bell == null)
                return;
            var home = bell.GetComponent<HomeAnim>();
            if (home != null)
                StartCoroutine(RingHomeBellCo(home));
        }

        /// <summary>
        /// Kicks the swing to amp 28 and speed 6, then eases back over 1.6 seconds as k falls from
        /// 1 to 0: at t = 0.8, amp is Lerp(4, 28, 0.5) = 16 and speed Lerp(1.2, 6, 0.5) = 3.6. The
        /// loop also stops if the component is destroyed, and the final 4 and 1.2 are set only
        /// while it still exists.
        /// </summary>
        private IEnumerator RingHomeBellCo(HomeAnim a)
        {
            float amp0 = 4f, spd0 = 1.2f;
            a.amp = 28f;
            a.speed = 6f;
            for (float t = 0f; t < 1.6f && a != null; t += Time.deltaTime)
            {
                float k = 1f - t / 1.6f;
                a.amp = Mathf.Lerp(amp0, 28f, k);
                a.speed = Mathf.Lerp(spd0, 6f, k);
                yield return null;
            }
            if (a != null)
            {
                a.amp = amp0;
                a.speed = spd0;
            }
        }

        // --- Menus: acesso/convites/visitas via portal ---

        void OpenHomeMenu()
        {
            // OpenHomeMenu and OpenVisitMenu both call OpenHomeUi with (1, 0); OpenHomePerms
            // passes (2, 3) and OpenIslandPanel (2, 0).
            OpenHomeUi(1, 0);
        }

        void OpenVisitMenu()
        {
            OpenHomeUi(1, 0);
        }

        void OpenHomePerms()
        {
            OpenHomeUi(2, 3);
        }

        /// <summary>
        /// Nothing is sent when offline or without a WorldNet instance, so the server only hears
        /// permissions from online sessions; EnterHome calls this each time the owner opens the
        /// island.
        /// </summary>
        void SendHomePerms()
        {
            if (!WorldNet.Online || WorldNet.I == null)
                return;
            // Friends are added before family, skipping empty names and names already listed;
            // friends [a, b] and family [b, c] with both flags on give [a, b, c].
            var names = new List<string>();
            if (Save.homeFriends && Save.friends != null)
                foreach (string f in Save.friends)
                    if (!string.IsNullOrEmpty(f) && !names.Contains(f))
                        names.Add(f);
            if (Save.homeFamily && Save.family != null)
                foreach (string f in Save.family)
                    if (!string.IsNullOrEmpty(f) && !names.Contains(f))
                        names.Add(f);
            // Above CommDescMaxC names the list keeps only its first CommDescMaxC entries, so
            // names at the end, family ones before friends, are dropped.
            if (names.Count > CommDescMaxC)
                names.RemoveRange(CommDescMaxC, names.Count - CommDescMaxC);
            bool open = Save.homeOpen;
            bool guild = Save.homeGuild;
            // Payload order is open flag, guild flag, name count, then each name; the count and
            // the loop use the same list, so they always agree.
            WorldNet.I.SendSocial(126, delegate (BinaryWriter w)
            {
                w.Write(open);
                w.Write(guild);
                w.Write(names.Count);
                foreach (string nm in names)
                    w.Write(nm);
            });
        }

        /// <summary>
        /// Refused in any dungeon, which includes being at home, since EnterHome sets inDungeon;
        /// also refused when the player is missing or dead.
        /// </summary>
        void RequestHome(string visitName)
        {
            if (inDungeon || player == null || !player.IsAlive)
                return;
            // Offline, visits get a toast only, while the own island is loaded from the local plot
            // "isl:local" and entered with flags 3, read by EnterHome as mine (bit 1) and canBuild
            // (bit 2), and clock offset 0.
            if (!WorldNet.Online || WorldNet.I == null)
            {
                if (visitName != null)
                    Toast("Visitas", "visitar ilhas precisa do servidor online", C("9aa89c"));
                else
                {
                    var own = LoadLocalPlot("isl:local");
                    own.ownerName = Save.charName;
                    EnterHome(own, 3, 0);
                }
                return;
            }
            // Marks the request time; OnHomeData enters a home only if its reply arrives within 15
            // seconds of this.
            homePendingAt = Time.time;
            homeVisitPending = visitName != null;
            // A null visitName asks for the player's own island with "isl:me"; a name is sent
            // under a separate message id.
            if (visitName == null)
                WorldNet.I.SendSocial(120, delegate (BinaryWriter w) { w.Write("isl:me"); });
            else
                WorldNet.I.SendSocial(125, delegate (BinaryWriter w) { w.Write(visitName); });
            Toast("Ilha do Lar", visitName == null ? "abrindo a sua ilha..." : "pedindo para visitar a ilha de " + visitName + "...", HomeCol);
        }

        /// <summary>
        /// Setting homePendingAt to -99 makes any late reply stale: Time.time - (-99) is at least
        /// 99, above the 15 second window in OnHomeData.
        /// </summary>
        void HomeVisitFailed(string text)
        {
            homePendingAt = -99f;
            homeVisitPending = false;
            Toast("Visita", string.IsNullOrEmpty(text) ? "não deu para entrar nessa ilha" : text, C("c8b0a0"));
        }

        // --- Resposta com o plano da ilha: abre ou atualiza a ilha ---

        void OnHomeData(BuildPlot plot, byte flags, long off)
        {
            // A reply for the island already shown refreshes it in place: plot, clock offset and a
            // new HomeNature are swapped in, and RenderView runs with false, skipping EnterHome's
            // teardown, teleport and rebuild.
            if (inHome && homeView != null && homeView.key == plot.key)
            {
                homeView.plot = plot;
                homeView.clockOff = off;
                homeView.nat = new HomeNature(plot.key, plot.size, plot.theme);
                RenderView(homeView, false);
                return;
            }
            // Otherwise the reply counts only while a request is pending; more than 15 seconds
            // after RequestHome, or after HomeVisitFailed reset the time, it is ignored.
            if (Time.time - homePendingAt > 15f)
                return;
            homePendingAt = -99f;
            homeVisitPending = false;
            EnterHome(plot, flags, off);
        }

        /// <summary>
        /// Same guard as RequestHome: while inDungeon, which includes already being home, the call
        /// does nothing.
        /// </summary>
        void EnterHome(BuildPlot plot, byte flags, long off)
        {
            if (inDungeon || player == null)
                return;
            StopEmote();
            StandUp(false);
            dialog = null;
            // Return point and sky state are kept so LeaveHomeTo can put the player back where the
            // trip started.
            homeRet = player.transform.position;
            homeRetSky = inSky;
            DespawnAllMonsters();
            ClearMobPuppets();
            CloseAllViews();
            // The home reuses the dungeon state, with index -1, depth 0, floor at HomeY and an
            // origin taken from the plot key; because inDungeon is set, RequestHome and EnterHome
            // both refuse while home.
            inDungeon = true;
            inHome = true;
            inSky = false;
            SetSkyVisible(false);
            dungeonIndex = -1;
            dungeonDepth = 0;
            dungeonFloorY = HomeY;
            dungeonOwner = 0;
            dOrigin = HomeOriginOf(plot.key);
            ClearDungeonInstance();
            dungeonRoot = new GameObject("Ilha do Lar").transform;
            dungeonRoot.SetParent(root, false);
            // MinY drops to -2130, and Half becomes at least 9000 while keeping any larger value
            // already set.
            GameBounds.MinY = -2130f;
            GameBounds.Half = Mathf.Max(GameBounds.Half, 9000f);
            var v = OpenView(plot.key, plot, dOrigin, true);
            v.clockOff = off;
            // Flag bits: 1 = own island, 2 = may build, 4 = visiting; flags 3 from the offline
            // path gives mine and canBuild but not visiting.
            v.mine = (flags & 1) != 0;
            v.canBuild = (flags & 2) != 0;
            v.visiting = (flags & 4) != 0;
            v.nat = new HomeNature(plot.key, plot.size, plot.theme);
            homeView = v;
            // The sea floor is built before the first RenderView, and features and neighbors after
            // it, all under the dungeonRoot made above.
            BuildHomeBase(v);
            RenderView(v, true);
            BuildHomeFeatures(v);
            BuildHomeNeighbors(v);
            QueueHomeSnap(5f);
            // Arrival is spot 0, the portal spot in BuildHomeFeatures, shifted by GalHAx1 on the
            // spot's second coordinate and lifted NarrOut, so the player lands off the portal's
            // own point; it is also stored as dungeonStart for the fall reset in UpdateHomeBounds.
            Vector3 at = HomeWorld(HomeLocal(HomeNature.Spots[0].x, HomeNature.Spots[0].y + GalHAx1)) + Vector3.up * NarrOut;
            dungeonStart = at;
            player.Teleport(at);
            player.facing = Vector3.forward;
            if (CameraRig.I != null)
                CameraRig.I.SnapTo(at + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.white, 0.6f);
            Sfx.Play(Snd.Portal, 0.9f, NormDmg, 0.03f);
            WarpIn(at, HomeCol);
            curZone = (Zone)255;
            RefreshMusic();
            // A plot with no ownerName is titled with the local character's name.
            string who = string.IsNullOrEmpty(plot.ownerName) ? Save.charName : plot.ownerName;
            Fx.Banner(v.mine ? "SUA ILHA DO LAR" : "ILHA DE " + who.ToUpperInvariant(),
                v.mine ? "G: construir  •  plante na terra arada  •  pedreira e bosque voltam todo dia" : "visita  •  você pode regar as plantações (F)", HomeCol, GalHoldY);
            // Only the owner sends permissions and gets the one-time kit.
            if (v.mine)
            {
                SendHomePerms();
                GiveHomeKit();
            }
        }

        // Fecha a ilha local e o BuildView (avisa o servidor da saída)
        bool ClearHome()
        {
            // Returns false without touching anything when not at home; true means the home state
            // was torn down.
            if (!inHome)
                return false;
            inHome = false;
            ExitBuildMode();
            ClearHomeNeighbors();
            curZone = (Zone)255;
            if (Background.I != null)
                Background.I.homeSky = -1;
            // Only interactables listed in homeIts are taken out of the shared list, then homeIts
            // is emptied.
            foreach (var it in homeIts)
                interactables.Remove(it);
            homeIts.Clear();
            ClearFixedFallback();
            if (homeView != null)
            {
                // The key is read before CloseView so the server message can still name the island
                // being left.
                string key = homeView.key;
                CloseView(homeView);
                if (WorldNet.Online && WorldNet.I != null)
                    WorldNet.I.SendSocial(122, delegate (BinaryWriter w) { w.Write(key); });
            }
            homeView = null;
            return true;
        }

        /// <summary>
        /// Only restores sky and position from the homeRet and homeRetSky saved by EnterHome and
        /// plays the warp effects; home state is not cleared here.
        /// </summary>
        void LeaveHomeTo()
        {
            inSky = homeRetSky;
            SetSkyVisible(inSky);
            Vector3 back = homeRet;
            player.Teleport(back);
            if (CameraRig.I != null)
                CameraRig.I.SnapTo(back + Vector3.up, CameraRig.I.followDist);
            Fx.Flash(Color.white, 0.5f);
            WarpIn(back, HomeCol);
            Sfx.Play(Snd.Portal, 0.8f, 1f, 0.03f);
        }

        // A ilha cresceu para outro nível: recalcula a natureza e refaz o
        // fundo do mar e as vizinhas
        void OnHomeSize(BuildView v)
        {
            // Runs for any BuildView: nature is rebuilt for the new size, and v.dirty is passed to
            // its AllChunks. Only the view currently shown as home also rebuilds its sea floor and
            // all six neighbor slots.
            v.nat = new HomeNature(v.key, v.plot.size, v.plot.theme);
            v.nat.AllChunks(v.dirty);
            if (v == homeView && dungeonRoot != null)
            {
                // Found by name, which must match the object BuildHomeBase creates, so the old
                // floor is replaced instead of stacked under the new one.
                var old = dungeonRoot.Find("Mar da Ilha");
                if (old != null)
                    Destroy(old.gameObject);
                BuildHomeBase(v);
                for (int side = 0; side < 6; side++)
                    PlaceNeighbor(v, side);
            }
            // Island views also get scenery; peek views skip the grove.
            if (v.island)
            {
                BuildIslandScenery(v);
                if (!v.peek)
                    BuildGrove(v);
            }
        }

        // Há mar em (wx,wz)? Fora da ilha local e não coberto por nenhuma
        // ilha vizinha aberta
        bool HomeSeaAt(float wx, float wz)
        {
            // Sea means no land: the floor cell under (wx, wz) must have Top <= 0 on the home
            // island and on every non-null neighbor. wx = origin.x + 3.7 checks column 3, and
            // origin.x - 0.2 floors to column -1; with no home view there is no sea.
            var v = homeView;
            if (v == null || v.nat == null)
                return false;
            if (v.nat.Top(Mathf.FloorToInt(wx - v.origin.x), Mathf.FloorToInt(wz - v.origin.z)) > 0)
                return false;
            foreach (var nb in homeNeighbors)
                if (nb != null && nb.nat != null
                    && nb.nat.Top(Mathf.FloorToInt(wx - nb.origin.x), Mathf.FloorToInt(wz - nb.origin.z)) > 0)
                    return false;
            return true;
        }

        // Fundo do mar da ilha: colunas de areia de 2x2 que descem suavemente
        // da beira da ilha até o fundo, e um piso plano de areia cobrindo
        // toda a área de construção.
        void BuildHomeBase(BuildView v)
        {
            // Parented to dungeonRoot under the name OnHomeSize searches for when it rebuilds.
            var m = new GameObject("Mar da Ilha").transform;
            m.SetParent(dungeonRoot, false);
            // rBuild comes from RadiusOf(4), not the plot's own size, so the flat floor is the
            // same for every island while the sloped columns follow rIsl.
            float rBuild = HomeNature.RadiusOf(4) * 3f + FallFxR;
            Vector3 o = v.origin;
            float rIsl = HomeNature.RadiusOf(v.plot.size);
            float rSea = rIsl + SvmFogCell + 4f;
            var sand = C("d8c890");
            var boxes = new List<WorldGen.Box>();
            // The column grid is 2n by 2n cells of 2 units: with rSea = 21, n = 11, x and z run
            // from -11 to 10 with cell centers from -21 to 21, and cells whose center lies beyond
            // rSea are skipped, leaving a disc.
            int n = Mathf.CeilToInt(rSea / 2f);
            for (int z = -n; z < n; z++)
                for (int x = -n; x < n; x++)
                {
                    float cx = (x + 0.5f) * 2f;
                    float cz = (z + 0.5f) * 2f;
                    float r = Mathf.Sqrt(cx * cx + cz * cz);
                    if (r > rSea)
                        continue;
                    // Slope: k rises smoothly from 0 at rIsl - 6 to 1 at rIsl + SvmFogCell, so
                    // column tops fall from -0.85 near the shore to -5 further out, and the sand
                    // shifts up to 60% toward the darker tone.
                    float k = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(rIsl - 6f, rIsl + SvmFogCell, r));
                    float top = Mathf.Lerp(-0.85f, -5f, k);
                    // Every column has its base at -8, so only its top varies with distance.
                    boxes.Add(new WorldGen.Box
                    {
                        min = o + new Vector3(x * 2f, -8f, z * 2f),
                        max = o + new Vector3((x + 1) * 2f, top, (z + 1) * 2f),
                        col = Color.Lerp(sand, C("b8a878"), k * 0.6f),
                        collide = true
                    });
                }
            // tiles is rounded up and tile is then the exact share, so the tiles cover the
            // 2*rBuild square with no gap or overhang; a span of 100 with EgShowR 30 gives 4 tiles
            // of 25.
            int tiles = Mathf.CeilToInt(rBuild * 2f / EgShowR);
            float tile = rBuild * 2f / tiles;
            for (int tz = 0; tz < tiles; tz++)
                for (int tx = 0; tx < tiles; tx++)
                {
                    float x0 = -rBuild + tx * tile;
                    float z0 = -rBuild + tz * tile;
                    // Tiles top out at -5.02, just under the -5 of the deepest columns, so the two
                    // surfaces never sit at the same height.
                    boxes.Add(new WorldGen.Box
                    {
                        min = o + new Vector3(x0, -8f, z0),
                        max = o + new Vector3(x0 + tile, -5.02f, z0 + tile),
                        col = C("b8a878"),
                        collide = true
                    });
                }
            WorldGen.BuildBoxMesh(m, "Fundo", boxes, gen.LitMat, gen.GlowMat, true, false);
        }

        // Pontos da ilha: o portal de volta e os quatro nós de recurso.
        void BuildHomeFeatures(BuildView v)
        {
            // Old entries are removed from interactables first, so calling this again leaves no
            // duplicates.
            foreach (var it in homeIts)
                interactables.Remove(it);
            homeIts.Clear();
            var fx = new GameObject("Pontos da Ilha").transform;
            fx.SetParent(dungeonRoot, false);
            var portalPos = HomeWorld(HomeLocal(HomeNature.Spots[0].x, HomeNature.Spots[0].y));
            // The portal model is built without its night glow, and its interactable uses the same
            // spot 0 position with a 4 unit radius.
            HomePortalModel(fx, portalPos, 0f, false);
            // The prompt text is fixed when the entry is built, from the homeRetSky saved on
            // entry.
            homeIts.Add(new Interactable { pos = portalPos, radius = 4f,
                prompt = homeRetSky ? "Voltar para Himmelstor" : "Voltar para Drazyg",
                available = () => inHome, use = () => LeaveDungeon(true) });
            // Resource nodes use spots 6 to 9; node k gets the key "isl:" + k and the island key's
            // hash plus k as its seed, so the four nodes differ within an island.
            for (int k = 0; k < 4; k++)
            {
                var nodeP = HomeWorld(HomeLocal(HomeNature.Spots[6 + k].x, HomeNature.Spots[6 + k].y));
                BuildNodeModel(fx, nodeP, k, v.key.GetHashCode() + k);
                homeIts.Add(NodeInteractable("isl:" + k, k, nodeP, v));
            }
            foreach (var it in homeIts)
                interactables.Add(it);
        }

        // Painel da ilha: no portal, ao lado dos convites/visita
        void OpenIslandPanel()
        {
            OpenHomeUi(2, 0);
        }

        // --- Presente na primeira visita + fronteira do mar ---

        // Presente de boas-vindas na primeira visita à própria ilha:
        // blocos e sementes, uma única vez.
        void GiveHomeKit()
        {
            // G adds n to block type t. Save.homeKit is checked and set before anything is
            // granted, so the kit comes once per save, and WorldSave.Save stores both the flag and
            // the items.
            void G(int t, int n) { Save.blocks[t] += n; }
            if (Save.homeKit)
                return;
            Save.homeKit = true;
            G(14, ItemCampfire);
            G(PCrystal, 16);
            G(9, ItemCampfire);
            G(20, 16);
            G(PFine, IceRaidLevel);
            G(33, 8);
            G(34, 12);
            G(PStar, 10);
            Save.seeds[0] += 8;
            Save.seeds[1] += 6;
            Save.seeds[2] += 4;
            WorldSave.Save();
            AddChat("Ilha do Lar", "Presente de boas-vindas: tábuas, troncos, pedregulho, vidro, telhas, lanternas, terra arada e sementes. Aperte G para construir!", HomeCol);
        }

        // Na beira do mar aberto o jogador é empurrado de volta para a ilha;
        // se cair fundo demais, volta ao ponto de chegada.
        void UpdateHomeBounds()
        {
            // Only the horizontal distance is limited: rel is measured from the island origin, and
            // just its x and z go into v.
            if (!inHome || homeView == null || player == null)
                return;
            var rel = player.transform.position - homeView.origin;
            float rI = HomeNature.RadiusOf(homeView.plot.size);
            float rLimit = rI + CorruptDonutOuter;
            var v = new Vector2(rel.x, rel.z);
            // Outside rLimit the player is put just inside the circle along the same direction,
            // height unchanged; with rLimit 30 and rel (40, 0) in x and z, the new spot is (29.95,
            // 0). Knockback and dash are cleared as well.
            if (v.magnitude > rLimit)
            {
                v = v.normalized * (rLimit - 0.05f);
                // cc is turned off for the direct position write and back on right after it.
                player.cc.enabled = false;
                player.transform.position = homeView.origin + new Vector3(v.x, rel.y, v.y);
                player.cc.enabled = true;
                player.knockVel = Vector3.zero;
                player.StopDash();
                // The warning repeats at most once every 6 seconds of unscaled time.
                if (Time.unscaledTime > homeEdgeMsgT)
                {
                    homeEdgeMsgT = Time.unscaledTime + 6f;
                    Fx.Text("o mar aberto é longe demais: volte para a ilha",
                        player.transform.position + Vector3.up * 2.4f, new Color(RollTime, 0.92f, 1f), 0.75f, 1.6f);
                }
            }
            // Falling more than 13 below the island origin sends the player back to the arrival
            // point set in EnterHome.
            if (rel.y < -13f)
                player.Teleport(dungeonStart);
        }

        // Nado no mar ao redor da ilha: fora do mar a superfície fica em
        // -infinito (sem nado).
        void HomeSwim(Vector3 pp)
        {
            // Flying or riding turns off swimming here; otherwise the surface is origin.y +
            // HomeSeaLevel only where HomeSeaAt finds sea, and negative infinity elsewhere, so no
            // water is found.
            if (player == null || homeView == null)
                return;
            bool sea = !player.flying && !Riding && HomeSeaAt(pp.x, pp.z);
            player.swimSurface = sea ? homeView.origin.y + HomeSeaLevel : float.NegativeInfinity;
            // The splash fires once when swimming starts; homeWasSwim holds the state from the
            // previous call.
            if (player.swimming && !homeWasSwim)
            {
                Fx.Burst(pp + Vector3.up * 0.6f, VoxelFactory.Hex("bfeaff"), PEmber, 5f, 0.12f, 0.6f, 6f, 0.6f);
                Sfx.Play(Snd.Splash, 0.6f, NormDmg, 0.06f);
            }
            homeWasSwim = player.swimming;
        }
    }
}
