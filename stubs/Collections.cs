// Stand-in for Unity.Collections (Unity can't be had here): only the Allocator label that FastBufferWriter takes.
// Memory here is managed, so the label chooses nothing.
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
    }
}
