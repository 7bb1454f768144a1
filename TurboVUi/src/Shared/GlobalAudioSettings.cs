namespace Shared
{
    public static class GlobalAudioSettings
    {
        /// <summary>
        /// The format audio is captured and played in: mono PCM.
        /// </summary>
        public static class AudioSettings
        {
            public static int SamplesPerSecond = 8000;
            public static int BitsPerSample = 16;
        }
    }
}
