/*
 * Each struct only groups the values that one building, drawing or timing routine and its helpers
 * read and write together. Structs are value types, so a helper's changes reach the caller only
 * because the struct is passed by ref.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SelvaNex
{
    // Estados capturados pelas funções locais (passados por ref aos métodos de WorldMode.Helpers).
    public partial class WorldMode : MonoBehaviour
    {
        /// <summary>
        /// c and B match the centre and box callback that the altar slab, ring and side-box
        /// builders take. B receives the min corner, max corner, colour, collide flag and glow
        /// flag, in that order.
        /// </summary>
        private struct AltarDrawCapture { public Vector3 c; public float y; public Action<Vector3, Vector3, Color, bool, bool> B; }
        /// <summary>
        /// d and the side field of the next struct feed the dir and side vectors of AltarSideBox,
        /// which lays a0..a1 along dir and s0..s1 along side.
        /// </summary>
        private struct AltarDirCapture { public Vector2 d; }
        private struct AltarSideCapture { public Vector2 side; }
        private struct MenuRowCapture { public float y; public float W; public Event ev; public Color tc; public bool mouseIn; public Vector2 mouse; }
        private struct StatGridCapture { public Rect colR; public float half; public float y; }
        private struct NightFacadeCapture { public float faceAt; public float fs; public float cx; public float cz; public bool alongX; }
        private struct HexCubeCapture { public Transform t; }
        private struct HexCubeCaptureB { public Transform t; }
        private struct FadeCapture { public float alpha; }
        private struct ChopCapture { public int i; public bool cancel; public float hp0; public int startFrame; }
        private struct ChannelCapture { public bool cancel; public float hp0; public int startFrame; }
        private struct RewardTextCapture { public StringBuilder got; }
        private struct GroupCubeCapture { public Transform g; }
        private struct PkSpriteCapture { public int[,] g; }
        private struct PkMirrorCapture { public bool mirror; }
        private struct RaidCutCapture { public float cutY; public List<WorldGen.Box> up; }
        private struct RaidRoomCapture { public RaidRoom room; public float Y; public System.Random r; }
        private struct BaseYCapture { public float Y; }
        private struct IceStatueCapture { public List<WorldGen.Box> deco; public List<WorldGen.Box> up; public Vector3 p; public float s; public float y; }
        private struct SwayBoxCapture { public Vector3 p; public float j2; public WorldGen.MB mb; }
        private struct MeshBoxCapture { public Vector3 p; public WorldGen.MB mb; }
        private struct SkyFloorCapture { public float y; public float R2; public Dictionary<long, WorldGen.MB> parts; public WorldGen.MB sides; }
        private struct NavGraphCapture { public List<List<int>> edges; }
        /// <summary>
        /// Random is a class, so every copy of this struct shares one generator and all helper
        /// calls draw from the same sequence.
        /// </summary>
        private struct RandBoxCapture { public System.Random rng; public List<WorldGen.Box> l; }
        private struct DropCapture { public System.Random r; public Vector3 dp; }
        private struct SwordPropCapture { public Transform t; public Color steel; public Color gold; public Color leather; }
    }
}
