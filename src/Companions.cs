//
// Companions.cs — animais de estimação e montarias
//
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Builds voxel pets and mounts from VoxelFactory cubes hung on named pivot transforms, and
    /// holds the static tables of pet, accessory and mount definitions that the builders read.
    /// BuildPet sends birds to BuildBird and every other kind to BuildQuad with body proportions
    /// chosen per kind. Each builder fills a Rig and a PetFit of head and body measures; the root
    /// is then scaled and AddAccessory anchors one accessory using those measures. PetAccFits
    /// decides which accessory index suits which pet kind and variant, and PetAccShown, NextPetAcc,
    /// PetAccCount and AddAccessory all filter through it. BuildMount picks a builder by MountDef
    /// variant: ground mounts get a MountCoats look, root scaling and reins laid by UpdateReins,
    /// while flying mounts get wings whose feather pivots record open and shut rotations.
    /// </summary>
    public static class Companions
    {
        public const int LegacyMountCount = 6;
        public const int FlyLevel = 50, MountLevel = 30;
        /// <summary>
        /// Short alias for VoxelFactory.Hex, so the many colour literals in the builders fit on one
        /// line.
        /// </summary>
        static Color C(string h) => VoxelFactory.Hex(h);
        /// <summary>
        /// Any index outside Mounts, negatives included, gives false instead of throwing. Within
        /// range it reads the fly flag, so IsFlying(3) is true for Grifo Imperial and IsFlying(6)
        /// is false for Capivara Gigante.
        /// </summary>
        public static bool IsFlying(int i) => i >= 0 && i < Mounts.Length && Mounts[i].fly;
        public static int PetCount => Pets.Length;
        /// <summary>
        /// Clamps instead of rejecting: Pet(-1) returns Papagaio at index 0 and Pet(99) returns
        /// Capivara at the last index, so a stale saved index still yields a pet.
        /// </summary>
        public static PetDef Pet(int i) => Pets[Mathf.Clamp(i, 0, Pets.Length - 1)];
        /// <summary>
        /// Clamps the same way as Pet: Mount(10) returns Capivara Gigante, the last entry. Unlike
        /// IsFlying, it never rejects an index.
        /// </summary>
        public static MountDef Mount(int i) => Mounts[Mathf.Clamp(i, 0, Mounts.Length - 1)];
        /// <summary>
        /// Every cube in these models goes through this helper. It fixes the remaining
        /// VoxelFactory.Cube arguments and names each cube "v", so only the glow flag varies per
        /// call. F below reads a MeshRenderer from the object it returns.
        /// </summary>
        static GameObject B(Transform p, Vector3 pos, Vector3 size, Color c, bool glow = false) => VoxelFactory.Cube(p, pos, size, c, glow, false, true, "v");
        /// <summary>
        /// Creates an empty named child transform. Every joint, attach point and accessory anchor
        /// in the rigs is one of these, and cubes hang from them, so moving a pivot moves all of
        /// its cubes.
        /// </summary>
        static Transform P(Transform p, Vector3 pos, string n) => VoxelFactory.Pivot(p, pos, n);

        // ------------------------------------------------------------------ dados dos pets
        public static readonly PetDef[] Pets =
        {
            new PetDef { name="Papagaio", kind=PetKind.Bird, body=VoxelFactory.Hex("3b5998"), body2=VoxelFactory.Hex("e8433f"), belly=VoxelFactory.Hex("f2ece0"), detail=VoxelFactory.Hex("e8b84a"), eye=VoxelFactory.Hex("1a1420"), price=0, variant=0 },
            new PetDef { name="Bem-te-vi", kind=PetKind.Bird, body=VoxelFactory.Hex("f0c830"), body2=VoxelFactory.Hex("1a1420"), belly=VoxelFactory.Hex("f8e878"), detail=VoxelFactory.Hex("3a2618"), eye=VoxelFactory.Hex("1a1420"), price=250, variant=1 },
            new PetDef { name="Corvo", kind=PetKind.Bird, body=VoxelFactory.Hex("15131b"), body2=VoxelFactory.Hex("26304a"), belly=VoxelFactory.Hex("15131b"), detail=VoxelFactory.Hex("1a1420"), eye=VoxelFactory.Hex("c8d4e2"), price=300, variant=2, size=1.12f },
            new PetDef { name="Gato Laranja", kind=PetKind.Cat, body=VoxelFactory.Hex("f08a2a"), body2=VoxelFactory.Hex("c0601a"), belly=VoxelFactory.Hex("fff2d8"), detail=VoxelFactory.Hex("ff9aa8"), eye=VoxelFactory.Hex("c89a1a"), price=0, variant=0 },
            new PetDef { name="Gato Frajola", kind=PetKind.Cat, body=VoxelFactory.Hex("f8f4ec"), body2=VoxelFactory.Hex("f8f4ec"), belly=VoxelFactory.Hex("f8f4ec"), detail=VoxelFactory.Hex("ff9aa8"), eye=VoxelFactory.Hex("36b0c8"), price=250, variant=1 },
            new PetDef { name="Gato Preto", kind=PetKind.Cat, body=VoxelFactory.Hex("16141c"), body2=VoxelFactory.Hex("24202e"), belly=VoxelFactory.Hex("24202e"), detail=VoxelFactory.Hex("ff9aa8"), eye=VoxelFactory.Hex("d02a2a"), price=250, variant=2 },
            new PetDef { name="Spitz", kind=PetKind.Dog, body=VoxelFactory.Hex("f0ded8"), body2=VoxelFactory.Hex("8a7668"), belly=VoxelFactory.Hex("f0ded8"), detail=VoxelFactory.Hex("1a1420"), eye=VoxelFactory.Hex("1a1420"), price=400, variant=0, size=0.9f },
            new PetDef { name="Caramelo", kind=PetKind.Dog, body=VoxelFactory.Hex("d9944a"), body2=VoxelFactory.Hex("b87a38"), belly=VoxelFactory.Hex("e8b07c"), detail=VoxelFactory.Hex("1a1420"), eye=VoxelFactory.Hex("5a341c"), price=0, variant=1 },
            new PetDef { name="Salsicha", kind=PetKind.Dog, body=VoxelFactory.Hex("7a4a28"), body2=VoxelFactory.Hex("7a4a28"), belly=VoxelFactory.Hex("c08050"), detail=VoxelFactory.Hex("1a1420"), eye=VoxelFactory.Hex("1a1420"), price=350, variant=2 },
            new PetDef { name="Capivara", kind=PetKind.Capybara, body=VoxelFactory.Hex("a8794a"), body2=VoxelFactory.Hex("8a6038"), belly=VoxelFactory.Hex("c09060"), detail=VoxelFactory.Hex("3a2418"), eye=VoxelFactory.Hex("1a1420"), price=500, variant=0, size=1.1f },
        };

        // Acessórios: o índice é a posição no vetor; 0 é "Nenhum".
        public static readonly string[] PetAccessories =
        {
            "Nenhum", "Laço", "Chapéu de festa", "Coleira com sino", "Cachecol", "Coroa",
            "Óculos escuros", "Flor", "Bandana", "Mexerica", "Cartolinha", "Coleira com plaquinha",
            "Boné", "Óculos de aviador", "Gravata-borboleta", "Chapéu de mago",
            "Gorro com pompom", "Capa de herói", "Mochilinha", "Coroa de flores", "Laço no rabo", "Penacho"
        };

        // -------------------------------------------------------------------- dados das montarias
        public static readonly MountDef[] Mounts =
        {
            new MountDef { name="Cavalo", desc="Rápido e confiável. +140% de velocidade.",
                body=VoxelFactory.Hex("6b4a2b"), body2=VoxelFactory.Hex("3a3e4c"), detail=VoxelFactory.Hex("f2ece0"),
                speed=2.4f, seat=0.62f, variant=0 },
            new MountDef { name="Tartaruga Gigante", desc="Resistente: +100% de velocidade e -15% de dano recebido.",
                body=VoxelFactory.Hex("8ab060"), body2=VoxelFactory.Hex("8a6a44"), detail=VoxelFactory.Hex("d9c27a"),
                speed=2.0f, seat=0.6f, variant=1 },
            new MountDef { name="Leopardo", desc="O mais veloz. +165% de velocidade.",
                body=VoxelFactory.Hex("e8b84a"), body2=VoxelFactory.Hex("2a2020"), detail=VoxelFactory.Hex("1e160f"),
                speed=2.65f, seat=0.42f, variant=2 },
            new MountDef { name="Grifo Imperial", desc="Montaria voadora da guarda imperial: águia e leão de armadura dourada. Voa em Himmelstor.",
                body=VoxelFactory.Hex("c8a060"), body2=VoxelFactory.Hex("2a1c10"), detail=VoxelFactory.Hex("e8b84a"), wing=VoxelFactory.Hex("7a2e12"), glow=VoxelFactory.Hex("ffd070"),
                speed=2.0f, seat=2.05f, variant=3, fly=true, price=60000 },
            new MountDef { name="Dragão Escarlate", desc="Escamas de rubi e asas de fogo. Voa em Himmelstor.",
                body=VoxelFactory.Hex("c8202a"), body2=VoxelFactory.Hex("e8b84a"), detail=VoxelFactory.Hex("e8b84a"), wing=VoxelFactory.Hex("8a1020"), glow=VoxelFactory.Hex("ffb020"),
                speed=2.05f, seat=2.3f, variant=4, fly=true, price=90000 },
            new MountDef { name="Dragão Noturno", desc="Escamas da cor da noite com runas que brilham. Voa em Himmelstor.",
                body=VoxelFactory.Hex("201830"), body2=VoxelFactory.Hex("100c1c"), detail=VoxelFactory.Hex("63e6ff"), wing=VoxelFactory.Hex("2a2050"), glow=VoxelFactory.Hex("8af0ff"),
                speed=2.05f, seat=2.3f, variant=5, fly=true, price=90000 },
            new MountDef { name="Capivara Gigante", desc="Calma e robusta: +115% de velocidade. Às vezes um passarinho pousa na cabeça dela.",
                body=VoxelFactory.Hex("a8794a"), body2=VoxelFactory.Hex(""), detail=VoxelFactory.Hex("e8b84a"),
                speed=2.15f, seat=0.6f, variant=6, price=12000 },
        };

        /// <summary>
        /// The parent belongs to the caller. Every cube and pivot built here ends up under the new
        /// rig.root, so the whole pet moves, scales and is destroyed through that one transform.
        /// Any acc value is accepted and filtered later.
        /// </summary>
        public static Rig BuildPet(Transform parent, PetDef d, int acc)
        {
            var rig = new Rig();
            // The "Pet" pivot is created at the parent's origin, and every builder below hangs its
            // pieces from it.
            rig.root = P(parent, Vector3.zero, "Pet");
            // Each quadruped call passes body length, width, height and leg length. Almost every
            // offset inside BuildQuad is a multiple of these, so these four numbers set the
            // silhouette.
            switch (d.kind)
            {
                case PetKind.Bird:
                    BuildBird(rig, d); break;
                case PetKind.Capybara:
                    // The capybara gets the longest and tallest body: 0.62 long and 0.36 high on
                    // 0.14 legs, so its underside sits 0.14 above the root.
                    BuildQuad(rig, d, 0.62f, 0.40f, 0.36f, 0.14f); break;
                case PetKind.Dog:
                    // Dog shape is chosen by PetDef.variant alone, not by name. In the Pets table
                    // variant 0 is Spitz, 1 is Caramelo and 2 is Salsicha, and BuildQuad and
                    // QuadFit test the same numbers.
                    if (d.variant == 2) BuildQuad(rig, d, 0.62f, 0.20f, 0.22f, 0.08f);  // salsicha: corpo longo e baixo
                    else if (d.variant == 0) BuildQuad(rig, d, 0.36f, 0.26f, 0.26f, 0.12f);  // spitz: curto e musculoso
                    else BuildQuad(rig, d, 0.46f, 0.24f, 0.26f, 0.20f);  // caramelo: porte fornido
                    break;
                // Reached by cats, the one PetKind in the Pets table without its own case, and by
                // any other kind.
                default:
                    BuildQuad(rig, d, 0.42f, 0.20f, 0.22f, 0.16f); break;
            }
            // Scaling after construction keeps every child offset in unscaled units. Corvo's 1.12
            // and Spitz's 0.9 grow or shrink the body, and also the accessory added next under the
            // same root.
            rig.root.localScale = Vector3.one * d.size;
            // Runs last because it reads rig.fit, rig.head, rig.body, the ear pivots and rig.tail,
            // all of which the builders set.
            AddAccessory(rig, d, acc);
            return rig;
        }

        // Quadrúpede: corpo (len x wid x hgt), cabeça na frente, 4 pernas, cauda atrás.
        static void BuildQuad(Rig rig, PetDef d, float len, float wid, float hgt, float legLen)
        {
            // Spitz is recognised as a Dog with variant 0. This flag adds the extra coat layers,
            // leg fluff, cheek tufts and curled tail below, and it changes the head size.
            bool chow = d.kind == PetKind.Dog && d.variant == 0;   // spitz
            bool cap = d.kind == PetKind.Capybara;
            bool cat = d.kind == PetKind.Cat;
            // The Rig keeps the body measures. QuadFit receives the same values as arguments and
            // copies them into PetFit for body accessories.
            rig.legLen = legLen;
            // Putting the body centre half its height above legLen places the body's underside
            // exactly legLen above the root. For Caramelo: 0.20 + 0.24 * 0.5 = 0.32.
            rig.bodyY = legLen + hgt * 0.5f;
            rig.bodyW = wid; rig.bodyH = hgt; rig.bodyL = len;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            B(rig.body, Vector3.zero, new Vector3(wid, hgt, len), d.body);
            // The belly slab is narrower, shorter and lowered by 0.32 of the height, so only its
            // lower face shows beneath the main box, slightly toward the front.
            B(rig.body, new Vector3(0, -hgt * 0.32f, 0.02f), new Vector3(wid * 0.8f, hgt * 0.4f, len * 0.7f), d.belly);
            // In the table, the cat with variant 0 is Gato Laranja. The three bars sit at -0.25,
            // -0.03 and +0.19 of the length and are 1.02 of the width, so their ends show on both
            // flanks. Their 0.03 height puts their top 0.015 above the back, which QuadFit adds to
            // backY.
            if (cat && d.variant == 0)   // listras escuras de tabby nas costas
                for (int i = 0; i < 3; i++)
                    B(rig.body, new Vector3(0, hgt * 0.5f, -len * 0.25f + i * len * 0.22f), new Vector3(wid * 1.02f, 0.03f, 0.05f), d.body2);
            // Spitz coat layers: an oversized shell, side and back tufts, and a chest ruff made of
            // wide belly-coloured slabs.
            if (chow)
            {
                // An oversized copy of the body box, 1.24 as wide and 1.14 as tall, covers the
                // base box so the coat looks thick.
                B(rig.body, new Vector3(0, hgt * 0.08f, -0.01f), new Vector3(wid * 1.24f, hgt * 1.14f, len * 0.94f), d.body);
                // Three rows of side tufts per flank step down 0.14 of the height and back 0.20 of
                // the length per row, alternating body and belly colour by row.
                for (int i = 0; i < 3; i++)
                    foreach (float sx in new[] { -1f, 1f })
                        B(rig.body, new Vector3(sx * wid * 0.62f, hgt * (0.12f - 0.14f * i), -len * 0.24f + i * len * 0.20f), new Vector3(0.07f, 0.10f, 0.12f), i % 2 == 0 ? d.body : d.belly);
                // Three back tufts sit at left, centre and right, (i - 1) * 0.25 of the width,
                // each a little further forward than the last.
                for (int i = 0; i < 3; i++)
                    B(rig.body, new Vector3((i - 1) * wid * 0.25f, hgt * 0.66f, -len * 0.15f + i * len * 0.12f), new Vector3(0.10f, 0.06f, 0.12f), d.body);
                // Two slabs at 0.40 and 0.50 of the length form the chest ruff. The lower one is
                // 1.25 of the width wide with its front at len * 0.5 + 0.06, which QuadFit's spitz
                // branch copies into chestZ and chestW.
                B(rig.body, new Vector3(0, hgt * 0.22f, len * 0.40f), new Vector3(wid * 1.7f, hgt * 1.40f, 0.17f), d.belly);
                B(rig.body, new Vector3(0, -hgt * 0.10f, len * 0.5f), new Vector3(wid * 1.25f, hgt * 0.95f, 0.12f), d.belly);
                foreach (float sx in new[] { -1f, 1f })
                    B(rig.body, new Vector3(sx * wid * 0.82f, hgt * 0.10f, len * 0.38f), new Vector3(0.08f, hgt * 0.9f, 0.14f), d.belly);
            }
            // Besides the flank marks, four dorsal strips alternate left and right of the spine.
            // They are 0.035 thick at 0.52 of the height, so their top at hgt * 0.52 + 0.0175 is
            // the backY that QuadFit gives capybaras.
            if (cap) // Capivara: marcas escuras do pelo nos flancos
            {
                // Six marks per flank cycle through three heights (i % 3) while stepping forward
                // 0.15 of the length. The colour flips per mark and is offset by one on the right
                // flank, so the two sides are opposite. The 0.004 outward nudge keeps each 0.01
                // slab outside the body face.
                for (int i = 0; i < 6; i++)
                    foreach (float sx in new[] { -1f, 1f })
                        B(rig.body, new Vector3(sx * (wid * 0.5f + 0.004f), hgt * (0.25f - i % 3 * 0.2f), -len * 0.38f + i * len * 0.15f), new Vector3(0.01f, hgt * 0.16f, len * 0.11f), (i + (sx > 0 ? 1 : 0)) % 2 == 0 ? d.body2 : Color.Lerp(d.body, Color.white, 0.1f));
                // Pelagem rala no dorso
                for (int i = 0; i < 4; i++)
                    B(rig.body, new Vector3((i % 2 == 0 ? -1f : 1f) * wid * 0.18f, hgt * 0.52f, -len * 0.30f + i * len * 0.18f), new Vector3(wid * 0.34f, 0.035f, 0.09f), d.body2);
            }
            // Leg pivots sit at ±0.34 of the width and ±0.36 of the length, in the order
            // front-left, front-right, back-left, back-right. li counts in that order, so li >= 2
            // marks the hind legs, and rig.legs keeps the same order.
            float lx = wid * 0.34f, lz = len * 0.36f;
            int li = 0;
            foreach (var p in new[] { new Vector2(-lx, lz), new Vector2(lx, lz), new Vector2(-lx, -lz), new Vector2(lx, -lz) })
            {
                // The pivot is inside the body, 0.35 of the height down. The leg box hangs legLen
                // below it with 0.02 extra, so there is no gap at the hip.
                var leg = P(rig.body, new Vector3(p.x, -hgt * 0.35f, p.y), "Leg");
                // Only the cat with variant 1, Gato Frajola in the table, gets belly-coloured
                // legs.
                B(leg, new Vector3(0, -legLen * 0.5f, 0), new Vector3(wid * 0.26f, legLen + 0.02f, wid * 0.26f), cat && d.variant == 1 ? d.belly : d.body);
                B(leg, new Vector3(0, -legLen, 0.01f), new Vector3(wid * 0.28f, 0.03f, wid * 0.32f), cap ? d.detail : d.belly); // pata
                if (chow)
                {
                    // Spitz trousers: hind legs get a body-coloured puff nudged back, front legs a
                    // belly-coloured one nudged forward, and both get a furry cuff just above the
                    // paw.
                    B(leg, new Vector3(0, -legLen * 0.25f, li >= 2 ? -0.02f : 0.01f), new Vector3(wid * 0.4f, legLen * 0.7f, wid * 0.42f), li >= 2 ? d.body : d.belly);
                    B(leg, new Vector3(0, -legLen * 0.92f, 0.015f), new Vector3(wid * 0.36f, 0.05f, wid * 0.4f), d.belly);
                }
                rig.legs.Add(leg); li++;
            }
            // Head size is 0.30 for the capybara, 0.26 for the spitz and 0.24 otherwise. Every
            // head part below and most PetFit values scale with it, and QuadFit's u is hs / 0.24,
            // so u is 1 for a standard head.
            float hs = cap ? 0.30f : (chow ? 0.26f : 0.24f);
            // The head pivot sits on the top front edge of the body box. The head cube is centred
            // 0.3 hs above and 0.2 hs ahead of it, so the head overhangs the chest.
            rig.head = P(rig.body, new Vector3(0, hgt * 0.45f, len * 0.5f), "Head");
            B(rig.head, new Vector3(0, hs * 0.3f, hs * 0.2f), new Vector3(hs, hs * 0.9f, hs * 0.9f), d.body);
            // Birds never reach BuildQuad, so only Cat, Dog and the default branch matter here.
            // The default draws the capybara face for any other kind.
            switch (d.kind)   // focinho e olhos por cima da cabeça, em posição por espécie
            {
                case PetKind.Cat:
                    B(rig.head, new Vector3(0, hs * 0.12f, hs * 0.62f), new Vector3(hs * 0.5f, hs * 0.3f, 0.06f), d.belly);
                    B(rig.head, new Vector3(0, hs * 0.22f, hs * 0.67f), new Vector3(0.04f, 0.03f, 0.02f), d.detail); // nariz
                    foreach (float s in new[] { -1f, 1f })
                    {
                        // Each ear is its own pivot, stored in earL or earR and tilted 12°
                        // outward. AccEar later parents bows and flowers to these pivots, so the
                        // decorations follow any ear motion.
                        var ear = P(rig.head, new Vector3(s * hs * 0.32f, hs * 0.7f, hs * 0.15f), s < 0 ? "EarL" : "EarR");
                        ear.localRotation = Quaternion.Euler(0, 0, s * -12f);
                        B(ear, new Vector3(0, hs * 0.12f, 0), new Vector3(hs * 0.28f, hs * 0.32f, 0.05f), d.body);
                        B(ear, new Vector3(0, hs * 0.08f, 0.03f), new Vector3(hs * 0.14f, hs * 0.18f, 0.02f), d.detail);
                        if (s < 0) rig.earL = ear; else rig.earR = ear;
                        B(rig.head, new Vector3(s * hs * 0.24f, hs * 0.40f, hs * 0.66f), new Vector3(0.05f, 0.06f, 0.02f), d.eye, true); // olho
                        // Each whisker bar spans 0.22 to 0.62 hs from the centre, so it sticks
                        // 0.12 hs out past the head's 0.5 hs side.
                        B(rig.head, new Vector3(s * hs * 0.42f, hs * 0.12f, hs * 0.62f), new Vector3(hs * 0.4f, 0.01f, 0.01f), Color.white); // bigode
                    }
                    break;
                case PetKind.Dog:
                    {
                        // The snout is 0.07 long on the spitz and 0.13 otherwise. Snout and nose
                        // both shift forward by snoutL: with hs 0.24 the snout front is at 0.152 +
                        // snoutL and the nose centre at 0.144 + snoutL, so the 0.03-deep nose
                        // pokes 0.007 past the snout.
                        float snoutL = chow ? 0.07f : 0.13f;   // focinho: curto no spitz
                        // Caramelo (variant 1) and the spitz get a belly-coloured muzzle; Salsicha
                        // gets body2.
                        B(rig.head, new Vector3(0, hs * 0.10f, hs * 0.55f + snoutL * 0.5f), new Vector3(hs * 0.5f, hs * 0.40f, snoutL + 0.04f), d.variant == 1 || chow ? d.belly : d.body2);
                        B(rig.head, new Vector3(0, hs * 0.22f, hs * 0.60f + snoutL), new Vector3(0.05f, 0.04f, 0.03f), d.detail); // nariz
                        // Spitz cheek fluff on both sides plus a flat crown tuft. The tuft's top
                        // at 0.76 hs + 0.03 is the topY that QuadFit uses for this variant.
                        if (chow)
                        {
                            foreach (float s in new[] { -1f, 1f })
                                B(rig.head, new Vector3(s * hs * 0.5f, hs * 0.12f, hs * 0.22f), new Vector3(0.08f, hs * 0.55f, hs * 0.55f), d.belly);
                            B(rig.head, new Vector3(0, hs * 0.76f, hs * 0.22f), new Vector3(hs * 0.7f, 0.06f, hs * 0.5f), d.body);
                        }
                        foreach (float s in new[] { -1f, 1f })
                        {
                            Transform ear;
                            // Ear shape follows the variant: 0 is upright, 2 is hanging, and
                            // anything else is folded. Every branch assigns ear, so earL and earR
                            // are always set for dogs.
                            if (d.variant == 0) // spitz: em pé
                            {
                                ear = P(rig.head, new Vector3(s * hs * 0.28f, hs * 0.76f, hs * 0.10f), s < 0?"EarL":"EarR");
                                ear.localRotation = Quaternion.Euler(0, 0, s * -10f);
                                B(ear, new Vector3(0, hs * 0.1f, 0), new Vector3(hs * 0.24f, hs * 0.3f, 0.06f), d.body);
                                B(ear, new Vector3(0, hs * 0.08f, 0.03f), new Vector3(hs * 0.12f, hs * 0.18f, 0.02f), Color.clear);
                            }
                            else if (d.variant == 2) // salsicha: orelha caída
                            {
                                // The Salsicha pivot sits at 0.55 hs, just past the 0.5 hs side of
                                // the head, and the ear box hangs 0.35 hs below it with no
                                // rotation. QuadFit marks this variant with earHang.
                                ear = P(rig.head, new Vector3(s * hs * 0.55f, hs * 0.40f, hs * 0.10f), s < 0?"EarL":"EarR");
                                B(ear, new Vector3(0, -hs * 0.35f, 0), new Vector3(0.06f, hs * 0.75f, hs * 0.40f), d.body2);
                            }
                            else               // caramelo: tombada pra frente
                            {
                                // Caramelo's ear pivot is pitched -20° and rolled 35° outward on
                                // each side, so the ear flops forward and out.
                                ear = P(rig.head, new Vector3(s * hs * 0.4f, hs * 0.7f, hs * 0.05f), s < 0 ? "EarL" : "EarR");
                                ear.localRotation = Quaternion.Euler(-20, 0, s * -35f);
                                B(ear, Vector3.zero, new Vector3(hs * 0.22f, hs * 0.26f, 0.06f), d.body2);
                            }
                            if (s < 0) rig.earL = ear; else rig.earR = ear;
                            B(rig.head, new Vector3(s * hs * 0.22f, hs * 0.42f, hs * 0.66f), new Vector3(0.05f, 0.05f, 0.02f), d.eye); // olho escuro
                            // The glint is shifted 0.012 toward negative x on both eyes instead of
                            // being mirrored, so both highlights fall on the same side.
                            B(rig.head, new Vector3(s * hs * 0.22f - 0.012f, hs * 0.46f, hs * 0.675f), new Vector3(0.015f, 0.015f, 0.01f), Color.white, true); // brilho
                        }
                        // Only dogs get a tongue pivot; cats and capybaras leave rig.tongue null.
                        rig.tongue = P(rig.head, new Vector3(0, -hs * 0.04f, hs * 0.6f), "Tongue");
                        B(rig.tongue, new Vector3(0, -0.01f, 0.02f), new Vector3(0.06f, 0.02f, 0.05f), Color.clear);
                    }
                    break;
                default:    // Capivara: rosto largo, olhinhos, orelhinhas e o capim
                    {
                        // The face colour lies 35% of the way from body2 toward body.
                        var face = Color.Lerp(d.body2, d.body, 0.35f);
                        // The wide face block's front is at 0.78 hs + 0.18 hs = 0.96 hs. The
                        // nostrils and mouth below sit at 0.965 hs, just in front of it; with hs
                        // 0.30 that is 0.2895 against 0.288.
                        B(rig.head, new Vector3(0, hs * 0.20f, hs * 0.78f), new Vector3(hs * 0.86f, hs * 0.58f, hs * 0.36f), face);
                        B(rig.head, new Vector3(0, hs * 0.47f, hs * 0.72f), new Vector3(hs * 0.72f, hs * 0.08f, hs * 0.30f), d.body);
                        foreach (float sx in new[] { -1f, 1f })
                            B(rig.head, new Vector3(sx * hs * 0.17f, hs * 0.36f, hs * 0.965f), new Vector3(hs * 0.12f, hs * 0.07f, 0.012f), d.detail);
                        // The vertical and horizontal mouth lines meet at the bottom and form an
                        // upside-down T under the nostrils.
                        B(rig.head, new Vector3(0, hs * 0.14f, hs * 0.965f), new Vector3(0.012f, hs * 0.16f, 0.012f), d.detail);
                        B(rig.head, new Vector3(0, hs * 0.06f, hs * 0.965f), new Vector3(hs * 0.36f, 0.012f, 0.012f), d.detail);
                        // Thin side plates at 0.44 hs widen the cheeks just inside the head's 0.5
                        // hs sides.
                        foreach (float sx in new[] { -1f, 1f }) B(rig.head, new Vector3(sx * hs*0.44f, hs*0.2f,hs*0.7f), new Vector3(0.012f,hs*0.32f,hs*0.3f), d.body2);
                        foreach (float s in new[] { -1f, 1f })
                        {   // orelhinha capivara
                            // Capybara ear pivots sit slightly behind the head centre (-0.05 hs)
                            // and are never rotated.
                            var ear = P(rig.head, new Vector3(s * hs * 0.36f, hs * 0.78f, -hs * 0.05f), s < 0 ? "EarL" : "EarR");
                            B(ear, new Vector3(0, 0.02f, 0), new Vector3(0.07f, 0.06f, 0.05f), d.body2);
                            B(ear, new Vector3(0, 0.018f, 0.026f), new Vector3(0.04f, 0.035f, 0.005f), d.detail);
                            if (s < 0) rig.earL = ear; else rig.earR = ear;
                            // The eyes here use a fixed colour rather than d.eye, and their glints
                            // use the same one-sided -0.010 shift as the dog eyes.
                            B(rig.head, new Vector3(s * hs*0.33f, hs*0.6f, hs*0.655f), new Vector3(0.05f,0.045f,0.012f), C("1a1210")); // olho escuro
                            B(rig.head, new Vector3(s * hs*0.33f - 0.010f, hs*0.63f, hs*0.664f), new Vector3(0.015f,0.015f,0.006f), Color.white, true); // brilho
                            B(rig.head, new Vector3(s * hs*0.33f, hs*0.69f, hs*0.655f), new Vector3(0.06f,0.012f,0.012f), d.body2); // sobrancelha
                        }
                        // Four fur strips cross the top of the head. Their x runs -0.3, -0.1, 0.1
                        // and 0.3 hs, their z alternates between 0.05 and 0.27 hs, and their
                        // colours alternate between body2 and a slightly whitened body.
                        for (int i = 0; i < 4; i++) B(rig.head, new Vector3((i - 1.5f) * hs*0.2f, hs*0.755f, hs*(0.05f + i % 2 * 0.22f)), new Vector3(hs*0.16f,0.012f,hs*0.18f), i%2==0?d.body2:Color.Lerp(d.body,Color.white,0.12f));
                        // The grass sprig is a child of the head, so it follows the head and jaw
                        // area. It starts hidden, and showing it is left to the caller.
                        rig.prop = P(rig.head, new Vector3(0, hs * 0.08f, hs * 0.74f), "Grass");
                        foreach (float s in new[] { -1f, 1f })
                            B(rig.prop, new Vector3(s * 0.08f, 0, 0), new Vector3(0.12f, 0.018f, 0.018f), Color.clear)
                                .transform.localRotation = Quaternion.Euler(0, s * 15, s * -20);
                        B(rig.prop, new Vector3(0.03f,0.01f,0.01f), new Vector3(0.1f,0.02f,0.02f), C("8fd860"));
                        rig.prop.gameObject.SetActive(false);
                        // tufo de capim em 5 direções
                        rig.prop2 = P(rig.root, new Vector3(0, 0, len * 0.5f + hs * 1.1f), "GrassTuft");
                        // Five blades at 1.26 rad steps, just over 72°, go roughly once around a
                        // 0.05 circle. Each leans 18° outward along its own direction, and the odd
                        // blades are 0.05 taller.
                        for (int i = 0; i < 5; i++)
                        { float a = i * 1.26f;
                            B(rig.prop2, new Vector3(Mathf.Cos(a) * 0.05f, 0.05f, Mathf.Sin(a) * 0.05f), new Vector3(0.025f, 0.10f + (i % 2) * 0.05f, 0.025f), i % 2 == 0 ? Color.clear : C("8fd860"))
                                .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 18f, 0f, Mathf.Cos(a) * 18f);
                        }
                        rig.prop2.gameObject.SetActive(false);
                    }
                    break;
            }
            // PetFit is computed only now because it reads the head pivot's final local position.
            rig.fit = QuadFit(d, rig.head.localPosition, hs, len, wid, hgt);
            // The tail pivot sits on the rear face of the body, 0.2 of the height up. Capybaras
            // add no cubes to it, so their rig.tail is an empty pivot.
            rig.tail = P(rig.body, new Vector3(0, hgt * 0.2f, -len * 0.5f), "Tail");
            // The cat tail is an upright bar from about -0.01 to 0.25 above the pivot, with a tip
            // cube at 0.26, so AccTailBow's band at 0.2 lands just below the tip. Frajola's tip
            // takes the belly colour.
            if (cat)
            {
                B(rig.tail, new Vector3(0, 0.12f, -0.04f), new Vector3(0.05f, 0.26f, 0.05f), d.body);
                B(rig.tail, new Vector3(0, 0.26f, 0f), new Vector3(0.05f, 0.06f, 0.05f), d.variant == 1 ? d.belly : d.body2);
                // This return keeps the dog code below from running for cats.
                return;
            }
            if (d.kind == PetKind.Dog)
            {
                // Spitz tail: stacked blocks rise and move forward so they curl over the rump,
                // with a tuft on each side.
                if (chow)
                {   // rabo enrolado por cima do dorso
                    B(rig.tail, new Vector3(0, 0.08f, -0.01f), new Vector3(0.15f, 0.14f, 0.14f), d.belly);
                    B(rig.tail, new Vector3(0, 0.18f, 0.06f), new Vector3(0.19f, 0.13f, 0.18f), d.body);
                    B(rig.tail, new Vector3(0, 0.21f, 0.16f), new Vector3(0.15f, 0.09f, 0.12f), d.belly);
                    foreach (float s in new[] { -1f, 1f })
                        B(rig.tail, new Vector3(s * 0.1f, 0.15f, 0.08f), new Vector3(0.05f, 0.1f, 0.12f), d.belly);
                    return;
                }
                // Other dogs get a straight stub pointing back.
                B(rig.tail, new Vector3(0, 0.08f, -0.06f), new Vector3(0.05f, 0.05f, 0.2f), d.body);
            }
        }

        static void BuildBird(Rig rig, PetDef d)
        {
            // macaw is true for variant 2, which is Corvo in the Pets table. bodyY 0 puts the body
            // pivot at the root, so a bird's legs hang below the root origin.
            bool macaw = d.variant == 2; rig.bodyY = 0;
            rig.body = P(rig.root, Vector3.zero, "Body");
            // Variant 2 gets a three-box body with a darker back strip. The others get one box
            // with a belly patch, and variant 1 adds a wider front overlay.
            if (macaw) { B(rig.body,new Vector3(0,0,-0.01f),new Vector3(0.19f,0.20f,0.30f),d.body); B(rig.body,new Vector3(0,0.07f,0),new Vector3(0.17f,0.06f,0.24f),d.body2); B(rig.body,new Vector3(0,-0.05f,0.07f),new Vector3(0.15f,0.11f,0.12f),d.belly); }
            else { B(rig.body, Vector3.zero, new Vector3(0.18f, 0.20f, 0.26f), d.body); B(rig.body, new Vector3(0, -0.04f, 0.06f), new Vector3(0.15f, 0.12f, 0.12f), d.belly); if (d.variant == 1) B(rig.body,new Vector3(0,-0.015f,0.065f),new Vector3(0.185f,0.17f,0.15f),d.belly); }
            // The head pivot is 0.12 above the body centre and 0.03 further forward for variant 2.
            rig.head = P(rig.body, new Vector3(0, 0.12f, macaw ? 0.13f : 0.10f), "Head");
            // Variant 2 head: the head box, a darker cap whose top at 0.115 is BirdFit's topY, and
            // three chin tufts that alternately step 0.01 back.
            if (macaw) { B(rig.head,new Vector3(0,0.045f,0.03f),new Vector3(0.14f,0.13f,0.16f),d.body); B(rig.head,new Vector3(0,0.10f,0.02f),new Vector3(0.12f,0.03f,0.13f),d.body2); for (int i=0;i<3;i++) B(rig.head,new Vector3((i-1)*0.035f,-0.035f,0.07f-i%2*0.01f),new Vector3(0.035f,0.05f,0.04f),d.body); }
            else B(rig.head, new Vector3(0, 0.05f, 0.03f), new Vector3(0.15f, 0.15f, 0.15f), d.variant==0||d.variant==1?d.body2:d.body);
            // Variant 1, Bem-te-vi in the table, stacks a cap, a detail band and a second dark
            // band. The cap top at 0.12 + 0.02 = 0.14 is the topY that BirdFit gives this variant.
            if (d.variant == 1) { B(rig.head, new Vector3(0, 0.12f, 0.03f), new Vector3(0.155f,0.04f,0.15f), d.body2); // capuz preto
                B(rig.head, new Vector3(0, 0.07f, 0.03f), new Vector3(0.16f,0.025f,0.155f),d.detail);
                B(rig.head, new Vector3(0, 0.035f, 0.03f), new Vector3(0.158f,0.03f,0.152f), d.body2);
                B(rig.head, new Vector3(0, -0.02f, 0.07f), new Vector3(0.100f, 0.040f, 0.040f), d.detail);
                B(rig.head, new Vector3(0, 0.143f,0.04f),new Vector3(0.05f,0.012f,0.05f),d.belly); // crista branquinha
            }
            // Beak colour is chosen per variant: variant 0 uses a blend, and variant 2 and the
            // rest each use a fixed colour.
            var beak = d.variant == 0 ? Color.Lerp(Color.clear, Color.white, 0.35f) : macaw ? VoxelFactory.Hex("17151c") : VoxelFactory.Hex("1a1420");
            // Variant 2 gets an upper beak with a hooked tip, and its jaw pivot sits further
            // forward than on the other birds.
            if (macaw)
            {
                B(rig.head, new Vector3(0, 0.055f, 0.15f), new Vector3(0.06f,0.045f,0.12f), beak);
                B(rig.head, new Vector3(0, 0.040f, 0.215f), new Vector3(0.035f,0.035f,0.03f),beak);
                B(rig.head, new Vector3(0, 0.08f, 0.11f), new Vector3(0.05f,0.02f,0.05f), d.body2);
                rig.jaw = P(rig.head, new Vector3(0, 0.035f, 0.10f), "Jaw");
                B(rig.jaw, new Vector3(0,-0.005f,0.05f),new Vector3(0.05f,0.02f,0.1f), beak);
            } else {
                // Variant 0's beak is taller and adds a second piece below the tip at z 0.17.
                B(rig.head, new Vector3(0, d.variant == 0 ? 0.045f : 0.035f, 0.13f), new Vector3(0.05f, d.variant == 0 ? 0.06f : 0.03f, 0.08f), beak);
                if (d.variant == 0) B(rig.head, new Vector3(0, 0.02f, 0.17f), new Vector3(0.03f, 0.04f, 0.02f), beak);
                rig.jaw = P(rig.head, new Vector3(0, 0.015f, 0.10f), "Jaw"); // mandíbula (só animação de mastigar)
                B(rig.jaw, new Vector3(0, -0.005f, 0.03f), new Vector3(0.04f, 0.018f, 0.06f), beak);
            }
            // Eyes per side: variants 2 and 1 pair an eye block with a small glow-flagged cube,
            // while variant 0 uses the PetDef eye colour.
            foreach (float s in new[] { -1f, 1f })
            {
                if (macaw){ B(rig.head, new Vector3(s * 0.071f, 0.07f, 0.07f), new Vector3(0.01f,0.03f,0.03f), Color.clear); B(rig.head, new Vector3(s * 0.073f, 0.08f, 0.078f), new Vector3(0.008f,0.01f,0.01f), Color.white, true);} // olho + brilho
                else if (d.variant == 1) { B(rig.head, new Vector3(s * 0.078f,0.045f,0.07f), new Vector3(0.01f,0.028f,0.028f), Color.clear); B(rig.head, new Vector3(s * 0.08f,0.052f,0.076f), new Vector3(0.006f,0.009f,0.009f),Color.white, true); }
                else B(rig.head, new Vector3(s * 0.076f, 0.07f, 0.06f), new Vector3(0.01f, 0.035f, 0.035f), d.eye); }
            // BirdFit needs the head pivot's position, so it runs after the head is built.
            rig.fit = BirdFit(d, rig.head.localPosition);
            // Wing pivots sit at the shoulders, ±0.09 on x. Their cubes extend outward along ±x,
            // so rotating a pivot swings the whole wing.
            rig.wingL = P(rig.body, new Vector3(-0.09f, 0.06f, 0), "WingL"); rig.wingR = P(rig.body, new Vector3(0.09f, 0.06f, 0), "WingR");
            // s comes from comparing against rig.wingL: -1 for the left wing and +1 for the right,
            // so every offset mirrors.
            foreach (var w in new[] { rig.wingL, rig.wingR })
            { float s = w == rig.wingL ? -1f : 1f;
                // Variant 2 wings add three outer feather tips, each stepping 0.025 out and 0.04
                // back.
                if (macaw)
                {
                    B(w,new Vector3(s*0.13f,0,-0.03f),new Vector3(0.26f,0.03f,0.2f),d.body);
                    B(w,new Vector3(s*0.12f,0.012f,-0.03f),new Vector3(0.20f,0.012f,0.14f),d.body2);
                    for (int i=0;i<3;i++) B(w,new Vector3(s*(0.27f+i*0.025f),0,-0.04f-i*0.04f),new Vector3(0.07f,0.02f,0.03f),d.body);
                } else {
                    B(w, new Vector3(s * 0.12f, 0, -0.02f), new Vector3(0.24f, 0.03f, 0.18f), d.body);
                    // Wing tip colour is detail for variant 0, a fixed colour for variant 1 and
                    // body2 for variant 2.
                    B(w, new Vector3(s * 0.2f, 0, -0.06f), new Vector3(0.10f, 0.025f, 0.14f), d.variant == 0 ? d.detail : d.variant == 1 ? (Color)VoxelFactory.Hex("c0703a") : d.body2);
                } }
            // The tail pivot is at the rear. Variant 2 fans three feathers at -14°, 0° and 14° of
            // yaw; the others use one flat feather, longer (0.28) for variant 0.
            rig.tail = P(rig.body, new Vector3(0, 0.02f, -0.15f), "Tail");
            if (macaw)
            {
                for (int i=-1;i<=1;i++) B(rig.tail,new Vector3(i*0.035f,-0.02f,-0.1f),new Vector3(0.05f,0.025f,0.20f),i==0?d.body:d.body2).transform.localRotation=Quaternion.Euler(0,i*14,0);
            } else
            B(rig.tail, new Vector3(0, -0.02f, -0.1f), new Vector3(0.1f, 0.03f, d.variant == 0 ? 0.28f : 0.18f), d.variant == 0 ? d.detail : d.variant == 1 ? VoxelFactory.Hex("c89a1a") : d.body2);
            // Two legs sit at ±0.04. The feet bottom out about 0.186 below the body pivot, which
            // is below the root for these rigs. Variant 2 uses one fixed leg colour and the rest
            // use another.
            foreach (float sx in new[] { -0.04f, 0.04f })
            { var leg = P(rig.body, new Vector3(sx, -0.1f, 0.02f), "Leg"); rig.legs.Add(leg);
                B(leg, new Vector3(0,-0.04f,0),new Vector3(0.02f,0.08f,0.02f),macaw?VoxelFactory.Hex("1a1820"):VoxelFactory.Hex("e8a040"));
                B(leg, new Vector3(0,-0.08f,0.02f),new Vector3(0.03f,0.012f,0.05f),macaw?VoxelFactory.Hex("1a1820"):VoxelFactory.Hex("e8a040"));
            }
        }

        // ------------------------------------------------------------- encaixe dos acessórios
        static PetFit QuadFit(PetDef d, Vector3 headPivot, float hs, float len, float wid, float hgt)
        {
            // The baseline values are read straight off BuildQuad's head cube, centred at (0, 0.3
            // hs, 0.2 hs) with size hs by 0.9 hs by 0.9 hs: half-width 0.5 hs, bottom 0.3 - 0.45 =
            // -0.15 hs, top 0.75 hs, front 0.2 + 0.45 = 0.65 hs. Eye values copy the 0.05 dog eye
            // cubes at 0.22 and 0.42 hs. The chest, back and body values are in body space.
            var f = new PetFit
            {
                u = hs / 0.24f, sideX = hs * 0.5f, headZc = hs * 0.2f, headD = hs * 0.9f, faceZ = hs * 0.65f,
                bottomY = -hs * 0.15f, blockTop = hs * 0.75f, topY = hs * 0.75f, topZ = hs * 0.2f,
                eyeX = hs * 0.22f, eyeY = hs * 0.42f, eyeHW = 0.025f, eyeHH = 0.025f, eyeFrontZ = hs * 0.66f + 0.01f,
                chestZ = len * 0.5f, chestW = wid * 0.8f, backY = hgt * 0.5f, bodyW = wid, bodyH = hgt, bodyL = len
            };
            // chestTop carries the head's bottom into body space through the head pivot. Caramelo
            // (hgt 0.24, hs 0.24) gives 0.108 - 0.036 = 0.072.
            f.chestTop = headPivot.y + f.bottomY;
            // Back accessories start a quarter of the head size behind the head pivot, so the cape
            // begins just behind the neck.
            f.backFrontZ = headPivot.z - hs * 0.25f;
            switch (d.kind)
            {
                // Cat eye cubes are 0.05 by 0.06 at 0.24 and 0.40 hs, which gives eyeHH 0.03 and
                // the new eyeX and eyeY. earBow is in ear-pivot space.
                case PetKind.Cat:
                    f.earsUp = true;
                    f.eyeX = hs * 0.24f;
                    f.eyeY = hs * 0.4f;
                    f.eyeHH = 0.03f;
                    f.topZ = hs * 0.15f;
                    f.hatW = hs * 0.325f;
                    f.earBow = new Vector3(0, hs * 0.05f + 0.016f, 0.037f);
                    // Gato Laranja's stripes rise 0.015 above the back, so back accessories are
                    // raised by the same amount.
                    if (d.variant == 0) f.backY += 0.015f;
                    break;
                case PetKind.Dog:
                    // Spitz: ruff moves neck accessories onto the chest. topY matches the crown
                    // tuft's top at 0.76 hs + 0.03. chestZ and chestW match the lower ruff slab,
                    // which is 1.25 of the width wide with its front at len * 0.5 + 0.06.
                    if (d.variant == 0)
                    {
                        f.earsUp = true;
                        f.ruff = true;
                        f.topY = hs * 0.76f + 0.03f;
                        f.topZ = hs * 0.1f;
                        f.hatW = hs * 0.27f;
                        f.chestZ = len * 0.5f + 0.06f;
                        f.chestW = wid * 1.25f;
                        f.earBow = new Vector3(0, 0.047f, 0.042f);
                    }
                    else if (d.variant == 2)
                    {
                        // Salsicha: sinkY sits 0.012 above the eye tops, which pulls the beanie
                        // down to just over the eyes; with hs 0.24 that is 0.1008 + 0.025 + 0.012
                        // = 0.1378. capW and capD wrap the whole head plus 0.012. Because of
                        // earHang, AccEar mirrors earBow's x per side.
                        f.earHang = true;
                        f.hatW = hs * 0.55f;
                        f.capW = hs + 0.012f;
                        f.capD = hs * 0.9f + 0.012f;
                        f.capZ = hs * 0.2f;
                        f.sinkY = f.eyeY + f.eyeHH + 0.012f;
                        f.earBow = new Vector3(0.042f, -0.03f, 0);
                    }
                    else
                    {
                        // Caramelo: cap and hat share the 0.46 hs width. sinkY equals topY, so the
                        // beanie's knit body shrinks to its 0.02 minimum height.
                        f.hatW = hs * 0.46f;
                        f.capW = hs * 0.46f;
                        f.capD = hs * 0.46f;
                        f.capZ = hs * 0.2f;
                        f.sinkY = f.topY;
                        f.earBow = new Vector3(0, hs * 0.05f + 0.016f, 0.042f);
                    }
                    break;
                default:
                    // Capybara: the eye values match its eye cubes (0.05 by 0.045 at 0.33 and 0.6
                    // hs, front at 0.655 hs). sinkY is hs * 0.69 + 0.01, which sits 0.004 above
                    // the top of the 0.012-thick brow bars at 0.69 hs.
                    f.eyeX = hs * 0.33f;
                    f.eyeY = hs * 0.6f;
                    f.eyeHH = 0.0225f;
                    f.eyeFrontZ = hs * 0.655f + 0.006f;
                    // topZ and capZ are the midpoint between 0.022 and faceZ, and capD covers that
                    // range plus 0.006, so the cap spans z from 0.022 to faceZ. With hs 0.30:
                    // faceZ 0.195, topZ 0.1085, capD 0.179.
                    f.topZ = (0.022f + f.faceZ) * 0.5f;
                    f.hatW = hs * 0.5f;
                    f.capW = hs + 0.012f;
                    f.capD = f.faceZ - 0.022f + 0.006f;
                    f.capZ = f.topZ;
                    f.sinkY = hs * 0.69f + 0.01f;
                    f.earBow = new Vector3(0, 0.02f, 0.037f);
                    // The capybara's back accessories sit on top of the dorsal fur strips.
                    f.backY = hgt * 0.52f + 0.0175f;
                    break;
            }
            return f;
        }

        /// <summary>
        /// Bird measures are constants copied from BuildBird's head cubes, not derived. The common
        /// head cube (0.15 at y 0.05, z 0.03) gives sideX 0.075, blockTop 0.125, bottomY -0.025 and
        /// faceZ 0.105; variant 2's 0.14 by 0.13 by 0.16 head gives 0.07, 0.11, -0.02 and 0.11. The
        /// eye, earBow, back and body fields stay zero, and PetAccFits keeps every accessory that
        /// reads them off birds.
        /// </summary>
        static PetFit BirdFit(PetDef d, Vector3 headPivot)
        {
            bool macaw = d.variant == 2;
            // A u near 0.6 shrinks the u-scaled parts, such as collar pendants, bow ties and ear
            // bows, to about 60% of their size on a standard quadruped head.
            var f = new PetFit
            {
                bird = true,
                u = macaw ? 0.6f : 0.62f,
                sideX = macaw ? 0.07f : 0.075f,
                headZc = 0.03f,
                headD = macaw ? 0.16f : 0.15f,
                faceZ = macaw ? 0.11f : 0.105f,
                bottomY = macaw ? -0.02f : -0.025f,
                blockTop = macaw ? 0.11f : 0.125f,
                topY = macaw ? 0.115f : d.variant == 1 ? 0.14f : 0.125f,
                topZ = macaw ? 0.02f : 0.03f,
                hatW = macaw ? 0.08f : 0.09f,
                capZ = 0.03f,
                capW = macaw ? 0.152f : d.variant == 1 ? 0.165f : 0.16f,
                capD = macaw ? 0.172f : 0.16f,
                sinkY = macaw ? 0.093f : d.variant == 1 ? 0.09f : 0.0955f,
                chestZ = d.variant == 0 ? 0.13f : 0.14f,
                chestW = 0.1f
            };
            // Uses the same body-space conversion as QuadFit: the head pivot's y of 0.12 plus
            // bottomY gives 0.095 for most birds and 0.1 for variant 2.
            f.chestTop = headPivot.y + f.bottomY;
            return f;
        }

        /// <summary>
        /// acc is a position in PetAccessories, and the rules depend on kind and, for dogs, on
        /// variant.
        /// </summary>
        public static bool PetAccFits(PetDef d, int acc)
        {
            // 0 is Nenhum, and negatives count as 0, so having no accessory always fits, even for
            // a null pet.
            if (acc <= 0) return true;
            // A null pet or an index past the end of the table never fits.
            if (d == null || acc >= PetAccessories.Length) return false;
            bool bird = d.kind == PetKind.Bird;
            bool cat = d.kind == PetKind.Cat;
            bool dog = d.kind == PetKind.Dog;
            bool capy = d.kind == PetKind.Capybara;
            bool spitz = dog && d.variant == 0;
            // By index: bell collar (3), sunglasses (6) and bandana (8) skip birds; tangerine (9)
            // needs a capybara or a non-spitz dog; tag collar (11) and goggles (13) need a dog or
            // capybara; cap (12) skips cats and the spitz; beanie (16) needs a bird, capybara or
            // Salsicha; cape (17) and backpack (18) skip birds and the spitz; flower crown (19)
            // and plume (21) are bird-only; tail bow (20) is cat-only.
            switch (acc)
            {
                case 3:
                case 6:
                case 8:
                    return !bird;
                case 9:
                    return capy || dog && !spitz;
                case 11:
                case 13:
                    return dog || capy;
                case 12:
                    return !cat && !spitz;
                case 16:
                    return bird || capy || dog && d.variant == 2;
                case 17:
                case 18:
                    return !bird && !spitz;
                case 19:
                case 21:
                    return bird;
                case 20:
                    return cat;
                // Indices 1, 2, 4, 5, 7, 10, 14 and 15 fit every pet.
                default:
                    return true;
            }
        }

        public static int PetAccShown(PetDef d, int acc)
        {
            // Turns anything unusable into 0, so a stored choice that does not suit the current
            // pet is drawn as no accessory instead of failing.
            if (acc <= 0 || acc >= PetAccessories.Length || !PetAccFits(d, acc)) return 0;
            return acc;
        }

        public static int NextPetAcc(PetDef d, int cur, int dir)
        {
            int count = PetAccessories.Length;
            // The walk starts from the shown value, so an invalid cur starts from 0.
            int next = PetAccShown(d, cur);
            // Only the sign of dir matters, and count steps visit each index at most once. Because
            // 0 always fits, the walk returns by the time it reaches 0. Example: a bird at 2 going
            // forward skips 3 and returns 4 (Cachecol).
            for (int i = 0; i < count; i++)
            {
                next = CharacterLook.Mod(next + (dir < 0 ? -1 : 1), count);
                if (PetAccFits(d, next)) return next;
            }
            // Reached only if no index fitted within count steps.
            return 0;
        }

        /// <summary>
        /// Counts the fitting accessories, leaving out Nenhum, and returns acc's 1-based position
        /// among them in ordinalOf. ordinalOf stays 0 when acc is 0, out of range or unfit. For a
        /// bird, 1 and 2 fit and 3 does not, so acc 4 gives ordinalOf 3.
        /// </summary>
        public static int PetAccCount(PetDef d, int acc, out int ordinalOf)
        {
            int count = 0;
            ordinalOf = 0;
            for (int i = 1; i < PetAccessories.Length; i++)
            {
                if (!PetAccFits(d, i)) continue;
                count++;
                if (i == acc) ordinalOf = count;
            }
            return count;
        }

        /// <summary>
        /// Each accessory builder works only from PetFit values and rig pivots, so none of them
        /// tests PetKind; only AccEar and AccBowTie branch, on f.bird.
        /// </summary>
        static void AddAccessory(Rig rig, PetDef d, int acc)
        {
            var f = rig.fit;
            // Filtering again here means BuildPet never draws an accessory the pet cannot wear,
            // whatever acc the caller stored.
            acc = PetAccShown(d, acc);
            // Without a fit, head or body there is nothing to anchor to, and rig.accessory stays
            // null.
            if (acc == 0 || rig.head == null || rig.body == null || f == null) return;
            // The Acc pivot sits at the head origin, so every head value in PetFit serves as a
            // local position under it. Chest, back and tail accessories make their own pivots
            // elsewhere, which leaves this one empty but still stored in rig.accessory.
            var a = P(rig.head, Vector3.zero, "Acc");
            rig.accessory = a;
            // Case numbers follow PetAccessories. After filtering, acc is between 1 and 21, so the
            // default case is Penacho.
            switch (acc)
            {
                case 1: AccEar(rig, f, a, true); return;
                case 2: AccPartyHat(AccHatBase(a, f), f.hatW); return;
                case 3: AccNeck(rig, f, a, 1); return;
                case 4: AccNeck(rig, f, a, 2); return;
                case 5: AccCrown(AccHatBase(a, f), f.hatW); return;
                case 6: AccSunglasses(a, f); return;
                case 7: AccEar(rig, f, a, false); return;
                case 8: AccBandana(rig, f, a); return;
                // The tangerine uses the hat width capped at 0.12, then takes 80% of it.
                // Caramelo's hatW of 0.46 * 0.24 = 0.1104 gives 0.0883, and the capybara's 0.15 is
                // capped and gives 0.096.
                case 9: AccTangerine(AccHatBase(a, f), Mathf.Min(f.hatW, 0.12f) * 0.8f); return;
                case 10: AccTopHat(AccHatBase(a, f), f.hatW); return;
                case 11: AccNeck(rig, f, a, 3); return;
                case 12: AccCap(a, f); return;
                case 13: AccGoggles(a, f); return;
                case 14: AccBowTie(rig, f); return;
                case 15: AccWizardHat(AccHatBase(a, f), f.hatW); return;
                case 16: AccBeanie(a, f); return;
                case 17: AccCape(rig, f); return;
                case 18: AccBackpack(rig, f); return;
                case 19: AccFlowerCrown(a, f); return;
                case 20: AccTailBow(rig, f); return;
                default: AccPlume(a, f); return;
            }
        }

        /// <summary>
        /// Hats sit at topZ and 0.003 below topY, so the brim overlaps the head top instead of
        /// floating above it.
        /// </summary>
        static Transform AccHatBase(Transform a, PetFit f) => P(a, new Vector3(0, f.topY - 0.003f, f.topZ), "Hat");

        /// <summary>
        /// Three stacked tiers, 0.42, 0.42 and 0.36 of w tall, narrow from w to 0.68 w and 0.4 w. y
        /// accumulates so each tier rests on the one below, and the cone reaches 1.2 w. With w 0.1
        /// the tiers top out at 0.042, 0.084 and 0.12, and the pompom is centred at 0.135.
        /// </summary>
        static void AccPartyHat(Transform h, float w)
        {
            var colA = C(""); var colB = C(""); var colC = C("");
            float y = 0f;
            float[] widths = { 1f, 0.68f, 0.4f };
            float[] heights = { 0.42f, 0.42f, 0.36f };
            Color[] cols = { colA, colB, colC };
            for (int i = 0; i < 3; i++)
            {
                float sh = w * heights[i];
                B(h, new Vector3(0, y + sh * 0.5f, 0), new Vector3(w * widths[i], sh, w * widths[i]), cols[i]);
                y += sh;
            }
            // The two side dots sit 0.003 past the base tier's front face at 0.5 w. The centre
            // dot, 0.63 w up, sits 0.003 past the second tier's front face at 0.34 w.
            foreach (float s in new[] { -1f, 1f })
                B(h, new Vector3(s * w * 0.22f, w * 0.21f, w * 0.5f + 0.003f), new Vector3(w * 0.14f, w * 0.14f, 0.006f), Color.white);
            B(h, new Vector3(0, w * 0.63f, w * 0.34f + 0.003f), new Vector3(w * 0.12f, w * 0.12f, 0.006f), colC);
            B(h, new Vector3(0, y + w * 0.15f, 0), new Vector3(w * 0.34f, w * 0.3f, w * 0.34f), Color.white); // pompom
        }

        /// <summary>
        /// A band 0.32 w high carries a jewelled rim, four corner points with glow-flagged gems at
        /// (±0.35 w, ±0.35 w), and a taller front point. Further gems sit 0.004 in front of the
        /// front and side faces of the 0.9 w band.
        /// </summary>
        static void AccCrown(Transform h, float w)
        {
            var gold = C("e8b84a"); var gem = C("");
            float band = w * 0.32f;
            B(h, new Vector3(0, band * 0.5f, 0), new Vector3(w * 0.9f, band, w * 0.9f), gold);
            B(h, new Vector3(0, band + w * 0.03f, 0), new Vector3(w * 0.72f, w * 0.06f, w * 0.72f), C("b8203a"));
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                {
                    B(h, new Vector3(sx * w * 0.35f, band + w * 0.12f, sz * w * 0.35f), new Vector3(w * 0.2f, w * 0.24f, w * 0.2f), gold);
                    B(h, new Vector3(sx * w * 0.35f, band + w * 0.27f, sz * w * 0.35f), new Vector3(w * 0.1f, w * 0.08f, w * 0.1f), gem, true);
                }
            B(h, new Vector3(0, band + w * 0.14f, w * 0.39f), new Vector3(w * 0.18f, w * 0.28f, w * 0.12f), gold);
            B(h, new Vector3(0, band * 0.5f, w * 0.45f + 0.004f), new Vector3(w * 0.2f, w * 0.18f, 0.008f), C(""), true);
            foreach (float s in new[] { -1f, 1f })
                B(h, new Vector3(s * (w * 0.45f + 0.004f), band * 0.5f, 0), new Vector3(0.008f, w * 0.15f, w * 0.15f), C("4ab0ff"), true);
        }

        /// <summary>
        /// The brim is at least 0.01 thick, even on tiny heads. The crown is 0.78 w tall and
        /// centred at brim + 0.39 w so it rests on the brim. A ribbon 0.03 w wider wraps its base,
        /// and a glint sits just past the ribbon's right face at 0.345 w.
        /// </summary>
        static void AccTopHat(Transform h, float w)
        {
            var felt = C(""); var ribbon = C("c8303a");
            float brim = Mathf.Max(0.01f, w * 0.09f);
            B(h, new Vector3(0, brim * 0.5f, 0), new Vector3(w, brim, w), felt);
            B(h, new Vector3(0, brim + w * 0.39f, 0), new Vector3(w * 0.66f, w * 0.78f, w * 0.66f), felt);
            B(h, new Vector3(0, brim + w * 0.08f, 0), new Vector3(w * 0.69f, w * 0.15f, w * 0.69f), ribbon);
            B(h, new Vector3(w * 0.345f + 0.003f, brim + w * 0.09f, w * 0.08f), new Vector3(0.006f, w * 0.14f, w * 0.14f), C(""), true);
        }

        /// <summary>
        /// A 0.1 w brim carries four tiers that narrow from 0.72 to 0.2 w and shift back by up to
        /// 0.15 w, so the point bends backward; the total height is the brim plus 1.14 w. Tier
        /// colours alternate. The front and side stars sit 0.003 in front of the tier faces, and
        /// one star sits at the tip, 0.2 w behind.
        /// </summary>
        static void AccWizardHat(Transform h, float w)
        {
            var cloth = C(""); var cloth2 = C(""); var star = C("");
            float brim = w * 0.1f;
            B(h, new Vector3(0, brim * 0.5f, 0), new Vector3(w, brim, w), cloth);
            float y = brim;
            float[] widths = { 0.72f, 0.52f, 0.34f, 0.2f };
            float[] heights = { 0.32f, 0.3f, 0.28f, 0.24f };
            float[] lean = { 0f, -0.03f, -0.08f, -0.15f };
            for (int i = 0; i < 4; i++)
            {
                float sh = w * heights[i];
                B(h, new Vector3(0, y + sh * 0.5f, w * lean[i]), new Vector3(w * widths[i], sh, w * widths[i]), i % 2 == 0 ? cloth2 : cloth);
                y += sh;
            }
            B(h, new Vector3(0, brim + w * 0.05f, 0), new Vector3(w * 0.74f, w * 0.08f, w * 0.74f), star);
            B(h, new Vector3(0, brim + w * 0.2f, w * 0.36f + 0.003f), new Vector3(w * 0.16f, w * 0.16f, 0.006f), star, true);
            B(h, new Vector3(w * 0.26f + 0.003f, brim + w * 0.45f, -w * 0.03f), new Vector3(0.006f, w * 0.08f, w * 0.08f), star, true);
            B(h, new Vector3(0, y + w * 0.03f, -w * 0.2f), new Vector3(w * 0.1f, w * 0.06f, w * 0.1f), star, true);
        }

        /// <summary>
        /// Two overlapping boxes, m and 0.82 m wide, round the fruit off to about m across. A
        /// highlight sits 0.002 in front, with a stem on top and a leaf rolled -15°.
        /// </summary>
        static void AccTangerine(Transform h, float m)
        {
            var peel = C("");
            B(h, new Vector3(0, m * 0.41f, 0), new Vector3(m, m * 0.82f, m), peel);
            B(h, new Vector3(0, m * 0.5f, 0), new Vector3(m * 0.82f, m, m * 0.82f), peel);
            B(h, new Vector3(-m * 0.22f, m * 0.68f, m * 0.5f + 0.002f), new Vector3(m * 0.2f, m * 0.18f, 0.005f), C("ffc070"));
            B(h, new Vector3(0, m + m * 0.04f, 0), new Vector3(m * 0.12f, m * 0.12f, m * 0.12f), C(""));
            B(h, new Vector3(m * 0.16f, m + 0.004f, 0), new Vector3(m * 0.35f, m * 0.08f, m * 0.18f), C("")).transform.localRotation = Quaternion.Euler(0, 0, -15f);
        }

        /// <summary>
        /// The crown height is 0.3 of the cap width, clamped to 0.03–0.06. The white front panel
        /// sits at depth * 0.4 + 0.003, just past the lower crown box, whose front is at -0.05 +
        /// 0.45 = 0.4 of the depth.
        /// </summary>
        static void AccCap(Transform acc, PetFit f)
        {
            var red = C("d0433a"); var visor = C("a02e28");
            float w = f.capW, depth = f.capD;
            float crown = Mathf.Clamp(w * 0.3f, 0.03f, 0.06f);
            var cap = P(acc, new Vector3(0, f.topY - 0.004f, f.capZ), "Cap");
            B(cap, new Vector3(0, crown * 0.325f, -depth * 0.05f), new Vector3(w, crown * 0.65f, depth * 0.9f), red);
            B(cap, new Vector3(0, crown * 0.825f, -depth * 0.08f), new Vector3(w * 0.78f, crown * 0.35f, depth * 0.7f), red);
            B(cap, new Vector3(0, crown + 0.006f, -depth * 0.08f), Vector3.one * Mathf.Min(0.03f, w * 0.2f), Color.white);
            B(cap, new Vector3(0, crown * 0.35f, depth * 0.4f + 0.003f), new Vector3(w * 0.46f, crown * 0.42f, 0.006f), Color.white);
            B(cap, new Vector3(0, crown * 0.35f, depth * 0.4f + 0.007f), new Vector3(w * 0.16f, crown * 0.2f, 0.004f), C(""), true);
            // The visor runs from the crown front z0 to z1. z1 is at least 0.82 of the depth and
            // at least 0.02 past faceZ measured from capZ. Caramelo (capD 0.1104, capZ 0.048,
            // faceZ 0.156) gives z1 = max(0.0905, 0.128) = 0.128, so the visor is 0.0838 long.
            float z0 = depth * 0.4f;
            float z1 = Mathf.Max(depth * 0.82f, f.faceZ - f.capZ + 0.02f);
            B(cap, new Vector3(0, 0.007f, (z0 + z1) * 0.5f), new Vector3(w * 0.84f, 0.014f, z1 - z0), visor); // aba
        }

        /// <summary>
        /// The pivot is at head height 0 and z capZ, so sinkY and topY act as absolute head-space
        /// heights. The knit body runs from sinkY up to topY + 0.012 and is at least 0.02 tall;
        /// Salsicha with hs 0.24 gives 0.192 - 0.1378 = 0.0542. A thin stripe rings its middle,
        /// then come a cuff clamped to 0.025–0.06, a half-height top and a pompom clamped to
        /// 0.035–0.07.
        /// </summary>
        static void AccBeanie(Transform acc, PetFit f)
        {
            var knit = C(""); var stripe = C(""); var cuff = C("");
            float w = f.capW + 0.008f, depth = f.capD + 0.008f;
            var beanie = P(acc, new Vector3(0, 0, f.capZ), "Beanie");
            float sink = Mathf.Max(0.02f, f.topY + 0.012f - f.sinkY);
            B(beanie, new Vector3(0, f.sinkY + sink * 0.5f, 0), new Vector3(w, sink, depth), knit);
            B(beanie, new Vector3(0, f.sinkY + sink * 0.5f, 0), new Vector3(w + 0.004f, Mathf.Min(0.012f, sink * 0.4f), depth + 0.004f), stripe);
            float layer = Mathf.Clamp(w * 0.22f, 0.025f, 0.06f);
            float y = f.topY + 0.012f;
            B(beanie, new Vector3(0, y + layer * 0.5f, 0), new Vector3(w * 0.92f, layer, depth * 0.9f), cuff);
            y += layer;
            B(beanie, new Vector3(0, y + layer * 0.25f, 0), new Vector3(w * 0.6f, layer * 0.5f, depth * 0.58f), knit);
            y += layer * 0.5f;
            float pom = Mathf.Clamp(w * 0.28f, 0.035f, 0.07f);
            B(beanie, new Vector3(0, y + pom * 0.42f, 0), Vector3.one * pom, stripe);
        }

        /// <summary>
        /// Lens size comes from the eye half-sizes plus margins. Dog eyes (0.025 each way) give
        /// lenses 0.072 wide and 0.062 tall, placed 0.006 in front of eyeFrontZ.
        /// </summary>
        static void AccSunglasses(Transform acc, PetFit f)
        {
            var frame = C("1a1420");
            float lensW = f.eyeHW * 2f + 0.022f;
            float lensH = f.eyeHH * 2f + 0.012f;
            float z = f.eyeFrontZ + 0.006f;
            float armY = f.eyeY + lensH * 0.3f;
            foreach (float s in new[] { -1f, 1f })
            {
                B(acc, new Vector3(s * f.eyeX, f.eyeY, z), new Vector3(lensW, lensH, 0.012f), frame);
                B(acc, new Vector3(s * f.eyeX - lensW * 0.22f, f.eyeY + lensH * 0.2f, z + 0.007f), new Vector3(lensW * 0.25f, lensH * 0.22f, 0.004f), C(""));
                // A connector fills the space between each lens's outer edge and the head side,
                // but only when that gap is over 0.004. Caramelo gives 0.12 + 0.006 - (0.0528 +
                // 0.036) = 0.0372, so it is drawn.
                float inner = f.eyeX + lensW * 0.5f;
                float gap = f.sideX + 0.006f - inner;
                if (gap > 0.004f)
                    B(acc, new Vector3(s * (inner + gap * 0.5f), armY, z - 0.002f), new Vector3(gap, 0.01f, 0.01f), frame);
                // The arm sits 0.006 outside the head side and runs 0.08 back, centred 0.045
                // behind the lens plane.
                B(acc, new Vector3(s * (f.sideX + 0.006f), armY, z - 0.045f), new Vector3(0.01f, 0.01f, 0.08f), frame); // haste
            }
            // The nose bridge is drawn only when the lenses leave space between them. Caramelo
            // gives 2 * 0.0528 - 0.072 + 0.004 = 0.0376.
            float bridge = f.eyeX * 2f - lensW + 0.004f;
            if (bridge > 0.004f)
                B(acc, new Vector3(0, f.eyeY + lensH * 0.25f, z), new Vector3(bridge, 0.01f, 0.01f), frame);
        }

        static void AccGoggles(Transform acc, PetFit f)
        {
            var strap = C(""); var rim = C("b08a4a"); var lens = C("7fe0ff");
            float eyeTop = f.eyeY + f.eyeHH;
            float room = f.blockTop - eyeTop;
            // The strap sits halfway between the eye tops and the head top when there is at least
            // 0.045 of room, otherwise at eye height. Caramelo has eye top 0.1258 and block top
            // 0.18, so room is 0.0542 and y is 0.1529. The capybara has only 0.225 - 0.2025 =
            // 0.0225 of room, so its strap drops to eyeY, 0.18.
            float y = room >= 0.045f ? eyeTop + room * 0.5f : f.eyeY;
            // The strap wraps the head 0.006 beyond each side and each end, and its height scales
            // with u.
            B(acc, new Vector3(0, y, f.headZc), new Vector3(f.sideX * 2f + 0.012f, 0.024f * f.u, f.headD + 0.012f), strap);
            // Lens size follows sideX rather than eye size, so the goggles stay in proportion to
            // the head's width.
            float lensW = f.sideX * 0.4f, lensH = f.sideX * 0.32f;
            foreach (float s in new[] { -1f, 1f })
            {
                B(acc, new Vector3(s * f.eyeX, y, f.faceZ + 0.009f), new Vector3(lensW, lensH, 0.018f), rim);
                B(acc, new Vector3(s * f.eyeX, y, f.faceZ + 0.02f), new Vector3(lensW * 0.7f, lensH * 0.68f, 0.006f), lens, true);
                B(acc, new Vector3(s * f.eyeX - lensW * 0.15f, y + lensH * 0.12f, f.faceZ + 0.024f), new Vector3(lensW * 0.18f, lensH * 0.18f, 0.003f), Color.white, true);
            }
        }

        /// <summary>
        /// Draws a band h tall starting 0.006 below the head bottom and 0.013 larger than the head
        /// block on every side. It returns that bottom y and gives the band's front z through
        /// front. For Caramelo (headZc 0.048, headD 0.216) front is 0.048 + 0.121 = 0.169.
        /// </summary>
        static float AccRing(Transform acc, PetFit f, float h, Color c, out float front)
        {
            float y = f.bottomY - 0.006f;
            B(acc, new Vector3(0, y + h * 0.5f, f.headZc), new Vector3(f.sideX * 2f + 0.026f, h, f.headD + 0.026f), c);
            front = f.headZc + (f.headD + 0.026f) * 0.5f;
            return y;
        }

        // kind: 1 coleira com sino, 2 cachecol, 3 coleira com plaquinha
        static void AccNeck(Rig rig, PetFit f, Transform acc, int kind)
        {
            // kind selects the colour and the thickness: the scarf band is 0.046 tall and the
            // collars 0.032.
            Color band = kind == 1 ? C("e8433f") : kind == 2 ? C("") : C("");
            float h = kind == 2 ? 0.046f : 0.032f;
            float u = f.u;
            Transform node;
            float y, front, z;
            // With a ruff, which only the spitz has, the band becomes a flat strip across the
            // chest in body space at chestTop - 0.016 and chestZ, with a side piece on each end,
            // instead of a ring under the head. y and front are then node-local: the strip's
            // bottom is at -h/2 and its front at 0.012.
            if (f.ruff)
            {
                node = P(rig.body, new Vector3(0, f.chestTop - 0.016f, f.chestZ), "AccNeck");
                B(node, new Vector3(0, 0, 0.006f), new Vector3(f.chestW + 0.012f, h, 0.012f), band);
                foreach (float s in new[] { -1f, 1f })
                    B(node, new Vector3(s * (f.chestW * 0.5f + 0.03f), 0, -0.005f), new Vector3(0.06f, h, 0.012f), band);
                y = -h * 0.5f;
                front = 0.012f;
            }
            else
            {
                node = acc;
                y = AccRing(acc, f, h, band, out front);
            }
            // Pendants hang 0.018 u in front of the chest strip, or 0.01 inside the ring's front
            // so they stay attached to it.
            z = f.ruff ? front + 0.018f * u : front - 0.01f;
            // Bell collar: a loop, a glow-flagged bell and a slot, all sized by u, so a bird's
            // bell is about 60% of a standard quadruped's.
            if (kind == 1)
            {
                B(node, new Vector3(0, y - 0.004f, z), new Vector3(0.014f * u, 0.01f, 0.014f * u), C("c8a040"));
                B(node, new Vector3(0, y - 0.02f * u, z), new Vector3(0.036f * u, 0.034f * u, 0.036f * u), C(""), true); // sino
                B(node, new Vector3(0, y - 0.03f * u, z + 0.018f * u), new Vector3(0.026f * u, 0.006f, 0.004f), C(""));
                return;
            }
            // Tag collar: two studs on the band front, a hanger, and a tag made of a centre piece
            // and two side pieces with a glow-flagged mark.
            if (kind == 3)
            {
                foreach (float s in new[] { -1f, 1f })
                    B(node, new Vector3(s * 0.03f * u, y + h * 0.5f, front + 0.002f), new Vector3(0.012f, 0.012f, 0.006f), C("d8dce8"), true);
                float tagZ = f.ruff ? front + 0.006f : front - 0.002f;
                B(node, new Vector3(0, y - 0.005f, tagZ - 0.002f), new Vector3(0.012f * u, 0.012f, 0.008f), C("c8a040"));
                B(node, new Vector3(0, y - 0.022f * u, tagZ), new Vector3(0.024f * u, 0.016f * u, 0.008f), C("e8ecf4"));
                foreach (float s in new[] { -1f, 1f })
                    B(node, new Vector3(s * 0.016f * u, y - 0.022f * u, tagZ), new Vector3(0.014f * u, 0.024f * u, 0.008f), C("e8ecf4"));
                B(node, new Vector3(0, y - 0.022f * u, tagZ + 0.005f), new Vector3(0.012f * u, 0.006f * u, 0.003f), C(""), true);
                return;
            }
            // Scarf: a knot set to one side (0.22 of chestW on the ruff, otherwise 0.42 of sideX)
            // and two ends hanging from pivots rolled 8° and -10°. The second end is 0.012 u
            // shorter (0.058 u against 0.07 u), and each ends in a fringe block.
            var fringe = C("");
            float knotX = f.ruff ? f.chestW * 0.22f : f.sideX * 0.42f;
            B(node, new Vector3(knotX, y + h * 0.5f, f.ruff ? front + 0.006f : front + 0.004f), new Vector3(0.03f * u, h * 1.05f, 0.012f), band);
            for (int r = 0; r < 2; r++)
            {
                var end = P(node, new Vector3(knotX + (r == 0 ? -0.01f : 0.012f) * u, y, f.ruff ? front + 0.008f : front - 0.006f), "ScarfEnd");
                end.localRotation = Quaternion.Euler(0, 0, r == 0 ? 8f : -10f);
                float endLen = (0.07f - r * 0.012f) * u;
                B(end, new Vector3(0, -endLen * 0.5f, 0), new Vector3(0.03f * u, endLen, 0.014f), band);
                B(end, new Vector3(0, -endLen - 0.005f * u, 0), new Vector3(0.032f * u, 0.012f * u, 0.016f), fringe);
            }
            // Only the ring version gets the thin fringe line around the middle of the band.
            if (!f.ruff)
                B(acc, new Vector3(0, y + h * 0.5f, f.headZc), new Vector3(f.sideX * 2f + 0.03f, 0.008f, f.headD + 0.03f), fringe);
        }

        /// <summary>
        /// Pets without a ruff first get a thin 0.024 ring around the head base. The bib itself
        /// hangs from a chest pivot in body space just above chestTop.
        /// </summary>
        static void AccBandana(Rig rig, PetFit f, Transform acc)
        {
            var red = C("d0433a"); var dots = C("");
            if (!f.ruff)
                AccRing(acc, f, 0.024f, red, out _);
            var chest = P(rig.body, new Vector3(0, f.chestTop + 0.01f, f.chestZ + 0.004f), "AccChest");
            // Row height scales with u, capped at 1.1, so the capybara's 1.25 gives 0.0264. The
            // four rows hang downward from the pivot and taper to 18% of 0.78 chestW.
            float row = 0.024f * Mathf.Min(f.u, 1.1f);
            float w = f.chestW * 0.78f;
            float[] taper = { 1f, 0.72f, 0.44f, 0.18f };
            for (int i = 0; i < 4; i++)
                B(chest, new Vector3(0, -i * row - row * 0.5f, 0), new Vector3(w * taper[i], row, 0.008f), red);
            // Three dots form a triangle: two on the second row and one on the third.
            foreach (float s in new[] { -1f, 1f })
                B(chest, new Vector3(s * w * 0.22f, -row * 1.5f, 0.005f), new Vector3(0.01f, 0.01f, 0.003f), dots);
            B(chest, new Vector3(0, -row * 2.5f, 0.005f), new Vector3(0.01f, 0.01f, 0.003f), dots);
        }

        /// <summary>
        /// The knot sits 0.008 in front of chestZ and below chestTop, by a fixed 0.03 on birds and
        /// by 0.026 u otherwise. Each side has an inner loop and a taller outer lobe.
        /// </summary>
        static void AccBowTie(Rig rig, PetFit f)
        {
            float u = f.u;
            var red = C("a8243a"); var knot = C("7a1828");
            var chest = P(rig.body, new Vector3(0, f.chestTop - (f.bird ? 0.03f : 0.026f * u), f.chestZ + 0.008f), "AccChest");
            B(chest, Vector3.zero, new Vector3(0.026f * u, 0.024f * u, 0.016f), knot);
            foreach (float s in new[] { -1f, 1f })
            {
                B(chest, new Vector3(s * 0.026f * u, 0, 0), new Vector3(0.03f * u, 0.036f * u, 0.012f), red);
                B(chest, new Vector3(s * 0.047f * u, 0, -0.001f), new Vector3(0.018f * u, 0.046f * u, 0.01f), red);
            }
        }

        /// <summary>
        /// Uses only values that QuadFit sets (backY, backFrontZ, bodyW, bodyH, bodyL), and
        /// PetAccFits keeps it off birds, which never set them. The length is 62% of the body,
        /// capped at 0.3; Caramelo's 0.46 gives 0.2852. The cloth starts at the neck end and runs
        /// back, with side drapes that drop 0.32 of the body height and have trimmed hems.
        /// </summary>
        static void AccCape(Rig rig, PetFit f)
        {
            var red = C("c8202a"); var dark = C("8a1020"); var gold = C("e8b84a");
            float capeLen = Mathf.Min(f.bodyL * 0.62f, 0.3f);
            float w = f.bodyW + 0.02f;
            var back = P(rig.body, new Vector3(0, f.backY, f.backFrontZ - 0.004f), "AccBack");
            B(back, new Vector3(0, 0.008f, -capeLen * 0.5f), new Vector3(w, 0.016f, capeLen), red);
            B(back, new Vector3(0, 0.002f, -capeLen + 0.015f), new Vector3(w + 0.004f, 0.02f, 0.03f), gold);
            foreach (float s in new[] { -1f, 1f })
            {
                float drop = f.bodyH * 0.32f;
                B(back, new Vector3(s * (w * 0.5f + 0.004f), 0.012f - drop * 0.5f, -capeLen * 0.5f), new Vector3(0.012f, drop, capeLen * 0.9f), dark);
                B(back, new Vector3(s * (w * 0.5f + 0.004f), 0.012f - drop, -capeLen * 0.5f), new Vector3(0.014f, 0.012f, capeLen * 0.9f), gold);
            }
            B(back, new Vector3(0, 0.022f, -0.012f), new Vector3(0.03f * f.u, 0.016f, 0.024f), gold, true); // broche
        }

        /// <summary>
        /// Uses the same QuadFit-only values as the cape. The bag is 62% of the body width, 42% of
        /// its height and at most 0.15 deep, centred 8% of the length behind the body centre. A
        /// flap, a pocket and a glow-flagged buckle sit on top and front, and four straps run down
        /// both flanks, fore and aft of the bag.
        /// </summary>
        static void AccBackpack(Rig rig, PetFit f)
        {
            var bag = C("b8743a"); var strap = C(""); var flap = C("d9944a");
            float w = f.bodyW * 0.62f;
            float h = f.bodyH * 0.42f;
            float depth = Mathf.Min(f.bodyL * 0.3f, 0.15f);
            var back = P(rig.body, new Vector3(0, f.backY, -f.bodyL * 0.08f), "AccBack");
            B(back, new Vector3(0, h * 0.5f - 0.004f, 0), new Vector3(w, h, depth), bag);
            B(back, new Vector3(0, h - 0.002f, depth * 0.08f), new Vector3(w * 1.04f, 0.016f, depth * 0.9f), flap);
            B(back, new Vector3(0, h * 0.8f, depth * 0.5f + 0.004f), new Vector3(w * 0.3f, h * 0.36f, 0.008f), flap);
            B(back, new Vector3(0, h * 0.68f, depth * 0.5f + 0.009f), new Vector3(0.012f, 0.012f, 0.004f), C(""), true);
            B(back, new Vector3(0, h * 0.32f, -depth * 0.5f - 0.012f), new Vector3(w * 0.7f, h * 0.45f, 0.024f), strap);
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                    B(back, new Vector3(sx * (f.bodyW * 0.5f + 0.006f), -f.bodyH * 0.28f, sz * depth * 0.3f), new Vector3(0.012f, f.bodyH * 0.6f, 0.022f), strap);
        }

        static void AccEar(Rig rig, PetFit f, Transform acc, bool bow)
        {
            // acc 1 (the bow) goes on the left, side -1, and acc 7 (the flower) on the right.
            float side = bow ? -1f : 1f;
            Transform node;
            float size;
            // Birds have no ear pivots here, so the node sits on top of the head, 0.42 of sideX to
            // one side. The bow tilts 18° outward and the flower tips back 55°.
            if (f.bird)
            {
                size = f.u;
                node = P(acc, new Vector3(side * f.sideX * 0.42f, f.topY + 0.012f * size, f.topZ - 0.005f), bow ? "AccBow" : "AccFlower");
                node.localRotation = bow ? Quaternion.Euler(0, 0, side * -18f) : Quaternion.Euler(-55f, 0, 0);
            }
            else
            {
                // On quadrupeds the size is u capped at 1.05, then 80% of that: the capybara's
                // 1.25 gives 0.84 and a standard head gives 0.8.
                size = Mathf.Min(f.u, 1.05f) * 0.8f;
                var ear = bow ? rig.earL : rig.earR;
                // earBow is in ear-pivot space, so the decoration follows that ear's rotation.
                // With earHang its x is mirrored so it lands outside each hanging ear's 0.03 face,
                // and the node is yawed ±90° to face sideways.
                var at = f.earBow;
                if (f.earHang) at.x *= side;
                if (ear != null)
                    node = P(ear, at, bow ? "AccBow" : "AccFlower");
                else
                    node = P(acc, new Vector3(side * f.sideX * 0.5f, f.topY + 0.016f, f.topZ), bow ? "AccBow" : "AccFlower");
                if (f.earHang) node.localRotation = Quaternion.Euler(0, side * 90f, 0);
            }
            if (bow)
            {
                AccBowShape(node, size, C(""), C("d02a4a"));
                return;
            }
            AccFlowerShape(node, size, C(""), C(""));
        }

        /// <summary>
        /// Every size scales with s: a cube knot, two loops rolled ±12°, smaller outer lobes, and
        /// two tails angled ∓15° below the knot.
        /// </summary>
        static void AccBowShape(Transform n, float s, Color col, Color knot)
        {
            B(n, Vector3.zero, new Vector3(0.03f * s, 0.03f * s, 0.03f * s), knot);
            foreach (float side in new[] { -1f, 1f })
            {
                B(n, new Vector3(side * 0.03f * s, 0.004f * s, 0), new Vector3(0.035f * s, 0.045f * s, 0.022f * s), col).transform.localRotation = Quaternion.Euler(0, 0, side * 12f);
                B(n, new Vector3(side * 0.055f * s, 0.006f * s, 0), new Vector3(0.025f * s, 0.032f * s, 0.02f * s), col);
                B(n, new Vector3(side * 0.012f * s, -0.03f * s, 0.002f), new Vector3(0.014f * s, 0.03f * s, 0.012f * s), col).transform.localRotation = Quaternion.Euler(0, 0, side * -15f);
            }
        }

        /// <summary>
        /// A glow-flagged centre, four petals on the axes and four paler diagonal petals set behind
        /// them, plus a leaf at the lower right, all scaled by s.
        /// </summary>
        static void AccFlowerShape(Transform n, float s, Color petal, Color mid)
        {
            B(n, Vector3.zero, new Vector3(0.03f * s, 0.03f * s, 0.02f * s), mid, true);
            foreach (var dir in new[] { new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1) })
                B(n, new Vector3(dir.x * 0.03f * s, dir.y * 0.03f * s, -0.003f), new Vector3(0.03f * s, 0.03f * s, 0.016f * s), petal);
            foreach (var dir in new[] { new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1) })
                B(n, new Vector3(dir.x * 0.02f * s, dir.y * 0.02f * s, -0.005f), new Vector3(0.02f * s, 0.02f * s, 0.012f * s), Color.Lerp(petal, Color.white, 0.35f));
            B(n, new Vector3(0.036f * s, -0.034f * s, -0.006f), new Vector3(0.03f * s, 0.016f * s, 0.01f * s), C("4aa040")); // folha
        }

        /// <summary>
        /// A rectangular ring of stems on the head top reaches 0.78 of sideX to each side and 0.36
        /// of headD to front and back. Flowers sit on the 3 by 3 grid of its corners and edge
        /// midpoints, with the centre skipped, which gives eight flowers.
        /// </summary>
        static void AccFlowerCrown(Transform acc, PetFit f)
        {
            var stem = C("4aa040");
            float hx = f.sideX * 0.78f;
            float hz = f.headD * 0.36f;
            float y = f.topY + 0.004f;
            var crown = P(acc, new Vector3(0, y, f.topZ), "FlowerCrown");
            foreach (float s in new[] { -1f, 1f })
                B(crown, new Vector3(0, 0, s * hz), new Vector3(hx * 2f, 0.01f, 0.012f), stem);
            foreach (float s in new[] { -1f, 1f })
                B(crown, new Vector3(s * hx, 0, 0), new Vector3(0.012f, 0.01f, hz * 2f), stem);
            Color[] petals = { C(""), C("f8f4ec"), C(""), C("") };
            int n = 0;
            for (int x = -1; x <= 1; x++)
                for (int z = -1; z <= 1; z++)
                {
                    if (x == 0 && z == 0) continue;
                    // n runs through the four petal colours twice over the eight flowers. A
                    // flower's centre uses petals[2] unless its own petals already do.
                    var col = petals[n++ % petals.Length];
                    var at = new Vector3(x * hx, 0.008f, z * hz);
                    B(crown, at, new Vector3(0.026f, 0.014f, 0.026f), col);
                    B(crown, at + new Vector3(0, 0.009f, 0), new Vector3(0.01f, 0.006f, 0.01f), col == petals[2] ? C("") : petals[2], true);
                }
        }

        /// <summary>
        /// Three feathers 0.018 apart are rolled +22°, 0° and -22°. The outer two pitch back 28°
        /// and the middle one 22°, and each is built from a base, a paler middle and a glow-flagged
        /// tip.
        /// </summary>
        static void AccPlume(Transform acc, PetFit f)
        {
            Color[] cols = { C(""), C(""), C("e8433f") };
            var plume = P(acc, new Vector3(0, f.topY - 0.004f, f.topZ - 0.02f), "Plume");
            for (int i = -1; i <= 1; i++)
            {
                var feather = P(plume, new Vector3(i * 0.018f, 0, 0), "Feather");
                feather.localRotation = Quaternion.Euler(-22f - Mathf.Abs(i) * 6f, 0, -i * 22f);
                var col = cols[i + 1];
                B(feather, new Vector3(0, 0.025f, 0), new Vector3(0.018f, 0.05f, 0.012f), col);
                B(feather, new Vector3(0, 0.064f, 0), new Vector3(0.014f, 0.032f, 0.01f), Color.Lerp(col, Color.white, 0.3f));
                B(feather, new Vector3(0, 0.086f, 0), new Vector3(0.01f, 0.014f, 0.008f), Color.white, true);
            }
            B(plume, new Vector3(0, 0.006f, 0), new Vector3(0.05f, 0.014f, 0.03f), C("e8b84a"));
        }

        /// <summary>
        /// Only cats pass PetAccFits for this index. The band at 0.2 up the tail pivot sits just
        /// below the cat's tip cube at 0.26, and the bow pivot is turned 180° so it faces back,
        /// 0.036 behind the band.
        /// </summary>
        static void AccTailBow(Rig rig, PetFit f)
        {
            if (rig.tail == null) return;
            var ribbon = C("");
            var band = P(rig.tail, new Vector3(0, 0.2f, -0.04f), "AccTail");
            B(band, Vector3.zero, new Vector3(0.064f, 0.03f, 0.064f), C("d02a6a"));
            var bow = P(band, new Vector3(0, 0, -0.036f), "Bow");
            bow.localRotation = Quaternion.Euler(0, 180f, 0);
            AccBowShape(bow, 0.8f, ribbon, C("d02a6a"));
        }

        // ------------------------------------------------------------------------------ montarias
        public static Rig BuildMount(Transform parent, MountDef d, int coat = -1, int mane = -1)
        {
            var rig = new Rig();
            // All mount geometry hangs from this "Mount" pivot at the parent's origin.
            rig.root = P(parent, Vector3.zero, "Mount");
            // Ground mounts resolve their look from the coat and mane indices (-1 by default,
            // passed on to MountCoats.Resolve). They then pick a builder by variant: 1 is the
            // turtle, 2 the cat, 6 the capybara, and anything else the horse.
            if (!d.fly)
            {
                MountLook look = MountCoats.Resolve(d, coat, mane);
                switch (d.variant)
                {
                    case 1: BuildTurtle(rig, d, look); break;
                    case 2: BuildCatMount(rig, d, look); break;
                    case 6: BuildCapybara(rig, d, look); break;
                    default: BuildHorse(rig, d, look); break;
                }
                // Only ground mounts are marked gaited and scaled.
                rig.gaited = true;
                // Each builder sets rig.scale (1.38 horse, 1.3 turtle, 1.35 cat, 1.4 capybara).
                // Scaling after building keeps every cube offset in unscaled units.
                rig.root.localScale = Vector3.one * rig.scale;
                // Lays the reins once at spawn. Only the horse adds reins and bits, so for the
                // other mounts UpdateReins returns at its first check.
                UpdateReins(rig);
                return rig;
            }
            // Flying mounts skip MountCoats, scaling and reins. Variant 3 is the griffin, 5 is the
            // night dragon, and any other flying variant gets the scarlet dragon.
            if (d.variant == 3) BuildGriffin(rig, d);
            else BuildDragon(rig, d, d.variant == 5);
            return rig;
        }

        /// <summary>
        /// Works like B but replaces the cube's shared material when one is given. The colour still
        /// goes to B, and a null material keeps B's default.
        /// </summary>
        static GameObject F(Transform p, Vector3 pos, Vector3 size, Material m, Color c)
        {
            var go = B(p, pos, size, c);
            if (m != null) go.GetComponent<MeshRenderer>().sharedMaterial = m;
            return go;
        }

        /// <summary>
        /// Builds a two-joint leg: an upper pivot on the body pitched restUp, and a lower pivot
        /// upLen down it pitched restLow. Each call adds one entry to both lists, so legs[i] and
        /// legLow[i] belong to the same leg. A hind leg with 12° and -12° keeps its lower part
        /// vertical.
        /// </summary>
        static Transform LegJoint(Rig rig, Vector3 at, float restUp, float upLen, float restLow, out Transform low)
        {
            var up = P(rig.body, at, "Leg");
            up.localRotation = Quaternion.Euler(restUp, 0, 0);
            low = P(up, new Vector3(0, -upLen, 0), "LegLow");
            low.localRotation = Quaternion.Euler(restLow, 0, 0);
            rig.legs.Add(up);
            rig.legLow.Add(low);
            return up;
        }

        /// <summary>
        /// top is the body-space height of the back and hw its half-width; bottom is the belly line
        /// the girth reaches. Blanket, trim, seat, front pommel with knob, and the rear block are
        /// always built, and simple skips the side flaps, girth and stirrups.
        /// </summary>
        static void Saddle(Rig rig, float top, float hw, float len, float bottom, Color blanket, Color trim, bool simple = false)
        {
            var body = rig.body;
            var leather = C("6a3418");
            var pommel = C("");
            var strap = C("");
            var stirrup = C("");
            // The trim layer is wider and longer but 0.005 lower, so it shows as a border under
            // the blanket.
            B(body, new Vector3(0, top + 0.015f, 0), new Vector3(hw * 2f + 0.06f, 0.03f, len + 0.12f), blanket);
            B(body, new Vector3(0, top + 0.01f, 0), new Vector3(hw * 2f + 0.08f, 0.02f, len + 0.16f), trim);
            B(body, new Vector3(0, top + 0.055f, 0), new Vector3(0.36f, 0.05f, len), leather);
            B(body, new Vector3(0, top + 0.11f, len * 0.45f), new Vector3(0.24f, 0.08f, 0.08f), pommel);
            B(body, new Vector3(0, top + 0.17f, len * 0.5f), new Vector3(0.06f, 0.06f, 0.06f), pommel);
            B(body, new Vector3(0, top + 0.11f, -len * 0.47f), new Vector3(0.3f, 0.09f, 0.06f), pommel);
            // seatTop is in unscaled root space. For the horse it is 1.05 + 0.27 + 0.08 = 1.40,
            // before the root scale applies.
            rig.seatTop = rig.bodyY + top + 0.08f;
            // The hand pivots at the pommel are the rein end points that UpdateReins reads.
            rig.handL = P(body, new Vector3(-0.07f, top + 0.13f, len * 0.5f), "RedeaL");
            rig.handR = P(body, new Vector3(0.07f, top + 0.13f, len * 0.5f), "RedeaR");
            if (simple) return;
            foreach (float s in new[] { -1f, 1f })
            {
                B(body, new Vector3(s * (hw + 0.015f), top - 0.12f, 0), new Vector3(0.025f, 0.24f, len + 0.1f), blanket);
                B(body, new Vector3(s * (hw + 0.018f), top - 0.235f, 0), new Vector3(0.03f, 0.025f, len + 0.12f), trim);
                B(body, new Vector3(s * (hw + 0.04f), top - 0.13f, 0.02f), new Vector3(0.03f, 0.26f, len * 0.72f), leather);
                // The girth strap spans from top to bottom; the horse's 0.27 and -0.34 give a
                // strap 0.61 tall centred at -0.035.
                B(body, new Vector3(s * (hw + 0.005f), (top + bottom) * 0.5f, 0.18f), new Vector3(0.012f, top - bottom, 0.06f), strap);
                float sx = s * (hw + 0.06f);
                // A strap hangs 0.3 below top at hw + 0.06, outside the flaps, and ends in a
                // stirrup built from a tread, two sides and a top bar.
                B(body, new Vector3(sx, top - 0.3f, 0.04f), new Vector3(0.014f, 0.3f, 0.04f), strap);
                B(body, new Vector3(sx, top - 0.47f, 0.04f), new Vector3(0.05f, 0.022f, 0.11f), stirrup);
                B(body, new Vector3(sx, top - 0.43f, -0.01f), new Vector3(0.04f, 0.08f, 0.014f), stirrup);
                B(body, new Vector3(sx, top - 0.43f, 0.09f), new Vector3(0.04f, 0.08f, 0.014f), stirrup);
                B(body, new Vector3(sx, top - 0.39f, 0.04f), new Vector3(0.04f, 0.014f, 0.11f), stirrup);
            }
            B(body, new Vector3(0, bottom - 0.006f, 0.18f), new Vector3(hw * 2f - 0.06f, 0.012f, 0.06f), strap); // cilha
        }

        /// <summary>
        /// Four segments are parented to the root rather than to the head or saddle, so they can
        /// stretch between points on both. Indices 0 and 1 form the left rein and 2 and 3 the
        /// right. Their placement comes from UpdateReins.
        /// </summary>
        static void AddReins(Rig rig)
        {
            for (int i = 0; i < 4; i++)
            {
                var seg = B(rig.root, Vector3.zero, new Vector3(0.014f, 0.014f, 0.1f), C(""));
                seg.name = "Redea";
                rig.reins.Add(seg.transform);
            }
        }

        /// <summary>
        /// Places a box between a and b: centred at the midpoint, with its forward axis along the
        /// segment and its z scale set to the segment length. Segments shorter than 0.0001 are
        /// skipped, because LookRotation needs a nonzero direction.
        /// </summary>
        static void ReinSeg(Transform tr, Vector3 a, Vector3 b)
        {
            var dir = b - a;
            float len = dir.magnitude;
            if (len < 0.0001f) return;
            tr.localPosition = (a + b) * 0.5f;
            tr.localRotation = Quaternion.LookRotation(dir / len, Vector3.up);
            tr.localScale = new Vector3(0.014f, 0.014f, len);
        }

        public static void UpdateReins(Rig rig)
        {
            // Requires four reins plus the left bit and left hand; rigs without them make this
            // call do nothing.
            if (rig.reins.Count < 4 || rig.bitL == null || rig.handL == null) return;
            for (int i = 0; i < 2; i++)
            {
                var bit = i == 0 ? rig.bitL : rig.bitR;
                var hand = i == 0 ? rig.handL : rig.handR;
                // Bit and hand positions are read in world space and converted into root space,
                // where the reins live. The result therefore matches the pivot poses at the time
                // of the call, and after the head or body moves this has to run again.
                var from = rig.root.InverseTransformPoint(bit.position);
                var to = rig.root.InverseTransformPoint(hand.position);
                // Each rein is two straight segments meeting at the midpoint lowered by 0.07. A
                // bit at (0, 1, 1) and a hand at (0, 1.4, 0.2) meet at (0, 1.13, 0.6).
                var sag = (from + to) * 0.5f + new Vector3(0, -0.07f, 0);
                ReinSeg(rig.reins[i * 2], from, sag);
                ReinSeg(rig.reins[i * 2 + 1], sag, to);
            }
        }

        /// <summary>
        /// Horse: species 0, scaled 1.38 by BuildMount, with the body pivot 1.05 up. Furred parts
        /// go through F with MountCoats.Fur materials built from the MountLook; hooves, eyes,
        /// bridle and blaze are plain cubes.
        /// </summary>
        static void BuildHorse(Rig rig, MountDef d, MountLook L)
        {
            rig.species = 0; rig.scale = 1.38f; rig.bodyY = 1.05f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            var coat = MountCoats.Fur(L.body, L.pat, L.pattern, 0);
            var limb = MountCoats.Fur(L.body, L.pat, L.pattern, 1);
            var bellyMat = MountCoats.Fur(L.belly, L.pat, L.pattern, 0);
            Color pts = L.points;
            // With socks, the lower-leg material drops the coat pattern and uses Plain.
            var ptsMat = MountCoats.Fur(pts, L.pat, L.socks ? CoatPattern.Plain : L.pattern, 1);
            var maneMat = MountCoats.Fur(L.mane, L.mane, CoatPattern.Hair, 2);
            var muzzleMat = MountCoats.Fur(L.muzzle, L.muzzle, CoatPattern.Plain, 1);
            var hoof = C("");
            var sole = C("221b17");
            // Eight overlapping boxes along z build the torso from the front at z 0.68 to the rump
            // at z -0.86, with a belly slab underneath and side plates at the front and rear.
            F(body, new Vector3(0, 0, -0.06f), new Vector3(0.5f, 0.54f, 1.24f), coat, L.body);
            F(body, new Vector3(0, 0.03f, 0.56f), new Vector3(0.47f, 0.58f, 0.34f), coat, L.body);
            F(body, new Vector3(0, -0.17f, 0.68f), new Vector3(0.36f, 0.26f, 0.16f), coat, L.body);
            F(body, new Vector3(0, 0.05f, -0.63f), new Vector3(0.52f, 0.54f, 0.4f), coat, L.body);
            F(body, new Vector3(0, 0.33f, -0.6f), new Vector3(0.4f, 0.06f, 0.34f), coat, L.body);
            F(body, new Vector3(0, -0.1f, -0.86f), new Vector3(0.38f, 0.32f, 0.06f), coat, L.body);
            F(body, new Vector3(0, 0.3f, 0.44f), new Vector3(0.22f, 0.08f, 0.24f), coat, L.body);
            F(body, new Vector3(0, -0.3f, -0.04f), new Vector3(0.4f, 0.08f, 0.92f), bellyMat, L.belly);
            foreach (float s in new[] { -1f, 1f })
            {
                F(body, new Vector3(s * 0.245f, 0, 0.5f), new Vector3(0.04f, 0.38f, 0.28f), coat, L.body);
                F(body, new Vector3(s * 0.26f, -0.06f, -0.58f), new Vector3(0.04f, 0.4f, 0.38f), coat, L.body);
            }
            // The dorsal stripe colour lies 70% of the way from the body colour to the mane
            // colour.
            if (L.dorsal)
                B(body, new Vector3(0, 0.276f, -0.2f), new Vector3(0.05f, 0.012f, 1f), Color.Lerp(L.body, L.mane, 0.7f));
            // Saddle with the back at 0.27, half-width 0.25, length 0.44, and the girth down to
            // -0.34.
            Saddle(rig, 0.27f, 0.25f, 0.44f, -0.34f, C("2d3561"), C("d9b75a"));
            // Hind legs sit 0.01 wider than front legs.
            float[] legX = { -0.15f, 0.15f, -0.16f, 0.16f };
            for (int i = 0; i < 4; i++)
            {
                bool front = i < 2;
                float upLen = front ? 0.41f : 0.44f;
                // Front legs hang straight down, so the sole reaches 1.05 - 0.17 - 0.41 - 0.47 =
                // 0, the root plane. Hind legs pitch 12° at the hip and -12° at the hock, which
                // keeps the lower leg vertical and gives 1.05 - 0.12 - 0.44 cos 12° - 0.5 ≈ 0.
                var up = LegJoint(rig, new Vector3(legX[i], front ? -0.17f : -0.12f, front ? 0.56f : -0.62f), front ? 0f : 12f, upLen, front ? 0f : -12f, out var low);
                if (front)
                {
                    F(up, new Vector3(0, -0.06f, 0.01f), new Vector3(0.16f, 0.16f, 0.2f), limb, L.body);
                    F(up, new Vector3(0, -0.2f, 0), new Vector3(0.13f, 0.4f, 0.16f), limb, L.body);
                }
                else
                {
                    F(up, new Vector3(0, -0.08f, 0), new Vector3(0.17f, 0.22f, 0.26f), limb, L.body);
                    F(up, new Vector3(0, -0.24f, -0.01f), new Vector3(0.12f, 0.42f, 0.15f), limb, L.body);
                }
                // The lower leg, from top to bottom: joint, cannon, fetlock, pastern, a
                // mane-coloured tuft behind, a band blending the point and hoof colours, the hoof
                // and the sole.
                float lowLen = front ? 0.47f : 0.5f;
                F(low, new Vector3(0, -0.01f, front ? 0f : -0.025f), new Vector3(0.11f, 0.09f, front ? 0.12f : 0.14f), ptsMat, pts);
                F(low, new Vector3(0, -lowLen * 0.38f, 0), new Vector3(0.085f, lowLen * 0.62f, 0.095f), ptsMat, pts);
                F(low, new Vector3(0, -lowLen + 0.135f, -0.01f), new Vector3(0.1f, 0.07f, 0.11f), ptsMat, pts);
                F(low, new Vector3(0, -lowLen + 0.105f, 0.01f), new Vector3(0.085f, 0.05f, 0.09f), ptsMat, pts);
                F(low, new Vector3(0, -lowLen + 0.12f, -0.065f), new Vector3(0.07f, 0.06f, 0.04f), maneMat, L.mane);
                B(low, new Vector3(0, -lowLen + 0.07f, 0.02f), new Vector3(0.124f, 0.02f, 0.144f), Color.Lerp(pts, hoof, 0.5f));
                B(low, new Vector3(0, -lowLen + 0.04f, 0.02f), new Vector3(0.12f, 0.05f, 0.14f), hoof);
                B(low, new Vector3(0, -lowLen + 0.012f, 0.02f), new Vector3(0.127f, 0.024f, 0.147f), sole);
            }
            // legLen matches the front leg, 0.41 + 0.47.
            rig.legLen = 0.88f;
            // pescoço em 3 segmentos
            float[] segLen = { 0.22f, 0.22f, 0.22f };
            float[] segW = { 0.3f, 0.25f, 0.22f };
            float[] segH = { 0.42f, 0.34f, 0.29f };
            // The neck pitches chain: -56°, then +14° and +16°, for a total of -26°, so the neck
            // rises steeply and then bends forward. The head's +68° then leaves it pitched 42°
            // downward.
            float[] segTilt = { -56f, 14f, 16f };
            Transform prev = body;
            var at = new Vector3(0, 0.14f, 0.62f);
            // Each segment is parented to the previous one and placed at that segment's length, so
            // rotating one carries the rest. rig.neck lists them from base to tip.
            for (int i = 0; i < 3; i++)
            {
                var nk = P(prev, at, "Neck");
                nk.localRotation = Quaternion.Euler(segTilt[i], 0, 0);
                F(nk, new Vector3(0, 0, segLen[i] * 0.55f), new Vector3(segW[i], segH[i], segLen[i] + 0.08f), coat, L.body);
                F(nk, new Vector3(0, segH[i] * 0.5f + 0.02f, segLen[i] * 0.5f), new Vector3(0.07f, 0.05f, segLen[i] + 0.06f), maneMat, L.mane);
                for (int j = 0; j < 2; j++)
                {
                    // Two mane strands per segment hang from the +x side, rolled 6°. Their length
                    // alternates between 72% and 88% of the segment height by (i + j) % 2, and
                    // each pivot is added to rig.mane.
                    var mn = P(nk, new Vector3(segW[i] * 0.5f, segH[i] * 0.5f, 0.02f + j * segLen[i] * 0.5f), "Mane");
                    mn.localRotation = Quaternion.Euler(0, 0, 6f);
                    float hang = segH[i] * (0.72f + 0.16f * ((i + j) % 2));
                    F(mn, new Vector3(0.018f, -hang * 0.5f, segLen[i] * 0.24f), new Vector3(0.035f, hang, segLen[i] * 0.54f), maneMat, L.mane);
                    rig.mane.Add(mn);
                }
                rig.neck.Add(nk);
                prev = nk;
                at = new Vector3(0, 0, segLen[i]);
            }
            // A block under the last neck segment joins the throat to the head.
            F(prev, new Vector3(0, -0.11f, 0.2f), new Vector3(0.2f, 0.14f, 0.14f), coat, L.body);
            rig.head = P(prev, new Vector3(0, 0.01f, 0.22f), "Head");
            rig.head.localRotation = Quaternion.Euler(68f, 0, 0);
            var head = rig.head;
            F(head, new Vector3(0, 0.02f, 0.08f), new Vector3(0.23f, 0.25f, 0.24f), limb, L.body);
            F(head, new Vector3(0, 0, 0.3f), new Vector3(0.18f, 0.19f, 0.24f), limb, L.body);
            F(head, new Vector3(0, -0.1f, 0.12f), new Vector3(0.21f, 0.12f, 0.22f), limb, L.body);
            F(head, new Vector3(0, -0.02f, 0.46f), new Vector3(0.165f, 0.17f, 0.12f), muzzleMat, L.muzzle);
            // The blaze is three strips over the brow, face and nose in L.blazeCol.
            if (L.hasBlaze)
            {
                B(head, new Vector3(0, 0.148f, 0.13f), new Vector3(0.07f, 0.012f, 0.08f), L.blazeCol);
                B(head, new Vector3(0, 0.098f, 0.3f), new Vector3(0.06f, 0.012f, 0.22f), L.blazeCol);
                B(head, new Vector3(0, 0.068f, 0.45f), new Vector3(0.05f, 0.012f, 0.08f), L.blazeCol);
            }
            var eye = C("1a1210");
            foreach (float s in new[] { -1f, 1f })
            {
                B(head, new Vector3(s * 0.118f, 0.05f, 0.13f), new Vector3(0.012f, 0.05f, 0.06f), eye);
                B(head, new Vector3(s * 0.125f, 0.064f, 0.145f), new Vector3(0.006f, 0.014f, 0.014f), Color.white, true);
                B(head, new Vector3(s * 0.116f, 0.085f, 0.13f), new Vector3(0.02f, 0.02f, 0.08f), Color.Lerp(L.body, Color.black, 0.3f));
                B(head, new Vector3(s * 0.05f, 0.02f, 0.522f), new Vector3(0.035f, 0.045f, 0.012f), C("15100e")); // narina
                var ear = P(head, new Vector3(s * 0.07f, 0.14f, 0), s < 0 ? "EarL" : "EarR");
                // Ears pitch back 40° and splay 10° outward.
                ear.localRotation = Quaternion.Euler(-40f, 0, -s * 10f);
                F(ear, new Vector3(0, 0.06f, 0), new Vector3(0.055f, 0.12f, 0.04f), limb, L.body);
                B(ear, new Vector3(0, 0.055f, 0.021f), new Vector3(0.028f, 0.08f, 0.008f), Color.Lerp(L.body, Color.black, 0.45f));
                F(ear, new Vector3(0, 0.125f, -0.003f), new Vector3(0.032f, 0.02f, 0.03f), limb, L.body);
                if (s < 0) rig.earL = ear; else rig.earR = ear;
            }
            B(head, new Vector3(0, -0.075f, 0.5f), new Vector3(0.15f, 0.008f, 0.05f), C("15100e")); // boca
            // Jaw and forelock are separate pivots, so they can turn on their own.
            rig.jaw = P(head, new Vector3(0, -0.1f, 0.38f), "Jaw");
            F(rig.jaw, new Vector3(0, 0, 0.07f), new Vector3(0.13f, 0.05f, 0.12f), muzzleMat, L.muzzle);
            rig.forelock = P(head, new Vector3(0, 0.145f, 0.04f), "Topete");
            F(rig.forelock, new Vector3(0, 0.012f, 0.07f), new Vector3(0.1f, 0.025f, 0.15f), maneMat, L.mane);
            // cabresto e bridão
            var bridle = C("3a2012");
            var bitCol = C("");
            B(head, new Vector3(0, -0.02f, 0.44f), new Vector3(0.175f, 0.18f, 0.03f), bridle);
            B(head, new Vector3(0, 0.15f, 0), new Vector3(0.24f, 0.012f, 0.03f), bridle);
            B(head, new Vector3(0, 0.11f, 0.205f), new Vector3(0.2f, 0.025f, 0.012f), bridle);
            foreach (float s in new[] { -1f, 1f })
            {
                B(head, new Vector3(s * 0.118f, 0.03f, 0), new Vector3(0.008f, 0.22f, 0.025f), bridle);
                B(head, new Vector3(s * 0.118f, -0.06f, 0.08f), new Vector3(0.008f, 0.025f, 0.2f), bridle);
                B(head, new Vector3(s * 0.093f, -0.06f, 0.31f), new Vector3(0.008f, 0.025f, 0.24f), bridle);
                // The bit pivots on both sides of the muzzle are the rein start points for
                // UpdateReins.
                var bit = P(head, new Vector3(s * 0.09f, -0.07f, 0.47f), "Bridao");
                B(bit, Vector3.zero, new Vector3(0.012f, 0.035f, 0.035f), bitCol);
                if (s < 0) rig.bitL = bit; else rig.bitR = bit;
            }
            // Reins are added once both bits and the saddle hands exist; BuildMount lays them out
            // after scaling.
            AddReins(rig);
            // The dock pitches up 35° and the first hair segment pitches back down 35°, so the
            // hair hangs straight down from the dock; each later segment adds 6°. Each child sits
            // 86% of the way down its parent, so the segments overlap. rig.tailSegs holds the dock
            // plus four segments.
            var tail = P(body, new Vector3(0, 0.26f, -0.86f), "Tail");
            tail.localRotation = Quaternion.Euler(-35f, 0, 0);
            F(tail, new Vector3(0, 0, -0.08f), new Vector3(0.09f, 0.1f, 0.17f), coat, L.body);
            rig.tail = tail;
            rig.tailSegs.Add(tail);
            prev = tail;
            var tailAt = new Vector3(0, -0.01f, -0.15f);
            float[] tailW = { 0.13f, 0.15f, 0.13f, 0.09f };
            float[] tailL = { 0.24f, 0.24f, 0.22f, 0.15f };
            for (int i = 0; i < 4; i++)
            {
                var seg = P(prev, tailAt, "TailSeg");
                seg.localRotation = Quaternion.Euler(i == 0 ? 35f : 6f, 0, 0);
                F(seg, new Vector3(0, -tailL[i] * 0.46f, -0.005f * i), new Vector3(tailW[i], tailL[i], tailW[i] * 0.78f), maneMat, L.mane);
                // The side strands of each segment alternate in length by side and by segment.
                foreach (float s in new[] { -1f, 1f })
                    F(seg, new Vector3(s * tailW[i] * 0.42f, -tailL[i] * (0.5f + 0.08f * i), -0.02f), new Vector3(0.04f, tailL[i] * (0.85f + 0.1f * ((i + (s > 0 ? 1 : 0)) % 2)), 0.06f), maneMat, L.mane);
                rig.tailSegs.Add(seg);
                prev = seg;
                tailAt = new Vector3(0, -tailL[i] * 0.86f, 0);
            }
        }

        /// <summary>
        /// Turtle: species 1, scale 1.3, body pivot 0.75 up. The shell takes the MountLook's mane
        /// colour and the skin its body colour, all in the Scales pattern, and the plates mix 30%
        /// of the belly colour into the shell.
        /// </summary>
        static void BuildTurtle(Rig rig, MountDef d, MountLook L)
        {
            rig.species = 1; rig.scale = 1.3f; rig.bodyY = 0.75f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            Color shell = L.mane;
            Color plate = Color.Lerp(shell, L.belly, 0.3f);
            var shellMat = MountCoats.Fur(shell, Color.Lerp(shell, Color.black, 0.3f), CoatPattern.Scales, 0);
            var plateMat = MountCoats.Fur(plate, Color.Lerp(plate, Color.black, 0.3f), CoatPattern.Scales, 1);
            var bellyMat = MountCoats.Fur(L.belly, Color.Lerp(L.belly, Color.black, 0.25f), CoatPattern.Scales, 1);
            var skinMat = MountCoats.Fur(L.body, L.pat, CoatPattern.Scales, 1);
            F(body, new Vector3(0, -0.15f, 0), new Vector3(1.5f, 0.3f, 1.8f), bellyMat, L.belly);
            F(body, new Vector3(0, 0.15f, 0), new Vector3(1.4f, 0.36f, 1.7f), shellMat, shell);
            F(body, new Vector3(0, 0.42f, 0), new Vector3(1.1f, 0.24f, 1.35f), shellMat, shell);
            // Six top plates in a 3 by 2 grid, at x -0.36, 0 and 0.36 and z -0.25 and 0.25.
            for (int i = 0; i < 6; i++)
                F(body, new Vector3((i % 3 - 1) * 0.36f, 0.56f, (i / 3 - 0.5f) * 0.5f), new Vector3(0.3f, 0.06f, 0.4f), plateMat, plate);
            // Eight rim plates sit every 45° on an ellipse 0.7 by 0.85.
            for (int i = 0; i < 8; i++)
            {
                float ang = i * Mathf.PI / 4f;
                F(body, new Vector3(Mathf.Cos(ang) * 0.7f, 0, Mathf.Sin(ang) * 0.85f), new Vector3(0.22f, 0.08f, 0.22f), plateMat, plate);
            }
            // Uses the simple saddle, with no flaps or stirrups on the flat shell, so the 0 passed
            // as bottom is never read.
            Saddle(rig, 0.54f, 0.28f, 0.42f, 0f, C(""), C("e8b84a"), true);
            // Legs sit at the four shell corners with no bend. The foot slab reaches 0.75 - 0.2 -
            // 0.25 - 0.31 = -0.01, at the root plane.
            foreach (var p in new[] { new Vector2(-0.62f, 0.62f), new Vector2(0.62f, 0.62f), new Vector2(-0.62f, -0.62f), new Vector2(0.62f, -0.62f) })
            {
                F(LegJoint(rig, new Vector3(p.x, -0.2f, p.y), 0, 0.25f, 0, out var low), new Vector3(0, -0.12f, 0), new Vector3(0.36f, 0.28f, 0.36f), skinMat, L.body);
                F(low, new Vector3(0, -0.14f, 0.02f), new Vector3(0.32f, 0.3f, 0.34f), skinMat, L.body);
                F(low, new Vector3(0, -0.28f, 0.06f), new Vector3(0.38f, 0.06f, 0.42f), skinMat, L.points);
                // Three claws sit along the front edge of each foot.
                for (int k = -1; k <= 1; k++)
                    B(low, new Vector3(k * 0.11f, -0.285f, 0.28f), new Vector3(0.06f, 0.04f, 0.06f), C(""));
            }
            rig.legLen = 0.55f;
            // A short neck pitched 10° up; the head's +10° brings it back to level.
            var neck = P(body, new Vector3(0, 0, 0.9f), "Neck");
            neck.localRotation = Quaternion.Euler(-10f, 0, 0);
            F(neck, new Vector3(0, 0, 0.12f), new Vector3(0.3f, 0.28f, 0.3f), skinMat, L.body);
            rig.neck.Add(neck);
            rig.head = P(neck, new Vector3(0, 0.04f, 0.25f), "Head");
            rig.head.localRotation = Quaternion.Euler(10f, 0, 0);
            F(rig.head, new Vector3(0, 0.06f, 0.14f), new Vector3(0.42f, 0.36f, 0.46f), skinMat, L.body);
            B(rig.head, new Vector3(0, -0.04f, 0.37f), new Vector3(0.36f, 0.06f, 0.012f), Color.Lerp(L.body, Color.black, 0.45f));
            foreach (float s in new[] { -1f, 1f })
            {
                B(rig.head, new Vector3(s * 0.212f, 0.12f, 0.26f), new Vector3(0.012f, 0.07f, 0.07f), C("1a1420"));
                B(rig.head, new Vector3(s * 0.218f, 0.135f, 0.275f), new Vector3(0.006f, 0.02f, 0.02f), Color.white, true);
                B(rig.head, new Vector3(s * 0.07f, 0.12f, 0.372f), new Vector3(0.03f, 0.02f, 0.012f), C("1a1420"));
            }
            rig.jaw = P(rig.head, new Vector3(0, -0.12f, 0.2f), "Jaw");
            F(rig.jaw, new Vector3(0, 0, 0.08f), new Vector3(0.36f, 0.05f, 0.3f), skinMat, L.belly);
            // A single stub tail, so tailSegs has one entry.
            var tail = P(body, new Vector3(0, -0.1f, -0.92f), "Tail");
            F(tail, new Vector3(0, 0, -0.1f), new Vector3(0.14f, 0.12f, 0.24f), skinMat, L.body);
            rig.tail = tail;
            rig.tailSegs.Add(tail);
        }

        /// <summary>
        /// Large cat: species 2, scale 1.35, body pivot 0.78 up. Coat, limbs and the spotted belly
        /// always use the Rosette pattern whatever the MountLook pattern is; the plain belly
        /// material is used only for the muzzle and jaw.
        /// </summary>
        static void BuildCatMount(Rig rig, MountDef d, MountLook L)
        {
            rig.species = 2; rig.scale = 1.35f; rig.bodyY = 0.78f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            var coat = MountCoats.Fur(L.body, L.pat, CoatPattern.Rosette, 0);
            var limb = MountCoats.Fur(L.body, L.pat, CoatPattern.Rosette, 1);
            var bellySpots = MountCoats.Fur(L.belly, L.pat, CoatPattern.Rosette, 1);
            var bellyPlain = MountCoats.Fur(L.belly, L.belly, CoatPattern.Plain, 1);
            F(body, new Vector3(0, 0, -0.05f), new Vector3(0.46f, 0.42f, 1.3f), coat, L.body);
            F(body, new Vector3(0, 0.02f, 0.58f), new Vector3(0.44f, 0.46f, 0.3f), coat, L.body);
            F(body, new Vector3(0, 0.03f, -0.62f), new Vector3(0.44f, 0.44f, 0.34f), coat, L.body);
            F(body, new Vector3(0, -0.22f, 0), new Vector3(0.36f, 0.06f, 1f), bellySpots, L.belly);
            F(body, new Vector3(0, -0.12f, 0.7f), new Vector3(0.34f, 0.24f, 0.08f), bellySpots, L.belly);
            foreach (float s in new[] { -1f, 1f })
                F(body, new Vector3(s * 0.15f, 0.22f, 0.5f), new Vector3(0.12f, 0.06f, 0.22f), coat, L.body);
            // The saddle sits lower than the horse's, with the back at 0.21 and the girth down to
            // -0.25.
            Saddle(rig, 0.21f, 0.23f, 0.4f, -0.25f, C(""), C("d9b75a"));
            float[] legX = { -0.15f, 0.15f, -0.16f, 0.16f };
            for (int i = 0; i < 4; i++)
            {
                bool front = i < 2;
                float upLen = front ? 0.32f : 0.34f;
                // Hind legs bend 18° at the hip and -18° at the hock. Front legs reach 0.78 - 0.12
                // - 0.32 - 0.34 = 0, the root plane.
                var up = LegJoint(rig, new Vector3(legX[i], front ? -0.12f : -0.08f, front ? 0.56f : -0.6f), front ? 0f : 18f, upLen, front ? 0f : -18f, out var low);
                if (front)
                    F(up, new Vector3(0, -0.15f, 0), new Vector3(0.13f, 0.34f, 0.15f), limb, L.body);
                else
                    F(up, new Vector3(0, -0.13f, 0), new Vector3(0.15f, 0.32f, 0.24f), limb, L.body);
                float lowLen = front ? 0.34f : 0.4f;
                F(low, new Vector3(0, -lowLen * 0.45f, 0), new Vector3(0.09f, lowLen * 0.8f, 0.1f), limb, L.body);
                F(low, new Vector3(0, -lowLen + 0.035f, 0.03f), new Vector3(0.13f, 0.07f, 0.16f), bellySpots, L.belly);
                // Three toes sit at the front of each paw.
                for (int k = -1; k <= 1; k++)
                    B(low, new Vector3(k * 0.04f, -lowLen + 0.012f, 0.115f), new Vector3(0.03f, 0.024f, 0.03f), Color.Lerp(L.belly, Color.black, 0.15f));
            }
            rig.legLen = 0.66f;
            // The neck pitches 20° up and the head 15° back down.
            var neck = P(body, new Vector3(0, 0.1f, 0.7f), "Neck");
            neck.localRotation = Quaternion.Euler(-20f, 0, 0);
            F(neck, new Vector3(0, 0, 0.1f), new Vector3(0.3f, 0.32f, 0.24f), coat, L.body);
            rig.neck.Add(neck);
            rig.head = P(neck, new Vector3(0, 0.02f, 0.2f), "Head");
            rig.head.localRotation = Quaternion.Euler(15f, 0, 0);
            var head = rig.head;
            F(head, new Vector3(0, 0.04f, 0.08f), new Vector3(0.32f, 0.26f, 0.26f), limb, L.body);
            F(head, new Vector3(0, -0.03f, 0.26f), new Vector3(0.2f, 0.14f, 0.12f), bellyPlain, L.belly);
            B(head, new Vector3(0, 0.03f, 0.322f), new Vector3(0.06f, 0.04f, 0.012f), C("3a2020")); // nariz
            B(head, new Vector3(0, -0.06f, 0.322f), new Vector3(0.012f, 0.05f, 0.012f), C("3a2020"));
            foreach (float s in new[] { -1f, 1f })
            {
                // The eyes are glow-flagged, with a narrow pupil block 0.007 in front of them.
                B(head, new Vector3(s * 0.08f, 0.09f, 0.212f), new Vector3(0.06f, 0.035f, 0.012f), C(""), true);
                B(head, new Vector3(s * 0.08f, 0.09f, 0.219f), new Vector3(0.014f, 0.03f, 0.006f), C("101010"));
                F(head, new Vector3(s * 0.165f, -0.02f, 0.1f), new Vector3(0.04f, 0.16f, 0.14f), limb, L.body);
                B(head, new Vector3(s * 0.16f, -0.04f, 0.28f), new Vector3(0.14f, 0.006f, 0.006f), Color.white); // bigode
                var ear = P(head, new Vector3(s * 0.11f, 0.17f, 0.02f), s < 0 ? "EarL" : "EarR");
                ear.localRotation = Quaternion.Euler(-15f, 0, -s * 12f);
                F(ear, new Vector3(0, 0.045f, 0), new Vector3(0.08f, 0.09f, 0.03f), limb, L.body);
                B(ear, new Vector3(0, 0.04f, 0.016f), new Vector3(0.045f, 0.055f, 0.006f), C("d89a8a"));
                if (s < 0) rig.earL = ear; else rig.earR = ear;
            }
            rig.jaw = P(head, new Vector3(0, -0.1f, 0.2f), "Jaw");
            F(rig.jaw, new Vector3(0, 0, 0.03f), new Vector3(0.14f, 0.04f, 0.1f), bellyPlain, L.belly);
            Transform prev = body;
            var at = new Vector3(0, 0.12f, -0.79f);
            // Six chained tail segments sit 0.2 apart. The first is pitched 40° up and each next
            // one 11° down, so the tip ends 15° below horizontal. Width tapers 0.006 per segment
            // from 0.1 to 0.07, the last segment carries a pattern-coloured tip, and rig.tail is
            // the first segment.
            for (int i = 0; i < 6; i++)
            {
                var seg = P(prev, at, i == 0 ? "Tail" : "TailSeg");
                seg.localRotation = Quaternion.Euler(i == 0 ? -40f : 11f, 0, 0);
                float w = 0.1f - i * 0.006f;
                F(seg, new Vector3(0, 0, -0.1f), new Vector3(w, w, 0.22f), limb, L.body);
                if (i == 5)
                    B(seg, new Vector3(0, 0, -0.2f), new Vector3(0.08f, 0.08f, 0.08f), L.pat);
                rig.tailSegs.Add(seg);
                prev = seg;
                at = new Vector3(0, 0, -0.2f);
            }
            rig.tail = rig.tailSegs[0];
        }

        /// <summary>
        /// Capybara mount: species 3, scale 1.4, body pivot 0.62 up, everything in the Plain
        /// pattern except the Hair-pattern mane strips.
        /// </summary>
        static void BuildCapybara(Rig rig, MountDef d, MountLook L)
        {
            rig.species = 3; rig.scale = 1.4f; rig.bodyY = 0.62f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            var coat = MountCoats.Fur(L.body, L.pat, CoatPattern.Plain, 0);
            var limb = MountCoats.Fur(L.body, L.pat, CoatPattern.Plain, 1);
            var bellyMat = MountCoats.Fur(L.belly, L.belly, CoatPattern.Plain, 1);
            var maneMat = MountCoats.Fur(L.mane, L.mane, CoatPattern.Hair, 2);
            var muzzleMat = MountCoats.Fur(L.muzzle, L.muzzle, CoatPattern.Plain, 1);
            var dark = C("");
            F(body, new Vector3(0, 0, -0.02f), new Vector3(0.66f, 0.6f, 1.2f), coat, L.body);
            F(body, new Vector3(0, 0.04f, -0.62f), new Vector3(0.6f, 0.5f, 0.12f), coat, L.body);
            F(body, new Vector3(0, 0.33f, -0.38f), new Vector3(0.5f, 0.06f, 0.4f), coat, L.body);
            F(body, new Vector3(0, -0.02f, 0.62f), new Vector3(0.6f, 0.52f, 0.1f), coat, L.body);
            F(body, new Vector3(0, -0.32f, 0), new Vector3(0.5f, 0.06f, 0.9f), bellyMat, L.belly);
            // Five back strips zig-zag 0.1 left and right while stepping 0.13 forward.
            for (int i = 0; i < 5; i++)
                F(body, new Vector3((i % 2 == 0 ? -1f : 1f) * 0.1f, 0.315f + i % 2 * 0.01f, -0.5f + i * 0.13f), new Vector3(0.26f, 0.035f, 0.1f), maneMat, L.mane);
            // Three thin mane-material strips run along each flank.
            foreach (float s in new[] { -1f, 1f })
                for (int i = 0; i < 3; i++)
                    F(body, new Vector3(s * 0.333f, 0.1f - i * 0.14f, -0.35f + i * 0.33f), new Vector3(0.012f, 0.1f, 0.18f), maneMat, L.mane);
            Saddle(rig, 0.3f, 0.33f, 0.42f, -0.35f, C(""), C("e8b84a"));
            float[] legX = { -0.2f, 0.2f, -0.21f, 0.21f };
            for (int i = 0; i < 4; i++)
            {
                bool front = i < 2;
                float upLen = front ? 0.18f : 0.2f;
                // Short legs, with the hind hips bent 8°. The front leg reaches 0.62 - 0.22 - 0.18
                // - 0.22 = 0.
                F(LegJoint(rig, new Vector3(legX[i], front ? -0.22f : -0.2f, front ? 0.44f : -0.42f), front ? 0f : 8f, upLen, front ? 0f : -8f, out var low), new Vector3(0, -0.08f, 0), new Vector3(0.18f, 0.22f, front ? 0.2f : 0.24f), limb, L.body);
                float lowLen = 0.22f;
                F(low, new Vector3(0, -0.1f, 0), new Vector3(0.14f, 0.2f, 0.15f), limb, L.body);
                F(low, new Vector3(0, -lowLen + 0.03f, 0.03f), new Vector3(0.17f, 0.06f, 0.2f), muzzleMat, L.muzzle);
                for (int k = -1; k <= 1; k++)
                    B(low, new Vector3(k * 0.05f, -lowLen + 0.012f, 0.135f), new Vector3(0.035f, 0.024f, 0.03f), dark);
            }
            rig.legLen = 0.4f;
            // The neck pitches 8° up and the head 12° down.
            var neck = P(body, new Vector3(0, 0.12f, 0.62f), "Neck");
            neck.localRotation = Quaternion.Euler(-8f, 0, 0);
            F(neck, new Vector3(0, 0, 0.08f), new Vector3(0.44f, 0.42f, 0.2f), coat, L.body);
            rig.neck.Add(neck);
            rig.head = P(neck, new Vector3(0, 0.02f, 0.16f), "Head");
            rig.head.localRotation = Quaternion.Euler(12f, 0, 0);
            var head = rig.head;
            F(head, new Vector3(0, 0.04f, 0.18f), new Vector3(0.4f, 0.36f, 0.38f), limb, L.body);
            F(head, new Vector3(0, 0, 0.44f), new Vector3(0.38f, 0.3f, 0.2f), muzzleMat, L.muzzle);
            F(head, new Vector3(0, 0.17f, 0.4f), new Vector3(0.32f, 0.05f, 0.24f), limb, L.body);
            foreach (float s in new[] { -1f, 1f })
            {
                B(head, new Vector3(s * 0.07f, 0.08f, 0.542f), new Vector3(0.06f, 0.03f, 0.012f), dark); // narina
                B(head, new Vector3(s * 0.202f, 0.14f, 0.26f), new Vector3(0.012f, 0.04f, 0.045f), C("120c0a")); // olho
                B(head, new Vector3(s * 0.208f, 0.15f, 0.27f), new Vector3(0.006f, 0.012f, 0.012f), Color.white, true);
                B(head, new Vector3(s * 0.2f, 0.168f, 0.26f), new Vector3(0.016f, 0.012f, 0.055f), Color.Lerp(L.body, Color.black, 0.3f));
                F(head, new Vector3(s * 0.195f, 0, 0.3f), new Vector3(0.012f, 0.18f, 0.14f), limb, Color.Lerp(L.body, Color.black, 0.1f));
                var ear = P(head, new Vector3(s * 0.16f, 0.22f, 0.06f), s < 0 ? "EarL" : "EarR");
                F(ear, new Vector3(0, 0.03f, 0), new Vector3(0.08f, 0.07f, 0.05f), limb, L.mane);
                B(ear, new Vector3(0, 0.03f, 0.026f), new Vector3(0.045f, 0.04f, 0.006f), dark);
                if (s < 0) rig.earL = ear; else rig.earR = ear;
            }
            // The mouth lines form an upside-down T under the nostrils, as on the capybara pet.
            B(head, new Vector3(0, -0.02f, 0.542f), new Vector3(0.012f, 0.1f, 0.012f), dark);
            B(head, new Vector3(0, -0.07f, 0.542f), new Vector3(0.2f, 0.012f, 0.012f), dark);
            rig.jaw = P(head, new Vector3(0, -0.15f, 0.4f), "Jaw");
            F(rig.jaw, new Vector3(0, 0, 0.04f), new Vector3(0.3f, 0.05f, 0.16f), muzzleMat, L.muzzle);
            var tail = P(body, new Vector3(0, 0.08f, -0.69f), "Tail");
            F(tail, new Vector3(0, 0, -0.03f), new Vector3(0.12f, 0.1f, 0.06f), maneMat, L.mane);
            rig.tail = tail;
            rig.tailSegs.Add(tail);
            // passarinho pousado na cabeça
            rig.prop = P(head, new Vector3(0.04f, 0.22f, 0.16f), "Passarinho");
            B(rig.prop, new Vector3(0, 0.05f, 0), new Vector3(0.07f, 0.07f, 0.1f), C(""));
            B(rig.prop, new Vector3(0, 0.04f, 0.03f), new Vector3(0.06f, 0.05f, 0.05f), C(""));
            B(rig.prop, new Vector3(0, 0.1f, 0.05f), new Vector3(0.06f, 0.055f, 0.06f), C("1a1420"));
            B(rig.prop, new Vector3(0, 0.105f, 0.05f), new Vector3(0.062f, 0.012f, 0.062f), Color.white);
            B(rig.prop, new Vector3(0, 0.09f, 0.09f), new Vector3(0.02f, 0.015f, 0.03f), C("1a1420"));
            B(rig.prop, new Vector3(0, 0.05f, -0.07f), new Vector3(0.05f, 0.015f, 0.07f), C(""));
            foreach (float x in new[] { -0.015f, 0.015f })
                B(rig.prop, new Vector3(x, 0.008f, 0.01f), new Vector3(0.008f, 0.02f, 0.008f), C("2a2020"));
            rig.prop.gameObject.SetActive(false);
            // mexerica na cabeça
            rig.prop2 = P(head, new Vector3(-0.02f, 0.22f, 0.12f), "Mexerica");
            B(rig.prop2, new Vector3(0, 0.045f, 0), new Vector3(0.1f, 0.09f, 0.1f), C(""));
            B(rig.prop2, new Vector3(0.01f, 0.1f, 0), new Vector3(0.04f, 0.02f, 0.02f), C(""));
            rig.prop2.gameObject.SetActive(false);
        }

        static Transform RP(Transform p, Vector3 pos, Vector3 euler, string n)   // pivô com rotação de Euler
        { var t = P(p,pos,n); t.localRotation = Quaternion.Euler(euler); return t; }
        /// <summary>
        /// The three lists stay index-aligned: wingFan[i] starts in its open pose, and fanOpen[i]
        /// and fanShut[i] hold its two yaw-only rotations.
        /// </summary>
        static Transform Fan(Rig rig, Transform p, Vector3 pos, float openYaw, float shutYaw, string n) // pivô de leque: guarda a rotação aberta e a fechada
        { var t = P(p, pos, n); var q = Quaternion.Euler(0, openYaw, 0); t.localRotation = q; rig.wingFan.Add(t); rig.fanOpen.Add(q); rig.fanShut.Add(Quaternion.Euler(0, shutYaw, 0)); return t; }
        /// <summary>
        /// Solves the lower leg length so the foot pivot lands footH above the root plane, assuming
        /// an unrotated body: take the hip height g above the root, subtract the upper leg's drop
        /// upLen cos(restUp) and footH, then divide by the cosine of the combined pitch. Dragon
        /// front leg: g 1.8, drop 0.8 cos 14° = 0.776, footH 0.14, cos(-12°) = 0.978, so lowLen ≈
        /// 0.904. The foot is counter-rotated by the combined pitch so it stands level.
        /// </summary>
        static Transform FlyLeg(Rig rig, Vector3 at, float restUp, float upLen, float restLow, float footH, out Transform low, out float lowLen, out Transform foot)
        {   // a canela desce até o chão em pé
            var up = LegJoint(rig, at, restUp, upLen, restLow, out low);
            float g = rig.bodyY + at.y;
            lowLen = (g - upLen * Mathf.Cos(restUp * Mathf.Deg2Rad) - footH) / Mathf.Cos((restUp + restLow) * Mathf.Deg2Rad);
            foot = P(low, new Vector3(0, -lowLen, 0), "Foot");
            foot.localRotation = Quaternion.Euler(-(restUp + restLow), 0, 0);
            return up;
        }

        /// <summary>
        /// The arm pivot sits at the shoulder. Bones and a glow strip run out along ±x, and two
        /// membrane slabs lie behind them in -z; the night variant adds glow-flagged runes on the
        /// membrane.
        /// </summary>
        static void DragonWing(Rig rig, MountDef d, float s, bool night, Color bone, Color claw)
        {
            var a = P(rig.body, new Vector3(s * 0.82f, 0.62f, 0.95f), s < 0 ? "WingL" : "WingR");
            var skin = d.wing;                                  // membrana
            var membR = Color.Lerp(d.wing, d.glow, 0.22f);
            var membDark = Color.Lerp(d.wing, Color.black, 0.20f);
            B(a, new Vector3(s * 0.55f, 0.02f, 0), new Vector3(1.1f, 0.30f, 0.34f), bone);               // úmero
            B(a, new Vector3(s * 1.75f, 0.04f, 0.02f), new Vector3(1.35f, 0.22f, 0.26f), bone);           // antebraço
            B(a, new Vector3(s * 1.25f, 0.13f, 0.12f), new Vector3(2.30f, 0.05f, 0.06f), d.glow, true);   // canaleta luminosa
            B(a, new Vector3(s * 2.4f, 0.10f, 0.22f), new Vector3(0.14f, 0.14f, 0.30f), bone);
            B(a, new Vector3(s * 2.4f, 0.06f, 0.42f), new Vector3(0.08f, 0.10f, 0.14f), claw);
            B(a, new Vector3(s * 0.6f, -0.02f, -1.15f), new Vector3(1.2f, 0.06f, 2.2f), membDark);
            B(a, new Vector3(s * 1.8f, -0.025f, -1.0f), new Vector3(1.2f, 0.06f, 1.9f), skin);
            if (night) for (int i = 0; i < 3; i++) B(a, new Vector3(s * (0.5f + i * 0.7f), 0.012f, -0.7f - (i % 2) * 0.4f), new Vector3(0.12f, 0.02f, 0.3f), d.detail, true); // runas
            // membrana em leque a partir do punho
            var tip = P(a, new Vector3(s * 2.4f, 0.03f, 0), "Tip");
            // Four fingers spread from the wrist at 6°, 32°, 58° and 84°, mirrored by s, with
            // lengths shrinking from 3.2 to 2.05. Each shut pose keeps 12% of its open yaw, so the
            // folded fingers lie nearly together.
            float[] ang = { 6f, 32f, 58f, 84f }, len = { 3.20f, 2.90f, 2.50f, 2.05f };
            for (int i = 0; i < 4; i++)
            {
                var f = Fan(rig, tip, Vector3.zero, s * ang[i], s * ang[i] * 0.12f, "Dedo");
                float w = 0.12f - i * 0.01f;
                B(f, new Vector3(s * len[i] * 0.5f, 0, 0), new Vector3(len[i], w, w), bone);
                if (i == 0) B(f, new Vector3(s * len[i] * 0.5f, 0.07f, 0.06f), new Vector3(len[i] * 0.92f, 0.04f, 0.05f), d.glow, true);
                // Finger claws take the glow colour and glow flag only on the night dragon.
                B(f, new Vector3(s * (len[i] + 0.08f), 0, 0), new Vector3(0.16f, 0.08f, 0.10f), night ? d.glow : claw, night);            // garra
                float my = -0.03f - i * 0.012f;
                // The last finger has no neighbour, so it gets one trailing membrane strip instead
                // of the fill below.
                if (i == 3)
                    B(f, new Vector3(s * len[i] * 0.48f, my, -0.15f), new Vector3(len[i] * 0.9f, 0.05f, 0.30f), membDark);
                else
                {
                    // Between finger i and finger i + 1 the membrane is three strips along finger
                    // i. Each strip's depth is tan of the gap angle at a point 70% along the
                    // strip, plus 0.06 of overlap, and the strips stop at the shorter of the
                    // finger and the next finger's projection. First gap: 26°, reach min(3.2, 2.9
                    // cos 26°) = 2.61, first strip depth 0.488 * 0.608 + 0.06 ≈ 0.357.
                    float gap = (ang[i + 1] - ang[i]) * Mathf.Deg2Rad;
                    float reach = Mathf.Min(len[i], len[i + 1] * Mathf.Cos(gap));
                    for (int k = 0; k < 3; k++)
                    {
                        float bL = reach * k / 3f, bR = reach * (k + 1) / 3f;
                        float dz = Mathf.Tan(gap) * (bL * 0.3f + bR * 0.7f) + 0.06f;
                        // Colours alternate by i + k, so neighbouring strips differ.
                        B(f, new Vector3(s * (bL + bR) * 0.5f, my, -dz * 0.5f), new Vector3(bR - bL + 0.02f, 0.05f, dz), (i + k) % 2 == 0 ? skin : membR);
                    }
                }
            }
            // wingTipL and wingTipR are the wrist pivots that carry the fingers.
            if (s < 0) { rig.wingL = a; rig.wingTipL = tip; } else { rig.wingR = a; rig.wingTipR = tip; }
        }

        /// <summary>
        /// Dragon: the body pivot is 2.10 up, and its fold values replace the Rig defaults of 20, 8
        /// and 0.1. The night flag swaps the spike, bone, claw and frill colours and adds runes. No
        /// Saddle call, MountCoats material or root scale is used.
        /// </summary>
        static void BuildDragon(Rig rig, MountDef d, bool night)
        {
            rig.bodyY = 2.10f; rig.foldTilt = 26f; rig.foldRise = 10f; rig.foldOut = 0.10f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            // The shades blend the MountDef colours: 38% and 18% toward black for dark and scale,
            // and 20% toward body2 for shade.
            var dark = Color.Lerp(d.body, Color.black, 0.38f);
            var scale = Color.Lerp(d.body, Color.black, 0.18f);
            var shade = Color.Lerp(d.body, d.body2, 0.2f);
            var belly = d.body2;
            var bellyD = Color.Lerp(d.body2, Color.black, 0.16f);
            var spike = night ? d.detail : d.body2;
            var bone = C(night ? "d8d4f0" : "f2e6c4");
            var claw = C(night ? "eef2ff" : "fff6dc");
            var frill = night ? d.body2 : d.detail;
            // corpo
            B(body, new Vector3(0, 0, -0.2f), new Vector3(1.55f, 1.25f, 2.9f), d.body);
            B(body, new Vector3(0, 0.02f, 1.05f), new Vector3(1.75f, 1.36f, 1.1f), d.body);
            B(body, new Vector3(0, 0.04f, -1.25f), new Vector3(1.62f, 1.18f, 0.85f), d.body);
            B(body, new Vector3(0, 0.64f, -0.25f), new Vector3(1f, 0.08f, 2.7f), dark);
            foreach (float s in new[] { -1f, 1f })
                B(body, new Vector3(s * 0.66f, 0.62f, 1f), new Vector3(0.5f, 0.3f, 0.7f), scale);
            B(body, new Vector3(0, -0.6f, -0.1f), new Vector3(1.25f, 0.12f, 2.9f), belly);
            // Six belly plates sit 0.48 apart and are widest in the middle. |i - 2.5| gives 2.5,
            // 1.5, 0.5, 0.5, 1.5, 2.5, so the widths are 0.85, 0.93, 1.01, 1.01, 0.93 and 0.85,
            // with alternating colours.
            for (int i = 0; i < 6; i++)
                B(body, new Vector3(0, -0.675f, -1.3f + i * 0.48f), new Vector3(1.05f - Mathf.Abs(i - 2.5f) * 0.08f, 0.05f, 0.4f), i % 2 == 0 ? belly : bellyD);
            for (int i = 0; i < 3; i++)
                B(body, new Vector3(0, 0.3f - i * 0.3f, 1.62f), new Vector3(1f - i * 0.18f, 0.26f, 0.06f), i % 2 == 0 ? belly : bellyD);
            // Two glow-flagged seams sit between the chest plates.
            for (int i = 0; i < 2; i++)
                B(body, new Vector3(0, 0.15f - i * 0.3f, 1.615f), new Vector3(0.8f - i * 0.2f, 0.04f, 0.06f), d.glow, true);
            // escamas dos flancos
            foreach (float s in new[] { -1f, 1f })
                for (int row = 0; row < 2; row++)
                    for (int col = 0; col < 4; col++)
                    {
                        // Each side has two rows of four flank scales, the second row shifted back
                        // half a column (0.31).
                        float z = 1.15f - col * 0.62f - row * 0.31f;
                        // x is the half-width of whichever torso box the 0.56-deep scale overlaps:
                        // 0.875 for the front box (z 0.5 to 1.6), 0.81 for the rear box (z -1.675
                        // to -0.825), and otherwise 0.775 for the middle box, then moved 0.04
                        // inward. For example, z 1.15 overlaps the front box and gets 0.875, while
                        // z -0.71 reaches back to -0.99 and gets 0.81.
                        float x = Mathf.Max(Mathf.Max(z + 0.28f > 0.5f ? 0.875f : 0f, z - 0.28f < -0.82f ? 0.81f : 0f), 0.775f);
                        B(body, new Vector3(s * (x - 0.04f), 0.32f - row * 0.4f, z), new Vector3(0.16f, 0.32f, 0.56f), (col + row) % 2 == 0 ? scale : shade);
                    }
            if (night)
            {   // runas nos flancos
                // On the night dragon there are three runes per flank, and the middle one is
                // crossed by a horizontal bar.
                float[] runeZ = { 0.25f, -0.2f, -0.65f };
                foreach (float s in new[] { -1f, 1f })
                    for (int i = 0; i < 3; i++)
                    {
                        B(body, new Vector3(s * 0.83f, 0.12f, runeZ[i]), new Vector3(0.03f, 0.24f, 0.06f), d.detail, true);
                        if (i == 1) B(body, new Vector3(s * 0.83f, 0.16f, runeZ[i]), new Vector3(0.03f, 0.06f, 0.18f), d.detail, true);
                    }
            }
            // espinhos do dorso
            float[] spineZ = { 1.5f, 1.1f, -0.55f, -0.95f, -1.35f, -1.62f };
            for (int i = 0; i < spineZ.Length; i++)
            {
                // The front two spines (z > 0.5, on the taller chest box) start at y 0.7 with
                // heights 0.34 and 0.30. The rear four start at 0.68 and shrink from 0.38 by 0.05
                // each. The tips are glow-flagged only at night.
                float ht = i < 2 ? 0.34f - i * 0.04f : 0.38f - (i - 2) * 0.05f;
                float y = spineZ[i] > 0.5f ? 0.7f : 0.68f;
                B(body, new Vector3(0, y + ht * 0.4f, spineZ[i]), new Vector3(0.22f, ht * 0.8f, 0.3f), dark);
                B(body, new Vector3(0, y + ht * 0.85f, spineZ[i] - 0.07f), new Vector3(0.11f, ht * 0.5f, 0.15f), spike, night);
            }
            // sela
            var seat = C("");
            var leather = C("2e180e");
            var gold = C("d9b75a");
            var cloth = C(night ? "1c3a48" : "2a2346");
            float sz = 0.1f;
            B(body, new Vector3(0, 0.705f, sz), new Vector3(1.7f, 0.05f, 1f), cloth);
            B(body, new Vector3(0, 0.695f, sz), new Vector3(1.74f, 0.03f, 1.04f), gold);
            B(body, new Vector3(0, 0.755f, sz), new Vector3(0.62f, 0.09f, 0.8f), seat);
            B(body, new Vector3(0, 0.85f, sz + 0.42f), new Vector3(0.46f, 0.2f, 0.1f), leather);
            B(body, new Vector3(0, 0.98f, sz + 0.43f), new Vector3(0.22f, 0.07f, 0.12f), gold);
            B(body, new Vector3(0, 0.86f, sz - 0.42f), new Vector3(0.6f, 0.22f, 0.1f), leather);
            B(body, new Vector3(0, 0.985f, sz - 0.42f), new Vector3(0.62f, 0.035f, 0.12f), gold);
            foreach (float s in new[] { -1f, 1f })
            {
                B(body, new Vector3(s * 0.86f, 0.43f, sz), new Vector3(0.04f, 0.54f, 0.9f), cloth);
                B(body, new Vector3(s * 0.865f, 0.16f, sz), new Vector3(0.05f, 0.05f, 0.94f), gold);
                B(body, new Vector3(s * 0.885f, 0.02f, sz + 0.3f), new Vector3(0.035f, 1.36f, 0.14f), leather);
                B(body, new Vector3(s * 0.9f, -0.1f, sz + 0.3f), new Vector3(0.05f, 0.12f, 0.18f), gold);
                B(body, new Vector3(s * 0.9f, 0.42f, sz), new Vector3(0.03f, 0.55f, 0.06f), leather);
                B(body, new Vector3(s * 0.91f, 0.13f, sz), new Vector3(0.08f, 0.04f, 0.2f), gold);
            }
            B(body, new Vector3(0, -0.72f, sz + 0.3f), new Vector3(1.77f, 0.04f, 0.14f), leather);
            B(body, new Vector3(0, 0.52f, 1.655f), new Vector3(1.3f, 0.07f, 0.03f), leather);
            B(body, new Vector3(0, 0.52f, 1.675f), new Vector3(0.18f, 0.18f, 0.04f), gold);
            // pernas
            for (int i = 0; i < 4; i++)
            {
                bool front = i < 2;
                // Leg order is 0 front-left, 1 front-right, 2 hind-left, 3 hind-right.
                float sx = i % 2 == 0 ? -1f : 1f;
                float upLen = front ? 0.8f : 0.85f;
                // Front legs pitch 14° at the shoulder and -26° below it; hind legs pitch -24° and
                // +46°. FlyLeg solves each lower length so the 0.14 feet reach the ground.
                var up = FlyLeg(rig, new Vector3(sx * 0.74f, -0.3f, front ? 1.05f : -1.15f), front ? 14f : -24f, upLen, front ? -26f : 46f, 0.14f, out var low, out var lowLen, out var foot);
                B(up, new Vector3(0, -0.12f, front ? 0.02f : 0.05f), new Vector3(0.6f, 0.55f, front ? 0.62f : 0.78f), d.body); // coxa
                B(up, new Vector3(0, -upLen * 0.6f, 0), new Vector3(0.44f, upLen * 0.8f, 0.48f), d.body);
                B(low, new Vector3(0, -lowLen * 0.48f, 0), new Vector3(0.34f, lowLen + 0.1f, 0.38f), dark);
                B(low, new Vector3(0, -lowLen * 0.45f, 0.2f), new Vector3(0.26f, lowLen * 0.7f, 0.06f), shade);
                B(foot, new Vector3(0, -0.07f, 0.10f), new Vector3(0.5f, 0.14f, 0.6f), dark);
                for (int k = -1; k <= 1; k++) B(foot, new Vector3(k * 0.17f, -0.08f, 0.46f), new Vector3(0.10f, 0.12f, 0.22f), bone); // unhas
            }
            // legLen is a fixed value and is not taken from FlyLeg's lowLen results.
            rig.legLen = 1.50f;
            // pescoço em 4 segmentos
            var curve = body;
            // Four neck segments, each parented to the previous one and placed 0.32 up and 0.45
            // forward with no rotation, so the neck climbs in a straight slant.
            var pos = new Vector3(0, 0.45f, 1.70f);
            for (int i = 0; i < 4; i++)
            {
                var nz = P(curve, pos, "Neck");
                // Width tapers 0.08 per segment, from 0.9 to 0.66. ny is the box's underside, 0.18
                // - 0.475 nw, minus 0.02, so the 0.10-thick throat plate straddles the underside.
                float nw = 0.9f - i * 0.08f;
                float ny = 0.18f - nw * 0.475f - 0.02f;
                B(nz, new Vector3(0, 0.18f, 0.25f), new Vector3(nw, nw * 0.95f, 0.66f), d.body);
                B(nz, new Vector3(0, ny, 0.25f), new Vector3(nw * 0.72f, 0.10f, 0.56f), i % 2 == 0 ? belly : bellyD);
                foreach (float s in new[] { -1f, 1f })
                    B(nz, new Vector3(s * (nw * 0.5f + 0.02f), 0.26f, 0.22f), new Vector3(0.05f, nw * 0.5f, 0.44f), (i + (s > 0 ? 1 : 0)) % 2 == 0 ? scale : shade);
                // Each crest sits 0.12 above its box top and is 0.02 shorter per segment.
                B(nz, new Vector3(0, 0.18f + nw * 0.475f + 0.12f, 0.12f), new Vector3(0.13f, 0.26f - i * 0.02f, 0.20f), spike, night); // crista
                // Scarlet necks get a glow-flagged throat strip; night necks get a rune that
                // alternates sides from segment to segment.
                if (!night)
                    B(nz, new Vector3(0, ny - 0.055f, 0.25f), new Vector3(nw * 0.36f, 0.02f, 0.46f), d.glow, true);
                else
                    B(nz, new Vector3((i % 2 == 0 ? -1f : 1f) * (nw * 0.5f + 0.05f), 0.26f, 0.22f), new Vector3(0.025f, nw * 0.3f, 0.07f), d.detail, true); // runas por segmento
                rig.neck.Add(nz);
                curve = nz;
                pos = new Vector3(0, 0.32f, 0.45f);
            }
            rig.head = P(curve, new Vector3(0, 0.35f, 0.60f), "Head");
            var hd = rig.head;
            B(hd, new Vector3(0, 0.15f, 0.2f), new Vector3(0.95f, 0.72f, 0.95f), d.body);
            B(hd, new Vector3(0, 0.03f, 0.95f), new Vector3(0.62f, 0.38f, 0.8f), d.body);  // focinho
            B(hd, new Vector3(0, 0.25f, 0.92f), new Vector3(0.36f, 0.08f, 0.66f), shade);
            B(hd, new Vector3(0, 0.52f, 0.42f), new Vector3(1f, 0.12f, 0.34f), dark);
            B(hd, new Vector3(0, -0.17f, 0.95f), new Vector3(0.5f, 0.03f, 0.74f), C(""));
            B(hd, new Vector3(0, 0.56f, 0), new Vector3(0.1f, 0.18f, 0.14f), spike, night);
            foreach (float s in new[] { -1f, 1f })
            {
                B(hd, new Vector3(s * 0.47f, 0.33f, 0.5f), new Vector3(0.06f, 0.13f, 0.22f), d.detail, true); // olho
                B(hd, new Vector3(s * 0.5f, 0.33f, 0.52f), new Vector3(0.03f, 0.13f, 0.05f), C("120a10"));    // pupila
                B(hd, new Vector3(s * 0.16f, 0.21f, 1.31f), new Vector3(0.09f, 0.05f, 0.07f), C("1a1420"));   // narina
                // Two fangs per side, the rear one longer.
                for (int k = 0; k < 2; k++)
                    B(hd, new Vector3(s * 0.26f, k == 1 ? -0.23f : -0.2f, 0.85f + k * 0.4f), k == 1 ? new Vector3(0.07f, 0.16f, 0.07f) : new Vector3(0.06f, 0.1f, 0.06f), Color.white); // presas
                // Two horns per side, pitched 28° and 12° and yawed 14° and 38° outward. Both are
                // built along -z, so they sweep backward.
                var horn = RP(hd, new Vector3(s * 0.3f, 0.5f, 0.05f), new Vector3(28f, s * 14f, 0), "Horn");
                B(horn, new Vector3(0, 0, -0.22f), new Vector3(0.2f, 0.2f, 0.5f), bone);
                B(horn, new Vector3(0, 0.04f, -0.62f), new Vector3(0.15f, 0.15f, 0.42f), bone);
                B(horn, new Vector3(0, 0.1f, -0.95f), new Vector3(0.09f, 0.09f, 0.34f), claw);
                var horn2 = RP(hd, new Vector3(s * 0.44f, 0.38f, -0.08f), new Vector3(12f, s * 38f, 0), "Horn");
                B(horn2, new Vector3(0, 0, -0.15f), new Vector3(0.12f, 0.12f, 0.34f), bone);
                B(horn2, new Vector3(0, 0.03f, -0.4f), new Vector3(0.07f, 0.07f, 0.24f), claw);
                B(hd, new Vector3(s * 0.5f, 0.06f, 0), new Vector3(0.08f, 0.44f, 0.5f), frill);
                B(hd, new Vector3(s * 0.52f, 0, -0.32f), new Vector3(0.07f, 0.3f, 0.3f), Color.Lerp(frill, Color.black, 0.2f));
            }
            // The jaw pivot sits under the snout and carries the tongue, teeth and chin spikes.
            rig.jaw = P(hd, new Vector3(0, -0.27f, 0.4f), "Jaw");
            B(rig.jaw, new Vector3(0, -0.06f, 0.43f), new Vector3(0.56f, 0.18f, 0.86f), belly);
            B(rig.jaw, new Vector3(0, 0.045f, 0.38f), new Vector3(0.26f, 0.04f, 0.5f), C("b83a50")); // língua
            foreach (float s in new[] { -1f, 1f })
            {
                for (int k = 0; k < 2; k++)
                    B(rig.jaw, new Vector3(s * 0.23f, 0.07f, 0.6f + k * 0.28f), new Vector3(0.05f, 0.09f, 0.05f), Color.white);
                B(rig.jaw, new Vector3(s * 0.14f, -0.22f, 0.12f), new Vector3(0.07f, 0.2f, 0.07f), spike, night);
            }
            // cauda em 8 segmentos
            curve = body;
            // Eight chained tail segments sit 0.56 apart, each 0.015 lower than the last. Width
            // drops 0.085 per segment, from 0.82 to 0.225, and spike height follows 0.1 + 0.22 w.
            pos = new Vector3(0, 0.08f, -1.65f);
            for (int i = 0; i < 8; i++)
            {
                var seg = P(curve, pos, i == 0 ? "Tail" : "TailSeg");
                float w = 0.82f - i * 0.085f;
                float sh = 0.1f + w * 0.22f;
                B(seg, new Vector3(0, 0, -0.29f), new Vector3(w, w * 0.85f, 0.62f), i % 2 == 0 ? d.body : Color.Lerp(d.body, scale, 0.5f));
                B(seg, new Vector3(0, -w * 0.425f - 0.02f, -0.29f), new Vector3(w * 0.7f, 0.06f, 0.52f), i % 2 == 0 ? belly : bellyD);
                B(seg, new Vector3(0, w * 0.425f + sh * 0.5f - 0.01f, -0.24f), new Vector3(0.09f + w * 0.06f, sh, 0.2f), spike, night);
                rig.tailSegs.Add(seg);
                curve = seg;
                pos = new Vector3(0, -0.015f, -0.56f);
            }
            // Three pieces past the last segment form the tail blade, whose tip is glow-flagged at
            // night.
            B(curve, new Vector3(0, 0, -0.7f), new Vector3(0.8f, 0.09f, 0.42f), spike, night);
            B(curve, new Vector3(0, 0, -1.05f), new Vector3(0.42f, 0.09f, 0.32f), spike, night);
            B(curve, new Vector3(0, 0, -1.28f), new Vector3(0.14f, 0.08f, 0.18f), night ? d.glow : bone, night);
            // rig.tail is the first segment, and tailSegs holds all eight.
            rig.tail = rig.tailSegs[0];
            // The wings are built last, with dark passed as the wing bone colour and bone passed
            // as the claw colour.
            foreach (float s in new[] { -1f, 1f }) DragonWing(rig, d, s, night, dark, bone);
        }

        /// <summary>
        /// The arm pivot sits at the shoulder, with colours from body2, body and wing. The main bar
        /// runs 2.4 out along ±x.
        /// </summary>
        static void GriffinWing(Rig rig, MountDef d, float s)
        {
            var a = P(rig.body, new Vector3(s*0.7f, 0.52f, 0.8f), s<0?"WingL":"WingR");
            var skin = d.body2;
            var membL = Color.Lerp(d.body2, d.body, 0.25f);
            var membD = d.body;
            var membR = Color.Lerp(d.body, Color.black, 0.18f);
            var feather = d.wing;
            var featherD = Color.Lerp(d.wing, Color.black, 0.3f);
            B(a, new Vector3(s*1.2f,0,0),    new Vector3(2.4f, 0.22f, 0.3f),  membL);
            // Six coverts sit along the arm at 0.25 + 0.38 i. Each carries one secondary feather
            // on a Fan pivot that opens at s(10 - 2i)° and shuts at -s·84°.
            for (int i=0;i<6;i++){ // penas de cobertura e secundárias
                var sy = i%2*0.006f; float sx = s*(0.25f+i*0.38f);
                B(a,new Vector3(sx,-0.01f-sy,-0.26f),new Vector3(0.4f,0.11f,0.36f),membL);
                B(a,new Vector3(sx+s*0.05f,-0.035f-sy,-0.56f),new Vector3(0.4f,0.09f,0.4f),
                    i%2==0?membD:membR);
                var co=Fan(rig,a,new Vector3(sx,-0.06f-i*0.006f,-0.3f),s*(10-i*2),-s*84,"Secundaria");
                B(co,new Vector3(0,0,-0.62f),new Vector3(0.38f,0.06f,1.24f),i%2==0?feather:featherD);
                B(co,new Vector3(0,-0.004f,-1.30f),new Vector3(0.34f,0.055f,0.2f),skin);
            }
            // The tip pivot sits 2.4 out along the arm, and all the primaries hang from it.
            var tip=P(a,new Vector3(s*2.40f,0.01f,0),"Tip");
            B(tip,new Vector3(s*1.45f,0,0),new Vector3(2.9f,0.16f,0.22f),membL);
            B(tip,new Vector3(s*0.15f,0.06f,0.2f), new Vector3(0.36f,0.07f,0.34f), skin);
            for (int i=0;i<4;i++) B(tip,new Vector3(s*(0.35f+i*0.62f),-0.02f-i%2*0.006f,-0.3f),new Vector3(0.64f,0.1f,0.5f),i%2==0?membD:membR);
            // Eight primaries sit 0.36 apart and are 1.55 + 0.17 i long, from 1.55 to 2.74. They
            // open from +4s down to -38s degrees in 6° steps and shut at s·86°, and the last two
            // end in the detail colour.
            for (int i=0;i<8;i++) { float len=1.55f+i*0.17f; var f = Fan(rig,tip,new Vector3(s*(0.2f+i*0.36f),-0.05f-i*0.006f,-0.15f),-s*(-4+i*6),s*86,"Primaria"); B(f,new Vector3(0,0,-len*0.5f),new Vector3(0.34f,0.065f,len),i%2==0?feather:featherD); B(f,new Vector3(0,-0.003f,-len-0.10f),new Vector3(0.3f,0.06f,0.36f),i>=6?d.detail:skin); } // penas primárias
            if (s<0) { rig.wingL=a; rig.wingTipL=tip; } else { rig.wingR=a; rig.wingTipR=tip; }
        }

        /// <summary>
        /// Griffin: the body pivot is 1.9 up, with smaller fold values than the dragon. The lion
        /// rear uses d.body, the eagle front d.body2, the armour d.detail and the glow pieces
        /// d.glow.
        /// </summary>
        static void BuildGriffin(Rig rig, MountDef d)
        {
            rig.bodyY = 1.9f; rig.foldTilt = 10f; rig.foldRise = 6f; rig.foldOut = 0.08f;
            rig.body = P(rig.root, new Vector3(0, rig.bodyY, 0), "Body");
            var body = rig.body;
            var fur = d.body;
            var plume = d.body2;
            var armor = d.detail;
            var glow = d.glow;
            var wing = d.wing;
            var plumeD = Color.Lerp(plume, fur, 0.25f);
            var furD = Color.Lerp(fur, Color.black, 0.22f);
            var furL = Color.Lerp(fur, plume, 0.35f);
            var armorL = Color.Lerp(armor, Color.white, 0.35f);
            var wingD = Color.Lerp(wing, Color.black, 0.3f);
            var beak = C("");
            var beakD = C("b88a2a");
            var talon = C("e8b23c");
            var nail = C("2a2020");
            // corpo de leão + peito de águia
            B(body, new Vector3(0, -0.02f, -0.55f), new Vector3(1.30f, 1.10f, 1.9f), fur);
            B(body, new Vector3(0, 0.03f, -1.22f), new Vector3(1.40f, 1.12f, 0.75f), fur); // traseira
            B(body, new Vector3(0, -0.56f, -0.55f), new Vector3(1.08f, 0.08f, 1.7f), furL);
            foreach (float s in new[] { -1f, 1f }) B(body, new Vector3(s * 0.71f, -0.08f, -1.2f), new Vector3(0.05f, 0.70f, 0.62f), furD);
            B(body, new Vector3(0, 0.05f, 1.05f), new Vector3(1.50f, 1.3f, 1.10f), plume);
            B(body, new Vector3(0, 0.04f, 0.30f), new Vector3(1.40f, 1.18f, 0.4f), plumeD);
            foreach (float s in new[] { -1f, 1f })
                for (int j=0;j<2;j++) for (int i=0;i<2;i++)
                    B(body, new Vector3(s * 0.76f, 0.25f - j * 0.32f, 1.30f - i*0.38f-j*0.19f), new Vector3(0.04f, 0.26f, 0.36f), (j + i) % 2 == 0 ? plume : plumeD);
            // peitoral da armadura
            B(body, new Vector3(0, 0.08f, 1.63f), new Vector3(1.1f, 0.62f, 0.08f), armor);
            B(body, new Vector3(0, 0.4f, 1.63f), new Vector3(1.16f,0.06f,0.12f), armorL);
            B(body, new Vector3(0, -0.29f, 1.63f), new Vector3(0.66f,0.14f,0.08f), armor);
            B(body, new Vector3(0, -0.41f, 1.63f), new Vector3(0.30f,0.12f,0.08f), armor);
            B(body, new Vector3(0, 0.10f, 1.68f), new Vector3(0.30f,0.30f,0.05f), glow, true); // gema
            foreach (float s in new[] { -1f, 1f }) {
                B(body, new Vector3(s*0.27f,0.16f,1.68f), new Vector3(0.20f,0.06f,0.04f), armorL);
                B(body, new Vector3(s * 0.79f, 0, 1.02f), new Vector3(0.08f, 0.44f, 0.62f), armor);
                B(body, new Vector3(s * 0.795f, -0.24f, 1.02f), new Vector3(0.09f, 0.06f, 0.64f), glow);
                B(body, new Vector3(s * 0.73f, 0, -0.25f), new Vector3(0.05f, 0.86f, 1.4f), glow);
                B(body, new Vector3(s * 0.735f, -0.45f, -0.25f), new Vector3(0.06f, 0.07f, 1.44f), armor);
                B(body, new Vector3(s * 0.76f, 0.02f, -0.3f), new Vector3(0.04f, 0.36f, 0.36f), armor);
                B(body, new Vector3(s * 0.775f, 0.02f, -0.3f), new Vector3(0.03f, 0.18f, 0.18f), glow, true);
            }
            // sela
            var seat = C("3a2418");
            var strap = C("24160e");
            float sz = 0.05f;
            B(body, new Vector3(0, 0.655f, sz), new Vector3(1.5f, 0.05f, 0.9f), glow);
            B(body, new Vector3(0, 0.645f, sz), new Vector3(1.54f, 0.03f, 0.94f), armor);
            B(body, new Vector3(0, 0.705f, sz), new Vector3(0.6f, 0.07f, 0.74f), seat);
            B(body, new Vector3(0, 0.8f, sz + 0.4f), new Vector3(0.44f, 0.18f, 0.1f), strap);
            B(body, new Vector3(0, 0.93f, sz + 0.42f), new Vector3(0.2f, 0.08f, 0.14f), armor);
            B(body, new Vector3(0, 0.8f, sz - 0.38f), new Vector3(0.56f, 0.2f, 0.1f), strap);
            B(body, new Vector3(0, 0.915f, sz - 0.38f), new Vector3(0.58f, 0.035f, 0.12f), armor);
            foreach (float s in new[] { -1f, 1f })
            {
                B(body, new Vector3(s * 0.765f, 0.04f, sz + 0.3f), new Vector3(0.03f, 1.2f, 0.12f), strap);
                B(body, new Vector3(s * 0.77f, 0.42f, sz), new Vector3(0.03f, 0.5f, 0.06f), strap);
                B(body, new Vector3(s * 0.78f, 0.15f, sz), new Vector3(0.08f, 0.04f, 0.18f), armor);
            }
            B(body, new Vector3(0, -0.615f, sz + 0.3f), new Vector3(1.56f, 0.03f, 0.12f), strap);
            // pernas: garras de águia na frente, patas de leão atrás
            for (int i = 0; i < 4; i++)
            {
                bool front = i < 2;
                // Same leg order as the dragon: even i on the left, odd i on the right, and the
                // first two at the front.
                float s = i % 2 == 0 ? -1 : 1;
                if (front)
                {
                    // Front talons: FlyLeg with 12° and -14° and a 0.1 foot. The toes reach
                    // forward to 0.42 and a spur points back.
                    var up = FlyLeg(rig, new Vector3(s*0.45f,-0.4f,1.05f), 12f, 0.6f, -14f, 0.1f, out var low, out var lowLen, out var foot);
                    B(up,new Vector3(0,-0.2f,0),new Vector3(0.46f,0.62f,0.5f),plume);
                    B(up,new Vector3(0,-0.52f,-0.02f),new Vector3(0.5f,0.12f,0.54f),plumeD);
                    B(low,new Vector3(0,-lowLen*0.5f,0),new Vector3(0.18f,lowLen,0.2f),talon);
                    B(low,new Vector3(0,-lowLen*0.32f,0.11f),new Vector3(0.24f,lowLen*0.45f,0.07f),armor);
                    B(foot,new Vector3(0,-0.05f,0.02f),new Vector3(0.3f,0.1f,0.3f),talon);
                    for (int k=-1;k<=1;k++)
                    {
                        B(foot,new Vector3(k*0.1f,-0.065f,0.26f),new Vector3(0.07f,0.07f,0.26f),talon);
                        B(foot,new Vector3(k*0.1f,-0.07f,0.42f),new Vector3(0.06f,0.1f,0.08f),nail);
                    }
                    B(foot,new Vector3(0,-0.065f,-0.18f),new Vector3(0.07f,0.07f,0.16f),talon); // esporão
                }
                else
                {
                    // Hind lion legs: g = 1.9 - 0.32 = 1.58, upper drop 0.68 cos 16° = 0.654, foot
                    // 0.14 and cos 22° = 0.927 give a lower leg about 0.848 long.
                    var up = FlyLeg(rig, new Vector3(s*0.50f,-0.32f,-1.2f),-16f,0.68f,38f,0.14f, out var low, out var lowLen, out var foot);
                    B(up,new Vector3(0,-0.26f,0.02f),new Vector3(0.5f,0.82f,0.66f),fur);
                    B(low,new Vector3(0,-lowLen*0.5f,0),new Vector3(0.30f,lowLen+0.08f,0.34f),fur);
                    B(foot,new Vector3(0,-0.07f,0.08f),new Vector3(0.40f,0.14f,0.46f),furL);
                    for (int k=-1;k<=1;k++) B(foot,new Vector3(k*0.13f,-0.1f,0.33f),new Vector3(0.11f,0.08f,0.08f),furD);
                }
            }
            rig.legLen = 1.4f;
            // pescoço em 2 segmentos
            var neck = P(body, new Vector3(0, 0.42f, 1.4f), "Neck");
            B(neck, new Vector3(0, 0.22f, 0.15f), new Vector3(0.92f, 0.84f, 0.72f), plume);
            foreach (float s in new[] { -1f, 1f })
                B(neck, new Vector3(s * 0.48f, 0.12f, 0.1f), new Vector3(0.05f, 0.62f, 0.5f), plumeD);
            B(neck, new Vector3(0, 0.05f, 0.53f), new Vector3(0.6f, 0.5f, 0.05f), plumeD);
            rig.neck.Add(neck);
            var neck2 = P(neck, new Vector3(0, 0.5f, 0.18f), "Neck");
            B(neck2, new Vector3(0, 0.14f, 0.1f), new Vector3(0.8f, 0.72f, 0.62f), plume);
            for (int i = 0; i < 2; i++)
                B(neck2, new Vector3(0, 0.3f - i * 0.2f, -0.24f - i * 0.04f), new Vector3(0.6f, 0.16f, 0.1f), plumeD);
            rig.neck.Add(neck2);
            rig.head = P(neck2, new Vector3(0, 0.38f, 0.22f), "Head");
            var hd = rig.head;
            B(hd, new Vector3(0, 0.15f, 0.12f), new Vector3(0.78f, 0.70f, 0.80f), plume);
            // bico
            B(hd, new Vector3(0, 0.25f, 0.56f), new Vector3(0.36f, 0.13f, 0.12f), beak);
            B(hd, new Vector3(0, 0.12f, 0.72f), new Vector3(0.32f, 0.27f, 0.36f), beak);
            B(hd, new Vector3(0, 0.07f, 0.98f), new Vector3(0.24f, 0.20f, 0.20f), beak);
            B(hd, new Vector3(0, -0.05f, 1.06f), new Vector3(0.14f, 0.18f, 0.12f), beakD); // ponta
            B(hd, new Vector3(0, -0.16f, 1.03f), new Vector3(0.08f, 0.08f, 0.06f), beakD);
            // elmo
            B(hd, new Vector3(0, 0.53f, 0.20f), new Vector3(0.50f, 0.07f, 0.50f), armor);
            B(hd, new Vector3(0, 0.42f, 0.53f), new Vector3(0.10f, 0.18f, 0.06f), armor);
            B(hd, new Vector3(0, 0.46f, 0.565f), new Vector3(0.10f, 0.10f, 0.03f), glow, true);
            foreach (float sx in new[] { -1f, 1f })
            {
                B(hd, new Vector3(sx * 0.405f, 0.02f, 0.18f), new Vector3(0.05f, 0.30f, 0.42f), plumeD);
                // The brows are rolled 14° outward on each side.
                B(RP(hd, new Vector3(sx * 0.25f, 0.44f, 0.42f), new Vector3(0, 0, sx * 14), "Brow"), Vector3.zero, new Vector3(0.30f, 0.09f, 0.32f), Color.Lerp(plume, wing, 0.35f));
                B(hd, new Vector3(sx * 0.39f, 0.30f, 0.38f), new Vector3(0.04f, 0.11f, 0.13f), VoxelFactory.Hex("ffb020"), true); // olho
                B(hd, new Vector3(sx * 0.405f, 0.30f, 0.40f), new Vector3(0.02f, 0.06f, 0.06f), VoxelFactory.Hex("1a1420"));    // pupila
                B(hd, new Vector3(sx * 0.12f, 0.26f, 0.63f), new Vector3(0.04f, 0.04f, 0.03f), C(""));   // narina
                B(hd, new Vector3(sx * 0.42f, 0.22f, 0.06f), new Vector3(0.04f, 0.22f, 0.30f), armor);
                B(RP(hd, new Vector3(sx * 0.22f, 0.42f, 0.05f), new Vector3(18, -sx * 20, 0), "Crista"), new Vector3(0, 0, -0.2f), new Vector3(0.08f, 0.04f, 0.40f), plume);
            }
            // Five crest feathers each step 0.02 down and 0.13 back while pitching 22° + 9i and
            // growing to 0.42 + 0.05i long. They alternate between glow and plume colours, and
            // each has an armour cap.
            for (int i = 0; i < 5; i++)
            {   // crista de penas do alto da cabeça à nuca
                float len = 0.42f + i * 0.05f;
                var spk = RP(hd, new Vector3(0, 0.48f - i * 0.02f, 0.2f - i * 0.13f), new Vector3(22 + i * 9, 0, 0), "Crista");
                B(spk, new Vector3(0, 0, -len * 0.5f), new Vector3(0.13f - i * 0.015f, 0.05f, len), i % 2 == 0 ? glow : plume);
                B(spk, new Vector3(0, 0.01f, -len), new Vector3(0.10f, 0.045f, 0.12f), armor);
            }
            rig.jaw = P(hd, new Vector3(0, -0.03f, 0.56f), "Jaw");
            B(rig.jaw, new Vector3(0, -0.03f, 0.18f), new Vector3(0.26f, 0.09f, 0.4f), beakD);
            B(rig.jaw, new Vector3(0, 0.02f, 0.12f), new Vector3(0.12f, 0.03f, 0.22f), VoxelFactory.Hex("d06a7a"));
            // cauda de leão com tufo na ponta
            Transform tl = body;
            var tailAt = new Vector3(0, 0.30f, -1.58f);
            // The tail pitches chain -38°, -14°, +16° and +26° into cumulative -38°, -52°, -36°
            // and -10°, so the tail rises and then arcs back down. Segments sit 0.4 apart and
            // taper by 0.015; the third has an armour ring and the last carries the tuft.
            float[] pdx = { -38f, -14f, 16f, 26f };
            for (int i = 0; i < 4; i++)
            {
                var sg = P(tl, tailAt, i == 0 ? "Tail" : "TailSeg");
                sg.localRotation = Quaternion.Euler(pdx[i], 0, 0);
                float w = 0.17f - i * 0.015f;
                B(sg, new Vector3(0, 0, -0.2f), new Vector3(w, w, 0.44f), fur);
                if (i == 2) B(sg, new Vector3(0, 0, -0.12f), new Vector3(0.21f, 0.21f, 0.08f), armor);
                rig.tailSegs.Add(sg);
                tl = sg;
                tailAt = new Vector3(0, 0, -0.4f);
            }
            B(tl, new Vector3(0, -0.08f, -0.40f), new Vector3(0.24f, 0.24f, 0.14f), wing);
            B(tl, new Vector3(0, 0, -0.55f), new Vector3(0.32f, 0.32f, 0.36f), wing);
            B(tl, new Vector3(0, 0.06f, -0.78f), new Vector3(0.22f, 0.22f, 0.20f), wingD);
            rig.tail = rig.tailSegs[0];
            foreach (float s in new[] { -1f, 1f }) GriffinWing(rig, d, s);
        }

        /// <summary>
        /// Which fields are filled depends on the builder: fit, tongue and the pet capybara's props
        /// come from pet builders; bits, reins, forelock and mane only from the horse; wing tips
        /// and fan lists only from flying mounts; seatTop and the hand pivots only from Saddle.
        /// Unset Transforms stay null and unset lists stay empty.
        /// </summary>
        public class Rig
        {
            public Transform root;
            public Transform body;
            public Transform head;
            public Transform tail;
            public Transform wingL;
            public Transform wingR;
            public Transform accessory;
            public Transform earL;
            public Transform earR;
            public Transform jaw;
            public Transform tongue;
            public Transform prop;
            public Transform prop2;
            /// <summary>
            /// Set only by BuildPet's builders; mounts leave it null.
            /// </summary>
            public PetFit fit;
            public Transform wingTipL;
            public Transform wingTipR;
            /// <summary>
            /// Height of the body pivot above the root, in unscaled units.
            /// </summary>
            public float bodyY;
            /// <summary>
            /// A nominal leg length set by each builder; for the horse it is 0.41 + 0.47 = 0.88.
            /// </summary>
            public float legLen;
            public Transform forelock;
            public Transform bitL;
            public Transform bitR;
            public Transform handL;
            public Transform handR;
            /// <summary>
            /// Set only by Saddle, so dragons, griffins and pets keep 0.
            /// </summary>
            public float seatTop;
            /// <summary>
            /// True only for ground mounts.
            /// </summary>
            public bool gaited;
            /// <summary>
            /// 0 horse, 1 turtle, 2 cat and 3 capybara for ground mounts; pets and flying mounts
            /// keep the default 0.
            /// </summary>
            public int species;
            /// <summary>
            /// From base to tip.
            /// </summary>
            public readonly List<Transform> neck = new List<Transform>();
            public readonly List<Transform> tailSegs = new List<Transform>();
            /// <summary>
            /// Four entries for quadrupeds and two for birds, in the order each builder adds them.
            /// </summary>
            public readonly List<Transform> legs = new List<Transform>();
            /// <summary>
            /// These defaults stay until BuildQuad overwrites them; birds and mounts keep them.
            /// </summary>
            public float bodyW = 0.22f;
            public float bodyH = 0.22f;
            public float bodyL = 0.42f;
            /// <summary>
            /// Filled only through LegJoint, so for mounts legLow[i] is the lower pivot of legs[i];
            /// pets leave it empty.
            /// </summary>
            public readonly List<Transform> legLow = new List<Transform>();
            public readonly List<Transform> mane = new List<Transform>();
            /// <summary>
            /// Horses only: 0 and 1 form the left rein, 2 and 3 the right.
            /// </summary>
            public readonly List<Transform> reins = new List<Transform>();
            /// <summary>
            /// Applied to the root only for ground mounts.
            /// </summary>
            public float scale = 1f;
            /// <summary>
            /// Filled in parallel with fanOpen and fanShut by Fan, for flying mounts only.
            /// </summary>
            public readonly List<Transform> wingFan = new List<Transform>();
            public readonly List<Quaternion> fanOpen = new List<Quaternion>();
            public readonly List<Quaternion> fanShut = new List<Quaternion>();
            /// <summary>
            /// The dragon overwrites these with 26, 10 and 0.10, and the griffin with 10, 6 and
            /// 0.08; other rigs keep the defaults.
            /// </summary>
            public float foldTilt = 20f;
            public float foldRise = 8f;
            public float foldOut = 0.1f;
        }

        /// <summary>
        /// Head values are in the head pivot's space (earBow in ear-pivot space), and chest, back
        /// and body values are in body-pivot space. u scales fixed-size accessory parts relative to
        /// a 0.24 head.
        /// </summary>
        public class PetFit
        {
            /// <summary>
            /// bird switches AccEar and AccBowTie to their bird placements, ruff sends neck pieces
            /// and the bandana bib to the chest, and earHang mirrors earBow per side.
            /// </summary>
            public bool bird, earsUp, ruff, earHang;
            public float sideX, headZc, headD, faceZ, bottomY, blockTop, topY, topZ;
            public float hatW, capW, capD, capZ, sinkY, eyeX, eyeY, eyeHW, eyeHH, eyeFrontZ;
            public Vector3 earBow;
            public float chestZ, chestTop, chestW, backY, backFrontZ, bodyW, bodyH, bodyL;
            /// <summary>
            /// Defaults to 1; QuadFit sets it to hs / 0.24 and BirdFit to about 0.6.
            /// </summary>
            public float u = 1f;
        }
    }
}
