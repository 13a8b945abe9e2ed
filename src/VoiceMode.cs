namespace SelvaNex
{
    /// <summary>Modos do chat de voz, com os números guardados em VoiceChat.Mode.</summary>
    public static class VoiceMode
    {
        public const int Off = VoiceChat.ModeOff;
    }
}
