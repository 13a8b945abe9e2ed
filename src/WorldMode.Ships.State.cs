/*
 * Holds the player's ship state, the shipyard palettes and sail emblems, the checks for where a
 * ship may be summoned, the summoning portal and the caravel model, plus fields for sea-surface
 * life, the Celestial Serpent and wind ribbons. A summon creates the portal with MakeShipPortal at
 * almost zero scale, grows it with the ShipPortalOpen coroutine, then shrinks and destroys it with
 * ShipPortalClose; both coroutines scatter sparks through ShipPortalMotes. BuildCaravel reads the
 * six-field look from CurLook(2) and turns each field into a colour, emblem or figurehead by
 * indexing the palette arrays declared here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        // ---- navio do jogador ----
        Interactable boatInteract, seaSummonIt;
        bool boatSinking, shipPortalBusy;
        float seaSpin;                  // giro do redemoinho (s restantes)
        Vector3 seaPull;                // arrasto do redemoinho (m/s)
        float cannonCd;
        float shipScanT, shipWarnUntil;
        bool shipScanFlip;
        string shipWarn;
        /// <summary>
        /// A fixed array of 32 collider slots, created once with the component and reused.
        /// </summary>
        readonly Collider[] clearHits = new Collider[32];
        int[] buildLook;                // visual em teste no estaleiro (null = o salvo)
        Material ambMat, wakeMat;
        const string NpcMara = "Capitã Mara";
        const int CaravelPrice = 25000;
        /// <summary>
        /// BuildCaravel places a barrel and a trim ring at each of these z offsets on both sides,
        /// so the caravel carries 3 × 2 = 6 cannons.
        /// </summary>
        static readonly float[] CarCannonZ = { -3.2f, 0f, 3.2f };              // 3 canhões por bordo
        static readonly float[] GalDeckCannonZ = { -10f, -5f, 0f, 5f, 10f };
        /// <summary>
        /// The index matches the ship type number: BuildCaravel asks for CurLook(2), and entry 2
        /// here is the caravel.
        /// </summary>
        static readonly string[] ShipNames = { "Veleiro", "Galeão", "Caravela" };

        // ---- estaleiro: paletas (0 = cor original do navio) ----
        int yardType;
        int[] yardPending;
        Vector3 yardPos;
        /// <summary>
        /// Each palette runs parallel to its names array and both have 8 entries, with entry 0
        /// empty to match "Original"; BuildCaravel passes its own default hex to PalC along with
        /// the chosen index.
        /// </summary>
        static readonly string[] HullPal = { "", "8a5a32", "6b3f24", "4a3020", "a06a3a", "2e2a30", "5a6a7a", "7a2a2a" };
        static readonly string[] HullNames = { "Original", "Carvalho", "Mogno", "Ébano", "Cedro", "Breu", "Cinza-azul", "Rubro" };
        static readonly string[] SailPal = { "", "f8f4ec", "f2ece0", "d9433f", "2e5aa8", "1e1e24", "e2b65a", "4a8a4a" };
        static readonly string[] SailNames = { "Original", "Linho", "Marfim", "Carmesim", "Anil", "Noite", "Açafrão", "Musgo" };
        /// <summary>
        /// This palette serves two look fields, the trim (field 2) and the flag (field 3), so
        /// ShipLookMax lists its length twice.
        /// </summary>
        static readonly string[] TrimPal = { "", "d9b75a", "a8322f", "e2b65a", "c0c8d0", "2e5aa8", "4aa86a", "f8f4ec" };
        static readonly string[] TrimNames = { "Original", "Latão", "Carmesim", "Ouro", "Prata", "Azul", "Verde", "Marfim" };
        /// <summary>
        /// These 10 names line up with the 10 rows of ShipEmblems, whose row 0 is null for
        /// "Nenhum".
        /// </summary>
        static readonly string[] EmblemShipNames = { "Nenhum", "Âncora", "Estrela", "Coroa", "Coração", "Caveira", "Onda", "Sol", "Lua", "Espadas" };
        // emblemas 7×7 das velas ('#' = pintado)
        static readonly string[][] ShipEmblems =
        {
            null,
            new[] { "...#...", "..###..", "...#...", "...#...", "#..#..#", "##.#.##", ".#####." },
            new[] { "...#...", "...#...", "#######", ".#####.", "..###..", ".##.##.", "##...##" },
            new[] { "#..#..#", "##.#.##", "#######", "#######", ".#####.", ".#####.", "......." },
            new[] { ".##.##.", "#######", "#######", ".#####.", "..###..", "...#...", "......." },
            new[] { ".#####.", "#######", "#..#..#", "#######", ".##.##.", "..###..", "..#.#.." },
            new[] { ".......", "..##...", ".#..#..", "#....##", ".......", "..##...", "##..###" },
            new[] { "#..#..#", ".#.#.#.", "..###..", "#######", "..###..", ".#.#.#.", "#..#..#" },
            new[] { "..###..", ".##....", "##.....", "##.....", "##.....", ".##....", "..###.." },
            new[] { "#.....#", ".#...#.", "..#.#..", "...#...", "..#.#..", "##...##", "#.....#" },
        };
        // quantas opções cada um dos 6 campos do visual tem
        static int[] ShipLookMax => new[] { HullPal.Length, SailPal.Length, TrimPal.Length, TrimPal.Length, ShipEmblems.Length, FigureNames.Length };

        // ---- onde dá para invocar ----
        bool RealSeaForShip(Vector3 p) => gen != null && gen.IsOpenSea(p.x, p.z);

        /// <summary>
        /// True when the point's horizontal distance to any settlement centre is under that
        /// settlement's radius plus 50 m; for example, with radius 30 a point 70 m away counts (70
        /// &lt; 80). With no generator or no settlements, the result is false.
        /// </summary>
        bool NearVillageForShip(Vector3 p)
        {
            if (gen == null) return false;
            Vector2 q = new Vector2(p.x, p.z);
            foreach (var s in gen.settlements) if (Vector2.Distance(s.c, q) < s.r + 50f) return true;
            return false;
        }

        // ---- portal de invocação ----
        static float ShipPortalR(int type) => type == 1 ? 9f : type == 2 ? 7f : 5f;

        /// <summary>
        /// The portal faces fwd and starts at scale 0.01, so it is almost invisible until
        /// ShipPortalOpen grows it. The effect size follows R: with R = 9 it is 9 × 2 / 7.4 / 1.08
        /// ≈ 2.25.
        /// </summary>
        Transform MakeShipPortal(Vector3 pc, Vector3 fwd, float R)
        {
            var t = new GameObject("PortalDoNavio").transform;
            t.SetParent(root, false);
            t.SetPositionAndRotation(pc, Quaternion.LookRotation(fwd, Vector3.up));
            t.gameObject.AddComponent<RaidPortalFx>().Build(VoxelFactory.Hex("63b0ff"), R * 2f / 7.4f / 1.08f, VoxelFactory.Hex("bfeaff"), false);
            t.localScale = Vector3.one * 0.01f;
            return t;
        }

        /// <summary>
        /// Over 0.6 s the scale follows a smoothstep from 0.01 to 1; at t = 0.3 the input is 0.5
        /// and so is the scale. Each frame has a 50% chance of a spark on the ring at its current
        /// size. The loop stops early if the portal is destroyed.
        /// </summary>
        IEnumerator ShipPortalOpen(Transform portal, Vector3 pc, Vector3 fwd, float R)
        {
            Sfx.Play(Snd.Portal, 0.8f, 1.1f, 0.06f);
            for (float t = 0f; t < 0.6f && portal != null; t += Time.deltaTime)
            {
                float k = Mathf.SmoothStep(0f, 1f, t / 0.6f);
                portal.localScale = Vector3.one * Mathf.Max(0.01f, k);
                ShipPortalMotes(pc, fwd, R, k, 0.5f);
                yield return null;
            }
            // The last frame inside the loop still has t < 0.6, leaving the scale just under 1, so
            // it is set to exactly 1 here.
            if (portal != null) portal.localScale = Vector3.one;
        }

        /// <summary>
        /// The reverse of the opening, run over 0.5 s with a 30% spark chance per frame. The portal
        /// is destroyed only here, and only if it still exists.
        /// </summary>
        IEnumerator ShipPortalClose(Transform portal, Vector3 pc, Vector3 fwd, float R)
        {
            for (float t = 0f; t < 0.5f && portal != null; t += Time.deltaTime)
            {
                float k = 1f - Mathf.SmoothStep(0f, 1f, t / 0.5f);
                portal.localScale = Vector3.one * Mathf.Max(0.01f, k);
                ShipPortalMotes(pc, fwd, R, k, 0.3f);
                yield return null;
            }
            if (portal != null) Destroy(portal.gameObject);
        }

        // faíscas na borda do anel (k = abertura 0..1, rate = chance por quadro)
        void ShipPortalMotes(Vector3 pc, Vector3 fwd, float R, float k, float rate)
        {
            if (Random.value > rate) return;
            // side is horizontal and perpendicular to fwd, so the ring of sparks lies in the plane
            // of side and up, the same plane the portal faces.
            Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
            float a = Random.value * Mathf.PI * 2f;
            // Multiplying by R × k keeps each spark on the rim of the portal at its current
            // opening.
            Vector3 rim = pc + (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * R * k;
            using (NetSync.Local())
                Fx.Mote(rim, fwd * Random.Range(0.5f, 2f) + Vector3.up * 0.4f, Color.white, new Color(0.4f, 0.75f, 1f, 0f), Random.Range(0.12f, 0.25f), Random.Range(0.5f, 0.9f), -0.5f);
        }

        // ---------------- caravela ----------------
        void BuildCaravel()
        {
            // The shared ship parameters (top speed, half length and width, sink depth, turn rate,
            // helm point) are set before the model is built, so they describe the caravel.
            BoatMax = 40f;
            shipHalfLen = 9.4f; shipHalfW = 3.6f; shipSink = 0.9f; shipTurn = 20f;
            // The helm sits at the same x and z as the wheel pivot built below, 1.4 m lower.
            helmLocal = new Vector3(0f, 3.3f, -6.6f);
            boat = new GameObject("Caravela").transform;
            boat.SetParent(root, false);
            // The look fields are 0 hull, 1 sail, 2 trim, 3 flag, 4 emblem and 5 figurehead, in
            // the same order as ShipLookMax.
            int[] lk = CurLook(2);
            // The dark wood is the chosen hull colour moved 22% toward black, so it follows any
            // hull colour.
            Color woodC = PalC(HullPal, lk[0], "7a4a2a"), woodDark = Color.Lerp(woodC, Color.black, 0.22f);
            Color planC = C("c09060"), ropeC = C("c8a070");
            Color trimC = PalC(TrimPal, lk[2], "e2b65a"), sailC = PalC(SailPal, lk[1], "f4ecd8");
            Color flagC = PalC(TrimPal, lk[3], "c8433a");
            // casco em camadas, mais largo no meio
            VoxelFactory.Cube(boat, new Vector3(0f, 0.4f, 0f), new Vector3(3.6f, 0.8f, 15f), woodDark, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.3f, 0f), new Vector3(6.4f, 1.2f, 17f), woodC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.3f, 9.4f), new Vector3(3.4f, 1.1f, 2f), woodC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.6f, 10.6f), new Vector3(1.4f, 0.8f, 1.2f), woodC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 1.95f, 0f), new Vector3(6.5f, 0.14f, 17.2f), trimC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 2.05f, 0f), new Vector3(6.1f, 0.08f, 16.6f), planC, false, true, true, "v");      // convés
            // s takes the values -1 and 1, mirroring each rail and its cannons onto both sides.
            for (int s = -1; s <= 1; s += 2)
            {
                VoxelFactory.Cube(boat, new Vector3(s * 3.15f, 2.6f, 0f), new Vector3(0.22f, 1f, 16.6f), woodDark, false, true, true, "v");
                VoxelFactory.Cube(boat, new Vector3(s * 3.15f, 3.12f, 0f), new Vector3(0.3f, 0.06f, 16.8f), trimC, false, false, false, "v");
                foreach (float z in CarCannonZ)
                {
                    VoxelFactory.Cube(boat, new Vector3(s * 3.4f, 2.55f, z), new Vector3(0.6f, 0.28f, 0.28f), C("2e2b33"), false, false, true, "v");
                    VoxelFactory.Cube(boat, new Vector3(s * 3.26f, 2.55f, z), new Vector3(0.1f, 0.5f, 0.5f), trimC, false, false, false, "v");
                }
            }
            // castelo da popa com a cabine e o leme
            VoxelFactory.Cube(boat, new Vector3(0f, 2.9f, -6.2f), new Vector3(5.6f, 1.7f, 4f), C("f2ece0"), false, true, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 3.82f, -6.2f), new Vector3(6f, 0.16f, 4.4f), trimC, false, true, true, "v");
            // The castle's front face is at z = -6.2 + 2 = -4.2, so windows at -4.18 sit 2 cm in
            // front of it and stay visible.
            foreach (float dx in new[] { -1.4f, 0f, 1.4f })
                VoxelFactory.Cube(boat, new Vector3(dx, 2.9f, -4.18f), new Vector3(0.6f, 0.5f, 0.04f), C("ffe0a0"), true, false, false, "v");
            boatWheel = VoxelFactory.Pivot(boat, new Vector3(0f, 4.7f, -6.6f), "Wheel");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(1f, 0.12f, 0.12f), trimC, false, false, true, "v");
            VoxelFactory.Cube(boatWheel, Vector3.zero, new Vector3(0.12f, 1f, 0.12f), trimC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 4.3f, -6.6f), new Vector3(0.2f, 0.9f, 0.2f), woodDark, false, false, true, "v");
            // dois mastros, gávea no principal
            VoxelFactory.Cube(boat, new Vector3(0f, 7.6f, 1f), new Vector3(0.55f, 11f, 0.55f), woodDark, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 6.4f, 5.8f), new Vector3(0.45f, 8.6f, 0.45f), woodDark, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 11.2f, 1f), new Vector3(1.8f, 0.2f, 1.8f), woodC, false, false, true, "v");
            VoxelFactory.Cube(boat, new Vector3(0f, 11.55f, 1f), new Vector3(1.9f, 0.5f, 0.1f), woodDark, false, false, false, "v");
            boatSail = VoxelFactory.Pivot(boat, new Vector3(0f, 7f, 1.3f), "Sail");
            // Only the main sail carries the emblem in field 4. Its colour is the trim when an
            // emblem is chosen and a fixed gold otherwise, while the fore sail below always passes
            // emblem 0.
            SailCloth(boatSail, 6.2f, 5.6f, 0.14f, sailC, lk[4], lk[4] > 0 ? trimC : C("d9b75a"), 5, false);
            Transform fore = VoxelFactory.Pivot(boat, new Vector3(0f, 6.2f, 6.1f), "Sail2");
            SailCloth(fore, 4.6f, 4.2f, 0.12f, sailC, 0, trimC, 4, true);
            Rope(boat, new Vector3(0f, 13f, 1f), new Vector3(0f, 2.4f, 10.4f), 0.05f, ropeC);
            Rope(boat, new Vector3(0f, 13f, 1f), new Vector3(0f, 4f, -8f), 0.05f, ropeC);
            Rope(boat, new Vector3(0f, 12f, 1f), new Vector3(3f, 3.1f, 1f), 0.04f, ropeC);
            Rope(boat, new Vector3(0f, 12f, 1f), new Vector3(-3f, 3.1f, 1f), 0.04f, ropeC);
            MastFlag(boat, new Vector3(0f, 13.3f, 1f), 1.2f, 0.7f, flagC, Color.Lerp(flagC, Color.white, 0.4f));
            // Hull texture strips are applied once per side, with the side sign passed in.
            foreach (int side in new[] { -1, 1 })
                ShipTex.Hull(boat, 3.21f, side, 0.7f, 1.9f, -8.4f, 8.4f, 0.15f, woodC, 20 + side, 0.6f);
            // The figurehead hangs from its own pivot and uses look field 5.
            Transform fig = VoxelFactory.Pivot(boat, new Vector3(0f, 0.2f, 0.4f), "FigWrap");
            Figurehead(fig, lk[5], trimC, woodC);
        }

        // ---- vida da superfície do mar ----
        Transform surfRoot;
        float surfScan;

        // ---- a Serpente Celeste (sobre o Reino dos Céus) ----
        Transform serpentRoot, serpHead;
        Mesh serpBody, serpLines, serpDots;
        /// <summary>
        /// Static, so these materials are shared by every WorldMode instance rather than held per
        /// object.
        /// </summary>
        static Material serpAddDots, serpAddLines;
        Vector3[] serpP, serpT, serpSide, serpUp, serpV, serpN;
        float[] serpRad;
        static readonly Color SGold = VoxelFactory.Hex("e8b84a");
        static readonly Color SGoldDeep = VoxelFactory.Hex("b07a1a");
        static readonly Color SPearl = VoxelFactory.Hex("f2eee6");
        static readonly Color SCream = VoxelFactory.Hex("e8dcc0");
        static readonly Color SGlow = VoxelFactory.Hex("9af0ff");

        // ---- faixas de vento em volta do navio ----
        WindRibbon[] windRibbons;
        float windRibbonT, windSpawnT;
        Vector3 windAnchor;
        /// <summary>
        /// Ribbons fade from white at the start of the gradient to a pale blue at the end.
        /// </summary>
        static readonly GradientColorKey[] windCK = { new GradientColorKey(Color.white, 0f), new GradientColorKey(new Color(0.85f, 0.95f, 1f), 1f) };
    }
}
