/*
 * Column builders for voxel areas: each Cell method takes x, z and radius r and returns the
 * vertical span and colour of that column. The return value reports whether the span is kept. The
 * arena terraces rise in rings, and a notch cut on the negative-z side lifts the floor of outer
 * rings. The park alternates floor rings and leaves cross-shaped paths through the hedge. A shared
 * set of small predicates, fixed positions and tuple comparers is used as callbacks elsewhere.
 */
using SelvaNex;
using System;
using UnityEngine;

namespace SelvaNex {
    public partial class WorldMode : MonoBehaviour {
        private sealed class ArenaCells {
            public ImpB b;
            public Color st, sand, sd, sl;
            public bool TerraceCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    // The gap covers a strip 3.1 either side of x = 0 toward negative z, only
                    // outside radius 11.5.
                    bool gap = Mathf.Abs(x) < 3.1f && z < 0f && r > 11.5f;
                    y0 = 0f; c = st;
                    // The apron returns before the gap is applied, so radii under 12 are never cut
                    // even inside the strip.
                    if (r < 12f) { y1 = NarrOut; c = sand; return true; }   // island apron
                    if (r < 13.6f) { y1 = GainLife; c = sd; }
                    else if (r < 23.6f) { int band = Mathf.FloorToInt((r - 13.6f) / 2f);
                        y1 = 3.2f + band * 1.6f; c = band % 2 == 0 ? sl : st; }
                    else { y1 = AltarTopR; c = st; }
                    // In the gap the floor moves up to 5.2, and the next line drops the column
                    // when its top is not above that. Bands 0 and 1 (tops 3.2 and 4.8) vanish,
                    // while higher bands keep only their upper part.
                    if (gap) y0 = 5.2f;
                    return y1 > y0;
            }
            public bool AltarTopCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    y0 = TrRibWide; y1 = 7.1f; c = b.Gold; return true;       // altar pedestal top
            }
            public bool GearRimCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    y0 = MemWallR; y1 = 18.2f; c = sl; return true;         // gear platform rim
            }
            public bool BarCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    y0 = NarrOut; y1 = GlBallR; c = b.A; return true;
            }
        }
        private sealed class ParkCells {
            public Color a, sl, st, hedge;
            public bool FloorCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    y0 = 0f; y1 = NarrOut;
                    // A ring from 6 to 6.9 takes colour a; otherwise 1.5-wide rings alternate, so
                    // r = 4 gives floor(2.67) = 2 and colour sl.
                    c = r > 6f && r < 6.9f ? a : Mathf.FloorToInt(r / 1.5f) % 2 == 0 ? sl : st; return true; }
            public bool HedgeCell(float x, float z, float r, out float y0, out float y1, out Color c) {
                    y0 = NarrOut; y1 = 1.4f; c = hedge;
                    // Hedge is kept only where both |x| and |z| exceed 2, leaving two 4-wide open
                    // paths along the axes.
                    return Mathf.Abs(x) > 2f && Mathf.Abs(z) > 2f; }
        }
        private class WindRune {
            public Vector3 pos; public float height; public Transform go; public MagicCircle circle, inner;
            public Transform under; public float glow, cd, wispT;
        }
        [System.Serializable] private sealed class SharedLambdas {
            /// <summary>
            /// Alternates two colours every 8 units of radius, spanning from -1.2 up to TrSitBack.
            /// </summary>
            public bool StripedFloorCell(float x, float z, float r, out float y0, out float y1, out Color c) { y0 = -1.2f; y1 = TrSitBack; c = Mathf.FloorToInt(r / 8f) % 2 == 0 ? C("4a5068") : C("3c4258"); return true; }
            public bool IsGroundAltar(CorruptAltar a) { return !a.sky; }
            public Vector3 SkySpawnSpot() { return SkySpawn + Vector3.up * NarrOut; }
            public Vector3 SkySpotA() { return new Vector3(42f, 170.2f, GalCabinZ); }
            public Vector3 SkySpotB() { return new Vector3(72f, 170.2f, -11.5f); }
            public Vector3 KaraokeSpot() { return KaraokeCenter + new Vector3(0f, 0.2f, -6f); }
            public Vector3 SkySpotC() { return new Vector3(84f, 170.2f, 10f); }
            public Vector3 SkySpotD() { return new Vector3(-66f, 170.2f, 0f); }
            public Vector3 SkySpotE() { return new Vector3(GalHoldZ1, 170.2f, -178f); }
            /// <summary>
            /// The three comparers order ascending by the first tuple item only, so ties keep no
            /// defined order.
            /// </summary>
            public int CompareNear(ValueTuple<float, string, Vector3> a, ValueTuple<float, string, Vector3> b) { return a.Item1.CompareTo(b.Item1); }
            public int CompareKey(ValueTuple<float, int> a, ValueTuple<float, int> b) { return a.Item1.CompareTo(b.Item1); }
            public int CompareKeyAlt(ValueTuple<float, int> a, ValueTuple<float, int> b) { return a.Item1.CompareTo(b.Item1); }
            public bool StandBotOn() { return WorldBots.StandBotOn; }
            /// <summary>
            /// Sets both body colours to the same value and fx to a separate one.
            /// </summary>
            public void DarkColors(MonsterDef d) { d.color = NC("1a1224"); d.color2 = NC("1a1224"); d.fx = NC("6b3fa0"); }
            /// <summary>
            /// A streak counts as hidden only while its transform exists and its object is
            /// inactive.
            /// </summary>
            public bool IsHiddenStreak(WindStreak w) { return w.t != null && !w.t.gameObject.activeSelf; }
            /// <summary>
            /// Unity's overloaded == treats a destroyed Transform as null, so destroyed runes also
            /// match.
            /// </summary>
            public bool IsRuneGone(WindRune r) { return r.go == null; }
        }
    }
}
