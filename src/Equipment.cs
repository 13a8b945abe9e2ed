/*
 * Builds the back-slot voxel pieces for equipment, animates capes and wings, and adds
 * element-driven effects to a weapon socket. EquipVisuals.BackY chooses a shape from the item's
 * visual number and stacks coloured cubes under the back anchor. It attaches CapeCloth to the cape
 * pivot, and WingFlap (plus a Spinner in one wing case) to each wing pivot. Those components then
 * rotate their own transform every frame relative to a rest rotation they capture. WeaponFx.Attach
 * clears any earlier effect on a socket, measures the weapon's meshes in socket space to find its
 * long axis and can add rune glyphs; its Update then emits orbiting motes, element motes and a tip
 * trail inside NetSync.Local scopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Netcode;

namespace SelvaNex
{
    // === VISUAIS DE EQUIPAMENTO ===
    public static partial class EquipVisuals
    {
        /// <summary>
        /// Catalogue entry pairing a display name with the minimum level stored for it; the model
        /// tables below are built from these.
        /// </summary>
        public struct Model
        {
            public string name;
            public int minLevel;
            public Model(string n, int l) { name = n; minLevel = l; }
        }
        public static readonly string[] ArcSetNames = { "do Aprendiz", "do Arcanista", "do Feiticeiro Rúnico", "do Arquimago", "do Astromante", "do Sábio Alvo" };
        
        /// <summary>
        /// Adds the back-slot geometry for it under g, with back as the depth of the wearer's back,
        /// mt tinting the main colour and tr giving the trim. The branch depends only on it.visual:
        /// 11 and 12 have their own shapes, 14 to 16 build a pair of wings, and every other value,
        /// including 13 and anything above 16, falls to the banner pole.
        /// </summary>
        private static void BackY(CharacterModel m, Transform g, Item it, Color mt, Color tr, float back)
        {
            // Detail level of the item; only the banner branch reads it, adding stripes at 2 or
            // more.
            int det = Detail(it);
            if (it.visual == 11)
            {
                // Quiver body tilted 20 degrees about Z; the pieces below are its children, so
                // their positions and sizes are in its scaled local space, which is why the rim
                // uses 1.05 to stand just past the body's sides.
                var qv = C(g, new Vector3(0.1f, 0.34f, back - 0.08f), new Vector3(0.16f, 0.5f, 0.16f), Leather, false);
                qv.transform.localRotation = Quaternion.Euler(0, 0, -20);
                C(qv.transform, new Vector3(0, -0.3f, 0), new Vector3(1.05f, 0.12f, 1.05f), tr, false);
                // Four arrows at x = -0.25, -0.08, 0.09 and 0.26 in quiver space; the fletching
                // alternates white for even k and trim pushed 30% toward red for odd k.
                for (int k = 0; k < 4; k++)
                {
                    C(qv.transform, new Vector3(-0.25f + k * 0.17f, 0.62f, 0), new Vector3(0.12f, 0.3f, 0.12f), VoxelFactory.Hex("c8a070"), false);
                    C(qv.transform, new Vector3(-0.25f + k * 0.17f, 0.8f, 0), new Vector3(0.22f, 0.12f, 0.1f), (k & 1) == 0 ? Color.white : Color.Lerp(tr, Color.red, 0.3f), false);
                }
            }
            else if (it.visual == 12)
            {
                var p = VoxelFactory.Pivot(g, new Vector3(0, 0.56f, back), "cape"); p.localRotation = Quaternion.Euler(8, 0, 0);
                // Capa escalonada pendurada num nó pivô; o balanço em voo fica a cargo de CapeCloth.
                Color cv = Color.Lerp(VoxelFactory.Hex("3a5a8a"), mt, 0.25f);
                // 6 rows by 5 columns of tiles: odd rows shift 0.07 sideways for a brick pattern,
                // and odd columns sit 0.01 further back so overlapping tiles do not share a plane.
                // The bottom row (row 5) takes the trim colour, and tiles where v + row is
                // divisible by 3 are toned by 0.2; row 2 with v 1 gives 3, so that tile is toned.
                for (int row = 0; row < 6; row++)
                {
                    for (int v = 0; v < 5; v++)
                    {
                        var seg = new Vector3(-0.28f + v * 0.14f + (row & 1) * 0.07f, -0.08f - row * 0.14f, (v & 1) * -0.01f);
                        C(p, seg, new Vector3(0.14f, 0.2f, 0.04f),
                            row == 5 ? tr : (v + row) % 3 == 0 ? Tone(cv, 0.2f) : cv, false);
                    }
                }
                // CapeCloth rotates this pivot, so the whole tile grid swings as one; the shoulder
                // bar added next goes on g and stays fixed.
                p.gameObject.AddComponent<CapeCloth>();
                C(g, new Vector3(0, 0.58f, back + 0.02f), new Vector3(0.66f, 0.08f, 0.08f), tr, false);
            }
            else if (it.visual < 14 || it.visual > 16)
            {
                // Banner branch: a dark pole, a flag panel blended 25% toward mt, an emblem square
                // 0.015 further along -z than the flag, and a cap at the top of the pole.
                C(g, new Vector3(0.12f, 0.5f, back - 0.1f), new Vector3(0.05f, 1.4f, 0.05f), VoxelFactory.Hex("5a3a22"), false);
                var band = Color.Lerp(VoxelFactory.Hex("b82a2a"), mt, 0.25f);
                C(g, new Vector3(0.32f, 1.0f, back - 0.1f), new Vector3(0.4f, 0.36f, 0.02f), band, false);
                C(g, new Vector3(0.32f, 1.0f, back - 0.115f), new Vector3(0.14f, 0.14f, 0.01f), tr, false);
                C(g, new Vector3(0.12f, 1.22f, back - 0.1f), new Vector3(0.1f, 0.06f, 0.1f), tr, false);
                // faixas extras na bandeira — só no modelo detalhado
                if (det >= 2) for (int k = 0; k < 3; k++)
                        C(g, new Vector3(0.18f + k * 0.13f, 0.8f, back - 0.1f), new Vector3(0.07f, 0.06f, 0.02f), Tone(band, -0.25f), false);
            }
            else
            {
                // Asas: 14 mecânicas (com engrenagem girando), 15 de gelo e 16 infernais.
                int kind = it.visual;
                // Palette by kind: 15 uses the ice colours, a kind equal to MythicLegs gets a grey
                // blended toward mt with a gold accent and no glow, and anything else uses the
                // infernal colours; gl carries the glow flag into the feather tips.
                Color wa = kind == 15 ? IceB : kind == MythicLegs ? Color.Lerp(VoxelFactory.Hex("8a8478"), mt, 0.3f) : InfA;
                Color wg = kind == 15 ? IceA : kind == MythicLegs ? VoxelFactory.Hex("c8a04a") : InfGlow;
                bool gl = kind != MythicLegs;
                foreach (float side in new float[] { -1f, 1f })
                {
                    // One pivot per side, mirrored by side = -1 or 1 and angled so the wing fans
                    // out; WingFlap later swings it around this rotation.
                    var wingT = VoxelFactory.Pivot(g, new Vector3(side * 0.12f, 0.48f, back), "wing");
                    wingT.localRotation = Quaternion.Euler(0, side * -20, side * -16);
                    for (int u = 0; u < 5; u++)
                    {
                        // Feathers shorten and climb outward: u = 0 is 0.62 tall at x 0.18 with
                        // its top at y 0.2, and u = 4 is 0.34 tall at x 0.9 with its top at 0.48.
                        // The y centre is the top minus half the height, and each tip cube sits
                        // 0.03 below its feather's lower end.
                        float bh = 0.62f - u * 0.07f; var wt = new Vector3(side * (0.18f + u * 0.18f), 0.2f + u * 0.07f - bh / 2f, -0.04f);
                        C(wingT, wt, new Vector3(0.12f, bh, 0.04f), u % 2 == 0 ? wa : Tone(wa, 0.12f), false).transform.localRotation = Quaternion.Euler(0, 0, side * (kind == MythicLegs ? 0 : 6));
                        C(wingT, new Vector3(side * (0.18f + u * 0.18f), wt.y - bh / 2f - 0.03f, -0.04f), new Vector3(0.08f, 0.08f, 0.045f), wg, gl);
                    }
                    // Upper spar across the feathers; it glows only when gl holds and kind also
                    // equals ArcLegs0.
                    C(wingT, new Vector3(side * 0.48f, 0.36f, -0.04f), new Vector3(0.86f, 0.07f, 0.06f), wg, gl && kind == ArcLegs0);
                    // Only when kind equals MythicLegs: a square turned 45 degrees at the wing
                    // root, turned by Spinner.
                    if (kind == MythicLegs) { var sp = C(wingT, new Vector3(side * 0.06f, 0.36f, -0.06f), new Vector3(0.16f, 0.16f, 0.05f), wg, false); sp.transform.localRotation = Quaternion.Euler(0, 0, 45); sp.AddComponent<Spinner>(); }
                    wingT.gameObject.AddComponent<WingFlap>().side = side;
                }
            }
        }
        /// <summary>
        /// Three groups of five set-name suffixes.
        /// </summary>
        public static readonly string[][] LeaSetNames =
        {
            new[]{"do Rastreador","do Patrulheiro","do Caçador de Feras","do Arqueiro Rei","do Arqueiro Estelar"},
            new[]{"do Ladrão de Túmulos","do Sicário","da Lâmina Sombria","do Ceifador de Ossos","do Eclipse"},
            new[]{"do Gatuno","do Ladino","da Sombra Veloz","do Mestre das Sombras","da Lua Oculta"},
        };
        private static readonly float[] Sd = MythicKit.Sides;
        /// <summary>
        /// Head models; several entries in this and the following tables share a minLevel of 999.
        /// </summary>
        public static readonly Model[] Heads = {
            new Model("Elmo de Ferro",1), new Model("Elmo com Chifres",8), new Model("Capuz",1), new Model("Tiara",5),
            new Model("Coroa",999), new Model("Auréola Celestial",999), new Model("Elmo do Dragão do Trovão",999),
            new Model("Chapéu de Aventureiro",1), new Model("Elmo de Cavaleiro",12), new Model("Máscara Kitsune",18),
            new Model("Elmo Alado",24), new Model("Elmo de Gladiador",30), new Model("Faixa de Guerreiro",1), new Model("Kabuto do Shogun",28),
            new Model("Coroa de Chifres Sombrios",38), new Model("Chapéu de Bruxo",4), new Model("Capacete de Mineiro",1), new Model("Elmo Viking",14),
            new Model("Capuz de Assassino",16), new Model("Diadema de Cristal",22), new Model("Elmo do Leão",34), new Model("Coroa de Gelo Eterno",36),
            new Model("Elmo Infernal",45), new Model("Elmo do Sangue Eterno",999), new Model("Elmo da Escuridão Abissal",999),
            new Model("Chapéu de Abas Largas",999), new Model("Chapéu Torto",999), new Model("Chapéu Alto",999), new Model("Capuz",999), new Model("Capuz de Ossos",999), new Model("Máscara",999),
            new Model("Elmo do Cavaleiro Corvo",999), new Model("Capuz do Corvo Sombrio",999), new Model("Máscara do Doutor Corvo",999), new Model("Kabuto do Xogum Carmesim",999), new Model("Jingasa do Rōnin Errante",999)
        };
        public static readonly Model[] Chests = {
            new Model("Colete de Couro",1), new Model("Armadura de Placas",10), new Model("Manto Arcano",6), new Model("Armadura Samurai",20),
            new Model("Armadura Celestial",999), new Model("Couraça do Dragão do Trovão",999),
            new Model("Gibão Acolchoado",1), new Model("Cota de Malha",8), new Model("Armadura de Escamas",16),
            new Model("Couraça de Cavaleiro",24), new Model("Armadura Rúnica",32), new Model("Armadura do Guardião Ancestral",42),
            new Model("Túnica de Viajante",1), new Model("Couraça de Bronze",5), new Model("Peitoral de Pele de Urso",12), new Model("Traje Ninja",15), new Model("Robe de Sacerdote",18),
            new Model("Armadura de Gelo Eterno",36), new Model("Armadura Infernal",45),
            new Model("Couraça do Sangue Eterno",999), new Model("Couraça da Escuridão Abissal",999),
            new Model("Manto de Gola Alta",999), new Model("Manto Joalheiro",999), new Model("Robe de Mangas Largas",999),
            new Model("Gibão",999), new Model("Couraça de Ossos",999), new Model("Colete de Correias",999),
            new Model("Couraça do Cavaleiro Corvo",999), new Model("Gibão do Corvo Sombrio",999), new Model("Sobretudo do Doutor Corvo",999), new Model("Dō do Xogum Carmesim",999), new Model("Dō de Couro do Rōnin Errante",999)
        };
        public static readonly Model[] LegsM = {
            new Model("Grevas de Couro",1), new Model("Grevas de Placas",10), new Model("Calças de Seda",6),
            new Model("Grevas Celestiais",999), new Model("Grevas do Dragão do Trovão",999),
            new Model("Botas de Viagem",1), new Model("Grevas de Malha",12), new Model("Grevas de Escamas",20), new Model("Grevas Rúnicas",32),
            new Model("Calças de Pano",1), new Model("Grevas de Bronze",5), new Model("Botas de Pele",14),
            new Model("Grevas de Gelo Eterno",36), new Model("Grevas Infernais",45),
            new Model("Grevas do Sangue Eterno",999), new Model("Grevas da Escuridão Abissal",999),
            new Model("Calças Bufantes",999), new Model("Saias Arcanas",999), new Model("Calças de Couro",999), new Model("Grevas de Ossos",999),
            new Model("Calças de Correias",999), new Model("Grevas do Cavaleiro Corvo",999), new Model("Calças do Corvo Sombrio",999), new Model("Botas do Doutor Corvo",999), new Model("Kusazuri do Xogum Carmesim",999), new Model("Hakama do Rōnin Errante",999)
        };
        /// <summary>
        /// BackY does not read this table; it chooses shapes from it.visual alone.
        /// </summary>
        public static readonly Model[] Backs = {
            new Model("Capa",1), new Model("Capa Rasgada",8), new Model("Asas de Dragão",30),
            new Model("Asas Celestiais",999), new Model("Asas de Raijorn",999),
            new Model("Mochila de Aventureiro",1), new Model("Manto com Capuz",10), new Model("Capa Real",22),
            new Model("Asas de Fada",26), new Model("Asas de Morcego",34), new Model("Asas de Fênix",40),
            new Model("Aljava",3), new Model("Capa de Penas",16), new Model("Estandarte de Guerra",20), new Model("Asas Mecânicas",28),
            new Model("Asas de Gelo Eterno",36), new Model("Asas Infernais",45),
            new Model("Capa do Sangue Eterno",999), new Model("Manto da Escuridão Abissal",999),
            new Model("Capa Longa Rasgada",999), new Model("Manto do Sábio",999), new Model("Aljava",999),
            new Model("Cachecol Longo",999), new Model("Meia-capa",999), new Model("Capa de Penas do Cavaleiro Corvo",999), new Model("Mantelete do Corvo Sombrio",999), new Model("Asas Dobradas do Doutor Corvo",999), new Model("Sashimono do Xogum Carmesim",999), new Model("Mino do Rōnin Errante",999)
        };
        /// <summary>
        /// Fixed colours for the ice, infernal and bronze looks; BackY's wing branch reads IceA,
        /// IceB, InfA and InfGlow.
        /// </summary>
        private static readonly Color IceA = VoxelFactory.Hex("bfefff");
        private static readonly Color IceB = VoxelFactory.Hex("7ac8f0");
        private static readonly Color IceGlow = VoxelFactory.Hex("8af0ff");
        private static readonly Color InfA = VoxelFactory.Hex("2a1418");
        private static readonly Color InfB = VoxelFactory.Hex("5a1a1a");
        private static readonly Color InfGlow = VoxelFactory.Hex("ff6a2a");
        private static readonly Color Bronze = VoxelFactory.Hex("b8804a");
        private static readonly Color BronzeD = VoxelFactory.Hex("7a5030");
        private static readonly int[] HeadFams = {0,2,5,3,4,3,1,5,1,0,0,1,3,2,2,5,0,2,5,3,1,4,1};
        private static readonly int[] ChestFams = {0,1,3,2,1,2,0,2,2,3,3,1,0,1,0,0,3,2,1};
        private static readonly int[] LegFams = {0,1,0,1,2,0,2,2,1,0,1,0,2,1};
        private static readonly Dictionary<string, MythicSets.Pal> gpals = new Dictionary<string, MythicSets.Pal>();
        private static readonly string[] GDyes = { "8a1e2a", "24407a", "2a5a34", "4a2a5a", "1f5a5a", "4a3424" };
        private static readonly string[][] GTrims = { new[] { "5a5450", "8a6a44", "6e747c" }, new[] { "c8d0dc", "b8804a", "9aa4b4" }, new[] { "e0b84a", "c8d0dc", "c8866a" }, new[] { "f0c040", "ffe08a", "e8a860" }, new[] { "f2d68a", "fff1c0", "e8c870" } };
        public static bool GradedArmor = true;
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct HelmCoverCapture { public List<Bounds> boxes; }
    }
    public class CapeCloth : MonoBehaviour
    {
        // Repouso: cai frouxa alinhada às costas. Voo (owner.flying): abre num meio-círculo atrás da personagem.
        // Sem física.
        private Fighter owner;
        /// <summary>
        /// Rotation of the pivot on the first update; every pose is this rotation times an extra X
        /// tilt, so at rest the pivot returns exactly to it.
        /// </summary>
        private Quaternion baseRot;
        private float t, fly;
        private bool init;
        private void Update()
        {
            // Setup on the first Update: finds the owning Fighter up the hierarchy, stores the
            // rest rotation and picks a random phase of 0 to 10 seconds so several capes do not
            // wave in step.
            if (!init) { init = true; owner = GetComponentInParent<Fighter>(); baseRot = transform.localRotation; t = UnityEngine.Random.value * 10f; }
            float dt = Time.deltaTime;
            // When no Fighter is found, this counts as not flying, so the cape stays at rest.
            bool fl = owner != null && owner.flying;
            // fly eases toward 1 while flying and toward 0 otherwise at 2.5 per second, so a full
            // open or close takes 0.4 s.
            fly = Mathf.MoveTowards(fly, fl ? 1f : 0f, dt * 2.5f);
            // Once fully closed, the cape snaps to rest and t stops advancing.
            if (fly <= 0.001f) { transform.localRotation = baseRot; return; }
            t += dt;
            float angle = 58f + Mathf.Sin(t * 13f) * 10f + Mathf.Sin(t * 7.3f) * 5f; // meio-círculo atrás, com ondulação
            // The tilt ranges from 43 to 73 degrees (58 ± 10 ± 5) and is scaled by fly, so at fly
            // 0.5 a sample of 58 degrees opens only to 29.
            transform.localRotation = baseRot * Quaternion.Euler(angle * fly, 0, 0);
        }
    }
    // Batida lenta das asas em torno do eixo vertical, espelhada pelo lado.
    public class WingFlap : MonoBehaviour
    {
        /// <summary>
        /// Set by BackY to -1 or 1 so the left and right wings swing in opposite directions.
        /// </summary>
        public float side = 1f;
        private Quaternion baseRot;
        private float t;
        /// <summary>
        /// Captures the rest pose once and picks a random phase of up to 5 seconds so wings on
        /// different wearers do not beat together.
        /// </summary>
        private void Start() { baseRot = transform.localRotation; t = UnityEngine.Random.value * 5f; }
        private void Update()
        {
            t += Time.deltaTime;
            // Yaw swings ±14 degrees around the rest pose with a period of about 2.6 s (2π / 2.4).
            transform.localRotation = baseRot * Quaternion.Euler(0, Mathf.Sin(t * 2.4f) * 14f * side, 0);
        }
    }
    // FX de arma por elemento: runas nos dois lados da lâmina, partículas em órbita ao redor da arma
    // e rasto de energia na ponta quando ela se move rápido.
    public class WeaponFx : MonoBehaviour
    {
        /// <summary>
        /// Only the first three elements are drawn as glyphs or sampled for motes.
        /// </summary>
        public Element[] elements = new Element[0];
        public Rarity rarity;
        // multiplicador de intensidade (1 normal, maior quando reforçado): ritmo e tamanho das runas e partículas.
        public float boost = 1f;
        // bounds em espaço local do socket, preenchidos no Attach
        public Vector3 boundsMin = new Vector3(-0.05f, -0.05f, 0f), boundsMax = new Vector3(0.05f, 0.05f, 1f);
        /// <summary>
        /// ax is the index of the length axis (0 x, 1 y, 2 z), and p1, p2 are the other two in
        /// cyclic order; the defaults match the default bounds, which run along z.
        /// </summary>
        private int ax = 2, p1, p2 = 1;
        private readonly List<Transform> glyphs = new List<Transform>();
        private Transform glyphRoot;
        private float phase, emit, trailT, elemT;
        private Vector3 lastTip;
        private bool hasTip;

        /// <summary>
        /// Removes any prior WeaponFx, its WeaponGlow child and its RuneGlyphs node. Then, if els
        /// holds at least one element, it adds a new component, measures the weapon and builds
        /// glyphs; with null or empty els it just clears the socket and returns null. A boost below
        /// 1 is raised to 1.
        /// </summary>
        public static WeaponFx Attach(Transform socket, Rarity r, Element[] els, int weaponType, float boost = 1f)
        {
            if (socket == null) return null;
            var old = socket.GetComponent<WeaponFx>();
            if (old != null) Destroy(old);
            var oldG = socket.Find("WeaponGlow");
            if (oldG != null) Destroy(oldG.gameObject);
            var oldRg = socket.Find("RuneGlyphs"); // runas de um FX anterior
            // Destroy only takes effect at the end of the frame, so the old node is detached at
            // once to take it out of the socket's hierarchy before the new effect builds its own
            // RuneGlyphs.
            if (oldRg != null) { oldRg.SetParent(null, false); Destroy(oldRg.gameObject); }
            if (els == null || els.Length == 0) return null;
            var fx = socket.gameObject.AddComponent<WeaponFx>();
            fx.rarity = r; fx.elements = els; fx.boost = Mathf.Max(1f, boost);
            // eixo de comprimento pela forma dos blocos da arma
            Vector3 mn = Vector3.one * 999f, mx = Vector3.one * -999f; bool any = false;
            // Each MeshRenderer under the socket, inactive ones included, is treated as a unit
            // cube: its eight ±0.5 corners are carried into socket space and folded into mn and
            // mx.
            foreach (var mr in socket.GetComponentsInChildren<MeshRenderer>(true))
            {
                var tr = mr.transform;
                // ignora as próprias runas
                if (tr.parent != null && tr.parent.name == "Glyph") continue;
                // ignora materiais de fila transparente/brilho
                var em = mr.sharedMaterial;
                // Queue 2450 is Unity's AlphaTest queue, so alpha-tested and later materials are
                // left out of the bounds.
                if (em != null && em.renderQueue >= 2450) continue;
                if (mr.GetComponent<FaceCamera>() != null) continue; // brilho voltado à câmera é decorativo
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    Vector3 lc = socket.InverseTransformPoint(tr.TransformPoint(c));
                    mn = Vector3.Min(mn, lc); mx = Vector3.Max(mx, lc); any = true;
                }
            }
            // With no qualifying renderer the default bounds stay: 0.1 across and 1 long along z.
            if (any) { fx.boundsMin = mn; fx.boundsMax = mx; }
            Vector3 ext = fx.boundsMax - fx.boundsMin;
            // The longest extent wins, with ties going to x, then y. An extent of (0.1, 0.08, 0.9)
            // gives ax 2, p1 0, p2 1; an extent of (0.6, 0.6, 0.2) gives ax 0.
            fx.ax = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            fx.p1 = (fx.ax + 1) % 3; fx.p2 = (fx.ax + 2) % 3;
            // Glyphs are skipped when the weapon type's stance id is 18; Update still emits motes.
            if (Jobs.StanceId(weaponType) != 18) fx.BuildGlyphs(socket);
            return fx;
        }
        // Runas encostadas nos dois lados da lâmina, distribuídas ao longo do eixo de comprimento;
        // cada runa é uma barra, uma trava e um entalhe que varia com o elemento.
        private void BuildGlyphs(Transform socket)
        {
            // All glyphs hang under one RuneGlyphs node so Attach and OnDestroy can each remove
            // them with one call; each glyph pivot is named Glyph, the name the bounds scan in
            // Attach skips.
            glyphRoot = VoxelFactory.Pivot(socket, Vector3.zero, "RuneGlyphs");
            int cnt = Mathf.Min(elements.Length, 3);
            Vector3 cen = (boundsMin + boundsMax) * 0.5f, half = (boundsMax - boundsMin) * 0.5f;
            // Glyph size is 5% of the blade length, clamped to 0.02–0.045 and raised 40% when
            // boosted: a 0.6 long blade gives 0.03, and a 1.2 long one clamps to 0.045, or 0.063
            // with boost.
            float gs = Mathf.Clamp(half[ax] * 2f * 0.05f, 0.02f, 0.045f) * (boost > 1f ? 1.4f : 1f);
            for (int k = 0; k < cnt; k++)
            {
                Color ec = Elements.Color(elements[k]);
                // One element sits at the middle; otherwise glyphs spread from 30% to 70% of the
                // length: 0.3 and 0.7 for two elements, and 0.3, 0.5 and 0.7 for three.
                float frac = cnt == 1 ? 0.5f : 0.3f + 0.4f * k / (cnt - 1);
                foreach (float s in new float[] { -1f, 1f })
                {
                    Vector3 p = cen; p[ax] = Mathf.Lerp(boundsMin[ax], boundsMax[ax], frac);
                    // Pushed 0.007 past the surface on both p1 faces, so each element gets two
                    // glyphs.
                    p[p1] = cen[p1] + s * (half[p1] + 0.007f);
                    var g = VoxelFactory.Pivot(glyphRoot, p, "Glyph");
                    Vector3 bar = Vector3.one * 0.006f; bar[ax] = gs * 2.2f; bar[p2] = gs * 0.45f;
                    Vector3 prong = Vector3.one * 0.0095f; prong[ax] = gs * 0.45f; prong[p2] = gs * 1.6f;
                    VoxelFactory.Cube(g, Vector3.zero, bar, ec, true, false, true, "v");
                    VoxelFactory.Cube(g, Vector3.zero, prong, Color.Lerp(ec, Color.white, 0.35f), true, false, true, "v");
                    // The notch is offset along the blade by 0.6, 0.85 or 1.1 times gs depending
                    // on the element's value mod 3, and sideways by 0.55 gs, so elements with
                    // different remainders look different.
                    Vector3 notch = Vector3.zero; notch[ax] = gs * (0.6f + ((int)elements[k] % 3) * 0.25f); notch[p2] = gs * 0.55f;
                    Vector3 ns = Vector3.one * 0.0078f; ns[ax] = gs * 0.4f; ns[p2] = gs * 0.4f;
                    VoxelFactory.Cube(g, notch, ns, ec, true, false, true, "v");
                    glyphs.Add(g);
                }
            }
        }
        private void OnDestroy()
        {
            // as runas vivem num nó próprio; some junto com o componente
            if (glyphRoot != null) Destroy(glyphRoot.gameObject);
        }
        private void Update()
        {
            if (elements == null || elements.Length == 0) return;
            float dt = Time.deltaTime;
            // A zero dt returns early, which also keeps the speed division below from dividing by
            // zero.
            if (dt <= 0f) return;
            elemT -= dt;
            if (elemT <= 0f)
            {
                // Element motes come every 0.16 / boost seconds, at a random point 20% to 100% of
                // the way from boundsMin to boundsMax along the length axis, from a random one of
                // the first three elements.
                elemT = 0.16f / boost;
                var c = (boundsMin + boundsMax) * 0.5f;
                c[ax] = Mathf.Lerp(boundsMin[ax], boundsMax[ax], UnityEngine.Random.Range(0.2f, 1f));
                using var __ns = NetSync.Local();
                ElementMote(elements[UnityEngine.Random.Range(0, Mathf.Min(elements.Length, 3))], transform.TransformPoint(c), boost);
            }
            phase += dt * 2.2f;
            Vector3 cen = (boundsMin + boundsMax) * 0.5f, half = (boundsMax - boundsMin) * 0.5f;
            int cnt = Mathf.Min(elements.Length, 3);
            // partículas em órbita ao redor da arma
            emit -= dt;
            if (emit <= 0f)
            {
                // Orbit emission runs every 0.08 / sqrt(boost) s, so boost 4 halves the interval
                // to 0.04; the radius clears the widest cross-section by 0.1 * boost.
                emit = 0.08f / Mathf.Sqrt(boost);
                float r = Mathf.Max(half[p1], half[p2]) + 0.1f * boost; // fora da lâmina
                using var __ns0 = NetSync.Local(); // partículas de arma são cosméticas, só locais
                for (int k = 0; k < cnt; k++)
                {
                    // Motes are spaced evenly around the blade, 2π / cnt apart, and all turn with
                    // phase at 2.2 rad/s, while each bobs along the length by up to 75% of the
                    // half length with its own offset.
                    float a = phase + k * Mathf.PI * 2f / cnt;
                    Vector3 p = cen;
                    p[p1] += Mathf.Cos(a) * r; p[p2] += Mathf.Sin(a) * r;
                    p[ax] += Mathf.Sin(phase * 0.45f + k * 2.1f) * half[ax] * 0.75f;
                    var ec = Elements.Color(elements[k]);
                    Fx.Mote(transform.TransformPoint(p), Vector3.zero, Color.Lerp(ec, Color.white, 0.45f), new Color(ec.r, ec.g, ec.b, 0f), 0.03f * boost, 0.5f, 0f);
                }
            }
            // ponta da arma: a extremidade mais distante do socket no eixo de comprimento
            Vector3 tip = cen; tip[ax] = Mathf.Abs(boundsMax[ax]) >= Mathf.Abs(boundsMin[ax]) ? boundsMax[ax] : boundsMin[ax];
            // The tip is the end of the length axis farther from the socket origin; comparing
            // absolute values covers weapons that extend in the negative direction.
            Vector3 wtip = transform.TransformPoint(tip);
            // The first frame only records the tip, because there is no previous position to
            // measure speed from.
            if (hasTip)
            {
                Vector3 mv = wtip - lastTip; float speed = mv.magnitude / dt;
                trailT -= dt;
                // The trail fires when the tip moves faster than 2.5 units per second, at most
                // once every 0.04 / boost s. Its mote lands at a random point on this frame's
                // path, and its size grows with boost squared: 0.028 at boost 1 and 0.112 at boost
                // 2.
                if (speed > 2.5f && trailT <= 0f) // rasto de energia quando a ponta se move rápido
                {
                    trailT = 0.04f / boost;
                    var tc = Elements.Color(elements[UnityEngine.Random.Range(0, cnt)]);
                    using var __ns = NetSync.Local();
                    Fx.Mote(Vector3.Lerp(lastTip, wtip, UnityEngine.Random.value), Vector3.zero, Color.Lerp(tc, Color.white, 0.3f), new Color(tc.r, tc.g, tc.b, 0f), 0.028f * boost * boost, 0.32f, 0f);
                }
            }
            // Stored every frame, even without a trail, so speed always compares consecutive
            // frames.
            lastTip = wtip; hasTip = true;
        }
        // partícula de cada elemento, estética pura
        public static void ElementMote(Element e, Vector3 p, float k = 1f)
        {
            // Each element gets its own start colour, velocity and size scaled by k, and the
            // second colour is always the element's own colour. Thunder emits two motes with
            // random outward velocity, and any element not listed uses the default burst.
            var c = Elements.Color(e);
            switch (e)
            {
                case Element.Fire: Fx.Mote(p, Vector3.up * 1.4f + UnityEngine.Random.insideUnitSphere * 0.3f, VoxelFactory.Hex("ffd37a"), c, 0.08f * k, 0.45f, -1.5f); break;
                case Element.Ice: Fx.Mote(p, UnityEngine.Random.insideUnitSphere * 0.3f, Color.white, c, 0.06f * k, 0.7f, 1.2f); break;
                case Element.Thunder: for (int i = 0; i < 2; i++) Fx.Mote(p + UnityEngine.Random.insideUnitSphere * 0.08f, UnityEngine.Random.onUnitSphere * 1.4f, Color.white, c, 0.035f * k, 0.25f, 0f); break;
                case Element.Poison: Fx.Mote(p, Vector3.up * 0.5f, VoxelFactory.Hex("c8ff9a"), c, 0.07f * k, 0.8f, -0.4f); break;
                case Element.Holy: Fx.Mote(p, Vector3.up * 0.8f, Color.white, c, 0.06f * k, 0.7f, -0.6f); break;
                case Element.Shadow: Fx.Mote(p, UnityEngine.Random.insideUnitSphere * 0.4f, VoxelFactory.Hex("1a0a2a"), c, 0.09f * k, 0.6f, -0.3f); break;
                default: Fx.Mote(p, UnityEngine.Random.onUnitSphere * 1.2f, Color.white, c, 0.05f * k, 0.4f, 0f); break;
            }
        }
    }
}
