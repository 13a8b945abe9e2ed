namespace SelvaNex
{
    /// <summary>Bits de MgPlayer.anim, postos pelo MgRunner: impulso (esquiva) e no ar.</summary>
    public static class AnimBits
    {
        public const int Dodge = 1, Air = 2;
    }
}
