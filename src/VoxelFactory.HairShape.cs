/*
 * Builds a character's hair out of coloured boxes under a head transform, with the layout picked
 * by an integer style. BuildHairShape first derives a lighter accent and a darker shade from the
 * base colour, then remaps the requested style through CharacterLook.ShownHair, so every later
 * comparison uses the remapped number. Styles 52 and 16 draw their own small shape and return at
 * once. Every other style gets a shared cap and back panel, side panels unless flagged
 * long-backed, and possibly a default fringe. Styles 65 and up may then be finished by
 * BuildPrimHair; the rest fall into a large switch of per-style pieces, after which fem characters
 * on styles 0, 3 and 4 get two extra side strands.
 */
namespace SelvaNex {
    using UnityEngine;

    public static partial class VoxelFactory {
        // 머리카락 형상. style 별로 큐브를 쌓아 헤어를 만든다.
        // fem = true 면 일부 스타일(0/3/4)에 옆머리 두 가닥을 덧붙인다.
        static void BuildHairShape(Transform head, int style, Color hair, bool fem, Color? skin = null) {
            // The accent tone is the hair colour moved 13% toward white; most styles alternate
            // hair and accent on neighbouring blocks so repeated pieces read as separate strands.
            // For a pure black hair colour the accent is therefore about 0.13 grey in each
            // channel.
            Color accent = Color.Lerp(hair, Color.white, 0.13f);
            // Everything after this line, including longBack, the early returns, baseFringe, the
            // switch and the fem check, tests the remapped value. The caller's number is no longer
            // available, so a new style must be handled under the number ShownHair returns for it.
            style = CharacterLook.ShownHair(style);
            // Styles listed here skip the two common side panels drawn a few lines below. Their
            // own branches supply thinner, darker side pieces instead (for example style 14 uses
            // 0.03-wide hairDark panels at x ±0.27).
            bool longBack = style == 9 || style == 16 || style == 14 || style == 39; // 등까지 길게 내려오는 헤어
            // hairDark is the hair colour moved 30% toward black; it shades side panels, stitches
            // and curls so they sit visually behind the main hair colour. A few styles compute
            // their own darker shades inline at 35% or 40% instead of reusing this value.
            Color hairDark = Color.Lerp(hair, Color.black, 0.30f);

            // Style 52 returns before the common cap, the default fringe, the switch and the fem
            // strands. It builds only three thin layers tinted with the skin colour passed in, so
            // the head reads as bare on top.
            if (style == 52) {
                // 캡 스킨톤 조각을 덮는다.
                Color cap = skin ?? Hex("f5c9a3");
                // When no skin colour is passed, the cap falls back to a fixed hex colour, so a
                // caller that omits skin still gets a complete shape. This slab sits at y 0.535
                // and is 0.38 by 0.42 across, wide enough to cover the crown.
                Cube(head, new Vector3(0, 0.535f, -0.01f), new Vector3(0.38f, 0.06f, 0.42f), cap, false, false, true, "v");
                // A second, narrower slab (0.26 by 0.3) stacked 0.035 higher rounds off the top of
                // the skin-coloured cap.
                Cube(head, new Vector3(0, 0.57f, -0.02f), new Vector3(0.26f, 0.02f, 0.3f), cap, false, false, true, "v");
                // The highlight is the cap colour moved 22% toward white and offset to x 0.07, z
                // 0.04. Unlike nearly every other call in this method, it passes false as the last
                // boolean before the "v" tag; the gloss and the thin part lines are the pieces
                // that use that variant.
                Cube(head, new Vector3(0.07f, 0.581f, 0.04f), new Vector3(0.08f, 0.006f, 0.08f), Color.Lerp(cap, Color.white, 0.22f), false, false, false, "v"); // 윗면 광택
                // Returning here also skips the fem side strands, although those only apply to
                // styles 0, 3 and 4 anyway.
                return;
            }

            // Style 16 builds a very short cut entirely in this branch and returns. It therefore
            // never receives the common 0.10-thick cap, the back panel or the default fringe, all
            // of which would add too much volume for a near-shaved look.
            if (style == 16) { // 아주 짧은 머리 — 얇은 캡 + 어두운 뒷/옆면
                // The cap is only 0.05 thick at y 0.515, thinner and slightly lower than the
                // common cap's 0.10 at y 0.53.
                Cube(head, new Vector3(0f, 0.515f, 0f), new Vector3(0.54f, 0.05f, 0.54f), hair, false, false, true, "v");
                // The back panel reuses the common back's position (y 0.36, z -0.26) but is 0.04
                // deep instead of 0.10 and uses hairDark, so the back reads as shaved shorter than
                // the top.
                Cube(head, new Vector3(0f, 0.36f, -0.26f), new Vector3(0.54f, 0.3f, 0.04f), hairDark, false, false, true, "v");
                Cube(head, new Vector3(-0.262f, 0.42f, -0.02f), new Vector3(0.03f, 0.16f, 0.46f), hairDark, false, false, true, "v");
                Cube(head, new Vector3(0.262f, 0.42f, -0.02f), new Vector3(0.03f, 0.16f, 0.46f), hairDark, false, false, true, "v");
                Cube(head, new Vector3(0f, 0.5f, 0.255f), new Vector3(0.46f, 0.04f, 0.03f), hair, false, false, true, "v"); // 앞머리 라인
                // This return keeps the style from falling through to the common layers below,
                // which would otherwise cover this thin cap completely.
                return;
            }

            // 공통 — 머리 캡 + 뒷면 (+ 옆면)
            Cube(head, new Vector3(0f, 0.53f, -0.02f), new Vector3(0.56f, 0.10f, 0.54f), hair, false, false, true, "v");
            // The common cap is two slabs: one 0.56 by 0.54 at y 0.53, and a smaller 0.44 by 0.44
            // one 0.065 higher that rounds the top. Every style past the two early returns starts
            // from these pieces and the back panel below, so per-style pieces in the switch are
            // placed on top of them rather than replacing them.
            Cube(head, new Vector3(0f, 0.595f, -0.03f), new Vector3(0.44f, 0.06f, 0.44f), hair, false, false, true, "v");
            // The shared back panel spans y 0.17 to 0.55 (centre 0.36, height 0.38) at z -0.26.
            // Long styles add their own longer back panels further out, around z -0.29 to -0.30,
            // so both remain visible layered behind each other.
            Cube(head, new Vector3(0f, 0.36f, -0.26f), new Vector3(0.56f, 0.38f, 0.10f), hair, false, false, true, "v");
            // Side panels are drawn for every style not in longBack; styles that want thin dark
            // sides instead must be listed in longBack, or both sets of side pieces overlap.
            if (!longBack) {
                // Each side panel is 0.06 wide, centred at x ±0.27 and y 0.38, and runs 0.50 deep
                // from front to back.
                Cube(head, new Vector3(-0.27f, 0.38f, -0.02f), new Vector3(0.06f, 0.30f, 0.50f), hair, false, false, true, "v");
                Cube(head, new Vector3(0.27f, 0.38f, -0.02f), new Vector3(0.06f, 0.30f, 0.50f), hair, false, false, true, "v");
            }
            // 기본 앞머리: 36 미만 중 자체 앞머리가 있는 스타일은 제외
            bool baseFringe = style < 36 && style != 12 && style != 11 && style != 15 && style != 17 && style != 23 && style != 14
                              && style != 25 && style != 28 && style != 35 && style != 26 && style != 7 && style != 31;
            // baseFringe is true only for styles below 36 that are not in the exclusion list, so
            // style 20 gets this fringe while style 40 does not. Styles 7 and 31 are excluded
            // because their cases call Fringe themselves with different numbers. Others such as
            // 14, 23 and 35 place their own front pieces around z 0.25 to 0.27, which would
            // collide with a default fringe. Most styles of 36 and above that want a fringe call
            // Fringe inside their case.
            if (baseFringe) Fringe(head, hair, accent, 0.46f, 0.085f, 0.53f, 0.255f, false, 7);

            // 볼륨 헤어 (회전 큐브 뭉치로 입체감)
            if (style >= 65 && BuildPrimHair(head, style, hair, accent, hairDark)) return;

            // Before this switch, styles 65 and up go to BuildPrimHair, and when it returns true
            // the method ends there, skipping the switch and the fem strands. When it returns
            // false, no case below matches 65 or above, so those styles land in the default
            // branch's curl ring. Cases may appear out of numeric order (58 sits after 64); order
            // is irrelevant to a switch on integers.
            switch (style) {
                // Seven tufts sit on a circle of radius 0.19 at y 0.62, centred 0.04 behind the
                // head centre. With an odd count, colours alternate hair and accent, but s = 0 and
                // s = 6 are both hair and end up adjacent.
                case 0: // 정수리 방사형 뭉치
                    // The angle a steps by 2π/7 (about 51.4°). At s = 0, a = 0 gives the position
                    // (0.19, 0.62, -0.04) and a rotation of Euler(0, 0, 50), tilting that tuft
                    // outward about z.
                    for (int s = 0; s < 7; s++) {
                        // Using the same angle for position and tilt means each tuft leans away
                        // from the centre. Sin(a) drives the x tilt and Cos(a) the z tilt, each
                        // with a maximum of 50°.
                        float a = (s / 7f) * Mathf.PI * 2f;
                        Vector3 p = new Vector3(Mathf.Cos(a) * 0.19f, 0.62f, Mathf.Sin(a) * 0.19f - 0.04f);
                        Cube(head, p, new Vector3(0.15f, 0.18f, 0.15f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * -50f, 0f, Mathf.Cos(a) * 50f);
                    }
                    // An accent block at y 0.65, slightly above and inside the ring, fills the gap
                    // the tilted tufts leave in the middle.
                    Cube(head, new Vector3(0f, 0.65f, -0.05f), new Vector3(0.22f, 0.12f, 0.22f), accent, false, false, true, "v");
                    break;
                // Style 1 is a box bob: a wide back slab from y -0.25 to 0.35 at z -0.28, plus two
                // side slabs.
                case 1: // 반듯한 단발 (박스)
                    Cube(head, new Vector3(0f, 0.05f, -0.28f), new Vector3(0.58f, 0.6f, 0.1f), hair, false, false, true, "v");
                    Cube(head, new Vector3(-0.29f, 0.1f, -0.08f), new Vector3(0.08f, 0.5f, 0.3f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0.29f, 0.1f, -0.08f), new Vector3(0.08f, 0.5f, 0.3f), hair, false, false, true, "v");
                    // The accent strip at y -0.24 sits 0.02 behind the back slab, showing as a
                    // coloured lower edge.
                    Cube(head, new Vector3(0f, -0.24f, -0.3f), new Vector3(0.4f, 0.2f, 0.08f), accent, false, false, true, "v"); // 안쪽 컬러
                    break;
                // Style 2 is a single tail. The accent tie sits at y 0.5, the tilted hair block
                // hangs from it, and a second accent block caps the end.
                case 2: // 뒤로 묶은 한 갈래
                    Cube(head, new Vector3(0f, 0.5f, -0.33f), new Vector3(0.16f, 0.16f, 0.1f), accent, false, false, true, "v"); // 묶은 부분
                    // Pitching the 0.55-tall block by -18° makes it hang backward; its centre at z
                    // -0.42 keeps it behind the 0.10-thick back panel at z -0.26.
                    Cube(head, new Vector3(0f, 0.2f, -0.42f), new Vector3(0.16f, 0.55f, 0.14f), hair, false, false, true, "v")
                        .transform.localRotation = Quaternion.Euler(-18f, 0f, 0f);
                    Cube(head, new Vector3(0f, -0.08f, -0.5f), new Vector3(0.12f, 0.2f, 0.12f), accent, false, false, true, "v");
                    break;
                // Style 3 is a crest of five blocks running front to back along the head's centre
                // line.
                case 3: // 카스케이드
                    for (int s = 0; s < 5; s++) {
                        // z runs from 0.18 at s = 0 down to 0.18 - 4 × 0.11 = -0.26 at s = 4. y
                        // bobs with a sine; at s = 2, sin(1.6) ≈ 1.0, so that block rises to about
                        // 0.71 against 0.66 for s = 0.
                        Cube(head, new Vector3(0, 0.66f + Mathf.Sin(s * .8f) * 0.05f, 0.18f - s * 0.11f), new Vector3(0.12f, 0.26f, 0.1f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                    }
                    break;
                // Style 4 adds two small clumps on top, offset diagonally, to break up the flat
                // cap. With the fem flag it also gets the side strands after the switch.
                case 4: // 쇼트컷 — 머리카락 뭉침
                    // The accent clump is 0.10 tall and the hair clump 0.12 tall, so their tops
                    // sit at slightly different heights on the cap.
                    Cube(head, new Vector3(0.12f, 0.62f, 0.05f), new Vector3(0.20f, 0.10f, 0.20f), accent, false, false, true, "v");
                    Cube(head, new Vector3(-0.10f, 0.62f, -0.10f), new Vector3(0.20f, 0.12f, 0.20f), hair, false, false, true, "v");
                    break;
                // Style 5 stacks a bun on the crown and crosses it with a thin pin.
                case 5: // 정수리 뭉치 + 핀
                    Cube(head, new Vector3(0f, 0.70f, -0.12f), new Vector3(0.24f, 0.22f, 0.24f), hair, false, false, true, "v");
                    // The pin uses a fixed hex colour instead of the hair palette, so it keeps the
                    // same colour whatever hair colour is chosen. It is a 0.36-long bar rotated
                    // 30° about y and 20° about z to cross the bun diagonally.
                    Cube(head, new Vector3(0f, 0.72f, -0.12f), new Vector3(0.36f, 0.04f, 0.04f), Hex("e8c070"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 30f, 20f); // 핀
                    break;
                // Style 6 builds the same three pieces on each side, mirrored by multiplying x,
                // and the z rotation, by side = -1 or 1.
                case 6: // 양갈래 (twintails)
                    // Each iteration places a ribbon at x ±0.31, a tail at x ±0.40 tilted ±12°
                    // outward, and an accent end at x ±0.45, y -0.06.
                    foreach (float side in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(side * 0.31f, 0.50f, -0.10f), new Vector3(0.10f, 0.10f, 0.10f), Hex("ff5a8a"), false, false, true, "v"); // 리본
                        // The tail is 0.55 tall centred at y 0.22, so it spans about y -0.05 to
                        // 0.50 before rotation, reaching down to the end block.
                        Cube(head, new Vector3(side * 0.40f, 0.22f, -0.12f), new Vector3(0.15f, 0.55f, 0.15f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, side * 12f);
                        Cube(head, new Vector3(side * 0.45f, -0.06f, -0.12f), new Vector3(0.12f, 0.14f, 0.12f), accent, false, false, true, "v");
                    }
                    break;
                // Style 7 is excluded from baseFringe and draws its own fringe below, so its
                // fringe is not doubled.
                case 7: // 긴 일자 뱅스 — 옆머리 2갈래 + 뒷면
                    Cube(head, new Vector3(-0.29f, 0.22f, 0.02f), new Vector3(0.08f, 0.36f, 0.46f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0.29f, 0.22f, 0.02f), new Vector3(0.08f, 0.36f, 0.46f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0f, 0.20f, -0.29f), new Vector3(0.62f, 0.40f, 0.10f), hair, false, false, true, "v");
                    // The fringe numbers differ from the default call (0.50 and 0.08 instead of
                    // 0.46 and 0.085, and 0.258 instead of 0.255), while keeping the final 7 and
                    // the false flag.
                    Fringe(head, hair, accent, 0.50f, 0.08f, 0.53f, 0.258f, false, 7);
                    break;
                // Style 8 is a ponytail: a 0.2 by 0.2 base at y 0.3 behind the head, followed by
                // six stacked segments.
                case 8: // 긴 포니테일 (ponytail)
                    Cube(head, new Vector3(0f, 0.3f, -0.32f), new Vector3(0.2f, 0.2f, 0.1f), hair, false, false, true, "v");
                    // Segments step down 0.15 in y and back 0.015 in z each time, so s runs from y
                    // 0.12, z -0.36 to y -0.63, z -0.435.
                    for (int s = 0; s < 6; s++) {
                        // x zigzags between -0.02 and 0.02 while the colour alternates, so the
                        // stack looks braided rather than straight.
                        Cube(head, new Vector3(s % 2 == 0 ? -0.02f : 0.02f, 0.12f - s * 0.15f, -0.36f - s * 0.015f), new Vector3(0.14f, 0.15f, 0.12f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                    }
                    // The ribbon at y -0.80 sits below the last segment, whose centre is at -0.63,
                    // marking the tail's end.
                    Cube(head, new Vector3(0f, -0.80f, -0.45f), new Vector3(0.08f, 0.06f, 0.08f), Hex("ff5a8a"), false, false, true, "v"); // 리본
                    break;
                // Style 9 is in longBack, so it has no common side panels and instead adds thinner
                // (0.04) sides darkened 40% toward black.
                case 9: // 롱 스트레이트 가르마
                    Cube(head, new Vector3(0f, 0.62f, 0.06f), new Vector3(0.5f, 0.12f, 0.46f), hair, false, false, true, "v");
                    // The accent part is tilted -10° about x and -12° about z and offset to x
                    // 0.08, so one side of the top looks swept over.
                    Cube(head, new Vector3(0.08f, 0.66f, 0.16f), new Vector3(0.4f, 0.1f, 0.3f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(-10f, 0f, -12f); // 가르마 쪽
                    Cube(head, new Vector3(-0.27f, 0.38f, -0.02f), new Vector3(0.04f, 0.24f, 0.46f), Color.Lerp(hair, Color.black, 0.4f), false, false, true, "v");
                    Cube(head, new Vector3(0.27f, 0.38f, -0.02f), new Vector3(0.04f, 0.24f, 0.46f), Color.Lerp(hair, Color.black, 0.4f), false, false, true, "v");
                    break;
                // Style 10 is dreads: eleven strands in a ring plus three long strands down the
                // back.
                case 10: // 드레드
                    // Eleven tufts on a 0.22 circle at y 0.64; with an odd count, s = 0 and s = 10
                    // are both hair and adjacent.
                    for (int s = 0; s < 11; s++) {
                        float a = (s / 11f) * Mathf.PI * 2f;
                        Vector3 p = new Vector3(Mathf.Cos(a) * 0.22f, 0.64f, Mathf.Sin(a) * 0.22f - 0.08f);
                        // The tilt adds a constant -10° about x on top of the radial lean, so the
                        // whole ring also tips backward compared with style 0's ring.
                        Cube(head, p, new Vector3(0.15f, 0.28f, 0.15f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * -55f - 10f, 0f, Mathf.Cos(a) * 55f);
                    }
                    // A 0.26-wide accent block at y 0.7 covers the centre of the ring.
                    Cube(head, new Vector3(0f, 0.7f, -0.1f), new Vector3(0.26f, 0.16f, 0.26f), accent, false, false, true, "v");
                    // Three back strands at x -0.15, 0 and 0.15 fan out by (s - 1) × 18°, so the
                    // middle one hangs straight and the outer two tilt ±18°; all pitch -20°
                    // backward.
                    for (int s = 0; s < 3; s++) { // 긴 스트랜드
                        Cube(head, new Vector3(-0.15f + s * 0.15f, 0.04f, -0.34f), new Vector3(0.14f, 0.5f, 0.12f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-20f, 0f, (s - 1) * 18f);
                    }
                    break;
                // Style 11 adds its own fringe, front side locks, a long back and a band; it is
                // excluded from baseFringe because of that fringe.
                case 11: // 앞머리 + 옆머리 + 뒤 웨이비 + 밴드
                    // This Fringe call passes true where most calls pass false, and 8 where the
                    // default uses 7.
                    Fringe(head, hair, accent, 0.52f, 0.09f, 0.53f, 0.255f, true, 8);
                    Cube(head, new Vector3(-0.25f, 0.14f, 0.18f), new Vector3(0.10f, 0.42f, 0.10f), hair, false, false, true, "v"); // 옆머리
                    Cube(head, new Vector3(0.25f, 0.14f, 0.18f), new Vector3(0.10f, 0.42f, 0.10f), hair, false, false, true, "v");
                    // The back panel is 0.75 tall centred at y -0.05, reaching down to about y
                    // -0.43; the band at y -0.40 lines up with that lower edge.
                    Cube(head, new Vector3(0f, -0.05f, -0.29f), new Vector3(0.60f, 0.75f, 0.1f), hair, false, false, true, "v"); // 뒤 웨이비
                    Cube(head, new Vector3(0f, -0.40f, -0.30f), new Vector3(0.60f, 0.08f, 0.08f), accent, false, false, true, "v"); // 밴드
                    break;
                // Style 12 is a layered short cut; its slanted front block replaces the default
                // fringe, which is why 12 is in the exclusion list.
                case 12: // 레이어드 숏컷
                    // The front block is rotated -14° about z and offset to x -0.06, giving an
                    // angled front edge.
                    Cube(head, new Vector3(-0.06f, 0.44f, 0.25f), new Vector3(0.44f, 0.14f, 0.07f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -14f);
                    Cube(head, new Vector3(-0.20f, 0.30f, 0.24f), new Vector3(0.10f, 0.18f, 0.06f), accent, false, false, true, "v");
                    // An accent slab at y 0.62, shifted 0.10 to one side, gives the top a layered
                    // look over the common cap.
                    Cube(head, new Vector3(0.10f, 0.62f, -0.04f), new Vector3(0.36f, 0.08f, 0.40f), accent, false, false, true, "v");
                    break;
                // Style 14 is listed in longBack, so the common 0.06 side panels are skipped and
                // replaced by these 0.03-wide hairDark ones.
                case 14: // 단발 — 어두운 옆면 + 볼륨 윗면 + 리본
                    // With hairDark on a 0.03 width, the sides read as a thin shaded edge rather
                    // than full side hair.
                    Cube(head, new Vector3(-0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.20f, 0.46f), hairDark, false, false, true, "v");
                    Cube(head, new Vector3(0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.20f, 0.46f), hairDark, false, false, true, "v");
                    Cube(head, new Vector3(0f, 0.62f, -0.02f), new Vector3(0.30f, 0.08f, 0.50f), accent, false, false, true, "v"); // 볼륨 윗면
                    Cube(head, new Vector3(0f, 0.7f, -0.14f), new Vector3(0.14f, 0.10f, 0.12f), Hex("f0f0f0"), false, false, true, "v"); // 나비리본
                    // The part block at y 0.76 is pitched -12° and sits above the bow block at y
                    // 0.7.
                    Cube(head, new Vector3(0f, 0.76f, 0.02f), new Vector3(0.11f, 0.08f, 0.30f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-12f, 0f, 0f); // 가르마
                    // This straight-fringe strip is why style 14 is excluded from baseFringe.
                    Cube(head, new Vector3(0f, 0.49f, 0.255f), new Vector3(0.4f, 0.06f, 0.04f), hair, false, false, true, "v"); // 앞머리(일자)
                    break;
                // Style 15 is a cap: an accent crown, a hair-coloured brim at the front and an
                // accent back piece.
                case 15: // 캡 + 챙 + 뒤쪽
                    // The crown is pitched 8° about x, tipping it relative to the head.
                    Cube(head, new Vector3(0f, 0.6f, 0f), new Vector3(0.54f, 0.12f, 0.52f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(8f, 0f, 0f);
                    Cube(head, new Vector3(0f, 0.58f, 0.22f), new Vector3(0.50f, 0.12f, 0.10f), hair, false, false, true, "v"); // 챙
                    Cube(head, new Vector3(0f, 0.44f, -0.31f), new Vector3(0.50f, 0.20f, 0.06f), accent, false, false, true, "v"); // 뒤쪽
                    // Four stitch strips step 0.12 apart from x -0.18 to 0.18, with z alternating
                    // between 0.05 and -0.03 (s % 2 multiplied by 0.08), so odd stitches sit
                    // further back.
                    for (int s = 0; s < 4; s++) Cube(head, new Vector3(-0.18f + s * 0.12f, 0.665f, 0.05f - (s % 2) * 0.08f), new Vector3(0.05f, 0.02f, 0.30f), hairDark, false, false, true, "v"); // 캡 스티치
                    break;
                // Style 17 has five slanted bunches across the top plus its own angled fringe,
                // hence its exclusion from baseFringe.
                case 17: // 기울어진 다발 + 앞머리
                    for (int s = 0; s < 5; s++) {
                        // x steps from -0.20 to 0.20, z drifts back by 0.03 per block, odd blocks
                        // sit 0.04 higher, and the z roll goes from -28° to -12° in 4° steps.
                        Cube(head, new Vector3(-0.20f + s * 0.10f, 0.62f + (s % 2) * 0.04f, 0.14f - s * 0.03f), new Vector3(0.16f, 0.16f, 0.36f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-20f, 0f, -28f + s * 4);
                    }
                    // The fringe is offset to x 0.12 and rolled 18° about z; the small accent
                    // piece on the other side at x -0.20 fills the gap.
                    Cube(head, new Vector3(0.12f, 0.48f, 0.27f), new Vector3(0.34f, 0.16f, 0.08f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 18f); // 앞머리
                    Cube(head, new Vector3(-0.20f, 0.43f, 0.27f), new Vector3(0.12f, 0.12f, 0.06f), accent, false, false, true, "v");
                    Cube(head, new Vector3(0.22f, 0.32f, 0.22f), new Vector3(0.08f, 0.20f, 0.08f), hair, false, false, true, "v"); // 드리운 끝
                    break;
                // Style 18 is a fan of four tufts on top, a back panel and three hanging ends.
                case 18: // 부채 모양 머리 다발
                    for (int s = 0; s < 4; s++) {
                        // The roll (s - 1.5) × 10 gives -15°, -5°, 5° and 15°, so the four tufts
                        // spread symmetrically. Colours start with accent here, not hair.
                        Cube(head, new Vector3(-0.15f + s * 0.10f, 0.63f, 0.04f), new Vector3(0.12f, 0.16f, 0.20f), s % 2 == 0 ? accent : hair, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-25f, 0f, (s - 1.5f) * 10f);
                    }
                    // The back panel is 0.40 tall centred at y 0.06, reaching down to about y
                    // -0.14; the hanging ends at y -0.18 continue just below it.
                    Cube(head, new Vector3(0f, 0.06f, -0.30f), new Vector3(0.5f, 0.40f, 0.10f), hair, false, false, true, "v"); // 등쪽 다발 면
                    for (int s = 0; s < 3; s++) {
                        // The middle end (s == 1) is accent and stays unrolled; the outer two roll
                        // ±14°.
                        Cube(head, new Vector3(-0.16f + s * 0.16f, -0.18f, -0.32f), new Vector3(0.14f, 0.16f, 0.08f), s == 1 ? accent : hair, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-10f, 0f, (s - 1) * 14f); // 드리운 가닥
                    }
                    break;
                // Style 19 is a single long tail with a ribbon: ribbon at y 0.66, a knot pitched
                // 30°, an accent shaft pitched -12°, then a hair end at y -0.02.
                case 19: // 한 갈래 뒤로 길게 + 리본
                    Cube(head, new Vector3(0f, 0.66f, -0.22f), new Vector3(0.18f, 0.12f, 0.14f), Hex("ff5a8a"), false, false, true, "v"); // 리본
                    // Each piece sits further back in z (-0.22, -0.40, -0.55, -0.60), so the tail
                    // curves away from the head as it drops.
                    Cube(head, new Vector3(0f, 0.62f, -0.40f), new Vector3(0.20f, 0.22f, 0.26f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
                    Cube(head, new Vector3(0f, 0.30f, -0.55f), new Vector3(0.17f, 0.50f, 0.15f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(-12f, 0f, 0f);
                    Cube(head, new Vector3(0f, -0.02f, -0.60f), new Vector3(0.12f, 0.20f, 0.12f), hair, false, false, true, "v"); // 끝
                    break;
                // Style 20 builds five tiers, each with a left, right and back block, so the bob
                // looks layered.
                case 20: // 층진 단발: 옆머리를 여러 단으로(앞/뒤 교차)
                    for (int s = 0; s < 5; s++) {
                        // fOff alternates +0.03 and -0.03 so alternate tiers stick out further.
                        // For s = 1, fOff is -0.03, which puts the left block at x -0.33 and the
                        // right at 0.33.
                        float fOff = (s % 2 == 0) ? 0.03f : -0.03f;
                        // The left block adds fOff and the right subtracts it, keeping the pair
                        // mirrored about x = 0 on every tier.
                        Cube(head, new Vector3(-0.30f + fOff, 0.20f - s * 0.15f, -0.06f), new Vector3(0.10f, 0.17f, 0.36f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                        Cube(head, new Vector3(0.30f - fOff, 0.20f - s * 0.15f, -0.06f), new Vector3(0.10f, 0.17f, 0.36f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                        // Back blocks shift in x by fOff and start 0.04 lower than the side blocks
                        // (0.16 vs 0.20), each tier 0.15 below the last, down to y -0.44.
                        Cube(head, new Vector3(fOff, 0.16f - s * 0.15f, -0.30f), new Vector3(0.6f, 0.17f, 0.1f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                    }
                    break;
                // Style 21 puts a round bun on each side of the top, with an accent cap, a band
                // and a thin front lock below each.
                case 21: // 양옆 동그란 번
                    // The loop variable here is the side sign, not an index; every x offset is
                    // multiplied by it to mirror the pieces.
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.2f, 0.7f, -0.08f), new Vector3(0.22f, 0.22f, 0.22f), hair, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.2f, 0.79f, -0.08f), new Vector3(0.14f, 0.06f, 0.14f), accent, false, false, true, "v");
                        // The band uses a fixed hex colour and sits at y 0.6, under the bun
                        // centred at 0.7, 0.02 wider than the bun.
                        Cube(head, new Vector3(s * 0.2f, 0.6f, -0.08f), new Vector3(0.24f, 0.04f, 0.24f), Hex("ff5a8a"), false, false, true, "v"); // 빨간 띠
                        // The thin lock hangs at x ±0.26 on the front side (z 0.16), separate from
                        // the bun.
                        Cube(head, new Vector3(s * 0.26f, 0.12f, 0.16f), new Vector3(0.06f, 0.30f, 0.06f), hair, false, false, true, "v");
                    }
                    break;
                // Style 22 sends six blocks down each side, ends each column with a small bead,
                // and adds a back panel.
                case 22: // 양옆으로 흐른 긴 머리
                    foreach (float s in new[] { -1f, 1f }) {
                        // For each side, k runs 0 to 5. x widens by 0.02 on odd k, y falls 0.13
                        // per step from 0.16 to -0.49, and z drifts from 0.06 to 0.01.
                        for (int k = 0; k < 6; k++)
                            Cube(head, new Vector3(s * (0.30f + (k % 2) * 0.02f), 0.16f - k * 0.13f, 0.06f - k * 0.01f), new Vector3(0.13f, 0.14f, 0.13f), k % 2 == 0 ? hair : accent, false, false, true, "v");
                        // The bead at y -0.66 sits below the last block (y -0.49), with a fixed
                        // hex colour.
                        Cube(head, new Vector3(s * 0.31f, -0.66f, 0f), new Vector3(0.08f, 0.06f, 0.08f), Hex("ffd34d"), false, false, true, "v");
                    }
                    // The back panel is 0.3 tall at y 0.2, covering only the upper back.
                    Cube(head, new Vector3(0f, 0.2f, -0.29f), new Vector3(0.56f, 0.3f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 23 is an asymmetric bob whose slanted accent fringe replaces the default
                // fringe.
                case 23: // 비대칭 앞머리 단발
                    // The fringe strip is rolled -12° and centred at x -0.04, so one side hangs
                    // lower.
                    Cube(head, new Vector3(-0.04f, 0.46f, 0.255f), new Vector3(0.46f, 0.12f, 0.06f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -12f);
                    Cube(head, new Vector3(0.08f, 0.62f, 0.02f), new Vector3(0.42f, 0.08f, 0.44f), accent, false, false, true, "v");
                    Cube(head, new Vector3(-0.27f, 0.28f, 0.12f), new Vector3(0.05f, 0.16f, 0.08f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0.27f, 0.28f, 0.12f), new Vector3(0.05f, 0.16f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 24 piles tall curls on the crown: nine 0.36-tall blocks in a ring, a
                // central accent column, and one lock hanging forward.
                case 24: // 높게 솟은 곱슬 뭉치
                    // Nine blocks on a 0.18 circle at y 0.72; the step is 2π/9, which is 40°.
                    for (int s = 0; s < 9; s++) {
                        float a = (s / 9f) * Mathf.PI * 2f;
                        // The ring's centre sits 0.06 behind the head centre (z offset -0.06).
                        Vector3 p = new Vector3(Mathf.Cos(a) * 0.18f, 0.72f, Mathf.Sin(a) * 0.18f - 0.06f);
                        // A tilt of 28° plus an extra -6° backward keeps these tall curls more
                        // upright than the 50°–55° lean of styles 0 and 10.
                        Cube(head, p, new Vector3(0.14f, 0.36f, 0.14f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * -28f - 6f, 0f, Mathf.Cos(a) * 28f);
                    }
                    // The central accent block is 0.34 tall at y 0.82, reaching about y 0.99, the
                    // highest point of this style.
                    Cube(head, new Vector3(0f, 0.82f, -0.08f), new Vector3(0.18f, 0.34f, 0.18f), accent, false, false, true, "v");
                    Cube(head, new Vector3(0.06f, 0.40f, 0.27f), new Vector3(0.08f, 0.24f, 0.05f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 18f); // 앞으로 드리운 가닥
                    break;
                // Style 25 sweeps a fringe over one side; it is in the exclusion list because of
                // this fringe.
                case 25: // 한쪽으로 덮은 앞머리
                    // The main panel is 0.34 tall, offset to x 0.08 and rolled 12°; a small hair
                    // piece at x -0.18 covers the other side.
                    Cube(head, new Vector3(0.08f, 0.36f, 0.26f), new Vector3(0.38f, 0.34f, 0.06f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 12f);
                    Cube(head, new Vector3(0.16f, 0.17f, 0.26f), new Vector3(0.14f, 0.14f, 0.05f), accent, false, false, true, "v");
                    Cube(head, new Vector3(-0.18f, 0.48f, 0.25f), new Vector3(0.18f, 0.08f, 0.05f), hair, false, false, true, "v"); // 반대쪽 앞머리 일부
                    // Three blocks across the back of the crown at x -0.12, 0 and 0.12; only the
                    // middle one is accent.
                    for (int s = 0; s < 3; s++)
                        Cube(head, new Vector3(-0.12f + s * 0.12f, 0.64f, -0.18f), new Vector3(0.12f, 0.12f, 0.20f), s == 1 ? accent : hair, false, false, true, "v");
                    break;
                // Style 26 fans six long bunches backward over the top and adds a split front; it
                // is excluded from baseFringe because of those front pieces.
                case 26: // 방사형 다발
                    for (int s = 0; s < 6; s++) {
                        // a runs -70, -42, -14, 14, 42 and 70 degrees in steps of 28.
                        float a = -70f + s * 28f;
                        // x uses sin(a) × 0.24, so the end bunches sit at about ±0.226. z moves
                        // back by cos(a) × 0.08, pushing the middle bunches furthest back (about
                        // -0.138). Each bunch yaws by half of a and rolls by -0.2 × a.
                        Cube(head, new Vector3(Mathf.Sin(a * Mathf.Deg2Rad) * 0.24f, 0.64f, -0.06f - Mathf.Cos(a * Mathf.Deg2Rad) * 0.08f), new Vector3(0.15f, 0.16f, 0.42f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-22f, a * 0.5f, a * -0.2f);
                    }
                    // Two front locks at x ±0.2 roll ±20° outward.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.2f, 0.42f, 0.25f), new Vector3(0.14f, 0.22f, 0.06f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 20f);
                    // The accent piece at the centre sits slightly further forward (z 0.27) than
                    // the two locks (z 0.25).
                    Cube(head, new Vector3(0f, 0.44f, 0.27f), new Vector3(0.12f, 0.16f, 0.05f), accent, false, false, true, "v");
                    break;
                // Style 27 is a tied-back tail with a knot in a fixed hex colour, a long shaft, an
                // accent end, and two side locks.
                case 27: // 뒤로 묶은 긴 머리 + 매듭
                    Cube(head, new Vector3(0f, 0.28f, -0.31f), new Vector3(0.18f, 0.12f, 0.08f), Hex("d0433a"), false, false, true, "v"); // 매듭
                    // The shaft is 0.7 tall centred at y -0.12, spanning about y -0.47 to 0.23,
                    // pitched -8°; the end block at y -0.50 sits just below it.
                    Cube(head, new Vector3(0f, -0.12f, -0.36f), new Vector3(0.16f, 0.7f, 0.12f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-8f, 0f, 0f);
                    Cube(head, new Vector3(0f, -0.50f, -0.40f), new Vector3(0.12f, 0.16f, 0.10f), accent, false, false, true, "v"); // 끝
                    // The side locks sit at x ±0.28 toward the front (z 0.16).
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.28f, 0.14f, 0.16f), new Vector3(0.06f, 0.32f, 0.08f), hair, false, false, true, "v"); // 옆머리
                    break;
                // Style 28 builds a big forward-swept top; its front mass is why 28 is excluded
                // from baseFringe.
                case 28: // 앞으로 솟은 큰 머리
                    // The main block is 0.50 deep, centred at z 0.20 and pitched -14°; the accent
                    // block at z 0.44 extends it further forward.
                    Cube(head, new Vector3(0f, 0.66f, 0.20f), new Vector3(0.44f, 0.22f, 0.50f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-14f, 0f, 0f);
                    Cube(head, new Vector3(0f, 0.70f, 0.44f), new Vector3(0.36f, 0.16f, 0.14f), accent, false, false, true, "v");
                    // The side panels here are darkened 35% toward black, and at 0.03 wide they
                    // are thinner than the common 0.06 ones they overlap.
                    Cube(head, new Vector3(-0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.22f, 0.46f), Color.Lerp(hair, Color.black, 0.35f), false, false, true, "v");
                    Cube(head, new Vector3(0.27f, 0.40f, -0.02f), new Vector3(0.03f, 0.22f, 0.46f), Color.Lerp(hair, Color.black, 0.35f), false, false, true, "v");
                    break;
                // Style 29 adds an accent top slab and two thin sprigs sticking up, plus side
                // locks.
                case 29: // 정수리 삐침 머리
                    Cube(head, new Vector3(0f, 0.6f, 0.02f), new Vector3(0.5f, 0.08f, 0.48f), accent, false, false, true, "v");
                    // The two sprigs tilt in opposite z directions (-25° and 40°) and the upper
                    // one is smaller, so together they look like a bent strand.
                    Cube(head, new Vector3(0.02f, 0.72f, 0.06f), new Vector3(0.05f, 0.18f, 0.05f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-20f, 0f, -25f);
                    Cube(head, new Vector3(0.08f, 0.82f, 0.10f), new Vector3(0.04f, 0.12f, 0.04f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-30f, 0f, 40f);
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.28f, 0.20f, 0.12f), new Vector3(0.06f, 0.30f, 0.10f), hair, false, false, true, "v");
                    break;
                // Style 30 hangs long tails on both sides: a clip in a fixed hex colour, a
                // 0.95-tall tail, and an accent end.
                case 30: // 양옆 긴 갈래
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.30f, 0.6f, -0.12f), new Vector3(0.12f, 0.12f, 0.12f), Hex("63e6ff"), false, false, true, "v");
                        // The tail rolls ±14°, and its centre at x ±0.46 lies outside the head
                        // panels at ±0.27.
                        Cube(head, new Vector3(s * 0.46f, 0.14f, -0.16f), new Vector3(0.18f, 0.95f, 0.18f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 14f);
                        // The end at x ±0.58, y -0.38 continues the tilted tail's outward slope.
                        Cube(head, new Vector3(s * 0.58f, -0.38f, -0.16f), new Vector3(0.14f, 0.22f, 0.14f), accent, false, false, true, "v");
                    }
                    Cube(head, new Vector3(0f, 0.1f, -0.29f), new Vector3(0.50f, 0.30f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 31 is long hair with a bow on top and its own fringe, so it is excluded
                // from baseFringe.
                case 31: // 긴 머리 + 머리 위 리본
                    // The back panel is 0.75 tall at y -0.02, and the side panels are 0.56 tall at
                    // y 0.08.
                    Cube(head, new Vector3(0f, -0.02f, -0.29f), new Vector3(0.60f, 0.75f, 0.10f), hair, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.29f, 0.08f, -0.04f), new Vector3(0.08f, 0.56f, 0.34f), hair, false, false, true, "v");
                    // The bow has a centre block and two wings rolled ∓18° on either side, all in
                    // one fixed hex colour.
                    Cube(head, new Vector3(0f, 0.72f, -0.18f), new Vector3(0.12f, 0.12f, 0.10f), Hex("ff4a6a"), false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.18f, 0.74f, -0.18f), new Vector3(0.26f, 0.20f, 0.06f), Hex("ff4a6a"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * -18f);
                    // This fringe call uses 0.48 and 0.08, slightly larger than the default 0.46
                    // and 0.085 pair's first number and smaller in the second.
                    Fringe(head, hair, accent, 0.48f, 0.08f, 0.53f, 0.255f, false, 7);
                    break;
                // Style 32 puts tall bunches on each side of the crown, each with a long accent
                // tail hanging from it.
                case 32: // 높은 양갈래
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.22f, 0.72f, -0.06f), new Vector3(0.2f, 0.2f, 0.2f), hair, false, false, true, "v");
                        // Each tail is 0.7 tall and rolls by ±6° outward.
                        Cube(head, new Vector3(s * 0.32f, 0.3f, -0.08f), new Vector3(0.1f, 0.7f, 0.1f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 6f);
                    }
                    break;
                // Style 33 builds a twisted column on each side out of five shrinking blocks.
                case 33: // 나선 갈래
                    foreach (float s in new[] { -1f, 1f }) {
                        for (int k = 0; k < 5; k++) {
                            // r shrinks by 0.02 per block, from 0.20 at k = 0 to 0.12 at k = 4, so
                            // each column tapers toward its end.
                            float r = 0.20f - k * 0.02f;
                            // Each block yaws k × 30°, up to 120° at the bottom, which makes the
                            // stack look twisted. y falls from 0.32 to -0.32.
                            Cube(head, new Vector3(s * 0.38f, 0.32f - k * 0.16f, -0.08f), new Vector3(r, 0.15f, r), k % 2 == 0 ? hair : accent, false, false, true, "v")
                                .transform.localRotation = Quaternion.Euler(0f, k * 30f, 0f);
                        }
                    }
                    // The back panel here is 0.34 tall; the small block at y 0.62 uses a fixed hex
                    // colour as an ornament on top.
                    Cube(head, new Vector3(0f, 0.22f, -0.29f), new Vector3(0.56f, 0.34f, 0.08f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0f, 0.62f, 0.10f), new Vector3(0.1f, 0.08f, 0.1f), Hex("ffd34d"), false, false, true, "v");
                    break;
                // Style 34 has a bow in a fixed hex colour and a long segmented tail down the
                // back.
                case 34: // 리본 + 긴 뒷갈래
                    Cube(head, new Vector3(0f, 0.7f, -0.20f), new Vector3(0.16f, 0.12f, 0.14f), Hex("e8433f"), false, false, true, "v");
                    Cube(head, new Vector3(0.08f, 0.6f, -0.28f), new Vector3(0.04f, 0.3f, 0.06f), Hex("e8433f"), false, false, true, "v").transform.localRotation = Quaternion.Euler(20f, 0f, -20f);
                    // Six segments step 0.20 down and 0.05 back, from y 0.62, z -0.36 to y -0.38,
                    // z -0.61. Width shrinks from 0.18 to 0.105, and the pitch deepens from -10°
                    // to -20°.
                    for (int s = 0; s < 6; s++)
                        Cube(head, new Vector3(0f, 0.62f - s * 0.20f, -0.36f - s * 0.05f), new Vector3(0.18f - s * 0.015f, 0.24f, 0.16f), s % 2 == 0 ? hair : accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(-10f - s * 2f, 0f, 0f);
                    break;
                // Style 35 lets one long lock fall on one side with a tilted fringe; that fringe
                // is why 35 is excluded from baseFringe.
                case 35: // 한쪽 긴 옆머리 + 기운 앞머리
                    // The long lock exists only at x -0.29 (0.62 tall, ending near y -0.21), with
                    // an accent tip at y -0.24.
                    Cube(head, new Vector3(-0.29f, 0.10f, 0.04f), new Vector3(0.08f, 0.62f, 0.36f), hair, false, false, true, "v"); // 옆머리
                    Cube(head, new Vector3(-0.29f, -0.24f, 0.08f), new Vector3(0.07f, 0.14f, 0.2f), accent, false, false, true, "v");
                    Cube(head, new Vector3(-0.08f, 0.45f, 0.26f), new Vector3(0.42f, 0.14f, 0.06f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -10f);
                    // Only the opposite side gets a thin panel darkened 35%, keeping the look
                    // asymmetric.
                    Cube(head, new Vector3(0.27f, 0.42f, -0.02f), new Vector3(0.03f, 0.18f, 0.44f), Color.Lerp(hair, Color.black, 0.35f), false, false, true, "v");
                    break;
                // Style 36 lays six bunches back over the top, adds three front strands and two
                // side locks; being 36 or above, it gets no default fringe.
                case 36: // 머리 위 뒤로 눕힌 다발
                    for (int s = 0; s < 6; s++) {
                        // g runs -60 to 60 in steps of 24 degrees, and x follows sin(g) × 0.20.
                        float g = -60f + s * 24f;
                        // Even bunches pitch -72° and odd ones -64°; odd ones also sit 0.04
                        // higher, so the row alternates.
                        Cube(head, new Vector3(Mathf.Sin(g * Mathf.Deg2Rad) * 0.20f, 0.62f + (s % 2) * 0.04f, -0.12f), new Vector3(0.15f, 0.30f, 0.15f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(-72f + (s % 2) * 8f, 0f, -g * 0.6f);
                    }
                    // The three front strands sit at x -0.15, 0 and 0.15, roll (s - 1) × 22° so
                    // they splay out, and pitch -12°.
                    for (int s = 0; s < 3; s++)
                        Cube(head, new Vector3(-0.15f + s * 0.15f, 0.45f, 0.27f), new Vector3(0.11f, 0.18f, 0.06f), s == 1 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-12f, 0f, (s - 1) * 22f);
                    // The side locks at x ±0.30 tilt ±12° outward.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.30f, 0.36f, 0.06f), new Vector3(0.07f, 0.30f, 0.12f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 12f);
                    break;
                // Style 37 drapes seven long bunches down the back, adds four tufts on top, and
                // ends with its own fringe.
                case 37: // 뒤로 늘어진 다발 7개
                    for (int s = 0; s < 7; s++) {
                        // g runs -72 to 72 degrees in steps of 24.
                        float g = -72f + s * 24f;
                        // y peaks at the middle: s = 3 sits at y 0.30, and each step away drops
                        // 0.05, so s = 0 and s = 6 sit at y 0.15. All seven pitch 28° and roll by
                        // g / 2.
                        Cube(head, new Vector3(Mathf.Sin(g * Mathf.Deg2Rad) * 0.22f, 0.30f - Mathf.Abs(s - 3) * 0.05f, -0.34f), new Vector3(0.16f, 0.62f, 0.14f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(28f, 0f, g * 0.5f);
                    }
                    // The four top tufts pitch -55° and roll (s - 1.5) × 14°, so the outer ones
                    // splay ±21°.
                    for (int s = 0; s < 4; s++)
                        Cube(head, new Vector3(-0.18f + s * 0.12f, 0.63f, 0.02f), new Vector3(0.13f, 0.18f, 0.16f), s % 2 == 0 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-55f, 0f, (s - 1.5f) * 14f);
                    // The fringe here uses 0.42 and a final 6, narrower and smaller than the
                    // default 0.46 and 7.
                    Fringe(head, hair, accent, 0.42f, 0.08f, 0.53f, 0.262f, false, 6);
                    break;
                // Style 39 is in longBack, so it draws its own thin hairDark sides in place of the
                // common side panels.
                case 39: // 루프 뭉치
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.27f, 0.36f, -0.02f), new Vector3(0.03f, 0.22f, 0.48f), hairDark, false, false, true, "v");
                    // The six loops form a 3 × 2 grid: k % 3 picks x (-0.15, 0, 0.15) and integer
                    // division k / 3 picks the row at z 0.12 or -0.08. Each loop yaws k × 12°.
                    for (int k = 0; k < 6; k++)
                        Cube(head, new Vector3(-0.15f + (k % 3) * 0.15f, 0.64f, 0.12f - (k / 3) * 0.20f), new Vector3(0.16f, 0.12f, 0.16f), k % 2 == 0 ? hair : accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(-8f, k * 12f, 4f);
                    // A plain front strip at y 0.50 stands in for the default fringe, which style
                    // 39 never gets because it is 36 or above.
                    Cube(head, new Vector3(0.04f, 0.50f, 0.25f), new Vector3(0.36f, 0.10f, 0.06f), hair, false, false, true, "v");
                    break;
                // Style 40 splits the fringe into two angled halves, each with an accent side
                // lock, under a wide accent top slab.
                case 40: // 갈라진 앞머리 + 옆머리
                    // Each half sits at x ±0.14 and rolls ±18°, opening a gap in the middle.
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.14f, 0.44f, 0.26f), new Vector3(0.20f, 0.17f, 0.06f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 18f);
                        Cube(head, new Vector3(s * 0.28f, 0.28f, 0.10f), new Vector3(0.06f, 0.26f, 0.14f), accent, false, false, true, "v");
                    }
                    Cube(head, new Vector3(0f, 0.62f, 0.02f), new Vector3(0.50f, 0.06f, 0.50f), accent, false, false, true, "v");
                    break;
                // Style 41 is a small bun at the back of the crown with a hairDark band under it,
                // plus a short fringe and side locks.
                case 41: // 뒤로 묶은 짧은 번
                    Cube(head, new Vector3(0f, 0.68f, -0.20f), new Vector3(0.20f, 0.18f, 0.20f), hair, false, false, true, "v");
                    // The band is 0.22 wide against the bun's 0.20 and sits at y 0.62, where the
                    // bun's base is.
                    Cube(head, new Vector3(0f, 0.62f, -0.20f), new Vector3(0.22f, 0.04f, 0.22f), hairDark, false, false, true, "v");
                    Cube(head, new Vector3(0.06f, 0.48f, 0.26f), new Vector3(0.30f, 0.08f, 0.05f), hair, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.27f, 0.30f, 0.12f), new Vector3(0.05f, 0.18f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 42 is long straight hair with a thin part line, a tall back, an accent end
                // and long side panels.
                case 42: // 롱 스트레이트
                    // The part line is only 0.012 thick and uses the last-boolean-false variant
                    // like the other fine lines; its colour is darkened 30%, the same amount as
                    // hairDark.
                    Cube(head, new Vector3(0f, 0.6f, 0.2f), new Vector3(0.012f, 0.012f, 0.14f), Color.Lerp(hair, Color.black, 0.3f), false, false, false, "v"); // 가르마
                    // The back is 1.30 tall at y -0.35, spanning about y -1.00 to 0.30; the accent
                    // end at y -0.90 overlaps its lower end.
                    Cube(head, new Vector3(0f, -0.35f, -0.3f), new Vector3(0.60f, 1.30f, 0.1f), hair, false, false, true, "v"); // 등
                    Cube(head, new Vector3(0f, -0.90f, -0.32f), new Vector3(0.46f, 0.30f, 0.08f), accent, false, false, true, "v"); // 끝
                    // Side panels are 0.80 tall at y -0.05, so they reach about y -0.45.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.29f, -0.05f, 0.06f), new Vector3(0.07f, 0.80f, 0.14f), hair, false, false, true, "v"); // 옆머리
                    break;
                // Style 43 rings ten thin strands around the sides and back, caps the crown, and
                // adds a small ornament in a fixed hex colour.
                case 43: // 둘레로 늘어진 가닥 + 정수리
                    for (int s = 0; s < 10; s++) {
                        // a starts at 0.8π (144°) and advances 0.14π (25.2°) per strand, reaching
                        // about 2.06π (371°) at s = 9. This arc covers the sides and back and
                        // leaves the +z side, where the front pieces sit, open.
                        float a = (s / 10f) * Mathf.PI * 1.4f + Mathf.PI * 0.8f;
                        // The strands are 0.66 tall, centred at y 0.10, on a 0.27 circle shifted
                        // back by 0.04. Each leans outward by up to 12°.
                        Cube(head, new Vector3(Mathf.Cos(a) * 0.27f, 0.10f, Mathf.Sin(a) * 0.27f - 0.04f), new Vector3(0.09f, 0.66f, 0.09f), s % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * -12f, 0f, Mathf.Cos(a) * 12f);
                    }
                    // The crown slab at y 0.64 is wider than the common upper cap (0.50 against
                    // 0.44).
                    Cube(head, new Vector3(0f, 0.64f, -0.02f), new Vector3(0.50f, 0.10f, 0.50f), hair, false, false, true, "v"); // 정수리
                    Cube(head, new Vector3(0f, 0.36f, -0.30f), new Vector3(0.16f, 0.06f, 0.06f), Hex("ffd34d"), false, false, true, "v");
                    break;
                // Style 44 is frilled twintails: a fringe, front locks, a bow with a
                // glowing-variant accent, and a six-segment frilled tail on each side.
                case 44: // 양갈래 (프릴)
                    // This fringe uses 0.14 for the second number, the deepest of all the Fringe
                    // calls here, and 0.54 and 0.262 for the next two.
                    Fringe(head, hair, accent, 0.50f, 0.14f, 0.54f, 0.262f, false, 8);
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.25f, 0.32f, 0.19f), new Vector3(0.075f, 0.38f, 0.08f), hair, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.30f, 0.60f, -0.16f), new Vector3(0.10f, 0.16f, 0.16f), Hex("2b2b38"), false, false, true, "v"); // 리본
                        // This accent piece passes true as the first boolean, which the hair
                        // pieces leave false; only a few ornaments (here and in styles 48, 58, 61
                        // and 63) do this.
                        Cube(head, new Vector3(s * 0.36f, 0.60f, -0.16f), new Vector3(0.03f, 0.10f, 0.10f), Hex("ff4a9a"), true, false, true, "v");
                        for (int k = 0; k < 6; k++) { // 프릴 갈래
                            // t = k / 5 runs from 0 to 1 over the six segments and drives the
                            // widening, the drop and the tilt together.
                            float t = k / 5f;
                            // x goes from s × 0.44 to s × 0.60, y from 0.48 down to 0.48 - 5 ×
                            // 0.33 = -1.17, and the width shrinks from 0.22 to 0.16. The roll
                            // grows from ±10° to ±14°.
                            Cube(head, new Vector3(s * (0.44f + t * 0.16f), 0.48f - k * 0.33f, -0.18f - t * 0.06f), new Vector3(0.22f - t * 0.06f, 0.36f, 0.20f - t * 0.05f), k % 2 == 0 ? hair : accent, false, false, true, "v")
                                .transform.localRotation = Quaternion.Euler(-4f, 0f, s * (10f + t * 4f));
                        }
                    }
                    // The back panel is 0.42 tall at y 0.1 and sits behind the tails.
                    Cube(head, new Vector3(0f, 0.1f, -0.29f), new Vector3(0.5f, 0.42f, 0.08f), hair, false, false, true, "v"); // 뒷면
                    break;
                // Style 59 is very long hair with two accent stripes down the back, a row of end
                // tufts, and side and front locks.
                case 59: // 긴 뒷머리 + 끝 가닥
                    Cube(head, new Vector3(0f, 0.6f, 0.2f), new Vector3(0.012f, 0.012f, 0.14f), hairDark, false, false, false, "v"); // 가르마
                    // The long back is 1.60 tall at y -0.5, spanning about y -1.30 to 0.30; the
                    // end tufts at y -1.33 and -1.40 sit at its bottom edge.
                    Cube(head, new Vector3(0f, -0.5f, -0.3f), new Vector3(0.62f, 1.60f, 0.10f), hair, false, false, true, "v"); // 긴 머리
                    // The two stripes sit at z -0.355, just behind the back panel's face, and use
                    // the last-boolean-false variant; they are offset to x -0.12 and 0.14 and
                    // differ in length.
                    Cube(head, new Vector3(-0.12f, -0.40f, -0.355f), new Vector3(0.06f, 1.30f, 0.02f), accent, false, false, false, "v"); // 등쪽 띠
                    Cube(head, new Vector3(0.14f, -0.50f, -0.355f), new Vector3(0.05f, 1.20f, 0.02f), accent, false, false, false, "v");
                    // Five tufts step 0.12 from x -0.24 to 0.24, with odd ones 0.07 lower.
                    for (int s = 0; s < 5; s++) // 끝 가닥
                        Cube(head, new Vector3(-0.24f + s * 0.12f, -1.33f - (s % 2) * 0.07f, -0.30f), new Vector3(0.10f, 0.10f, 0.09f), s % 2 == 0 ? hair : accent, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f }) {
                        // The side panel's height is HeadScale, so changing that constant changes
                        // these locks as well; the same holds for styles 58 and 63.
                        Cube(head, new Vector3(s * 0.29f, 0.0f, 0.04f), new Vector3(0.07f, HeadScale, 0.18f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.20f, 0.33f, 0.262f), new Vector3(0.06f, 0.42f, 0.04f), accent, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.27f, -0.55f, 0.13f), new Vector3(0.07f, 0.50f, 0.10f), hair, false, false, true, "v"); // 앞으로 내린 가닥
                        Cube(head, new Vector3(s * 0.27f, -0.83f, 0.13f), new Vector3(0.045f, 0.08f, 0.07f), accent, false, false, true, "v"); // 끝
                    }
                    break;
                // Style 60 has its own fringe, a long back, curled sides, a long segmented column
                // at the back and a small ornament with two leaves.
                case 60: // 긴 뒷머리 + 옆 곱슬 + 턱수염
                    // The fringe uses 0.5, 0.1 and 0.26 with the usual 7.
                    Fringe(head, hair, accent, 0.5f, 0.1f, 0.53f, 0.26f, false, 7);
                    Cube(head, new Vector3(0f, -0.42f, -0.3f), new Vector3(0.6f, 1.4f, 0.1f), hair, false, false, true, "v"); // 긴 머리
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.29f, 0.02f, 0.04f), new Vector3(0.07f, 0.84f, 0.16f), hair, false, false, true, "v"); // 옆머리
                        // Six curls per side follow t = k / 5: x moves from s × 0.3 to s × 0.1, z
                        // from 0.12 to -0.32, and y drops 0.06.
                        for (int k = 0; k < 6; k++) { // 곱슬
                            float t = k / 5f;
                            // The curls yaw s × 35 × t, reaching ±35° at the last one, and
                            // alternate accent and hairDark rather than hair.
                            Cube(head, new Vector3(s * (0.3f - t * 0.2f), 0.44f - t * 0.06f, 0.12f - t * 0.44f), new Vector3(0.07f, 0.07f, 0.09f), k % 2 == 0 ? accent : hairDark, false, false, true, "v")
                                .transform.localRotation = Quaternion.Euler(0f, s * 35f * t, 0f);
                        }
                    }
                    // Nine segments fall 0.15 each, from y 0.30 to -0.90, at z -0.37, zigzagging
                    // ±0.02 in x.
                    for (int s = 0; s < 9; s++) // 턱수염
                        Cube(head, new Vector3((s % 2 == 0) ? 0.02f : -0.02f, 0.30f - s * 0.15f, -0.37f), new Vector3(0.09f, 0.13f, 0.06f), s % 2 == 0 ? accent : hairDark, false, false, true, "v");
                    // green is used only for the two leaf pieces below, which roll ±30° about z
                    // around a base in a separate fixed hex colour.
                    Color green = Hex("6fbf5a");
                    Cube(head, new Vector3(0, 0.34f, -0.39f), new Vector3(0.16f, 0.05f, 0.03f), Hex("d9b75a"), false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.10f, 0.38f, -0.39f), new Vector3(0.12f, 0.05f, 0.02f), green, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 30f); // 잎
                    break;
                // Style 61 is long hair with a fringe, side panels, an accent hem and a headband
                // with a small gem.
                case 61: // 긴 머리 + 머리띠(보석)
                    // This fringe passes true and 8, like style 11, with a smaller second number
                    // (0.07).
                    Fringe(head, hair, accent, 0.5f, 0.07f, 0.53f, 0.26f, true, 8);
                    Cube(head, new Vector3(0f, -0.5f, -0.3f), new Vector3(0.62f, 1.55f, 0.1f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0f, -1.3f, -0.3f), new Vector3(0.5f, 0.08f, 0.09f), accent, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.29f, -0.1f, 0.05f), new Vector3(0.07f, 1f, 0.18f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.27f, -0.66f, 0.13f), new Vector3(0.06f, 0.36f, 0.08f), accent, false, false, true, "v");
                    }
                    // band is reused for the headband ring and its front plate so both always
                    // match.
                    Color band = Hex("e4e8f0");
                    Cube(head, new Vector3(0f, 0.455f, 0f), new Vector3(0.58f, 0.035f, 0.56f), band, false, false, true, "v"); // 머리띠
                    Cube(head, new Vector3(0f, 0.44f, 0.285f), new Vector3(0.1f, 0.08f, 0.02f), band, false, false, true, "v");
                    // The gem is a 0.055 square rotated 45° about z, which turns it into a
                    // diamond, and uses the first-boolean-true variant like the other ornaments.
                    Cube(head, new Vector3(0f, 0.44f, 0.296f), new Vector3(0.055f, 0.055f, 0.012f), Hex("63c8ff"), true, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 45f); // 보석
                    break;
                // Style 62 has a back panel with an accent hem, side panels, front locks, and a
                // tied bunch with two pieces in a fixed hex colour.
                case 62: // 뒷머리 + 묶음 + 장식
                    Cube(head, new Vector3(0f, -0.25f, -0.3f), new Vector3(0.6f, 1.1f, 0.1f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0f, -0.78f, -0.31f), new Vector3(0.46f, 0.12f, 0.08f), accent, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.29f, 0.05f, 0.03f), new Vector3(0.07f, 0.7f, 0.16f), hair, false, false, true, "v"); // 옆머리
                        // The front locks sit at x ±0.19 and z 0.265 and roll ±6°.
                        Cube(head, new Vector3(s * 0.19f, 0.36f, 0.265f), new Vector3(0.06f, 0.36f, 0.04f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * 6f);
                    }
                    // The tied bunch sits at y 0.5, z -0.36, with a band in front at z -0.3 and a
                    // hanging piece below at y 0.36.
                    Cube(head, new Vector3(0f, 0.5f, -0.36f), new Vector3(0.2f, 0.18f, 0.14f), hair, false, false, true, "v"); // 묶음
                    Cube(head, new Vector3(0f, 0.5f, -0.3f), new Vector3(0.22f, 0.05f, 0.06f), Hex("d9b75a"), false, false, true, "v");
                    Cube(head, new Vector3(0f, 0.36f, -0.4f), new Vector3(0.06f, 0.24f, 0.04f), Hex("d9b75a"), false, false, true, "v");
                    break;
                // Style 63 is long hair with a deep fringe, side panels sized by HeadScale, accent
                // tips and a three-bar silver ornament on one side.
                case 63: // 긴 머리 + 실버 머리 장식
                    // The fringe uses 0.54, 0.12, 0.54, 0.262, true and 9, the largest final
                    // number together with style 58.
                    Fringe(head, hair, accent, 0.54f, 0.12f, 0.54f, 0.262f, true, 9);
                    Cube(head, new Vector3(0f, -0.40f, -0.30f), new Vector3(0.62f, 1.40f, 0.10f), hair, false, false, true, "v"); // 긴 뒷면
                    Color silver = Hex("eef2ff");
                    foreach (float s in new[] { -1f, 1f }) {
                        // These side panels are 0.075 wide and HeadScale tall, centred at y -0.05.
                        Cube(head, new Vector3(s * 0.29f, -0.05f, 0.06f), new Vector3(0.075f, HeadScale, 0.20f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.29f, -0.52f, 0.10f), new Vector3(0.06f, 0.08f, 0.12f), accent, false, false, true, "v"); // 끝 컬러
                    }
                    // 얼굴 우측 머리 장식(실버)
                    Cube(head, new Vector3(0.24f, 0.50f, 0.20f), new Vector3(0.03f, 0.14f, 0.03f), silver, true, false, true, "v");
                    // The two short bars at y 0.565 and 0.435 sit 0.065 above and below the
                    // upright bar at y 0.50 and stick out toward x 0.265, forming the ornament's
                    // crossbars.
                    Cube(head, new Vector3(0.265f, 0.565f, 0.2f), new Vector3(0.05f, 0.03f, 0.03f), silver, true, false, true, "v");
                    Cube(head, new Vector3(0.265f, 0.435f, 0.2f), new Vector3(0.05f, 0.03f, 0.03f), silver, true, false, true, "v");
                    break;
                // Style 64 is long hair with a part line, an accent hem, side panels, long front
                // locks, small tufts along the sides and a bead on each side.
                case 64: // 긴 머리 + 옆 프린지 결
                    Cube(head, new Vector3(0f, 0.6f, 0.2f), new Vector3(0.012f, 0.012f, 0.14f), hairDark, false, false, false, "v"); // 가르마
                    Cube(head, new Vector3(0f, -0.4f, -0.3f), new Vector3(0.62f, 1.4f, 0.10f), hair, false, false, true, "v"); // 긴 머리
                    Cube(head, new Vector3(0f, -1.12f, -0.31f), new Vector3(0.50f, 0.08f, 0.08f), accent, false, false, true, "v");
                    // The local named sky holds a fixed hex colour used only for the two beads.
                    Color sky = Hex("e2b65a");
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.29f, -0.02f, 0.05f), new Vector3(0.07f, 0.84f, 0.18f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.25f, -0.62f, 0.15f), new Vector3(0.08f, 0.60f, 0.08f), hair, false, false, true, "v"); // 갈라진 앞머리
                        // Four tufts per side step 0.12 down from y 0.10 to -0.26 at z -0.14,
                        // alternating accent and hairDark.
                        for (int k = 0; k < 4; k++) // 잔잔한 프린지 결
                            Cube(head, new Vector3(s * 0.31f, 0.10f - k * 0.12f, -0.14f), new Vector3(0.05f, 0.10f, 0.05f), k % 2 == 0 ? accent : hairDark, false, false, true, "v");
                        // The bead at y -0.38 sits just below the lowest tuft.
                        Cube(head, new Vector3(s * 0.31f, -0.38f, -0.14f), new Vector3(0.07f, 0.06f, 0.07f), sky, false, false, true, "v"); // 끝 장식
                    }
                    break;
                // Style 58 is long hair with a fringe, side locks, a wide back, a cross-shaped pin
                // and a chain hanging on one side.
                case 58: // 긴 머리 + 머리핀 + 귀걸이
                    // The fringe uses 0.55 and 9, the widest first number of these calls.
                    Fringe(head, hair, accent, 0.55f, 0.1f, 0.53f, 0.26f, false, 9);
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.285f, 0.12f, 0.12f), new Vector3(0.09f, 0.62f, 0.18f), hair, false, false, true, "v"); // 옆머리
                        // Only the left lock (s < 0) takes the accent colour, so the two front
                        // locks differ on purpose.
                        Cube(head, new Vector3(s * 0.27f, -0.42f, 0.14f), new Vector3(0.1f, 0.62f, 0.12f), s < 0f ? accent : hair, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.26f, -0.75f, 0.14f), new Vector3(0.07f, 0.12f, 0.08f), hair, false, false, true, "v");
                    }
                    // The back panel is 0.66 wide and 0.11 deep, slightly larger than the
                    // 0.60–0.62 by 0.10 backs of the other long styles.
                    Cube(head, new Vector3(0f, -0.45f, -0.3f), new Vector3(0.66f, 1.6f, 0.11f), hair, false, false, true, "v"); // 긴 뒷면
                    // The accent inner layer's height is HeadScale; it sits at z -0.355, just
                    // behind the back panel.
                    Cube(head, new Vector3(0f, -0.2f, -0.355f), new Vector3(0.5f, HeadScale, 0.04f), accent, false, false, true, "v");
                    // Five end tufts step 0.13 from x -0.26 to 0.26, with odd ones 0.06 lower and
                    // in hairDark.
                    for (int k = 0; k < 5; k++) // 끝 가닥
                        Cube(head, new Vector3(-0.26f + k * 0.13f, -1.28f - (k % 2) * 0.06f, -0.3f), new Vector3(0.11f, 0.12f, 0.1f), k % 2 == 0 ? hair : hairDark, false, false, true, "v");
                    // metal is shared by the pin bars and every chain link so they always match.
                    Color metal = Hex("dfe3ea");
                    Cube(head, new Vector3(0.21f, 0.47f, 0.28f), new Vector3(0.03f, 0.16f, 0.02f), metal, true, false, true, "v"); // 십자 핀
                    Cube(head, new Vector3(0.21f, 0.47f, 0.28f), new Vector3(0.16f, 0.03f, 0.02f), metal, true, false, true, "v");
                    Cube(head, new Vector3(0.21f, 0.47f, 0.285f), new Vector3(0.05f, 0.05f, 0.02f), Hex("ff3a4a"), false, false, true, "v");
                    // Four links fall 0.06 each from y 0.2 to 0.02 at x 0.335; the two pieces
                    // below form a small cross at the bottom.
                    for (int k = 0; k < 4; k++) // 귀걸이 사슬
                        Cube(head, new Vector3(0.335f, 0.2f - k * 0.06f, 0.06f), new Vector3(0.025f, 0.035f, 0.025f), metal, false, false, true, "v");
                    Cube(head, new Vector3(0.335f, -0.04f, 0.06f), new Vector3(0.02f, 0.09f, 0.02f), metal, false, false, true, "v");
                    Cube(head, new Vector3(0.335f, -0.02f, 0.06f), new Vector3(0.02f, 0.02f, 0.06f), metal, false, false, true, "v");
                    break;
                // Style 45 has a fringe, side locks, a long back with an accent band at its
                // bottom, and a small ornament on top in a fixed hex colour.
                case 45: // 앞머리 + 긴 단발 + 띠
                    // The fringe uses 0.54, 0.09, true and 8.
                    Fringe(head, hair, accent, 0.54f, 0.09f, 0.53f, 0.26f, true, 8);
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.28f, 0.16f, 0.14f), new Vector3(0.08f, 0.50f, 0.16f), hair, false, false, true, "v"); // 옆머리
                    Cube(head, new Vector3(0f, -0.3f, -0.29f), new Vector3(0.60f, 1.20f, 0.10f), hair, false, false, true, "v"); // 긴 뒷면
                    // The back is 1.20 tall at y -0.3, spanning about y -0.90 to 0.30; the band at
                    // y -0.88 sits on its lower edge.
                    Cube(head, new Vector3(0f, -0.88f, -0.30f), new Vector3(0.60f, 0.06f, 0.09f), accent, false, false, true, "v"); // 띠
                    Cube(head, new Vector3(0.18f, 0.62f, 0.08f), new Vector3(0.12f, 0.06f, 0.12f), Hex("ff6a8a"), false, false, true, "v"); // 머리 장식
                    break;
                // Style 46 is a thick bob: a deep back block, side panels and an angled accent
                // fringe, with no Fringe call.
                case 46: // 두툼한 단발
                    // The back block is 0.26 deep, centred at z -0.20, which makes the back of the
                    // bob bulky.
                    Cube(head, new Vector3(0f, 0.22f, -0.20f), new Vector3(0.62f, 0.44f, 0.26f), hair, false, false, true, "v"); // 뒷면
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.30f, 0.2f, 0.06f), new Vector3(0.08f, 0.44f, 0.30f), hair, false, false, true, "v"); // 옆머리
                    // The fringe strip rolls -8° and is offset to x -0.06.
                    Cube(head, new Vector3(-0.06f, 0.48f, 0.26f), new Vector3(0.46f, 0.09f, 0.06f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -8f); // 앞머리
                    break;
                // Style 47 adds a fringe, a bunch tied on one side with a two-wing bow, a tail
                // falling from that side, and a back panel.
                case 47: // 앞머리 + 한쪽으로 늘어진 갈래 + 리본
                    Fringe(head, hair, accent, 0.48f, 0.08f, 0.53f, 0.26f, false, 7);
                    Cube(head, new Vector3(0.3f, 0.5f, -0.12f), new Vector3(0.14f, 0.14f, 0.14f), accent, false, false, true, "v"); // 묶음
                    // The loop here moves the two bow wings forward and back in z (±0.1) instead
                    // of mirroring them in x, and pitches them ±25°.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(0.36f, 0.62f, -0.12f + s * 0.1f), new Vector3(0.06f, 0.14f, 0.16f), Hex("ff5a7a"), false, false, true, "v").transform.localRotation = Quaternion.Euler(s * 25f, 0f, 0f); // 리본
                    // Four tail segments move out 0.04 and down 0.24 each, from x 0.42, y 0.30 to
                    // x 0.54, y -0.42. Width shrinks from 0.18 to 0.12, and each rolls 8°.
                    for (int k = 0; k < 4; k++) // 오른쪽으로 늘어진 갈래
                        Cube(head, new Vector3(0.42f + k * 0.04f, 0.30f - k * 0.24f, -0.12f), new Vector3(0.18f - k * 0.02f, 0.28f, 0.18f - k * 0.02f), k % 2 == 0 ? hair : accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 8f);
                    // The back panel is 0.40 tall at y 0.12.
                    Cube(head, new Vector3(0f, 0.12f, -0.29f), new Vector3(0.54f, 0.40f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 48 layers horizontal bands across the back and sides, adds a headband with
                // a glowing-variant centrepiece, and adds a slanted fringe.
                case 48: // 층진 가로줄 + 머리띠
                    // Five back bands drop 0.26 each from y 0.30 to -0.74 and narrow from 0.62 to
                    // 0.50. x sways by sin(1.4k) × 0.04.
                    for (int k = 0; k < 5; k++) // 뒷면 가로 층
                        Cube(head, new Vector3(Mathf.Sin(k * 1.4f) * 0.04f, 0.30f - k * 0.26f, -0.30f), new Vector3(0.62f - k * 0.03f, 0.28f, 0.10f), k % 2 == 0 ? hair : accent, false, false, true, "v");
                    foreach (float s in new[] { -1f, 1f }) { // 옆면 층
                        for (int k = 0; k < 4; k++) {
                            // Four side bands per side drop 0.22 each; odd ones stand out 0.03
                            // further.
                            Cube(head, new Vector3(s * (0.30f + (k % 2) * 0.03f), 0.22f - k * 0.22f, -0.02f), new Vector3(0.08f, 0.24f, 0.30f), k % 2 == 0 ? hair : accent, false, false, true, "v");
                        }
                    }
                    Cube(head, new Vector3(0f, 0.62f, 0.12f), new Vector3(0.5f, 0.05f, 0.06f), Hex("ffd34d"), false, false, true, "v"); // 머리띠
                    // The centrepiece uses the first-boolean-true variant, like the ornaments in
                    // styles 44, 58, 61 and 63.
                    Cube(head, new Vector3(0, 0.66f, 0.15f), new Vector3(0.08f, 0.08f, 0.04f), Hex("ff6ad5"), true, false, true, "v"); // 가운데 장식(발광)
                    Cube(head, new Vector3(0.04f, 0.48f, 0.26f), new Vector3(0.44f, 0.085f, 0.05f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 6f); // 앞머리
                    break;
                // Style 50 is a high bun: a top slab, a ring of nine tufts, a central accent
                // block, two front tufts, two side wings, four fringe strands and one accent lock.
                case 50: // 높은 번
                    Cube(head, new Vector3(0f, 0.66f, -0.02f), new Vector3(0.50f, 0.14f, 0.48f), hair, false, false, true, "v");
                    // Nine tufts on a 0.18 circle; y steps up 0.02 with k % 3, so heights cycle
                    // 0.72, 0.74, 0.76.
                    for (int k = 0; k < 9; k++) { // 방사형 뭉치
                        float a = (k / 9f) * Mathf.PI * 2f;
                        // The tilt signs are the reverse of style 0's ring (+sin on x, -cos on z),
                        // so these tufts lean the opposite way.
                        Cube(head, new Vector3(Mathf.Cos(a) * 0.18f, 0.72f + (k % 3) * 0.02f, Mathf.Sin(a) * 0.18f - 0.02f), new Vector3(0.14f, 0.22f, 0.14f), k % 2 == 0 ? hair : accent, false, false, true, "v")
                            .transform.localRotation = Quaternion.Euler(Mathf.Sin(a) * 30f, 0f, -Mathf.Cos(a) * 30f);
                    }
                    Cube(head, new Vector3(0f, 0.78f, -0.04f), new Vector3(0.20f, 0.18f, 0.20f), accent, false, false, true, "v");
                    // Per side, a front tuft at x ±0.08 rolls ∓10° and a wing at x ±0.29 rolls
                    // ∓20°.
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.08f, 0.76f, 0.07f), new Vector3(0.13f, 0.20f, 0.13f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-8f, 0f, -s * 10f);
                        Cube(head, new Vector3(s * 0.29f, 0.5f, -0.04f), new Vector3(0.08f, 0.20f, 0.3f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, -s * 20f);
                    }
                    // The four fringe strands roll -(k - 1.5) × 12°, from 18° to -18°, and pitch
                    // -20°.
                    for (int k = 0; k < 4; k++) // 앞머리 가닥
                        Cube(head, new Vector3(-0.15f + k * 0.10f, 0.60f, 0.20f), new Vector3(0.12f, 0.18f, 0.10f), k % 2 == 0 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-20f, 0f, -(k - 1.5f) * 12f);
                    // One extra accent lock at x 0.06 rolls 10°.
                    Cube(head, new Vector3(0.06f, 0.47f, 0.26f), new Vector3(0.07f, 0.13f, 0.05f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, 10);
                    break;
                // Style 51 is a choppy cut: a top slab, a front block pitched -25°, five top
                // strands, three fringe pieces and a short layered back.
                case 51: // 조각난 앞머리
                    Cube(head, new Vector3(0f, 0.62f, -0.04f), new Vector3(0.50f, 0.10f, 0.50f), hair, false, false, true, "v");
                    Cube(head, new Vector3(0f, 0.58f, 0.20f), new Vector3(0.48f, 0.10f, 0.12f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-25f, 0f, 0f);
                    // The top strands step 0.09 from x -0.18 to 0.18, pitch 15° and yaw -(k - 2) ×
                    // 12°, from 24° to -24°.
                    for (int k = 0; k < 5; k++) // 윗머리 가닥
                        Cube(head, new Vector3(-0.18f + k * 0.09f, 0.63f + (k % 2) * 0.03f, -0.14f), new Vector3(0.13f, 0.13f, 0.40f), k % 2 == 0 ? hair : accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(15f, -(k - 2) * 12f, 0f);
                    // The three fringe pieces roll (k - 1) × -14°; the middle one is accent and
                    // stays straight.
                    for (int k = 0; k < 3; k++)
                        Cube(head, new Vector3(-0.12f + k * 0.13f, 0.45f, 0.26f), new Vector3(0.07f, 0.18f, 0.05f), k == 1 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, (k - 1) * -14f);
                    Cube(head, new Vector3(0f, 0.18f, -0.28f), new Vector3(0.44f, 0.20f, 0.08f), hair, false, false, true, "v");
                    // Under the back slab at y 0.18, three small pieces at y 0.04 pitch -10° and
                    // roll (k - 1) × 15°.
                    for (int k = 0; k < 3; k++)
                        Cube(head, new Vector3(-0.13f + k * 0.13f, 0.04f, -0.29f), new Vector3(0.10f, 0.14f, 0.07f), k == 1 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-10f, 0f, (k - 1) * 15f);
                    break;
                // Style 53 is soft wavy twintails: four fringe strands, front locks, an ornament
                // on each side, and a seven-segment wave per side.
                case 53: // 부드러운 웨이브 양갈래
                    // The fringe strands step 0.12 from x -0.18 to 0.18 and roll (k - 1.5) × 8°.
                    for (int k = 0; k < 4; k++) // 앞머리 가닥
                        Cube(head, new Vector3(-0.18f + k * 0.12f, 0.45f, 0.26f), new Vector3(0.13f, 0.16f, 0.06f), k % 2 == 0 ? hair : accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, (k - 1.5f) * 8f);
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.27f, 0.26f, 0.16f), new Vector3(0.07f, 0.30f, 0.10f), hair, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.31f, 0.46f, -0.08f), new Vector3(0.10f, 0.10f, 0.12f), Hex("d9334f"), false, false, true, "v"); // 머리 장식
                        // Each side's wave has seven segments stepping 0.13 down, from y 0.34 to
                        // -0.44.
                        for (int k = 0; k < 7; k++) { // 웨이브 가닥
                            // t = k / 6 runs from 0 to 1 over the seven segments.
                            float t = k / 6f;
                            // wide narrows from 0.30 at the top to 0.10 at the bottom; it sets
                            // both the x and z size of each segment.
                            float wide = 0.30f - t * 0.20f;
                            // Each segment yaws s × k × 25°, up to ±150°, and x drifts out from s
                            // × 0.44 to s × 0.47.
                            Cube(head, new Vector3(s * (0.44f + t * 0.03f), 0.34f - k * 0.13f, -0.10f), new Vector3(wide, 0.14f, wide), k % 2 == 0 ? hair : accent, false, false, true, "v")
                                .transform.localRotation = Quaternion.Euler(0f, s * k * 25f, 0f);
                        }
                        // The accent tip at y -0.53 sits just below the last segment, at the same
                        // x ±0.47.
                        Cube(head, new Vector3(s * 0.47f, -0.53f, -0.1f), new Vector3(0.06f, 0.08f, 0.06f), accent, false, false, true, "v");
                    }
                    Cube(head, new Vector3(0f, 0.22f, -0.29f), new Vector3(0.50f, 0.36f, 0.08f), hair, false, false, true, "v");
                    break;
                // Style 54 has a fringe, a long back with four accent-and-hair ends, side panels
                // with beaded strips, and a bow at the back, all ornaments in one fixed hex
                // colour.
                case 54: // 앞머리 + 긴 뒷머리 + 옆 장식 + 뒤 리본
                    // The fringe uses 0.50, 0.09, true and 8.
                    Fringe(head, hair, accent, 0.50f, 0.09f, 0.53f, 0.26f, true, 8);
                    Cube(head, new Vector3(0f, -0.25f, -0.30f), new Vector3(0.62f, 1.10f, 0.10f), hair, false, false, true, "v");
                    // Four ends step 0.16 from x -0.24 to 0.24 at y -0.86 and roll (k - 1.5) ×
                    // -10°.
                    for (int k = 0; k < 4; k++) // 등쪽 끝 가닥
                        Cube(head, new Vector3(-0.24f + k * 0.16f, -0.86f, -0.31f), new Vector3(0.16f, 0.18f, 0.08f), k % 2 == 0 ? accent : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, (k - 1.5f) * -10f);
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.30f, 0f, -0.08f), new Vector3(0.08f, 0.7f, 0.32f), hair, false, false, true, "v"); // 옆머리
                        // Four beads per side step 0.08 down from y 0.26; odd ones shift out by
                        // 0.012.
                        for (int k = 0; k < 4; k++) // 얼굴 옆 세로 장식
                            Cube(head, new Vector3(s * (0.315f + (k % 2) * 0.012f), 0.26f - k * 0.08f, 0.17f), new Vector3(0.06f, 0.08f, 0.06f), k % 2 == 0 ? hair : accent, false, false, true, "v");
                        Cube(head, new Vector3(s * 0.315f, -0.07f, 0.17f), new Vector3(0.07f, 0.035f, 0.07f), Hex("d9334f"), false, false, true, "v"); // 장식 끝
                    }
                    Cube(head, new Vector3(0f, 0.46f, -0.36f), new Vector3(0.1f, 0.1f, 0.06f), Hex("d9334f"), false, false, true, "v"); // 뒤 리본 가운데
                    // The wings at x ±0.12 roll ∓15° around the centre block.
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.12f, 0.47f, -0.37f), new Vector3(0.16f, 0.12f, 0.04f), Hex("d9334f"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * -15f); // 리본 날개
                    break;
                // Style 55 has a fringe, a deep upper back block, side panels with accent bottom
                // lines, and a thin accent slab on the crown.
                case 55: // 앞머리 + 두툼한 윗머리 + 옆머리
                    // The fringe uses 0.54, 0.09, true and 8, the same as style 45.
                    Fringe(head, hair, accent, 0.54f, 0.09f, 0.53f, 0.26f, true, 8);
                    Cube(head, new Vector3(0f, 0.2f, -0.22f), new Vector3(0.62f, 0.46f, 0.22f), hair, false, false, true, "v"); // 윗머리
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.30f, 0.24f, 0.07f), new Vector3(0.08f, 0.44f, 0.34f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.30f, 0.02f, 0.10f), new Vector3(0.09f, 0.04f, 0.28f), accent, false, false, true, "v"); // 끝 라인
                    }
                    // The crown slab is only 0.02 thick at y 0.628, sitting on the common upper
                    // cap, whose top is at y 0.625.
                    Cube(head, new Vector3(0f, 0.628f, 0.04f), new Vector3(0.36f, 0.02f, 0.36f), accent, false, false, true, "v"); // 정수리
                    break;
                // Style 56 is a centre-parted curtain cut; dp is the hair colour moved 8% toward
                // white, a gentler highlight than the 13% accent.
                case 56: // 가르마 + 긴 커튼
                    // dp is computed inside the case block and used in place of accent for every
                    // highlight in this style.
                    Color dp = Color.Lerp(hair, Color.white, 0.08f); // 밝은 틴트
                    Cube(head, new Vector3(0f, 0.585f, 0.19f), new Vector3(0.50f, 0.10f, 0.14f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-22f, 0f, 0f); // 상단 가르마
                    // Five long strands step 0.10 across the crown. y dips 0.015 per step away
                    // from the middle, so k = 2 is highest at 0.635. Each rolls (k - 2) × -3°.
                    for (int k = 0; k < 5; k++) // 정수리 가닥
                        Cube(head, new Vector3(-0.20f + k * 0.10f, 0.635f - Mathf.Abs(k - 2) * 0.015f, -0.04f), new Vector3(0.11f, 0.06f, 0.54f), k % 2 == 0 ? hair : dp, false, false, true, "v").transform.localRotation = Quaternion.Euler(8f, 0f, (k - 2) * -3f);
                    Cube(head, new Vector3(0f, 0.36f, -0.315f), new Vector3(0.58f, 0.46f, 0.08f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(8f, 0f, 0f); // 뒤 볼륨
                    // Three back pieces step 0.18 apart; the middle one sits 0.03 lower and uses
                    // hair, while the outer two use dp.
                    for (int k = 0; k < 3; k++)
                        Cube(head, new Vector3(-0.18f + k * 0.18f, 0.16f - (k % 2) * 0.03f, -0.34f), new Vector3(0.20f, 0.22f, 0.06f), k % 2 == 0 ? dp : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(12f, 0f, (k - 1) * -5f);
                    // Each side gets a hair panel pitched -10° and a narrower dp panel behind it
                    // pitched -25°.
                    foreach (float s in new[] { -1f, 1f }) { // 옆머리
                        Cube(head, new Vector3(s * 0.29f, 0.42f, -0.06f), new Vector3(0.06f, 0.24f, 0.42f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-10f, 0f, 0f);
                        Cube(head, new Vector3(s * 0.30f, 0.36f, -0.2f), new Vector3(0.05f, 0.22f, 0.2f), dp, false, false, true, "v").transform.localRotation = Quaternion.Euler(-25f, 0f, 0f);
                    }
                    break;
                // Style 57 is a layered top over a back panel. mp is the same 8% lighter tint as
                // style 56's dp and is also passed to Fringe as its accent.
                case 57: // 층진 윗머리 + 뒷머리
                    // mp stands in for accent through the whole case, including the Fringe call at
                    // its end.
                    Color mp = Color.Lerp(hair, Color.white, 0.08f);
                    Cube(head, new Vector3(0f, 0.625f, 0f), new Vector3(0.54f, 0.07f, 0.50f), hair, false, false, true, "v"); // 정수리
                    // Four thin top layers step 0.12 from x -0.18 to 0.18, pitch -6° and roll (k -
                    // 1.5) × 4°.
                    for (int k = 0; k < 4; k++) // 상단 층
                        Cube(head, new Vector3(-0.18f + k * 0.12f, 0.64f, 0.04f), new Vector3(0.13f, 0.04f, 0.40f), k % 2 == 0 ? mp : hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(-6f, 0f, (k - 1.5f) * 4f);
                    foreach (float s in new[] { -1f, 1f }) {
                        Cube(head, new Vector3(s * 0.295f, 0.36f, 0f), new Vector3(0.07f, 0.34f, 0.46f), hair, false, false, true, "v"); // 옆머리
                        Cube(head, new Vector3(s * 0.30f, 0.22f, 0.08f), new Vector3(0.06f, 0.14f, 0.20f), mp, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, s * -6f);
                    }
                    // The back panel is 0.56 tall, pitched 6°; the mp layer under it is pitched
                    // 10°, and two hair pieces at x ±0.20 are rolled ±6°.
                    Cube(head, new Vector3(0, 0.30f, -0.315f), new Vector3(0.60f, 0.56f, 0.09f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(6f, 0f, 0f); // 뒷면
                    Cube(head, new Vector3(0, -0.02f, -0.34f), new Vector3(0.50f, 0.30f, 0.07f), mp, false, false, true, "v").transform.localRotation = Quaternion.Euler(10f, 0f, 0f);
                    foreach (float s in new[] { -1f, 1f })
                        Cube(head, new Vector3(s * 0.20f, -0.06f, -0.33f), new Vector3(0.16f, 0.30f, 0.07f), hair, false, false, true, "v").transform.localRotation = Quaternion.Euler(10f, 0f, s * 6f);
                    // The fringe uses 0.44, 0.11, 0.54, 0.262 with mp as the accent and 6.
                    Fringe(head, hair, mp, 0.44f, 0.11f, 0.54f, 0.262f, false, 6);
                    break;
                // default runs for every remapped style with no case of its own: 49, any of 65 and
                // up whose BuildPrimHair call returned false, and any other unmatched value, such
                // as 13 or 38 if ShownHair returns them.
                default:
                    // Style 49 has no case label and is handled here instead: a back panel, a bow
                    // in a fixed hex colour, two side strands and a slanted accent fringe.
                    if (style == 49)
                    {
                        // The back panel is 1.0 tall at y -0.20, spanning about y -0.70 to 0.30.
                        Cube(head, new Vector3(0, -0.20f, -0.3f), new Vector3(0.6f, 1.0f, 0.10f), hair, false, false, true, "v"); // 뒷머리
                        Cube(head, new Vector3(0, 0.50f, -0.36f), new Vector3(0.20f, 0.12f, 0.08f), Hex("ffffff"), false, false, true, "v"); // 리본 가운데
                        foreach (float s in new[] { -1f, 1f })
                            Cube(head, new Vector3(s * 0.14f, 0.52f, -0.37f), new Vector3(0.16f, 0.12f, 0.04f), Hex("ffffff"), false, false, true, "v").transform.localRotation = Quaternion.Euler(0, 0, s * -15f); // 리본 날개
                        // Both side strands are 0.66 tall at x ±0.29, placed slightly forward (z
                        // 0.04).
                        foreach (float s in new[] { -1f, 1f }) Cube(head, new Vector3(s * 0.29f, 0.04f, 0.04f), new Vector3(0.07f, 0.66f, 0.20f), hair, false, false, true, "v"); // 얼굴 옆 2갈래 스트랜드
                        Cube(head, new Vector3(0.05f, 0.48f, 0.26f), new Vector3(0.44f, 0.085f, 0.05f), accent, false, false, true, "v").transform.localRotation = Quaternion.Euler(0f, 0f, 8f); // 앞머리
                    } else {
                        // 기본: 머리 위 곱슬 고리 + 중앙 덮개
                        for (int k = 0; k < 14; k++) {
						  // Fourteen blocks on a ring; a steps by 2π/14, about 25.7°.
						  float a = (k / 14f) * Mathf.PI * 2f;
						  // The radius alternates 0.28 and 0.2, so the ring zigzags in and out;
						  // this is the curl look of the fallback hair.
						  float r2 = (k % 2 == 0) ? 0.28f : 0.2f;
						  // y cycles 0.56, 0.62, 0.68 with k % 3. Colour is accent when k % 3 ==
						  // 0, which is k = 0, 3, 6, 9 and 12, so five of the fourteen are accent.
						  Cube(head, new Vector3(Mathf.Cos(a) * r2, 0.56f + (k % 3) * 0.06f, Mathf.Sin(a) * r2 - 0.04f), Vector3.one * 0.2f, k % 3 == 0 ? accent : hair, false, false, true, "v");
						}
                        // The 0.4 by 0.4 slab at y 0.7 covers the middle of the ring.
                        Cube(head, new Vector3(0, 0.7f, -0.04f), new Vector3(0.4f, 0.16f, 0.4f), hair, false, false, true, "v"); // 중앙 덮개
                    }

                    // Every case, including default, ends with break, so all branches that reach
                    // here continue to the fem check below.
                    break;
            }
            // Only remapped styles 0, 3 and 4 get the extra strands, and only when fem is true.
            // The early returns for 52 and 16, and a successful BuildPrimHair, skip this check.
            if (fem && (style == 0 || style == 4 || style == 3)) { // 여성 옆머리 두 가닥
                // The two strands are 0.3 tall at x ±0.28, set forward at z 0.1, in front of the
                // common side panels at z -0.02.
                Cube(head, new Vector3(-0.28f, 0.16f, 0.1f), new Vector3(0.07f, 0.3f, 0.1f), hair, false, false, true, "v");
                Cube(head, new Vector3(0.28f, 0.16f, 0.1f), new Vector3(0.07f, 0.3f, 0.1f), hair, false, false, true, "v");
            }
        }
    }
}
