/*
 * Builds boss-themed equipment visuals out of many small parts, one head builder per boss plus a
 * chest builder that also adds arm pieces. Each head builder makes a fixed series of calls on the
 * transform g using colours from the given palette. Signed offsets from Sd mirror parts to both
 * sides. BossChest picks a boss index once and stores that boss's palette in the shared
 * MythicKit.pal. It then sends the same index and palette to a torso builder, which gets g and a
 * group made on the hips, and to an arm builder for each arm that exists.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;
using Unity.Collections;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Object = UnityEngine.Object;

namespace SelvaNex
{
    public static partial class EquipVisuals
    {
        // ─── A. MŨ (Raven Knight) ──────────────────────────────────
        static void HeadRavenKnight(Transform g, MythicSets.Pal p)
        {
            Q(g, V(0f, .36f, -.02f), V(.6f, .5f, .58f), p.plate, MK.Plate);
            Q(g, V(0f, .62f, -.04f), V(.46f, .06f, .46f), p.plateHi, MK.Plate);      // vault
            Q(g, V(0f, .64f, -.04f), V(.05f, .05f, .5f), p.trim, MK.Trim);              // comb
            // Three ridges at y .52, .41 and .30, all at z -.315 behind the helmet.
            for (int i = 0; i < 3; i++) Q(g, V(0f, .52f - i * .11f, -.315f), V(.5f, .012f, .01f), p.plateDk, MK.Dark);
            // cheek quillons + trim
            foreach (float s in Sd)
            {
                Q(g, V(s*.2f, .58f, .13f), V(.012f, .06f, .3f), p.plateDk, MK.Dark);
                // Three trim studs per side at y .47, .37 and .27, with x mirrored by s.
                for (int k = 0; k < 3; k++) Q(g, V(s*.305f, .47f - k*.1f, .2f), V(.012f, .025f, .025f), p.trim, MK.Trim);
            }
            // bug-eye visor
            foreach (float s in Sd)
            {
                // Each visor part takes its x offset and its z angle from the same s, so the left
                // copy gets the negated angle. For example, s*20 gives 20 on one side and -20 on
                // the other.
                Q(g, V(s*.12f, .35f, .3f), V(.26f, .07f, .06f), p.plateHi, MK.Plate, V(0, 0, s*20));
                Q(g, V(s*.125f, .275f, .302f), V(.15f, .03f, .012f), p.hot, MK.Hot, V(0, 0, s*16));
                Q(g, V(s*.125f, .26f, .3f), V(.17f, .012f, .014f), p.plateDk, MK.Dark, V(0, 0, s*16));
                // A small glow piece near the centre line, at s*.06, with the same s*16 tilt as
                // the slit beside it.
                Q(g, V(s*.06f, .275f, .305f), V(.04f, .02f, .01f), p.glow, MK.Hot, V(0, 0, s*16));
                Q(g, V(s*.31f, .24f, .04f), V(.04f, .3f, .42f), p.plateHi, MK.Plate);
                Q(g, V(s*.335f, .24f, .04f), V(.01f, .24f, .012f), p.trim, MK.Trim);
            }
            // beak
            Q(g, V(0f, .2f, .3f), V(.46f, .12f, .04f), p.plate, MK.Plate);
            // The beak steps forward in z from .32 to .655 while dropping in y. The x angle rises
            // 0, 8, 18, 32, 48, so the tip curls down.
            Q(g, V(0f, .12f, .32f), V(.28f, .14f, .12f), p.plateHi, MK.Plate);
            Q(g, V(0f, .105f, .43f), V(.2f, .11f, .14f), p.plate, MK.Plate, V(8, 0, 0));
            Q(g, V(0f, .08f, .53f), V(.13f, .08f, .13f), p.plate, MK.Plate, V(18, 0, 0));
            Q(g, V(0f, .045f, .61f), V(.075f, .055f, .1f), p.trimDk, MK.Trim, V(32, 0, 0));
            Q(g, V(0f, .01f, .655f), V(.035f, .035f, .05f), p.trim, MK.Trim, V(48, 0, 0));
            Q(g, V(0f, .07f, .44f), V(.205f, .01f, .15f), p.plateDk, MK.Dark, V(8, 0, 0));
            Q(g, V(0f, .18f, .4f), V(.03f, .02f, .2f), p.trim, MK.Trim, V(10, 0, 0));
            foreach (float s in Sd) Q(g, V(s*.035f, .16f, .47f), V(.02f, .012f, .025f), p.plateDk, MK.Dark);
            // fan crest × 6
            for (int k = 0; k < 6; k++)
            {
                // Each crest feather sits .08 further back than the one before. Its angle drops 7
                // degrees per step, from 150 at k=0 to 115 at k=5.
                float z = .16f - k * .08f;
                float ang = 150f - k * 7f;
                // The z tilt alternates +4 and -4 by parity. The length peaks in the middle: .34,
                // .38, .42, .42, .38, .34 for k=0..5.
                float sgn = (k & 1) == 0 ? 1f : -1f;
                Feather(g, V(0f, .64f, z), V(ang, 0f, sgn * 4f),
                     .34f + (k < 3 ? k * .04f : (5 - k) * .04f), .09f, k % 2 == 0 ? p.plate : p.plateHi, p.accent, MK.Plate);
            }
            // Three side feathers per side: z -.04, -.11, -.18, angle 140, 130, 120, outward tilt
            // s*36, s*44, s*52, and length .26, .23, .20.
            foreach (float s in Sd)
                for (int k = 0; k < 3; k++)
                    Feather(g, V(s*.3f, .46f, -.04f - k*.07f), V(140f - k*10f, 0f, s*(36f+k*8f)),
                         .26f - k*.03f, .075f, p.plate, p.accent, MK.Plate);
            // spikes
            foreach (float s in Sd)
            {
                Spike(g, V(s*.27f, .52f, 0f), V(-58f, s*22f, s*-30f), .62f, .1f, p.plate, MK.Plate, 4, p.trim, MK.Trim);
                Spike(g, V(s*.31f, .4f, -.08f), V(-80f, s*40f, s*-10f), .34f, .07f, p.plateHi, MK.Plate, 3, p.hot, MK.Hot);
                // Only the y angle of this piece is mirrored: s*-20.
                Q(g, V(s*.3f, .12f, .2f), V(.06f, .18f, .2f), p.plateHi, MK.Plate, V(0, s*-20, 0));
                Spike(g, V(s*.33f, .08f, .24f), V(30f, s*30f, 0f), .16f, .05f, p.trim, MK.Trim);
            }
            // Five spikes across the brow at x -.22 to .22. z runs .16, .19, .22, .19, .16, so the
            // middle one sits furthest forward. Only k=2 gets the extra .08 length (.24 against
            // .16). The z tilt fans 20, 10, 0, -10, -20.
            for (int k = 0; k < 5; k++)
                Spike(g, V((k-2)*.11f, .64f, .22f - Mathf.Abs(k-2)*.03f),
                     V(-15f, 0f, (k-2)*-10f), .16f + (k==2?.08f:0f), .05f, p.trim, MK.Trim);
            // Three neck rows step down (y .2, .12, .04) and back (z -.30, -.32, -.34). They
            // narrow from .56 to .46, tilt 12, 20, 28, and alternate plate and plateHi.
            for (int k = 0; k < 3; k++)
                Q(g, V(0f, .2f - k*.08f, -.3f - k*.02f), V(.56f - k*.05f, .08f, .05f),
                     ((k&1)==0?p.plate:p.plateHi), MK.Plate, V(12f+k*8f,0,0));
        }

        // ─── A2. TRANG BỊ BOSS ─────────────────────────────────────
        static void HeadRavenRogue(Transform g, MythicSets.Pal p)
        {
            // Hood made of a top slab, two side walls mirrored at s*.32 and a back wall at z -.33.
            // The three walls share the .56 height, which spans y .06 to .62.
            Q(g, V(0f, .6f, -.03f), V(.66f, .12f, .64f), p.cloth, MK.Cloth);
            foreach (float s in Sd) Q(g, V(s*.32f, .34f, -.03f), V(.06f, .56f, .64f), p.cloth, MK.Cloth);
            Q(g, V(0f, .34f, -.33f), V(.64f, .56f, .06f), p.cloth, MK.Cloth);
            Q(g, V(0f, .66f, -.06f), V(.04f, .04f, .6f), p.clothDk, MK.Cloth);
            foreach (float s in Sd)
            {
                Q(g, V(s*.352f, .36f, -.02f), V(.008f, .5f, .012f), p.clothDk, MK.Cloth);
                // Five small trim marks per side, y .56 down to .16 in steps of .1.
                for (int k = 0; k < 5; k++)
                    Q(g, V(s*.354f, .56f - k*.1f, -.02f), V(.01f, .012f, .04f), p.trimDk, MK.Trim);
            }
            Q(g, V(0f, .52f, -.4f), V(.3f, .16f, .1f), p.cloth, MK.Cloth, V(-20, 0, 0));
            Q(g, V(0f, .4f, -.46f), V(.16f, .14f, .08f), p.clothDk, MK.Cloth, V(-35, 0, 0));
            Q(g, V(0f, .58f, .3f), V(.64f, .1f, .12f), p.clothDk, MK.Cloth, V(16, 0, 0));
            Q(g, V(0f, .525f, .33f), V(.6f, .02f, .04f), p.trimDk, MK.Trim, V(16, 0, 0));
            Q(g, V(0f, .38f, .27f), V(.5f, .24f, .02f), p.clothDk, MK.Cloth);
            foreach (float s in Sd)
            {
                // The eye glows use -s*12, so they tilt the opposite way from the Raven Knight
                // visor's s*16.
                Q(g, V(s*.115f, .27f, .285f), V(.1f, .026f, .01f), p.glow, MK.Glow, V(0, 0, -s*12));
                Q(g, V(s*.13f, .285f, .29f), V(.035f, .012f, .008f), p.hot, MK.Hot, V(0, 0, -s*12));
            }
            Q(g, V(0f, .13f, .29f), V(.48f, .16f, .05f), p.plate, MK.Plate);
            Q(g, V(0f, .2f, .315f), V(.46f, .02f, .012f), p.plateDk, MK.Plate);
            // Six marks along the mask band, x -.2 to .2 in .08 steps.
            for (int k = 0; k < 6; k++)
                Q(g, V(-.2f + k*.08f, .2f, .323f), V(.02f, .012f, .006f), p.trimDk, MK.Trim);
            Q(g, V(0f, .11f, .35f), V(.22f, .12f, .1f), p.plateHi, MK.Plate);
            // Each beak segment moves forward and its x angle steepens (10, 26, 40). The size
            // shrinks toward the tip.
            Q(g, V(0f, .095f, .44f), V(.15f, .09f, .12f), p.plate, MK.Plate, V(10, 0, 0));
            Q(g, V(0f, .07f, .52f), V(.085f, .06f, .09f), p.plateDk, MK.Plate, V(26, 0, 0));
            Q(g, V(0f, .045f, .565f), V(.04f, .035f, .05f), p.trimDk, MK.Trim, V(40, 0, 0));
            Q(g, V(0f, .06f, .43f), V(.155f, .01f, .13f), p.under, MK.Under, V(10, 0, 0));
            Q(g, V(0f, .125f, .405f), V(.23f, .025f, .03f), p.under, MK.Under, V(10, 0, 0));
            foreach (float s in Sd) { Q(g, V(s*.2f, .13f, .32f), V(.03f, .03f, .02f), p.trim, MK.Trim);
                Q(g, V(s*.27f, .15f, .12f), V(.02f, .03f, .36f), p.under, MK.Under); }
            // k/3 is integer division, so the x factor is 1 for k=0..2 and 2 for k=3..5. x
            // alternates ±.07, then ±.14.
            for (int k = 0; k < 6; k++)
                Feather(g, V(((k&1)==0?.07f:-.07f) * (1 + k/3), .58f, -.3f - (k/2)*.03f), V(160 - k*10, 0, (k-2.5f)*12), .32f - k*.025f,
                     .085f, (k&1)==0?p.cloth:p.clothDk, p.accent, MK.Cloth);
            // One extra feather per side at the hood edge, mirrored only through s*40.
            foreach (float s in Sd)
                Feather(g, V(s*.33f, .5f, .05f), V(150, 0, s*40), .2f, .07f, p.cloth, p.accent, MK.Cloth);
        }

        static void HeadPlagueDoctor(Transform g, MythicSets.Pal p)
        {
            // Fixed lens colour that does not come from the palette. darkPt is plateDk moved 40%
            // of the way toward black, for the darkest trim.
            Color red = new Color(1f, .16f, .22f);
            Color darkPt = Color.Lerp(p.plateDk, Color.black, .4f);
            Q(g, V(0f, .33f, -.02f), V(.62f, .56f, .6f), p.plate, MK.Plate);
            Q(g, V(0f, .34f, .3f), V(.012f, .4f, .012f), p.plateDk, MK.Plate);
            Q(g, V(0f, .07f, 0f), V(.6f, .12f, .56f), p.plateHi, MK.Plate);
            for (int k = 0; k < 5; k++) Q(g, V(-.2f + k*.1f, .07f, .285f), V(.015f, .08f, .01f), p.plateDk, MK.Plate);
            // Wide flat brim at .96 by .94, well beyond the .62-wide head block. Its edges are
            // mirrored at s*.46 and tilted by s*-14.
            Q(g, V(0f, .625f, 0f), V(.96f, .035f, .94f), darkPt, MK.Plate);
            foreach (float s in Sd) Q(g, V(s*.46f, .645f, 0f), V(.06f, .03f, .9f), darkPt, MK.Plate, V(0,0,s*-14));
            // Crown block centred at y .92 with a .56 height. The .03 cap at 1.2 sits on its top
            // face (.92 + .28).
            Q(g, V(0f, .92f, -.01f), V(.54f, .56f, .54f), p.plateDk, MK.Plate);
            Q(g, V(0f, 1.2f, -.01f), V(.56f, .03f, .56f), p.plate, MK.Plate);
            Q(g, V(0f, .7f, -.01f), V(.56f, .1f, .56f), p.trimDk, MK.Trim);
            Q(g, V(.12f, .7f, .285f), V(.09f, .08f, .02f), p.trim, MK.Trim);
            Q(g, V(.12f, .7f, .296f), V(.05f, .045f, .01f), darkPt, MK.Plate);
            // Four vertical bands at x -.2, -.07, .06, .19 on the crown front.
            for (int k = 0; k < 4; k++)
                Q(g, V(-.2f + k*.13f, .95f, .275f), V(.01f, .4f, .01f), p.plate, MK.Plate);
            // A single feather on the -x side only, so the hat is not mirrored.
            Feather(g, V(-.27f, .72f, -.08f), V(162, 0, 30), .55f, .1f, p.cloth, p.accent, MK.Cloth);
            foreach (float s in Sd)
            {
                Q(g, V(s*.13f, .375f, .31f), V(.2f, .045f, .04f), p.plateHi, MK.Plate, V(0,0,s*18));
            }
            // These two calls match apart from the extra V(0,0,45), so the pair differ only by a
            // 45-degree z turn. The lens pair below repeats the same pattern.
            Q(g, V(.13f, .28f, .31f), V(.16f, .16f, .035f), p.trim, MK.Trim);
            Q(g, V(.13f, .28f, .31f), V(.16f, .16f, .035f), p.trim, MK.Trim, V(0,0,45));
            Q(g, V(.13f, .28f, .33f), V(.11f, .11f, .012f), red, MK.Hot);
            Q(g, V(.13f, .28f, .33f), V(.11f, .11f, .012f), red, MK.Hot, V(0,0,45));
            // Light highlight, offset slightly up-left from the lens centre and placed in front of
            // it (z .338).
            Q(g, V(.11f, .3f, .338f), V(.03f, .03f, .006f), new Color(1f, .85f, .85f), MK.Hot);
            // Four chain links, each .025 further out, .05 lower and .03 further back.
            for (int k = 0; k < 4; k++)
                Q(g, V(.23f + k*.025f, .2f - k*.05f, .29f - k*.03f), V(.012f, .03f, .012f), p.trim, MK.Trim);
            // The other eye is darker: a darkPt socket with red blended 45% toward black.
            Q(g, V(-.13f, .28f, .315f), V(.13f, .09f, .02f), darkPt, MK.Plate);
            Q(g, V(-.13f, .285f, .328f), V(.09f, .03f, .008f), Color.Lerp(red, Color.black, .45f), MK.Hot);
            // The beak runs from z .36 to .96 in six segments. y drops from .15 to -.14 and the x
            // angle climbs 0 to 58, so the beak hooks downward.
            Q(g, V(0f, .15f, .36f), V(.26f, .2f, .16f), p.plate, MK.Plate);
            Q(g, V(0f, .12f, .5f), V(.2f, .16f, .18f), p.plate, MK.Plate, V(8,0,0));
            Q(g, V(0f, .075f, .65f), V(.15f, .12f, .18f), p.plateDk, MK.Plate, V(18,0,0));
            Q(g, V(0f, .01f, .79f), V(.1f, .085f, .17f), p.plateDk, MK.Plate, V(30,0,0));
            Q(g, V(0f, -.07f, .9f), V(.06f, .055f, .14f), darkPt, MK.Plate, V(44,0,0));
            Q(g, V(0f, -.14f, .96f), V(.03f, .03f, .08f), darkPt, MK.Plate, V(58,0,0));
            Q(g, V(0f, .215f, .48f), V(.025f, .02f, .3f), p.plateHi, MK.Plate, V(9,0,0));
            // A thin dark seam along the beak's underside with a 14-degree tilt.
            Q(g, V(0f, .09f, .6f), V(.155f, .012f, .4f), darkPt, MK.Plate, V(14,0,0));
            foreach (float s in Sd) Q(g, V(s*.035f, .2f, .53f), V(.02f, .015f, .025f), darkPt, MK.Plate);
            Q(g, V(0f, .15f, .445f), V(.27f, .03f, .03f), p.trimDk, MK.Trim, V(8,0,0));
        }

        static void HeadShogun(Transform g, MythicSets.Pal p)
        {
            Q(g, V(0f, .47f, -.02f), V(.62f, .28f, .6f), p.plate, MK.Plate);
            Q(g, V(0f, .625f, -.03f), V(.52f, .06f, .52f), p.plateHi, MK.Plate);
            Q(g, V(0f, .665f, -.03f), V(.18f, .04f, .18f), p.trim, MK.Trim);
            Q(g, V(0f, .69f, -.03f), V(.08f, .03f, .08f), p.trimDk, MK.Trim);
            // Five ribs at x -.2, -.1, 0, .1, .2 across the helmet bowl.
            for (int k = -2; k <= 2; k++) Q(g, V(k*.1f, .52f, -.02f), V(.012f, .2f, .61f), p.trimDk, MK.Trim);
            for (int r = 0; r < 6; r++)
                Q(g, V(-.25f + r*.1f, .6f, .29f), V(.02f, .02f, .012f), p.trim, MK.Trim);
            Q(g, V(0f, .355f, .3f), V(.64f, .04f, .14f), p.plate, MK.Plate, V(-14, 0, 0));
            Q(g, V(0f, .335f, .36f), V(.64f, .012f, .03f), p.trim, MK.Trim, V(-14, 0, 0));
            // Two horn spikes whose z tilt -s*24 leans each one away from the centre.
            foreach (float s in Sd)
                Spike(g, V(s*.07f, .46f, .31f), V(8, 0, -s*24), .6f, .07f, p.trim, MK.Trim, 4, p.trim, MK.Trim);
            Q(g, V(0f, .5f, .32f), V(.14f, .14f, .03f), p.trim, MK.Trim, V(0,0,45));
            Q(g, V(0f, .5f, .338f), V(.07f, .07f, .02f), p.glow, MK.Hot, V(0,0,45));
            foreach (float s in Sd)
            {
                // The Transform returned by Framed is the parent of the next piece. That piece's z
                // is MythicKit.FrontZ(.035f) + .004, based on the frame's .035 depth.
                Q(Framed(g, V(s*.35f, .4f, .16f), V(0, s*58, 0), V(.16f, .16f, .035f), p.accent, MK.Plate, p.trim, .012f),
                  V(0, 0, MythicKit.FrontZ(.035f) + .004f), V(.05f, .05f, .01f), p.trim, MK.Trim, V(0, 0, 45));
            }
            for (int r = 0; r < 4; r++)
            {
                // Four neck rows: y .36, .275, .19, .105. They get wider (.64 to .85), move back
                // (z -.31 to -.415) and tilt more (18 to 33). Colours alternate by parity.
                float y = .36f - r * .085f;
                Lame(g, V(0f, y, -.31f - r*.035f), V(.64f + r*.07f, .075f, .05f), V(18 + r*5, 0, 0),
                      (r&1)==0?p.plate:p.plateHi, p.cloth, MK.Plate, 6);
                // Side rows for each neck row move outward by .035 per row and tilt s*(18+5r),
                // matching the back row's tilt.
                foreach (float s in Sd)
                    Q(g, V(s*(.34f + r*.035f), y, -.08f), V(.05f, .075f, .42f),
                         (r&1)==0?p.plate:p.plateHi, MK.Plate, V(0, 0, s*(18 + r*5)));
            }
            Q(g, V(0f, .27f, .29f), V(.46f, .1f, .02f), p.plateDk, MK.Dark);
            foreach (float s in Sd) Q(g, V(s*.115f, .275f, .302f), V(.1f, .024f, .01f), p.glow, MK.Glow, V(0, 0, -s*12));
            Q(g, V(0f, .12f, .3f), V(.46f, .2f, .06f), p.accent, MK.Plate);
            Q(g, V(0f, .2f, .345f), V(.09f, .1f, .06f), p.accent, MK.Plate);
            Q(g, V(0f, .235f, .37f), V(.06f, .03f, .02f), p.accentDk, MK.Plate);
            foreach (float s in Sd)
            {
                // Mirrored strips on the mask, tilted s*18.
                Q(g, V(s*.09f, .155f, .338f), V(.14f, .028f, .02f), p.claw, MK.Cloth, V(0,0,s*18));
                Q(g, V(s*.19f, .13f, .33f), V(.06f, .08f, .03f), p.accentDk, MK.Plate, V(0,0,s*10));
                Q(g, V(s*.23f, .06f, .3f), V(.03f, .03f, .02f), p.trim, MK.Trim);
                Q(g, V(s*.29f, .1f, .12f), V(.02f, .025f, .36f), p.cloth, MK.Cloth);
            }
            Q(g, V(0f, .095f, .335f), V(.18f, .03f, .012f), p.claw, MK.Plate);
            // Five small vertical marks at x -.07 to .07, in .035 steps.
            for (int k = 0; k < 5; k++)
                Q(g, V(-.07f + k*.035f, .095f, .343f), V(.006f, .03f, .006f), p.accentDk, MK.Plate);
            // Three chin rows at y 0, -.055, -.11, each .03 wider than the last.
            for (int k = 0; k < 3; k++)
                Lame(g, V(0f, 0 - k*.055f, .27f - k*.01f), V(.42f + k*.03f, .05f, .04f), V(-8, 0, 0),
                      (k&1)==0?p.plate:p.plateHi, p.cloth, MK.Plate, 5);
        }

        static void HeadRonin(Transform g, MythicSets.Pal p)
        {
            // The hat is built as stacked layers from y .575 to .74. They narrow from 1.04 to .08
            // wide, with the colour changing from layer to layer.
            Q(g, V(0f, .575f, 0f), V(1.04f, .03f, 1.04f), p.accentDk, MK.Plate);
            Q(g, V(0f, .6f, 0f), V(.92f, .03f, .92f), p.accent, MK.Plate);
            Q(g, V(0f, .635f, 0f), V(.7f, .04f, .7f), p.accent, MK.Plate);
            Q(g, V(0f, .675f, 0f), V(.46f, .045f, .46f), p.accentDk, MK.Plate);
            Q(g, V(0f, .71f, 0f), V(.22f, .04f, .22f), p.accent, MK.Plate);
            Q(g, V(0f, .74f, 0f), V(.08f, .04f, .08f), p.trim, MK.Trim);
            Q(g, V(0f, .615f, 0f), V(.94f, .006f, .94f), p.clothDk, MK.Cloth);
            for (int k = 0; k < 8; k++)
            {
                // Eight ribs every 45 degrees on a .4 radius. At k=2, a=90°, which gives x .4, z 0
                // and a y angle of 90.
                float a = k * 45f * Mathf.Deg2Rad;
                Q(g, V(Mathf.Sin(a)*.4f, .592f, Mathf.Cos(a)*.4f), V(.012f, .012f, .2f), p.accentDk, MK.Plate, V(0,k*45,0));
            }
            foreach (float s in Sd) Q(g, V(s*.29f, .3f, .06f), V(.015f,.5f,.015f), p.leather, MK.Under, V(0,0,s*6));
            Q(g, V(0f, .43f, -.01f), V(.62f, .07f, .62f), p.cloth, MK.Cloth);
            Q(g, V(0f, .43f, .31f), V(.1f, .06f, .012f), p.trim, MK.Trim);
            Q(g, V(0f, .43f, .318f), V(.04f, .02f, .006f), p.trimDk, MK.Trim);
            Q(g, V(0f, .43f, -.33f), V(.1f, .08f, .06f), p.clothDk, MK.Cloth);
            // Two tails at the back knot. k=0 sits at x .06 with tilt -14, and k=1 at x -.05 with
            // tilt +14, lower and further back.
            for (int k = 0; k < 2; k++)
                Q(g, V(k==0?.06f:-.05f, .31f - k*.04f, -.42f - k*.04f), V(.07f,.3f,.02f), p.cloth, MK.Cloth,
                     V(-40-k*12, 0, (k==0?-1f:1f)*14));
            Q(g, V(0f, .12f, .3f), V(.46f, .17f, .05f), p.plate, MK.Plate);
            Q(g, V(0f, .19f, .33f), V(.12f, .08f, .05f), p.plateHi, MK.Plate);
            // Band colour taken from a hex string through H2 rather than from the palette.
            Q(g, V(0f, .2f, .327f), V(.46f,.022f,.012f), H2("b41e24"), MK.Plate);
            for (int k = 0; k < 3; k++)
                Q(g, V(-.05f + k*.05f, .09f, .328f), V(.02f,.012f,.008f), p.plateDk, MK.Plate);
            foreach (float s in Sd)
            {
                Q(g, V(s*.18f, .15f, .33f), V(.025f,.025f,.015f), p.trim, MK.Trim);
                Q(g, V(s*.27f, .13f, .12f), V(.02f,.03f,.36f), p.leather, MK.Under);
            }
        }
        /// <summary>
        /// Passes the string straight to VoxelFactory.Hex and returns its Color.
        /// </summary>
        static Color H2(string s) { return VoxelFactory.Hex(s); }

        // ─── B. ÁO BOSS ────────────────────────────────────────────
        static void BossChest(CharacterModel m, Transform g, Item it, float tw, float td)
        {
            // b selects the builders in both switches below, so torso and arms always match.
            int b = BossIdx(it);
            // The palette is stored in MythicKit.pal as well as kept in p. Code that reads that
            // field sees this boss's palette until the next assignment.
            MythicSets.Pal p = MythicKit.pal = BossPal(b);
            // Front offset passed to every arm builder: .16 for female models, .21 otherwise.
            float mFrontZOff = m.female ? 0.16f : 0.21f;
            // The hips group goes to the torso builders as h. The Raven Knight torso uses it for
            // the hanging skirt.
            Transform t = Group(m.hips);
            switch (b)
            {
                case 0: TorsoRavenKnight(g, t, p, tw, td); break;
                case 1: TorsoRavenRogue(g, t, p, tw, td); break;
                case 2: TorsoPlague(g, t, p, tw, td); break;
                case 3: TorsoShogun(g, t, p, tw, td); break;
                // Every index other than 0 to 3 falls through to the Ronin pieces, including
                // values out of range.
                default: TorsoRonin(g, t, p, tw, td); break;
            }
            foreach (Transform armRoot in new[] { m.armL, m.armR })
            {
                // A missing arm is skipped, so a model without arms still gets its torso.
                if (armRoot == null) continue;
                // side is +1 only for m.armR, and every other arm gets -1.
                float side = armRoot == m.armR ? 1f : -1f;
                Transform a = Group(armRoot);
                switch (b)
                {
                    case 0: ArmRavenKnight(a, p, mFrontZOff, side); break;
                    case 1: ArmRavenRogue(a, p, mFrontZOff, side); break;
                    case 2: ArmPlague(a, p, mFrontZOff, side); break;
                    case 3: ArmShogun(a, p, mFrontZOff, side); break;
                    default: ArmRonin(a, p, mFrontZOff, side); break;
                }
            }
        }

        static void TorsoRavenKnight(Transform g, Transform h, MythicSets.Pal p, float tw, float td)
        {
            // hw is half the torso width. fz places front pieces .005 beyond the front face, and
            // bz mirrors that to the back.
            float hw = tw * .5f;
            float fz = td * .5f + .005f;   // front cuirass face
            float bz = -fz;                // back face
            // Under layer .01 larger than the torso in both width and depth.
            Q(g, V(0f, .31f, 0f), V(tw + .01f, .58f, td + .01f), p.under, MK.Under);
            // ── tấm ngực trên (2 bên)
            foreach (float s in Sd)
                Framed(g, V(s*hw*.46f, .5f, fz + .02f), V(0,s*10,s*-4), V(hw*.86f,.17f,.045f),
                     p.plate, MK.Plate, p.trim, .012f);
            // ── cuirass 3 hàng lame
            for (int k = 0; k < 3; k++)
            {
                // Rows 0 and 1 have four plates, and row 2 has three.
                int cnt = 4 - (k == 2 ? 1 : 0);
                float y = .36f - k*.085f;
                float width = tw * .82f - k*.06f;
                float zz = fz + .03f - k*.006f;
                for (int i = 0; i < cnt; i++)
                {
                    // Worked example with tw=.6: row 0 has width .492 and slot .123, which gives x
                    // = -.1845, -.0615, .0615, .1845. Odd rows move a quarter slot (.027 on row 1)
                    // to the right, so they stagger against the row above.
                    float x = -width*.5f + (i + .5f) * width/cnt + ((k&1)==1 ? width/cnt*.25f : 0);
                    // (k + i) parity makes a checker pattern of plate and plateHi across the rows.
                    Color c = ((k + i) & 1) == 0 ? p.plate : p.plateHi;
                    Q(g, V(x, y, zz), V(width/cnt*.92f,.07f,.03f), c, MK.Plate);
                    Q(g, V(x, y - .045f, zz), V(width/cnt*.5f,width/cnt*.5f,.028f), c, MK.Plate, V(0,0,45));
                    Q(g, V(x, y, zz + .017f), V(.01f,.07f,.006f), p.accent, MK.Cloth);
                }
            }
            // ── rune vàng + đá đỏ
            Q(g, V(0f, .5f, fz+.075f), V(.06f,.14f,.03f), p.trim, MK.Trim);
            // Rune and gem sit at fz+.07 or more, in front of the lame rows (fz+.03 at most).
            Q(g, V(0f, .6f, fz+.075f), V(.06f,.06f,.03f), p.trim, MK.Trim, V(0,0,45));
            Q(g, V(.03f, .6f, fz+.07f), V(.06f,.025f,.025f), p.trimDk, MK.Trim, V(0,0,-20));
            Q(g, V(-.012f, .61f, fz+.093f), V(.014f,.014f,.01f), p.hot, MK.Hot);
            // Three wing strokes per side, each .055 further out and .025 lower, tilted s*28,
            // s*22, s*16.
            foreach (float s in Sd)
                for (int k = 0; k < 3; k++)
                    Q(g, V(s*(.07f+k*.055f), .56f-k*.025f, fz+.07f), V(.08f,.03f-k*.004f,.025f),
                         p.trim, MK.Trim, V(0,0,s*(28-k*6)));
            Q(g, V(0f, .43f, fz+.07f), V(.08f,.05f,.025f), p.trim, MK.Trim, V(0,0,45));
            // ── collar plume
            for (int k = 0; k < 7; k++)
            {
                // a runs -54 to 54 in 18-degree steps. The value named z is passed as the first
                // coordinate and y as the third. At k=3, a=0, which gives 0 and -.24. At k=0, sin
                // and cos give -.194 and -.207.
                float a = (k - 3) * 18f;
                float z = Mathf.Sin(a*Mathf.Deg2Rad)*.24f;
                float y = -.16f - Mathf.Cos(a*Mathf.Deg2Rad)*.08f;
                // The outer feathers lean back less (168 minus 6 per step from the centre) and are
                // .03 shorter per step.
                Feather(g, V(z, .6f, y), V(168 - Mathf.Abs(k-3)*6, a*.4f, -a*.8f),
                     .32f - Mathf.Abs(k-3)*.03f, .09f, (k&1)==0?p.plate:p.plateHi, p.accent, MK.Plate);
            }
            Q(g, V(0f, .64f, fz - .02f), V(.34f,.07f,.05f), p.plateHi, MK.Plate);
            // ── belt + glowing buckle
            Q(g, V(0f, .075f, 0f), V(tw + .05f, .07f, td + .05f), p.leather, MK.Under);
            Q(g, V(0f, .075f, fz+.035f), V(.1f,.1f,.03f), p.trim, MK.Trim, V(0,0,45));
            Q(g, V(0f, .075f, fz+.052f), V(.045f,.045f,.02f), p.glow, MK.Hot, V(0,0,45));
            // ── hanging skirt ×3 lớp
            float hz = td * .5f + .02f;
            foreach (float s in Sd)
            {
                // Three front skirt feathers per side at x .06, .15, .24, tilting s*4, s*11, s*18,
                // with length .30 down to .24.
                for (int i = 0; i < 3; i++)
                    Feather(h, V(s*(.06f + i*.09f), -.02f, hz + i*.004f),
                                V(-6 - i*0, 0, s*(4 + i*7)),
                                .3f - i*.03f, .1f, (i&1)==0?p.plate:p.plateHi, p.accent, MK.Plate);
                // Two feathers hang at each hip edge (hw + .02), one .06 forward and one .06 back.
                for (int i = 0; i < 2; i++)
                    Feather(h, V(s*(hw + .02f), -.02f, .06f - i*.12f),
                                V(0,0,s*12), .26f, .1f, p.plate, p.accent, MK.Plate);
                Q(h, V(s*.15f, -.1f, -hz), V(.25f,.22f,.035f), p.plateDk, MK.Dark, V(8,0,0));
            }
            // The back plate sits at bz + .004. The y rotation of 180 makes it face outward on the
            // back.
            Framed(g, V(0f, .38f, bz + .004f), V(0,180,0), V(tw * .7f,.3f,.026f), p.plate, MK.Plate, p.trim, .012f);
        }
    }
}
