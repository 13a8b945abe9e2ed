// Stand-in for Unity.Netcode's named messages (Unity can't be had here): CustomMessagingManager and the
// FastBufferWriter/FastBufferReader pair. Arrays go with an int length prefix (little-endian), as the callers expect.
// The writer and reader are structs over a shared buffer object, so copies (e.g. a `using` variable) write to the same bytes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        readonly NetworkManager owner;
        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager owner) { this.owner = owner; }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);

        /// <summary>
        /// The delivery argument is ignored, so every message goes as a whole at once. Unity picks
        /// a channel from it, and unreliable deliveries there can drop or reorder messages.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream,
            NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
            => owner.SendNamed(messageName, clientId, messageStream.ToArray());

        // Messages for a name with no handler are dropped, as on the real network.
        internal void Deliver(string name, ulong sender, byte[] payload)
        {
            if (!handlers.TryGetValue(name, out var h) || h == null) return;
            try { h(sender, new FastBufferReader(payload)); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public readonly struct FastBufferWriter : IDisposable
    {
        sealed class Buffer { public byte[] data; public int length; public int max; }
        readonly Buffer buf;

        /// <summary>
        /// The allocator argument is ignored and a managed array is used. Unity allocates the
        /// writer's buffer with it.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            size = Math.Max(size, 0);
            buf = new Buffer { data = new byte[size], max = Math.Max(maxSize, size) };
        }

        public void WriteValueSafe(byte[] value)
        {
            Reserve(4 + value.Length);
            BinaryPrimitives.WriteInt32LittleEndian(buf.data.AsSpan(buf.length), value.Length);
            Array.Copy(value, 0, buf.data, buf.length + 4, value.Length);
            buf.length += 4 + value.Length;
        }

        void Reserve(int count)
        {
            int need = buf.length + count;
            if (need > buf.max) throw new OverflowException("Writing past the end of the buffer");
            if (need > buf.data.Length) Array.Resize(ref buf.data, Math.Min(buf.max, Math.Max(need, buf.data.Length * 2)));
        }

        internal byte[] ToArray() => buf == null ? Array.Empty<byte>() : buf.data.AsSpan(0, buf.length).ToArray();

        /// <summary>
        /// This body is empty, so the writer stays usable after disposal. Unity's Dispose frees the
        /// buffer, so a writer must not be used after it.
        /// </summary>
        public void Dispose() { }
    }

    public readonly struct FastBufferReader
    {
        sealed class Buffer { public byte[] data; public int position; }
        readonly Buffer buf;

        internal FastBufferReader(byte[] data) { buf = new Buffer { data = data }; }

        public void ReadValueSafe(out byte[] value)
        {
            Need(4);
            int n = BinaryPrimitives.ReadInt32LittleEndian(buf.data.AsSpan(buf.position));
            buf.position += 4;
            if (n < 0) throw new OverflowException("Reading past the end of the buffer");
            Need(n);
            value = buf.data.AsSpan(buf.position, n).ToArray();
            buf.position += n;
        }

        void Need(int count)
        {
            if (buf.position + count > buf.data.Length) throw new OverflowException("Reading past the end of the buffer");
        }
    }
}
