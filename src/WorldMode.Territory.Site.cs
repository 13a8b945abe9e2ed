/*
 * Builds and runs the settlement of a guild-held territory: voxel models for the contract board,
 * the warehouse, the material stall and four craft stations placed on a ring around the territory
 * core. The warehouse model returns a pivot, and TerrShowCrates clears and refills a site's crate
 * root from a crate count. TerrCityStation returns the ground point where a hired NPC stands.
 * Talking to one of them branches on its type index into the smith, the crafting bench, an inn
 * meal or the home UI. Empire projects are meshed from box lists and given animated pieces. They
 * are bought through a network message, or offline by charging the local save, and then put into
 * placement mode through the shared bp* fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // Territórios dominados: o assentamento (quadro, armazém, barraca, estações dos ofícios),
    // as falas dos contratados, o hold de fincar o estandarte e a vitrine dos projetos do império.
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// Fallback colour for dialogs when the territory is missing or has no owner, and the
        /// colour of territory stock toasts.
        /// </summary>
        static readonly Color HomeGold = new Color(1f, 0.8f, 0.36f);

        // ---- fincar o estandarte (hold local de 10 s) ----
        float terrPlantT, terrPlantHurt;
        Vector3 terrPlantPos;
        float terrNpcCheckT;

        // ---- contratados ----
        const string ArchitectName = "Teodoro Altamuro";
        const string ArchitectRole = "Arquiteto Imperial";
        /// <summary>
        /// Two name pools of sixteen entries each.
        /// </summary>
        static readonly string[] TerrNpcNamesM = { "Aldo", "Bento", "Caio", "Davi", "Elias", "Fábio", "Gaspar", "Heitor", "Ivo", "Jonas", "Lauro", "Mateus", "Nuno", "Otávio", "Rui", "Tobias" };
        static readonly string[] TerrNpcNamesF = { "Alice", "Bia", "Clara", "Dora", "Elisa", "Flora", "Greta", "Helena", "Iara", "Júlia", "Lia", "Marta", "Nina", "Olga", "Rosa", "Teresa" };
        // na ordem de TerritoryNpcRules (guarda, trabalhador, comerciante, construtor, ferreiro, artesão, taverneiro, mercador)
        static readonly string[] TerrNpcRole =
        {
            "Guarda do Império", "Trabalhador do Império", "Comerciante de Materiais", "Construtor do Império",
            "Ferreiro do Império", "Artesão do Império", "Taverneiro do Império", "Mercador do Império",
        };
        /// <summary>
        /// Indexed by the NPC type in the same order as TerrNpcRole, with exactly three lines per
        /// type. TerrCityTalk draws the line with Random.Range(0, 3), whose upper bound is
        /// exclusive. A fourth line would never be picked, and a row with fewer than three lines
        /// could throw.
        /// </summary>
        static readonly string[][] TerrNpcLines =
        {
            new[] { "Ninguém passa pelo Núcleo sem a gente ver.", "A guilda manda, a gente guarda.", "Se vier guerra, estamos prontos." },
            new[] { "As jazidas daqui rendem bem. O armazém enche sozinho.", "Mais um caixote pro Armazém do Império!", "Picareta afiada, dia produtivo." },
            new[] { "Blocos, sementes e ração: tudo aqui na barraca.", "Preço de amigo pra quem é da guilda.", "Chegou material fresco hoje." },
            new[] { "Com a gente na obra, os projetos saem mais baratos.", "Cada bloco no seu lugar.", "Me mostre a planta e eu levanto a parede." },
            new[] { "A forja do império não apaga.", "Traga minério que eu bato o metal.", "Picareta e machado também passam por aqui." },
            new[] { "Móveis, blocos e enfeites: é só pedir na bancada.", "Madeira boa faz peça boa.", "Cada detalhe conta." },
            new[] { "Sente-se, a sopa está quente.", "Uma refeição e os elixires voltam a encher.", "A taverna é o coração do assentamento." },
            new[] { "Compro a colheita e os produtos dos bichos.", "Sementes novas chegaram.", "Ração boa, bicho feliz." },
        };

        // ---- projetos do império (vitrine) ----
        float impYaw;
        int impPrevSig;
        Vector2 impScroll, impScroll2;

        // ---- modelos do assentamento (frente em +z) ----
        void TerrBoardModel(Transform t, Color a, Color b)
        {
            // Two dark posts at x ±1.1 hold a 2.2 × 1.3 panel. The cap in colour a and the stripe
            // in colour b sit slightly toward +z, so the front faces +z.
            Color wood = C("7a5534"), dark = C("4a3220"), paper = C("efe6cf");
            foreach (float sx in new[] { -1.1f, 1.1f })
                VoxelFactory.Cube(t, new Vector3(sx, 1.1f, 0f), new Vector3(0.16f, 2.2f, 0.16f), dark, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 1.45f, 0f), new Vector3(2.2f, 1.3f, 0.1f), wood, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 2.25f, 0f), new Vector3(2.6f, 0.16f, 0.5f), a, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 2.16f, 0.06f), new Vector3(2.4f, 0.08f, 0.04f), b, false, false, true, "v");
            // Five notes spaced 0.4 apart, from x -0.8 to 0.8. The height alternates through i % 2
            // between 1.3 (i = 0, 2, 4) and 1.6 (i = 1, 3).
            for (int i = 0; i < 5; i++)
                VoxelFactory.Cube(t, new Vector3(-0.8f + i * 0.4f, 1.3f + (i % 2) * 0.3f, 0.06f), new Vector3(0.3f, 0.38f, 0.02f), paper, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 1.95f, 0.07f), new Vector3(0.26f, 0.26f, 0.02f), a, true, false, false, "v");
        }

        // galpão aberto na frente; devolve o ponto onde os caixotes empilham
        Transform TerrStoreModel(Transform t, Color a, Color b)
        {
            // The roof is colour a moved 20% toward black, so it tracks the guild colour but reads
            // darker.
            Color wood = C("8a6040"), dark = C("4a3220"), roof = Color.Lerp(a, Color.black, 0.2f);
            VoxelFactory.Cube(t, new Vector3(0f, 0.06f, 0f), new Vector3(4.4f, 0.12f, 3.4f), dark, false, false, true, "v");
            // Only the back wall (z -1.6) and the two side walls (x ±2.1) are built, which leaves
            // the +z side open.
            VoxelFactory.Cube(t, new Vector3(0f, 1.3f, -1.6f), new Vector3(4.4f, 2.6f, 0.2f), wood, false, false, true, "v");
            foreach (float sx in new[] { -2.1f, 2.1f })
                VoxelFactory.Cube(t, new Vector3(sx, 1.3f, 0f), new Vector3(0.2f, 2.6f, 3.4f), wood, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 2.75f, 0f), new Vector3(4.8f, 0.3f, 3.9f), roof, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 2.95f, 0f), new Vector3(3.6f, 0.2f, 3f), roof, false, false, true, "v");
            // Trim strip in colour b along the front edge of the roof (z 1.75).
            VoxelFactory.Cube(t, new Vector3(0f, 2.45f, 1.75f), new Vector3(4.6f, 0.24f, 0.06f), b, false, false, true, "v");
            // The returned pivot sits on top of the floor slab (slab centre 0.06 plus half its
            // 0.12 height) and is pushed 0.4 toward the back wall.
            return VoxelFactory.Pivot(t, new Vector3(0f, 0.12f, -0.4f), "Caixotes");
        }

        // pilha de caixotes do armazém (até 8 à vista)
        void TerrShowCrates(TerrNpcSite s, int crates)
        {
            // With no site or no crate root, nothing is built and crateShown keeps its old value.
            if (s == null || s.crateRoot == null) return;
            // Every old crate is destroyed before rebuilding, so repeated calls replace the pile
            // instead of stacking on it.
            for (int i = s.crateRoot.childCount - 1; i >= 0; i--) Destroy(s.crateRoot.GetChild(i).gameObject);
            // Only 0 to 8 crates are shown: a negative count shows none, and 12 shows 8.
            int n = Mathf.Clamp(crates, 0, 8);
            Color wood = C("b0864e"), band = C("5a3e24");
            for (int i = 0; i < n; i++)
            {
                // Two layers of four, with k picking the corner. For i = 5: layer 1 and k 1 give x
                // 0.75 + 0.2 = 0.95, y 1.35, z -0.5. Each upper crate is shifted 0.2 in x.
                int layer = i / 4, k = i % 4;
                var p = new Vector3((k % 2 == 0 ? -0.75f : 0.75f) + layer * 0.2f, layer * 0.9f + 0.45f, (k < 2 ? -0.5f : 0.5f));
                VoxelFactory.Cube(s.crateRoot, p, new Vector3(0.86f, 0.86f, 0.86f), wood, false, false, true, "v");
                // The band is a thin, slightly wider slab at the crate's centre, so it shows as a
                // strap around the middle.
                VoxelFactory.Cube(s.crateRoot, p, new Vector3(0.9f, 0.12f, 0.9f), band, false, false, true, "v");
            }
            // Stores the clamped count, not the requested one.
            s.crateShown = n;
        }

        // barraca de materiais: balcão com toldo listrado nas cores da guilda
        void TerrStallModel(Transform t, Color a, Color b)
        {
            Color wood = C("8a6040"), dark = C("4a3220");
            // The counter stands at z 0.6, toward the +z front.
            VoxelFactory.Cube(t, new Vector3(0f, 0.5f, 0.6f), new Vector3(2.6f, 1f, 0.7f), wood, false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 1.03f, 0.6f), new Vector3(2.7f, 0.06f, 0.8f), dark, false, false, true, "v");
            // Four posts, at x ±1.3 and z -0.6 and 1, hold up the awning.
            foreach (float sx in new[] { -1.3f, 1.3f })
                foreach (float sz in new[] { -0.6f, 1f })
                    VoxelFactory.Cube(t, new Vector3(sx, 1.2f, sz), new Vector3(0.12f, 2.4f, 0.12f), dark, false, false, true, "v");
            // Six stripes 0.5 wide, centred from x -1.25 to 1.25, alternating colour a on even
            // indices and colour b on odd ones.
            for (int i = 0; i < 6; i++)
                VoxelFactory.Cube(t, new Vector3(-1.25f + i * 0.5f, 2.45f, 0.2f), new Vector3(0.5f, 0.12f, 2f), i % 2 == 0 ? a : b, false, false, true, "v");
            // Three goods boxes sit on the counter top.
            VoxelFactory.Cube(t, new Vector3(-0.7f, 1.2f, 0.6f), new Vector3(0.4f, 0.3f, 0.4f), C("9a9488"), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0f, 1.18f, 0.6f), new Vector3(0.4f, 0.26f, 0.4f), C("6fae52"), false, false, true, "v");
            VoxelFactory.Cube(t, new Vector3(0.7f, 1.16f, 0.6f), new Vector3(0.4f, 0.22f, 0.4f), C("d8c07e"), false, false, true, "v");
        }

        // estação de um ofício de guilda (4 forja, 5 bancada, 6 taverna, 7 mercado) na roda da praça;
        // devolve onde o contratado fica, de frente para a estação
        Vector3 TerrCityStation(TerrNpcSite s, int ty, float home, Func<Vector3, Quaternion> facing)
        {
            // Each craft gets its own angle offset from home, in radians. The forge (4) is at home
            // + 1.2, the bench at + 2.15, the tavern at + 3.1 and the market at + 4.05. TerrAvoid
            // then adjusts that angle against the plaza angle of the territory.
            float ang = TerrAvoid(home + 1.2f + (ty - 4) * 0.95f, TerrPlazaAngle(s.terr));
            // The station sits on a circle of radius 19 around the core, snapped to the ground
            // height.
            Vector3 at = TerrGround(s.core.x + Mathf.Cos(ang) * 19f, s.core.z + Mathf.Sin(ang) * 19f);
            // The name index is clamped to 0 to 7, so an out-of-range type still gets a name here.
            var tr = new GameObject("Oficio_" + TerritoryNpcRules.Names[Mathf.Clamp(ty, 0, 7)]).transform;
            tr.SetParent(s.root.transform, false);
            // The caller decides the orientation through facing, evaluated at the station's
            // position.
            tr.position = at; tr.rotation = facing(at);
            Color wood = C("8a6040"), dark = C("4a3220"), iron = C("4a4a4a");
            switch (ty)
            {
                case 4:   // forja: bigorna e fornalha acesa
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.35f, 0f), new Vector3(0.5f, 0.7f, 0.4f), dark, false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.8f, 0f), new Vector3(0.9f, 0.25f, 0.4f), iron, false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(-1.4f, 0.7f, -0.4f), new Vector3(1.1f, 1.4f, 1.1f), C("6a5a50"), false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(-1.4f, 0.8f, 0.17f), new Vector3(0.6f, 0.4f, 0.02f), C("ff7a2a"), true, false, false, "v");
                    break;
                case 5:   // bancada de criação
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.9f, 0f), new Vector3(2f, 0.12f, 0.9f), wood, false, false, true, "v");
                    foreach (float sx in new[] { -0.9f, 0.9f })
                        VoxelFactory.Cube(tr, new Vector3(sx, 0.42f, 0f), new Vector3(0.12f, 0.84f, 0.8f), dark, false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(0.5f, 1.06f, 0f), new Vector3(0.5f, 0.2f, 0.3f), C("b0864e"), false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(-0.5f, 1.0f, 0.1f), new Vector3(0.08f, 0.08f, 0.5f), iron, false, false, true, "v");
                    break;
                case 6:   // taverna: mesa, barril e canecas
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.75f, 0f), new Vector3(1.4f, 0.1f, 1f), wood, false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.35f, 0f), new Vector3(0.2f, 0.7f, 0.2f), dark, false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(-1.2f, 0.5f, -0.3f), new Vector3(0.8f, 1f, 0.8f), C("9a6a3a"), false, false, true, "v");
                    foreach (float mx in new[] { -0.35f, 0.35f })
                        VoxelFactory.Cube(tr, new Vector3(mx, 0.9f, 0.1f), new Vector3(0.16f, 0.2f, 0.16f), C("e8d8a8"), false, false, true, "v");
                    break;
                // Any type other than 4, 5 or 6 falls here, so type 7 and unexpected values all
                // get the market.
                default:  // mercado: caixotes de sementes e sacos de ração
                    VoxelFactory.Cube(tr, new Vector3(0f, 0.4f, 0f), new Vector3(1.8f, 0.8f, 0.7f), wood, false, false, true, "v");
                    for (int i = 0; i < 3; i++)
                        VoxelFactory.Cube(tr, new Vector3(-0.6f + i * 0.6f, 0.88f, 0f), new Vector3(0.5f, 0.18f, 0.5f), HomeFarm.Colors[(i * 3) % 8], false, false, true, "v");
                    VoxelFactory.Cube(tr, new Vector3(1.3f, 0.35f, -0.2f), new Vector3(0.5f, 0.7f, 0.4f), C("d8c07e"), false, false, true, "v");
                    break;
            }
            // The NPC stands 1.3 units opposite the station's forward vector. The point is then
            // snapped to the ground again, because the terrain height there can differ from the
            // station's.
            Vector3 front = tr.rotation * Vector3.forward;
            Vector3 stand = at - front * 1.3f;
            return TerrGround(stand.x, stand.z);
        }

        // ---- conversas e janelas do assentamento ----
        void OpenTerrBoard(int id, int tab)
        {
            // The tab is set after the contracts window opens, so it is the value that remains
            // whatever the opener assigned.
            OpenTerrContracts(id);
            homeUiTab = tab;
        }

        void OpenArchitect(int id) => ImpArchitectTalk(id);

        /// <summary>
        /// A fresh TerritoryHub is made on every call, carrying the owner, the territory id and its
        /// core position.
        /// </summary>
        void OpenTerrCrates(int id) => new TerritoryHub { owner = this, tid = id, c = WorldTerritories.CorePos(id) }.OpenWarehouse();

        // os contratados de guilda atendem como nas cidades
        void TerrCityTalk(int id, TerrNpcActor a)
        {
            Territory t = WorldTerritories.Get(id);
            Color col = t != null && t.owner != null ? t.owner.ColorA : HomeGold;
            string title = a.npc.npcName + "  -  " + a.npc.role;
            // The type is clamped to the rows of TerrNpcLines, so an out-of-range type speaks the
            // nearest row's lines.
            string line = TerrNpcLines[Mathf.Clamp(a.type, 0, TerrNpcLines.Length - 1)][UnityEngine.Random.Range(0, 3)];
            switch (a.type)
            {
                // The smith dialog gets the name, colour and line and builds its own window, so
                // title is not used in this branch.
                case 4: OpenSvcSmith(a.npc.npcName, col, line); return;
                case 5:
                {
                    var d = new Dialog { title = title, color = col, text = line };
                    // Close runs before OpenBench, so the current dialog is cleared before the
                    // bench opens.
                    d.Add("Usar a bancada de criação", () => { Close(); OpenBench(null); });
                    d.Add("Até mais", Close).F();
                    dialog = d;
                    return;
                }
                case 6:
                {
                    var d = new Dialog { title = title, color = col, text = line + "\nRefeição: cura e enche os elixires por " + InnMealPrice + " Ygras." };
                    d.Add("Pedir uma refeição (" + InnMealPrice + ")", () =>
                    {
                        Close();
                        // Gold is checked when the button is clicked, not when the dialog was
                        // built. If it is short, nothing is charged.
                        if (Save.gold < InnMealPrice) { Toast("Ygras insuficientes", "a refeição custa " + InnMealPrice, C(Gui.Red)); return; }
                        Save.gold -= InnMealPrice;
                        // Without a player, the meal is still charged and the elixirs refilled,
                        // but no health is restored.
                        if (player != null) player.hp = player.maxHp;
                        // Elixirs are set to 4 outright, not added to, and their timer restarts
                        // from zero.
                        elixir = 4; elixirT = 0f;
                        WorldSave.Save();
                        Sfx.Play(Snd.Heal, 0.7f, 1f);
                        Toast("Refeição quentinha", "vida cheia e elixires recarregados", col);
                    });
                    d.Add("Até mais", Close).F();
                    dialog = d;
                    return;
                }
                // Every other type (0 to 3 and 7) opens the home UI with the arguments 5 and 1.
                default: OpenHomeUi(5, 1); return;
            }
        }

        // a colheita de um lote de território vai para o estoque do território da guilda dona
        bool DepositToTerritory(int terr, int s, int amt)
        {
            // Returns false without sending when offline, with no network instance, with a
            // non-positive amount, or when the player's guild does not own the territory. True
            // only means the message was sent: the toast appears before any server reply.
            if (!WorldNet.Online || WorldNet.I == null || amt <= 0 || !MyGuildOwns(terr)) return false;
            // Message 140 carries byte 1, the territory as an int, byte 0, the item id cast to
            // short, and the amount as an int.
            WorldNet.I.SendSocial(140, w => { w.Write((byte)1); w.Write(terr); w.Write((byte)0); w.Write((short)s); w.Write(amt); });
            Toast("Estoque do território", "+" + amt + " " + HomeFarm.PName(s), HomeGold);
            return true;
        }

        // ---- projetos do império ----
        // malha das caixas do projeto sob `parent` (coordenadas locais); as malhas novas vão para `keep`
        void ImpMesh(Transform parent, ImpB b, bool collide, List<Mesh> keep)
        {
            // Nothing is built for an empty box list or before gen exists.
            if (b.boxes.Count == 0 || gen == null) return;
            GameObject go = WorldGen.BuildBoxMesh(parent, "Projeto", b.boxes, gen.LitMat, gen.GlowMat, collide, true);
            var mf = go.GetComponent<MeshFilter>();
            // Both the render mesh and the collider mesh are collected into keep when it is not
            // null.
            if (mf != null && mf.sharedMesh != null) keep?.Add(mf.sharedMesh);
            var mc = go.GetComponent<MeshCollider>();
            if (mc != null && mc.sharedMesh != null) keep?.Add(mc.sharedMesh);
        }

        // peças animadas do projeto: 0 brasão (textura da guilda), 1 chama, 2 cristal, 3 anel de runas, 4 farol
        void ImpSpawnDyn(Transform parent, ImpB b, Texture2D tex)
        {
            foreach (ImpDyn d in b.dyn)
            {
                // Each dynamic piece gets its own pivot at d.p, named after its type number.
                Transform p = VoxelFactory.Pivot(parent, d.p, "Dyn" + d.t);
                switch (d.t)
                {
                    case ImpDyn.Emblem:
                        p.localRotation = Quaternion.Euler(0f, d.b, 0f);
                        // Without a guild texture, the emblem is a flat d.a × d.a square in d.col.
                        if (tex == null) { VoxelFactory.Cube(p, Vector3.zero, new Vector3(d.a, d.a, 0.06f), d.col, false, false, true, "v"); break; }
                        // Materials are cached per texture, and a cached null entry is rebuilt on
                        // the next call.
                        if (!impEmblemMats.TryGetValue(tex, out Material m) || m == null)
                        {
                            Shader sh = Shader.Find("Sprites/Default");
                            // If the Sprites/Default shader is not found, null is cached and the
                            // quad keeps its default material.
                            m = sh != null ? new Material(sh) { mainTexture = tex, hideFlags = HideFlags.HideAndDontSave } : null;
                            impEmblemMats[tex] = m;
                        }
                        var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
                        // The quad's collider is removed, so the emblem adds nothing to
                        // collisions.
                        var qc = q.GetComponent<Collider>(); if (qc != null) Destroy(qc);
                        q.transform.SetParent(p, false);
                        q.transform.localScale = new Vector3(d.a, d.a, 1f);
                        var mr = q.GetComponent<MeshRenderer>();
                        if (m != null) mr.sharedMaterial = m;
                        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        break;
                    case ImpDyn.Fire:
                    {
                        var lt = p.gameObject.AddComponent<Light>();
                        // The light range scales with size but never drops below half: a = 2 gives
                        // 12, and a = 0.2 gives 3.
                        lt.type = LightType.Point; lt.color = C("ff9a40"); lt.range = 6f * Mathf.Max(0.5f, d.a); lt.intensity = 1.4f; lt.shadows = LightShadows.None;
                        var fl = VoxelFactory.Cube(p, Vector3.zero, Vector3.one * 0.35f * d.a, C("ffc04a"), true, false, false, "v");
                        // The flame spins 140°/s around y and bobs by an amount proportional to
                        // its size.
                        var sp = fl.AddComponent<Spinner>(); sp.speed = new Vector3(0f, 140f, 0f); sp.bobAmount = 0.08f * d.a; sp.bobSpeed = 6f;
                        break;
                    }
                    case ImpDyn.Crystal:
                        CrystalFx.Create(p, p.position, d.a, d.col, (int)d.b, true);
                        break;
                    case ImpDyn.Ring:
                    {
                        p.localRotation = Quaternion.Euler(d.b, 0f, 0f);
                        var spin = VoxelFactory.Pivot(p, Vector3.zero, "Giro");
                        // At least three runes are always placed. With n = 8 and a radius of 2,
                        // they are 45° apart on a circle of radius 2.
                        int n = Mathf.Max(3, d.n);
                        for (int i = 0; i < n; i++)
                        {
                            float a = i * Mathf.PI * 2f / n;
                            VoxelFactory.Cube(spin, new Vector3(Mathf.Cos(a) * d.a, 0f, Mathf.Sin(a) * d.a), Vector3.one * 0.32f, d.col, true, false, false, "v");
                        }
                        // The spin is around the local y of the pivot tilted by d.b, so a tilted
                        // ring turns in its own plane at d.c degrees per second.
                        spin.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, d.c, 0f);
                        break;
                    }
                    case ImpDyn.Lighthouse:
                    {
                        var lt = p.gameObject.AddComponent<Light>();
                        lt.type = LightType.Point; lt.color = C("ffe2a0"); lt.range = d.a; lt.intensity = 2f; lt.shadows = LightShadows.None;
                        var beam = VoxelFactory.Pivot(p, Vector3.zero, "Facho");
                        // The beam is centred 2.2 units ahead and is 4 long, so it starts just
                        // outside the pivot. At 40°/s it sweeps a full turn in 9 s.
                        VoxelFactory.Cube(beam, new Vector3(0f, 0f, 2.2f), new Vector3(0.5f, 0.5f, 4f), C("fff0c0"), true, false, false, "v");
                        beam.gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 40f, 0f);
                        break;
                    }
                }
            }
        }

        // compra do projeto: o servidor guarda no inventário da guilda; offline fica neste computador
        void ImpBuy(int kind)
        {
            EmpireBp.Def d = EmpireBp.Get(kind);
            // Ignored for an unknown kind, or while an earlier purchase is still pending
            // (impBuyPending ≥ 0).
            if (d == null || impBuyPending >= 0) return;
            if (!ImpCanManage(out string why)) { Toast("Projetos do Império", why, C(Gui.Red)); return; }
            string req = ImpReqWhy(d, kind);
            if (req != null) { Toast("Projetos do Império", req, C(Gui.Red)); return; }
            // A GM skips the materials check. Offline, a GM is still charged, but the clamps stop
            // any value from going negative.
            if (!WorldNet.IsGM && !Crafting.Has(Save, d.mats, d.gold)) { Toast("Projetos do Império", "faltam Ygras ou materiais", C(Gui.Red)); return; }
            if (!WorldNet.Online || WorldNet.I == null)
            {
                Save.gold = Mathf.Max(0, Save.gold - d.gold);
                // d.mats holds (material, amount) pairs. A trailing odd entry is skipped by the k
                // + 1 bound.
                for (int k = 0; k + 1 < d.mats.Length; k += 2)
                    Save.mats[d.mats[k]] = Mathf.Max(0, Save.mats[d.mats[k]] - d.mats[k + 1]);
                // A kind not yet in the inventory starts from 0, so its first purchase stores 1.
                impInv.TryGetValue(kind, out int have); impInv[kind] = have + 1;
                ImpSaveLocal(); WorldSave.Save();
                Sfx.Play(Snd.Coin, 0.8f, 0.9f);
                Fx.Banner("PROJETO COMPRADO!", d.name + " foi para o inventário de projetos", Gui.Accent, RuneTrigger);
                return;
            }
            // Marking the purchase pending before sending blocks any further purchase until the
            // mark is reset.
            impBuyPending = kind;
            // A negative result from ImpMyTerritory is sent as territory 0.
            int id = Mathf.Max(0, ImpMyTerritory());
            // The kind is sent as one byte offset by 100, so kind 105 goes out as 5.
            WorldNet.I.SendSocial(136, w => { w.Write(id); w.Write((byte)(kind - 100)); w.Write((byte)0); });
            Sfx.Play(Snd.Click, 0.5f, 1.1f);
        }

        // põe o projeto na mão: clique para erguer (moveId ≠ 0 muda de lugar uma obra já erguida)
        void StartImpPlacement(int kind, int moveId)
        {
            // An unknown kind does not enter placement.
            if (EmpireBp.Get(kind) == null) return;
            if (!ImpCanManage(out string why)) { Toast("Projetos do Império", why, C(Gui.Red)); return; }
            // bpOk starts false, so nothing can be placed until a position has been validated.
            bpPlacing = true; bpKind = kind; bpMoveId = moveId; bpOk = false; bpWhy = "";
            // A far-off last position and rotation -1 ensure the first cursor position and
            // rotation never match the stored ones.
            bpLast = new Vector2(99999f, 99999f); bpLastRot = -1;
            // The home UI and any dialog are closed, so the click goes to placement.
            homeUi = 0; dialog = null;
            Sfx.Play(Snd.Click, 0.6f, 1.1f);
            Toast(moveId != 0 ? "Mudar de lugar" : "Erguer no território", "clique onde quer erguer  •  Q/E gira  •  botão direito ou Esc cancela", Gui.Accent);
        }
    }
}
