// Stands in for the speaker / sound card: each finished audio stream is written
// to <Folder>/<name>.wav (16-bit PCM WAV) instead of being played, and the path is logged.
using System;
using System.IO;
using FileLogLib;
using TurboVUi;

namespace TurboVUiAudioLib
{
    public static class SoundOutput
    {
        public static string Folder = Path.GetTempPath();

        public static event Action<string> OnPlayed;

        public static void Play(string name, PCMAudioFormat format, byte[] pcm)
        {
            string path = Path.Combine(Folder, name + ".wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(36 + pcm.Length);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);  // PCM
                w.Write((short)1);  // mono
                w.Write((int)format.samplesPerSecond);
                w.Write(format.samplesPerSecond * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(pcm.Length);
                w.Write(pcm);
            }
            FileLog.Debug("SoundOutput played " + path);
            if (OnPlayed != null)
                OnPlayed(path);
        }
    }
}
