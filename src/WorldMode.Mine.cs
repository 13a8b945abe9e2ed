/*
 * Streams ore veins around the player and builds each one as a single box mesh with a matching
 * interactable, destroying it again once the player moves far enough away. StreamVeins rebuilds
 * the per-vein arrays when the generator's vein count changes, builds missing veins within
 * EgShowR, drops built ones beyond 210 flat units, then hands off to lumber streaming. Mined veins
 * live in Save.minedVeins and Save.minedAt, two parallel lists keyed by gen.VeinBase plus the vein
 * index, and VeinReady hides a vein until 300 seconds of play time have passed. The rest equips
 * the pickaxe model, draws the mining bar, broadcasts mined veins and assigns network ids to owned
 * mobs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode
    {
        // Colinas cheias de veio colorido que brilha: clicar quebra e coleta.
        void BuildVeins()
        {
            // Only indices recorded in builtVeins are torn down, and the length checks guard
            // against arrays that were sized for an earlier vein list.
            foreach (int bi in builtVeins)
            {
                if (bi < veinObjs.Length && veinObjs[bi] != null) Destroy(veinObjs[bi]);
                if (bi < veinInter.Length && veinInter[bi] != null) interactables.Remove(veinInter[bi]);
            }
            builtVeins.Clear();
            // Both arrays are sized to the current vein count, and StreamVeins compares
            // veinObjs.Length against gen.veins.Count to detect a new layout.
            veinObjs = new GameObject[gen.veins.Count];
            veinInter = new Interactable[gen.veins.Count];
            BuildLumber();                            // árvores voltam junto
        }

        // Só os veios perto do jogador existem; cada veio vira uma mesh só.
        void StreamVeins(Vector3 pp)
        {
            if (gen == null) return;
            if (veinObjs.Length != gen.veins.Count) BuildVeins();    // sorteio novo (outro reino)
            // VeinsNear only supplies candidates; the flat XZ distance check below decides which
            // ones are actually built.
            gen.VeinsNear(pp, EgShowR, veinNear);
            foreach (int i in veinNear)
            {
                if (builtVeins.Contains(i)) continue;
                if (Combat.Flat(gen.veins[i].pos - pp).magnitude > EgShowR) continue;
                BuildVein(i);
            }
            // Indices to drop are collected first because builtVeins cannot be changed while it is
            // being enumerated; removal uses its own fixed 210-unit radius rather than EgShowR.
            veinDrop.Clear();
            foreach (int i in builtVeins)
                if (Combat.Flat(gen.veins[i].pos - pp).magnitude > 210) veinDrop.Add(i);
            foreach (int i in veinDrop)
            {
                if (veinObjs[i] != null) Destroy(veinObjs[i]);
                veinObjs[i] = null;
                if (veinInter[i] != null) interactables.Remove(veinInter[i]);
                veinInter[i] = null;
                builtVeins.Remove(i);
            }
            StreamLumber(pp);
        }

        void BuildVein(int i)
        {
            var v = gen.veins[i];
            // Fora da área aberta o veio assenta no chão.
            if (!WorldGen.InOpenArea(v.pos.x)) v.pos.y = gen.Ground(v.pos.x, v.pos.z);
            var boxes = new List<WorldGen.Box>();
            Color rock = VoxelFactory.Hex("625c69"), rockHi = VoxelFactory.Hex("4e4954"), rockC = VoxelFactory.Hex("756f7d");
            // Tier is the material offset clamped to 0..6, so mat 12 or lower gives tier 0 and mat
            // 18 or higher gives 6; tier 4, for example, gives scale 1.2, 13 ribs and 8 nuggets.
            int tier = Mathf.Clamp(v.mat - 12, 0, 6);
            Color core = Materials.Colors[v.mat];
            Color glow = Color.Lerp(core, Color.white, NarrIn);                 // o miolo brilha por dentro
            Color vein = Color.Lerp(core, Color.black, 0.35f);
            // The seed depends only on the index, so a vein rebuilds with the same layout every
            // time it streams back in; vein 2 always uses seed 17.
            var r = new System.Random(i * 7 + 3);
            // This must be assigned before the first AddBox call below, and each BuildVein
            // replaces it.
            veinB = new VeinBuilder { owner = this, r = r, boxes = boxes, v = v, idx = i };   // referencial de AddBox
            float sc = 1f + tier * 0.05f;                                      // nível mais alto fica maior
            // bloco de rocha com pedras em volta
            AddBox(0, 0, 0, KPersp * sc, 1.05f * sc, 1.5f * sc, rock, true, false);
            AddBox(0, 0, 0, 1.78f * sc, 0.18f, 1.58f * sc, rockHi, false, false);
            AddBox(AltarStepRise, 1.05f * sc, TrSitBack, NormDmg, 0.55f, 0.95f, rockC, true, false);
            AddBox(-0.15f, 1.55f * sc, 0.05f, 0.6f, NarrOut, 0.55f, rockC, true, false);
            AddBox(-0.7f, 0, 0.55f, 0.9f, RollTime, RiftClose, rock, true, false);
            AddBox(0.8f, 0, -0.55f, 0.6f, NarrIn, 0.6f, rockHi, true, false);
            AddBox(HomeSeaLevel, 0, -0.85f, NarrIn, NarrOut, NarrIn, rockC, false, false);
            // costelas de veio serrilhando os lados
            int sc8 = 5 + tier * 2;
            // Each rib picks one of four faces: sides 0 and 1 are thin in Z on the front and back,
            // sides 2 and 3 are thin in X at plus or minus rf; every third rib uses the darker
            // vein color.
            for (int k = 0; k < sc8; k++)
            {
                int side = r.Next(4);
                float along = Lb(-0.55f, 0.55f) * sc;
                float py = Lb(0.15f, 0.95f) * sc;
                float off = Lb(0.22f, 0.5f);
                float th = Lb(0.08f, 0.16f);
                float rf = TrSitHeight * sc;
                if (side == 0) AddBox(along, py, -0.76f * sc, off, th, 0.06f, k % 3 == 0 ? vein : core, false, true);
                else if (side == 1) AddBox(along, py, 0.76f * sc, off, th, 0.06f, k % 3 == 0 ? vein : core, false, true);
                else if (side == 2) AddBox(-rf, py, along * 0.9f, 0.06f, th, off, k % 3 == 0 ? vein : core, false, true);
                else AddBox(rf, py, along * 0.9f, 0.06f, th, off, k % 3 == 0 ? vein : core, false, true);
            }
            // pepitas ao redor do bloco
            int pch = 4 + tier;
            for (int k = 0; k < pch; k++)
            {
                // Nuggets sit on a ring of radius s at a random angle; the glow cube is pushed
                // outward along the same angle and raised, so it lands on the nugget's outer upper
                // corner.
                float t = Lb(0, 6.2831855f);
                float hh = Lb(0.15f, 1.3f) * sc;
                float s = Lb(0.66f, 0.8f) * sc;
                float psz = Lb(0.2f, HouseFloorY);
                AddBox(Mathf.Cos(t) * s, hh, Mathf.Sin(t) * s, psz, psz, psz, core, false, true);
                // miolo claro na quina da pepita
                AddBox(Mathf.Cos(t) * (s + psz * NarrOut), hh + psz * 0.6f, Mathf.Sin(t) * (s + psz * NarrOut), psz * NarrIn, psz * NarrIn, psz * NarrIn, glow, false, true);
            }
            // filões subindo pelo bloco
            int cs = tier < 2 ? 1 : 1 + tier;
            // Lode count is 1 for tiers 0 and 1, otherwise tier plus 1 (tier 2 gives 3, tier 6
            // gives 7); lode 0 stays centred with fixed size factors, while the others get a
            // random offset and scale.
            for (int k = 0; k < cs; k++)
            {
                float a = Lb(0, 6.2831855f);
                float off = k == 0 ? 0f : Lb(0.35f, RollTime) * sc;
                float ox = Mathf.Cos(a) * off, oz = Mathf.Sin(a) * off;
                float cy = (k == 0 ? KPersp : Lb(0.9f, 1.3f)) * sc;
                float th = (tier < 2 ? 0.26f : NarrOut + tier * 0.02f) * (k == 0 ? 1.2f : Lb(RollTime, 1f));
                float ht = (tier < 2 ? NarrOut : NarrIn + tier * 0.12f) * (k == 0 ? 1.3f : Lb(0.6f, 1f));
                float across = Lb(-0.08f, 0.08f);
                // Each lode is three stacked boxes that narrow upward and shift toward the glow
                // color; tier 5 and above adds a fourth white tip.
                AddBox(ox, cy, oz, th, ht * NarrIn, th, core, false, true);
                AddBox(ox + across, cy + ht * NarrIn, oz + across, th * 0.72f, ht * 0.35f, th * 0.72f, Color.Lerp(core, glow, 0.4f), false, true);
                AddBox(ox + across * 2, cy + ht * 0.8f, oz + across * 2, th * 0.42f, ht * NarrOut, th * 0.42f, glow, false, true);
                if (tier >= 5) AddBox(ox + across * 2.5f, cy + ht * NormDmg, oz + across * 2.5f, th * 0.2f, ht * 0.2f, th * 0.2f, Color.white, false, true);
            }
            // All collected boxes are merged into one mesh object named by index, using the
            // generator's lit and glow materials.
            var veinGo = WorldGen.BuildBoxMesh(root, "Vein_" + i, boxes, gen.LitMat, gen.GlowMat, true);
            VeinGlow.Attach(veinGo, v.pos, core, tier);
            veinObjs[i] = veinGo;

            builtVeins.Add(i);
            // The availability check requires both a live object and VeinReady, so a vein that has
            // streamed out or is still on cooldown shows no prompt; polling it also lets an
            // expired vein reappear.
            int idx = i;
            var it = new Interactable
            {
                pos = v.pos, radius = GainLife,
                prompt = "Minerar " + Materials.Names[v.mat],
                available = () => veinObjs[idx] != null && VeinReady(idx),
                use = () => StartCoroutine(Mine(idx))
            };
            interactables.Add(it);
            veinInter[i] = it;
            // A vein rebuilt while still on cooldown starts hidden.
            veinObjs[i].SetActive(VeinReady(i));
        }

        // Veio quebrado desaparece; renasce completo depois de 5 minutos de jogo.
        bool VeinReady(int i)
        {
            // The key offsets the local index by gen.VeinBase; minedAt is indexed in parallel, so
            // both lists must always be changed at the same position.
            int m = Save.minedVeins.IndexOf(gen.VeinBase + i);
            if (m < 0) return true;
            // For example, a vein mined at play time 1000 stays unavailable until 1300.
            if (Save.playTime - Save.minedAt[m] < 300f) return false;
            // The expired entry is deleted, so later calls return true at the first check without
            // searching the timestamps.
            Save.minedVeins.RemoveAt(m);
            Save.minedAt.RemoveAt(m);
            if (i < veinObjs.Length && veinObjs[i] != null) veinObjs[i].SetActive(true);
            return true;
        }

        // ================ Ferramentas ==========================================
        static string PickaxeName(int t) { return ToolName(false, t); }
        static Color PickaxeColor(int t) { return ToolColor(t); }

        void OpenPickaxeDialog() { OpenToolsDialog(); }

        GameObject HoldPickaxe(bool on)
        {
            if (player == null || player.model == null || player.model.weaponSocket == null) return null;
            var sock = player.model.weaponSocket;
            // While equipping, every other child of the right socket is hidden and an existing
            // "Pickaxe" child is kept; while unequipping, Pickaxe children are destroyed and the
            // rest are shown again.
            for (int i = sock.childCount - 1; i >= 0; i--)      // troca entre armas / pica pela mão
            {
                var c = sock.GetChild(i);
                if (c.name == "Pickaxe") { if (!on) Destroy(c.gameObject); }
                else c.gameObject.SetActive(!on);
            }
            // Anything held in the left hand is hidden while the tool is out and shown again
            // afterwards.
            if (player.model.weaponSocketL != null)
                for (int i = 0; i < player.model.weaponSocketL.childCount; i++)
                    player.model.weaponSocketL.GetChild(i).gameObject.SetActive(!on);
            player.holdingTool = on;
            // The model's renderer list is refreshed after children change, both on removal and at
            // the end of building.
            if (!on) { player.model.CollectRenderers(); return null; }
            var tool = VoxelFactory.Pivot(sock, Vector3.zero, "Pickaxe");
            Color wood = VoxelFactory.Hex("8a6040"), head = PickaxeColor(Save.pickaxe);
            // Pickaxe level 5 or higher passes the gem flag to the beak cubes and their tips.
            bool gem = Save.pickaxe >= 5;     // níveis altos: cabeça de gema
            // Cabo de madeira comprido (palmo atrás da mão).
            VoxelFactory.Cube(tool, new Vector3(0f, 0f, 0.32f), new Vector3(0.07f, 0.07f, 0.72f), wood, false, false, true);
            VoxelFactory.Cube(tool, new Vector3(0f, 0f, 0.02f), new Vector3(0.09f, 0.09f, 0.08f), VoxelFactory.Hex("5a3d2e"), false, false, true);
            VoxelFactory.Cube(tool, new Vector3(0f, 0f, RollTime), new Vector3(0.12f, 0.12f, 0.12f), Color.Lerp(head, Color.black, AltarStepRise), false, false, true);
            // Cabeça num pivô próprio, alinhada pelo PickHeadAlign.
            var head2 = VoxelFactory.Pivot(tool, new Vector3(0f, 0f, RollTime), "Head");
            head2.gameObject.AddComponent<PickHeadAlign>().root = player.model.root;
            // Bicos acima e abaixo da cabeça, com pontinha clara.
            foreach (float s in new[] { -1f, 1f })
            {
                // s = -1 and s = 1 mirror the beaks below and above the head and tilt them in
                // opposite directions about X.
                var beak = VoxelFactory.Cube(head2, new Vector3(0f, s * 0.16f, 0f), new Vector3(0.08f, 0.26f, 0.08f), head, gem, false, true);
                beak.transform.localRotation = Quaternion.Euler(s * TunnelCeil, 0f, 0f);
                VoxelFactory.Cube(head2, new Vector3(0f, s * 0.31f, -0.03f), new Vector3(0.06f, 0.07f, 0.06f), Color.Lerp(head, Color.white, NarrOut), gem, false, true);
            }
            player.model.CollectRenderers();
            return tool.gameObject;
        }

        void DrawMineBar()
        {
            DrawCraftToasts();
            // The bar appears only while mining or chopping with a positive mineTotal, which also
            // keeps the divisions below from using zero; toasts are drawn first in every case.
            if (!mining && !chopping || mineTotal <= 0) return;
            Rect bar = new Rect(Gui.W / 2f - HeroRaidDrop, Gui.H - 380, CpFieldR, TrSpeed);
            Gui.RoundRect(bar, new Color(0.02f, 0.03f, 0.07f, 0.72f), 10);
            Gui.RoundFrame(bar, mineCol, 1.5f, 10);
            // The fill is the inner width times clamped progress; for example, mineT 1.5 of
            // mineTotal 3 fills half the bar.
            Gui.RoundRect(new Rect(bar.x + 6, bar.y + SvmFogCell, (bar.width - 12) * Mathf.Clamp01(mineT / mineTotal), 5), mineCol, 3);
            Gui.Text(new Rect(bar.x, bar.y + 2, bar.width, 22), (chopping ? "Cortando...  " : "Minerando...  ") + Mathf.RoundToInt(Mathf.Clamp01(mineT / mineTotal) * 100) + "%   •   " + InputUtil.KeyLabel("F") + " cancela",
                14, Color.white, TextAnchor.MiddleCenter, 1);
        }

        // Avisa os outros jogadores que este veio foi minerado.
        void ShareVein(int i)
        {
            if (!WorldNet.Online) return;
            using var m = new MemoryStream();
            // The payload is a one-byte tag 4 followed by the vein index as a 4-byte int; Flush
            // runs before ToArray so every byte is in the stream.
            using (var w = new BinaryWriter(m)) { w.Write((byte)4); w.Write(i); w.Flush(); WorldNet.I.SendBroadcast(m.ToArray()); }
        }

        // Veio garimpado por outro: some daqui também (mesmo mapa = mesma mina).
        void OnVeinMinedByOther(int i)
        {
            // Indices outside the current vein list are ignored.
            if (gen == null || i < 0 || i >= gen.veins.Count) return;
            int key = gen.VeinBase + i;
            // A key that is already recorded is left alone, so a repeated message does not restart
            // the cooldown.
            if (Save.minedVeins.Contains(key)) return;
            // The cooldown is measured from the local play time at which the message arrives.
            Save.minedVeins.Add(key); Save.minedAt.Add(Save.playTime);
            // The dust burst plays only if the vein is currently visible.
            if (i < veinObjs.Length && veinObjs[i] != null && veinObjs[i].activeSelf)
            {
                Fx.Burst(gen.veins[i].pos + Vector3.up, VoxelFactory.Hex("8a8478"), 12, 5f, 0.14f, 0.5f, 10f, 0.6f);
                veinObjs[i].SetActive(false);
            }
        }

        // Online, o ponto só é meu se eu for o dono dele neste reino; solo é sempre meu.
        bool SpotIsMine(int i)
        {
            if (!WorldNet.Online) return true;                       // solo: mina é minha
            var net = WorldNet.I;
            // An ownership table for another realm says nothing about this one, so every spot
            // counts as foreign.
            if (net.spotRealm != gen.realm) return false;            // outro reino
            // A spot with no entry counts as not mine.
            return net.spotOwners.TryGetValue(i, out uint owner) && owner == net.MyId;
        }

        // Mob criado por mim: id único {minha id, contador} para os outros reconhecerem o mesmo bicho.
        void RegisterOwnedMob(Fighter m, int spot = -1)
        {
            if (!WorldNet.Online || m == null) return;
            // The counter wraps within 20 bits (0..1048575) and the player id fills the bits above
            // it; MyId 3 with counter 5 gives 3 << 20 | 5 = 3145733.
            mobCounter = (mobCounter + 1) & 0xFFFFF;
            m.mobId = (WorldNet.I.MyId << 20) | mobCounter;
            m.mobOwner = WorldNet.I.MyId;
            ownedMobs[m.mobId] = m;
            // Spot -1 is the default for a mob that is not tied to a spot.
            spotOfMob[m.mobId] = spot;
        }
    }
}
