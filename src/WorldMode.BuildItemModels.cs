using Unity.Netcode;
using UnityEngine;

namespace SelvaNex
{
    public partial class WorldMode : MonoBehaviour
    {
        void BuildItemBoxes(Transform p, int kind, bool solid)
        {
            switch (kind)
            {
                case 0: // Colossus of the Shared Tongue: body + dais + gallery plinth
                    HC(p, new Vector3(0, 1.4f, 0), new Vector3(.6f, 2.8f, .6f), C(""), false, solid, true);
                    HC(p, new Vector3(0, GalHoldY, 0), new Vector3(3.2f, StageH, 3.2f), C(""), false, false, true);
                    HC(p, new Vector3(NarrOut, GalHAx1, -.2f), new Vector3(RuneTrigger, 1.2f, RuneTrigger), C("5fae52"), false, false, true); // Rune I trigger
                    return;
                case 1: // The Lifewell of Voss
                    HC(p, new Vector3(0, 1.3f, 0), new Vector3(.5f, GainLife, .5f), C(""), false, solid, true);
                    HC(p, new Vector3(0, 3.1f, 0), new Vector3(3.2f, 1.6f, 3.2f), C(""), false, false, true);
                    HC(p, new Vector3(HomeSeaLevel, 4.2f, .2f), new Vector3(RuneTrigger, NormDmg, RuneTrigger), C(""), false, false, true);
                    return;
                case 2: // The Twelve-Tongue Tower: tiered dais breaking into twigs
                    HC(p, new Vector3(0, 1.2f, 0), new Vector3(NarrIn, 2.4f, NarrIn), C(""), false, solid, true);
                    for (int t = 0; t < 4; t++)
                        HC(p, new Vector3(0, 2.4f + t * 1.0f, 0), new Vector3(2.8f - t * .65f, 1f, 2.8f - t * .65f), C(t % 2 == 0 ? "2e6a3a" : "3a7a44"), false, false, true);
                    return;
                case 3: // Garlowe's Long Look: just past the overhang, a perch + the Colossus statue
                    HC(p, new Vector3(0, 1.6f, 0), new Vector3(.4f, 3.2f, .4f), C("ece8e0"), false, solid, true); // cream Colossus (same as guardian)
                    for (int e = 0; e < 3; e++)
                        HC(p, new Vector3(.21f, 0.8f + e * .9f, 0), new Vector3(.02f, .15f, .2f), C("3a3434"), false, false, true); // dark eye dots
                    HC(p, new Vector3(0, RippleSpeed, 0), new Vector3(RuneTrigger, 1.6f, RuneTrigger), C("8ac850"), false, false, true); // green perch
                    HC(p, new Vector3(0, 4.7f, 0), new Vector3(1.3f, 1f, 1.3f), C("9ad860"), false, false, true); // tiny leaf — the secret view (kept, pale)
                    return;
                case 4: // World of Moss: bent trees + magnet bramble of side guardians
                    for (int r = 0; r < 5; r++)
                        HC(p, new Vector3(r * .12f, 0.5f + r * .8f, 0), new Vector3(.4f, .82f, .4f), C(r % 2 == 0 ? "a07a4a" : "8a6438"), false, solid && r < 2, true);
                    // magnet thorn bramble: rings of spikes around the trunk
                    for (int h = 0; h < 6; h++)
                    {
                        float ang = h * 60f * Mathf.Deg2Rad;
                        for (int r2 = 0; r2 < 3; r2++)
                            HC(p, new Vector3(.6f + Mathf.Cos(ang) * (.5f + r2 * .6f), 4.2f - r2 * r2 * .15f, Mathf.Sin(ang) * (.5f + r2 * .6f)), new Vector3(.6f, .12f, .6f), C("3fa84a"), false, false, true);
                    }
                    for (int sa = 0; sa < 3; sa++) // stepping stones
                        HC(p, new Vector3(.6f + (sa - 1) * AltarStepRise, 3.75f, .15f), Vector3.one * .28f, C(""), false, false, true);
                    return;
                case 5: // The Silent Avenue: long low wolf street, easy fruit
                    HC(p, new Vector3(0, .35f, 0), new Vector3(1.3f, RollTime, 1.2f), C(""), false, solid, true); // street block
                    HC(p, new Vector3(.1f, 0.8f, 0), new Vector3(.8f, .4f, .8f), C("5fae52"), false, false, true);
                    return;
                case 6: // The Riftwalk: narrow quartz steps between bottomless void
                    HC(p, new Vector3(0, .15f, 0), new Vector3(1.6f, NarrOut, 1f), C("8a6040"), false, solid, true); // near starting end
                    HC(p, new Vector3(0, .31f, 0), new Vector3(1.45f, .04f, RiftClose), C(""), false, false, true); // clear path walk surface
                    string[] rc = { "ff5a6a", "ffd23f", "ffffff", "ff8fc0", "8a6bff" };
                    for (int r = 0; r < 8; r++)
                        HC(p, new Vector3(-.6f + (r % 4) * .4f, 0.5f, -.2f + (r / 4) * .4f), new Vector3(.18f, AltarStepRise, .18f), C(rc[r % rc.Length]), false, false, true);
                    return;
                case 7: // Cliffside Crossing: high cliff brink, twig falls off
                    HC(p, new Vector3(0, NarrOut, 0), new Vector3(1f, .6f, .8f), C("9a9690"), false, solid, true);
                    HC(p, new Vector3(.2f, 0.65f, 0), new Vector3(.6f, NarrOut, .5f), C("b0aca4"), false, false, true);
                    return;
                case 8: // Crushing Canopy: low doorway with falling crusher pads
                    HC(p, new Vector3(0, NarrIn, 0), new Vector3(StageH, .12f, .5f), C("8a6040"), false, solid, true); // tight doorway beam
                    HC(p, new Vector3(0, .8f, .22f), new Vector3(StageH, .5f, .08f), C("8a6040"), false, false, true);
                    for (int c = -1; c <= 1; c += 2)
                        HC(p, new Vector3(c * .8f, .22f, 0), new Vector3(.1f, NarrIn, NarrIn), C("3a3440"), false, false, true); // falling crushers
                    return;
                case 9: // The Lantern Climb: medium 10-wick ladder
                    HC(p, new Vector3(0, 1.4f, 0), new Vector3(.18f, 2.8f, .18f), C("3a3440"), false, solid, true);
                    HC(p, new Vector3(0, 2.95f, 0), new Vector3(NarrIn, .5f, NarrIn), C("ffe8a0"), true, false, true);
                    HC(p, new Vector3(0, 3.25f, 0), new Vector3(.55f, .1f, .55f), C("3a3440"), false, false, true);
                    if (solid) { var l = new GameObject("Luz"); l.transform.SetParent(p, false); l.transform.localPosition = new Vector3(0, 2.9f, 0); var lg = l.AddComponent<Light>(); lg.type = LightType.Point; lg.color = C("ffe0a0"); lg.range = 8; lg.intensity = NormDmg; lg.shadows = LightShadows.None; }
                    return;
                case 10: // Tongue-Clamp Corridor: low beams arm slam timing
                    for (int b = -1; b <= 1; b++)
                        HC(p, new Vector3(b * .95f, 0.5f, 0), new Vector3(.14f, 1f, .14f), C(""), false, solid, true);
                    HC(p, new Vector3(0, 0.75f, 0), new Vector3(2f, .1f, .08f), C(""), false, false, true);
                    HC(p, new Vector3(0, 0.4f, 0), new Vector3(2f, .1f, .08f), C(""), false, false, true);
                    return;
                case 11: // Goldjaw's Castle: ring + balcony lip rim
                    HC(p, new Vector3(0, NarrOut, 0), new Vector3(2.8f, .6f, 2.8f), C(""), false, solid, true); // floor base
                    HC(p, new Vector3(0, 0.58f, 0), new Vector3(2.4f, .06f, 2.4f), C("63b6ff"), true, false, true); // blue ring walk
                    HC(p, new Vector3(0, 1.2f, 0), new Vector3(.4f, 1.2f, .4f), C(""), false, false, true);
                    HC(p, new Vector3(0, 1.85f, 0), new Vector3(1.2f, .2f, 1.2f), C(""), false, false, true);
                    HC(p, new Vector3(0, 1.97f, 0), new Vector3(1f, .05f, 1f), C("8ad0ff"), true, false, true);
                    return;
                case 12: // The Labeled Room: four purge-door floor decoys
                    HC(p, new Vector3(-.45f, .03f, -.45f), new Vector3(RiftClose, .06f, RiftClose), C(""), false, false, false); // DoNotTouch
                    HC(p, new Vector3(NarrIn, .03f, -.45f), new Vector3(RiftClose, .06f, RiftClose), C("a8a090"), false, false, false); // Decoy
                    HC(p, new Vector3(-.45f, .03f, NarrIn), new Vector3(RiftClose, .06f, RiftClose), C("a8a090"), false, false, false); // Legacy
                    HC(p, new Vector3(NarrIn, .03f, NarrIn), new Vector3(RiftClose, .06f, RiftClose), C(""), false, false, false); // TheCake
                    return;
                case 13: // The Scream Host: small low arena of immobile screamers
                    HC(p, new Vector3(0, .75f, 0), new Vector3(1.2f, .1f, 1.2f), C("8a6040"), false, solid, true);
                    HC(p, new Vector3(0, .38f, 0), new Vector3(.15f, RollTime, .15f), C(""), false, false, true);
                    for (int q = 0; q < 4; q++)
                    {
                        var sc = Quaternion.Euler(0, q * 90f, 0);
                        HC(p, sc * new Vector3(0, 0, 1) + Vector3.up * NarrIn, new Vector3(NarrIn, .08f, NarrIn), C(""), false, false, true);
                        HC(p, sc * new Vector3(0, 0, 1.2f) + Vector3.up * .75f, new Vector3(q % 2 == 0 ? NarrIn : .08f, .6f, q % 2 == 0 ? .08f : NarrIn), C(""), false, false, true);
                    }
                    return;
                case 14: // Belltower of Gastie: climb tower, signal bell
                    HC(p, new Vector3(0, .4f, 0), new Vector3(1.2f, .8f, 1.2f), C(""), false, solid, true);
                    HC(p, new Vector3(0, 1.4f, 0), new Vector3(.6f, 1.2f, .4f), C(""), false, false, true);
                    HC(p, new Vector3(0, 2.25f, 0), new Vector3(NarrIn, NarrIn, NarrIn), C(""), false, false, true);
                    HC(p, new Vector3(NarrIn, 1.9f, 0), new Vector3(.15f, 1.6f, .15f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(NarrIn, HeroDmg, 0), new Vector3(.4f, .12f, .12f), C("d9b75a"), false, false, true);
                    return;
                case 15: // Toll Road of Belly: 8-toll stage, cake strips gate
                    HC(p, new Vector3(0, 0.55f, 0), new Vector3(.12f, NormDmg, .12f), C(""), false, solid, true); // route post
                    HC(p, new Vector3(0, 1.2f, 0), new Vector3(.4f, .35f, .6f), C(""), false, false, true);
                    HC(p, new Vector3(.22f, 1.35f, .1f), new Vector3(.04f, AltarStepRise, .08f), C("d9433f"), false, false, true);
                    return;
                case 16: // November's Crown: 7 doll chapel candles
                    for (int c = 0; c < 7; c++)
                    {
                        float ang2 = c * 2.4f;
                        float h = RollTime + (c % 3) * NarrOut;
                        HC(p, new Vector3(Mathf.Cos(ang2) * .3f, h / 2, Mathf.Sin(ang2) * .3f), new Vector3(.07f, h, .07f), C(c % 2 == 0 ? "5fae52" : "a8d070"), false, false, true);
                    }
                    return;
                case 18: // twin audience hands with Gordelia between
                    // the home throne: a tongue-warm stepped dais + a PALE bone seat + back rest (not the ghost mask)
                    HC(p, new Vector3(0, AltarStepRise, 0), new Vector3(1.9f, .5f, 2.3f), C(""), false, solid, true); // low breath-step
                    HC(p, new Vector3(0, .6f, .05f), new Vector3(StageH, .2f, 2.1f), C("f2ece0"), false, false, true); // bone cushion
                    HC(p, new Vector3(0, .66f, -.25f), new Vector3(1.82f, .14f, 1.4f), C(""), false, false, true); // stamped chaos glyph on the seat
                    HC(p, new Vector3(-.45f, .78f, .8f), new Vector3(RollTime, .2f, .4f), Color.white, false, false, true); // round bone cheek
                    HC(p, new Vector3(NarrIn, .78f, .8f), new Vector3(RollTime, .2f, .4f), Color.white, false, false, true); // round bone cheek
                    HC(p, new Vector3(0, .9f, 1.12f), new Vector3(1.9f, 1.3f, .12f), C(""), false, false, true); // bone back rest (solid surface)
                    HC(p, new Vector3(0, 1.6f, 1.12f), new Vector3(1.2f, .12f, .14f), C("d9b75a"), false, false, true); // gold gilt rim on top
                    return;
                case 19: // The Underworld Seance: voice dials, Gordelia wick table
                    HC(p, new Vector3(0, .75f, 0), new Vector3(2f, .1f, NormDmg), C("8a6040"), false, solid, true);
                    foreach (int s in new[] { -1, 1 })
                    foreach (int s2 in new[] { -1, 1 })
                        HC(p, new Vector3(s * RiftClose, .35f, s2 * .42f), new Vector3(.1f, RollTime, .1f), C(""), false, false, true);
                    for (int s = -1; s <= 1; s += 2)
                    for (int s2 = -1; s2 <= 1; s2 += 2)
                    {
                        HC(p, new Vector3(s2 * .5f, NarrIn, s * RiftClose), new Vector3(NarrIn, .08f, NarrIn), C(""), false, false, true); // outer dial
                        HC(p, new Vector3(s2 * .5f, .75f, s * 1.05f), new Vector3(NarrIn, .6f, .06f), C(""), false, false, true); // front face
                    }
                    HC(p, new Vector3(0, .84f, 0), new Vector3(AltarStepRise, .12f, AltarStepRise), C(""), false, false, true);
                    HC(p, new Vector3(0, .96f, 0), new Vector3(.1f, .18f, .1f), C("ff7ab0"), false, false, true);
                    return;
                case 20: // Twin Pianos in the Hallway: shared source + exit boons
                    HC(p, new Vector3(0, AltarStepRise, 0), new Vector3(RuneTrigger, .5f, .9f), C("a8322f"), false, solid, true);
                    HC(p, new Vector3(0, .75f, .38f), new Vector3(RuneTrigger, .6f, .2f), C(""), false, false, true);
                    HC(p, new Vector3(-1.05f, .6f, 0), new Vector3(.2f, .4f, .9f), C(""), false, false, true);
                    HC(p, new Vector3(1.05f, .6f, 0), new Vector3(.2f, .4f, .9f), C(""), false, false, true);
                    HC(p, new Vector3(-.5f, .56f, -.05f), new Vector3(.9f, .12f, RollTime), C("c8403a"), false, false, true);
                    HC(p, new Vector3(.5f, .56f, -.05f), new Vector3(.9f, .12f, RollTime), C("c8403a"), false, false, true);
                    return;
                case 21: // Frank's Trolley: 20-wick pill, cake statue door
                    HC(p, new Vector3(0, 1.3f, 0), new Vector3(1.5f, GainLife, .5f), C(""), false, solid, true);
                    for (int r = 0; r < 4; r++)
                        for (int c = 0; c < 5; c++)
                            HC(p, new Vector3(-.55f + c * .27f, NarrIn + r * .6f, -.2f), new Vector3(.2f, .42f, .14f), C(c % 4 == 0 ? "a8322f" : c % 4 == 1 ? "3d6fb5" : c % 4 == 2 ? "2f8a5a" : "d9b75a"), false, false, true);
                    return;
                case 22: // In The Downward Spiral: basement arena with floor script
                    HC(p, new Vector3(0, .9f, 0), new Vector3(2f, StageH, RollTime), C("8a8478"), false, solid, true); // arena base
                    HC(p, new Vector3(0, 1.85f, -.05f), new Vector3(2.3f, .15f, RiftClose), C("6a6458"), false, false, true);
                    HC(p, new Vector3(0, .55f, -.33f), new Vector3(1f, RollTime, .08f), C(""), true, false, true); // LOSE
                    HC(p, new Vector3(0, NarrOut, -.36f), new Vector3(.8f, .2f, .06f), C(""), true, false, true); // please
                    HC(p, new Vector3(0, GainLife, .1f), new Vector3(RollTime, 1.4f, .5f), C("8a8478"), false, false, true);
                    return;
                case 23: // Maestro's Chord: 8 seats
                    HC(p, new Vector3(0, .02f, 0), new Vector3(2.4f, .03f, 1.6f), C("a8322f"), false, false, true);
                    HC(p, new Vector3(0, .03f, 0), new Vector3(2f, .03f, 1.2f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, .04f, 0), new Vector3(KPersp, .03f, .9f), C(""), false, false, true);
                    return;
                case 24: // Final Sign-Off: carrier pad + script wall
                    HC(p, new Vector3(0, NarrOut, 0), new Vector3(1f, .6f, .6f), C("8a6040"), false, solid, true);
                    HC(p, new Vector3(0, .66f, 0), new Vector3(1.04f, .14f, .64f), C(""), false, false, true);
                    HC(p, new Vector3(0, NarrIn, -.31f), new Vector3(.2f, .2f, .04f), C("d9b75a"), false, false, true);
                    return;
                case 25: // Colossus Welcomes Arrival: just the Colossus (always visible)
                    HC(p, new Vector3(0, .05f, 0), new Vector3(.4f, .1f, .4f), C("3a3440"), false, solid, true); // low dark stand
                    HC(p, new Vector3(0, .8f, 0), new Vector3(.08f, 1.5f, .08f), C("3a3440"), false, false, true);
                    HC(p, new Vector3(0, HeroCount, 0), new Vector3(NarrIn, .35f, NarrIn), C("ffe8a0"), true, false, true);
                    return;
                case 26: // Wanderer's First Steps: grass solos, tree arrival
                    HC(p, new Vector3(0, AltarStepRise, 0), new Vector3(NarrIn, .5f, NarrIn), C("c8704a"), false, solid, true); // orange start box
                    HC(p, new Vector3(0, 0.75f, 0), new Vector3(.6f, .5f, .6f), Leafy(C("")), false, false, true);
                    HC(p, new Vector3(.1f, NormDmg, -.05f), new Vector3(.35f, .35f, .35f), Leafy(C("6fbf62")), false, false, true);
                    return;
                case 27: // Uncle Chop's Cottage: hearth box + chimney
                    HC(p, new Vector3(0, NormDmg, 0), new Vector3(1.4f, RuneTrigger, .6f), C(""), false, solid, true);
                    HC(p, new Vector3(0, NormDmg, -.31f), new Vector3(.04f, 2f, .04f), C("3a2418"), false, false, true);
                    HC(p, new Vector3(-.12f, NormDmg, -.33f), new Vector3(.06f, .2f, .04f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(.12f, NormDmg, -.33f), new Vector3(.06f, .2f, .04f), C("d9b75a"), false, false, true);
                    HC(p, new Vector3(0, 2.25f, 0), new Vector3(1.5f, .12f, .66f), C(""), false, false, true);
                    return;
                case 28: // Chute of the Eternal Return: drop path with emergency harness lanes
                    HC(p, new Vector3(HomeSeaLevel, .8f, .15f), new Vector3(.08f, 1.6f, .08f), C(""), false, solid, true); // harness rail L
                    HC(p, new Vector3(NarrOut, .8f, .15f), new Vector3(.08f, 1.6f, .08f), C(""), false, false, true); // harness rail R
                    HC(p, new Vector3(0, 1.3f, 0), new Vector3(NormDmg, .9f, .08f), C("d9b75a"), false, false, true); // harness bar
                    HC(p, new Vector3(0, 1.3f, -.05f), new Vector3(.95f, .75f, .04f), C(""), false, false, true); // hanging ribbons
                    HC(p, new Vector3(0, 1.08f, -.08f), new Vector3(.95f, NarrOut, .03f), C(""), false, false, true);
                    HC(p, new Vector3(AltarStepRise, 1.5f, -.08f), new Vector3(.18f, .18f, .03f), C(""), false, false, true); // emergency magazine
                    return;
                case 29: // Gordelia's Matinee: low dark proscenium with seated Colossus audience
                    HC(p, new Vector3(0, .55f, 0), new Vector3(1.6f, NormDmg, .6f), C("1a1820"), false, solid, true); // theater box
                    HC(p, new Vector3(0, 1.3f, .15f), new Vector3(1.6f, .4f, NarrOut), C("1a1820"), false, false, true); // upper narrow panel
                    HC(p, new Vector3(0, .82f, -.35f), new Vector3(1.4f, .06f, .2f), Color.white, false, false, true); // bright gap
                    for (int i = 0; i < 6; i++) // seated Colossi
                        HC(p, new Vector3(-.6f + i * .24f, TrSitHeight, -.32f), new Vector3(.08f, .04f, .12f), C("1a1820"), false, false, true);
                    HC(p, new Vector3(0, AltarStepRise, -.75f), new Vector3(.8f, .5f, .35f), C(""), false, false, true); // final stage night platform
                    return;
                // kinds 30..67 are built by the second builder
                case 30: case 31: case 32: case 33: case 34: case 35: case 36: case 37: case 38: case 39:
                case 40: case 41: case 42: case 43: case 44: case 45: case 46: case 47: case 48: case 49:
                case 50: case 51: case 52: case 53: case 54: case 55: case 56: case 57: case 58: case 59:
                case 60: case 61: case 62: case 63: case 64: case 65: case 66: case 67:
                    BuildItemBoxes2(p, kind, solid);
                    return;
                default: // fallback: trunk + canopy + ring of fruit
                    HC(p, new Vector3(0, 1.2f, 0), new Vector3(.5f, 2.4f, .5f), C(""), false, solid, true);
                    HC(p, new Vector3(0, 3f, 0), new Vector3(2.8f, 1.6f, 2.8f), C(""), false, false, true);
                    for (int f = 0; f < 6; f++)
                    {
                        float fa = f * 1.05f;
                        HC(p, new Vector3(Mathf.Cos(fa) * 1.3f, 2.4f + (f % 2) * .6f, Mathf.Sin(fa) * 1.3f), Vector3.one * .26f, C(f % 2 == 0 ? "e8402a" : "ffb020"), false, false, true);
                    }
                    return;
            }
        }
    }
}
