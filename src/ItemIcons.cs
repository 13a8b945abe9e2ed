/*
 * Builds and caches the small pixel-art textures used for items, and draws inventory slots around
 * them. Get turns an Item into a texture. It first hands off to a 3D preview, a forged-design
 * renderer or the rune look when one of those applies. Otherwise it picks a 16x16 character
 * pattern by item type and stance id or head style, derives four base colours from rarity, tints,
 * boss and set rules, and paints the pattern through Draw. Draw and Forged both end in Finish,
 * which adds a dark one-pixel outline and uploads a point-filtered texture. Finished icons go into
 * one shared dictionary keyed by strings built from the inputs that shape the look, and Slot
 * layers animated rarity backgrounds, frames, the icon and badges into a GUI rect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvaNex
{
    // 16x16 art patterns, outlined by Finish: b base, h highlight, d dark,
    // g gold, e gem, w wood, k dark wood, l light wood, p parchment,
    // y gold shadow, r bright gem, c gem highlight.
    public static class ItemIcons
    {
        /// <summary>
        /// Shared by Get, MaterialOld and Forged, whose keys start with "i", "m" and "f" so their
        /// entries can't collide. Nothing is ever removed, so one texture stays alive per distinct
        /// key for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Each weapon table holds three patterns indexed by the tier Get computes: 0 for Common, 1
        /// for rarities up to Rare, 2 above that. Get picks this table for stance ids 5 and 26,
        /// with a brown tint on b and a blue tint on e.
        /// </summary>
        static readonly string[][] StaffIcons = new string[][]
        {
            new string[]{"............r...","..........wrcew.","..........werew.","..........keeek.","...........kek..","..........gyyg..",
                "..........lw....",".........lw.....","........lw......",".......lw.......","......lw........",".....lw.........","....lw..........","...lw...........","..gy............","................"},
            new string[]{"............r...","...........rcw..",".........wrccew.",".........werreek",".........keeeek.","..........kwek..",
                ".........gyyyg..","..........lw....",".........gw.....","........lwg.....",".......lw.......","......gwk.......",".....lw.........","....lwg.........","...gy...........","..yg............"},
            new string[]{"...........r....","..........rcr.g.","........gwrccewg","........wercreew","........kerrceek",".........keeeek.",
                "..........kwek..","........gyyeyyg.","..........lwr...",".........gwk....","........lwr.....",".......rwg......","......lwk.......",".....gwr........","...gylw.........","..eyg..........."},
        };

        /// <summary>
        /// Tier-indexed patterns that Get uses for stance id 14, together with green tints on b and
        /// e and a replaced wood colour w.
        /// </summary>
        static readonly string[][] HealStaffIcons = new string[][]
        {
            new string[]{"............c...","...........rce.k","..........rccewk","..........rcewk.","..........rcwke.","..........rwkee.",
                "..........wkee..",".........wk.ek..","..........lwk...",".........lw.....","........lw......",".......lw.......","......lw........",".....lw.........","....lw..........","...kw..........."},
            new string[]{"............c...","...........rcw.k","..........rcwkwk","..........rwkewk","..........rcewk.","..........rcwke.",
                "..........rwkee.","..........wkee..",".........wk.ek..","..........lwg...","........blwy....","........bbk.....",".......lw.......","......lw........",".....lw.........","...gy..........."},
            new string[]{"............c...","...........rcc.k","..........rccwkw","..........rcwkek","..........rwkcce","..........rcceew",
                "..........rccwke","..........rcwkee","..........rwkee.","..........wkee..",".........wkgek..","........bblwy...",
                "........bbk.bb..",".......lwk.bb...","......lw........","...eyl.........."},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance ids 2 and 27, both with the same purple tints on b
        /// and e.
        /// </summary>
        static readonly string[][] BookIcons = new string[][]
        {
            new string[]{"................","..dbbbbbbbbbbb..","..dbhhhhhhhhhbp.","..dbhbbbbbbbhbp.","..dbhbbeeebbhbp.", "..dbhbebbbebhbp.",
                "..dbhebbbbbehbp.","..dbhebbrbbehbp.","..dbhebbbbbehbp.","..dbhbebbbebhbp.","..dbhbbeeebbhbp.","..dbhbbbbbbbhbp.",
                "..dbhhhhhhhhhbp.","..dbbbbbbbbbbbp.","...pppppppppppp.","..dddddddddddd.."},
            new string[]{"................","..dggbbbbbbbggb.","..dgbhhhhhhhbgp.","..dbhbbbebbbhbp.","..dbhbbeeebbhbp.", "..dyhbebrbebhbp.",
                "..dbhebbrbbehbgg","..dbherrcrrehbgy","..dbhebbrbbehbgg","..dyhbebrbebhbp.","..dbhbbeeebbhbp.","..dbhbbbebbbhbp.",
                "..dgbhhhhhhhbgp.","..dggbbbbbbbggp.","...pppppppppppp.","..dddddddddddd.."},
            new string[]{"................","..dggybbbbbyggb.","..dgbhhhhhhhbgp.","..dbhbbbrbbbhbp.","..dyhbbeeebbhbp.", "..dbhbebrbebhbp.",
                "..dyhebrbrbehbgg","..dbrebbcbberbge","..dyhebrbrbehbgg","..dbhbebrbebhbp.","..dyhbbeeebbhbp.","..dbhbbbrbbbhbp.",
                "..dgbhhhhhhhbgp.","..dggybbbbbyggp.","...pppppppppppp.","..dddddddddddd.."},
        };

        /// <summary>
        /// Tier-indexed patterns for stance id 11. Get still selects one here, but items with that
        /// stance are painted by TwinBladeLook instead of Draw.
        /// </summary>
        static readonly string[][] DaggersIcons = new string[][]
        {
            new string[]{"..h..........h..","..hh........hh..","..hbb......bbh..","...hbb....bbh...","....hbb..bbh....", ".....hbbbbh.....",
                "......hbbh......",".....gbhbbg.....","......g..g......",".....w.gg.w.....","....w......w....","...w........w...","..g..........g..",
                "................","................","................"},
            new string[]{"..h..........h..","..hh........hh..","..hdb......bdh..","...hdb....bdh...","....hdb..bdh....", ".....hdbbdh.....",
                "......hdbh......","....ggbhbbgg....","......y..y......",".....w.gg.w.....","....k..gg..k....","...w........w...",
                ".yg..........gy.",".gy..........yg.","................","................"},
            new string[]{"..h..........h..","..hh........hh..","..hdb......bdh..","...hrb....brh...","....hdb..bdh....", ".....hrbbrh.....",
                "....e.hdbh.e....","....ggbhbbgg....","......y..y......",".....w.gg.w.....","....k..eg..k....","...w........w...",
                ".yg..........gy.",".ey..........ye.","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns for every stance id that the weapon switch in Get doesn't list,
        /// drawn with b blended 40% toward a pale steel tint.
        /// </summary>
        static readonly string[][] KatanaIcons = new string[][]
        {
            new string[]{"...............h","..............hb",".............hb.","............hb..","...........hb...","..........hb....",
                ".........hb.....","........hb......",".......hb.......","..d...hb........","...d.hb.........","....dbd.........",
                "...kw.d.........","..wk............",".kw.............","d..............."},
            new string[]{"...............h","..............hb",".............hb.","............hb..","...........hb...","..........hb....",
                ".........hb.....","........hb......",".......hb.......","..g...hb........","...g.hb.........","....ygy.........",
                "...kw.g.........","..gk............",".kw.............","g..............."},
            new string[]{"...............c","..............hb",".............rb.","............hb..","...........rb...","..........hb....",
                ".........rb.....","........hb......",".......rb.......","..g...hb........","...g.hb.........","....egy.........",
                "...kw.g.........","..gk............",".kw.............","ey.............."},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 20.
        /// </summary>
        static readonly string[][] SwordIcons = new string[][]
        {
            new string[]{"...............h","..............hb",".............hbd","............hbd.","...........hbd..","..........hbd...",
                ".........hbd....","........hbd.....",".......hbd......","...d..hbd.......","....dhbd........",".....d..........",
                "...kw.d.........","..kw...d........","dkw.............","db.............."},
            new string[]{"...............h","..............hb",".............hbd","............hdb.","...........hdb..","..........hdb...",
                ".........hdb....","........hdb.....",".......hdb......","...g..hbd.......","....yhbd........",".....g..........",
                "...kw.y.........","..kw...g........","ykw.............","gg.............."},
            new string[]{"...............c","..............hb",".............hbd","............hdb.","...........hrb..","..........hdb...",
                ".........hrb....","........hdb.....",".......hrb......","...y..hbd.......","....yhbd........",".....e..........",
                "...kw.y.........","..kw...y........","ykw.............","ge.............."},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 19, with the same tint as stance 20.
        /// </summary>
        static readonly string[][] ShortSwordIcons = new string[][]
        {
            new string[]{"................","................","............h...","...........hb...","..........hbd...",".........hbd....",
                "........hbd.....",".......hbd......","...d..hbd.......","....dhbd........",".....d..........","...kw.d.........",
                "..kw...d........",".kw.............","db..............","................"},
            new string[]{"................","................","............h...","...........hb...","..........hdb...",".........hdb....",
                "........hdb.....",".......hdb......","...g..hdb.......","....yhbd........",".....g..........","...kw.y.........",
                "..kw...g........",".kw.............","gy..............","................"},
            new string[]{"................","................","............c...","...........hb...","..........hdb...",".........hrb....",
                "........hdb.....",".......hrb......","...y..hdb.......","....yhbd........",".....e..........","...kw.y.........",
                "..kw...y........",".kw.............","ey..............","................"},
        };

        /// <summary>
        /// Tier-indexed patterns shared by stance ids 8 and 21, which also share one tint, so those
        /// two ids draw identical icons.
        /// </summary>
        static readonly string[][] GreatswordIcons = new string[][]
        {
            new string[]{".......hb.......","......hbbd......",".....hhbbdd.....",".....hbddbd.....",".....hbddbd.....",".....hbddbd.....",
                ".....hbddbd.....",".....hbddbd.....",".....hbbbbd.....",".....hdbbdd.....","....dddbbddd....",".....d.kw.d.....",
                ".......wk.......",".......kw.......",".......wk.......","......dbbd......"},
            new string[]{".......hb.......","......hbbd......",".....hhbbdd.....",".....hbddbd.....",".....hbddbd.....",".....hbddbd.....",
                ".....hbddbd.....",".....hbddbd.....",".....hbbbbd.....",".....hgbbgd.....","....gggyyggg....",".....y.kw.y.....",
                ".......wk.......",".......kw.......",".......wk.......","......gyyg......"},
            new string[]{".......cb.......","......hbbd......",".....hhbbdd.....",".....hbrdbd.....",".....hbdrbd.....",".....hbrdbd.....",
                ".....hbdrbd.....",".....hbrdbd.....",".....hbbbbd.....",".....hgbbgd.....","....yggeeggy....",".....y.kw.y.....",
                ".......wk.......",".......kw.......",".......wk.......","......geeg......"},
        };

        /// <summary>
        /// Tier-indexed patterns for stance ids 1 and 25. Neither case tints b, so these icons keep
        /// the plain rarity metal.
        /// </summary>
        static readonly string[][] HammerIcons = new string[][]
        {
            new string[]{"................","...dbbbbbbbbbd..","...dhhhhhhhhhd..","...dhbbbbbbbbd..","...dbbbbbbbbbd..",
                "...ddddddddddd..","........dw......","........ww......",".......ww.......",".......ww.......","......ww........","......kk........",
                ".....kk.........",".....ww.........","....dd..........","................"},
            new string[]{"................","...bbbgbbbgbbb..","...hhhghhhghhh..","...dhbybbbybbd..","...dbbybbbybbd..",
                "...ddddddddddd..","........gw......","........ww......",".......ww.......",".......ww.......","......ww........",
                "......kk........",".....kk.........",".....ww.........","....gy..........","................"},
            new string[]{"........g.......","...bbbgbbbgbbb..","...hhhghhhghhh..","...ehbyrerybbe..",
                "...dbbybbbybbd..","...dddddyddddd..","........gw......","........ww......",".......ww.......",".......ww.......",
                "......ww........","......kk........",".....kk.........",".....ww.........","....ey..........","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 3. The 'p' pixels use the fixed parchment
        /// colour from Draw whatever the item's colours are.
        /// </summary>
        static readonly string[][] BowIcons = new string[][]
        {
            new string[]{"...............p","...hhhhhbb...dp.","..k.ddddddbb.ld.","...p......dkk...","....p......lkb..",
                ".....p....l.db..","......p..l...db.",".......pl....db.",".......lp....db.","......l..p...db.",
                ".....l....p..db.","...hl......p.db.","...hh.......p.b.",".............k..","................","................"},
            new string[]{"...............p","..yhhhhhbb...dp.","..g.ddydddbb.ld.","...p......dgy...","....p......lgb..",
                ".....p....l.db..","......p..l...db.",".......pl....db.",".......lp....db.","......l..p...yb.",
                ".....l....p..db.","...hl......p.db.","...hh.......p.b.",".............gy.","................","................"},
            new string[]{"...............c","..yhhhhhbb...dr.","..g.drydrdbb.ld.","...p......dge...","....p......lgb..",
                ".....p....l.db..","......p..l...db.",".......pl....rb.",".......lp....db.","......l..p...yb.",
                ".....l....p..rb.","...el......p.db.","...re.......p.b.",".............gy.","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 4.
        /// </summary>
        static readonly string[][] PistolIcons = new string[][]
        {
            new string[]{"................","................","...dd...........","..dbbbbbbbbbbbd.","..dhhhhhhhhhhhd.",
                "..ddbbbbbbbbbbd.","...kwwdbd.......","...kwwd.d.......","..kwwwddd.......","..kwww..........",
                ".kwww...........",".kwww...........",".ddd............","................","................","................"},
            new string[]{"................","................","...yy...........","..dbbbgbbbbbbbg.","..dhhhghhhhhhhg.",
                "..ddbbybbbbbbby.","...kwwdbd.......","...kwwd.d.......","..kwwwddd.......","..kgww..........",
                ".kwww...........",".kwww...........",".ggy............","................","................","................"},
            new string[]{"................","................","...yg...........","..dbbbgbbbbbbbg.","..dhhhghhrhrhhge",
                "..ddbbybgggggby.","...kwwdbd.......","...kwwd.d.......","..kwwwddd.......","..keww..........",
                ".kwww...........",".kwww...........",".gey............","................","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns for stance ids 22, 23 and 41. Id 41 gets its own blue tints and a
        /// very dark w, so its wood-coded pixels render almost black.
        /// </summary>
        static readonly string[][] SpearIcons = new string[][]
        {
            new string[]{"...............h","..............hb",".............hbd","............hbd.","...........hbd..",
                "...........dd...","..........dd....",".........kw.....","........kw......",".......kw.......",
                "......kw........",".....kk.........","....kw..........","...kk...........","..kw............",".dd............."},
            new string[]{"...............h","..............hb",".............hdb","............hdb.","...........hdb..",
                "...........gy...","..........yg....",".........kw.....","........kg......",".......kw.......",
                "......kw........",".....kk.........","....kw..........","...kk...........","..kw............",".gy............."},
            new string[]{"...............c","..............hb",".............hrb","............hdb.","...........hrb..",
                "...........ey...","..........gg....",".........kw.....","........kg......",".......ke.......",
                "......kw........",".....kk.........","....kw..........","...kk...........","..kw............",".ey............."},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 6.
        /// </summary>
        static readonly string[][] FistIcons = new string[][]
        {
            new string[]{"................","....hbhbhbhb....","....bdbdbdbd....","....hbhbhbhb....","...dbbbbbbbbd...",
                "...bhhhhhhhhb...","..dbbbbbbbbbb...","..dhbbbbbbbbb...","...dbbbbbbbbd...","....dbbbbbbd....",
                "....kwwwwwwk....","....kwkwkwkw....","....kwwwwwwk....","...dddddddddd...","................","................"},
            new string[]{"................","....hbhbhbhb....","....bdbdbdbd....","....hbhbhbhb....","...dbbbbbbbbd...",
                "...yggggggggy...","..dbbbbbbbbbb...","..dhbbbbbbbbb...","...dbybbbbybd...","....dbbbbbbd....",
                "....kwwwwwwk....","....kwkwkwkw....","....kwwwwwwk....","...gggggggggg...","................","................"},
            new string[]{"................","....hbhbhbhb....","....bdbdbdbd....","....hbhbhbhb....","...dbbbbbbbbd...",
                "...ygrgrgrgry...","..dbbbbbbbbbb...","..dhbbbeebbbb...","...dbybrrbybd...","....dbbbbbbd....",
                "....kwwwwwwk....","....kwkwkwkw....","....kwwwwwwk....","...ygggeegggy...","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 7.
        /// </summary>
        static readonly string[][] KatarIcons = new string[][]
        {
            new string[]{".......hh.......","......hbbd......","......hbbd......",".....hbbbbd.....",".....hbbbbd.....",
                "....hbbbbbbd....","....hbbbbbbd....","....hbbbbbbd....","....hbbbbbbd....","...hbbbbbbbbd...",
                "..dddddddddddd..","..dd........dd..","..dd.kkkkkk.dd..","..dd........dd..","..dd.kkkkkk.dd..",
                "..d..........d.."},
            new string[]{".......hh.......","......hbhd......","......hbhd......",".....hbdhdd.....",".....hbdhbd.....",
                "....hbbdhdbd....","....hbbdhdbd....","....hbbdhdbd....","....hbydhdyd....","...hbbbdhdbbd...",
                "..yggggggggggy..","..gd...yy...dg..","..dd.kkggkk.dd..","..gd........dg..","..dd.kkggkk.dd..",
                ".yg..........gy."},
            new string[]{".......cc.......","......hrhd......","......hbhd......",".....hbrhrd.....",".....hbdhbd.....",
                "....hbbrhrbd....","....hgbdhdgd....","....hbbrhrbd....","....hgydhdyg....","...hbbbdhdbbd...",
                "..yggggeeggggy..","..gd...ee...dg..","..dd.kkggkk.dd..","..gd........dg..","..dd.kkggkk.dd..",
                "ygy..........ygy"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 9.
        /// </summary>
        static readonly string[][] CrossbowIcons = new string[][]
        {
            new string[]{"................",".......hh.......",".......ll.......",".....bbllbb.....","...bbb.ll.bbb...","..dp...ll...pd..",
                "....p..ll..p....",".....p.ww.p.....","......dwwd......",".......ww.......",".......wwd......",".......ww.......",
                "......kwwk......","......kwwk......","......kkkk......","................"},
            new string[]{"................",".......hh.......",".......ll.......",".....byllyb.....","...bbb.ll.bbb...","..gp...ll...pg..",
                "....p..ll..p....",".....p.ww.p.....","......ywwy......",".......gg.......",".......wwd......",".......ww.......",
                "......kwwk......","......kwwk......","......gggg......","................"},
            new string[]{".......rr.......",".......ec.......",".......ll.......",".....byllyb.....","...brb.ll.brb...","..gp...ll...pg..",
                "....p..ll..p....",".....p.ww.p.....","......ywwy......",".......gg.......",".......wwd......",".......ww.......",
                "......keek......","......kwwk......","......gggg......","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 10.
        /// </summary>
        static readonly string[][] ArcaneIcons = new string[][]
        {
            new string[]{"................",".ddddddp........",".dbbbbdp.....h..",".dbhhbdp....hb..",".dbhhbdp...hbd..",".dbbbbdp..hbd...",
                ".ddddddp.hbd....","..ppppp.hbd.....",".......hbd......","...d..hbd.......","....dhbd........",".....d..........",
                "...kw.d.........","..kw...d........",".dk.............","................"},
            new string[]{"................",".gddddgp........",".dbbbbdp.....h..",".dbhhbyp....hb..",".dbhhbyp...hbd..",".dbbbbdp..hbd...",
                ".gddddgp.hbd....","..ppppp.hbd.....",".......hbd......","...g..hbd.......","....yhbd........",".....g..........",
                "...kw.y.........","..kw...g........",".gk.............","................"},
            new string[]{"...............c",".gddddgp......r.",".dbbbbdp.....h..",".dberbyp....hb..",".dbrebyp...hrd..",
                ".dbbbbdp..hbd...",".gddddgp.hrd....","..ppppp.hbd.....",".......hrd......","...g..hbd.......",
                "....yhbd........",".....e..........","...kw.y.........","..kw...g........",".ek.............","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 12.
        /// </summary>
        static readonly string[][] MaceIcons = new string[][]
        {
            new string[]{"..........hd....",".........hbbd...","........hbbbbd..",".......hhbhbbdd.","........dbbbbd..",
                ".........dbbd...","..........dd....",".........dd.....","........ww......",".......ww.......","......ww........",
                ".....kk.........","....kk..........","...ww...........","..dd............","................"},
            new string[]{"..........gd....",".........hbbd...","........hbbbbd..",".......ghbhbbdg.","........dybbyd..",
                ".........dbbd...","..........gd....",".........gy.....","........ww......",".......ww.......","......ww........",
                ".....kk.........","....kk..........","...ww...........","..gy............","................"},
            new string[]{"..........eg....",".........hbbd...","........hbrbbd..",".......yhberbdy.","........dyrbyd..",
                ".........dbbd...","..........gd....",".........gy.....","........ww......",".......ww.......","......ww........",
                ".....kk.........","....kk..........","...ww...........","..ey............","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 13.
        /// </summary>
        static readonly string[][] TwinShieldIcons = new string[][]
        {
            new string[]{"................",".ddddddd........",".dbbbbbd........",".dbhbbbd........",".dbhbbdddddddd..",".dbhbbdbbbbbbd..",
                ".dbbbbdbhbbbbd..",".dbbbbdbhbbbbd..",".dbbbbdbbhhbbd..",".dbbbbdbbhdbbd..","..dbbbdbbbbbbd..","...dbddbbbbbbd..",
                "....d..dbbbbd...","........dbbd....",".........dd.....","................"},
            new string[]{"................",".yyyyyyy........",".ygbbbgy........",".ybhbbby........",".ybhbbyyyyyyyy..",".ybhbbygbbbbgy..",
                ".yggggybhbbbby..",".ybbbbybhbbbby..",".ybbbbygghhggy..",".ybbbbybbhdbby..","..ybbbybbbbbby..","...ybyygbbbbgy..",
                "....y..ybbbby...","........ybby....",".........yy.....","................"},
            new string[]{"................",".ggggggg........",".gybbbyg........",".gbrbbbg........",".gbrbbgggggggg..",".gbbbbgybbbbyg..",
                ".gbbebgbrbbrbg..",".gbbbbgbrbbrbg..",".gbbbbgbbeebbg..",".gbbbbgbbcebbg..","..gbbbgbrbbrbg..","...gbggybbbbyg..",
                "....g..gbrrbg...","........gbbg....",".........gg.....","................"},
        };

        static readonly string[][] MaceShieldIcons = new string[][]
        {
            new string[]{"................","..dddddddddddd..","..dbbbbbbbbbbd..","..dbhbbbbbbbbd..","..dbhbbbbbbbbd..",
                "..dbbbbhhbbbbd..","..dbbbbhddbbbd..","..dbbbbbddbbbd..","..dbbbbbbbbbbd..","...dbbbbbbbbd...",
                "....dbbbbbbd....",".....dbbbbd.....","......dbbd......",".......dd.......","................","................"},
            new string[]{"................","..gggggggggggg..","..ybbbbggbbbby..","..ybhbbggbbbby..","..ybhbbggbbbby..",
                "..yggggggggggy..","..yyyyyggyyyyy..","..ybbbbggdbbby..","..ybbbbggbbbby..","...ybbbggbbby...",
                "....ybbggbby....",".....ybggby.....","......yggy......",".......yy.......","................","................"},
            new string[]{"................","..gggggeeggggg..","..ybbbbggbbbby..","..ybrbbggbbrby..","..ybhbbggbbbby..",
                "..yggggeeggggy..","..yyyyyceyyyyy..","..ybbbbggdbbby..","..ybrbbggbbrby..","...ybbbggbbby...",
                "....ybbggbby....",".....ybggby.....","......yrry......",".......yy.......","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 15.
        /// </summary>
        static readonly string[][] GuitarIcons = new string[][]
        {
            new string[]{"................","............kdk.","...........kddk.","...........dkk..","..........kk....",
                "......bbbkk.....",".....bbbkkb.....","....bbbkkbbb....","...bbbbdbbb.....","..bbbdkkdbb.....",
                "..bbbkkkbbb.....","..bbbdkdbbbb....","..bbbbbbbbbb....","...bbdddbbb.....","....bbbbbb......","................"},
            new string[]{"................","............gdg.","...........gddg.","...........dkk..","..........kk....",
                "......bbbkk.....",".....bbbhkb.....","....bbbhkbbb....","...bbbbdbbb.....","..bbbdkkdbb.....",
                "..bbbkkkbbb.....","..bbbdkdbbbb....","..bbbbbbbbbb....","...bbgygbbb.....","....bbbbbb......","................"},
            new string[]{"................","............gdg.","...........gdeg.","...........dkk..","..........rk....",
                "......bbbrk.....",".....bbbhkb.....","....bbbhkbbb....","...bbbbdbbb.....","..bbbrkkdbb.....",
                "..bbbkekbbb.....","..bbbdkrbbbb....","..bbbbbbbbbb....","...bbgegbbb.....","....bbbbbb......","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 16.
        /// </summary>
        static readonly string[][] ChakramIcons = new string[][]
        {
            new string[]{"................",".....hhhhhh.....","....hbbddbbh....","...hbd....dbb...","..hb........bb..",
                ".hbd........dbb.",".hb..........bb.",".hd..........db.",".hd..........db.",".bb..........bb.",
                ".bbd........dbb.","..bb........bb..","...bbdkwwkdbb...","....bbkkkkbb....",".....bbbbbb.....","................"},
            new string[]{"................",".....hhhhhh.....","..h.hbbggbbh.h..","...hbd....dbb...","..hb........bb..",
                ".hbd........dbb.",".hb..........bb.",".hg..........gb.",".hg..........gb.",".bb..........bb.",
                ".bbd........dbb.","..bb........bb..","...bbdkwwkdbb...","..h.bbkkkkbb.h..",".....bbbbbb.....","................"},
            new string[]{"................",".r...hhhhhh...r.","..h.hbberbbh.h..","...hbd....dbb...","..hb........bb..",
                ".hbd........dbb.",".hb..........bb.",".he..........eb.",".hr..........rb.",".bb..........bb.",
                ".bbd........dbb.","..bb........bb..","...bbdkeekdbb...","..h.bbkkkkbb.h..",".....bbbbbb.....","................"},
        };

        /// <summary>
        /// Tier-indexed patterns used for stance id 17.
        /// </summary>
        static readonly string[][] CardsIcons = new string[][]
        {
            new string[]{"................",".......pppppppp.","..bbbbbpdpppppp.","..bdbdbpppppppp.","..bbdbbpppbpppp.",
                "..bdbdbppbbbppp.","..bbdbbpbbbbbpp.","..bdbdbppbbbppp.","..bbdbbpppbpppp.","..bdbdbpppppppp.",
                "..bbdbbppppppdp.","..bdbdbpppppppp.","..bbbbbpppppppp.","................","................","................"},
            new string[]{"................",".......gggggggg.","..yyyyypgpppppg.","..ydbdbpppppppg.","..ybdbbpppbpppg.",
                "..ydbdbppbbbppg.","..ybdbbpbbbbbpg.","..ydbdbppbbbppg.","..ybdbbpppbpppg.","..ydbdbpppppppg.",
                "..ybdbbppppppgg.","..ydbdbpppppppg.","..ybbbbyyyyyyyy.","................","................","................"},
            new string[]{"................",".......gggggggg.","..yyyyypepppppg.","..ydbdbpppppppg.","..ybrbbpppepppg.",
                "..ydbdbppbrbppg.","..yrdrbpbrerbpg.","..ydbdbppbrbppg.","..ybrbbpppepppg.","..ydbdbpppppppg.",
                "..ybdbbppppppeg.","..ydbdbpppppppg.","..ybbbbyyyyyyyy.","................","................","................"},
        };

        /// <summary>
        /// Tier-indexed patterns for stance ids 18 and 28. Id 18 also replaces g with a fixed
        /// lavender, so its 'g' and 'y' pixels ignore the rarity gold.
        /// </summary>
        static readonly string[][] OrbIcons = new string[][]
        {
            new string[]{"................","................","................",".......y........",".....hbbbh......",
                "....hbhbbbd.....","....bhhhbbb.....","..yybbhhbbbdy...","...ybbbbbbb.yy..","....hbbbbbd.....",
                ".....dbbbd......",".......d...g....","........y.......","................","................","................"},
            new string[]{".....ggggg......","...wwg...ggg....","..ww.......gg...",".wwg...h...ggg..",".g...hbbbh...g..",
                "gg..hbhbbbd..gg.","g...bhhhbbb...g.","g..hbbhhbbbd..g.","g...bbbbbbb...g.","gg..hbbbbbd..gg.",
                ".g...dbbbd...g..",".ggg...d...ggg..","..gg.......gg...","...ggg...ggg....",".....ggggg......","................"},
            new string[]{"r....ggggg......","...wwg...ggg...e","..rw....e..gg...",".wwg...h...ggg..",".g...hbbbh...g..",
                "gg..hbhbbbd..gg.","g...bhccbbb...g.","g..hbbcrbbbd..g.","g...bbbbbbb...g.","gg..hbbbbbd..gg.",
                ".g...dbbbd...g..",".ggg...d...ggg..","..gg.......gg...","...ggg..eggg.e..",".e...ggggg......",
                "..............r."},
        };

        // ---------- Gear icons ----------
        static readonly string[] ShieldIcon = new string[]
        {
            "................","................","..wwwwwwwwwwww..","..wbbbbbbbbbbw..","..wbbbbggbbbbw..",
            "..wbbbbggbbbbw..","..wbbggggggbbw..","..wbbggggggbbw..","..wbbbbggbbbbw..",
            "...wbbbggbbbw...","....wbbggbbw....",".....wbggbw.....","......wggw......",".......ww.......","................","................"
        };
        /// <summary>
        /// Head fallback: drawn when HeadIcon returns 0 or any non-negative value other than 1 to
        /// 6, and when a non-boss item's visual matches none of the listed numbers.
        /// </summary>
        static readonly string[] Helm = new string[]
        {
            "................","................",".....bbbbbb.....","....bhhhhhhb....","...bhbbbbbbbb...",
            "...bhbbbbbbbb...","...bbbbbbbbbb...","...bggggggggb...","...bb.bbbb.bb...","...bb.bbbb.bb...",
            "...bb..bb..bb...","...bd..bb..db...","....d......d....","................","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 1, for boss indexes other than 1, 2 and 4, and for visuals 1,
        /// 6, 10, 13 and 14.
        /// </summary>
        static readonly string[] HornHelm = new string[]
        {
            "................","..w..........w..","..ww........ww..","...ww.bbbb.ww...","....wbhhhhbw....",
            "...bhbbbbbbbb...","...bbbbbbbbbb...","...bggggggggb...","...bb.bbbb.bb...","...bb.bbbb.bb...",
            "...bd..bb..db...","................","................","................","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 2, boss index 1 and visuals 2, 7 and 9.
        /// </summary>
        static readonly string[] Hood = new string[]
        {
            "................","......dddd......",".....dbbbbd.....","....dbbbbbbd....","...dbbhhhhbbd...",
            "...dbh....hbd...","...db......bd...","...db......bd...","...dbg....gbd...","...dbb....bbd...",
            "....dbbbbbbd....",".....dddddd.....","................","................","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 6 and boss indexes 2 and 4. The HeadIcon path also recolours it
        /// through ArcIconColors.
        /// </summary>
        static readonly string[] WizHat = new string[]
        {
            "................","..........dd....",".........dbbd...","........dbbd....",".......dbbbd....",
            "......dbhbbd....","......dbhbbd....",".....dbhbbbbd...",".....dbhbbbbd...","....dgggeggggd..",
            "....dgggggggggd.",".ddbbbbbbbbbbbbd","dbbbhhhhhhhhhbbd",".ddddddddddddddd","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 3 and visuals 3 and 12. Most of its rows are empty, so after
        /// Finish adds the outline the icon is a thin band near the top of the texture.
        /// </summary>
        static readonly string[] Tiara = new string[]
        {
            "................","................","................","................",".......e........",
            "......geg.......","...bbbgggbbb....","..b.........b...","..b.........b...","................",
            "................","................","................","................","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 4 and visual 4. Both paths swap g for a fixed gold before
        /// drawing.
        /// </summary>
        static readonly string[] Crown = new string[]
        {
            "................","................","...g..g..g..g...","...gg.gg.gg.gg..","...ggggggggggg..",
            "...gghhhhhhhgg..","...ggggegggggg..","...ggggggggggg..","...ddddddddddd..","................",
            "................","................","................","................","................","................"
        };
        /// <summary>
        /// Drawn for HeadIcon value 5 and visual 5.
        /// </summary>
        static readonly string[] Halo = new string[]
        {
            "................","....eeeeeeee....","...e........e...","....eeeeeeee....","................","................",
            "...bbbbbbbbbb...","..b....g.....b..","..b...ggg....b..","................","................","................",
            "................","................","................","................"
        };
        /// <summary>
        /// Chest pattern for items that EquipVisuals.IsArcane rejects.
        /// </summary>
        static readonly string[] ChestIcon = new string[]
        {
            "................","..bb........bb..",".bbbb......bbbb.",".bbbbbbbbbbbbbb.",".bbhbbbbbbbbhbb.",
            "..bhbbbggbbbhb..","..bbbbbggbbbbb..","...bbbbbbbbbb...","...bbbbbbbbbb...","...bbbbbbbbbb...",
            "...gggggggggg...","...bbbbbbbbbb...","...dddddddddd...","................","................","................"
        };
        /// <summary>
        /// Chest pattern for items that EquipVisuals.IsArcane accepts.
        /// </summary>
        static readonly string[] RobeIcon = new string[]
        {
            "................","....dd....dd....","..dbbbdggdbbbd..",".dbbbbbggbbbbbd.","dbbbhbbbbbbhbbbd",
            "dbbbhbbggbbhbbbd","dbb.dbbggbbd.bbd","ggg.dbbbbbbd.ggg","....dggggggd....","....dbbggbbd....",
            "...dbbbggbbbd...","...dbhbggbhbd...","..dbbhbggbhbbd..","..gggggeggggggg.","................","................"
        };
        /// <summary>
        /// Legs pattern for items that EquipVisuals.IsArcane accepts.
        /// </summary>
        static readonly string[] RobeLegsIcon = new string[]
        {
            "................","...gggggggggg...","...bbbbbbbbbb...","..dbbbbggbbbbd..","..dbhbbggbbhbd..",
            "..dbhbbggbbhbd..","..dbbbbggbbbbd..",".dbbbb.gg.bbbbd.",".dbbb..ee..bbbd.",".gggg......gggg.",
            "..ww........ww..",".www........www.",".kkk........kkk.","................","................","................"
        };
        /// <summary>
        /// Legs pattern for items that EquipVisuals.IsArcane rejects.
        /// </summary>
        static readonly string[] LegsIcon = new string[]
        {
            "................","...gggggggggg...","...bbbbbbbbbb...","...bbbbbbbbbb...","...bbbb..bbbb...",
            "...bhbb..bhbb...","...bhbb..bhbb...","...bbbb..bbbb...","...bgbb..bgbb...","...bbbb..bbbb...",
            "...bbbb..bbbb...","..dbbbb..bbbbd..","..ddddd..ddddd..","................","................","................"
        };
        /// <summary>
        /// Back pattern used when EquipVisuals.ShowsWings is false.
        /// </summary>
        static readonly string[] Cape = new string[]
        {
            "................","....gggggggg....","...bbbbbbbbbb...","...bbhbbbbbbb...","..bbbhbbbbbbbb..",
            "..bbbhbbbbbbbb..","..bbbbbbbbbbbb..",".bbbbbbbbbbbbbb.",".bbbbbbbbbbbbbb.",".bbbbbbbbbbbbbb.",
            ".bbbbbbbbbbbbbb.",".dbdbdbdbdbdbdb.","................","................","................","................"
        };
        /// <summary>
        /// Back pattern used when EquipVisuals.ShowsWings is true.
        /// </summary>
        static readonly string[] Wings = new string[]
        {
            "................","b..............b","bb............bb","bhb..........bhb","bhbb........bbhb",
            ".bhbb......bbhb.",".bbhbb.gg.bbhbb.","..bbbbbggbbbbb..","..bbbbb..bbbbb..","...bbb....bbb...",
            "...ebb....bbe...","....e......e....","................","................","................","................"
        };
        /// <summary>
        /// Pattern for the default branch of Get, which only handles item types other than weapon,
        /// head, chest, legs, back and rune.
        /// </summary>
        static readonly string[] RuneIcon = new string[]
        {
            "................",".......dd.......","......dbbd......",".....dbhhbd.....","....dbhbbbbd....",
            "...dbbbeebbbd...","..dbbbeeeebbbd..","..dbbeebbeebbd..","...dbbeeeebbd...","....dbbeebbd....",
            ".....dbbbbd.....","......dbbd......",".......dd.......","................","................","................"
        };
        /// <summary>
        /// MaterialOld uses this for materials that Materials.IsOre accepts, with a fixed grey base
        /// so only the 'e' pixels carry the material colour.
        /// </summary>
        static readonly string[] Ore = new string[]
        {
            "................","................","................","......dddd......","....ddbbbbdd....",
            "...dbbhbbebbd...","..dbbhbbbbbbbd..","..dbbbbebbhbbd..","..dbebbbbbbbbd..",
            "..dbbbbbhbbebd..","...dbbebbbbbd...","....dddddddd....","................","................","................","................"
        };
        /// <summary>
        /// MaterialOld uses this for the handful of material ids listed there.
        /// </summary>
        static readonly string[] Gem = new string[]
        {
            "................","................","......hhhh......",".....hbbbbh.....","....hbbhhbbh....",
            "...hbbbhhbbbh...","...dbbbbbbbbd...","....dbbbbbbd....",".....dbbbbd.....","......dbbd......",
            ".......dd.......","................","................","................","................","................"
        };
        /// <summary>
        /// MaterialOld uses this for every material that is neither ore nor one of the listed gem
        /// ids.
        /// </summary>
        static readonly string[] Blob = new string[]
        {
            "................","................","................","................","......bbbb......",
            "....bbhhbbbb....","...bbhbbbbbbb...","...bbbbbbbbbb...","..bbbbbbbbbbbb..","..dbbbbbbbbbbd..",
            "...dddddddddd...","................","................","................","................","................"
        };
        /// <summary>
        /// Source for the lazily built Horse texture. It is drawn through Draw but never stored in
        /// the shared cache.
        /// </summary>
        static readonly string[] HorseIcon = new string[]
        {
            "........d..d....",".......dbddbd...",".......dbbbbw...","......dbhbbbww..",".....dbbhebbbww.",
            "....dbbbhbbbbww.","...dbbbbhbbbbbww","..dbbbbhbbbbbbww",".dbbbbbhgbbbbbww","dbbbbbbggbbbbbbw",
            "debbbbgg.bbbbbbw","dbbbbgd..bbbbbbw",".dddd....dbbbbbb","..........bbbbbb","..........bbbbbb","..........bbbbbb"
        };
        /// <summary>
        /// Source for the lazily built FlySword texture, which is handled the same way as Horse.
        /// </summary>
        static readonly string[] FlySwordIcon = new string[]
        {
            "............hhhh","...........hbbbh","..........hbbbh.",".........hbbbh..","........hbbbh...",
            ".......hbbbh....","..e...hbbbh..e..","...e.hbbbh..e...","...g.bbbh..e....","..w.gbbh..e.....",
            ".w...gg.........","w..e.....e......",".e......e.......","e......e........","................","................"
        };

        /// <summary>
        /// Checked in Get right after the null test. When it is set and ItemPreview returns a
        /// texture, that texture is returned without touching the cache. Cache keys don't include
        /// this flag, so flat icons built before it was switched on are reused once it is switched
        /// off again.
        /// </summary>
        public static bool Use3D = false;

        // Four-colour loop for celestial glints: cyan, violet, rose and warm gold.
        static readonly Color[] CelestialPal = new Color[]
        {
            new Color(0.45f, 0.95f, 1f), new Color(0.72f, 0.6f, 1f), new Color(1f, 0.55f, 0.85f), new Color(1f, 0.88f, 0.5f)
        };

        /// <summary>
        /// Backing fields for the two lazy properties below. A null value means not yet built, or
        /// destroyed, because Unity's == override treats destroyed objects as null.
        /// </summary>
        static Texture2D horseTex, flyTex;
        /// <summary>
        /// Builds the texture on first access and returns the stored one afterwards. If the texture
        /// is destroyed, the null check fails and the next access rebuilds and reassigns it.
        /// </summary>
        public static Texture2D Horse => horseTex != null ? horseTex : (horseTex = Draw(HorseIcon, VoxelFactory.Hex("9a6038"),
            VoxelFactory.Hex("e0b84a"), VoxelFactory.Hex("1c1414"), VoxelFactory.Hex("3a2418")));
        /// <summary>
        /// Same lazy pattern as Horse, with its own fixed colours for b, g, e and w.
        /// </summary>
        public static Texture2D FlySword => flyTex != null ? flyTex : (flyTex = Draw(FlySwordIcon, VoxelFactory.Hex("c8d6ec"),
            VoxelFactory.Hex("e0b84a"), VoxelFactory.Hex("7ee0ff"), VoxelFactory.Hex("5a3a22")));
        /// <summary>
        /// Builds a starter item for the weapon type and routes it through Get, so the icon follows
        /// all of Get's rules. Repeated calls reach the cache whenever the starter's keyed fields
        /// repeat.
        /// </summary>
        public static Texture2D WeaponTypeIcon(int weaponType) => Get(ItemGen.Starter(weaponType));

        /// <summary>
        /// Chooses, in order: null for a null item, the 3D preview, a forged design, the rune look,
        /// a cached texture, and finally a newly painted pattern that is then cached. Only the last
        /// two paths use the "i" cache key.
        /// </summary>
        public static Texture2D Get(Item it)
        {
            if (it == null) return null;
            // A null from ItemPreview falls through to the flat icon instead of being returned, so
            // enabling Use3D can't blank out items that have no preview.
            if (Use3D) { var tex3 = ItemPreview.Icon(it); if (tex3 != null) return tex3; }
            // Weapons with a design string skip every pattern and colour rule below. Forged draws
            // them from the design grid under its own "f" key.
            if (it.type == ItemType.Weapon && !string.IsNullOrEmpty(it.design))
                return Forged(it.design);
            // Runes leave here for RuneLook, so the RuneIcon branch in the switch below never sees
            // them.
            if (it.type == ItemType.Rune) return RuneLook.Icon(it);
            // The key joins every item field that the flat path reads directly. For example, type
            // value 1, visual 3, weaponType 5, rarity value 2, element value 0, set "x" and
            // runeStat 0 give "i1_3_5_2_0_x_0". A null set becomes an empty segment.
            string key = "i" + (int)it.type + "_" + it.visual + "_" + it.weaponType + "_" + (int)it.rarity + "_" + (int)it.element + "_" + it.set + "_" + it.runeStat;
            // Stance 11 weapons are painted by TwinBladeLook. Its IconKey suffix is appended so
            // the variants that class tells apart don't share one cached texture.
            bool twin = it.type == ItemType.Weapon && Jobs.StanceId(it.weaponType) == 11;
            if (twin) key += TwinBladeLook.IconKey(it);
            // The c != null test uses Unity's null override, so a texture destroyed elsewhere
            // counts as missing. It is then rebuilt, and the entry is overwritten further down.
            if (cache.TryGetValue(key, out var c) && c != null) return c;
            // b starts as the rarity metal. g is a paler gold from Epic upward and the standard
            // gold below, which depends on the Rarity enum being ordered from low to high.
            Color b = EquipVisuals.Metal(it.rarity), g = it.rarity >= Rarity.Epic ? VoxelFactory.Hex("fff1a8") : VoxelFactory.Hex("e0b84a");
            // e starts as the rarity colour looked up by the enum's integer value, and w as a
            // default wood brown. The switch below may tint or replace any of the four before
            // drawing.
            Color e = RarityInfo.Colors[(int)it.rarity], w = VoxelFactory.Hex("5a3a24");
            // Collapses rarity into the three pattern tiers. Common gives 0, anything above Common
            // up to Rare gives 1, and Epic or higher gives 2, again relying on enum order.
            int tier = it.rarity == Rarity.Common ? 0 : it.rarity <= Rarity.Rare ? 1 : 2;
            string[] pat;
            switch (it.type)
            {
                case ItemType.Weapon:
                    // Each stance id selects a tier pattern and usually blends b toward a tint.
                    // The third Lerp argument is the weight, so 0.5 mixes halfway and 0.85 lands
                    // almost on the tint. Several ids share a table with different tints, and
                    // unlisted ids fall to the default table.
                    switch (Jobs.StanceId(it.weaponType))
                    {
                        case 1: pat = HammerIcons[tier]; break;
                        case 2: pat = BookIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("5b2d8c"), 0.5f); e = Color.Lerp(e, VoxelFactory.Hex("c08aff"), 0.65f); break;
                        case 3: pat = BowIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8a5a32"), 0.55f); break;
                        case 4: pat = PistolIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("3a3a44"), 0.4f); break;
                        case 5: pat = StaffIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("6b4a2f"), 0.5f); e = Color.Lerp(e, VoxelFactory.Hex("7ad8ff"), 0.55f); break;
                        case 6: pat = FistIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8a3a2a"), 0.5f); break;
                        case 7: pat = KatarIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("d8dce8"), 0.4f); break;
                        case 8: pat = GreatswordIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8fa6c8"), 0.5f); break;
                        case 9: pat = CrossbowIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8a5a32"), 0.5f); break;
                        case 10: pat = ArcaneIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("b46bff"), 0.45f); break;
                        case 11: pat = DaggersIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("e0e6ee"), 0.4f); break;
                        case 12: pat = MaceIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("ffe08a"), 0.45f); break;
                        case 13: pat = TwinShieldIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("5a6478"), 0.45f); break;
                        case 14: pat = HealStaffIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8affb0"), 0.45f); e = Color.Lerp(e, VoxelFactory.Hex("7affb0"), 0.6f); w = VoxelFactory.Hex("6a4a2a"); break;
                        case 15: pat = GuitarIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("c87a3a"), 0.55f); break;
                        case 16: pat = ChakramIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("63e6ff"), 0.4f); break;
                        case 17: pat = CardsIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("5a2a8a"), 0.45f); break;
                        case 18: pat = OrbIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("6adcff"), 0.85f); g = VoxelFactory.Hex("b9a6ff"); break;
                        case 19: pat = ShortSwordIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("c8ced8"), 0.4f); break;
                        case 20: pat = SwordIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("c8ced8"), 0.4f); break;
                        case 21: pat = GreatswordIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8fa6c8"), 0.5f); break;
                        case 22: case 23: pat = SpearIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("c8ced8"), 0.4f); break;
                        // This id uses the single ShieldIcon pattern, so tier changes only the
                        // colours, through b, g and e, and never the shape.
                        case 24: pat = ShieldIcon; b = Color.Lerp(b, VoxelFactory.Hex("7a5236"), 0.45f); break;
                        case 25: pat = HammerIcons[tier]; break;
                        case 26: pat = StaffIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("6b4a2f"), 0.5f); e = Color.Lerp(e, VoxelFactory.Hex("7ad8ff"), 0.55f); break;
                        case 27: pat = BookIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("5b2d8c"), 0.5f); e = Color.Lerp(e, VoxelFactory.Hex("c08aff"), 0.65f); break;
                        case 28: pat = OrbIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("9a7bff"), 0.8f); break;
                        // Besides the tints, this case replaces w with a near-black tone, which
                        // darkens every 'w', 'k' and 'l' pixel of the pattern.
                        case 41: pat = SpearIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("8fb8ff"), 0.5f); e = Color.Lerp(e, VoxelFactory.Hex("4aa8ff"), 0.7f); w = VoxelFactory.Hex("1c2030"); break;
                        // The catch-all for stance ids without a case, including any new ones,
                        // until a case is added for them.
                        default: pat = KatanaIcons[tier]; b = Color.Lerp(b, VoxelFactory.Hex("dfe8f2"), 0.4f); break;
                    }
                    break;
                case ItemType.Head:
                    // A non-negative HeadIcon result chooses the pattern directly. A negative one
                    // defers first to the boss-set index and then to the item's visual number.
                    int hk = EquipVisuals.HeadIcon(it);
                    if (hk >= 0)
                    {
                        // Values 1 to 6 each map to their own pattern. Zero and any other
                        // non-negative value draw Helm.
                        pat = hk == 6 ? WizHat : hk == 5 ? Halo : hk == 4 ? Crown : hk == 3 ? Tiara : hk == 2 ? Hood
                            : hk == 1 ? HornHelm : Helm;
                        // Only value 4 swaps in the fixed crown gold. Value 6 passes b, g and e by
                        // ref to ArcIconColors, which can adjust all three.
                        if (hk == 4) g = VoxelFactory.Hex("e8b84a");
                        if (hk == 6) EquipVisuals.ArcIconColors(it, ref b, ref g, ref e);
                    }
                    else if (BossSets.Is(it))
                    {
                        // Boss indexes 2 and 4 share WizHat, index 1 gets Hood, and every other
                        // index, including 3, gets HornHelm.
                        int bi = BossSets.IndexOf(it);
                        pat = bi == 2 ? WizHat : bi == 4 ? WizHat : bi == 3 ? HornHelm : bi == 1 ? Hood : HornHelm;
                    }
                    else
                    {
                        // Visual numbers not listed in any group, 0 and 8 for example, end at
                        // Helm.
                        pat = it.visual == 1 || it.visual == 6 || it.visual == 10 || it.visual == 13 || it.visual == 14 ? HornHelm
                            : it.visual == 2 || it.visual == 7 || it.visual == 9 ? Hood
                            : it.visual == 3 || it.visual == 12 ? Tiara
                            : it.visual == 4 ? Crown
                            : it.visual == 5 ? Halo : Helm;
                        // Visual 2 blends the base halfway toward a fixed dark tone. Visual 4 gets
                        // the same crown gold as the HeadIcon path.
                        if (it.visual == 2) b = Color.Lerp(b, VoxelFactory.Hex("3a2a4a"), 0.5f);
                        if (it.visual == 4) g = VoxelFactory.Hex("e8b84a");
                    }
                    break;
                case ItemType.Chest:
                    // The arcane test decides only the shape. Colours still come from rarity, the
                    // visual-0 rule and ArcIconColors.
                    pat = EquipVisuals.IsArcane(it) ? RobeIcon : ChestIcon;
                    // Visual 0 gets a fixed base before ArcIconColors runs, so ArcIconColors still
                    // receives and may change it through its ref parameters.
                    if (it.visual == 0) b = VoxelFactory.Hex("7a5236");
                    EquipVisuals.ArcIconColors(it, ref b, ref g, ref e);
                    break;
                case ItemType.Legs:
                    // Mirrors the chest branch without the visual-0 base rule.
                    pat = EquipVisuals.IsArcane(it) ? RobeLegsIcon : LegsIcon;
                    EquipVisuals.ArcIconColors(it, ref b, ref g, ref e);
                    break;
                case ItemType.Back:
                    // EquipVisuals.ShowsWings decides the shape. Colours follow the rules on the
                    // next lines.
                    pat = EquipVisuals.ShowsWings(it) ? Wings : Cape;
                    // Only Common items with visual 0 or 1 get this fixed base. Any other back
                    // item keeps the rarity metal unless ArcIconColors changes it.
                    if (it.visual < 2 && it.rarity == Rarity.Common) b = VoxelFactory.Hex("8a2a2a");
                    EquipVisuals.ArcIconColors(it, ref b, ref g, ref e);
                    break;
                default:
                    pat = RuneIcon;
                    // b is mixed from a fixed slate toward the rarity colour while e still holds
                    // that rarity colour. Swapping this line with the next would tint the base
                    // with the stat or element colour instead.
                    b = Color.Lerp(VoxelFactory.Hex("4a4660"), e, 0.35f);
                    // A positive runeStat takes the stat colour. Zero or negative falls back to
                    // the element colour.
                    e = it.runeStat > 0 ? RuneCraft.StatColor(it.runeStat) : Elements.Color(it.element);
                    break;
            }
            // The overrides run in this order: boss colours, then the dragon set, then other
            // mythic sets. A later rule therefore wins wherever they set the same colour.
            if (BossSets.Is(it) && it.type != ItemType.Rune) EquipVisuals.BossIconColors(it, ref b, ref g, ref e);
            // The dragon set is tested before MythicSets, and the else means MythicSets colours
            // never apply to it even if that class lists it.
            if (it.set == "dragon") { b = VoxelFactory.Hex("2c3a66"); g = VoxelFactory.Hex("e8e2d0"); e = VoxelFactory.Hex("63e6ff"); }
            else if (MythicSets.IsSet(it.set) && it.type != ItemType.Rune)
            {
                // These sets own the whole colour scheme (blade, trim, glow).
                var mp = MythicSets.Get(it.set);
                // Weapons mix 35% of the plate colour into the blade colour. Other gear takes the
                // plate colour unchanged.
                b = it.type == ItemType.Weapon ? Color.Lerp(mp.blade, mp.plate, 0.35f) : mp.plate;
                g = mp.trim;
                e = mp.glow;
            }
            // Twin weapons receive the final colours and tier, so the set overrides above still
            // reach them. Every other item is painted from pat with the four base colours.
            c = twin ? TwinBladeLook.Icon(tier, b, g, e, w, it, MythicSets.IsSet(it.set)) : Draw(pat, b, g, e, w);
            // Stored after painting, so the first item to produce a key decides that key's
            // texture. Any new input that changes the look must be added to the key, or items that
            // differ only in it will show the same icon.
            cache[key] = c;
            return c;
        }

        static int IconType(int w)
        {
            switch (Jobs.StanceId(w))
            {
                case 8: return 0;   // greatsword styles -> sword icon
                case 9: return 3;   // crossbows -> bow icon
                case 10: return 2;  // arcane -> book icon
                case 11: return 7;  // daggers -> katana-profile short blade
                case 12: case 13: return 1;  // maces & shields -> hammer icon
                case 14: return 5;  // heal staff -> staff icon
                case 15: case 17: return 2;  // guitar & cards -> book icon
                case 16: return 6;  // chakram -> fist icon (coin-profile)
                default: return w;
            }
        }

        /// <summary>
        /// Material icons now come from MaterialIcons. MaterialOld below uses the pattern path
        /// instead.
        /// </summary>
        public static Texture2D Material(int m) { return MaterialIcons.Get(m); }

        /// <summary>
        /// Builds a material icon under an "m" key in the shared cache. m indexes Materials.Colors
        /// directly, so it must be a valid index into that array. The e argument is the material
        /// colour 30% toward white, so 'e' pixels, and the 'r' and 'c' shades derived from them,
        /// read lighter than the body.
        /// </summary>
        public static Texture2D MaterialOld(int m)   // colored shape so materials read at a glance
        {
            string key = "m" + m;
            if (cache.TryGetValue(key, out var c) && c != null) return c;
            Color col = Materials.Colors[m];
            // Ore ids take precedence over the listed gem ids. An id that is both draws as Ore.
            string[] pat = Materials.IsOre(m) ? Ore : (m == 5 || m == 6 || m == 9 || m == 17 || m == 21) ? Gem : Blob;
            // Ore uses a fixed grey as its body, so the material colour shows only in its 'e'
            // pixels. Gem and Blob bodies take the material colour itself.
            Color shade = Materials.IsOre(m) ? VoxelFactory.Hex("6a6470") : col;
            c = Draw(pat, shade, col, Color.Lerp(col, Color.white, 0.3f), col);
            cache[key] = c;
            return c;
        }

        /// <summary>
        /// Renders a forging design onto a 22x22 canvas. ForgedWeapon.Parse yields a grid read as 7
        /// columns by 20 rows of material ids. Each non-negative id becomes one pixel in that
        /// material's colour, and negative ids stay transparent. ox is (22 - 7) / 2 = 7, so the art
        /// fills columns 7 to 13. With y = 1 + ly it fills rows 1 to 20, leaving empty border
        /// pixels on all sides for Finish to outline.
        /// </summary>
        static Texture2D Forged(string design)
        {
            // Keyed by the raw design string, so two designs that parse to the same grid but
            // differ in text are cached separately.
            string key = "f" + design;
            if (cache.TryGetValue(key, out var c) && c != null) return c;
            var g = ForgedWeapon.Parse(design);
            int S = 22;
            // A new Color32 array starts fully transparent, so unset pixels count as empty in
            // Finish's alpha test.
            var p2 = new Color32[S * S];
            int ox = (S - 7) / 2;
            for (int ly = 0; ly < 20; ly++)
                for (int lx = 0; lx < 7; lx++)
                {
                    int m = g[lx, ly];
                    if (m < 0) continue;
                    int x = ox + lx, y = 1 + ly;           // sprite rows are built bottom-up
                    // Row 0 of the grid lands on texture row 1. Unity texture rows count up from
                    // the bottom, so grid row 0 is drawn near the bottom of the icon.
                    p2[y * S + x] = Materials.Colors[m];
                }
            c = Finish(p2, S);
            cache[key] = c;
            return c;
        }

        /// <summary>
        /// Public entry to Draw for patterns outside this class. Unlike Get it caches nothing, so
        /// each call creates a new texture, and callers should keep the result rather than calling
        /// it every frame.
        /// </summary>
        public static Texture2D DrawPattern(string[] pat, Color b, Color g, Color e, Color w) { return Draw(pat, b, g, e, w); }

        /// <summary>
        /// Paints a character pattern using four base colours. 'h', 'd', 'k', 'l', 'y', 'r' and 'c'
        /// are fixed blends of those colours toward white or black, and 'p' is a constant. The
        /// 16x16 result is then outlined by Finish.
        /// </summary>
        static Texture2D Draw(string[] pat, Color b, Color g, Color e, Color w)
        {
            // first pass: the art itself (16x16)
            const int ART = 16;
            var px = new Color32[ART * ART];
            // Rows past 16 and characters past column 16 are ignored. Missing rows and short rows
            // leave transparent pixels rather than failing.
            for (int row = 0; row < ART && row < pat.Length; row++)
            {
                string r = pat[row];
                for (int col = 0; col < ART && col < r.Length; col++)
                {
                    char ch = r[col];
                    Color32 c;
                    switch (ch)
                    {
                        case 'b': c = b; break;
                        // Highlight and shadow are blends, not fixed colours. With b = (0.5, 0.5,
                        // 0.5), 'h' gives 0.5 + 0.5 × 0.45 = 0.725 per channel and 'd' gives 0.5 ×
                        // 0.65 = 0.325.
                        case 'h': c = Color.Lerp(b, Color.white, 0.45f); break;
                        case 'd': c = Color.Lerp(b, Color.black, 0.35f); break;
                        case 'g': c = g; break;
                        case 'e': c = e; break;
                        case 'w': c = w; break;
                        case 'k': c = Color.Lerp(w, Color.black, 0.4f); break;
                        case 'l': c = Color.Lerp(w, Color.white, 0.3f); break;
                        case 'y': c = Color.Lerp(g, Color.black, 0.3f); break;
                        case 'r': c = Color.Lerp(e, Color.white, 0.55f); break;
                        case 'c': c = Color.Lerp(e, Color.white, 0.85f); break;
                        // Parchment ignores all four inputs, so these pixels look the same on
                        // every item.
                        case 'p': c = new Color(0.953f, 0.918f, 0.839f); break;
                        default: continue;  // '.' and stray codes are transparent
                    }
                    // Forces full opacity even if a passed colour or a blend carries lower alpha.
                    // Finish treats any alpha above zero as art, and every drawn pixel needs to be
                    // solid.
                    c.a = 255;
                    // Flips rows, because pattern row 0 is the top of the picture while texture
                    // row 0 is the bottom. For example, pattern row 0, column 3 lands at index 15
                    // × 16 + 3 = 243.
                    px[(ART - 1 - row) * ART + col] = c;
                }
            }
            return Finish(px, ART);
        }

        // Shared finish for anything drawn through the icon art grid: empty
        // pixels next to the art get a dark casing colour as an outline.
        static Texture2D Finish(Color32[] px, int S)
        {
            // Outline checks read the untouched px while writes go to the copy. Writing into px
            // directly would make each new outline pixel count as art for later neighbours, and
            // the outline would spread across the whole canvas.
            var final2 = (Color32[])px.Clone();
            Color32 groove = new Color32(20, 14, 28, 255);
            for (int row = 0; row < S; row++)
                for (int col = 0; col < S; col++)
                {
                    // Only transparent pixels can become outline, so the art itself is never
                    // darkened.
                    if (px[row * S + col].a > 0) continue;
                    bool toLit = false;
                    for (int k = 0; k < 4 && !toLit; k++)
                    {
                        // k runs through the four edge neighbours: right, left, up and down.
                        // Diagonal contact doesn't count, so a lone art pixel gets four outline
                        // pixels in a plus shape and its corners stay empty.
                        int cx = col + (k == 0 ? 1 : k == 1 ? -1 : 0), ry = row + (k == 2 ? 1 : k == 3 ? -1 : 0);
                        // Neighbours outside the canvas are skipped. Art that touches the edge, as
                        // in the full-width 16x16 patterns, has no outline on that side.
                        if (cx >= 0 && ry >= 0 && cx < S && ry < S && px[ry * S + cx].a > 0) toLit = true;
                    }
                    if (toLit) final2[row * S + col] = groove;
                }
            // No mipmaps, point filtering to keep pixel edges hard when the icon is scaled up, and
            // clamping so edge pixels don't wrap onto the opposite side when sampled.
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            // HideAndDontSave keeps the texture out of the hierarchy and out of saves, and Unity
            // doesn't unload it with a scene. These textures stay alive until they are destroyed
            // explicitly.
            tex.hideFlags = HideFlags.HideAndDontSave;
            tex.SetPixels32(final2);
            tex.Apply();
            return tex;
        }

        /// Smooth loop through the celestial glint colours (t in 0..1, wraps).
        public static Color CelestialColor(float t)
        {
            // Mathf.Repeat wraps t into [0, 1), so tt stays below the palette length and i is at
            // most 3. For example, t = 0.3 gives tt = 1.2, i = 1 and f = 0.2.
            float tt = Mathf.Repeat(t, 1f) * CelestialPal.Length;
            int i = (int)tt; float f = tt - i;
            // The smoothstep slows each hand-off at both ends. f = 0.2 becomes 0.04 × 2.6 = 0.104,
            // so the colour has moved only about a tenth of the way from entry 1 to entry 2.
            f = f * f * (3 - 2 * f);   // smoothstep the hand-off
            // The modulo on the second index wraps the last entry back to the first. t = 0.9 gives
            // i = 3 and blends entry 3 toward entry 0.
            return Color.Lerp(CelestialPal[i % CelestialPal.Length], CelestialPal[(i + 1) % CelestialPal.Length], f);
        }

        /// Slow 0..1 pulse for mythic glows.
        public static float MythicBeat(float t)
        {
            // A sine shifted into 0 to 1. With t in seconds, one full breath takes 2π / 2.2 ≈ 2.86
            // s, and Slot reuses this rate for the celestial glow.
            return 0.5f + 0.5f * Mathf.Sin(t * 2.2f);
        }

        /// <summary>
        /// Draws one inventory cell in layers: dark backing, rarity background and effects, frame
        /// and inner rim, mythic rim, item icon, equipped badge and rune strip. Later calls paint
        /// over earlier ones, so the order sets what stays visible. A null item still gets its
        /// backing and frame.
        /// </summary>
        public static void Slot(Rect r, Item it, bool selected = false, bool equipped = false)
        {
            // Both are set inside the item block but read after it by the rim code. They start
            // false and 0 so that empty slots skip the mythic rim.
            bool mythic = false;
            float beat = 0f;
            Gui.Rect(r, new Color(0.09f, 0.10f, 0.14f, 0.92f));
            if (it != null)
            {
                Color rc = RarityInfo.Color(it.rarity);
                bool common = it.rarity == Rarity.Common;
                int ti = (int)it.rarity;
                // The inner area inset by one pixel, so backgrounds leave the outermost edge for
                // the frames drawn later.
                Rect fill = new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2);
                // Each item gets its own phase offset. uid 100 gives 100 % 97 = 3, or 1.11 s, so
                // neighbouring slots don't pulse in step.
                float seed = Time.unscaledTime + (it.uid % 97) * 0.37f;   // per-item desync
                // Celestial = prismatic: the glint colours loop in rotation
                bool celestialSlot = it.rarity == Rarity.Celestial;
                if (celestialSlot)
                {
                    // Celestial replaces the rarity colour with the rotating palette, and
                    // everything below that reads rc follows it. One full colour loop takes 1 /
                    // 0.12 ≈ 8.3 s.
                    rc = CelestialColor(seed * 0.12f);
                    float celBeat = 0.5f + 0.5f * Mathf.Sin(seed * 2.2f);
                    Gui.SoftGlow(r, new Color(rc.r, rc.g, rc.b, 0.30f + 0.25f * celBeat), 5f + 3f * celBeat);
                }
                // Mythic = breathing focal colour
                mythic = it.rarity == Rarity.Mythic;
                if (mythic)
                {
                    beat = MythicBeat(seed);
                    // Mythic also replaces rc. It breathes from the Colors entry at index 5 up to
                    // 25% toward MythicGlow at the top of the beat.
                    rc = Color.Lerp(RarityInfo.Colors[5], RarityInfo.MythicGlow, 0.25f * beat);
                    Gui.SoftGlow(r, new Color(rc.r, rc.g, rc.b, 0.30f + 0.20f * beat), 5f + 3f * beat);
                }
                if (common)
                {
                    // Common items get a flat fill at 12% of the rarity colour, with no glow,
                    // sheen or bottom bar.
                    Gui.Rect(fill, new Color(rc.r * 0.12f, rc.g * 0.12f, rc.b * 0.12f, 0.9f));
                }
                else
                {
                    // Shaded base + rarity-tinted radial glow + a slow sheen — higher
                    // rarities glow stronger and shimmer faster.
                    float baseV = 0.18f + 0.05f * ti;
                    Gui.VGrad(fill, new Color(rc.r * baseV, rc.g * baseV, rc.b * baseV, 0.95f),
                                     new Color(rc.r * (0.42f + 0.08f * ti), rc.g * (0.42f + 0.08f * ti), rc.b * (0.42f + 0.08f * ti), 0.95f), 0f);
                    // Higher rarities pulse faster: value 2 runs at 1.6 and value 4 at 2.0 radians
                    // per second of seed.
                    float pulse = 0.5f + 0.5f * Mathf.Sin(seed * (1.2f + 0.2f * ti));
                    // The glow square is 95% to 107% of the slot width and is centred slightly
                    // below the middle by 6% of the height.
                    float half = r.width * (0.95f + 0.12f * pulse);
                    Gui.RadialGlow(new Rect(r.center.x - half / 2f, r.center.y - half / 2f + r.height * 0.06f, half, half),
                                   new Color(rc.r, rc.g, rc.b, 0.16f + 0.06f * ti + 0.10f * pulse));
                    // The moving sheen starts at rarity value 2, getting stronger and faster with
                    // value. Its colour is rc halfway toward white, and uid % 13 staggers its
                    // phase between items.
                    if (ti >= 2) Gui.WaveSheen(fill, new Color(Mathf.Lerp(rc.r, 1f, 0.5f), Mathf.Lerp(rc.g, 1f, 0.5f), Mathf.Lerp(rc.b, 1f, 0.5f), 0.08f + 0.04f * ti),
                                               0.12f + 0.03f * ti, r.width * 2.2f, (it.uid % 13) * 0.21f);
                    // sparkle flecks drift around the better pieces (pink for mythic, cream otherwise)
                    if (ti >= 3)
                    {
                        // The fleck count is one less than the rarity value, so value 3 draws 2
                        // flecks and value 4 draws 3.
                        for (int k = 0; k < ti - 1; k++)
                        {
                            // Each fleck cycles every 1 / 0.45 ≈ 2.2 s, and k × 0.37 staggers the
                            // flecks. life rises from 0 to 1 and back, driving both size and
                            // alpha.
                            float kp = Mathf.Repeat(seed * 0.45f + k * 0.37f, 1f), life = Mathf.Sin(kp * Mathf.PI);
                            // A sine-based hash of the uid, the fleck index and the current cycle
                            // number. Because Floor steps once per cycle, each fleck jumps to a
                            // new position when it fades out, and h lands in [0, 1).
                            float h = Mathf.Repeat(Mathf.Sin((it.uid + k * 31) * 12.9898f + Mathf.Floor(seed * 0.45f + k * 0.37f) * 3.1f) * 43758.5f, 1f);
                            // The vertical position is derived from h, so it needs no second hash.
                            float v = Mathf.Repeat(h * 7.13f + k * 0.29f, 1f);
                            // Fleck size ranges from 4 px at the ends of its life to 10 px at the
                            // peak.
                            float sz = 4f + 6f * life;
                            // Positions are kept 4 px inside the fill on each side, then centred
                            // on the fleck.
                            Gui.RadialGlow(new Rect(fill.x + 4f + h * (fill.width - 8f) - sz / 2f,
                                                    fill.y + 4f + v * (fill.height - 8f) - sz / 2f, sz, sz),
                                           mythic ? new Color(1.00f, 0.50f, 0.62f, 0.75f * life)
                                                  : new Color(1.00f, 0.97f, 0.85f, 0.70f * life));
                        }
                    }
                    // Celestial: a second sheen in a shifted glint colour and a white core glow
                    if (celestialSlot)
                    {
                        // Offsetting by 0.4 of the loop keeps this sheen's colour well away from
                        // rc.
                        var hue2 = CelestialColor(seed * 0.12f + 0.4f);
                        Gui.WaveSheen(fill, new Color(hue2.r, hue2.g, hue2.b, 0.22f), -0.09f, r.width * 1.6f, 0.5f);
                        // The white core pulses at its own rate of 3.1, so it drifts out of step
                        // with the outer glow.
                        float cb = 0.5f + 0.5f * Mathf.Sin(seed * 3.1f);
                        float ch = r.width * (0.50f + 0.10f * cb);
                        Gui.RadialGlow(new Rect(r.center.x - ch / 2, r.center.y - ch / 2, ch, ch),
                                       new Color(1f, 1f, 1f, 0.12f + 0.10f * cb));
                    }
                    // Mythic: a sheen in the mythic glow colour and a rose core glow
                    if (mythic)
                    {
                        var hue = RarityInfo.MythicGlow;
                        Gui.WaveSheen(fill, new Color(hue.r, hue.g, hue.b, 0.20f), -0.09f, r.width * 1.6f, 0.5f);
                        // Uses the same beat as the mythic outer glow, so the core breathes
                        // together with it.
                        float mh = r.width * (0.50f + 0.10f * beat);
                        Gui.RadialGlow(new Rect(r.center.x - mh / 2, r.center.y - mh / 2, mh, mh),
                                       new Color(1f, 0.4f, 0.50f, 0.12f + 0.10f * beat));
                    }
                    // A 2 px rarity-coloured bar along the bottom of the fill, drawn for every
                    // non-Common item.
                    Gui.Rect(new Rect(fill.x, fill.yMax - 2, fill.width, 2), new Color(rc.r, rc.g, rc.b, 0.75f));
                }
            }
            // Selected slots get a 2 px light frame. Others get a faint 1 px dark frame.
            Gui.Frame(r, selected ? new Color(1f, 0.92f, 0.7f, 0.95f) : new Color(0, 0, 0, 0.55f), selected ? 2 : 1);
            // The faint inner highlight is skipped when selected, because the 2 px selection frame
            // would cover it anyway.
            if (!selected) Gui.Frame(new Rect(r.x + 1, r.y + 1, r.width - 2, r.height - 2), new Color(1, 1, 1, 0.06f), 1);
            // Mythic rim — breathing, and shifting through its focal palette
            if (mythic && !selected)
            {
                Color mRim = Color.Lerp(RarityInfo.Colors[5], RarityInfo.MythicGlow, 0.30f * beat);
                Gui.Frame(r, new Color(mRim.r, mRim.g, mRim.b, 0.6f + 0.15f * beat), 1.5f);
            }
            // Empty slots stop here, after background and frames, so they keep the same outline as
            // filled ones.
            if (it == null) return;
            // Calls Get every time the slot is drawn. Repeat calls are cheap only because of the
            // cache, and with Use3D on they go to ItemPreview each time.
            Texture2D tex = Get(it);
            // The icon is inset by 5 px on each side and scaled to fit, so the non-square Forged
            // canvas and the 16x16 icons share the same box.
            if (tex != null) GUI.DrawTexture(new Rect(r.x + 5, r.y + 5, r.width - 10, r.height - 10), tex, ScaleMode.ScaleToFit);
            if (equipped)
            {
                // A 14 px badge tucked 3 px inside the top-left corner, drawn after the icon so it
                // sits on top.
                var badge = new Rect(r.x + 3, r.y + 3, 14, 14);
                Gui.Rect(badge, new Color(0.9f, 0.92f, 0.98f, 0.95f));
                Gui.Text(badge, "E", 11, new Color(0.1f, 0.1f, 0.15f), TextAnchor.MiddleCenter);
            }
            // Runes get a 3 px strip in their element colour near the bottom edge, drawn last so
            // it overlays the icon.
            if (it.type == ItemType.Rune)
                Gui.Rect(new Rect(r.x + 5, r.yMax - 7, r.width - 10, 3), Elements.Color(it.element));
        }
    }
}
