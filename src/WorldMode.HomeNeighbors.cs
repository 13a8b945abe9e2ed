/*
 * Builds the ring of six neighbour islands around the home island, the boats and gulls in the sea
 * around it, and the resource grove on the home island. BuildHomeNeighbors first fills every slot
 * with a deterministic archipelago island, then asks the server for real islands; each reply goes
 * through OnPeekIsland and PlaceNeighbor, which swap the island in one slot. peekPlots and
 * peekOffs are parallel lists whose index maps to a slot through PeekSlots. UpdateHomeNeighbors
 * advances boats, gulls and splashes by Time.deltaTime, and DrawHomeNeighborLabels draws titles
 * over each neighbour. BuildGrove seeds its generator from the island key, so the same island
 * always gets the same grove, and registers one interactable per node; ClearGrove removes them
 * again.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------------------------------------------- vizinhos ------------
        void ClearHomeNeighbors()
        {
            // Each neighbour view is closed before the list is cleared. Destroying the ambience
            // root also destroys the boat and gull transforms parented to it, so their lists are
            // emptied too, keeping the update loop off destroyed objects.
            foreach (var nb in homeNeighbors) CloseView(nb);
            homeNeighbors.Clear();
            if (homeAmb != null) Destroy(homeAmb.gameObject);
            homeAmb = null;
            homeBoats.Clear();
            homeGulls.Clear();
        }

        // Posiciona os 6 postos à roda. Todos nascem como vizinhos do arquipélago gerados
        // deterministicamente; os postos REAIS (amigo/família/guilda) chegam do servidor em segundo plano.
        void BuildHomeNeighbors(BuildView me)
        {
            // The order matters. Emptying peekPlots makes PlaceNeighbor's `pi < peekPlots.Count`
            // test fail for every slot, so all six start as archipelago islands. Requesting peeks
            // last means any reply finds its slots already filled.
            ClearHomeNeighbors();
            peekPlots.Clear(); peekOffs.Clear();
            for (int s = 0; s < 6; s++) PlaceNeighbor(me, s);
            BuildHomeAmbience(me);
            RequestPeeks(me);
        }

        Vector3 SlotOrigin(BuildView me, int slot, string key, int size)
        {
            // The gap is the home radius plus the neighbour's own radius plus 46 units, so even
            // the larger island size keeps a strip of sea between the two.
            float dist = HomeNature.RadiusOf(me.plot.size) + HomeNature.RadiusFor(key, size) + 46f;
            // Slots are 60 degrees apart, starting at 30: slot 0 sits at 30°, slot 3 at 210° and
            // slot 5 at 330°.
            float ang = (30 + slot * 60) * Mathf.Deg2Rad;
            var p = me.origin + new Vector3(Mathf.Cos(ang) * dist, 0, Mathf.Sin(ang) * dist);
            // X and z are rounded to whole units, and y is kept at the home island's height, so
            // every neighbour lies on the home's grid level.
            return new Vector3(Mathf.Round(p.x), me.origin.y, Mathf.Round(p.z));
        }

        /// <summary>
        /// Also called on its own by OnPeekIsland to rebuild a single slot after the ring already
        /// exists.
        /// </summary>
        void PlaceNeighbor(BuildView me, int slot)
        {
            // troca o que havia naquele posto (espiada vizinha por algo real que acabou de chegar)
            for (int i = homeNeighbors.Count - 1; i >= 0; i--)
                if (homeNeighbors[i].slot == slot) { CloseView(homeNeighbors[i]); homeNeighbors.RemoveAt(i); }

            // A slot shows a real island only if it appears in PeekSlots and a reply has already
            // filled that index. Otherwise the archipelago island is generated below.
            int pi = Array.IndexOf(PeekSlots, slot);   // posto real (família/amigo/guilda...)?
            if (pi >= 0 && pi < peekPlots.Count)
            {
                var pl = peekPlots[pi];
                // Real islands carry the clock offset stored with them, and npc is false, which
                // changes their label colour and text.
                OpenPeek(pl.key, pl, SlotOrigin(me, slot, pl.key, pl.size), slot, false, peekOffs[pi], pl.ownerName);
                return;
            }

            // vizinho do arquipélago (geração determinística enquanto o servidor não responde)
            var npcPlot = NpcIslandPlot(me, slot);
            // Archipelago islands have no clock offset.
            OpenPeek(npcPlot.key, npcPlot, SlotOrigin(me, slot, npcPlot.key, npcPlot.size), slot, true, 0, npcPlot.ownerName);
        }

        void OpenPeek(string key, BuildPlot plot, Vector3 origin, int slot, bool npc, long off, string name)
        {
            // The peek fields are set before HomeNature is built and RenderView runs. nat is
            // rebuilt from key, size and theme, so it matches the terrain that NpcIslandPlot
            // placed objects on.
            var nv = OpenView(key, plot, origin, true);   // espiada
            nv.peek = true; nv.npc = npc; nv.slot = slot; nv.clockOff = off; nv.peekName = name ?? "";
            nv.nat = new HomeNature(key, plot.size, plot.theme);
            RenderView(nv, false);
            homeNeighbors.Add(nv);
        }

        void RequestPeeks(BuildView me)
        {
            // Nothing is sent when offline, when there is no network instance, or when there is no
            // home view.
            if (!WorldNet.Online || WorldNet.I == null || me == null) return;
            var names = new List<string>();
            // When standing on someone else's island, the player's own name is included so that
            // their island can appear as a neighbour.
            if (!me.mine) names.Add(Save.charName);                                              // visitando um amigo? o posto é o SEU
            if (!string.IsNullOrEmpty(Save.spouse)) names.Add(Save.spouse);
            foreach (var f in Save.family ?? new List<string>()) names.Add(f);
            foreach (var f in Save.friends ?? new List<string>()) names.Add(f);
            // Online guild members are listed first; the full roster is then appended after them.
            if (myGuild != null)
                foreach (var m in myGuild.members) if (m.online) names.Add(m.name);              // online primeiro: chance real de pegar ilha
            if (myGuild != null)
                foreach (var m in myGuild.members) names.Add(m.name);
            // With no names at all, no request is sent and all six slots stay archipelago islands.
            if (names.Count == 0) return;
            // Stamps when the request went out.
            homePeekAskT = Time.time;
            // The payload is the name count followed by each name, in the order built above.
            WorldNet.I.SendSocial(127, w => { w.Write(names.Count); foreach (var nm in names) w.Write(nm); });
        }

        // resposta do servidor: a ilha usada há mais tempo dentre os nomes pedidos
        void OnPeekIsland(BuildPlot plot, long off)
        {
            var me = homeView;
            // Replies that arrive after the player has left home, or that point at the player's
            // own island, are dropped.
            if (!inHome || me == null || plot == null || plot.key == me.key) return;   // já mudou de ilha no meio
            int pi = peekPlots.FindIndex(p => p.key == plot.key);
            // A key already known replaces its entry in place and keeps its slot. A new key is
            // appended while fewer than 4 real islands are held; later ones are ignored. For
            // example, the first new reply gets index 0 and lands in PeekSlots[0].
            if (pi < 0) { if (peekPlots.Count >= 4) return; peekPlots.Add(plot); peekOffs.Add(off); pi = peekPlots.Count - 1; }
            else { peekPlots[pi] = plot; peekOffs[pi] = off; }
            // Only that one slot is rebuilt; the other neighbours stay as they are.
            PlaceNeighbor(me, PeekSlots[pi]);
        }

        // ilha determinística de um NPC do arquipélago: a mesma nos dois lados
        BuildPlot NpcIslandPlot(BuildView me, int slot)
        {
            // The home key is hashed character by character (xor, then multiply). Every draw from
            // r below depends on it, so the same home island and slot always give the same
            // neighbour. The order and number of r calls must stay fixed, or every generated
            // island changes.
            uint h = 2166136261;
            string ix = me.key ?? "";
            for (int i = 0; i < ix.Length; i++) { h ^= ix[i]; h *= 16777619u; }
            // The slot is mixed into the hash so that the six slots around one home produce
            // different islands.
            h = h * 31 + (uint)(slot * 7919);
            // The sign bit is masked off so the seed passed to System.Random is non-negative.
            var r = new System.Random((int)h & 0x7fffffff);
            // The name index comes from the hash and is then shifted by slot × 5. With a 10-name
            // table, a hash giving 3 at slot 2 yields (3 + 10) % 10 = 3.
            int ni = (int)((h >> 3) % (uint)NpcIslandNames.Length); ni = (ni + slot * 5) % NpcIslandNames.Length;
            // The key embeds the slot and part of the hash, and size is 0 or 1.
            var plot = new BuildPlot { key = "npc:" + slot + ":" + (h % 100000), ownerName = NpcIslandNames[ni], size = r.Next(2) };
            // Worked example: home theme 2, slot 3 and a draw of 0 give (2 + 1 + 3 + 0) % 5 = 1.
            plot.theme = (byte)((me.plot.theme + 1 + slot + r.Next(2)) % 5);   // em geral um tema/bioma diferente do seu
            // With one chance in three, the neighbour takes the home theme after all.
            if (r.Next(3) == 0) plot.theme = me.plot.theme;
            var nat = new HomeNature(plot.key, plot.size, plot.theme);
            int idSeq = 1;
            // Places an object on the terrain top of the floored cell. Cells whose top is 1 or
            // less are skipped, and ids advance only for placed objects, so ids stay consecutive.
            // rot is masked to 0..7.
            void Obj(int kind, float x, float z, int rot)
            {
                int sy = nat.Top(Mathf.FloorToInt(x), Mathf.FloorToInt(z));
                if (sy <= 1) return;
                plot.objs.Add(new BuildObj { id = idSeq++, pos = BuildCore.PackObj(x, sy, z), kind = kind, rot = rot & 7 });
            }
            // Used below as the base for the pen timestamps.
            long now = BuildCore.Now();
            Obj(100 + r.Next(3), 0, -21, 4);
            if (r.Next(2) == 0) Obj(100 + r.Next(2), TunnelCeil, -8, 6);
            Obj(ItemWindmill, -18, 6, r.Next(8));                                   // moinho
            Obj(ItemScarecrow, 10, 12, r.Next(8));                                  // espantalho
            Obj(ItemHay, 6, FarCell, 0);                                            // fardo de feno
            {
                // The animals spread along an arc spanning 1.4π radians, starting at 0.6 rad,
                // around a centre shifted 4 units in z.
                int nAn = 2 + r.Next(2);                                            // e CURRAL público bem perto do vizinho:
                for (int i = 0; i < nAn; i++)                                       //  bichos de verdade a olhar, com fome.
                {
                    float ah = (float)i / nAn * 3.1415927f * 1.4f + 0.6f;
                    int before = plot.objs.Count;
                    Obj(120 + r.Next(8), Mathf.Cos(ah) * SvmFogCell, Mathf.Sin(ah) * SvmFogCell + 4, r.Next(8));
                    // A pen entry is written only when Obj actually placed the animal, keyed by
                    // the id of the object just added.
                    if (plot.objs.Count > before)
                        plot.pens[plot.objs[before].id] = r.Next(3) == 0 ? now - 999999 : now - r.Next(3600);
                }
            }
            // Five objects are placed at random angles and at radii from TunnelCeil up to
            // TunnelCeil + PEmber.
            for (int i = 0; i < 5; i++)                                             // alguns cristais
            {
                float ang = r.Next(360) * Mathf.Deg2Rad;
                float rr = TunnelCeil + r.Next(PEmber);
                Obj(PCrystal, Mathf.Cos(ang) * rr, Mathf.Sin(ang) * rr, r.Next(8));
            }
            // Fixed rows of kinds 6, 9 and 10, placed without any random draws.
            for (int i = 0; i < 4; i++) Obj(6, -6 + i * 4, -10, 0);
            Obj(9, -5, -27, 0); Obj(9, 5, -27, 0);
            for (int i = 0; i < 4; i++) Obj(10, -9 + i * 2, -30, 0);
            Obj(ItemPond, -12, -14, r.Next(8));                                     // lagoa
            Obj(ItemSwing, FarCell, GalHoldZ0, r.Next(8));                          // balanço
            Obj(ItemCampfire, 2, -12, 0); Obj(ItemBunting, 0, -26, 0);              // fogueira e bandeirolas
            return plot;
        }

        // O "aqui fora" da ilha de verdade: barcos a navegar em volta e gaivotas.
        void BuildHomeAmbience(BuildView me)
        {
            // The ambience root hangs under dungeonRoot when one exists and otherwise under root;
            // ClearHomeNeighbors destroys it as a whole.
            homeAmb = new GameObject("Vida no mar").transform;
            homeAmb.SetParent(dungeonRoot != null ? dungeonRoot : root, false);
            float ring = HomeNature.RadiusOf(me.plot.size);
            // Each boat circles a little farther out than the one before (ring + 32 + 7i), and
            // boats alternate direction. For example, i = 1 gives a radius of ring + 39 and a
            // speed of −0.041 rad/s.
            for (int i = 0; i < 4; i++)
            {
                var b = new HomeBoat
                {
                    ang = i * KPersp, rad = ring + 32f + i * 7f,
                    speed = (i % 2 == 0 ? 1f : -1f) * (0.035f + i * 0.006f), phase = i * 2.1f
                };
                b.t = new GameObject("Barco").transform; b.t.SetParent(homeAmb, false);
                // Hull colours cycle every three boats.
                Color hull = i % 3 == 0 ? C("6b3f25") : i % 3 == 1 ? C("f4efe4") : C("3d8ad8");
                VoxelFactory.Cube(b.t, new Vector3(0, AltarStepRise, 0), new Vector3(1.4f, 0.5f, 3.2f), hull, false, false, false, "v");
                VoxelFactory.Cube(b.t, new Vector3(0, NarrOut, KPersp), new Vector3(0.9f, 0.4f, 0.4f), hull, false, false, false, "v");
                VoxelFactory.Cube(b.t, new Vector3(0, 0.52f, 0), new Vector3(1.2f, 0.06f, 2.8f), C("c08a52"), false, false, false, "v");
                VoxelFactory.Cube(b.t, new Vector3(0, RuneTrigger, 0.1f), new Vector3(0.12f, GalHoldY, 0.12f), C("8a5a35"), false, false, false, "v");
                VoxelFactory.Cube(b.t, new Vector3(0, 2.4f, -0.5f), new Vector3(0.06f, 2.4f, 1.3f), i % 2 == 0 ? C("f4d8a8") : C("ffe0a8"), false, false, false, "v");
                VoxelFactory.Cube(b.t, new Vector3(0, 4f, 0.1f), new Vector3(0.04f, NarrOut, 0.5f), C(i % 2 == 0 ? "d9433f" : "3d8ad8"), false, false, false, "v");
                homeBoats.Add(b);
            }
            // Each gull circles its own centre, placed at ring × RollTime from the island at steps
            // of 2.4 rad. Its circle radius grows as 12 + 4i and its height as FarCell + i ×
            // RuneTrigger.
            for (int i = 0; i < 7; i++)
            {
                var gu = new HomeGull
                {
                    ang = i * 0.9f, rad = 12 + i * 4, h = FarCell + i * RuneTrigger, speed = 0.35f + i * 0.04f, phase = i * 1.3f
                };
                gu.c = me.origin + new Vector3(Mathf.Cos(i * 2.4f) * ring * RollTime, 0, Mathf.Sin(i * 2.4f) * ring * RollTime);
                gu.t = new GameObject("Gaivota").transform; gu.t.SetParent(homeAmb, false);
                VoxelFactory.Cube(gu.t, Vector3.zero, new Vector3(0.22f, 0.2f, 0.6f), C("e8ecf0"), false, false, false, "v");
                VoxelFactory.Cube(gu.t, new Vector3(0, 0.05f, GlBallR), new Vector3(0.16f, 0.16f, 0.18f), C("f6f8fa"), false, false, false, "v");
                VoxelFactory.Cube(gu.t, new Vector3(0, 0.02f, 0.5f), new Vector3(0.06f, 0.05f, 0.12f), C("f0a030"), false, false, false, "v");
                // Each wing is its own child transform, so the update can rotate the two wings in
                // opposite directions.
                gu.wl = new GameObject("Asa").transform; gu.wl.SetParent(gu.t, false); gu.wl.localPosition = new Vector3(TrSitBack, 0.05f, 0);
                gu.wr = new GameObject("Asa").transform; gu.wr.SetParent(gu.t, false); gu.wr.localPosition = new Vector3(0.1f, 0.05f, 0);
                VoxelFactory.Cube(gu.wl, new Vector3(-0.45f, 0, 0), new Vector3(0.9f, 0.04f, NarrOut), C("e8ecf0"), false, false, false, "v");
                VoxelFactory.Cube(gu.wl, new Vector3(-0.85f, 0, 0), new Vector3(0.2f, 0.045f, 0.28f), C("c6cdd6"), false, false, false, "v");
                VoxelFactory.Cube(gu.wr, new Vector3(NarrIn, 0, 0), new Vector3(0.9f, 0.04f, NarrOut), C("e8ecf0"), false, false, false, "v");
                VoxelFactory.Cube(gu.wr, new Vector3(RiftClose, 0, 0), new Vector3(0.2f, 0.045f, 0.28f), C("c6cdd6"), false, false, false, "v");
                homeGulls.Add(gu);
            }
        }

        void UpdateHomeNeighbors(Vector3 pp)
        {
            var me = homeView;
            if (me == null) return;
            // now drives the periodic bobbing, and dt drives the steady travel along each path.
            float now = Time.time, dt = Time.deltaTime;
            foreach (var b in homeBoats)
            {
                if (b.t == null) continue;
                // The angle advances in radians per second, taken from speed.
                b.ang += b.speed * dt;
                // The boat bobs ±0.08 units around y −0.35, relative to the island origin.
                var p = me.origin + new Vector3(Mathf.Cos(b.ang) * b.rad, -0.35f + Mathf.Sin(now * 1.3f + b.phase) * 0.08f, Mathf.Sin(b.ang) * b.rad);
                b.t.position = p;
                // This is the circle's tangent multiplied by the sign of speed, so the bow faces
                // the way the boat is moving in either direction.
                var d = new Vector3(-Mathf.Sin(b.ang), 0, Mathf.Cos(b.ang)) * Mathf.Sign(b.speed);
                b.t.rotation = Quaternion.LookRotation(d) * Quaternion.Euler(Mathf.Sin(now * 0.9f + b.phase) * 2.5f, 0,
                                                                             Mathf.Sin(now * NormDmg + b.phase) * 4f);
            }
            foreach (var g in homeGulls)
            {
                if (g.t == null) continue;
                g.ang += g.speed * dt;
                // The path is an ellipse squashed to 0.8 in z, with a ±1.5 unit vertical bob.
                var p = g.c + new Vector3(Mathf.Cos(g.ang) * g.rad, g.h + Mathf.Sin(now * 0.6f + g.phase) * 1.5f, Mathf.Sin(g.ang * 1f) * g.rad * 0.8f);
                // The velocity is taken from the previous position before it is overwritten.
                var v = p - g.t.position; g.t.position = p;
                // Rotation is skipped when the gull barely moved, since a zero vector gives no
                // look direction. The −18 degree roll banks the gull.
                if (v.sqrMagnitude > 1e-5f) g.t.rotation = Quaternion.LookRotation(v.normalized) * Quaternion.Euler(0, 0, -18);
                // While the slow sine is above NarrOut, the wings flap fast at ±32 degrees;
                // otherwise they are held at 6 degrees.
                float f = Mathf.Sin(now * RollTime + g.phase) > NarrOut ? Mathf.Sin(now * 9f + g.phase) * 32f : 6f;   // pancada ágil e baixa
                g.wl.localRotation = Quaternion.Euler(0, 0, f);
                g.wr.localRotation = Quaternion.Euler(0, 0, -f);
            }
            // marolas ocasionais em volta da ilha, só quando perto do jogador
            homeSplashT -= dt;
            // The next splash is scheduled 2.5 to 6 seconds later.
            if (homeSplashT <= 0)
            {
                homeSplashT = UnityEngine.Random.Range(2.5f, 6f);
                float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2);
                // Splashes land in a band from 6 units to SvmFogCell beyond the island's edge, at
                // sea level.
                float dist = HomeNature.RadiusOf(me.plot.size) + UnityEngine.Random.Range(6f, SvmFogCell);
                var p = me.origin + new Vector3(Mathf.Cos(ang) * dist, HomeSeaLevel, Mathf.Sin(ang) * dist);
                // Only splashes within ExploreRadius of pp are shown; farther ones just consume
                // the timer.
                if ((p - pp).magnitude < ExploreRadius)
                    using (NetSync.Local()) { Fx.Burst(p, C("cfeeff"), 8, 2.4f, 0.1f, 0.5f, 6f, 0.6f); Fx.Mote(p + Vector3.up * 0.2f, new Vector3(UnityEngine.Random.Range(-1f, 1f), 3.2f, UnityEngine.Random.Range(-1f, 1f)), C("cce2ec"), C("9ec4d8"), 0.22f, RollTime, 9f); }
            }
        }

        void DrawHomeNeighborLabels()
        {
            // No labels are drawn over dialogs or menus, or away from home.
            if (!inHome || cam == null || homeNeighbors.Count == 0 || dialog != null || menuOpen) return;
            // prev is restored after every title and again at the end, so Loc.Suspend leaves this
            // method unchanged.
            bool prev = Loc.Suspend;
            foreach (var nb in homeNeighbors)
            {
                if (nb == null || nb.nat == null) continue;
                // Each label is anchored above the neighbour's terrain top at its centre cell,
                // raised by FarCell.
                var top = nb.origin + Vector3.up * (nb.nat.Top(0, 0) + FarCell);
                var s = cam.WorldToScreenPoint(top);
                // Points closer than 1 unit, behind the camera (negative z) or beyond 700 units
                // are skipped.
                if (s.z < 1f || s.z > 700f) continue;
                // Screen y is flipped and divided by Gui.Scale to get GUI coordinates.
                var p = new Vector2(s.x / Gui.Scale, (Screen.height - s.y) / Gui.Scale);
                // Labels well outside the GUI area are culled, with margins on each side.
                if (p.x < -100 || p.x > Gui.W + 100 || p.y < -40 || p.y > Gui.H + CorruptDonutOuter) continue;
                // Opacity fades with depth: 1 minus z / ReviveWait, plus 0.2, clamped to 0..1.
                float a = Mathf.Clamp01(1.2f - s.z / ReviveWait);
                // Suspended only for real islands, around building their title.
                Loc.Suspend = !nb.npc;
                string ttl = nb.npc ? nb.peekName : "Ilha de " + nb.peekName;
                Loc.Suspend = prev;
                var col = nb.npc ? new Color(1f, 0.95f, RiftClose, a) : new Color(HomeCol.r, HomeCol.g, HomeCol.b, a);
                var rect = new Rect(p.x - HeroRaidDrop, p.y - TunnelCeil, CpFieldR, 26);
                // A black shadow is drawn 1.5 units offset before the coloured text.
                Gui.Text(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width, rect.height), ttl, PCrystal, new Color(0, 0, 0, 0.6f * a), TextAnchor.MiddleCenter, 1);
                Gui.Text(rect, ttl, PCrystal, col, TextAnchor.MiddleCenter, 1);
                string sub = nb.npc ? "vizinho do arquipélago" : "amigo  •  visitar pelo painel da ilha";
                Gui.Text(new Rect(rect.x, rect.y + GalHoldZ1, rect.width, AltarTopR), sub, 12, new Color(1, 1, 1, 0.55f * a), TextAnchor.MiddleCenter, 0);
            }
            Loc.Suspend = prev;
        }

        void OpenNeighborList() { OpenHomeUi(2, 4); }

        // ------------------------------------------------- a vida na ilha ------------
        // Bosque de recursos da ilha: árvores, arbustos de frutinha e pedras espalhados em volta
        // do centro do bosque. Semente tirada da chave da ilha: a mesma ilha dá sempre o mesmo bosque.
        void BuildGrove(BuildView v)
        {
            ClearGrove(v);
            // Neighbour peeks, non-island views and islands whose nat.R is under 100 get no grove,
            // but any old grove has already been cleared above.
            if (v == null || v.nat == null || v.peek || !v.island || v.nat.R < 100) return;   // vizinhos/estaleiro/avulsos não ganham bosque
            var list = new List<ResNode>();
            uint h = 2166136261;
            string ix = v.key ?? "";
            for (int i = 0; i < ix.Length; i++) { h ^= ix[i]; h *= 16777619u; }
            // The xor with 24301 gives the grove a different random stream from anything else
            // seeded by the same key hash.
            var r = new System.Random(((int)h & 0x7fffffff) ^ 24301);
            // The pool holds 24 nodes: 9 of kind 0, 5 of kind 1, 6 of kind 2, and 2 each of kinds
            // 3 and 4.
            var kinds = new List<int>();
            for (int i = 0; i < 9; i++) kinds.Add(0);
            for (int i = 0; i < 5; i++) kinds.Add(1);
            for (int i = 0; i < 6; i++) kinds.Add(2);
            kinds.Add(3); kinds.Add(3); kinds.Add(4); kinds.Add(4);
            var spots = new List<Vector2>();
            int tries = 0;
            // Rejection sampling stops after 4000 tries, so a crowded or watery island may end up
            // with fewer than 24 spots.
            while (spots.Count < kinds.Count && tries++ < 4000)
            {
                float ang = (float)r.NextDouble() * Mathf.PI * 2f;
                // The square root spreads points evenly over the disc of radius 19.5 instead of
                // bunching them near the centre.
                float rr = Mathf.Sqrt((float)r.NextDouble()) * 19.5f;
                var cand = HomeNature.GroveC + new Vector2(Mathf.Cos(ang) * rr, Mathf.Sin(ang) * rr);
                bool free = true;
                // Spots must be at least 4.6 units apart (4.6² = 21.16).
                foreach (var o in spots) if ((o - cand).sqrMagnitude < 21.16f) { free = false; break; }
                if (free && v.nat.Top(Mathf.FloorToInt(cand.x), Mathf.FloorToInt(cand.y)) > 1) spots.Add(cand);
            }
            // This shuffles the kind pool from the end. When there are fewer spots than kinds, the
            // kinds left over at the end go unused.
            for (int i = kinds.Count - 1; i > 0; i--) { int j = r.Next(i + 1); int tmp = kinds[i]; kinds[i] = kinds[j]; kinds[j] = tmp; }

            var g = new GameObject("Bosque de recursos").transform; g.SetParent(v.root, false);
            for (int i = 0; i < spots.Count; i++)
            {
                var pos = spots[i];
                int sy = v.nat.Top(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
                // The node is centred in its cell and stands on the terrain top.
                var n = new ResNode { idx = i, kind = kinds[i],
                                      local = new Vector3(Mathf.Floor(pos.x) + 0.5f, sy, Mathf.Floor(pos.y) + 0.5f) };
                n.t = new GameObject("Res_" + i).transform; n.t.SetParent(g, false);
                n.t.position = v.origin + n.local;
                // Facing is a quarter turn plus a random extra of up to GalHoldZ1 degrees.
                n.t.rotation = Quaternion.Euler(0, r.Next(4) * 90f + (float)r.NextDouble() * GalHoldZ1, 0);
                n.full = new GameObject("Cheio").transform; n.full.SetParent(n.t, false);
                n.stump = new GameObject("Toco").transform; n.stump.SetParent(n.t, false);
                // buildRec is replaced with fresh lists for just this node's two transforms before
                // ResModel runs, and FlushRec follows immediately.
                buildRec = new Dictionary<Transform, List<WorldGen.Box>> { [n.full] = new List<WorldGen.Box>(), [n.stump] = new List<WorldGen.Box>() };
                // ResModel draws from the same r, so changing how many values it draws shifts the
                // rotation and model of every later node.
                ResModel(n, v.nat.theme, r);
                FlushRec();
                // Trees and bushes (kinds 0 and 1) get a reach of 2.8, rocks 2.4. The lambdas
                // capture v and n, so each prompt acts on its own node.
                n.it = new Interactable
                {
                    pos = n.t.position, radius = n.kind <= 1 ? 2.8f : 2.4f,
                    prompt = ResPrompt(n),
                    available = () => inHome && !BmOn && gatherNode == null && ResAvailable(v, n.idx),
                    use = () => StartGather(v, n)
                };
                interactables.Add(n.it);
                list.Add(n);
            }
            resNodes[v] = list;
            // Runs once, after all nodes are registered under this view.
            RefreshGrove(v, true);
        }

        void ClearGrove(BuildView v)
        {
            // Views without a grove are left untouched.
            if (v == null || !resNodes.TryGetValue(v, out var list)) return;
            foreach (var n in list)
            {
                if (n.it != null) interactables.Remove(n.it);
                if (n.t != null) Destroy(n.t.gameObject);
            }
            resNodes.Remove(v);
            // If the view being cleared is where a gather was running, gatherNode is dropped.
            if (gatherView == v) gatherNode = null;
        }

        /// <summary>
        /// Out-of-range kinds use the nearest entry of the prompt table.
        /// </summary>
        string ResPrompt(ResNode n) => ResPrompts[Mathf.Clamp(n.kind, 0, ResPrompts.Length - 1)];

        // Construção procedural dos recursos (árvores, arbustos de frutinha e pedras);
        // inclui os detalhes de cada tema.
        void ResModel(ResNode n, int theme, System.Random r)
        {
            var full = n.full; var stump = n.stump;
            // Size is scaled by a random factor between 0.9 and 1.25.
            float sc = 0.9f + (float)r.NextDouble() * 0.35f;
            Color trunk = C("6b3f25");
            // Kind 0 builds a tree and kind 1 a bush; any other kind builds a rock.
            int kind = n.kind;
            if (kind == 0)         // árvore de folha
            {
                // Leaf colour depends on theme 0 to 4. Theme 3 picks one of two colours, which
                // costs one extra draw from r.
                Color leaf = theme == 4 ? C("3e6e2e") : (theme == 3 ? C(r.Next(2) == 0 ? "e0782a" : "c8402f")
                                : theme == 2 ? C("d8c98a") : theme == 1 ? C("4a7a42") : C("247a34"));
                HC(full, new Vector3(0f, 1.6f * sc, 0f), new Vector3(0.75f, 3.2f * sc, 0.75f), trunk, false, true, true);
                HC(full, new Vector3(0f, 3.8f * sc, 0f), new Vector3(RippleSpeed * sc, 2f * sc, RippleSpeed * sc), leaf, false, false, true);
                HC(full, new Vector3(NarrOut, 5.1f * sc, -0.2f), new Vector3(2.5f * sc, 1.3f * sc, 2.5f * sc), Color.Lerp(leaf, Color.white, 0.12f), false, false, true);
                HC(full, new Vector3(-1.4f, 3.3f * sc, 0.6f), new Vector3(1.4f * sc, NormDmg * sc, 1.4f * sc), Color.Lerp(leaf, Color.black, 0.08f), false, false, true);
                if (theme == 2) HC(full, new Vector3(0f, 4.85f * sc, 0f), new Vector3(3.2f * sc, 0.18f, 3.2f * sc), C("fde9f3"), false, false, true);   // copa coberta de neve
                if (theme == 0 && r.Next(2) == 0)      // frutas decorativas na copa (sem física: não têm colisor)
                    for (int k = 0; k < 4; k++)
                    {
                        // Four fruits placed at quarter turns (1.57 rad) around the crown.
                        float a = k * 1.57f + 0.4f;
                        HC(full, new Vector3(Mathf.Cos(a) * 1.5f, GalHoldY * sc, Mathf.Sin(a) * 1.5f), Vector3.one * 0.26f, C("e8402a"), false, false, true);
                    }
                // toco serrado na base (SEM colisor: o jogador passa) e muda exibida após o corte
                HC(stump, new Vector3(0f, AltarStepRise, 0f), new Vector3(0.8f, 0.5f, 0.8f), trunk, false, false, true);
                HC(stump, new Vector3(0f, 0.51f, 0f), new Vector3(0.66f, 0.03f, 0.66f), C("c8a070"), false, false, true);   // corte de anéis claro
                HC(stump, new Vector3(NarrIn, 0.18f, 0.2f), new Vector3(0.06f, GlBallR, 0.06f), C("6fbf62"), false, false, true);
                HC(stump, new Vector3(NarrIn, 0.4f, 0.2f), new Vector3(0.2f, 0.12f, 0.2f), C("6fbf62"), false, false, true);
            }
            else if (kind == 1)    // arbusto de frutinha
            {
                HC(full, new Vector3(0f, 1.3f * sc, 0f), new Vector3(0.6f, GainLife * sc, 0.6f), trunk, false, true, true);   // tronquinho (com colisor)
                // camadas de folhagem (sem colisor)
                for (int i = 0; i < 4; i++)
                {
                    // Each layer is narrower and higher than the one below. At i = 1, by = 3.45 ×
                    // sc.
                    float grow = (3.2f - i * RollTime) * sc; float by = (2.3f + i * 1.15f) * sc;
                    HC(full, new Vector3(0f, by, 0f), new Vector3(grow, NormDmg * sc, grow), C(i % 2 == 0 ? "2e6a3a" : "3a7a44"), false, false, true);
                    if (theme == 2) HC(full, new Vector3(0f, by + 0.58f * sc, 0f), new Vector3(grow * 0.8f, 0.16f, grow * 0.8f), C("fde9f3"), false, false, true);   // copa coberta de neve
                }
                HC(stump, new Vector3(0f, 0.22f, 0f), new Vector3(0.66f, 0.44f, 0.66f), trunk, false, false, true);            // toquinho rente
                HC(stump, new Vector3(0f, NarrIn, 0f), new Vector3(0.54f, 0.03f, 0.54f), C("d8b880"), false, false, true);      // corte claro
                HC(stump, new Vector3(-0.4f, 0.22f, 0.1f), new Vector3(0.18f, 0.44f, 0.18f), trunk, false, false, true);        // "soqueira"
            }
            else                   // pedra
            {
                // Rocks are pale in theme 2.
                Color rock = theme == 2 ? C("e0ecf4") : C("8c8882");
                Color face = Color.Lerp(rock, Color.white, 0.12f);
                HC(full, new Vector3(0f, 0.6f * sc, 0f), new Vector3(RuneTrigger * sc, 1.2f * sc, StageH * sc), rock, false, true, true);   // colisor principal
                HC(full, new Vector3(NarrOut, 1.35f * sc, 0.1f), new Vector3(1.4f * sc, 0.6f * sc, 1.2f * sc), face, false, false, true);   // facetinha clara (sem colisor)
                HC(full, new Vector3(-0.9f, 0.4f * sc, 0.6f), new Vector3(0.9f, 0.8f * sc, 0.8f), Color.Lerp(rock, Color.black, 0.1f), false, false, true);
                if (n.kind >= 3)    // pedras especiais: veios brilhantes na superfície
                {
                    // Kind 3 veins use one pair of colours and kind 4 another.
                    Color hot = n.kind == 3 ? C("e8834a") : C("5acbe0");
                    Color hot2 = n.kind == 3 ? C("ffb070") : C("a2ecff");
                    HC(full, new Vector3(RollTime * sc, 0.9f * sc, -0.82f * sc), new Vector3(GlBallR, NarrOut, 0.12f), hot, false, false, true);
                    HC(full, new Vector3(-0.4f * sc, 1.2f * sc, -0.62f * sc), new Vector3(0.28f, 0.24f, 0.12f), hot, false, false, true);
                    HC(full, new Vector3(0.1f, 1.68f * sc, 0.2f), new Vector3(NarrOut, 0.1f, NarrOut), hot, false, false, true);
                    HC(full, new Vector3(1.0f * sc, 0.5f * sc, NarrOut), new Vector3(0.14f, 0.26f, NarrOut), hot2, false, false, true);
                    HC(full, new Vector3(-0.7f * sc, 0.75f * sc, -0.86f * sc), new Vector3(0.1f, 0.1f, 0.04f), hot2, true, false, true);   // emite luz
                }
                for (int k = 0; k < 5; k++)
                {
                    // Five pieces of gravel are spread 1.25 rad apart on a slightly oval ring, and
                    // every other piece is darkened.
                    float a = k * 1.25f;
                    HC(stump, new Vector3(Mathf.Cos(a) * 0.6f, 0.1f, Mathf.Sin(a) * 0.5f), new Vector3(GlBallR, 0.2f, 0.32f), Color.Lerp(rock, Color.black, k % 2 == 0 ? 0f : 0.1f), false, false, true);   // cascalho rente
                }
            }
        }

    }
}
