/*
 * Buffers PCM packets per AudioID from BeginAudio until EndAudio, then joins them in index order
 * and passes the whole clip to SoundOutput.Play. Packets for an id without an open stream are
 * dropped, so BeginAudio must come first. Each access to the shared streams map takes its lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TurboVUi;

namespace TurboVUiAudioLib
{
    /// <summary>
    /// Collects each received audio stream and plays it through SoundOutput when it ends.
    /// </summary>
    public class TurboVUiAudioManager
    {
        private class PlaybackStream
        {
            public PCMAudioFormat format;
            public string name;
            /// <summary>
            /// Sorted by packet index, so EndAudio joins packets in index order even when they
            /// arrive out of order; a repeated index replaces the earlier packet.
            /// </summary>
            public SortedDictionary<int, byte[]> packets = new SortedDictionary<int, byte[]>();
        }

        private Dictionary<AudioID, PlaybackStream> streams = new Dictionary<AudioID, PlaybackStream>();

        public TurboVUiAudioManager(bool isServer)
        {
        }

        public void BeginAudio(AudioID aid, PCMAudioFormat format, bool play, object owner, uint crossMuteId, uint fromUserId, bool fromIsClient)
        {
            PlaybackStream stream = new PlaybackStream();
            stream.format = format;
            stream.name = "audio_" + fromUserId + "_" + DateTime.Now.Ticks;
            // A second BeginAudio for the same id replaces the stream and drops its buffered
            // packets.
            lock (streams)
                streams[aid] = stream;
        }

        public PCMAudioFormat GetAudioFormat(AudioID aid)
        {
            PlaybackStream stream;
            lock (streams)
                return streams.TryGetValue(aid, out stream) ? stream.format : null;
        }

        /// <summary>
        /// Adds a packet of 16-bit PCM at its place (idx) in the stream.
        /// </summary>
        public void AddToPlaybackStream(AudioID aid, byte[] pcm, int idx)
        {
            PlaybackStream stream;
            lock (streams)
                if (streams.TryGetValue(aid, out stream))
                    stream.packets[idx] = pcm;
        }

        public void EndAudio(AudioID aid)
        {
            PlaybackStream stream;
            lock (streams)
            {
                if (!streams.TryGetValue(aid, out stream))
                    return;
                // Because the entry is removed under the lock, only one EndAudio call plays a
                // given stream; packets that arrive afterwards find no entry and are dropped.
                streams.Remove(aid);
            }

            MemoryStream pcm = new MemoryStream();
            foreach (byte[] packet in stream.packets.Values)
                pcm.Write(packet, 0, packet.Length);
            SoundOutput.Play(stream.name, stream.format, pcm.ToArray());
        }
    }
}
