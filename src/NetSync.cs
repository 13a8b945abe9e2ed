/*
 * Shared network flags plus one in-memory event buffer: callers write an opcode through Ev and
 * then its payload, and TakeEvents drains the bytes as a chunk for NetReplay. Recording gates
 * writing, and Local scopes switch it off while received events are applied. FighterIndex turns a
 * fighter into the index that NetReplay resolves back.
 */
using System.IO;
using UnityEngine;

namespace SelvaNex
{
    public static class NetSync
    {
        public static bool Online;
        public static bool IsHost;
        public static long LocalId;       // id do fighter local
        public static System.Func<long, IFighterBrain> MakeRemoteBrain;
        static int suppress;
        public static bool WorldOn;
        public static int worldRec;
        static int nextId;

        static readonly MemoryStream stream = new MemoryStream();
        static readonly BinaryWriter writer = new BinaryWriter(stream);

        public static bool IsClient => Online && !IsHost;
        /// <summary>
        /// Example: an online host with no open scope gives true; inside one Local scope suppress
        /// is 1, giving false; offline, it is true only when WorldOn is set and worldRec is
        /// positive.
        /// </summary>
        public static bool Recording => (Online && IsHost || WorldOn && worldRec > 0) && suppress == 0;

        public static BinaryWriter Ev(EvOp op)
        {
            writer.Write((byte)op);
            return writer;
        }

        /// <summary>
        /// Returns null for an empty buffer; otherwise it copies the bytes and empties the buffer
        /// for the next chunk.
        /// </summary>
        public static byte[] TakeEvents()
        {
            if (stream.Length == 0) return null;
            var data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }

        public static void ClearEvents() => stream.SetLength(0);

        public static int NewId() => ++nextId;

        /// <summary>
        /// Scope carries no data; each Dispose undoes one Local call, so nested scopes stack, and
        /// two open scopes leave suppress at 2.
        /// </summary>
        public struct Scope : System.IDisposable
        {
            public void Dispose() { suppress--; }
        }

        // não regravar o que vem do fio
        public static Scope Local()
        {
            suppress++;
            return default;
        }

        /// <summary>
        /// WorldOn, worldRec and nextId are left untouched.
        /// </summary>
        public static void Reset()
        {
            Online = false;
            IsHost = false;
            LocalId = 0;
            suppress = 0;
            ClearEvents();
        }

        public static int FighterIndex(Transform t)
        {
            var mm = MatchManager.I;
            if (mm == null || t == null) return -1;
            for (int i = 0; i < mm.fighters.Count; i++)
                if (mm.fighters[i] != null && mm.fighters[i].transform == t) return i;
            return -1;
        }

        public static int FighterIndex(CharacterModel m)
        {
            var mm = MatchManager.I;
            if (mm == null || m == null) return -1;
            for (int i = 0; i < mm.fighters.Count; i++)
                if (mm.fighters[i] != null && ReferenceEquals(mm.fighters[i].model, m)) return i;
            return -1;
        }
    }
}
