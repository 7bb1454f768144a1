/*
 * Encode halves the byte count by mapping each little-endian 16-bit sample to one mu-law byte, and
 * Decode doubles it back.
 */
using System;
using TurboVUi;

namespace DSPUtility
{
    /// <summary>
    /// Audio on the wire: None = 16-bit little-endian PCM as is; Normal = G.711 mu-law, one byte a sample.
    /// </summary>
    public static class ConvertAudio
    {
        private const int BIAS = 0x84;
        private const int CLIP = 32635;

        public static byte[] Encode(AudioID aid, byte[] pcm, AudioFormatCompression compression)
        {
            if (compression == AudioFormatCompression.None)
                return pcm;

            // An odd trailing byte in pcm is dropped.
            byte[] data = new byte[pcm.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = LinearToMuLaw(BitConverter.ToInt16(pcm, i * 2));
            return data;
        }

        public static byte[] Decode(AudioID aid, byte[] data, AudioFormatCompression compression)
        {
            if (compression == AudioFormatCompression.None)
                return data;

            byte[] pcm = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
                BitConverter.GetBytes(MuLawToLinear(data[i])).CopyTo(pcm, i * 2);
            return pcm;
        }

        private static byte LinearToMuLaw(int sample)
        {
            // Bit 15 of the sample, moved to bit 7 of the result.
            int sign = (sample >> 8) & 0x80;
            if (sign != 0)
                sample = -sample;
            // Clipping keeps the biased value below 0x8000, and it also covers -32768.
            if (sample > CLIP)
                sample = CLIP;
            sample += BIAS;

            // The exponent is the position of the highest set bit among bits 7..14
            int exponent = 7;
            // Example: 1000 plus the bias is 1132, whose top bit is bit 10, so exponent is 3 and
            // mantissa is (1132 >> 6) & 15 = 1, encoding to ~0x31 = 0xCE.
            for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
                exponent--;
            int mantissa = (sample >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        private static short MuLawToLinear(byte mulaw)
        {
            int u = ~mulaw & 0xFF;
            // Decoding 0xCE: u is 0x31, t = (8 + 132) << 3 = 1120, and the sample is 1120 - 132 =
            // 988.
            int t = (((u & 0x0F) << 3) + BIAS) << ((u & 0x70) >> 4);
            return (short)((u & 0x80) != 0 ? BIAS - t : t - BIAS);
        }
    }
}
