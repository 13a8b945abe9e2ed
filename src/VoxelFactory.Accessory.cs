/*
 * Builds one accessory for a character model out of scaled cubes placed on its head or torso. The
 * accessory is picked by passing the index through CharacterLook.Mod with the count of accessory
 * names. Each case calls Cube with hand-tuned local offsets, sizes and colours taken from accent,
 * hair, fixed Hex values, or accent darkened with Color.Lerp toward black. Several cases first
 * create a named Pivot and hang their cubes under it, so the group can be rotated or given a
 * Spinner as one unit. Indices with no case of their own are handed to BuildHat.
 */
using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// Monta modelos de personagem, arma e plataforma a partir de caixas e puro script.
    /// Cada "voxel" é um GameObject de cubo escalonado — fáceis de pintar e de mover.
    /// </summary>
    public static partial class VoxelFactory
    {
        /// <summary>
        /// Takes accent for the main colour and hair for pieces meant to match the hair; only cases
        /// 4, 9 and 16 read hair. Positions are local to m.head or m.torso, so the pieces follow
        /// those transforms.
        /// </summary>
        static void BuildAccessory(CharacterModel m, int acc, Color accent, Color hair)
        {
            // Switches on the value Mod returns for acc and the name count, not on acc itself, and
            // passes that same value on to BuildHat in the default branch.
            switch (CharacterLook.Mod(acc, CharacterLook.AccessoryNames.Length))
            {
                // Headband: a band at y 0.42, two thin darker lines on its front face, and a knot
                // with a tilted tail at the back (z about -0.27 and -0.34).
                case 1:
                    Cube(m.head, new Vector3(0,0.42f,0), new Vector3(0.53f,0.08f,0.51f), accent);
                    // The two lines sit 0.022 above and below the band centre at z 0.258, just in
                    // front of it, and are built with solid:false.
                    foreach (float z in new float[]{-0.022f,0.022f}) Cube(m.head, new Vector3(0,0.42f+z,0.258f), new Vector3(0.5f,0.012f,0.01f), Color.Lerp(accent,Color.black,0.35f), solid:false);
                    Cube(m.head, new Vector3(0.08f,0.42f,-0.27f), new Vector3(0.1f,0.1f,0.06f), Color.Lerp(accent,Color.black,0.2f));
                    // Cube returns an object whose transform is rotated right away, tilting the
                    // tail 30° on X and 15° on Y.
                    Cube(m.head, new Vector3(0.08f,0.36f,-0.34f), new Vector3(0.06f,0.06f,0.24f), accent).transform.localRotation = Quaternion.Euler(30,15,0);
                    break;
                // Collar ring on the torso at y 0.6, plus a scarf tail.
                case 2:
                    Cube(m.torso, new Vector3(0,0.6f,0), new Vector3(0.46f,0.1f,0.44f), accent);
                    // The tail's pivot is stored in m.scarf, the only case in this method that
                    // saves a pivot on the model. Its cube is offset -0.25 on z, so it extends
                    // backward from the pivot.
                    m.scarf = Pivot(m.torso, new Vector3(0.1f,0.6f,-0.2f), "Scarf");
                    Cube(m.scarf, new Vector3(0,0,-0.25f), new Vector3(0.14f,0.06f,0.5f), accent);
                    break;
                case 3:
                    // Two horns at x ±0.16, each tilted away from the centre: s > 0 gives -18° on
                    // Z and s < 0 gives +18°.
                    foreach (float s in new float[]{-0.16f,0.16f}) Cube(m.head, new Vector3(s,0.66f,0.1f), new Vector3(0.07f,0.24f,0.07f), Hex("f0e6d0")).transform.localRotation = Quaternion.Euler(0,0, s>0?-18:18);
                    break;
                case 4:
                    // For each side, an outer ear in the hair colour and a smaller inner patch
                    // 0.035 further forward.
                    foreach (float s in new float[]{-0.17f,0.17f}) { Cube(m.head, new Vector3(s,0.66f,-0.02f), new Vector3(0.14f,0.2f,0.06f), hair); Cube(m.head, new Vector3(s,0.64f,0.015f), new Vector3(0.07f,0.12f,0.02f), Hex("ffb7c9")); }
                    break;
                case 5:
                    // One flat strip on the front of the head (z 0.25), coloured with accent
                    // darkened 30% toward black.
                    Cube(m.head, new Vector3(0,0.12f,0.25f), new Vector3(0.48f,0.18f,0.03f), Color.Lerp(accent,Color.black,0.3f));
                    break;
                case 6:
                    // For each side, a lens at x ±0.11 built with the extra true argument, plus a
                    // bar above it (y 0.32) and one below it (y 0.18). The bridge is added after
                    // the loop.
                    foreach (float s in new float[]{-0.11f,0.11f}) { Cube(m.head, new Vector3(s,0.25f,0.265f), new Vector3(0.15f,0.13f,0.01f), new Color(0.8f,0.95f,1f), true); Cube(m.head, new Vector3(s,0.32f,0.27f), new Vector3(0.16f,0.025f,0.02f), Hex("2a2030")); Cube(m.head, new Vector3(s,0.18f,0.27f), new Vector3(0.16f,0.025f,0.02f), Hex("2a2030")); }
                    Cube(m.head, new Vector3(0,0.27f,0.27f), new Vector3(0.06f,0.02f,0.02f), Hex("2a2030"));
                    break;
                case 7: { // auréola
                    var ring=Pivot(m.head, new Vector3(0,0.86f,-0.02f), "Halo");
                    // Twelve cubes on a circle of radius 0.24 under the Halo pivot, at angle
                    // i/12·2π. For example, i = 3 gives π/2, so that cube sits near (0, 0, 0.24).
                    for(int i=0;i<12;i++){float a=i/12f*Mathf.PI*2f;Cube(ring, new Vector3(Mathf.Cos(a)*0.24f,0,Mathf.Sin(a)*0.24f), new Vector3(0.09f,0.04f,0.09f), Hex("ffe9a0"), true);}
                    // Because the Spinner is added to the pivot, every cube in the ring moves with
                    // it.
                    ring.gameObject.AddComponent<Spinner>().speed=new Vector3(0,40,0);
                    break; }
                case 8: // coroa (maior)
                    string[] col={"ff8fc0","ffffff","ffd23f","b88aff"};
                    // Nine cubes on a circle of radius 0.3, with colours cycling through col by i
                    // % 4. The first colour is used three times (i = 0, 4, 8). Each step also adds
                    // a smaller cube 0.35 rad further around and 0.02 lower.
                    for(int i=0;i<9;i++){float a=i/9f*Mathf.PI*2f; Cube(m.head, new Vector3(Mathf.Cos(a)*0.3f,0.6f,Mathf.Sin(a)*0.3f-0.02f), Vector3.one*0.1f, Hex(col[i%col.Length])); Cube(m.head, new Vector3(Mathf.Cos(a+0.35f)*0.3f,0.58f,Mathf.Sin(a+0.35f)*0.3f-0.02f), new Vector3(0.08f,0.04f,0.08f), Hex("5fae52"));}
                    break;
                case 9:
                    // Ears like case 4, but the outer block is rotated 45° on Z so it shows as a
                    // diamond.
                    foreach (float s in new float[]{-0.17f,0.17f}) { var e=Cube(m.head, new Vector3(s,0.64f,0.02f), new Vector3(0.15f,0.15f,0.06f), hair); e.transform.localRotation=Quaternion.Euler(0,0,45); Cube(m.head, new Vector3(s,0.64f,0.05f), new Vector3(0.07f,0.07f,0.02f), Hex("ffb7c9")); }
                    break;
                case 10: // óculos
                    // A single dark lens on the right side only (x 0.11). Below it, a bar across
                    // the head tilted -16°.
                    Cube(m.head, new Vector3(0.11f,0.25f,0.262f), new Vector3(0.14f,0.16f,0.02f), Hex("1a1420"));
                    Cube(m.head, new Vector3(0, 0.33f,0.25f), new Vector3(0.54f,0.03f,0.02f), Hex("1a1420")).transform.localRotation=Quaternion.Euler(0,0,-16);
                    break;
                case 11: // fones
                    // Headband made of a front-to-back bar and a side-to-side bar, meeting at the
                    // top.
                    Cube(m.head, new Vector3(0,0.63f,0), new Vector3(0.06f,0.06f,0.5f), Hex("2a2030"));
                    Cube(m.head, new Vector3(0,0.62f,0), new Vector3(0.62f,0.05f,0.08f), Hex("2a2030"));
                    // For each side s = ±0.3: an ear cup in accent, a small white cap pushed
                    // outward (s·1.08 = ±0.324), and a strut up to the band at s·0.98.
                    foreach (float s in new float[]{-0.3f,0.3f}){Cube(m.head, new Vector3(s,0.3f,0), new Vector3(0.08f,0.2f,0.2f), accent); Cube(m.head, new Vector3(s*1.08f,0.3f,0), new Vector3(0.03f,0.1f,0.1f), Color.white, true); Cube(m.head, new Vector3(s*0.98f,0.48f,0), new Vector3(0.04f,0.3f,0.05f), Hex("2a2030"));}
                    break;
                case 12: // chapéu
                    {
                        // All parts of the hat share this colour except the accent ribbon. The
                        // brim's width and depth come from HeadScale, so it follows that constant.
                        var wood = Hex("2a1f3a");
                        // aba
                        Cube(m.head, new Vector3(0,0.60f,0), new Vector3(HeadScale,0.05f,HeadScale), wood);
                        // copa
                        Cube(m.head, new Vector3(0,0.72f,-0.02f), new Vector3(0.46f,0.20f,0.46f), wood);
                        // fita
                        Cube(m.head, new Vector3(0,0.66f,-0.02f), new Vector3(0.48f,0.06f,0.48f), accent);
                        // topo caído
                        Cube(m.head, new Vector3(0,0.92f,-0.08f), new Vector3(0.30f,0.24f,0.30f), wood).transform.localRotation = Quaternion.Euler(-14,0,0);
                        // pompom caindo
                        Cube(m.head, new Vector3(0.02f,1.08f,-0.18f), new Vector3(0.16f,0.18f,0.16f), wood).transform.localRotation=Quaternion.Euler(-35,0,10);
                        break;
                    }
                // Index 13 adds nothing, leaving the character without an accessory.
                case 13:
                    break;
                case 14: // laço
                    Cube(m.head, new Vector3(0.18f,0.6f,0.06f), new Vector3(0.08f,0.08f,0.08f), accent);
                    // Bow: a centre knot at x 0.18, with loops at x 0.08 and 0.28 tilted -20° and
                    // +20°.
                    foreach (float s in new float[]{-1,1}) Cube(m.head, new Vector3(0.18f+s*0.1f,0.6f,0.06f), new Vector3(0.14f,0.12f,0.05f), accent).transform.localRotation=Quaternion.Euler(0,0,s*20);
                    break;
                case 15: // visor pixel
                    Cube(m.head, new Vector3(0,0.5f,0.08f), new Vector3(0.56f,0.05f,0.4f), Hex("e8eef8"));
                    // Five bars for i = -2..2, each shorter and lower the further it is from the
                    // centre. At i = 0 the bar is 0.14 tall at y 0.58; at i = ±2 it is 0.08 tall
                    // at y 0.52.
                    for(int i=-2;i<=2;i++) Cube(m.head, new Vector3(i*0.08f,0.58f-Mathf.Abs(i)*0.03f,0.24f), new Vector3(0.05f,0.14f-Mathf.Abs(i)*0.03f,0.03f), Hex("8af0ff"), true);
                    break;
                case 16: // orelhas de coelho
                    // The ears lean unevenly: the right ear by -8° and the left by 12°. An inner
                    // strip sits 0.035 in front of each.
                    foreach (float s in new float[]{-0.12f,0.12f}) { Cube(m.head, new Vector3(s,0.86f,-0.02f), new Vector3(0.1f,0.42f,0.06f), hair).transform.localRotation=Quaternion.Euler(0,0,s>0?-8:12); Cube(m.head, new Vector3(s,0.86f,0.015f), new Vector3(0.05f,0.32f,0.02f), Hex("ffb7c9")); }
                    break;
                case 17: // máscara fox
                    // The mask is grouped under its own pivot at the side of the head and turned
                    // 55° on Y and 15° on Z, so all its cubes share that tilt.
                    var fox=Pivot(m.head, new Vector3(0.24f,0.5f,0.1f), "FoxMask"); fox.localRotation=Quaternion.Euler(0,55,15);
                    Cube(fox, Vector3.zero, new Vector3(0.3f,0.3f,0.06f), Color.white);
                    Cube(fox, new Vector3(0,-0.06f,0.06f), new Vector3(0.14f,0.12f,0.1f), Color.white);
                    // Mask ears go at the top (y 0.18) and eye slits at y 0.04, on both sides.
                    foreach (float s in new float[]{-0.1f,0.1f}) { Cube(fox, new Vector3(s,0.18f,0), new Vector3(0.08f,0.12f,0.05f), Color.white); Cube(fox, new Vector3(s,0.04f,0.035f), new Vector3(0.07f,0.03f,0.01f), Hex("d0433a")); }
                    break;
                case 18: // antenas
                    // For each side, a stalk tilted -40° on X and -s·22° on Z, and a tip further
                    // back (z -0.22) tilted -70° on X.
                    foreach (float s in new float[]{-1,1}) { Cube(m.head, new Vector3(s*0.2f,0.66f,-0.06f), new Vector3(0.08f,0.28f,0.08f), Hex("2c3a66")).transform.localRotation=Quaternion.Euler(-40,0,-s*22); Cube(m.head, new Vector3(s*0.24f,0.82f,-0.22f), new Vector3(0.06f,0.2f,0.06f), Hex("63e6ff"), true).transform.localRotation=Quaternion.Euler(-70,0,-s*10); }
                    break;
                case 19: // estrela
                    Cube(m.head, new Vector3(-0.22f,0.52f,0.2f), new Vector3(0.12f,0.12f,0.03f), Hex("ffd34d"), true);
                    // A copy of the first square rotated 45° and set 0.005 further forward.
                    // Together they form an eight-pointed star, and the two faces don't lie in the
                    // same plane.
                    Cube(m.head, new Vector3(-0.22f,0.52f,0.205f), new Vector3(0.12f,0.12f,0.03f), Hex("ffd34d"), true).transform.localRotation=Quaternion.Euler(0,0,45);
                    break;

                case 33: { // viseira
                    var gm = Hex("e4e8f0");
                    // Cap brim at y 0.47, with a front plate and two tabs angled ±28° beside it.
                    Cube(m.head, new Vector3(0,0.47f,-0.01f), new Vector3(0.6f,0.035f,0.58f), gm);      // aba
                    Cube(m.head, new Vector3(0,0.47f,0.30f), new Vector3(0.14f,0.10f,0.02f), gm);        // pala na frente
                    foreach (float s in new float[]{-1,1}) { var t=Cube(m.head, new Vector3(s*0.10f,0.50f,0.30f), new Vector3(0.10f,0.04f,0.015f), gm); t.transform.localRotation=Quaternion.Euler(0,0,s*28); }
                    // An accent square turned 45° sits 0.002 in front of the plate.
                    Cube(m.head, new Vector3(0,0.46f,0.312f), new Vector3(0.06f,0.06f,0.012f), accent, true).transform.localRotation=Quaternion.Euler(0,0,45);
                    break; }
                case 34: // fones — nos dois lados
                    // Builds the same three parts on each side at x ±0.33. The colour is looked up
                    // again on every pass.
                    foreach (float s in new float[]{-1,1}) {
                        var fm = Hex("e4e8f0");
                        Cube(m.head, new Vector3(s*0.33f, 0.20f, -0.02f), new Vector3(0.02f, 0.06f, 0.02f), fm);              // haste
                        var arc=Cube(m.head, new Vector3(s*0.33f, 0.13f, -0.02f), new Vector3(0.025f, 0.09f, 0.05f), fm); arc.transform.localRotation=Quaternion.Euler(20,0,0); // arco
                        Cube(m.head, new Vector3(s*0.335f, 0.09f, -0.02f), new Vector3(0.02f, 0.025f, 0.025f), accent, true); // almofada LED
                    }
                    break;
                case 35: // guirlanda de margaridas — anel no topo
                    {
                        var petal = Hex("e2b65a");
                        var centre = Hex("7cbf5a");
                        // Fourteen pieces around the head. lift = max(0, cos a) raises and
                        // lengthens only the front half. For example, i = 0 gives a = 0 and lift
                        // 1, so the piece is at y 0.57, z 0.29 and 0.18 tall. i = 7 gives a = π
                        // and lift 0, so it is at y 0.52, z -0.29 and 0.10 tall.
                        for (int i = 0; i < 14; i++) {
                            float a = i * Mathf.PI * 2 / 14;
                            float lift = Mathf.Max(0, Mathf.Cos(a));
                            var p = Cube(m.head, new Vector3(Mathf.Sin(a)*0.30f, 0.52f + lift*0.05f, Mathf.Cos(a)*0.29f),
                                              new Vector3(0.08f, 0.10f + lift*0.08f, 0.03f), i%3==0?centre:petal);
                            // Turning each piece a radians on Y lines it up with its own angle
                            // around the ring.
                            p.transform.localRotation = Quaternion.Euler(-12, a*Mathf.Rad2Deg, 0);
                        }
                        break;
                    }
                case 36: { // sino de cabelo
                    // Every part hangs from the SinoDeCabelo pivot, so moving that one position
                    // moves the whole bell.
                    var gold=Hex("f0c048"); var goldD=Hex("b88a2a"); var red=Hex("d23a48");
                    // ponto de ancoragem na lateral do crânio
                    var sino=Pivot(m.head, new Vector3(0.27f, 0.50f, 0.06f), "SinoDeCabelo");
                    // laço
                    Cube(sino,Vector3.zero, new Vector3(0.05f, 0.08f, 0.06f), red);
                    // Bow loops in front of and behind the knot (z ±0.07), each tipped 25° on X.
                    foreach(float z in new float[]{-1,1}) Cube(sino,new Vector3(0.01f, 0.03f, z*0.07f), new Vector3(0.04f, 0.09f, 0.08f), red).transform.localRotation=Quaternion.Euler(z*25,0,0);
                    // cordão
                    Cube(sino,new Vector3(0.02f, -0.08f, 0), new Vector3(0.02f, 0.08f, 0.02f), red, solid:false);
                    // Below the cord, the parts stack downward at y -0.13, -0.17, -0.21 and
                    // -0.235, getting wider down to the rim and ending in the small clapper.
                    Cube(sino,new Vector3(0.02f, -0.13f, 0), new Vector3(0.05f, 0.03f, 0.05f), gold); // fivela
                    Cube(sino,new Vector3(0.02f, -0.17f, 0), new Vector3(0.08f, 0.06f, 0.08f), gold); // topo da badalada
                    Cube(sino,new Vector3(0.02f, -0.21f, 0), new Vector3(0.10f, 0.03f, 0.10f), goldD); // aro
                    Cube(sino,new Vector3(0.02f, -0.235f, 0), new Vector3(0.03f, 0.03f, 0.03f), goldD, solid:false); // badalo
                    break; }
                case 37: { // coroa astral
                    var cyan=Hex("8fd8ff"); var pur=Hex("c8a0ff");
                    var crown=Pivot(m.head, new Vector3(0, 0.72f, -0.01f), "CoroaAstral");
                    for(int i=0;i<8;i++){
                        float a = i/8f*Mathf.PI*2;
                        // Even i are tall points (0.16 high, raised 0.04, cyan); odd i are short
                        // ones (0.10) in the other colour. Eight steps give four of each.
                        var up = i%2==0;
                        var th=Cube(crown, new Vector3(Mathf.Cos(a)*0.30f, up?0.04f:0f, Mathf.Sin(a)*0.30f),
                                        new Vector3(0.06f, up?0.16f:0.10f, 0.06f), up?cyan:pur, true);
                        // The 45° rotation is in crown space, so every point keeps the same turn
                        // no matter where it sits on the ring.
                        th.transform.localRotation=Quaternion.Euler(0,45,0);
                    }
                    // The Spinner goes on the crown pivot only. The diamond and the strip below
                    // are parented to m.head, so they are not part of the crown's group.
                    crown.gameObject.AddComponent<Spinner>().speed = new Vector3(0,25,0);
                    Cube(m.head, new Vector3(0, 0.62f, 0.28f), new Vector3(0.09f,0.09f,0.03f), Hex("fff2a8"), true).transform.localRotation=Quaternion.Euler(0,0,45); // diamante na frente
                    Cube(m.head, new Vector3(0, 0.62f, 0.285f), new Vector3(0.04f,0.14f,0.02f), Hex("ffffff"), true, solid:false);
                    break; }
                case 38: { // asas — três segmentos por lado, da base até a ponta
                    var dark = Hex("2a2430"); var mid = Hex("4a4054"); var tip = Hex("b46bff");
                    foreach (float s in new float[]{ -1f, 1f }) {
                        var baseP = new Vector3(s * 0.17f, 0.60f, 0.06f);       // base
                        var roots = new Vector3(s * 0.24f, 0.78f, -0.04f);      // subindo e arqueando
                        var apex = new Vector3(s * 0.27f, 0.86f, -0.20f);       // curva
                        var tipP = new Vector3(s * 0.25f, 0.84f, -0.33f);       // ponta
                        // Each wing is three Seg calls through consecutive points, so each segment
                        // starts where the last one ended. Widths taper 0.09, 0.07, 0.045, and
                        // only the tip passes true.
                        WeaponCraft.Seg(m.head, baseP, roots, 0.09f, dark, false);
                        WeaponCraft.Seg(m.head, roots, apex, 0.07f, mid, false);
                        WeaponCraft.Seg(m.head, apex, tipP, 0.045f, tip, true);  // ponta colorida
                    }
                    break; }
                case 39: { // halo — anel de aura grande nas costas
                    // The root sits behind the head (z -0.36) and parents both rings and the
                    // centre gem.
                    var haloRoot = Pivot(m.head, new Vector3(0, 0.55f, -0.36f), "HaloDoAlem");
                    // dois aros cruzados: dourado e ciano
                    for (int r=0; r<2; r++) {
                        var ring = Pivot(haloRoot, Vector3.zero, "Aro");
                        // Two ring pivots at the same spot; the second is rotated 90° on Z.
                        ring.localRotation = Quaternion.Euler(0, 0, r==0?0:90);
                        var c = r==0 ? Hex("ffd860") : Hex("8fe6ff");
                        for (int i=0;i<14;i++) {
                            float a = i/14f*Mathf.PI*2;
                            // Fourteen cubes of radius 0.32 in each ring's XY plane, 28 in all,
                            // built with the extra true argument.
                            Cube(ring, new Vector3(Mathf.Cos(a)*0.32f, Mathf.Sin(a)*0.32f, 0), new Vector3(0.07f,0.07f,0.035f), c, true);
                        }
                    }
                    Cube(haloRoot, Vector3.zero, new Vector3(0.08f,0.08f,0.08f), Hex("ffffff"), true).transform.localRotation=Quaternion.Euler(45,45,0);
                    // The Spinner is on the root, so both rings and the gem move together, with
                    // speed set only on Z.
                    haloRoot.gameObject.AddComponent<Spinner>().speed = new Vector3(0,0,30);
                    break; }
                default:
                    // Covers every index without its own case, including 0 and 20 to 32, by
                    // building a hat with the same wrapped index.
                    BuildHat(m, CharacterLook.Mod(acc, CharacterLook.AccessoryNames.Length), accent);
                    break;
            }
        }
    }
}
