/*
 * Builds and runs the elf city of Lumenrael, its service-tent dialogs and the player's emotes.
 * BuildElfTown runs once per world, only when gen has realm 0 and elf spots, and seeds erng with a
 * fixed value so the same spots get the same citizens, looks and seat occupants. It fills elfRoot
 * with fountains, ponds, lights, NPCs, seats and walkers, then hides it so that UpdateElfTown can
 * switch it on by distance each frame and handle tavern music and light motes. The service dialogs
 * all write the shared dialog field, and their sub-options reopen the parent dialog through a
 * closure. Emote state lives in emote/emoteTime and in Save, and start and stop are broadcast with
 * packet 67.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---------------- SERVICOS DE CIDADE: cristais, boutique, ferreiro, runas e armazem ------
        /// <summary>Cristal que gira e flutua; os maiores que 1 ganham um anel de gemas
        /// girando do lado contrario.</summary>
        private void SvcCrystal(Transform parent, Vector3 p, float s, Color main, Color tip)
        {
            // The pivot is created at the local origin and then moved in world space, so p is a
            // world position, not an offset from parent.
            Transform pv = VoxelFactory.Pivot(parent, Vector3.zero, "CristalRunico");
            pv.position = p;
            Spinner sp = pv.gameObject.AddComponent<Spinner>();
            sp.speed = new Vector3(0, 45f, 0);
            // Bob height scales with size: s = 2 bobs 0.2 units, and s = 1 bobs 0.1.
            sp.bobAmount = 0.10f * s;
            sp.bobSpeed = 1.3f;
            // octaedro: bloco fino + 2 pontas
            VoxelFactory.Cube(pv, Vector3.zero, new Vector3(0.36f, 0.7f, 0.36f) * s, main, true,false,false,"v");
            // The two tips sit at ±0.5·s. For s = 2 they are centred at ±1.0 and overlap the ends
            // of the 1.4-tall body.
            VoxelFactory.Cube(pv,new Vector3(0,+0.5f*s,0), new Vector3(0.2f,0.3f,0.2f)*s, tip, true,false,false,"v");
            VoxelFactory.Cube(pv,new Vector3(0,-0.5f*s,0), new Vector3(0.2f,0.3f,0.2f)*s, tip, true,false,false,"v");
            // Crystals with s ≤ 1 stop here with only the three cubes and the spinning pivot. Any
            // larger crystal also gets the ring.
            if (s <= 1.0f) return;     // cristal pequeno nao precisa do aro
            // ANEL de gemas girando do lado contrario (so nas principais)
            Transform ring = VoxelFactory.Pivot(pv, Vector3.zero, "Anel");
            // The fixed tilt makes the ring read as an orbit rather than a flat halo. It is set on
            // the ring pivot, so the ring's own Spinner turns it inside this tilted frame.
            ring.localRotation = Quaternion.Euler(16f, 0, 10f);
            for (int i = 0; i < 12; i++)
            {
                // Twelve gems spaced 30° apart. Even indices use the tip colour and the larger
                // size, so s = 2 gives 0.2 and 0.14 cubes on a circle of radius 1.5.
                float a = i / 12f * Mathf.PI * 2f;
                VoxelFactory.Cube(ring, new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (0.75f * s),
                                  Vector3.one * (i % 2 == 0 ? 0.10f : 0.07f) * s, i % 2 == 0 ? tip : main, true,false,false,"v");
            }
            // The ring spins at -100°/s around a pivot that already spins +45°/s with the crystal,
            // so it turns against the crystal in world space.
            ring.gameObject.AddComponent<Spinner>().speed = new Vector3(0, -100f, 0);
        }

        /// <summary>Tenda de boutique generica: visual + dialogo unico (loja + visual).</summary>
        private void OpenSvcBoutique(string name, Color col, string text)
        {
            Dialog d = new Dialog { title = name, color = col };
            d.text = text;
            // Both shop buttons clear the dialog before opening the wardrobe, so the two panels
            // are never shown together. Tab 1 is the shop and tab 0 is the look editor.
            d.Add("Ver a loja", () => { dialog = null; OpenWardrobeTab(1); });
            d.Add("Mudar o visual", () => { dialog = null; OpenWardrobeTab(0); });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>Ferreiro: nivel, ferramentas, receitas e minerios.</summary>
        private void OpenSvcSmith(string name, Color col, string text)
        {
            Dialog d = new Dialog { title = name, color = col };
            d.text = text;
            // The level shown is at least 1, so a save with smithLevel 0 still reads as level 1.
            d.Add($"Ferreiro nível {Mathf.Max(1, Save.smithLevel)}  (como subir?)", () => {
                Dialog ag = new Dialog { title = name, color = col };
                ag.text = "Forje na bigorna: cada receita nova vale experiência em dobro.\n" +
                          "Minere cobre e ferro no começo; lunarita, adamantita e estrelita mais longe; Celestium dos chefes.\n" +
                          "Na bigorna também dá para Aprimorar uma arma em 3D: cole voxels de metal e gema no modelo dela para deixá-la mais bonita e forte.";
                // Back rebuilds the smith dialog from the same name, colour and text, because
                // these dialogs are recreated rather than kept.
                ag.Add("Voltar", () => OpenSvcSmith(name, col, text)); dialog = ag;
            });
            // OpenPickaxeDialog replaces the current dialog. Its last button is then swapped for
            // Back, so leaving the pickaxe screen returns to the smith and does not simply close.
            d.Add($"Ferramentas ({PickaxeName(Save.pickaxe)} e {ToolName(true, Save.axe)})",
                  () => { OpenPickaxeDialog(); if (dialog != null && dialog.buttons.Count > 0) dialog.buttons[dialog.buttons.Count-1] = new KeyValuePair<string,Action>("Voltar", () => OpenSvcSmith(name, col, text)); });
            // The false flag and the true flag in the rune tent select which craft-journey set
            // AddCraftJourneyOptions adds. Both pass a callback that reopens the calling tent.
            AddCraftJourneyOptions(d, () => OpenSvcSmith(name, col, text), false);
            // Shows inventory tab 0 as the ore list.
            d.Add("Ver meus minérios", () => { dialog = null; showInv = true; invTab = 0; });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>Tenda das Runas: nivel do gravador, gravar e fundir runas.</summary>
        private void OpenSvcRunes(string name, Color col, string text)
        {
            Dialog d = new Dialog { title = name, color = col };
            // The rune level is also floored at 1 for display.
            d.text = text + $"\nGravador de runas nível {Mathf.Max(1, Save.runeLevel)}";
            d.Add("Gravar runas (use a mesa rúnica ao lado)", () => {
                dialog = null;
                // The hint floats 2.4 units above the player. With no player it is placed at the
                // world origin.
                Fx.Text("Chegue perto da pedra rúnica e aperte F", player != null ? player.transform.position + Vector3.up*2.4f : Vector3.zero,
                        VoxelFactory.Hex("c89aff"), 0.8f, 2f);
            });
            // Fusing runs in the rune table panel. Engraving happens at the physical stone, which
            // the button above points the player to.
            d.Add("Fundir runas", () => { dialog = null; showRuneTable = true; });
            AddCraftJourneyOptions(d, () => OpenSvcRunes(name, col, text), true);
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>Banco: mostra a ocupacao e abre o armazem.</summary>
        private void OpenSvcStorage(string name, Color col, string text)
        {
            Dialog d = new Dialog { title = name + "  -  Armazém", color = col };
            // Shows current usage against capacity. For example, 37 stored items with storageSize
            // 60 reads 37/60.
            d.text = text + $"\nGuardados: {Save.storage.Count}/{Save.storageSize}";
            // Close runs before OpenStorage so the service dialog does not stay over the storage
            // view.
            d.Add("Abrir o armazém", () => { Close(); OpenStorage(); });
            // The cart option gets a callback that rebuilds this dialog, so it can return here.
            AddCartOption(d, () => OpenSvcStorage(name, col, text));
            d.Add("Fechar", Close);
            dialog = d;
        }

        #region Cidade Élfica — Lumenrael, a cidade entre as árvores altas

        // Cidade ELFICA de Lumenrael: o Lorde Aelindor no trono, a taverneira Ilwen e o bardo
        // Faelar na taverna da Folha de Lua, elfos andando pelas pracas ou sentados nos bancos e
        // no conselho.

        /// <summary>Visual aleatorio de um elfo (gender -1 = sorteia).</summary>
        private CharacterLook ElfNpcLook(System.Random r, int gender = -1)
        {
            // A negative gender draws 0 or 1 from r. Otherwise the given value is used, and 1
            // picks from the female style lists.
            int g = gender < 0 ? r.Next(2) : gender;
            string[] hairs = { "f4ecd8", "e8edf5", "f2d16b", "d9b75a", "c8d8f0", "2b2233", "8b5a35", "b0c8e0", "3a2a20" };
            string[] skins = { "ffe6d2", "f8e0d0", "f2d0b4", "e0b894", "fff0e6" };
            string[] outfits = { "f4f0e6", "3f6fa0", "4f8a5a", "8a6aa8", "d9b75a", "2f6a5a", "a8b8c8", "7a4a3a" };
            string[] eyes = { "3fb6ff", "5cff9a", "63e6ff", "b46bff", "8b5a35", "ffd23f" };
            int[] hairF = { 59, 60, 61, 63 };
            int[] hairM = { 59, 60, 62, 64 };
            // Style 29 appears twice, which doubles its chance among female outfits.
            int[] outfitF = { 27, 29, 29, 28, 30 };
            int[] outfitM = { 27, 28, 30, 27 };
            int[] eyeStyles = { 0, 2, 3, 10, 11 };
            // acc is drawn even for looks that end with no accessory, which keeps the number of
            // draws on r the same for every elf.
            int acc = r.Next(5);
            CharacterLook look = new CharacterLook();
            look.race = 1;
            look.gender = g;
            // Each draw consumes the shared Random in a fixed order. Reordering these lines
            // changes every look produced from the same seed.
            look.hairStyle = g == 1 ? hairF[r.Next(hairF.Length)] : hairM[r.Next(hairM.Length)];
            look.eyeStyle = eyeStyles[r.Next(5)];
            look.outfitStyle = g == 1 ? outfitF[r.Next(outfitF.Length)] : outfitM[r.Next(outfitM.Length)];
            look.hairO = C(hairs[r.Next(hairs.Length)]);
            look.skinO = C(skins[r.Next(skins.Length)]);
            look.eyeO = C(eyes[r.Next(eyes.Length)]);
            look.outfitO = C(outfits[r.Next(outfits.Length)]);
            look.accentO = C(r.Next(2) == 0 ? "e2b65a" : "e4e8f0");
            // acc 0 gives 33 and acc 1 gives 34. acc 2 gives 35 only for females. Results 3 and 4,
            // and 2 for males, give 0, so males wear one 2 in 5 times and females 3 in 5.
            look.accessory = acc == 0 ? 33 : acc == 1 ? 34 : (acc == 2 && g == 1) ? 35 : 0;
            // One female in three gets makeup 3.
            if (g == 1) look.makeup = r.Next(3) == 0 ? 3 : 0;
            // Next(0, 2) excludes the upper bound, so height is 0 or 1. The primordial look uses a
            // range of -1..1.
            look.bodyHeight = r.Next(0, 2);
            look.bodyBuild = -1;
            return look;
        }

        /// <summary>Visual aleatorio de um primordial (gender -1 = sorteia).</summary>
        private CharacterLook PrimNpcLook(System.Random r, int gender = -1)
        {
            int g = gender < 0 ? r.Next(2) : gender;
            string[] hairs = { "e8edf5", "c0c8d8", "8a8f9a", "2b2233", "d9c7a0", "b8743c", "f2ecdc", "4a5a70" };
            string[] outfits = { "6a6f7a", "d8d0c0", "3a4a5a", "8a6a4a", "2f4a4a", "a89070", "4a3a5a", "e6dfcf" };
            string[] eyes = { "63e6ff", "ffd23f", "b46bff", "ff8a2a", "5cff9a", "ffffff" };
            int[] hairF = { 65, 66, 69, 70 };
            int[] hairM = { 65, 66, 67, 68 };
            int[] eyeStyles = { 0, 1, 2, 6, 10, 11 };
            int[] outfitStyles = { 0, 3, 4, 7, 11, 14, 16, 18 };
            CharacterLook look = new CharacterLook();
            look.race = 2;
            look.gender = g;
            // Skin here is an index into CharacterLook.PrimSkinColors, unlike the elf look, which
            // sets a skinO colour.
            look.skin = r.Next(CharacterLook.PrimSkinColors.Length);
            look.hairStyle = g == 1 ? hairF[r.Next(hairF.Length)] : hairM[r.Next(hairM.Length)];
            look.eyeStyle = eyeStyles[r.Next(6)];
            look.outfitStyle = outfitStyles[r.Next(8)];
            look.hairO = C(hairs[r.Next(hairs.Length)]);
            look.eyeO = C(eyes[r.Next(eyes.Length)]);
            look.outfitO = C(outfits[r.Next(outfits.Length)]);
            look.accentO = C(r.Next(2) == 0 ? "d8d4cc" : "e2b65a");
            look.primFace = r.Next(CharacterLook.PrimFaceNames.Length);
            look.runes = r.Next(CharacterLook.RuneNames.Length);
            look.cracks = r.Next(3);
            look.runeColor = r.Next(CharacterLook.RuneColors.Length);
            // Only males can get a beard, two times in three. Half of those draw style 10–12 and
            // the other half draw 2–8.
            if (g == 0 && r.Next(3) != 0)
                look.beard = r.Next(2) == 0 ? 10 + r.Next(3) : 2 + r.Next(7);
            // Next(0, 3) - 1 gives -1, 0 or 1. Build is drawn from 0..2.
            look.bodyHeight = r.Next(0, 3) - 1;
            look.bodyBuild = r.Next(0, 3);
            return look;
        }

        /// <summary>Cria um elfo citadino com nome e visual sorteados.</summary>
        private Citizen SpawnElfCitizen(Vector3 pos, float yaw, bool seated, bool drinker, string[] lines)
        {
            // Names are drawn with replacement, so two citizens can share a name.
            string nm = ElfNames[erng.Next(ElfNames.Length)];
            GameObject go = new GameObject("Elfo_" + nm);
            // With worldPositionStays false, the position is assigned only after parenting so that
            // the world position is pos.
            go.transform.SetParent(elfRoot, false);
            go.transform.position = pos;
            Citizen c = go.AddComponent<Citizen>();
            c.citizenName = nm;
            // The model's look comes from the same erng stream, so the spawn order in BuildElfTown
            // fixes who looks like what.
            c.model = VoxelFactory.BuildCharacter(go.transform, ElfNpcLook(erng), Gui.Accent);
            CharLod.Attach(c.model, null);
            c.model.root.rotation = Quaternion.Euler(0f, yaw, 0f);
            c.seated = seated;
            c.drinker = drinker;
            c.lines = lines;
            // Walk speed falls between 1.5 and 2.1, so walkers on the same loop drift apart.
            c.speed = 1.5f + (float)erng.NextDouble() * 0.6f;
            // Every spawned citizen goes into the shared citizens list, where other code drives
            // them.
            citizens.Add(c);
            return c;
        }

        /// <summary>NPC com dialogo preso a um ponto da cidade elfica.</summary>
        private Npc ElfNpc(string name, string role, ElfSpot s, CharacterLook look, Action talk)
        {
            Npc n = MakeNpc(name, role, s.pos, look, talk);
            // SetParent keeps the world position that MakeNpc gave from the spot, so the NPC is
            // both placed by the spot and cleaned up with elfRoot.
            n.transform.SetParent(elfRoot, true);
            n.model.root.rotation = Quaternion.Euler(0f, s.yaw, 0f);
            return n;
        }

        /// <summary>Pose sentada no trono, com a respiracao mexendo tronco e bracos.</summary>
        private static void ThroneSitPose(Npc n, float t, float h)
        {
            CharacterModel m = n.model;
            // NPCs without a model are skipped rather than throwing.
            if (m == null) return;
            // Breath swings ±2 at about 0.25 Hz. The torso tilts half that, and the arms move in
            // opposite directions between -37° and -33°.
            float breath = Mathf.Sin(t * 1.6f) * 2f;
            // h lifts the hips to the throne seat height passed from the spot. The legs are
            // rotated nearly 90° forward to sit.
            m.hips.localPosition = new Vector3(0f, h, 0f);
            m.legL.localRotation = Quaternion.Euler(-88f, 0f, -4f);
            m.legR.localRotation = Quaternion.Euler(-88f, 0f, 4f);
            m.torso.localRotation = Quaternion.Euler(-3f + breath * 0.5f, 0f, 0f);
            m.armL.localRotation = Quaternion.Euler(-35f - breath, 0f, -8f);
            m.armR.localRotation = Quaternion.Euler(-35f + breath, 0f, 8f);
        }

        private void BuildElfTown()
        {
            // Nothing is built outside realm 0 or when the generator placed no elf spots. elfRoot
            // then stays null, and UpdateElfTown returns at once.
            if (gen == null || gen.realm != 0 || gen.elfSpots.Count == 0) return;
            // A fixed seed means every build draws the same sequence for looks, seated occupants
            // and walker starts.
            erng = new System.Random(5150);
            elfRoot = new GameObject("CidadeElfica").transform; elfRoot.SetParent(root, false);
            // fonte central, fontes menores das pracas e laguinhos
            FountainFx.Build(elfRoot, gen.elfFountain);
            foreach (Vector3 fp in gen.elfPlazaFountains)
                FountainFx.BuildSmall(elfRoot, fp);
            foreach (Vector4 pond in gen.elfPonds)
            {
                WaterFx lake = WaterFx.Create(elfRoot, new Vector3(pond.x, pond.y, pond.z), "LaguinhoElfico");
                lake.Surface(pond.w, 0f, new Color(0.05f, 0.3f, 0.45f, 0.6f), new Color(0.45f, 0.85f, 1f, 0.35f), 0f);
                // The ambient effect radius is 70% of the pond radius held in w.
                lake.Ambient(pond.w * 0.7f, new Color(0.7f, 0.95f, 1f, 0.5f), 5);
            }
            // luzes pontuais sem sombra: duas na arvore e as internas perto do conselho ou dentro da taverna
            void PointLight(Vector3 s, Color ac, float range, float inten)
            {
                GameObject lo = new GameObject("LuzElfica"); lo.transform.SetParent(elfRoot, false);
                lo.transform.position = s;
                Light l = lo.AddComponent<Light>(); l.type = LightType.Point; l.color = ac;
                l.range = range; l.intensity = inten; l.shadows = LightShadows.None;
            }
            // Two lights hang below the tree top, a wide one 6 units down and a tighter one 26
            // units down.
            PointLight(gen.elfTreeTop + Vector3.down * 6f, new Color(0.6f,0.95f,1f), 60f, 2.2f);
            PointLight(gen.elfTreeTop + Vector3.down * 26f, C("9fe8ff"), 34f, 1.6f);
            foreach (Vector3 lp in gen.elfIndoorLights)
                if ((lp - gen.elfCouncilCenter).sqrMagnitude < 1600f || gen.elfTavernArea.Contains(new Vector2(lp.x, lp.z)))
                    PointLight(lp, C("ffe2b0"), 26f, 1.6f);
            // elfTavern is set before the spot loop because seat occupancy and both tavern NPC
            // callbacks read it.
            if (gen.hasElfTavern)
                elfTavern = new TavernInfo { name = "Taverna da Folha de Lua", area = gen.elfTavernArea,
                    firePos = gen.elfTavernFire, normalCam = true };
            var benches = new List<Seat>();
            foreach (ElfSpot s in gen.elfSpots)
            {
                switch (s.kind)
                {
                    case 0: // andarilho
                        Citizen w = SpawnElfCitizen(s.pos, s.yaw, false, false, ElfLines);
                        // A single node whose only edge leads back to node 0 keeps this citizen
                        // moving around one point.
                        w.nodes = new List<Vector3> { s.pos };
                        w.edges = new[] { new List<int> { 0 } };
                        w.cur = 0;
                        break;
                    case 1: // assento
                        // A null label falls back to the default sit prompt.
                        Seat seat = new Seat { pos = s.pos, yaw = s.yaw, height = s.height, label = s.label ?? "Sentar" };
                        bool inTav = elfTavern != null && elfTavern.area.Contains(new Vector2(s.pos.x, s.pos.z));
                        // Tavern seats start occupied 45% of the time and others 16%. Seated
                        // tavern citizens become drinkers 70% of the time and use the patron
                        // lines.
                        double sent = inTav ? 0.45 : 0.16;
                        if (erng.NextDouble() < sent)
                        {   // ja sentado
                            // A seat taken at build time goes into benches too, but its
                            // interaction stays unavailable while taken is true.
                            seat.taken = true;
                            SpawnElfCitizen(s.pos, s.yaw, true, inTav && erng.NextDouble() < 0.7, inTav ? ElfPatronLines : ElfLines)
                                .sitHeight = s.height;
                        }
                        seats.Add(seat); benches.Add(seat); break;
                    case 2: // Ilwen, a taverneira
                        Npc ilw = ElfNpc("Ilwen, a Taverneira", "Comida e bebida", s, ElfNpcLook(erng, 1),
                                         () => OpenTavernDialog(elfTavern));
                        ilw.fixedFacing = true;
                        // This adjusts the most recently added interactable, which this code takes
                        // to be Ilwen's, and widens her reach to 4.2 so she can be used across the
                        // counter.
                        interactables[interactables.Count - 1].radius = 4.2f;
                        break;
                    case 3: // bardo
                        Npc bardo = ElfNpc("Bardo Faelar", "Música", s, ElfNpcLook(erng, 0),
                                           () => OpenBardDialog(elfTavern));
                        // The harp is attached to the left hand, so it follows the hand's
                        // animation.
                        bardo.bard = true;
                        // arpa no colo
                        VoxelFactory.Cube(bardo.model.handL, new Vector3(0.15f, -0.2f, 0.25f), new Vector3(0.35f, 0.5f, 0.12f),
                                          C("e2c690"), false, false, true, "v");
                        break;
                    case 4: // o Lorde, sentado no trono
                        // The height is copied into a local so the pose lambda keeps this spot's
                        // value.
                        float lh = s.height;
                        CharacterLook conLook = ElfNpcLook(erng, 0);
                        // The overrides after ElfNpcLook keep the Lord's look fixed. The draw
                        // still advances erng, so the rest of the sequence is unchanged.
                        conLook.hairStyle = 64; conLook.hairO = C("e8edf5");
                        conLook.outfitStyle = 27; conLook.outfitO = C("2a3560"); conLook.accentO = C("e2b65a");
                        conLook.accessory = 33;
                        Npc conde = ElfNpc("Lorde Aelindor", "Senhor de Lumenrael", s, conLook, OpenElfLordDialog);
                        conde.fixedFacing = true;
                        // The custom callback re-applies the throne pose every time it runs, with
                        // the time and the captured seat height.
                        conde.custom = (cn, t) => ThroneSitPose(cn, t, lh);
                        break;
                    case 5: // anciao do Conselho, sentado
                        SpawnElfCitizen(s.pos, s.yaw, true, false, ElfCouncilLines).sitHeight = s.height;
                        break;
                    default: // servicos
                        // Every kind other than 0–5 is handed to ElfServiceSpot, whose own data
                        // decides which service is created.
                        ElfServiceSpot(s);
                        break;
                }
            }
            foreach (Seat seat in benches)   // assentos livres viram interacao de sentar
                interactables.Add(new Interactable { pos = seat.pos, radius = 1.4f, prompt = seat.label,
                    use = () => SitDown(seat), available = () => !seat.taken && player != null && !player.sitting
                        && Mathf.Abs(player.transform.position.y - seat.pos.y) < 2.2f });
            // andarilhos nos circuitos fechados das pracas
            foreach (List<Vector3> loop in gen.elfWalks)
            {
                var edges = new List<int>[loop.Count];
                // Each loop node links to its next and previous neighbours with wrap-around. In a
                // loop of 5, node 0 links to 1 and 4, and node 4 links to 0 and 3.
                for (int i = 0; i < loop.Count; i++) edges[i] = new List<int> { (i + 1) % loop.Count, (i + loop.Count - 1) % loop.Count };
                // Loops with 12 or more nodes get 4 walkers and shorter ones get 2. A start node
                // is drawn for each, so two walkers can start on the same node.
                int ws = loop.Count >= 12 ? 4 : 2;
                for (int w = 0; w < ws; w++)
                {
                    int start = erng.Next(loop.Count);
                    Citizen c = SpawnElfCitizen(loop[start], 0f, false, false, ElfLines);
                    // All walkers on a loop share the same node list and edge array.
                    c.nodes = loop; c.edges = edges; c.cur = start;
                }
            }
            // BuildElfGlow runs while the root is still active, then the whole town is hidden
            // until the player first comes near.
            BuildElfGlow();
            // comeca desligada: UpdateElfTown liga quando o jogador se aproxima
            elfRoot.gameObject.SetActive(false);
        }

        /// <summary>Liga a cidade quando perto, troca a musica na taverna e solta particulas de luz
        /// perto da arvore.</summary>
        private void UpdateElfTown(Vector3 pp)
        {
            // This also covers worlds where BuildElfTown returned early.
            if (elfRoot == null) return;
            // Distance is checked on XZ only, against 1150² so no square root is needed. The sky
            // and dungeon force the town off.
            bool near = !inSky && !inDungeon && (new Vector2(pp.x, pp.z) - WorldGen.CityElfica).sqrMagnitude < 1150f * 1150f;
            // SetActive runs only when the state changes.
            if (elfRoot.gameObject.activeSelf != near) elfRoot.gameObject.SetActive(near);
            // The tavern counts only inside its XZ area and within 4 units of the fire's height,
            // so floors above or below it do not switch the music.
            bool inTav = near && elfTavern != null && elfTavern.area.Contains(new Vector2(pp.x, pp.z)) && Mathf.Abs(pp.y - gen.elfTavernFire.y) < 4f;
            // Music and banner fire once on entering, because curTavern is set to elfTavern.
            // Leaving clears it only if this tavern was the current one, so another tavern's state
            // is left alone.
            if (inTav && curTavern != elfTavern)
            {
                curTavern = elfTavern;
                Sfx.PlayMusic(Music.Tavern);
                Fx.Banner(elfTavern.name.ToUpperInvariant(), "sente-se, peça algo à Ilwen e aproveite a música", Gui.Accent, 2.2f);
            }
            else if (!inTav && curTavern == elfTavern && curTavern != null)
            {
                curTavern = null;
                RefreshMusic();
            }
            // Far away, glow and motes are skipped. The tavern exit above still runs, so music is
            // restored even after moving out of range.
            if (!near) return;
            UpdateElfGlow(pp);
            Vector3 c = gen.elfTreeTop;
            if ((new Vector2(pp.x - c.x, pp.z - c.z)).sqrMagnitude < 140f * 140f)
            {
                // The timer counts down with frame time and resets to 0.05 s, which gives at most
                // about 20 falling motes a second within 140 units of the tree on XZ.
                elfMoteT -= Time.deltaTime;
                if (elfMoteT <= 0f)
                {
                    elfMoteT = 0.05f;
                    // These random motes are created under a NetSync.Local scope, which the using
                    // block ends after the spawns.
                    using (NetSync.Scope _alt = NetSync.Local())
                    {
                        // Motes start up to 16 units around the tree top on XZ and 6 below to 2
                        // above it, and drift mostly downward.
                        Vector2 o = UnityEngine.Random.insideUnitCircle * 16f;
                        Fx.Mote(c + new Vector3(o.x, UnityEngine.Random.Range(-6f, 2f), o.y),
                                new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), -UnityEngine.Random.Range(0.4f, 1f), UnityEngine.Random.Range(-0.3f, 0.3f)),
                                C("9fe8ff"), new Color(0.5f, 0.85f, 1f, 0f), 0.14f, 7f, 0.02f);
                        // About 30% of ticks also release a rising drop of light within 8 units,
                        // placed at the fountain's height and the tree's XZ.
                        if (UnityEngine.Random.value < 0.3f)
                        {
                            // gotas de luz subindo da fonte
                            Vector2 q = UnityEngine.Random.insideUnitCircle * 8f;
                            Fx.Mote(new Vector3(c.x + q.x, gen.elfFountain.y + 0.5f, c.z + q.y),
                                    Vector3.up * UnityEngine.Random.Range(0.4f, 0.9f), C("7fe6ff"),
                                    new Color(0.4f, 0.9f, 1f, 0f), 0.1f, 4f, -0.05f);
                        }
                    }
                }
            }
        }

        /// <summary>Dialogo do Lorde: historia da Arvore Ancestral e a bencao de regeneracao.</summary>
        private void OpenElfLordDialog()
        {
            Dialog d = new Dialog { title = "Lorde Aelindor", color = C("") };
            d.text = "Seja bem-vindo a Lumenrael, a cidade dos Lumerianos nas montanhas.\n" +
                     "Nossos ancestrais ergueram estes salões ao redor de Sylvaren, a Árvore Ancestral, cuja luz azul guarda o vale há mais eras do que qualquer um consegue contar.";
            d.Add("Contar sobre a Árvore Ancestral", () => {
                Dialog ag = new Dialog { title = "Sylvaren, a Árvore Ancestral", color = C("") };
                ag.text = "Dizem que a primeira semente caiu de uma estrela. A Árvore bebe da água das cachoeiras e devolve luz: enquanto ela brilhar, nenhuma sombra entra em Lumenrael. Os elfos vêm aqui para pensar, pedir conselho e descansar.";
                ag.Add("Voltar", OpenElfLordDialog);
                ag.Add("Fechar", Close);
                dialog = ag;
            });
            d.Add("Pedir a bênção da Árvore", () => {
                // The blessing is a 600-second Regen buff with value 0.12. It is applied before
                // Close, and nothing here limits how often it can be asked for.
                AddBuff(BuffKind.Regen, 600f, "Bênção da Árvore Ancestral", 0.12f);
                Sfx.Play(Snd.Heal, 0.8f, 1.1f, 0.06f);
                if (player != null)
                {
                    using (NetSync.Scope _fx = NetSync.Local())
                        Fx.Burst(player.transform.position + Vector3.up, C("7fe6ff"), 24, 5f, 0.1f, 0.5f, 3f, 0.6f, null);
                }
                Close();
            });
            d.Add("Fechar", Close);
            dialog = d;
        }

        /// <summary>Nota S em dificuldade 2 ou mais no karaoke da o emote solo.</summary>
        private void CheckKaraokeEmote(string grade, int diff)
        {
            // Only grade "S" at difficulty 2 or above grants the emote. GrantEmote ignores
            // repeats, so later S grades change nothing.
            if (grade == "S" && diff >= 2) GrantEmote(Emotes.SoloId, true);
        }

        #endregion

        #region Emotes — banners de emote novo, barra e roda de emotes

        // ----- EMOTES — posse, barra de atalhos, tocar/parar, efeitos e conquistas -----
        bool EmoteOwned(int id) { return id >= 0 && id < Emotes.All.Length && (WorldNet.IsGM || Emotes.Starter(id) || Save.emotes != null && Save.emotes.Contains(id)); }
        /// <summary>
        /// Lists owned ids in ascending id order.
        /// </summary>
        List<int> OwnedEmotes() { var l = new List<int>(); for (int i=0;i<Emotes.All.Length;i++) if (EmoteOwned(i)) l.Add(i); return l; }
        /// <summary>
        /// A missing or short bar is reset to 0–3 first. The key is clamped to 0–3, and an unowned
        /// stored id falls back to the key's own index, so slot 2 holding a locked emote shows
        /// emote 2.
        /// </summary>
        int EmoteBar(int k) { if (Save.emoteBar == null || Save.emoteBar.Length < 4) Save.emoteBar = new int[]{0,1,2,3}; int v = Save.emoteBar[Mathf.Clamp(k,0,3)]; return EmoteOwned(v) ? v : k; }
        /// <summary>
        /// Unowned ids are refused without a change. Every accepted change saves at once.
        /// </summary>
        void SetEmoteBar(int k, int id) { if (!EmoteOwned(id)) return; if (Save.emoteBar == null || Save.emoteBar.Length < 4) Save.emoteBar = new int[]{0,1,2,3}; Save.emoteBar[Mathf.Clamp(k,0,3)] = id; WorldSave.Save(); Sfx.Play(Snd.Click, 0.5f, 1.3f); }
        void StartEmote(int i)
        {
            // The one-argument form always shares, so the ownership check applies.
            StartEmote(i, true);
        }
        void StartEmote(int i, bool share)
        {
            // Dead, busy or consuming players, and any out-of-range id, are refused before the
            // table is indexed.
            if (player == null || !player.IsAlive || player.Busy || consuming || i < 0 || i >= Emotes.All.Length) return;
            if (onBoat || Riding || player.mounted || player.swimming || player.flying) return;
            // With share false, ownership is skipped, so unowned emotes can play as long as
            // nothing is broadcast.
            if (!EmoteOwned(i) && share) return;
            EmoteDef ed = Emotes.All[i];
            // Picking the looping emote that is already running (dur ≤ 0) toggles it off instead
            // of restarting it.
            if (emote == i && ed.dur <= 0f) { StopEmote(); return; }
            // Full-body emotes make the player stand first. The others can play seated.
            if (ed.fullBody && player.sitting) StandUp(false);
            // Clearing playerBubble drops the current speech bubble when the emote starts.
            emote = i; emoteTime = 0f; playerBubble = null;
            player.PlayEmote(i);
            EmoteStartSound(i, 1f);
            // Only shared starts are broadcast, as packet 67 with tag byte 1 and the id. StopEmote
            // sends tag 2 alone.
            if (share && WorldNet.Online && WorldNet.I != null) WorldNet.I.SendBroadcast(Pack(67, w => { w.Write((byte)1); w.Write((byte)i); }));
        }
        void StopEmote()
        {
            // A second stop does nothing, and nothing more is broadcast.
            if (emote < 0) return;
            emote = -1;
            if (player != null) player.StopEmoteAnim();
            if (player != null) player.ClearPose();
            if (WorldNet.Online && WorldNet.I != null) WorldNet.I.SendBroadcast(Pack(67, w => w.Write((byte)2)));
        }
        void UpdateEmote(float dt)
        {
            // andar cancela o emote do jogador
            if (player != null && emote >= 0) { emoteTime += dt; bool cancel = InputUtil.WASD().sqrMagnitude > 0.04f && !InputLocked;
                // a animacao terminou ou foi trocada: so limpa o estado
                if (player.emoteId != emote) emote = -1;
                else if (cancel || player.Busy || !player.IsAlive || consuming) StopEmote(); }
            // efeito do emote no jogador e nos jogadores remotos a ate 45m
            if (player != null)
            {
                EmoteFx(player, dt);
                // Remote players' effects run only within 45 units, compared as squared distance.
                foreach (Fighter f in fighters) if (f != null && f.remotePlayer && f.emoteId >= 0 && (f.transform.position - player.transform.position).sqrMagnitude < 45f * 45f) EmoteFx(f, dt);
            }
            // conquistas (emote da coroa no nivel 50 e acessorios epicos), checadas de 2s em 2s
            {
                // Unscaled time keeps the 2-second check going while the game's time scale is
                // changed.
                if (Time.unscaledTime > emoteUnlockCheckT)
                {
                    emoteUnlockCheckT = Time.unscaledTime + 2f;
                    // Level 50 or above grants the crown emote. Repeats are ignored by GrantEmote.
                    if (Save != null && Save.level >= 50) GrantEmote(Emotes.CrownId, true);
                    // CheckEarned returns an index into EpicGear.All or a negative value when
                    // nothing is earned. A banner and chat line follow each non-negative result.
                    int ep = EpicGear.CheckEarned();
                    if (ep >= 0)
                    {
                        EpicDef ed = EpicGear.All[ep];
                        Fx.Banner("ACESSÓRIO ÉPICO!", ed.name, EpicGear.EpicColor, 3.5f);
                        AddChat("Sistema", "Você conquistou " + ed.name + "! Use na Boutique da Aurora (aba Épicos).", EpicGear.EpicColor);
                        Sfx.Play(Snd.Victory, 0.5f, 1.1f);
                    }
                }
            }
        }
        void GrantEmote(int id, bool banner)
        {
            if (Save.emotes == null) Save.emotes = new List<int>();
            // Invalid or already owned ids return before saving, so repeated grants neither show a
            // banner nor write the save.
            if (id < 0 || id >= Emotes.All.Length || Save.emotes.Contains(id)) return;   // ja tinha: silencio
            Save.emotes.Add(id);
            int[] slots = WheelSlots(); bool already = false; foreach (int v in slots) if (v == id) already = true;
            // If the new id is not already on the wheel, it replaces the first slot that holds an
            // unowned id. With none free the wheel is left as it is.
            if (!already) { for (int k = 0; k < slots.Length; k++) if (!EmoteOwned(slots[k])) { slots[k] = id; break; } }
            // The save is written before the banner, so a silent grant with banner false is also
            // stored.
            WorldSave.Save();
            if (!banner) return;
            EmoteDef ed = Emotes.All[id];
            Fx.Banner("NOVO EMOTE!", ed.name + "  •  " + Emotes.RarityName(ed.rarity), Emotes.RarityColor(ed.rarity), 3.2f);
            AddChat("Sistema", "Você conquistou o emote " + ed.name + "! Coloque nas teclas F5-F8 pela roda de emotes (L).", Emotes.RarityColor(ed.rarity));
            Sfx.Play(Snd.Victory, 0.5f, 1.2f);
        }


        #endregion

    }
}
