/*
 * Extension methods that write Vector3 and Color as consecutive floats (x, y, z and r, g, b, a)
 * and read them back in the same order, so writer and reader stay in step.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public static class BinExt
    {
        public static void W(this BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        public static void W(this BinaryWriter w, Color c) { w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); }
        public static Vector3 V3(this BinaryReader r) => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        public static Color Col(this BinaryReader r) => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}
